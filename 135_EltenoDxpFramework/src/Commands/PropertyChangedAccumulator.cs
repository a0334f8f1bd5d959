/*
 * Collects changed properties between Open and Close and hands them out as a PropertyChangedQueue,
 * ordered and without duplicates. A list keeps the order in which properties were first seen. A
 * set mirrors it only to answer "already added?" quickly. Every Add overload updates both
 * together. Open must come before any Add or Close. Close returns the accumulator to the closed
 * state, and a later Open starts again from fresh empty collections.
 */
using System;
using Elteno.Dxp.Internal;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Commands
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class PropertyChangedAccumulator
    {
        /// <summary>
        /// Set by Open and cleared by Close. ValidateOpen checks it before every Add and Close.
        /// </summary>
        private bool open;
        /// <summary>
        /// Keeps first-seen order and becomes the content of the queue returned by Close. It is
        /// null before the first Open and after Close.
        /// </summary>
        private List<ChangedProperty> changedProperties;
        /// <summary>
        /// Holds exactly the same entries as changedProperties and is used only for the duplicate
        /// check.
        /// </summary>
        private Set<ChangedProperty> changedPropertiesSet;

        private void ValidateOpen()
        {
            if (!open)
            {
                throw ExceptionHelper.InvalidOperation("Cannot operate on a closed transaction accumulator");
            }
        }

        /// <summary>
        /// Both collections are replaced, so calling Open again while already open discards
        /// everything accumulated so far.
        /// </summary>
        public void Open()
        {
            this.changedProperties = new List<ChangedProperty>();
            this.changedPropertiesSet = new Set<ChangedProperty>();
            this.open = true;
        }

        /// <summary>
        /// A property already present is skipped, and its first position is kept: adding A, B, A
        /// yields [A, B].
        /// </summary>
        public void Add(ChangedProperty changedProperty)
        {
            ValidateOpen();

            if (!changedPropertiesSet.Contains(changedProperty))
            {
                this.changedProperties.Add(changedProperty);
                this.changedPropertiesSet.Add(changedProperty);
            }
        }

        public void Add(InternalEventsPropertyChangedQueue propertyChangedQueue)
        {
            ValidateOpen();

            foreach (ChangedPropertyWithDocumentView changedPropertyWithDocumentView in propertyChangedQueue.ChangedProperties)
            {
                // Only the inner ChangedProperty of each queued entry is kept; the wrapper is
                // dropped.
                ChangedProperty changedProperty = changedPropertyWithDocumentView.ChangedProperty;
                if (!changedPropertiesSet.Contains(changedProperty))
                {
                    this.changedProperties.Add(changedProperty);
                    this.changedPropertiesSet.Add(changedProperty);
                }
            }
        }

        public void Add(PropertyChangedQueue propertyChangedQueue)
        {
            ValidateOpen();

            // A null queue is a no-op, but only after the open check, so a closed accumulator
            // still throws.
            if (propertyChangedQueue == null)
            {
                return;
            }

            foreach (ChangedProperty changedProperty in propertyChangedQueue.ChangedProperties)
            {
                if (!changedPropertiesSet.Contains(changedProperty))
                {
                    this.changedProperties.Add(changedProperty);
                    this.changedPropertiesSet.Add(changedProperty);
                }
            }
        }

        internal bool IsOpen
        {
            get { return open; }
        }

        public PropertyChangedQueue Close()
        {
            ValidateOpen();

            // The queue receives the list itself. Clearing the fields afterwards means nothing
            // added through this accumulator can reach the returned queue.
            PropertyChangedQueue propertyChangedQueue =
                new PropertyChangedQueue(changedProperties);

            this.changedProperties = null;
            this.changedPropertiesSet = null;

            this.open = false;

            return propertyChangedQueue;
        }
    }
}
