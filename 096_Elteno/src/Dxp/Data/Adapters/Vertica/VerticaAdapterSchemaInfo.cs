/*
 * Holds a mapping from invariant unique names to Vertica schema-and-table pairs, and reads and
 * writes it as XML: a Mapping element with one Entry per pair, each carrying InvariantUniqueName,
 * SchemaName and TableName attributes. The XML constructor and WriteToXmlCore use the same names,
 * so their output round-trips.
 */
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Vertica
{
    /// <summary>
    /// Provides schema information for the <see cref="VerticaAdapter"/>.
    /// </summary>
    internal class VerticaAdapterSchemaInfo : AdapterSchemaInfo
    {
        private readonly Dictionary<string, VerticaQualifiedTableName> tableMapping;

        public VerticaAdapterSchemaInfo(Dictionary<string, VerticaQualifiedTableName> tableMapping)
        {
            // The dictionary is stored as given, and TableMapping exposes that same instance, so
            // later changes made by the caller show up here.
            this.tableMapping = tableMapping;
        }

        public VerticaAdapterSchemaInfo(XmlElement element)
        {
            this.tableMapping = new Dictionary<string, VerticaQualifiedTableName>();
            foreach (var element2 in element.SelectElements("Mapping/Entry"))
            {
                string invariantName = element2.GetAttribute("InvariantUniqueName");
                string schemaName = element2.GetAttribute("SchemaName");
                string tableName = element2.GetAttribute("TableName");
                // Add throws on a repeated InvariantUniqueName, and a missing attribute reads as
                // an empty string.
                tableMapping.Add(invariantName, new VerticaQualifiedTableName(schemaName, tableName));
            }
        }


        public Dictionary<string, VerticaQualifiedTableName> TableMapping => tableMapping;

        public override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement("Mapping");
            foreach (var x in tableMapping)
            {
                writer.WriteStartElement("Entry");
                writer.WriteAttributeString("InvariantUniqueName", x.Key);
                writer.WriteAttributeString("SchemaName", x.Value.SchemaName);
                writer.WriteAttributeString("TableName", x.Value.TableName);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }
}
