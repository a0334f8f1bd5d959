using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence.Xml;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace Elteno.Dxp.Framework.Persistence.FileFormat
{
    [EltenoInternal, EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class EmbeddedResources
    {

        private EmbeddedResource[] embeddedResourceField;

        private string schemaVersionField;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public EmbeddedResources()
        {
            this.SchemaVersion = "1.0";
        }

        [XmlElementAttribute("EmbeddedResource")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public EmbeddedResource[] EmbeddedResource
        {
            get
            {
                return this.embeddedResourceField;
            }
            set
            {
                this.embeddedResourceField = value;
            }
        }

        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string SchemaVersion
        {
            get
            {
                return this.schemaVersionField;
            }
            set
            {
                this.schemaVersionField = value;
            }
        }

        [DoNotUseOutsideAssembly]
        internal static EmbeddedResources Load(Stream stream)
        {
            var xmlDocument = SafeXmlHelper.LoadXmlDocument(stream);
            var resources = new List<EmbeddedResource>();
            foreach (XmlNode node in xmlDocument.GetElementsByTagName("EmbeddedResource"))
            {
                resources.Add(Persistence.FileFormat.EmbeddedResource.Parse(node));
            }
            return new EmbeddedResources { EmbeddedResource = resources.ToArray() };
        }
    }

    [EltenoInternal, EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class EmbeddedResource
    {

        private long idField;

        private string archiveElementPathField;

        private string updateStyleField;

        private long linkRefField;
        private bool linkRefFieldSpecified;

        private string nameField;

        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string ArchiveElementPath
        {
            get
            {
                return this.archiveElementPathField;
            }
            set
            {
                this.archiveElementPathField = value;
            }
        }

        [XmlAttributeAttribute(DataType = "token")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string UpdateStyle
        {
            get
            {
                return this.updateStyleField;
            }
            set
            {
                this.updateStyleField = value;
            }
        }

        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public long LinkRef
        {
            get
            {
                return this.linkRefField;
            }
            set
            {
                this.linkRefField = value;
            }
        }

        [XmlIgnore]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool LinkRefSpecified
        {
            get
            {
                return this.linkRefFieldSpecified;
            }
            set
            {
                this.linkRefFieldSpecified = value;
            }
        }

        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        internal static EmbeddedResource Parse(XmlNode xmlNode)
        {
            var resource = new EmbeddedResource();
            foreach (XmlAttribute attribute in xmlNode.Attributes)
            {
                if (attribute.LocalName == XmlTags.IdAttribute)
                    resource.Id = XmlConvert.ToInt64(attribute.Value);
                else if (attribute.LocalName == "ArchiveElementPath")
                    resource.ArchiveElementPath = attribute.Value;
                else if (attribute.LocalName == "Name")
                    resource.Name = attribute.Value;
                else if (attribute.LocalName == "UpdateStyle")
                    resource.UpdateStyle = attribute.Value;
                else if (attribute.LocalName == "LinkRef")
                {
                    resource.LinkRef = XmlConvert.ToInt64(attribute.Value);
                    resource.LinkRefSpecified = true;
                }
            }
            return resource;
        }
    }
}
