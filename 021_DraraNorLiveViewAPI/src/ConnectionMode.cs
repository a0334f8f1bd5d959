namespace DraraNor.LiveView.API {
    /// <summary>
    /// Controls the connection behavior when using the connection setting list in the connection URI.
    /// </summary>
    /// <remarks>
    /// The default mode is <code>SINGLE_CONNECTION_ROUND_ROBIN</code>.
    /// </remarks>
    public enum ConnectionMode {
        /// <summary>Randomly select a single 
        /// connection settings
        /// group. If connecting to that address fails, try another 
        /// randomly selected group. Each connection setting group is tried in turn until 
        /// a connection is successful or all have failed. 
        /// If multiple addresses appear in the connection settings list, 
        /// they are tried in priority order. 
        /// The <code>INACTIVE</code> connection state is not 
        /// utilized by this mode, so the <see cref="ILiveViewConnectionControl"/> interface 
        /// is not available. 
        /// 
        /// Connection aware processing is turned on when using this mode.
        /// </summary>
        SINGLE_CONNECTION_ROUND_ROBIN,
        /// <summary>Randomly select a single 
        /// connection settings
        /// group. If connecting to that address fails, try another 
        /// randomly selected group. Each connection setting group is tried in turn until 
        /// a connection is successful or all have failed. 
        /// If multiple addresses appear in the connection settings list, 
        /// they are tried in priority order. 
        /// The <code>INACTIVE</code> connection state is not 
        /// utilized by this mode, so the <see cref="ILiveViewConnectionControl"/> interface 
        /// is not available. 
        /// 
        /// Connection aware processing is turned on when using this mode.
        /// 
        /// If a connection setting item is configured with priority zero it serves as a 
        /// "preferred host". If the preferred host is not the current connection, a background 
        /// thread checks periodically if it has become available and switches back to the
        /// preferred host when it is.
        /// </summary>
        SINGLE_CONNECT_RETURN_TO_PREFERRED,
        /// <summary>
        /// All connection setting list items are connected at once. One server is designated as the
        /// active server, with the rest on stand-by. That is, Connection Aware Processing (CAP) is in effect.
        /// 
        /// The active connection is the first connection to be successful with the lowest priority setting.
        /// 
        /// Requests are targeted to the active connection. If only one connection points to any server instance
        /// that serves as active connection. If the active connection dies, an arbitrary connection is promoted
        /// to serve as the active one. As well as notify the application through the <see cref="ILiveViewMultiConnection">inactive connection interface</see>.
        /// </summary>
        SIMULTANEOUS_CONNECT_SINGLE_ACTIVE,
        /// <summary>
        /// All connection setting list items are connected at once. One server is designated as the
        /// active server, with the rest on stand-by. That is, Connection Aware Processing (CAP) is in effect.
        /// 
        /// The active connection is the first connection to be successful with the lowest priority setting.
        /// 
        /// Requests are targeted to the active connection. If only one connection points to any server instance
        /// that serves as active connection. If the active connection dies, an arbitrary connection is promoted
        /// to serve as the active one. As well as notify the application through the <see cref="ILiveViewMultiConnection">inactive connection interface</see>.
        /// 
        /// The first connection settings item with priority zero serves as a "preferred host". If the preferred 
        /// host is not the current connection, a background thread checks periodically if it has become available 
        /// and switches back to the preferred host when it is.
        /// </summary>
        SIMULTANEOUS_CONNECT_SINGLE_ACTIVE_RETURN_TO_PREFERRED,
        /// <summary>
        /// All connection setting list items are connected at once, qualities of the query as to favor the one with the highest
        /// priority number, presumably one particular instance of LiveView. This, technically at least, is
        /// the fasted performing mode.
        /// 
        /// The limitations of this mode are that with non-snapshot queries, only the query reply and error messages are 
        /// simultaneously delivered. The events themselves are no simultaneously processed. 
        /// 
        /// Connection Aware Processing (CAP) is turned off, simplifying many operations. 
        /// </summary>
        SIMULTANEOUS_CONNECT_MULTIPLE_ACTIVE
    }
}
