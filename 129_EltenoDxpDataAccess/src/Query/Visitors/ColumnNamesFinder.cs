using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors
{
    /// <summary>
    /// Finds all <c>SqlColumnName</c>s in a <typeparamref name="T"/>.
    /// </summary>
    [DataAccessApi]
    public sealed class ColumnNamesFinder : SqlQueryWalker
    {
        /// <summary>
        /// Duplicates and order are decided by SqlColumnNameComparer, not by reference, so column
        /// names it treats as equal are kept only once.
        /// </summary>
        private readonly SortedSet<SqlColumnName> columnNames = new SortedSet<SqlColumnName>(new SqlColumnNameComparer());

        private ColumnNamesFinder()
        {
        }

        /// <summary>
        /// Finds all <c>SqlColumnName</c>s in a <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">Type of the node to walk over.</typeparam>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        public static SortedSet<SqlColumnName> Find<T>(T node) where T : SqlTreeNode
        {
            // The constructor is private, so Find is the only way to use this walker and each call
            // starts with an empty set.
            var instance = new ColumnNamesFinder();
            node.Accept(instance);
            return instance.columnNames;
        }

        /// <summary>
        /// Handle a <c>SqlColumnName</c>.
        /// </summary>
        /// <param name="columnName">The <c>SqlColumnName</c> to visit.</param>
        public override void Visit(SqlColumnName columnName)
        {
            columnNames.Add(columnName);
        }
    }
}
