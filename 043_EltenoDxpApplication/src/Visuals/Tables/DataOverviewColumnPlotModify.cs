/*
 * Switches off interaction for the single-column data overview table: marking by rectangle or by
 * cell range does nothing, and highlighting never reports a cell.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using System;
namespace Elteno.Dxp.Application.Visuals.Tables
{
	internal sealed class DataOverviewColumnPlotModify : TablePlotBaseModify<TablePlot>
	{
		public DataOverviewColumnPlotModify(TablePlot liveVisualization, Func<TablePlot, TableLayoutInternalFromVisualization<TablePlot>> createLayout, Snapshot<TablePlot> snapshot):base(liveVisualization, createLayout, snapshot)
		{
		}
		public override void Mark(PixelRectangle rectangle, DataSelectionOperation markMode)
		{
		}
		public override void MarkCellRange(CellRange cellRange, bool toggleSelection)
		{
		}
		/// <summary>
		/// Returns false with a null id and does not touch the live highlight, not even to clear
		/// it.
		/// </summary>
		public override bool TrySetHighlight(PixelPoint position, out CellId<TablePlot> cellId)
		{
			cellId = null;
			return false;
		}
	}
}
