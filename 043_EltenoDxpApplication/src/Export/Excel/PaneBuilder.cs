/*
 * Freezes the leading rows and columns of a sheet by inserting a frozen Pane into its first sheet
 * view. The work happens only in Build, and VisitCell does nothing. The split is capped at 10
 * columns and 20 rows. When a count goes past its cap, the view's top-left cell is moved first.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal.Utilities;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Elteno.Dxp.Application.Export.Excel
{
	internal class PaneBuilder : IExcelCellBuilder
	{
		private const int LimitVisibleFrozenColumns = 10;
		
		private const int LimitVisibleFrozenRows = 20;
		
		private readonly int frozenColumnCount;
		
		private readonly int frozenRowCount;
		
		private readonly SheetViews sheetViews;
		
		public PaneBuilder(Worksheet worksheet, int frozenRowCount, int frozenColumnCount)
		{
			sheetViews = worksheet.SheetViews.ValidateNotNull();
			this.frozenRowCount = frozenRowCount;
			this.frozenColumnCount = frozenColumnCount;
		}
		
		public void Build()
		{
			// With nothing frozen, the sheet view is left untouched.
			if ((frozenRowCount == 0) && (frozenColumnCount == 0))
			{
				return;
			}
			
			SheetView sheetView = sheetViews.GetFirstChildNotNull<SheetView>();
			
			if ((frozenColumnCount > LimitVisibleFrozenColumns) || (frozenRowCount > LimitVisibleFrozenRows))
			{
				AddTopLeftCellInSheetView(sheetView);
			}
			
			// Raises an InvalidOperationException if the view already has a Pane, so Build must
			// run only once for a sheet.
			sheetView.ValidateNoChildOfType<Pane>();
			
			Pane pane = GeneratePane(frozenRowCount, frozenColumnCount);
			
			// Inserted at position 0 because the spreadsheet schema requires pane to come before
			// selection in a sheet view.
			sheetView.InsertAt(pane, 0);
		}
		
		public void VisitCell(TableCell cell, Row excelRow, int rowIndex, int columnIndex)
		{
		}
		
		private static Pane GeneratePane(int frozenRowCount, int frozenColumnCount)
		{
			Pane pane = new Pane {
				State = PaneStateValues.Frozen
			};
			
			if (frozenRowCount != 0)
			{
				// Capped at the limit: 25 frozen rows give a split of 20, while 15 stay 15.
				pane.VerticalSplit = frozenRowCount < (LimitVisibleFrozenRows + 1) ? (double)frozenRowCount : LimitVisibleFrozenRows;
			}
			
			if (frozenColumnCount != 0)
			{
				pane.HorizontalSplit = frozenColumnCount < (LimitVisibleFrozenColumns + 1) ? (double)frozenColumnCount : LimitVisibleFrozenColumns;
			}
			
			// The active pane is the scrolling one: bottom-right when both axes are frozen,
			// top-right for columns only, and bottom-left for rows only.
			pane.ActivePane = GetPaneValues(frozenRowCount, frozenColumnCount);
			// Uses the full counts, not the capped split. With 3 rows and 2 columns frozen this is
			// zero-based column 2 on row 4, the first cell past the frozen block.
			pane.TopLeftCell = GetTopLeftCell(frozenRowCount, frozenColumnCount);
			
			return pane;
		}
		
		private static PaneValues GetPaneValues(int frozenRowCount, int frozenColumnCount)
		{
			if ((frozenRowCount > 0) && (frozenColumnCount > 0))
			{
				return PaneValues.BottomRight;
			}
			else if ((frozenRowCount < 1) && (frozenColumnCount > 0))
			{
				return PaneValues.TopRight;
			}
			else
			{
				return PaneValues.BottomLeft;
			}
		}
		
		private static string GetTopLeftCell(int rowIndex, int colIndex)
		{
			string topLeftColumn = ExcelExporter.GetExcelColumnNameFromColumnIndex(colIndex);
			// Converts the zero-based row index to the one-based row number used in cell
			// references.
			string topLeftRow = $"{rowIndex + 1}";
			
			return topLeftColumn + topLeftRow;
		}
		
		private void AddTopLeftCellInSheetView(SheetView sheetView)
		{
			// The view starts past the rows beyond the limit. For example, 25 frozen rows give
			// zero-based row 5, which is row 6 in the sheet. An axis within its limit scrolls to
			// its last frozen line, and for a count of 0 this gives index 0.
			int rowIndex = this.frozenRowCount > LimitVisibleFrozenRows ? this.frozenRowCount - LimitVisibleFrozenRows : (this.frozenRowCount > 0 ? this.frozenRowCount - 1 : 0);
			int colIndex = this.frozenColumnCount > LimitVisibleFrozenColumns ? this.frozenColumnCount - LimitVisibleFrozenColumns : (this.frozenColumnCount > 0 ? this.frozenColumnCount - 1 : 0);
			
			sheetView.TopLeftCell = GetTopLeftCell(rowIndex, colIndex);
		}
	}
}
