using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Represents a result column. A result column is a column that holds both
    /// <see cref="DataColumn"/>-related stuff, and stuff related to the objects
    /// that runs calculation (for instance Algorithm Sessions and S+ Workspaces).
    /// </summary>
    [ApiVersion("3.1.0")]
    public sealed class ResultColumn
    {
        private readonly DataColumn dataColumn;

        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="ResultColumn"/>. The created result column will wrap the provided data column.
        /// </summary>
        /// <param name="dataColumn">The data column to wrap. Cannot be null.</param>
        [DoNotUseOutsideAssembly]
        internal ResultColumn(DataColumn dataColumn)
        {
            Robustness.ValidateArgumentNotNull(nameof(dataColumn), dataColumn);
            // This is checked once at construction. Freeze checks the type again, since the
            // column's properties can change later.
            if (dataColumn.Properties.ColumnType != DataColumnType.Result)
            {
                throw new System.ArgumentException("The column is not a result column.");
            }

            this.dataColumn = dataColumn;
        }

        #endregion Constructors

        /// <summary>
        /// Freezes this column, removing the calculation. The column values will remain
        /// and become regular data values.
        /// </summary>
        [ApiVersion("3.1.0")]
        public void Freeze()
        {
            // A column whose source producer is a table producer doesn't count as calculated here,
            // so it can't be frozen.
            if (dataColumn.Properties.ColumnType != DataColumnType.Result || dataColumn.Source.Producer.IsTableProducer)
            {
                throw new System.InvalidOperationException("Not a calculated column.");
            }

            // Freezing goes through the ancestor table. This fails if the column is not placed in
            // a DataTable.
            DataTable table = dataColumn.Context.GetAncestor<DataTable>();
            table.Freeze(dataColumn);
        }
    }
}
