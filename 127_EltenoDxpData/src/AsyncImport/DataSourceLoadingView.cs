/*
 * Loads a data source into a session table for a BackgroundImportLoadingView. Loading runs on the
 * application thread or in the background, as the source and the import settings decide. The
 * automatic-start factory snapshots the data manager and calls Start at once. A manual-start view
 * waits for the caller to call Start once, from the application thread. Start hands CreateFullView
 * to StartLoading, and CreateFullView reads the snapshot, connects, transfers rows, counts them
 * and audit-logs each attempt, retrying after busy faults when a busy token allows it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Utilities;
using static Elteno.Dxp.Internal.Diagnostics.WebLogger;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.AsyncImport
{
    /// <summary>
    /// This class adds the concept of synchronous and asynchronous loading of data to the <see cref="BackgroundImportLoadingView"/> used by InformationLink.
    /// </summary>
    internal sealed class DataSourceLoadingView : BackgroundImportLoadingView
    {
        /// <summary>
        /// Per-thread flag that is false until CreateFullView sets it; because it is thread-static,
        /// a background load never makes it true for the application thread or for another loading
        /// thread.
        /// </summary>
        [ThreadStatic]
        private static bool isBackgroundLoading;
        /// <summary>
        /// Set by Start so that a view can start loading only once; a second call throws.
        /// </summary>
        private bool started;

        private DataSourceLoadingView(CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService, string displayName, ApplicationThreadSettings applicationThreadSettings)
            : base(trackerService, session, globalMethodRegistry, displayName, applicationThreadSettings, true)
        {
        }

        public static DataSourceLoadingView CreateWithAutomaticStart(DataSource dataSource, DataManager dataManager, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService, string displayName, ApplicationThreadSettings applicationThreadSettings)
        {
            // The snapshot is handed through Start to CreateFullView, which disposes it when
            // loading ends.
            Snapshot<DataManager> dataManagerSnapshot = Snapshot<DataManager>.Create(dataManager);

            DataSourceLoadingView result = new DataSourceLoadingView(session, globalMethodRegistry, trackerService, displayName, applicationThreadSettings);

            ProgressService progressService = dataManager.Context.GetService<ProgressService>();
            DataImportSettings importSettings = dataManager.Context.GetService<DataImportSettings>();
            // Any failure while starting disposes the half-built view before the exception reaches
            // the caller.
            try
            {
                // A null busy token means busy faults are not retried, and false means the source
                // is really connected rather than given an empty connection.
                result.Start(dataManagerSnapshot, dataSource, progressService, importSettings, null, false);
            }
            catch
            {
                result.Dispose();
                throw;
            }

            return result;
        }

        public static DataSourceLoadingView CreateWithManualStart(DataSource dataSource, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService, ApplicationThreadSettings applicationThreadSettings)
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            // Manual start takes its display name from the source's data overview node instead of
            // from the caller.
            string displayName = dataSource.GetDataOverviewDataSourceNode().DisplayName;

            return new DataSourceLoadingView(session, globalMethodRegistry, trackerService, displayName, applicationThreadSettings);
        }

        public void Start(Snapshot<DataManager> dataManagerSnapshot, DataSource configuredDataSource, ProgressService progressService, DataImportSettings importSettings, LoadableEntityBusyToken busyToken, bool loadEmptySourceData)
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            if (this.started)
            {
                throw new InvalidOperationException("Loading has already started");
            }
            this.started = true;

            // The source decides, given the import settings, whether it must load on the
            // application thread; this also reaches CreateFullView, where it sets
            // IsBackgroundLoading.
            bool loadOnCallingThread = configuredDataSource.LoadOnApplicationThread(importSettings);

            StartLoading(pendingViewRequestsManager => CreateFullView(configuredDataSource, dataManagerSnapshot, this.Session, pendingViewRequestsManager, TrackerService, loadOnCallingThread, busyToken, loadEmptySourceData),
                loadOnCallingThread,
                progressService);
        }

        /// <summary>
        /// True only while the current thread runs CreateFullView for a load off the application
        /// thread.
        /// </summary>
        public static bool IsBackgroundLoading { get { return isBackgroundLoading; } }

        private static void CreateFullView(DataSource dataSource, Snapshot<DataManager> dataManagerSnapshot, CxxSession session, PendingViewRequestsManager pendingViewRequestsManager, IPendingViewRequestsTrackerService trackerService, bool loadingOnApplicationThread, LoadableEntityBusyToken busyToken, bool loadEmptySourceData)
        {
            try
            {
                // Set inside the try so the finally clears it even if loading throws; for a load
                // on the application thread it is set to false.
                isBackgroundLoading = !loadingOnApplicationThread;

                using (DisposableCollection disposables = new DisposableCollection())
                {
                    // Leaving the using block disposes the snapshot and undoes the thread-count
                    // increment, whether loading succeeds, throws or is canceled.
                    disposables.Add(dataManagerSnapshot);
                    trackerService.IncLoadingViewThreadCount();
                    disposables.Add(trackerService.DecLoadingViewThreadCount);

                    dataManagerSnapshot.Read(dataManager =>
                    {
                        SnapshotSafeImportContext importContext = new SnapshotSafeImportContext(dataManager);
                        ServerLoggerManager serverLoggerManager = importContext.GetService<ServerLoggerManager>();

                        DataLoadSettings loadSettings = new DataLoadSettings(false, false, importContext, true, new HashSet<Guid>());

                        // Attempt number shown in the busy progress text; it grows by one for each
                        // InformationModelException met while walking a failure's exception chain,
                        // so the first busy wait normally shows 2.
                        int infoLoading = 1;
                        while (true)
                        {
                            try
                            {
                                // A new stopwatch for each attempt, so every attempt, failed or
                                // not, is logged with its own timing.
                                Stopwatch executionTime = new Stopwatch();
                                executionTime.Start();
                                // When loadEmptySourceData is set, an empty connection is created
                                // instead of connecting to the source.
                                using (DataSourceConnection connection = loadEmptySourceData ? DataSourceConnection.CreateEmptyDataConnection(dataSource, importContext) : dataSource.Connect(importContext, DataSourcePromptMode.None, false, loadSettings))
                                {
                                    int rowCount = -1;
                                    bool success = false;
                                    try
                                    {
                                        DataRowReader reader;
                                        if(busyToken != null)
                                        {
                                            // With a busy token, retrying is left to the
                                            // surrounding loop rather than to the connection.
                                            connection.SuppressRetry();
                                        }
                                        reader = connection.ExecuteQuery2();
                                        using (reader)
                                        {
                                            ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Data.Properties.Resources.Operations_Import_Name, () =>
                                                {
                                                    PartialDataLoadReport loadReport = connection.DataSource.LoadReport;
                                                    CxxTable cxxTable = CxxDataTransfer.CreateTable(reader, session, loadReport, reader.MoveNext, false, -1, ulong.MaxValue,
                                                                                                pendingViewRequestsManager);
                                                    // success is set before the row count is taken, so
                                                    // if counting throws, the attempt is logged as
                                                    // successful with rowCount still -1.
                                                    success = true;
                                                    executionTime.Stop();
                                                    rowCount = GetRowCount(cxxTable, session);
                                                    // The transferred table is removed from the
                                                    // session's tables once it has been counted.
                                                    session.ColumnManager.Tables.Remove(cxxTable.Id);
                                                });
                                        }
                                    }
                                    finally
                                    {
                                        // Runs for every attempt; on failure rowCount stays -1 and
                                        // the stopwatch is still running, so the time elapsed up
                                        // to the failure is logged.
                                        Log(serverLoggerManager, success, connection.DataSource, executionTime, rowCount);
                                    }
                                }
                                //Loading and processing went smoothly, break the while loop
                                break;
                            }
                            catch (Exception e)
                            {
                                // Without a busy token, or when the token doesn't allow trying
                                // again on busy, any failure ends loading.
                                if (busyToken == null || !busyToken.TryAgainOnBusy)
                                {
                                    throw;
                                }

                                Exception exception = ExceptionHelper.Unwrap(e);
                                // Walks the unwrapped exception and its inner exceptions until a
                                // DataSourceBusy or ServerBusy fault is found; reaching the end of
                                // the chain without one rethrows the original exception.
                                while (true)
                                {
                                    InformationModelException ipeException = exception as InformationModelException;
                                    if (ipeException != null)
                                    {
                                        infoLoading++;
                                        if (ipeException.FaultCode == InformationModelExceptionFaultCode.DataSourceBusy)
                                        {
                                            // Waits on the busy token inside a progress subtask
                                            // that shows the attempt number; the break leaves only
                                            // this inner loop, so the outer loop connects again.
                                            ProgressService.CurrentProgress.ExecuteSubtask(Localization.Format(Resources.InformationLinkDataSourceBusyParallelProgress, infoLoading), () => busyToken.Wait(LoadableEntityLimitationReason.InformationLinkDataSourceBusy));
                                            break;
                                        }
                                        if (ipeException.FaultCode == InformationModelExceptionFaultCode.ServerBusy)
                                        {
                                            ProgressService.CurrentProgress.ExecuteSubtask(Localization.Format(Resources.InformationServicesBusyParallelProgress, infoLoading), () => busyToken.Wait(LoadableEntityLimitationReason.InformationLinkServerBusy));
                                            break;
                                        }
                                    }
                                    if (exception.InnerException == null)
                                    {
                                        throw;
                                    }
                                    exception = exception.InnerException;
                                }
                                // A cancel during the wait ends loading without an error and
                                // without a table.
                                if (busyToken.IsCanceled)
                                {
                                    break;
                                }
                            }
                        }
                    });
                }
            }
            finally
            {
                // Cleared so that a thread reused later doesn't report a finished load as still
                // running.
                isBackgroundLoading = false;
            }
        }

        private static int GetRowCount(CxxTable table, CxxSession session)
        {
            // Builds a row-count query over the table id and runs it as a query with one row and
            // one column, casting the result to int.
            string rowCountQuery =
                SimplifiedQueryBuilder.Select.RowCount().
                                                 From(table.Id).
                                                 Query;

            return (int)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, new CxxSelectStatement(rowCountQuery), null);
        }

        internal static void Log(ServerLoggerManager serverLoggerManager, bool success, DataSource dataSource, Stopwatch executionTime, int rowCount)
        {
            string documentTitle = dataSource.DocumentTitle;
            // Audit data holds, in order, the document title, the data history text, the elapsed
            // milliseconds and the row count, with the numbers formatted in the invariant culture.
            string[] additionalData = new string[]
            {
                documentTitle,
                DataHistoryTextGenerator.GenerateHistoryText(dataSource.GenerateDataHistory(null).BuildDataHistoryTree()),
                executionTime.ElapsedMilliseconds.ToString(CultureInfo.InvariantCulture),
                rowCount.ToString(CultureInfo.InvariantCulture)
            };
            serverLoggerManager.AuditLog(ServerLoggerManager.AuditAction.DataSourceOpen, success, null, dataSource.GetSourceInfo(), additionalData);

            // A timing entry is written only when the timing log has info enabled.
            if (WebTimingLog.IsInfoEnabled)
            {
                TimingLogEventData eventData = new TimingLogEventData(TimingOperations.LoadLinkedData, log4net.Core.Level.Debug,
                                                                      executionTime.ElapsedMilliseconds, null, null, Elteno.Dxp.Internal.Diagnostics.WebLogger.OperationStatus.Success, documentTitle);
                WebTimingLog.LogToTimingLog(eventData);
            }
        }
    }
}
