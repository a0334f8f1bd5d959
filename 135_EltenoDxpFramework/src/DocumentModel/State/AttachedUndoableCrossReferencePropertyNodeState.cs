/*
 * Holds a cross-reference property's value and trigger manager while its node is attached, and
 * builds the detached or shared state the node moves to next. Each constructor fills both fields,
 * either from the state the node is leaving or from a shared state. Both outgoing transitions pass
 * this object to the new state, so the value and trigger manager carry over. The target-node
 * multiplexor is not kept in this state, and any access to it throws.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class AttachedUndoableCrossReferencePropertyNodeState<T> : AttachedUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        T value;

        public AttachedUndoableCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableCrossReferencePropertyNodeState<T> previousState) : base(owner)
        {
            this.value = previousState.Value;
            this.mutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
        }

        /// <summary>
        /// Rebuilding from a shared state takes the master document's value directly. The trigger
        /// manager field is assigned only inside the callback handed to the factory, so it holds
        /// whatever the factory supplies when it invokes that callback.
        /// </summary>
        public AttachedUndoableCrossReferencePropertyNodeState(SharedUndoableCrossReferencePropertyNodeState<T> sharedUndoableCrossReferencePropertyNodeState, SharedComponentFactory sharedComponentFactory) : base(sharedUndoableCrossReferencePropertyNodeState, sharedComponentFactory)
        {
            this.value = sharedUndoableCrossReferencePropertyNodeState.MasterDocumentValue;

            sharedComponentFactory.Get(sharedUndoableCrossReferencePropertyNodeState.MasterDocumentMutablePropertyTriggerManager, delegate(MutablePropertyTriggerManager<T> value) { this.mutablePropertyTriggerManager = value; });
        }

        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get { return this.mutablePropertyTriggerManager; }
            set { this.mutablePropertyTriggerManager = value; }
        }

        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            // Both accessors throw, and the message names the current internal state.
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
            // Both outgoing transitions record the same from-attached counter before building the
            // next state.
            CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();
            
            return new DetachedUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        public override NodeState CreateSharedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromAttached();
            
            return new SharedUndoableCrossReferencePropertyNodeState<T>(this, sharedComponentFactory);
        }
    }
}
