/*
 * Shared snapshot form of a cross-reference list leaf. It keeps only the target-node multiplexor
 * and throws on any attempt to read or write Value. Unsharing builds a new snapshot list-leaf
 * state from this object and does not use the factory argument.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedSnapshotUndoableCrossReferenceListLeafNodeState<T> : SharedSnapshotNodeState, IUndoableCrossReferenceListLeafNodeState<T>
    {
        SnapshotMultiplexor snapshotMultiplexorOfTargetNode;

        /// <summary>
        /// Only the multiplexor is copied from the snapshot state, and it stays settable on the
        /// shared form.
        /// </summary>
        public SharedSnapshotUndoableCrossReferenceListLeafNodeState(SnapshotUndoableCrossReferenceListLeafNodeState<T> snapshotNodeState) : base(snapshotNodeState)
        {
            this.snapshotMultiplexorOfTargetNode = snapshotNodeState.SnapshotMultiplexorOfTargetNode;
        }

        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { return this.snapshotMultiplexorOfTargetNode; }
            set { this.snapshotMultiplexorOfTargetNode = value; }
        }

        public T Value
        {
            // Both accessors throw with the current internal state in the message, so a value
            // never exists in this form.
            get { throw ExceptionHelper.InvalidOperation("Attempt to get Value from node in state {0}.", this.InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set Value from node in state {0}.", this.InternalNodeState); }
        }

        public override SnapshotNodeState UnshareSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SnapshotUndoableCrossReferenceListLeafNodeState<T>(this);
        }
    }
}
