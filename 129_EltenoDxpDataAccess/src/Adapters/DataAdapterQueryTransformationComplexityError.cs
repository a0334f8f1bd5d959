using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// A data adapter method error describing that the query transformation was too complex.
    /// </summary>
    [DataAccessApi]
    public sealed class DataAdapterQueryTransformationComplexityError : DataAdapterMethodError
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DataAdapterQueryTransformationComplexityError()
        {
        }

        /// <summary>
        /// <see cref="DataAdapterError.GetShortDisplayMessageCore"/>
        /// </summary>
        protected override string GetShortDisplayMessageCore()
        {
            // This error carries no data, so details and context are left empty and only the short
            // localized message is shown.
            return Resources.DataAdapterQueryTransformationComplexityError;
        }

        /// <summary>
        /// <see cref="DataAdapterError.AddErrorDetailsCore"/>
        /// </summary>
        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
        }

        /// <summary>
        /// <see cref="DataAdapterError.AddErrorContextCore"/>
        /// </summary>
        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
        }
    }
}
