/*
 * Answers whether the native API was initialized, using a status and error code fixed when the
 * handler is built.
 */
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class IsApiInitializedHandler : CommandHandler
    {
        internal IsApiInitializedHandler(bool initialized, long essbaseErrorCode)
        {
            this.initialized = initialized;
            this.essbaseErrorCode = essbaseErrorCode;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Elteno.Dxp.Data.Adapters.Essbase.Client.Log.Logger.Error(System.String,System.Exception)", Justification = "Logging message do require localization")]
        internal override Response Run()
        {
            Response response;
            // Success gives TrueResponse; otherwise the stored native error code is returned in an
            // ErrorResponse. Neither path makes a native call.
            if (initialized)
            {
                response = new TrueResponse();
            }
            else
            {
                response = new ErrorResponse(essbaseErrorCode);
            }

            return response;
        }

        private readonly bool initialized;
        private readonly long essbaseErrorCode;
    }
}
