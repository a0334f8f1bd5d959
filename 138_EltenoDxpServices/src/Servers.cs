/*
 * Keeps a process-wide registry of servers, keyed by scheme, host and port, and chooses which one
 * a relative request URI should go to. Callers register servers with AddServer and mark a subset
 * as load balanced with SetLoadBalancedServers. Each HTTP response or failure is passed to
 * UpdateLoadBalancingInformation, which updates that server's error count and its connection and
 * job counts from the utilization headers. GetLoadBalancedServer then picks a server by error
 * count, load metric and a random tie-break. An optional timer pings every load-balanced server at
 * a fixed interval.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Services
{
	internal static class Servers
	{
		/// <summary>
		/// Response header whose integer value becomes the server's ActiveConnections; a missing or
		/// non-numeric value leaves the old count unchanged.
		/// </summary>
		public const string UtilizationHeaderZalviniaConnections = "X-Zalvinia-Connections";
		/// <summary>
		/// Response header whose integer value becomes the server's InformationServiceJobs, which
		/// is the metric for requests to the information services path.
		/// </summary>
		public const string UtilizationHeaderZalviniaInformationServicesJobs = "X-Zalvinia-IsJobs";
		public const string WebServicesRelativeUrl = "/elteno/ws/";
		public const string InformationServicesServiceRelativeUrl = "/elteno/ws/QueryManagerService";

		private static readonly ILog Logger = LogManager.GetLogger(typeof(Servers));
		/// <summary>
		/// Keys come from Server.GetKey, so URIs that differ only in path or query map to the same
		/// entry.
		/// </summary>
		private static readonly ConcurrentDictionary<Uri, Server> ServerDictionary = new ConcurrentDictionary<Uri, Server>();
		/// <summary>
		/// Holds the last logged set of URLs so SetLoadBalancedServers logs at Info level only when
		/// the set changes.
		/// </summary>
		private static string previousBaseUrlsStringForSetLoadBalancedServers = string.Empty;
		/// <summary>
		/// Each thread gets its own Random with a seed from a fresh Guid, so instances created at
		/// the same moment do not produce the same sequence.
		/// </summary>
		private static readonly ThreadLocal<Random> Random = new ThreadLocal<Random>(() => new Random(Guid.NewGuid().GetHashCode()));

		private static Timer checkServerTimer;

		private static IEnumerable<KeyValuePair<Uri, Server>> LoadBalancedServers => ServerDictionary.Where(s => s.Value.IsLoadBalanced);

		/// <summary>
		/// Counts every registered server, whether or not it is currently load balanced.
		/// </summary>
		public static int LoadBalancedServerCount => ServerDictionary.Count;

		public static bool LoadBalancingEnabled => Elteno.Dxp.Internal.Properties.Settings.Default.ClientLoadBalancing_Enabled;

		#region Internal methods

		/// <summary>
		/// Returns the server a relative URI should be sent to, or throws if none is registered.
		/// With load balancing off, any registered server is returned. An operation context URI, if
		/// there is one, overrides the computed choice.
		/// </summary>
		internal static ServerInformation GetLoadBalancedServer(Uri relativeUri)
		{
			Robustness.ValidateArgumentNotNull(nameof(relativeUri), relativeUri);
			if (relativeUri.IsAbsoluteUri)
				throw new InvalidOperationException($"Uri should be relative {relativeUri}.");

			if (ServerDictionary.Count == 0)
			{
				Logger.Error($"No servers found ({ServerDictionary.Count}). For {relativeUri}");
				throw new InvalidOperationException($"No server registered (for '{relativeUri}').");
			}

			if (!LoadBalancingEnabled)
			{
				return GetAnyServerInformation();
			}

			if (!TryGetBestServer(relativeUri, out var candidateServer))
			{
				Logger.Error($"No servers found ({ServerDictionary.Count}). For {relativeUri}");
				throw new InvalidOperationException($"No server to load balance '{relativeUri}' with.");
			}

			// Because && binds tighter than ||, this logs either when debug is on and the chosen
			// server has errors, or whenever HTTP tracing is on.
			if (Logger.IsDebugEnabled && candidateServer.Utilization.Errors > 0 || EltenoHttpClient.HttpTraceEnabled(Logger))
			{
				Logger.Debug($"Best {(candidateServer.IsLoadBalanced ? string.Empty : "NON ")}Load Balanced server {candidateServer.Key}, {candidateServer.Utilization}.");
			}

			// A URI pinned to the current operation context replaces the choice, but only if that
			// server is registered; otherwise the request fails rather than going elsewhere.
			if (HttpOperationContext.TryGetLoadBalancingUriCurrentContextIfOne(candidateServer.Key, out var contextUri))
			{
				if (!ServerDictionary.TryGetValue(contextUri, out candidateServer))
				{
					Logger.Error($"Uri from context '{contextUri} not found among the servers ({GetServersLogString(false)}). For url {relativeUri}.");
					throw new InvalidOperationException($"No server to load balance '{relativeUri}' with for the current context url {contextUri}.");
				}
			}

			if (EltenoHttpClient.HttpTraceEnabled(Logger))
			{
				Logger.Debug($"Load Balanced {relativeUri} to {candidateServer.Key}.");
			}

			return candidateServer.ServerInformation;
		}

		internal static Uri LoadBalanceUri(Uri relativeUri)
		{
			var serverInformation = GetLoadBalancedServer(relativeUri);
			// The relative URI is resolved against the chosen server's base URI, so a rooted
			// relative path such as /elteno/ws/X replaces any path in the base.
			return new Uri(serverInformation.Uri, relativeUri);
		}

		/// <summary>
		/// A received response counts as success for error tracking and supplies the utilization
		/// headers.
		/// </summary>
		internal static void UpdateLoadBalancingInformation(EltenoHttpResponse response)
		{
			UpdateUtilization(response.ResponseUri, WebExceptionStatus.Success, response.GetHeaderValue);
		}

		internal static void UpdateLoadBalancingInformation(EltenoHttpClientException exception)
		{
			UpdateUtilization(exception.RequestUri, exception.WebStatus, exception.GetResponseHeaderValue);
		}

		internal static void UpdateLoadBalancingInformation(HttpWebResponse response)
		{
			UpdateUtilization(response.ResponseUri, WebExceptionStatus.Success, response.Headers.Get);
		}

		internal static void UpdateLoadBalancingInformation(WebException exception, Uri requestUri)
		{
			// Response may be null when no reply arrived; the header getter then returns null,
			// which int.TryParse rejects, so utilization counts are left as they were.
			var headers = exception.Response?.Headers;
			UpdateUtilization(requestUri, exception.Status, name => headers?.Get(name));
		}

		/// <summary>
		/// Gets the client of a web service acting for <paramref name="principal"/>; see
		/// <see cref="EltenoPrincipal.GetWebService{TService}"/>.
		/// </summary>
		internal static TService GetWebService<TService>(EltenoPrincipal principal) where TService : class
		{
			Robustness.ValidateArgumentNotNull(nameof(principal), principal);

			return principal.GetWebService<TService>();
		}

		/// <summary>
		/// Marks which registered servers take part in load balancing. Null or relative URLs are
		/// skipped. URLs for servers not yet registered are not added here; only existing entries
		/// are toggled.
		/// </summary>
		internal static void SetLoadBalancedServers(Uri[] urls)
		{
			var uris = new HashSet<Uri>();
			foreach (var url in urls)
			{
				if (url == null || !url.IsAbsoluteUri)
				{
					if (EltenoHttpClient.HttpDebugEnabled(Logger))
					{
						Logger.Debug($"Cannot set a load balancing server to '{url}'.");
					}

					continue;
				}

				// Normalising to the authority key makes the Contains check below match dictionary
				// keys regardless of path.
				uris.Add(Server.GetKey(url));
			}

			var baseUrlsString = string.Join(", ", uris);
			if (previousBaseUrlsStringForSetLoadBalancedServers != baseUrlsString)
			{
				Logger.InfoFormat("Setting load Balanced Elteno Servers to : {0}", baseUrlsString);
				previousBaseUrlsStringForSetLoadBalancedServers = baseUrlsString;
			}

			foreach (var pair in ServerDictionary)
			{
				if (!uris.Contains(pair.Key))
				{
					var wasLoadBalanced = pair.Value.IsLoadBalanced;
					pair.Value.IsLoadBalanced = false;
					if (wasLoadBalanced)
						Logger.Info($"Removed Elteno Server '{pair.Key}' from load balancing.");
					else if (TraceLogger.IsTraceEnabled(Logger))
						Logger.Info($"Elteno Server '{pair.Key}' has already been removed from load balancing.");
				}
				else
				{
					if (!pair.Value.IsLoadBalanced && Logger.IsInfoEnabled)
						Logger.Info($"Re-enabled Elteno Server '{pair.Key}' for load balancing.");
					else if (TraceLogger.IsTraceEnabled(Logger))
						Logger.Info($"Elteno Server '{pair.Key}' is already load balanced.");
					// Changing from false to true resets the server's utilization through the
					// setter, so an excluded server comes back with no errors and unknown (-1)
					// load.
					pair.Value.IsLoadBalanced = true;
				}
			}
		}

		internal static Uri[] GetLoadBalancedUris()
		{
			// Servers with fewest errors come first, then fewest connections; an unknown count of
			// -1 sorts ahead of 0.
			return LoadBalancedServers.OrderBy(pair => pair.Value.Utilization.Errors)
				.ThenBy(pair => pair.Value.Utilization.ActiveConnections)
				.Select(pair => pair.Value.ServerInformation.Uri).ToArray();
		}

		/// <summary>
		/// Builds a log summary such as "host (3/-1/0)", meaning connections/jobs/errors, where -1
		/// means no header value has been seen yet.
		/// </summary>
		internal static string GetLoadBalancedServers()
		{
			var stringBuilder = new StringBuilder();
			foreach (var kvp in LoadBalancedServers)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append(", ");
				}

				stringBuilder.Append(kvp.Key.Host);
				stringBuilder.Append(" (");
				stringBuilder.Append(kvp.Value.Utilization.ActiveConnections);
				stringBuilder.Append('/');
				stringBuilder.Append(kvp.Value.Utilization.InformationServiceJobs);
				stringBuilder.Append('/');
				stringBuilder.Append(kvp.Value.Utilization.Errors);
				stringBuilder.Append(')');
			}

			return stringBuilder.ToString();
		}

		public static void StartServerAvailabilityMonitoring(EltenoPrincipal principalForRequests)
		{
			Robustness.ValidateArgumentNotNull(nameof(principalForRequests), principalForRequests);

			// Only one timer may exist; DisposeGlobalResources clears it so monitoring can be
			// started again.
			if (checkServerTimer != null)
			{
				throw new InvalidOperationException("Monitoring already started.");
			}

			// We need the timer to stop within the connection pool keep alive idle. Start at 90% of that timeout.
			var timeSpan = TimeSpan.FromSeconds(EltenoHttpClient.Instance.Settings.ConnectionIdleTimeoutSeconds * 0.9);
			// The principal is passed as the timer state and cast back in
			// CheckIfServersAreAvailable.
			checkServerTimer = SerializedTimer.Create(CheckIfServersAreAvailable, principalForRequests, timeSpan, timeSpan);
		}

		[DoNotUseOutsideAssembly]
		internal static void DisposeGlobalResources()
		{
			checkServerTimer?.Dispose();
			checkServerTimer = null;
		}

		/// <summary>
		/// With removeExistingServers, the registry is cleared first. A duplicate key keeps the
		/// existing entry, so its utilization and load-balancing flag are preserved. A new server
		/// starts load balanced with reset utilization.
		/// </summary>
		internal static void AddServer(ServerInformation serverInformation, bool removeExistingServers)
		{
			if (serverInformation == null)
			{
				Logger.Debug("Server cannot be added load balancing, server information is null.");
				return;
			}

			if (removeExistingServers)
			{
				ServerDictionary.Clear();
			}

			var server = new Server(serverInformation);
			if (ServerDictionary.TryAdd(server.Key, server))
			{
				Logger.Info($"Added Elteno Server '{server.Key}' to load balancing.");
			}
			else if (EltenoHttpClient.HttpDebugEnabled(Logger))
			{
				Logger.Debug($"Server '{server.Key}' already added to load balancing.");
			}
		}

		/// <summary>
		/// Sends a no-retry ping to each load-balanced server. Failures are only logged, so one
		/// unreachable server does not stop the others from being checked.
		/// </summary>
		private static void CheckIfServersAreAvailable(object state)
		{
			var principalForRequests = (EltenoPrincipal)state;

			foreach (var server in LoadBalancedServers.Select(pair => pair.Value))
			{
				if (server.IsLoadBalanced)
				{
					if (EltenoHttpClient.IsHttpTraceEnabled) Logger.Debug($"Testing server {server.Key} ({server.Utilization}).");

					try
					{
						var relativeUri = server.ServerInformation.GetAbsoluteUri("/elteno/serverstatus?ping");

						EltenoHttpClient.ExecuteRequestOnSpecificEltenoServerWithRetry(relativeUri, principalForRequests, RetryOptions.NoRetry, response => true, null, new RequestOptions { Timeout = HttpSettings.ManifestDownloadTimeout });
					}
					catch (EltenoHttpClientException ex)
					{
						// Line breaks are flattened so the exception stays on one log line.
						Logger.Debug($"Failed to call server {server.Key} ({server.Utilization}): {ex.ToString().Replace('\r', ' ').Replace('\n', ' ')}");
					}
					catch (Exception ex)
					{
						Logger.Error($"Failed to execute test request for server {server.Key} ({server.Utilization}).", ex);
					}
				}
			}
		}

		private class Server
		{
			/// <summary>
			/// Servers are load balanced as soon as they are added, until SetLoadBalancedServers
			/// excludes them.
			/// </summary>
			private bool isLoadBalanced = true;

			public Server(ServerInformation serverInformation)
			{
				ServerInformation = serverInformation;
			}

			public ServerInformation ServerInformation { get; }
			public Utilization Utilization { get; } = new Utilization();

			public bool IsLoadBalanced
			{
				get => isLoadBalanced;
				set
				{
					// Reset happens only on a false-to-true change; setting true on an already
					// balanced server keeps its counts.
					if (value && !isLoadBalanced)
					{
						// When setting to load balanced reset the utilization.
						Utilization.Reset();
					}
					isLoadBalanced = value;
				}
			}

			public Uri Key => GetKey(ServerInformation.Uri);

			public static Uri GetKey(Uri uri)
			{
				return new Uri(uri.GetLeftPart(UriPartial.Authority));
			}

			public override string ToString()
			{
				return $"{Key}, LB {isLoadBalanced}, {Utilization}";
			}
		}

		/// <summary>
		/// The error count and last error time are updated with Interlocked so concurrent responses
		/// are not lost. The two load counts are plain properties that the latest header value
		/// overwrites; -1 means unknown.
		/// </summary>
		private class Utilization
		{
			private int errors;
			private long lastErrorOccurredUtcTicks;

			public Utilization()
			{
				Reset();
			}

			public int ActiveConnections { get; set; }
			public int InformationServiceJobs { get; set; }

			/// <summary>
			/// CompareExchange with 0,0 acts as an atomic read: it returns the current value and
			/// writes only when the value is already 0.
			/// </summary>
			public int Errors => Interlocked.CompareExchange(ref errors, 0, 0);

			private DateTime LastErrorOccurrence
			{
				get
				{
					var ticks = Interlocked.Read(ref this.lastErrorOccurredUtcTicks);
					// Zero ticks means no error since the last reset, shown as DateTime.MinValue.
					return ticks == 0L ? DateTime.MinValue : new DateTime(ticks, DateTimeKind.Utc);
				}
			}

			public int IncrementError()
			{
				var utcTicks = DateTime.UtcNow.Ticks;
				Interlocked.Exchange(ref lastErrorOccurredUtcTicks, utcTicks);
				// Returns the new count, which is used for logging.
				return Interlocked.Increment(ref errors);
			}

			public int ResetErrors()
			{
				Interlocked.Exchange(ref lastErrorOccurredUtcTicks, 0L);
				// Returns the count before clearing, so the caller can log how many errors a
				// success cleared.
				return Interlocked.Exchange(ref errors, 0);
			}

			public void Reset()
			{
				ResetErrors();
				ActiveConnections = -1;
				InformationServiceJobs = -1;
			}

			public override string ToString()
			{
				return $"Errors={Errors}, ActiveConnections={ActiveConnections}, InformationServiceJobs={InformationServiceJobs}, LastError={LastErrorOccurrence.ToString("u", Localization.InvariantCulture)}";
			}
		}

		internal static Uri[] GetRegistrationUris()
		{
			// Only servers with a registration port base URI are included, in the same
			// error-then-connections order as GetLoadBalancedUris.
			return LoadBalancedServers.Where(pair => pair.Value.ServerInformation.RegistrationPortBaseUri != null)
				.OrderBy(pair => pair.Value.Utilization.Errors) // Lowest first
				.ThenBy(pair => pair.Value.Utilization.ActiveConnections) // Lowest first
				.Select(pair => pair.Value.ServerInformation.RegistrationPortBaseUri).ToArray();
		}

		/// <summary>
		/// Tries to get a server information object for the specified uri as long as it represents a registered server
		/// </summary>
		public static ServerInformation TryGetSpecificServerInformation(Uri uri)
		{
			// Matching is by authority key, so any URI on a registered host and port returns that
			// server, load balanced or not.
			var key = Server.GetKey(uri);
			if (ServerDictionary.TryGetValue(key, out var server))
			{
				return server.ServerInformation;
			}

			return null;
		}

		/// <summary>
		/// Gets a registered server information object if any is available
		/// </summary>
		public static ServerInformation TryGetAnyServerInformation(Uri uriHintUrl= null)
		{
			if (uriHintUrl != null)
			{
				var serverInformation = TryGetSpecificServerInformation(uriHintUrl);
				if (serverInformation != null) return serverInformation;
			}

			// Without a usable hint, this returns the first entry the ConcurrentDictionary
			// enumerates, which is an unspecified order, or null if the registry is empty.
			using (var enumerator = ServerDictionary.GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					var current = enumerator.Current;
					return current.Value?.ServerInformation;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets a connection to the attachment servlet of a registered server.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown in case no servers are registed.</exception>
		internal static AttachmentServletConnection GetAttachmentServletConnection()
		{
			// Chooses any registered server, without load balancing.
			return new AttachmentServletConnection(GetAnyServerInformation());
		}

		/// <summary>
		/// Gets a registered server information object. 
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown in case no servers are registed.</exception>
		public static ServerInformation GetAnyServerInformation(Uri uriHintUrl = null)
		{
			var serverInformation = TryGetAnyServerInformation(uriHintUrl);
			if (serverInformation == null) throw new InvalidOperationException("No server registered.");
			
			return serverInformation;
		}

		/// <summary>
		/// Get the server with the least load and fewest errors. For requests to services we use 
		/// active connections or information services as a metric for load. In other cases we check
		/// all servers as websites do. In the event that the server has a critical error it will not
		/// be selected for it to recover from.
		/// </summary>
		private static bool TryGetBestServer(Uri relativeUri, out Server server)
		{
			server = null;

			// Use first load balanced server, in case of no load balanced servers take any.

			var operationName = relativeUri.OriginalString;
			// The information services path is tested first because it also starts with
			// WebServicesRelativeUrl and would otherwise match the connections branch.
			if (operationName.StartsWith(InformationServicesServiceRelativeUrl, StringComparison.Ordinal))
			{
				server = GetLeastLoadedServer(u => u.InformationServiceJobs);
			}
			else if (operationName.StartsWith(WebServicesRelativeUrl, StringComparison.Ordinal))
			{
				server = GetLeastLoadedServer(u => u.ActiveConnections);
			}

			// GetLeastLoadedServer returns null when no server has reported the metric yet, and
			// also for other paths; both cases fall through to the random choice below.
			if (server != null)
			{
				return true;
			}

			var candidateServers = LoadBalancedServers.ToArray();
			// When every server is excluded from load balancing, the choice falls back to all
			// registered servers rather than failing.
			if (candidateServers.Length == 0) candidateServers = ServerDictionary.ToArray();
			if (candidateServers.Length == 0)
			{
				Logger.Info($"Could not get a server for load balancing.");
				return false;
			}

			if (candidateServers.Length == 1)
			{
				server = candidateServers[0].Value;
				return true;
			}

			var minErrors = candidateServers.Min(pair => pair.Value.Utilization.Errors);
			// For example, with error counts 0, 2 and 0, only the two servers with 0 errors
			// remain, and one is picked at random.
			candidateServers = candidateServers.Where(pair => pair.Value.Utilization.Errors == minErrors).ToArray();

			// This client is multi-threaded so accessing the same instance of Random is a 
			// bit complicated so we're using a unique instance per thread.
			server = candidateServers[Random.Value.Next(0, candidateServers.Length)].Value;
			return true;
		}

		/// <summary>
		/// Picks at random among the servers tied for best on the errors-then-metric order. Servers
		/// whose metric is still -1 are ignored. Returns null when no server has a metric value.
		/// </summary>
		private static Server GetLeastLoadedServer(Func<Utilization, int> metric)
		{
			var sortedServers = LoadBalancedServers.Where(pair => metric(pair.Value.Utilization) >= 0) // Only active, -1 means no value
				.OrderBy(pair => pair.Value.Utilization.Errors) // Lowest first
				.ThenBy(pair => metric(pair.Value.Utilization)) // Lowest first
				.ToArray();

			if (sortedServers.Length == 0) return null;

			var minValue = metric(sortedServers[0].Value.Utilization);
			var minErrors = sortedServers[0].Value.Utilization.Errors;
			var count = 1;
			// Counts the leading run of entries equal to the first on both metric and errors. For
			// example, sorted (errors, metric) pairs (0,2), (0,2), (0,5), (1,2) give count 2, and
			// the result is one of the first two.
			for (; count < sortedServers.Length; count++)
			{
				if (metric(sortedServers[count].Value.Utilization) != minValue) break;
				if (sortedServers[count].Value.Utilization.Errors > minErrors) break;
			}

			return sortedServers[Random.Value.Next(count)].Value;
		}

		/// <summary>
		/// Applies one request outcome to the matching registered, load-balanced server. Unknown
		/// URIs and excluded servers are ignored.
		/// </summary>
		private static void UpdateUtilization(Uri responseUri, WebExceptionStatus exceptionStatus, Func<string, string> getHeader)
		{
			if (responseUri == null)
			{
				if (EltenoHttpClient.HttpTraceEnabled(Logger))
				{
					Logger.Debug("UpdateUtilization, response uri is null.");
				}

				return;
			}

			var key = Server.GetKey(responseUri);
			if (!ServerDictionary.TryGetValue(key, out var server))
			{
				if (EltenoHttpClient.HttpTraceEnabled(Logger))
				{
					Logger.DebugFormat("UpdateUtilization, unknown server {0}", key);
				}

				return;
			}

			if (!server.IsLoadBalanced)
			{
				if (EltenoHttpClient.HttpTraceEnabled(Logger))
				{
					Logger.DebugFormat("UpdateUtilization, not load balanced server {0}", key);
				}

				return;
			}

			// Update utilization with errors. Also clears the errors on successful responses.
			if (exceptionStatus == WebExceptionStatus.Success || exceptionStatus == WebExceptionStatus.ProtocolError)
			{
				// Clear the errors on successful responses
				var clearedErrors = server.Utilization.ResetErrors();
				if (clearedErrors > 0 && Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("UpdateUtilization, clearing {0} errors for {1} after successful request", clearedErrors, key);
				}
			}
			else
			{
				// Any other status, such as a timeout or connection failure, adds one error, and
				// the selection methods move traffic away from servers with more errors.
				var totalErrors = server.Utilization.IncrementError();
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("UpdateUtilization, incrementing errors for {0} after Status={1}, total errors={2}", key, exceptionStatus, totalErrors);
				}
			}

			// Try to get the current utilization information from the header
			if (int.TryParse(getHeader(UtilizationHeaderZalviniaConnections), out var connections))
			{
				server.Utilization.ActiveConnections = connections;
			}

			if (int.TryParse(getHeader(UtilizationHeaderZalviniaInformationServicesJobs), out var jobs))
			{
				server.Utilization.InformationServiceJobs = jobs;
			}

			if (EltenoHttpClient.HttpTraceEnabled(Logger))
			{
				Logger.DebugFormat("UpdateUtilization, updated load balancer headers for : {0}, {1}", key, server.Utilization);
			}
		}

		private static string GetServersLogString(bool loadBalancedServers)
		{
			// Joins the server keys with "|", either for load-balanced servers only or for all
			// registered servers.
			return loadBalancedServers ? string.Join("|", LoadBalancedServers.Select(kvp => kvp.Key.ToString())) : string.Join("|", ServerDictionary.Select(kvp => kvp.Key.ToString()));
		}
		#endregion
	}
}
