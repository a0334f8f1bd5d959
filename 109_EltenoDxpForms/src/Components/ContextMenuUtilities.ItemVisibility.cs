/*
 * Tidies the separators of a menu and resets its items to visible. Both public methods walk the
 * item tree recursively, descending into every drop-down item. CleanupSeparators only ever sets
 * Available to false and never turns an item back on. MakeEverythingVisible is the way to reset
 * visibility, so call it first when the menu has to be cleaned up again after items change.
 */
using Elteno.Dxp.Internal;
using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Components
{
	/// <summary>
	/// Internal helpers for context menus.
	/// </summary>
	internal static partial class ContextMenuUtilities
	{
		/// <summary>
		/// Hides repeated and leading/trailing separators.
		/// </summary>
		public static void CleanupSeparators(ToolStrip menu)
		{
			CleanupSeparators(menu.Items);
		}

		/// <summary>
		/// Works on one level, then recurses into each non-separator drop-down item. A hidden
		/// non-separator does not reset the run flag, so a separator that follows only hidden items
		/// counts as repeated.
		/// </summary>
		private static void CleanupSeparators(ToolStripItemCollection items)
		{
			Boolean separatorFound = false;
			ToolStripItem firstAvailableItem = null;
			ToolStripItem lastAvailableItem = null;
			foreach (ToolStripItem item in items)
			{
				if (item is ToolStripSeparator)
				{
					// A separator is hidden when it is the second in a run. For example, in the
					// order A, sep, sep, B, the second separator is hidden.
					if (separatorFound)
					{
						item.Available = false;
					}
					separatorFound = true;
				}
				else
				{
					// Only a visible item ends a separator run.
					if (item.Available)
					{
						separatorFound = false;
					}
					ToolStripDropDownItem dropDownItem = item as ToolStripDropDownItem;
					if (dropDownItem != null)
					{
						CleanupSeparators(dropDownItem.DropDownItems);
					}
				}
				// This reads Available after the hiding above, so a separator hidden as a repeat
				// never becomes the first or last available item.
				if (item.Available)
				{
					if (firstAvailableItem == null)
					{
						firstAvailableItem = item;
					}
					lastAvailableItem = item;
				}
			}

			// A separator left at either end has no item on that side, so it is hidden. A list
			// holding only separators keeps none.
			if (firstAvailableItem != null && firstAvailableItem is ToolStripSeparator)
			{
				firstAvailableItem.Available = false;
			}

			if (lastAvailableItem != null && lastAvailableItem is ToolStripSeparator)
			{
				lastAvailableItem.Available = false;
			}
		}

		/// <summary>
		/// Makes everything visible.
		/// </summary>
		public static void MakeEverythingVisible(ToolStrip menu)
		{
			MakeEverythingVisible(menu.Items);
		}

		/// <summary>
		/// Sets Visible rather than Available, and does so at every depth, including separators and
		/// items inside drop-downs.
		/// </summary>
		private static void MakeEverythingVisible(ToolStripItemCollection items)
		{
			foreach (ToolStripItem item in items)
			{
				item.Visible = true;
				ToolStripDropDownItem dropDownItem = item as ToolStripDropDownItem;
				if (dropDownItem != null)
				{
					MakeEverythingVisible(dropDownItem.DropDownItems);
				}
			}
		}
	}
}
