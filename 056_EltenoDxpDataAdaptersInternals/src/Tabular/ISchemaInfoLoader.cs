using System.Threading;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    /// <summary>
    /// A class to load schema information.
    /// </summary>
    /// <typeparam name="TNativeConnection">The native connection type that the loader will use.</typeparam>
    internal interface ISchemaInfoLoader<in TNativeConnection>
    {
        /// <summary>
        /// Gets a value indicating whether this instance requires a connection to operate.
        /// </summary>
        bool RequiresConnection { get; }

        /// <summary>
        /// Gets the adapter schema information.
        /// </summary>
        /// <param name="connection">The connection to use.</param>
        /// <param name="dataSchema">A data schema to use.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        AdapterSchemaInfo GetAdapterSchemaInfo(TNativeConnection connection, DataSchema dataSchema, CancellationToken cancellationToken);
    }
}
