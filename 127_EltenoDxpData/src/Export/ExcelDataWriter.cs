/*
 * Exports columns of a data table, or of a row reader, into a one-sheet Excel workbook built with
 * XlsIO and saved to the given stream. Both WriteCore overloads set the same workbook defaults and
 * build three index-aligned lists: value cursors, data types and header names. Entry i in each
 * list becomes sheet column i + 1. WriteHeader fills sheet row 1, and WriteData fills rows from 2
 * onward through a RowEnumerator, so the table cursor and the row reader share one loop.
 * AddFormats then applies date and time number formats to the filled rows.
 */
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.IO;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using static Elteno.Dxp.Data.DataValueCursor;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using static Elteno.Dxp.Data.Export.DataWriter;

namespace Elteno.Dxp.Data.Export {
	/// <summary>
	/// Each instance is fixed to one workbook version, which also sets its column and row caps.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ExcelDataWriter : DataWriter {
		/// <summary>
		/// AddFormats applies DateFormat to Date columns, TimeFormat to Time columns and
		/// DateTimeFormat to every other time type.
		/// </summary>
		const string DateFormat = "m/d/yyyy";
		const string DateTimeFormat = "yyyy/mm/dd hh:mm:ss";
		const string TimeFormat = "[$-F400]h:mm:ss AM/PM";

		readonly ExcelVersion excelVersion;

		internal ExcelDataWriter(ExcelVersion excelVersion) {
			this.excelVersion = excelVersion;
		}

		internal override bool HasLimitations { get { return true; } }
		/// <summary>
		/// Caps the exported column count: 256 for the 97-2003 format, 16384 for 2007, and 0 for
		/// any other version.
		/// </summary>
		internal override int MaxColumns {
			get {
				if (excelVersion == ExcelVersion.Excel97to2003) {
					return 256;
				}
				else if (excelVersion == ExcelVersion.Excel2007) {
					return 16384;
				}
				return 0;
			}
		}
		/// <summary>
		/// Counts sheet rows including the header, because WriteData compares the sheet row index
		/// against it; a value of 0 stops the loop after the first data row.
		/// </summary>
		internal override int MaxRows {
			get {
				if (excelVersion == ExcelVersion.Excel97to2003) {
					return 65536;
				}
				else if (excelVersion == ExcelVersion.Excel2007) {
					return 1048576;
				}
				return 0;
			}
		}

		protected override void WriteCore(Stream stream, DataTable dataTable, IEnumerable<int> rowIndexes, IEnumerable<string> columnNames) {

			using (ExcelEngine excelEngine = new ExcelEngine()) {
				IApplication application = excelEngine.Excel;
				application.SheetsInNewWorkbook = 1;
				application.StandardFont = "Arial";
				application.StandardFontSize = 10;
				application.StandardWidth = 9.140625;
				application.DefaultVersion = excelVersion;
				IWorkbook workbook = application.Workbooks.Create();
				IWorksheet worksheet = workbook.Worksheets[0];

				var columns = new List<DataValueCursor>();
				var dataTypeList = new List<DataType>();
				var properNameList = new List<string>();

				// Names not found in the table are skipped. Binary columns are also left out, so
				// later names can still fill the cap.
				foreach (string columnName in columnNames) {

					DataColumn column = null;

					if (dataTable.Columns.TryGetValue(columnName, out column)) {
						if (!DataType.Binary.Equals(column.DataType)) {
							columns.Add(Create(column));
							dataTypeList.Add(column.Properties.DataType);
							properNameList.Add(column.Name);
						}
						// The cap is checked only after a matching name, so with the xls format
						// and 300 usable columns only the first 256 are kept.
						if (columns.Count >= MaxColumns) {
							break;
						}
					}
				}

				// The cursors are bound to the table and row iteration is restricted to the given
				// row indexes.
				DataRowCursorBuilder dataRowCursorBuilder = new DataRowCursorBuilder(dataTable);
				dataRowCursorBuilder.Add(columns.ToArray());
				dataRowCursorBuilder.WhereOrderedEnumerable(rowIndexes);

				// The row cursor is disposed before SaveAs; by then the worksheet already holds
				// all the written values.
				using (DataRowCursor2 dataRowCursor = dataRowCursorBuilder.Build()) {
					RowEnumerator rowEnumerator = new DataRowCursorRowEnumerator(dataRowCursor);
					WriteHeader(worksheet, properNameList);
					WriteData(worksheet, rowEnumerator, columns.ToArray(), dataTypeList, DataType.TimeSpan.InvariantFormatter);
				}
				workbook.SaveAs(stream);
				workbook.Close();
			}
		}

