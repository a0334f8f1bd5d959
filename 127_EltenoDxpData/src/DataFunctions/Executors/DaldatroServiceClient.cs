/*
 * A remote-service client for the DALDATRO engine, built on RemoteServiceClient, which it
 * configures from application settings and specialises through overrides. After a run,
 * HandleTextOutputs records debug output and warnings, sending each to the invocation's load
 * report when one exists or to a notification otherwise. Only then does it raise any engine error.
 * The restricted-mode flag given at construction affects both the analytic spec and the error
 * details.
 */
#nullable enable
using System.Globalization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
	[DoNotUseOutsideAssembly]
	internal class DaldatroServiceClient : RemoteServiceClient
	{
		private readonly bool useRestrictedExecutionMode;
		/// <summary>
		/// The polling range and upload compression and chunking come from application settings,
		/// useRle is passed through, and the last base argument is always false.
		/// </summary>
		public DaldatroServiceClient(bool useRestrictedExecutionMode, bool useRle) : base(Properties.Settings.Default.DataFunctions_DaldatroServiceJobPollingMillisMin,
			Properties.Settings.Default.DataFunctions_DaldatroServiceJobPollingMillisMax, Properties.Settings.Default.DataFunctions_DaldatroServiceUseCompressedUploads,
			Properties.Settings.Default.DataFunctions_DaldatroServiceUseChunkedUploads, useRle, false)
		{
			this.useRestrictedExecutionMode = useRestrictedExecutionMode;
		}

		protected override void HandleTextOutputs(DataFunctionInvocation invocation, bool hasError, bool ignoreTrustIssues, bool debug, string error, string[] warnings, string scriptOutput)
		{
			if (debug)
			{
				Logger.Debug($"{ServiceKindDisplayName} Service script output: \n{scriptOutput}");

				// Output goes to the load report when one exists, otherwise to a user
				// notification; warnings below follow the same routing.
				if (invocation.LoadReport != null)
				{
					invocation.LoadReport.AddNotice(scriptOutput);
				}
				else
				{
					var message = string.Format(CultureInfo.CurrentCulture, Properties.Resources.DataFunctionDebugOutput, invocation.DataFunctionDefinition.DisplayName);
					// Only this notification text is cut to MaxScriptOutputLength; the log and the
					// load report get the full output.
					invocation.ImportContext.GetService<Framework.ApplicationModel.NotificationService>().AddInformationNotification(message, null, scriptOutput.EnforceMaxLength(MaxScriptOutputLength, true, true));
				}
			}

			if (warnings.Length > 0)
			{
				// For example, warnings ["a", "b"] become "a\r\nb".
				var warningString = string.Join("\r\n", warnings);
				Logger.Debug($"{ServiceKindDisplayName} Service warnings: \n{warningString}");

				if (invocation.LoadReport != null)
				{
					invocation.LoadReport.AddWarning(warningString);
				}
				else
				{
					invocation.ImportContext.GetService<Framework.ApplicationModel.NotificationService>().AddWarningNotification(Properties.Resources.DALDATROEngineWarning, null, warningString);
				}
			}

			// Errors are handled last, so debug output and warnings are already recorded when the
			// exception propagates.
			if (hasError)
			{
				ThrowEngineSpecificError(invocation, error, ignoreTrustIssues); // never returns
			}
		}

		protected override void SetAdditionalAnalyticSpecSettings(JsonBundle analyticSpec)
		{
			// The feature toggle forces the flag on; otherwise it needs both restricted mode
			// requested and trust checks enabled.
			if (FeatureToggles.ForceDaldatroRestrictedExecution || (useRestrictedExecutionMode && !DisableTrustChecks))
			{
				analyticSpec["evalREX"] = true;
			}
		}

		protected override void ThrowEngineSpecificError(DataFunctionInvocation invocation, string error, bool ignoreTrustIssues)
		{
			var ex = ExceptionHelper.InvalidOperation(Properties.Resources.DALDATROEngineError);
			// Newlines are normalised to CRLF, and the restricted-mode choice travels with the
			// error details.
			var dataFunctionExecutionError = DataFunctionExecutionError.Create(invocation, error.ReplaceOrdinal("\n", "\r\n"), useRestrictedExecutionMode, ignoreTrustIssues, false);
			ex.SetContextualData(dataFunctionExecutionError);
			throw ex;
		}

		protected override RemoteServiceSessionService GetSessionService(DataFunctionInvocation invocation)
		{
			// A separate session gets a new session service for this invocation instead of the
			// shared one from the import context.
			if (DataFunctionConstants.AlwaysRunInSeparateSession(invocation.AdditionalSettings))
			{
				var connectivityService = invocation.ImportContext.GetServiceInternal<Framework.ApplicationModel.ConnectivityService>();
				return new DaldatroServiceSessionService(connectivityService);
			}

			return invocation.ImportContext.GetServiceInternal<DaldatroServiceSessionService>();
		}

		internal static bool IsAvailable(ServerInformation server)
		{
			return IsAvailableBase(server, Capabilities.DALDATRO);
		}

		protected override string ServiceKindDisplayName => "DALDATRO";
		protected override string ServiceCapability => Capabilities.DALDATRO;
		protected override string GetTimingLogString()
		{
			return WebLogger.TimingOperations.DaldatroServiceExecution;
		}
	}
}
