/*
 * Describes one client module as read from a module.xml description and can write that description
 * back out. The constructors and Load methods set folderPath first and then call InitModule, which
 * reads the root element into fields; bindings are built from that folder path and resources keep
 * a reference to this module. Optional elements that are absent leave their fields null, and the
 * property getters then supply defaults. Write produces the same element layout that InitModule
 * reads, and SaveDescriptionFile wraps it in a document whose root is named "module".
 * GetBestMatchingAssemblyBinding searches the parsed bindings for an assembly request, and the
 * eltenoModule flag goes through the base class by the id's string form.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Elteno.Dxp.Internal;
using System.Reflection;
using System.Xml;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// Represents a Elteno client module.
    /// It is a folder that has a module.xml file in it.
    /// </summary>
    [DebuggerDisplay("{name}")]
    internal class ClientModule : Module
    {
        /// <summary>
        /// Name of the XML file that describes the module.
        /// </summary>
        public const string DocumentFileName = "module.xml";

        /// <summary>
        /// Marker for the module root folder.
        /// </summary>
        public const string ModuleRootFolderPath = "_ModuleRootFolder_";

        /// <summary>
        /// Base folder for bindings and for making resource paths relative; it may hold the
        /// ModuleRootFolderPath marker instead of a real path.
        /// </summary>
        private string folderPath;

        /// <summary>
        /// Its string form is the key used with AddEltenoModule when reading and with
        /// Module.IsEltenoModule when writing.
        /// </summary>
        private Guid id;

        private string name;

        private Version version;

        private IList<AssemblyBinding> bindings;

        /// <summary>
        /// Null means no intendedPlatform element was read; the getter then returns Windows, and
        /// Write leaves the element out.
        /// </summary>
        private IntendedPlatform intendedPlatform;

        private IList<ExtensionReference> extensions;

        /// <summary>
        /// Null means unset and the getter returns Forms, but Write always writes the getter's
        /// value, so a saved file carries "Forms" explicitly.
        /// </summary>
        private IntendedClient intendedClient;

        private string capability;

        /// <summary>
        /// Readonly and created once; InitModule only appends module-path entries to it and never
        /// clears it.
        /// </summary>
        private readonly IList<string> configurationFiles = new List<string>();

        private TargetFramework targetFramework;

        private IList<Resource> resources;

        /// <summary>
        /// Read from languagePackCulture text through new CultureInfo and written back by its Name,
        /// so it round-trips by culture name.
        /// </summary>
        private System.Globalization.CultureInfo languagePackCulture;

        private string webPlayerContentFolder;

        /// <summary>
        /// Only the two-argument Load sets this; when true, bindings are built with an empty base
        /// folder instead of FolderPath.
        /// </summary>
        private bool ignoreCurrentFolderInBindings;

        /// <summary>
        /// For Load this is the directory of the given file; for the XmlElement constructor it is
        /// the marker text.
        /// </summary>
        public string FolderPath
        {
            get
            {
                return this.folderPath;
            }
        }

        public override Guid Id
        {
            get { return this.id; }
        }

        public override string Name
        {
            get { return this.name; }
        }

        public override Version Version
        {
            get { return this.version; }
        }

        /// <summary>
        /// The live list is returned, so callers can add or remove bindings, and Write emits
        /// whatever it holds at that moment.
        /// </summary>
        public IList<AssemblyBinding> Bindings
        {
            get { return this.bindings; }
        }

        public IList<ExtensionReference> Extensions
        {
            get { return this.extensions; }
        }

        public IntendedClient IntendedClient
        {
            get { return this.intendedClient ?? IntendedClient.Forms; }
            set { this.intendedClient = value; }
        }

        /// <summary>
        /// Returns the stored text unchanged, which stays null when no capability element was read
        /// or set.
        /// </summary>
        public string Capability
        {
            get { return capability == null ? null : capability; }
            set { capability = value; }
        }

        public IList<string> ConfigurationFiles
        {
            get { return this.configurationFiles; }
        }

        public IntendedPlatform IntendedPlatform
        {
            get { return this.intendedPlatform ?? IntendedPlatform.Windows; }
            set { this.intendedPlatform = value; }
        }

        /// <summary>
        /// An unset framework reads as NetFramework here, while Write checks the field and omits
        /// the element.
        /// </summary>
        public TargetFramework TargetFramework
        {
            get { return this.targetFramework == null ? TargetFramework.NetFramework : this.targetFramework; }
            set { this.targetFramework = value; }
        }

        /// <summary>
        /// Filled by InitModule from publicResource entries; Write makes each resource's FullPath
        /// relative to FolderPath again.
        /// </summary>
        public IList<Resource> Resources
        {
            get { return this.resources; }
        }

        public CultureInfo LanguagePackCulture
        {
            get { return this.languagePackCulture; }
            set { this.languagePackCulture = value; }
        }

        public string WebPlayerContentFolder
        {
            get { return this.webPlayerContentFolder; }
            set { this.webPlayerContentFolder = value; }
        }

        /// <summary>
        /// Builds a module without XML: the optional settings stay unset so their getters give
        /// defaults, and the extension and resource lists start empty.
        /// </summary>
        public ClientModule(Guid id, string name, string version, string folderPath, IEnumerable<AssemblyBinding> assemblies = null)
        {
            this.folderPath = folderPath;
            this.id = id;
            this.name = name;
            // Throws if the text is not a valid version string, for example "1.2" parses but "1"
            // or "abc" does not.
            this.version = new Version(version);
            // The given sequence is copied into a new list, so later changes to the caller's
            // collection do not reach this module.
            bindings = assemblies != null ? new List<AssemblyBinding>(assemblies) : new List<AssemblyBinding>();
            extensions = new List<ExtensionReference>();
            resources = new List<Resource>();
        }

        /// <summary>
        /// Requires an existing folder and reads module.xml directly inside it; nothing is read
        /// from subfolders.
        /// </summary>
        public ClientModule(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                throw new ArgumentException("The specified folder does not exist.");
            }
            this.folderPath = folderPath;
            // The path is built from the given folder, so the module's folder path and the
            // location of module.xml always agree.
            XmlDocument document = SafeXmlHelper.LoadXmlDocument(Path.Combine(this.folderPath, DocumentFileName));
            InitModule(document.DocumentElement);
        }

        private ClientModule()
        {

        }

        /// <summary>
        /// Returns null only when the folder has no module.xml; a file that exists but cannot be
        /// parsed still throws from Load.
        /// </summary>
        public static ClientModule TryLoadClientModule(string folderPath)
        {
            var moduleDocFileName = Path.Combine(folderPath, DocumentFileName);
            if (!File.Exists(moduleDocFileName))
            {
                return null;
            }
            return Load(moduleDocFileName);
        }

        /// <summary>
        /// For example, a file at modules\A\module.xml gives the folder path modules\A, which then
        /// serves as the base for bindings and resources.
        /// </summary>
        public static ClientModule Load(string filename)
        {
            var module = new ClientModule();
            module.folderPath = Path.GetDirectoryName(filename);
            XmlDocument document = SafeXmlHelper.LoadXmlDocument(filename);
            module.InitModule(document.DocumentElement);
            return module;
        }

        /// <summary>
        /// Differs from Load(filename) only in setting ignoreCurrentFolderInBindings, which has to
        /// happen before InitModule builds the bindings.
        /// </summary>
        public static ClientModule Load(string filename, bool ignoreCurrentFolderInBindings)
        {
            var module = new ClientModule();
            module.folderPath = Path.GetDirectoryName(filename);
            XmlDocument document = SafeXmlHelper.LoadXmlDocument(filename);
            module.ignoreCurrentFolderInBindings = ignoreCurrentFolderInBindings;
            module.InitModule(document.DocumentElement);
            return module;
        }

        public ClientModule(XmlElement xmlElement)
        {
            // Bindings are built from this marker, so their locations begin with it; Write strips
            // it again to keep codebases relative.
            this.folderPath = ModuleRootFolderPath;
            InitModule(xmlElement);
        }

        /// <summary>
        /// Only the name is checked. An empty name element passes InitModule but fails here.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrEmpty(this.Name))
            {
                throw new NotSupportedException("Invalid module definition: No name specified.");
            }
        }

        /// <summary>
        /// Only the id field changes; bindings, resources and any eltenoModule registration made
        /// under the old id are left as they are.
        /// </summary>
        public void UpdateId(Guid newId)
        {
            this.id = newId;
        }

        /// <summary>
        /// Parses the description in a fixed order and sets fields directly, bypassing the property
        /// setters. It relies on folderPath and ignoreCurrentFolderInBindings being set beforehand,
        /// and it replaces the bindings, extensions and resources lists with new ones.
        /// </summary>
        private void InitModule(XmlElement rootElement)
        {
            // The id, name and version elements are required: a missing one makes SelectSingleNode
            // return null and the dereference throws.
            this.id = new Guid(rootElement.SelectSingleNode("id").InnerText);
            this.name = rootElement.SelectSingleNode("name").InnerText;
            this.version = new Version(rootElement.SelectSingleNode("version").InnerText);
            // When the element is present, its text goes to IntendedClient.Parse; when absent, the
            // field stays null and the getter supplies Forms.
            XmlNode clientNode = rootElement.SelectSingleNode("intendedClient");
            if (clientNode != null)
            {
                this.intendedClient = IntendedClient.Parse(clientNode.InnerText);
            }
            XmlNode capabilityNode = rootElement.SelectSingleNode("capability");
            if (capabilityNode != null)
            {
                this.capability = capabilityNode.InnerText;
            }
            // Reassigned again before the assemblies are read, so this first list is always
            // discarded.
            this.bindings = new List<AssemblyBinding>();
            // Each configuration-file entry contributes its module-path text; entries without a
            // module-path child are skipped.
            XmlNodeList configurationFileReferences = rootElement.SelectNodes("configuration-files/configuration-file");
            if (configurationFileReferences != null)
            {
                foreach (XmlElement configurationFileReference in configurationFileReferences)
                {
                    XmlNode modulePath = configurationFileReference.SelectSingleNode("module-path");
                    if (modulePath != null)
                    {
                        configurationFiles.Add(modulePath.InnerText);
                    }
                }
            }

            XmlNode intendedPlatformNode = rootElement.SelectSingleNode("intendedPlatform");
            if (intendedPlatformNode != null)
            {
                this.intendedPlatform = IntendedPlatform.Parse(intendedPlatformNode.InnerText);
            }

            XmlNode targetFrameworkNode = rootElement.SelectSingleNode("targetFramework");
            if (targetFrameworkNode != null)
            {
                this.targetFramework = TargetFramework.Parse(targetFrameworkNode.InnerText);
            }

            XmlNode languagePackCultureNode = rootElement.SelectSingleNode("languagePackCulture");
            if (languagePackCultureNode != null)
            {
                this.languagePackCulture = new CultureInfo(languagePackCultureNode.InnerText);
            }

            //--webplayer
            XmlNode webPlayerContentNode = rootElement.SelectSingleNode("webPlayerContentFolder");
            if (webPlayerContentNode != null)
            {
                this.webPlayerContentFolder = webPlayerContentNode.InnerText;
            }

            // The id used for registration is the one just read from the id element above.
            XmlNode eltenoModuleElement = rootElement.SelectSingleNode("eltenoModule");
            // Only the text "true" or "false" (any case) parses; any other text is ignored and the
            // module is not registered.
            if (eltenoModuleElement != null && bool.TryParse(eltenoModuleElement.InnerText, out var isEltenoModule))
            {
                if (isEltenoModule)
                {
                    AddEltenoModule(id.ToString());
                }
            }

            // When ignoreCurrentFolderInBindings is set, bindings get an empty base folder instead
            // of the module folder. Load sets the flag before InitModule, so the order matters.
            this.bindings = new List<AssemblyBinding>();
            foreach (XmlElement assemblyElement in rootElement.SelectNodes("assemblies/assembly"))
            {
                AssemblyBinding binding = new AssemblyBinding(this.ignoreCurrentFolderInBindings ? string.Empty : FolderPath, assemblyElement);
                this.bindings.Add(binding);
            }

            this.extensions = new List<ExtensionReference>();
            // Add-ins without a fullTypeName attribute are skipped rather than rejected.
            foreach (XmlNode addInNode in rootElement.SelectNodes("extensions/addIn"))
            {
                XmlAttribute typeNameAttribute = addInNode.Attributes["fullTypeName"];
                if (typeNameAttribute != null)
                {
                    this.extensions.Add(new ExtensionReference(typeNameAttribute.Value));
                }
            }

            // Each Resource is given this module, so it is built after folderPath and the other
            // fields are already set.
            this.resources = new List<Resource>();
            foreach (XmlElement resourceNode in rootElement.SelectNodes("resources/publicResource"))
            {
                XmlAttribute nameAttribute = resourceNode.Attributes["name"];
                XmlAttribute relativePathAttribute = resourceNode.Attributes["relativePath"];
                // A resource needs both name and relativePath; the culture attribute is optional
                // and stays null when absent.
                if (nameAttribute != null && relativePathAttribute != null)
                {
                    System.Globalization.CultureInfo culture = null;
                    XmlAttribute culturepathAttribute = resourceNode.Attributes["culture"];
                    if (culturepathAttribute != null)
                    {
                        culture = new System.Globalization.CultureInfo(culturepathAttribute.Value);
                    }
                    this.resources.Add(new Resource(nameAttribute.Value, culture, relativePathAttribute.Value, this));
                }
            }
        }

        /// <summary>
        /// Tries to get the assembly binding with the specified assembly name.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool GetBestMatchingAssemblyBinding(AssemblyName assemblyName, out AssemblyBinding result)
        {
            // Holds the first identity match whose version range does not fit, kept only in case
            // no binding fits fully.
            AssemblyBinding best = null;
            foreach (AssemblyBinding candidate in bindings)
            {
                // A candidate must match the name, culture and public key token. A null token on
                // either side throws in AreEqual.
                if (candidate.AssemblyName.Name == assemblyName.Name &&
                    candidate.AssemblyName.CultureInfo.Equals(assemblyName.CultureInfo) &&
                    AreEqual(candidate.AssemblyName.GetPublicKeyToken(), assemblyName.GetPublicKeyToken()))
                {
                    // Both bounds are inclusive: with Min 1.0 and Max 2.0, versions 1.0, 1.5 and
                    // 2.0 all match.
                    if (assemblyName.Version <= candidate.MaxVersion && assemblyName.Version >= candidate.MinVersion)
                    {
                        result = candidate;
#pragma warning disable CA1508 // Avoid dead conditional code. False positive, this code can be executed.
                        return true;
#pragma warning restore CA1508 // Avoid dead conditional code
                    }
                    else
                    {
                        // The fallback is the first binding with a matching identity in list
                        // order, even though its range does not fit.
                        if (best == null)
                        {
                            best = candidate;
                        }
                    }
                }
            }
            // Reached only when no candidate fit its range, so a non-null result here is the
            // out-of-range fallback.
            result = best;
            return result != null;
        }

        /// <summary>
        /// Compares byte by byte: arrays of different length, or any differing byte, give false,
        /// and two empty arrays give true.
        /// </summary>
        private static bool AreEqual(byte[] first, byte[] second)
        {
            if (first.Length != second.Length)
            {
                return false;
            }
            for (int index = 0; index < first.Length; index++)
            {
                if (!first[index].Equals(second[index]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The using block closes the file once the description is written.
        /// </summary>
        public void SaveDescriptionFile(string fileName)
        {
            // FileMode.Create truncates an existing file.
            using (Stream stream = File.Open(fileName, FileMode.Create, FileAccess.Write))
            {
                SaveDescriptionFile(stream);
            }
        }
        /// <summary>
        /// Writes a complete XML document with indentation into the given stream, starting at its
        /// current position.
        /// </summary>
        public void SaveDescriptionFile(Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // The writer is flushed but not disposed, so the caller's stream stays open.
            XmlWriter xmlWriter = XmlWriter.Create(stream, settings);
            //Start the new document
            xmlWriter.WriteStartDocument();

            // The root element is named "module"; InitModule reads child elements by name and does
            // not check the root's name.
            Write("module", xmlWriter);
            //End the document
            xmlWriter.WriteEndDocument();
            xmlWriter.Flush();
        }

        /// <summary>
        /// Writes the module as one element named elementName, so it can also be nested inside a
        /// larger document. Optional parts appear only when set or non-empty, matching what
        /// InitModule treats as optional.
        /// </summary>
        public void Write(string elementName, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(elementName);

            // Id and version are always written, as InitModule needs them to read the element
            // back.
            xmlWriter.WriteElementString("id", this.Id.ToString());
            xmlWriter.WriteElementString("name", this.name);

            xmlWriter.WriteElementString("version", this.version.ToString());
            xmlWriter.WriteElementString("intendedClient", this.IntendedClient.ToString());
            if (!string.IsNullOrEmpty(this.Capability))
            {
                xmlWriter.WriteElementString("capability", this.Capability);
            }
            // Only explicitly set values are written; defaults from the property getters are not
            // saved, so a reload keeps them unset.
            if (this.intendedPlatform != null)
            {
                xmlWriter.WriteElementString("intendedPlatform", this.IntendedPlatform.ToString());
            }

            if (this.targetFramework != null)
            {
                xmlWriter.WriteElementString("targetFramework", this.TargetFramework.ToString());
            }

            if (configurationFiles != null && configurationFiles.Count > 0)
            {
                xmlWriter.WriteStartElement("configuration-files");
                foreach (string configurationFile in configurationFiles)
                {
                    xmlWriter.WriteStartElement("configuration-file");
                    xmlWriter.WriteElementString("module-path", configurationFile);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }

            //--languagepack
            if (this.languagePackCulture != null)
            {
                xmlWriter.WriteElementString("languagePackCulture", this.languagePackCulture.Name);
            }

            //--WebPlayer content
            if (!string.IsNullOrEmpty(this.webPlayerContentFolder))
            {
                xmlWriter.WriteElementString("webPlayerContentFolder", this.webPlayerContentFolder);
            }

            // Written only when the base-class registry knows this id as an Elteno module, which
            // InitModule records when the eltenoModule element holds "true".
            if (Module.IsEltenoModule(this.id.ToString()))
            {
                xmlWriter.WriteElementString("eltenoModule", "true");
            }

            if (this.bindings != null && this.bindings.Count > 0)
            {
                xmlWriter.WriteStartElement("assemblies");
                foreach (AssemblyBinding assemblyBinding in this.bindings)
                {
                    // The full name carries name, version, culture and public key token, so all of
                    // them are saved with each binding.
                    string fullName = assemblyBinding.AssemblyName.FullName;
                    string codebase = assemblyBinding.AssemblyLocation;
                    // For example, _ModuleRootFolder_\lib\a.dll is saved as lib\a.dll; other
                    // locations are written as they are.
                    if (codebase.StartsWith(ModuleRootFolderPath))
                    {
                        // Strip the module root folder marker and the separator after it so the codebase is relative
                        codebase = codebase.Substring(ModuleRootFolderPath.Length + 1);
                    }
                    xmlWriter.WriteStartElement("assembly");
                    xmlWriter.WriteElementString("fullname", fullName);
                    xmlWriter.WriteElementString("codebase", codebase);
                    // The three flags are written only when true, so a missing element stands for
                    // false.
                    if (assemblyBinding.NoValidation)
                    {
                        xmlWriter.WriteElementString("novalidation", "true");
                    }
                    if (assemblyBinding.LoadOnStartup)
                    {
                        xmlWriter.WriteElementString("loadonstartup", "true");
                    }
                    if (assemblyBinding.UseAssemblyLoadContext)
                    {
                        xmlWriter.WriteElementString("use-assembly-load-context", "true");
                    }
                    // The compatibility range is saved from the string forms of the minimum and
                    // maximum versions.
                    xmlWriter.WriteStartElement("compatibility");
                    xmlWriter.WriteElementString("min-version", assemblyBinding.MinVersionString);
                    xmlWriter.WriteElementString("max-version", assemblyBinding.MaxVersionString);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }

            // Each extension is saved only by its full type name, matching the fullTypeName
            // attribute that InitModule reads.
            if (this.extensions != null && this.extensions.Count > 0)
            {
                xmlWriter.WriteStartElement("extensions");
                foreach (ExtensionReference reference in this.Extensions)
                {
                    xmlWriter.WriteStartElement("addIn");
                    xmlWriter.WriteAttributeString("fullTypeName", reference.FullTypeName);
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }

            if (this.resources != null && this.resources.Count > 0)
            {
                xmlWriter.WriteStartElement("resources");
                foreach (Resource resource in this.Resources)
                {
                    xmlWriter.WriteStartElement("publicResource");
                    xmlWriter.WriteAttributeString("name", resource.PublicName);
                    var cultureInfo = resource.Culture;
                    // Invariant-culture resources get no culture attribute, which InitModule reads
                    // back as a null culture.
                    if (!System.Globalization.CultureInfo.InvariantCulture.Equals(cultureInfo))
                    {
                        xmlWriter.WriteAttributeString("culture", cultureInfo.Name);
                    }
                    // Removes the module folder prefix so the path is saved relative to the module
                    // folder.
                    xmlWriter.WriteAttributeString("relativePath", resource.FullPath.ReplaceOrdinal(this.FolderPath + Path.DirectorySeparatorChar, string.Empty));
                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }

            // end of document element
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Formats with the invariant culture, for example "ClientModule(Reports)" for a module
        /// named Reports.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "ClientModule({0})", name);
        }
    }
}
