/*
 * Answers a request to list a cube's alias tables. It looks up the native connection for the
 * request's connection id, asks the native layer for the alias tables of the named application and
 * cube, and returns their names along with the position of the active one. An unknown connection
 * id gives error code -5000, and a null native handle returns the native error. Any exception is
 * logged and turned into an error response.
 */
using JetBrains.Annotations;

using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

using System;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class ListAliasTablesHandler : CommandHandler
    {
        [NotNull]
        private readonly ListAliasTablesRequest request;
        [NotNull]
        private readonly HandleMappings<ConnectionHandle> connectionHandlesMap;

        internal ListAliasTablesHandler(
            [NotNull]
            ListAliasTablesRequest request,
            [NotNull]
            HandleMappings<ConnectionHandle> connectionHandlesMap) : base()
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
                    // The using block disposes the native alias table handle once the names have
                    // been copied into the managed array.
                    using (var aliasTablesHandle = NativeMethods.Instance.ListEssbaseAliasTables(connectionHandle, request.ApplicationName, request.CubeName, out var error))
                    {
                        if (aliasTablesHandle == null)
                        {
                            return new ErrorResponse(error);
                        }
                        var aliasTablesInfo = aliasTablesHandle.ToArray();
                        var aliasTableNames = new string[aliasTablesInfo.Length];
                        // Stays -1 when no table is marked active. If several are marked active,
                        // the last one wins: flags false, true, true give 2.
                        var activeTableIndex = -1;
                        for (var i = 0; i < aliasTablesInfo.Length; i++)
                        {
                            aliasTableNames[i] = aliasTablesInfo[i].Name;
                            if (aliasTablesInfo[i].IsActive)
                            {
                                activeTableIndex = i;
                            }
                        }
                        return new ListAliasTablesResponse(aliasTableNames, activeTableIndex);
                    }
                }
                return new ErrorResponse(-5000);
            }
            catch (Exception e)
            {
                Logger.Error("Error listing alias tables", e);
                return new ErrorResponse(e);
            }
        }
    }
}
