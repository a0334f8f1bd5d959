using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.OData
{
    /// <summary>
    /// Persisted schema of an OData service: table names with their types, and link titles with
    /// their href values.
    /// </summary>
    internal class ODataAdapterSchemaInfo : AdapterSchemaInfo
    {
        /// <summary>
        /// Key stor the table name, value stores the table type.
        /// </summary>
        private readonly Dictionary<string, string> tableMapping;

        /// <summary>
        /// Key stores the title of href element, value stores the href attribute value.
        /// </summary>
        private readonly Dictionary<string, string> hrefMapping;

        /// <summary>
        /// Initializes a new instance of the <see cref="ODataAdapterSchemaInfo"/> class.
        /// </summary>
        /// <param name="tableMapping">The table mapping.</param>
        /// <param name="hrefMapping">The href mapping.</param>
        public ODataAdapterSchemaInfo(Dictionary<string, string> tableMapping, Dictionary<string, string> hrefMapping)
        {
            this.tableMapping = tableMapping;
            this.hrefMapping = hrefMapping;
        }

        /// <summary>
        /// Restores state written by WriteToXmlCore. A repeated TableName or Title makes
        /// Dictionary.Add throw, so duplicate entries in saved XML fail the load.
        /// </summary>
        public ODataAdapterSchemaInfo(XmlElement element)
        {
            tableMapping = new Dictionary<string, string>();
            foreach (XmlElement tableElement in element.SelectElements("Mapping/Entry"))
            {
                string tableName = tableElement.GetAttribute("TableName");
                string tablecType = tableElement.GetAttribute("TableType");
                // A missing attribute reads as an empty string, so such entries are stored under
                // an empty key.
                tableMapping.Add(tableName, tablecType);
            }

            hrefMapping = new Dictionary<string, string>();
            foreach (XmlElement hrefElement in element.SelectElements("HrefMapping/Entry"))
            {
                string title = hrefElement.GetAttribute("Title");
                string href = hrefElement.GetAttribute("Href");
                hrefMapping.Add(title, href);
            }
        }

        /// <summary>
        /// Gets Table Mapping. Key stor the table name, value stores the table type.
        /// </summary>
        public Dictionary<string, string> TableMapping
        {
            get { return tableMapping; }
        }

        /// <summary>
        /// Gets Href Mapping. Key stores the title of href element , value stores the href attribute value.
        /// </summary>
        public Dictionary<string, string> HrefMapping
        {
            get { return hrefMapping; }
        }

        /// <summary>
        /// Mapping is always written, so tableMapping must not be null here; HrefMapping is written
        /// only when hrefMapping is set.
        /// </summary>
        public override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement("Mapping");
            foreach (string tableName in tableMapping.Keys)
            {
                writer.WriteStartElement("Entry");
                writer.WriteAttributeString("TableName", tableName);
                writer.WriteAttributeString("TableType", tableMapping[tableName]);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            // The first constructor can receive a null hrefMapping; the XML constructor always
            // creates one, empty if no entries are present.
            if (hrefMapping != null)
            {
                writer.WriteStartElement("HrefMapping");
                foreach (string title in hrefMapping.Keys)
                {
                    writer.WriteStartElement("Entry");
                    writer.WriteAttributeString("Title", title);
                    writer.WriteAttributeString("Href", hrefMapping[title]);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }
    }
}
