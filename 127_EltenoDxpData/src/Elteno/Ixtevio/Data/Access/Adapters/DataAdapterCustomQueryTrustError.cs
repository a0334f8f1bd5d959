using System.Collections.Generic;
using Elteno.Ixtevio.Data.Access.Adapters;
using Elteno.Ixtevio.Data.Properties;
using Elteno.Ixtevio.Internal.Utilities;
using Elteno.Ixtevio.Internal;

namespace Elteno.Ixtevio.Data.Access.Adapters
{
    [DoNotUseOutsideAssembly]
    internal class DataAdapterCustomQueryTrustError : DataAdapterError
    {
        private readonly string customQueryName;

        public DataAdapterCustomQueryTrustError(string customQueryName)
        {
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
