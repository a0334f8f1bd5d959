namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Text;
	using System.Linq;
	using System.Data;

	/// <summary>
	/// A utility class for formatting multi-line-text in a form that makes it easier to review in log file formats, e.g., showing row numbers and columns lined up.
	/// </summary>
	internal sealed class DebugFormatter {
		/// <summary>
		/// Set by each FormatResults call before rendering. Instance state is only valid for that
		/// call.
		/// </summary>
		private string NullableTitle { get; set; }

		private IList<string> ColumnNames { get; set; }

		private int RowNoWidth { get; set; }

		private IList<int> ColumnWidths { get; set; }

		private readonly List<List<string>> rows;

		public DebugFormatter() {
			rows = new List<List<string>>();
		}

		/// <summary>
		/// Generate a text rendering the table for debug logging.
		/// </summary>
		/// <param name="dataTable">the table to be formatted into the string</param>
		/// <param name="nullableTitle">the optionally shown table title</param>
		/// <returns>the multi-line text rendering the table with its debug-logging-related format</returns>
		public static string FormatDataTable(DataTable dataTable, string nullableTitle) {
			return FormatDataTable(dataTable, nullableTitle, null, null);
		}

		/// <summary>
		/// Generate a text rendering the table for debug logging.
		/// </summary>
		/// <param name="dataTable">the table to be formatted into the string</param>
		/// <param name="nullableTitle">the optionally shown table title</param>
		/// <param name="nullableRowNoWidth">the optionally used first column width to show the input row index</param>
		/// <param name="nullableColumnWidths">the optionally used column widths, expanded when needed</param>
		/// <returns>the multi-line text rendering the table with its debug-logging-related format</returns>
		public static string FormatDataTable(DataTable dataTable, string nullableTitle, int? nullableRowNoWidth, IList<int> nullableColumnWidths) {
			// DBNull renders as "(null)", while a cell missing from a row renders as "(not set)"
			// in FormatCell.
			var rows = new List<List<string>>();
			foreach (DataRow row in dataTable.Rows) {
				rows.Add(row.ItemArray.Select(item => item is DBNull ? "(null)" : item.ToString()).ToList());
			}

			var columnNames = new List<string>();
			foreach (DataColumn column in dataTable.Columns) {
				columnNames.Add(column.ColumnName);
			}

			return FormatRowList(rows, nullableTitle, columnNames, nullableRowNoWidth, nullableColumnWidths);
		}

		public static string FormatRowList(List<List<string>> rows, string nullableTitle, IList<string> nullableColumnNames, int? nullableRowNoWidth, IList<int> nullableColumnWidths) {
			return new DebugFormatter(rows).FormatResults(nullableTitle, nullableColumnNames, nullableRowNoWidth, nullableColumnWidths);
		}

		/// <summary>
		/// Used to build up a row-based table.
		/// </summary>
		/// <param name="rowIndex">the row index, expanding the internal content list as needed</param>
		/// <param name="columnIndex">the column index, expanding the row's internal content list as needed</param>
		/// <param name="text">the text</param>
		public void AppendCellToRow(int rowIndex, int columnIndex, string text) {
			// Grows rows and cells as needed, padding gaps with null so skipped cells later show
			// "(not set)".
			while (rowIndex >= rows.Count)
				rows.Add(new List<string>());

			while (columnIndex >= rows[rowIndex].Count)
				rows[rowIndex].Add(null);

			rows[rowIndex][columnIndex] = text;
		}

		/// <summary>
		/// Transform the collection provided to the constructor into a multi-line-string representing the table (rows/columns),
		/// including row numbering, padding and cutting the cells appropriately, also used caption texts and wordy cell descriptions.
		/// </summary>
		/// <param name="nullableTitle">the debug information title, if any</param>
		/// <param name="nullableColumnNames">the names of the columns, providing fewer names than needed provides column identification through ordinal indexes</param>
		/// <returns>the multi-line rendering</returns>
		public string FormatResults(string nullableTitle, IList<string> nullableColumnNames) {
			return FormatResults(nullableTitle, nullableColumnNames, null, null);
		}

		private static string FormatCell(List<string> rowCells, int columnNo) {
			return columnNo < rowCells.Count && rowCells[columnNo] != null ? rowCells[columnNo] : "(not set)";
		}

		/// <summary>
		/// Pads or truncates to exactly finalLength. For example, "ABCDEFGHIJ" at width 8
		/// left-aligned gives "ABCD ...". At width 5 or less the text is cut with no ellipsis.
		/// </summary>
		private static string EnforceLength(string str, int finalLength, bool isLeftAligned) {
			if (str.Length == finalLength)
				return str;

			if (str.Length < finalLength)
				return !isLeftAligned ? str.PadLeft(finalLength, ' ') : str.PadRight(finalLength, ' ');

			/* cut the string */
			var extra = finalLength <= 5 ? string.Empty : isLeftAligned ? " ..." : "... ";
			finalLength -= extra.Length;
			return !isLeftAligned ? extra + (finalLength >= str.Length ? str : str.Substring(str.Length - finalLength)) : (finalLength >= str.Length ? str : str.Substring(0, finalLength)) + extra;
		}

		internal DebugFormatter(List<List<string>> rows) {
			this.rows = rows;
		}

		/// <summary>
		/// Transform the collection provided to the constructor into a multi-line-string representing the table (rows/columns),
		/// including row numbering, padding and cutting the cells appropriately, also used caption texts and wordy cell descriptions.
		/// </summary>
		/// <param name="nullableTitle">the debug information title, if any</param>
		/// <param name="nullableColumnNames">the names of the columns, providing fewer names than needed provides column identification through ordinal indexes</param>
		/// <param name="nullableRowNoWidth">the optional width of the first column used to provide the index of the row shown</param>
		/// <param name="nullableColumnWidths">the optional container of column widths to be used and expanded as needed and provided</param>
		/// <returns>the multi-line rendering</returns>
		private string FormatResults(string nullableTitle, IList<string> nullableColumnNames, int? nullableRowNoWidth, IList<int> nullableColumnWidths) {
			NullableTitle = nullableTitle;
			ColumnNames = nullableColumnNames ?? new List<string>();
			// The default width of 5 fits the "RowNo" caption. Row numbers above 99999 get cut
			// from the left.
			RowNoWidth = nullableRowNoWidth ?? 5;
			// A caller-supplied widths list is extended in place, so reusing it keeps columns
			// aligned across several tables.
			ColumnWidths = nullableColumnWidths ?? new List<int>();
			return FormatResults();
		}

		private int ComputeMaximumColumnWidth(int columnNo) {
			var captionLength = FindColumnCaption(columnNo).Length;
			// Width is the longest of the caption and every row's cell text, so a missing cell
			// counts as the length of "(not set)".
			return rows == null || rows.Count == 0 ? captionLength : Math.Max(captionLength, rows.Max(rowCells => FormatCell(rowCells, columnNo).Length));
		}

		private int ComputeColumnWidth(int columnNo) {
			// Fills widths for all columns up to columnNo in order, so a caller-supplied width is
			// never recomputed.
			for (var i = ColumnWidths.Count; i <= columnNo; ++i)
				ColumnWidths.Add(ComputeMaximumColumnWidth(i));
			return ColumnWidths[columnNo];
		}

		private string FindColumnCaption(int columnNo) {
			// Missing captions are appended as "Column N" by index, which also extends the
			// caller's name list.
			for (var i = ColumnNames.Count; i <= columnNo; ++i)
				ColumnNames.Add("Column " + i);
			return ColumnNames[columnNo];
		}

		private string FormatResults() {
			// The column count comes from the names if any are given, otherwise from the first row
			// only. Longer later rows still print extra cells past the header.
			var noOfColumns = ColumnNames.Count > 0 ? ColumnNames.Count : rows.Count == 0 ? 0 : rows[0].Count;

			var result = new StringBuilder();

			if (!string.IsNullOrEmpty(NullableTitle))
				result.AppendLine(NullableTitle);

			result.Append(' ').Append(EnforceLength("RowNo", RowNoWidth, true));
			var underline = new StringBuilder(" ").Append(new string('=', RowNoWidth));

			/* caption */
			for (var columnNo = 0; columnNo < noOfColumns; ++columnNo) {
				var columnWidth = ComputeColumnWidth(columnNo);
				result.Append(' ').Append(EnforceLength(FindColumnCaption(columnNo), columnWidth, true));
				underline.Append(' ').Append(new string('=', columnWidth));
			}

			result.AppendLine().Append(underline);

			/* rows */
			if (rows != null) {
				for (var rowNo = 0; rowNo < rows.Count; ++rowNo) {
					var rowCells = rows[rowNo];
					// Row numbers are 1-based and right-aligned.
					result.AppendLine().Append(' ').Append(EnforceLength((1 + rowNo).ToString(CultureInfo.InvariantCulture), RowNoWidth, false));

					// Each row prints only the cells it holds. Shorter rows end early without
					// padding the remaining columns.
					for (var columnNo = 0; columnNo < rowCells.Count; ++columnNo)
						result.Append(' ').Append(EnforceLength(FormatCell(rowCells, columnNo), ComputeColumnWidth(columnNo), true));
				}
			}

			return result.ToString();
		}
	}
}
