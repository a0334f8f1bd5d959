using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.Actions;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Menus;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// WebViewController for the SummaryTableWebViews. This class is internal since controllers should not be subclassed. 
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SummaryTableWebViewController : TabularPlotWebViewController<SummaryTableWebView, SummaryTable>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SummaryTableWebViewController"/> class and attaches it to
		/// the specified view.
		/// </summary>
		/// <param name="view">The view that this controller should be attached to.</param>
		public SummaryTableWebViewController(SummaryTableWebView view) : base(view)
		{
		}

		/// <summary>
		/// Returns the help topic/context ID of the associated visual to launch within help.
		/// </summary>
		/// <returns></returns>
		protected override string GetHelpTopicId()
		{
			return "110000";
		}

		/// <summary>
		/// Shows the context menu for the clicked cell at the mouse position when
		/// right-mouse clicking
		/// </summary>
		/// <param name="sender">source that sent the event</param>
		/// <param name="e">event</param>
		protected override void HandleRightClick(object sender, SummaryTableWebView.TableMouseClickEventArgs e)
		{
			ShowContextMenu(System.Windows.Forms.Control.MousePosition, e.Cell);
		}

		/// <summary>
		/// Initializes the tab collection of a property dialog.
		/// </summary>
		/// <param name="propertyDialog">PropertyDialog being initialized.</param>
		protected override void InitPropertyDialog(PropertyDialog propertyDialog)
		{
			//Initializes the propertyDialog, and adds all the property pages used by this WebView
			propertyDialog.AddPage(Resources.GeneralPropertyDialogTitle, a => new GeneralPropertyPage(Model, "110002"));
			propertyDialog.AddPage(Resources.DataPropertyDialogTitle, a => new DataPropertyPage(Model, "110024")); //Use the DataPropertyPage to set the data for the visual.

			propertyDialog.AddPage(Elteno.Dxp.Application.Properties.Resources.AppearancePropertyDialogTitle, a => new SummaryTableAppearancePropertyPage(Model, "110003"));

			propertyDialog.AddPage(Resources.FontsDialogTitle,
			                       a => new FontPropertyPage(
																new[]
																{
																	new FontSettings(Resources.TableLabelsFontSettingsName, Model, SummaryTable.PropertyNames.TableFont),
																	new FontSettings(Resources.TableHeadersFontSettingsName, Model, SummaryTable.PropertyNames.TableHeaderFont), 
																	new FontSettings(Resources.LegendLabelsFontSettingsName, Model.Legend, Legend.PropertyNames.Font), 
																	new FontSettings(Resources.DescriptionFontSettingsName,Model, Visualization.PropertyNames.DescriptionFont ),
																	new FontSettings(Resources.LimitingMarkingsEmptyMessageFontSettingsName, Model.Data, VisualizationData.PropertyNames.LimitingMarkingsEmptyMessageFont)
																},
																"110026", 
																Model));

			propertyDialog.AddPage(Resources.ColumnsPropertyDialogTitle, a => new SummaryTableColumnsPropertyPage(Model, "110010"));
			propertyDialog.AddPage(Resources.SortOrderPropertyDialogTitle, a => new SummaryTableSortPropertyPage(Model, "110011"));
			propertyDialog.AddPage(Resources.AggregationsPropertyDialogTitle, a => new SummaryTableAggregationsPropertyPage(Model, "110022"));

			propertyDialog.AddPage(Resources.ActionsPropertyDialogTitle, _ => new ActionsPropertyPage(Model, "110035")); //Edit the main settings related to Actions.
			propertyDialog.AddPage(Resources.LegendPropertyPageTitle, a => new LegendPropertyPage(Model.Legend, "110017"));
			propertyDialog.AddPage(Resources.SelectionsPropertyDialogTitle, a => new SelectionsPropertyPage(Model, "110032"));

			if (FeatureToggles.ShowStylingPropertyPages)
			{
				propertyDialog.AddPage(Resources.StylingPropertyDialogTitle, a => new StylingPropertyPage(Model.Visual, "9999999"));
			}
		}

		/// <summary>
		/// Creates a context menu for the specified table cell.
		/// </summary>
		/// <param name="cell"></param>
		protected override ContextMenuStrip ResolveContextMenu(TableCell cell)
		{
			// The menu is offered only to users who may edit visualizations and only on header
			// cells; any other click yields null and no menu.
			if (CanEditVisualizations && cell != null && cell.CellType == TableCellType.Header)
			{
				var contextMenu = new ContextMenuStrip();
				contextMenu.Items.Clear();

				// Items are collected here first so their count decides whether the menu is shown
				// at all.
				var itemCollection = new ToolStripItemCollection(contextMenu, Array.Empty<ToolStripItem>());

				var row = cell.RowIndex;
				var col = cell.ColumnIndex;
                var summaryTableCell = Model.Cells[row, col];

				switch (summaryTableCell.CellType)
				{
					case SummaryTableCell.Type.HeaderCol:
						// Only the header in view column 0 gets column items; other column header
						// cells produce an empty collection and so no menu.
						if (col == 0)
						{
							PopulateColumnHeaderItems(itemCollection);
						}
						break;

					case SummaryTableCell.Type.HeaderRow:
						// A negative Index marks a row header not backed by an entry in
						// Model.Aggregations, so no row items are offered for it.
						if (summaryTableCell.Index >= 0)
						{
							PopulateRowHeaderItems(itemCollection);
						}
						break;
				}

				// An empty collection means nothing applies to this cell, so no menu is returned
				// rather than one holding only the properties item.
				if (itemCollection.Count > 0)
				{
					contextMenu.Items.AddRange(itemCollection);
					// The properties item needs the menu registry and license manager from the
					// model's context.
					var menuItemRegistry = Model.Context.GetService<MenuItemRegistry>();
					var licenseManager = Model.Context.GetService<LicenseManager>();
					ContextMenuUtilities.AddPropertiesMenuItem(contextMenu, menuItemRegistry, licenseManager, true);
					// Both click handlers read this Tag to find the clicked cell, so it must be
					// set before the menu is shown.
					contextMenu.Tag = new CellPosition(row, col);

					return contextMenu;
				}
			}

			return null;
		}

		/// <summary>
		/// Called when the user has right clicked on the visualisation. Override this method to show the context menu when
		/// the right mouse button is clicked or when of the input mouse messages are received. Most Elteno WebView controllers 
		/// support this by default.
		/// </summary>
		/// <param name="message">a json bundle with the location of the right mouse click in case the context menu is desired to 
		///  show on a specific control in the UI of that control. The json bundle will be empty if the right mouse click was received
		/// via another input message</param>
		protected override void ShowContextMenu(JsonBundle message)
		{
		}

		/// <summary>
		/// Handles the Move First, Move Last and Remove items of the column header menu, chosen by
		/// item name.
		/// </summary>
		private void ColumnHeaderContextMenuClick(object sender, EventArgs e)
		{
			var item = (ToolStripMenuItem) sender;
			// The menu's Tag holds the clicked cell position set in ResolveContextMenu, so the
			// handler reads it from the owning strip rather than tracking it in a field.
			var cellPosition = (CellPosition)item.Owner.Tag;
			// The view cell is mapped back to the model cell, whose Index is the position in
			// Model.Columns, not the on-screen column.
			var colIndex = Model.Cells[cellPosition.RowIndex, cellPosition.ColIndex].Index;
			var name = item.Name;

			switch (name)
			{
				case "moveFirst":
					Model.Columns.Move(colIndex, 0);
					break;

				case "moveLast":
					// Count - 1 is the last valid position, so the column ends up at the end of
					// the list.
					Model.Columns.Move(colIndex, Model.Columns.Count - 1);
					break;

				case "remove":
					Model.Columns.RemoveAt(colIndex);
					break;
			}
		}

		private void PopulateColumnHeaderItems(ToolStripItemCollection itemCollection)
        {
			var moveFirstItem = new ToolStripMenuItem(Resources.TableContextMenuMoveFirst, null, ColumnHeaderContextMenuClick, "moveFirst");
			itemCollection.Add(moveFirstItem);

			var moveLastItem = new ToolStripMenuItem(Resources.TableContextMenuMoveLast, null, ColumnHeaderContextMenuClick, "moveLast");
			itemCollection.Add(moveLastItem);

			// Moving columns is disabled while any sort column is set; Remove stays enabled in
			// both cases.
			if (Model.SortColumns.Count == 0)
			{
				moveFirstItem.Enabled = true;
				moveLastItem.Enabled = true;
			}
			else
			{
				moveFirstItem.Enabled = false;
				moveLastItem.Enabled = false;
			}

			itemCollection.Add(new ToolStripMenuItem(Resources.TableContextMenuRemove, null, ColumnHeaderContextMenuClick, "remove"));
		}

		private void PopulateRowHeaderItems(ToolStripItemCollection itemCollection)
		{
			itemCollection.Add(new ToolStripMenuItem(Resources.TableContextMenuResetSorting, null, RowHeaderContextMenuClick, "resetSorting"));
			// The separator keeps Reset Sorting apart from the items that change the statistics
			// rows.
			itemCollection.Add(new ToolStripSeparator());
			itemCollection.Add(new ToolStripMenuItem(Resources.TableContextMenuMoveFirst, null, RowHeaderContextMenuClick, "moveFirst"));
			itemCollection.Add(new ToolStripMenuItem(Resources.TableContextMenuMoveLast, null, RowHeaderContextMenuClick, "moveLast"));
			itemCollection.Add(new ToolStripMenuItem(Resources.TableContextMenuRemove, null, RowHeaderContextMenuClick, "remove"));
			itemCollection.Add(new ToolStripMenuItem(Resources.TableContextMenuColumnWidth, null, RowHeaderContextMenuClick, "columnWidth"));
		}

		/// <summary>
		/// Handles the row header menu items, chosen by item name; the names must match those set
		/// in PopulateRowHeaderItems.
		/// </summary>
		private void RowHeaderContextMenuClick(object sender, EventArgs e)
		{
			var item = (ToolStripMenuItem) sender;
			var cellPosition = (CellPosition) item.Owner.Tag;
			// The model cell's Index is the position in Model.Aggregations; Reset Sorting ignores
			// it.
			var rowIndex = Model.Cells[cellPosition.RowIndex, cellPosition.ColIndex].Index;
			var name = item.Name;

			switch (name)
			{
				case "resetSorting":
					Model.SortColumns.InternalClear();
					break;

				case "moveFirst":
					Model.Aggregations.Move(rowIndex, 0);
					break;

				case "moveLast":
					// Count - 1 is the last valid position, so the statistics row ends up at the
					// end of the list.
					Model.Aggregations.Move(rowIndex, Model.Aggregations.Count - 1);
					break;

				case "remove":
					Model.Aggregations.RemoveAt(rowIndex);
					break;

				case "columnWidth":
					using (var colWidthDlg = new ColumnWidthDialog())
					{
						// The width is read for the view column that was clicked, not for the
						// aggregation index.
						int colWidth = SummaryTableCellMap.GetColWidth(Model, cellPosition.ColIndex);
						// The stored width is clamped to 30..10000 before it is shown; for example
						// 12 shows as 30 and 20000 as 10000.
						colWidth = Math.Max(colWidth, 30);
						colWidth = Math.Min(colWidth, 10000);
						colWidthDlg.ColumnWidth = colWidth;
						// The width is written back only on OK; cancelling leaves the model
						// unchanged.
						if (colWidthDlg.ShowDialog(FindForm()) == DialogResult.OK)
						{
							SummaryTableCellMap.SetColWidth(Model, cellPosition.ColIndex, colWidthDlg.ColumnWidth);
						}
					}
					break;
			}
		}
	}
}
