using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
    /// <summary>
    /// Represents a work item that renders a single value with a <see cref="ValueRenderer"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ValueRendererWorkItem : WorkItem
    {
        private readonly ValueRendererArgs valueRendererArgs;
        /// <summary>
        /// -1 for both indices marks an item that is not tied to a cell.
        /// </summary>
        private readonly int rowIndex;
        private readonly int columnIndex;

        /// <summary>
        /// Creates an instance of <see cref="ValueRendererWorkItem"/> for a given cell.
        /// </summary>
        /// <param name="valueRendererArgs">Contains the arguments for the value renderer.</param>
        /// <param name="rowIndex">The row index of the rendered value.</param>
        /// <param name="columnIndex">The column index of the rendered value.</param>
        public ValueRendererWorkItem(ValueRendererArgs valueRendererArgs, int rowIndex, int columnIndex)
        {
            this.valueRendererArgs = valueRendererArgs;
            this.rowIndex = rowIndex;
            this.columnIndex = columnIndex;
        }

        /// <summary>
        /// Creates an instance of <see cref="ValueRendererWorkItem"/> that is not tied to a cell.
        /// </summary>
        /// <param name="valueRendererArgs">Contains the arguments for the value renderer.</param>
        public ValueRendererWorkItem(ValueRendererArgs valueRendererArgs)
            : this(valueRendererArgs, -1, -1)
        {
        }

        /// <summary>
        /// Gets the arguments for the value renderer.
        /// </summary>
        internal ValueRendererArgs ValueRendererArgs
        {
            get { return valueRendererArgs; }
        }

        /// <summary>
        /// Gets the row index of the rendered value.
        /// </summary>
        public int RowIndex
        {
            get { return rowIndex; }
        }

        /// <summary>
        /// Gets the column index of the rendered value.
        /// </summary>
        public int ColumnIndex
        {
            get { return columnIndex; }
        }
    }
}
