/*
 * Checks a connection's outline through the native layer and reports whether its dimension names
 * are sufficient. If they are not, it also returns the dimension name data the native call
 * produced. That native name array is copied into transfer objects and then released in the
 * finally block.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class CheckOutlineHandler : CommandHandler
    {
        internal CheckOutlineHandler(CheckOutlineRequest request, HandleMappings<ConnectionHandle> connectionHandlesMap)
        {
            this.request = request;
            this.connectionHandlesMap = connectionHandlesMap;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Elteno.Dxp.Data.Adapters.Essbase.Client.Log.Logger.Error(System.String,System.Exception)", Justification = "Logging message do require localization")]
        internal override Response Run()
        {
            // Declared outside the try so the finally block can dispose whatever array the native
            // call handed back, whether the handler succeeds, returns an error or throws.
            DimensionNameDataArrayHandle arrayHandle = null;
            try
            {
                // An unknown connection key answers APIHandleNotFound before any native call is
                // made.
                if (!connectionHandlesMap.TryGetValue(request.ConnectionHandle, out var connectionHandle))
                {
                    return new ErrorResponse((long)ErrorCode.APIHandleNotFound);
                }

                // A false return forwards the native error code as the response.
                if (!NativeMethods.Instance.CheckEssbaseOutline(connectionHandle, request.UseAliases, request.AliasTableName, out var enoughDimensionName, out arrayHandle, out var errorCode))
                {
                    return new ErrorResponse(errorCode);
                }

                // When the names are enough, no list is sent (null). Otherwise ToArray copies
                // every entry out now, because the native array is disposed in finally before the
                // response is used.
                Internal.Transfer.DimensionNameData[] dimensionNameData = enoughDimensionName
                    ? null
                    : arrayHandle.ToArray()
                        .Select(nameData => new Internal.Transfer.DimensionNameData(nameData.Name, nameData.Alias, nameData.UniqueName, nameData.Description))
                        .ToArray();

                return new CheckOutlineResponse(enoughDimensionName, dimensionNameData);
            }
            catch (Exception exception)
            {
                Logger.Error("Error checking outline for " + request.ConnectionHandle, exception);
                return new ErrorResponse(exception);
            }
            finally
            {
                arrayHandle?.Dispose();
            }
        }

        private readonly CheckOutlineRequest request;
        private readonly HandleMappings<ConnectionHandle> connectionHandlesMap;
    }
}
