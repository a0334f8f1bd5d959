using System;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments for a failover to a connection that was already open.
    /// </summary>
    public class SmoothFailoverEventArgs : EventArgs
    {
        /// <summary>
        /// The connection that failed.
        /// </summary>
        public ILiveViewConnectionControl FailedConnection { get; private set; }

        /// <summary>
        /// The connection that took over.
        /// </summary>
        public ILiveViewConnectionControl NewConnection { get; private set; }

        internal SmoothFailoverEventArgs(ILiveViewConnectionControl failedConnection, ILiveViewConnectionControl newConnection)
        {
            FailedConnection = failedConnection;
            NewConnection = newConnection;
        }
    }
}
