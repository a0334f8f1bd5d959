/*
 * Bridges the native engine's logging into log4net. EnableLogging opens the engine logger to all
 * levels and pushes the levels of log4net loggers named "Cxx" or "Cxx.*" down to the engine as
 * per-key levels. It then registers a callback that turns each engine message into a log4net event
 * prefixed with its key. The level push is repeated whenever the log4net repository configuration
 * changes. The two TryConvert methods map levels in each direction, falling back to Off and false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Elteno.Dxp.Data.Cxx.Internal;
using Logger = log4net.Repository.Hierarchy.Logger;

namespace Elteno.Dxp.Data.Cxx {
	internal sealed class CxxLogManager {
		private const string LoggerName = "Elteno.Dxp.Data.Cxx.Engine";
		private static readonly ILog Log = LogManager.GetLogger(LoggerName);

		public static void SetLogger(CxxLogMethod logMethod) {
			// The native layer reports rejection by returning false, which is raised as an
			// ArgumentException.
			bool result = NativeMethods.Instance.LogManagerSetLogger(logMethod);
			if (!result)
				throw new ArgumentException("Unable to set log method");
		}

		public static void SetLogLevel(string key, CxxLogLevel logLevel) {
			bool result = NativeMethods.Instance.LogManagerSetLogLevel(key, logLevel);
			if (!result)
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Incorrect logging key {0} or log level {1}.", key, logLevel));
		}

		public static void EnableLogging() {
			Logger rootLogger = ((Logger)Log.Logger);
			// Level.All lets every forwarded message through here, so filtering of engine messages
			// depends on the levels that ConfigureCxxLoggers sets in the engine.
			rootLogger.Level = Level.All;

			ConfigureCxxLoggers();
			SetLogger((key, logLevel, value) => {
				string message = "[" + key + "] - " + value;
				// The return value is ignored: an unknown engine level still logs, with Level.Off.
				TryConvertToLogLevel(logLevel, out Level level);
				Log.Logger.Log(typeof(CxxLogManager), level, message, null);
			});

			// Re-applies the Cxx logger levels after every log4net configuration change, so edits
			// to the log configuration reach the engine.
			LogManager.GetRepository().ConfigurationChanged += (sender, e) => {
				ConfigureCxxLoggers();
			};
		}

		/// <summary>
		/// Converts log4net log level to CxxLogLevel.
		/// </summary>
		public static bool TryConvertToCxxLogLevel(Level level, out CxxLogLevel cxxLevel) {
			// Compares against log4net's predefined levels; any other level, such as All or a
			// custom level, yields Off and false.
			if (level == Level.Trace)
				cxxLevel = CxxLogLevel.Trace;
			else if (level == Level.Debug)
				cxxLevel = CxxLogLevel.Debug;
			else if (level == Level.Info)
				cxxLevel = CxxLogLevel.Info;
			else if (level == Level.Warn)
				cxxLevel = CxxLogLevel.Warning;
			else if (level == Level.Error)
				cxxLevel = CxxLogLevel.Error;
			else if (level == Level.Fatal)
				cxxLevel = CxxLogLevel.Fatal;
			else if (level == Level.Off)
				cxxLevel = CxxLogLevel.Off;
			else {
				cxxLevel = CxxLogLevel.Off;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Converts CxxLogLevel to log4net log level.
		/// </summary>
		public static bool TryConvertToLogLevel(CxxLogLevel cxxLevel, out Level level) {
			switch (cxxLevel) {
				case CxxLogLevel.Trace:
					level = Level.Trace;
					break;
				case CxxLogLevel.Debug:
					level = Level.Debug;
					break;
				case CxxLogLevel.Info:
					level = Level.Info;
					break;
				case CxxLogLevel.Warning:
					level = Level.Warn;
					break;
				case CxxLogLevel.Error:
					level = Level.Error;
					break;
				case CxxLogLevel.Fatal:
					level = Level.Fatal;
					break;
				case CxxLogLevel.Off:
					level = Level.Off;
					break;
				default:
					level = Level.Off;
					return false;
			}
			return true;
		}

		public override string ToString() {
			return "LogManager";
		}

		private static void ConfigureCxxLoggers() {
			ILog[] loggers = LogManager.GetCurrentLoggers();

			foreach (ILog log in loggers) {
				log4net.Core.ILogger logger = log.Logger;
				if (IsCxxLogger(logger)) {
					Level level = ((Logger)logger).Level;
					// Loggers with no level of their own (null) are skipped, and so are levels
					// with no engine equivalent. The engine key is the logger name without the
					// "Cxx." prefix: "Cxx" becomes the empty key, and "Cxx.Query" becomes "Query".
					if (level != null && TryConvertToCxxLogLevel(level, out CxxLogLevel cxxLevel))
						SetLogLevel(logger.Name == "Cxx" ? string.Empty : logger.Name.Remove(0, 4), cxxLevel);
				}
			}
		}

		private static bool IsCxxLogger(log4net.Core.ILogger logger) {
			// Ordinal matching on "Cxx." rejects names like "CxxFoo", which keeps Remove(0, 4)
			// above stripping exactly the prefix.
			return logger.Name == "Cxx" || logger.Name.StartsWith("Cxx.", StringComparison.Ordinal);
		}
	}
}
