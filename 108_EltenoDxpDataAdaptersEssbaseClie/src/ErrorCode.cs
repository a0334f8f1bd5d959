namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    /// <summary>
    /// Error codes the client process itself answers with, negative so they stay apart from the
    /// Essbase API's own codes.
    /// </summary>
    internal enum ErrorCode : long
    {
        /// <summary>
        /// A request names a connection or query handle that was never opened or is already gone
        /// (the -5000 the other handlers answer with).
        /// </summary>
        APIHandleNotFound = -5000,

        /// <summary>
        /// A request carries a value the client cannot take, such as an unknown log level (as the
        /// SAP BW client's IncorrectLogLevel).
        /// </summary>
        ProtocolError = -3000
    }
}
