/*
 * Error for a filter that could not be translated. It shows a fixed localized message, repeats it
 * as the single detail under a title label, and adds no context.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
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
            // Calls the public GetShortDisplayMessage, so the detail always holds the same text as
            // the message.
            errorDetails.Add(new LocalizedKeyValuePair(Resources.DataAdapterFilterTranslationError_ErrorTitle, this.GetShortDisplayMessage()));
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
        }
    }
}
