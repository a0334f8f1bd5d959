/*
 * Snapshot leaf state: it holds only the SnapshotMultiplexorOfTargetNode, and Value throws on get
 * and set. It is created either with a generation number or from its shared counterpart, copying
 * the multiplexor. Its one transition here converts it to a shared snapshot state.
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SnapshotUndoableCrossReferenceListLeafNodeState<T> : SnapshotNodeState, IUndoableCrossReferenceListLeafNodeState<T> 
    {

        #region constructors
        /// <summary>
        /// The multiplexor stays null until assigned through the property.
        /// </summary>
        public SnapshotUndoableCrossReferenceListLeafNodeState(int generation) : base(generation) { }

        /// <summary>
        /// Copies the multiplexor back from the shared snapshot state; the generation is handled by
        /// the base constructor.
        /// </summary>
        public SnapshotUndoableCrossReferenceListLeafNodeState(SharedSnapshotUndoableCrossReferenceListLeafNodeState<T> sharedSnapshotUndoableCrossReferenceListLeafNodeState)
            : base(sharedSnapshotUndoableCrossReferenceListLeafNodeState)
        {
            snapshotMultiplexorOfTargetNode = sharedSnapshotUndoableCrossReferenceListLeafNodeState.SnapshotMultiplexorOfTargetNode;
        }
        #endregion

        #region implement IUndoableCrossReferenceListLeafNodeState

        #region properties
        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { return snapshotMultiplexorOfTargetNode; }
            set { snapshotMultiplexorOfTargetNode = value; }
        }

        /// <summary>
        /// A snapshot leaf carries no value of its own, so any attempt to read or write one throws
        /// and reports the current InternalNodeState.
        /// </summary>
        public T Value
        {
            get { throw ExceptionHelper.InvalidOperation("Attempt to get Value from node in state {0}.", InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set Value from node in state {0}.", InternalNodeState); }
        }
        #endregion
        #endregion

        /// <summary>
        /// The shared snapshot state is built from this object, and the reverse constructor copies
        /// the multiplexor back from it.
        /// </summary>
        public override NodeState CreateSharedSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {            
            return new SharedSnapshotUndoableCrossReferenceListLeafNodeState<T>(this);
        }

        #region fields
        private SnapshotMultiplexor snapshotMultiplexorOfTargetNode;

        #endregion
    }

}
