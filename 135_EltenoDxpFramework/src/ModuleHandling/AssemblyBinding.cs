using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.ModuleHandling
{
	/// <summary>
	/// Describes one dependent assembly and the range of versions it is compatible with, read from
	/// or written to "assembly" XML elements and carried through binary serialization.
	/// </summary>
	[Serializable]
	internal class AssemblyBinding : ISerializable
	{
		public const string DefaultMinVersion = "0.0.0.0";
		/// <summary>
		/// "#" takes the matching part of the assembly's own version and "*" becomes 65535, so this
		/// resolves to the assembly's major.minor with build and revision at 65535.
		/// </summary>
		public const string DefaultMaxVersion = "#.#.*.*";
		public const string UseAssemblyLoadContextXml = "use-assembly-load-context";
		public const string IsPartiallyDefinedXml = "is-partially-defined";

		private const string UseAssemblyLoadContextKey = "UseAssemblyLoadContext";

		private readonly AssemblyName assemblyName;

		private readonly string minVersionString;
		private readonly Version minVersion;
		private string maxVersionString;
		private Version maxVersion;
		private readonly bool noValidation;
		private bool loadOnStartup;
		private bool useAssemblyLoadContext;
		private bool isPartiallyDefined;
		private string assemblyLocation;

		/// <summary>
		/// Creates a new instance of AssemblyBinding from an Xml element
		/// </summary>
		/// <param name="basePath">The base path for the dependent assemblies described in the AssemblyBinding Xml element</param>
		/// <param name="xmlAssembly">Assembly Xml element</param>
		public AssemblyBinding(string basePath, XmlElement xmlAssembly)
		{
			// Requires "fullname" and "codebase" child elements; SelectSingleNode returns null for
			// a missing one, and reading InnerText from it throws.
			assemblyName = new AssemblyName(xmlAssembly.SelectSingleNode("fullname").InnerText);
			XmlNode isPartiallyDefinedNode = xmlAssembly.SelectSingleNode(IsPartiallyDefinedXml);
			if (isPartiallyDefinedNode != null)
			{
				// Text that is not a valid bool leaves the flag false.
				bool.TryParse(isPartiallyDefinedNode.InnerText, out isPartiallyDefined);
			}

			assemblyLocation = Path.Combine(basePath, xmlAssembly.SelectSingleNode("codebase").InnerText);
			XmlNode minVersionNode = xmlAssembly.SelectSingleNode("compatibility/min-version");
			minVersionString = minVersionNode == null ? DefaultMinVersion : minVersionNode.InnerText;
			XmlNode maxVersionNode = xmlAssembly.SelectSingleNode("compatibility/max-version");
			maxVersionString = maxVersionNode == null ? DefaultMaxVersion : maxVersionNode.InnerText;

			// The version may or may not be fully defined yet, determine this when the add-in has been resolved
			if (!isPartiallyDefined)
			{
				// Partially defined bindings keep MinVersion and MaxVersion null until they are
				// resolved later, so only the string forms are set.
				minVersion = ParseVersionNumber(minVersionString, assemblyName.Version);
				maxVersion = ParseVersionNumber(maxVersionString, assemblyName.Version);
			}

			XmlNode noValidationNode = xmlAssembly.SelectSingleNode("novalidation");
			if (noValidationNode != null)
			{
				bool.TryParse(noValidationNode.InnerText, out noValidation);
			}

			XmlNode loadOnStartupNode = xmlAssembly.SelectSingleNode("loadonstartup");
			if (loadOnStartupNode != null)
			{
				bool.TryParse(loadOnStartupNode.InnerText, out loadOnStartup);
			}

			XmlNode useAssemblyLoadContextNode = xmlAssembly.SelectSingleNode(UseAssemblyLoadContextXml);
			if (useAssemblyLoadContextNode != null)
			{
				bool.TryParse(useAssemblyLoadContextNode.InnerText, out useAssemblyLoadContext);
			}
		}

		/// <summary>
		/// Creates a new instance of AssemblyBinding from full assembly name and Elteno versions
		/// </summary>
		/// <param name="assemblyFullName">The full name of the dependent assembly</param>
		/// <param name="assemblyCodebase">path of dependent assembly</param>
		/// <param name="minVersion">The minimum compatible Elteno version number (i.e. the Elteno version number of the add-in as defined in the manifest or "0.0.0.0")</param>
		/// <param name="maxVersion">The maximum compatible Elteno version number (e.g. DefaultMaxVersion, "#.#.*.*")</param>
		/// <param name="noValidation">True if no validation is needed when trying to load this assembly</param>
		/// <param name="loadOnStartup">True if the dependent assembly should be loaded on startup</param>
		/// <param name="useAssemblyLoadContext">True if the assembly context should be resolved from the loaded assemblies.</param>
		public AssemblyBinding(string assemblyFullName, string assemblyCodebase, string minVersion, string maxVersion, bool noValidation = false, bool loadOnStartup = false, bool useAssemblyLoadContext = false)
		{
			assemblyName = new AssemblyName(assemblyFullName);
			assemblyLocation = assemblyCodebase;
			minVersionString = minVersion;
			// The assembly full name must carry a version whenever the format uses "#" or has more
			// parts than the reference; ParseVersionNumber reads it through ToString(4).
			this.minVersion = ParseVersionNumber(minVersion, assemblyName.Version);
			maxVersionString = maxVersion;
			this.maxVersion = ParseVersionNumber(maxVersion, assemblyName.Version);
			this.noValidation = noValidation;
			this.loadOnStartup = loadOnStartup;
			this.useAssemblyLoadContext = useAssemblyLoadContext;
		}

		/// <summary>
		/// Takes versions that are already resolved, so no format parsing is done;
		/// useAssemblyLoadContext stays false.
		/// </summary>
		public AssemblyBinding(string assemblyFullName, string assemblyCodebase, Version minVersion, Version maxVersion, bool noValidation = false, bool loadOnStartup = false)
		{
			assemblyName = new AssemblyName(assemblyFullName);
			assemblyLocation = assemblyCodebase;
			minVersionString = minVersion.ToString();
			this.minVersion = minVersion;
			maxVersionString = maxVersion.ToString();
			this.maxVersion = maxVersion;
			this.noValidation = noValidation;
			this.loadOnStartup = loadOnStartup;
		}

		/// <summary>
		/// Creates a new AssemblyBinding using the AssemblyName and location specified
		/// </summary>
		/// <remarks>
		/// Both the Min and Max versions are set to the version of the assembly name.
		/// </remarks>
		public AssemblyBinding(AssemblyName assemblyName, string assemblyLocation)
		{
			this.assemblyName = assemblyName;

			// An exact binding: only the assembly's own version counts as compatible.
			minVersion = assemblyName.Version;
			minVersionString = minVersion.ToString();
			maxVersion = assemblyName.Version;
			maxVersionString = maxVersion.ToString();
			this.assemblyLocation = assemblyLocation;
		}

		/// <summary>
		/// Creates a new instance of AssemblyBinding
		/// </summary>
		public AssemblyBinding(string assemblyCodebase, string minVersionString, string maxVersionString)
		{
			// Only a simple name is known here, taken from the file name, so the version is left
			// to be resolved later.
			assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(assemblyCodebase));
			assemblyLocation = assemblyCodebase;
			// A null format defaults to "#.#.#.#", meaning every part comes from the resolved
			// reference version.
			this.minVersionString = minVersionString ?? "#.#.#.#";
			this.maxVersionString = maxVersionString ?? "#.#.#.#";
			isPartiallyDefined = true;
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

		public string AssemblyLocation
		{
			get { return assemblyLocation; }
		}

		public Version MaxVersion
		{
			get { return maxVersion; }
			// Replaces the string form as well, so Write and serialization emit the resolved
			// version.
			set
			{
				maxVersion = value;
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

		public bool UseAssemblyLoadContext
		{
			get { return useAssemblyLoadContext; }
		}

		public bool IsPartiallyDefined
		{
			get { return isPartiallyDefined;  }
		}

		/// <summary>
		/// True if the specified version is compatible with this assembly binding.
		/// </summary>
		public bool IsCompatibleWith(Version version)
		{
			// Both bounds are inclusive. MinVersion and MaxVersion must be set, which is not the
			// case while the binding is partially defined.
			return MinVersion <= version && version <= MaxVersion;
		}

		/// <summary>
		/// True if the specified assembly name is compatible with this assembly binding.
		/// </summary>
		public bool IsCompatibleWith(AssemblyName assemblyName)
		{
			//If assembly binding is partially defined, it is not possible to determine
			//any compatibility issues. These are evaluated after resolving the TRM Implementations
			if (isPartiallyDefined)
			{
				// Returns false rather than true, so a binding that has not been resolved never
				// counts as a match.
				return false;
			}

			// Name, culture, public key token and version range must all match; a missing token
			// matches only a missing token.
			return Equals(AssemblyName.Name, assemblyName.Name)
				&& Equals(AssemblyName.CultureInfo, assemblyName.CultureInfo)
				&& AllElementsEqual(AssemblyName.GetPublicKeyToken(), assemblyName.GetPublicKeyToken())
				&& IsCompatibleWith(assemblyName.Version);
		}

		/// <summary>
		/// Two null arrays count as equal; a null array never equals a non-null one.
		/// </summary>
		private static bool AllElementsEqual(byte[] a1, byte[] a2)
		{
			if (a1 == null)
			{
				if (a2 == null)
				{
					return true;
				}
				return false;
			}
			if (a2 == null)
			{
				return false;
			}

			if (a1.Length != a2.Length)
			{
				return false;
			}

			for (int i = 0; i < a1.Length; i++)
			{
				if (a1[i] != a2[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Produces the element layout the XML constructor reads back. Optional flags are written
		/// only when they are true, since a missing node reads back as false.
		/// </summary>
		public void Write(XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("assembly");
			xmlWriter.WriteElementString("fullname", assemblyName.FullName);
			xmlWriter.WriteElementString("codebase", assemblyLocation);
			if (noValidation)
			{
				xmlWriter.WriteElementString("novalidation", "true");
			}
			if (loadOnStartup)
			{
				xmlWriter.WriteElementString("loadonstartup", "true");
			}
			if (useAssemblyLoadContext)
			{
				xmlWriter.WriteElementString(UseAssemblyLoadContextXml, "true");
			}
			if (isPartiallyDefined)
			{
				xmlWriter.WriteElementString(IsPartiallyDefinedXml, "true");
			}
			xmlWriter.WriteStartElement("compatibility");
			xmlWriter.WriteElementString("min-version", minVersionString);
			// Reads the string through the property; the value is the same as the field.
			xmlWriter.WriteElementString("max-version", MaxVersionString);
			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Saves assembly bindings to the specified file
		/// </summary>
		internal static void SaveAssemblyBindingsToFile(string filePath, IEnumerable<AssemblyBinding> assemblyBindings)
		{
			// FileMode.Create truncates any existing file.
			using (Stream stream = File.Open(filePath, FileMode.Create, FileAccess.Write))
			{
				SaveAssemblyBindingsToStream(stream, assemblyBindings);
			}
		}

		/// <summary>
		/// Saves AssemblyBindings to the given stream
		/// </summary>
		internal static void SaveAssemblyBindingsToStream(Stream stream, IEnumerable<AssemblyBinding> assemblyBindings)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// The writer is not disposed, so the caller's stream stays open; the Flush below
			// pushes the buffered output into it.
			XmlWriter writer = XmlWriter.Create(stream, settings);
			writer.WriteStartElement("assemblies");
			foreach (AssemblyBinding assemblyBinding in assemblyBindings)
			{
				assemblyBinding.Write(writer);
			}
			// Closes the open "assemblies" root element before flushing.
			writer.WriteEndDocument();
			writer.Flush();
		}

		/// <summary>
		/// Reads all assembly bindings from the specified file
		/// </summary>
		public static IEnumerable<AssemblyBinding> ReadAssemblyBindingsFromFile(string filePath)
		{
			// Fails early with a clear message instead of a file-not-found exception from
			// OpenRead.
			if (!File.Exists(filePath))
			{
				throw new ArgumentException("The specified file " + filePath + " does not exist.");
			}

			using (FileStream stream = File.OpenRead(filePath))
			{
				// The list is fully built before the stream is disposed, so returning from inside
				// the using block is fine.
				return ReadAssemblyBindingsFromStream(stream);
			}
		}

		/// <summary>
		/// Reads AssemblyBindings from a stream
		/// </summary>
		public static IEnumerable<AssemblyBinding> ReadAssemblyBindingsFromStream(Stream stream)
		{
			var returList = new List<AssemblyBinding>();

			XmlElement element = SafeXmlHelper.LoadXmlDocument(stream).DocumentElement;

			foreach (XmlElement xmlBinding in element.SelectNodes("assembly"))
			{
				// An empty base path leaves each codebase exactly as stored in the file.
				AssemblyBinding item = new AssemblyBinding(string.Empty, xmlBinding);
				returList.Add(item);
			}

			return returList;
		}

		/// <summary>
		/// Takes a version number format and returns the corresponding version number
		/// from the assembly described by referenceVersion
		/// </summary>
		/// <param name="parametricVersion">
		/// The version number format.
		/// <see cref="http://msdn.microsoft.com/en-us/library/system.reflection.assemblyversionattribute.aspx"/>
		/// </param>
		/// <param name="referenceVersion">Version number referencing the assembly to get correct build and revision numbers from</param>
		/// <returns> The version number matching the version number format and based on referenceVersion</returns>
		private static Version ParseVersionNumber(string parametricVersion, Version referenceVersion)
		{
			// Each format part is matched to the reference part at the same index. A format with
			// more than four parts throws, and one with fewer than two makes the Version
			// constructor throw.
			string[] versionParts = parametricVersion.Split('.');
			string[] refVersionParts = referenceVersion.ToString(4).Split('.');

			string[] parsedVersionParts = new string[versionParts.Length];

			for (int i = 0; i < parsedVersionParts.Length; i++)
			{
				parsedVersionParts[i] = ParseVersionComponent(versionParts[i], refVersionParts[i]);
			}

			return new Version(string.Join(".", parsedVersionParts));
		}

		private static string ParseVersionComponent(string component, string defaultValue)
		{
			// Use parametrized version number
			if (component == "#")
			{
				return defaultValue;
			}

			// Use automatically incremented value
			if (component == "*")
			{
				// Stands in for an auto-incremented part with the largest value it can take, so
				// the upper bound covers any build or revision.
				ushort autoIncrementedBuild = ushort.MaxValue;
				return autoIncrementedBuild.ToString(NumberFormatInfo.InvariantInfo);
			}

			return component;
		}

		/// <summary>
		/// Deserialization constructor; unknown entry names are ignored, and entries that are
		/// missing leave their fields at default values.
		/// </summary>
		private AssemblyBinding(SerializationInfo info, StreamingContext context)
		{
			string assemblyFullName = string.Empty;
			string assemblyCodeBase = string.Empty;
			foreach (SerializationEntry element in info)
			{
				switch (element.Name)
				{
					case "MinVersionString":
						minVersionString = (string)element.Value;
						break;
					case "MinVersion":
						minVersion = (Version)element.Value;
						break;
					case "MaxVersionString":
						maxVersionString = (string)element.Value;
						break;
					case "MaxVersion":
						maxVersion = (Version)element.Value;
						break;
					case "NoValidation":
						noValidation = (bool)element.Value;
						break;
					case "LoadOnStartup":
						loadOnStartup = (bool)element.Value;
						break;
					case "IsPartiallyDefined":
						isPartiallyDefined = (bool)element.Value;
						break;
					case "AssemblyFullName":
						assemblyFullName = (string)element.Value;
						break;
					case "AssemblyCodeBase":
						assemblyCodeBase = (string)element.Value;
						break;
					case UseAssemblyLoadContextKey:
						useAssemblyLoadContext = (bool)element.Value;
						break;
				}
			}
			// The AssemblyName is rebuilt from its full-name string, because only that string is
			// stored by GetObjectData.
			assemblyName = new AssemblyName(assemblyFullName);
			assemblyLocation = assemblyCodeBase;
		}

		/// <summary>
		/// The key names must stay in step with the switch cases in the deserialization
		/// constructor.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("MinVersionString", minVersionString);
			info.AddValue("MinVersion", minVersion);
			info.AddValue("MaxVersionString", maxVersionString);
			info.AddValue("MaxVersion", maxVersion);
			info.AddValue("NoValidation", noValidation);
			info.AddValue("LoadOnStartup", loadOnStartup);
			info.AddValue("IsPartiallyDefined", isPartiallyDefined);
			info.AddValue(UseAssemblyLoadContextKey, UseAssemblyLoadContext);
			info.AddValue("AssemblyFullName", AssemblyName.FullName);
			info.AddValue("AssemblyCodeBase", assemblyLocation);
		}
	}
}
