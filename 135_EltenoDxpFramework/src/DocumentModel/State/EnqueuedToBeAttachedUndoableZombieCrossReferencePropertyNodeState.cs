using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Node state for an IUndoableZombieCrossReferencePropertyNode in a EnqueuedToBeAttached state.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class EnqueuedToBeAttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> : EnqueuedToBeAttachedUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
		where TNode : DocumentNode
	{
		/// <summary>
		/// Initializes an instance of the EnqueuedToBeAttachedUndoableZombieCrossReferencePropertyNodeState class.
		/// </summary>
		public EnqueuedToBeAttachedUndoableZombieCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> previousState) : 
			base(owner, previousState)
		{
			// The holder is kept while queued so that attach or detach can pass it on.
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
		/// Gets the Zombie Holder
		/// </summary>
		public ZombieHolder<TNode, TZombie> ZombieHolder
		{
			get { return zombieHolder; }
			set { zombieHolder = value; }
		}

		/// <summary>
		/// Creates an attached node state for this node state.
		/// </summary>
		public override NodeState CreateAttachedNodeState()
		{
			return new AttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}
		
		/// <summary>
		/// Creates a new detached node state for this node state.
		/// </summary>
		public override NodeState CreateDetachedNodeState()
		{
			return new DetachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}

		private ZombieHolder<TNode, TZombie> zombieHolder;
	}
}
