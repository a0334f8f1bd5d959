/*
 * Wraps a created view result and its session, serving the view's columns by index or name and its
 * row count, and removing the view's table from the session's column manager once the last
 * reference is released. The reference count starts at one in the constructor; Clone and
 * IncreaseReferenceCount add a reference, and each Dispose call takes one away, so only the call
 * that brings the count to zero does the removal. The nested reader builds a row cursor over the
 * leading columns and, when disposed, releases one reference to this handle together with any
 * extra disposable it was given. Column-name lookup and row count are both computed lazily on
 * first use.
 */
namespace Elteno.Dxp.Data.Hub
{
    using Elteno.Dxp.Internal.Diagnostics;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using log4net;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Collections;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Data.Cursors;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Properties;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    [Immutable]
    internal class ViewHandle : IDisposable, IDisposableRuntimePropertyValue, IHoldsReferenceCountedObject
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ViewHandle));

        /// <summary>
        /// Built on the first lookup by name; if two columns share a name, the later index wins
        /// because the dictionary assignment overwrites the earlier entry.
        /// </summary>
        private readonly Lazy<Dictionary<string, int>> columnNameToIndex;
        private readonly IList<CxxDataColumn> columns;
        private readonly ViewHandleError error;
        /// <summary>
        /// Zero when the view has no columns; otherwise the number of row values held by column 0.
        /// </summary>
        private readonly Lazy<int> rowCount;
        private readonly CxxSession session;

        /// <summary>
        /// Starts at 1 for the creator and is changed only through Interlocked, so concurrent Clone
        /// and Dispose calls cannot lose an update.
        /// </summary>
        private int referenceCount;
        private CxxCreateViewResult viewResult;
        private DisposeTracker disposeTracker;

        public ViewHandle(CxxCreateViewResult viewResult, CxxSession session, GlobalMethodRegistry globalMethodRegistry,
            IEnumerable<string> warnings = null)
            : this(viewResult, session, globalMethodRegistry, (ViewHandleError)null, warnings)
        {
        }

        /// <summary>
        /// A null adapter error maps to a null ViewHandleError rather than to a wrapper around
        /// null, so Error stays null when the view succeeded.
        /// </summary>
        public ViewHandle(CxxCreateViewResult viewResult, CxxSession session, GlobalMethodRegistry globalMethodRegistry,
            DataAdapterError error)
            : this(viewResult, session, globalMethodRegistry, error == null ? null : new DataAdapterViewHandleError(error), null)
        {
        }

        /// <summary>
        /// Filled by copying the caller's sequence, so later changes to that sequence do not show
        /// up in Warnings.
        /// </summary>
        private readonly List<string> warnings = new List<string>();

        public ViewHandle(CxxCreateViewResult viewResult, CxxSession session, GlobalMethodRegistry globalMethodRegistry,
            ViewHandleError error, IEnumerable<string> warnings = null)
        {
            this.viewResult = viewResult;
            this.error = error;
            if (warnings != null)
            {
                this.warnings.AddRange(warnings);
            }

            if (TraceLogger.IsTraceEnabled(log))
            {
                TraceLogger.Trace(log, Localization.FormatInvariant("Adding ViewHandle for {0} with id {1}", viewResult.ViewName,
                                                                    viewResult.ViewId.LowLevelRepresentation));
            }

            this.session = session;
            referenceCount = 1;
            columns = this.viewResult.CreateColumns(session, globalMethodRegistry);
            // PublicationOnly lets several threads compute the value at once; the first result
            // stored is the one every caller then sees.
            rowCount = new Lazy<int>(() => ColumnCount > 0 ? GetColumn(0).RowValues.Count : 0, LazyThreadSafetyMode.PublicationOnly);
            columnNameToIndex = new Lazy<Dictionary<string, int>>(() =>
                {
                    Dictionary<string, int> names = new Dictionary<string, int>();
                    int n = 0;
                    foreach (CxxDataColumn col in columns)
                    {
                        names[col.Properties.Name] = n++;
                    }
                    return names;
                }, LazyThreadSafetyMode.PublicationOnly);
            disposeTracker = DisposeTrackerLog<ViewHandle>.CreateDisposeTracker();
        }

        public ViewHandleError Error { get { return error; } }

        public IEnumerable<string> Warnings { get { return warnings; } }

        public int ColumnCount
        {
            // Read from the view result's column names, not from the created columns list.
            get { return viewResult.ColumnNames.Count; }
        }

        public string Name
        {
            get { return viewResult.ViewName; }
        }

        public CxxCreateViewResult ViewResult
        {
            get { return viewResult; }
        }

        public CxxDataColumn this[string name] { get { return GetColumn(name); } }

        public CxxDataColumn this[int index] { get { return GetColumn(index); } }

        public CxxDataColumn GetColumn(int index)
        {
            return columns[index];
        }

        /// <summary>
        /// Returns null instead of throwing for an unknown name; TryGetColumn relies on this to
        /// report a miss.
        /// </summary>
        public CxxDataColumn GetColumn(string name)
        {
            int index;
            if (columnNameToIndex.Value.TryGetValue(name, out index))
            {
                return GetColumn(index);
            }
            return null;
        }

        public int GetRowCount()
        {
            return rowCount.Value;
        }

        public void IncreaseReferenceCount()
        {
            int newCount = Interlocked.Increment(ref referenceCount);
            if (TraceLogger.IsTraceEnabled(log))
            {
                TraceLogger.Trace(log, Localization.FormatInvariant("Cloning ViewHandle for {0} with id {1} (ref count now {2})",
                    viewResult.ViewName, viewResult.ViewId.LowLevelRepresentation, newCount));
            }
        }

        /// <summary>
        /// The reader does not add a reference, yet its Dispose disposes this handle once, so
        /// creating a reader hands one of the caller's references over to it.
        /// </summary>
        public DataRowReader CreateReader(IDisposable toDispose, int columnCount = int.MaxValue)
        {
            return new ViewHandleDataRowReader(this, toDispose, columnCount);
        }

        public void GetViewEvaluationErrors(ICollection<ViewHandleError> errors)
        {
            // Adds at most one error and leaves the collection unchanged when the view evaluated
            // without one.
            if (error != null)
            {
                errors.Add(error);
            }
        }

        public bool TryGetColumn(string name, out CxxDataColumn column)
        {
            column = GetColumn(name);
            return column != null;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The traced count is the value after this call's decrement, not a fresh read.
            int newCount = Interlocked.Decrement(ref referenceCount);
            if (TraceLogger.IsTraceEnabled(log))
            {
                TraceLogger.Trace(log, Localization.FormatInvariant("Disposing ViewHandle for {0} with id {1} (ref count now {2})",
                    viewResult.ViewName, viewResult.ViewId.LowLevelRepresentation, newCount));
            }

            // While any other holder remains, the view and its tracker are kept alive.
            if (newCount != 0)
            {
                return;
            }
            if (viewResult != null)
            {
                // The view's table is removed from the session by its id, and the field is then
                // cleared so the removal happens only once.
                CxxColumnManager manager = new CxxColumnManager(session);
                manager.Tables.Remove(viewResult.ViewId);
                viewResult = null;
            }
            DisposeTracker.DisposeAndClear(ref disposeTracker);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        public object Clone()
        {
            // Hands back the same instance rather than a copy; the caller gains a reference and
            // must dispose it once.
            IncreaseReferenceCount();
            return this;
        }

        private class ViewHandleDataRowReader : DataRowReader
        {
            private readonly IDisposable toDispose;
            private readonly List<DataRowReaderColumn> outputColumns;
            private DisposeTracker disposeTracker;
            private DataRowCursor2 rowCursor;
            private ViewHandle view;

            /// <summary>
            /// columnCount caps how many leading columns are exposed; the default int.MaxValue
            /// means every column.
            /// </summary>
            public ViewHandleDataRowReader(ViewHandle viewHandle, IDisposable toDispose, int columnCount = int.MaxValue)
                : base((PartialDataLoadReport)null, false)
            {
                view = viewHandle;
                this.toDispose = toDispose;
                DataRowCursorBuilder builder = new DataRowCursorBuilder(viewHandle.ViewResult, new ResultProperties(),
                    EmptyDataPropertyRegistry.Instance, new GlobalMethodRegistry(null, null), viewHandle.session);
                outputColumns = new List<DataRowReaderColumn>();
                // For example, with columnCount 3 and a view of 5 columns, only columns 0, 1 and 2
                // get value cursors and output columns.
                for (int i = 0; i < Math.Min(columnCount, view.ColumnCount); i++)
                {
                    CxxDataColumn cxxColumn = view[i];
                    DataValueCursor dataValueCursor = DataValueCursor.Create(cxxColumn);
                    builder.Add(dataValueCursor);
                    DataColumnProperties columnProperties =
                        new DataColumnProperties(new WrappedPropertyContainer(cxxColumn.Properties));
                    outputColumns.Add(new DataRowReaderColumn(columnProperties.Name, columnProperties.DataType,
                                                              columnProperties, dataValueCursor, cxxColumn.ColumnOrigin));
                }
                // Built only after every column's value cursor has been added to the builder.
                rowCursor = builder.Build();
                disposeTracker = DisposeTrackerLog<ViewHandleDataRowReader>.CreateDisposeTracker();
            }

            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                // Disposes the extra disposable first, then releases this reader's reference to
                // the view and its row cursor; clearing view keeps a repeated Dispose from
                // releasing the handle a second time.
                base.Dispose(disposing);
                if (disposing)
                {
                    if (toDispose != null)
                    {
                        toDispose.Dispose();
                    }
                    if (view != null)
                    {
                        view.Dispose();
                        view = null;
                        rowCursor.Dispose();
                        rowCursor = null;
                    }

                    DisposeTracker.DisposeAndClear(ref disposeTracker);
                }
            }

            /// <inheritdoc />
            protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
            {
                return outputColumns;
            }

            /// <inheritdoc />
            protected override ResultProperties GetResultPropertiesCore()
            {
                // A new, empty ResultProperties is returned on each call.
                return new ResultProperties();
            }

            /// <inheritdoc />
            protected override bool MoveNextCore()
            {
                // Moving or resetting the reader is delegated to the row cursor built in the
                // constructor.
                return rowCursor.MoveNext();
            }

            /// <inheritdoc />
            protected override void ResetCore()
            {
                rowCursor.Reset();
            }
        }
    }
}
