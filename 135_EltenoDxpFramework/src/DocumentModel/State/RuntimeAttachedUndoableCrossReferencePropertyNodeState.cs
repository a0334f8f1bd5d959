/*
 * Holds a runtime-attached cross-reference property's target-node multiplexor, trigger manager and
 * value, and can produce a shared form or a disposed one. It is entered from the
 * configuring-for-runtime-attach state, or rebuilt from a shared runtime-attached state through
 * the second constructor. Unlike the plain attached state, it keeps the multiplexor readable and
 * writable and has no transition to detached.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class RuntimeAttachedUndoableCrossReferencePropertyNodeState<T> : RuntimeAttachedUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        SnapshotMultiplexor snapshotMultiplexorOfTargetNode;
        T value;

        /// <summary>
        /// This reads the previous state's multiplexor, so it works only with states whose getter
        /// returns one, such as configuring for runtime attach. Passing a state whose getter
        /// throws, like New or Detached, fails here.
        /// </summary>
        public RuntimeAttachedUndoableCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableCrossReferencePropertyNodeState<T> previousState) : base(owner)
        {
            this.snapshotMultiplexorOfTargetNode = previousState.SnapshotMultiplexorOfTargetNode;
            this.mutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
            this.value = previousState.Value;
        }

        /// <summary>
        /// The multiplexor and value are copied directly, while the trigger manager is assigned by
        /// the callback the factory is given.
        /// </summary>
        public RuntimeAttachedUndoableCrossReferencePropertyNodeState(SharedRuntimeAttachedUndoableCrossReferencePropertyNodeState<T> sharedRuntimeAttachedUndoableCrossReferencePropertyNodeState, SharedComponentFactory sharedComponentFactory) : base(sharedRuntimeAttachedUndoableCrossReferencePropertyNodeState, sharedComponentFactory)
        {
            this.snapshotMultiplexorOfTargetNode = sharedRuntimeAttachedUndoableCrossReferencePropertyNodeState.SnapshotMultiplexorOfTargetNode;
            sharedComponentFactory.Get(sharedRuntimeAttachedUndoableCrossReferencePropertyNodeState.MutablePropertyTriggerManager, delegate(MutablePropertyTriggerManager<T> value) { this.mutablePropertyTriggerManager = value; });
            this.value = sharedRuntimeAttachedUndoableCrossReferencePropertyNodeState.Value;
        }

        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get { return this.mutablePropertyTriggerManager; }
            set { this.mutablePropertyTriggerManager = value; }
        }

        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { return this.snapshotMultiplexorOfTargetNode; }
            set { this.snapshotMultiplexorOfTargetNode = value; }
        }

        public T Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Disposal returns the per-type singleton, so the three fields are not carried forward.
        /// </summary>
        public override NodeState CreateDisposedNodeState()
        {
            return DisposedUndoableCrossReferencePropertyNodeState<T>.Create();
        }

        public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedRuntimeAttachedUndoableCrossReferencePropertyNodeState<T>(this, sharedComponentFactory);
        }
    }
}
