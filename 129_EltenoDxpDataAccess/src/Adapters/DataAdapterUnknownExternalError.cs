using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A data adapter error describing an error returned by the datasource which cannot be more specifically described.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterUnknownExternalError : DataAdapterExternalError
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="externalError"></param>
        public DataAdapterUnknownExternalError(string externalError)
            : base(externalError)
        {
        }

        /// <summary>
        /// <see cref="DataAdapterError.GetShortDisplayMessageCore"/>
        /// </summary>
        protected override string GetShortDisplayMessageCore()
        {
            // Only the short message is specific here; the external error text is kept by the base
            // type.
            return Resources.DataAdapterUnknownExternalError;
        }
    }
}
