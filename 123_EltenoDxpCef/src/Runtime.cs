using System;
using System.IO;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Loads, starts and shuts down the CEF runtime of the process, and runs CEF child processes.
    /// </summary>
    internal static class Runtime
    {
        private const string SubProcessFileName = "Elteno.Dxp.Cef.SubProcess.exe";
        private static readonly object runtimeLock = new object();
        private static bool isLoaded;

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Child processes watch their parent and exit with it; the parent is looked up through
        /// ntdll, so only on Windows.
        /// </summary>
        public static bool UseProcessWatchdog
        {
            get { return CefRuntime.Platform == CefRuntimePlatform.Windows; }
        }

        /// <summary>
        /// Loads the CEF library once, then applies the DPI settings of the process.
        /// </summary>
        public static void Load()
        {
            lock (runtimeLock)
            {
                if (isLoaded)
                    return;

                CefRuntime.Load();
                isLoaded = true;
                HighDpiSupport.OnAfterRuntimeLoad();
            }
        }

        /// <summary>
        /// Starts the browser process runtime with the RuntimeOptions; true when it runs, also when
        /// it already ran.
        /// </summary>
        public static bool Initialize()
        {
            lock (runtimeLock)
            {
                if (IsInitialized)
                    return true;

                try
                {
                    Load();

                    if (!RuntimeOptions.EnableDevShmUsage)
                        RuntimeOptions.CommandLineSwitches.Add("--disable-dev-shm-usage");

                    var settings = new CefSettings
                    {
                        MultiThreadedMessageLoop = true,
                        WindowlessRenderingEnabled = true,
                        NoSandbox = true,
                        BrowserSubprocessPath = Path.Combine(Path.GetDirectoryName(typeof(Runtime).Assembly.Location) ?? string.Empty, SubProcessFileName),
                        RootCachePath = RuntimeOptions.AppDataPath,
                        CachePath = RuntimeOptions.AppDataPath,
                        RemoteDebuggingPort = RuntimeOptions.RemoteDebuggingPort,
                        LogSeverity = CefLogSeverity.Disable
                    };

                    RuntimeOptions.DebugLog(() => $"Initializing CEF runtime, cache: '{settings.RootCachePath}'");
                    CefRuntime.Initialize(new CefMainArgs(new string[0]), settings, new App(), IntPtr.Zero);
                    IsInitialized = true;
                    return true;
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is DllNotFoundException || ex is BadImageFormatException || ex is IOException)
                {
                    RuntimeOptions.DebugLog(() => $"CEF runtime failed to start: {ex.Message}");
                    return false;
                }
            }
        }

        /// <summary>
        /// Disposes the browsers still open and waits for them to close. The native runtime is shut
        /// down only when shutdownCef is true; otherwise it is left to the end of the process.
        /// </summary>
        public static void ShutDown(bool shutdownCef)
        {
            Instances.Shutdown();

            lock (runtimeLock)
            {
                if (shutdownCef && IsInitialized)
                {
                    CefRuntime.Shutdown();
                    IsInitialized = false;
                }
            }
        }

        /// <summary>
        /// Runs the CEF child process that the arguments name. Arguments with no process type
        /// leave nothing to run and give exit code 0.
        /// </summary>
        public static int ExecuteSubProcess(string[] args)
        {
            Load();
            var exitCode = CefRuntime.ExecuteProcess(new CefMainArgs(args), new App(), IntPtr.Zero);
            // -1 is CEF's answer for the browser process: no child process type was given.
            return exitCode < 0 ? 0 : exitCode;
        }

        /// <summary>
        /// Checks that the runtime can start in this process: starts it and shuts it down again.
        /// </summary>
        public static bool TestRuntimeStart()
        {
            if (!Initialize())
                return false;

            ShutDown(true);
            return true;
        }
    }
}
