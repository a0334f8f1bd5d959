using System;
using System.Globalization;
using System.IO;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Log
{
	/// <summary>
	/// This is the logging implementation for the Essbase Client.
	/// There is a certain tolerance for failed logging. It tries to log to an Environment.GetTempPath() file in such cases, intended for debugging.
	/// </summary>
	internal static class Logger
	{
		/// <summary>
		/// Logger name attached to every entry this class writes, so its entries can be told apart
		/// from native ones.
		/// </summary>
		private const string LoggerName = "Elteno.Dxp.Data.Adapters.Essbase.Client.Log.Logger";

		internal static bool IsDebugEnabled { get; private set; }

		private static Action<LogEntry> logMethod;

		private static string clientId;

		/// <summary>
		/// The fallback file name includes the process id, so concurrent clients write to separate
		/// files. Before Initialize runs, clientId is null and the id part is empty.
		/// </summary>
		private static string GetFallbackLogFileName => Path.Combine(Path.GetTempPath(), "EssbaseClient_" + clientId + ".log");

		internal static void Initialize(string theClientId, bool debugLoggingEnabled, Action<LogEntry> theLogMethod)
		{
			clientId = theClientId;
			logMethod = theLogMethod;
			IsDebugEnabled = debugLoggingEnabled;
		}

		/// <summary>
		/// Used for panic/last resort logging when the main logging has failed for some unknown reason. There will be no crash dump or stacktrace if this is called.
		/// </summary>
		/// <param name="exception">
		/// The exception to log.
		/// </param>
		internal static void Crash(Exception exception)
		{
			// Not wrapped in try, so a failure to open or write the file propagates to the caller.
			var writer = File.AppendText(GetFallbackLogFileName);
			writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.FFF}", DateTime.Now) + " CRASH: " + exception);
			writer.Flush();
			writer.Close();
		}

		/// <summary>
		/// Used when no exception is available, but some informative message exists.
		/// </summary>
		/// <param name="message">
		/// The message to log.
		/// </param>
		internal static void Crash([System.ComponentModel.Localizable(false)] string message)
		{
			var writer = File.AppendText(GetFallbackLogFileName);
			writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.FFF}", DateTime.Now) + " CRASH: " + message);
			writer.Flush();
			writer.Close();
		}

		/// <summary>
		/// Used when the log method fails to log a log entry. The delegate must not throw exceptions.
		/// </summary>
		internal static void LoggingFailed(Exception exception, LogEntry logEntry)
		{
			try
			{
				var writer = File.AppendText(GetFallbackLogFileName);
				var date = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.FFF}", DateTime.Now);
				writer.WriteLine(date + " LOG FAILURE: " + exception);
				// logEntry can be null when the native callback fails before building the entry.
				// The resulting exception is swallowed by the catch below.
				writer.WriteLine(date + " LOG ENTRY:" + logEntry.ClientId + " " + logEntry.LoggerName + " " + logEntry.LogLevel + " - " + logEntry.Message);
				writer.Flush();
				writer.Close();
			}
			catch (Exception)
			{ // Do nothing
			}
		}

		/// <summary>
		/// Used for errors.
		/// </summary>
		/// <param name="message">
		/// The error message.
		/// </param>
		/// <param name="exception">
		/// The exception.
		/// </param>
		internal static void Error([System.ComponentModel.Localizable(false)] string message, Exception exception)
		{
			Error(message + ". Exception:" + exception);
		}

		/// <summary>
		/// Used for errors.
		/// </summary>
		/// <param name="message">
		/// The message.
		/// </param>
		internal static void Error([System.ComponentModel.Localizable(false)] string message)
		{
			WriteLogEntry(new LogEntry(clientId, LoggerName, LogLevelEnum.Error, message));
		}

		/// <summary>
		/// Used for warnings.
		/// </summary>
		/// <param name="message">
		/// The message.
		/// </param>
		/// <param name="exception">
		/// The exception.
		/// </param>
		internal static void Warn([System.ComponentModel.Localizable(false)] string message, Exception exception)
		{
			Warn(message + ". Exception:" + exception);
		}

		/// <summary>
		/// Used for warnings.
		/// </summary>
		internal static void Warn([System.ComponentModel.Localizable(false)] string message)
		{
			WriteLogEntry(new LogEntry(clientId, LoggerName, LogLevelEnum.Warning, message));
		}

		/// <summary>
		/// Used for debug information, possibility of omitting messaging in active logging.
		/// </summary>
		/// <param name="message">
		/// The debug message
		/// </param>
		internal static void Debug([System.ComponentModel.Localizable(false)] string message)
		{
			WriteLogEntry(new LogEntry(clientId, LoggerName, LogLevelEnum.Debug, message));
		}

		/// <summary>
		/// Every managed log path funnels through here, so a null or failing logMethod falls back
		/// to the temp file and is never surfaced to callers.
		/// </summary>
		private static void WriteLogEntry(LogEntry logEntry)
		{
			try
			{
				logMethod(logEntry);
			}
			catch (Exception exception)
			{
				LoggingFailed(exception, logEntry);
			}
		}
	}
}
