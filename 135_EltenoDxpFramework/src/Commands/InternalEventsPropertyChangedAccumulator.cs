/*
 * Collects changed properties for one open transaction, drops duplicates while keeping the order
 * in which each was first added, and hands them over as a single queue when the transaction
 * closes. Open must come first: it creates an empty list and set and marks the accumulator open.
 * Every Add and Close checks that flag and throws if it is clear, so calling Close twice, or
 * before any Open, fails.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Commands
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class InternalEventsPropertyChangedAccumulator
    {
        /// <summary>
        /// The list keeps insertion order for raising the events later, and the set gives the quick
        /// duplicate check; Open, Add and Close keep both holding the same entries.
        /// </summary>
        private List<ChangedPropertyWithDocumentView> changedProperties;
        private Set<ChangedPropertyWithDocumentView> changedPropertiesSet;
        private bool open;

        internal bool IsOpen
        {
            get
            {
                return this.open;
            }
        }

        /// <summary>
        /// Pairs the property with the document view that is current at the moment of adding, not
        /// at the moment of raising.
        /// </summary>
        public void Add(ChangedProperty changedProperty)
        {
            this.ValidateOpen();
            ChangedPropertyWithDocumentView changedPropertyWithView =
                    new ChangedPropertyWithDocumentView(changedProperty, DocumentView.UnsafeCurrent);
            if (!this.changedPropertiesSet.Contains(changedPropertyWithView))
            {
                this.changedProperties.Add(changedPropertyWithView);
                this.changedPropertiesSet.Add(changedPropertyWithView);
            }
        }

        /// <summary>
        /// Merges another queue's entries in their order and skips any that this accumulator
        /// already holds.
        /// </summary>
        public void Add(InternalEventsPropertyChangedQueue propertyChangedQueue)
        {
            this.ValidateOpen();
            foreach (ChangedPropertyWithDocumentView changedProperty in propertyChangedQueue.ChangedProperties)
            {
                if (!this.changedPropertiesSet.Contains(changedProperty))
                {
                    this.changedProperties.Add(changedProperty);
                    this.changedPropertiesSet.Add(changedProperty);
                }
            }
        }

        /// <summary>
        /// After Close, the accumulator is closed until Open is called again, which starts over
        /// with empty collections.
        /// </summary>
        public InternalEventsPropertyChangedQueue Close()
        {
            this.ValidateOpen();
            InternalEventsPropertyChangedQueue propertyChangedQueue =
                    new InternalEventsPropertyChangedQueue(this.changedProperties);
            // Nulling the fields after the list goes to the queue means this accumulator can no
            // longer change a list the queue now holds.
            this.changedProperties = null;
            this.changedPropertiesSet = null;
            this.open = false;
            return propertyChangedQueue;
        }

        public void Open()
        {
            this.changedProperties = new List<ChangedPropertyWithDocumentView>();
            this.changedPropertiesSet = new Set<ChangedPropertyWithDocumentView>();
            this.open = true;
        }

        private void ValidateOpen()
        {
            if (!this.open)
            {
                throw ExceptionHelper.InvalidOperation("Cannot operate on a closed transaction accumulator");
            }
        }
    }
}
