/*
 * Drives the menus, property dialogs and per-column settings dialogs for a graphical table shown
 * in a web view. A right-click passes through HandleRightClick, which stores the clicked cell in
 * lastRightClickCell. The menu builders and ColumnContextMenuClick read that field later to pick
 * the column, so the cell must be stored before they run. Per-column settings open in nested
 * property dialogs held in nestedPropertyDialogContainer: GetPropertyDialog reuses the dialog for
 * a column or creates and registers a new one, a trigger on the column collection disposes dialogs
 * whose column is no longer attached, and Dispose releases the container. The static
 * PopulatePropertyDialog builds the table's own pages, and InitPropertyDialog adds them after the
 * base pages.
 */
namespace Elteno.Dxp.Forms.WebView
{
	using ActionsPropertyPage = global::Elteno.Dxp.Forms.Visuals.Actions.ActionsPropertyPage;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Miniatures;
	using Elteno.Dxp.Application.WebView.Plots;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Forms.Components;
	using Elteno.Dxp.Forms.Properties;
	using Elteno.Dxp.Forms.Visuals;
	using Elteno.Dxp.Forms.Visuals.Actions;
	using Elteno.Dxp.Forms.Visuals.Plots;
	using Elteno.Dxp.Forms.Visuals.Plots.Miniatures;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Json;

	/// <summary>
	/// A view controller for Graphical Tables in the WebPlayer.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class GraphicalTableWebViewController :
		TabularPlotWebViewController<GraphicalTableWebView, GraphicalTable>
	{
		/// <summary>
		/// Cell from the most recent right-click. It stays null until the first right-click, and
		/// its column index is checked against Model.Columns.Count before the menu builders use it.
		/// </summary>
		private TableCell lastRightClickCell;
		/// <summary>
		/// Holds the nested per-column property dialogs, which GetPropertyDialog finds by their
		/// model. Disposing the container in Dispose also disposes the dialogs it holds.
		/// </summary>
		private readonly IContainer nestedPropertyDialogContainer = new Container();

		/// <summary>
		/// Creates a new instance of the Graphical Table Web View Controller.
		/// </summary>
		public GraphicalTableWebViewController(GraphicalTableWebView view) : base(view)
		{
			// Calls RemoveStalePropertyDialogs whenever the Items property of the column
			// collection changes, so removing a column also drops its settings dialog.
			EventManager.AddEventHandler(RemoveStalePropertyDialogs,
				Trigger.CreatePropertyTrigger(Model.Columns, GraphicalTableColumnCollection.PropertyNames.Items));
		}

		/// <summary>
		/// Populates the property dialog with the property pages specific to a Graphical Table.
		/// </summary>
		public static void PopulatePropertyDialog(PropertyDialog dialog, GraphicalTable plot)
		{
			// Each page is passed as a delegate rather than as an instance, so the dialog decides
			// when to build it. Each closure captures the plot.
			dialog.AddPage(Resources.GeneralPropertyDialogTitle, delegate
			{
				return new GeneralPropertyPage(plot, "115002");
			});
			dialog.AddPage(Resources.DataPropertyDialogTitle, delegate
			{
				return new DataPropertyPage(plot, "115024");
			});
			dialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, delegate
			{
				return new GraphicalTableAppearancePropertyPage(plot, "115003");
			});
			dialog.AddPage(Resources.FontsDialogTitle, delegate
			{
				// The font page edits six font properties spread over three owners: the table
				// itself, its legend and its data.
				return new FontPropertyPage(
				new[]
				{
					new FontSettings(
						Resources.GraphicalTableTextsFontSettingsName,
						plot,
						GraphicalTable.PropertyNames.TableFont),

					new FontSettings(
						Resources.GraphicalTableHeadersFontSettingsName,
						plot,
						GraphicalTable.PropertyNames.TableHeaderFont),

					new FontSettings(
						Resources.GraphicalTableSectionHeadersFontSettingsName,
						plot,
						GraphicalTable.PropertyNames.TableSectionHeaderFont),

					new FontSettings(
						Resources.LegendLabelsFontSettingsName,
						plot.Legend,
						Elteno.Dxp.Application.Visuals.Legend.PropertyNames.Font),

					new FontSettings(
						Resources.DescriptionFontSettingsName,
						plot,
						Visualization.PropertyNames.DescriptionFont),

					new FontSettings(
						Resources.LimitingMarkingsEmptyMessageFontSettingsName,
						plot.Data,
						VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)
				},
				"115026",
				plot);
			});
			dialog.AddPage(Resources.AxesPropertyDialogTitle, delegate
			{
				return new GraphicalTableAxesPropertyPage(plot, "115008");
			});
			dialog.AddPage(Resources.ActionsPropertyDialogTitle, delegate
			{
				return new ActionsPropertyPage(plot, "115035");
			});
			dialog.AddPage(Resources.LegendPropertyPageTitle, delegate
			{
				return new LegendPropertyPage(plot.Legend, "115017");
			});
			dialog.AddPage(Resources.SelectionsPropertyDialogTitle, delegate
			{
				return new SelectionsPropertyPage(plot, "115032");
			});
			dialog.AddPage(Resources.RulesPropertyDialogTitle, delegate
			{
				FilterRuleCollection rules;
				plot.TryGetFilterRules(out rules);
				return new RulesPropertyPage(rules, "115031");
			});
			// The styling page is added only when this feature toggle is on.
			if (FeatureToggles.ShowStylingPropertyPages)
			{
				dialog.AddPage(Resources.StylingPropertyDialogTitle,
					delegate
					{
						return new StylingPropertyPage(plot.Visual, "9999999");
					});
			}
		}

