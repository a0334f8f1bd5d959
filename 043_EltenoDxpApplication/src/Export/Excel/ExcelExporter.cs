using System.Collections.Generic;
using System.IO;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using Sheet = DocumentFormat.OpenXml.Spreadsheet.Sheet;


namespace Elteno.Dxp.Application.Export.Excel {
	/// <summary>
	/// Extends DOM with an additional function that exports row based visualizations 
	/// and transforms them into Excel compatible SpreadSheetML grid view data.
	/// </summary>
	internal static class ExcelExporter {


		/// <summary>
		/// The disposables scope keeps layout helpers alive until the workbook is written; any
		/// other visualization type leaves the layout null and ends as an exception result.
		/// </summary>
		public static ExcelExportReport ExportToExcel<T>(this T tabularVisualization, Stream stream) where T : Visualization, IExportableTabularVisualization {
			Robustness.ValidateArgumentNotNull("tabularVisualization", tabularVisualization);

			using (ExcelExportReport.Create(out var report)) {
				IReadonlyTableLayout tableLayout = null;
				using (var dispoables = new Disposables()) {
					//
					// Check if visualization is TablePlot or CrossTablePlot first.
					//
					if (tabularVisualization is TablePlot tablePlot) {
						tableLayout = tablePlot.CreateLayoutInternal(new AsyncRenderingHelper().DisposeUsing(dispoables), null);
					} else if (tabularVisualization is CrossTablePlot crossTablePlot) {
						tableLayout = crossTablePlot.CreateLayoutInternal(null);
					} else if (tabularVisualization is SummaryTable summaryTable) {
						tableLayout = summaryTable.CreateLayoutInternal();
					} else if (tabularVisualization is GraphicalTable graphicalTable) {
						var tableArea = Box.CreatePath(ContainmentModel.VisualContent, graphicalTable);
						var cellProducerCollection = new MiniatureVisualizationCellProducerCollection(graphicalTable.Columns).DisposeUsing(dispoables); // This class must be disposed because it is the one that has the background thread that generates the "images"
						tableLayout = new GraphicalTableLayout(graphicalTable, cellProducerCollection, tableArea, GraphicalTableLayout.CreateDefaultLayoutOptions(graphicalTable, true, true, true, 10000));
						// Waits so the miniature images exist before cells are enumerated.
						cellProducerCollection.WaitForCurrentJobsToFinish();
					}
					//
					// Generate report
					//
					try {
						if (tableLayout == null) {
							throw ExceptionHelper.NotSupported($"Excel export of {tabularVisualization.TypeId} is not supported");
						} else {
							if (!CreateSpreadsheetWorkbook(tableLayout, stream, Properties.Resources.ExcelExport_DefaultSheetTitle)) {
								return report.WithResult(ExcelExportReport.Status.Aborted);
							}
						}
					} catch (System.Exception exception) {
						return report.WithException(exception);
					}
					return report.WithResult(ExcelExportReport.Status.Success);
				}
			}
		}

		/// <summary>
		/// Zero-based index to bijective base-26 letters: 0 -&gt; A, 25 -&gt; Z, 26 -&gt; AA, 701
		/// -&gt; ZZ. A remainder of 0 means Z, and the quotient is decreased by one to borrow.
		/// </summary>
		public static string GetExcelColumnNameFromColumnIndex (int columnIndex) {
			int dividend = columnIndex + 1;
			string columnName = string.Empty;
			while (dividend > 0) {
				int modulo = dividend % 26;
				if (modulo == 0) {
					columnName += "Z";
					dividend = (dividend / 26) - 1;
				} else {
					columnName += (char)(modulo - 1 + 'A');
					dividend /= 26;
				}
			}

			return string.Join(string.Empty, columnName.Reverse());
		}

		public static void WriteTemplateTo (Stream stream) {
			// When running from a source checkout, the template is read from its folder so that it can be 
			// edited and debugged without having to recompile Elteno.
			const string templatePath = "src/Application/Resources/TemplateSpreadsheet";
			if (InternalIOUtilities.TryGetSourceCheckoutRootFolder(templatePath.Replace('/', Path.DirectorySeparatorChar), out string rootFolder)) {
				using (var zipWriter = new ZipWriter(stream, true)) {
					foreach (var filePath in Directory.GetFiles(rootFolder, "*.*", SearchOption.AllDirectories)) {
						// Entry names are the paths relative to the template folder, so the
						// package structure matches the folder structure.
						string zipEntryPath = filePath.Replace(rootFolder, string.Empty).TrimStart(Path.DirectorySeparatorChar);
						using (var entryStream = zipWriter.Stream4Entry(zipEntryPath))
						using (var fileStream = File.OpenRead(filePath)) {
							fileStream.CopyTo(entryStream);
						}
					}
				}
			} else {
				// Otherwise the template embedded in the resources is used.
				stream.Write(Properties.Resources.TemplateSpreadsheet, 0, Properties.Resources.TemplateSpreadsheet.Length);
			}
		}

