/*
 * Runs a background import from a managed data connection into a loading view, applying a
 * configured row limit. Instances come from two factories. CreateWithAutomaticStart snapshots the
 * connection's DataManager and calls Start at once. CreateWithManualStart checks the application
 * thread and returns an unstarted view, on which the caller must call Start once. Start hands the
 * base class's StartLoading a delegate that opens the DataManager snapshot, then creates and
 * immediately disposes a connector view; creating that view is what performs the loading.
 */
using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;


namespace Elteno.Dxp.Data.AsyncImport
{
	internal sealed class ConnectorImportLoadingView : BackgroundImportLoadingView
	{
		private readonly Guid virtualJoinViewId;
		private readonly Elteno.Dxp.Data.Access.DataTableSchema tableSchema;
		private readonly Guid promptCollectionId;
		/// <summary>
		/// Set by Start on the application thread; a second call to Start throws
		/// InvalidOperationException.
		/// </summary>
		private bool started;
		/// <summary>
		/// Maximum rows to import; never 0, because a configured 0 is turned into int.MaxValue.
		/// </summary>
		private readonly int rowLimit;

		private ConnectorImportLoadingView(Guid virtualJoinViewId, Elteno.Dxp.Data.Access.DataTableSchema tableSchema, Guid promptCollectionId, int rowLimit, CxxSession session, IPendingViewRequestsTrackerService pendingViewRequestsTrackerService, GlobalMethodRegistry globalMethodRegistry, string displayName, Elteno.Dxp.Framework.ApplicationModel.ApplicationThreadSettings applicationThreadSettings)
			: base(pendingViewRequestsTrackerService, session, globalMethodRegistry, displayName, applicationThreadSettings, true)
		{
			this.virtualJoinViewId = virtualJoinViewId;
			this.tableSchema = tableSchema;
			this.promptCollectionId = promptCollectionId;
			this.rowLimit = rowLimit;
		}

		private static ConnectorImportLoadingView CreateLoadingView(ManagedDataConnection dataConnection, Guid virtualJoinViewId, Elteno.Dxp.Data.Access.DataTableSchema tableSchema, Guid promptCollectionId, CxxSession session, IPendingViewRequestsTrackerService pendingViewRequestsTrackerService, GlobalMethodRegistry globalMethodRegistry, string displayName, Elteno.Dxp.Framework.ApplicationModel.ApplicationThreadSettings applicationThreadSettings)
		{
			var configuredRowLimit = dataConnection.Context.GetService<Elteno.Dxp.Data.Import.DataImportSettings>().ConnectorImportRowLimit;
			// A configured limit of 0 means no limit: 0 becomes int.MaxValue, while 5000 stays
			// 5000.
			var rowLimit = configuredRowLimit == 0 ? int.MaxValue : configuredRowLimit;
			
			return new ConnectorImportLoadingView(virtualJoinViewId, tableSchema, promptCollectionId, rowLimit, session, pendingViewRequestsTrackerService, globalMethodRegistry, displayName, applicationThreadSettings);
		}

		public static ConnectorImportLoadingView CreateWithAutomaticStart(ManagedDataConnection dataConnection, Guid virtualJoinViewId, Elteno.Dxp.Data.Access.DataTableSchema tableSchema, Guid promptCollectionId, CxxSession session, IPendingViewRequestsTrackerService pendingViewRequestsTrackerService, GlobalMethodRegistry globalMethodRegistry, string displayName, Elteno.Dxp.Framework.ApplicationModel.ApplicationThreadSettings applicationThreadSettings)
		{
			var loadingView = CreateLoadingView(dataConnection, virtualJoinViewId, tableSchema, promptCollectionId, session, pendingViewRequestsTrackerService, globalMethodRegistry, displayName, applicationThreadSettings);

			// The snapshot is handed to the loading work, which disposes it when it finishes.
			var dataManagerSnapshot = Snapshot<DataManager>.Create(dataConnection.Context.GetAncestor<DataManager>());
			loadingView.Start(dataManagerSnapshot, dataConnection);
			return loadingView;
		}

		public static ConnectorImportLoadingView CreateWithManualStart(ManagedDataConnection dataConnection, Guid virtualJoinViewId, Elteno.Dxp.Data.Access.DataTableSchema tableSchema, Guid promptCollectionId, CxxSession session, IPendingViewRequestsTrackerService pendingViewRequestsTrackerService, GlobalMethodRegistry globalMethodRegistry, string displayName, Elteno.Dxp.Framework.ApplicationModel.ApplicationThreadSettings applicationThreadSettings)
		{
			// This factory requires the application thread, the same thread Start later requires.
			Elteno.Dxp.Framework.ApplicationModel.ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			return CreateLoadingView(dataConnection, virtualJoinViewId, tableSchema, promptCollectionId, session, pendingViewRequestsTrackerService, globalMethodRegistry, displayName, applicationThreadSettings);
		}

		public void Start(Snapshot<DataManager> dataManagerSnapshot, ManagedDataConnection dataConnection)
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();

			if (started)
				throw new InvalidOperationException("Loading has already started");

			started = true;

			// The delegate passes the snapshot, connection, schema, ids, session, registry and row
			// limit as arguments, so CreateFullView can stay static.
			StartLoading(
				(pendingViewRequestsManager) => CreateFullView(dataManagerSnapshot, dataConnection, virtualJoinViewId, tableSchema, promptCollectionId, Session, GlobalMethodRegistry, rowLimit, PendingViewRequestsManager));
		}

		/// <summary>
		/// The snapshot is disposed when this returns or throws, so it serves a single loading run.
		/// </summary>
		private static void CreateFullView(Snapshot<DataManager> dataManagerSnapshot, ManagedDataConnection dataConnection, Guid virtualJoinViewId, Elteno.Dxp.Data.Access.DataTableSchema tableSchema, Guid promptCollectionId, CxxSession session, GlobalMethodRegistry globalMethodRegistry, int rowLimit, PendingViewRequestsManager pendingViewRequestsManager)
		{
			using (dataManagerSnapshot)
			{
				// The DataManager is used only inside the snapshot callback. The view is built
				// from the connection's document node together with a fresh PartialDataLoadReport.
				dataManagerSnapshot.Read((dataManager) =>
				{
					// Create view and make sure it's disposed.
					using (var view = ConnectorImportColumnProducer.CreateView(new DocumentNodeHandle<ManagedDataConnection>(dataConnection).Node, virtualJoinViewId, tableSchema, promptCollectionId, session, dataManager, globalMethodRegistry, rowLimit, pendingViewRequestsManager, new PartialDataLoadReport()))
					{
						// Do nothing, because getting the view initiates all loading needed.
					}
				});
			}
		}

	}
}
