using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.XPath;
using log4net;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// Manages a list of ServerModules.
    /// </summary>
    internal class ServerModules : IEnumerable<ServerModule>
    {
        /// <summary>
        /// The module's relative path to the manifest.
        /// <para/>
        /// Please don't localize this string.
        /// </summary>
        private const string ManifestFileName = "manifest.xml";

        /// <summary>
        /// All filters are applied as the manifest is read. The two framework lists ignore the
        /// caller's client, platform and framework and are used only by the AnalystCompatible
        /// properties.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ServerModules));
        private readonly List<ServerModule> modules;
        private readonly List<ServerModule> analystCompatibleDotnetFrameworkModules;
        private readonly List<ServerModule> dotnetCoreModules;
        private bool forceUpdate;

        /// <summary>
        /// Empty list constructor.
        /// </summary>
        public ServerModules()
        {
            modules = new List<ServerModule>();
            analystCompatibleDotnetFrameworkModules = new List<ServerModule>();
            dotnetCoreModules = new List<ServerModule>();
            forceUpdate = false;
        }

        /// <summary>
        /// Returns true if the module areas manifest could not be found.
        /// </summary>
        public bool FailedToFetchAreaManifest { get; private set; }

        /// <summary>
        /// Creates a ServerModules from an external file in the info.Server. Fails silently.
        /// </summary>
        public ServerModules(LoginInfo info, IntendedClient intendedClient, IntendedPlatform intendedPlatform, TargetFramework targetFramework) : this()
        {
            Log.InfoFormat("Initating server modules from '{0}' with client={1}, platform={2} and framework={3}", info.Server.Uri, intendedClient, intendedPlatform, targetFramework);

            var relativeUriString = info.GetRelativeUpdateUri(ManifestFileName);

            try
            {
                // Only EltenoHttpClientException is caught. Invalid XML or a bad module element
                // propagates to the caller, while a failed request leaves the list empty and sets
                // FailedToFetchAreaManifest.
                EltenoHttpClient.ExecuteRequestOnAnyEltenoServerWithRetry(relativeUriString, EltenoPrincipal.CurrentNotNull, RetryOptions.AllowDuplicates, RequestOptions.Get(), requestApply: null, response =>
                {
                    using (Stream stream = response.GetBodyAsStreamNotNull())
                    {
                        Init(SafeXmlHelper.GetXPathDocument(stream), intendedClient, intendedPlatform, targetFramework);
                        return true;
                    }
                });
            }
            catch (EltenoHttpClientException)
            {
                FailedToFetchAreaManifest = true;
            }
        }

        /// <summary>
        /// Adds server modules from the given document. Only adds modules compatible with the given client and platform.
        /// </summary>
        private void Init(XPathDocument doc, IntendedClient intendedClient, IntendedPlatform intendedPlatform, TargetFramework targetFramework)
        {
            XPathNavigator navigator = doc.CreateNavigator();
            navigator.MoveToRoot();
            // The navigator descends from the root into the first child of the document element.
            // Each sibling at that level is then checked for "modules" or "forceUpdate".
            navigator.MoveToFirstChild(); // modulelist or module
            navigator.MoveToFirstChild();

            do
            {
                switch (navigator.Name)
                {
                    case "modules":
                        if (navigator.MoveToFirstChild())
                        {
                            do
                            {
                                var m = new ServerModule(navigator);
                                if (intendedClient.Includes(m) && intendedPlatform.Includes(m) && targetFramework.IsCompatible(m))
                                {
                                    modules.Add(m);
                                }

                                // This runs for every module, whether or not it passed the filter
                                // above. A NetFramework module that is not for Forms goes into
                                // neither list, and ANY modules go into neither list either.
                                if (m.TargetFramework.Equals(TargetFramework.NetFramework) && IntendedClient.Forms.Includes(m))
                                {
                                    analystCompatibleDotnetFrameworkModules.Add(m);
                                }
                                else if (m.TargetFramework.Equals(TargetFramework.NetCore))
                                {
                                    dotnetCoreModules.Add(m);
                                }

                            } while (navigator.MoveToNext());

                            navigator.MoveToParent();
                        }
                        break;
                    case "forceUpdate":
                        // A value that is missing or not "true"/"false" means no forced update.
                        if (!bool.TryParse(navigator.InnerXml, out forceUpdate))
                        {
                            forceUpdate = false;
                        }
                        break;
                    default:
                        break;
                }
            }
            while (navigator.MoveToNext());
        }

        /// <summary>
        /// Adds the specific module to the list of ServerModules.
        /// </summary>
        public void Add(ServerModule module)
        {
            modules.Add(module);
        }

        /// <summary>
        /// Returns true if these modules contain an occurrence of the module with the given Guid and version.
        /// </summary>
        /// <param name="id">the Id to check for</param>
        /// <param name="version">the version of the module</param>
        /// <returns>true if ServerModules contain a server module with the given id and version</returns>
        public bool Contains(Guid id, Version version)
        {
            foreach (ServerModule module in modules)
            {
                if (module.Id == id && module.Version == version)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if the area contains modules that are intended for Analyst and they are all compiled against .NET Core.
        /// </summary>
        public bool AnalystCompatibleModulesAreOnlyForNetCore
        {
            get
            {
                return dotnetCoreModules.Count > 0 && analystCompatibleDotnetFrameworkModules.Count == 0;
            }
        }

        /// <summary>
        /// Returns true if the area contains modules that are intended for Analyst and they are all compiled against .NET Framework.
        /// </summary>
        public bool AnalystCompatibleModulesAreOnlyForNetFramework
        {
            get
            {
                return analystCompatibleDotnetFrameworkModules.Count > 0 && dotnetCoreModules.Count == 0;
            }
        }

        /// <summary>
        /// Returns true if the area contains modules that are intended for Analyst and some that are .NET and .NET Core.
        /// </summary>
        public bool AnalystCompatibleModulesAreForBothFrameworks
        {
            get
            {
                return analystCompatibleDotnetFrameworkModules.Count > 0 && dotnetCoreModules.Count > 0;
            }
        }

        /// <summary>
        /// Removes the specific module from the list of ServerModules.
        /// </summary>
        public void Remove(Guid id, Version version)
        {
            // Only exact id and version matches are removed. Duplicates are all removed.
            modules.RemoveAll(serverModule => (serverModule.Id == id && serverModule.Version == version));
        }

        /// <summary>
        /// Removes all modules with the given Id if its version is less than the given version.
        /// </summary>
        public void RemoveAllWithLesserVersion(Guid id, Version version)
        {
            modules.RemoveAll(serverModule => (serverModule.Id == id && serverModule.Version < version));
        }

        /// <summary>
        /// Removes all language pack modules except for the specified language code.
        /// </summary>
        public void RemoveAllLanguagePacksExceptFor(string languageCode)
        {
            // Matches are collected first and removed afterwards, because removing from modules
            // while enumerating it would invalidate the enumerator.
            List<Tuple<Guid, Version>> modulesToRemove = new List<Tuple<Guid, Version>>();

            // Find all modules to remove
            foreach (ServerModule module in this)
            {
                // An empty LanguagePackCulture marks a non-language-pack module, which is always
                // kept. The comparison ignores case.
                if (module.LanguagePackCulture.Length > 0
                    && string.Compare(module.LanguagePackCulture, languageCode, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    modulesToRemove.Add(new Tuple<Guid, Version>(module.Id, module.Version));
                }
            }

            // Remove them
            foreach (Tuple<Guid, Version> moduleIdAndVersion in modulesToRemove)
            {
                Remove(moduleIdAndVersion.Item1, moduleIdAndVersion.Item2);
            }
        }

        /// <summary>
        /// Returns a list of all cultures found in the language packs of the current list of ServerModules.
        /// This is usually on a Deployment Area, so the cultures listed is the cultures you can install.
        /// </summary>
        public IEnumerable<CultureInfo> GetAllCulturesOnDeploymentArea(Version myVersion)
        {
            var languageCodes = new HashSet<string>();

            // Find all culture codes
            foreach (ServerModule module in this)
            {
                if (module.LanguagePackCulture.Length > 0
                    && !languageCodes.Contains(module.LanguagePackCulture)
                    && module.Version.Major == myVersion.Major)
                {
                    languageCodes.Add(module.LanguagePackCulture);
                }
            }

            var result = new List<CultureInfo>();

            // Create them
            foreach (string languageCode in languageCodes)
            {
                result.Add(new CultureInfo(languageCode));
            }

            return result;
        }

        /// <summary>
        /// Returns true is this list of ServerModules only contains language packs for the given
        /// language code.
        /// </summary>
        public bool OnlyContainsLanguagePacksForLanguageCode(string languageCode)
        {
            // An empty list returns true.
            foreach (ServerModule module in this)
            {
                if (module.LanguagePackCulture.Length == 0)
                {
                    return false;
                }

                if (string.Compare(module.LanguagePackCulture, languageCode, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The number of modules in this object.
        /// </summary>
        public int Count
        {
            get { return modules.Count; }
        }

        /// <summary>
        /// True if areamanifest wants the client to forcibly update.
        /// </summary>
        public bool ForceUpdate
        {
            get { return forceUpdate; }
        }

        /// <summary>
        /// Caller is responsible for the contents of the returned ServerModules.
        /// </summary>
        public ServerModules Clone()
        {
            // This is a shallow copy. The ServerModule instances are shared, and
            // FailedToFetchAreaManifest and the two framework lists are not copied.
            ServerModules result = new ServerModules();
            result.modules.AddRange(modules);
            result.forceUpdate = forceUpdate;
            return result;
        }

        /// <summary>
        /// Returns the elteno version of the modules, 
        /// or null if the deployment area does not contain the Elteno base module.
        /// </summary>
        public Version GetEltenoVersion()
        {
            foreach (ServerModule element in this)
            {
                // The comparison uses the "D" format, so it ignores case and expects the
                // hyphenated GUID form.
                if (string.Compare(element.Id.ToString("D"), Module.GetModuleId(Module.ModuleName.Core), StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return element.Version;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a generic enumerator for these server modules
        /// </summary>
        /// <returns>an enumerator</returns>
        public IEnumerator<ServerModule> GetEnumerator()
        {
            return modules.GetEnumerator();
        }

        /// <summary>
        /// Returns a non-generic enumerator for these server modules
        /// </summary>
        /// <returns>an enumerator</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
