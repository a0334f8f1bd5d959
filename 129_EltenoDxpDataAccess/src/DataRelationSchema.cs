/*
 * Describes an immutable join between a left and a right table: a name, a join type, string
 * attributes and an ordered list of left/right column pairs. It is built from values, where at
 * least one column pair is required, or from an XML element whose table and column names are
 * resolved through a schema-wide context that must already hold both tables. WriteToXml writes the
 * names back in the same element shape, ToString renders the pairs for display, and AsMutable
 * rebinds everything to mutable tables and columns found by name.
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
	/// Represents a relation between two data tables.
	/// </summary>
	[DataAccessApi]
	public sealed class DataRelationSchema : IXmlSerializableObject, INamedObject
	{
		private readonly ReadOnlyAttributes attributes;
		/// <summary>
		/// Item1 belongs to the left table and Item2 to the right table, matching how the XML
		/// constructor resolves them and how WriteToXml and AsMutable read them back.
		/// </summary>
		private readonly IList<Tuple<DataColumnSchema, DataColumnSchema>> columnPairs;
		private readonly DataTableSchema leftTable;
		private readonly string name;
		private readonly DataTableSchema rightTable;
		private readonly DataRelationJoinType joinType;

		internal DataRelationSchema(XmlElement element, DataSchemaDeserializationContext context)
		{
			this.name = element.ReadAttribute("Name", null as string);

			string left = element.ReadAttribute("LeftTable", null as string);
			// An unknown table name aborts with the exception built by
			// ExceptionHelper.InvalidOperation; a missing attribute gives a null name, which the
			// context's Dictionary lookup rejects with an ArgumentNullException.
			if (!context.TryGetTable(left, out this.leftTable))
			{
				throw ExceptionHelper.InvalidOperation("Attempt to create relation with non existing table '{0}'.", left);
			}

			string right = element.ReadAttribute("RightTable", null as string);
			if (!context.TryGetTable(right, out this.rightTable))
			{
				throw ExceptionHelper.InvalidOperation("Attempt to create relation with non existing table '{0}'.", right);
			}

			// A missing JoinType attribute means LeftOuter, the same default WriteToXml uses when
			// deciding whether to write it.
			this.joinType = element.ReadAttribute("JoinType", DataRelationJoinType.LeftOuter);
			this.attributes = new ReadOnlyAttributes(element.ReadStringDictionary("Attributes/Attribute"));

			// Column pairs
			List<Tuple<DataColumnSchema, DataColumnSchema>> outputColumnPairs = new List<Tuple<DataColumnSchema, DataColumnSchema>>();
			foreach (XmlElement columnPair in element.SelectElements("ColumnPairs/ColumnPair"))
			{
				string leftColumn = columnPair.ReadAttribute("Left", null as string);
				string rightColumn = columnPair.ReadAttribute("Right", null as string);
				DataColumnSchema leftColumnSchema, rightColumnSchema;
				// Each column is looked up in its own side's table; a pair is kept only when both
				// names resolve, so unresolved pairs vanish and the list may end up shorter than
				// the XML, or empty.
				if (context.TryGetColumn(left, leftColumn, out leftColumnSchema) && context.TryGetColumn(right, rightColumn, out rightColumnSchema))
				{
					outputColumnPairs.Add(new Tuple<DataColumnSchema, DataColumnSchema>(leftColumnSchema, rightColumnSchema));
				}
			}
			this.columnPairs = outputColumnPairs.AsReadOnly();
		}

		internal DataRelationSchema(string name, DataTableSchema leftTable, DataTableSchema rightTable, IDictionary<string, string> attributes, IEnumerable<Tuple<DataColumnSchema, DataColumnSchema>> columnPairs, DataRelationJoinType joinType)
		{
			// Null arguments are rejected before anything is copied.
			Robustness.ValidateArgumentNotNull("name", name);
			Robustness.ValidateArgumentNotNull("leftTable", leftTable);
			Robustness.ValidateArgumentNotNull("rightTable", rightTable);
			Robustness.ValidateArgumentNotNull("attributes", attributes);
			Robustness.ValidateArgumentNotNull("columnPairs", columnPairs);

			this.name = name;
			this.leftTable = leftTable;
			this.rightTable = rightTable;
			this.attributes = new ReadOnlyAttributes(attributes);
			this.columnPairs = new List<Tuple<DataColumnSchema, DataColumnSchema>>(columnPairs).AsReadOnly();
			this.joinType = joinType;

			// The check runs on the copied list, so the caller's sequence is enumerated once; for
			// example, an empty pairs sequence for relation 'R' throws with a message naming 'R'
			// and both tables' display names.
			if (this.columnPairs.Count == 0)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to create relation '{0}' ('{1}' <- '{2}') without column pairs.", name, leftTable.DisplayName, rightTable.DisplayName);
			}
		}

		/// <summary>
		/// Gets a dictionary with all the attributes of the relation.
		/// </summary>
		public IDictionary<string, string> Attributes
		{
			get
			{
				return this.attributes;
			}
		}

		/// <summary>
		/// Gets the join type of this relation.
		/// </summary>
		public DataRelationJoinType JoinType
		{
			get
			{
				return this.joinType;
			}
		}

		/// <summary>
		/// Gets the column pairs that specify how this relation maps between the left and the right table.
		/// </summary>
		public IList<Tuple<DataColumnSchema, DataColumnSchema>> ColumnPairs
		{
			get
			{
				return this.columnPairs;
			}
		}

		/// <summary>
		/// Gets the left table in the relationship.
		/// </summary>
		public DataTableSchema LeftTable
		{
			get
			{
				return this.leftTable;
			}
		}

		/// <summary>
		/// Gets the name of the relation.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
		}

		/// <summary>
		/// Gets the right table in the relation.
		/// </summary>
		public DataTableSchema RightTable
		{
			get
			{
				return this.rightTable;
			}
		}

		/// <inheritdoc />
		public void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("DataRelationSchema");
			writer.WriteAttributeIfNotNullOrEmpty("Name", this.name);
			// Tables are written by Name, not display name, because the XML constructor resolves
			// them by Name through the context.
			writer.WriteAttributeIfNotNullOrEmpty("LeftTable", leftTable.Name);
			writer.WriteAttributeIfNotNullOrEmpty("RightTable", rightTable.Name);
			writer.WriteAttributeIfNotDefault("JoinType", joinType, DataRelationJoinType.LeftOuter);

			// Attributes
			writer.WriteStringDictionary("Attributes", "Attribute", this.attributes);

			// Column pairs
			writer.WriteStartElement("ColumnPairs");
			foreach (Tuple<DataColumnSchema, DataColumnSchema> columnPair in this.columnPairs)
			{
				writer.WriteStartElement("ColumnPair");
				writer.WriteAttributeIfNotNullOrEmpty("Left", columnPair.Item1.Name);
				writer.WriteAttributeIfNotNullOrEmpty("Right", columnPair.Item2.Name);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		/// <summary>
		/// Gets the string representation of this instance.
		/// </summary>
		/// <returns>A string representation of this instance.</returns>
		public override string ToString()
		{
			// Outputs in the form of Table(columns) <- Table(columns)
			return Localization.FormatInvariant("{0}({1}) <- {2}({3})", LeftTable.DisplayName, string.Join(", ", ColumnPairs.Select(c => c.Item1.Name)), RightTable.DisplayName, string.Join(", ", ColumnPairs.Select(c => c.Item2.Name)));
		}

		internal MutableDataRelationSchema AsMutable(IDictionary<string, MutableDataTableSchema> mutableDataTables)
		{
			// Both tables must already be in the dictionary under their Name; the indexer throws
			// KeyNotFoundException otherwise.
			MutableDataTableSchema mutableLeft = mutableDataTables[leftTable.Name];
			MutableDataTableSchema mutableRight = mutableDataTables[rightTable.Name];

			MutableDataRelationSchema relation = new MutableDataRelationSchema(name, mutableLeft, mutableRight, joinType);

			foreach (Tuple<DataColumnSchema, DataColumnSchema> columnPair in columnPairs)
			{
				// Single requires exactly one column with that name on each side and throws when a
				// name is missing or appears twice.
				relation.ColumnPairs.Add(new Tuple<MutableDataColumnSchema, MutableDataColumnSchema>(mutableLeft.Columns.Single(c => c.Name == columnPair.Item1.Name), mutableRight.Columns.Single(c => c.Name == columnPair.Item2.Name)));
			}

			foreach (var attribute in this.attributes)
			{
				relation.Attributes.Add(attribute.Key, attribute.Value);
			}

			return relation;
		}
	}
}
