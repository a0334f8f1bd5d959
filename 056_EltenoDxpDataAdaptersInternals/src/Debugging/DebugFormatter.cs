using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Elteno.Dxp.Data.Adapters.Internals.Debugging {
    using DataColumn = System.Data.DataColumn;
    using DataRow = System.Data.DataRow;
    using DataTable = System.Data.DataTable;

    /// <summary>
    /// Formats tabular text for trace logging: numbered rows and lined-up columns, with the cells of
    /// masked columns hidden.
    /// </summary>
    internal sealed class DebugFormatter {
        private const string MaskedText = "*****";

        private readonly List<List<string>> rows;

        public DebugFormatter() {
            this.rows = new List<List<string>>();
        }

        private DebugFormatter(List<List<string>> rows) {
            this.rows = rows;
        }

        /// <summary>
        /// Gives the set of column names whose cells are masked in the logged text, compared without
        /// regard to case. With no names given, no column is masked.
        /// </summary>
        /// <param name="columnNames">The names of the columns to mask.</param>
        /// <returns>The set of masked column names.</returns>
        public static ISet<string> MaskedColumns(params string[] columnNames) {
            return new HashSet<string>(columnNames ?? new string[0], StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Renders a data table: a title line, the column names, then one numbered line a row.
        /// DBNull shows as "(null)", the cells of masked columns as asterisks.
        /// </summary>
        /// <param name="dataTable">The table to render.</param>
        /// <param name="maskedColumns">The names of the columns to mask, or null for none.</param>
        /// <param name="nullableTitle">The title, or null for none.</param>
        /// <returns>The multi-line text.</returns>
        public static string FormatDataTable(DataTable dataTable, ICollection<string> maskedColumns, string nullableTitle) {
            var columnNames = dataTable.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToList();
            var masked = columnNames.Select(name => maskedColumns != null && maskedColumns.Contains(name)).ToList();
            var rows = new List<List<string>>();
            foreach (DataRow row in dataTable.Rows) {
                rows.Add(row.ItemArray.Select((item, i) => masked[i] ? MaskedText : item is DBNull || item == null ? "(null)" : Convert.ToString(item, CultureInfo.InvariantCulture)).ToList());
            }

            return new DebugFormatter(rows).FormatResults(nullableTitle, columnNames);
        }

        /// <summary>
        /// Sets the text of one cell, adding rows and cells as needed; a skipped cell shows as
        /// "(not set)".
        /// </summary>
        public void AppendCellToRow(int rowIndex, int columnIndex, string text) {
            while (rowIndex >= this.rows.Count) {
                this.rows.Add(new List<string>());
            }

            var cells = this.rows[rowIndex];
            while (columnIndex >= cells.Count) {
                cells.Add(null);
            }

            cells[columnIndex] = text;
        }

        /// <summary>
        /// Renders the collected rows under the given column names; columns past the names are
        /// captioned "Column N".
        /// </summary>
        /// <param name="nullableTitle">The title, or null for none.</param>
        /// <param name="nullableColumnNames">The column names, or null.</param>
        /// <returns>The multi-line text.</returns>
        public string FormatResults(string nullableTitle, IList<string> nullableColumnNames) {
            var names = new List<string>(nullableColumnNames ?? new List<string>());
            int columnCount = Math.Max(names.Count, this.rows.Count == 0 ? 0 : this.rows.Max(r => r.Count));
            for (int i = names.Count; i < columnCount; i++) {
                names.Add("Column " + i.ToString(CultureInfo.InvariantCulture));
            }

            const int rowNoWidth = 5;
            var widths = names.Select((name, i) => Math.Max(name.Length, this.rows.Count == 0 ? 0 : this.rows.Max(r => Cell(r, i).Length))).ToList();

            var result = new StringBuilder();
            if (!string.IsNullOrEmpty(nullableTitle)) {
                result.AppendLine(nullableTitle);
            }

            result.Append(' ').Append("RowNo".PadRight(rowNoWidth));
            var underline = new StringBuilder(" ").Append(new string('=', rowNoWidth));
            for (int i = 0; i < columnCount; i++) {
                result.Append(' ').Append(names[i].PadRight(widths[i]));
                underline.Append(' ').Append(new string('=', widths[i]));
            }

            result.AppendLine().Append(underline);
            for (int rowNo = 0; rowNo < this.rows.Count; rowNo++) {
                result.AppendLine().Append(' ').Append((rowNo + 1).ToString(CultureInfo.InvariantCulture).PadLeft(rowNoWidth));
                for (int i = 0; i < this.rows[rowNo].Count; i++) {
                    result.Append(' ').Append(Cell(this.rows[rowNo], i).PadRight(widths[i]));
                }
            }

            return result.ToString();
        }

        private static string Cell(List<string> cells, int columnIndex) {
            return columnIndex < cells.Count && cells[columnIndex] != null ? cells[columnIndex] : "(not set)";
        }
    }
}
