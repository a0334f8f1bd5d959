/*
 * Detached state of a leaf: it keeps Value while the node is out of the document and offers moves
 * to disposed, enqueued-to-be-attached, enqueued-to-be-frozen or reconfiguring, each except
 * disposal copying Value. The multiplexor accessors throw in this state.
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class DetachedUndoableCrossReferenceListLeafNodeState<T> : DetachedNodeState, IUndoableCrossReferenceListLeafNodeState<T>
    {

        #region constructors
        /// <summary>
        /// Passes a null owner and leaves value at default(T) implicitly.
        /// </summary>
        public DetachedUndoableCrossReferenceListLeafNodeState() : base(null)
        {
        }

        /// <summary>
        /// Reached from most of the other leaf states, each passing itself, so Value survives
        /// detachment.
        /// </summary>
        public DetachedUndoableCrossReferenceListLeafNodeState(IDocumentNodeOwner owner, IUndoableCrossReferenceListLeafNodeState<T> previousState)
            : base(owner)
        {
            value = previousState.Value;
        }

        #endregion

        #region implement IUndoableCrossReferenceListLeafNodeState

        #region properties
        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { throw ExceptionHelper.InvalidOperation("Attempt to get SnapshotMultiplexorOfTargetNode from node in state {0}.", InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotMultiplexorOfTargetNode from node in state {0}.", InternalNodeState); }
        }

        public T Value
        {
            get { return value; }
            set { this.value = value; }
        }
        #endregion
        #endregion

        /// <summary>
        /// Disposal returns the shared singleton and drops Value; any later Value access on the
        /// node throws.
        /// </summary>
        public override NodeState CreateDisposedNodeState()
        {
            return DisposedUndoableCrossReferenceListLeafNodeState<T>.Create();
        }

        public override NodeState CreateEnqueuedToBeAttachedNodeState()
        {
            return new EnqueuedToBeAttachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateEnqueuedToBeFrozenNodeState()
        {
            return new EnqueuedToBeFrozenUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateReconfiguringNodeState()
        {
            return new ReconfiguringUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        #region fields
        private T value;

        #endregion
    }
}
