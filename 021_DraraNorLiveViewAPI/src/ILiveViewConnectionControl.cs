using System;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Gives more connection detail information about a <see cref="ILiveViewConnection"/>,
    /// available only when using <see cref="ConnectionMode.SINGLE_CONNECT_RETURN_TO_PREFERRED"/>
    /// or <see cref="ConnectionMode.SIMULTANEOUS_CONNECT_SINGLE_ACTIVE_RETURN_TO_PREFERRED"/>.
    ///  </summary>
    public interface ILiveViewConnectionControl
    {
        /// <summary>
        /// Return to the caller the configuration information supplied when making the LiveView connection.
        /// </summary>
        ///
        /// <returns>
        /// A <see cref="ConnectionConfig"/> object.
        /// </returns>
        ConnectionConfig ConnectionConfig
        {
            // The configuration supplied when the connection was made, not any state derived from
            // it later.
            get; 
        }

        /// <summary>
        /// Return the socket address used to form the underlying LiveView connection.
        /// </summary>
        ///
        /// <returns>
        /// A <see cref="LiveViewURI"/> object, or null if no LiveView connection has been made.
        /// </returns>
        LiveViewURI URI
        {
            // Null until a connection has been made through this control.
            get;  
        }

        /// <summary>
        /// Is the <see cref="ILiveViewConnectionControl"/> the one used for all LiveView client requests?
        /// </summary>
        ///
        /// <returns>
        /// true if used by via <see cref="ILiveViewConnection"/>. While
        /// only 1 <see cref="ILiveViewConnectionControl"/> is marked current, all are connected in
        /// this mode and ready for a reconection.
        /// 
        /// true if the underlying connection is current.
        /// </returns>
        bool IsCurrent
        {
            // Only one control is current at a time, even though the others may also be connected.
            get;
        }

        /// <summary>
        /// The current state of the connection.
        /// </summary>
        /// <returns>
        /// Value describing it's current state.
        /// </returns>
        ConnectionState ConnectionState
        {
            // Computed on each read from the underlying connection, so two reads can differ.
            get;
        }

        /// <summary>
        /// Time stamp of the most recent time the instance successfully made a connection 
        /// using the socket address.
        /// </summary>
        /// <returns>
        /// A <see cref="DateTime"/> object.
        /// </returns>
        DateTime LastSuccessfulConnect
        {
            // Refers to this control's own address only, not to the multi-connection as a whole.
            get;
        }

        /// <summary>
        /// The LiveView Server's version provided to the client upong the most recent connection.
        /// </summary>
        /// <returns>
        /// A <see cref="ServerVersion"/> object.
        /// </returns>
        ServerVersion Version
        {
            // Taken from the most recent successful connection, so it can change after a reconnect
            // to a different server.
            get;
        }

        /// <summary>
        /// The number of times a connection was attempted to the socket address.
        /// </summary>
        ///
        /// <returns>
        /// An integer.
        /// </returns>
        int RetryCount
        {
            // Counts attempts against this address, including failed ones.
            get;
        }

        /// <summary>
        /// Switch the active state of a connection. Activating an instance causes all connections with less
        /// priority to deactivate.
        /// Connections with less priority are then only activated with loss of all other connections.
        /// De-activating a higher priority connection causes all other connections to connect at once and perform the 
        /// SIMULTANEOUS_CONNECT_SINGLE_ACTIVE logic.
        /// </summary>
        ///
        /// <param name="isActive">
        /// isActive flag, true indicates the connection shall be activated.
        /// </param>
        void SetActive(Boolean isActive);
    }
}
