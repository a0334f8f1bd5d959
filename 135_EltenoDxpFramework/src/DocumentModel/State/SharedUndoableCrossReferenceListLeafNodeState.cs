/*
 * Shared leaf state built when an attached leaf is shared. It keeps the attached Value as the
 * master document value and lets each session override it through SessionOverrides. Reads prefer
 * the session override, writes go only to the override, and converting back to attached reads
 * MasterDocumentValue instead of Value.
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedUndoableCrossReferenceListLeafNodeState<T> : SharedNodeState, IUndoableCrossReferenceListLeafNodeState<T>
    {

        #region constructors

        public SharedUndoableCrossReferenceListLeafNodeState(AttachedUndoableCrossReferenceListLeafNodeState<T> attachedUndoableCrossReferenceListLeafNodeState, SharedComponentFactory sharedComponentFactory)
            : base(attachedUndoableCrossReferenceListLeafNodeState, sharedComponentFactory)
        {
            // Captured once from the attached state; later writes go to session overrides, not to
            // this field.
            value = attachedUndoableCrossReferenceListLeafNodeState.Value;
        }

        #endregion

        #region implement IUndoableCrossReferenceListLeafNodeState

        #region properties
        /// <summary>
        /// Bypasses session overrides; the attached-from-shared constructor reads this, so the
        /// stored value comes back rather than any override.
        /// </summary>
        public T MasterDocumentValue
        {
            get { return value; }
        }

        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { throw ExceptionHelper.InvalidOperation("Attempt to get SnapshotMultiplexorOfTargetNode from node in state {0}.", InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotMultiplexorOfTargetNode from node in state {0}.", InternalNodeState); }
        }

        public T Value
        {
            get
            {
                T result;
                // Example: the master value is A and a session sets B, so Value returns B in that
                // session while MasterDocumentValue still returns A.
                return SessionOverrides.CurrentOverrides.TryGetValue(this, out result) ? result : value;
            }
            set { SessionOverrides.CurrentOverrides.SetValue(this, value); }
        }
        #endregion
        #endregion

        /// <summary>
        /// Detaching reads Value through the getter, so a pending session override is what the
        /// detached state receives.
        /// </summary>
        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateAttachedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            // Counts the transition out of shared before the attached state is rebuilt with the
            // factory.
            CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromShared();
            return new AttachedUndoableCrossReferenceListLeafNodeState<T>(this, sharedComponentFactory);
        }

        /// <summary>
        /// Runs the base cleanup first, then removes this state's value override from the current
        /// session; later reads fall back to the master value.
        /// </summary>
        public override void RemoveSessionOverrides()
        {
            base.RemoveSessionOverrides();
            SessionOverrides.CurrentOverrides.RemoveValue(this);
        }

        #region fields
        private T value;

        #endregion
    }
}
