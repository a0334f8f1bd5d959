using System;
using System.IO;
using System.Reflection;
using Elteno.Dxp.Internal;
using System.Collections.Generic;
using System.Collections;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    [Serializable]
    internal class ClientModuleCollection : IEnumerable<ClientModule>
    {
        private Dictionary<Guid, ClientModule> modules;

        public ClientModuleCollection()
        {
            modules = new Dictionary<Guid, ClientModule>();
        }

        public ClientModuleCollection(string pathToSearch)
            : this()
        {
            foreach (ClientModule clientModule in ReadModulesFromFolderOrImmediateSubFolders(pathToSearch))
            {
                Add(clientModule);
            }
        }

        /// <summary>
        /// Merges the modules from <paramref name="newModules"/> with the existing ones
        /// by adding all modules and then overwriting on conflicts.
        /// </summary>
        /// <param name="newModules"></param>
        private void Merge(ClientModuleCollection newModules)
        {
            foreach (ClientModule module in newModules)
            {
                Add(module);
            }
        }

        public void Add(string pathToSearch, Predicate<ClientModule> skipModulesFilter)
        {
            foreach (ClientModule clientModule in ReadModulesFromFolderOrImmediateSubFolders(pathToSearch))
            {
                if (!skipModulesFilter(clientModule))
                {
                    Add(clientModule);
                }
            }
        }

        /// <summary>
        /// Adds the ClientModule. Overrides already existing modules if the new one is a higher version. Otherwise discards the new one.
        /// </summary>
        /// <param name="clientModule"></param>
        public void Add(ClientModule clientModule)
        {
            // Keyed by Id: a duplicate Id replaces the stored module only for a strictly higher
            // version; equal or lower ones are discarded.
            ClientModule existing = this[clientModule.Id];
            if (existing == null)
            {
                modules.Add(clientModule.Id, clientModule);
            }
            else
            {
                if (existing.Version < clientModule.Version)
                {
                    modules[clientModule.Id] = clientModule;
                }
            }
        }

#pragma warning disable CA1043 // Use Integral Or String Argument For Indexers. Naming.
        public ClientModule this[Guid id]
#pragma warning restore CA1043 // Use Integral Or String Argument For Indexers
        {
            get
            {
                ClientModule result;
                if (!modules.TryGetValue(id, out result))
                {
                    return null;
                }
                return result;
            }
        }

        public int Count
        {
            get
            {
                return modules.Count;
            }
        }

        /// <summary>
        /// Returns true if the collection contains a client module with the specified id and version.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public bool Contains(Guid id, Version version)
        {
            // A linear scan, since the dictionary is keyed only by Id; with one module per Id this
            // is at most one Id match.
            foreach (ClientModule module in modules.Values)
            {
                if (module.Id == id && module.Version == version)
                {
                    return true;
                }
            }
            return false;
        }

        public bool Contains(Guid id)
        {
            return modules.ContainsKey(id);
        }

        public bool TryGetByName(string name, out ClientModule module)
        {
            module = null;

            if (!String.IsNullOrEmpty(name))
            {
                foreach (var clientModule in modules.Values)
                {
                    if (clientModule.Name == name)
                    {
                        module = clientModule;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds an assembly binding that can be used when loading the specified assembly.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        public AssemblyBinding ResolveReference(AssemblyName assemblyName)
        {
            // Returns the first compatible binding; dictionary enumeration order sets which module
            // wins when several match.
            foreach (ClientModule clientModule in modules.Values)
            {
                foreach (AssemblyBinding binding in clientModule.Bindings)
                {
                    if (binding.IsCompatibleWith(assemblyName))
                    {
                        return binding;
                    }
                }
            }
            return null;
        }

        public static ClientModuleCollection CollectClientModules(string pathToLookIn)
        {
            return CollectClientModules(new string[] { pathToLookIn });
        }

        public static ClientModuleCollection CollectClientModules(IEnumerable<string> pathsToLookIn)
        {
            var data = new ClientModuleCollection();
            foreach (string pathToLookIn in pathsToLookIn)
            {
                // Across folders, Add keeps the highest version for each Id.
                data.Merge(new ClientModuleCollection(pathToLookIn));
            }
            return data;
        }

        /// <summary>
        /// Returns true if the <paramref name="specification"/> was sufficient to pick the client modules
        /// (unless the specification is <code>null</code>).
        /// Setting <paramref name="nonEssentialModules"/> to an empty collection will make the call
        /// always return <code>true</code>.
        /// </summary>
        /// <param name="moduleFolders">
        /// The paths where to look for modules .
        /// </param>
        /// <param name="specification"></param>
        /// <param name="clientModules"></param>
        /// <param name="nonEssentialModules">
        /// An optional hashset containing the guids of modules that should not fail the specification, if they are not found.
        /// </param>
        /// <param name="intendedPlatform"></param>
        /// <param name="targetFramework"></param>
        /// <param name="intendedClient"></param>
        /// <returns></returns>
        public static bool ReadClientModules(IEnumerable<string> moduleFolders, ModuleReferenceCollection specification, out ClientModuleCollection clientModules, HashSet<Guid> nonEssentialModules = null,
            IntendedPlatform intendedPlatform = null, TargetFramework targetFramework = null, IntendedClient intendedClient = null)
        {
            if (intendedPlatform == null)
            {
                intendedPlatform = IntendedPlatform.MyPlatform;
            }
            if (targetFramework == null)
            {
                targetFramework = TargetFramework.MyFramework;
            }
            if (intendedClient == null)
            {
                intendedClient = IntendedClient.Forms;
            }
            if (specification != null)
            {
                return ReadModulesWithSpecification(specification, moduleFolders, out clientModules, nonEssentialModules, intendedPlatform, targetFramework, intendedClient);
            }
            else
            {
                clientModules = ReadModulesWithHighestVersionNumber(moduleFolders, intendedPlatform, targetFramework, intendedClient);
                // With no specification the result always returns false, even though modules were
                // chosen.
                return false;
            }
        }

        private static ClientModuleCollection ReadModulesWithHighestVersionNumber(IEnumerable<string> moduleFolders,
            IntendedPlatform myPlatform, TargetFramework myFramework, IntendedClient intendedClient)
        {
            Dictionary<Guid, ClientModule> clientModules = new Dictionary<Guid, ClientModule>();
            foreach (string root in moduleFolders)
            {
                //foreach folder in modules/*/**  (that are modulefolders)
                foreach (ClientModule module in ReadModulesFromFolderOrImmediateSubFolders(root))
                {
                    if (myPlatform.Includes(module.IntendedPlatform) && myFramework.IsCompatible(module.TargetFramework) && intendedClient.Includes(module.IntendedClient))
                    {
                        //if no such module.HighestVersion is defined 
                        if (!clientModules.TryGetValue(module.Id, out var highestVersionModule))
                        {
                            highestVersionModule = module;
                        }
                        //if moduleFolder.version > module.HighestVersion then
                        //  module.HighestVersion = modulefolder.version
                        // assign it
                        if (module.Version >= highestVersionModule.Version)
                        {
                            clientModules[module.Id] = module;
                        }
                    }
                }
            }

            ClientModuleCollection result = new ClientModuleCollection();
            foreach (var module in clientModules.Values)
            {
                result.Add(module);
            }
            return result;
        }

        private static bool ReadModulesWithSpecification(ModuleReferenceCollection specification, IEnumerable<string> moduleFolders,
            out ClientModuleCollection clientModules, HashSet<Guid> nonEssentialModules, IntendedPlatform myPlatform, TargetFramework myFramework, IntendedClient intendedClient)
        {
            ClientModuleCollection managedModules = new ClientModuleCollection();

            // Despite its name, this flag means every reference was resolved exactly through its
            // path hint.
            bool mscorlibFound = true;
            //one pass try to open path hints
            foreach (ModuleReference moduleRef in specification)
            {
                string pathHint = moduleRef.PathHint;
                if (string.IsNullOrEmpty(pathHint))
                {
                    mscorlibFound = false;
                    break;
                }

                //test
                bool testOk = false;
                foreach (var allowedPath in moduleFolders)
                {
                    // The hint must lie under one of the allowed module folders, by
                    // case-insensitive prefix; otherwise the fast path is abandoned.
                    if (pathHint.StartsWith(allowedPath, StringComparison.OrdinalIgnoreCase))
                    {
                        testOk = true;
                        break;
                    }
                }
                if (!testOk)
                {
                    mscorlibFound = false;
                    break;
                }

                // The hint must hold a module with the exact id and version that also suits the
                // platform, framework and client.
                if (TryReadModuleFromFolder(pathHint, out var moduleFromPathHint) && //The module defined by this path hint does exist.
                    moduleFromPathHint.Id == moduleRef.SeriesId && // Has the correct id
                    moduleFromPathHint.Version == moduleRef.Version && //Id and version in file,
                    myPlatform.Includes(moduleFromPathHint.IntendedPlatform) && myFramework.IsCompatible(moduleFromPathHint.TargetFramework)
                    && intendedClient.Includes(moduleFromPathHint.IntendedClient)) //and the module as a whole is okey
                {
                    managedModules.Add(moduleFromPathHint);
                }
                else
                {
                    //the path is invalid or the module is invalid.
                    mscorlibFound = false;
                    break;
                }
            }
            if (mscorlibFound)
            {
                clientModules = managedModules;
                return true;
            }

            //second pass, test version numbers, take the highest matching version number if multiple exists.
            managedModules = new ClientModuleCollection();
            Dictionary<Guid, ClientModule> highestVersionForMajorVersion = new Dictionary<Guid, ClientModule>();
            foreach (string root in moduleFolders)
            {
                //foreach folder in modules/*/**  (that are modulefolders)
                foreach (ClientModule module in ReadModulesFromFolderOrImmediateSubFolders(root))
                {
                    // This pass filters by platform, target framework and client type.
                    if (myPlatform.Includes(module.IntendedPlatform) && myFramework.IsCompatible(module.TargetFramework) && intendedClient.Includes(module.IntendedClient))
                    {
                        //if specification contains module:
                        if (specification.Contains(module.Id, module.Version))
                        {
                            managedModules.Add(module);
                        }
                        else
                        {
                            //if specification contains the module with the same major version
                            if (specification.Contains(module.Id))
                            {
                                if (specification[module.Id].Version.Major == module.Version.Major)
                                {
                                    //ignore build and revision when comparing versions
                                    //if moduleFolder.version > module.HighestVersion then
                                    // assign it
                                    if (!highestVersionForMajorVersion.TryGetValue(module.Id, out var highestVersionModule))
                                    {
                                        highestVersionModule = module;
                                    }
                                    if (module.Version >= highestVersionModule.Version)
                                    {
                                        highestVersionForMajorVersion[module.Id] = module;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            //go through the the managed module specification again and add highest version if some module was missing.
            mscorlibFound = true;
            foreach (ModuleReference specificationModuleReference in specification)
            {
                // A missing module fails the result unless it is listed as non-essential. A
                // same-major substitute is still added even when the result is false.
                if (!managedModules.Contains(specificationModuleReference.SeriesId, specificationModuleReference.Version))
                {
                    if (nonEssentialModules == null || !nonEssentialModules.Contains(specificationModuleReference.SeriesId))
                    {
                        mscorlibFound = false;
                    }
                    if (highestVersionForMajorVersion.TryGetValue(specificationModuleReference.SeriesId, out var module))
                    {
                        managedModules.Add(module);
                    }
                }
            }
            clientModules = managedModules;
            return mscorlibFound;
        }

        public static IEnumerable<ClientModule> GetAllModules(IEnumerable<string> moduleFolders)
        {
            foreach (string root in moduleFolders)
            {
                //foreach folder in modules/*/**  (that are modulefolders) for all root paths
                foreach (ClientModule module in ReadModulesFromFolderOrImmediateSubFolders(root))
                {
                    yield return module;
                }
            }
        }

        private static bool TryReadModuleFromFolder(string folderPath, out ClientModule clientModule)
        {
            if (!String.IsNullOrEmpty(folderPath))
            {
                // Any module.xml parse error other than IO or access errors passes up to the
                // caller.
                string moduleDocFileName = Path.Combine(folderPath, "module.xml");

                // Catch if path is not a valid directory or if permissions are insufficient
                try
                {
                    if (File.Exists(moduleDocFileName))
                    {
                        clientModule = new ClientModule(folderPath);
                        return true;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (IOException)
                {
                }
            }

            clientModule = null;
            return false;
        }

        /// <summary>
        /// Searches one level only: the folder itself when it holds module.xml, otherwise its
        /// immediate subfolders.
        /// </summary>
        private static IEnumerable<ClientModule> ReadModulesFromFolderOrImmediateSubFolders(string folderPath)
        {
            if (TryReadModuleFromFolder(folderPath, out var clientModule))
            {
                yield return clientModule;
            }
            else
            {
                string[] subDirs = new string[0];

                // Catch if path is not a valid directory or if permissions are insufficient
                try
                {
                    if (Directory.Exists(folderPath))
                    {
                        // Unreadable or missing folders give no subfolders, so they yield nothing
                        // instead of throwing.
                        subDirs = Directory.GetDirectories(folderPath);
                    }
                }
                catch (UnauthorizedAccessException)
                {
                }
                catch (IOException)
                {
                }
                
                foreach (string subDir in subDirs)
                {
                    if (TryReadModuleFromFolder(subDir, out clientModule))
                    {
                        yield return clientModule;
                    }
                }
            }
        }

        public IEnumerator<ClientModule> GetEnumerator()
        {
            return modules.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
