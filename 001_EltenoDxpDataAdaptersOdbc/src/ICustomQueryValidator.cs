using System.Threading;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;


namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Validates a custom query and returns its schema
    /// </summary>
    internal interface ICustomQueryValidator {
        /// <summary>
        /// Validates a custom query
        /// </summary>
        /// <param name="name">The name of the query</param>
        /// <param name="query">The query</param>
        /// <param name="parameters">The query parameters</param>
        /// <param name="schema">The schema of the query result</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>An error, or <see cref="DataAdapterMethodError.None"/> if validation succeeded</returns>
        DataAdapterMethodError ValidateCustomQuery(string name, string query, SqlParameterCollection parameters, out DataTableSchema schema, CancellationToken cancellationToken);
    }
}
