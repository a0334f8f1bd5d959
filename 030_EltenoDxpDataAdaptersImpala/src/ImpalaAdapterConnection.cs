/*
 * Connects to Impala through ODBC to list tables and views, read table schemas, check custom SQL
 * queries and run queries whose rows are streamed into an SBDF table writer. For a query,
 * ExecuteQueryCore takes the column types and table metadata from the original query, rewrites it
 * in Transform, formats it to Impala SQL and passes QueryExecution to the native query tracker
 * service, which runs it and writes each value through a per-column delegate from
 * CreateValueWriter. Every operation that talks to the server opens its own OdbcConnection from a
 * freshly built connection string and disposes it before returning. Most failures come back as
 * DataAdapterMethodError values with null meaning success, while a cancelled token surfaces as
 * OperationCanceledException.
 */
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
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Impala.Properties;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using log4net;

namespace Elteno.Dxp.Data.Adapters.Impala
{
    // System.Data's table and row, which Elteno.Dxp.Data's DataTable and DataRow would hide here.
    using DataTable = System.Data.DataTable;
    using DataRow = System.Data.DataRow;

    /// <summary>
    /// Adapter connection for one Impala adapter and one set of credentials; it holds no open
    /// connection between calls, so each override can run on its own.
    /// </summary>
    internal sealed class ImpalaAdapterConnection : DatabaseAdapterConnection
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ImpalaAdapterConnection));
        /// <summary>
        /// Cached for CreateValueWriter: Type.GetTypeCode returns Object for byte[], so a byte
        /// array column can only be recognised by comparing the Type itself.
        /// </summary>
        private static readonly Type BytesType = typeof (byte[]);
        /// <summary>
        /// Lists, for each DXP value type, the Impala type names that map to it; several names can
        /// share one value type, so CHAR, VARCHAR and ARRAY are all String and TINYINT, SMALLINT
        /// and INT are all Int, while BIGINT is Long.
        /// </summary>
        internal static readonly IDictionary<DataValueType, string[]> TypeMappings = new Dictionary<DataValueType, string[]>
            {
                {
                    DataValueType.String,
                    new[]
                        {
                            "STRING",
                            "CHAR",
                            "VARCHAR",
                            "ARRAY"
                        }
                    },
                {
                    DataValueType.Int,
                    new[]
                        {
                            "INT",
                            "INTEGER",
                            "SMALLINT",
                            "TINYINT"
                        }
                    },
                { DataValueType.Double, new[] { "DOUBLE" } },
                { DataValueType.Decimal, new[] { "DECIMAL" } },
                { DataValueType.DateTime, new[] { "TIMESTAMP" } },
                { DataValueType.Long, new[] { "BIGINT" } },
                { DataValueType.Float, new[] { "FLOAT" } },
                { DataValueType.Bool, new[] { "BOOLEAN" } }
            };

        /// <summary>
        /// Supplies the connection string, the database, the server name and the connection and
        /// command timeouts used by every operation here.
        /// </summary>
        private readonly ImpalaAdapter adapter;
        /// <summary>
        /// May be null; ExecuteQueryCore then reports the current Windows identity as the database
        /// user.
        /// </summary>
        private readonly AdapterCredentialsValue credentials;

        public ImpalaAdapterConnection(ImpalaAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials) : base(executionContext)
        {
            this.adapter = adapter;
            this.credentials = credentials;
        }

        /// <summary>
        /// Built again on every read from the adapter and the credentials, so each new connection
        /// uses the adapter's current settings.
        /// </summary>
        private string ConnectionString
        {
            get
            {
                return this.adapter.BuildConnectionString(this.credentials);
            }
        }

        /// <summary>
        /// Returns null when the connection opens and a connection error otherwise; only
        /// OdbcException is caught, so any other exception from Open reaches the caller. The
        /// timeout must be set before Open to take effect; the 120 default applies where no adapter
        /// timeout is passed, as in ConnectAndGetDatabaseNames.
        /// </summary>
        internal static DataAdapterMethodError TryOpenConnection(OdbcConnection connection, int connectionTimeout = 120)
        {
            try
            {
                connection.ConnectionTimeout = connectionTimeout;
                connection.Open();
            }
            catch (OdbcException ex)
            {
                Logger.Debug("Failed to connect.", ex);
                return CreateConnectionError(ex);
            }
            return null;
        }

        /// <summary>
        /// Static, so it can list databases before any adapter connection exists. databases stays
        /// null on every error path and is filled only after "show databases" has run, from the
        /// "name" column of the result.
        /// </summary>
        internal static DataAdapterMethodError ConnectAndGetDatabaseNames(string connectionString, out List<string> databases)
        {
            // The result table gets the installed UI culture as its locale before Fill loads the
            // rows.
            var resultTable = new DataTable {Locale = CultureInfo.InstalledUICulture};

            databases = null;

            try
            {
                // The using block disposes the connection on the early return after a failed open
                // as well as after the list is built.
                using (var connection = new OdbcConnection(connectionString))
                {
                    var connectionError = TryOpenConnection(connection);
                    if (connectionError != null)
                    {
                        return connectionError;
                    }
                    using (var adapter = new OdbcDataAdapter("show databases", connection))
                    {
                        adapter.Fill(resultTable);

                        // Each row's "name" value is cast straight to string, so the result set
                        // must have a column with that name.
                        var fetchedDatabases = from DataRow row in resultTable.Rows select new { Name = (string) row["name"] };

                        databases = (from db in fetchedDatabases select db.Name).ToList();
                        return null;
                    }
                }
            }
            catch (OdbcException ex)
            {
                Logger.Debug("Failed to open connection.", ex);
                return CreateConnectionError(ex);
            }
        }

        /// <summary>
        /// Checks a custom query in two passes. The first wraps the query so the driver reports its
        /// result columns in a schema-only read; the second selects each of those columns by name
        /// under an alias equal to the name, plus a literal false, and runs it so the server must
        /// resolve every name. The column types come from the first pass's schema table and are
        /// mapped with MapColumnsFromCustomQueryToDxp. schema stays null unless both passes and the
        /// mapping succeed.
        /// </summary>
        protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query,
                                                                          SqlParameterCollection parameters, out DataTableSchema schema)
        {
            // Set first so that every early error return leaves schema null.
            schema = null;
            // The WHERE 1 = 0 wrapper lets the driver report the result columns of the custom
            // query without returning any rows. The query name is quoted as the derived-table
            // alias, so any name is a valid identifier.
            var checkQuery = "SELECT * FROM (" + query + ") AS `" + name.Replace("`", "``") + "` WHERE 1 = 0";

            string queryString;

            // Filled from the first pass's schema table and used to build the second query.
            var columns = new List<string>();

            // Parameters are substituted into the wrapped text before any connection opens, so a
            // missing parameter is reported without contacting the server.
            DataAdapterMethodError paramError = MapAndValidateParameters(checkQuery, parameters, out queryString);
            if (paramError != null)
            {
                return paramError;
            }

            DataAdapterMethodError connectionError;
            DataTable schemaTable;

            try
            {
                // Only the first value of each parameter is logged, or "Null value" when it has
                // none.
                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Running Impala custom query validation: {0}", queryString);
                    Logger.Debug("Parameters:");
                    foreach (var p in parameters)
                    {
                        var value = p.Value.Values.FirstOrDefault();
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "Name = '{0}; Value = '{1}'", p.Key, value ?? "Null value");
                    }
                }
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    connectionError = TryOpenConnection(connection, this.adapter.ConnectionTimeout);
                    if (connectionError != null)
                    {
                        return connectionError;
                    }
                    using (var command = connection.CreateCommand())
                    {
                        // While the registration is live, cancelling the token asks the running
                        // command to cancel; disposing it after the reader closes means a later
                        // cancellation no longer touches the disposed command.
                        using (cancellationToken.Register(() => command.TryCancel(Logger)))
                        {
                            command.CommandText = queryString;
                            command.CommandType = CommandType.Text;
                            command.CommandTimeout = this.adapter.CommandTimeout;

                            // SchemaOnly asks the driver for the result columns without fetching
                            // data; the schema table read here is also what the type mapping in
                            // the second pass uses.
                            using (var reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                            {
                                schemaTable = reader.GetSchemaTable();

                                foreach (var columnName in schemaTable.AsEnumerable().Select(o => o.Field<string>("ColumnName")))
                                {
                                    // Each column becomes a backticked name aliased to itself, so
                                    // a column named price yields "`price` `price`".
                                    columns.Add("`" + columnName + "` `" + columnName + "`");
                                }
                            }
                        }
                    }
                }
            }
            catch (OdbcException ex)
            {
                // When the token is cancelled, the failure is raised as OperationCanceledException
                // rather than returned as a query error.
                cancellationToken.ThrowIfCancellationRequested();
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture,"Cannot execute valid query: {0}", query), ex);
                }                
                // The error carries the custom query text as given, not the wrapped and
                // parameterized one sent to the server.
                return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
            }
            catch (Exception)
            {
                // Any non-ODBC exception is rethrown, replaced by OperationCanceledException when
                // cancellation was requested.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }

            try
            {
                // For columns a and b, name q and query Q this builds "SELECT `a` `a`,`b`
                // `b`,false FROM (Q) AS `q` WHERE 1=0", which returns no rows.
                var dummyInnerQuery = @"SELECT " + string.Join(",", columns) + @",false FROM (" + query + @") AS `" + name + @"` WHERE 1=0";

                // The text changed, so parameters are substituted again into the new query.
                paramError = MapAndValidateParameters(dummyInnerQuery, parameters, out queryString);

                if (paramError != null)
                {
                    return paramError;
                }

                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    connectionError = TryOpenConnection(connection, this.adapter.ConnectionTimeout);
                    if (connectionError != null)
                    {
                        return connectionError;
                    }
                    // Times only the second pass, from after the connection opens until the schema
                    // is built.
                    var stopwatch = Stopwatch.StartNew();
                    using (var command = connection.CreateCommand())
                    {
                        using (cancellationToken.Register(() => command.TryCancel(Logger)))
                        {
                            command.CommandText = queryString;
                            command.CommandType = CommandType.Text;
                            command.CommandTimeout = this.adapter.CommandTimeout;

                            // Executing with WHERE 1=0 makes the server resolve every column
                            // reference while returning no rows; the reader is opened only for
                            // that and for its FieldCount in the log.
                            using (var reader = command.ExecuteReader())
                            {
                                // Build query result table representation
                                var table = new MutableDataTableSchema(name, name);
                                // Uses the first pass's schema table, not this reader, and the
                                // same open connection to read the driver's DataTypes metadata.
                                connectionError = MapColumnsFromCustomQueryToDxp(connection, table, schemaTable);
                                if (connectionError != null)
                                {
                                    return connectionError;
                                }

                                schema = table.AsImmutable();

                                stopwatch.Stop();
                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat(CultureInfo.InvariantCulture,
                                                       "Impala custom query validation completed in {0} ms. Retrieved {1} columns.",
                                                       stopwatch.ElapsedMilliseconds, reader.FieldCount);
                                }

                                return null;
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
                    Logger.Error(string.Format(CultureInfo.InvariantCulture,
                        "Cannot execute valid query: {0}", query), ex);
                }

                // The whole exception text, not just Message, is searched for 'EXPR_; a match is
                // reported with the undefined column alias message instead of the driver's text.
                if (Internals.Common.Strings.ContainsOrdinal(ex.ToString(), "'EXPR_"))
                {
                    return DataAdapterMethodError.CreateUnknownExternalQueryError(
                        Resources.CustomQueryUndefinedColumnAliasName, query);
                }

                return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
            }
            catch (Exception)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
        }

        /// <summary>
        /// columnRuntimeTypes is filled by GetSbdfTableMetadata from the untransformed query, and
        /// QueryExecution reads it by result column index, so the formatted query must return its
        /// columns in that order. The SQL is formatted against the adapter's database and the run
        /// is handed to the tracker service together with connection details for its records.
        /// </summary>
        protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter,
                                                                   CancellationToken cancellationToken,
                                                                   IDictionary<string, string> logContext)
        {
            var columnRuntimeTypes = new List<Type>();
            var tableMetadata = TypeInformation.GetSbdfTableMetadata(query, columnRuntimeTypes);

            var transformedQuery = Transform(query);

            // A null result means one of the requested rewrites could not be applied; the query is
            // not sent.
            if (transformedQuery == null)
            {
                return DataAdapterMethodError.CreateQueryTransformationError();
            }

            string queryString = ImpalaQueryFormatter.FormatQuery(transformedQuery, schema.DataSchema, this.adapter.Database);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Running Impala query: {0}", queryString);
            }

            // Describes the data source for the tracker: the credentials' user name, or the
            // current Windows identity when there are no credentials, plus the database and server
            // from the adapter.
            var dataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>
                {{
                    "DatabaseUser",
                    credentials != null ? credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName() 
                }, {"Database", this.adapter.Database}, {"Server", this.adapter.DataSource}});

            var queryInfo = new MutableQueryExecutionInfo
            {
                QueryString = queryString,
                DataSourceType = ImpalaAdapterFactory.TypeIdSingleton,
                DataSourceInfo = dataSourceInfo,
                LogContext = new ReadOnlyAttributes(logContext)
            }.AsImmutable();

            // The tracker calls the lambda with a diagnostics object, which QueryExecution fills
            // with column and row counts; the tracker's result is returned as is.
            return this.ExecutionContext.GetService<INativeQueryTrackerService>()
                       .ExecuteQuery(queryInfo,
                                     executionDia => this.QueryExecution(query, queryString, columnRuntimeTypes, tableMetadata,
                                                                         resultWriter, executionDia, cancellationToken),
                                     cancellationToken);
        }

        /// <summary>
        /// Builds the message with the schema type first, e.g. "Incompatible schema and runtime
        /// column types Int32 != String".
        /// </summary>
        private static InvalidOperationException CreateIncompatibleTypeError(Type schemaColumnType, Type runtimeColumnType)
        {
            return
                new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Incompatible schema and runtime column types {0} != {1}",
                                                            schemaColumnType.Name, runtimeColumnType.Name));
        }

        /// <summary>
        /// Picks, once per column, a delegate that casts a boxed value from the driver's runtime
        /// type to the schema type and adds it to the writer, so the type switch is not repeated
        /// for every value. Known pairs get a direct cast; any other pair falls back to
        /// Convert.ChangeType. The delegates never see DBNull, since QueryExecution writes an NA
        /// value for nulls itself.
        /// </summary>
        private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeColumnType, Type schemaColumnType)
        {
            var schemaCode = Type.GetTypeCode(schemaColumnType);
            var runtimeCode = Type.GetTypeCode(runtimeColumnType);

            switch (schemaCode)
            {
                case TypeCode.Double:
                    switch (runtimeCode)
                    {
                        case TypeCode.Double:
                            return o => writer.AddValue((double) o);
                        case TypeCode.Decimal:
                            // The value is unboxed as decimal before converting, since unboxing
                            // straight to double fails for a boxed decimal.
                            return o => writer.AddValue((double)(decimal)o);
                    }
                    break;
                case TypeCode.String:
                    if (runtimeCode == TypeCode.String)
                    {
                        return o => writer.AddValue((string)o);
                    }
                    else if (runtimeColumnType == BytesType)
                    {
                        // Byte arrays are decoded with the process's default encoding before being
                        // written as text.
                        return o =>
                        {
                            var value = Encoding.Default.GetString((Byte[])o);
                            writer.AddValue(value);
                        };
                    }
                    break;
                case TypeCode.DateTime:
                    switch (runtimeCode)
                    {
                        case TypeCode.DateTime:
                            return o => writer.AddValue((DateTime) o);
                        case TypeCode.String:
                            // Parsing uses the current culture's date formats, since
                            // DateTime.TryParse is called without a provider.
                            return o =>
                            {
                                DateTime date;
                                // A string that does not parse as a date adds an NA value for
                                // this column, so the row keeps one value per column.
                                if (DateTime.TryParse(o.ToString(), out date))
                                {
                                    writer.AddValue(date);
                                }
                                else
                                {
                                    writer.AddValue(StdfValueType.Int.InvalidValue);
                                }

                            };
                    }
                    break;
                case TypeCode.Boolean:
                    switch (runtimeCode)
                    {
                        case TypeCode.Boolean:
                            return o => writer.AddValue((bool)o);
                        case TypeCode.Int16:
                            // Smallint and int values are true when non-zero, so -1 and 2 both
                            // become true.
                            return o => writer.AddValue((short) o != 0);
                        case TypeCode.Int32:
                            return o => writer.AddValue((int) o != 0);
                        case TypeCode.String:
                            // Only the exact string "0" is false; "1", "false" and the empty
                            // string are all written as true.
                            return o => writer.AddValue(!((string)o).Equals("0", StringComparison.Ordinal));
                    }
                    break;
                case TypeCode.Single:
                    if (runtimeCode == TypeCode.Single)
                    {
                        return o => writer.AddValue((float)o);
                    }
                    break;
                case TypeCode.Int32:
                    switch (runtimeCode)
                    {
                        case TypeCode.Int32:
                            return o => writer.AddValue((int) o);
                        case TypeCode.Int16:
                            return o => writer.AddValue((int) (short) o);
                        case TypeCode.SByte:
                            return o => writer.AddValue((int) (sbyte) o);
                        case TypeCode.Decimal:
                            // The decimal cast drops the fraction toward zero, so 1.9 becomes 1
                            // and -1.9 becomes -1, and a value outside the int range throws
                            // OverflowException.
                            return o => writer.AddValue((int)(decimal)o);
                    }
                    break;
                case TypeCode.Int64:
                    switch (runtimeCode)
                    {
                        case TypeCode.Int64:
                            return o => writer.AddValue((long)o);
                        case TypeCode.Decimal:
                            // Same truncation as the int case: 12.7 becomes 12, and a value
                            // outside the long range throws OverflowException.
                            return o => writer.AddValue((long)(decimal)o);
                    }
                    break;
                case TypeCode.Decimal:
                    switch (runtimeCode)
                    {
                        case TypeCode.Int64:
                            return o => writer.AddValue((decimal)(long)o);
                        case TypeCode.Int32:
                            return o => writer.AddValue((decimal)(int)o);
                        case TypeCode.Decimal:
                            return o => writer.AddValue((decimal)o);
                        case TypeCode.Double:
                            // The double to decimal cast throws OverflowException for NaN,
                            // infinity or values beyond the decimal range.
                            return o => writer.AddValue((decimal)(double)o);
                    }
                    break;
            }
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture,
                    "Using Convert conversion for schema/runtime type combination '{0}'/'{1}'",
                    schemaColumnType.Name, runtimeColumnType.Name);
            }
            // The fallback converts with the invariant culture, so a string "1.5" parses with a
            // dot in any locale; an unsupported pair throws from ChangeType while values are
            // written.
            return value =>
            {
                var converted = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
                writer.AddValue(converted);
            };
        }

        /// <summary>
        /// Only the first ODBC error is examined, since both branches return: native error 100
        /// gives a host error, any other code an unknown connection error, and an exception with no
        /// errors also gives an unknown connection error.
        /// </summary>
        private static DataAdapterMethodError CreateConnectionError(OdbcException ex)
        {
            foreach (OdbcError error in ex.Errors)
            {
                if (error.NativeError == 100)
                {
                    return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
                }
                else
                {
                    return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
                }
            }
            return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
        }

        /// <summary>
        /// Rewrites the query for Impala in a fixed order: adapter-specific union and
        /// drop-first-last handling, unnesting, constant folding, simplification, external type
        /// propagation, shortening of identifiers, then renaming of the marking column. It returns
        /// null only when the first step reports a transformation it could not apply.
        /// </summary>
        private static SqlQuery Transform(SqlQuery query)
        {
            SqlQuery transformedQuery;
            // Any of the requested transformations that cannot be applied makes the whole query fail
            // with a transformation error. This happens before any of the rewrites below.
            var unsafeTransformedTypes = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.Union | AdapterSpecificTransformations.Types.DropFirstLast,
                                                                                     out transformedQuery);

            // The returned flags name the transformations that failed, and they are logged before
            // giving up.
            if (unsafeTransformedTypes != AdapterSpecificTransformations.Types.None)
            {
                Logger.Error(string.Format(CultureInfo.InvariantCulture, "Unable to apply the {0} transformation to the supplied query.",
                                           unsafeTransformedTypes));
                return null;
            }

            // Unesting the query can have side effects that we want to remedy with constantfolding and simplification.
            // So we do unnest first
            transformedQuery = UnnestSqlQueryTransformation.Unnest(transformedQuery);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after unnest transformation '{0}'", transformedQuery);
            }

            transformedQuery = ConstantFoldingAndPropagation.Execute(transformedQuery);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after constant folding and propagation transformation '{0}'",
                                   transformedQuery);
            }

            transformedQuery = SqlQuerySimplifier.Simplify(transformedQuery);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after simplification transform '{0}'", transformedQuery);
            }

            // Runs after simplification, so it works on the already reduced query.
            transformedQuery = ExternalTypePropagation.Execute(transformedQuery);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after external type propagation transformation '{0}'", transformedQuery);
            }

            IDictionary<string, string> identifierNamesMapping;
            // Identifiers longer than 128 characters are shortened.
            transformedQuery = LimitIdentifierNameLengths.Transform(transformedQuery, 128, out identifierNamesMapping);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after limit identifier name length transformation '{0}'", transformedQuery);
            }

            var replacements = new Dictionary<string, string>
                    {{"__Marking__", "Marking__tmp000"}};
            // Replaces every __Marking__ name with Marking__tmp000 in the final query.
            transformedQuery = new NameSubstitutionVisitor(null, replacements, true).Substitute(transformedQuery);
            return transformedQuery;
        }

        /// <summary>
        /// Replaces each parameter token, a '?' followed by a name that starts with a letter and
        /// may have dotted parts, with the formatted constants of that parameter; matching ignores
        /// case. For "?region" the key looked up is "region", and for "?a.b" it is "a.b". A token
        /// with no parameter is replaced by its bare name and the name is added to errors, once for
        /// each occurrence.
        /// </summary>
        private static string MapAndValidateParameters(string query, SqlParameterCollection parameters, ICollection<string> errors)
        {
            var evaluator = new MatchEvaluator(match =>
            {
                var parameter = match.Value.Substring(1);

                SqlParameterValue values;
                if (!parameters.TryGetValue(parameter, out values))
                {
                    errors.Add(parameter);
                    return parameter;
                }

                return ImpalaQueryFormatter.FormatConstantValues(values.AsSqlConstantValues());
            });
            return Regex.Replace(query, @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*",
                                 evaluator, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Returns null when every token has a value; otherwise an error whose text lists each
        /// missing name on its own line. parameterizedQuery is set in both cases.
        /// </summary>
        private static DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters, out string parameterizedQuery)
        {
            var errors = new List<string>();
            parameterizedQuery = MapAndValidateParameters(query, parameters, errors);

            if (errors.Count == 0)
            {
                return null;
            }

            if (Logger.IsDebugEnabled)
            {
                foreach (var missingParameter in errors)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "SQL parameter missmatch '{0}.", missingParameter);
                }
            }

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(Resources.CustomQueryParameterMismatch);

            foreach (string s in errors)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, Resources.CustomQueryParameterMismatchDetailedError, s).AppendLine();
            }

            // The error carries the text that was being parameterized, which for custom queries is
            // the wrapped query.
            return DataAdapterMethodError.CreateUnknownExternalQueryError(sb.ToString(), query);
        }

        /// <summary>
        /// Builds a map from the driver's provider type code to its type name using the DataTypes
        /// metadata. Rows without a provider code are skipped. On a metadata error the map is
        /// returned empty together with the error.
        /// </summary>
        private static DataAdapterMethodError GetProviderDatatypeMapping(OdbcConnection connection, out Dictionary<int, string> dictionary)
        {
            dictionary = new Dictionary<int, string>();

            DataTable types;

            var connectionError = MetadataLoader.GetMetadata(connection, "DataTypes", out types, Logger);
            if (connectionError != null)
            {
                return connectionError;
            }

            // If multiple impala types maps to the same provider difference, we will keep the one with the lowest provider type
            var filteredTypes =
                from row in types.Rows.Cast<DataRow>().Where(row => row["ProviderDbType"] is DBNull == false)
                orderby (int) row["ProviderDbType"]
                select new {ProviderDbType = (int) row["ProviderDbType"], TypeName = row["TypeName"].ToString()};

            foreach (var type in filteredTypes)
            {
                if (dictionary.ContainsKey(type.ProviderDbType) == false)
                {
                    dictionary.Add(type.ProviderDbType, type.TypeName);
                }
            }

            return null;
        }

        /// <summary>
        /// Maps each column of a custom query's schema table to a DXP value type, first through the
        /// provider type code and then, when that code is not in the driver's metadata, through the
        /// column's .NET DataType. Mapped columns are added to the table with their Impala type
        /// name as the ExternalDataType attribute. Unmapped columns are all collected into one
        /// error message, so a single call reports every failing column.
        /// </summary>
        private static DataAdapterMethodError MapColumnsFromCustomQueryToDxp(OdbcConnection connection, MutableDataTableSchema table, DataTable schemaTable)
        {
            Dictionary<int, string> dictionary;
            var connectionError = GetProviderDatatypeMapping(connection, out dictionary);

            if (connectionError != null)
            {
                return connectionError;
            }

            var error = new StringBuilder();
            error.AppendLine(Resources.CustomQueryTypeMappingError);
            // The converter is initialised from the open connection before any column is
            // converted.
            var converter = new DefaultPrecisionConverter(Logger) as DatabaseTypeConverter;
            converter.InitNetMapping(connection);
            bool unknownTypeLogged = false;
            foreach (DataRow row in schemaTable.Rows)
            {
                var columnName = (string) row["ColumnName"];
                var dataType = (int) row["ProviderType"];
                // Precision and scale are passed to the converter with the type name, which is how
                // DECIMAL columns get their size.
                var numericPrecision = Convert.ToInt32(row["NumericPrecision"], CultureInfo.InvariantCulture);
                var numericScale = Convert.ToInt32(row["NumericScale"], CultureInfo.InvariantCulture);

                DataValueType valueType = null;
                string typeName;

                if (dictionary.TryGetValue(dataType, out typeName))
                {
                    var justinfo = new MetadataInfo(columnName, typeName, table.Name, numericPrecision, numericScale);
                    valueType = converter.Convert(justinfo);
                }
                else
                {
                    try
                    {
                        // Reading a column the schema table lacks throws ArgumentException, which
                        // is caught below and leaves the column unmapped.
                        var dataTypeValue = row["DataType"];

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat(CultureInfo.InvariantCulture,
                                               "Custom query column '{0}' in table '{1}' has provider type '{2}' which was not mapped. Trying to deduce type from DataType column ({3})",
                                               columnName, table.Name, dataType, dataTypeValue);
                        }

                        string deducedTypeName = null;

                        // DataType holds a System.Type, compared against each .NET type in turn; a
                        // type not listed, such as byte[], leaves the name null and the column
                        // unmapped.
                        if (typeof(string).Equals(dataTypeValue))
                        {
                            deducedTypeName = "STRING";
                        }
                        else if (typeof(long).Equals(dataTypeValue))
                        {
                            deducedTypeName = "BIGINT";
                        }
                        else if (typeof(int).Equals(dataTypeValue))
                        {
                            deducedTypeName = "INT";
                        }
                        else if (typeof(short).Equals(dataTypeValue))
                        {
                            deducedTypeName = "SMALLINT";
                        }
                        else if (typeof(byte).Equals(dataTypeValue))
                        {
                            deducedTypeName = "TINYINT";
                        }
                        else if (typeof(double).Equals(dataTypeValue))
                        {
                            deducedTypeName = "DOUBLE";
                        }
                        else if (typeof(float).Equals(dataTypeValue))
                        {
                            deducedTypeName = "FLOAT";
                        }
                        else if (typeof(bool).Equals(dataTypeValue))
                        {
                            deducedTypeName = "BOOLEAN";
                        }
                        else if (typeof(decimal).Equals(dataTypeValue))
                        {
                            deducedTypeName = "DECIMAL";
                        }
                        else if (typeof(DateTime).Equals(dataTypeValue))
                        {
                            deducedTypeName = "TIMESTAMP";
                        }

                        if (string.IsNullOrEmpty(deducedTypeName) == false)
                        {
                            typeName = deducedTypeName;
                            var justinfo = new MetadataInfo(columnName, typeName, table.Name, numericPrecision, numericScale);
                            valueType = converter.Convert(justinfo);

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat(CultureInfo.InvariantCulture,
                                                   "Missing provider type '{0}' with DataType '{1}' gets the external type '{2}' and value type '{3}'.",
                                                   dataType, dataTypeValue, typeName, valueType.TypeName);
                            }

                        }
                    }
                    catch (ArgumentException ex)
                    {
                        Logger.Warn("The schema table does not contain the DataType column. Not able to deduce type.", ex);
                        valueType = null;
                    }
                }

                // The loop goes on after an unmapped column so the error lists every one of them.
                if (valueType == null)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture,
                                       "Unable to map custom query column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.",
                                       columnName, table.Name, dataType);

                    unknownTypeLogged = true;
                    error.AppendFormat(CultureInfo.CurrentCulture, Resources.CustomQueryTypeMappingDetailedError, columnName, dataType).AppendLine();
                }
                else
                {
                    // typeName is either the provider's type name or the name deduced from the
                    // .NET type.
                    table.AddColumn(columnName, valueType).Attributes.Add("ExternalDataType", typeName);
                }
            }

            // If any column failed, the error is returned even though the mapped columns were
            // already added to the table.
            if (unknownTypeLogged)
            {
                return DataAdapterMethodError.CreateUnknownExternalError(error.ToString());
            }
            return null;
        }

        /// <summary>
        /// Table identities are cast to GenericTableIdentity and their names collected into a set,
        /// so a repeated name is inspected once. Failures of any DbException type become an
        /// external error; other exceptions are rethrown, replaced by OperationCanceledException
        /// when the token was cancelled.
        /// </summary>
        protected override DataAdapterMethodError GetSchemaCore(CancellationToken cancellationToken,
                                                                ReadOnlyCollection<TableIdentity> tableSelection,
                                                                out AdapterDataSchema adapterSchema)
        {
            var selectedTableNames = new HashSet<string>(tableSelection.Cast<GenericTableIdentity>().Select(t => t.Name));
            var schema = new MutableDataSchema();

            try
            {
                DataAdapterMethodError connectionError = CancellationHelper.Execute(cancellationToken,
                                                                                    () =>
                                                                                    this.GetSchemaCoreImpl(selectedTableNames,
                                                                                                           schema));
                if (connectionError != null)
                {
                    adapterSchema = null;
                    return connectionError;
                }

                adapterSchema = new AdapterDataSchema(schema.AsImmutable());
                return null;
            }
            catch (Exception e)
            {
                cancellationToken.ThrowIfCancellationRequested();

                Logger.Error("Failed to retrieve database schema.", e);

                if (e is DbException)
                {
                    adapterSchema = null;
                    return DataAdapterMethodError.CreateUnknownExternalError(e.Message);
                }

                throw;
            }
        }

        /// <summary>
        /// Opens the connection with Open rather than TryOpenConnection, so connection failures
        /// come out as exceptions handled in GetSchemaCore; it returns null on every path that does
        /// not throw. The type mapping was given the schema object and fills it with the selected
        /// tables.
        /// </summary>
        private DataAdapterMethodError GetSchemaCoreImpl(IEnumerable<string> selectedTableNames, MutableDataSchema schema)
        {
            var typeMapping = new DatabaseToDxpTypeMapping(Logger, schema, new DefaultPrecisionConverter(Logger));

            using (var connection = new OdbcConnection(this.ConnectionString))
            {
                connection.Open();

                // If a database is specified then use it to limit the scope of the metadata and schema inspection to objects in the database
                if (string.IsNullOrEmpty(this.adapter.Database) == false)
                {
                    using (OdbcCommand command = connection.CreateCommand())
                    {
                        // Backticks in the database name are doubled inside the quoted identifier,
                        // so a database named my`db becomes "use `my``db`".
                        command.CommandText = "use `" + this.adapter.Database.Replace("`", "``") + "`";
                        command.CommandTimeout = this.adapter.CommandTimeout;
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                    }
                }

                typeMapping.MapToDxpTypes(selectedTableNames.ToList(), connection, this.adapter.Database);
            }

            return null;
        }

        protected override DataAdapterMethodError ListTablesCore(CancellationToken cancellationToken,
                                                                 out ReadOnlyCollection<TableIdentity> tables)
        {
            var resultTables = new List<TableIdentity>();

            // Tables are collected into a local list and published only after a null result, so
            // tables stays null on error.
            DataAdapterMethodError connectionError = CancellationHelper.Execute(cancellationToken, () => this.ListTablesCoreImpl(resultTables));
            if (connectionError != null)
            {
                tables = null;
                return connectionError;
            }

            tables = resultTables.AsReadOnly();
            return null;
        }

        /// <summary>
        /// Reads the Tables and Views metadata, both restricted with the adapter's database as the
        /// second restriction value, merges the views into the table list and turns each TABLE_NAME
        /// into a table identity. ODBC errors are logged and returned as connection errors.
        /// </summary>
        private DataAdapterMethodError ListTablesCoreImpl(ICollection<TableIdentity> resultTables)
        {
            try
            {
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    var connectionError = TryOpenConnection(connection, this.adapter.ConnectionTimeout);
                    if (connectionError != null)
                    {
                        return connectionError;
                    }

                    DataTable tables;

                    connectionError = MetadataLoader.GetMetadata(connection, "Tables", new[] { null, this.adapter.Database }, out tables, Logger);
                    if (connectionError != null)
                    {
                        return connectionError;
                    }
                    DataTable views;
                    connectionError= MetadataLoader.GetMetadata(connection, "Views", new[] { null, this.adapter.Database }, out views, Logger);
                    if (connectionError != null)
                    {
                        return connectionError;
                    }
                    tables.Merge(views);
                    foreach (DataRow row in tables.Rows.Cast<DataRow>())
                    {
                        var tableName = (string) row["TABLE_NAME"];
                        resultTables.Add(new GenericTableIdentity(tableName));
                    }
                }
            }
            catch (OdbcException ex)
            {
                Logger.Error("Failed to retrieve list of tables.", ex);
                return CreateConnectionError(ex);
            }
            return null;
        }

        /// <summary>
        /// Relations between tables are not read from Impala; an empty list is returned and the
        /// call never fails.
        /// </summary>
        protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken,
                                                                        out List<TableRelation> tableRelations)
        {
            tableRelations = new List<TableRelation>();
            return null;
        }

        /// <summary>
        /// Runs the formatted query and streams every row into the SBDF writer in column order. A
        /// value writer is built per column from the driver's field type and the schema type at the
        /// same index, so columnRuntimeTypes needs an entry for each result column. Cancellation is
        /// checked after every row; ODBC errors become timeout or query errors,
        /// InvalidOperationException an external error, and anything else is rethrown.
        /// </summary>
        private DataAdapterMethodError QueryExecution(SqlQuery query, string queryString, IReadOnlyList<Type> columnRuntimeTypes,
                                                      StdfTableMetadata tableMetadata, QueryResultWriter resultWriter,
                                                      NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();

            try
            {
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    var connectionError = TryOpenConnection(connection, this.adapter.ConnectionTimeout);
                    if (connectionError != null)
                    {
                        return connectionError;
                    }
                    using (var command = connection.CreateCommand())
                    {
                        using (cancellationToken.Register(() => command.TryCancel(Logger)))
                        {
                            command.CommandType = CommandType.Text;
                            command.CommandTimeout = this.adapter.CommandTimeout;
                            command.CommandText = queryString;
                            using (var reader = command.ExecuteReader())
                            {
                                int rows = 0;

                                // Acquired only after the query has started returning, using the
                                // metadata computed from the untransformed query.
                                var writer = resultWriter.AcquireSbdfTableWriter(tableMetadata);
                                var columns = reader.FieldCount;

                                var valueWriters = new List<Action<object>>(columns);
                                // One buffer reused for every row; GetValues overwrites it in
                                // place.
                                object[] values = new Object[columns];

                                for (int i = 0; i < columns; i++)
                                {
                                    var runtimeColumnType = reader.GetFieldType(i);
                                    var schemaColumnType = columnRuntimeTypes[i];
                                    valueWriters.Add(CreateValueWriter(writer, runtimeColumnType, schemaColumnType));
                                }

                                while (reader.Read())
                                {
                                    rows++;
                                    reader.GetValues(values);
                                    for (int i = 0; i < columns; i++)
                                    {
                                        object value = values[i];
                                        // Handle NULL values.
                                        if (value is DBNull)
                                        {
                                            // Let's just add an NA to ensure the total number of values is accruate. Type is unimportant.
                                            writer.AddValue(StdfValueType.Int.InvalidValue);
                                            continue;
                                        }

                                        // Add the value of the current column to the table writer.
                                        valueWriters[i](value);
                                    }
                                    // Throws OperationCanceledException between rows, which the
                                    // general catch below rethrows.
                                    cancellationToken.ThrowIfCancellationRequested();
                                }

                                cancellationToken.ThrowIfCancellationRequested();

                                /* Dispose writer */
                                writer.Dispose();

                                stopwatch.Stop();

                                // These counts go to the tracker through the diagnostics object it
                                // passed in.
                                executionDiagnostics.NumberOfColumns = columns;
                                executionDiagnostics.RecordsReturned = rows;

                                if (Logger.IsDebugEnabled)
                                {
                                    Logger.DebugFormat(CultureInfo.InvariantCulture,
                                                       "Impala query completed in {0} ms. Retrieved {1} columns and {2} rows.",
                                                       stopwatch.ElapsedMilliseconds, columns, rows);
                                }

                                return null;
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
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query '{0}', generated from SQLQuery '{1}'", queryString, query), ex);
                }                
                // A timeout SQLSTATE from the driver is reported as a query timeout. Every other
                // ODBC error is reported as a generic external query error.
                if (ex.Errors.Cast<OdbcError>().Any(e => e.SQLState == "HYT00" || e.SQLState == "HYT01"))
                {
                    // Both the timeout error and the generic one carry the formatted Impala SQL,
                    // not the original query.
                    return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, queryString);
                }
                return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, queryString);
            }
            catch (InvalidOperationException ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Only the exception message is kept; the query text is not included.
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
            catch (Exception)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
        }
    }
}
