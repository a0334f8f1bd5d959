/*
 * Turns topic messages published from the web-based filter panel or filter popout into native
 * Windows Forms context menus and dialogs. HandleTopicPublished routes each known subject to a
 * menu builder; every other subject goes to the base controller. The builders read the document's
 * active page, its filter panel and the data manager. They act on user choices by switching
 * filtering schemes, resetting or sorting filters, setting relation propagation or opening
 * dialogs. The nested menu classes each wrap one ContextMenuStrip built in their constructor,
 * shown once through Show, and use the license manager to hide advanced items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.Relations;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Filters;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Web.Forms.Visuals.Filters;

using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Forms.WebView
{
	[DoNotUseOutsideAssembly]
	internal sealed class FilterPanelWebViewController : WebViewController
	{
		#region FilterPanelFixture

		/// <summary>
		/// Taken from the view's Model in either constructor and used by every instance member that
		/// needs the document, its data or its transactions.
		/// </summary>
		private readonly Document document;
		/// <summary>
		/// Holds only the most recent menu from CreateContextMenu, so that it can be disposed when
		/// the next one is built or when the controller is disposed.
		/// </summary>
		private ContextMenuStrip contextMenu;

		/// <summary>
		/// The filter panel view and the popout view both use this controller, and both give it the
		/// same kind of document model.
		/// </summary>
		public FilterPanelWebViewController(FilterPanelWebView view)
			: base(view)
		{
			document = view.Model;
		}

		public FilterPanelWebViewController(FilterPopoutWebView view)
			: base(view)
		{
			document = view.Model;
		}

		/// <summary>
		/// Resolves the panel on each read rather than caching it, so it follows page changes; it
		/// yields null while the document is detached or has no active page.
		/// </summary>
		private FilterPanel FilterPanel
		{
			get
			{
				if (document.IsAttached && document.ActivePageReference != null)
				{
					return document.ActivePageReference.FilterPanel;
				}
				else
				{
					return null;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Only the strip from CreateContextMenu is tracked here; the strips built by the other
			// menu methods are not held by the controller.
			if (contextMenu != null)
			{
				contextMenu.Dispose();
				contextMenu = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns true when the subject was handled here. Known subjects whose message names no
		/// matching table group or sub group break out of the switch and go to the base handler.
		/// </summary>
		protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
		{
			Guid id;
			DocumentNode node;

			switch (topic.Subject)
			{
				case "elteno.visuals.filters.showcontextmenu":
					ShowFilterContextMenu(message);
					return true;
				case "elteno.visuals.filters.showschemeselector":
					ShowFilteringSchemeContextMenu(message.ToPoint());
					return true;
				case "elteno.visuals.filters.showrelationsmenu":
					// The header item id must parse as a Guid and match a node in the panel's
					// subtree; only a table group opens the relations menu.
					if (message.TryGetGuid("HeaderItemId", out id) && TryGetNode(id, out node))
					{
						TableGroup tableGroup = node as TableGroup;
						if (tableGroup != null)
						{
							ShowRelationMenu(tableGroup, Control.MousePosition);
							return true;
						}
					}

					break;
				case "elteno.visuals.filters.showheadercontextmenu":
					// No node lookup is needed because this menu applies to the whole active
					// panel; after it is shown the switch breaks, so the base handler's result is
					// returned.
					ShowFilterPanelHeaderContextMenu(FilterPanel, Control.MousePosition);
					break;
				case "elteno.visuals.filters.showgroupheadercontextmenu":
					// A header id can name a table group or a filter sub group, and each kind gets
					// its own menu; other node kinds fall back to the base handler.
					if (message.TryGetGuid("HeaderItemId", out id) && TryGetNode(id, out node))
					{
						TableGroup tableGroup = node as TableGroup;
						if (tableGroup != null)
						{
							ShowTableGroupContextMenu(tableGroup, Control.MousePosition);
							return true;
						}

						FilterSubGroup filterSubGroup = node as FilterSubGroup;
						if (filterSubGroup != null)
						{
							ShowFilterSubGroupContextMenu(filterSubGroup, Control.MousePosition);
							return true;
						}
					}

					break;
			}

			return base.HandleTopicPublished(topic, message);
		}

		protected override string GetHelpTopicId()
		{
			return "302000";
		}

		/// <summary>
		/// Checks the license for advanced filter panel properties through the node's context
		/// services; the nested header menus use it to decide which items to hide.
		/// </summary>
		private static bool IsAdvancedPropertiesAvailable(DocumentNode serviceProvider)
		{
			return serviceProvider.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.AdvancedFilterPanelProperties);
		}

		/// <summary>
		/// Builds a menu with one entry per filtering in the data manager, which is not limited to
		/// the panel's own list, plus a toggle for the filtering scheme menu, and shows it at the
		/// given screen point.
		/// </summary>
		private static void ShowFilterPanelHeaderContextMenu(FilterPanel filterPanel, Point screenLocation)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			menu.DisposeOnClose();

			FilteringSchemeCollection filteringSchemes = filterPanel.Context.GetAncestor<Document>().FilteringSchemes;
			DataFilteringSelectionCollection filterings = filterPanel.Context.GetService<DataManager>().Filterings;
			ProgressService progressService = filterPanel.Context.GetService<ProgressService>();

			// Stays null when the panel has no scheme, and then no entry is checked.
			DataSelection filteringSelectionInUse = null;

			if (filterPanel.FilteringSchemeReference != null)
			{
				filteringSelectionInUse = filterPanel.FilteringSchemeReference.FilteringSelectionReference;
			}

			// One handler is shared by every entry; the filtering to switch to travels in the
			// entry's Tag.
			EventHandler filteringSchemeHandler = delegate (object sender, EventArgs args)
				{
					ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
					if (menuItem == null)
					{
						return;
					}

					DataSelection filtering = menuItem.Tag as DataSelection;
					if (filtering == null)
					{
						return;
					}

					try
					{
						// The switch runs under the progress service so a long refilter shows
						// progress; the scheme is looked up from the collection by the chosen
						// filtering.
						progressService.ExecuteWithProgress(Elteno.Dxp.Forms.Properties.Resources.FilterPanelHeaderContextMenuChangingFilteringScheme, Elteno.Dxp.Forms.Properties.Resources.FilterPanelHeaderContextMenuChangingFilteringScheme, () => filterPanel.FilteringSchemeReference = filteringSchemes[filtering]);
					}
					catch (CanceledException)
					{
						// Changed cancel editing propessgui not only cancel editing but also throws an exception if
						// the user cancels editing.
					}
				};

			foreach (DataFilteringSelection selection in filterings)
			{
				ToolStripMenuItem menuItem = new ToolStripMenuItem(TextHelper.EscapeAmpersands(selection.Name));

				// The entry in use is only checked and gets no Tag or handler, so clicking it does
				// nothing, and the shared handler's null Tag guard also covers it.
				if (selection == filteringSelectionInUse)
				{
					menuItem.Checked = true;
				}
				else
				{
					menuItem.Tag = selection;
					menuItem.Click += filteringSchemeHandler;
				}

				menu.Items.Add(menuItem);
			}

			menu.Items.Add(new ToolStripSeparator());
			ToolStripMenuItem showSchemeMenuItem = new ToolStripMenuItem(Elteno.Dxp.Forms.Properties.Resources.FilterPanelHeaderContextMenuShowFilteringSchemeMenu);
			showSchemeMenuItem.Checked = filteringSchemes.FilteringSchemeMenuVisible;
			// Flips the stored visibility and logs the new state, reading the value after the flip
			// so the logged text matches it.
			showSchemeMenuItem.Click += delegate
				{
					filteringSchemes.FilteringSchemeMenuVisible = !filteringSchemes.FilteringSchemeMenuVisible;
					AnalysisApplication.LogAction(AnalysisAction.FilteringSchemeMenu, true, filteringSchemes.FilteringSchemeMenuVisible ? "showFilteringSchemeMenu" : "hideFilteringSchemeMenu", null, "filterPanelContextMenu");
				};

			menu.Items.Add(showSchemeMenuItem);
			menu.Show(screenLocation);
		}

		/// <summary>
		/// The wrapper builds its whole menu in its constructor, so the sub group's state is read
		/// when the menu is created, not when an item is clicked.
		/// </summary>
		private static void ShowFilterSubGroupContextMenu(FilterSubGroup filterSubGroup, Point screenLocation)
		{
			FilterGroupHeaderContextMenu contextMenu = new FilterGroupHeaderContextMenu(filterSubGroup);
			contextMenu.Show(screenLocation);
		}

		private static void ShowRelationMenu(TableGroup tableGroup, Point screenLocation)
		{
			RelationsContextMenu contextMenu = new RelationsContextMenu(tableGroup);
			contextMenu.Show(screenLocation);
		}

		private static void ShowTableGroupContextMenu(TableGroup tableGroup, Point screenLocation)
		{
			TableGroupHeaderContextMenu contextMenu = new TableGroupHeaderContextMenu(tableGroup);
			contextMenu.Show(screenLocation);
		}

		/// <summary>
		/// Opens the add dialog modally over the host. On OK, one transaction creates the
		/// filtering, copies the active filtering's settings and scheme state into it when there is
		/// an active filtering, and makes its scheme the panel's current one.
		/// </summary>
		private void AddFilteringMenuItemClick(object sender, EventArgs e)
		{
			using (FilteringDialog dialog = new FilteringDialog(FilteringDialog.DialogMode.Add, document.Data))
			{
				if (dialog.ShowDialog(Host) == DialogResult.OK)
				{
					document.Transactions.ExecuteTransaction(
						delegate
						{
							// The new scheme is fetched right after the add so the active scheme's
							// snapshot can be applied to it in the same transaction.
							DataFilteringSelection newSelection = document.Data.Filterings.Add(dialog.FilteringName);
							FilteringScheme filteringScheme = document.FilteringSchemes[newSelection];
							DataFilteringSelection activeFilteringSelection = document.ActiveFilteringSelectionReference;
							if (activeFilteringSelection != null)
							{
								newSelection.ApplySettingsFromSelection(activeFilteringSelection);

								FilteringSchemeSnapshot activeFilteringSchemeSnapshot = document.FilteringSchemes[activeFilteringSelection].TakeSnapshot(true);
								filteringScheme.ApplySnapshot(new ExecutionContext(), activeFilteringSchemeSnapshot, false);
							}

							// Runs even when there is no active filtering, so the panel always
							// moves to the new, uncopied scheme.
							FilterPanel.FilteringSchemeReference = filteringScheme;
						});
				}
			}
		}

		/// <summary>
		/// Any earlier menu is disposed before a new one replaces it, so at most one strip from
		/// this method is held at a time.
		/// </summary>
		private ContextMenuStrip CreateContextMenu()
		{
			if (contextMenu != null)
			{
				contextMenu.Dispose();
			}

			contextMenu = new ContextMenuStrip();
			// Fixes duplicate and missing access keys each time the menu opens, after callers have
			// added their items.
			contextMenu.Opening += (sender, args) => AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(contextMenu);
			contextMenu.DisposeOnClose();
			return contextMenu;
		}

		/// <summary>
		/// Reads the menu position and the filter ids from the message's settings bundle. With no
		/// usable filter id it shows the panel's default menu; otherwise it builds a filter menu
		/// for the clicked filter and the current selection.
		/// </summary>
		private void ShowFilterContextMenu(JsonBundle bundle)
		{
			FilterPanel filterPanel = FilterPanel;
			JsonBundle settings = bundle.GetBundle("settings");
			// Missing coordinates default to 0, which puts the menu at the host's top left corner.
			Point location = new Point(settings.GetInt("left", 0), settings.GetInt("top", 0));

			// Yields null for a missing or malformed id, or when the item found is not a filter
			// handle, so bad ids never fail here.
			Func<string, FilterHandle> mapToFilter = s =>
			{
				Guid id;

				return Guid.TryParse(s, out id) ? filterPanel.GetFilterGroupItemById(id) as FilterHandle : null;
			};

			ContextMenuStrip contextMenu = CreateContextMenu();

			FilterHandle filterHandle = mapToFilter(settings.GetString("filterId", null));

			if (filterHandle == null)
			{
				// No filter was specified, populate default context menu
				FilterControlContextMenu.PopulateDefaultContextMenu(contextMenu.Items, filterPanel);
				contextMenu.Show(Host, location);
				return;
			}

			JsonBundle filterArgsBundle = settings.GetBundle("filterArgs");
			List<FilterHandle> selection = new List<FilterHandle>();
			// Ids that do not resolve are dropped, so a list of three ids with one stale id gives
			// a selection of two handles.
			string[] selectedFilterIds = settings.GetStringArray("selectedFilterIds", true);

			if (selectedFilterIds != null)
			{
				selection.AddRange(selectedFilterIds.Select(mapToFilter).Where(f => f != null));
			}

			FilterContextMenuContext filterContextMenuContext = FilterContextMenuContext.Create(filterPanel, filterHandle, filterArgsBundle, selection);
			CancelEventArgs args = new CancelEventArgs();

			bool fromFilterPanel = settings.GetBool("fromFilterPanel", false);
			// Only a menu opened from the panel itself carries this view's id; other sources get
			// Guid.Empty.
			Guid fromFilterPanelId = fromFilterPanel ? View.Id : Guid.Empty;
			FilterControlContextMenu filterControlContextMenu = new FilterControlContextMenu(contextMenu, Host, filterContextMenuContext, fromFilterPanel, fromFilterPanelId);

			// The menu contents are filled here, and the populating code may set Cancel to stop
			// the menu from showing.
			filterControlContextMenu.UpdateContextMenu(args);

			if (!args.Cancel)
			{
				contextMenu.Show(Host, location);
			}
		}

		/// <summary>
		/// Lists the panel's own filterings with the one in use checked. A click switches the
		/// scheme directly, without the progress wrapper used by the header menu. Two more entries
		/// open the document properties or add a new filtering scheme.
		/// </summary>
		private void ShowFilteringSchemeContextMenu(Point location)
		{
			ContextMenuStrip contextMenu = new ContextMenuStrip();
			contextMenu.DisposeOnClose();

			ToolStripItemCollection items = contextMenu.Items;

			FilterPanel fp = FilterPanel;
			foreach (DataFilteringSelection selection in fp.Filterings)
			{
				ToolStripMenuItem selectionItem = new ToolStripMenuItem(TextHelper.EscapeAmpersands(selection.Name));
				selectionItem.Checked = fp.FilteringSchemeReference != null && fp.FilteringSchemeReference.FilteringSelectionReference == selection;
				// Each delegate gets its own copy of the loop's filtering, so it switches to the
				// entry that was clicked.
				DataFilteringSelection dummy = selection;
				selectionItem.Click += delegate (object sender, EventArgs args)
				{
					fp.FilteringSchemeReference = fp.FilteringSchemes[dummy];
				};
				items.Add(selectionItem);
			}

			items.Add(new ToolStripSeparator());
			items.Add(Elteno.Dxp.Forms.Properties.Resources.FilterPanelControllerManageFilteringSchemes).Click += delegate
			{
				using (DocumentPropertiesDialog dialog = new DocumentPropertiesDialog(document))
				{
					// The tab is selected from the Shown handler, so the switch happens once the
					// dialog is on screen.
					dialog.Shown += (sender, args) => ((DocumentPropertiesDialog)sender).ShowFilteringSchemesTab();
					dialog.ShowDialog(Host);
				}
			};

			items.Add(new ToolStripSeparator());
			items.Add(Elteno.Dxp.Forms.Properties.Resources.FilterPanelControllerNewFilteringScheme).Click += AddFilteringMenuItemClick;
			contextMenu.Show(Host, location);
		}

		/// <summary>
		/// Walks the entire subtree of the active panel without stopping early, so if two nodes
		/// shared an id the last one visited would be returned; returns false when none matches.
		/// </summary>
		private bool TryGetNode(Guid documentNodeId, out DocumentNode documentNode)
		{
			DocumentNode result = null;

			FilterPanel.ForEachNodeInSubTree(n =>
			{
				DocumentNode node = n as DocumentNode;
				if (node != null && node.DocumentNodeId == documentNodeId)
				{
					result = node;
				}
			});

			documentNode = result;
			return documentNode != null;
		}

		#endregion FilterPanelFixture

		#region Nested Types

		/// <summary>
		/// Context menu for a filter sub group header: reset filters in the group or everywhere,
		/// rename, hide, sort, insert a hierarchy, and organize or open properties for the
		/// filtering scheme.
		/// </summary>
		private class FilterGroupHeaderContextMenu
		{
			private readonly ContextMenuStrip contextMenuStrip;
			private readonly FilterSubGroup filterSubGroup;

			public FilterGroupHeaderContextMenu(FilterSubGroup filterGroup)
			{
				filterSubGroup = filterGroup;

				contextMenuStrip = new ContextMenuStrip();
				contextMenuStrip.DisposeOnClose();

				ToolStripMenuItem resetFiltersInGroupToolStripMenuItem = new ToolStripMenuItem();
				resetFiltersInGroupToolStripMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelGroupHeaderContextMenu_ResetFiltersInGroup;
				resetFiltersInGroupToolStripMenuItem.Click += ResetFiltersInGroupToolStripMenuItemClick;
				ToolStripMenuItem resetAllFiltersInGroupToolStripMenuItem = new ToolStripMenuItem();
				resetAllFiltersInGroupToolStripMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelGroupHeaderContextMenu_ResetAllFilters;
				// Resets every filter in the scheme of the group's container, not just this group,
				// and logs the action.
				resetAllFiltersInGroupToolStripMenuItem.Click += delegate
				{
					AnalysisApplication.LogAction(AnalysisAction.ResetFilter, true, null, null, "FilterPanel");
					FilterSubGroup.Container.FilteringSchemeReference.ResetAllFilters();
				};
				ToolStripSeparator toolStripSeparator2 = new ToolStripSeparator();
				ToolStripMenuItem renameGroupToolStripMenuItem = new ToolStripMenuItem();
				renameGroupToolStripMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelGroupHeaderContextMenu_RenameGroup;
				renameGroupToolStripMenuItem.Click += RenameGroupToolStripMenuItemClick;
				ToolStripSeparator toolStripSeparator1 = new ToolStripSeparator();
				ToolStripMenuItem hideGroupToolStripMenuItem = new ToolStripMenuItem();
				hideGroupToolStripMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelGroupHeaderContextMenu_HideGroup;
				hideGroupToolStripMenuItem.Click += delegate { FilterSubGroup.Visible = false; };
				ToolStripMenuItem sortFiltersInGroupToolStripMenuItem = new ToolStripMenuItem();
				sortFiltersInGroupToolStripMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelGroupHeaderContextMenu_SortFiltersInGroup;
				ToolStripMenuItem sortAscmiGroup = new ToolStripMenuItem();
				sortAscmiGroup.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_Ascending;
				sortAscmiGroup.Click += delegate { FilterSubGroup.SortMembersAscending(); };
				ToolStripMenuItem sortDscmiGroup = new ToolStripMenuItem();
				sortDscmiGroup.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_Descending;
				sortDscmiGroup.Click += delegate { FilterSubGroup.SortMembersDescending(); };
				ToolStripSeparator toolStripSeparator4 = new ToolStripSeparator();
				ToolStripMenuItem insertHierarchy = new ToolStripMenuItem();
				insertHierarchy.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelGroupHeaderContextMenu_InsertHierarchy;
				insertHierarchy.Click += InsertHierarchyToolStripMenuItemClick;
				ToolStripSeparator toolStripSeparator3 = new ToolStripSeparator();
				ToolStripMenuItem organizeMenuItem = new ToolStripMenuItem();
				organizeMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_OrganizeFilters;
				organizeMenuItem.Click += (sender, e) => FilterPanelControl.ShowOrganize(FilterPanel);
				ToolStripMenuItem applyOrganizationMenuItem = new ToolStripMenuItem();
				applyOrganizationMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_ApplyFilterOrganization;
				applyOrganizationMenuItem.Click += (sender, e) => FilterPanelControl.ShowApplyOrganization(FilterPanel);
				ToolStripMenuItem propertiesMenuItem = new ToolStripMenuItem();
				propertiesMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_FilteringSchemeProperties;
				propertiesMenuItem.Click += (sender, e) => FilterPanelControl.ShowProperties(FilterPanel, null);

				contextMenuStrip.Items.AddRange(new ToolStripItem[]
				{
					resetFiltersInGroupToolStripMenuItem,
					resetAllFiltersInGroupToolStripMenuItem,
					toolStripSeparator2,
					renameGroupToolStripMenuItem,
					toolStripSeparator1,
					hideGroupToolStripMenuItem,
					sortFiltersInGroupToolStripMenuItem,
					toolStripSeparator4,
					insertHierarchy,
					toolStripSeparator3,
					organizeMenuItem,
					applyOrganizationMenuItem,
					propertiesMenuItem
				});

				sortFiltersInGroupToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
				{
					sortAscmiGroup,
					sortDscmiGroup
				});

				// Check to see if any filters have modified search conditions.
				bool modified = false;
				// Stops at the first filter whose search conditions were changed; a group whose
				// filters are all untouched gets a disabled reset item.
				foreach (FilterHandle handle in FilterSubGroup.FilterHandles)
				{
					if (handle.FilterReference.ModifiedSymbols)
					{
						modified = true;
						break;
					}
				}

				resetFiltersInGroupToolStripMenuItem.Enabled = modified;

				Document document = FilterSubGroup.Context.GetAncestor<Document>();
				if (document == null)
				{
					applyOrganizationMenuItem.Enabled = false;
				}
				else
				{
					// Applying an organization needs another page to apply it to, so one page
					// disables the item and two or more enable it.
					applyOrganizationMenuItem.Enabled = document.PageManager.Pages.Count > 1;
				}

				// Without the advanced license only the two reset items remain visible out of the
				// thirteen entries, and the separators are hidden so none are left dangling.
				if (!IsAdvancedPropertiesAvailable(FilterSubGroup))
				{
					renameGroupToolStripMenuItem.Visible = false;
					hideGroupToolStripMenuItem.Visible = false;
					toolStripSeparator1.Visible = false;
					toolStripSeparator2.Visible = false;
					toolStripSeparator4.Visible = false;
					insertHierarchy.Visible = false;
					sortFiltersInGroupToolStripMenuItem.Visible = false;
					toolStripSeparator3.Visible = false;
					propertiesMenuItem.Visible = false;
					organizeMenuItem.Visible = false;
					applyOrganizationMenuItem.Visible = false;
				}
			}

			private FilterPanel FilterPanel
			{
				get
				{
					return filterSubGroup.Context.GetAncestor<FilterPanel>();
				}
			}

			private FilterSubGroup FilterSubGroup
			{
				get
				{
					return filterSubGroup;
				}
			}

			public void Show(Point screenLocation)
			{
				contextMenuStrip.Show(screenLocation);
			}

			/// <summary>
			/// Collects the column names of the group's column filters in group order and asks the
			/// script side to add a hierarchy for the group's data table; other filter kinds are
			/// skipped, so three filters with two column filters give two names.
			/// </summary>
			private void InsertHierarchyToolStripMenuItemClick(object sender, EventArgs e)
			{
				List<HierarchyData> arguments = new List<HierarchyData>();

				foreach (FilterHandle handle in FilterSubGroup.FilterHandles)
				{
					ColumnFilter columnFilter = handle.FilterReference.As<ColumnFilter>();
					if (columnFilter != null)
					{
						arguments.Add(new HierarchyData(columnFilter.DataColumnReference.Name));
					}
				}

				DataUserActionsAddHierarchyArg msg = new DataUserActionsAddHierarchyArg(
					new DataUserActionsDataTable(FilterSubGroup.TableGroup.FilterCollectionReference.DataTableReference.Id),
					arguments.Select(x => x.ColumnName).ToArray());
				// The request goes to the script side as a JSON argument of
				// Elteno.Data.UserActions.addHierarchy.
				MainForm.Current.InvokeScript($"Elteno.Data.UserActions.addHierarchy({msg.ToJson()});");
			}

			private void RenameGroupToolStripMenuItemClick(object sender, EventArgs e)
			{
				// The dialog starts with the current name, and the group is renamed only when the
				// user confirms with OK.
				using (RenameGroupDialog dialog = new RenameGroupDialog(FilterSubGroup.TableGroup))
				{
					dialog.GroupName = FilterSubGroup.Name;
					DialogResult dr = dialog.ShowDialog(MainForm.Current);
					if (dr == DialogResult.OK)
					{
						FilterSubGroup.SetName(dialog.GroupName);
					}
				}
			}

			/// <summary>
			/// All filters in the group are reset inside one transaction, so the group's resets
			/// happen together.
			/// </summary>
			private void ResetFiltersInGroupToolStripMenuItemClick(object sender, EventArgs e)
			{
				FilterSubGroup.Transactions.ExecuteTransaction(() =>
				{
					foreach (FilterHandle handle in FilterSubGroup.FilterHandles)
					{
						handle.FilterReference.Reset();
					}
				});
			}
		}

		/// <summary>
		/// Carries the related table's name and a propagation choice in a menu item's Tag until the
		/// item is clicked.
		/// </summary>
		private class RelatedRows
		{
			readonly RelatedRowsPropagation propagation;
			readonly string table;

			public RelatedRows(string table, RelatedRowsPropagation propagation)
			{
				this.table = table;
				this.propagation = propagation;
			}

			public RelatedRowsPropagation Propagation
			{
				get { return propagation; }
			}

			public string Table
			{
				get { return table; }
			}
		}

		/// <summary>
		/// Menu for a table group's relations: for each related table that is not continuously
		/// streaming, a submenu with the three propagation choices, with the current one checked,
		/// followed by the manage relations entry.
		/// </summary>
		private class RelationsContextMenu
		{
			private readonly ContextMenuStrip contextMenuStrip;
			private readonly TableGroup tableGroup;

			public RelationsContextMenu(TableGroup tableGroup)
			{
				this.tableGroup = tableGroup;

				contextMenuStrip = new ContextMenuStrip();
				contextMenuStrip.DisposeOnClose();

				// The manage entry is added first so it is the only item when the table has no
				// relations or no data table; that early path does not check the license.
				ToolStripMenuItem manageRelationsMenuItem = new ToolStripMenuItem();
				manageRelationsMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelRelationsMenu_ManageRelations;
				manageRelationsMenuItem.Click += ManageRelationsToolStripMenuItemClick;
				contextMenuStrip.Items.Add(manageRelationsMenuItem);

				// Create the relations for this table.
				IList<DataRelation> relations = FindRelations();
				if (relations.Count == 0)
				{
					return;
				}

				DataTable localTable = TableGroup.DataTableReference;
				if (localTable == null)
				{
					return;
				}

				DataFilteringSelection selection = TableGroup.Container.FilteringSchemeReference.FilteringSelectionReference;

				// Clears the first manage entry so it can be re-added at the end, and only when
				// the manage license is present.
				contextMenuStrip.Items.Clear();
				foreach (DataRelation rel in relations)
				{
					DataTable relatedTable = rel.GetRelatedTable(localTable);

					if (!relatedTable.IsContinuousStreaming)
					{
						string tableName = relatedTable.Name;

						// The current behaviour is read from the active filtering of the group's
						// container, which is also where the click handler writes the new choice.
						RelatedRowsPropagation propagation = selection.GetRelationPropagationBehaviour(localTable, relatedTable);

						ToolStripMenuItem ignoreRelatedItems = new ToolStripMenuItem(Elteno.Dxp.Forms.Properties.Resources.RelatedRowsPropagation_Ignore);
						ignoreRelatedItems.Tag = new RelatedRows(tableName, RelatedRowsPropagation.Ignore);
						ignoreRelatedItems.Click += RelatedRowsMenuItemClick;

						ToolStripMenuItem includeNonMatchingRelatedRows = new ToolStripMenuItem(Elteno.Dxp.Forms.Properties.Resources.RelatedRowsPropagation_IncludeNonMatching);
						includeNonMatchingRelatedRows.Tag = new RelatedRows(tableName, RelatedRowsPropagation.IncludeNonMatching);
						includeNonMatchingRelatedRows.Click += RelatedRowsMenuItemClick;

						ToolStripMenuItem onlyMatchingRelatedRows = new ToolStripMenuItem(Elteno.Dxp.Forms.Properties.Resources.RelatedRowsPropagation_OnlyMatching);
						onlyMatchingRelatedRows.Tag = new RelatedRows(tableName, RelatedRowsPropagation.OnlyMatching);
						onlyMatchingRelatedRows.Click += RelatedRowsMenuItemClick;

						// Checks the item matching the current behaviour; a value other than the
						// three listed leaves all three unchecked.
						if (propagation == RelatedRowsPropagation.Ignore)
						{
							ignoreRelatedItems.Checked = true;
						}
						else if (propagation == RelatedRowsPropagation.IncludeNonMatching)
						{
							includeNonMatchingRelatedRows.Checked = true;
						}
						else if (propagation == RelatedRowsPropagation.OnlyMatching)
						{
							onlyMatchingRelatedRows.Checked = true;
						}

						ToolStripMenuItem item = new ToolStripMenuItem(Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.TableHeader_FilteringIn, relatedTable.Name), null, new ToolStripItem[] {
							onlyMatchingRelatedRows,
							includeNonMatchingRelatedRows,
							ignoreRelatedItems});

						// Invalid relations are still listed but disabled.
						item.Enabled = rel.IsValid;

						contextMenuStrip.Items.Add(item);
					}
				}

				if (IsManageDataTablesAvailable())
				{
					// The separator is added only when submenus exist, so a table whose relations
					// all stream gets just the manage item.
					if (contextMenuStrip.Items.Count > 0)
					{
						ToolStripSeparator toolStripSeparator = new ToolStripSeparator();
						contextMenuStrip.Items.Add(toolStripSeparator);
					}

					contextMenuStrip.Items.Add(manageRelationsMenuItem);
				}
			}

			private TableGroup TableGroup
			{
				get
				{
					return tableGroup;
				}
			}

			public void Show(Point screenLocation)
			{
				contextMenuStrip.Show(screenLocation);
			}

			/// <summary>
			/// Asks the data manager for relations that involve the group's table and returns an
			/// empty list when the group has no table.
			/// </summary>
			private IList<DataRelation> FindRelations()
			{
				DataTable dataTable = TableGroup.DataTableReference;
				if (dataTable == null)
				{
					return new List<DataRelation>();
				}

				return dataTable.Context.GetAncestor<DataManager>().Relations.FindRelations(dataTable, true);
			}

			private bool IsManageDataTablesAvailable()
			{
				// Needs both a data table and the manage data tables license.
				return TableGroup.DataTableReference != null && TableGroup.Context.GetService<LicenseManager>().IsEnabled(LicensedFeatures.ManageDataTables);
			}

			/// <summary>
			/// Opens the add relations dialog for the group's table and creates the chosen pairs
			/// only on OK.
			/// </summary>
			private void ManageRelationsToolStripMenuItemClick(object sender, EventArgs e)
			{
				DataTable dataTable = TableGroup.DataTableReference;
				if (dataTable == null)
				{
					return;
				}

				DataManager dataManager = TableGroup.Context.GetService<DataManager>();

				using (AddRelationsDialog dialog = new AddRelationsDialog(dataManager, dataTable))
				{
					if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
					{
						RelationsPairUtilities.CreateRelations(dataManager, dialog.RelationPairs);
					}
				}
			}

			/// <summary>
			/// Resolves the filtering and both tables again at click time, looking up the related
			/// table by the stored name, and exits quietly if any piece is missing before setting
			/// the propagation.
			/// </summary>
			private void RelatedRowsMenuItemClick(object sender, EventArgs e)
			{
				ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
				if (menuItem == null)
				{
					return;
				}

				RelatedRows relatedRows = menuItem.Tag as RelatedRows;
				if (relatedRows == null)
				{
					return;
				}

				DataFilteringSelection selection = TableGroup.Container.FilteringSchemeReference.FilteringSelectionReference;

				DataTable localTableReference = TableGroup.DataTableReference;
				if (localTableReference == null)
				{
					return;
				}

				DataTable relatedTableReference;
				if (!TableGroup.Context.GetService<DataManager>().Tables.TryGetValue(relatedRows.Table, out relatedTableReference))
				{
					return;
				}

				selection.SetRelationPropagationBehavior(localTableReference, relatedTableReference, relatedRows.Propagation);
			}
		}

		/// <summary>
		/// Menu for a table group header: reset this table's filters or all filters, hide the
		/// table, sort its members, and organize filters or open properties for the filtering
		/// scheme.
		/// </summary>
		private class TableGroupHeaderContextMenu
		{
			private readonly ContextMenuStrip contextMenuStrip;
			private readonly TableGroup tableGroup;

			public TableGroupHeaderContextMenu(TableGroup tableGroup)
			{
				this.tableGroup = tableGroup;

				contextMenuStrip = new ContextMenuStrip();
				contextMenuStrip.DisposeOnClose();

				ToolStripMenuItem resetFilterForDataTableToolStripMenuItem = new ToolStripMenuItem();
				resetFilterForDataTableToolStripMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_ResetFiltersForDataTable;
				resetFilterForDataTableToolStripMenuItem.Click += delegate
				{
					AnalysisApplication.LogAction(AnalysisAction.ResetFilter, true, null, null, "FilterPanel");
					TableGroup.FilterCollectionReference.ResetAllFilters();
				};
				// Enablement is computed once when the menu is built, from whether this table's
				// filtered rows are full.
				resetFilterForDataTableToolStripMenuItem.Enabled = IsResetTableFiltersEnabled();

				ToolStripMenuItem resetAllFilterForDataTableToolStripMenuItem = new ToolStripMenuItem();
				resetAllFilterForDataTableToolStripMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_ResetAllFilters;
				resetAllFilterForDataTableToolStripMenuItem.Click += delegate
				{
					AnalysisApplication.LogAction(AnalysisAction.ResetFilter, true, null, null, "FilterPanel");
					// Resets every filter in the panel's current scheme and logs the action like
					// the table-only reset.
					TableGroup.Panel.FilteringSchemeReference.ResetAllFilters();
				};
				resetAllFilterForDataTableToolStripMenuItem.Enabled = IsResetAllFiltersEnabled();
				ToolStripSeparator toolStripSeparator4 = new ToolStripSeparator();
				ToolStripMenuItem hideDataTableToolStripMenuItem = new ToolStripMenuItem();
				hideDataTableToolStripMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_HideDataTable;
				hideDataTableToolStripMenuItem.Click += delegate { TableGroup.Visible = false; };
				ToolStripMenuItem sortFiltersAndGroupsToolStripMenuItem = new ToolStripMenuItem();
				sortFiltersAndGroupsToolStripMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_SortFiltersAndGroups;
				ToolStripMenuItem sortAscmi = new ToolStripMenuItem();
				sortAscmi.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_Ascending;
				sortAscmi.Click += delegate { TableGroup.SortMembersAscending(); };
				ToolStripMenuItem sortDscmi = new ToolStripMenuItem();
				sortDscmi.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_Descending;
				sortDscmi.Click += delegate { TableGroup.SortMembersDescending(); };
				ToolStripSeparator toolStripSeparator6 = new ToolStripSeparator();
				ToolStripMenuItem organizeMenuItem = new ToolStripMenuItem();
				organizeMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_OrganizeFilters;
				organizeMenuItem.Click += (sender, e) => FilterPanelControl.ShowOrganize(TableGroup.Context.GetAncestor<FilterPanel>());
				ToolStripMenuItem applyOrganizationMenuItem = new ToolStripMenuItem();
				applyOrganizationMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_ApplyFilterOrganization;
				applyOrganizationMenuItem.Click += (sender, e) => FilterPanelControl.ShowApplyOrganization(FilterPanel);

				Document document = TableGroup.Context.GetAncestor<Document>();
				if (document == null)
				{
					applyOrganizationMenuItem.Enabled = false;
				}
				else
				{
					// Like the sub group menu, applying an organization is enabled only when the
					// document has more than one page.
					applyOrganizationMenuItem.Enabled = document.PageManager.Pages.Count > 1;
				}

				ToolStripMenuItem propertiesMenuItem = new ToolStripMenuItem();
				propertiesMenuItem.Text = Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableGroupMenu_FilteringSchemeProperties;
				propertiesMenuItem.Click += (sender, e) => FilterPanelControl.ShowProperties(FilterPanel, null);

				contextMenuStrip.Items.AddRange(new ToolStripItem[] {
					resetFilterForDataTableToolStripMenuItem,
					resetAllFilterForDataTableToolStripMenuItem,
					toolStripSeparator4,
					hideDataTableToolStripMenuItem,
					sortFiltersAndGroupsToolStripMenuItem,
					toolStripSeparator6,
					organizeMenuItem,
					applyOrganizationMenuItem,
					propertiesMenuItem
				});

				sortFiltersAndGroupsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
					sortAscmi,
					sortDscmi
				});

				// Without the advanced license four of the nine entries stay visible: both resets,
				// the first separator and the sort submenu.
				if (!IsAdvancedPropertiesAvailable(TableGroup))
				{
					hideDataTableToolStripMenuItem.Visible = false;
					toolStripSeparator6.Visible = false;
					propertiesMenuItem.Visible = false;
					organizeMenuItem.Visible = false;
					applyOrganizationMenuItem.Visible = false;
				}
			}

			private FilterPanel FilterPanel
			{
				get
				{
					return tableGroup.Context.GetAncestor<FilterPanel>();
				}
			}

			private TableGroup TableGroup
			{
				get
				{
					return tableGroup;
				}
			}

			public void Show(Point screenLocation)
			{
				contextMenuStrip.Show(screenLocation);
			}

			private bool IsResetAllFiltersEnabled()
			{
				// Enabled when at least one entry of the container's scheme has filtered rows that
				// are not full.
				return TableGroup.Container.FilteringSchemeReference.Any(tfs => !tfs.FilteredRows.IsFull);
			}

			private bool IsResetTableFiltersEnabled()
			{
				return !TableGroup.FilterCollectionReference.FilteredRows.IsFull;
			}
		}

		#endregion Nested Types
	}
}
