using System;
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.TeradataAster
{
	/// <summary>
	/// Keeps, for each table of the schema, the database schema and table name behind its unique
	/// name, so the query formatter can write the real names; saved and loaded with the document.
	/// </summary>
	internal sealed class TeradataAsterAdapterSchemaInfo : AdapterSchemaInfo
	{
		/// <summary>Creates the schema info over a mapping from unique table name to (schema, table).</summary>
		public TeradataAsterAdapterSchemaInfo(Dictionary<string, Tuple<string, string>> tableMapping)
		{
			TableMapping = tableMapping;
		}

		/// <summary>Reads the layout that <see cref="WriteToXmlCore"/> writes.</summary>
		public TeradataAsterAdapterSchemaInfo(XmlElement element)
		{
			TableMapping = new Dictionary<string, Tuple<string, string>>();
			foreach (var tableElement in element.SelectElements("Tables/Table"))
			{
				TableMapping[tableElement.GetAttribute("UniqueName")] = Tuple.Create(tableElement.GetAttribute("Schema"), tableElement.GetAttribute("Name"));
			}
		}

		/// <summary>Gets the mapping from unique table name to (schema, table).</summary>
		public Dictionary<string, Tuple<string, string>> TableMapping { get; }

		/// <summary>Writes Tables, then a Table with UniqueName, Schema and Name for each mapped table.</summary>
		public override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("Tables");
			foreach (var table in TableMapping)
			{
				writer.WriteStartElement("Table");
				writer.WriteAttributeString("UniqueName", table.Key);
				writer.WriteAttributeString("Schema", table.Value.Item1);
				writer.WriteAttributeString("Name", table.Value.Item2);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}
