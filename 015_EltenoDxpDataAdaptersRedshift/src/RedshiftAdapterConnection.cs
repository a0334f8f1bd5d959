/*
 * Connects to Redshift on top of the PostgreSQL base connection and adds catalog-qualified table
 * identifiers, so cross-database, Spectrum (external) and datashare tables can be told apart. Each
 * identifier is created by CreateTableIdentifierWithCatalog and carries CATALOG_NAME and
 * SCHEMA_NAME attributes, and optionally TABLE_TYPE and DATABASE_TYPE. GetTableColumnsList reads
 * those attributes to send each table to one of three column queries, and GetTableKey reads them
 * to match columns to tables. Constraint metadata comes back as ordinal-position arrays, which are
 * resolved against those column lists into column names. Every query formatter receives the query
 * tag that the constructor builds once from the client product version.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;	

using Newtonsoft.Json;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Redshift.Transformers;
using Elteno.Dxp.Data.Adapters.Redshift.Types;

namespace Elteno.Dxp.Data.Adapters.Redshift {
    using DataRow = System.Data.DataRow;
    using DataTable = System.Data.DataTable;

    internal sealed class RedshiftAdapterConnection : PostgreSqlBaseAdapterConnection {

        /// <summary>
        /// Built once per connection and passed as a string to every RedshiftQueryFormatter, both
        /// the default one and the per-query one.
        /// </summary>
        private readonly RedshiftQueryTag queryTag;

        public RedshiftAdapterConnection(RedshiftAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials) : base(adapter, executionContext, credentials) {
            IClientInformationService clientInformationService = ExecutionContext.GetService<IClientInformationService>();
            queryTag = new RedshiftQueryTag(clientInformationService.ProductVersion);
        }

        protected override DataAdapterTypeIdentifier TypeIdentifier {
            get { return RedshiftAdapterFactory.TypeIdSingleton; }
        }

        // The fastest implementation in an experiment with four different methods.
        // The row number is not calculated but can be used if GetCountFilter is modified to be taken into account.
        protected override string ZeroRowFilterString {
            // The condition never holds, so a query using this filter returns the result's column
            // shape with no rows.
            get { return "WHERE EXISTS (SELECT 1 WHERE 1 = 0)"; }
        }

        /// <summary>
        /// Because this is false, ParseDataRow yields no columns for a nested-type column, so such
        /// columns are left out of the metadata.
        /// </summary>
        private static bool EnableNestedTypes {
            // Nested types are still in experimental stage and aren't fully supported
            get { return false; }
        }

        /// <summary>
        /// Procedure rows use the inherited three-argument overload, which takes the type name and
        /// no catalog. All other rows get a catalog-qualified identifier, without TABLE_TYPE or
        /// DATABASE_TYPE attributes.
        /// </summary>
        protected override TableIdentifier CreateTableIdentifier(DataRow dataRow) {
            // Procedures are just listed but the metadata is incomplete, therefore, they are not handled like other tables.
            if ((string) dataRow["TYPE_NAME"] == "PROCEDURE") {
                // Call the base method in PostgreSql.
                return CreateTableIdentifier((string) dataRow["TABLE_SCHEMA"], (string) dataRow["TABLE_NAME"], (string) dataRow["TYPE_NAME"]);
            }

            // Supports cross-database queries and datasharing.
            return CreateTableIdentifierWithCatalog((string) dataRow["TABLE_CATALOG"], (string) dataRow["TABLE_SCHEMA"], (string) dataRow["TABLE_NAME"]);
        }

        /// <summary>
        /// Splits the selection by attributes and runs a separate column query for each kind. A
        /// table without TABLE_TYPE or DATABASE_TYPE counts as regular. A table marked both
        /// external and shared goes into the Spectrum list and the datashare list, but not the
        /// regular one.
        /// </summary>
        protected override IList<PostgreSqlBaseColumn> GetTableColumnsList(IEnumerable<TableIdentifier> tableSelection) {
            bool IsDataShareTable(TableIdentifier tableIdentifier) {
                return tableIdentifier.Attributes.TryGetValue("DATABASE_TYPE", out string dbType) && "SHARED".Equals(dbType, StringComparison.OrdinalIgnoreCase);
            }

            bool IsExternalTable(TableIdentifier tableIdentifier) {
                return tableIdentifier.Attributes.TryGetValue("TABLE_TYPE", out string tableType) && "EXTERNAL TABLE".Equals(tableType, StringComparison.OrdinalIgnoreCase);
            }

            bool IsRegularTable(TableIdentifier tableIdentifier) {
                return !IsDataShareTable(tableIdentifier) && !IsExternalTable(tableIdentifier);
            }

            // Materialized once so the three Where passes don't each enumerate the caller's
            // sequence.
            List<TableIdentifier> allTables = tableSelection.ToList();
            List<TableIdentifier> regularTables = allTables.Where(IsRegularTable).ToList();
            List<TableIdentifier> spectrumTables = allTables.Where(IsExternalTable).ToList();
            List<TableIdentifier> dataSharedTables = allTables.Where(IsDataShareTable).ToList();

            // The result lists regular columns first, then Spectrum columns, then datashare
            // columns.
            return GetRegularTableColumns(regularTables)
                .Concat(GetSpectrumTableColumns(spectrumTables))
                .Concat(GetDataShareColumns(dataSharedTables)).ToList();
        }

        /// <summary>
        /// Loads the constraint rows for the selected tables and keeps only those of the requested
        /// type, such as "f". It then replaces the raw ordinal arrays in each constraint with pairs
        /// of column names.
        /// </summary>
        protected override IList<PostgreSqlBaseConstraint> GetTableConstraintsList(IEnumerable<TableIdentifier> tableSelection, string constraintType) {
            // Enumerated by both BuildQueryString and GetTableColumnsList below, so it is turned
            // into a list only when it isn't already a read-only list.
            tableSelection = tableSelection as IReadOnlyList<TableIdentifier> ?? tableSelection.ToList();

            string query = RedshiftAdapter.LoadResource("GetTableConstraints.sql");
            query = BuildQueryString(query, tableSelection);

            DataTable dataTable;
            // Uses a separate ODBC connection built from ConnectionString, closed as soon as the
            // rows are read.
            using (OdbcConnection connection = new OdbcConnection(this.ConnectionString)) {
                connection.Open();
                dataTable = GetDataTable(connection, query, "constraints");
            }

            List<PostgreSqlBaseConstraint> constraintsList = dataTable.Rows.Cast<DataRow>()
                .Select(dataRow => {
                    TableIdentifier constraintName = CreateTableIdentifierWithCatalog((string) dataRow["catalog_name"], (string) dataRow["constraint_schema"], (string) dataRow["constraint_name"]);
                    TableIdentifier tableName = CreateTableIdentifierWithCatalog((string) dataRow["catalog_name"], (string) dataRow["table_schema"], (string) dataRow["table_name"]);
                    TableIdentifier relatedTable = dataRow.IsNull("related_table") ? null : CreateTableIdentifierWithCatalog((string) dataRow["related_catalog"], (string) dataRow["related_schema"], (string) dataRow["related_table"]);
                    // For now the pair holds the raw conkey and confkey array texts; the loop
                    // below reads them back as ForeignKeyColumn and PrimaryKeyColumn and then
                    // clears them.
                    var constraintColumns = new List<PostgreSqlBaseColumnPair> {
                        new PostgreSqlBaseColumnPair((string) dataRow["conkey"], dataRow.IsNull("confkey") ? null : (string) dataRow["confkey"])
                    };
                    return new PostgreSqlBaseConstraint(constraintName, (string) dataRow["constraint_type"], tableName, relatedTable, constraintColumns);
                })
                .Where(c => c.ConstraintType.Equals(constraintType, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // The columns of the selected tables, used to resolve each constraint's own ordinals.
            IList<PostgreSqlBaseColumn> tableColumnsList = GetTableColumnsList(tableSelection);

            // Cache of referenced-table columns, keyed by the (catalog, schema, name) tuple from
            // GetTableKey.
            var primaryKeyColumn = new Dictionary<(string, string, string), IList<PostgreSqlBaseColumn>>();
            foreach (PostgreSqlBaseConstraint constraint in constraintsList) {
                IList<PostgreSqlBaseColumn> columnList = tableColumnsList;
                if (constraintType.Equals("f", StringComparison.OrdinalIgnoreCase)) {
                    // Caches the referenced table's columns by catalog, schema and table name, so
                    // several foreign keys that point to one table trigger only one metadata query.
                    if (!primaryKeyColumn.TryGetValue(GetTableKey(constraint.PrimaryKeyTable), out IList<PostgreSqlBaseColumn> pkTableColumns)) {
                        pkTableColumns = GetTableColumnsList(new TableIdentifier[] {constraint.PrimaryKeyTable});
                        primaryKeyColumn[GetTableKey(constraint.PrimaryKeyTable)] = pkTableColumns;
                    }

                    // The referenced table's columns come first in the combined list, ahead of the
                    // selected tables' columns.
                    columnList = pkTableColumns.Concat(tableColumnsList).ToList();
                }

                string foreignKey = constraint.Columns[0].ForeignKeyColumn;
                string primaryKey = constraint.Columns[0].PrimaryKeyColumn;

                // Each constraint holds exactly one raw pair at this point, so clearing it leaves
                // only the resolved pairs added below.
                constraint.Columns.Clear();

                // Strips the surrounding braces and splits on commas. For example, "{1,3}" becomes
                // "1,3" and then [1, 3]. An empty or null confkey gives a null array.
                int[] conkeyArray = foreignKey.Substring(1, foreignKey.Length - 2).Split(',').Select(m => int.Parse(m, CultureInfo.InvariantCulture)).ToArray();
                int[] confkeyArray = !String.IsNullOrEmpty(primaryKey) ? primaryKey.Substring(1, primaryKey.Length - 2).Split(',').Select(m => int.Parse(m, CultureInfo.InvariantCulture)).ToArray() : null;

                // Pairs conkey[i] with confkey[i] by index. When confkey is shorter or missing,
                // the second column is null.
                for (int index = 0; index < conkeyArray.Length; index++) {
                    // Matches on catalog, schema, table name and ordinal position.
                    PostgreSqlBaseColumn firstColumn = columnList.FirstOrDefault(m => GetTableKey(m.Owner).Equals(GetTableKey(constraint.ForeignKeyTable)) && m.OrdinalPosition == conkeyArray[index]);
                    PostgreSqlBaseColumn secondColumn = confkeyArray != null && confkeyArray.Length > index ?
                        columnList.FirstOrDefault(m => GetTableKey(m.Owner).Equals(GetTableKey(constraint.PrimaryKeyTable)) && m.OrdinalPosition == confkeyArray[index])
                        : null;

                    // Skips an ordinal whose column isn't found. For foreign keys it also skips a
                    // referenced column that isn't found. Other constraint types keep the pair
                    // with an empty second name.
                    if (firstColumn == null || (secondColumn == null && constraint.ConstraintType.Equals("f", StringComparison.OrdinalIgnoreCase))) {
                        continue;
                    }

                    string firstColumnName = firstColumn.ColumnName;
                    string secondColumnName = secondColumn != null ? secondColumn.ColumnName : string.Empty;

                    constraint.Columns.Add(new PostgreSqlBaseColumnPair(firstColumnName, secondColumnName));
                }
            }

            return constraintsList;
        }

        /// <summary>
        /// Missing attributes leave null parts in the key. Tuple equality compares the three
        /// strings ordinally, so keys match only when catalog, schema and name are all equal.
        /// </summary>
        private static (string, string, string) GetTableKey(TableIdentifier table) {
            table.Attributes.TryGetValue("CATALOG_NAME", out string catalog);
            table.Attributes.TryGetValue("SCHEMA_NAME", out string schema);
            return (catalog, schema, table.Name);
        }

        /// <summary>
        /// This formatter has no schema and no parameters, and its nested-path dictionary is empty.
        /// </summary>
        protected override PostgreSqlBaseQueryFormatter GetDefaultQueryFormatter() {
            return new RedshiftQueryFormatter(null, null, new Dictionary<string, RedshiftPath>(), queryTag.ToString());
        }

        protected override SqlQuery TransformQuery(SqlQuery query) {
            // Transform query for nested types
            return RedshiftQueryTransformer.Transform(query);
        }

        protected override string FormatQuery(SqlQuery query, AdapterDataSchema schema, out Dictionary<string, SqlConstantValue> parameters) {
            // Collect all nested tables and their Redshift paths used later in QueryFormatter
            IReadOnlyDictionary<string, RedshiftPath> tableDictionary = RedshiftNestedTablesCollector.GetTableDictionary(query);
            // Create query formatter that understands the special external type and path nuances
            var queryFormatter = new RedshiftQueryFormatter(schema.DataSchema, query.Parameters, tableDictionary, queryTag.ToString());
            // Call common formatter
            return FormatQuery(query, queryFormatter, out parameters);
        }

        /// <summary>
        /// Loads a collection of information about all the tables.
        /// </summary>
        /// <param name="connection">The connection to use.</param>
        /// <returns>A list of all the tables.</returns>
        protected override IEnumerable<TableIdentifier> GetTablesCore(OdbcConnection connection) {
            // Materializes the projected identifiers, so the caller receives a list and not a
            // deferred projection over the table rows.
            return GetAllTables(connection).ToList();
        }

        /// <summary>
        /// Yields one column per row for primitive types. A nested type would yield one column per
        /// leaf path, but with EnableNestedTypes false it yields none. The string casts throw if a
        /// name or type field is DBNull.
        /// </summary>
        protected override IEnumerable<PostgreSqlBaseColumn> ParseDataRow(DataRow dataRow) {
            var dbTypeString = (string) dataRow["type_name"];
            var catalogName = (string) dataRow["table_catalog"];
            var schemaName = (string) dataRow["table_schema"];
            var tableName = (string) dataRow["table_name"];
            string columnName = (string) dataRow["column_name"];
            // Unboxing requires ordinal_position to arrive as a 32-bit integer; any other numeric
            // type throws InvalidCastException.
            int columnNum = (int) dataRow["ordinal_position"];

            // Nested column
            if (RedshiftDataTypeParser.IsNested(dbTypeString)) {
                // Doesn't ingest nested types without the function activated
                if (!EnableNestedTypes) {
                    yield break;
                }

                // Return a variable number of columns based on the nested type depth
                // struct<a:int, b:struct<c:bigint, d:text>>
                // nested.type.a, nested.type.b.c, nested.type.b.d
                var parsedTypes = RedshiftDataTypeParser.ParseRedshiftType(dbTypeString, columnName);
                foreach (RedshiftBaseDataType baseDataType in parsedTypes) {
                    yield return new PostgreSqlBaseColumn(
                        owner: CreateTableIdentifierWithCatalog(catalogName, schemaName, tableName),
                        columnName: baseDataType.Path.FullyQualifiedString,
                        columnType: baseDataType.ExternalType,
                        numericPrecision: baseDataType.Precision ?? 0,
                        numericScale: baseDataType.Scale ?? 0,
                        dateTimePrecision: null,
                        ordinalPosition: columnNum,
                        attributes: new Dictionary<string, string> {
                            // Path info needed later on to translate to query
                            { "Path", JsonConvert.SerializeObject(baseDataType.Path) }
                        }
                    );
                }

                yield break;
            }

            // Regular primitive column (+dimension parsing)
            var (typeName, precision, scale) = ParseNamePrecisionAndScale(dataRow);

            yield return new PostgreSqlBaseColumn(
                owner: CreateTableIdentifierWithCatalog(catalogName, schemaName, tableName),
                columnName: columnName,
                columnType: typeName,
                numericPrecision: precision,
                numericScale: scale,
                dateTimePrecision: null,
                ordinalPosition: columnNum
            );
        }

        // Copied and slightly adapted to allow external and shared tables and
        // also collect additional information in attributes to help distinguish between tables.
        private static IEnumerable<TableIdentifier> GetAllTables(OdbcConnection connection) {
            // DATABASE_NAME, TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE and DATABASE_TYPE are all cast
            // directly to string, so each must be non-null in every row.
            string query = RedshiftAdapter.LoadResource("GetAllTables.sql");
            return GetDataTable(connection, query, "tables")
                .Rows.Cast<DataRow>()
                .Select(dataRow => {
                        // Previously with only 3 parameters. Now added catalog level and type (external and shared)
                        return CreateTableIdentifierWithCatalog(
                            (string) dataRow["DATABASE_NAME"]
                            , (string) dataRow["TABLE_SCHEMA"]
                            , (string) dataRow["TABLE_NAME"]
                            , (string) dataRow["TABLE_TYPE"]
                            , (string) dataRow["DATABASE_TYPE"]);
                    }
                );
        }

        /// <summary>
        /// Precision or scale found in the type name wins. Only a missing value falls back to the
        /// numeric_precision or numeric_scale column, and one still missing becomes 0. For example,
        /// (name, null, null) with 18 and DBNull in the row gives (name, 18, 0).
        /// </summary>
        private static (string name, int precision, int scale) ParseNamePrecisionAndScale(DataRow dataRow) {
            (string name, int? precision, int? scale) = ExternalTypeParser.Parse((string) dataRow["type_name"]);
            // Some files contained non standard patterns found no simple fix. This function adds robustness.
            precision = precision ?? CastDataItem<int?>(dataRow["numeric_precision"]);
            scale = scale ?? CastDataItem<int?>(dataRow["numeric_scale"]);
            return (name, precision ?? 0, scale ?? 0);
        }

        /// <summary>
        /// Returns the default for null or DBNull; otherwise it unboxes, which throws if the boxed
        /// type differs from T's underlying type, for example a short read as int?.
        /// </summary>
        private static T CastDataItem<T>(object item, T defaultValue = default(T)) => item is null || item is DBNull ? defaultValue : (T) item;

        /// <summary>
        /// Doubles every '#' in each part before joining the parts with a single '#', so the unique
        /// name can't be ambiguous. For example, "dev", "a#b" and "t" give "dev#a##b#t". A null
        /// part becomes empty in the unique name but stays null in the attributes.
        /// </summary>
        private static TableIdentifier CreateTableIdentifierWithCatalog(string catalogName, string schemaName, string tableName, string tableType = null, string databaseType = null) {
            // Replace '#' with '##' in tableName and create unique table tableIdentifier
            string uniqueTable = Strings.ReplaceOrdinal(catalogName ?? string.Empty, "#", "##") + "#" +
                                 Strings.ReplaceOrdinal(schemaName ?? string.Empty, "#", "##") + "#" +
                                 Strings.ReplaceOrdinal(tableName ?? string.Empty, "#", "##");

            var attributes = new Dictionary<string, string> {
                // Add catalog name (same as database name) and schema name as generic attributes
                { "CATALOG_NAME", catalogName },
                { "SCHEMA_NAME", schemaName }
            };
            // TABLE_TYPE and DATABASE_TYPE are added only when given; GetTableColumnsList treats
            // identifiers lacking them as regular tables.
            if (tableType != null) {
                attributes.Add("TABLE_TYPE", tableType);
            }

            if (databaseType != null) {
                attributes.Add("DATABASE_TYPE", databaseType);
            }

            // The third argument joins catalog and schema with a dot; a null part adds nothing to
            // the concatenation.
            TableIdentifier result = new TableIdentifier(uniqueTable, tableName, catalogName + "." + schemaName, attributes);
            return result;
        }

        private IEnumerable<PostgreSqlBaseColumn> GetDataShareColumns(IReadOnlyCollection<TableIdentifier> tableIdentifiers) {
            if (tableIdentifiers.Count == 0) {
                // Return empty collection when there are no data share tables, so that union operator won't fail
                return new List<PostgreSqlBaseColumn>();
            }

            string query = RedshiftAdapter.LoadResource("GetDataShareTableColumns.sql");
            query = BuildQueryString(query, tableIdentifiers);

            // Calls the inherited overload that takes the finished query string, not this class's
            // override that takes table identifiers.
            return GetTableColumnsList(query);
        }

        private IEnumerable<PostgreSqlBaseColumn> GetRegularTableColumns(IReadOnlyCollection<TableIdentifier> tableIdentifiers) {
            if (tableIdentifiers.Count == 0) {
                // Return empty collection when there are no regular tables, so that union operator won't fail
                return new List<PostgreSqlBaseColumn>();
            }

            string query = RedshiftAdapter.LoadResource("GetRegularTableColumns.sql");
            return GetTableColumnsList(BuildQueryString(query, tableIdentifiers));
        }

        /// <summary>
        /// Unlike the other two kinds, Spectrum rows are read on a dedicated connection and parsed
        /// here through ParseDataRow.
        /// </summary>
        private IEnumerable<PostgreSqlBaseColumn> GetSpectrumTableColumns(IReadOnlyCollection<TableIdentifier> tableIdentifiers) {
            if (tableIdentifiers.Count == 0) {
                return new List<PostgreSqlBaseColumn>();
            }

            string query = RedshiftAdapter.LoadResource("GetSpectrumTableColumns.sql");
            query = BuildQueryString(query, tableIdentifiers);

            DataTable dataTable;
            using (OdbcConnection connection = new OdbcConnection(this.ConnectionString)) {
                connection.Open();
                dataTable = GetDataTable(connection, query, "columns");
            }

            // Deferred, but it enumerates the already filled DataTable, so the closed connection
            // doesn't matter; GetTableColumnsList's ToList runs the parse.
            return dataTable.Rows.Cast<DataRow>().SelectMany(ParseDataRow);
        }
    }

}
