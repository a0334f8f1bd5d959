/*
 * Reads the rows of a CxxViewResult through one row cursor built from one value cursor per view
 * column. The constructor builds that cursor and the list of output columns, and MoveNextCore and
 * ResetCore forward to the cursor. All the reader must release goes into one collection, which
 * Dispose(true) disposes: the optional extra disposable, the view when the reader owns it, and the
 * cursor. TryCreateCxxRepresentation lets a caller take the view's table directly instead of
 * reading row by row, but only when the whole table is requested.
 */
namespace Elteno.Dxp.Data.Persistence
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Data.Cursors;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using System.Linq;
    using Elteno.Dxp.Data.Import;
    using Elteno.Dxp.Data.Collections;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.AsyncImport;
    using Elteno.Dxp.Data.Computations;

    /// <summary>
    /// Data reader over a CxxViewResult.
    /// </summary>
    internal sealed class CxxViewReader : DataRowReader
    {
        /// <summary>
        /// Holds one entry per view column, in view order, and each entry holds the same
        /// DataValueCursor instance that was added to the row cursor builder.
        /// </summary>
        private readonly List<DataRowReaderColumn> outputColumns;
        /// <summary>
        /// Disposed as a whole in Dispose(true). It owns the row cursor and, for an owning reader,
        /// the view.
        /// </summary>
        private readonly DisposableCollection toDispose;
        private readonly DataRowCursor2 rowCursor;
        private readonly CxxViewResult view;
        private DisposeTracker disposeTracker;

        /// <summary>
        /// Initializes a new instance of the CxxViewReader class.
        /// </summary>
        /// <param name="toDispose">An IDisposable object that must be kept alive as long as the
        /// data from this data reader is used. This might be resources that the underlying engine
        /// needs for its executors if the engine works like that.</param>
        private CxxViewReader(CxxViewResult view, IDisposable toDispose, bool owning)
            : base(null, false)
        {
            this.view = view;
            this.toDispose = new DisposableCollection();
            if (toDispose != null)
            {
                this.toDispose.Add(toDispose);
            }

            if (owning)
            {
                this.toDispose.Add(this.view);
            }

            this.outputColumns = new List<DataRowReaderColumn>();
            // A view without columns gets an empty cursor on the view's table, so MoveNextCore and
            // ResetCore still have a cursor to call.
            if (this.view.Columns.Count == 0)
            {
                this.rowCursor = DataRowCursor2.CreateEmpty(new GlobalMethodRegistry(null, null), EmptyDataPropertyRegistry.Instance, view.Session, view.TableId);
            }
            else
            {
                GlobalMethodRegistry globalRegistry = new GlobalMethodRegistry(null, null);
                DataRowCursorBuilder cursorBuilder = new DataRowCursorBuilder(view.View, new ResultProperties(), EmptyDataPropertyRegistry.Instance, globalRegistry, view.Session);

                foreach (var column in this.view.Columns)
                {
                    // The same cursor instance is handed both to the builder and to the output
                    // column created below.
                    DataValueCursor cursor = DataValueCursor.Create(column);
                    cursorBuilder.Add(cursor);

                    // The column's properties are wrapped as DataColumnProperties to read the name
                    // and data type for the output column.
                    var dataColumnProperties = new DataColumnProperties(new WrappedPropertyContainer(column.Properties));
                    this.outputColumns.Add(new DataRowReaderColumn(dataColumnProperties.Name, dataColumnProperties.DataType, dataColumnProperties, cursor, column.ColumnOrigin));
                }

                this.rowCursor = cursorBuilder.Build();
            }

            // Added after both branches, so the collection holds the cursor whichever branch built
            // it.
            this.toDispose.Add(this.rowCursor);

            this.disposeTracker = DisposeTrackerLog<CxxViewReader>.CreateDisposeTracker();
        }

        /// <summary>
        /// Unlike CreateNonOwningReader, this factory has no empty shortcut, so the view is handed
        /// to a reader for disposal even when it has no columns.
        /// </summary>
        public static CxxViewReader CreateOwningReader(CxxViewResult view, IDisposable toDispose)
        {
            return new CxxViewReader(view, toDispose, true);
        }

        public static DataRowReader CreateNonOwningReader(CxxViewResult view, IDisposable toDispose)
        {
            if (view.Columns.Count == 0)
            {
                // Returns an EmptyDataRowReader that carries only the view's result properties.
                return new EmptyDataRowReader(view.ResultProperties);
            }
            return new CxxViewReader(view, toDispose, false);
        }

        internal override bool TryCreateCxxRepresentation(CxxSession session, long exclusiveStartRowIndex, ulong maxRowsThatWillBeRead, PendingViewRequestsManager pendingViewRequestsManager, out CxxTable table)
        {
            // Only a start index of -1 together with a limit of UInt64.MaxValue is accepted. Any
            // other pair, for example a start of 10, returns false with a null table.
            if (exclusiveStartRowIndex != -1 || maxRowsThatWillBeRead != UInt64.MaxValue)
            {
                table = null;
                return false;
            }

            // The table gets a cloned id of the view's table and the ids of all view columns, in
            // view order.
            table = new CxxTable(session.ColumnManager.CloneTable(view.TableId), view.Columns.Select(c => c.Id));
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                this.toDispose.Dispose();
                DisposeTracker.DisposeAndClear(ref this.disposeTracker);
            }
        }

        protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
        {
            return this.outputColumns;
        }

        protected override ResultProperties GetResultPropertiesCore()
        {
            return this.view.ResultProperties;
        }

        protected override bool MoveNextCore()
        {
            return this.rowCursor.MoveNext();
        }

        protected override void ResetCore()
        {
            this.rowCursor.Reset();
        }
    }
}
