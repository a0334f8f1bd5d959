/*
 * Stores an undoable view property's values as an immutable map from int keys to
 * ViewPropertyValueInfo, plus a changed flag. Reads first resolve a document view, either the one
 * given or the session's current or default view, and then look up its entry. Writes go through
 * UndoableViewPropertyMultiplexor, which returns a new map that replaces the old one and may raise
 * the flag.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class UndoableViewPropertyState<T> : IDocumentViewValueCollection<T>
	{
		public UndoableViewPropertyState(
			ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMultiplexor)
		{
			this.valueInfoMultiplexor = valueInfoMultiplexor;
			this.rootChanged = false;
		}

		public ImmutableDictionary<int, ViewPropertyValueInfo<T>> ValueInfoMultiplexor
		{
			get { return valueInfoMultiplexor; }
		}

		public void RestoreValiditySpan(Commands.DocumentViewKey documentViewKey, ValiditySpan validitySpan)
		{
			ViewPropertyMultiplexor.RestoreValiditySpan(documentViewKey, validitySpan, valueInfoMultiplexor);
		}

		public static UndoableViewPropertyState<T> Create(ImmutableDictionary<int, T> valueMultiplexor)
		{
			return new UndoableViewPropertyState<T>(ViewPropertyMultiplexor.CreateValueInfoMultiplexor(valueMultiplexor));
		}

		public static UndoableViewPropertyState<T> Create(T value)
		{
			return new UndoableViewPropertyState<T>(ViewPropertyMultiplexor.CreateValueInfoMultiplexor(value));
		}

		public void ClearChangedFlag()
		{
			rootChanged = false;
		}

		public ViewPropertyValueInfo<T> GetSingleViewValueInfo()
		{
			return ViewPropertyMultiplexor.GetSingleViewValueInfo(valueInfoMultiplexor);
		}

		public ImmutableDictionary<int, SnapshotViewPropertyValueInfo<T>> GetSnapshotValueInfoMultiplexor()
		{
			return UndoableViewPropertyMultiplexor.CreateSnapshotValueInfoMultiplexor(valueInfoMultiplexor);
		}

		public ViewPropertyValueInfo<T> GetValueInfo(DocumentView documentView)
		{
			return ViewPropertyMultiplexor.GetValueInfo(valueInfoMultiplexor, documentView);
		}

		public ViewPropertyValueInfo<T> GetValueInfo()
		{
			// The session's DocumentViewManager chooses the current view, or a default one when
			// property gets and sets have no current view.
			DocumentView currentView = SessionOverrides.CurrentOverrides.DocumentViewManager.GetCurrentDocumentViewOrDefaultForPropertyGetOrSet();

			return GetValueInfo(currentView);
		}

		/// <summary>
		/// The changed flag is passed along with the map; it stays set until ClearChangedFlag
		/// resets it, so repeated calls still see it.
		/// </summary>
		public bool HasChanged(bool allViews)
		{
			return ViewPropertyMultiplexor.HasChanged(allViews, valueInfoMultiplexor, rootChanged);
		}

		public T RawGetValue()
		{
			return GetValueInfo().RawGetValue();
		}

		public void SetValue(UndoableViewProperty<T> property, T value, Commands.DocumentViewKey documentViewKey)
		{
			// The returned map must be stored because the field holds an immutable dictionary;
			// rootChanged is passed by ref so the multiplexor can set it.
			valueInfoMultiplexor = UndoableViewPropertyMultiplexor.SetValue(valueInfoMultiplexor, property, value, documentViewKey, ref rootChanged);
		}

		/// <summary>
		/// Looks up the given view directly instead of the current one, and returns the raw value
		/// of that view's entry.
		/// </summary>
		public T SearchForValue(DocumentView documentView)
		{
			return GetValueInfo(documentView).RawGetValue();
		}

		#region Data members
		private bool rootChanged;
		private ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMultiplexor;
		#endregion
	}
}
