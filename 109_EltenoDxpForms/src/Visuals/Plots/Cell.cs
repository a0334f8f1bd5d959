using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// Class saving data for one cell, ie. row/column indices.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class Cell
    {
        /// <summary>
        /// Constructor for the Cell
        /// </summary>
        /// <param name="rowIndex">
        /// Indicates what row the cell belongs to.
        /// </param>
        /// <param name="columnIndex">
        /// Indicates what column the cell belongs to.
        /// </param>
        public Cell(int rowIndex, int columnIndex)
        {
            // Indices are stored as given with no range check, so negative values are kept, and
            // both stay settable afterwards.
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        /// <summary>
        /// Gets or sets the column index, which indicates what column the cell belongs to.
        /// </summary>
        /// <value>
        /// The columnIndex.
        /// </value>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// Gets or sets the row index, which indicates what row the cell belongs to.
        /// </summary>
        /// <value>
        /// The rowIndex.
        /// </value>
        public int RowIndex { get; set; }
    }
}
