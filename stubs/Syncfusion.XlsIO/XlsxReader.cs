// Part of the stand-in for Syncfusion.XlsIO: reads an .xlsx workbook into the stand-in's worksheets
// through DocumentFormat.OpenXml. Numbers with a date format become DateTime values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Syncfusion.XlsIO
{
	static class XlsxReader
	{
		internal static void Read(Stream stream, WorkbookImpl workbook)
		{
			SpreadsheetDocument document;
			try
			{
				document = SpreadsheetDocument.Open(stream, false);
			}
			catch (Exception exception) when (exception is InvalidDataException || exception is DocumentFormat.OpenXml.Packaging.OpenXmlPackageException || exception is System.Xml.XmlException)
			{
				throw new FormatException("The stream is no Excel workbook.", exception);
			}
			using (document)
			{
				WorkbookPart workbookPart = document.WorkbookPart ?? throw new FormatException("The package holds no workbook.");
				// InnerText joins all text below the item, phonetic runs (rPh) included, which
				// Excel leaves out of the value it shows.
				var sharedStrings = workbookPart.SharedStringTablePart?.SharedStringTable?.Elements<SharedStringItem>().Select(i => i.InnerText).ToList() ?? new List<string>();
				var dateStyles = DateStyles(workbookPart.WorkbookStylesPart?.Stylesheet);
				foreach (Sheet sheet in workbookPart.Workbook.Sheets?.Elements<Sheet>() ?? Enumerable.Empty<Sheet>())
				{
					WorksheetImpl target = workbook.AddSheet(sheet.Name?.Value ?? string.Empty);
					if (!(workbookPart.GetPartById(sheet.Id) is WorksheetPart part))
					{
						continue;
					}
					// A row or a cell without its reference (r), which the format allows, follows
					// the one before it.
					int row = 0, column = 0;
					Row lastRow = null;
					foreach (Cell cell in part.Worksheet.Descendants<Cell>())
					{
						if (cell.Parent is Row parent && parent != lastRow)
						{
							lastRow = parent;
							row = parent.RowIndex != null ? (int)parent.RowIndex.Value : row + 1;
							column = 0;
						}
						if (cell.CellReference != null)
						{
							ParseReference(cell.CellReference.Value, out row, out column);
						}
						else
						{
							column++;
						}
						var data = new CellData();
						data.Formula = cell.CellFormula?.Text;
						uint style = cell.StyleIndex?.Value ?? 0;
						string text = cell.CellValue?.Text;
						CellValues type = cell.DataType?.Value ?? CellValues.Number;
						if (type == CellValues.InlineString)
						{
							data.Value = cell.InlineString?.InnerText;
						}
						else if (text == null)
						{
						}
						else if (type == CellValues.SharedString)
						{
							int index = int.Parse(text, CultureInfo.InvariantCulture);
							data.Value = index < sharedStrings.Count ? sharedStrings[index] : string.Empty;
						}
						else if (type == CellValues.String)
						{
							data.Value = text;
						}
						else if (type == CellValues.Boolean)
						{
							data.Value = text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
						}
						else if (type == CellValues.Error)
						{
							data.Error = text;
						}
						else if (type == CellValues.Date)
						{
							data.Value = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
						}
						else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
						{
							// Serial numbers are always converted with the 1900 date system. In a
							// workbook set to the 1904 system (workbookPr date1904), which Excel
							// and XlsIO honour, dates come out 1462 days early here.
							data.Value = dateStyles.Contains(style) ? (object)DateTime.FromOADate(number) : number;
						}
						if (!data.IsEmpty)
						{
							target.Cells[WorksheetImpl.Key(row, column)] = data;
						}
					}
				}
			}
		}

		static void ParseReference(string reference, out int row, out int column)
		{
			column = 0;
			int i = 0;
			for (; i < reference.Length && char.IsLetter(reference[i]); i++)
			{
				column = column * 26 + (char.ToUpperInvariant(reference[i]) - 'A' + 1);
			}
			row = int.Parse(reference.Substring(i), CultureInfo.InvariantCulture);
		}

		/// <summary>The indexes of the cell formats whose number format shows a date or time.</summary>
		static HashSet<uint> DateStyles(Stylesheet stylesheet)
		{
			var result = new HashSet<uint>();
			if (stylesheet?.CellFormats == null)
			{
				return result;
			}
			var custom = new Dictionary<uint, string>();
			foreach (NumberingFormat format in stylesheet.NumberingFormats?.Elements<NumberingFormat>() ?? Enumerable.Empty<NumberingFormat>())
			{
				if (format.NumberFormatId != null)
				{
					custom[format.NumberFormatId.Value] = format.FormatCode?.Value ?? string.Empty;
				}
			}
			uint index = 0;
			foreach (CellFormat format in stylesheet.CellFormats.Elements<CellFormat>())
			{
				uint id = format.NumberFormatId?.Value ?? 0;
				if ((id >= 14 && id <= 22) || (id >= 45 && id <= 47) || (custom.TryGetValue(id, out string code) && IsDateFormat(code)))
				{
					result.Add(index);
				}
				index++;
			}
			return result;
		}

		/// <summary>True when a format code has date or time parts outside quoted text and brackets.</summary>
		internal static bool IsDateFormat(string code)
		{
			bool quoted = false, bracket = false;
			foreach (char c in code)
			{
				if (c == '"') quoted = !quoted;
				else if (!quoted && c == '[') bracket = true;
				else if (!quoted && c == ']') bracket = false;
				else if (!quoted && !bracket && "dmyhsDMYHS".IndexOf(c) >= 0) return true;
			}
			return false;
		}
	}
}
