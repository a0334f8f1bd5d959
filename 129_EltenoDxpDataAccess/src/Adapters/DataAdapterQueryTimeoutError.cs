using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A data adapter method error describing that the external query timed out.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterQueryTimeoutError : DataAdapterExternalQueryError
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="externalError">The error message from the external database.</param>
        /// <param name="externalQueryString">The query string sent to the external database resulting in the error.</param>
        public DataAdapterQueryTimeoutError(string externalError, string externalQueryString)
            : base(externalError, externalQueryString)
        {
        }

        /// <summary>
        /// <see cref="DataAdapterError.GetShortDisplayMessageCore"/>
        /// </summary>
        protected override string GetShortDisplayMessageCore()
        {
            // Only the short message is overridden; the external error and query string are
            // handled by the base type.
            return Resources.DataAdapterQueryTimeoutError;
        }
    }
}
