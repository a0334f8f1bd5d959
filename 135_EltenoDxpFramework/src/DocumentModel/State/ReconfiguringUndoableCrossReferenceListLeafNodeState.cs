/*
 * Reconfiguring leaf state: it carries Value from the previous state and can go to attached or
 * detached. New, configuring and detached states create it, each passing itself so Value is kept
 * across the reconfiguration.
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class ReconfiguringUndoableCrossReferenceListLeafNodeState<T> : ReconfiguringNodeState, IUndoableCrossReferenceListLeafNodeState<T>
    {

        #region constructors

        /// <summary>
        /// Copies Value from whichever state started the reconfiguration.
        /// </summary>
        public ReconfiguringUndoableCrossReferenceListLeafNodeState(IDocumentNodeOwner owner, IUndoableCrossReferenceListLeafNodeState<T> previousState)
            : base(owner)
        {
            value = previousState.Value;
        }

        public ReconfiguringUndoableCrossReferenceListLeafNodeState() : base(null)
        {
            value = default;
        }

        #endregion

        #region implement IUndoableCrossReferenceListLeafNodeState

        #region properties
        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            // No multiplexor is kept while reconfiguring, so both accessors throw and report the
            // current InternalNodeState.
            get { throw ExceptionHelper.InvalidOperation("Attempt to get SnapshotMultiplexorOfTargetNode from node in state {0}.", InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotMultiplexorOfTargetNode from node in state {0}.", InternalNodeState); }
        }

        public T Value
        {
            get { return value; }
            set { this.value = value; }
        }
        #endregion
        #endregion

        /// <summary>
        /// Goes through the attached constructor that takes an owner and a previous state, which
        /// copies Value; that constructor records no performance counter.
        /// </summary>
        public override NodeState CreateAttachedNodeState()
        {
            return new AttachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        #region fields
        private T value;

        #endregion
    }
}