		/// <summary>
		/// Unlike the table path, every column of the given collection is taken, with no binary
		/// filter, and the header text comes from the column name's string form.
		/// </summary>
		protected override void WriteCore(Stream stream, DataRowReader dataRowReader, DataRowReaderColumnCollection columns) {

			using (ExcelEngine excelEngine = new ExcelEngine()) {
				IApplication application = excelEngine.Excel;
				application.SheetsInNewWorkbook = 1;
				application.StandardFont = "Arial";
				application.StandardFontSize = 10;
				application.StandardWidth = 9.140625;
				application.DefaultVersion = excelVersion;
				IWorkbook workbook = application.Workbooks.Create();
				IWorksheet worksheet = workbook.Worksheets[0];

				var cursorList = new List<DataValueCursor>();
				var dataTypeList = new List<DataType>();
				var properNameList = new List<string>();
				var formatterList = new List<IDataFormatter>();

				foreach (DataRowReaderColumn column in columns) {
					cursorList.Add(column.Cursor);
					dataTypeList.Add(column.DataType);
					properNameList.Add(column.Name.ToString());

					// The cap is checked after adding, so exactly MaxColumns cursors, types and
					// names stay aligned.
					if (cursorList.Count >= MaxColumns)
						break;

					if (column.DataType == DataType.TimeSpan)
						formatterList.Add(column.Properties.Formatter);
				}

				DataValueCursor[] cursors = cursorList.ToArray();
				// Advancing the reader moves every column cursor to the next row.
				RowEnumerator rowEnumerator = new DataRowReaderRowEnumerator(dataRowReader);

				WriteHeader(worksheet, properNameList);
				WriteData(worksheet, rowEnumerator, cursors, dataTypeList, DataType.TimeSpan.InvariantFormatter);
				workbook.SaveAs(stream);
				workbook.Close();
			}
		}

		protected override bool CanWriteFromReaderCore() {
			return true;
		}

		/// <summary>
		/// Sheet cells are 1-based, so header i goes to row 1, column i + 1.
		/// </summary>
		static void WriteHeader(IWorksheet worksheet, List<string> columnNames) {
			for (int i = 0; i < columnNames.Count; ++i) {
				worksheet.Range[1, i + 1].Text = columnNames[i];
			}
		}

