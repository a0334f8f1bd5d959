using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A collection of <see cref="VisualizationSubset"/> instances.
	/// </summary>
	[Serializable]
	[PersistenceVersion(12, 0)]
	[ApiVersion("5.5.0")]
	public sealed class VisualizationSubsetCollection : DocumentNode, IEnumerable<VisualizationSubset>
	{
		#region PropertyNames

		/// <summary>
		/// Defines the property names that are exclusive to the VisualizationSubsetCollection.
		/// </summary>
		[ApiVersion("5.5.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor to disallow creating instances of this class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The collection of items.
			/// </summary>
			[ApiVersion("5.5.0")]
			public static readonly PropertyName Items = DocumentNode.PropertyNames.CreatePropertyName("Items");
		}

		#endregion PropertyNames

		/// <summary>
		/// The three DefaultVisualizationSubset items (All, DefaultComplement, Default) are
		/// expected in this list. GetDefaultSubset throws if one is missing, and Remove, RemoveAt
		/// and Clear refuse to take them out.
		/// </summary>
		private readonly UndoableList<VisualizationSubset> items;

		internal VisualizationSubsetCollection()
		{
			CreateProperty(PropertyNames.Items, out items);
			// A new collection always begins with the three default subsets. The deserialization
			// constructor doesn't add them and relies on the saved list holding them.
			AddDefaultItems();
		}

		private VisualizationSubsetCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Gets the number of items.
		/// </summary>
		[ApiVersion("5.5.0")]
		public int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// Gets an item from the collection.
		/// </summary>
		/// <param name="index">Index</param>
		/// <returns>Item</returns>
		[ApiVersion("5.5.0")]
		public VisualizationSubset this[int index]
		{
			get { return items[index]; }
		}

		/// <summary>
		/// Gets the default subset where no rows are excluded.
		/// </summary>
		[ApiVersion("5.5.0")]
		public DefaultVisualizationSubset All
		{
			get { return GetDefaultSubset(DefaultVisualizationSubset.SubsetType.All); }
		}

		/// <summary>
		/// Gets the default subset.
		/// </summary>
		[ApiVersion("5.5.0")]
		public DefaultVisualizationSubset Default
		{
			get { return GetDefaultSubset(DefaultVisualizationSubset.SubsetType.Default); }
		}

		/// <summary>
		/// Gets the complement of the default subset.
		/// </summary>
		[ApiVersion("5.5.0")]
		public DefaultVisualizationSubset DefaultComplement
		{
			get { return GetDefaultSubset(DefaultVisualizationSubset.SubsetType.DefaultComplement); }
		}

		/// <summary>
		/// Gets whether the default subset is the only enabled subset in this collection.
		/// </summary>
		internal bool IsDefaultConfiguration
		{
			get
			{
				// This is true only when Default is enabled and it is the single enabled subset.
				// For example, if Default and one marking subset are both enabled, the count is 2
				// and the result is false.
				return Default.Enabled && items.Count(subset => subset.Enabled) == 1;
			}
		}

		internal Trigger ModificationTrigger
		{
			get
			{
				// Edits to the shared subset properties, to the data selection bindings and to
				// list membership all count as modifications.
				Trigger subsetTrigger = Trigger.CreateSubTreeTrigger(this, typeof(VisualizationSubset), 
					VisualizationSubset.PropertyNames.Enabled, 
					VisualizationSubset.PropertyNames.Interactive, 
					VisualizationSubset.PropertyNames.ManualDisplayName);
				Trigger bindingTrigger = Trigger.CreateSubTreeTrigger(this, typeof(DataSelectionVisualizationSubset),
					DataSelectionVisualizationSubset.PropertyNames.DataSelectionReference, 
					DataSelectionVisualizationSubset.PropertyNames.ShowComplement);
				return Trigger.CreateCompositeTrigger(
				   Trigger.CreatePropertyTrigger(this, PropertyNames.Items),
				   bindingTrigger,
				   subsetTrigger
				   );
			}
		}

		/// <summary>
		/// Adds a <see cref="DataSelectionVisualizationSubset"/> to the collection.
		/// </summary>
		/// <param name="selection">Data selection</param>
		[ApiVersion("5.5.0")]
		public DataSelectionVisualizationSubset AddDataSelection(DataSelection selection)
		{
			return AddDataSelection(selection, true);
		}

		/// <summary>
		/// Adds a <see cref="WhereClauseVisualizationSubset"/> to the collection.
		/// </summary>
		/// <param name="whereClause">Where-clause</param>
		[ApiVersion("5.5.0")]
		public WhereClauseVisualizationSubset AddWhereClauseExpression(string whereClause)
		{
			return AddWhereClauseExpression(whereClause, true);
		}

		/// <summary>
		/// Clears the collection. The default subsets are kept.
		/// </summary>
		[ApiVersion("5.5.0")]
		public void Clear()
		{
			// Only the non-default subsets are removed, so the All, Default and DefaultComplement
			// subsets survive a Clear.
			items.RemoveAll(subset => !(subset is DefaultVisualizationSubset));
		}

		/// <summary>
		/// Removes an item from the collection.
		/// </summary>
		/// <param name="item">The item to be removed</param>
		/// <returns>True if the item was successfully remove; otherwise, false</returns>
		[ApiVersion("5.5.0")]
		public bool Remove(VisualizationSubset item)
		{
			if (item is DefaultVisualizationSubset)
			{
				// Default subsets can't be removed, because the All, Default and DefaultComplement
				// getters need to find them.
				throw new ArgumentException("Cannot remove default items from collection.");
			}

			return items.Remove(item);
		}

		/// <summary>
		/// Retrieves the index of an item in the collection.
		/// </summary>
		/// <param name="item">The item to locate</param>
		/// <returns>The zero-based index of the item, if found; otherwise -1</returns>
		[ApiVersion("5.5.0")]
		public int IndexOf(VisualizationSubset item)
		{
			return items.IndexOf(item);
		}

		/// <summary>
		/// Removes an item from the collection.
		/// </summary>
		/// <param name="index">Index</param>
		[ApiVersion("5.5.0")]
		public void RemoveAt(int index)
		{
			if (items[index] is DefaultVisualizationSubset)
			{
				throw new ArgumentException("Cannot remove default items from collection.");
			}

			items.RemoveAt(index);
		}

		/// <summary>
		/// Moves an item from one position to another in the collection.
		/// </summary>
		/// <param name="fromIndex">Index of the item to move</param>
		/// <param name="toIndex">Position to move the item to</param>
		[ApiVersion("5.5.0")]
		public void Move(int fromIndex, int toIndex)
		{
			// Default subsets can be moved, so they are found by type, never by position.
			items.Move(fromIndex, toIndex);
		}

		/// <summary>
		/// Determines whether the collection contains the specified item.
		/// </summary>
		/// <param name="item">The item to locate</param>
		/// <returns>True if the item is found; otherwise, false</returns>
		[ApiVersion("5.5.0")]
		public bool Contains(VisualizationSubset item)
		{
			return IndexOf(item) >= 0;
		}

		/// <inheritdoc/>
		[ApiVersion("5.5.0")]
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>An enumerator</returns>
		[ApiVersion("5.5.0")]
		public IEnumerator<VisualizationSubset> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		[DoNotUseOutsideAssembly]
		internal void Reset()
		{
			// Clearing and re-adding run in one transaction, so no observer sees the list without
			// its default subsets.
			Transactions.ExecuteTransaction(delegate {
				items.Clear();
				AddDefaultItems();
			});
		}

		/// <summary>
		/// Initialize collection from another collection without
		/// affecting objects, when not necessary.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void InitFrom(VisualizationSubsetCollection otherCollection)
		{
			bool change = false;

			// The other collection is snapshotted into a list first, so items can be compared by
			// index.
			var otherItems = new List<VisualizationSubset>(otherCollection);
			if (otherItems.Count != items.Count)
			{
				change = true;
			}
			else
			{
				for (int i = 0; i < items.Count; i++)
				{
					// The comparison is by position, so the same subsets in a different order
					// count as a change.
					if (!items[i].SameAs(otherItems[i]))
					{
						change = true;
						break;
					}
				}
			}

			if (change)
			{
				// On any difference the whole list is replaced with copies. Subsets from the other
				// collection are never shared, since a document node belongs to one parent.
				items.Clear();

				foreach (VisualizationSubset subset in otherCollection)
				{
					items.Add(subset.Copy());
				}
			}
		}

		internal DataSelectionVisualizationSubset AddDataSelection(DataSelection selection, bool enabled)
		{
			DataSelectionVisualizationSubset result = null;
			// Creating, configuring and adding the subset happen in one transaction, which undoes
			// as a single step.
			Transactions.ExecuteTransaction(delegate
			{
				result = new DataSelectionVisualizationSubset(selection);
				result.Enabled = enabled;
				items.Add(result);
			});
			return result;
		}

		internal WhereClauseVisualizationSubset AddWhereClauseExpression(string whereClause, bool enabled)
		{
			WhereClauseVisualizationSubset result = null;
			Transactions.ExecuteTransaction(delegate
			{
				result = new WhereClauseVisualizationSubset();
				// The subset is added before its where-clause and Enabled flag are set. Both are
				// still set inside the same transaction.
				items.Add(result);
				result.WhereClauseExpression = whereClause;
				result.Enabled = enabled;
			});
			return result;
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.items);
		}

		/// <inheritdoc/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			// Immediate mode runs the handler as soon as a data selection reference changes, so a
			// subset whose selection is gone is removed right away.
			eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView, DataSelectionRemoved, Trigger.CreateSubTreeTrigger(this, typeof(DataSelectionVisualizationSubset), DataSelectionVisualizationSubset.PropertyNames.DataSelectionReference));
			base.DeclareInternalEventHandlers(eventManager);
		}

		private void DataSelectionRemoved(DocumentNode changedNode, PropertyName propertyName)
		{
			DataSelectionVisualizationSubset subset = (DataSelectionVisualizationSubset)changedNode;
			// Only a cleared reference leads to removal. Switching to a different selection keeps
			// the subset.
			if (subset.SelectionReference == null)
			{
				Remove(subset);
			}
		}

		private void AddDefaultItems()
		{
			// The items are added in this order: All, DefaultComplement, Default.
			items.Add(DefaultVisualizationSubset.CreateAll());
			items.Add(DefaultVisualizationSubset.CreateDefaultComplement());
			items.Add(DefaultVisualizationSubset.CreateDefault());
		}

		private DefaultVisualizationSubset GetDefaultSubset(DefaultVisualizationSubset.SubsetType subsetType)
		{
			foreach (VisualizationSubset subset in this)
			{
				DefaultVisualizationSubset defaultSubset = subset as DefaultVisualizationSubset;
				if (defaultSubset != null && defaultSubset.Type == subsetType)
				{
					return defaultSubset;
				}
			}

			// Reaching this point means the list lacks a required default subset, for example
			// because deserialized data didn't hold one.
			throw new InvalidOperationException("Default visualization subset not found.");
		}
	}
}
