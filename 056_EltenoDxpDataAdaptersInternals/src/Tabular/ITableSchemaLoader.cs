using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    /// <summary>
    /// A class to load table schemas.
    /// </summary>
    /// <typeparam name="TNativeConnection">The native connection type that the loader will use.</typeparam>
    internal interface ITableSchemaLoader<in TNativeConnection>
    {
        /// <summary>
        /// Gets table schemas.
        /// </summary>
        /// <param name="connection">The connection to use.</param>
        /// <param name="tableIdentifiers">The table identifiers to get the schemas from</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        IEnumerable<DataTableSchema> GetTableSchemas(TNativeConnection connection, IEnumerable<TableIdentifier> tableIdentifiers, CancellationToken cancellationToken);
    }
}
