/*
 * Holds the immutable set of table and relation schemas of a data source, built from values or
 * from a serialized DataSchema element. The XML path reads every table first and registers it in a
 * shared context, then reads the relations, which look up their tables and columns in that
 * context. AsMutable follows the same order, converting tables before relations so each relation
 * can be rebound to the new mutable tables by name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// Represents the structure of a data source in DataRead mode.
	/// </summary>
	[DataAccessApi]
	[ImmutableObject(true)]
	public sealed class DataSchema : IXmlSerializableObject
	{
		internal const string XmlLocalName = "DataSchema";

		private readonly DataRelationSchemaCollection relations;
		private readonly DataTableSchemaCollection tables;

		internal DataSchema(XmlElement element)
		{
			var context = new DataSchemaDeserializationContext();

			var outputTables = new List<DataTableSchema>();
			foreach (XmlElement tableElement in element.SelectElements("Tables/DataTableSchema"))
			{
				DataTableSchema table = new DataTableSchema(tableElement);
				outputTables.Add(table);
				// Tables are registered by Name, so two tables with the same Name make the context
				// throw; every table must be registered before any relation below is read.
				context.Add(table);
			}

			var outputRelations = new List<DataRelationSchema>();
			foreach (XmlElement relationElement in element.SelectElements("Relations/DataRelationSchema"))
			{
				outputRelations.Add(new DataRelationSchema(relationElement, context));
			}

			this.tables = new DataTableSchemaCollection(outputTables);
			this.relations = new DataRelationSchemaCollection(outputRelations);
		}

		internal DataSchema() : this(System.Array.Empty<DataTableSchema>(), System.Array.Empty<DataRelationSchema>())
		{
		}

		internal DataSchema(IEnumerable<DataTableSchema> tables, IEnumerable<DataRelationSchema> relations)
		{
			this.tables = new DataTableSchemaCollection(tables);
			this.relations = new DataRelationSchemaCollection(relations);
		}

		/// <summary>
		/// Gets all the data relation schemas in the data schema.
		/// </summary>
		public DataRelationSchemaCollection Relations
		{
			get
			{
				return this.relations;
			}
		}

		/// <summary>
		/// Gets all the data table schemas in the data schema.
		/// </summary>
		public DataTableSchemaCollection Tables
		{
			get
			{
				return this.tables;
			}
		}

		/// <inheritdoc />
		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(XmlLocalName);
			writer.WriteElement("Tables", this.tables);
			writer.WriteElement("Relations", this.relations);
			writer.WriteEndElement();
		}

		internal MutableDataSchema AsMutable()
		{
			MutableDataSchema mutable = new MutableDataSchema();
			var mutableTables = new Dictionary<string, MutableDataTableSchema>();
			foreach (DataTableSchema table in this.tables)
			{
				MutableDataTableSchema mutableTable = table.AsMutable();
				// Keyed by Name for the relation conversion below; a repeated table Name throws
				// ArgumentException from Dictionary.Add.
				mutableTables.Add(mutableTable.Name, mutableTable);
				mutable.Tables.Add(mutableTable);
			}

			foreach (DataRelationSchema relation in this.relations)
			{
				mutable.Relations.Add(relation.AsMutable(mutableTables));
			}

			return mutable;
		}
	}
}
