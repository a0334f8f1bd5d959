namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Odbo
{
    // See oleauto.h or IErrorInfo.hpp for a list of error codes.

    /// <summary>
    /// List of common error codes for COM Interop.
    /// </summary>
    internal enum ComErrorCode : int
    {
        /// <summary>
        /// The object cannot take the operation. For example, cannot find the provider, the
        /// connect failed, the query failed, and so on.
        /// </summary>
        ObjectNoLongerValid = -2146824868,

        /// <summary>
        /// ProvideCannotBeFound. The connection attempt did not find the data source provider in the
        /// registry.
        /// </summary>
        ProvideCannotBeFound = -2146824582,

        /// <summary>
        /// ObjectClosed. The method canceled on a closed Recordset object.
        /// </summary>
        ObjectClosed = -2146824584,

        /// <summary>
        /// Operation requires a closed object.
        /// </summary>
        UnableToPerformOperation = -2146825037,

        /// <summary>
        /// Authentication failed (login process)
        /// </summary>
        AuthorizationFailed = -2147217843
    }
}
