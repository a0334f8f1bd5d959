namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Stores custom attributes.
    /// </summary>
    internal class CustomAttributes
    {
        /// <summary>
        /// The schema name attribute key.
        /// </summary>
        internal const string SchemaNameAttributeKey = "ODBC.SchemaName";

        /// <summary>
        /// The table name attribute key.
        /// </summary>
        internal const string TableNameAttributeKey = "ODBC.TableName";

        /// <summary>
        /// The table catalog attribute key.
        /// </summary>
        internal const string TableCatalogAttributeKey = "ODBC.TableCatalog";

        /// <summary>
        /// The table type attribute key.
        /// </summary>
        internal const string TableTypeAttributeKey = "ODBC.TableType";

        /// <summary>
        /// The procedure type attribute key.
        /// </summary>
        internal const string ProcedureTypeAttributeKey = "ODBC.ProcedureType";

        /// <summary>
        /// The unique table type attribute key.
        /// </summary>
        internal const string UniqueTableTypeAttributeKey = "ODBC.UniqueTableName";

        /// <summary>
        /// The external type code attribute key.
        /// </summary>
        internal const string ExternalTypeCodeAttributeKey = "ODBC.TypeCode";

        /// <summary>
        /// The search pattern column attribute key.
        /// </summary>
        internal const string SearchableColumnAttributeKey = "ODBC.Searchable";

        /// <summary>
        /// The attribute name for IsStoredProcedure
        /// </summary>
        internal const string IsStoredProcedureAttributeName = "IsStoredProcedure";
    }
}
