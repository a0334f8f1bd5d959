/*
 * Collects the ranges of merged cells while cells are visited, then writes them as one MergeCells
 * element placed straight after SheetData when Build runs. A range is recorded only from its
 * upper-left cell, so each range appears once. If no cell spans a range, Build adds nothing.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Elteno.Dxp.Application.Export.Excel
{
	internal sealed class MergeCellsBuilder : IExcelCellBuilder
	{
		private readonly Worksheet worksheet;
		
		private readonly List<CellRange> ranges = new List<CellRange>();
		
		public MergeCellsBuilder(Worksheet worksheet)
		{
			this.worksheet = worksheet;
		}
		
		public void Build()
		{
			if (ranges.Count == 0)
			{
				return;
			}
			
			MergeCells mergeCells = new MergeCells();
			
			foreach (CellRange range in ranges)
			{
				mergeCells.Append(new OpenXmlElement[] { new MergeCell {
						Reference = GetExcelRangeFromEltenoRange(range)
					} });
			}
			
			// Raises an exception if the worksheet has no SheetData to insert after.
			worksheet.InsertAfter(mergeCells, worksheet.GetFirstChildNotNull<SheetData>());
		}
		
		public void VisitCell(TableCell cell, Row excelRow, int rowIndex, int columnIndex)
		{
			if (cell.SpansMultipleCells && cell.IsUpperLeftInRange)
			{
				ranges.Add(cell.Range);
			}
		}
		
		private static string GetExcelRangeFromEltenoRange(CellRange cellRange)
		{
			// Cell ranges are zero-based, while spreadsheet rows are one-based, so rows 0 to 1
			// become rows 1 to 2.
			int firstRow = cellRange.FirstRowIndex + 1;
			int lastRow = cellRange.LastRowIndex + 1;
			string firstColumn = ExcelExporter.GetExcelColumnNameFromColumnIndex(cellRange.FirstColumnIndex);
			string lastColumn = ExcelExporter.GetExcelColumnNameFromColumnIndex(cellRange.LastColumnIndex);
			
			return $"{firstColumn}{firstRow}:{lastColumn}{lastRow}";
		}
	}
}
