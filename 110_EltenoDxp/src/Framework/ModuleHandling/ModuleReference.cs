using System;
using System.Diagnostics;
using System.Xml;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// Represents a reference to a module. Instances of this class are created by clients to request
    /// loading of certain modules. Instances are created by the loader when it parses the manifest/dependencies file
    /// to represent references listed therein.
    /// </summary>
    [DebuggerDisplay("ModuleRef {name} {version}, path: {pathHint}")]
    internal class ModuleReference
    {
        private readonly Guid seriesId;
        private readonly string name;
        private readonly Version version;
        private readonly string pathHint; // may be null, in which case no hint was specified

        /// <summary>
        /// Parses a module element. Unknown children are ignored. Missing children leave the field
        /// at its default: Guid.Empty, or null for name, version and pathHint. XmlConvert.ToGuid
        /// and the Version constructor throw on malformed text.
        /// </summary>
        public ModuleReference(XmlElement xmlElement)
        {
            foreach (object node in xmlElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null)
                {
                    switch (element.LocalName)
                    {
                        case "seriesId":
                            this.seriesId = XmlConvert.ToGuid(element.InnerText);
                            break;
                        case "name":
                            this.name = element.InnerText;
                            break;
                        case "version":
                            this.version = new Version(element.InnerText);
                            break;
                        case "pathHint":
                            this.pathHint = element.InnerText;
                            break;
                    }
                }
            }
        }

        public ModuleReference(Guid seriesId, string name, Version version, string pathHint)
        {
            this.seriesId = seriesId;
            this.name = name;
            this.version = version;
            this.pathHint = pathHint;
        }

        /// <summary>
        /// The path hint defaults to an empty string, not null. A reference written and read back
        /// keeps the empty string, not a null hint.
        /// </summary>
        public ModuleReference(Guid seriesId, string name, Version version) : this(seriesId, name, version, string.Empty)
        {
        }
        
        /// <summary>
        /// Gets the series id of the module.
        /// </summary>
        public Guid SeriesId
        {
            get { return seriesId; }
        }

        /// <summary>
        /// Gets the name of the module.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the version of the module.
        /// </summary>
        public Version Version
        {
            get { return version; }
        }
        
        public string PathHint
        {
            get { return pathHint; }
        }

        /// <summary>
        /// Writes the same element names that the XML constructor reads, so Write and that
        /// constructor round-trip. A null version throws NullReferenceException.
        /// </summary>
        public void Write(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("module");
            xmlWriter.WriteElementString("seriesId", this.seriesId.ToString());
            xmlWriter.WriteElementString("name", this.name);
            xmlWriter.WriteElementString("version", this.version.ToString());
            xmlWriter.WriteElementString("pathHint", this.pathHint);
            xmlWriter.WriteEndElement();
        }
    }
}
