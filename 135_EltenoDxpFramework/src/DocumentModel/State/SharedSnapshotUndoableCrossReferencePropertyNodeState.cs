/*
 * Snapshot state for a cross-reference property that carries the target node's snapshot
 * multiplexor, taken from the SnapshotUndoableCrossReferencePropertyNodeState it is built from.
 * The value and the trigger manager are not available here: reading or writing either throws an
 * invalid-operation exception naming the InternalNodeState. UnshareSnapshotNodeState turns this
 * state back into a SnapshotUndoableCrossReferencePropertyNodeState built from it.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedSnapshotUndoableCrossReferencePropertyNodeState<T> : SharedSnapshotUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        /// <summary>
        /// The setter replaces it directly on this instance; no session override map is involved.
        /// </summary>
        private SnapshotMultiplexor snapshotMultiplexorOfTargetNode;

        public SharedSnapshotUndoableCrossReferencePropertyNodeState(SnapshotUndoableCrossReferencePropertyNodeState<T> snapshotNodeState, SharedComponentFactory sharedComponentFactory)
            : base(snapshotNodeState, sharedComponentFactory)
        {
            snapshotMultiplexorOfTargetNode = snapshotNodeState.SnapshotMultiplexorOfTargetNode;
        }

        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            // Both accessors throw; the message carries InternalNodeState, which the base class
            // gives as SharedSnapshot.
            get { throw ExceptionHelper.InvalidOperation("Attempt to get MutablePropertyTriggerManager from node in state {0}.", InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set MutablePropertyTriggerManager from node in state {0}.", InternalNodeState); }
        }

        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { return snapshotMultiplexorOfTargetNode; }
            set { snapshotMultiplexorOfTargetNode = value; }
        }

        public T Value
        {
            get { throw ExceptionHelper.InvalidOperation("Attempt to get Value from node in state {0}.", InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set Value from node in state {0}.", InternalNodeState); }
        }

        public override SnapshotNodeState UnshareSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SnapshotUndoableCrossReferencePropertyNodeState<T>(this, sharedComponentFactory);
        }
    }
}
