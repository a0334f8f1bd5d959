using System;
using System.Diagnostics;
using System.Net;
using System.Threading;

using log4net;

using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
	/// <summary>
	/// A service that controls session based remote service.
	/// </summary>
	[DoNotUseOutsideAssembly]
	abstract class RemoteServiceSessionService : IDisposableService, IDisposable
	{
		private readonly string _serviceCapability;
		private readonly string _displayName;
		private static readonly ILog Logger = LogManager.GetLogger(typeof(RemoteServiceSessionService));

		/// <summary>
		/// The header used to set and get the session ID.
		/// </summary>
		public const string CorrelationIdHeader = "X-Service-Correlation-Id";

		/// <summary>
		/// The header in the open session response used to return a URL that should be used to
		/// directly contact the data function service.
		/// </summary>
		/// <remarks>
		/// This special header only appears when UseServiceDirectly is true. The header is optional
		/// and should still be handled even when UseServiceDirectly is false.
		/// </remarks>
		public const string ServiceDirectUrlHeader = "X-Service-Direct-URL";

		private readonly ConnectivityService connectivityService;
		private bool sessionInUse;
		private readonly object sessionIdLock = new object();
		private string sessionId;
		private string serviceDirectUrl;
		private DisposeTracker disposeTracker = DisposeTrackerLog<RemoteServiceSessionService>.CreateDisposeTracker();

		/// <summary>
		/// Gets the default retry time in seconds.
		/// </summary>
		protected abstract int DefaultRetryTime { get; }

		/// <summary>
		/// Gets a value indicating whether the service URL provided by the open request response
		/// should be used by future requests instead of the default service URL.
		/// </summary>
		/// <remarks>
		/// The service URL is set by a special header.
		/// </remarks>
		protected abstract bool UseServiceDirectly { get; }

		/// <summary>
		/// Gets the maximum number of retries when the connection fails.
		/// </summary>
		protected abstract int MaxConnectAttempts { get; }

		protected RemoteServiceSessionService(ConnectivityService connectivityService, string serviceCapability, string displayName)
		{
			this.connectivityService = connectivityService;
			_serviceCapability = serviceCapability;
			_displayName = displayName;
		}

		protected virtual string WaitingForEngineProgressMessage
		{
			get { return Resources.RemoteServiceSessionService_WaitingForEngine; }
		}

		/// <summary>
		/// Starts a remote session.
		/// </summary>
		/// <returns>The session handle. Dispose to release. </returns>
		public SessionHandle StartSession()
		{
			ServerInformation server = connectivityService.Server;

			ProgressService.CurrentProgress.ExecuteSubtask(WaitingForEngineProgressMessage);

			// The lock is held for the whole open call, so a second caller blocks here until the
			// first has opened its session or failed.
			lock (sessionIdLock)
			{
				int iteration = 0;
				DateTime start = DateTime.UtcNow;

				// Wait for our turn with the session

				while (sessionInUse)
				{
					// Logs once every ten waits, so about every ten seconds while blocked.
					if (iteration % 10 == 0)
					{
						double waitTime = DateTime.UtcNow.Subtract(start).TotalSeconds;
						Logger.DebugFormat(Localization.InvariantCulture, "Waited {0:F} seconds for session", waitTime);
					}
					ProgressService.CurrentProgress.CheckCancel();

					Monitor.Wait(sessionIdLock, TimeSpan.FromSeconds(1));
					iteration++;
				}

				ProgressService.CurrentProgress.CheckCancel();

				try
				{
					using (HttpWebResponse response = EltenoRequest.ExecuteRequestOnAnyEltenoServerWithRetry(
						new Uri("/elteno/s/" + _serviceCapability + "/session/open", UriKind.Relative),
						EltenoPrincipal.Current,
						server,
						request =>
						{
							request.Method = "POST";
							EltenoRequest.ApplyTimeOut(request, TimeSpan.FromSeconds(30));
							// A previous session ID is sent back on reopen; on the first open it
							// is null and the header is left out.
							if (sessionId != null)
							{
								request.Headers.Add(CorrelationIdHeader, sessionId);
							}
							request.ContentLength = 0;
						},
						new RetryOptions
						{
							MaxNoOfRetry = GetMaxNumberOfConnectAttempts(),
							RetryDelay = TimeSpan.FromSeconds(DefaultRetryTime),
							CheckCancel = () => ProgressService.CurrentProgress.CheckCancel()
						}))
					{
						// A response without the correlation header leaves sessionId null, which
						// is reported below as a failed open.
						sessionId = GetCorrelationId(response);
						if (UseServiceDirectly)
						{
							serviceDirectUrl = GetServiceDirectUrl(response);
							if (!string.IsNullOrEmpty(serviceDirectUrl))
							{
								Logger.Debug(Localization.FormatInvariant("Using direct service connection to {0} with correlationId {1}", serviceDirectUrl, sessionId));
							}
						}
					}
				}
				catch (WebException ex)
				{
					var statusCode = HttpClient.GetStatusCode(ex);
					// Forbidden gets its own permission message; every other web failure is
					// reported as the service being offline.
					if(statusCode == HttpStatusCode.Forbidden)
					{
						Logger.Error("You do not have permission to execute " + _displayName + " data functions on the server", ex);
						throw ExceptionHelper.SetUserMessage(
							ExceptionHelper.InvalidOperation("Permission denied"),
							Resources.RemoteService_NoPermission, true);
					}
					
					Logger.Error(_displayName + " Service is offline or not responding", ex);
					throw ExceptionHelper.SetUserMessage(
						ExceptionHelper.InvalidOperation(_displayName + " Service is offline or not responding"),
						Resources.RemoteService_OfflineOrNotResponding, true);
				}

				if (sessionId == null)
				{
					Logger.Error("Failed to open session");
					throw ExceptionHelper.SetUserMessage(
						ExceptionHelper.InvalidOperation("Failed to open session"), "Failed to open session", true);
				}
				// Set only after a session ID is known, so a failed open never marks the session
				// as taken.
				sessionInUse = true;

				// NOTE! We enter more than one time. This is typical for a reentrant locking scheme.
				SessionHandle sessionHandle = new SessionHandle(this);
				// Takes the lock a second time so it stays held after the lock block exits;
				// SessionHandle.Dispose must run on the same thread, because ReleaseSession's
				// Monitor.Exit releases exactly this extra entry.
				Monitor.Enter(sessionIdLock);
				return sessionHandle;
			}
		}

		/// <summary>
		/// Logs out and ends the session service and releases resources.
		/// </summary>
		/// <should>Log out</should>
		/// <should>Close the session</should>
		void IDisposable.Dispose()
		{
			DisposeTracker.DisposeAndClear(ref disposeTracker);
			CloseSession();
		}

		private static string GetCorrelationId(WebResponse response)
		{
			if (response == null)
			{
				return null;
			}
			return response.Headers.Get(CorrelationIdHeader);
		}

		private static string GetServiceDirectUrl(WebResponse response)
		{
			if (response == null)
			{
				return null;
			}
			return response.Headers.Get(ServiceDirectUrlHeader);
		}

		/// <summary>
		/// Zero or a negative setting means retry without limit.
		/// </summary>
		private int GetMaxNumberOfConnectAttempts()
		{
			int n = MaxConnectAttempts;
			return n <= 0 ? int.MaxValue : n;
		}

		/// <summary>
		/// Must be called on the thread that took the session, while it still holds the extra lock
		/// entry from StartSession.
		/// </summary>
		private void ReleaseSession()
		{
			Logger.DebugFormat("Releasing session {0}", sessionId);
			sessionInUse = false;
			// Wakes every caller waiting in StartSession so one of them can take the session.
			Monitor.PulseAll(sessionIdLock);
			Monitor.Exit(sessionIdLock);
		}

		private void CloseSession()
		{
			string sessionId;
			lock (sessionIdLock)
			{
				// The ID is copied and cleared under the lock, and the network call runs outside
				// it, so waiting callers are not blocked by the close request.
				sessionId = this.sessionId;
				this.sessionId = null;
				sessionInUse = false; // Could be true after an aborted attempt to open 
			}
			// No close request is sent when offline or when no session was opened.
			if(!string.IsNullOrEmpty(sessionId) && connectivityService.IsOnline)
			{
				try
				{
					Logger.DebugFormat(Localization.InvariantCulture, "Closing session {0}", sessionId);
					using (var closeResponse = EltenoRequest.ExecuteRequestOnAnyEltenoServerWithRetry(new Uri("/elteno/s/" + _serviceCapability + "/session/close", UriKind.Relative), EltenoPrincipal.Current, connectivityService.Server, request =>
					{
						request.Method = "POST";
						request.Headers.Add(CorrelationIdHeader, sessionId);
						request.ContentLength = 0;
					}, null))
					{
						TraceLogger.TraceFormat(Logger, "Closed session {0} returned {1}", sessionId, closeResponse.StatusCode);
					}
				}
				catch (WebException ex)
				{
					// A 410 Gone means the server already ended the session, so it is logged only
					// at debug level; any other failure is logged and ignored so disposal still
					// completes.
					if (HttpClient.GetStatusCode(ex) == HttpStatusCode.Gone)
					{
                        Logger.Debug(string.Format(Localization.InvariantCulture, "Session {0} already closed (close call returned 410 Gone)", sessionId));
					}
					else
					{
						Logger.Info(Localization.FormatInvariant("Closing session {0} failed, continuing", sessionId), ex);
					}
				}
			}
		}

		/// <summary>
		/// Represents a handle to a session. The session is kept open until this instance is discarded.
		/// </summary>
		public class SessionHandle : IDisposable
		{
			private readonly RemoteServiceSessionService service;

			private DisposeTracker disposeTracker = DisposeTrackerLog<SessionHandle>.CreateDisposeTracker();

			public SessionHandle(RemoteServiceSessionService service)
			{
				this.service = service;
			}

			public string CorrelationId
			{
				// Read without the lock; it is valid while the handle is held, because
				// CloseSession is the only other code that clears it.
				get { return service.sessionId; }
			}

			public string ServiceDirectUrl
			{
				get { return service.serviceDirectUrl; }
			}

			public void Dispose()
			{
				DisposeTracker.DisposeAndClear(ref disposeTracker);
				// Releases the lock entry taken in StartSession, letting the next caller take the
				// session.
				service.ReleaseSession();
				GC.SuppressFinalize(this);
			}
		}
	}
}
