/*
 * Error for adapter credentials that are not available. It shows one fixed localized message, adds
 * no detail or context entries, and reports that it has no important details.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal sealed class DataAdapterCredentialsNotAvailableError : DataAdapterError
    {
        protected override string GetShortDisplayMessageCore()
        {
            return Elteno.Dxp.Data.Properties.Resources.DataAdapterCredentialsNotAvailableError;
        }

        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
        }

        protected override bool HasImportantDetailsCore()
        {
            return false;
        }
    }
}
