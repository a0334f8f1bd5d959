using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	internal static class ViewPropertyMultiplexor
	{
		#region Methods

		/// <summary>
		/// Key 0 holds the root view's value, so a fresh multiplexor has exactly one entry, the
		/// root.
		/// </summary>
		public static ImmutableDictionary<int, ViewPropertyValueInfo<T>> CreateValueInfoMultiplexor<T>(T value)
		{
			var valueInfo = new Dictionary<int, ViewPropertyValueInfo<T>>();
			var validitySpan = ValiditySpan.CreateForAttach();
			valueInfo[0] = new ViewPropertyValueInfo<T>(value, validitySpan);
			return new ImmutableDictionary<int, ViewPropertyValueInfo<T>>(valueInfo);
		}

		public static ImmutableDictionary<int, ViewPropertyValueInfo<T>> CreateValueInfoMultiplexor<T>(ImmutableDictionary<int, T> values)
		{
			var valueInfo = new Dictionary<int, ViewPropertyValueInfo<T>>();
			foreach (var pair in values)
			{
				var validitySpan = ValiditySpan.CreateForAttach();
				var info = new ViewPropertyValueInfo<T>(pair.Value, validitySpan);
				valueInfo.Add(pair.Key, info);
			}
			return new ImmutableDictionary<int, ViewPropertyValueInfo<T>>(valueInfo);
		}

		public static ImmutableDictionary<int, ViewPropertyValueInfo<T>> CreateValueInfoMultiplexor<T>(ViewPropertyValueInfo<T> valueInfo)
		{
			return new ImmutableDictionary<int, ViewPropertyValueInfo<T>>(new Dictionary<int, ViewPropertyValueInfo<T>> { { 0, valueInfo } });
		}

		public static ImmutableDictionary<int, T> CreateValueMultiplexor<T>(T value)
		{
			return new ImmutableDictionary<int, T>(new Dictionary<int, T> { { 0, value } });
		}

		public static ImmutableDictionary<int, T> CreateValueMultiplexor<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMultiplexor)
		{
			var values = new Dictionary<int, T>();
			foreach (var pair in valueInfoMultiplexor)
			{
				values.Add(pair.Key, pair.Value.RawGetValue());
			}
			return new ImmutableDictionary<int, T>(values);
		}

		public static TEntry GetEntry<TEntry>(ImmutableDictionary<int, TEntry> valueMultiplexor, DocumentView documentView)
		{
			var key = documentView.DocumentViewKey;
			return GetEntry(valueMultiplexor, key);
		}

		/// <summary>
		/// Walks from the given key up through its parents and returns the first override found, so
		/// the nearest ancestor entry wins. Throws if no ancestor, including the root, has an
		/// entry.
		/// </summary>
		public static TEntry GetEntry<TEntry>(ImmutableDictionary<int, TEntry> valueMultiplexor, DocumentViewKey documentViewKey)
		{
			for (; documentViewKey != null; documentViewKey = documentViewKey.Parent)
			{
				TEntry result;
				if (valueMultiplexor.TryGetValue(documentViewKey.Id, out result))
				{
					return result;
				}
			}
			throw new InvalidOperationException("No entry found for document view.");
		}

		public static void RestoreValiditySpan<T>(DocumentViewKey documentViewKey, ValiditySpan validitySpan, ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMultiplexor)
		{
			GetEntry(valueInfoMultiplexor, documentViewKey).ValiditySpan = validitySpan;
		}

		public static ViewPropertyValueInfo<T> GetValueInfo<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor, DocumentView documentView)
		{
			var result = GetEntry(valueMultiplexor, documentView);
			return result;
		}

		/// <summary>
		/// Sharing requires the root entry to be the only one; any view-specific override makes the
		/// property unshareable.
		/// </summary>
		public static ViewPropertyValueInfo<T> GetSingleViewValueInfo<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor)
		{
			if (valueMultiplexor.Count != 1)
				throw new InvalidOperationException("Attempt to share a view property which has values for multiple document view keys.");
			return valueMultiplexor[0];
		}

		public static bool HasChanged<T>(bool allViews, ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor, bool rootChanged)
		{
			if (allViews)
			{
				return HasChangedInAnyView(valueMultiplexor, rootChanged);
			}

			var key = DocumentView.Current.DocumentViewKey;
			return HasChanged(valueMultiplexor, key, rootChanged);
		}

		/// <summary>
		/// NOTE, THIS METHOD SHOULD ONLY BE CALLED BY PROPERTIES THAT CAN BE SHARED!
		/// Returns true if the value has changed after being unshared. Specifically, if this property has a document view key that is not
		/// extended (or is extended but has other changes). This only makes sense to call if you call it before UnShare().
		/// </summary>
		public static bool HasSharedChanged<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor, DocumentViewKey documentViewKey)
		{
			// For the root, a change means the span is no longer the shared span. For other keys,
			// any entry of their own counts as a change; otherwise the parent is checked.
			var parentKey = documentViewKey.Parent;
			if (parentKey == null)
			{
				return !(valueMultiplexor[documentViewKey.Id].ValiditySpan is SharedValiditySpan);
			}
			if (valueMultiplexor.ContainsKey(documentViewKey.Id))
			{
				return true;
			}
			return HasSharedChanged(valueMultiplexor, parentKey);
		}

		/// <summary>
		/// Returns true if the value has changed after being unshared for any view. This method only makes sense to call if you
		/// call it before UnShare().
		/// </summary>
		public static bool HasSharedChangedForAnyView<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor)
		{
			// More than one entry means some view added an override after unsharing.
			return valueMultiplexor.Count > 1 || !(valueMultiplexor[0].ValiditySpan is SharedValiditySpan);
		}

		public static ImmutableDictionary<int, ViewPropertyValueInfo<T>> SetValue<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor, IViewProperty property, Action<ViewPropertyValueInfo<T>> removeAction, Action<T> addAction, T value, DocumentViewKey documentViewKey, ref bool rootChanged)
		{
			// Works on a mutable copy; the input dictionary is left unchanged and a new immutable
			// one is returned.
			var dictionary = new Dictionary<int, ViewPropertyValueInfo<T>>(valueMultiplexor);
			var updateAction = CreateUpdateAction(property, documentViewKey, value);
			var updateActionWhenParentKeyExists = CreateUpdateActionWhenParentKeyExists(property, documentViewKey, value);
			var updateActionWhenNoEntryExist = CreateUpdateActionWhenNoEntryExist(value);
			var removeRedundantOverrideAction = CreateRemoveRedundantOverrideAction<T>();
			SetValue(dictionary, removeAction, removeRedundantOverrideAction, updateAction, updateActionWhenParentKeyExists, updateActionWhenNoEntryExist, documentViewKey);
			addAction(value);
			// Only a root key has no parent, so only a root write sets rootChanged.
			if (documentViewKey.Parent == null)
			{
				rootChanged = true;
			}
			// Existing snapshots were taken from the old values, so they are dropped after the
			// write.
			property.DropSnapshots();
			return new ImmutableDictionary<int, ViewPropertyValueInfo<T>>(dictionary);
		}

		public static void SetValue<TEntry>(Dictionary<int, TEntry> valueMultiplexor, Action<TEntry> removeAction, Action<TEntry> removeRedundantOverrideAction, Func<TEntry, TEntry> updateAction, Func<TEntry, TEntry> updateActionWhenParentKeyExists, Func<int, TEntry> updateActionWhenNoEntryExist, DocumentViewKey documentViewKey)
		{
			//First remove all overrides below this one
			RemoveOverridesForDocumentViewKeyChildren(valueMultiplexor, removeAction, removeRedundantOverrideAction, documentViewKey);

			//Then, adjust/add the entry itself
			var documentViewKeyId = documentViewKey.Id;
			TEntry entry;
			if (valueMultiplexor.TryGetValue(documentViewKeyId, out entry))
			{
				// An entry already exists for the current document view key.  The add action should update the
				// entry with the new value.
				removeAction(entry);
				// The old entry's validity span is closed, and the new value gets a span
				// restorable to this view key.
				var newEntry = updateAction(entry);
				// Remove comes before the indexer write, so the key is inserted anew rather than
				// overwritten in place.
				valueMultiplexor.Remove(documentViewKeyId);
				valueMultiplexor[documentViewKeyId] = newEntry;
			}
			else
			{
				var ancestor = documentViewKey.Parent;
				SetValueWhenNoEntryForViewKey(valueMultiplexor, removeAction, removeRedundantOverrideAction, updateActionWhenParentKeyExists, updateActionWhenNoEntryExist, documentViewKey, documentViewKeyId, ancestor);
			}
		}

		private static void SetValueWhenNoEntryForViewKey<TEntry>(Dictionary<int, TEntry> valueMultiplexor, Action<TEntry> removeAction, Action<TEntry> removeRedundantOverrideAction, Func<TEntry, TEntry> updateActionWhenParentKeyExists, Func<int, TEntry> updateActionWhenNoEntryExist, DocumentViewKey documentViewKey, int documentViewKeyId, DocumentViewKey ancestor)
		{
			// No entry exists for the current document view key.  First, see if one of the starting key's
			// ancestors has an entry.
			for (; ancestor != null; ancestor = ancestor.Parent)
			{
				TEntry ancestorEntry;
				if (valueMultiplexor.TryGetValue(ancestor.Id, out ancestorEntry))
				{
					// An entry already exists for an ancestor of the current document view key.  The add
					// action should update the ancestor's entry with the new value and a new entry should be
					// added for the current document view key.

					var newEntry = updateActionWhenParentKeyExists(ancestorEntry);
					// The ancestor entry is dropped only when every other child path under it is
					// already overridden, so no view still resolves to it. Example: an ancestor
					// has children A and B, B has its own entry, and A is being set; after adding
					// A the ancestor serves nobody.
					if (IsViewKeyRedundant(valueMultiplexor, ancestor, documentViewKey))
					{
						// The new change overrides the previously existing change, so remove the previous change.
						removeAction(ancestorEntry);
						removeRedundantOverrideAction(ancestorEntry);
						valueMultiplexor.Remove(ancestor.Id);
					}
					valueMultiplexor.Add(documentViewKeyId, newEntry);
					return;
				}
			}

			// No entry exists for the current document view key or any of the document view key's ancestors.
			// Make a new entry that clones the existing value and use the add action to store a new value.

			var entry = updateActionWhenNoEntryExist(-1);
			valueMultiplexor.Add(documentViewKeyId, entry);
		}

		private static bool HasChanged<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor, DocumentViewKey documentViewKey, bool rootChanged)
		{
			var parentKey = documentViewKey.Parent;
			// At the root only the caller's flag counts, because root writes are tracked through
			// rootChanged rather than by entry presence.
			if (parentKey == null)
				return rootChanged;
			if (valueMultiplexor.ContainsKey(documentViewKey.Id))
				return true;
			return HasChanged(valueMultiplexor, parentKey, rootChanged);
		}

		private static bool HasChangedInAnyView<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor, bool rootChanged)
		{
			// Any entry other than the root entry counts; root writes are tracked through
			// rootChanged.
			return valueMultiplexor.Any(pair => pair.Key != 0) || rootChanged;
		}

		private static Func<ViewPropertyValueInfo<T>, ViewPropertyValueInfo<T>> CreateUpdateAction<T>(IViewProperty property, DocumentViewKey documentViewKey, T newValue)
		{
			return valueInfo =>
			{
				var validitySpan = valueInfo.ValiditySpan;
				var newValiditySpan = ValiditySpan.CloseAndCreateValiditySpan(new ViewPropertyValiditySpanRestoreTarget(property, documentViewKey), validitySpan);
				return new ViewPropertyValueInfo<T>(newValue, newValiditySpan);
			};
		}

		private static Action<ViewPropertyValueInfo<T>> CreateRemoveRedundantOverrideAction<T>()
		{
			return valueInfo => valueInfo.ValiditySpan.Close();
		}

		private static Func<int, ViewPropertyValueInfo<T>> CreateUpdateActionWhenNoEntryExist<T>(T newValue)
		{
			return dummy =>
			{
				var validitySpan = ValiditySpan.CreateForAttach();
				return new ViewPropertyValueInfo<T>(newValue, validitySpan);
			};
		}

		private static Func<ViewPropertyValueInfo<T>, ViewPropertyValueInfo<T>> CreateUpdateActionWhenParentKeyExists<T>(IViewProperty property, DocumentViewKey documentViewKey, T newValue)
		{
			return ancestorValueInfo =>
			{
				var ancestorValiditySpan = ancestorValueInfo.ValiditySpan;
				var ancestorGeneration = ancestorValiditySpan.FirstGeneration;
				// The ancestor's span is cloned so the ancestor's own span is not closed;
				// snapshots from the ancestor's first generation are then pointed at the clone for
				// this view key.
				var initialValiditySpan = ancestorValiditySpan.Clone();
				var newValiditySpan = ValiditySpan.CloseAndCreateValiditySpan(new ViewPropertyValiditySpanRestoreTarget(property, documentViewKey), initialValiditySpan);
				property.SnapshotMultiplexor.UpdateValiditySpanInSnapshots(ancestorGeneration, documentViewKey, initialValiditySpan);
				return new ViewPropertyValueInfo<T>(newValue, newValiditySpan);
			};
		}

		private static bool IsViewKeyRedundant<TEntry>(Dictionary<int, TEntry> values, DocumentViewKey viewKey, DocumentViewKey viewKeyToAdd)
		{
			// A leaf has no children that could resolve to it, so it is never treated as
			// redundant.
			if (viewKey.Children.Count == 0)
			{
				return false;
			}
			foreach (var childKey in viewKey.Children)
			{
				// A child counts as covered if it is the key being added, already has an entry, or
				// is itself fully covered by its descendants.
				if (!ReferenceEquals(childKey, viewKeyToAdd) && !values.ContainsKey(childKey.Id) && !IsViewKeyRedundant(values, childKey, viewKeyToAdd))
				{
					return false;
				}
			}
			return true;
		}

		private static void RemoveOverridesForDocumentViewKeyChildren<TEntry>(Dictionary<int, TEntry> valueMultiplexor, Action<TEntry> removeAction, Action<TEntry> removeRedundantOverrideAction, DocumentViewKey documentViewKey)
		{
			foreach (var child in documentViewKey.Children)
			{
				//Recursively remove all overrides under this child's view key
				RemoveOverridesForDocumentViewKeyChildren(valueMultiplexor, removeAction, removeRedundantOverrideAction, child);

				//Remove any entries that overrides this child's view key
				var childId = child.Id;
				TEntry entry;
				if (valueMultiplexor.TryGetValue(childId, out entry))
				{
					removeAction(entry);
					removeRedundantOverrideAction(entry);
					valueMultiplexor.Remove(childId);
				}
			}
		}

		#endregion
	}

}
