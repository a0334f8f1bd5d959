namespace DraraNor.LiveView.API.Alerts
{
    /// <summary>
    /// Alert Rule Action Types
    /// </summary>
    public enum ActionType
    {
        /// <summary>Send Email Action</summary>
        SEND_EMAIL,
        /// <summary>Execute Java Action</summary>
        EXECUTE_JAVA,
        /// <summary>Execute OS Command Action</summary>
        EXECUTE_OS_COMMAND,
        /// <summary>Issue ActiveSpaces Publish Alert</summary>
        PUBLISH_ALERT,
        /// <summary>Issue LiveView Publish Alert</summary>
        LV_PUBLISH_ALERT,
        /// <summary>Send LiveView tuple from query result</summary>
        SEND_TUPLE,
        /// <summary>SEND HTTP REST VERB WITH HEADERS</summary>
        INVOKE_HTTP,
        /// <summary>Issue a delete query on a table when conditions are met</summary>
        ISSUE_DELETE_QUERY
    }

    /// <summary>
    /// Alert Rule Type - Query or Cron
    /// </summary>
    public enum AlertType
    {
        /// <summary> A LiveViewQuery Alert is executed whenever a new LiveView Query returns a value </summary>
        QueryAlert,
        /// <summary> A Cron Alert is executed on some periodic basis, defined with an OS Cron-like string </summary>
        CronAlert
    }
}
