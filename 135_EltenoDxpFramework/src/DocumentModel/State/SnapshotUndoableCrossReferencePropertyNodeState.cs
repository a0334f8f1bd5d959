/*
 * Snapshot state of a cross-reference property, which keeps only the target-node multiplexor.
 * Value and the trigger manager throw on get or set, naming the current internal state. It is
 * created either with a generation number passed to the base class or from a shared snapshot
 * state, and it can produce a shared snapshot state from itself.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SnapshotUndoableCrossReferencePropertyNodeState<T> : SnapshotUndoableNodeState, IUndoableCrossReferencePropertyNodeState<T>
    {
        SnapshotMultiplexor snapshotMultiplexorOfTargetNode;

        /// <summary>
        /// With this constructor the multiplexor stays at its default until it is assigned through
        /// the property.
        /// </summary>
        public SnapshotUndoableCrossReferencePropertyNodeState(int generation) : base(generation)
        {
        }

        public SnapshotUndoableCrossReferencePropertyNodeState(SharedSnapshotUndoableCrossReferencePropertyNodeState<T> sharedSnapshotUndoableCrossReferencePropertyNodeState, SharedComponentFactory sharedComponentFactory)
            : base(sharedSnapshotUndoableCrossReferencePropertyNodeState, sharedComponentFactory)
        {
            this.snapshotMultiplexorOfTargetNode = sharedSnapshotUndoableCrossReferencePropertyNodeState.SnapshotMultiplexorOfTargetNode;
        }

        /// <summary>
        /// Because these throw, this state cannot be passed to the copy constructors of the mutable
        /// states, which read both properties.
        /// </summary>
        public MutablePropertyTriggerManager<T> MutablePropertyTriggerManager
        {
            get { throw ExceptionHelper.InvalidOperation("Attempt to get MutablePropertyTriggerManager from node in state {0}.", this.InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set MutablePropertyTriggerManager from node in state {0}.", this.InternalNodeState); }
        }

        public SnapshotMultiplexor SnapshotMultiplexorOfTargetNode
        {
            get { return this.snapshotMultiplexorOfTargetNode; }
            set { this.snapshotMultiplexorOfTargetNode = value; }
        }

        public T Value
        {
            get { throw ExceptionHelper.InvalidOperation("Attempt to get Value from node in state {0}.", this.InternalNodeState); }
            set { throw ExceptionHelper.InvalidOperation("Attempt to set Value from node in state {0}.", this.InternalNodeState); }
        }

        /// <summary>
        /// The factory is handed on to the shared form together with this object.
        /// </summary>
        public override NodeState CreateSharedSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedSnapshotUndoableCrossReferencePropertyNodeState<T>(this, sharedComponentFactory);
        }
    }
}
