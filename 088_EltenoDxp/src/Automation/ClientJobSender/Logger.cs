/*
 * Writes timestamped lines to the console and, once Initialize has set a file path, appends
 * level-filtered entries to a shared log file. The path, process id and minimum level are static
 * state set by Initialize. Before that call Log writes nothing, though console output still
 * appears. The public logging methods end in Log, which builds one semicolon-separated line and
 * appends it under an in-process lock plus a named system mutex, so several processes can share
 * the file.
 */
namespace Elteno.Dxp.Automation.ClientJobSender
{
    using Elteno.Dxp.Internal.JetBrainsAnnotations;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Threading;

    internal static class Logger
    {
        private static string logFilePath;
        private static string processId;
        private static Level logLevel = Level.Info;

        public static void Initialize(string logFileNameWithPath, Level level)
        {
            Global.ValidateArgumentNotNullOrEmptyString("logFileNameWithPath", logFileNameWithPath);

            logFilePath = logFileNameWithPath;
            logLevel = level;
            using (Process process = Process.GetCurrentProcess())
            {
                processId = process.Id.ToString(CultureInfo.InvariantCulture);
            }
        }

        public static bool IsLevelEnabled(Level level)
        {
            // Levels run from Debug 1 to Disabled 5. With logLevel Warning, only Warning and Error
            // pass; with Disabled, none of the four message levels pass.
            return level >= logLevel;
        }

        public static void Debug(string className, string text)
        {
            Log(className, text, Level.Debug);
        }

        [StringFormatMethod("format")]
        public static void Debug(string className, string format, params object[] args)
        {
            Log(className, Global.FormatInvariant(format, args), Level.Debug);
        }

        [StringFormatMethod("format")]
        public static void Info(string className, string format, params object[] args)
        {
            Log(className, Global.FormatInvariant(format, args), Level.Info);
        }

        [StringFormatMethod("format")]
        public static void Warning(string className, string format, params object[] args)
        {
            Log(className, Global.FormatInvariant(format, args), Level.Warning);
        }

        public static void Error(string className, string text)
        {
            Log(className, text, Level.Error);
        }

        [StringFormatMethod("format")]
        public static void Error(string className, string format, params object[] args)
        {
            Log(className, Global.FormatInvariant(format, args), Level.Error);
        }

        public static void Error(string className, string text, Exception ex)
        {
            Log(className, text, Level.Error, ex);
        }

        /// <summary>
        /// Prints a blank line, then the timestamped text, then logs the text under the class name
        /// Console at the given level.
        /// </summary>
        public static void Console(string text, Level level = Level.Info)
        {
            System.Console.WriteLine();
            ConsoleOnly(text);
            Log("Console", text, level);
        }

        [StringFormatMethod("format")]
        public static void Console(string format, params object[] args)
        {
            Console(Global.FormatInvariant(format, args));
        }

        public static void ConsoleOnly(string text)
        {
            // Line endings are turned into \n before writing, and the time prefix uses the
            // invariant culture.
            System.Console.WriteLine(DateTime.Now.ToString("hh:mm:ss.fff", CultureInfo.InvariantCulture) + ": " + text.Replace("\r\n", "\n").Replace('\r', '\n'));
        }

        public enum Level
        {
            /// <summary>
            /// Log level debug. Designated fine-grained informational events that are most useful when debugging the application.
            /// </summary>
            Debug = 1,
            /// <summary>
            /// Log level info. Designates informational messages that highlight the progress of the application at
            /// coarse-grained level.
            /// </summary>
            Info = 2,
            /// <summary>
            /// Log level warning. Designates potentially harmful situations.
            /// </summary>
            Warning = 3,
            /// <summary>
            /// Log level error. Designates error events that might still allow the application to continue running.
            /// </summary>
            Error = 4,
            /// <summary>
            /// Logging is disabled.
            /// </summary>
            Disabled = 5
        }

        /// <summary>
        /// Serializes threads within this process, while the named mutex below covers other
        /// processes writing the same file.
        /// </summary>
        static readonly Object lockObject = new Object();

        static void Log(string className, string text, Level level, Exception exception = null)
        {
            if (logFilePath != null && IsLevelEnabled(level))
            {
                string exception2 = exception != null ? exception.ToString() : string.Empty;
                // The fields are level, time, process id and class, followed by text and exception
                // separated by a space. Semicolons in the free text become commas and line breaks
                // become spaces, so each entry stays on one line with four separators.
                string line = Global.FormatInvariant("{0};{1};{2};{3};{4} {5}", new object[] { level, DateTime.Now.ToString("yy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), processId, className, text.Replace(';', ',').Replace('\n', ' ').Replace('\r', ' '), exception2.Replace(';', ',').Replace('\n', ' ').Replace('\r', ' ') });
                try
                {
                    lock (lockObject)
                    {
                        // The mutex name is shared across the whole system, so separate runs of
                        // the client take turns appending.
                        using (Mutex mutex = new Mutex(false, "Elteno.Dxp.Automation.ClientJobSender.Logger.Log"))
                        {
                            try
                            {
                                mutex.WaitOne(TimeSpan.FromSeconds(120), false);
                            }
                            catch (AbandonedMutexException)
                            {
                                // A previous owner exited without releasing it; the mutex is now owned here.
                            }
                            try
                            {
                                using (StreamWriter streamWriter = File.AppendText(logFilePath))
                                {
                                    streamWriter.WriteLine(line);
                                }
                            }
                            finally
                            {
                                // Released in finally so that a failed write does not leave the
                                // mutex held.
                                mutex.ReleaseMutex();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed lock or write is reported on the console and not rethrown.
                    ConsoleOnly("Failed to log \'" + line + "\', reason: " + ex);
                }
            }
        }
    }
}
