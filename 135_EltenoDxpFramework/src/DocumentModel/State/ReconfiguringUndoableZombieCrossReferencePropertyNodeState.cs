/*
 * Reconfiguring state for a zombie cross-reference property. It carries the zombie holder taken
 * from the previous state and throws on any snapshot zombie access. It passes itself to the
 * attached or detached zombie state that comes next.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class ReconfiguringUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> : ReconfiguringUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
		where TNode : DocumentNode
	{
		//
		// instance members
		//
		private ZombieHolder<TNode, TZombie> zombieHolder;

		public ReconfiguringUndoableZombieCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> previousState)
			: base(owner, previousState)
		{
			// Read after the base constructor has copied the cross-reference data, so only the
			// holder is added here.
			zombieHolder = previousState.ZombieHolder;
		}


		public TZombie SnapshotZombie
		{
			get
			{
				throw ExceptionHelper.InvalidOperation("Attempt to get SnapshotZombie from node in state {0}.", InternalNodeState);
			}
			set
			{
				throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotZombie from node in state {0}.", InternalNodeState);
			}
		}
		public ZombieHolder<TNode, TZombie> ZombieHolder
		{
			get
			{
				return zombieHolder;
			}
			set
			{
				zombieHolder = value;
			}
		}

		//
		// methods and node state transitions -- long-range states
		//
		public override NodeState CreateAttachedNodeState()
		{
			// Chooses the zombie form of the attached state and hands over this state as its
			// predecessor.
			return new AttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}
	}
}
