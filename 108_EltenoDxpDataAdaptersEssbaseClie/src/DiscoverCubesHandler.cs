/*
 * Lists the cubes reachable through a connection and groups them by application name, returning
 * each application's cube names as a sorted set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class DiscoverCubesHandler : CommandHandler
    {
        internal DiscoverCubesHandler(DiscoverCubesRequest request, HandleMappings<ConnectionHandle> connectionHandlesMap)
        {
            this.request = request;
            this.connectionHandlesMap = connectionHandlesMap;
        }

        internal override Response Run()
        {
            try
            {
                // An unknown connection key answers APIHandleNotFound rather than an empty list.
                if (connectionHandlesMap.TryGetValue(request.ConnectionHandle, out var connectionHandle))
                {
                    var serverData = new Dictionary<string, SortedSet<string>>();
                    // The native list is disposed when the using block ends, after its names have
                    // been copied into serverData. A null list is treated as empty and gives an
                    // empty dictionary.
                    using (var cubeHandles = NativeMethods.Instance.ListEssbaseCubes(connectionHandle))
                    {
                        foreach (QualifiedCubeName qualifiedCubeName in cubeHandles?.ToArray() ?? Array.Empty<QualifiedCubeName>())
                        {
                            // Creates the set on an application's first cube. For example,
                            // App1/CubeB, App2/CubeA and App1/CubeA yield App1 with {CubeA, CubeB}
                            // and App2 with {CubeA}, and a repeated pair is stored only once.
                            if (!serverData.TryGetValue(qualifiedCubeName.ApplicationName, out var applicationData))
                            {
                                applicationData = new SortedSet<string>();
                                serverData[qualifiedCubeName.ApplicationName] = applicationData;
                            }

                            applicationData.Add(qualifiedCubeName.CubeName);
                        }
                    }

                    return new DiscoverCubesResponse(serverData);
                }
                else
                {
                    return new ErrorResponse((long)ErrorCode.APIHandleNotFound);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error discovering cube data", exception);
                return new ErrorResponse(exception);
            }
        }

        private readonly DiscoverCubesRequest request;
        private readonly HandleMappings<ConnectionHandle> connectionHandlesMap;
    }
}
