/*
 * Base snapshot state for undoable nodes, adding a ValiditySpan obtained through a
 * SharedComponentFactory callback when the state is built. The span's setter writes this
 * instance's field directly, not a session override. Disposal and unsharing produce the undoable
 * counterparts of the base states.
 */
using System;

using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedSnapshotUndoableNodeState : SharedSnapshotNodeState
    {
        private ValiditySpan validitySpan;

        public SharedSnapshotUndoableNodeState(SnapshotUndoableNodeState snapshotUndoableNodeState, SharedComponentFactory sharedComponentFactory)
            : base(snapshotUndoableNodeState)
        {
            // The field is set inside the factory callback, so it holds whatever span the factory
            // supplies for the source state's span.
            sharedComponentFactory.Get(snapshotUndoableNodeState.ValiditySpan, (ValiditySpan value) => validitySpan = value );
        }

        public override Type NodeType
        {
            get { return typeof(UndoableNode); }
        }

        public override ValiditySpan ValiditySpan
        {
            get { return validitySpan; }
            set { validitySpan = value; }
        }

        public override NodeState CreateDisposedNodeState()
        {
            return DisposedUndoableNodeState.Create();
        }

        public override void LimitGenerationUsedByRuntimeProperty()
        {
            // The open-transaction check comes before the call on the span; every reader of this
            // state gets the same span object from the field, so the limit reaches them all.
            ThreadTransactionInfo.ValidateTransactionIsOpen();
            this.ValiditySpan.LimitGenerationsUsedByRuntimeProperty();
        }

        public override SnapshotNodeState UnshareSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SnapshotUndoableNodeState(this, sharedComponentFactory);
        }
    }
}
