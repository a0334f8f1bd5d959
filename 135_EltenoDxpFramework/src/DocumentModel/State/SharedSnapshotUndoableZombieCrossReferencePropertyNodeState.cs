/*
 * Snapshot state for a zombie cross-reference property. On top of the cross-reference snapshot
 * state, it holds the zombie value copied from its source
 * SnapshotUndoableZombieCrossReferencePropertyNodeState. The zombie can be read, but setting it
 * throws, and the zombie holder can be neither read nor set. UnshareSnapshotNodeState rebuilds a
 * SnapshotUndoableZombieCrossReferencePropertyNodeState from this instance.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedSnapshotUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> : SharedSnapshotUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
    	where TNode : DocumentNode
    {
        /// <summary>
        /// Readonly and set once from the source state; the property setter throws rather than
        /// replacing it.
        /// </summary>
        private readonly TZombie snapshotZombie;

        public SharedSnapshotUndoableZombieCrossReferencePropertyNodeState(SnapshotUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> snapshotNodeState, SharedComponentFactory sharedComponentFactory)
            : base(snapshotNodeState, sharedComponentFactory)
        {
            snapshotZombie = snapshotNodeState.SnapshotZombie;
        }

        public TZombie SnapshotZombie
        {
            get { return snapshotZombie; }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotZombie on node in state {0}.", InternalNodeState); }
        }

        public ZombieHolder<TNode, TZombie> ZombieHolder
        {
            get { throw ExceptionHelper.InvalidOperation("Attempt to get ZombieHolder from node in state {0}.", InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set ZombieHolder on node in state {0}.", InternalNodeState); }
        }

        public override SnapshotNodeState UnshareSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SnapshotUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(this, sharedComponentFactory);
        }
    }
}
