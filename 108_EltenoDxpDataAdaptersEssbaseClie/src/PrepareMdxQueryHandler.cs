/*
 * Prepares an MDX query on a resolved connection and registers the resulting native query handle
 * under a numeric id. That id is returned so later requests can refer to the prepared query. The
 * query text, alias use and alias table name come from the request. An unknown connection id
 * yields error code -5000, a null handle yields the native error, and exceptions are logged with
 * the query text and wrapped.
 */
using JetBrains.Annotations;

using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

using System;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class PrepareMdxQueryHandler : CommandHandler
    {
        [NotNull]
        private readonly PrepareMdxQueryRequest request;
        [NotNull]
        private readonly HandleMappings<ConnectionHandle> connectionHandlesMap;
        [NotNull]
        private readonly HandleMappings<MdxQueryHandle> queryHandlesMap;

        internal PrepareMdxQueryHandler(
            [NotNull]
            PrepareMdxQueryRequest request,
            [NotNull]
            HandleMappings<ConnectionHandle> connectionHandlesMap,
            [NotNull]
            HandleMappings<MdxQueryHandle> queryHandlesMap) : base()
        {
            this.request = request;
            this.connectionHandlesMap = connectionHandlesMap;
            this.queryHandlesMap = queryHandlesMap;
        }

        internal override Response Run()
        {
            // The check avoids building the concatenated message when debug logging is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Prepared MDX query handler started for " + request.QueryString);
            }
            try
            {
                if (connectionHandlesMap.TryGetValue(request.ConnectionHandle, out var connectionHandle))
                {
                    // The native call receives the resolved connection handle itself, while the
                    // request only carries its id.
                    var quryHandle = NativeMethods.Instance.PrepareEssbaseMdxQuery(connectionHandle, request.QueryString, request.UseAliases, request.AliasTableName, out var error);
                    if (quryHandle == null)
                    {
                        return new ErrorResponse(error);
                    }
                    // The returned id comes from the query's own pointer, so each prepared
                    // query on a connection gets a distinct id.
                    long mappingId = quryHandle.Pointer.ToInt64();
                    // Connections and their prepared queries live in separate registries, each
                    // keyed by its own handle's pointer value.
                    queryHandlesMap.Add(mappingId, quryHandle);
                    return new PrepareMdxQueryResponse(mappingId);
                }
                return new ErrorResponse(-5000);
            }
            catch (Exception e)
            {
                Logger.Error("Error Preparing MDX query " + request.QueryString, e);
                return new ErrorResponse(e);
            }
        }
    }
}
