using System;
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Xml;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.DB2
{
    // This class represents additional schema information, specific for this data adapter.
    internal class DB2AdapterSchemaInfo : AdapterSchemaInfo
    {
        /// <summary>
        /// Key is the mangled InvariantUniqueName; Item1 is the schema name and Item2 is the table
        /// name.
        /// </summary>
        readonly Dictionary<string, Tuple<string, string>> tableMapping;

        #region AdapterSchemaInfo interface
        // Implements the constructor
        // tableMapping: A map between the mangled InvariantUniqueName and the original schema and table names.
        public DB2AdapterSchemaInfo(Dictionary<string, Tuple<string, string>> tableMapping)
        {
            // The dictionary is stored by reference, so later changes by the caller show up in
            // TableMapping and in the written XML.
            this.tableMapping = tableMapping;
        }
        
        // Implements the constructor
        // element: The xml element that contains the schema information.
        public DB2AdapterSchemaInfo(XmlElement element)
        {
            tableMapping = new Dictionary<string, Tuple<string, string>>();

            // Expects the layout written by WriteToXmlCore: Mapping/Entry elements with
            // InvariantUniqueName, SchemaName and TableName attributes.
            foreach (XmlElement entryElement in element.SelectElements("Mapping/Entry"))
            {
                // GetAttribute returns an empty string for a missing attribute, so an entry
                // without a name is stored under the empty key.
                var invariantUniqueName = entryElement.GetAttribute("InvariantUniqueName");
                var schemaName = entryElement.GetAttribute("SchemaName");
                var tableName = entryElement.GetAttribute("TableName");
                // Add throws ArgumentException when two entries share the same
                // InvariantUniqueName.
                tableMapping.Add(invariantUniqueName, new Tuple<string, string>(schemaName, tableName));
            }
        }
        
        // The map between the mangled InvariantUniqueName and the original schema and table names.
        public Dictionary<string, Tuple<string, string>> TableMapping { get { return tableMapping; } }

        // Implements the method that is called when writing an xml representation of the information.
        // writer: The xml writer.
        public override void WriteToXmlCore(XmlWriter writer)
        {
            // This must stay in step with the XML constructor: the element and attribute names
            // here are exactly the ones it reads back.
            writer.WriteStartElement("Mapping");
            foreach (var mapping in tableMapping)
            {
                writer.WriteStartElement("Entry");
                writer.WriteAttributeString("InvariantUniqueName", mapping.Key);
                writer.WriteAttributeString("SchemaName", mapping.Value.Item1);
                writer.WriteAttributeString("TableName", mapping.Value.Item2);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion   
    }
}
