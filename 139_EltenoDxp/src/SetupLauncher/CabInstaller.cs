/*
 * Installs modules from cab and zip packages. A source folder, or a single file, is listed, the
 * packages are sorted largest first, and they are extracted in parallel into GUID-named folders
 * under the target folder; cab files must pass a trust check first. A file that fails to extract
 * is retried in a later pass, up to three passes in all, and a failure on the last pass deletes
 * every extracted folder and rethrows. The folders are then renamed one by one to name_version and
 * cobranding images are copied next to the installation. Outside .NET Core, a newer starter and
 * its config are also deployed and the COM starter is registered, and finally modules that are not
 * in use are deleted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.SetupLauncher
{
    /// <summary>
    /// Stateless helper: all state lives in locals of PerformInstallation, and the private methods
    /// below only serve it.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class CabInstaller
    {
        /// <summary>
        /// Sink for progress text. It is called from parallel iterations, so an implementation may
        /// see concurrent calls.
        /// </summary>
        internal delegate void LogDelegate(String message);
        
        /// <summary>
        /// Orders (path, size) keys so the largest file comes first, which lets Parallel.ForEach
        /// start the biggest extractions early. Zero is returned only for equal size and equal path
        /// ignoring case, and SortedList.Add throws on such a duplicate key.
        /// </summary>
        private class FileSizeComparer : IComparer<Tuple<String, Int64>>
        {
            public int Compare(Tuple<string, long> x, Tuple<string, long> y)
            {
                // A bigger size sorts earlier. Sizes 500 and 200 give -1, so the 500-byte file
                // comes before the 200-byte one.
                if (x.Item2 > y.Item2)
                {
                    return -1;
                }
                if (x.Item2 < y.Item2)
                {
                    return 1;
                }
                // Equal sizes fall back to the paths in reverse order, so "b.cab" sorts before
                // "a.cab".
                return String.Compare(y.Item1, x.Item1, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Runs the whole install in order: extraction passes, renaming, cobranding, starter update
        /// and COM registration, then pruning of unused modules. It rethrows the exception of a
        /// file that failed three times, after reverting, and it rethrows a failed COM starter
        /// launch. moduleFolders should list folders whose parent directory is the installation
        /// root, since starter and image lookups go one level up from them.
        /// </summary>
        internal static void PerformInstallation(
            IProgressable progressable,
            String sourceFolderPath,
            String targetFolderPath,
            IEnumerable<String> moduleFolders,
            String modulesInUsePath,
            String starterExePath,
            LogDelegate log,
            Boolean noUi)
        {
            // Modules already in the target folder. The renamed folders are added to this
            // collection later on.
            ClientModuleCollection installedModules = new ClientModuleCollection(targetFolderPath);
            // Only the modules from this run. Cobranding lookup and the starter check read from
            // this collection alone.
            ClientModuleCollection newModules = new ClientModuleCollection();
            // Throws if the source path does not exist. This decides whether the path is a folder
            // of packages or a single package.
            FileAttributes attributes = File.GetAttributes(sourceFolderPath);
            List<String> cabFilesToUnpack = new List<String>();
            log("Listing cab and zip files in folder " + sourceFolderPath + ".");
            // For a folder, only top-level *.cab and *.zip files are taken. A single file is used
            // whatever its extension, and it is treated as zip unless it ends in .cab.
            if (attributes.HasFlag(FileAttributes.Directory))
            {
                cabFilesToUnpack.AddRange(Directory.GetFiles(sourceFolderPath, "*.cab", SearchOption.TopDirectoryOnly));
                cabFilesToUnpack.AddRange(Directory.GetFiles(sourceFolderPath, "*.zip", SearchOption.TopDirectoryOnly));
            }
            else
            {
                cabFilesToUnpack.Add(sourceFolderPath);
            }
            log(String.Format("Found {0} files.", cabFilesToUnpack.Count));

            // Sort files by size, descending. Each file is added together with its percent of the total size..
            var sortedCabFiles = new SortedList<Tuple<String, Int64>, Single>(new FileSizeComparer());
            // Sums all package sizes so each file's progress weight is its share of the total.
            var totalSize = 0L;
            foreach (var cabFilePath in cabFilesToUnpack)
            {
                FileInfo fi = new FileInfo(cabFilePath);
                totalSize += fi.Length;
            }
            foreach (var cabFilePath in cabFilesToUnpack)
            {
                FileInfo fi = new FileInfo(cabFilePath);
                var keyTuple = new Tuple<String, Int64>(cabFilePath, fi.Length);
                // The value is the file's fraction of the total size. For sizes 300 and 100, the
                // weights are 0.75 and 0.25, and they add up to 1.
                sortedCabFiles.Add(keyTuple, (float)fi.Length / totalSize);
            }
            
            var totalProgressSteps = sortedCabFiles.Count;
            progressable.InitializeProgress(totalProgressSteps);
            // Fractional progress position shared by all iterations. It is always read and written
            // under nextProgressPositionLockObject.
            var nextProgressPosition = 0f;
            
            // Pairs of (GUID extraction folder, intended final folder), filled concurrently during
            // extraction and consumed by the sequential rename loop.
            var notRenamedFolders = new ConcurrentQueue<Tuple<String, String>>();
            // Every folder created and extracted into, across all passes. RevertInstallation
            // deletes these if the install is aborted.
            List<String> installedModuleFolders = new List<String>();

            var noOfAttempts = 0;
            // Files to retry in the next pass. It is swapped into sortedCabFiles after each pass.
            var cabFilesThatFailedToInstall = new SortedList<Tuple<string, long>, float>(new FileSizeComparer());

            var nextProgressPositionLockObject = new Object();

            Stopwatch overallUnpackSw = new Stopwatch();
            overallUnpackSw.Start();

            // Set once a file has failed on its last allowed pass. Other iterations check it at
            // their start and return early.
            bool errorDuringUnpacking = false;
            object errorDuringUnpackingLockObject = new object();
            Exception unpackingException = null;
            // At most three passes. Each pass after the first runs only the files that failed in
            // the one before, and the loop ends early once a pass leaves nothing to retry.
            while (sortedCabFiles.Count > 0 && noOfAttempts < 3)
            {
                // Captures this pass's values, so every iteration of the pass sees the same
                // attempt number and failure list while the outer variables are reassigned after
                // the pass.
                var notRenamedFoldersParallelClosure = notRenamedFolders;
                var noOfInstallationAttemptsParallelClosure = noOfAttempts;
                var cabFilesThatFailedToInstallParallelClosure = cabFilesThatFailedToInstall;

                // Iterates the sorted (path, size) → weight pairs in parallel. Any number of files
                // may be in flight at once.
                Parallel.ForEach(sortedCabFiles, cabFileTuple =>
                {
                    // The flag is checked only when an iteration starts, so extractions already
                    // running still finish before the pass ends.
                    if (errorDuringUnpacking)
                    {
                        // If an error has occurred, just exit the loop iteration. The parallel loop will end once all iterations have been exited.
                        return;
                    }
                    var cabFile = cabFileTuple.Key.Item1;
                    var isCabFile = cabFile.EndsWith(".cab", StringComparison.InvariantCultureIgnoreCase);
                    var sw = new Stopwatch();
                    sw.Start();

                    // Each file moves progress in three parts, a quarter, a half and a quarter of
                    // its weight. A file of weight 0.75 adds 0.1875, then 0.375, then 0.1875.
                    lock (nextProgressPositionLockObject)
                    {
                        nextProgressPosition = nextProgressPosition + (0.25f * cabFileTuple.Value);
                        progressable.ReportProgress(Path.GetFileNameWithoutExtension(cabFile), nextProgressPosition);
                    }

                    log("Processing " + cabFile + ".");

                    var trustVerificationSucceeded = true;
                    // Only cab files go through WinTrust.VerifyTrust. Zip files keep the default
                    // true and are extracted without any check.
                    if (isCabFile)
                    {
                        trustVerificationSucceeded = WinTrust.VerifyTrust(cabFile, noUi);
                        sw.Stop();
                        log(String.Format("  Verifying trust for {0} took {1} ms.",
                            cabFile, sw.ElapsedMilliseconds));
                        sw.Restart();
                    }

                    // A file that fails verification is dropped for good. It is not queued for
                    // retry, does not set the error flag, and its progress share stays where it
                    // is.
                    if (trustVerificationSucceeded == false)
                    {
                        log("  Verification failed for " + cabFile + ". Skipping module.");
                        // exit Parallel.ForEach loop iteration
                        return;
                    }

                    // A fresh GUID folder per attempt keeps parallel extractions, and retries of
                    // the same file, from writing into the same directory.
                    var destFolderPath = Path.Combine(targetFolderPath, Guid.NewGuid().ToString());
                    Directory.CreateDirectory(destFolderPath);
                    try
                    {
                        lock (nextProgressPositionLockObject)
                        {
                            nextProgressPosition = nextProgressPosition + (0.5f * cabFileTuple.Value);
                            progressable.ReportProgress(Path.GetFileNameWithoutExtension(cabFile), nextProgressPosition);
                        }

                        log("  Extracting contents from '" + cabFile + "' to folder '" + destFolderPath + "'.");
                        if (isCabFile)
                        {
                            // Cab and its target paths go through RewriteForLongPathSupport. The
                            // zip branch passes plain paths to ZipFile.ExtractToDirectory.
                            Cabinet.Extract(cabFile.RewriteForLongPathSupport(), destFolderPath.RewriteForLongPathSupport());
                        }
                        else
                        {
                            ZipFile.ExtractToDirectory(cabFile, destFolderPath);
                        }
                        lock (nextProgressPositionLockObject)
                        {
                            nextProgressPosition = nextProgressPosition + (0.25f * cabFileTuple.Value);
                            progressable.ReportProgress(Path.GetFileNameWithoutExtension(cabFile), nextProgressPosition);
                        }

                        // The list is shared by all iterations, so it is locked. The folder is
                        // recorded before the module is read, so a later revert also removes
                        // folders whose module failed to load.
                        lock (installedModuleFolders)
                        {
                            installedModuleFolders.Add(destFolderPath);
                        }
                        // Reads the module's name and version from the extracted content. Any
                        // exception here falls into the catch below and leads to a retry or an
                        // abort.
                        var module = new ClientModule(destFolderPath);

                        log(String.Format("  Installing new module {0}, version {1} '{2}' .",
                            module.Name, module.Version, cabFile));
                        // Picks a free name such as "Core_1.2" or "Core_1.2_1", but only checks
                        // what exists at this moment. Nothing is reserved, and the move happens
                        // later in the sequential rename loop.
                        var newFolder = MakeUniqueFolderName(targetFolderPath, module.Name + "_" +
                                                                               module.Version);
                        notRenamedFoldersParallelClosure.Enqueue(new Tuple<string, string>(destFolderPath, newFolder));
                        sw.Stop();
                        log(String.Format("  Processing took {0} ms for '{1}", sw.ElapsedMilliseconds, cabFile));
                    }
                    catch (Exception ex)
                    {
                        // Any failure in extraction, progress reporting or module reading ends up
                        // here.
                        log(String.Format(CultureInfo.InvariantCulture, "  Exception occurred. {0}", ex.ToString()));
                        // Clean-up on failure.
                        Directory.Delete(destFolderPath.RewriteForLongPathSupport(), true);
                        // If possible, retry installation with one or more retries
                        if (noOfInstallationAttemptsParallelClosure < 2)
                        {
                            log(String.Format(CultureInfo.InvariantCulture, "  Adding {0} to list for retry to install.", cabFile));
                            lock (cabFilesThatFailedToInstallParallelClosure)
                            {
                                // Locked because several iterations may fail at the same time. The
                                // key is the same tuple, so the comparer order carries over to the
                                // next pass.
                                cabFilesThatFailedToInstallParallelClosure.Add(cabFileTuple.Key, cabFileTuple.Value);
                            }
                            lock (nextProgressPositionLockObject)
                            {
                                // Set progress back to before the install of this file.
                                nextProgressPosition = nextProgressPosition - cabFileTuple.Value;
                                // Subtracts the file's whole weight, whichever progress steps it
                                // had reached before failing.
                                progressable.BackProgressOneStep(nextProgressPosition);
                            }
                        }
                        else
                        {
                            // If several files fail in the last pass, the exception written last
                            // is the one that gets rethrown.
                            lock(errorDuringUnpackingLockObject)
                            {
                                errorDuringUnpacking = true;
                                unpackingException = ex;
                                log("  Reached max no of retries for installation.");
                            }
                        }
                    }
                });
                // Checked only after Parallel.ForEach returns, that is, after every running
                // iteration has ended. Revert deletes the folders of all passes, including modules
                // that extracted successfully.
                if (errorDuringUnpacking)
                {
                    RevertInstallation(installedModuleFolders, log);
                    throw unpackingException;
                }
                noOfAttempts++;
                // The failed files become the next pass's input, and a new empty list collects
                // failures for that pass.
                sortedCabFiles = cabFilesThatFailedToInstall;
                cabFilesThatFailedToInstall = new SortedList<Tuple<string, long>, float>();

            }
            overallUnpackSw.Stop();
            log(String.Format("  Unpacking took {0} ms.", overallUnpackSw.ElapsedMilliseconds));

            // Folders whose move failed in the current pass. They are retried in the next pass.
            var notRenamedFoldersQueue = new ConcurrentQueue<Tuple<String, String>>();
            var noOfRenameAttempts = 0;
            // Try to rename all unpacked folders to proper module name and version
            while (notRenamedFolders.Count > 0 && noOfRenameAttempts < 5)
            {
                foreach (var installedFolder in notRenamedFolders)
                {
                    // Warning: Don't make this parallel or non-deterministic, as two modules with identical
                    // name and version may otherwise version and then fight an file system race condition
                    // about which is version and which one needs to use the generated unique subfolder.
                    try
                    {
                        // Moves the GUID folder to its name_version path. If that path appeared
                        // after MakeUniqueFolderName checked it, the move throws IOException and
                        // the folder is queued again.
                        Directory.Move(installedFolder.Item1.RewriteForLongPathSupport(), installedFolder.Item2.RewriteForLongPathSupport());
                        // The module is read again from its new location, so its folder path
                        // points at the renamed folder.
                        ClientModule module = new ClientModule(installedFolder.Item2);
                        installedModules.Add(module);
                        newModules.Add(module);
                    }
                    catch (IOException)
                    {
                        // For some reason we failed to rename this folder, try again
                        // with the others before trying again.
                        notRenamedFoldersQueue.Enqueue(installedFolder);
                    }
                }
                // Every folder was renamed, so the loop ends without another pause.
                if (notRenamedFoldersQueue.Count == 0)
                {
                    break;
                }
                noOfRenameAttempts++;
                // Limit the no of attempts to 5
                if (noOfRenameAttempts >= 5)
                {
                    log(String.Format(CultureInfo.InvariantCulture, "  Did not manage to rename all folders. Some folders will have GUID:s as name instead of a well formed name."));
                    foreach (var installedFolder in notRenamedFoldersQueue)
                    {
                        ClientModule module = new ClientModule(installedFolder.Item1);
                        installedModules.Add(module);
                        newModules.Add(module);
                    }
                    break;
                }
                // Only the folders that failed this time are retried, after a short wait.
                notRenamedFolders = notRenamedFoldersQueue;
                notRenamedFoldersQueue = new ConcurrentQueue<Tuple<string, string>>();
                Thread.Sleep(300);
            }


            // Ends progress before the cobranding and starter steps, so those steps report no
            // progress.
            progressable.EndProgress();

            // Cobranding is looked up only among the modules installed in this run. Each image
            // found is copied with its own destination template.
            var service = CobrandingService.Create(new ModulesService(newModules));
            if (service.TryGetLogoBannerPath(out var logoBannerPath))
            {
                log("Found logo image at " + logoBannerPath + ".");
                CopyCobrandingImage(log, logoBannerPath, moduleFolders, targetFolderPath, "Elteno.Dxp.splash.png");
            }

            if (service.TryGetSideBarImagePath(out var sideBarImagePath))
            {
                log("Found sidebar image at " + sideBarImagePath + ".");
                CopyCobrandingImage(log, sideBarImagePath, moduleFolders, targetFolderPath, "Elteno.Dxp.sidebarimage.png");
            }
            
            // On .NET Core, the starter update, COM registration and unused-module pruning are all
            // skipped.
            if (TargetFramework.MyFramework.Equals(TargetFramework.NetCore))
            {
                return;
            }
            
            // Check if there's a newer starter.
            var starterId = new Guid(Elteno.Dxp.Framework.ModuleHandling.Module.GetModuleId(Elteno.Dxp.Framework.ModuleHandling.Module.ModuleName.Starter));
            // A null result means this run did not install a starter module.
            var starterModule = newModules[starterId];
            if (starterModule != null)
            {
                var newStarterPath = Path.Combine(starterModule.FolderPath, "Elteno.Dxp.exe");
                AssemblyName starterAssemblyName = null;
                log("New starter at " + newStarterPath + ".");
                try
                {
                    // GetAssemblyName throws if the file is missing or is not a managed assembly.
                    // Then copying is skipped, but COM registration below still runs.
                    starterAssemblyName = AssemblyName.GetAssemblyName(newStarterPath);
                }
                catch (Exception ex)
                {
                    log(String.Format(CultureInfo.InvariantCulture, "  Failed to get starter assembly name for '{0}'. {1}", newStarterPath, ex.ToString()));
                }
                if (starterAssemblyName != null)
                {
                    var newStarterVersion = starterAssemblyName.Version;
                    log("New starter version is " + newStarterVersion + ".");

                    // Find likely current starter.
                    var existingStarterPaths = new List<String>();
                    // Candidate folders: first the folder of the running starter, then the parent
                    // of each module folder. Duplicates are skipped, so each folder is tried once
                    // and in this order.
                    if (!String.IsNullOrEmpty(starterExePath))
                    {
                        existingStarterPaths.Add(Path.GetDirectoryName(starterExePath));
                    }
                    foreach (var moduleSubFolder in moduleFolders)
                    {
                        var moduleSubFolderDirectoryName = Path.GetDirectoryName(moduleSubFolder);
                        if (existingStarterPaths.Contains(moduleSubFolderDirectoryName) == false)
                        {
                            existingStarterPaths.Add(moduleSubFolderDirectoryName);
                        }
                    }

                    foreach (var existingStarterPath in existingStarterPaths)
                    {
                        var oldStarterPath = Path.Combine(existingStarterPath, "Elteno.Dxp.exe");
                        log("Trying to copy new starter from " + newStarterPath + " to " + oldStarterPath + ".");
                        try
                        {
                            // An existing starter of equal or higher version stops the search
                            // completely. No later candidate folder is tried.
                            if (File.Exists(oldStarterPath) && AssemblyName.GetAssemblyName(oldStarterPath).Version >= newStarterVersion)
                            {
                                log("Not necessary to copy new starter. New starter is not newer.");
                                break;
                            }
                            // The executable is overwritten before its config is merged. If the
                            // merge stops early, the new executable stays with the old config.
                            File.Copy(newStarterPath, oldStarterPath, true);

                            // Check if there's a need to update the .config file.
                            var newStarterConfigFilePath = newStarterPath + ".config";
                            var oldStarterConfigFilePath = oldStarterPath + ".config";
                            // With no old config, the new config is copied whole. Otherwise only
                            // the startup element, and possibly AppContextSwitchOverrides, are
                            // moved over, and the rest of the old config is kept.
                            if (File.Exists(oldStarterConfigFilePath) == false)
                            {
                                log("No old config file. Copying " + newStarterConfigFilePath + " to " + oldStarterConfigFilePath + ".");
                                File.Copy(newStarterConfigFilePath, oldStarterConfigFilePath, true);
                            }
                            else
                            {
                                var newStarterConfigFile = SafeXmlHelper.LoadXmlDocument(newStarterConfigFilePath);
                                var newStarterStartupNode = newStarterConfigFile.SelectSingleNode("/configuration/startup");
                                // These breaks leave the candidate loop after the executable was
                                // already copied. No other folder is tried.
                                if (newStarterStartupNode == null)
                                {
                                    log("Unable to find configuration/startup element in " + newStarterConfigFilePath);
                                    break;
                                }

                                var oldStarterConfigFile = SafeXmlHelper.LoadXmlDocument(oldStarterConfigFilePath);
                                var oldStarterConfigurationNode = oldStarterConfigFile.SelectSingleNode("/configuration");
                                if (oldStarterConfigurationNode == null)
                                {
                                    log("Unable to find configuration element in " + oldStarterConfigFilePath);
                                    break;
                                }

                                // Remove old
                                var oldStarterStartupNode = oldStarterConfigFile.SelectSingleNode("/configuration/startup");
                                if (oldStarterStartupNode != null)
                                {
                                    log("Removing old configuration/startup element from " + oldStarterConfigFilePath + ".");
                                    // The old startup element is removed so the new one does not
                                    // sit next to it as a duplicate.
                                    oldStarterConfigurationNode.RemoveChild(oldStarterStartupNode);
                                }

                                // Add/overwrite with new
                                log("Adding new configuration/startup element to " + oldStarterConfigFilePath + ".");
                                // ImportNode with deep=true is needed because a node from one
                                // XmlDocument cannot be appended to another.
                                var importedNode = oldStarterConfigFile.ImportNode(newStarterStartupNode, true);
                                oldStarterConfigurationNode.AppendChild(importedNode);

                                // AppContextSwitchOverrides is only added if needed by the module. We need to check for it and make sure to handle it correctly.
                                var oldStarterRuntimeNode = oldStarterConfigFile.SelectSingleNode("/configuration/runtime/AppContextSwitchOverrides");
                                var newStarterRuntimeNode = newStarterConfigFile.SelectSingleNode("/configuration/runtime/AppContextSwitchOverrides");
                                // The overrides are copied only when the old config lacks them. An
                                // existing old overrides element is left unchanged, even if the
                                // new one differs.
                                if (oldStarterRuntimeNode == null && newStarterRuntimeNode != null)
                                {
                                    log("Adding AppContextSwitchOverrides element in configuration/runtime to " + oldStarterConfigFilePath + ".");
                                    // We know the new node is present. The old node may or may not exist.
                                    var runtimeRuntimeNode = oldStarterConfigFile.SelectSingleNode("/configuration/runtime");
                                    if(runtimeRuntimeNode == null)
                                    {
                                        // Creates the runtime element when the old config has
                                        // none, so the imported overrides have a parent.
                                        runtimeRuntimeNode = oldStarterConfigFile.CreateElement("runtime");
                                        oldStarterConfigurationNode.AppendChild(runtimeRuntimeNode);
                                    }
                                    var runtimeAppContextSwitchOverridesNode = oldStarterConfigFile.ImportNode(newStarterRuntimeNode, true);
                                    runtimeRuntimeNode.AppendChild(runtimeAppContextSwitchOverridesNode);
                                }
                                log("Saving updated config file: " + oldStarterConfigFilePath);
                                oldStarterConfigFile.Save(oldStarterConfigFilePath);
                            }
                            log("Starter and config file in folder " + existingStarterPath + " was successfully updated.");
                            // Stops after the first folder that is updated successfully. An
                            // exception in one folder is logged, and the next candidate is tried.
                            break;
                        }
                        catch (Exception ex)
                        {
                            log(String.Format(CultureInfo.InvariantCulture, "Failed to replace old starter '{0}' with '{1}'. {2}", oldStarterPath, newStarterPath, ex.ToString()));
                        }
                    }
                }
                // Native OS bitness picks the COM starter file, whose name ends in 64 or 32 (8 or
                // 4 bytes times 8).
                var winBitSize = IsOs64Bit() ? 8 : 4;
                var newComStarterPath = Path.Combine(starterModule.FolderPath, String.Format(CultureInfo.InvariantCulture, "EltenoDxpComStarter{0}.exe", winBitSize * 8));
                var starterExePathToUse = starterExePath;
                if (string.IsNullOrEmpty(starterExePathToUse))
                {
                    // Without a known starter path, the starter is expected in the parent folder
                    // of the target folder.
                    starterExePathToUse = Path.Combine(Path.GetDirectoryName(targetFolderPath), "Elteno.Dxp.exe");
                }
                if (File.Exists(starterExePathToUse))
                {
                    if (File.Exists(newComStarterPath))
                    {
                        var starterFilePath = newComStarterPath;
                        var logFilePath = Path.Combine(Path.GetDirectoryName(targetFolderPath), "EltenoDxpComStarter.log");
                        // The starter path and the log path are quoted so that paths with spaces
                        // stay single arguments.
                        var arguments = String.Format(CultureInfo.InvariantCulture, "\"{0}\" /regserver /log:\"{1}\"", starterExePathToUse, logFilePath);
                        try
                        {
                            log("About to launch " + starterFilePath + " " + arguments);
                            var p = Process.Start(new ProcessStartInfo
                            {
                                FileName = starterFilePath,
                                Arguments = arguments,
                                UseShellExecute = false
                            });
                            log("Launched.");
                            log("Waiting for ComStarter to exit.");
                            // Waits at most 10 seconds. If the COM starter is still running, the
                            // code moves on and reads whatever log exists so far.
                            p.WaitForExit(10000);
                            log("ComStarter has exited.");

                            // COM starter creates a log file that we should include in the main log file, if it exists.
                            if (File.Exists(logFilePath))
                            {
                                // Copies the COM starter's log into this install's log, line by
                                // line.
                                using (var file = File.OpenText(logFilePath))
                                {
                                    string line;
                                    while ((line = file.ReadLine()) != null)
                                    {
                                        log(line);
                                    }
                                }
                            }
                            else
                            {
                                log("EltenoDxpComStarter.log was missing.");
                            }
                        }
                        catch (System.ComponentModel.Win32Exception ex)
                        {
                            log(String.Format(CultureInfo.InvariantCulture, "Failed to launch '{0} {1}' error code {2}. {3}", starterFilePath, arguments,
                                ex.NativeErrorCode.ToString(CultureInfo.InvariantCulture), ex.ToString()));
                            // Only launch failures (Win32Exception) are logged here before being
                            // rethrown. Other exceptions leave the method without this log line.
                            throw;
                        }
                    }
                    else
                    {
                        log(String.Format(CultureInfo.InvariantCulture, "Failed to register COM Starter. The file '{0}' does not exist.", newComStarterPath));
                    }
                }
                else
                {
                    log("Failed to find Elteno.Dxp.exe for COM registration.");
                }
            }
            // Without a starter path, no module is removed.
            if (string.IsNullOrEmpty(starterExePath))
            {
                return;
            }
            // Stays 0.0 if the version cannot be read, which puts the code on the legacy path
            // below.
            var currentStarterVersion = new Version(0,0);
            try
            {
                currentStarterVersion = AssemblyName.GetAssemblyName(starterExePath).Version;
                log("Current starter version is " + currentStarterVersion + ".");
            }
            catch (Exception ex)
            {
                log(String.Format(CultureInfo.InvariantCulture, "Couldn't determine starter version. {0}", ex.ToString()));
            }
            ModuleReferenceCollection modulesInUse = null;
            // Legacy starters don't have a mechanism for ignoring unused modules, so just remove modules with new ids.
            if (currentStarterVersion.Major < 6)
            {
                var winners = new Dictionary<Guid, ClientModule>();
                var modules = ClientModuleCollection.GetAllModules(moduleFolders);
                foreach (var module in modules)
                {
                    if (winners.TryGetValue(module.Id, out var winner))
                    {
                        if (module.Version > winner.Version)
                        {
                            winners[module.Id] = module;            
                        }
                    }
                    else
                    {
                        winners[module.Id] = module;
                    }
                }
                // References are built from the winners' id, name and version, so the Contains
                // check below matches exact versions only.
                modulesInUse = new ModuleReferenceCollection();
                foreach (var winner in winners.Values)
                {
                    modulesInUse.Add(new ModuleReference(winner.Id, winner.Name, winner.Version));
                }
            }
            // Starter version 6.0+ use a ModulesInUse.xml file that says which modules are in use.
            else if (string.IsNullOrEmpty(modulesInUsePath) == false)
            {
                modulesInUse = ModuleReferenceCollection.ReadFromFile(modulesInUsePath);
            }

            // Lists the modules again, after installation, so the newly installed modules are
            // checked too.
            var installedLibraryFolders = ClientModuleCollection.GetAllModules(moduleFolders);
            foreach (var installedModule in installedLibraryFolders)
            {
                if (modulesInUse != null)
                {
                    // A module is removed unless its exact id and version pair is listed as in
                    // use.
                    if (modulesInUse.Contains(installedModule.Id, installedModule.Version) == false)
                    {
                        log(String.Format(CultureInfo.InvariantCulture, "  Removing unused module {0}, version {1}.", installedModule.Name, installedModule.Version.ToString()));
                        DeleteModulesFolder(installedModule.FolderPath.RewriteForLongPathSupport());
                    }
                }
            }
        }

        /// <summary>
        /// Deletes recursively and ignores IO and access errors, so cleanup never aborts the
        /// install. Any other exception type still propagates.
        /// </summary>
        private static void DeleteModulesFolder(string path)
        {
            try
            {
                Directory.Delete(path, true);
            }
            catch (IOException)
            {
                // Ignore if we can't delete it. Temp file cleaner will eventually remove it.
            }
            catch (UnauthorizedAccessException)
            {
                // Ignore if we can't delete it. Temp file cleaner will eventually remove it.
            }
        }

        /// <summary>
        /// Deletes every folder recorded during extraction, in order. Folders already deleted after
        /// a failed attempt are simply attempted again.
        /// </summary>
        private static void RevertInstallation(
            List<string> installedModuleFolders,
            LogDelegate log)
        {
            foreach (var moduleFolder in installedModuleFolders)
            {
                log(String.Format(CultureInfo.InvariantCulture, "  Reverting installed module {0}.", moduleFolder));
                DeleteModulesFolder(moduleFolder);
            }
        }

        /// <summary>
        /// Deploys an image under a name that gets a higher serial than any existing copy. The
        /// template "name.splash.png", with a highest existing serial of 3, gives
        /// "name.splash.4.png". The file goes to the parent of the target folder.
        /// </summary>
        private static void CopyCobrandingImage(LogDelegate log, String imagePath, IEnumerable<String> moduleFolders,
            String targetFolderPath, String destFileNameTemplate)
        {
            var imageNameParts = destFileNameTemplate.Split('.');
            // With no matching file found, the serial is 0, so the first copy gets serial 1.
            var currentSerial = GetCurrentCobrandingImageSerial(imageNameParts, moduleFolders);

            StringBuilder destFileNameBuilder = new StringBuilder();
            // Keeps every dot-separated part except the extension, then inserts the serial before
            // the extension.
            for (int ix = 0; ix < imageNameParts.Length - 1; ix++)
            {
                destFileNameBuilder.Append(imageNameParts[ix]);
                destFileNameBuilder.Append(".");
            }
            destFileNameBuilder.Append((currentSerial + 1).ToString());
            destFileNameBuilder.Append(".");
            destFileNameBuilder.Append(imageNameParts[imageNameParts.Length - 1]);

            var destFileName = destFileNameBuilder.ToString();
            var dxpInstallationPath = Path.GetDirectoryName(targetFolderPath);
            log("Destination file name is " + destFileName + ".");

            // Check for other files matching new format and remove them.
            RemoveUnusedCobrandingImages(imageNameParts, moduleFolders);

            try
            {
                log("Deploying banner file.");
                // File.Copy without overwrite. If the file already exists, the IOException is
                // caught and only logged.
                System.IO.File.Copy(imagePath, Path.Combine(dxpInstallationPath, destFileName));
            }
            catch (System.IO.FileNotFoundException exception)
            {
                log(String.Format(CultureInfo.InvariantCulture, "Exception occurred. {0}", exception.ToString()));
            }
            catch (System.IO.IOException exception)
            {
                log(String.Format(CultureInfo.InvariantCulture, "Exception occurred. {0}", exception.ToString()));
            }
            catch (System.UnauthorizedAccessException exception)
            {
                log(String.Format(CultureInfo.InvariantCulture, "Exception occurred. {0}", exception.ToString()));
            }
        }


        /// <summary>
        /// Finds the highest serial among files matching the template in the parent of each module
        /// folder. It returns 0 when none match or none of those folders exist.
        /// </summary>
        private static int GetCurrentCobrandingImageSerial(string[] imageNameParts, IEnumerable<string> moduleFolders)
        {
            string searchString = GetSearchString(imageNameParts);
            var regex = GetRegexString(imageNameParts);
            var currentSerial = 0;

            foreach (var moduleFolder in moduleFolders)
            {
                // Path.Combine with ".." gives the parent of the module folder without resolving
                // it. Directory APIs resolve it when they are called.
                var dxpInstallationPath = Path.Combine(moduleFolder, "..");
                if (Directory.Exists(dxpInstallationPath))
                {
                    var dxppfiles = Directory.GetFiles(dxpInstallationPath, searchString, System.IO.SearchOption.TopDirectoryOnly);
                    foreach (var dxppfile in dxppfiles)
                    {
                        // The regex is tested against the full path and is not anchored, so group
                        // 1 holds the digits between the template prefix and the extension.
                        var match = regex.Match(dxppfile);
                        if (match.Success)
                        {
                            // Use invariant culture to avoid using comma for decimal.
                            var serial = Int32.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                            if (serial > currentSerial)
                            {
                                currentSerial = serial;
                            }
                        }
                    }
                }
            }
            return currentSerial;
        }

        /// <summary>
        /// Remove any matching cobranding image files from any other installation.
        /// </summary>
        private static void RemoveUnusedCobrandingImages(String[] fileNameParts, IEnumerable<String> moduleFolders)
        {
            string searchString = GetSearchString(fileNameParts);
            var regex = GetRegexString(fileNameParts);

            foreach (var moduleFolder in moduleFolders)
            {
                var dxpInstallationPath = Path.Combine(moduleFolder, "..");
                if (Directory.Exists(dxpInstallationPath))
                {
                    var files = Directory.GetFiles(dxpInstallationPath, searchString, System.IO.SearchOption.TopDirectoryOnly);
                    foreach (var file in files)
                    {
                        if (regex.Match(file).Success)
                        {
                            try
                            {
                                // GetFiles already returns full paths, and Path.Combine returns
                                // the second argument when that argument is rooted.
                                System.IO.File.Delete(Path.Combine(dxpInstallationPath, file));
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                                // Ignore.
                            }
                            catch (System.IO.IOException)
                            {
                                // Ignore.
                            }
                            catch (System.UnauthorizedAccessException)
                            {
                                // Ignore.
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a case-insensitive pattern with the serial captured as group 1. "name.splash.png"
        /// becomes name\.splash\.(\d+)\.png. Only the separators are escaped, not the parts
        /// themselves.
        /// </summary>
        private static Regex GetRegexString(string[] fileNameParts)
        {
            StringBuilder builder = new StringBuilder();
            for (int ix = 0; ix < fileNameParts.Length - 1; ix++)
            {
                builder.Append(fileNameParts[ix]);
                builder.Append("\\.");
            }
            builder.Append("(\\d+)");
            builder.Append("\\.");
            builder.Append(fileNameParts[fileNameParts.Length - 1]);

            return new Regex(builder.ToString(), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Builds the wildcard for Directory.GetFiles: "name.splash.png" becomes
        /// "name.splash.*.png". The regex then filters out names whose wildcard part is not all
        /// digits.
        /// </summary>
        private static String GetSearchString(string[] fileNameParts)
        {
            StringBuilder builder = new StringBuilder();
            for (int ix = 0; ix < fileNameParts.Length - 1; ix++)
            {
                builder.Append(fileNameParts[ix]);
                builder.Append(".");
            }
            builder.Append("*.");
            builder.Append(fileNameParts[fileNameParts.Length - 1]);

            return builder.ToString();
        }

        /// <summary>
        /// Appends _1, _2 and so on until no directory exists. "Core_1.2" taken gives "Core_1.2_1",
        /// and if that is taken too, "Core_1.2_2". Only directories are checked, not files.
        /// </summary>
        private static String MakeUniqueFolderName(String basePath, String baseName)
        {
            int noOfTrys = 0;
            var path = Path.Combine(basePath, baseName);
            while (Directory.Exists(path))
            {
                // Use invariant culture to avoid ending up with a module folder name having a comma.
                path = Path.Combine(basePath, baseName + "_" + (++noOfTrys).ToString(CultureInfo.InvariantCulture));
            }
            return path;
        }

#region Determine if os is 64 bit

        /// <summary>
        /// P/Invoke declarations for reading the native processor architecture. The two constants
        /// are the architecture codes that count as 64-bit.
        /// </summary>
        private static class NativeMethods
        {
            internal const ushort ProcessorArchitectureIa64 = 6;
            internal const ushort ProcessorArchitectureAmd64 = 9;

            [DllImport("kernel32.dll")]
            internal static extern void GetNativeSystemInfo(ref SystemInfo systemInfo);

            /// <summary>
            /// Fields in the sequential layout GetNativeSystemInfo fills in. The order and types
            /// must stay as they are, or the native call writes values into the wrong fields.
            /// </summary>
            internal struct SystemInfo
            {
                public ushort processorArchitecture;
                public ushort reserved;
                public uint pageSize;
                public IntPtr minimumApplicationAddress;
                public IntPtr maximumApplicationAddress;
                public UIntPtr activeProcessorMask;
                public uint numberOfProcessors;
                public uint processorType;
                public uint allocationGranularity;
                public ushort processorLevel;
                public ushort processorRevision;
            }
        }

        /// <summary>
        /// GetNativeSystemInfo reports the operating system's architecture even when this process
        /// runs as 32-bit. AMD64 and IA64 count as 64-bit, and everything else counts as 32-bit.
        /// </summary>
        private static Boolean IsOs64Bit()
        {
            var systemInfo = new NativeMethods.SystemInfo();
            NativeMethods.GetNativeSystemInfo(ref systemInfo);

            var archType = systemInfo.processorArchitecture;

            if (archType == NativeMethods.ProcessorArchitectureAmd64
                || archType == NativeMethods.ProcessorArchitectureIa64)
            {
                return true;
            }
            return false;
        }
#endregion Determine if os is 64 bit

    }
}
