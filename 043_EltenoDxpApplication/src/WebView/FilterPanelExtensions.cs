/*
 * Extension methods that flatten a filter panel's table groups, their items and their subgroups'
 * items into one list, then either test whether any entry is hidden or, inside one transaction,
 * set every hidden entry visible again.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Contains extension methods to FilterPanel.
	/// </summary>
	internal static class FilterPanelExtensions
	{
		public static bool AnyFiltersHidden(this FilterPanel filterPanel)
		{
			var items = filterPanel.ListFilterPanelItems();
			return items.Any(item => !item.Visible);
		}

		public static void ShowAllFilters(this FilterPanel filterPanel)
		{
			filterPanel.Transactions.ExecuteTransaction(() =>
			{
				var items = filterPanel.ListFilterPanelItems();
				foreach(var item in items)
				{
					if(item.Visible)
					{
						// Already visible; Do nothing.
						continue;
					}

					item.Visible = true;
				}
			});
		}

		/// <summary>
		/// Order is each group, then its own items, then the items of each of its subgroups; the
		/// subgroup objects themselves are not added, only their items.
		/// </summary>
		private static List<FilterGroupItem> ListFilterPanelItems(this FilterPanel filterPanel)
		{
			var items = new List<FilterGroupItem>();
			foreach(var group in filterPanel.TableGroups)
			{
				items.Add(group);
				items.AddRange(group.Items);

				foreach(var subGroup in group.SubGroups)
				{
					items.AddRange(subGroup.Items);
				}
			}

			return items;
		}
	}
}
