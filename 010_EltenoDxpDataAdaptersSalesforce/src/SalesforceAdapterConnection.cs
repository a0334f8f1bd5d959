/*
 * Serves Salesforce data through an ODBC driver: it lists objects and procedures, reads their
 * column metadata into table schemas, derives relations from a built-in foreign-key list, and
 * streams query results into an SbdfTableWriter. ExecuteQueryCore derives column metadata,
 * rewrites and formats the SQL, and passes a callback to the native query tracker service. That
 * callback is QueryExecution, which reads the driver's rows and converts each value with a
 * delegate built once per column. GetTableRelationsCore grows a set of tables over the key list
 * and then reuses GetTableSchemasCore to load both ends of each relation. The methods that talk to
 * the driver open their own OdbcConnection inside a SalesforceUserMutex keyed by the user name and
 * dispose it before returning, and the exclusion set and key list are static and shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Adapters.Salesforce.Properties;

namespace Elteno.Dxp.Data.Adapters.Salesforce
{
    using DataTable = System.Data.DataTable;
    using DataRow = System.Data.DataRow;

    /// <summary>
    /// Instances hold only the adapter and the credentials. No connection, reader or cache is kept
    /// between calls, so the Core methods can be called in any order and more than once. The base
    /// class receives the execution context, and ExecuteQueryCore later fetches the query tracker
    /// service from it.
    /// </summary>
    internal sealed class SalesforceAdapterConnection : DataAdapterConnection
    {
        /// <summary>
        /// One static logger is shared by all instances. It gets debug output for failed opens,
        /// errors for ODBC failures while reading metadata or running a query, a warning for each
        /// unlisted type pair in CreateValueWriter, and the results passed to Logger.Trace. Where a
        /// message is formatted, the call is guarded by IsErrorEnabled or IsWarnEnabled, so no
        /// string is built when that level is off.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SalesforceAdapterConnection));
        /// <summary>
        /// Attribute key that marks an identifier or schema as a procedure. GetTablesCore puts it
        /// on every procedure identifier, and GetTableSchemasCore tests only whether the key is
        /// present before copying it onto the schema. As a result, a table identifier that carries
        /// this key with any value, even False, is handled as a procedure.
        /// </summary>
        internal const string IsProcedureAttributeName = "IsProcedure";

        /// <summary>
        /// Built once when the type is initialized and read only by GetTablesCore. Each TABLE_NAME
        /// is tested with one hash lookup, so a longer list adds no per-row cost.
        /// </summary>
        private static readonly ISet<string> TablesToExclude = CreateTablesToExcludeSet();
        /// <summary>
        /// Read twice in each GetTableRelationsCore call: first to grow the set of tables to load,
        /// then to decide which relations to emit. Both passes walk the entries in their declared
        /// order, so relations are added to the schema in this list's order. No code in this class
        /// adds to or removes from the list after it is built.
        /// </summary>
        private static readonly IList<ForeignKey> KnownForeignKeys = CreateForeignKeyList();

        /// <summary>
        /// One hour. ODBC CommandTimeout is given in seconds.
        /// </summary>
        private const int QueryTimeout = 3600; // seconds

        /// <summary>
        /// Supplies the connection string through GetConnectionString, and the SandboxUrl that is
        /// reported to the query tracker.
        /// </summary>
        private readonly SalesforceAdapter adapter;
        /// <summary>
        /// Passed to GetConnectionString for every connection, and its Username keys
        /// SalesforceUserMutex. When it is null, ExecuteQueryCore reports the current Windows
        /// identity name as the user instead.
        /// </summary>
        private readonly AdapterCredentialsValue credentials;

        /// <summary>
        /// Stores its arguments without validation and opens nothing. The first connection is made
        /// when one of the Core methods runs.
        /// </summary>
        public SalesforceAdapterConnection(SalesforceAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
            : base(executionContext)
        {
            this.adapter = adapter;
            this.credentials = credentials;
        }

        /// <summary>
        /// Evaluated on every read, so each new connection gets whatever GetConnectionString
        /// returns at that moment. This class keeps no copy of the string.
        /// </summary>
        private string ConnectionString => adapter.GetConnectionString(credentials);

        /// <summary>
        /// The caller creates and disposes the connection, and on a true result the connection is
        /// open and ready for commands. Only OdbcException is turned into an error value; any other
        /// exception thrown by Open reaches the caller unchanged.
        /// </summary>
        internal static bool TryOpenConnection(OdbcConnection connection, out DataAdapterMethodError error)
        {
            try
            {
                connection.Open();
                error = null;
            }
            catch (OdbcException exception)
            {
                Logger.Debug("Failed to connect.", exception);
                // Any ODBC failure during Open is reported as a connection/password error, even
                // when the cause is something else, such as the network.
                error = DataAdapterMethodError.CreateConnectionPasswordError(exception.Message);
            }
            // Returns true only when Open succeeded. On failure the exception is logged at debug
            // level only.
            return error == null;
        }

        /// <summary>
        /// Rewrites the query before SalesforceQueryFormatter sees it. ExecuteQueryCore uses the
        /// rewritten query only for formatting, while the column metadata and the error log keep
        /// the original query. The method is static and needs no connection instance.
        /// </summary>
        internal static SqlQuery TransformQuery(SqlQuery query)
        {
            IDictionary<string, string> nameMapping;
            // Boolean expressions are converted first, then identifiers longer than 128 characters
            // are shortened; the returned name mapping is not used.
            return LimitIdentifierNameLengths.Transform(BooleanExpressionConversions.Transform(query), 128, out nameMapping);
        }

        /// <summary>
        /// Builds everything a query needs before any connection opens: column types and metadata
        /// from the original query, the driver SQL with its column ordinals, and the information
        /// reported to the tracker. The connection is opened only inside QueryExecution, which the
        /// tracker runs through the callback, so a formatting failure happens before any driver
        /// work. The method returns the tracker's ExecuteQuery result unchanged.
        /// </summary>
        protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
        {
            // Filled by FormatQuery. Entry i is the reader ordinal that holds schema column i, and
            // QueryExecution uses it both to read the driver's type and to pick each row value.
            // For example, ordinals {2, 0, 1} mean schema column 0 is read from reader field 2,
            // and schema column 1 from field 0.
            IReadOnlyList<int> columnOrdinals;
            // Each element is the .NET type a result column is expected to have. QueryExecution
            // treats this list as the schema side when it chooses a value writer.
            var columnRuntimeTypes = new List<Type>();
            // columnRuntimeTypes is filled by this call in column order; QueryExecution indexes it
            // alongside columnOrdinals, so both lists must have the same length and order.
            var tableMetadata = TypeInformation.GetSbdfTableMetadata(query, columnRuntimeTypes);

            // tableMetadata was already taken from the untransformed query above, so shortening
            // identifiers here does not feed into the result metadata; only the SQL text is
            // affected.
            var transformedQuery = TransformQuery(query);
            // This one string is later set as CommandText, reported to the tracker and the monitor
            // scope, and included in query-error messages, so all of them show exactly what the
            // driver ran.
            var queryString = SalesforceQueryFormatter.FormatQuery(transformedQuery, schema.DataSchema, out columnOrdinals);

            // These values only describe the source to the tracker; none of them is used to
            // connect. Url is SandboxUrl unless that is null, empty or whitespace, in which case a
            // fixed login URL is reported. For example, a SandboxUrl of three spaces reports the
            // fixed URL.
            var dataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>
            {
                { "Url", string.IsNullOrWhiteSpace(adapter.SandboxUrl) ? "https://login.salesforce.com/" : adapter.SandboxUrl },
                { "UserName", credentials != null ? credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName() },
            });
            // Maps the tracker's known key names onto the keys in dataSourceInfo.
            var keyLookup = new ReadOnlyAttributes(new Dictionary<string, string>
            {
                { "Server", "Url" },
                { "DatabaseUser", "UserName" },
            });
            // Assembled as a mutable object, then frozen with AsImmutable before the tracker gets
            // it. DataSourceType identifies this adapter to the tracker through
            // SalesforceAdapterFactory.TypeIdSingleton, and logContext travels along wrapped as
            // ReadOnlyAttributes.
            var queryExecutionInfo = new MutableQueryExecutionInfo
            {
                QueryString = queryString,
                DataSourceType = SalesforceAdapterFactory.TypeIdSingleton,
                DataSourceInfo = dataSourceInfo,
                KnownKeyLookup = keyLookup,
                LogContext = new ReadOnlyAttributes(logContext),
            }.AsImmutable();

            // The query runs inside the tracker service; the tracker supplies the diagnostics
            // object that QueryExecution fills in.
            return ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(
                queryExecutionInfo,
                executionDia => QueryExecution(
                    query,
                    queryString,
                    columnOrdinals,
                    columnRuntimeTypes,
                    tableMetadata,
                    resultWriter,
                    executionDia,
                    cancellationToken),
                cancellationToken);
        }

        /// <summary>
        /// Opens one connection, reads the driver's Tables metadata and then its Procedures
        /// metadata, and returns identifiers for both, tables first and procedures after. The out
        /// list is assigned before any work starts and filled in place. When an error is returned,
        /// the caller still gets whatever was added before it; for example, if only the procedures
        /// read fails, the list holds every table.
        /// </summary>
        protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            var builder = new List<TableIdentifier>();
            tables = builder;
            // The lambda returns null on success or the first error it meets. It stops at that
            // error without reading any more metadata.
            return CancellationHelper.Execute(cancellationToken, () =>
            {
                // SalesforceUserMutex is held for the whole connection lifetime, so at most one
                // connection per user name is open here at a time; the same applies to the other
                // connections opened in this class.
                using (new SalesforceUserMutex(credentials.Username))
                using (var connection = new OdbcConnection(ConnectionString))
                {
                    DataAdapterMethodError error;
                    // A failed open returns its error at once, and the using blocks still dispose
                    // the connection and release the mutex.
                    if (!TryOpenConnection(connection, out error))
                    {
                        return error;
                    }

                    DataTable tablesTable;
                    // Fetches the driver's Tables metadata collection. A non-null error means no
                    // table was added and the procedures are not read.
                    error = MetadataLoader.GetMetadata(connection, "Tables", out tablesTable, Logger);
                    if (error != null)
                    {
                        return error;
                    }
                    // The LINQ query below is lazy: the row reads, casts and CreateTableIdentifier
                    // calls all run during AddRange. Because AddRange is inside this try, an
                    // OdbcException raised while enumerating is caught here.
                    try
                    {
                        // Object names listed in TablesToExclude are left out of the table list.
                        // Procedures are not filtered.
                        var tableIdentifiers = tablesTable.Rows.Cast<DataRow>()
                            .Select(row => (string)row["TABLE_NAME"])
                            .Where(name => !TablesToExclude.Contains(name))
                            .Select(name => CreateTableIdentifier(false, name));
                        // Identifiers are appended in the order the driver's rows arrive, with no
                        // sorting. Each one gets the table# id prefix and the tables group.
                        builder.AddRange(tableIdentifiers);
                    }
                    catch (OdbcException exception)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("Failed to retrieve list of tables.", exception);
                        }
                        // The driver's message becomes the error text, and the exception itself
                        // goes only to the log.
                        return DataAdapterMethodError.CreateUnknownExternalError(exception.Message);
                    }

                    DataTable proceduresTable;
                    // Procedures are read on the same open connection, after the tables are
                    // already in the list.
                    error = MetadataLoader.GetMetadata(connection, "Procedures", out proceduresTable, Logger);
                    if (error != null)
                    {
                        return error;
                    }
                    // One attribute dictionary instance is shared by every procedure identifier.
                    var procAttributes = new Dictionary<string, string>
                    {
                        { IsProcedureAttributeName, bool.TrueString },
                        { "SupportsCustomRelations", bool.FalseString },
                    };
                    try
                    {
                        // Each procedure gets the procedure# id prefix and the procedures group,
                        // and carries the shared attribute dictionary. That is how
                        // GetTableSchemasCore later recognizes it through
                        // IsProcedureAttributeName.
                        var procIdentifiers = proceduresTable.Rows.Cast<DataRow>()
                            .Select(row => (string)row["PROCEDURE_NAME"])
                            .Select(name => CreateTableIdentifier(true, name, procAttributes));
                        builder.AddRange(procIdentifiers);
                    }
                    catch (OdbcException exception)
                    {
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error("Failed to retrieve list of procedures.", exception);
                        }
                        return DataAdapterMethodError.CreateUnknownExternalError(exception.Message);
                    }
                }
                Logger.Trace(builder);
                // Null tells the caller the listing succeeded. Every error path inside the using
                // blocks has already returned.
                return null;
            });
        }

        /// <summary>
        /// Uses one connection for all requested tables and produces one schema per identifier, in
        /// the order the identifiers are enumerated. The first metadata error stops the loop and is
        /// returned, and the schemas built so far stay in the out list. GetTableRelationsCore calls
        /// this method directly with its own expanded set of tables.
        /// </summary>
        protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            var builder = new List<DataTableSchema>();
            tableSchemas = builder;
            return CancellationHelper.Execute(cancellationToken, () =>
            {
                // The mutex and connection are held across the whole loop, not taken again for
                // each table.
                using (new SalesforceUserMutex(this.credentials.Username))
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    DataAdapterMethodError error;
                    if (!TryOpenConnection(connection, out error))
                    {
                        return error;
                    }
                    // Reassigned by each GetMetadata call. The default value only gives the
                    // variable a value before the loop.
                    DataTable metadata = default(DataTable);
                    // The sequence is enumerated once. When it is the HashSet from
                    // GetTableRelationsCore, tables are processed in the set's enumeration order,
                    // not the order the caller first supplied.
                    foreach (var table in tables)
                    {
                        // Only the presence of the attribute matters here; its value is never
                        // read.
                        var isProcedure = table.Attributes.ContainsKey(IsProcedureAttributeName);
                        // The schema takes both the identifier's Name and its DisplayName, but
                        // relation matching later looks only at DisplayName.
                        var schema = new MutableDataTableSchema(table.Name, table.DisplayName);
                        // Every schema gets these three attributes. Group carries the identifier's
                        // DisplayGroup, and TableDisplayName repeats the display name.
                        schema.Attributes.Add("CaseInsensitiveCollation", bool.FalseString);
                        schema.Attributes.Add("Group", table.DisplayGroup);
                        schema.Attributes.Add("TableDisplayName", table.DisplayName);
                        // Procedures are also marked as not supporting relations or on-demand
                        // loading; plain tables get none of these extra attributes.
                        if (isProcedure)
                        {
                            schema.Attributes.Add(IsProcedureAttributeName, bool.TrueString);
                            schema.Attributes.Add("SupportsRelations", bool.FalseString);
                            schema.Attributes.Add("SupportsOnDemand", bool.FalseString);
                        }
                        // Columns are looked up by display name, not by id, because the driver
                        // knows objects by their bare names. The metadata table is filled anew
                        // for each table.
                        error = MetadataLoader.GetMetadata(connection, isProcedure ? "ProcedureColumns" : "Columns", new[] { null, null, table.DisplayName }, out metadata, Logger);
                        // A failure for one table aborts all the remaining tables, and schemas
                        // already built stay in the out list.
                        if (error != null)
                        {
                            return error;
                        }
                        // Column names are made unique ignoring case, so two columns that differ
                        // only in case get distinct names such as "Foo" and "foo (2)".
                        var takenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        // Columns are added in the driver's row order, which sets the column order
                        // of the schema.
                        foreach (DataRow row in metadata.Rows)
                        {
                            var originalColumnName = (string)row["COLUMN_NAME"];
                            var typeName = (string)row["TYPE_NAME"];
                            // The boxed value is unboxed directly to int, so this cast succeeds
                            // only when the driver returns COLUMN_SIZE as Int32.
                            var precision = (int)row["COLUMN_SIZE"];
                            // DECIMAL_DIGITS can be DBNull, or a value that is not a short; either
                            // way scale becomes 0.
                            var scale = (row["DECIMAL_DIGITS"] as short?).GetValueOrDefault();
                            // An unknown type name yields null here, and the column is still added
                            // with that null value type.
                            var valueType = CreateDataValueType(typeName, precision, scale);
                            // Because takenNames ignores case, driver columns Id, ID and Id (2)
                            // become Id, ID (2) and Id (2) (2). The second clashes with Id, and
                            // the third then clashes with ID (2).
                            var columnName = CreateUniqueName(originalColumnName, takenNames);
                            // The chosen name is stored, not the original, so later clashes also
                            // see the suffixed names.
                            takenNames.Add(columnName);
                            var column = schema.AddColumn(columnName, valueType);
                            // The driver's original type name, precision and scale are kept as
                            // attributes. The numbers are written with the invariant culture, so
                            // they read the same under any locale.
                            column.Attributes.Add("ExternalDataType", typeName);
                            column.Attributes.Add("ExternalPrecision", precision.ToString(CultureInfo.InvariantCulture));
                            column.Attributes.Add("ExternalScale", scale.ToString(CultureInfo.InvariantCulture));
                            if (isProcedure)
                            {
                                column.Attributes.Add("SupportsDataOnDemandFilter", bool.FalseString);
                            }
                        }
                        // Callers receive the immutable form; the mutable schema is not used after
                        // this line.
                        builder.Add(schema.AsImmutable());
                    }
                }
                Logger.Trace(builder);
                return null;
            });
        }

        /// <summary>
        /// Relations come only from the built-in key list, never from driver metadata. Starting
        /// from the requested tables, it adds parent tables, loads schemas for all of them in one
        /// GetTableSchemasCore call, then creates a relation for every listed key whose two tables
        /// and two columns are present. Every key is checked in that second pass, so relations
        /// between the added parents can appear as well. For example, requesting Contact without
        /// recursion adds Account and User, and keys such as Account.OwnerId to User are then
        /// emitted when those columns exist.
        /// </summary>
        protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tableIdentifiers, bool recursive, out IReadOnlyList<DataRelationSchema> relations)
        {
            // A set removes duplicates, so each table's schema is loaded only once even when
            // several keys point to it.
            var tablesToGet = new HashSet<TableIdentifier>(tableIdentifiers);
            // ForeignKey does not override Equals, so Contains compares references. That works
            // because every entry comes from the same KnownForeignKeys instances, and it keeps any
            // key from being followed twice across passes.
            var followedForeignKeys = new List<ForeignKey>();
            bool additionalTablesAdded;
            do
            {
                // Reset at the start of each pass so the loop condition reflects only this pass's
                // additions.
                additionalTablesAdded = false;
                // The closure starts from the requested tables and adds the primary-key table of
                // every known key whose foreign-key table is already included. Without the
                // recursive flag this runs once, adding only direct parents.
                foreach (var fk in KnownForeignKeys.Where(fk => !followedForeignKeys.Contains(fk) && tablesToGet.Any(t => t.DisplayName == fk.ForeignKeyTable)).ToList())
                {
                    // Added tables are always plain tables, never procedures. A key whose
                    // primary-key table is in TablesToExclude is still followed here.
                    var otherTable = CreateTableIdentifier(false, fk.PrimaryKeyTable);
                    // The loop repeats only while a pass adds a new table, so self-references such
                    // as Account.ParentId to Account, and cycles, still end.
                    additionalTablesAdded |= tablesToGet.Add(otherTable);
                    // Recorded even when its parent table was already in the set, so the key is
                    // not examined again in later passes.
                    followedForeignKeys.Add(fk);
                }
            } while (recursive && additionalTablesAdded);

            IReadOnlyList<DataTableSchema> tableSchemas;
            // Schemas are loaded for every table in the closure, including parents the caller did
            // not ask for, because a relation needs both ends present.
            DataAdapterMethodError error = GetTableSchemasCore(cancellationToken, tablesToGet, out tableSchemas);
            if (error != null)
            {
                // On failure the out value is null rather than a partial list, unlike
                // GetTablesCore and GetTableSchemasCore.
                relations = null;
                return error;
            }

            // The loaded schemas are copied into one mutable data schema, so that relations can
            // refer to its tables and columns.
            var schema = new MutableDataSchema();
            foreach (var tableSchema in tableSchemas)
            {
                schema.Tables.Add(tableSchema.AsMutable());
            }
            // All keys are scanned, not only the followed ones, so a key is also emitted when both
            // of its tables were requested directly.
            foreach (var key in KnownForeignKeys)
            {
                // A relation is created only when both tables and both named columns are present.
                // Each lookup is skipped once an earlier one has failed, and any missing piece
                // drops the key without an error.
                var foreignKeyTable = schema.Tables.FirstOrDefault(t => t.DisplayName == key.ForeignKeyTable);
                var primaryKeyTable = foreignKeyTable == null ? null : schema.Tables.FirstOrDefault(t => t.DisplayName == key.PrimaryKeyTable);
                var foreignKeyColumn = primaryKeyTable == null ? null : foreignKeyTable.Columns.FirstOrDefault(c => c.Name == key.ForeignKeyColumn);
                var primaryKeyColumn = foreignKeyColumn == null ? null : primaryKeyTable.Columns.FirstOrDefault(c => c.Name == key.PrimaryKeyColumn);
                // Column matches use the schema's column names, which may carry a suffix from
                // CreateUniqueName, and they compare exactly, case included.
                if (primaryKeyColumn != null)
                {
                    // The relation name uses the foreign-key table and column, which are unique
                    // across the key list, so the name stays unique too.
                    var relationName = string.Format(CultureInfo.InvariantCulture, "FK_{0}_{1}", key.ForeignKeyTable, key.ForeignKeyColumn);
                    // The primary-key table is passed first and the foreign-key table second, and
                    // the column pair follows the same order. For Contact.ReportsToId to Contact,
                    // both ends are the same table and the relation is named
                    // FK_Contact_ReportsToId.
                    schema.AddRelation(relationName, primaryKeyTable, foreignKeyTable).AddColumnPair(primaryKeyColumn, foreignKeyColumn);
                }
            }
            // The relations are read back from the immutable form of the assembled schema and
            // copied into a new list.
            relations = schema.AsImmutable().Relations.ToList();
            Logger.Trace(relations);
            // Null signals success; relations may be empty when no listed key had both ends
            // present.
            return null;
        }

        /// <summary>
        /// Object names left out of the table list. Names are compared case-sensitively.
        /// </summary>
        private static ISet<string> CreateTablesToExcludeSet()
        {
            return new HashSet<string>
            {
                "ActivityHistory",
                "AggregateResult",
                "AttachedContentDocument",
                "CollaborationGroupRecord",
                "CombinedAttachment",
                "ContentDocumentLink",
                "DatacloudCompany",
                "DatacloudContact",
                "DatacloudDandBCompany",
                "DatacloudSocialHandle",
                "DcSocialProfile",
                "DcSocialProfileHandle",
                "EmailStatus",
                "FeedLike",
                "FeedTrackedChange",
                "FieldDefinition",
                "IdeaComment",
                "ListViewChartInstance",
                "LookedUpFromActivity",
                "Name",
                "NoteAndAttachment",
                "OpenActivity",
                "OwnedContentDocument",
                "PlatformAction",
                "ProcessInstanceHistory",
                "UserRecordAccess",
                "Vote",
            };
        }

        /// <summary>
        /// Immutable description of one built-in foreign key; the table names are compared against
        /// the display names of tables.
        /// </summary>
        private class ForeignKey
        {
            /// <summary>
            /// Set only in the constructor and exposed read-only. Because Equals is not overridden,
            /// two entries with identical names would still count as different keys.
            /// </summary>
            private readonly string foreignKeyTable;
            private readonly string foreignKeyColumn;
            private readonly string primaryKeyTable;
            private readonly string primaryKeyColumn;

            /// <summary>
            /// Arguments are stored as given, with no null or empty checks.
            /// </summary>
            public ForeignKey(string foreignKeyTable, string foreignKeyColumn, string primaryKeyTable, string primaryKeyColumn)
            {
                this.foreignKeyTable = foreignKeyTable;
                this.foreignKeyColumn = foreignKeyColumn;
                this.primaryKeyTable = primaryKeyTable;
                this.primaryKeyColumn = primaryKeyColumn;
            }

            public string ForeignKeyTable => foreignKeyTable;

            public string ForeignKeyColumn => foreignKeyColumn;

            public string PrimaryKeyTable => primaryKeyTable;

            public string PrimaryKeyColumn => primaryKeyColumn;
        }

        /// <summary>
        /// The built-in relation list. Table and column names must match the display names and
        /// column names the driver reports exactly, case included, or the key is skipped.
        /// </summary>
        private static IList<ForeignKey> CreateForeignKeyList()
        {
            // Entries are grouped by foreign-key table and point at the parent's Id column. The
            // list includes self-references such as Account.ParentId and Contact.ReportsToId. It
            // also includes child tables such as ActivityHistory that TablesToExclude hides from
            // the table list; their keys still apply when such a table is requested by identifier.
            return new List<ForeignKey>
            {
                new ForeignKey("AcceptedEventRelation", "CreatedById", "User", "Id"),
                new ForeignKey("AcceptedEventRelation", "EventId", "Event", "Id"),
                new ForeignKey("AcceptedEventRelation", "LastModifiedById", "User", "Id"),
                new ForeignKey("Account", "CreatedById", "User", "Id"),
                new ForeignKey("Account", "DandbCompanyId", "DandBCompany", "Id"),
                new ForeignKey("Account", "LastModifiedById", "User", "Id"),
                new ForeignKey("Account", "MasterRecordId", "Account", "Id"),
                new ForeignKey("Account", "OwnerId", "User", "Id"),
                new ForeignKey("Account", "ParentId", "Account", "Id"),
                new ForeignKey("AccountCleanInfo", "AccountId", "Account", "Id"),
                new ForeignKey("AccountCleanInfo", "CreatedById", "User", "Id"),
                new ForeignKey("AccountCleanInfo", "LastModifiedById", "User", "Id"),
                new ForeignKey("AccountCleanInfo", "LastStatusChangedById", "User", "Id"),
                new ForeignKey("AccountContactRole", "AccountId", "Account", "Id"),
                new ForeignKey("AccountContactRole", "ContactId", "Contact", "Id"),
                new ForeignKey("AccountContactRole", "CreatedById", "User", "Id"),
                new ForeignKey("AccountContactRole", "LastModifiedById", "User", "Id"),
                new ForeignKey("AccountFeed", "ParentId", "Account", "Id"),
                new ForeignKey("AccountHistory", "AccountId", "Account", "Id"),
                new ForeignKey("AccountPartner", "AccountFromId", "Account", "Id"),
                new ForeignKey("AccountPartner", "AccountToId", "Account", "Id"),
                new ForeignKey("AccountPartner", "CreatedById", "User", "Id"),
                new ForeignKey("AccountPartner", "LastModifiedById", "User", "Id"),
                new ForeignKey("AccountPartner", "OpportunityId", "Opportunity", "Id"),
                new ForeignKey("AccountShare", "AccountId", "Account", "Id"),
                new ForeignKey("AccountShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("ActionLinkGroupTemplate", "CreatedById", "User", "Id"),
                new ForeignKey("ActionLinkGroupTemplate", "LastModifiedById", "User", "Id"),
                new ForeignKey("ActionLinkTemplate", "ActionLinkGroupTemplateId", "ActionLinkGroupTemplate", "Id"),
                new ForeignKey("ActionLinkTemplate", "CreatedById", "User", "Id"),
                new ForeignKey("ActionLinkTemplate", "LastModifiedById", "User", "Id"),
                new ForeignKey("ActivityHistory", "AccountId", "Account", "Id"),
                new ForeignKey("ActivityHistory", "CreatedById", "User", "Id"),
                new ForeignKey("ActivityHistory", "LastModifiedById", "User", "Id"),
                new ForeignKey("AdditionalNumber", "CreatedById", "User", "Id"),
                new ForeignKey("AdditionalNumber", "LastModifiedById", "User", "Id"),
                new ForeignKey("Announcement", "CreatedById", "User", "Id"),
                new ForeignKey("Announcement", "FeedItemId", "FeedItem", "Id"),
                new ForeignKey("Announcement", "LastModifiedById", "User", "Id"),
                new ForeignKey("Announcement", "ParentId", "CollaborationGroup", "Id"),
                new ForeignKey("ApexClass", "CreatedById", "User", "Id"),
                new ForeignKey("ApexClass", "LastModifiedById", "User", "Id"),
                new ForeignKey("ApexComponent", "CreatedById", "User", "Id"),
                new ForeignKey("ApexComponent", "LastModifiedById", "User", "Id"),
                new ForeignKey("ApexPage", "CreatedById", "User", "Id"),
                new ForeignKey("ApexPage", "LastModifiedById", "User", "Id"),
                new ForeignKey("ApexTestQueueItem", "ApexClassId", "ApexClass", "Id"),
                new ForeignKey("ApexTestQueueItem", "CreatedById", "User", "Id"),
                new ForeignKey("ApexTestResult", "ApexClassId", "ApexClass", "Id"),
                new ForeignKey("ApexTestResult", "ApexLogId", "ApexLog", "Id"),
                new ForeignKey("ApexTestResult", "AsyncApexJobId", "AsyncApexJob", "Id"),
                new ForeignKey("ApexTestResult", "QueueItemId", "ApexTestQueueItem", "Id"),
                new ForeignKey("ApexTrigger", "CreatedById", "User", "Id"),
                new ForeignKey("ApexTrigger", "LastModifiedById", "User", "Id"),
                new ForeignKey("AppMenuItem", "CreatedById", "User", "Id"),
                new ForeignKey("AppMenuItem", "LastModifiedById", "User", "Id"),
                new ForeignKey("Asset", "AccountId", "Account", "Id"),
                new ForeignKey("Asset", "ContactId", "Contact", "Id"),
                new ForeignKey("Asset", "CreatedById", "User", "Id"),
                new ForeignKey("Asset", "LastModifiedById", "User", "Id"),
                new ForeignKey("Asset", "OwnerId", "User", "Id"),
                new ForeignKey("Asset", "Product2Id", "Product2", "Id"),
                new ForeignKey("AssetFeed", "ParentId", "Asset", "Id"),
                new ForeignKey("AssetHistory", "AssetId", "Asset", "Id"),
                new ForeignKey("AssetShare", "AssetId", "Asset", "Id"),
                new ForeignKey("AssetShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("AssignmentRule", "CreatedById", "User", "Id"),
                new ForeignKey("AssignmentRule", "LastModifiedById", "User", "Id"),
                new ForeignKey("AsyncApexJob", "ApexClassId", "ApexClass", "Id"),
                new ForeignKey("AsyncApexJob", "CreatedById", "User", "Id"),
                new ForeignKey("AttachedContentDocument", "ContentDocumentId", "ContentDocument", "Id"),
                new ForeignKey("AttachedContentDocument", "CreatedById", "User", "Id"),
                new ForeignKey("AttachedContentDocument", "LastModifiedById", "User", "Id"),
                new ForeignKey("AttachedContentDocument", "LinkedEntityId", "Contract", "Id"),
                new ForeignKey("AuraDefinition", "AuraDefinitionBundleId", "AuraDefinitionBundle", "Id"),
                new ForeignKey("AuraDefinition", "CreatedById", "User", "Id"),
                new ForeignKey("AuraDefinition", "LastModifiedById", "User", "Id"),
                new ForeignKey("AuraDefinitionBundle", "CreatedById", "User", "Id"),
                new ForeignKey("AuraDefinitionBundle", "LastModifiedById", "User", "Id"),
                new ForeignKey("AuthConfig", "CreatedById", "User", "Id"),
                new ForeignKey("AuthConfig", "LastModifiedById", "User", "Id"),
                new ForeignKey("AuthConfigProviders", "AuthConfigId", "AuthConfig", "Id"),
                new ForeignKey("AuthConfigProviders", "CreatedById", "User", "Id"),
                new ForeignKey("AuthConfigProviders", "LastModifiedById", "User", "Id"),
                new ForeignKey("AuthSession", "LoginHistoryId", "LoginHistory", "Id"),
                new ForeignKey("AuthSession", "UsersId", "User", "Id"),
                new ForeignKey("BrandTemplate", "CreatedById", "User", "Id"),
                new ForeignKey("BrandTemplate", "LastModifiedById", "User", "Id"),
                new ForeignKey("BusinessHours", "CreatedById", "User", "Id"),
                new ForeignKey("BusinessHours", "LastModifiedById", "User", "Id"),
                new ForeignKey("BusinessProcess", "CreatedById", "User", "Id"),
                new ForeignKey("BusinessProcess", "LastModifiedById", "User", "Id"),
                new ForeignKey("CallCenter", "CreatedById", "User", "Id"),
                new ForeignKey("CallCenter", "LastModifiedById", "User", "Id"),
                new ForeignKey("Campaign", "CampaignMemberRecordTypeId", "RecordType", "Id"),
                new ForeignKey("Campaign", "CreatedById", "User", "Id"),
                new ForeignKey("Campaign", "LastModifiedById", "User", "Id"),
                new ForeignKey("Campaign", "OwnerId", "User", "Id"),
                new ForeignKey("Campaign", "ParentId", "Campaign", "Id"),
                new ForeignKey("CampaignFeed", "ParentId", "Campaign", "Id"),
                new ForeignKey("CampaignMember", "CampaignId", "Campaign", "Id"),
                new ForeignKey("CampaignMember", "ContactId", "Contact", "Id"),
                new ForeignKey("CampaignMember", "CreatedById", "User", "Id"),
                new ForeignKey("CampaignMember", "LastModifiedById", "User", "Id"),
                new ForeignKey("CampaignMember", "LeadId", "Lead", "Id"),
                new ForeignKey("CampaignMemberStatus", "CreatedById", "User", "Id"),
                new ForeignKey("CampaignMemberStatus", "LastModifiedById", "User", "Id"),
                new ForeignKey("CampaignShare", "CampaignId", "Campaign", "Id"),
                new ForeignKey("CampaignShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("Case", "AccountId", "Account", "Id"),
                new ForeignKey("Case", "AssetId", "Asset", "Id"),
                new ForeignKey("Case", "ContactId", "Contact", "Id"),
                new ForeignKey("Case", "CreatedById", "User", "Id"),
                new ForeignKey("Case", "LastModifiedById", "User", "Id"),
                new ForeignKey("Case", "ParentId", "Case", "Id"),
                new ForeignKey("CaseComment", "ParentId", "Case", "Id"),
                new ForeignKey("CaseContactRole", "CasesId", "Case", "Id"),
                new ForeignKey("CaseContactRole", "ContactId", "Contact", "Id"),
                new ForeignKey("CaseContactRole", "CreatedById", "User", "Id"),
                new ForeignKey("CaseContactRole", "LastModifiedById", "User", "Id"),
                new ForeignKey("CaseFeed", "ParentId", "Case", "Id"),
                new ForeignKey("CaseHistory", "CaseId", "Case", "Id"),
                new ForeignKey("CaseShare", "CaseId", "Case", "Id"),
                new ForeignKey("CaseShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("CaseSolution", "CaseId", "Case", "Id"),
                new ForeignKey("CaseSolution", "CreatedById", "User", "Id"),
                new ForeignKey("CaseSolution", "SolutionId", "Solution", "Id"),
                new ForeignKey("CaseStatus", "CreatedById", "User", "Id"),
                new ForeignKey("CaseStatus", "LastModifiedById", "User", "Id"),
                new ForeignKey("CaseTeamMember", "CreatedById", "User", "Id"),
                new ForeignKey("CaseTeamMember", "LastModifiedById", "User", "Id"),
                new ForeignKey("CaseTeamMember", "ParentId", "Case", "Id"),
                new ForeignKey("CaseTeamMember", "TeamRoleId", "CaseTeamRole", "Id"),
                new ForeignKey("CaseTeamMember", "TeamTemplateMemberId", "CaseTeamTemplateMember", "Id"),
                new ForeignKey("CaseTeamRole", "CreatedById", "User", "Id"),
                new ForeignKey("CaseTeamRole", "LastModifiedById", "User", "Id"),
                new ForeignKey("CaseTeamTemplate", "CreatedById", "User", "Id"),
                new ForeignKey("CaseTeamTemplate", "LastModifiedById", "User", "Id"),
                new ForeignKey("CaseTeamTemplateMember", "CreatedById", "User", "Id"),
                new ForeignKey("CaseTeamTemplateMember", "LastModifiedById", "User", "Id"),
                new ForeignKey("CaseTeamTemplateRecord", "CreatedById", "User", "Id"),
                new ForeignKey("CaseTeamTemplateRecord", "ParentId", "Case", "Id"),
                new ForeignKey("CaseTeamTemplateRecord", "TeamTemplateId", "CaseTeamTemplate", "Id"),
                new ForeignKey("CategoryData", "CreatedById", "User", "Id"),
                new ForeignKey("CategoryData", "LastModifiedById", "User", "Id"),
                new ForeignKey("CategoryNode", "CreatedById", "User", "Id"),
                new ForeignKey("CategoryNode", "LastModifiedById", "User", "Id"),
                new ForeignKey("ClientBrowser", "UsersId", "User", "Id"),
                new ForeignKey("CollaborationGroup", "AnnouncementId", "Announcement", "Id"),
                new ForeignKey("CollaborationGroup", "CreatedById", "User", "Id"),
                new ForeignKey("CollaborationGroup", "LastModifiedById", "User", "Id"),
                new ForeignKey("CollaborationGroup", "OwnerId", "User", "Id"),
                new ForeignKey("CollaborationGroupFeed", "ParentId", "CollaborationGroup", "Id"),
                new ForeignKey("CollaborationGroupMember", "CollaborationGroupId", "CollaborationGroup", "Id"),
                new ForeignKey("CollaborationGroupMember", "CreatedById", "User", "Id"),
                new ForeignKey("CollaborationGroupMember", "LastModifiedById", "User", "Id"),
                new ForeignKey("CollaborationGroupMember", "MemberId", "User", "Id"),
                new ForeignKey("CollaborationGroupMemberRequest", "CollaborationGroupId", "CollaborationGroup", "Id"),
                new ForeignKey("CollaborationGroupMemberRequest", "CreatedById", "User", "Id"),
                new ForeignKey("CollaborationGroupMemberRequest", "LastModifiedById", "User", "Id"),
                new ForeignKey("CollaborationGroupRecord", "CollaborationGroupId", "CollaborationGroup", "Id"),
                new ForeignKey("CollaborationGroupRecord", "CreatedById", "User", "Id"),
                new ForeignKey("CollaborationGroupRecord", "LastModifiedById", "User", "Id"),
                new ForeignKey("CollaborationInvitation", "CreatedById", "User", "Id"),
                new ForeignKey("CollaborationInvitation", "LastModifiedById", "User", "Id"),
                new ForeignKey("CombinedAttachment", "CreatedById", "User", "Id"),
                new ForeignKey("CombinedAttachment", "LastModifiedById", "User", "Id"),
                new ForeignKey("CombinedAttachment", "ParentId", "Contract", "Id"),
                new ForeignKey("Community", "CreatedById", "User", "Id"),
                new ForeignKey("Community", "LastModifiedById", "User", "Id"),
                new ForeignKey("ConnectedApplication", "CreatedById", "User", "Id"),
                new ForeignKey("ConnectedApplication", "LastModifiedById", "User", "Id"),
                new ForeignKey("Contact", "AccountId", "Account", "Id"),
                new ForeignKey("Contact", "CreatedById", "User", "Id"),
                new ForeignKey("Contact", "LastModifiedById", "User", "Id"),
                new ForeignKey("Contact", "MasterRecordId", "Contact", "Id"),
                new ForeignKey("Contact", "OwnerId", "User", "Id"),
                new ForeignKey("Contact", "ReportsToId", "Contact", "Id"),
                new ForeignKey("ContactCleanInfo", "ContactId", "Contact", "Id"),
                new ForeignKey("ContactCleanInfo", "CreatedById", "User", "Id"),
                new ForeignKey("ContactCleanInfo", "LastModifiedById", "User", "Id"),
                new ForeignKey("ContactCleanInfo", "LastStatusChangedById", "User", "Id"),
                new ForeignKey("ContactFeed", "ParentId", "Contact", "Id"),
                new ForeignKey("ContactHistory", "ContactId", "Contact", "Id"),
                new ForeignKey("ContactShare", "ContactId", "Contact", "Id"),
                new ForeignKey("ContactShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("ContentDistribution", "ContentVersionId", "ContentVersion", "Id"),
                new ForeignKey("ContentDistribution", "CreatedById", "User", "Id"),
                new ForeignKey("ContentDistribution", "LastModifiedById", "User", "Id"),
                new ForeignKey("ContentDistribution", "OwnerId", "User", "Id"),
                new ForeignKey("ContentDistributionView", "CreatedById", "User", "Id"),
                new ForeignKey("ContentDistributionView", "DistributionId", "ContentDistribution", "Id"),
                new ForeignKey("ContentDocument", "CreatedById", "User", "Id"),
                new ForeignKey("ContentDocument", "LastModifiedById", "User", "Id"),
                new ForeignKey("ContentDocument", "LatestPublishedVersionId", "ContentVersion", "Id"),
                new ForeignKey("ContentDocument", "OwnerId", "User", "Id"),
                new ForeignKey("ContentDocumentFeed", "ParentId", "ContentDocument", "Id"),
                new ForeignKey("ContentDocumentHistory", "ContentDocumentId", "ContentDocument", "Id"),
                new ForeignKey("ContentDocumentLink", "ContentDocumentId", "ContentDocument", "Id"),
                new ForeignKey("ContentFolder", "CreatedById", "User", "Id"),
                new ForeignKey("ContentFolder", "LastModifiedById", "User", "Id"),
                new ForeignKey("ContentFolder", "ParentContentFolderId", "ContentFolder", "Id"),
                new ForeignKey("ContentFolderMember", "ChildRecordId", "ContentDocument", "Id"),
                new ForeignKey("ContentFolderMember", "CreatedById", "User", "Id"),
                new ForeignKey("ContentFolderMember", "LastModifiedById", "User", "Id"),
                new ForeignKey("ContentFolderMember", "ParentContentFolderId", "ContentFolder", "Id"),
                new ForeignKey("ContentVersion", "ContentDocumentId", "ContentDocument", "Id"),
                new ForeignKey("ContentVersion", "CreatedById", "User", "Id"),
                new ForeignKey("ContentVersion", "ExternalDataSourceId", "ExternalDataSource", "Id"),
                new ForeignKey("ContentVersion", "LastModifiedById", "User", "Id"),
                new ForeignKey("ContentVersion", "OwnerId", "User", "Id"),
                new ForeignKey("ContentVersionHistory", "ContentVersionId", "ContentVersion", "Id"),
                new ForeignKey("Contract", "AccountId", "Account", "Id"),
                new ForeignKey("Contract", "ActivatedById", "User", "Id"),
                new ForeignKey("Contract", "CompanySignedId", "User", "Id"),
                new ForeignKey("Contract", "CreatedById", "User", "Id"),
                new ForeignKey("Contract", "CustomerSignedId", "Contact", "Id"),
                new ForeignKey("Contract", "LastModifiedById", "User", "Id"),
                new ForeignKey("Contract", "OwnerId", "User", "Id"),
                new ForeignKey("Contract", "Pricebook2Id", "Pricebook2", "Id"),
                new ForeignKey("ContractContactRole", "ContactId", "Contact", "Id"),
                new ForeignKey("ContractContactRole", "ContractId", "Contract", "Id"),
                new ForeignKey("ContractContactRole", "CreatedById", "User", "Id"),
                new ForeignKey("ContractContactRole", "LastModifiedById", "User", "Id"),
                new ForeignKey("ContractFeed", "ParentId", "Contract", "Id"),
                new ForeignKey("ContractHistory", "ContractId", "Contract", "Id"),
                new ForeignKey("ContractStatus", "CreatedById", "User", "Id"),
                new ForeignKey("ContractStatus", "LastModifiedById", "User", "Id"),
                new ForeignKey("CorsWhitelistEntry", "CreatedById", "User", "Id"),
                new ForeignKey("CorsWhitelistEntry", "LastModifiedById", "User", "Id"),
                new ForeignKey("CronTrigger", "CreatedById", "User", "Id"),
                new ForeignKey("CronTrigger", "CronJobDetailId", "CronJobDetail", "Id"),
                new ForeignKey("CronTrigger", "LastModifiedById", "User", "Id"),
                new ForeignKey("CustomObjectUserLicenseMetrics", "UserLicenseId", "UserLicense", "Id"),
                new ForeignKey("CustomPermission", "CreatedById", "User", "Id"),
                new ForeignKey("CustomPermission", "LastModifiedById", "User", "Id"),
                new ForeignKey("CustomPermissionDependency", "CreatedById", "User", "Id"),
                new ForeignKey("CustomPermissionDependency", "CustomPermissionId", "CustomPermission", "Id"),
                new ForeignKey("CustomPermissionDependency", "LastModifiedById", "User", "Id"),
                new ForeignKey("CustomPermissionDependency", "RequiredCustomPermissionId", "CustomPermission", "Id"),
                new ForeignKey("DandBCompany", "CreatedById", "User", "Id"),
                new ForeignKey("DandBCompany", "LastModifiedById", "User", "Id"),
                new ForeignKey("Dashboard", "CreatedById", "User", "Id"),
                new ForeignKey("Dashboard", "FolderId", "Folder", "Id"),
                new ForeignKey("Dashboard", "LastModifiedById", "User", "Id"),
                new ForeignKey("Dashboard", "RunningUserId", "User", "Id"),
                new ForeignKey("DashboardComponent", "DashboardId", "Dashboard", "Id"),
                new ForeignKey("DashboardComponentFeed", "ParentId", "DashboardComponent", "Id"),
                new ForeignKey("DashboardFeed", "ParentId", "Dashboard", "Id"),
                new ForeignKey("DatacloudOwnedEntity", "CreatedById", "User", "Id"),
                new ForeignKey("DatacloudOwnedEntity", "LastModifiedById", "User", "Id"),
                new ForeignKey("DatacloudOwnedEntity", "PurchaseUsageId", "DatacloudPurchaseUsage", "Id"),
                new ForeignKey("DatacloudOwnedEntity", "UserId", "User", "Id"),
                new ForeignKey("DatacloudPurchaseUsage", "CreatedById", "User", "Id"),
                new ForeignKey("DatacloudPurchaseUsage", "LastModifiedById", "User", "Id"),
                new ForeignKey("DatacloudPurchaseUsage", "UserId", "User", "Id"),
                new ForeignKey("DatacloudSocialHandle", "DatacloudContactId", "DatacloudContact", "Id"),
                new ForeignKey("DcSocialProfileHandle", "DcSocialProfileId", "DcSocialProfile", "Id"),
                new ForeignKey("DeclinedEventRelation", "CreatedById", "User", "Id"),
                new ForeignKey("DeclinedEventRelation", "EventId", "Event", "Id"),
                new ForeignKey("DeclinedEventRelation", "LastModifiedById", "User", "Id"),
                new ForeignKey("Document", "AuthorId", "User", "Id"),
                new ForeignKey("Document", "CreatedById", "User", "Id"),
                new ForeignKey("Document", "FolderId", "Folder", "Id"),
                new ForeignKey("Document", "LastModifiedById", "User", "Id"),
                new ForeignKey("DocumentAttachmentMap", "CreatedById", "User", "Id"),
                new ForeignKey("Domain", "CreatedById", "User", "Id"),
                new ForeignKey("Domain", "LastModifiedById", "User", "Id"),
                new ForeignKey("DomainSite", "CreatedById", "User", "Id"),
                new ForeignKey("DomainSite", "DomainId", "Domain", "Id"),
                new ForeignKey("DomainSite", "LastModifiedById", "User", "Id"),
                new ForeignKey("DomainSite", "SiteId", "Site", "Id"),
                new ForeignKey("DuplicateRecordItem", "CreatedById", "User", "Id"),
                new ForeignKey("DuplicateRecordItem", "DuplicateRecordSetId", "DuplicateRecordSet", "Id"),
                new ForeignKey("DuplicateRecordItem", "LastModifiedById", "User", "Id"),
                new ForeignKey("DuplicateRecordSet", "CreatedById", "User", "Id"),
                new ForeignKey("DuplicateRecordSet", "DuplicateRuleId", "DuplicateRule", "Id"),
                new ForeignKey("DuplicateRecordSet", "LastModifiedById", "User", "Id"),
                new ForeignKey("DuplicateRule", "CreatedById", "User", "Id"),
                new ForeignKey("DuplicateRule", "LastModifiedById", "User", "Id"),
                new ForeignKey("EmailDomainKey", "CreatedById", "User", "Id"),
                new ForeignKey("EmailDomainKey", "LastModifiedById", "User", "Id"),
                new ForeignKey("EmailServicesAddress", "CreatedById", "User", "Id"),
                new ForeignKey("EmailServicesAddress", "FunctionId", "EmailServicesFunction", "Id"),
                new ForeignKey("EmailServicesAddress", "LastModifiedById", "User", "Id"),
                new ForeignKey("EmailServicesFunction", "CreatedById", "User", "Id"),
                new ForeignKey("EmailServicesFunction", "LastModifiedById", "User", "Id"),
                new ForeignKey("EmailStatus", "CreatedById", "User", "Id"),
                new ForeignKey("EmailStatus", "LastModifiedById", "User", "Id"),
                new ForeignKey("EmailStatus", "TaskId", "Task", "Id"),
                new ForeignKey("EmailTemplate", "CreatedById", "User", "Id"),
                new ForeignKey("EmailTemplate", "FolderId", "Folder", "Id"),
                new ForeignKey("EmailTemplate", "LastModifiedById", "User", "Id"),
                new ForeignKey("EmailTemplate", "OwnerId", "User", "Id"),
                new ForeignKey("EntityDefinition", "PublisherId", "Publisher", "Id"),
                new ForeignKey("EntityDefinition", "RunningUserEntityAccessId", "UserEntityAccess", "Id"),
                new ForeignKey("EntityParticle", "EntityDefinitionId", "EntityDefinition", "Id"),
                new ForeignKey("EntityParticle", "FieldDefinitionId", "FieldDefinition", "Id"),
                new ForeignKey("EntityParticle", "ServiceDataTypeId", "DataType", "Id"),
                new ForeignKey("EntitySubscription", "SubscriberId", "User", "Id"),
                new ForeignKey("Event", "AccountId", "Account", "Id"),
                new ForeignKey("Event", "CreatedById", "User", "Id"),
                new ForeignKey("Event", "LastModifiedById", "User", "Id"),
                new ForeignKey("EventFeed", "ParentId", "Event", "Id"),
                new ForeignKey("EventLogFile", "CreatedById", "User", "Id"),
                new ForeignKey("EventLogFile", "LastModifiedById", "User", "Id"),
                new ForeignKey("EventRelation", "CreatedById", "User", "Id"),
                new ForeignKey("EventRelation", "EventId", "Event", "Id"),
                new ForeignKey("EventRelation", "LastModifiedById", "User", "Id"),
                new ForeignKey("ExternalDataSource", "CreatedById", "User", "Id"),
                new ForeignKey("ExternalDataSource", "LargeIconId", "StaticResource", "Id"),
                new ForeignKey("ExternalDataSource", "LastModifiedById", "User", "Id"),
                new ForeignKey("ExternalDataSource", "SmallIconId", "StaticResource", "Id"),
                new ForeignKey("ExternalDataUserAuth", "CreatedById", "User", "Id"),
                new ForeignKey("ExternalDataUserAuth", "LastModifiedById", "User", "Id"),
                new ForeignKey("ExternalDataUserAuth", "UserId", "User", "Id"),
                new ForeignKey("FeedComment", "InsertedById", "User", "Id"),
                new ForeignKey("FeedItem", "BestCommentId", "FeedComment", "Id"),
                new ForeignKey("FeedLike", "CreatedById", "User", "Id"),
                new ForeignKey("FeedLike", "InsertedById", "User", "Id"),
                new ForeignKey("FeedPollChoice", "CreatedById", "User", "Id"),
                new ForeignKey("FeedPollVote", "ChoiceId", "FeedPollChoice", "Id"),
                new ForeignKey("FeedPollVote", "CreatedById", "User", "Id"),
                new ForeignKey("FieldDefinition", "ControllingFieldDefinitionId", "FieldDefinition", "Id"),
                new ForeignKey("FieldDefinition", "EntityDefinitionId", "EntityDefinition", "Id"),
                new ForeignKey("FieldDefinition", "LastModifiedById", "User", "Id"),
                new ForeignKey("FieldDefinition", "PublisherId", "Publisher", "Id"),
                new ForeignKey("FieldDefinition", "ServiceDataTypeId", "DataType", "Id"),
                new ForeignKey("FieldPermissions", "ParentId", "PermissionSet", "Id"),
                new ForeignKey("FlowInterview", "CreatedById", "User", "Id"),
                new ForeignKey("FlowInterview", "LastModifiedById", "User", "Id"),
                new ForeignKey("Folder", "CreatedById", "User", "Id"),
                new ForeignKey("Folder", "LastModifiedById", "User", "Id"),
                new ForeignKey("ForecastShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("GrantedByLicense", "CreatedById", "User", "Id"),
                new ForeignKey("GrantedByLicense", "CustomPermissionId", "CustomPermission", "Id"),
                new ForeignKey("GrantedByLicense", "LastModifiedById", "User", "Id"),
                new ForeignKey("GrantedByLicense", "PermissionSetLicenseId", "PermissionSetLicense", "Id"),
                new ForeignKey("Group", "CreatedById", "User", "Id"),
                new ForeignKey("Group", "LastModifiedById", "User", "Id"),
                new ForeignKey("GroupMember", "GroupId", "Group", "Id"),
                new ForeignKey("Holiday", "CreatedById", "User", "Id"),
                new ForeignKey("Holiday", "LastModifiedById", "User", "Id"),
                new ForeignKey("Idea", "CommunityId", "Community", "Id"),
                new ForeignKey("Idea", "CreatedById", "User", "Id"),
                new ForeignKey("Idea", "LastCommentId", "IdeaComment", "Id"),
                new ForeignKey("Idea", "LastModifiedById", "User", "Id"),
                new ForeignKey("Idea", "ParentIdeaId", "Idea", "Id"),
                new ForeignKey("Idea", "RecordTypeId", "RecordType", "Id"),
                new ForeignKey("IdeaComment", "CreatedById", "User", "Id"),
                new ForeignKey("IdeaComment", "IdeaId", "Idea", "Id"),
                new ForeignKey("InstalledMobileApp", "ConnectedApplicationId", "ConnectedApplication", "Id"),
                new ForeignKey("InstalledMobileApp", "CreatedById", "User", "Id"),
                new ForeignKey("InstalledMobileApp", "LastModifiedById", "User", "Id"),
                new ForeignKey("InstalledMobileApp", "UserId", "User", "Id"),
                new ForeignKey("Lead", "ConvertedAccountId", "Account", "Id"),
                new ForeignKey("Lead", "ConvertedContactId", "Contact", "Id"),
                new ForeignKey("Lead", "ConvertedOpportunityId", "Opportunity", "Id"),
                new ForeignKey("Lead", "CreatedById", "User", "Id"),
                new ForeignKey("Lead", "DandbCompanyId", "DandBCompany", "Id"),
                new ForeignKey("Lead", "LastModifiedById", "User", "Id"),
                new ForeignKey("Lead", "MasterRecordId", "Lead", "Id"),
                new ForeignKey("LeadCleanInfo", "CreatedById", "User", "Id"),
                new ForeignKey("LeadCleanInfo", "LastModifiedById", "User", "Id"),
                new ForeignKey("LeadCleanInfo", "LastStatusChangedById", "User", "Id"),
                new ForeignKey("LeadCleanInfo", "LeadId", "Lead", "Id"),
                new ForeignKey("LeadFeed", "ParentId", "Lead", "Id"),
                new ForeignKey("LeadHistory", "LeadId", "Lead", "Id"),
                new ForeignKey("LeadShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("LeadShare", "LeadId", "Lead", "Id"),
                new ForeignKey("LeadStatus", "CreatedById", "User", "Id"),
                new ForeignKey("LeadStatus", "LastModifiedById", "User", "Id"),
                new ForeignKey("ListView", "CreatedById", "User", "Id"),
                new ForeignKey("ListView", "LastModifiedById", "User", "Id"),
                new ForeignKey("ListViewChart", "CreatedById", "User", "Id"),
                new ForeignKey("ListViewChart", "LastModifiedById", "User", "Id"),
                new ForeignKey("ListViewChart", "OwnerId", "User", "Id"),
                new ForeignKey("ListViewChartInstance", "ListViewChartId", "ListViewChart", "Id"),
                new ForeignKey("ListViewChartInstance", "ListViewContextId", "ListView", "Id"),
                new ForeignKey("LoginGeo", "CreatedById", "User", "Id"),
                new ForeignKey("LoginGeo", "LastModifiedById", "User", "Id"),
                new ForeignKey("LoginIp", "UsersId", "User", "Id"),
                new ForeignKey("LookedUpFromActivity", "AccountId", "Account", "Id"),
                new ForeignKey("LookedUpFromActivity", "CreatedById", "User", "Id"),
                new ForeignKey("LookedUpFromActivity", "LastModifiedById", "User", "Id"),
                new ForeignKey("Macro", "CreatedById", "User", "Id"),
                new ForeignKey("Macro", "LastModifiedById", "User", "Id"),
                new ForeignKey("MacroHistory", "MacroId", "Macro", "Id"),
                new ForeignKey("MacroShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("MacroShare", "ParentId", "Macro", "Id"),
                new ForeignKey("MailmergeTemplate", "CreatedById", "User", "Id"),
                new ForeignKey("MailmergeTemplate", "LastModifiedById", "User", "Id"),
                new ForeignKey("MatchingRule", "CreatedById", "User", "Id"),
                new ForeignKey("MatchingRule", "LastModifiedById", "User", "Id"),
                new ForeignKey("MatchingRuleItem", "CreatedById", "User", "Id"),
                new ForeignKey("MatchingRuleItem", "LastModifiedById", "User", "Id"),
                new ForeignKey("MatchingRuleItem", "MatchingRuleId", "MatchingRule", "Id"),
                new ForeignKey("MobileDeviceRegistrar", "CreatedById", "User", "Id"),
                new ForeignKey("MobileDeviceRegistrar", "LastModifiedById", "User", "Id"),
                new ForeignKey("Name", "ProfileId", "Profile", "Id"),
                new ForeignKey("Name", "RecordTypeId", "RecordType", "Id"),
                new ForeignKey("Name", "UserRoleId", "UserRole", "Id"),
                new ForeignKey("NamedCredential", "CreatedById", "User", "Id"),
                new ForeignKey("NamedCredential", "LastModifiedById", "User", "Id"),
                new ForeignKey("Note", "CreatedById", "User", "Id"),
                new ForeignKey("Note", "LastModifiedById", "User", "Id"),
                new ForeignKey("Note", "OwnerId", "User", "Id"),
                new ForeignKey("NoteAndAttachment", "CreatedById", "User", "Id"),
                new ForeignKey("NoteAndAttachment", "LastModifiedById", "User", "Id"),
                new ForeignKey("NoteAndAttachment", "OwnerId", "User", "Id"),
                new ForeignKey("OauthToken", "AppMenuItemId", "AppMenuItem", "Id"),
                new ForeignKey("OauthToken", "UserId", "User", "Id"),
                new ForeignKey("ObjectPermissions", "CreatedById", "User", "Id"),
                new ForeignKey("ObjectPermissions", "LastModifiedById", "User", "Id"),
                new ForeignKey("ObjectPermissions", "ParentId", "PermissionSet", "Id"),
                new ForeignKey("OpenActivity", "AccountId", "Account", "Id"),
                new ForeignKey("OpenActivity", "CreatedById", "User", "Id"),
                new ForeignKey("OpenActivity", "LastModifiedById", "User", "Id"),
                new ForeignKey("Opportunity", "AccountId", "Account", "Id"),
                new ForeignKey("Opportunity", "CampaignId", "Campaign", "Id"),
                new ForeignKey("Opportunity", "CreatedById", "User", "Id"),
                new ForeignKey("Opportunity", "LastModifiedById", "User", "Id"),
                new ForeignKey("Opportunity", "OwnerId", "User", "Id"),
                new ForeignKey("Opportunity", "Pricebook2Id", "Pricebook2", "Id"),
                new ForeignKey("OpportunityCompetitor", "CreatedById", "User", "Id"),
                new ForeignKey("OpportunityCompetitor", "LastModifiedById", "User", "Id"),
                new ForeignKey("OpportunityCompetitor", "OpportunityId", "Opportunity", "Id"),
                new ForeignKey("OpportunityContactRole", "ContactId", "Contact", "Id"),
                new ForeignKey("OpportunityContactRole", "CreatedById", "User", "Id"),
                new ForeignKey("OpportunityContactRole", "LastModifiedById", "User", "Id"),
                new ForeignKey("OpportunityContactRole", "OpportunityId", "Opportunity", "Id"),
                new ForeignKey("OpportunityFeed", "ParentId", "Opportunity", "Id"),
                new ForeignKey("OpportunityFieldHistory", "OpportunityId", "Opportunity", "Id"),
                new ForeignKey("OpportunityHistory", "CreatedById", "User", "Id"),
                new ForeignKey("OpportunityHistory", "OpportunityId", "Opportunity", "Id"),
                new ForeignKey("OpportunityLineItem", "CreatedById", "User", "Id"),
                new ForeignKey("OpportunityLineItem", "LastModifiedById", "User", "Id"),
                new ForeignKey("OpportunityLineItem", "OpportunityId", "Opportunity", "Id"),
                new ForeignKey("OpportunityLineItem", "PricebookEntryId", "PricebookEntry", "Id"),
                new ForeignKey("OpportunityLineItem", "Product2Id", "Product2", "Id"),
                new ForeignKey("OpportunityPartner", "AccountToId", "Account", "Id"),
                new ForeignKey("OpportunityPartner", "CreatedById", "User", "Id"),
                new ForeignKey("OpportunityPartner", "LastModifiedById", "User", "Id"),
                new ForeignKey("OpportunityPartner", "OpportunityId", "Opportunity", "Id"),
                new ForeignKey("OpportunityShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("OpportunityShare", "OpportunityId", "Opportunity", "Id"),
                new ForeignKey("OpportunityStage", "CreatedById", "User", "Id"),
                new ForeignKey("OpportunityStage", "LastModifiedById", "User", "Id"),
                new ForeignKey("Order", "AccountId", "Account", "Id"),
                new ForeignKey("Order", "ActivatedById", "User", "Id"),
                new ForeignKey("Order", "BillToContactId", "Contact", "Id"),
                new ForeignKey("Order", "CompanyAuthorizedById", "User", "Id"),
                new ForeignKey("Order", "ContractId", "Contract", "Id"),
                new ForeignKey("Order", "CreatedById", "User", "Id"),
                new ForeignKey("Order", "CustomerAuthorizedById", "Contact", "Id"),
                new ForeignKey("Order", "LastModifiedById", "User", "Id"),
                new ForeignKey("Order", "OriginalOrderId", "Order", "Id"),
                new ForeignKey("Order", "Pricebook2Id", "Pricebook2", "Id"),
                new ForeignKey("Order", "ShipToContactId", "Contact", "Id"),
                new ForeignKey("OrderFeed", "ParentId", "Order", "Id"),
                new ForeignKey("OrderHistory", "OrderId", "Order", "Id"),
                new ForeignKey("OrderItem", "CreatedById", "User", "Id"),
                new ForeignKey("OrderItem", "LastModifiedById", "User", "Id"),
                new ForeignKey("OrderItem", "OrderId", "Order", "Id"),
                new ForeignKey("OrderItem", "OriginalOrderItemId", "OrderItem", "Id"),
                new ForeignKey("OrderItem", "PricebookEntryId", "PricebookEntry", "Id"),
                new ForeignKey("OrderItemFeed", "ParentId", "OrderItem", "Id"),
                new ForeignKey("OrderItemHistory", "OrderItemId", "OrderItem", "Id"),
                new ForeignKey("OrderShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("OrderShare", "OrderId", "Order", "Id"),
                new ForeignKey("OrgWideEmailAddress", "CreatedById", "User", "Id"),
                new ForeignKey("OrgWideEmailAddress", "LastModifiedById", "User", "Id"),
                new ForeignKey("Organization", "CreatedById", "User", "Id"),
                new ForeignKey("Organization", "LastModifiedById", "User", "Id"),
                new ForeignKey("OwnedContentDocument", "ContentDocumentId", "ContentDocument", "Id"),
                new ForeignKey("OwnedContentDocument", "CreatedById", "User", "Id"),
                new ForeignKey("OwnedContentDocument", "LastModifiedById", "User", "Id"),
                new ForeignKey("OwnedContentDocument", "OwnerId", "User", "Id"),
                new ForeignKey("Partner", "AccountFromId", "Account", "Id"),
                new ForeignKey("Partner", "AccountToId", "Account", "Id"),
                new ForeignKey("Partner", "CreatedById", "User", "Id"),
                new ForeignKey("Partner", "LastModifiedById", "User", "Id"),
                new ForeignKey("Partner", "OpportunityId", "Opportunity", "Id"),
                new ForeignKey("PartnerRole", "CreatedById", "User", "Id"),
                new ForeignKey("PartnerRole", "LastModifiedById", "User", "Id"),
                new ForeignKey("Period", "FiscalYearSettingsId", "FiscalYearSettings", "Id"),
                new ForeignKey("PermissionSet", "CreatedById", "User", "Id"),
                new ForeignKey("PermissionSet", "LastModifiedById", "User", "Id"),
                new ForeignKey("PermissionSet", "ProfileId", "Profile", "Id"),
                new ForeignKey("PermissionSet", "UserLicenseId", "UserLicense", "Id"),
                new ForeignKey("PermissionSetAssignment", "AssigneeId", "User", "Id"),
                new ForeignKey("PermissionSetAssignment", "PermissionSetId", "PermissionSet", "Id"),
                new ForeignKey("PermissionSetLicense", "CreatedById", "User", "Id"),
                new ForeignKey("PermissionSetLicense", "LastModifiedById", "User", "Id"),
                new ForeignKey("PermissionSetLicenseAssign", "AssigneeId", "User", "Id"),
                new ForeignKey("PermissionSetLicenseAssign", "CreatedById", "User", "Id"),
                new ForeignKey("PermissionSetLicenseAssign", "LastModifiedById", "User", "Id"),
                new ForeignKey("PermissionSetLicenseAssign", "PermissionSetLicenseId", "PermissionSetLicense", "Id"),
                new ForeignKey("PlatformAction", "InvokedByUserId", "User", "Id"),
                new ForeignKey("Pricebook2", "CreatedById", "User", "Id"),
                new ForeignKey("Pricebook2", "LastModifiedById", "User", "Id"),
                new ForeignKey("Pricebook2History", "Pricebook2Id", "Pricebook2", "Id"),
                new ForeignKey("PricebookEntry", "CreatedById", "User", "Id"),
                new ForeignKey("PricebookEntry", "LastModifiedById", "User", "Id"),
                new ForeignKey("PricebookEntry", "Pricebook2Id", "Pricebook2", "Id"),
                new ForeignKey("PricebookEntry", "Product2Id", "Product2", "Id"),
                new ForeignKey("ProcessDefinition", "CreatedById", "User", "Id"),
                new ForeignKey("ProcessDefinition", "LastModifiedById", "User", "Id"),
                new ForeignKey("ProcessInstance", "CreatedById", "User", "Id"),
                new ForeignKey("ProcessInstance", "LastActorId", "User", "Id"),
                new ForeignKey("ProcessInstance", "LastModifiedById", "User", "Id"),
                new ForeignKey("ProcessInstance", "ProcessDefinitionId", "ProcessDefinition", "Id"),
                new ForeignKey("ProcessInstance", "SubmittedById", "User", "Id"),
                new ForeignKey("ProcessInstanceHistory", "CreatedById", "User", "Id"),
                new ForeignKey("ProcessInstanceHistory", "ProcessInstanceId", "ProcessInstance", "Id"),
                new ForeignKey("ProcessInstanceNode", "CreatedById", "User", "Id"),
                new ForeignKey("ProcessInstanceNode", "LastActorId", "User", "Id"),
                new ForeignKey("ProcessInstanceNode", "LastModifiedById", "User", "Id"),
                new ForeignKey("ProcessInstanceNode", "ProcessInstanceId", "ProcessInstance", "Id"),
                new ForeignKey("ProcessInstanceNode", "ProcessNodeId", "ProcessNode", "Id"),
                new ForeignKey("ProcessInstanceStep", "CreatedById", "User", "Id"),
                new ForeignKey("ProcessInstanceStep", "ProcessInstanceId", "ProcessInstance", "Id"),
                new ForeignKey("ProcessInstanceWorkitem", "CreatedById", "User", "Id"),
                new ForeignKey("ProcessInstanceWorkitem", "ProcessInstanceId", "ProcessInstance", "Id"),
                new ForeignKey("ProcessNode", "ProcessDefinitionId", "ProcessDefinition", "Id"),
                new ForeignKey("Product2", "CreatedById", "User", "Id"),
                new ForeignKey("Product2", "LastModifiedById", "User", "Id"),
                new ForeignKey("Product2Feed", "ParentId", "Product2", "Id"),
                new ForeignKey("Product2History", "Product2Id", "Product2", "Id"),
                new ForeignKey("Profile", "CreatedById", "User", "Id"),
                new ForeignKey("Profile", "LastModifiedById", "User", "Id"),
                new ForeignKey("Profile", "UserLicenseId", "UserLicense", "Id"),
                new ForeignKey("PushTopic", "CreatedById", "User", "Id"),
                new ForeignKey("PushTopic", "LastModifiedById", "User", "Id"),
                new ForeignKey("QueueSobject", "CreatedById", "User", "Id"),
                new ForeignKey("QueueSobject", "QueueId", "Group", "Id"),
                new ForeignKey("RecentlyViewed", "ProfileId", "Profile", "Id"),
                new ForeignKey("RecentlyViewed", "RecordTypeId", "RecordType", "Id"),
                new ForeignKey("RecentlyViewed", "UserRoleId", "UserRole", "Id"),
                new ForeignKey("RecordType", "CreatedById", "User", "Id"),
                new ForeignKey("RecordType", "LastModifiedById", "User", "Id"),
                new ForeignKey("RelationshipDomain", "ChildSobjectId", "EntityDefinition", "Id"),
                new ForeignKey("RelationshipDomain", "FieldId", "FieldDefinition", "Id"),
                new ForeignKey("RelationshipDomain", "ParentSobjectId", "EntityDefinition", "Id"),
                new ForeignKey("RelationshipDomain", "RelationshipInfoId", "RelationshipInfo", "Id"),
                new ForeignKey("RelationshipInfo", "ChildSobjectId", "EntityDefinition", "Id"),
                new ForeignKey("RelationshipInfo", "FieldId", "FieldDefinition", "Id"),
                new ForeignKey("Report", "CreatedById", "User", "Id"),
                new ForeignKey("Report", "LastModifiedById", "User", "Id"),
                new ForeignKey("ReportFeed", "ParentId", "Report", "Id"),
                new ForeignKey("SamlSsoConfig", "CreatedById", "User", "Id"),
                new ForeignKey("SamlSsoConfig", "ExecutionUserId", "User", "Id"),
                new ForeignKey("SamlSsoConfig", "LastModifiedById", "User", "Id"),
                new ForeignKey("SamlSsoConfig", "SamlJitHandlerId", "ApexClass", "Id"),
                new ForeignKey("Scontrol", "CreatedById", "User", "Id"),
                new ForeignKey("Scontrol", "LastModifiedById", "User", "Id"),
                new ForeignKey("SearchPromotionRule", "CreatedById", "User", "Id"),
                new ForeignKey("SearchPromotionRule", "LastModifiedById", "User", "Id"),
                new ForeignKey("SecureAgent", "CreatedById", "User", "Id"),
                new ForeignKey("SecureAgent", "LastModifiedById", "User", "Id"),
                new ForeignKey("SecureAgent", "ProxyUserId", "User", "Id"),
                new ForeignKey("SecureAgentPlugin", "CreatedById", "User", "Id"),
                new ForeignKey("SecureAgentPlugin", "LastModifiedById", "User", "Id"),
                new ForeignKey("SecureAgentPlugin", "SecureAgentId", "SecureAgent", "Id"),
                new ForeignKey("SecureAgentPluginProperty", "CreatedById", "User", "Id"),
                new ForeignKey("SecureAgentPluginProperty", "LastModifiedById", "User", "Id"),
                new ForeignKey("SecureAgentPluginProperty", "SecureAgentPluginId", "SecureAgentPlugin", "Id"),
                new ForeignKey("ServiceFieldDataType", "DataTypeId", "DataType", "Id"),
                new ForeignKey("ServiceFieldDataType", "FieldDefinitionId", "FieldDefinition", "Id"),
                new ForeignKey("SetupEntityAccess", "ParentId", "PermissionSet", "Id"),
                new ForeignKey("Site", "AdminId", "User", "Id"),
                new ForeignKey("Site", "CreatedById", "User", "Id"),
                new ForeignKey("Site", "GuestUserId", "User", "Id"),
                new ForeignKey("Site", "LastModifiedById", "User", "Id"),
                new ForeignKey("SiteFeed", "ParentId", "Site", "Id"),
                new ForeignKey("SiteHistory", "SiteId", "Site", "Id"),
                new ForeignKey("Solution", "CreatedById", "User", "Id"),
                new ForeignKey("Solution", "LastModifiedById", "User", "Id"),
                new ForeignKey("Solution", "OwnerId", "User", "Id"),
                new ForeignKey("SolutionFeed", "ParentId", "Solution", "Id"),
                new ForeignKey("SolutionHistory", "SolutionId", "Solution", "Id"),
                new ForeignKey("SolutionStatus", "CreatedById", "User", "Id"),
                new ForeignKey("SolutionStatus", "LastModifiedById", "User", "Id"),
                new ForeignKey("StaticResource", "CreatedById", "User", "Id"),
                new ForeignKey("StaticResource", "LastModifiedById", "User", "Id"),
                new ForeignKey("StreamingChannel", "CreatedById", "User", "Id"),
                new ForeignKey("StreamingChannel", "LastModifiedById", "User", "Id"),
                new ForeignKey("StreamingChannelShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("StreamingChannelShare", "ParentId", "StreamingChannel", "Id"),
                new ForeignKey("Task", "AccountId", "Account", "Id"),
                new ForeignKey("Task", "CreatedById", "User", "Id"),
                new ForeignKey("Task", "LastModifiedById", "User", "Id"),
                new ForeignKey("TaskFeed", "ParentId", "Task", "Id"),
                new ForeignKey("TaskPriority", "CreatedById", "User", "Id"),
                new ForeignKey("TaskPriority", "LastModifiedById", "User", "Id"),
                new ForeignKey("TaskStatus", "CreatedById", "User", "Id"),
                new ForeignKey("TaskStatus", "LastModifiedById", "User", "Id"),
                new ForeignKey("TenantSecret", "CreatedById", "User", "Id"),
                new ForeignKey("TenantSecret", "LastModifiedById", "User", "Id"),
                new ForeignKey("TenantUsageEntitlement", "CreatedById", "User", "Id"),
                new ForeignKey("TenantUsageEntitlement", "LastModifiedById", "User", "Id"),
                new ForeignKey("ThirdPartyAccountLink", "SsoProviderId", "AuthProvider", "Id"),
                new ForeignKey("ThirdPartyAccountLink", "UserId", "User", "Id"),
                new ForeignKey("Topic", "CreatedById", "User", "Id"),
                new ForeignKey("TopicAssignment", "CreatedById", "User", "Id"),
                new ForeignKey("TopicAssignment", "EntityId", "Contract", "Id"),
                new ForeignKey("TopicAssignment", "TopicId", "Topic", "Id"),
                new ForeignKey("TopicFeed", "ParentId", "Topic", "Id"),
                new ForeignKey("UndecidedEventRelation", "CreatedById", "User", "Id"),
                new ForeignKey("UndecidedEventRelation", "EventId", "Event", "Id"),
                new ForeignKey("UndecidedEventRelation", "LastModifiedById", "User", "Id"),
                new ForeignKey("User", "AccountId", "Account", "Id"),
                new ForeignKey("User", "ContactId", "Contact", "Id"),
                new ForeignKey("User", "CreatedById", "User", "Id"),
                new ForeignKey("User", "LastModifiedById", "User", "Id"),
                new ForeignKey("User", "ManagerId", "User", "Id"),
                new ForeignKey("User", "ProfileId", "Profile", "Id"),
                new ForeignKey("User", "UserRoleId", "UserRole", "Id"),
                new ForeignKey("UserEntityAccess", "EntityDefinitionId", "EntityDefinition", "Id"),
                new ForeignKey("UserEntityAccess", "UserId", "User", "Id"),
                new ForeignKey("UserFeed", "ParentId", "User", "Id"),
                new ForeignKey("UserListView", "CreatedById", "User", "Id"),
                new ForeignKey("UserListView", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserListView", "ListViewId", "ListView", "Id"),
                new ForeignKey("UserListView", "UserId", "User", "Id"),
                new ForeignKey("UserListViewCriterion", "CreatedById", "User", "Id"),
                new ForeignKey("UserListViewCriterion", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserListViewCriterion", "UserListViewId", "UserListView", "Id"),
                new ForeignKey("UserLogin", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserPackageLicense", "CreatedById", "User", "Id"),
                new ForeignKey("UserPackageLicense", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserPackageLicense", "PackageLicenseId", "PackageLicense", "Id"),
                new ForeignKey("UserProvAccount", "ConnectedAppId", "ConnectedApplication", "Id"),
                new ForeignKey("UserProvAccount", "CreatedById", "User", "Id"),
                new ForeignKey("UserProvAccount", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserProvAccount", "SalesforceUserId", "User", "Id"),
                new ForeignKey("UserProvAccountStaging", "ConnectedAppId", "ConnectedApplication", "Id"),
                new ForeignKey("UserProvAccountStaging", "CreatedById", "User", "Id"),
                new ForeignKey("UserProvAccountStaging", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserProvAccountStaging", "SalesforceUserId", "User", "Id"),
                new ForeignKey("UserProvMockTarget", "CreatedById", "User", "Id"),
                new ForeignKey("UserProvMockTarget", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserProvisioningConfig", "ConnectedAppId", "ConnectedApplication", "Id"),
                new ForeignKey("UserProvisioningConfig", "CreatedById", "User", "Id"),
                new ForeignKey("UserProvisioningConfig", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserProvisioningConfig", "NamedCredentialId", "NamedCredential", "Id"),
                new ForeignKey("UserProvisioningLog", "CreatedById", "User", "Id"),
                new ForeignKey("UserProvisioningLog", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserProvisioningLog", "UserId", "User", "Id"),
                new ForeignKey("UserProvisioningLog", "UserProvisioningRequestId", "UserProvisioningRequest", "Id"),
                new ForeignKey("UserProvisioningRequest", "ConnectedAppId", "ConnectedApplication", "Id"),
                new ForeignKey("UserProvisioningRequest", "CreatedById", "User", "Id"),
                new ForeignKey("UserProvisioningRequest", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserProvisioningRequest", "ManagerId", "User", "Id"),
                new ForeignKey("UserProvisioningRequest", "SalesforceUserId", "User", "Id"),
                new ForeignKey("UserProvisioningRequest", "UserProvAccountId", "UserProvAccount", "Id"),
                new ForeignKey("UserProvisioningRequest", "UserProvConfigId", "UserProvisioningConfig", "Id"),
                new ForeignKey("UserProvisioningRequestShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserProvisioningRequestShare", "ParentId", "UserProvisioningRequest", "Id"),
                new ForeignKey("UserRole", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserShare", "LastModifiedById", "User", "Id"),
                new ForeignKey("UserShare", "UserId", "User", "Id"),
                new ForeignKey("Vote", "CreatedById", "User", "Id"),
                new ForeignKey("WebLink", "CreatedById", "User", "Id"),
                new ForeignKey("WebLink", "LastModifiedById", "User", "Id"),
            };
        }

        /// <summary>
        /// The id prefix keeps a table and a procedure with the same name distinct; the bare name
        /// is used as the display name, which foreign-key matching compares against.
        /// </summary>
        private static TableIdentifier CreateTableIdentifier(bool isProcedure, string name, IReadOnlyDictionary<string, string> attributes = null)
        {
            // For example, a table named Account gets the id table#Account, and a procedure with
            // the same name gets procedure#Account.
            var id = (isProcedure ? "procedure#" : "table#") + name;
            // The group label comes from the adapter's resources, with one label for procedures
            // and one for tables.
            var group = isProcedure ? Elteno.Dxp.Data.Adapters.Salesforce.Properties.Resources.GroupProcedures : Elteno.Dxp.Data.Adapters.Salesforce.Properties.Resources.GroupTables;
            // Tables pass no attributes, so attributes is null for them, while procedures pass the
            // shared procedure dictionary.
            return new TableIdentifier(id, name, group, attributes);
        }

        /// <summary>
        /// Returns suggestedName when it is free, otherwise appends " (2)", " (3)", and so on until
        /// a free name is found. For example, with "Name" and "Name (2)" taken, the result is "Name
        /// (3)". The caller must add the result to takenNames.
        /// </summary>
        private static string CreateUniqueName(string suggestedName, ICollection<string> takenNames)
        {
            var name = suggestedName;
            // Counting starts at 2, treating the unsuffixed name as the first. The loop ends
            // because takenNames is finite, and whether a name counts as taken depends on the
            // collection's own comparer.
            var i = 2;
            while (takenNames.Contains(name))
            {
                // Each suffix is appended to the original name, not to the previous attempt, so
                // names never become "x (2) (3)".
                name = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", suggestedName, i++);
            }
            return name;
        }

        /// <summary>
        /// Maps the driver's TYPE_NAME to a value type, matching without regard to case. Unknown
        /// type names return null.
        /// </summary>
        private static DataValueType CreateDataValueType(string typeName, int precision, short scale)
        {
            // Upper-casing with the invariant culture lets varchar, VarChar and VARCHAR all map to
            // String, whatever the current locale.
            switch (typeName.ToUpperInvariant())
            {
                case "BIT":
                    return DataValueType.Bool;
                case "DOUBLE":
                    return DataValueType.Double;
                // Both integer widths share Int.
                case "INTEGER":
                case "SMALLINT":
                    return DataValueType.Int;
                case "LONGVARBINARY":
                    return DataValueType.Binary;
                case "NUMERIC":
                    // More than 28 integer digits will not fit in decimal, so the column becomes
                    // Double. For example, precision 40 with scale 2 leaves 38 integer digits and
                    // maps to Double.
                    if (precision - scale > 28)
                    {
                        return DataValueType.Double;
                    }
                    // Whole numbers with at most 9 digits always fit in int, and those with at
                    // most 18 digits always fit in long (for example 18 nines); anything else
                    // stays Decimal.
                    if (scale == 0 && precision <= 9)
                    {
                        // Example: precision 9 with scale 0 gives Int, while precision 10 with
                        // scale 0 falls through to Long.
                        return DataValueType.Int;
                    }
                    if (scale == 0 && precision <= 18)
                    {
                        return DataValueType.Long;
                    }
                    // Example: precision 18 with scale 2 leaves 16 integer digits, is not whole,
                    // and becomes Decimal.
                    return DataValueType.Decimal;
                // These cases match the TYPE_ prefixed names exactly. A plain DATE or TIMESTAMP
                // name reaches the default and returns null.
                case "TYPE_DATE":
                    return DataValueType.Date;
                case "TYPE_TIME":
                    return DataValueType.Time;
                case "TYPE_TIMESTAMP":
                    return DataValueType.DateTime;
                case "VARCHAR":
                    return DataValueType.String;
                default:
                    // A null return is not rejected here; GetTableSchemasCore adds the column with
                    // it.
                    return null;
            }
        }

        /// <summary>
        /// Picks a delegate that casts a non-null reader value to the type the table writer expects
        /// for the column. Callers handle DBNull before calling the delegate.
        /// </summary>
        private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type schemaColumnType, Type runtimeColumnType)
        {
            // Each check needs an exact pair of schema type and runtime type. The listed pairs are
            // all distinct, so the order of the checks does not change the result. Every returned
            // delegate captures the same writer and casts the boxed value to the type AddValue
            // expects.
            if (schemaColumnType == typeof(bool) && runtimeColumnType == typeof(bool))
            {
                return value => writer.AddValue((bool)value);
            }
            if (schemaColumnType == typeof(double) && runtimeColumnType == typeof(double))
            {
                return value => writer.AddValue((double)value);
            }
            // When the reader reports int for an Int column, the value is written directly. A
            // short from the reader has no listed pair and takes the fallback at the end.
            if (schemaColumnType == typeof(int) && runtimeColumnType == typeof(int))
            {
                return value => writer.AddValue((int)value);
            }
            if (schemaColumnType == typeof(byte[]) && runtimeColumnType == typeof(byte[]))
            {
                return value => writer.AddValue((byte[])value);
            }
            // NUMERIC columns with scale 0 and precision up to 9 or 18 are mapped to Int or Long
            // in CreateDataValueType, but the driver returns them as decimal, so they are narrowed
            // here with an explicit cast.
            if (schemaColumnType == typeof(int) && runtimeColumnType == typeof(decimal))
            {
                // The explicit conversion drops any fractional part and throws OverflowException
                // when the value is outside the Int32 range, for example 3000000000.
                return value => writer.AddValue((int)(decimal)value);
            }
            if (schemaColumnType == typeof(long) && runtimeColumnType == typeof(decimal))
            {
                // The same narrowing to Int64: a decimal 12345678901234 becomes that long, and
                // values outside the Int64 range throw OverflowException.
                return value => writer.AddValue((long)(decimal)value);
            }
            // Decimal columns keep full precision. NUMERIC maps here only when it is not whole or
            // has more than 18 digits, while staying within 28 integer digits.
            if (schemaColumnType == typeof(decimal) && runtimeColumnType == typeof(decimal))
            {
                return value => writer.AddValue((decimal)value);
            }
            if (schemaColumnType == typeof(DateTime) && runtimeColumnType == typeof(DateTime))
            {
                return value => writer.AddValue((DateTime)value);
            }
            if (schemaColumnType == typeof(DateTime) && runtimeColumnType == typeof(TimeSpan))
            {
                // A TIME value arrives as a TimeSpan and is written as a DateTime on day one, so
                // 13:45 becomes 0001-01-01 13:45.
                return value => writer.AddValue(DateTime.MinValue + (TimeSpan)value);
            }
            if (schemaColumnType == typeof(string) && runtimeColumnType == typeof(string))
            {
                return value => writer.AddValue((string)value);
            }
            // Combinations not listed fall back to Convert.ChangeType with a warning; that call
            // throws if the value cannot be converted.
            if (Logger.IsWarnEnabled)
            {
                // Delegates are built once per column, so this warning is logged at most once per
                // column for each query, not once per row.
                Logger.WarnFormat("Unknown type mapping {0} -> {1}", runtimeColumnType, schemaColumnType);
            }
            // For example, a decimal reader value for a Double schema column has no listed pair
            // and is converted here. The invariant culture governs any string parsing.
            return value => writer.AddValue(Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Runs inside the tracker's callback and does the driver work for ExecuteQueryCore. It
        /// opens a connection, executes the formatted SQL with a one-hour timeout, builds one value
        /// writer per result column, and streams every row into the SbdfTableWriter obtained from
        /// resultWriter. It returns null on success and an error value on open or ODBC failures,
        /// and throws OperationCanceledException when the token was canceled. On success it also
        /// fills the diagnostics the tracker passed in.
        /// </summary>
        private DataAdapterMethodError QueryExecution(SqlQuery query, string queryString, IReadOnlyList<int> columnOrdinals, List<Type> columnRuntimeTypes, StdfTableMetadata tableMetadata, QueryResultWriter resultWriter, NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
        {
            try
            {
                // The mutex is held for the full read, until the last row is written and the
                // writer disposed, not just while the command executes.
                using (new SalesforceUserMutex(credentials.Username))
                using (var connection = new OdbcConnection(ConnectionString))
                {
                    DataAdapterMethodError error;
                    // The return value is ignored; the error out value alone decides success, and
                    // it matches the return value.
                    TryOpenConnection(connection, out error);
                    if (error != null)
                    {
                        return error;
                    }
                    // Registering command.Cancel ties the token to the driver call; if the token
                    // is already canceled, Register runs Cancel at once. The registration is
                    // disposed before the command at the end of these usings, so Cancel is not
                    // called on a disposed command.
                    using (var command = connection.CreateCommand())
                    using (cancellationToken.Register(command.Cancel))
                    {
                        command.CommandText = queryString;
                        // Set before ExecuteReader so the timeout applies to this execution.
                        command.CommandTimeout = QueryTimeout;

                        // The monitor scope is created before ExecuteReader and disposed after the
                        // reader, since nested usings dispose the inner object first. It gets the
                        // field count and SQL once the reader exists, and the row count only on
                        // success.
                        using (var queryMonitor = new QueryExecutionMonitoredScope())
                        using (var reader = command.ExecuteReader())
                        {
                            // The writer is acquired only after ExecuteReader returns, so a query
                            // the driver rejects never acquires one.
                            var writer = resultWriter.AcquireSbdfTableWriter(tableMetadata);
                            queryMonitor.FieldCount = reader.FieldCount;
                            queryMonitor.SqlQuery = queryString;

                            // Counts rows as they are read. The count reaches the monitor and the
                            // diagnostics only on success.
                            var recordsRead = 0;
                            // The loops run over the metadata's column count, not
                            // reader.FieldCount. A reader field that no ordinal points to is read
                            // into the buffer but never written.
                            var columnCount = tableMetadata.Columns.Count;
                            var valueWriters = new List<Action<object>>(columnCount);
                            // One buffer is reused for every row. GetValues overwrites it each
                            // time, so no array is allocated per row.
                            var records = new object[reader.FieldCount];
                            // One writer delegate is built per column up front, so the type
                            // dispatch in CreateValueWriter runs once per query, not once per
                            // cell.
                            for (var i = 0; i < columnCount; i++)
                            {
                                // The type list from GetSbdfTableMetadata serves as the schema
                                // side of the pair passed to CreateValueWriter.
                                var schemaColumnType = columnRuntimeTypes[i];
                                // The runtime type comes from the reader column at the mapped
                                // ordinal, because the driver's type for a column can differ from
                                // the schema type, for example decimal for an Int column.
                                var runtimeColumnType = reader.GetFieldType(columnOrdinals[i]);
                                valueWriters.Add(CreateValueWriter(writer, schemaColumnType, runtimeColumnType));
                            }
                            // Read returns false after the last row. An empty result writes
                            // nothing but still reaches the success path with zero records.
                            while (reader.Read())
                            {
                                recordsRead++;
                                // Copies the current row into records in reader field order, ready
                                // for lookup by ordinal.
                                reader.GetValues(records);

                                for (var i = 0; i < columnCount; i++)
                                {
                                    // Values are fetched by the reader ordinal in columnOrdinals,
                                    // not by loop index, because the formatted query may return
                                    // columns in a different order from the schema; records is
                                    // sized to FieldCount so any ordinal the formatter hands back
                                    // fits.
                                    var value = records[columnOrdinals[i]];
                                    if (value is DBNull)
                                    {
                                        // Any null cell, whatever the column type, is written as
                                        // the Int invalid value; the writer receives exactly one
                                        // value per column per row either way, so the row layout
                                        // stays aligned.
                                        writer.AddValue(StdfValueType.Int.InvalidValue);
                                    }
                                    else
                                    {
                                        // The delegate at index i belongs to schema column i,
                                        // which matches the ordinal used to fetch the value.
                                        valueWriters[i](value);
                                    }
                                }

                                // Cancellation is checked once per row, after the whole row is
                                // written, so a canceled query never leaves a partly written row.
                                cancellationToken.ThrowIfCancellationRequested();
                            }

                            // A cancel that arrives after the last row must still abort here,
                            // before the writer is disposed and success is reported.
                            cancellationToken.ThrowIfCancellationRequested();

                            // The writer is disposed only on success; on an exception or
                            // cancellation this line is skipped.
                            writer.Dispose();
                            // Monitor and diagnostics counts are set only here, after a complete
                            // read; an error or a cancellation leaves them unset.
                            queryMonitor.RecordsReturned = recordsRead;
                            executionDiagnostics.NumberOfColumns = columnCount;
                            executionDiagnostics.RecordsReturned = recordsRead;
                            return null;
                        }
                    }
                }
            }
            catch (OdbcException exception)
            {
                // A canceled command typically surfaces as an OdbcException from the driver, so
                // the token decides whether it is reported as a cancellation or as a query error.
                if (cancellationToken.IsCancellationRequested)
                {
                    // The ODBC exception is kept as the inner exception, so the driver's message
                    // is not lost.
                    throw new OperationCanceledException("Operation was canceled", exception);
                }
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query '{0}', generated from SQLQuery '{1}'", queryString, query), exception);
                }
                // The returned error carries both the driver message and the SQL text that was
                // sent to the driver.
                return DataAdapterMethodError.CreateUnknownExternalQueryError(exception.Message, queryString);
            }
            catch (Exception)
            {
                // Any other failure turns into OperationCanceledException if cancellation was
                // requested; otherwise the original exception is rethrown with its stack intact.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
        }
    }
}
