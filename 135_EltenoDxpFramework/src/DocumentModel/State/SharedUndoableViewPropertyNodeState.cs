/*
 * Holds a per-view undoable property that is shared from a master document. The master document
 * contributes one ViewPropertyValueInfo, while this session's changes live as an immutable
 * multiplexor of per-view value infos, stored in the session's
 * UndoableViewPropertyValueMultiplexorMapping under this node. Every read and write starts with
 * TryGetValueMultiplexorOverride. With no entry, reads return the master info whatever the view,
 * and the first SetValue seeds a multiplexor from it; with an entry, the view-specific info is
 * used. Detached and snapshot states are built by converting whichever source applies.
 */
namespace Elteno.Dxp.Framework.DocumentModel.State
{
    using Elteno.Dxp.Framework.Commands;
    using Elteno.Dxp.Framework.DocumentModel.Snapshots;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Diagnostics;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using System;

    [DoNotUseOutsideAssembly]
    internal class SharedUndoableViewPropertyNodeState<T> : SharedNodeState, ISharedUndoableViewPropertyNodeState, IUndoableViewPropertyNodeState<T>, IDocumentViewValueCollection<T>
    {
        private ViewPropertyValueInfo<T> masterDocumentValueInfo;

        public SharedUndoableViewPropertyNodeState(AttachedUndoableViewPropertyNodeState<T> attachedUndoableCrossReferenceViewPropertyNodeState, SharedComponentFactory sharedComponentFactory) : base(attachedUndoableCrossReferenceViewPropertyNodeState, sharedComponentFactory)
        {
            // The attached state's single-view value info is mapped to its shared counterpart
            // through the callback, and that counterpart becomes the master info.
            sharedComponentFactory.Get(attachedUndoableCrossReferenceViewPropertyNodeState.GetSingleViewValueInfo(), delegate(ViewPropertyValueInfo<T> valInfo)
            {
                masterDocumentValueInfo = valInfo;
            });
        }

        public ViewPropertyValueInfo<T> MasterDocumentValueInfo
        {
            get { return masterDocumentValueInfo; }
        }

        public override NodeState CreateAttachedNodeState(SharedComponentFactory sharedComponentFactory)
        {
            CorePerformanceCounters.DocumentModelFramework.NodeTransitionFromShared();
            return new AttachedUndoableViewPropertyNodeState<T>(this, sharedComponentFactory);
        }

        public override NodeState CreateDetachedNodeState()
        {
            if (TryGetValueMultiplexorOverride(out ImmutableDictionary<int, ViewPropertyValueInfo<T>> mux))
            {
                // The detached state takes a multiplexor of plain values, converted from the
                // override's value infos.
                ImmutableDictionary<int, T> newMux = ViewPropertyMultiplexor.CreateValueMultiplexor(mux);
                return new DetachedUndoableViewPropertyNodeState<T>(Owner, newMux);
            }
            else
            {
                ImmutableDictionary<int, T> newMux = ViewPropertyMultiplexor.CreateValueMultiplexor(masterDocumentValueInfo.RawGetValue());
                return new DetachedUndoableViewPropertyNodeState<T>(Owner, newMux);
            }
        }

        public ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> GetSnapshotValueInfoMultiplexor()
        {
            if (TryGetValueMultiplexorOverride(out ImmutableDictionary<int, ViewPropertyValueInfo<T>> mux))
            {
                return UndoableViewPropertyMultiplexor.CreateSnapshotValueInfoMultiplexor(mux);
            }
            else
            {
                // Without an override, the snapshot gets a single-entry multiplexor built from the
                // master raw value and its validity span.
                return SnapshotViewPropertyMultiplexor.Create(new SnapshotViewPropertyValueInfo<T>(masterDocumentValueInfo.RawGetValue(), masterDocumentValueInfo.ValiditySpan));
            }
        }

        public ImmutableDictionary<int, T> GetValueMultiplexor()
        {
            if (TryGetValueMultiplexorOverride(out ImmutableDictionary<int, ViewPropertyValueInfo<T>> mux))
            {
                return ViewPropertyMultiplexor.CreateValueMultiplexor(mux);
            }
            else
            {
                return ViewPropertyMultiplexor.CreateValueMultiplexor(masterDocumentValueInfo.RawGetValue());
            }
        }

