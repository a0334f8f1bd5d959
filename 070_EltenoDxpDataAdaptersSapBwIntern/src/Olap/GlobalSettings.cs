namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap {
    using System;
    using System.Text;
    using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;
    using System.Diagnostics;

    /// <summary>
    /// Provides some global settings used when sending requests between processes.
    /// Thread-safe singleton.
    /// </summary>
    internal class GlobalSettings
    {
        /// <summary>
        /// Stays null until Initialize runs. Every static accessor dereferences it, so calling them
        /// earlier throws NullReferenceException.
        /// </summary>
        private static GlobalSettings instance;

        private readonly object myLock = new object();

        /// <summary>
        /// Defaults in milliseconds: 900000 is 15 minutes, 3000 is 3 seconds.
        /// </summary>
        private volatile int operationTimeout = 900000; // 900 seconds
        private volatile int pipeConnectTimeout = 3000; // 3 seconds  
        private volatile int terminateProcessDelay = 3000; // 3 seconds

        private GlobalSettings()
        {
        }

        /// <summary>
        /// Gets or sets the timeout to use when sending computation requests between processes.
        /// </summary>
        /// <returns>The timeout in milliseconds.</returns>
        internal static int OperationTimeout
        {
            get
            {
                // Reads and writes also take the lock, even though the fields are volatile, so
                // LogSettings sees all three values consistently.
                lock (instance.myLock)
                {
                    return instance.operationTimeout;
                }
            }

            set
            {
                lock (instance.myLock)
                {
                    // Zero is accepted here but not by the other two setters. A negative value is
                    // silently ignored and the previous timeout is kept.
                    if (value >= 0)
                    {
                        instance.operationTimeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the timeout to use when attempting to connect to the helper node process.
        /// </summary>
        /// <returns>The timeout in milliseconds.</returns>
        internal static int PipeConnectTimeout
        {
            get
            {
                lock (instance.myLock)
                {
                    return instance.pipeConnectTimeout;
                }
            }

            set
            {
                lock (instance.myLock)
                {
                    // Only positive values are stored; zero or a negative value leaves the current
                    // setting unchanged.
                    if (value > 0)
                    {
                        instance.pipeConnectTimeout = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the timeout to wait for a helper node process to be terminated.
        /// </summary>
        /// <returns>The timeout in milliseconds.</returns>
        internal static int TerminateProcessDelay
        {
            get
            {
                lock (instance.myLock)
                {
                    return instance.terminateProcessDelay;
                }
            }

            set
            {
                lock (instance.myLock)
                {
                    // Non-positive delays are ignored, so the delay can never become zero.
                    if (value > 0)
                    {
                        instance.terminateProcessDelay = value;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes this instance of the <see cref="GlobalSettings"/> class.
        /// </summary>
        internal static void Initialize()
        {
            // Replaces the instance, which resets all three values to their defaults. A lock taken
            // on the old instance does not guard the new one.
            instance = new GlobalSettings();
        }

        /// <summary>
        /// Logs the settings.
        /// </summary>
        internal static void LogSettings()
        {
            lock (instance.myLock)
            {
                var builder = new StringBuilder(1024);

                builder.Append(@"Client settings:");
                builder.Append(Environment.NewLine).Append(@"  Operation Timeout: ").Append(instance.operationTimeout);
                builder.Append(Environment.NewLine).Append(@"  Connect Timeout: ").Append(instance.pipeConnectTimeout);
                builder.Append(Environment.NewLine).Append(@"  Terminate Delay: ").Append(instance.terminateProcessDelay);

                Logger.Debug(builder.ToString());
            }
        }
    }
}
