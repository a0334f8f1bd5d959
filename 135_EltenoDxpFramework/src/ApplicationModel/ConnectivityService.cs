/*
 * Holds the client's connection state to a server and answers whether the client is online and
 * which server addresses to use. Each static factory picks one mode: monitored, unmonitored,
 * serverless online, worker, offline with an optional cached host name, or serverless with no
 * server. Only the monitored mode creates a ServerAvailabilityMonitor. Its change events are
 * raised again to internal subscribers, with this service as the sender. In every other mode a
 * non-null Server simply counts as online. Dispose detaches and disposes the monitor, after which
 * a monitored service reports offline.
 */
using System;
using System.Threading;
using log4net;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// A service for monitoring the connectivity to a Elteno server.
	/// </summary>
	[ApiVersion("2.1.0")]
	public sealed class ConnectivityService : IDisposableServiceForPublicServices
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ConnectivityService));
		private readonly bool enableNetworkAvailabilityCheck;
		private ServerAvailabilityMonitor serverAvailabilityMonitor;
		private StatisticaIntegration statisticaIntegration;
		private readonly string cachedServerHost;

		internal event EventHandler ServerAvailabilityChanged;

		private ConnectivityService(ServerInformation serverInformation = null, bool enableNetworkAvailabilityCheck = false,
			EltenoPrincipal principal = null, LoginInfo loginInfo = null, bool serverless = false, bool connectAsWorker = false,
			string cachedServerHost = null)
		{
			Server = serverInformation;
			this.enableNetworkAvailabilityCheck = enableNetworkAvailabilityCheck;

			LoginInfo = loginInfo;
			// Monitoring needs both server information and the flag. With a server but no flag,
			// IsOnline is always true; without a server it is always false.
			if (serverInformation != null && enableNetworkAvailabilityCheck)
			{
				serverAvailabilityMonitor = new ServerAvailabilityMonitor(principal);
				serverAvailabilityMonitor.ServerAvailabilityChanged += ServerAvailabilityServerAvailabilityChanged;
			}
			Serverless = serverless;
			IsConnectedAsWorker = connectAsWorker;
			this.cachedServerHost = cachedServerHost;
		}

		internal static ConnectivityService CreateMonitoredService(ServerInformation serverInformation, EltenoPrincipal principal, LoginInfo loginInfo)
		{
			return new ConnectivityService(serverInformation, enableNetworkAvailabilityCheck: true, principal: principal, loginInfo: loginInfo);
		}

		internal static ConnectivityService CreateUnMonitoredService(ServerInformation serverInformation)
		{
			return new ConnectivityService(serverInformation);
		}

		internal static ConnectivityService CreateServerlessOnlineService(ServerInformation serverInformation)
		{
			return new ConnectivityService(serverInformation, serverless: true);
		}
		
		internal static ConnectivityService CreateWorkerService(ServerInformation serverInformation)
		{
			return new ConnectivityService(serverInformation, connectAsWorker: true);
		}

		internal static ConnectivityService CreateOfflineService(string cachedServerHostName = null)
		{
			return new ConnectivityService(cachedServerHost:cachedServerHostName);
		}

		internal static ConnectivityService CreateServerlessService()
		{
			return new ConnectivityService(serverless: true);
		}

		private void ServerAvailabilityServerAvailabilityChanged(object sender, EventArgs e)
		{
			// Copied to a local so that a concurrent unsubscribe cannot turn it null between the
			// check and the loop.
			EventHandler handler = ServerAvailabilityChanged;
			if (handler == null)
			{
				return;
			}
			// Subscribers are called one by one, so an ObjectDisposedException from one of them is
			// logged and the rest still run. Any other exception stops the loop and propagates to
			// the raiser.
			foreach (Delegate invocation in handler.GetInvocationList())
			{
				var subscriber = invocation as EventHandler;
				if (subscriber == null)
				{
					Logger.DebugFormat("Unknown event handler: {0}", invocation.Method.Name);
					continue;
				}

				try
				{
					subscriber(this, e);
				}
				catch (ObjectDisposedException ex)
				{
					Logger.Warn(Localization.FormatInvariant("Failed to raise server availability change event to {0}, continuing.", subscriber.Method.Name), ex);
				}
			}
		}

		/// <summary>
		/// True if the client is online and the server is available.
		/// </summary>
		public bool IsOnline
		{
			[ApiVersion("2.1.0")]
			get
			{
				if (Server == null)
				{
					return false;
				}

				if (enableNetworkAvailabilityCheck)
				{
					// Read once into a local, because Dispose can swap the field to null on
					// another thread.
					var monitor = serverAvailabilityMonitor;
					return monitor != null && monitor.IsHostOnline();
				}

				return true;
			}
		}

		/// <summary>
		/// The uri to the server that the client is connected to. Can only be obtained if the client is online.
		/// </summary>
		[Obsolete("Use ServerPublicUri instead.")]
		public Uri ServerUri
		{
			[ApiVersion("2.1.0")]
			get
			{
				if (!IsOnline || Server == null)
				{
					return null;
				}

				// Workers report the public endpoint here; every other mode reports Server.Uri.
				if (IsConnectedAsWorker)
				{
					return Server.PublicEndpointUri;
				}

				return Server.Uri;
			}
		}

		/// <summary>
		/// The public uri to the server that the client is connected to, throws if not connected to an online server.
		/// </summary>
		public Uri ServerPublicUri
		{
			[ApiVersion("10.4.0")]
			get
			{
				if (!IsOnline || Server == null)
				{
					throw new InvalidOperationException("Cannot get public server uri since client is not online.");
				}

				return Server.PublicEndpointUri;
			}
		}

		/// <summary>
		/// The internal only uri to the server, used if bypassing public reverse proxy for internal servers, throws if not connected to an online server.
		/// </summary>
		[Obsolete("Use ServerPublicUri instead.")]
		public Uri ServerInternalUri
		{
			[ApiVersion("10.4.0")]
			get
			{
				if (!IsOnline || Server == null)
				{
					throw new InvalidOperationException("Cannot get server uri since client is not online.");
				}

				return Server.Uri;
			}
		}

		/// <summary>
		/// Gets an operations queue for statistica operations.
		/// </summary>
		/// <returns>The queue.</returns>
		[EltenoInternal]
		public StatisticaIntegration GetStatisticaIntegration()
		{
			if (statisticaIntegration == null)
			{
				// Created on the first call and reused on later calls.
				statisticaIntegration = new StatisticaIntegration(this);
			}

			return statisticaIntegration;
		}

		internal Uri WebPlayerBaseUri
		{
			get
			{
				if (!IsOnline || Server == null)
				{
					return null;
				}

				// The leading slash makes this path replace any path already on the endpoint. For
				// example, an endpoint with the path /base/ yields /elteno/wp/ on the same host.
				return new Uri(Server.PublicEndpointUri, "/elteno/wp/");
			}
		}

		internal ServerInformation Server { get; }

		/// <summary>
		/// Offline services have no Server, so the host cached at creation is used instead. The
		/// result is null when neither exists.
		/// </summary>
		internal string ServerHost => Server?.Uri.Host ?? cachedServerHost;

		/// <summary>
		/// Can be set from outside of the Framework, in cases where there are constructed URIs to templates, etc constructed. 
		/// For analytics purposes.
		/// </summary>
		internal string Area { get; set; }

		internal bool Serverless { get; }

		internal bool HasServerConnection => Server != null;

		internal bool IsConnectedAsWorker { get; }

		internal LoginInfo LoginInfo { get; }

		internal bool IsUnauthorized
		{
			get
			{
				if (Server == null)
				{
					return false;
				}

				// Only a monitored service can report unauthorized; every other mode returns
				// false.
				if (enableNetworkAvailabilityCheck)
				{
					var monitor = serverAvailabilityMonitor;
					return monitor != null && monitor.IsUnauthorized();
				}
				return false;
			}
		}

		void IDisposable.Dispose()
		{
			// Interlocked.Exchange hands the monitor to exactly one caller, so repeated or
			// concurrent Dispose calls dispose it only once.
			ServerAvailabilityMonitor monitor = Interlocked.Exchange(ref serverAvailabilityMonitor, null);
			if (monitor != null)
			{				
				monitor.Dispose();
			}			
		}
	}
}