		/// <summary>
		/// Creates the plot specific menu items.
		/// </summary>
		protected override ToolStripItem[] CreatePlotSpecificMenuItems()
		{
			var menuItems = new List<ToolStripItem>();

			// The insert position defaults to Model.Columns.Count, which means append. A
			// right-click on a valid column replaces it. With 4 columns, a click on column 2
			// passes 2 instead of 4, while a click outside any column (index -1) keeps 4.
			if (CanEditVisualizations)
			{
				int columnIndex = Model.Columns.Count;
				if (lastRightClickCell != null && lastRightClickCell.GraphicalTableColumnIndex >= 0
					&& lastRightClickCell.GraphicalTableColumnIndex < Model.Columns.Count)
				{
					columnIndex = lastRightClickCell.GraphicalTableColumnIndex;
				}
				ToolStripItem addColumnItem = new ToolStripMenuItem(Resources.GraphicalTableContextMenuAddColumn, null,
					GraphicalTableContextMenuUtilities.CreateAddMiniVisMenuItems(Model.Columns, columnIndex, null));
				menuItems.Add(addColumnItem);
			}

			// Column-specific items need a stored cell whose column index lies inside the
			// collection. The separator is added only together with those items.
			if (IsAdvancedVisualizationPropertiesAvailable() && lastRightClickCell != null)
			{
				int columnIndex = lastRightClickCell.GraphicalTableColumnIndex;
				if (columnIndex >= 0 && columnIndex < Model.Columns.Count)
				{
					menuItems.Add(new ToolStripSeparator());
					menuItems.AddRange(CreateColumnSpecificItems(Model.Columns[columnIndex]));
				}
			}

			return menuItems.ToArray();
		}

