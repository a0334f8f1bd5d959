namespace Elteno.Dxp.Data.Adapters.Odbc {
    /// <summary>
    /// Filters tables and views, since SQLTables may return many kinds of objects
    /// </summary>
    internal interface ITableFilter {
        /// <summary>
        /// When called by <see cref="IOdbcDataAdapter.GetTables"/>, this method is called for all tables found.
        /// If this method returns false, the table will not be returned to Elteno.
        /// </summary>
        /// <param name="catalogName">The name of the table catalog, or null if not applicable</param>
        /// <param name="schemaName">The name of the table schema, or null if not applicable</param>
        /// <param name="tableName">The name of the table or view</param>
        /// <param name="tableType">The type of the table or view, reported by the driver as a string.</param>
        /// <returns>True if the table should be returned, otherwise false</returns>
        bool ShouldPassFilter(string catalogName, string schemaName, string tableName, string tableType);
    }
}
