namespace Elteno.Dxp.Data.Adapters.Composite
{
    /// <summary>
    /// A Composite name seen from a target table reference perspective.
    /// </summary>
    internal sealed class CompositeQualifiedTableName
    {
        /// <summary>
        /// Holds the three parts as given; none is checked for null or empty.
        /// </summary>
        public CompositeQualifiedTableName(string catalogName, string schemaName, string tableName)
        {
            this.CatalogName = catalogName;
            this.SchemaName = schemaName;
            this.TableName = tableName;
        }

        public string CatalogName { get; }

        public string SchemaName { get; }

        public string TableName { get; }
    }
}
