/*
 * Exports rows as delimited text: a header line of column names, then one line per row of
 * formatted values separated by a single character, in a chosen encoding. Both WriteCore overloads
 * follow the same order: write the header, flush, build one formatted cursor per column, then let
 * WriteData step a row enumerator and print each cursor's current text. A DefinedFormatters entry
 * for a column's name takes precedence over the column's own formatter, and whichever is chosen is
 * wrapped in an ExcelFormatter with the separator. Table exports drop binary columns entirely,
 * while reader exports keep them as empty cells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Export
{
	internal class SpreadsheetDataWriter : DataWriter
	{
		private IDictionary<string,IDataFormatter> definedFormatters;
		/// <summary>
		/// These defaults apply when a constructor leaves them unset: a tab separator and
		/// Encoding.Unicode, which is UTF-16.
		/// </summary>
		private readonly char columnSeperator = '\t';
		private readonly Encoding encoding = Encoding.Unicode;
		/// <summary>
		/// Written before every data row and never after one, so the output has no trailing line
		/// break; columns A and B with rows (1,2) and (3,4) give
		/// A&lt;tab&gt;B&lt;CRLF&gt;1&lt;tab&gt;2&lt;CRLF&gt;3&lt;tab&gt;4, ignoring anything
		/// ExcelFormatter adds around values.
		/// </summary>
		private const string RowSeparator = "\r\n";

		public SpreadsheetDataWriter()
		{}

		public SpreadsheetDataWriter(Encoding encoding) 
		{
			this.encoding = encoding;
		}

		public SpreadsheetDataWriter(char columnSeparator) {
			this.columnSeperator = columnSeparator;
		} 

		public SpreadsheetDataWriter(Encoding encoding, char columnSeparator)
		{
			this.columnSeperator = columnSeparator;
			this.encoding = encoding;
		}

		/// <summary>
		/// Set-only map from column name to formatter. Its entries override the column's own
		/// formatter when the cursors are built, and null means there are no overrides, so it must
		/// be set before a write to take effect.
		/// </summary>
		public IDictionary<string, IDataFormatter> DefinedFormatters
		{
			set { definedFormatters = value; }
		}

		protected override void WriteCore(Stream stream, DataTable dataTable, IEnumerable<int> rowIndexes, IEnumerable<string> columnNames)
		{
			Robustness.ValidateArgumentNotNull("stream", stream);
			Robustness.ValidateArgumentNotNull("dataTable", dataTable);
			Robustness.ValidateArgumentNotNull("rowIndexes", rowIndexes);
			Robustness.ValidateArgumentNotNull("columnNames", columnNames);

			var columns = new List<DataColumn>();
			var headerWrittenColumns = new List<string>();

			foreach (string columnName in columnNames)
			{
				DataColumn column = dataTable.Columns[columnName];

				// Binary columns are skipped here, so they appear in neither the header nor the
				// cursor list.
				if(!DataType.Binary.Equals(column.DataType))
				{
					columns.Add(column);
					headerWrittenColumns.Add(((IDataColumn) column).ToString());					
				}
			}

			// The StreamWriter is flushed but never disposed, so the caller's stream stays open;
			// each Flush pushes the buffered text into the stream before the next stage starts.
			var sw = new StreamWriter(stream, encoding);
			WriteHeader(sw, headerWrittenColumns);
			sw.Flush();

			DataValueCursor[] cursors = CreateFormattedCursors(columns);

			var cursorBuilder = new DataRowCursorBuilder(dataTable);
			cursorBuilder.Add(cursors);
			cursorBuilder.WhereOrderedEnumerable(rowIndexes);
			using (DataRowCursor2 dataRowCursor = cursorBuilder.Build())
			{
				var rowEnumerator = new DataRowCursorRowEnumerator(dataRowCursor);		
				WriteData(sw, cursors, rowEnumerator);
			}
			sw.Flush();
		}
	
		protected override void WriteCore(Stream stream, DataRowReader dataRowReader, DataRowReaderColumnCollection columns)
		{
			// Unlike the table overload, this one puts every reader column into the header,
			// including binary ones. Their cells come out empty because WriteData skips cursors
			// typed DataValueCursor<BinaryLargeObject> but still writes the separators around
			// them.
			var columnsWrittenToFile = new List<string>();

			foreach(DataRowReaderColumn column in columns)
			{
				columnsWrittenToFile.Add(column.Name);
			}

			var sw = new StreamWriter(stream, encoding);
			WriteHeader(sw, columnsWrittenToFile);
			sw.Flush();

			DataValueCursor[] cursors = CreateFormattedCursors(dataRowReader);
			var rowEnumerator = new DataRowReaderRowEnumerator(dataRowReader);
			WriteData(sw, cursors, rowEnumerator);
			sw.Flush();
		}

		protected override bool CanWriteFromReaderCore()
		{
			return true;
		}

		private void WriteHeader(StreamWriter writer, IList<string> columns)
		{
			// Column names pass through an ExcelFormatter built on the invariant string formatter,
			// so they get the same ExcelFormatter treatment as the data values under this
			// separator.
			IDataFormatter formatter = new ExcelFormatter(DataType.String.InvariantFormatter, this.columnSeperator);
			for (int i = 0; i < columns.Count; i++)
			{
				writer.Write(formatter.Format(columns[i]));

				if (i + 1 < columns.Count)
				{
					writer.Write(this.columnSeperator);
				}
			}
		}
		/// <summary>
		/// Runs inside a progress subtask. For each row it writes the row separator, then each
		/// cursor's current text with the separator between cells, then checks for cancellation and
		/// reports progress.
		/// </summary>
		private void WriteData(StreamWriter writer, DataValueCursor[] cursors, RowEnumerator rowEnumerator)
		{
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_SpreadSheetDataWriter, new SimpleIndeterminateProgressFormatterWithThousandsSeparator(Resources.Progress_SpreadSheetDataWriter),
				delegate
				{
					while (rowEnumerator.MoveNext())
					{
						writer.Write(RowSeparator);
						
						for (int i = 0; i < cursors.Length; i++)
						{
							//Columns of type Binary are not supported (and no warning has been added about this).
							if (!(cursors[i] is DataValueCursor<BinaryLargeObject>))
							{
								DataValue leftCursor = cursors[i].CurrentDataValue;
								// A cell without a valid value writes nothing, leaving an empty
								// field between its separators.
								if (leftCursor.HasValidValue)
									writer.Write(leftCursor.ValidValue);
							}

							if (i + 1 < cursors.Length)
							{
								writer.Write(this.columnSeperator);
							}
						}
						ProgressService.CurrentProgress.CheckCancel();
						ProgressService.CurrentProgress.TryReportProgress();
					}
				});
		}

		/// <summary>
		/// Chooses one formatter per reader column: a DefinedFormatters entry for the column name
		/// wins, otherwise the column's own formatter is used. If that formatter is a
		/// NumberFormatter equal to the data type's default and the type is Real or SingleReal, a
		/// clone set to NumberFormatCategory.General is used, so the column's formatter object is
		/// not modified.
		/// </summary>
		private DataValueCursor[] CreateFormattedCursors(DataRowReader dataRowReader)
		{
			var cursors = new List<DataValueCursor>();
			var fileFormatters = new IDataFormatter[dataRowReader.Columns.Count];
			for (int i = 0; i < dataRowReader.Columns.Count; i++)
			{
				DataRowReaderColumn column = dataRowReader.Columns[i];
				DataType dataType = column.Properties.DataType;
				IDataFormatter genericFormatter = dataType.Formatter;

				IDataFormatter columnFormatter;
				if (definedFormatters != null)
				{
					if (!definedFormatters.TryGetValue(column.Name, out columnFormatter))
						columnFormatter = column.Properties.Formatter;
				}
				else
					columnFormatter = column.Properties.Formatter;


				var formatter = columnFormatter as NumberFormatter;
				if (formatter != null && genericFormatter.Equals(columnFormatter))
				{
					if (dataType == DataType.Real || dataType == DataType.SingleReal)
					{
						var specialColumnFormatter = (NumberFormatter) formatter.Clone();
						specialColumnFormatter.Category = NumberFormatCategory.General;
						fileFormatters[i] = new ExcelFormatter(specialColumnFormatter, this.columnSeperator);
					}
					else
						fileFormatters[i] = new ExcelFormatter(columnFormatter, this.columnSeperator);
				}
				else
					fileFormatters[i] = new ExcelFormatter(columnFormatter,this.columnSeperator);

				//Columns of type Binary are not supported (and no warning has been added about this).
				if (!DataType.Binary.Equals(dataType))
					cursors.Add(column.GetFormattedCursor(new EmptyNullFormatterWrapper(fileFormatters[i])));
				else
					cursors.Add(column.Cursor);
			}
			return cursors.ToArray();
		}

		/// <summary>
		/// Makes the same formatter choice as the reader overload, but for table columns, which are
		/// all non-binary here because WriteCore filtered them out. The cursors come from
		/// DataValueCursor.CreateFormatted and keep the order of the columns list.
		/// </summary>
		private DataValueCursor[] CreateFormattedCursors(IList<DataColumn> columns)
		{
			DataValueCursor[] cursors = new DataValueCursor[columns.Count];
			IDataFormatter[] formatters = new IDataFormatter[columns.Count];

			for (int i = 0; i < columns.Count; i++)
			{
				DataType dataType = columns[i].Properties.DataType;
				IDataFormatter genericFormatter = dataType.Formatter;

				IDataFormatter columnFormatter;
				if (definedFormatters != null)
				{
					if (!definedFormatters.TryGetValue(columns[i].Name, out columnFormatter))
						columnFormatter = columns[i].Properties.Formatter;
				}
				else
					columnFormatter = columns[i].Properties.Formatter;

				var formatter = columnFormatter as NumberFormatter;
				if (formatter != null && genericFormatter.Equals(columnFormatter))
				{
					if (dataType == DataType.Real || dataType == DataType.SingleReal)
					{
						var specialColumnFormatter = (NumberFormatter) formatter.Clone();
						specialColumnFormatter.Category = NumberFormatCategory.General;
						formatters[i] = new ExcelFormatter(specialColumnFormatter, this.columnSeperator);
					}
					else
						formatters[i] = new ExcelFormatter(columnFormatter, this.columnSeperator);
				}
				else
					formatters[i] = new ExcelFormatter(columnFormatter,this.columnSeperator);

				cursors[i] = DataValueCursor.CreateFormatted(columns[i], new EmptyNullFormatterWrapper(formatters[i]));
			}

			return cursors;
		}

		/// <summary>
		/// Passes every call through to the wrapped formatter except FormatInvalid. When the error
		/// text is null or empty, FormatInvalid returns an empty string, so such invalid values
		/// produce blank cells instead of the wrapped formatter's output.
		/// </summary>
		private class EmptyNullFormatterWrapper : IDataFormatter
		{
			private readonly IDataFormatter formatter;

			public EmptyNullFormatterWrapper(IDataFormatter formatter)
			{
				this.formatter = formatter;
			}

			public string Format(object obj)
			{
				return formatter.Format(obj);
			}

			public string FormatInvalid(string error)
			{
				if (string.IsNullOrEmpty(error))
					return string.Empty;
				return formatter.FormatInvalid(error);
			}

			public object Parse(string str)
			{
				return formatter.Parse(str);
			}

			public bool TryParse(string str, out object result)
			{
				return formatter.TryParse(str, out result);
			}
		}
	}
}
