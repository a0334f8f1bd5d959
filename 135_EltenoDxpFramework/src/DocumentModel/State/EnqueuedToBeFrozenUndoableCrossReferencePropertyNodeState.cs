/*
 * Holds a cross-reference property's value and trigger manager while its node waits to be frozen.
 * The wait resolves either to frozen or back to detached, and each new state copies both fields
 * from this object. Reading or writing the target-node multiplexor throws with the current
 * internal state in the message.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class EnqueuedToBeFrozenUndoableCrossReferencePropertyNodeState<T> : EnqueuedToBeFrozenUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        T value;

        /// <summary>
        /// Both fields are read from the previous state's getters; detached is the state that
        /// produces this one.
        /// </summary>
        public EnqueuedToBeFrozenUndoableCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableCrossReferencePropertyNodeState<T> previousState) : base(owner)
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

        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        /// <summary>
        /// The frozen state built here can later be turned into a shared-frozen state, where writes
        /// go to session overrides instead of to its fields.
        /// </summary>
        public override NodeState CreateFrozenNodeState()
        {
            return new FrozenUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }
    }
}
