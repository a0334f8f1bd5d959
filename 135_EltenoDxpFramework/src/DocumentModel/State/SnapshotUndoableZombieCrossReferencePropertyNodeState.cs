/*
 * Snapshot state for a zombie cross-reference property. Unlike the other zombie states, it keeps a
 * snapshot zombie value and refuses access to the zombie holder. It is created either from a
 * generation or from a shared snapshot state, and it passes itself to the shared snapshot state it
 * can become.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class SnapshotUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> : SnapshotUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
		where TNode : DocumentNode
	{
		//
		// instance members
		//
		private TZombie snapshotZombie;

		public SnapshotUndoableZombieCrossReferencePropertyNodeState(int generation) : base(generation)
		{
		}

		public SnapshotUndoableZombieCrossReferencePropertyNodeState(SharedSnapshotUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> sharedSnapshotUndoableZombieCrossReferencePropertyNodeState, SharedComponentFactory sharedComponentFactory)
			: base(sharedSnapshotUndoableZombieCrossReferencePropertyNodeState, sharedComponentFactory)
		{
			// Copied from the shared snapshot state when returning from it.
			snapshotZombie = sharedSnapshotUndoableZombieCrossReferencePropertyNodeState.SnapshotZombie;
		}


		public TZombie SnapshotZombie
		{
			get
			{
				return snapshotZombie;
			}
			set
			{
				snapshotZombie = value;
			}
		}
		public ZombieHolder<TNode, TZombie> ZombieHolder
		{
			get
			{
				// Zombie holders are not kept in snapshot states, so both accessors throw.
				throw ExceptionHelper.InvalidOperation("Attempt to get ZombieHolder from node in state {0}.", InternalNodeState);
			}
			set
			{
				throw ExceptionHelper.InvalidOperation("Attempt to set ZombieHolder from node in state {0}.", InternalNodeState);
			}
		}

		//
		// methods and node state transitions -- long-range states
		//
		public override NodeState CreateSharedSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
		{
			// Passes this state so the shared snapshot state can take the snapshot zombie from it.
			return new SharedSnapshotUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(this, sharedComponentFactory);
		}
	}
}
