using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Elteno.Dxp.Framework.ModuleHandling;

namespace Elteno.Dxp.Assembly.Resolver
{
    /// <summary>
    /// ExternalAssemblyResolver used by applications hosted in external processes,
    /// these exclude Web Player and Automation Services
    /// </summary>
    // Instantiate and execute the ExternalAssemblyResolver from the EltenoExternalProcessStarter.exe:
    // Executing the resolver from EltenoExternalProcessStarter is currently necessary to get the desired behavior
    // for loading debugging symbols, where we load pdb symbols from a fixed location tied to the binaries location
    internal sealed class ExternalAssemblyResolver
    {
        private readonly List<AssemblyBinding> assemblyBindings;
        private readonly AssemblyResolver assemblyResolver;

        [Obsolete("Only used by the CEF subprocess via reflection.")]
        public ExternalAssemblyResolver()
            : this(true)
        {
        }

        /// <summary>
        /// When true, bindings and probing start from a "Modules" folder beside this assembly. If
        /// the location has no directory, this becomes the relative path "Modules".
        /// </summary>
        public ExternalAssemblyResolver(bool addDefaultModulesPath) // addDefaultModulesPath is required in order to load debugging symbols from formsrpc
        {
            this.assemblyResolver = new AssemblyResolver(AssemblyResolver.MatchingStrategy.UseAssemblyBinding);
            this.assemblyBindings = new List<AssemblyBinding>();

            if (addDefaultModulesPath)
            {
                // Always load dlls from the modules folder in the same folder as the assembly resolver dll 
                string modulesPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) ?? string.Empty, "Modules");
                // This replaces the list made above, so the field ends up holding this call's
                // list.
                this.assemblyBindings = GetAllAssemblyBindingsInModules(modulesPath);
                this.assemblyResolver.AddAssemblyBindings(this.assemblyBindings);
                this.assemblyResolver.AddProbingPath(modulesPath, true);
            }
        }

        public void AddProbingPath(string path, bool searchSubFolders)
        {
            // New bindings are appended, so for GetFullNameFromName earlier paths win over later
            // ones for the same name.
            var assemblyBindingsCandidate = GetAllAssemblyBindingsInModules(path);
            this.assemblyBindings.AddRange(assemblyBindingsCandidate);
            this.assemblyResolver.AddAssemblyBindings(assemblyBindingsCandidate);
            this.assemblyResolver.AddProbingPath(path, searchSubFolders);
        }

        /// <summary>
        /// Gets the full name of an assembly identified by its name.
        /// </summary>
        /// <param name="name">Assembly name without path.</param>
        /// <returns>Full AssemblyIdentity of the assembly with the provided name (if it resolved), otherwise "".</returns>
        public string GetFullNameFromName(string name)
        {
            foreach (AssemblyBinding bindingCandidate in this.assemblyBindings)
            {
                // Case-insensitive, first match wins. Returns the empty string when no binding
                // matches.
                if (string.Compare(bindingCandidate.AssemblyName.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return bindingCandidate.AssemblyName.FullName;
                }
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Sets the matching strategy.
        /// This specifies where the resolver should look for assemblies.
        /// </summary>
        public void SetMatchingStrategy(string matchingStrategyName)
        {
            // Names are parsed case-insensitively. Unknown names are ignored and the current
            // strategy stays.
            if (Enum.TryParse(matchingStrategyName, true, out AssemblyResolver.MatchingStrategy matchingStrategy))
            {
                assemblyResolver.AssemblyResolveMatchingStrategy = matchingStrategy;
            }
        }
        
        public void StartResolving()
        {
            this.assemblyResolver.StartResolving();
        }

        private static List<AssemblyBinding> GetAllAssemblyBindingsInModules(string modulesPath)
        {
            List<AssemblyBinding> assemblyBindings = new List<AssemblyBinding>();
            IEnumerable<ClientModule> modules = ClientModuleCollection.GetAllModules(new string[] { modulesPath });
            foreach (ClientModule module in modules)
            {
                assemblyBindings.AddRange(module.Bindings);
            }
            return assemblyBindings;
        }
    }
}
