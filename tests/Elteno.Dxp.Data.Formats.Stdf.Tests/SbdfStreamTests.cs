/*
 * Tests the value-by-value path of SBDF. SbdfTableWriter takes cells row by row across the
 * metadata's columns and writes them in slices of a given row count. It reports progress through a
 * callback, and disposing it completes the table. SbdfTableReader.ReadValue returns cells in the
 * same order and returns null only when the table ends. The tests also cover table and column
 * properties in the metadata, header validation, and a final row that is never completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Xunit;

namespace Elteno.Dxp.Data.Formats.Stdf.Tests
{
    public class SbdfStreamTests
    {
        private static StdfTableMetadata CreateMetadata()
        {
            var builder = new StdfTableMetadataBuilder();
            builder.AddProperty("Source", "test");
            var name = new StdfColumnMetadata("Name", StdfValueType.String);
            name.AddProperty("Unit", "none");
            builder.AddColumn(name);
            builder.AddColumn(new StdfColumnMetadata("Count", StdfValueType.Int));
            builder.AddColumn(new StdfColumnMetadata("When", StdfValueType.DateTime));
            return builder.Build();
        }

        [Fact]
        public void TableWrittenAsStreamReadsBackWithMetadataAndValues()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            var metadata = CreateMetadata();
            // Collects the row counts the writer reports.
            var progress = new List<int>();

            SbdfFileHeader.WriteCurrentVersion(writer);
            metadata.Write(writer);
            // Slices of 2 rows. Disposing the writer sends the third row out as a last, one-row
            // slice; without that, the reader would see only six values.
            using (var tableWriter = new SbdfTableWriter(writer, metadata, 2, progress.Add))
            {
                var when = new DateTime(2020, 1, 2, 3, 4, 5);
                // Nine values make three rows of Name, Count and When. Row 1 has Int's invalid
                // value as its Count, and row 2 has a null Name.
                foreach (var value in new object[] { "a", 1, when, "b", StdfValueType.Int.InvalidValue, when, null, 3, when })
                {
                    tableWriter.AddValue(value);
                }
            }

            stream.Position = 0;
            var reader = new BinaryReader(stream, Encoding.UTF8);
            SbdfFileHeader.Read(reader);
            var readMetadata = StdfTableMetadata.Read(reader);
            Assert.Equal(new[] { "Name", "Count", "When" }, new[] { readMetadata.Columns[0].Name, readMetadata.Columns[1].Name, readMetadata.Columns[2].Name });
            Assert.Equal(StdfValueType.Int, readMetadata.Columns[1].DataType);
            Assert.Equal("test", readMetadata.GetProperty<string>("Source"));
            Assert.Equal("none", readMetadata.Columns[0].GetProperty<string>("Unit"));

            var tableReader = new SbdfTableReader(reader, readMetadata);
            var values = new List<object>();
            object read;
            // Null means end of table here. That is why the null Name must come back as a non-null
            // null value: otherwise the loop would stop at the seventh cell.
            while ((read = tableReader.ReadValue()) != null)
            {
                values.Add(read);
            }

            Assert.Equal(9, values.Count);
            Assert.Equal("a", values[0]);
            Assert.Equal(1, values[1]);
            // The written invalid value reads back as Int's null value.
            Assert.True(StdfValueType.Int.IsNullValue(values[4]));
            Assert.True(StdfValueType.String.IsNullValue(values[6]));
            Assert.Equal(3, values[7]);
            // Slices of two rows: progress after the first slice and after the last row.
            Assert.Equal(new[] { 2, 3 }, progress);
        }

        [Fact]
        public void HeaderIsCheckedAndIncompleteRowIsNotWritten()
        {
            var bad = new BinaryReader(new MemoryStream(Encoding.ASCII.GetBytes("NOTSBDF")));
            // A wrong header makes TryRead return false with a null header instead of throwing.
            Assert.False(SbdfFileHeader.TryRead(bad, out SbdfFileHeader header));
            Assert.Null(header);
            // Two zero bytes are not a valid header, so Read throws FormatException.
            Assert.Throws<FormatException>(() => SbdfFileHeader.Read(new BinaryReader(new MemoryStream(new byte[2]))));

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            var metadata = CreateMetadata();
            // No header or metadata is written. The reader below is built directly from the
            // metadata object.
            using (var tableWriter = new SbdfTableWriter(writer, metadata))
            {
                // Only two of the three columns get a value, so the last row is never completed.
                tableWriter.AddValue("only");
                tableWriter.AddValue(7);
            }

            stream.Position = 0;
            var tableReader = new SbdfTableReader(new BinaryReader(stream), metadata);
            // The incomplete row is not written at all, so the very first read reports the end.
            Assert.Null(tableReader.ReadValue());
        }
    }
}
