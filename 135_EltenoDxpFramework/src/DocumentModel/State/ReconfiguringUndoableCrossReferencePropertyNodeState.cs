/*
 * Holds a cross-reference property's value and trigger manager while its node is reconfigured. The
 * new, configuring and detached states can move into it, and it leaves by becoming attached or
 * detached. Each transition copies the two fields forward, and any access to the target-node
 * multiplexor throws.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class ReconfiguringUndoableCrossReferencePropertyNodeState<T> : ReconfiguringUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        T value;

        /// <summary>
        /// The previous state's getters are read once here, so later assignments to that state's
        /// properties do not reach this one.
        /// </summary>
        public ReconfiguringUndoableCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableCrossReferencePropertyNodeState<T> previousState) : base(owner)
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
    }
}
