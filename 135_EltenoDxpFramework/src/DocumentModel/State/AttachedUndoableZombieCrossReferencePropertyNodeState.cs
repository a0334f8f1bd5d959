using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Node state for an IUndoableZombieCrossReferencePropertyNode in a attached state.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AttachedUndoableZombieCrossReferencePropertyNodeState<TNode,TZombie> : AttachedUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
		where TNode : DocumentNode
	{
		/// <summary>
		/// Initializes an instance of the AttachedUndoableZombieCrossReferencePropertyNodeState class.
		/// </summary>
		public AttachedUndoableZombieCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> previousState)
			: base(owner, previousState)
		{
			// The zombie holder moves unchanged from the previous state, alongside the value the
			// base constructor copies.
			zombieHolder = previousState.ZombieHolder;
		}

		/// <summary>
		/// Creates an attached state from a shared state.
		/// </summary>
		public AttachedUndoableZombieCrossReferencePropertyNodeState(SharedUndoableZombieCrossReferencePropertyNodeState<TNode,TZombie> sharedUndoableZombieCrossReferencePropertyNodeState, SharedComponentFactory sharedComponentFactory)
			: base(sharedUndoableZombieCrossReferencePropertyNodeState, sharedComponentFactory)
		{
			// Takes the master document's holder, ignoring any session-specific state.
			zombieHolder = sharedUndoableZombieCrossReferencePropertyNodeState.MasterDocumentZombieHolder;
		}


		/// <summary>
		/// Should not have valid value.
		/// </summary>
		public TZombie SnapshotZombie
		{
			// In this state the zombie is held only through ZombieHolder; SnapshotZombie always
			// throws.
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
		/// <returns></returns>
		public override NodeState CreateDetachedNodeState()
		{
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();

			return new DetachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(Owner, this);
		}

		/// <summary>
		/// Creates a new shared node state for this node state.
		/// </summary>
		public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();

			return new SharedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(this, sharedComponentFactory);
		}

		private ZombieHolder<TNode, TZombie> zombieHolder;
	}
}
