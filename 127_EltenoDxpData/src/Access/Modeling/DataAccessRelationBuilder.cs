using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Represents an object meant to build relations between tables.
    /// </summary>
    internal class DataAccessRelationBuilder
    {
        /// <summary>
        /// The id is fixed when the builder is made, so every call to Build returns a relation with
        /// the same id.
        /// </summary>
        private readonly Guid id;
        private readonly List<Tuple<string, string>> columnNamePairs;
        private string name;
        private string primaryKeyTableName;
        private string foreignKeyTableName;
        private DataRelationJoinType joinType;

        /// <summary>
        /// Initiates a new instance of the <see cref="DataAccessRelationBuilder"/> class.
        /// </summary>
        public DataAccessRelationBuilder()
        {
            this.id = Guid.NewGuid();
            this.columnNamePairs = new List<Tuple<string, string>>();
            this.joinType = DataRelationJoinType.Inner;
        }

        /// <summary>
        /// Initiates a new instance of the <see cref="DataAccessRelationBuilder"/> class.
        /// </summary>
        /// <param name="relation">
        /// An existing <see cref="DataAccessRelation"/>.
        /// </param>
        public DataAccessRelationBuilder(DataAccessRelation relation)
        {
            this.id = relation.Id;
            this.name = relation.RelationName;
            this.primaryKeyTableName = relation.LeftTableName;
            this.foreignKeyTableName = relation.RightTableName;
            // Pairs are stored as (right column, left column), the reverse of the coupling order;
            // Build swaps them back. Example: coupling Left "A", Right "B" becomes the pair ("B",
            // "A").
            this.columnNamePairs = new List<Tuple<string, string>>(
                relation.RelationCouplings.Select(c => new Tuple<string, string>(c.RightColumn, c.LeftColumn)));
            this.joinType = relation.JoinType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAccessRelationBuilder"/> class.
        /// </summary>
        /// <param name="builder"> A <see cref="DataAccessRelationBuilder"/> object to initialize membervariables from.</param>
        public DataAccessRelationBuilder(DataAccessRelationBuilder builder)
        {
            this.id = builder.id;
            this.name = builder.name;
            this.primaryKeyTableName = builder.primaryKeyTableName;
            this.foreignKeyTableName = builder.foreignKeyTableName;
            // Copies the list so that editing pairs on one builder does not change the other; the
            // tuples themselves are shared, which is harmless because Tuple cannot be changed.
            this.columnNamePairs = new List<Tuple<string, string>>(builder.columnNamePairs);
            this.joinType = builder.joinType;
        }

        /// <summary>
        /// Gets or sets the name to use when building a <see cref="DataAccessRelation"/>.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// Get or set the ForeignKey table name to use when building a <see cref="DataAccessRelation"/>.
        /// </summary>
        public string ForeignKeyTableName
        {
            get { return this.foreignKeyTableName; }
            set { this.foreignKeyTableName = value; }
        }

        /// <summary>
        /// Get or set the PrimaryKey table name to use when building a <see cref="DataAccessRelation"/>.
        /// </summary>
        public string PrimaryKeyTableName
        {
            get { return this.primaryKeyTableName; }
            set { this.primaryKeyTableName = value; }
        }

        /// <summary>
        /// Gets the collection of column name pairs to use when building a <see cref="DataAccessRelation"/>.
        /// </summary>
        public List<Tuple<string, string>> ColumnNamePairs
        {
            // Returns the live list, so callers add or remove pairs directly; Item1 ends up as the
            // right column and Item2 as the left.
            get { return this.columnNamePairs; }
        }

        /// <summary>
        /// Gets or sets the join type to use when building a <see cref="DataAccessRelation"/>.
        /// </summary>
        public DataRelationJoinType JoinType
        {
            get { return this.joinType; }
            set { this.joinType = value; }
        }

        /// <summary>
        /// Builds the <see cref="DataAccessRelation"/>.
        /// </summary>
        /// <returns> Returns a new instance of the <see cref="DataAccessRelation"/>. </returns>
        public DataAccessRelation Build()
        {
            var couplings = new List<DataAccessRelationCoupling>();
            foreach (Tuple<string, string> columnNamePair in this.ColumnNamePairs)
            {
                // Item2 becomes the left column and Item1 the right, undoing the swap made when
                // the builder was created from a relation.
                couplings.Add(new DataAccessRelationCoupling(columnNamePair.Item2, columnNamePair.Item1));
            }

            var immutableList = new ImmutableList<DataAccessRelationCoupling>(couplings);
            // The primary key table becomes the left table and the foreign key table the right
            // table.
            return new DataAccessRelation(this.id, this.Name, this.PrimaryKeyTableName, this.ForeignKeyTableName, this.JoinType, immutableList);
        }
    }
}
