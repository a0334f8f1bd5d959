/*
 * Carries a cross-reference property's value and trigger manager through the
 * configuring-for-runtime-attach state. Unlike the other mutable states here, this state also
 * stores a settable target-node multiplexor. The node can leave only for the detached or
 * runtime-attached state, and each is built from this object.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class ConfiguringForRuntimeAttachUndoableCrossReferencePropertyNodeState<T> : ConfiguringForRuntimeAttachUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        SnapshotMultiplexor snapshotMultiplexorOfTargetNode;
        MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        T value;

        /// <summary>
        /// The multiplexor is not copied from the previous state. The New state, which creates this
        /// one, throws on that getter, so the field starts at its default until it is set.
        /// </summary>
        public ConfiguringForRuntimeAttachUndoableCrossReferencePropertyNodeState(IDocumentNodeOwner owner, IUndoableCrossReferencePropertyNodeState<T> previousState) : base(owner)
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
            get { return this.snapshotMultiplexorOfTargetNode; }
            set { this.snapshotMultiplexorOfTargetNode = value; }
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
        /// The runtime-attached state reads this object's multiplexor, value and trigger manager,
        /// so whatever multiplexor was set here is what it receives.
        /// </summary>
        public override NodeState CreateRuntimeAttachedNodeState()
        {
            return new RuntimeAttachedUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }
    }
}