		/// <summary>
		/// Releases all resources used by this Plot Web View Controller.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// The nested dialogs are released before the base class cleans up. When disposing is
			// false, the managed dialogs are left alone.
			if (disposing && nestedPropertyDialogContainer != null)
			{
				nestedPropertyDialogContainer.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the help topic id.
		/// </summary>
		/// <returns>The help topic id.</returns>
		protected override string GetHelpTopicId()
		{
			return "115000";
		}

		/// <summary>
		/// Gets the property page.
		/// </summary>
		/// <param name="context">The property dialog context to get the property page for.</param>
		/// <returns>The title of the property page.</returns>
		protected override string GetPropertyPage(PropertyContext context)
		{
			// A request that targets the row axis opens on the Axes page. Every other target uses
			// the base mapping.
			if (context.Target == Model.RowAxis)
			{
				return Resources.AxesPropertyDialogTitle;
			}
			return base.GetPropertyPage(context);
		}

		/// <summary>
		/// Handles the right click action.
		/// </summary>
		protected override void HandleRightClick(object sender, TabularWebView<GraphicalTable>.TableMouseClickEventArgs e)
		{
			TableCell cell = e.Cell;
			// The cell is stored before the menu is shown, because the menu's click handlers read
			// lastRightClickCell instead of receiving the cell.
			lastRightClickCell = cell;

			ShowContextMenu(Control.MousePosition, cell);
		}

		/// <summary>
		/// Initializes the properties menu core.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void InitPropertiesMenuCore(PopulateMenuEventArgs e)
		{
			// Adds one settings entry for each column. The lambda captures that iteration's
			// column, and the row index 1 is not the header row, so
			// ShowMiniatureVisualizationSettings opens the type-specific page rather than General.
			foreach (var itemColumn in Model.Columns)
			{
				var item = GraphicalTableContextMenuUtilities.CreateMiniatureVisualizationSettingsItem((o, args) =>
				{
					ShowMiniatureVisualizationSettings(itemColumn, 1);
				}, itemColumn.Visualization.Title);
				e.AddMenuItem(item);
			}
		}

		/// <summary>
		/// Initializes a properties dialog.
		/// </summary>
		/// <param name="propertyDialog">The <see cref="PropertyDialog"/> to initialize.</param>
		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
			// The base pages come first, and the table-specific pages are appended after them.
			base.InitPropertyDialog(propertyDialog);
			PopulatePropertyDialog(propertyDialog, Model);
		}

		/// <summary>
		/// Initializes the visualization features menu core.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected override void InitVisualizationFeaturesMenuCore(PopulateMenuEventArgs e)
		{
			base.InitVisualizationFeaturesMenuCore(e);

			var showSelectors = new ToolStripMenuItem(Resources.PlotOptionsMenuColumnSelectors);
			showSelectors.Click += ColumnSelectorsMenuItemClick;
			// The check mark shows the model's state when the menu is built. Clicking the item
			// toggles that state in ColumnSelectorsMenuItemClick.
			showSelectors.Checked = Model.ShowRowAxisSelector;
			e.AddMenuItem(showSelectors);
		}

		/// <summary>
		/// Resolves the context menu when right clicking on a cell.
		/// </summary>
		protected override ContextMenuStrip ResolveContextMenu(TableCell cell)
		{
			// Only a header cell in row 0 with a non-negative column index gets its own menu, and
			// only when editing is allowed. For example, a header click at row 0, column 2 builds
			// a menu for Model.Columns[2]. Every other case returns null.
			if (cell != null && CanEditVisualizations)
			{
				int y = cell.RowIndex;
				int x = cell.GraphicalTableColumnIndex;
				if (cell.CellType == TableCellType.Header && y == 0 && x >= 0)
				{
					var contextMenuStrip = new ContextMenuStrip();
					contextMenuStrip.Items.Clear();
					var items = new ToolStripItemCollection(contextMenuStrip, new ToolStripItem[0]);
					// The header items are wired to ColumnContextMenuClick, which tells them apart
					// by each item's Name.
					TableHeaderContextMenuUtilities.PopulateGraphicalTableHeaderItems(items, Model.Columns[x],
						ColumnContextMenuClick, IsAdvancedVisualizationPropertiesAvailable());
					contextMenuStrip.Items.AddRange(items);
					return contextMenuStrip;
				}
			}
			return null;
		}

		/// <summary>
		/// Shows the context menu.
		/// </summary>
		/// <param name="message">The message bundle received from the client.</param>
		protected override void ShowContextMenu(JsonBundle message)
		{
		}

		/// <summary>
		/// The title combines the display name of the miniature visualization type with the column
		/// title. It is set each time the dialog is fetched, so it follows renames.
		/// </summary>
		private static void SetTitle(PropertyDialog propertyDialog, GraphicalTableColumn column)
		{
			propertyDialog.Title = Localization.Format(Resources.NestedPropertyPageTitleFormat,
				column.Visualization.TypeId.DisplayName, column.Title);
		}

		/// <summary>
		/// Runs from the column-collection trigger. Each held dialog whose column model is no
		/// longer attached is disposed, while dialogs for attached columns are kept for reuse.
		/// </summary>
		private void RemoveStalePropertyDialogs()
		{
			foreach (var component in nestedPropertyDialogContainer.Components)
			{
				var propertyDialog = component as PropertyDialog;
				if (propertyDialog != null && !propertyDialog.Model.IsAttached)
				{
					propertyDialog.Dispose();
				}
			}
		}

