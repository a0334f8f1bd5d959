using System;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments passed to connection establishment event handler.
    /// </summary>
    public class ConnectionEstablishedEventArgs : EventArgs
    {
        /// <summary>
        /// The newly established connection.
        /// </summary>
        public ILiveViewConnectionControl NewConnection { get; private set; }


        /// <summary>
        /// Indicates if the provided connection is the last connection that has 
        /// been established ( as opposed to a connection that was established and
        /// lost before a handler could process this event).
        /// </summary>
        public bool IsCurrent { get; private set; }

        /// <summary>
        /// The isCurrent flag is false when a newer connection replaced this one before the event
        /// was handled.
        /// </summary>
        internal ConnectionEstablishedEventArgs(ILiveViewConnectionControl newConnection, bool isCurrent)
        {
            this.NewConnection = newConnection;
            this.IsCurrent = isCurrent;
        }

    }
}
