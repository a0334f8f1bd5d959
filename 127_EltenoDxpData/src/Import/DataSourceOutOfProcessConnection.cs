/*
 * Turns the rows of an IDataReader into table data: CreateMetadata builds the column metadata, and
 * CopyData writes the values to an SbdfTableWriter. For each column, CopyData first picks a
 * ValueReader through the ValueReaderFactory visitor. The column's DataType chooses the visitor
 * case, and the CLR field type then picks the narrow getter. CopyData then writes rows one after
 * another, cell by cell, until it reaches maxRows or the reader runs out. A DB null becomes the
 * column type's invalid value, and each caught read error becomes an error value, so no cell is
 * ever skipped. The abstract connection forwards ExecuteQuery and GetPromptModels to its Core
 * methods, and CallbackConnection implements them with a delegate and a prompt list.
 */
using Elteno.Dxp.Data.Formats.Sbdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Subclasses supply the two Core methods, and the public ExecuteQuery and GetPromptModels pass
    /// their arguments and results through unchanged.
    /// </summary>
    internal abstract class DataSourceOutOfProcessConnection : IDisposable
    {
        protected abstract void ExecuteQueryCore(QueryResultWriter resultWriter, int maxRows);
        protected abstract IEnumerable<SerializablePromptRequest> GetPromptModelsCore();

        /// <summary>
        /// The callback receives the writer and maxRows exactly as they are given to ExecuteQuery.
        /// A null promptRequests gives an empty prompt sequence.
        /// </summary>
        public static DataSourceOutOfProcessConnection CreateCallbackConnection(Action<QueryResultWriter, int> callback, IEnumerable<SerializablePromptRequest> promptRequests = null)
        {
            return new CallbackConnection(callback, promptRequests);
        }

        /// <summary>
        /// Adds one column per reader field in ordinal order, named by GetName and typed by mapping
        /// the field's DataType to an Sbdf value type.
        /// </summary>
        public static StdfTableMetadata CreateMetadata(IDataReader reader, Action<int, StdfColumnMetadata> propertyAssigner = null)
        {
            StdfTableMetadataBuilder builder = new StdfTableMetadataBuilder();
            for (int index = 0; index < reader.FieldCount; index++)
            {
                DataType dataType = DataType.FromImportReaderColumn(reader, index);

                StdfColumnMetadata column = new StdfColumnMetadata(reader.GetName(index),
                                                                   SbdfDataWriter.MapValueType(dataType));

                // This runs before AddColumn with the field ordinal, so any properties it sets on
                // the column are part of the built metadata.
                if (propertyAssigner != null)
                {
                    propertyAssigner(index, column);
                }
                builder.AddColumn(column);
            }

            return builder.Build();
        }

        public static void CopyData(IDataReader reader, StdfTableMetadata metadata, SbdfTableWriter writer)
        {
            CopyData(reader, metadata, writer, int.MaxValue);
        }

        /// <summary>
        /// The column count comes from metadata, not from the reader, and each value is written
        /// with the type of its metadata column. The metadata should therefore describe this same
        /// reader, for example by coming from CreateMetadata.
        /// </summary>
        public static void CopyData(IDataReader reader, StdfTableMetadata metadata, SbdfTableWriter writer, int maxRows)
        {
            int columnCount = metadata.Columns.Count;
            var readers = new List<ValueReader>(columnCount);

            // The getter for each column is chosen once, before any row is read, so each cell
            // costs only one virtual call.
            for (int i = 0; i < columnCount; i++)
            {
                readers.Add(ValueReader.Create(reader, i));
            }

            int rows;
            // The limit is checked before Read, so no extra row is consumed. With maxRows 2, rows
            // 0 and 1 are copied, and at rows == 2 the condition fails without calling Read. With
            // maxRows 0 or less, Read is never called.
            for (rows = 0; rows < maxRows && reader.Read(); rows++)
            {
                for (int i = 0; i < columnCount; i++)
                {
                    // IsDBNull is inside the try as well. Any of the five caught exceptions turns
                    // into an error value for that cell, so the row still gets exactly columnCount
                    // values and later columns stay aligned. Any other exception type ends the
                    // copy.
                    try
                    {
                        if (reader.IsDBNull(i))
                        {
                            // A null is written as the column type's invalid value, not as a null
                            // reference.
                            writer.AddValue(metadata.Columns[i].DataType.InvalidValue);
                        }
                        else
                        {
                            writer.AddValue(readers[i].GetValue(reader, i));
                        }
                    }
                    catch (OverflowException ex)
                    {
                        writer.AddValue(metadata.Columns[i].DataType.ErrorValue(ex.Message));
                    }
                    catch (DbException ex)
                    {
                        writer.AddValue(metadata.Columns[i].DataType.ErrorValue(ex.Message));
                    }
                    catch (InvalidCastException ex)
                    {
                        writer.AddValue(metadata.Columns[i].DataType.ErrorValue(ex.Message));
                    }
                    catch (IndexOutOfRangeException ex)
                    {
                        writer.AddValue(metadata.Columns[i].DataType.ErrorValue(ex.Message));
                    }
                    catch (FormatException ex)
                    {
                        writer.AddValue(metadata.Columns[i].DataType.ErrorValue(ex.Message));
                    }
                }
            }
        }

        /// <summary>
        /// The default of Int32.MaxValue puts no practical limit on the row count.
        /// </summary>
        public void ExecuteQuery(QueryResultWriter resultWriter, int maxRows = Int32.MaxValue)
        {
            ExecuteQueryCore(resultWriter, maxRows);
        }

        public IEnumerable<SerializablePromptRequest> GetPromptModels()
        {
            return GetPromptModelsCore();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This is an empty hook for subclasses that hold resources. Dispose calls it with true and
        /// then suppresses finalization.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        private sealed class CallbackConnection : DataSourceOutOfProcessConnection
        {
            private readonly Action<QueryResultWriter, int> callback;
            private readonly IEnumerable<SerializablePromptRequest> prompts;

            public CallbackConnection(Action<QueryResultWriter, int> callback, IEnumerable<SerializablePromptRequest> prompts)
            {
                this.callback = callback;
                this.prompts = prompts;
            }

            protected override void ExecuteQueryCore(QueryResultWriter resultWriter, int maxRows)
            {
                this.callback(resultWriter, maxRows);
            }

            /// <summary>
            /// As an iterator, this runs only when the result is enumerated, and it walks the
            /// stored prompts again on each enumeration. A null list yields an empty sequence.
            /// </summary>
            protected override IEnumerable<SerializablePromptRequest> GetPromptModelsCore()
            {
                if (this.prompts != null)
                {
                    foreach (var prompt in this.prompts)
                    {
                        yield return prompt;
                    }
                }
            }
        }

        /// <summary>
        /// Create makes the same DataType.FromImportReaderColumn call as CreateMetadata, so the
        /// chosen getter produces values of the type that the metadata column declares.
        /// </summary>
        private abstract class ValueReader
        {
            public static ValueReader Create(IDataReader reader, int index)
            {
                var factory = new ValueReaderFactory(reader.GetFieldType(index));
                return DataType.FromImportReaderColumn(reader, index).Accept(factory);
            }

            public abstract object GetValue(IDataReader reader, int index);
        }

        private class Int32ValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return reader.GetInt32(index);
            }
        }

        private class Int16ValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                // The short value is widened to int so that an Integer column always receives an
                // int. The byte reader below does the same.
                return (int)reader.GetInt16(index);
            }
        }

        private class IntByteValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return (int)reader.GetByte(index);
            }
        }

        private class LongValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return reader.GetInt64(index);
            }
        }

        private class StringValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return reader.GetString(index);
            }
        }

        private class StringBoolValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                // The boolean becomes the text "True" or "False" for a String column.
                return reader.GetBoolean(index).ToString();
            }
        }

        private class StringGuidValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                // The Guid is written in its default hyphenated text form.
                return reader.GetGuid(index).ToString();
            }
        }

        private class DoubleValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return reader.GetDouble(index);
            }
        }

        private class DoubleFloatValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return (double)reader.GetFloat(index);
            }
        }

        private class DoubleLongValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                // A long converted to double loses precision above 2^53: 9007199254740993 becomes
                // 9007199254740992.
                return (double)reader.GetInt64(index);
            }
        }

        private class FloatValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return reader.GetFloat(index);
            }
        }

        private class DecimalValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return reader.GetDecimal(index);
            }
        }

        private class DateTimeValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return reader.GetDateTime(index);
            }
        }

        private class BinaryValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return reader.GetValue(index);
            }
        }

        private class BooleanValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return reader.GetBoolean(index);
            }
        }

        private class DefaultValueReader : ValueReader
        {
            public override object GetValue(IDataReader reader, int index)
            {
                return reader.GetValue(index);
            }
        }

        /// <summary>
        /// Each Visit method matches a DataType case. fieldType, taken from GetFieldType, selects a
        /// narrower getter where one applies, and any other field type falls back to the plain
        /// getter for that case.
        /// </summary>
        private class ValueReaderFactory : IDataTypeVisitor<ValueReader>
        {
            private readonly Type fieldType;

            public ValueReaderFactory(Type fieldType)
            {
                this.fieldType = fieldType;
            }

            public ValueReader VisitUndefined()
            {
                return new DefaultValueReader();
            }

            public ValueReader VisitString()
            {
                // For example, a bool field mapped to a String column gets StringBoolValueReader
                // rather than GetString.
                if (this.fieldType == typeof(bool))
                {
                    return new StringBoolValueReader();
                }
                else if (this.fieldType == typeof(Guid))
                {
                    return new StringGuidValueReader();
                }

                return new StringValueReader();
            }

            public ValueReader VisitInteger()
            {
                if (this.fieldType == typeof(short))
                {
                    return new Int16ValueReader();
                }
                else if (this.fieldType == typeof(byte))
                {
                    return new IntByteValueReader();
                }

                return new Int32ValueReader();
            }

            public ValueReader VisitReal()
            {
                // For a Real column, a float field is widened to double, and a long field is
                // converted to double with the possible precision loss shown above.
                if (this.fieldType == typeof(float))
                {
                    return new DoubleFloatValueReader();
                }
                else if (this.fieldType == typeof(long))
                {
                    return new DoubleLongValueReader();
                }

                return new DoubleValueReader();
            }

            public ValueReader VisitDate()
            {
                // Date, DateTime and Time columns all read through GetDateTime.
                return new DateTimeValueReader();
            }

            public ValueReader VisitDateTime()
            {
                return new DateTimeValueReader();
            }

            public ValueReader VisitTime()
            {
                return new DateTimeValueReader();
            }

            public ValueReader VisitCurrency()
            {
                return new DecimalValueReader();
            }

            public ValueReader VisitBinary()
            {
                return new BinaryValueReader();
            }

            public ValueReader VisitBoolean()
            {
                return new BooleanValueReader();
            }

            public ValueReader VisitLongInteger()
            {
                return new LongValueReader();
            }

            public ValueReader VisitTimeSpan()
            {
                // A TimeSpan column keeps whatever object the provider's GetValue returns.
                return new DefaultValueReader();
            }

            public ValueReader VisitSingleReal()
            {
                return new FloatValueReader();
            }
        }
    }
}
