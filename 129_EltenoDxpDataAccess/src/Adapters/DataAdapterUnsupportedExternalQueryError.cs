using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A data adapter method error describing an unsupported external query.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterUnsupportedExternalQueryError : DataAdapterExternalQueryError
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="externalError">The error message from the external database.</param>
        /// <param name="externalQueryString">The query string sent to the external database resulting in the error.</param>
        public DataAdapterUnsupportedExternalQueryError(string externalError, string externalQueryString)
            : base(externalError, externalQueryString)
        {
        }

        /// <summary>
        /// <see cref="DataAdapterError.GetShortDisplayMessageCore"/>
        /// </summary>
        protected override string GetShortDisplayMessageCore()
        {
            // Only the short message differs; the external error and query string are kept by the
            // base type.
            return Resources.DataAdapterUnsupportedExternalQueryError;
        }
    }
}
