using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Stores styling (background color, text color) to be applied to the html table cells representing a table visualization.
    /// It's a singleton, which is exposed through the table visualization mod's context. Other mods modifying the table
    /// background can get the TableCellMapStyling from the table visualization mod context and modify the styling object.
    /// The background mod rendering code looks at the stored ranges and applies the stylings on the fly for individual
    /// table cells. The styling ranges are never persisted with the document; thus, they become empty again after reload.
    /// </summary>
    internal class TableCellMapStyling
    {
        /// <summary>
        /// Keyed on model column index, stores map of row range and background color.
        /// </summary>
        private readonly Dictionary<int, List<Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>>> columnToStyles;
        /// <summary>
        /// Mostly used for showing info tooltip.
        /// </summary>
        private readonly Dictionary<int, List<Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>>> columnToHeaderStyles;

        /// <summary>
        /// These flags are only stored here; nothing in this class reads them.
        /// </summary>
        internal bool ScrollVertically { get; set; }
        internal bool ScrollHorizontally { get; set; }

        internal TableCellMapStyling()
        {
            // Keyed by model column index; each list holds row ranges in the order they were
            // added, and overlapping ranges are allowed.
            this.columnToStyles = new Dictionary<int, List<Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>>>();
            this.columnToHeaderStyles = new Dictionary<int, List<Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>>>();
        }

        internal void ClearStyling()
        {
            // Clears body and header styles but leaves the scroll flags as they are.
            this.columnToStyles.Clear();
            this.columnToHeaderStyles.Clear();
        }

        /// <summary>
        /// Add a special styling for a range of rows in a column of the table visualization.
        /// Setting background color also determines a good text color if there is none specified.
        /// </summary>
        internal void AddStyling(int columnIndex, Elteno.Dxp.Internal.Utilities.Range<int> rowRange, ColorInfo? backgroundColor,
            Color? textColor = null, bool includeInScrollIntoView = false)
        {
            // A derived text colour is only picked when a background is given; with neither set,
            // the style applies nothing except possibly scroll membership.
            if (backgroundColor.HasValue && !textColor.HasValue)
            {
                // Determine a good text color for the background color
                textColor = ColorInfo.GetBestReadabilityColor(backgroundColor.Value, ColorInfo.Black, ColorInfo.White).ToColor();
            }

            List<Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>> rangeToBackgroundColor;
            if (!this.columnToStyles.TryGetValue(columnIndex, out rangeToBackgroundColor))
            {
                rangeToBackgroundColor = new List<Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>>();
                this.columnToStyles[columnIndex] = rangeToBackgroundColor;
            }
            Style style = new Style(backgroundColor, textColor, includeInScrollIntoView);
            rangeToBackgroundColor.Add(new Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>(rowRange, style));
        }

        internal void AddHeaderStyling(int columnIndex, Elteno.Dxp.Internal.Utilities.Range<int> rowRange, ColorInfo? backgroundColor,
            Color? textColor = null, string tooltip = null)
        {
            if (backgroundColor.HasValue && !textColor.HasValue)
            {
                // Determine a good text color for the background color
                textColor = ColorInfo.GetBestReadabilityColor(backgroundColor.Value, ColorInfo.Black, ColorInfo.White).ToColor();
            }

            List<Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>> rangeToBackgroundColor;
            if (!this.columnToHeaderStyles.TryGetValue(columnIndex, out rangeToBackgroundColor))
            {
                rangeToBackgroundColor = new List<Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>>();
                this.columnToHeaderStyles[columnIndex] = rangeToBackgroundColor;
            }
            // Header styles never take part in scroll-into-view; GetRelevantCellRange reads only
            // body styles.
            Style style = new Style(backgroundColor, textColor, false, tooltip);
            rangeToBackgroundColor.Add(new Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>(rowRange, style));
        }

        /// <summary>
        /// Apply styling to a table cell.
        /// </summary>
        /// <param name="headerRowCount">Number of header rows in the table</param>
        internal void TryApplyStyling(TableCell cell, int headerRowCount)
        {
            int rowIndex = cell.RowIndex;
            if (cell.CellType == TableCellType.Value)
            {
                // Cell indexes are converted into header number in map HTML template
                rowIndex -= headerRowCount;
            }

            List<Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>> rangeToBackgroundColor;
            if (cell.CellType == TableCellType.Header)
            {
                if (!this.columnToHeaderStyles.TryGetValue(cell.ColumnIndex, out rangeToBackgroundColor))
                {
                    return;
                }
            }
            else if (!this.columnToStyles.TryGetValue(cell.ColumnIndex, out rangeToBackgroundColor))
            {
                return;
            }

            // Every matching range is applied in insertion order, so a later overlapping style
            // overwrites earlier colours and tooltips on the same cell.
            foreach (Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style> rangePair in rangeToBackgroundColor)
            {
                if (rangePair.First.Contains(rowIndex))
                {
                    Style style = rangePair.Second;
                    if (style.BackGroundColor.HasValue)
                    {
                        cell.SetBackgroundColor(style.BackGroundColor.Value);
                    }
                    if (style.TextColor.HasValue)
                    {
                        // The same colour is passed for both text colour arguments.
                        cell.SetTextColor(style.TextColor.Value, style.TextColor.Value);
                    }
                    // Blank or whitespace-only tooltips are ignored, so they never clear a tooltip
                    // set earlier.
                    if (!string.IsNullOrWhiteSpace(style.Tooltip))
                    {
                        cell.SetTooltip(style.Tooltip);
                    }
                }
            }
        }

        /// <summary>
        /// Get the range of cells that should be used for "scroll into view" functionality.
        /// This is required in cases where results are found outside the normally visible area.
        /// There is a possibility that multiple cell stylings are put on top of each other, but that shouldn't be
        /// a big issue, while integrating with parallel coordinates feels more important.
        /// </summary>
        /// <param name="rowCount">The number of rows in the table visualization</param>
        /// <returns>A range of rows and columns that should be "scrolled into view"</returns>
        internal CellRange GetRelevantCellRange(int rowCount)
        {
            // Sentinels: a maximum of -1 means nothing was included, which the check below relies
            // on.
            int minColumnIndex = Int32.MaxValue;
            int maxColumnIndex = -1;
            int minRowIndex = Int32.MaxValue;
            int maxRowIndex = -1;
            foreach (KeyValuePair<int, List<Pair<Elteno.Dxp.Internal.Utilities.Range<int>, Style>>> pair in this.columnToStyles)
            {
                int columnIndex = pair.Key;
                foreach (var rangePair in pair.Value)
                {
                    Elteno.Dxp.Internal.Utilities.Range<int> rowRange = rangePair.First;
                    if (!rangePair.Second.IncludeInScrollIntoView)
                    {
                        continue;
                    }
                    minColumnIndex = Math.Min(minColumnIndex, columnIndex);
                    maxColumnIndex = Math.Max(maxColumnIndex, columnIndex);
                    minRowIndex = Math.Min(minRowIndex, rowRange.Low);
                    // The high end is clamped to the last row, for example a range up to 500 in a
                    // 100-row table gives 99. Low is not clamped.
                    maxRowIndex = Math.Max(maxRowIndex, Math.Min(rowRange.High, rowCount - 1));
                }
            }
            // With no included styles, or a table with zero rows (the clamp gives -1), an empty
            // CellRange is returned.
            if (maxColumnIndex >= 0 && maxRowIndex >= 0)
            {
                return new CellRange(minRowIndex, minColumnIndex, maxRowIndex, maxColumnIndex);
            }
            return new CellRange();
        }

        private class Style
        {
            internal Style(ColorInfo? backgroundColor, Color? textColor, bool includeInScrollIntoView, string toolTip = null)
            {
                this.BackGroundColor = backgroundColor;
                this.TextColor = textColor;
                this.IncludeInScrollIntoView = includeInScrollIntoView;
                this.Tooltip = toolTip;
            }

            internal ColorInfo? BackGroundColor { get; private set; }
            internal Color? TextColor { get; private set; }
            internal bool IncludeInScrollIntoView { get; private set; }
            internal string Tooltip { get; private set; }
        }
    }
}
