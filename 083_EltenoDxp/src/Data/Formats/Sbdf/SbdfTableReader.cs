namespace Elteno.Dxp.Data.Formats.Sbdf
{
    using System.IO;
    using Elteno.Dxp.Data.Formats.Stdf;
    using Elteno.Dxp.Data.Formats.Stdf.Private;

    /// <summary>
    /// Reads the rows that <see cref="SbdfTableWriter"/> wrote, value by value, each row in column order.
    /// </summary>
    public sealed class SbdfTableReader
    {
        private readonly BinaryReader reader;
        private readonly StdfValueType[] columnTypes;
        private int rowsLeftInSlice;
        private int currentColumn;
        private bool endOfTable;

        /// <summary>
        /// Creates a reader of the table described by <paramref name="metadata"/>, positioned after the metadata.
        /// </summary>
        public SbdfTableReader(BinaryReader reader, StdfTableMetadata metadata)
        {
            Robustness.ValidateNotNull("reader", reader);
            Robustness.ValidateNotNull("metadata", metadata);
            this.reader = reader;
            this.columnTypes = new StdfValueType[metadata.Columns.Count];
            for (int i = 0; i < this.columnTypes.Length; i++)
            {
                this.columnTypes[i] = metadata.Columns[i].DataType;
            }
        }

        /// <summary>
        /// Reads the next value: a missing value is read as <see cref="StdfValueType.NullValue"/>,
        /// and null means the end of the table.
        /// </summary>
        public object ReadValue()
        {
            if (this.endOfTable || this.columnTypes.Length == 0)
            {
                return null;
            }

            if (this.currentColumn == 0 && this.rowsLeftInSlice == 0)
            {
                byte marker = this.reader.ReadByte();
                if (marker == 0)
                {
                    this.endOfTable = true;
                    return null;
                }

                if (marker != 1)
                {
                    throw Robustness.FormatException("Unexpected slice marker: {0}", marker);
                }

                this.rowsLeftInSlice = this.reader.ReadInt32();
                if (this.rowsLeftInSlice <= 0)
                {
                    throw Robustness.FormatException("Unexpected slice size: {0}", this.rowsLeftInSlice);
                }
            }

            object value = SbdfValueCodec.ReadValue(this.reader, this.columnTypes[this.currentColumn]);
            this.currentColumn++;
            if (this.currentColumn == this.columnTypes.Length)
            {
                this.currentColumn = 0;
                this.rowsLeftInSlice--;
            }

            return value;
        }
    }
}
