using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;

using Elteno.Dxp.Internal.Utilities;
using log4net;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Logger;


namespace Elteno.Dxp.Framework.Utilities
{
	/// <summary>
	/// Manager for logging on the server.
	/// </summary>
	internal class ServerLoggerManager
	{
		/// <summary>
		/// The values are mapped to server category and action names in PerformanceLogItemType.
		/// Every value must have a case there.
		/// </summary>
		public enum PerformanceItem
		{
			StartWorker,
			StopWorker,
			Counter,
			ExtraCounter,
			ExecutionTime,
			RunningJobs,
			DocumentNodes,
			MemoryData,
			MemoryViews,
			Notification,
			RecycleStatus,
			HealthState
		}

		/// <summary>
		/// The values are mapped in AuditLogItemType. Adding a value without a case there makes
		/// that type's initialiser throw.
		/// </summary>
		public enum AuditAction
		{
			Login,
			Logout,
			LibraryAnalysisStartOpen,
			LibraryAnalysisOpen,
			LibraryAnalysisStartUpdate,
			LibraryAnalysisUpdate,
			LibraryAnalysisClone,
			LibraryAnalysisClose,
			FileAnalysisClose,
			FileAnalysisOpen,
			DataSourceOpen,
			DataFunctionOpen,
			DataConnectorCreateDataSource,
			DataConnectorOpenDataSource,
			DataConnectorModifyDataSource,
			DataConnectorCreateDataConnection,
			DataConnectorOpenDataConnection,
			DataConnectorModifyDataConnection,
			DataConnectorGetData,
			DataConnectorSynchronize,
			SetActivePage,
			ApplyBookmark,
			AutomationJobStarted,
			AutomationJobFinished,
			AutomationTaskExecuteStarted,
			AutomationTaskExecuteFinished,
			CreateVisualization,
			/// <summary>Another name of <see cref="DataConnectorCreateDataConnection"/>.</summary>
			WebAuthorAddNewDataConnection = DataConnectorCreateDataConnection,
			/// <summary>Another name of <see cref="DataConnectorOpenDataConnection"/>.</summary>
			WebAuthorOpenDataConnection = DataConnectorOpenDataConnection,
			/// <summary>Another name of <see cref="DataConnectorModifyDataConnection"/>.</summary>
			WebAuthorModifyDataConnection = DataConnectorModifyDataConnection,
			/// <summary>Another name of <see cref="DataConnectorSynchronize"/>.</summary>
			WebAuthorSynchronizedDataConnection = DataConnectorSynchronize,
			/// <summary>Another name of <see cref="DataConnectorCreateDataSource"/>.</summary>
			WebAuthorAddNewDataSource = DataConnectorCreateDataSource,
			/// <summary>Another name of <see cref="DataConnectorOpenDataSource"/>.</summary>
			WebAuthorOpenDataSource = DataConnectorOpenDataSource,
			/// <summary>Another name of <see cref="DataConnectorModifyDataSource"/>.</summary>
			WebAuthorModifyDataSource = DataConnectorModifyDataSource,
			/// <summary>Data was fetched from a data source: another name of <see cref="DataConnectorGetData"/>.</summary>
			DataSourceQueried = DataConnectorGetData,
			/// <summary>The client has started for the logged in user: another name of <see cref="Login"/>.</summary>
			Started = Login,
			/// <summary>The client has closed for the logged in user: another name of <see cref="Logout"/>.</summary>
			Closed = Logout
		}

		public enum AuditCategory
		{
			Auth,
			Library,
			File,
			DataSource,
			DataFunction,
			DataConnector,
			Analysis,
			AutomationJob,
			AutomationTask,
			Find
		}
		
		public enum LogTypes
		{
			Audit,
			Monitoring
		}

		/// <summary>
		/// When this name is configured, every category except the extra and resource monitoring
		/// ones is enabled.
		/// </summary>
		private const string AllEnabled = "all";
		private const string Monitoring = "monitoring";
		private const string MonitoringExtra = "monitoring_extra";
		private const string MonitoringResource = "monitoring_resources";

		private readonly ConnectivityService connectivityService;
		private readonly ClientType client;

