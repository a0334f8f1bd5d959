/*
 * Runs data functions on the server's R service by adapting the generic remote client.
 * HandleTextOutputs sends script output and warnings to the load report or to notifications before
 * it raises any error. GetSessionService decides whether an invocation shares the import context's
 * session service or gets its own.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;
using System.Globalization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Services;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
	/// <summary>
	/// A client for the R service that executes data functions on a server.
	/// </summary>
	internal class RServiceClient : RemoteServiceClient
	{

		/// <summary>
		/// Polling bounds and upload options come from application settings; only useRle varies per
		/// instance.
		/// </summary>
		public RServiceClient(bool useRle)
			: base(Properties.Settings.Default.DataFunctions_RServiceJobPollingMillisMin,
				Properties.Settings.Default.DataFunctions_RServiceJobPollingMillisMax,
				Properties.Settings.Default.DataFunctions_RServiceUseCompressedUploads,
				Properties.Settings.Default.DataFunctions_RServiceUseChunkedUploads,
				useRle, true)
		{ }

		/// <summary>
		/// Handles the text outputs the service returns in the poll response, specific to different kinds of data functions.
		/// </summary>
		protected override void HandleTextOutputs(
			DataFunctionInvocation invocation,
			bool hasError, bool ignoreTrustIssues,
			bool debug, string error, string[] warnings,
			string scriptOutput)
		{
			if (debug)
			{
				Logger.Debug(ServiceKindDisplayName + " Service script output: \n" + scriptOutput);
				// With a load report the full output becomes a notice; otherwise it becomes an
				// information notification whose text is cut to MaxScriptOutputLength.
				if (invocation.LoadReport != null)
				{
					invocation.LoadReport.AddNotice(scriptOutput);
				}
				else
				{
					invocation.ImportContext.GetService<NotificationService>().AddInformationNotification(
						string.Format(CultureInfo.CurrentCulture, Resources.DataFunctionDebugOutput, invocation.DataFunctionDefinition.DisplayName), null,
						scriptOutput.EnforceMaxLength(MaxScriptOutputLength));
				}
			}

			// warnings must not be null, and an empty array reports nothing; lines are joined with
			// CRLF, so { "a", "b" } becomes "a\r\nb".
			if (warnings.Length != 0)
			{
				var warningsText = string.Join("\r\n", warnings);
				Logger.Debug(ServiceKindDisplayName + " Service warnings: \n" + warningsText);
				if (invocation.LoadReport != null)
				{
					invocation.LoadReport.AddWarning(warningsText);
				}
				else
				{
					invocation.ImportContext.GetService<NotificationService>().AddWarningNotification(Resources.REngineWarning, null, warningsText);
				}
			}

			// The error is raised last so that debug output and warnings are already recorded when
			// the exception leaves.
			if (hasError)
			{
				ThrowEngineSpecificError(invocation, error, ignoreTrustIssues);
			}
		}

		/// <summary>
		/// Always throws; newlines in the engine error become CRLF, so "x\ny" is shown as "x\r\ny",
		/// and the detail travels with the exception as contextual data.
		/// </summary>
		protected override void ThrowEngineSpecificError(DataFunctionInvocation invocation, string error, bool ignoreTrustIssues)
		{
			var exception = ExceptionHelper.InvalidOperation(Resources.REngineError);
			var detail = DataFunctionExecutionError.Create(invocation, error.ReplaceOrdinal("\n", "\r\n"), 
				false, ignoreTrustIssues, false);
			exception.SetContextualData(detail);
			throw exception;
		}

		/// <summary>
		/// The separate-session setting yields a fresh RServiceSessionService with its own lock and
		/// session, so this run does not queue behind others on the import context's shared
		/// instance.
		/// </summary>
		protected override RemoteServiceSessionService GetSessionService(DataFunctionInvocation invocation)
		{
			if (DataFunctionConstants.AlwaysRunInSeparateSession(invocation.AdditionalSettings))
				return new RServiceSessionService(invocation.ImportContext.GetServiceInternal<ConnectivityService>());
			else
				return invocation.ImportContext.GetServiceInternal<RServiceSessionService>();
		}

		internal static bool IsAvailable(ServerInformation server) => IsAvailableBase(server, Capabilities.R);

		protected override string ServiceKindDisplayName => "R";

		protected override string ServiceCapability => Capabilities.R;

		protected override string GetTimingLogString() => WebLogger.TimingOperations.RServiceExecution;
	}
}
