using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Framework.ApplicationModel;
/// <summary>
/// Base node of all operations running on the document.
/// </summary>
[Serializable]
[ExtensionBase(typeof(DocumentOperationStandIn))]
[PersistenceVersion(2, 0)]
[ApiVersion("2.0")]
public abstract class DocumentOperation : DocumentNode
{
    /// <summary>
    /// Names of properties defined by the <see cref="DocumentOperation"/> class.
    /// </summary>
    [ApiVersion("2.0")]
    public new abstract class PropertyNames : DocumentNode.PropertyNames
    {
        /// <summary>
        /// Gets the name of the <see cref="DocumentOperation.IsBroken"/> property.
        /// </summary>
        [ApiVersion("2.0")]
        public static readonly PropertyName IsBroken = CreatePropertyName("IsBroken");
    }
    /// <summary>
    /// Executes the operation. Will not be wrapped in undo transactions.
    /// </summary>
    /// <param name="executionContext">additional execution context</param>
    internal abstract void Execute(ExecutionContext executionContext);
    /// <summary>
    /// The internal constructor stops code outside this assembly from deriving from this public
    /// class.
    /// </summary>
    internal DocumentOperation()
    {
    }
    /// <summary>
    /// Defaults to true; derived operations without a registered view must override it.
    /// </summary>
    internal virtual bool HasRegistredView
    {
        get
        {
            return true;
        }
    }
    /// <summary>
    /// Executes the operation. Will not be wrapped in undo transactions.
    /// </summary>
    [ApiVersion("2.0")]
    public void Execute()
    {
        // Each public call gets a fresh ExecutionContext, so no state is shared between separate
        // executions.
        Execute(new ExecutionContext());
    }
    /// <summary>
    /// Gets a value indicating whether the operation is currently broken.
    /// </summary>
    /// <remarks>
    /// <see cref="DocumentOperation"/>s are caused by actions. These actions might be broken and so
    /// will their operations.
    /// </remarks>
    [ApiVersion("2.0")]
    public abstract bool IsBroken
    {
        get;
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="DocumentOperation"/> class from serialization data.
    /// </summary>
    /// <param name="info">The serialization data.</param>
    /// <param name="context">The streaming context.</param>
    [ApiVersion("2.0")]
    protected DocumentOperation(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }
    /// <summary>
    /// When overridden in a derived class, sets a System.Runtime.Serialization.SerializationInfo
    /// with all data required to reconstruct an instance of the class.
    /// </summary>
    /// <param name="info">The data to populate with serialization information.</param>
    /// <param name="context">The streaming context.</param>
    [ApiVersion("2.0")]
    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // This class adds no serialized fields. The deserialization constructor reads none, so the
        // two stay in step.
        base.GetObjectData(info, context);
    }
}
