using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Node state for an IUndoableZombieCrossReferencePropertyNode in a EnqueuedToBeFrozen state.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeFrozenUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> : EnqueuedToBeFrozenUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
		where TNode : DocumentNode
	{
		/// <summary>
		/// Initializes an instance of the EnqueuedToBeFrozenUndoableZombieCrossReferencePropertyNodeState class.
		/// </summary>
		public EnqueuedToBeFrozenUndoableZombieCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> previousState) : 
			base(owner, previousState)
		{
			// The holder is kept while queued so that freeze or detach can pass it on.
			zombieHolder = previousState.ZombieHolder;
		}

		/// <summary>
		/// Should not have valid value.
		/// </summary>
		public TZombie SnapshotZombie
		{
			get { throw ExceptionHelper.InvalidOperation("Attempt to get SnapshotZombie from node in state {0}.", InternalNodeState); }
			set { throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotZombie from node in state {0}.", InternalNodeState); }
		}

		/// <summary>
		/// Gets the ZombieHolder
		/// </summary>
		public ZombieHolder<TNode, TZombie> ZombieHolder
		{
			get { return zombieHolder; }
			set { zombieHolder = value; }
		}

		/// <summary>
		/// Creates a new detached node state for this node state.
		/// </summary>
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}
		
		/// <summary>
		/// Creates a new frozen node state for this node state.
		/// </summary>
		public override NodeState CreateFrozenNodeState()
		{
			return new FrozenUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}

		private ZombieHolder<TNode, TZombie> zombieHolder;
	}
}
