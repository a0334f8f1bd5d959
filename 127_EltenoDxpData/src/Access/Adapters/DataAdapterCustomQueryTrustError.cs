/*
 * Error for a custom query that is not trusted. Its message formats a localized resource with the
 * query name, its details list that name under a custom-query label, and it adds no context.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    [DoNotUseOutsideAssembly]
    internal class DataAdapterCustomQueryTrustError : DataAdapterError
    {
        private readonly string customQueryName;

        public DataAdapterCustomQueryTrustError(string customQueryName)
        {
            // The name is stored as given and used in both the message and the detail entry.
            this.customQueryName = customQueryName;
        }

        protected override string GetShortDisplayMessageCore()
        {
            return Localization.Format(Resources.UntrustedCustomQueryMessage, this.customQueryName);
        }

        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            errorDetails.Add(new LocalizedKeyValuePair(Resources.Resources_DataAdapterCustomQueryTrustError_CustomQueryLabel, this.customQueryName));
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
        }
    }
}
