using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    /// <summary>
    /// A class to load foreign keys.
    /// </summary>
    /// <typeparam name="TNativeConnection">The native connection type that the executor will use.</typeparam>
    internal interface IForeignKeysLoader<in TNativeConnection>
    {
        /// <summary>
        /// Gets the foreign keys from the database.
        /// </summary>
        IEnumerable<ForeignKey> GetForeignKeys(TNativeConnection connection, CancellationToken cancellationToken);
    }
}
