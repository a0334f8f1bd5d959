using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Provider interface providing functionality to open ODBC connections
    /// </summary>
    internal interface IConnectionProvider {
        /// <summary>
        /// Opens a new ODBC connection using the connection string provider set
        /// </summary>
        /// <typeparam name="TConnection">The connection type</typeparam>
        /// <param name="connection">The opened connection</param>
        /// <returns><see cref="DataAdapterMethodError.None"/> if successful, otherwise an error</returns>
        DataAdapterMethodError OpenConnection<TConnection>(out TConnection connection) where TConnection : ConnectionBase;
    }
}
