/*
 * Gives the export a view of a read-only table layout. It exposes the overall size, the counts and
 * extents of the frozen rows and columns, each row's height and column's width, and the cells of a
 * range. Incoming ranges are IEltenoCellRange objects whose CellRange value is cast to CellRange
 * before it reaches the layout. The wrapper owns the layout: Dispose disposes the layout when it
 * is disposable and then drops the reference, so no member may be used after Dispose.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Tables;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    ///     Wraps <see cref="IReadonlyTableLayout" />.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class EltenoTableLayoutWrapper : IEltenoTableLayout, IDisposable
    {
        /// <summary>
        /// Not readonly, because Dispose sets it to null.
        /// </summary>
        private IReadonlyTableLayout tableLayout;

        /// <summary>
        ///     Initializes a new instance of the <see cref="EltenoTableLayoutWrapper" /> class.
        /// </summary>
        /// <param name="tableLayout">TableLayout to wrap.</param>
        public EltenoTableLayoutWrapper(IReadonlyTableLayout tableLayout)
        {
            this.tableLayout = tableLayout;
        }

        /// <inheritdoc />
        public int FrozenRowCount
        {
            get { return this.tableLayout.FrozenRowCount; }
        }

        /// <inheritdoc />
        public int FrozenColumnCount
        {
            get { return this.tableLayout.FrozenColumnCount; }
        }

        /// <inheritdoc />
        public int FrozenRowsHeight
        {
            get { return this.tableLayout.FrozenRowsHeight; }
        }

        /// <inheritdoc />
        public int FrozenColumnsWidth
        {
            get { return this.tableLayout.FrozenColumnsWidth; }
        }

        /// <inheritdoc />
        public int RowCount
        {
            get { return this.tableLayout.RowCount; }
        }

        /// <inheritdoc />
        public int ColumnCount
        {
            get { return this.tableLayout.ColumnCount; }
        }

        /// <inheritdoc />
        public int Width
        {
            get { return this.tableLayout.Width; }
        }

        /// <inheritdoc />
        public long Height
        {
            get { return this.tableLayout.Height; }
        }

        /// <inheritdoc />
        public PixelRectangle GetCellsBounds(IEltenoCellRange cellRange)
        {
            // The range's CellRange object must really be a CellRange; otherwise the cast throws
            // InvalidCastException.
            return tableLayout.GetCellsBounds((CellRange)cellRange.CellRange);
        }

        /// <inheritdoc />
        public int GetColumnWidth(int columnIndex)
        {
            return this.tableLayout.GetColumnWidth(columnIndex);
        }

        /// <inheritdoc />
        public int GetRowHeight(int rowIndex)
        {
            return this.tableLayout.GetRowHeight(rowIndex);
        }

        /// <inheritdoc />
        public IEnumerable<IEltenoTableCell> GetCells(IEltenoCellRange cellRange)
        {
            // The cells are copied into a list, so the result does not change with later layout
            // changes and can be enumerated more than once.
            List<IEltenoTableCell> cells = new List<IEltenoTableCell>();

            foreach (TableCell cell in this.tableLayout.GetCells((CellRange)cellRange.CellRange))
            {
                // Each cell gets its own new wrapper; wrappers are not reused between calls.
                cells.Add(new EltenoTableCellWrapper(cell));
            }

            return cells;
        }

        /// <inheritdoc />
        public IEltenoCellRange CreateCellRange(int firstRowIndex, int firstColumnIndex, int lastRowIndex, int lastColumnIndex)
        {
            // The range is built from the four indices alone; nothing here checks them against
            // RowCount or ColumnCount.
            return new EltenoCellRangeWrapper(firstRowIndex, firstColumnIndex, lastRowIndex, lastColumnIndex);
        }

        #region IDisposable Support
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Sealed class with no finalizer, so this is the only path into Dispose(bool).
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // The false branch does nothing, because only Dispose() calls this method, always with
            // true.
            if (disposing)
            {
                // Dispose of wrapped IReadonlyTableLayout
                IDisposable info = this.tableLayout as IDisposable;
                // A layout that is not disposable is simply released without further cleanup.
                if (info != null)
                {
                    info.Dispose();
                }
                // After this, a second Dispose call casts null, gets null, skips disposal and does
                // nothing more.
                this.tableLayout = null;
            }
        }
        #endregion
    }
}
