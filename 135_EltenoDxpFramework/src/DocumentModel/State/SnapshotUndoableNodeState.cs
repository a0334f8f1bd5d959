/*
 * Snapshot state of an undoable node that holds its validity span in a plain field. Unlike the
 * shared state it has no session overrides: the setter writes the field directly and the getter
 * returns it.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using Elteno.Dxp.Framework.DocumentModel.Snapshots;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal class SnapshotUndoableNodeState : SnapshotNodeState
    {
        private ValiditySpan validitySpan;

        public SnapshotUndoableNodeState(int generation) : base(generation)
        {
            // A snapshot created by generation starts without a span until the ValiditySpan setter
            // assigns one.
            validitySpan = null;
        }

        public SnapshotUndoableNodeState(SharedSnapshotUndoableNodeState sharedSnapshotUndoableNodeState, SharedComponentFactory sharedComponentFactory) : 
            base(sharedSnapshotUndoableNodeState)
        {
            // The shared snapshot's span is mapped to its counterpart through the factory
            // callback.
            sharedComponentFactory.Get(sharedSnapshotUndoableNodeState.ValiditySpan, delegate(ValiditySpan value)
            {
                validitySpan = value;
            });
        }

        public override Type NodeType
        {
            get { return typeof(UndoableNode); }
        }

        public override SnapshotUndoableNodeState AsSnapshotUndoableNodeState
        {
            get { return this; }
        }

        public override NodeState CreateDisposedNodeState()
        {
            return DisposedUndoableNodeState.Create();
        }

        public override NodeState CreateSharedSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedSnapshotUndoableNodeState(this, sharedComponentFactory);
        }

        public override ValiditySpan ValiditySpan
        {
            get { return validitySpan; }
            set { validitySpan = value; }
        }

        public override void LimitGenerationUsedByRuntimeProperty()
        {
            // Here an open transaction is required, whereas the shared state instead checks that
            // the current thread may start one.
            ThreadTransactionInfo.ValidateTransactionIsOpen();
            ValiditySpan.LimitGenerationsUsedByRuntimeProperty();
        }
    }
}
