/*
 * Keeps a view property's value inside a snapshot node as an immutable map keyed by int, with one
 * SnapshotViewPropertyValueInfo per entry. Reads pick the entry for the view in effect, and
 * setting always throws. Validity span updates replace the whole map. A state built from the
 * shared form gets its map through the callback passed to SharedComponentFactory.Get, so the map
 * is set only when the factory calls it.
 */
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class SnapshotUndoableViewPropertyNodeState<T> : SnapshotNodeState, IUndoableViewPropertyNodeState<T>
	{
		public SnapshotUndoableViewPropertyNodeState(int generation)
			: base(generation)
		{
		}

		public SnapshotUndoableViewPropertyNodeState(SharedSnapshotUndoableViewPropertyNodeState<T> sharedSnapshotUndoableCrossReferenceViewPropertyNodeState, SharedComponentFactory sharedComponentFactory)
			: base(sharedSnapshotUndoableCrossReferenceViewPropertyNodeState)
		{
			var valueInfo = sharedSnapshotUndoableCrossReferenceViewPropertyNodeState.MasterDocumentValueInfo;
			// The map is assigned inside the callback, so until the factory calls it the field
			// keeps its default null.
			sharedComponentFactory.Get(valueInfo, info =>
							{
								this.valueMultiplexor = SnapshotViewPropertyMultiplexor.Create(info);
							});
		}

		public SnapshotViewPropertyValueInfo<T> GetValueInfo()
		{
			// The view in effect for the calling code decides which entry of the map is used.
			var currentView = DocumentView.UnsafeCurrent;

			return SnapshotViewPropertyMultiplexor.GetValueInfo(valueMultiplexor, currentView);
		}

		public T GetValue()
		{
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

		public override NodeState CreateSharedSnapshotNodeState(SharedComponentFactory sharedComponentFactory)
		{
			return new SharedSnapshotUndoableViewPropertyNodeState<T>(this, sharedComponentFactory);
		}

		/// <summary>
		/// Replaces the whole per-view map with the dictionary given; the current map is not
		/// edited.
		/// </summary>
		public void SetSnapshotValueInfoMultiplexor(ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> valueMux)
		{
			this.valueMultiplexor = valueMux;
		}

		/// <summary>
		/// Only a state whose Generation is at least snapshotGeneration is updated. With Generation
		/// 5, a call for snapshot generation 7 returns false and leaves the map alone, while a call
		/// for generation 5 or 3 stores the new map returned by the multiplexor and returns true.
		/// </summary>
		public override bool UpdateValiditySpanInSnapshots(int snapshotGeneration, DocumentViewKey documentViewKey, ValiditySpan validitySpan)
		{
			if (Generation < snapshotGeneration)
			{
				return false;
			}

			valueMultiplexor = SnapshotViewPropertyMultiplexor.UpdateValiditySpanInSnapshots(valueMultiplexor, documentViewKey, validitySpan);
			return true;
		}

		public SnapshotViewPropertyValueInfo<T> GetSingleViewValueInfo()
		{
			return DocumentViewKey.GetSingleRootDocumentViewKeyEntry(valueMultiplexor);
		}

		private ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> valueMultiplexor;
	}
}
