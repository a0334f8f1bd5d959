using System;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments for a failed attempt to reconnect.
    /// </summary>
    public class ReconnectFailedEventArgs : EventArgs
    {
        /// <summary>
        /// The connection that failed.
        /// </summary>
        public ILiveViewConnectionControl FailedConnection { get; private set; }

        /// <summary>
        /// How many attempts have failed in a row.
        /// </summary>
        public int FailureCount { get; private set; }

        internal ReconnectFailedEventArgs(ILiveViewConnectionControl failedConnection, int failureCount)
        {
            FailedConnection = failedConnection;
            FailureCount = failureCount;
        }
    }
}
