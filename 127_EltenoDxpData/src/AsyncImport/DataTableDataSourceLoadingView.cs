/*
 * Builds the full view of a document data table in a session for a BackgroundImportLoadingView.
 * The automatic-start factory snapshots the table's data manager and calls Start. The manual-start
 * factory returns an unstarted view, whose Start must be called once on the application thread.
 * Start calls StartLoading with false for loading on the calling thread and no progress service.
 * CreateFullView reads through the snapshot, builds a view of the included columns and hands it to
 * the pending view requests manager together with a factory that clones it.
 */
using System;
using System.Linq;

using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.AsyncImport
{
    internal sealed class DataTableDataSourceLoadingView : BackgroundImportLoadingView
    {
        /// <summary>
        /// Guards Start so that loading begins at most once.
        /// </summary>
        private bool started;

        private DataTableDataSourceLoadingView(CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService, string displayName, ApplicationThreadSettings applicationThreadSettings)
            : base(trackerService, session, globalMethodRegistry, displayName, applicationThreadSettings, true)
        {
        }

        public static DataTableDataSourceLoadingView CreateWithAutomaticStart(DataTable dataTable, DataTableDataSource dataTableDataSource, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService, string displayName, ApplicationThreadSettings applicationThreadSettings)
        {
            DataTableDataSourceLoadingView result = new DataTableDataSourceLoadingView(session, globalMethodRegistry, trackerService, displayName, applicationThreadSettings);
            // The data manager is found as the table's ancestor; CreateFullView disposes this
            // snapshot when loading ends.
            var dataManagerSnapshot = Snapshot<DataManager>.Create(dataTable.Context.GetAncestor<DataManager>());
            result.Start(dataTableDataSource, dataTable, dataManagerSnapshot);

            return result;
        }

        public static DataTableDataSourceLoadingView CreateWithManualStart(CxxSession session, GlobalMethodRegistry globalMethodRegistry, IPendingViewRequestsTrackerService trackerService, string displayName, ApplicationThreadSettings applicationThreadSettings)
        {
            // Checks for the application thread here as well as in Start.
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            return new DataTableDataSourceLoadingView(session, globalMethodRegistry, trackerService, displayName, applicationThreadSettings);
        }

        public void Start(DataTableDataSource dataTableDataSource, DataTable dataTable, Snapshot<DataManager> dataManagerSnapshot)
        {
            ApplicationThread.ValidateCurrentThreadIsApplicationThread();

            if (started)
            {
                throw new InvalidOperationException("Loading has already started");
            }
            started = true;

            StartLoading(pendingViewRequestsManager => CreateFullView(dataManagerSnapshot, dataTable, dataTableDataSource, GlobalMethodRegistry, this.Session, pendingViewRequestsManager),
                false,
                null);
        }

        private static void CreateFullView(Snapshot<DataManager> snapshot, DataTable dataTable, DataTableDataSource dataTableDataSource, GlobalMethodRegistry globalMethodRegistry, CxxSession session, PendingViewRequestsManager pendingViewRequestsManager)
        {
            // Disposes the snapshot after the read, whether or not the core throws.
            using (snapshot)
            {
                snapshot.Read(_ =>
                    CreateFullViewCore(new DocumentNodeHandle<DataTable>(dataTable).Node,
                        dataTableDataSource, globalMethodRegistry, session, pendingViewRequestsManager));
            }
        }

        private static void CreateFullViewCore(DataTable dataTable, DataTableDataSource dataTableDataSource, GlobalMethodRegistry globalMethodRegistry, CxxSession session, PendingViewRequestsManager pendingViewRequestsManager)
        {
            // The source must have no selection and must not include hierarchies; either case
            // throws before any view is built.
            Elteno.Dxp.Internal.Utilities.Robustness.Validate(dataTableDataSource.Selection == null, "Unexpected selection");

            DataManager dataManager = dataTable.Context.GetAncestor<DataManager>();
            if (dataTableDataSource.IncludeHierarchies)
            {
                throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Hierarchies are not supported in this context");
            }

            ResultProperties resultProperties;
            // Also fills resultProperties, which travel with the view inside the CxxViewResult.
            ImmutableList<DataColumn> visibleColumns = dataTableDataSource.GetIncludedColumnsAndProperties(dataManager.Properties, dataTable, out resultProperties);

            // The nested usings dispose fullView first, then the disposables that CreateView
            // registered into.
            using (DisposableCollection disposables = new DisposableCollection())
            using (CxxViewResult fullView = new CxxViewResult(DataTableDataSourceReader.CreateView(dataTable, dataManager.Properties, null, visibleColumns, session, disposables, 0, ulong.MaxValue), resultProperties, session, globalMethodRegistry))
            {
                // Each potential view request gets a clone of a table made from the full view's
                // table id and column ids, with ulong.MaxValue passed as the limit.
                pendingViewRequestsManager.RunPotentialViewRequests(ulong.MaxValue, () =>
                        {
                            CxxTable table = new CxxTable(fullView.TableId, fullView.Columns.Select(c => c.Id));
                            return session.ColumnManager.CloneTable(table);
                        }, fullView);
            }
        }
    }
}
