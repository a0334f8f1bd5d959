using System;
using System.Collections.Generic;
using System.Linq;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Encapsulates information related to a multi endpoint LiveView connection.
    /// A configuration for a multiple endpoint LiveView subscription is obtained
    /// via this class.
    /// </summary>
    public class MultiConnectionConfig
    {
        /// <summary>
        /// The list is kept by reference, not copied; changes made later by the caller are visible
        /// here.
        /// </summary>
        internal List<ConnectionConfig> configs;

        /// <summary>
        /// Event delegate that fires upon a smooth failover. This event happens when a TCP
        /// connection is still ALIVE and possible failovers occur.
        /// </summary>
        public event EventHandler<SmoothFailoverEventArgs> SmoothFailoverEvent;

        /// <summary>
        /// Event delegate that happens when the library had to discard all data and re-snapshot
        /// queries because selected failover was rough or if the library cannot re-attach snapshot.
        /// </summary>
        public event EventHandler<RoughFailoverEventArgs> RoughFailoverEvent;

        /// <summary>
        /// Event delegate that is fired whenever a new connection has been established/reconnected
        /// </summary>
        public event EventHandler<ConnectionEstablishedEventArgs> ConnectionEstablishedEvent;

        /// <summary>
        /// Event delegate that is fired when a secondary connection has been lost
        /// </summary>
        public event EventHandler<SecondaryConnectionLostEventArgs> SecondaryConnectionLostEvent;

        /// <summary>
        /// Event delegate that is fired when a reconnect has failed
        /// </summary>
        public event EventHandler<ReconnectFailedEventArgs> ReconnectFailedEvent;

        /// <summary>
        /// Create an object that holds all failover configuration for
        /// a LiveView connection.
        /// </summary>
        /// <param name="configs">A list of all connection configurations.</param>
        public MultiConnectionConfig(List<ConnectionConfig> configs)
        {
            // A null list and an empty list are both rejected with the same error code.
            if (configs == null || configs.Count == 0)
            {
                throw new LiveViewException(LiveViewExceptionCode.REQUIRED_PARAMETER_MISSING, "Connection list should not be empty");
            }

            this.configs = configs;

            foreach (ConnectionConfig c in configs)
            {
                // This back-reference lets each ConnectionConfig reach the shared settings and
                // event handlers. A config passed to a second MultiConnectionConfig is taken over
                // by the newer one.
                c.MultiCfg = this;
            }
        }

        /// <summary>
        /// Create multi endpoint configuration from a list of LiveViewURI objects.
        /// </summary>
        /// <param name="uris">List of LiveViewURI objects.</param>
        /// <param name="username">Common user name for all connection config properties.</param>
        /// <param name="password">Common password for all connection config objects.</param>
        public MultiConnectionConfig(List<LiveViewURI> uris, string username, string password) : this(CreateConfigList(uris, username, password))
        {
        }

        private static List<ConnectionConfig> CreateConfigList(List<LiveViewURI> uris, string username, string password)
        {
            // A null uris list throws ArgumentNullException here, before the empty check in the
            // main constructor.
            List<ConnectionConfig> configs = new List<ConnectionConfig>(uris.Count());
            foreach (var uri in uris)
            {
                // Each URI is cloned unfrozen so the credentials can be overwritten without
                // touching the caller's object. A frozen input would throw on the setters below
                // otherwise.
                LiveViewURI uriClone = uri.Clone(false);
                // A null argument keeps the URI's own credential, while an empty string overrides
                // it.
                uriClone.Password = password ?? uriClone.Password;
                uriClone.UserName = username ?? uriClone.UserName;

                ConnectionConfig cfg = new ConnectionConfig() { URI = uriClone };
                configs.Add(cfg);
            }

            return configs;
        }

        /// <summary>
        /// If query sync calls didn't get any data in this amount of time, exceptions are thrown.
        /// Negative values are stored as -1.
        /// </summary>
        public long TimeoutMS
        {
            get { return timeoutMillis; }
            // All negative values collapse to -1, so no other negative value is ever stored.
            set { timeoutMillis = value < 0 ? -1 : value; }
        }

        /// <summary>
        /// Controls the amount of delay between retries inside the LiveView library.
        /// Values &lt;= 0 reset it to 1000 ms.
        /// </summary>
        public long RetryIntervalMS
        {
            get { return retryIntervalMS; }
            // Zero or negative values fall back to 1000 ms. Valid values are never clamped from
            // above.
            set { retryIntervalMS = value <= 0L ? 1000L : value; }
        }

        /// <summary>
        /// Sets the maximum random backoff ms on reconnect attempts.
        /// </summary>
        public int MaxRandomReconnectDelay
        {
            get { return maxRandomReconnectDelay; }
            // A negative value is stored as -1, the same as the initial value.
            set { maxRandomReconnectDelay = value < 0 ? -1 : value; }
        }

        /// <summary>
        /// Determines how LiveView connection will handle failovers.
        /// </summary>
        public ConnectionMode CurrentConnectionMode
        {
            get { return connectionMode; }
            set { connectionMode = value; }
        }

        private ConnectionMode connectionMode = ConnectionMode.SIMULTANEOUS_CONNECT_SINGLE_ACTIVE;
        private long timeoutMillis = -1;
        private long retryIntervalMS = 1000L;
        private int maxRandomReconnectDelay = -1;
        
        internal void OnSmoothFailover(ILiveViewConnectionControl failedConn, ILiveViewConnectionControl newConn)
        {
            // This is a check-then-invoke on the event field. A handler removed on another thread
            // between the two steps can cause a NullReferenceException.
            if (SmoothFailoverEvent != null)
            {
                SmoothFailoverEvent(this, new SmoothFailoverEventArgs(failedConn, newConn));
            }
        }

        internal void OnRoughFailover(ILiveViewConnectionControl failedConn)
        {
            if (RoughFailoverEvent != null)
            {
                RoughFailoverEvent(this, new RoughFailoverEventArgs(failedConn));
            }
        }

        internal void OnConnectionEstablished(ILiveViewConnectionControl newConn, bool isCurrent)
        {
            if (ConnectionEstablishedEvent != null)
            {
                ConnectionEstablishedEvent(this, new ConnectionEstablishedEventArgs(newConn, isCurrent));
            }
        }

        internal void OnSecondaryConnectionLost(ILiveViewConnectionControl lostConn)
        {
            if (SecondaryConnectionLostEvent != null)
            {
                SecondaryConnectionLostEvent(this, new SecondaryConnectionLostEventArgs(lostConn));
            }
        }

        internal void OnReconnectFailed(ILiveViewConnectionControl failedConn, int failureCount)
        {
            if (ReconnectFailedEvent != null)
            {
                ReconnectFailedEvent(this, new ReconnectFailedEventArgs(failedConn, failureCount));
            }
        }
    }
}
