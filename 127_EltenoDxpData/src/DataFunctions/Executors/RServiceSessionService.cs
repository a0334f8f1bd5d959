using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
	/// <summary>
	/// A service that controls R session based service.
	/// </summary>
	class RServiceSessionService : RemoteServiceSessionService
	{
		/// <summary>
		/// A service that controls R session based service.
		/// </summary>
		public RServiceSessionService(ConnectivityService connectivityService)
			: base(connectivityService, RemoteServiceClient.Capabilities.R, "R")
		{
		}

		/// <summary>
		/// Used as the delay between retries when opening a session, in seconds.
		/// </summary>
		protected override int DefaultRetryTime
		{
			get { return Properties.Settings.Default.DataFunctions_RServiceDefaultRetryTime; }
		}

		protected override bool UseServiceDirectly
		{
			get { return Properties.Settings.Default.DataFunctions_RServiceUseServiceDirectly; }
		}

		/// <summary>
		/// Zero or below means retry without limit.
		/// </summary>
		protected override int MaxConnectAttempts
		{
			get { return Properties.Settings.Default.DataFunctions_RServiceMaxConnectAttempts; }
		}	
	}
}
