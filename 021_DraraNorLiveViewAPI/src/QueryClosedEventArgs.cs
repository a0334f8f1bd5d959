namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Encapsulates information when a query has been closed.
    /// </summary>
    public class QueryClosedEventArgs : QueryEventArgs
    {
        /// <summary>
        /// The internal constructor means only this library can create closed events.
        /// </summary>
        internal QueryClosedEventArgs() { }
    }
}
