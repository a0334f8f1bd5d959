using System.Threading;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    /// <summary>
    /// A class to validate custom queries.
    /// </summary>
    /// <typeparam name="TNativeConnection">The native connection type that the executor will use.</typeparam>
    internal interface ICustomQueryValidator<in TNativeConnection>
    {
        /// <summary>
        /// Validates the <paramref name="customQuery"/>.
        /// </summary>
        /// <returns>A schema to use, or null to use the default schema.</returns>
        DataTableSchema ValidateCustomQuery(TNativeConnection connection, string name, PreparedQuery customQuery, CancellationToken cancellationToken);
    }
}
