/*
 * Opens a native connection with a user id and password, optionally makes an application and cube
 * active, and registers the connection under a numeric id that later requests use to find it.
 * Requests not set to use database credentials are refused with error code -1000 before anything
 * native is called. The registered id is the handle's pointer value, which is returned to the
 * caller in the response.
 */
using JetBrains.Annotations;

using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

using System;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class OpenConnectionHandler : CommandHandler
    {
        [NotNull]
        private readonly OpenConnectionRequest request;
        [NotNull]
        private readonly HandleMappings<ConnectionHandle> connectionHandlesMap;

        internal OpenConnectionHandler(
            [NotNull]
            OpenConnectionRequest request,
            [NotNull]
            HandleMappings<ConnectionHandle> connectionHandlesMap) : base()
        {
            this.request = request;
            this.connectionHandlesMap = connectionHandlesMap;
        }

        internal override Response Run()
        {
            ConnectionHandle connectionHandle = null;
            try
            {
                if (request.AuthenticationSettings.UseDatabaseCredentials)
                {
                    connectionHandle = NativeMethods.Instance.OpenEssbaseConnection(
                        request.ServerAddress,
                        request.AuthenticationSettings.UserId,
                        request.AuthenticationSettings.Password,
                        out var error);

                    if (connectionHandle == null)
                    {
                        return new ErrorResponse(error);
                    }
                }
                else
                {
                    return new ErrorResponse(-1000);
                }

                // The active cube is set only when both application and cube names are non-blank.
                // If either is blank the step is skipped and the connection is still registered.
                if (!string.IsNullOrWhiteSpace(request.ActiveApplication)
                    && !string.IsNullOrWhiteSpace(request.ActiveCube)
                    && !NativeMethods.Instance.SetActiveEssbaseCube(connectionHandle, request.ActiveApplication, request.ActiveCube, out var error2))
                {
                    // Disposed here because the connection has not yet been added to the map and
                    // nothing else would close it.
                    connectionHandle.Dispose();
                    return new ErrorResponse(error2);
                }

                long mappingId = connectionHandle.Pointer.ToInt64();
                connectionHandlesMap.Add(mappingId, connectionHandle);
                return new OpenConnectionResponse(mappingId);
            }
            catch (Exception e)
            {
                Logger.Error("Error opening connection", e);
                // Covers failures after the connection opened, such as setting the cube or
                // registering it, so the connection is closed rather than left open.
                if (connectionHandle != null)
                {
                    connectionHandle.Dispose();
                }
                return new ErrorResponse(e);
            }
        }
    }
}
