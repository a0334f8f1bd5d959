using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Lists all tables from the driver's catalog function, filtered, each with ODBC metadata and a
    /// unique id, grouped by catalog and schema.
    /// </summary>
    internal class CatalogBasedTableProvider : ITableProvider
    {
        private readonly UniqueNameProvider nameProvider;
        private readonly IConnectionProvider connectionProvider;
        private readonly ITableFilter tableFilter;

        public CatalogBasedTableProvider(IConnectionProvider connectionProvider, UniqueNameProvider nameProvider, ITableFilter tableFilter)
        {
            this.connectionProvider = connectionProvider;
            this.nameProvider = nameProvider;
            this.tableFilter = tableFilter;
        }
        
        /// <summary>
        /// Returns an error and leaves tables null when the connection cannot be opened; otherwise
        /// returns null with the table list, which may be empty.
        /// </summary>
        public DataAdapterMethodError GetTables(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            tables = null;

            TablesResultSet.Table[] tableMetadata;
            var error = connectionProvider.OpenConnection<Connection100>(out var conn);
            // The connection is disposed even on the error path, so conn is wrapped in using
            // before error is checked.
            using (conn)
            {
                if (error != null)
                {
                    return error;
                }

                // Null qualifier, owner, name and types ask the driver for every table; filtering
                // happens here instead.
                tableMetadata = conn.TablesX(catalogName: null, schemaName: null, tableName: null, tableType: null).Tables.Where(table => tableFilter.ShouldPassFilter(table.Catalog, table.Schema, table.Name, table.Type)).ToArray();
            }

            var result = new List<TableIdentifier>();
            foreach (var table in tableMetadata)
            {
                var metadata = new Dictionary<string, string>
                {
                    { "ODBC.SchemaName", table.Schema },
                    { "ODBC.TableName", table.Name },
                    { "ODBC.TableCatalog", table.Catalog },
                    { "ODBC.TableType", table.Type },
                };
                
                // The unique id combines catalog, schema and name, so tables sharing a name in
                // different schemas stay distinct.
                var id = nameProvider.UniqueTableName(table.Catalog, table.Schema, table.Name);
                var group = DisplayGroupSelector.GroupOnCatalogAndSchema(metadata);
                var tableId = new TableIdentifier(id, table.Name, group, metadata);
                result.Add(tableId);
            }

            tables = result;
            return null;
        }
    }
}
