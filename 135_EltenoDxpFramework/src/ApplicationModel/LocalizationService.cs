/*
 * Works out which UI cultures can be offered and remembers the user's chosen culture between runs.
 * The constructor scans the client modules once to find cultures whose satellite resource
 * assemblies fit their main assemblies, and the deployment-area set is filled later through
 * AddCultureAvailableOnSelectedDeploymentArea. The chosen culture lives in an XML settings file in
 * the local application settings directory, and every read or write of that file goes through
 * DoMutexOperation so processes sharing the file do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.XPath;

using log4net;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	internal class LocalizationService
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(LocalizationService));

		private readonly HashSet<CultureInfo> availableCulturesOnDisk;

		/// <summary>
		/// Enumerates all cultures that are available on this client.
		/// </summary>
		public IEnumerable<CultureInfo> AvailableNonNeutralCulturesOnDisk
		{
			get
			{
				// The neutral culture added by the constructor is skipped here, so
				// IsCultureAvailableOnDisk can report it while this enumeration never yields it.
				foreach (var availableCulture in availableCulturesOnDisk)
				{
					if (!availableCulture.IsNeutralCulture)
						yield return availableCulture;
				}
			}
		}

		public bool IsCultureAvailableOnDisk(CultureInfo cultureInfo)
		{
			return availableCulturesOnDisk.Contains(cultureInfo);
		}

		private readonly HashSet<CultureInfo> availableCulturesOnSelectedDeploymentArea;

		/// <summary>
		/// Enumerates all cultures that are available on the selected deployment area.
		/// </summary>
		public IEnumerable<CultureInfo> AvailableCulturesOnSelectedDeploymentArea
		{
			get
			{
				foreach (var availableCulture in availableCulturesOnSelectedDeploymentArea)
				{
					if (!availableCulture.IsNeutralCulture)
						yield return availableCulture;
				}
			}
		}

		public bool IsCultureAvailableOnDeploymentArea(CultureInfo cultureInfo)
		{
			return availableCulturesOnSelectedDeploymentArea.Contains(cultureInfo);
		}

		internal static CultureInfo CurrentCulture
		{
			get
			{
				return Localization.CurrentCulture;
			}
		}

		internal static CultureInfo CurrentUICulture
		{
			get
			{
				return Localization.CurrentUICulture;
			}
		}

		internal static CultureInfo InvariantCulture
		{
			get
			{
				return CultureInfo.InvariantCulture;
			}
		}

		internal static CultureInfo NeutralCulture
		{
			get
			{
				return Localization.NeutralCulture;
			}
		}

		public bool CultureSpecifiedOnCommandLine
		{
			get;
			set;
		}

		internal LocalizationService(ClientModuleCollection clientModules)
		{
			availableCulturesOnDisk = new HashSet<CultureInfo>();
			// Seeded with the neutral culture, so it counts as available even when no satellite
			// assembly is found.
			availableCulturesOnDisk.Add(NeutralCulture);
			availableCulturesOnSelectedDeploymentArea = new HashSet<CultureInfo>();
			var assemblies = new Dictionary<string, List<AssemblyBinding>>();
			var satelliteAssemblies = new Dictionary<string, List<AssemblyBinding>>();

			//All built-in application modules reside in the same directory, and have versions
			//that are forcefully kept in sync. Therefore, we can use their version for determining
			//available cultures, rather than having to read assemblies' internal metadata.
			var builtInModules = new HashSet<string>();
			builtInModules.AddRange(ModuleHandling.Module.GetEltenoDistributionModuleSeriesIds());

			foreach (ClientModule clientModule in clientModules)
			{
				var isBuiltInModule = builtInModules.Contains(clientModule.Id.ToString());
				foreach (AssemblyBinding assemblyBinding in clientModule.Bindings)
				{
					string name = assemblyBinding.AssemblyName.Name;
					// Bindings with the invariant culture are main assemblies; they are only
					// recorded for built-in modules, so satellites of any other assembly never
					// find a match below.
					if (CultureInfo.InvariantCulture.Equals(assemblyBinding.AssemblyName.CultureInfo))
					{
						if (isBuiltInModule)
						{
							List<AssemblyBinding> bindings;
							if (!assemblies.TryGetValue(name, out bindings))
							{
								bindings = new List<AssemblyBinding>();
								assemblies.Add(name, bindings);
							}

							bindings.Add(assemblyBinding);
						}
					}
					else	
					{
						// Culture-specific bindings are grouped by name, so all cultures of one
						// satellite end up in one list.
						if (name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase))
						{
							List<AssemblyBinding> bindings;
							if (!satelliteAssemblies.TryGetValue(name, out bindings))
							{
								bindings = new List<AssemblyBinding>();
								satelliteAssemblies.Add(name, bindings);
							}

							bindings.Add(assemblyBinding);
						}
						else
						{
							if (log.IsWarnEnabled)
								log.WarnFormat("Ignoring satellite assembly without '.resources' suffix: {0}", assemblyBinding.AssemblyName.FullName);
						}
					}
				}
			}

			foreach (var satelliteKvp in satelliteAssemblies)
			{
				var satelliteName = satelliteKvp.Key;
				// Strips the suffix to find the main assembly, e.g. "Foo.resources" gives "Foo".
				var assemblyName = satelliteName.Substring(0, satelliteName.Length - ".resources".Length); 

				List<AssemblyBinding> assemblyBindings;
				if (assemblies.TryGetValue(assemblyName, out assemblyBindings))
				{
					foreach (AssemblyBinding assemblyBinding in assemblyBindings)
					{
						Version assemblyVersion;
						var satelliteContractVersion =
							AssemblyInformation.GetSatelliteContractVersion(Assembly.Load(assemblyBinding.AssemblyName));
						if (!string.IsNullOrEmpty(satelliteContractVersion))
						{
							assemblyVersion = new Version(satelliteContractVersion);
						}
						else
						{
							assemblyVersion = assemblyBinding.AssemblyName.Version;
						}

						foreach (var satelliteAssemblyBinding in satelliteKvp.Value)
						{
							// A culture is added only when a satellite binding is compatible with
							// a main assembly version; one compatible pair suffices.
							if (satelliteAssemblyBinding.IsCompatibleWith(assemblyVersion))
							{
								availableCulturesOnDisk.Add(satelliteAssemblyBinding.AssemblyName.CultureInfo);
							}
						}
					}
				}
			}
		}
		
		internal static void SetUICulture(CultureInfo info)
		{
			Robustness.ValidateArgumentNotNull("info", info);
			// Only writes the choice to the settings file; nothing here changes the thread's
			// current culture.
			PersistChosenUICulture(info);
		}
		
		internal void AddCultureAvailableOnSelectedDeploymentArea(CultureInfo culture)
		{
			// Duplicates are ignored, so repeated calls for one culture leave a single entry.
			if (!this.availableCulturesOnSelectedDeploymentArea.Contains(culture))
			{
				availableCulturesOnSelectedDeploymentArea.Add(culture);
			}
		}

		internal static CultureInfo PersistedCultureInfo
		{
			get
			{
				CultureInfo retVal;
				// Falls back to the thread's current UI culture when no file exists or it cannot
				// be read or parsed.
				if (!TryParsePersistedCultureInfo(out retVal))
					retVal = CultureInfo.CurrentUICulture;

				return retVal;
			}
		}

		internal static bool HasPersistedCultureInfo
		{
			get
			{
				CultureInfo culture;
				// Reads and parses the settings file on each call; nothing is cached.
				return TryParsePersistedCultureInfo(out culture);
			}
		}

		private const string SettingsFileName = "LocalizationSettings.xml";

		private const string LocalizationNodeName = "Localization";
		
		private const string UICultureAttributeName = "culture";

		private static void PersistChosenUICulture(CultureInfo value)
		{
			string localApplicationSettingsDirectory = ProductConstants.GetLocalApplicationSettingsDirectory();
			string localSettingsFile = Path.Combine(localApplicationSettingsDirectory, SettingsFileName);

			// Created first so the later save has a directory to write into.
			if (!Directory.Exists(localApplicationSettingsDirectory))
				Directory.CreateDirectory(localApplicationSettingsDirectory);

			var doc = new XmlDocument(){XmlResolver = null};

			if (File.Exists(localSettingsFile))
			{
				DoMutexOperation(
					delegate
					{
						// Load, update and save all happen under one mutex hold, so no other
						// process can write between this read and this save.
						doc =  SafeXmlHelper.LoadXmlDocument(localSettingsFile);
						XmlNode localizationSettingsElement = doc.SelectSingleNode("/" + LocalizationNodeName);
						XmlAttribute uiCultureAttribute = localizationSettingsElement.Attributes[UICultureAttributeName];
						// The culture's name is stored, e.g. "de-DE" for German (Germany).
						uiCultureAttribute.Value = value.ToString();
						doc.Save(localSettingsFile);
					});
			}
			else
			{
				// Builds the whole document, a declaration plus a Localization root with the
				// culture attribute, outside the mutex; only the save needs the lock.
				var declarationNode = doc.CreateXmlDeclaration("1.0", null, null);
				doc.AppendChild(declarationNode);

				var uiCultureElement = doc.CreateElement(LocalizationNodeName);
				var uiCultureAttribute = doc.CreateAttribute(UICultureAttributeName);
				uiCultureAttribute.Value = value.ToString();
				uiCultureElement.Attributes.Append(uiCultureAttribute);
				doc.AppendChild(uiCultureElement);
					
				DoMutexOperation(
					delegate
					{
						doc.Save(localSettingsFile);
					});
			}
		}

		private static bool TryParsePersistedCultureInfo(out CultureInfo persistedCultureInfo)
		{
			persistedCultureInfo = null;
			bool retVal = false;

			// This is a critical method, return the default culture if there are any exceptions
			try
			{
				string localSettingsFile = Path.Combine(
					ProductConstants.GetLocalApplicationSettingsDirectory(),
					SettingsFileName);

				if (File.Exists(localSettingsFile))
				{
					// Only the load is guarded; parsing the loaded document afterwards touches no
					// shared file.
					var doc = new XmlDocument(){XmlResolver = null};
					DoMutexOperation(
						delegate
						{
							doc =  SafeXmlHelper.LoadXmlDocument(localSettingsFile);
						});

					XmlNode localizationSettingsElement = doc.SelectSingleNode(string.Format(CultureInfo.InvariantCulture, "/{0}", LocalizationNodeName));
					XmlAttribute uiCultureAttribute = localizationSettingsElement.Attributes[UICultureAttributeName];
						
					// retVal is set only after the culture is built, so a throw here returns false
					// and leaves the out value null.
					persistedCultureInfo = CultureFactory.CreateCulture(uiCultureAttribute.Value);
					retVal = true;
				}
			}
			catch (ArgumentException) { }
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
			catch (XmlException) { }
			catch (XPathException) { }
			
			return retVal;
		}

		internal delegate void MutexOperationExecuter();

		private static void DoMutexOperation(MutexOperationExecuter executor)
		{
			// A named mutex keyed on this type's full name, so every caller using that name, in
			// this process or another, shares it.
			using (var mutex = new Mutex(false, typeof(LocalizationService).FullName))
			{
				try
				{
					// Waits without a time limit.
					mutex.WaitOne(-1, false);
				}
				catch (AbandonedMutexException)
				{
					// A previous owner exited without releasing it; the mutex is now owned here.
				}
				try
				{
					executor();
				}
				finally
				{
					// Released in finally, so a failing executor still frees the file for other
					// callers.
					mutex.ReleaseMutex();
				}
			}
		}
	}
}