		private void ColumnContextMenuClick(object sender, EventArgs e)
		{
			// There is nothing to act on until a right-click has stored a cell.
			if (lastRightClickCell == null)
			{
				return;
			}

			var menuItem = (ToolStripMenuItem)sender;
			int rowIndex = lastRightClickCell.RowIndex;
			int columnIndex = lastRightClickCell.GraphicalTableColumnIndex;
			GraphicalTableColumn column = Model.Columns[columnIndex];
			// The clicked item's Name selects the action. Any name other than the six cases below
			// does nothing.
			switch (menuItem.Name)
			{
				case "moveFirst":
				{
					GraphicalTableContextMenuUtilities.MoveGraphicalTableColumn(columnIndex, 0, Model.Columns);
					break;
				}
				case "moveLast":
				{
					// The last valid index is Count - 1. With 5 columns, the column moves to index
					// 4.
					GraphicalTableContextMenuUtilities.MoveGraphicalTableColumn(columnIndex, Model.Columns.Count - 1, Model.Columns);
					break;
				}
				case "remove":
					Model.Columns.Remove(column);
					break;
				case "columnWidth":
				{
					var columnWidthDialog = new ColumnWidthDialog();
					columnWidthDialog.ColumnWidth = column.Width;
					if (columnWidthDialog.ShowDialog(FindForm()) == DialogResult.OK)
					{
						int newWidth = columnWidthDialog.ColumnWidth;
						// The entered width is clamped to the range 30 to 10000. An entry of 5
						// becomes 30, 20000 becomes 10000, and 250 stays 250. A cancelled dialog
						// leaves the width unchanged.
						newWidth = Math.Max(newWidth, 30);
						newWidth = Math.Min(newWidth, 10000);
						column.Width = newWidth;
					}
					break;
				}
				case "settings":
					// The row of the stored cell picks the page. Row 0 (the header) opens General,
					// and any other row opens the page for the visualization type.
					ShowMiniatureVisualizationSettings(column, rowIndex);
					break;
				case "properties":
					// Opens the table's own property dialog on the Axes page, not the column's
					// nested dialog.
					ShowProperties(Resources.AxesPropertyDialogTitle, null);
					break;
			}
		}

		private void ColumnSelectorsMenuItemClick(object sender, EventArgs e)
		{
			// Toggles the flag that InitVisualizationFeaturesMenuCore shows as the check mark.
			Model.ShowRowAxisSelector = !Model.ShowRowAxisSelector;
		}

		private ToolStripItem[] CreateColumnSpecificItems(GraphicalTableColumn column)
		{
			// The duplicate and switch actions capture the column directly, so they do not depend
			// on lastRightClickCell when clicked.
			ToolStripItem duplicateColumnItem = new ToolStripMenuItem(Resources.GraphicalTableContextMenuDuplicateColumn, null,
				(o, args) => Model.Columns.AddDuplicate(column));
			ToolStripItem switchMiniVisMenuItem = CreateSwitchMiniVisMenuItem(column);
			// This settings item goes through ColumnContextMenuClick, so it depends on
			// lastRightClickCell and on the item's Name to pick the action.
			ToolStripItem miniVisSettingsItem = GraphicalTableContextMenuUtilities.CreateMiniatureVisualizationSettingsItem(ColumnContextMenuClick, column.Visualization.TypeId.DisplayName);
			return new[] { duplicateColumnItem, switchMiniVisMenuItem, miniVisSettingsItem };
		}

		private ToolStripMenuItem CreateSwitchMiniatureVisualizationTypeItem<T>(GraphicalTableColumn column,
			TypeIdentifier typeId) where T : MiniatureVisualization
		{
			// Clicking the item switches the column's miniature visualization to type T. The
			// item's label comes from typeId.
			return new ToolStripMenuItem(typeId.DisplayName, null, (o, args) => Model.Columns.SwitchVisualization<T>(column));
		}

