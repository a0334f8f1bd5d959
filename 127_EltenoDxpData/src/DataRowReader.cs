/*
 * Abstract row reader. Subclasses supply columns, result properties, row advance and reset through
 * the Core methods, and the base class caches the first two on first use. Dispose runs at most
 * once: it first disposes objects registered through AddDisposable, then subclass cleanup, then
 * the dispose tracker. The finalizer calls only the subclass cleanup and can log the creation
 * stack and its own duration. Static factories wrap an ADO.NET IDataReader, each with a fresh load
 * report and an unknown-reader origin, or wrap a legacy DataReader in the buffering
 * DataReaderWrapper. It also builds an empty Cxx table with the same column types, and answers
 * column-selection queries by delegating to its column collection and casting the results to the
 * requested type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Properties;
using Log = log4net.ILog;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Provides methods for reading data.
    /// </summary>
    [ApiVersion("2.1.0")]
    public abstract class DataRowReader : IDisposable, IColumnSelectionInput
    {
        private static readonly Log Log = log4net.LogManager.GetLogger(typeof(DataRowReader));
        private static readonly bool FinalizerLoggingEnabled = Settings.Default.FinalizerLoggingEnabled;

        /// <summary>
        /// Passed to the column collection when Columns is first built. It is null when the
        /// parameterless constructor is used.
        /// </summary>
        private readonly PartialDataLoadReport loadReport;
        private readonly String callstack;
        private bool isClosed;
        private bool disposed;
        private DataRowReaderColumnCollection columns;
        private ResultProperties resultProperties;
        /// <summary>
        /// Objects registered by AddDisposable. They are disposed at the start of Dispose() and are
        /// never touched by the finalizer.
        /// </summary>
        private readonly IList<IDisposable> toDispose;
        private DisposeTracker disposeTracker;

        [ApiVersion("2.1.0")]
        protected abstract IEnumerable<DataRowReaderColumn> GetColumnsCore();

        [ApiVersion("2.1.0")]
        protected abstract ResultProperties GetResultPropertiesCore();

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
        [ApiVersion("2.1.0")]
        protected abstract Boolean MoveNextCore();

        /// <summary>
        /// Resets the reader so that <see cref="MoveNextCore"/> starts from the front again.
        /// </summary>
        [ApiVersion("2.1.0")]
        protected abstract void ResetCore();

        [Protected]
        internal DataRowReader()
            : this(null, true)
        {
        }

        /// <summary>
        /// When disposeTrackerInBaseClass is false, no tracker is created here and the field stays
        /// null.
        /// </summary>
        [Protected]
        internal DataRowReader(PartialDataLoadReport loadReport, Boolean disposeTrackerInBaseClass = true)
        {
            this.loadReport = loadReport;

            // The creation stack is captured only when finalizer logging is on, so the finalizer
            // can log where an undisposed reader was made.
            if (FinalizerLoggingEnabled)
            {
                this.callstack = Environment.StackTrace;
            }
            this.toDispose = new List<IDisposable>();
            if (disposeTrackerInBaseClass)
            {
                this.disposeTracker = DisposeTrackerLog<DataRowReader>.CreateDisposeTracker();
            }
        }
        /// <summary>
        /// Built on first access from GetColumnsCore and the load report, then cached, so
        /// GetColumnsCore runs at most once for each instance.
        /// </summary>
        public DataRowReaderColumnCollection Columns
        {
            [ApiVersion("2.1.0")]
            get
            {
                if (this.columns == null)
                {
                    this.columns = new DataRowReaderColumnCollection(this.GetColumnsCore(), this.loadReport);
                }

                return this.columns;
            }
        }

        /// <summary>
        /// Built on first access by wrapping GetResultPropertiesCore's result in a new
        /// ResultProperties, then cached.
        /// </summary>
        public ResultProperties ResultProperties
        {
            [ApiVersion("2.1.0")]
            get
            {
                if (this.resultProperties == null)
                {
                    this.resultProperties = new ResultProperties(this.GetResultPropertiesCore(), true);
                }

                return this.resultProperties;
            }
        }

        [ApiVersion("2.1.0")]
        public Boolean MoveNext()
        {
            return this.MoveNextCore();
        }

        /// <summary>
        /// Default declines to offer a table representation: it sets table to null and returns
        /// false.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal virtual Boolean TryCreateCxxRepresentation(CxxSession session, Int64 exclusiveStartRowIndex, UInt64 maxRowsThatWillBeRead,
            PendingViewRequestsManager pendingViewRequestsManager, out CxxTable table)
        {
            table = null;
            return false;
        }
        
        /// <summary>
        /// Does nothing here. DataReaderWrapper overrides it to stop buffering, after which its
        /// Reset throws.
        /// </summary>
        internal virtual void DisableReset()
        {

        }

        internal void AddDisposable(IDisposable disposable)
        {
            toDispose.Add(disposable);
        }

        [DoNotUseOutsideAssembly]
        internal virtual Boolean CanDisposeDataValues { get { return false; } }

        /// <summary>
        /// The default reports no known upper bound on the number of rows.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal virtual UInt64 MaxRowsThatWillBeProduced { get { return UInt64.MaxValue; } }

        /// <summary>
        /// Resets the reader so that <see cref="MoveNext"/> starts from the front again.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Reset()
        {
            this.ResetCore();
        }

        /// <summary>
        /// A Value indicating whether or not this instance is closed.
        /// </summary>
        [ApiVersion("2.1.0")]
        public Boolean IsClosed { [ApiVersion("2.1.0")] get { return this.isClosed; } }

        /// <summary>
        /// Closes the data reader.
        /// </summary>
        [ApiVersion("2.1.0")]
        public void Close()
        {
            if (!this.IsClosed)
            {
                this.isClosed = true;
                ((IDisposable)this).Dispose();
            }
        }

        #region IDisposable Members
        [ApiVersion("2.1.0")]
        public void Dispose()
        {
            // The flag is set before anything is disposed, so a repeated or re-entrant call does
            // nothing.
            if (!disposed)
            {
                disposed = true;

                foreach (IDisposable disp in toDispose)
                {
                    disp.Dispose();
                }

                // Order: registered disposables, then subclass cleanup, then the tracker, then the
                // closed flag and finalizer suppression.
                this.Dispose(true);
                DisposeTracker.DisposeAndClear(ref this.disposeTracker);
                // Also marks the reader closed, so calling Close after Dispose does not dispose a
                // second time.
                this.isClosed = true;
                GC.SuppressFinalize(this);
            }
        }
        #endregion

        [ApiVersion("2.1.0")]
        protected virtual void Dispose(Boolean disposing)
        {
        }
        [ApiVersion("2.1.0")]
        ~DataRowReader()
        {
            // The finalizer is timed only when debug logging is on. It logs if it took 10 ms or
            // more, so a 12 ms finalization is logged and a 9 ms one is not.
            Boolean useStopwatch = Log.IsDebugEnabled;
            Stopwatch sw = useStopwatch ? new Stopwatch() : null;

            if (sw != null)
            {
                sw.Start();
            }

            // Only subclass cleanup runs here; the toDispose list and the dispose tracker are left
            // alone on this path.
            this.Dispose(false);
            CorePerformanceCounters.DocumentModelFramework.FinalizerCalledData();
            if (FinalizerLoggingEnabled)
            {
                Log.InfoFormat("Finalize {0}. {1}", GetType().Name, callstack);
            }
            else if (useStopwatch)
            {
                Log.DebugFormat("Finalize {0}.", GetType().Name);
            }

            if (sw != null)
            {
                sw.Stop();

                Int64 ms = sw.ElapsedMilliseconds;

                if (ms >= 10)
                {
                    Log.DebugFormat("Finalizing {0} took {1} ms.", GetType().Name, ms);
                }
            }
        }

        /// <summary>
        /// Each public factory creates a new PartialDataLoadReport that the caller cannot reach,
        /// and marks the origin as an unknown IDataReader.
        /// </summary>
        [ApiVersion("2.1.0")]
        public static DataRowReader CreateReader(System.Data.IDataReader reader)
        {
            return new IDataReaderWrapper(
                reader,
                new PartialDataLoadReport(),
                DataOrigin.UnknownIDataReader(reader));
        }

        [ApiVersion("2.1.0")]
        public static DataRowReader CreateReader(System.Data.IDataReader reader, ResultProperties resultProperties)
        {
            return new IDataReaderWrapper(
                reader,
                resultProperties,
                new PartialDataLoadReport(),
                DataOrigin.UnknownIDataReader(reader));
        }

        [ApiVersion("2.1.0")]
        public static DataRowReader CreateReader(System.Data.IDataReader reader, IList<DataColumnProperties> columnProperties)
        {
            return new IDataReaderWrapper(
                reader,
                columnProperties,
                new PartialDataLoadReport(),
                DataOrigin.UnknownIDataReader(reader));
        }

        [ApiVersion("2.1.0")]
        public static DataRowReader CreateReader(
            System.Data.IDataReader reader, IList<DataColumnProperties> columnProperties, ResultProperties resultProperties)
        {
            return new IDataReaderWrapper(
                reader,
                columnProperties,
                resultProperties,
                new PartialDataLoadReport(),
                DataOrigin.UnknownIDataReader(reader));
        }

        /// <summary>
        /// Internal overload that lets the caller share a load report and supply a real origin.
        /// </summary>
        internal static DataRowReader CreateReader(
            System.Data.IDataReader reader, IList<DataColumnProperties> columnProperties,
            ResultProperties resultProperties, PartialDataLoadReport loadReport, DataOrigin origin)
        {
            return new IDataReaderWrapper(reader, columnProperties, resultProperties, loadReport, origin);
        }

        /// <summary>
        /// Creates a new DataRowReader. For internal use only.
        /// </summary>
        /// <param name="loadReport">load report</param>
        [DoNotUseOutsideAssembly]
        internal static DataRowReader CreateReader(DataReader reader, PartialDataLoadReport loadReport)
        {
            // Wraps a legacy DataReader in the buffering wrapper, which supports Reset until
            // DisableReset is called.
            return new DataReaderWrapper(reader, loadReport);
        }

        /// <summary>
        /// Creates a Data Table with no rows from this DataRowReader.
        /// </summary>
        internal CxxTable CreateWithZeroRows(CxxSession session)
        {
            // Column types are collected in column order, so the builder creates one output column
            // for each reader column, in that order.
            List<CxxDataType> dataTypes = new List<CxxDataType>();

            foreach (DataRowReaderColumn column in this.Columns)
            {
                dataTypes.Add(column.DataType.CxxDataType);
            }

            using (CxxTableBuilder tableBuilder = new CxxTableBuilder(session))
            {
                foreach (CxxDataType dataType in dataTypes)
                {
                    CxxWriter writer = tableBuilder.GetRowValuesWriter(dataType);
                    // End of stream is set right away, so each column gets zero values while
                    // keeping its data type.
                    writer.SetEndOfStream();
                }

                CxxTableId dataTable = tableBuilder.BuildTable();

                // The table is created before the using block disposes the builder.
                return CxxTable.WithAllCurrentColumns(dataTable, session);
            }
        }

        #region IColumnSelectionInput Members

        /// <summary>
        /// The cast goes through object, so T must be DataRowReaderColumn or a type it derives from
        /// or implements; otherwise an InvalidCastException is thrown.
        /// </summary>
        bool IColumnSelectionInput.TryGetColumn<T>(DataColumnSignature dcs, out T column)
        {
            DataRowReaderColumn localColumn;
            if(Columns.TryGetColumn(dcs, out localColumn))
            {
                column = (T)(object)localColumn;
                return true;
            }
            column = default(T);
            return false;
        }

        /// <summary>
        /// Returns an empty list when the expression matches no columns. Each match is cast to T
        /// under the same rule as TryGetColumn.
        /// </summary>
        List<T> IColumnSelectionInput.FindAll<T>(string expression)
        {
            List<T> convertedColumns = new List<T>();
            ICollection<DataRowReaderColumn> columns = Columns.FindAll(expression);
            foreach (DataRowReaderColumn col in columns)
            {
                convertedColumns.Add((T)(object)col);
            }

            return convertedColumns;
        }

        /// <summary>
        /// Finds the column even when its type differs from the signature, and returns that
        /// column's data type and the formatter from its properties; both outputs are null when no
        /// column is found.
        /// </summary>
        bool IColumnSelectionInput.TryGetColumnDataTypeAllowingDifferentTypes(
            DataColumnSignature dataColumnSignature, out DataType columnDataType,
            out Formatters.IDataFormatter formatter)
        {
            DataRowReaderColumn col;
            if (Columns.TryGetColumnAllowingDifferentTypes(dataColumnSignature, out col))
            {
                columnDataType = col.DataType;
                formatter = col.Properties.Formatter;
                return true;
            }
            else
            {
                columnDataType = null;
                formatter = null;
                return false;
            }
        }
        #endregion
    }
}
