/*
 * Closes a connection by key: the handle is taken out of the shared map and then disposed. The
 * answer is TrueResponse whether or not the key was known.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class DropConnectionHandler : CommandHandler
    {
        internal DropConnectionHandler(DropConnectionRequest request, HandleMappings<ConnectionHandle> connectionHandlesMap)
        {
            this.request = request;
            this.connectionHandlesMap = connectionHandlesMap;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Elteno.Dxp.Data.Adapters.Essbase.Client.Log.Logger.Error(System.String,System.Exception)", Justification = "Logging message do require localization")]
        internal override Response Run()
        {
            try
            {
                if (connectionHandlesMap.TryGetValue(request.ConnectionHandle, out var connectionHandle))
                {
                    // Removed before disposal, so later lookups by other handlers miss the key
                    // instead of finding a handle that is being released. If Dispose throws, the
                    // entry is already gone and an ErrorResponse is returned.
                    connectionHandlesMap.Remove(request.ConnectionHandle);
                    connectionHandle.Dispose();
                }

                // Dropping an unknown or already dropped key still succeeds.
                return new TrueResponse();
            }
            catch (Exception exception)
            {
                Logger.Error("Error dropping connection " + request.ConnectionHandle, exception);
                return new ErrorResponse(exception);
            }
        }

        private readonly DropConnectionRequest request;
        private readonly HandleMappings<ConnectionHandle> connectionHandlesMap;
    }
}
