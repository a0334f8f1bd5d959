namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Enum to convey capabilities that are present in a table. Only a subset of these capabilities
    /// will ever be present, depending on the type of table. Different types of tables can give you
    /// different sets of capabilities, even within the same application.
    /// 
    /// Avoid assuming that all LiveView Server tables will always have any combination of capabilities as you always
    /// need to poll for capabilities, as opposed to assuming that all tables will have the same set of capabilities. The 
    /// reason for this is that a LiveView table may be delegated to some other server on the 
    /// network, so that it isn't being handled directly by that particular LiveView Server instance, or the 
    /// source of the table may not be a data base with the same set of capabilities as another table within a given application.
    /// 
    /// </summary>
    public enum TableCapability {
        /// <summary>Indicates an ability to obtain a snapshot from a given table</summary>
        SNAPSHOT,
        /// <summary>Indicates an ability to subscribe to a table on a continuous or non-snapshot basis</summary>
        CONTINUOUS,
        /// <summary>Indicates an ability to alert on a table - Deprecated, do not use.</summary>
        ALERTS_RULES,
        /// <summary>Indicates an ability to issue delete queries against a given table</summary>
        DELETE,
        /// <summary>Indicates an ability to issue Top-N queries - Deprecated, do not use.</summary>
        TOP_N_QUERIES,
        /// <summary>Indicates an ability to issue time windowed queries on a continuous stream - Deprecated, do not use.</summary>
        TIME_WINDOWED_QUERIES,
        /// <summary>Indicates an ability to publish to a given table</summary>
        PUBLISH,
        /// <summary>Indicates an ability to work with alerts rules on a given table - Deprecated, do not use.</summary>
        ALERT_RULES,
        /// <summary>Indicates an ability to issue Group By queries against the table</summary>
        GROUP_BY_EXPRESSIONS,
        /// <summary>Indicates an ability to issue a query delayed by using the DELAY keyword (Deprecated in v11) - Deprecated, do not use.</summary>
        TIME_DELAYED_QUERIES,
        /// <summary>Indicates an ability to issue queries against aggregate functions</summary>
        AGGREGATE_QUERIES,
        /// <summary>Indicates the ability to be hosted externally to the LiveView server (contact with heartbeat only)</summary>
        CAN_BE_EXTERNALLY_HOSTED,
        /// <summary>Indicates an ability to issue pivot queries</summary>
        PIVOT_QUERIES,
        /// <summary>Indicates an ability to issue queries with HAVING clauses</summary>
        HAVING_QUERIES,
        /// <summary>Indicates an ability to query against calculated columns</summary>
        CALCULATED_COLUMNS
    }
}
