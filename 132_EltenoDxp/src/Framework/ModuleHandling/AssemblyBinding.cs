/*
 * Describes one assembly binding: an assembly identity, a location and an accepted version range,
 * plus flags for validation, startup loading and load-context use. Bindings are built from an XML
 * element, from explicit values, or from a file path alone, and are written back out as XML or
 * through ISerializable. Version bounds may be written with '#' and '*' placeholders, which
 * ParseVersionNumber resolves against the assembly's own version. A binding built as partially
 * defined keeps only the version strings, so its Version bounds stay unset and
 * IsCompatibleWith(AssemblyName) rejects every name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// Stores information about a Elteno specific assembly binding.
    /// </summary>
    [Serializable]
    internal class AssemblyBinding : ISerializable
    {
        /// <summary>
        /// Lower bound used when the XML has no compatibility/min-version element; it accepts any
        /// version.
        /// </summary>
        public const string DefaultMinVersion = "0.0.0.0";
        public const string DefaultMaxVersion = "#.#.*.*";
        private readonly AssemblyName assemblyName;
        private readonly string minVersionString;
        private readonly Version minVersion;
        /// <summary>
        /// Not readonly because the MaxVersion setter must update the string and the parsed value
        /// together.
        /// </summary>
        private string maxVersionString;
        private Version maxVersion;
        private readonly bool noValidation;
        private bool loadOnStartup;
        /// <summary>
        /// Name of the serialization entry; it differs from the XML element name below.
        /// </summary>
        private const string UseAssemblyLoadContextKey = "UseAssemblyLoadContext";

        public const string UseAssemblyLoadContextXml = "use-assembly-load-context";
        public const string IsPartiallyDefinedXml = "is-partially-defined";

        private bool useAssemblyLoadContext;
        private bool isPartiallyDefined;
        private string assemblyLocation;

        /// <summary>
        /// Creates a new <c>AssemblyBinding</c> instance based on the provided xml.
        /// </summary>
        /// <param name="basePath">The root path to which the assembly location should be relative</param>
        /// <param name="xmlAssembly">valid </param>
        public AssemblyBinding(string basePath, XmlElement xmlAssembly)
        {
            // The fullname and codebase elements are required; the other elements are optional and
            // keep their defaults when absent.
            assemblyName = new AssemblyName(xmlAssembly.SelectSingleNode("fullname").InnerText);
            var isPartiallyDefinedNode = xmlAssembly.SelectSingleNode("is-partially-defined");
            if (isPartiallyDefinedNode != null)
            {
                // TryParse writes false when the text is not a valid boolean, so a malformed value
                // counts as not partially defined.
                bool.TryParse(isPartiallyDefinedNode.InnerText, out isPartiallyDefined);
            }

            // Path.Combine returns the codebase unchanged when basePath is empty, as it is for
            // bindings read from a stream.
            assemblyLocation = Path.Combine(basePath, xmlAssembly.SelectSingleNode("codebase").InnerText);

            var minVersionNode = xmlAssembly.SelectSingleNode("compatibility/min-version");
            minVersionString = (minVersionNode == null) ? DefaultMinVersion : minVersionNode.InnerText;

            var maxVerionNode = xmlAssembly.SelectSingleNode("compatibility/max-version");
            maxVersionString = (maxVerionNode == null) ? DefaultMaxVersion : maxVerionNode.InnerText;

            // The flag is read before this point because partially defined bindings skip parsing
            // and leave both Version fields null, keeping only the raw strings.
            if (!isPartiallyDefined)
            {
                // Placeholders resolve against the version inside the full name, so that name must
                // carry all four version components.
                minVersion = ParseVersionNumber(minVersionString, assemblyName.Version);
                maxVersion = ParseVersionNumber(maxVersionString, assemblyName.Version);
            }

            var novalidationNode = xmlAssembly.SelectSingleNode("novalidation");
            if (novalidationNode != null)
            {
                bool.TryParse(novalidationNode.InnerText, out noValidation);
            }

            var loadonstartup = xmlAssembly.SelectSingleNode("loadonstartup");
            if (loadonstartup != null)
            {
                bool.TryParse(loadonstartup.InnerText, out loadOnStartup);
            }

            var useAssemblyLoadContextNode = xmlAssembly.SelectSingleNode(UseAssemblyLoadContextXml);
            if (useAssemblyLoadContextNode != null)
            {
                bool.TryParse(useAssemblyLoadContextNode.InnerText, out useAssemblyLoadContext);
            }
        }

        public AssemblyBinding(string assemblyFullName, string assemblyCodebase, string minVersion, string maxVersion, bool noValidation = false, bool loadOnStartup = false, bool useAssemblyLoadContext = false)
        {
            assemblyName = new AssemblyName(assemblyFullName);
            assemblyLocation = assemblyCodebase;
            minVersionString = minVersion;
            // Parses right away with the same placeholder rules as the XML constructor, so a '#'
            // here needs a versioned assemblyFullName.
            this.minVersion = ParseVersionNumber(minVersion, assemblyName.Version);
            maxVersionString = maxVersion;
            this.maxVersion = ParseVersionNumber(maxVersion, assemblyName.Version);
            this.noValidation = noValidation;
            this.loadOnStartup = loadOnStartup;
            this.useAssemblyLoadContext = useAssemblyLoadContext;
        }

        /// <summary>
        /// Takes concrete versions, so no placeholders are resolved; the string forms come from
        /// Version.ToString. The load-context flag keeps its default of false.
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
        /// Pins the binding to exactly one version: min and max both equal the assembly name's
        /// version.
        /// </summary>
        public AssemblyBinding(AssemblyName assemblyName, string assemblyLocation)
        {
            this.assemblyName = assemblyName;
            minVersion = assemblyName.Version;
            minVersionString = minVersion.ToString();
            maxVersion = assemblyName.Version;
            maxVersionString = maxVersion.ToString();
            this.assemblyLocation = assemblyLocation;
        }

        /// <summary>
        /// Only a file path is known: the name is the file name without extension, and null bounds
        /// become "#.#.#.#". The versions are left unparsed and the binding is marked partially
        /// defined.
        /// </summary>
        public AssemblyBinding(string assemblyCodebase, string? minVersionString, string? maxVersionString)
        {
            assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(assemblyCodebase));
            assemblyLocation = assemblyCodebase;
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

        /// <summary>
        /// Null for partially defined bindings, because their bounds are never parsed.
        /// </summary>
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

        /// <summary>
        /// The setter replaces any placeholder text, so a later Write emits the concrete version.
        /// </summary>
        public Version MaxVersion
        {
            get { return maxVersion; }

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

        /// <summary>
        /// True if this binding was declared using the short version syntax.
        /// </summary>
        public bool IsPartiallyDefined
        {
            get { return isPartiallyDefined; }
        }

        public bool IsCompatibleWith(Version version)
        {
            return MinVersion <= version && version <= MaxVersion;
        }

        /// <summary>
        /// Partially defined bindings never match here, since they have no parsed bounds to compare
        /// with.
        /// </summary>
        public bool IsCompatibleWith(AssemblyName assemblyName)
        {
            if (isPartiallyDefined)
            {
                return false;
            }

            // Name, culture and public key token must all agree before the version range is
            // checked; the name comparison is a case-sensitive string equality.
            return Equals(AssemblyName.Name, assemblyName.Name) &&
                    Equals(AssemblyName.CultureInfo, assemblyName.CultureInfo) &&
                    AllElementsEqual(AssemblyName.GetPublicKeyToken(), assemblyName.GetPublicKeyToken()) &&
                    IsCompatibleWith(assemblyName.Version);
        }

        /// <summary>
        /// Two null tokens count as equal, while a null and a non-null token never do; otherwise
        /// lengths and then each byte must match.
        /// </summary>
        private static bool AllElementsEqual(byte[]? a1, byte[]? a2)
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
            {
                if (a1[i] != a2[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Boolean flags are written only when true, so leaving them out reads back as false in the
        /// XML constructor.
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

            // The raw strings are written, not the parsed versions, so placeholders such as
            // "#.#.*.*" round-trip unchanged.
            xmlWriter.WriteStartElement("compatibility");
            xmlWriter.WriteElementString("min-version", minVersionString);
            xmlWriter.WriteElementString("max-version", MaxVersionString);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        internal static void SaveAssemblyBindingsToFile(string filePath, IEnumerable<AssemblyBinding> assemblyBindings)
        {
            // FileMode.Create overwrites any existing file, so the file holds only the given
            // bindings.
            using (var stream = File.Open(filePath, FileMode.Create, FileAccess.Write))
            {
                SaveAssemblyBindingsToStream(stream, assemblyBindings);
            }
        }

        internal static void SaveAssemblyBindingsToStream(Stream stream, IEnumerable<AssemblyBinding> assemblyBindings)
        {
            var writerSettings = new XmlWriterSettings();
            writerSettings.Indent = true;

            // The writer is flushed but not disposed, so the caller's stream stays open after the
            // call.
            var writer = XmlWriter.Create(stream, writerSettings);

            writer.WriteStartElement("assemblies");

            foreach (var assemblyBinding in assemblyBindings)
            {
                assemblyBinding.Write(writer);
            }

            // WriteEndDocument closes the still-open "assemblies" element; Flush then pushes the
            // buffered XML to the stream.
            writer.WriteEndDocument();
            writer.Flush();
        }

        public static IEnumerable<AssemblyBinding> ReadAssemblyBindingsFromFile(string filePath)
        {
            if (!File.Exists(filePath))
            {
                // A missing file is reported as an ArgumentException, not as
                // FileNotFoundException.
                throw new ArgumentException("The specified file " + filePath + " does not exist.");
            }

            using (var file = File.OpenRead(filePath))
            {
                // Returning from inside the using block works because the stream method builds the
                // full list before returning, so nothing reads the file after it is closed.
                return ReadAssemblyBindingsFromStream(file);
            }
        }

        public static IEnumerable<AssemblyBinding> ReadAssemblyBindingsFromStream(Stream stream)
        {
            var bindings = new List<AssemblyBinding>();

            var node = SafeXmlHelper.LoadXmlDocument(stream);
            // Only direct "assembly" children of the root element are read; any other elements are
            // ignored.
            var nodeList = node.DocumentElement!.SelectNodes("assembly");

            foreach (XmlElement xmlAssembly in nodeList!)
            {
                // An empty base path keeps each codebase exactly as written in the file.
                var binding = new AssemblyBinding(string.Empty, xmlAssembly);
                bindings.Add(binding);
            }

            return bindings;
        }

        private static Version ParseVersionNumber(string parametricVersion, Version referenceVersion)
        {
            var comp = parametricVersion.Split('.');
            // ToString(4) always yields four components, so placeholders in any of the four
            // positions find a reference value.
            var refComp = referenceVersion.ToString(4).Split('.');
            var parsedComp = new string[comp.Length];

            for (int i = 0; i < parsedComp.Length; i++)
            {
                parsedComp[i] = ParseVersionComponent(comp[i], refComp[i]);
            }
            return new Version(string.Join(".", parsedComp));
        }

        private static string ParseVersionComponent(string component, string defaultValue)
        {
            if (component == "#")
            {
                return defaultValue;
            }

            if (component == "*")
            {
                // '*' becomes 65535, the largest value of a 16-bit unsigned integer, so it covers
                // any value in that position.
                ushort ucsIntMax = ushort.MaxValue;
                return ucsIntMax.ToString(NumberFormatInfo.InvariantInfo);
            }

            // Any other text passes through unchanged; the Version constructor rejects it later if
            // it is not numeric.
            return component;
        }

        /// <summary>
        /// Deserialized the AssemblyBinding object.
        /// </summary>
        /// <param name="info">The SerializationInfo</param>
        /// <param name="context">The StreamingContext</param>
        private AssemblyBinding(SerializationInfo info, StreamingContext context)
        {
            string assemblyFullName = string.Empty;
            string assemblyCodeBase = string.Empty;

            // Entries are matched by name, so their order does not matter; unknown names are
            // skipped and missing ones leave the field at its default.
            foreach (var serializationEntry in info)
            {
                switch (serializationEntry.Name)
                {
                    case "MinVersionString":
                        minVersionString = (string)serializationEntry.Value!;
                        break;
                    case "MinVersion":
                        minVersion = (Version)serializationEntry.Value!;
                        break;
                    case "MaxVersionString":
                        maxVersionString = (string)serializationEntry.Value!;
                        break;
                    case "MaxVersion":
                        maxVersion = (Version)serializationEntry.Value!;
                        break;
                    case "NoValidation":
                        noValidation = (bool)serializationEntry.Value!;
                        break;
                    case "LoadOnStartup":
                        loadOnStartup = (bool)serializationEntry.Value!;
                        break;
                    case nameof(IsPartiallyDefined):
                        isPartiallyDefined = (bool)serializationEntry.Value!;
                        break;
                    case "AssemblyFullName":
                        assemblyFullName = (string)serializationEntry.Value!;
                        break;
                    case "AssemblyCodeBase":
                        assemblyCodeBase = (string)serializationEntry.Value!;
                        break;
                    case UseAssemblyLoadContextKey:
                        useAssemblyLoadContext = (bool)serializationEntry.Value!;
                        break;
                    default:
                        break;
                }
            }

            // The name is built only after the loop, because the full name string is needed before
            // the AssemblyName can be made.
            assemblyName = new AssemblyName(assemblyFullName);
            assemblyLocation = assemblyCodeBase;
        }

        /// <summary>
        /// Serializes AssemblyBinding.
        /// </summary>
        /// <param name="info">The SerializationInfo</param>
        /// <param name="context">The StreamingContext</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Both the string and the parsed version are stored, so a partially defined binding
            // with null versions still keeps its placeholder strings.
            info.AddValue("MinVersionString", minVersionString);
            info.AddValue("MinVersion", minVersion);
            info.AddValue("MaxVersionString", maxVersionString);
            info.AddValue("MaxVersion", maxVersion);
            info.AddValue("NoValidation", noValidation);
            info.AddValue("LoadOnStartup", loadOnStartup);
            info.AddValue(nameof(IsPartiallyDefined), isPartiallyDefined);
            // These keys must match the case labels in the deserialization constructor, or the
            // value is lost on the way back.
            info.AddValue(UseAssemblyLoadContextKey, UseAssemblyLoadContext);
            info.AddValue("AssemblyFullName", AssemblyName.FullName);
            info.AddValue("AssemblyCodeBase", assemblyLocation);
        }
    }
}
