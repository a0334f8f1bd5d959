/*
 * Handles a request to cancel a running MDX query. It looks up the query by its numeric key, asks
 * the native layer to cancel it, and answers with a CancelMdxQueryResponse in every case.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class CancelMdxQueryHandler : CommandHandler
    {
        private readonly CancelMdxQueryRequest request;
        private readonly HandleMappings<MdxQueryHandle> queryHandlesMap;

        internal CancelMdxQueryHandler(CancelMdxQueryRequest request, HandleMappings<MdxQueryHandle> queryHandlesMap)
        {
            this.request = request;
            this.queryHandlesMap = queryHandlesMap;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Elteno.Dxp.Data.Adapters.Essbase.Client.Log.Logger.Error(System.String,System.Exception)", Justification = "Logging message do require localization")]
        internal override Response Run()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Cancel MDX query handler " + request.QueryHandle);
            }

            try
            {
                // An unknown key is not an error, and the request still succeeds. The handle stays
                // in the map, because removing and disposing it is left to the execute path's
                // DisposeHandles.
                if (queryHandlesMap.TryGetValue(request.QueryHandle, out var queryHandle))
                {
                    NativeMethods.Instance.CancelEssbaseMdxQuery(queryHandle);
                }

                return new CancelMdxQueryResponse();
            }
            catch (Exception exception)
            {
                Logger.Error("Error Cancelling MDX query " + request.QueryHandle, exception);
                return new CancelMdxQueryResponse();
            }
        }
    }
}
