using System;

namespace DraraNor.LiveView.API {
    /// <summary>
    /// Event args used to notify handler of connection state transitions.
    /// </summary>
    public class ConnectionEventArgs : EventArgs {
        /// <summary>
        /// The type of connection event.
        /// </summary>
        public enum ConnectionEventType {
            /// <summary>
            /// A connection has been established, but not authenticated.
            /// </summary>
            CONNECTION_ESTABLISHED,
            /// <summary>
            /// The connection has been closed.
            /// </summary>
            CONNECTION_CLOSED,
            /// <summary>
            /// The underlying connection has become non-responsive for some reason.
            /// </summary>
            CONNECTION_LOST,
            /// <summary>
            /// The client closed the connection: another name of <see cref="CONNECTION_CLOSED"/>.
            /// </summary>
            CLOSED_CLIENT = CONNECTION_CLOSED,
            /// <summary>
            /// The server side of the connection went away: another name of <see cref="CONNECTION_LOST"/>.
            /// </summary>
            CLOSED_SERVER = CONNECTION_LOST
        }

        /// <summary>
        /// The type of this connection event.
        /// </summary>
        public ConnectionEventType EventType { get; internal set; }

        /// <summary>
        /// The connection that generated this event.
        /// </summary>
        public ILiveViewConnection Connection { get; internal set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="conn">the associated connection</param>
        /// <param name="type">the type of the event</param>
        internal ConnectionEventArgs(ILiveViewConnection conn, ConnectionEventType type)
        {
            // Only ConnectionConfig creates these, with the connection that raised the event.
            Connection = conn;
            EventType = type;
        }
    }
}
