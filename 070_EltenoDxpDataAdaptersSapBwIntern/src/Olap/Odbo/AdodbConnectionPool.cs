/*
 * Pools ADODB connections built from one ConnectionSettings object, reusing free connections and
 * closing those left idle. GetConnection hands out the first free entry or opens a new connection,
 * and ReleaseConnection marks the entry free and stamps the release time. A timer calls
 * CloseIdleConnections every 20 seconds with a threshold 60 seconds in the past, while Dispose
 * passes DateTime.MaxValue so that every free entry goes. The entries list is the lock for all
 * shared state, and connections are closed only after that lock has been released.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using ADODB;
    using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Provides a pool for ADODB connections.
    /// </summary>
    internal class AdodbConnectionPool : IDisposable
    {
        private const string LogContextString = "ADODB connection pool";
        
        private readonly ConnectionSettings connectionSettings;

        /// <summary>
        /// Each Entry pairs a connection with its allocation flag and last release time; the list
        /// itself is also the lock object.
        /// </summary>
        private readonly List<Entry> entries = new List<Entry>();

        private readonly TimeSpan cleanupInterval = TimeSpan.FromSeconds(20);

        private readonly TimeSpan closeIdleConnectionsTimeout = TimeSpan.FromSeconds(60);

        private Timer cleanupTimer;

        internal AdodbConnectionPool(ConnectionSettings connectionSettings)
        {
            this.connectionSettings = connectionSettings;
            // The timer is created without a due time and then started by Change: its first
            // callback runs after 20 seconds and then repeats every 20 seconds on a thread-pool
            // thread, concurrently with callers, which is why every access to entries is locked.
            this.cleanupTimer = new Timer(this.OnCleanupTimerExpired);
            this.cleanupTimer.Change(this.cleanupInterval, this.cleanupInterval);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal Connection GetConnection()
        {
            lock (this.entries)
            {
                // Reuse takes the first free entry in list order. The old TimeLastReleasedUtc
                // stays on the entry, which does no harm because cleanup ignores allocated
                // entries.
                var entry = this.entries.FirstOrDefault(e => !e.IsAllocated);
                if (entry != null)
                {
                    entry.IsAllocated = true;
                    return entry.Connection;
                }
            }

            // Opening runs outside the lock so that a slow open does not block other callers. If
            // Open throws, the exception propagates and no entry is added.
            var addedEntry = this.CreateAndOpenConnection();

            lock (this.entries)
            {
                this.entries.Add(new Entry(addedEntry));
            }

            return addedEntry;
        }

        internal void ReleaseConnection(Connection connection)
        {
            lock (this.entries)
            {
                // The match is by reference, so only the exact instance handed out by
                // GetConnection is found.
                Entry entry = this.entries.SingleOrDefault(e => ReferenceEquals(e.Connection, connection));
                if (entry != null)
                {
                    entry.IsAllocated = false;
                    entry.TimeLastReleasedUtc = DateTime.UtcNow;

                    return;
                }
            }

            // A connection that is not in the list is not pooled, so it is closed and its COM
            // reference released here.
            CloseAndReleaseConnection(connection);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.cleanupTimer != null)
                {
                    this.cleanupTimer.Dispose();
                    this.cleanupTimer = null;
                }

                // DateTime.MaxValue is later than any release time, so every free entry is closed.
                // Allocated entries stay, and the warning below counts those.
                CloseIdleConnections(DateTime.MaxValue);

                if (this.entries.Any())
                {
                    Logger.Warn(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            @"Disposing AdodbConnectionPool with {0} connections still in use.",
                            this.entries.Count));
                }
            }
        }

        private static void CloseAndReleaseConnection(Connection connection)
        {
            DebugLogger debugLogger = null;
            // The state is read before the try block because the warning message also uses it.
            int connectionState = connection.State;

            try
            {
                // An already closed connection skips Close, but the finally block still releases
                // its COM reference.
                if (connectionState != (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        var message = string.Format(
                            CultureInfo.InvariantCulture,
                            "Closing ADODB.Connection with state {0}",
                            (System.Data.ConnectionState)connectionState);
                        debugLogger = new DebugLogger(LogContextString, message);
                    }

                    connection.Close();

                    if (debugLogger != null)
                    {
                        debugLogger.LogSuccess();
                    }
                }
            }
            catch (Exception ex)
            {
                // Close failures are logged and not rethrown, so CloseIdleConnections goes on to
                // the remaining connections.
                Logger.Warn(
                    "Failed to properly close a connection with state " + connectionState,
                    ex);

                if (debugLogger != null)
                {
                    debugLogger.LogFailure(ex);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(connection);
            }
        }

        private Connection CreateAndOpenConnection()
        {
            DebugLogger debugLogger = null;
            var cnnString = this.connectionSettings.BuildConnectionString();
            // Creates the COM object registered under this class id and casts it to Connection.
            // The connection string must be set before Open.
            var typeFromCLSID = Type.GetTypeFromCLSID(new Guid("00000514-0000-0010-8000-00AA006D2EA4"));
            ADODB.Connection connection = (Connection)Activator.CreateInstance(typeFromCLSID);
            connection.ConnectionString = cnnString;
            try
            {
                if (Logger.IsDebugEnabled)
                {
                    var message = string.Format(
                        CultureInfo.InvariantCulture,
                        "Opening ADODB.Connection to {0}",
                        this.connectionSettings.BuildLogIdentification());
                    debugLogger = new DebugLogger(LogContextString, message);
                }

                // The user and password arguments are empty because the credentials travel in the
                // connection string built above. On failure the error is logged and rethrown.
                connection.Open(string.Empty, string.Empty, string.Empty, -1);

                if (debugLogger != null)
                {
                    debugLogger.LogSuccess();
                }
            }
            catch (Exception e)
            {
                if (debugLogger != null)
                {
                    debugLogger.LogFailure(e);
                }

                throw;
            }

            return connection;
        }

        private void OnCleanupTimerExpired(object state)
        {
            // For example, at 12:00:00 the threshold is 11:59:00: a free entry released at
            // 11:58:30 is closed, and one released at 11:59:30 is kept.
            var timeThreshold = DateTime.UtcNow - this.closeIdleConnectionsTimeout;
            this.CloseIdleConnections(timeThreshold);
        }

        private void CloseIdleConnections(DateTime timeThreshold)
        {
            var entriesToRemove = new List<Connection>();

            lock (this.entries)
            {
                // The loop runs backwards so that RemoveAt does not shift entries that have not
                // been visited yet.
                for (int i = this.entries.Count - 1; i >= 0; i--)
                {
                    Entry entry = this.entries[i];
                    if (!entry.IsAllocated)
                    {
                        // A free entry is also dropped, whatever its age, once its connection is
                        // no longer open.
                        if (entry.TimeLastReleasedUtc < timeThreshold
                            || entry.Connection.State != (int)ADODB.ObjectStateEnum.adStateOpen)
                        {
                            this.entries.RemoveAt(i);
                            entriesToRemove.Add(entry.Connection);
                        }
                    }
                }
            }

            foreach (Connection connection in entriesToRemove)
            {
                CloseAndReleaseConnection(connection);
            }
        }

        private class Entry
        {
            public Entry(Connection connection)
            {
                this.Connection = connection;
                // New entries start allocated because they are created for the caller who asked
                // for them.
                this.IsAllocated = true;
            }

            public Connection Connection { get; private set; }

            public bool IsAllocated { get; set; }

            public DateTime TimeLastReleasedUtc { get; set; }
        }
    }
}
