using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A immutable cell range (rectangle) of a table-like data set, <a href="cell-level-coloring">CellStyling</a> or <a href="table">TablePlot</a>.
	/// </summary>
	[ApiVersion("3.0.0")]
	public struct CellRange
	{
        /// <summary>
        /// Emptiness is stored negated so that the default struct value, with both flags false, is
        /// an empty range; Empty relies on this.
        /// </summary>
        private readonly int firstRowIndex;
        private readonly int firstColumnIndex;
        private readonly int lastRowIndex;
        private readonly int lastColumnIndex;
        private readonly bool isNotEmptyRows;
        private readonly bool isNotEmptyColumns;

		/// <summary>
		/// Creates a cell range with the given first row index, first column index, last row index and last column index.
		/// </summary>
		[ApiVersion("3.0.0")]
		public CellRange(int firstRowIndex, int firstColumnIndex, int lastRowIndex, int lastColumnIndex)
		{
		    // Equal first and last indices are allowed and mean a single row or column; only last
		    // before first is rejected.
		    if (lastRowIndex < firstRowIndex || lastColumnIndex < firstColumnIndex)
		    {
		        throw new ArgumentException("Negative cell ranges are not allowed.");
		    }
            this.firstRowIndex = firstRowIndex;
            this.firstColumnIndex = firstColumnIndex;
            this.lastRowIndex = lastRowIndex;
            this.lastColumnIndex = lastColumnIndex;
            isNotEmptyRows = true;
            isNotEmptyColumns = true;
		}

		/// <summary>
		/// Creates a new cell range that contains a single cell at the specified row index and column index. 
		/// The created cell range is equal to a cell position.
		/// </summary>
		/// <param name="rowIndex"></param>
		/// <param name="columnIndex"></param>
		[ApiVersion("3.0.0")]
        public CellRange(int rowIndex, int columnIndex) : this(rowIndex, columnIndex, rowIndex, columnIndex)
        {
        }

        internal CellRange(Elteno.Dxp.Application.Visuals.Components.CellPosition cellPosition)
            : this(cellPosition.RowIndex, cellPosition.ColIndex)
        {
        }

        /// <summary>
        /// The chained constructor still checks that last is not before first, and then the
        /// emptiness flags given here replace the ones it set.
        /// </summary>
        internal CellRange(int firstRowIndex, int firstColumnIndex, int lastRowIndex, int lastColumnIndex, bool isEmptyRows, bool isEmptyColumns)
            : this(firstRowIndex, firstColumnIndex, lastRowIndex, lastColumnIndex)
        {
            // With an empty axis the indices are kept, so ContainsRow and ContainsColumn still
            // answer by index alone.
            isNotEmptyRows = !isEmptyRows;
            isNotEmptyColumns = !isEmptyColumns;
        }

		/// <summary>
		/// An empty cell range.
		/// </summary>
		public static CellRange Empty
        {
			[ApiVersion("3.0.0")]
			get { return new CellRange(); }
        }

		/// <summary>
		/// The index of the first row in this range.
		/// </summary>
		public int FirstRowIndex
        {
			[ApiVersion("3.0.0")]
			get { return firstRowIndex; }
        }

		/// <summary>
		/// The index of the first column in this range.
		/// </summary>
		public int FirstColumnIndex
        {
			[ApiVersion("3.0.0")]
			get { return firstColumnIndex; }
        }

		/// <summary>
		/// The index of the last row in this range.
		/// </summary>
		public int LastRowIndex
        {
			[ApiVersion("3.0.0")]
			get { return lastRowIndex; }
        }

		/// <summary>
		/// The index of the last column in this range.
		/// </summary>
		public int LastColumnIndex
        {
			[ApiVersion("3.0.0")]
			get { return lastColumnIndex; }
        }

		/// <summary>
		/// The number of rows in this range.
		/// </summary>
		public int RowCount
		{
			// The bounds are inclusive, so rows 3..5 count as 3.
			[ApiVersion("3.0.0")]
			get { return IsEmptyRows ? 0 : LastRowIndex - FirstRowIndex + 1; }
		}

		/// <summary>
		/// The number of columns in this range.
		/// </summary>
		public int ColumnCount
		{
			[ApiVersion("3.0.0")]
			get { return IsEmptyColumns ? 0 : LastColumnIndex - FirstColumnIndex + 1; }
		}

		/// <summary>
		/// Returns <code>true</code> if this cell range is empty (contains no cells), otherwise returns <code>false</code>
		/// </summary>
		public bool IsEmpty
		{
			[ApiVersion("3.0.0")]
			get
			{
			    // A range with no rows or no columns has no cells, even if the other axis is not
			    // empty.
			    return IsEmptyColumns || IsEmptyRows;	
			}
		}

        internal bool IsEmptyRows
        {
            get { return !isNotEmptyRows; }
        }
        internal bool IsEmptyColumns
        {
            get { return !isNotEmptyColumns; }
        }

        internal delegate void CellAction(int rowIndex, int columnIndex);
        internal delegate void ColumnAction(int columnIndex);
        internal delegate void RowAction(int rowIndex);

        internal void ForEach(CellAction action)
        {
            // Cells are visited row by row, and every column of one row is visited before the next
            // row.
            if (IsEmpty)
                return;
            for (int rowIndex = FirstRowIndex; rowIndex <= LastRowIndex; rowIndex++)
            {
                for (int colIndex = FirstColumnIndex; colIndex <= LastColumnIndex; colIndex++)
                {
                    action(rowIndex, colIndex);
                }
            }
        }

        internal void ForEachColumn(ColumnAction action)
        {
            // Only the column axis is checked, so the columns are still visited when the rows are
            // empty.
            if (IsEmptyColumns)
                return;
            for (int colIndex = FirstColumnIndex; colIndex <= LastColumnIndex; colIndex++)
            {
                action(colIndex);
            }
        }

        internal void ForEachRow(RowAction action)
        {
            // Only the row axis is checked, so the rows are still visited when the columns are
            // empty.
            if (IsEmptyRows)
                return;
            for (int rowIndex = FirstRowIndex; rowIndex <= LastRowIndex; rowIndex++)
            {
                action(rowIndex);
            }
        }

        internal CellRange Intersect(CellRange valueCellRange)
        {
            if (IsEmpty || valueCellRange.IsEmpty)
                return Empty;
            // Clamp to the later first index and the earlier last index. For example, rows 1..5
            // intersected with rows 3..8 give rows 3..5.
            int firstRow = FirstRowIndex < valueCellRange.FirstRowIndex ? valueCellRange.FirstRowIndex : FirstRowIndex;
            int lastRow = LastRowIndex > valueCellRange.LastRowIndex ? valueCellRange.LastRowIndex : LastRowIndex;
            int firstColumn = FirstColumnIndex < valueCellRange.FirstColumnIndex ? valueCellRange.FirstColumnIndex : FirstColumnIndex;
            int lastColumn = LastColumnIndex > valueCellRange.LastColumnIndex ? valueCellRange.LastColumnIndex : LastColumnIndex;
            // A range is disjoint on an axis when it lies wholly before or wholly after the other
            // one. In that case the clamped bounds above would be inverted, and the constructor
            // would throw, so this check must come before it.
            bool notIntersectsRows = (firstRowIndex < valueCellRange.firstRowIndex && lastRowIndex < valueCellRange.firstRowIndex)
                || (firstRowIndex > valueCellRange.lastRowIndex && lastRowIndex > valueCellRange.lastRowIndex);
            bool notIntersectsColumns = (firstColumnIndex < valueCellRange.firstColumnIndex && lastColumnIndex < valueCellRange.firstColumnIndex)
                || (firstColumnIndex > valueCellRange.lastColumnIndex && lastColumnIndex > valueCellRange.lastColumnIndex);

            if (notIntersectsColumns || notIntersectsRows)
                return Empty;

            return new CellRange(firstRow, firstColumn, lastRow, lastColumn);
        }

		/// <summary>
		/// Returns <code>true</code> if this cell range contains the cell at the given row and column index. 
		/// Otherwise returns <code>false</code>.
		/// </summary>
		/// <param name="rowIndex"></param>
		/// <param name="columnIndex"></param>
		[ApiVersion("3.0.0")]
		public bool Contains(int rowIndex, int columnIndex)
		{
		    // ContainsRow and ContainsColumn look only at the indices, so emptiness has to be
		    // checked here first.
		    if (IsEmpty)
		        return false;
		    return ContainsRow(rowIndex) && ContainsColumn(columnIndex);
		}

        internal bool ContainsRow(int rowIndex)
        {
            return rowIndex >= firstRowIndex && rowIndex <= lastRowIndex;
        }

        internal bool ContainsColumn(int columnIndex)
        {
            return columnIndex >= firstColumnIndex && columnIndex <= lastColumnIndex;
        }

        internal Elteno.Dxp.Application.Visuals.Components.CellPosition First
        {
            get { return new Elteno.Dxp.Application.Visuals.Components.CellPosition(firstRowIndex, firstColumnIndex); }
        }

		/// <summary>
		/// Determine whether to cell ranges are equal, i.e. that size and position is equal.
		/// </summary>
        /// <returns></returns>
		[ApiVersion("3.0.0")]
        public static bool operator ==(CellRange range1, CellRange range2)
        {
            // The flags are compared as well as the indices, so two empty ranges are equal only
            // when their indices also match; an empty range built by FromRowColWidthHeight at row
            // 2 is not equal to Empty.
            return (range1.isNotEmptyRows == range2.isNotEmptyRows)
                   && (range1.isNotEmptyColumns == range2.isNotEmptyColumns)
                   && (range1.firstRowIndex == range2.firstRowIndex)
                   && (range1.lastRowIndex == range2.lastRowIndex)
                   && (range1.firstColumnIndex == range2.firstColumnIndex)
                   && (range1.lastColumnIndex == range2.lastColumnIndex);
        }

		[ApiVersion("3.0.0")]
        public static bool operator !=(CellRange range1, CellRange range2)
        {
            return !(range1 == range2);
        }

        /// <summary>
        /// Determine whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>. </param>
        /// <returns>
        ///   <b>true</b> if the specified object is equal to the current object; otherwise, <b>false</b>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return obj != null && obj is CellRange && this == (CellRange)obj;
        }

        /// <summary>
        /// Returns the hash code for this cell range. 
		/// </summary>
		/// <returns>A hash code for the current cell range.</returns>
        public override int GetHashCode()
        {
            int hash = 23;
            // In the default unchecked context the multiply-and-add wraps on overflow instead of
            // throwing. It uses the same six fields as the equality operator, so equal ranges hash
            // alike.
            hash = hash * 37 + isNotEmptyRows.GetHashCode();
            hash = hash * 37 + isNotEmptyColumns.GetHashCode();
            hash = hash * 37 + firstRowIndex.GetHashCode();
            hash = hash * 37 + lastRowIndex.GetHashCode();
            hash = hash * 37 + firstColumnIndex.GetHashCode();
            hash = hash * 37 + lastColumnIndex.GetHashCode();
            return hash;
        }

		/// <summary>
		/// Converts this cell range to a user-friendly displayable string.
		/// </summary>
        public override string ToString()
        {
            if (IsEmpty)
                return "{Empty}";
		    // Columns are listed before rows here, unlike the constructor's argument order. The
		    // doubled braces print literal braces.
		    return Localization.FormatInvariant("{{FirstColumn = {0} FirstRow = {1} LastColumn = {2} LastRow = {3}}}", 
                            FirstColumnIndex, FirstRowIndex, LastColumnIndex, LastRowIndex);
        }

        private void ObjectInvariant()
        {
        }

        [DoNotUseOutsideAssembly]
        internal static CellRange FromRectangle(Rectangle r)
        {
            // Y maps to rows and X to columns.
            return new CellRange(r.Y, r.X, r.Y + r.Height, r.X + r.Width);
        }

        internal static CellRange FromRowColWidthHeight(int rowIndex, int colIndex, int width, int height)
        {
            // Width and height are counts, so the last index is start + count - 1; a zero count
            // keeps last equal to first and marks that axis empty. For example, row 2, column 3,
            // width 4, height 0 gives columns 3..6, row 2..2, and the rows are empty.
            return  new CellRange(rowIndex, colIndex, 
                rowIndex + (height > 0 ? height - 1 : 0),
                colIndex + (width > 0 ? width - 1 : 0),
                height == 0, width == 0);
        }

        internal static CellRange CreateValidRange(int rowIndex1, int colIndex1, int rowIndex2, int colIndex2)
        {
            // The two corners may be given in any order. For example, (5, 1) and (2, 4) give rows
            // 2..5 and columns 1..4, so the constructor never throws here.
            int firstRow = Math.Min(rowIndex1, rowIndex2);
            int lastRow = Math.Max(rowIndex1, rowIndex2);
            int firstCol = Math.Min(colIndex1, colIndex2);
            int lastCol = Math.Max(colIndex1, colIndex2);
            return new CellRange(firstRow, firstCol, lastRow, lastCol);
        }

        internal static CellRange SafeCreate(int firstRowIndex, int firstColumnIndex, int lastRowIndex, int lastColumnIndex)
        {
            // Inverted bounds yield Empty instead of the ArgumentException the public constructor
            // throws.
            if (lastRowIndex < firstRowIndex || lastColumnIndex < firstColumnIndex)
            {
                // Negative cell ranges are not allowed.
                return CellRange.Empty;
            }
            return new CellRange(firstRowIndex, firstColumnIndex, lastRowIndex, lastColumnIndex);
        }
    }
}
