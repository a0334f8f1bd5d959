/*
 * Turns a column-typed DataReader into a DataRowReader that can be rewound. The constructor
 * builds, for each source column, a mutable value cursor chosen by the column's data type, a
 * buffered cursor over it, and a typed setter that copies the reader's current value into the
 * mutable cursor. While buffering is on, MoveNextCore reads a source row only when replay has
 * caught up with what was already read, writes every column into its buffer and then reads all
 * buffers forward one row. ResetCore rewinds only the replay position, so earlier rows come back
 * from the buffers. After DisableReset, rows already buffered are replayed first and later values
 * go straight from the reader into the cursors.
 */
using System;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// This class sits on top of a sdt reader and adds buffering of rows,
    /// so that the reader can be reset.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class DataReaderWrapper : DataRowReader
    {
        #region helpers
        /// <summary>
        /// Non-generic base so that setters for different value types can share one list and be
        /// called for each row without knowing T.
        /// </summary>
        abstract class CursorSetter
        {
            public abstract void SetCursor();
        }

        abstract class CursorSetter<T> : CursorSetter
        {
            #region fields
            private DataReader reader;
            private MutableValueCursor<T> cursor;
            private int index;
            private string columnName;
            private PartialDataLoadReport errorReporter;
            #endregion

            /// <summary>
            /// Copies this column's value on the reader's current row into the mutable cursor. An
            /// invalid source value becomes null, and the reader's error text is reported under the
            /// column name. Overflow, database, cast and format exceptions also produce null plus
            /// the exception message, so one bad cell does not stop the load. Any other exception
            /// type leaves this method and the MoveNext call that triggered it.
            /// </summary>
            public override void SetCursor()
            {
                var mutableDataValue = this.cursor.MutableDataValue;
                try
                {
                    // IsInvalid is checked first so that the typed getters are never called on a
                    // null source value.
                    if (this.reader.IsInvalid(this.index))
                    {
                        mutableDataValue.SetNullValue();
                        errorReporter.AddErrorOncePerColumn(this.columnName, reader.GetError(this.index));
                    }
                    else
                    {
                        // GetIsValid lets a subclass reject every value without calling the
                        // reader; only the object setter does this.
                        if (this.GetIsValid())
                        {
                            mutableDataValue.ValidValue = this.GetValue();
                        }
                        else
                        {
                            mutableDataValue.SetNullValue();
                        }
                    }
                }
                catch (OverflowException ex)
                {
                    mutableDataValue.SetNullValue();
                    errorReporter.AddErrorOncePerColumn(this.columnName, ex.Message);
                }
                catch (System.Data.Common.DbException ex)
                {
                    mutableDataValue.SetNullValue();
                    errorReporter.AddErrorOncePerColumn(this.columnName, ex.Message);
                }
                catch (InvalidCastException ex)
                {
                    mutableDataValue.SetNullValue();
                    errorReporter.AddErrorOncePerColumn(this.columnName, ex.Message);
                }
                catch (FormatException ex)
                {
                    mutableDataValue.SetNullValue();
                    errorReporter.AddErrorOncePerColumn(this.columnName, ex.Message);
                }
            }

            public abstract T GetValue();

            public virtual bool GetIsValid()
            {
                return true;
            }

            protected CursorSetter(
                DataReader reader,
                MutableValueCursor<T> cursor,
                int index,
                PartialDataLoadReport errorReporter)
            {
                this.reader = reader;
                this.cursor = cursor;
                this.index = index;
                this.errorReporter = errorReporter;
                // The name is read once, using the reader's own column index, so error reports
                // carry the source column name even when skipped columns make list positions
                // differ from reader indexes.
                this.columnName = reader.GetName(index);
            }

            protected int Index { get { return this.index; } }

            protected DataReader Reader { get { return this.reader; } }
        }

        #region CursorSetters
        sealed class DoubleCursorSetter : CursorSetter<double>
        {
            public DoubleCursorSetter(DataReader reader, MutableValueCursor<double> cursor, int index, PartialDataLoadReport errorReporter)
                : base(reader, cursor, index, errorReporter)
            { }

            public override double GetValue()
            {
                return Reader.GetDouble(Index);
            }
        }

        sealed class IntCursorSetter : CursorSetter<int>
        {
            public IntCursorSetter(DataReader reader, MutableValueCursor<int> cursor, int index, PartialDataLoadReport errorReporter)
                : base(reader, cursor, index, errorReporter)
            { }

            public override int GetValue()
            {
                return Reader.GetInt(Index);
            }
        }

        sealed class DecimalCursorSetter : CursorSetter<decimal>
        {
            public DecimalCursorSetter(DataReader reader, MutableValueCursor<decimal> cursor, int index, PartialDataLoadReport errorReporter)
                : base(reader, cursor, index, errorReporter)
            { }

            public override decimal GetValue()
            {
                return Reader.GetDecimal(Index);
            }
        }

        sealed class DateTimeCursorSetter : CursorSetter<DateTime>
        {
            public DateTimeCursorSetter(DataReader reader, MutableValueCursor<DateTime> cursor, int index, PartialDataLoadReport errorReporter)
                : base(reader, cursor, index, errorReporter)
            { }

            public override DateTime GetValue()
            {
                return Reader.GetDateTime(Index);
            }
        }

        sealed class StringCursorSetter : CursorSetter<string>
        {
            public StringCursorSetter(DataReader reader, MutableValueCursor<string> cursor, int index, PartialDataLoadReport errorReporter)
                : base(reader, cursor, index, errorReporter)
            { }

            public override string GetValue()
            {
                return Reader.GetString(Index);
            }
        }

        /// <summary>
        /// Fills object-typed columns with null on every row. GetIsValid returns false, so
        /// SetCursor never reaches GetValue.
        /// </summary>
        sealed class ObjectCursorSetter : CursorSetter<object>
        {
            public ObjectCursorSetter(DataReader reader, MutableValueCursor<object> cursor, int index, PartialDataLoadReport errorReporter)
                : base(reader, cursor, index, errorReporter)
            { }

            public override object GetValue()
            {
                return null;
            }

            public override bool GetIsValid()
            {
                return false;
            }
        }
        #endregion
        #endregion

        #region fields
        /// <summary>
        /// Rows currently held in the buffers. Only the first buffer is asked, because every buffer
        /// gets one write per source row. The result is 0 when no column received a buffer.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal int BufferCount {
            get
            {
                int count = 0;
                foreach (BufferedDataValueCursor bCursor in buffers)
                {
                    count = bCursor.BufferCount;
                    break;
                }
                return count;
            }
        }
        private PartialDataLoadReport errorReporter;
        private DataReader dataReader;
        private ResultProperties resultProperties;
        private System.Collections.Generic.List<DataRowReaderColumn> columns;
        private System.Collections.Generic.List<CursorSetter> cursorSetters;
        private System.Collections.Generic.List<BufferedDataValueCursor> buffers;
        /// <summary>
        /// Number of source rows already copied into the buffers while buffering was on.
        /// </summary>
        private int readerIndex;
        /// <summary>
        /// Replay position within the buffers. When it equals readerIndex, the next MoveNext must
        /// read from the source. Example: after three MoveNext calls both are 3; after Reset this
        /// one is 0, so the next three calls replay rows and the fourth reads the source.
        /// </summary>
        private int bufferIndex;
        #endregion

        #region constructors
        public DataReaderWrapper(DataReader dataReader, PartialDataLoadReport loadReport)
            : this(dataReader, new ResultProperties(), loadReport)
        { }

        /// <summary>
        /// Stays true until DisableReset. While it is true, every row read is also buffered so that
        /// Reset can replay it.
        /// </summary>
        private bool enableBuffers = true;
        /// <summary>
        /// A column whose buffered cursor cannot be created is left out of all three lists
        /// together. This keeps columns, buffers and cursorSetters aligned by position, which
        /// MoveNextCore depends on.
        /// </summary>
        public DataReaderWrapper(DataReader dataReader, ResultProperties resultProperties, PartialDataLoadReport loadReport)
        {
            this.dataReader = dataReader;
            this.cursorSetters = new System.Collections.Generic.List<CursorSetter>();
            this.resultProperties = resultProperties;
            this.buffers = new System.Collections.Generic.List<BufferedDataValueCursor>();
            this.columns = new System.Collections.Generic.List<DataRowReaderColumn>();
            errorReporter = loadReport;

            // Created once and shared by the origins of all columns. For a DataReader built over a
            // DataRowReader, CreateOrigin throws, so construction fails there.
            DataOrigin dataOrigin = dataReader.CreateOrigin();
            for (int i = 0; i < this.dataReader.ColumnCount; i++)
            {
                DataType columnDataType = this.dataReader.GetDataType(i);
                var columnCursor = DataValueCursor.CreateMutableCursor(columnDataType);
                BufferedDataValueCursor bufferCursor = BufferedDataValueCursor.Create(columnCursor);
                if (bufferCursor != null)
                {
                    this.buffers.Add(bufferCursor);
                    this.cursorSetters.Add(CreateSetter(columnCursor, i, errorReporter));

                    string columnName = this.dataReader.GetName(i);
                    DataColumnProperties columnProperties = this.dataReader.GetColumnProperties(i);
                    ColumnOrigin columnOrigin = Elteno.Dxp.Data.ColumnOrigin.SourceColumn(
                        columnName,
                        ColumnOrigin.TryGetExternalId(columnProperties),
                        dataOrigin);
                    this.columns.Add(
                        new DataRowReaderColumn(
                            columnName,
                            columnDataType,
                            columnProperties,
                            columnCursor,
                            columnOrigin));
                }
            }

        }
        #endregion

        /// <summary>
        /// Chooses the setter by the cursor's generic value type. Any other cursor type throws,
        /// which aborts the constructor.
        /// </summary>
        private CursorSetter CreateSetter(DataValueCursor cursor, int index, PartialDataLoadReport errorReporter)
        {
            if (cursor is MutableValueCursor<double>)
            {
                return new DoubleCursorSetter(dataReader, (MutableValueCursor<double>)cursor, index, errorReporter);
            }
            else if (cursor is MutableValueCursor<string>)
            {
                return new StringCursorSetter(dataReader, (MutableValueCursor<string>)cursor, index, errorReporter);
            }
            else if (cursor is MutableValueCursor<int>)
            {
                return new IntCursorSetter(dataReader, (MutableValueCursor<int>)cursor, index, errorReporter);
            }
            else if (cursor is MutableValueCursor<DateTime>)
            {
                return new DateTimeCursorSetter(dataReader, (MutableValueCursor<DateTime>)cursor, index, errorReporter);
            }
            else if (cursor is MutableValueCursor<decimal>)
            {
                return new DecimalCursorSetter(dataReader, (MutableValueCursor<decimal>)cursor, index, errorReporter);
            }
            else if (cursor is MutableValueCursor<object>)
            {
                return new ObjectCursorSetter(dataReader, (MutableValueCursor<object>)cursor, index, errorReporter);
            }

            throw new InvalidOperationException(
                Localization.FormatInvariant("Unknown cursor type : {0}", cursor.GetType().FullName));
        }

        #region DataRowReader implementation
        protected override System.Collections.Generic.IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return this.columns;
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return this.resultProperties;
        }

        protected override bool MoveNextCore()
        {
            // Buffer all values read if buffer is enabled
            if (enableBuffers)
            {
                // Start buffering if we are at the current stored reader index
                if (bufferIndex >= readerIndex)
                {
                    if (!this.dataReader.Read()) return false;

                    for (int i = 0; i < this.columns.Count; i++)
                    {
                        this.cursorSetters[i].SetCursor();
                        this.buffers[i].Write();
                    }

                    readerIndex++;
                }

                // Read values from buffer and advance buffer index
                foreach (var bufferCursor in this.buffers)
                {
                    if (!bufferCursor.Read()) throw new InvalidOperationException("Could not read from buffer");
                }
                bufferIndex++;
                return true;
            }
            // If buffers are not enabled, still read from buffer if there is needed
            else
            {
                // Rows buffered before DisableReset are still replayed first, so switching modes
                // in the middle of a read loses none of them.
                if (bufferIndex < readerIndex)
                {
                    foreach (var bufferCursor in this.buffers)
                    {
                        if (!bufferCursor.Read()) throw new InvalidOperationException("Could not read from buffer");
                    }
                    bufferIndex++;
                    return true;
                }
                else
                {
                    // Past the buffered rows, values go straight from the source into the cursors.
                    // No buffer is written and neither counter changes, because reset is no longer
                    // allowed.
                    if (!this.dataReader.Read()) return false;


                    foreach (var setter in this.cursorSetters)
                        setter.SetCursor();
                }

                return true;
            }
        }

        /// <summary>
        /// Only the replay position is rewound. readerIndex is kept, so buffered rows are not read
        /// from the source a second time.
        /// </summary>
        protected override void ResetCore()
        {
            if (!enableBuffers)
            {
                throw new InvalidOperationException("Buffers are not enabled");
            }

            this.bufferIndex = 0;
            foreach (var bufferCursor in this.buffers)
            {
                bufferCursor.Reset();
            }
        }

        /// <summary>
        /// The source reader is disposed through its explicit IDisposable, then every buffer. The
        /// finally block makes the base cleanup run even if one of these throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (this.dataReader != null)
                    {
                        ((IDisposable)this.dataReader).Dispose();
                    }

                    foreach (var bufferCursor in this.buffers)
                    {
                        bufferCursor.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// After this call ResetCore throws. It may be called after rows have been read; those rows
        /// are still replayed.
        /// </summary>
        internal override void DisableReset()
        {
            enableBuffers = false;
        }
        #endregion
    }
}
