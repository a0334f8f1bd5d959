/*
 * Shared form of a runtime-attached leaf: it copies Value and the multiplexor from the
 * runtime-attached state when created and exposes them read-only. Setting either property throws.
 * The ways out are back to runtime attached, which copies both fields again, or disposal.
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedRuntimeAttachedUndoableCrossReferenceListLeafNodeState<T> : SharedRuntimeAttachedNodeState, IUndoableCrossReferenceListLeafNodeState<T>
    {

        #region constructors

        public SharedRuntimeAttachedUndoableCrossReferenceListLeafNodeState(RuntimeAttachedUndoableCrossReferenceListLeafNodeState<T> runtimeAttachedUndoableCrossReferenceListLeafNodeState,
            SharedComponentFactory sharedComponentFactory)
            : base(runtimeAttachedUndoableCrossReferenceListLeafNodeState, sharedComponentFactory)
        {
            snapshotMultiplexorOfTargetNode = runtimeAttachedUndoableCrossReferenceListLeafNodeState.SnapshotMultiplexorOfTargetNode;
            value = runtimeAttachedUndoableCrossReferenceListLeafNodeState.Value;
        }

        #endregion

        #region implement IUndoableCrossReferenceListLeafNodeState

        #region properties
        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { return snapshotMultiplexorOfTargetNode; }
            // Writes are rejected so the multiplexor captured when the state was shared stays
            // fixed.
            set { throw InvalidOperation("set the SnapshotMultiplexorOfTargetNode of a "); }
        }

        public T Value
        {
            get { return value; }
            set { throw InvalidOperation("set the Value of a "); }
        }
        #endregion
        #endregion

        public override NodeState CreateDisposedNodeState()
        {
            return DisposedUndoableCrossReferenceListLeafNodeState<T>.Create();
        }

        /// <summary>
        /// Rebuilds a runtime-attached state whose constructor copies the multiplexor and Value
        /// from this object.
        /// </summary>
        public override NodeState CreateRuntimeAttachedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new RuntimeAttachedUndoableCrossReferenceListLeafNodeState<T>(this, sharedComponentFactory);
        }

        #region fields

        /// <summary>
        /// Readonly, so Value cannot change while this shared state exists; unlike the other shared
        /// leaf states, there is no session-override path.
        /// </summary>
        private readonly T value;
        private SnapshotMultiplexor snapshotMultiplexorOfTargetNode;
        #endregion
    }
}
