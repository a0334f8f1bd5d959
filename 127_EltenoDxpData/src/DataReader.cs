using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Properties;
using Elteno.Dxp.Internal.Utilities;
using Log = log4net.ILog;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Provides methods for reading data.
    /// </summary>
    [ApiVersion("2.0"), ApiExtendable]
    [Obsolete("Use the Elteno.Dxp.Data.DataRowReader instead.")]
    public abstract class DataReader : IDisposable
    {
        /// <summary>
        /// Loggers and settings are static so the finalizer can still reach them after instance
        /// state is gone.
        /// </summary>
        private static readonly Log Log = log4net.LogManager.GetLogger(typeof(DataReader));
        /// <summary>
        /// Read once per process, so changing the setting later does not affect readers created
        /// afterwards.
        /// </summary>
        private static readonly bool FinalizerLoggingEnabled = Settings.Default.FinalizerLoggingEnabled;

        /// <summary>
        /// Only set when finalizer logging is enabled, so it stays null otherwise and the finalizer
        /// log omits it.
        /// </summary>
        private readonly String callstack;
        private bool isClosed;
        private bool disposed;
        /// <summary>
        /// Gets the number of columns.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract Int32 ColumnCount { [ApiVersion("2.0")] get; }
        /// <summary>
        /// Gets the name of the column at the specified index.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract String GetName(Int32 columnIndex);
        /// <summary>
        /// Gets the data type of the column at the specified index.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract DataType GetDataType(Int32 columnIndex);
        /// <summary>
        /// Gets the column properties of the column at the specified index.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract DataColumnProperties GetColumnProperties(Int32 columnIndex);

        /// <summary>
        /// A data reader always starts before the first row.
        /// Pre:  The reader has never been advanced.
        /// Post: Returns true and is positioned on the first row, if the reader was positioned
        ///       before the first row and the source was not empty.
        /// Post: Returns true and is possitioned on the next row, if the reader was positioned on a row
        ///       and there was a next row available.
        /// Post: Returns false, and is possitioned after the last row, if the reader was positioned before
        ///       or on the last row.
        /// </summary>
        /// <returns>True if it found a row, false otherwise. Result is always false when source is empty from the
        /// start.
        /// </returns>
        [ApiVersion("2.0")]
        public abstract Boolean Read();
        [ApiVersion("2.0")]
        public abstract String GetString(Int32 columnIndex);
        [ApiVersion("2.0")]
        public virtual String GetError(Int32 columnIndex)
        {
            return null;
        }
        /// <summary>
        /// Gets an int value from the specified column.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract Int32 GetInt(Int32 columnIndex);
        /// <summary>
        /// Gets a double value from the specified column.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract Double GetDouble(Int32 columnIndex);
        /// <summary>
        /// Gets a DateTime value from the specified column.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract DateTime GetDateTime(Int32 columnIndex);
        [ApiVersion("2.0")]
        public abstract Decimal GetDecimal(Int32 columnIndex);
        [ApiVersion("2.0")]
        public abstract Boolean IsInvalid(Int32 columnIndex);
        [ApiVersion("2.0")]
        protected DataReader()
        {
            if (FinalizerLoggingEnabled)
            {
                // Capturing the stack trace costs time on every construction, which is why it is
                // gated by the setting; the finalizer prints it to show where a reader was created
                // but never closed.
                this.callstack = Environment.StackTrace;
            }
        }

        /// <summary>
        ///  Overridable to definine a mapping from column name to column index.
        ///  Default implementation is to use a case sensitive comparison between the column
        ///  name and the values returned by GetName and return the first match found.
        /// </summary>
        [ApiVersion("2.0")]
        public virtual Int32 GetOrdinal(String columnName)
        {
            // A null name throws here instead of matching nothing and returning -1.
            Robustness.ValidateArgumentNotNull("columnName", columnName);

            // ColumnCount and GetName are called on every pass, so a subclass with costly versions
            // pays that cost per column per lookup.
            for (var i = 0; i < this.ColumnCount; ++i)
            {
                // Ordinal comparison via String.Equals: "Name" and "name" are different columns,
                // and with duplicate names the lowest index wins.
                if (columnName.Equals(this.GetName(i)))
                {
                    return i;
                }
            }

            // -1 means no column matched; callers must check for it before using the result as an
            // index.
            return -1;
        }
        /// <summary>
        /// A Value indicating whether or not this instance is closed.
        /// </summary>
        [ApiVersion("2.0")]
        public Boolean IsClosed { [ApiVersion("2.0")] get { return this.isClosed; } }

        /// <summary>
        /// Closes the data reader.
        /// </summary>
        [ApiVersion("2.0")]
        public void Close()
        {
            // Guards against disposing twice when Close is called repeatedly.
            if (!this.IsClosed)
            {
                // The flag is set before disposing, so a Dispose override that calls Close does
                // not recurse.
                this.isClosed = true;
                ((IDisposable)this).Dispose();
            }
        }

        #region IDisposable Members
        [ApiVersion("2.0")]
        void IDisposable.Dispose()
        {
            // Dispose is explicit, so Close, a cast, or a using block are the ways to release the
            // reader.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        [ApiVersion("2.0")]
        protected virtual void Dispose(Boolean disposing)
        {
            // The base implementation only records state; subclasses release their resources and
            // must call it in a finally block, as the adapters below do.
            this.disposed = true;
            GC.SuppressFinalize(this);
         }
        [ApiVersion("2.0")]
        ~DataReader()
        {
            // The counter is bumped for every finalized reader, which counts readers that were
            // never closed.
            CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
            // Called with false so subclasses skip managed objects that may already be finalized.
            this.Dispose(false);
            if (FinalizerLoggingEnabled)
            {
                Log.InfoFormat("Finalize {0}. {1}", this.GetType().Name, this.callstack);
            }
            else if (Log.IsDebugEnabled)
            {
                // Without the creation stack trace only the type name can be logged, and only at
                // debug level.
                Log.DebugFormat("Finalize {0}.", this.GetType().Name);
            }
        }

        [ApiVersion("2.0")]
        public static DataReader CreateReader(System.Data.IDataReader reader)
        {
            return new AdoNetDataReaderAdapter(reader);
        }

        /// <summary>
        /// Creates a new DataReader. This method maybe subject to change and is only intended for internal use, thus it is not public.
        /// </summary>
        internal static DataReader CreateReader(DataRowReader reader)
        {
            return new DataRowReaderWrapper(reader);
        }

        [ApiVersion("2.0")]
        public static DataReader CreateReader(System.Data.IDataReader reader, IList<DataColumnProperties> columnProperties)
        {
            return new AdoNetDataReaderAdapter(reader, columnProperties);
        }

        /// <summary>  
		///  Create a DataOrigin from this DataReader. DataOrigins are important to Transformator.
        ///  
        /// Attempt to create a reasonable data origin if not overridden.
        /// 
        ///  Data Readers will have to override this to return something better.
        /// </summary>
        internal virtual DataOrigin CreateOrigin()
        {
            return DataOrigin.UnknownDataReader(this);
        }

       #region Helper Classes
        /// <summary>
        /// Exposes an IDataReader through this API, caching per-column types up front so each value
        /// getter avoids a GetFieldType call.
        /// </summary>
        private class AdoNetDataReaderAdapter : DataReader
        {
            private global::System.Data.IDataReader reader;
            private System.Type[] columnTypes;
            private DataType[] columnDataTypes;
            private IList<DataColumnProperties> columnProperties;

            public AdoNetDataReaderAdapter(global::System.Data.IDataReader reader)
                : this(reader, null)
            {
               
            }

            public AdoNetDataReaderAdapter(System.Data.IDataReader reader, IList<DataColumnProperties> columnProperties)
            {
                // Checked before any FieldCount access so a null reader gives an argument error
                // rather than a NullReferenceException.
                Robustness.ValidateArgumentNotNull("reader", reader);
                this.reader = reader;
                // Store types for better performance.
                this.columnTypes = new System.Type[reader.FieldCount];
                this.columnDataTypes = new DataType[reader.FieldCount];
                for (Int32 i = 0; i < reader.FieldCount; ++i)
                {
                    this.columnTypes[i] = reader.GetFieldType(i);
                    // DataType is resolved once here; GetDataType then only indexes this array.
                    this.columnDataTypes[i] = DataType.FromImportReaderColumn(reader, i);
                }
                if (columnProperties != null)
                {
                    // A properties list must have exactly one entry per field, otherwise
                    // GetColumnProperties would go out of range or silently drop columns.
                    if (reader.FieldCount != columnProperties.Count)
                    {
                        throw new ArgumentException("Column count differs between reader and properties");
                    }
                    // The caller's list is kept by reference, not copied, so later changes to it
                    // show through GetColumnProperties.
                    this.columnProperties = columnProperties;
                }
                else
                {
                    // When no properties are given, each column gets its own default instance
                    // rather than a null entry.
                    this.columnProperties = new DataColumnProperties[reader.FieldCount];
                    for (Int32 i = 0; i < this.columnProperties.Count; ++i)
                    {
                        this.columnProperties[i] = new DataColumnProperties();
                    }
                }
            }

            #region DataReader Members
            internal override DataOrigin CreateOrigin()
            {
                // Builds the origin from the wrapped IDataReader rather than from this adapter.
                return DataOrigin.UnknownIDataReader(this.reader);
            }
            public override Int32 ColumnCount { get { return this.reader.FieldCount; } }
            public override String GetName(Int32 columnIndex)
            {
                return this.reader.GetName(columnIndex);
            }
            public override DataType GetDataType(Int32 columnIndex)
            {
                return this.columnDataTypes[columnIndex];
            }
            public override DataColumnProperties GetColumnProperties(Int32 columnIndex)
            {
                return this.columnProperties[columnIndex];
            }
            public override Boolean Read()
            {
                return this.reader.Read();
            }
            public override String GetString(Int32 columnIndex)
            {
                // Types were captured at construction; a provider whose field types change between
                // rows would not be seen here.
                Type type = this.columnTypes[columnIndex];
                if (type == typeof(String))
                {
                    // Try without conversion.
                    return this.reader.GetString(columnIndex);
                }
                if (type == typeof(Boolean))
                {
                    // Boolean and Guid columns are formatted with ToString, so the result follows
                    // their default text forms.
                    return this.reader.GetBoolean(columnIndex).ToString();
                }
                if (type == typeof(Guid))
                {
                    return this.reader.GetGuid(columnIndex).ToString();
                }

                // Any other field type is handed to the provider's GetString, which may throw
                // InvalidCastException; the wrapper records that as a column error.
                return this.reader.GetString(columnIndex);
            }
            public override Int32 GetInt(Int32 columnIndex)
            {
                Type type = this.columnTypes[columnIndex];
                if (type == typeof(Int32))
                {
                    return this.reader.GetInt32(columnIndex);
                }
                if (type == typeof(Int16))
                {
                    // Int16 and Byte widen to Int32 with no loss, so these need no range check.
                    return this.reader.GetInt16(columnIndex);
                }
                if (type == typeof(Byte))
                {
                    return this.reader.GetByte(columnIndex);
                }

                // For Int64 or other types the provider decides; a value out of range surfaces as
                // an exception, not a silent truncation.
                return this.reader.GetInt32(columnIndex);
            }
            public override Double GetDouble(Int32 columnIndex)
            {
                Type type = this.columnTypes[columnIndex];
                if (type == typeof(Double))
                {
                    return this.reader.GetDouble(columnIndex);
                }
                if (type == typeof(Single))
                {
                    // Single and Int64 widen to Double; Int64 values beyond 2^53 lose precision,
                    // e.g. 9007199254740993 reads back as 9007199254740992.
                    return this.reader.GetFloat(columnIndex);
                }
                if (type == typeof(Int64))
                {
                    return this.reader.GetInt64(columnIndex);
                }

                return this.reader.GetDouble(columnIndex);
            }
            public override DateTime GetDateTime(Int32 columnIndex)
            {
                return this.reader.GetDateTime(columnIndex);
            }
            public override Decimal GetDecimal(Int32 columnIndex)
            {
                return this.reader.GetDecimal(columnIndex);
            }
            public override Boolean IsInvalid(Int32 columnIndex)
            {
                // A database null counts as an invalid value; callers are expected to check this
                // before calling a typed getter.
                return this.reader.IsDBNull(columnIndex);
            }
            public override Int32 GetOrdinal(String columnName)
            {
                Robustness.ValidateArgumentNotNull("columnName", columnName);
                // Lookup is delegated to the provider, whose rules on case and on missing names
                // may differ from the base class loop.
                return this.reader.GetOrdinal(columnName);
            }

            public override String GetError(Int32 columnIndex)
            {
                // Per-column error text is only available when the provider also implements
                // IErrorProviderDataReader; otherwise null.
                var errorProvider = this.reader as IErrorProviderDataReader;

                if (errorProvider != null)
                {
                    return errorProvider.GetError(columnIndex);
                }

                return null;
            }
            #endregion

            #region IDisposable Members

            protected override void Dispose(Boolean disposing)
            {
                // try/finally makes sure the base still marks this reader disposed even if the
                // provider's Dispose throws.
                try
                {
                    // Managed objects are only touched on an explicit dispose, never from the
                    // finalizer.
                    if (disposing)
                    {
                        this.reader.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            #endregion
        }
        #region ClassDataRowReader
        /// <summary>
        /// Presents a DataRowReader through the older DataReader API by reading each column's
        /// current cursor value.
        /// </summary>
        private sealed class DataRowReaderWrapper : DataReader
        {
            private readonly DataRowReader dataRowReader;

            public DataRowReaderWrapper(DataRowReader dataRowReader)
            {
                this.dataRowReader = dataRowReader;
            }

            internal override DataOrigin CreateOrigin()
            {
                // Throws because this wrapper defines no origin; wrapping it in a
                // DataReaderWrapper would therefore fail, since that constructor calls
                // CreateOrigin.
                throw ExceptionHelper.InvalidOperation("DataRowReaderWrapper does not support origins");
            }

            public override Int32 ColumnCount
            {
                get
                {
                    return this.dataRowReader.Columns.Count;
                }
            }

            public override String GetName(Int32 columnIndex)
            {
                return this.dataRowReader.Columns[columnIndex].Name;
            }

            public override DataType GetDataType(Int32 columnIndex)
            {
                return this.dataRowReader.Columns[columnIndex].DataType;
            }

            public override DataColumnProperties GetColumnProperties(Int32 columnIndex)
            {
                return this.dataRowReader.Columns[columnIndex].Properties;
            }

            public override Boolean Read()
            {
                return this.dataRowReader.MoveNext();
            }

            public override String GetString(Int32 columnIndex)
            {
                // The unboxing casts require the column's stored type to match exactly; asking for
                // an int from a double column throws InvalidCastException.
                return (String)this.dataRowReader.Columns[columnIndex].Cursor.CurrentDataValue.ValidValue;
            }

            public override Int32 GetInt(Int32 columnIndex)
            {
                return (Int32)this.dataRowReader.Columns[columnIndex].Cursor.CurrentDataValue.ValidValue;
            }

            public override Double GetDouble(Int32 columnIndex)
            {
                return (Double)this.dataRowReader.Columns[columnIndex].Cursor.CurrentDataValue.ValidValue;
            }

            public override DateTime GetDateTime(Int32 columnIndex)
            {
                return (DateTime)this.dataRowReader.Columns[columnIndex].Cursor.CurrentDataValue.ValidValue;
            }

            public override Decimal GetDecimal(Int32 columnIndex)
            {
                return (Decimal)this.dataRowReader.Columns[columnIndex].Cursor.CurrentDataValue.ValidValue;
            }

            public override Boolean IsInvalid(Int32 columnIndex)
            {
                // Typed getters read ValidValue, so callers must check IsInvalid first.
                return !this.dataRowReader.Columns[columnIndex].Cursor.IsCurrentValueValid;
            }

            protected override void Dispose(Boolean disposing)
            {
                try
                {
                    if (disposing)
                    {
                        // The wrapper owns the inner reader: disposing or closing this disposes it
                        // too.
                        this.dataRowReader.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
        #endregion
        #endregion
    }
}
