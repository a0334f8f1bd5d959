using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// This class is an abstract base-class for the visualmapping table layout structure.
    /// This structure calculates the size of the table for a given data and settings. This
    /// can then be used to figure out the size of the table and more.
    /// </summary>
    [ApiVersion("3.0.0")]
    public abstract class TableLayout : IReadonlyTableLayout, IDisposable
    {
        /// <summary>
        /// Internal constructor.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal TableLayout() { }

        #region Settings
        /// <summary>
        /// Gets the font used by the table.
        /// </summary>
        [Obsolete("This API will not work on Linux. Please use FontMetadata instead.")]
        public Font Font
        {
            // Converts the internal font to a System.Drawing Font on every read.
            [ApiVersion("3.0.0")]
            get { return FontInternal.ConvertToSystemDrawing(); }
        }

        /// <summary>
        /// Gets the font used by the table. Equivalent to Font, but does not require access to system drawing.
        /// </summary>
        public FontMetadata FontMetadata
        {
            // Builds a new metadata object on each read, so callers do not share one instance.
            [ApiVersion("12.5.0")]
            get { return new FontInfo(this.FontInternal).ToMetadata(); }
        }

        /// <summary>
        /// Gets the width of the frozen columns.
        /// </summary>
        public int FrozenColumnsWidth
        {
            [ApiVersion("3.0.0")]
            get { return LayoutInternal.FrozenColumnsWidth; }
        }

        /// <summary>
        /// Gets the height of the frozen rows.
        /// </summary>
        public virtual int FrozenRowsHeight
        {
            [ApiVersion("3.0.0")]
            get { return LayoutInternal.FrozenRowsHeight; }
        }

        int IReadonlyTableLayout.HeaderColumnCount
        {
            get { return LayoutInternal.HeaderColumnCount; }
        }

        int IReadonlyTableLayout.HeaderRowCount
        {
            get { return LayoutInternal.HeaderRowCount; }
        }
        /// <summary>
        /// The height of the table in pixels.
        /// </summary>
        public virtual int Height
        {
            // The internal height is a long; the cast truncates tables taller than int.MaxValue
            // pixels. Use IReadonlyTableLayout.Height for the full value.
            [ApiVersion("3.0.0")]
            get { return (int)LayoutInternal.Height; }
        }

        /// <summary>
        /// The scroll position in pixels.
        /// </summary>
        public virtual Point ScrollPosition
        {
            // The internal scroll position may exceed int range; this conversion can overflow
            // rather than clamp.
            [ApiVersion("3.0.0")]
            get { return LayoutInternal.ScrollPosition.ToPointPossibleOverflow; }
        }

        /// <summary>
        /// The width of the table in pixels.
        /// </summary>
        public virtual int Width
        {
            [ApiVersion("3.0.0")]
            get { return LayoutInternal.Width; }
        }
        #endregion

        #region Color and fonts

        FontInfo? IReadonlyTableLayout.Font
        {
            get { return new FontInfo(FontInternal); }
        }

        #endregion

        #region Layout implementation

        /// <summary>
        /// Gets the number of columns in the view.
        /// </summary>
        public abstract int ColumnCount { [ApiVersion("3.0.0")] get; }

        internal abstract SfFont FontInternal { get; }

        /// <summary>
        /// Gets the number of frozen columns.
        /// </summary>
        public abstract int FrozenColumnCount { [ApiVersion("3.0.0")] get; }

        /// <summary>
        /// Gets the number of frozen rows.
        /// </summary>
        public abstract int FrozenRowCount { [ApiVersion("3.0.0")] get; }

        /// <summary>
        /// Gets the number of rows in the view.
        /// </summary>
        public abstract int RowCount { [ApiVersion("3.0.0")] get; }

        /// <summary>
        /// Width of the content cells as reported by the internal layout, kept separate from the
        /// total Width.
        /// </summary>
        internal int ContentCellsWidth { get { return LayoutInternal.ContentCellsWidth; } }
        internal int RowHeight { get { return LayoutInternal.RowHeight; } }

        bool IReadonlyTableLayout.IndicateFrozenColumns
        {
            get { return LayoutInternal.IndicateFrozenColumns; }
        }

        bool IReadonlyTableLayout.IndicateFrozenRows
        {
            // The cast selects the interface implementation of IndicateFrozenRows on the internal
            // layout.
            get { return ((IReadonlyTableLayout)LayoutInternal).IndicateFrozenRows; }
        }

        string IReadonlyTableLayout.TextForMissingImage
        {
            get { return LayoutInternal.TextForMissingImage; }
        }

        /// <summary>
        /// Gets the offset in pixels for the column.
        /// </summary>
        [ApiVersion("3.0.0")]
        public abstract int GetColumnOffset(int columnIndex);

        /// <summary>
        /// Gets the width in pixels for the column.
        /// </summary>
        [ApiVersion("3.0.0")]
        public abstract int GetColumnWidth(int columnIndex);

        /// <summary>
        /// Gets the height in pixels for the row.
        /// </summary>
        [ApiVersion("3.0.0")]
        public abstract int GetRowHeight(int rowIndex);

        /// <summary>
        /// Gets the offset in pixels for the row.
        /// </summary>
        [ApiVersion("3.0.0")]
        public abstract int GetRowOffset(int rowIndex);

        /// <summary>
        ///  Returns a CellRange covering all the cells that are even partially visible within the Rectangle
        /// </summary>
        [ApiVersion("3.0.0")]
        public CellRange GetCellRange(Rectangle rectangle)
        {
            // Convert to the layout's pixel type so the range lookup is independent of
            // System.Drawing.
            var r = new PixelRectangle(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
            // A zero-width or zero-height area covers no cells, so it returns CellRange.Empty
            // without asking the layout. Negative sizes are not caught here and go on to
            // LayoutInternal.
            if (r.Height == 0 || r.Width == 0)
            {
                return CellRange.Empty;
            }
            else
            {
                return LayoutInternal.GetCellRange(r);
            }
        }

        /// <summary>
        /// Forwards the viewport unchanged; unlike the Rectangle overload it does not short-circuit
        /// empty areas.
        /// </summary>
        CellRange IReadonlyTableLayout.GetCollapsableCellRange(PixelRectangle viewPort)
        {
            return LayoutInternal.GetCollapsableCellRange(viewPort);
        }

        /// <summary>
        ///  Returns a CellRange for the cell at the given Point
        /// </summary>
        [ApiVersion("3.0.0")]
        public CellRange GetCellRange(Point point)
        {
            // A point maps to the range of the single cell under it, or whatever the layout
            // returns when it falls outside the cells.
            return LayoutInternal.GetCellRange(new PixelPoint(point));
        }

        /// <summary>
        /// Gets each TableCell for the current rendered layout.
        /// </summary>
        /// <returns>An iterator of TableCell</returns>
        [ApiVersion("3.0.0")]
        public IEnumerable<TableCell> GetCells()
        {
            // Capture the layout before enumerating; a later reference mismatch means the cells
            // being produced belong to a layout that no longer applies.
            var currentLayout = LayoutInternal;
            foreach (var cell in LayoutInternal.GetCells())
            {
                yield return cell;

                // The check runs after each yield, so a layout swapped while the caller handled a
                // cell is caught before the next cell is produced. Comparing references works
                // because every change of layout properties replaces the LayoutInternal object
                // rather than mutating it.
                if (!ReferenceEquals(currentLayout, LayoutInternal))
                {
                    throw new InvalidOperationException("Cell iterator is invalid, because table layout properties changed.");
                }
            }
        }

        /// <summary>
        /// Gets each TableCell for the specified range of cells.
        /// </summary>
        /// <returns>An iterator of TableCell</returns>
        [ApiVersion("3.0.0")]
        public IEnumerable<TableCell> GetCells(CellRange cellRange)
        {
            var currentLayout = LayoutInternal;
            foreach (var tableCell in LayoutInternal.GetCells(cellRange))
            {
                yield return tableCell;

                if (!ReferenceEquals(currentLayout, LayoutInternal))
                {
                    throw new InvalidOperationException("Cell iterator is invalid, because table layout properties changed.");
                }
            }
        }

        /// <summary>
        /// Gets each TableCell for the specified range of cells.
        /// </summary>
        /// <returns>An iterator of TableCell</returns>
        [ApiVersion("3.0.0")]
        public IEnumerable<TableCell> GetCells(CellRange range, TableCellImageSizeProvider sizeProvider)
        {
            var currentLayout = LayoutInternal;
            // The public overload always passes true for postWorkerRequests; only callers inside
            // the assembly can enumerate without posting worker requests.
            foreach (var tableCell in LayoutInternal.GetCells(range, sizeProvider, true))
            {
                yield return tableCell;

                if (!ReferenceEquals(currentLayout, LayoutInternal))
                {
                    throw new InvalidOperationException("Cell iterator is invalid, because table layout properties changed.");
                }
            }
        }

        /// <summary>
        /// Same stale-layout check as the public overloads, but lets internal callers choose
        /// whether enumeration posts worker requests.
        /// </summary>
        internal IEnumerable<TableCell> GetCells(CellRange range, TableCellImageSizeProvider sizeProvider, bool postWorkerRequests)
        {
            var currentLayout = LayoutInternal;
            foreach (var tableCell in LayoutInternal.GetCells(range, sizeProvider, postWorkerRequests))
            {
                yield return tableCell;

                if (!ReferenceEquals(currentLayout, LayoutInternal))
                {
                    throw new InvalidOperationException("Cell iterator is invalid, because table layout properties changed.");
                }
            }
        }

        /// <summary>
        /// Gets the coordinates of the smallest rectangle containing the cells in the
        /// specified <see cref="CellRange"/>.
        /// </summary>
        /// <param name="cellRange"> The cell range.</param>
        /// <returns> The bounds in pixels.</returns>
        [ApiVersion("3.0.0")]
        public Rectangle GetCellsBounds(CellRange cellRange)
        {
            // Bounds are computed in the internal pixel type; converting to Rectangle can overflow
            // for very large tables.
            return LayoutInternal.GetCellsBounds(cellRange).ToRectanglePossibleOverflow;
        }

        [ApiVersion("3.0.0")]
        public void Dispose()
        {
            // Standard dispose pattern: release through Dispose(true), then suppress finalization
            // since cleanup already ran.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Derived classes release their resources here; disposing is false only when called from a
        /// finalizer.
        /// </summary>
        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Every public query delegates to this object; implementations replace it when layout
        /// properties change, which the cell iterators detect.
        /// </summary>
        internal abstract TableLayoutInternal LayoutInternal { get; }

        /// <summary>
        /// Exposes the untruncated long height, unlike the public int Height property.
        /// </summary>
        long IReadonlyTableLayout.Height
        {
            get { return LayoutInternal.Height; }
        }

        PixelPoint IReadonlyTableLayout.ScrollPosition
        {
            get { return LayoutInternal.ScrollPosition; }
        }

        PixelRectangle IReadonlyTableLayout.GetCellsBounds(CellRange cellRange)
        {
            return LayoutInternal.GetCellsBounds(cellRange);
        }

        ColorInfo IReadonlyTableLayout.GetBackgroundColor()
        {
            return LayoutInternal.GetBackgroundColor();
        }

        ColorInfo IReadonlyTableLayout.GetForegroundColor()
        {
            return LayoutInternal.GetForegroundColor();
        }


        #endregion
    }
}
