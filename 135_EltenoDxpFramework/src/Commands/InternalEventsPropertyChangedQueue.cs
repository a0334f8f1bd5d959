/*
 * Holds the ordered, duplicate-free changed properties that come from closing an accumulator and,
 * when raised, replays each one on the node it came from.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Commands
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class InternalEventsPropertyChangedQueue
    {
        private readonly List<ChangedPropertyWithDocumentView> changedProperties;

        public InternalEventsPropertyChangedQueue(List<ChangedPropertyWithDocumentView> changedProperties)
        {
            // Keeps the given list itself rather than a copy, so later changes to that list show
            // up here.
            this.changedProperties = changedProperties;
        }

        internal List<ChangedPropertyWithDocumentView> ChangedProperties
        {
            get
            {
                return this.changedProperties;
            }
        }

        internal void RaiseInternal()
        {
            foreach (ChangedPropertyWithDocumentView changedPropertyWithDocumentView in this.changedProperties)
            {
                ChangedProperty changedProperty = changedPropertyWithDocumentView.ChangedProperty;
                Framework.DocumentModel.DocumentNode node = changedProperty.Node;
                Framework.DocumentModel.PropertyName propertyName = changedProperty.PropertyName;
                DocumentViewKey documentViewKey = changedProperty.DocumentViewKey;
                StreamingTriggerTrace trace = changedProperty.Trace;
                // Entries are raised in list order, each with the document view that was active
                // when it was added rather than the one active now.
                node.DocumentNodeInternals.RaiseInternalEventsThatOriginatesFromThisNode(
                        propertyName, documentViewKey, changedPropertyWithDocumentView.ActiveDocumentView, trace);
            }
        }
    }
}
