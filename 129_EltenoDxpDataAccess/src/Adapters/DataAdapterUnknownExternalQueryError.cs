using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A data adapter method error describing a problem with the external query for which a more specific cause cannot be described.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterUnknownExternalQueryError : DataAdapterExternalQueryError
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="externalError">The error message from the external database.</param>
        /// <param name="externalQueryString">The query string sent to the external database resulting in the error.</param>
        public DataAdapterUnknownExternalQueryError(string externalError, string externalQueryString)
            : base(externalError, externalQueryString)
        {
        }

        /// <summary>
        /// <see cref="DataAdapterError.GetShortDisplayMessageCore"/>
        /// </summary>
        protected override string GetShortDisplayMessageCore()
        {
            // Used when the external query failed for a reason that none of the more specific
            // query error types covers.
            return Resources.DataAdapterUnknownExternalQueryError;
        }
    }
}
