/*
 * Runs an installer from the command line. Switches are parsed into static fields, then the
 * installation runs either inside InstallationProgressForm or, with /hideprogress, synchronously
 * through DummyProgressHandler. PerformInstallation checks that .NET Framework 4.8 is present,
 * creates the hidden target folder and waits for an optional process to exit. Unless
 * /skiplockdetection is given, it loops until no running process has an .exe or .dll from the
 * target folder loaded. It then hands off to CabInstaller, installs .msi packages that pass
 * WinTrust.VerifyTrust and writes the server list file. Afterwards it can restart an executable
 * named in a restart file, remove the source folder and return an exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Elteno.Dxp.Internal.Utilities.CommandLine;
using Elteno.Dxp.Internal.Utilities;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.SetupLauncher.Properties;
using System.Globalization;
using System.Text;
using Microsoft.Win32;
using System.Xml.XPath;
using System.Collections;
using Elteno.Dxp.Framework.ModuleHandling;
using System.Threading;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;
using Switch = Elteno.Dxp.Internal.Utilities.CommandLine.Switch;

namespace Elteno.Dxp.SetupLauncher
{
    /// <summary>
    /// Every switch, argument and setting lives in a static field, so CreateCommandLineParser must
    /// run before Run reads any of them, and PerformInstallation relies on Run having filled the
    /// rest.
    /// </summary>
    internal static class Program
    {
        #region private members

        /// <summary>
        /// Defaults to the current working directory; Run replaces it only when /source parses to a
        /// non-null DirectoryInfo.
        /// </summary>
        private static DirectoryInfo sourceFolder = new DirectoryInfo(".");
        /// <summary>
        /// Set from /target; Run throws when it is null, so every later step may use it without a
        /// check.
        /// </summary>
        private static DirectoryInfo targetFolder;
        /// <summary>
        /// File named by /restart, kept only when it exists: its first line is the executable to
        /// start and its second line the arguments for it.
        /// </summary>
        private static FileInfo restartArgsFile;
        /// <summary>
        /// Id of a process to wait for before installing; a value of 0 skips the wait in
        /// InitializeInstallation.
        /// </summary>
        private static int pid;
        /// <summary>
        /// Raw /server value as accepted by UriListParser; while it is null, WriteHomeServer writes
        /// nothing.
        /// </summary>
        private static string homeServers;

        private static bool hideProgress;
        private static bool skipLockDetection;

        private static IEnumerable<string> moduleFolders;
        private static string modulesInUsePath;
        /// <summary>
        /// Defaults to 5; Abort and the unhandled-exception handler show dialogs only for values
        /// above 2, otherwise Abort writes to the console. /hideprogress forces it to 0.
        /// </summary>
        private static int uiLevel = 5;
        private static string logFileName;

        /// <summary>
        /// Set when .NET Framework 4.8 is missing and there is no progress form; Run then returns
        /// 48 instead of 0.
        /// </summary>
        private static bool net48NeedsToBeInstalled;

        /// <summary>
        /// Either the InstallationProgressForm or a DummyProgressHandler; the installation steps
        /// report progress and marshal dialog work through this one object.
        /// </summary>
        private static IProgressable progressHandler;

        /// <summary>
        /// Null unless /log was given; Log silently writes nothing while it is null.
        /// </summary>
        private static StreamWriter logStream;

        #endregion private members

        #region Argument parsers

        /// <summary>
        /// Turns a switch value into a DirectoryInfo without checking that the folder exists; an
        /// invalid, forbidden or too long path gives null instead of an exception.
        /// </summary>
        private class DirectoryInfoParser : IParser<System.IO.DirectoryInfo>
        {
            public DirectoryInfo Parse(string str)
            {
                try
                {
                    return new DirectoryInfo(str);
                }
                catch (ArgumentException)
                {
                    return null;
                }
                catch (System.Security.SecurityException)
                {
                    return null;
                }
                catch (PathTooLongException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Accepts only a path to an existing file; a missing file, or any exception while building
        /// the FileInfo, gives null.
        /// </summary>
        private class FileInfoParser : IParser<System.IO.FileInfo>
        {
            public FileInfo Parse(string str)
            {
                try
                {
                    var file = new System.IO.FileInfo(str);
                    if (file.Exists) return file;

                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// new Uri(string) accepts only absolute URIs, so a relative value such as "srv/x" throws
        /// and the parser yields null.
        /// </summary>
        private class UriParser : IParser<Uri>
        {
            public Uri Parse(string str)
            {
                try
                {
                    return new Uri(str);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        private class UriListParser : IParser<string>
        {
            #region Private fields

            private const char listSeparator = ';';
            private const char DisplayNameSeparator = '|';

            #endregion Private fields

            #region Public methods

            public string Parse(string str)
            {
                string[] urls = str.Split(listSeparator);

                UriParser parser = new UriParser();

                // Make sure the URL is valid
                try
                {
                    foreach (string url in urls)
                    {
                        string[] parts = url.Split(DisplayNameSeparator);
                        if (parser.Parse(parts[0]) == null) return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }

                return str;
            }

            #endregion Public methods
        }

        #endregion Argument parsers

        /// <summary>
        /// Blocks on a process handle; with INFINITE it returns only when the process ends or the
        /// wait itself fails.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        /// <summary>
        /// Return codes of WaitForSingleObject and related status values; the waits below compare
        /// their result against WAIT_FAILED.
        /// </summary>
        private const UInt32 ERROR_SUCCESS = 0;
        private const UInt32 INFINITE = 0xFFFFFFFF;
        private const UInt32 WAIT_ABANDONED = 0x00000080;
        private const UInt32 WAIT_OBJECT_0 = 0x00000000;
        private const UInt32 WAIT_TIMEOUT = 0x00000102;
        private const UInt32 WAIT_FAILED = 0xFFFFFFFF;
        private const UInt32 STILL_ACTIVE = 259;

        /// <summary>
        /// Paired by base name in PerformMsiInstallation: "x.msiconfig" holds the extra msiexec
        /// arguments for "x.msi".
        /// </summary>
        private const string MsiConfigFileExtension = ".msiconfig";
        private const string MsiFileExtension = ".msi";

        /// <summary>
        /// Written by WriteHomeServer into the parent directory of the target folder.
        /// </summary>
        private const string HomeServerFileName = "DefaultServer.data";

        private const int MinUiLessLevel = 2;

        #region Switches

        private static Switch helpSwitch;
        private static Switch helpSwitch2;
        private static Switch usageSwitch;
        private static Switch homeServerSwitch;
        private static Switch sourceSwitch;
        private static Switch targetSwitch;
        private static Switch restartSwitch;
        private static Switch modulesInUseSwitch;
        private static Switch pidSwitch;
        private static Switch cultureSwitch;
        private static Switch uiLevelSwitch;
        private static Switch hideProgressSwitch; // Deprecated
        private static Switch moduleFoldersSwitch;
        private static Switch logSwitch;
        private static Switch skipLockDetectionSwitch;
        private static Switch removeSourceFolderAfterInstallationSwitch;

        /// <summary>
        /// Argument objects carry the parsers; Run reads the parsed values back through
        /// parsed.Value with these same objects.
        /// </summary>
        private static RequiredSwitchArgument<DirectoryInfo> sourceArgument;
        private static RequiredSwitchArgument<DirectoryInfo> targetArgument;
        private static RequiredSwitchArgument<FileInfo> restartArgument;
        private static RequiredSwitchArgument<string> modulesInUseArgument;
        private static RequiredSwitchArgument<int> pidArgument;
        private static RequiredSwitchArgument<CultureInfo> cultureArgument;
        private static RequiredSwitchArgument<string> homeServersArgument;
        private static RequiredSwitchArgument<int> uiLevelArgument;
        private static ArgumentList<string> moduleFoldersArgument;
        private static RequiredSwitchArgument<string> logArgument;

        #endregion Switches

        #region Public methods

        /// <summary>
        /// Icon stored in the assembly's resources.
        /// </summary>
        internal static Icon ApplicationIcon
        {
            get { return Resources.Application; }
        }

        /// <returns>List of processes having DXP modules locked for writing</returns>
        internal static IList<Process> DetectLockingProcesses(IProgressable progressable)
        {
            // Lists every .exe and .dll under the target folder, then checks every other running
            // process for one of those paths among its loaded modules, reporting one progress step
            // per process. An empty target folder returns an empty list at once, before any
            // process is enumerated.
            Log("Detecting locked files");
            var watcher = new Stopwatch();
            watcher.Start();

            IList<FileInfo> dxpModulesInTargetFolder = PopulateDxpModules();

            watcher.Stop();
            Log("Populating modules took " + watcher.ElapsedMilliseconds + " ms");
            watcher.Reset();
            watcher.Start();

            var lockingProcesses = new List<Process>();

            if (dxpModulesInTargetFolder.Count == 0)
            {
                return lockingProcesses;
            }

            Process[] processes = Process.GetProcesses();
            // Case-insensitive set of full paths, since Windows paths compare without regard to
            // case; only the keys are looked up.
            var dxpList = new Dictionary<string, bool>(StringComparer.InvariantCultureIgnoreCase);

            foreach (FileInfo fileInfo in dxpModulesInTargetFolder)
            {
                dxpList.Add(fileInfo.FullName, true);
            }

            if (progressable != null) progressable.InitializeProgress(processes.Length);

            // Each process advances the bar by 1/n: with 4 processes the reported positions are
            // 0.25, 0.5, 0.75 and 1.0.
            float progressPercentage = 1.0f / processes.Length;
            float position = 0.0f;

            int skipProcess = Process.GetCurrentProcess().Id;

            foreach (Process p in processes)
            {
                position += progressPercentage;
                if (progressable != null) progressable.ReportProgress(string.Empty, position);

                // Do not check the SetupLauncher process, since it will always be locking stuff
                if (p.Id != skipProcess)
                {
                    if (HasProcessLockedFile(p, dxpList))
                    {
                        lockingProcesses.Add(p);
                    }
                }
            }

            watcher.Stop();
            Log("Detecting locked files took " + watcher.ElapsedMilliseconds + " ms");
            // Ends progress on the shared progressHandler, the same object InitializeInstallation
            // passes in as progressable.
            progressHandler.EndProgress();
            return lockingProcesses;
        }

        /// <summary>
        /// Does nothing without a /restart file. Otherwise it starts the executable named on the
        /// file's first line with the arguments on its second line, appending /noupdates when the
        /// update was cancelled; a one-line file gives arguments of just " /noupdates", or null
        /// when not cancelled. When the named file is missing it tries, in order, the path with one
        /// subfolder segment removed and then fixed locations under the Program Files folders, and
        /// throws if none exists.
        /// </summary>
        private static void RestartIfNecessary(bool updateCancelled)
        {
            if (restartArgsFile != null)
            {
                using (var reader = new StreamReader(File.OpenRead(restartArgsFile.FullName)))
                {
                    string exePath = reader.ReadLine();
                    string exeArgs = reader.ReadLine();

                    // An empty first line means there is nothing to start, so the file is
                    // rejected.
                    if (string.IsNullOrEmpty(exePath))
                    {
                        throw new ArgumentException("Restart arguments file did not match the expected format.");
                    }

                    // Optionally pass on /noupdates so that we don't check for updates again if the update was cancelled
                    if (updateCancelled)
                    {
                        exeArgs += " /noupdates";
                    }

                    if (File.Exists(exePath))
                    {
                        Process.Start(exePath, exeArgs);
                    }
                    else
                    {
                        var alternatePathList = new List<string>()
                        {
                            exePath.Replace(@"Example Data\Elteno.Dxp.exe", "Elteno.Dxp.exe")
                        };

                        // A missing environment variable falls back to an empty string, which
                        // makes Path.Combine return only the relative tail, so File.Exists checks
                        // it against the current directory.
                        alternatePathList.Add(Path.Combine(Environment.GetEnvironmentVariable("PROGRAMFILES(X86)") ?? string.Empty, @"TIBCO\Elteno\4.0\Elteno.Dxp.exe"));
                        alternatePathList.Add(Path.Combine(Environment.GetEnvironmentVariable("PROGRAMFILES") ?? string.Empty, @"TIBCO\Elteno\4.0\Elteno.Dxp.exe"));
                        alternatePathList.Add(@"C:\Program Files (x86)\TIBCO\Elteno\4.0\Elteno.Dxp.exe");

                        foreach (var path in alternatePathList)
                        {
                            if(File.Exists(path))
                            {
                                Process.Start(path, exeArgs);
                                return;
                            }
                        }

                        throw new ArgumentException("Restart argument filePath does not exist: " + exePath);
                    }
                }

               
            }
        }

        /// <summary>
        /// Reads only the first line of the restart file, the executable path that CabInstaller
        /// receives; null when /restart was not given.
        /// </summary>
        private static string GetRestartExePath()
        {
            if (restartArgsFile != null)
            {
                using (var reader = new StreamReader(File.OpenRead(restartArgsFile.FullName)))
                {
                    return reader.ReadLine();
                }
            }
            return null;
        }

        /// <summary>
        /// Prepares the target folder and waits for the /pid process to end. Unless lock detection
        /// is skipped, it repeats DetectLockingProcesses until the user has cleared every lock or
        /// cancels, which throws OperationCanceledException.
        /// </summary>
        private static void InitializeInstallation(IProgressable progressable, bool skipLockDetection)
        {
            // CreateDirectory succeeds when the folder already exists, so a repeated run proceeds
            // normally.
            Directory.CreateDirectory(targetFolder.FullName);

            // Hide the target directory
            targetFolder.Attributes |= FileAttributes.Hidden;

            // With a pid, the install blocks without a timeout until that process exits, so files
            // it holds are released first.
            if (pid != 0)
            {
                try
                {
                    // GetProcessById throws ArgumentException when no process has this id, which
                    // the outer catch treats as already finished.
                    Process proc = Process.GetProcessById(pid);
                    try
                    {
                        // Reading Handle of a process that has already exited throws
                        // InvalidOperationException, which the inner catch absorbs.
                        if (WaitForSingleObject(proc.Handle, INFINITE) == WAIT_FAILED)
                        {
                            int err = Marshal.GetLastWin32Error();
                            throw new InvalidProgramException("Could not wait for the given pid.");
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // The process has already exited
                    }
                }
                catch (ArgumentException)
                {
                    // The process is not running
                }
            }

            if (skipLockDetection)
            {
                // Skip the lock detection
                return;
            }

            RunningInstancesForm runningInstancesForm = null;
            IList<Process> lockingProcesses = null;

            DialogResult dialogResult = DialogResult.None;

            int lockingProcessesCount = 0;

            // The cast decides the branch below: a progress form shows the locks itself, while any
            // other handler gets a separate RunningInstancesForm dialog.
            InstallationProgressForm installationProgressForm = progressable as InstallationProgressForm;

            // Runs at least once and repeats while the last reported lock count is above zero, so
            // each pass detects locks afresh.
            do
            {
                lockingProcesses = DetectLockingProcesses(progressable);
                lockingProcessesCount = lockingProcesses.Count;

                // If there are any locking processes, inform the user and let him do something about it
                if (lockingProcesses.Count > 0)
                {
                    if (installationProgressForm == null)
                    {
                        runningInstancesForm = new RunningInstancesForm(lockingProcesses);

                        // If all instances closed by LA, don't show the form again
                        if (runningInstancesForm.LastLockCount > 0)
                        {
                            // The dialog is shown through progressHandler.Invoke with the
                            // handler's window as owner; Cancel throws OperationCanceledException
                            // out of the delegate, and PerformInstallation treats that as a
                            // cancelled update.
                            progressHandler.Invoke(delegate()
                            {
                                dialogResult = runningInstancesForm.ShowDialog((IWin32Window)progressHandler.Window);
                                if (dialogResult == DialogResult.Cancel)
                                {
                                    throw new OperationCanceledException();
                                }
                                lockingProcessesCount = runningInstancesForm.LastLockCount;
                            });
                        }
                    }
                    else
                    {
                        progressHandler.Invoke(delegate()
                        {
                            // ShowLockingProcesses returns how many locks remain; zero ends the
                            // loop without waiting for the user.
                            lockingProcessesCount = installationProgressForm.ShowLockingProcesses(lockingProcesses);
                        });

                        if(lockingProcessesCount > 0)
                        {
                            // Blocks until the form signals a button press; the right button leads
                            // to another detection pass, and any other choice cancels.
                            installationProgressForm.WaitForUserAction.WaitOne();

                            // if the right button has been pressed, we cancel the installation
                            if (!installationProgressForm.RightButtonPressed)
                            {
                                throw new OperationCanceledException();
                            }
                        }
                    }
                }
            } while (lockingProcessesCount > 0);
        }

        /// <summary>
        /// Installs each .msi found directly in the source folder with msiexec, one after another,
        /// skipping packages for which WinTrust.VerifyTrust returns false. A source that is a file
        /// rather than a folder, or a folder without matches, installs nothing.
        /// </summary>
        private static void PerformMsiInstallation()
        {
            // Is it really a directory?
            var attr = File.GetAttributes(sourceFolder.FullName);
            if (!attr.HasFlag(System.IO.FileAttributes.Directory)) return;

            // Search the source folder for *.msi files
            var msis = Directory.GetFiles(sourceFolder.FullName, "*" + MsiFileExtension, System.IO.SearchOption.TopDirectoryOnly);

            // Create pairs of these files - an msi and possibly a msiconfig
            // This could be handled by custom actions.
            var packages = new Dictionary<string, string>();

            // First, every .msi becomes a key with no configuration.
            foreach (string m in msis)
            {
                if (m.EndsWith(MsiFileExtension))
                    packages.Add(m, null);
            }

            // Then each .msiconfig is set as the value of the .msi with the same base name, for
            // example "a.msiconfig" for "a.msi"; the indexer adds the key when no such .msi was
            // listed.
            foreach (string m in msis)
            {
                if (m.EndsWith(MsiConfigFileExtension))
                {
                    string package = m.Replace(MsiConfigFileExtension, MsiFileExtension);
                    packages[package] = m;
                }
            }

            if (msis.Length == 0) return;

            progressHandler.InitializeProgress(msis.Length);
            float progressPercentage = 1.0f / msis.Length;
            
            float position = 0.0f;

            // Install the msi's
            foreach (var kvp in packages)
            {
                string package = kvp.Key;
                string config = kvp.Value;

                position += progressPercentage;
                progressHandler.ReportProgress((new FileInfo(package)).Name, position);

                if (WinTrust.VerifyTrust(package, false))
                {
                    string command = string.Empty;
                    // Only the first line of the configuration file is used, appended after the
                    // quoted package path; a read failure leaves the extra arguments empty.
                    if (config != null)
                    {
                        try
                        {
                            command = new StreamReader(File.OpenRead(config)).ReadLine();
                        }
                        catch { }
                    }

                    // Each msiexec run is awaited without a timeout before the next package
                    // starts, and a failed wait stops the installation with an exception.
                    if (WaitForSingleObject(Process.Start("msiexec", "/i \"" + package + "\" " + command).Handle, INFINITE) == WAIT_FAILED)
                        throw new InvalidProgramException(Localization.FormatInvariant("Could not install the msi package '{0}'.", package));
                }
            }
            progressHandler.EndProgress();
            
        }

        /// <summary>
        /// Writes the /server string as UTF-8, with no byte order mark since GetBytes emits none,
        /// to the server data file. FileMode.Create replaces any existing file, and FileShare.None
        /// keeps other openers out while writing.
        /// </summary>
        private static void WriteHomeServer()
        {
            if (homeServers == null) return;

            using (Stream stream = new FileStream(Path.Combine(targetFolder.FullName, "..", HomeServerFileName), System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
            {
                byte[] data = Encoding.UTF8.GetBytes(homeServers.ToString());
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// True when any module loaded in the process has a path in fullName. A process that has
        /// exited gives false, and any exception while reading its modules also gives false, so
        /// such processes are never reported.
        /// </summary>
        private static bool HasProcessLockedFile(Process p, Dictionary<string, bool> fullName)
        {
            try
            {
                if (p.HasExited) return false;

                foreach (ProcessModule module in p.Modules)
                {
                    // The module path goes through RewriteForLongPathSupport, the same rewrite
                    // PopulateDxpModules applies to the searched folder, before the lookup.
                    if (fullName.ContainsKey(module.FileName.RewriteForLongPathSupport()))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch
            {
                return false; //Cannot enter the process if its running as admin.
            }
        }

        /// <summary>
        /// Collects every .exe and then every .dll in the target folder and all its subfolders;
        /// Directory.GetFiles throws if the folder cannot be read.
        /// </summary>
        private static IList<FileInfo> PopulateDxpModules()
        {
            IList<FileInfo> dxpModules = new List<FileInfo>();

            //Lock for exe files
            string[] executables = Directory.GetFiles(
                targetFolder.FullName.RewriteForLongPathSupport(),
                "*.exe",
                System.IO.SearchOption.AllDirectories);

            foreach (string exe in executables)
            {
                dxpModules.Add(new FileInfo(exe));
            }

            //Lock for dlls.
            string[] assemblies = Directory.GetFiles(
                targetFolder.FullName.RewriteForLongPathSupport(),
                "*.dll",
                System.IO.SearchOption.AllDirectories);

            foreach (string assembly in assemblies)
            {
                dxpModules.Add(new FileInfo(assembly));
            }

            return dxpModules;
        }

        #endregion Public methods

        #region Main

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // Get new command line.
            var newArgs = new List<string>();
            // Rewrites a leading '-' to '/', so "-target" and "/target" mean the same; all other
            // arguments pass through unchanged.
            foreach (string argOld in args)
            {
                string arg = argOld;
                if (arg.Length > 0 && arg.Substring(0, 1).Equals("-", StringComparison.OrdinalIgnoreCase))
                {
                    arg = "/" + arg.Substring(1);
                }
                newArgs.Add(arg);
            }
            args = newArgs.ToArray();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Both handlers are attached before Run is called, so assembly loads triggered by Run
            // resolve from embedded resources, and any unhandled exception ends in
            // CurrentDomain_UnhandledException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            AppDomain.CurrentDomain.AssemblyResolve += EmbeddedResourcesAssemblyResolver;
            return Run(args);
        }

        /// <summary>
        /// The rest of Main, in a method of its own: compiling a method loads the assemblies of
        /// the types it uses, and these are found only once the resolver above is registered.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int Run(string[] args)
        {
            #region Parse command line

            // The parser fills the static switch and argument fields that the checks below compare
            // against.
            CommandLineParser parser = CreateCommandLineParser();

            CommandLineDatabase parsed = parser.Parse(args);

            // The log is opened first, in append mode, so even a help request records its start.
            if(parsed.IsProvided(logSwitch))
            {
                logFileName = parsed.Value(logArgument);
                logStream = File.AppendText(logFileName);
                Console.WriteLine("Log file is " + logFileName + ".");
            }

            Log("Starting SetupLauncher.");

            // Help and usage print to the console and return 0 before any check or installation
            // runs.
            if (parsed.IsProvided(helpSwitch) || parsed.IsProvided(helpSwitch2))
            {
                Console.WriteLine(parser.Help());
                return 0;
            }

            if (parsed.IsProvided(usageSwitch))
            {
                Console.WriteLine(parser.Usage());
                return 0;
            }

            if (parsed.IsProvided(uiLevelSwitch))
            {
                uiLevel = parsed.Value(uiLevelArgument);
            }

            hideProgress = parsed.IsProvided(hideProgressSwitch);

            // --hideprogress means no UI at all
            if (hideProgress)
            {
                uiLevel = 0;
            }

            // Abort ends the process with exit code 1, so a 32-bit system never reaches the
            // installation.
            if (!Environment.Is64BitOperatingSystem)
            {
                Abort(Resources._32BitProcessErrorCaption, Resources._32BitProcessErrorMessageLine2, Resources._32BitProcessErrorMessageLine3);
            }

            pid = parsed.Value(pidArgument);
            targetFolder = parsed.Value(targetArgument);
            // A missing or unparsable target throws here; the unhandled-exception handler then
            // logs it and exits with -1.
            if (targetFolder == null)
            {
                throw new ArgumentException(Localization.FormatInvariant(Resources.ErrorMessage_InvalidTarget));
            }

            restartArgsFile = parsed.Value(restartArgument);

            var sourceArg = parsed.Value(sourceArgument);
            if (sourceArg != null) sourceFolder = sourceArg;
            // The source may be a folder or a single file; only when neither exists does Abort end
            // the run.
            if (!sourceFolder.Exists && !File.Exists(sourceFolder.FullName))
            {
                Abort(Resources.SourceFolderMissingCaption, Localization.Format(Resources.SourcceFolderMissingMessage, sourceFolder.FullName));
            }

            if (parsed.IsProvided(homeServerSwitch))
            {
                homeServers = parsed.Value(homeServersArgument);
            }

            skipLockDetection = parsed.IsProvided(skipLockDetectionSwitch);

            // A valid culture changes the UI culture of this thread, which selects the localized
            // resources used for later messages.
            if (parsed.IsProvided(cultureSwitch))
            {
                CultureInfo culture = parsed.Value(cultureArgument);
                if (culture != null)
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                }
            }

            // Without /modulefolders, the target folder is the only module folder.
            if (parsed.IsProvided(moduleFoldersSwitch))
            {
                moduleFolders = parsed.Value(moduleFoldersArgument);
            }
            else
            {
                moduleFolders = new string[] { targetFolder.FullName };
            }

            if (parsed.IsProvided(modulesInUseSwitch))
            {
                modulesInUsePath = parsed.Value(modulesInUseArgument);
            }
            else
            {
                modulesInUsePath = null;
            }

            #endregion Parse command line

            // Resolves referenced assemblies from the launcher's own folder using the
            // HighestVersion matching strategy.
            AssemblyResolver resolver = new AssemblyResolver(AssemblyResolver.MatchingStrategy.HighestVersion);
            resolver.AddProbingPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), true);
            resolver.StartResolving();

            // With a progress form, Application.Run blocks until the form closes, and the form is
            // given PerformInstallation to run. Without a form, the dummy handler's Invoke calls
            // PerformInstallation directly on this thread.
            if (!hideProgress)
            {
                // Perform the installation and update the progress form
                var form = new InstallationProgressForm(PerformInstallation, sourceFolder.FullName);
                progressHandler = form;
                Application.Run(form);
            }
            else
            {
                progressHandler = new DummyProgressHandler();
                progressHandler.Invoke(PerformInstallation);
            }

            // Remove the temporary files
            if (parsed.IsProvided(removeSourceFolderAfterInstallationSwitch) &&
                 string.Compare((new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location))).FullName,
                                sourceFolder.FullName,
                                StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                try
                {
                    Log(Localization.Format("Try to delete folder {0}.", sourceFolder.FullName));
                    Directory.Delete(sourceFolder.FullName.RewriteForLongPathSupport(), true);
                }
                catch (Exception)
                {
                    Log(Localization.Format("Failed to delete folder {0}.", sourceFolder.FullName));
                }
            }

            Log("Ending SetupLauncher.");

            if (logStream != null)
            {
                logStream.Close();
                logStream = null;
            }

            // Exit code 48 tells the caller that .NET Framework 4.8 is missing in the UI-less
            // mode; any other run that gets this far returns 0.
            if (net48NeedsToBeInstalled)
            {
                return 48;
            }
            return 0;
        }

        /// <summary>
        /// Reads the Release value under the .NET Framework 4 Full setup key. A missing key or
        /// value counts as not installed, and 528040 is the lowest Release number of version 4.8.
        /// </summary>
        private static bool IsNetFramework48Installed()
        {
            using (var ndpKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full"))
            {
                if (ndpKey == null)
                {
                    return false;
                }

                var release = ndpKey.GetValue("Release");
                if (release == null)
                {
                    return false;
                }

                return (int)release >= 528040;
            }
        }

        #endregion Main

        #region File logging

        /// <summary>
        /// Shows the abort message followed by the given lines, one per line, as a message box when
        /// uiLevel is above 2 or on the console otherwise. It then logs the message, deletes the
        /// probed-module caches, closes the log and ends the process with exit code 1, so it never
        /// returns.
        /// </summary>
        private static void Abort(string caption, params string[] lines)
        {
            string message = Resources.UpdateAbortedMessage + Environment.NewLine + string.Join(Environment.NewLine, lines);
            if (uiLevel > 2)
            {
                MessageBox.Show(message, caption, MessageBoxButtons.OK);
            }
            else
            {
                Console.WriteLine(message);
            }
            Log(message);
            RemoveProbedModulesCache();
            if (logStream != null)
            {
                logStream.Flush();
                logStream.Close();
            }
            Environment.Exit(1);
        }

        /// <summary>
        /// Every ProbedModulesCache.xml under the user's local Elteno data folder is deleted after
        /// an abort, failure or missing framework. Each failure is only logged.
        /// </summary>
        private static void RemoveProbedModulesCache()
        {
            try
            {
                // A missing data folder makes GetFiles throw, which the outer catch only logs, so
                // nothing is deleted in that case.
                var caches = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Elteno"), "ProbedModulesCache.xml", SearchOption.AllDirectories);

                foreach (var cache in caches)
                {
                    try
                    {
                        File.Delete(cache);
                    }
                    catch (Exception e)
                    {
                        Log("Failed to delete '" + cache + "'. Exception" + e);
                    }
                }
            }
            catch (Exception e)
            {
                Log("Failed to remove ProbedModulesCache.xml files. Exception: " + e);
            }
        }

        /// <summary>
        /// Clipboard access needs a single-threaded apartment thread.
        /// </summary>
        private static void CopyToClipboard(string message)
        {
            Clipboard.SetText(message);
        }

        /// <summary>
        /// Each line gets a local timestamp with milliseconds and is flushed at once, so the file
        /// stays complete when Environment.Exit ends the process; the lock serializes writes from
        /// concurrent callers.
        /// </summary>
        private static void Log(string message)
        {
            if (logStream != null)
            {
                lock (logStream)
                {
                    logStream.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff}: {1}", DateTime.Now, message);
                    logStream.Flush();
                }
            }
        }

        #endregion Logging

        #region Embedded resources

        /// <summary>
        /// Serves assembly requests from resources embedded in this executable, copying the bytes
        /// to memory and loading them with Assembly.Load. Requests for satellite ".resources"
        /// assemblies return null so the normal fallback handles them, and a missing resource is
        /// logged and also gives null.
        /// </summary>
        private static Assembly EmbeddedResourcesAssemblyResolver(object sender, ResolveEventArgs args)
        {
            // For "Name, Version=..." only the simple name is kept, and a bare "Name.dll" loses
            // its extension. Both map to the resource
            // "Elteno.Dxp.SetupLauncher.Resources.Name.dll".
            string assemblyName = args.Name.Contains(",") ? args.Name.Split(',')[0] : args.Name.Replace(".dll", "");
            if (assemblyName.EndsWith(".resources", StringComparison.Ordinal))
            {
                return null;
            }
            string resourceName = "Elteno.Dxp.SetupLauncher.Resources." + assemblyName + ".dll";

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    Log(Localization.FormatInvariant("Failed to resolve assembly '{0}'. All assemblies referenced by SetupLauncher needs to be embedded.", resourceName));
                    return null;
                }

                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return Assembly.Load(ms.ToArray());
                }
            }
        }
        #endregion Embedded resources

        #region Unhandled exceptions

        /// <summary>
        /// Last-chance handler: it logs the exception, closes the log, shows an error dialog when
        /// uiLevel is above 2, deletes the probed-module caches and ends the process with exit code
        /// -1.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            Log(string.Format(CultureInfo.InvariantCulture, "In CurrentDomain_UnhandledException. Exception: {0}. Exiting", ex.ToString()));
            if (logStream != null)
            {
                logStream.Close();
                logStream = null;
            }

            if (uiLevel > 2)
            {
                // The dialog runs on a new STA thread that is joined at once, because WinForms
                // dialogs need a single-threaded apartment and the failing thread may not be one.
                var t = new Thread(() => ErrorDialog.ShowDialog(FormStartPosition.CenterScreen, Elteno.Dxp.SetupLauncher.Properties.Resources.ErrorCaption, Elteno.Dxp.SetupLauncher.Properties.Resources.DefaultErrorMessage, e.ExceptionObject as Exception, MessageBoxIcon.Hand));
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                t.Join();
            }

            RemoveProbedModulesCache();
            Environment.Exit(-1);
        }

        #endregion Unhandled exceptions

        #region Command line parser

        /// <summary>
        /// Creates each switch with its argument and parser and stores them in the static fields
        /// Run queries; "?" and "help" share one description. Every switch is optional and no
        /// positional arguments are accepted, so Run itself checks required values such as the
        /// target.
        /// </summary>
        private static CommandLineParser CreateCommandLineParser()
        {
            helpSwitch = new OptionalSwitch("?", Localization.Format(Resources.CommandLineSwitchHelpDescription), new NoArgument());
            helpSwitch2 = new OptionalSwitch("help", Localization.Format(Resources.CommandLineSwitchHelpDescription), new NoArgument());
            usageSwitch = new OptionalSwitch("usage", Localization.Format(Resources.CommandLineSwitchUsageDescription), new NoArgument());
            homeServersArgument = new RequiredSwitchArgument<string>("server", new UriListParser());
            homeServerSwitch = new OptionalSwitch("server", Localization.FormatInvariant(Resources.CommandLineSwitchServer), homeServersArgument);
            sourceArgument = new RequiredSwitchArgument<DirectoryInfo>("source", new DirectoryInfoParser());
            sourceSwitch = new OptionalSwitch("source", Localization.FormatInvariant(Resources.CommandLineSwitchSource), sourceArgument);
            targetArgument = new RequiredSwitchArgument<DirectoryInfo>("target", new DirectoryInfoParser());
            targetSwitch = new OptionalSwitch("target", Localization.FormatInvariant(Resources.CommandLineSwitchTarget), targetArgument);
            restartArgument = new RequiredSwitchArgument<FileInfo>("restart", new FileInfoParser());
            restartSwitch = new OptionalSwitch("restart", Localization.FormatInvariant(Resources.CommandLineSwitchRestart), restartArgument);
            pidArgument = new RequiredSwitchArgument<int>("pid", new IntParser());
            pidSwitch = new OptionalSwitch("pid", Localization.FormatInvariant(Resources.CommandLineSwitchPid), pidArgument);
            cultureArgument = new RequiredSwitchArgument<CultureInfo>("culture", new CultureInfoParser());
            cultureSwitch = new OptionalSwitch("culture", Localization.FormatInvariant(Resources.CommandLineSwitchCulture), cultureArgument);
            uiLevelArgument = new RequiredSwitchArgument<int>("uilevel", new IntParser());
            uiLevelSwitch = new OptionalSwitch("uilevel", Localization.FormatInvariant(Resources.CommandLineSwitchUiLevel), uiLevelArgument);
            hideProgressSwitch = new OptionalSwitch("hideprogress", Localization.FormatInvariant(Resources.CommandLineSwitchHideProgress), new NoArgument());
            skipLockDetectionSwitch = new OptionalSwitch("skiplockdetection", Localization.FormatInvariant(Resources.CommandLineSwitchskipLockDetection), new NoArgument());
            removeSourceFolderAfterInstallationSwitch = new OptionalSwitch("removesourcefolder", Localization.FormatInvariant(Resources.CommandLineSwitchRemoveSourceFolder), new NoArgument());
            modulesInUseArgument = new RequiredSwitchArgument<string>("modulesinuse", new StringParser());
            modulesInUseSwitch = new OptionalSwitch("modulesinuse", Localization.FormatInvariant(Resources.CommandLineSwitchModulesInUse), modulesInUseArgument);
            moduleFoldersArgument = new ArgumentList<string>("modulefolders", new StringParser());
            moduleFoldersSwitch = new OptionalSwitch("modulefolders", Resources.CommandLineSwitchModuleFolders, moduleFoldersArgument);
            logArgument = new RequiredSwitchArgument<string>("log", new StringParser());
            logSwitch = new OptionalSwitch("log", Localization.FormatInvariant(Resources.CommandLineSwitchLog), logArgument);
            return new CommandLineParser(new Switch[] { helpSwitch, helpSwitch2, usageSwitch,
                                         homeServerSwitch, sourceSwitch, targetSwitch,
                                         restartSwitch, pidSwitch, uiLevelSwitch, hideProgressSwitch,
                                         cultureSwitch, modulesInUseSwitch, moduleFoldersSwitch, logSwitch, skipLockDetectionSwitch, removeSourceFolderAfterInstallationSwitch }, new Arguments[0]);
        }

        #endregion Command line parser

        #region Other functionality

        /// <summary>
        /// Runs the installation steps in order and catches two outcomes. A cancel marks the update
        /// as cancelled. A missing .NET Framework 4.8 deletes the probed-module caches and either
        /// waits for the user on the form or, without UI, sets the exit-code flag and returns
        /// without restarting. After a completed or cancelled run, RestartIfNecessary runs last;
        /// other exceptions propagate without a restart.
        /// </summary>
        private static void PerformInstallation()
        {
            bool updateCancelled = false;

            try
            {
                // Check for .NET 4.8 and show prompt if not installed.
                if (!IsNetFramework48Installed())
                {
                    throw new Net48NotInstalledException();
                }

                // Create the target directory and detect running processess that prevents the update from being installed
                InitializeInstallation(progressHandler, skipLockDetection);

                // Perform the installation of the cabinet files
                CabInstaller.PerformInstallation(progressHandler,
                                                 sourceFolder.FullName,
                                                 targetFolder.FullName,
                                                 moduleFolders,
                                                 modulesInUsePath,
                                                 GetRestartExePath(),
                                                 Log,
                                                 hideProgress);

                PerformMsiInstallation();

                // Write the data file that contains the default server to connect to
                WriteHomeServer();
            }
            catch (OperationCanceledException)
            {
                updateCancelled = true;
            }
            catch (Net48NotInstalledException)
            {
                RemoveProbedModulesCache();

                if (!hideProgress)
                {
                    var form = progressHandler as InstallationProgressForm;

                    progressHandler.Invoke(delegate() { form.ShowErrorMessageNet48Missing(); });

                    // wait for a right button action
                    do
                    {
                        // Only the right button ends the wait; any other press loops back to
                        // waiting.
                        form.WaitForUserAction.WaitOne();
                    } while (!form.RightButtonPressed);
                    
                    updateCancelled = true;
                }
                else
                {
                    net48NeedsToBeInstalled = true;
                    return;
                }
            }
            
            // Restart the application if the parent app was closed and we have a message command line
            RestartIfNecessary(updateCancelled);
        }

        /// <summary>
        /// Progress handler for the UI-less mode: progress names go to the log, Invoke runs the
        /// delegate at once on the calling thread, and the window is null.
        /// </summary>
        private class DummyProgressHandler : IProgressable
        {
            #region IProgressable Members

            public void ReportProgress(string moduleName, float fractionToMove)
            {
                Program.Log("  Progress: " + moduleName);
            }

            public void InitializeProgress(int taskCount)
            {
            }

            public void EndProgress()
            {
            }

            public void BackProgressOneStep(float position)
            {
            }

            public void Invoke(InvokeDelegate invocation)
            {
                if (invocation != null)
                    invocation();
            }

            public object Window
            {
                get
                {
                    return null;
                }
            }

            public void ShowErrorMessageNet48Missing()
            {
            }
            #endregion
        }

        /// <summary>
        /// Declares the Win32 SYSTEM_INFO structure for GetNativeSystemInfo, which reports the real
        /// processor architecture even to a 32-bit process on 64-bit Windows.
        /// </summary>
        private static class NativeMethods
        {
            // http://msdn.microsoft.com/en-us/library/windows/desktop/ms724381.aspx
            internal const UInt16 ProcessorArchitectureIa64 = 6;
            // http://msdn.microsoft.com/en-us/library/windows/desktop/ms724381.aspx
            internal const UInt16 ProcessorArchitectureAmd64 = 9;

            // http://msdn.microsoft.com/en-us/library/windows/desktop/ms724381.aspx
            [StructLayout(LayoutKind.Sequential)]
            internal struct SystemInfo
            {
                /// <summary>
                /// Sequential layout must follow the native field order; the reserved field keeps
                /// the fields after it at their native offsets.
                /// </summary>
                internal UInt16 processorArchitecture;
                private readonly UInt16 reserved;
                // http://msdn.microsoft.com/en-us/library/windows/desktop/ms724381.aspx
                internal UInt32      pageSize;
                internal IntPtr      minimumApplicationAddress;
                internal IntPtr      maximumApplicationAddress;
                internal UIntPtr     activeProcessorMask;
                internal UInt32      numberOfProcessors;
                internal UInt32      processorType;
                internal UInt32      allocationGranularity;
                internal UInt16      processorLevel;
                internal UInt16      processorRevision;
            }

            // http://msdn.microsoft.com/en-us/library/windows/desktop/ms724381.aspx
            [DllImport("kernel32.dll")]
            internal static extern void GetNativeSystemInfo(ref SystemInfo systemInfo);
        }

        /// <summary>
        /// True for the Itanium and x64 architecture codes; any other code is logged and gives
        /// false.
        /// </summary>
        private static bool IsOs64Bit()
        {
            NativeMethods.SystemInfo systemInfo = new NativeMethods.SystemInfo();
            NativeMethods.GetNativeSystemInfo(ref systemInfo);

            ushort architecture = systemInfo.processorArchitecture;
            if (architecture == NativeMethods.ProcessorArchitectureIa64 || architecture == NativeMethods.ProcessorArchitectureAmd64)
            {
                return true;
            }

            Log("This is not 64-bit Windows. SystemInfo.processorArchitecture = " + systemInfo.processorArchitecture);
            return false;
        }

        #endregion
    }
}
