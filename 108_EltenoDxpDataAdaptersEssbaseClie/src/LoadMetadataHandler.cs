/*
 * Loads the whole cube outline over a resolved connection, with the request choosing whether
 * aliases from a given alias table are used. It returns a response whose callback later streams
 * the outline through the base class's WriteOutline. An unknown connection id yields error code
 * -5000, and a native failure yields the native error.
 */
using JetBrains.Annotations;

using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

using System;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class LoadMetadataHandler : AbstractMetadataHandler
    {
        [NotNull]
        private readonly LoadMetadataRequest request;
        [NotNull]
        private readonly HandleMappings<ConnectionHandle> connectionHandlesMap;

        internal LoadMetadataHandler(
            [NotNull]
            LoadMetadataRequest request,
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
                    metadataHandle = NativeMethods.Instance.LoadEssbaseMetadata(connectionHandle, request.UseAliases, request.AliasTableName, out var error);
                    if (metadataHandle == null)
                    {
                        return new ErrorResponse(error);
                    }
                    // The handle is captured by the writer callback and must stay undisposed until
                    // the response is serialized, so this path does not dispose it.
                    MetadataHandle handle = metadataHandle;
                    return new LoadMetadataResponse(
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
                // Only the exception path disposes the handle, because no callback will use it
                // after an error response.
                if (metadataHandle != null)
                {
                    metadataHandle.Dispose();
                }
                return new ErrorResponse(e);
            }
        }
    }
}
