/*
 * Sends log entries, tagged with a client id and a fixed logger name, to a delegate supplied
 * through Initialize. It falls back to appending to a per-client file in the temp directory when
 * that delegate throws, and for crash reports. Initialize has to run first. Until it does, the
 * delegate is null, every entry fails, and LoggingFailed writes it to a file whose name has an
 * empty client id.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;

using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log
{
    /// <summary>
    /// Logging class, forwarding log entries to the adapter by calling the provided log method.
    /// </summary>
    internal static class Logger
    {
        /*
         * Note that using a logging framework such as log4net wouldn't work; the log entries created
         * by the client would simply be lost when calling the log method on the other side, since
         * the log4net configuration isn't available there.
         */

        private const string LoggerName = "Elteno.Dxp.Data.Adapters.SapBw.Client.Log.Logger";

        private static Action<LogEntry> logMethod;
        private static string clientId;


        /// <summary>
        /// Set only by Initialize; Debug below sends entries whether or not it is true.
        /// </summary>
        internal static bool IsDebugEnabled { get; private set; }

        /// <summary>
        /// Recomputed on each use, so it follows the current clientId and the temp directory.
        /// </summary>
        private static string GetFallbackLogFileName => Path.Combine(Path.GetTempPath(), "SapBwClient_" + clientId + ".log");


        internal static void Initialize(string theClientId, bool debugLoggingEnabled, Action<LogEntry> theLogMethod)
        {
            clientId = theClientId;
            logMethod = theLogMethod;

            IsDebugEnabled = debugLoggingEnabled;
        }

        internal static void Crash(Exception exception)
        {
            // Writes straight to the fallback file and bypasses the delegate; file errors here are
            // not caught and reach the caller.
            var fallbackLog = File.AppendText(GetFallbackLogFileName);
            // FFF drops trailing zeros: 450 ms prints as .45, and 0 ms prints no fraction and no
            // dot at all.
            fallbackLog.WriteLine(string.Format(
                CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.FFF}", DateTime.Now) + " CRASH: " + exception);
            fallbackLog.Flush();
            fallbackLog.Close();
        }

        internal static void Crash([Localizable(false)]string message)
        {
            var fallbackLog = File.AppendText(GetFallbackLogFileName);
            fallbackLog.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "{0:yyyy-MM-dd HH:mm:ss.FFF}", DateTime.Now) + " CRASH: " + message);
            fallbackLog.Flush();
            fallbackLog.Close();
        }

        internal static void LoggingFailed(Exception exception, LogEntry logEntry)
        {
            // The catch-all means that when both the delegate and the file fail, Error, Warn and
            // Debug still return without throwing.
            try
            {
                var fallbackLog = File.AppendText(GetFallbackLogFileName);
                var timestamp = string.Format(
                    CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.FFF}", DateTime.Now);
                fallbackLog.WriteLine(timestamp + " LOG FAILURE: " + exception);
                // The failed entry is written with its client id, logger name, level and message,
                // so its content still reaches the file.
                fallbackLog.WriteLine(
                    timestamp + " LOG ENTRY:" +
                    logEntry.ClientId + " " + logEntry.LoggerName + " " +
                    logEntry.LogLevel + " - " + logEntry.Message);
                fallbackLog.Flush();
                fallbackLog.Close();
            }
            catch (Exception)
            {
                // Ignored
            }
        }

        internal static void Error([Localizable(false)]string message, Exception exception)
        {
            // The exception is appended through its ToString, so its type, message and stack trace
            // end up in the single message string.
            Error(message + ". Exception:" + exception);
        }

        internal static void Error([Localizable(false)]string message)
        {
            WriteLogEntry(new LogEntry(clientId, LoggerName, LogLevelEnum.Error, message));
        }

        internal static void Warn([Localizable(false)]string message, Exception exception)
        {
            Warn(message + ". Exception:" + exception);
        }

        internal static void Warn([Localizable(false)]string message)
        {
            WriteLogEntry(new LogEntry(clientId, LoggerName, LogLevelEnum.Warning, message));
        }

        internal static void Debug([Localizable(false)]string message)
        {
            WriteLogEntry(new LogEntry(clientId, LoggerName, LogLevelEnum.Debug, message));
        }

        private static void WriteLogEntry(LogEntry logEntry)
        {
            try
            {
                // Any exception from the delegate, including the NullReferenceException thrown
                // before Initialize, is handed to LoggingFailed.
                logMethod(logEntry);
            }
            catch (Exception exception)
            {
                LoggingFailed(exception, logEntry);
            }
        }
    }
}
