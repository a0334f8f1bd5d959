namespace Elteno.Dxp.Data.Adapters.Redshift
{
    /// <summary>
    /// Attribute keys for GetObjectDefinition
    /// </summary>
    internal static class TableAttributeKey
    {
        /// <summary>
        /// Catalog name
        /// </summary>
        public const string CatalogName = "CATALOG_NAME";

        /// <summary>
        /// Schema name
        /// </summary>
        public const string SchemaName = "SCHEMA_NAME";

        /// <summary>
        /// Type of the table. It should be one of "Table", "View" or "External Table"
        /// </summary>
        public const string TableType = "TABLE_TYPE";

        /// <summary>
        /// Database type should be one of "LOCAL" or "SHARED"
        /// </summary>
        public const string DatabaseType = "DATABASE_TYPE";
    }
}
