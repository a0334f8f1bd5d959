using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// An immutable class representing the row selection state for a data table.
	/// </summary>
	[Serializable]
	[NotPersisted]
	[ApiVersion("2.0")]
	[Immutable]
	public sealed class RowSelection : ISerializable
	{
		readonly IndexSet indexSet;

		/// <summary>
		/// Creates a new selection object.
		/// </summary>
		/// <param name="rowCount">The total number of rows in the table being selected.</param>
		/// <param name="includedRows">The rows in the table that are deemed selected.
		/// The rows must have row ids between 0 and <paramref name="rowCount"/>, exclusive.</param>
		[ApiVersion("2.0")]
		public RowSelection(int rowCount, IEnumerable<int> includedRows)
			: this(new IndexSet(rowCount, includedRows).SetReadOnly())
		{
		}

		/// <summary>
		/// Creates a new selection object.
		/// </summary>
		/// <param name="indexSet">The indices defining which rows are to be deemed selected.</param>
		[ApiVersion("2.0")]
		public RowSelection(IndexSet indexSet)
		{
			Robustness.ValidateArgumentNotNull("indexSet", indexSet);
			// Stored as a read-only view, so callers that keep the original set cannot change this
			// selection through it.
			this.indexSet = indexSet.AsReadOnly();
		}

		private RowSelection(SerializationInfo info, StreamingContext context)
		{
			// Taken as stored, without the null check or read-only conversion the public
			// constructor applies.
			this.indexSet = (IndexSet)info.GetValue("IndexSet", typeof(IndexSet));
		}

		/// <summary>
		/// Gets the number of excluded rows in the selection.
		/// </summary>
		public int ExcludedRowCount
		{
			[ApiVersion("2.0")]
			get { return TotalRowCount - IncludedRowCount; }
		}

		/// <summary>
		/// Gets the number of included rows in the selection.
		/// </summary>
		public int IncludedRowCount
		{
			[ApiVersion("2.0")]
			get { return AsIndexSet().Count; }
		}

		/// <summary>
		/// Gets a value indicating if this selection is empty, i.e. no rows are included.
		/// </summary>
		public bool IsEmpty
		{
			[ApiVersion("2.0")]
			get { return AsIndexSet().IsEmpty; }
		}

		/// <summary>
		/// Gets a value indicating if this selection is full, i.e. all rows are included.
		/// </summary>
		public bool IsFull
		{
			[ApiVersion("2.0")]
			get { return AsIndexSet().IsFull; }
		}

		/// <summary>
		/// Gets the number of rows in the table defining this row selection.
		/// </summary>
		public int TotalRowCount
		{
			[ApiVersion("2.0")]
			get { return AsIndexSet().Capacity; }
		}

		/// <summary>
		/// Combines two row selection states to form a third.
		/// </summary>
		/// <param name="selection1">The first row selection</param>
		/// <param name="selection2">The second row selection</param>
		/// <param name="operation">The operation to perform on the row selection states</param>
		/// <returns>The resulting row selection state</returns>
		[ApiVersion("2.0")]
		public static RowSelection Combine(RowSelection selection1, RowSelection selection2, DataSelectionOperation operation)
		{
			Robustness.ValidateArgumentNotNull("selection1", selection1);
			Robustness.ValidateArgumentNotNull("selection2", selection2);

			// Both sets are expected to share the same capacity, that is, the same table row
			// count.
			IndexSet indexSet1 = selection1.AsIndexSet(), indexSet2 = selection2.AsIndexSet();
			switch (operation)
			{
				case DataSelectionOperation.Add:
					return new RowSelection(IndexSet.Or(indexSet1, indexSet2));
				case DataSelectionOperation.Intersect:
					return new RowSelection(IndexSet.And(indexSet1, indexSet2));
				case DataSelectionOperation.Replace:
					// Replace ignores the first selection entirely.
					return new RowSelection(indexSet2);
				case DataSelectionOperation.Subtract:
					return new RowSelection(IndexSet.Subtract(indexSet1, indexSet2));
				case DataSelectionOperation.Toggle:
					// Toggle flips membership: rows in exactly one of the two sets end up
					// included.
					return new RowSelection(IndexSet.Xor(indexSet1, indexSet2));
			}
			// Reached for any enum value not handled above, including undefined casts.
			throw new ArgumentException("Unexpected operation: " + operation);
		}

		/// <summary>
		/// Gets the row included flags in this row selection as an IndexSet.
		/// </summary>
		/// <remarks>
		/// IndexSet implements IEnumerable, hence iterating over the rows is simple. If row indices
		/// are needed it can sometimes be convenient to use this method to get an IndexSet.
		/// </remarks>
		/// <example>
		/// <code>
		/// var rowSelection = defaultDataSelection.GetRowSelection(dataTable);
		/// foreach (int row in rowSelection.AsIndexSet())
		/// {
		///     Console.WriteLine("Row {0} is included.", row);
		/// }
		/// </code>
		/// </example>
		/// <returns>The included rows, as an index set.</returns>
		[ApiVersion("2.0")]
		public IndexSet AsIndexSet()
		{
			return this.indexSet;
		}

		/// <summary>
		/// Determines whether two objects have the same value.
		/// </summary>
		/// <param name="obj">The object to compare to this instance.</param>
		/// <returns>True if all rows of this object are included if and only if the corresponding row in obj is included, false otherwise.</returns>
		[ApiVersion("2.0")]
		public override bool Equals(object obj)
		{
			RowSelection other = obj as RowSelection;
			// Equal only when the same rows are included; the total row count is compared through
			// the index sets too.
			return other != null && AsIndexSet().Equals(other.AsIndexSet());
		}

		/// <summary>
		/// Returns the hash code for this object.
		/// </summary>
		/// <remarks>
		/// For performance reasons, this method returns the hash code of the index set.
		/// </remarks>
		/// <returns>The hash code</returns>
		[ApiVersion("2.0")]
		public override int GetHashCode()
		{
			return indexSet.GetHashCode();
		}

		/// <summary>
		/// Returns a string representation of this object.
		/// </summary>
		/// <returns>A string representation of this object</returns>
		[ApiVersion("2.0")]
		public override string ToString()
		{
			return "RowSelection IndexSet=" + AsIndexSet();
		}

		/// <summary>
		/// Gets serialization data.
		/// </summary>
		/// <param name="info">The serialization information to fill.</param>
		/// <param name="context">The serialization context</param>
		[ApiVersion("2.0")]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("IndexSet", this.indexSet, typeof(IndexSet));
		}
	}
}
