using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.ModuleHandling
{
	/// <summary>
	/// Encapsulates an AssemblyName and version-compatibility  for an assembly binding.
	/// </summary>
	[Serializable]
	public class AssemblyBinding : ISerializable
	{
		/// <summary>
		/// Used when an XML binding has no min-version, so any assembly version meets the lower
		/// bound.
		/// </summary>
		public const string DefaultMinVersion = "0.0.0.0";
		public const string DefaultMaxVersion = "#.#.*.*";

		readonly AssemblyName assemblyName;
		readonly string minVersionString;
		readonly Version minVersion;
		/// <summary>
		/// Not readonly because the MaxVersion setter rewrites both the string and the parsed value
		/// together.
		/// </summary>
		string maxVersionString;
		Version maxVersion;
		readonly bool noValidation;
		bool loadOnStartup;

		/// <summary>
		/// Used when loading a previously serialized assembly binding.
		/// </summary>
		/// <param name="basePath"></param>
		/// <param name="xmlAssembly"></param>
		public AssemblyBinding(string basePath, XmlElement xmlAssembly)
		{
			// Create the full assemblyName.
			assemblyName = new AssemblyName(xmlAssembly.SelectSingleNode("fullname").InnerText);

			// The assembly name's CodeBase and Path might be relative to the main executable of the application.
			assemblyName.CodeBase = Path.Combine(basePath, xmlAssembly.SelectSingleNode("codebase").InnerText);

			// Set min and max versions.
			XmlNode minVersion = xmlAssembly.SelectSingleNode("compatibility/min-version");
			// The string form is kept as written, '#' and '*' included, so Write can store the
			// pattern rather than the resolved version.
			minVersionString = (minVersion == null) ? DefaultMinVersion : minVersion.InnerText;
			this.minVersion = ParseVersionNumber(minVersionString, assemblyName.Version);

			XmlNode maxVersion = xmlAssembly.SelectSingleNode("compatibility/max-version");
			// Missing max-version defaults to the open-ended pattern, so only major and minor are
			// pinned to the named assembly.
			maxVersionString = maxVersion == null ? DefaultMaxVersion : maxVersion.InnerText;
			this.maxVersion = ParseVersionNumber(maxVersionString, assemblyName.Version);

			XmlNode novalidation = xmlAssembly.SelectSingleNode("novalidation");
			if (novalidation != null)
			{
				// An unparsable value leaves the flag false; TryParse's failure is ignored on
				// purpose.
				bool.TryParse(novalidation.InnerText, out noValidation);
			}

			XmlNode loadandcacheonstartup = xmlAssembly.SelectSingleNode("loadonstartup");
			if (loadandcacheonstartup != null)
			{
				bool.TryParse(loadandcacheonstartup.InnerText, out loadOnStartup);
			}
		}

		/// <summary>
		/// Create a new intance using the specified assembly full name, min and max version.
		/// </summary>
		/// <param name="assemblyFullName"></param>
		/// <param name="assemblyCodebase"></param>
		/// <param name="minVersion"></param>
		/// <param name="maxVersion"></param>
		/// <param name="noValidation"></param>
		/// <param name="loadOnStartup"></param>
		public AssemblyBinding(string assemblyFullName, string assemblyCodebase, string minVersion, string maxVersion, bool noValidation = false, bool loadOnStartup = false)
		{
			assemblyName = new AssemblyName(assemblyFullName);
			assemblyName.CodeBase = assemblyCodebase;
			minVersionString = minVersion;
			// '#' parts resolve against the version in the full name; a name without a version
			// makes this throw.
			this.minVersion = ParseVersionNumber(minVersion, assemblyName.Version);
			maxVersionString = maxVersion;
			this.maxVersion = ParseVersionNumber(maxVersion, assemblyName.Version);
			this.noValidation = noValidation;
			this.loadOnStartup = loadOnStartup;
		}

		/// <summary>
		/// Create a new intance using the specified assembly full name, min and max version.
		/// </summary>
		/// <param name="assemblyFullName"></param>
		/// <param name="assemblyCodebase"></param>
		/// <param name="minVersion"></param>
		/// <param name="maxVersion"></param>
		/// <param name="noValidation"></param>
		/// <param name="loadOnStartup"></param>
		public AssemblyBinding(string assemblyFullName, string assemblyCodebase, Version minVersion, Version maxVersion, bool noValidation = false, bool loadOnStartup = false)
		{
			assemblyName = new AssemblyName(assemblyFullName);
			assemblyName.CodeBase = assemblyCodebase;
			// The string form comes from the Version, so it never holds '#' or '*' patterns.
			minVersionString = minVersion.ToString();
			this.minVersion = minVersion;
			maxVersionString = maxVersion.ToString();
			this.maxVersion = maxVersion;
			this.noValidation = noValidation;
			this.loadOnStartup = loadOnStartup;
		}

		/// <summary>
		///		Creates a new assembly binding instance based on the specified assembly name with a
		///		a customized minimum and maximum version.
		/// </summary>
		public AssemblyBinding(AssemblyName assemblyName, Version minVersion, Version maxVersion, bool noValidation = false, bool loadOnStartup = false)
		{
			this.assemblyName = assemblyName;
			minVersionString = minVersion.ToString();
			this.minVersion = minVersion;
			maxVersionString = maxVersion.ToString();
			this.maxVersion = maxVersion;
			this.noValidation = noValidation;
			this.loadOnStartup = loadOnStartup;
		}

		/// <summary>
		/// Creates a new instance with the specified code base and a not fully defined version.
		/// </summary>
		/// <param name="assemblyCodebase"></param>
		/// <param name="minVersionString"></param>
		/// <param name="maxVersionString"></param>
		public AssemblyBinding(string assemblyCodebase, string minVersionString, string maxVersionString)
		{
			// The name is guessed from the file name, with no version, so min and max cannot be
			// resolved and both Version fields stay null.
			assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(assemblyCodebase));
			assemblyName.CodeBase = assemblyCodebase;
			// A null string means every component is taken from the assembly once it is known.
			this.minVersionString = minVersionString ?? "#.#.#.#";
			this.maxVersionString = maxVersionString ?? "#.#.#.#";

			// Marks that MinVersion and MaxVersion are null; compatibility checks by name return
			// false while this is set.
			IsPartiallyDefined = true;
		}

		public AssemblyName AssemblyName
		{
			get { return assemblyName; }
		}

		public string MinVersionString
		{
			get { return minVersionString; }
		}

		public Version MinVersion
		{
			get { return minVersion; }
		}

		public string MaxVersionString
		{
			get { return maxVersionString; }
		}

		public Version MaxVersion
		{
			get { return maxVersion; }
			set
			{
				maxVersion = value;
				// Replaces any stored pattern with the concrete version, so a later Write saves
				// the concrete value.
				maxVersionString = value.ToString();
			}
		}

		public bool NoValidation
		{
			get { return noValidation; }
		}

		public bool LoadOnStartup
		{
			get { return loadOnStartup; }
		}

		/// <summary>
		/// Configures if this assembly binding is partially defined.
		/// Partially defined means that not all configured version numbers are used from '#'-signs.
		/// </summary>
		public bool IsPartiallyDefined { get; }

		/// <summary>
		/// Returns true if the given version is within the range specified by minVersion and maxVersion.
		/// </summary>
		/// <param name="version"></param>
		/// <returns></returns>
		public bool IsCompatibleWith(Version version)
		{
			// Both bounds are inclusive; a partially defined binding has null bounds, and
			// comparing against a null Version is false.
			return (MinVersion <= version) && (version <= MaxVersion);
		}

		/// <summary>
		/// Determines if the specified assembly name is compatible with this assembly binding.
		/// </summary>
		/// <param name="assemblyName"></param>
		/// <returns></returns>
		public bool IsCompatibleWith(AssemblyName assemblyName)
		{
			// Without resolved versions no range check is possible, so a partially defined binding
			// never matches.
			if (IsPartiallyDefined)
				return false;
			return Equals(AssemblyName.Name, assemblyName.Name)
				&& Equals(AssemblyName.CultureInfo, assemblyName.CultureInfo)
				&& AllElementsEqual(AssemblyName.GetPublicKeyToken(), assemblyName.GetPublicKeyToken())
				&& IsCompatibleWith(assemblyName.Version);
		}

		/// <summary>
		/// Two null tokens match (unsigned on both sides); one null and one non-null never match.
		/// </summary>
		private static bool AllElementsEqual(byte[] a1, byte[] a2)
		{
			if (a1 == null)
			{
				if (a2 == null)
					return true;
				return false;
			}
			if (a2 == null)
				return false;
			if (a1.Length != a2.Length)
				return false;
			for (int i = 0; i < a1.Length; i++)
				if (a1[i] != a2[i])
					return false;
			return true;
		}

		/// <summary>
		/// Writes this assembly binding to the specified XmlWriter
		/// </summary>
		/// <param name="xmlWriter"></param>
		public void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("assembly");
			xmlWriter.WriteElementString("fullname", assemblyName.FullName);
			xmlWriter.WriteElementString("codebase", assemblyName.CodeBase);
			if (noValidation)
			{
				xmlWriter.WriteElementString("novalidation", "true");
			}
			if (loadOnStartup)
			{
				xmlWriter.WriteElementString("loadonstartup", "true");
			}
			xmlWriter.WriteStartElement("compatibility");
			xmlWriter.WriteElementString("min-version", minVersionString);
			// Writes the string form so '#' and '*' patterns survive a round trip through the
			// file.
			xmlWriter.WriteElementString("max-version", MaxVersionString);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		internal static void SaveAssemblyBindingsToFile(string filePath, IEnumerable<AssemblyBinding> assemblyBindings)
		{
			using (Stream fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write))
			{
				var xmlWriterSettings = new XmlWriterSettings { Indent = true };
				// The writer is flushed but not disposed; the using on the stream closes the file
				// afterwards.
				XmlWriter xmlWriter = XmlWriter.Create(fileStream, xmlWriterSettings);
				xmlWriter.WriteStartElement("assemblies");
				foreach (AssemblyBinding assemblyBinding in assemblyBindings)
				{
					assemblyBinding.Write(xmlWriter);
				}
				// WriteEndDocument closes the open assemblies element.
				xmlWriter.WriteEndDocument();
				xmlWriter.Flush();
			}
		}

		public static IEnumerable<AssemblyBinding> ReadAssemblyBindingsFromFile(string filePath)
		{
			if (!File.Exists(filePath))
				throw new ArgumentException("The specified file " + filePath + " does not exist.");

			var result = new List<AssemblyBinding>();
			// Read through the DTD-ignoring loader, so a DOCTYPE in the file is skipped.
			XmlDocument document = SafeXmlHelper.LoadXmlDocument(filePath);
			foreach (XmlElement xmlAssembly in document.DocumentElement.SelectNodes("assembly"))
			{
				// Empty base path leaves each codebase exactly as stored in the file.
				var assemblyBinding = new AssemblyBinding(string.Empty, xmlAssembly);
				result.Add(assemblyBinding);
			}
			return result;
		}
		static Version ParseVersionNumber(string parametricVersion, Version referenceVersion)
		{
			// The pattern may have fewer than four parts; extra parts beyond four would index past
			// the reference and throw.
			string[] parts = parametricVersion.Split(new[] { '.' });
			string[] referenceParts = referenceVersion.ToString(4).Split(new[] { '.' });
			var resultParts = new string[parts.Length];
			for (int i = 0; i < resultParts.Length; i++)
			{
				resultParts[i] = ParseVersionComponent(parts[i], referenceParts[i]);
			}
			// Part counts below two make Version's parser throw.
			return new Version(string.Join(".", resultParts));
		}

		static string ParseVersionComponent(string component, string defaultValue)
		{
			if (component == "#")
				return defaultValue;
			if (component == "*")
				return ushort.MaxValue.ToString(NumberFormatInfo.InvariantInfo);
			return component;
		}
		AssemblyBinding(SerializationInfo info, StreamingContext context)
		{
			string assemblyFullName = string.Empty;
			string assemblyCodeBase = string.Empty;
			SerializationInfoEnumerator enumerator = info.GetEnumerator();
			// Names are matched in any order; unknown names are skipped so added fields do not
			// break reading.
			while (enumerator.MoveNext())
			{
				switch (enumerator.Name)
				{
					case nameof(MinVersionString):
						minVersionString = (string) enumerator.Value;
						break;
					case nameof(MinVersion):
						minVersion = (Version) enumerator.Value;
						break;
					case nameof(MaxVersionString):
						maxVersionString = (string) enumerator.Value;
						break;
					case nameof(MaxVersion):
						maxVersion = (Version) enumerator.Value;
						break;
					case nameof(NoValidation):
						noValidation = (bool) enumerator.Value;
						break;
					case nameof(LoadOnStartup):
						loadOnStartup = (bool) enumerator.Value;
						break;
					case nameof(IsPartiallyDefined):
						IsPartiallyDefined = (bool) enumerator.Value;
						break;
					case "AssemblyFullName":
						assemblyFullName = (string) enumerator.Value;
						break;
					case "AssemblyCodeBase":
						assemblyCodeBase = (string) enumerator.Value;
						break;
				}
			}
			// The name is built last because all entries must be read before the full name is
			// known.
			assemblyName = new AssemblyName(assemblyFullName);
			assemblyName.CodeBase = assemblyCodeBase;
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue(nameof(MinVersionString), minVersionString);
			info.AddValue(nameof(MinVersion), minVersion);
			info.AddValue(nameof(MaxVersionString), maxVersionString);
			info.AddValue(nameof(MaxVersion), maxVersion);
			info.AddValue(nameof(NoValidation), noValidation);
			info.AddValue(nameof(LoadOnStartup), loadOnStartup);
			info.AddValue(nameof(IsPartiallyDefined), IsPartiallyDefined);
			// AssemblyName is stored as its string parts rather than as the object.
			info.AddValue("AssemblyFullName", (object)AssemblyName.FullName);
			info.AddValue("AssemblyCodeBase", (object)AssemblyName.CodeBase);
		}
	}
}
