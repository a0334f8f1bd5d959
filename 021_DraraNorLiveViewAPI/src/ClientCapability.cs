namespace DraraNor.LiveView.API {
    /// <summary>
    /// Client Capabilities. Clients notify the server of what features they support. 
    /// </summary>
    internal enum ClientCapability {
        /// <summary>
        /// Client can use the "full" JSON schema.
        /// Note that when "full" is not specified, we send schemas and fields with an additional outer wrapper. 
        /// </summary>
        FULL_SCHEMA = 0,
        /// <summary>
        /// Client understands complex key fields, including nested tuples and tuple lists. 
        /// Added in Protocol Version 1.1.
        /// </summary>
        COMPLEX_KEYS = 1,
        /// <summary>
        /// Client understands lists and hierarchical tables. This is only 
        /// considered if the server is configured to allow ListTable data types.
        /// Also requires the COMPLEX_KEYS feature. Add in Protocol Version 1.1. 
        /// </summary>
        LISTS_AND_HIERARCHICAL = 2,
        /// <summary>
        /// Client understands the "key" command that contains extended key data. 
        /// Required when combining the <code>COMPLEX_KEYS</code> and streaming transport.
        /// Added in Protocol Version 1.1
        /// </summary>
        ACCEPTS_SEPARATELY_TRANSMITTED_EXTENDED_KEYS = 3,
        /// <summary>
        /// Client understands streaming publish command codes. Added in Protocol Version 1.2. 
        /// </summary>
        PUBLISH_V2 = 4,

        /// <summary>
        /// Client understands the "end-agg-mark" messages. Used when the AUM_SEQ feature is
        /// request in the query config.  Added in Protocol Version 1.2.
        /// </summary>
        AGG_MARK_END = 5,
        
        /// <summary>
        /// Client tolerates longer heart beat delays. LiveView release 11 uses 15 seconds and
        /// release 12 uses 30 seconds UNLESS this capability is exchanged with the server.
        /// Handshake indication includes a "heartbeat-interval" optional attribute.
        /// </summary>
        TOLERATES_REDUCED_HEARTBEAT_RATE = 6,

        /// <summary>
        /// Client tolerates the ending result metadata for alert group names. Added in Protocol Version 1.4.
        /// </summary>
        ALERT_GROUPS = 7
    }
}
