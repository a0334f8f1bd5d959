using System;
using System.Globalization;
using log4net;
using log4net.Core;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// The structured log4net loggers of the client (performance counter log, detailed timing log)
	/// and the time and size formats they share. Each event goes to its own named logger, with its
	/// fields as event properties for the appender layouts.
	/// </summary>
	internal static class WebLogger
	{
		/// <summary>
		/// Name of the logger (and its file appender) that performance counter values go to.
		/// </summary>
		internal const string PerformanceCounterAppenderName = "WebLogger.PerformanceCounterLog";

		private static readonly string MachineName = Environment.MachineName;

		private static PerformanceCounterLogger performanceCounterLog;

		private static DetailedTimingLogger detailedTimingLog;

		private static OutgoingRequestLogger outgoingRequestLog;

		private static WebLiveJobsLogger webLiveJobsLog;

		private static TimingLogger webTimingLog;

		private static AuditLogger webAuditLog;

		/// <summary>
		/// When set, every dispose tracker records the call stack of the allocation.
		/// </summary>
		internal static bool AlwaysTrackAllocationCallstack { get; set; }

		internal static PerformanceCounterLogger PerformanceCounterLog
		{
			get { return performanceCounterLog ?? (performanceCounterLog = new PerformanceCounterLogger(PerformanceCounterAppenderName)); }
		}

		internal static DetailedTimingLogger DetailedTimingLog
		{
			get { return detailedTimingLog ?? (detailedTimingLog = new DetailedTimingLogger("WebLogger.DetailedTimingLog")); }
		}

		/// <summary>
		/// The log of the web service calls the client makes, one row a call with its duration.
		/// </summary>
		internal static OutgoingRequestLogger OutgoingRequestLog
		{
			get { return outgoingRequestLog ?? (outgoingRequestLog = new OutgoingRequestLogger("WebLogger.OutgoingRequestLog")); }
		}

		/// <summary>
		/// The log of work items that stay alive, sampled (see the LogLiveWorkItems settings).
		/// </summary>
		internal static WebLiveJobsLogger WebLiveJobsLog
		{
			get { return webLiveJobsLog ?? (webLiveJobsLog = new WebLiveJobsLogger("WebLogger.WebLiveJobsLog")); }
		}

		/// <summary>
		/// The timing log: one row a timed operation with its duration, status and context.
		/// </summary>
		internal static TimingLogger WebTimingLog
		{
			get { return webTimingLog ?? (webTimingLog = new TimingLogger("WebLogger.WebTimingLog")); }
		}

		/// <summary>
		/// The audit log: one row a user action in an analysis, with how it ended and for whom.
		/// </summary>
		internal static AuditLogger WebAuditLog
		{
			get { return webAuditLog ?? (webAuditLog = new AuditLogger("WebLogger.WebAuditLog")); }
		}

		/// <summary>
		/// How a timed operation ended.
		/// </summary>
		internal enum OperationStatus
		{
			Success,
			Failure,
			Cancelled,
			/// <summary>The operation has started and not yet ended.</summary>
			InProgress,
			/// <summary>Another name of <see cref="Failure"/>.</summary>
			Fail = Failure,
			/// <summary>Another name of <see cref="Failure"/>.</summary>
			Failed = Failure
		}

		/// <summary>
		/// The names of the operations the timing log records.
		/// </summary>
		internal static class TimingOperations
		{
			internal const string DataConnectorGetData = "DataConnectorGetData";
			internal const string LoadLinkedData = "LoadLinkedData";
			internal const string DataFunctionOpen = "DataFunctionOpen";
			internal const string PythonServiceExecution = "PythonServiceExecution";
			internal const string RServiceExecution = "RServiceExecution";
			internal const string DaldatroServiceExecution = "DaldatroServiceExecution";
			internal const string SynchronizeBookmarks = "SynchronizeBookmarks";
			internal const string SyncBookmarkCache = "SyncBookmarkCache";
			internal const string PerformanceEvent = "PerformanceEvent";
			internal const string SaveToLibrary = "SaveToLibrary";
			internal const string ExportToPdf = "ExportToPdf";
		}

		/// <summary>
		/// Formats the current time, local and UTC, as the logs write it, and returns it.
		/// </summary>
		internal static DateTime SetNowString(out string now, out string nowUtc)
		{
			var time = DateTime.Now;
			now = FormatTime(time);
			nowUtc = FormatTime(time.ToUniversalTime());
			return time;
		}

		/// <summary>
		/// Formats <paramref name="time"/> as ISO 8601 with milliseconds and the offset from UTC,
		/// e.g. "2024-01-31T13:45:12.345+01:00" (a UTC time ends in "Z").
		/// </summary>
		internal static string FormatTimeIso8601(DateTime time)
		{
			if (time.Kind == DateTimeKind.Utc)
			{
				return time.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
			}
			return time.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Formats <paramref name="time"/> as ISO 8601 with milliseconds and always with its offset
		/// from UTC, e.g. "2024-01-31T13:45:12.345+01:00" (a UTC time gives "+00:00").
		/// </summary>
		internal static string FormatTimeIso8601Tz(DateTime time)
		{
			if (time.Kind == DateTimeKind.Utc)
			{
				return time.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'+00:00'", CultureInfo.InvariantCulture);
			}
			return time.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzz", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Formats a byte count in megabytes with one decimal, e.g. "12.5 MB".
		/// </summary>
		internal static string BytesAsMbString(double bytes)
		{
			return (bytes / (1024.0 * 1024.0)).ToString("0.0", CultureInfo.InvariantCulture) + " MB";
		}

		private static string FormatTime(DateTime time)
		{
			return time.ToString("yyyy-MM-dd HH:mm:ss,fff", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The fields every logged event carries: its level and when it happened.
		/// </summary>
		internal abstract class EventData
		{
			public Level Level { get; set; }

			public string TimeStamp { get; protected set; }

			public string TimeStampUtc { get; protected set; }

			/// <summary>
			/// Stamps the event with the current time.
			/// </summary>
			protected void SetNowString()
			{
				string now;
				string nowUtc;
				WebLogger.SetNowString(out now, out nowUtc);
				TimeStamp = now;
				TimeStampUtc = nowUtc;
			}
		}

		/// <summary>
		/// One performance counter value.
		/// </summary>
		internal sealed class PerformanceCounterEventData : EventData
		{
			public PerformanceCounterEventData(Level level, string timeStamp, string timeStampUtc, string counterCategory, string counterName, string counterInstance, object counterValue, string counterType)
			{
				Level = level;
				TimeStamp = timeStamp;
				TimeStampUtc = timeStampUtc;
				CounterCategory = counterCategory;
				CounterName = counterName;
				CounterInstance = counterInstance;
				CounterValue = Convert.ToString(counterValue, CultureInfo.InvariantCulture);
				CounterType = counterType;
			}

			public string CounterCategory { get; set; }

			public string CounterName { get; set; }

			public string CounterInstance { get; set; }

			public string CounterValue { get; set; }

			public string CounterType { get; set; }
		}

		/// <summary>
		/// One web service call of the client: which service and function, how long it took and
		/// for whom.
		/// </summary>
		internal sealed class OutgoingRequestEventData : EventData
		{
			public OutgoingRequestEventData(Level level, string service, string function, long milliseconds, string user, string sessionId)
			{
				Level = level;
				SetNowString();
				Service = service;
				Function = function;
				Milliseconds = milliseconds;
				User = user;
				SessionId = sessionId;
			}

			public string Service { get; set; }

			public string Function { get; set; }

			public long Milliseconds { get; set; }

			public string User { get; set; }

			public string SessionId { get; set; }
		}

		/// <summary>
		/// One work item that was still alive: where it was created, for which session and
		/// analysis, and how long it lived.
		/// </summary>
		internal sealed class WebLiveJobsEventData : EventData
		{
			public WebLiveJobsEventData(long itemId, string sessionId, string analysisInstanceId, string analysisPath, string stackTrace, string workItem, double secondsAlive, bool terminated, Level level)
			{
				Level = level;
				SetNowString();
				ItemId = itemId;
				SessionId = sessionId;
				AnalysisInstanceId = analysisInstanceId;
				AnalysisPath = analysisPath;
				StackTrace = stackTrace;
				WorkItem = workItem;
				SecondsAlive = secondsAlive;
				Terminated = terminated;
			}

			public long ItemId { get; set; }

			public string SessionId { get; set; }

			public string AnalysisInstanceId { get; set; }

			public string AnalysisPath { get; set; }

			public string StackTrace { get; set; }

			public string WorkItem { get; set; }

			public double SecondsAlive { get; set; }

			public bool Terminated { get; set; }
		}

		/// <summary>
		/// One timed operation: what it was, how long it took, how it ended and for whom.
		/// </summary>
		internal sealed class TimingLogEventData : EventData
		{
			public TimingLogEventData(string operation, Level level, long milliseconds, string executionContext, string user, OperationStatus status, string details, string analysisId = null)
			{
				Level = level;
				SetNowString();
				Operation = operation;
				Milliseconds = milliseconds;
				ExecutionContext = executionContext;
				User = user;
				Status = status;
				Details = details;
				AnalysisId = analysisId;
			}

			/// <summary>
			/// An operation that ran from <paramref name="start"/> to <paramref name="end"/>; the
			/// event is stamped with the start.
			/// </summary>
			public TimingLogEventData(string operation, Level level, DateTime start, DateTime end, string executionContext, string user, OperationStatus status, string details, string analysisId)
				: this(operation, level, (long)(end - start).TotalMilliseconds, executionContext, user, status, details, analysisId)
			{
				TimeStamp = FormatTime(start);
				TimeStampUtc = FormatTime(start.ToUniversalTime());
			}

			public string Operation { get; set; }

			public long Milliseconds { get; set; }

			public string ExecutionContext { get; set; }

			public string User { get; set; }

			public OperationStatus Status { get; set; }

			public string Details { get; set; }

			public string AnalysisId { get; set; }
		}

		/// <summary>
		/// One user action: what it was, how it ended, for whom and in which analysis.
		/// </summary>
		internal sealed class AuditLogEventData : EventData
		{
			public AuditLogEventData(string operation, Level level, string executionContext, OperationStatus status, string user, string path, string details, string analysisId)
			{
				Level = level;
				SetNowString();
				Operation = operation;
				ExecutionContext = executionContext;
				Status = status;
				User = user;
				Path = path;
				Details = details;
				AnalysisId = analysisId;
			}

			public string Operation { get; set; }

			public string ExecutionContext { get; set; }

			public OperationStatus Status { get; set; }

			public string User { get; set; }

			public string Path { get; set; }

			public string Details { get; set; }

			public string AnalysisId { get; set; }
		}

		/// <summary>
		/// Base of the named loggers: the log4net logger and how an event is written to it.
		/// </summary>
		internal abstract class NamedLogger
		{
			private readonly string name;

			protected NamedLogger(string name)
			{
				this.name = name;
				Logger = LogManager.GetLogger(name);
			}

			protected ILog Logger { get; }

			internal bool IsDebugEnabled { get { return Logger.IsDebugEnabled; } }

			internal bool IsInfoEnabled { get { return Logger.IsInfoEnabled; } }

			/// <summary>
			/// Whether an event of <paramref name="level"/> would be written.
			/// </summary>
			protected bool IsEnabledFor(Level level)
			{
				return ((ILoggerWrapper)Logger).Logger.IsEnabledFor(level);
			}

			protected LoggingEvent CreateLoggingEvent(EventData eventData)
			{
				var loggingEvent = new LoggingEvent(Logger.GetType(), LogManager.GetRepository(), name, eventData.Level, string.Empty, null);
				loggingEvent.Properties["hostName"] = MachineName;
				loggingEvent.Properties["timeStamp"] = eventData.TimeStamp;
				loggingEvent.Properties["timeStampUtc"] = eventData.TimeStampUtc;
				return loggingEvent;
			}

			protected void Log(LoggingEvent loggingEvent)
			{
				((ILoggerWrapper)Logger).Logger.Log(loggingEvent);
			}
		}

		/// <summary>
		/// The log of performance counter values.
		/// </summary>
		internal sealed class PerformanceCounterLogger : NamedLogger
		{
			internal PerformanceCounterLogger(string name) : base(name)
			{
			}

			/// <summary>
			/// Writes the counter value when its level is enabled, or always when
			/// <paramref name="force"/> is set; returns whether it was written.
			/// </summary>
			internal bool LogToPerformanceCounterLog(PerformanceCounterEventData eventData, bool force)
			{
				if (!force && !IsEnabledFor(eventData.Level))
				{
					return false;
				}

				var loggingEvent = CreateLoggingEvent(eventData);
				loggingEvent.Properties["category"] = eventData.CounterCategory ?? string.Empty;
				loggingEvent.Properties["counter"] = eventData.CounterName ?? string.Empty;
				loggingEvent.Properties["instance"] = eventData.CounterInstance ?? string.Empty;
				loggingEvent.Properties["value"] = eventData.CounterValue ?? string.Empty;
				loggingEvent.Properties["type"] = eventData.CounterType ?? string.Empty;
				Log(loggingEvent);
				return true;
			}
		}

		/// <summary>
		/// The log of outgoing web service calls.
		/// </summary>
		internal sealed class OutgoingRequestLogger : NamedLogger
		{
			internal OutgoingRequestLogger(string name) : base(name)
			{
			}

			/// <summary>
			/// Writes the call when its level is enabled.
			/// </summary>
			internal void LogToOutgoingRequestLog(OutgoingRequestEventData eventData)
			{
				if (!IsEnabledFor(eventData.Level))
				{
					return;
				}

				var loggingEvent = CreateLoggingEvent(eventData);
				loggingEvent.Properties["service"] = eventData.Service ?? string.Empty;
				loggingEvent.Properties["function"] = eventData.Function ?? string.Empty;
				loggingEvent.Properties["time"] = eventData.Milliseconds.ToString(CultureInfo.InvariantCulture);
				loggingEvent.Properties["user"] = eventData.User ?? string.Empty;
				loggingEvent.Properties["sessionId"] = eventData.SessionId ?? string.Empty;
				Log(loggingEvent);
			}
		}

		/// <summary>
		/// The log of work items that stay alive.
		/// </summary>
		internal sealed class WebLiveJobsLogger : NamedLogger
		{
			internal WebLiveJobsLogger(string name) : base(name)
			{
			}

			/// <summary>
			/// Writes the work item when its level is enabled.
			/// </summary>
			internal void LogToWebLiveJobsLog(WebLiveJobsEventData eventData)
			{
				if (!IsEnabledFor(eventData.Level))
				{
					return;
				}

				var loggingEvent = CreateLoggingEvent(eventData);
				loggingEvent.Properties["itemId"] = eventData.ItemId.ToString(CultureInfo.InvariantCulture);
				loggingEvent.Properties["sessionId"] = eventData.SessionId ?? string.Empty;
				loggingEvent.Properties["analysisInstanceId"] = eventData.AnalysisInstanceId ?? string.Empty;
				loggingEvent.Properties["analysisPath"] = eventData.AnalysisPath ?? string.Empty;
				loggingEvent.Properties["workItem"] = eventData.WorkItem ?? string.Empty;
				loggingEvent.Properties["secondsAlive"] = eventData.SecondsAlive.ToString("0.000", CultureInfo.InvariantCulture);
				loggingEvent.Properties["terminated"] = eventData.Terminated ? "true" : "false";
				loggingEvent.Properties["stackTrace"] = eventData.StackTrace ?? string.Empty;
				Log(loggingEvent);
			}
		}

		/// <summary>
		/// The timing log of operations.
		/// </summary>
		internal sealed class TimingLogger : NamedLogger
		{
			internal TimingLogger(string name) : base(name)
			{
			}

			/// <summary>
			/// Writes the operation when its level is enabled.
			/// </summary>
			internal void LogToTimingLog(TimingLogEventData eventData)
			{
				if (!IsEnabledFor(eventData.Level))
				{
					return;
				}

				var loggingEvent = CreateLoggingEvent(eventData);
				loggingEvent.Properties["operation"] = eventData.Operation ?? string.Empty;
				loggingEvent.Properties["time"] = eventData.Milliseconds.ToString(CultureInfo.InvariantCulture);
				loggingEvent.Properties["executionContext"] = eventData.ExecutionContext ?? string.Empty;
				loggingEvent.Properties["user"] = eventData.User ?? string.Empty;
				loggingEvent.Properties["status"] = eventData.Status.ToString();
				loggingEvent.Properties["details"] = eventData.Details ?? string.Empty;
				loggingEvent.Properties["analysisId"] = eventData.AnalysisId ?? string.Empty;
				Log(loggingEvent);
			}
		}

		/// <summary>
		/// The audit log of user actions.
		/// </summary>
		internal sealed class AuditLogger : NamedLogger
		{
			internal AuditLogger(string name) : base(name)
			{
			}

			/// <summary>
			/// Writes the action when its level is enabled.
			/// </summary>
			internal void LogToAuditLog(AuditLogEventData eventData)
			{
				if (!IsEnabledFor(eventData.Level))
				{
					return;
				}

				var loggingEvent = CreateLoggingEvent(eventData);
				loggingEvent.Properties["operation"] = eventData.Operation ?? string.Empty;
				loggingEvent.Properties["executionContext"] = eventData.ExecutionContext ?? string.Empty;
				loggingEvent.Properties["status"] = eventData.Status.ToString();
				loggingEvent.Properties["user"] = eventData.User ?? string.Empty;
				loggingEvent.Properties["path"] = eventData.Path ?? string.Empty;
				loggingEvent.Properties["details"] = eventData.Details ?? string.Empty;
				loggingEvent.Properties["analysisId"] = eventData.AnalysisId ?? string.Empty;
				Log(loggingEvent);
			}
		}

		/// <summary>
		/// The log of timing rows (see TimingStats).
		/// </summary>
		internal sealed class DetailedTimingLogger : NamedLogger
		{
			internal DetailedTimingLogger(string name) : base(name)
			{
			}

			internal void LogDetailedTimingEvent(Level level, double tickSeconds, string eventName, RowType type, double time, string timeStamp, string timeStampUtc, DateTime timeStampDateTime)
			{
				if (!IsEnabledFor(level))
				{
					return;
				}

				var loggingEvent = new LoggingEvent(Logger.GetType(), LogManager.GetRepository(), Logger.Logger.Name, level, string.Empty, null);
				loggingEvent.Properties["hostName"] = MachineName;
				loggingEvent.Properties["timeStamp"] = timeStamp;
				loggingEvent.Properties["timeStampUtc"] = timeStampUtc;
				loggingEvent.Properties["tick"] = tickSeconds.ToString("0.000000", CultureInfo.InvariantCulture);
				loggingEvent.Properties["eventName"] = eventName;
				loggingEvent.Properties["rowType"] = type.ToString();
				loggingEvent.Properties["time"] = time.ToString("0.000000", CultureInfo.InvariantCulture);
				Log(loggingEvent);
			}
		}
	}
}
