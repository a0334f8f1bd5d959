using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    [DoNotUseOutsideAssembly]
    internal sealed class DataAdapterMarkingTranslationError : DataAdapterMethodError
    {
        private readonly string localizedShortDisplayMessage;

        /// <summary>
        /// The message must already be localized; it is the only content this error has.
        /// </summary>
        public DataAdapterMarkingTranslationError(string localizedShortDisplayMessage)
        {
            this.localizedShortDisplayMessage = localizedShortDisplayMessage;
        }

        /// <summary>
        /// Gets a certain number of characters that can be associated to an error message.
        /// </summary>
        /// <remarks>
        /// The string is localized by the calling code.
        /// </remarks>
        protected override string GetShortDisplayMessageCore()
        {
            // Returned unchanged; null is passed on as is.
            return localizedShortDisplayMessage;
        }

        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            // Nothing to do.
        }

        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
            // Nothing to do.
        }
    }
}
