using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Sorts a category level mapper based on sums of continuous values mapped from the matching rows.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class RowMapperSorter
	{
		/// <summary>
		/// Sorts a category mapper based on sums of row mapped numeric values.
		/// NOTE: This method does not obey the contract of the function and can only be used with a hierarchical ScaleLabels mapper.
		/// </summary>
		/// <param name="mapperToSort">The mapper to sort.</param>
		/// <param name="valueMapper">The value mapper.</param>
		/// <param name="rows">Optional set of rows to base the sorting on, or null for all rows.</param>
		/// <param name="view">Possibly virtual representation of the data being visualized.</param>
		public static void SortRowMapper(CategoryMapper mapperToSort, ContinuousRowMapper valueMapper, IndexSet rows, DataView2 view)
		{
			// Passes false, so the largest sums come first.
			RowMapperSorter.SortRowMapper(mapperToSort, valueMapper, rows, false, view);
		}

		/// <summary>
		/// Sorts a category mapper based on sums of row mapped numeric values.
		/// NOTE: This method does not obey the contract of the function and can only be used with a hierarchical ScaleLabels mapper.
		/// </summary>
		/// <param name="mapperToSort">The mapper to sort.</param>
		/// <param name="valueMapper">The value mapper.</param>
		/// <param name="rows">Optional set of rows to base the sorting on, or null for all rows.</param>
		/// <param name="reverseOrder">A boolean value indicating whether order should be reversed or not, if set to true the smallest values will be on top.</param>
		/// <param name="view">Possibly virtual representation of the data being visualized.</param>
		/// <returns>An array where every index corresponds to a category in the sorted mapper and the value that it contains corresponds to the index that category had in the original mapper.</returns>
		public static int[] SortRowMapper(CategoryMapper mapperToSort, ContinuousRowMapper valueMapper, IndexSet rows, bool reverseOrder, DataView2 view)
		{
			Func<DataRowCursorBuilder, ExpressionCursorBuilder<bool>> f = delegate(DataRowCursorBuilder builder)
			{
				if (rows != null)
				{
					// The rows both restrict the cursor and serve as the row mask passed on to
					// SetSortOrder.
					builder.Where(rows);
					return ExpressionCursorBuilder.IndexSet(rows);
				}
				else
				{
					return null;
				}
			};
			return RowMapperSorter.SortRowMapper(mapperToSort, valueMapper, f, reverseOrder, view);
		}

		/// <summary>
		/// Sorts a category mapper based on sums of row mapped numeric values.
		/// NOTE: This method does not obey the contract of the function and can only be used with a hierarchical ScaleLabels mapper.
		/// </summary>
		/// <param name="mapperToSort">The mapper to sort.</param>
		/// <param name="valueMapper">The value mapper.</param>
		/// <param name="rowFilteringCallback">Callback allowing true-false filtering of the visible data rows, or null for all rows.</param>
		/// <param name="reverseOrder">A boolean value indicating whether order should be reversed or not, if set to true the smallest values will be on top.</param>
		/// <param name="view">Possibly virtual representation of the data being visualized.</param>
		/// <returns>An array where every index corresponds to a category in the sorted mapper and the value that it contains corresponds to the index that category had in the original mapper.</returns>
		public static int[] SortRowMapper(CategoryMapper mapperToSort, ContinuousRowMapper valueMapper, Func<DataRowCursorBuilder, ExpressionCursorBuilder<bool>> rowFilteringCallback, bool reverseOrder, DataView2 view)
		{
			Robustness.ValidateArgumentNotNull("mapperToSort", mapperToSort);
			Robustness.ValidateArgumentNotNull("valueMapper", valueMapper);
			Robustness.ValidateArgumentNotNullAfterContractBlock("valueMapper.DataColumn", valueMapper.DataColumn);
			// An empty mapper is left unchanged and null is returned, just as when no numeric
			// cursor can be created.
			if (mapperToSort.IsEmpty)
			{
				return null;
			}

			int maximumIndex = mapperToSort.CategoryCount;
			List<RowMapperSorter.SortEntry> entries = new List<RowMapperSorter.SortEntry>(maximumIndex);
			for (int i = 0; i < maximumIndex; ++i)
			{
				// One entry per category; entry i starts with category index i, so the entries
				// list can be indexed by category while accumulating.
				entries.Add(new RowMapperSorter.SortEntry(i));
			}

			// Populating the sort entries
			DataRowCursorBuilder builder = new DataRowCursorBuilder(view);
			IDataRowCompatibleCursor<int> iDataRowCompatibleCursor = mapperToSort.CreateCategoryIndicesCursor(builder);
			ExpressionCursorBuilder<double> expressionCursorBuilder;
			if (!valueMapper.TryCreateTransformedNumericCursor(out expressionCursorBuilder))
			{
				// Returning here leaves the mapper unsorted and the caller receives null.
				return null;
			}

			ExpressionCursor<double> expressionCursor = builder.Create<double>(expressionCursorBuilder);
			ExpressionCursorBuilder<bool> rowMask = null;
			if (rowFilteringCallback != null)
			{
				// The callback must run before Build so that its Where filter is part of the
				// cursor.
				rowMask = rowFilteringCallback(builder);
			}

			using (DataRowCursor2 cursor = builder.Build())
			{
				while (cursor.MoveNext())
				{
					if (!expressionCursor.IsCurrentValueValid)
					{
						// Rows whose value is invalid add nothing; a category with no valid rows
						// keeps NaN.
						continue;
					}

					int category = iDataRowCompatibleCursor.CurrentValue;
					// Category indices are assumed to lie in 0 to CategoryCount - 1, since the
					// list has exactly that many entries.
					entries[category].Accumulate(expressionCursor.CurrentValue);
				}
			}

			if (reverseOrder)
			{
				// A stable sort keeps categories with equal sums in their original order.
				Sorter.Sort(entries, 0, entries.Count, RowMapperSorter.SortEntry.ReverseComparer, SorterPolicy.Stable);
			}
			else
			{
				Sorter.Sort(entries, 0, entries.Count, RowMapperSorter.SortEntry.Comparer, SorterPolicy.Stable);
			}

			int[] sortOrder = new int[entries.Count];
			for (int i = 0; i < sortOrder.Length; ++i)
			{
				// sortOrder[i] is the original index of the category now at position i; for sums
				// {5, 9, 2} descending it is {1, 0, 2}.
				sortOrder[i] = entries[i].Index;
			}

			// reverseOrder stores Ascending, and the default stores Descending.
			mapperToSort.SetSortOrder(sortOrder, valueMapper, reverseOrder ? SortOrder.Ascending : SortOrder.Descending, rowMask);
			return sortOrder;
		}

		// We use the number to store which category this SortEntry has, the index into list.
		internal class SortEntry
		{
			public static readonly IComparer<SortEntry> Comparer = new EntryComparer();

			public static readonly IComparer<SortEntry> ReverseComparer = new ReverseEntryComparer();

			private readonly int index;

			private double value;

			public SortEntry(int index)
			{
				this.index = index;
				this.value = double.NaN;
			}

			private class EntryComparer : IComparer<SortEntry>
			{
				public int Compare(SortEntry x, SortEntry y)
				{
					// Descending by negating CompareTo, so NaN, which CompareTo ranks below every
					// number, ends up last.
					return -(x.value.CompareTo(y.value));
				}
			}

			private class ReverseEntryComparer : IComparer<SortEntry>
			{
				public int Compare(SortEntry x, SortEntry y)
				{
					bool nanX = double.IsNaN(x.value);
					bool nanY = double.IsNaN(y.value);
					if (nanX | nanY)
					{
						// NaN always sorts last in ascending order too, so categories without
						// values stay at the end in both directions.
						return nanX & nanY ? 0 : nanX ? 1 : -1;
					}

					return x.value.CompareTo(y.value);
				}
			}

			/// <summary>
			/// Gets the index to the category that this entry represents.
			/// </summary>
			public int Index
			{
				get
				{
					return this.index;
				}
			}

			internal void Accumulate(double numericValue)
			{
				// NaN marks "no value yet", so the first value replaces it rather than being added
				// to NaN.
				this.value = double.IsNaN(this.value) ? numericValue : this.value + numericValue;
			}
		}
	}
}
