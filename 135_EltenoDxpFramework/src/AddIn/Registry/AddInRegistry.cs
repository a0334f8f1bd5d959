using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.AddIn.Registry
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "http://www.elteno.com/schemas/AddInRegistry1.0.xsd", IsNullable = false)]
    [EltenoInternal]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class AddInRegistry
    {
        private AddIn[] addInField;

        private string schemaVersionField;

        /// <remarks/>
        [XmlElementAttribute("AddIn")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public AddIn[] AddIn
        {
            get
            {
                return this.addInField;
            }
            set
            {
                this.addInField = value;
            }
        }

        /// <remarks/>
        [XmlAttributeAttribute()]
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

        private static readonly string XmlSchemaAssemblyPath = typeof(AddInRegistry).FullName + ".xsd";

        /// <summary>
        /// Read an AddInConfiguration from a configuration file.
        /// </summary>
        /// <returns>The AddInConfiguration.</returns>
        internal static AddInRegistry Read(string configFilePath)
        {
            using (var fileStream = File.Open(configFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return Read(fileStream);
            }
        }

        /// <summary>
        /// Read an AddInConfiguration from a stream.
        /// </summary>
        /// <returns>The AddInConfiguration.</returns>
        [DoNotUseOutsideAssembly]
        internal static AddInRegistry Read(Stream configStream)
        {
            try
            {
                return XmlHelper.ValidateAndDeserialize<AddInRegistry>(configStream, XmlSchemaAssemblyPath);
            }
            catch (XmlSchemaException e)
            {
                throw new InvalidOperationException(Localization.Format("The AddIn configuration is not valid against the AddInRegistry Xml schema."), e);
            }
        }

        internal static XmlSchema GetXmlSchema()
        {
            return XmlHelper.ReadXmlSchemaFromManifestResource(XmlSchemaAssemblyPath);
        }

        /// <summary>
        /// Writes Add-In configuration file.
        /// </summary>
        /// <param name="fileName">Path of configuration file to write.</param>
        internal void Write(string fileName)
        {
            EnsureSchemaVersionSet();
            XmlHelper.Serialize(fileName, this);
        }

        /// <summary>
        /// Writes Add-In configuration file to provided stream.
        /// </summary>
        /// <param name="fileStream">Stream to write to.</param>
        internal void Write(Stream fileStream)
        {
            EnsureSchemaVersionSet();
            XmlHelper.Serialize(fileStream, this);
        }

        /// <summary>
        /// Writes Add-In configuration as XML to provided XML document.
        /// </summary>
        /// <param name="document">Xml document to write to.</param>
        internal void Write(XmlDocument document)
        {
            Robustness.ValidateArgumentNotNull("document", document);

            EnsureSchemaVersionSet();
            var sb = new StringBuilder();
            using (TextWriter tw = new StringWriter(sb))
            {
                XmlHelper.Serialize(tw, this);
                SafeXmlHelper.LoadXmlDocumentFromExplicitXml(document, sb.ToString());
            }
        }

        private void EnsureSchemaVersionSet()
        {
            if (string.IsNullOrEmpty(SchemaVersion))
            {
                SchemaVersion = "1.0";
            }
        }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(Namespace = "http://www.elteno.com/schemas/AddInRegistry1.0.xsd")]
    [EltenoInternal]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class AddIn
    {
        private string fullTypeNameField;

        [XmlAttributeAttribute()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string FullTypeName
        {
            get
            {
                return this.fullTypeNameField;
            }
            set
            {
                this.fullTypeNameField = value;
            }
        }

        public override string ToString()
        {
            return Localization.FormatInvariant("AddIn({0})", fullTypeNameField);
        }

        [DoNotUseOutsideAssembly]
        internal AddIn()
        {
        }

        [DoNotUseOutsideAssembly]
        internal AddIn(string fullTypeName)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("fullTypeName", fullTypeName);
            FullTypeName = fullTypeName;
        }
    }
}
