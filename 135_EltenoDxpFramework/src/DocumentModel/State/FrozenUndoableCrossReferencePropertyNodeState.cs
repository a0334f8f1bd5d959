/*
 * Holds a cross-reference property's value and trigger manager for a frozen node, and converts
 * between that and the shared-frozen form. One constructor copies from the previous mutable state;
 * the other rebuilds from a shared-frozen state, resolving its trigger manager through the
 * factory. Leaving this state produces either a detached state or a new shared-frozen state built
 * from this object.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class FrozenUndoableCrossReferencePropertyNodeState<T> : FrozenUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        T value;

        public FrozenUndoableCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableCrossReferencePropertyNodeState<T> previousState) : base(owner)
        {
            this.value = previousState.Value;
            this.mutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
        }

        /// <summary>
        /// Reading Value from the shared-frozen state returns a session override when one exists,
        /// so the unshared copy keeps that override as its own value. The trigger manager getter on
        /// that state also prefers the override, and its result reaches the field only through the
        /// factory callback.
        /// </summary>
        public FrozenUndoableCrossReferencePropertyNodeState(SharedFrozenUndoableCrossReferencePropertyNodeState<T> frozenUndoableCrossReferencePropertyNodeState, SharedComponentFactory sharedComponentFactory) : base(frozenUndoableCrossReferencePropertyNodeState)
        {
            this.value = frozenUndoableCrossReferencePropertyNodeState.Value;

            sharedComponentFactory.Get(frozenUndoableCrossReferencePropertyNodeState.MutablePropertyTriggerManager, delegate(MutablePropertyTriggerManager<T> target) { this.mutablePropertyTriggerManager = target; });
        }

        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get { return this.mutablePropertyTriggerManager; }
            set { this.mutablePropertyTriggerManager = value; }
        }

        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { throw ExceptionHelper.InvalidOperation("Attempt to get SnapshotMultiplexorOfTargetNode from node in state {0}.", this.InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set SnapshotMultiplexorOfTargetNode from node in state {0}.", this.InternalNodeState); }
        }

        public T Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        /// <summary>
        /// The shared form captures this object's current value and trigger manager as its fields.
        /// </summary>
        public override NodeState CreateSharedFrozenNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedFrozenUndoableCrossReferencePropertyNodeState<T>(this, sharedComponentFactory);
        }
    }
}
