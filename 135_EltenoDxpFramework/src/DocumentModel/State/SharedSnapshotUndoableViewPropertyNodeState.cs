/*
 * Snapshot state for a view property, whose value can differ per document view. The master value
 * info comes from the snapshot state's single view value info through a SharedComponentFactory
 * callback. Validity-span updates produce a per-view multiplexor dictionary that is kept in the
 * session override map under this instance. Value reads pick the entry for DocumentView.Current
 * when such an override exists, and otherwise use the master info. SetValue is rejected with an
 * exception.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedSnapshotUndoableViewPropertyNodeState<T> : SharedSnapshotNodeState, IUndoableViewPropertyNodeState<T>, ISharedSnapshotUndoableViewPropertyNodeState
    {
        private SnapshotViewPropertyValueInfo<T> masterDocumentValueInfo;

        public SharedSnapshotUndoableViewPropertyNodeState(SnapshotUndoableViewPropertyNodeState<T> snapshotNodeState, SharedComponentFactory sharedComponentFactory)
            : base(snapshotNodeState)
        {
            sharedComponentFactory.Get(snapshotNodeState.GetSingleViewValueInfo(), (SnapshotViewPropertyValueInfo<T> info) => masterDocumentValueInfo = info);
        }

        public SnapshotViewPropertyValueInfo<T> MasterDocumentValueInfo
        {
            get { return masterDocumentValueInfo; }
        }

        public override SnapshotNodeState UnshareSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SnapshotUndoableViewPropertyNodeState<T>(this, sharedComponentFactory);
        }

        public override bool UpdateValiditySpanInSnapshots(int snapshotGeneration, DocumentViewKey documentViewKey, ValiditySpan validitySpan)
        {
            // States from generations older than the requested snapshot are skipped with false;
            // for example, Generation 3 against snapshotGeneration 4 returns false, while 4
            // against 4 goes ahead.
            if (Generation < snapshotGeneration)
            {
                return false;
            }

            ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> valueMultiplexor;
            // Without an override the dictionary is seeded from the master info, so the first
            // update in a session starts from the captured value and later ones start from the
            // stored result.
            if (!TryGetValueMultiplexorOverride(out valueMultiplexor))
            {
                valueMultiplexor = SnapshotViewPropertyMultiplexor.Create<T>(masterDocumentValueInfo);
            }

            ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> updatedMultiplexor = SnapshotViewPropertyMultiplexor.UpdateValiditySpanInSnapshots<T>(valueMultiplexor, documentViewKey, validitySpan);
            // Only the override map changes; masterDocumentValueInfo keeps its constructed value
            // for reads that find no override.
            SessionOverrides.CurrentOverrides.UndoableViewPropertySnapshotValueMultiplexorMapping[(ISharedSnapshotUndoableViewPropertyNodeState)this] = updatedMultiplexor;
            return true;
        }

        public T GetValue()
        {
            // GetValue and RawGetValue differ only in which accessor of the chosen value info they
            // call.
            return GetValueInfo().GetValue();
        }

        public T RawGetValue()
        {
            return GetValueInfo().RawGetValue();
        }

        public void SetValue(UndoableViewProperty<T> node, T value, DocumentViewKey documentViewKey)
        {
            throw UndoableViewPropertyExceptionCreator.AttemptToSetValue(InternalNodeState);
        }

        private SnapshotViewPropertyValueInfo<T> GetValueInfo()
        {
            ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> valueMultiplexor;
            if (TryGetValueMultiplexorOverride(out valueMultiplexor))
            {
                // The current view selects the entry, so two views reading the same state can get
                // different values.
                DocumentView documentView = DocumentView.Current;
                SnapshotViewPropertyValueInfo<T> valueInfo = SnapshotViewPropertyMultiplexor.GetValueInfo<T>(valueMultiplexor, documentView);
                return valueInfo;
            }

            return this.masterDocumentValueInfo;
        }

        private bool TryGetValueMultiplexorOverride(out ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> valueMultiplexor)
        {
            object valueMultiplexorObject;
            if (SessionOverrides.CurrentOverrides.UndoableViewPropertySnapshotValueMultiplexorMapping.TryGetValue((ISharedSnapshotUndoableViewPropertyNodeState)this, out valueMultiplexorObject))
            {
                // The map's values are typed object because its key is the non-generic interface;
                // this cast expects the dictionary type stored by UpdateValiditySpanInSnapshots.
                valueMultiplexor = (ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>>)valueMultiplexorObject;
                return true;
            }
            else
            {
                valueMultiplexor = null;
                return false;
            }
        }
    }
}
