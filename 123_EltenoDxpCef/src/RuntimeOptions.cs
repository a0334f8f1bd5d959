using System;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Options the host sets before the CEF runtime starts; Runtime.Initialize reads them.
    /// </summary>
    internal static class RuntimeOptions
    {
        private static Action<string> debugLogger;

        /// <summary>
        /// The CEF root cache folder (user data path). Null lets CEF keep its data in memory.
        /// </summary>
        public static string AppDataPath { get; set; }

        /// <summary>
        /// Switches appended to the browser process command line.
        /// </summary>
        public static CommandLineSwitchCollection CommandLineSwitches { get; } = new CommandLineSwitchCollection();

        /// <summary>
        /// When false, shared memory files go to the temp folder instead of /dev/shm (Linux).
        /// </summary>
        public static bool EnableDevShmUsage { get; set; } = true;

        /// <summary>
        /// An existing folder that off-screen browsers write their screenshot frames to, for
        /// debugging; null or empty for none.
        /// </summary>
        public static string OffScreenDebugFolder { get; set; }

        /// <summary>
        /// The port for remote debugging of the browsers; 0 turns it off.
        /// </summary>
        public static int RemoteDebuggingPort { get; set; }

        /// <summary>
        /// Writes the message to the debug logger; the message is only built when a logger is set.
        /// </summary>
        public static void DebugLog(Func<string> message)
        {
            var logger = debugLogger;
            if (logger != null)
                logger(message());
        }

        public static void SetDebugLogger(Action<string> logger)
        {
            debugLogger = logger;
        }
    }
}
