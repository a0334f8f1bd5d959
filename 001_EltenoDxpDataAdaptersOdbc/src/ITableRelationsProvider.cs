using System.Collections.Generic;
using System.Threading;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;


namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Provides foreign key/relation information for tables
    /// </summary>
    internal interface ITableRelationsProvider {
        /// <summary>
        /// Gets tables relations for a set of tables
        /// </summary>
        /// <param name="tables">The tables to get table relations for</param>
        /// <param name="recursive">If true, include tables outside the set, if needed.</param>
        /// <param name="relations">The resulting relations</param>
        /// <param name="cancellationToken">The cancellation token</param>
        /// <returns>The result of the operation</returns>
        DataAdapterMethodError GetTableRelations(IEnumerable<TableIdentifier> tables, bool recursive, out IReadOnlyList<DataRelationSchema> relations, CancellationToken cancellationToken);
    }
}
