/*
 * Resolves assemblies for the current AppDomain from an index of DLL files found under registered
 * probing paths. StartResolving scans those paths into codeAssembliesInResolvePaths, seeds the
 * cache with already loaded assemblies unless reflection mode is on, and subscribes to
 * AssemblyResolve. Each request first checks assemblyResolveCache. Otherwise
 * TryResolveAssemblyName picks candidates with the same simple name, by exact full name or by the
 * active MatchingStrategy, assembly bindings and version comparisons, and prefers folders that are
 * not implicit resolve paths. The chosen file is loaded and cached, and failures are cached as
 * null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Elteno.Dxp.Framework.ModuleHandling
{
	internal class AssemblyResolver
	{
		/// <summary>
		/// Loader signatures; the setters are private, so the only switch is ConfigureForReflection
		/// replacing the path loader.
		/// </summary>
		public delegate Assembly LoadAssemblyFromPath(string path);
		public delegate Assembly LoadAssemblyFromName(AssemblyName assemblyName);
		public enum MatchingStrategy
		{
			/// <summary>
			/// Only use exact equal matches
			/// </summary>
			ExactMatch = 0,
			/// <summary>
			/// Only the versions defined by AssemblyBinding are considered good matches.
			/// </summary>
			UseAssemblyBinding = 1,
			/// <summary>
			/// Use the assembly with the lowest version number that is equal or higher than the requested version number.
			/// </summary>
			ClosestHigherVersion = 2,
			/// <summary>
			/// Use the assembly with the highest version number
			/// </summary>
			HighestVersion = 3,
			/// <summary>
			/// Uses the AssemblyBinding when one exists for the assembly, otherwise the assembly with the closest higher version.
			/// </summary>
			AssemblyBindingOrClosestHigherVersion = 4,
			/// <summary>
			/// Like UseAssemblyBinding, but when no binding gives a match and the request carries no version,
			/// the best available version of the assembly is used.
			/// </summary>
			AssemblyBindingAcceptMissingVersion = 5
		}

		/// <summary>
		/// Maps a simple assembly name to a native file that must sit in the same folder before
		/// that assembly is indexed; on platforms other than Linux and Windows it stays empty and
		/// nothing is filtered.
		/// </summary>
		private static readonly Dictionary<string, string> complementaryFileToAssembly;

		/// <summary>
		/// Each entry pairs a folder with the flag for scanning its subfolders; Tuple compares by
		/// value, so re-adding the same pair is detected.
		/// </summary>
		private readonly List<Tuple<string, bool>> probingPaths;
		/// <summary>
		/// Bindings grouped by simple assembly name, the same key used for lookups during resolve.
		/// </summary>
		private readonly Dictionary<string, HashSet<AssemblyBinding>> assemblyBindings;
		private readonly HashSet<string> referencedFiles;
		/// <summary>
		/// Directories are normalized by AddImplicitResolvePaths so they compare equal to
		/// Path.GetDirectoryName of a candidate's CodeBase.
		/// </summary>
		private readonly HashSet<string> implicitResolvePaths;
		private readonly HashSet<string> referencedFilesInOtherPackage;
		/// <summary>
		/// Every scanned DLL grouped by simple name, with CodeBase set to its full file path; the
		/// same name found in several folders gives several entries.
		/// </summary>
		private readonly Dictionary<string, List<AssemblyName>> codeAssembliesInResolvePaths;
		/// <summary>
		/// Keyed by requested full name; a null value records a failed resolve, and later requests
		/// for that name return null without searching until ClearAssemblyResolveCache.
		/// </summary>
		private readonly Dictionary<string, Assembly> assemblyResolveCache;

		private bool configuredForReflection;
		private bool isResolving;

		public MatchingStrategy AssemblyResolveMatchingStrategy { get; set; }
		public string ErrorLogFile { get; set; }
		/// <summary>
		/// When true, candidates whose full name starts with "Elteno.Dxp" are used only on an exact
		/// full-name match.
		/// </summary>
		public bool ExactMatchForEltenoAssemblies { get; set; }

		public LoadAssemblyFromPath AssemblyFromPathLoader { get; private set; }
		public LoadAssemblyFromName AssemblyFromNameLoader { get; private set; }

		public IntendedPlatform IntendedPlatform { get; set; }

		static AssemblyResolver()
		{
			complementaryFileToAssembly = new Dictionary<string, string>();
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				complementaryFileToAssembly.Add("System.Drawing.Common", "libgdiplus.so");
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
		/// Defaults to Assembly.LoadFrom for files and the Windows platform; the matching strategy
		/// can still be changed later through the property.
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
			codeAssembliesInResolvePaths = new Dictionary<string, List<AssemblyName>>();
			AssemblyResolveMatchingStrategy = matchingStrategy;
			IntendedPlatform = IntendedPlatform.Windows;
		}

		/// <summary>
		/// Switches file loading to Assembly.LoadFile and turns off the native companion check and
		/// the cache seeding. Scans and loads that already ran keep the old behaviour, so call this
		/// before StartResolving.
		/// </summary>
		public void ConfigureForReflection()
		{
			configuredForReflection = true;
			AssemblyFromPathLoader = Assembly.LoadFile;
		}

		public void StartResolving()
		{
			// Builds the candidate index before the handler is attached, so the first resolve
			// event already sees every probed DLL.
			LoadAllAssemblies(probingPaths);

			if (!configuredForReflection)
			{
				// Seeds the cache so a request for an assembly that is already loaded returns that
				// instance instead of loading a second copy from a probing path.
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (!assemblyResolveCache.ContainsKey(assembly.FullName))
					{
						assemblyResolveCache.Add(assembly.FullName, assembly);
					}
				}
			}

			AppDomain.CurrentDomain.AssemblyResolve += AppDomainOnAssemblyResolve;
			isResolving = true;
		}

		/// <summary>
		/// Adds a path to probe for code assemblies. This method may be called after the assembly resolving has been started to
		/// probe more paths.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="searchSubFolders">If one level of subfolders to the probed path should be included in the search.</param>
		public void AddProbingPath(string path, bool searchSubFolders)
		{
			// A folder that does not exist is neither stored nor remembered, so it can be added
			// again once it exists.
			Tuple<string, bool> tuple = new Tuple<string, bool>(path, searchSubFolders);
			if (probingPaths.Contains(tuple) || !Directory.Exists(path))
			{
				return;
			}

			probingPaths.Add(tuple);
			if (isResolving)
			{
				LoadAllAssemblies(new List<Tuple<string, bool>> { tuple });
			}
		}

		/// <summary>
		/// Throws ArgumentException, with the simple name as parameter name, when an equal binding
		/// is already stored under that name; bindings processed earlier in the same call stay
		/// added.
		/// </summary>
		public void AddAssemblyBindings(IEnumerable<AssemblyBinding> assemblyBindings)
		{
			foreach (AssemblyBinding binding in assemblyBindings)
			{
				string simpleName = binding.AssemblyName.Name;
				HashSet<AssemblyBinding> currentBindings;
				if (!this.assemblyBindings.TryGetValue(simpleName, out currentBindings))
				{
					currentBindings = new HashSet<AssemblyBinding>();
					this.assemblyBindings.Add(simpleName, currentBindings);
				}
				else if (currentBindings.Contains(binding))
				{
					throw new ArgumentException("An AssemblyBinding already exists.", simpleName);
				}

				currentBindings.Add(binding);
			}
		}

		public void AddReferencedFiles(IEnumerable<string> fileNames)
		{
			foreach (string fileName in fileNames)
			{
				referencedFiles.Add(fileName);
			}
		}

		public void AddImplicitResolvePaths(IEnumerable<string> implicitResolvePaths)
		{
			foreach (string path in implicitResolvePaths)
			{
				// Combining with a dummy file name and taking its directory drops any trailing
				// separator, so a path given as "C:\mods\" and one given as "C:\mods" both become
				// "C:\mods".
				this.implicitResolvePaths.Add(Path.GetDirectoryName(Path.Combine(path, "a.b")));
			}
		}

		public void AddReferencedFilesInOtherPackages(IEnumerable<string> fileNames)
		{
			foreach (string fileName in fileNames)
			{
				referencedFilesInOtherPackage.Add(fileName);
			}
		}

		/// <summary>
		/// Only detaches the handler; the index, bindings and cache remain, and Enable attaches it
		/// again. Calling Enable while already attached attaches it a second time.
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
		/// Also forgets the probing paths, but the index and cache built from them are kept.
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

		public void ClearAssemblyResolveCache()
		{
			assemblyResolveCache.Clear();
		}

		/// <summary>
		/// The top folder is scanned without recursion. Each direct subfolder is scanned
		/// recursively in parallel. Any exception ends work on that probe only and is ignored.
		/// </summary>
		private void LoadAllAssemblies(List<Tuple<string, bool>> probingPaths)
		{
			IntendedPlatform platform = IntendedPlatform.MyPlatform;
			foreach (Tuple<string, bool> probe in probingPaths)
			{
				try
				{
					LoadAssemblies(probe.Item1, platform, SearchOption.TopDirectoryOnly);
					if (probe.Item2)
					{
						Parallel.ForEach(Directory.GetDirectories(probe.Item1), (folderPath, _) =>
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
		/// A folder holding a client module whose platform is not included in the current one is
		/// skipped entirely, including its subfolders.
		/// </summary>
		private void LoadAssemblies(string path, IntendedPlatform myPlatform, SearchOption searchOption)
		{
			if (!Directory.Exists(path))
			{
				return;
			}

			ClientModule module = ClientModule.TryLoadClientModule(path);
			if (module != null && !myPlatform.Includes(module.IntendedPlatform))
			{
				return;
			}

			Parallel.ForEach(Directory.GetFiles(path, "*.dll", searchOption), (assemblyPath, _) =>
			{
				try
				{
					// Makes CodeBase a full path, because it is later used both for loading and
					// for directory comparisons against implicit resolve paths.
					if (!Path.IsPathRooted(assemblyPath))
					{
						assemblyPath = Path.Combine(Environment.CurrentDirectory, assemblyPath);
					}

					// Reads metadata without loading the file; native DLLs throw here and are
					// skipped by the catch below.
					AssemblyName assemblyName = AssemblyName.GetAssemblyName(assemblyPath);
					assemblyName.CodeBase = assemblyPath;

					bool add = true;
					// Outside reflection mode, a managed wrapper whose native companion is absent
					// from its folder is not indexed. For example, SkiaSharp.dll on Windows
					// without libSkiaSharp.dll beside it.
					if (complementaryFileToAssembly.ContainsKey(assemblyName.Name) && !configuredForReflection &&
						!File.Exists(Path.Combine(Path.GetDirectoryName(assemblyPath), complementaryFileToAssembly[assemblyName.Name])))
					{
						add = false;
					}

					if (add)
					{
						// Files are handled in parallel, so shared index updates are serialized
						// here.
						lock (codeAssembliesInResolvePaths)
						{
							List<AssemblyName> duplicateAssemblyNames;
							if (!codeAssembliesInResolvePaths.TryGetValue(assemblyName.Name, out duplicateAssemblyNames))
							{
								duplicateAssemblyNames = new List<AssemblyName>();
								codeAssembliesInResolvePaths.Add(assemblyName.Name, duplicateAssemblyNames);
							}

							duplicateAssemblyNames.Add(assemblyName);
						}
					}
				}
				catch (Exception)
				{
				}
			});
		}

		/// <summary>
		/// Runs the full resolve, not only a cache lookup, so it may load a file and add cache
		/// entries.
		/// </summary>
		public Assembly GetAssemblyFromCache(AssemblyName assemblyName)
		{
			return TryResolveAssemblyName(assemblyName);
		}

		private Assembly AppDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
		{
			AssemblyName missingName = new AssemblyName(args.Name);
			return TryResolveAssemblyName(missingName);
		}

		/// <summary>
		/// Candidates go into two sets: ordinary folders and implicit resolve paths. The implicit
		/// set is used only when the ordinary one ends up empty. The list order comes from a
		/// parallel scan, so it can differ between runs.
		/// </summary>
		private Assembly TryResolveAssemblyName(AssemblyName missingName)
		{
			lock (assemblyResolveCache)
			{
				if (assemblyResolveCache.TryGetValue(missingName.FullName, out Assembly cachedAssembly))
				{
					return cachedAssembly;
				}
			}

			if (codeAssembliesInResolvePaths.TryGetValue(missingName.Name, out List<AssemblyName> foundAssemblies))
			{
				HashSet<AssemblyName> bestMatches = new HashSet<AssemblyName>();
				HashSet<AssemblyName> bestMatchesInImplicitResolvePath = new HashSet<AssemblyName>();
				bool foundExactMatch = false;

				bool hasAssemblyBinding = assemblyBindings.TryGetValue(missingName.Name, out HashSet<AssemblyBinding> bindings);

				foreach (AssemblyName assemblyName in foundAssemblies)
				{
					bool isInImplicitResolvePath = implicitResolvePaths.Contains(Path.GetDirectoryName(assemblyName.CodeBase));
					HashSet<AssemblyName> findIn = isInImplicitResolvePath ? bestMatchesInImplicitResolvePath : bestMatches;

					// Exact match compares whole display names without case, so name, version,
					// culture and public key token must all agree.
					if (assemblyName.FullName.Equals(missingName.FullName, StringComparison.OrdinalIgnoreCase))
					{
						if (!foundExactMatch)
						{
							findIn.Clear();
						}

						// If we find an assembly in an implicitResolvePath we should not use it. But if we find only exact matches in implicit paths, use one of those,
						// do this by setting foundExactMatch = !isInImplicitResolvePath, so that an implicit match does not set the foundExactMatch and clear the findIn.
						foundExactMatch = !isInImplicitResolvePath;
						findIn.Add(assemblyName);
					}
					else if (AssemblyResolveMatchingStrategy != MatchingStrategy.ExactMatch)
					{
						// Don't attempt resolve using a "close enough" match if the assembly strong name is Elteno.Dxp.* and ExactMatchForEltenoAssemblies is true
						if (ExactMatchForEltenoAssemblies && assemblyName.FullName.StartsWith("Elteno.Dxp", StringComparison.OrdinalIgnoreCase))
						{
							continue;
						}

						// Cultures are compared by their neutral part, so a request for "en-US"
						// accepts an "en" candidate; a missing culture becomes the empty string.
						AssemblyName fullNameMatcher = new AssemblyName(assemblyName.FullName);
						string culture = missingName.CultureName == null ? string.Empty : missingName.CultureName.Split('-')[0];
						string matcherCulture = fullNameMatcher.CultureName == null ? string.Empty : fullNameMatcher.CultureName.Split('-')[0];
						if (missingName.Name == fullNameMatcher.Name && string.Compare(culture, matcherCulture, StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							// If we use the assembly binding, the version must match, and if not we select the higher version that is close.
							if (AssemblyResolveMatchingStrategy == MatchingStrategy.UseAssemblyBinding ||
								AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingOrClosestHigherVersion ||
								AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingAcceptMissingVersion)
							{
								if (hasAssemblyBinding)
								{
									foreach (AssemblyBinding binding in bindings)
									{
										AssemblyBinding currentBinding = binding;
										// A partially defined binding is completed from this
										// candidate's full name, keeping the binding's minimum and
										// maximum version strings, so it can be checked against
										// the request.
										if (currentBinding.IsPartiallyDefined)
										{
											currentBinding = new AssemblyBinding(fullNameMatcher.FullName,
												fullNameMatcher.CodeBase, currentBinding.MinVersionString,
												currentBinding.MaxVersionString, false, false);
										}

										// An unsigned request accepts the candidate without
										// checking the binding's versions.
										if (IsUnsigned(missingName) || currentBinding.IsCompatibleWith(missingName))
										{
											// With candidates already in the set, the new one is
											// added only if it beats or ties the first one's
											// version; it is added beside them, nothing is
											// removed.
											if (findIn.Count != 0)
											{
												if (!IsBetterOrSameVersionMatch(missingName.Version ?? new Version(0, 0, 0, 0),
													new AssemblyName(findIn.First().FullName).Version, fullNameMatcher.Version,
													out _))
												{
													continue;
												}
											}

											findIn.Add(assemblyName);
										}
									}

									// Applies only when the set is still empty and the request has
									// no version, so the first such candidate is admitted through
									// AddAssemblyIfBetterMatch against version 0.0.0.0.
									if (findIn.Count == 0 &&
										AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingAcceptMissingVersion &&
										missingName.Version == null)
									{
										AddAssemblyIfBetterMatch(assemblyName, findIn, missingName.Version ?? new Version(0, 0, 0, 0));
									}
								}
								else if (AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingOrClosestHigherVersion)
								{
									AddAssemblyIfBetterMatch(assemblyName, findIn, missingName.Version ?? new Version(0, 0, 0, 0));
								}
							}
							else
							{
								// Reached by ClosestHigherVersion and HighestVersion; a request
								// without a version is treated as 0.0.0.0.
								AddAssemblyIfBetterMatch(assemblyName, findIn, missingName.Version ?? new Version(0, 0, 0, 0));
							}
						}
					}
				}

				if (bestMatches.Count == 0 && bestMatchesInImplicitResolvePath.Count > 0)
				{
					bestMatches = bestMatchesInImplicitResolvePath;
				}

				if (bestMatches.Count > 0)
				{
					AssemblyName selectedAssemblyName = null;
					// In reflection mode the first binding's CodeBase picks the file; which
					// binding comes first depends on HashSet enumeration.
					if (configuredForReflection && hasAssemblyBinding)
					{
						selectedAssemblyName = GetBestMatchingAssemblyBasedOnAssemblyBinding(bestMatches, bindings.First());
					}
					else
					{
						selectedAssemblyName = GetBestMatchingAssemblyBasedOnPlatform(bestMatches);
					}

					// A load failure is not caught here and reaches the caller or the runtime's
					// resolve event.
					Assembly assembly = AssemblyFromPathLoader(selectedAssemblyName.CodeBase);
					// Cached under the requested name, which can differ from the loaded assembly's
					// name after a version match.
					UpdateAssemblyResolveCache(missingName.FullName, assembly);

					// WPF locate resources using the culture name, for example en-US instead of en, so we should be prepared for this case and add both the full name (en-US) and the
					// invariant culture name (en) to the assembly resolve cache.
					if (missingName.Name.EndsWith(".resources", StringComparison.InvariantCulture))
					{
						string[] cultures = missingName.CultureName.Split('-');
						if (cultures.Length > 1)
						{
							// For example "My.resources, Culture=en-US" is also cached as
							// "My.resources, Culture=en".
							string fullCultureName = missingName.FullName.Replace(missingName.CultureName, cultures[0]);
							UpdateAssemblyResolveCache(fullCultureName, assembly);
						}
					}

					return assembly;
				}
			}

			// If the assembly exists as a referenced file we do not need to log this.
			if (referencedFiles.Contains(missingName.Name) || referencedFilesInOtherPackage.Contains(missingName.Name))
			{
				return null;
			}

			// Caches the failure so repeated events for this name stop at the cache lookup.
			UpdateAssemblyResolveCache(missingName.FullName, null);

			if (ErrorLogFile != null)
			{
				// Errors writing the log are ignored so a logging problem never changes the
				// result.
				try
				{
					using (StreamWriter outputFile = File.AppendText(ErrorLogFile))
					{
						outputFile.WriteLine("AssemblyResolver: Could not resolve assembly.");
						outputFile.WriteLine("Assembly: " + missingName.FullName);
						outputFile.WriteLine(string.Format("AssemblyResolveStrategy: {0}", AssemblyResolveMatchingStrategy));
						outputFile.WriteLine(string.Format("ConfiguredForReflection: {0}", configuredForReflection));
						outputFile.Flush();
					}
				}
				catch (Exception)
				{
				}
			}

			return null;
		}

		/// <summary>
		/// The first entry for a name wins and is never replaced, even when it is a cached null.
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

		private AssemblyName GetBestMatchingAssemblyBasedOnPlatform(HashSet<AssemblyName> assemblies)
		{
			// Takes whichever element the set enumerates first.
			return assemblies.First();
		}

		/// <summary>
		/// Compares full paths without case against the binding's CodeBase and falls back to the
		/// first element when none matches.
		/// </summary>
		private static AssemblyName GetBestMatchingAssemblyBasedOnAssemblyBinding(HashSet<AssemblyName> assemblies, AssemblyBinding assemblyBinding)
		{
			string asmCodeBase = Path.GetFullPath(assemblyBinding.AssemblyName.CodeBase);
			foreach (AssemblyName assembly in assemblies)
			{
				if (string.Compare(Path.GetFullPath(assembly.CodeBase), asmCodeBase, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return assembly;
				}
			}

			return assemblies.First();
		}

		/// <summary>
		/// HighestVersion accepts a version at or above both the request and the current best. The
		/// closest-higher strategies accept one at or above the request but not above the current
		/// best. Other strategies accept only the requested version or a tie. Example: request 1.2,
		/// best 1.5, new 1.3 gives true for closest-higher and false for HighestVersion.
		/// </summary>
		private bool IsBetterOrSameVersionMatch(Version desiredVersion, Version previousVersion, Version newVersion, out bool sameVersionAsPrevious)
		{
			sameVersionAsPrevious = newVersion == previousVersion;
			if (AssemblyResolveMatchingStrategy == MatchingStrategy.HighestVersion)
			{
				return newVersion >= desiredVersion && newVersion >= previousVersion;
			}

			if (AssemblyResolveMatchingStrategy == MatchingStrategy.ClosestHigherVersion ||
				AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingOrClosestHigherVersion)
			{
				return newVersion >= desiredVersion && newVersion <= previousVersion;
			}

			return newVersion == desiredVersion || sameVersionAsPrevious;
		}

		private void AddAssemblyIfBetterMatch(AssemblyName possibleMatch, HashSet<AssemblyName> bestMatches, Version versionToCheck)
		{
			// Under the closest-higher strategies, a candidate older than the request is never added,
			// even to an empty set.
			if (possibleMatch.Version < versionToCheck &&
				(AssemblyResolveMatchingStrategy == MatchingStrategy.ClosestHigherVersion ||
				AssemblyResolveMatchingStrategy == MatchingStrategy.AssemblyBindingOrClosestHigherVersion))
			{
				return;
			}

			// An empty set takes the first candidate that passed the guard above, whatever its
			// version under the other strategies.
			if (bestMatches.Count == 0)
			{
				bestMatches.Add(possibleMatch);
			}
			else
			{
				AssemblyName firstMatch = new AssemblyName(bestMatches.First().FullName);
				Version firstMatchVersion = firstMatch.Version;

				AssemblyName possibleMatchAssemblyName = new AssemblyName(possibleMatch.FullName);
				Version possibleMatchVersion = possibleMatchAssemblyName.Version;

				if (IsBetterOrSameVersionMatch(versionToCheck, firstMatchVersion, possibleMatchVersion, out bool sameVersionAsPrevious))
				{
					// A strictly better version replaces all current matches; a tie joins them.
					// Example under ClosestHigherVersion: request 2.0, set {2.5}, candidate 2.1
					// leaves {2.1}, while candidate 3.0 leaves the set unchanged.
					if (!sameVersionAsPrevious)
					{
						bestMatches.Clear();
					}

					bestMatches.Add(possibleMatch);
				}
				else if (firstMatchVersion == possibleMatchVersion)
				{
					bestMatches.Add(possibleMatch);
				}
			}
		}

		/// <summary>
		/// Gets if the assembly has no publicKeyToken (i.e. unsigned assembly)
		/// </summary>
		/// <param name="assemblyName"></param>
		/// <returns></returns>
		private static bool IsUnsigned(AssemblyName assemblyName)
		{
			// A null or empty token both count as unsigned.
			if (assemblyName.GetPublicKeyToken() == null || assemblyName.GetPublicKeyToken().Length == 0)
			{
				return true;
			}

			return false;
		}
	}
}
