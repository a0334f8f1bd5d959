using System.Collections.Generic;
using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Gets table schemas given their identifiers
    /// </summary>
    internal interface ITableSchemaProvider {
        /// <summary>
        /// Gets the tables schemas for the supplied identifier
        /// </summary>
        /// <param name="tables">The tables</param>
        /// <param name="tableSchemas">The table schemas, which is without columns</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The result of the operation</returns>
        DataAdapterMethodError GetTableSchemas(IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas, CancellationToken cancellationToken);
    }
}