		private ToolStripItem CreateSwitchMiniVisMenuItem(GraphicalTableColumn column)
		{
			ToolStripItem sparklineItem =
					CreateSwitchMiniatureVisualizationTypeItem<SparklineMiniatureVisualization>(column,
						VisualTypeIdentifiers.SparklineMiniatureVisualization);
			ToolStripItem calculatedValueItem =
					CreateSwitchMiniatureVisualizationTypeItem<CalculatedValueMiniatureVisualization>(column,
						VisualTypeIdentifiers.CalculatedValueMiniatureVisualization);
			ToolStripItem iconItem =
					CreateSwitchMiniatureVisualizationTypeItem<IconMiniatureVisualization>(column,
						VisualTypeIdentifiers.IconMiniatureVisualization);
			ToolStripItem bulletGraphItem =
					CreateSwitchMiniatureVisualizationTypeItem<BulletGraphMiniatureVisualization>(column,
						VisualTypeIdentifiers.BulletGraphMiniatureVisualization);

			// Holds the three types the column is not already using. For example, a column showing
			// an icon visualization gets sparkline, calculated value and bullet graph, in that
			// order.
			ToolStripItem[] visTypeMenuItems = new ToolStripItem[3];
			if (column.Visualization is SparklineMiniatureVisualization)
			{
				visTypeMenuItems[0] = calculatedValueItem;
				visTypeMenuItems[1] = iconItem;
				visTypeMenuItems[2] = bulletGraphItem;
			}
			else if (column.Visualization is CalculatedValueMiniatureVisualization)
			{
				visTypeMenuItems[0] = sparklineItem;
				visTypeMenuItems[1] = iconItem;
				visTypeMenuItems[2] = bulletGraphItem;
			}
			else if (column.Visualization is IconMiniatureVisualization)
			{
				visTypeMenuItems[0] = sparklineItem;
				visTypeMenuItems[1] = calculatedValueItem;
				visTypeMenuItems[2] = bulletGraphItem;
			}
			else if (column.Visualization is BulletGraphMiniatureVisualization)
			{
				visTypeMenuItems[0] = sparklineItem;
				visTypeMenuItems[1] = calculatedValueItem;
				visTypeMenuItems[2] = iconItem;
			}

			return new ToolStripMenuItem(Resources.GraphicalTableContextMenuSwitchMiniVisualization, null,
				visTypeMenuItems);
		}

		private PropertyDialog GetPropertyDialog(GraphicalTableColumn column)
		{
			PropertyDialog propertyDialog = null;
			// Looks for a held dialog whose model is this column, so repeated requests for one
			// column reuse the same dialog.
			foreach (var comp in nestedPropertyDialogContainer.Components)
			{
				var propDialog = comp as PropertyDialog;
				if (propDialog != null && propDialog.Model == column)
				{
					propertyDialog = propDialog;
					break;
				}
			}

			if (propertyDialog == null)
			{
				// A new dialog is registered in the container, and then gets its pages from the
				// populator that the view registry creates for the column's visualization.
				propertyDialog = new PropertyDialog(column);
				nestedPropertyDialogContainer.Add(propertyDialog);
				column.Context.GetService<ViewRegistry>()
					.CreateView<IPropertyDialogPopulator>(column.Visualization)
					.AddPagesTo(propertyDialog);
			}

			SetTitle(propertyDialog, column);
			return propertyDialog;
		}

		private void ShowMiniatureVisualizationSettings(GraphicalTableColumn column, int rowIndex)
		{
			PropertyDialog propertyDialog = GetPropertyDialog(column);
			// Row 0 opens General. Any other row picks a page by visualization type; for example,
			// a sparkline column clicked in row 3 opens the sparkline axes page.
			string page = string.Empty;
			if (rowIndex == 0)
			{
				page = Resources.GeneralPropertyDialogTitle;
			}
			else if (column.Visualization is SparklineMiniatureVisualization)
			{
				page = Resources.SparklinesAxesPropertyPageTitle;
			}
			else if (column.Visualization is CalculatedValueMiniatureVisualization)
			{
				page = Resources.CalculatedValueValuesPropertyDialogTitle;
			}
			else if (column.Visualization is IconMiniatureVisualization)
			{
				page = Resources.IconStylePropertyDialogTitle;
			}
			else if (column.Visualization is BulletGraphMiniatureVisualization)
			{
				page = Resources.BulletGraphAxesPropertyPageTitle;
			}

			// The containing form is used as the dialog's owner.
			Form owner = this.FindForm();
			propertyDialog.ShowPage(page, null, owner);
		}
	}
}
