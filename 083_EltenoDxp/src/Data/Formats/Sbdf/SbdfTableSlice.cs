namespace Elteno.Dxp.Data.Formats.Sbdf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Elteno.Dxp.Data.Formats.Stdf;
    using Elteno.Dxp.Data.Formats.Stdf.Private;

    /// <summary>
    /// A block of rows of a table, one <see cref="SbdfColumnSlice"/> a column, written in the form
    /// that <see cref="SbdfTableWriter"/> writes a slice: the marker byte 1, the number of rows and
    /// then the values row by row, each row in column order. The format keeps whether a value is
    /// valid; a replaced value is written as its value. Built by <see cref="SbdfTableSliceBuilder"/>.
    /// </summary>
    public sealed class SbdfTableSlice
    {
        private readonly StdfTableMetadata metadata;

        internal SbdfTableSlice(StdfTableMetadata metadata, IList<SbdfColumnSlice> columns)
        {
            this.metadata = metadata;
            Columns = new List<SbdfColumnSlice>(columns).AsReadOnly();
        }

        /// <summary>
        /// Gets the column slices, in the order of the table's columns.
        /// </summary>
        public IList<SbdfColumnSlice> Columns { get; }

        /// <summary>
        /// Gets the number of rows of the slice.
        /// </summary>
        public int RowCount => Columns.Count == 0 ? 0 : Columns[0].RowCount;

        /// <summary>
        /// Writes the marker that ends the table, after its last slice.
        /// </summary>
        public static void WriteEndOfTableMarker(BinaryWriter writer)
        {
            Robustness.ValidateNotNull("writer", writer);
            writer.Write((byte)0);
        }

        /// <summary>
        /// Writes the slice. When the values of a column take more than
        /// <see cref="IOHelpers.MaxBlockSize"/> bytes, nothing is written and an
        /// <see cref="ArgumentException"/> is thrown whose <see cref="Exception.Data"/> holds,
        /// under <see cref="IOHelpers.BlockOverFlowKey"/>, how many values fit.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            Robustness.ValidateNotNull("writer", writer);
            int columnCount = Columns.Count;
            int rowCount = RowCount;
            if (rowCount == 0)
            {
                return;
            }

            var types = new StdfValueType[columnCount];
            var values = new Array[columnCount];
            var invalid = new bool[columnCount][];
            for (int c = 0; c < columnCount; c++)
            {
                types[c] = this.metadata.Columns[c].DataType;
                values[c] = Columns[c].Values.GetValues();
                invalid[c] = Columns[c].InvalidValues == null ? null : (bool[])Columns[c].InvalidValues.GetValues();
                CheckBlockSize(types[c], values[c], invalid[c]);
            }

            writer.Write((byte)1);
            writer.Write(rowCount);
            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < columnCount; c++)
                {
                    bool isValid = invalid[c] == null || !invalid[c][r];
                    SbdfValueCodec.WriteValue(writer, types[c], isValid ? values[c].GetValue(r) : null);
                }
            }
        }

        private static void CheckBlockSize(StdfValueType valueType, Array values, bool[] invalid)
        {
            long size = 0;
            for (int r = 0; r < values.Length; r++)
            {
                size += SbdfValueCodec.GetEncodedSize(valueType, values.GetValue(r), invalid == null || !invalid[r]);
                if (size > IOHelpers.MaxBlockSize)
                {
                    var e = Robustness.ArgumentException("The values of a column slice take more than {0} bytes.", IOHelpers.MaxBlockSize);
                    e.Data[IOHelpers.BlockOverFlowKey] = r;
                    throw e;
                }
            }
        }
    }
}
