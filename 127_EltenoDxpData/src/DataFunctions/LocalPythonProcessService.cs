/*
 * Keeps a pool of pre-started Python processes keyed by a normalized list of packages. A
 * background thread tops up the pool for recently requested keys, and GetPythonProcess hands the
 * processes out; both coordinate through one lock with Monitor.Wait and PulseAll. Settings are
 * read during a request whenever no service provider is stored, which DataFunctionSettingsUpdated
 * forces; that method also starts the thread. Each spare runs a generated script that imports its
 * packages and then waits on stdin for a directory and a module name. When spares are disabled,
 * the service is stopped or not running, or a start fails, a process is started synchronously
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.DataFunctions.Executors;
using static Elteno.Dxp.Data.DataFunctions.Executors.LocalPythonFunctionClient;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.SPlus;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// This service provides fast-starting python processes for data functions.
    /// </summary>
    internal class LocalPythonProcessService : IDisposableService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(LocalPythonProcessService));
        private const string PythonPathEnvironmentVariableName = "PYTHONPATH";
        /// <summary>
        /// These counts are copied from DataFunctionSettings during a request made with no service
        /// provider stored, and they stay zero until then. maxKeyTimeBeforeCleaning is in seconds.
        /// </summary>
        private int maxKeyTimeBeforeCleaning = 0;
        private int noOfDefaultHotSpares = 0;
        private int noOfPackageSpecificHotSpares = 0;
        /// <summary>
        /// A non-null value means the settings fields are current. Clearing it makes the next
        /// GetPythonProcess reread them, and it makes the service loop idle.
        /// </summary>
        private IServiceProvider serviceProvider;

        private Thread backgroundThread;
        /// <summary>
        /// Only Dispose sets this. Once it is true, the service loop returns and every later
        /// request starts its own process synchronously.
        /// </summary>
        private bool exitBackgroundThread;

        private FunctionExecutorRegistry functionExecutorRegistry;
        private PythonScriptExecutor pythonScriptExecutor;

        private string pythonExecutable;

        /// <summary>
        /// Holds spares not yet handed out, each paired with its package key. Like the two
        /// dictionaries below, it is guarded by lockObject.
        /// </summary>
        private readonly List<Pair<string, Process>> processes = new List<Pair<string, Process>>();
        /// <summary>
        /// Holds the last request time per key. Keys not requested within maxKeyTimeBeforeCleaning
        /// seconds are dropped along with their spares.
        /// </summary>
        private readonly Dictionary<string, DateTime> keysWeAreInterestedIn = new Dictionary<string, DateTime>();
        /// <summary>
        /// Holds the number of spares per key currently in processes. The service loop starts
        /// spares until this reaches the target.
        /// </summary>
        private readonly Dictionary<string, int> keysWeAreInterestedInCounts = new Dictionary<string, int>();
        private readonly object lockObject = new object();

        /// <summary>
        /// A process that also owns extra objects, such as its temporary script file, and disposes
        /// them after the process itself.
        /// </summary>
        internal class ProcessWithDisposables : Process
        {
            private readonly DisposableCollection disposables = new DisposableCollection();

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                disposables.Dispose();
            }

            internal void AddDisposable(IDisposable obj)
            {
                disposables.Add(obj);
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public LocalPythonProcessService()
        {
            log.Debug("Starting LocalPythonProcessService");
        }

        /// <summary>
        /// Called by the FunctionExecutorRegistry when the settings are updated.
        /// </summary>
        public void DataFunctionSettingsUpdated(bool killExistingProcesses)
        {
            log.Debug("DataFunctionSettings updated");
            if (killExistingProcesses)
            {
                KillAllProcessesAndClearKeys();
            }

            lock (lockObject)
            {
                serviceProvider = null;
                // The background thread is created only here. Until this method has run once,
                // GetPythonProcess falls back to synchronous starts.
                if (backgroundThread == null)
                {
                    backgroundThread = new Thread(new ThreadStart(ServiceLoop));
                    backgroundThread.Name = "LocalPythonProcessService";
                    backgroundThread.Start();
                }
                else
                {
                    // Wakes the loop and any waiting caller, so they notice the cleared provider
                    // now rather than after the 15 second timeout.
                    Monitor.PulseAll(lockObject);
                }
            }
        }

        /// <summary>
        /// Holds lockObject except while inside Monitor.Wait, which releases it. Each pass cleans
        /// old keys, tops up spares for every wanted key, pulses waiting callers and then sleeps up
        /// to 15 seconds or until pulsed.
        /// </summary>
        void ServiceLoop()
        {
            lock (lockObject)
            {
                while (true)
                {
                    if (exitBackgroundThread)
                    {
                        return;
                    }

                    // With no provider stored, no spares are started. Waiting callers are woken
                    // and then fall back to a synchronous start.
                    if (serviceProvider == null)
                    {
                        // loaded again or exiting; pulse to notify blocking thread and then sleep.
                        Monitor.PulseAll(lockObject);
                        Monitor.Wait(lockObject, 15 * 1000);
                        continue;
                    }

                    CleanOutOldProcessesAndKeys();

                    foreach (KeyValuePair<string, DateTime> kv in keysWeAreInterestedIn)
                    {
                        string key = kv.Key;
                        int count;
                        if (!keysWeAreInterestedInCounts.TryGetValue(key, out count))
                        {
                            count = 0;
                        }
                        // With a target of 2 and one spare already waiting, one more process is
                        // started. A difference of zero or less starts nothing.
                        int keysToStart = GetTargetNrOfHotSpares(key) - count;
                        if (keysToStart > 0)
                        {
                            for (int i = 0; i < keysToStart; i++)
                            {
                                Process p;
                                try
                                {
                                    p = StartHotSpareProcess(key, pythonExecutable, pythonScriptExecutor);
                                }
                                catch (Exception ex)
                                {
                                    log.Error("Failed to start hot spare Python process (package string: \"" + key + "\")", ex);
                                    // Idles until the next request rereads the settings, so a
                                    // waiting caller starts its own process instead of waiting.
                                    serviceProvider = null;
                                    break;
                                }
                                processes.Add(new Pair<string, Process>(key, p));
                                count++;
                                keysWeAreInterestedInCounts[key] = count;
                            }
                        }
                    }

                    // This pulse wakes a GetPythonProcess caller blocked in its untimed Wait once
                    // a spare for its key has been started.
                    Monitor.PulseAll(lockObject);
                    Monitor.Wait(lockObject, 15 * 1000);
                }
            }
        }

        /// <summary>
        /// Kills all spares and makes the loop exit on its next wake. The thread is not joined.
        /// </summary>
        public void Dispose()
        {
            lock (lockObject)
            {
                KillAllProcessesAndClearKeys();
                exitBackgroundThread = true;
                Monitor.PulseAll(lockObject);
            }
        }

        /// <summary>
        /// The caller must hold lockObject. If any spare for a key has exited, every spare for that
        /// key is killed and the key is dropped. The same happens to a key not requested recently:
        /// with a 15 second limit, a key last requested 20 seconds ago loses all its spares.
        /// </summary>
        void CleanOutOldProcessesAndKeys()
        {
            HashSet<string> oldKeys = new HashSet<string>();

            for (int i = processes.Count - 1; i >= 0; i--)
            {
                string key = processes[i].First;
                if (processes[i].Second.HasExited)
                {
                    oldKeys.Add(key);
                }
            }
            foreach (KeyValuePair<string, DateTime> kv in keysWeAreInterestedIn)
            {
                if ((DateTime.Now - kv.Value).TotalSeconds > maxKeyTimeBeforeCleaning)
                {
                    oldKeys.Add(kv.Key);
                }
            }

            for (int i = processes.Count - 1; i >= 0; i--)
            {
                string key = processes[i].First;
                Process p = processes[i].Second;
                if (oldKeys.Contains(key))
                {
                    KillProcess(p);
                    processes.RemoveAt(i);
                    // The count entry stays in the dictionary after its key is removed, so a later
                    // request for that key continues from the lowered count.
                    keysWeAreInterestedInCounts[key]--;
                }
            }
            foreach (string key in oldKeys)
            {
                keysWeAreInterestedIn.Remove(key);
            }
        }

        private static void KillProcess(Process p)
        {
            try
            {
                // Gives the process one millisecond to have exited on its own before killing it.
                // The process is disposed either way, even if Kill throws.
                if (!p.WaitForExit(1))
                {
                    p.Kill();
                }
            }
            finally
            {
                p.Dispose();
            }
        }

        void KillAllProcessesAndClearKeys()
        {
            int killedProcesses = 0;
            // Monitor locks are reentrant. This works both for callers already holding lockObject
            // and for DataFunctionSettingsUpdated, which does not hold it.
            lock (lockObject)
            {
                foreach (Pair<string, Process> p in processes)
                {
                    killedProcesses++;
                    KillProcess(p.Second);
                }

                processes.Clear();
                keysWeAreInterestedIn.Clear();
                keysWeAreInterestedInCounts.Clear();
            }
            log.Debug(killedProcesses + " python.exe hot spare processes killed");
        }

        /// <summary>
        /// Letters and underscore are allowed anywhere, digits anywhere but first, and a dot only
        /// in the middle. So numpy.linalg passes, while 1abc, .x and x. fail.
        /// </summary>
        private static bool IsValidPythonIdentifierChar(char c, bool first, bool last)
        {
            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_')
            {
                return true;
            }
            if (c >= '0' && c <= '9')
            {
                return !first;
            }
            if (c == '.' && (!first) && (!last))
            {
                return true;
            }
            return false;
        }

        /// <returns>Null is returned if there there are invalid characters in the string.</returns>
        private static SortedSet<string> GetPackagesFromString(string packages)
        {
            SortedSet<string> ret = new SortedSet<string>();

            // Null or blank input gives an empty set, which joins to the empty key used for
            // default spares.
            if (string.IsNullOrWhiteSpace(packages))
            {
                return ret;
            }

            // For example, " pandas;numpy " gives the sorted set numpy, pandas, so the order of
            // packages in the input does not change the key. Empty parts such as the middle of
            // "a;;b" are skipped.
            string[] parts = packages.Split(';');

            foreach (string part in parts)
            {
                string ss = part.Trim();

                // The character check alone would accept "a..b", because it allows a dot between
                // other characters.
                if (ss.Contains("..", StringComparison.Ordinal)) // to stop ".\..\foo" style constructions 
                {
                    return null;
                }
                // One bad character, such as a space or a path separator inside a name, rejects
                // the whole string rather than just that part.
                for (int i = 0; i < ss.Length; i++)
                {
                    if (!IsValidPythonIdentifierChar(ss[i], i == 0, i == ss.Length - 1))
                    {
                        return null;
                    }
                }
                if (!string.IsNullOrWhiteSpace(ss))
                {
                    ret.Add(ss);
                }
            }

            return ret;
        }

        /// <summary>
        /// An empty key means no extra packages and uses the default count; any other key uses the
        /// package-specific count.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal int GetTargetNrOfHotSpares(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                return noOfPackageSpecificHotSpares;
            }
            return noOfDefaultHotSpares;
        }

        /// <summary>
        /// Gets a Python process that has been pre-started and imported standard data function modules (elteno, numpy and pandas).
        /// </summary>
        /// <param name="hotSpare">True if it was a hot spare.</param>
        internal Process GetPythonProcess(IServiceProvider serviceProvider, PythonScriptExecutor pythonScriptExecutor, string pythonExecutable, string firstScriptFileName, string packagesString, out bool hotSpare)
        {
            // Starts a new process that runs the caller's script directly. Every fallback path in
            // this method uses it.
            Process CreateNonHotSpareProcess()
            {
                Process p = new Process();
                FillInProcessStartInfo(p, pythonScriptExecutor, pythonExecutable, firstScriptFileName);
                p.Start();
                return p;
            }

            // Validation comes before the settings check, so an invalid packages string throws
            // even when hot spares are disabled.
            SortedSet<string> packages = GetPackagesFromString(packagesString);
            if (packages == null) // to stop ".\..\foo" and similar constructions 
            {
                InvalidOperationException ex = ExceptionHelper.InvalidOperation("Invalid characters in packages string.");
                ex.SetUserMessage(Resources.DataFunctions_InvalidCharactersInPackagesString);
                throw ex;
            }
            // Joining the sorted set gives a canonical key such as "numpy;pandas".
            // StartHotSpareProcess parses this key back into imports.
            string key = string.Join(";", packages);

            DataFunctionSettings settings = serviceProvider.GetService<DataFunctionSettings>();
            // When the setting or the feature toggle turns spares off, no lock is taken and no key
            // is recorded, so this request starts no spares.
            if (!settings.PythonHotSparesEnable || !FeatureToggles.PythonHotSpares)
            {
                log.Debug("Starting Python process synchronously (not hot-spare)");
                hotSpare = false;
                return CreateNonHotSpareProcess();
            }
            Process p = null;
            int whileLoopCount = 0;

            lock (lockObject)
            {
                // Settings are reread only when no provider is stored: on the first request, or
                // after a settings update or a failed spare start has cleared it.
                if (this.serviceProvider == null)
                {
                    this.serviceProvider = serviceProvider;
                    functionExecutorRegistry = this.serviceProvider.GetService<FunctionExecutorRegistry>();
                    this.pythonScriptExecutor = (PythonScriptExecutor)functionExecutorRegistry[DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor];
                    bool changed = false;

                    string pe = this.pythonScriptExecutor.GetLocalPythonInterpreterFilename(this.serviceProvider);
                    // Values are clamped: a timeout below 15 becomes 15 seconds, and a spare count
                    // of 0 becomes 1.
                    int timeOut = Math.Max(15, settings.PythonHotSpareTimeOutInSeconds);
                    int noOfDefaultHotSpares = Math.Max(1, settings.PythonNoOfDefaultHotSpares);
                    int noOfPackageSpecificHotSpares = Math.Max(1, settings.PythonNoOfPackageSpecificHotSpares);

                    changed = changed || pe != this.pythonExecutable;
                    this.pythonExecutable = pe;
                    changed = changed || timeOut != maxKeyTimeBeforeCleaning;
                    maxKeyTimeBeforeCleaning = timeOut;
                    changed = changed || noOfDefaultHotSpares != this.noOfDefaultHotSpares;
                    this.noOfDefaultHotSpares = noOfDefaultHotSpares;
                    changed = changed || noOfPackageSpecificHotSpares != this.noOfPackageSpecificHotSpares;
                    this.noOfPackageSpecificHotSpares = noOfPackageSpecificHotSpares;
                    // Spares started under the old interpreter or limits are all discarded when
                    // any of these values differs.
                    if (changed)
                    {
                        KillAllProcessesAndClearKeys();
                    }
                }

                CleanOutOldProcessesAndKeys();

                while (true)
                {
                    // Refreshed on each pass so the key counts as recently requested while the
                    // caller waits. It also lets the service loop start spares for a key it has
                    // not seen before.
                    keysWeAreInterestedIn[key] = DateTime.Now;

                    if (exitBackgroundThread)
                    {
                        log.Debug("Process service has exited; starting Python process synchronously (not hot-spare)");
                        hotSpare = false;
                        return CreateNonHotSpareProcess();
                    }

                    // A null provider means a failed spare start or a settings update has cleared
                    // it. A missing or dead thread means no spare would be started for this key,
                    // so the request starts its own process instead of waiting.
                    if (this.serviceProvider == null || backgroundThread == null || !backgroundThread.IsAlive)
                    {
                        log.Debug("Hot spare service is not running; starting Python process synchronously (not hot-spare)");
                        hotSpare = false;
                        return CreateNonHotSpareProcess();
                    }

                    int n;
                    // A positive count means a spare for this key is in processes and can be
                    // taken.
                    if (keysWeAreInterestedInCounts.TryGetValue(key, out n) && n >= 1)
                    {
                        break;
                    }

                    whileLoopCount++;
                    Monitor.PulseAll(lockObject);
                    // This untimed wait releases the lock. The pulse above wakes the service loop,
                    // and that loop's pulse at the end of its pass wakes this caller to check
                    // again.
                    Monitor.Wait(lockObject);
                }

                // Takes the first spare with a matching key and lowers its count, so the next loop
                // pass starts a replacement.
                for (int i = 0; i < processes.Count; i++)
                {
                    if (processes[i].First == key)
                    {
                        p = processes[i].Second;
                        processes.RemoveAt(i);
                        keysWeAreInterestedInCounts[key]--;
                        break;
                    }
                }
                Monitor.PulseAll(lockObject);
            }
            // Reached only if the count showed a spare but none with this key was in the list; the
            // request still gets a process.
            if (p == null)
            {
                log.Error("Internal error, hot spare Python process should have been available (package string: \"" + key + "\"");
                hotSpare = false;
                return CreateNonHotSpareProcess();
            }
            if (whileLoopCount == 0)
            {
                log.Debug("Using hot spare Python process, which was immediately available (package string: \"" + key + "\"");
            }
            else
            {
                log.Debug("No hot spare Python process was immediately available; needed " + whileLoopCount + " attempts to start it (package string: \"" + key + "\"");
            }


            hotSpare = true;
            return p;
        }

        /// <summary>
        /// Writes a Python script that imports elteno and each listed package, then reads two stdin
        /// lines, a directory and a module name. It changes to that directory and imports the
        /// module. Whoever takes the spare must write those two lines to run its own script.
        /// </summary>
        static Process StartHotSpareProcess(string key, string pythonExecutable, PythonScriptExecutor pythonScriptExecutor)
        {
            SortedSet<string> packages = GetPackagesFromString(key);
            if (packages == null) // to stop ".\..\foo" and similar constructions 
            {
                throw new InvalidOperationException("Invalid characters in packages string.");
            }
            // The temporary file is attached to the process. Disposing the process, on failure
            // here or after use, also disposes the file.
            ProcessWithDisposables ret = new ProcessWithDisposables();
            try
            {
                TempFile pythonTempFile = new TempFile("pythondf_hotspare_", "py");
                string fileName = pythonTempFile.Filename;
                ret.AddDisposable(pythonTempFile);

                StringBuilder scriptBuilder = new StringBuilder();
                scriptBuilder.AppendLine("# Auto-generated by Elteno");
                scriptBuilder.AppendLine("if __name__ == '__main__':");
                scriptBuilder.AppendLine("  import os");
                scriptBuilder.AppendLine("  import sys");
                scriptBuilder.AppendLine("  import importlib");
                scriptBuilder.AppendLine("  import elteno");

                foreach (string s in packages)
                {
                    scriptBuilder.AppendLine("  import " + s);
                }      

                // The script waits for this name before defining the next one 
                scriptBuilder.AppendLine("  dirname = sys.stdin.readline().rstrip()");
                // after which it waits for the module name
                scriptBuilder.AppendLine("  modulename = sys.stdin.readline().rstrip()");
                scriptBuilder.AppendLine("  os.chdir(dirname)");
                // Don't cache the main module, we don't need to later since we are only as a one-off
                scriptBuilder.AppendLine("  sys.dont_write_bytecode = True");
                scriptBuilder.AppendLine("  importlib.import_module(modulename)");

                // The script is written before FillInProcessStartInfo, which uses this file's
                // directory as the working directory.
                File.AppendAllText(pythonTempFile.Filename, scriptBuilder.ToString());

                FillInProcessStartInfo(ret, pythonScriptExecutor, pythonExecutable, fileName);
                ret.Start();
            }
            catch (Exception)
            {
                ret.Dispose();
                throw;
            }

            return ret;
        }

        private static void FillInProcessStartInfo(Process process, PythonScriptExecutor pythonScriptExecutor, string pythonExecutable, string scriptFilePath)
        {
            string workingDirectory = Path.GetDirectoryName(scriptFilePath);
            if (workingDirectory == null)
            {
                throw new InvalidOperationException("scriptFilePath must include the full working directory.");
            }

            process.StartInfo.FileName = pythonExecutable;
            // Only the quoted file name is passed, because the process starts in the script's own
            // directory.
            process.StartInfo.Arguments = "\"" + Path.GetFileName(scriptFilePath) + "\"";
            process.StartInfo.UseShellExecute = false;
            // All three standard streams are redirected, which UseShellExecute set to false
            // allows. A spare receives its directory and module name through the redirected input.
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WorkingDirectory = workingDirectory;
            process.StartInfo.EnvironmentVariables[PythonPathEnvironmentVariableName] = GeneratePythonPathVariableWithWheelPackageNames(process, pythonScriptExecutor);
        }

        /// <summary>
        /// Prepends each wheel directory in turn, so the last one listed ends up first. With wheels
        /// A and B and an existing PYTHONPATH P, the result is B;A;P. With no existing value, it is
        /// B;A; with a trailing separator.
        /// </summary>
        private static string GeneratePythonPathVariableWithWheelPackageNames(Process process, PythonScriptExecutor pythonScriptExecutor)
        {
            var pythonpath = string.Empty;
            if (process.StartInfo.EnvironmentVariables.ContainsKey(PythonPathEnvironmentVariableName))
            {
                pythonpath = process.StartInfo.EnvironmentVariables[PythonPathEnvironmentVariableName];
            }

            foreach (string wheelDir in pythonScriptExecutor.PythonWheelPackages)
            {
                pythonpath = $"{wheelDir};{pythonpath}";
            }

            return pythonpath;
        }
    }
}
