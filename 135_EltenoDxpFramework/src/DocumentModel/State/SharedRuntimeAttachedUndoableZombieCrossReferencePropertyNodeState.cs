/*
 * Adds a snapshot zombie to the read-only shared cross-reference property state. The constructor
 * copies nothing extra, so SnapshotZombie starts at its default value. Unlike the inherited value,
 * it can be set freely. Any access to ZombieHolder throws. Disposal and conversion back to
 * runtime-attached produce the matching zombie-aware state types.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
    internal class SharedRuntimeAttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> :
        SharedRuntimeAttachedUndoableCrossReferencePropertyNodeState<TNode>, IUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>
    	where TNode : DocumentNode
    {
        /// <summary>
        /// Not taken from the source state; it stays default until SnapshotZombie is set.
        /// </summary>
        private TZombie snapshotZombie;



        public SharedRuntimeAttachedUndoableZombieCrossReferencePropertyNodeState(RuntimeAttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie> runtimeAttachedUndoableZombieCrossReferencePropertyNodeState, SharedComponentFactory sharedComponentFactory) : base(runtimeAttachedUndoableZombieCrossReferencePropertyNodeState, sharedComponentFactory)
        {
        }



        public TZombie SnapshotZombie
        {
            get { return snapshotZombie; }
            set { snapshotZombie = value; }
        }



		public ZombieHolder<TNode, TZombie> ZombieHolder
		{
			// Both accessors throw, and the message includes the current InternalNodeState.
			get { throw ExceptionHelper.InvalidOperation("Attempt to get ZombieHolder from node in state {0}.", InternalNodeState); }
			set { throw ExceptionHelper.InvalidOperation("Attempt to set ZombieHolder from node in state {0}.", InternalNodeState); }
		}



        public override NodeState CreateDisposedNodeState()
        {
            return DisposedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>.Create();
        }



        public override NodeState CreateRuntimeAttachedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new RuntimeAttachedUndoableZombieCrossReferencePropertyNodeState<TNode, TZombie>(this, sharedComponentFactory);
        }
    }
}
