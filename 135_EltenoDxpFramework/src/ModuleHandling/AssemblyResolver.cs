/*
 * Resolves managed assemblies that the runtime cannot find by itself: it scans registered probing
 * folders for DLLs, indexes each readable assembly by simple name, and answers the AppDomain's
 * AssemblyResolve event from that index. StartResolving runs the first scan, seeds a full-name
 * cache with assemblies already loaded (unless configured for reflection) and subscribes the
 * handler; folders added after that are scanned at once. A request goes to the cache first, then
 * filters the indexed candidates by exact name, culture, the chosen MatchingStrategy and any
 * configured bindings, preferring candidates outside the implicit resolve folders. The chosen file
 * is loaded through AssemblyFromPathLoader and cached under the requested name; an unresolved name
 * is cached as null and logged, unless it is listed as a referenced file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// All state is per instance, but the handler attaches to the process-wide
    /// AppDomain.CurrentDomain.AssemblyResolve event.
    /// </summary>
    internal class AssemblyResolver
    {
        /// <summary>
        /// Set only by ConfigureForReflection; it turns off the platform filter, the
        /// complementary-file check and cache seeding, and lets the first configured binding pick
        /// between candidates.
        /// </summary>
        private bool configuredForReflection;
        /// <summary>
        /// Becomes true in StartResolving and is not reset by UnRegister; while true,
        /// AddProbingPath scans a new folder immediately.
        /// </summary>
        private bool isResolving;
        /// <summary>
        /// Each entry is a folder plus whether its subfolders are scanned too; Tuple equality is by
        /// value, so a repeated pair is ignored.
        /// </summary>
        private readonly List<Tuple<string, bool>> probingPaths;
        /// <summary>
        /// Configured bindings grouped by simple assembly name; they steer version choice under the
        /// binding-based strategies.
        /// </summary>
        private readonly Dictionary<string, HashSet<AssemblyBinding>> assemblyBindings;
        /// <summary>
        /// Simple names whose failed resolution returns null without being cached or logged, so
        /// they are tried again on the next request.
        /// </summary>
        private readonly HashSet<string> referencedFiles;
        /// <summary>
        /// Folders normalized without a trailing separator; candidates found directly in them are
        /// only a fallback when no other folder yields a match.
        /// </summary>
        private readonly HashSet<string> implicitResolvePaths;
        private readonly HashSet<string> referencedFilesInOtherPackage;
        /// <summary>
        /// Every scanned DLL, grouped by simple name; parallel scans write it, so all access goes
        /// through a lock on the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, List<AssemblyBinding>> codeAssembliesInResolvePaths;
        /// <summary>
        /// Maps a requested full name to the loaded assembly, or to null after a failed search, so
        /// repeated failures skip the search.
        /// </summary>
        private readonly Dictionary<string, Assembly> assemblyResolveCache;
        /// <summary>
        /// Default loaders are Assembly.Load and Assembly.LoadFrom; resolution itself loads only
        /// through the path loader.
        /// </summary>
        public delegate Assembly LoadAssemblyFromName(AssemblyName assemblyName);
        public delegate Assembly LoadAssemblyFromPath(string path);
        /// <summary>
        /// ExactMatch accepts only identical full names; the version strategies add to that when no
        /// exact file exists, and the binding strategies consult assemblyBindings for the requested
        /// name.
        /// </summary>
        public enum MatchingStrategy
        {
            ExactMatch,
            UseAssemblyBinding,
            ClosestHigherVersion,
            HighestVersion,
            AssemblyBindingOrClosestHigherVersion,
            AssemblyBindingAcceptMissingVersion
        }
        /// <summary>
        /// Read on every request, so changing it affects later lookups, but results already in the
        /// cache remain.
        /// </summary>
        public MatchingStrategy AssemblyResolveMatchingStrategy { get; set; }

        /// <summary>
        /// Maps a simple assembly name to a native file that must sit in the same folder for the
        /// assembly to be indexed at runtime; it stays empty on platforms other than Linux and
        /// Windows.
        /// </summary>
        private static readonly Dictionary<string, string> complementaryFileToAssembly;

        public LoadAssemblyFromPath AssemblyFromPathLoader { get; private set; }

        public LoadAssemblyFromName AssemblyFromNameLoader { get; private set; }

        /// <summary>
        /// When null no log is written; otherwise each unresolved request appends a short block to
        /// this file.
        /// </summary>
        public string ErrorLogFile { get; set; }

        /// <summary>
        /// When true, candidates whose full name starts with the framework's own name prefix are
        /// accepted only as exact matches.
        /// </summary>
        public bool ExactMatchForEltenoAssemblies { get; set; }

        public IntendedPlatform IntendedPlatform { get; set; }

        /// <summary>
        /// Runs once per process, so the native file names reflect the OS the process runs on.
        /// </summary>
        static AssemblyResolver()
        {
            complementaryFileToAssembly = new Dictionary<string, string>();
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                complementaryFileToAssembly.Add("SkiaSharp", "libSkiaSharp.so");
                complementaryFileToAssembly.Add("HarfBuzzSharp", "libHarfBuzzSharp.so");
                complementaryFileToAssembly.Add("Magick.NET-Q16-AnyCPU", "Magick.Native-Q16-x64.dll.so");
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                complementaryFileToAssembly.Add("SkiaSharp", "libSkiaSharp.dll");
                complementaryFileToAssembly.Add("HarfBuzzSharp", "libHarfBuzzSharp.dll");
                complementaryFileToAssembly.Add("Magick.NET-Q16-AnyCPU", "Magick.Native-Q16-x64.dll");
            }
        }

        /// <summary>
        /// Nothing is scanned or subscribed here; callers add probing paths and then call
        /// StartResolving.
        /// </summary>
        public AssemblyResolver(MatchingStrategy matchingStrategy)
        {
            AssemblyFromPathLoader = Assembly.LoadFrom;
            AssemblyFromNameLoader = Assembly.Load;
            probingPaths = new List<Tuple<string, bool>>();
            assemblyResolveCache = new Dictionary<string, Assembly>();

            assemblyBindings = new Dictionary<string, HashSet<AssemblyBinding>>();
            referencedFiles = new HashSet<string>();
            implicitResolvePaths = new HashSet<string>();
            referencedFilesInOtherPackage = new HashSet<string>();
            codeAssembliesInResolvePaths = new Dictionary<string, List<AssemblyBinding>>();
            AssemblyResolveMatchingStrategy = matchingStrategy;
            IntendedPlatform = IntendedPlatform.Windows;
        }

        /// <summary>
        /// Call before StartResolving: the flag is read during scanning and decides whether the
        /// cache is seeded. LoadFile loads the exact file at the given path.
        /// </summary>
        public void ConfigureForReflection()
        {
            configuredForReflection = true;
            AssemblyFromPathLoader = Assembly.LoadFile;
        }

        /// <summary>
        /// Order matters: the scan fills the index before the handler is subscribed, and
        /// isResolving is set last so later probing paths are scanned on their own.
        /// </summary>
        public void StartResolving()
        {
            LoadAllAssemblies(probingPaths);
            if (!configuredForReflection)
            {
                // Using the AssemblyResolveCache speeds up things,
                // but only if the AssemblyResolveCache is seeded
                // with loaded assemblies.
                var curAssemblies = AppDomain.CurrentDomain.GetAssemblies();
                // Assemblies sharing a full name keep the first one enumerated.
                foreach (var assembly in curAssemblies)
                {
                    if (!assemblyResolveCache.ContainsKey(assembly.FullName))
                        assemblyResolveCache.Add(assembly.FullName, assembly);
                }
            }

            // Enable adds this same handler again, so StartResolving followed by Enable without
            // Disable leaves it subscribed twice.
            AppDomain.CurrentDomain.AssemblyResolve += AppDomainOnAssemblyResolve;
            isResolving = true;
        }

        /// <summary>
        /// A path that does not exist at call time is dropped silently and not checked again later.
        /// </summary>
        public void AddProbingPath(string path, bool searchSubFolders)
        {
            var newProbingPath = new Tuple<string, bool>(path, searchSubFolders);
            if (!probingPaths.Contains(newProbingPath) && Directory.Exists(path))
            {
                probingPaths.Add(newProbingPath);
                if (isResolving)
                {
                    var newProbingPaths = new List<Tuple<string, bool>> { newProbingPath };
                    LoadAllAssemblies(newProbingPaths);
                }
            }
        }

        /// <summary>
        /// Bindings are keyed by AssemblyName.Name. A binding equal to one already stored throws,
        /// and bindings added earlier in the same call remain.
        /// </summary>
        public void AddAssemblyBindings(IEnumerable<AssemblyBinding> assemblyBindings)
        {
            foreach (var assemblyBindingToAdd in assemblyBindings)
            {
                var name = assemblyBindingToAdd.AssemblyName.Name;
                if (!this.assemblyBindings.TryGetValue(name, out var assemblyBindingsForName))
                {
                    assemblyBindingsForName = new HashSet<AssemblyBinding>();
                    this.assemblyBindings.Add(name, assemblyBindingsForName);
                }
                // Make sure we don't try to add the same AssemblyBinding multiple times
                if (assemblyBindingsForName.Contains(assemblyBindingToAdd))
                {
                    throw new ArgumentException("An AssemblyBinding already exists.", name);
                }
                assemblyBindingsForName.Add(assemblyBindingToAdd);
            }
        }

        public void AddReferencedFiles(IEnumerable<string> fileNames)
        {
            foreach (var fileName in fileNames)
            {
                referencedFiles.Add(fileName);
            }
        }

        public void AddImplicitResolvePaths(IEnumerable<string> implicitResolvePaths)
        {
            foreach (var folder in implicitResolvePaths)
            {
                // Combining with a dummy file name and taking its directory strips any trailing
                // separator, e.g. both "C:\x\" and "C:\x" become "C:\x", matching
                // Path.GetDirectoryName of a scanned file's location.
                this.implicitResolvePaths.Add(Path.GetDirectoryName(Path.Combine(folder, "a.b")));
            }
        }

        public void AddReferencedFilesInOtherPackages(IEnumerable<string> fileNames)
        {
            foreach (var fileName in fileNames)
            {
                referencedFilesInOtherPackage.Add(fileName);
            }
        }

        /// <summary>
        /// Only detaches the handler; the index, bindings and cache remain, so Enable restores
        /// resolution as it was.
        /// </summary>
        public void Disable()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= AppDomainOnAssemblyResolve;
        }

        public void Enable()
        {
            AppDomain.CurrentDomain.AssemblyResolve += AppDomainOnAssemblyResolve;
        }

        /// <summary>
        /// Leaves the index and the cache in place, so a later Enable still resolves from files
        /// already scanned.
        /// </summary>
        public void UnRegister()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= AppDomainOnAssemblyResolve;
            probingPaths.Clear();
        }

        public bool IsSpecifiedReferencedFile(string fileName)
        {
            return referencedFiles.Contains(fileName);
        }

        public bool IsSpecifiedReferencedFileInOtherPackage(string fileName)
        {
            return referencedFilesInOtherPackage.Contains(fileName);
        }

        /// <summary>
        /// Drops positive and negative entries alike, so names that failed earlier are searched
        /// again.
        /// </summary>
        public void ClearAssemblyResolveCache()
        {
            assemblyResolveCache.Clear();
        }

        /// <summary>
        /// Any exception for one probing path is swallowed and the rest are still scanned; a
        /// failure can leave that path partly indexed.
        /// </summary>
        private void LoadAllAssemblies(List<Tuple<string, bool>> probingPaths)
        {
            var platform = IntendedPlatform.MyPlatform;

            foreach (var probingPath in probingPaths)
            {
                try
                {
                    LoadAssemblies(probingPath.Item1, platform, SearchOption.TopDirectoryOnly);
                    if (probingPath.Item2)
                    {
                        // The path's own folder is scanned top-level only, while each direct
                        // subfolder is scanned recursively in parallel, so every subfolder gets
                        // its own platform check.
                        Parallel.ForEach(Directory.GetDirectories(probingPath.Item1), (folderPath, _) =>
                        {
                            LoadAssemblies(folderPath, platform, SearchOption.AllDirectories);
                        });
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Indexes every managed DLL under path without loading it, recording its AssemblyName and
        /// absolute location.
        /// </summary>
        private void LoadAssemblies(string path, IntendedPlatform myPlatform, SearchOption searchOption)
        {
            if (!Directory.Exists(path))
                return;

            // A folder whose module targets another platform is skipped whole, including
            // everything under it; in reflection mode the check is not made.
            var clientModule = ClientModule.TryLoadClientModule(path);
            if (clientModule != null && !configuredForReflection)
            {
                if (!myPlatform.Includes(clientModule.IntendedPlatform))
                {
                    return;
                }
            }

            // Files are handled in parallel, so only the locked block below touches shared state.
            Parallel.ForEach(Directory.GetFiles(path, "*.dll", searchOption), (assemblyPath, _) =>
            {
                // Files listed by name in KnownNativeDlls are skipped before their headers are
                // read.
                if (KnownNativeDlls.Dlls.Contains(Path.GetFileName(assemblyPath))) return;

                try
                {
                    // GetFiles returns paths built from the given folder, so a relative folder
                    // yields relative paths; these become absolute against the current directory.
                    if (!Path.IsPathRooted(assemblyPath))
                    {
                        assemblyPath = Path.Combine(Environment.CurrentDirectory, assemblyPath);
                    }
                    // Reads only the assembly identity; a native or unreadable DLL throws here and
                    // is skipped by the empty catch.
                    var name = AssemblyName.GetAssemblyName(assemblyPath);
                    var keep = true;
                    string complementaryFile;
                    // If at runtime (i.e. not during installation) the assemblies need complementary file to work, check if file exists. Otherwise skip by setting keep = false
                    if (complementaryFileToAssembly.TryGetValue(name.Name, out complementaryFile) && !configuredForReflection)
                    {
                        if (!File.Exists(Path.Combine(Path.GetDirectoryName(assemblyPath), complementaryFile)))
                        {
                            keep = false;
                        }
                    }

                    if (keep)
                    {
                        // The same file reached through overlapping probing paths is added again
                        // as a separate entry.
                        lock (codeAssembliesInResolvePaths)
                        {
                            if (!codeAssembliesInResolvePaths.TryGetValue(name.Name, out var bindingsForDll))
                            {
                                bindingsForDll = new List<AssemblyBinding>();
                                codeAssembliesInResolvePaths.Add(name.Name, bindingsForDll);
                            }

                            bindingsForDll.Add(new AssemblyBinding(name, assemblyPath));
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Despite the name, this runs the full resolution, so a miss in the cache can load a file
        /// and add cache entries.
        /// </summary>
        public Assembly GetAssemblyFromCache(AssemblyName assemblyName)
        {
            var result = TryResolveAssemblyName(assemblyName);
            return result;
        }

        private Assembly AppDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var missingName = new AssemblyName(args.Name);
            var result = TryResolveAssemblyName(missingName);
            return result;
        }

        /// <summary>
        /// Returns the cached result, else the best candidate by strategy, else null; both locks
        /// are released before files are loaded.
        /// </summary>
        private Assembly TryResolveAssemblyName(AssemblyName missingName)
        {
            lock (assemblyResolveCache)
            {
                // A stored null counts as a hit, so a name that failed before returns null at
                // once.
                if (assemblyResolveCache.TryGetValue(missingName.FullName, out var result))
                {
                    return result;
                }
            }

            // Read under the same lock as the writes; the list is copied, since a scan started by
            // AddProbingPath may still add to it.
            List<AssemblyBinding> codeAssembliesWithTheRightNameInResolvePaths = null;
            lock (codeAssembliesInResolvePaths)
            {
                if (codeAssembliesInResolvePaths.TryGetValue(missingName.Name, out var bindings))
                    codeAssembliesWithTheRightNameInResolvePaths = bindings.ToList();
            }

            if (codeAssembliesWithTheRightNameInResolvePaths != null)
            {
                // Find the best match for the assembly that we look for.
                var matches = new HashSet<AssemblyBinding>();
                // matchesInCodeSearchFolder is a list we use if we can not find any best matches in
                // the install folder. This is used in case any one of the assemblies are placed
                // in the __code__ search folder.
                var matchesInCodeSearchFolder = new HashSet<AssemblyBinding>();
                bool foundExactMatch = false;

                // Bindings are looked up by simple name, so a binding applies to every requested
                // version of that name.
                var hasBinding = assemblyBindings.TryGetValue(missingName.Name, out var bindingsForName);

                foreach (var assemblyBindingToCheck in codeAssembliesWithTheRightNameInResolvePaths)
                {
                    // Only the candidate's immediate folder is compared, by exact string, against
                    // the normalized implicit paths.
                    var isInCodeSearchFolder = implicitResolvePaths.Contains(Path.GetDirectoryName(assemblyBindingToCheck.AssemblyLocation));
                    var currentMatches = isInCodeSearchFolder ? matchesInCodeSearchFolder : matches;

                    // Check if it is an exact match.
                    if (assemblyBindingToCheck.AssemblyName.FullName.Equals(missingName.FullName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Previous matches were not exact matches, so we clear matches first.
                        if (!foundExactMatch)
                        {
                            // While no exact match from a normal folder has been seen, an exact
                            // match empties its set, dropping version-based candidates added
                            // before it.
                            currentMatches.Clear();
                        }
                        // The flag stays false for exact matches from implicit folders, so one of
                        // those does not stop a later exact match from clearing its set.
                        foundExactMatch = !isInCodeSearchFolder;
                        currentMatches.Add(assemblyBindingToCheck);
                        continue;
                    }

                    // Exact match strategy can skip nonexisting assemblies.
                    if (AssemblyResolveMatchingStrategy == MatchingStrategy.ExactMatch)
                        continue;

                    // Skip further searching if we do not want Elteno assemblies to be taken from other locations.
                    if (ExactMatchForEltenoAssemblies && assemblyBindingToCheck.AssemblyName.FullName.StartsWith("Elteno.Dxp", StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Only the neutral part of each culture is compared, e.g. requested "de-DE"
                    // matches a candidate with culture "de"; a null culture becomes an empty
                    // string.
                    var missingNameCultureIfAny = missingName.CultureName == null ? string.Empty : missingName.CultureName.Split('-')[0];
                    var assemblyNameCultureIfAny = assemblyBindingToCheck.AssemblyName.CultureName == null ? string.Empty : assemblyBindingToCheck.AssemblyName.CultureName.Split('-')[0];
                    // If found assembly is close enough to missing assembly, consider them for
                    // being added to matches list.
                    if (missingName.Name == assemblyBindingToCheck.AssemblyName.Name &&
                        string.Compare(missingNameCultureIfAny, assemblyNameCultureIfAny, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // These three strategies evaluate configured bindings; the others fall
                        // through to plain version comparison below.
                        if (AssemblyResolveMatchingStrategy == MatchingStrategy.UseAssemblyBinding ||
                            AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingOrClosestHigherVersion ||
                            AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingAcceptMissingVersion)
                        {
                            // Without a binding only AssemblyBindingOrClosestHigherVersion goes
                            // on; UseAssemblyBinding and AssemblyBindingAcceptMissingVersion then
                            // accept nothing but exact matches.
                            if (hasBinding)
                            {
                                var possibleClosestMatches = new HashSet<AssemblyBinding>();
                                // Counts how many configured bindings accepted this candidate; the
                                // pinned-version fallback below is used only when none did.
                                var bestMatchesBeforeApplyingAssemblyBindingCompatiblilityTest = 0;
                                foreach (var assemblyBindingFromConfig in bindingsForName)
                                {
                                    var oldAssemblyBinding = assemblyBindingFromConfig;
                                    // A partially defined binding keeps just its version range and
                                    // is rebuilt around this candidate's name and location before
                                    // testing.
                                    if (oldAssemblyBinding.IsPartiallyDefined)
                                        oldAssemblyBinding = new AssemblyBinding(assemblyBindingToCheck.AssemblyName.FullName,
                                            assemblyBindingToCheck.AssemblyLocation, oldAssemblyBinding.MinVersionString,
                                            oldAssemblyBinding.MaxVersionString, false, false, false);

                                    // A requested name without a public key token is accepted by
                                    // every binding, skipping IsCompatibleWith.
                                    if (IsUnsigned(missingName) || oldAssemblyBinding.IsCompatibleWith(missingName))
                                    {
                                        if (currentMatches.Count != 0)
                                        {
                                            // Once the set is non-empty, the binding's version
                                            // must beat or equal the first stored candidate's
                                            // version relative to the requested one; a missing
                                            // request version counts as 0.0.0.0.
                                            if (!IsBetterOrSameVersionMatch(missingName.Version ?? new Version(0, 0, 0, 0),
                                                new AssemblyName(currentMatches.First().AssemblyName.FullName).Version,
                                                oldAssemblyBinding.AssemblyName.Version,
                                                out _))
                                                continue;
                                        }
                                        // Adding the same candidate for several bindings leaves
                                        // one entry in the set but raises the counter each time.
                                        currentMatches.Add(assemblyBindingToCheck);
                                        bestMatchesBeforeApplyingAssemblyBindingCompatiblilityTest++;
                                    }
                                    else if (
                                        AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingOrClosestHigherVersion &&
                                        oldAssemblyBinding.MinVersion == oldAssemblyBinding.MaxVersion &&
                                        (missingName.Version < oldAssemblyBinding.MaxVersion)
                                    )
                                    {
                                        // The configured binding itself is kept, not the scanned
                                        // candidate, so loading later uses the binding's own
                                        // location.
                                        possibleClosestMatches.Add(oldAssemblyBinding);
                                    }
                                }

                                if (bestMatchesBeforeApplyingAssemblyBindingCompatiblilityTest == 0 && possibleClosestMatches.Count > 0)
                                {
                                    foreach (var closestMatch in possibleClosestMatches)
                                    {
                                        currentMatches.Add(closestMatch);
                                    }
                                }

                                if (currentMatches.Count == 0 && AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingAcceptMissingVersion && missingName.Version == null)
                                {
                                    AddAssemblyIfBetterMatch(assemblyBindingToCheck, currentMatches, missingName.Version ?? new Version(0, 0, 0, 0));
                                }
                            }
                            else if (AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingOrClosestHigherVersion)
                            {
                                // With no binding configured this strategy behaves like
                                // ClosestHigherVersion.
                                AddAssemblyIfBetterMatch(assemblyBindingToCheck, currentMatches, missingName.Version ?? new Version(0, 0, 0, 0));
                            }
                        }
                        else
                        {
                            // Reached by ClosestHigherVersion and HighestVersion; ExactMatch never
                            // gets here.
                            AddAssemblyIfBetterMatch(assemblyBindingToCheck, currentMatches, missingName.Version ?? new Version(0, 0, 0, 0));
                        }
                    }
                }

                // Any matches in the normal search folder prevails. If there are none,
                // we use any matches in the "code" search folder if there are any.
                if (matches.Count == 0 && matchesInCodeSearchFolder.Count > 0)
                {
                    matches = matchesInCodeSearchFolder;
                }

                // An empty set means no candidate passed, and control falls through to the
                // not-found handling.
                if (matches.Count > 0)
                {
                    // If we intend to run in Reflection context and we have a binding for the current assembly
                    // always use the assembly specified in the binding. If the binding specifies a path to a non existing file we still try to load this file.

                    AssemblyBinding bestMatch = null;
                    // Both operands are plain booleans, so & gives the same result as &&.
                    if (configuredForReflection & hasBinding)
                    {
                        bestMatch = GetBestMatchingAssemblyBasedOnAssemblyBinding(matches, bindingsForName.First());
                    }
                    else
                    {
                        // Simply takes the first element the set enumerates.
                        bestMatch = GetBestMatchingAssemblyBasedOnPlatform(matches);
                    }

                    // Uri.LocalPath turns a file URI or absolute path into a local file path; a
                    // relative location throws here.
                    var loadedAssembly = AssemblyFromPathLoader(new Uri(bestMatch.AssemblyLocation).LocalPath);
                    // Caching under the requested full name lets the next request for it return
                    // without a search.
                    UpdateAssemblyResolveCache(missingName.FullName, loadedAssembly);
                    // Satellite assemblies are also cached under the neutral culture, e.g.
                    // "X.resources, Culture=de-DE" is stored again as "X.resources, Culture=de".
                    if (missingName.Name.EndsWith(".resources", StringComparison.InvariantCulture))
                    {
                        var cultureParts = missingName.CultureName.Split('-');
                        if (cultureParts.Length > 1)
                        {
                            // String.Replace changes every occurrence of the culture text within
                            // the full name, not only the Culture field.
                            var nameWithShortCultureName = missingName.FullName.Replace(missingName.CultureName, cultureParts[0]);
                            UpdateAssemblyResolveCache(nameWithShortCultureName, loadedAssembly);
                        }
                    }

                    return loadedAssembly;
                }
            }

            // Names listed as referenced files return null here before caching and logging, so
            // each later request repeats the search.
            if (referencedFiles.Contains(missingName.Name) || referencedFilesInOtherPackage.Contains(missingName.Name))
                return null;

            // Stores null so the cache check at the start answers future requests for this full
            // name without another search.
            UpdateAssemblyResolveCache(missingName.FullName, null);
            if (ErrorLogFile != null)
            {
                try
                {
                    // AppendText creates the file when absent; any I/O failure is swallowed, so
                    // logging never changes the returned result.
                    using (StreamWriter sw = File.AppendText(ErrorLogFile))
                    {
                        sw.WriteLine("AssemblyResolver: Could not resolve assembly.");
                        sw.WriteLine("Assembly: " + missingName.FullName);
                        sw.WriteLine($"AssemblyResolveStrategy: {AssemblyResolveMatchingStrategy}");
                        sw.WriteLine($"ConfiguredForReflection: {configuredForReflection}");
                        sw.Flush();
                    }
                }
                catch (Exception)
                {
                    // If this task fails there is nothing much to do.
                }
            }

            return null;
        }

        /// <summary>
        /// The first value stored for a name wins; a later call, even with a loaded assembly, does
        /// not replace an earlier null.
        /// </summary>
        private void UpdateAssemblyResolveCache(string name, Assembly assembly)
        {
            lock (assemblyResolveCache)
            {
                if (!assemblyResolveCache.ContainsKey(name))
                {
                    assemblyResolveCache.Add(name, assembly);
                }
            }
        }

        /// <summary>
        /// Returns whichever element the set enumerates first; no platform data is examined.
        /// </summary>
        private AssemblyBinding GetBestMatchingAssemblyBasedOnPlatform(HashSet<AssemblyBinding> assemblyBindings)
        {
            return assemblyBindings.First();
        }

        /// <summary>
        /// Picks the candidate whose full path equals the binding's location, case-insensitively,
        /// else falls back to the first enumerated candidate.
        /// </summary>
        private static AssemblyBinding GetBestMatchingAssemblyBasedOnAssemblyBinding(HashSet<AssemblyBinding> assemblyBindings, AssemblyBinding assemblyBindingToMatch)
        {
            // GetFullPath makes relative and absolute forms of the same path compare equal.
            var bestMatchPath = Path.GetFullPath(assemblyBindingToMatch.AssemblyLocation);

            foreach (var matchCandidate in assemblyBindings)
            {
                if (string.Compare(Path.GetFullPath(matchCandidate.AssemblyLocation), bestMatchPath, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return matchCandidate;
                }
            }

            return assemblyBindings.First();
        }

        /// <summary>
        /// Tests whether newVersion should replace or join previousVersion for desiredVersion. E.g.
        /// under ClosestHigherVersion with desired 2.0, previous 3.0 and new 2.5, it returns true,
        /// because 2.5 is at least 2.0 and not above 3.0.
        /// </summary>
        private bool IsBetterOrSameVersionMatch(Version desiredVersion, Version previousVersion, Version newVersion, out bool sameVersionAsPrevious)
        {
            sameVersionAsPrevious = newVersion == previousVersion;
            if (AssemblyResolveMatchingStrategy == MatchingStrategy.HighestVersion)
            {
                // Any version at least as high as both the requested and the stored one wins, so
                // ties also pass here.
                return newVersion >= desiredVersion && newVersion >= previousVersion;
            }

            if (AssemblyResolveMatchingStrategy == MatchingStrategy.ClosestHigherVersion || AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingOrClosestHigherVersion)
            {
                return newVersion >= desiredVersion && newVersion <= previousVersion;
            }

            // Under the remaining strategies only the requested version itself, or the version
            // already stored, counts.
            return newVersion == desiredVersion || sameVersionAsPrevious;
        }

        /// <summary>
        /// Keeps in bestMatches the candidates sharing the best version seen so far; a strictly
        /// better version replaces them all.
        /// </summary>
        private void AddAssemblyIfBetterMatch(AssemblyBinding possibleMatch, HashSet<AssemblyBinding> bestMatches, Version versionToCheck)
        {
            // Under the closest-higher strategies an older candidate is never kept. Under
            // HighestVersion an older candidate can still seed an empty set, because the first
            // candidate is always added.
            if (possibleMatch.AssemblyName.Version < versionToCheck &&
                (AssemblyResolveMatchingStrategy == MatchingStrategy.ClosestHigherVersion || AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingOrClosestHigherVersion))
                return;

            // An empty set takes the first candidate without comparison, whatever its version
            // under HighestVersion.
            if (bestMatches.Count == 0)
            {
                bestMatches.Add(possibleMatch);
            }
            else
            {
                // Only the first stored entry is compared, which is enough because every entry in
                // the set shares one version.
                var oldVersion = new AssemblyName(bestMatches.First().AssemblyName.FullName).Version;
                var newVersion = new AssemblyName(possibleMatch.AssemblyName.FullName).Version;
                bool newIsSameVersionAsPrevious;

                if (IsBetterOrSameVersionMatch(versionToCheck, oldVersion, newVersion, out newIsSameVersionAsPrevious))
                {
                    // A different but better version empties the set first; an equal one joins it.
                    if (!newIsSameVersionAsPrevious)
                    {
                        bestMatches.Clear();
                    }
                    bestMatches.Add(possibleMatch);
                }
                else if (oldVersion == newVersion)
                {
                    // Equal versions are kept together even when the strategy rejects them against
                    // the requested version, e.g. under HighestVersion with both below the
                    // request.
                    bestMatches.Add(possibleMatch);
                }
            }
        }

        /// <summary>
        /// Treats a name with a null or empty public key token as unsigned.
        /// </summary>
        private static bool IsUnsigned(AssemblyName assemblyName)
        {
            if (assemblyName.GetPublicKeyToken() == null || assemblyName.GetPublicKeyToken().Length == 0)
            { // assembly is unsigned
                return true;
            }

            return false;
        }
    }
}
