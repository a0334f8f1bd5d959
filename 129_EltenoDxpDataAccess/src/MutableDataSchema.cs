using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Represents a mutable data schema.
    /// </summary>
    [DataAccessApi]
    public sealed class MutableDataSchema
    {
        private readonly IList<MutableDataTableSchema> tables;
        private readonly IList<MutableDataRelationSchema> relations;

        /// <summary>
        /// Creates a new mutable data schema.
        /// </summary>
        public MutableDataSchema()
        {
            tables = new List<MutableDataTableSchema>();
            relations = new List<MutableDataRelationSchema>();
        }

        /// <summary>
        /// Gets a collection of tables.
        /// </summary>
        public IList<MutableDataTableSchema> Tables
        {
            get { return this.tables; }
        }

        /// <summary>
        /// Gets a collection of relations between the tables. Relations are defined with a foreign key pointing from the table with the pointer to the target table.
        /// </summary>
        public IList<MutableDataRelationSchema> Relations
        {
            get { return this.relations; }
        }

        /// <summary>
        /// Returns an immutable version of this.
        /// </summary>
        /// <returns>Immutable version of the current data schema.</returns>
        public DataSchema AsImmutable()
        {
            // Tables are built first so relations can look them up by name. Two tables with the
            // same name make Dictionary.Add throw ArgumentException.
            var tableDictionary = new Dictionary<string, DataTableSchema>();
            foreach (var table in this.tables)
            {
                var immutableTable = table.AsImmutable();
                tableDictionary.Add(immutableTable.Name, immutableTable);
            }
            var relations = new List<DataRelationSchema>();
            foreach (var relation in this.relations)
            {
                relations.Add(relation.AsImmutable(tableDictionary));
            }
            // The result takes its tables from the dictionary's Values.
            return new DataSchema(tableDictionary.Values, relations);
        }

        /// <summary>
        /// Adds a table to the data schema. Returns the mutable version of the newly added table.
        /// </summary>
        public MutableDataTableSchema AddTable(string tableName, string tableDisplayName)
        {
            // Both names must be non-empty. The uniqueness of the table name is only checked when
            // AsImmutable runs.
            Robustness.ValidateArgumentNotNullOrEmptyString("tableName", tableName);
            Robustness.ValidateArgumentNotNullOrEmptyString("tableDisplayName", tableDisplayName);

            var mutableTable = new MutableDataTableSchema(tableName, tableDisplayName);
            this.tables.Add(mutableTable);
            return mutableTable;
        }

        /// <summary>
        /// Adds a relation between the tables.
        /// </summary>
        public MutableDataRelationSchema AddRelation(string relationName, MutableDataTableSchema leftTable, MutableDataTableSchema rightTable)
        {
            // Relations default to a LeftOuter join.
            return AddRelation(relationName, DataRelationJoinType.LeftOuter, leftTable, rightTable);
        }

        /// <summary>
        /// Adds a relation between the tables.
        /// </summary>
        public MutableDataRelationSchema AddRelation(string relationName, DataRelationJoinType joinType, MutableDataTableSchema leftTable, MutableDataTableSchema rightTable)
        {
            // Neither table is checked for membership in this schema here. A missing table only
            // fails when AsImmutable looks it up.
            var mutableRelation = new MutableDataRelationSchema(relationName, leftTable, rightTable, joinType);
            this.relations.Add(mutableRelation);
            return mutableRelation;
        }
    }
}
