/*
 * Builds per-query log contexts as string dictionaries and writes each one to a named log4net
 * logger as a single event. The static Create methods start a context with a fresh upper-case GUID
 * under "QueryID", the operation, and the document or visualization keys. Callers then add the
 * query text. The instance methods copy the context, add transformation or execution-result
 * entries, and pass it to the private Log. Log picks the level, builds a "LocalContext - Query"
 * message and copies each context entry into the event's properties, so appenders can read every
 * key separately.
 */
using log4net;
using log4net.Core;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Helper class for logging queries.
    /// </summary>
    [DataAccessApi]
    public sealed class LogHelper
    {
        /// <summary>
        /// Keys shared by callers and the Create methods; each context entry ends up as a log4net
        /// event property under the same key.
        /// </summary>
        public const string DocumentPathLogContextKey = "DocumentPath";
        public const string VisualizationLogContextKey = "Visualization";
        public const string OperationLogContextKey = "Operation";

        /// <summary>
        /// Describes the status of a query.
        /// </summary>
        [DataAccessApi]
        public enum ExecutionStatus
        {
            /// <summary>
            /// The query execution was successful.
            /// </summary>
            Success,

            /// <summary>
            /// The query execution failed with an error.
            /// </summary>
            Error,

            /// <summary>
            /// The query timed out.
            /// </summary>
            Timeout,

            /// <summary>
            /// The query was canceled.
            /// </summary>
            Canceled
        }

        /// <summary>
        /// The available logging levels for query logging. Mapped to log4net.Level.Debug and log4net.Level.Info respectively.
        /// </summary>
        [DataAccessApi]
        public enum LoggingLevel
        {
            /// <summary>
            /// Used in debug mode.
            /// </summary>
            Debug,

            /// <summary>
            /// Used in normal mode.
            /// </summary>
            Info
        }

        /// <summary>
        /// The logger name is kept so each event built in CreateLoggingEvent carries it as its
        /// logger name.
        /// </summary>
        private readonly string _logName;

        public LogHelper(string name)
        {
            Logger = LogManager.GetLogger(name);
            _logName = name;
        }

        /// <summary>
        /// Execution results are logged at Info and transformations at Debug, so these two checks
        /// mirror the levels those calls use.
        /// </summary>
        public bool IsQueryExecutionLoggingEnabled => Logger.IsInfoEnabled;

        public bool IsQueryTransformationLoggingEnabled => Logger.IsDebugEnabled;

        private ILog Logger { get; }

        /// <summary>
        /// Returns a new dictionary on each call, so every visualization query gets its own
        /// QueryID.
        /// </summary>
        public static IDictionary<string, string> CreateQueryLogContextFromVisualization(string operation, string documentPath, string sourceVisualization)
        {
            var logContext = CreateQueryLogContextFromDocument(operation, documentPath);
            logContext[VisualizationLogContextKey] = sourceVisualization;
            return logContext;
        }

        public static IDictionary<string, string> CreateQueryLogContextFromDocument(string operation, string documentPath)
        {
            var properties = CreateBaseQueryLogContext(operation);
            properties[DocumentPathLogContextKey] = documentPath;
            return properties;
        }

        /// <summary>
        /// Returns null when the context has no "QueryID" entry, for example one not made by the
        /// Create methods.
        /// </summary>
        public static string GetQueryId(IDictionary<string, string> logContext)
        {
            logContext.TryGetValue("QueryID", out var queryId);
            return queryId;
        }

        /// <summary>
        /// Writes into the caller's own dictionary, unlike the Log methods, which work on copies;
        /// an existing Query or LocalContext entry is overwritten.
        /// </summary>
        public static void AddQueryToBeExecutedToContext(string localContext, string queryString, IDictionary<string, string> logContext)
        {
            logContext["Query"] = queryString;
            logContext["LocalContext"] = localContext;
        }

        /// <summary>
        /// The context is copied first so the transformation text, stored as LocalContext, and the
        /// rewritten query stay out of the caller's context.
        /// </summary>
        public void LogQueryTransformation(string transformationInformation, string queryString, IDictionary<string, string> logContext)
        {
            var properties = new Dictionary<string, string>(logContext);
            AddQueryToBeExecutedToContext(transformationInformation, queryString, properties);
            Log(properties, LoggingLevel.Debug);
        }

        /// <summary>
        /// Result keys are added to a copy, so the caller's context keeps only the entries it
        /// already had.
        /// </summary>
        public void LogQueryExecutionResult(IDictionary<string, string> logContext, ExecutionStatus status, string errorMessage, long executionTimeMilliseconds)
        {
            var properties = new Dictionary<string, string>(logContext);
            AddQueryExecutionResultToContext(properties, status, errorMessage, executionTimeMilliseconds);
            Log(properties, LoggingLevel.Info);
        }

        private static Level ToLog4NetLevel(LoggingLevel level) => level == LoggingLevel.Debug ? log4net.Core.Level.Debug : log4net.Core.Level.Info;

        private static Dictionary<string, string> CreateBaseQueryLogContext(string operation)
        {
            return new Dictionary<string, string>
            {
                ["QueryID"] = Guid.NewGuid().ToString().ToUpperInvariant(),
                [OperationLogContextKey] = operation
            };
        }

        private static void AddQueryExecutionResultToContext(Dictionary<string, string> logContext, ExecutionStatus status, string errorMessage, long executionTimeMilliseconds)
        {
            // Invariant culture keeps the number free of group separators, so 1234 stays "1234".
            logContext["ExecutionTimeMS"] = executionTimeMilliseconds.ToString(CultureInfo.InvariantCulture);
            logContext["Status"] = status.ToString();
            // A null or empty message adds no "Error" key at all.
            if (!string.IsNullOrEmpty(errorMessage))
                logContext["Error"] = errorMessage;
        }

        private LoggingEvent CreateLoggingEvent(Level level, string message)
        {
            return new LoggingEvent(Logger.GetType(), LogManager.GetRepository(), _logName, level, message, null);
        }

        private void Log(IDictionary<string, string> logContext, LoggingLevel level)
        {
            // Only Debug can be skipped here; Info events continue to the logger.
            if (DontLog(level))
                return;
            // dummy drops from 2 to 1 when LocalContext is missing, so dummy == 2 below means
            // LocalContext was present.
            var dummy = 2;
            if (!logContext.TryGetValue("LocalContext", out var localContext))
            {
                dummy--;
                localContext = "(none)";
            }

            if (!logContext.TryGetValue("Query", out var queryString))
            {
                queryString = "(none)";
                // A context with LocalContext but no Query, logged at Info, is demoted to Debug,
                // and dropped entirely if Debug is off. With neither key the event stays at Info
                // and the message reads "(none) - (none)".
                if (dummy == 2 && level == LoggingLevel.Info)
                {
                    if (DontLog(LoggingLevel.Debug))
                        return;
                    level = LoggingLevel.Debug;
                }
            }

            string message = Localization.FormatInvariant("{0} - {1}", localContext, queryString);

            LoggingEvent loggingEvent = CreateLoggingEvent(ToLog4NetLevel(level), message);
            var log4NetProperties = loggingEvent.Properties;

            // The copy includes Query and LocalContext as well, so they appear both in the message
            // and as separate properties.
            foreach (var pair in logContext)
                log4NetProperties[pair.Key] = pair.Value;

            Log(loggingEvent);
        }

        private bool DontLog(LoggingLevel level) => level == LoggingLevel.Debug && !Logger.IsDebugEnabled;

        private void Log(LoggingEvent loggingEvent)
        {
            Logger.Logger.Log(loggingEvent);
        }
    }
}
