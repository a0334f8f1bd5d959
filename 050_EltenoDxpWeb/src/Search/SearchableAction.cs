/*
 * Turns a serialized menu state into searchable entries, one per enabled leaf menu item.
 * GetMenuItemActions marks each top-level item as a root carrying its own display name, then
 * FlattenMenu walks the tree depth first, copying the root name down to every descendant and
 * collecting the leaves with their search names. Each entry's name is those search names joined by
 * spaces, and its category is the root name. Its bundle exposes the menu item's Id as
 * "menuAction", and invoking it directly throws.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Application;
using Elteno.Dxp.Data.Search;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Search
{
	internal sealed class SearchableAction : SearchableCommand
	{
		private readonly JsonBundle menuItemBundle;
		private readonly string menuItemRoot;

		private readonly string[] nameParts;
		private const string RootNameKey = "RootName";
		private const string DisplayNameKey = "DisplayName";
		private const string SearchNamesKey = "SearchNames";

		public SearchableAction(string name, string root, string[] nameParts, JsonBundle bundle) : base(name)
		{
			this.menuItemRoot = root;
			this.nameParts = nameParts;
			this.menuItemBundle = bundle;
		}

		public override JsonBundle ToBundle()
		{
			var bundle = base.ToBundle();
			bundle.Add("menuAction", menuItemBundle.GetString("Id", null));
			return bundle;
		}

		public override string Category => menuItemRoot;

		public override string[] NameParts => nameParts;

		public override void Invoke(IServiceProvider serviceProvider)
		{
			throw new NotImplementedException("Menu actions are not implemented.");
		}

		/// <summary>
		/// A lazy iterator: the state is deserialized only when enumeration begins.
		/// </summary>
		internal static IEnumerable<SearchableCommand> GetMenuItemActions(string menuState)
		{
			var result = JsonBundle.Deserialize(menuState);

			var items = result.GetBundles("items");
			foreach (var item in items)
			{
				// Mutates the deserialized bundles, which FlattenMenu reads through parentBundle.
				item.Add("IsRoot", true);
				item.Add(RootNameKey, item.GetString(DisplayNameKey, null));
			}
			var flattenedMenus = new List<JsonBundle>();
			FlattenMenu(items, flattenedMenus, result);

			foreach (var menu in flattenedMenus)
			{
				var category = menu.GetString(RootNameKey, null);
				var names = menu.GetStringArray(SearchNamesKey, true);
				var searchableActionName = string.Join(" ", names);
				yield return new SearchableAction(searchableActionName, category, names, menu);
			}
		}

		private static void FlattenMenu(IEnumerable<JsonBundle> items, List<JsonBundle> result, JsonBundle parentBundle)
		{
			foreach (var item in items)
			{
				// Roots already hold RootName and keep it; every other item inherits its parent's
				// value.
				if (!item.ContainsKey(RootNameKey))
				{
					// The first level under root. This is the name of the top level category.
					// This node is used for adding categories to the quick menu
					item.Add(RootNameKey, parentBundle.GetString(RootNameKey, null));
				}

				var children = item.GetBundles("Children");
				// An item with children is never collected itself; a leaf counts only if "Enabled"
				// is true, and a missing flag means disabled.
				if (children != null)
				{
					FlattenMenu(children, result, item);
				}
				else if (item.GetBool("Enabled", false))
				{
					var displayName = item.GetString(DisplayNameKey, null);
					var parentDisplayName = parentBundle.GetString(DisplayNameKey, null);
					// Example: leaf "Copy" directly under root "Edit" gets ["Copy"]; leaf "Rows"
					// under "Insert" then "Table" gets ["Table", "Rows"], named "Table Rows" with
					// category "Insert". Only the immediate parent is included, never deeper
					// ancestors.
					var searchNames = parentBundle.GetBool("IsRoot", false) ? new[] { displayName } : new[] { parentDisplayName, displayName };
					item.Add(SearchNamesKey, searchNames);
					result.Add(item);
				}
			}
		}
	}
}
