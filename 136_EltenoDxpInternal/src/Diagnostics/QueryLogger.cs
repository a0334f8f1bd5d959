/*
 * Writes one structured log4net event per data query to a dedicated, non-additive
 * "QueryLogger.QueryLog" logger. Callers build a QueryEventData, and LogToQueryLog flattens it
 * into event properties for appender layouts to format. Free-text fields are CSV-quoted, and
 * absent values become empty strings. The site manager instance id is process-wide static state
 * stamped onto every later event. Appenders and the level can be attached at runtime through the
 * wrapped hierarchy Logger.
 */
using Elteno.Dxp.Shared;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Linq;

namespace Elteno.Dxp.Internal.Diagnostics
{
	internal sealed class QueryLogger
	{
		internal enum OperationStatus {Success,Failure,Cancelled}

		/// <summary>
		/// Carries the values of a single query for LogToQueryLog, together with the level and
		/// timestamps the event is logged with.
		/// </summary>
		public class QueryEventData : WebLogger.EventData
		{
			public QueryEventData(Guid queryId, OperationStatus status, long duration, string queryString, long? rowCount, long? columnCount,
				string dataSourceType, string server, string database, string databaseUser,
				string analysis, string visualization, string operation,
				string parameters, string dataSourceInfo,
				Level level, string timeStamp = null, string timeStampUtc = null)
			{
				QueryId = queryId;
				Status = status;
				Duration = duration;
				QueryString = queryString;
				RowCount = rowCount;
				ColumnCount = columnCount;
				Level = level;
				DatabaseUser = databaseUser;
				Server = server;
				Database = database;
				DataSourceType = dataSourceType;
				Analysis = analysis;
				Visualization = visualization;
				Operation = operation;
				Parameters = parameters;
				DataSourceInfo = dataSourceInfo;

				// Both stamps must be supplied to be kept. If either is null, both are replaced
				// through SetNowString, and a half-supplied pair is dropped.
				if (timeStamp == null || timeStampUtc == null)
				{
					SetNowString();
				}
				else
				{
					TimeStamp = timeStamp;
					TimeStampUtc = timeStampUtc;
				}
			}

			public Guid QueryId { get; }
			public OperationStatus Status { get; }
			public long Duration { get; }
			public string QueryString { get; }
			public long? RowCount { get; }
			public long? ColumnCount { get; }
			public string Server { get; }
			public string Database { get; }
			public string DatabaseUser { get; }
			public string DataSourceType { get; }
			public string Analysis { get; }
			public string Visualization { get; }
			public string Operation { get; }
			public string Parameters { get; }
			public string DataSourceInfo { get; }
		}

		private static QueryLogger queryLog;
		private const string QueryLogName = "QueryLog";
		private readonly string name;
		private static readonly string MachineName = Environment.MachineName;
		private static string siteManagerInstanceId = string.Empty;

		/// <summary>
		/// Reports the most verbose of Debug or Info that is enabled, otherwise Off. Trace is not
		/// considered here.
		/// </summary>
		internal Level Level
		{
			get
			{
				if (IsDebugEnabled)
				{
					return Level.Debug;
				}
				if (IsInfoEnabled)
				{
					return Level.Info;
				}
				return Level.Off;
			}
		}

		internal bool IsTraceEnabled { get { return TraceLogger.IsTraceEnabled(Logger); } }
		internal bool IsDebugEnabled { get { return Logger.IsDebugEnabled; } }
		internal bool IsInfoEnabled { get { return Logger.IsInfoEnabled; } }

		private ILog Logger { get; }
		private Logger LoggerImpl { get; }

		/// <summary>
		/// Disabling additivity keeps query events from also reaching the appenders of ancestor
		/// loggers, so they go only to appenders added through AddAppender.
		/// </summary>
		private QueryLogger(string qualifiedName)
		{
			name = qualifiedName;
			Logger = LogManager.GetLogger(qualifiedName);
			// The cast yields null if the wrapped logger is not a hierarchy Logger. AddAppender
			// and SetLogLevel then do nothing, and GetAppender returns null.
			LoggerImpl = ((ILoggerWrapper)Logger).Logger as Logger;
			if (LoggerImpl != null)
			{
				LoggerImpl.Additivity = false;
			}
		}

