using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// A description of a relation between two tables in a <see cref="DataAccessPlan"/>.
    /// </summary>
    [Serializable]
    [ImmutableObject(true)]
    internal sealed class DataAccessRelation : XmlSerializableObject, ISerializable
    {
        /// <summary>
        /// The XML element local name.
        /// </summary>
        public const string XmlLocalName = "Relation";
        
        /// <summary>
        /// Fields are set once in a constructor and never reassigned, which keeps the type
        /// immutable as its attribute declares.
        /// </summary>
        private readonly DataRelationJoinType joinType;
        private readonly string leftTableName;
        private readonly string name;
        private readonly ImmutableList<DataAccessRelationCoupling> relationCouplings;
        private readonly string rightTableName;
        private readonly Guid id;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAccessRelation"/> class.
        /// </summary>
        /// <param name="relationName"> The name of the relation. </param>
        /// <param name="leftTableName"> The name of the left table.</param>
        /// <param name="rightTableName"> The name of the right table. </param>
        /// <param name="joinType"> The join type. </param>
        /// <param name="relationCouplings"> The relation couplings. </param>
        public DataAccessRelation(string relationName, string leftTableName, string rightTableName, DataRelationJoinType joinType, ImmutableList<DataAccessRelationCoupling> relationCouplings)
            : this(Guid.NewGuid(), relationName, leftTableName, rightTableName, joinType, relationCouplings)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAccessRelation"/> class.
        /// </summary>
        /// <param name="id">The relation id.</param>
        /// <param name="name">The name of the relation.</param>
        /// <param name="leftTableName">The name of the left table.</param>
        /// <param name="rightTableName">The name of the right table.</param>
        /// <param name="joinType">Type of the join.</param>
        /// <param name="relationCouplings">The collection of relation couplings.</param>
        public DataAccessRelation(Guid id, string name, string leftTableName, string rightTableName, DataRelationJoinType joinType, ImmutableList<DataAccessRelationCoupling> relationCouplings)
        {
            // Values are stored as given; no argument is checked for null, so a null coupling list
            // is only found when something enumerates it.
            this.id = id;
            this.name = name;
            this.leftTableName = leftTableName;
            this.rightTableName = rightTableName;
            this.joinType = joinType;
            this.relationCouplings = relationCouplings;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAccessRelation"/> class.
        /// </summary>
        /// <param name="element"> The XML element containing the source. </param>
        public DataAccessRelation(XmlElement element)
        {
            // The Id attribute is read as a Guid with no default, unlike the other values, which
            // fall back when absent.
            id = element.ReadAttributeGuid("Id");
            name = element.ReadAttribute("Name", null);
            // A missing JoinType attribute means an inner (equality) join, matching the writer, which omits the
            // attribute when the value is Inner.
            joinType = element.ReadAttribute("JoinType", DataRelationJoinType.Inner);
            // Missing table name elements read as empty strings, not null, so a relation read from
            // XML never has a null table name.
            leftTableName = element.ReadElementString("LeftTableName", string.Empty);
            rightTableName = element.ReadElementString("RightTableName", string.Empty);
            var listCouplings = new List<DataAccessRelationCoupling>();
            // Couplings keep their document order; a relation with no Couplings element gets an
            // empty list, not null.
            foreach (XmlElement childElement in element.SelectElements("Couplings/Coupling"))
            {
                listCouplings.Add(new DataAccessRelationCoupling(childElement));
            }
            relationCouplings = new ImmutableList<DataAccessRelationCoupling>(listCouplings);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAccessRelation"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        private DataAccessRelation(SerializationInfo info, StreamingContext context)
            : this(ReadXmlFromString(info.GetString("XML")).SelectRequiredElement(DataAccessRelation.XmlLocalName))
        { }

        /// <summary>
        /// Gets the id of the relation.
        /// </summary>
        public Guid Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the left table name of the relation.
        /// </summary>
        public string LeftTableName
        {
            get { return leftTableName; }
        }

        /// <summary>
        /// Gets the right table name of the relation.
        /// </summary>
        public string RightTableName
        {
            get { return rightTableName; }
        }

        /// <summary>
        /// Gets the type of the join.
        /// </summary>
        public DataRelationJoinType JoinType
        {
            get { return joinType; }
        }

        /// <summary>
        /// Gets the collection of relation couplings.
        /// </summary>
        public ImmutableList<DataAccessRelationCoupling> RelationCouplings
        {
            get { return relationCouplings; }
        }

        /// <summary>
        /// Gets the name of the relation.
        /// </summary>
        public string RelationName
        {
            get { return name; }
        }

        /// <summary>
        /// Adds this relation to the schema only when both tables and every coupled column exist
        /// there; any missing name makes the method return without adding anything, and without
        /// reporting it.
        /// </summary>
        public void PopulateSchema(MutableDataSchema schema)
        {
            // Table and column names are matched with ordinal, case-sensitive string equality, and
            // the first match wins if names repeat.
            var leftTable = schema.Tables.FirstOrDefault(t => t.Name == LeftTableName);
            if (leftTable == null)
            {
                return;
            }

            var rightTable = schema.Tables.FirstOrDefault(t => t.Name == RightTableName);
            if (rightTable == null)
            {
                return;
            }

            var relationSchema = new MutableDataRelationSchema(RelationName, leftTable, rightTable, this.JoinType);

            foreach (var coupling in this.RelationCouplings)
            {
                var leftColumn = leftTable.Columns.FirstOrDefault(c => c.Name == coupling.LeftColumn);
                if (leftColumn == null)
                {
                    // Returning here drops the whole relation, including pairs already added for
                    // earlier couplings, because the relation schema is only added after the loop.
                    return;
                }

                var rightColumn = rightTable.Columns.FirstOrDefault(c => c.Name == coupling.RightColumn);
                if (rightColumn == null)
                {
                    return;
                }

                // Pairs are added in coupling order, left column first, so Item1 belongs to the
                // left table and Item2 to the right.
                relationSchema.ColumnPairs.Add(new Tuple<MutableDataColumnSchema, MutableDataColumnSchema>(leftColumn, rightColumn));
            }

            // A relation with no couplings still reaches this line and is added with no column
            // pairs.
            schema.Relations.Add(relationSchema);
        }

        /// <summary>
        /// This method performs custom serialization of the source.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Binary serialization stores the XML text under the key "XML"; the private
            // constructor reads the same key back, so both must change together.
            info.AddValue("XML", this.WriteToXmlString());
        }

        /// <summary>
        /// Writes the current object to an <see cref="XmlWriter">XmlWriter</see>.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // Write order and names mirror the XmlElement constructor: Id, Name and JoinType as
            // attributes, table names as child elements, couplings under Couplings.
            writer.WriteStartElement(XmlLocalName);
            writer.WriteAttributeGuid("Id", id);
            writer.WriteAttributeIfNotNullOrEmpty("Name", name);
            writer.WriteAttributeIfNotDefault("JoinType", joinType, DataRelationJoinType.Inner);
            writer.WriteElementStringEncoded("LeftTableName", leftTableName);
            writer.WriteElementStringEncoded("RightTableName", rightTableName);
            writer.WriteElement("Couplings", relationCouplings);
            writer.WriteEndElement();
        }
    }
}
