using System;
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Netezza
{
	/// <summary>
	/// Implements AdapterSchemaInfo for NetezzaAdapter.
	/// </summary>
	internal class NetezzaAdapterSchemaInfo : AdapterSchemaInfo
	{
		/// <summary>
		/// The key is the table's invariant unique name. The value holds the schema name first and
		/// then the table name.
		/// </summary>
		private readonly Dictionary<string, Tuple<string, string>> tableMapping;

		/// <summary>
		/// Initializes a new instance of the <see cref="NetezzaAdapterSchemaInfo"/> class.
		/// </summary>
		/// <param name="tableMapping">A mapping to use for constructing a new NetezzaAdapterSchemaInfo.</param>
		public NetezzaAdapterSchemaInfo(Dictionary<string, Tuple<string, string>> tableMapping)
		{
			// The dictionary is stored as given, not copied, so later changes by the caller also
			// change what gets serialized.
			this.tableMapping = tableMapping;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NetezzaAdapterSchemaInfo"/> class.
		/// </summary>
		/// <param name="element">An XML element to use for constructing a new NetezzaAdapterSchemaInfo.</param>
		public NetezzaAdapterSchemaInfo(XmlElement element)
		{
			tableMapping = new Dictionary<string, Tuple<string, string>>();
			foreach (XmlElement entry in element.SelectElements("Mapping/Entry"))
			{
				var invariantUniqueName = entry.GetAttribute("InvariantUniqueName");
				var schemaName = entry.GetAttribute("SchemaName");
				var tableName = entry.GetAttribute("TableName");
				// Add throws ArgumentException if two entries share an InvariantUniqueName. A
				// missing attribute reads as an empty string rather than null.
				tableMapping.Add(invariantUniqueName, new Tuple<string, string>(schemaName, tableName));
			}
		}

		/// <summary>
		/// Gets the table mapping.
		/// </summary>
		public Dictionary<string, Tuple<string, string>> TableMapping
		{
			get
			{
				return tableMapping;
			}
		}

		/// <summary>
		/// Called to write custom XML into existing or new XML element or document.
		/// </summary>
		public override void WriteToXmlCore(XmlWriter writer)
		{
			// The element and attribute names here must match the ones read by the XML
			// constructor, or saved mappings will not load back.
			writer.WriteStartElement("Mapping");
			foreach (var element in tableMapping)
			{
				writer.WriteStartElement("Entry");
				writer.WriteAttributeString("InvariantUniqueName", element.Key);
				writer.WriteAttributeString("SchemaName", element.Value.Item1);
				writer.WriteAttributeString("TableName", element.Value.Item2);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}
