/*
 * Lays out a table plot as a single column that fills its container: each column's width, and each
 * cell's bounds, take the container's inner width minus the scroll bar width given at
 * construction. The header shows a fixed resource string instead of the column name, and no
 * highlight rectangles are ever produced.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using System.Collections.Generic;
namespace Elteno.Dxp.Application.Visuals.Tables
{
	internal sealed class DataOverviewColumnPlotLayout : TablePlotBaseLayoutInternal<TablePlot>
	{
		/// <summary>
		/// Subtracted from the inner width so the column does not run under the vertical scroll
		/// bar.
		/// </summary>
		private readonly int scrollBarWidth;
		private int ColumnFullWidth
		{
			get
			{
				return base.ContainerBox.InnerSize.Width - this.scrollBarWidth;
			}
		}
		public DataOverviewColumnPlotLayout(TablePlot plot, AsyncRenderingHelper asyncRenderingHelper, Box containerBox, int scrollBarWidth, TableBoxCache cellStyleBoxCache):base(new TableLayoutOptions(TableLayoutInternal.TableSelectionIndicationMode.None, false, false, false, true, true, false, false, true, true, true, true, true, 10000, TablePlotBaseLayoutInternal<TablePlot>.CanReplaceValues(plot)), plot, asyncRenderingHelper, containerBox, cellStyleBoxCache)
		{
			this.scrollBarWidth = scrollBarWidth;
		}
		protected override int GetModelColumnWidthDoNotUse(int columnIndex)
		{
			return this.ColumnFullWidth;
		}
		internal override IEnumerable<PixelRectangle> GetHighlightedCellRectangles(PixelRectangle visibleBounds, object highlight)
		{
			yield break;
		}
		internal override PixelRectangle GetCellBounds(TablePlotCell tableCell)
		{
			PixelRectangle cellBounds = base.GetCellBounds(tableCell);
			// The base bounds keep their position; only the width is replaced by the full column
			// width.
			cellBounds.Width = this.ColumnFullWidth;
			return cellBounds;
		}
		protected override string GetPlotColumnName(string columnName)
		{
			return Properties.Resources.DataOverview_SingleColumnHeader;
		}
	}
}
