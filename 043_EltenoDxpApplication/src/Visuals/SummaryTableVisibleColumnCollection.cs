using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Class representing a collection of visible columns in a summary table.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public sealed class SummaryTableVisibleColumnCollection : DocumentNode, IEnumerable<SummaryTableVisibleColumn>
	{
		/// <summary>
		/// Keyed by DataColumnName, so two visible columns can never share a name; the key follows
		/// the name when it changes.
		/// </summary>
		private readonly UndoableKeyedCollection<string, SummaryTableVisibleColumn> items;

		/// <summary>
		/// Base class for all properties used by <see cref="SummaryTableVisibleColumnCollection"/> in event handlers, bindings and
		/// undo/redo descriptions. <seealso cref="DocumentNode.PropertyNames"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Base constructor for implicitly derived classes.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Provides access to the IList property of the UndoableKeyedCollection of <see cref="SummaryTableVisibleColumn"/>
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}

		[DoNotUseOutsideAssembly]
		internal SummaryTableVisibleColumnCollection()
		{
			// Passing DataColumnName as the key property tells the collection which property of
			// each item to key on.
			CreateProperty(PropertyNames.Items, SummaryTableVisibleColumn.PropertyNames.DataColumnName, out items);
		}

		private SummaryTableVisibleColumnCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Items, SummaryTableVisibleColumn.PropertyNames.DataColumnName,
			                    out items);
		}

		/// <summary>
		/// Gets the number of columns in this collection.
		/// </summary>
		public int Count
		{
			[ApiVersion("2.0")]
			get { return items.Count; }
		}

		/// <summary>
		/// Indexer to get <see cref="SummaryTableVisibleColumn"/> objects at given position.
		/// </summary>
		public SummaryTableVisibleColumn this[int index]
		{
			[ApiVersion("2.0")]
			get { return items[index]; }
		}

		/// <summary>
		/// Indexer to get column by name.
		/// </summary>
		public SummaryTableVisibleColumn this[string columnName]
		{
			[ApiVersion("2.0")]
			get { return items[columnName]; }
		}

		/// <summary>
		/// Adds a new column to this collection. The collection itself validates
		/// the column name.
		/// </summary>
		/// <param name="dataColumnName">The name of the column to add.
		/// It must be the name of a column in the visualizations data table.</param>
		/// <returns>The newly created column</returns>
		/// <exception cref="ArgumentException">A column with the specificed name
		/// already exists in this collection. A column with the specified name does
		/// not exist in the visualiziation data table. The visualization data has
		/// no data table reference set.</exception>
		[ApiVersion("2.0")]
		public SummaryTableVisibleColumn AddNew(string dataColumnName)
		{
			Robustness.ValidateArgumentNotNull("dataColumnName", dataColumnName);
			// Validation runs before anything is added, so an unknown name or a missing data table
			// leaves the collection unchanged.
			var visColumn = new SummaryTableVisibleColumn(ValidateDataColumnName(dataColumnName));
			items.Add(visColumn);
			return visColumn;
		}

		/// <summary>
		/// Removes all columns from the collection.
		/// </summary>
		[ApiVersion("2.0")]
		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// Returns true if the collection of columns contains the specified column.
		/// </summary>
		/// <param name="column">The column to check for</param>
		[ApiVersion("2.0")]
		public bool Contains(SummaryTableVisibleColumn column)
		{
			return items.Contains(column);
		}

		/// <summary>
		/// Returns true if the collection of columns contains the specified column.
		/// </summary>
		/// <param name="columnName">The name of the column to check for</param>
		[ApiVersion("2.0")]
		public bool Contains(string columnName)
		{
			// A null name is reported as absent rather than passed on as a lookup key.
			if (columnName == null)
				return false;
			return items.ContainsKey(columnName);
		}

		/// <summary>
		/// Returns the index of a specified column or -1 if it does not exist in this collection.
		/// </summary>
		/// <param name="column">The column to look for</param>
		[ApiVersion("2.0")]
		public int IndexOf(SummaryTableVisibleColumn column)
		{
			return items.IndexOf(column);
		}

		/// <summary>
		/// Moves an item within this collection.
		/// </summary>
		[ApiVersion("2.0")]
		public void Move(int fromIndex, int toIndex)
		{
			items.Move(fromIndex, toIndex);
		}

		/// <summary>
		/// Removes the column from this collection.
		/// </summary>
		/// <returns>True if the item was removed, false otherwise</returns>
		/// <param name="item">The item to remove from the collection.</param>
		[ApiVersion("2.0")]
		public bool Remove(SummaryTableVisibleColumn item)
		{
			return items.Remove(item);
		}

		/// <summary>
		/// Removes the column from this collection.
		/// </summary>
		/// <returns>True if the column with the specified name was removed.</returns>
		/// <param name="columnName">The column to remove from the collection.</param>
		[ApiVersion("2.0")]
		public bool Remove(string columnName)
		{
			SummaryTableVisibleColumn column;
			// A null name returns false instead of throwing.
			if (columnName != null && items.TryGetValue(columnName, out column))
			{
				items.Remove(column);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes the column at a specified index in this collection.
		/// </summary>
		/// <param name="index">The index of the item to remove.</param>
		[ApiVersion("2.0")]
		public void RemoveAt(int index)
		{
			items.RemoveAt(index);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Gets an enumerator for this collection.
		/// </summary>
		[ApiVersion("2.0")]
		public IEnumerator<SummaryTableVisibleColumn> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		/// <summary>
		/// Skips name validation; the caller supplies a column that is already resolved.
		/// </summary>
		internal SummaryTableVisibleColumn AddNew(DataColumn dataColumn)
		{
			var visColumn = new SummaryTableVisibleColumn(dataColumn);
			items.Add(visColumn);
			return visColumn;
		}

		/// <summary>
		/// Every name is validated before any column is added, so one bad name throws and none of
		/// the names are added.
		/// </summary>
		internal void AddRange(IEnumerable<string> dataColumnNames)
		{
			Robustness.ValidateArgumentNotNull("dataColumnNames", dataColumnNames);
			var visColumns = new List<SummaryTableVisibleColumn>();
			foreach (string dataColumnName in dataColumnNames)
			{
				DataColumn dataColumn = ValidateDataColumnName(dataColumnName);
				visColumns.Add(new SummaryTableVisibleColumn(dataColumn));
			}
			items.AddRange(visColumns);
		}

		/// <summary>
		/// Indexes are expected in ascending order. Moving from the last one backwards keeps a
		/// moved column from landing on an index not yet processed: for indexes 2 and 3, 3 moves to
		/// 4 first and then 2 moves to 3.
		/// </summary>
		internal void MoveDown(IList<int> columnsIndexes)
		{
			Transactions.ExecuteTransaction(delegate
			                                {
			                                	for (int i = columnsIndexes.Count - 1; i >= 0; i--)
			                                		Move(columnsIndexes[i], columnsIndexes[i] + 1);
			                                });
		}

		/// <summary>
		/// Indexes are expected in ascending order, so each column moves into a slot that has
		/// already been processed. All moves form one undo step.
		/// </summary>
		internal void MoveUp(IList<int> columnsIndexes)
		{
			Transactions.ExecuteTransaction(delegate
			                                {
			                                	foreach (int index in columnsIndexes)
			                                		Move(index, index - 1);
			                                });
		}

		/// <summary>
		/// Removing from the highest index down keeps the remaining indexes valid: for indexes 1
		/// and 4, removing 4 first leaves index 1 pointing at the same column.
		/// </summary>
		internal void Remove(IList<int> columnsIndexes)
		{
			Transactions.ExecuteTransaction(delegate
			                                {
			                                	for (int i = columnsIndexes.Count - 1; i >= 0; i--)
			                                		items.RemoveAt(columnsIndexes[i]);
			                                });
		}

		/// <summary>
		/// Only the reference changes; the name, and with it the key, is updated by the handler in
		/// SummaryTableVisibleColumn.
		/// </summary>
		internal void Replace(int index, DataColumn newDataColumn)
		{
			items[index].DataColumn = newDataColumn;
		}

		internal void RemoveAll(Predicate<SummaryTableVisibleColumn> match)
		{
			items.RemoveAll(match);
		}

		internal bool TryGetValue(string columnName, out SummaryTableVisibleColumn column)
		{
			return items.TryGetValue(columnName, out column);
		}

		/// <summary>
		/// Called when objects are being constructed during serialization.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context">Streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, items);
		}

		private DataColumn ValidateDataColumnName(string dataColumnName)
		{
			// Expects a VisualizationData service in the context; the names are resolved against
			// its current data table.
			var visualizationData = Context.GetService<VisualizationData>();
			if (visualizationData.DataTableReference == null)
				throw new ArgumentException("A data table must selected before columns can be selected.");
			DataColumn dataColumn;
			if (!visualizationData.DataTableReference.Columns.TryGetValue(dataColumnName, out dataColumn))
				throw new ArgumentException(dataColumnName + " is not a column in the " + visualizationData.DataTableReference.Name +
				                            " table.");
			return dataColumn;
		}
	}
}
