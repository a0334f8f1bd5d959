/*
 * Holds an immutable description of a table hierarchy: its names, type, partial flag, ordered
 * columns and string attributes. It is built either directly from values or from an XML element
 * whose column names are resolved against the owning table's columns through a deserialization
 * context. WriteToXml emits the same element shape the XML constructor reads. AsMutable builds a
 * mutable hierarchy from the names, type, columns and attributes, bound to the columns of a given
 * mutable table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// Represents a hierarchy in a data table.
	/// </summary>
	[DataAccessApi]
	public sealed class DataHierarchySchema : IXmlSerializableObject, INamedObject
	{
		private readonly ReadOnlyAttributes attributes;
		private readonly IList<DataColumnSchema> columns;
		private readonly string name;
		private readonly DataHierarchyType type;
		private readonly string uniqueDisplayName;
		private readonly string displayName;
		private readonly bool isPartial;

		/// <summary>
		/// Takes a copy of the column sequence and wraps it read-only, so later changes to the
		/// caller's collection do not reach this schema.
		/// </summary>
		internal DataHierarchySchema(string name, string uniqueDisplayName, string displayName, IDictionary<string, string> attributes, IEnumerable<DataColumnSchema> columns, DataHierarchyType type, bool isPartial)
		{
			this.name = name;
			this.uniqueDisplayName = uniqueDisplayName;
			this.displayName = displayName;
			this.attributes = new ReadOnlyAttributes(attributes);
			this.columns = new List<DataColumnSchema>(columns).AsReadOnly();
			this.type = type;
			this.isPartial = isPartial;
		}

		internal DataHierarchySchema(XmlElement element, DataTableSchemaDeserializationContext context)
		{
			name = element.ReadAttribute("Name", null as string);
			uniqueDisplayName = element.ReadAttribute("UniqueDisplayName", null as string);
			displayName = element.ReadAttribute("DisplayName", null as string);
			// Missing Type or IsPartial attributes fall back to Balanced and false, the same
			// defaults WriteToXml passes when deciding whether to write them.
			type = element.ReadAttribute("Type", DataHierarchyType.Balanced);
			isPartial = element.ReadAttribute("IsPartial", false);

			List<DataColumnSchema> outputColumns = new List<DataColumnSchema>();
			foreach (XmlElement columnElement in element.SelectElements("Columns/Column"))
			{
				string columnName = columnElement.ReadAttribute("Name", null as string);
				DataColumnSchema columnSchema;
				// Column entries with no name, or whose name the table context cannot resolve, are
				// dropped, so Columns may be shorter than the XML list; the resolved ones keep
				// their order.
				if (!string.IsNullOrEmpty(columnName) && context.TryGetColumn(columnName, out columnSchema))
				{
					outputColumns.Add(columnSchema);
				}
			}
			columns = outputColumns.AsReadOnly();
			attributes = new ReadOnlyAttributes(element.ReadStringDictionary("Attributes/Attribute"));
		}

		/// <summary>
		/// Gets a dictionary with all the attributes of the column hierarchy.
		/// </summary>
		public IDictionary<string, string> Attributes
		{
			get
			{
				return this.attributes;
			}
		}

		/// <summary>
		/// Gets all the columns presented in the hierarchy.
		/// </summary>
		public IList<DataColumnSchema> Columns
		{
			get
			{
				return this.columns;
			}
		}

		/// <summary>
		/// Gets the hierarchy type.
		/// </summary>
		public DataHierarchyType HierarchyType
		{
			get { return this.type; }
		}

		/// <summary>
		/// Gets the name of the column hierarchy.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
		}

		/// <summary>
		/// Gets the user friendly display name in the hierarchy.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return this.displayName;
			}
		}

		/// <summary>
		/// Gets the unique user friendly display name in the hierarchy.
		/// </summary>
		public string UniqueDisplayName
		{
			get
			{
				return this.uniqueDisplayName;
			}
		}

		internal bool IsPartial
		{
			get { return this.isPartial; }
		}

		/// <inheritdoc />
		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("DataHierarchySchema");
			writer.WriteAttributeIfNotNullOrEmpty("Name", this.name);
			writer.WriteAttributeIfNotNullOrEmpty("UniqueDisplayName", this.uniqueDisplayName);
			writer.WriteAttributeIfNotNullOrEmpty("DisplayName", this.displayName);
			writer.WriteAttributeIfNotDefault("Type", this.type, DataHierarchyType.Balanced);
			writer.WriteAttributeIfNotDefault("IsPartial", this.isPartial, false);

			// Columns
			writer.WriteStartElement("Columns");
			// Only column names are written, so reading them back needs a context that knows
			// columns with the same names.
			foreach (DataColumnSchema c in this.columns)
			{
				writer.WriteStartElement("Column");
				writer.WriteAttributeIfNotNullOrEmpty("Name", c.Name);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			// Attributes
			writer.WriteStringDictionary("Attributes", "Attribute", this.attributes);

			writer.WriteEndElement();
		}

		internal MutableDataHierarchySchema AsMutable(MutableDataTableSchema mutableTable)
		{
			MutableDataHierarchySchema hierarchy = new MutableDataHierarchySchema(this.name, type);

			hierarchy.UniqueDisplayName = UniqueDisplayName;
			hierarchy.DisplayName = DisplayName;

			foreach (DataColumnSchema column in this.columns)
			{
				// Each column is looked up by name in the mutable table, so the new hierarchy
				// points at that table's column objects rather than at these immutable ones.
				MutableDataColumnSchema mutableColumn = mutableTable.Columns[column.Name];
				hierarchy.Columns.Add(mutableColumn);
			}

			foreach (var attribute in this.attributes)
			{
				hierarchy.Attributes.Add(attribute.Key, attribute.Value);
			}

			return hierarchy;
		}

		internal string GetDisplayName()
		{
			// Falls back to Name only when DisplayName is null; an empty display name is returned
			// as is.
			return DisplayName ?? Name;
		}

		internal bool ContainsColumn(string externalName)
		{
			// Matches by exact, case-sensitive string equality on the column Name; a hierarchy
			// with no columns yields false.
			return columns.Any(c => c.Name == externalName);
		}
	}
}
