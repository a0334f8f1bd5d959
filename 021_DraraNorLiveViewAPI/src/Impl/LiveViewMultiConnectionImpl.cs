/*
 * Keeps a set of server connection controls built from a multi-connection config, picks one as the
 * current connection, and moves queries between servers as connections come and go. Connect either
 * starts background connects on every control (simultaneous modes) or starts one background thread
 * that walks the controls in order. The controls report back through ConnectionMade and
 * ConnectionLost, which update currentConnection, raise the config's callbacks and then call
 * ReconnectQueries. Queries are wrapped in QueryWrapper objects and placed by ConnectQuery;
 * queryLocator and each control's Queries map record where each one lives, and a placeholder
 * control holds queries while no target exists. Other calls go through GetCurrent to the current
 * connection, and Close sets a flag that makes later loss and reconnect handling return early.
 */
namespace DraraNor.LiveView.API.Impl 
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Diagnostics;
    using SB = DraraNor.SB;
    using Client = DraraNor.SB.Client;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Collections.Concurrent;

    /// <summary>
///   Internal use only.
/// </summary>
    internal class LiveViewMultiConnectionImpl : ILiveViewMultiConnection, IDisposable
    {
        /// <summary>
        /// Set only by ConnectionMade and ConnectionLost; null means no server is current, which
        /// makes GetCurrent throw and, outside the multiple-active mode, makes new queries park on
        /// fakeConnectionControl.
        /// </summary>
        private LiveViewConnectionControlImpl currentConnection = null;
        public ILiveViewConnectionControl CurrentConnection
        {
            get { return currentConnection; }
        }

        private readonly List<ILiveViewConnectionControl> connectionControls;
        public List<ILiveViewConnectionControl> ConnectionControls
        {
            get { return connectionControls; }
        }
        
        /// <summary>
        /// Index of the control last picked by GetNextQueryTarget in the multiple-active mode; the
        /// next search starts one past it, so successive queries are spread across connected
        /// servers.
        /// </summary>
        private int connectionControlIndex = 0;
        private readonly ConnectionMode connectionMode = ConnectionMode.SINGLE_CONNECTION_ROUND_ROBIN;
        private readonly long timeout = 0;
        public long TimeoutMS
        {
            get { return timeout; }
        }

        private readonly long retryIntervalMS;
        public long RetryIntervalMS
        {
            get { return retryIntervalMS; }
        }

        /// <summary>
        /// Exclusive upper bound, in seconds, of the random pause ConnectionLost takes before
        /// choosing a failover target; zero skips the pause.
        /// </summary>
        private readonly int maxRandomReconnectDelayseconds = 0;
        /// <summary>
        /// The first configured control in the two return-to-preferred modes, otherwise null;
        /// ConnectionMade always lets it take over as current, and ReconnectQueries gathers queries
        /// on it once it is connected.
        /// </summary>
        private readonly LiveViewConnectionControlImpl preferredServer = null;
        /// <summary>
        /// True in the three simultaneous-connect modes, where each control reconnects itself in
        /// the background; otherwise ConnectionLost falls back to the sequential reconnect thread.
        /// </summary>
        private readonly bool simultaneousConnect = false;
        private MultiConnectionConfig multiConfig;
        public MultiConnectionConfig MultiConfig
        {
          get { return multiConfig; }
        }
        /// <summary>
        /// Once Close sets this, ConnectionLost and ReconnectQueries return without moving
        /// anything.
        /// </summary>
        private bool closingDown = false;

        // holds the queries that could not be placed on a server while no connection is available.
        private LiveViewConnectionControlImpl fakeConnectionControl;

        internal TraceSource traceSrc = new TraceSource("LiveView", SourceLevels.All);

        // Store the connection control on which each query is registered
        private ConcurrentDictionary<short, LiveViewConnectionControlImpl> queryLocator = new ConcurrentDictionary<short, LiveViewConnectionControlImpl>();
        /// <summary>
        /// GetNextQueryId increments before returning, so the first id handed out is 2.
        /// </summary>
        private int nextQueryId = 1;

        public LiveViewMultiConnectionImpl(MultiConnectionConfig config) {
            // Built with a default config and never added to ConnectionControls, so the connect,
            // failover and close loops skip it and it only serves as a parking place for queries.
            fakeConnectionControl = new LiveViewConnectionControlImpl(this, new ConnectionConfig());
            timeout = config.TimeoutMS;
            retryIntervalMS = config.RetryIntervalMS;
            connectionMode = config.CurrentConnectionMode;
            maxRandomReconnectDelayseconds = config.MaxRandomReconnectDelay;
            multiConfig = config;

            connectionControls = new List<ILiveViewConnectionControl>();
            // One control per entry, in config order; the order matters because index 0 is the
            // preferred server and the fallback for ConnectionURI, and SyncConnect and failover
            // both search in list order.
            foreach (ConnectionConfig cfg in config.configs) {
                LiveViewConnectionControlImpl c = new LiveViewConnectionControlImpl(this, cfg);
                this.ConnectionControls.Add(c);
            }

            // Indexing ConnectionControls[0] requires at least one configured connection in the
            // return-to-preferred modes.
            preferredServer = ConnectionMode.SINGLE_CONNECT_RETURN_TO_PREFERRED == connectionMode || ConnectionMode.SIMULTANEOUS_CONNECT_SINGLE_ACTIVE_RETURN_TO_PREFERRED == connectionMode ? (LiveViewConnectionControlImpl)ConnectionControls[0] : null;
            simultaneousConnect = connectionMode == ConnectionMode.SIMULTANEOUS_CONNECT_MULTIPLE_ACTIVE || connectionMode == ConnectionMode.SIMULTANEOUS_CONNECT_SINGLE_ACTIVE || connectionMode == ConnectionMode.SIMULTANEOUS_CONNECT_SINGLE_ACTIVE_RETURN_TO_PREFERRED;
        }

        /// <summary>
        /// In simultaneous modes every control connects in the background, with false passed for
        /// the preferred server and true for the rest; otherwise one SyncConnect thread is started.
        /// With waitForConnection the caller polls every 100 ms for at most 600 checks (about 60
        /// seconds) and returns without error whether or not a current connection appeared.
        /// </summary>
        internal void Connect(bool waitForConnection) {
            if (connectionMode == ConnectionMode.SIMULTANEOUS_CONNECT_MULTIPLE_ACTIVE || connectionMode == ConnectionMode.SIMULTANEOUS_CONNECT_SINGLE_ACTIVE || connectionMode == ConnectionMode.SIMULTANEOUS_CONNECT_SINGLE_ACTIVE_RETURN_TO_PREFERRED) {
                foreach (LiveViewConnectionControlImpl c in ConnectionControls)
                    c.StartBackgroundConnect(c != preferredServer);
            } else {
                StartSynchronousReconnect(false);
            }
            if (waitForConnection) {
                for (int i = 0; i < 600; ++i) {
                    Thread.Sleep(100);
                    if (currentConnection != null) break; // we're done now
                }
            }
        }

        /// <summary>
        /// Runs SyncConnect on a background thread so neither Connect nor ConnectionLost blocks on
        /// it, and the thread does not keep the process alive.
        /// </summary>
        private void StartSynchronousReconnect(bool primaryJustFailed) {
            new Thread(new ParameterizedThreadStart(SyncConnect)) { IsBackground=true }.Start(primaryJustFailed);
        }

        /// <summary>
        /// The local named connected stays true while still searching. Each pass tries
        /// SynchronousConnect on every WAITING control in list order and stops at the first that
        /// does not throw LiveViewException; otherwise it sleeps retryIntervalMS and tries again.
        /// With primaryJustFailed, only the first control of the first pass is skipped, because jf
        /// is cleared after one iteration. Example: three controls, the first just failed: pass one
        /// tries controls 2 and 3, later passes try all three.
        /// </summary>
        public void SyncConnect(object primaryJustFailed) {
            bool jf = (bool)primaryJustFailed;
            bool connected = true;
            while (connected) { // need to get connected
                foreach (LiveViewConnectionControlImpl cc in ConnectionControls) {
                    if (!jf && cc.ConnectionState == ConnectionState.WAITING) {
                        try {
                            cc.SynchronousConnect();
                            connected = false; // we are connected now, done with this loop
                            break;
                        } catch (LiveViewException) {
                        }
                    }
                    jf = false; // just failed; false after the first time
                }
                if (connected) Thread.Sleep((int)retryIntervalMS); // wait until somewhere becomes not WAITING
            }
            // Now we know we are connected to somewhere.  If we have one, we need to try to failback to it
            if (preferredServer != null && preferredServer != currentConnection) {
                // Once any server is up, the preferred server is restarted in the background so
                // that, when it connects, ConnectionMade makes it current again.
                preferredServer.StartBackgroundConnect(true);
            }
        }

        /// <summary>
        /// Synchronized on the instance, like the other query-moving methods, so connection events
        /// and query placement do not interleave. The control becomes current if none was, raising
        /// OnConnectionEstablished with true, or if it is the preferred server, raising
        /// OnSmoothFailover from the old current. Any other control is only reported as established
        /// with false. Queries are redistributed in every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void ConnectionMade(LiveViewConnectionControlImpl control) {
            if (currentConnection == null || control == preferredServer) {
                traceSrc.TraceInformation("Setting new currentConnection: "+control.URI);
                if (currentConnection != null) {
                    currentConnection.SetIsCurrent(false);
                    multiConfig.OnSmoothFailover(currentConnection, control);
                } else {
                    multiConfig.OnConnectionEstablished(control, true);
                }
                currentConnection = control;
                control.SetIsCurrent(true);
            } 
            else {
                traceSrc.TraceInformation("Established connection: "+control.URI);
                multiConfig.OnConnectionEstablished(control, false);
            }

            ReconnectQueries();
        }

        /// <summary>
        /// If the lost control was current, it is cleared, restarted in the background in
        /// simultaneous modes, and after the optional random pause the first CONNECTED control in
        /// list order becomes current with OnSmoothFailover. If none is connected, OnRoughFailover
        /// is raised and, outside simultaneous modes, the sequential reconnect thread starts,
        /// skipping the lost control on its first pass when it is the first configured one. A lost
        /// non-current control is reported and restarted in the background.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        internal void ConnectionLost(LiveViewConnectionControlImpl control) {
            if (closingDown) return;
            if (control == currentConnection) {
                traceSrc.TraceInformation("Server {0} failed -- looking for failover target", control.URI);
                currentConnection = null;
                control.SetIsCurrent(false);
                if (simultaneousConnect) control.StartBackgroundConnect(true);
                if (maxRandomReconnectDelayseconds > 0) {
                    Random r = new Random((int)DateTime.Now.Ticks);
                    // Random.Next(n) returns 0 to n-1, so with a maximum of 5 the pause is between
                    // 0 and 4 whole seconds.
                    int n = r.Next(maxRandomReconnectDelayseconds);
                    Thread.Sleep(1000 * n);
                }

                // Now, look for another CONNECTED connection
                foreach (LiveViewConnectionControlImpl candidateConnection in ConnectionControls) {
                    if (candidateConnection.ConnectionState == ConnectionState.CONNECTED) {
                      currentConnection = candidateConnection;
                      candidateConnection.SetIsCurrent(true);
                      traceSrc.TraceInformation("Smooth failover to: "+candidateConnection.URI);
                      multiConfig.OnSmoothFailover(control, candidateConnection);                     
                      break;
                    }
                }
                if (currentConnection == null) {
                    traceSrc.TraceInformation("No failover target is available.");
                    multiConfig.OnRoughFailover(control);
                    if (!simultaneousConnect) StartSynchronousReconnect(control == ConnectionControls[0]);
                }
            } 
            else {
                traceSrc.TraceInformation("Lost secondary connection to {0}", control.URI);
                multiConfig.OnSecondaryConnectionLost(control);
                control.StartBackgroundConnect(true);
            }
            traceSrc.TraceInformation("Reconnecting queries...");
            ReconnectQueries();
        }

        /// <summary>
        /// Called by QueryWrapper.Close; removes the query from queryLocator and from the Queries
        /// map of the control that held it. A query not found in queryLocator is left alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void DoneWithQuery(QueryWrapper queryListenerWrapper) {
            LiveViewConnectionControlImpl connectionControl;
            if (queryLocator.TryRemove(queryListenerWrapper.QueryID, out connectionControl)) {
                byte dummy;
                connectionControl.Queries.TryRemove(queryListenerWrapper, out dummy);
            }
        }

        /// <summary>
        ///   Go through all ConnectionControls and associated Queries, and reconnect them to the currentConnection
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ReconnectQueries() {
            if (closingDown) return;
            // Queries are moved off every control that is not CONNECTED and, while the preferred
            // server is connected, off every other control too, so they gather on the preferred
            // server.
            bool preferredIsActive = preferredServer != null && preferredServer.ConnectionState == ConnectionState.CONNECTED;
            foreach (LiveViewConnectionControlImpl c in ConnectionControls) {
                if ((c.ConnectionState != ConnectionState.CONNECTED) || (preferredIsActive && c != preferredServer)) {
                    ReconnectQueriesFromControl(c);
                }
            }
            if (currentConnection != null) {
                // queries parked while no connection was available can now be applied to the currentConnection
                ReconnectQueriesFromControl(fakeConnectionControl);
            }
        }

        /// <summary>
        /// Loops over a snapshot of the keys because ConnectQuery writes to the Queries maps during
        /// the loop. On a control that is still connected the server-side query is closed before
        /// the move; each query's locator entry is dropped and then re-placed, and the source map
        /// is emptied at the end.
        /// </summary>
        private void ReconnectQueriesFromControl(LiveViewConnectionControlImpl control) {
            foreach (QueryWrapper query in new List<QueryWrapper>(control.Queries.Keys)) {
                if (control.ConnectionState == ConnectionState.CONNECTED) {
                    // The connection is good but we need the query to connect elsewhere
                    query.RealQuery.Close();
                }
                LiveViewConnectionControlImpl dummy;
                queryLocator.TryRemove(query.QueryID, out dummy);
                ConnectQuery(query);
            }
            control.Queries.Clear();
        }

        /// <summary>
        /// With no target the query is parked on fakeConnectionControl. Otherwise, if the wrapper
        /// already has a schema from an earlier server, the target describes the query and a
        /// different schema raises SCHEMA_DOES_NOT_MATCH. The query runs with its existing QueryID,
        /// and only an open result becomes RealQuery, refreshes Schema and is registered on the
        /// target. A LiveViewException is delivered to the query's result as
        /// QUERY_FAILS_ON_NEW_SERVER rather than thrown to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ConnectQuery(QueryWrapper query) {
            traceSrc.TraceInformation("ConnectQuery called");
            LiveViewConnectionControlImpl nextTarget = GetNextQueryTarget();
            if (nextTarget == null) {
                traceSrc.TraceInformation("Adding query to fakeCC");
                fakeConnectionControl.Queries.AddOrUpdate(query, 0, (k,v)=>0);
                queryLocator.AddOrUpdate(query.QueryID, fakeConnectionControl, (k,v) => fakeConnectionControl);
                return;
            }
            traceSrc.TraceInformation("Failing over existing query: {0}", query.Config.QueryString);
            SB.Schema sch = query.Schema;
            try {
                // The cast requires the target's connection to be a
                // LiveViewConnectionWebServiceImpl.
                LiveViewConnectionWebServiceImpl conn = (LiveViewConnectionWebServiceImpl)nextTarget.Connection;
                if (sch != null) {
                    SB.Schema s = ExtractSchema(conn.DescribeQuery(query.Config));
                    if (!sch.Equals(s))
                        throw new LiveViewException(LiveViewExceptionCode.SCHEMA_DOES_NOT_MATCH, string.Format(Strings.LVESchemasDontMatch, conn.ConnectionURI, sch.ToHumanString(), s.ToHumanString()));
                }
                traceSrc.TraceInformation("Executing query on server {0}", nextTarget.Connection.ConnectionURI);
                // The wrapper itself is passed as the result sink, so server events pass through
                // it to the caller's result.
                IQuery q = conn.ExecuteQuery(query.Config, query, query.QueryID);
                traceSrc.TraceInformation("Executed query on server {0}, query {1} open", nextTarget.Connection.ConnectionURI, q.IsOpen ? "is" : "is NOT");
                if (q.IsOpen) {
                    query.RealQuery = q;
                    query.Schema = ExtractSchema(q);
                    nextTarget.Queries.AddOrUpdate(query, 0, (k,v) => { return 0; });
                    traceSrc.TraceInformation("Adding query to control {0}", nextTarget.URI.Port);
                    queryLocator.AddOrUpdate(query.QueryID, nextTarget, (k,v) => nextTarget);
                    traceSrc.TraceInformation("The query ''{0}'' has been registered on server {1}.", query.Config.QueryString, nextTarget.URI);
                }
            } catch (LiveViewException lve) {
                query.OnException(new LiveViewException(LiveViewExceptionCode.QUERY_FAILS_ON_NEW_SERVER, lve, "An exception occurred while attempting to fail over query '{0}'", query.Config.QueryString));
            }
        }

        /// <summary>
        /// Interlocked.Increment gives each caller a distinct int; the cast to short keeps the low
        /// 16 bits, so 32768 becomes -32768.
        /// </summary>
        public short GetNextQueryId() {
            return (short)Interlocked.Increment(ref nextQueryId);
        }

        /// <summary>
        /// Builds a schema with a null name from the query's fields, so ConnectQuery can compare
        /// field layouts between servers.
        /// </summary>
        static SB.Schema ExtractSchema(IQuery describeQuery) {
            return new SB.Schema(null, describeQuery.Fields.ToArray());
        }

        /// <summary>
        /// In the multiple-active mode, scans round-robin from one past the last chosen index,
        /// wrapping with modulo, and returns the first CONNECTED control or null. Example: three
        /// controls and index 0 checks indices 1, 2, 0, 1. Other modes return currentConnection,
        /// which may be null.
        /// </summary>
        private LiveViewConnectionControlImpl GetNextQueryTarget() {
            LiveViewConnectionControlImpl nextTarget = null;
            if (connectionMode == ConnectionMode.SIMULTANEOUS_CONNECT_MULTIPLE_ACTIVE) {            
                int count = connectionControls.Count;
                for (int i = connectionControlIndex + 1, last = i+count; i <= last; ++i) {
                    connectionControlIndex = i % count;
                    LiveViewConnectionControlImpl cc = (LiveViewConnectionControlImpl) connectionControls[connectionControlIndex];
                    if (cc.ConnectionState == ConnectionState.CONNECTED) {
                        nextTarget = cc;
                        break;
                    }
                }
            } else {
                nextTarget = currentConnection;
            }
            return nextTarget;
        }

        internal bool IsClosingDown() {
            return closingDown;
        }

        /// <summary>
        /// These pass-through calls use whichever connection is current at call time and throw
        /// SERVER_WAS_STOPPED when none is.
        /// </summary>
        public IList<ITable> ListTables() {
            return GetCurrent().ListTables();
        }

        public IList<ITable> ListTables(bool includeSysTables) {
            return GetCurrent().ListTables(includeSysTables);
        }

        public bool HasServerCapability(ServerCapability cap) {
            return GetCurrent().HasServerCapability(cap);
        }

        public IList<bool> CheckPermissions(List<LiveViewPermission> perms) {
            return GetCurrent().CheckPermissions(perms);
        }

        /// <summary>
        /// The flag is set first so any ConnectionLost or ReconnectQueries call after this point
        /// returns early. Each CONNECTED control is deactivated, its queries closed from a
        /// snapshot, since QueryWrapper.Close removes entries from the map, and its connection
        /// closed; other controls and parked queries are left as they are.
        /// </summary>
        public void Close() {
            closingDown = true;
            foreach(LiveViewConnectionControlImpl connControl in connectionControls) {
                if (connControl.ConnectionState == ConnectionState.CONNECTED) {
                    connControl.SetActive(false);
                    foreach (QueryWrapper qw in new List<QueryWrapper>(connControl.Queries.Keys)) {
                        qw.Close();
                    }
                    connControl.Connection.Close();
                }
            }
        }

        public bool IsConnected() {
            // Reads the field once into a local so a concurrent ConnectionLost setting it to null
            // cannot intervene between the check and the use.
            LiveViewConnectionControlImpl cur = currentConnection;
            if (null == cur) return false;
            return cur.Connection.IsConnected();
        }

        /// <summary>
        /// The wrapper is returned even when no server could take the query; it then waits on
        /// fakeConnectionControl and IsOpen reports false until a later reconnect places it.
        /// </summary>
        public IQuery ExecuteQuery(QueryConfig config, ObservableQueryResult result) {
            QueryWrapper query = new QueryWrapper(this, config, result);
            ConnectQuery( query );
            return query;
        }

        public IQuery ExecuteQuery(QueryConfig config, EventBasedQueryResult result) {
            QueryWrapper query = new QueryWrapper(this, config, result);
            ConnectQuery( query );
            return query;
        }

        public IQuery DescribeQuery(QueryConfig config) {
            return GetCurrent().DescribeQuery(config);
        }

        public void DeleteRows(QueryConfig config) {
            GetCurrent().DeleteRows(config);
        }

        public string ConnectionURI {
            get {
                LiveViewConnectionControlImpl cur = currentConnection;
                // Before any connection is current, reports the first configured server's URI.
                return cur == null ? connectionControls[0].URI.ToString() : cur.URI.ToString();
            }
        }

        public ServerVersion Version { 
            get {return GetCurrent().Version;} 
        }
       
        public SendTupleInfo GetSendTupleInfo(Client.DraraNorURI sbURI, string targetInputStreamName, string responseOutputStreamName) {
            return GetCurrent().GetSendTupleInfo(sbURI, targetInputStreamName, responseOutputStreamName);
        }

        public SB.Tuple SendTupleAction(Client.DraraNorURI sbURI, string targetInputStreamName, SB.Tuple tuple, string responseOutputStreamName, SB.Schema expectedResponseSchema, TimeSpan timeout) {
            return GetCurrent().SendTupleAction(sbURI, targetInputStreamName, tuple, responseOutputStreamName, expectedResponseSchema, timeout);
        }

        /// <summary>
        /// Table administration and alerts are refused in multi-connect mode with
        /// NOT_SUPPORTED_IN_MULTICONNECT.
        /// </summary>
        public ITableAdminManager GetTableAdminManager() {
            throw new LiveViewException(LiveViewExceptionCode.NOT_SUPPORTED_IN_MULTICONNECT, "Not supported in multi-connect mode");
        }

        public DraraNor.LiveView.API.Alerts.IAlertManager AlertManager {
            get {throw new LiveViewException(LiveViewExceptionCode.NOT_SUPPORTED_IN_MULTICONNECT, "Not supported in multi-connect mode");} 
        }

        /// <summary>
        /// Synchronized so currentConnection is read under the same lock that ConnectionMade and
        /// ConnectionLost hold while changing it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private ILiveViewConnection GetCurrent() {
            if (currentConnection == null)
                throw new LiveViewException(LiveViewExceptionCode.SERVER_WAS_STOPPED, "No connection to server");
            return currentConnection.Connection;
        }

        public ISet<String> GetKnownSettableAlertGroups() {
            return GetCurrent().GetKnownSettableAlertGroups();
        }

        public void Dispose() {
            Close();
        }
    }
}
