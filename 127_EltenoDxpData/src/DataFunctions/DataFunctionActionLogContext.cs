/*
 * Carries the context for audit-log entries about data function actions: the server logger, an
 * origin text, the session and analysis ids, and an enabled flag. Every Log method returns at once
 * when the flag is off. Otherwise it builds a six-string parameter array and passes it to
 * ServerLoggerManager.AuditLog under the DataFunction category. The call also carries an action
 * name, a success flag, and the library identifier or an empty string. Callers that want no
 * logging pass NoLog.
 */
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
	sealed class DataFunctionActionLogContext
	{
		/// <summary>
		/// NoLog holds a null logger and null fields; this is harmless because every Log method
		/// checks enabled before touching any of them.
		/// </summary>
		public static readonly DataFunctionActionLogContext NoLog = new DataFunctionActionLogContext(null, null, null, null, false);
		private readonly ServerLoggerManager serverLoggerManager;
		private readonly string actionLogOrigin;
		private readonly string sessionId;
		private readonly string webAnalysisId;
		private readonly bool enabled;

		/// <summary>
		/// Contexts made through this public constructor are always enabled.
		/// </summary>
		public DataFunctionActionLogContext(ServerLoggerManager serverLoggerManager, string actionLogOrigin, string sessionId, string webAnalysisId)
			: this(serverLoggerManager, actionLogOrigin, sessionId, webAnalysisId, true)
		{
		}

		private DataFunctionActionLogContext(ServerLoggerManager serverLoggerManager, string actionLogOrigin, string sessionId, string webAnalysisId, bool enabled)
		{
			this.serverLoggerManager = serverLoggerManager;
			this.actionLogOrigin = actionLogOrigin;
			this.sessionId = sessionId;
			this.webAnalysisId = webAnalysisId;
			this.enabled = enabled;
		}

		/// <summary>
		/// Takes the session and analysis ids from the given ApplicationThread and marks the origin
		/// as "API".
		/// </summary>
		public static DataFunctionActionLogContext Api(ServerLoggerManager logger, ApplicationThread applicationThread)
		{
			return new DataFunctionActionLogContext(logger, "API", applicationThread.SessionId, applicationThread.AnalysisInstanceId);
		}

		/// <summary>
		/// Records "add_instance" with success always true.
		/// </summary>
		public void LogAdd(DataFunction dataFunction)
		{
			if (!enabled)
			{
				return;
			}
			DataFunctionDefinition dataFunctionDefinition = dataFunction.DataFunctionDefinition;
			// The slot order is fixed for every Log method: name, service type display name,
			// session id, analysis id, an empty slot, and origin.
			string[] customParams = new string[]
			{
				dataFunction.Name,
				dataFunctionDefinition.ServiceType.DisplayName,
				sessionId,
				webAnalysisId,
				null,
				actionLogOrigin
			};
			// The library identifier is sent as a string when the definition has one; otherwise an
			// empty string is sent.
			serverLoggerManager.AuditLog(ServerLoggerManager.AuditCategory.DataFunction, "add_instance", true, dataFunctionDefinition.HasLibraryIdentifier ? dataFunctionDefinition.LibraryIdentifier.ToString() : string.Empty, string.Empty, customParams, true, false);
		}

		/// <summary>
		/// Takes the name and definition as separate values rather than a DataFunction. The
		/// caller's success flag is passed through as given.
		/// </summary>
		public void LogRemove(string dataFunctionName, DataFunctionDefinition dataFunctionDefinition, bool success)
		{
			if (!enabled)
			{				
				return;
			}

			var parameters = new string[]
			{
				dataFunctionName,
				dataFunctionDefinition.ServiceType.DisplayName,
				sessionId,
				webAnalysisId,		
				null, //goes into the "description" field of the tsjournal table, actionlog uses exactly one more parameter than we have specified in our actionlogging.xml, so this field needs to exist here.
				this.actionLogOrigin
			};

            serverLoggerManager.AuditLog(ServerLoggerManager.AuditCategory.DataFunction, "remove_instance", success,
				dataFunctionDefinition.HasLibraryIdentifier ? dataFunctionDefinition.LibraryIdentifier.ToString() : string.Empty,
                string.Empty, parameters, true, false);
		}

		/// <summary>
		/// Records "explicit_execute" with success always true; it is called from
		/// DataFunction.Execute after execution.
		/// </summary>
		public void LogExplicitExecute(DataFunction dataFunction)
		{
			if (!enabled)
			{
				return;
			}
			DataFunctionDefinition dataFunctionDefinition = dataFunction.DataFunctionDefinition;
			string[] customParams = new string[]
			{
				dataFunction.Name,
				dataFunctionDefinition.ServiceType.DisplayName,
				sessionId,
				webAnalysisId,
				null,
				actionLogOrigin
			};
			serverLoggerManager.AuditLog(ServerLoggerManager.AuditCategory.DataFunction, "explicit_execute", true, dataFunctionDefinition.HasLibraryIdentifier ? dataFunctionDefinition.LibraryIdentifier.ToString() : string.Empty, string.Empty, customParams, true, false);
		}

		/// <summary>
		/// The first slot combines the parameter and the function name; input "x" on function "Fit"
		/// becomes "'x' in df: 'Fit'".
		/// </summary>
		public void LogSetInput(DataFunction dataFunction, InputParameter inputParameter)
		{
			if (!enabled)
			{
				return;
			}
			DataFunctionDefinition dataFunctionDefinition = dataFunction.DataFunctionDefinition;
			string[] customParams = new string[]
			{
				"'" + inputParameter.Name + "' in df: '" + dataFunction.Name + "'",
				dataFunctionDefinition.ServiceType.DisplayName,
                sessionId,
                webAnalysisId,
				null, //siteinfo is used by other log messages to add server name, not used here.
    			actionLogOrigin
			};
			serverLoggerManager.AuditLog(ServerLoggerManager.AuditCategory.DataFunction, "set_input", true, dataFunctionDefinition.HasLibraryIdentifier ? dataFunctionDefinition.LibraryIdentifier.ToString() : string.Empty, string.Empty, customParams, true, false);
		}

		/// <summary>
		/// Same shape as LogSetInput, recorded as "set_output".
		/// </summary>
		public void LogSetOutput(DataFunction dataFunction, OutputParameter outputParameter)
		{
			if (!enabled)
			{
				return;
			}
			DataFunctionDefinition dataFunctionDefinition = dataFunction.DataFunctionDefinition;
			string[] customParams = new string[]
			{
				"'" + outputParameter.Name + "' in df: '" + dataFunction.Name + "'",
				dataFunctionDefinition.ServiceType.DisplayName,
                sessionId,
                webAnalysisId,
				null, //siteinfo is used by other log messages to add server name, not used here.
    			actionLogOrigin
			};
			serverLoggerManager.AuditLog(ServerLoggerManager.AuditCategory.DataFunction, "set_output", true, dataFunctionDefinition.HasLibraryIdentifier ? dataFunctionDefinition.LibraryIdentifier.ToString() : string.Empty, string.Empty, customParams, true, false);
		}

		/// <summary>
		/// Takes the parameter by name; the success flag is passed through under "remove_input".
		/// </summary>
		public void LogRemoveInput(DataFunction dataFunction, string inputParameterName, bool success)
		{
			if (!enabled)
			{
				return;
			}
			DataFunctionDefinition dataFunctionDefinition = dataFunction.DataFunctionDefinition;
			string[] customParams = new string[]
			{
				"'" + inputParameterName + "' in df: '" + dataFunction.Name + "'",
				dataFunctionDefinition.ServiceType.DisplayName,
                sessionId,
                webAnalysisId,
				null, //siteinfo is used by other log messages to add server name, not used here.
    			actionLogOrigin
			};
			serverLoggerManager.AuditLog(ServerLoggerManager.AuditCategory.DataFunction, "remove_input", success, dataFunctionDefinition.HasLibraryIdentifier ? dataFunctionDefinition.LibraryIdentifier.ToString() : string.Empty, string.Empty, customParams, true, false);
		}

		/// <summary>
		/// Same as LogRemoveInput for outputs, recorded as "remove_output".
		/// </summary>
		public void LogRemoveOutput(DataFunction dataFunction, string outputParameterName, bool success)
		{
			if (!enabled)
			{
				return;
			}
			DataFunctionDefinition dataFunctionDefinition = dataFunction.DataFunctionDefinition;
			string[] customParams = new string[]
			{
				"'" + outputParameterName + "' in df: '" + dataFunction.Name + "'",
				dataFunctionDefinition.ServiceType.DisplayName,
				sessionId,
				webAnalysisId,				
				null, //siteinfo is used by other log messages to add server name, not used here.
				actionLogOrigin
			};
			serverLoggerManager.AuditLog(ServerLoggerManager.AuditCategory.DataFunction, "remove_output", success, dataFunctionDefinition.HasLibraryIdentifier ? dataFunctionDefinition.LibraryIdentifier.ToString() : string.Empty, string.Empty, customParams, true, false);
		}
	}
}
