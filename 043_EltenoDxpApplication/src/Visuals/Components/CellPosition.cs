namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Represents a position in a CrossTable
    /// </summary>
    internal struct CellPosition
    {
        private readonly int colIndex;
        private readonly int rowIndex;

        /// <summary>
        /// Creates an instance of a CellPosition
        /// </summary>
        /// <param name="rowIndex">Row Index </param>
        /// <param name="colIndex">Column Index </param>
        public CellPosition(int rowIndex, int colIndex)
        {
            this.rowIndex = rowIndex;
            this.colIndex = colIndex;
        }

        /// <summary>
        /// Returns the column index.
        /// </summary>
        public int ColIndex
        {
            get { return colIndex; }
        }

        /// <summary>
        /// Returns the row index.
        /// </summary>
        public int RowIndex
        {
            get { return rowIndex; }
        }

        /// <summary>
        /// An empty cell position, with row and column indices set to 0.
        /// </summary>
        public static CellPosition Empty
        {
            get
            {
                // Empty equals the real cell (0, 0), so it cannot be told apart from the top-left
                // position.
                return new CellPosition(0, 0);
            }
        }

        /// <summary>
        /// Compares two cell positions for equality with the == operator.
        /// </summary>
        /// <param name="pos1">Cell position 1.</param>
        /// <param name="pos2">Cell position 2.</param>
        /// <returns><b>true</b> if <paramref name="pos1"/> and <paramref name="pos2"/> are equal; otherwise, <b>false</b>.</returns>
        public static bool operator == (CellPosition pos1, CellPosition pos2)
        {
            return pos1.rowIndex == pos2.rowIndex && pos1.colIndex == pos2.colIndex;
        }

        /// <summary>
        /// Compares two cell positions for inequality with the != operator.
        /// </summary>
        /// <param name="pos1">Cell position 1.</param>
        /// <param name="pos2">Cell position 2.</param>
        /// <returns><b>true</b> if <paramref name="pos1"/> and <paramref name="pos2"/> are not equal; otherwise, <b>false</b>.</returns>
        public static bool operator !=(CellPosition pos1, CellPosition pos2)
        {
            return !(pos1 == pos2);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // Boxed values of another type, and null, compare unequal instead of throwing on the
            // cast.
            return obj is CellPosition && this == (CellPosition)obj;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Overflow is expected while mixing the indices, so wrapping arithmetic is allowed
            // here.
            unchecked
            {
                int hash = 23;
                // Row and column are combined with a multiplier, so that (1, 2) and (2, 1) usually
                // hash differently.
                hash = hash * 37 + rowIndex.GetHashCode();
                hash = hash * 37 + colIndex.GetHashCode();
                return hash;
            }
        }
    }
}
