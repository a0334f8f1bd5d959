namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Securable elements (tables, connections, sessions, etc) to which access permissions can be granted
    /// </summary>
    public enum PermissionType
    {
        /// <summary>Permission to connect to the server</summary>
        CONNECT,
        /// <summary>Permission to shutdown</summary>
        SHUTDOWN,
        /// <summary>Permission to act upon some table or aspect of a table</summary>
        TABLE,
        /// <summary>Permission to get and set an entire tuple</summary>
        TUPLE,
        /// <summary>Permission to apply action to an alert</summary>
        ALERT,
        /// <summary>Permission to apply actions to an alert group</summary>
        ALERTGROUP,
        /// <summary>Permission to take actions in response to an alert</summary>
        ALERTACTION,
        /// <summary>Permmission to use Cluster Management functions</summary>
        CLUSTERMANAGE,
        /// <summary>Permission to create, delete, use workspaces</summary>
        WORKSPACE,
        /// <summary>Permission to implement session APIs</summary>
        SESSION,
        /// <summary>Permission to execute queries and control them</summary>
        QUERY,
        /// <summary>Permission to publish data to tables</summary>
        PUBLISHER,
        /// <summary>Permission to implement row level security</summary>
        RLS,
        /// <summary>Permission to get info from the server</summary>
        SBINFO,
        /// <summary>Permission to get metadata</summary>
        METADATA,
        /// <summary>Permission to perform any operation on any object in the server</summary>
        ALL
    }
}
