using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;

namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
    /// <summary>
    /// Renames tables.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class TableRenamer : ParsedCreator
    {
        /// <summary>
        /// Matched against the table part of each column reference, using the dictionary's own
        /// comparer. The map is shared by reference with every creator made by GetNewCreator.
        /// </summary>
        private readonly Dictionary<string, string> oldToNewName;
        private readonly bool visitScalarSubqueries;

        /// <summary>
        /// Renames the tables in the <paramref name="oldToNewName"/> dictionary.
        /// </summary>
        /// <param name="oldToNewName">The names to replace.</param>
        public TableRenamer(Dictionary<string, string> oldToNewName)
            :this(oldToNewName, true)
        {
        }

        /// <summary>
        /// Renames the table <paramref name="oldName"/> to <paramref name="newName"/>.
        /// </summary>
        /// <param name="oldName">The old name.</param>
        /// <param name="newName">The new name.</param>
        /// <param name="visitScalarSubqueries">If scalar subqueries should be visited or not.</param>
        public TableRenamer(string oldName, string newName, bool visitScalarSubqueries)
            : this(new Dictionary<string, string>(), visitScalarSubqueries)
        {
            // Add throws on a duplicate key, but this map starts empty, so a single pair never
            // collides.
            oldToNewName.Add(oldName, newName);
        }

        private TableRenamer(Dictionary<string, string> oldToNewName, bool visitScalarSubqueries)
        {
            this.oldToNewName = oldToNewName;
            this.visitScalarSubqueries = visitScalarSubqueries;
        }

        /// <inheritdoc />
        public override ParsedCreator GetNewCreator()
        {
            // Nested creators get the same map and the same scalar subquery setting, so every
            // level of the tree is renamed by the same rules.
            return new TableRenamer(oldToNewName, visitScalarSubqueries);
        }

        /// <inheritdoc />
        public override void Visit(ParsedScalarSubQuery subQuery)
        {
            if (visitScalarSubqueries)
            {
                base.Visit(subQuery);
                return;
            }
            // Returns the same subquery node without walking it, so columns inside it keep their
            // original table names.
            Result = subQuery;
        }

        /// <inheritdoc />
        protected override ParsedSqlAst Replace(ParsedColumnObject old)
        {
            string newName;
            // A column whose table is not in the map comes back as the same instance, unchanged.
            if (!oldToNewName.TryGetValue(old.QualifiedColumnName.TableName, out newName))
            {
                return old;
            }

            // Only the table part changes. The column name, and whatever else Rename carries over,
            // stay as they were.
            return old.Rename(new QualifiedName(old.QualifiedColumnName.Name, newName));
        }
    }
}
