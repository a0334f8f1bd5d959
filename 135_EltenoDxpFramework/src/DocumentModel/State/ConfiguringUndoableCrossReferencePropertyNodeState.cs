/*
 * Keeps a cross-reference property's value and trigger manager while its node is being configured,
 * copying both from the previous state when it is constructed. From here the node can become
 * attached, detached or reconfiguring. Each new state is built from this object and copies the
 * same two fields, so they pass unchanged from state to state. The target-node multiplexor is
 * unavailable in this state and throws on get or set, with a message naming the current internal
 * state.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class ConfiguringUndoableCrossReferencePropertyNodeState<T> : ConfiguringUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        T value;

        /// <summary>
        /// The previous state must return Value and MutablePropertyTriggerManager without throwing,
        /// which rules out the snapshot and disposed states.
        /// </summary>
        public ConfiguringUndoableCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableCrossReferencePropertyNodeState<T> previousState) : base(owner)
        {
            this.value = previousState.Value;
            this.mutablePropertyTriggerManager = previousState.MutablePropertyTriggerManager;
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

        public override NodeState CreateAttachedNodeState()
        {
            return new AttachedUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        public override NodeState CreateReconfiguringNodeState()
        {
            return new ReconfiguringUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }
    }
}
