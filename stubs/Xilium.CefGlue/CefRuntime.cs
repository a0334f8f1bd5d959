// A stand-in for Xilium.CefGlue's CefRuntime, written from its callers (Elteno.Dxp.Cef's Runtime,
// MessageBus, HighDpiSupport, LoadHandler and the sub-process program). No native libcef is
// loaded: Initialize starts two threads, the browser "UI" thread and the "renderer" main thread,
// that run the handlers; ExecuteProcess has no child process to run.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Xilium.CefGlue
{
    public static class CefRuntime
    {
        private static readonly object sync = new object();
        private static bool loaded;
        private static TaskThread uiThread;
        private static TaskThread rendererThread;

        public static CefRuntimePlatform Platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    return CefRuntimePlatform.Windows;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    return CefRuntimePlatform.MacOS;
                return CefRuntimePlatform.Linux;
            }
        }

        /// <summary>The Chromium version this stand-in reports.</summary>
        public static string ChromeVersion => "0.0.0.0 (stand-in, no Chromium)";

        internal static CefApp App { get; private set; }

        internal static bool IsInitialized
        {
            get { lock (sync) return uiThread != null; }
        }

        /// <summary>
        /// Only sets the flag. The CefGlue Load finds and loads libcef and checks its API version,
        /// and it throws when that version does not match.
        /// </summary>
        public static void Load()
        {
            lock (sync)
                loaded = true;
        }

        /// <summary>
        /// Returns -1 in the browser process (no --type switch); a child process type runs here with
        /// nothing to do and exits with 0.
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo)
        {
            EnsureLoaded();
            var typeArg = args.Args.FirstOrDefault(a => a.StartsWith("--type=", StringComparison.Ordinal));
            if (typeArg == null)
                return -1;

            var processType = typeArg.Substring("--type=".Length);
            var commandLine = CefCommandLine.CreateCommandLine();
            foreach (var arg in args.Args.Where(a => a.StartsWith("--", StringComparison.Ordinal)))
            {
                var separator = arg.IndexOf('=');
                if (separator < 0)
                    commandLine.AppendSwitch(arg);
                else
                    commandLine.AppendSwitch(arg.Substring(0, separator), arg.Substring(separator + 1));
            }
            application?.InvokeOnBeforeCommandLineProcessing(processType, commandLine);
            return 0;
        }

        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            EnsureLoaded();
            lock (sync)
            {
                if (uiThread != null)
                    throw new InvalidOperationException("CEF runtime is already initialized.");

                // The settings and the sandbox pointer are ignored, while CefGlue passes them on
                // to cef_initialize.
                App = application;
                // The browser process gets its command line processed with an empty process type.
                application?.InvokeOnBeforeCommandLineProcessing(string.Empty, CefCommandLine.CreateCommandLine());
                var childCommandLine = CefCommandLine.CreateCommandLine();
                application?.InvokeGetBrowserProcessHandler()?.InvokeOnBeforeChildProcessLaunch(childCommandLine);
                uiThread = new TaskThread("CEF UI (stand-in)");
                rendererThread = new TaskThread("CEF renderer (stand-in)");
            }
        }

        public static void Shutdown()
        {
            TaskThread ui, renderer;
            lock (sync)
            {
                ui = uiThread;
                renderer = rendererThread;
                uiThread = null;
                rendererThread = null;
                App = null;
            }
            ui?.Stop();
            renderer?.Stop();
        }

        public static bool CurrentlyOn(CefThreadId threadId)
        {
            TaskThread thread;
            lock (sync)
                thread = threadId == CefThreadId.UI ? uiThread : threadId == CefThreadId.Renderer ? rendererThread : null;
            return thread != null && thread.IsCurrent;
        }

        internal static void PostToUi(Action action)
        {
            Post(CefThreadId.UI, action);
        }

        internal static void PostToRenderer(Action action)
        {
            Post(CefThreadId.Renderer, action);
        }

        private static void Post(CefThreadId threadId, Action action)
        {
            TaskThread thread;
            lock (sync)
                thread = threadId == CefThreadId.UI ? uiThread : rendererThread;
            if (thread == null)
                throw new InvalidOperationException("CEF runtime is not initialized.");
            thread.Post(action);
        }

        private static void EnsureLoaded()
        {
            lock (sync)
            {
                if (!loaded)
                    throw new InvalidOperationException("CEF runtime is not loaded.");
            }
        }

        /// <summary>A thread that runs posted actions one after the other.</summary>
        private sealed class TaskThread
        {
            private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
            private readonly Thread thread;

            public TaskThread(string name)
            {
                thread = new Thread(Run) { Name = name, IsBackground = true };
                thread.Start();
            }

            public bool IsCurrent => Thread.CurrentThread == thread;

            public void Post(Action action)
            {
                try
                {
                    queue.Add(action);
                }
                catch (InvalidOperationException)
                {
                    // Posted after shutdown: dropped, as CEF drops tasks for stopped threads.
                }
            }

            public void Stop()
            {
                queue.CompleteAdding();
                if (!IsCurrent)
                    thread.Join(5000);
            }

            private void Run()
            {
                foreach (var action in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        // A handler that throws must not stop the message loop.
                        Console.Error.WriteLine("CEF stand-in: exception in {0}: {1}", Thread.CurrentThread.Name, ex);
                    }
                }
            }
        }
    }
}
