/*
 * Renders a list of string rows as a fixed-width text table with an optional title, a RowNo
 * column, a caption line and an "=" separator line. The static helpers build the rows from a
 * DataTable or take them as given. FormatResults then stores the title, captions and widths on the
 * instance before drawing. Missing captions and widths are filled in as columns are reached, so
 * the lists passed in are extended in place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

// for debugging only
namespace Elteno.Dxp.Data.Adapters.Internals.Common {
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	using DataColumn = System.Data.DataColumn;
	internal sealed class DebugData {

		private readonly List<List<string>> rows;

		internal DebugData() {
			this.rows = new List<List<string>>();
		}

		/// <summary>
		/// Keeps the caller's list itself, so AppendCellToRow also changes that list.
		/// </summary>
		internal DebugData(List<List<string>> rows) {
			this.rows = rows;
		}

		private string NullableTitle { get; set; }

		private List<string> ColumnNames { get; set; }

		/// <seealso cref="ComputeMaximumColumnWidth"/>
		private int RowNoWidth { get; set; }

		private List<int> ColumnWidths { get; set; }

		internal static string FormatRowList(List<List<string>> rows, string nullableTitle, List<string> nullableColumnNames, int? nullableRowNoWidth, List<int> nullableColumnWidths) {
			return new DebugData(rows).FormatResults(nullableTitle, nullableColumnNames, nullableRowNoWidth, nullableColumnWidths);
		}

		internal static string FormatDataTable(DataTable dataTable, string nullableTitle, int? nullableRowNoWidth, List<int> nullableColumnWidths) {
			List<List<string>> rows = new List<List<string>>();
			foreach (DataRow dataRow in dataTable.Rows) {
				// DBNull becomes "(null)", which stays distinct from the "(not set)" shown for
				// absent cells.
				rows.Add(dataRow.ItemArray.Select(c => c is DBNull ? "(null)" : c.ToString()).ToList());
			}

			List<string> columnNames = new List<string>();
			foreach (DataColumn dataColumn in dataTable.Columns) {
				columnNames.Add(dataColumn.ColumnName);
			}

			return FormatRowList(rows, nullableTitle, columnNames, nullableRowNoWidth, nullableColumnWidths);
		}

		internal static string FormatDataTable(DataTable dataTable, string nullableTitle) {
			return FormatDataTable(dataTable, nullableTitle, default(int?), null);
		}

		/// <summary>
		/// Grows the grid as needed. For example, setting (2, 1) on an empty grid adds three rows
		/// and gives row 2 the cells [null, text]; the null shows as "(not set)".
		/// </summary>
		internal void AppendCellToRow(int rowIndex, int columnIndex, string text) {
			while (rowIndex >= this.rows.Count) {
				this.rows.Add(new List<string>());
			}
			while (columnIndex >= this.rows[rowIndex].Count) {
				this.rows[rowIndex].Add(null);
			}

			this.rows[rowIndex][columnIndex] = text;
		}

		internal string FormatResults(string nullableTitle, List<string> nullableColumnNames) {
			return FormatResults(nullableTitle, nullableColumnNames, default(int?), null);
		}

		private static string FormatCell(List<string> rowCells, int columnNo) {
			return columnNo < rowCells.Count && rowCells[columnNo] != null ? rowCells[columnNo] : "(not set)";
		}

		private string FormatResults(string nullableTitle, List<string> nullableColumnNames, int? nullableRowNoWidth, List<int> nullableColumnWidths) {
			this.NullableTitle = nullableTitle;
			this.ColumnNames = nullableColumnNames ?? new List<string>();
			// The default width of 5 equals the length of the "RowNo" caption.
			this.RowNoWidth = nullableRowNoWidth ?? 5;
			this.ColumnWidths = nullableColumnWidths ?? new List<int>();
			return this.FormatResults();
		}

		/// <summary>
		/// Takes the longer of the caption and every formatted cell. For example, caption "Column
		/// 0" (8) and cells "abc" and "(not set)" give 9.
		/// </summary>
		private int ComputeMaximumColumnWidth(int columnNo) {
			int maximum = FindColumnCaption(columnNo).Length;
			if (this.rows == null || this.rows.Count == 0) {
				return maximum;
			}

			return Math.Max(
				maximum,
				this.rows.Max(rowCells => FormatCell(rowCells, columnNo).Length)
			);
		}

		private int ComputeColumnWidth(int columnNo) {
			// Fills widths in order up to columnNo, so asking for column 2 with none cached
			// computes columns 0, 1 and 2. Widths supplied by the caller are kept.
			for (int i = this.ColumnWidths.Count; i <= columnNo; i++) {
				this.ColumnWidths.Add(this.ComputeMaximumColumnWidth(i));
			}

			return this.ColumnWidths[columnNo];
		}

		private string FindColumnCaption(int columnNo) {
			for (int i = this.ColumnNames.Count; i <= columnNo; i++) {
				this.ColumnNames.Add("Column " + i);
			}
			return this.ColumnNames[columnNo];
		}

		private string FormatResults() {
			// Uses the captions, or the first row's cell count when there are none. Longer rows
			// still print their extra cells past the last caption.
			int columnCount = this.ColumnNames.Count > 0 ? this.ColumnNames.Count : this.rows.Count == 0 ? 0 : this.rows[0].Count;

			System.Text.StringBuilder captions = new System.Text.StringBuilder();
			if (!string.IsNullOrEmpty(NullableTitle)) {
				captions.AppendLine(NullableTitle);
			}
			captions.Append(' ').Append(Strings.EnforceLength("RowNo", this.RowNoWidth));

			System.Text.StringBuilder separator = new System.Text.StringBuilder(" ").Append(new string('=', this.RowNoWidth));

			for (int columnNo = 0; columnNo < columnCount; columnNo++) {
				int width = this.ComputeColumnWidth(columnNo);
				captions.Append(' ').Append(Strings.EnforceLength(this.FindColumnCaption(columnNo), width));
				separator.Append(' ').Append(new string('=', width));
			}

			captions.AppendLine().Append(separator);

			if (this.rows != null) {
				for (int rowIndex = 0; rowIndex < this.rows.Count; rowIndex++) {
					List<string> rowCells = this.rows[rowIndex];
					captions.AppendLine().Append(' ').Append(Strings.EnforceLength((1 + rowIndex).ToString(CultureInfo.InvariantCulture), this.RowNoWidth, false));

					for (int columnNo = 0; columnNo < rowCells.Count; columnNo++) {
						captions.Append(' ').Append(Strings.EnforceLength(FormatCell(rowCells, columnNo), this.ComputeColumnWidth(columnNo)));
					}
				}
			}

			return captions.ToString();
		}

	}
}
