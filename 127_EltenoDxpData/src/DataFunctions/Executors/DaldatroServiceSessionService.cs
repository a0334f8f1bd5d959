#nullable enable
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
	/// <summary>
	/// Connection behaviour comes entirely from application settings, read each time a property is
	/// accessed.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DaldatroServiceSessionService : RemoteServiceSessionService
	{
		public DaldatroServiceSessionService(ConnectivityService connectivityService) : base(connectivityService, RemoteServiceClient.Capabilities.DALDATRO, "DALDATRO")
		{
		}

		protected override string WaitingForEngineProgressMessage => Properties.Resources.DaldatroServiceSessionService_WaitingForEngine;

		/// <summary>
		/// Retry time and connect attempts are in the units and limits the base class expects.
		/// Changing the settings changes them for every DALDATRO session.
		/// </summary>
		protected override int DefaultRetryTime => Properties.Settings.Default.DataFunctions_DaldatroServiceDefaultRetryTime;

		protected override bool UseServiceDirectly => Properties.Settings.Default.DataFunctions_DaldatroServiceUseServiceDirectly;

		protected override int MaxConnectAttempts => Properties.Settings.Default.DataFunctions_DaldatroServiceMaxConnectAttempts;
	}
}
