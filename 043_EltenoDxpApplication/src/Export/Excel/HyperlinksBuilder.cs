/*
 * Collects cell links while cells are visited, then writes them to the worksheet. VisitCell
 * records each non-empty link under its cell reference. Build, called after visiting, adds a
 * relationship and a hyperlink element per link and places them right after the sheet data.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Application.Export.Excel
{
    internal sealed class HyperlinksBuilder : IExcelCellBuilder
    {
        private readonly Dictionary<string, string> links = new Dictionary<string, string>();
        private readonly WorksheetPart worksheetPart;

        public HyperlinksBuilder(WorksheetPart worksheetPart)
        {
            this.worksheetPart = worksheetPart;
        }

        public void Build()
        {
            if (this.links.Count == 0)
            {
                return;
            }

            var excelHyperlinks = new Hyperlinks();

            var hyperlinkCounter = 0;
            foreach (var link in this.links)
            {
                // The same generated id ties each hyperlink element to its relationship, so the
                // two must stay paired.
                var rId = string.Format("sfLink{0}", hyperlinkCounter++);
                excelHyperlinks.Append(new Hyperlink()
                {
                    Reference = link.Key,
                    Id = rId
                });
                this.worksheetPart.AddHyperlinkRelationship(new Uri(link.Value, UriKind.RelativeOrAbsolute), true, rId);
            }

            Worksheet excelWorksheet = this.worksheetPart.Worksheet;
            excelWorksheet.InsertAfter(excelHyperlinks, excelWorksheet.GetFirstChildNotNull<SheetData>());
        }

        public void VisitCell(TableCell cell, Row excelRow, int rowIndex, int columnIndex)
        {
            if (!string.IsNullOrEmpty(cell.Link))
            {
                // Row indexes are zero-based here, so row index 4 becomes row number 5 in the
                // reference.
                var cellId = string.Format("{0}{1}", ExcelExporter.GetExcelColumnNameFromColumnIndex(columnIndex), rowIndex + 1);
                // A second link for the same cell throws, because Dictionary.Add rejects duplicate
                // keys.
                this.links.Add(cellId, cell.Link.ReplaceInvalidXmlChars());
            }
        }
    }
}
