using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema
{
    /// <summary>
    /// Represents an arbitrary schema to be exposed as a Elteno data schema.
    /// </summary>
    internal class TreeSchema
    {
        /// <summary>
        /// Attribute key stamped on every table identifier so a table can be traced back to the
        /// schema it came from.
        /// </summary>
        public const string IdentifierKey = "TreeSchemaIdentifier";

        public TreeSchema(string name, string identifier, TreeNode root, IReadOnlyList<ListNode> tables)
        {
            this.Name = name;
            this.Identifier = identifier;
            this.Root = root;
            this.Tables = tables;
        }

        /// <summary>
        /// Gets the tables of the schema.
        /// </summary>
        public IReadOnlyList<ListNode> Tables { get; }

        /// <summary>
        /// Gets the root of the schema.
        /// </summary>
        public TreeNode Root { get; }

        /// <summary>
        /// Gets the name of the schema.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets an identifier for the schema.
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Gets the tables of the schema.
        /// </summary>
        public List<TableIdentifier> GetTables(bool useFullyQualifiedDisplayName = true)
        {
            var results = new List<TableIdentifier>();
            foreach (var table in Tables)
            {
                // Table names stay fully qualified, because relations and lookups match on them;
                // only the display name varies.
                var tableDisplayName = useFullyQualifiedDisplayName ? table.FullyQualifiedDisplayName
                    : table.DisplayName;
                results.Add(new TableIdentifier(
                    table.FullyQualifiedName,
                    tableDisplayName,
                    this.Name,
                    new Dictionary<string, string>
                    {
                        { IdentifierKey, this.Identifier }
                    })
                );
            }
            return results;
        }

        /// <summary>
        /// Gets the data structures of each of the schema's tables.
        /// </summary>
        /// <param name="useFullyQualifiedDisplayName">True to use the fully qualified names, otherwise false to use the local names.</param>
        /// <param name="orderByDisplayName">True to order columns by display name, otherwise false (default).</param>
        public List<DataTableSchema> GetTableSchemas(bool useFullyQualifiedDisplayName = true, bool orderByDisplayName = false)
        {
            var results = new List<DataTableSchema>();
            foreach (var table in Tables)
            {
                results.Add(table.GetTableSchema(Name, useFullyQualifiedDisplayName, null, orderByDisplayName));
            }
            return results;
        }

        /// <summary>
        /// Gets the relations associated with a table.
        /// </summary>
        /// <param name="table">The table to get relations for.</param>
        /// <param name="useFullyQualifiedDisplayName">True to use the fully qualified names, otherwise false to use the local names.</param>
        public List<DataRelationSchema> GetRelations(TableIdentifier table, bool useFullyQualifiedDisplayName = true)
        {
            // ToDictionary throws if two tables produce the same schema name.
            var tableSchemas = GetTableSchemas(useFullyQualifiedDisplayName).ToDictionary(s => s.Name, s => s);

            var mutableTableSchemas = tableSchemas.ToDictionary(t => t.Key, t => t.Value.AsMutable());

            // Relations pair the first column of each table; this assumes that every table schema
            // starts with a column giving its position in the hierarchy.
            MutableDataColumnSchema HierarchyPositionColumn(MutableDataTableSchema schema) => schema.Columns.First();

            var relationsForTable = new List<DataRelationSchema>();
            var tableSchema = mutableTableSchemas[table.Name];
            // Throws when the name matches no table; every list ancestor, not only the nearest,
            // gets a one-to-many relation to this table.
            foreach (var parentTableSchema in Tables
                                            .First(node => node.FullyQualifiedName == table.Name)
                                            .Ancestors.Where(a => a is ListNode)
                                            .Select(node => mutableTableSchemas[node.FullyQualifiedName]))
            {
                var relation = new MutableDataRelationSchema(
                    "join_" + parentTableSchema.Name + "_" + tableSchema.Name,
                    parentTableSchema,
                    tableSchema,
                    DataRelationJoinType.OneToMany);
                relation.ColumnPairs.Add(new(
                    HierarchyPositionColumn(parentTableSchema),
                    HierarchyPositionColumn(tableSchema)
                ));
                relationsForTable.Add(relation.AsImmutable(tableSchemas));
            }
            return relationsForTable;
        }

        /// <summary>
        /// Gets the contextualized path for the table with the given name.
        /// </summary>
        /// <param name="primaryTableName">The name of the table to get path for.</param>
        /// <param name="joinTableNames">The names of the table to get path from.</param>
        public Dictionary<string, (string DisplayName, string TableName)> CalculateContextRelativeTableNames(string primaryTableName, IReadOnlyCollection<string> joinTableNames)
        {
            var tableNames = new Dictionary<string, (string DisplayName, string TableName)>();
            var primaryTable = Tables.First(t => t.FullyQualifiedName == primaryTableName);
            // Names are computed inside the primary table's context, so each join name carries
            // ".." prefixes relative to it.
            using (primaryTable.SetAsContext())
            {
                foreach (var joinTableName in joinTableNames)
                {
                    var joinTable = Tables.First(t => t.FullyQualifiedName == joinTableName);

                    // First throws for an unknown join table name; a later duplicate name
                    // overwrites the earlier entry.
                    using (primaryTable.ComputeAndSetJoinContext(joinTable))
                    {
                        tableNames[joinTableName] = (joinTable.FullyQualifiedDisplayName, joinTable.FullyQualifiedName);
                    }
                }
            }
            
            return tableNames;
        }

        public ImmutableTreeSchema ToImmutable()
        {
            return new ImmutableTreeSchema(Name, Identifier, Root.ToImmutable());
        }

        public override string ToString()
        {
            return "[" + Name + "]\r\nTables: " + string.Join(", ", Tables.Select(t => t.FullyQualifiedName)) +
                   "\r\n" + Root.Name + ": " + Root;
        }
    }
}
