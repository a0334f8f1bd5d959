using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Framework.Utilities
{
	/// <summary>
	/// Sorts ListViewItems in a BaseListView based on the columns in the listView.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ListViewItemSorter : IComparer
	{
		/// <summary>
		/// Every column starts ascending, and each column keeps its own order when the sort column
		/// changes.
		/// </summary>
		protected readonly Int32 columnCount;
		protected int sortByColumn;
		protected Dictionary<Int32, SortOrder> sortOrders;

		/// <summary>
		/// Creates an instance of ListViewItemSorter using the specified column count.
		/// </summary>
		/// <param name="columnCount">The number of columns.</param>
		public ListViewItemSorter(Int32 columnCount)
		{
			Robustness.ValidateArgumentRange("columnCount", 1, Int32.MaxValue, columnCount);

			this.columnCount = columnCount;
			sortOrders = new Dictionary<Int32, SortOrder>(this.columnCount);
			for (Int32 i = 0; i < this.columnCount; ++i)
			{
				sortOrders.Add(i, SortOrder.Ascending);
			}
		}

		/// <summary>
		/// Gets or sets the current sort order.
		/// </summary>
		public SortOrder CurrentSortOrder
		{
			get { return sortOrders[sortByColumn]; }
			set
			{
				if (value == SortOrder.None)
				{
					// None is rejected so that Compare only ever sees Ascending or Descending.
					throw new ArgumentException("SortOrder.None is not supported.", "value");
				}
				sortOrders[sortByColumn] = value;
			}
		}

		/// <summary>
		/// Toggles the sort order for the specified column index.
		/// </summary>
		/// <param name="columnIndex">The column index to toggle sort order for.</param>
		public void ToggleSortOrder(Int32 columnIndex)
		{
			Robustness.ValidateArgumentIndex("columnIndex", columnCount, columnIndex);

			// Clicking the current column flips its order. A different column becomes the sort
			// column with the order it had last time.
			if (columnIndex == sortByColumn)
			{
				sortOrders[sortByColumn] = sortOrders[sortByColumn] == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
			}
			else
			{
				sortByColumn = columnIndex;
			}
		}

		/// <summary>
		/// Compares 2 objects and returns a value indicating whether one object is less than, equal to or greater than the other.
		/// </summary>
		/// <param name="x">The type of object that are included in a list view.</param>
		/// <param name="y">The type of object that are included in a list view.</param>
		/// <returns>A 32-bit signed integer that indicates the relative values of the values parameter.</returns>
		public virtual int Compare(object x, object y)
		{
			// Compares case-insensitively as text, so "10" sorts before "9". Each item needs at
			// least sortByColumn+1 sub-items, or the index throws.
			int result = String.Compare(((ListViewItem) x).SubItems[sortByColumn].Text,
						  ((ListViewItem) y).SubItems[sortByColumn].Text,
						  true,
						  Localization.CurrentCulture);
			if (sortOrders[sortByColumn] == SortOrder.Descending)
			{
				// Negating is safe here, since String.Compare never returns Int32.MinValue in
				// practice.
				result *= -1;
			}
			return result;
		}
	}
}
