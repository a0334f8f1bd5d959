/*
 * Turns messages published by the data panel's web view into native WinForms behaviour:
 * right-clicks become a context menu, and data type change requests open a dialog inside an
 * aggregated transaction. HandleTopicPublished routes by topic subject. HandleRightClick reuses
 * one ContextMenuStrip field, clears it, fills it for the search box, the column or cube list, or
 * the data table drop-down, then shows it only if something was added. Helper methods fill the
 * sort, category and geocoding submenus, and click handlers are lambdas that capture the panel,
 * columns and message values as they were when the menu was built. The controller owns the context
 * menu and disposes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Insights;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Formats;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Forms.Data.DataProperties;
using Elteno.Dxp.Forms.Menu;
using Elteno.Dxp.Forms.Data.DataTableProperties;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.WebView;
using static Elteno.Dxp.Cef.Client;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using static Elteno.Dxp.Web.Actions.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;
using Elteno.Dxp.Web.Forms.Data;
using Elteno.Dxp.Web.Properties;

using WebControlResources = Elteno.Dxp.Web.WebControlResources;

namespace Elteno.Dxp.Forms.Data
{
	using Elteno.Dxp.Web.Controls;

	/// <summary>
	/// WebView controller for the DataPanelWebView. Note Framework internal usage only. 
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataPanelWebViewController : WebViewController
	{
		/// <summary>
		/// The only logging here is a debug line at the start of each right-click.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(DataPanelWebViewController));

		/// <summary>
		/// Created on the first right-click and then reused. Its items are cleared before each
		/// fill, and it is disposed with the controller.
		/// </summary>
		private ContextMenuStrip contextMenu;
		/// <summary>
		/// Resolved once in the constructor. The right-click handler consults it to decide whether
		/// to add the recommendations submenu.
		/// </summary>
		private readonly InsightService insightService;

		public DataPanelWebViewController(DataPanelWebView view)
			: base(view)
		{
			// The service is looked up through the view's model, so it must be available when the
			// controller is built, not only when a menu opens.
			this.insightService = view.Model.RequireService<InsightService>();
		}

		/// <summary>
		/// Hides the base Model with the typed DataPanel, read through the view.
		/// </summary>
		public new DataPanel Model
		{
			get { return this.View.Model; }
		}

		/// <summary>
		/// The cast holds because the constructor accepts only a DataPanelWebView and passes it to
		/// the base.
		/// </summary>
		public new DataPanelWebView View
		{
			get { return (DataPanelWebView)base.View; }
		}

		protected override void Dispose(bool disposing)
		{
			// Managed cleanup runs only on explicit disposal. Nulling the field means a later
			// right-click would build a new strip instead of using the disposed one.
			if (disposing)
			{
				if (this.contextMenu != null)
				{
					this.contextMenu.Dispose();
					this.contextMenu = null;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Returns true for the two subjects handled here so the base class does not process them
		/// again. Every other subject goes to the base implementation.
		/// </summary>
		protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
		{
			var dataPanel = Model;
			switch (topic.Subject)
			{
				case "elteno.rightclick":
					HandleRightClick(dataPanel, message);
					return true;
				case "elteno.dataoverview.changedatatypesettings":
					HandleChangeDataTypeSettings(dataPanel.DataOverview, message);
					return true;
			}

			return base.HandleTopicPublished(topic, message);
		}

		protected override string GetHelpTopicId()
		{
			return "209000";
		}

		/// <summary>
		/// Each sort option comes from the view as a bundle with text, checked and commandId. The
		/// commandId is kept in Tag and passed back to TriggerSort together with the viewId from
		/// the right-click message.
		/// </summary>
		private void AddSortMenuItems(DataPanel dataPanel, ToolStripItemCollection sortMenuRoot, string viewId)
		{
			foreach (JsonBundle menuItem in DataPanelWebView.GetSortMenuItems(dataPanel))
			{
				ToolStripMenuItem menu = new ToolStripMenuItem(menuItem.GetString("text", null))
				{
					Checked = menuItem.GetBool("checked", false),
					Tag = menuItem.GetString("commandId", null)
				};
				// Each loop pass declares a new menu variable, so each handler reads the Tag of
				// its own item.
				menu.Click += (sender, args) => View.TriggerSort(dataPanel, (string)menu.Tag, viewId);
				sortMenuRoot.Add(menu);
			}
		}

		/// <summary>
		/// A category is offered only if every selected column accepts it. A candidate is checked
		/// only when exactly one column is selected, its category was set by the user, and it
		/// equals the candidate. For example, with two columns selected nothing is checked, even if
		/// both have the same category.
		/// </summary>
		private void AddCategoryMenuItems(ToolStripItemCollection categoryMenuRoot, IList<DataColumn> dataColumns)
		{
			foreach (var categoryCandidate in ColumnCategories.GetCategories())
			{
				if (dataColumns.All(dc => dc.IsValidCategoryForColumn(categoryCandidate)))
				{
					var categoryName = ColumnCategories.GetDisplayNameForCategory(categoryCandidate) ?? categoryCandidate.ToString();
					var selected = dataColumns.Count == 1 && dataColumns[0].IsUserSetCategory() && ColumnCategories.GetCategory(dataColumns[0]) == categoryCandidate;
					// The bundle's commandId, taken from the candidate's name and stored in Tag,
					// is the value SetCategory receives on click.
					var menuItem = DataPanelWebView.GetSortMenuItem(categoryCandidate.ToString(), categoryName, true, selected, null);
					var menu = new ToolStripMenuItem(menuItem.GetString("text", null))
					{
						Checked = menuItem.GetBool("checked", false),
						Tag = menuItem.GetString("commandId", null),
						Enabled = menuItem.GetBool("enabled", false)
					};
					var tipText = ColumnCategories.GetDescriptionForCategory(categoryCandidate);
					if (!string.IsNullOrWhiteSpace(tipText))
					{
						menu.ToolTipText = tipText;
					}
					// All selected columns change inside one transaction, so a multi-column change
					// is applied as one unit.
					menu.Click += (sender, args) => Model.Transactions.ExecuteTransaction(() => { foreach (var dataColumn in dataColumns) DataPanelWebView.SetCategory(dataColumn, (string)menu.Tag); });
					categoryMenuRoot.Add(menu);
				}
			}

			// The separator always splits the category list from the reset entry below it.
			MenuHelper.AddSeparator(categoryMenuRoot);

			// The reset entry passes the Automatic category's name to SetCategory. It gets
			// anyUserDefinedValues in the position where the candidates get a constant true, so
			// its state depends on whether any selected column has a user-set category.
			var anyUserDefinedValues = dataColumns.Any(dc => dc.IsUserSetCategory());
			var resetItem = DataPanelWebView.GetSortMenuItem(ColumnCategory.Automatic.ToString(), Forms.Properties.Resources.DataPanelWebViewController_AddCategoryMenuItemsReset, anyUserDefinedValues, false, null);
			var menuReset = new ToolStripMenuItem(resetItem.GetString("text", null))
			{
				Checked = resetItem.GetBool("checked", false),
				Tag = resetItem.GetString("commandId", null),
				Enabled = resetItem.GetBool("enabled", false)
			};
			menuReset.Click += (sender, args) => Model.Transactions.ExecuteTransaction(() => { foreach (var dataColumn in dataColumns) DataPanelWebView.SetCategory(dataColumn, (string)menuReset.Tag); });
			categoryMenuRoot.Add(menuReset);
		}

		/// <summary>
		/// Reads the column's MapChart.ColumnTypeId property to tell whether the column is
		/// longitude, latitude or geometry. Geometry also requires ContentType to be
		/// application/x-wkb. Returns whether the column carries geocoding, which the caller uses
		/// to show the map icon.
		/// </summary>
		private bool AddGeocodingMenuItems(ToolStripItemCollection geocodingMenuRoot, DataColumn dataColumn)
		{
			bool longitude = false;
			if (dataColumn.Properties.HasPropertyValue("MapChart.ColumnTypeId"))
			{
				var columnTypeId = (string)dataColumn.Properties.GetProperty("MapChart.ColumnTypeId");
				longitude = string.Equals(MapDataSourceColumn.XCenter.Name, columnTypeId, StringComparison.OrdinalIgnoreCase);
			}

			bool latitude = false;
			if (dataColumn.Properties.HasPropertyValue("MapChart.ColumnTypeId"))
			{
				var columnTypeId = (string)dataColumn.Properties.GetProperty("MapChart.ColumnTypeId");
				latitude = string.Equals(MapDataSourceColumn.YCenter.Name, columnTypeId, StringComparison.OrdinalIgnoreCase);
			}

			bool geometry = false;
			if (dataColumn.Properties.HasPropertyValue("MapChart.ColumnTypeId"))
			{
				var columnTypeId = (string)dataColumn.Properties.GetProperty("MapChart.ColumnTypeId");
				geometry = string.Equals(MapDataSourceColumn.Geometry.Name, columnTypeId, StringComparison.OrdinalIgnoreCase)
					   && string.Equals("application/x-wkb", (string)dataColumn.Properties.GetProperty("ContentType"), StringComparison.OrdinalIgnoreCase);
			}

			// Every click handler below acts on this one settings object for the column.
			var columnGeocoding = new ColumnGeocodingSettings(dataColumn);

			InternalLibraryManager libraryManager = this.Model.Context.GetService<InternalLibraryManager>();

			ToolStripMenuItem noneMenu = new ToolStripMenuItem(Elteno.Dxp.Application.Properties.Resources.DataPanel_ContextMenu_Geocoding_None);
			// None is enabled when there is something to clear: latitude, longitude, or any of the
			// hierarchy name, type or representation.
			noneMenu.Enabled = (latitude || longitude || columnGeocoding.HasHierarchyName || columnGeocoding.HasType || columnGeocoding.HasRepresentation);
			noneMenu.Click += (a, b) => columnGeocoding.ClearAll();
			geocodingMenuRoot.Add(noneMenu);

			ToolStripMenuItem longitudeMenu = new ToolStripMenuItem(Elteno.Dxp.Application.Properties.Resources.DataPanel_ContextMenu_Geocoding_Longitude);
			longitudeMenu.Checked = longitude;
			longitudeMenu.Click += (a, b) => columnGeocoding.ToggleLongitude(false);
			geocodingMenuRoot.Add(longitudeMenu);

			ToolStripMenuItem latitudeMenu = new ToolStripMenuItem(Elteno.Dxp.Application.Properties.Resources.DataPanel_ContextMenu_Geocoding_Latitude);
			latitudeMenu.Checked = latitude;
			latitudeMenu.Click += (a, b) => columnGeocoding.ToggleLatitude(false);
			geocodingMenuRoot.Add(latitudeMenu);

			// When offline, the geometry and hierarchy entries are left out and a disabled message
			// is shown instead. The return value is computed the same way in both paths.
			if (!libraryManager.IsOnline())
			{
				geocodingMenuRoot.Add(new ToolStripSeparator());
				ToolStripMenuItem offlineMessage = new ToolStripMenuItem(Elteno.Dxp.Application.Properties.Resources.DataPanel_ContextMenu_Geocoding_OfflineMessage);
				offlineMessage.Enabled = false;
				geocodingMenuRoot.Add(offlineMessage);

				// Hierarchy geocoding counts only when name, type and representation are all set.
				// For example, a name and type without a representation gives false unless a
				// coordinate or geometry flag is set.
				return (geometry || latitude || longitude || (columnGeocoding.HasHierarchyName && columnGeocoding.HasType && columnGeocoding.HasRepresentation));
			}

			ToolStripMenuItem geometryMenu = new ToolStripMenuItem(Elteno.Dxp.Application.Properties.Resources.DataPanel_ContextMenu_GeocodingGeometry);
			geometryMenu.Checked = geometry;
			geometryMenu.Click += (a, b) => columnGeocoding.ToggleGeometry(false);
			geocodingMenuRoot.Add(geometryMenu);

			geocodingMenuRoot.Add(new ToolStripSeparator());

			var geocodingLibraryEntryCacheService = this.Model.Context.GetService<GeocodingLibraryEntryCacheService>();

			// The hierarchy entries are added by a shared helper that uses Host as the owner
			// window and the cache service from the context.
			GeocodingHierarchyMenu.AddGeocodingHierarchyMenuItems(geocodingMenuRoot, columnGeocoding, Host, geocodingLibraryEntryCacheService, null);

			return (geometry || latitude || longitude || (columnGeocoding.HasHierarchyName && columnGeocoding.HasType && columnGeocoding.HasRepresentation));
		}

		private void HandleRightClick(DataPanel dataPanel, JsonBundle objArgs)
		{
			Log.Debug("Handle right click");
			// The coordinates come from the web view message and are converted to screen
			// coordinates through Host only when the menu is shown.
			var point = new Point(objArgs.GetInt("x", 0), objArgs.GetInt("y", 0));

			if (this.contextMenu == null)
			{
				this.contextMenu = new ContextMenuStrip();
			}

			// Clearing stops items from earlier right-clicks from piling up in the reused strip.
			this.contextMenu.Items.Clear();

			if (View.IsFromSearchTextBox(objArgs))
			{
				// Clear is offered only when there is a search pattern to remove.
				bool clearEnabled = (dataPanel.SearchPattern.Length > 0);
				var clearMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Clear);
				clearMenu.Enabled = clearEnabled;
				clearMenu.Click += (a, b) => { dataPanel.SearchPattern = string.Empty; };
				contextMenu.Items.Add(clearMenu);

				contextMenu.Items.Add(new ToolStripSeparator());

				// low and high bound the selection in the search text. For example, with text
				// "sales", low 1 and high 3: selectedText is "al", Cut copies "al" and sets the
				// pattern to "ses", and pasting "X" gives "sXes".
				string text = objArgs.GetString("text", null);
				int startIndex = objArgs.GetInt("low", 0);
				int endIndex = objArgs.GetInt("high", 0);
				string selectedText = text.Substring(startIndex, endIndex - startIndex);

				var cutMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Cut);
				// Cut and Copy need a non-empty selection. The handlers use the selection captured
				// here, not the one present at click time.
				cutMenu.Enabled = endIndex > startIndex;
				cutMenu.Image = Forms.Properties.Resources.Cut;
				cutMenu.ShortcutKeys = Keys.Control | Keys.X;
				cutMenu.Click += (a, b) =>
				{
					ClipboardHelper.TrySetText(selectedText, copy: true);
					dataPanel.SearchPattern = text.Remove(startIndex, endIndex - startIndex);
				};
				contextMenu.Items.Add(cutMenu);

				var copyMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Copy);
				copyMenu.Enabled = endIndex > startIndex;
				copyMenu.Image = Forms.Properties.Resources.Copy;
				copyMenu.ShortcutKeys = Keys.Control | Keys.C;
				copyMenu.Click += (sender, args) => ClipboardHelper.TrySetText(selectedText, copy: true);
				contextMenu.Items.Add(copyMenu);

				var pasteMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Paste);
				pasteMenu.Image = Forms.Properties.Resources.Paste;
				pasteMenu.ShortcutKeys = Keys.Control | Keys.V;
				pasteMenu.Click += (sender, args) =>
				{
					// Paste replaces the selection with the clipboard text at startIndex. With an
					// empty selection it inserts at that position. Nothing changes if the
					// clipboard holds no text.
					if (ClipboardHelper.ContainsText() && ClipboardHelper.TryGetDataObject(out var dataObject))
					{
						string value = text.Remove(startIndex, endIndex - startIndex);
						var pastedText = (string)dataObject.GetData(typeof(string));
						dataPanel.SearchPattern = value.Insert(startIndex, pastedText);
					}
				};
				contextMenu.Items.Add(pasteMenu);
			}
			else if (View.IsFromColumnList(objArgs) || View.IsFromCubeListBox(objArgs))
			{
				// When the view refuses the right-click, the method returns early and no menu is
				// shown.
				if (!View.AllowRightClick(dataPanel, objArgs))
				{
					return;
				}

				// Columns are resolved only for ListItem targets. For any other type, firstColumn
				// stays null, nothing is added in this branch, and the menu is not shown.
				var isColumnListItem = string.Equals(objArgs.GetString("type", null), "ListItem");
				var dataColumns = isColumnListItem ? View.GetDataColumns(objArgs.GetInt("generation", 0), dataPanel, objArgs) : null;
				var firstColumn = dataColumns?.FirstOrDefault();

				if (firstColumn != null)
				{
					if (Elteno.Dxp.Internal.FeatureToggles.InformationFlowDebugging)
					{
						var showInformationFlow = new ToolStripMenuItem("Show information flow");
						showInformationFlow.Enabled = true;
						contextMenu.Items.Add(showInformationFlow);
						showInformationFlow.Click += (a, b) => this.View.ShowInformationFlow(firstColumn.ImplementationColumn.ColumnOrigin);
					}

					var renameMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Rename);
					renameMenu.Click += (a, b) =>
					{
						using (RenameDataColumnDialog dlg = new RenameDataColumnDialog(firstColumn))
						{
							dlg.ShowDialog(this.Host);
						}
					};
					// Rename, like Properties further down, works on a single column, so it is
					// disabled when several columns are selected.
					bool isSingleColumn = dataColumns.Count == 1;
					renameMenu.Enabled = isSingleColumn;
					contextMenu.Items.Add(renameMenu);

					var deleteMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Delete);
					deleteMenu.Click += (a, b) => View.DeleteColumns(objArgs);
					// Delete is enabled when at least one selected column is deletable.
					bool allColumnsDeletable = dataColumns.Any(c => c.IsDeletable);
					deleteMenu.Enabled = allColumnsDeletable;
					contextMenu.Items.Add(deleteMenu);
					
					if (insightService.CanContainContextualInsights())
					{
						const string validInsightPredictor = "ValidInsightPredictor";

						// The Default label shows what the default resolves to, judged from the
						// first column only.
						var validInsightPredictorValue = InsightService.DefaultValidInsightPredictorValue(firstColumn)
							? Forms.Properties.Resources.DataPanel_ContextMenu_Include_In_Recommendations_Yes
							: Forms.Properties.Resources.DataPanel_ContextMenu_Include_In_Recommendations_No;

						// With a single column the array holds just firstColumn, so the handlers
						// and the check-state test work on one list either way.
						var selectedColumns = isSingleColumn ? new[] { firstColumn } : dataColumns;

						var defaultItem = new ToolStripMenuItem(isSingleColumn
							? Localization.FormatInvariant(Forms.Properties.Resources.DataPanel_ContextMenu_Include_In_Recommendations_Default, validInsightPredictorValue)
							: Forms.Properties.Resources.DataPanel_ContextMenu_Include_In_Recommendations_Default_Multi, null, (sender, args) => SetInsightPredictor(null, "default"));
						var includeItem = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Include_In_Recommendations_Yes, null, (sender, args) => SetInsightPredictor(true, "yes"));
						var excludeItem = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Include_In_Recommendations_No, null, (sender, args) => SetInsightPredictor(false, "no"));

						// null clears the column's ValidInsightPredictor setting back to default,
						// and true or false forces it. Each change is logged with the affected
						// column names.
						void SetInsightPredictor(bool? property, string logMsg)
						{
							selectedColumns.ForEach(column => column.Properties.SetProperty(validInsightPredictor, property));
							AnalysisApplication.LogAction(AnalysisAction.CreateVisualizationRecommendations, true, string.Join(", ", selectedColumns.Select(c => c.Name).ToList()), logMsg, null);
						}

						// && binds tighter than ||, so a column matches when both it and the first
						// column have the property with equal values, or when neither has it. For
						// example, A = true and B = true checks Include, while A = true and B
						// unset checks nothing.
						var firstPropertyFound = firstColumn.Properties.TryGetProperty<bool>(validInsightPredictor, out var firstProperty);
						var allColumnsChecked = selectedColumns.All(c =>
						{
							var propertyFound = c.Properties.TryGetProperty<bool>(validInsightPredictor, out var property);
							return firstPropertyFound && propertyFound && property == firstProperty || (!firstPropertyFound && !propertyFound);
						});

						if (allColumnsChecked && !firstPropertyFound)
						{
							defaultItem.CheckState = CheckState.Checked;
						}
						else if (allColumnsChecked && firstProperty)
						{
							includeItem.CheckState = CheckState.Checked;
						}
						else if (allColumnsChecked)
						{
							excludeItem.CheckState = CheckState.Checked;
						}

						var validForInsightsMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Include_In_Recommendations, null, defaultItem, includeItem, excludeItem);
						contextMenu.Items.Add(validForInsightsMenu);
					}

					contextMenu.Items.Add(new ToolStripSeparator());

					var createFilterMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_CreateFilter);
					// Create filter is enabled when at least one selected column can take a
					// filter.
					var canCreateResult = FilterCollection.CanCreateFilterForColumns(dataColumns);
					createFilterMenu.Enabled = canCreateResult.ValidColumnCount > 0;
					// The document's active page is looked up at click time. If there is no active
					// page, the click does nothing.
					createFilterMenu.Click += (a, b) => Model.Context.GetAncestor<Document>().ActivePageReference?.FilterPanel.CreateFiltersWithProgress(dataColumns);
					contextMenu.Items.Add(createFilterMenu);

					var didAddSeparator = false;
					// The category submenu is skipped for external cube tables or columns. The
					// flag makes sure exactly one separator is added before Geocoding either way.
					if (!DataPanelWebView.IsExternalCube(dataPanel.SelectedTable)
						&& !DataPanelWebView.ContainsExternalCubeColumns(dataColumns))
					{
						contextMenu.Items.Add(new ToolStripSeparator());
						didAddSeparator = true;

						var categoryMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Category);
						contextMenu.Items.Add(categoryMenu);
						AddCategoryMenuItems(categoryMenu.DropDownItems, dataColumns);
					}

					if (!didAddSeparator)
					{
						contextMenu.Items.Add(new ToolStripSeparator());
					}

					var geocodingMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Geocoding);
					contextMenu.Items.Add(geocodingMenu);
					// Geocoding works only on a single column. The map icon shows when
					// AddGeocodingMenuItems reports that the column already has geocoding.
					if (dataColumns.Count == 1)
					{
						if (AddGeocodingMenuItems(geocodingMenu.DropDownItems, dataColumns[0]))
						{
							geocodingMenu.Image = Forms.Properties.Resources.MapChart;
						}
					}
					else
					{
						geocodingMenu.Enabled = false;
					}

					// Unpivot is offered only when the MergeData feature is licensed.
					if (Model.Context.GetService<LicenseManager>().IsEnabled(Dxp.Framework.Licenses.LicensedFeatures.MergeData))
					{
						var unpivotMenu = new ToolStripMenuItem(WebControlResources.Unpivot_MenuItem);
						unpivotMenu.Enabled = DataPanelWebView.IsUnpivotEnabled(dataColumns);
						unpivotMenu.Click += (a, b) => View.UnpivotColumns(dataColumns);
						contextMenu.Items.Add(unpivotMenu);
					}
				}

				// This separator comes before the column properties item, and it is added only if
				// earlier items exist.
				if (contextMenu.Items.Count > 0)
				{
					contextMenu.Items.Add(new ToolStripSeparator());
				}

				if (firstColumn != null)
				{
					var editPropertiesMenu = new ToolStripMenuItem(UIPath.Data.ColumnProperties.NameWithPossibleAccessKeys);
					editPropertiesMenu.Click += (a, b) => ShowColumnPropertiesDialog(firstColumn);
					editPropertiesMenu.Enabled = dataColumns.Count == 1;
					contextMenu.Items.Add(editPropertiesMenu);
				}
			}
			else if (View.IsFromDataTableDropDown(objArgs))
			{
				// Uses the panel's selected table rather than anything in the message. The rename,
				// sort and default-table items need a selected table, but Properties is always
				// added.
				var dataTable = this.Model.SelectedTable;
				if (dataTable != null)
				{
					var renameMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_Rename);
					renameMenu.Click += (a, b) =>
					{
						using (RenameDataTableDialog dlg = new RenameDataTableDialog(dataTable, this.Model.DataManager))
						{
							dlg.ShowDialog(this.Host);
						}
					};
					contextMenu.Items.Add(renameMenu);
					contextMenu.Items.Add(new ToolStripSeparator());

					var sortMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_SortOrder);
					this.AddSortMenuItems(dataPanel, sortMenu.DropDownItems, objArgs.GetString("viewId", null));
					contextMenu.Items.Add(sortMenu);

					var defaultMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_SetDefaultTable);
					defaultMenu.Click += (a, b) => this.Model.DataManager.Tables.DefaultTableReference = dataTable;
					// Set as default is disabled when the selected table is already the default.
					defaultMenu.Enabled = dataTable != this.Model.DataManager.Tables.DefaultTableReference;
					contextMenu.Items.Add(defaultMenu);
				}

				var propertiesMenu = new ToolStripMenuItem(Forms.Properties.Resources.DataPanel_ContextMenu_TableProperties);
				propertiesMenu.Click += (a, b) =>
				{
					// When no table is selected, the properties dialog opens for the default
					// table.
					DataTable table = dataTable ?? this.Model.DataManager.Tables.DefaultTableReference;
					using (DataTablePropertiesDialog dlg = new DataTablePropertiesDialog(this.Model.DataManager, table, true))
					{
						dlg.ShowDialog(this.Host);
					}
				};

				contextMenu.Items.Add(propertiesMenu);
			}

			// Showing only when items exist avoids an empty popup, as happens when no column was
			// resolved.
			if (contextMenu.Items.Count > 0)
			{
				contextMenu.Show(this.Host.PointToScreen(point));
			}
		}

		/// <summary>
		/// The table and data manager are found through the column's context ancestors, not through
		/// the panel.
		/// </summary>
		private void ShowColumnPropertiesDialog(DataColumn column)
		{
			var dataTable = column.Context.GetAncestor<DataTable>();
			using (DataPropertiesDialog dlg = new DataPropertiesDialog(column.Context.GetAncestor<DataManager>(), dataTable, column))
			{
				dlg.ShowDialog(this.Host);
			}
		}

		/// <summary>
		/// TryGetColumn returns whether the message names a column of the data manager. If it does
		/// not, nothing is opened.
		/// </summary>
		private void HandleChangeDataTypeSettings(Elteno.Dxp.Application.DataOverview dataOverview, JsonBundle args)
		{
			var columnId = Web.Forms.Data.DataOverviewUtils.TryGetColumn(
				dataOverview.Context.GetService<DataManager>(),
				args, out var column);

			if (!columnId)
			{
				return;
			}

			// Changes made in the dialog are gathered in one aggregated transaction, which is
			// committed only when the dialog returns OK. Otherwise it is disposed without Commit.
			// The dialog is disposed before the transaction.
			using (var t = column.BeginAggregatedTransaction("Change data type"))
			using (var dialog = new ChangeDataTypeSettingsDialog(column))
			{
				if (dialog.ShowDialog(Host) == DialogResult.OK)
				{
					t.Commit();
				}
			}
		}
	}
}
