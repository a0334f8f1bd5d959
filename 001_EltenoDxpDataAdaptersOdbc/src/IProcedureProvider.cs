using System.Collections.Generic;
using System.Threading;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;


namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Interface describing a provider of procedures for a database
    /// </summary>
    internal interface IProcedureProvider : ITableProvider {
        /// <summary>
        /// Gets procedure schemas for the supplied procedures
        /// </summary>
        /// <param name="procedures">The procedures</param>
        /// <param name="procedureSchemas">The procedure schemas, representing the procedure call and the parameter/result type</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The result of the operation</returns>
        DataAdapterMethodError GetProcedureSchemas(
            IEnumerable<TableIdentifier> procedures,
            out IReadOnlyList<DataTableSchema> procedureSchemas,
            CancellationToken cancellationToken);

        /// <summary>
        /// Gets the complete schema of a procedure, including the result
        /// </summary>
        /// <param name="partialSchema">The procedure schema supplied by it's own <see cref="GetProcedureSchemas"/></param>
        /// <param name="schema">The complete procedure schema, including result tables</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The result of the operation</returns>
        DataAdapterMethodError GetCompleteProcedureSchema(DataTableSchema partialSchema, out DataTableSchema schema, CancellationToken cancellationToken);

        /// <summary>
        /// Executes a stored procedure query, and returns data
        /// </summary>
        /// <param name="query">The query/procedure call</param>
        /// <param name="schema">The data schema</param>
        /// <param name="resultWriter">A result writer, which data can be returned in</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The result of the operation</returns>
        DataAdapterMethodError ExecuteStoredProcedureQuery(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken);

        /// <summary>
        /// Checks if a query is a stored procedures query or not
        /// </summary>
        /// <param name="query">The query</param>
        /// <param name="schema">The schema</param>
        /// <returns>True if it is a stored procedure query, otherwise false.</returns>
        bool IsStoredProcedure(SqlQuery query, AdapterDataSchema schema);
    }
}
