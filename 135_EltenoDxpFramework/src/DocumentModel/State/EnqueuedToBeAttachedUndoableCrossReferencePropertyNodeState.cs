/*
 * Holds a cross-reference property's value and trigger manager while its node waits in a queue to
 * be attached, copying both from the previous state. The node leaves either by becoming attached
 * or by going back to detached. Both new states are built from this object, so the two fields
 * survive whichever way the queue resolves. Any access to the target-node multiplexor throws.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class EnqueuedToBeAttachedUndoableCrossReferencePropertyNodeState<T> : EnqueuedToBeAttachedUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        T value;

        /// <summary>
        /// Detached is the state that produces this one, and its getters supply both fields.
        /// </summary>
        public EnqueuedToBeAttachedUndoableCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableCrossReferencePropertyNodeState<T> previousState) : base(owner)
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

        /// <summary>
        /// The attached state's copy constructor takes both fields from this object; no shared
        /// component factory is involved on this path.
        /// </summary>
        public override NodeState CreateAttachedNodeState()
        {
            return new AttachedUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }
    }
}
