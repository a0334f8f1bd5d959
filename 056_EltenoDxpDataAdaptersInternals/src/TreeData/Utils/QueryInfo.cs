using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Utils
{
    /// <summary>
    /// The tables that a query over tree data reads: the primary table, which gives the rows, and
    /// the tables joined to it.
    /// </summary>
    internal sealed class QueryInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QueryInfo"/> class.
        /// </summary>
        /// <param name="primaryTableName">The name of the first table of the from clause.</param>
        /// <param name="joinTableNames">The names of the other tables, in the order of the query.</param>
        public QueryInfo(string primaryTableName, IReadOnlyList<string> joinTableNames)
        {
            PrimaryTableName = primaryTableName;
            JoinTableNames = joinTableNames;
        }

        /// <summary>
        /// Gets the name of the primary table.
        /// </summary>
        public string PrimaryTableName { get; }

        /// <summary>
        /// Gets the names of the tables joined to the primary table.
        /// </summary>
        public IReadOnlyList<string> JoinTableNames { get; }
    }
}
