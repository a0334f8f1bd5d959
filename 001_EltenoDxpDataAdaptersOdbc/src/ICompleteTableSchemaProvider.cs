using System.Threading;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Provides the complete schema of a table, including all of its columns, in one operation
    /// </summary>
    internal interface ICompleteTableSchemaProvider {
        /// <summary>
        /// Gets the complete schema of a table
        /// </summary>
        /// <param name="partialSchema">Partial schema coming from <see cref="IOdbcDataAdapter.GetTableSchemas"/>,
        /// with tables defined but not columns</param>
        /// <param name="schema">The complete schema</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The result of the operation</returns>
        DataAdapterMethodError GetCompleteTableSchema(DataTableSchema partialSchema, out DataTableSchema schema, CancellationToken cancellationToken);
    }
}
