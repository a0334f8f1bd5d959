/*
 * Describes one assembly that a module can bind to: its identity, where its file lives, the range
 * of versions it accepts and flags for validation, loading on startup and loading in its own load
 * context. A binding is built from an XML "assembly" element, from explicit values or from runtime
 * serialization data, and is written back out by Write or GetObjectData. Version bounds may be
 * patterns in which "#" takes that part from the assembly's own version and "*" means 65535; they
 * are resolved to Version objects unless the binding is partially defined. The static helpers read
 * and write a whole "assemblies" document of bindings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Elteno.Dxp.Internal.Xml;
using System.Runtime.Serialization;
using System.Globalization;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// The AssemblyBinding class binds an assembly file to a given version range.
    /// </summary>
    [Serializable]
    internal class AssemblyBinding : ISerializable
    {
        public const string DefaultMinVersion = "0.0.0.0";
        public const string DefaultMaxVersion = "#.#.*.*";
        public const string UseAssemblyLoadContextXml = "use-assembly-load-context";
        public const string IsPartiallyDefinedXml = "is-partially-defined";

        /// <summary>
        /// The entry name used by both GetObjectData and the serialization constructor for the
        /// load-context flag, so the two stay in step.
        /// </summary>
        private const string UseAssemblyLoadContextKey = "UseAssemblyLoadContext";
        private readonly AssemblyName assemblyName;
        private readonly string minVersionString;
        private readonly Version minVersion;
        /// <summary>
        /// Unlike the min fields, the max fields are not readonly because the MaxVersion setter
        /// replaces both of them together.
        /// </summary>
        private string maxVersionString;
        private Version maxVersion;
        private readonly bool noValidation;
        private bool loadOnStartup;
        private bool useAssemblyLoadContext;
        private bool isPartiallyDefined;
        private string assemblyLocation;

        /// <summary>
        /// Reads a single "assembly" element. "fullname" and "codebase" are read without a null
        /// check, while every other child is optional and falls back to a default.
        /// </summary>
        public AssemblyBinding(string basePath, XmlElement xmlAssembly)
        {
            assemblyName = new AssemblyName(xmlAssembly.SelectSingleNode("fullname").InnerText);

            XmlNode isPartiallyDefinedNode = xmlAssembly.SelectSingleNode(IsPartiallyDefinedXml);
            if (isPartiallyDefinedNode != null)
            {
                // bool.TryParse writes false into the field when the text is not a valid boolean,
                // so a malformed value reads the same as an absent one.
                bool.TryParse(isPartiallyDefinedNode.InnerText, out isPartiallyDefined);
            }

            // The codebase is resolved against basePath. ReadAssemblyBindingsFromStream passes an
            // empty base, and in that case Path.Combine returns the codebase text unchanged.
            assemblyLocation = Path.Combine(basePath, xmlAssembly.SelectSingleNode("codebase").InnerText);

            XmlNode xmlMinVersion = xmlAssembly.SelectSingleNode("compatibility/min-version");
            minVersionString = xmlMinVersion == null ? DefaultMinVersion : xmlMinVersion.InnerText;

            XmlNode xmlMaxVersion = xmlAssembly.SelectSingleNode("compatibility/max-version");
            maxVersionString = xmlMaxVersion == null ? DefaultMaxVersion : xmlMaxVersion.InnerText;

            // A partially defined binding keeps only the pattern strings, and MinVersion and
            // MaxVersion stay null. It also never matches in IsCompatibleWith(AssemblyName).
            if (!isPartiallyDefined)
            {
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

        public AssemblyBinding(string assemblyFullName, string assemblyCodebase, string minVersion, string maxVersion, bool noValidation = false, bool loadOnStartup = false, bool useAssemblyLoadContext = false)
        {
            assemblyName = new AssemblyName(assemblyFullName);
            assemblyLocation = assemblyCodebase;
            minVersionString = minVersion;
            this.minVersion = ParseVersionNumber(minVersion, assemblyName.Version);
            maxVersionString = maxVersion;
            this.maxVersion = ParseVersionNumber(maxVersion, assemblyName.Version);
            this.noValidation = noValidation;
            this.loadOnStartup = loadOnStartup;
            this.useAssemblyLoadContext = useAssemblyLoadContext;
        }

        /// <summary>
        /// The bounds are taken as given. The load-context flag cannot be set through this overload
        /// and stays false.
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
        /// Min and max are both the assembly's own version, so only that exact version is
        /// compatible.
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
        /// Only the simple name is known here, taken from the file name without its extension. Null
        /// bounds become the all-"#" pattern, and because the binding is partially defined, no
        /// Version objects are parsed.
        /// </summary>
        public AssemblyBinding(string assemblyCodebase, string minVersionString, string maxVersionString)
        {
            assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(assemblyCodebase));
            assemblyLocation = assemblyCodebase;
            this.minVersionString = minVersionString ?? "#.#.#.#";
            this.maxVersionString = maxVersionString ?? "#.#.#.#";
            isPartiallyDefined = true;
        }

        /// <summary>
        /// Gets the AssemblyName for the assembly.
        /// </summary>
        public AssemblyName AssemblyName
        {
            get { return assemblyName; }
        }

        /// <summary>
        /// Gets the min version string for the assembly.
        /// </summary>
        public string MinVersionString
        {
            get { return minVersionString; }
        }

        /// <summary>
        /// Gets the min version for the assembly.
        /// </summary>
        public Version MinVersion
        {
            get { return minVersion; }
        }

        /// <summary>
        /// Gets the max version string for the assembly.
        /// </summary>
        public string MaxVersionString
        {
            get { return maxVersionString; }
        }

        public string AssemblyLocation
        {
            get
            {
                return assemblyLocation;
            }
        }

        /// <summary>
        /// Gets the max version for the assembly.
        /// </summary>
        public Version MaxVersion
        {
            get { return maxVersion; }
            // The string is rewritten along with the Version so that Write and GetObjectData emit
            // the new bound rather than the original pattern.
            set
            {
                maxVersion = value;
                maxVersionString = value.ToString();
            }
        }

        /// <summary>
        /// Gets whether or not to skip validation when this assembly is loaded as part of a module.
        /// </summary>
        public bool NoValidation
        {
            get { return noValidation; }
        }

        /// <summary>
        /// Gets whether or not this assembly should be loaded on startup
        /// </summary>
        public bool LoadOnStartup
        {
            get { return loadOnStartup; }
        }

        /// <summary>
        /// Gets a bool describing if the assembly should, regardless if it is on the AssemblyBinding, be loaded with its own AssemblyLoadContext.
        /// </summary>
        public bool UseAssemblyLoadContext
        {
            get
            {
                return useAssemblyLoadContext;
            }
        }

        /// <summary>
        /// Gets whether or not this dxp assembly binding is partially defined, i.e. whether it contains undefined
        /// parameters meant to be retrieved from the corresponding managed assembly.
        /// </summary>
        public bool IsPartiallyDefined
        {
            get { return isPartiallyDefined; }
        }

        /// <summary>
        /// Checks if the assembly is compatible with a given version.
        /// </summary>
        public bool IsCompatibleWith(Version version)
        {
            return MinVersion <= version && version <= MaxVersion;
        }

        /// <summary>
        /// Checks if the provided assemblyName is compatible with this assembly binding.
        /// </summary>
        public bool IsCompatibleWith(AssemblyName assemblyName)
        {
            // A partially defined binding has no resolved bounds to compare against, so it never
            // reports a match.
            if (isPartiallyDefined)
            {
                return false;
            }

            // The name, culture and public key token must all match before the version range is
            // checked.
            return Equals(AssemblyName.Name, assemblyName.Name) &&
                   Equals(AssemblyName.CultureInfo, assemblyName.CultureInfo) &&
                   AllElementsEqual(AssemblyName.GetPublicKeyToken(), assemblyName.GetPublicKeyToken()) &&
                   IsCompatibleWith(assemblyName.Version);
        }

        /// <summary>
        /// Compares two byte arrays element by element. Two nulls count as equal, and a null never
        /// equals a non-null array, which covers unsigned assemblies that have no token.
        /// </summary>
        private static bool AllElementsEqual(byte[] a1, byte[] a2)
        {
            if (a1 == null)
            {
                return a2 == null;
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
        /// Writes the same element layout that the XML constructor reads. Flags are emitted only
        /// when true, which matches the reader treating an absent element as false.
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
            // The pattern strings are written rather than the resolved versions, so a round trip
            // keeps values such as "#.#.*.*" as patterns.
            xmlWriter.WriteElementString("min-version", minVersionString);
            xmlWriter.WriteElementString("max-version", MaxVersionString);
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Saves a dxpd.binding file to disk.
        /// </summary>
        /// <param name="filePath">The path to save the file at.</param>
        /// <param name="assemblyBindings">The collection of assemblybindings to save.</param>
        internal static void SaveAssemblyBindingsToFile(string filePath, IEnumerable<AssemblyBinding> assemblyBindings)
        {
            // FileMode.Create replaces any existing file at this path.
            using (Stream stream = File.Open(filePath, FileMode.Create, FileAccess.Write))
            {
                SaveAssemblyBindingsToStream(stream, assemblyBindings);
            }
        }

        /// <summary>
        /// Saves a dxpd.binding file to a stream.
        /// </summary>
        /// <param name="stream">The stream to save the file to.</param>
        /// <param name="assemblyBindings">The collection of assemblybindings to save.</param>
        internal static void SaveAssemblyBindingsToStream(Stream stream, IEnumerable<AssemblyBinding> assemblyBindings)
        {
            var settings = new XmlWriterSettings();
            settings.Indent = true;

            // The writer is flushed but not disposed here, so the stream's lifetime stays with the
            // caller.
            XmlWriter writer = XmlWriter.Create(stream, settings);

            writer.WriteStartElement("assemblies");
            foreach (AssemblyBinding assemblyBinding in assemblyBindings)
            {
                assemblyBinding.Write(writer);
            }
            // WriteEndDocument closes the "assemblies" root element that is still open.
            writer.WriteEndDocument();
            writer.Flush();
        }

        /// <summary>
        /// Loads a dxpd.binding file as a collection of AssemblyBindings.
        /// </summary>
        /// <param name="filePath">The path to load the file from.</param>
        /// <returns>The AssemblyBindings in the file.</returns>
        public static IEnumerable<AssemblyBinding> ReadAssemblyBindingsFromFile(string filePath)
        {
            // The check turns a missing file into an ArgumentException that names the path.
            if (!File.Exists(filePath))
            {
                throw new ArgumentException("The specified file " + filePath + " does not exist.");
            }
            using (var stream = File.OpenRead(filePath))
            {
                // The result is a fully filled list rather than a lazy sequence, so returning it
                // from inside the using block is fine.
                return ReadAssemblyBindingsFromStream(stream);
            }
        }

        /// <summary>
        /// Loads a dxpd.binding file as a collection of AssemblyBindings from a stream.
        /// </summary>
        /// <param name="stream">The stream to load the file from.</param>
        /// <returns>The AssemblyBindings in the stream.</returns>
        public static IEnumerable<AssemblyBinding> ReadAssemblyBindingsFromStream(Stream stream)
        {
            List<AssemblyBinding> assemblyBindings = new List<AssemblyBinding>();
            XmlDocument document = SafeXmlHelper.LoadXmlDocument(stream);
            XmlElement element = document.DocumentElement;
            XmlNodeList assemblyNodes = element.SelectNodes("assembly");
            // Only the direct "assembly" children of the root element are read, each with an empty
            // base path.
            foreach (XmlElement assemblyElement in assemblyNodes)
            {
                AssemblyBinding assemblyBinding = new AssemblyBinding(string.Empty, assemblyElement);
                assemblyBindings.Add(assemblyBinding);
            }
            return assemblyBindings;
        }

        private static Version ParseVersionNumber(string parametricVersion, Version referenceVersion)
        {
            string[] pva = parametricVersion.Split('.');
            string[] rva = referenceVersion.ToString(4).Split('.');
            string[] resultv = new string[pva.Length];
            for (int x = 0; x < resultv.Length; ++x)
            {
                resultv[x] = ParseVersionComponent(pva[x], rva[x]);
            }

            return new Version(string.Join(".", resultv));
        }

        private static string ParseVersionComponent(string component, string defaultValue)
        {
            if (component == "#")
            {
                return defaultValue;
            }

            if (component == "*")
            {
                // 65535 is the highest value a version part can take in assembly metadata.
                const ushort ushortMaxValue = 65535;
                return ushortMaxValue.ToString(NumberFormatInfo.InvariantInfo);
            }

            return component;
        }

        /// <summary>
        /// Fills the fields from whichever entries are present and skips unknown names. Missing
        /// entries leave their defaults, and the name and location are applied after the loop
        /// because they are needed to build the AssemblyName.
        /// </summary>
        private AssemblyBinding(SerializationInfo info, StreamingContext context)
        {
            string assemblyFullName = string.Empty;
            string assemblyCodeBase = string.Empty;

            SerializationInfoEnumerator infoEnumerator = info.GetEnumerator();
            while (infoEnumerator.MoveNext())
            {
                switch (infoEnumerator.Name)
                {
                    case "MinVersionString":
                        minVersionString = (string)infoEnumerator.Value;
                        break;
                    case "MinVersion":
                        minVersion = (Version)infoEnumerator.Value;
                        break;
                    case "MaxVersionString":
                        maxVersionString = (string)infoEnumerator.Value;
                        break;
                    case "MaxVersion":
                        maxVersion = (Version)infoEnumerator.Value;
                        break;
                    case "NoValidation":
                        noValidation = (bool)infoEnumerator.Value;
                        break;
                    case "LoadOnStartup":
                        loadOnStartup = (bool)infoEnumerator.Value;
                        break;
                    case "IsPartiallyDefined":
                        isPartiallyDefined = (bool)infoEnumerator.Value;
                        break;
                    case "AssemblyFullName":
                        assemblyFullName = (string)infoEnumerator.Value;
                        break;
                    case "AssemblyCodeBase":
                        assemblyCodeBase = (string)infoEnumerator.Value;
                        break;
                    case UseAssemblyLoadContextKey:
                        useAssemblyLoadContext = (bool)infoEnumerator.Value;
                        break;
                }
            }

            assemblyName = new AssemblyName(assemblyFullName);
            assemblyLocation = assemblyCodeBase;
        }

        /// <summary>
        /// Populates a serializaiton info object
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
            // The load-context flag is stored under the shared key constant rather than a literal.
            info.AddValue(UseAssemblyLoadContextKey, UseAssemblyLoadContext);
            info.AddValue("AssemblyFullName", AssemblyName.FullName);
            info.AddValue("AssemblyCodeBase", assemblyLocation);
        }
    }
}
