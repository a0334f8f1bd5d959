using System;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments for the loss of a connection that was not the current one.
    /// </summary>
    public class SecondaryConnectionLostEventArgs : EventArgs
    {
        /// <summary>
        /// The secondary connection that was lost.
        /// </summary>
        public ILiveViewConnectionControl LostConnection { get; private set; }

        internal SecondaryConnectionLostEventArgs(ILiveViewConnectionControl lostConnection)
        {
            LostConnection = lostConnection;
        }
    }
}
