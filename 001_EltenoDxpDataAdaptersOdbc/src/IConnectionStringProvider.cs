namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Provides an ODBC connection string for ODBC connections
    /// </summary>
    internal interface IConnectionStringProvider {
        /// <summary>
        /// Returns an ODBC connection string
        /// </summary>
        /// <returns>A connection string</returns>
        string GetConnectionString();
    }
}
