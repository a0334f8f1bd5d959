/*
 * Starting state for a cross-reference property node, in which the value and trigger manager begin
 * at their defaults and can be set directly. It branches to more states than any other here:
 * attached, configuring for runtime attach, configuring, detached, frozen or reconfiguring. Each
 * of these is built from this object, so whatever was set here is copied forward.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class NewUndoableCrossReferencePropertyNodeState<T> : NewUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        MutablePropertyTriggerManager<T> mutablePropertyTriggerManager;
        T value;

        /// <summary>
        /// No owner is passed in, so the Owner handed to the next state is whatever the base class
        /// holds.
        /// </summary>
        public NewUndoableCrossReferencePropertyNodeState()
        {
        }

        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get { return this.mutablePropertyTriggerManager; }
            set { this.mutablePropertyTriggerManager = value; }
        }

        /// <summary>
        /// This throws, which is why the configuring-for-runtime-attach state does not copy the
        /// multiplexor from this one.
        /// </summary>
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

        /// <summary>
        /// The runtime-attach path goes through that configuring state, where a multiplexor can be
        /// set before the node reaches runtime-attached.
        /// </summary>
        public override NodeState CreateConfiguringForRuntimeAttachNodeState()
        {
            return new ConfiguringForRuntimeAttachUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        public override NodeState CreateConfiguringNodeState()
        {
            return new ConfiguringUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        public override NodeState CreateDetachedNodeState()
        {
            return new DetachedUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        public override NodeState CreateFrozenNodeState()
        {
            return new FrozenUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }

        public override NodeState CreateReconfiguringNodeState()
        {
            return new ReconfiguringUndoableCrossReferencePropertyNodeState<T>(this.Owner, this);
        }
    }
}