		private readonly HashSet<string> enabledCategories = new HashSet<string>();
		private string originatingipAddress;
		private string serviceInstanceId;

		/// <summary>
		/// This is the local log used for debug output, for failures and for offline notes.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(typeof(ServerLoggerManager));

		/// <summary>
		/// Construct a server logger.
		/// </summary>
		/// <param name="client">identifier for client instance type</param>
		/// <param name="connectivityService">query service for connectivity</param>
		public ServerLoggerManager(ClientType client, ConnectivityService connectivityService)
		{
			Robustness.ValidateArgumentNotNull("client", client);
			Robustness.ValidateArgumentNotNull("connectivityService", connectivityService);
			this.client = client;
			this.connectivityService = connectivityService;
			// Categories are read only once, here. If the client is offline at construction, the
			// set stays empty and nothing is ever enabled for this instance, even after it goes
			// online.
			if (connectivityService.IsOnline)
			{
				var server = connectivityService.Server;

				var configuredCategories = server?.ServerLoggingCategories;
				if (configuredCategories != null)
				{
					foreach (var category in configuredCategories)
					{
						// Stored lower-cased because every lookup in Enabled uses the lower-cased,
						// suffixed name. Duplicates collapse in the set.
						enabledCategories.Add(category.ToLowerInvariant());
					}
				}
			}
		}

		/// <summary>
		/// Check if performance counter logging is enabled or not.
		/// </summary>
		public bool PerformanceCounterLoggingEnabled
		{
			// The flag checks the client-suffixed category, the same name LogIt checks, so callers
			// can skip building arguments when sending would be dropped.
			get { return Enabled(FormatCategory(Monitoring)); }
		}

		/// <summary>
		/// Check if extra information logging is enabled or not.
		/// </summary>
		public bool PerformanceCounterExtraLoggingEnabled
		{
			get { return Enabled(FormatCategory(MonitoringExtra)); }
		}

		/// <summary>
		/// Check if resource usage logging is enabled or not.
		/// </summary>
		public bool ResourceUsageLoggingEnabled
		{
			get { return Enabled(FormatCategory(MonitoringResource)); }
		}

		/// <summary>
		/// Set current ip-address.
		/// </summary>
		public void SetIpAddress(string address)
		{
			Robustness.ValidateArgumentNotNull("address", address);
			originatingipAddress = address;
		}

		/// <summary>
		/// Set current service instance id.
		/// </summary>
		public void SetServiceInstanceId(string serviceInstanceId)
		{
			// Null is accepted here. AddServiceInstanceId sends it as an empty string.
			this.serviceInstanceId = serviceInstanceId;
		}

		/// <summary>
		/// Log an Audit Log to Server, can be switched off by settings in the associated server.
		/// If not online when called it will log to log file. <br />See the AuditAction enumeration.
		/// </summary>
		/// <param name="auditAction">the type of action to log</param>
		/// <param name="success">true if the action was successful, false otherwise</param>
		/// <param name="id">an object identifier according to the logdata API</param>
		/// <param name="path">a path to an object identifier according to the logdata API</param>
		/// <param name="args">extra log fields in a string array according to the logdata API</param>
		/// <param name="logAlsoForWebClient">If true also log for the Web client</param>
		/// <param name="executeSynchronous">True if execute synchronously</param>
		public void AuditLog(AuditAction auditAction, bool success, string id, string path, string[] args, bool logAlsoForWebClient = true, bool executeSynchronous = false)
		{
			var item = AuditLogItemType.GetItem(auditAction);
			AuditLog(item.Category, item.Action, success, id, path, args, logAlsoForWebClient, executeSynchronous);
		}

