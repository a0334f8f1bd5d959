namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Event arguments for an error reported on a query.
    /// </summary>
    public class QueryExceptionEventArgs : QueryEventArgs
    {
        /// <summary>
        /// The error.
        /// </summary>
        public LiveViewException Exception { get; private set; }

        internal QueryExceptionEventArgs(LiveViewException exception)
        {
            Exception = exception;
        }
    }
}