		/// <summary>
		/// Computes the column width in "characters" to match the column width on the rendered Elteno column which is in pixels.
		/// </summary>
		private static DoubleValue ComputeColumnWidth (int columnWidth) {
			// Pixels to Excel character widths at 7.5 pixels per character: 75 px -> 10, 100 px ->
			// 13.33.
			return System.Math.Round((columnWidth * 10D / 75D), 2);
		}

		/// <summary>
		/// Builds the whole package in memory and copies it to the output only after the document
		/// is closed and saved; returns false when enumeration was canceled, though partial output
		/// is still written.
		/// </summary>
		private static bool CreateSpreadsheetWorkbook(IReadonlyTableLayout layout, Stream stream, string sheetTitle) {
			using (var memoryStream = new ChunkedMemoryStream()) {
				bool result;
				// Load a pre-made Spreadsheet file which makes it possible to keep the layout of the document flexible.
				WriteTemplateTo(memoryStream);
				// The template write leaves the position at the end, so it has to be rewound
				// before opening.
				memoryStream.Position = 0;

				// Open the document for editing.
				using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(memoryStream, true)) {
					// Update package properties
					UpdateSpreadsheetProperties(spreadsheetDocument);

					// Work with the workbook
					WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart.ValidateNotNull();
					Workbook workbook = workbookPart.Workbook.ValidateNotNull();

					// The template currently contains a default sheet, which is used by the export.
					// This means that we need to modify the sheet name and cells.
					WorksheetPart worksheetPart = workbookPart.GetFirstPartNotNull<WorksheetPart>();
					Worksheet worksheet = worksheetPart.Worksheet.ValidateNotNull();

					// Sheet2 is the template work sheet, with the SheetData node prepared, so we only need to insert the rows and cells.
					workbook.Sheets.GetFirstChildNotNull<Sheet>().Name = EnsureTitleMaxLength(sheetTitle);

					ExcelStyleSheetBuilder styleSheetBuilder = new ExcelStyleSheetBuilder(workbookPart.WorkbookStylesPart.ValidateNotNull().Stylesheet.ValidateNotNull(), layout);
					// The template must not already have a Columns element, because a second one
					// would be added below.
					worksheet.ValidateNoChildOfType<Columns>();

					// Generate the columns
					Columns columns = GenerateColumns(layout, styleSheetBuilder);

					// Generate rows and cells
					SheetData sheetData = worksheet.GetFirstChildNotNull<SheetData>();
					// The columns must be inserted BEFORE the sheetData, or the sheet will not render correctly in Excel and freeze/crash.
					worksheet.InsertBefore(columns, sheetData);

					IExcelCellBuilder[] builders = new IExcelCellBuilder[] {
						new CellBuilder(styleSheetBuilder),
						new HyperlinksBuilder(worksheetPart),
						new MergeCellsBuilder(worksheet),
						new ImageBuilder(worksheetPart),
						new PaneBuilder(worksheet, layout.FrozenRowCount, layout.FrozenColumnCount),
					};
					// Builders only collect state per cell; Build writes their parts after all
					// cells are seen, so they must be called in this order.
					result = EnumerateCells(sheetData, layout, builders);
					foreach (var builder in builders) {
						builder.Build();
					}
				}

				// Write results to output.
				memoryStream.Position = 0;
				memoryStream.CopyTo(stream);
				return result;
			}
		}

		private static string EnsureTitleMaxLength (string title) {
			// Sheet title has a max length and do not support some characters, so shorted the title.
			title = title.Replace(":", " ");
			// Colons are replaced and the title is cut to 31 characters, so a 40-character title
			// keeps its first 31.
			return (string.IsNullOrEmpty(title)) ? title : title.Substring(0, System.Math.Min(31, title.Length));
		}

