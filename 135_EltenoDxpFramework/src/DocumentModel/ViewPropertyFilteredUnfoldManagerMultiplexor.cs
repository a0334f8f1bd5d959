/*
 * Keeps one FilteredUnfoldManager per document view id in a caller-owned dictionary and routes
 * invalidation registration, and the folding and unfolding of mutable-property triggers, to those
 * managers. AddInvalidation creates a view's manager on first use and RemoveInvalidation drops it
 * once it is empty, so the dictionary only holds views that still have registered targets. Fold
 * and unfold overloads either walk live document views under a given key, gated by
 * areMutablePropertyTriggersActive, or walk every stored manager. Each view's value is resolved
 * through ViewPropertyMultiplexor.GetValueInfo, which falls back to the nearest ancestor key.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel.Triggers;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	internal static class ViewPropertyFilteredUnfoldManagerMultiplexor
	{
		#region Methods

		/// <summary>
		/// Later registrations for the same view reuse the manager created on first use, so all
		/// targets of one view share one manager.
		/// </summary>
		public static void AddInvalidation<T>(Dictionary<int, FilteredUnfoldManager<T>> filteredUnfoldManagers, bool areMutablePropertyTriggersActive, DocumentView documentView, IMutableProperty<T> mutableProperty, IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer) where T : DocumentNode
		{
			var documentViewId = documentView.Id;
			FilteredUnfoldManager<T> filteredUnfoldManager;
			if (!filteredUnfoldManagers.TryGetValue(documentViewId, out filteredUnfoldManager))
			{
				filteredUnfoldManager = new FilteredUnfoldManager<T>();
				filteredUnfoldManagers.Add(documentViewId, filteredUnfoldManager);
			}
			MutableViewPropertySnapshotMultiplexor<T>.AddInvalidation(filteredUnfoldManager, areMutablePropertyTriggersActive, documentView, mutableProperty, target, declarer);
		}

		public static void RemoveInvalidation<T>(Dictionary<int, FilteredUnfoldManager<T>> filteredUnfoldManagers, bool areMutablePropertyTriggersActive, DocumentView documentView, IMutableProperty<T> mutableProperty, IThreadSafeInvalidationTarget target, ReferenceTriggerDeclarer<T> declarer) where T : DocumentNode
		{
			var documentViewId = documentView.Id;
			FilteredUnfoldManager<T> filteredUnfoldManager;
			if (!filteredUnfoldManagers.TryGetValue(documentViewId, out filteredUnfoldManager))
			{
				// Removing for a view that has no manager throws instead of being ignored, so Add
				// and Remove calls must be paired per view.
				throw ExceptionHelper.InvalidOperation("Attempt to remove a thread safe inavlidation target that does not exist.");
			}
			MutableViewPropertySnapshotMultiplexor<T>.RemoveInvalidation(filteredUnfoldManager, areMutablePropertyTriggersActive, mutableProperty, target, declarer);

			// Dropping empty managers keeps the dictionary limited to active views, and the next
			// Add for this view starts a fresh manager.
			if (filteredUnfoldManager.IsEmpty())
			{
				filteredUnfoldManagers.Remove(documentViewId);
			}
		}

		/// <summary>
		/// Does nothing when triggers are inactive; otherwise folds only views that pass the
		/// descendant test, resolve to a non-null value and already have a manager.
		/// </summary>
		public static void FoldMutablePropertyTriggers<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> values, DocumentViewKey documentViewKey, Dictionary<int, FilteredUnfoldManager<T>> filteredUnfoldManagers, bool areMutablePropertyTriggersActive) where T : DocumentNode
		{
			if (areMutablePropertyTriggersActive)
			{
				var documentViews = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.DocumentViews;
				foreach (var documentView in documentViews)
				{
					// A view with no entry of its own inherits its nearest ancestor's value here,
					// and GetEntry throws if no key on the chain has an entry.
					if (documentView.IsDescendantOf(documentViewKey) && ViewPropertyMultiplexor.GetValueInfo(values, documentView).RawGetValue() != null)
					{
						var documentViewId = documentView.Id;
						FilteredUnfoldManager<T> filteredUnfoldManager;
						if (filteredUnfoldManagers.TryGetValue(documentViewId, out filteredUnfoldManager))
						{
							filteredUnfoldManager.UnfoldManager.Fold(Trigger.RemoveInvalidation);
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike the key-based overload, this one is not gated by areMutablePropertyTriggersActive
		/// and visits every registered view.
		/// </summary>
		public static void FoldMutablePropertyTriggers<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> values, Dictionary<int, FilteredUnfoldManager<T>> filteredUnfoldManagers) where T : DocumentNode
		{
			foreach (var pair in filteredUnfoldManagers)
			{
				var documentViewId = pair.Key;
				var filteredUnfoldManager = pair.Value;
				FoldMutablePropertyTriggers(values, documentViewId, filteredUnfoldManager);
			}
		}

		public static void FoldMutablePropertyTriggers<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> values, int documentViewId, FilteredUnfoldManager<T> filteredUnfoldManager) where T : DocumentNode
		{
			var documentView = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentViewFromAllOrUnattached(documentViewId);
			var valueInfo = ViewPropertyMultiplexor.GetValueInfo(values, documentView);
			// A null resolved value means nothing was unfolded for the view, so folding is
			// skipped.
			if (valueInfo.RawGetValue() != null)
				DocumentView.Use(documentView, () => filteredUnfoldManager.UnfoldManager.Fold(Trigger.RemoveInvalidation));
		}

		/// <summary>
		/// The same caller-supplied value is unfolded for every matching view, and here it is
		/// neither checked for null nor resolved per view.
		/// </summary>
		public static void UnfoldMutablePropertyTriggers<T>(T value, DocumentViewKey documentViewKey, Dictionary<int, FilteredUnfoldManager<T>> filteredUnfoldManagers, bool areMutablePropertyTriggersActive)
		{
			if (areMutablePropertyTriggersActive)
			{
				var documentViews = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.DocumentViews;
				foreach (var documentView in documentViews)
				{
					if (documentView.IsDescendantOf(documentViewKey))
					{
						var documentViewId = documentView.Id;
						FilteredUnfoldManager<T> filteredUnfoldManager;
						if (filteredUnfoldManagers.TryGetValue(documentViewId, out filteredUnfoldManager))
						{
							filteredUnfoldManager.UnfoldManager.Unfold(value, Trigger.AddInvalidation);
						}
					}
				}
			}
		}

		public static void UnfoldMutablePropertyTriggers<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> values, int documentViewId, FilteredUnfoldManager<T> filteredUnfoldManager) where T : DocumentNode
		{
			var documentView = SessionOverrides.CurrentOverrides.CommandHistory.LiveDocumentViewManager.GetDocumentViewFromAllOrUnattached(documentViewId);
			var valueInfo = ViewPropertyMultiplexor.GetValueInfo(values, documentView);
			// Each view unfolds its own resolved value, which may be inherited from an ancestor
			// key.
			var value = valueInfo.RawGetValue();
			if (value != null)
				DocumentView.Use(documentView, () => filteredUnfoldManager.UnfoldManager.Unfold(value, Trigger.AddInvalidation));
		}

		/// <summary>
		/// Iterates every registered manager without checking whether triggers are active,
		/// mirroring the fold overload above.
		/// </summary>
		public static void UnfoldMutablePropertyTriggers<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> values, Dictionary<int, FilteredUnfoldManager<T>> filteredUnfoldManagers) where T : DocumentNode
		{
			foreach (var pair in filteredUnfoldManagers)
			{
				var documentViewId = pair.Key;
				var filteredUnfoldManager = pair.Value;
				UnfoldMutablePropertyTriggers(values, documentViewId, filteredUnfoldManager);
			}
		}

		#endregion
	}

}
