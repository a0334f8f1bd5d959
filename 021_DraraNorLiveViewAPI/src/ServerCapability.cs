namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Capabilities that a server may or may not possess, allowing the <see cref="SystemCapabilities"/>
    /// instance to determine what actions can be
    /// taken on a per-server basis
    /// </summary>
    public enum ServerCapability
    {
        /// <summary>Indicates an ability to reference tables in a LiveView location string</summary>
        REFERENCES_TABLES_DIRECTLY,
        /// <summary>Indicates awareness of different client versions - should always be true</summary>
        CLIENT_VERSION_AWARE,
        /// <summary>
        /// Indicates an ability to accept and process separately transmitted extended keys,
        /// as opposed to tables with keys embedded in the schema
        /// </summary>
        ACCEPTS_SEPARATELY_TRANSMITTED_EXTENDED_KEYS,
        /// <summary>Indicates that the server supports use of the PublishV2 API</summary>
        PUBLISH_V2,
        /// <summary>Indicates that the server supports specifying byte order on publish.</summary>
        PUBLISH_SUPPORTS_BYTE_ORDER,
        /// <summary>Indicates that the server supports use of alert rules</summary>
        ALERT_RULES,
        /// <summary>Indicates that the server supports alerts with queries written as strings</summary>
        ALERT_WITH_QUERY_STRING,
        /// <summary>Indicates that the server supports alerts with rules that are specified by Guid</summary>
        ALERT_WITH_GUID,
        /// <summary>Indicates that the server supports aggregate mark generation. Not recommended for direct use.
        /// Access aggregate markers through a table with TableCapability.IS_AGGREGATABLE instead</summary>
        AGGREGATE_MARK_GENERATION,
        /// <summary>Indicates that the server supports blocking mode on delete queries</summary>
        BLOCKING_DELETE_QUERY,
        /// <summary>Indicates that the server supports alerts with quiescence configuration</summary>
        ALERT_WITH_QUIESCENCE,
        /// <summary>Indicates that the server supports full schema reporting, removing the need for direct connector
        /// references and various other limitations</summary>
        FULL_SCHEMAS,
        /// <summary>Indicates that the server supports reporting the data value on a Remove message</summary>
        DATA_ON_REMOVE_MESSAGE,
        /// <summary>Indicates that the server supports non-standard data providers as the source of a table</summary>
        PLUGGABLE_TABLE_PROVIDERS,
        /// <summary>Indicates that the server is capable of external live view hosting - only applicable to 
        /// LiveView servers, but not all of them. Do not trust the return value of TableCapability.CanBeExternallyHosted
        /// if this is not true. It may not have been reported prior to v10.3.1.0</summary>
        EXTERNAL_LIVE_VIEW_HOSTING,
        /// <summary>Indicates that the server supports alerts with a cluster group name specified.
        /// This vastly improves alert latency in LiveView v11+ with cluster group aware alerts.
        /// Cluster group targeted alerts will be available in LiveView v11.1.1</summary>
        ALERT_WITH_CLUSTER_GROUP
    }
}
