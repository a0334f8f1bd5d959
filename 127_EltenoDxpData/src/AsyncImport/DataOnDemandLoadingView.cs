/*
 * Loads data for a data-on-demand source in the background and exposes it as a loading view.
 * CreateWithAutomaticStart runs on the application thread. It takes the session, method registry
 * and tracker service from the source's context, snapshots the source and starts loading at once.
 * The loading delegate runs the source as a data function work item fed by the pending view
 * requests manager, then rethrows any error it recorded, disposing the snapshot when done.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.DataFunctions;


namespace Elteno.Dxp.Data.AsyncImport
{
	/// <summary>
	/// This is a version of a loading view based on a data-on-demand.
	/// </summary>
	internal sealed class DataOnDemandLoadingView : BackgroundImportLoadingView
	{
		private DataOnDemandLoadingView(CxxSession session, GlobalMethodRegistry globalMethodRegistry, string displayName, Elteno.Dxp.Framework.ApplicationModel.ApplicationThreadSettings applicationThreadSettings, IPendingViewRequestsTrackerService pendingViewRequestsTrackerService )
			: base(pendingViewRequestsTrackerService, session, globalMethodRegistry, displayName, applicationThreadSettings, true)
		{
		}

		public static DataOnDemandLoadingView CreateWithAutomaticStart(BaseDataOnDemandImpl onDemand, string displayName)
		{
			// Required because the current thread's application thread settings are read next.
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			var applicationThreadSettings = ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;

			var session = onDemand.Context.GetService<CxxSession>();
			var globalMethodRegistry = onDemand.Context.GetService<GlobalMethodRegistry>();
			var pendingViewRequestsTrackerService = onDemand.Context.GetService<IPendingViewRequestsTrackerService>();
			// The loading work reads only this snapshot, never the live source; CreateFullView
			// disposes it.
			var onDemandSnapshot = Snapshot<BaseDataOnDemandImpl>.Create(onDemand);
			var newView = new DataOnDemandLoadingView(session, globalMethodRegistry, displayName, applicationThreadSettings, pendingViewRequestsTrackerService);

			newView.StartLoading((pendingViewRequestsManager) => CreateFullView(onDemandSnapshot, pendingViewRequestsManager));

			return newView;
		}

		private static void CreateFullView(Snapshot<BaseDataOnDemandImpl> onDemandSnapshot, PendingViewRequestsManager pendingViewRequestsManager)
		{
			using (onDemandSnapshot)
			{
				onDemandSnapshot.Read((onDemand) =>
				{
					using (var state = new DataFunctionImpl.DataFunctionWorkItemState(onDemand, true))
					{
						state.ExecuteWithPendingViewRequestsManager(pendingViewRequestsManager);
						// A failure recorded during execution is thrown out of the loading
						// delegate here.
						state.ThrowIfExceptionOrInvalid();
					}
				});
			}
		}
	}

}
