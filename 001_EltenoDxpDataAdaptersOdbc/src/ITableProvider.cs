using System.Collections.Generic;
using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Provider interface providing functionality to return a set of table identifiers
    /// </summary>
    internal interface ITableProvider {
        /// <summary>
        /// Provides a list of tables given the provider's filtering settings, such as
        /// listing protected tables, views, and so on. The interpretation of each setting is
        /// up to the adapter implementation.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <param name="tables">The resulting list of tables</param>
        /// <returns>The result of the operation</returns>
        DataAdapterMethodError GetTables(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables);
    }
}
