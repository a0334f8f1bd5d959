/*
 * Provides the shared geometry of a table layout. Subclasses supply row and column counts, row
 * heights, raw model column widths and cell enumeration, and the base class turns these into pixel
 * offsets, cell bounds, pixel-to-cell mapping, scroll-into-view positions, tooltips and styling
 * flags. Column widths are read from the subclass once, capped by the options, and kept as a
 * prefix-sum list that every column width and offset query reads. Header sizes and content sizes
 * are likewise computed on first read and reused. Frozen rows and columns exist only when the
 * options repeat headers, and the scrolling math shifts by their size so scroll positions can be
 * compared with absolute cell bounds. A generic subclass binds a layout to a TableBase model and
 * takes its color effects and plot messages from it.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Json;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Tables
{

    /// <summary>
    /// A layout of a Table. See <see cref="IReadonlyTableLayout"/> for documentation of properties.
    /// </summary>
    internal abstract class TableLayoutInternal : IReadonlyTableLayout
    {
        /// <summary>
        /// Selection indication choices; TableLayoutOptions.SelectionIndicationMode holds one of
        /// these, with None as its constructor default.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal enum TableSelectionIndicationMode
        {
            None,
            Row,
            Cell
        }

        /// <summary>
        /// Default for TableLayoutOptions.MaxColumnWidth and the upper bound applied by
        /// EnforceMinMax.
        /// </summary>
        internal const int MaxColumnWidth = 10000;
        /// <summary>
        /// Lower bound applied by EnforceMinMax.
        /// </summary>
        internal const int MinColumnWidth = 30;
        internal const int TextMaxLength = 1000;

        private readonly ColorEffect unmarkedColorEffect;
        private readonly ColorEffect markedColorEffect;
        private readonly Box containerBox;
        /// <summary>
        /// Prefix sums of column widths with ColumnCount + 1 entries: entry i is the left edge of
        /// column i and the last entry is the total width. EnsureColumnOffsets builds it on first
        /// use, and GetColumnOffset and GetColumnWidth read it.
        /// </summary>
        private ChunkedList<int> columnOffsets;

        /// <summary>
        /// Caches for the size getters below, filled on first read and returned as is afterwards.
        /// </summary>
        private long? contentCellsHeight;
        private int? contentCellsWidth;
        private int? rowHeadersWidth;
        private int? columnHeadersHeight;

        private Size suggestedSize;

        private readonly TableLayoutOptions layoutOptions;
        public TableLayoutOptions Options { get { return layoutOptions; } }

        /// <summary>
        /// Every argument except layoutOptions is null-checked; the options are stored as given and
        /// later read by the frozen-count and column-offset logic.
        /// </summary>
        internal TableLayoutInternal(TableLayoutOptions layoutOptions, ColorEffect unmarkedColorEffect, ColorEffect markedColorEffect, Box containerBox)
        {
            Robustness.ValidateArgumentNotNull("unmarkedColorEffect", unmarkedColorEffect);
            Robustness.ValidateArgumentNotNull("markedColorEffect", markedColorEffect);
            Robustness.ValidateArgumentNotNull("containerBox", containerBox);

            this.layoutOptions = layoutOptions;
            this.unmarkedColorEffect = unmarkedColorEffect;
            this.markedColorEffect = markedColorEffect;
            this.containerBox = containerBox;
        }

        public abstract int ColumnCount { get; }

        public abstract FontInfo? Font { get; }

        public abstract int HeaderColumnCount { get; }

        public abstract int HeaderRowCount { get; }

        public abstract int RowCount { get; }

        public abstract PixelPoint ScrollPosition { get; }

        internal abstract PixelRectangle MarkableArea { get; }

        /// <summary>
        /// Header columns count as frozen only when row headers repeat while scrolling; otherwise
        /// nothing is frozen horizontally.
        /// </summary>
        public int FrozenColumnCount
        {
            get { return Options.RepeatRowHeaders ? HeaderColumnCount : 0; }
        }

        public int RowHeadersWidth
        {
            get
            {
                if (HeaderColumnCount == 0)
                {
                    return 0;
                }
                // Clamping with ColumnCount keeps the range inside the offsets list when the
                // header count exceeds the real columns; e.g. 3 header columns over 2 columns sums
                // columns 0..1.
                if (rowHeadersWidth == null)
                {
                    var lastHeaderColumn = Math.Min(HeaderColumnCount, ColumnCount) - 1;
                    rowHeadersWidth = GetColumnRangeWidth(0, lastHeaderColumn);
                }
                return rowHeadersWidth.Value;
            }
        }

        public int FrozenColumnsWidth
        {
            get { return Options.RepeatRowHeaders ? RowHeadersWidth : 0; }
        }

        public int FrozenRowCount
        {
            get { return Options.RepeatColumnHeaders ? HeaderRowCount : 0; }
        }

        public int ColumnHeadersHeight
        {
            get {
                if (HeaderRowCount == 0)
                {
                    return 0;
                }
                if (columnHeadersHeight == null)
                {
                    // Row heights are summed as long and narrowed to int here.
                    columnHeadersHeight = (int)GetRowRangeHeight(0, HeaderRowCount - 1);
                }
                return columnHeadersHeight.Value;
            }
        }

        public int FrozenRowsHeight
        {
            get { return Options.RepeatColumnHeaders ? ColumnHeadersHeight : 0; }
        }

        /// <summary>
        /// Gets the total height. I.e. all heights for all rows.
        /// </summary>
        public long Height { get {return GetRowRangeHeight(0, RowCount - 1);} }

        public virtual int NonMovableColumnsWidth
        {
            get { return 0;  }
        }

        public string TextForMissingImage
        {
            get { return GetTextForMissingImageCore(); }
        }

        public int Width
        {
            get { return GetColumnRangeWidth(0, ColumnCount - 1); }
        }

        public Box ContainerBox
        {
            get { return containerBox; }
        }

        bool IReadonlyTableLayout.IndicateFrozenColumns
        {
            get { return IndicateFrozenColumns; }
        }

        bool IReadonlyTableLayout.IndicateFrozenRows
        {
            get { return false; }
        }

        internal long ContentCellsHeight
        {
            get
            {
                if (contentCellsHeight == null)
                {
                    // When every row is frozen, or there are no rows, the scrollable content has
                    // zero height and the range query is skipped.
                    contentCellsHeight = RowCount <= FrozenRowCount ? 0L : GetRowRangeHeight(FrozenRowCount, RowCount - 1);
                }
                return contentCellsHeight.Value;
            }
        }

        internal int ContentCellsWidth
        {
            get
            {
                if (contentCellsWidth == null)
                {
                    // If all columns are frozen the range is inverted and GetColumnRangeWidth
                    // yields 0.
                    contentCellsWidth = GetColumnRangeWidth(FrozenColumnCount, ColumnCount - 1);
                }
                return contentCellsWidth.Value;
            }
        }

        /// <summary>
        /// The base layout reports no messages; each read returns a new empty list.
        /// </summary>
        internal virtual IList<PlotMessage> PlotMessages
        {
            get { return new List<PlotMessage>(); }
        }

        internal abstract int RowHeight { get; }

        public abstract long GetRowOffset(int rowIndex);

        protected abstract int GetModelColumnWidthDoNotUse(int columnIndex);

        public abstract int GetRowHeight(int rowIndex);

        internal abstract long GetRowRangeHeight(int fromRow, int toRow);

        /// <summary>
        /// Gets the layout's suggested size.   
        /// This is the size needed to perfectly accommodate the entire contents of the table.
        /// </summary>
        [Protected]
        internal Size SuggestedSize
        {
            get { return suggestedSize; }
            set { suggestedSize = value; }
        }

        protected ColorEffect UnmarkedColorEffect
        {
            get { return unmarkedColorEffect; }
        }

        protected ColorEffect MarkedColorEffect
        {
            get { return markedColorEffect; }
        }

        /// <summary>
        /// Guards the one-time build of columnOffsets so concurrent first reads do not build it
        /// twice.
        /// </summary>
        private readonly object columnOffsetsLock = new object();


        /// <summary>
        /// Computes the scroll position that brings cellRange into the visible, non-frozen part of
        /// a view of the given size, returning true with that position only when it differs from
        /// scrollPosition; otherwise newScrollPosition stays PixelPoint.Empty. Each axis moves only
        /// when allowed, and by default minimally: cells above or left of the viewport align to its
        /// near edge, cells below or right to its far edge.
        /// </summary>
        public bool TryGetScrollIntoView(PixelPoint scrollPosition, out PixelPoint newScrollPosition, Size size,
            int scrollbarWidth, CellRange cellRange, bool allowHorizontalScroll, bool allowVerticalScroll, bool snapToRow, bool verticalCenter,
            bool horizontalCenter = false, bool horizontalCenterIfNeeded = false)
        {
            newScrollPosition = PixelPoint.Empty;

            var cellsBounds = GetCellsBounds(cellRange);
            // The usable viewport excludes the frozen header band and one scrollbar width on each
            // axis.
            var scrollViewSize = new Size(size.Width - FrozenColumnsWidth - scrollbarWidth, size.Height - FrozenRowsHeight - scrollbarWidth);
            var adjustedScrollPosition = scrollPosition;
            // Shifting by the frozen size puts the scroll position in absolute content
            // coordinates, matching GetCellsBounds; the shift is undone before returning.
            adjustedScrollPosition.Offset(FrozenColumnsWidth, FrozenRowsHeight);
            var viewPortBounds = new PixelRectangle(adjustedScrollPosition.X, adjustedScrollPosition.Y, scrollViewSize.Width, scrollViewSize.Height);

            var verticalPosition = adjustedScrollPosition.Y;

            if (allowVerticalScroll)
            {
                if (cellsBounds.Top < viewPortBounds.Top)
                {
                    verticalPosition = cellsBounds.Top;
                    if (verticalCenter)
                    {
                        // Centering subtracts half the whole view height, clamped so the position
                        // never goes negative.
                        verticalPosition = Math.Max(0, verticalPosition - size.Height / 2);
                    }
                }
                else if (cellsBounds.Bottom > viewPortBounds.Bottom)
                {
                    if (snapToRow)
                    {
                        // This holds the number of whole rows that fit in the viewport, assuming
                        // the uniform RowHeight; e.g. a 200 px viewport with 20 px rows gives 10,
                        // so target row 30 with a 20 px frozen band yields (30 - 10) * 20 + 20 =
                        // 420.
                        var firstVisibleRow = (int)(viewPortBounds.Height / RowHeight);
                        verticalPosition = (cellRange.FirstRowIndex - firstVisibleRow) * RowHeight + FrozenRowsHeight;
                    }
                    else
                    {
                        // Aligns the bottom of the cells with the viewport bottom.
                        verticalPosition = cellsBounds.Bottom - viewPortBounds.Height;
                    }

                    if (verticalCenter)
                    {
                        verticalPosition = verticalPosition + size.Height / 2;
                    }
                }

                // Keeps the absolute position at or past the frozen band, so the Y left after the
                // shift is undone is never negative.
                verticalPosition = Math.Max(FrozenRowsHeight, verticalPosition);
            }


            var horizontalPosition = adjustedScrollPosition.X;

            if (allowHorizontalScroll)
            {
                //snap to cell
                if (horizontalCenter)
                {
                    // Centers the cells horizontally in the viewport, clamped at 0.
                    var pos = cellsBounds.Left + cellsBounds.Width / 2 - viewPortBounds.Width / 2;
                    horizontalPosition = Math.Max(0, pos);
                }
                else
                {
                    var adjust = false;
                    if (cellsBounds.Left < viewPortBounds.Left)
                    {
                        horizontalPosition = cellsBounds.Left;
                        adjust = true;
                    }
                    else if (cellsBounds.Right > viewPortBounds.Right)
                    {
                        // Right-aligning can push the left edge of a cell wider than the viewport
                        // out of view; the Math.Min below pulls the position back to the cell's
                        // left edge, e.g. left 500, width 800 and a 300 px viewport give 1000,
                        // reduced to 500.
                        horizontalPosition = cellsBounds.Right - viewPortBounds.Width;
                        adjust = true;
                    }

                    // Recentering happens only when the cells were out of view; cells already
                    // visible stay put.
                    if (adjust && horizontalCenterIfNeeded)
                    {
                        var pos = cellsBounds.Left + cellsBounds.Width / 2 - viewPortBounds.Width / 2;
                        horizontalPosition = Math.Max(0, pos);
                    }

                    // if the cell fits in the viewport, move the entire cell into view
                    horizontalPosition = Math.Min(cellsBounds.Left, horizontalPosition);
                }
            }

            var scrollIntoView = new PixelPoint(horizontalPosition, verticalPosition);
            // Removes the frozen shift again so the result is in the same coordinates as
            // scrollPosition.
            scrollIntoView.Offset(-FrozenColumnsWidth, -FrozenRowsHeight);
            if (!scrollIntoView.Equals(scrollPosition))
            {
                newScrollPosition = scrollIntoView;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the smallest <see cref="CellRange"/> included or intersected by the given <see cref="PixelRectangle"/> 
        /// </summary>
        /// <param name="rectangle">The rectangle.</param>
        public CellRange GetCellRange(PixelRectangle rectangle)
        {
            // Negative sizes and rectangles lying wholly outside the table give an empty range;
            // otherwise both corners are mapped to cells.
            if (rectangle.Width < 0 || rectangle.Height < 0)
            {
                return CellRange.Empty;
            }

            if (rectangle.Top >= Height || rectangle.Left >= Width || rectangle.Bottom < 0 || rectangle.Right < 0)
            {
                return CellRange.Empty;
            }

            var cellRectangle = MapPixelRectangleToCellRectangleDoNotUse(rectangle);

            return CellRange.FromRectangle(cellRectangle);
        }

        public CellRange GetCellRange(PixelPoint point)
        {
            // Only points inside the table's pixel extent map to a cell.
            if (point.X < 0 || point.X >= Width || point.Y < 0 || point.Y >= Height)
            {
                return CellRange.Empty;
            }

            var cellRectangle = MapPointToRowCol(point);
            // MapPointToRowCol returns the column in X and the row in Y, so they are swapped into
            // CellRange's row-first order.
            return new CellRange(cellRectangle.Y, cellRectangle.X);
        }

        public IEnumerable<TableCell> GetCells()
        {
            // Empty tables yield nothing, which also avoids building a range ending at index -1.
            if (ColumnCount == 0 || RowCount == 0)
            {
                yield break;
            }
            foreach (var item in GetCells(new CellRange(0, 0, RowCount - 1, ColumnCount - 1)))
                yield return item;
        }

        /// <summary>
        /// Gets the cells included (wholly or partially) in the given <see cref="CellRange"/> 
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="sizeProvider">the <see cref="TableCellImageSizeProvider"/>.</param>
        /// <param name="postWorkerRequests">Flags whether embedded <see cref="IVisualizationWorker"/>'s should be allowed to post requests to the layout.</param>
        public IEnumerable<TableCell> GetCells(CellRange range, TableCellImageSizeProvider sizeProvider, bool postWorkerRequests)
        {
            // The size provider is required here; the one-argument overload supplies
            // TableCell.DefaultImageSizeProvider and allows worker requests.
            Robustness.ValidateArgumentNotNull("sizeProvider", sizeProvider);
            return GetCellsImplementation(range, sizeProvider, postWorkerRequests);
        }

        protected abstract IEnumerable<TableCell> GetCellsImplementation(CellRange range, TableCellImageSizeProvider sizeProvider, bool postWorkerRequests);

        public int GetColumnOffset(int columnIndex)
        {
            EnsureColumnOffsets();
            // Valid indices run from 0 to ColumnCount; index ColumnCount gives the total width.
            return columnOffsets[columnIndex];
        }

        /// <summary>
        /// Gets the cells included in the given <see cref="CellRange"/> 
        /// </summary>
        /// <param name="range">The range.</param>
        public IEnumerable<TableCell> GetCells(CellRange range)
        {
            return GetCellsImplementation(range, TableCell.DefaultImageSizeProvider, true);
        }

        public PixelRectangle GetCellsBounds(CellRange cellRange)
        {
            if (cellRange.IsEmpty)
            {
                return PixelRectangle.Empty;
            }

            // Ranges reaching outside the table throw ArgumentOutOfRangeException.
            ValidateValidRange(cellRange);

            // Top is the summed height of all rows before the first row; left is likewise the
            // summed width of the preceding columns.
            long top = 0;
            if (cellRange.FirstRowIndex > 0)
            {
                top = GetRowRangeHeight(0, cellRange.FirstRowIndex - 1);
            }

            long left = 0;
            if (cellRange.FirstColumnIndex > 0)
            {
                left = GetColumnRangeWidth(0, cellRange.FirstColumnIndex - 1);
            }

            var width = GetColumnRangeWidth(cellRange.FirstColumnIndex, cellRange.LastColumnIndex);

            var height = GetRowRangeHeight(cellRange.FirstRowIndex, cellRange.LastRowIndex);

            return new PixelRectangle(left, top, (long)width, height);
        }

        /// <summary>
        /// Gets the <see cref="CellRange"/> that can be collapsed at the current viewport 
        /// </summary>
        /// <param name="viewPort">Current viewport</param>
        /// <returns>A <see cref="CellRange"/></returns>
        public CellRange GetCollapsableCellRange(PixelRectangle viewPort)
        {
            if (ColumnCount == 0 || RowCount == 0)
            {
                return CellRange.Empty;
            }

            // The outside-the-table check applies only when both scrollable rows and scrollable
            // columns exist; otherwise the corners are mapped without it.
            if (FrozenColumnCount < ColumnCount && FrozenRowCount < RowCount)
            {
                if (viewPort.Top >= Height || viewPort.Left >= Width || viewPort.Bottom < 0 || viewPort.Right < 0)
                {
                    return CellRange.Empty;
                }
            }

            var topLeft = MapPointToRowCol(viewPort.Location);
            // The bottom-right corner is the last pixel inside the viewport, e.g. left 100 and
            // width 50 give x = 149; a zero or negative extent uses the top-left coordinate
            // instead.
            var pixelPoint = new PixelPoint(viewPort.Width > 0 ? viewPort.Left + viewPort.Width - 1 : viewPort.Left,
                viewPort.Height > 0 ? viewPort.Top + viewPort.Height - 1 : viewPort.Top);
            var bottomRight = MapPointToRowCol(pixelPoint);

            // The last two arguments flag an empty height and an empty width.
            return new CellRange(topLeft.Y, topLeft.X, bottomRight.Y, bottomRight.X, viewPort.Height <= 0, viewPort.Width <= 0);
        }

        public int GetColumnWidth(int columnIndex)
        {
            EnsureColumnOffsets();
            // The width is the difference of adjacent prefix sums, so it already reflects the
            // Options.MaxColumnWidth cap.
            return columnOffsets[columnIndex + 1] - columnOffsets[columnIndex];
        }

        /// <summary>
        /// Gets the background color
        /// </summary>
        public ColorInfo GetBackgroundColor()
        {
            var backgroundLayer = containerBox.GetBackgroundColorInHierarchy();
            return backgroundLayer;
        }

        /// <summary>
        /// Gets the foreground color which typically is a general cell foreground text color.
        /// </summary>
        public ColorInfo GetForegroundColor()
        {
            return containerBox.Color;
        }

        /// <summary>
        /// Builds the tooltip for the cell at point and reports the range's bounds and the tuple
        /// id. Each cell in the range overwrites tooltip, so with several cells the last one wins,
        /// except that a non-empty value-renderer tooltip is returned at once.
        /// </summary>
        internal virtual string GetToolTip(PixelPoint point, out PixelRectangle cellBounds, out string tupleId)
        {
            string tooltip = string.Empty;
            tupleId = string.Empty;

            var cellRange = GetCellRange(point);
            cellBounds = GetCellsBounds(cellRange);
            foreach (var cell in GetCells(cellRange))
            {
                tupleId = GetTupleId(cell.RowIndex, cell.ColumnIndex);
                var cellTooltip = cell.Tooltip;
                var noTooltip = string.IsNullOrWhiteSpace(cellTooltip);
                // Plain cells without their own tooltip show their text, or the data type's
                // invalid-value text when the value is null.
                if (!cell.CanHaveImage && noTooltip)
                {
                    if (cell.DataValue != null && cell.DataValue.IsNullValue)
                    {
                        tooltip = cell.DataValue.DataType.Formatter.FormatInvalid(null);
                    }
                    else
                    {
                        tooltip = cell.Text;
                    }

                    continue;
                }

                if (cell.CanHaveImage)
                {
                    tooltip = cell.GetValueRendererTooltip();
                    if (!string.IsNullOrEmpty(tooltip)) return tooltip; //if there is no ValueRenderer, then go use the CellRenderer logic below

                    string cellErrorText;
                    // The image is only probed for existence and error text, and is disposed at
                    // the end of the block.
                    using (SfImage image = cell.GetImage(out cellErrorText))
                    {
                        if (image == null)
                        {
                            // Without an image the priority is the cell's own tooltip, then the
                            // error text, then a generic could-not-be-rendered message.
                            if (!noTooltip)
                            {
                                tooltip = cellTooltip;
                                continue;
                            }
                            if (!string.IsNullOrWhiteSpace(cellErrorText))
                            {
                                tooltip = cellErrorText;
                                continue;
                            }
                            tooltip = Resources.ValueCouldNotBeRendered;
                            continue;
                        }
                        else
                        {
                            // With an image, only an error text replaces what
                            // GetValueRendererTooltip returned.
                            if (!string.IsNullOrWhiteSpace(cellErrorText))
                            {
                                tooltip = cellErrorText;
                            }
                            continue;
                        }
                    }
                }

                // Only plain cells that have their own tooltip reach this line, and they take it.
                tooltip = !noTooltip ? cellTooltip : string.Empty;                
            }

            return tooltip;
        }

        internal virtual string GetTupleId(int rowIndex, int columnIndex)
        {
            return string.Empty;
        }

        public virtual int GetViewRowIndex(int rowIndex, int colIndex)
        {
            // Subclasses that need view row lookup must override this; the base throws.
            throw new NotImplementedException("You need to implement GetViewRowIndex for the table layout you need to use it for!");
        }

        public virtual bool IsCellEditable(int rowIndex, int columnIndex)
        {
            return false;
        }

        /// <summary>
        /// Clamps a width into MinColumnWidth..MaxColumnWidth, e.g. 5 becomes 30 and 20000 becomes
        /// 10000.
        /// </summary>
        internal static int EnforceMinMax(int width)
        {
            width = Math.Min(width, MaxColumnWidth);
            width = Math.Max(width, MinColumnWidth);
            return width;
        }

        internal virtual bool IndicateFrozenColumns
        {
            get { return false; }
        }

        [Protected]
        internal static string TruncateString(string s, int maxLength)
        {
            // Null passes through; strings longer than maxLength keep their first maxLength
            // characters.
            return s != null && s.Length > maxLength ? s.Substring(0, maxLength) : s;
        }

        /// <summary>
        /// Returns a <see cref="JsonBundle"/> holding individual styling for the specified cell.
        /// </summary>
        internal virtual JsonBundle GetIndividualStyleBundle(int rowIndex, int columnIndex)
        {
            throw new System.NotImplementedException();
        }

        internal int GetColumnRangeWidth(int fromCol, int toCol)
        {
            // Right edge of toCol minus left edge of fromCol; e.g. offsets 0, 50, 10050, 10090
            // give columns 1..2 a width of 10050 - 50 + 40 = 10040. An inverted range, including
            // 0..-1 for an empty table, yields 0.
            return fromCol <= toCol ? GetColumnOffset(toCol) - GetColumnOffset(fromCol) + GetColumnWidth(toCol) : 0;
        }

        [DoNotUseOutsideAssembly]
        internal virtual Rectangle GetCoveredRange(int row, int col)
        {
            return Rectangle.Empty;
        }

        internal virtual IEnumerable<PixelRectangle> GetHighlightedCellRectangles(PixelRectangle visibleBounds, object highlight)
        {
            return null;
        }

        internal virtual IEnumerable<CellPosition> GetHighlightedCells(PixelRectangle visibleBounds, object highlight)
        {
            yield break;
        }

        internal virtual IEnumerable<PixelRectangle> GetHighlightedCellRectangles(IEnumerable<CellPosition> cells)
        {
            return null;
        }

        internal virtual IEnumerable<CellPosition> GetHighlightedCells(CellPosition cellPosition)
        {
            return null;
        }

        /// <summary>
        /// Scans columns left to right, summing widths until one contains x; pixelRemainder is that
        /// column's left edge minus x, so zero or negative, e.g. widths 50 and 100 with x = 70 give
        /// column 1 and -20. When no column contains x the last column is returned with the
        /// remainder taken from its left edge, and -1 when there are no columns.
        /// </summary>
        internal int MapPixelToColumn(long x, out long pixelRemainder)
        {
            long rangeStart = 0;
            int col = -1;
            pixelRemainder = 0;
            for (int i = 0; i < ColumnCount; i++)
            {
                int w = GetColumnWidth(i);
                if (x >= rangeStart && x < rangeStart + w)
                {
                    col = i;
                    pixelRemainder = rangeStart - x;
                    break;
                }
                rangeStart += w;
            }
            if ((col == -1) && (ColumnCount > 0))
            {
                col = ColumnCount - 1;
                pixelRemainder = rangeStart - x - GetColumnWidth(col);
            }
            return col;
        }

        internal virtual int MapPixelToRow(long y)
        {
            // Assumes every row is RowHeight pixels tall and clamps the result into the row range,
            // e.g. y = 95 with 20 px rows gives row 4.
            return LimitToRowRange((int)(y / RowHeight));
        }

        internal virtual bool TryGetNavigateHighlight(CellPosition startCell, NavigateDirection direction, out CellPosition endCell)
        {
            endCell = CellPosition.Empty;
            return false;
        }

        internal virtual bool TryGetNextMarkedCell(object highlightObject, PixelRectangle visibleBounds, NavigateDirection direction, out CellPosition endCell)
        {
            endCell = CellPosition.Empty;
            return false;
        }

        internal virtual bool TryGetNavigateMarking(CellPosition startCell, NavigateDirection direction, out CellPosition endCell)
        {
            endCell = CellPosition.Empty;
            return false;
        }

        /// <summary>
        /// Packs the plot messages into an error bundle with parallel arrays of texts and fonts,
        /// one entry per message in order; with no messages it returns false and a null bundle.
        /// </summary>
        internal bool TryGetError(out JsonBundle layoutAsError)
        {
            layoutAsError = null;
            if (PlotMessages.Count > 0)
            {
                string[] messages = PlotMessages.Select(m => m.Text).ToArray();
                WebView.Json.JsonFont[] fonts = PlotMessages.Select(m => new WebView.Json.JsonFont(m.Font)).ToArray();
                layoutAsError = new JsonBundle
                {
                    { "isError", true },
                    { "messages", messages },
                    { "font", fonts }
                };
            }
            return layoutAsError != null;
        }

        /// <summary>
        /// Returns false with both indices at -1 for points outside the table; otherwise the row
        /// comes from MapPixelToRow and the column from MapPixelToColumn, whose remainder is
        /// discarded.
        /// </summary>
        internal bool TryGetCellIndices(PixelPoint point, out int rowIndex, out int columnIndex)
        {
            rowIndex = -1;
            columnIndex = -1;

            var plotBounds = new PixelRectangle(0, 0, Width, Height);
            if (!plotBounds.Contains(point))
            {
                return false;
            }

            long remainder;
            columnIndex = MapPixelToColumn(point.X, out remainder);
            rowIndex = MapPixelToRow(point.Y);
            return true;
        }

        /// <summary>
        /// Same top-left computation as GetCellsBounds, but without range validation.
        /// </summary>
        internal PixelPoint GetCellLocation(int row, int col)
        {
            long top = 0;
            if (row > 0)
            {
                top = GetRowRangeHeight(0, row - 1);
            }

            long left = 0;
            if (col > 0)
            {
                left = GetColumnRangeWidth(0, col - 1);
            }

            return new PixelPoint(left, top);
        }

        internal CellClassFlag AddColumnStylingPseudoClasses(int columnIndex, CellClassFlag cellClasses)
        {
            if (columnIndex < HeaderColumnCount)
            {
                return cellClasses;
            }

            // Parity counts from the first non-header column, so with two header columns column 2
            // is even and column 3 odd; header columns get no parity flag.
            var pseudo = (columnIndex - HeaderColumnCount) % 2;
            var isEven = pseudo == 0;
            cellClasses |= isEven ? CellClassFlag.EvenColumn : CellClassFlag.OddColumn;
            return cellClasses;
        }

        internal CellClassFlag AddRowStylingPseudoClasses(int rowIndex, CellClassFlag cellClasses)
        {
            if (rowIndex < HeaderRowCount)
            {
                return cellClasses;
            }

            // Row parity likewise starts at the first non-header row, and header rows get no flag.
            var pseudo = (rowIndex - HeaderRowCount) % 2;
            var isEven = pseudo == 0;
            cellClasses |= isEven ? CellClassFlag.EvenRow : CellClassFlag.OddRow;
            return cellClasses;
        }

        protected virtual string GetTextForMissingImageCore()
        {
            return "[...]";
        }

        /// <summary>
        /// With no rows both bounds collapse and the result is -1.
        /// </summary>
        protected int LimitToRowRange(int row)
        {
            if (row < 0)
            {
                row = 0;
            }

            if (row > RowCount - 1)
            {
                row = RowCount - 1;
            }

            return row;
        }

        protected void ValidateValidRange(CellRange range)
        {
            if (range.FirstColumnIndex < 0 || range.LastColumnIndex > ColumnCount - 1 || range.FirstRowIndex < 0 || range.LastRowIndex > RowCount - 1)
            {
                throw new ArgumentOutOfRangeException("range");
            }
        }

        private void EnsureColumnOffsets()
        {
            lock (columnOffsetsLock)
            {
                if (columnOffsets == null)
                {
                    var columnCount = ColumnCount;
                    // Capacity covers one offset per column plus the closing total.
                    columnOffsets = new ChunkedList<int>(columnCount + 1);
                    var x = 0;
                    for (int i = 0; i < columnCount; i++)
                    {
                        columnOffsets.Add(x);
                        var w = GetModelColumnWidthDoNotUse(i);
                        // Each model width is capped at Options.MaxColumnWidth before
                        // accumulating, with no lower bound here; e.g. widths 50, 20000, 40 with
                        // the default cap give offsets 0, 50, 10050, 10090.
                        w = w > Options.MaxColumnWidth ? Options.MaxColumnWidth : w;
                        x += w;
                    }

                    // The final entry is the total width, which GetColumnWidth needs for the last
                    // column.
                    columnOffsets.Add(x);
                }
            }
        }

        private Rectangle MapPixelRectangleToCellRectangleDoNotUse(PixelRectangle rect)
        {
            var topLeft = MapPointToRowCol(new PixelPoint(rect.Left, rect.Top));
            // The far corner is the last pixel inside the rectangle; a zero-size rectangle maps
            // both corners from the same pixel.
            var xOffset = rect.Left + (rect.Width == 0 ? 0 : rect.Width - 1);
            var yOffset = rect.Top + (rect.Height == 0 ? 0 : rect.Height - 1);
            var bottomRight = MapPointToRowCol(new PixelPoint(xOffset, yOffset));

            // Width and height here are index spans, so a single cell gives a 0 x 0 rectangle.
            return new Rectangle(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y);
        }

        private Point MapPointToRowCol(PixelPoint point)
        {
            long p;
            return new Point { X = MapPixelToColumn(point.X, out p), Y = MapPixelToRow(point.Y) };
        }

        /// <summary>
        /// True only when exactly one highlighted cell is found; enumeration stops at the second
        /// cell, and highlightedCell then holds that second cell even though false is returned.
        /// </summary>
        internal static bool TryGetFirstHighlightedCell(object highlightObject, PixelRectangle visibleBounds,
            TableLayoutInternal layout, out CellPosition highlightedCell)
        {
            highlightedCell = CellPosition.Empty;
            var cells = layout.GetHighlightedCells(visibleBounds, highlightObject);
            var count = 0;
            foreach (var cell in cells)
            {
                highlightedCell = cell;
                count++;
                if (count > 1) break;
            }
            return count == 1;
        }
    }

    /// <summary>
    /// Binds a layout to a TableBase model: the color effects come from the model at construction,
    /// and plot messages are regenerated from it on each read.
    /// </summary>
    internal abstract class TableLayoutInternalFromVisualization<TVisualization> : TableLayoutInternal
        where TVisualization : TableBase
    {
        private readonly TVisualization plot;

        protected TableLayoutInternalFromVisualization(TableLayoutOptions layoutOptions, TVisualization model, Elteno.Dxp.Application.Visuals.Styles.Box containerBox)
            : base(layoutOptions, model.GetUnmarkedColorEffect(containerBox), model.MarkedColorEffect, containerBox)
        {
            plot = model;
        }

        /// <summary>
        /// The default context-menu bundle carries only the cell indices; isInAuthorMode is not
        /// used here.
        /// </summary>
        internal virtual JsonBundle GetContextMenuOptions(int rowIndex, int columnIndex, bool isInAuthorMode)
        {
            return new JsonBundle()
            {
                {"rowIndex", rowIndex},
                {"columnIndex", columnIndex}
            };
        }

        /// <summary>
        /// Sealed; each read asks the plot to fill a fresh list, so callers reading it several
        /// times trigger several generations.
        /// </summary>
        internal override sealed IList<PlotMessage> PlotMessages
        {
            get
            {
                var plotMessages = new List<PlotMessage>();
                plot.GeneratePlotMessages(plotMessages);
                return plotMessages;
            }
        }

        internal Box GetContainerBoxWithoutOverrides()
        {
            // Fonts are considered styling by VisualizationView so plot.GetContainerBoxWithoutOverrides() will prevent font
            // styling from being applied. We need to use the font style from the visualization view (to emulate user experience)
            // but we have to do it ourself since we're not giving the default styling to the view (for performance reasons).
            var styleSheetWithStyleManagerStyles = Plot.Context.GetService<StyleManager>().StyleSheet.AddOverride(Plot.GetFontOverrideStyleSheet());
            var boxWithoutOverrides = Box.CreatePath(ContainmentModel.VisualContent, styleSheetWithStyleManagerStyles);
            boxWithoutOverrides.AddClasses(plot.EnumerateClasses());
            return boxWithoutOverrides;
        }

        internal virtual CellId<TVisualization> CreateCellId(CellPosition position)
        {
            return CellId<TVisualization>.CreateCellIdDoNotUse(position);
        }

        internal TVisualization Plot { get { return plot; } }
    }
}
