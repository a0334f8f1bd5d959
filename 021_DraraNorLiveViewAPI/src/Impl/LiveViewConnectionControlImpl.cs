/*
 * Tracks one server endpoint inside a multi-server connection: its state, last connect time,
 * server version, retry count and the queries tied to it. SynchronousConnect opens a connection,
 * hooks it to the owning multi-connection for disconnect notices and heartbeats, and reports
 * success to it. BackgroundConnect repeats that on its own thread until it succeeds or the entry
 * is deactivated. A lost-connection event from the config returns the state to WAITING and tells
 * the owner, unless the entry is INACTIVE. State lives in plain fields shared by the caller,
 * background threads and event handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace DraraNor.LiveView.API.Impl
{
    internal class LiveViewConnectionControlImpl : ILiveViewConnectionControl
    {
        private readonly ConnectionConfig singleConfig;
        private bool isCurrent = false;
        /// <summary>
        /// Only returned through Queries; this class never adds to or reads from it.
        /// </summary>
        private readonly ConcurrentDictionary<QueryWrapper, Byte > queries = new ConcurrentDictionary<QueryWrapper, Byte>();
        private ConnectionState connectionState = ConnectionState.WAITING;

        private DateTime lastSuccessfulConnect;
        private ServerVersion version;

        private int retryCount = 0;

        private ILiveViewConnection liveViewConnection = null;
        private LiveViewMultiConnectionImpl liveViewMultiConnectionImpl = null;

        /// <summary>
        /// Loop condition for BackgroundConnect; SetActive(false) clears it so retrying stops after
        /// the current attempt.
        /// </summary>
        private bool keepTryingToConnect = false;

        public LiveViewConnectionControlImpl(LiveViewMultiConnectionImpl liveViewMultiConnectionImpl, ConnectionConfig singleConfig)
        {
            this.liveViewMultiConnectionImpl = liveViewMultiConnectionImpl;
            this.singleConfig = singleConfig;
            singleConfig.ConnectionEvent += singleConfig_ConnectionEvent;
        }

        private void singleConfig_ConnectionEvent(object sender, ConnectionEventArgs e)
        {
            if (e.EventType == ConnectionEventArgs.ConnectionEventType.CONNECTION_LOST)
            {
                // A deactivated entry ignores lost connections, so the owner is not asked to
                // reconnect it.
                if (connectionState == ConnectionState.INACTIVE)
                {
                    // don't try to rejuvenate a conn that has been closed
                    return;
                }
                connectionState = ConnectionState.WAITING;
                liveViewMultiConnectionImpl.ConnectionLost(this);
            }
        }

        public void SynchronousConnect()
        {
            // The old connection is cleared first, so Connection returns null while connecting; if
            // GetConnection throws, it stays null and the state stays TRYING_TO_CONNECT.
            liveViewConnection = null;
            connectionState = ConnectionState.TRYING_TO_CONNECT;
            liveViewConnection = LiveViewConnectionFactory.GetConnection(singleConfig);
            // After the connect time is set, the connection is linked to the owner and given a
            // heartbeat in whole seconds. For example, TimeoutMS 500 gives 1 and 5500 gives 5.
            lastSuccessfulConnect = System.DateTime.Now;
            // hook this up so we get notified of disconnects
            ((LiveViewConnectionWebServiceImpl)liveViewConnection).MultiConnection = liveViewMultiConnectionImpl;
            ((LiveViewConnectionWebServiceImpl)liveViewConnection).HeartbeatInterval = (int)(liveViewMultiConnectionImpl.TimeoutMS < 1000 ? 1 : (liveViewMultiConnectionImpl.TimeoutMS / 1000));
            version = liveViewConnection.Version;
            // SetActive(false) may have run during the connect; the new connection is then kept
            // but not reported to the owner.
            if (connectionState == ConnectionState.INACTIVE)
            {
                return;
            }
            connectionState = ConnectionState.CONNECTED;
            liveViewMultiConnectionImpl.ConnectionMade(this);
        }
        
        public void StartBackgroundConnect(Boolean initialWait)
        {
            // The thread is a background thread, so it does not keep the process alive;
            // initialWait is passed boxed as the start parameter.
            new Thread(this.BackgroundConnect) { IsBackground = true }.Start(initialWait);
        }

        public void BackgroundConnect(Object parm)
        {
            // Only TRYING_TO_CONNECT or CONNECTED proceed; SetActive(true) sets TRYING_TO_CONNECT
            // before starting the thread so its call gets past this check.
            if (connectionState == ConnectionState.WAITING || connectionState == ConnectionState.INACTIVE)
            {
                return;
            }
            Boolean initialWait = (Boolean)parm;
            keepTryingToConnect = true;
            if (initialWait)
            {
                // Example: RetryIntervalMS 10000 waits 5000 ms before the first attempt.
                Thread.Sleep((int)liveViewMultiConnectionImpl.RetryIntervalMS / 2);
            }
            // Deactivation during the initial wait ends the thread before any attempt.
            if (connectionState == ConnectionState.INACTIVE)
            {
                return;
            }
            retryCount = 0;
            connectionState = ConnectionState.TRYING_TO_CONNECT;
            while (keepTryingToConnect)
            {
                try
                {
                    SynchronousConnect();
                    keepTryingToConnect = false;
                }
                catch(LiveViewException)
                {
                    // Each LiveViewException increments the count, reports it to the owner's
                    // config and sleeps a full retry interval; any other exception ends the
                    // thread.
                    retryCount++;
                    liveViewMultiConnectionImpl.MultiConfig.OnReconnectFailed(this, retryCount);
                    Thread.Sleep((int)liveViewMultiConnectionImpl.RetryIntervalMS);
                }

            }
        }

        public ConnectionConfig ConnectionConfig
        {
            get
            {
                return singleConfig;
            }
        }

        public LiveViewURI URI
        {
            get
            {
                return singleConfig.URI;
            }
        }

        public Boolean IsCurrent
        {
            get
            {
                return isCurrent;
            }
        }

        public ConnectionState CurrentConnectionState
        {
            get
            {
                return connectionState;
            }
        }

        public DateTime LastSuccessfulConnect
        {
            get
            {
                return lastSuccessfulConnect;
            }
        }

        public ServerVersion Version
        {
            get
            {
                return version;
            }
        }

        public int RetryCount
        {
            get
            {
                return retryCount;
            }
        }

        public void SetActive(Boolean active)
        {
            if(active)
            {
                // Reactivation only starts from INACTIVE; in any other state the call changes
                // nothing.
                if(connectionState == ConnectionState.INACTIVE)
                {
                    connectionState = ConnectionState.TRYING_TO_CONNECT;
                    StartBackgroundConnect(true);
                }
            }
            else
            {
                // A running attempt or sleep is not interrupted; the loop stops when it next
                // checks the flag.
                keepTryingToConnect = false;
                connectionState = ConnectionState.INACTIVE;
            }
        }

        public ILiveViewConnection Connection
        {
            get
            {
                return liveViewConnection;
            }
        }


        public void SetIsCurrent(Boolean b)
        {
            this.isCurrent = b;

        }

        public ConcurrentDictionary<QueryWrapper, Byte> Queries
        {
            get
            {
                return queries;
            }
        }


        public ConnectionState ConnectionState
        {
            get
            {
                return connectionState;
            }
        }
    }
}
