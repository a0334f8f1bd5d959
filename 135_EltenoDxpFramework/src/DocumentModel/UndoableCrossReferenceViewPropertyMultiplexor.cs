/*
 * Manages cross-reference view properties whose value can differ per document view, held as an
 * immutable map from document view key id to value info. The static helpers keep backwards
 * pointers on referenced nodes in step with that map. They add or remove pointers for every entry,
 * or supply callbacks that ViewPropertyMultiplexor.SetValue uses when one view's value changes.
 * When a referenced node is detached, the views that see it are cleared through undoable
 * SetCommands. A serializable entry pairs a view key id with a value for saved state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssemblyAttribute]
	internal static class UndoableCrossReferenceViewPropertyMultiplexor
	{
		/// <summary>
		/// Finds the first entry whose raw value is the detached node and clears it in every live
		/// view that takes its value from no nearer entry. Example: the entry is at key A and a
		/// view's key is C, with parent B and B's parent A. The walk checks C, then B; if B has an
		/// entry, that view is skipped. A view keyed A itself stops the walk at once, so it is
		/// cleared.
		/// </summary>
		public static void ReactToDetachOfReferencedNode<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor, UndoableCrossReferenceViewProperty<T> property, DocumentNode documentNode) where T : DocumentNode
		{
			foreach (KeyValuePair<int, ViewPropertyValueInfo<T>> pair in valueMultiplexor)
			{
				ViewPropertyValueInfo<T> valueInfo = pair.Value;
				if (valueInfo.RawGetValue() == documentNode)
				{
					int theReferredToDocumentViewKeyId = pair.Key;
					CommandHistory commandHistory = SessionOverrides.CurrentOverrides.CommandHistory;
					DocumentViewKey theReferredToDocumentViewKey = commandHistory.LiveDocumentViewManager.GetDocumentViewKey(theReferredToDocumentViewKeyId);
					// Must clear all document views of value
					foreach (DocumentView documentView in commandHistory.LiveDocumentViewManager.AllDocumentViews)
					{
						var foundInParent = false;
						// The walk stops at the referring key or at the root. A view outside A's
						// chain is also cleared when none of its ancestors has an entry.
						for (DocumentViewKey documentViewKey = documentView.DocumentViewKey; documentViewKey != null && documentViewKey != theReferredToDocumentViewKey; documentViewKey = documentViewKey.Parent)
						{
							if (valueMultiplexor.ContainsKey(documentViewKey.Id))
							{
								//found the document view in the parent, can use the same reference
								foundInParent = true;
								break;
							}
						}

						if (foundInParent) continue;

						var affectedDocumentViewId = documentView.DocumentViewKey.Id;
						// The command runs inside DocumentView.Use for the affected view. It
						// records the detached node as the old value and default(T) as the new
						// one, so it can be undone.
						DocumentView.Use(documentView, () =>
						{
							//create a command to remove the reference
							property.NodeInternals.ExecuteCommand(new UndoableCrossReferenceViewProperty<T>.SetCommand(property, default(T), (T) documentNode, affectedDocumentViewId));
						});
					}
					// Only the first matching entry is handled; returning here also keeps the
					// method from reaching the throw.
					return;
				}
			}
			// Reached when no entry refers to the node, including when the map is empty.
			throw new InvalidOperationException("No reference to the detached node");
		}

		/// <summary>
		/// Registers this property with each non-null referenced node; RemoveBackwardsPointers
		/// below is its exact inverse, and null values are skipped by both.
		/// </summary>
		public static void AddBackwardsPointers<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor, UndoableCrossReferenceViewProperty<T> property) where T : DocumentNode
		{
			foreach (KeyValuePair<int, ViewPropertyValueInfo<T>> pair in valueMultiplexor)
			{
				ViewPropertyValueInfo<T> valueInfo = pair.Value;
				T value = valueInfo.RawGetValue();
				if (value != null)
				{
					value.DocumentNodeInternals.AddBackwardsPointerToCrossReference(property);
				}
			}
		}

		public static void RemoveBackwardsPointers<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor, UndoableCrossReferenceViewProperty<T> property) where T : DocumentNode
		{
			foreach (KeyValuePair<int, ViewPropertyValueInfo<T>> pair in valueMultiplexor)
			{
				ViewPropertyValueInfo<T> valueInfo = pair.Value;
				T value = valueInfo.RawGetValue();
				if (value != null)
				{
					value.DocumentNodeInternals.RemoveBackwardsPointerToCrossReference(property);
				}
			}
		}

		/// <summary>
		/// Copies each entry into a snapshot value info under the same key; keys come from an
		/// existing dictionary, so Add cannot meet a duplicate.
		/// </summary>
		public static ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> CreateSnapshotValueInfoMultiplexor<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueInfoMultiplexor) where T : DocumentNode
		{
			Dictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>> dictionary = new Dictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>>();
			foreach (KeyValuePair<int, ViewPropertyValueInfo<T>> pair in valueInfoMultiplexor)
			{
				int documentViewKeyId = pair.Key;
				ViewPropertyValueInfo<T> valueInfo = pair.Value;
				dictionary.Add(documentViewKeyId, SnapshotCrossReferenceViewPropertyValueInfo.CreateFromValueInfo(valueInfo));
			}
			return new ImmutableDictionary<int, SnapshotViewPropertyValueInfo<SnapshotMultiplexor>>(dictionary);
		}

		/// <summary>
		/// Delegates the multiplexing to ViewPropertyMultiplexor.SetValue, passing callbacks that
		/// drop the pointer for a replaced value and add one for the new value; rootChanged is
		/// passed through unchanged.
		/// </summary>
		public static ImmutableDictionary<int, ViewPropertyValueInfo<T>> SetValue<T>(ImmutableDictionary<int, ViewPropertyValueInfo<T>> valueMultiplexor, UndoableCrossReferenceViewProperty<T> property, T value, DocumentViewKey documentViewKey, ref bool rootChanged) where T : DocumentNode
		{

			var removeAction = CreateRemoveAction(property);
			var addAction = CreateAddAction<T>(property);

			return ViewPropertyMultiplexor.SetValue(valueMultiplexor, property, removeAction, addAction, value, documentViewKey, ref rootChanged);
		}

		private static Action<ViewPropertyValueInfo<T>> CreateRemoveAction<T>(UndoableCrossReferenceViewProperty<T> property) where T : DocumentNode
		{
			return (ViewPropertyValueInfo<T> valueInfo) =>
			{
				T value = valueInfo.RawGetValue();
				if (value != null)
				{
					value.DocumentNodeInternals.RemoveBackwardsPointerToCrossReference(property);
				}
			};
		}

		/// <summary>
		/// Typed on the interface, since only AddBackwardsPointerToCrossReference is needed; null
		/// values register nothing.
		/// </summary>
		private static Action<T> CreateAddAction<T>(IUndoableNodeBaseCrossReference property) where T : DocumentNode
		{
			return (T value) =>
			{
				if (value != null)
				{
					value.DocumentNodeInternals.AddBackwardsPointerToCrossReference(property);
				}
			};
		}
	}

	/// <summary>
	/// Immutable pair of a view key id and the value held for that view, as stored in serialized
	/// state.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	[Serializable]
	internal class UndoableCrossReferenceViewPropertyStateEntry<T> : ISerializable
	{
		private readonly int documentViewKeyId;
		private readonly T value;

		public UndoableCrossReferenceViewPropertyStateEntry(int documentViewKeyId, T value)
		{
			this.documentViewKeyId = documentViewKeyId;
			this.value = value;
		}

		/// <summary>
		/// Reads the same two keys that GetObjectData writes; renaming either breaks loading.
		/// </summary>
		internal UndoableCrossReferenceViewPropertyStateEntry(SerializationInfo info, StreamingContext context)
		{
			documentViewKeyId = info.GetInt32("DocumentViewKeyId");
			value = (T) info.GetValue("Value", typeof(T));
		}

		public int DocumentViewKeyId
		{
			get { return documentViewKeyId; }
		}

		public T Value
		{
			get { return value; }
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("DocumentViewKeyId", documentViewKeyId);
			// The value is not written directly but wrapped in a NonOwningReference tagged with
			// the declared type T.
			info.AddValue("Value", new NonOwningReference(value, typeof(T)));
		}
	}
}