        public bool HasChanged(bool allViews)
        {
            // Without an override entry the result is false, whatever allViews says.
            if (!TryGetValueMultiplexorOverride(out ImmutableDictionary<int, ViewPropertyValueInfo<T>> mux))
            {
                return false;
            }
            if (allViews)
            {
                return ViewPropertyMultiplexor.HasSharedChangedForAnyView(mux);
            }
            else
            {
                DocumentViewKey key = DocumentView.Current.DocumentViewKey;
                return ViewPropertyMultiplexor.HasSharedChanged(mux, key);
            }
        }

        public T SearchForValue(DocumentView documentView)
        {
            return GetValueInfo(documentView).RawGetValue();
        }

        /// <summary>
        /// GetValue goes through the value info's GetValue, while RawGetValue and SearchForValue
        /// use its RawGetValue; both resolve the view as the current one or the manager's default.
        /// </summary>
        public T GetValue()
        {
            return GetValueInfo().GetValue();
        }

        public T RawGetValue()
        {
            DocumentView documentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();
            return SearchForValue(documentView);
        }
        
        public void SetValue(UndoableViewProperty<T> property, T newValue, DocumentViewKey documentViewKey)
        {
            if (TryGetValueMultiplexorOverride(out ImmutableDictionary<int, ViewPropertyValueInfo<T>> multiplexor))
            {
                bool trustSubViewFlag = true;
                // The multiplexor is immutable, so SetValue returns a new dictionary that has to
                // be stored back in the mapping; without the assignment the change would be lost.
                ImmutableDictionary<int, ViewPropertyValueInfo<T>> mapEntry = UndoableViewPropertyMultiplexor.SetValue(multiplexor, property, newValue, documentViewKey, ref trustSubViewFlag);
                SessionOverrides.CurrentOverrides.UndoableViewPropertyValueMultiplexorMapping[this] = mapEntry;
            }
            else
            {
                bool trustSubViewFlag = true;
                // On the first write in this session, a multiplexor is seeded from the master
                // info, given the new value for the view key, and stored as the override.
                ImmutableDictionary<int, ViewPropertyValueInfo<T>> newMultiplexor = UndoableViewPropertyMultiplexor.SetValue(ViewPropertyMultiplexor.CreateValueInfoMultiplexor(masterDocumentValueInfo), property, newValue, documentViewKey, ref trustSubViewFlag);
                SessionOverrides.CurrentOverrides.UndoableViewPropertyValueMultiplexorMapping[this] = newMultiplexor;
            }
        }
        
        public void RestoreValiditySpan(DocumentViewKey documentViewKey, ValiditySpan validitySpan)
        {
            // Restoring requires an existing override, such as one created by SetValue; calling it
            // before any write throws InvalidOperationException.
            if (!TryGetValueMultiplexorOverride(out ImmutableDictionary<int, ViewPropertyValueInfo<T>> multiplexor))
            {
                throw new InvalidOperationException();
            }
            // The existing multiplexor is passed as found, and nothing is written back into the
            // mapping here.
            ViewPropertyMultiplexor.RestoreValiditySpan(documentViewKey, validitySpan, multiplexor);
        }

        private ViewPropertyValueInfo<T> GetValueInfo(DocumentView documentView)
        {
            if (!TryGetValueMultiplexorOverride(out ImmutableDictionary<int, ViewPropertyValueInfo<T>> multiplexor))
            {
                // The master info is returned for any view, so all views share one value until an
                // override exists.
                return masterDocumentValueInfo;
            }

            return ViewPropertyMultiplexor.GetValueInfo(multiplexor, documentView);
        }

        private ViewPropertyValueInfo<T> GetValueInfo()
        {
            DocumentView documentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();
            return GetValueInfo(documentView);
        }

        private bool TryGetValueMultiplexorOverride(out ImmutableDictionary<int, ViewPropertyValueInfo<T>> multiplexor)
        {
            if (!SessionOverrides.CurrentOverrides.UndoableViewPropertyValueMultiplexorMapping.TryGetValue(this, out object result))
            {
                multiplexor = null;
                return false;
            }

            // The mapping stores its values as object. Entries written by SetValue have exactly
            // this dictionary type, so the cast matches them.
            multiplexor = (ImmutableDictionary<int, ViewPropertyValueInfo<T>>)result;
            return true;
        }
    }
}