		void WriteData(IWorksheet worksheet, RowEnumerator rowEnumerator, DataValueCursor[] cursors, List<DataType> dataTypeList
            , IDataFormatter timeSpanFormatter) {
			// Row 1 holds the header, so data starts at row 2; cells whose value is not valid are
			// left empty.
			int rowIndex = 2;
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_SpreadSheetDataWriter, new SimpleIndeterminateProgressFormatterWithThousandsSeparator(Resources.Progress_SpreadSheetDataWriter), delegate () {
				while (rowEnumerator.MoveNext()) {
					for (int i = 0; i < cursors.Length; ++i) {
						if (cursors[i].CurrentDataValue.HasValidValue) {

							if (cursors[i] is DataValueCursor<string>) {
								string text = ((DataValueCursor<string>)cursors[i]).CurrentValue;
								if (text.Length > 0) {
									char firstChar = text[0];
									// A text beginning with an apostrophe or an equals sign gets
									// one more apostrophe in front, so "=A1" is written as "'=A1".
									if (firstChar == '\'' || firstChar == '=') {
										text = "'" + text;
									}
								}
								worksheet.Range[rowIndex, i + 1].Text = text;
							}
							else if (cursors[i] is DataValueCursor<int>)
								worksheet.Range[rowIndex, i + 1].Number = ((DataValueCursor<int>)cursors[i]).CurrentValue;
							else if (cursors[i] is DataValueCursor<long>)
								worksheet.Range[rowIndex, i + 1].Number = ((DataValueCursor<long>)cursors[i]).CurrentValue;
							else if (cursors[i] is DataValueCursor<double>)
								worksheet.Range[rowIndex, i + 1].Number = ((DataValueCursor<double>)cursors[i]).CurrentValue;
							else if (cursors[i] is DataValueCursor<float>)
								worksheet.Range[rowIndex, i + 1].Number = ((DataValueCursor<float>)cursors[i]).CurrentValue;
							else if (cursors[i] is DataValueCursor<bool>)
								worksheet.Range[rowIndex, i + 1].Boolean = ((DataValueCursor<bool>)cursors[i]).CurrentValue;
							else if (cursors[i] is DataValueCursor<DateTime>) {
								DateTime dateTime = ((DataValueCursor<DateTime>)cursors[i]).CurrentValue;

								// Time values are moved onto 1899-12-31, keeping hour, minute,
								// second and millisecond, so only the time of day is stored.
								if (dataTypeList[i] == DataType.Time)
									dateTime = new DateTime(1899, 12, 31, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
								else if (dateTime.Year < 1900) {
									// Excel has trouble handling dates before years earlier than 1900, so instead we will write the formatted text.
									worksheet.Range[rowIndex, i + 1].Text = "#" + dateTime.ToString(Localization.CurrentCulture);
									// This moves on to the next column, so the DateTime assignment
									// below is skipped only for this cell.
									continue;
								}
								worksheet.Range[rowIndex, i + 1].DateTime = dateTime;
							}
							else if (cursors[i] is DataValueCursor<TimeSpan>) {
								TimeSpan timeSpan = ((DataValueCursor<TimeSpan>)cursors[i]).CurrentValue;
								// TimeSpan values are written as text using the passed-in
								// formatter, which both callers set to the invariant TimeSpan
								// formatter.
								worksheet.Range[rowIndex, i + 1].Text = timeSpanFormatter.Format(timeSpan);
							}
							else if (cursors[i] is DataValueCursor<decimal>)
								worksheet.Range[rowIndex, i + 1].Number = Convert.ToDouble(((DataValueCursor<decimal>)cursors[i]).CurrentValue);
						}
					}

					// Cancellation and progress are handled once per exported row.
					ProgressService.CurrentProgress.CheckCancel();
					ProgressService.CurrentProgress.TryReportProgress();

					// With the xls format, the last row written is sheet row 65536. The index then
					// becomes 65537, which exceeds the cap, so at most 65535 data rows are
					// written. After the loop, rowIndex is one past the last written row.
					if (++rowIndex > MaxRows)
						break;
				}
			});

			// AddFormats relies on rowIndex being one past the last data row to size the ranges it
			// formats.
			AddFormats(worksheet, dataTypeList, rowIndex);
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_ExcelDataWriter_PreparingDataForExport);
		}

		static void AddFormats(IWorksheet worksheet, List<DataType> dataTypeList, int rowIndex) {
			// When rowIndex is still 2, no data rows were written and no formats are set.
			// Otherwise each time-typed column gets a format over rows 2 to rowIndex - 1.
			if (rowIndex > 2) {
				for (int columnIndex = 1; columnIndex <= dataTypeList.Count; ++columnIndex) {
					DataType dataType = dataTypeList[columnIndex - 1];
					if (dataType.IsTime) {
						IRange range = worksheet.Range[2, columnIndex, rowIndex - 1, columnIndex];

						if (dataType == DataType.Time) {
							range.NumberFormat = TimeFormat;
						}
						else if (dataType == DataType.Date) {
							range.NumberFormat = DateFormat;
						}
						else {
							range.NumberFormat = DateTimeFormat;
						}
					}
				}
			}
		}
    }
}
