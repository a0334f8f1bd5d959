using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.WCF;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Services.Logger
{
    /// <summary>
    /// Logger service implementation.
    /// </summary>
    internal class LoggerService : EltenoWcfClient<LoggerServiceClient, ZalviniaSoapServices.LoggerService>, ILoggerService
    {
        /// <summary>
        /// Passes true as the last base argument, unlike LoginService, which passes false.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal LoggerService(EltenoPrincipal principal) : base(principal, "LoggerService", (binding, address) => new LoggerServiceClient(binding, address), -1, true)
        {
        }

        /// <summary>
        /// Logs the event to the ZALVINIA server.
        /// </summary>
        /// <param name="logTime">Time when the action happened.</param>
        /// <param name="originatingIp">Originating Ip (if supplied by client or HTTP header).</param>
        /// <param name="category">Category of entry.</param>
        /// <param name="action">Action taken.</param>
        /// <param name="success">Value indicating success does not say anything about the action success, only that the call succeeded.</param>
        /// <param name="id">Entity id.</param>
        /// <param name="path">Entity path.</param>
        /// <param name="args">Additional event arguments.</param>
        public void Log(DateTime logTime, string originatingIp, string category, string action, bool success, string id, string path, string[] args)
        {
            // Arguments are forwarded unchanged, including nulls. A failing call goes through
            // InvokeService without retry, unlike the license lookup.
            InvokeService(() => Service.log(logTime, originatingIp, category, action, success, id, path, args));
        }
    }
}