		/// <summary>
		/// Log an Audit Log to Server, can be switched off by settings in the associated server.
		/// If not online when called it will log to log file. <br />See the AuditAction enumeration.
		/// </summary>
		/// <param name="category">the type of action to log</param>
		/// <param name="success">true if the action was successful, false otherwise</param>
		/// <param name="id">an object identifier according to the logdata API</param>
		/// <param name="path">a path to an object identifier according to the logdata API</param>
		/// <param name="args">extra log fields in a string array according to the logdata API</param>
		/// <param name="logAlsoForWebClient">If true also log for the Web client</param>
		/// <param name="action">Action</param>
		/// <param name="executeSynchronous">True if execute synchronously</param>
		public void AuditLog(AuditCategory category, string action, bool success, string id, string path,
			string[] args, bool logAlsoForWebClient = true, bool executeSynchronous = false)
		{
			//If communication with host/server server has been disrupted or if we're on the web client do not send a log message
			if (connectivityService.Serverless || (!logAlsoForWebClient && client == ClientType.WebPlayer))
			{
				return;
			}

			// The lookup is done on the calling thread, before any switch to a background thread,
			// and the result is captured by SendLog.
			var applicationThread = AnalysisServices.GetServiceSafe<ApplicationThread>();
			if (Log.IsDebugEnabled && applicationThread == null && client == ClientType.Client)
			{
				Log.Debug("Failed to acquire application thread, continuing without ensuring thread settings are applied");
			}

			// The synchronous path lets exceptions reach the caller. The asynchronous path only
			// logs them from the continuation below.
			if (executeSynchronous)
			{
				SendLog();
				return;
			}

			// Fire-and-forget: the caller does not wait, and the order of separate log calls
			// reaching the server is not guaranteed.
			Task.Run(SendLog).ContinueWith(task =>
				{
					if (task.Exception != null)
					{
						Log.Error("Failed to send audit log to server", task.Exception);
					}
				},
				TaskContinuationOptions.OnlyOnFaulted);

			void SendLog()
			{
				if (applicationThread != null)
				{
					// With an application thread, the send runs inside that thread's impersonation
					// settings. Without one, for example when the lookup fails, it is sent
					// directly.
					applicationThread.ApplicationThreadSettings.ImpersonateWithNoCheck(() => LogIt(LogTypes.Audit,
						AuditLogItemType.GetLogValue(category), action, success, id, path, args));
				}
				else
				{
					LogIt(LogTypes.Audit, AuditLogItemType.GetLogValue(category), action, success, id, path, args);
				}
			}
		}
		
		/// <summary>
		/// Log a Performance Log item to the Server, access can be switched off by settings in the associated server.
		/// If not online when called it will log to log file.
		/// </summary>
		/// <param name="performanceItem">performance item to log</param>
		/// <param name="id1">an object identifier according to the logdata API</param>
		/// <param name="id2">an object identifier according to the logdata API</param>
		/// <param name="args">extra log fields in a string array according to the logdata API</param>
		/// <param name="success">True if successful</param>
		public void PerformanceLog(PerformanceItem performanceItem, string id1, string id2, string[] args, bool success = true)
		{
			if (connectivityService.Serverless)
			{
				return;
			}

			// The lookup runs inside the task, so an unknown item surfaces as a faulted task and
			// is logged, not thrown to the caller.
			Task.Run(() =>
				{
					var item = PerformanceLogItemType.GetItem(performanceItem);
					LogIt(LogTypes.Monitoring, item.Category, item.Action, success, id1, id2, args);
				}).ContinueWith(task =>
				{
					if (task.Exception != null)
					{
						Log.Error("Failed to send performance log to server", task.Exception);
					}
				},
				TaskContinuationOptions.OnlyOnFaulted);
		}

		private class PerformanceLogItemType
		{
			private static readonly Dictionary<PerformanceItem, PerformanceLogItemType> LogItem;

