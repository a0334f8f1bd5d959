namespace Elteno.Dxp.Application.WebView
{
    /// <summary>
    /// Status of a <see cref="IReadResult"/> instance.
    /// </summary>
    internal enum ReadResultStatus
    {
        /// <summary>
        /// The read operation has completed without any error.
        /// </summary>
        Ok = 1,
        /// <summary>
        /// The query should be ignored, because the request was stale.
        /// </summary>
        Ignored = 2,
        /// <summary>
        /// The query is not yet executed.
        /// </summary>
        Pending = 3,
        /// <summary>
        /// The query was executed but an error occurred.
        /// </summary>
        Error = 4,
        //Timeout already exists in HttpStatus
    }
}
