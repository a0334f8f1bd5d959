using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    /// <summary>
    /// Prepares a query by translating column references etc.
    /// </summary>
    internal interface IQueryPreparer
    {
        /// <summary>
        /// Prepares the query by translating column references and tables.
        /// </summary>
        /// <param name="query">The originating query.</param>
        /// <param name="schema">The adapter schema the query was sent from.</param>
        PreparedQuery PrepareQuery(SqlQuery query, AdapterDataSchema schema);

        /// <summary>
        /// Prepares a custom query by translating column references inside the query string and <paramref name="parameters"/>.
        /// </summary>
        /// <param name="name">The name for the custom query.</param>
        /// <param name="query">The originating query.</param>
        /// <param name="parameters">All the parameters used in the query (data filter parameters etc.)</param>
        PreparedQuery PrepareCustomQuery(string name, string query, SqlParameterCollection parameters);
    }
}
