/*
 * Keeps one shared server connection open on demand and rebuilds it after the client side closes
 * it. Connect serialises opening under connectingLock, so concurrent callers wait for a single
 * attempt and then share its connection or its exception. After each new connection it reopens
 * every continuous query held in the queries bag. RetryConnect runs a single background loop with
 * growing delays that calls Connect until it succeeds or meets an error that GetTemporaryError
 * does not treat as temporary. Dispose sets isClosed, which makes waiting and later Connect calls
 * return null.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using DraraNor.LiveView.API;
using ITable = DraraNor.LiveView.API.ITable;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	internal sealed class AutoReconnectingLdmConnection : IDraraNorLdmConnection, IDisposable
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(AutoReconnectingLdmConnection));
		private readonly SharedConnectionKey key;
		/// <summary>
		/// connectingLock guards connection, connectException, isConnecting and isClosed, and is
		/// the monitor Connect waits on; retryingLock guards only isRetrying.
		/// </summary>
		private readonly object connectingLock = new object(), retryingLock = new object();
		private readonly StreamingQueryRegistry registry;
		private bool isConnecting, isClosed, isRetrying;
		private ILiveViewConnection connection;
		/// <summary>
		/// Failure of the most recent open attempt, rethrown to callers that waited on that
		/// attempt; set back to null after a successful attempt.
		/// </summary>
		private LiveViewException connectException;
		private readonly ConnectionConfig config;
		private readonly IThreadSettings threadSettings;
		private readonly DataAdapterAuthenticationMethod authenticationMethod;
		/// <summary>
		/// Continuous queries to reopen after each new connection, including ones added while the
		/// server could not be reached.
		/// </summary>
		private readonly ConcurrentBag<QueryWrapper> queries;

		public AutoReconnectingLdmConnection(DraraNorLdmConnectionConfig config, StreamingQueryRegistry registry)
		{
			this.registry = registry;
			queries = new ConcurrentBag<QueryWrapper>();
			key = config.SharingKey;
			threadSettings = config.ThreadSettings;
			authenticationMethod = config.AuthenticationMode;
			this.config = config.CreateConfig();
			// Open and close notifications arrive through HandleConnectionEvent, which drives the
			// counters, the registry and automatic reconnects.
			this.config.ConnectionEvent += HandleConnectionEvent;
		}

		public void TestConnection()
		{
			Connect();
		}

		public IDraraNorLdmQuery ExecuteQuery(QueryConfig queryConfig, EventBasedQueryResult result, Action<DataAdapterMethodError> onTemporaryConnectError)
		{
			var query = new QueryWrapper(queryConfig, result);
			// Queries that are not SNAPSHOT_AND_CONTINUOUS are opened once and never tracked, so
			// they are not reopened after a reconnect, and connection exceptions reach the caller.
			if (queryConfig.QueryType != QueryConfig.QueryTypes.SNAPSHOT_AND_CONTINUOUS)
			{
				var openConnection = Connect();
				// Connect returns null after Dispose; the wrapper is then returned unopened.
				if (openConnection != null)
				{
					query.OpenQuery(openConnection);
				}

				return query;
			}

			try
			{
				TraceLogger.Trace(Logger, "Connecting...");
				ILiveViewConnection openConnection = Connect();

				// OpenQuery returns false for a permanently closed wrapper, so such a query is not
				// tracked.
				if (openConnection != null && query.OpenQuery(openConnection))
				{
					queries.Add(query);
				}
			}
			catch (LiveViewException e)
			{ 
				// Only temporary connection errors go to the callback; anything else is rethrown
				// unchanged. The query is still tracked, so it is reopened once the background
				// retry's Connect succeeds.
				var reportedError = GetTemporaryError(e);
				if (reportedError == null)
				{
					throw;
				}

				queries.Add(query);
				onTemporaryConnectError(reportedError);
				RetryConnect();
			}

			return query;
		}

		public IEnumerable<ITable> ListTables(bool includeSysTables)
		{
			ILiveViewConnection openConnection = Connect();
			if (openConnection == null)
			{
				return Array.Empty<ITable>();
			}

			return openConnection.ListTables(includeSysTables);
		}

		private void HandleConnectionEvent(object o, ConnectionEventArgs e)
		{
			// Any event that is neither CLOSED_CLIENT nor CLOSED_SERVER counts as an opened
			// connection for the counters and the registry.
			var isClientClosed = e.EventType == ConnectionEventArgs.ConnectionEventType.CLOSED_CLIENT;
			var isServerClosed = e.EventType == ConnectionEventArgs.ConnectionEventType.CLOSED_SERVER;

			if (isClientClosed || isServerClosed)
			{
				CorePerformanceCounters.Data.DecrementStreamingDataAdapterConnectionCount();
				registry?.OnConnectionClosed();
			}
			else
			{
				CorePerformanceCounters.Data.IncrementStreamingDataConnectionCount();
				registry?.OnConnectionOpened();
			}

			// Only a client-side close triggers reconnecting; a server-side close only updates the
			// counters.
			if (!isClientClosed)
			{
				return;
			}

			lock (connectingLock)
			{
				// Dropping the cached connection forces the next Connect to open a new one; after
				// Dispose, isClosed stops the reconnect here.
				connection = null;
				if (isClosed)
				{
					return;
				}
			}

			Logger.DebugFormat("Lost connection '{0}'. Will reconnect.", key);
			RetryConnect();
		}

		private void RetryConnect()
		{
			// isRetrying lets only one retry loop run at a time; a second caller returns at once
			// and relies on the running loop.
			lock (retryingLock)
			{
				if (isRetrying)
				{
					return;
				}

				isRetrying = true;
			}

			// LongRunning hints the scheduler to give this sleeping loop its own thread instead of
			// holding a pool thread.
			Task.Factory.StartNew(
				() =>
				{
					// Each temporary failure adds ten seconds to the delay, capped at sixty: waits
					// are 10, 20, 30, 40, 50, 60, 60 seconds and so on.
					int delaySeconds = 10;
					do
					{
						if (delaySeconds > 0)
						{
							TraceLogger.TraceFormat(Logger, "Connecting in {0} second(s).", delaySeconds);
							Thread.Sleep(delaySeconds * 1000);
						}

						try
						{
							TraceLogger.Trace(Logger, "Connecting...");
							CorePerformanceCounters.Data.IncrementDraraNorTryReconnectCount();
							// Connect returns null without throwing once disposed, and that also
							// ends the loop.
							Connect();
							break;
						}
						catch (LiveViewException connectionRefusedException)
						{
							var reportedError = GetTemporaryError(connectionRefusedException);
							if (reportedError == null)
							{
								// A permanent or unrecognised error ends retries; tracked queries
								// stay unopened until some later Connect succeeds.
								break;
							}

							delaySeconds = Math.Min(60, delaySeconds + 10);
						}
					}
					while (true);

					lock (retryingLock)
					{
						isRetrying = false;
					}
				},
				TaskCreationOptions.LongRunning
			);
		}

		/// <summary>
		/// Returns the error if it is (probably) not permanent and this connection should keep trying to connect, otherwise <see langword="null"/>.
		/// </summary>
		/// <param name="ex">The exception that was thrown when trying to connect.</param>
		private DataAdapterMethodError GetTemporaryError(LiveViewException ex)
		{
			// Every failure is logged as an error before it is classified, including each failed
			// query reopen in Connect.
			Logger.Error("An error occurred when trying to connect to server '" + this.config.URI.HostName + "'.", ex);

			DataAdapterMethodError connectionError = null;
			// Classification runs under the thread settings' impersonation. canReconnect is true,
			// so the chosen message says a reconnect follows.
			this.threadSettings.ImpersonateWithNoCheck(() => { connectionError = LdmConnectionError.TryCreateConnectionError(ex, new LdmConnectionErrorContext(true, authenticationMethod)); });
			if (connectionError == null)
			{
				Logger.Info("Not a connection error. Will not attempt to reconnect.");
				return null;
			}

			if (connectionError.IsIrrevocable())
			{
				Logger.Info("An irrevocable error occurred. Will not attempt to reconnect.");
				return null;
			}

			return connectionError;
		}

		/// <summary>
		/// Returns the open connection if available, otherwise creates a new.
		/// </summary>
		private ILiveViewConnection Connect()
		{
			lock (connectingLock)
			{
				// Records whether an attempt was already running on entry. Only such waiters get
				// the previous attempt's exception rethrown; a caller that finds no attempt
				// running starts a fresh one even if the last one failed.
				bool someOtherThreadWaited = isConnecting;
				// Waits until the running attempt pulses or until Dispose sets isClosed.
				while (isConnecting && !isClosed)
				{
					Monitor.Wait(connectingLock);
				}

				if (isClosed)
				{
					return null;
				}

				if (this.connection != null)
				{
					return this.connection;
				}

				if (this.connectException != null && someOtherThreadWaited)
				{
					throw this.connectException;
				}

				// The slow open runs outside the lock so that Dispose and event handlers are not
				// blocked; isConnecting marks the attempt for other callers.
				isConnecting = true;
			}

			ILiveViewConnection connection = null;
			LiveViewException connectException = null;
			bool closedMeanwhile = false;
			try
			{
				TraceLogger.Trace(Logger, "Opening underlying connection.");

				threadSettings.ImpersonateWithNoCheck(() =>
				{
					connection = config.CreateConnection();
				});
			}
			catch (LiveViewException e)
			{
				TraceLogger.TraceFormat(Logger, "Failed to open connection. Exception code: {0}.", e.Code);
				connectException = e;
				throw;
			}
			finally
			{
				// Publishes the outcome and wakes all waiters whether the open succeeded or threw;
				// a connection opened while Dispose ran is not cached.
				lock (connectingLock)
				{
					closedMeanwhile = isClosed;
					this.connection = closedMeanwhile ? null : connection;
					this.connectException = connectException;
					isConnecting = false;
					Monitor.PulseAll(connectingLock);
				}
			}

			if (closedMeanwhile)
			{
				// A connection that finished opening after Dispose is closed here so it is not
				// left open.
				connection?.Close();
				return null;
			}

			// Re-open the registered queries
			var reconnectedQueries = new List<QueryWrapper>(); 
			// Draining the bag and re-adding afterwards keeps queries whose reopen failed
			// temporarily for a later reconnect. Permanently closed wrappers and queries with
			// permanent failures are dropped.
			while (queries.TryTake(out var query))
			{
				try
				{
					if (query.OpenQuery(connection))
					{
						reconnectedQueries.Add(query);
					}
				}
				catch (LiveViewException e)
				{
					if (GetTemporaryError(e) != null)
					{
						reconnectedQueries.Add(query);
					}
				}
			}

			reconnectedQueries.ForEach(queries.Add);

			return connection;
		}

		public void Dispose()
		{
			ILiveViewConnection temp;
			// Marks the object closed and wakes waiters under the lock; the close call itself runs
			// outside it.
			lock (connectingLock)
			{
				temp = connection;
				connection = null;
				isClosed = true;
				Monitor.PulseAll(connectingLock);
			}

			if (temp != null)
			{
				temp.Close();
				Logger.DebugFormat("Closed underlying connection '{0}'.", key);
			}
			else
			{
				Logger.DebugFormat("No underlying connection to close for '{0}'.", key);
			}
		}

		/// <summary>
		/// Holds a query's configuration so that it can be executed again on a new connection;
		/// lock(this) keeps swaps of the live IQuery and the closed flag consistent.
		/// </summary>
		private sealed class QueryWrapper : IDraraNorLdmQuery
		{
			private bool closed;
			private IQuery query;
			private readonly QueryConfig config;
			private readonly EventBasedQueryResult result;

			public QueryWrapper(QueryConfig config, EventBasedQueryResult result)
			{
				this.config = config;
				this.result = result;
			}

			/// <summary>
			/// A non-permanent close only stops the current query. A permanent close also makes
			/// later OpenQuery calls return false, so reconnects skip the wrapper. The flag is
			/// overwritten, so a later Close(false) allows reopening again.
			/// </summary>
			public void Close(bool permanent)
			{
				IQuery query;
				lock (this)
				{
					query = this.query;
					this.query = null;
					this.closed = permanent;
				}

				CloseQuery(query);
			}

			public bool OpenQuery(ILiveViewConnection connection)
			{
				IQuery oldQuery;
				lock (this)
				{
					if (closed)
					{
						return false;
					}

					oldQuery = query;
					// The new query is started before the old one is closed, and the old one is
					// closed outside the lock; if ExecuteQuery throws, the old query stays in
					// place.
					query = connection.ExecuteQuery(config, result);
				}

				CloseQuery(oldQuery);
				CorePerformanceCounters.Data.IncrementStreamingDataAdapterQueryCount();
				return true;
			}

			private static void CloseQuery(IQuery query)
			{
				// Each close decrements the query counter that OpenQuery incremented.
				if (query != null)
				{
					query.Close();
					CorePerformanceCounters.Data.DecrementStreamingDataAdapterQueryCount();
				}
			}
		}
	}
}
