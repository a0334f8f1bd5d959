/*
 * Holds a cross-reference property's value and trigger manager while its node is detached; most
 * other states in this set can fall back to it. From here the node can be disposed, queued to be
 * attached, queued to be frozen, or reconfigured. Every transition except disposal passes this
 * object to the next state, so both fields carry over.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class DetachedUndoableCrossReferencePropertyNodeState<T> : DetachedUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        T value;

        /// <summary>
        /// Starts with no owner and with the value and trigger manager at their defaults.
        /// </summary>
        public DetachedUndoableCrossReferencePropertyNodeState() : base(null)
        {
        }

        /// <summary>
        /// When the previous state is shared-frozen, its Value and trigger manager getters return
        /// any session override first. The detached copy therefore captures the overridden values
        /// rather than the captured shared ones.
        /// </summary>
        public DetachedUndoableCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableCrossReferencePropertyNodeState<T> previousState) : base(owner)
        {
            this.value = previousState.Value;
            this.mutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
        }

        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get { return this.mutablePropertyTriggerManager; }
            set { this.mutablePropertyTriggerManager = value; }
        }

        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { throw ExceptionHelper.InvalidOperation("Attempt to get SnapshotMultiplexorOfTargetNode from node in state {0}.", this.InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotMultiplexorOfTargetNode from node in state {0}.", this.InternalNodeState); }
        }

        public T Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public override NodeState CreateDisposedNodeState()
        {
            // Disposal reuses one instance per type argument and does not carry the value or
            // trigger manager forward.
            return DisposedUndoableCrossReferencePropertyNodeState<T>.Create();
        }

        public override NodeState CreateEnqueuedToBeAttachedNodeState()
        {
            return new EnqueuedToBeAttachedUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        public override NodeState CreateEnqueuedToBeFrozenNodeState()
        {
            return new EnqueuedToBeFrozenUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        public override NodeState CreateReconfiguringNodeState()
        {
            return new ReconfiguringUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }
    }
}
