using System;
using System.Collections;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
	/// <summary>
	/// Orders list view items by the text of one column, ascending or descending; with
	/// <see cref="SortOrder.None"/> every item compares equal, so the list keeps its order.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ListViewColumnSorter : IComparer
	{
		/// <summary>The index of the column the items are ordered by.</summary>
		public int SortColumn { get; set; }

		/// <summary>The direction of the order.</summary>
		public SortOrder Order { get; set; } = SortOrder.None;

		public int Compare(object x, object y)
		{
			if (Order == SortOrder.None)
			{
				return 0;
			}

			string textX = GetText((ListViewItem)x);
			string textY = GetText((ListViewItem)y);
			int result = string.Compare(textX, textY, StringComparison.CurrentCultureIgnoreCase);
			return Order == SortOrder.Ascending ? result : -result;
		}

		private string GetText(ListViewItem item)
		{
			return SortColumn < item.SubItems.Count ? item.SubItems[SortColumn].Text : string.Empty;
		}
	}
}
