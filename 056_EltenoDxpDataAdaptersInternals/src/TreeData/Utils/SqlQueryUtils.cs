using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Utils
{
    /// <summary>
    /// Reads the facts that the tree data adapters need from a SQL query.
    /// </summary>
    internal static class SqlQueryUtils
    {
        /// <summary>
        /// Gets the tables of the from clause of <paramref name="query"/>: the first (leftmost)
        /// table is the primary table, the others are the joined tables.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>The tables of the query.</returns>
        /// <exception cref="NotSupportedException">The from clause reads no named table.</exception>
        public static QueryInfo GetQueryInfo(SqlQuery query)
        {
            var tableNames = new List<string>();
            CollectTableNames(query.FromClause.TableReference, tableNames);
            if (tableNames.Count == 0)
            {
                throw new NotSupportedException("The query reads no table.");
            }

            return new QueryInfo(tableNames[0], tableNames.Skip(1).ToList());
        }

        private static void CollectTableNames(SqlTableReference reference, List<string> tableNames)
        {
            switch (reference)
            {
                case SqlTableNameReference tableNameReference:
                    tableNames.Add(tableNameReference.TableName.Name);
                    break;
                case SqlJoinOperation join:
                    CollectTableNames(join.Left, tableNames);
                    CollectTableNames(join.Right, tableNames);
                    break;
                case SqlBinaryTableReference binary:
                    CollectTableNames(binary.Left, tableNames);
                    CollectTableNames(binary.Right, tableNames);
                    break;
            }
        }
    }
}
