namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Actions that can be configured to control whether or not an action of that <see cref="PermissionType"/> will be
    /// allowed or denied
    /// </summary>
    public enum PermissionAction
    {
        /// <summary>Permission to execute a query</summary>
        QUERY,
        /// <summary>Permission to publish data to a table</summary>
        PUBLISH,
        /// <summary>Permission to delete data from a table</summary>
        DELETE,
        /// <summary>Permission to delete data from a table where all data are emitted by the client issuing the request</summary>
        DELETE_SELF,
        /// <summary>Permission to manage all tables</summary>
        MANAGE,
        /// <summary>Permission to add an object</summary>
        ADD,
        /// <summary>Permission to remove an object</summary>
        REMOVE,
        /// <summary>Permission to apply actions on an alert</summary>
        ALERT,
        /// <summary>Permission to get an object</summary>
        GET,
        /// <summary>Permission to set an object</summary>
        SET,
        /// <summary>Permission to set an object that is only emitted by this connection/session</summary>
        SET_SELF,
        /// <summary>Permission to list objects</summary>
        LIST,
        /// <summary>Permission to list objects that are only emitted by this connection/session</summary>
        LIST_SELF,
        /// <summary>Permission to get information about a subject</summary>
        INFO,
        /// <summary>Permission to send an object</summary>
        SEND,
        /// <summary>Permission to stop a query</summary>
        STOP,
        /// <summary>Permission to kill a session</summary>
        KILL,
        /// <summary>Permission to issue email alert actions on a table</summary>
        ALERT_ACTION_EMAIL,
        /// <summary>Permission to issue Java alert actions on a table</summary>
        ALERT_ACTION_JAVA,
        /// <summary>Permission to issue OS command alert actions on a table</summary>
        ALERT_ACTION_OSCMD,
        /// <summary>Permission to issue publish alert actions on a table</summary>
        ALERT_ACTION_PUBLISH,
        /// <summary>Permission to issue LiveView publish alert actions on a table</summary>
        ALERT_ACTION_LVPUBLISH,
        /// <summary>Permission to issue send tuple alert actions on a table</summary>
        ALERT_ACTION_SENDTUPLE,
        /// <summary>Permission to issue delete query alert actions on a table</summary>
        ALERT_ACTION_DELETE,
        /// <summary>Permission to issue invoke HTTP alert actions on a table</summary>
        ALERT_ACTION_INVOKEHTTP,
        /// <summary>Permission to attempt to execute an import</summary>
        IMPORT,
        /// <summary>Permission to attempt to export data</summary>
        EXPORT,
        /// <summary>All the view actions that can be performed on a table</summary>
        ALL
    }
}
