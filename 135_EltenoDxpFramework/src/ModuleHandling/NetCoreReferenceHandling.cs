/*
 * Finds the installed .NET shared runtimes and lists their assembly names for use as module
 * references. ListNetCoreSystemDlls runs `dotnet --info`, and ParseNetCoreInfoForInstallation
 * takes the shared-framework folder and runtime version from its output. MatchAvailable then picks
 * a version subfolder under Microsoft.NETCore.App or Microsoft.AspNetCore.App, and every .dll
 * below that subfolder is returned. AddNetCoreReferences does this for ASP.NET Core and then for
 * NETCore. A missing dotnet host or no compatible version ends in an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using static Elteno.Dxp.Internal.Utilities.DotNetRuntime;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    internal static class NetCoreReferenceHandling
    {
        public static List<string> AddNetCoreReferences(out List<string> dependencyPaths)
        {
            var result = new List<string>();
            dependencyPaths = new List<string>();

            string netCoreFolder;
            SemanticVersion version;
            // Only file names are kept, so ".../6.0.5/System.Text.Json.dll" becomes
            // "System.Text.Json"; a name present in both frameworks is added twice.
            foreach (var dotNetCoreDll in ListNetCoreSystemDlls(NetCoreLibrary.AspNetCore, out netCoreFolder, out version))
            {
                result.Add(Path.GetFileNameWithoutExtension(dotNetCoreDll));
            }

            // Only the versioned ASP.NET Core folder is added, e.g.
            // "<shared>/Microsoft.AspNetCore.App/6.0.5", read from the first call's out values
            // before the second call overwrites them.
            dependencyPaths.Add(Path.Combine(netCoreFolder, version.ToString()));

            foreach (var dotNetCoreDll in ListNetCoreSystemDlls(NetCoreLibrary.NetCore, out netCoreFolder, out version))
            {
                result.Add(Path.GetFileNameWithoutExtension(dotNetCoreDll));
            }

            return result;
        }

        internal static List<string> ListNetCoreSystemDlls(NetCoreLibrary netCoreLibrary, out string runtimeFolder, out SemanticVersion version)
        {
            // The path lookup helpers set this as a side effect, and MatchAvailable reads it
            // afterwards, so GetPathToNetCoreInstallationFolder must run first.
            SemanticVersion executingVersion;

            bool RunningNetFramework()
            {
                return true;
            }

            string GetPathToNetCoreInstallationFolder()
            {
                if (RunningNetFramework())
                {
                    return GetNetCorePathIndirectly();
                }
                else
                {
                    foreach (var assemblyInRuntime in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (assemblyInRuntime.FullName.StartsWithOrdinal("System.Runtime,"))
                        {
                            var netRuntimeFolder = Path.GetDirectoryName(assemblyInRuntime.Location);
                            executingVersion = SemanticVersion.Create(Path.GetFileName(netRuntimeFolder));
                            return Path.GetDirectoryName(Path.GetDirectoryName(netRuntimeFolder));
                        }
                    }

                    executingVersion = null;
                    return null;
                }
            }

            string GetNetCorePathIndirectly()
            {
                executingVersion = null;

                var process = new Process();
                process.StartInfo = new ProcessStartInfo("dotnet", "--info") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true };

                try
                {
                    var processStartResult = process.Start();
                    if (!processStartResult)
                    {
                        return null;
                    }

                    // Standard output is read to the end before WaitForExit, so a child that fills
                    // the pipe buffer cannot block waiting for a reader.
                    string dotnetInfo = process.StandardOutput.ReadToEnd();

                    process.WaitForExit();

                    return ParseNetCoreInfoForInstallation(dotnetInfo, out executingVersion);
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // A Win32Exception, e.g. when no `dotnet` executable can be started, yields
                    // null, which the caller turns into an ArgumentException.
                    return null;
                }
            }

            SemanticVersion MatchAvailable(SemanticVersion sv, string folderWithRuntimes)
            {
                var allVersions = Directory.GetDirectories(folderWithRuntimes).Select(Path.GetFileName).Select(SemanticVersion.Create).Where(rv => rv.IsCompatible(sv));

                SemanticVersion curr = null;
                foreach (SemanticVersion v in allVersions)
                {
                    // An exact match returns at once; otherwise the highest compatible version by
                    // SemanticVersionTuple wins, e.g. requested 6.0.0 with compatible folders
                    // 6.0.5 and 6.0.12 gives 6.0.12.
                    if (v == sv)
                    {
                        return v;
                    }
                    if (curr == null || v.SemanticVersionTuple.CompareTo(curr.SemanticVersionTuple) > 0)
                    {
                        curr = v;
                    }
                }

                if (curr == null)
                {
                    throw new ArgumentException(String.Format("No matching versions available for {0}", sv));
                }

                return curr;
            }

            List<string> GetAllDllFilesInFolder(string folderPath)
            {
                var result = new List<string>();
                // .dlls are either in the folder itself or in "Lib\[dotnet framework version]\*.dll"
                result.AddRange(Directory.GetFiles(folderPath, "*.dll", SearchOption.AllDirectories));
                return result;
            }

            var pathToRuntimes = GetPathToNetCoreInstallationFolder();
            if (pathToRuntimes == null)
            {
                throw new ArgumentException("At least " + ProductConstants.NetCoreBinFolderName + " needs to be installed");
            }

            // Any value other than NetCore selects the ASP.NET Core folder.
            string microsoftRuntime = netCoreLibrary == NetCoreLibrary.NetCore ? "Microsoft.NETCore.App" : "Microsoft.AspNetCore.App";

            runtimeFolder = Path.Combine(pathToRuntimes, microsoftRuntime);

            version = MatchAvailable(executingVersion, runtimeFolder);

            // E.g. "<shared>/Microsoft.NETCore.App/6.0.5", searched including subfolders.
            return GetAllDllFilesInFolder(Path.Combine(runtimeFolder, version.ToString()));
        }

        private static IEnumerable<AssemblyBinding> GetAssemblyBindingsForAssemblies(IEnumerable<string> fileList)
        {
            var assemblyBindings = new List<AssemblyBinding>();
            Parallel.ForEach(fileList, (assemblyPath, _) =>
            {
                try
                {
                    var name = System.Reflection.AssemblyName.GetAssemblyName(assemblyPath);
                    var assemblyBinding = new AssemblyBinding(Path.GetFileName(assemblyPath), "#.0.0.0", "#.*.*.*");
                    lock (assemblyBindings)
                    {
                        assemblyBindings.Add(assemblyBinding);
                    }
                }
                catch (Exception)
                {
                }
            });
            return assemblyBindings;
        }

        /// <summary>
        /// Scans `dotnet --info` lines such as "Microsoft.NETCore.App 6.0.5
        /// [C:\dotnet\shared\Microsoft.NETCore.App]", and returns null when no version starts with
        /// ProductConstants.NetCoreVersion.
        /// </summary>
        internal static string ParseNetCoreInfoForInstallation(string text, out SemanticVersion executingVersion)
        {
            executingVersion = null;

            string pathToInstallation = null;
            var versionToMatch = ProductConstants.NetCoreVersion;
            var bestMatch = new Version(0, 0, 0, 0);
            bool previewAlreadyMatched = false;
            using (var sr = new StringReader(text))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.StartsWith("Microsoft.NETCore.App", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var splittedLine = line.Split(' ');
                        if (splittedLine.Length > 3)
                        {
                            // We found the tricky situation where the [component] string contains spaces, so create a new split
                            splittedLine = new[] { splittedLine[0], splittedLine[1], String.Join(" ", splittedLine.Skip(2).Take(splittedLine.Length - 2)) };
                        }
                        if (splittedLine[1].StartsWithOrdinal(versionToMatch))
                        {
                            // "6.0.0-rc.1" splits into "6", "0", "0-rc", "1", and splitting the
                            // third part on '-' gives patch 0 and marks a preview. Fewer than
                            // three dot parts, or non-numeric parts, throw.
                            var versionSplit = splittedLine[1].Split('.');
                            var previewSplit = versionSplit[2].Split('-');
                            var currentVersion = new Version(int.Parse(versionSplit[0]), int.Parse(versionSplit[1]), int.Parse(previewSplit[0]));
                            // A newer version always wins. An equal one replaces the stored match
                            // only if that match was a preview, so "6.0.0-rc.1" followed by
                            // "6.0.0" ends on the release, while "6.0.0" followed by "6.0.0-rc.1"
                            // keeps the release.
                            if (currentVersion > bestMatch || (currentVersion == bestMatch && previewAlreadyMatched))
                            {
                                bestMatch = currentVersion;
                                //A version that is not a preview version should not use a dotnet version that is a preview
                                previewAlreadyMatched = previewSplit.Length > 1;
                                // Strips the brackets and takes the parent, so
                                // "[C:\dotnet\shared\Microsoft.NETCore.App]" gives
                                // "C:\dotnet\shared".
                                pathToInstallation = Path.GetDirectoryName(splittedLine[2].TrimStart('[').TrimEnd(']'));
                                // The preview suffix is dropped, so the result is e.g. "6.0.0".
                                executingVersion = SemanticVersion.Create(currentVersion.ToString());
                            }
                        }
                    }
                }

                return pathToInstallation;
            }
        }
    }
}
