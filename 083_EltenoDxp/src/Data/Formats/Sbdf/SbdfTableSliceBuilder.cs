namespace Elteno.Dxp.Data.Formats.Sbdf
{
    using System.Collections.Generic;
    using Elteno.Dxp.Data.Formats.Stdf;
    using Elteno.Dxp.Data.Formats.Stdf.Private;

    /// <summary>
    /// Builds a <see cref="SbdfTableSlice"/> of the table described by its metadata from one
    /// <see cref="SbdfColumnSlice"/> a column, added in column order.
    /// </summary>
    public sealed class SbdfTableSliceBuilder
    {
        private readonly StdfTableMetadata metadata;
        private readonly List<SbdfColumnSlice> columns = new List<SbdfColumnSlice>();

        /// <summary>
        /// Starts a slice of the table described by <paramref name="metadata"/>.
        /// </summary>
        public SbdfTableSliceBuilder(StdfTableMetadata metadata)
        {
            Robustness.ValidateNotNull("metadata", metadata);
            this.metadata = metadata;
        }

        /// <summary>
        /// Adds the slice of the next column; it must hold values of that column's type.
        /// </summary>
        public void AddColumn(SbdfColumnSlice column)
        {
            Robustness.ValidateNotNull("column", column);
            if (this.columns.Count >= this.metadata.Columns.Count)
            {
                throw Robustness.InvalidOperationException("The table has only {0} columns.", this.metadata.Columns.Count);
            }

            StdfValueType expected = this.metadata.Columns[this.columns.Count].DataType;
            if (!column.Values.ValueType.Equals(expected))
            {
                throw Robustness.ArgumentException("The column {0} holds values of the type {1}, not {2}.", this.columns.Count, expected, column.Values.ValueType);
            }

            this.columns.Add(column);
        }

        /// <summary>
        /// Builds the slice; every column of the table must have been added, all with the same
        /// number of rows.
        /// </summary>
        public SbdfTableSlice Build()
        {
            if (this.columns.Count != this.metadata.Columns.Count)
            {
                throw Robustness.InvalidOperationException("{0} of the {1} columns have been added.", this.columns.Count, this.metadata.Columns.Count);
            }

            foreach (SbdfColumnSlice column in this.columns)
            {
                if (column.RowCount != this.columns[0].RowCount)
                {
                    throw Robustness.InvalidOperationException("The column slices have different numbers of rows.");
                }
            }

            return new SbdfTableSlice(this.metadata, this.columns);
        }
    }
}
