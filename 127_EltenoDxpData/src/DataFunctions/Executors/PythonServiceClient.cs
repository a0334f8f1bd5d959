/*
 * Adapts the generic remote data function client to the Python service. The base class runs the
 * remote job; this class supplies the Python capability, display name, timing key and session
 * service. It also turns the service's error text into a thrown exception and routes debug script
 * output to the load report or a notification. Polling, compression and chunking settings come
 * from application settings, and the caller passes only the RLE flag.
 */
using System.Globalization;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
    [DoNotUseOutsideAssemblyAttribute]
    internal class PythonServiceClient : RemoteServiceClient
    {
        /// <summary>
        /// Polling intervals and upload compression and chunking come from application settings;
        /// only the RLE choice for data is passed in, and the service setting for untrusted scripts is checked, as for R.
        /// </summary>
        public PythonServiceClient(bool useRle)
            : base(Properties.Settings.Default.DataFunctions_PythonServiceJobPollingMillisMin,
                Properties.Settings.Default.DataFunctions_PythonServiceJobPollingMillisMax,
                Properties.Settings.Default.DataFunctions_PythonServiceUseCompressedUploads,
                Properties.Settings.Default.DataFunctions_PythonServiceUseChunkedUploads,
                useRle, true)
        {
        }

        protected override void ThrowEngineSpecificError(DataFunctionInvocation invocation, string error, bool ignoreTrustIssues)
        {
            // The exception carries a generic Python engine message. The service's error text
            // travels separately as contextual data.
            var ex = ExceptionHelper.InvalidOperation(Resources.PythonEngineError);
            // Service newlines are turned into Windows line breaks, for example "a\nb" becomes
            // "a\r\nb".
            var details = DataFunctionExecutionError.Create(invocation, error.ReplaceOrdinal("\n", "\r\n"),
                false, ignoreTrustIssues, false);
            ExceptionHelper.SetContextualData(ex, details);
            throw ex;
        }

        protected override RemoteServiceSessionService GetSessionService(DataFunctionInvocation invocation)
        {
            // When separate sessions are requested, each invocation builds its own session service
            // instead of sharing the one registered on the import context.
            if (DataFunctionConstants.AlwaysRunInSeparateSession(invocation.AdditionalSettings))
            {
                var connectivityService = invocation.ImportContext.GetServiceInternal<ConnectivityService>();
                return new PythonServiceSessionService(connectivityService);
            }
            else
            {
                return invocation.ImportContext.GetServiceInternal<PythonServiceSessionService>();
            }
        }

        internal static bool IsAvailable(ServerInformation server)
        {
            // Used by PythonScriptExecutor before constructing this client. It checks that the
            // server advertises the PYTHON capability.
            return IsAvailableBase(server, Capabilities.PYTHON);
        }

        protected override string ServiceKindDisplayName
        {
            get { return "Python"; }
        }

        protected override string ServiceCapability
        {
            get { return RemoteServiceClient.Capabilities.PYTHON; }
        }

        protected override string GetTimingLogString()
        {
            return WebLogger.TimingOperations.PythonServiceExecution;
        }

        protected override void HandleTextOutputs(DataFunctionInvocation invocation, bool hasError, bool ignoreTrustIssues, bool debug, string error, string[] warnings,
            string scriptOutput)
        {
            if (hasError)
            {
                // ThrowEngineSpecificError always throws, so on error no debug output is logged or
                // reported.
                this.ThrowEngineSpecificError(invocation, error, ignoreTrustIssues);
            }

            // Script output is shown only in debug mode; otherwise it is discarded here.
            if (debug)
            {
                Logger.Debug(this.ServiceKindDisplayName + " Service script output: \n" + scriptOutput);

                // A load report takes the full output. The notification path below truncates it to
                // MaxScriptOutputLength.
                if (invocation.LoadReport != null)
                {
                    invocation.LoadReport.AddNotice(scriptOutput);
                }
                else
                {
                    // Route script output as a notification.
                    invocation.ImportContext.GetService<NotificationService>().AddInformationNotification(
                        string.Format(CultureInfo.CurrentCulture, Resources.DataFunctionDebugOutput,
                            invocation.DataFunctionDefinition.DisplayName), null,
                        scriptOutput.EnforceMaxLength(MaxScriptOutputLength, true, true));
                }
            }
        }
    }
}
