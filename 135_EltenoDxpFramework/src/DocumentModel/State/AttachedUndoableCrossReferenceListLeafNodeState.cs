/*
 * Holds the typed Value of an undoable cross-reference list leaf across the lifecycle states a
 * node moves through, with one class per state, each implementing
 * IUndoableCrossReferenceListLeafNodeState<T>. A transition is made by calling a
 * Create...NodeState method on the current state. That method builds the next state object and
 * passes itself as previousState, so the new constructor copies Value across, and the caller then
 * uses the returned object in place of the old one. In every state in this file,
 * SnapshotMultiplexorOfTargetNode cannot be read or written and throws InvalidOperation naming the
 * current InternalNodeState. The parameterless constructors pass a null owner and leave Value at
 * default(T).
 */
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    /// <summary>
    /// Attached state of the leaf: Value is a plain field, and leaving this state is counted
    /// through the DocumentModelFramework performance counters before the next state is built.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class AttachedUndoableCrossReferenceListLeafNodeState<T> : AttachedNodeState, IUndoableCrossReferenceListLeafNodeState<T>
    {            
        #region constructors

        /// <summary>
        /// Takes Value from whichever state the node was in before, using the interface getter, so
        /// any IUndoableCrossReferenceListLeafNodeState&lt;T&gt; that does not throw on Value can
        /// precede this one.
        /// </summary>
        public AttachedUndoableCrossReferenceListLeafNodeState(IDocumentNodeOwner owner, IUndoableCrossReferenceListLeafNodeState<T> previousState)
            : base(owner)            
        {
            value = previousState.Value;
        }

        /// <summary>
        /// Rebuilds the attached state from a shared one. It reads MasterDocumentValue rather than
        /// Value, so a value a session set through SessionOverrides while the state was shared is
        /// not carried back into the attached state.
        /// </summary>
        public AttachedUndoableCrossReferenceListLeafNodeState(SharedUndoableCrossReferenceListLeafNodeState<T> sharedUndoableCrossReferenceListLeafNodeState,
            SharedComponentFactory sharedComponentFactory)
            : base(sharedUndoableCrossReferenceListLeafNodeState, sharedComponentFactory)
        {
            value = sharedUndoableCrossReferenceListLeafNodeState.MasterDocumentValue;
        }

        public AttachedUndoableCrossReferenceListLeafNodeState() : base(null)
        {
            value = default;
        }

        #endregion

        #region implement IUndoableCrossReferenceListLeafNodeState

        #region properties

        /// <summary>
        /// This state keeps no multiplexor, so both accessors throw; a caller reaching for it in
        /// the wrong lifecycle state fails at once instead of reading null.
        /// </summary>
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

        /// <summary>
        /// Counts the transition out of attached, then hands this object over as previousState so
        /// the detached state starts with the same Value.
        /// </summary>
        public override NodeState CreateDetachedNodeState()
        {            
            CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();
            return new DetachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        /// <summary>
        /// Counts the transition, then builds the shared state from this object; the shared state
        /// stores this Value as its MasterDocumentValue, which the shared-to-attached constructor
        /// reads back later.
        /// </summary>
        public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
        {            
            CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();
            return new SharedUndoableCrossReferenceListLeafNodeState<T>(this, sharedComponentFactory);
        }

        #region fields
        /// <summary>
        /// Plain storage; unlike the shared leaf states, no session overrides are consulted on read
        /// or write.
        /// </summary>
        private T value;

        #endregion
    }

    /// <summary>
    /// Starting state of a fresh leaf. It has only a parameterless constructor, so Value begins at
    /// default(T) until assigned, and the Create methods pass on whatever Owner the NewNodeState
    /// base holds.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class NewUndoableCrossReferenceListLeafNodeState<T> : NewNodeState, IUndoableCrossReferenceListLeafNodeState<T> 
    {

        #region constructors
        public NewUndoableCrossReferenceListLeafNodeState(){}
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

        /// <summary>
        /// Each of these six factories passes this object as previousState, so a Value assigned
        /// while the node was new is copied into whichever state comes next.
        /// </summary>
        public override NodeState CreateAttachedNodeState()
        {
            return new AttachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateConfiguringForRuntimeAttachNodeState()
        {
            return new ConfiguringForRuntimeAttachUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateConfiguringNodeState()
        {
            return new ConfiguringUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateFrozenNodeState()
        {
            return new FrozenUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateReconfiguringNodeState()
        {
            return new ReconfiguringUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        #region fields

        private T value;
	
        #endregion
    }

    /// <summary>
    /// Configuring state: it can move on to attached, detached or reconfiguring, and each of those
    /// targets copies Value from this object.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class ConfiguringUndoableCrossReferenceListLeafNodeState<T> : ConfiguringNodeState, IUndoableCrossReferenceListLeafNodeState<T> 
    {

        #region constructors
        /// <summary>
        /// Copies Value from the previous state, for example from a new state when
        /// CreateConfiguringNodeState is called on it.
        /// </summary>
        public ConfiguringUndoableCrossReferenceListLeafNodeState(IDocumentNodeOwner owner, IUndoableCrossReferenceListLeafNodeState<T> previousState)
            : base(owner)
        {
            value = previousState.Value;
        }

        public ConfiguringUndoableCrossReferenceListLeafNodeState() : base(null)
        {
            value = default;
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
        public override NodeState CreateAttachedNodeState()
        {
            return new AttachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        public override NodeState CreateReconfiguringNodeState()
        {
            return new ReconfiguringUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }

        #region fields
        private T value;

        #endregion
    }

    /// <summary>
    /// Enqueued-to-be-attached state: only attached and detached are offered as next states, and
    /// both carry Value over.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class EnqueuedToBeAttachedUndoableCrossReferenceListLeafNodeState<T> : EnqueuedToBeAttachedNodeState, IUndoableCrossReferenceListLeafNodeState<T> 
    {

        #region constructors
        public EnqueuedToBeAttachedUndoableCrossReferenceListLeafNodeState(IDocumentNodeOwner owner, IUndoableCrossReferenceListLeafNodeState<T> previousState)
            : base(owner)
        {
            value = previousState.Value;
        }

        public EnqueuedToBeAttachedUndoableCrossReferenceListLeafNodeState() : base(null)
        {
            value = default;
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

    /// <summary>
    /// Enqueued-to-be-frozen state: it leads to frozen or detached. The frozen state copies Value
    /// as a plain field, and a later shared-frozen state can layer session overrides over it.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal class EnqueuedToBeFrozenUndoableCrossReferenceListLeafNodeState<T> : EnqueuedToBeFrozenNodeState, IUndoableCrossReferenceListLeafNodeState<T> 
    {

        #region constructors
        public EnqueuedToBeFrozenUndoableCrossReferenceListLeafNodeState(IDocumentNodeOwner owner, IUndoableCrossReferenceListLeafNodeState<T> previousState)
            : base(owner)
        {
            value = previousState.Value;
        }

        public EnqueuedToBeFrozenUndoableCrossReferenceListLeafNodeState() : base(null)
        {
            value = default;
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

        public override NodeState CreateFrozenNodeState()
        {
            return new FrozenUndoableCrossReferenceListLeafNodeState<T>(Owner, this);
        }


        #region fields
        private T value;

        #endregion
    }
}
