using System.Collections.Generic;
using System.Linq;
using Composite.Data.CompositeClient;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.Adapters.Composite.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Composite.Library
{
    using DataRow = System.Data.DataRow;

    /// <summary>
    /// Lists the content of a Data Virtualization (Composite) server for the library through the
    /// ADO.NET provider: the databases at the top, then their catalogs, schemas and tables.
    /// </summary>
    internal sealed class AdoNetAdapterLibraryLoader : IAdapterLibraryLoader
    {
        private const string CatalogAttribute = "Catalog";
        private const string SchemaAttribute = "Schema";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(AdoNetAdapterLibraryLoader));

        private readonly CompositeConnectionInformation connectionInfo;
        private readonly SearchMode searchMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdoNetAdapterLibraryLoader"/> class.
        /// </summary>
        /// <param name="connectionInfo">The server and the credentials to connect with.</param>
        /// <param name="searchMode">What a search looks through.</param>
        public AdoNetAdapterLibraryLoader(CompositeConnectionInformation connectionInfo, SearchMode searchMode)
        {
            this.connectionInfo = connectionInfo;
            this.searchMode = searchMode;
        }

        /// <summary>
        /// Gets the databases of the server.
        /// </summary>
        public IEnumerable<AdapterLibraryItem> GetRoots()
        {
            DataAdapterMethodError error = new CompositeConnectionHandler(this.connectionInfo.ConnectionString).ConnectAndGetDatabaseNames(out List<string> databases);
            if (error != null)
            {
                throw error.Exception();
            }

            return databases.Select(DatabaseItem).ToList();
        }

        /// <summary>
        /// Gets the catalogs of a database, the schemas of a catalog or the tables of a schema.
        /// </summary>
        public IEnumerable<AdapterLibraryItem> GetChildrenOf(AdapterLibraryItemInfo item)
        {
            string database = item.Attributes[CompositeAdapterLibrary.DatabaseAttribute];
            List<(string Catalog, string Schema, string Table)> tables = this.LoadTables(database);

            if (item.TypeName == CompositeAdapterLibraryItemTypes.DatabaseFolder.Name)
            {
                return tables.Select(t => t.Catalog).Distinct().OrderBy(c => c).Select(c => CatalogItem(database, c)).ToList();
            }

            if (item.TypeName == CompositeAdapterLibraryItemTypes.CatalogFolder.Name)
            {
                string catalog = item.Attributes[CatalogAttribute];
                return tables.Where(t => t.Catalog == catalog).Select(t => t.Schema).Distinct().OrderBy(s => s)
                    .Select(s => SchemaItem(database, catalog, s)).ToList();
            }

            if (item.TypeName == CompositeAdapterLibraryItemTypes.SchemaFolder.Name)
            {
                string catalog = item.Attributes[CatalogAttribute];
                string schema = item.Attributes[SchemaAttribute];
                return tables.Where(t => t.Catalog == catalog && t.Schema == schema).OrderBy(t => t.Table)
                    .Select(t => TableItem(database, t.Catalog, t.Schema, t.Table)).ToList();
            }

            // Tables have no children.
            return Enumerable.Empty<AdapterLibraryItem>();
        }

        /// <summary>
        /// Finds the databases (unless only tables are searched) and the tables that match the
        /// expression; with <see cref="SearchMode.None"/> nothing is searched.
        /// </summary>
        public IEnumerable<AdapterLibraryItem> Search(AdapterLibrarySearchExpression expression)
        {
            if (this.searchMode == SearchMode.None)
            {
                return Enumerable.Empty<AdapterLibraryItem>();
            }

            var result = new List<AdapterLibraryItem>();
            foreach (AdapterLibraryItem databaseItem in this.GetRoots())
            {
                if (this.searchMode == SearchMode.Full && expression.Matches(databaseItem))
                {
                    result.Add(databaseItem);
                }

                string database = databaseItem.Attributes[CompositeAdapterLibrary.DatabaseAttribute];
                result.AddRange(this.LoadTables(database)
                    .Select(t => TableItem(database, t.Catalog, t.Schema, t.Table))
                    .Where(expression.Matches));
            }

            return result;
        }

        /// <summary>
        /// Gets the folders above an item, the database first.
        /// </summary>
        public IEnumerable<AdapterLibraryItem> GetAncestorsOf(AdapterLibraryItemInfo item)
        {
            var ancestors = new List<AdapterLibraryItem>();
            string database = item.Attributes[CompositeAdapterLibrary.DatabaseAttribute];
            if (item.TypeName == CompositeAdapterLibraryItemTypes.DatabaseFolder.Name)
            {
                return ancestors;
            }

            ancestors.Add(DatabaseItem(database));
            if (item.TypeName == CompositeAdapterLibraryItemTypes.CatalogFolder.Name)
            {
                return ancestors;
            }

            string catalog = item.Attributes[CatalogAttribute];
            ancestors.Add(CatalogItem(database, catalog));
            if (item.TypeName == CompositeAdapterLibraryItemTypes.SchemaFolder.Name)
            {
                return ancestors;
            }

            ancestors.Add(SchemaItem(database, catalog, item.Attributes[SchemaAttribute]));
            return ancestors;
        }

        /// <summary>
        /// Gets the server and the place of an item, for its details pane.
        /// </summary>
        public IEnumerable<LocalizedKeyValuePair> GetDetails(AdapterLibraryItemInfo item)
        {
            var details = new List<LocalizedKeyValuePair>
            {
                new LocalizedKeyValuePair(Resources.DataSourceNameDetailsLabel, this.connectionInfo.DataSource),
                new LocalizedKeyValuePair(Resources.Database, item.Attributes[CompositeAdapterLibrary.DatabaseAttribute]),
            };
            if (item.Attributes.TryGetValue(CatalogAttribute, out string catalog))
            {
                details.Add(new LocalizedKeyValuePair(Resources.CatalogNameDetailsLabel, catalog));
            }

            if (item.Attributes.TryGetValue(SchemaAttribute, out string schema))
            {
                details.Add(new LocalizedKeyValuePair(Resources.SchemaNameDetailsLabel, schema));
            }

            return details;
        }

        private List<(string Catalog, string Schema, string Table)> LoadTables(string database)
        {
            CompositeConnectionInformation databaseInfo = CompositeConnectionInformation.Create(
                this.connectionInfo.DataSource,
                this.connectionInfo.AuthenticationMethod,
                this.connectionInfo.Encrypt,
                this.connectionInfo.Spn,
                this.connectionInfo.Issuer,
                this.connectionInfo.Scope,
                this.connectionInfo.Domain,
                this.connectionInfo.Credentials,
                database,
                this.connectionInfo.ConnectTimeout,
                this.connectionInfo.RequestTimeout,
                this.connectionInfo.ForceCaseInsensitive);

            var handler = new CompositeConnectionHandler(databaseInfo.ConnectionString);
            using (CompositeConnection connection = handler.OpenConnection())
            {
                DataAdapterMethodError error = MetadataLoader.GetMetadata(connection, "Tables", out System.Data.DataTable metadata, Logger);
                if (error != null)
                {
                    throw error.Exception();
                }

                return metadata.Rows.Cast<DataRow>()
                    .Select(row => ((row["TABLE_CATALOG"] as string) ?? string.Empty, (row["TABLE_SCHEMA"] as string) ?? string.Empty, (string)row["TABLE_NAME"]))
                    .ToList();
            }
        }

        private static AdapterLibraryItem DatabaseItem(string database)
        {
            return AdapterLibraryItem.Create("database/" + database, database)
                .Type(CompositeAdapterLibraryItemTypes.DatabaseFolder)
                .Attributes(new Dictionary<string, string> { [CompositeAdapterLibrary.DatabaseAttribute] = database });
        }

        private static AdapterLibraryItem CatalogItem(string database, string catalog)
        {
            return AdapterLibraryItem.Create("database/" + database + "/" + catalog, catalog)
                .ParentPath("/" + database)
                .Type(CompositeAdapterLibraryItemTypes.CatalogFolder)
                .Attributes(new Dictionary<string, string> { [CompositeAdapterLibrary.DatabaseAttribute] = database, [CatalogAttribute] = catalog });
        }

        private static AdapterLibraryItem SchemaItem(string database, string catalog, string schema)
        {
            return AdapterLibraryItem.Create("database/" + database + "/" + catalog + "/" + schema, schema)
                .ParentPath("/" + database + "/" + catalog)
                .Type(CompositeAdapterLibraryItemTypes.SchemaFolder)
                .Attributes(new Dictionary<string, string> { [CompositeAdapterLibrary.DatabaseAttribute] = database, [CatalogAttribute] = catalog, [SchemaAttribute] = schema });
        }

        private static AdapterLibraryItem TableItem(string database, string catalog, string schema, string table)
        {
            // The table name is the one that the adapter's identifier factory gives the table, so
            // that the opened connection adds the same table.
            string tableName = new CompositeIdentifierFactory().CreateTableIdentifier(catalog, schema, table).Name;
            return AdapterLibraryItem.Create("database/" + database + "/" + catalog + "/" + schema + "/" + table, table)
                .ParentPath("/" + database + "/" + catalog + "/" + schema)
                .Type(CompositeAdapterLibraryItemTypes.DataTable)
                .Attributes(new Dictionary<string, string>
                {
                    [CompositeAdapterLibrary.DatabaseAttribute] = database,
                    [CatalogAttribute] = catalog,
                    [SchemaAttribute] = schema,
                    [CompositeAdapterLibrary.TableNameAttribute] = tableName,
                });
        }
    }
}
