/*
 * Handles user interaction on a summary table. Marking and highlighting are not supported and do
 * nothing. Each action first reads a snapshot of the table and builds a layout from it to turn
 * pixel positions or widths into values, and only afterwards writes the result to the live
 * visualization. Clicks on column headers sort by the aggregation under the pointer, and width
 * changes and column moves are written to the live table as column widths and aggregation order.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	internal sealed class SummaryTableModify : TableModify<SummaryTable>
	{
		public SummaryTableModify(SummaryTable liveVisualization, Func<SummaryTable, TableLayoutInternalFromVisualization<SummaryTable>> createLayout, Snapshot<SummaryTable> snapshot) : base(liveVisualization, createLayout, snapshot)
		{
		}

		public override void MarkCellRange(CellRange cellRange, bool toggleSelection)
		{
			// No selection to be done
		}

		public override bool TrySetHighlight(PixelPoint position, out CellId<SummaryTable> cellId)
		{
			cellId = null;
			return false;
		}

		public override void CellClicked(PixelPoint position, bool shiftKey, bool ctrlKey, bool altKey)
		{
			string methodName = null;
			Snapshot.Read(plot =>
			{
				TableLayoutInternalFromVisualization<SummaryTable> layout = CreateLayout(plot);
				int rowIndex;
				int colIndex;
				if (layout.TryGetCellIndices(position, out rowIndex, out colIndex) && rowIndex < layout.HeaderRowCount)
				{
					// Table columns before HeaderColumnCount are header columns, so subtracting
					// that count gives the aggregation index; clicks on header columns give a
					// negative index and are ignored.
					int aggregationColumnIndex = colIndex - layout.HeaderColumnCount;
					if (aggregationColumnIndex >= 0 && aggregationColumnIndex < plot.Aggregations.Count)
					{
						methodName = plot.Aggregations[aggregationColumnIndex].MethodName;
					}
				}
			});

			// The sort runs on the live visualization only after the snapshot read has ended, and
			// only when a header cell over an aggregation column was clicked.
			if (methodName != null)
			{
				LiveVisualization.SortByAggregation(methodName);
			}
		}

		public override void Mark(PixelRectangle rectangle, DataSelectionOperation markMode)
		{
		}

		internal override void SetColumnWidth(CellPosition cell, int deltaWidth, bool applyToAllColumns)
		{
			int width = 0;
			Snapshot.Read(plot =>
			{
				TableLayoutInternalFromVisualization<SummaryTable> layout = CreateLayout(plot);
				// The new width is the current layout width plus the delta, clamped by
				// EnforceMinMax.
				width = TableLayoutInternal.EnforceMinMax(layout.GetColumnWidth(cell.ColIndex) + deltaWidth);
			});

			SummaryTableCellMap.SetColWidth(LiveVisualization, cell.ColIndex, width);
		}

		internal override void SetColumnWidths(int[] columnIndeces, int[] deltaWidths)
		{
			var columnWidths = new List<int>();

			// All new widths are computed in one snapshot read; columnIndeces and deltaWidths are
			// paired by position and must be at least as long as each other.
			Snapshot.Read(tablePlot =>
			{
				TableLayoutInternalFromVisualization<SummaryTable> layout = CreateLayout(tablePlot);
				for (int i = 0; i < columnIndeces.Length; ++i)
				{
					int columnIndex = columnIndeces[i];
					int widthIncrement = deltaWidths[i];
					int newWidth = TableLayoutInternal.EnforceMinMax(layout.GetColumnWidth(columnIndex) + widthIncrement);
					columnWidths.Add(newWidth);
				}
			});

			// Applying every width inside one transaction groups the changes to the live table
			// together.
			LiveVisualization.Transactions.ExecuteTransaction(() =>
			{
				for (int i = 0; i < columnIndeces.Length; ++i)
				{
					int columnIndex = columnIndeces[i];
					int width = columnWidths[i];
					SummaryTableCellMap.SetColWidth(LiveVisualization, columnIndex, width);
				}
			});
		}

		internal override void MoveColumn(int fromIndex, int toIndex)
		{
			int headerCount = LiveVisualization.Cells.ColumnHeaderCount;
			// Table indices are turned into aggregation indices; indices inside the header area
			// clamp to 0. Example: with 2 header columns, moving column 4 to column 2 moves
			// aggregation 2 to position 0.
			fromIndex = Math.Max(0, fromIndex - headerCount);
			toIndex = Math.Max(0, toIndex - headerCount);
			LiveVisualization.Aggregations.Move(fromIndex, toIndex);
		}
	}
}
