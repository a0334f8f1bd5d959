namespace Elteno.Dxp.Data.Formats.Sbdf
{
    using System;
    using System.IO;
    using Elteno.Dxp.Data.Formats.Stdf;
    using Elteno.Dxp.Data.Formats.Stdf.Private;

    /// <summary>
    /// Writes and reads the values and the table metadata of the binary table format. A value is
    /// one marker byte (0 for an invalid value, 1 for a valid one) followed, for a valid value, by
    /// the value in the binary form of its type.
    /// </summary>
    internal static class SbdfValueCodec
    {
        private const byte InvalidMarker = 0;
        private const byte ValidMarker = 1;

        /// <summary>
        /// Writes <paramref name="value"/> of the type <paramref name="valueType"/>; null and the
        /// invalid values of the value types are written as invalid.
        /// </summary>
        public static void WriteValue(BinaryWriter writer, StdfValueType valueType, object value)
        {
            if (value == null || valueType.IsInvalidValue(value))
            {
                writer.Write(InvalidMarker);
                return;
            }

            writer.Write(ValidMarker);
            switch (valueType.TypeId)
            {
                case StdfValueTypeId.BoolType: writer.Write((bool)value); break;
                case StdfValueTypeId.IntType: writer.Write((int)value); break;
                case StdfValueTypeId.LongType: writer.Write((long)value); break;
                case StdfValueTypeId.FloatType: writer.Write((float)value); break;
                case StdfValueTypeId.DoubleType: writer.Write((double)value); break;
                case StdfValueTypeId.DateTimeType:
                case StdfValueTypeId.DateType:
                case StdfValueTypeId.TimeType: writer.Write(((DateTime)value).Ticks); break;
                case StdfValueTypeId.TimeSpanType: writer.Write(((TimeSpan)value).Ticks); break;
                case StdfValueTypeId.StringType: writer.Write((string)value); break;
                case StdfValueTypeId.BinaryType:
                    var bytes = (byte[])value;
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                    break;
                case StdfValueTypeId.DecimalType: writer.Write((decimal)value); break;
                default:
                    throw Robustness.ArgumentException("Unrecognized type id: {0}", valueType.TypeId);
            }
        }

        /// <summary>
        /// Reads a value written by <see cref="WriteValue"/>; an invalid value is read as the null
        /// value of the type.
        /// </summary>
        public static object ReadValue(BinaryReader reader, StdfValueType valueType)
        {
            object value = ReadValue(reader, valueType, out bool isValid);
            return isValid ? value : valueType.NullValue;
        }

        /// <summary>
        /// Reads a value written by <see cref="WriteValue"/>; an invalid value is read as the
        /// default value of the type with <paramref name="isValid"/> false.
        /// </summary>
        public static object ReadValue(BinaryReader reader, StdfValueType valueType, out bool isValid)
        {
            byte marker = reader.ReadByte();
            isValid = marker != InvalidMarker;
            if (marker == InvalidMarker)
            {
                return valueType.DefaultValue;
            }

            if (marker != ValidMarker)
            {
                throw Robustness.FormatException("Unexpected value marker: {0}", marker);
            }

            switch (valueType.TypeId)
            {
                case StdfValueTypeId.BoolType: return reader.ReadBoolean();
                case StdfValueTypeId.IntType: return reader.ReadInt32();
                case StdfValueTypeId.LongType: return reader.ReadInt64();
                case StdfValueTypeId.FloatType: return reader.ReadSingle();
                case StdfValueTypeId.DoubleType: return reader.ReadDouble();
                case StdfValueTypeId.DateTimeType:
                case StdfValueTypeId.DateType:
                case StdfValueTypeId.TimeType: return new DateTime(reader.ReadInt64());
                case StdfValueTypeId.TimeSpanType: return new TimeSpan(reader.ReadInt64());
                case StdfValueTypeId.StringType: return reader.ReadString();
                case StdfValueTypeId.BinaryType: return reader.ReadBytes(reader.ReadInt32());
                case StdfValueTypeId.DecimalType: return reader.ReadDecimal();
                default:
                    throw Robustness.ArgumentException("Unrecognized type id: {0}", valueType.TypeId);
            }
        }

        /// <summary>
        /// Gets the number of bytes that <see cref="WriteValue"/> writes for <paramref name="value"/>
        /// of the type <paramref name="valueType"/>, its marker byte included.
        /// </summary>
        public static long GetEncodedSize(StdfValueType valueType, object value, bool isValid)
        {
            if (!isValid || value == null || valueType.IsInvalidValue(value))
            {
                return 1;
            }

            switch (valueType.TypeId)
            {
                case StdfValueTypeId.StringType:
                    int byteCount = System.Text.Encoding.UTF8.GetByteCount((string)value);
                    return 1 + IOHelpers.GetPackedIntLen(byteCount) + byteCount;
                case StdfValueTypeId.BinaryType:
                    return 1 + 4 + ((byte[])value).Length;
                default:
                    return 1 + IOHelpers.GetTypeSize(valueType);
            }
        }

        /// <summary>
        /// Writes the table properties, then each column's name, type and properties.
        /// </summary>
        public static void WriteTableMetadata(BinaryWriter writer, StdfTableMetadata metadata)
        {
            Robustness.ValidateNotNull("writer", writer);
            WriteProperties(writer, metadata);
            writer.Write(metadata.Columns.Count);
            foreach (StdfColumnMetadata column in metadata.Columns)
            {
                writer.Write(column.Name);
                writer.Write((byte)column.DataType.TypeId);
                WriteProperties(writer, column.AssignedProperties);
            }
        }

        /// <summary>
        /// Reads the table metadata written by <see cref="WriteTableMetadata"/>.
        /// </summary>
        public static StdfTableMetadata ReadTableMetadata(BinaryReader reader)
        {
            Robustness.ValidateNotNull("reader", reader);
            var builder = new StdfTableMetadataBuilder();
            foreach (var property in ReadProperties(reader))
            {
                builder.AddProperty(property);
            }

            int columnCount = reader.ReadInt32();
            for (int i = 0; i < columnCount; i++)
            {
                string name = reader.ReadString();
                var dataType = StdfValueType.GetValueTypeFromId((StdfValueTypeId)reader.ReadByte());
                var column = new StdfColumnMetadata(name, dataType);
                foreach (var property in ReadProperties(reader))
                {
                    column.AddProperty(property);
                }

                builder.AddColumn(column);
            }

            return builder.Build();
        }

        private static void WriteProperties(BinaryWriter writer, System.Collections.Generic.ICollection<StdfMetadataProperty> properties)
        {
            writer.Write(properties.Count);
            foreach (StdfMetadataProperty property in properties)
            {
                writer.Write(property.Name);
                writer.Write((byte)property.ValueType.TypeId);
                WriteValue(writer, property.ValueType, property.Value);
            }
        }

        private static void WriteProperties(BinaryWriter writer, StdfMetadataCollection properties)
        {
            WriteProperties(writer, new System.Collections.Generic.List<StdfMetadataProperty>(properties));
        }

        private static System.Collections.Generic.IEnumerable<StdfMetadataProperty> ReadProperties(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            var properties = new System.Collections.Generic.List<StdfMetadataProperty>(count);
            for (int i = 0; i < count; i++)
            {
                string name = reader.ReadString();
                var valueType = StdfValueType.GetValueTypeFromId((StdfValueTypeId)reader.ReadByte());
                object value = ReadValue(reader, valueType);
                properties.Add(new StdfMetadataProperty(name, valueType, valueType.IsNullValue(value) ? null : value));
            }

            return properties;
        }
    }
}