			static PerformanceLogItemType()
			{
				LogItem = new Dictionary<PerformanceItem, PerformanceLogItemType>();

				// The table is built by walking every enum value. A new PerformanceItem with no
				// case makes the default throw in the static constructor, and that breaks every
				// later use of this type.
				foreach (PerformanceItem item in Enum.GetValues(typeof(PerformanceItem)))
				{
					switch (item)
					{
						case PerformanceItem.StartWorker:
							LogItem.Add(item, new PerformanceLogItemType(Monitoring, "start_instance"));
							break;

						case PerformanceItem.StopWorker:
							LogItem.Add(item, new PerformanceLogItemType(Monitoring, "stop_instance"));
							break;

						case PerformanceItem.Counter:
							LogItem.Add(item, new PerformanceLogItemType(Monitoring, "counter"));
							break;

						case PerformanceItem.ExtraCounter:
							// Shares the action "counter" with Counter. Only the category tells
							// them apart, so the extra counter is gated separately.
							LogItem.Add(item, new PerformanceLogItemType(MonitoringExtra, "counter"));
							break;

						case PerformanceItem.DocumentNodes:
							LogItem.Add(item, new PerformanceLogItemType(MonitoringResource, "nodes"));
							break;

						case PerformanceItem.ExecutionTime:
							LogItem.Add(item, new PerformanceLogItemType(MonitoringResource, "execution_ms"));
							break;
						
						case PerformanceItem.RunningJobs:
							LogItem.Add(item, new PerformanceLogItemType(MonitoringResource, "jobs_count"));
							break;

						case PerformanceItem.MemoryData:
							LogItem.Add(item, new PerformanceLogItemType(MonitoringResource, "data_bytes"));
							break;

						case PerformanceItem.MemoryViews:
							LogItem.Add(item, new PerformanceLogItemType(MonitoringResource, "views_bytes"));
							break;

						case PerformanceItem.Notification:
							LogItem.Add(item, new PerformanceLogItemType(Monitoring, "notification"));
							break;

						case PerformanceItem.RecycleStatus:
							LogItem.Add(item, new PerformanceLogItemType(Monitoring, "recycleStatus"));
							break;
						case PerformanceItem.HealthState:
							LogItem.Add(item, new PerformanceLogItemType(Monitoring, "healthState"));
							break;

						default:
							throw new ArgumentOutOfRangeException(
								Localization.FormatInvariant("Missing PerformanceItem type {0}.", item));
					}
				}
			}

			private PerformanceLogItemType(string category, string action)
			{
				Robustness.ValidateArgumentNotNull("category", category);
				Robustness.ValidateArgumentNotNull("action", action);

				Category = category;
				Action = action;
			}

			public string Category { get; }

			public string Action { get; }

			public static PerformanceLogItemType GetItem(PerformanceItem performanceItem)
			{
				return LogItem[performanceItem];
			}
		}

		private class AuditLogItemType
		{
			public AuditCategory Category { get; }
			public string Action { get; }

			private const string Auth = "auth";
			private const string Library = "library";
			private const string File = "file";
			private const string DataSource = "datasource";
			private const string DataFunction = "datafunction";
			private const string DataConnector = "data_connector";
			private const string Analysis = "analysis";
			private const string Find = "find";
			private const string AutomationJob = "automation_job";
			private const string AutomationTask = "automation_task";

			private static readonly Dictionary<AuditAction, AuditLogItemType> LogItem;


			static AuditLogItemType()
			{
				LogItem = new Dictionary<AuditAction, AuditLogItemType>();

				// Same pattern as the performance table: every AuditAction must have a case here,
				// or the type fails to initialise.
				foreach (AuditAction item in new HashSet<AuditAction>((AuditAction[])Enum.GetValues(typeof(AuditAction))))
				{
					switch (item)
					{
						case AuditAction.Login:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.Auth, "login"));
							break;

						case AuditAction.Logout:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.Auth, "logout"));
							break;

