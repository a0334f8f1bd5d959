namespace Elteno.Dxp.Data.Adapters.Internals.Visitors
{
    using System.Collections.Generic;
    using Access.Query;

    /// <summary>
    /// A class for compiling aliases of tables in a from clause.
    /// </summary>
    internal sealed class TableAliases : SqlQueryWalker
    {
        private readonly IDictionary<string, string> mapping;

        private TableAliases()
        {
            mapping = new Dictionary<string, string>();
        }

        /// <summary>
        /// Gets a mapping from aliases used in the from clause.
        /// </summary>
        /// <param name="fromClause">A from clause to examine.</param>
        /// <returns>A mapping from aliases used in the from clause.</returns>
        public static IDictionary<string, string> GetAliasToNameMapping(SqlFromClause fromClause)
        {
            var copier = new TableAliases();
            fromClause.Accept(copier);
            return copier.mapping;
        }

        /// <inheritdoc />
        public override void Visit(SqlTableNameReference tableNameReference)
        {
            // The indexer lets a repeated alias keep the last table seen, with no exception.
            mapping[tableNameReference.Alias] = tableNameReference.TableName.Name;
        }
    }
}
