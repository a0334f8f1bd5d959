using System.Collections.Generic;
using System.Threading;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Query executor for ODBC data
    /// </summary>
    internal interface IQueryExecutor {
        /// <summary>
        /// Executes a <see cref="SqlQuery"/>
        /// </summary>
        /// <param name="query">The query</param>
        /// <param name="schema">The schema to match the results of the query. This info is
        /// generally already retrieved in the <see cref="SqlQuery"/>, so it used only to aid
        /// the implementation</param>
        /// <param name="resultWriter">The result writer used to write results back to</param>
        /// <param name="logContext">The log context where relevant information (e.g. performance) should be appended</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The result of the operation</returns>
        DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext, CancellationToken cancellationToken);
    }
}
