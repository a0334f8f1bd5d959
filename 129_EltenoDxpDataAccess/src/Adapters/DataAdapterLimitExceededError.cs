using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Properties;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents an error saying the limit of allowed user connections had been exceeded.
    /// </summary>
    internal class DataAdapterLimitExceededError : DataAdapterMethodError
    {
        /// <summary>
        /// No constructor data: the message and hint come only from resources.
        /// </summary>
        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterLimitExceededError;
        }

        protected override string GetHintCore()
        {
            return Resources.DataAdapterLimitExceededErrorHint;
        }

        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            // Nothing to do.
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
            // Nothing to do.
        }

        protected override string GetHelpTopicIdCore()
        {
            // Fixed help topic identifier used to link the error to its help page.
            return "209115";
        }

        /// <summary>
        /// No detail or context rows are added, so there is nothing important to show.
        /// </summary>
        protected override bool HasImportantDetailsCore()
        {
            return false;
        }
    }
}
