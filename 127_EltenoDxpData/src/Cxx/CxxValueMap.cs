using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// The value map corresponding to the C++ engine column.
	/// </summary>
	/// <typeparam name="T">The data type.</typeparam>
	[DoNotUseOutsideAssembly]
	internal class CxxValueMap<T> : ValueMap
	{
		private readonly CxxDataColumn<T> column;

		/// <summary>
		/// Initive a new CxxValueMap.
		/// </summary>
		/// <param name="column">The method will gather values for every row in this column.</param>
		public CxxValueMap(CxxDataColumn<T> column)
		{
			this.column = column;
		}

		/// <summary>
		/// The number of rows fetched when an instance of this will fetch new chunks.
		/// </summary>
		public override int RowCount { get { return column.RowCount; } }

		/// <summary>
		/// Get the memory cost of this value map when it is standing alone (not contained in something else).
		/// </summary>
		protected override int ByteSizeCore
		{
			get { return 4; }
		}

		/// <summary>
		/// Gets whether the value map is immutable.
		/// </summary>
		protected override bool ImmutableCore
		{
			get { return true; }
		}

		/// <summary>
		/// Get the memory cost of this value map when it is not shared with other value maps.
		/// </summary>
		protected override int SizeWithChildrenCore
		{
			get { return 4; }
		}

		/// <summary>
		/// Gets the valueIndex of the value at <paramref name="rowIndex"/> in the DataTable.
		/// </summary>
		public override int GetValueIndex(int rowIndex)
		{
			// Maps the row's raw value to its position in the column's distinct-value list, so the
			// result is always a distinct-value index, never a row index.
			return column.DistinctValues.IndexOf(column.InternalRowValues[rowIndex]);
		}

		/// <summary>
		/// Returns an index set that corresponds to the supplied rowset.
		/// </summary>
		public override IndexSet GetValueIndexes(IndexSet rowIndexSet)
		{
			if (rowIndexSet.IsFull)
			{
				// A full row set touches every distinct value, so the answer is built directly
				// without scanning rows.
				return new IndexSet(column.DistinctValues.Count, true);
			}
			else if (rowIndexSet.IsEmpty)
			{
				return new IndexSet(column.DistinctValues.Count, false);
			}
			// General case: collect the distinct values present in the selected rows, then
			// translate each one to its distinct-value index.
			var builder = new IndexSetBuilder(column.DistinctValues.Count);
			foreach (T value in column.FindDistinctValues(rowIndexSet))
			{
				builder.AddIndex(column.DistinctValues.IndexOf(value));
			}
			return builder.Build();
		}

		/// <summary>
		/// Returns the rowIndex for the row in which this value occurs
		/// </summary>
		public override IndexSet GetRowIndexes(int valueIndex)
		{
			object distinctValue = column.DistinctValues[valueIndex];
			// The single distinct value is wrapped in a one-element array because the column
			// lookup takes a collection of values.
			return column.GetRowIndexes(new [] {distinctValue});
		}

		/// <summary>
		/// Returns an index set that corresponds to the supplied valueset.
		/// </summary>
		public override IndexSet GetRowIndexes(IndexSet valueIndexSet)
		{
			List<object> values = new List<object>();
			foreach (int index in valueIndexSet)
			{
				values.Add(column.DistinctValues[index]);
			}
			return column.GetRowIndexes(values);
		}

		internal override void GetValueIndexes(int start, int end, int[] valueIndexes)
		{
			// The value-to-index dictionary is rebuilt on every call, so cost grows with the
			// distinct count as well as the row range.
			Dictionary<object,int> dvals = new Dictionary<object, int>();
			int i = 0;
			foreach(var v in column.DistinctValues)
			{
				dvals[v] = i;
				i++;
			}
			i = 0;
			// The end index is inclusive; for example, start 0 and end 9 read ten rows into
			// valueIndexes[0..9].
			foreach (DataValue v in column.GetRowValues(start, end + 1))
			{
				// Rows without a valid value get -1; every valid value must already be a key in
				// dvals, otherwise the lookup throws KeyNotFoundException.
				valueIndexes[i++] = v.HasValidValue?dvals[v.ValidValue]:-1;
			}
		}
	}
}
