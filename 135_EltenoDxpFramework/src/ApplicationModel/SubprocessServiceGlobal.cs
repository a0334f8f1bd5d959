using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Logger = log4net.ILog;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// Provides information about the sub process.
    /// </summary>
    internal class SubprocessServiceGlobal : IDisposableService
    {
        /// <summary>
        /// Tracks the disposal of this service.
        /// </summary>
        private DisposeTracker disposeTracker;

        /// <summary>
        /// Filename of assembly bindings file.
        /// </summary>
        private string assemblyBindingsFileName;

        /// <summary>
        /// If sub process files should be deleted during <see cref="Dispose"/>.
        /// </summary>
        private readonly bool performCleanup;

        /// <summary>
        /// The sub process file name.
        /// </summary>
        private string subProcessFileName;

        /// <summary>
        /// The sub process file name for 32 bit versions.
        /// </summary>
        private string subProcess32FileName;

        /// <summary>
        /// True if sub process is available.
        /// </summary>
        private bool available;

        /// <summary>
        /// Local cached binding list.
        /// </summary>
        private readonly IList<AssemblyBinding> bindings;

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="modulesService">the modules service</param>
        /// <param name="performCleanup">Clean up</param>
        public SubprocessServiceGlobal(ModulesService modulesService, bool performCleanup = true)
            : this(modulesService.GetAvailableAssemblyBindings(), performCleanup)
        {
            // Set after the chained constructor has run, so only this overload records the modules
            // service; instances built from probing paths keep it null.
            ModulesService = modulesService;
        }

        /// <summary>
        /// Initialization constructor.
        /// </summary>
        /// <param name="probingPaths">probingPaths</param>
        /// <param name="targetFramework">the target framework</param>
        /// <param name="pathToSubProcessAssemblies">the path to the sub process assemblies</param>
        public SubprocessServiceGlobal(IEnumerable<string> probingPaths, TargetFramework targetFramework, string pathToSubProcessAssemblies)
            : this((IList<AssemblyBinding>)ModulesService.GetAssemblyBindingsFromPaths(probingPaths))
        {
            // A null target framework keeps the defaults: TargetFramework.MyFramework and the
            // executing assembly's folder as the sub process path.
            if (targetFramework != null)
            {
                TargetFramework = targetFramework;
                this.pathToSubProcessAssemblies = pathToSubProcessAssemblies;
            }
        }

        /// <summary>
        /// Where to look for the sub process assemblies.
        /// </summary>
        private readonly string pathToSubProcessAssemblies = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// The lock object.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Gets the target framework for the process.
        /// </summary>
        public TargetFramework TargetFramework { get; } = TargetFramework.MyFramework;

        /// <summary>
        /// Gets or sets the SubprocessTestTimeout.
        /// </summary>
        public TimeSpan SubprocessTestTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Both public constructors end here, so the binding list, dispose tracker and cleanup flag
        /// are set before either constructor body runs.
        /// </summary>
        private SubprocessServiceGlobal(IList<AssemblyBinding> bindings, bool performCleanup = true)
        {
            this.bindings = bindings;
            disposeTracker = DisposeTrackerLog<SubprocessServiceGlobal>.CreateDisposeTracker();
            this.performCleanup = performCleanup;
        }

        /// <summary>
        /// Logger object.
        /// </summary>
        private static readonly Logger Logger = log4net.LogManager.GetLogger(typeof(Subprocess));

        /// <summary>
        /// Taken by ref so the caller's field is cleared, which makes a second call a no-op.
        /// </summary>
        private static void TryDeleteFile(ref string filename)
        {
            if (filename != null)
            {
                InternalIOUtilities.TryDeleteFile(filename);
                filename = null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the service is available.
        /// </summary>
        /// <remarks>This method does setup since it then knows if it is available or not.</remarks>
        public bool Available => Setup();

        /// <summary>
        /// Gets the subprocess file name.
        /// </summary>
        /// <remarks>This method does setup since it then knows if it is available or not.</remarks>
        public string SubprocessFileName
        {
            get
            {
                // Setup writes the bindings file and fills in the file names, so reading the field
                // directly before any Setup call would return null.
                Setup();
                return subProcessFileName;
            }
        }

        /// <summary>
        /// Gets the subprocess file name for the 32 bit version.
        /// </summary>
        /// <remarks>This method does setup since it then knows if it is available or not.</remarks>
        public string Subprocess32FileName
        {
            get
            {
                Setup();
                return subProcess32FileName;
            }
        }

        /// <summary>
        /// Gets the path to the assembly bindings file.
        /// </summary>
        public string AssemblyBindingsFileName
        {
            get
            {
                Setup();
                return assemblyBindingsFileName;
            }
        }

        public ModulesService ModulesService { get; private set; }

        /// <summary>
        /// Checks if subprocess can be run. Requires the sub process to return zero.
        /// </summary>
        /// <returns></returns>
        public bool TestSubprocess()
        {
            // Stays false when the process cannot start or outlives SubprocessTestTimeout, so a
            // hung test process counts as unavailable.
            bool resultFlag = false;
            int exitCode = 0;

            string spFileName = SubprocessFileName;
            if (spFileName != null)
            {
                string parameters = BuildTestArgumentList();

                using (var process = new Process())
                {
                    process.StartInfo.Arguments = parameters;
                    process.StartInfo.UseShellExecute = false;
                    // Outside .NET Framework the sub process is a dll run through "dotnet", and
                    // BuildTestArgumentList puts its path first in the argument list.
                    process.StartInfo.FileName = RunNetframework() ? spFileName : "dotnet";
                    process.StartInfo.CreateNoWindow = true;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Test subprocess {0}.", spFileName);
                    }

                    try
                    {
                        if (process.Start())
                        {
                            // The timeout is cast to int milliseconds; 30 seconds gives 30000. A
                            // process that is still running when the wait ends is not killed here.
                            if (process.WaitForExit((int)SubprocessTestTimeout.TotalMilliseconds))
                            {
                                resultFlag = (process.ExitCode == 0);
                                exitCode = process.ExitCode;
                            }
                        }
                    }
                    catch (System.ComponentModel.Win32Exception e)
                    {
                        // Start throws Win32Exception when the executable cannot be launched; that
                        // is logged and reported as unavailable rather than rethrown.
                        Logger.Warn("Subprocess is not available.", e);
                        return false;
                    }
                }
            }
            else
            {
                Logger.Info("Cannot test sub processes since file does not exist.");
            }

            if (resultFlag)
            {
                Logger.Debug("Subprocess is available.");
            }
            else
            {
                // Exit code stays 0 on a timeout or a failed start, so "0x0" here does not mean
                // the process succeeded.
                Logger.WarnFormat("Subprocess is not available. Exit code 0x{0:X}.", exitCode);
            }

            return resultFlag;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Need to return the process.")]
        public bool TestImpersonationProcess()
        {
            bool res = false;
            // Impersonated sub processes are not tested on Linux and always report unavailable
            // there.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return false;
            }

            string spFileName = SubprocessFileName;
            if (spFileName != null)
            {
                string parameters = BuildTestArgumentList();

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat("Test impersonation subprocess {0}.", spFileName);
                }

                string errorText;
                // StartImpersonationSubprocess returns null on failure and reports the reason
                // through errorText.
                using (var process = Subprocess.StartImpersonationSubprocess(spFileName, parameters, out errorText, TargetFramework))
                {
                    if (process == null)
                    {
                        Logger.Warn("Sub process test failed to create sub process, reason: " + errorText);
                        return false;
                    }

                    Logger.DebugFormat("Test impersonation subprocess result for '{0}': {1}", spFileName, errorText);

                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();

                    // Polls every 30 ms instead of blocking on a wait call, and stops at
                    // SubprocessTestTimeout even if the process has not exited.
                    while (stopwatch.Elapsed < this.SubprocessTestTimeout && !process.HasExited)
                    {
                        Thread.Sleep(30);
                    }

                    if (process.HasExited)
                    {
                        res = process.ExitCode == 0;
                        Logger.InfoFormat("Exit code 0x{0:X}.", process.ExitCode);
                    }
                }

                // Logged after the process is disposed, and also on success when the start call
                // left any text in errorText.
                if (errorText.Length != 0)
                {
                    Logger.InfoFormat("Impersonation process failed: {0}", errorText);
                }
            }
            else
            {
                Logger.Info("Cannot test impersonation sub processes since file does not exist.");
            }

            Logger.InfoFormat("Impersonation subprocess is {0}.", res ? "available" : "not available");

            return res;
        }

        public bool RunNetframework()
        {
            // TargetFramework.Any picks .NET Framework only on Windows; on other platforms it
            // falls back to the dotnet host.
            return TargetFramework == TargetFramework.NetFramework || (TargetFramework == TargetFramework.Any && RuntimeInformation.IsOSPlatform(OSPlatform.Windows));
        }

        /// <summary>
        /// Class for testing the sub process.
        /// </summary>
        [UsedImplicitly]
        private class TestProcess
        {
            /// <summary>
            /// Loaded by the sub process through the type name in the test arguments; it only has
            /// to be constructible with the argument array.
            /// </summary>
            public TestProcess(string[] args)
            {
            }
        }

        private string BuildTestArgumentList()
        {
            return BuildArgumentList(this.subProcessFileName, typeof(TestProcess), null, null);
        }

        /// <summary>
        /// Builds the command line of a sub process that runs <paramref name="type"/> (constructed
        /// with the argument array), followed by <paramref name="arguments"/>.
        /// </summary>
        /// <param name="fileName">The sub process file (passed first when run through dotnet).</param>
        /// <param name="type">The type the sub process creates.</param>
        /// <param name="subprocessAssemblies">Where the sub process looks for assemblies, and whether that path is canonical; null for the default.</param>
        /// <param name="arguments">The arguments handed to <paramref name="type"/>; may be null.</param>
        private string BuildArgumentList(string fileName, Type type, Tuple<string, bool> subprocessAssemblies, IEnumerable<string> arguments)
        {
            string executingAssemblyName = type.Assembly.FullName;
            string testProcessTypeName = type.FullName;
            string sessionGuid = Guid.NewGuid().ToString();
            // Left empty under .NET Framework, so the joined list then starts with a space before
            // the assembly name.
            var assemblyPath = string.Empty;
            string subprocessAssembliesPath = pathToSubProcessAssemblies;
            bool isCanonical = false;

            // A modules folder, when one is found, overrides pathToSubProcessAssemblies and marks
            // the path as canonical.
            string applicationModulePath = InternalIOUtilities.GetPathToModulesFolder();
            if (subprocessAssemblies != null)
            {
                subprocessAssembliesPath = subprocessAssemblies.Item1;
                isCanonical = subprocessAssemblies.Item2;
            }
            else if (applicationModulePath != null)
            {
                subprocessAssembliesPath = applicationModulePath;
                isCanonical = true;
            }

            if (RunNetframework() == false)
            {
               // Callers reach this only after Setup has filled in the sub process file names.
               assemblyPath = $"\"{fileName}\"";
            }

            // The order of the tokens is what the sub process reads, so do not reorder them. Paths
            // and the assembly name are quoted because they may contain spaces, the culture name
            // because it is empty for the invariant culture. The session GUID is passed twice.
            assemblyPath = string.Join(" ", assemblyPath, $"\"{executingAssemblyName}\"");
            assemblyPath = string.Join(" ", assemblyPath, testProcessTypeName);
            assemblyPath = string.Join(" ", assemblyPath, $"\"{CultureInfo.CurrentUICulture.Name}\"");
            assemblyPath = string.Join(" ", assemblyPath, $"\"{Path.GetDirectoryName(this.assemblyBindingsFileName)}\"");
            assemblyPath = string.Join(" ", assemblyPath, 1);
            assemblyPath = string.Join(" ", assemblyPath, $"\"{subprocessAssembliesPath}\"");
            assemblyPath = string.Join(" ", assemblyPath, isCanonical);
            assemblyPath = string.Join(" ", assemblyPath, sessionGuid);
            assemblyPath = string.Join(" ", assemblyPath, sessionGuid);

            if (arguments != null)
            {
                foreach (string argument in arguments)
                {
                    // An empty argument or one with white space is quoted so it stays one argument.
                    bool quote = argument.Length == 0 || argument.Any(char.IsWhiteSpace);
                    assemblyPath = string.Join(" ", assemblyPath, quote ? $"\"{argument}\"" : argument);
                }
            }

            return assemblyPath;
        }

        /// <summary>
        /// Starts a sub process (<see cref="SubprocessFileName"/>, or <see cref="Subprocess32FileName"/>
        /// when <paramref name="as32Bit"/>) that runs <paramref name="type"/> with <paramref name="arguments"/>.
        /// </summary>
        /// <returns>The started sub process, which the caller disposes; null when it could not be started, with the reason in <paramref name="errorText"/>.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Need to return the process.")]
        internal Subprocess StartSubprocess(Type type, Tuple<string, bool> subprocessAssemblies, IEnumerable<string> arguments, bool as32Bit, bool redirectOutput, out string errorText)
        {
            Robustness.ValidateArgumentNotNull("type", type);
            errorText = string.Empty;
            if (!Available)
            {
                errorText = "The sub process service is not available.";
                return null;
            }

            string spFileName = as32Bit ? subProcess32FileName : subProcessFileName;
            if (spFileName == null || !File.Exists(spFileName))
            {
                errorText = "The sub process file '" + spFileName + "' does not exist.";
                return null;
            }

            var process = new Process();
            process.StartInfo.Arguments = BuildArgumentList(spFileName, type, subprocessAssemblies, arguments);
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.FileName = RunNetframework() ? spFileName : "dotnet";
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = redirectOutput;
            process.StartInfo.RedirectStandardError = redirectOutput;

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Start subprocess {0} for {1}.", spFileName, type.FullName);
            }

            try
            {
                if (!process.Start())
                {
                    errorText = "The sub process '" + spFileName + "' was not started.";
                    process.Dispose();
                    return null;
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                errorText = e.Message;
                process.Dispose();
                return null;
            }

            return new Subprocess(process, redirectOutput);
        }

        /// <summary>
        /// Does setup for the service if not done already.
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Do not dispose since we reuse class variable.")]
        private bool Setup()
        {
            lock (lockObject)
            {
                // Setup is redone when the bindings file has been deleted, even after an earlier
                // success, so the file is rewritten on demand.
                if (available && File.Exists(assemblyBindingsFileName))
                {
                    TraceLogger.Trace(Logger, "No need to setup sub process.");
                    return true;
                }

                // Reads the path as a Uri so a file URI becomes a local path; a plain absolute
                // path comes through unchanged.
                string dirPath = new Uri(this.pathToSubProcessAssemblies).LocalPath;

                // Create a temp file name to be able to avoid name clashes
                var tempFilename = ProductConstants.GetTempFileName(InternalIOUtilities.InitSubTempDirectoryWithCleanup(TempFolderTypes.Subprocess.ToString()), "tsp");

                // The temp file is only needed to reserve a unique directory path, so it is
                // deleted straight away.
                InternalIOUtilities.TryDeleteFile(tempFilename);

                string tempPath = Path.GetDirectoryName(tempFilename);

                AssignProcessArgumentsBasedOnNetVersion(dirPath, tempPath);

                // This path always reports available; it does not check that the sub process file
                // exists.
                available = true;
                return available;
            }
        }
        private void AssignProcessArgumentsBasedOnNetVersion(string dirPath, string tempPath)
        {
            string extension = ".exe";
            var isLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);

            if (RunNetframework() == false)
            {
                extension = ".dll";
            }

            // Store assembly binding data to a file. This will be sent to
            // the sub process since otherwise the data needs to be serialized
            // as a parameter to the sub process. The whole list of assembly
            // bindings is large and would take up too much of the command line
            // parameter buffer.
            this.assemblyBindingsFileName = Path.Combine(tempPath, "AssemblyBindings.txt");

            // Save bindings to path and create the reference to the
            // Sub-process binary in a platform appropriate manner.
            AssemblyBinding.SaveAssemblyBindingsToFile(this.assemblyBindingsFileName, bindings);
            this.subProcessFileName = Path.Combine(dirPath, "Elteno.Dxp.SubProcess" + extension);

            if (!isLinux)
            {
                // On Linux the 32-bit file name is never set and stays null.
                this.subProcess32FileName = Path.Combine(dirPath, "Elteno.Dxp.SubProcess32" + extension);
            }
        }
        #region IDisposableService Members

        /// <summary>
        /// Disposes of resources used by the service.
        /// </summary>
        public void Dispose()
        {
            // With cleanup turned off the bindings file stays on disk after Dispose.
            if (performCleanup)
            {
                TryDeleteFile(ref assemblyBindingsFileName);
            }

            DisposeTracker.DisposeAndClear(ref disposeTracker);
        }

        #endregion
    }
}
