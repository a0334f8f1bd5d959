/*
 * Holds a short message and a detail list that the caller has already localized. It hands them
 * back unchanged when the base error asks for its message and details, and it adds no context
 * entries.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access.Adapters
{
    internal class DataAdapterKnownRuntimeError : DataAdapterMethodError
    {
        private readonly string localizedShortDisplayMessage;
        private readonly IList<LocalizedKeyValuePair> localizedErrorDetails;

        public DataAdapterKnownRuntimeError(string localizedShortDisplayMessage, IList<LocalizedKeyValuePair> localizedErrorDetails)
        {
            this.localizedShortDisplayMessage = localizedShortDisplayMessage;
            // A null detail list becomes an empty list, so the loop in AddErrorDetailsCore never
            // sees null.
            this.localizedErrorDetails = localizedErrorDetails ?? new List<LocalizedKeyValuePair>();
        }

        protected override string GetShortDisplayMessageCore()
        {
            return localizedShortDisplayMessage;
        }

        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            // The list is kept by reference, so later changes the caller makes to it show up here.
            foreach (LocalizedKeyValuePair information in localizedErrorDetails)
            {
                errorDetails.Add(information);
            }
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
            // Nothing to do.
        }
    }
}
