namespace DraraNor.LiveView.API
{
    /// <summary>
    /// enum to represent if a query is a LiveView, Active Spaces, or a SQL query
    /// </summary>
    public enum LiveViewQueryLanguage
    {
        /// <summary> LiveView query language and syntax</summary>
        LIVEVIEW,
        /// <summary> SQL query language and syntax</summary>
        SQL,
        /// <summary> ActiveSpaces query </summary>
        ACTIVE_SPACES,
        /// <summary> Another Language</summary>
        OTHER
    }
}