		private static bool EnumerateCells(SheetData sheetData, IReadonlyTableLayout layout, params IExcelCellBuilder[] builders) {
			int rowCount = layout.RowCountExcelCompatible();
			int columnCount = layout.ColumnCountExcelCompatible();
			if (rowCount < 1 || columnCount < 1) {
				return true;
			}
			// Fetches about 1024 cells per batch: with 10 columns each range covers 102 rows, and
			// with 2000 columns it covers a single row.
			int indexResetThreshold = System.Math.Max(1024, columnCount) / System.Math.Max(1, columnCount);
			using (ProgressService.CurrentProgress.BeginSubtask(Properties.Resources.ExcelExportToolProgressRowsTitle, rowCount, Properties.Resources.ExcelExportToolProgressRowsMessage)) {
				bool wasCanceled = false;
				int rowIndex = 0;
				for (int targetRowIndex = 0; targetRowIndex < rowCount; ) {
					// Range bounds are inclusive, so this batch spans threshold + 1 rows, and the
					// next batch starts after maximumRowIndex.
					int maximumRowIndex = System.Math.Min(targetRowIndex + indexResetThreshold, rowCount - 1);
					CellRange range = new CellRange(targetRowIndex, 0, maximumRowIndex, columnCount - 1);
					int columnIndex = 0;
					Row row = null;
					try {
						foreach (var tableCell in layout.GetCells(range)) {
							if (row == null) {
								// Row heights are converted from 96-dpi pixels to points, so 20 px
								// becomes 15 pt; Excel rows are numbered from one.
								row = new Row { RowIndex = (uint)rowIndex + 1, Height = layout.GetRowHeight(rowIndex) * (72D / 96D), CustomHeight = true };
								sheetData.Append(row);
								ProgressService.CurrentProgress.TryReportProgress();
							}
							foreach (var builder in builders) {
								builder.VisitCell(tableCell, row, rowIndex, columnIndex);
							}
							// Cells arrive row by row, so the row changes after every columnCount
							// cells, and this counter continues across batches.
							if(++columnIndex == columnCount) {
								columnIndex = 0;
								rowIndex++;
								row = null;
							}
						}
					} catch (ProgressCanceledException) {
						wasCanceled = true;
						break;
					}
					targetRowIndex = maximumRowIndex + 1;
				}
				return !wasCanceled;
			}
		}

		/// <summary>
		/// Columns can have width and also a style that makes it do a style for all cells in each column (without having to enumerate the cells themselves)
		/// </summary>
		private static Columns GenerateColumns(IReadonlyTableLayout layout, ExcelStyleSheetBuilder styleSheetBuilder) {
			Columns columns = new Columns();
			using (ProgressService.CurrentProgress.BeginSubtask(Properties.Resources.ExcelExportToolProgressColumnsTitle, layout.ColumnCountExcelCompatible(), Properties.Resources.ExcelExportToolProgressColumnsMessage)) {
				for (int columnIndex = 0; columnIndex < layout.ColumnCountExcelCompatible(); columnIndex++) {
					if (ProgressService.CurrentProgress.IsCanceled()) {
						break;
					}
					uint columnNumber = (uint)columnIndex + 1;
					columns.Append(new Column {
						BestFit = true,
						Min = columnNumber,
						Max = columnNumber, // "Inclusive" (this column only)
						Width = ComputeColumnWidth(layout.GetColumnWidth(columnIndex)),
						CustomWidth = true,
						Style = styleSheetBuilder.BackgroundStyleIndex
					});
					ProgressService.CurrentProgress.TryReportProgress();
				}

				// If there's more rows/columns than the maximum storable <emphasis>rows</emphasis> or <emphasis>columns</emphasis> then don't bother -- Excel will already throw an exception.
				if (layout.ColumnCountExcelCompatible() < ExcelTableLayoutExtensions.ExcelMaxCols) {
					columns.Append(new Column {
						Min = (uint)layout.ColumnCountExcelCompatible() + 1,
						Max = (uint)ExcelTableLayoutExtensions.ExcelMaxCols, // "Inclusive" (all subsequent columns)
						Width = 9.01,
						Style = styleSheetBuilder.BackgroundStyleIndex
					});
				}
				return columns;
			}
		}

		private static void UpdateSpreadsheetProperties(SpreadsheetDocument spreadsheetDocument) {
			var packageProperties = spreadsheetDocument.PackageProperties;
			// Falls back to an empty creator name when there is no application thread.
			var appInstanceName = ApplicationThread.ApplicationThreadOfCurrentThread?.ApplicationThreadSettings.DisplayName ?? string.Empty;
			var now = System.DateTime.Now;
			packageProperties.Created = now;
			packageProperties.Creator = appInstanceName;
			packageProperties.Modified = now;
			packageProperties.LastModifiedBy = appInstanceName;
		}
	}
}
