/*
 * Transitional state a leaf passes through on its way to runtime attached. Besides Value, it
 * stores a settable SnapshotMultiplexorOfTargetNode, and the runtime-attached state it creates
 * reads both fields from it.
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class ConfiguringForRuntimeAttachUndoableCrossReferenceListLeafNodeState<T> : ConfiguringForRuntimeAttachNodeState, IUndoableCrossReferenceListLeafNodeState<T>
    {
        #region constructors

        /// <summary>
        /// Copies only Value; the multiplexor starts null and is expected to be set before
        /// CreateRuntimeAttachedNodeState, otherwise the runtime-attached state receives null.
        /// </summary>
        public ConfiguringForRuntimeAttachUndoableCrossReferenceListLeafNodeState(IDocumentNodeOwner owner, IUndoableCrossReferenceListLeafNodeState<T> previousState)
            : base(owner)
        {
            value = previousState.Value;
        }

        public ConfiguringForRuntimeAttachUndoableCrossReferenceListLeafNodeState() : base(null)
        {
            value = default;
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
        #endregion


        public override NodeState CreateDetachedNodeState()
        {            
            return new DetachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        /// <summary>
        /// The runtime-attached constructor reads SnapshotMultiplexorOfTargetNode from this object,
        /// which works here because this state stores one; the same constructor would throw on a
        /// previous state whose accessor throws.
        /// </summary>
        public override NodeState CreateRuntimeAttachedNodeState()
        {            
            return new RuntimeAttachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        #region fields
        private SnapshotMultiplexor snapshotMultiplexorOfTargetNode;
        private T value;

        #endregion
    }
}
