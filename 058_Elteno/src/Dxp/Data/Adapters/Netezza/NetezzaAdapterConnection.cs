/*
 * Connects to a Netezza database over ODBC to list databases, tables and views, read column types
 * and key relations into a data schema, validate custom SQL and stream query results into an SBDF
 * table writer. Every operation opens its own OdbcConnection through CreateConnectionWithTimeout
 * and TryOpenConnection, with a 1800-second timeout that most commands share through
 * GetWithTimeout. Schema loading runs in a fixed order: table and view metadata, column rows,
 * timestamp precision rows, column models, a dictionary of tables keyed by invariant unique name,
 * then foreign and primary keys that look tables up in that dictionary. Query execution transforms
 * the SqlQuery, formats it with '?' markers, binds parameters by position and gives each result
 * column its own value writer. Table names found in more than one row of the metadata get
 * schema-qualified unique and display names, and each step that builds or matches these keys
 * recomputes that set with GetDuplicateTables.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Adapters.Netezza
{
    // System.Data's table and row, which Elteno.Dxp.Data's DataTable and DataRow would hide here.
    using DataTable = System.Data.DataTable;
    using DataRow = System.Data.DataRow;

    /// <summary>
    /// The *Core overrides are the entry points; each hands the ODBC work to a private or static
    /// helper, usually inside CancellationHelper.Execute, and returns null on success or a
    /// DataAdapterMethodError.
    /// </summary>
    internal sealed class NetezzaAdapterConnection : DatabaseAdapterConnection
    {
        #region Constants and function pointers for TraceSources, Debuggers etc.

        /// <summary>
        /// Shared by every static and instance method. Static field initializers run in textual
        /// order, so this field must stay above ProviderTypeToDataTypeMappings, whose initializer
        /// logs through it.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(NetezzaAdapterConnection));

        #endregion

        #region Static declarations

        /// <summary>
        /// Lists, per value type, the lowercase native type names that can represent it; a name may
        /// appear under more than one value type, as numeric and decimal do under both Long and
        /// Decimal.
        /// </summary>
        internal static readonly IDictionary<DataValueType, string[]> TypeMappings = new Dictionary<DataValueType, string[]>
        {
            { DataValueType.String, new[] { "char", "varchar", "nchar", "nvarchar", "json" } },
            { DataValueType.Int, new[] { "integer", "int1", "int2", "int4", "byteint", "smallint" } },
            { DataValueType.Long, new[] { "bigint", "numeric", "decimal", "int8" } },
            { DataValueType.Double, new[] { "double", "float", "float8" } },
            { DataValueType.Float, new[] { "real", "float4" } },
            { DataValueType.Decimal, new[] { "numeric", "decimal" } },
            { DataValueType.Date, new[] { "date" } },
            { DataValueType.Time, new[] { "time" } },
            { DataValueType.DateTime, new[] { "timestamp" } },
            { DataValueType.Bool, new[] { "bool", "boolean" } },
            { DataValueType.Binary, new[] { "varbinary", "st_geometry" } },
        };

        /// <summary>
        /// Cached Type objects that CreateValueWriter compares by reference to choose a conversion
        /// for each result column.
        /// </summary>
        private static readonly Type DoubleType = typeof(double);
        private static readonly Type DecimalType = typeof(decimal);
        private static readonly Type StringType = typeof(string);
        private static readonly Type ByteType = typeof(byte[]);
        private static readonly Type DateTimeType = typeof(DateTime);
        private static readonly Type BoolType = typeof(bool);
        private static readonly Type FloatType = typeof(float);
        private static readonly Type IntType = typeof(int);
        private static readonly Type ShortType = typeof(short);
        private static readonly Type LongType = typeof(long);
        private static readonly Type TimespanType = typeof(TimeSpan);

        /// <summary>
        /// Used both as OdbcConnection.ConnectionTimeout and as OdbcCommand.CommandTimeout, which
        /// ADO.NET counts in seconds, so 1800 allows 30 minutes to open and to run each command.
        /// </summary>
        private const int DefaultTimeout = 1800;

        #endregion
        #region SqlStatements


        /// <summary>
        /// Lists database names, leaving out the two system catalogs named in the filter;
        /// GetAllDatabaseInNetezza reads the DATABASE column of each row.
        /// </summary>
        private const string SqlForDB = "SELECT DATABASE FROM _V_DATABASE WHERE DATABASE != 'SYSTEM' and DATABASE != 'MASTER_DB'";

        /// <summary>
        /// One row per key column; BuildPrimaryKeyRelationships groups the rows by PK_NAME,
        /// TABLE_NAME and TABLE_SCHEM and orders each group by KEY_SEQ.
        /// </summary>
        private const string SqlForPk = "SELECT TABLE_CAT,TABLE_SCHEM,TABLE_NAME,COLUMN_NAME,KEY_SEQ,PK_NAME FROM _V_ODBC_PRIMARYKEYS3";
        /// <summary>
        /// One row per column pair of a foreign key; BuildForeignKeyRelationships groups rows into
        /// constraints, while ListTablesRelationsCoreImpl turns every row into a table pair, so a
        /// key over two columns gives two relations there.
        /// </summary>
        private const string SqlForFk = "SELECT PKTABLE_CAT,PKTABLE_SCHEM,PKTABLE_NAME,PKCOLUMN_NAME,FKTABLE_CAT,FKTABLE_SCHEM,FKTABLE_NAME,FKCOLUMN_NAME,KEY_SEQ,UPDATE_RULE,DELETE_RULE,FK_NAME,PK_NAME, DEFERRABILITY FROM _V_ODBC_FOREIGNKEYS3";

        /// <summary>
        /// Reads DATETIME_PRECISION for columns of a single DATA_TYPE code outside the two system
        /// catalogs; BuildColumnModelCollection matches these rows to column rows by catalog,
        /// schema, table and column name.
        /// </summary>
        private const string SqlForPrecision = "SELECT TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,COLUMN_NAME,DATETIME_PRECISION FROM _V_DOTNET_COLUMNS2 WHERE TABLE_CATALOG != 'SYSTEM' AND TABLE_CATALOG != 'MASTER_DB' AND DATA_TYPE = 135 ORDER BY TABLE_NAME";
        /// <summary>
        /// Composite format string: {0} receives the OR-joined filter from TryGetColumnsSchema, and
        /// rows are limited to current_catalog. Ordering by ordinal_position keeps each table's
        /// columns in declaration order, which is the order AddColumnToTable appends them.
        /// </summary>
        private const string SqlForColumns = "select TABLE_CAT,TABLE_SCHEM,TABLE_NAME,COLUMN_NAME,TYPE_NAME,COLUMN_SIZE,DECIMAL_DIGITS from _V_ODBC_COLUMNS3 where table_cat = current_catalog and (\r\n{0}) order by table_cat, table_schem, table_name, ordinal_position";


        #endregion


        /// <summary>
        /// Supplies the connection string, and the server and database names reported with each
        /// query.
        /// </summary>
        private readonly NetezzaAdapter adapter;
        /// <summary>
        /// May be null; ExecuteQueryCore then reports the current Windows identity as the database
        /// user.
        /// </summary>
        private readonly AdapterCredentialsValue credentials;

        /// <summary>
        /// Only stores its arguments; no connection is opened until an operation runs.
        /// </summary>
        public NetezzaAdapterConnection(NetezzaAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
            : base(executionContext)
        {
            this.adapter = adapter;
            this.credentials = credentials;
        }


        /// <summary>
        /// Recomputed by adapter.GetConnectionString on every read; each operation reads it once
        /// when it creates its connection.
        /// </summary>
        public string ConnectionString
        {
            get { return adapter.GetConnectionString(credentials); }
        }


        /// <summary>
        /// Maps the ErrorCode of an ODBC failure to a connection error category and passes the
        /// driver message through. Codes 2 and 53 share the host case, 18452 and 18456 the login
        /// case, 18487 and 18488 the password case, 10054 gives refused, and any other code gives
        /// unknown.
        /// </summary>
        internal static DataAdapterMethodError CreateConnectionError(OdbcException ex)
        {
            switch (ex.ErrorCode)
            {
                case 2:
                // Server are not found or not accessible.
                case 53:
                    // SQL Server does not exist or access denied.
                    return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
                // ReSharper disable InconsistentNaming
                case 18452:
                // ReSharper restore InconsistentNaming
                // ReSharper disable RedundantCaseLabel
                case 18456:
                // ReSharper restore RedundantCaseLabel
                    // "Login failed for user '{0}'".
                    return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
                // ReSharper disable InconsistentNaming
                case 18487:
                // ReSharper restore InconsistentNaming
                // ReSharper disable RedundantCaseLabel
                case 18488:
                // ReSharper restore RedundantCaseLabel
                    // "Login failed for user '{0}', user must change password".
                    // "Login failed for user '{0}'. Reason: The password of the account has expired."
                    return DataAdapterMethodError.CreateConnectionPasswordError(ex.Message);
                case 10054:
                    return DataAdapterMethodError.CreateConnectionRefusedError(ex.Message);
                default:
                    // Generic error message.
                    return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
            }
        }

        /// <summary>
        /// Get an list of databses within the current host.
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <param name="databases">Returns the list of databases.</param>
        /// <returns></returns>
        internal static DataAdapterMethodError GetAllDatabaseInNetezza(string connectionString, out List<string> databases)
        {
            // The connection is closed when the using block ends, whichever path returns.
            using (OdbcConnection connection = CreateConnectionWithTimeout(connectionString))
            {
                // A failure to open sets databases to null; failures after this point leave it
                // non-null.
                DataAdapterMethodError error = TryOpenConnection(connection);
                if (error != null)
                {
                    databases = null;
                    return error;
                }
                using (var command = GetWithTimeout(new OdbcCommand()))
                {
                    // Created only once the connection is open; if reading fails midway, the
                    // caller still receives the names read so far together with the error.
                    databases = new List<string>();
                    command.Connection = connection;
                    command.CommandText = SqlForDB;
                    // Only Read is guarded: an OdbcException from ExecuteReader itself is not
                    // caught here and reaches the caller.
                    using (var reader = command.ExecuteReader())
                    {
                        try
                        {
                            while (reader.Read())
                            {
                                databases.Add(reader["DATABASE"].ToString());
                            }
                        }
                        catch (OdbcException ex)
                        {
                            Logger.Debug("Failed to get database list.", ex);
                            return CreateConnectionError(ex);
                        }
                    }
                }
            }
            // Null means success, the convention of every method here that returns
            // DataAdapterMethodError.
            return null;
        }

        /// <summary>
        /// Opens the given connection and turns an OdbcException into a categorised error through
        /// CreateConnectionError; any other exception type propagates unchanged.
        /// </summary>
        internal static DataAdapterMethodError TryOpenConnection(OdbcConnection connection)
        {
            try
            {
                connection.Open();
                return null;
            }
            catch (OdbcException ex)
            {
                Logger.Debug("Failed to connect.", ex);
                return CreateConnectionError(ex);
            }
        }

        /// <summary>
        /// Runs the query through a chain of rewrites, each step taking the previous step's output,
        /// and returns null when the first, adapter-specific step reports a rewrite it could not
        /// apply.
        /// </summary>
        internal static SqlQuery Transform(SqlQuery query)
        {
            AdapterSpecificTransformations.Types transformation;
            SqlQuery transformedQuery;
            // Requests the Union and DropFirstLast rewrites; the returned flags name those that
            // could not be applied, so None is the only success value. The query is replaced by
            // the output before the check.
            transformation = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.Union | AdapterSpecificTransformations.Types.DropFirstLast, out transformedQuery);
            query = transformedQuery;
            if (transformation != AdapterSpecificTransformations.Types.None)
            {
                Logger.Error(string.Format(CultureInfo.InvariantCulture, "Unable to apply the {0} transformation to the supplied query.", transformation));
                // ExecuteQueryCore turns this null into a query transformation error.
                return null;
            }
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "IBM Netezza - after adapter specific transform '{0}'", query);
            }
            query = UnnestSqlQueryTransformation.Unnest(query);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after unnest transformation '{0}'", query);
            }
            query = ConstantFoldingAndPropagation.Execute(query);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after constant folding and propagation transformation '{0}'", query);
            }
            query = SqlQuerySimplifier.Simplify(query);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after simplification transform '{0}'", query);
            }
            // The database-specific rewrites see the query only after the generic unnest, constant
            // folding and simplification steps, and external type propagation runs on the final
            // shape.
            query = NetezzaQueryTransformer.Transform(query);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "IBM Netezza - after IBM Netezza transformations '{0}'", query);
            }
            query = ExternalTypePropagation.Execute(query);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after external type propagation '{0}'", query);
            }
            return query;
        }

        /// <summary>
        /// Get all tables on the selected host.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <param name="tables"></param>
        /// <returns></returns>
        protected override DataAdapterMethodError ListTablesCore(CancellationToken cancellationToken, out ReadOnlyCollection<TableIdentity> tables)
        {
            // Filled by ListTablesCoreImpl inside CancellationHelper.Execute and handed to the
            // caller only when no error came back.
            var tablesBuilder = new List<TableIdentity>();
            if (CancellationHelper.Execute(cancellationToken, () => ListTablesCoreImpl(tablesBuilder)) != null)
            {
                tables = null;
                // Any error from the helper, including a host or login error, is replaced by this
                // generic message.
                return DataAdapterMethodError.CreateUnknownExternalError("Failed to get table(view) schema.");
            }
            tables = tablesBuilder.AsReadOnly();
            return null;
        }

        /// <summary>
        /// Retrieve a dataset listing all relations (e.g. foreign keys) between the fields in the database.
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <param name="tableRelations"></param>
        /// <returns></returns>
        protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, out List<TableRelation> tableRelations)
        {
            var relations = new List<TableRelation>();
            // The partial list is dropped on error, so tableRelations is then null.
            DataAdapterMethodError error = CancellationHelper.Execute(cancellationToken, () => ListTablesRelationsCoreImpl(relations));
            if (error != null)
            {
                Logger.Info("Failed to retrieve foreign keys.");
                tableRelations = null;
                return error;
            }
            tableRelations = relations;
            return null;
        }

        /// <summary>
        /// Gets the schema for the generic adapter connection.
        /// </summary>
        protected override DataAdapterMethodError GetSchemaCore(CancellationToken cancellationToken, ReadOnlyCollection<TableIdentity> tableSelection, out AdapterDataSchema adapterSchema)
        {
            // GetSchemaCoreImp fills schema with tables, columns and relations, and fills mapping
            // with unique name to (schema, table) pairs; both are created fresh per call.
            MutableDataSchema schema;
            Dictionary<string, Tuple<string, string>> mapping;

            try
            {
                schema = new MutableDataSchema();
                mapping = new Dictionary<String, Tuple<String, string>>();
                DataAdapterMethodError error = CancellationHelper.Execute(cancellationToken, () => GetSchemaCoreImp(tableSelection, schema, mapping));
                if (error != null)
                {
                    adapterSchema = null;
                    return error;
                }

                // The mapping travels inside NetezzaAdapterSchemaInfo, from which ExecuteQueryCore
                // passes it to the query formatter as TableMapping.
                adapterSchema = new AdapterDataSchema(schema.AsImmutable(), new NetezzaAdapterSchemaInfo(mapping));
                return null;
            }
            catch (Exception exception)
            {
                // Checked first, so any exception raised after cancellation surfaces as
                // OperationCanceledException rather than as an error result.
                cancellationToken.ThrowIfCancellationRequested();
                Logger.Info("Failed to retrieve database schema.", exception);
                // Only database exceptions become an error result; anything else is rethrown after
                // logging.
                if (exception is DbException)
                {
                    adapterSchema = null;
                    return DataAdapterMethodError.CreateUnknownExternalError(exception.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// Executes the query to retrieve data asynchronously.
        /// </summary>
        protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
        {
            // Passed empty and later read by index, so TypeInformation.GetSbdfTableMetadata must
            // add one CLR type per result column, in column order, for QueryExecution to choose
            // value writers.
            var runTimeTypeCollector = new List<Type>();
            var importMetadata = TypeInformation.GetSbdfTableMetadata(query, runTimeTypeCollector);

            string queryString;

            Dictionary<string, SqlConstantValue> parameters;

            // The untransformed query is still passed to QueryExecution, which names it in the
            // error log.
            SqlQuery transformedQuery = Transform(query);

            if (transformedQuery == null)
            {
                return DataAdapterMethodError.CreateQueryTransformationError();
            }
            // Caps identifier names at 128 characters before the query is formatted.
            transformedQuery = LimitIdentifierNameLengths.Transform(transformedQuery, 128, out IDictionary<string, string> alteredIdentifierNames);
            // Produces SQL text with '?' markers plus the constant values keyed by name.
            // AssignParameterValues binds them in dictionary order, and ODBC matches parameters by
            // position, so that order has to follow the marker order. schema.AdapterSchemaInfo
            // must be the NetezzaAdapterSchemaInfo built by GetSchemaCore, or the cast throws
            // InvalidCastException.
            queryString = NetezzaQueryFormatter.FormatQueryQuestionMark(transformedQuery, schema.DataSchema, ((NetezzaAdapterSchemaInfo)schema.AdapterSchemaInfo).TableMapping, out parameters);

            List<QueryParameterInfo> queryParameterInfos = new List<QueryParameterInfo>();
            foreach (KeyValuePair<string, SqlConstantValue> keyValuePair in parameters)
            {
                // Image is the constant's text form, recorded for query tracking; BoxedValue is
                // what gets bound.
                queryParameterInfos.Add(new QueryParameterInfo(keyValuePair.Key, keyValuePair.Value.Image));
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Running IBM Netezza query: {0}", queryString);
                Logger.Debug("Parameters:");
                foreach (KeyValuePair<string, SqlConstantValue> keyValuePair in parameters)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Name = '{0}'; Value = '{1}'", keyValuePair.Key, keyValuePair.Value.BoxedValue);
                }
            }

            // Describes the data source for tracking: the credentials' user name when credentials
            // exist, otherwise the current Windows identity.
            ReadOnlyAttributes dataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>
        {
            { "DatabaseUser", (credentials != null ? credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName(null)) },
            { "Database", adapter.Database },
            { "Server", adapter.Server }
        });

            var queryExecutionInfo = new MutableQueryExecutionInfo
            {
                QueryString = queryString,
                QueryParameters = (queryParameterInfos.Count != 0 ? queryParameterInfos : null),
                DataSourceType = NetezzaAdapterFactory.TypeIdSingleton,
                DataSourceInfo = dataSourceInfo,
                LogContext = new ReadOnlyAttributes(logContext),
            }.AsImmutable();

            // The tracker service calls this delegate with its diagnostics object; QueryExecution
            // then connects, binds and reads.
            Access.QueryExecutor queryExecutor = (NativeQueryExecutionDiagnostics executionDia) => QueryExecution(query, queryString, parameters, runTimeTypeCollector, importMetadata, resultWriter, executionDia, cancellationToken);
            // Looked up per query from the execution context given to the constructor.
            INativeQueryTrackerService service = ExecutionContext.GetService<INativeQueryTrackerService>();
            return service.ExecuteQuery(queryExecutionInfo, queryExecutor, cancellationToken);
        }

        /// <summary>
        /// Checks a user query by running it wrapped so that no rows return, then builds a table
        /// schema from the reader's schema table. Steps: replace '?name' markers with positional
        /// ones, open a connection, bind the first value of each used parameter, execute, and map
        /// each column's provider type through ProviderTypeToDataTypeMappings.
        /// </summary>
        protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters, out DataTableSchema schema)
        {
            schema = null;
            string queryString;
            IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters;

            //Add where false to the query to avoid getting the full result.
            DataAdapterMethodError error = MapAndValidateParameters("SELECT * FROM (" + query + ") AS \"" + name + "\" WHERE 1 = 0", parameters, out queryString, out usedParameters);
            if (error != null)
            {
                return error;
            }

            try
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Running IBM Netezza custom query validation: {0}", queryString);
                    Logger.Debug("Parameters:");
                    // Logs every declared parameter, including those no marker used, with its
                    // first value or a placeholder text when it has none.
                    foreach (KeyValuePair<string, SqlParameterValue> keyValuePair in parameters)
                    {
                        object firstValue = keyValuePair.Value.Values.FirstOrDefault();
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "Name = '{0}; Value = '{1}'", keyValuePair.Key, firstValue ?? "Null value");
                    }
                }
                using (OdbcConnection connection = CreateConnectionWithTimeout(ConnectionString))
                {
                    error = TryOpenConnection(connection);
                    if (error != null)
                    {
                        return error;
                    }

                    // Times binding, execution and schema mapping; opening the connection is not
                    // included.
                    Stopwatch stopwatch = Stopwatch.StartNew();

                    // This command keeps the default command timeout, as it is not passed through
                    // GetWithTimeout. The registration cancels the running command when the token
                    // fires and is removed when the block ends.
                    using (OdbcCommand command = connection.CreateCommand())
                    using (CancellationTokenRegistration registration = cancellationToken.Register(new Action(command.Cancel)))
                    {
                        // Binds the first value of each used parameter and prepares the command; a
                        // parameter with no values or an unsupported type returns an error before
                        // execution.
                        error = AssignParameterValues(command, queryString, usedParameters);
                        if (error != null)
                        {
                            return error;
                        }

                        using (OdbcDataReader reader = command.ExecuteReader())
                        {
                            MutableDataTableSchema tableSchema = new MutableDataTableSchema(name, name);
                            // GetSchemaTable describes the result columns even though the wrapped
                            // query returns no rows.
                            DataTable schemaTable = reader.GetSchemaTable();
                            // One unmappable column fails the whole validation, though columns
                            // mapped before it were already added to tableSchema.
                            error = MapColumnsFromCustomQueryToDxp(tableSchema, schemaTable);
                            if (error != null)
                            {
                                return error;
                            }
                            schema = tableSchema.AsImmutable();
                            stopwatch.Stop();
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat(CultureInfo.InvariantCulture, "IBM Netezza custom query validation completed in {0} ms. Retrieved {1} columns.", stopwatch.ElapsedMilliseconds, reader.FieldCount);
                            }
                        }
                    }
                }
            }
            catch (OdbcException exception)
            {
                // An OdbcException raised because command.Cancel ran is reported as cancellation,
                // not as a query error.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Operation was canceled", exception);
                }
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute valid query: {0}", query), exception);
                }
                // The error carries the user's original query text, not the wrapped one.
                return DataAdapterMethodError.CreateUnknownExternalQueryError(exception.Message, query);
            }
            catch
            {
                // Non-ODBC exceptions become OperationCanceledException when the token was
                // cancelled and are rethrown otherwise.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
            return null;
        }

        /// <summary>
        /// Writes only when error logging is enabled, formats the message with the invariant
        /// culture and attaches the exception when one is given.
        /// </summary>
        private static void TraceError(string format, Exception ex, params object[] args)
        {
            if (Logger.IsErrorEnabled)
            {
                if (ex != null)
                {
                    Logger.Error(FormatInvariant(format, args), ex);
                }
                else
                {
                    Logger.Error(FormatInvariant(format, args));
                }
            }
        }

        /// <summary>
        /// Numbers and dates in messages formatted here do not depend on the machine's locale.
        /// </summary>
        private static string FormatInvariant(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Chooses, once per column, a delegate that converts a non-null reader value to the
        /// schema's CLR type and appends it to the SBDF writer. The branch depends on both the
        /// schema type and the reader's field type: exact matches unbox directly, and other pairs
        /// fall back to Convert.ChangeType with the invariant culture. Choosing up front keeps type
        /// tests out of the row loop in QueryExecution, and the delegates never see DBNull because
        /// QueryExecution handles nulls before calling them.
        /// </summary>
        private static Action<object> CreateValueWriter(OdbcDataReader reader, SbdfTableWriter writer, Type schemaColumnType, int columnIndex)
        {
            Type externalColumnType = reader.GetFieldType(columnIndex);

            if (schemaColumnType == DoubleType)
            {
                if (externalColumnType == DecimalType)
                {
                    // A boxed decimal can only be unboxed as decimal, so it is unboxed first and
                    // converted after; (double)value would throw InvalidCastException here.
                    return value => writer.AddValue((double)(decimal)value);
                }
                if (externalColumnType == DoubleType)
                {
                    return value => writer.AddValue((double)value);
                }
                // Fallback for other reader types, for example a long 42 becomes 42.0; an
                // unconvertible or out-of-range value throws while the row is written.
                return value => writer.AddValue(Convert.ChangeType(value, DoubleType, CultureInfo.InvariantCulture));
            }

            if (schemaColumnType == FloatType)
            {
                if (externalColumnType == FloatType)
                {
                    return value => writer.AddValue((float)value);
                }
                return value => writer.AddValue(Convert.ChangeType(value, FloatType, CultureInfo.InvariantCulture));
            }

            if (schemaColumnType == DecimalType)
            {
                if (externalColumnType == DecimalType)
                {
                    return value => writer.AddValue((decimal)value);
                }
                return value => writer.AddValue(Convert.ChangeType(value, DecimalType, CultureInfo.InvariantCulture));
            }

            // Binary is handled directly only when both sides are byte arrays; any other pairing
            // with a byte[] schema type reaches the ChangeType fallback at the end.
            if (schemaColumnType == ByteType && externalColumnType == ByteType)
            {
                return value => writer.AddValue((byte[])value);
            }

            if (schemaColumnType == StringType)
            {
                if (externalColumnType == StringType)
                {
                    // Only trailing spaces are removed, so "ab   " becomes "ab" and leading spaces
                    // stay.
                    return value =>
                    {
                        char[] charsToTrim = { ' ' }; //This trim since NChar would store full length string
                        writer.AddValue(((string)value).TrimEnd(charsToTrim));
                    };
                }
                else if (externalColumnType == ByteType)//for Json bytearray type
                {
                    // For JSON read as a byte array, the bytes are decoded as UTF-8 text.
                    return value => writer.AddValue(Encoding.UTF8.GetString((byte[])value));
                }
                // Other reader types become text through ChangeType, for example an int 5 becomes
                // "5".
                return value => writer.AddValue(Convert.ChangeType(value, StringType, CultureInfo.InvariantCulture));
            }

            if (schemaColumnType == DateTimeType)
            {
                if (externalColumnType == StringType)
                {
                    // Text is parsed with the invariant culture; a string that does not parse
                    // throws FormatException inside the read loop.
                    return value => writer.AddValue(DateTime.Parse((string)value, CultureInfo.InvariantCulture));
                }
                if (externalColumnType == DateTimeType)
                {
                    return value => writer.AddValue((DateTime)value);
                }
                if (externalColumnType == TimespanType)
                {

                    // The TimeSpan text parses as a time of day, so DateTime.Parse supplies the
                    // current date: 13:45:00 becomes today at 13:45.
                    return value =>
                   {
                       string fromPara = value.ToString();
                       writer.AddValue(DateTime.Parse(fromPara, CultureInfo.InvariantCulture));
                   };

                }
                return value => writer.AddValue(Convert.ChangeType(value, DateTimeType, CultureInfo.InvariantCulture));
            }

            if (schemaColumnType == TimespanType)
            {
                if (externalColumnType == TimespanType)
                {
                    return value => writer.AddValue((TimeSpan)value);
                }
                return value => writer.AddValue(Convert.ChangeType(value, TimespanType, CultureInfo.InvariantCulture));
            }

            if (schemaColumnType == BoolType)
            {
                if (externalColumnType == BoolType)
                {
                    return value => writer.AddValue((bool)value);
                }
                if (externalColumnType == StringType)
                {
                    // Only the exact text "0" gives false; any other text, such as "1" or "f",
                    // gives true.
                    return value => writer.AddValue((String)value != "0");
                }
                return value => writer.AddValue(Convert.ChangeType(value, BoolType, CultureInfo.InvariantCulture));
            }

            if (schemaColumnType == IntType)
            {
                if (externalColumnType == IntType)
                {
                    return value => writer.AddValue((int)value);
                }
                if (externalColumnType == ShortType)
                {
                    // A boxed short must be unboxed as short before widening to int.
                    return value => writer.AddValue((int)(short)value);
                }
                if (externalColumnType == DecimalType)
                {
                    // The decimal-to-int cast drops the fraction toward zero, so 3.9 becomes 3,
                    // and throws OverflowException outside the int range.
                    return value => writer.AddValue((int)(decimal)value);
                }
                if (externalColumnType == StringType)
                {
                    // Parsed with the invariant culture, so "12" becomes 12 and non-numeric text
                    // throws FormatException.
                    return value => writer.AddValue(int.Parse((string)value, CultureInfo.InvariantCulture));
                }
                return value => writer.AddValue(Convert.ChangeType(value, IntType, CultureInfo.InvariantCulture));
            }

            if (schemaColumnType == LongType)
            {
                if (externalColumnType == LongType)
                {
                    return value => writer.AddValue((long)value);
                }
                if (externalColumnType == DecimalType)
                {
                    // Same truncation as in the int case, so -7.5 becomes -7; values beyond the
                    // long range throw OverflowException.
                    return value => writer.AddValue((long)(decimal)value);
                }
                if (externalColumnType == StringType)
                {
                    return value => writer.AddValue(long.Parse((string)value, CultureInfo.InvariantCulture));
                }
                return value => writer.AddValue(Convert.ChangeType(value, LongType, CultureInfo.InvariantCulture));
            }

            // Schema types without a branch above, and byte[] with a non-binary reader type, use a
            // plain ChangeType to the schema type.
            return value =>
            {
                object result = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
                writer.AddValue(result);
            };
        }
        /// <summary>
        /// Adds a relation to schema for each foreign key constraint whose two tables are in tables
        /// and whose columns all exist there. It reads all foreign key rows, groups them into
        /// constraints, orders each constraint's column pairs by KEY_SEQ and builds the same
        /// invariant unique table names as BuildUniqueNameTableMapping, so dictionary lookups
        /// match. Constraints touching unselected tables or missing columns are skipped with a
        /// debug message.
        /// </summary>
        private static void BuildForeignKeyRelationships(OdbcConnection connection, Dictionary<string, MutableDataTableSchema> tables, MutableDataSchema schema)
        {
            var table = new DataTable { Locale = CultureInfo.InvariantCulture };

            using (var adapter = new OdbcDataAdapter())
            {
                adapter.SelectCommand = GetWithTimeout(new OdbcCommand(SqlForFk, connection));
                // Loads every foreign key the view returns, not only those of selected tables; the
                // dictionary lookups below do the filtering.
                adapter.Fill(table);
            }
            if (table is null ||
                table.Rows.Count.Equals(0))
            {
                return;
            }
            DataTable tableTables;
            // Table metadata is read here only to learn which names are duplicated; if it cannot
            // be read, no relation is added and no error is returned.
            if (MetadataLoader.GetMetadata(connection, OdbcMetaDataCollectionNames.Tables, out tableTables, Logger) != null)
            {
                return;
            }
            var duplicateTables = GetDuplicateTables(tableTables);

            var foreignKeys =
                from row in table.Rows.Cast<DataRow>()
                group row by new
                {
                    // A null FK_NAME keeps ConstraintName null, which leads to the generated
                    // relation key below; otherwise the foreign table's schema is prefixed as
                    // schema$name.
                    ConstraintName = CreateInvariantUniqueName(row["FKTABLE_SCHEM"] as string, row["FK_NAME"] as string),
                    PrimaryTable = (string)row["PKTABLE_NAME"],
                    ForeignTable = (string)row["FKTABLE_NAME"],
                    PrimaryTableSchema = row["PKTABLE_SCHEM"] is System.DBNull ? null : (string)row["PKTABLE_SCHEM"],
                    ForeignTableSchema = row["FKTABLE_SCHEM"] is System.DBNull ? null : (string)row["FKTABLE_SCHEM"]
                }
                    into @group
                    select new
                    {
                        // The schema enters a table key only when the table name is duplicated,
                        // matching the keys in tables, and a DBNull schema has already become
                        // null, which CreateInvariantUniqueName treats as no schema. Column pairs
                        // are ordered by KEY_SEQ, which must be a short for the unboxing cast.
                        @group.Key.ConstraintName,
                        PrimaryTableInvariantUniqueName = CreateInvariantUniqueName(duplicateTables.Contains(@group.Key.PrimaryTable.ToUpperInvariant()) ? @group.Key.PrimaryTableSchema : string.Empty, @group.Key.PrimaryTable),
                        ForeignTableInvariantUniqueName = CreateInvariantUniqueName(duplicateTables.Contains(@group.Key.ForeignTable.ToUpperInvariant()) ? @group.Key.ForeignTableSchema : string.Empty, @group.Key.ForeignTable),
                        Columns =
                            @group.OrderBy(row => (short)row["KEY_SEQ"])
                                 .Select(
                                     row =>
                                     new
                                     {
                                         PrimaryColumn = (string)row["PKCOLUMN_NAME"],
                                         ForeignColumn = (string)row["FKCOLUMN_NAME"]
                                     }).ToArray()
                    };
            // Constraints are added one at a time; one whose column lookup fails is removed again,
            // so no partly filled relation remains.
            foreach (var foreignKey in foreignKeys)
            {
                // A constraint without a name gets a generated key from the foreign table and its
                // columns. For example, table T with columns A and B gives "Elteno_FK_T_A_B".
                string relationKey = foreignKey.ConstraintName ?? string.Format(CultureInfo.InvariantCulture,
                    "Elteno_FK_{0}_{1}",
                    foreignKey.ForeignTableInvariantUniqueName,
                    string.Join("_", foreignKey.Columns.Select((c) => c.ForeignColumn)));

                MutableDataTableSchema primaryTableSchema;
                MutableDataTableSchema foreignTableSchema;

                // Both tables must have been selected and kept, which BuildUniqueNameTableMapping
                // does only for tables with at least one mapped column.
                if (!tables.TryGetValue(foreignKey.PrimaryTableInvariantUniqueName, out primaryTableSchema)
                    || !tables.TryGetValue(foreignKey.ForeignTableInvariantUniqueName, out foreignTableSchema))
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "Not adding relation {0} to schema. Table(s) not found.", relationKey);
                    }
                    continue;
                }
                // The relation is added before its columns are checked, which is why a missing
                // column removes it again below.
                var dataRelationSchema = schema.AddRelation(relationKey, primaryTableSchema, foreignTableSchema);

                foreach (var columnPair in foreignKey.Columns)
                {
                    // Names compare exactly and case-sensitively; SingleOrDefault would throw
                    // InvalidOperationException on two columns of one name, which AddColumnToTable
                    // prevents by skipping repeats.
                    var primaryColumn = primaryTableSchema.Columns.SingleOrDefault(c => c.Name == columnPair.PrimaryColumn);
                    var foreignColumn = foreignTableSchema.Columns.SingleOrDefault(c => c.Name == columnPair.ForeignColumn);
                    // One missing column, for example one whose type was not imported, drops the
                    // whole relation.
                    if (primaryColumn == null || foreignColumn == null)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat(CultureInfo.InvariantCulture, "Not adding relation {0} to schema. Column(s) not found.", relationKey);
                        }
                        schema.Relations.Remove(dataRelationSchema);
                        dataRelationSchema = null;
                        break;
                    }
                    dataRelationSchema.AddColumnPair(primaryColumn, foreignColumn);
                }
                if (dataRelationSchema != null)
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "Added relation {0}: {1} ({2}) -> {3} ({4})", relationKey, foreignKey.ForeignTableInvariantUniqueName, string.Join(", ", foreignKey.Columns.Select((c) => c.ForeignColumn)), foreignKey.PrimaryTableInvariantUniqueName, string.Join(", ", foreignKey.Columns.Select((c) => c.PrimaryColumn)));
                    }

                }

            }
        }

        /// <summary>
        /// Get duplicate tables from table result set.
        /// </summary>
        /// <param name="tableTables"></param>
        /// <returns></returns>
        private static HashSet<string> GetDuplicateTables(DataTable tableTables)
        {
            // Upper-cases each TABLE_NAME and keeps the names found in more than one row, so
            // "Orders" in schema A and "ORDERS" in schema B yield "ORDERS"; callers upper-case a
            // name before testing membership. Only rows of the given table count, so callers that
            // merge views in first also catch a table and a view sharing a name.
            var duplicateTables = new HashSet<string>(from row in tableTables.Rows.Cast<DataRow>().Select(row => row)
                                                      group row by new { TableName = row["Table_name"].ToString().ToUpperInvariant() }
                                                          into g
                                                          where g.Count() > 1
                                                          select g.Key.TableName);
            return duplicateTables;
        }

        /// <summary>
        /// Create an invariant name from schema and name.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="constraintName">Name of the constraint.</param>
        /// <returns>(Invariant) unique name.</returns>
        private static string CreateInvariantUniqueName(string schema, string constraintName)
        {
            // Returns null for a null name, the bare name for a null or empty schema, and
            // otherwise schema$name with each '$' in either part doubled, so "s$x" and "t" give
            // "s$$x$t". TryGetColumnsSchema splits this form again at its single '$'.
            if (constraintName == null)
                return null;
            if (String.IsNullOrEmpty(schema))
                return constraintName;
            return schema.ReplaceOrdinal("$", "$$") + "$" + constraintName.ReplaceOrdinal("$", "$$");
        }

        /// <summary>
        /// Adds a primary key constraint to each table in tables whose key columns all exist in its
        /// schema, grouping rows per key name, table and schema and ordering columns by KEY_SEQ.
        /// Keys of unselected tables, or with any missing column, are skipped silently.
        /// </summary>
        private static void BuildPrimaryKeyRelationships(OdbcConnection connection, Dictionary<string, MutableDataTableSchema> tables, DataTable tableTables)
        {
            using (OdbcCommand command = GetWithTimeout(new OdbcCommand(SqlForPk, connection)))
            using (OdbcDataReader reader = command.ExecuteReader())
            {
                // The query is lazy and runs inside the foreach below, so it must be enumerated
                // within this using block while the reader is open. The casts expect non-null
                // PK_NAME, TABLE_NAME and TABLE_SCHEM strings and a short KEY_SEQ.
                var keys =
                    from row in reader.Cast<IDataRecord>()
                    group row by new { Name = (string)row["PK_NAME"], Table = (string)row["TABLE_NAME"], Schema = (string)row["TABLE_SCHEM"] } into g
                    select new
                    {
                        g.Key.Name,
                        g.Key.Table,
                        g.Key.Schema,
                        Columns = g.OrderBy(row => (short)row["KEY_SEQ"]).Select(row => (string)row["COLUMN_NAME"]).ToArray()
                    };

                HashSet<string> duplicateTables = GetDuplicateTables(tableTables);
                foreach (var key in keys)
                {
                    MutableDataTableSchema table;
                    string primaryTable = key.Table;
                    string primaryTableSchema = key.Schema;
                    // Same key rule as BuildUniqueNameTableMapping: schema-qualified only for
                    // duplicated names.
                    var primaryTableKey = CreateInvariantUniqueName(duplicateTables.Contains(primaryTable.ToUpperInvariant()) ? primaryTableSchema : string.Empty, primaryTable);
                    if (tables.TryGetValue(primaryTableKey, out table))
                    {
                        var columns =
                            key.Columns.Select(
                                column =>
                                table.Columns.SingleOrDefault(x => x.Name == column)).ToArray();
                        // The constraint is added only when every column was found, so a partial
                        // key is never recorded.
                        if (columns.All(c => c != null))
                        {
                            table.AddConstraint(key.Name, DataTableConstraintType.PrimaryKey, columns);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With displaySchemaName, the display name is schema.table and the unique name
        /// schema$table with '$' doubled; without it, both are the bare table name.
        /// </summary>
        private static NetezzaTableIdentity CreateTableIdentity(string tableName, string schemaName, bool displaySchemaName)
        {
            string displayName = displaySchemaName ? schemaName + "." + tableName : tableName;
            string uniqueName = displaySchemaName ? CreateInvariantUniqueName(schemaName, tableName) : CreateInvariantUniqueName(string.Empty, tableName);
            return new NetezzaTableIdentity(displayName, uniqueName);
        }

        /// <summary>
        /// Adds to table each column model whose table matches the table's display name, mapping
        /// the native type name to a value type; unknown types are logged and skipped. A model
        /// matches when its name, schema-qualified if the table name is duplicated, equals
        /// table.DisplayName ignoring case. Every table scans the whole column list, so the work
        /// grows with tables times columns.
        /// </summary>
        private static void MapDataValueTypeFromNetezzaSql(List<ColumnModel> columns, MutableDataTableSchema table, DataTable tableTables)
        {
            HashSet<string> duplicateTables = GetDuplicateTables(tableTables);
            foreach (ColumnModel column in columns)
            {
                // Rebuilds the display name as BuildUniqueNameTableMapping does, so models of a
                // same-named table in another schema do not match.
                string tableName = duplicateTables.Contains(column.TABLE_NAME.ToUpperInvariant()) ? column.TABLE_SCHEM + "." + column.TABLE_NAME : column.TABLE_NAME;
                if (tableName.ToUpperInvariant() == table.DisplayName.ToUpperInvariant())
                {
                    string columnName = column.COLUMN_NAME;
                    string typeName = column.COLUMN_TYPE;
                    int columnSize = column.COLUMN_SIZE;
                    short decimalDigits = column.DECIMAL_DIGITS;
                    short precision = column.DATETIME_PRECISION;
                    switch (typeName.ToUpperInvariant())
                    {
                        case "BYTEINT":
                        case "INTEGER":
                        case "SMALLINT":
                            AddColumnToTable(table, columnName, typeName, DataValueType.Int);
                            break;
                        case "REAL":
                        case "FLOAT":
                            AddColumnToTable(table, columnName, typeName, DataValueType.Float);
                            break;
                        case "DOUBLE":
                            AddColumnToTable(table, columnName, typeName, DataValueType.Double);
                            break;
                        case "BIGINT":
                            AddColumnToTable(table, columnName, typeName, DataValueType.Long);
                            break;
                        case "DECIMAL":
                        case "NUMERIC":
                            // Whole-number decimals map by declared size: size 9 with 0 digits
                            // gives Int, size 18 with 0 digits gives Long, and size 19 or any
                            // fractional digits give Double.
                            if (columnSize <= 9 && decimalDigits == 0)
                            {
                                AddColumnToTable(table, columnName, typeName, DataValueType.Int);
                            }
                            else if (columnSize < 19 && decimalDigits == 0)
                            {
                                AddColumnToTable(table, columnName, typeName, DataValueType.Long);
                            }
                            else
                            {
                                AddColumnToTable(table, columnName, typeName, DataValueType.Double);
                            }
                            break;
                        case "BOOLEAN":
                            AddColumnToTable(table, columnName, typeName, DataValueType.Bool);
                            break;
                        case "VARCHAR":
                        case "NVARCHAR":
                        case "CHAR":
                        case "NCHAR":
                            AddColumnToTable(table, columnName, typeName, DataValueType.String);
                            break;
                        case "JSON":
                            AddColumnToTable(table, columnName, typeName, DataValueType.String);
                            break;
                        case "VARBINARY":
                            AddColumnToTable(table, columnName, typeName, DataValueType.Binary);
                            break;
                        case "ST_GEOMETRY":
                            AddColumnToTable(table, columnName, typeName, DataValueType.Binary);
                            break;
                        case "DATE":
                            AddColumnToTable(table, columnName, typeName, DataValueType.Date);
                            break;
                        case "TIME":
                            AddColumnToTable(table, columnName, typeName, DataValueType.Time);
                            break;
                        case "TIMESTAMP":
                            // Only timestamps carry precision from the precision query; the -1
                            // default adds no precision attribute.
                            AddColumnToTable(table, columnName, typeName, precision, DataValueType.DateTime);
                            break;
                        default:
                            Logger.Warn(string.Format(CultureInfo.InvariantCulture, "Column [{0}].[{1}] has unsupported IBM Netezza type {2}. Not importing column.", table.Name, columnName, typeName));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Maps a type name from ProviderTypeToDataTypeMappings, used for custom query columns, to
        /// a value type; the switch compares case-sensitively, so names in the mapping file must be
        /// uppercase to match. Precision and scale pick Int, Long or Double with the same limits as
        /// for table columns.
        /// </summary>
        private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string typeName, decimal precision, decimal scale)
        {
            switch (typeName)
            {
                case "BYTEINT":
                case "INTEGER":
                case "SMALLINT":
                    AddColumnToTable(table, columnName, typeName, DataValueType.Int);
                    break;
                case "SINGLE":
                case "FLOAT":
                    AddColumnToTable(table, columnName, typeName, DataValueType.Float);
                    break;
                case "DECIMAL":
                case "NUMERIC":
                    // For example precision 10 with scale 0 gives Long, and precision 5 with scale
                    // 2 gives Double.
                    if (precision <= 9 && scale == 0)
                    {
                        AddColumnToTable(table, columnName, typeName, DataValueType.Int);
                    }
                    else if (precision < 19 && scale == 0)
                    {
                        AddColumnToTable(table, columnName, typeName, DataValueType.Long);
                    }
                    else
                    {
                        AddColumnToTable(table, columnName, typeName, DataValueType.Double);
                    }
                    break;
                case "DOUBLE":
                    AddColumnToTable(table, columnName, typeName, DataValueType.Double);
                    break;
                case "BIGINT":
                    AddColumnToTable(table, columnName, typeName, DataValueType.Long);
                    break;
                case "DATE":
                    AddColumnToTable(table, columnName, typeName, DataValueType.Date);
                    break;
                case "TIME":
                    AddColumnToTable(table, columnName, typeName, DataValueType.Time);
                    break;
                case "DATETIME":
                case "TIMESTAMP":
                    // Here the scale is passed as the datetime precision, and a scale of 0 still
                    // writes ExternalPrecision 0, since only negative values are left out.
                    AddColumnToTable(table, columnName, typeName, (short)scale, DataValueType.DateTime);
                    break;
                case "TIMESPAN":
                    AddColumnToTable(table, columnName, typeName, (short)scale, DataValueType.TimeSpan);
                    break;
                case "VARCHAR":
                case "NVARCHAR":
                case "STRING":
                case "NCHAR":
                case "CHAR":
                    AddColumnToTable(table, columnName, typeName, DataValueType.String);
                    break;
                case "JSON":
                    AddColumnToTable(table, columnName, typeName, DataValueType.String);
                    break;
                case "VARBINARY":
                    AddColumnToTable(table, columnName, typeName, DataValueType.Binary);
                    break;
                case "ST_GEOMETRY":
                    AddColumnToTable(table, columnName, typeName, DataValueType.Binary);
                    break;
                case "BINARY": //used for GeometryData
                    AddColumnToTable(table, columnName, typeName, DataValueType.Binary);
                    break;
                case "BOOL":
                    AddColumnToTable(table, columnName, typeName, DataValueType.Bool);
                    break;
                default:
                    Logger.Warn(string.Format(CultureInfo.InvariantCulture, "Column [{0}].[{1}] has unsupported IBM Netezza type {2}. Not importing column.", table.Name, columnName, typeName));
                    break;
            }
        }

        /// <summary>
        /// Adds the column with its native type name as ExternalDataType; a name already present is
        /// logged and skipped, so the first column of that name is kept.
        /// </summary>
        private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, DataValueType valueType)
        {
            if (table.Columns.Contains(columnName))
            {
                Logger.Warn(string.Format(CultureInfo.InvariantCulture, "A column with the name {0} already exists in table {1}. Discarding this column.", columnName, table.Name));
            }
            else
            {
                table.AddColumn(columnName, valueType).Attributes.Add("ExternalDataType", externalDataType);
            }
        }

        /// <summary>
        /// Same repeat rule as the overload above; a negative datetimePrecision, such as the -1
        /// default from BuildColumnModelCollection, adds no ExternalPrecision attribute.
        /// </summary>
        private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, short datetimePrecision, DataValueType valueType)
        {
            if (table.Columns.Contains(columnName))
            {
                Logger.Warn(string.Format(CultureInfo.InvariantCulture, "A column with the name {0} already exists in table {1}. Discarding this column.", columnName, table.Name));
            }
            else
            {
                MutableDataColumnSchema column = table.AddColumn(columnName, valueType);
                column.Attributes.Add("ExternalDataType", externalDataType);
                if (datetimePrecision >= 0)
                {
                    column.Attributes.Add("ExternalPrecision", datetimePrecision.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Runs sqlStr and loads all its rows into a new invariant-culture DataTable; on an
        /// OdbcException dt is null and the error carries the driver message.
        /// </summary>
        private static DataAdapterMethodError BindMetadata(OdbcConnection connection, string sqlStr, out DataTable dt)
        {
            try
            {
                dt = new DataTable();
                dt.Locale = CultureInfo.InvariantCulture;
                using (OdbcCommand cmd = GetWithTimeout(new OdbcCommand()))
                {
                    dt.Locale = CultureInfo.InvariantCulture;
                    cmd.CommandText = sqlStr;
                    cmd.Connection = connection;
                    using (var adapter = new OdbcDataAdapter())
                    {
                        adapter.SelectCommand = cmd;
                        adapter.Fill(dt);
                        return null;
                    }
                }
            }
            catch (OdbcException ex)
            {
                dt = null;
                Logger.Info("Failed to retrieve metadata by using sql statement:  " + sqlStr, ex);
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        ///  Used to store column info like table catalog, table schema, table name, column name, column type, column size, decimal digits and date time precision.
        ///  Extracted from different tables( columns, information_schema.columns)
        /// </summary>
        /// <param name="dataTable_precision"></param>
        /// <param name="columnsTables"></param>
        /// <returns></returns>
        private static List<ColumnModel> BuildColumnModelCollection(DataTable dataTable_precision, DataTable columnsTables)
        {
            // Builds one ColumnModel per column row in row order, attaching the datetime precision
            // from the first precision row with the same catalog, schema, table and column, or -1
            // when none matches or the value is DBNull. A null columnsTables gives an empty list;
            // null is returned only when an OdbcException is caught.
            List<ColumnModel> columns = new List<ColumnModel>();
            try
            {
                if (columnsTables != null && columnsTables.Rows != null)
                {
                    for (int i = 0; i < columnsTables.Rows.Count; i++)
                    {
                        ColumnModel columnModel = new ColumnModel();
                        columnModel.TABLE_CAT = columnsTables.Rows[i]["TABLE_CAT"].ToString();
                        columnModel.TABLE_SCHEM = columnsTables.Rows[i]["TABLE_SCHEM"].ToString();
                        columnModel.TABLE_NAME = columnsTables.Rows[i]["TABLE_NAME"].ToString();
                        columnModel.COLUMN_NAME = columnsTables.Rows[i]["COLUMN_NAME"].ToString();
                        columnModel.COLUMN_TYPE = columnsTables.Rows[i]["TYPE_NAME"].ToString();
                        // DBNull turns into an empty string, so a missing COLUMN_SIZE or
                        // DECIMAL_DIGITS becomes 0; a DECIMAL row with empty DECIMAL_DIGITS then
                        // counts as scale 0 in the type mapping.
                        columnModel.COLUMN_SIZE = String.IsNullOrEmpty(columnsTables.Rows[i]["COLUMN_SIZE"].ToString().Trim()) ? 0 : Convert.ToInt32(columnsTables.Rows[i]["COLUMN_SIZE"].ToString().Trim(), CultureInfo.CurrentCulture);
                        columnModel.DECIMAL_DIGITS = String.IsNullOrEmpty(columnsTables.Rows[i]["DECIMAL_DIGITS"].ToString().Trim()) ? short.Parse("0", CultureInfo.CurrentCulture) : short.Parse(columnsTables.Rows[i]["DECIMAL_DIGITS"].ToString().Trim(), CultureInfo.CurrentCulture);
                        columnModel.DATETIME_PRECISION = -1;
                        if (dataTable_precision != null)
                        {
                            // Linear scan per column, so the work grows with columns times
                            // precision rows; the string casts expect the four key fields to be
                            // non-null in every precision row.
                            for (int ii = 0; ii < dataTable_precision.Rows.Count; ii++)
                            {
                                if ((string)dataTable_precision.Rows[ii]["TABLE_CATALOG"] == columnModel.TABLE_CAT &&
                                    (string)dataTable_precision.Rows[ii]["TABLE_NAME"] == columnModel.TABLE_NAME &&
                                    (string)dataTable_precision.Rows[ii]["TABLE_SCHEMA"] == columnModel.TABLE_SCHEM &&
                                    (string)dataTable_precision.Rows[ii]["COLUMN_NAME"] == columnModel.COLUMN_NAME)
                                {
                                    columnModel.DATETIME_PRECISION = dataTable_precision.Rows[ii]["DATETIME_PRECISION"] is DBNull ? (short)-1 : (short)dataTable_precision.Rows[ii]["DATETIME_PRECISION"];
                                    break;
                                }
                            }
                        }
                        columns.Add(columnModel);
                    }

                }
                return columns;
            }
            catch (OdbcException ex)
            {
                Logger.Info("Failed to build column models", ex);
                return null;
            }

        }

        /// <summary>
        /// Adds a schema table for each metadata row whose unique key is in tableSelection, fills
        /// its columns, and returns the tables that received at least one column, keyed by unique
        /// name. The same keys go into mapping with the (schema, table) pair the query formatter
        /// reads. The selection must hold NetezzaTableIdentity items, or the cast throws.
        /// </summary>
        private static Dictionary<string, MutableDataTableSchema> BuildUniqueNameTableMapping(ReadOnlyCollection<TableIdentity> tableSelection, MutableDataSchema schema, Dictionary<string, Tuple<string, string>> mapping, DataTable tableTables, List<ColumnModel> columnModelCollection)
        {

            HashSet<string> duplicateTables = GetDuplicateTables(tableTables);

            Dictionary<string, MutableDataTableSchema> uniqueTablesDictionary = new Dictionary<string, MutableDataTableSchema>();
            try
            {
                foreach (DataRow dataRowView in tableTables.Rows)
                {
                    string tableName = dataRowView["TABLE_NAME"].ToString();
                    string schemaName = dataRowView["TABLE_SCHEM"].ToString();

                    bool isDuplicate = duplicateTables.Contains(tableName.ToUpperInvariant());
                    var tableKey = CreateInvariantUniqueName(isDuplicate ? schemaName : string.Empty, tableName);
                    // Each row scans the whole selection; a row whose key is not selected gets no
                    // schema table.
                    if (!tableSelection.Cast<NetezzaTableIdentity>().Any((t) => t.InvariantUniqueName == tableKey))
                    {
                        continue;
                    }
                    string tableDisplayName = isDuplicate ? schemaName + "." + tableName : tableName;
                    // Added under the unique key, with a schema.table display name when the table
                    // name is duplicated.
                    MutableDataTableSchema table = schema.AddTable(tableKey, tableDisplayName);
                    // Records the collation as case-sensitive by setting CaseInsensitiveCollation
                    // to False.
                    table.Attributes.Add("CaseInsensitiveCollation", bool.FalseString);

                    MapDataValueTypeFromNetezzaSql(columnModelCollection, table, tableTables);

                    // Only tables that received columns reach the dictionary and mapping, so the
                    // foreign and primary key steps skip the others.
                    if (table.Columns.Any())
                    {
                        uniqueTablesDictionary.Add(tableKey, table);
                        // Dictionary.Add throws ArgumentException if two metadata rows produce the
                        // same unique key, and only OdbcException is caught below.
                        mapping.Add(tableKey, new Tuple<String, String>(schemaName, tableName));
                    }
                    else
                    {
                        Logger.Warn(string.Format(CultureInfo.InvariantCulture, "All columns for table {0} ({1}) have unsupported types. The table is removed from the schema and cannot be used.", tableKey, tableDisplayName));
                    }
                }
                return uniqueTablesDictionary;
            }
            catch (OdbcException ex)
            {
                Logger.Info("Failed to create dictionary for mapping tablenames.", ex);
                return null;
            }

        }

        /// <summary>
        /// Replaces every ?name or ?name.part marker with a bare '?' and records, in marker order,
        /// each matched name with a running counter appended, paired with its value; "?a and ?b"
        /// gives keys a0 and b1, and a repeated ?a gives a0 and a1. Names with no declared
        /// parameter go into errors and are still recorded with a default value. The evaluator runs
        /// during Replace on the last line.
        /// </summary>
        private static string MapAndValidateParameters(string query, SqlParameterCollection parameters, ICollection<string> errors, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters)
        {
            List<KeyValuePair<string, SqlParameterValue>> temp = new List<KeyValuePair<string, SqlParameterValue>>();
            int counter = 0;
            MatchEvaluator matchEvaluator = match =>
            {
                string parameterName = match.Value.Substring(1);
                SqlParameterValue value;
                if (!parameters.TryGetValue(parameterName, out value))
                {
                    errors.Add(parameterName);
                }
                temp.Add(new KeyValuePair<string, SqlParameterValue>(parameterName + counter++, value));
                return "?";
            };
            if ((Logger.IsDebugEnabled) && temp.Count != parameters.Count)
            {
                Dictionary<string, SqlParameterValue> usedParams = temp.ToDictionary(key => key.Key, value => value.Value);
                IEnumerable<string> result = parameters.Select(key => key.Key).Except(usedParams.Select(key => key.Key));
                string explicitParameters = string.Join(", ", result);
                Logger.DebugFormat(CultureInfo.InvariantCulture, "The following explicitly declared parameter(s) '{0}' did not map to any parameter(s) in the supplied query '{1}'", new object[] { explicitParameters, query });
            }
            usedParameters = temp;
            // For example "... a = ?A1 AND b = ?x.y" becomes "... a = ? AND b = ?" with keys A10
            // and x.y1; a '?' followed by a digit, such as ?1, is left unchanged.
            return new Regex(@"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Replace(query, matchEvaluator);
        }

        /// <summary>
        /// Runs the marker replacement and turns any undeclared names into one query error listing
        /// each of them; null means every marker had a declared parameter.
        /// </summary>
        private static DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters, out string parameterizedQuery, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters)
        {
            List<string> errors = new List<string>();
            parameterizedQuery = MapAndValidateParameters(query, parameters, errors, out usedParameters);
            if (errors.Count == 0)
            {
                return null;
            }
            if (Logger.IsDebugEnabled)
            {
                foreach (string parameterName in errors)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "SQL parameter missmatch '{0}.", parameterName);
                }
            }
            var errorMessage = new StringBuilder();
            errorMessage.AppendLine(Properties.Resources.CustomQueryParameterMismatch);
            foreach (string parameterName in errors)
            {
                errorMessage.AppendFormatInvariant(Properties.Resources.CustomQueryParameterMismatchDetailedError, parameterName).AppendLine();
            }
            return DataAdapterMethodError.CreateUnknownExternalQueryError(errorMessage.ToString(), query);
        }

        /// <summary>
        /// Creates one input OdbcParameter per entry, choosing the OdbcType from the constant's
        /// expected value type and sizing most of them by the length of its text image. Entries of
        /// an unlisted value type go into errors while the rest are still bound. Names carry a '?'
        /// prefix, but ODBC binds by position, so enumeration order must match the order of the '?'
        /// markers in the command text.
        /// </summary>
        private static void AssignParameterValues(OdbcCommand command, Dictionary<string, SqlConstantValue> parameters, ICollection<KeyValuePair<string, SqlConstantValue>> errors)
        {
            foreach (var parameter in parameters)
            {
                OdbcParameter odbcParameter;
                var dataValueType = parameter.Value.ExpectedType;
                var parameterValue = parameter.Value.BoxedValue;
                if (DataValueType.String.Equals(dataValueType))
                {
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.NVarChar, parameter.Value.Image.Length);
                }
                else if (DataValueType.Int.Equals(dataValueType))
                {
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.Int, parameter.Value.Image.Length);
                }
                else if (DataValueType.Decimal.Equals(dataValueType))
                {
                    // A scale of 0 counts as unset, so a decimal value is bound with its own
                    // scale and keeps its fractional part.
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.Decimal);
                    odbcParameter.Precision = 18;
                    odbcParameter.Scale = 0;
                }
                else if (DataValueType.Double.Equals(dataValueType))
                {
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.Double);
                }
                else if (DataValueType.Float.Equals(dataValueType))
                {
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.Real, parameter.Value.Image.Length);
                }
                else if (DataValueType.Long.Equals(dataValueType))
                {
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.BigInt, parameter.Value.Image.Length);
                }
                else if (DataValueType.DateTime.Equals(dataValueType))
                {
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.DateTime, parameter.Value.Image.Length);
                }
                else if (DataValueType.Date.Equals(dataValueType))
                {
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.Date, parameter.Value.Image.Length);
                }
                else if (DataValueType.Time.Equals(dataValueType))
                {
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.Time, parameter.Value.Image.Length);
                    // OdbcType.Time binds a TimeSpan, so the DateTime constant is reduced to its
                    // time of day, and 14:30 on any date binds 14:30:00; BoxedValue must be a
                    // DateTime here or the cast throws.
                    parameterValue = ((DateTime)parameter.Value.BoxedValue).TimeOfDay;
                }
                else if (DataValueType.TimeSpan.Equals(dataValueType))
                {
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.Timestamp, parameter.Value.Image.Length);
                }
                else if (DataValueType.Binary.Equals(dataValueType))
                {
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.Binary, parameter.Value.Image.Length);
                }
                else if (DataValueType.Bool.Equals(dataValueType))
                {
                    odbcParameter = new OdbcParameter("?" + parameter.Key, OdbcType.Bit, parameter.Value.Image.Length);
                }
                else
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "Unable to add prepared statement parameter '{0}' of type '{1}'", parameter.Key, dataValueType != null ? ((object)dataValueType).ToString() : "Unknown");
                    }
                    // Collected for the caller's error message instead of stopping the loop.
                    errors.Add(parameter);
                    continue;
                }
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Added prepared statement parameter '{0}' of type '{1}'", parameter.Key, odbcParameter.DbType);
                }
                odbcParameter.Direction = ParameterDirection.Input;
                odbcParameter.Value = parameterValue;
                command.Parameters.Add(odbcParameter);
            }
        }

        /// <summary>
        /// Turns each used parameter into its first constant value and binds those; if any
        /// parameter has no values, nothing is bound and one error lists every such name. Keys must
        /// be unique, as the counter suffix from MapAndValidateParameters ensures, since
        /// Dictionary.Add throws on a repeat.
        /// </summary>
        private static DataAdapterMethodError AssignParameterValues(OdbcCommand command, string query, IEnumerable<KeyValuePair<string, SqlParameterValue>> parameters)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(Properties.Resources.DefaultParameterMissed);
            bool hasMissingValues = false;
            Dictionary<string, SqlConstantValue> constantParameters = new Dictionary<string, SqlConstantValue>();
            foreach (KeyValuePair<string, SqlParameterValue> keyValuePair in parameters)
            {
                if (keyValuePair.Value.Values.Count > 0)
                {
                    // Only the first value is used, so a multi-valued parameter is validated with
                    // its first entry.
                    constantParameters.Add(keyValuePair.Key, keyValuePair.Value.AsSqlConstantValues().First());
                }
                else
                {
                    hasMissingValues = true;
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, Properties.Resources.CustomQueryParameterMismatchDetailedError, keyValuePair.Key).AppendLine();
                }
            }
            if (!hasMissingValues)
            {
                return AssignParameterValues(command, query, constantParameters);
            }
            return DataAdapterMethodError.CreateUnknownExternalError(stringBuilder.ToString());
        }

        /// <summary>
        /// Sets the command text, binds all parameters and calls Prepare only when every parameter
        /// could be bound; otherwise it returns one error naming each failed parameter with its
        /// value and leaves the command unprepared.
        /// </summary>
        private static DataAdapterMethodError AssignParameterValues(OdbcCommand command, string query, Dictionary<string, SqlConstantValue> parameters)
        {
            command.CommandText = query;
            List<KeyValuePair<string, SqlConstantValue>> errors = new List<KeyValuePair<string, SqlConstantValue>>();
            AssignParameterValues(command, parameters, errors);
            if (errors.Count > 0)
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendLine(Properties.Resources.CustomQueryParameterAssignmentError);
                foreach (var error in errors)
                {
                    errorMessage.AppendFormat(CultureInfo.InvariantCulture, Properties.Resources.CustomQueryParameterAssignmentDetailedError, error.Key, error.Value.BoxedValue).AppendLine();
                }
                return DataAdapterMethodError.CreateUnknownExternalQueryError(errorMessage.ToString(), query);
            }
            command.Prepare();
            return null;
        }

        /// <summary>
        /// Adds a column to table for each schema-table row whose ProviderType has an entry in
        /// ProviderTypeToDataTypeMappings and gathers unmapped columns into one error; mapped
        /// columns are added even when others fail.
        /// </summary>
        private static DataAdapterMethodError MapColumnsFromCustomQueryToDxp(MutableDataTableSchema table, DataTable schemaTable)
        {
            var errorMessage = new StringBuilder();
            errorMessage.AppendLine(Properties.Resources.CustomQueryTypeMappingError);
            bool hasErrorMappings = false;
            // Precision is NumericPrecision when present, otherwise the column size, and scale
            // defaults to 0; a column with no numeric precision and size 40 passes precision 40,
            // scale 0. The casts expect ProviderType and ColumnSize as int and NumericPrecision
            // and NumericScale as short.
            foreach (var column in schemaTable.Rows.Cast<DataRow>().Select(row => new { Name = (string)row["ColumnName"], TypeId = (int)row["ProviderType"], Precision = row["NumericPrecision"] is System.DBNull ? (int)row["columnSize"] : (short)row["NumericPrecision"], Scale = row["NumericScale"] is System.DBNull ? (short)0 : (short)row["NumericScale"] }))
            {
                string dataTypeName;
                if (ProviderTypeToDataTypeMappings.TryGetValue(column.TypeId, out dataTypeName))
                {
                    AddColumnToTable(table, column.Name, dataTypeName, (decimal)column.Precision, (decimal)column.Scale);
                }
                else
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Unable to map custom query column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.", column.Name, table.Name, column.TypeId);
                    }
                    hasErrorMappings = true;
                    errorMessage.AppendFormat(CultureInfo.InvariantCulture, Properties.Resources.CustomQueryTypeMappingDetailedError, column.Name, column.TypeId).AppendLine();
                }
            }
            if (!hasErrorMappings)
            {
                return null;
            }
            return DataAdapterMethodError.CreateUnknownExternalError(errorMessage.ToString());
        }

        /// <summary>
        /// Reads the embedded DataTypeMappings.txt once, from the static initializer, into provider
        /// type id to type name pairs. Lines starting with '#' are skipped, and a line is kept only
        /// when '=' splits it into exactly two parts with an integer first part; the name keeps any
        /// surrounding spaces, which would stop it matching AddColumnToTable's cases. A missing
        /// resource leaves the table empty, so every custom query column then fails to map.
        /// </summary>
        private static IDictionary<int, string> LoadDataTypeMappings()
        {
            Stream stream = null;
            var mappings = new Dictionary<int, string>();
            try
            {
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.Netezza.DataTypeMappings.txt");
                if (stream != null)
                {
                    int parsedMappings = 0;
                    using (var reader = new StreamReader(stream))
                    {
                        string l;
                        while ((l = reader.ReadLine()) != null)
                        {
                            if (!l.StartsWith("#", StringComparison.OrdinalIgnoreCase))
                            {
                                string[] kv = l.Split('=');
                                int key;
                                if (kv.Length == 2 && int.TryParse(kv[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out key))
                                {
                                    parsedMappings++;
                                    // A repeated key throws ArgumentException here; the catch
                                    // below logs it, and the mappings read before that line are
                                    // still returned.
                                    mappings.Add(key, kv[1]);
                                }
                            }
                        }
                    }
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Read {0} data type mappings for IBM Netezza", parsedMappings);
                    }
                }
                else
                {
                    Logger.Error("Unable to find data type mapping file 'DataTypeMappings.txt' for IBM Netezza.");
                }
            }
            catch (Exception ex)
            {
                // On success disposing the StreamReader closes the stream; this path closes it
                // when reading failed.
                if (stream != null)
                {
                    stream.Close();
                }
                Logger.Error("Unable to find data type mapping file 'DataTypeMappings.txt' for IBM Netezza.", ex);
            }
            return mappings;
        }

        /// <summary>
        /// Shared by all connections and read only in MapColumnsFromCustomQueryToDxp.
        /// </summary>
        private static readonly IDictionary<int, string> ProviderTypeToDataTypeMappings = LoadDataTypeMappings();

        /// <summary>
        /// Create an OdbcConnection with a timeout that actually works.
        /// </summary>
        private static OdbcConnection CreateConnectionWithTimeout(string connectionString)
        {
            // Set before Open, which each caller performs next through TryOpenConnection.
            return new OdbcConnection(connectionString)
            {
                ConnectionTimeout = DefaultTimeout
            };
        }

        /// <summary>
        /// Prepare an odbc command with a timeout that actually works.
        /// </summary>
        private static OdbcCommand GetWithTimeout(OdbcCommand command)
        {
            // Returns the same command, so a constructor call can be wrapped inline.
            command.CommandTimeout = DefaultTimeout;
            return command;
        }

        /// <summary>
        /// Loads column rows only for the selected tables by filling SqlForColumns with one
        /// OR-joined condition per selected identity. An empty selection returns an empty table and
        /// no error without querying. The selection must hold NetezzaTableIdentity items, which the
        /// typed range variable casts to.
        /// </summary>
        private static DataAdapterMethodError TryGetColumnsSchema(OdbcConnection connection, ReadOnlyCollection<TableIdentity> tableSelection, out DataTable columnsTables)
        {
            columnsTables = new DataTable { Locale = CultureInfo.InvariantCulture };
            if (tableSelection.Count == 0)
            {
                Logger.Debug("Retrieving metadata for 'Columns': No tables present - no retrieval done.");
                return null;
            }
            // Splits a unique name at a '$' preceded by a non-'$' and an even run of '$' and
            // followed by a non-'$', so doubled '$' stay inside their part; "s$x$$y" gives schema
            // "s" and table "x$$y". A name with no such '$' does not match.
            var splitSchemaAndTableName = new Regex(@"(.*[^\$](\$\$)*)\$([^\$].*)");
            // Each condition ends with CRLF and the parts are joined by OR, giving for example
            // (TABLE_SCHEM = 's' AND TABLE_NAME = 'x$y') OR (TABLE_NAME = 'orders'). The is var
            // patterns always succeed and only bind the unescaped names inline.
            var tableFilter = string.Join(
                " OR ",
                from NetezzaTableIdentity t in tableSelection
                let schemaMatch = splitSchemaAndTableName.Match(t.InvariantUniqueName)
                select schemaMatch.Success
                    ? (
                            FormatEncodedIdentifier(schemaMatch.Groups[1].Value) is var tableSchemaName && // Unescape schema name
                            FormatEncodedIdentifier(schemaMatch.Groups[3].Value) is var tableName // Unescape table name
                            ? Strings.FormatInvariant("(TABLE_SCHEM = '{0}' AND TABLE_NAME = '{1}')\r\n", tableSchemaName, tableName)
                            : string.Empty)
                    : Strings.FormatInvariant("(TABLE_NAME = '{0}')\r\n", FormatEncodedIdentifier(t.InvariantUniqueName)));

            if (Logger.IsDebugEnabled)
            {
                string tableNames = string.Join(", ", tableSelection.Select(t => ((NetezzaTableIdentity)t).DisplayName));
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Retrieving  metadata for 'Columns' for tables: " + tableNames);
            }

            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                using (var adapter = new OdbcDataAdapter())
                {
                    string queryString = string.Format(CultureInfo.InvariantCulture, SqlForColumns, tableFilter);
                    Logger.Trace(FormatInvariant("Query for retrieving column metadata:\r\n{0}", queryString));
                    adapter.SelectCommand = GetWithTimeout(new OdbcCommand(queryString, connection));
                    // Fill appends to the DataTable created above, which keeps its invariant
                    // locale.
                    adapter.Fill(columnsTables);
                }
            }
            catch (OdbcException ex)
            {
                // Logged and returned with the driver message; the table may then hold no rows.
                Logger.Error(ex.Message, ex);
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
            stopwatch.Stop();
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Retrieved metadata for 'Columns'. {0} columns and {1} records retrieved in {2} ms.", columnsTables.Columns.Count, columnsTables.Rows.Count, stopwatch.ElapsedMilliseconds);
            }
            return null;
        }

        /// <summary>
        /// Undoes the '$' doubling and doubles single quotes for a SQL string literal, so
        /// "O'Brien$$1" becomes "O''Brien$1".
        /// </summary>
        private static string FormatEncodedIdentifier(string value)
        {
            return value.ReplaceOrdinal("$$", "$").ReplaceOrdinal("'", "''");
        }
        #region private methods
        /// <summary>
        /// Gets the database schema.
        /// </summary>
        /// <returns></returns>
        private DataAdapterMethodError GetSchemaCoreImp(ReadOnlyCollection<TableIdentity> tableSelection, MutableDataSchema schema, Dictionary<string, Tuple<String, string>> mapping)
        {
            // Builds the schema on one connection in a fixed order, each step using the results of
            // the earlier ones. Tables and views are merged so duplicate names and keys cover
            // both, column and precision rows feed the column models, and the table dictionary
            // must exist before foreign and primary keys are attached. Any step's error ends the
            // method.
            using (OdbcConnection connection = CreateConnectionWithTimeout(ConnectionString))
            {
                DataAdapterMethodError error = TryOpenConnection(connection);
                if (error != null)
                {
                    return error;
                }
                List<ColumnModel> columnModelCollection = new List<ColumnModel>();

                try
                {
                    DataTable dataTable;
                    error = MetadataLoader.GetMetadata(connection, OdbcMetaDataCollectionNames.Tables, out dataTable, Logger);
                    if (error != null)
                    {
                        return error;
                    }
                    DataTable tableTables;
                    error = MetadataLoader.GetMetadata(connection, OdbcMetaDataCollectionNames.Views, out tableTables, Logger);
                    if (error != null)
                    {
                        return error;
                    }
                    // Merge appends the view rows to the table rows; the merged table drives
                    // duplicate detection, table creation and primary keys.
                    dataTable.Merge(tableTables);
                    DataTable columnsTables;
                    error = TryGetColumnsSchema(connection, tableSelection, out columnsTables);
                    if (error != null)
                    {
                        return error;
                    }
                    Dictionary<string, MutableDataTableSchema> tablesDictionary = new Dictionary<string, MutableDataTableSchema>();

                    DataTable precisionResult = new DataTable();
                    precisionResult.Locale = CultureInfo.InvariantCulture;

                    // Replaces the DataTable created above with the one BindMetadata fills.
                    error = BindMetadata(connection, SqlForPrecision, out precisionResult);
                    if (error != null)
                    {
                        return error;
                    }
                    columnModelCollection = BuildColumnModelCollection(precisionResult, columnsTables);

                    // Also fills schema and mapping; the returned dictionary holds only tables
                    // that received columns.
                    tablesDictionary = BuildUniqueNameTableMapping(tableSelection, schema, mapping, dataTable, columnModelCollection);
                    // Foreign keys are attached before primary keys, and both only touch tables
                    // present in the dictionary.
                    BuildForeignKeyRelationships(connection, tablesDictionary, schema);
                    BuildPrimaryKeyRelationships(connection, tablesDictionary, dataTable);

                    return null;
                }
                catch (OdbcException e)
                {
                    return DataAdapterMethodError.CreateUnknownExternalError(e.Message);
                }
            }
        }

        /// <summary>
        /// Get all tables
        /// </summary>
        /// <param name="tablesBuilder"></param>
        /// <returns></returns>
        private DataAdapterMethodError ListTablesCoreImpl(List<TableIdentity> tablesBuilder)
        {
            // Lists every table and view as a table identity, schema-qualified when the name
            // appears in more than one row of the merged metadata. An OdbcException anywhere,
            // including while reading metadata, is mapped to a connection error category.
            try
            {
                using (OdbcConnection connection = CreateConnectionWithTimeout(ConnectionString))
                {
                    DataAdapterMethodError error = TryOpenConnection(connection);
                    if (error != null)
                    {
                        return error;
                    }
                    DataTable tableTable;
                    error = MetadataLoader.GetMetadata(connection, OdbcMetaDataCollectionNames.Tables, out tableTable, Logger);
                    if (error != null)
                    {
                        return error;
                    }
                    DataTable viewTable;
                    error = MetadataLoader.GetMetadata(connection, OdbcMetaDataCollectionNames.Views, out viewTable, Logger);
                    if (error != null)
                    {
                        return error;
                    }
                    tableTable.Merge(viewTable);
                    HashSet<string> duplicateTables = GetDuplicateTables(tableTable);
                    foreach (DataRow dr in tableTable.Rows)
                    {
                        // DataRow falls back to a case-insensitive column lookup, so these
                        // spellings find the name and schema columns whatever their case in the
                        // metadata table.
                        bool isDuplicate = duplicateTables.Contains(dr["Table_name"].ToString().ToUpperInvariant());
                        tablesBuilder.Add(CreateTableIdentity(dr["table_name"].ToString(), dr["table_schem"].ToString(), isDuplicate));
                    }
                    return null;
                }
            }
            catch (OdbcException e)
            {
                Logger.Info("Failed to retrieve list of tables.", e);
                return CreateConnectionError(e);
            }
        }

        /// <summary>
        /// Gets the relations between the tables in the database. (e.g. foreign keys).
        /// </summary>
        /// <returns></returns>
        private DataAdapterMethodError ListTablesRelationsCoreImpl(List<TableRelation> relations)
        {
            // Turns each foreign key row into a TableRelation whose first identity is built from
            // the FKTABLE columns and second from the PKTABLE columns, naming tables as
            // ListTablesCoreImpl does. A key over several columns gives one relation per row, and
            // duplicate names are counted over tables only.
            using (OdbcConnection connection = CreateConnectionWithTimeout(ConnectionString))
            {
                DataAdapterMethodError error = TryOpenConnection(connection);
                if (error != null)
                {
                    return error;
                }
                DataTable tableTables;
                error = MetadataLoader.GetMetadata(connection, OdbcMetaDataCollectionNames.Tables, out tableTables, Logger);
                if (error != null)
                {
                    return error;
                }
                HashSet<string> duplicateTables = GetDuplicateTables(tableTables);
                try
                {
                    using (OdbcCommand command = GetWithTimeout(new OdbcCommand(SqlForFk, connection)))
                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string primaryTable = (string)reader["FKTABLE_NAME"];
                            string primaryTableSchema = (string)reader["FKTABLE_SCHEM"];
                            string foreignTable = (string)reader["PKTABLE_NAME"];
                            string foreignTableSchema = (string)reader["PKTABLE_SCHEM"];

                            NetezzaTableIdentity primaryKeyTable = CreateTableIdentity(primaryTable, primaryTableSchema, duplicateTables.Contains(primaryTable.ToUpperInvariant()));
                            NetezzaTableIdentity foreignKeyTable = CreateTableIdentity(foreignTable, foreignTableSchema, duplicateTables.Contains(foreignTable.ToUpperInvariant()));

                            relations.Add(new TableRelation(primaryKeyTable, foreignKeyTable));
                        }
                    }
                    return null;
                }

                catch (OdbcException e)
                {
                    Logger.Info("Failed to retrieve table relationships.", e);
                    return DataAdapterMethodError.CreateUnknownExternalError(e.Message);
                }

            }
        }

        /// <summary>
        /// Runs the formatted query on a new connection and streams each row into the SBDF table
        /// writer taken from resultWriter, converting values with one delegate per column.
        /// Cancellation both stops the running command through the token registration and is
        /// checked after every row. Row and column counts go back through executionDiagnostics and
        /// the monitored scope.
        /// </summary>
        private DataAdapterMethodError QueryExecution(SqlQuery query, string queryString, Dictionary<string, SqlConstantValue> parameters, List<Type> columnRuntimeTypes, StdfTableMetadata tableMetadata, QueryResultWriter resultWriter, NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
        {
            var queryTimer = Stopwatch.StartNew();

            try
            {
                using (OdbcConnection connection = CreateConnectionWithTimeout(ConnectionString))
                {
                    DataAdapterMethodError error = TryOpenConnection(connection);
                    if (error != null)
                    {
                        return error;
                    }
                    using (OdbcCommand command = GetWithTimeout(connection.CreateCommand()))
                    using (CancellationTokenRegistration registration = cancellationToken.Register(new Action(command.Cancel)))
                    {
                        // Binds the parameters and prepares the command; a binding error returns
                        // before execution.
                        error = AssignParameterValues(command, queryString, parameters);
                        if (error != null)
                        {
                            return error;
                        }

                        using (QueryExecutionMonitoredScope scope = new QueryExecutionMonitoredScope())
                        using (OdbcDataReader reader = command.ExecuteReader())
                        {
                            // Acquired only after ExecuteReader succeeds, so a failed execution
                            // acquires no writer.
                            SbdfTableWriter writer = resultWriter.AcquireSbdfTableWriter(tableMetadata);

                            scope.FieldCount = reader.FieldCount;
                            scope.SqlQuery = queryString;

                            var rowCounter = 0;
                            var numColumns = reader.FieldCount;

                            var columnValueWriters = new List<Action<object>>(numColumns);
                            // One buffer reused for every row; GetValues overwrites it in place.
                            var columnValues = new object[numColumns];
                            for (var columnIndex = 0; columnIndex < numColumns; columnIndex++)
                            {
                                // columnRuntimeTypes needs at least FieldCount entries, one per
                                // result column in order, or this indexing throws
                                // ArgumentOutOfRangeException.
                                columnValueWriters.Add(CreateValueWriter(reader, writer, columnRuntimeTypes[columnIndex], columnIndex));
                            }

                            while (reader.Read())
                            {
                                rowCounter++;

                                reader.GetValues(columnValues);

                                // Add correct type value to corresponding column
                                for (int columnIndex = 0; columnIndex < numColumns; columnIndex++)
                                {
                                    object columnValue = columnValues[columnIndex];
                                    if (columnValue is DBNull)
                                    {
                                        // A null writes the invalid marker in place of a value, so
                                        // each row still adds exactly one entry per column and the
                                        // writer stays aligned.
                                        writer.AddValue(StdfValueType.Int.InvalidValue);
                                        continue;
                                    }
                                    columnValueWriters[columnIndex](columnValue);
                                }
                                // Checked per row, so a cancelled query stops between rows even
                                // while the driver keeps delivering data.
                                cancellationToken.ThrowIfCancellationRequested();
                            }

                            cancellationToken.ThrowIfCancellationRequested();

                            // Reached only after the final cancellation check, so a cancelled read
                            // leaves this method before the table is completed.
                            writer.Dispose();

                            scope.RecordsReturned = rowCounter;

                            queryTimer.Stop();
                            executionDiagnostics.NumberOfColumns = numColumns;
                            executionDiagnostics.RecordsReturned = rowCounter;
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat(CultureInfo.InvariantCulture, "Nezezza query completed in {0} ms. Retrieved {1} columns and {2} items.", queryTimer.ElapsedMilliseconds, numColumns, rowCounter);
                            }
                            return null;
                        }
                    }
                }
            }
            catch (OdbcException exception)
            {
                // An ODBC error caused by command.Cancel is reported as cancellation, not as a
                // failed query.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Operation was canceled", exception);
                }
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query '{0}', generated from SQLQuery '{1}'", queryString, query), exception);
                }
                // The error carries the formatted SQL text that was sent to the database.
                return DataAdapterMethodError.CreateUnknownExternalQueryError(exception.Message, queryString);
            }
            catch (Exception)
            {
                // Any other exception becomes OperationCanceledException when cancellation was
                // requested and is rethrown unchanged otherwise.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
        }
        #endregion
    }
}
