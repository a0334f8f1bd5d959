/*
 * Wraps an untranslated internal error message as a method error. Its short message is always the
 * fixed generic resource string; the raw text appears only as a labelled detail entry.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Properties;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal sealed class DataAdapterInternalError : DataAdapterMethodError
    {
        internal DataAdapterInternalError(string internalError)
        {
            InternalError = internalError;
        }

        private string InternalError { get; set; }

        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterGenericInternalError;
        }

        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            // The detail entry is added even when InternalError is null or empty.
            errorDetails.Add(new LocalizedKeyValuePair(Resources.DataAdapterInternalError_InternalErrorLabel, InternalError));
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
            // Nothing to do.
        }
    }
}
