using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
	/// <summary>
	/// Represents a relation path in the data relation tree presented by a Virtual Join View
	/// </summary>
	[Immutable]
	internal sealed class VirtualJoinViewRelationPath : XmlSerializableObject
	{
        internal const string RelationPathXmlName = "RelationPath";
        private const string HiddenHierarchiesXmlName = "HiddenHierarchies";
        private const string HiddenHierarchyXmlName = "HiddenHierarchy";
        private const string PromptDefinitionsXmlName = "PromptDefinitions";

		private readonly ImmutableList<DataAccessRelationContextItem> relations;
		private readonly ImmutableList<ColumnRename> columnRenames;
		private readonly ImmutableList<ColumnHide> columnsHidden;
        private readonly ImmutableList<ColumnDataTypeChange> columnDataTypeChanges;
        private readonly ImmutableList<ColumnRename> hierarchyRenames;
        private readonly ImmutableList<string> hiddenHierarchies;
        private readonly ImmutableList<PromptDefinition> promptDefinitions;
		/// <summary>
		/// Create a new VirtualJoinViewRelationPath based on a list of relation names, an indication of which columns
		/// to hide and rename, the data type changes, hierarchy renames, hidden hierarchies and prompt definitions.
		/// </summary>
		/// <param name="relationNames">The names of the relations, the relation names are relative to the parent relation.</param>
		/// <param name="columnRenames"></param>
		/// <param name="columnsHidden"></param>
        /// <param name="typeChanges"></param>
        /// <param name="hierarchyRenames">An optional enumeration of objects describing the column renames of a column having hierarchy sibling</param>
        /// <param name="hiddenHierarchies"></param>
        /// <param name="promptDefinitions"></param>
		public VirtualJoinViewRelationPath(IEnumerable<string> relationNames,
			IEnumerable<ColumnRename> columnRenames = null,
			IEnumerable<ColumnHide> columnsHidden = null, 
            IEnumerable<ColumnDataTypeChange> typeChanges = null,
            IEnumerable<ColumnRename> hierarchyRenames = null,
            IEnumerable<string> hiddenHierarchies = null,
            IEnumerable<PromptDefinition> promptDefinitions = null)
		{
            // Each name becomes a context item holding only the relation name; the order of the
            // names is kept, and it defines the path from the root outward.
            var rel = relationNames.Select(relationName => new DataAccessRelationContextItem(relationName)).ToList();

            relations = new ImmutableList<DataAccessRelationContextItem>(rel);
            // Every optional list falls back to an empty list, so the fields are never null and
            // callers can enumerate them without checks.
            this.columnsHidden = new ImmutableList<ColumnHide>(columnsHidden ?? new ColumnHide[0]);
            this.columnRenames = new ImmutableList<ColumnRename>(columnRenames ?? new ColumnRename[0]);
            columnDataTypeChanges = new ImmutableList<ColumnDataTypeChange>(typeChanges ?? new ColumnDataTypeChange[0]);
            this.hierarchyRenames = new ImmutableList<ColumnRename>(hierarchyRenames ?? new ColumnRename[0]);
            this.hiddenHierarchies = new ImmutableList<string>(hiddenHierarchies ?? new string[0]);
            this.promptDefinitions = new ImmutableList<PromptDefinition>(promptDefinitions ?? new PromptDefinition[0]);
		}

		/// <summary>
		/// Used in xml deserialization.
		/// </summary>
		/// <param name="element"></param>
		public VirtualJoinViewRelationPath(XmlElement element)
		{
            // Each section is read by element path, and a section absent from the XML gives an
            // empty list. This keeps older documents without, for example, ColumnDataTypeChanges
            // or HiddenHierarchies loadable.
            var rel = element.SelectElements("Relations/RelationContextInfo")
                             .Select(relationElement => new DataAccessRelationContextItem(relationElement)).ToList();
            relations = new ImmutableList<DataAccessRelationContextItem>(rel);

            var renameList = element.SelectElements("ColumnRenames/ColumnRename")
                             .Select(cr => new ColumnRename(cr)).ToList();
            columnRenames = new ImmutableList<ColumnRename>(renameList);

            var hideList = element.SelectElements("ColumnsHidden/ColumnHide")
                            .Select(ch => new ColumnHide(ch)).ToList();
            columnsHidden = new ImmutableList<ColumnHide>(hideList);

            var ctc = element.SelectElements("ColumnDataTypeChanges/ColumnDataTypeChange").Select(ch => new ColumnDataTypeChange(ch)).ToList();
            columnDataTypeChanges = new ImmutableList<ColumnDataTypeChange>(ctc);

            var hierarchyRenameList = element.SelectElements("HierarchyRenames/ColumnRename").Select(hr=> new ColumnRename(hr)).ToList();
            hierarchyRenames = new ImmutableList<ColumnRename>(hierarchyRenameList);

            // Hidden hierarchies are stored as plain element text, not as nested objects, matching
            // how they are written below.
            var hiddenHierarchyList = element.SelectElements("HiddenHierarchies/HiddenHierarchy").Select(hh => hh.InnerText).ToList();
            hiddenHierarchies = new ImmutableList<string>(hiddenHierarchyList);

            // This sequence is not materialized with ToList before being wrapped, unlike the other
            // sections.
            var pd = element.SelectElements("PromptDefinitions/PromptDefinition").Select(ch => new PromptDefinition(ch));
            promptDefinitions = new ImmutableList<PromptDefinition>(pd);
		}

		/// <summary>
		/// The names of the relations in this path, the relation names are relative to the parent relation.
		/// </summary>
		public IEnumerable<string> RelationNames
		{
            get
		{
                return relations.Select(r => r.RelationName);
            }
		}

		/// <summary>
		/// The names of the columns that are renamed in the last relation of this path
		/// </summary>
		public IEnumerable<ColumnRename> ColumnRenames { get { return this.columnRenames; } }

		/// <summary>
		/// The names of the columns that are hidden in the last relation of this path
		/// </summary>
		public IEnumerable<ColumnHide> ColumnsHidden { get { return this.columnsHidden; } }

		/// <summary>
		/// The data type changes of columns in the last relation of this path
		/// </summary>
        public IEnumerable<ColumnDataTypeChange> ColumnDataTypeChanges { get { return this.columnDataTypeChanges; } }

        /// <summary>
        /// The names of a column that has a hierarchy sibling
        /// </summary>
        public IEnumerable<ColumnRename> HierarchyRenames { get { return this.hierarchyRenames; } }

        /// <summary>
        /// The names of a column hierarchy that has been hidden.
        /// </summary>
        public IEnumerable<string> HiddenHierarchies { get { return this.hiddenHierarchies; } }

        /// <summary>
        /// Prompt Definitions.
        /// </summary>
        public ImmutableList<PromptDefinition> PromptDefinitions { get { return this.promptDefinitions; } }

		/// <summary>
		/// An empty relation path representing the root table in a relation tree.
		/// </summary>
        public static readonly VirtualJoinViewRelationPath Empty = new VirtualJoinViewRelationPath(new string[0]);

		/// <summary>
		/// Gets a string representation of this path.
		/// </summary>
		/// <returns>a string representation of this path</returns>
		public override string ToString()
		{
            // The path is shown as relation names joined by slashes, for example
            // "Orders/Customer"; the empty path gives an empty string.
            return string.Join("/", relations.Select(r => r.RelationName));
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">an object</param>
		/// <returns>true if the specified object is equal to the current object; otherwise false</returns>
		public override bool Equals(object obj)
		{
			// Equality compares only the relation names in order; renames, hidden columns, type
			// changes, hierarchy data and prompts are ignored, so two paths with different
			// settings are equal if they walk the same relations.
			var other = obj as VirtualJoinViewRelationPath;
			return other != null && this.RelationNames.Select(rel => rel).SequenceEqual(other.relations.Select(rel => rel.RelationName));
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>a 32-bit signed integer that is the hash code for this instance</returns>
		public override int GetHashCode()
		{
			// Must stay consistent with Equals: only relation names feed the hash. With no
			// relations the result is 13; with one relation named "a" it is 37 * 13 + hash("a").
			var hash = 13;

			foreach (var item in relations)
			{
				// Uses the ordinal string hash, so names differing only by case give different
				// hashes, matching the ordinal comparison SequenceEqual uses on strings.
				hash = 37 * hash + item.RelationName.GetHashCodeOrdinal();
			}

			return hash;
		}

		/// <summary>
		/// Gets a value indicating whether this path is equal to the supplied path, or the path is a descendant
		/// of the supplied path.
		/// </summary>
		/// <param name="other">the supplied path</param>
		/// <returns>true if this path is equal to the supplied path, or the path is a descendant of the supplied path; otherwise false</returns>
        public bool IsEqualToOrDescendantFrom(VirtualJoinViewRelationPath other)
		{
			var otherLength = other.relations.Count;
			// A path counts as its own descendant. Every path descends from the empty path, since
			// Take(0) compares two empty sequences.
			return this.relations.Count >= otherLength && this.RelationNames.Take(otherLength).SequenceEqual(other.RelationNames);
		}

		/// <summary>
		/// Gets a value indicating whether this path is a child of the supplied path.
		/// </summary>
		/// <param name="other">the supplied path</param>
		/// <returns>true if this path is a child of the supplied path; otherwise false</returns>
		public bool IsChildOf(VirtualJoinViewRelationPath other)
		{
			var otherLength = other.relations.Count;
            // A child is exactly one relation longer and shares all of the other path's relation
            // names as its prefix; equal paths and deeper descendants return false.
            return this.relations.Count == otherLength + 1 && this.RelationNames.Take(otherLength).SequenceEqual(other.RelationNames);
		}

		/// <summary>
		/// Convert this path to a mutable version.
		/// </summary>
		/// <returns>a mutable version of this path</returns>
		public MutableVirtualJoinViewRelationPath AsMutable()
		{
            // The editable copy receives the same relation names and all the stored change lists;
            // the immutable lists are passed to it as they stand.
            return new MutableVirtualJoinViewRelationPath(this.RelationNames, columnRenames, columnsHidden, columnDataTypeChanges, hierarchyRenames, hiddenHierarchies, promptDefinitions);
		}

		/// <summary>
		/// Add data to the supplied hash based on the last relation info in this path.
		/// </summary>
		/// <param name="hashValueBuilder">the supplied hash value builder</param>
		/// <param name="extendedSchema">the extended schema.</param>
		public void AddToHashValue(HashValueBuilder hashValueBuilder, DataSchema extendedSchema)
		{
			DataRelationSchema dataRelationSchema;
			// Only the last relation in the path is looked up; calling this on the empty path
			// throws because Last() has no element. A relation missing from the extended schema
			// adds nothing to the hash.
			if (extendedSchema.Relations.TryGet(this.RelationNames.Last(), out dataRelationSchema))
			{
				// The relation and then its left table are added as XML strings, in this order, so
				// a change to either alters the resulting hash.
				hashValueBuilder.Add(XmlSerializableObject.WriteToXmlString(dataRelationSchema));
				hashValueBuilder.Add(XmlSerializableObject.WriteToXmlString(dataRelationSchema.LeftTable));
			}
		}

		/// <summary>
		/// Writes the settings to an xml representation.
		/// </summary>
		/// <param name="writer"></param>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// Element names written here must match the paths read by the XML constructor, or a
			// round trip silently drops that section.
			writer.WriteStartElement(RelationPathXmlName);
			{
				writer.WriteElement("Relations", this.relations);
				writer.WriteElement("ColumnRenames", this.columnRenames);
				writer.WriteElement("ColumnsHidden", this.columnsHidden);
				writer.WriteElement("HierarchyRenames", this.hierarchyRenames);
				writer.WriteElement(PromptDefinitionsXmlName, PromptDefinitions);

                // The hidden hierarchies section is always written, even when empty, each name as
                // its own text element.
                writer.WriteStartElement(HiddenHierarchiesXmlName);
                    foreach (var s in hiddenHierarchies)
                    {
                        writer.WriteElementString(HiddenHierarchyXmlName, s);
                    }
                writer.WriteEndElement();


                // Data type changes are written only when present; the reader treats a missing
                // section as empty, so both forms load the same.
                if (this.columnDataTypeChanges.Any())
                {
                    writer.WriteElement("ColumnDataTypeChanges", this.columnDataTypeChanges);
                }
			}
			writer.WriteEndElement();
		}
	}
}
