/*
 * Immutable list of table identities plus the identifier of the data adapter type they belong to.
 * It writes itself as a TableSelection element holding each table's own XML. For binary
 * serialization it stores the adapter type id and that XML text, and on deserialization it looks
 * up the adapter factory from the registry for the streaming context. With a factory, each Table
 * element is parsed by it; without one, each is kept as a StandInTableIdentity holding its raw
 * XML.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
	[Serializable]
	[ImmutableObject(true)]
	internal sealed class TableIdentityCollection : IXmlSerializableObject, ISerializable
	{
		internal const string XmlLocalName = "TableSelection";
		
		private readonly ReadOnlyCollection<TableIdentity> tables;
		private readonly DataAdapterTypeIdentifier dataAdapterTypeIdentifier;

		public TableIdentityCollection(ReadOnlyCollection<TableIdentity> tables, DataAdapterTypeIdentifier dataAdapterTypeIdentifier)
		{
			// A null list becomes an empty one, so Tables is never null and WriteToXml then writes
			// an empty element.
			this.tables = tables ?? new ReadOnlyCollection<TableIdentity>(Array.Empty<TableIdentity>());
			this.dataAdapterTypeIdentifier = dataAdapterTypeIdentifier;
		}

		internal TableIdentityCollection(XmlNode element, DataAdapterFactory factory, DataAdapterTypeIdentifier typeIdentifier)
		{
			this.tables = DeserializeTables(element, factory);
			this.dataAdapterTypeIdentifier = typeIdentifier;
		}

		private TableIdentityCollection(SerializationInfo info, StreamingContext context)
		{
			// Read first because the type id selects the factory used to parse the tables.
			this.dataAdapterTypeIdentifier = new DataAdapterTypeIdentifier(info.GetString("TypeId"));
			DataAdapterFactory factory = GlobalDataAdapterRegistry.GetRegistry(context).GetDataAdapterFactory(this.dataAdapterTypeIdentifier);
			var element = XmlSerializableObject.ReadXmlFromString(info.GetString("Xml")).SelectRequiredElement(XmlLocalName);
			this.tables = DeserializeTables(element, factory);
		}

		public ReadOnlyCollection<TableIdentity> Tables
		{
			get { return this.tables; }
		}

		public DataAdapterTypeIdentifier DataAdapterTypeIdentifier
		{
			get { return this.dataAdapterTypeIdentifier; }
		}

		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(XmlLocalName);
			foreach(TableIdentity table in this.tables)
			{
				table.WriteToXml(writer);
			}

			writer.WriteEndElement();
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The type id is stored apart from the XML because WriteToXml writes only the tables.
			info.AddValue("TypeId", this.dataAdapterTypeIdentifier.Name);
			info.AddValue("Xml", XmlSerializableObject.WriteToXmlString(this));
		}

		/// <summary>
		/// Example: an element with two Table children and a null factory gives two
		/// StandInTableIdentity items that keep their raw XML.
		/// </summary>
		private static ReadOnlyCollection<TableIdentity> DeserializeTables(XmlNode element, DataAdapterFactory? factory)
		{
			if(factory is not null)
			{
				return element.SelectElements("Table").Select(factory.DeserializeCustomTableIdentity).ToList().AsReadOnly();
			}

			// ToList<TableIdentity> types the list as the base class so it matches the return
			// type.
			return element.SelectElements("Table").Select(tableElement => new StandInTableIdentity(tableElement)).ToList<TableIdentity>().AsReadOnly();
		}
	}
}
