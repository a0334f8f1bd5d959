using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;

using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// A column path represents a column in a multi-table environment. This is necessary
    /// since such a system may have column name conflicts. By
    /// knowing the relation path and the column name, i.e. the path between separate
    /// tables and the name of the queried column, the column can be located in a
    /// unambiguous way.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class ColumnPath : XmlSerializableObject
    {
        private readonly string columnName;
        private readonly ImmutableList<string> relationPath;

        /// <summary>
        /// Re-create a column path <see cref="XmlElement"/>, for internal use only
        /// </summary>
        /// <param name="element">An <see cref="XmlElement"/> representing the versioned object.</param>
        public ColumnPath(XmlElement element)
        {
            this.columnName = element.ReadElementString(ColumnNameName, null);
            // Relation names are read in document order, and that order matters for equality.
            IEnumerable<string> relations = element.SelectElements("RelationPath/RelationName").Select(elem => elem.InnerText);
            this.relationPath = new ImmutableList<string>(relations);
        }

        /// <summary>
        /// Creates a new <see cref="ColumnPath"/>, for internal use only.
        /// </summary>
        /// <param name="columnName">The name of the column this column path is pointing to.</param>
        /// <param name="relationPath">The path between tables enabling this column.</param>
        public ColumnPath(string columnName, IEnumerable<string> relationPath)
        {
            this.columnName = columnName;
            this.relationPath = new ImmutableList<string>(relationPath);
        }

        /// <summary>
        /// Gets this column path's column name.
        /// </summary>
        public string ColumnName { get { return this.columnName; } }

        /// <summary>
        /// Gets the path between the different tables in this multi-table environment.
        /// A relation path containing no relation names has no relational superior tables.
        /// </summary>
        public ImmutableList<string> RelationPath { get { return this.relationPath; } }

        /// <summary>
        /// Checks a column path for equality against a sequence of relation names and a column name
        /// </summary>
        /// <param name="otherRelationPath">Another column paths relation path</param>
        /// <param name="otherColumnName">The column name to compare</param>
        /// <returns>True if equal else false</returns>
        public bool Equals(IEnumerable<string> otherRelationPath, string otherColumnName)
        {
            // Both the order and the contents of the relation path must match; an empty path
            // equals only another empty path.
            return this.relationPath.SequenceEqual(otherRelationPath) && this.columnName == otherColumnName;
        }

        /// <summary>
        /// Checks a column path for equality against a column name
        /// </summary>
        /// <param name="columnSchema">The column schema for the column to be compared against</param>
        /// <returns>True if equal else false</returns>
        public bool Equals(MutableDataColumnSchema columnSchema)
        {
            string columnName;
            // For a virtual join column the origin column name is compared instead of the schema
            // name.
            if (!columnSchema.Attributes.TryGetValue("VirtualJoinView.OriginColumn", out columnName))
            {
                columnName = columnSchema.Name;
            }
            return this.Equals(columnSchema.RelationPath, columnName);
        }

        #region Serialization
        /// <summary>
        /// The expected xml name of the element.
        /// </summary>
        public const string XmlName = "ColumnPath";
        
        /// <summary>
        /// The expected xml name of the column name.
        /// </summary>
        public const string ColumnNameName = "ColumnName";

        /// <summary>
        /// The expected xml name of the relation path.
        /// </summary>
        public const string RelationPathName = "RelationPath";

        /// <summary>
        /// The expected xml name of a relation name found in the relation path.
        /// </summary>
        public const string RelationNameName = "RelationName";

        /// <summary>
        /// <see cref="XmlSerializableObject.WriteToXmlCore"/>
        /// </summary>
        /// <param name="writer"></param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(XmlName);

            // The column name is written encoded, but relation names are written as they are.
            writer.WriteElementStringEncoded(ColumnNameName, this.columnName);
            // The RelationPath element is always written, even when empty, so reading gives an
            // empty path rather than a missing one.
            writer.WriteStartElement(RelationPathName);
            foreach (var relation in this.relationPath)
            {
                writer.WriteElementString(RelationNameName, relation);
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        #endregion
    }
}
