/*
 * Connects to a Hive server over ODBC to list tables and views, read column schemas, validate
 * custom queries, and run queries whose rows are streamed into an SBDF table writer. Every
 * operation that talks to the server opens its own short-lived OdbcConnection from the
 * adapter-built connection string through TryOpenConnection, which turns ODBC open failures into
 * DataAdapterMethodError values instead of exceptions. Schema reading maps Hive type names to
 * DataValueType through AddColumnToTable. Query execution transforms the SqlQuery, formats it as
 * Hive SQL, runs it through the native query tracker, and converts each cell with a per-column
 * writer built once by CreateValueWriter. Cancellation cancels the running command through a token
 * registration, and catch blocks check the token again, so a cancelled operation surfaces as
 * cancellation rather than as an ODBC error.
 */
namespace Elteno.Dxp.Data.Adapters.ClouderaHive
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Data.Common;
    using System.Data.Odbc;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Internals.Common;
    using log4net;
    using Properties;
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Access.Query;
    using Elteno.Dxp.Data.Access.Query.Visitors;
    using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

    /// <summary>
    /// An implementation of a database adapter connection against a Cloudera Hive server instance.
    /// </summary>
    /// <remarks>
    /// This class is thread safe.
    /// </remarks>
    internal sealed class ClouderaHiveAdapterConnection : DatabaseAdapterConnection
    {
        /// <summary>
        /// The default connection timeout (in seconds) used if there's no LoginTimeout.
        /// </summary>
        private const int DefaultConnectionTimeout = 120;

        /// <summary>
        /// The default command timeout (in seconds).
        /// </summary>
        private const int DefaultCommandTimeout = 600;

        /// <summary>
        /// Mapping a <see cref="DataValueType"/> to substrings of the database's type name, the first matching
        /// substring is used as the column type in ELTENO.
        /// </summary>
        internal static readonly IDictionary<DataValueType, string[]> TypeMappings =
            new Dictionary<DataValueType, string[]>
            {
                    { DataValueType.String, new[] { "STRING", "VARCHAR" } },
                    { DataValueType.Int, new[] { "INT", "SMALLINT", "TINYINT" } },
                    { DataValueType.Double, new[] { "DOUBLE" } },
                    { DataValueType.DateTime, new[] { "TIMESTAMP" } },
                    { DataValueType.Long, new[] { "BIGINT" } },
                    { DataValueType.Float, new[] { "FLOAT" } },
                    { DataValueType.Bool, new[] { "BOOLEAN" } },
                    { DataValueType.Decimal, new[] { "DECIMAL", "SQL_DECIMAL" } }
            };

        /// <summary>
        /// The logger used by this type.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ClouderaHiveAdapterConnection));

        /// <summary>
        /// The runtime type modelling bytes.
        /// </summary>
        private static readonly Type BytesType = typeof(byte[]);

        /// <summary>
        /// The <see cref="ClouderaHiveAdapter"/> from which this connection was acquired.
        /// </summary>
        private readonly ClouderaHiveAdapter adapter;

        /// <summary>
        /// The adapter credentials.
        /// </summary>
        private readonly AdapterCredentialsValue credentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClouderaHiveAdapterConnection"/> class.
        /// </summary>
        /// <param name="adapter">The adapter this connection originates from.</param>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="credentials">The credentials.</param>
        public ClouderaHiveAdapterConnection(ClouderaHiveAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
            : base(executionContext)
        {
            // The adapter supplies the connection string, the database name used as a metadata
            // restriction, and the data source reported to the query tracker.
            this.adapter = adapter;
            // Credentials may be null; ExecuteQueryCore checks for this and reports the current
            // Windows identity as the database user instead.
            this.credentials = credentials;
        }

        /// <summary>
        /// Gets the connection string used to connect to Hive.
        /// </summary>
        /// <value>The connection string.</value>
        private string ConnectionString
        {
            get
            {
                // The string is rebuilt from the adapter and credentials on every read, so each of
                // the separate connections opened below asks the adapter again rather than sharing
                // a cached value.
                return this.adapter.BuildConnectionString(this.credentials);
            }
        }

        /// <summary>
        /// Creates an error instance based on a provided <see cref="OdbcException"/>.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <returns>An error instance based on the provided exception.</returns>
        private static DataAdapterMethodError CreateConnectionError(OdbcException ex)
        {
            // Every branch of the switch returns, so only the first OdbcError in the collection
            // decides the error kind; later errors are never inspected.
            foreach (OdbcError odbcError in ex.Errors)
            {
                switch (odbcError.NativeError)
                {
                    // Native error 34 on the first error is reported as a host error, keeping the
                    // full exception message.
                    case 34:
                        {
                            return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
                        }

                    // Native errors 35 and 38 share one branch and are both reported as a login
                    // error.
                    case 35:
                    case 38:
                        {
                            return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
                        }

                    // Any other native code on the first error gives an unknown connection error
                    // rather than falling through to the loop's next element.
                    default:
                        {
                            return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
                        }
                }
            }

            // Reached only when the error collection is empty, because the loop body returns on
            // its first element.
            return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
        }

        /// <summary>
        /// Tries to open a given connection.
        /// Will return <c>null</c> on success and otherwise an error.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>Error if failing to connect; otherwise null.</returns>
        internal static DataAdapterMethodError TryOpenConnection(
                                                            OdbcConnection connection)
        {
            try
            {
                // The timeout is assigned before Open because it governs the open attempt itself;
                // every caller in this class gets the fixed 120-second value.
                connection.ConnectionTimeout = DefaultConnectionTimeout;
                connection.Open();
                // A null result means the connection is open; callers test for non-null and return
                // that error straight away, so they never run a command on an unopened connection.
                return null;
            }
            catch (OdbcException ex)
            {
                // Logged at debug level only, because the failure goes back to the caller as a
                // value rather than as an exception.
                Logger.Debug("Failed to connect.", ex);

                // With no ODBC errors attached there is no native code to inspect, so the message
                // alone becomes an unknown connection error.
                if (ex.Errors == null || ex.Errors.Count == 0)
                {
                    return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
                }

                return CreateConnectionError(ex);
            }
        }

        /// <summary>
        /// Connects to a Hive server and gets a list of available databases.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="databases">The list of databases, or <c>null</c> if the connection failed.</param>
        /// <returns>
        /// Returns <c>null</c> if connection succeeds, otherwise the failure is returned.
        /// </returns>
        internal static DataAdapterMethodError ConnectAndGetDatabaseNames(string connectionString, out List<string> databases)
        {
            try
            {
                // The list is created before the open attempt, so a failed open returns the error
                // with an empty list, whereas an ODBC exception thrown later sets the list to
                // null.
                databases = new List<string>();

                using (var conn = new OdbcConnection(connectionString))
                {
                    DataAdapterMethodError retVal = TryOpenConnection(conn);
                    if (retVal != null)
                    {
                        return retVal;
                    }

                    using (var command = conn.CreateCommand())
                    {
                        // The Hive statement returns one row per database; only the first column
                        // of each row is read as the database name.
                        command.CommandText = "SHOW DATABASES";
                        command.CommandType = CommandType.Text;

                        using (OdbcDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // GetString(0) assumes the first column holds text; every row read
                                // is added in the order the server returns it.
                                string dbName = reader.GetString(0);
                                databases.Add(dbName);
                            }
                        }
                    }
                }
            }
            catch (OdbcException ex)
            {
                // Any ODBC failure after a successful open, such as one from the SHOW DATABASES
                // command, is reported through the same native-error mapping used for connection
                // failures.
                Logger.Debug("Failed to connect and get database names.", ex);
                databases = null;
                return CreateConnectionError(ex);
            }

            // Success is signalled by a null error with the filled list.
            return null;
        }

        /// <summary>
        /// Workhorse of <see cref="DatabaseAdapterConnection.ListTables"/>.
        /// </summary>
        /// <remarks>
        /// Lists the tables and views in the configured database.
        /// </remarks>
        /// <param name="cancellationToken">The token used to cancel this operation.</param>
        /// <param name="tables">The tables.</param>
        /// <returns>The result of this operation.</returns>
        protected override DataAdapterMethodError ListTablesCore(CancellationToken cancellationToken, out ReadOnlyCollection<TableIdentity> tables)
        {
            // The builder is filled inside the cancellable call and exposed only after that call
            // reports no error, so callers never see a partly built list.
            var tablesBuilder = new List<TableIdentity>();

            // The listing runs through CancellationHelper with the caller's token; a non-null
            // result is treated as failure below.
            var error = CancellationHelper.Execute(
                                                    cancellationToken,
                                                    () => this.ListTablesCoreImpl(tablesBuilder));

            if (error != null)
            {
                tables = null;
                return error;
            }

            // AsReadOnly wraps the builder, so the returned collection reflects the list filled by
            // ListTablesCoreImpl.
            tables = tablesBuilder.AsReadOnly();
            return null;
        }

        /// <summary>
        /// Workhorse of <see cref="DatabaseAdapterConnection.TryGetSchema"/>.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Imports the selected tables and views in the configured database. If the number of tables and/or views to import is
        /// more than half of the total number of tables and views, the columns of the entire database are read at once.
        /// </para>
        /// </remarks>
        /// <param name="cancellationToken">The token used to cancel this operation.</param>
        /// <param name="selectedTables">The tables to read schema for.</param>
        /// <param name="adapterSchema">The adapter schema, or <c>null</c>.</param>
        /// <returns>The result of this operation.</returns>
        protected override DataAdapterMethodError GetSchemaCore(
                                                                    CancellationToken cancellationToken,
                                                                    ReadOnlyCollection<TableIdentity> selectedTables,
                                                                    out AdapterDataSchema adapterSchema)
        {
            // Every selected identity is cast to GenericTableIdentity, so any other identity type
            // throws InvalidCastException here; the set also collapses duplicate names, so a table
            // selected twice is read once.
            var selectedTableNames = new HashSet<string>(selectedTables.Cast<GenericTableIdentity>().Select(t => t.Name));
            var schema = new MutableDataSchema();
            try
            {
                var result = CancellationHelper.Execute(
                    cancellationToken,
                    () =>
                    {
                        try
                        {
                            // AppendTable, AppendAllTables and IsManyTables report metadata
                            // failures by throwing DataAdapterMethodException; catching it here
                            // turns that back into a returned error.
                            return this.GetSchemaCoreImpl(selectedTableNames, schema);
                        }
                        catch (DataAdapterMethodException ex)
                        {
                            return ex.Error;
                        }
                    });

                // A non-null result means the mutable schema may be partly filled, so it is
                // discarded and the out value is null.
                if (result != null)
                {
                    adapterSchema = null;
                    return result;
                }

                // The mutable schema is frozen with AsImmutable only on success.
                adapterSchema = new AdapterDataSchema(schema.AsImmutable());
                return null;
            }
            catch (Exception exp)
            {
                // If the token is cancelled, OperationCanceledException is thrown in place of any
                // error, so cancellation is never reported as a database failure.
                cancellationToken.ThrowIfCancellationRequested();

                Logger.Info("Failed to retrieve database schema.", exp);
                // Only DbException, which OdbcException derives from, is turned into an unknown
                // external error; every other exception type is rethrown unchanged at the throw
                // below.
                if (exp is DbException)
                {
                    adapterSchema = null;
                    return DataAdapterMethodError.CreateUnknownExternalError(exp.Message);
                }

                throw;
            }
        }

        /// <summary>
        /// Workhorse of <see cref="DatabaseAdapterConnection.GetTableRelations"/>.
        /// </summary>
        /// <param name="cancellationToken">The token used to cancel this operation.</param>
        /// <param name="tableRelations">The table relations, or <c>null</c>.</param>
        /// <returns>The result of this operation.</returns>
        protected override DataAdapterMethodError GetTableRelationsCore(
                                                                        CancellationToken cancellationToken,
                                                                        out List<TableRelation> tableRelations)
        {
            // Hive relations are not read; the method always succeeds with an empty list.
            tableRelations = new List<TableRelation>();
            return null;
        }

        /// <summary>
        /// Workhorse of <see cref="DatabaseAdapterConnection.ValidateCustomQuery"/>.
        /// </summary>
        /// <param name="cancellationToken">The token used to cancel this operation.</param>
        /// <param name="name">The user defined name to assign to the query.</param>
        /// <param name="query">A custom query written in Hive.</param>
        /// <param name="parameters">The custom query parameters.</param>
        /// <param name="schema">The table schema returned by the validated query, or <c>null</c>.</param>
        /// <returns>The result of this operation.</returns>
        protected override DataAdapterMethodError ValidateCustomQueryCore(
                                                                            CancellationToken cancellationToken,
                                                                            string name,
                                                                            string query,
                                                                            SqlParameterCollection parameters,
                                                                            out DataTableSchema schema)
        {
            // The out schema is set to null first, so every early return below leaves it null.
            schema = null;
            string dryRunQuery;
            // Wraps the user query in a sub-select that can return no rows and substitutes
            // ?parameters; for query "SELECT a FROM t" and name "q" the text becomes "SELECT *
            // FROM (SELECT a FROM t) AS q WHERE 1 = 0".
            DataAdapterMethodError error = MapAndValidateParameters($"SELECT * FROM ({query}) AS {name} WHERE 1 = 0", parameters, out dryRunQuery);
            if (error != null)
            {
                return error;
            }

            DataTable schemaTable;
            List<string> columnNames;
            try
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(
                                        CultureInfo.InvariantCulture,
                                        "Running Hive custom query validation: {0}",
                                        dryRunQuery);
                }

                // This first connection only learns the result's column names and types; the
                // second pass below opens another connection.
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    error = TryOpenConnection(connection);
                    if (error != null)
                    {
                        return error;
                    }

                    // The token registration lives as long as the command, so cancelling during
                    // this pass calls TryCancel on the running command.
                    using (var command = connection.CreateCommand())
                    using (cancellationToken.Register(
                                                            () =>
                                                            command.TryCancel(
                                                                                Logger)))
                    {
                        command.CommandText = dryRunQuery;
                        command.CommandType = CommandType.Text;
                        // Commands get the fixed 600-second timeout, while opening uses the
                        // separate 120-second connection timeout.
                        command.CommandTimeout = DefaultCommandTimeout;

                        // SchemaOnly asks the provider for column metadata without reading rows;
                        // the schema table is kept for the type mapping in the second pass.
                        using (OdbcDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            schemaTable = reader.GetSchemaTable();
                            // Each row of the schema table describes one result column; only its
                            // ColumnName field is used to build the explicit column list.
                            var columns = schemaTable.AsEnumerable()
                                                        .Select(o => o.Field<string>("ColumnName"));
                            columnNames = new List<string>();
                            foreach (var column in columns)
                            {
                                // If the query contained '*' operators, the column names would be like 'TableName.ColumnName'.
                                // For such columns we strip away the 'TableName' part and instead turn it into table.`columnName`
                                if (column.StartsWith(name, StringComparison.OrdinalIgnoreCase) && column.ContainsOrdinal('.'))
                                {
                                    // For name "q" and column "q.a" this adds "`q`.`a`"; Split
                                    // keeps only the second dot-separated part, so "q.a.b" also
                                    // gives "`q`.`a`".
                                    columnNames.Add("`" + name + "`.`" + column.Split('.')[1] + "`");
                                }
                                else
                                {
                                    // For name "q" and a plain column "a" this adds "`q`.`a`",
                                    // quoting both parts with backticks.
                                    columnNames.Add("`" + name + "`.`" + column + "`");
                                }
                            }
                        }
                    }
                }
            }
            catch (OdbcException ex)
            {
                // A cancelled token turns the ODBC failure into OperationCanceledException before
                // any error is built.
                cancellationToken.ThrowIfCancellationRequested();
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error($"Cannot execute valid query: {query}", ex);
                }

                // The error carries the user's original query rather than the wrapped dry-run
                // text.
                return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
            }
            catch (Exception)
            {
                // Non-ODBC exceptions are rethrown unchanged unless the token was cancelled, in
                // which case cancellation is thrown instead.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }

            try
            {
                // The second pass opens a fresh connection; the first one was disposed when its
                // using block ended.
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    error = TryOpenConnection(connection);
                    if (error != null)
                    {
                        return error;
                    }

                    using (var command = connection.CreateCommand())
                    {
                        // Builds an explicit column list plus a constant; with columns `q`.`a` and
                        // `q`.`b` and name q the text is "SELECT `q`.`a`,`q`.`b`, FALSE FROM
                        // (query) `q` WHERE 1=0", and parameters are substituted again because the
                        // raw query is used.
                        error = MapAndValidateParameters(
                                                            $"SELECT {string.Join(",", columnNames)}, FALSE "
                                                            + $"FROM ({query}) `{name}` "
                                                            + "WHERE 1=0",
                                                            parameters,
                                                            out dryRunQuery);
                        if (error != null)
                        {
                            return error;
                        }

                        // The stopwatch times only the second pass, from building the command to
                        // mapping the schema.
                        var watch = Stopwatch.StartNew();
                        using (cancellationToken.Register(
                                                            () =>
                                                            command.TryCancel(Logger)))
                        {
                            // The command text is the parameter-substituted version held in
                            // dryRunQuery from the call just above.
                            command.CommandText = dryRunQuery;
                            command.CommandType = CommandType.Text;
                            command.CommandTimeout = DefaultCommandTimeout;

                            // Running this query makes the server resolve every listed column; an
                            // OdbcException here goes to the 'EXPR_ check below.
                            using (OdbcDataReader reader = command.ExecuteReader())
                            {
                                var schemaBuilder = new MutableDataTableSchema(name, name);
                                // The mapping uses the schema table from the first pass, not this
                                // reader, so the extra FALSE column is never mapped.
                                error = MapColumnsFromCustomQueryToDxp(
                                                                        connection,
                                                                        schemaBuilder,
                                                                        schemaTable);
                                if (error != null)
                                {
                                    return error;
                                }

                                // The schema is assigned only after every column mapped; a mapping
                                // error returns with the out value still null.
                                schema = schemaBuilder.AsImmutable();

                                watch.Stop();
                                if (Logger.IsDebugEnabled)
                                {
                                    // FieldCount comes from the second reader and includes the
                                    // extra FALSE column, so it is one more than the number of
                                    // mapped columns.
                                    Logger.DebugFormat(
                                                        CultureInfo.InvariantCulture,
                                                        "Hive custom query validation completed in {0} ms. Retrieved {1} columns.",
                                                        watch.ElapsedMilliseconds,
                                                        reader.FieldCount);
                                }
                            }
                        }
                    }
                }
            }
            catch (OdbcException ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error($"Cannot execute valid query: {query}", ex);
                }

                if (ex.ToString().ContainsOrdinal("'EXPR_"))
                {
                    // Try to check for expressions as non alias columns
                    // This relies on the error message format returned from cloudera hive.
                    return DataAdapterMethodError.CreateUnknownExternalQueryError(
                                                                            Resources.CustomQueryUndefinedColumnAliasName,
                                                                            query);
                }

                // Any other ODBC failure is reported with the driver message and the user's
                // original query.
                return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
            }
            catch (Exception)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }

            // Null means the query validated and the schema is set.
            return null;
        }

        /// <summary>
        /// Workhorse of <see cref="DatabaseAdapterConnection.ExecuteQuery"/>.
        /// </summary>
        /// <param name="query">The query to execute.</param>
        /// <param name="schema">The adapter schema.</param>
        /// <param name="resultWriter">The result writer.</param>
        /// <param name="cancellationToken">The token used to cancel this operation.</param>
        /// <param name="logContext">Additional context information about the query, or null if no context is given.</param>
        /// <returns>
        /// The result of this operation.
        /// </returns>
        protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, 
                                                                    AdapterDataSchema schema, 
                                                                    QueryResultWriter resultWriter, 
                                                                    CancellationToken cancellationToken, 
                                                                    IDictionary<string, string> logContext)
        {
            // The list is handed to TypeInformation.GetSbdfTableMetadata, and QueryExecution later
            // reads it by column position as the expected type of each result column, so its order
            // must match the reader's columns.
            List<Type> columnRuntimeTypes = new List<Type>();
            StdfTableMetadata tableMetadata = TypeInformation.GetSbdfTableMetadata(query, columnRuntimeTypes);

            // A null result means a required adapter-specific transformation could not be applied,
            // and no query is sent.
            SqlQuery transformed = Transform(query);

            if (transformed == null)
            {
                return DataAdapterMethodError.CreateQueryTransformationError();
            }

            // The formatter receives the transformed query and the adapter's data schema and
            // produces the Hive SQL text that is both logged and run.
            string queryString = ClouderaHiveQueryFormatter.FormatQuery(transformed, schema.DataSchema);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(
                                    CultureInfo.InvariantCulture,
                                    "Running hive query: {0}",
                                    queryString);
            }

            // These properties describe the target for the query tracker; with no credentials, the
            // database user falls back to the current Windows identity name.
            var customProperties = new ReadOnlyAttributes(
                                        new Dictionary<string, string>
                                        {
                                            ["DatabaseUser"] = 
                                                this.credentials != null
                                                    ? this.credentials.Username
                                                    : DotNetRuntime.GetCurrentWindowsIdentityName(),
                                            ["Database"] = this.adapter.Database,
                                            ["Server"] = this.adapter.DataSource
                                        });

            // The info is built mutable and frozen with AsImmutable before it is handed to the
            // tracker; LogContext wraps the caller's dictionary, which may be null.
            QueryExecutionInfo sqlInfo = new MutableQueryExecutionInfo
                                            {
                                                QueryString = queryString,
                                                DataSourceType = ClouderaHiveAdapterFactory.TypeIdSingleton,
                                                DataSourceInfo = customProperties,
                                                LogContext = new ReadOnlyAttributes(logContext)
                                            }.AsImmutable();

            // The delegate does the actual run against Hive with the original and formatted query;
            // whatever error the tracker's ExecuteQuery returns is this method's result.
            return this.ExecutionContext.GetService<INativeQueryTrackerService>()
                                        .ExecuteQuery(
                                                        sqlInfo,
                                                        executionDia
                                                        => this.QueryExecution(
                                                                                query,
                                                                                queryString,
                                                                                columnRuntimeTypes,
                                                                                tableMetadata,
                                                                                resultWriter,
                                                                                executionDia,
                                                                                cancellationToken),
                                                        cancellationToken);
        }
        
        /// <summary>
        /// Creates an action factory that will create an action that will properly format
        /// and write the given value to the given SBDF writer.
        /// Will check if the actual runtime value type,
        /// with the schema column type and create a converter for each possible scenario.
        /// In case no known conversion is available, we fall back to default value conversion to the expected type
        /// and do the conversion on a per value case.
        /// </summary>
        /// <param name="writer">The SBDF writer.</param>
        /// <param name="runtimeColumnType">The runtime (as returned by the system) column type.</param>
        /// <param name="schemaColumnType">The schema expected column type.</param>
        /// <returns>The value writer.</returns>
        private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeColumnType, Type schemaColumnType)
        {
            // Chooses by the expected schema type first, then by the type the driver reports, and
            // returns one closure per column so the row loop does no type checks; unmatched pairs
            // fall through to the Convert.ChangeType writer at the end, for example schema Double
            // with runtime Int32.
            switch (Type.GetTypeCode(schemaColumnType))
            {
                case TypeCode.Double:
                    switch (Type.GetTypeCode(runtimeColumnType))
                    {
                        case TypeCode.Double:
                            return (object o) => writer.AddValue((double)o);

                        case TypeCode.Decimal:
                            // A decimal is unboxed and converted to double, so digits beyond
                            // double precision are rounded.
                            return
                                (object o) =>
                                writer.AddValue((double)(double)(decimal)o);

                        case TypeCode.Int64:
                            // A long is widened to double; values above 2^53 in magnitude cannot
                            // all be represented exactly and are rounded.
                            return (object o) => writer.AddValue((double)(long)o);
                    }

                    break;

                case TypeCode.String:
                    if (Type.GetTypeCode(runtimeColumnType) == TypeCode.String)
                    {
                        return (object o) => writer.AddValue((string)o);
                    }

                    // Byte arrays in a string column are decoded with Encoding.Default, the
                    // platform's default code page, rather than a fixed encoding.
                    if (runtimeColumnType == BytesType)
                    {
                        return (object o) =>
                                {
                                    string replacedString = Encoding.Default.GetString((byte[])o);
                                    writer.AddValue(replacedString);
                                };
                    }

                    break;

                // DateTime columns accept native DateTime values or strings; any other runtime
                // type uses the fallback conversion.
                case TypeCode.DateTime:
                    switch (Type.GetTypeCode(runtimeColumnType))
                    {
                        case TypeCode.DateTime:
                            return (object o) => writer.AddValue((DateTime)o);

                        case TypeCode.String:
                            return 
                                (object o) =>
                                {
                                    DateTime value;
                                    // A string that cannot be parsed is written as a missing
                                    // value, the same as a null cell, and the culture settings of
                                    // the current thread affect the parse.
                                    if (DateTime.TryParse(o.ToString(), out value))
                                    {
                                        writer.AddValue(value);
                                    }
                                    else
                                    {
                                        writer.AddValue(StdfValueType.Int.InvalidValue);
                                    }
                                };
                    }

                    break;

                case TypeCode.Boolean:
                    switch (Type.GetTypeCode(runtimeColumnType))
                    {
                        case TypeCode.Boolean:
                            return (object o) => writer.AddValue((bool)o);

                        case TypeCode.Int16:
                            // Integer flags are true when non-zero, so a short 2 writes true and 0
                            // writes false.
                            return (object o) => writer.AddValue((short)o != 0);

                        case TypeCode.Int32:
                            return (object o) => writer.AddValue((int)o != 0);

                        case TypeCode.String:
                            return
                                (object o) =>
                                {
                                   // In Turkish, the encoding of u0066 and u0046 is different from that in other locales.
                                   // Need to use InvariantCulture to make everything work in Turkish as well.
                                   var stringValue = (string)o;
                                    // False for null or empty, for exactly "0", or when the first
                                    // character upper-cased is F or N; so "false" and "No" give
                                    // false, while "yes", "10" and "0.0" give true.
                                    bool result = !string.IsNullOrEmpty(stringValue) &&
                                                stringValue != "0" &&
                                                !"FN".ContainsOrdinal(stringValue.Substring(0, 1).ToUpperInvariant());
                                   writer.AddValue(result);
                                };
                    }

                    break;

                case TypeCode.Single:
                    // Float columns get a direct writer only for Single values; a double arriving
                    // in a float column uses the fallback conversion.
                    if (Type.GetTypeCode(runtimeColumnType) == TypeCode.Single)
                    {
                        return (object o) => writer.AddValue((float)o);
                    }

                    break;

                case TypeCode.Int32:
                    switch (Type.GetTypeCode(runtimeColumnType))
                    {
                        case TypeCode.Int32:
                            return (object o) => writer.AddValue((int)o);

                        case TypeCode.Int16:
                            // Narrower integers are widened to int; the unboxing cast must use the
                            // exact runtime type, which is why short and sbyte each have their own
                            // case.
                            return (object o) => writer.AddValue((int)(short)o);

                        case TypeCode.SByte:
                            return (object o) => writer.AddValue((int)(sbyte)o);

                        case TypeCode.Decimal:
                            // The explicit decimal-to-int cast truncates toward zero, so 3.7
                            // becomes 3, and a value outside the int range throws
                            // OverflowException.
                            return (object o) => writer.AddValue((int)(decimal)o);
                    }

                    break;

                case TypeCode.Int64:
                    switch (Type.GetTypeCode(runtimeColumnType))
                    {
                        case TypeCode.Int64:
                            return (object o) => writer.AddValue((long)o);

                        case TypeCode.Decimal:
                            // Same truncation as for int: 12.9 becomes 12, and a value outside the
                            // long range throws OverflowException.
                            return (object o) => writer.AddValue((long)(decimal)o);
                    }

                    break;

                case TypeCode.Decimal:
                    // Decimal columns get a direct writer only for decimal values; anything else
                    // uses the fallback below.
                    if (Type.GetTypeCode(runtimeColumnType) == TypeCode.Decimal)
                    {
                        return (object o) => writer.AddValue((decimal)o);
                    }

                    break;
            }
            
            // Reaching here means no direct converter matched; the message logs the pair once per
            // column, not once per value.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(
                                    CultureInfo.InvariantCulture,
                                    "Convert data value from type '{0}' to type '{1}' by default conversion.",
                                    runtimeColumnType.Name,
                                    schemaColumnType.Name);
            }

            // The fallback converts each value with Convert.ChangeType under the invariant
            // culture; a value that cannot be converted throws inside QueryExecution's row loop.
            return (object value) =>
                    {
                        var converted = Convert.ChangeType(
                                                                value,
                                                                schemaColumnType,
                                                                CultureInfo.InvariantCulture);
                        
                        writer.AddValue(converted);
                    };
        }

        /// <summary>
        /// Transforms the query to a form that the adapter can handle.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>The transformed query.</returns>
        private static SqlQuery Transform(SqlQuery query)
        {
            SqlQuery transformed;
            // The union and drop-first-last transformations are requested together; an outcome
            // other than None names what could not be applied, and the whole query is rejected.
            AdapterSpecificTransformations.Types outcome = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.Union | AdapterSpecificTransformations.Types.DropFirstLast, out transformed);

            if (outcome != AdapterSpecificTransformations.Types.None)
            {
                Logger.Error($"Unable to apply the {outcome.ToString()} transformation to the supplied query.");
                return null;
            }

            IDictionary<string, string> outputAliasMapping;
            // Identifier names are limited to 128 characters before the later passes run.
            transformed = LimitIdentifierNameLengths.Transform(transformed, 128, out outputAliasMapping);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(
                    CultureInfo.InvariantCulture,
                    "Query after limit identifier name lengths transformation '{0}'",
                    transformed);
            }

            // Each following pass takes the previous pass's output, so their order fixes what the
            // constant folding, simplification and type propagation passes see.
            transformed = UnnestSqlQueryTransformation.Unnest(transformed);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(
                                    CultureInfo.InvariantCulture,
                                    "Query after unnest transformation '{0}'",
                                    transformed);
            }

            transformed = ConstantFoldingAndPropagation.Execute(transformed);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(
                                    CultureInfo.InvariantCulture,
                                    "Query after constant folding and propagation transformation '{0}'",
                                    transformed);
            }

            transformed = SqlQuerySimplifier.Simplify(transformed);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("ClouderaHive - after query simplification transform '{0}'", transformed);
            }

            // External type propagation runs last, on the simplified query that the formatter
            // receives.
            transformed = ExternalTypePropagation.Execute(transformed);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(
                                    CultureInfo.InvariantCulture,
                                    "Query after external type propagation transformation '{0}'",
                                    transformed);
            }

            return transformed;
        }
        
        /// <summary>
        /// Maps the columns and their respective data types from the Hive metadata to Elteno.
        /// </summary>
        /// <param name="tableInfo">The columns with their respective mapped data types.</param>
        /// <param name="table">The table to be mapped to Elteno.</param>
        private static void MapColumnsFromClouderaHiveToDxp(IEnumerable<DataRow> tableInfo, MutableDataTableSchema table)
        {
            // A null or empty sequence adds no columns, leaving the table empty, which is also how
            // a table with no column rows ends up when read per table.
            if (tableInfo == null || !tableInfo.Any())
            {
                return;
            }

            // The sequence is materialized once, so a grouping or lazy query is enumerated only
            // once more after the Any check.
            foreach (DataRow schemaRow in tableInfo.ToList())
            {
                string columnName = (string)schemaRow["COLUMN_NAME"];
                // The type name is upper-cased with the invariant culture so the switch in
                // AddColumnToTable matches regardless of the driver's casing.
                string providerType = ((string)schemaRow["TYPE_NAME"]).ToUpperInvariant();
                // A DBNull size or digit count becomes 0, so a DECIMAL column with both missing is
                // mapped as Decimal by the first precision test.
                int columnSize = schemaRow["COLUMN_SIZE"] is DBNull ? 0 : Convert.ToInt32(schemaRow["COLUMN_SIZE"], CultureInfo.InvariantCulture);
                int decimalDigits = schemaRow["DECIMAL_DIGITS"] is DBNull ? 0 : Convert.ToInt32(schemaRow["DECIMAL_DIGITS"], CultureInfo.InvariantCulture);

                // An unsupported type only skips that column with a warning; the rest of the table
                // is still imported.
                if (!AddColumnToTable(table, columnName, providerType, columnSize, decimalDigits))
                {
                    Logger.WarnFormat(
                                            CultureInfo.InvariantCulture,
                                            "Column [{0}].[{1}] has unsupported Cloudera Hive type {2}. Not importing column.",
                                            columnName,
                                            table.Name,
                                            providerType);
                }
            }       
        }

        /// <summary>
        /// Maps the columns and their respective data types from Hive to Elteno.
        /// </summary>
        /// <param name="connection">The connection to use.</param>
        /// <param name="table">The table to be mapped to Elteno.</param>
        /// <param name="schemaTable">The schema table to be mapped to Elteno.</param>
        /// <returns>An error if any column could not be mapped; otherwise null.</returns>
        private static DataAdapterMethodError MapColumnsFromCustomQueryToDxp(
            OdbcConnection connection, 
            MutableDataTableSchema table, 
            DataTable schemaTable)
        {
            // The header line is always written but is only used if at least one column fails to
            // map.
            StringBuilder mappingErrors = new StringBuilder();
            mappingErrors.AppendLine(Resources.CustomQueryTypeMappingError);
            bool failedColumnTypeExists = false;
            // Provider type codes from the schema table are translated to type names through the
            // driver's DataTypes metadata; if that metadata cannot be read, the map is empty.
            var typeMapping = GetProviderDatatypeMapping(connection);
            foreach (DataRow item in schemaTable.Rows)
            {
                // The schematable contains table.column for columns that comes from a star query, just remove the 'table.'
                string columnName = (string)item["ColumnName"]; 
                // Star queries report names like "q.a"; this keeps "a" so the column name matches
                // what the explicit select produced.
                if (columnName.ContainsOrdinal('.'))
                {
                    columnName = columnName.Split('.')[1];
                }

                int providerType = (int)item["ProviderType"];
                // A missing precision or scale becomes -1; for DECIMAL with both -1, the scale-0
                // tests fail and precision -1 <= 15 selects Double.
                short numericPrecision = item["NumericPrecision"] is DBNull ? (short)-1 : (short)item["NumericPrecision"];
                int numericScale = item["NumericScale"] is DBNull ? -1 : (short)item["NumericScale"];

                string providerTypeName;
                // A provider code not in the map is skipped silently, neither added nor reported,
                // so an empty map yields a schema with no columns and no error.
                if (typeMapping.TryGetValue(providerType, out providerTypeName))
                {
                    if (!AddColumnToTable(table, columnName, providerTypeName, numericPrecision, numericScale))
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat(
                                                    "Unable to map custom query column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.",
                                                    columnName,
                                                    table.Name,
                                                    providerType);
                        }

                        // All unmappable columns are collected before returning, so one error
                        // lists every failing column with its provider code.
                        failedColumnTypeExists = true;
                        mappingErrors.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryTypeMappingDetailedError, columnName, providerType).AppendLine();
                    }
                }
            }

            if (failedColumnTypeExists)
            {
                // The single error carries the header line and one detail line per failed column.
                return DataAdapterMethodError.CreateUnknownExternalError(mappingErrors.ToString());
            }

            return null;
        }

        /// <summary>
        /// Adds a column of a type defined in external data source into a 
        /// Elteno table and attaches the external type information as metadata.
        /// </summary>
        /// <param name="table">The mutable schema data table.</param>
        /// <param name="columnName">New column name.</param>
        /// <param name="externalDataType">Type of the external data.</param>
        /// <param name="valueType">The value type.</param>
        private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, DataValueType valueType)
        {
            // Usually the ODBC driver handles this problem. However, in special cases like when using query mode the driver
            // is unaware of this which is why we need to check it here as well.
            if (table.Columns.Contains(columnName))
            {
                // The first column with a given name wins; later duplicates are dropped with a
                // warning instead of failing the table.
                Logger.Warn($"A column with the name {columnName} already exists in table {table.Name}. Discarding this column.");
                return;
            }

            var column = table.AddColumn(columnName, valueType);
            // The original external type name is kept as a column attribute, for example "DECIMAL"
            // on a column mapped to Double.
            column.Attributes.Add("ExternalDataType", externalDataType);
        }

        /// <summary>
        /// Returns false only for an unrecognized type name; a column dropped as a duplicate name
        /// still returns true.
        /// </summary>
        private static bool AddColumnToTable(MutableDataTableSchema table, string columnName, string columnType, int precision, int scale)
        {
            bool result = true;
            switch (columnType.ToUpperInvariant())
            {
                case "BIGINT":
                    AddColumnToTable(table, columnName, columnType, DataValueType.Long);
                    break;
                case "BOOLEAN":
                    AddColumnToTable(table, columnName, columnType, DataValueType.Bool);
                    break;
                case "STRING":
                case "VARCHAR":
                case "CHAR":
                    AddColumnToTable(table, columnName, columnType, DataValueType.String);
                    break;
                case "DOUBLE":
                    AddColumnToTable(table, columnName, columnType, DataValueType.Double);
                    break;
                case "TIMESTAMP":
                    AddColumnToTable(table, columnName, columnType, DataValueType.DateTime);
                    break;
                case "FLOAT":
                    AddColumnToTable(table, columnName, columnType, DataValueType.Float);
                    break;
                case "INTEGER":
                case "TINYINT":
                case "INT":
                case "SMALLINT":
                    AddColumnToTable(table, columnName, columnType, DataValueType.Int);
                    break;
                case "DECIMAL":
                case "SQL_DECIMAL":
                    // Precision and scale both 0 give Decimal; DECIMAL(9,0) gives Int, (18,0)
                    // Long, (10,2) Double, and (20,2) or (19,0) fall through to Decimal.
                    if (precision == 0 && scale == 0)
                    {
                        AddColumnToTable(table, columnName, columnType, DataValueType.Decimal);
                    }
                    else if (precision <= 9 && scale == 0)
                    {
                        AddColumnToTable(table, columnName, columnType, DataValueType.Int);
                    }
                    else if (precision <= 18 && scale == 0)
                    {
                        AddColumnToTable(table, columnName, columnType, DataValueType.Long);
                    }
                    else if (precision <= 15)
                    {
                        AddColumnToTable(table, columnName, columnType, DataValueType.Double);
                    }
                    else
                    {
                        AddColumnToTable(table, columnName, columnType, DataValueType.Decimal);
                    }

                    break;
                default:
                    // Any other type name, such as complex Hive types, adds nothing and reports
                    // failure to the caller.
                    result = false;
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Replaces each ?name token with a formatted constant; the pattern needs a letter after
        /// '?' followed by letters, digits or underscores, optionally in dotted segments like ?a.b,
        /// matched case-insensitively, including inside quoted literals.
        /// </summary>
        private static string MapAndValidateParameters(string query, SqlParameterCollection parameters, ICollection<string> errors)
        {
            MatchEvaluator evaluator =
                (Match match) =>
                {
                    // The leading '?' is stripped, so "?region" is looked up as "region".
                    var parameterName = match.Value.Substring(1);

                    SqlParameterValue value;
                    if (!parameters.TryGetValue(parameterName, out value))
                    {
                        errors.Add(parameterName);
                        // An unknown parameter is recorded and replaced by its bare name, so the
                        // returned text is only meaningful when the error list stays empty.
                        return parameterName;
                    }

                    // Known parameters are rendered by the Hive formatter from the value's SQL
                    // constants, so their text matches how constants appear in generated queries.
                    return ClouderaHiveQueryFormatter.FormatConstantValues(value.AsSqlConstantValues());
                };

            return
                Regex.Replace(
                                query,
                                @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*",
                                evaluator,
                                RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Wraps the substitution and turns unknown parameter names into one error; commonQuery is
        /// set even when an error is returned.
        /// </summary>
        private static DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters, out string commonQuery)
        {
            List<string> errors = new List<string>();
            commonQuery = MapAndValidateParameters(query, parameters, errors);

            // With no unknown parameters the substituted text is ready to run and no error is
            // returned.
            if (errors.Count == 0)
            {
                return null;
            }

            if (Logger.IsDebugEnabled)
            {
                foreach (var parameter in errors)
                {
                    Logger.DebugFormat(
                        CultureInfo.InvariantCulture,
                        "SQL parameter missmatch '{0}.",
                        parameter);
                }
            }

            // The message has a header line followed by one detail line per unknown parameter, in
            // the order they appear in the query.
            StringBuilder errorMsg = new StringBuilder();
            errorMsg.AppendLine(Resources.CustomQueryParameterMismatch);
            foreach (var error in errors)
            {
                errorMsg.AppendFormat(
                                    CultureInfo.InvariantCulture,
                                    Resources.CustomQueryParameterMismatchDetailedError,
                                    error).AppendLine();
            }

            // The arguments here go message first, then query, as in the other
            // CreateUnknownExternalQueryError calls.
            return DataAdapterMethodError.CreateUnknownExternalQueryError(errorMsg.ToString(), query);
        }
        
        private static IDictionary<int, string> GetProviderDatatypeMapping(OdbcConnection connection)
        {
            var dict = new Dictionary<int, string>();
            DataTable dataTypesTable;
            var error = MetadataLoader.GetMetadata(connection, 
                                                "DataTypes",
                                                out dataTypesTable,
                                                Logger);
            // Failing to read the DataTypes metadata is not an error here; the empty map makes the
            // caller skip every column.
            if (error != null)
            {
                return dict;
            }

            // Rows without a provider code are dropped and the rest are sorted by code; OrderBy is
            // stable, so rows sharing a code keep their original relative order.
            var zippedDataTypes = dataTypesTable.Rows.Cast<DataRow>()
                                                    .Where(row => !(row["ProviderDbType"] is DBNull))
                                                    .OrderBy(row => (int)row["ProviderDbType"])
                                                    .Select(row => new
                                                                    {
                                                                        ProviderDbType
                                                                        =
                                                                        (int
                                                                        )row[
                                                                        "ProviderDbType"],
                                                                        TypeName
                                                                        =
                                                                        row["TypeName"]
                                                                        .ToString()
                                                                    });

            // The meta table contains duplicated provider datatypes/datasource typename combinations, only map the first occurence
            foreach (var datatype in zippedDataTypes)
            {
                // The first type name seen for a provider code is kept and later duplicates are
                // ignored.
                if (!dict.ContainsKey(datatype.ProviderDbType))
                {
                    dict.Add(datatype.ProviderDbType, datatype.TypeName);
                }
            }

            return dict;
        }

        /// <summary>
        /// Appends the table.
        /// </summary>
        /// <param name="connection">The connection to use.</param>
        /// <param name="table">The table.</param>
        /// <param name="schema">The schema.</param>
        private void AppendTable(OdbcConnection connection, string table, MutableDataSchema schema)
        {
            DataTable dataTable;
            // Restricts column metadata to this table in the adapter's database, with no catalog
            // restriction.
            var getMetadataError = MetadataLoader.GetMetadata(connection, 
                                                "Columns",
                                                new string[] { null, this.adapter.Database, table },
                                                out dataTable,
                                                Logger);
            if (getMetadataError != null)
            {
                // Failure is thrown as DataAdapterMethodException so GetSchemaCore's delegate can
                // return it as an error.
                throw new DataAdapterMethodException(getMetadataError);
            }

            // The table is added before its columns are mapped, so it exists in the schema even
            // when no column rows come back.
            var tableSchema = schema.AddTable(table, table);
            // Every imported table is marked with the attribute value "False" for case-insensitive
            // collation.
            tableSchema.Attributes.Add("CaseInsensitiveCollation", bool.FalseString);
            MapColumnsFromClouderaHiveToDxp(dataTable.Rows.Cast<DataRow>(), tableSchema);
        }

        private DataAdapterMethodError ListTablesCoreImpl(List<TableIdentity> tablesBuilder)
        {
            try
            {
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    DataAdapterMethodError retVal = TryOpenConnection(connection);
                    if (retVal != null)
                    {
                        return retVal;
                    }

                    DataTable tables;
                    // Tables and views are read separately, both restricted to the adapter's
                    // database.
                    retVal = MetadataLoader.GetMetadata(connection, 
                                                    "Tables",
                                                    new string[] { null, this.adapter.Database },
                                                    out tables,
                                                    Logger);
                    if (retVal != null)
                    {
                        return retVal;
                    }

                    DataTable views;
                    retVal = MetadataLoader.GetMetadata(connection, 
                                                    "Views",
                                                    new string[] { null, this.adapter.Database },
                                                    out views,
                                                    Logger);
                    if (retVal != null)
                    {
                        return retVal;
                    }

                    // The view rows are merged into the tables DataTable, so the list below covers
                    // both kinds.
                    tables.Merge(views);

                    // Only TABLE_NAME is used; each identity carries the bare name with no
                    // database or type.
                    var tablesList =
                        tables.Rows.Cast<DataRow>()
                              .Select(row => new GenericTableIdentity((string)row["TABLE_NAME"]))
                              .ToList<TableIdentity>()
                              .AsReadOnly();
                    tablesBuilder.AddRange(tablesList);
                    return null;
                }
            }
            catch (OdbcException ex)
            {
                // Only OdbcException is caught and reported; any other exception type propagates
                // to the caller.
                Logger.Info("Failed to list tables.", ex);
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        private DataAdapterMethodError GetSchemaCoreImpl(
                                                            IEnumerable<string> selectedTableNames,
                                                            MutableDataSchema schema)
        {
            // The names are materialized once because the list is counted, scanned by IsManyTables
            // and iterated below.
            List<string> selectedTableNamesList = selectedTableNames.ToList();
            using (var connection = new OdbcConnection(this.ConnectionString))
            {
                DataAdapterMethodError retVal = TryOpenConnection(connection);
                if (retVal != null)
                {
                    return retVal;
                }

                // Three or fewer tables are always read one by one without counting; above that,
                // IsManyTables costs two metadata calls and decides whether one database-wide
                // column read is used.
                if (selectedTableNamesList.Count > 3 && this.IsManyTables(selectedTableNamesList, connection))
                {
                    // With many selected tables, one Columns call for the whole database replaces
                    // one call per table.
                    this.AppendAllTables(schema, connection, selectedTableNamesList);
                }
                else
                {
                    foreach (var table in selectedTableNamesList)
                    {
                        // Each table gets its own Columns metadata call on the same open
                        // connection.
                        this.AppendTable(connection, table, schema);
                    }
                }
            }

            return null;
        }

        private void AppendAllTables(
                                        MutableDataSchema schema,
                                        OdbcConnection connection,
                                        ICollection<string> selectedTableNames)
        {
            DataTable dataTable;
            // No table restriction is given, so columns for every table in the adapter's database
            // come back in one DataTable.
            var getMetadataError = MetadataLoader.GetMetadata(connection, 
                                                            "Columns",
                                                            new string[] { null, this.adapter.Database },
                                                            out dataTable,
                                                            Logger);
            if (getMetadataError != null)
            {
                throw new DataAdapterMethodException(getMetadataError);
            }

            // Rows are grouped by table name, giving one column set per table; a selected name
            // with no column rows forms no group and adds no table on this path.
            var hiveTables = dataTable.Rows.Cast<DataRow>().GroupBy(e => (string)e["TABLE_NAME"]);
            foreach (var hiveTable in hiveTables)
            {
                // Matching uses default string equality, so names must match the server's
                // TABLE_NAME exactly, including case.
                if (selectedTableNames.Contains(hiveTable.Key))
                {
                    MutableDataTableSchema tableSchema = schema.AddTable(hiveTable.Key, hiveTable.Key);
                    tableSchema.Attributes.Add("CaseInsensitiveCollation", bool.FalseString);
                    MapColumnsFromClouderaHiveToDxp(hiveTable, tableSchema);
                }
            }
        }

        private bool IsManyTables(IReadOnlyCollection<string> selectedTableNames, DbConnection connection)
        {
            DataTable tables;
            // A failure in either metadata call is thrown rather than returned, leaving
            // GetSchemaCore to turn it into an error.
            var getMetadataError = MetadataLoader.GetMetadata(connection, 
                                                            "Tables",
                                                            new string[] { null, this.adapter.Database },
                                                            out tables,
                                                            Logger);
            if (getMetadataError != null)
            {
                throw new DataAdapterMethodException(getMetadataError);
            }

            DataTable views;
            getMetadataError = MetadataLoader.GetMetadata(connection, 
                                                        "Views",
                                                        new string[] { null, this.adapter.Database },
                                                        out views,
                                                        Logger);
            if (getMetadataError != null)
            {
                throw new DataAdapterMethodException(getMetadataError);
            }

            // Uses integer division: 10 selected of 16 total gives 10 > 8, true; 8 of 16 gives
            // false; 8 of 15 gives 8 > 7, true.
            return selectedTableNames.Count > (tables.Rows.Count + views.Rows.Count) / 2;
        }

        private DataAdapterMethodError QueryExecution(
                                                        SqlQuery query,
                                                        string queryString,
                                                        List<Type> columnRuntimeTypes,
                                                        StdfTableMetadata tableMetadata,
                                                        QueryResultWriter resultWriter,
                                                        NativeQueryExecutionDiagnostics executionDiagnostics,
            CancellationToken cancellationToken)
        {
            // The stopwatch includes opening the connection, so the logged time covers open, run
            // and reading all rows.
            Stopwatch watch = Stopwatch.StartNew();

            try
            {
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    DataAdapterMethodError retVal = TryOpenConnection(connection);
                    if (retVal != null)
                    {
                        return retVal;
                    }

                    // The registration cancels the running command when the token fires and ends
                    // together with the command.
                    using (var command = connection.CreateCommand())
                    using (cancellationToken.Register(
                                                        () =>
                                                        command.TryCancel(
                                                                            Logger)))
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandTimeout = DefaultCommandTimeout;
                        command.CommandText = queryString;

                        using (OdbcDataReader reader = command.ExecuteReader())
                        {
                            int rowCount = 0;
                            // The SBDF writer is acquired only after the reader opened, so a query
                            // that fails to run never acquires one.
                            SbdfTableWriter writer = resultWriter.AcquireSbdfTableWriter(tableMetadata);
                            int fieldCount = reader.FieldCount;

                            List<Action<object>> readAndAddValueActions = new List<Action<object>>(fieldCount);

                            // Pre-allocate object(s) used for each row read to prevent GC
                            object[] row = new object[fieldCount];

                            // columnRuntimeTypes must hold at least fieldCount entries in reader
                            // column order; a shorter list throws ArgumentOutOfRangeException
                            // here.
                            for (int i = 0; i < fieldCount; i++)
                            {
                                // The driver's reported type for the column, paired with the
                                // expected type, picks the converter once for every row.
                                Type runtimeColumnType = reader.GetFieldType(i);
                                Type columnType = columnRuntimeTypes[i];
                                readAndAddValueActions.Add(CreateValueWriter(writer, runtimeColumnType, columnType));
                            }

                            while (reader.Read())
                            {
                                rowCount++;

                                // GetValues overwrites the shared row array on each read; every
                                // value is handed to the writer before the next Read.
                                reader.GetValues(row);

                                for (int i = 0; i < fieldCount; i++)
                                {
                                    object readValue = row[i];
                                    // A DBNull in any column, whatever its type, is written as the
                                    // invalid value, which marks the cell as missing.
                                    if (readValue is DBNull)
                                    {
                                        writer.AddValue(StdfValueType.Int.InvalidValue);
                                    }
                                    else
                                    {
                                        readAndAddValueActions[i](readValue);
                                    }
                                }

                                // Cancellation is checked once per row, after all of its columns
                                // are written, so a row is never left half-written.
                                cancellationToken.ThrowIfCancellationRequested();
                            }

                            // This last check runs before Dispose, so a cancellation arriving
                            // after the final row still throws before the writer is completed.
                            cancellationToken.ThrowIfCancellationRequested();
                            // Disposing the writer completes the result; it happens only on this
                            // success path.
                            writer.Dispose();

                            watch.Stop();
                            // The diagnostics object comes from the tracker, and the counts set
                            // here let it record the result size.
                            executionDiagnostics.NumberOfColumns = fieldCount;
                            executionDiagnostics.RecordsReturned = rowCount;
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat(
                                                    CultureInfo.InvariantCulture,
                                                    "Hive query completed in {0} ms. Retrieved {1} columns and {2} rows.",
                                                    watch.ElapsedMilliseconds,
                                                    fieldCount,
                                                    rowCount);
                            }

                            return null;
                        }
                    }
                }
            }
            catch (OdbcException ex)
            {
                // A cancelled token turns the ODBC failure into OperationCanceledException before
                // any error is built.
                cancellationToken.ThrowIfCancellationRequested();
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error($"Cannot execute query '{queryString}', generated from SQLQuery '{query}'", ex);
                }

                // A timeout SQLSTATE from the driver is reported as a query timeout; any other
                // ODBC failure becomes an unknown external query error.
                if (ex.Errors.Cast<OdbcError>().Any(e => e.SQLState == "HYT00" || e.SQLState == "HYT01"))
                {
                    // The timeout error carries the formatted Hive query text, not the original
                    // SqlQuery.
                    return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, queryString);
                }

                // Any other ODBC failure becomes an unknown external query error with the driver
                // message and the formatted query.
                return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, queryString);
            }
            catch (InvalidOperationException ex)
            {
                // InvalidOperationException, such as one from the connection or reader, is turned
                // into an unknown external error without the query text, unless the token was
                // cancelled.
                cancellationToken.ThrowIfCancellationRequested();
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
            catch (Exception) /* Make dang sure we don't lose valuable stacktraces */
            {
                // Every other exception, including conversion failures from the fallback value
                // writer, is rethrown with its stack trace, or turned into cancellation when the
                // token was cancelled.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
        }
    }
}
