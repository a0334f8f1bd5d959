using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// The Win32 message is shown as given; a null or empty message still adds a detail row.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DataAdapterImpersonationError : DataAdapterError
    {
        private readonly string win32ExceptionMessage;

        /// <summary>
        /// Takes the message text only, not the exception.
        /// </summary>
        public DataAdapterImpersonationError(string win32ExceptionMessage)
        {
            this.win32ExceptionMessage = win32ExceptionMessage;
        }

        /// <summary>
        /// Gets a certain number of characters that can be associated to an error message.
        /// </summary>
        protected override string GetShortDisplayMessageCore()
        {
            return Resources.DataAdapterImpersonationError;
        }

        /// <summary>
        /// Adds detailed description of the error.
        /// </summary>
        protected override void AddErrorDetailsCore(IList<LocalizedKeyValuePair> errorDetails)
        {
            // Added unconditionally, unlike external errors which skip empty text.
            errorDetails.Add(new LocalizedKeyValuePair(Resources.DataAdapterImpersonationError_Win32ErrorLabel, win32ExceptionMessage));
        }

        /// <summary>
        /// Adds a certain number of characters that provides context information about the error.
        /// </summary>
        protected override void AddErrorContextCore(IList<LocalizedKeyValuePair> errorContext)
        {
            // Nothing to do.
        }
    }
}
