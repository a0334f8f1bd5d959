/*
 * Tests the column-wise slice path of the SBDF format. SbdfColumnSliceBuilder wraps an encoded
 * value array, plain or run-length, with optional per-row invalid flags. SbdfTableSliceBuilder
 * collects one column slice per metadata column and checks their types and row counts. A slice is
 * written after the file header and the metadata, and an end-of-table marker closes the table. The
 * same bytes are then read slice by slice as arrays and again value by value. The second test
 * covers the builders' validation and the fixed sizes in IOHelpers.
 */
using System;
using System.IO;
using System.Text;
using Elteno.Dxp.Data.Formats.Sbdf;
using Xunit;

namespace Elteno.Dxp.Data.Formats.Stdf.Tests
{
    public class SbdfSliceTests
    {
        private static StdfTableMetadata CreateMetadata()
        {
            var builder = new StdfTableMetadataBuilder();
            builder.AddColumn(new StdfColumnMetadata("Name", StdfValueType.String));
            builder.AddColumn(new StdfColumnMetadata("Count", StdfValueType.Int));
            return builder.Build();
        }

        /// <summary>
        /// A null invalid array leaves InvalidValues unset, so the column has no invalid rows at
        /// all.
        /// </summary>
        private static SbdfColumnSlice Column(SbdfValueArray values, bool[] invalid)
        {
            var builder = new SbdfColumnSliceBuilder(values);
            if (invalid != null)
            {
                // The per-row flags are stored as a bool array encoding, one entry per value.
                builder.InvalidValues = SbdfValueArray.CreateBoolArrayEncoding(invalid);
            }

            return builder.Build();
        }

        [Fact]
        public void SlicesWrittenColumnWiseReadBackAsColumnArrays()
        {
            var metadata = CreateMetadata();
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            SbdfFileHeader.WriteCurrentVersion(writer);
            metadata.Write(writer);

            var slice = new SbdfTableSliceBuilder(metadata);
            // Run-length encoding of a, a, b. The slice still has three rows.
            slice.AddColumn(Column(SbdfValueArray.CreateRunLengthArrayEncoding(StdfValueType.String, new[] { "a", "a", "b" }), null));
            // Row 1 of Count is flagged invalid. Its 0 only fills the slot in the value array.
            slice.AddColumn(Column(SbdfValueArray.CreateDefaultArrayEncoding(StdfValueType.Int, new[] { 1, 0, 3 }), new[] { false, true, false }));
            slice.Build().Write(writer);
            // The marker is what makes the second ReadNextTableSlice return false.
            SbdfTableSlice.WriteEndOfTableMarker(writer);

            stream.Position = 0;
            var reader = new BinaryReader(stream, Encoding.UTF8);
            SbdfFileHeader.Read(reader);
            using (var tableReader = new SbdfTableReader(reader, StdfTableMetadata.Read(reader)))
            {
                Assert.True(tableReader.ReadNextTableSlice());
                // Each column comes back decoded into a plain array, whatever encoding it was
                // written with.
                Assert.Equal(new[] { "a", "a", "b" }, (string[])tableReader.ValueArrays[0]);
                Assert.Equal(new[] { 1, 0, 3 }, (int[])tableReader.ValueArrays[1]);
                Assert.Equal(new[] { false, true, false }, tableReader.IsInvalidArrays[1]);
                Assert.False(tableReader.ReadNextTableSlice());
            }

            // The same bytes read value by value, as the value-wise writer's slices are.
            stream.Position = 0;
            // After rewinding, the header and the metadata must be read again before any values.
            SbdfFileHeader.Read(reader);
            var valueReader = new SbdfTableReader(reader, StdfTableMetadata.Read(reader));
            // ReadValue goes row by row across the columns: Name of row 0, Count of row 0, Name of
            // row 1, Count of row 1.
            Assert.Equal("a", valueReader.ReadValue());
            Assert.Equal(1, valueReader.ReadValue());
            // Skips the Name value b of row 1.
            valueReader.ReadValue();
            // The invalid Count cell reads back as Int's null value, not as the 0 placeholder.
            Assert.True(StdfValueType.Int.IsNullValue(valueReader.ReadValue()));
        }

        [Fact]
        public void SliceBuildersRejectMismatchedColumnsAndSizesFollowTheFormat()
        {
            var builder = new SbdfTableSliceBuilder(CreateMetadata());
            // Columns must be added in metadata order with matching types. The first column is
            // Name, a String, so an Int column is rejected.
            Assert.Throws<ArgumentException>(() => builder.AddColumn(Column(SbdfValueArray.CreateDefaultArrayEncoding(StdfValueType.Int, new[] { 1 }), null)));
            builder.AddColumn(Column(SbdfValueArray.CreateDefaultArrayEncoding(StdfValueType.String, new[] { "x", "y" }), null));
            builder.AddColumn(Column(SbdfValueArray.CreateDefaultArrayEncoding(StdfValueType.Int, new[] { 1 }), null));
            // The two columns have 2 rows and 1 row, so building the table slice fails.
            Assert.Throws<InvalidOperationException>(() => builder.Build());
            // One invalid flag for two values is rejected when the column slice is built.
            Assert.Throws<ArgumentException>(() => new SbdfColumnSliceBuilder(SbdfValueArray.CreateDefaultArrayEncoding(StdfValueType.Int, new[] { 1, 2 })) { InvalidValues = SbdfValueArray.CreateBoolArrayEncoding(new[] { true }) }.Build());

            // 127 fits in one byte and 128 needs two, which matches seven payload bits per byte.
            Assert.Equal(1, IOHelpers.GetPackedIntLen(127));
            Assert.Equal(2, IOHelpers.GetPackedIntLen(128));
            Assert.Equal(16, IOHelpers.GetTypeSize(StdfValueType.Decimal));
            // String values vary in length, so they have no fixed size, and the call throws.
            Assert.Throws<ArgumentException>(() => IOHelpers.GetTypeSize(StdfValueType.String));
        }
    }
}
