/*
 * Acts as the snapshot multiplexor for a mutable property node and as that node's trigger host.
 * Internal and external trigger registrations are forwarded to the live node. Thread-safe
 * invalidation targets are kept here in an UnfoldManager, and every method that touches that
 * manager locks on it. An active flag decides whether those targets are applied to the current
 * property value at once. The flag lives in the current session overrides when the multiplexor is
 * shared and in a field otherwise. ActivateMutablePropertyTriggers throws if the flag is already
 * set, so it has to follow a deactivation.
 */
using System;
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel {
    [DoNotUseOutsideAssembly]
    internal class MutablePropertySnapshotMultiplexor<TNode> : SnapshotMultiplexor, IMutablePropertyTriggerHost<TNode>, ISharedComponent {
        /// <summary>
        /// Used only while the multiplexor is not shared, or when a shared one has no session
        /// override.
        /// </summary>
        private bool areMutablePropertyTriggersActive;
        /// <summary>
        /// Not readonly because Share and UnShare swap it for the factory's counterpart; it is also
        /// the lock object.
        /// </summary>
        private UnfoldManager<IThreadSafeInvalidationTarget, TNode> threadSafeTriggers;

        public MutablePropertySnapshotMultiplexor(UndoablePropertyNode liveNode)
            : base(liveNode) {
            threadSafeTriggers = new UnfoldManager<IThreadSafeInvalidationTarget, TNode>();
            areMutablePropertyTriggersActive = false;
        }

        internal IMutableProperty<TNode> MutableProperty {
            get {
                return LiveNode as IMutableProperty<TNode>;
            }
        }

        /// <summary>
        /// Whether MutablePropertyTriggers are active or not. Some operations deactivates the triggers while performing operations. In the end, the triggers are activated or
        /// deactivated again (depending on the effect the operation has on the snapshot multiplexor).
        /// The setter only operates on the node. Updating of local overrides is in <see cref="FoldMutablePropertyTriggersAndMarkAsInactive"/> and <see cref="ActivateMutablePropertyTriggers"/>.
        /// </summary>
        private bool AreMutablePropertyTriggersActive {
            get {
                bool result;
                // A session override wins when present; a shared multiplexor without one falls
                // back to the field.
                if (IsShared && SessionOverrides.CurrentOverrides.TryGetAreMutablePropertyTriggersActiveThreadSafe(this, out result)) {
                    return result;
                }
                return areMutablePropertyTriggersActive;
            }
            set {
                // Writes only the override, so the field keeps the value that sessions without an
                // override fall back to.
                if (IsShared) {
                    SessionOverrides.CurrentOverrides.SetAreMutablePropertyTriggersActiveThreadSafe(this, value);
                } else {
                    areMutablePropertyTriggersActive = value;
                }
            }
        }

        internal void UnfoldMutablePropertyTriggers(IMutableProperty<TNode> mutableProperty) {
            lock (threadSafeTriggers) {
                if (AreMutablePropertyTriggersActive) {
                    // Applies each stored invalidation target to the given property through
                    // AddRuntimePropertyValueDependencies.
                    threadSafeTriggers.UnfoldIfValueIsNotNull(mutableProperty,
                        (t, dependant) => t.AddRuntimePropertyValueDependencies(dependant));
                }
            }
        }

        internal void FoldMutablePropertyTriggers() {
            lock (threadSafeTriggers) {
                if (AreMutablePropertyTriggersActive) {
                    threadSafeTriggers.Fold((t, dependant) => t.RemoveRuntimePropertyValueDependencies(dependant));
                }
            }
        }

        /// <summary>
        /// Inactivates the MutablePropertyTriggers. Updates the local overrides, and folds the mutable property trigger to prepare for a term change on the node.
        /// </summary>
        internal void FoldMutablePropertyTriggersAndMarkAsInactive() {
            // Dependencies are removed only if they were applied, but the flag is cleared either
            // way, so a repeated call does nothing more.
            lock (threadSafeTriggers) {
                if (AreMutablePropertyTriggersActive) {
                    threadSafeTriggers.Fold((t, dependant) => t.RemoveRuntimePropertyValueDependencies(dependant));
                }
                AreMutablePropertyTriggersActive = false;
            }
        }

        /// <summary>
        /// Activates the MutablePropertyTriggers. Updates the local override.
        /// </summary>
        internal void ActivateMutablePropertyTriggers() {
            lock (threadSafeTriggers) {
                if (AreMutablePropertyTriggersActive) {
                    throw new InvalidOperationException("Attempt to activate MutablePropertyTriggers on a MutablePropertySnapshotMultiplexor that is already activated.");
                }
                AreMutablePropertyTriggersActive = true;
            }
        }

        #region IMutablePropertyTriggerHost Members

        /// <summary>
        /// Only invalidation targets are stored here; the other registrations go straight to the
        /// live node as the mutable property.
        /// </summary>
        public void AddInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<TNode> declarer) {
            MutableProperty.AddInternal(target, declarer);
        }

        public void RemoveInternal(InternalEventHandlerConnection target, ReferenceTriggerDeclarer<TNode> declarer) {
            MutableProperty.RemoveInternal(target, declarer);
        }

        public void AddExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<TNode> declarer) {
            MutableProperty.AddExternal(target, declarer);
        }

        public void RemoveExternal(ExternalEventHandlerConnection target, ReferenceTriggerDeclarer<TNode> declarer) {
            MutableProperty.RemoveExternal(target, declarer);
        }

        public void AddInvalidation(IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<TNode> declarer) {
            lock (threadSafeTriggers) {
                // The node comes from the base multiplexor; the cast throws if it is of another
                // type, and a null node stops the registration with an exception.
                IMutableProperty<TNode> node = (IMutableProperty<TNode>) GetNode();
                if (node == null) {
                    throw new InvalidOperationException("The mutable property is null.");
                }
                // The last argument applies the dependency at once only when active; otherwise the
                // target is just recorded.
                threadSafeTriggers.Add(node, target, declarer, (trigger, threadSafeInvalidationTarget) => trigger.AddRuntimePropertyValueDependencies(threadSafeInvalidationTarget),
                    AreMutablePropertyTriggersActive);
            }
        }

        public void RemoveInvalidation(IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<TNode> declarer) {
            lock (threadSafeTriggers) {
                threadSafeTriggers.Remove(target, declarer, (trigger, threadSafeInvalidationTarget) => trigger.RemoveRuntimePropertyValueDependencies(threadSafeInvalidationTarget),
                    AreMutablePropertyTriggersActive);
            }
        }
        #endregion

        /// <summary>
        /// Sharing keeps this same instance; the per-session state is the activation flag held in
        /// the session overrides.
        /// </summary>
        public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory) {
            return this;
        }

        public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory) {
            return this;
        }

        public void RemoveSessionOverrides() {
        }

        /// <summary>
        /// The base part is shared first, then the invalidation trigger manager is swapped for the
        /// one the factory supplies.
        /// </summary>
        public override void Share(SharedComponentFactory sharedComponentFactory) {
            base.Share(sharedComponentFactory);
            sharedComponentFactory.Get(threadSafeTriggers, value => threadSafeTriggers = value);
        }

        public override void UnShare(SharedComponentFactory sharedComponentFactory) {
            base.UnShare(sharedComponentFactory);
            sharedComponentFactory.Get(threadSafeTriggers, value => threadSafeTriggers = value);
        }
    }
}
