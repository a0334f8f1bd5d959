/*
 * Fetches a cube's timestamp information through a resolved connection and returns it as a
 * transfer object. The request's connection id is looked up first. An unknown id yields error code
 * -5000, a null native handle yields the native error, and exceptions are logged and wrapped. The
 * two aliases keep the native CubeInformation type apart from the transfer type of the same name,
 * since both namespaces are imported.
 */
using JetBrains.Annotations;

using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

using System;

using CubeInformationInternal = Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer.CubeInformation;
using CubeInformationNative = Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx.CubeInformation;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class ListCubeInformationHandler : CommandHandler
    {
        [NotNull]
        private readonly ListCubeInformationRequest request;
        [NotNull]
        private readonly HandleMappings<ConnectionHandle> connectionHandlesMap;

        internal ListCubeInformationHandler(
            [NotNull]
            ListCubeInformationRequest request,
            [NotNull]
            HandleMappings<ConnectionHandle> connectionHandlesMap
        ) : base()
        {
            this.request = request;
            this.connectionHandlesMap = connectionHandlesMap;
        }

        internal override Response Run()
        {
            try
            {
                if (connectionHandlesMap.TryGetValue(request.ConnectionHandle, out var connectionHandle))
                {
                    // The native handle is disposed at the end of this block, after its values
                    // have already been read into the response.
                    using (var cubeInformationHandle = NativeMethods.Instance.ListEssbaseCubeInformation(connectionHandle, request.ApplicationName, request.CubeName, out var error))
                    {
                        if (cubeInformationHandle == null)
                        {
                            return new ErrorResponse(error);
                        }
                        // The six values cover outline modification, load and calculation, each as
                        // a timestamp and a time. They are copied one to one from the native
                        // struct into the transfer object.
                        CubeInformationNative cubeInformation = cubeInformationHandle.CubeInformation;
                        return new ListCubeInformationResponse(
                            new CubeInformationInternal(
                                cubeInformation.OutlineModificationTimestamp,
                                cubeInformation.OutlineModificationTime,
                                cubeInformation.DbLoadedTimestamp,
                                cubeInformation.DbLoadedTime,
                                cubeInformation.DbCalculatedTimestamp,
                                cubeInformation.DbCalculatedTime)
                        );
                    }
                }
                return new ErrorResponse(-5000);
            }
            catch (Exception e)
            {
                Logger.Error("Error listing cube information", e);
                return new ErrorResponse(e);
            }
        }
    }
}
