/*
 * Connects internal event handlers to one data table's row-selection events. External handler
 * connections and runtime property dependencies are rejected with InvalidOperationException.
 */
using System;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.DocumentModel.Triggers;

namespace Elteno.Dxp.Data {
    internal class RowSelectionUpdateTrigger : Trigger {

        private readonly DataTable table;

        public RowSelectionUpdateTrigger(DataTable table) {
            this.table = table;
        }

        /// <summary>
        /// Both add and remove throw, so external event handlers cannot subscribe through this
        /// trigger at all.
        /// </summary>
        internal override void AddExternal(ExternalEventHandlerConnection externalEventHandlerConnection) {
            throw new InvalidOperationException("Not allowed to use this trigger in external event handlers.");
        }

        internal override void RemoveExternal(ExternalEventHandlerConnection externalEventHandlerConnection) {
            throw new InvalidOperationException("Not allowed to use this trigger in external event handlers.");
        }

        /// <summary>
        /// Runtime property values cannot depend on this trigger; both add and remove throw.
        /// </summary>
        internal override void AddRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue) {
            throw new InvalidOperationException("This trigger is not allowed to be used for runtime property dependencies.");
        }

        internal override void RemoveRuntimePropertyValueDependencies(IThreadSafeInvalidationTarget runtimePropertyValue) {
            throw new InvalidOperationException("This trigger is not allowed to be used for runtime property dependencies.");
        }

        /// <summary>
        /// Forwards registration to the table, and RemoveInternal passes the same connection back
        /// to unregister it.
        /// </summary>
        internal override void AddInternal(InternalEventHandlerConnection internalEventHandlerConnection) {
            table.AddRowSelectionEventHandler(internalEventHandlerConnection);
        }

        internal override void RemoveInternal(InternalEventHandlerConnection internalEventHandlerConnection) {
            table.RemoveRowSelectionEventHandler(internalEventHandlerConnection);
        }

        /// <summary>
        /// The single table given to the constructor is the only node the action is applied to.
        /// </summary>
        internal override void ApplyToNode(Action<Node> action) {
            action(table);
        }
    }
}
