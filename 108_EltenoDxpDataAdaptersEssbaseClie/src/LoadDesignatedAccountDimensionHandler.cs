/*
 * Loads the outline of one named dimension over a resolved connection and returns a response that
 * writes it out later. The native metadata handle is not written here. Instead, the response
 * carries a callback that calls the base class's WriteOutline with the handle and a binary writer,
 * so the handle has to stay open until that callback runs. An unknown connection id gives error
 * code -5000, and a null handle gives the native error.
 */
using JetBrains.Annotations;

using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

using System;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class LoadDesignatedAccountDimensionHandler : AbstractMetadataHandler
    {
        [NotNull]
        private readonly LoadDesignatedAccountDimensionRequest request;
        [NotNull]
        private readonly HandleMappings<ConnectionHandle> connectionHandlesMap;

        internal LoadDesignatedAccountDimensionHandler(
            [NotNull]
            LoadDesignatedAccountDimensionRequest request,
            [NotNull]
            HandleMappings<ConnectionHandle> connectionHandlesMap) : base()
        {
            this.request = request;
            this.connectionHandlesMap = connectionHandlesMap;
        }

        internal override Response Run()
        {
            MetadataHandle metadataHandle = null;
            try
            {
                if (connectionHandlesMap.TryGetValue(request.ConnectionHandle, out var connectionHandle))
                {
                    metadataHandle = NativeMethods.Instance.LoadDesignatedAccountDimension(connectionHandle, request.DimensionName, request.UseAliases, request.AliasTableName, out var error);
                    if (metadataHandle == null)
                    {
                        return new ErrorResponse(error);
                    }
                    // The callback captures this local, and on success Run does not dispose it.
                    MetadataHandle handle = metadataHandle;
                    return new LoadDesignatedAccountDimensionResponse(
                        binaryWriter =>
                        {
                            WriteOutline(handle, binaryWriter);
                        }
                    );
                }
                return new ErrorResponse(-5000);
            }
            catch (Exception e)
            {
                Logger.Error("Error loading metadata", e);
                // On an exception the handle, if one was obtained, is disposed here, since no
                // response will reference it.
                if (metadataHandle != null)
                {
                    metadataHandle.Dispose();
                }
                return new ErrorResponse(e);
            }
        }
    }
}
