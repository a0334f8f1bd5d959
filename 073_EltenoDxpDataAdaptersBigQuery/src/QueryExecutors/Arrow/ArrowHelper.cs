/*
 * Converts between BigQuery Storage Arrow payloads and Apache Arrow objects, and picks a value
 * reader for each column type. The schema from a read session is parsed with ToApacheArrowSchema,
 * which turns time types into UTC timestamps. Serialize writes that schema back to stream bytes,
 * and DeserializeArrowRecordBatch puts those bytes in front of each batch's bytes so a stream
 * reader can decode the batch. GetLeafFields flattens nested struct and list fields into named
 * leaves, and GetArrowArrayReader maps a leaf's type to a reader. UpdateArrowArrayMetadata
 * rebuilds an array view over the same buffers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Apache.Arrow;
using Apache.Arrow.Arrays;
using Apache.Arrow.Ipc;
using Apache.Arrow.Types;
using Google.Cloud.BigQuery.Storage.V1;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.BigQuery.Properties;
using Elteno.Dxp.Data.Adapters.BigQuery.Utils;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors.Arrow
{
    internal static class ArrowHelper
    {
        /// <summary>
        /// Builds a new array of the same concrete type over the original value, offset and
        /// null-bitmap buffers, with only length, null count and offset replaced. StringArray is
        /// listed before BinaryArray because it derives from it, and C# rejects a case that an
        /// earlier case already covers. arrowType is used only for timestamps. Decimal,
        /// fixed-size-binary and union arrays, and any type not listed, throw
        /// NotSupportedException.
        /// </summary>
        internal static IArrowArray UpdateArrowArrayMetadata(this IArrowArray arrowArray,
            IArrowType arrowType, int offset, int nullCount, int length) => arrowArray switch
        {
            UInt8Array x => new UInt8Array(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            UInt64Array x => new UInt64Array(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            UInt32Array x => new UInt32Array(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            UInt16Array x => new UInt16Array(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            TimestampArray x => new TimestampArray(arrowType as TimestampType, x.ValueBuffer, x.NullBitmapBuffer,
                length, nullCount, offset),
            StringArray x => new StringArray(length, x.ValueOffsetsBuffer, x.ValueBuffer, x.NullBitmapBuffer,
                nullCount, offset),
            Int8Array x => new Int8Array(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            Int64Array x => new Int64Array(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            Int32Array x => new Int32Array(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            Int16Array x => new Int16Array(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            FloatArray x => new FloatArray(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            DoubleArray x => new DoubleArray(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            Date64Array x => new Date64Array(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            Date32Array x => new Date32Array(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            BooleanArray x => new BooleanArray(x.ValueBuffer, x.NullBitmapBuffer, length, nullCount, offset),
            BinaryArray x => new BinaryArray(x.Data.DataType, length, x.ValueOffsetsBuffer, x.ValueBuffer,
                x.NullBitmapBuffer, nullCount, offset),
            ListArray x => new ListArray(x.Data.DataType, length, x.ValueOffsetsBuffer, x.Values, x.NullBitmapBuffer,
                nullCount, offset),
            StructArray x => new StructArray(x.Data.DataType, length, x.Fields, x.NullBitmapBuffer, nullCount,
                offset),
            Decimal256Array _ => throw new NotSupportedException("Fixed Size Binary Arrays are not supported"),
            Decimal128Array _ => throw new NotSupportedException("Fixed Size Binary Arrays are not supported"),
            FixedSizeBinaryArray _ => throw new NotSupportedException("Fixed Size Binary Arrays are not supported"),
            UnionArray _ => throw new NotSupportedException("Union Arrays are not supported"),
            _ => throw new NotSupportedException("Unknown Array type"),
        };

        /// <summary>
        /// Each leaf type gets its own reader, and the column name is passed through to that
        /// reader. List and struct types have no case and reach the default throw, so nested fields
        /// have to be flattened into leaves before they get here. Decimal types get readers here
        /// even though UpdateArrowArrayMetadata rejects their arrays.
        /// </summary>
        internal static IArrowArrayReader GetArrowArrayReader(this IArrowType fieldType, SqlColumnName sqlColumnName) =>
            fieldType switch
            {
                StringType x => new StringArrowArrayReader(x, sqlColumnName),
                UInt8Type x => new PrimitiveArrowArrayReader<UInt8Array, UInt8Type, byte>(x, sqlColumnName),
                UInt64Type x => new PrimitiveArrowArrayReader<UInt64Array, UInt64Type, ulong>(x, sqlColumnName),
                UInt32Type x => new PrimitiveArrowArrayReader<UInt32Array, UInt32Type, uint>(x, sqlColumnName),
                UInt16Type x => new PrimitiveArrowArrayReader<UInt16Array, UInt16Type, ushort>(x, sqlColumnName),
                TimestampType x => new TimestampArrowArrayReader(x, sqlColumnName),
                Int8Type x => new PrimitiveArrowArrayReader<Int8Array, Int8Type, sbyte>(x, sqlColumnName),
                Int64Type x => new PrimitiveArrowArrayReader<Int64Array, Int64Type, long>(x, sqlColumnName),
                Int32Type x => new PrimitiveArrowArrayReader<Int32Array, Int32Type, int>(x, sqlColumnName),
                Int16Type x => new PrimitiveArrowArrayReader<Int16Array, Int16Type, short>(x, sqlColumnName),
                FloatType x => new PrimitiveArrowArrayReader<FloatArray, FloatType, float>(x, sqlColumnName),
                DoubleType x => new PrimitiveArrowArrayReader<DoubleArray, DoubleType, double>(x, sqlColumnName),
                Date64Type x => new Date64ArrowArrayReader(x, sqlColumnName),
                Date32Type x => new Date32ArrowArrayReader(x, sqlColumnName),
                BooleanType x => new BoolArrowArrayReader(x, sqlColumnName),
                BinaryType x => new BinaryArrowArrayReader(x, sqlColumnName),
                Decimal128Type x => new Decimal128ArrowArrayReader(x, sqlColumnName),
                Decimal256Type x => new Decimal256ArrowArrayReader(x, sqlColumnName),
                FixedSizeBinaryType _ => throw new NotSupportedException("Fixed Size Binary Arrays are not supported"),
                UnionType _ => throw new NotSupportedException("Union Arrays are not supported"),
                _ => throw new NotSupportedException("Unknown Array type"),
            };

        /// <summary>
        /// Serializes an arrow schema into an arrow stream without any batches, i.e. at least some implementations of the
        /// java arrow stream readers do not unserialize the separate serialized schema found in some metadata. This function
        /// fixes this well.
        ///
        /// Loosely based on implementation found here:
        /// https://github.com/googleapis/python-bigquery-storage/blob/3574cec47406c9adf661de02b11b7b016f10b586/google/cloud/bigquery_storage_v1/reader.py#L118
        ///
        /// Once this is serialized one can call <see cref="DeserializeArrowRecordBatch"/> to deserialize a google arrow batch given this arrow schema.
        /// </summary>
        /// <param name="schema">the apache arrow schema to serialize.</param>
        /// <returns>a byte array which contains the serialized arrow schema.</returns>
        internal static byte[] Serialize(this Schema schema)
        {
            using var memoryStream = new MemoryStream();
            // The writer sits on top of the memory stream and holds the schema it will emit.
            using var writer = new ArrowStreamWriter(memoryStream, schema);

            // Within GCPs wrapper implementation this call would fail with
            // a nullreferenceexception, however it seems to write and
            // flush out everything and return the same serialized
            // schema as just calling GetArrow will return.
            // For safety keep it in a try block.
            try
            {
                // The schema message is written before the batch is used, so the bytes are in the
                // stream even when the null batch makes the call throw. The empty catch lets the
                // method continue with those bytes.
                writer.WriteRecordBatch(null);
            }
            catch (NullReferenceException)
            {
            }

            // ToArray runs before the using declarations dispose the writer and stream. Anything
            // the writer emits on disposal is therefore not in the result, which lets batch bytes
            // be appended straight after the schema.
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Flattens fields into pairs of path and leaf field. A struct adds "name." to the prefix,
        /// and a list replaces its element's name with "[name]". For example, a struct s holding a
        /// list l of ints yields "s.[l]", and a list l of structs with a child x yields "[l].x".
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, Field>> GetLeafFields(this IEnumerable<Field> fields,
            string prefix = "") =>
            fields.SelectMany(f => GetLeafFields(f, f.Name, prefix));

        /// <summary>
        /// The schema bytes come from Serialize and are joined to the batch bytes to form one
        /// stream. Only the first batch in that stream is returned.
        /// </summary>
        internal static RecordBatch DeserializeArrowRecordBatch(ArrowRecordBatch batch,
            byte[] serializedArrowSchema)
            => new ArrowStreamReader(serializedArrowSchema.Concat(batch.SerializedRecordBatch).ToArray())
                .ReadNextRecordBatch();

        internal static Schema ToApacheArrowSchema(this ArrowSchema googleArrowSchema)
        {
            var arrowStreamReader =
                new ArrowStreamReader(
                    new ReadOnlyMemoryStream(googleArrowSchema.SerializedSchema.Memory));
            // Reading is what makes the reader parse the schema message. The batch it returns is
            // not used.
            arrowStreamReader.ReadNextRecordBatch();
            var schema = arrowStreamReader.Schema;

            // Google has decided to use non-standard arrow metadata for some types,
            // see https://github.com/googleapis/python-bigquery-storage/pull/25 for details.
            // Patch these before use.
            return PatchSchema(schema);
        }

        /// <summary>
        /// Used by the decimal readers when a value does not fit in a .NET decimal. columnName may
        /// be null when the array is not a top-level column.
        /// </summary>
        internal static Exception DecimalOverflowToDataAdapterException(OverflowException overflowException,
            string columnName, string fieldTypeName)
        {
            // Matches an optional minus sign, digits and an optional fractional part. Only the
            // first match in the message is kept, and Value is an empty string when nothing
            // matches.
            var regex = new Regex(@"-?\d+(\.\d+)?");
            var rawValue = regex.Match(overflowException.Message).Value;

            // Produces a known runtime error with localized details for the column, the Arrow type
            // name and the extracted value. The generic details entry is left empty.
            return new DataAdapterException(DataAdapterMethodError.CreateKnownRuntimeError(Localization.FormatInvariant(
                Resources.Error_NumericOverflow, columnName), new List<LocalizedKeyValuePair>
            {
                new LocalizedKeyValuePair(Resources.ErrorDetails_Column, columnName),
                new LocalizedKeyValuePair(Resources.ErrorDetails_Type, fieldTypeName),
                new LocalizedKeyValuePair(Resources.ErrorDetails_Value, rawValue),
                new LocalizedKeyValuePair(Resources.ErrorDetails, string.Empty),
            }));
        }

        /// <summary>
        /// Returns an enumerable with all the non-struct, non-list fields contained
        /// in a given field, allowing for this field being recursive. Each value of this enumerable is
        /// prefixed with the supplied name and prefix.
        /// </summary>
        private static IEnumerable<KeyValuePair<string, Field>> GetLeafFields(Field field, string name,
            string prefix = "") =>
            field.DataType switch
            {
                StructType x =>
                    GetLeafFields(x.Fields, prefix + name + "."),
                ListType x =>
                    GetLeafFields(x.ValueField, $"[{name}]", prefix),
                _ => new[] {new KeyValuePair<string, Field>(prefix + name, field)},
            };

        /// <summary>
        /// Google BigQuery use non-standard arrow types so we must patch it to standard
        /// timestamp|utc. For more details see
        /// https://github.com/googleapis/python-bigquery-storage/pull/25
        /// </summary>
        private static Schema PatchSchema(Schema schema)
        {
            // Rebuilds list and struct types with patched children, so time fields at any depth
            // are found. Time32 and Time64 become UTC timestamps with the same unit. Name,
            // nullability and metadata are kept, and every other field is returned unchanged.
            Field PatchField(Field field) =>
                field.DataType switch
                {
                    ListType x =>
                        new Field(field.Name,
                            new ListType(PatchField(x.ValueField)),
                            field.IsNullable, field.Metadata),
                    StructType x =>
                        new Field(field.Name,
                            new StructType(x.Fields.Select(PatchField).ToList()),
                            field.IsNullable, field.Metadata),
                    Time64Type x =>
                        new Field(field.Name, new TimestampType(x.Unit, TimeZoneInfo.Utc), field.IsNullable,
                            field.Metadata),
                    Time32Type x =>
                        new Field(field.Name, new TimestampType(x.Unit, TimeZoneInfo.Utc), field.IsNullable,
                            field.Metadata),

                    _ => field,
                };

            // FieldsLookup groups fields by name, and only the first field under each name is
            // patched and set at the index GetFieldIndex returns for that name. SetField returns a
            // new schema, so the variable is reassigned on each pass. The loop keeps enumerating
            // the lookup taken from the schema it started with.
            foreach (var fields in schema.FieldsLookup)
                schema = schema.SetField(schema.GetFieldIndex(fields.Key), PatchField(fields.FirstOrDefault()));

            return schema;
        }
    }
}
