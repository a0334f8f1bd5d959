/*
 * Makes a ListView's item collection mirror a source list by reusing its existing items. It adds
 * blank items or removes items at the end until the counts match. It then copies properties index
 * by index, and does the same for each item's sub-items, so the target's ListViewItem objects are
 * updated rather than replaced.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Framework.Utilities
{
	internal static class ListViewUpdater
	{
		public static void UpdateItems(IList<ListViewItem> sourceList, ListView.ListViewItemCollection targetList)
		{
			// Add additional items to target list if needed
			while (targetList.Count < sourceList.Count)
			{
				targetList.Add(new ListViewItem());
			}

			// Remove items if needed
			while (sourceList.Count < targetList.Count)
			{
				// Trimming always removes the last item. For example, with a target of 5 and a
				// source of 3, indexes 4 and then 3 go, and positions 0 to 2 are overwritten
				// below.
				targetList.RemoveAt(targetList.Count - 1);
			}

			// Update all info
			for (int i = 0; i < sourceList.Count; i++)
			{
				ListViewItem sourceListViewItem = sourceList[i];
				ListViewItem targetListViewItem = targetList[i];

				targetListViewItem.Name = sourceListViewItem.Name;
				targetListViewItem.Text = sourceListViewItem.Text;
				targetListViewItem.Tag = sourceListViewItem.Tag;
				targetListViewItem.Checked = sourceListViewItem.Checked;
				targetListViewItem.ToolTipText = sourceListViewItem.ToolTipText;
				// Selection is copied as well, so the source list decides which target items end
				// up selected.
				targetListViewItem.Selected = sourceListViewItem.Selected;

				UpdateSubItems(sourceListViewItem.SubItems, targetListViewItem.SubItems);
			}
		}

		private static void UpdateSubItems(ListViewItem.ListViewSubItemCollection sourceList, ListViewItem.ListViewSubItemCollection targetList)
		{
			// Add additional items to target list if needed
			while (targetList.Count < sourceList.Count)
			{
				targetList.Add(new ListViewItem.ListViewSubItem());
			}

			// Remove items if needed
			while (sourceList.Count < targetList.Count)
			{
				// Sub-items are trimmed from the end in the same way, so a reused item keeps no
				// surplus columns from its old contents.
				targetList.RemoveAt(targetList.Count - 1);
			}

			// Update all info
			for (int i = 0; i < sourceList.Count; i++)
			{
				ListViewItem.ListViewSubItem sourceSubItem = sourceList[i];
				ListViewItem.ListViewSubItem targetSubItem = targetList[i];

				// Only Name, Text and Tag are copied, so any styling set on a reused sub-item is
				// kept.
				targetSubItem.Name = sourceSubItem.Name;
				targetSubItem.Text = sourceSubItem.Text;
				targetSubItem.Tag = sourceSubItem.Tag;
			}
		}
	}
}
