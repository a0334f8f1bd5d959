namespace Elteno.Dxp.Data.Formats.Sbdf
{
    using System.IO;
    using Elteno.Dxp.Data.Formats.Stdf;
    using Elteno.Dxp.Data.Formats.Stdf.Private;

    /// <summary>
    /// Reads the rows that <see cref="SbdfTableWriter"/> or <see cref="SbdfTableSlice"/> wrote, either
    /// value by value, each row in column order, or a whole slice at a time into one array a column.
    /// </summary>
    public sealed class SbdfTableReader : System.IDisposable
    {
        private readonly BinaryReader reader;
        private readonly StdfValueType[] columnTypes;
        private int rowsLeftInSlice;
        private int currentColumn;
        private bool endOfTable;
        private bool disposed;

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
        /// Gets the number of columns of the table.
        /// </summary>
        public int ColumnCount => this.columnTypes.Length;

        /// <summary>
        /// Gets the values of the slice read last by <see cref="ReadNextTableSlice"/>, one array of
        /// the column type's runtime type a column; an invalid value holds the type's default value.
        /// </summary>
        public System.Array[] ValueArrays { get; private set; } = new System.Array[0];

        /// <summary>
        /// Gets the error texts of the slice read last, one array a column; the format holds no
        /// error texts, so each column's array is null.
        /// </summary>
        public string[][] ErrorCodeArrays { get; private set; } = new string[0][];

        /// <summary>
        /// Gets the flags of the invalid values of the slice read last, one array a column.
        /// </summary>
        public bool[][] IsInvalidArrays { get; private set; } = new bool[0][];

        /// <summary>
        /// Reads the next slice into <see cref="ValueArrays"/> and <see cref="IsInvalidArrays"/>;
        /// returns false at the end of the table. Must not be called in the middle of a slice that
        /// <see cref="ReadValue"/> has begun.
        /// </summary>
        public bool ReadNextTableSlice()
        {
            if (this.disposed)
            {
                throw Robustness.ObjectDisposedException("The table reader has been disposed.");
            }

            if (this.currentColumn != 0 || this.rowsLeftInSlice != 0)
            {
                throw Robustness.InvalidOperationException("A slice is being read value by value.");
            }

            if (this.endOfTable || this.columnTypes.Length == 0 || !ReadSliceStart())
            {
                return false;
            }

            int rowCount = this.rowsLeftInSlice;
            var values = new System.Array[this.columnTypes.Length];
            var invalid = new bool[this.columnTypes.Length][];
            for (int c = 0; c < values.Length; c++)
            {
                values[c] = System.Array.CreateInstance(this.columnTypes[c].RuntimeType, rowCount);
                invalid[c] = new bool[rowCount];
            }

            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < values.Length; c++)
                {
                    object value = SbdfValueCodec.ReadValue(this.reader, this.columnTypes[c], out bool isValid);
                    values[c].SetValue(value, r);
                    invalid[c][r] = !isValid;
                }
            }

            this.rowsLeftInSlice = 0;
            ValueArrays = values;
            IsInvalidArrays = invalid;
            ErrorCodeArrays = new string[values.Length][];
            return true;
        }

        /// <summary>
        /// Ends the reading; the underlying reader stays open, as it belongs to the caller.
        /// </summary>
        public void Dispose()
        {
            this.disposed = true;
            this.endOfTable = true;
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

            if (this.currentColumn == 0 && this.rowsLeftInSlice == 0 && !ReadSliceStart())
            {
                return null;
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

        /// <summary>
        /// Reads the marker and the row count that start a slice; returns false, and marks the
        /// end of the table, at the end marker.
        /// </summary>
        private bool ReadSliceStart()
        {
            byte marker = this.reader.ReadByte();
            if (marker == 0)
            {
                this.endOfTable = true;
                return false;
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

            return true;
        }
    }
}
