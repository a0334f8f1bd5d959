/*
 * Copies an already-built Cxx view into a new table on a background loading view. Two factories
 * clone a view and start loading at once, and the third creates an idle view that `Start` later
 * feeds with a view. Every path hands `StartLoading` a delegate that calls `CreateFullView` with
 * the clone. `CreateFullView` first answers zero-row requests with an empty copy, then answers
 * full requests by cloning the whole table, and disposes the clone afterwards. All entry points
 * must run on an application thread.
 */
using System;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.AsyncImport
{
    internal sealed class ExistingViewLoadingView : BackgroundImportLoadingView
    {
        /// <summary>
        /// Add-rows origin column copied from the producer, or null; null makes
        /// `TryGetAddRowsOriginColumn` report false.
        /// </summary>
        private readonly string originColumn;

        /// <summary>
        /// Set only by `Start`, so a second `Start` call throws; the automatic-start factories
        /// leave it false.
        /// </summary>
        private bool started;

        private ExistingViewLoadingView(
            IPendingViewRequestsTrackerService pendingViewRequestsTrackerService,
            CxxSession session,
            GlobalMethodRegistry globalMethodRegistry,
            ApplicationThreadSettings threadSettings,
            string tableName,
            string originColumn)
            : base(
                pendingViewRequestsTrackerService,
                session,
                globalMethodRegistry,
                tableName,
                threadSettings,
                false)
        {
            this.originColumn = originColumn;
            this.started = false;
        }

        public static ExistingViewLoadingView CreateFromProducerWithAutomaticStart(DataColumnProducer producer)
        {
            // Thread settings are read from the current application thread just below, so a call
            // from any other thread throws here first.
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            ApplicationThreadSettings threadSettings = ApplicationThread.ApplicationThreadOfCurrentThread
                .ApplicationThreadSettings;
            IPendingViewRequestsTrackerService service =
                producer.Context.GetService<IPendingViewRequestsTrackerService>();
            CxxSession session = producer.Context.GetService<CxxSession>();
            GlobalMethodRegistry globalMethodRegistry = producer.Context.GetService<GlobalMethodRegistry>();

            DataTable dataTable = producer.Context.GetAncestor<DataTable>();
            string tableName = dataTable.Name;

            // External tables get no view, and `CreateFullView` returns at once on null, so such a
            // view loads no data.
            CxxViewResult view = dataTable.IsExternal ? null : producer.GetViewResult().CloneUnderlyingView();

            string originColumn;
            var loadingView = new ExistingViewLoadingView(
                service,
                session,
                globalMethodRegistry,
                threadSettings,
                tableName,
                producer.TryGetAddRowsOriginColumn(out originColumn) ? originColumn : null);
            // The lambda captures the clone made above; `CreateFullView` owns it and disposes it
            // when done.
            loadingView.StartLoading(
                pendingViewRequestsManager => CreateFullView(view, session, globalMethodRegistry, pendingViewRequestsManager));
            return loadingView;
        }

        public static ExistingViewLoadingView CreateFromViewWithAutomaticStart(
            CxxViewResult view,
            CxxSession session,
            GlobalMethodRegistry globalMethodRegistry,
            IPendingViewRequestsTrackerService pendingViewRequestsTrackerService)
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            ApplicationThreadSettings threadSettings = ApplicationThread.ApplicationThreadOfCurrentThread
                .ApplicationThreadSettings;
            // The new table takes the name of the view being copied.
            string tableName = view.View.ViewName;

            var loadingView = new ExistingViewLoadingView(
                pendingViewRequestsTrackerService,
                session,
                globalMethodRegistry,
                threadSettings,
                tableName,
                null);
            // The caller keeps the view it passed in; only this clone goes to `CreateFullView`,
            // which disposes it.
            CxxViewResult clonedView = view.CloneUnderlyingView();

            loadingView.StartLoading(
                pendingViewRequestsManager => CreateFullView(clonedView, session, globalMethodRegistry, pendingViewRequestsManager));
            return loadingView;
        }

        public static ExistingViewLoadingView CreateFromViewWithManualStart(
            CxxSession session,
            GlobalMethodRegistry globalMethodRegistry,
            IPendingViewRequestsTrackerService pendingViewRequestsTrackerService)
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            ApplicationThreadSettings threadSettings = ApplicationThread.ApplicationThreadOfCurrentThread
                .ApplicationThreadSettings;
            // No view exists yet to supply a name, so a new GUID makes this name unique per
            // instance.
            var tableName = "ShouldNotBeSeen" + Guid.NewGuid();

            return new ExistingViewLoadingView(
                pendingViewRequestsTrackerService,
                session,
                globalMethodRegistry,
                threadSettings,
                tableName,
                null);
        }

        /// <summary>
        /// Starts loading for a view made by `CreateFromViewWithManualStart`, using the session and
        /// registry given at construction.
        /// </summary>
        public void Start(CxxViewResult view)
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            if (started)
            {
                throw new InvalidOperationException("Loading has already started");
            }

            started = true;
            // The flag is set before cloning, so a clone that fails still blocks a second `Start`.
            CxxViewResult clonedView = view.CloneUnderlyingView();
            StartLoading(pendingViewRequestsManager => CreateFullView(clonedView, Session, GlobalMethodRegistry, pendingViewRequestsManager));
        }

        private static void CreateFullView(
            CxxViewResult fullView,
            CxxSession session,
            GlobalMethodRegistry globalMethodRegistry,
            PendingViewRequestsManager pendingViewRequestsManager)
        {
            // A null view, which comes from an external table, leaves every pending request
            // unanswered by this method.
            if (fullView == null)
            {
                return;
            }

            // The clone is disposed after both request rounds, even if one of them throws.
            using (fullView)
            {
                // First round, 0 rows: requests needing no data get a zero-row limited copy, which
                // carries the column layout but no rows.
                pendingViewRequestsManager.RunPotentialViewRequests(0, () =>
                {
                    CxxViewResult emptyReadOnlyView = fullView.CreateLimitedCopy(0, globalMethodRegistry);
                    return new CxxTable(emptyReadOnlyView.TableId, emptyReadOnlyView.Columns.Select(c => c.Id));
                },
                fullView,
                null);

                // Second round, `ulong.MaxValue` rows: all remaining requests get a full clone of
                // the table and its columns through the column manager.
                pendingViewRequestsManager.RunPotentialViewRequests(
                    ulong.MaxValue, 
                    () => session.ColumnManager.CloneTable(new CxxTable(fullView.TableId, fullView.Columns.Select(c => c.Id))),
                    fullView,
                    null);
            }
        }

        public override bool TryGetAddRowsOriginColumn(out string columnName)
        {
            columnName = originColumn;
            return columnName != null;
        }
    }
}
