/*
 * Base class for a SAP BW client, in-process or out-of-process, that pools operation proxies per
 * connection id. Create picks the implementation, starts logging and returns null if the native
 * API is not installed. Callers pair AcquireProxy with ReturnProxy: a semaphore sized from
 * MaxProxies caps how many proxies are handed out at once, idleProxies and busyProxies, changed
 * under myLock, track each proxy's state, and proxyMap records which proxies opened a session for
 * a connection id. Exit disconnects all proxies before the subclass's ExitCore, while Dispose
 * disposes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using log4net;
using log4net.Core;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using Elteno.Dxp.Data.Adapters.SapBw.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw {
	internal abstract class SapBwClient : IDisposable {
		private static readonly ILog Logger = LogManager.GetLogger(typeof(SapBwClient));

		internal const string BapiLibPathEnvironmentVariable = "DXP_NWRFCSDKLIB";

		internal delegate void ExitedClientEventHandler(object sender, EventArgs args);

		internal event ExitedClientEventHandler OnExitedClient;

		private readonly object myLock = new object();

		/// <summary>
		/// Maps a connection id from GetConnectionId to the proxies that opened a session for it; a
		/// new set is added only after a connection opens successfully.
		/// </summary>
		private readonly Dictionary<string, HashSet<SapBwClientOperationProxy>>
			proxyMap = new Dictionary<string, HashSet<SapBwClientOperationProxy>>();
		/// <summary>
		/// Moves between these two sets happen under myLock; a proxy handed to a caller sits in
		/// busyProxies until ReturnProxy puts it back in idleProxies.
		/// </summary>
		private readonly HashSet<SapBwClientOperationProxy> busyProxies = new HashSet<SapBwClientOperationProxy>();
		private readonly HashSet<SapBwClientOperationProxy> idleProxies = new HashSet<SapBwClientOperationProxy>();
		/// <summary>
		/// Counts free hand-out slots: AcquireProxy takes one before touching the pool and
		/// BecomeIdle gives it back.
		/// </summary>
		private readonly Semaphore idleProxiesLeft;

		internal ConnectionMappings ConnectionMappings { get; } = new ConnectionMappings();

		internal abstract string ClientId { get; }

		volatile bool valid = true;

		internal bool IsValid {
			get {
				lock (myLock) {
					return valid;
				}
			}
			set {
				lock (myLock) {
					valid = value;
				}
			}
		}

		private bool disposed;

		private volatile bool exited;

		internal bool IsExited {
			get {
				lock (myLock) {
					return exited;
				}
			}
			set {
				lock (myLock) {
					exited = value;
				}
			}
		}

		internal DateTime ExpiryTime { get; set; }

		protected SapBwClient() {
			// Guarantees at least one slot; for example MaxProxies 0 or -3 gives a semaphore with
			// count and maximum 1.
			var maxProxies = Math.Max(Settings.Default.MaxProxies, 1);
			idleProxiesLeft = new Semaphore(maxProxies, maxProxies);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~SapBwClient() {
			Dispose(false);
		}

		internal static SapBwClient Create(int operationTimeout) {
			SapBwClient sapBwClient = SapBwClientManager.IsSabBwClientInProcess ?
				(SapBwClient)InProcessSapBwClient.Create(SapBwClientManager.BapiNativeInterface) :
				OutOfProcessSapBwClient.Create();
			// Logging is started before IsApiInstalled runs; a client whose check fails is
			// disposed and null is returned, so callers must handle null.
			sapBwClient.StartLogging();
			if (sapBwClient.IsApiInstalled(operationTimeout)) {
				if (Logger.IsDebugEnabled) {
					Logger.Debug("Started SapBwClient " + sapBwClient.ClientId);
					// The version query is only made when debug logging is on.
					sapBwClient.LogSapBwVersion(operationTimeout);
				}

				return sapBwClient;
			} else {
				Logger.Debug("Unable to start SapBwClient");
				sapBwClient.Dispose();
				return null;
			}
		}

		#region Abstract Methods

		protected abstract SapBwClientOperationProxy CreateSapBwClientOperationProxy();

		protected abstract void CacheMetadataCore(long connectionHandle, string catalogName, string cubeName,
			string keyDate, Internal.Transfer.CubeMetadata metadata);

		protected abstract void ExitCore();

		protected abstract bool ConfigureNativeLoggingCore(LogLevelEnum defaultLogLevel, Dictionary<string, LogLevelEnum> logLevelConfiguration, int operationTimeout);

		protected abstract void StartLogging();

		protected abstract bool PropagateSettingsCore(int operationTimeout, int pipeConnectTimeout, int terminateProcessDelay, int connectionIdleTime);

		protected abstract bool IsApiInstalled(int operationTimeout);

		protected abstract void LogSapBwVersion(int operationTimeout);

		#endregion

		internal static bool SetUp() {
			if (SapBwClientManager.IsSabBwClientInProcess)
				return true;
			return OutOfProcessSapBwClient.SetUpClient();
		}

		internal static string GetConnectionId(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings) {
			return connectionSettings.CreateConnectionId(authenticationSettings);
		}

		internal void Exit() {
			try {
				// Both sets are walked inside one try, so an exception from any Disconnect skips
				// the proxies after it; ExitCore still runs afterwards.
				foreach (var proxy in idleProxies) {
					proxy.Disconnect();
				}
				foreach (var proxy in busyProxies) {
					proxy.Disconnect();
				}
			}
			catch (Exception e) {
				Logger.Warn("Exit: Proxy dispose error for SapBwClient#" + ClientId, e);
			}

			ExitCore();
		}

		/// <summary>
		/// Get an idle OperationProxy for the SAP connection. If the connection did not exist before, creates one.
		/// The lifecycle of OperationProxy is that after use (Acquire, use it, and finally Release), never Dispose it directly. Only client disposal controls OP disposal.
		/// </summary>
		/// <param name="connectionSettings"> The connection settings</param>
		/// <param name="authenticationSettings"> The authentication settings </param>
		/// <param name="operationProxy"> The out parameter that represents an idle OP</param>
		/// <param name="error"> A DataAdapterMethodError instance if applicable, otherwise null</param>
		internal bool AcquireProxy(SapBwConnectionSettings connectionSettings,
			AdapterCredentialsValue authenticationSettings, out SapBwClientOperationProxy operationProxy,
			out DataAdapterMethodError error) {
			string connectionId = GetConnectionId(connectionSettings, authenticationSettings);
			if (Logger.IsDebugEnabled) {
				Logger.Debug("SapBwClient#" + ClientId + ": Acquire waits");
			}

			// Blocks with no timeout until a slot is free; each successful acquisition must be
			// matched by ReturnProxy to free the slot again.
			idleProxiesLeft.WaitOne();

			if (Logger.IsDebugEnabled) {
				Logger.Debug("SapBwClient#" + ClientId + ": Acquire entered");
			}

			SapBwClientOperationProxy pendingProxy = null;
			// Set once a failure path has already given the slot back, directly or through
			// BecomeIdle, so the catch below does not release it a second time.
			bool slotSettled = false;
			try {
				// no other thread will try to acquire or return proxies
				lock (myLock) {
					// find existent proxies for the same (session)
					bool hasExistentSession = proxyMap.TryGetValue(connectionId, out var proxies);

					// Each idle proxy of this session is moved to busy, then returned if valid;
					// invalid ones are disposed and removed from both state sets, and busy proxies
					// of the session are skipped.
					if (hasExistentSession) {
						var invalidProxies = new List<SapBwClientOperationProxy>();
						foreach (var proxy in proxies) {
							if (idleProxies.Contains(proxy)) {
								BecomeBusy(proxy);
								if (proxy.IsValid()) {
									operationProxy = proxy;
									error = null;
									return true;
								} else {
									// remove the invalid proxy
									if (!proxy.IsDisposed) {
										proxy.Dispose();
									}

									busyProxies.Remove(proxy);
									idleProxies.Remove(proxy);
									invalidProxies.Add(proxy);
								}
							}
						}

						// Invalid proxies leave the session set only after the loop, because a
						// HashSet cannot be modified while it is being enumerated.
						proxies.ExceptWith(invalidProxies);
					}

					// Reached when the session has no usable idle proxy; this may take an idle
					// proxy from another connection id, which then also joins this id's set, or
					// create a new one.
					var newIdleProxy = GetOrCreateIdleProxy();

					// Creation returned null, so the slot taken by WaitOne is given back here; a
					// SemaphoreFullException from that release is only logged.
					if (newIdleProxy == null) {
						// creation of so many client proxies failed, return idleProxiesLeft and may throw SemaphoreFullException quietly
						slotSettled = true;
						try {
							idleProxiesLeft.Release();
						} catch (SemaphoreFullException e) {
							Logger.Warn("idleProxiesLeft is full", e);
						}
						operationProxy = null;
						error = DataAdapterMethodError.CreateConnectionUnknownError(Resources.FailedToCreateSapBwConnection);
						return false;
					}

					pendingProxy = newIdleProxy;
					// now open the session connection in the grabbed client proxy
					if (!newIdleProxy.TryOpenConnection(connectionSettings, authenticationSettings,
						out var connectionHandle, out error)) {
						slotSettled = true;
						BecomeIdle(newIdleProxy);
						operationProxy = null;
						return false; // error set by TryOpenConnection
					}

					// don't create and register the proxy set until TryOpenConnection succeeds
					if (!hasExistentSession) {
						proxies = new HashSet<SapBwClientOperationProxy>();
						proxyMap[connectionId] = proxies;
					}

					proxies.Add(newIdleProxy);
					// Records the handle that CacheMetadata later looks up for this connection id.
					AssociateConnection(connectionId, connectionHandle);

					operationProxy = newIdleProxy;
					error = null;
					return true;
				}
			} catch {
				if (!slotSettled) {
					if (pendingProxy != null) {
						BecomeIdle(pendingProxy);
					} else {
						idleProxiesLeft.Release();
					}
				}
				throw;
			} finally {
				if (Logger.IsDebugEnabled) {
					Logger.Debug("SapBwClient#" + ClientId + ": Acquire returns");
				}
			}
		}

		internal void ReturnProxy(SapBwClientOperationProxy operationProxy) {
			BecomeIdle(operationProxy);
		}

		internal bool ConfigureNativeLogging(IDictionary<string, Level> sapBwLoggerConfiguration, int operationTimeout) {
			var dict = new Dictionary<string, LogLevelEnum>();

			// Stops at the first logger whose level cannot be mapped, so nothing is configured in
			// that case.
			foreach (var logger in sapBwLoggerConfiguration) {
				if (!TryConvertToLogLevel(logger.Value, out var cxxLevel)) {
					Logger.Error("Incorrect log level " + logger.Value + " for " + logger.Key);
					return false;
				}
				dict[logger.Key] = cxxLevel;
			}

			return ConfigureNativeLoggingCore(GetDefaultLogLevel(), dict, operationTimeout);
		}

		private static LogLevelEnum GetDefaultLogLevel() {
			LogLevelEnum maxSeverity = LogLevelEnum.Off;
			// Casts each index from last to first to LogLevelEnum; since every enabled level
			// overwrites maxSeverity, the result is the one at the lowest index that is enabled,
			// or Off when none is.
			uint[] levelValues = (uint[])Enum.GetValues(typeof(LogLevelEnum));
			for (int i = levelValues.Length - 1; i >= 0; --i) {
				var lili = (LogLevelEnum)i;
				CommonMethods.ConvertToLevel(lili, out var netLevel);
				if (Logger.Logger.IsEnabledFor(netLevel)) {
					maxSeverity = lili;
				}
			}

			return maxSeverity;
		}

		/// <summary>
		/// Maps each log4net level by equality; any other level, custom ones included, yields Off
		/// and false, which makes ConfigureNativeLogging fail.
		/// </summary>
		private static bool TryConvertToLogLevel(Level level, out LogLevelEnum cxxLevel) {
			if (level == Level.Trace) {
				cxxLevel = LogLevelEnum.Trace;
			} else if (level == Level.Debug) {
				cxxLevel = LogLevelEnum.Debug;
			} else if (level == Level.Info) {
				cxxLevel = LogLevelEnum.Info;
			} else if (level == Level.Warn) {
				cxxLevel = LogLevelEnum.Warning;
			} else if (level == Level.Error) {
				cxxLevel = LogLevelEnum.Error;
			} else if (level == Level.Fatal) {
				cxxLevel = LogLevelEnum.Fatal;
			} else if (level == Level.Off) {
				cxxLevel = LogLevelEnum.Off;
			} else {
				cxxLevel = LogLevelEnum.Off;
				return false;
			}

			return true;
		}

		internal bool PropagateSettings() {
			var operationTimeoutInMinutes = Settings.Default.OperationTimeout;
			// Converts minutes from settings to milliseconds, treating anything within 1e-9 of
			// zero as 0; e.g. 1.5 minutes gives 1.5 * 60 * 1000 = 90000 ms.
			var operationTimeoutInMilliSeconds = Math.Abs(operationTimeoutInMinutes) < 0.000000001 ? 0 :
				(int)Math.Round(operationTimeoutInMinutes * 60 * 1000);
			return PropagateSettingsCore(operationTimeoutInMilliSeconds,
										 Settings.Default.PipeConnectTimeout,
										 Settings.Default.TerminateProcessDelay,
										 Settings.Default.SapBwConnectionIdleTime);
		}

		private void AssociateConnection(string connectionId, long connectionHandle) {
			ConnectionMappings[connectionId] = connectionHandle;
		}

		private SapBwClientOperationProxy GetOrCreateIdleProxy() {
			// A proxy returned from here is already in busyProxies; a null from
			// CreateSapBwClientOperationProxy is passed through so AcquireProxy can report the
			// failure.
			if (idleProxies.Count == 0) {
				var newProxy = CreateSapBwClientOperationProxy();
				if (newProxy != null) {
					busyProxies.Add(newProxy);
				}
				return newProxy;
			} else {
				// just pick the earliest ready idle proxy
				var idleProxy = idleProxies.First();
				idleProxies.Remove(idleProxy);
				busyProxies.Add(idleProxy);
				return idleProxy;
			}
		}

		private void BecomeIdle(SapBwClientOperationProxy proxy) {
			// Monitor locks are reentrant, so calling this while AcquireProxy already holds myLock
			// works.
			lock (myLock) {
				if (Logger.IsDebugEnabled) {
					Logger.Debug("SapBwClient#" + ClientId + ":" + proxy.LogId + " becomes idle");
				}

				busyProxies.Remove(proxy);
				idleProxies.Add(proxy);
			}

			try {
				// Released outside the lock; a SemaphoreFullException, raised when releases
				// outnumber waits, is logged and rethrown.
				idleProxiesLeft.Release();
			} catch (SemaphoreFullException e) {
				Logger.Error("idleProxiesLeft is full for SapBwClient#" + ClientId, e);
				throw;
			}
		}

		private void BecomeBusy(SapBwClientOperationProxy proxy) {
			lock (myLock) {
				if (Logger.IsDebugEnabled) {
					Logger.Debug("SapBwClient#" + ClientId + ":" + proxy.LogId + " becomes busy");
				}

				idleProxies.Remove(proxy);
				busyProxies.Add(proxy);
			}
		}

		internal void CacheMetadata(string connectionId, string catalogName, string cubeName, Internal.Transfer.CubeMetadata metadata) {
			if (Logger.IsDebugEnabled) {
				Logger.Debug($"Caching metadata for [{catalogName}].[{cubeName}] in SapBwClient#{ClientId}");
			}
			// Uses the handle stored by AcquireProxy for this id; the key date is passed as null.
			var connectionHandle = ConnectionMappings[connectionId];
			CacheMetadataCore(connectionHandle, catalogName, cubeName, null, metadata);
		}

		protected virtual void Dispose(bool disposing) {
			// The disposing flag is not consulted, so Dispose and the finalizer run the same
			// steps.
			if (disposed)
				return;

			try {
				// The semaphore is disposed before the proxies; an exception is logged and skips
				// the remaining steps, yet disposed is still set so a second call does nothing.
				idleProxiesLeft.Dispose();
				foreach (var proxy in idleProxies) {
					proxy.Dispose();
				}

				idleProxies.Clear();

				foreach (var proxy in busyProxies) {
					proxy.Dispose();
				}

				busyProxies.Clear();
			}
			catch (Exception e) {
				Logger.Warn("An exception was thrown when disposing SapBwClient process " + ClientId, e);
			}
			disposed = true;
		}

		protected void NotifyExitedClient() {
			// The exit event is raised only while the client is still marked valid.
			if (IsValid) {
				OnExitedClient?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
