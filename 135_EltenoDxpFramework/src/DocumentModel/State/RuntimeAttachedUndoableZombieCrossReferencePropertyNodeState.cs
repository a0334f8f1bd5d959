using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	/// <summary>
	/// Node state for an UndoableZombieCrossReferencePropertyNode in a RuntimeAttached state.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RuntimeAttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> : RuntimeAttachedUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
		where TNode : DocumentNode
	{
		/// <summary>
		/// Initializes an instance of the RuntimeAttachedUndoableZombieCrossReferencePropertyNodeState class.
		/// </summary>
		public RuntimeAttachedUndoableZombieCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> previousState)
			: base(owner, previousState)
		{
			// With no holder in the previous state, the snapshot zombie keeps its default value.
			if (previousState.ZombieHolder != null)
			{
				// From here on the zombie is stored directly; ZombieHolder throws in this state.
				snapshotZombie = previousState.ZombieHolder.Zombie;
			}
		}

		/// <summary>
		/// Creates a RuntimeAttached state from a shared state.
		/// </summary>
		public RuntimeAttachedUndoableZombieCrossReferencePropertyNodeState(SharedRuntimeAttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> sharedRuntimeAttachedUndoableZombieCrossReferencePropertyNodeState, SharedComponentFactory sharedComponentFactory)
			: base(sharedRuntimeAttachedUndoableZombieCrossReferencePropertyNodeState, sharedComponentFactory)
		{
		}


		/// <summary>
		/// Gets or sets the zombie of the snapshot.
		/// </summary>
		public TZombie SnapshotZombie
		{
			get { return snapshotZombie; }
			set { snapshotZombie = value; }
		}

		/// <summary>
		/// Should not have valid value.
		/// </summary>
		public ZombieHolder<TNode, TZombie> ZombieHolder
		{
			// In the runtime-attached state only SnapshotZombie is valid, so both accessors throw.
			get { throw ExceptionHelper.InvalidOperation("Attempt to get ZombieHolder from node in state {0}.", InternalNodeState); }
			set { throw ExceptionHelper.InvalidOperation("Attempt to set ZombieHolder from node in state {0}.", InternalNodeState); }
		}

		/// <summary>
		/// Creates a Disposed node state for this node state.
		/// </summary>
		public override NodeState CreateDisposedNodeState()
		{
			return DisposedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>.Create();
		}
		
		/// <summary>
		/// Creates a Shared node state for this node state.
		/// </summary>
		public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new SharedRuntimeAttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(this, sharedComponentFactory);
		}

		private TZombie snapshotZombie;
	}
}
