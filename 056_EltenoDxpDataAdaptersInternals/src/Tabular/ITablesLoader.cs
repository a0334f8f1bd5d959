using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    /// <summary>
    /// Interface for tables loader class. Will be instantiated with <see cref="TNativeConnection"/> type and
    /// execute a query to return DataSchemaTables for the database.
    /// </summary>
    /// <typeparam name="TNativeConnection">Connection type for the native connection.</typeparam>
    internal interface ITablesLoader<in TNativeConnection>
    {
        /// <summary>
        /// Gets Elteno tables from the database.
        /// </summary>
        /// <param name="connection">The native connection.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>An enumerable list of table identifiers.</returns>
        IEnumerable<TableIdentifier> GetTables(TNativeConnection connection, CancellationToken cancellationToken);
    }
}
