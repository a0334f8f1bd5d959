using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// Abstract base for a loaded module. The static part is a catalogue of the client's own module
    /// series ids per target framework and platform, plus the set of ids that count as part of the
    /// distribution.
    /// </summary>
    internal abstract class Module
    {
        private const string CoreNetFrameworkSeriesId = "42f3ded5-ee12-41d2-9651-39095eb570d9";
        private const string CoreNetCoreWindowsSeriesId = "214CC6D2-49DA-40C7-9BB6-F18981503D39";
        private const string CoreNetCoreLinuxSeriesId = "A8CF8ED5-B249-4B72-9488-39DC1BEA3BE3";
        private const string FormsNetFrameworkSeriesId = "33fb17b1-8e15-4f80-87a7-45db6a57d4ee";
        private const string HelpNetFrameworkSeriesId = "50320d6d-6b7e-4201-a679-d1c0129764f5";
        private const string LoaderNetFrameworkSeriesId = "0350d7b3-0a7b-4389-b3aa-1fbbd5b3fd12";
        private const string LoaderBootstrapNetFrameworkSeriesId = "15a8065d-8713-46c0-9a45-99129a0578de";
        private const string PrototypesCoreNetFrameworkSeriesId = "caedc538-9875-5641-afce-456df9d9fbbb";
        private const string PrototypesNetFrameworkSeriesId = "caedc538-8170-4205-afce-672df9d9fbbb";
        private const string StarterNetFrameworkSeriesId = "5a406762-da30-4864-8f33-7e52f95ef955";
        private const string SetupLauncherNetFrameworkSeriesId = "2c4272e8-a647-4603-accc-77dd1ba4c3d5";
        private const string ScriptSupportNetFrameworkSeriesId = "65c4d0fe-dd55-4a95-bb70-7e41ff507b03";
        private const string ScriptSupportNetCoreWindowsSeriesId = "BD76CCA1-2871-4D52-90DA-844FDB40872D";
        private const string ScriptSupportNetCoreLinuxSeriesId = "371B1263-A472-4AED-8B76-E2C1C727073B";
        private const string ThirdPartyNetFrameworkSeriesId = "8866d7d3-70eb-4628-b15e-1035cd098d1d";
        // These ModuleSeriesIds are the same as for ScriptSupport
        private const string ThirdPartyNetCoreWindowsSeriesId = ScriptSupportNetCoreWindowsSeriesId;
        private const string ThirdPartyNetCoreLinuxSeriesId = ScriptSupportNetCoreLinuxSeriesId;
        private const string WebNetFrameworkSeriesId = "942aa262-d3c9-43a8-9734-fef41648761c";
        private const string WebNetCoreWindowsSeriesId = "6B3AEF08-0F2D-4469-AE35-6133AB51A14F";
        private const string WebNetCoreLinuxSeriesId = "F4E87213-4F4F-47BC-819D-36EAAE373F1F";
        private const string SampleFilesNetFrameworkSeriesId = "50320d6d-6b7e-4201-a679-d1c0129764f6";
        private const string WebBrowser64NetFrameworkSeriesId = "a1bfad15-fb14-41a7-b124-7cbe074ba6e0";
        private const string WebBrowser64NetCoreWindowsSeriesId = "66165DF2-21EB-43F6-BB65-4CAD7391D656";
        private const string WebBrowser64NetCoreLinuxSeriesId = "575F6391-AAFE-447A-8C1C-E47EC7EE0E5D";
        private const string DataEngine64NetFrameworkSeriesId = "19FFC066-7632-4E41-9F47-2101C6C84F46";
        private const string DataEngine64NetCoreWindowsSeriesId = "3F99504B-EBC2-4B00-AC2C-6776F6879E48";
        private const string DataEngine64NetCoreLinuxSeriesId = "1908C19C-E10D-40C6-956B-C03B86E591C1";

        // Outer dictionary key is modulename. Inner dictionary key is the target framework and intended platform.
        private static readonly ConcurrentDictionary<ModuleName, Dictionary<Tuple<TargetFramework, IntendedPlatform>, string>> moduleIds = 
            new ConcurrentDictionary<ModuleName, Dictionary<Tuple<TargetFramework, IntendedPlatform>, string>>();
        
        private static readonly ConcurrentDictionary<string, string> eltenoModulesSet;

        /// <summary>
        /// Every id is stored in lower case because IsEltenoModule and AddEltenoModule lower-case
        /// their input before the lookup. The two id forms in the constants (lower-case and
        /// upper-case) only match once both are normalised.
        /// </summary>
        static Module()
        {
            AddModuleId(ModuleName.Core, TargetFramework.NetFramework, IntendedPlatform.Windows, CoreNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.Core, TargetFramework.NetCore, IntendedPlatform.Windows, CoreNetCoreWindowsSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.Core, TargetFramework.NetCore, IntendedPlatform.Linux, CoreNetCoreLinuxSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.Forms, TargetFramework.NetFramework, IntendedPlatform.Windows, FormsNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.Help, TargetFramework.NetFramework, IntendedPlatform.Windows, HelpNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.Loader, TargetFramework.NetFramework, IntendedPlatform.Windows, LoaderNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.LoaderBootstrap, TargetFramework.NetFramework, IntendedPlatform.Windows, LoaderBootstrapNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.PrototypesCore, TargetFramework.NetFramework, IntendedPlatform.Windows, PrototypesCoreNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.Prototypes, TargetFramework.NetFramework, IntendedPlatform.Windows, PrototypesNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.Starter, TargetFramework.NetFramework, IntendedPlatform.Windows, StarterNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.SetupLauncher, TargetFramework.NetFramework, IntendedPlatform.Windows, SetupLauncherNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.ScriptSupport, TargetFramework.NetFramework, IntendedPlatform.Windows, ScriptSupportNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.ScriptSupport, TargetFramework.NetCore, IntendedPlatform.Windows, ScriptSupportNetCoreWindowsSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.ScriptSupport, TargetFramework.NetCore, IntendedPlatform.Linux, ScriptSupportNetCoreLinuxSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.ThirdParty, TargetFramework.NetFramework, IntendedPlatform.Windows, ThirdPartyNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.ThirdParty, TargetFramework.NetCore, IntendedPlatform.Windows, ThirdPartyNetCoreWindowsSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.ThirdParty, TargetFramework.NetCore, IntendedPlatform.Linux, ThirdPartyNetCoreLinuxSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.Web, TargetFramework.NetFramework, IntendedPlatform.Windows, WebNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.Web, TargetFramework.NetCore, IntendedPlatform.Windows, WebNetCoreWindowsSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.Web, TargetFramework.NetCore, IntendedPlatform.Linux, WebNetCoreLinuxSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.SampleFiles, TargetFramework.NetFramework, IntendedPlatform.Windows, SampleFilesNetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.WebBrowser64, TargetFramework.NetFramework, IntendedPlatform.Windows, WebBrowser64NetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.WebBrowser64, TargetFramework.NetCore, IntendedPlatform.Windows, WebBrowser64NetCoreWindowsSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.WebBrowser64, TargetFramework.NetCore, IntendedPlatform.Linux, WebBrowser64NetCoreLinuxSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.DataEngine64, TargetFramework.NetFramework, IntendedPlatform.Windows, DataEngine64NetFrameworkSeriesId.ToLowerInvariant());
            AddModuleId(ModuleName.DataEngine64, TargetFramework.NetCore, IntendedPlatform.Windows, DataEngine64NetCoreWindowsSeriesId.ToLowerInvariant());
            // AutomationServicesCore has no entry, so GetModuleId with that name throws
            // KeyNotFoundException.
            AddModuleId(ModuleName.DataEngine64, TargetFramework.NetCore, IntendedPlatform.Linux, DataEngine64NetCoreLinuxSeriesId.ToLowerInvariant());

            // This must run after all the AddModuleId calls. GetEltenoDistributionModuleSeriesIds
            // reads moduleIds, and a missing entry would throw here and fail the type initializer.
            eltenoModulesSet = new ConcurrentDictionary<string, string>();
            foreach (string seriesId in GetEltenoDistributionModuleSeriesIds())
            {
                // TryAdd skips duplicates. The value is unused because the dictionary serves as a
                // concurrent set.
                eltenoModulesSet.TryAdd(seriesId, null);
            }
        }

        protected Module()
        {
        }

        /// <summary>
        /// Represents the name of the module
        /// </summary>
        public enum ModuleName 
        {
            Core,
            Forms,
            Help,
            Loader,
            LoaderBootstrap,
            PrototypesCore,
            Prototypes,
            Starter,
            SetupLauncher,
            ScriptSupport,
            ThirdParty,
            Web,
            SampleFiles,
            WebBrowser64,
            /// <summary>
            /// Used to load service connection related functionality in Elteno Automation Services on un-activated clients.
            /// </summary>
            AutomationServicesCore,
            DataEngine64,
        }

        /// <summary>
        /// Gets the series id of the module.
        /// </summary>
        public abstract Guid Id { get; }

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the version of the module.
        /// </summary>
        public abstract Version Version { get; }

        /// <summary>
        /// Adds one id for a module, framework and platform. A second call with the same framework
        /// and platform throws ArgumentException from Dictionary.Add. That is safe only because the
        /// static constructor, which runs once, is the sole caller.
        /// </summary>
        private static void AddModuleId(ModuleName moduleName, TargetFramework targetFramework, IntendedPlatform intendedPlatform, string seriesId)
        {
            Tuple<TargetFramework, IntendedPlatform> key = new Tuple<TargetFramework, IntendedPlatform>(targetFramework, intendedPlatform);
            Dictionary<Tuple<TargetFramework, IntendedPlatform>, string> dictionary;
            if (!moduleIds.TryGetValue(moduleName, out dictionary))
            {
                dictionary = new Dictionary<Tuple<TargetFramework, IntendedPlatform>, string>();
                moduleIds.TryAdd(moduleName, dictionary);
            }
            
            dictionary.Add(key, seriesId);
        }
        
        /// <summary>
        /// Gets the series id of the specified module using current platform
        /// </summary>
        /// <param name="moduleName">Name of the module</param>
        /// <returns>The ID of the module</returns>
        public static string GetModuleId(ModuleName moduleName)
        {
            return GetModuleId(moduleName, TargetFramework.MyFramework, IntendedPlatform.MyPlatform);
        }

        /// <summary>
        /// Gets the series id of the specified module for the given target .Net framework and intended platform
        /// </summary>
        /// <param name="moduleName">Name of the module</param>
        /// <param name="targetFramework">The target framework</param>
        /// <param name="intendedPlatform">The intended platform</param>
        /// <returns>The ID of the module</returns>
        public static string GetModuleId(ModuleName moduleName, TargetFramework targetFramework, IntendedPlatform intendedPlatform)
        {
            // Any platform that includes Windows is folded to Windows, since the catalogue holds
            // only Windows and Linux keys. Any other platform needs an exact Linux entry, or the
            // lookup throws.
            if (intendedPlatform.Includes(IntendedPlatform.Windows))
            {
                intendedPlatform = IntendedPlatform.Windows;
            }

            // Both indexers throw KeyNotFoundException for an unknown module or framework/platform
            // pair. For example, Forms exists only for NetFramework on Windows, so Forms with
            // NetCore throws.
            Dictionary<Tuple<TargetFramework, IntendedPlatform>, string> dictionary = moduleIds[moduleName];
            Tuple<TargetFramework, IntendedPlatform> key = new Tuple<TargetFramework, IntendedPlatform>(targetFramework, intendedPlatform);
            return dictionary[key];
        }

        /// <summary>
        /// Check if a seriesId is one of the Elteno moduleIds 
        /// </summary>
        /// <param name="seriesId">SeriesId of the module</param>
        /// <returns>a boolean stating if the module is a part of the elteno distribution or not</returns>
        public static bool IsEltenoModule(Guid seriesId)
        {
            // Guid.ToString() gives lower-case "D" format, which matches the stored form.
            return IsEltenoModule(seriesId.ToString());
        }

        /// <summary>
        /// Check if a seriesId is one of the Elteno moduleIds
        /// </summary>
        /// <param name="seriesId">SeriesId of the module</param>
        /// <returns>a boolean stating if the module is a part of the elteno distribution or not</returns>

        public static bool IsEltenoModule(string seriesId)
        {
            // Lower-case, to match the stored ids. A null seriesId throws NullReferenceException.
            seriesId = seriesId.ToLowerInvariant();
                
            if (eltenoModulesSet.ContainsKey(seriesId))
                return true;

            return false;    
        }

        /// <summary>
        /// Gets a list of series id for all modules in the current platform
        /// </summary>
        public static List<string> GetEltenoDistributionModuleSeriesIds()
        {
            return GetEltenoDistributionModuleSeriesIds(TargetFramework.MyFramework, IntendedPlatform.MyPlatform);
        }
        
        /// <summary>
        /// Lists the ids that make up the distribution. Web, WebBrowser64, DataEngine64, Prototypes
        /// and PrototypesCore are not in it. Every listed module must have an entry for the given
        /// framework and platform. Several exist only for NetFramework, so a NetCore call throws.
        /// </summary>
        public static List<string> GetEltenoDistributionModuleSeriesIds(TargetFramework targetFramework, IntendedPlatform intendedPlatform)
        {
            return new List<string>
            {
                GetModuleId(ModuleName.Loader, targetFramework, intendedPlatform),
                GetModuleId(ModuleName.ThirdParty, targetFramework, intendedPlatform),
                GetModuleId(ModuleName.Core, targetFramework, intendedPlatform),
                GetModuleId(ModuleName.Help, targetFramework, intendedPlatform),
                GetModuleId(ModuleName.Forms, targetFramework, intendedPlatform),
                GetModuleId(ModuleName.SetupLauncher, targetFramework, intendedPlatform),
                GetModuleId(ModuleName.Starter, targetFramework, intendedPlatform),
                GetModuleId(ModuleName.ScriptSupport, targetFramework, intendedPlatform),
                GetModuleId(ModuleName.SampleFiles, targetFramework, intendedPlatform)
            };
        }
        
        /// <summary>
        /// Check if moduleId is one of the Elteno moduleIds 
        /// </summary>
        /// <returns>a boolean stating if the module is a part of the elteno distribution or not</returns>
        public bool IsEltenoModule()
        {
            return IsEltenoModule(Id);
        }
        
        /// <summary>
        /// Adds a module series id to the list of elteno modules
        /// </summary>
        public static void AddEltenoModule(string seriesId)
        {
            // Lower-case to match the set. Additions last for the life of the process and change
            // every later IsEltenoModule result.
            seriesId = seriesId.ToLowerInvariant();
            
            if (!eltenoModulesSet.ContainsKey(seriesId))
                eltenoModulesSet.TryAdd(seriesId , null);
        }

        /// <summary>
        /// Maps the current TIBCO Elteno version to the TIBCO Elteno release version. 
        /// </summary>
        /// <param name="version">Current TIBCO Elteno version.</param>
        /// <returns>The resoective TIBCO Elteno release version.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502: AvoidExcessiveComplexity", Justification = "This method is by design just doing one thing that is long and easy to read.")]
        internal static string GetEltenoReleaseVersion(Version version)
        {
            // Only the major version is used, and the mapping is not monotonic. For example, 15
            // gives "1.0C" but 18 gives "7.0". Majors 27 and 29, and anything unlisted, fall to
            // the default.
            switch (version.Major)
            {
                case 2: // Elteno 2.0
                    return "2.0";

                case 3: //Elteno 2.1
                    return "2.1";

                case 4: //Elteno 2.2
                    return "2.2";

                case 5: //Elteno 3.0
                    return "3.0";

                case 6: //Elteno 3.1
                    return "3.1";

                case 7: //Elteno 3.2
                    return "3.2";

                case 8: //Elteno 3.3
                    return "3.3";

                case 9: //Elteno 4.0
                    return "4.0";

                case 10: //Elteno 4.5
                    return "4.5";

                case 11: //Elteno 5.0
                    return "5.0";

                case 12: //Elteno 5.5
                    return "5.5";

                case 13: //Elteno 6.0
                    return "6.0";

                case 14: //Elteno 6.5
                    return "6.5";

                case 15: //Elteno 1.0C
                    return "1.0C";

                case 16: //Elteno 1.1C
                    return "1.1C";

                case 17: //Elteno 2.0C
                    return "2.0C";

                case 18: //Elteno 7.0
                    return "7.0";

                case 19: //Elteno 2.1C
                    return "2.1C";

                case 20: //Elteno 2.2C
                    return "2.2C";

                case 21: //Elteno 2.3C
                    return "2.3C";

                case 22: //Elteno 2.4C
                    return "2.4C";

                case 23: //Elteno 7.5
                    return "7.5";

                case 24: //Elteno 2.6C
                    return "2.6C";

                case 25: //Elteno 7.6
                    return "7.6";

                case 26: //Elteno 7.7
                    return "7.7";

                case 28: //Elteno 7.8
                    return "7.8";

                case 30: //Elteno 7.9
                    return "7.9";

                case 31: //Elteno 7.10
                    return "7.10";

                case 32: //Elteno 7.11
                    return "7.11";

                case 33: //Elteno 7.12
                    return "7.12";

                case 34: //Elteno 7.13
                    return "7.13";

                case 35: //Elteno 7.14
                    return "7.14";

                case 36: //Elteno 10.0
                    return "10.0";

                case 37: //Elteno 10.1
                    return "10.1";

                case 38: //Elteno 10.2
                    return "10.2";

                case 39: //Elteno 10.3
                    return "10.3";

                case 40: //Elteno 10.4
                    return "10.4";

                case 41: //Elteno 10.5
                    return "10.5";

                case 42: //Elteno 10.6
                    return "10.6";

                case 43: //Elteno 10.7
                    return "10.7";

                case 44: //Elteno 10.8
                    return "10.8";

                case 45: //Elteno 10.9
                    return "10.9";

                case 46: //Elteno 10.10
                    return "10.10";

                case 47: //Elteno 11.0
                    return "11.0";

                case 48: //Elteno 11.1
                    return "11.1";

                case 49: //Elteno 11.2
                    return "11.2";

                case 50: //Elteno 11.3
                    return "11.3";

                case 51: //Elteno 11.4
                    return "11.4";

                case 52: //Elteno 11.5
                    return "11.5";

                case 53: //Elteno 11.6
                    return "11.6";

                case 54: //Elteno 11.7
                    return "11.7";

                case 55: //Elteno 11.8
                    return "11.8";

                case 56: //Elteno 12.0
                    return "12.0";
                
                case 57: //Elteno 12.1
                    return "12.1";
                
                case 58: //Elteno 12.2
                    return "12.2";
                    
                case 59: //Elteno 12.3
                    return "12.3";
                
                case 60: //Elteno 12.4
                    return "12.4";
                
                case 61: //Elteno 12.5
                    return "12.5";

                case 62: //Elteno 14.0
                    return "14.0";
                default:
                    // A sentinel string is returned rather than an exception, so callers get text
                    // either way.
                    return "Unknown version";
            }
        }
    }
}
