/*
 * Wraps a DataFunctionImpl as an undoable, serializable document node. The impl holds the function
 * definition, the input and output mappings, the update behavior and the refresh state. The node
 * itself stores only its name plus read-only references to the impl and to the input and output
 * collections built over the impl. Most members forward to the impl. Event relays re-raise the
 * impl's property changes under this node's own property names. Public entry points that change or
 * run the function first build a DataFunctionActionLogContext so that the action is audit-logged.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Collections;

using Elteno.Dxp.Framework.Persistence;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// Represents a data function.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Contains a <see cref="DataFunctionDefinition"/> that can be configured through the <see cref="Inputs"/> and <see cref="Outputs"/> collections.
	/// See <see cref="DataFunctionService"/> for more information.
	/// </para>
	/// </remarks>
    [Serializable]
    [ApiVersion("3.1.0")]
    [PersistenceVersion(6, 0)]
    public sealed class DataFunction : DocumentNode, INamable
    {
        /// <summary>
        /// Defines the names of all the (non read-only) properties of the object.
        /// </summary>
        [ApiVersion("3.1.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyNames"/> class.
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Gets the name of the <see cref="Name"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Name = DocumentNode.PropertyNames.CreatePropertyName("Name");

            
            /// <summary>
            /// Gets the name of the <see cref="NeedsRefresh"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName NeedsRefresh = DocumentNode.PropertyNames.CreatePropertyName("NeedsRefresh");


            /// <summary>
            /// Gets the name of the <see cref="UpdateBehavior"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName UpdateBehavior = DocumentNode.PropertyNames.CreatePropertyName("UpdateBehavior");


            /// <summary>
            /// Gets the name of the <see cref="DataFunctionDefinition"/> property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName DataFunctionDefinition = DocumentNode.PropertyNames.CreatePropertyName("DataFunctionDefinition");

            /// <summary>
            /// Gets the name of the <see cref="Visible"/> property.
            /// </summary>
            [ApiVersion("6.5.0")]
            public static readonly PropertyName Visible = DocumentNode.PropertyNames.CreatePropertyName("Visible");
        }

        /// <summary>
        /// Defines names of property-fields that must be marked for special serialization handling, as opposed to using the default way of serializing attribute fields.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            /// <summary>
            /// These names key the read-only fields that are written in GetObjectData and read back
            /// by the deserializing constructor, so the two lists must match.
            /// </summary>
            public static readonly PropertyName FunctionImpl = DocumentNode.PropertyNames.CreatePropertyName("FunctionImpl");
            public static readonly PropertyName Outputs = DocumentNode.PropertyNames.CreatePropertyName("Outputs");
            public static readonly PropertyName Inputs = DocumentNode.PropertyNames.CreatePropertyName("Inputs");
        }

        #region Constructors

        /// <summary>
        /// Creates a fresh DataFunctionImpl around the given definition and hands it to the private
        /// constructor.
        /// </summary>
        [Internal.DoNotUseOutsideAssembly]
		internal DataFunction(string name, DataFunctionDefinition functionDefinition)
            : this(name, new DataFunctionImpl(functionDefinition))
		{
		}

        /// <summary>
        /// Rejects a null or empty name before creating any property, so a node never exists with
        /// an invalid name.
        /// </summary>
        private DataFunction(string name, DataFunctionImpl implementationFunction)
        {
            
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            
            CreateProperty(PropertyNames.Name, out this.name, name);
            CreateReadOnlyProperty(PrivatePropertyNames.FunctionImpl, implementationFunction, out this.functionImpl);
            // This must come after the impl property is created, because the input and output
            // collections are built over this.functionImpl's InputsImpl and OutputsImpl.
            CreateReadOnlyProperty(PrivatePropertyNames.Inputs, new DataFunctionInputCollection(this.functionImpl.InputsImpl), out this.inputs);
            CreateReadOnlyProperty(PrivatePropertyNames.Outputs, new DataFunctionOutputCollection(this.functionImpl.OutputsImpl), out this.outputs);

            // Relays are not written by GetObjectData, so both this constructor and the
            // deserializing one must create them.
            InitializeRuntimeProperties();            
        }

        /// <summary>
        /// Reads the same four properties, under the same names, that GetObjectData writes.
        /// </summary>
        private DataFunction(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Name, out this.name);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.FunctionImpl, out this.functionImpl);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Inputs, out this.inputs);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Outputs, out this.outputs);

            InitializeRuntimeProperties();
        }
            
        #endregion

        #region PublicProperties

        [ApiVersion("3.1.0")]
        public DataFunctionDefinition DataFunctionDefinition
        {
            get { return this.functionImpl.FunctionDefinition; }
            [ApiVersion("6.0.0")]
            set
            {
                // Builds a log context that carries the current session and analysis ids from the
                // ApplicationThread service, then applies the definition through Set.
                var threadManager = Context.GetService<ApplicationThread>();
                DataFunctionActionLogContext dataFunctionActionLogContext = new DataFunctionActionLogContext(Context.GetService<Elteno.Dxp.Framework.Utilities.ServerLoggerManager>(), "Sync due to setting DataFunctionDefinition through API", threadManager.SessionId, threadManager.AnalysisInstanceId);
                this.Set(value, dataFunctionActionLogContext);
            }
        }

        /// <summary>
        /// Internal callers pass their own log context; the impl synchronizes itself to the new
        /// definition.
        /// </summary>
        internal void Set(DataFunctionDefinition definition, DataFunctionActionLogContext logContext)
        {
            this.functionImpl.SynchronizeWithNewFunctionDefinition(definition, logContext);
        }

        [ApiVersion("6.5.0")]
        public bool Visible
        {
            get
            {
                // Visible is stored only on the impl; listeners on this node are notified through
                // the VisibleTrigger relay.
                return ImplementationFunction.Visible;
            }
            [ApiVersion("6.5.0")]
            set
            {
                this.ImplementationFunction.Visible = value;
            }
        }         
        
        [ApiVersion("3.1.0")]
        public string Name
        {
            get
            {
                return this.name.Value;
            }

            [ApiVersion("3.1.0")]
            set
            {
                // The validation throws on null or empty input before any comparison is made.
                Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
                var newName = value;

                // Renaming to the current name is a no-op and skips the uniqueness check; for
                // example, renaming "Fit" to "Fit" returns here, while "fit" continues because the
                // comparison is case-sensitive.
                if (Name == newName)
                {
                    return;   // We are done!
                }

                DataFunctionCollection dataFunctionCollection = Context.GetAncestor<DataFunctionCollection>();
                string reason = null;

                // The owning DataFunctionCollection decides uniqueness and supplies the reason
                // text used in both the warning and the exception.
                if(!dataFunctionCollection.IsValidName(newName, this, out reason))
                {
                    if (log.IsWarnEnabled)
                    {
                        log.WarnFormat("The name {0} is not unique in the collection because {1}.", newName, reason);
                    }

                    var exception = ExceptionHelper.Argument("The name {0} is not unique in the collection because {1}.", newName, reason);
                    // The reason is attached as the user-facing message of the exception.
                    ExceptionHelper.SetUserMessage(exception, reason, true);
                    throw exception;
                }

                // Assigning through the undoable property records the rename as an undoable
                // change.
                this.name.Value = newName;
            }
        }

        [ApiVersion("3.1.0")]
        public bool NeedsRefresh
        {
            // NeedsRefresh is read-only here; its changes reach listeners through
            // NeedsRefreshTrigger.
            get { return this.functionImpl.NeedsRefresh; }
        }

		[ApiVersion("3.1.0")]
        public DataFunctionInputCollection Inputs
		{
            get { return this.inputs; }
		}

        [ApiVersion("3.1.0")]
        public DataFunctionOutputCollection Outputs
		{
            get { return this.outputs; }
		}

		[ApiVersion("3.1.0")]
        public DataFunctionUpdateBehavior UpdateBehavior
		{
            // The setter stores the value on the impl; SetUpdateBehaviorWithoutExecution is the
            // separate internal path for setting it.
            get { return this.functionImpl.UpdateBehavior; }
            [ApiVersion("3.1.0")]
            set { this.functionImpl.UpdateBehavior = value; }
		}


        #endregion

        #region Internal Properties


        /// <summary>
        /// Check if this data function is ready for execution since all required inputs have been supplied.
        /// </summary>
        internal bool InputsValidForExecution
        {
            get
            {
                // Walks every input parameter of the definition and fails on the first one that is
                // neither mapped nor optional. For example, with a required A and an optional B,
                // mapping only B gives false and mapping only A gives true. A definition with no
                // inputs gives true.
                var requiredInputs = this.DataFunctionDefinition.InputParameters;
                foreach (var input in requiredInputs)
                {
                    DataFunctionInput dfInput;
                    if (!this.Inputs.TryGetValue(input, out dfInput) && !input.IsOptional)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Check if this data function can be executed since all required inputs have been
        /// supplied and it has at least one output.
        /// </summary>
        internal bool CanBeExecuted
        {
            get
            {
                // Invalid inputs decide the result before any output is checked.
                if (!this.InputsValidForExecution)
                {
                    return false;
                }
                var canBeExecuted = true;
                var outputParameters = this.DataFunctionDefinition.OutputParameters;
                // The loop stops at the first output parameter that has a mapping, so one mapped
                // output is enough. With outputs X and Y where only Y is mapped, X sets false and
                // Y then sets true. A definition with no output parameters never enters the loop
                // and returns true.
                foreach (var output in outputParameters)
                {
                    DataFunctionOutput dfOutput;
                    if (this.Outputs.TryGetValue(output, out dfOutput))
                    {
                        canBeExecuted = true;
                        break;
                    }
                    canBeExecuted = false;
                }
                return canBeExecuted;
            }
        }

        internal DataFunctionImpl ImplementationFunction { get { return functionImpl; } }

        #endregion

        #region Public Methods

        [ApiVersion("3.1.0")]
		public void Execute()
		{
            // Builds an "API"-origin log context for the current session and analysis.
            Execute(DataFunctionActionLogContext.Api(Context.GetService<Elteno.Dxp.Framework.Utilities.ServerLoggerManager>(), Context.GetService<ApplicationThread>()));
		}

        internal void Execute(DataFunctionActionLogContext logContext)
        {
            // The audit entry is written only after the impl's Execute returns, so a throwing
            // Execute leaves no "explicit_execute" record.
            this.functionImpl.Execute();
            logContext.LogExplicitExecute(this);
        }

        [ApiVersion("6.5.0")]
        public bool ExecuteSynchronously()
        {
            // Returns the impl's result directly; unlike Execute(), no audit entry is written
            // here.
            return functionImpl.ExecuteSynchronously(false);
        }

        [ApiVersion("3.1.0")]
        public void Execute(DataFunctionCompletionCallback completionCallback)
        {
            // Hands the callback to the impl; no audit entry is written on this path.
            this.functionImpl.Execute(completionCallback);
        }

		[ApiVersion("3.1.0")]
        public bool SynchronizeWithLibrary()
        {
            var threadManager = Context.GetService<ApplicationThread>();
            // The origin text names this API method in the audit record.
            DataFunctionActionLogContext logContext = new DataFunctionActionLogContext(Context.GetService<Elteno.Dxp.Framework.Utilities.ServerLoggerManager>(), "API DataFunction.SynchronizeWithLibrary()", threadManager.SessionId, threadManager.AnalysisInstanceId);
            return this.SynchronizeWithLibrary(logContext);
        }

        internal bool SynchronizeWithLibrary(DataFunctionActionLogContext logContext)
        {
            return this.ImplementationFunction.SynchronizeWithLibrary(logContext);
        }

        [ApiVersion("3.1.0")]
        public override string ToString()
        {
            // Uses invariant formatting, so the output does not depend on the current culture.
            return Localization.FormatInvariant("DataFunction Name = '{0}', Definition = '{1}' ", Name, this.DataFunctionDefinition);
        }

        internal void SetUpdateBehaviorWithoutExecution(DataFunctionUpdateBehavior dataFunctionUpdateBehavior)
        {
            this.ImplementationFunction.SetUpdateBehaviorWithoutExecution(dataFunctionUpdateBehavior);
        }

        #endregion

        #region Internal Methods

        internal IEnumerable<PromptRequest> GetPromptRequests()
        {
            return this.functionImpl.GetPromptRequests();
        }

        internal void Edit()
        {
            this.functionImpl.Edit();
        }

        internal HashSet<Guid> GetLibraryDependencies()
        {
            return ImplementationFunction.GetLibraryDependencies();
        }

        internal bool IsCyclic()
        {
            // Discards the cycle description and returns only whether a cycle exists.
            string cycleMessage = null;
            return IsCyclic(out cycleMessage);
        }

        internal bool IsCustom()
        {
            return this.ImplementationFunction.IsCustom();
        }

        internal bool IsCyclic(out string cycleMessage)
        {
            return this.ImplementationFunction.IsCyclic(out cycleMessage);
        }

        #endregion

        #region Overridden Methods

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, then the same four properties that the deserializing
            // constructor reads back.
            base.GetObjectData(info, context);
            SerializeProperty(info, context, this.name);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.FunctionImpl, this.functionImpl);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Inputs, this.inputs);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Outputs, this.outputs);
        }

        #endregion

        #region Private Methods

        private void InitializeRuntimeProperties()
        {
            // Each relay maps one public property name of this node to the matching property
            // trigger on the impl, so a change made on the impl is reported as a change of this
            // DataFunction.
            CreateEventRelay(PropertyNames.NeedsRefresh, NeedsRefreshTrigger);
            CreateEventRelay(PropertyNames.UpdateBehavior, UpdateBehaviorTrigger);
            CreateEventRelay(PropertyNames.Visible, VisibleTrigger);
            CreateEventRelay(PropertyNames.DataFunctionDefinition, DefinitionChangedTrigger);
        }

        /// <summary>
        /// These factories are static and receive the node, which they cast with "as"; they are
        /// only meaningful for DataFunction nodes.
        /// </summary>
        private static Trigger NeedsRefreshTrigger(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger((node as DataFunction).functionImpl, DataFunctionImpl.PropertyNames.NeedsRefresh);
        }
        private static Trigger DefinitionChangedTrigger(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger((node as DataFunction).functionImpl, DataFunctionImpl.PropertyNames.FunctionDefinition);
        }
        private static Trigger UpdateBehaviorTrigger(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger((node as DataFunction).functionImpl, DataFunctionImpl.PropertyNames.UpdateBehavior);
        }
        private static Trigger VisibleTrigger(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger((node as DataFunction).functionImpl, DataFunctionImpl.PropertyNames.Visible);
        }
        #endregion

        #region NonSerialized

        /// <summary>
        /// The logger is static, so it lies outside the serialized state.
        /// </summary>
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DataFunction));
        
		#endregion

		#region Private Serialized Fields

        /// <summary>
        /// These fields are readonly and are assigned only in the two constructors, either freshly
        /// created or deserialized.
        /// </summary>
        readonly UndoableProperty<string> name;
        readonly DataFunctionImpl functionImpl;
        readonly DataFunctionOutputCollection outputs;
        readonly DataFunctionInputCollection inputs;

        #endregion

    }
}
