using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Application.Scripting;

namespace Elteno.Dxp.Application.Visuals {

    /// <summary>
    /// A plot action.
    /// </summary>
    [Serializable]
    [PersistenceVersion(9, 0)]
    internal sealed class PlotAction : DocumentNode {

        private readonly UndoableProperty<bool> enabled;        
        private readonly UndoableProperty<string> description;
        private readonly UndoableProperty<ActionLink> actionLink;
        private readonly UndoableCrossReferenceProperty<DataFunction> dataFunctionReference;
        private readonly UndoableProperty<ManagedScript> scriptApplication;

        /// <summary>
        /// A new action starts disabled with no script, link or data function, so until one is set
        /// Execute does nothing.
        /// </summary>
        internal PlotAction() {
            CreateProperty(PropertyNames.Enabled, out this.enabled, false);
            CreateProperty(PropertyNames.ActionLink, out this.actionLink, null);
            CreateProperty(PropertyNames.ScriptApplication, out this.scriptApplication, null);
            
            CreateProperty(PropertyNames.DataFunctionReference, out this.dataFunctionReference, null);
            CreateProperty(PropertyNames.Description, out this.description, Application.Properties.Resources.PlotActionDefaultDescription);
        }

        /// <summary>
        /// Each stored property is read back by the same property name it was written under in
        /// GetObjectData, so the names must not change or older documents stop loading.
        /// </summary>
        private PlotAction(SerializationInfo info, StreamingContext context) : base(info, context) {
            DeserializeProperty(info, context, PropertyNames.Enabled, out enabled);
            DeserializeProperty(info, context, PropertyNames.ActionLink, out actionLink);
            DeserializeProperty(info, context, PropertyNames.ScriptApplication, out scriptApplication);
            DeserializeProperty(info, context, PropertyNames.DataFunctionReference, out dataFunctionReference);
            DeserializeProperty(info, context, PropertyNames.Description, out description);
        }

        /// <summary>
        /// Gets or sets whether the action is enabled.
        /// </summary>
        /// <remarks>
        /// Setting the value to false disables execution of the action for this plot.
        /// </remarks>
        public bool Enabled {
            get { return enabled.Value; }
            set { enabled.Value = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="ActionLinks.ActionLink"/> that should trigger when this action executes.
        /// </summary>
        public ActionLink ActionLink {
            get { return actionLink.Value; }
            set { actionLink.Value = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="DataFunction"></see> that should  execute when this action is called.
        /// </summary>
        public DataFunction DataFunctionReference {
            get { return dataFunctionReference.Value; }
            set { dataFunctionReference.Value = value; }
        }

        /// <summary>
        /// The script to execute.
        /// </summary>
        public ManagedScript ScriptApplication {
            get { return scriptApplication.Value; }
            set { scriptApplication.Value = value; }
        }

        /// <summary>
        /// The description of the action.
        /// </summary>
        public string Description {
            get { return description.Value; }
            set { description.Value = value; }
        }

        /// <summary>
        /// Execute the plot action.
        /// </summary>
        public void Execute(PlotActionContext context) {
            // A script takes precedence over everything else; when one is set, the action link and
            // data function are ignored even if they are also assigned.
            if (ScriptApplication != null) {
                // The script sees the plot-specific context under the global name "Context", so
                // scripts that read that name break if the key changes.
                Dictionary<string, object> globals = new Dictionary<string, object> { { "Context", context } };
                ScriptApplication.Execute(globals);
                return;
            }            
            // The action link wins over the data function, so at most one of script, link or data
            // function runs per click.
            if (ActionLink != null) {
                ActionLink.Apply();
            } else if (DataFunctionReference != null) {                
                // Both services are looked up from the node's context and used without a null
                // check, so this branch expects them to be registered.
                ApplicationThread thread = Context.GetService<ApplicationThread>();
                ServerLoggerManager logManager = Context.GetService<ServerLoggerManager>();
                // The log entry's origin text is "Plot action - " followed by the context's
                // origin, which is why every context type that can reach this point needs its own
                // ActionLogOrigin.
                DataFunctionActionLogContext logContext = new DataFunctionActionLogContext(logManager, "Plot action - " + context.ActionLogOrigin, thread.SessionId, thread.AnalysisInstanceId);
                // The data function runs inside a document transaction, so the changes it makes
                // are grouped as a single transaction.
                Transactions.ExecuteTransaction(delegate {
                    DataFunctionReference.Execute(logContext);
                }); 
            }
        }


        /// <summary>
        /// See <see cref="SerializingObject.GetObjectData"/>.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);

            // The write order here matches the read order in the deserializing constructor; keep
            // the two lists in step when adding a property.
            SerializeProperty(info, context, enabled);
            SerializeProperty(info, context, actionLink);
            SerializeProperty(info, context, scriptApplication);
            SerializeProperty(info, context, dataFunctionReference);
            SerializeProperty(info, context, description);
        }

        /// <summary>
        /// Contains names of all <see cref="DocumentNode.UndoableProperty{T}"/>s exposed by this class. 
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames {

            /// <summary>
            /// <c>Enabled</c>
            /// </summary>
            public static readonly PropertyName Enabled = CreatePropertyName("Enabled");

            /// <summary>
            /// <c>ActionLink</c>
            /// </summary>
            public static readonly PropertyName ActionLink = CreatePropertyName("ActionLink");

            /// <summary>
            /// <c>ScriptApplication</c>
            /// </summary>
            public static readonly PropertyName ScriptApplication = CreatePropertyName("ScriptApplication");

            /// <summary>
            /// <c>DataFunctionReference</c>
            /// </summary>
            public static readonly PropertyName DataFunctionReference = CreatePropertyName("DataFunctionReference");

            /// <summary>
            /// <c>Description</c>
            /// </summary>
            public static readonly PropertyName Description = CreatePropertyName("Description");
        }
    }

    /// <summary>
    /// Context for the PlotAction. Differs for each plot type.
    /// </summary>
    [Elteno.Dxp.Internal.EltenoInternal]
    public abstract class PlotActionContext {

        /// <summary>
        /// A string that describes the origin of the event that will be passed to a data function if it is executed.
        /// </summary>
        [Internal.DoNotUseOutsideAssembly]
        internal virtual string ActionLogOrigin {
            // Subclasses that can trigger a data function must override this, since the base
            // getter always throws.
            get { throw Internal.Utilities.ExceptionHelper.NotImplemented("ActionLogOrigin not implemented"); }
        }

    }
}
