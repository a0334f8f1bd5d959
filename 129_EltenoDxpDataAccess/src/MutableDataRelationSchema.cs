using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Represents mutable data relation schema.
    /// </summary>
    [DataAccessApi]
    public sealed class MutableDataRelationSchema
    {
        private readonly IDictionary<string, string> attributes;
        /// <summary>
        /// Each pair holds a left-table column and its matching right-table column. Order is kept,
        /// and pairs are not checked against the tables.
        /// </summary>
        private readonly IList<Tuple<MutableDataColumnSchema, MutableDataColumnSchema>> columnPairs;
        private readonly MutableDataTableSchema leftTable;
        private readonly MutableDataTableSchema rightTable;
        private string name;
        private DataRelationJoinType joinType;

        /// <summary>
        /// Creates a new mutable relation schema.
        /// </summary>
        /// <param name="name">Name of relation.</param>
        /// <param name="leftTable">Left side relation table.</param>
        /// <param name="rightTable">Right side relation table.</param>
        /// <param name="joinType">Type of join for the relation.</param>
        public MutableDataRelationSchema(string name, MutableDataTableSchema leftTable, MutableDataTableSchema rightTable, DataRelationJoinType joinType)
        {
            attributes = new Dictionary<string, string>();
            columnPairs = new List<Tuple<MutableDataColumnSchema, MutableDataColumnSchema>>();
            this.name = name;
            this.leftTable = leftTable;
            this.rightTable = rightTable;
            this.joinType = joinType;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get => name; set => name = value; }

        /// <summary>
        /// Gets the left side (parent) table.
        /// </summary>
        public MutableDataTableSchema LeftTable
        {
            get { return leftTable; }
        }

        /// <summary>
        /// Gets the right side (child) table.
        /// </summary>
        public MutableDataTableSchema RightTable
        {
            get { return rightTable; }
        }

        /// <summary>
        /// Gets a dictionary of relation attributes.
        /// </summary>
        public IDictionary<string, string> Attributes
        {
            get { return attributes; }
        }

        /// <summary>
        /// Gets or sets the join type of the relation.
        /// </summary>
        public DataRelationJoinType JoinType { get => joinType; set => joinType = value; }

        /// <summary>
        /// Gets the columns that compose the relation. Together they act as a foreign key, ie that for each key in the left table, there is a tuple in the right table with the matching key value in the matching column.
        /// </summary>
        public IList<Tuple<MutableDataColumnSchema, MutableDataColumnSchema>> ColumnPairs
        {
            get { return this.columnPairs; }
        }

        /// <summary>
        /// Returns an immutable version of this.
        /// </summary>
        /// <param name="dataTables"></param>
        /// <returns>Immutable version of the current relation schema.</returns>
        public DataRelationSchema AsImmutable(IDictionary<string, DataTableSchema> dataTables)
        {
            var leftTable = dataTables[this.leftTable.Name];
            var rightTable = dataTables[this.rightTable.Name];
            var columnPairs = new List<Tuple<DataColumnSchema, DataColumnSchema>>();
            foreach (var pair in this.ColumnPairs)
            {
                string leftColumnName = pair.Item1.Name;
                string rightColumnName = pair.Item2.Name;
                columnPairs.Add(new Tuple<DataColumnSchema, DataColumnSchema>(
                    leftTable.Columns[leftColumnName],
                    rightTable.Columns[rightColumnName]));
            }
            return new DataRelationSchema(
                this.name,
                leftTable,
                rightTable,
                new Dictionary<string, string>(this.attributes),
                columnPairs,
                JoinType);
        }

        /// <summary>
        /// Links a column in the left table to corresponding column in the right column
        /// </summary>
        public void AddColumnPair(MutableDataColumnSchema leftColumn, MutableDataColumnSchema rightColumn)
        {
            // Duplicates are not checked. The same pair added twice appears twice.
            ColumnPairs.Add(new Tuple<MutableDataColumnSchema, MutableDataColumnSchema>(leftColumn, rightColumn));
        }
    }
}
