/*
 * Error saying a data adapter is not available, with an optional reason. Without a reason the
 * message is the given text. With one, both are formatted into a localized message and the reason
 * is also added as a detail.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access.Adapters
{
    [DoNotUseOutsideAssembly]
    internal sealed class DataAdapterNotAvailableError : DataAdapterError
    {
        private readonly string errorMessage;
        private readonly string errorReason;

        public DataAdapterNotAvailableError(string errorMessage, string errorReason)
        {
            this.errorMessage = errorMessage;
            this.errorReason = errorReason;
        }

        public string ErrorReason
        {
            get
            {
                return errorReason;
            }
        }

        protected override string GetShortDisplayMessageCore()
        {
            // For example, message "Adapter missing" with a reason of null or "" returns "Adapter
            // missing" unchanged.
            if (string.IsNullOrEmpty(errorReason))
            {
                return errorMessage;
            }

            return Localization.Format(Resources.StandInConnectorErrorMessage,
                this.errorMessage, this.errorReason);
        }

        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            // Only null is checked here, unlike the message, so an empty reason still adds a
            // detail with an empty value.
            if (errorReason != null)
            {
                errorDetails.Add(new LocalizedKeyValuePair(Resources.DataAdapterNotAvailableError_ReasonLabel, errorReason));
            }
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
        }
    }
}
