/*
 * Records the internal and external event handler connections that mutable property triggers
 * register for a property, each kind in its own UnfoldManager created on the first add. Unfold
 * applies every recorded connection to a given property value and Fold removes them again, both
 * only while the manager is active. Activate and Inactivate throw when repeated, so they must
 * alternate, starting from the active state set by the public constructor. The triggers and the
 * flag are reached through virtual properties, so the shared subclass built by ToShared can supply
 * them differently. This base class refuses to be unshared.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel {
    /// <summary>
    /// A manager used to store information about references created by a mutable property trigger.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class MutablePropertyTriggerManager<T> : ISharedComponent {
        /// <summary>
        /// Starts true in the public constructor; the copying constructor takes the source's value.
        /// </summary>
        private bool isActive;
        private UnfoldManager<InternalEventHandlerConnection, T> internalTriggers;
        private UnfoldManager<ExternalEventHandlerConnection, T> externalTriggers;
        
        internal MutablePropertyTriggerManager() {
            this.isActive = true;
        }

        /// <summary>
        /// Reads the source's fields directly, not its virtual properties, and lets the factory
        /// supply the counterpart of each UnfoldManager.
        /// </summary>
        protected MutablePropertyTriggerManager(MutablePropertyTriggerManager<T> triggerManager, SharedComponentFactory sharedComponentFactory) {
            isActive = triggerManager.isActive;
            sharedComponentFactory.Get(triggerManager.internalTriggers, value => internalTriggers = value);
            sharedComponentFactory.Get(triggerManager.externalTriggers, value => externalTriggers = value);
        }

        /// <summary>
        /// The cast only picks the protected constructor; the shared manager is copied like any
        /// other.
        /// </summary>
        public MutablePropertyTriggerManager(SharedMutablePropertyTriggerManager<T> sharedMutablePropertyTriggerManager, SharedComponentFactory sharedComponentFactory)
            : this((MutablePropertyTriggerManager<T>) sharedMutablePropertyTriggerManager, sharedComponentFactory) {
        }

        /// <summary>
        /// Every method except the copying constructor and RemoveSessionOverrides goes through
        /// these properties, so an override changes where the triggers are kept.
        /// </summary>
        protected virtual UnfoldManager<InternalEventHandlerConnection, T> InternalTriggers {
            get { return internalTriggers; }
            set { internalTriggers = value; }
        }

        protected virtual UnfoldManager<ExternalEventHandlerConnection, T> ExternalTriggers {
            get { return externalTriggers; }
            set { externalTriggers = value; }
        }

        protected virtual bool IsActive {
            get { return isActive; }
            set { isActive = value; }
        }

        internal void Unfold(IMutableProperty<T> mutableProperty) {
            if (IsActive) {
                // Each property is read once into a local, so the null check and the use see the
                // same manager.
                UnfoldManager<ExternalEventHandlerConnection, T> externalTriggers = ExternalTriggers;
                if (externalTriggers != null) {
                    externalTriggers.UnfoldIfValueIsNotNull(mutableProperty, (t, dependant) => t.AddExternal(dependant));
                }

                UnfoldManager<InternalEventHandlerConnection, T> internalTriggers = InternalTriggers;
                if (internalTriggers != null) {
                    internalTriggers.UnfoldIfValueIsNotNull(mutableProperty, (t, dependant) => t.AddInternal(dependant));
                }
            }
        }

        /// <summary>
        /// Mirror of Unfold: removes the recorded connections from the current value while active.
        /// </summary>
        internal void Fold() {
            if (IsActive) {
                UnfoldManager<ExternalEventHandlerConnection, T> externalTriggers = ExternalTriggers;
                if (externalTriggers != null) {
                    externalTriggers.Fold((t, dependant) => t.RemoveExternal(dependant));
                }

                UnfoldManager<InternalEventHandlerConnection, T> internalTriggers = InternalTriggers;
                if (internalTriggers != null) {
                    internalTriggers.Fold((t, dependant) => t.RemoveInternal(dependant));
                }
            }
        }

        internal void Activate() {
            if (IsActive) {
                throw new InvalidOperationException("Attempt to activate a MutablePropertyTriggerManager that is already activated.");
            }
            IsActive = true;
        }

        /// <summary>
        /// The node is used only to name the owner type and property in the error message.
        /// </summary>
        internal void Inactivate(UndoablePropertyNode undoablePropertyNode) {
            if (!IsActive) {
                throw ExceptionHelper.InvalidOperation("Attempt to inactivate a MutablePropertyTriggerManager that is already inactivated. Node: {0}, property: {1}",
                    undoablePropertyNode.NodeInternals.Owner.GetType().Name, undoablePropertyNode.Name);
            }
            IsActive = false;
        }

        /// <summary>
        /// The trigger manager is created on the first registration; the final argument applies the
        /// connection at once only while active.
        /// </summary>
        internal void AddInternal(IMutableProperty<T> mutableProperty, InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer) {
            UnfoldManager<InternalEventHandlerConnection, T> internalTriggers = InternalTriggers;
            if (internalTriggers == null) {
                internalTriggers = new UnfoldManager<InternalEventHandlerConnection, T>();
                InternalTriggers = internalTriggers;
            }
            internalTriggers.Add(mutableProperty, dependant, declarer, (trigger, internalEventHandlerConnection) => trigger.AddInternal(internalEventHandlerConnection), IsActive);
        }

        /// <summary>
        /// The connection is always dropped from the record, but it is undone on the property only
        /// when shallFold is set and the manager is active. For example, shallFold true on an
        /// inactive manager removes the record and leaves the property alone.
        /// </summary>
        internal void RemoveInternal(InternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer, bool shallFold) {
            InternalTriggers.Remove(dependant, declarer, (trigger, internalEventHandlerConnection) => trigger.RemoveInternal(internalEventHandlerConnection), shallFold && IsActive);
        }

        internal void AddExternal(IMutableProperty<T> mutableProperty, ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer) {
            UnfoldManager<ExternalEventHandlerConnection, T> externalTriggers = ExternalTriggers;
            if (externalTriggers == null) {
                externalTriggers = new UnfoldManager<ExternalEventHandlerConnection, T>();
                ExternalTriggers = externalTriggers;
            }
            externalTriggers.Add(mutableProperty, dependant, declarer, (trigger, externalEventHandlerConnection) => trigger.AddExternal(externalEventHandlerConnection), IsActive);
        }

        internal void RemoveExternal(ExternalEventHandlerConnection dependant, ReferenceTriggerDeclarer<T> declarer, bool shallFold) {
            // The non-short-circuit & gives the same result as && here, since both sides are plain
            // bools.
            ExternalTriggers.Remove(dependant, declarer, (trigger, externalEventHandlerConnection) => trigger.RemoveExternal(externalEventHandlerConnection), IsActive & shallFold);
        }

        /// <summary>
        /// Checks if there are any internal or external triggers left in the managers.
        /// </summary>
        internal void ValidateIsEmpty() {
            // A kind that was never added to has no manager yet and counts as empty.
            UnfoldManager<InternalEventHandlerConnection, T> internalTriggers = InternalTriggers;
            if (internalTriggers != null) {
                internalTriggers.ValidateIsEmpty();
            }

            UnfoldManager<ExternalEventHandlerConnection, T> externalTriggers = ExternalTriggers;
            if (externalTriggers != null) {
                externalTriggers.ValidateIsEmpty();
            }
        }

        #region ISharedComponent Members

        public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory) {
            return new SharedMutablePropertyTriggerManager<T>(this, sharedComponentFactory);
        }

        /// <summary>
        /// Routed through a virtual method so the shared subclass can do the unsharing this class
        /// refuses.
        /// </summary>
        ISharedComponent ISharedComponent.FromShared(SharedComponentFactory sharedComponentFactory) {
            return FromSharedCore(sharedComponentFactory);
        }

        /// <summary>
        /// Creates an unshared version of the shared object.
        /// </summary>
        /// <param name="sharedComponentFactory">The factory that encapsulates all ISharedComponents of the source document.</param>
        protected virtual ISharedComponent FromSharedCore(SharedComponentFactory sharedComponentFactory) {
            throw ExceptionHelper.InvalidOperation("Attempt to unshare a non-shared {0}", GetType());
        }

        void ISharedComponent.RemoveSessionOverrides() {
            // Reads the fields, not the virtual properties. A kind without a manager yet instead
            // has its session override cleared, keyed by this manager.
            if (internalTriggers != null) {
                ((ISharedComponent) internalTriggers).RemoveSessionOverrides();
            } else { // in case the internal triggers has not yet been "materialized"
                SessionOverrides.CurrentOverrides.RemoveInternalUnfoldManagerThreadSafe(this);
            }
            if (externalTriggers != null) {
                ((ISharedComponent) externalTriggers).RemoveSessionOverrides();
            } else { // in case the external triggers has not yet been "materialized"
                SessionOverrides.CurrentOverrides.RemoveExternalUnfoldManager(this);
            }
            // Finally drops this manager's own value override, whatever happened to the triggers.
            SessionOverrides.CurrentOverrides.RemoveValueThreadSafe(this);
        }
        #endregion
    }
}
