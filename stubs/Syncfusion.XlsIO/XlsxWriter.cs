// Part of the stand-in for Syncfusion.XlsIO: writes the stand-in's worksheets as an .xlsx workbook
// through DocumentFormat.OpenXml. Each distinct number format gets a cell format in the stylesheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Syncfusion.XlsIO
{
	static class XlsxWriter
	{
		internal static void Write(Stream stream, WorkbookImpl workbook)
		{
			var buffer = new MemoryStream();
			using (var document = SpreadsheetDocument.Create(buffer, SpreadsheetDocumentType.Workbook))
			{
				WorkbookPart workbookPart = document.AddWorkbookPart();
				workbookPart.Workbook = new Workbook();
				var formats = new List<string>();
				foreach (var sheet in workbook.Sheets)
				{
					foreach (var cell in sheet.Cells.Values)
					{
						if (cell.NumberFormat != null && !formats.Contains(cell.NumberFormat))
						{
							formats.Add(cell.NumberFormat);
						}
					}
				}
				var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
				stylesPart.Stylesheet = BuildStylesheet(workbook.Application, formats);
				var sheets = workbookPart.Workbook.AppendChild(new Sheets());
				uint sheetId = 1;
				foreach (var sheet in workbook.Sheets)
				{
					var part = workbookPart.AddNewPart<WorksheetPart>();
					var sheetData = new SheetData();
					foreach (var rowGroup in sheet.Cells.Where(c => !c.Value.IsEmpty).GroupBy(c => WorksheetImpl.Row(c.Key)).OrderBy(g => g.Key))
					{
						var row = new Row { RowIndex = (uint)rowGroup.Key };
						foreach (var entry in rowGroup.OrderBy(c => WorksheetImpl.Column(c.Key)))
						{
							row.AppendChild(BuildCell(entry.Value, rowGroup.Key, WorksheetImpl.Column(entry.Key), formats));
						}
						sheetData.AppendChild(row);
					}
					part.Worksheet = new Worksheet(sheetData);
					sheets.AppendChild(new Sheet { Id = workbookPart.GetIdOfPart(part), SheetId = sheetId++, Name = sheet.Name });
				}
			}
			buffer.Position = 0;
			buffer.CopyTo(stream);
		}

		static Cell BuildCell(CellData data, int row, int column, List<string> formats)
		{
			var cell = new Cell { CellReference = ColumnName(column) + row.ToString(CultureInfo.InvariantCulture) };
			if (data.NumberFormat != null)
			{
				cell.StyleIndex = (uint)(formats.IndexOf(data.NumberFormat) + 1);
			}
			if (data.Formula != null)
			{
				cell.CellFormula = new CellFormula(data.Formula);
			}
			switch (data.Value)
			{
				case string s:
					// Strings go inline in each cell rather than into a shared-string table, which
					// is where Excel and XlsIO write them. Excel reads both forms.
					cell.DataType = CellValues.InlineString;
					cell.InlineString = new InlineString(new Text(s) { Space = SpaceProcessingModeValues.Preserve });
					break;
				case double d:
					cell.CellValue = new CellValue(d.ToString("R", CultureInfo.InvariantCulture));
					break;
				case bool b:
					cell.DataType = CellValues.Boolean;
					cell.CellValue = new CellValue(b ? "1" : "0");
					break;
				case DateTime dt:
					cell.CellValue = new CellValue(dt.ToOADate().ToString("R", CultureInfo.InvariantCulture));
					break;
				case null when data.Error != null:
					cell.DataType = CellValues.Error;
					cell.CellValue = new CellValue(data.Error);
					break;
			}
			return cell;
		}

		static string ColumnName(int column)
		{
			string name = string.Empty;
			for (; column > 0; column = (column - 1) / 26)
			{
				name = (char)('A' + (column - 1) % 26) + name;
			}
			return name;
		}

		static Stylesheet BuildStylesheet(ApplicationImpl application, List<string> formats)
		{
			var numberingFormats = new NumberingFormats();
			var cellFormats = new CellFormats(new CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 });
			for (int i = 0; i < formats.Count; i++)
			{
				uint id = (uint)(164 + i);
				numberingFormats.AppendChild(new NumberingFormat { NumberFormatId = id, FormatCode = formats[i] });
				cellFormats.AppendChild(new CellFormat { NumberFormatId = id, FontId = 0, FillId = 0, BorderId = 0, ApplyNumberFormat = true });
			}
			numberingFormats.Count = (uint)formats.Count;
			cellFormats.Count = (uint)(formats.Count + 1);
			var font = new Font(new FontSize { Val = application.StandardFontSize }, new FontName { Val = application.StandardFont });
			return new Stylesheet(
				numberingFormats,
				new Fonts(font) { Count = 1 },
				new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }), new Fill(new PatternFill { PatternType = PatternValues.Gray125 })) { Count = 2 },
				new Borders(new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder())) { Count = 1 },
				cellFormats);
		}
	}
}
