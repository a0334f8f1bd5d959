/*
 * Tracks whether an Elteno server can be reached, pinging it on behalf of one principal and
 * exposing the last result through IsHostOnline and IsUnauthorized. A serialized timer calls
 * PeriodicUpdate at the configured ping interval. NetworkChange availability events also trigger
 * an immediate check, and when the network comes back they switch the timer to a 15-second poll
 * for up to twelve rounds. Every check goes through UpdateHostStatus, which stores the result
 * under hostStatusLock and raises ServerAvailabilityChanged only when the status differs. After a
 * 401 the timer is stopped, and later checks just log a warning.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using log4net;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.Http;


namespace Elteno.Dxp.Services
{
    #region ServerAvailabilityMonitor

    internal sealed class ServerAvailabilityMonitor : IDisposable
    {
        #region Instance fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ServerAvailabilityMonitor));

        /// <summary>
        /// Shared between the timer callback and the network event thread, so it is read and
        /// written only under hostStatusLock. It starts as Reachable, so the host reports online
        /// before the first ping completes.
        /// </summary>
        private HostStatus lastKnownHostStatus;
        private readonly object hostStatusLock = null;
        /// <summary>
        /// Remaining fast polls after the network becomes available; 0 means the timer is at the
        /// normal interval. It is not guarded by the lock.
        /// </summary>
        private int currentPollNo = 0;

        private Timer timer = null;
        private readonly int timeout;
        private readonly int normalPingInterval;

        private readonly EltenoPrincipal principal;

        private readonly Uri pingUri = new Uri("/elteno/serverstatus?ping", UriKind.Relative);

        #endregion

        #region Constants

        private const int NetworkStatusChangedPollIntervalMilliseconds = 15000;
        /// <summary>
        /// With the 15-second interval, twelve polls give at most three minutes of fast polling.
        /// </summary>
        private const int NetworkStatusChangedPollNoOfTimes = 12;

        #endregion

        #region Constructors

        public ServerAvailabilityMonitor(EltenoPrincipal principal)
        {
            Robustness.ValidateArgumentNotNull("principal", principal);

            timeout = ServicesSettings.Instance.PingTimeout.Value;
            normalPingInterval = ServicesSettings.Instance.PingInterval.Value;

            hostStatusLock = new object();
            this.principal = principal;

            lastKnownHostStatus = HostStatus.Reachable;

            NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChanged;
            // The first ping happens only after one full normal interval, not at construction.
            timer = SerializedTimer.Create(PeriodicUpdate, null, normalPingInterval, normalPingInterval);
        }

        #endregion

        #region Event and event handlers

        #region ServerAvailabilityChanged

        public event EventHandler ServerAvailabilityChanged = null;
        #endregion

        #endregion

        #region Methods

        public bool IsHostOnline()
        {
            lock (hostStatusLock)
            {
                switch (lastKnownHostStatus)
                {
                    case HostStatus.Reachable:
                        return true;

                    case HostStatus.Unreachable:
                    case HostStatus.Unauthorized:
                        return false;

                    default:
                        return false;
                }
            }
        }

        public bool IsUnauthorized()
        {
            lock (hostStatusLock)
            {
                switch (lastKnownHostStatus)
                {
                    case HostStatus.Reachable:
                    case HostStatus.Unreachable:
                        return false;

                    case HostStatus.Unauthorized:
                        return true;

                    default:
                        return false;
                }
            }
        }

        private HostStatus IsHostReachable()
        {
            try
            {
                if (principal == null)
                {
                    Logger.Warn("Cannot update status without a principal.");
                    return HostStatus.Unreachable;
                }

                // The response callback accepts any response, so any request that completes
                // without throwing counts as Reachable.
                EltenoHttpClient.ExecuteRequestOnAnyEltenoServerWithRetry(this.pingUri, this.principal, RetryOptions.AllowDuplicates, new RequestOptions { Timeout = TimeSpan.FromMilliseconds(timeout) }, null, (EltenoHttpResponse) => true );

                return HostStatus.Reachable;
            }
            #region Error handling
            catch (EltenoHttpClientException ex)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug(Localization.FormatInvariant("Exception thrown during server 'ping', status={0} - {1}", ex.WebStatus, ex.HttpStatus), ex);
                }

                // Only 401 is treated specially; every other HTTP or network failure falls through
                // to Unreachable.
                if (ex.HttpStatus == HttpStatusCode.Unauthorized)
                {
                    // We will probably have to log in again. No reason to
                    // continue with these pings when a fix requires a lot of 
                    // intervention from the client.
                    Logger.Debug("Received 401 (Unauthorized), server 'ping' will be suspended.");
                    return HostStatus.Unauthorized;
                }
            }
            catch (Exception ex)
            {
                Logger.Debug("Exception thrown during server 'ping'", ex);
            }
            #endregion

            return HostStatus.Unreachable;
        }

        private void UpdateHostStatus()
        {
            // The ping and the status bookkeeping run while impersonating the monitored principal.
            EltenoPrincipal.Impersonate(principal, delegate
            {
                HostStatus oldHostStatus;
                lock (hostStatusLock)
                {
                    oldHostStatus = lastKnownHostStatus;
                }

                // Unauthorized is final here: no further ping is sent, so the status never leaves
                // Unauthorized within this class.
                if (oldHostStatus == HostStatus.Unauthorized)
                {
                    Logger.Warn("The user session is no longer authorized on the Elteno Server.");
                    return;
                }

                #region Check the new status
                HostStatus newHostStatus;
                // The ping runs outside the lock, so a slow request does not block callers of
                // IsHostOnline or IsUnauthorized.
                newHostStatus = IsHostReachable();
                lock (hostStatusLock)
                {
                    lastKnownHostStatus = newHostStatus;
                }

                if (newHostStatus == HostStatus.Unauthorized)
                {
                    if (timer != null)
                    {
                        // A period of -1 milliseconds disables the timer.
                        timer.Change(TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
                    }

                    Logger.Warn("The user session is no longer authorized on the Elteno Server.");
                }
                #endregion

                // The event fires outside the lock and only on a real transition, for example
                // Reachable to Unreachable.
                if (oldHostStatus != newHostStatus)
                {
                    Logger.InfoFormat("Status changed from '{0}' to '{1}'", oldHostStatus, newHostStatus);

                    if (ServerAvailabilityChanged != null)
                        ServerAvailabilityChanged(this, EventArgs.Empty);
                }
            });
        }

        private void NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
            {
                // Restarts the fast-poll countdown each time the network reappears.
                currentPollNo = NetworkStatusChangedPollNoOfTimes;
                timer?.Change(NetworkStatusChangedPollIntervalMilliseconds, NetworkStatusChangedPollIntervalMilliseconds);
            }

            // Runs on the event thread even when the network is lost, so the status can drop to
            // Unreachable without waiting for the timer.
            UpdateHostStatus();
        }

        private void PeriodicUpdate(object stateInfo)
        {
            UpdateHostStatus();

            HostStatus lastKnownHostStatus;
            lock (hostStatusLock)
            {
                lastKnownHostStatus = this.lastKnownHostStatus;
            }

            // Trace: the network returns and sets the count to 12. If a poll finds the host
            // Reachable, the timer reverts at once. If it stays unreachable, the count drops from
            // 12 to 1 over eleven polls, and the twelfth poll sees 1 and reverts.
            if (currentPollNo == 1 ||
              (currentPollNo > 1 && lastKnownHostStatus == HostStatus.Reachable))
            {
                timer?.Change(normalPingInterval, normalPingInterval);
                currentPollNo = 0;
            }

            // Skipped after a revert because the count is already 0.
            if (currentPollNo > 0)
            {
                currentPollNo--;
            }
        }

        #region IDisposable methods

        /// <summary>
        /// Unsubscribing matters because NetworkChange is a static event, and its handler would
        /// otherwise keep this instance alive and pinging.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }

            NetworkChange.NetworkAvailabilityChanged -= NetworkAvailabilityChanged;
        }
        #endregion

        #endregion

        #region Nested types
        /// <summary>
        /// Reachable maps to online. Unreachable and Unauthorized both map to offline, and only
        /// Unauthorized stops polling.
        /// </summary>
        enum HostStatus
        {
            Reachable,
            Unreachable,
            Unauthorized
        }
        #endregion
    }
    #endregion
}
