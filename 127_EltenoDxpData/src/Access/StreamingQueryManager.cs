/*
 * Lets several subscribers share one running streaming query and paces how often each subscriber
 * receives new results. Each call to ExecuteQuery either runs the query directly with the caller's
 * callback or goes through SharedConnectionCollection. That collection finds or creates a
 * reference-counted SharedAdapterConnection for the key, and only the first subscriber on a
 * connection actually runs the query executer. Results go into a SharedStreamingQueryCallback,
 * which keeps the latest result and hands it to one ThrottledStreamingQueryCallback per
 * subscriber. A background thread calls Flush at the refresh interval to deliver pending results
 * once each subscriber's throttle allows. Disposing a returned handle removes that subscriber, and
 * the last one to leave disposes the shared connection.
 */
namespace Elteno.Dxp.Data.Access
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using global::Elteno.Dxp.Data.Access.Adapters;
  using global::Elteno.Dxp.Data.Access.Loader;
  using global::Elteno.Dxp.Data.Access.Modeling;
  using global::Elteno.Dxp.Data.Access.QueryExecution;
  using global::Elteno.Dxp.Data.Access.Query;
  using global::Elteno.Dxp.Data.Cxx;
  using global::Elteno.Dxp.Data.Import;
  using global::Elteno.Dxp.Framework.Services;
  using global::Elteno.Dxp.Internal;
  using global::Elteno.Dxp.Internal.Diagnostics;
  using global::Elteno.Dxp.Internal.Utilities;
  using global::Elteno.Dxp.Internal.Utilities.Collections;
  using global::Elteno.Dxp.Services;
  using global::log4net;

  /// <summary>
  /// The streaming query manager is responsible for sharing child streaming queries. It is also responsible for
  /// refreshing open child queries at the appropriate time interval.
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal sealed class StreamingQueryManager : IDisposableService
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof(StreamingQueryManager));

    /// <summary>
    /// Monitor that guards stopped and wakes the background thread when a connection is added or
    /// the manager is disposed.
    /// </summary>
    private readonly object lockObject = new object();

    private readonly IStreamingDataRefreshInterval refreshInterval;

    private readonly CxxSession cxxSession;

    /// <summary>
    /// Read and written only under lockObject; once set, Run exits and further Dispose calls return
    /// early.
    /// </summary>
    private bool stopped;

    private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
    private readonly Thread backgroundWorker;

    private readonly SharedConnectionCollection openConnections;

    /// <summary>
    /// Initializes the StreamingQueryManager.
    /// </summary>
    /// <param name="cxxSession">The Cxx session that the StreamingQueryManager will use for reporting diagnostics.</param>
    /// <param name="refreshInterval">
    /// The time, in milliseconds, that should elapse between each attempt to update the open queries.
    /// </param>
    public StreamingQueryManager(CxxSession cxxSession, IStreamingDataRefreshInterval refreshInterval)
    {
      this.cxxSession = cxxSession;
      this.openConnections = new SharedConnectionCollection();
      this.refreshInterval = refreshInterval;

      // The worker starts in the constructor and sleeps until the first connection is opened, so
      // every instance owns a live thread until Dispose is called.
      this.backgroundWorker = new Thread(Run) { Name = "Streaming query manager thread" };
      this.backgroundWorker.Start();
    }

    /// <summary>
    /// Executes a streaming query.
    /// </summary>
    /// <param name="query">The query to execute.</param>
    /// <param name="adapterDataSchema">This information is used to key the cache.</param>
    /// <param name="dataAdapter">This information is used to key the cache.</param>
    /// <param name="settings">The streaming data settings to use for the query.</param>
    /// <param name="credentialsInfo">This information is used to key the cache.</param>
    /// <param name="executionContext">The execution context that the query should be executed under.</param>
    /// <param name="queryExecuter">
    /// A function that actually executes the streaming query. The result of the query will, once ready, be fed to
    /// the callback passed as argument to the function.
    /// </param>
    /// <param name="resultCallback">The callback that the streaming results should be fed to.</param>
    /// <param name="triggeredByUser">Indicates if the query was trigger by a user directly or indirectly by a control.</param>
    /// <returns>
    /// A handle to the query. It can be used to terminate the query at a later stage.
    /// </returns>
    public StreamingQueryHandle ExecuteQuery(
      SqlQuery query, AdapterDataSchema adapterDataSchema, DataAdapter dataAdapter,
      StreamingDataSettings settings, CredentialsInfo credentialsInfo, IDataAdapterExecutionContext executionContext,
      StreamingQueryExecuter queryExecuter, StreamingQueryCallback resultCallback, bool triggeredByUser)
    {
      // Sharing needs both the settings flag and adapter support; if either is missing, the query
      // gets a unique key and is never shared.
      bool sharingEnabled = settings.IsSharingEnabled && dataAdapter.Capabilities.SupportsContinuousQuerySharing;

      // The fast path needs no sharing, no throttling and a fixed refresh interval. The executer
      // then feeds the caller's callback directly and bypasses the collection and the background
      // thread.
      if (!sharingEnabled && !settings.IsThrottlingEnabled && !this.refreshInterval.IsDynamic)
      {
        var queryResult = queryExecuter(resultCallback);
        if (!queryResult.Successful)
        {
          var handle = queryResult.Error;
          return new StreamingQueryHandle(handle);
        }

        return new StreamingQueryHandle(queryResult.Content);
      }

      DataAccessCacheKey innerKey;
      if (sharingEnabled)
      {
        var importSettings = executionContext.RequireService<DataImportSettings>();
        innerKey = DataAccessManager.GetStreamingQuerySharingKey(
            settings, importSettings, adapterDataSchema, dataAdapter.TypeIdentifier, dataAdapter, query,
            credentialsInfo.CompatibilityGetAuthenticationMethod(dataAdapter), credentialsInfo.CacheKeyCredentials);
      }
      else
      {
        // A fresh key means the connection is never matched by another caller, but it still gets
        // throttling and periodic flushing.
        innerKey = DataAccessManager.CreateUniqueKey();
      }

      ThrottlingSettings throttleSettings = null;
      DataAccessCacheKey queryGroup = null;
      if (settings.IsThrottlingEnabled)
      {
        // The context may be absent. Jitter then stays 0, and a new Guid goes into the group key,
        // so this query forms a group of its own.
        var queryThrottlingContext = executionContext.GetService<StreamingQueryThrottlingContext>();
        double jitteringFactor = 0.0;
        if (settings.JitterUpdates)
        {
          jitteringFactor = queryThrottlingContext?.JitteringFactor ?? 0.0;
        }

        var userName = EltenoPrincipal.Current?.EltenoIdentity.Name;

        queryGroup = DataAccessManager.GetQueryGroupKey(
          settings, adapterDataSchema, dataAdapter.TypeIdentifier, dataAdapter, query, userName, queryThrottlingContext?.Id ?? Guid.NewGuid());
        // The throttle interval must be above 0 and the jitter must lie in [0, 1], or the
        // ThrottlingSettings constructor rejects them; JitteringFactor comes from
        // Random.NextDouble, which stays inside that range.
        throttleSettings = new ThrottlingSettings(true, settings.ThrottleMilliseconds, jitteringFactor, triggeredByUser);
      }

      return this.ExecuteQuery(
        innerKey, queryGroup, queryExecuter, resultCallback, throttleSettings);
    }

    /// <summary>
    /// Shared entry point. The key decides which callers share a connection, and queryGroup, when
    /// not null, decides which connections are force-flushed together.
    /// </summary>
    public StreamingQueryHandle ExecuteQuery(
      DataAccessCacheKey key, DataAccessCacheKey queryGroup, StreamingQueryExecuter queryExecuter,
      StreamingQueryCallback resultCallback, ThrottlingSettings throttleSettings)
    {
      // A null value becomes disabled settings, so GetNextUpdate returns the current time and
      // FlushRelatedQueries is false.
      throttleSettings = throttleSettings ?? new ThrottlingSettings(false, 0, 0.0, false);
      Logger.DebugFormat("Executing query '{0}'. Throttling: {1}.", key, throttleSettings);
      var result = this.openConnections.OpenConnection(
        this.cxxSession, key, queryGroup, queryExecuter, resultCallback, throttleSettings);
      // The pulse comes after OpenConnection has added the connection, so a Run loop waiting on an
      // empty collection wakes and sees a count above zero.
      lock (this.lockObject)
      {
        Monitor.Pulse(this.lockObject);
      }
      return result;
    }

    /// <summary>
    /// Only the first call does any work. Setting stopped, cancelling and pulsing make Run leave
    /// Monitor.Wait or the delay. The token source is disposed only after Join, once Run can no
    /// longer use its token.
    /// </summary>
    public void Dispose()
    {
      lock (this.lockObject)
      {
        if (this.stopped)
        {
          Logger.Debug("Already disposed.");
          return;
        }

        this.stopped = true;
        this.cancellationTokenSource.Cancel();
        Monitor.Pulse(this.lockObject);
      }

      Logger.Debug("Waiting for background thread to finish.");
      this.backgroundWorker.Join();

      this.cancellationTokenSource.Dispose();

      // Any connection still listed here belongs to handles that were not disposed; the log only
      // reports them and leaves them open.
      if (Logger.IsDebugEnabled)
      {
        var connections = this.openConnections.GetConnectionIdentifiers();
        if (connections.Any())
        {
          Logger.DebugFormat("The following connections are still open: {0}.", string.Join(", ", connections));
        }
      }

      Logger.Debug("Disposed.");
    }

    /// <summary>
    /// Loop of the background thread: sleep while there are no connections, flush every connection,
    /// then wait one refresh interval. The interval is read again on each pass, so a dynamic
    /// interval takes effect on the next cycle.
    /// </summary>
    private void Run()
    {
      var token = this.cancellationTokenSource.Token;
      while (true)
      {
        try
        {
          lock (this.lockObject)
          {
            // The count is checked again after each wake-up, because a pulse can arrive while
            // connections are still absent or after they have all been closed again.
            while (!this.stopped && this.openConnections.Count == 0)
            {
              Monitor.Wait(this.lockObject);
            }
          }

          // Throws once Dispose has cancelled the token, which lands in the catch below and ends
          // the loop without flushing again.
          token.ThrowIfCancellationRequested();

          this.openConnections.Flush();

          Task.Delay(this.refreshInterval.DelayMilliseconds, token).Wait(token);
        }
        catch (OperationCanceledException)
        {
          Logger.Debug("Canceled.");
          break;
        }
      }
    }

    /// <summary>
    /// Holds shared connections by key and by query group. All map changes happen under a lock on
    /// the collection itself, and calls into connections run after that lock is released.
    /// </summary>
    private sealed class SharedConnectionCollection
    {
      private readonly IDictionary<DataAccessCacheKey, SharedAdapterConnection> connections;

      // Tracks connections by their share key and their sharing group ID.
      // If a new connection is created, it will be added to its sharing group. It will remain in the group until it is closed.
      // This enables it to be closed by connection peers (throttling).
      private readonly IDictionary<DataAccessCacheKey, Dictionary<Guid, SharedAdapterConnection>> connectionsByGroup;

      public SharedConnectionCollection()
      {
        this.connections = new Dictionary<DataAccessCacheKey, SharedAdapterConnection>();
        this.connectionsByGroup = new Dictionary<DataAccessCacheKey, Dictionary<Guid, SharedAdapterConnection>>();
      }

      public int Count
      {
        // Read by Run under lockObject, but this lock is what protects the dictionary.
        get { lock (this) return this.connections.Count; }
      }

      public List<Guid> GetConnectionIdentifiers()
      {
        lock (this)
        {
          return this.connections.Values.Select(c => c.ConnectionId).ToList();
        }
      }

      /// <summary>
      /// Lookup or creation, group registration and IncRef all happen under one lock, so a handle
      /// being released at the same time cannot drop the count to zero and remove the connection
      /// between the lookup and the increment.
      /// </summary>
      public StreamingQueryHandle OpenConnection(
        CxxSession cxxSession, DataAccessCacheKey key, DataAccessCacheKey queryGroup, StreamingQueryExecuter queryExecuter,
        StreamingQueryCallback resultCallback, ThrottlingSettings throttleSettings)
      {
        SharedAdapterConnection connection;
        lock (this)
        {
          if (!this.connections.TryGetValue(key, out connection))
          {
            connection = new SharedAdapterConnection(cxxSession);
            this.connections[key] = connection;
          }

          if (queryGroup != null)
          {
            if (!this.connectionsByGroup.TryGetValue(queryGroup, out var queryGroupConnections))
            {
              queryGroupConnections = this.connectionsByGroup[queryGroup] = new Dictionary<Guid, SharedAdapterConnection>();
            }
            // Keyed by ConnectionId, so adding the same connection twice to a group leaves a
            // single entry.
            queryGroupConnections[connection.ConnectionId] = connection;
          }

          connection.IncRef();
        }

        // No-op by default. Only throttled callers in a group that asked for related flushes make
        // their first delivery flush the whole group.
        Action onInitialResult = delegate { };
        if (throttleSettings.FlushRelatedQueries && queryGroup != null)
        {
          // If this connection is one of potentially several subscribers to a single query
          // source, then we want to flush any connection that throttle-enabled connection
          // groups are associated with. Otherwise you might have consumers with long throttles
          // that are dependent on connections with short throttles, leading to
          // severely slower updates.
          onInitialResult = ()=> this.ForceFlushGroup(queryGroup);
        }

        // Runs outside the collection lock; the connection takes its own lock and may call the
        // query executer.
        var handle = connection.ExecuteQuery(queryGroup, queryExecuter, resultCallback, throttleSettings, onInitialResult);
        var disposable = new DisposableCollection();
        // Releasing a handle first removes the subscriber's callback and then drops one reference.
        // At zero, the connection leaves both maps, and an empty group is removed too.
        disposable.Add(() =>
        {
          handle.Dispose();
          bool removeConnection = false;
          lock (this)
          {
            if (connection.DecRef() == 0)
            {
              this.connections.Remove(key);
              if (queryGroup != null && this.connectionsByGroup.TryGetValue(queryGroup, out var queryGroupConnections))
              {
                queryGroupConnections.Remove(connection.ConnectionId);
                if (queryGroupConnections.Count == 0)
                {
                  this.connectionsByGroup.Remove(queryGroup);
                }
              }

              removeConnection = true;
            }
          }

          // Dispose runs outside the collection lock, so closing the underlying query does not
          // block other callers that open or flush connections.
          if (removeConnection)
          {
            connection.Dispose();
          }
        });

        // The handle carries any error from the first execution, but it still holds a reference,
        // so callers must dispose it even when the query failed.
        return new StreamingQueryHandle(handle.Error, disposable);
      }

      /// <summary>
      /// Copies the group's connections under the lock and flushes them after releasing it. An
      /// unknown or already removed group is ignored.
      /// </summary>
      private void ForceFlushGroup(DataAccessCacheKey group)
      {
        List<SharedAdapterConnection> connections;
        lock (this)
        {
          if (!this.connectionsByGroup.TryGetValue(group, out var groupConnections))
          {
            return;
          }

          connections = groupConnections.Values.ToList();
        }

        connections.ForEach(c => c.ForceFlush(group));
      }

      /// <summary>
      /// Called from the background thread on every cycle; the snapshot lets connections be added
      /// or removed while the flush runs.
      /// </summary>
      public void Flush()
      {
        List<SharedAdapterConnection> connections;
        lock (this)
        {
          connections = this.connections.Values.ToList();
        }

        connections.ForEach(c => c.Flush());
      }
    }

    /// <summary>
    /// One underlying query shared by all subscribers of one key. refCount follows the collection's
    /// handles and is changed under the collection lock. callbackCount follows registered callbacks
    /// under this object's lock.
    /// </summary>
    private sealed class SharedAdapterConnection : IDisposable
    {
      private int callbackCount;
      private int refCount;

      private readonly SharedStreamingQueryCallback callbacks;
      private readonly Guid connectionId;

      /// <summary>
      /// Null until the first successful execution, and null again after the query is closed
      /// externally or the connection is disposed.
      /// </summary>
      private IDisposable connection;

      public SharedAdapterConnection(CxxSession cxxSession)
      {
        this.connectionId = Guid.NewGuid();
        this.callbacks = new SharedStreamingQueryCallback(cxxSession, this.OnExternalQueryClosed);
      }

      public Guid ConnectionId => this.connectionId;

      public void IncRef()
      {
        CorePerformanceCounters.Data.IncrementSharedStreamingDataConnectionRefCount();
        Interlocked.Increment(ref this.refCount);
      }

      public int DecRef()
      {
        CorePerformanceCounters.Data.DecrementSharedStreamingDataConnectionRefCount();
        return Interlocked.Decrement(ref this.refCount);
      }

      /// <summary>
      /// The callback is registered before the executer runs, so the shared callback already
      /// includes it when the first data arrives. Only a subscriber that finds no running query
      /// executes it, and this happens under this connection's lock.
      /// </summary>
      public StreamingQueryHandle ExecuteQuery(
        DataAccessCacheKey group, StreamingQueryExecuter queryExecuter, StreamingQueryCallback callback,
        ThrottlingSettings throttleSettings, Action onInitialResult)
      {
        Guid callbackId;
        lock (this)
        {
          callbackId = Guid.NewGuid();
          this.callbackCount++;
          Logger.DebugFormat("Opening shared connection '{0}' with callback ID '{1}' (callback count: {2}).", this.connectionId, callbackId, this.callbackCount);

          var throttledCallback = this.callbacks.Add(callbackId, group, callback, throttleSettings, onInitialResult);

          var result = new DisposableCollection();
          result.Add(() => this.RemoveCallback(callbackId));

          if (this.connection == null)
          {
            var queryResult = queryExecuter(this.callbacks);
            if (!queryResult.Successful)
            {
              // On failure, connection stays null, so the next subscriber runs the executer again.
              // The returned disposable still removes this callback.
              return new StreamingQueryHandle(queryResult.Error, result);
            }

            this.connection = queryResult.Content;
          }
          else
          {
            // A later subscriber gets the latest shared result at once: the new wrapper's initial
            // flag bypasses the throttle. If no result has arrived yet, nothing is sent.
            throttledCallback.Flush(false);
          }

          return new StreamingQueryHandle(result);
        }
      }

      public void Flush()
      {
        this.callbacks.Flush();
      }

      public void ForceFlush(DataAccessCacheKey group)
      {
        this.callbacks.ForceFlush(group);
      }

      public void Dispose()
      {
        IDisposable connection;
        lock (this)
        {
          // Fails if callbacks are still registered. The collection disposes only after the
          // reference count reaches zero, and each release removes its callback before that.
          Robustness.Validate(this.callbackCount == 0, "There are still open handles.");
          connection = this.connection;
          this.connection = null;
          this.callbacks.Dispose();
        }
        connection?.Dispose();
      }

      /// <summary>
      /// Invoked through the shared callback when the query ends on its own. Clearing the field
      /// makes the next ExecuteQuery run the executer again, and the old query is disposed outside
      /// the lock.
      /// </summary>
      private void OnExternalQueryClosed()
      {
        IDisposable connection;
        lock (this)
        {
          connection = this.connection;

          this.connection = null;
        }

        connection?.Dispose();
      }

      private void RemoveCallback(Guid callbackId)
      {
        lock (this)
        {
          this.callbackCount--;
          Logger.DebugFormat("Removing callback '{0}' from shared connection '{1}' (new count: {2}).", callbackId, this.connectionId, this.callbackCount);

          this.callbacks.Remove(callbackId);
        }
      }
    }

    /// <summary>
    /// Receives results from the single underlying query and fans them out. latestResult holds one
    /// reference to the newest result, and each subscriber wrapper holds its own reference to its
    /// pending result.
    /// </summary>
    private sealed class SharedStreamingQueryCallback : StreamingQueryCallback, IDisposable
    {
      private readonly ConcurrentDictionary<Guid, ThrottledStreamingQueryCallback> underlyingCallbacks;
      private readonly CxxSession cxxSession;
      private readonly Action onExternalQueryClosed;

      private SharedStreamingQueryResult latestResult;
      private readonly object latestResultLock = new object();

      public SharedStreamingQueryCallback(CxxSession cxxSession, Action onExternalQueryClosed)
      {
        this.underlyingCallbacks = new ConcurrentDictionary<Guid, ThrottledStreamingQueryCallback>();
        this.cxxSession = cxxSession;
        this.onExternalQueryClosed = onExternalQueryClosed;
      }

      public ThrottledStreamingQueryCallback Add(
        Guid id, DataAccessCacheKey group, StreamingQueryCallback callback, ThrottlingSettings throttleSettings, Action onInitialResult)
      {
        // The reference is taken under latestResultLock, so a concurrent OnDataAvailable cannot
        // release the result before the new wrapper owns it.
        StreamingQueryResult pendingResult;
        lock (this.latestResultLock)
        {
          pendingResult = this.latestResult;
          this.latestResult?.IncRef();
        }

        var callbackWrapper = new ThrottledStreamingQueryCallback(callback, throttleSettings, pendingResult, group, onInitialResult);
        // Callback IDs are fresh Guids, so a duplicate here means the same ID was added twice;
        // Robustness.Validate rejects it.
        Robustness.Validate(this.underlyingCallbacks.TryAdd(id, callbackWrapper), $"Failed to add callback with ID '{id}'.");
        return callbackWrapper;
      }

      public void Remove(Guid id)
      {
        if (this.underlyingCallbacks.TryRemove(id, out var throttledCallback))
        {
          // Releases the wrapper's reference to a result it never delivered.
          throttledCallback.ClearPendingResult();
        }
      }

      public void Flush()
      {
        foreach (var pair in this.underlyingCallbacks)
        {
          pair.Value.Flush(false);
        }
      }

      /// <summary>
      /// Only wrappers whose group equals the given key are flushed, and forceOutOfDate makes them
      /// ignore their next-update time.
      /// </summary>
      public void ForceFlush(DataAccessCacheKey group)
      {
        foreach (var pair in this.underlyingCallbacks)
        {
          var callback = pair.Value;
          if (group.Equals(callback.Group))
          {
            callback.Flush(true);
          }
        }
      }

      /// <summary>
      /// Replaces the latest result and releases the reference to the previous one. The first
      /// result after creation or Dispose is flushed at once to every subscriber, while later
      /// results wait for Flush from the background thread.
      /// </summary>
      public override void OnDataAvailable(StreamingQueryResult streamingQueryResult)
      {
        var sharedResult = new SharedStreamingQueryResult(streamingQueryResult, this.cxxSession);
        bool isInitial;
        lock (this.latestResultLock)
        {
          isInitial = this.latestResult == null;
          this.latestResult?.DecRef();
          this.latestResult = sharedResult;
        }

        foreach (var pair in this.underlyingCallbacks)
        {
          pair.Value.OnDataAvailable(sharedResult);
          if (isInitial)
          {
            pair.Value.Flush(false);
          }
        }
      }

      public override void OnExternalQueryClosed() => this.onExternalQueryClosed();

      /// <summary>
      /// Releases the latest result. Subscriber wrappers keep their own references until they
      /// deliver or are removed.
      /// </summary>
      public void Dispose()
      {
        lock (this.latestResultLock)
        {
          this.latestResult?.DecRef();
          this.latestResult = null;
        }
      }
    }

    /// <summary>
    /// Holds at most one pending result for one subscriber and delivers it when its throttle
    /// allows. A newer result replaces an undelivered one, which is counted as ignored.
    /// </summary>
    private sealed class ThrottledStreamingQueryCallback
    {
      private readonly StreamingQueryCallback underlyingCallback;
      private readonly ThrottlingSettings settings;
      private readonly Action onInitialResult;

      private DateTime nextUpdate;
      private StreamingQueryResult pendingResult;
      /// <summary>
      /// True until the first flush that finds a pending result; that delivery skips the throttle
      /// and triggers onInitialResult.
      /// </summary>
      private bool initial;

      public ThrottledStreamingQueryCallback(StreamingQueryCallback underlyingCallback,
                                             ThrottlingSettings settings,
                                             StreamingQueryResult pendingResult,
                                             DataAccessCacheKey group,
                                             Action onInitialResult)
      {
        this.underlyingCallback = underlyingCallback;
        this.settings = settings;
        this.onInitialResult = onInitialResult;
        // Set to now so that nothing holds back an early delivery before the first computed update
        // time.
        this.nextUpdate = DateTime.UtcNow;
        this.pendingResult = pendingResult;
        this.Group = group;
        this.initial = true;
      }

      public DataAccessCacheKey Group { get; }

      public void ClearPendingResult()
      {
        lock (this)
        {
          this.pendingResult?.DecRef();
          this.pendingResult = null;
        }
      }

      public void OnDataAvailable(StreamingQueryResult streamingQueryResult)
      {
        lock (this)
        {
          if (this.pendingResult != null)
          {
            CorePerformanceCounters.Data.IncrementStreamingDataThrottleIgnoreCount();
          }
          // The earlier pending result is released before being replaced, so each wrapper keeps
          // exactly one reference to the result it holds.
          this.pendingResult?.DecRef();
          this.pendingResult = streamingQueryResult;
          this.pendingResult.IncRef();
        }
      }

      public void Flush(bool forceOutOfDate)
      {
        bool initial = false;
        lock (this)
        {
          // Returns without using up the initial flag, so a subscriber added before any data still
          // gets its first result right away.
          if (this.pendingResult == null)
          {
            return;
          }

          initial = this.initial;
          this.initial = false;

          var utcNow = DateTime.UtcNow;
          // The throttle holds back a delivery only when all of these hold: this is not the first
          // delivery, the flush is not forced, throttling is on, and the next update time has not
          // arrived. Otherwise the pending result is passed on now.
          if (!initial && !forceOutOfDate && this.settings.ThrottlingEnabled && utcNow < this.nextUpdate)
          {
            return;
          }

          this.underlyingCallback.OnDataAvailable(this.pendingResult);
          this.nextUpdate = this.settings.GetNextUpdate(utcNow);

          this.pendingResult = null;
        }

        // Runs outside this wrapper's lock. It may force-flush the whole group, and this wrapper
        // is part of it, though its pending result is already gone.
        if (initial)
        {
          this.onInitialResult();
        }
      }
    }
  }

  [DoNotUseOutsideAssembly]
  internal sealed class StreamingQueryThrottlingContext
  {
    // We should only have one instance of System.Random.
    // In the supported versions of dotnet and mono examined 'new Random()' will in some versions create a not so random
    // sequence if called with an immediate close in wall clock time.
    // See: https://connect.microsoft.com/VisualStudio/feedback/details/634761/system-random-serialized-into-identical-values-when-accessed-by-multiple-threads.
    private static readonly Random rand = new Random();

    /// <summary>
    /// Each context gets its own Id, which groups the queries that share it, and a jitter factor in
    /// [0, 1) that shifts their update times.
    /// </summary>
    public StreamingQueryThrottlingContext()
    {
      Id = Guid.NewGuid();

      lock (rand)
      {
        JitteringFactor = rand.NextDouble();
      }
    }

    public Guid Id { get; }
    public double JitteringFactor { get; }
  }

  internal sealed class ThreadSettingsService : IThreadSettingsProvider
  {
    /// <summary>
    /// Captures the current thread's application settings so an action can later run impersonated
    /// with them.
    /// </summary>
    public IThreadSettings GetCurrentThreadSettings()
    {
      return new ThreadSettingsImpl(global::Elteno.Dxp.Framework.ApplicationModel.ApplicationThreadSettings.CreateFromCurrentThread());
    }

    private sealed class ThreadSettingsImpl : IThreadSettings
    {
      private readonly global::Elteno.Dxp.Framework.ApplicationModel.ApplicationThreadSettings appThreadSettings;

      public ThreadSettingsImpl(global::Elteno.Dxp.Framework.ApplicationModel.ApplicationThreadSettings appThreadSettings)
      {
        this.appThreadSettings = appThreadSettings;
      }

      public void ImpersonateWithNoCheck(Action action)
      {
        this.appThreadSettings.ImpersonateWithNoCheck(action);
      }
    }
  }

  /// <summary>
  /// Throttle interval and jitter are checked only when throttling is enabled, so the disabled
  /// instance built with zeros in ExecuteQuery is accepted.
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal sealed class ThrottlingSettings
  {
    private readonly double jitteringFactor;
    private readonly int intervalMilliseconds;

    public ThrottlingSettings(
      bool throttlingEnabled, int intervalMilliseconds, double jitteringFactor, bool flushRelatedQueries)
    {
      if (throttlingEnabled)
      {
        Robustness.ValidateArgumentSatisfiesCondition(
          intervalMilliseconds > 0, nameof(intervalMilliseconds),
          "'intervalMilliseconds' must be larger than 0.");
        Robustness.ValidateArgumentRange(nameof(jitteringFactor), 0.0, 1.0, jitteringFactor);
      }

      this.ThrottlingEnabled = throttlingEnabled;
      this.intervalMilliseconds = intervalMilliseconds;
      this.jitteringFactor = jitteringFactor;
      this.FlushRelatedQueries = flushRelatedQueries;
    }

    public bool ThrottlingEnabled { get; }

    public bool FlushRelatedQueries { get; }

    /// <summary>
    /// Calculates the next update as the next interval boundary, offset by the jittering factor
    /// multiplied by the interval.
    /// </summary>
    /// <remarks>
    /// Example:
    /// Interval: 60 seconds
    /// Jittering factor: 0.5, meaning updates are offset by 30 seconds
    ///
    /// Assume the current time is 08:00:03.
    /// The next update will be at 08:00:30.
    /// </remarks>
    public DateTime GetNextUpdate(DateTime utcNow)
    {
      // Disabled throttling returns the current time, so the next flush always delivers.
      if (!this.ThrottlingEnabled)
      {
        return utcNow;
      }

      // Works in whole milliseconds (a tick is 100 ns). With an interval of 1000 ms and jitter
      // 0.25, the offset is 250 ms. At a time whose millisecond count ends in 1100, (1100 - 250) %
      // 1000 = 850, so delta = 150 and the result is 1250. At exactly 1250, delta is 1000, so the
      // result is always strictly later than now.
      var utcMilliseconds = utcNow.Ticks / 10000L;
      var interval = this.intervalMilliseconds;
      var jitter = (int)(this.jitteringFactor * interval);
      var delta = interval - (utcMilliseconds - jitter) % interval;
      return new DateTime((utcMilliseconds + delta) * 1000 * 10, DateTimeKind.Utc);
    }

    /// <summary>
    /// Used in the debug log written when a query is executed.
    /// </summary>
    public override string ToString()
    {
      if (this.ThrottlingEnabled)
      {
        return $"Enabled ({this.intervalMilliseconds} ms)";
      }
      return "Disabled";
    }
  }
}
