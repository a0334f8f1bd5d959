/*
 * Moves the items behind a grid's selected rows one step down or up in a ReplaceableCollection,
 * and scrolls the grid one row the same way; the caller maps each row to its item.
 */
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    [DoNotUseOutsideAssembly]
    internal static class FormsUtilities
	{
		public delegate T DataGridViewItemGetter<T>(DataGridViewRow row);

		public static void MoveDown<T>(DataGridView gridView, DataGridViewItemGetter<T> itemGetter, ReplaceableCollection<T> collection) where T : class
		{
            Set<T> items = new Set<T>(ReferenceEqualityComparer<T>.Default); 
			foreach (DataGridViewRow row in gridView.SelectedRows)
			{
				items.Add(itemGetter(row));
			}
			// Scrolls only while some row is displayed (index above -1) and it isn't the last row;
			// with 10 rows, index 9 stays put.
			if (gridView.FirstDisplayedScrollingRowIndex < gridView.Rows.Count - 1
				&& gridView.FirstDisplayedScrollingRowIndex > -1)
			{
				gridView.FirstDisplayedScrollingRowIndex++;
			}
			collection.MoveDown(items);
		}

		public static void MoveUp<T>(DataGridView gridView, DataGridViewItemGetter<T> itemGetter, ReplaceableCollection<T> collection) where T : class
		{
            Set<T> items = new Set<T>(ReferenceEqualityComparer<T>.Default); 
			foreach (DataGridViewRow row in gridView.SelectedRows)
			{
				items.Add(itemGetter(row));
			}
			// Index 0 is already the top, and -1 means no displayed row, so neither scrolls.
			if (gridView.FirstDisplayedScrollingRowIndex > 0)
			{
				gridView.FirstDisplayedScrollingRowIndex--;
			}
			collection.MoveUp(items);
		}
	}
}
