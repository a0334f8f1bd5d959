/*
 * Controller for the data overview table plot that builds and handles its right-click context
 * menu. A right click stores the cell's row and column, or -1 for both when no cell was hit, along
 * with the click point, and then shows the menu. The copy and replace handlers later read those
 * stored indices, because the menu items run after the click event has finished. Edit properties
 * is switched off, and the indices are checked against the model's cell map with the first row
 * left out.
 */
namespace Elteno.Dxp.Forms.WebView
{
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.Tables;
	using Elteno.Dxp.Application.WebView.Plots;
	using Elteno.Dxp.Forms.Components;
	using System;
	using System.Drawing;
	using System.Windows.Forms;

    /// <summary>
    /// The web view controller for the Data Overview Table Plot.
    /// </summary>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute()]
    internal sealed class DataOverviewTablePlotWebViewController : TabularPlotWebViewController<DataOverviewTablePlotWebView, TablePlot>
    {
		/// <summary>
		/// Column index of the last right-clicked cell, or -1 when the click hit no cell.
		/// </summary>
		private int currentColumn;
		/// <summary>
		/// Row index of the last right-clicked cell, or -1 when the click hit no cell; this index
		/// includes the first row, which is not data.
		/// </summary>
		private int currentRow;
		/// <summary>
		/// Click point in view coordinates, kept for clearing the right-click indication and for
		/// placing the replace values popout.
		/// </summary>
		private Point rightClick;

        /// <summary>
        /// Creates a new instance of the DataOverviewTablePlotWebViewController class.
        /// </summary>
        /// <param name="view">The view object that this controller will handle. This instance is already initialized when it is provided to this method.</param>
        public DataOverviewTablePlotWebViewController(DataOverviewTablePlotWebView view) 
            : base(view)
		{
		}

		protected override void HandleRightClick(object sender, TabularWebView<TablePlot>.TableMouseClickEventArgs e)
		{
			var cell = e.Cell;
			this.rightClick = e.Point;

			if (cell != null)
			{
				currentRow = cell.RowIndex;
				currentColumn = cell.ColumnIndex;
			}
			else
			{
				currentRow = -1;
				currentColumn = -1;
			}

			// The menu is placed at the screen mouse position, while the stored view point is used
			// for the later view calls.
			ShowContextMenu(Control.MousePosition, e.Cell);
		}

		/// <summary>
		/// A new menu is built for every right click, so the items always reflect the current
		/// stored cell.
		/// </summary>
		protected override ContextMenuStrip ResolveContextMenu(TableCell cell)
		{
			ContextMenuStrip cellContextMenu = new ContextMenuStrip();
			cellContextMenu.Items.Clear();

			if (IsCopyAvailable()) 
            { 
                AddCopyCellContextMenu(cellContextMenu);
            }

			// The replace item is added whether or not copy is available.
			AddReplaceContextMenu(cellContextMenu);
			return cellContextMenu;
		}

        protected override void ContextMenuStripClosed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            base.ContextMenuStripClosed(sender, e);
            // The right-click highlight is cleared at the stored point once the menu closes.
            this.View.ClearRightClickIndication(this.rightClick);
        }

		/// <summary>
		/// Copy items for the stored cell are appended after the base items, and only when that
		/// cell can be resolved.
		/// </summary>
		protected override ToolStripItemCollection AddCopyCellMenuItems(ContextMenuStrip contextMenu)
		{
			ToolStripItemCollection menuItemColl = base.AddCopyCellMenuItems(contextMenu);
			int row = currentRow;
			int column = currentColumn;
			
			TableCell cell;
			if (TryGetCell(row, column, out cell))
			{
				TableCopyCellContextMenuUtilities.AddCopyCellItems(menuItemColl, this.Model, cell, CopyCellHandler, column);
			}
			return menuItemColl;
		}

		protected override ToolStripMenuItem CreateReplaceValuesMenuItem()
		{
			int row = currentRow;
			int column = currentColumn;

			TableCell cell;
			// Replace values is offered only for a resolved non-header cell whose model has a data
			// table reference; otherwise null is returned.
			if (TryGetCell(row, column, out cell) && cell.CellType != TableCellType.Header && Model.Data.DataTableReference != null)
			{
				return ContextMenuUtilities.CreateReplaceValue(ReplaceValuesHandler);
			}

			return null;
		}
		
		protected override bool IsEditPropertiesEnabled()
		{
			return false;
		}

		/// <summary>
		/// Row 0 falls outside the data, so the row is shifted down by one; for example, row 1 maps
		/// to data row 0 and is valid when the cell map has at least one row, while row 0 maps to
		/// -1 and is rejected.
		/// </summary>
		protected override bool AreValidCellIndicies(TableLayoutInternal layout, int row, int column)
		{
			int actualDataRow = row - 1;
			int actualDataColumn = column;

			if (actualDataRow < 0 || actualDataRow >= Model.CellMap.RowCount
				|| actualDataColumn < 0 || actualDataColumn >= Model.CellMap.ColCount)
			{
				return false;
			}
			return true;
		}

		private void ReplaceValuesHandler(object sender, EventArgs e)
		{
			int row = currentRow;
			int column = currentColumn;
			// A new layout is created from the model when the item is clicked, and the model must
			// still be attached before the popout opens.
			var layout = this.View.CreateLayout(this.Model);
			if (this.Model.IsAttached && AreValidCellIndicies(layout, row, column))
			{
				this.View.InvokeReplaceValuesPopoutForRightClickedCell(rightClick, Model, layout, row, column);
			}
		}

		private void CopyCellHandler(object sender, EventArgs e)
		{
			// Reads the indices stored at right-click time; a cell that can no longer be resolved
			// makes the click do nothing.
			int row = currentRow;
			int column = currentColumn;
			TableCell cell;
			if (TryGetCell(row, column, out cell)) 
            { 
                TableCopyCellContextMenuUtilities.HandleCopyCell(sender, cell); 
            }
		}
    }
}
