/*
 * Hands out tasks for views of a table that is still loading, each task completing once at least
 * the requested number of rows has been read. Callers ask through Add, and the loader calls
 * RunPotentialViewRequests as rows arrive; a call with rowsRead equal to ulong.MaxValue marks the
 * end of the load. Each such call builds a view from a table snapshot only when a pending request,
 * the first zero-row state or the end of the load needs one, and then completes every request it
 * satisfies. One lock guards all state. Views handed out are clones owned by this manager and
 * released in Dispose, after which new and pending requests fail with ProgressCanceledException.
 */
namespace Elteno.Dxp.Data.AsyncImport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Exceptions;
    using Elteno.Dxp.Data.Persistence;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Internal.JetBrainsAnnotations;
    using Elteno.Dxp.Internal.Utilities;

    internal sealed class PendingViewRequestsManager : IDisposable
    {
        private readonly object lockObject = new object();
        /// <summary>
        /// Requests not yet satisfied. Each is also registered with trackerService, and the two are
        /// cleared together.
        /// </summary>
        private readonly List<ViewRequest> pendingRequests;
        /// <summary>
        /// Objects released only in Dispose: limited copies from Add, superseded
        /// finishedLargestTask instances and satisfied ViewRequests, whose views callers may still
        /// be using.
        /// </summary>
        private readonly List<IDisposable> toDispose;
        private readonly Elteno.Dxp.Data.Computations.GlobalMethodRegistry globalMethodRegistry;
        private readonly CxxSession session;
        private bool isDisposed;
        /// <summary>
        /// Set by DataLoadingExceptionOccured. From then on, any request that finishedLargestTask
        /// cannot serve fails with it at once.
        /// </summary>
        private Exception exception;
        private DataExecutionInfo finishedExecutionInfo = DataExecutionInfo.CreateEmpty();
        /// <summary>
        /// Completed view built at the highest rowsRead so far. Any Add asking for no more than its
        /// RowCount gets its task without waiting. After the final call its RowCount is
        /// ulong.MaxValue, so it serves every later request.
        /// </summary>
        private CompletedTask finishedLargestTask;
        /// <summary>
        /// View built on the first call with rowsRead of 0. Add(0) with LimitToRequestedRowCount is
        /// answered from it without the limiting continuation.
        /// </summary>
        private CompletedTask zeroRowsTask;
        private readonly IPendingViewRequestsTrackerService trackerService;
        private readonly ApplicationThreadSettings applicationThreadSettings;
        /// <summary>
        /// When true, column names from a DataRowReader are decoded with NameEncoderDecoder before
        /// views are built.
        /// </summary>
        private readonly bool mangleColumnNames;

        public PendingViewRequestsManager(
            Elteno.Dxp.Data.Computations.GlobalMethodRegistry globalMethodRegistry,
            CxxSession session,
            IPendingViewRequestsTrackerService trackerService,
            ApplicationThreadSettings applicationThreadSettings,
            bool mangleColumnNames)
        {
            this.globalMethodRegistry = globalMethodRegistry;
            this.session = session;
            this.pendingRequests = new List<ViewRequest>();
            this.toDispose = new List<IDisposable>();
            this.trackerService = trackerService;
            this.applicationThreadSettings = applicationThreadSettings;
            this.mangleColumnNames = mangleColumnNames;
        }

        public DataExecutionInfo FinishedExecutionInfo
        {
            get
            {
                lock (this.lockObject)
                {
                    return this.finishedExecutionInfo;
                }
            }
        }

        /// <summary>
        /// Returns a task for a view with at least minimumRows rows; with LimitToRequestedRowCount,
        /// larger views are trimmed to that count. For example, after a call with rowsRead 200,
        /// Add(150) gets the 200-row view at once, or a 150-row copy with the flag, while Add(500)
        /// waits as a pending request.
        /// </summary>
        public Task<CxxViewResult> Add(ulong minimumRows, LoadingViewRequestOptions options)
        {
            Task<CxxViewResult> viewTask;
            lock (this.lockObject)
            {
                if (minimumRows == 0 && options.HasFlag(LoadingViewRequestOptions.LimitToRequestedRowCount) && this.zeroRowsTask != null)
                {
                    return this.zeroRowsTask.ViewTask;
                }

                // The view served here may hold more rows than asked for. Only the limiting
                // continuation below trims it.
                if (this.finishedLargestTask != null && minimumRows <= this.finishedLargestTask.RowCount)
                {
                    viewTask = this.finishedLargestTask.ViewTask;
                }
                else
                {
                    var created = new ViewRequest(minimumRows);
                    // A recorded load failure or a disposed manager fails the new request at once
                    // rather than leaving it pending. Such a request is never added to the tracker
                    // or to the pending list.
                    if (this.exception != null)
                    {
                        created.SetExceptionIfNotAlreadyDone(this.exception);
                    }
                    else
                    {
                        if (this.isDisposed)
                        {
                            created.SetExceptionIfNotAlreadyDone(new ProgressCanceledException());
                        }
                        else
                        {
                            this.trackerService.AddPendingTask(created);
                            this.pendingRequests.Add(created);
                        }
                    }

                    viewTask = created.ViewTask;
                }
            }

            // With LimitToRequestedRowCount the caller gets a continuation that may trim the view;
            // otherwise it gets the shared view task itself.
            return options.HasFlag(LoadingViewRequestOptions.LimitToRequestedRowCount) ? TaskExtensionMethods.ContinueWithProgress(viewTask, coreResult =>
            {
                var view = coreResult.Result;
                // A view no larger than requested is returned unchanged, so a copy is made only
                // when a larger finished view was used.
                if ((ulong)view.RowCount <= minimumRows)
                {
                    return view;
                }

                // The limited copy is built as a tracked data task, reusing the source view's
                // columns and result properties.
                var createLimitedCopyResult = this.trackerService.TrackDataTask("Limit to requested row count", minimumRows, () => new CxxViewResult(view.View.CreateLimitedCopy((uint)minimumRows, this.globalMethodRegistry, this.session, new List<CxxDataColumn>(view.Columns)), view.ResultProperties, this.session, this.globalMethodRegistry, false, null, null));
                // The copy belongs to the manager. If Dispose has already run, nothing would
                // release it later, so it is disposed here and the caller sees a cancellation;
                // otherwise it joins toDispose.
                lock (this.lockObject)
                {
                    if (this.isDisposed)
                    {
                        createLimitedCopyResult.Dispose();
                        throw new ProgressCanceledException();
                    }
                    else
                    {
                        this.toDispose.Add(createLimitedCopyResult);
                    }
                }

                return createLimitedCopyResult;
            }, ProgressService.CurrentProgress, this.applicationThreadSettings) : viewTask;
        }

        /// <summary>
        /// Each public overload only converts its column description into PartialViewProperties;
        /// the private overload does the work.
        /// </summary>
        public void RunPotentialViewRequests(ulong rowsRead, [InstantHandle] Func<CxxTable> tableCreator, DataRowReader reader, PartialDataLoadReport loadReport)
        {
            RunPotentialViewRequests(rowsRead, tableCreator, PartialViewProperties.Create(reader, this.mangleColumnNames), loadReport);
        }

        public void RunPotentialViewRequests(ulong rowsRead, [InstantHandle] Func<CxxTable> tableCreator, CxxViewResult view, PartialDataLoadReport loadReport = null)
        {
            RunPotentialViewRequests(rowsRead, tableCreator, PartialViewProperties.Create(view), loadReport);
        }

        public void RunPotentialViewRequests(ulong rowsRead, [InstantHandle] Func<CxxTable> tableCreator, ImmutableList<ImmutableDataColumnProperties> columnProperties, ImmutableList<ColumnOrigin> columnOrigins, ResultProperties resultProperties)
        {
            RunPotentialViewRequests(rowsRead, tableCreator, PartialViewProperties.Create(columnProperties, columnOrigins, resultProperties), (PartialDataLoadReport)null);
        }

        /// <summary>
        /// tableCreator is called at most once, outside the lock, and only when a view is needed.
        /// The table it returns is removed from the session's column manager afterwards, even if
        /// building the view fails.
        /// </summary>
        private void RunPotentialViewRequests(ulong rowsRead, [InstantHandle] Func<CxxTable> tableCreator, PartialViewProperties properties, PartialDataLoadReport loadReport)
        {
            bool createTable;
            lock (this.lockObject)
            {
                // ulong.MaxValue means the load is complete. Only then is the final execution info
                // recorded, and only if a report is given.
                if (loadReport != null && rowsRead == ulong.MaxValue)
                {
                    this.finishedExecutionInfo = DataExecutionInfo.Create(loadReport);
                }

                // A view is built for the final call, for the first zero-row call, or when some
                // pending request asks for no more than rowsRead rows. For example, with pending
                // minimums 100 and 500, rowsRead 200 builds a view, while rowsRead 50 builds
                // nothing and tableCreator is never called.
                createTable = rowsRead == ulong.MaxValue || ((rowsRead == 0 && this.zeroRowsTask == null) || this.pendingRequests.Any(p => rowsRead >= p.MinimumRowsRequested));
            }

            if (createTable)
            {
                // Runs outside the lock, so Add and the other methods are not blocked while the
                // table is produced.
                var createdTable = tableCreator();

                try
                {
                    this.trackerService.TrackDataTask("Creating CxxViewResult", rowsRead, () =>
                    {
                        var id = Guid.NewGuid().ToString();
                        var columnNames = new List<string>();
                        var columnIds = new List<CxxColumnId>();
                        ulong i = 0;
                        var cxxDataColumnProperties = new List<ImmutableDataColumnProperties>();
                        var columnOrigins = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());

                        // Columns are matched to table column ids by position: the i-th described
                        // column takes createdTable[i], so properties.Columns must follow the
                        // table's column order.
                        foreach (var column in properties.Columns)
                        {
                            columnNames.Add(column.Name);
                            var columnId = createdTable[i];
                            cxxDataColumnProperties.Add(column.Properties);
                            columnIds.Add(columnId);
                            columnOrigins.Add(column.ColumnOrigin);

                            i++;
                        }

                        var createView = new CxxCreateViewResult(id,
                            createdTable.Id,
                            new ImmutableList<string>(columnNames),
                            new ImmutableList<CxxColumnId>(columnIds),
                            new ImmutableList<ImmutableDataColumnProperties>(cxxDataColumnProperties),
                            columnOrigins.Build(),
                            CxxQueryExecutionInfoCodes.None,
                            CxxQueryExecutionErrorCodes.None);
                        // This view is only a source: completed tasks and satisfied requests each
                        // hold their own clone of its underlying view.
                        var created = new CxxViewResult(createView, properties.ResultProperties, this.session, this.globalMethodRegistry, false, null, null);

                        // The disposed flag is checked again because Dispose may have run while
                        // the view was being built. A disposed manager stores and completes
                        // nothing.
                        lock (this.lockObject)
                        {
                            if (!this.isDisposed)
                            {
                                if (rowsRead == 0 && this.zeroRowsTask == null)
                                {
                                    this.zeroRowsTask = new CompletedTask(created, rowsRead);
                                }

                                // Only a larger row count replaces finishedLargestTask. The old
                                // one goes to toDispose rather than being disposed now, because
                                // callers may still hold the view from its task.
                                if (this.finishedLargestTask == null)
                                {
                                    this.finishedLargestTask = new CompletedTask(created, rowsRead);
                                }
                                else if (this.finishedLargestTask.RowCount < rowsRead)
                                {
                                    this.toDispose.Add(this.finishedLargestTask);
                                    this.finishedLargestTask = new CompletedTask(created, rowsRead);
                                }

                                var finished = new List<ViewRequest>();
                                // Every pending request with a minimum at or below rowsRead is
                                // satisfied by this one view. With rowsRead equal to
                                // ulong.MaxValue, that is all of them.
                                var finishedPendingRequests = this.pendingRequests.Where(pr => rowsRead >= pr.MinimumRowsRequested).ToList();
                                finished.AddRange(finishedPendingRequests);
                                this.pendingRequests.RemoveAll(r => finishedPendingRequests.Contains(r));
                                foreach (var finishedRequest in finished)
                                {
                                    // Each request stores its own clone, which is released when
                                    // the request is disposed through toDispose.
                                    finishedRequest.SetResult(created);
                                }

                                this.trackerService.RemoveTasks(finished);
                                this.toDispose.AddRange(finished);
                            }
                        }

                        return created;
                    });
                }
                finally
                {
                    this.session.ColumnManager.Tables.Remove(createdTable.Id);
                }
            }
        }

        /// <summary>
        /// Fails every pending request with the load exception and keeps it, so later requests fail
        /// too. Requests already satisfied, or served from finishedLargestTask, are unaffected.
        /// </summary>
        public void DataLoadingExceptionOccured(ImportException exception)
        {
            lock (this.lockObject)
            {
                this.exception = exception;
                foreach (var request in this.pendingRequests)
                {
                    request.SetExceptionIfNotAlreadyDone(exception);
                }

                this.trackerService.RemoveTasks(this.pendingRequests);
                this.pendingRequests.Clear();
            }
        }

        /// <summary>
        /// Runs once. It releases every owned view, cancels pending requests with
        /// ProgressCanceledException and drops the cached completed tasks. Afterwards Add fails new
        /// requests and RunPotentialViewRequests stores nothing.
        /// </summary>
        public void Dispose()
        {
            lock (this.lockObject)
            {
                if (!this.isDisposed)
                {
                    this.isDisposed = true;

                    foreach (var h in this.toDispose)
                    {
                        h.Dispose();
                    }

                    this.toDispose.Clear();
                    foreach (var request in this.pendingRequests)
                    {
                        request.SetExceptionIfNotAlreadyDone(new ProgressCanceledException());
                    }

                    this.trackerService.RemoveTasks(this.pendingRequests);
                    this.pendingRequests.Clear();
                    this.finishedLargestTask?.Dispose();
                    this.finishedLargestTask = null;
                    this.zeroRowsTask?.Dispose();
                    this.zeroRowsTask = null;
                }
            }
        }

        /// <summary>
        /// One waiting request. Its task is completed exactly once, by a result, a load failure or
        /// cancellation of the progress that was current when it was created, whichever comes
        /// first.
        /// </summary>
        internal sealed class ViewRequest : IDisposable
        {
            private readonly object lockObject = new object();
            private readonly TaskCompletionSource<CxxViewResult> viewTaskSource;
            private CxxViewResult viewResult;
            private bool isDone;
            private IDisposable cancelCallbackTicket;

            public ViewRequest(ulong minimumRowsRequested)
            {
                this.viewTaskSource = new TaskCompletionSource<CxxViewResult>();
                this.MinimumRowsRequested = minimumRowsRequested;

                lock (this.lockObject)
                {
                    // The callback is registered under the lock, so a callback fired on another
                    // thread waits until the ticket is stored and can then release it.
                    this.cancelCallbackTicket = ProgressService.CurrentProgress.RegisterCancelCallback(() => this.SetExceptionIfNotAlreadyDone(new ProgressCanceledException()));
                }
            }

            public ulong MinimumRowsRequested { get; }

            public Task<CxxViewResult> ViewTask => this.viewTaskSource.Task;

            /// <summary>
            /// The isDone flag lets only the first transition take effect, which keeps the
            /// TaskCompletionSource from being completed twice. The cancel registration is released
            /// on every call, whether or not the action ran.
            /// </summary>
            private void TransitionStateIfPossible(Action action)
            {
                lock (this.lockObject)
                {
                    if (!this.isDone)
                    {
                        action();
                        this.isDone = true;
                    }

                    this.cancelCallbackTicket?.Dispose();
                    this.cancelCallbackTicket = null;
                }
            }

            public void SetResult(CxxViewResult result)
            {
                this.TransitionStateIfPossible(() =>
                {
                    // Clones the view so that the request owns what its task hands out and can
                    // release it in Dispose.
                    this.viewResult = result.CloneUnderlyingView();
                    this.viewTaskSource.SetResult(this.viewResult);
                });
            }

            public void SetExceptionIfNotAlreadyDone(Exception exception)
            {
                this.TransitionStateIfPossible(() => this.viewTaskSource.SetException(exception));
            }

            /// <summary>
            /// Releases the view delivered through ViewTask, so callers must be done with it before
            /// the manager disposes this request.
            /// </summary>
            public void Dispose()
            {
                lock (this.lockObject)
                {
                    this.viewResult?.Dispose();
                    this.viewResult = null;
                    this.cancelCallbackTicket?.Dispose();
                    this.cancelCallbackTicket = null;
                }
            }
        }

        /// <summary>
        /// A task that is already completed and holds its own clone of a view, together with the
        /// row count the view was built for.
        /// </summary>
        private sealed class CompletedTask : IDisposable
        {
            private readonly TaskCompletionSource<CxxViewResult> viewTaskSource;
            private CxxViewResult viewResult;

            public CompletedTask(CxxViewResult viewResult, ulong rowCount)
            {
                this.viewResult = viewResult.CloneUnderlyingView();
                this.viewTaskSource = new TaskCompletionSource<CxxViewResult>();
                this.viewTaskSource.SetResult(this.viewResult);
                this.RowCount = rowCount;
            }

            public ulong RowCount { get; }

            public Task<CxxViewResult> ViewTask => this.viewTaskSource.Task;

            public void Dispose()
            {
                if (this.viewResult != null)
                {
                    this.viewResult.Dispose();
                    this.viewResult = null;
                }
            }
        }

        /// <summary>
        /// Column names, properties and origins plus result properties, in the shape
        /// RunPotentialViewRequests needs, built from any of three sources.
        /// </summary>
        private class PartialViewProperties
        {
            private readonly List<Column> columns;

            public PartialViewProperties(IEnumerable<Column> columns, ResultProperties resultProperties)
            {
                this.columns = new List<Column>(columns);
                this.ResultProperties = resultProperties;
            }

            public static PartialViewProperties Create(DataRowReader dataRowReader, bool mangleColumnNames)
            {
                var columnInfos = new List<Column>();
                // The decoded name replaces both the column name and its Name property, so a
                // view's names and properties agree.
                if (mangleColumnNames)
                {
                    foreach (var col in dataRowReader.Columns)
                    {
                        string name = NameEncoderDecoder.Decode(col.Name);

                        var properties = new WrappedPropertyContainer(col.Properties);
                        properties.SetProperty("Name", name);
                        columnInfos.Add(new Column(name, new ImmutableDataColumnProperties(properties), col.ColumnOrigin));
                    }
                }
                else
                {
                    foreach (var col in dataRowReader.Columns)
                    {
                        columnInfos.Add(new Column(col.Name, new ImmutableDataColumnProperties(col.Properties), col.ColumnOrigin));
                    }
                }

                return new PartialViewProperties(columnInfos, dataRowReader.ResultProperties);
            }

            public static PartialViewProperties Create(CxxViewResult view)
            {
                var columnInfos = new List<Column>();
                foreach (var col in view.Columns)
                {
                    columnInfos.Add(new Column(col.Properties.Name, col.Properties, col.ColumnOrigin));
                }

                return new PartialViewProperties(columnInfos, view.ResultProperties);
            }

            public static PartialViewProperties Create(
                ImmutableList<ImmutableDataColumnProperties> columnProperties,
                ImmutableList<ColumnOrigin> columnOrigins,
                ResultProperties resultProperties)
            {
                var columnInfos = new List<Column>();
                // columnOrigins is read at the same index, so it needs at least as many entries as
                // columnProperties.
                for (var i = 0; i < columnProperties.Count; i++)
                {
                    var props = columnProperties[i];
                    columnInfos.Add(new Column(props.Name, props, columnOrigins[i]));
                }

                return new PartialViewProperties(columnInfos, resultProperties);
            }

            public IEnumerable<Column> Columns => this.columns;

            public ResultProperties ResultProperties { get; }

            internal class Column
            {
                public Column(string name, ImmutableDataColumnProperties properties, ColumnOrigin columnOrigin)
                {
                    this.Name = name;
                    this.Properties = properties;
                    this.ColumnOrigin = columnOrigin;
                }

                public string Name { get; }
                public ImmutableDataColumnProperties Properties { get; }
                public ColumnOrigin ColumnOrigin { get; }
            }
        }
    }
}
