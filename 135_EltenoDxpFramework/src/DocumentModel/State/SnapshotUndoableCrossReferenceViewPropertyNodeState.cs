/*
 * Read-only snapshot state of a cross-reference view property whose target is a DocumentNode.
 * Per-view value infos live in an immutable multiplexor keyed by view. It is filled either from a
 * shared snapshot state's single master info or, for a snapshot created by generation, by
 * SetSnapshotValueInfoMultiplexor. Reads pick the entry for the current document view. Setting a
 * value and adding or removing backwards pointers throw, and UpdateValiditySpanInSnapshots or
 * SetSnapshotValueInfoMultiplexor can still replace the stored multiplexor later.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using Elteno.Dxp.Framework.Commands;
    using Elteno.Dxp.Framework.DocumentModel.Snapshots;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Framework.ImmutableCollections;

    [DoNotUseOutsideAssembly]
    internal class SnapshotUndoableCrossReferenceViewPropertyNodeState<T> : SnapshotNodeState, IUndoableCrossReferenceViewPropertyNodeState<T>
        where T : DocumentNode
    {
        private ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> valueMultiplexor;

        /// <summary>
        /// The multiplexor stays null after this constructor until SetSnapshotValueInfoMultiplexor
        /// supplies it.
        /// </summary>
        public SnapshotUndoableCrossReferenceViewPropertyNodeState(int generation) : base(generation)
        {
        }

        public SnapshotUndoableCrossReferenceViewPropertyNodeState(SharedSnapshotUndoableCrossReferenceViewPropertyNodeState<T> sharedSnapshotUndoableCrossReferenceViewPropertyNodeState,
                                                                   SharedComponentFactory sharedComponentFactory) :
            base(sharedSnapshotUndoableCrossReferenceViewPropertyNodeState)
        {
            SnapshotViewPropertyValueInfo<SnapshotMultiplexor> valueInfo =
                sharedSnapshotUndoableCrossReferenceViewPropertyNodeState.MasterDocumentValueInfo;

            sharedComponentFactory.Get(valueInfo,
                                       delegate(SnapshotViewPropertyValueInfo<SnapshotMultiplexor> info)
                                       {
                                           // Inside the factory callback,
                                           // SnapshotViewPropertyMultiplexor.Create wraps the
                                           // single shared info into a multiplexor.
                                           valueMultiplexor = SnapshotViewPropertyMultiplexor.Create(info);
                                       });
        }

        public SnapshotViewPropertyValueInfo<SnapshotMultiplexor> GetValueInfo()
        {
            DocumentView documentView = DocumentView.UnsafeCurrent;
            return SnapshotViewPropertyMultiplexor.GetValueInfo(valueMultiplexor, documentView);
        }

        public T GetValue()
        {
            // GetValue and RawGetValue read the same view's info and differ only in whether
            // GetNode or RawGetNode extracts the node.
            return SnapshotCrossReferenceViewPropertyValueInfo.GetNode<T>(GetValueInfo());
        }

        public T RawGetValue()
        {
            return SnapshotCrossReferenceViewPropertyValueInfo.RawGetNode<T>(GetValueInfo());
        }

        public void SetValue(UndoableCrossReferenceViewProperty<T> node, T value, DocumentViewKey documentViewKey)
        {
            // The exception is built from InternalNodeState, which this class inherits as
            // Snapshot.
            throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToSetValue(InternalNodeState);
        }

        public void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
        {
            throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToAddBackwardsPointers(InternalNodeState);
        }

        public void RemoveBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
        {
            throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToRemoveBackwardsPointers(InternalNodeState);
        }

        public override NodeState CreateSharedSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedSnapshotUndoableCrossReferenceViewPropertyNodeState<T>(this, sharedComponentFactory);
        }

        public void SetSnapshotValueInfoMultiplexor(ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> valueMux)
        {
            valueMultiplexor = valueMux;
        }

        public override bool UpdateValiditySpanInSnapshots(int snapshotGeneration, DocumentViewKey documentViewKey, ValiditySpan validitySpan)
        {
            // Only snapshots at or after the updated generation take the span. With Generation 4,
            // an update for generation 6 returns false and leaves the infos as they are, while one
            // for generation 3 replaces the multiplexor and returns true.
            if (Generation < snapshotGeneration)
            {
                return false;
            }
            else
            {
                valueMultiplexor = SnapshotViewPropertyMultiplexor.UpdateValiditySpanInSnapshots(valueMultiplexor, documentViewKey, validitySpan);
                return true;
            }
        }

        public SnapshotViewPropertyValueInfo<SnapshotMultiplexor> GetSingleViewValueInfo()
        {
            return DocumentViewKey.GetSingleRootDocumentViewKeyEntry(valueMultiplexor);
        }
    }
}