						case AuditAction.LibraryAnalysisOpen:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.Library, "load"));
							break;

						case AuditAction.LibraryAnalysisStartOpen:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.Library, "load_start"));
							break;

						case AuditAction.LibraryAnalysisUpdate:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.Library, "update"));
							break;

						case AuditAction.LibraryAnalysisStartUpdate:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.Library, "update_start"));
							break;

						case AuditAction.LibraryAnalysisClone:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.Library, "clone"));
							break;

						case AuditAction.LibraryAnalysisClose:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.Library, "close"));
							break;

						case AuditAction.FileAnalysisClose:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.File, "close"));
							break;

						case AuditAction.FileAnalysisOpen:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.File, "load"));
							break;

						case AuditAction.DataSourceOpen:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.DataSource, "execute"));
							break;

						case AuditAction.DataFunctionOpen:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.DataFunction, "execute"));
							break;

						case AuditAction.DataConnectorCreateDataSource:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.DataConnector, "create_source"));
							break;

						case AuditAction.DataConnectorCreateDataConnection:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.DataConnector, "create_connection"));
							break;

						case AuditAction.DataConnectorOpenDataSource:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.DataConnector, "load_source"));
							break;

						case AuditAction.DataConnectorOpenDataConnection:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.DataConnector, "load_connection"));
							break;

						case AuditAction.DataConnectorModifyDataSource:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.DataConnector, "update_source"));
							break;

						case AuditAction.DataConnectorModifyDataConnection:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.DataConnector, "update_connection"));
							break;

						case AuditAction.DataConnectorGetData:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.DataConnector, "get_data"));
							break;

						case AuditAction.DataConnectorSynchronize:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.DataConnector, "synchronize_connection"));
							break;

						case AuditAction.SetActivePage:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.Analysis, "set_page"));
							break;

						case AuditAction.ApplyBookmark:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.Analysis, "apply_bookmark"));
							break;

						case AuditAction.AutomationJobStarted:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.AutomationJob, "job_started"));
							break;
						
						case AuditAction.AutomationJobFinished:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.AutomationJob, "job_finished"));
							break;

						case AuditAction.AutomationTaskExecuteStarted:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.AutomationTask, "task_started"));
							break;
						
						case AuditAction.AutomationTaskExecuteFinished:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.AutomationTask, "task_finished"));
							break;
						
						case AuditAction.CreateVisualization:
							LogItem.Add(item, new AuditLogItemType(AuditCategory.Analysis, "create_visualization"));
							break;

						default:
							throw new ArgumentOutOfRangeException(
								Localization.FormatInvariant("Missing AuditAction type {0}.", item));
					}
				}
			}

			private AuditLogItemType(AuditCategory category, string action)
			{
				Robustness.ValidateArgumentNotNull("action", action);

				Category = category;
				Action = action;
			}


			public static AuditLogItemType GetItem(AuditAction auditAction)
			{
				return LogItem[auditAction];
			}

			/// <summary>
			/// Maps a category to its wire name before FormatCategory adds the client suffix. Find
			/// has a name but no AuditAction maps to it, so it is reached only through the category
			/// overload.
			/// </summary>
			public static string GetLogValue(AuditCategory category)
			{
				switch (category)
				{
					case AuditCategory.Auth: return Auth;
					case AuditCategory.Library: return Library;
					case AuditCategory.File: return File;
					case AuditCategory.DataSource: return DataSource;
					case AuditCategory.DataFunction: return DataFunction;
					case AuditCategory.DataConnector: return DataConnector;
					case AuditCategory.Analysis: return Analysis;
					case AuditCategory.AutomationJob: return AutomationJob;
					case AuditCategory.AutomationTask: return AutomationTask;
					case AuditCategory.Find: return Find;
						default: throw new ArgumentOutOfRangeException(nameof(category), category, null);
				}
			}
		}

		/// <summary>
		/// Log a message.
		/// </summary>
		private void LogIt(LogTypes logType, string category, string action, bool success, string id1, string id2, string[] args)
		{
			var now = DateTime.Now;

			// Enabled compares against lower-cased names, so the client suffix is added first and
			// the whole name lower-cased. Example: "library" from the WebPlayer client becomes
			// "library_wp".
			var c = FormatCategory(category).ToLowerInvariant();
			var loggable = Enabled(c);

			// Runs even when the category is disabled, so the debug output below shows the same
			// arguments that would have been sent.
			args = AddServiceInstanceId(args);

			if (Log.IsDebugEnabled)
			{
				string services = loggable ? Localization.FormatInvariant("Server log manager logged {0}", logType) : Localization.FormatInvariant("Server log manager did not log {0} since category is disabled", logType);
				string stringArrayToString = Strings.RemoveLineBreaks(StringArrayToString(args), true, " ");
				Log.DebugFormat("{0}: {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}.", services, WebLogger.FormatTimeIso8601Tz(now),
					originatingipAddress, c, action, success, id1, id2, stringArrayToString);
			}

			if (loggable)
			{
				if (connectivityService.IsOnline)
				{
					try
					{
						if (logType.Equals(LogTypes.Audit))
						{
							// Audit entries carry the originating address and the caller's success
							// flag.
							GetLoggerService().Log(now, originatingipAddress, c, action, success, id1, id2, args);
						}
						else if (logType.Equals(LogTypes.Monitoring))
						{
							// Monitoring entries are always sent with an empty address and success
							// true, whatever success the caller passed.
							GetLoggerService().Log(now, string.Empty, c, action, true, id1, id2, args);
						}
					}
					catch (Exception ex)
					{
						Log.Warn(Localization.FormatInvariant("Server log manager cannot {0} log to server.", logType), ex);
					}
				}
				else
				{
					// Disabled categories are skipped silently. Only an enabled category with no
					// connection is noted in the local log.
					Log.Info(Localization.FormatInvariant("Server log manager cannot {0} log, user may be offline.", logType));
				}
			}

			ILoggerService GetLoggerService()
			{
				return EltenoPrincipal.CurrentNotNull.GetWebService<LoggerService>();
			}
		}
		
		private static string[] AddAtPos(string[] argList, int pos, string value, string columnName)
		{
			// The argument array is normalised to six slots so that positions 5 and 6 always
			// exist. Nulls in shorter input become empty strings. Example: ["a", null] becomes
			// ["a", "", "", "", "", ""].
			var newArgList = new[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
			if (argList != null)
			{
				if (argList.Length < newArgList.Length)
				{
					for (var i = 0; i < argList.Length; i++)
					{
						newArgList[i] = argList[i] ?? string.Empty;
					}
				}
				else
				{
					// An array of six or more entries is used as is, not copied, so the slot
					// written below lands in the caller's array and null entries are kept.
					newArgList = argList;
				}

			}
			// pos is 1-based: slot pos-1 is checked. An existing non-empty value is kept and the
			// new one dropped, so a caller-supplied field always wins over the injected one.
			if (!String.IsNullOrEmpty(newArgList[pos-1]))
			{
				if (Log.IsDebugEnabled)
				{
					Log.Debug(columnName + " will not be added since the position is already occupied: " + StringArrayToString(argList));
				}
				return newArgList;
			}
			newArgList[pos-1] = value;
			return newArgList;
		}

		internal static string[] AddDuration(string[] argList, long? duration)
		{
			// A null duration becomes an empty string. That leaves slot 6 free, since AddAtPos
			// only refuses occupied non-empty slots.
			var durationValue = duration.HasValue ? $"{duration}" : string.Empty;
			// Position 6 is the last of the six normalised argument slots.
			return AddAtPos(argList, 6, durationValue, "Duration");
		}
		
		private string[] AddServiceInstanceId(string[] argList)
		{
			var serviceInstanceIdValue = serviceInstanceId ?? string.Empty;
			// Position 5 holds the service instance id. A missing id is written as an empty
			// string, which leaves the slot free for a later value.
			return AddAtPos(argList, 5, serviceInstanceIdValue, "ServiceInstanceId");
		}

		private bool Enabled(string category)
		{
			if (enabledCategories.Contains(category))
			{
				return true;
			}

			// These two categories are enabled only by naming them explicitly. "all" does not turn
			// them on.
			if (StringExtensionMethods.EqualsOrdinal(category, FormatCategory(MonitoringExtra)) || StringExtensionMethods.EqualsOrdinal(category, FormatCategory(MonitoringResource)))
			{
				//If category is monitoring_extra or monitoring_resource they are disabled unless
				//specifically wanted. Including in generic "all" category which might be used for debugging.
				return false;
			}

			// "all" matches only as the lower-cased literal. The constructor lower-cases every
			// configured name, so the server may send it in any case.
			return enabledCategories.Contains(AllEnabled);
		}

		/// <summary>
		/// Each client type has its own suffixed category names, so the server can enable logging
		/// per client. Example: "monitoring" becomes "monitoring_pro" for WindowsPro. Any other
		/// client type throws.
		/// </summary>
		private string FormatCategory(string category)
		{
			switch (client)
			{
				case ClientType.WebPlayer:
					return category + "_wp";

				case ClientType.AutomationServices:
					return category + "_as";

				case ClientType.Client:
					return category + "_pro";

				default:
					throw new EnumNotImplementedException<ClientType>(client);
			}
		}

		private static string StringArrayToString(string[] array)
		{
			return array != null ? string.Join(", ", array) : null;
		}
	}
}
