using System;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments for a failover with no open connection to take over.
    /// </summary>
    public class RoughFailoverEventArgs : EventArgs
    {
        /// <summary>
        /// The connection that failed.
        /// </summary>
        public ILiveViewConnectionControl FailedConnection { get; private set; }

        internal RoughFailoverEventArgs(ILiveViewConnectionControl failedConnection)
        {
            FailedConnection = failedConnection;
        }
    }
}
