/*
 * Presents a frozen cross-reference property in its shared form, where reads and writes of the
 * value and trigger manager go through the current session overrides. The fields hold what was
 * captured from the frozen state at sharing time and are not written again. Setters record
 * overrides, getters return an override when one exists, and RemoveSessionOverrides clears both
 * entries so the captured fields show again.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedFrozenUndoableCrossReferencePropertyNodeState<T> : SharedFrozenUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        T value;

        public SharedFrozenUndoableCrossReferencePropertyNodeState(FrozenUndoableCrossReferencePropertyNodeState<T> frozenUndoableCrossReferencePropertyNodeState, SharedComponentFactory sharedComponentFactory) : base(frozenUndoableCrossReferencePropertyNodeState)
        {
            this.value = frozenUndoableCrossReferencePropertyNodeState.Value;

            // The trigger manager field is assigned only by this callback, with whatever the
            // factory passes it.
            sharedComponentFactory.Get(frozenUndoableCrossReferencePropertyNodeState.MutablePropertyTriggerManager, delegate(MutablePropertyTriggerManager<T> target) { this.mutablePropertyTriggerManager = target; });
        }

        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get
            {
                MutablePropertyTriggerManager<T> triggerManager;
                // For example, with a captured value A, after Value = B the getter returns B until
                // RemoveSessionOverrides runs, and then returns A again; the trigger manager works
                // the same way.
                if (SessionOverrides.CurrentOverrides.TryGetTriggerManager(this, out triggerManager))
                {
                    return triggerManager;
                }

                return this.mutablePropertyTriggerManager;
            }

            // Writes never touch the field, so the captured trigger manager stays intact
            // underneath any override.
            set { SessionOverrides.CurrentOverrides.SetTriggerManager(this, value); }
        }

        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { throw ExceptionHelper.InvalidOperation("Attempt to get SnapshotMultiplexorOfTargetNode from node in state {0}.", this.InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotMultiplexorOfTargetNode from node in state {0}.", this.InternalNodeState); }
        }

        public T Value
        {
            get
            {
                T sessionValue;
                if (SessionOverrides.CurrentOverrides.TryGetValue(this, out sessionValue))
                {
                    return sessionValue;
                }

                return this.value;
            }

            // As with the trigger manager, the captured value field is left untouched and only the
            // override entry changes.
            set { SessionOverrides.CurrentOverrides.SetValue(this, value); }
        }

        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        public override NodeState CreateFrozenNodeState(SharedComponentFactory sharedComponentFactory)
        {
            // Unsharing back to frozen reads Value through the getter above, so a current value
            // override becomes the frozen state's own value.
            return new FrozenUndoableCrossReferencePropertyNodeState<T>(this, sharedComponentFactory);
        }

        /// <summary>
        /// Calls the base cleanup first, then removes this state's value and trigger manager
        /// entries, after which both getters fall back to the captured fields.
        /// </summary>
        public override void RemoveSessionOverrides()
        {
            base.RemoveSessionOverrides();

            SessionOverrides.CurrentOverrides.RemoveValue(this);
            SessionOverrides.CurrentOverrides.RemoveTriggerManager(this);
        }
    }
}
