/*
 * Reads relational metadata from a HANA database over ODBC and caches it per loader instance. The
 * metadata covers tables, views, calculation views, table functions and procedures with a table
 * output, together with their columns, parameters, primary keys, foreign keys and CDS
 * associations. Acquire hands out pooled instances keyed by adapter, credentials and query hints,
 * so the caches are shared by every caller with the same key. ListRelationalTables fills
 * dictionaries keyed by the unique schema/object name, and the Load methods read them to pick the
 * catalog view to query before writing tables, columns, constraints, parameters and relations into
 * a MutableDataSchema. Most load paths first check IsInitNeeded and run the listing themselves, so
 * they can be called without a prior listing. Populate then maps each table of a finished
 * DataSchema back to its database schema, name and parameters in a HanaAdapterSchemaInfo.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    using DataRow = System.Data.DataRow;
    using DataTable = System.Data.DataTable;

    /// <summary>
    /// Provides means for retrieving and accessing metadata related objects in a SAP HANA database.
    /// </summary>
    internal sealed class RelationalMetadataLoader : MetadataLoaderBase
    {
        /// <summary>
        /// The cache key prefix for loaders of this type.
        /// </summary>
        private static readonly string CacheKeyPrefix = typeof(RelationalMetadataLoader).FullName;

        /// <summary>
        /// The Logger that is to be used by all objects of this type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RelationalMetadataLoader));
        
        /// <summary>
        /// Schema names kept out of the listing queries unless system schemas are requested. Each
        /// name is wrapped in single quotes and the results are joined with ", " into a SQL IN
        /// list. The row/join view query uses the list without _SYS_BIC, so plain views in that
        /// schema stay listed even when system schemas are excluded.
        /// </summary>
        private static readonly ReadOnlyCollection<string> SystemSchemas = new ReadOnlyCollection<string>(new List<string>
        {
            "HANA_XS_BASE", "HDI_ADMIN_USER", "HDI_BROKER_CONTROLLER", "SAP_REST_API", "SAP_XS_LM", "SAP_XS_LM_PE", "SAP_XS_USAGE", "SYS", "SYSTEM", "SYS_DATABASES",
            "SYS_XS_HANA_BROKER", "SYS_XS_INSTANCE_MANAGER_ADMIN_USER", "SYS_XS_INSTANCE_MANAGER_BROKER_USER", "SYS_XS_RUNTIME", "SYS_XS_SBSS", "SYS_XS_SYSTEMDB_INFO",
            "SYS_XS_UAA", "SYS_XS_UAA_SEC", "UIS", "XSA_ADMIN", "_SYS_AFL", "_SYS_BI", "_SYS_BIC", "_SYS_DI", "_SYS_LDB", "_SYS_REPO", "_SYS_RT", "_SYS_SECURITY",
            "_SYS_SQL_ANALYZER", "_SYS_STATISTICS", "_SYS_TASK", "_SYS_TELEMETRY", "_SYS_XB", "_SYS_XS", "_SYS_AUDIT", "_SYS_DATAPROV", "_SYS_EPM", "_SYS_XS-ENGINE", "SAP_HANA_ADMIN"
        });

        /// <summary>
        /// Maps a HANA type name to its numeric type id. It is filled on the first function or
        /// procedure load by InitDataTypeIdMap and only used for the DATA_TYPE_ID attribute of
        /// inline return-table columns. It is refilled whenever it is still empty, so a failed read
        /// is retried on the next load.
        /// </summary>
        private readonly Dictionary<string, short> dataTypeIdMap = new Dictionary<string, short>();
        /// <summary>
        /// Primary keys keyed by the unique schema/table name. LoadPrimaryKeyMetadata fills it,
        /// LoadTableMetadata and the association code read it, and entries persist across calls for
        /// the life of the pooled loader.
        /// </summary>
        private readonly Dictionary<string, PrimaryKeyInformation> primaryKeys = new Dictionary<string, PrimaryKeyInformation>();
        /// <summary>
        /// Views found by ListRelationalTables, keyed by the unique schema/view name. Plain
        /// row/join views and calculation views share this dictionary; the constructor used decides
        /// IsCalculationView. Parameters are appended later by LoadParameters.
        /// </summary>
        private readonly Dictionary<string, ViewInformation> viewInformation = new Dictionary<string, ViewInformation>();
        /// <summary>
        /// Tables found by ListRelationalTables, keyed by the unique schema/table name. Together
        /// with viewInformation it decides IsInitNeeded, and FindUsedRelationsRecursive uses it to
        /// decide which objects count as tables when walking foreign keys.
        /// </summary>
        private readonly Dictionary<string, TableInformation> tableInformation = new Dictionary<string, TableInformation>();
        /// <summary>
        /// Table functions that passed validation in ListFunctions, keyed by unique schema/function
        /// name. Entries are overwritten on each listing, and invalid ones are removed before the
        /// listing returns.
        /// </summary>
        private readonly Dictionary<string, FunctionInformation> functionInformation = new Dictionary<string, FunctionInformation>();

        /// <summary>
        /// Procedures that passed validation in ListStoredProcedures, keyed by unique
        /// schema/procedure name. Each remaining entry has a non-null OutParameter, which
        /// LoadProcedureMetadata and Populate rely on.
        /// </summary>
        private readonly Dictionary<string, StoredProcedureInformation> storedProcedureInformation =
            new Dictionary<string, StoredProcedureInformation>();

        /// <summary>
        /// Initializes a new instance of the RelationalMetadataLoader class.
        /// </summary>
        /// <param name="adapter">The adapter in use</param>
        /// <param name="metadataQueryHints">The query hints used for the metadata queries</param>
        private RelationalMetadataLoader(HanaAdapter adapter, string metadataQueryHints)
            : base(adapter)
        {
            // The hints are passed only to the four listing queries in ListRelationalTables. Every
            // other query in this class passes null.
            this.MetadataQueryHints = metadataQueryHints;
        }
       
        /// <summary>
        /// Also part of the pool key in Acquire, so loaders with different hints never share
        /// caches.
        /// </summary>
        public string MetadataQueryHints { get; }

        /// <summary>
        /// Retrieves whether a metadata loader for a specified connection string supports metadata related objects.
        /// </summary>
        /// <param name="adapter">The adapter in use</param>
        /// <param name="metadataQueryHints">A string with query hints used for all queries against the HANA client. To use several hints separate them with / e.g. 'NO_CACHE/MODEL(HEX)'</param>
        /// <param name="productInformation"></param>
        /// <param name="credentials"></param>
        /// <returns>An instance of a metadata loader</returns>
        public static RelationalMetadataLoader Acquire(HanaAdapter adapter, string metadataQueryHints, IClientInformationService productInformation, AdapterCredentialsValue credentials)
        {
            // The key combines the type prefix, adapter, product information, credentials and
            // hints. A change in any of them yields a separate loader with separate caches.
            var key = MetadataLoadersPool.CreateKey(CacheKeyPrefix, adapter, productInformation, credentials, metadataQueryHints);
            // The pool returns the stored base-class instance or null, and the cast assumes keys
            // with this prefix only ever hold RelationalMetadataLoader objects.
            var loader = (RelationalMetadataLoader)MetadataLoadersPool.Find(key);

            // A pooled loader is returned with whatever its dictionaries already hold, so later
            // loads can skip the listing queries.
            if (loader != null)
            {
                // use this loader
                return loader;
            }

            // no loader available create a new one
            loader = new RelationalMetadataLoader(adapter, metadataQueryHints);
            // The new loader is registered before it is returned, so the next Acquire with the
            // same key gets this instance and its caches.
            MetadataLoadersPool.Add(key, loader);
            return loader;
        }

        /// <summary>
        /// Informs the metadata loader that its currently not used.
        /// </summary>
        public void Idle()
        {
            // Hands the instance back to the pool as unused; its dictionaries are not touched
            // here.
            MetadataLoadersPool.Idle(this);
        }

        /// <summary>
        /// Removes this metadata loader.
        /// </summary>
        public void Remove()
        {
            // Takes the instance out of the pool, so the next Acquire for its key builds a fresh
            // loader with empty caches.
            MetadataLoadersPool.Remove(this);
        }

        /// <summary>
        /// True only while both the table and the view caches are empty. Function and procedure
        /// entries do not count, so a database that lists only functions or procedures is listed
        /// again on each check.
        /// </summary>
        private bool IsInitNeeded => !tableInformation.Any() && !viewInformation.Any() && !tableInformation.Any();

        /// <summary>
        /// Retrieves a list of read-only identifiers for the available tables in the data source.
        /// </summary>
        /// <param name="connection">An open connection to the data source</param>
        /// <param name="includeSystemSchema">True to include system tables in the list otherwise false</param>
        /// <param name="cancellationToken">The cancellationToken to use.</param>
        /// <param name="availableTables">The identifiers for the (non system) tables found.</param>
        public void ListRelationalTables(OdbcConnection connection, bool includeSystemSchema, CancellationToken cancellationToken, out ICollection<TableIdentifier> availableTables)
        {
            // Held at false, so the format slot for VI.DEFINITION stays empty. Every
            // ViewInformation gets an empty Definition, and the DEFINITION attribute copied to
            // table schemas is empty.
            bool userHaveCreateAnyPermission = false;
            // Held at false, so no COMMENTS column is selected. Table and plain view descriptions
            // are empty, and calculation views get a description only from the cube DESCRIPTION
            // column.
            bool includeComments = false;
            // Entries are appended in query order: tables, row/join views, calculation views not
            // already listed, valid functions, then valid procedures.
            availableTables = new LinkedList<TableIdentifier>();
            // One Guid is passed to every query run by this listing, including those in
            // ListFunctions and ListStoredProcedures.
            var identifier = Guid.NewGuid();
            // Produces a list such as 'HANA_XS_BASE', 'HDI_ADMIN_USER', … for a NOT IN filter on
            // tables.
            string systemSchemasSet = string.Join(", ", SystemSchemas.Select(x => string.Format(CultureInfo.InvariantCulture, "'{0}'", x)));
            // The same list without _SYS_BIC, used to filter row/join views.
            string nonInternalSchemasSet = string.Join(", ", SystemSchemas.Where(x => !"_SYS_BIC".Equals(x, StringComparison.Ordinal)).Select(x => string.Format(CultureInfo.InvariantCulture, "'{0}'", x)));

            // Only schemas with HAS_PRIVILEGES = 'TRUE' are joined in. When system schemas are
            // included, slot {1} is empty and Trim removes the trailing space left behind. Errors
            // from this query propagate to the caller.
            var dt = ExecuteQuery(
                string.Format(
                CultureInfo.InvariantCulture,
                "SELECT TB.SCHEMA_NAME, TB.TABLE_NAME,{0} TB.IS_COLUMN_TABLE, TB.TABLE_TYPE FROM TABLES TB INNER JOIN (SELECT SCHEMA_NAME, HAS_PRIVILEGES FROM SCHEMAS WHERE HAS_PRIVILEGES = 'TRUE') SC ON TB.SCHEMA_NAME = SC.SCHEMA_NAME {1}",
                includeComments ? " TB.COMMENTS," : string.Empty,
                includeSystemSchema ? string.Empty : string.Format(CultureInfo.InvariantCulture, "WHERE TB.SCHEMA_NAME NOT IN ({0})", systemSchemasSet))
                .Trim(), connection, identifier, Logger, cancellationToken, MetadataQueryHints);
            // Each table row updates tableInformation and adds one identifier. A later row with
            // the same unique name replaces the cache entry, but both identifiers stay in the
            // list.
            foreach (DataRow row in dt.Rows)
            {
                var schemaName = ToStringValue(row["SCHEMA_NAME"]);
                var tableName = ToStringValue(row["TABLE_NAME"]);
                // This unique name is the key for every cache and for TableIdentifier.Name;
                // LoadMetadata and Populate look objects up by it.
                var name = CommonMethods.CreateInvariantUniqueName(schemaName, tableName);

                // The HanaTableType attribute keeps the raw TABLE_TYPE text. "Type" = "TABLE" is
                // what LoadMetadata switches on and what LoadPrimaryForeignKeyMetadata filters by.
                var attributes = new Dictionary<string, string> { { HanaTableType, ToStringValue(row["TABLE_TYPE"]) }, { "Type", "TABLE" } };
                var tableType = ToStringValue(row["TABLE_TYPE"]).Trim();
                // Any value other than a case-insensitive TRUE after trimming, including an empty
                // one, marks the table as a row table.
                var isColumnTable = ToStringValue(row["IS_COLUMN_TABLE"]).Trim()
                    .Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                var description = includeComments ? ToStringValue(row["COMMENTS"]).Trim() : string.Empty;

                // The cache copy carries the trimmed table type used for the TABLE_TYPE schema
                // attribute.
                tableInformation[name] = new TableInformation(tableName, schemaName, isColumnTable, tableType, description);
                // The display name and group use the raw cell values cast with "as string", so a
                // non-string cell gives null rather than the ToStringValue result.
                availableTables.Add(new TableIdentifier(name, row["TABLE_NAME"] as string, row["SCHEMA_NAME"] as string, attributes));
            }

            // Views
            string sqlQuery = string.Format(
            CultureInfo.InvariantCulture,
            "SELECT VI.SCHEMA_NAME, VI.VIEW_NAME,{0}{1} VI.IS_COLUMN_VIEW, VI.HAS_PARAMETERS, VI.VIEW_TYPE FROM VIEWS VI INNER JOIN (SELECT SCHEMA_NAME FROM SCHEMAS WHERE HAS_PRIVILEGES = 'TRUE') SC ON VI.SCHEMA_NAME = SC.SCHEMA_NAME WHERE VI.IS_VALID = 'TRUE' AND VI.VIEW_TYPE IN ('ROW', 'JOIN') {2}",
            userHaveCreateAnyPermission ? " VI.DEFINITION," : string.Empty,
            includeComments ? " VI.COMMENTS," : string.Empty,
            includeSystemSchema ? string.Empty : string.Format(CultureInfo.InvariantCulture, "AND VI.SCHEMA_NAME NOT IN ({0})", nonInternalSchemasSet)
            ).Trim();
            // The first view query reads only valid ROW and JOIN views and asks for
            // HAS_PARAMETERS; calculation views are read by a separate query further down.
            DataTable viewTable;
            try
            {
                // Any OdbcException here, whatever its cause, triggers the fallback query below.
                viewTable = ExecuteQuery(sqlQuery, connection, identifier, Logger, cancellationToken, MetadataQueryHints);
            }
            catch (OdbcException ex)
            {
                // this is probably an old database, the has parameters column isn't available.

                if (Logger.IsDebugEnabled)
                {
                    // The exception is logged only at debug level and is otherwise swallowed.
                    Logger.Debug("Loading views from an old system. Changes the query", ex);
                }

                // The fallback query is the same apart from dropping VI.HAS_PARAMETERS and
                // selecting two unused schema columns. If it also fails, its exception propagates.
                sqlQuery = string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT VI.SCHEMA_NAME, VI.VIEW_NAME,{0}{1} VI.IS_COLUMN_VIEW, VI.VIEW_TYPE FROM VIEWS VI INNER JOIN (SELECT SCHEMA_NAME, SCHEMA_OWNER, HAS_PRIVILEGES FROM SCHEMAS WHERE HAS_PRIVILEGES = 'TRUE') SC ON VI.SCHEMA_NAME = SC.SCHEMA_NAME WHERE VI.IS_VALID = 'TRUE' AND VI.VIEW_TYPE IN ('ROW', 'JOIN') {2}",
                    userHaveCreateAnyPermission ? " VI.DEFINITION," : string.Empty,
                    includeComments ? " VI.COMMENTS," : string.Empty,
                    includeSystemSchema ? string.Empty : string.Format(CultureInfo.InvariantCulture, "AND VI.SCHEMA_NAME NOT IN ({0})", nonInternalSchemasSet)
                    ).Trim();

                // This result has no HAS_PARAMETERS column, so the check below reads as false for
                // every view.
                viewTable = ExecuteQuery(sqlQuery, connection, identifier, Logger, cancellationToken, MetadataQueryHints);
            }

            // Records every row/join view name so the calculation-view pass does not list the same
            // object a second time.
            var addedViews = new HashSet<string>();
            // True only when the first query succeeded, which keeps the row lookup below from
            // touching a column that is not there.
            bool hasParametersColumn = viewTable.Columns.Contains("HAS_PARAMETERS"); // some old systems doesn't contain this column

            foreach (DataRow row in viewTable.Rows)
            {
                var schemaName = ToStringValue(row["SCHEMA_NAME"]);
                var viewName = ToStringValue(row["VIEW_NAME"]);
                var name = CommonMethods.CreateInvariantUniqueName(schemaName, viewName);

                var attributes = new Dictionary<string, string> { { HanaTableType, ToStringValue(row["VIEW_TYPE"]) }, { "Type", "VIEW" } };
                var type = ToStringValue(row["VIEW_TYPE"]).Trim();
                var isColumnView = ToStringValue(row["IS_COLUMN_VIEW"]).Trim()
                    .Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                var definition = userHaveCreateAnyPermission ? ToStringValue(row["DEFINITION"]).Trim() : string.Empty;
                var description = includeComments ? ToStringValue(row["COMMENTS"]).Trim() : string.Empty;

                // The short-circuit means row["HAS_PARAMETERS"] is read only when the column
                // exists. A view with parameters later gets its VIEW_PARAMETERS rows read by
                // LoadParameters and is mapped with function-call syntax by Populate.
                var hasParameters = hasParametersColumn && ToStringValue(row["HAS_PARAMETERS"]).Trim().Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                // The plain-view constructor sets IsCalculationView to false and leaves the
                // catalog and cube names empty.
                viewInformation[name] = new ViewInformation(viewName, schemaName, isColumnView, type, definition, description, hasParameters);
                availableTables.Add(new TableIdentifier(name, row["VIEW_NAME"] as string, row["SCHEMA_NAME"] as string, attributes));
                // The name is recorded even when it repeats, so the HashSet holds each name once.
                addedViews.Add(name);
            }

            // Calculation views come only from views that also appear as internal cubes in
            // _SYS_BI.BIMC_ALL_AUTHORIZED_CUBES. This query applies no schema privilege join and
            // no system schema filter, whatever includeSystemSchema is.
            sqlQuery = "SELECT VI.SCHEMA_NAME, VI.VIEW_NAME," + (userHaveCreateAnyPermission ? " VI.DEFINITION," : string.Empty) + (includeComments ? " VI.COMMENTS," : string.Empty)
                       + " VI.IS_COLUMN_VIEW, VI.VIEW_TYPE, AC.CATALOG_NAME, AC.CUBE_NAME, AC.CUBE_TYPE, AC.DESCRIPTION FROM VIEWS VI INNER JOIN (SELECT CATALOG_NAME, SCHEMA_NAME, VIEW_NAME, CUBE_NAME, CUBE_TYPE, DESCRIPTION, " +
                       "HIERARCHIES_SQL_ENABLED FROM _SYS_BI.BIMC_ALL_AUTHORIZED_CUBES " +
                       "WHERE INTERNAL_CUBE=1) AC ON VI.SCHEMA_NAME = AC.SCHEMA_NAME AND VI.VIEW_NAME = AC.VIEW_NAME WHERE VI.IS_VALID = 'TRUE' AND VI.VIEW_TYPE IN ('CALC')";
            // Failures of this query are not caught and abort the whole listing, including
            // functions and procedures.
            dt = ExecuteQuery(sqlQuery, connection, identifier, Logger, cancellationToken, MetadataQueryHints);

            foreach (DataRow row in dt.Rows)
            {
                // CUBE_TYPE becomes the CalcViewType attribute; a blank value is reported as
                // STANDARD.
                var calcViewType = ToStringValue(row["CUBE_TYPE"]).Trim();
                if (string.IsNullOrEmpty(calcViewType))
                {
                    calcViewType = "STANDARD";
                }

                var schemaName = ToStringValue(row["SCHEMA_NAME"]);
                var viewName = ToStringValue(row["VIEW_NAME"]);
                var name = CommonMethods.CreateInvariantUniqueName(schemaName, viewName);

                // The HanaTableType marker "*STD_OR_DIM_CALC*" replaces the raw view type for
                // every calculation view.
                var attributes = new Dictionary<string, string>
                                 {
                                     { HanaTableType, "*STD_OR_DIM_CALC*" },
                                     { "Type", "VIEW" }, { "CalcViewType", calcViewType }
                                 };

                // Views already taken from the row/join query are skipped. Several cube rows for
                // the same view are not caught by this check because the set is not updated here.
                if (!addedViews.Contains(name))
                {
                    // A standard calculation view in _SYS_BI has not been added
                    var type = ToStringValue(row["VIEW_TYPE"]).Trim();
                    var catalogName = ToStringValue(row["CATALOG_NAME"]);
                    var cubeName = ToStringValue(row["CUBE_NAME"]);
                    var isColumnView = ToStringValue(row["IS_COLUMN_VIEW"]).Trim()
                        .Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                    var definition = userHaveCreateAnyPermission ? ToStringValue(row["DEFINITION"]).Trim() : string.Empty;
                    // The cube DESCRIPTION is preferred. It becomes the table display name in
                    // LoadTableMetadata when display names are requested for calculation views.
                    var description = ToStringValue(row["DESCRIPTION"]).Trim();
                    if (string.IsNullOrEmpty(description))
                    {
                        // With includeComments false this always leaves an empty description.
                        description = includeComments ? ToStringValue(row["COMMENTS"]).Trim() : string.Empty;
                    }
                    // The calculation-view constructor sets IsCalculationView true and
                    // HasParameters false. It keeps the catalog and cube names that
                    // LoadHierarchies and LoadVariables need later.
                    viewInformation[name] = new ViewInformation(viewName, schemaName, isColumnView, type, definition, description, catalogName, cubeName);
                    availableTables.Add(new TableIdentifier(name, row["VIEW_NAME"] as string, row["SCHEMA_NAME"] as string, attributes));
                }
            }

            // ListFunctions refills functionInformation and drops invalid functions. Every
            // remaining entry is listed, including entries kept from an earlier listing.
            ListFunctions(connection, includeSystemSchema, identifier, cancellationToken);
            foreach (var tableInfo in functionInformation)
            {
                // Functions get the marker "*FUNCTION*" and "Type" = "FUNCTION", which routes them
                // to LoadFunctionMetadata.
                var attributes = new Dictionary<string, string> { { HanaTableType, "*FUNCTION*" }, { "Type", "FUNCTION" } };
                availableTables.Add(new TableIdentifier(tableInfo.Key, tableInfo.Value.FunctionName, tableInfo.Value.SchemaName, attributes));
            }

            // ListStoredProcedures keeps only procedures with exactly one table-typed OUT
            // parameter and otherwise valid parameters.
            ListStoredProcedures(connection, includeSystemSchema, identifier, cancellationToken);
            foreach (var pair in storedProcedureInformation)
            {
                // Procedures get "Type" = "PROCEDURE", which routes them to LoadProcedureMetadata.
                var attributes = new Dictionary<string, string> { { HanaTableType, "*PROCEDURE*" }, { "Type", "PROCEDURE" } };
                availableTables.Add(new TableIdentifier(pair.Key, pair.Value.ProcedureName, pair.Value.SchemaName, attributes));
            }
        }


        /// <summary>
        /// Call to load metadata for a given metadata name.
        /// </summary>
        /// <param name="connection">An open connection to the data source</param>
        /// <param name="table">The identifier for the requested table or view. This should be retrieved earlier using <see cref="ListRelationalTables"/></param>
        /// <param name="useDisplayNamesForCalcViews">True to use DisplayNames from calculation/dimension views as DisplayName for columns and tables instead of ColumnNames and TableNames</param>
        /// <param name="dataSchema">The schema to amend the metadata with</param>
        /// <param name="cancellation">The cancellationToken to use.</param>
        public void LoadMetadata(OdbcConnection connection, TableIdentifier table, bool useDisplayNamesForCalcViews, MutableDataSchema dataSchema, CancellationToken cancellation)
        {
            var identifier = Guid.NewGuid();

            // The indexer throws KeyNotFoundException when the identifier has no "Type" attribute.
            // A Type other than the four handled values does nothing.
            switch (table.Attributes["Type"])
            {
                case "TABLE":
                case "VIEW":
                {
                    // Tables and views share one path; LoadTableMetadata decides between them from
                    // the caches.
                    LoadTableMetadata(connection, table, useDisplayNamesForCalcViews, dataSchema, identifier, cancellation);
                    break;
                }
                case "FUNCTION":
                {
                    // The function must still be in functionInformation, or the lookup in
                    // LoadFunctionMetadata throws.
                    LoadFunctionMetadata(connection, table, dataSchema, identifier, cancellation);
                    break;
                }
                case "PROCEDURE":
                {
                    // The procedure must still be in storedProcedureInformation, or the lookup in
                    // LoadProcedureMetadata throws.
                    LoadProcedureMetadata(connection, table, dataSchema, identifier, cancellation);
                    break;
                }
            }
        }

        /// <summary>
        /// Call to load primary key metadata for a given name.
        /// </summary>
        /// <param name="connection">An open connection to the data source</param>
        /// <param name="tables">List of TableIdentifier for the requested tables or views.</param>
        /// <param name="recursive">Indicates if the load is recursive or only on the provided table</param>
        /// <param name="cancellationToken">The cancellationToken to use.</param>
        public void LoadPrimaryKeyMetadata(OdbcConnection connection, IEnumerable<TableIdentifier> tables, bool recursive, CancellationToken cancellationToken)
        {
            // One Guid is shared by both key queries of this call.
            var identifier = Guid.NewGuid();

            // The sequence is materialised once, because it is counted, grouped and formatted into
            // SQL more than once.
            var requestedTables = tables.ToList();
            // An empty request returns before any SQL is built, which keeps
            // BuildRelationsWhereClause from ever being called with no tables.
            if (!requestedTables.Any())
            {
                // Nothing to do
                return;
            }

            // The filter is the fragment from BuildRelationsWhereClause qualified with "C". In
            // recursive mode a single table widens it to the whole schema.
            var table = ExecuteQuery(CreatePrimaryKeySql(requestedTables, recursive), connection, identifier, Logger, cancellationToken, null);

            // Rows are grouped by constraint, schema and table, and each group becomes one key.
            // Columns are ordered by POSITION, then name: rows (ID, 2) and (TENANT, 1) give
            // [TENANT, ID]. The casts expect non-null values, with POSITION as a 16-bit integer.
            foreach (var primaryKey in table.Rows.Cast<DataRow>()
                .GroupBy(dataRow => new {
                    ConstraintName = (string) dataRow["CONSTRAINT_NAME"],
                    SchemaName = (string) dataRow["SCHEMA_NAME"],
                    TableName = (string) dataRow["TABLE_NAME"] })
                .Select(group => new PrimaryKeyInformation(group.Key.ConstraintName, group.Key.TableName, group.Key.SchemaName,
                    group.OrderBy(dataRow => (short) dataRow["POSITION"])
                        .ThenBy(dataRow => (string) dataRow["COLUMN_NAME"])
                        .Select(dataRow => (string) dataRow["COLUMN_NAME"]).ToList())).ToList())
            {
                // Results from this query always overwrite the cached key for the table.
                var key = CommonMethods.CreateInvariantUniqueName(primaryKey.SchemaName, primaryKey.TableName);
                primaryKeys[key] = primaryKey;
            }

            // The primary key could be missing: Try the old way.
            foreach (var primaryKey in MetadataLoaderBase.ExecuteQuery(CreateOldPrimaryKeySql(requestedTables, recursive), connection, identifier, Logger, cancellationToken, null)
                .Rows.Cast<DataRow>()
                .GroupBy(dataRow => new { ConstraintName = (string) dataRow["INDEX_NAME"],
                    SchemaName = (string) dataRow["SCHEMA_NAME"],
                    TableName = (string) dataRow["TABLE_NAME"]
                })
                .Select(group => new PrimaryKeyInformation(group.Key.ConstraintName, group.Key.TableName, group.Key.SchemaName,
                    group.OrderBy(dataRow => (short) dataRow["POSITION"])
                        .ThenBy(dataRow => (string) dataRow["COLUMN_NAME"])
                        .Select(dataRow => (string) dataRow["COLUMN_NAME"]).ToList())).ToList())
            {
                // The fallback query groups by INDEX_NAME over primary and unique keys, with the
                // same column ordering as above.
                string key = CommonMethods.CreateInvariantUniqueName(primaryKey.SchemaName, primaryKey.TableName);
                // An entry from the first query, or from an earlier group of this loop, is kept.
                // With several unique indexes on one table, only the first group enumerated is
                // stored.
                if (primaryKeys.TryGetValue(key, out var _))
                {
                    continue;
                }
                primaryKeys[key] = primaryKey;
                if (Logger.IsDebugEnabled)
                {
                    // Logs which tables had their key taken from the fallback query.
                    Logger.Debug(string.Format(CultureInfo.InvariantCulture,"The primary key for '{0}'.'{1} was retrieved the old way", primaryKey.SchemaName, primaryKey.TableName));
                }
            }
        }

        /// <summary>
        /// Call to load primary foreign key metadata for a given name.
        /// </summary>
        /// <param name="connection">An open connection to the data source</param>
        /// <param name="tables">List of TableIdentifier for the requested tables or views.</param>
        /// <param name="recursive">Indicates if the load is recursive or only on the provided table</param>
        /// <param name="dataSchema">The schema to amend the metadata with</param>
        /// <param name="useDisplayNamesForCalcViews">Indicates if display name should be used</param>
        /// <param name="cancellationToken">The cancellationToken to use.</param>
        public void LoadPrimaryForeignKeyMetadata(OdbcConnection connection, IEnumerable<TableIdentifier> tables, 
            bool recursive, MutableDataSchema dataSchema, bool useDisplayNamesForCalcViews, CancellationToken cancellationToken)
        {
            // One Guid is shared by every query in this call, including recursive association and
            // table loads.
            Guid identifier = Guid.NewGuid();

            // Only identifiers whose Type is exactly "TABLE" take part. Views, functions and
            // procedures in the request are ignored.
            List<TableIdentifier> tablesToLoad = tables.Where(x => x.Attributes.TryGetValue("Type", out var type) && @"TABLE".Equals(type, StringComparison.Ordinal)).ToList();
            // Returns before any query is run, which also keeps BuildRelationsWhereClause from
            // getting an empty list below.
            if (!tablesToLoad.Any())
            {
                // Nothing to do
                return;
            }

            // The table cache must be filled before LoadTableMetadata and
            // FindUsedRelationsRecursive can resolve names.
            if (IsInitNeeded)
            {
                ICollection<TableIdentifier> availableTables;
                // Only the side effect of filling the caches is needed; the identifier list is
                // discarded.
                ListRelationalTables(connection, ConnectionSettings.IsIncludeSystem, cancellationToken, out availableTables);
            }

            foreach (TableIdentifier tableToLoad in tablesToLoad)
            {
                // Adds every requested table, with columns and primary key, to the schema before
                // associations and foreign keys are resolved against it.
                LoadTableMetadata(connection, tableToLoad, useDisplayNamesForCalcViews, dataSchema, identifier, cancellationToken);
            }

            // Collects the column pairs of every CDS association added below, so foreign keys with
            // the same columns can be skipped later.
            var associationsContainer = new AssociationsManager();
            // Shared by all the HandleAssociations calls of this request, so a table reached
            // through several paths is processed once.
            var visitedTables = new HashSet<string>();

            foreach (TableIdentifier table in tablesToLoad)
            {
                // Adds CDS associations as relations, following them to target tables when
                // recursive is true.
                HandleAssociations(table, useDisplayNamesForCalcViews, recursive, visitedTables, dataSchema, 
                    associationsContainer, connection, identifier, cancellationToken);
            }

            // Load foreign keys
            var foreignKeys = MetadataLoaderBase.ExecuteQuery(
                    CreateOldPrimaryForeignKeySql(tablesToLoad, recursive),
                    connection, identifier, Logger, cancellationToken, null)
                .Rows.Cast<DataRow>()
                .GroupBy(dataRow =>
                    new
                    {
                        PrimaryConstraintName = (string) dataRow["PRIMARY_CONSTRAINT_NAME"],
                        ForeignConstraintName = (string) dataRow["FOREIGN_CONSTRAINT_NAME"],
                        PrimarySchemaName = (string) dataRow["PRIMARY_SCHEMA_NAME"],
                        PrimaryTableName = (string) dataRow["PRIMARY_TABLE_NAME"],
                        ForeignSchemaName = (string) dataRow["FOREIGN_SCHEMA_NAME"],
                        ForeignTableName = (string) dataRow["FOREIGN_TABLE_NAME"]
                    })
                .Select(group =>
                    new
                    {
                        group.Key.PrimaryConstraintName, group.Key.ForeignConstraintName,
                        group.Key.PrimarySchemaName, group.Key.PrimaryTableName,
                        group.Key.ForeignSchemaName, group.Key.ForeignTableName,
                        Columns = group.OrderBy(dataRow => (string) dataRow["PRIMARY_COLUMN_NAME"]).Select(dataRow =>
                            new
                            {
                                PrimaryColumn = (string) dataRow["PRIMARY_COLUMN_NAME"],
                                ForeignColumn = (string) dataRow["FOREIGN_COLUMN_NAME"]
                            })
                    }).ToList();

            // foreignKeys holds one entry per foreign-key constraint, with column pairs ordered by
            // primary column name. Each is reduced here to table names and a relation name built
            // from the foreign table's unique name and the primary table's. Two constraints
            // between the same pair of tables therefore share one name.
            var relationsTupleList = foreignKeys.Select(x =>
            {
                string primaryTableName = CommonMethods.CreateInvariantUniqueName(x.PrimarySchemaName, x.PrimaryTableName);
                string foreignTableName = CommonMethods.CreateInvariantUniqueName(x.ForeignSchemaName, x.ForeignTableName);
                // This relation name is also the one checked in allRelationsUsed and the one given
                // to AddRelation below.
                string constraintName = CommonMethods.CreateInvariantUniqueName(foreignTableName, primaryTableName);

                return new RelationInformation(primaryTableName, foreignTableName, constraintName);
            }).ToList();

            // Names of relations reachable from the requested tables by walking from foreign
            // tables to primary tables.
            var allRelationsUsed = new HashSet<string>();
            // Filled by FindUsedRelationsRecursive with every table it reaches, each added once.
            var temp = new List<TableIdentifier>();

            // Each requested table starts its own walk with a fresh visited set. For relations A→B
            // and B→C, starting at A yields both relation names and puts A, B and C in temp.
            foreach (var allRelations in tablesToLoad.Select(table => FindUsedRelationsRecursive(table.Name, relationsTupleList, temp)))
            {
                allRelations.ToList().ForEach(x => allRelationsUsed.Add(x.Key));
            }

            // Only reached tables without a cached key are queried. When every key is cached, the
            // list is empty and LoadPrimaryKeyMetadata returns at once.
            List<TableIdentifier> tableIdentifiersToReload = temp.Where(n => !primaryKeys.ContainsKey(n.Name)).ToList();
            LoadPrimaryKeyMetadata(connection, tableIdentifiersToReload, false, cancellationToken);

            // Relations are added only for constraints reached by the walk above.
            foreach (var fk in foreignKeys)
            {
                string primaryTableName = CommonMethods.CreateInvariantUniqueName(fk.PrimarySchemaName, fk.PrimaryTableName);
                string foreignTableName = CommonMethods.CreateInvariantUniqueName(fk.ForeignSchemaName, fk.ForeignTableName);
                string constraintName = CommonMethods.CreateInvariantUniqueName(foreignTableName, primaryTableName);

                if (allRelationsUsed.Contains(constraintName))
                {
                    // A table may already be in the schema from the requested list or from
                    // association handling.
                    var primaryTable = dataSchema.Tables.FirstOrDefault(x => x.Name == primaryTableName);
                    var foreignTable = dataSchema.Tables.FirstOrDefault(x => x.Name == foreignTableName);

                    if (primaryTable == null)
                    {
                        LoadTableMetadata(connection, new TableIdentifier(primaryTableName, fk.PrimaryTableName, fk.PrimarySchemaName), 
                            useDisplayNamesForCalcViews, dataSchema, identifier, cancellationToken);
                        // LoadTableMetadata adds the table under primaryTableName or throws first,
                        // so First finds it.
                        primaryTable = dataSchema.Tables.First(x => x.Name == primaryTableName);
                    }

                    if (foreignTable == null)
                    {
                        LoadTableMetadata(connection, new TableIdentifier(foreignTableName, fk.ForeignTableName, fk.ForeignSchemaName), 
                            useDisplayNamesForCalcViews, dataSchema, identifier, cancellationToken);
                        // Same as for the primary side; a view or unknown object makes
                        // LoadTableMetadata throw ArgumentException.
                        foreignTable = dataSchema.Tables.First(x => x.Name == foreignTableName);
                    }
                    
                    // Every group holds at least one row, so fk.Columns is never empty. The
                    // relation is skipped only when each pair matches a recorded association.
                    if (fk.Columns.All(columnPair => associationsContainer.Contains(primaryTableName, foreignTableName, 
                        columnPair.PrimaryColumn, columnPair.ForeignColumn)))
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("Relation " + constraintName + 
                                         " has the same definition as an association. It's discarded.");
                        }

                        continue;
                    }

                    // The relation is added before its columns are checked, so it must be removed
                    // again if a column is missing.
                    var relation = dataSchema.AddRelation(constraintName, primaryTable, foreignTable);

                    foreach (var columnPair in fk.Columns)
                    {
                        // SingleOrDefault throws if the table schema holds two columns with the
                        // same name.
                        var primaryColumn = primaryTable.Columns.SingleOrDefault(c => c.Name == columnPair.PrimaryColumn);
                        var foreignColumn = foreignTable.Columns.SingleOrDefault(c => c.Name == columnPair.ForeignColumn);

                        if (primaryColumn == null || foreignColumn == null)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat(CultureInfo.InvariantCulture, "Not adding relation {0} to schema for SAP HANA. Column(s) not found.", constraintName);
                            }
                            // A missing column, for example one excluded for an unsupported type,
                            // drops the whole relation. The break stops adding pairs to it.
                            dataSchema.Relations.Remove(relation);
                            break;
                        }

                        // The pairs are added in the primary-column-name order set by the grouping
                        // above.
                        relation.AddColumnPair(primaryColumn, foreignColumn);
                    }
                }
            }
        }

        /// <summary>
        /// Adds needed metadata to the supplied data schema.
        /// </summary>
        /// <param name="metadata">The schema information to populate with mappings and metadata</param>
        /// <param name="dataSchema">The data schema whose tables are described</param>
        /// <param name="connectionString">A connection string</param>
        /// <param name="connectionTimeout">The preferred connection timeout</param>
        /// <param name="useDisplayNamesForCalcViews">True to use DisplayNames from calculation/dimension views as DisplayName for columns and tables instead of ColumnNames and TableNames</param>
        /// <param name="cancellationToken">The cancellationToken to use.</param>
        public bool Populate(HanaAdapterSchemaInfo metadata, DataSchema dataSchema, string connectionString,
            int? connectionTimeout, bool useDisplayNamesForCalcViews, CancellationToken cancellationToken)
        {
            // Ensure the required data is available.
            if (IsInitNeeded)
            {
                // A connection is opened here only when the caches are empty, and it is disposed
                // at the end of the block.
                using (var connection = new OdbcConnection(connectionString))
                {
                    if (connectionTimeout.HasValue)
                    {
                        // Applied before Open, since ConnectionTimeout governs opening the
                        // connection.
                        connection.ConnectionTimeout = connectionTimeout.Value;
                    }
                    connection.Open();
                    ICollection<TableIdentifier> availableTables;
                    // Refills the caches for this instance, using the connection settings for
                    // system schemas.
                    ListRelationalTables(connection, ConnectionSettings.IsIncludeSystem, cancellationToken, out availableTables);
                    // A scratch schema: LoadMetadata is run only for its side effects on the
                    // caches, such as view parameters from LoadParameters. The tables added to it
                    // are then discarded.
                    MutableDataSchema mutableDataSchema = new MutableDataSchema();
                    // ToDictionary throws ArgumentException if two listed identifiers share a
                    // name.
                    var identifiers = availableTables.ToDictionary(ti => ti.Name);
                    foreach (DataTableSchema table in dataSchema.Tables)
                    {
                        // The indexer throws KeyNotFoundException for a schema table that the
                        // fresh listing did not return.
                        var identifier = identifiers[table.Name];
                        LoadMetadata(connection, identifier, useDisplayNamesForCalcViews, mutableDataSchema, cancellationToken);
                    }
                }
            }

            foreach (DataTableSchema table in dataSchema.Tables)
            {
                // The schema table name is the unique schema/object name used as the key of every
                // cache.
                var tableName = table.Name;
                // Need name "schemaName.tableName"
                var metadataForTable = new HanaRelationalDataMetadata(tableName);

                // The caches are tried in a fixed order (tables, views, functions, procedures),
                // and the first match decides the mapping.
                if (this.tableInformation.TryGetValue(tableName, out var metadataCache))
                {
                    // Maps the unique name back to the real schema and table name for query
                    // generation.
                    metadata.AddMapping(tableName, metadataCache.SchemaName, metadataCache.TableName);
                    metadata.Add(metadataForTable);
                }
                else if (this.viewInformation.TryGetValue(tableName, out var viewCache))
                {
                    metadata.AddMapping(tableName, viewCache.SchemaName, viewCache.ViewName);
                    metadata.Add(metadataForTable);
                    // Parameters holds entries only after LoadTableMetadata has run for this view
                    // in this loader. Otherwise the view is marked for function-call syntax with
                    // no parameters.
                    if (viewCache.HasParameters)
                    {
                        metadataForTable.FunctionCallSyntax = true;
                        // The view takes parameters
                        foreach (var parameter in viewCache.Parameters)
                        {
                            // Parameters come out in the order of the position comparer of the
                            // SortedSet.
                            metadataForTable.AddParameter(parameter);
                        }
                    }
                    else
                    {
                        // Views without parameters get variables through the base-class
                        // AddVariables instead.
                        AddVariables(tableName, metadataForTable);
                    }
                }
                else if (this.functionInformation.TryGetValue(tableName, out var functionCache))
                {
                    metadata.AddMapping(tableName, functionCache.SchemaName, functionCache.FunctionName);
                    metadata.Add(metadataForTable);
                    // Functions are always called with function-call syntax, with their input
                    // parameters in position order.
                    metadataForTable.FunctionCallSyntax = true;
                    foreach (var parameter in functionCache.Parameters)
                    {
                        metadataForTable.AddParameter(parameter);
                    }
                }
                else if (this.storedProcedureInformation.TryGetValue(tableName, out var procedureCache))
                {
                    metadata.AddMapping(tableName, procedureCache.SchemaName, procedureCache.ProcedureName);
                    metadata.Add(metadataForTable);
                    metadataForTable.FunctionCallSyntax = true;
                    // Procedures are flagged like functions, and additionally record the name and
                    // position of their table-typed OUT parameter. ListStoredProcedures guarantees
                    // that OutParameter is set.
                    metadataForTable.ProcedureOutParameter = new HanaProcedureOutParameterMetadata(procedureCache.OutParameter.ParameterName, procedureCache.OutParameter.Position);
                    foreach (var parameter in procedureCache.InParameters)
                    {
                        metadataForTable.AddParameter(parameter);
                    }
                }
                else
                {
                    // Tables not found in any cache are logged and get no mapping or metadata
                    // entry.
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "Populate: Get Table Information({0}) didn't succeed", tableName);
                    }
                }
            }

            // The result is true on every path that returns; failures surface only as exceptions.
            return true;
        }

        /// <summary>
        /// Loads the embedded SQL template and puts the schema filter into slot {0}; a null filter
        /// becomes an empty string.
        /// </summary>
        private static string CreateGetFunctionsSql(string systemSchemasWhereCondition)
        {
            var sql = CommonMethods.LoadResource("GetFunctions.sql", Logger);
            return string.Format(CultureInfo.InvariantCulture, sql, systemSchemasWhereCondition ?? string.Empty);
        }

        /// <summary>
        /// Same as the function template, for the procedure listing.
        /// </summary>
        private static string CreateGetProceduresSql(string systemSchemasWhereCondition)
        {
            var sql = CommonMethods.LoadResource("GetProcedures.sql", Logger);
            return string.Format(CultureInfo.InvariantCulture, sql, systemSchemasWhereCondition ?? string.Empty);
        }

        /// <summary>
        /// Fills the primary-key template with the table filter, using "C" as the alias the
        /// template gives its rows.
        /// </summary>
        private static string CreatePrimaryKeySql(IList<TableIdentifier> tables, bool recursive)
        {
            var sql = CommonMethods.LoadResource("GetHanaPrimaryKeys.sql", Logger);
            return string.Format(CultureInfo.InvariantCulture, sql, BuildRelationsWhereClause(tables, "C", recursive));
        }

        /// <summary>
        /// Fills the primary-and-unique-key template with the table filter under the alias "IC".
        /// </summary>
        private static string CreateOldPrimaryKeySql(IList<TableIdentifier> tables, bool recursive)
        {
            var sql = CommonMethods.LoadResource("GetHanaPrimaryAndUniqueKeys.sql", Logger);
            return string.Format(CultureInfo.InvariantCulture, sql, BuildRelationsWhereClause(tables, "IC", recursive));
        }

        /// <summary>
        /// Fills the foreign-key template with the table filter under the alias "RC".
        /// </summary>
        private static string CreateOldPrimaryForeignKeySql(IList<TableIdentifier> tables, bool recursive)
        {
            var sql = CommonMethods.LoadResource("GetHanaAllForeignKeyConstraints.sql", Logger);
            return string.Format(CultureInfo.InvariantCulture, sql, BuildRelationsWhereClause(tables, "RC", recursive));
        }

        /// <summary>
        /// Builds the " AND ..." fragment that narrows a metadata query to the requested tables.
        /// Callers return before passing an empty list. For one table it yields " AND C.SCHEMA_NAME
        /// = 'S' AND C.TABLE_NAME = 'T'", and with recursive true only the schema condition, which
        /// covers the whole schema.
        /// </summary>
        private static string BuildRelationsWhereClause(IList<TableIdentifier> tables, string qualifier, bool recursive)
        {
            var whereClause = new StringBuilder();
            if (tables.Count == 1)
            {
                // DisplayGroup is used as the schema name and DisplayName as the object name. Both
                // are single-quoted with inner quotes doubled.
                whereClause.AppendFormatInvariant(" AND {0}.SCHEMA_NAME = {1}", qualifier, EscapeIdentifier(tables.First().DisplayGroup));

                if (!recursive)
                {
                    whereClause.AppendFormatInvariant(" AND {0}.TABLE_NAME = {1}", qualifier, EscapeIdentifier(tables.First().DisplayName));
                }

            }
            else
            {
                // Tables are grouped by schema so that the two shapes of multi-table filter can be
                // chosen below.
                var fullyQualifiedNameGroups = tables.GroupBy(table => table.DisplayGroup).ToList();
                if (fullyQualifiedNameGroups.Count == 1)
                {
                    // All the tables come from the same schema. OK, decent case
                    whereClause.AppendFormatInvariant(" AND {0}.SCHEMA_NAME = {1}",
                        qualifier, EscapeIdentifier(tables.First().DisplayGroup));
                    // The same-schema case gives " AND C.SCHEMA_NAME = 'S' AND C.TABLE_NAME IN
                    // ('A','B')". The recursive flag does not widen this form.
                    whereClause.AppendFormatInvariant(" AND {0}.TABLE_NAME IN ({1})",
                        qualifier, 
                        string.Join(",",tables.Select(x => EscapeIdentifier(x.DisplayName))));
                }
                else
                {
                    // Tables are from different schema
                    var conditionList = new List<string>();
                    // Each schema gets its own parenthesised condition, such as "(C.SCHEMA_NAME =
                    // 'S1' AND C.TABLE_NAME IN ('A'))".
                    foreach (var tableGroup in fullyQualifiedNameGroups)
                    {
                        conditionList.Add(string.Format(
                                CultureInfo.InvariantCulture,
                                "({0}.SCHEMA_NAME = {1} AND {0}.TABLE_NAME IN ({2}))",
                                qualifier, EscapeIdentifier(tableGroup.Key), string.Join(",", tableGroup.Select(x => EscapeIdentifier(x.DisplayName))))
                            );
                    }

                    // The conditions are OR-ed inside one AND group, for example "AND ((…S1…) OR
                    // (…S2…))". There is no leading space, so the template must supply one.
                    whereClause.AppendFormatInvariant("AND ({0})", string.Join(" OR ", conditionList));
                }
            }

            return whereClause.ToString();
        }

        /// <summary>
        /// Returns a quoted SQL string literal, not a quoted identifier: O'Neil becomes 'O''Neil'.
        /// </summary>
        private static string EscapeIdentifier(string identifier)
        {
            return string.Format(CultureInfo.InvariantCulture, "'{0}'", identifier.ReplaceOrdinal("'", "''"));
        }

        /// <summary>
        /// Only doubles single quotes, with null treated as empty; callers place the surrounding
        /// quotes in their format strings.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return (value ?? string.Empty).ReplaceOrdinal("'", "''");
        }

        /// <summary>
        /// Rebuilds a qualified identifier with its first component replaced. Components [X, CUST,
        /// ID] with replacement ORDERS give "ORDERS.CUST.ID". The first component itself is never
        /// written.
        /// </summary>
        private static string ToString(UnmanagedJoinCondition.QualifiedIdentifier identifier, string replacement)
        {
            var stringBuilder = new StringBuilder(1024);

            var first = true;

            foreach (var component in identifier.Components)
            {
                if (first)
                {
                    first = false;

                    stringBuilder.Append(replacement);
                }
                else
                {
                    stringBuilder.Append('.').Append(component);
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Drops the first component and joins the rest with dots: [X, CUST, ID] gives "CUST.ID". A
        /// single-component identifier gives an empty string.
        /// </summary>
        private static string ToColumnName(UnmanagedJoinCondition.QualifiedIdentifier identifier)
        {
            var first = true;
            var stringBuilder = new StringBuilder(1024);

            foreach (var component in identifier.Components)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    if (stringBuilder.Length != 0)
                    {
                        stringBuilder.Append('.');
                    }

                    stringBuilder.Append(component);
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reads one object's columns from a column catalog view, in POSITION order, and adds each
        /// supported column to tableSchema with its catalog values as attributes. It returns the
        /// added columns by name. databaseTable and columnInDataBaseTable are inserted unescaped,
        /// so callers pass only the fixed names TABLE_COLUMNS/TABLE_NAME or VIEW_COLUMNS/VIEW_NAME.
        /// </summary>
        private static IDictionary<string, MutableDataColumnSchema> LoadColumns(OdbcConnection connection,
            string databaseTable, string columnInDataBaseTable, string tableSchemaName, string tableName,
            bool useDisplayNames, MutableDataTableSchema tableSchema, Guid identifier, CancellationToken cancellationToken)
        {
            var result = new Dictionary<string, MutableDataColumnSchema>();
            // Schema and object names are escaped as literals. The query runs without the metadata
            // hints.
            DataTable dt = ExecuteQuery(string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT COLUMN_NAME, POSITION, DATA_TYPE_ID, DATA_TYPE_NAME, LENGTH, SCALE, IS_NULLABLE, DEFAULT_VALUE, COLLATION, COMMENTS, GENERATED_ALWAYS_AS, GENERATION_TYPE FROM {0} " +
                    "WHERE \"SCHEMA_NAME\" = '{1}' AND \"{2}\" = '{3}' ORDER BY \"POSITION\"",
                    databaseTable, EscapeLiteral(tableSchemaName), columnInDataBaseTable, EscapeLiteral(tableName)), connection, identifier, Logger, cancellationToken, null);
            // Columns whose value type is in this list report their LENGTH as ExternalPrecision
            // rather than Length.
            var precisionInsteadOfLength = DataValueType.NumericTypes.ToList();
            foreach (DataRow row in dt.Rows)
            {
                var columnName = ToStringValue(row["COLUMN_NAME"]);
                var position = ToNullableInt32(row["POSITION"]);

                // DATA_TYPE_ID is read as a 16-bit value and widened for the attribute text.
                var dataTypeId = (int?)ToNullableInt16(row["DATA_TYPE_ID"]);
                var dataTypeName = ToStringValue(row["DATA_TYPE_NAME"]);
                var dataTypeLength = ToNullableInt32(row["LENGTH"]);
                var dataTypeScale = ToNullableInt32(row["SCALE"]);

                var isNullable = ToStringValue(row["IS_NULLABLE"]).Trim().Equals(
                    "TRUE", StringComparison.OrdinalIgnoreCase);
                var defaultValue = ToStringValue(row["DEFAULT_VALUE"]);
                var collation = ToStringValue(row["COLLATION"]);
                var comments = ToStringValue(row["COMMENTS"]);
                var generatedAlwaysAs = ToStringValue(row["GENERATED_ALWAYS_AS"]);
                var generationType = ToStringValue(row["GENERATION_TYPE"]);

                // Missing length or scale is passed as 0. A null result means the HANA type has no
                // supported value type, and the column is skipped.
                var readValueType = CommonMethods.CreateDataValueType(dataTypeName, dataTypeLength ?? 0,
                    dataTypeScale ?? 0);
                if (readValueType != null)
                {
                    // AddColumn happens before the attributes are set, and the returned column is
                    // also kept in the result for hierarchy loading.
                    var readColumn = tableSchema.AddColumn(columnName, readValueType);
                    result[columnName] = readColumn;
                    // With display names on, a non-blank comment becomes the display name. A
                    // column CUST_ID with comment "Customer" shows as "Customer"; a blank comment
                    // falls back to the column name.
                    readColumn.DisplayName = useDisplayNames && !string.IsNullOrWhiteSpace(comments) ? comments : columnName;
                    // The nullable position is formatted as-is, so a missing position is stored as
                    // an empty string.
                    readColumn.Attributes.Add("POSITION", position.ToString());
                    readColumn.Attributes.Add("DATA_TYPE_ID", dataTypeId.ToString());
                    readColumn.Attributes.Add("ExternalDataType", dataTypeName);
                    readColumn.Attributes.Add("DEFAULT_VALUE", defaultValue);
                    readColumn.Attributes.Add("COLLATION", collation);
                    readColumn.Attributes.Add("COMMENTS", comments);
                    readColumn.Attributes.Add("IS_NULLABLE",
                            isNullable.ToString(CultureInfo.InvariantCulture));
                    if (dataTypeScale.HasValue)
                    {
                        readColumn.Attributes.Add("ExternalScale",
                            dataTypeScale.Value.ToString(CultureInfo.InvariantCulture));
                    }

                    // A numeric column with LENGTH 10 gets ExternalPrecision "10", while a
                    // character column with LENGTH 20 gets Length "20".
                    if (dataTypeLength.HasValue)
                    {
                        readColumn.Attributes.Add(
                            precisionInsteadOfLength.Contains(readValueType)
                                ? "ExternalPrecision"
                                : "Length",
                            dataTypeLength.Value.ToString(CultureInfo.InvariantCulture));
                    }

                    // Generation attributes are only added when non-blank, so their absence marks
                    // an ordinary column.
                    if (!string.IsNullOrWhiteSpace(generatedAlwaysAs))
                    {
                        readColumn.Attributes.Add("GENERATED_ALWAYS_AS", generatedAlwaysAs);
                    }

                    if (!string.IsNullOrWhiteSpace(generationType))
                    {
                        readColumn.Attributes.Add("GENERATION_TYPE", generationType);
                    }
                }
                else
                {
                    // Skipped columns are only logged. A primary key or relation that uses them
                    // loses that column or is dropped.
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Unsupported column type {0} for column {1} in table {2}; excluding column",
                            dataTypeName, columnName, CommonMethods.CreateInvariantUniqueName(tableSchemaName, tableName));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Appends the declared parameters of a view to view.Parameters. The SortedSet does not add
        /// an item its comparer finds equal to one already held, so reloading a view does not add
        /// the same entries again.
        /// </summary>
        private static void LoadParameters(OdbcConnection connection, ViewInformation view, Guid identifier, CancellationToken cancellationToken)
        {
            var table = ExecuteQuery(string.Format(CultureInfo.InvariantCulture,
                    "SELECT * FROM VIEW_PARAMETERS WHERE SCHEMA_NAME='{0}' AND VIEW_NAME='{1}'", EscapeLiteral(view.SchemaName), EscapeLiteral(view.ViewName)), connection, identifier, Logger, cancellationToken, null);

            foreach (DataRow row in table.Rows)
            {
                var parameterName = ToStringValue(row["PARAMETER_NAME"]);
                var dataTypeName = ToStringValue(row["DATA_TYPE_NAME"]);
                var position = ToNullableInt32(row["POSITION"]);

                // A parameter without a position throws and aborts the whole table load, unlike
                // the function path, which just discards the function.
                if (position == null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Missing position for parameter {0} in {1}#{2}", parameterName, view.SchemaName, view.ViewName);
                    }

                    throw new InvalidOperationException("The POSITION column in the VIEW_PARAMETERS system view has no value");
                }

                var length = ToNullableInt32(row["LENGTH"]);
                var scale = ToNullableInt32(row["SCALE"]);

                var dataValueType = CommonMethods.CreateDataValueType(dataTypeName, length ?? 0, scale ?? 0);

                // Types without a mapping, and binary and time-span types, make the view unusable
                // here: the exception ends the load.
                if (dataValueType == null || dataValueType.Equals(DataValueType.Binary) || dataValueType.Equals(DataValueType.TimeSpan)) // No binary support, and NotDefined are useless
                {
                    throw new InvalidOperationException(Localization.Format("The parameter {0} cannot be prompted for due to its datatype.", parameterName));
                }

                bool hasDefault = ToStringValue(row["HAS_DEFAULT_VALUE"]).Trim().Equals("TRUE", StringComparison.OrdinalIgnoreCase);
                var dataTypeId = ToNullableInt16(row["DATA_TYPE_ID"]);
                // View parameters are always recorded as IN and as not nullable.
                var meta = new HanaFunctionParameterMetadata(parameterName, position.Value, "IN", dataValueType, dataTypeName, dataTypeId, length, scale, hasDefault, false);

                view.Parameters.Add(meta);
            }
        }

        /// <summary>
        /// Adds one table or view to the schema with its cached attributes, then its columns.
        /// Tables also get a primary key constraint, calculation views get hierarchies and
        /// variables, and parameterised plain views get named parameters. Any other name throws.
        /// </summary>
        private void LoadTableMetadata(OdbcConnection connection, TableIdentifier table, bool useDisplayNamesForCalcViews, MutableDataSchema dataSchema,
            Guid identifier, CancellationToken cancellationToken)
        {
            // Find information about the table or view. Schemas are / can be cached inside this class.
            if (IsInitNeeded)
            {
                // The cache lookups below need a listing; the identifier list itself is discarded.
                ICollection<TableIdentifier> availableTables;
                ListRelationalTables(connection, ConnectionSettings.IsIncludeSystem, cancellationToken, out availableTables);
            }

            ViewInformation viewInfo;
            string sourceTable, sourcePrimaryKeyColumn;
            Dictionary<string, string> attributes;
            bool useDisplayName;
            // Set only for calculation views when display names are requested. It replaces the
            // display name passed in the identifier.
            string newName = null;

            // Tables read columns from TABLE_COLUMNS keyed by TABLE_NAME and never use display
            // names.
            if (tableInformation.TryGetValue(table.Name, out var tableInfo))
            {
                viewInfo = null;
                sourceTable = "TABLE_COLUMNS";
                sourcePrimaryKeyColumn = "TABLE_NAME";
                attributes = tableInfo.AsDictionary();
                useDisplayName = false;
            }
            else if (viewInformation.TryGetValue(table.Name, out viewInfo))
            {
                // Views read columns from VIEW_COLUMNS keyed by VIEW_NAME.
                sourceTable = "VIEW_COLUMNS";
                sourcePrimaryKeyColumn = "VIEW_NAME";
                attributes = viewInfo.AsDictionary();
                // Display names apply only to calculation views, and only when the caller asks for
                // them.
                useDisplayName = useDisplayNamesForCalcViews && viewInfo.IsCalculationView;
                // The cube description becomes the table display name; a blank description leaves
                // the identifier's display name in place.
                newName = useDisplayName ? viewInfo.Description : null;
            }
            else
            {
                // Functions and procedures have their own loaders, so an object that is neither a
                // cached table nor a cached view ends here.
                throw new ArgumentException(table.Name + "is neither a table nor a view. Indicates a programming error.");
            }

            MutableDataTableSchema tableSchema = dataSchema.AddTable(table.Name, table.DisplayName);
            if (!string.IsNullOrWhiteSpace(newName))
            {
                tableSchema.DisplayName = newName;
            }
            // The schema name is stored as the "Group" attribute.
            tableSchema.Attributes.Add("Group", table.DisplayGroup);
            tableSchema.Attributes.Add("SCHEMA_VERSION", "2.0");

            // Indicates how Elteno have created the metadata, so other components can identify the source of the metadata (Could be Hana Column Attribute view, XtendedQueryTool, etc.)
            tableSchema.Attributes.Add("METADATA_GEN", "SQL"); // The main metadata is discovered using SQL from the Hana data dictionary (https://help.sap.com/http.svc/rc/e3f19712f0ac4763a854d80d4f51619d/1.0.11/en-US/sap_hana_db_concepts_data_dictionary_c_en.pdf)

            // Copies the cached catalog values, such as TABLE_TYPE or VIEW_TYPE and COMMENTS, onto
            // the table schema.
            foreach (var att in attributes)
            {
                tableSchema.Attributes.Add(att.Key, att.Value);
            }

            // Loaded here so that the view's Parameters set is filled for Populate and for the
            // parameter block at the end of this method.
            if (viewInfo != null && viewInfo.HasParameters)
            {
                LoadParameters(connection, viewInfo, identifier, cancellationToken);
            }

            // Column lookup uses the identifier's DisplayGroup and DisplayName as schema and
            // object name, not the cached names.
            var tableColumnSchemas = LoadColumns(connection, sourceTable, sourcePrimaryKeyColumn, table.DisplayGroup, table.DisplayName, useDisplayName,
                tableSchema, identifier, cancellationToken);

            // Only tables get a primary key; views go on to the calculation-view and parameter
            // handling below.
            if (viewInfo == null)
            {
                // A Hana table don't have parameters - it is only possible to direct select from a table

                if (!primaryKeys.ContainsKey(table.Name)) // The primary key information could have been retrieved already
                {
                    // Loads the key for this table alone, non-recursively, and caches it for later
                    // calls.
                    LoadPrimaryKeyMetadata(connection, new List<TableIdentifier> { table }, false, cancellationToken);
                }

                if (primaryKeys.TryGetValue(table.Name, out var primaryKey))
                {
                    // Key columns not present in the schema, such as ones excluded for an
                    // unsupported type, are left out of the constraint.
                    var columnsInPrimaryKey = primaryKey.Columns.Select(c => tableSchema.Columns.FirstOrDefault(x => x.Name == c)).Where(r => r != null).ToArray();
                    if (columnsInPrimaryKey.All(c => c != null))
                    {
                        tableSchema.AddConstraint(primaryKey.ConstraintName, DataTableConstraintType.PrimaryKey, columnsInPrimaryKey);
                    }
                }

                // Tables end here, since they have no parameters.
                return;
            }

            // A Calculation or Dimension view can support parameters
            if (viewInfo.IsCalculationView)
            {
                // Calculation views use the cube catalog and short name saved at listing time. The
                // column map lets hierarchies refer to the columns just added.
                MetadataLoaderBase.LoadHierarchies(connection, viewInfo.CatalogName, viewInfo.SchemaName, viewInfo.CalculationViewShortName, useDisplayName, 
                    tableColumnSchemas, tableSchema, identifier, Logger, cancellationToken);

                LoadVariables(connection, table, viewInfo.CatalogName, viewInfo.SchemaName, viewInfo.CalculationViewShortName, tableSchema, identifier, Logger, cancellationToken);

                // Calculation views never get named parameters here; they are listed with
                // HasParameters false.
                return;
            }

            if (viewInfo.HasParameters)
            {
                // Parameters are added in position order, and an unnamed one at position 3 becomes
                // "<PARAMETER 3>".
                foreach (var parameter in viewInfo.Parameters) // There is no name (view can declare unnamed parameters), then use a default name including the position
                {
                    string parameterName = string.IsNullOrWhiteSpace(parameter.Name) ? $"<PARAMETER {parameter.Position}>" : parameter.Name;

                    var param = tableSchema.AddNamedParameter(parameterName, parameter.ValueType,
                                string.IsNullOrEmpty(parameter.DataTypeName)
                                    ? null
                                    : new ExternalTypeInfo(parameter.DataTypeName, parameter.Length, parameter.Scale));
                    // Every view parameter is single-valued, has no default and is required,
                    // whatever HAS_DEFAULT_VALUE said.
                    param.AllowsMultipleValues = param.HasDefault = false;
                    param.IsRequired = true; // All parameters are mandatory for views
                }                
            }
        }

        /// <summary>
        /// Lists table functions and validates them in two queries: one for the functions, one for
        /// all their parameters. A function is kept only if it has exactly one RETURN of
        /// TABLE_TYPE, no OUT parameter and no table-typed input. Each other parameter must also
        /// have a position and a supported, non-binary, non-time-span type.
        /// </summary>
        private void ListFunctions(OdbcConnection connection, bool includeSystemSchema, Guid identifier, CancellationToken cancellationToken)
        {
            var dt = ExecuteQuery(
                    CreateGetFunctionsSql(
                        includeSystemSchema
                            ? string.Empty
                            : string.Format(
                                CultureInfo.InvariantCulture,
                                "AND F.SCHEMA_NAME NOT IN ({0})",
                                string.Join(", ", SystemSchemas
                                    .Select(x => string.Format(CultureInfo.InvariantCulture, "'{0}'", x))))),
                    connection, identifier, Logger, cancellationToken, null);

            // Returning here also avoids building a parameter query with an empty WHERE.
            if (dt.Rows.Count == 0)
            {
                return;
            }

            // One "(SCHEMA_NAME=… AND FUNCTION_NAME=…)" condition per function, OR-ed into a
            // single parameter query.
            var whereClause = new List<string>();
            foreach (DataRow functionRow in dt.Rows)
            {
                var schemaName = ToStringValue(functionRow["SCHEMA_NAME"]);
                var functionName = ToStringValue(functionRow["FUNCTION_NAME"]);
                var isUnicode = ToStringValue(functionRow["IS_UNICODE"]).Trim().Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                var name = CommonMethods.CreateInvariantUniqueName(schemaName, functionName);
                // Every listed function is cached before validation, so the parameter scan can
                // look any of them up.
                functionInformation[name] = new FunctionInformation(functionName, schemaName, isUnicode);

                whereClause.Add(string.Format(CultureInfo.InvariantCulture,
                    "(SCHEMA_NAME='{0}' AND FUNCTION_NAME='{1}')", EscapeLiteral(schemaName), EscapeLiteral(functionName)));
            }

            // Rows are sorted by schema and function so that all parameters of one function arrive
            // together.
            dt = ExecuteQuery(
                    string.Format(CultureInfo.InvariantCulture,
                        "SELECT * FROM FUNCTION_PARAMETERS WHERE {0} ORDER BY SCHEMA_NAME, FUNCTION_NAME",
                        string.Join(" OR ", whereClause)), connection, identifier, Logger, cancellationToken, null);

            // Tracks the function of the previous row; the dictionary is consulted only when the
            // schema or function changes.
            var currentSchemaName = string.Empty;
            var currentFunctionName = string.Empty;
            FunctionInformation currentInformation = null;

            var invalidFunctions = new HashSet<string>();

            foreach (DataRow parameterRow in dt.Rows)
            {
                var schemaName = ToStringValue(parameterRow["SCHEMA_NAME"]);
                var functionName = ToStringValue(parameterRow["FUNCTION_NAME"]);

                if (!currentSchemaName.Equals(schemaName, StringComparison.Ordinal) || !currentFunctionName.Equals(functionName, StringComparison.Ordinal))
                {
                    var name = CommonMethods.CreateInvariantUniqueName(schemaName, functionName);
                    // Entries are removed only after the loop, so every function named in a
                    // parameter row is still present.
                    currentInformation = functionInformation[name];
                    currentSchemaName = schemaName;
                    currentFunctionName = functionName;
                }

                var parameterName = ToStringValue(parameterRow["PARAMETER_NAME"]);
                var parameterType = ToStringValue(parameterRow["PARAMETER_TYPE"]);
                var typeName = ToStringValue(parameterRow["DATA_TYPE_NAME"]);

                switch (parameterType.ToUpperInvariant())
                {
                    case "RETURN":
                        // A second RETURN row, or a RETURN that is not TABLE_TYPE, marks the
                        // function invalid. Scalar functions are dropped this way.
                        if (currentInformation.ReturnType != null || !"TABLE_TYPE".Equals(typeName, StringComparison.Ordinal))
                        {
                            invalidFunctions.Add(CommonMethods.CreateInvariantUniqueName(schemaName, functionName));
                            continue;
                        }

                        var tableSchemaName = ToStringValue(parameterRow["TABLE_TYPE_SCHEMA"]);
                        var tableTypeName = ToStringValue(parameterRow["TABLE_TYPE_NAME"]);
                        // An empty TABLE_TYPE_NAME gives an unnamed return type, whose columns
                        // LoadFunctionMetadata reads from FUNCTION_PARAMETER_COLUMNS.
                        currentInformation.ReturnType = new FunctionReturnValueTableType(tableSchemaName, tableTypeName);
                        break;
                    // OUT parameters are not supported for functions, so the function is marked
                    // invalid.
                    case "OUT":
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("{0} (in schema {1}): OUT is not supported (Use RETURN instead)",functionName, schemaName);
                        }
                        invalidFunctions.Add(CommonMethods.CreateInvariantUniqueName(schemaName, functionName));
                        continue;
                    default:
                        // A table-typed input parameter marks the function invalid; break and
                        // continue have the same effect at this point.
                        if ("TABLE_TYPE".Equals(typeName, StringComparison.Ordinal))
                        {
                            invalidFunctions.Add(CommonMethods.CreateInvariantUniqueName(schemaName, functionName));
                            break;
                        }

                        var position = ToNullableInt32(parameterRow["POSITION"]);

                        // A parameter with no position cannot be ordered or named, so the function
                        // is marked invalid.
                        if (position == null)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("Missing position for parameter {0} in {1}#{2}", parameterName, schemaName, functionName);
                            }
                            invalidFunctions.Add(CommonMethods.CreateInvariantUniqueName(schemaName, functionName));
                            continue;
                        }

                        var length = ToNullableInt32(parameterRow["LENGTH"]);
                        var scale = ToNullableInt32(parameterRow["SCALE"]);

                        // Missing length or scale is passed as 0, as in LoadColumns.
                        var dataValueType = CommonMethods.CreateDataValueType(typeName, length ?? 0, scale ?? 0);

                        if (dataValueType == null || dataValueType.Equals(DataValueType.Binary) || dataValueType.Equals(DataValueType.TimeSpan)) // No binary support, and NotDefined are useless
                        {
                            invalidFunctions.Add(CommonMethods.CreateInvariantUniqueName(schemaName, functionName));
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("Unsupported data type {0} for parameter {1} in function {2}; discarding function", typeName, parameterName,
                                    CommonMethods.CreateInvariantUniqueName(schemaName, functionName));
                            }
                            continue;
                        }

                        bool hasDefault = ToStringValue(parameterRow["HAS_DEFAULT_VALUE"]).Trim()
                            .Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                        bool isNullable = ToStringValue(parameterRow["IS_NULLABLE"]).Trim()
                            .Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                        // The parameter type text, such as IN, is kept as given, and DATA_TYPE_ID
                        // is read here as a 32-bit value.
                        var parameterMetadata = new HanaFunctionParameterMetadata(parameterName, position.Value,
                            parameterType,
                            dataValueType, typeName, ToNullableInt32(parameterRow["DATA_TYPE_ID"]), length, scale,
                            hasDefault, isNullable);
                        // The SortedSet keeps parameters in position order for
                        // LoadFunctionMetadata and Populate.
                        currentInformation.Parameters.Add(parameterMetadata);
                        break;
                }
            }

            // Visit all loaded functions to find those with missing return type values,
            // then make sure those are blacklisted.
            foreach (var parentNameAndValue in functionInformation)
            {
                // A function still without a return type is marked invalid, including one that had
                // no parameter rows at all.
                var innerDictionary = parentNameAndValue.Value;
                if (innerDictionary.ReturnType != null)
                {
                    continue;
                }
                invalidFunctions.Add(parentNameAndValue.Key);
            }

            // Since removing items in the loop above not possible we do the clean-up afterwards.
            foreach (var invalidEntries in invalidFunctions)
            {
                // Invalid names are removed in a second pass, because the dictionary cannot change
                // while it is being enumerated.
                functionInformation.Remove(invalidEntries);
            }
        }

        /// <summary>
        /// Mirrors ListFunctions for procedures, but the table result must come from exactly one
        /// OUT parameter of TABLE_TYPE with a position, and any RETURN row rejects the procedure.
        /// Every other parameter becomes an input and must have a position and a supported,
        /// non-table type.
        /// </summary>
        private void ListStoredProcedures(OdbcConnection connection, bool includeSystemSchema, Guid identifier, CancellationToken cancellationToken)
        {
            var dt = ExecuteQuery(
                    CreateGetProceduresSql(
                        includeSystemSchema
                            ? string.Empty
                            : string.Format(
                                CultureInfo.InvariantCulture,
                                "AND P.SCHEMA_NAME NOT IN ({0})",
                                string.Join(", ", SystemSchemas
                                    .Select(x => string.Format(CultureInfo.InvariantCulture, "'{0}'", x))))),
                    connection, identifier, Logger, cancellationToken, null);

            // Returning here also avoids building a parameter query with an empty WHERE.
            if (dt.Rows.Count == 0)
            {
                return;
            }

            var whereClause = new List<string>();
            foreach (DataRow functionRow in dt.Rows)
            {
                var schemaName = ToStringValue(functionRow["SCHEMA_NAME"]);
                var procedureName = ToStringValue(functionRow["PROCEDURE_NAME"]);
                var isUnicode = ToStringValue(functionRow["IS_UNICODE"]).Trim().Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                var name = CommonMethods.CreateInvariantUniqueName(schemaName, procedureName);
                // Every listed procedure is cached before validation so that the parameter scan
                // can find it.
                storedProcedureInformation[name] = new StoredProcedureInformation(procedureName, schemaName, isUnicode);

                whereClause.Add(string.Format(CultureInfo.InvariantCulture,
                    "(SCHEMA_NAME='{0}' AND PROCEDURE_NAME='{1}')", EscapeLiteral(schemaName), EscapeLiteral(procedureName)));
            }

            // Sorting by schema and procedure keeps each procedure's parameters together for the
            // change check below.
            dt = ExecuteQuery(
                    string.Format(CultureInfo.InvariantCulture,
                        "SELECT * FROM PROCEDURE_PARAMETERS WHERE {0} ORDER BY SCHEMA_NAME, PROCEDURE_NAME",
                        string.Join(" OR ", whereClause)), connection, identifier, Logger, cancellationToken, null);

            var currentSchemaName = string.Empty;
            var currentProcedureName = string.Empty;
            StoredProcedureInformation currentInformation = null;
            FunctionReturnValueTableType currentTableType = null;
            var invalidFunctions = new HashSet<string>();
            foreach (DataRow parameterRow in dt.Rows)
            {
                var schemaName = ToStringValue(parameterRow["SCHEMA_NAME"]);
                var procedureName = ToStringValue(parameterRow["PROCEDURE_NAME"]);

                if (!currentSchemaName.Equals(schemaName, StringComparison.Ordinal) || !currentProcedureName.Equals(procedureName, StringComparison.Ordinal))
                {
                    var name = CommonMethods.CreateInvariantUniqueName(schemaName, procedureName);
                    // Entries are removed only after the loop, so this lookup always succeeds.
                    currentInformation = storedProcedureInformation[name];
                    currentSchemaName = schemaName;
                    currentProcedureName = procedureName;
                }

                var parameterName = ToStringValue(parameterRow["PARAMETER_NAME"]);
                var parameterType = ToStringValue(parameterRow["PARAMETER_TYPE"]);
                var typeName = ToStringValue(parameterRow["DATA_TYPE_NAME"]);

                switch (parameterType.ToUpperInvariant())
                {
                    case "OUT":
                        // A second OUT parameter, or an OUT that is not table-typed, marks the
                        // procedure invalid.
                        if (currentInformation.OutParameter != null || !"TABLE_TYPE".Equals(typeName, StringComparison.Ordinal))
                        {
                            invalidFunctions.Add(CommonMethods.CreateInvariantUniqueName(schemaName, procedureName));
                            continue;
                        }

                        var tableSchemaName = ToStringValue(parameterRow["TABLE_TYPE_SCHEMA"]);
                        var tableTypeName = ToStringValue(parameterRow["TABLE_TYPE_NAME"]);
                        var position = ToNullableInt32(parameterRow["POSITION"]);

                        if (position == null)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("Missing position for parameter {0} in {1}#{2}", parameterName, schemaName, procedureName);
                            }
                            invalidFunctions.Add(CommonMethods.CreateInvariantUniqueName(schemaName, procedureName));
                            continue;
                        }

                        // The OUT table type decides in LoadProcedureMetadata whether columns come
                        // from a named view/table or from PROCEDURE_PARAMETER_COLUMNS.
                        currentTableType = new FunctionReturnValueTableType(tableSchemaName, tableTypeName);
                        currentInformation.OutParameter = new StoredProcedureOutParameter(parameterName, position.Value, currentTableType);
                        break;
                    // RETURN rows are rejected for procedures, the reverse of the function rules.
                    case "RETURN":
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("{0} (in schema {1}): RETURN is not supported (Use OUT instead)", procedureName, schemaName);
                        }
                        invalidFunctions.Add(CommonMethods.CreateInvariantUniqueName(schemaName, procedureName));
                        continue;
                    default:
                        // A table-typed parameter in any other direction marks the procedure
                        // invalid.
                        if ("TABLE_TYPE".Equals(typeName, StringComparison.Ordinal))
                        {
                            invalidFunctions.Add(CommonMethods.CreateInvariantUniqueName(schemaName, procedureName));
                            break;
                        }

                        var position2 = ToNullableInt32(parameterRow["POSITION"]);

                        // A parameter with no position marks the procedure invalid.
                        if (position2 == null)
                        {
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("Missing position for parameter {0} in {1}#{2}", parameterName, schemaName, procedureName);
                            }
                            invalidFunctions.Add(CommonMethods.CreateInvariantUniqueName(schemaName, procedureName));
                            continue;
                        }

                        var length = ToNullableInt32(parameterRow["LENGTH"]);
                        var scale = ToNullableInt32(parameterRow["SCALE"]);

                        // Missing length or scale is passed as 0.
                        var dataValueType = CommonMethods.CreateDataValueType(typeName, length ?? 0, scale ?? 0);

                        if (dataValueType == null || dataValueType.Equals(DataValueType.Binary) || dataValueType.Equals(DataValueType.TimeSpan)) // No binary support, and NotDefined are useless
                        {
                            invalidFunctions.Add(CommonMethods.CreateInvariantUniqueName(schemaName, procedureName));
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("Unsupported data type {0} for parameter {1} in procedure {2}; discarding procedure", typeName, parameterName,
                                    CommonMethods.CreateInvariantUniqueName(schemaName, procedureName));
                            }
                            continue;
                        }

                        bool hasDefault = ToStringValue(parameterRow["HAS_DEFAULT_VALUE"]).Trim()
                            .Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                        bool isNullable = ToStringValue(parameterRow["IS_NULLABLE"]).Trim()
                            .Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                        // DATA_TYPE_ID is read here as a 16-bit value.
                        var parameterMetadata = new HanaFunctionParameterMetadata(parameterName, position2.Value,
                            parameterType,
                            dataValueType, typeName, ToNullableInt16(parameterRow["DATA_TYPE_ID"]), length, scale,
                            hasDefault, isNullable);
                        // Any direction other than OUT and RETURN, for example IN or INOUT, is
                        // stored as an input parameter in position order.
                        currentInformation.InParameters.Add(parameterMetadata);
                        break;
                }
            }

            // Visit all loaded functions to find those with missing return type values,
            // then make sure those are blacklisted.
            foreach (var parentNameAndValue in storedProcedureInformation)
            {
                var innerDictionary = parentNameAndValue.Value;
                // Procedures without a valid table OUT parameter are marked invalid, which
                // guarantees OutParameter for every entry left.
                if (innerDictionary.OutParameter != null)
                {
                    continue;
                }

                invalidFunctions.Add(parentNameAndValue.Key);
            }

            // Since removing items in the loop above not possible we do the clean-up afterwards.
            foreach (var invalidEntries in invalidFunctions)
            {
                // Removed after enumeration, as in ListFunctions.
                storedProcedureInformation.Remove(invalidEntries);
            }
        }

        /// <summary>
        /// Adds a function as a table whose columns describe its returned table and whose named
        /// parameters are its inputs. The dictionary indexer throws KeyNotFoundException if the
        /// name was not listed or was dropped as invalid.
        /// </summary>
        private void LoadFunctionMetadata(OdbcConnection connection, TableIdentifier functionIdentifier, MutableDataSchema dataSchema, Guid identifier, CancellationToken cancellationToken)
        {
            if (IsInitNeeded)
            {
                ICollection<TableIdentifier> availableTables;
                ListRelationalTables(connection, ConnectionSettings.IsIncludeSystem, cancellationToken, out availableTables);
            }

            // The type id map is needed only for inline return columns. It is loaded on the first
            // call and again while it stays empty.
            if (dataTypeIdMap.Count == 0)
            {
                InitDataTypeIdMap(connection, identifier, cancellationToken);
            }

            // Every cached function has a non-null ReturnType, as ListFunctions removes those
            // without one.
            var functionInfo = functionInformation[functionIdentifier.Name];

            var tableSchema = dataSchema.AddTable(functionIdentifier.Name, functionIdentifier.DisplayName);
            tableSchema.Attributes.Add("Group", functionIdentifier.DisplayGroup);
            tableSchema.Attributes.Add("SCHEMA_VERSION", "2.0");
            tableSchema.Attributes.Add("METADATA_GEN", "SQL"); // The main metadata is discovered using SQL from the Hana data dictionary (https://help.sap.com/http.svc/rc/e3f19712f0ac4763a854d80d4f51619d/1.0.11/en-US/sap_hana_db_concepts_data_dictionary_c_en.pdf)

            foreach (var att in functionInfo.AsDictionary())
            {
                tableSchema.Attributes.Add(att.Key, att.Value);
            }

            // Build return value table schema
            if (functionInfo.ReturnType.IsNamedType())
            {
                // Finds out whether the named return type is a view ('V') or a table ('T'). The
                // first row decides the catalog view used for columns.
                var view = ExecuteQuery(string.Format(CultureInfo.InvariantCulture, "(SELECT 'V' AS Col FROM VIEWS " +
                        "WHERE SCHEMA_NAME='{0}' AND VIEW_NAME='{1}') UNION (SELECT 'T' AS Col FROM TABLES WHERE SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}')",
                    EscapeLiteral(functionInfo.ReturnType.SchemaName), EscapeLiteral(functionInfo.ReturnType.TableTypeName)), connection, identifier, Logger, cancellationToken, null);

                // If neither exists, the table is left with its attributes but no columns and no
                // parameters.
                if (view.Rows.Count == 0)
                {
                    // Should never happen (well, could happen if the view or table was dropped after we listed the functions)
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "Could not find the table {0} for the function {1}",
                            CommonMethods.CreateInvariantUniqueName(functionInfo.ReturnType.SchemaName, functionInfo.ReturnType.TableTypeName), functionIdentifier.Name);

                    }

                    // Since we cannot load a return value table (such a table does not exist) we cannot do very much more
                    return;
                }

                string sourceName, primaryKey;
                
                if ("V".Equals(ToStringValue(view.Rows[0]["Col"]), StringComparison.Ordinal))
                {
                    sourceName = "VIEW_COLUMNS";
                    primaryKey = "VIEW_NAME";
                }
                else
                {
                    sourceName = "TABLE_COLUMNS";
                    primaryKey = "TABLE_NAME";
                }

                // Columns of the named type are read without display names; the returned column
                // map is not needed here.
                LoadColumns(connection, sourceName, primaryKey, functionInfo.ReturnType.SchemaName,
                    functionInfo.ReturnType.TableTypeName, false, tableSchema, identifier, cancellationToken);
            }
            else
            {
                // Inline return types have their columns in FUNCTION_PARAMETER_COLUMNS.
                // ListFunctions rejects every other table-typed parameter, so these rows belong to
                // the return table.
                var table = ExecuteQuery(string.Format(
                        CultureInfo.InvariantCulture,
                        "SELECT * FROM FUNCTION_PARAMETER_COLUMNS " +
                        "WHERE \"SCHEMA_NAME\" = '{0}' AND \"FUNCTION_NAME\" = '{1}'",
                        EscapeLiteral(functionIdentifier.DisplayGroup), EscapeLiteral(functionIdentifier.DisplayName)), connection, identifier, Logger, cancellationToken, null);
                // Numeric value types report LENGTH as ExternalPrecision, as in LoadColumns.
                var precisionInsteadOfLength = DataValueType.NumericTypes.ToList();
                foreach (DataRow row in table.Rows)
                {
                    var columnName = ToStringValue(row["COLUMN_NAME"]);
                    var position = ToNullableInt32(row["POSITION"]);
                    var typeName = ToStringValue(row["DATA_TYPE_NAME"]);
                    var typelength = ToNullableInt32(row["LENGTH"]);
                    var typeScale = ToNullableInt32(row["SCALE"]);
                    var isNullable = ToStringValue(row["IS_NULLABLE"]).Trim()
                        .Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                    // Missing length or scale is passed as 0. An unsupported type skips the column
                    // but keeps the function.
                    var valueType = CommonMethods.CreateDataValueType(typeName, typelength.GetValueOrDefault(), typeScale.GetValueOrDefault());
                    if (valueType == null)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("Unsupported column type {0} for column {1} in table {2}; excluding column", typeName, columnName, functionIdentifier.Name);
                        }
                        continue;
                    }

                    var column = tableSchema.AddColumn(columnName, valueType);
                    column.DisplayName = columnName;
                    column.Attributes.Add("POSITION", position.ToString());
                    // DATA_TYPE_ID is taken from the type map because this catalog view is not
                    // read for it. It is missing when the map could not be loaded.
                    if (dataTypeIdMap.TryGetValue(typeName, out var id))
                    {
                        column.Attributes.Add("DATA_TYPE_ID", id.ToString(CultureInfo.InvariantCulture));
                    }
                    column.Attributes.Add("ExternalDataType", typeName);
                    // Empty placeholders keep the same attribute keys that LoadColumns writes for
                    // table columns.
                    column.Attributes.Add("DEFAULT_VALUE", string.Empty);
                    column.Attributes.Add("COLLATION", string.Empty);
                    column.Attributes.Add("COMMENTS", string.Empty);
                    column.Attributes.Add("IS_NULLABLE",
                        isNullable.ToString(CultureInfo.InvariantCulture));

                    if (typeScale.HasValue)
                    {
                        column.Attributes.Add("ExternalScale",
                            typeScale.Value.ToString(CultureInfo.InvariantCulture));
                    }
                    if (typelength.HasValue)
                    {
                        column.Attributes.Add(
                            precisionInsteadOfLength.Contains(valueType)
                                ? "ExternalPrecision"
                                : "Length",
                            typelength.Value.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }

            // Function inputs become required, single-valued parameters without defaults. Unnamed
            // ones become "<PARAMETER n>" with their position.
            foreach (var parameter in functionInfo.Parameters) // There is no name (function can declare unnamed parameters), then use a default name including the position
            {
                string parameterName = string.IsNullOrWhiteSpace(parameter.Name) ? $"<PARAMETER {parameter.Position}>" : parameter.Name;

                var param = tableSchema.AddNamedParameter(parameterName, parameter.ValueType,
                    string.IsNullOrEmpty(parameter.DataTypeName)
                        ? null
                        : new ExternalTypeInfo(parameter.DataTypeName, parameter.Length, parameter.Scale));
                param.AllowsMultipleValues = param.HasDefault = false;
                param.IsRequired = true; // All parameters are mandatory for views
            }
        }

        /// <summary>
        /// Mirrors LoadFunctionMetadata for a procedure, with the columns taken from its table OUT
        /// parameter. It also marks the table as a stored procedure that allows only import and
        /// supports neither relations nor on-demand loading.
        /// </summary>
        private void LoadProcedureMetadata(OdbcConnection connection, TableIdentifier procedureIdentifier, MutableDataSchema dataSchema, Guid identifier, CancellationToken cancellationToken)
        {
            if (IsInitNeeded)
            {
                ICollection<TableIdentifier> availableTables;
                ListRelationalTables(connection, ConnectionSettings.IsIncludeSystem, cancellationToken, out availableTables);
            }

            // Loaded on first use, and again while it stays empty.
            if (dataTypeIdMap.Count == 0)
            {
                InitDataTypeIdMap(connection, identifier, cancellationToken);
            }

            // The indexer throws KeyNotFoundException if the procedure was not listed or was
            // dropped as invalid.
            var procedureInfo = storedProcedureInformation[procedureIdentifier.Name];

            var tableSchema = dataSchema.AddTable(procedureIdentifier.Name, procedureIdentifier.DisplayName);
            tableSchema.Attributes.Add("Group", procedureIdentifier.DisplayGroup);
            tableSchema.Attributes.Add("SCHEMA_VERSION", "2.0");
            tableSchema.Attributes.Add("METADATA_GEN", "SQL"); // The main metadata is discovered using SQL from the Hana data dictionary (https://help.sap.com/http.svc/rc/e3f19712f0ac4763a854d80d4f51619d/1.0.11/en-US/sap_hana_db_concepts_data_dictionary_c_en.pdf)
            tableSchema.Attributes.Add("SupportsRelations", Boolean.FalseString);
            tableSchema.Attributes.Add("SupportsOnDemand", Boolean.FalseString);
            tableSchema.Attributes.Add("IsStoredProcedure", Boolean.TrueString);
            // Restricts the table to the import mode only.
            tableSchema.AllowedImportModes = AllowedImportModes.Import;

            foreach (var att in procedureInfo.AsDictionary())
            {
                tableSchema.Attributes.Add(att.Key, att.Value);
            }

            // Build return value table schema
            if (procedureInfo.OutParameter.ParameterType.IsNamedType())
            {
                // Decides whether the named OUT type is a view or a table; the first row wins.
                var view = ExecuteQuery(string.Format(CultureInfo.InvariantCulture, "(SELECT 'V' AS Col FROM VIEWS " +
                                                                                     "WHERE SCHEMA_NAME='{0}' AND VIEW_NAME='{1}') UNION (SELECT 'T' AS Col FROM TABLES WHERE SCHEMA_NAME = '{0}' AND TABLE_NAME = '{1}')",
                    EscapeLiteral(procedureInfo.OutParameter.ParameterType.SchemaName), EscapeLiteral(procedureInfo.OutParameter.ParameterType.TableTypeName)), connection, identifier, Logger, cancellationToken, null);

                // If the type no longer exists, the table keeps its attributes but has no columns
                // or parameters.
                if (view.Rows.Count == 0)
                {
                    // Should never happen (well, could happen if the view or table was dropped after we listed the functions)
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "Could not find the table {0} for the stored procedure {1}",
                            CommonMethods.CreateInvariantUniqueName(procedureInfo.OutParameter.ParameterType.SchemaName, procedureInfo.OutParameter.ParameterType.TableTypeName), procedureIdentifier.Name);

                    }

                    // Since we cannot load a return value table (such a table does not exist) we cannot do very much more
                    return;
                }

                string sourceName, primaryKey;

                if ("V".Equals(ToStringValue(view.Rows[0]["Col"]), StringComparison.Ordinal))
                {
                    sourceName = "VIEW_COLUMNS";
                    primaryKey = "VIEW_NAME";
                }
                else
                {
                    sourceName = "TABLE_COLUMNS";
                    primaryKey = "TABLE_NAME";
                }

                // Reads the columns of the named OUT type without display names.
                LoadColumns(connection, sourceName, primaryKey, procedureInfo.OutParameter.ParameterType.SchemaName,
                    procedureInfo.OutParameter.ParameterType.TableTypeName, false, tableSchema, identifier, cancellationToken);
            }
            else
            {
                // For an inline OUT type the columns come from PROCEDURE_PARAMETER_COLUMNS. Other
                // table-typed parameters are rejected during listing, so the rows describe the OUT
                // table.
                var table = ExecuteQuery(string.Format(
                        CultureInfo.InvariantCulture,
                        "SELECT * FROM PROCEDURE_PARAMETER_COLUMNS " +
                        "WHERE \"SCHEMA_NAME\" = '{0}' AND \"PROCEDURE_NAME\" = '{1}'",
                        EscapeLiteral(procedureIdentifier.DisplayGroup), EscapeLiteral(procedureIdentifier.DisplayName)), connection, identifier, Logger, cancellationToken, null);
                var precisionInsteadOfLength = DataValueType.NumericTypes.ToList();
                foreach (DataRow row in table.Rows)
                {
                    var columnName = ToStringValue(row["COLUMN_NAME"]);
                    var position = ToNullableInt32(row["POSITION"]);
                    var typeName = ToStringValue(row["DATA_TYPE_NAME"]);
                    var typelength = ToNullableInt32(row["LENGTH"]);
                    var typeScale = ToNullableInt32(row["SCALE"]);
                    var isNullable = ToStringValue(row["IS_NULLABLE"]).Trim()
                        .Equals("TRUE", StringComparison.OrdinalIgnoreCase);

                    // Missing length or scale is passed as 0. Unsupported types skip the column
                    // only.
                    var valueType = CommonMethods.CreateDataValueType(typeName, typelength.GetValueOrDefault(),
                            typeScale.GetValueOrDefault());
                    if (valueType == null)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("Unsupported column type {0} for column {1} in table {2}; excluding column",
                                typeName, columnName, procedureIdentifier.Name);
                        }
                        continue;
                    }

                    var column = tableSchema.AddColumn(columnName, valueType);
                    column.DisplayName = columnName;
                    column.Attributes.Add("POSITION", position.ToString());
                    // DATA_TYPE_ID comes from the type map, so it is absent when DATA_TYPES could
                    // not be read.
                    if (dataTypeIdMap.TryGetValue(typeName, out var id))
                    {
                        column.Attributes.Add("DATA_TYPE_ID", id.ToString(CultureInfo.InvariantCulture));
                    }
                    column.Attributes.Add("ExternalDataType", typeName);
                    column.Attributes.Add("DEFAULT_VALUE", string.Empty);
                    column.Attributes.Add("COLLATION", string.Empty);
                    column.Attributes.Add("COMMENTS", string.Empty);
                    column.Attributes.Add("IS_NULLABLE",
                        isNullable.ToString(CultureInfo.InvariantCulture));

                    if (typeScale.HasValue)
                    {
                        column.Attributes.Add("ExternalScale",
                            typeScale.Value.ToString(CultureInfo.InvariantCulture));
                    }

                    if (typelength.HasValue)
                    {
                        column.Attributes.Add(
                            precisionInsteadOfLength.Contains(valueType)
                                ? "ExternalPrecision"
                                : "Length",
                            typelength.Value.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }

            // Procedure inputs are added as required, single-valued parameters without defaults,
            // in position order.
            foreach (var parameter in procedureInfo.InParameters) // There is no name (function can declare unnamed parameters), then use a default name including the position
            {
                string parameterName = string.IsNullOrWhiteSpace(parameter.Name) ? $"<PARAMETER {parameter.Position}>" : parameter.Name;

                var param = tableSchema.AddNamedParameter(parameterName, parameter.ValueType,
                    string.IsNullOrEmpty(parameter.DataTypeName)
                        ? null
                        : new ExternalTypeInfo(parameter.DataTypeName, parameter.Length, parameter.Scale));
                param.AllowsMultipleValues = param.HasDefault = false;
                param.IsRequired = true; // All parameters are mandatory for views
            }
        }

        /// <summary>
        /// Turns the CDS associations declared on one table into relations, loading target tables
        /// as needed and following targets when recursive. visitedTables stops repeats and cycles
        /// across the whole request. The added associations are recorded in associationsContainer
        /// so that matching foreign keys can be skipped.
        /// </summary>
        private void HandleAssociations(TableIdentifier table, bool useDisplayNamesForCalcViews, bool recursive, HashSet<string> visitedTables, MutableDataSchema dataSchema, 
            AssociationsManager associationsContainer, OdbcConnection connection, Guid identifier, CancellationToken cancellationToken)
        {
            // A table reached a second time, directly or through a cycle, is ignored.
            if (visitedTables.Contains(table.Name))
            {
                return;
            }

            visitedTables.Add(table.Name);
            
            // Reads the association artifacts of one CDS object, left-joined with their
            // association details and ordered by ordinal number, so a parent artifact comes before
            // its elements.
            const string sql = @"
SELECT * FROM CDS_ARTIFACT_DEFINITION('{0}', '{1}') def 
LEFT OUTER JOIN SYS.CDS_ASSOCIATIONS assoc
ON def.SCHEMA_NAME = assoc.SCHEMA_NAME AND def.ARTIFACT_NAME = assoc.ASSOCIATION_NAME
WHERE def.ARTIFACT_KIND = 'ASSOCIATION' OR def.ARTIFACT_KIND = 'ASSOCIATION_ELEMENT'
ORDER BY def.ORDINAL_NUMBER";
            // Schema and object name come from DisplayGroup and DisplayName, escaped as literals.
            var table2 = ExecuteQuery(string.Format(CultureInfo.InvariantCulture, sql, EscapeLiteral(table.DisplayGroup), EscapeLiteral(table.DisplayName)), connection, identifier, Logger, cancellationToken, null);
            
            // Collects column pairs per association name across all the leaf rows of this table.
            var result = new Dictionary<string, AssociationInformation>();

            var sourceTable = dataSchema.Tables.FirstOrDefault(x => x.Name == table.Name);
            if (sourceTable == null)
            {
                var toLoad = CommonMethods.CreateInvariantUniqueName(table.DisplayGroup, table.DisplayName);
                // The source table is loaded under the unique name built from DisplayGroup and
                // DisplayName, which may differ from table.Name.
                LoadTableMetadata(connection, new TableIdentifier(toLoad, table.DisplayName, table.DisplayGroup), 
                    useDisplayNamesForCalcViews, dataSchema, identifier, cancellationToken);

                sourceTable = dataSchema.Tables.First(x => x.Name == toLoad);
            }

            var associationTree = new Dictionary<string, CdsAssociationTreeNode>();

            foreach (var row in table2.Rows)
            {
                // Node keys are the artifact name, or "artifact.element" when an element is set.
                // Only a node without an element can therefore match another row's parent name.
                var node = new CdsAssociationTreeNode((DataRow) row);
                associationTree[node.Key] = node;
                var parentKey = node.ParentArtifactName; // Assumes root node has a blank parent.
                // A parent is found only if its row came earlier in the ordered result; a later
                // parent leaves the child unattached.
                if (associationTree.TryGetValue(parentKey, out var parentNode))
                {
                    parentNode.AddChild(node);
                }
            }                        
            
            // Only leaves are processed, so an association artifact that has element children is
            // handled through those element rows.
            foreach (var leafNode in associationTree.Values.Where(x => x.Children.Count == 0))
            {
                var row = leafNode.Contents;
                var associationKind = ToStringValue(row["ASSOCIATION_KIND"]);
                var associationName = ToStringValue(row["ASSOCIATION_NAME"]);

                // The association kind decides how column pairs are derived.
                switch (associationKind)
                {
                    case "FOREIGN_KEY_EXPLICIT":
                    case "FOREIGN_KEY_IMPLICIT":
                        // Managed associations give one column pair per element row.
                        HandleManagedForeignKeyAssociation(associationName, associationKind, leafNode, sourceTable, table, useDisplayNamesForCalcViews, recursive, 
                            visitedTables, result, dataSchema, associationsContainer, connection, identifier, cancellationToken);
                        continue;
                    case "UNMANAGED":
                        // Unmanaged associations derive their pairs by parsing the JOIN_CONDITION
                        // text.
                        HandleUnmanagedAssociation(associationName, associationKind, leafNode, sourceTable, table, 
                            useDisplayNamesForCalcViews, recursive, visitedTables, result, 
                            dataSchema, associationsContainer, connection, identifier, cancellationToken);
                        continue;
                }
                
                // Any other kind, including a blank one, is logged as an error and skipped.
                if (Logger.IsErrorEnabled)
                {
                    Logger.ErrorFormat("ASSOCIATION_KIND is '{0} for {1}", associationKind, table.Name);
                }
            }
            
            // Each collected association becomes one relation in the schema.
            foreach (var association in result.Values)
            {
                // In Hana the source and target are often mixed up (so the foreign key columns are in the target and primary key in the source)
                // In Elteno source and target are mixed so the primary key are with target and foreign key with source.
                // We don't know using information how it is supposed to be, so we turn the columns to fit the table schema in Elteno

                var foreignKeyTableSchema = association.TargetTable; // Target is the table holding the foreign keys
                // The target table is passed to AddRelation in the first slot, the one the
                // foreign-key path fills with the primary table, and the source table in the
                // second.
                var primaryKeyTableSchema = association.SourceTable; // Source table is where the primary key (and further relations) is defined

                var relation = dataSchema.AddRelation(association.AssociationName, foreignKeyTableSchema, primaryKeyTableSchema);
                // Stores whether the relation came from a managed or an unmanaged association.
                relation.Attributes["ASSOCIATION_KIND"] = association.AssociationKind;

                foreach (var columnPair in association.ColumnAssociations)
                {
                    // In Hana (and in Sap BODS) the source (left) have the primary keys and the target (right) has the foreign keys
                    // In Elteno the primary key is alway the "target"
                    var primaryColumn = foreignKeyTableSchema.Columns.
                        SingleOrDefault(c => c.Name == columnPair.Item2);
                    // Item2 of each pair is looked up in the target table and Item1 in the source
                    // table.
                    var foreignColumn = primaryKeyTableSchema.Columns.
                        SingleOrDefault(c => c.Name == columnPair.Item1);

                    if (primaryColumn == null || foreignColumn == null)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat(CultureInfo.InvariantCulture, "Not adding association {0} to schema for SAP HANA. Column(s) not found.", association.AssociationName);
                        }
                        // A missing column removes the relation from the schema, and the loop
                        // moves on to the next pair.
                        dataSchema.Relations.Remove(relation);
                        continue;
                    }

                    relation.AddColumnPair(primaryColumn, foreignColumn);
                }

                // Recorded even for associations whose relation was removed, so matching foreign
                // keys are still skipped.
                associationsContainer.Add(association);
            }
        }

        /// <summary>
        /// Handles one element row of a managed association. It checks the element against the
        /// target table and its primary key and derives the source-side column name. It then
        /// records the pair under the association name and, when recursive, goes on to the target's
        /// own associations.
        /// </summary>
        private void HandleManagedForeignKeyAssociation(string associationName, string associationKind, CdsAssociationTreeNode associationNode, MutableDataTableSchema sourceTable, 
            TableIdentifier table, bool useDisplayNamesForCalcViews, bool recursive, HashSet<string> visitedTables, 
            IDictionary<string, AssociationInformation> result,  MutableDataSchema dataSchema, AssociationsManager associationsContainer, OdbcConnection connection, 
            Guid identifier, CancellationToken cancellationToken)
        {
            var row = associationNode.Contents;
            string elementName = associationNode.ElementName;

            // Without an element name there is no target column to pair, so the row is skipped.
            if (string.IsNullOrWhiteSpace(elementName))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture,
                        "'{0}'.'{1}': Implicit foreign key without column name", table.Name, associationNode.ArtifactName);
                }

                return;
            }

            var childKind = ToStringValue(row["USED_ARTIFACT_KIND"]);

            // Only elements of a primitive or derived type map to plain columns; other kinds are
            // ignored.
            if (childKind != "PRIMITIVE_TYPE" && childKind != "DERIVED_TYPE")
            {
                return;
            }

            var targetSchemaName = ToStringValue(row["TARGET_ARTIFACT_SCHEMA_NAME"]);
            var targetTableName = ToStringValue(row["TARGET_ARTIFACT_NAME"]);
            
            // The target's unique name matches the keys used by primaryKeys and by the schema
            // tables.
            string targetName = CommonMethods.CreateInvariantUniqueName(targetSchemaName, targetTableName);
            var targetIdentifier = new TableIdentifier(targetName, targetTableName, targetSchemaName);
            
            // The target's primary key is required; if neither the cache nor a fresh load provides
            // it, the element is skipped.
            if (!primaryKeys.TryGetValue(targetName, out var primaryKey)) // The primary key information could have been retrieved already
            {
                LoadPrimaryKeyMetadata(connection, new List<TableIdentifier> { targetIdentifier }, false, cancellationToken);

                if (!primaryKeys.TryGetValue(targetName, out primaryKey))
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("Failed to load primary key information for target " + targetName);
                    }
                    return;
                }
            }

            // An implicit foreign key on a non-key column is only logged; the pair is still added.
            if ("FOREIGN_KEY_IMPLICIT".Equals(associationKind, StringComparison.Ordinal) && !primaryKey.Columns.Contains(elementName))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture,
                        "'{0}'.'{1}': Implicit foreign key column ('{2}') is not defined as primary key. Was {3}",
                        table.Name, associationNode.ArtifactName, elementName, string.Join(",", primaryKey.Columns));
                }
            }

            var tableSchema = dataSchema.Tables.FirstOrDefault(x => x.Name == targetName);
            if (tableSchema == null)
            {
                LoadTableMetadata(connection, targetIdentifier, useDisplayNamesForCalcViews,
                    dataSchema, identifier, cancellationToken);

                // LoadTableMetadata adds the table under targetName or throws, so First finds it.
                tableSchema = dataSchema.Tables.First(x => x.Name == targetName);
            }

            // All element rows of one association share one AssociationInformation, created on the
            // first row that gets this far.
            if (!result.TryGetValue(associationName, out var associationType))
            {
                associationType = new AssociationInformation(associationName, associationKind, sourceTable, tableSchema);
                result[associationName] = associationType;
            }

            string foreignKeyColumn;
            // Strips the table name from the association name: with DisplayName ORDERS,
            // association "ORDERS.CUST" and element ID give "CUST.ID", and "ORDERS_CUST" gives
            // "_CUST.ID". Any other name leaves just "ID".
            if (associationName.StartsWith(table.DisplayName + ".", StringComparison.Ordinal))
            {
                foreignKeyColumn = associationName.Substring(table.DisplayName.Length + 1) + "." + elementName;
            }
            else if (associationName.StartsWith(table.DisplayName, StringComparison.Ordinal))
            {
                foreignKeyColumn = associationName.Substring(table.DisplayName.Length) + "." + elementName;
            }
            else
            {
                foreignKeyColumn = elementName;
            }

            // If the element is not a column of the target, AUX_ELEMENT_INFO is tried as the
            // column name before the row is dropped.
            if (tableSchema.Columns.SingleOrDefault(c => c.Name == elementName) == null)
            {
                var auxElementName = ToStringValue(row["AUX_ELEMENT_INFO"]);

                if (tableSchema.Columns.SingleOrDefault(c => c.Name == auxElementName) != null)
                {
                    // Strange try with aux name in target
                    elementName = auxElementName;
                }
                else
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat(CultureInfo.InvariantCulture,
                            "'{0}'.'{1}': Neither column '{2}' nor '{3}' can be found in '{4}'",
                            table.Name, associationNode.ArtifactName, elementName, auxElementName, tableSchema.Name);
                    }

                    return;
                }
            }

            // Stores the pair as (source-side column, target column), which HandleAssociations
            // looks up in the source and target tables.
            associationType.AddColumnAssociation(foreignKeyColumn, elementName);

            if (recursive)
            {
                // Recursion reuses visitedTables, so a target already handled returns at once.
                HandleAssociations(targetIdentifier, useDisplayNamesForCalcViews, true, visitedTables, dataSchema, associationsContainer, connection, identifier, cancellationToken);
            }
        }

        /// <summary>
        /// Handles one unmanaged association by parsing its join condition into equality pairs. The
        /// side whose path starts with the association name is the target column, and the other
        /// side is the source column.
        /// </summary>
        private void HandleUnmanagedAssociation(string associationName, string associationKind,
            CdsAssociationTreeNode associationNode, MutableDataTableSchema sourceTable,
            TableIdentifier table, bool useDisplayNamesForCalcViews, bool recursive, HashSet<string> visitedTables,
            IDictionary<string, AssociationInformation> result, MutableDataSchema dataSchema,
            AssociationsManager associationsContainer, OdbcConnection connection, Guid identifier,
            CancellationToken cancellationToken)
        {
            var row = associationNode.Contents;
            // A condition that the parser cannot express as simple column pairs is logged and
            // skipped.
            if (!UnmanagedJoinCondition.TryParse(ToStringValue(row["JOIN_CONDITION"]), out var allAssociations))
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "'{0}'.'{1}': Join condition is too complex",
                        table.Name, associationNode.ArtifactName);
                }

                return;
            }

            // A path naming a target column starts with this prefix once its first component is
            // replaced by the table name.
            var prefix = associationName + ".";
            var targetSchemaName = ToStringValue(row["TARGET_ARTIFACT_SCHEMA_NAME"]);
            var targetTableName = ToStringValue(row["TARGET_ARTIFACT_NAME"]);
            string targetName = CommonMethods.CreateInvariantUniqueName(targetSchemaName, targetTableName);
            var targetIdentifier = new TableIdentifier(targetName, targetTableName, targetSchemaName);

            var tableSchema = dataSchema.Tables.FirstOrDefault(x => x.Name == targetName);
            if (tableSchema == null)
            {
                LoadTableMetadata(connection, targetIdentifier, useDisplayNamesForCalcViews,
                    dataSchema, identifier, cancellationToken);

                // LoadTableMetadata adds the target under targetName or throws, so First finds it.
                tableSchema = dataSchema.Tables.First(x => x.Name == targetName);
            }

            foreach (var association in allAssociations.Components)
            {
                // For association "ORDERS.CUST", left [X, CUST, ID] becomes "ORDERS.CUST.ID",
                // which has the prefix, while right [Y, CUSTOMER_ID] becomes "ORDERS.CUSTOMER_ID",
                // which does not.
                var leftName = ToString(association.Left, table.DisplayName);
                var rightName = ToString(association.Right, table.DisplayName);

                var isLeftForeign = leftName.StartsWith(prefix, StringComparison.Ordinal);
                var isRightForeign = rightName.StartsWith(prefix, StringComparison.Ordinal);

                // Exactly one side must point into the target, or the equality is skipped.
                if (isLeftForeign == isRightForeign)
                {
                    // Both or none of the sides are in the mathing table
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat(CultureInfo.InvariantCulture,
                            "'{0}'.'{1}': Unable to resolve source and target in unmanaged association. Left='{2}' Right='{3}'",
                            table.Name, associationNode.ArtifactName, leftName, rightName);
                    }

                    continue;
                }

                string primaryColumn;
                string foreignColumn;
                if (isLeftForeign)
                {
                    // In the example, the foreign column is "ID" (the prefix removed) and the
                    // primary column is "CUSTOMER_ID" (the first component dropped).
                    primaryColumn = ToColumnName(association.Right);
                    foreignColumn = leftName.Substring(prefix.Length);
                }
                else
                {
                    primaryColumn = ToColumnName(association.Left);
                    foreignColumn = rightName.Substring(prefix.Length);
                }

                // The association is created only once a usable pair exists, so a condition with
                // none adds no relation.
                if (!result.TryGetValue(associationName, out var associationType))
                {
                    associationType = new AssociationInformation(associationName, associationKind, sourceTable,
                        tableSchema);
                    result[associationName] = associationType;
                }

                // Stored as (source column, target column), matching the managed path.
                associationType.AddColumnAssociation(primaryColumn, foreignColumn);
            }
            
            // Recursion to the target happens even when no pair was usable.
            if (recursive)
            {
                HandleAssociations(targetIdentifier, useDisplayNamesForCalcViews, true, visitedTables, dataSchema, 
                    associationsContainer, connection, identifier, cancellationToken);
            }
        }

        /// <summary>
        /// Reads TYPE_NAME to TYPE_ID pairs into dataTypeIdMap. Any exception is swallowed, which
        /// leaves the map empty, or partly filled if it failed midway.
        /// </summary>
        private void InitDataTypeIdMap(OdbcConnection connection, Guid identifier, CancellationToken cancellationToken)
        {
            try
            {
                foreach (DataRow row in MetadataLoaderBase.ExecuteQuery("SELECT TYPE_NAME, TYPE_ID FROM DATA_TYPES", connection, identifier, Logger, cancellationToken, null).Rows)
                {
                    var typeName = ToStringValue(row["TYPE_NAME"]);
                    var typeId = ToNullableInt16(row["TYPE_ID"]);
                    // Rows with a missing type id are skipped; a repeated type name keeps the last
                    // id.
                    if (typeId != null)
                    {
                        dataTypeIdMap[typeName] = typeId.Value;
                    }
                }
            }
            catch (Exception ex)
            { // Fail gracefully in case table DATA_TYPES does not exist
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug("Failed to read data from DATA_TYPES", ex);
                }
            }
        }

        /// <summary>
        /// Walks foreign keys depth-first from a table to the tables it references. It returns each
        /// traversed relation name mapped to the identifier of its foreign-key table, and adds
        /// every table reached to processedTables once. Only objects in tableInformation are
        /// followed, so a view ends the walk with an empty result.
        /// </summary>
        private IDictionary<string, TableIdentifier> FindUsedRelationsRecursive(string foreignKeyTableName,
            IList<RelationInformation> allRelations,
            IList<TableIdentifier> processedTables, HashSet<string> processedFkTableNames = null)
        {
            // Only the outer call creates the set; recursive calls share it so that cycles end.
            processedFkTableNames = processedFkTableNames ?? new HashSet<string>();
            var foundRelations = new Dictionary<string, TableIdentifier>();

            // A null value means the name is not a cached table.
            var tableTupleWithForeignKeyTableName =
                tableInformation.FirstOrDefault(x => x.Key == foreignKeyTableName).Value;

            if (tableTupleWithForeignKeyTableName != null)
            {
                var tableIdentifier = new TableIdentifier(foreignKeyTableName, tableTupleWithForeignKeyTableName.TableName, tableTupleWithForeignKeyTableName.SchemaName);
                // Each table is added once, even when reached through several paths.
                if (processedTables.All(x => x.Name != foreignKeyTableName))
                {
                    processedTables.Add(tableIdentifier);
                }

                foreach (var relation in allRelations)
                {
                    if (relation.ForeignTableName == foreignKeyTableName)
                    {
                        // Relations with the same constraint name overwrite each other, which is
                        // harmless because they also share the same foreign table.
                        foundRelations[relation.ConstraintName] = tableIdentifier;

                        // The current table is marked before recursing. For A→B and B→A, the walk
                        // from B sees A as visited and stops.
                        processedFkTableNames.Add(foreignKeyTableName);
                        if (!processedFkTableNames.Contains(relation.PrimaryTableName))
                        {
                            foreach (var f in FindUsedRelationsRecursive(relation.PrimaryTableName, allRelations,
                                processedTables, processedFkTableNames))
                            {
                                // Results from deeper levels are merged into this level's map.
                                foundRelations[f.Key] = f.Value;
                            }
                        }
                    }
                }
            }

            return foundRelations;
        }
        
        /// <summary>
        /// Records association column pairs as source table, then target table, then source column,
        /// then the set of target columns. The nesting lets a foreign key be checked pair by pair.
        /// </summary>
        private sealed class AssociationsManager
        {
            /// <summary>
            /// Merges an association's column pairs into the nested maps, creating each level on
            /// first use.
            /// </summary>
            internal void Add(AssociationInformation associationInformation)
            {
                if (!associations.TryGetValue(associationInformation.SourceTable.Name, out var temp))
                {
                    temp = new Dictionary<string, Dictionary<string, HashSet<string>>>();
                    associations[associationInformation.SourceTable.Name] = temp;
                }

                if (!temp.TryGetValue(associationInformation.TargetTable.Name, out var temp2))
                {
                    temp2 = new Dictionary<string, HashSet<string>>();
                    temp[associationInformation.TargetTable.Name] = temp2;
                }

                foreach (var columnAssociation in associationInformation.ColumnAssociations)
                {
                    if (!temp2.TryGetValue(columnAssociation.Item1, out var set))
                    {
                        set = new HashSet<string>();
                        temp2[columnAssociation.Item1] = set;
                    }

                    set.Add(columnAssociation.Item2);
                }
            }

            /// <summary>
            /// The foreign table is looked up as the source and the primary table as the target. A
            /// foreign key matches when the association paired its foreign column (Item1) with its
            /// primary column (Item2).
            /// </summary>
            internal bool Contains(string primaryTableName, string foreignTableName, string primaryColumnName, string foreignColumnName)
            {
                if (!associations.TryGetValue(foreignTableName, out var temp))
                {
                    return false;
                }

                if (!temp.TryGetValue(primaryTableName, out var temp2))
                {
                    return false;
                }

                if (!temp2.TryGetValue(foreignColumnName, out var set))
                {
                    return false;
                }

                return set.Contains(primaryColumnName);
            }

            private readonly Dictionary<string, Dictionary<string, Dictionary<string, HashSet<string>>>> associations =
                new Dictionary<string, Dictionary<string, Dictionary<string, HashSet<string>>>>();
        }

        /// <summary>
        /// One row of the CDS artifact query, arranged into a tree of association artifacts and
        /// their elements by parent name.
        /// </summary>
        private sealed class CdsAssociationTreeNode
        {
            public CdsAssociationTreeNode(DataRow row)
            {
                this.ArtifactName = ToStringValue(row["ARTIFACT_NAME"]);
                this.ElementName = ToStringValue(row["ELEMENT_NAME"]);
                this.ParentArtifactName = ToStringValue(row["PARENT_ARTIFACT_NAME"]);
                this.Contents = row;
            }

            public void AddChild(CdsAssociationTreeNode child)
            {
                Children.Add(child);
            }

            /// <summary>
            /// With ElementName ID, artifact A gives the key "A.ID"; with a blank element the key
            /// is just "A".
            /// </summary>
            internal string Key => string.IsNullOrWhiteSpace(this.ElementName) ? this.ArtifactName : $"{this.ArtifactName}.{this.ElementName}";

            internal string ArtifactName { get; }

            internal string ElementName { get; }

            internal string ParentArtifactName { get; }

            internal DataRow Contents { get; }

            internal ICollection<CdsAssociationTreeNode> Children { get; } = new List<CdsAssociationTreeNode>();
        }

        /// <summary>
        /// Collects the column pairs of one association between a source and a target table schema,
        /// in the order they were added; duplicate pairs are kept.
        /// </summary>
        private sealed class AssociationInformation
        {
            public AssociationInformation(string associationName, string associationKind, MutableDataTableSchema sourceTable, MutableDataTableSchema targetTable)
            {
                this.AssociationName = associationName;
                this.AssociationKind = associationKind;
                this.SourceTable = sourceTable;
                this.TargetTable = targetTable;
            }

            internal string AssociationName { get; }
            internal string AssociationKind { get; }
            internal MutableDataTableSchema SourceTable { get; }
            internal MutableDataTableSchema TargetTable { get; }

            /// <summary>
            /// Item1 is the source-side column and Item2 the target-side column.
            /// </summary>
            internal ICollection<Tuple<string, string>> ColumnAssociations { get; } = new List<Tuple<string, string>>();
            internal void AddColumnAssociation(string sourceColumn, string targetColumn)
            {
                this.ColumnAssociations.Add(new Tuple<string, string>(sourceColumn, targetColumn));
            }
        }

        /// <summary>
        /// A foreign key reduced to its two unique table names and the relation name used for it in
        /// the schema.
        /// </summary>
        private sealed class RelationInformation
        {
            public RelationInformation(string primaryTableName, string foreignTableName, string constraintName)
            {
                PrimaryTableName = primaryTableName;
                ForeignTableName = foreignTableName;
                ConstraintName = constraintName;
            }

            internal string ConstraintName { get; }
            internal string ForeignTableName { get; }
            internal string PrimaryTableName { get; }
        }

        /// <summary>
        /// A primary key of one table, with its column names in key position order.
        /// </summary>
        private sealed class PrimaryKeyInformation
        {
            public PrimaryKeyInformation(string constraintName, string tableName, string schemaName, List<string> columns)
            {
                this.ConstraintName = constraintName;
                this.TableName = tableName;
                this.SchemaName = schemaName;
                this.Columns = columns;
            }

            internal string ConstraintName { get; }
            internal string SchemaName { get; }
            internal string TableName { get; }
            internal List<string> Columns { get; }
        }

        /// <summary>
        /// Names a table type used as a function result or procedure output; null names become
        /// empty strings.
        /// </summary>
        private class FunctionReturnValueTableType
        {
            public FunctionReturnValueTableType(string schemaName, string tableTypeName)
            {
                this.SchemaName = schemaName ?? string.Empty;
                this.TableTypeName = tableTypeName ?? string.Empty;
            }

            internal string SchemaName { get; }

            internal string TableTypeName { get; }

            /// <summary>
            /// True for a named view or table type, whose columns come from TABLE_COLUMNS or
            /// VIEW_COLUMNS. False for an inline type, whose columns come from the
            /// parameter-columns catalog views.
            /// </summary>
            internal bool IsNamedType()
            {
                return !string.IsNullOrEmpty(this.TableTypeName);
            }
        }

        /// <summary>
        /// The single table-typed OUT parameter of a procedure, with its name, position and table
        /// type.
        /// </summary>
        private class StoredProcedureOutParameter
        {
            public StoredProcedureOutParameter(string name, int position, FunctionReturnValueTableType tableType)
            {
                this.ParameterName = name;
                this.Position = position;
                this.ParameterType = tableType;
            }

            internal string ParameterName { get; }

            internal int Position { get; }

            internal FunctionReturnValueTableType ParameterType { get; }
        }

        /// <summary>
        /// Cached facts about one view. The public constructor chosen fixes the kind: plain views
        /// keep HasParameters from the listing, while calculation views never have parameters but
        /// keep the catalog and cube names.
        /// </summary>
        private sealed class ViewInformation
        {
            private ViewInformation(string viewName, string schemaName, bool isColumnView, string viewType, string definition, string description, bool hasParameters,
                bool isCalculationView, string catalogName, string calculationViewName)
            {
                this.ViewName = viewName;
                this.SchemaName = schemaName;
                this.IsColumnView = isColumnView;
                this.ViewType = viewType;
                this.Definition = definition;
                this.Description = description;
                this.HasParameters = hasParameters;
                this.IsCalculationView = isCalculationView;
                // Null catalog or cube names become empty strings before being passed to the
                // hierarchy and variable loaders.
                this.CatalogName = catalogName ?? string.Empty;
                this.CalculationViewShortName = calculationViewName ?? string.Empty;
            }

            public ViewInformation(string viewName, string schemaName, bool isColumnView, string viewType, string definition, string description, bool hasParameters)
                : this(viewName, schemaName, isColumnView, viewType, definition, description, hasParameters, false, string.Empty, string.Empty)
            {
            }

            public ViewInformation(string viewName, string schemaName, bool isColumnView, string viewType, string definition, string description, string catalogName, string calculationViewName)
                : this(viewName, schemaName, isColumnView, viewType, definition, description, false, true, catalogName, calculationViewName)
            {
            }

            internal string ViewName { get; }
            internal string SchemaName { get; }
            internal bool IsCalculationView { get; }
            internal bool HasParameters { get; }
            internal string CatalogName { get; }
            internal string CalculationViewShortName { get; }
            internal string Description { get; }
            private bool IsColumnView { get; }
            private string ViewType { get; }
            private string Definition { get; }
            /// <summary>
            /// Filled by LoadParameters; the position comparer orders the parameters and drops ones
            /// it finds equal to entries already held.
            /// </summary>
            internal SortedSet<HanaFunctionParameterMetadata> Parameters { get; } = new SortedSet<HanaFunctionParameterMetadata>(new HanaFunctionParameterMetadata.PositionComparer());

            /// <summary>
            /// These keys become table schema attributes in LoadTableMetadata.
            /// </summary>
            internal Dictionary<string, string> AsDictionary()
            {
                return new Dictionary<string, string>
                       {
                           { "IS_COLUMN_VIEW", this.IsColumnView.ToString(CultureInfo.InvariantCulture) },
                           { "VIEW_TYPE", this.ViewType },
                           { "DEFINITION", this.Definition },
                           { "COMMENTS", this.Description }
                       };
            }
        }

        /// <summary>
        /// Cached facts about one table from the listing query.
        /// </summary>
        private sealed class TableInformation
        {
            public TableInformation(string tablename, string schemaName, bool isColumnTable, string tableType, string description)
            {
                this.TableName = tablename;
                this.SchemaName = schemaName;
                this.IsColumnTable = isColumnTable;
                this.TableType = tableType;
                this.Description = description;
            }

            internal string TableName { get; }

            internal string SchemaName { get; }

            private bool IsColumnTable { get; }

            private string TableType { get; }

            private string Description { get; }

            /// <summary>
            /// These keys become table schema attributes in LoadTableMetadata.
            /// </summary>
            internal Dictionary<string, string> AsDictionary()
            {
                return new Dictionary<string, string>
                       {
                           { "IS_COLUMN_TABLE", this.IsColumnTable.ToString(CultureInfo.InvariantCulture) },
                           { "TABLE_TYPE", this.TableType },
                           { "COMMENTS", this.Description }
                       };
            }
        }

        /// <summary>
        /// A function that passed listing checks. ReturnType is set while the parameters are
        /// scanned and is non-null for every function still cached.
        /// </summary>
        private sealed class FunctionInformation
        {
            internal FunctionInformation(string functionName, string schemaName, bool isUnicode)
            {
                this.FunctionName = functionName;
                this.SchemaName = schemaName;
                this.IsUnicode = isUnicode;
            }

            internal string FunctionName { get; }

            internal string SchemaName { get; }

            internal FunctionReturnValueTableType ReturnType { get; set; }

            private bool IsUnicode { get; }

            /// <summary>
            /// Input parameters in position order.
            /// </summary>
            internal SortedSet<HanaFunctionParameterMetadata> Parameters { get; } = new SortedSet<HanaFunctionParameterMetadata>(new HanaFunctionParameterMetadata.PositionComparer());

            internal Dictionary<string, string> AsDictionary()
            {
                return new Dictionary<string, string>
                       {
                           { "IS_UNICODE", this.IsUnicode.ToString(CultureInfo.InvariantCulture) }
                       };
            }
        }

        /// <summary>
        /// A procedure that passed listing checks, with its table OUT parameter and its input
        /// parameters.
        /// </summary>
        private sealed class StoredProcedureInformation
        {
            internal StoredProcedureInformation(string procedureName, string schemaName, bool isUnicode)
            {
                this.ProcedureName = procedureName;
                this.SchemaName = schemaName;
                this.IsUnicode = isUnicode;
            }

            internal string ProcedureName { get; }

            internal string SchemaName { get; }

            internal StoredProcedureOutParameter OutParameter { get; set; }

            private bool IsUnicode { get; }

            /// <summary>
            /// Input parameters of any direction other than OUT and RETURN, in position order.
            /// </summary>
            internal SortedSet<HanaFunctionParameterMetadata> InParameters { get; } = new SortedSet<HanaFunctionParameterMetadata>(new HanaFunctionParameterMetadata.PositionComparer());

            internal Dictionary<string, string> AsDictionary()
            {
                return new Dictionary<string, string>
                       {
                           { "IS_UNICODE", this.IsUnicode.ToString(CultureInfo.InvariantCulture) }
                       };
            }
        }
    }
}
