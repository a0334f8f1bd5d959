/*
 * Renders a DataTable as a fixed-width text grid: a title tab, separator, header of column names,
 * separator, one line per row and a closing separator. Column widths come from a measuring pass
 * over all cells, and each line is stamped onto a border template reused per row.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Elteno.Dxp.Data.Adapters.Internals
{
    using DataTable = System.Data.DataTable;
    using DataRow = System.Data.DataRow;
    using DataColumn = System.Data.DataColumn;
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [Obsolete("Not to be used in production code", error: true)]
    static class DataTableExtensions
    {
        #region Methods

        [Obsolete("Not to be used in production code", error: true)]
        internal static string ToTableString(this DataTable table, string tableName = null)
        {
            // The name falls back from the argument to the table's TableName, then to a fixed
            // label, each step skipping null or whitespace.
            tableName = string.IsNullOrWhiteSpace(tableName) ? table.TableName : tableName;
            tableName = string.IsNullOrWhiteSpace(tableName) ? "Unknown table" : tableName;
            
            StringBuilder sb = new StringBuilder();

            const int offset = 2;

            int tableLen = offset;
            int[] columnStartPos = new int[table.Columns.Count];
            int[] columnWidths = new int[table.Columns.Count];
            int[] cellMax = new int[table.Columns.Count];

            foreach (DataRow row in table.Rows)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    cellMax[i] = Math.Max(cellMax[i], row[i].ToString().Length);
                }
            }

            // Each column starts after two border characters and adds its width plus three; widths
            // 3 and 5 give starts 2 and 8 and a total length of 16.
            for (int i = 0; i < table.Columns.Count; i++)
            {
                DataColumn column = table.Columns[i];
                columnStartPos[i] = tableLen;
                int columnWidth = Math.Max(cellMax[i], column.Caption.Length);
                columnWidths[i] = columnWidth;
                tableLen += columnWidth + 3;
            }

            char[] lineBorder = new string(' ', tableLen).ToCharArray();
            char[] lineOnlyHorizontalLine = new string('-', tableLen).ToCharArray();
            char[] lineRow = new char[tableLen];

            foreach (int columnStart in columnStartPos)
            {
                // Separators sit two characters before each column start (0 and 6 in that example)
                // and at the last position (15).
                lineBorder[columnStart-2] = '|';
                lineOnlyHorizontalLine[columnStart-2] = '+';
            }
            lineBorder[lineBorder.Length - 1] = '|';
            lineOnlyHorizontalLine[lineBorder.Length - 1] = '+';
            lineBorder.CopyTo(lineRow, 0);

            sb.AppendLine("+" + new string('-', tableName.Length + 2));
            sb.AppendLine("| " + tableName + " \\");
            sb.Append(lineOnlyHorizontalLine);
            sb.AppendLine();

            for (int i = 0; i < table.Columns.Count; i++)
            {
                table.Columns[i].ColumnName.ToCharArray().CopyTo(lineRow, columnStartPos[i]);
            }
            sb.Append(lineRow);
            sb.AppendLine();

            sb.Append(lineOnlyHorizontalLine);
            sb.AppendLine();

            lineBorder.CopyTo(lineRow, 0);

            foreach (DataRow row in table.Rows)
            {
                for (int columnIndex = 0; columnIndex < table.Columns.Count; ++columnIndex)
                {
                    DataColumn c = table.Columns[columnIndex];
                    char[] cell = row[c].ToString().ToCharArray();
                    // Cell text longer than the column width is truncated; null values print as
                    // empty because DBNull converts to an empty string.
                    Array.Copy(cell, 0, lineRow, columnStartPos[columnIndex], 
                        Math.Min(columnWidths[columnIndex], cell.Length));
                }

                sb.Append(lineRow);
                sb.AppendLine();
                // Restoring the template clears this row's text, so shorter values in the next row
                // leave no leftovers.
                lineBorder.CopyTo(lineRow, 0);
            }

            sb.Append(lineOnlyHorizontalLine);

            return sb.ToString();
        }

        #endregion
    }
}
