using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Representing a result of a calculation.
	/// </summary>
	/// <typeparam name="T">The specific type this result holds</typeparam>
	/// <remarks>
	/// @since 4.0
	/// </remarks>
	[PersistenceVersion(2, 0)]
    [Serializable]
    [DoNotUseOutsideAssembly]
	internal abstract class CalculationResult<T> : CalculationResult where T : DocumentNode
	{
		/// <summary>
		/// A cross reference to a node that lives elsewhere in the document; a null value means
		/// that no result exists.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<T> resultNode;

        // this is the result, a non result is "null" value in this node

        public T ResultNodeReference => resultNode.Value;

	    /// <summary>
	    /// The base constructor has already registered the ResultExists relay, which fires on
	    /// changes to this property created here.
	    /// </summary>
	    protected CalculationResult(CalculationResultsIdentifier id, T result) : base(id)
	    {
		    CreateProperty(PropertyNames.ResultNodeReference, out resultNode, result);
            InitRuntimeProperties();
		}

		protected override Trigger ResultExistsTrigger(DocumentNode node)
		{
			// ResultExists depends only on the reference, so a change to this one property is
			// enough to re-evaluate it.
			return Trigger.CreatePropertyTrigger(node, PropertyNames.ResultNodeReference);
		}

		protected override bool ResultExistsCompute()
		{
			return ResultNodeReference != null;
		}

		private static void InitRuntimeProperties() { }

        protected CalculationResult(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
            DeserializeProperty(info, context, PropertyNames.ResultNodeReference, out resultNode);
            InitRuntimeProperties();
		}

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, resultNode);
        }

		/// <summary>
		/// Provides access to the names of the properties of the <see cref="CalculationResult{T}"/> class.
		/// </summary>
		/// <remarks>
		/// @since 4.0
		/// </remarks>
		[DoNotUseOutsideAssembly]
        public new abstract class PropertyNames : CalculationResult.PropertyNames
		{
			/// <summary>
			/// The persisted name is "ResultNode" and not the member name; renaming it would break
			/// the loading of saved documents.
			/// </summary>
			public static readonly PropertyName ResultNodeReference = CreatePropertyName("ResultNode");
            
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PrivatePropertyNames"/> class.
			/// </summary>
			protected PrivatePropertyNames()
			{
			}
		}
	}
}
