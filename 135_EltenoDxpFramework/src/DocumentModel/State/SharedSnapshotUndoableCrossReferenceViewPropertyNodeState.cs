/*
 * Snapshot state for a cross-reference view property, whose value can differ per document view.
 * The master value info comes from the snapshot state's single view value info through a
 * SharedComponentFactory callback. UpdateValiditySpanInSnapshots builds a per-view multiplexor
 * dictionary, starting from an existing one or from the master info, and stores it in the session
 * override map under this instance. GetValue and RawGetValue then read the entry for
 * DocumentView.Current, or the master info when no override exists. Members that would change the
 * value or backwards pointers throw.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class SharedSnapshotUndoableCrossReferenceViewPropertyNodeState<T> : SharedSnapshotNodeState, IUndoableCrossReferenceViewPropertyNodeState<T>, ISharedSnapshotUndoableCrossReferenceViewPropertyNodeState where T : DocumentNode
    {
        /// <summary>
        /// Assigned in the factory callback and not changed by this class afterwards; updates go to
        /// the session override map instead.
        /// </summary>
        private SnapshotViewPropertyValueInfo<SnapshotMultiplexor> masterDocumentValueInfo;

        public SharedSnapshotUndoableCrossReferenceViewPropertyNodeState(SnapshotUndoableCrossReferenceViewPropertyNodeState<T> snapshotNodeState, SharedComponentFactory sharedComponentFactory)
            : base(snapshotNodeState)
        {
            sharedComponentFactory.Get(snapshotNodeState.GetSingleViewValueInfo(), (SnapshotViewPropertyValueInfo<SnapshotMultiplexor> info) => masterDocumentValueInfo = info);
        }

        public SnapshotViewPropertyValueInfo<SnapshotMultiplexor> MasterDocumentValueInfo
        {
            get { return masterDocumentValueInfo; }
        }

        public override SnapshotNodeState UnshareSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
        {
            return new SnapshotUndoableCrossReferenceViewPropertyNodeState<T>(this, sharedComponentFactory);
        }

        public override bool UpdateValiditySpanInSnapshots(int snapshotGeneration, DocumentViewKey documentViewKey, ValiditySpan validitySpan)
        {
            // A state whose generation is older than the requested snapshot generation is left
            // alone and reports false. Example: Generation 5 with snapshotGeneration 7 returns
            // false; 7 with 7, or 9 with 7, goes on to update.
            if (Generation < snapshotGeneration)
            {
                return false;
            }

            ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> valueMultiplexor;
            // The first update in a session seeds the dictionary from the master value info; later
            // updates build on the stored override, so changes add up.
            if (!TryGetValueMultiplexorOverride(out valueMultiplexor))
            {
                valueMultiplexor = SnapshotViewPropertyMultiplexor.Create<SnapshotMultiplexor>(masterDocumentValueInfo);
            }

            ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> updatedMultiplexor = SnapshotViewPropertyMultiplexor.UpdateValiditySpanInSnapshots<SnapshotMultiplexor>(valueMultiplexor, documentViewKey, validitySpan);
            // The key is cast to the interface type the map uses; the master field stays as it
            // was, so a read that finds no override entry still gets the master info.
            SessionOverrides.CurrentOverrides.UndoableCrossReferenceViewPropertySnapshotValueMultiplexorMapping[(ISharedSnapshotUndoableCrossReferenceViewPropertyNodeState)this] = updatedMultiplexor;
            return true;
        }

        /// <summary>
        /// Backwards pointers and the value cannot be changed on this state; these members throw
        /// with the current InternalNodeState.
        /// </summary>
        public void AddBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
        {
            throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToAddBackwardsPointers(InternalNodeState);
        }

        public T GetValue()
        {
            return SnapshotCrossReferenceViewPropertyValueInfo.GetNode<T>(GetValueInfo());
        }

        public T RawGetValue()
        {
            return SnapshotCrossReferenceViewPropertyValueInfo.RawGetNode<T>(GetValueInfo());
        }

        public void RemoveBackwardsPointers(UndoableCrossReferenceViewProperty<T> property)
        {
            throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToRemoveBackwardsPointers(InternalNodeState);
        }

        public void SetValue(UndoableCrossReferenceViewProperty<T> node, T value, DocumentViewKey documentViewKey)
        {
            throw UndoableCrossReferenceViewPropertyExceptionCreator.AttemptToSetValue(InternalNodeState);
        }

        private SnapshotViewPropertyValueInfo<SnapshotMultiplexor> GetValueInfo()
        {
            ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> valueMultiplexor;
            // With an override, DocumentView.Current selects the entry, so the same state can
            // return different nodes in different views.
            if (TryGetValueMultiplexorOverride(out valueMultiplexor))
            {
                DocumentView documentView = DocumentView.Current;
                SnapshotViewPropertyValueInfo<SnapshotMultiplexor> valueInfo = SnapshotViewPropertyMultiplexor.GetValueInfo<SnapshotMultiplexor>(valueMultiplexor, documentView);
                return valueInfo;
            }

            return this.masterDocumentValueInfo;
        }

        private bool TryGetValueMultiplexorOverride(out ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> valueMultiplexor)
        {
            object valueMultiplexorObject;
            // The map holds its values as object because its key is the non-generic interface;
            // this cast expects the dictionary type that UpdateValiditySpanInSnapshots stores.
            if (SessionOverrides.CurrentOverrides.UndoableCrossReferenceViewPropertySnapshotValueMultiplexorMapping.TryGetValue((ISharedSnapshotUndoableCrossReferenceViewPropertyNodeState)this, out valueMultiplexorObject))
            {
                valueMultiplexor = (ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>>)valueMultiplexorObject;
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
