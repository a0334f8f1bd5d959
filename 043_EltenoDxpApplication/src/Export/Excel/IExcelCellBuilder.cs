/*
 * Contract for visiting a table cell together with its target OpenXml Row and its row and column
 * indexes, plus a separate Build step.
 */
using DocumentFormat.OpenXml.Spreadsheet;

using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Application.Export.Excel
{
	internal interface IExcelCellBuilder
	{
		void Build();
		void VisitCell(TableCell cell, Row excelRow, int rowIndex, int columnIndex);
	}
}
