/*
 * Read-only shared form of a runtime-attached cross-reference property. The constructor captures
 * the target node's snapshot multiplexor and the value, and gets the trigger manager through the
 * factory callback. All three setters throw, and no session override exists here, so every session
 * sees the same data. To change the property, a caller must first turn it back into a
 * runtime-attached state with CreateRuntimeAttachedNodeState.
 */
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
    internal class SharedRuntimeAttachedUndoableCrossReferencePropertyNodeState<T> :
        SharedRuntimeAttachedUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        private readonly T value;
        private MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        private readonly SnapshotMultiplexor snapshotMultiplexorOfTargetNode;



        public SharedRuntimeAttachedUndoableCrossReferencePropertyNodeState(RuntimeAttachedUndoableCrossReferencePropertyNodeState<T> runtimeAttachedUndoableCrossReferencePropertyNodeState, SharedComponentFactory sharedComponentFactory) : base(runtimeAttachedUndoableCrossReferencePropertyNodeState, sharedComponentFactory)
        {
            this.snapshotMultiplexorOfTargetNode = runtimeAttachedUndoableCrossReferencePropertyNodeState.SnapshotMultiplexorOfTargetNode;
			// The trigger manager field is set through the callback, when the factory invokes it.
			sharedComponentFactory.Get(runtimeAttachedUndoableCrossReferencePropertyNodeState.MutablePropertyTriggerManager, value => mutablePropertyTriggerManager = value);
            this.value = runtimeAttachedUndoableCrossReferencePropertyNodeState.Value;
        }



		public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
		{
            get { return mutablePropertyTriggerManager; }
		    // Throws instead of storing, so the shared trigger manager cannot be replaced.
		    set { throw InvalidOperation("set the MutablePropertyTriggerManager of a "); }
		}


		public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
		{
            get { return snapshotMultiplexorOfTargetNode; }
			set { throw InvalidOperation("set the SnapshotMultiplexorOfTargetNode of a "); }
		}


		public T Value
		{
			get { return value; }
			set { throw InvalidOperation("set the Value of a "); }
		}



        public override NodeState CreateDisposedNodeState()
        {
            return DisposedUndoableCrossReferencePropertyNodeState<T>.Create();
        }



		public override NodeState CreateRuntimeAttachedNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new RuntimeAttachedUndoableCrossReferencePropertyNodeState<T>(this, sharedComponentFactory);
		}
	}
}
