/*
 * Builds the JSON item list for a filter panel's right-click menu and runs the item the user
 * picks. GetContextMenu reads an item id from the JSON arguments, resolves it to a FilterHandle,
 * and emits bundles that each carry a "tag". ContextMenuItemClick later resolves the same id and
 * looks that tag up in a dictionary of actions, filled once by SetupContextMenuActions in the
 * constructor. Author mode and license features decide which items are offered. Some actions do
 * not change the filter directly; they pass JavaScript strings to the update action instead,
 * including a confirmation dialog that re-posts the click with confirmed set to true.
 */
namespace Elteno.Dxp.Web.Forms.Visuals.Filters
{
	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.Filters;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Hierarchies;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.License;
	using Elteno.Dxp.Framework.Licenses;
	using Elteno.Dxp.Framework.Services;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Web.Forms.Data;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Web;

	/// <summary>
	/// Context menu support.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class FilterContextMenu
	{
		/// <summary>
		/// Iterated once, at construction, to register one "SwitchTo" action per non-hierarchy
		/// add-in. GetContextMenu builds its submenu from the registry it gets out of the filter's
		/// context instead.
		/// </summary>
		private readonly FilterRegistry filterRegistry;
		private readonly LicenseManager licenseManager;
		/// <summary>
		/// Receives JavaScript source strings to run on the client. It carries the
		/// large-search-result confirmation dialog and the add/edit hierarchy calls.
		/// </summary>
		private readonly Action<string> updateAction;
		/// <summary>
		/// Embedded in the confirmation script, so the re-posted Modify call reaches this view
		/// again.
		/// </summary>
		private readonly Guid webViewId;
		/// <summary>
		/// Maps each menu tag to its handler, with the arguments (panel, handle, item id,
		/// filterArgs). Keys must match the "tag" values that GetContextMenu emits. Dictionary.Add
		/// throws on a duplicate key, so two add-ins whose model types share a Name would make
		/// construction fail.
		/// </summary>
		private readonly Dictionary<string, Action<FilterPanel, FilterHandle, Guid, JsonBundle>> contextMenuActions = new Dictionary<string, Action<FilterPanel, FilterHandle, Guid, JsonBundle>>();
		/// <summary>
		/// Read on every GetContextMenu call to decide which items appear. Action dispatch never
		/// checks it, so a posted tag runs whatever the mode.
		/// </summary>
		private bool isInAuthorMode;

		private FilterContextMenu(FilterRegistry filterRegistry, LicenseManager licenseManager, Guid webViewId, Action<string> updateAction, bool isInAuthorMode)
		{
			this.filterRegistry = filterRegistry;
			this.licenseManager = licenseManager;
			this.webViewId = webViewId;
			this.updateAction = updateAction;
			this.isInAuthorMode = isInAuthorMode;

			// Must run after filterRegistry is assigned, because it iterates the registry's
			// filters.
			this.SetupContextMenuActions();
		}

		/// <summary>
		/// Write-only. Changing it affects only the next menu build; every action stays registered.
		/// </summary>
		public bool IsInAuthorMode { set { this.isInAuthorMode = value; } }

		/// <summary>
		/// Resolves both services from the provider and always starts the menu in author mode.
		/// </summary>
		public static FilterContextMenu Create(IServiceProvider serviceProvider, Guid webViewId, Action<string> updateAction)
		{
			var filterRegistry = serviceProvider.RequireService<FilterRegistry>();
			var licenseManager = serviceProvider.RequireService<LicenseManager>();

			return new FilterContextMenu(
				filterRegistry,
				licenseManager,
				webViewId,
				updateAction,
				true);
		}

		/// <summary>
		/// Returns null rather than an empty list when the id is missing or unparseable, when no
		/// item has that id, or when the item is not a FilterHandle; callers must handle null.
		/// Otherwise it appends items in a fixed order: type submenu, Show All/None toggles,
		/// Deselect All, Reset, hierarchy item, hierarchy selection items, filter transformation.
		/// </summary>
		public IEnumerable<JsonBundle> GetContextMenu(FilterPanel filterPanel, string arguments)
		{
			var jsonArguments = JsonBundle.Deserialize(arguments);

			// A missing "id" yields null, which Guid.TryParse rejects, so the method returns null.
			if (!Guid.TryParse(jsonArguments.GetString("id", null), out var itemId))
			{
				return null;
			}

			var filterGroupItem = filterPanel.GetFilterGroupItemById(itemId);

			if (filterGroupItem == null)
			{
				return null;
			}

			var filterItem = filterGroupItem as FilterHandle;

			if (filterItem == null)
			{
				return null;
			}

			var contextMenu = new List<JsonBundle>();
			// Parsed again here; this copy is read only later, for the hierarchy node id under
			// "filterArgs".
			var filterArguments = JsonBundle.Deserialize(arguments);
			// The filter-type submenu needs both the SimpleFilterPanelProperties license and
			// author mode.
			if (this.licenseManager.IsEnabled(LicensedFeatures.SimpleFilterPanelProperties) && this.isInAuthorMode)
			{
				// Categorical and geographic filters should be convertible between Checkbox/List filters but hierarchal filters should not.
				if (filterItem.FilterReference.TypeId != FilterTypeIdentifiers.CheckBoxHierarchyFilter)
				{
					var filterSubItem = new JsonBundle();
					var registry = filterItem.Context.GetService<FilterRegistry>();

					// Holds at most one column: the data column of a ColumnFilter. For other
					// filter kinds it stays empty and is still passed to the conversion check.
					var columns = new List<DataColumn>();
					var columnFilter = filterItem.FilterReference.As<ColumnFilter>();
					if (columnFilter != null)
					{
						columns.Add(columnFilter.DataColumnReference);
					}

					var columnFilterChildren = new List<JsonBundle>();
					foreach (var registeredFilter in registry.Filters)
					{
						// Any items that can be converted to a hierarchal filter can not be converted to any other type. No reason to show it in the menu.
						if (registeredFilter is HierarchyFilterAddIn)
						{
							continue;
						}

						var subItem = new JsonBundle();
						subItem["text"] = registeredFilter.DisplayName;
						subItem["imageUrl"] = registeredFilter.IconUrl;
						// The tag must equal the key registered in SetupContextMenuActions,
						// "SwitchTo" plus the model type's Name.
						subItem["tag"] = "SwitchTo" + registeredFilter.ModelType.Name;
						// Exact type equality, so only the add-in whose model type is the filter's
						// own runtime type is shown checked.
						subItem["checked"] = registeredFilter.ModelType == filterItem.FilterReference.FilterBase.GetType();

						// Every listed mode adds the item, and only Nothing disables it. A mode
						// outside these cases adds no item at all.
						switch (FilterConversionHelper.ColumnsCanBeConvertedTo(columns, registeredFilter))
						{
							case FilterConversionHelper.ConvertibleToMode.Nothing:
								subItem["enabled"] = false;
								columnFilterChildren.Add(subItem);
								break;
							case FilterConversionHelper.ConvertibleToMode.NonHierarchy:
							case FilterConversionHelper.ConvertibleToMode.SingleHierarchy:
							case FilterConversionHelper.ConvertibleToMode.MultipleHierarchy:
								subItem["enabled"] = true;
								columnFilterChildren.Add(subItem);
								break;
						}
					}

					// The "filter type" parent is added only when at least one child was produced,
					// which prevents an empty submenu.
					if (columnFilterChildren.Count > 0)
					{
						filterSubItem["text"] = WebControlResources.FilterPanelWebView_FilterTypeMenuItem;
						filterSubItem["children"] = columnFilterChildren.ToArray();
						filterSubItem["enabled"] = true;
						contextMenu.Add(filterSubItem);
					}
				}
			}

			if (this.isInAuthorMode)
			{
				// Single-value column filters get two toggles, AllowAll and ShowNone. "checked"
				// shows the current flag, and the click handlers flip it.
				var singleValueFilter = filterItem.FilterReference.FilterBase as SingleValueColumnFilter;
				if (singleValueFilter != null)
				{
					var switchToListBox = new JsonBundle
					{
						{ "text", WebControlResources.FilterContextMenu_ShowAll },
						{ "tag", "AllowAll" },
						{ "enabled", true },
						{ "checked", singleValueFilter.AllowAll },
						{ "tooltip", Elteno.Dxp.Application.Properties.Resources.FilterContextMenu_InlcudeAllDescription }
					};

					contextMenu.Add(switchToListBox);

					var none = new JsonBundle
						{
							{ "text", WebControlResources.FilterContextMenu_ShowNone_ },
							{ "tag", "ShowNone" },
							{ "enabled", true },
							{ "checked", singleValueFilter.ShowNone },
							{ "tooltip", Elteno.Dxp.Application.Properties.Resources.FilterContextMenu_InlcudeNoneDescription }
						};

					contextMenu.Add(none);
				}
			}

			if (this.isInAuthorMode)
			{
				var listBoxFilter = filterItem.FilterReference.FilterBase as ListBoxFilter;
				if (listBoxFilter != null)
				{
					// Same text as the single-value item but the tag is "ShowAll", which routes to
					// the ListBoxFilter handler that flips ShowAll.
					var switchToListBox = new JsonBundle
								   {
									   { "text", WebControlResources.FilterContextMenu_ShowAll },
									   { "tag", "ShowAll" },
									   { "enabled", true },
									   { "checked", listBoxFilter.ShowAll }
								   };

					contextMenu.Add(switchToListBox);
				}
			}

			// Enabled only when the filter can be reset and either ModifiedSymbols is true or it
			// is a ListBoxFilter with a non-empty SearchExpression. Example: CanBeReset true,
			// ModifiedSymbols false, list box search "abc" gives enabled. The null check
			// short-circuits before SearchExpression is read on non-list-box filters.
			var canReset = filterItem.FilterReference.CanBeReset;
			var resetFilter = new JsonBundle
								  {
									  ["text"] = WebControlResources.FilterPanelWebView_ResetFilterContextItem,
									  ["enabled"] = canReset && (filterItem.FilterReference.ModifiedSymbols || ((filterItem.FilterReference.FilterBase as ListBoxFilter) != null) && !string.IsNullOrEmpty((filterItem.FilterReference.FilterBase as ListBoxFilter).SearchExpression)),
									  ["tag"] = "ResetFilter"
								  };

			// The item is still shown but disabled; the tooltip explains why.
			if (!canReset)
			{
				resetFilter["tooltip"] = Elteno.Dxp.Application.Properties.Resources.FilterContextMenu_CanNotBeReset;
			}

			// Added before Reset, so for checkbox filters it appears directly above Reset.
			if (filterItem.FilterReference.FilterBase as CheckBoxFilter != null)
			{
				{
					contextMenu.Add(new JsonBundle
									{
										["text"] = WebControlResources.CheckboxFilterDeselectAll,
										["enabled"] = true,
										["tag"] = "DeselectAll"
									});
				}
			}

			// Reset is added for every filter handle, in any mode.
			contextMenu.Add(resetFilter);

			// One item in author mode with the AdvancedDataProperties license. A filter that is
			// already a hierarchy filter offers Edit, any other offers Insert.
			if (this.isInAuthorMode && this.licenseManager.IsEnabled(LicensedFeatures.AdvancedDataProperties))
			{
				JsonBundle addHierarchy;
				if (filterItem.FilterReference.TypeId == FilterTypeIdentifiers.CheckBoxHierarchyFilter)
				{
					addHierarchy = new JsonBundle
								   {
									   ["text"] = WebControlResources.DataCanvas_EditHierarchyTooltip,
									   ["enabled"] = true,
									   ["tag"] = "EditHierarchy"
								   };
				}
				else
				{
					addHierarchy = new JsonBundle
								   {
									   ["text"] = WebControlResources.DataCanvas_AddHierarchy,
									   ["enabled"] = true,
									   ["tag"] = "InsertHierarchy"
								   };
				}

				contextMenu.Add(addHierarchy);
			}

			// Hierarchy selection items are offered whatever the author mode.
			var checkBoxHierarchyFilter = filterItem.FilterReference.FilterBase as CheckBoxHierarchyFilter;
			if (checkBoxHierarchyFilter != null)
			{
				var selectAll = new JsonBundle();
				selectAll["text"] = WebControlResources.HierarchyFilterSelectAll;
				selectAll["enabled"] = true;
				selectAll["tag"] = "HierarchyFilterSelectAll";
				contextMenu.Add(selectAll);

				var deselectAll = new JsonBundle();
				deselectAll["text"] = WebControlResources.HierarchyFilterDeselectAll;
				deselectAll["enabled"] = true;
				deselectAll["tag"] = "HierarchyFilterDeselectAll";
				contextMenu.Add(deselectAll);

				// Node id supplied by the client under filterArgs. Deselect Others is enabled only
				// when it is present, because its action translates this id into a tree path.
				var filterNodeId = filterArguments.GetBundle("filterArgs").GetBundle("nodeId");

				var deselectOthers = new JsonBundle();
				deselectOthers["text"] = WebControlResources.HierarchyFilterDeselectOthers;
				deselectOthers["enabled"] = filterNodeId != null;
				deselectOthers["tag"] = "HierarchyFilterDeselectOthers";
				contextMenu.Add(deselectOthers);

				// The parent and its four children are all enabled only while the filter holds a
				// search result, since each action works on SearchResult.
				var searchResult = checkBoxHierarchyFilter.SearchResult;
				var searchResultAvailable = searchResult != null;

				var searchResultChildren = new List<JsonBundle>();

				var selectSearchResult = new JsonBundle();
				selectSearchResult["text"] = WebControlResources.HierarchyFilterSelectSearchResult;
				selectSearchResult["enabled"] = searchResultAvailable;
				selectSearchResult["tag"] = "HierarchyFilterSelectSearchResult";
				searchResultChildren.Add(selectSearchResult);

				var deselectSearchResult = new JsonBundle();
				deselectSearchResult["text"] = WebControlResources.HierarchyFilterDeselectSearchResult;
				deselectSearchResult["enabled"] = searchResultAvailable;
				deselectSearchResult["tag"] = "HierarchyFilterDeselectSearchResult";
				searchResultChildren.Add(deselectSearchResult);

				var selectNegateSearchResult = new JsonBundle();
				selectNegateSearchResult["text"] = WebControlResources.HierarchyFilterSelectNegatedSearchResult;
				selectNegateSearchResult["enabled"] = searchResultAvailable;
				selectNegateSearchResult["tag"] = "HierarchyFilterSelectNegatedSearchResult";
				searchResultChildren.Add(selectNegateSearchResult);

				var deselectNegateSearchResult = new JsonBundle();
				deselectNegateSearchResult["text"] = WebControlResources.HierarchyFilterDeselectNegatedSearchResult;
				deselectNegateSearchResult["enabled"] = searchResultAvailable;
				deselectNegateSearchResult["tag"] = "HierarchyFilterDeselectNegatedSearchResult";
				searchResultChildren.Add(deselectNegateSearchResult);

				var hierarchyFilterSearchResult = new JsonBundle();
				hierarchyFilterSearchResult["text"] = WebControlResources.HierarchyFilterSearchResult;
				hierarchyFilterSearchResult["enabled"] = searchResultAvailable;
				hierarchyFilterSearchResult["tag"] = "HierarchyFilterSearchResult";
				hierarchyFilterSearchResult["children"] = searchResultChildren.ToArray();
				contextMenu.Add(hierarchyFilterSearchResult);
			}

			// Needs author mode and the MergeData license. CanCreateFilterTransformation decides
			// whether the item is enabled; on failure its error message becomes the tooltip.
			if (this.isInAuthorMode && this.licenseManager.IsEnabled(LicensedFeatures.MergeData))
			{
				var canCreateFilterTransformation = new JsonBundle();
				canCreateFilterTransformation["text"] = WebControlResources.AddFilterTransformation_FilterContextMenuText;

				if (FilterPanel.CanCreateFilterTransformation(new[] { filterItem.FilterReference }, out var errorMessage))
				{
					canCreateFilterTransformation["enabled"] = true;
					canCreateFilterTransformation["tooltip"] = Elteno.Dxp.Application.Properties.Resources.CreateFilterTransformation_DescriptionToolTip;
				}
				else
				{
					canCreateFilterTransformation["enabled"] = false;
					canCreateFilterTransformation["tooltip"] = errorMessage;
				}

				canCreateFilterTransformation["tag"] = "FilterTransformation";
				contextMenu.Add(canCreateFilterTransformation);
			}

			return contextMenu;
		}

		/// <summary>
		/// Resolves the item exactly as GetContextMenu does and returns silently on a bad id. The
		/// tag then indexes the action dictionary directly: a missing tag (null key) throws
		/// ArgumentNullException and an unregistered one throws KeyNotFoundException.
		/// </summary>
		internal void ContextMenuItemClick(string args, FilterPanel filterPanel)
		{
			//// Deserialize args
			var jsonArguments = JsonBundle.Deserialize(args);

			if (!Guid.TryParse(jsonArguments.GetString("id", null), out var id))
			{
				return;
			}

			var filterGroupItem = filterPanel.GetFilterGroupItemById(id);
			if (filterGroupItem == null)
			{
				return;
			}

			var filterItem = filterGroupItem as FilterHandle;
			if (filterItem == null)
			{
				return;
			}

			var tag = jsonArguments.GetString("tag", null);
			// Passed unchanged to the action. Only some actions read it, for node id, selected
			// filter ids or the confirmed flag.
			var filterArgs = jsonArguments.GetBundle("filterArgs");

			this.contextMenuActions[tag].Invoke(filterPanel, filterItem, id, filterArgs);
		}

		/// <summary>
		/// Returns true when the caller should apply the search result now. Example: Size 1000
		/// returns true; Size 1001 sends a confirm dialog and returns false. The dialog's OK
		/// callback re-posts the same tag and id with filterArgs {confirmed: true}, so the second
		/// pass returns true at the first check.
		/// </summary>
		internal bool WarnWhenApplyingLargeSearchResults(HierarchyFilterSearchResult searchResult, Guid id, JsonBundle filterArgs, string tag)
		{
			if (filterArgs.GetBool("confirmed", false))
			{
				return true;
			}

			const int LargeResult = 1000;
			if (searchResult.Size > LargeResult)
			{
				// Title and message are JavaScript-encoded because they land inside single-quoted
				// literals; doubled braces are literal braces for string.Format. The tag must be
				// the caller's own dictionary key so the re-post dispatches back to the same
				// action.
				var args = string.Format(CultureInfo.InvariantCulture, "Elteno.ConfirmDialog.showOkCancelDialog('{0}', '{1}', function() {{ Elteno.Dxp.Web.Forms.AjaxService.Modify('{2}', 'ContextMenu', JSON.stringify({{ tag: '{3}', id: '{4}', filterArgs: {{ confirmed: true }} }})); }});", HttpUtility.JavaScriptStringEncode(WebControlResources.HierarchyFilter_LargeSearchResultWarning_Title), HttpUtility.JavaScriptStringEncode(WebControlResources.HierarchyFilter_LargeSearchResultWarning), this.webViewId, tag, id);
				this.updateAction(args);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Replaces the panel's filter selection with the filters listed in "selectedFilterIds".
		/// Ids that do not parse or do not resolve to a FilterHandle are dropped. When the list is
		/// missing or empty, everything ends up deselected.
		/// </summary>
		private void SelectFilters(FilterPanel panel, JsonBundle args)
		{
			var selectedFiltersIds = args.GetStringArray("selectedFilterIds", true);

			Func<string, FilterHandle> convertToFilterHandle = s =>
				{
					Guid guid;
					if (Guid.TryParse(s, out guid))
					{
						return panel.GetFilterGroupItemById(guid) as FilterHandle;
					}

					return null;
				};

			var selectedFilters = new List<FilterHandle>();
			if (selectedFiltersIds != null)
			{
				selectedFilters.AddRange(selectedFiltersIds.Select(convertToFilterHandle).Where(f => f != null));
			}

			var helper = new FilterSelectionHelper(panel);
			// The deselect runs first, so the result is exactly the listed filters, not a union
			// with the earlier selection.
			helper.DeselectAllFilters();

			if (selectedFilters.Count > 0)
			{
				foreach (var filterItem in selectedFilters)
				{
					filterItem.Selected = true;
				}
			}
		}

		private void SetupContextMenuActions()
		{
			// TryGetFilter may leave filter null; the ?. operators then log null name and type,
			// and the reset still goes through the handle.
			this.contextMenuActions.Add("ResetFilter", (panel, handle, id, filterArgs) =>
			{
				panel.TryGetFilter(id, out var filter);
				AnalysisApplication.LogAction(AnalysisAction.ResetFilter, true, filter?.NameForLogging, filter?.TypeId.Name, "FilterPanelContextMenu");
				handle.FilterReference.Reset();
			});

			// Mirrors the submenu, which skips hierarchy add-ins too, so every SwitchTo tag shown
			// has a handler. Each lambda captures its own foreach variable, so every action
			// converts to its own add-in's model type.
			foreach (var addIn in this.filterRegistry.Filters)
			{
				if (addIn is HierarchyFilterAddIn)
				{
					continue;
				}

				Action<FilterPanel, FilterHandle, Guid, JsonBundle> convertAction = (panel, handle, id, filterArgs) =>
				{
					// The converter works over the filter's own collection and is given a
					// one-element list, so only this filter changes type.
					FilterConversionHelper converter = new FilterConversionHelper(handle.FilterReference.FilterCollection);
					converter.ConvertFiltersTo(new List<Filter> {handle.FilterReference}, addIn.ModelType);
				};

				this.contextMenuActions.Add("SwitchTo" + addIn.ModelType.Name, convertAction);
			}

			this.contextMenuActions.Add("HierarchyFilterDeselectAll", (panel, handle, id, filterArgs) =>
			{
				var hierarchyFilter = handle.FilterReference.FilterBase as CheckBoxHierarchyFilter;
				if (hierarchyFilter != null)
				{
					hierarchyFilter.UncheckAllNodes();
				}
			});

			this.contextMenuActions.Add("HierarchyFilterSelectAll", (panel, handle, id, filterArgs) =>
			{
				var hierarchyFilter = handle.FilterReference.FilterBase as CheckBoxHierarchyFilter;
				if (hierarchyFilter != null)
				{
					hierarchyFilter.CheckAllNodes();
				}
			});

			// When the node id cannot be translated to a path, nothing changes.
			this.contextMenuActions.Add("HierarchyFilterDeselectOthers", (panel, handle, id, filterArgs) =>
			{
				var hierarchyFilter = handle.FilterReference.FilterBase as CheckBoxHierarchyFilter;
				if (hierarchyFilter != null)
				{
					var filterNodeId = filterArgs.GetBundle("nodeId");
					if (hierarchyFilter.TryTranslateToPath(filterNodeId, out var filterNode))
					{
						hierarchyFilter.ApplyToNegatedPath(filterNode, true);
					}
				}
			});

			// The four search-result actions share one pattern: no-op without a search result, and
			// for results over the size threshold the first click only shows the dialog while the
			// confirmed re-post does the work.
			this.contextMenuActions.Add("HierarchyFilterSelectSearchResult", (panel, handle, id, filterArgs) =>
			{
				var hierarchyFilter = handle.FilterReference.FilterBase as CheckBoxHierarchyFilter;
				if (hierarchyFilter != null)
				{
					var searchResult = hierarchyFilter.SearchResult;
					if ((searchResult != null) && this.WarnWhenApplyingLargeSearchResults(searchResult, id, filterArgs, "HierarchyFilterSelectSearchResult"))
					{
						hierarchyFilter.SelectSearchResultWithProgress(searchResult);
					}
				}
			});

			this.contextMenuActions.Add("HierarchyFilterDeselectSearchResult", (panel, handle, id, filterArgs) =>
			{
				var hierarchyFilter = handle.FilterReference.FilterBase as CheckBoxHierarchyFilter;
				if (hierarchyFilter != null)
				{
					var searchResult = hierarchyFilter.SearchResult;
					if ((searchResult != null) && this.WarnWhenApplyingLargeSearchResults(searchResult, id, filterArgs, "HierarchyFilterDeselectSearchResult"))
					{
						hierarchyFilter.DeselectSearchResultWithProgress(searchResult);
					}
				}
			});

			this.contextMenuActions.Add("HierarchyFilterSelectNegatedSearchResult", (panel, handle, id, filterArgs) =>
			{
				var hierarchyFilter = handle.FilterReference.FilterBase as CheckBoxHierarchyFilter;
				if (hierarchyFilter != null)
				{
					var searchResult = hierarchyFilter.SearchResult;
					if ((searchResult != null) && this.WarnWhenApplyingLargeSearchResults(searchResult, id, filterArgs, "HierarchyFilterSelectNegatedSearchResult"))
					{
						hierarchyFilter.SelectNegatedSearchResultWithProgress(searchResult);
					}
				}
			});

			this.contextMenuActions.Add("HierarchyFilterDeselectNegatedSearchResult", (panel, handle, id, filterArgs) =>
			{
				var hierarchyFilter = handle.FilterReference.FilterBase as CheckBoxHierarchyFilter;
				if (hierarchyFilter != null)
				{
					var searchResult = hierarchyFilter.SearchResult;
					if ((searchResult != null) && this.WarnWhenApplyingLargeSearchResults(searchResult, id, filterArgs, "HierarchyFilterDeselectNegatedSearchResult"))
					{
						hierarchyFilter.DeselectNegatedSearchResultWithProgress(searchResult);
					}
				}
			});

			// Uses the ProgressService from the filter's context for the transformation.
			this.contextMenuActions.Add("FilterTransformation", (panel, handle, id, filterArgs) =>
			{
				var progressService = handle.Context.GetService<ProgressService>();
				FilterPanel.CreateFilterTransformation(progressService, new[] { handle.FilterReference });
			});

			// AllowAll is toggled through the static helper, while ShowNone below is flipped
			// directly on the property.
			this.contextMenuActions.Add("AllowAll", (panel, handle, id, filterArgs) =>
			{
				var singleValueFilter = handle.FilterReference.FilterBase as SingleValueColumnFilter;
				if (singleValueFilter != null)
				{
					SingleValueColumnFilter.ToggleAllowAll(singleValueFilter);
				}
			});

			this.contextMenuActions.Add("ShowAll", (panel, handle, id, filterArgs) =>
			{
				var listBoxFilter = handle.FilterReference.FilterBase as ListBoxFilter;
				if (listBoxFilter != null)
				{
					listBoxFilter.ShowAll = !listBoxFilter.ShowAll;
				}
			});

			this.contextMenuActions.Add("ShowNone", (panel, handle, id, filterArgs) =>
			{
				var singleValueFilter = handle.FilterReference.FilterBase as SingleValueColumnFilter;
				if (singleValueFilter != null)
				{
					singleValueFilter.ShowNone = !singleValueFilter.ShowNone;
				}
			});

			// Applies the client's filter selection first, then sends the table id and the column
			// names of the hierarchy parts to the client-side addHierarchy call as JSON.
			this.contextMenuActions.Add("InsertHierarchy", (panel, handle, id, filterArgs) =>
			{
				this.SelectFilters(panel, filterArgs);

				var dataTable = handle.TableGroup.FilterCollectionReference.DataTableReference;
				var addHierarchyArg = new DataUserActionsAddHierarchyArg(new DataUserActionsDataTable(dataTable.Id), AddHierarchyWebView.GetHierarchyParts(handle, dataTable).Select(x => x.ColumnName).ToArray());
				this.updateAction("Elteno.Data.UserActions.addHierarchy(" + addHierarchyArg.ToJson() + ");");
			});

			this.contextMenuActions.Add("EditHierarchy", (panel, handle, id, filterArgs) =>
			{
				// Same selection step as InsertHierarchy. The client then receives the table id
				// and the filter's column id for editHierarchy.
				this.SelectFilters(panel, filterArgs);

				var editHierarchyArg = new DataUserActionsDataColumn(handle.TableGroup.FilterCollectionReference.DataTableReference.Id, handle.DataColumnReference.Id);
				this.updateAction("Elteno.Data.UserActions.editHierarchy(" + editHierarchyArg.ToJson() + ");");
			});

			// Ignores panel, id and args. Unchecking all values and clearing IncludeEmpty are
			// grouped in a single transaction.
			this.contextMenuActions.Add("DeselectAll", (_, handle, __, ___) =>
			{
				var filter = handle.FilterReference.FilterBase;

				var checkBoxFilter = filter as CheckBoxFilter;
				if (checkBoxFilter != null)
				{
					checkBoxFilter.Transactions.ExecuteTransaction(() =>
					{
						checkBoxFilter.UncheckAll();
						checkBoxFilter.IncludeEmpty = false;
					});
				}
			});
		}
	}
}