		/// <summary>
		/// Created on first access and cached in a static field for all later calls.
		/// </summary>
		internal static QueryLogger QueryLog
		{
			get { return queryLog ?? (queryLog = GetQueryLogger(QueryLogName)); }
		}

		/// <summary>
		/// The appender name is the logger's qualified name, "QueryLogger.QueryLog".
		/// </summary>
		internal static string QueryLogFileAppenderName => GetQueryLoggerQualifiedName(QueryLogName);

		private static QueryLogger GetQueryLogger(string logName)
		{
			return new QueryLogger(GetQueryLoggerQualifiedName(logName));
		}

		private static string GetQueryLoggerQualifiedName(string name)
		{
			return "QueryLogger." + name;
		}

		internal void LogToQueryLog(QueryEventData eventData)
		{
			// CSV-style quoting doubles embedded quotes and wraps the value, so say "hi" becomes
			// "say ""hi""". Null or empty input gives an empty string with no quotes.
			string QuotifyString(string by)
			{
				if (string.IsNullOrEmpty(by))
				{
					return string.Empty;
				}
				return "\"{0}\"".Printf(by.ReplaceOrdinal("\"", "\"\""));
			}

			// Reads the static instance id set by SetSiteManagerInstanceId.
			var instanceId = siteManagerInstanceId;
			var loggingEvent = CreateLoggingEvent(eventData.Level, string.Empty);
			var properties = loggingEvent.Properties;
			// Query events carry no session id or user name, so those base properties are set to
			// null.
			AddBaseProperties(properties, null, null, eventData.TimeStamp, eventData.TimeStampUtc, instanceId);
			properties["queryId"] = eventData.QueryId.ToString();
			properties["status"] = eventData.Status.ToString();
			// Duration is stored as a number, while the counts below are stored as strings that
			// are empty when absent.
			properties["duration"] = eventData.Duration;
			properties["queryString"] = QuotifyString(eventData.QueryString.Trim());
			properties["rowCount"] = eventData.RowCount?.ToString() ?? string.Empty;
			properties["columnCount"] = eventData.ColumnCount?.ToString() ?? string.Empty;
			properties["dataSourceType"] = eventData.DataSourceType ?? string.Empty;
			properties["server"] = eventData.Server ?? string.Empty;
			properties["database"] = eventData.Database ?? string.Empty;
			properties["databaseUser"] = eventData.DatabaseUser ?? string.Empty;
			properties["analysis"] = eventData.Analysis ?? string.Empty;
			properties["visualization"] = eventData.Visualization ?? string.Empty;
			properties["operation"] = eventData.Operation ?? string.Empty;
			properties["parameters"] = QuotifyString(eventData.Parameters);
			properties["dataSourceInfo"] = QuotifyString(eventData.DataSourceInfo);
			Log(loggingEvent);
		}

		/// <summary>
		/// Applies to every event logged afterwards, across all QueryLogger instances.
		/// </summary>
		internal static void SetSiteManagerInstanceId(string id)
		{
			siteManagerInstanceId = id;
		}

		internal void AddAppender(IAppender appender)
		{
			LoggerImpl?.AddAppender(appender);
		}

		internal void SetLogLevel(Level level)
		{
			if (LoggerImpl != null)
			{
				LoggerImpl.Level = level;
			}
		}

		internal IAppender GetAppender(Func<IAppender, bool> predicate)
		{
			// Snapshots the appender collection into an array before the predicate runs; returns
			// null if nothing matches.
			return LoggerImpl?.Appenders.ToArray().FirstOrDefault(predicate);
		}

		private static void AddBaseProperties(log4net.Util.PropertiesDictionary properties, string sessionId, string userName, string timeStamp, string timeStampUtc, string instanceId)
		{
			properties["hostName"] = MachineName;
			properties["userName"] = userName;
			properties["timeStamp"] = timeStamp;
			properties["timeStampUtc"] = timeStampUtc;
			properties["sessionId"] = sessionId;
			properties["instanceId"] = instanceId;
		}

		private LoggingEvent CreateLoggingEvent(Level level, string message)
		{
			// The event is built with the logger's qualified name, the given level and message,
			// and no exception.
			return new LoggingEvent(Logger.GetType(), LogManager.GetRepository(), name, level, message, null);
		}
		private void Log(LoggingEvent loggingEvent)
		{
			((ILoggerWrapper)Logger).Logger.Log(loggingEvent);
		}
	}

}
