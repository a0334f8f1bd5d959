using System.Threading;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    /// <summary>
    /// Interface for query executor class. Will be instantiated with <see cref="TNativeConnection"/> type and
    /// execute a query.
    /// </summary>
    internal interface IQueryExecutor<in TNativeConnection>
    {
        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <param name="connection">The native connection.</param>
        /// <param name="query">The prepared query to execute.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A complete data reader which will contain the data.</returns>
        ITabularDataReader ExecuteQueryReader(TNativeConnection connection, PreparedQuery query, CancellationToken cancellationToken);
    }
}
