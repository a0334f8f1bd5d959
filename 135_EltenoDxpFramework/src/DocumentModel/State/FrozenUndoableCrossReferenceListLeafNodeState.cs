/*
 * Frozen leaf state and its shared counterpart. The frozen class holds Value as a plain field. The
 * shared-frozen class keeps the frozen value as a base, lets the current session override it,
 * returns the override when one exists and writes only to the overrides. The two convert into each
 * other, each constructor copying Value from the other, and either can be detached, which copies
 * Value through the getter.
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class FrozenUndoableCrossReferenceListLeafNodeState<T> : FrozenNodeState, IUndoableCrossReferenceListLeafNodeState<T>
    {
        #region constructors

        /// <summary>
        /// Reached from a new or enqueued-to-be-frozen state, copying Value from it.
        /// </summary>
        public FrozenUndoableCrossReferenceListLeafNodeState(IDocumentNodeOwner owner, IUndoableCrossReferenceListLeafNodeState<T> previousState)
            : base(owner)
        {
            value = previousState.Value;
        }

        public FrozenUndoableCrossReferenceListLeafNodeState() : base((IDocumentNodeOwner)null)
        {
            value = default;
        }

        /// <summary>
        /// Reads Value through the shared state's getter, so if the current session holds an
        /// override, that override rather than the stored frozen value becomes this state's Value.
        /// </summary>
        public FrozenUndoableCrossReferenceListLeafNodeState(SharedFrozenUndoableCrossReferenceListLeafNodeState<T> frozenUndoableCrossReferenceListLeafNodeState)
            : base(frozenUndoableCrossReferenceListLeafNodeState)
        {
            value = frozenUndoableCrossReferenceListLeafNodeState.Value;
        }

        #endregion

        #region implement IUndoableCrossReferenceListLeafNodeState

        #region properties
        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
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

        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        /// <summary>
        /// The shared-frozen constructor copies Value directly from this object, so that value
        /// becomes the fallback that sessions can override.
        /// </summary>
        public override NodeState CreateSharedFrozenNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedFrozenUndoableCrossReferenceListLeafNodeState<T>(this);
        }

        #region fields
        private T value;

        #endregion
    }

    /// <summary>
    /// Shared frozen state: one stored Value plus per-session overrides held in
    /// SessionOverrides.CurrentOverrides, keyed by this state object.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedFrozenUndoableCrossReferenceListLeafNodeState<T> : SharedFrozenNodeState, IUndoableCrossReferenceListLeafNodeState<T> 
    {

        #region constructors
        public SharedFrozenUndoableCrossReferenceListLeafNodeState(FrozenUndoableCrossReferenceListLeafNodeState<T> frozenUndoableCrossReferenceListLeafNodeState)
            : base(frozenUndoableCrossReferenceListLeafNodeState)
        {
            value = frozenUndoableCrossReferenceListLeafNodeState.Value;
        }
        #endregion

        #region implement IUndoableCrossReferenceListLeafNodeState

        #region properties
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
                // Example: the stored value is A and a session sets B through the setter; this
                // getter then returns B in that session, and A again once RemoveSessionOverrides
                // has removed the override.
                return SessionOverrides.CurrentOverrides.TryGetValue(this, out result) ? result : value;
            }
            // Writes only to the current session's overrides; the field is never changed after
            // construction.
            set { SessionOverrides.CurrentOverrides.SetValue(this, value); }
        }
        #endregion
        #endregion

        public override NodeState CreateDetachedNodeState()
        {            
            return new DetachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateFrozenNodeState(SharedComponentFactory sharedComponentFactory)
        {            
            return new FrozenUndoableCrossReferenceListLeafNodeState<T>(this);
        }

        /// <summary>
        /// Runs the base cleanup first, then removes this state's value override and its trigger
        /// manager from the current session.
        /// </summary>
        public override void RemoveSessionOverrides()
        {
            base.RemoveSessionOverrides();
            SessionOverrides.CurrentOverrides.RemoveValue(this);
            SessionOverrides.CurrentOverrides.RemoveTriggerManager(this);
        }

        #region fields
        /// <summary>
        /// Set only by the constructor; it serves as the fallback when the session has no override.
        /// </summary>
        private T value;

        #endregion
    }
}
