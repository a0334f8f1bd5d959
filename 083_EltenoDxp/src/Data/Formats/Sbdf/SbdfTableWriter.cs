namespace Elteno.Dxp.Data.Formats.Sbdf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Elteno.Dxp.Data.Formats.Stdf;
    using Elteno.Dxp.Data.Formats.Stdf.Private;

    /// <summary>
    /// Writes the rows of a table to a binary stream that already holds the header and the table
    /// metadata. Values are added row by row, each row in column order. Rows are written in slices:
    /// a slice is the marker byte 1, the number of rows and then the values; the end of the table is
    /// the marker byte 0, written when the writer is disposed.
    /// </summary>
    public sealed class SbdfTableWriter : IDisposable
    {
        /// <summary>
        /// Rows per slice when the caller gives no hint.
        /// </summary>
        private const int DefaultSliceHint = 10000;

        private readonly BinaryWriter writer;
        private readonly StdfValueType[] columnTypes;
        private readonly int sliceHint;
        private readonly Action<int> onProgressAction;
        private readonly List<object> pendingValues = new List<object>();
        private int currentColumn;
        private bool disposed;

        /// <summary>
        /// Creates a writer of the table described by <paramref name="metadata"/>.
        /// </summary>
        public SbdfTableWriter(BinaryWriter writer, StdfTableMetadata metadata)
            : this(writer, metadata, DefaultSliceHint, null)
        {
        }

        /// <summary>
        /// Creates a writer of the table described by <paramref name="metadata"/> that writes
        /// slices of <paramref name="sliceHint"/> rows and reports the number of rows written so
        /// far to <paramref name="onProgressAction"/> after each slice.
        /// </summary>
        public SbdfTableWriter(BinaryWriter writer, StdfTableMetadata metadata, int sliceHint, Action<int> onProgressAction)
        {
            Robustness.ValidateNotNull("writer", writer);
            Robustness.ValidateNotNull("metadata", metadata);
            this.writer = writer;
            this.columnTypes = new StdfValueType[metadata.Columns.Count];
            for (int i = 0; i < this.columnTypes.Length; i++)
            {
                this.columnTypes[i] = metadata.Columns[i].DataType;
            }

            this.sliceHint = sliceHint > 0 ? sliceHint : DefaultSliceHint;
            this.onProgressAction = onProgressAction;
        }

        /// <summary>
        /// Gets the number of rows written to the stream so far.
        /// </summary>
        public int RowsWritten { get; private set; }

        /// <summary>
        /// Adds the next value; after the value of the last column the next value starts a new row.
        /// An invalid value (such as <see cref="StdfValueType.InvalidValue"/>) or null is a missing value.
        /// </summary>
        public void AddValue(object value)
        {
            if (this.disposed)
            {
                throw Robustness.ObjectDisposedException("The table writer has been disposed.");
            }

            if (this.columnTypes.Length == 0)
            {
                throw Robustness.InvalidOperationException("The table has no columns.");
            }

            this.pendingValues.Add(value);
            this.currentColumn++;
            if (this.currentColumn == this.columnTypes.Length)
            {
                this.currentColumn = 0;
                if (this.pendingValues.Count / this.columnTypes.Length >= this.sliceHint)
                {
                    WriteSlice();
                }
            }
        }

        /// <summary>
        /// Writes the rows added so far and the end of the table. A row that is not complete is
        /// not written.
        /// </summary>
        public void Dispose()
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            if (this.currentColumn != 0)
            {
                this.pendingValues.RemoveRange(this.pendingValues.Count - this.currentColumn, this.currentColumn);
                this.currentColumn = 0;
            }

            WriteSlice();
            this.writer.Write((byte)0);
            this.writer.Flush();
        }

        private void WriteSlice()
        {
            int rowCount = this.columnTypes.Length == 0 ? 0 : this.pendingValues.Count / this.columnTypes.Length;
            if (rowCount == 0)
            {
                return;
            }

            this.writer.Write((byte)1);
            this.writer.Write(rowCount);
            for (int i = 0; i < this.pendingValues.Count; i++)
            {
                SbdfValueCodec.WriteValue(this.writer, this.columnTypes[i % this.columnTypes.Length], this.pendingValues[i]);
            }

            this.pendingValues.Clear();
            this.RowsWritten += rowCount;
            this.onProgressAction?.Invoke(this.RowsWritten);
        }
    }
}
