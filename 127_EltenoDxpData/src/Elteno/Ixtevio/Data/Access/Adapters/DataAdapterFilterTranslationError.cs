using System.Collections.Generic;
using Elteno.Ixtevio.Data.Access.Adapters;
using Elteno.Ixtevio.Data.Properties;
using Elteno.Ixtevio.Internal;

namespace Elteno.Ixtevio.Data.Access.Adapters
{
    [DoNotUseOutsideAssembly]
    internal sealed class DataAdapterFilterTranslationError : DataAdapterError
    {
        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterFilterTranslationError_ErrorMessage;
        }

        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            errorDetails.Add(new LocalizedKeyValuePair(Resources.DataAdapterFilterTranslationError_ErrorTitle, this.GetShortDisplayMessage()));
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
        }
    }
}
