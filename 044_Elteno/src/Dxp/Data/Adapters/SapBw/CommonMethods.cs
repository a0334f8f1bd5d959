/*
 * Passes log entries from the transfer layer on to log4net. Log builds a message tagged with the
 * entry's logger name and client ID, maps its LogLevelEnum to a log4net Level through
 * ConvertToLevel, and writes through the supplied logger. It holds one static lock while doing so,
 * so entries from all threads are written one at a time.
 */
using Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer;
using log4net;
using log4net.Core;
using System;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
    /// <summary>
    /// A collection of static non domain specific helper methods.
    /// </summary>
    internal sealed class CommonMethods
    {
        /// <summary>
        /// Shared by every Log call on all threads, so writes through any supplied logger never
        /// overlap.
        /// </summary>
        private static readonly object LogWriterLock = new object();
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CommonMethods));

        /// <summary>
        /// Maps each known LogLevelEnum value to the log4net level of the same severity, with
        /// Warning becoming Warn. Any other value yields Off, which suppresses the message, and the
        /// bad value is reported through this class's own logger.
        /// </summary>
        internal static void ConvertToLevel(global::Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer.LogLevelEnum cxxLevel, out Level level)
        {
            if (cxxLevel == global::Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer.LogLevelEnum.Trace)
            {
                level = Level.Trace;
            }
            else if (cxxLevel == global::Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer.LogLevelEnum.Debug)
            {
                level = Level.Debug;
            }
            else if (cxxLevel == global::Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer.LogLevelEnum.Info)
            {
                level = Level.Info;
            }
            else if (cxxLevel == global::Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer.LogLevelEnum.Warning)
            {
                level = Level.Warn;
            }
            else if (cxxLevel == global::Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer.LogLevelEnum.Error)
            {
                level = Level.Error;
            }
            else if (cxxLevel == global::Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer.LogLevelEnum.Fatal)
            {
                level = Level.Fatal;
            }
            else if (cxxLevel == global::Elteno.Dxp.Data.Adapters.SapBw.Internal.Transfer.LogLevelEnum.Off)
            {
                level = Level.Off;
            }
            else
            {
                level = Level.Off;
                Logger.Error("Illegal C++ log level:" + cxxLevel + " Ignoring logging message");
            }
        }

        internal static void Log(LogEntry logEntry, Type callerStackBoundaryType, ILog logger)
        {
            lock (LogWriterLock)
            {
                // Example: logger name "Query", client ID 7 and message "done" give
                // "[Query@SapBwClient#7] - done".
                string text = "[" + logEntry.LoggerName + "@SapBwClient#" + logEntry.ClientId + "] - " + logEntry.Message;
                Level level;
                ConvertToLevel(logEntry.LogLevel, out level);
                // The boundary type tells log4net which stack frames to skip when it finds the
                // caller's location; no exception is attached.
                logger.Logger.Log(callerStackBoundaryType, level, text, null);
            }
        }
    }
}
