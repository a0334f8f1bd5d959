using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A data adapter method error describing that the external query was too complex.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterTooComplexExternalQueryError : DataAdapterExternalQueryError
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="externalError">The error message from the external database.</param>
        /// <param name="externalQueryString">The query string sent to the external database resulting in the error.</param>
        public DataAdapterTooComplexExternalQueryError(string externalError, string externalQueryString) 
            : base(externalError, externalQueryString)
        {
        }

        /// <summary>
        /// <see cref="DataAdapterError.GetShortDisplayMessageCore"/>
        /// </summary>
        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterTooComplexExternalQueryError;
        }
    }
}
