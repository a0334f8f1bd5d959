using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// Provides access to the client modules that are present in the application.
	/// </summary>
	[ApiVersion("2.2.0")]
	public sealed class ModulesService
	{
		private readonly List<ClientModule> modules;
		private readonly Dictionary<ResourceIdentifier, Resource> publicResources;

		/// <summary>
		/// The base module folders that are probed by the Application Module Service.
		/// </summary>
		internal IEnumerable<string> ModuleFolders { get; set; }

		/// <summary>
		/// Gets the client module (if any) to be used for co-branding.
		/// </summary>
		internal ClientModule CobrandingModuleInUse { get; }

		/// <summary>
		/// Creates a ModulesService instance from a list of modules.
		/// </summary>
		internal ModulesService(IEnumerable<ClientModule> modules) : this(modules, (string)null) { }

		private readonly List<AssemblyBinding> extraAssemblyBindings = new List<AssemblyBinding>();

		/// <summary>
		/// Creates a ModulesService instance from a list of modules.
		/// Adds assembly bindings not present in the modules.
		/// </summary>
		private ModulesService(IEnumerable<ClientModule> modules, List<AssemblyBinding> extraAssemblyBindings) : this(modules)
		{
			// This replaces the list created by the field initializer with the caller's list,
			// which is stored as given rather than copied, and is appended after the modules' own
			// bindings in GetAvailableAssemblyBindings.
			this.extraAssemblyBindings = extraAssemblyBindings;
		}

		/// <summary>
		/// Creates a ModulesService instance that only contains assembly bindings.
		/// </summary>
		internal static ModulesService CreateEmptyWithOnlyAssemblyBindings(List<AssemblyBinding> assemblyBindings)
		{
			return new ModulesService(Array.Empty<ClientModule>(), assemblyBindings);
		}
		
		/// <summary>
		/// All other constructors funnel into this one. It indexes resources and picks the
		/// co-branding module exactly once, at construction; later changes to the modules are not
		/// reflected.
		/// </summary>
		private ModulesService(IEnumerable<ClientModule> modules, string cobrandingIdToUse)
		{
			Robustness.ValidateArgumentNotNull("modules", modules);
			this.modules = new List<ClientModule>(modules);
			publicResources = new Dictionary<ResourceIdentifier, Resource>();
			CobrandingModuleInUse = null;

			foreach (ClientModule module in this.modules)
			{
				if (IsCobrandingModule(module))
				{
					// A co-branding module whose id does not match the requested one is skipped
					// entirely, so its startup assemblies are not loaded and its resources are not
					// indexed. When no id is requested, every co-branding module is kept.
					if (cobrandingIdToUse != null && !module.Id.ToString().Equals(cobrandingIdToUse, StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}

					// Modules are scanned in order, so when several co-branding modules qualify,
					// the last one wins.
					CobrandingModuleInUse = module;
				}

				foreach (AssemblyBinding bindingToLoad in module.Bindings)
				{
					if (bindingToLoad.LoadOnStartup)
					{
						// Any load failure is not caught here, so one bad startup binding aborts
						// construction of the whole service.
						Assembly.Load(bindingToLoad.AssemblyName);
					}
				}

				foreach (Resource publicResource in module.Resources)
				{
					// For duplicate identifiers the first module in list order keeps the resource
					// and later ones are ignored, which makes module order decide overrides.
					if (!publicResources.ContainsKey(publicResource.Identifier))
					{
						publicResources.Add(publicResource.Identifier, publicResource);
					}
				}
			}
		}

		internal ModulesService(IEnumerable<ClientModule> modules, IEnumerable<string> moduleFolders)
			: this(modules, moduleFolders, (string)null)
		{
		}

		internal ModulesService(IEnumerable<ClientModule> modules, IEnumerable<string> moduleFolders, string cobrandingIdToUse)
			: this(modules, cobrandingIdToUse)
		{
			ModuleFolders = moduleFolders;
		}

		internal List<ClientModule> Modules
		{
			get { return modules; }
		}

		internal int ModuleCount
		{
			get { return modules.Count; }
		}

		/// <summary>
		/// Gets the full path to the resource, if it is a resource in the module system.
		/// </summary>
		/// <param name="resourceName">The name of the resource.</param>
		/// <returns>The full path of the public resource if it exists; otherwise null.</returns>
		[ApiVersion("2.2.0")]
		public string GetResourcePath(string resourceName)
		{
			CultureInfo currentCulture = Thread.CurrentThread.CurrentUICulture;
			var identifier = new ResourceIdentifier(resourceName, currentCulture);

			if (publicResources.TryGetValue(identifier, out Resource publicResource))
			{
				return publicResource.FullPath;
			}

			// Falls back to the culture-neutral entry, keyed with a null culture, when nothing is
			// registered for the current UI culture.
			return GetInvariantResourcePath(resourceName);
		}

		/// <summary>
		/// Gets the full path to the directory containing the resource, or null if the resource was not found.
		/// </summary>
		/// <param name="resourceName">The name of the resource</param>
		/// <returns>The full path to the resource's directory, or null</returns>
		[ApiVersion("3.1.0")]
		public string GetResourceDirectoryPath(string resourceName)
		{
			string path = GetResourcePath(resourceName);
			if (path == null)
			{
				return null;
			}

			return Path.GetDirectoryName(path);
		}

		internal string GetInvariantResourcePath(string resourceName)
		{
			var key = new ResourceIdentifier(resourceName, null);

			if (publicResources.TryGetValue(key, out Resource publicResource))
			{
				return publicResource.FullPath;
			}

			return null;
		}

		internal IEnumerable<string> GetInvariantResourcePaths(Predicate<string> resourceNameSpecifier)
		{
			// Culture is ignored here, so one name can yield several paths, one per culture.
			foreach (var resource in publicResources)
			{
				if (resourceNameSpecifier.Invoke(resource.Key.Name))
				{
					yield return resource.Value.FullPath;
				}
			}
		}

		internal IEnumerable<(string, string)> GetResourcePathsForAllCultures(string resourceName)
		{
			foreach (KeyValuePair<ResourceIdentifier, Resource> resource in publicResources)
			{
				if (resource.Key.Name == resourceName)
				{
					yield return (resource.Key.Culture?.Name, resource.Value.FullPath);
				}
			}
		}

		internal IEnumerable<Resource> GetResources(Predicate<string> resourceNameSpecifier)
		{
			// This is lazy, so the predicate runs on enumeration and sees resources current at
			// that time.
			return publicResources.Where(resource => resourceNameSpecifier.Invoke(resource.Key.Name)).Select(kvp => kvp.Value);
		}

		internal ClientModule GetModule(Assembly assembly)
		{
			foreach (ClientModule module in modules)
			{
				foreach (AssemblyBinding binding in module.Bindings)
				{
					// This matches on exact full name, including version, culture and token.
					if (assembly.FullName == binding.AssemblyName.FullName)
					{
						return module;
					}
				}
			}

			return null;
		}

		internal ClientModule GetModule(Guid id)
		{
			foreach (ClientModule module in modules)
			{
				if (module.Id == id)
				{
					return module;
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the names of all assemblies that are available to the application.
		/// </summary>
		internal IEnumerable<AssemblyName> GetAvailableAssemblies()
		{
			// The result is materialized so that callers get a snapshot instead of a lazy view of
			// the module list.
			return GetAvailableAssemblyBindings().Select(assemblyBinding => assemblyBinding.AssemblyName).ToList();
		}

		/// <summary>
		/// Gets information about all assemblies that are available to the application.
		/// </summary>
		internal IList<AssemblyBinding> GetAvailableAssemblyBindings()
		{
			List<AssemblyBinding> assemblyBindings = new List<AssemblyBinding>();

			foreach (ClientModule module in modules)
			{
				assemblyBindings.AddRange(module.Bindings);
			}

			assemblyBindings.AddRange(extraAssemblyBindings);

			return assemblyBindings;
		}

		/// <summary>
		/// Gets a list of the identifiers for all public resources.
		/// </summary>
		internal IEnumerable<ResourceIdentifier> GetAvailablePublicResourceNames()
		{
			return publicResources.Keys;
		}

		internal static List<AssemblyBinding> GetAssemblyBindingsFromPaths(IEnumerable<string> pathsToProbe)
		{
			var addedBindings = new HashSet<string>();
			// Bindings are deduplicated by assembly full name across all probed paths, so the
			// first file found for a given identity wins.
			var result = GetAssemblyBindingsFromPaths(pathsToProbe, SearchOption.AllDirectories, addedBindings);
			return result;
		}

		private static List<AssemblyBinding> GetAssemblyBindingsFromPaths(IEnumerable<string> pathsToProbe, SearchOption searchOption, HashSet<string> addedBindings)
		{
			var validBindings = new List<AssemblyBinding>();
			var list = GetAssembliesFromPaths(pathsToProbe, searchOption);
			foreach (AssemblyBinding binding in list)
			{
				if (!addedBindings.Contains(binding.AssemblyName.FullName))
				{
					validBindings.Add(binding);
					addedBindings.Add(binding.AssemblyName.FullName);
				}
			}

			return validBindings;
		}

		/// <summary>
		/// Resolves the type with the given full name, even if the name has a different version than is current  provided that the other properties match.
		/// </summary>
		/// <remarks>This method takes the type name on the form:
		/// <code>
		/// TypeName, AssemblyFullName
		/// or
		/// TypeName, AssemblyWeakName
		/// </code>
		/// That is, the <b>full</b> type name including namespace, and then either the full or weak assembly name.</remarks>
		/// <param name="fullTypeName">The type name, including assembly name.</param>
		/// <returns>The resolved type. A <c>null</c> return value indicates that the type or assembly was not available or that the type could not be found in that assembly..</returns>
		[DoNotUseOutsideAssemblyAttribute]
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
		internal Type ResolveType(string fullTypeName)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("fullTypeName", fullTypeName);
			List<AssemblyName> availableAssemblies = new List<AssemblyName>(GetAvailableAssemblies());

			Type type = ResolveType(fullTypeName, availableAssemblies);
			return type;
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal Type[] ResolveTypes(string[] fullTypeNames)
		{
			Robustness.ValidateArgumentNotNull("fullTypeNames", fullTypeNames);
			List<AssemblyName> availableAssemblies = new List<AssemblyName>(GetAvailableAssemblies());
			var resolvedTypes = new Type[fullTypeNames.Length];
			for (var index = 0; index < fullTypeNames.Length; index++)
			{
				resolvedTypes[index] = ResolveType(fullTypeNames[index], availableAssemblies);
			}

			return resolvedTypes;
		}

		internal ServerModules GetNewServerModules(ServerModules specifiedServerModules, bool pre30StarterUsed = false, Version serverVersion = null, bool showAllLanguagePacks = false)
		{
			if (specifiedServerModules == null || specifiedServerModules.Count == 0)
			{
				return new ServerModules();
			}

			// The clone is edited instead of the caller's collection.
			ServerModules result = specifiedServerModules.Clone();

			// Remove modules that are already installed.
			foreach (ClientModule installedModule in modules)
			{
				// Removal matches on both id and version, so a server module with a different
				// version than the installed one stays in the result.
				result.Remove(installedModule.Id, installedModule.Version);
			}

			if (result.Count > 0 && ModuleFolders != null)
			{
				// Find and remove modules that have been downloaded but perhaps not fully installed.
				IEnumerable<ClientModule> notYetInstalledModules = ClientModuleCollection.GetAllModules(ModuleFolders);
				foreach (ClientModule notYetInstalledModule in notYetInstalledModules)
				{
					result.Remove(notYetInstalledModule.Id, notYetInstalledModule.Version);

					if (pre30StarterUsed)
					{
						// With the older starter, any offered version below the one on disk is
						// dropped as well, not only the exact match.
						result.RemoveAllWithLesserVersion(notYetInstalledModule.Id, notYetInstalledModule.Version);
					}
				}
			}

			// From server major version 45 onwards, only the language pack for the current UI
			// culture is offered unless all packs were requested.
			if (!showAllLanguagePacks && serverVersion != null && serverVersion.Major >= 45)
			{
				result.RemoveAllLanguagePacksExceptFor(Thread.CurrentThread.CurrentUICulture.Name);
			}

			return result;
		}

		/// <summary>
		/// First this looks for an exact identity match. Failing that, it accepts an assembly with
		/// the same simple name whose culture and public key token match when the requested name
		/// specifies them, even if its version differs.
		/// </summary>
		internal static Type ResolveType(string fullTypeName, List<AssemblyName> availableAssemblies)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("fullTypeName", fullTypeName);
			AssemblyName sourceAssemblyName = GetAssemblyName(fullTypeName);
			// Version, culture and token are compared alongside FullName, so the match is strict
			// on identity.
			AssemblyName exactAssemblyNameMatch = availableAssemblies.Find(name =>
					name.FullName.Equals(sourceAssemblyName.FullName)
					&& name.CultureInfo.Equals(sourceAssemblyName.CultureInfo)
					&& name.Version.Equals(sourceAssemblyName.Version)
					&& AreEqual(name.GetPublicKeyToken(), sourceAssemblyName.GetPublicKeyToken()));
			if (exactAssemblyNameMatch != null)
			{
				Assembly assembly = Assembly.Load(exactAssemblyNameMatch);
				// The strict lookup passes the full name, which includes the assembly part, and
				// only the weak fallback below uses the namespace-qualified name alone.
				Type type = Type.GetType(fullTypeName, false);
				if (type == null)
				{
					// Resolving the type from the assembly failed, potentially because the assembly was
					// built using newer framework options than what we have on our current client system.
					// The same assembly may also resolve with different results from the
					// inside and outside of the callstack using type resolving, so we fallback to the
					// non-strict type resolving in this case. Additionally, always getting types resolved
					// if available leads to a more predictably experienced behaviour from a caller perspective.
					type = assembly.GetType(GetWeakTypeName(fullTypeName));
				}

				return type;
			}

			AssemblyName partialMatchDespiteVersionMismatch = availableAssemblies.Find(name =>
			{
				// The simple name comparison is case-sensitive ordinal string equality.
				bool found = name.Name == sourceAssemblyName.Name;
				if (found && sourceAssemblyName.CultureInfo != null)
				{
					found &= name.CultureInfo.Equals(sourceAssemblyName.CultureInfo);
				}

				if (found && sourceAssemblyName.GetPublicKeyToken() != null)
				{
					found &= AreEqual(name.GetPublicKeyToken(), sourceAssemblyName.GetPublicKeyToken());
				}

				return found;
			});
			if (partialMatchDespiteVersionMismatch != null)
			{
				return Type.GetType(GetWeakTypeName(fullTypeName) + ", " + partialMatchDespiteVersionMismatch);
			}

			return null;
		}

		/// <summary>
		/// Gets the part of a full Type name that doesn't have the strong name information
		/// </summary>
		/// <param name="fullTypeName">full type including strong name part</param>
		/// <returns>weak type name</returns>
		private static string GetWeakTypeName(string fullTypeName)
		{
			int indexOf = GetAssemblyDividerIndex(fullTypeName);
			return fullTypeName.Substring(0, indexOf); // get everything up to but not including ", "
		}

		/// <summary>
		/// Gets the assembly name, full or weak, from the full type name.
		/// </summary>
		private static AssemblyName GetAssemblyName(string typeName)
		{
			int indexOf = GetAssemblyDividerIndex(typeName);
			// Everything after the first ", " outside generic argument brackets is treated as the
			// assembly name, either weak or full.
			string assemblyNameString = typeName.Substring(indexOf + 2); // skip ", "
			return new AssemblyName(assemblyNameString);
		}

		/// <summary>
		/// The index of the first ", " outside generic argument brackets, or -1.
		/// </summary>
		private static int GetAssemblyDividerIndex(string typeName)
		{
			int depth = 0;
			for (int index = 0; index < typeName.Length - 1; ++index)
			{
				char c = typeName[index];
				if (c == '[')
				{
					depth++;
				}
				else if (c == ']')
				{
					depth--;
				}
				else if (depth == 0 && c == ',' && typeName[index + 1] == ' ')
				{
					return index;
				}
			}

			return -1;
		}

		/// <summary>
		/// Checks if two byte arrays are equal.
		/// </summary>
		/// <param name="first">The first array.</param>
		/// <param name="second">The second array.</param>
		/// <returns>True if the two arrays are both null or have identical content, otherwise False.</returns>
		private static bool AreEqual(byte[] first, byte[] second)
		{
			// Two null tokens count as equal, so unsigned assemblies match each other.
			if (first == null && second == null)
			{
				return true;
			}

			if (first == null || second == null)
			{
				return false;
			}

			if (first.Length != second.Length)
			{
				return false;
			}

			for (int i = 0; i < first.Length; ++i)
			{
				if (first[i] != second[i])
				{
					return false;
				}
			}

			return true;
		}

		private static IEnumerable<AssemblyBinding> GetAssembliesFromPaths(IEnumerable<string> pathsToProbe, SearchOption searchOption)
		{
			var bindings = new List<AssemblyBinding>();
			foreach (string path in pathsToProbe)
			{
				// This searches recursively when called with AllDirectories. A missing or
				// inaccessible directory is not caught here and stops the whole probe.
				string[] dllPaths = Directory.GetFiles(path, "*.dll", searchOption);
				foreach (string dllPath in dllPaths)
				{
					// The native DLL check compares only the file name, so a managed assembly with
					// the same file name is skipped as well.
					if (KnownNativeDlls.Dlls.Contains(Path.GetFileName(dllPath)))
					{
						// Don't probe for native dlls since they only try to initialize its "managed" components,
						// resulting in a BadImageFormatException exception being thrown.
						continue;
					}
							
					// Files that vanish or are not managed assemblies are skipped silently rather
					// than failing the probe.
					try
					{
						AssemblyName assemblyName = AssemblyName.GetAssemblyName(dllPath);
						// This turns the found file into an absolute file URI so the binding can
						// be loaded later regardless of the current directory. dllPath already
						// starts with path.
						var uri = new Uri(Path.GetFullPath(dllPath)).AbsoluteUri;
						bindings.Add(new AssemblyBinding(assemblyName, uri));
					}
					catch (FileNotFoundException)
					{
					}
					catch (BadImageFormatException)
					{
					}
				}
			}

			return bindings;
		}

		private bool IsCobrandingModule(ClientModule module)
		{
			foreach (Resource resource in module.Resources)
			{
				// A module counts as co-branding purely by exposing a resource with this public
				// name, compared case-insensitively.
				if (resource.PublicName.Equals("cobranding.config", StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}
	}
}
