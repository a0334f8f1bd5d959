/*
 * Runtime-attached leaf state holding both Value and SnapshotMultiplexorOfTargetNode as settable
 * fields. It is entered from the configuring-for-runtime-attach state or rebuilt from its shared
 * counterpart, copying both fields in either case. From here it can become shared or disposed.
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class RuntimeAttachedUndoableCrossReferenceListLeafNodeState<T> : RuntimeAttachedNodeState, IUndoableCrossReferenceListLeafNodeState<T>
    {
        #region constructors

        /// <summary>
        /// Reads the multiplexor from previousState, so the previous state has to be one whose
        /// accessor returns it; the configuring-for-runtime-attach state does, while attached or
        /// detached states throw.
        /// </summary>
        public RuntimeAttachedUndoableCrossReferenceListLeafNodeState(IDocumentNodeOwner owner, IUndoableCrossReferenceListLeafNodeState<T> previousState) : base(owner)
        {
            snapshotMultiplexorOfTargetNode = previousState.SnapshotMultiplexorOfTargetNode;
            value = previousState.Value;
        }

        /// <summary>
        /// Copies both fields back from the shared runtime-attached state, where they were
        /// read-only, making them settable again.
        /// </summary>
        public RuntimeAttachedUndoableCrossReferenceListLeafNodeState(SharedRuntimeAttachedUndoableCrossReferenceListLeafNodeState<T> sharedRuntimeAttachedUndoableCrossReferenceListLeafNodeState,
            SharedComponentFactory sharedComponentFactory)
            : base(sharedRuntimeAttachedUndoableCrossReferenceListLeafNodeState, sharedComponentFactory)
        {
            snapshotMultiplexorOfTargetNode = sharedRuntimeAttachedUndoableCrossReferenceListLeafNodeState.SnapshotMultiplexorOfTargetNode;
            value = sharedRuntimeAttachedUndoableCrossReferenceListLeafNodeState.Value;
        }

        #endregion

        #region implement IUndoableCrossReferenceListLeafNodeState

        #region properties
        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { return snapshotMultiplexorOfTargetNode; }
            set { snapshotMultiplexorOfTargetNode = value; }
        }

        public T Value
        {
            get { return value; }
            set { this.value = value; }
        }
        #endregion

        #region methods

        /// <summary>
        /// Disposal discards both fields and returns the singleton disposed state.
        /// </summary>
        public override NodeState CreateDisposedNodeState()
        {            
            return DisposedUndoableCrossReferenceListLeafNodeState<T>.Create();
        }
        #endregion
        #endregion

        /// <summary>
        /// The shared state copies both fields, and they become read-only there.
        /// </summary>
        public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
        {            
            return new SharedRuntimeAttachedUndoableCrossReferenceListLeafNodeState<T>(this, sharedComponentFactory);
        }

        #region fields
        private SnapshotMultiplexor snapshotMultiplexorOfTargetNode;
        private T value;

        #endregion
    }
}
