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
    /// Represents an assembly binding.
    /// </summary>
    [Serializable]
    internal class AssemblyBinding : ISerializable
    {
        /// <summary>
        /// The default version number for the assembly in case nothing is specified.
        /// </summary>
        public const string DefaultMinVersion = "0.0.0.0";
        /// <summary>
        /// The default version number for the assembly in case nothing is specified.
        /// </summary>
        public const string DefaultMaxVersion = "#.#.*.*";

        /// <summary>
        /// Name and min version never change after construction; only the max version can be
        /// replaced through MaxVersion.
        /// </summary>
        private readonly AssemblyName assemblyName;
        private readonly string minVersionString;
        private readonly Version minVersion;
        private string maxVersionString;
        private Version maxVersion;
        private readonly bool noValidation;
        private bool loadOnStartup;

        /// <summary>
        /// Creates a new instance of the <see cref="AssemblyBinding"/> class with the specified base path from an xml element.
        /// </summary>
        public AssemblyBinding(string basePath, XmlElement xmlAssembly)
        {
            assemblyName = new AssemblyName(xmlAssembly.SelectSingleNode("fullname").InnerText);
            // Codebase is relative to basePath; with an empty base path it is kept as written in
            // the file.
            assemblyName.CodeBase = Path.Combine(basePath, xmlAssembly.SelectSingleNode("codebase").InnerText);
            XmlNode xmlMinVersion = xmlAssembly.SelectSingleNode("compatibility/min-version");
            minVersionString = xmlMinVersion == null ? DefaultMinVersion : xmlMinVersion.InnerText;
            // '#' parts take the matching part of the full-name version and '*' becomes 65535; a
            // full name without a version makes this throw.
            minVersion = ParseVersionNumber(minVersionString, assemblyName.Version);
            XmlNode xmlMaxVersion = xmlAssembly.SelectSingleNode("compatibility/max-version");
            maxVersionString = xmlMaxVersion == null ? DefaultMaxVersion : xmlMaxVersion.InnerText;
            maxVersion = ParseVersionNumber(maxVersionString, assemblyName.Version);
            XmlNode noValidationNode = xmlAssembly.SelectSingleNode("novalidation");
            if (noValidationNode != null)
            {
                // An unparsable value leaves the flag false, since TryParse sets the out value to
                // false on failure.
                bool.TryParse(noValidationNode.InnerText, out noValidation);
            }
            XmlNode loadOnStartupNode = xmlAssembly.SelectSingleNode("loadonstartup");
            if (loadOnStartupNode != null)
            {
                bool.TryParse(loadOnStartupNode.InnerText, out loadOnStartup);
            }
        }


        /// <summary>
        /// Creates a new instance of the <see cref="AssemblyBinding"/> class with the specified paramters.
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
            this.minVersion = ParseVersionNumber(minVersion, assemblyName.Version);
            maxVersionString = maxVersion;
            this.maxVersion = ParseVersionNumber(maxVersion, assemblyName.Version);
            this.noValidation = noValidation;
            this.loadOnStartup = loadOnStartup;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="AssemblyBinding"/> class with the specified parameters.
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
            minVersionString = minVersion.ToString();
            this.minVersion = minVersion;
            maxVersionString = maxVersion.ToString();
            this.maxVersion = maxVersion;
            this.noValidation = noValidation;
            this.loadOnStartup = loadOnStartup;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="AssemblyBinding"/> class with the specified parameters.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="minVersion"></param>
        /// <param name="maxVersion"></param>
        /// <param name="noValidation"></param>
        /// <param name="loadOnStartup"></param>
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
        /// Creates a new instance of the <see cref="AssemblyBinding"/> class that is partially defined.
        /// </summary>
        /// <param name="assemblyCodebase">Codebase for module</param>
        /// <param name="minVersionString">Minimum version of module allowed</param>
        /// <param name="maxVersionString">Maximum version of module allowed</param>
        public AssemblyBinding(string assemblyCodebase, string minVersionString, string maxVersionString)
        {
            // Only the file name is known, so the name has no version, culture or key and the
            // version fields stay null.
            assemblyName = new AssemblyName(Path.GetFileNameWithoutExtension(assemblyCodebase));
            assemblyName.CodeBase = assemblyCodebase;
            // A null limit becomes "#.#.#.#", meaning the exact reference version once resolved.
            this.minVersionString = minVersionString ?? "#.#.#.#";
            this.maxVersionString = maxVersionString ?? "#.#.#.#";
            // Partial bindings never match by name, because IsCompatibleWith(AssemblyName) returns
            // false for them.
            this.IsPartiallyDefined = true;
        }

        /// <summary>
        /// Gets the assembly name.
        /// </summary>
        public AssemblyName AssemblyName
        {
            get { return assemblyName; }
        }

        /// <summary>
        /// Gets the minimum version number (as a string) for the assembly.
        /// </summary>
        public string MinVersionString
        {
            get { return minVersionString; }
        }

        /// <summary>
        /// Gets the minimum version number for the assembly.
        /// </summary>
        public Version MinVersion
        {
            get { return minVersion; }
        }

        /// <summary>
        /// Gets the maximum version number (as a string) for the assembly.
        /// </summary>
        public string MaxVersionString
        {
            get { return maxVersionString; }
        }

        /// <summary>
        /// Gets the maximum version number for the assembly.
        /// </summary>
        public Version MaxVersion
        {
            get { return maxVersion; }
            // Setting also rewrites the string form, so Write emits the concrete version instead
            // of any original '#' or '*' pattern.
            set { maxVersion = value; maxVersionString = value.ToString(); }
        }

        /// <summary>
        /// Indicates if this assembly has a signature or not.
        /// </summary>
        public bool NoValidation
        {
            get { return noValidation; }
        }

        public bool LoadOnStartup
        {
            get { return loadOnStartup; }
        }

        /// <summary>
        /// Indicates if this assembly binding is partially defined.
        /// </summary>
        public bool IsPartiallyDefined { get; }

        /// <summary>
        /// Gets a value indicating whether this binding is compatible with the specified version.
        /// </summary>
        /// <param name="version"></param>
        public bool IsCompatibleWith(Version version)
        {
            // Both ends are inclusive; a null MinVersion or MaxVersion, as in partial bindings,
            // makes this false or throw depending on the operator.
            return MinVersion <= version && version <= MaxVersion;
        }

        /// <summary>
        /// Gets a value indicating whether this binding is compatible with the specified assembly name.
        /// </summary>
        /// <param name="assemblyName"></param>
        public bool IsCompatibleWith(AssemblyName assemblyName)
        {
            // Partial bindings lack culture and key, so they are kept out of name matching.
            if (IsPartiallyDefined) return false;
            return
                object.Equals(AssemblyName.Name, assemblyName.Name) &&
                object.Equals(AssemblyName.CultureInfo, assemblyName.CultureInfo) &&
                AllElementsEqual(AssemblyName.GetPublicKeyToken(), assemblyName.GetPublicKeyToken()) &&
                IsCompatibleWith(assemblyName.Version);
        }

        #region Reading/Writing From xml file

        /// <summary>
        /// Two nulls match, one null does not, and otherwise every byte must match in order.
        /// </summary>
        private static bool AllElementsEqual(byte[] a1, byte[] a2)
        {
            if(a1 == null) {
                if(a2 == null) return true;
                return false;
            }
            if(a2 == null) return false;
            if(a1.Length != a2.Length) return false;
            for(int i=0;i<a1.Length;i++) {
                if(a1[i]!=a2[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the assembly binding to the XML stream.
        /// </summary>
        /// <param name="xmlWriter">The XML stream to write to.</param>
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
            // Writes the strings, not the parsed versions, so '#' and '*' patterns round-trip
            // unchanged.
            xmlWriter.WriteElementString("max-version", MaxVersionString);
            xmlWriter.WriteEndElement();            
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Saves the assembly bindings to the specified file.
        /// </summary>
        internal static void SaveAssemblyBindingsToFile(string filePath, IEnumerable<AssemblyBinding> assemblyBindings)
        {
            // FileMode.Create truncates an existing file so stale bindings are not left behind.
            using (Stream s = File.Open(filePath, FileMode.Create, FileAccess.Write))
            {
                XmlWriterSettings settings = new XmlWriterSettings(){Indent = true};
                XmlWriter xmlWriter = XmlWriter.Create(s, settings);
                xmlWriter.WriteStartElement("assemblies");
                foreach (AssemblyBinding binding in assemblyBindings)
                {
                    binding.Write(xmlWriter);
                }
                // WriteEndDocument closes the root element; Flush must come before the stream is
                // disposed because the writer itself is not disposed.
                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
            }
        }

        /// <summary>
        /// Reads the assembly bindings from the specified file.
        /// </summary>
        /// <param name="filePath">The path to the file.</param>
        /// <returns></returns>
        public static IEnumerable<AssemblyBinding> ReadAssemblyBindingsFromFile(string filePath)
        {
            // Checked here as well as by callers so a missing file reports its path.
            if (!File.Exists(filePath)) throw new ArgumentException("The specified file " +  filePath + " does not exist.");
            List<AssemblyBinding> result = new List<AssemblyBinding>();
            XmlDocument xmlDocument = SafeXmlHelper.LoadXmlDocument(filePath);
            foreach (XmlElement xmlAssembly in xmlDocument.DocumentElement.SelectNodes("assembly"))
            {
                // An empty base path keeps codebases exactly as stored in the file.
                AssemblyBinding item = new AssemblyBinding(String.Empty, xmlAssembly);
                result.Add(item);
            }
            return result;
        }

        #endregion

        #region Helper Methods

        private static Version ParseVersionNumber(string parametricVersion, Version referenceVersion)
        {
            string[] par = parametricVersion.Split('.');
            // ToString(4) always gives four parts, so a pattern with more than four parts runs
            // past this array.
            string[] refer = referenceVersion.ToString(4).Split('.');
            string[] parsedVersionComponents = new string[par.Length];
            for (int i = 0; i < parsedVersionComponents.Length; i++)
            {
                parsedVersionComponents[i] = ParseVersionComponent(par[i], refer[i]);
            }
            return new Version(string.Join(".", parsedVersionComponents));
        }

        /// <summary>
        /// Parses a version component. Returns 'defaultValue' when component is '#', and the largest component value when component is '*'.
        /// </summary>
        private static string ParseVersionComponent(string component, string defaultValue)
        {
            if (component == "#")
            {
                return defaultValue;
            }
            if (component == "*")
            {
                // Uses ushort.MaxValue, 65535, as the largest value a version part normally holds.
                return ((UInt16)ushort.MaxValue).ToString(NumberFormatInfo.InvariantInfo);
            }
            return component;
        }
        #endregion

        #region Serialization

        /// <summary>
        /// Values are read by name in any order; names not listed are ignored and absent ones leave
        /// the field at its default.
        /// </summary>
        private AssemblyBinding(SerializationInfo info, StreamingContext context)
        {
            string assemblyFullName=string.Empty;
            string assemblyCodeBase=String.Empty;
            SerializationInfoEnumerator enumerator = info.GetEnumerator();
            while(enumerator.MoveNext())
            {
                switch(enumerator.Name)
                {
                    case "MinVersionString":
                        minVersionString = (string)enumerator.Value;
                        break;
                    case "MinVersion":
                        minVersion = (Version)enumerator.Value;
                        break;
                    case "MaxVersionString":
                        maxVersionString = (string)enumerator.Value; 
                        break;
                    case "MaxVersion":
                        maxVersion = (Version)enumerator.Value; 
                        break;
                    case "NoValidation":
                        noValidation = (bool)enumerator.Value; 
                        break;
                    case "LoadOnStartup":
                        loadOnStartup = (bool)enumerator.Value;
                        break;
                    case "IsPartiallyDefined":
                        this.IsPartiallyDefined = (bool)enumerator.Value;
                        break;
                    case "AssemblyFullName":
                        assemblyFullName= (string)enumerator.Value;
                        break;
                    case "AssemblyCodeBase":
                        assemblyCodeBase= (string)enumerator.Value;
                        break;
                }
                
                
            }
            // An empty full name from an incomplete stream makes AssemblyName throw.
            assemblyName = new AssemblyName(assemblyFullName);
            assemblyName.CodeBase = assemblyCodeBase;
        }

        /// <summary>
        /// These key names must match those read by the deserializing constructor.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("MinVersionString", minVersionString);
            info.AddValue("MinVersion", minVersion);
            info.AddValue("MaxVersionString", maxVersionString);
            info.AddValue("MaxVersion", maxVersion);
            info.AddValue("NoValidation", noValidation);
            info.AddValue("LoadOnStartup", loadOnStartup);
            info.AddValue("IsPartiallyDefined", this.IsPartiallyDefined);
            info.AddValue("AssemblyFullName",this.AssemblyName.FullName);
            info.AddValue("AssemblyCodeBase",this.AssemblyName.CodeBase);
        }

        #endregion
    }
}
