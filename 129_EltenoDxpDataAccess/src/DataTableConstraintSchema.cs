/*
 * Describes an immutable table constraint: a name, a type and the ordered columns it covers.
 * Instances come from values or from an XML element whose column names are resolved against the
 * table's columns. WriteToXml writes back only the column names, and AsMutable rebinds the columns
 * to matching mutable ones by name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// Represents a constraint in a table.
	/// </summary>
	[DataAccessApi]
	public sealed class DataTableConstraintSchema : IXmlSerializableObject
	{
		private readonly ReadOnlyCollection<DataColumnSchema> columns;
		private readonly string name;
		private readonly DataTableConstraintType type;

		internal DataTableConstraintSchema(XmlElement element, DataTableSchemaDeserializationContext context)
		{
			this.name = element.ReadAttribute("Name", null as string);
			// A missing Type attribute means PrimaryKey, the same default WriteToXml uses when
			// deciding whether to write it.
			this.type = element.ReadAttribute("Type", DataTableConstraintType.PrimaryKey);

			List<DataColumnSchema> outputColumns = new List<DataColumnSchema>();
			foreach (XmlElement columnElement in element.SelectElements("Columns/Column"))
			{
				string columnName = columnElement.ReadAttribute("Name", null as string);
				DataColumnSchema columnSchema;
				// Empty or unresolvable column names are skipped, so the constraint may cover
				// fewer columns than listed, or none.
				if (!string.IsNullOrEmpty(columnName) && context.TryGetColumn(columnName, out columnSchema))
				{
					outputColumns.Add(columnSchema);
				}
			}
			this.columns = outputColumns.AsReadOnly();
		}

		internal DataTableConstraintSchema(string name, IEnumerable<DataColumnSchema> columns, DataTableConstraintType type)
		{
			this.name = name;
			// Copies the sequence, so later changes by the caller are not seen.
			this.columns = new List<DataColumnSchema>(columns).AsReadOnly();
			this.type = type;
		}

		/// <summary>
		/// Gets a read only list of the columns that this constraint applies to.
		/// </summary>
		public ReadOnlyCollection<DataColumnSchema> Columns
		{
			get
			{
				return this.columns;
			}
		}

		/// <summary>
		/// Gets the type of constraint.
		/// </summary>
		public DataTableConstraintType ConstraintType
		{
			get { return this.type; }
		}

		/// <summary>
		/// Gets the name of the constraint.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
		}

		/// <inheritdoc />
		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("DataTableConstraintSchema");
			writer.WriteAttributeIfNotNullOrEmpty("Name", this.name);
			writer.WriteAttributeIfNotDefault("Type", this.type, DataTableConstraintType.PrimaryKey);

			// Columns
			writer.WriteStartElement("Columns");
			foreach (DataColumnSchema c in this.columns)
			{
				writer.WriteStartElement("Column");
				writer.WriteAttributeIfNotNullOrEmpty("Name", c.Name);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		internal MutableDataTableConstraintSchema AsMutable(IEnumerable<MutableDataColumnSchema> mutableColumns)
		{
			var tableConstraintSchema = new MutableDataTableConstraintSchema(name, type);

			foreach (var column in this.columns)
			{
				// Single throws if mutableColumns holds no column with this name or more than one;
				// the resulting order follows this constraint's columns.
				tableConstraintSchema.Columns.Add(mutableColumns.Single(c => c.Name == column.Name));
			}

			return tableConstraintSchema;
		}
	}
}
