using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Composite
{
    /// <summary>
    /// Remembers, for each table of a data source, the catalog, schema and table name that the
    /// server knows it by, so that queries can name it in full.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class CompositeAdapterSchemaInfo : AdapterSchemaInfo
    {
        private const string TableXmlLocalName = "Table";

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeAdapterSchemaInfo"/> class.
        /// </summary>
        /// <param name="tableMapping">The qualified name of each table, by table name.</param>
        public CompositeAdapterSchemaInfo(IReadOnlyDictionary<string, CompositeQualifiedTableName> tableMapping)
        {
            this.TableMapping = tableMapping;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeAdapterSchemaInfo"/> class from
        /// the XML that <see cref="WriteToXmlCore"/> writes.
        /// </summary>
        /// <param name="element">The saved schema information.</param>
        public CompositeAdapterSchemaInfo(XmlElement element)
        {
            var mapping = new Dictionary<string, CompositeQualifiedTableName>();
            foreach (XmlElement table in element.GetElementsByTagName(TableXmlLocalName))
            {
                mapping[table.GetAttribute("Name")] = new CompositeQualifiedTableName(
                    NullIfEmpty(table.GetAttribute("Catalog")),
                    NullIfEmpty(table.GetAttribute("Schema")),
                    table.GetAttribute("TableName"));
            }

            this.TableMapping = mapping;
        }

        /// <summary>
        /// Gets the qualified name of each table, by table name.
        /// </summary>
        public IReadOnlyDictionary<string, CompositeQualifiedTableName> TableMapping { get; }

        /// <inheritdoc />
        public override void WriteToXmlCore(XmlWriter writer)
        {
            foreach (KeyValuePair<string, CompositeQualifiedTableName> entry in this.TableMapping)
            {
                writer.WriteStartElement(TableXmlLocalName);
                writer.WriteAttributeString("Name", entry.Key);
                writer.WriteAttributeString("Catalog", entry.Value.CatalogName ?? string.Empty);
                writer.WriteAttributeString("Schema", entry.Value.SchemaName ?? string.Empty);
                writer.WriteAttributeString("TableName", entry.Value.TableName);
                writer.WriteEndElement();
            }
        }

        private static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;
    }
}
