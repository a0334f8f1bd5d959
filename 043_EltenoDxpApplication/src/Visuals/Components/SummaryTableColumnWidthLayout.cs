/*
 * Works out pixel widths for the summary table's columns and keeps them keyed by a column name,
 * not by position. CalculateLayout runs one pass: BeginSetWidths clears the pending widths,
 * SetWidth stores one width per column, and EndSetWidths commits them for GetWidth and snapshots
 * them for the next pass. Columns with a width of their own are stored as given. Other columns are
 * measured from their longest numeric cell and then clamped to a font-based range. In grow-only
 * mode they are also kept from shrinking below the previous pass. WidthChanged stays set after any
 * pass that changes the total width, until ResetWidthChanged is called.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Layout for columns with the classic behavior in the old summary table.
    /// </summary>
    internal class SummaryTableColumnWidthLayout
    {
        public delegate int MesaureWidth(string s);

        /// <summary>
        /// When growOnly is true, auto-sized columns never get narrower than they were in the
        /// previous pass; fixed widths are not affected.
        /// </summary>
        public SummaryTableColumnWidthLayout(bool growOnly)
        {
            this.growOnly = growOnly;
            widthChanged = false;
            requiredWidths = new Dictionary<string, int>();
        }

        public void CalculateLayout(int topRow, int visibleRows, SummaryTable plot, MesaureWidth measureWidth)
        {
            // The limits scale with the table font. For a font height of 12, MaxWidth is 180 and
            // MinWidth is 84.
            MaxWidth = FontHeightCache.GetHeight(plot.TableFontInternal) * 15;
            MinWidth = FontHeightCache.GetHeight(plot.TableFontInternal) * 7;
            int colCount = plot.Cells.ColumnCount;

            BeginSetWidths();
            for (int i = 0; i < colCount; i++)
            {
                // A non-negative value is a width already set for this column. It is stored
                // exactly as given, skipping both the growth rule and the min/max clamp.
                int width = SummaryTableCellMap.GetColWidth(plot, i);

                if (width >= 0)
                {
                    SetWidth(UniqueColumnName(i, plot), width, true);
                }
                else
                {
                    // Without a measuring delegate every auto column starts at MinWidth. In
                    // grow-only mode the previous width can still raise it.
                    int prefWidth = MinWidth;
                    if (measureWidth != null)
                    {
                        prefWidth = CalculateColumnWidth(i, topRow, visibleRows, plot, measureWidth);
                    }

                    SetWidth(UniqueColumnName(i, plot), prefWidth, false);
                }
            }
            EndSetWidths();
        }

        public void CalculateLayout(SummaryTable plot)
        {
            // A null delegate with zero rows means no cell is measured, so auto columns fall back
            // to MinWidth or their grown width.
            CalculateLayout(0, 0, plot, null);
        }

        public int MaxWidth
        {
            get { return maxWidth; }
            set { maxWidth = value; }
        }

        public int MinWidth
        {
            get { return minWidth; }
            set { minWidth = value; }
        }
               
        private static int CalculateColumnWidth(int columnIndex, int topRow, int visibleRows, SummaryTable plot, MesaureWidth measureWidth)
        {
            int numRows = visibleRows;
            int prefWidth = 0;

            // Header columns come before the aggregation columns. They get 0 here, which SetWidth
            // then raises to MinWidth.
            int countCol = columnIndex - plot.Cells.ColumnHeaderCount;
            // if this is a higher order column
            if (countCol >= 0)
                prefWidth = ComputePreferredColumnRangeWidth(columnIndex, topRow, topRow + numRows, plot, measureWidth);

            return prefWidth;
        }

        private static int ComputePreferredColumnRangeWidth(int col, int firstRow, int lastRow, SummaryTable plot, MesaureWidth measureWidth)
        {
            int maxNumericLength = 0;
            int maxNumericRow = -1;
            int width = 0;
            // Both ends of the range are visited, so rows topRow through topRow + visibleRows are
            // scanned.
            for (int row = firstRow; row <= lastRow; row++)
                CheckCellValueLength(row, col, ref maxNumericRow, ref maxNumericLength, plot);

            int h = FontHeightCache.GetHeight(plot.TableFontInternal);
            // Only the widest numeric string is measured, not every cell. The choice is by
            // character count, so it is one call to measureWidth. One font height is added as
            // padding. Example: a measured width of 150 with h = 12 gives 162, which lies inside
            // 84..180. If no numeric cell is found, the result is 0.
            if (maxNumericRow != -1)
            {
                width = measureWidth(plot.Cells[maxNumericRow, col].FormattedValue);
                width = width + h;
            }

            return width;
        }

        /// <summary> Returns the width of the specified column. </summary>
        public int GetWidth(int colIndex, SummaryTable plot)
        {
            string name = UniqueColumnName(colIndex, plot);
            int width;

            // Returns 0 before the first pass has committed any widths, and also for names that
            // were not laid out.
            if (columnWidths != null && columnWidths.TryGetValue(name, out width))
                return width;

            return 0;
        }

        private static string UniqueColumnName(int colIndex, SummaryTable plot)
        {
            string name;
            int countCol = colIndex - plot.Cells.ColumnHeaderCount;
            // Aggregation columns are keyed by their aggregation's method name, so a width stays
            // with the aggregation when columns shift. If two aggregations share a method name,
            // they share one entry and the later column's width wins.
            if (countCol >= 0 && countCol < plot.Aggregations.Count)
            {
                name = plot.Aggregations[countCol].MethodName;
            }
            else
            {
                name = colIndex.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return name;
        }

        /// <summary>
        /// Checks length of a number in a <see cref="SummaryTable"/> cell
        /// </summary>
        private static void CheckCellValueLength(int row, int col, ref int maxNumericRow, ref int maxNumericLength, SummaryTable plot)
        {
            SummaryTableCell cell = plot.Cells[row, col];

            // Text and undefined cells are skipped. The length is in characters, and on a tie the
            // first row found is kept because the comparison is strict.
            if (cell.IsNumeric && !cell.UndefinedValue)
            {
                int length = cell.FormattedValue.Length;
                if (length > maxNumericLength)
                {
                    maxNumericLength = length;
                    maxNumericRow = row;
                }
            }
        }

        /// <summary>
        /// Signal the start of setting widths.
        /// </summary>
        private void BeginSetWidths()
        {
            requiredWidths.Clear();
        }

        private void SetWidth(string name, int width, bool fixedWidth)
        {
            // Growth is applied before the clamp, so a grown width is still capped at MaxWidth.
            // Example: previous 200 and measured 120 give 200, which is clamped to 180.
            if (growOnly && (!fixedWidth))
                width = EnforceGrowth(name, width);

            if (!fixedWidth)
            {
                if (width < MinWidth)
                    width = MinWidth;
                else if (width > MaxWidth)
                    width = MaxWidth;
            }

            requiredWidths[name] = width;
        }

        /// <summary>
        /// Signal the end of setting widths.
        /// </summary>
        private void EndSetWidths()
        {
            // The committed widths go into a fresh dictionary rather than requiredWidths itself,
            // because requiredWidths is cleared at the start of the next pass.
            Dictionary<string, int> lastWidths = columnWidths;

            columnWidths = new Dictionary<string, int>(requiredWidths.Count);
            foreach (KeyValuePair<string, int> entry in requiredWidths)
            {
                columnWidths[entry.Key] = entry.Value;
            }

            // Only total widths are compared. One column growing by 10 while another shrinks by 10
            // does not set the flag. On the first pass the previous total is 0, so any positive
            // total sets it.
            if (HasColumnWidthChanged(columnWidths, lastWidths))
            {
                widthChanged = true;
            }

            // This snapshot holds widths that are already clamped. EnforceGrowth reads it on the
            // next pass.
            previousRequiredWidths = new Dictionary<string, int>(requiredWidths);
        }

        /// <summary>
        /// Ensure width of the column does not decrease.
        /// </summary>
        /// <param name="name">The name of the column</param>
        /// <param name="width">The current width of the column</param>
        /// <returns>The width of the column</returns>
        private int EnforceGrowth(string name, int width)
        {
            int prevWidth;
            // The width can only be raised here. A column with no previous entry keeps its
            // measured width.
            if (previousRequiredWidths != null &&
                previousRequiredWidths.TryGetValue(name, out prevWidth) &&
                width < prevWidth)
                width = prevWidth;
            return width;
        }

        /// <summary>
        /// Checks if the width of the columns has changed
        /// </summary>
        /// <param name="currentWidths">The widths of the columns in the current result</param>
        /// <param name="previousWidths">The widths of the columns in the previous result</param>
        /// <returns>True if the width has changed</returns>
        private static bool HasColumnWidthChanged(Dictionary<string, int> currentWidths, Dictionary<string, int> previousWidths)
        {
            return TotalWidth(currentWidths) != TotalWidth(previousWidths);
        }

        private static int TotalWidth(Dictionary<string, int> widths)
        {
            int totalWidth = 0;
            if (widths != null)
            {
                foreach (KeyValuePair<string, int> entry in widths)
                {
                    totalWidth += entry.Value;
                }
            }
            return totalWidth;
        }

        public bool WidthChanged
        {
            // Stays true across later passes until ResetWidthChanged clears it.
            get { return widthChanged; }
        }

        public void ResetWidthChanged()
        {
            widthChanged = false;
        }

        #region Member data
        private bool widthChanged;
        private int maxWidth;
        private int minWidth;
        private readonly bool growOnly;
        /// <summary>
        /// Committed widths read by GetWidth. It is null until the first EndSetWidths.
        /// </summary>
        private Dictionary<string, int> columnWidths;
        private readonly Dictionary<string, int> requiredWidths;
        private Dictionary<string, int> previousRequiredWidths;
        #endregion
    }
}
