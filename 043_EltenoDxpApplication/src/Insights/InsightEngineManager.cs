/*
 * Runs insight scripts one at a time on a pool of external engine processes, with one engine for
 * each runtime type of script. The abstract base forwards each public member to a protected Core
 * method. The implementation runs ExecuteScriptCore for one script at a time under a monitor on
 * lockRef. It picks or creates an engine under a lock on the engines dictionary, submits the
 * script and blocks until the result arrives. CancelScriptCore shares lockRef, so a cancel either
 * marks a queued script before it starts or interrupts the engine that is running it. Engines are
 * evicted when the pool is full, replaced when stopped or over their memory limit, and all killed
 * on dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Insights
{
    internal abstract class InsightEngineManager : IDisposableService
    {
        /// <summary>
        /// Set by derived classes. The implementation sets it from whether the engine executable
        /// exists at construction.
        /// </summary>
        protected bool isOperational;
        private DisposeTracker disposeTracker;

        /// <summary>
        /// Gets an indication whether the <see cref="InsightEngineManager"/> instance is
        /// properly initialized and valid.
        /// </summary>
        public bool IsOperational => isOperational;

        protected InsightEngineManager()
        {
            disposeTracker = DisposeTrackerLog<InsightEngineManager>.CreateDisposeTracker();
        }

        public void Dispose()
        {
            DisposeTracker.DisposeAndClear(ref disposeTracker);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~InsightEngineManager()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// Gets or sets the maximum concurrent engine count.
        /// </summary>
        /// <value>The concurrent engine count.</value>
        public int MaxConcurrentEngineCount
        {
            get => GetMaxConcurrentEngineCountCore();
            set => SetMaxConcurrentEngineCountCore(value);
        }

        /// <summary>
        /// Gets or sets the maximum engine count.
        /// </summary>
        /// <value>The maximum engine count.</value>
        public int MaxEngineCount
        {
            get => GetMaxEngineCountCore();
            set => SetMaxEngineCountCore(value);
        }

        /// <summary>
        /// Returns the home directory of the Insight Engine.
        /// </summary>
        /// <value>The Insight Engine home directory.</value>
        public string InsightEngineHome => GetHomeCore();

        [DoNotUseOutsideAssembly]
        internal InsightScriptResult ExecuteScript(InsightScript script)
        {
            return ExecuteScriptCore(script);
        }

        internal void CancelScript(InsightScript script)
        {
            CancelScriptCore(script);
        }

        public Process LaunchDebugger(string scriptFile)
        {
            return LaunchDebuggerCore(scriptFile);
        }

        public Uri GetHelpUrl(string topic)
        {
            return GetHelpUrlCore(topic);
        }

        protected abstract int GetMaxConcurrentEngineCountCore();
        protected abstract void SetMaxConcurrentEngineCountCore(int concurrentEngineCount);

        protected abstract int GetMaxEngineCountCore();
        protected abstract void SetMaxEngineCountCore(int concurrentEngineCount);

        protected abstract string GetHomeCore();

        protected abstract InsightScriptResult ExecuteScriptCore(InsightScript script);

        protected abstract void CancelScriptCore(InsightScript script);

        protected abstract Process LaunchDebuggerCore(string scriptFile);

        protected abstract Uri GetHelpUrlCore(string topic);

        /// <summary>
        /// The base does nothing here, and the implementation overrides it to kill its engines. It
        /// is also reached from the finalizer, with disposing set to false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    [DoNotUseOutsideAssembly]
    internal class InsightEngineManagerImpl : InsightEngineManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(InsightEngineManager));

        private readonly string insightEngineHome;

        /// <summary>
        /// The script that is currently executing, guarded by lockRef. While it is non-null, other
        /// ExecuteScriptCore callers must wait.
        /// </summary>
        private InsightScript insightEngineScript;
        /// <summary>
        /// The engine the current script was submitted to, which CancelScriptCore uses to forward a
        /// cancel. It stays null until submission and is cleared in the finally block.
        /// </summary>
        private InsightEngine engine;

        private string ExecutablePath => Path.Combine(this.insightEngineHome, "InsightEngine.exe");

        private readonly object lockRef = new object();

        /// <summary>
        /// Both limits start at 1. The setters keep concurrentEngineCount no larger than
        /// maxEngineCount.
        /// </summary>
        private int maxEngineCount = 1;
        private int concurrentEngineCount = 1;
        /// <summary>
        /// Holds one engine per script type, so scripts of the same type reuse one process. It is
        /// guarded by locking the dictionary itself.
        /// </summary>
        private readonly Dictionary<Type, InsightEngine> engines = new Dictionary<Type, InsightEngine>();

        /// <summary>
        /// Initializes a new instance of the <see cref="InsightEngineManagerImpl"/> class.
        /// </summary>
        /// <param name="moduleService"></param>
        internal InsightEngineManagerImpl(ModulesService moduleService)
        {
            // The home is the directory of the resolved InsightEngine resource path. A null
            // directory becomes empty, and ExecutablePath is then relative to the working
            // directory.
            this.insightEngineHome = Path.GetDirectoryName(moduleService.GetInvariantResourcePath("InsightEngine")) ??
                                     string.Empty;

            this.isOperational = File.Exists(ExecutablePath);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            KillAllEngines();
        }

        protected override string GetHomeCore()
        {
            return this.insightEngineHome;
        }

        protected override int GetMaxEngineCountCore()
        {
            return this.maxEngineCount;
        }

        protected override void SetMaxEngineCountCore(int maxEngineCount)
        {
            if (maxEngineCount < 1)
            {
                throw new ArgumentException("Value must be at least 1", nameof(maxEngineCount));
            }
            this.maxEngineCount = maxEngineCount;
            // Clamps the concurrent limit. For example, a concurrent count of 3 with a new maximum
            // of 2 becomes 2.
            this.concurrentEngineCount = Math.Min(this.concurrentEngineCount, this.maxEngineCount);
            lock (this.engines)
            {
                // When the new maximum is below the current pool size, every engine is killed
                // instead of picking victims. Later scripts then start fresh processes.
                if (this.engines.Count > maxEngineCount)
                {
                    // Kill all engines to make sure that we don't violate the new maxEngineCount.
                    KillAllEngines();
                }
            }
        }

        protected override int GetMaxConcurrentEngineCountCore()
        {
            return this.concurrentEngineCount;
        }

        protected override void SetMaxConcurrentEngineCountCore(int concurrentEngineCount)
        {
            // This is checked against the current MaxEngineCount, so raise the maximum before
            // raising the concurrent count.
            if (concurrentEngineCount < 1 || concurrentEngineCount > this.MaxEngineCount)
            {
                throw new ArgumentOutOfRangeException(nameof(concurrentEngineCount), concurrentEngineCount, $"Value must be between 1 and {this.MaxEngineCount}");
            }
            this.concurrentEngineCount = concurrentEngineCount;
        }

        protected override InsightScriptResult ExecuteScriptCore(InsightScript script)
        {
            lock (lockRef)
            {
                // Waits until the running script's finally block pulses. Monitor.Wait releases
                // lockRef while waiting, so CancelScriptCore can still mark waiting scripts.
                while (this.insightEngineScript != null)
                {
                    System.Threading.Monitor.Wait(lockRef);
                }

                // If the script submitted is already canceled we should not evaluate it.
                if (script.Canceled)
                {
                    // The flag is reset so the same script object can be submitted again later.
                    // The caller gets an empty result.
                    script.Canceled = false;
                    return new InsightScriptResult();
                }

                // Claiming the slot while still under lockRef makes this thread the only one past
                // the wait loop until the finally block clears it.
                this.insightEngineScript = script;
            }

            try
            {
                InsightEngine rInstance;
                lock (this.engines)
                {
                    // Engines are keyed by the script's runtime type. For example, two subclasses
                    // of InsightScript get separate processes.
                    if (!this.engines.TryGetValue(this.insightEngineScript.GetType(), out rInstance))
                    {
                        // At capacity, a randomly chosen engine of another type is disposed to
                        // make room. With MaxEngineCount 1, the single existing engine is always
                        // the one replaced.
                        if (this.engines.Count >= this.MaxEngineCount)
                        {
                            var names = new List<Type>(this.engines.Keys);
                            var killInstanceWithName = names[new Random().Next(names.Count)];
                            this.engines[killInstanceWithName].Dispose();
                            this.engines.Remove(killInstanceWithName);
                        }

                        // The constructor blocks until the process reports that it has started. On
                        // a startup error it throws InsightEngineTerminatedException, which the
                        // catch below turns into a result.
                        rInstance = new InsightEngine(ExecutablePath);
                        log.Debug("Creating a new Insight Engine.");
                        this.engines.Add(this.insightEngineScript.GetType(), rInstance);
                    }
                    else
                    {
                        var isRunning = rInstance.IsRunning;
                        var highMemoryUsage = rInstance.HasHighMemoryUsage();

                        // An engine that has stopped, or whose working set is above its memory
                        // limit, is disposed and replaced in the same dictionary slot.
                        if (!isRunning || highMemoryUsage)
                        {
                            var reason = highMemoryUsage ? "high memory usage" : "idle engine auto termination";
                            log.Debug($"Creating a new Insight Engine due to {reason}.");

                            rInstance.Dispose();
                            rInstance = new InsightEngine(ExecutablePath);
                            this.engines[this.insightEngineScript.GetType()] = rInstance;
                        }
                    }
                }

                // Takes lockRef again so that submission cannot interleave with CancelScriptCore.
                // If a cancel arrived during engine selection, the script is not submitted at all.
                lock (this.lockRef)
                {
                    // Don't submit the script here if it has gotten canceled, since
                    // if we do that, it will cancel next script submitted instead. Also,
                    // InsightEngine.Cancel won't be called in this case.
                    if (!this.insightEngineScript.Canceled)
                    {
                        this.engine = rInstance;
                        this.engine.SubmitScript(this.insightEngineScript.ScriptText);
                    }
                }

                // GetResult blocks outside the lock and reads output until the engine's end
                // markers. A cancel in the meantime writes a break command to the engine. The
                // result is empty when no script was submitted.
                return engine != null ? this.engine.GetResult() : new InsightScriptResult();
            }
            catch (InsightEngineTerminatedException e)
            {
                // Only an engine that has actually stopped is removed. If the failure came from
                // creating the engine, this.engine is still null and nothing is removed.
                if (this.engine != null && !this.engine.IsRunning)
                {
                    // Remove the no longer running instance.
                    lock (this.engines)
                    {
                        this.engine.Dispose();
                        this.engines.Remove(this.insightEngineScript.GetType());
                    }
                }

                log.Error(e.Message, e.InnerException);

                // The termination message goes in the third argument, the one that
                // InsightEngine.GetResult fills with traceback text.
                return new InsightScriptResult(string.Empty, string.Empty, e.Message, string.Empty);
            }
            finally
            {
                lock (this.lockRef)
                {
                    // Clearing the state and pulsing all waiters under lockRef lets the next
                    // queued script go ahead. Canceled is reset so that a cancel aimed at this run
                    // does not affect a later submission of the same object.
                    this.insightEngineScript = null;
                    this.engine = null;
                    script.Canceled = false;
                    System.Threading.Monitor.PulseAll(lockRef);
                }
            }
        }

        protected override Process LaunchDebuggerCore(string scriptFile)
        {
            if (!File.Exists(ExecutablePath))
            {
                throw new ArgumentException("Invalid Insight Engine directory");
            }

            // Starts the engine without redirected streams and passes the script path in quotes,
            // so paths with spaces stay one argument. The caller owns the returned process.
            ProcessStartInfo psi = new ProcessStartInfo(ExecutablePath)
                                       {
                                           UseShellExecute = false,
                                           Arguments = string.IsNullOrEmpty(scriptFile) ? string.Empty : $"\"{scriptFile}\""
                                       };

            return Process.Start(psi);
        }

        protected override void CancelScriptCore(InsightScript script)
        {
            lock (this.lockRef)
            {
                // A script that is already marked canceled is left alone, so repeated cancels send
                // at most one break.
                if (!script.Canceled)
                {
                    script.Canceled = true;

                    // A queued script is only flagged, and ExecuteScriptCore returns early for it.
                    // The running script also has a break sent to its engine, which stays null
                    // until submission.
                    if (ReferenceEquals(this.insightEngineScript, script))
                    {
                        this.engine?.Cancel();
                    }
                }
            }
        }

        protected override Uri GetHelpUrlCore(string topic)
        {
            // A blank topic or the literal "none" gives no URL.
            if (string.IsNullOrWhiteSpace(topic) || topic == "none")
            {
                return null;
            }

            return new Uri($"http://google.com/search?q={topic}");
        }

        /// <summary>
        /// SetMaxEngineCountCore calls this while it already holds the engines lock. C# monitors
        /// are reentrant, so the nested lock does not block.
        /// </summary>
        private void KillAllEngines()
        {
            lock (this.engines)
            {
                foreach (var engine in this.engines.Values)
                {
                    engine.Dispose();
                }
                this.engines.Clear();
            }
        }
    }
}
