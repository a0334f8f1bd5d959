using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// This service holds information about the registered client modules.
    /// </summary>
    [ApiVersion("2.2.0")]
    public sealed class ModulesService
    {
        // "extra" bindings for assemblies located in the "Data" directory, hence only appearing
        // when the root application domain is used.
        private readonly List<AssemblyBinding> extraAssemblyBindings = new List<AssemblyBinding>();

        /// <summary>
        /// Only the list is copied from the constructor argument; the modules themselves are shared
        /// with the caller.
        /// </summary>
        private readonly List<ClientModule> modules;
        /// <summary>
        /// Keyed by name and culture. When two modules supply the same identifier, the first module
        /// in list order wins.
        /// </summary>
        private readonly Dictionary<ResourceIdentifier, Resource> publicResources;

        /// <summary>
        /// Passes a null co-branding id, so every co-branding module is a candidate and the last
        /// one found stays in use.
        /// </summary>
        internal ModulesService(IEnumerable<ClientModule> modules)
            : this(modules, (string)null)
        {
        }

        /// <summary>
        /// Creates a service for the given modules that also holds the given extra assembly bindings.
        /// </summary>
        /// <param name="modules"></param>
        /// <param name="extraAssemblyBindings"></param>
        private ModulesService(IEnumerable<ClientModule> modules, List<AssemblyBinding> extraAssemblyBindings)
            : this(modules)
        {
            // Runs after the chained constructor, so it replaces the empty list that the field
            // initializer created.
            this.extraAssemblyBindings = extraAssemblyBindings;
        }

        internal static ModulesService CreateEmptyWithOnlyAssemblyBindings(List<AssemblyBinding> assemblyBindings)
        {
            return new ModulesService(Array.Empty<ClientModule>(), assemblyBindings);
        }

        /// <summary>
        /// The other constructors end up here. A null modules argument throws before any state is
        /// set.
        /// </summary>
        private ModulesService(IEnumerable<ClientModule> modules, string cobrandingIdToUse)
        {
            Robustness.ValidateArgumentNotNull(nameof(modules), modules);

            this.modules = new List<ClientModule>(modules);
            publicResources = new Dictionary<ResourceIdentifier, Resource>();
            CobrandingModuleInUse = null;
            foreach (ClientModule currentModule in this.modules)
            {
                // Is this module a co-branding module? 
                if (IsCobrandingModule(currentModule))
                {
                    // If cobrandingIdToUse is set check if the id of the module is exactly 
                    // the one that we want to load. For now the id of the client is the id of the module.
                    // However, this might change in the future.
                    if (cobrandingIdToUse != null)
                    {
                        // The comparison ignores case, and the id is formatted with
                        // Guid.ToString() ("D" format). A module whose id does not match is
                        // skipped completely, so its resources are never registered either.
                        if (currentModule.Id.ToString().Equals(cobrandingIdToUse, StringComparison.OrdinalIgnoreCase) == false)
                        {
                            continue;
                        }
                    }
                    // Later matches overwrite earlier ones. With several matching modules, the
                    // last one in list order is kept.
                    CobrandingModuleInUse = currentModule;
                }

                foreach (Resource currentResource in currentModule.Resources)
                {
                    // The check keeps Add from throwing on a duplicate identifier and keeps the
                    // first registration.
                    if (!this.publicResources.ContainsKey(currentResource.Identifier))
                    {
                        this.publicResources.Add(currentResource.Identifier, currentResource);
                    }
                }
            }
        }

        internal ModulesService(IEnumerable<ClientModule> modules, IEnumerable<string> moduleFolders)
            : this(modules, moduleFolders, null /*cobrandingIdToUse*/)
        {
        }

        internal ModulesService(IEnumerable<ClientModule> modules, IEnumerable<string> moduleFolders, string cobrandingIdToUse)
            : this(modules, cobrandingIdToUse)
        {
            // Stays null when a constructor without module folders is used.
            this.ModuleFolders = moduleFolders;
        }

        internal IEnumerable<string> ModuleFolders { get; set; }
        internal ClientModule CobrandingModuleInUse { get; }

        /// <summary>
        /// Returns the internal list itself, not a copy. Changes made by callers are visible here,
        /// but publicResources is not updated to match.
        /// </summary>
        internal List<ClientModule> Modules => modules;

        internal int ModuleCount => modules.Count;


        /// <summary>
        /// Gets the full path of the given resource for the current UI culture,
        /// falling back to the invariant culture.
        /// </summary>
        /// <param name="resourceName">The name of the resource to get.</param>
        /// <value>The full path of the resource.</value>
        /// <include file="Code-examples/ApplicationModel/GetResourcePath.cs.xml" path="examples/example" />
        [ApiVersion("2.2.0")]
        [ActionModsApi]
        public string GetResourcePath(string resourceName)
        {
            // The lookup uses the calling thread's UI culture. It only matches when a resource was
            // registered for exactly that culture; a neutral parent culture is never tried.
            var cultureToUse = Thread.CurrentThread.CurrentUICulture;
            var resourceIdentifier = new ResourceIdentifier(resourceName, cultureToUse);
            Resource resource;
            if (publicResources.TryGetValue(resourceIdentifier, out resource))
            {
                return resource.FullPath;
            }
            // Returns null when neither the culture-specific entry nor the invariant entry exists.
            return GetInvariantResourcePath(resourceName);
        }

        /// <summary>
        /// Gets the directory for the given resource.
        /// </summary>
        /// <param name="resourceName">The name of the resource to get.</param>
        /// <value>The directory holding the resource.</value>
        /// <include file="Code-examples/ApplicationModel/GetResourcePath.cs.xml" path="examples/example" />
        [ApiVersion("3.1.0")]
        [ActionModsApi]
        public string GetResourceDirectoryPath(string resourceName)
        {
            var resourcePath = GetResourcePath(resourceName);
            // Passes a null path through unchanged, so a missing resource gives null instead of an
            // exception.
            return resourcePath == null ? null : Path.GetDirectoryName(resourcePath);
        }

        /// <summary>
        /// Gets the full path of the given resource in the invariant culture.
        /// </summary>
        /// <param name="resourceName">The name of the resource to get.</param>
        /// <value>The full path of the resource.</value>
        /// <include file="Code-examples/ApplicationModel/GetResourcePath.cs.xml" path="examples/example" />
        internal string GetInvariantResourcePath(string resourceName)
        {
            // Invariant resources are keyed with a null culture.
            var resourceIdentifier = new ResourceIdentifier(resourceName, null);
            Resource resource;
            if (publicResources.TryGetValue(resourceIdentifier, out resource))
            {
                return resource.FullPath;
            }
            return null;
        }

        /// <summary>
        /// Gets the full paths of all resources whose name matches the predicate.
        /// </summary>
        /// <param name="resourceNameSpecifier">Predicate determining match for resource name in publicResources.</param>
        /// <value>A list of the full paths of the resources whose name matches according to the predicate.</value>
        /// <include file="Code-examples/ApplicationModel/GetResourcePaths.cs.xml" path="examples/example" />
        internal IEnumerable<string> GetInvariantResourcePaths(Predicate<string> resourceNameSpecifier)
        {
            // The iteration is lazy. The predicate runs only when the result is enumerated, and
            // the dictionary must not change while that happens.
            foreach (var kvp in publicResources)
            {
                if (resourceNameSpecifier(kvp.Key.Name))
                {
                    yield return kvp.Value.FullPath;
                }
            }
        }

        /// <summary>
        /// Gets the information about all resources given a certain specifier.
        /// </summary>
        /// <param name="resourceName">The name of the resource to specify.</param>
        /// <value>
        /// A list of all cultures and their associated full path for the resources with the specific name.
        /// </value>
        internal IEnumerable<(string culture, string fullPath)> GetResourcePathsForAllCultures(string resourceName)
        {
            foreach (KeyValuePair<ResourceIdentifier, Resource> kvp in publicResources)
            {
                if (kvp.Key.Name == resourceName)
                {
                    // Culture.Name is read for every matching entry. Invariant entries have a
                    // null culture and give a null culture name.
                    yield return (kvp.Key.Culture?.Name, kvp.Value.FullPath);
                }
            }
        }

        /// <summary>
        /// Gets the resources regardless of which module they belong to whose name matches the predicate.
        /// </summary>
        /// <param name="resourceNameSpecifier">Predicate determining match for resource name in publicResources.</param>
        /// <value>An enumerable with all resources matching.</value>
        /// <include file="Code-examples/ApplicationModel/GetResources.cs.xml" path="examples/example" />
        internal IEnumerable<Resource> GetResources(Predicate<string> resourceNameSpecifier)
        {
            // Evaluated lazily in the same way as GetInvariantResourcePaths.
            return publicResources.Where(resource => resourceNameSpecifier(resource.Key.Name)).Select(kvp => kvp.Value);
        }

        /// <summary>
        /// Gets the module that holds the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly to get module for</param>
        /// <returns>The module holding the assembly, null if none found.</returns>
        /// <include file="Code-examples/ApplicationModel/GetModule.cs.xml" path="examples/example" />
        internal ClientModule GetModule(Assembly assembly)
        {
            foreach (ClientModule module in modules)
            {
                foreach (AssemblyBinding assemblyBinding in module.Bindings)
                {
                    // Compares full display names, so version, culture and public key token must
                    // all be equal. A module with the same simple name but a different version
                    // does not match.
                    if (assembly.FullName == assemblyBinding.AssemblyName.FullName)
                    {
                        // The first module in list order that binds the assembly wins.
                        return module;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the module with the specified id.
        /// </summary>
        /// <param name="id">The id of the module to get.</param>
        /// <returns>The module with the specified id or null if there was no such module.</returns>
        /// <include file="Code-examples/ApplicationModel/GetModule.cs.xml" path="examples/example" />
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
        /// Gets all assemblies that are available to the client.
        /// </summary>
        /// <returns>The list of assemblies.</returns>
        /// <include file="Code-examples/ApplicationModel/GetAvailableAssemblies.cs.xml" path="examples/example" />
        internal IEnumerable<AssemblyName> GetAvailableAssemblies()
        {
            // ToList makes a snapshot, so later changes to the modules do not affect a result that
            // has already been returned.
            return GetAvailableAssemblyBindings().Select(assemblyBinding => assemblyBinding.AssemblyName).ToList();
        }

        /// <summary>
        /// Gets all assembly bindings that are available to the client.
        /// </summary>
        /// <returns>The list of assembly bindings.</returns>
        /// <include file="Code-examples/ApplicationModel/GetAvailableAssemblies.cs.xml" path="examples/example" />
        internal IList<AssemblyBinding> GetAvailableAssemblyBindings()
        {
            var assemblyNames = new List<AssemblyBinding>();
            foreach (ClientModule module in modules)
            {
                assemblyNames.AddRange(module.Bindings);
            }
            // Extra bindings come after module bindings, so searches that take the first match
            // prefer the module copies.
            assemblyNames.AddRange(extraAssemblyBindings);
            return assemblyNames;
        }

        /// <summary>
        /// Gets all registered resource names.
        /// </summary>
        /// <returns>The list of resource names.</returns>
        /// <include file="Code-examples/ApplicationModel/GetAvailableResources.cs.xml" path="examples/example" />
        internal IEnumerable<ResourceIdentifier> GetAvailablePublicResourceNames()
        {
            // Returns the live key collection. Changing publicResources while a caller enumerates
            // it throws.
            return publicResources.Keys;
        }


        /// <summary>
        /// Gets the assembly bindings found in the given paths, including their subdirectories.
        /// </summary>
        /// <param name="pathsToProbe">Paths to probe.</param>
        /// <returns>Returns a list of <see cref="AssemblyBinding"/>.</returns>
        internal static List<AssemblyBinding> GetAssemblyBindingsFromPaths(IEnumerable<string> pathsToProbe)
        {
            // The HashSet removes duplicates by assembly full name. A second copy of the same
            // assembly found deeper in the tree is dropped.
            var addedBindings = new HashSet<string>();
            return GetAssemblyBindingsFromPaths(pathsToProbe, SearchOption.AllDirectories, addedBindings);
        }


        private static List<AssemblyBinding> GetAssemblyBindingsFromPaths(IEnumerable<string> pathsToProbe, SearchOption searchOption, HashSet<string> addedBindings)
        {
            var assemblyBindings = new List<AssemblyBinding>();

            var foundBindings = GetAssembliesFromPaths(pathsToProbe, searchOption);

            foreach (AssemblyBinding assemblyBinding in foundBindings)
            {
                // The first path in probe order wins for a given full name. The shared set also
                // lets repeated calls exclude names seen earlier.
                if (!addedBindings.Contains(assemblyBinding.AssemblyName.FullName))
                {
                    assemblyBindings.Add(assemblyBinding);
                    addedBindings.Add(assemblyBinding.AssemblyName.FullName);
                }
            }

            return assemblyBindings;
        }

        /// <summary>
        /// Resolves a type name into a type received from separate assemblies.
        /// </summary>
        /// <param name="fullTypeName"></param>
        /// <returns>The resolved type.</returns>
        [DoNotUseOutsideAssembly]
        internal Type ResolveType(string fullTypeName)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("fullTypeName", fullTypeName);

            // Builds the assembly list once and passes it to the static overload.
            var availableAssemblies = new List<AssemblyName>(GetAvailableAssemblies());
            return ResolveType(fullTypeName, availableAssemblies);
        }

        /// <summary>
        /// Resolves a type name into a type received from separate assemblies.
        /// </summary>
        /// <param name="fullTypeNames"></param>
        /// <returns></returns>
        [DoNotUseOutsideAssembly]
        internal Type[] ResolveTypes(string[] fullTypeNames)
        {
            Robustness.ValidateArgumentNotNull(nameof(fullTypeNames), fullTypeNames);

            // The list is built once and reused for every name instead of being rebuilt per type.
            var availableAssemblies = new List<AssemblyName>(GetAvailableAssemblies());
            var resolvedTypes = new Type[fullTypeNames.Length];
            for (int i = 0; i < fullTypeNames.Length; i++)
            {
                resolvedTypes[i] = ResolveType(fullTypeNames[i], availableAssemblies);
            }

            return resolvedTypes;
        }

        internal static Type ResolveType(string fullTypeName, List<AssemblyName> availableAssemblies)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("fullTypeName", fullTypeName);

            // Everything after the first top-level ", " is parsed as the assembly display name.
            var sourceAssemblyName = GetAssemblyName(fullTypeName);

            // Try loading an exact assembly match
            AssemblyName assemblyName = availableAssemblies.Find(name => name.FullName.Equals(sourceAssemblyName.FullName)
                && name.CultureInfo.Equals(sourceAssemblyName.CultureInfo)
                && name.Version.Equals(sourceAssemblyName.Version)
                && AreEqual(name.GetPublicKeyToken(), sourceAssemblyName.GetPublicKeyToken()));

            if (assemblyName != null)
            {
                // Loads by the matched name, not by file path. Whether the load succeeds depends
                // on the runtime's normal probing rules.
                Assembly assembly = Assembly.Load(assemblyName);
                // Returns null instead of throwing, so the weak-name fallback can run next.
                Type type = assembly.GetType(fullTypeName, false);
                if (type == null)
                {
                    // Did not find exact type. Try loading "the next best".
                    type = assembly.GetType(GetWeakTypeName(fullTypeName));
                }

                return type;
            }

            //Failed to find exact assembly.  Try loosening criteria.
            assemblyName = availableAssemblies.Find(name =>
            {
                bool isMatch = (name.Name == sourceAssemblyName.Name);

                if (isMatch && sourceAssemblyName.CultureInfo != null)
                {
                    isMatch = isMatch && name.CultureInfo.Equals(sourceAssemblyName.CultureInfo);
                }

                if (isMatch && sourceAssemblyName.GetPublicKeyToken() != null)
                {
                    isMatch = isMatch && AreEqual(name.GetPublicKeyToken(), sourceAssemblyName.GetPublicKeyToken());
                }

                return isMatch;
            });
            if (assemblyName == null)
            {
                return null;
            }
            // Type.GetType can return null here as well, for example when the assembly cannot be
            // loaded or the type is missing.
            return Type.GetType(GetWeakTypeName(fullTypeName) + ", " + assemblyName);
        }

        private static string GetWeakTypeName(string fullTypeName)
        {
            // Only return the non-assembly information of the string
            int assemblyDividerIdx = GetAssemblyDividerIndex(fullTypeName);
            return fullTypeName.Substring(0, assemblyDividerIdx);
        }

        private static AssemblyName GetAssemblyName(string typeName)
        {
            // Find behind the first ',' outside of generic argument brackets
            int assemblyDividerIdx = GetAssemblyDividerIndex(typeName);
            // The +2 skips the ", " separator itself.
            return new AssemblyName(typeName.Substring(assemblyDividerIdx + 2));
        }

        private static int GetAssemblyDividerIndex(string typeName)
        {
            int depth = 0;
            for (int i = 0; i < typeName.Length - 1; i++)
            {
                char c = typeName[i];
                if (c == '[')
                {
                    depth++;
                }
                else if (c == ']')
                {
                    depth--;
                }
                else if (depth == 0 && c == ',' && typeName[i + 1] == ' ')
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Compares byte arrays by content, because == on arrays only compares references. Two
        /// nulls count as equal, and a null against a non-null array never does.
        /// </summary>
        private static bool AreEqual(byte[] first, byte[] second)
        {
            // Known bug: x==y does a referense check....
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

            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Directory.GetFiles throws for a path that does not exist or cannot be read. Only the two
        /// load exceptions below are caught, per file.
        /// </summary>
        private static IEnumerable<AssemblyBinding> GetAssembliesFromPaths(IEnumerable<string> pathsToProbe, SearchOption searchOption)
        {
            var foundBindings = new List<AssemblyBinding>();

            foreach (var path in pathsToProbe)
            {
                var assemblyPaths = Directory.GetFiles(path, "*.dll", searchOption);
                foreach (var assemblyPath in assemblyPaths)
                {
                    // do not try to load in native dlls
                    if (KnownNativeDlls.Dlls.Contains(Path.GetFileName(assemblyPath)))
                    {
                        continue;
                    }

                    try
                    {
                        var assemblyName = AssemblyName.GetAssemblyName(assemblyPath);
                        // assemblyPath already includes path, so only its full form is taken.
                        var foundAssemblyBinding = new AssemblyBinding(assemblyName,
                                                                       new Uri(Path.GetFullPath(assemblyPath)).AbsoluteUri);
                        foundBindings.Add(foundAssemblyBinding);
                    }
                    catch (FileNotFoundException)
                    {
                        // This can happen if we find a .NET executable
                    }
                    catch (BadImageFormatException)
                    {
                        // This can happen if we find a native dll
                    }
                }
            }

            return foundBindings;
        }

        /// <summary>
        /// A module counts as co-branding when any of its resources is published as
        /// "cobranding.config", ignoring case.
        /// </summary>
        private bool IsCobrandingModule(ClientModule module)
        {
            foreach (Resource resource in module.Resources)
            {
                if (resource.PublicName.Equals("cobranding.config", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
