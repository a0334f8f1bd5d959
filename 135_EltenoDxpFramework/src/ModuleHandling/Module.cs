/*
 * Keeps a fixed table that maps each named module, per target framework and platform, to a series
 * id string. It also keeps a thread-safe set of series ids counted as Elteno modules. The static
 * constructor fills the table through AddModuleId first and only then seeds the set from
 * GetEltenoDistributionModuleSeriesIds, which reads that table, so this order must stay. Every
 * stored id is lowercased, and IsEltenoModule and AddEltenoModule lowercase their input, so
 * lookups ignore letter case. Subclasses supply Id, Name and Version, while
 * GetEltenoReleaseVersion separately turns a version's major number into a release label.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;



namespace Elteno.Dxp.Framework.ModuleHandling
{
	internal abstract class Module
	{
		/// <summary>
		/// Series id constants, one per module and runtime. Their mixed letter case is harmless
		/// because the static constructor lowercases each one before storing it.
		/// </summary>
		private const string CoreNetFrameworkSeriesId = "42f3ded5-ee12-41d2-9651-39095eb570d9";
		private const string CoreNetCoreWindowsSeriesId = "214CC6D2-49DA-40C7-9BB6-F18981503D39";
		private const string CoreNetCoreLinuxSeriesId = "A8CF8ED5-B249-4B72-9488-39DC1BEA3BE3";

		private const string FormsNetFrameworkSeriesId = "33fb17b1-8e15-4f80-87a7-45db6a57d4ee";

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
		private const string ThirdPartyNetCoreWindowsSeriesId = "BD76CCA1-2871-4D52-90DA-844FDB40872D";
		private const string ThirdPartyNetCoreLinuxSeriesId = "371B1263-A472-4AED-8B76-E2C1C727073B";

		private const string WebNetFrameworkSeriesId = "942aa262-d3c9-43a8-9734-fef41648761c";
		private const string WebNetCoreWindowsSeriesId = "6B3AEF08-0F2D-4469-AE35-6133AB51A14F";
		private const string WebNetCoreLinuxSeriesId = "F4E87213-4F4F-47BC-819D-36EAAE373F1F";

		private const string WebBrowser64NetFrameworkSeriesId = "a1bfad15-fb14-41a7-b124-7cbe074ba6e0";
		private const string WebBrowser64NetCoreWindowsSeriesId = "66165DF2-21EB-43F6-BB65-4CAD7391D656";
		private const string WebBrowser64NetCoreLinuxSeriesId = "575F6391-AAFE-447A-8C1C-E47EC7EE0E5D";

		private const string DataEngine64NetFrameworkSeriesId = "19FFC066-7632-4E41-9F47-2101C6C84F46";
		private const string DataEngine64NetCoreWindowsSeriesId = "3F99504B-EBC2-4B00-AC2C-6776F6879E48";
		private const string DataEngine64NetCoreLinuxSeriesId = "1908C19C-E10D-40C6-956B-C03B86E591C1";

		/// <summary>
		/// Keys of the id table. AutomationServicesCore gets no entry in the static constructor, so
		/// GetModuleId throws KeyNotFoundException for it.
		/// </summary>
		public enum ModuleName
		{
			Core,
			Forms,
			Loader,
			LoaderBootstrap,
			PrototypesCore,
			Prototypes,
			Starter,
			SetupLauncher,
			ScriptSupport,
			ThirdParty,
			Web,
			WebBrowser64,
			AutomationServicesCore,
			DataEngine64
		}

		/// <summary>
		/// Maps a module name to an inner map keyed by (framework, platform) pairs. Tuple compares
		/// by value, so a newly built pair in GetModuleId finds the entry added here. The outer
		/// dictionary is concurrent. The inner ones are plain dictionaries that are written only
		/// during static construction and only read afterwards.
		/// </summary>
		private static readonly ConcurrentDictionary<ModuleName, Dictionary<Tuple<TargetFramework, IntendedPlatform>, string>> moduleIds;

		static Module()
		{
			moduleIds = new ConcurrentDictionary<ModuleName, Dictionary<Tuple<TargetFramework, IntendedPlatform>, string>>();
			AddModuleId(ModuleName.Core, TargetFramework.NetFramework, IntendedPlatform.Windows, CoreNetFrameworkSeriesId.ToLowerInvariant());
			AddModuleId(ModuleName.Core, TargetFramework.NetCore, IntendedPlatform.Windows, CoreNetCoreWindowsSeriesId.ToLowerInvariant());
			AddModuleId(ModuleName.Core, TargetFramework.NetCore, IntendedPlatform.Linux, CoreNetCoreLinuxSeriesId.ToLowerInvariant());

			AddModuleId(ModuleName.Forms, TargetFramework.NetFramework, IntendedPlatform.Windows, FormsNetFrameworkSeriesId.ToLowerInvariant());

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

			AddModuleId(ModuleName.WebBrowser64, TargetFramework.NetFramework, IntendedPlatform.Windows, WebBrowser64NetFrameworkSeriesId.ToLowerInvariant());
			AddModuleId(ModuleName.WebBrowser64, TargetFramework.NetCore, IntendedPlatform.Windows, WebBrowser64NetCoreWindowsSeriesId.ToLowerInvariant());
			AddModuleId(ModuleName.WebBrowser64, TargetFramework.NetCore, IntendedPlatform.Linux, WebBrowser64NetCoreLinuxSeriesId.ToLowerInvariant());

			AddModuleId(ModuleName.DataEngine64, TargetFramework.NetFramework, IntendedPlatform.Windows, DataEngine64NetFrameworkSeriesId.ToLowerInvariant());
			AddModuleId(ModuleName.DataEngine64, TargetFramework.NetCore, IntendedPlatform.Windows, DataEngine64NetCoreWindowsSeriesId.ToLowerInvariant());
			AddModuleId(ModuleName.DataEngine64, TargetFramework.NetCore, IntendedPlatform.Linux, DataEngine64NetCoreLinuxSeriesId.ToLowerInvariant());

			// Seeded only after all AddModuleId calls, because
			// GetEltenoDistributionModuleSeriesIds looks each id up in moduleIds. The values are
			// null since the dictionary is used purely as a set.
			eltenoModulesSet = new ConcurrentDictionary<string, string>();
			foreach (string id in GetEltenoDistributionModuleSeriesIds())
			{
				eltenoModulesSet.TryAdd(id, null);
			}
		}

		/// <summary>
		/// Creates a module's inner map on its first id and adds to that map on later calls. A
		/// second call with the same module, framework and platform makes Dictionary.Add throw
		/// ArgumentException. Inside the static constructor that surfaces as a
		/// TypeInitializationException on first use of the type.
		/// </summary>
		private static void AddModuleId(ModuleName moduleName, TargetFramework targetFramework, IntendedPlatform intendedPlatform, string seriesId)
		{
			Tuple<TargetFramework, IntendedPlatform> targetTuple = new Tuple<TargetFramework, IntendedPlatform>(targetFramework, intendedPlatform);
			Dictionary<Tuple<TargetFramework, IntendedPlatform>, string> targets;
			if (!moduleIds.TryGetValue(moduleName, out targets))
			{
				targets = new Dictionary<Tuple<TargetFramework, IntendedPlatform>, string>();
				moduleIds.TryAdd(moduleName, targets);
			}
			targets.Add(targetTuple, seriesId);
		}

		/// <summary>
		/// Resolves the id with TargetFramework.MyFramework and IntendedPlatform.MyPlatform as the
		/// pair.
		/// </summary>
		public static string GetModuleId(ModuleName moduleName)
		{
			return GetModuleId(moduleName, TargetFramework.MyFramework, IntendedPlatform.MyPlatform);
		}

		/// <summary>
		/// Makes two indexer lookups, first by module and then by the (framework, platform) pair.
		/// Either missing key throws KeyNotFoundException. For example, Forms with NetCore fails
		/// because Forms only has a NetFramework/Windows entry.
		/// </summary>
		public static string GetModuleId(ModuleName moduleName, TargetFramework targetFramework, IntendedPlatform intendedPlatform)
		{
			// Every key in the table uses exactly Windows or Linux. So any platform value for
			// which Includes(Windows) holds is reduced to plain Windows before the lookup, and
			// other values are looked up as given.
			if (intendedPlatform.Includes(IntendedPlatform.Windows))
			{
				intendedPlatform = IntendedPlatform.Windows;
			}
			Dictionary<Tuple<TargetFramework, IntendedPlatform>, string> targets = moduleIds[moduleName];	
			Tuple<TargetFramework, IntendedPlatform> targetTuple = new Tuple<TargetFramework, IntendedPlatform>(targetFramework, intendedPlatform);
			return targets[targetTuple];
		}

		/// <summary>
		/// Set of lowercase series ids; the values are unused (null). It is concurrent so
		/// AddEltenoModule can run from several threads while others query it.
		/// </summary>
		private static readonly ConcurrentDictionary<string, string> eltenoModulesSet;

		/// <summary>
		/// Checks this instance's Id through the Guid overload below.
		/// </summary>
		public bool IsEltenoModule()
		{
			return IsEltenoModule(Id);
		}

		public abstract Guid Id { get; }

		public abstract string Name { get; }

		public abstract Version Version { get; }

		/// <summary>
		/// Guid.ToString() gives the lowercase hyphenated form, which matches the lowercased
		/// strings held in the set.
		/// </summary>
		public static bool IsEltenoModule(Guid seriesId)
		{
			return IsEltenoModule(seriesId.ToString());
		}

		/// <summary>
		/// Lowercases first so an id written in capitals still matches. A null string throws
		/// NullReferenceException at this call.
		/// </summary>
		public static bool IsEltenoModule(string seriesId)
		{
			seriesId = seriesId.ToLowerInvariant();
			if (eltenoModulesSet.ContainsKey(seriesId))
			{
				return true;
			}
			return false;
		}

		public static List<string> GetEltenoDistributionModuleSeriesIds()
		{
			return GetEltenoDistributionModuleSeriesIds(TargetFramework.MyFramework, IntendedPlatform.MyPlatform);
		}

		/// <summary>
		/// Builds a new list on each call holding seven ids in this fixed order: Loader,
		/// ThirdParty, Core, Forms, SetupLauncher, Starter, ScriptSupport. It throws
		/// KeyNotFoundException if any of them lacks an id for the given pair. Loader, Forms,
		/// SetupLauncher and Starter only have NetFramework/Windows entries, so any NetCore pair
		/// fails on Loader.
		/// </summary>
		public static List<string> GetEltenoDistributionModuleSeriesIds(TargetFramework targetFramework, IntendedPlatform intendedPlatform)
		{
			return new List<string> {
				GetModuleId(ModuleName.Loader, targetFramework, intendedPlatform),
				GetModuleId(ModuleName.ThirdParty, targetFramework, intendedPlatform),
				GetModuleId(ModuleName.Core, targetFramework, intendedPlatform),
				GetModuleId(ModuleName.Forms, targetFramework, intendedPlatform),
				GetModuleId(ModuleName.SetupLauncher, targetFramework, intendedPlatform),
				GetModuleId(ModuleName.Starter, targetFramework, intendedPlatform),
				GetModuleId(ModuleName.ScriptSupport, targetFramework, intendedPlatform),
			};
		}

		/// <summary>
		/// Lowercases the id, then adds it if absent. If another thread adds the same id between
		/// the check and TryAdd, TryAdd returns false and no exception is raised. The id is then
		/// present either way, so the outcome is the same.
		/// </summary>
		public static void AddEltenoModule(string seriesId)
		{
			seriesId = seriesId.ToLowerInvariant();
			if (!eltenoModulesSet.ContainsKey(seriesId))
			{
				// RuleOfThumb: Ignore any errors because majority will be ok; only owner of seriesId should add it and they do it on first use
				eltenoModulesSet.TryAdd(seriesId, null);
			}
		}

		/// <summary>
		/// Maps only version.Major to a release label; Minor, Build and Revision are ignored, so
		/// 23.4.1 gives 7.5. Any major with no case, such as 1, 27, 29 or anything above 68, falls
		/// to the default. A null version throws NullReferenceException.
		/// </summary>
		internal static string GetEltenoReleaseVersion(Version version)
		{
			switch (version.Major)
			{
				case 2: return "2.0";


				case 3: return "2.1";


				case 4: return "2.2";


				case 5: return "3.0";


				case 6: return "3.1";


				case 7: return "3.2";


				case 8: return "3.3";


				case 9: return "4.0";


				case 10: return "4.5";


				case 11: return "5.0";


				case 12: return "5.5";


				case 13: return "6.0";


				case 14: return "6.5";
				// Majors 15 to 17, 19 to 22 and 24 yield labels ending in C, interleaved with the
				// plain series. A higher major therefore does not give a numerically higher label:
				// 17 gives 2.0C while 14 gives 6.5.
				case 15: return "1.0C";


				case 16: return "1.1C";


				case 17: return "2.0C";


				case 18: return "7.0";


				case 19: return "2.1C";


				case 20: return "2.2C";


				case 21: return "2.3C";


				case 22: return "2.4C";


				case 23: return "7.5";


				case 24: return "2.6C";


				case 25: return "7.6";


				case 26: return "7.7";


				case 28: return "7.8";


				case 30: return "7.9";


				case 31: return "7.10";


				case 32: return "7.11";


				case 33: return "7.12";


				case 34: return "7.13";


				case 35: return "7.14";


				case 36: return "10.0";


				case 37: return "10.1";


				case 38: return "10.2";


				case 39: return "10.3";


				case 40: return "10.4";


				case 41: return "10.5";


				case 42: return "10.6";


				case 43: return "10.7";


				case 44: return "10.8";


				case 45: return "10.9";


				case 46: return "10.10";


				case 47: return "11.0";


				case 48: return "11.1";


				case 49: return "11.2";


				case 50: return "11.3";


				case 51: return "11.4";


				case 52: return "11.5";


				case 53: return "11.6";


				case 54: return "11.7";


				case 55: return "11.8";


				case 56: return "12.0";


				case 57: return "12.1";


				case 58: return "12.2";


				case 59: return "12.3";


				case 60: return "12.4";


				case 61: return "12.5";


				case 62: return "14.0";


				case 63: return "14.1";


				case 64: return "14.2";


				case 65: return "14.3";


				case 66: return "14.4";


				case 67: return "14.5";
				
				case 68: return "14.6";



				// Returned as ordinary text rather than null or an exception, so a caller that
				// must detect an unmapped major has to compare against this exact string.
				default: return "Unknown version";
			}
		}
	}
}
