using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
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
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Oracle.Properties;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using AllowedImportModes = Elteno.Dxp.Data.Access.AllowedImportModes;
using Oracle.DataAccess.Client;
using Oracle.DataAccess.Types;
using ArgumentException = System.ArgumentException;
using DateTime = System.DateTime;
using Exception = System.Exception;
using Guid = System.Guid;
using IndexOutOfRangeException = System.IndexOutOfRangeException;
using InvalidOperationException = System.InvalidOperationException;
using OracleDbType = Oracle.DataAccess.Client.OracleDbType;
using OracleException = Oracle.DataAccess.Client.OracleException;
using OracleParameter = Oracle.DataAccess.Client.OracleParameter;
using TimeSpan = System.TimeSpan;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
    using DataRow = System.Data.DataRow;
    using DataTable = System.Data.DataTable;

    /// <summary>
    /// Oracle data adapter connection implementation.
    /// </summary>
    internal sealed class OracleAdapterConnection : DataAdapterConnection
    {
        #region Private fields & properties

        /// <summary>
        /// Attribute key that CreateAProcedure sets to "True" on procedure pseudo tables;
        /// IsStoredProcedure reads it to route a query to the procedure path, and
        /// GetAdapterSchemaInfoCoreImpl checks for it to decide whether any parameter metadata must
        /// be loaded at all.
        /// </summary>
        private const string IsStoredProcedureAttributeName = "IsStoredProcedure";
        /// <summary>
        /// One logger shared by all instances; many log calls are wrapped in IsDebugEnabled or
        /// IsTraceEnabled checks, so the strings they format are only built when that level is on.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OracleAdapterConnection));
        /// <summary>
        /// The owning adapter; its Settings are read on every connection string build and on every
        /// command for CommandTimeout and FetchSize, so setting changes apply to the next
        /// operation.
        /// </summary>
        private readonly OracleAdapter adapter;
        /// <summary>
        /// May be null; BuildConnectionString then uses external authentication and
        /// ExecuteQueryCommon reports the Windows identity name as the database user.
        /// </summary>
        private readonly AdapterCredentialsValue credentials;

        #endregion

        #region Type system mapping

        /// <summary>
        /// Used in OracleSqlQueryValidator.CastArgumentValidator
        /// </summary>
        internal static readonly IDictionary<DataValueType, string[]> TypeMappings =
            new Dictionary<DataValueType, string[]>
            {
                { DataValueType.String, new string[] { "varchar", "varchar2", "char", "nvarchar2", "nchar", "nrowid", "rowid" } },
                { DataValueType.Int, new string[] { "numeric" } },
                { DataValueType.Double, new string[] { "binary_double", "numeric" } },
                { DataValueType.Decimal, new string[] { "decimal" } },
                { DataValueType.DateTime, new string[] { "timestamp" } },
                { DataValueType.Date, new string[] { "date" } },
                { DataValueType.Float, new string[] { "binary_float", "numeric" } },
            };

        /// <summary>
        /// Matches a type name that is exactly TIMESTAMP with an optional parenthesised precision,
        /// ignoring case, e.g. "TIMESTAMP(6)"; the anchors make any longer name such as one with a
        /// time zone suffix fail. Used by GetDataValueType only after its exact-name switch has
        /// found no match.
        /// </summary>
        private static readonly Regex TimeStampRegex = new Regex(@"^TIMESTAMP(\(\d+\))?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Matches INTERVAL DAY TO SECOND with optional precisions on either part, e.g. "INTERVAL
        /// DAY(2) TO SECOND(6)", ignoring case; GetDataValueType maps a match to
        /// DataValueType.TimeSpan.
        /// </summary>
        private static readonly Regex IntervalDayToSecondRegex = new Regex(@"^INTERVAL DAY(\(\d+\))? TO SECOND(\(\d+\))?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Dictionary literal of Oracle provider type to Elteno type mappings loaded from the DataTypeMappings.txt file.
        /// </summary>
        private static readonly IDictionary<int, string> ProviderTypeToDataTypeMappings = LoadDataTypeMappings();

        #endregion

        #region Construction & destruction

        /// <summary>
        /// Only stores references; no connection is opened until one of the operations runs, and
        /// each operation opens and disposes its own connection.
        /// </summary>
        public OracleAdapterConnection(OracleAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
            : base(executionContext)
        {
            this.adapter = adapter;
            this.credentials = credentials;
        }

        #endregion

        #region Connection string

        /// <summary>
        /// Rebuilt on every read from the current credentials and adapter settings instead of being
        /// cached, so every operation uses the settings as they are at that moment.
        /// </summary>
        private string ConnectionString
        {
            get
            {
                return BuildConnectionString(this.credentials, this.adapter.Settings);
            }
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Validates the connection by attempting to log into the server.
        /// An exception will be thrown if it fails.
        /// </summary>
        public static DataAdapterMethodError TestConnection(AdapterCredentialsValue credentials, OracleConnectionSettings settings)
        {
            // Static so a connection can be tested before an instance exists; it uses the
            // credentials and settings passed in rather than any adapter's own settings.
            string connectionString = BuildConnectionString(credentials, settings);
            try
            {
                // Disposing the connection at the end of the using block hands the session back to
                // the pool that BuildConnectionString turns on.
                using (OracleConnection connection = new OracleConnection(connectionString))
                {
                    // Open failures come back already classified as login, host or unknown
                    // connection errors by TryOpenConnection, and are passed through unchanged.
                    DataAdapterMethodError error = TryOpenConnection(connection);

                    if (error != null)
                    {
                        return error;
                    }

                    // The server version string is only available after a successful Open, so the
                    // version check must come second; servers older than 11.1 are rejected here.
                    return CheckServerVersion(connection.ServerVersion);
                }
            }
            catch (OracleException ex)
            {
                // Catches Oracle errors raised outside Open, which TryOpenConnection does not see,
                // such as while reading ServerVersion or disposing; any other exception type
                // propagates to the caller.
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Transformation used by the validator and the executor.
        /// Returns null if the query cannot be transformed.
        /// </summary>
        internal static SqlQuery Transform(SqlQuery query)
        {
            // Runs the query through a fixed chain of rewrites, each taking the previous result;
            // validation and execution both call this, so a change here alters what is checked and
            // what is sent to the server alike.
            SqlQuery transformedQuery;

            // TryTransform is asked for no transformation types and reports back the ones it could
            // not apply; any nonzero report makes the method return null, which ExecuteTextQuery
            // turns into a query transformation error.
            AdapterSpecificTransformations.Types transformations = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.None, out transformedQuery);
            if (transformations != AdapterSpecificTransformations.Types.None)
            {
                Logger.ErrorFormat("Unable to apply the {0} transformation to the supplied query.", transformations);
                return null;
            }

            // From here on each step replaces transformedQuery with its own output, and every step
            // after it sees only that result, so reordering the calls changes the query that
            // reaches later steps.
            transformedQuery = ExternalTypePropagation.Execute(transformedQuery);
            // Every stage is logged at debug level with its full query text, so a wrong final
            // query can be traced back to the step that introduced the change.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Oracle - Query after external type propagation '{0}'", transformedQuery);
            }

            transformedQuery = OracleSqlQueryTransformer.Transform(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Oracle - Query after OracleSqlQueryTransformer.Transform '{0}'", transformedQuery);
            }

            transformedQuery = UnnestSqlQueryTransformation.Unnest(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Oracle - Query after unnest transformation '{0}'", transformedQuery);
            }

            transformedQuery = BooleanExpressionConversions.Transform(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Oracle - Query after Boolean Expression Conversions '{0}'", transformedQuery);
            }

            transformedQuery = SqlQuerySimplifier.Simplify(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Oracle - after query simplification transform '{0}'", transformedQuery);
            }

            // Runs after simplification and before constant folding, so it works on the simplified
            // query and its output is folded together with the rest.
            transformedQuery = TopToRowNumTransformation.Execute(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Oracle - Query after top to row num transformation '{0}'", transformedQuery);
            }

            transformedQuery = ConstantFoldingAndPropagation.Execute(transformedQuery);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture,
                    "Oracle - Query after constant folding and propagation transformation '{0}'", transformedQuery);
            }

            IDictionary<string, string> idMap;
            // The final rewrite, called with a bound of 30; its output is what the validator and
            // OracleSqlQueryFormatter receive.
            transformedQuery = LimitIdentifierNameLengths.Transform(transformedQuery, 30, out idMap);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture,
                    "Oracle - after limit identifier name length transformation '{0}'",
                    transformedQuery);
            }

            return transformedQuery;
        }

        #endregion

        #region Connection & connection string handling

        /// <summary>
        /// Builds an Oracle connection string from the credentials and per-adapter settings; called
        /// per operation through the ConnectionString property and directly by TestConnection.
        /// </summary>
        internal static string BuildConnectionString(AdapterCredentialsValue credentials, OracleConnectionSettings oracleConnectionSettings)
        {
            OracleConnectionStringBuilder builder = new OracleConnectionStringBuilder
            {
                DataSource = oracleConnectionSettings.DataSource
            };

            if (credentials == null)
            {
                // A user id of "/" with no password asks Oracle for external, operating-system
                // authentication, which is the mode used when no credentials are given.
                builder.UserID = "/"; //External authentication
            }
            else
            {
                builder.UserID = credentials.Username;
                // A null password is replaced by an empty string, so the builder's Password is
                // always assigned when credentials exist.
                if (credentials.Password != null)
                {
                    builder.Password = credentials.Password;
                }
                else
                {
                    builder.Password = string.Empty;
                }
            }

            // The comparison is made on the upper-cased id, so "sys" or "Sys" also connects with
            // the SYSDBA privilege; the "/" id for external authentication never matches.
            if (builder.UserID.ToUpperInvariant() == "SYS")
            {
                builder.DBAPrivilege = "SYSDBA";
            }

            // Performance settings 
            builder.Pooling = true;
            // Pooling with a minimum of five sessions lets the many short-lived OracleConnection
            // objects created by this class reuse physical sessions instead of logging in each
            // time.
            builder.MinPoolSize = 5;

            // The remaining pool, high-availability, statement cache, proxy and timeout values are
            // copied straight from the settings without any checks or defaults.
            builder.ConnectionLifeTime = oracleConnectionSettings.ConnectionLifetime;
            builder.HAEvents = oracleConnectionSettings.HAEvents;
            builder.LoadBalancing = oracleConnectionSettings.LoadBalancing;
            builder.StatementCachePurge = oracleConnectionSettings.StatementCachePurge;
            builder.StatementCacheSize = oracleConnectionSettings.StatementCacheSize;
            builder.ProxyUserId = oracleConnectionSettings.ProxyUserId;
            builder.ProxyPassword = oracleConnectionSettings.ProxyPassword;
            builder.ConnectionTimeout = oracleConnectionSettings.ConnectionTimeout;

            // The builder's string form is the connection string handed to each new
            // OracleConnection.
            return builder.ToString();
        }

        #endregion

        #region Implementation of abstract DataAdapterConnection

        /// <see cref="DataAdapterConnection.GetTablesCore"/>
        protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            // The list is filled inside the cancellable call and only published if no error came
            // back, so callers never see a partly built list.
            List<TableIdentifier> tablesBuilder = new List<TableIdentifier>();
            // CancellationHelper runs GetTablesCoreImpl under the token and returns its error, if
            // any.
            var error = CancellationHelper.Execute(cancellationToken, () => this.GetTablesCoreImpl(tablesBuilder));

            if (error != null)
            {
                tables = null;
                return error;
            }

            // Wraps the filled list read-only; on error the out value is null rather than empty.
            tables = tablesBuilder.AsReadOnly();
            return null;
        }

        /// <summary>
        /// Lists tables, views and usable stored procedures in two queries: the embedded
        /// ListTables.sql returns all objects, then ALL_ARGUMENTS is read for the procedures only,
        /// and a procedure is kept only if every argument passes the direction and type rules
        /// below.
        /// </summary>
        private DataAdapterMethodError GetTablesCoreImpl(ICollection<TableIdentifier> tablesBuilder)
        {
            try
            {
                // Times the whole listing for the debug summary at the end; sw2 and sw3 time the
                // two queries separately.
                Stopwatch sw = Stopwatch.StartNew();
                using (OracleConnection connection = new OracleConnection(this.ConnectionString))
                {
                    DataAdapterMethodError error = TryOpenConnection(connection);
                    if (error != null)
                    {
                        return error;
                    }

                    // One dictionary instance shared by every procedure identifier; marking them
                    // with SupportsCustomDefinition is what later sends them to CreateAProcedure
                    // instead of CreateASchemaTable.
                    var procedureAttributes = new Dictionary<string, string>
                    {
                        {"SupportsCustomDefinition", bool.TrueString}
                    };

                    // Keyed by the owner#name unique name, which is also built from the OWNER and
                    // OBJECT_NAME of each argument row, so argument rows can be matched back to
                    // their procedure.
                    Dictionary<string, TableIdentifier> procedures = new Dictionary<string, TableIdentifier>();

                    var sw2 = Stopwatch.StartNew();
                    using (OracleCommand listTablesCommand = connection.CreateCommand())
                    {
                        listTablesCommand.CommandTimeout = this.adapter.Settings.CommandTimeout;
                        listTablesCommand.FetchSize = this.adapter.Settings.FetchSize;
                        listTablesCommand.CommandType = CommandType.Text;
                        // Column 0 of the result is the owner and may be null, column 1 the object
                        // name, column 2 the object type.
                        listTablesCommand.CommandText = GetListTablesSql();

                        Logger.Debug("Prepared to execute Oracle command with 'ListTablesSql'.");

                        using (OracleDataReader listTablesReader = listTablesCommand.ExecuteReader())
                        {
                            while (listTablesReader.Read())
                            {
                                // Only objects of type "PROCEDURE" are held back for argument
                                // checking; every other object type is added to the result at
                                // once.
                                if ((string)listTablesReader[2] == "PROCEDURE")
                                {
                                    // A DBNull owner becomes an empty string, so the unique name
                                    // starts with '#', e.g. owner null and name "P" gives "#P".
                                    var id = CreateTableIdentifier((listTablesReader[0] is DBNull) ? String.Empty : (string)listTablesReader[0], (string)listTablesReader[1], procedureAttributes);
                                    procedures.Add(id.Name, id);
                                }
                                else
                                {
                                    tablesBuilder.Add(CreateTableIdentifier((listTablesReader[0] is DBNull) ? String.Empty : (string)listTablesReader[0], (string)listTablesReader[1]));
                                }
                            }
                        }
                    }
                    sw2.Stop();

                    Logger.DebugFormat("GetTablesCore: 'ListTablesSql' took {0} ms to return {1} tables and {2} procedures", sw2.ElapsedMilliseconds, tablesBuilder.Count, procedures.Count);

                    // Determine which of the listed procedures have only supported arguments and add those to tablesBuilder
                    
                    if (procedures.Any())
                    {
                        var sw3 = Stopwatch.StartNew();

                        // Tracks procedures with at least one unsupported argument
                        HashSet<string> unsupportedProcedures = new HashSet<string>();

                        // Tracks procedures with at least one supported argument
                        HashSet<string> supportedProcedures = new HashSet<string>();

                        using (OracleCommand listProcedureArgumentsCommand = connection.CreateCommand())
                        {
                            listProcedureArgumentsCommand.CommandTimeout = this.adapter.Settings.CommandTimeout;
                            listProcedureArgumentsCommand.FetchSize = this.adapter.Settings.FetchSize;
                            listProcedureArgumentsCommand.CommandType = CommandType.Text;
                            // Binding by name makes Oracle match the :pN placeholders in the text
                            // to parameters by name rather than by position.
                            listProcedureArgumentsCommand.BindByName = true;

                            // Reduce the number of rows that we have to process 
                            Dictionary<string, HashSet<string>> displayGroup2displayTableMap = new Dictionary<string, HashSet<string>>();
                            foreach (TableIdentifier id in procedures.Values)
                            {
                                HashSet<string> displayTables;
                                if (!displayGroup2displayTableMap.TryGetValue(id.DisplayGroup, out displayTables))
                                {
                                    displayTables = new HashSet<string>();
                                    displayGroup2displayTableMap[id.DisplayGroup] = displayTables;
                                }
                                displayTables.Add(id.DisplayName);
                            }

                            string whereClause = null;
                            int parameterCount = 0;
                            foreach (var kvp in displayGroup2displayTableMap)
                            {
                                // One counter numbers all placeholders across all owners; e.g.
                                // owner A with procedures X and Y and owner B with Z give
                                // (OWNER=:p0 AND OBJECT_NAME IN (:p1,:p2)) OR (OWNER=:p3 AND
                                // OBJECT_NAME IN (:p4)).
                                string ownerParameter = "p" + parameterCount++.ToString(CultureInfo.InvariantCulture);
                                // Owner and procedure names are bound as Varchar2 parameter
                                // values; only placeholder names appear in the SQL text.
                                listProcedureArgumentsCommand.Parameters.Add(new OracleParameter(ownerParameter, OracleDbType.Varchar2) { Value = kvp.Key });

                                var sb = new StringBuilder();
                                bool first = true;
                                foreach (string displayTable in kvp.Value)
                                {
                                    if (first)
                                    {
                                        first = false;
                                    }
                                    else
                                    {
                                        sb.Append(',');
                                    }
                                    string tableParameter = "p" + parameterCount++.ToString(CultureInfo.InvariantCulture);
                                    listProcedureArgumentsCommand.Parameters.Add(new OracleParameter(tableParameter, OracleDbType.Varchar2) { Value = displayTable });
                                    sb.Append(':').Append(tableParameter);
                                }
                                var sub = String.Format(CultureInfo.CurrentCulture, "(OWNER=:{0} AND OBJECT_NAME IN ({1}))", ownerParameter, sb);
                                // The first group starts the clause and each later group is joined
                                // with OR; because procedures is not empty here, at least one
                                // group exists and whereClause is not null.
                                whereClause = whereClause == null ? sub : whereClause + " OR " + sub;
                            }

                            // Each row returned is one argument of one listed procedure: owner,
                            // procedure name, data type and direction.
                            listProcedureArgumentsCommand.CommandText = string.Format(CultureInfo.InvariantCulture, "SELECT OWNER, OBJECT_NAME, DATA_TYPE, IN_OUT FROM ALL_ARGUMENTS WHERE {0}", whereClause);

                            Logger.DebugFormat("Prepared Oracle command to retrieve all procedure arguments. Command text: {0}", listProcedureArgumentsCommand.CommandText);

                            using (OracleDataReader reader = listProcedureArgumentsCommand.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    string owner = reader[0] as string;
                                    string object_name = reader[1] as string;
                                    // Rebuilt from OWNER and OBJECT_NAME exactly as the keys of
                                    // procedures were, so an argument row maps to the same key as
                                    // its procedure.
                                    string unfiltered_name = CreateInvariantUniqueName(owner, object_name);
                                    // Once a procedure has one unsupported argument its later rows
                                    // are skipped; an empty name is also skipped, which happens
                                    // only when both owner and name are null.
                                    if (String.IsNullOrEmpty(unfiltered_name) || unsupportedProcedures.Contains(unfiltered_name))
                                    {
                                        // Skip, already known not to be supported
                                        Logger.Trace("Procedure name empty or procedure already declared unsupported.");
                                    }
                                    else
                                    {
                                        string data_type = reader[2] as string;
                                        string in_out = reader[3] as string;
                                        // An argument row with no data type or no direction marks
                                        // the whole procedure unsupported.
                                        if (data_type == null || in_out == null)
                                        {
                                            Logger.TraceFormat("The procedure '{0}' is not supported. Reason: an argument with data type '{1}' and  direction '{2}' was found.", unfiltered_name, data_type, in_out);
                                            unsupportedProcedures.Add(unfiltered_name);
                                        }
                                        else
                                        {
                                            // Rules: IN and IN/OUT arguments must not be REF
                                            // CURSOR, and OUT arguments must be REF CURSOR; e.g.
                                            // (p_id IN NUMBER, p_rc OUT REF CURSOR) is accepted,
                                            // while an OUT NUMBER argument rejects the procedure.
                                            bool isRefCursor = data_type == "REF CURSOR";
                                            switch (in_out)
                                            {
                                                case "IN": case "IN/OUT":
                                                    if (isRefCursor)
                                                    {
                                                        Logger.TraceFormat("The procedure '{0}' is not supported. Reason: an argument with data type 'REF CURSOR' and  direction '{1}' was found.", unfiltered_name, in_out);
                                                        unsupportedProcedures.Add(unfiltered_name);
                                                    }
                                                    else
                                                    {
                                                        Logger.TraceFormat("Found an argument with data type '{0}' and direction '{1}' for procedure '{2}'.", data_type, in_out, unfiltered_name);
                                                        supportedProcedures.Add(unfiltered_name);
                                                    }
                                                    break;
                                                case "OUT":
                                                    if (isRefCursor)
                                                    {
                                                        // An OUT REF CURSOR marks the procedure only as
                                                        // initially supported; a bad argument seen later
                                                        // still removes it through the set subtraction
                                                        // below.
                                                        Logger.TraceFormat("The procedure '{0}' is initially supported.", unfiltered_name);
                                                        supportedProcedures.Add(unfiltered_name);
                                                    }
                                                    else
                                                    {
                                                        Logger.TraceFormat("The procedure '{0}' is not supported. Reason: an argument with data type which is not 'REF CURSOR' and  direction 'OUT' was found.", unfiltered_name);
                                                        unsupportedProcedures.Add(unfiltered_name);
                                                    }
                                                    break;
                                                default:
                                                    // Any other direction text throws ArgumentException,
                                                    // which the OracleException handler below does not
                                                    // catch, so it leaves GetTablesCore as an exception
                                                    // rather than an error value.
                                                    throw new ArgumentException("Unknown switch: " + in_out);
                                            }
                                        }
                                        
                                    }
                                }
                            }

                            // Make the set of supported procedures reliable, by ignoring any procedures that received suspect reporting.
                            supportedProcedures.ExceptWith(unsupportedProcedures);

                            // Add the supportedProcedures
                            foreach (var supportedProcedure in supportedProcedures)
                            {
                                // supportedProcedures has already had every unsupported name
                                // removed, so a procedure with one bad argument is dropped even if
                                // its other arguments passed; procedures with no argument rows at
                                // all are never added.
                                tablesBuilder.Add(procedures[supportedProcedure]);
                            }
                        }

                        sw3.Stop();

                        Logger.DebugFormat("GetTablesCore: Determining supported procedures took {0} ms. Total supported procedures: {1}.", sw3.ElapsedMilliseconds, supportedProcedures.Count);
                    }
                }

                // The total covers the connection open, both queries and the filtering.
                sw.Stop();
                Logger.DebugFormat("GetTablesCore took {0} ms to return {1} entries.", sw.ElapsedMilliseconds, tablesBuilder.Count);
                return null;
            }
            catch (OracleException ex)
            {
                // Only Oracle errors become an error value; resource loading failures from
                // LoadResource and the ArgumentException above propagate.
                Logger.Info("Failed to list tables.", ex);
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <see cref="DataAdapterConnection.ValidateCustomQueryCore"/>
        protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters, out DataTableSchema schema)
        {
            // Stays null on every error path; it is only assigned when all result columns could be
            // mapped.
            schema = null;

            // Wraps the user query as a derived table aliased with the given name and a false
            // filter, so the server describes the columns without returning rows; e.g. query
            // "SELECT a FROM t" named "Q" becomes "SELECT * FROM (SELECT a FROM t) Q WHERE 1 = 0".
            var q = String.Format("SELECT * FROM ({0}) {1} WHERE 1 = 0", query, name);

            string parameterizedQuery;
            IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters;
            // Rewrites each ?name reference into :name and collects the parameters in order of
            // use; a name not found in parameters fails here before any connection is opened.
            DataAdapterMethodError parameterMappingError = MapAndValidateParameters(q, parameters, out parameterizedQuery, out usedParameters);

            if (parameterMappingError != null)
            {
                return parameterMappingError;
            }

            try
            {
                if(Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Running Oracle custom query validation: {0}", parameterizedQuery);
                    Logger.Debug("Parameters:");
                    // Logs every declared parameter with only its first value, or "Null value"
                    // when it has none, not only the ones the query uses.
                    foreach (KeyValuePair<string, SqlParameterValue> sqlParameterValue in parameters)
                    {
                        object firstParameterValue = sqlParameterValue.Value.Values.FirstOrDefault();
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "Name = '{0}; Value = '{1}'", sqlParameterValue.Key, firstParameterValue ?? "Null value");
                    }
                }

                using (OracleConnection connection = new OracleConnection(this.ConnectionString))
                {
                    DataAdapterMethodError openConnectionError = TryOpenConnection(connection);

                    if (openConnectionError != null)
                    {
                        return openConnectionError;
                    }

                    var sw = Stopwatch.StartNew();

                    // Registering command.Cancel on the token lets cancellation interrupt a
                    // running command; disposing the registration at the end of the block stops a
                    // late cancel from touching a disposed command.
                    using (OracleCommand command = connection.CreateCommand())
                    using (cancellationToken.Register(command.Cancel))
                    {
                        command.CommandTimeout = this.adapter.Settings.CommandTimeout;
                        command.FetchSize = this.adapter.Settings.FetchSize;

                        // Also sets CommandText to the parameterized query; a declared parameter
                        // with no value or a type that cannot be mapped to an Oracle type returns
                        // an error before execution.
                        DataAdapterMethodError parameterAssignmentError = AssignParameterValues(command, parameterizedQuery, usedParameters);

                        if (parameterAssignmentError != null)
                        {
                            return parameterAssignmentError;
                        }

                        using (OracleDataReader reader = command.ExecuteReader())
                        {
                            // The custom query name is used as both the table name and its display
                            // name.
                            MutableDataTableSchema temp = new MutableDataTableSchema(name, name);
                            
                            // The schema table describes each result column, including its
                            // provider type id, which is what MapColumnsFromCustomQueryToDxp
                            // reads.
                            var schemaTable = reader.GetSchemaTable();
                            DataAdapterMethodError mapError = MapColumnsFromCustomQueryToDxp(temp, schemaTable);

                            if (mapError != null)
                            {
                                return mapError;
                            }

                            // Converted to the immutable form only after every column mapped; a
                            // single unmapped provider type fails the whole validation.
                            schema = temp.AsImmutable();
                            sw.Stop();

                            if (Logger.IsDebugEnabled)
                            {
                                // The reported column count is the reader's FieldCount, which can
                                // exceed the schema's columns when some were dropped as
                                // unsupported or duplicate.
                                Logger.DebugFormat(CultureInfo.InvariantCulture, "Oracle custom query validation completed in {0} ms. Retrieved {1} columns.", sw.ElapsedMilliseconds, reader.FieldCount);
                            }
                        }
                    }
                }
            }
            catch (OracleException ex)
            {
                // Checked first so a failure caused by the registered command.Cancel surfaces as
                // OperationCanceledException rather than as a query error.
                cancellationToken.ThrowIfCancellationRequested();
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute valid query: {0}", query), ex);
                }
                // ORA-00054 and ORA-12170 become timeout errors; every other Oracle error number
                // becomes an unknown external query error carrying the original, unwrapped query
                // text.
                switch (ex.Number)
                {
                    //ORA-00054: resource busy and acquire with NOWAIT specified 
                    case 54: 
                    //ORA-12170: TNS:Connect timeout occurred 
                    case 12170:
                        return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, query);
                    default:
                        return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
                }
            }
            catch (Exception)
            {
                // Non-Oracle exceptions are rethrown unchanged, after the same cancellation check
                // turns a cancelled run into OperationCanceledException.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }

            return null;
        }

        /// <see cref="DataAdapterConnection.ExecuteQueryCore"/>
        protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
        {
            // One connection serves the whole query; it is opened here and disposed when the
            // chosen path returns.
            using (OracleConnection connection = new OracleConnection(this.ConnectionString))
            {
                DataAdapterMethodError connectionError = TryOpenConnection(connection);
                if (connectionError != null)
                {
                    return connectionError;
                }

                // Queries whose FROM table carries IsStoredProcedure = true call the procedure;
                // all others are transformed and run as SQL text.
                if (IsStoredProcedure(query, schema))
                {
                    return ExecuteStoredProcedureQuery(query, schema, resultWriter, logContext, connection, cancellationToken);
                }
                else
                {
                    return ExecuteTextQuery(query, schema, resultWriter, logContext, connection, cancellationToken);
                }
            }
        }

        /// <see cref="DataAdapterConnection.GetTableSchemasCore"/>
        protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            // The impl adds tables to this schema; only the table list is returned, and relations
            // are left for GetTableRelationsCore.
            MutableDataSchema schema = new MutableDataSchema();

            DataAdapterMethodError error = CancellationHelper.Execute(cancellationToken, () => this.GetTableSchemasCoreImpl(tables, schema));

            if (error != null)
            {
                tableSchemas = null;
                return error;
            }

            // Returns the immutable copy of every table added to the schema.
            tableSchemas = schema.AsImmutable().Tables.ToList();
            return null;
        }

        /// <see cref="DataAdapterConnection.GetTableRelationsCore"/>
        protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive, out IReadOnlyList<DataRelationSchema> relations)
        {
            // A separate schema is built for relations; its tables are filled as a side effect and
            // only the relations are returned.
            MutableDataSchema schema = new MutableDataSchema();

            DataAdapterMethodError error = CancellationHelper.Execute(cancellationToken, () => this.GetTableRelationsCoreImpl(tables, recursive, schema));
            
            if (error != null)
            {
                relations = null;
                return error;
            }

            // Returns only relations; tables loaded while following keys are not part of the
            // result.
            relations = schema.AsImmutable().Relations.ToList();
            return null;
        }

        /// <see cref="DataAdapterConnection.GetCompleteTableSchemaCore"/>
        protected override DataAdapterMethodError GetCompleteTableSchemaCore(CancellationToken cancellationToken, DataTableSchema partialSchema, out DataTableSchema schema)
        {
            // The partial schema is copied into mutable form and the impl adds the procedure's
            // result columns to that copy.
            MutableDataTableSchema mutableSchema = partialSchema.AsMutable();
            DataAdapterMethodError error = CancellationHelper.Execute(cancellationToken,
                () => this.GetCompleteTableSchemaCoreImpl(mutableSchema, cancellationToken));

            if (error != null)
            {
                schema = null;
                return error;
            }

            schema = mutableSchema.AsImmutable();
            return null;
        }

        /// <see cref="DataAdapterConnection.GetAdapterSchemaInfoCore"/>
        protected override DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken, DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
        {
            // The impl stores per-procedure parameter lists in this object; when no stored
            // procedures are in the schema it stays empty and no connection is opened.
            OracleAdapterSchemaInfo schemaInfo = new OracleAdapterSchemaInfo();

            var error = CancellationHelper.Execute(cancellationToken, () =>
                    GetAdapterSchemaInfoCoreImpl(dataSchema, schemaInfo));

            if (error != null)
            {
                adapterSchemaInfo = null;
                return error;
            }

            adapterSchemaInfo = schemaInfo;
            return null;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Decides the execution path; anything other than a plain table name in FROM, such as a
        /// join or subquery, is never treated as a procedure.
        /// </summary>
        private static bool IsStoredProcedure(SqlQuery query, AdapterDataSchema schema)
        {
            SqlTableNameReference tableReference = query.FromClause.TableReference as SqlTableNameReference;
            if (tableReference == null)
            {
                return false;
            }
            string isProcedure;
            // The table is found by the referenced name; a missing attribute means false, and a
            // present one is read with bool.Parse, so "True" or "true" count as true and any
            // non-Boolean text throws FormatException.
            return schema.DataSchema.Tables[tableReference.TableName.Name].Attributes.TryGetValue(IsStoredProcedureAttributeName, out isProcedure) && bool.Parse(isProcedure);
        }

        /// <summary>
        /// Maps query parameters in the form "?&lt;name&gt;" to named query parameters, ":&lt;name&gt;". Parameters used in the returned, usedParameters, in the order they are used. Later, when executing the query, any known value for the named parameters will be used.
        /// </summary>
        /// <param name="query">The query string to parse.</param>
        /// <param name="parameters">The query parameters to be used.</param>
        /// <param name="errors">List of missing parameters.</param>
        /// <param name="usedParameters">The parameters that were used in the provided query. Note that duplicates may exist.</param>
        /// <returns>The query where all instances of "?&lt;name&gt;" has been replaced with ":&lt;name&gt;".</returns>
        private static string MapAndValidateParameters(string query, SqlParameterCollection parameters, ICollection<string> errors, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters)
        {
            // Collects the parameters in the order their references appear in the query; the same
            // list is exposed as usedParameters.
            List<KeyValuePair<string, SqlParameterValue>> temp = new List<KeyValuePair<string, SqlParameterValue>>();
            int counter = 0;

            // Called by Regex.Replace once per match, so the counter and temp advance in text
            // order.
            MatchEvaluator matcher = match =>
            {
                // The match always starts with '?', so dropping the first character leaves the
                // name with any dotted parts, e.g. "?region.code" gives "region.code".
                string name = match.Value.Substring(1); //Strip ?
                SqlParameterValue parameter;
                if (!parameters.TryGetValue(name, out parameter))
                {
                    // Names missing from parameters are recorded as errors but still added to temp
                    // with a null value, so the list keeps one entry per reference.
                    errors.Add(name);
                }
                // The key carries a running suffix so repeated references stay separate entries;
                // e.g. "?a, ?b, ?a" produce keys a0, b1 and a2.
                temp.Add(new KeyValuePair<string, SqlParameterValue>(name + counter++.ToString(), parameter));
                return ":" + match.Value.Substring(1); //Replace ? with :
            };

            if (Logger.IsDebugEnabled && temp.Count != parameters.Count)
            {
                Dictionary<string, SqlParameterValue> t = temp.ToDictionary(key => key.Key, value => value.Value);
                IEnumerable<string> keys = parameters.Select(key => key.Key).Except(t.Select(key => key.Key));
                string param = string.Join(", ", keys);
                Logger.DebugFormat(CultureInfo.InvariantCulture, "The following explicitly declared parameter(s) '{0}' did not map to any parameter(s) in the supplied query '{1}'", param, query);
            }

            // Assigned before Replace runs; since it refers to the same list that the matcher
            // fills, it is complete by the time the method returns.
            usedParameters = temp;
            // The pattern needs '?' followed by a letter, then letters, digits or underscores,
            // optionally repeated after dots, ignoring case; e.g. "?x1_y.z" becomes ":x1_y.z",
            // while "?1x" is left as is because a digit cannot come first.
            return Regex.Replace(query, @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*", matcher, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Adds command parameters, taking care to map between engine supported database parameter types and .NET runtime types.
        /// This method adds a separate command parameter per value when calling a value list function. This would make it easier to bind values independent of database backend upon execution.
        /// </summary>
        /// <param name="command">The Oracle command to add parameters to.</param>
        /// <param name="parameters">The command parameters and their values.</param>
        /// <param name="errors">List of parameters with undefined type.</param>
        private static void AssignParameterValues(DbCommand command, Dictionary<string, SqlConstantValue> parameters, ICollection<KeyValuePair<string, SqlConstantValue>> errors)
        {
            // Both lists only feed the debug summary at the end and are filled only when debug
            // logging is on.
            List<string> addedParameters = new List<string>();
            List<string> unableToAddParameters = new List<string>();

            foreach (KeyValuePair<string, SqlConstantValue> kvp in parameters)
            {
                //Map runtime types (language independent Elteno types) and actual known value types to an Oracle command type.
                //Ignore null values as the type is unknown. They can thus be mapped them later, if and when needed, during query execution.
                DataValueType type = kvp.Value.ExpectedType;
                ExternalTypeInfo externalType = kvp.Value.ExpectedExternalTypeInfo;

                OracleDbType oracleType;
                // Mapping chain: Int to Int32, Long to Int64, Bool to Int16, DateTime to
                // TimeStamp, Date to Date and Decimal to Decimal; String, Binary, Double and Float
                // also look at the external type name.
                if (DataValueType.Int.Equals(type))
                {
                    oracleType = OracleDbType.Int32;
                }
                else if (DataValueType.String.Equals(type))
                {
                    // Strings with no external type bind as NVarchar2; known names are compared
                    // upper-cased, and any unknown name falls back to Varchar2.
                    if (externalType == null)
                    {
                        oracleType = OracleDbType.NVarchar2;
                    }
                    else
                    {
                        switch (externalType.TypeName.ToUpperInvariant())
                        {
                            case "CHAR":
                                oracleType = OracleDbType.Char;
                                break;
                            case "NCHAR":
                                oracleType = OracleDbType.NChar;
                                break;
                            case "VARCHAR2":
                                oracleType = OracleDbType.Varchar2;
                                break;
                            case "NVARCHAR2":
                                oracleType = OracleDbType.NVarchar2;
                                break;
                            case "CLOB":
                                oracleType = OracleDbType.Clob;
                                break;
                            case "NCLOB":
                                oracleType = OracleDbType.NClob;
                                break;
                            case "LONG":
                                oracleType = OracleDbType.Long;
                                break;
                            default:
                                oracleType = OracleDbType.Varchar2;
                                break;
                        }
                    }
                }
                else if (DataValueType.Binary.Equals(type))
                {
                    // Binary values with no external type, or with an unknown one, bind as Raw;
                    // LOB, LONG and BFILE names get their matching Oracle types.
                    if (externalType == null)
                    {
                        oracleType = OracleDbType.Raw;
                    }
                    else
                    {
                        switch (externalType.TypeName.ToUpperInvariant())
                        {
                            case "BFILE":
                                oracleType = OracleDbType.BFile;
                                break;
                            case "BLOB":
                                oracleType = OracleDbType.Blob;
                                break;
                            case "CLOB":
                                oracleType = OracleDbType.Clob;
                                break;
                            case "NCLOB":
                                oracleType = OracleDbType.NClob;
                                break;
                            case "LONG":
                                oracleType = OracleDbType.Long;
                                break;
                            case "LONG RAW":
                                oracleType = OracleDbType.LongRaw;
                                break;
                            case "RAW":
                                oracleType = OracleDbType.Raw;
                                break;
                            default:
                                oracleType = OracleDbType.Raw;
                                break;
                        }
                    }
                }
                else if (DataValueType.Long.Equals(type))
                {
                    oracleType = OracleDbType.Int64;
                }
                else if (DataValueType.Bool.Equals(type))
                {
                    // Booleans are bound as a small integer, not a Boolean type, so the value
                    // reaches Oracle as a number.
                    oracleType = OracleDbType.Int16;
                }
                else if (DataValueType.DateTime.Equals(type))
                {
                    oracleType = OracleDbType.TimeStamp;
                }
                else if (DataValueType.Date.Equals(type))
                {
                    oracleType = OracleDbType.Date;
                }
                else if (DataValueType.Double.Equals(type))
                {
                    // Only BINARY_DOUBLE gets its own binding; NUMBER and every other external
                    // name bind as Double.
                    if (externalType == null)
                    {
                        oracleType = OracleDbType.Double;
                    }
                    else
                    {
                        switch (externalType.TypeName.ToUpperInvariant())
                        {
                            case "BINARY_DOUBLE":
                                oracleType = OracleDbType.BinaryDouble;
                                break;
                            case "NUMBER":
                                oracleType = OracleDbType.Double;
                                break;
                            default:
                                oracleType = OracleDbType.Double;
                                break;
                        }
                    }
                }
                else if (DataValueType.Decimal.Equals(type))
                {
                    oracleType = OracleDbType.Decimal;
                }
                else if (DataValueType.Float.Equals(type))
                {
                    // Only BINARY_FLOAT gets its own binding; FLOAT and every other external name
                    // bind as Single.
                    if (externalType == null)
                    {
                        oracleType = OracleDbType.Single;
                    }
                    else
                    {
                        switch (externalType.TypeName.ToUpperInvariant())
                        {
                            case "BINARY_FLOAT":
                                oracleType = OracleDbType.BinaryFloat;
                                break;
                            case "FLOAT":
                                oracleType = OracleDbType.Single;
                                break;
                            default:
                                oracleType = OracleDbType.Single;
                                break;
                        }
                    }
                }
                else
                {
                    // Any other type, including a null ExpectedType, adds no command parameter;
                    // the entry is reported through errors so the caller can build a message.
                    if (Logger.IsDebugEnabled)
                    {
                        unableToAddParameters.Add(string.Format(CultureInfo.InvariantCulture, "'{0}' of type '{1}'", kvp.Key, type != null ? type.ToString() : "Unknown"));
                    }
                    errors.Add(kvp);
                    continue;
                }

                if (Logger.IsDebugEnabled)
                {
                    addedParameters.Add(string.Format(CultureInfo.InvariantCulture, "'{0}' of type '{1}'", kvp.Key, oracleType));
                }

                // Each parameter is named by its dictionary key and carries the boxed constant
                // value as is.
                OracleParameter parameter = new OracleParameter(kvp.Key, oracleType)
                {
                    Value = kvp.Value.BoxedValue
                };

                command.Parameters.Add(parameter);
            }

            if (Logger.IsDebugEnabled)
            {
                if (addedParameters.Count > 0)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Added prepared statement parameters: {0}", string.Join(", ", addedParameters));
                }
                if (unableToAddParameters.Count > 0)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Unable to add prepared statement parameters: {0}", string.Join(", ", unableToAddParameters));
                }
            }
        }

        /// <summary >
        /// Maps query parameters in the form "?&lt;name&gt;" to oracle query parameters in the form ":&lt;name&gt;". Inspects names in order to determine what has been added to the Oracle prepared statement object.
        /// </summary>
        /// <param name="query">The query string to parse.</param>
        /// <param name="parameters">The query parameters to be used.</param>
        /// <param name="parameterizedQuery">The query where all instances of "?&lt;name&gt;" has been replaced with ":&lt;name&gt;".</param>
        /// <param name="usedParameters">The parameters that were used in the provided query. Note that duplicates may exist.</param>
        /// <returns>Null if the parameters could be mapped. Otherwise a query execution error.</returns>
        private static DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters, out string parameterizedQuery, out IEnumerable<KeyValuePair<string, SqlParameterValue>> usedParameters)
        {
            // Wraps the string-returning overload and turns its list of missing names into a query
            // error.
            List<string> errors = new List<string>();

            // Always returns the rewritten query and used parameters, even when errors are found,
            // but callers stop on the returned error.
            parameterizedQuery = MapAndValidateParameters(query, parameters, errors, out usedParameters);

            if (errors.Count > 0)
            {
                if (Logger.IsDebugEnabled)
                {
                    foreach (string error in errors)
                    {
                        Logger.DebugFormat(CultureInfo.InvariantCulture, "SQL parameter missmatch '{0}.", error);
                    }
                }

                // Message layout: the mismatch header line, then one detail line per missing name,
                // with a name repeated for each reference to it.
                StringBuilder errorMessage = new StringBuilder();

                errorMessage.AppendLine(Elteno.Dxp.Data.Adapters.Oracle.Properties.Resources.CustomQueryParameterMismatch);
                foreach (string error in errors)
                {
                    errorMessage.AppendFormat(
                        CultureInfo.InvariantCulture,
                        Elteno.Dxp.Data.Adapters.Oracle.Properties.Resources.CustomQueryParameterMismatchDetailedError, error).AppendLine();
                }

                // Reported with the query it was given, which for custom query validation is the
                // wrapped SELECT * form.
                return DataAdapterMethodError.CreateUnknownExternalQueryError(errorMessage.ToString(), query);
            }

            return null;
        }

        /// <summary>
        /// Adds command parameters, taking care to map between engine supported database parameter types and .NET runtime types.
        /// This method adds a separate command parameter per value when calling a value list function. This would make it easier to bind values independent of database backend upon execution.
        /// </summary>
        /// <param name="command">The Oracle command to add parameters to.</param>
        /// <param name="query">The SQL Query to be used when setting parameter values.</param>
        /// <param name="parameters">The command parameters and their values.</param>
        private static DataAdapterMethodError AssignParameterValues(DbCommand command, string query, IEnumerable<KeyValuePair<string, SqlParameterValue>> parameters)
        {
            StringBuilder errorMessage = new StringBuilder();
            // The header is written up front but the message is only returned when at least one
            // parameter has no value.
            errorMessage.AppendLine(Elteno.Dxp.Data.Adapters.Oracle.Properties.Resources.CustomQueryNoDefaultValueError);
            bool hasError = false;

            Dictionary<string, SqlConstantValue> validParameters = new Dictionary<string, SqlConstantValue>();

            foreach (KeyValuePair<string, SqlParameterValue> kvp in parameters)
            {
                // Only the first value of a parameter is bound; e.g. a parameter holding values 3
                // and 5 binds 3.
                if (kvp.Value.Values.Count > 0)
                {
                    validParameters.Add(kvp.Key, kvp.Value.AsSqlConstantValues().First());
                }
                else
                {
                    // A parameter with no values is recorded and the loop continues, so one error
                    // message lists every parameter without a default value.
                    hasError = true;
                    errorMessage.AppendFormat(
                        CultureInfo.InvariantCulture,
                        Elteno.Dxp.Data.Adapters.Oracle.Properties.Resources.
                            CustomQueryParameterMismatchDetailedError, kvp.Key).AppendLine();
                }

            }

            if (!hasError)
            {
                // Only reached when every parameter had a value; type mapping and binding happen
                // there.
                return AssignParameterValues(command, query, validParameters);
            }

            // Unlike the other parameter errors this one is created without the query text.
            return DataAdapterMethodError.CreateUnknownExternalError(errorMessage.ToString());
        }


        /// <summary>
        /// Adds command parameters, taking care to map between engine supported database parameter types and .NET runtime types.
        /// This method adds a separate command parameter per value when calling a value list function. This would make it easier to bind values independent of database backend upon execution.
        /// </summary>
        /// <param name="command">The Oracle command to add parameters to.</param>
        /// <param name="query">The SQL Query to be used when setting parameter values.</param>
        /// <param name="parameters">The command parameters and their values.</param>
        private static DataAdapterMethodError AssignParameterValues(DbCommand command, string query, Dictionary<string, SqlConstantValue> parameters)
        {
            // CommandText is set here, so the command carries the final query text before any
            // parameter is added.
            command.CommandText = query;
            List<KeyValuePair<string, SqlConstantValue>> errors = new List<KeyValuePair<string, SqlConstantValue>>();

            // Parameters whose type cannot be mapped end up in errors and are not added to the
            // command.
            AssignParameterValues(command, parameters, errors);

            if (errors.Count > 0)
            {
                StringBuilder errorMessage = new StringBuilder();
                errorMessage.AppendLine(Elteno.Dxp.Data.Adapters.Oracle.Properties.Resources.CustomQueryParameterAssignmentError);
                foreach (var error in errors)
                {
                    // Each detail line shows the parameter name and its boxed value.
                    errorMessage.AppendFormat(CultureInfo.InvariantCulture, Elteno.Dxp.Data.Adapters.Oracle.Properties.Resources.CustomQueryParameterAssignmentDetailedError, error.Key, error.Value.BoxedValue).AppendLine();
                }

                return DataAdapterMethodError.CreateUnknownExternalQueryError(errorMessage.ToString(), query);
            }
            return null;
        }

        #region Schema mapping

        /// <summary>
        /// Maps columns from the data reader's schema table to the supportd Elteno types.
        /// </summary>
        /// <remarks>There are a lot of typecasts happening in this method. They are needed to make sure that the adapter
        /// doesn't crash under certain 'strange' circumstances - e.g. when version of the DBMS does not support
        /// the 'right' set of columns. This could happen e.g. for NUMERICTOSECONDS() which is present in 10.2.0.4
        /// and newer but not in earlier versions</remarks>.
        private static DataAdapterMethodError MapColumnsFromCustomQueryToDxp(MutableDataTableSchema table, DataTable schemaTable)
        {
            // Maps a reader schema table to columns on the target table; any column whose provider
            // type id is not in the loaded mapping makes the whole call fail.
            StringBuilder errorMessage = null;
            bool hasError = false;
            // Precision comes from NumericPrecision or, when that is null, from ColumnSize, and
            // scale defaults to 0; e.g. a text column with null precision passes its size as
            // precision.
            foreach (var details in schemaTable.Rows.Cast<DataRow>().Select(row => new { Name = (string)row["ColumnName"], TypeId = (int)row["ProviderType"], Precision = row["NumericPrecision"] is DBNull ? (int)row["columnSize"] : (short)row["NumericPrecision"], Scale = row["NumericScale"] is DBNull ? 0 : (short)row["NumericScale"] }))
            {
                string typeName;
                // Provider type id is first turned into a type name through the embedded mapping
                // file, then GetDataValueType picks the Elteno type; a known id whose name
                // GetDataValueType does not recognise only drops that column with a warning.
                if (ProviderTypeToDataTypeMappings.TryGetValue(details.TypeId, out typeName))
                {
                    AddColumnToTable(table, details.Name, typeName, details.Precision, details.Scale);
                }
                else
                {
                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Unable to map custom query column '{0}' in table '{1}' with provider type '{2}' to a Elteno type.", details.Name, table.Name, details.TypeId);
                    }

                    // Unmapped ids do not stop the loop, so every unmapped column is listed; the
                    // header line is added once, with the first failure.
                    hasError = true;

                    if (errorMessage == null)
                    {
                        errorMessage = new StringBuilder();
                        errorMessage.AppendLine(Elteno.Dxp.Data.Adapters.Oracle.Properties.Resources.CustomQueryTypeMappingError);
                    }
                    errorMessage.AppendFormat(CultureInfo.InvariantCulture, Elteno.Dxp.Data.Adapters.Oracle.Properties.Resources.CustomQueryTypeMappingDetailedError, details.Name, details.TypeId).AppendLine();
                }
            }
            // Columns already added to the table before a failure stay on it; the caller decides
            // whether to use the table.
            return hasError ? DataAdapterMethodError.CreateUnknownExternalError(errorMessage.ToString()) : null;
        }

        #endregion

        #endregion Helper methods

        #region Read OracleAdapter.DataTypeMappings.txt file

        /// <summary>
        /// Runs once, from the static field initializer; it never throws, so a missing or broken
        /// resource leaves an empty or partial map and every unknown id then fails custom query
        /// mapping.
        /// </summary>
        private static IDictionary<int, string> LoadDataTypeMappings()
        {
            Stream stream = null;
            Dictionary<int, string> map = new Dictionary<int, string>();
            try
            {
                // The embedded resource name is the assembly namespace followed by the file name.
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Elteno.Dxp.Data.Adapters.Oracle.DataTypeMappings.txt");
                if (stream != null)
                {
                    int count = 0;
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // Lines starting with '#' are treated as comments and skipped.
                            if (!line.StartsWith("#", StringComparison.OrdinalIgnoreCase))
                            {
                                // Each mapping line has the form id=TYPENAME with an integer id;
                                // lines with no '=' or more than one, or a non-integer id, are
                                // skipped silently.
                                string[] components = line.Split('=');

                                int key;
                                // NumberStyles.Integer accepts spaces around the id and a sign;
                                // the value part is stored exactly as written.
                                if (components.Length == 2 && int.TryParse(components[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out key))
                                {
                                    ++count;
                                    // Dictionary.Add throws on a repeated id; the catch below logs
                                    // it and the mappings read so far remain in the map.
                                    map.Add(key, components[1]);
                                }
                            }
                        }
                    }

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.DebugFormat("Read {0} data type mappings for Oracle", count);
                    }
                }
                else
                {
                    // A missing resource is only logged, leaving the map empty.
                    Logger.Error("Unable to find data type mapping file 'DataTypeMappings.txt' for Oracle.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to find data type mapping file 'DataTypeMappings.txt' for Oracle.", ex);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            // The map is returned in every case, possibly empty or partial.
            return map;
        }
        #endregion

        #region Connection handling

        #region Server version check

        /// <summary>
        /// Try to parse the version string into an array of integers, one per dot separated part (major, minor, ...).
        /// </summary>
        /// <param name="versionString">Version string as returned from Oracle.</param>
        /// <param name="versionArray">Output array of integers for the version parts. Null when an error occurs.</param>
        /// <returns>Null for no error. Contains error if some error was encountered while trying to parse the version number.</returns>
        private static DataAdapterMethodError TryParseServerVersion(string versionString, out int[] versionArray)
        {
            // Reset so the out value is null on every failure path.
            versionArray = null;

            if (versionString != null)
            {
                // Try to parse the parts of the version string
                try
                {
                    // Splits on dots and parses each part; e.g. "11.2.0.4.0" gives [11, 2, 0, 4,
                    // 0], while "11.x" or an empty part throws FormatException and leaves
                    // versionArray null.
                    versionArray =
                        versionString.Split('.').Select(
                            x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                }
                // If it fails, the version array stays null
                catch (FormatException)
                {
                    
                }
            }

            // Fewer than two parts is also a failure because the caller compares both the major
            // and the minor number; e.g. "12" is rejected.
            if (versionArray == null || versionArray.Length < 2)
            {
                Logger.Debug("TryParseServerVersion: Failed to retrieve version number");
                return DataAdapterMethodError.CreateConnectionVersionError(Elteno.Dxp.Data.Adapters.Oracle.Properties.Resources.UnknownServerVersion);
            }
            return null;
        }

        /// <summary>
        /// Verifies that the supplied Oracle server version string is supported by the adapter.
        /// If the version string is unparseable or not supported, an error is returned.
        /// </summary>
        /// <param name="versionString">the version string to parse.</param>
        private static DataAdapterMethodError CheckServerVersion(string versionString)
        {
            // Parse the version string
            DataAdapterMethodError error = TryParseServerVersion(versionString, out int[] versionArray);
            // An unparsable or null version string is reported as a connection version error.
            if (error != null)
            {
                return error;
            }

            // Accepts major 11 with minor of at least 1, or any higher major; e.g. 10.2 and 11.0
            // are rejected, 11.1 and 12.0 pass.
            if (versionArray[0] < 11 || (versionArray[0] == 11 && versionArray[1] < 1))
            {
                // The message is formatted in the current culture and names both the server's
                // version string and the required minimum.
                string message = string.Format(CultureInfo.CurrentCulture, Elteno.Dxp.Data.Adapters.Oracle.Properties.Resources.UnsupportedServerVersion, versionString, "11.1");
                Logger.DebugFormat("CheckServerVersion: Unsupported version({0}). ", versionString);
                return DataAdapterMethodError.CreateConnectionVersionError(message);
            }

            Logger.DebugFormat("CheckServerVersion: OK. ({0}) ", versionString);
            return null;
        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// Format a string using invariant culture.
        /// </summary>
        /// <param name="format">Format string.</param>
        /// <param name="args">Format arguments.</param>
        /// <returns>Formatted string, formatted using invariant culture.</returns>
        private static string FormatInvariant(string format, params object[] args)
        {
            // Used where a formatted string must not depend on the current culture, such as the
            // "group.name" procedure keys.
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Attempts to open the supplied Oracle connection.
        /// </summary>
        private static DataAdapterMethodError TryOpenConnection(OracleConnection connection)
        {
            // Opens the given connection and turns Oracle errors into connection error values;
            // callers return such an error immediately and never use the connection.
            Logger.Debug("TryOpenConnection: Opening connection.");

            var sw = Stopwatch.StartNew();
            try
            {
                // With pooling on, Open may reuse an existing session instead of logging in again.
                connection.Open();
                sw.Stop();

                Logger.DebugFormat("TryOpenConnection: Took {0} ms to open connection.", sw.ElapsedMilliseconds);
                return null;
            }
            catch (OracleException e)
            {
                Logger.Debug("Connection test failed.", e);
                // ORA-01005 and ORA-01017 become login errors, ORA-12541 and ORA-12545 host
                // errors, and every other Oracle number an unknown connection error; non-Oracle
                // exceptions are not caught here.
                switch (e.Number)
                {
                    //ORA-01005: null password given
                    case 1005:
                    //ORA-01017: invalid username/password
                    case 1017:
                        return DataAdapterMethodError.CreateConnectionLoginError(e.Message);
                    //ORA-12541: TNS:no listener
                    case 12541:
                    //ORA-12545: target host or object does not exist
                    case 12545:
                        return DataAdapterMethodError.CreateConnectionHostError(e.Message);
                    default:
                        return DataAdapterMethodError.CreateConnectionUnknownError(e.Message);
                }
            }
        }

        #endregion
        #endregion

        #region Schema mapping

        /// <summary>
        /// Turns rows of the "Columns" metadata collection into schema columns, skipping those with
        /// unsupported types.
        /// </summary>
        private static void MapColumnsFromOracleToDxp(DataTable columnsTable, MutableDataTableSchema table)
        {
            // PRECISION falls back to LENGTH when null and SCALE to 0, all read as decimal; e.g. a
            // VARCHAR2 column of length 50 passes precision 50, which GetDataValueType ignores for
            // strings.
            foreach (var info in columnsTable.Rows.Cast<DataRow>().Select(row => new
            {
                Name = (string)row["COLUMN_NAME"],
                Type = (string)row["DATATYPE"],
                Precision = row["PRECISION"] is DBNull ? (decimal)row["LENGTH"] : (decimal)row["PRECISION"],
                Scale = row["SCALE"] is DBNull ? 0 : (decimal)row["SCALE"],
            }))
            {
                // The type name is upper-cased because GetDataValueType's switch compares
                // case-sensitively.
                AddColumnToTable(table, info.Name, info.Type.ToUpperInvariant(), info.Precision, info.Scale);
            }
        }

        /// <summary>
        /// Turns a procedure's IN and IN/OUT arguments into named table parameters; OUT arguments,
        /// including the REF CURSOR that carries the result set, are left out.
        /// </summary>
        private static DataAdapterMethodError AddParametersForStoredProcedure(DataTable paramsTable, MutableDataTableSchema table)
        {
            // Null DATA_PRECISION and DATA_SCALE become 0, which for a NUMBER argument leads
            // GetDataValueType to Double.
            foreach (var info in paramsTable.Rows.Cast<DataRow>()
                .Select(row => new {row, direction = (string) row["IN_OUT"]})
                .Where(c => c.direction == "IN" || c.direction == "IN/OUT")
                .Select(c => new
                {
                    Name = (string) c.row["ARGUMENT_NAME"],
                    Type = (string) c.row["DATA_TYPE"],
                    Precision = c.row["DATA_PRECISION"] is DBNull ? 0 : (decimal) c.row["DATA_PRECISION"],
                    Scale = c.row["DATA_SCALE"] is DBNull ? 0 : (decimal) c.row["DATA_SCALE"],
                }))
            {
                DataValueType eltenoDataType = GetDataValueType(info.Type, info.Precision, info.Scale);

                // The Oracle type name is kept in ExternalTypeInfo, the kind of name
                // AssignParameterValues switches on when it binds values of a given Elteno type.
                MutableDataTableNamedParameter param = new MutableDataTableNamedParameter(info.Name, eltenoDataType, new ExternalTypeInfo(info.Type));
                table.NamedParameters.Add(param);
            }
            // Always returns null; the error return keeps the same shape as the other schema
            // steps.
            return null;
        }

        /// <summary>
        /// Maps an upper-case Oracle type name, plus precision and scale for NUMBER, to an Elteno
        /// type; returns null for any name it does not know, and callers then drop the column.
        /// </summary>
        private static DataValueType GetDataValueType(string typeName, decimal precision, decimal scale)
        {
            DataValueType type = null;

            switch (typeName)
            {
                // NUMBER examples: NUMBER(10,2) is Double because the scale is not 0, NUMBER(1)
                // Bool, NUMBER(5) Int, NUMBER(12) Long, NUMBER(20) Double, and precision 0 also
                // falls through to Double.
                case "NUMBER":
                    //Special treatment for NUMERIC/NUMBER because of precision map to the best fitting type.
                    if (scale != 0)
                    {
                        type = DataValueType.Double;
                    }
                    else if (precision == 1)
                    {
                        type = DataValueType.Bool;
                    }
                    else if (precision >= 2 && precision <= 9)
                    {
                        type = DataValueType.Int;
                    }
                    else if (precision >= 10 && precision <= 18)
                    {
                        type = DataValueType.Long;
                    }
                    else
                    {
                        type = DataValueType.Double;
                    }
                    break;

                //Real
                case "BINARY_FLOAT":
                // FLOAT maps to the single-precision Elteno Float, the same as BINARY_FLOAT.
                case "FLOAT":
                    type = DataValueType.Float;
                    break;


                // REAL maps to Double together with BINARY_DOUBLE.
                case "BINARY_DOUBLE":
                case "REAL":
                    type = DataValueType.Double;
                    break;

                //Precise
                case "DATE":
                    type = DataValueType.Date;
                    break;

                // Only the bare name matches here; precision variants such as TIMESTAMP(6) are
                // caught by the regex in the default branch.
                case "TIMESTAMP":
                    type = DataValueType.DateTime;
                    break;

                //String
                case "UROWID":
                case "NCHAR":
                case "ROWID":
                case "NCLOB":
                case "CHAR":
                case "CLOB":
                case "LONG":
                case "NVARCHAR2":
                case "VARCHAR":
                case "VARCHAR2":
                    // LOB and LONG text types are read as plain strings, like the character types.
                    type = DataValueType.String;
                    break;

                //Test if this is a timestamp
                default:
                    // Reached for any name not listed; a name that matches neither pattern leaves
                    // type null, marking the column as unsupported.
                    if (TimeStampRegex.IsMatch(typeName))
                    {
                        type = DataValueType.DateTime;
                    }
                    else if (IntervalDayToSecondRegex.IsMatch(typeName))
                    {
                        type = DataValueType.TimeSpan;
                    }
                    break;

                //Binary
                case "SDO_GEOMETRY":
                // SDO_GEOMETRY is read as binary; AddColumnToTable also adds geo metadata to such
                // a column.
                case "BFILE":
                case "BLOB":
                case "LONG RAW":
                case "RAW":
                        type = DataValueType.Binary;
                    break;
            }
            return type;
        }

        private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string typeName, decimal precision, decimal scale)
        {
            // The type name given here is also stored on the column as its external data type.
            var valueType = GetDataValueType(typeName, precision, scale);
            if (valueType != null)
            {
                AddColumnToTable(table, columnName, typeName, valueType);
                return;
            }
            // Unsupported columns are dropped with a warning and do not fail the schema load.
            Logger.WarnFormat(CultureInfo.InvariantCulture, "The column {0} in table {1} has an unsupported type ({2}). The column is removed from the schema and cannot be used.", columnName, table.Name, typeName);
        }

        private static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, DataValueType valueType)
        {
            // When two columns share a name the first one kept wins and later ones are discarded
            // with a warning.
            if (table.Columns.Contains(columnName))
            {
                Logger.Warn(string.Format(CultureInfo.InvariantCulture, "A column with the name {0} already exists in table {1}. Discarding this column.", columnName, table.Name));
                return;
            }

            MutableDataColumnSchema column = table.AddColumn(columnName, valueType);
            // Records the Oracle type name as the column's ExternalDataType attribute.
            column.Attributes.Add("ExternalDataType", externalDataType);

            // Compared upper-cased, so a geometry column gets geo metadata whatever the case of
            // the stored type name.
            if ("SDO_GEOMETRY" == externalDataType.ToUpperInvariant())
            {
                column.AddGeoMetadataToColumn();
            }
        }

        #endregion

        #region PublishToDxp part

        /// <summary>
        /// Builds one value writer per schema column before any row is read; writer i converts the
        /// reader column at columnOrdinals[i] into schemaColumnTypes[i].
        /// </summary>
        private static List<Action<object>> CreateValueWriters(OracleDataReader reader, SbdfTableWriter writer, int[] columnOrdinals, List<Type> schemaColumnTypes)
        {
            int numCols = schemaColumnTypes.Count;
            List<Action<object>> valueWriters = new List<Action<object>>(numCols);
            for (int i = 0; i < numCols; i++)
            {
                int columnOrdinal = columnOrdinals[i];
                // The reader's .NET field type is the source type and the schema column type is
                // the target; CreateValueWriter picks a conversion from the pair.
                Type runtimeColumnType = reader.GetFieldType(columnOrdinal);
                Type schemaColumnType = schemaColumnTypes[i];
                valueWriters.Add(CreateValueWriter(writer, runtimeColumnType, schemaColumnType));
            }
            return valueWriters;
        }

        /// <summary>
        /// Chooses a conversion from the pair of type codes: the outer switch is the target schema
        /// type, the inner one the reader's runtime type; the lambdas receive provider values from
        /// GetOracleValues, not plain .NET values.
        /// </summary>
        private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeColumnType, Type schemaColumnType)
        {
            TypeCode schemaTypeCode = Type.GetTypeCode(schemaColumnType);
            TypeCode runtimeTypeCode = Type.GetTypeCode(runtimeColumnType);

            // Special Sbdf Types
            Type tsType = typeof(TimeSpan);
            Type guidType = typeof(Guid);
            // General Sbdf Types
            Type binType = typeof(Byte[]);

            // A pair with no matching case breaks out of the switch and reaches the byte array
            // check and then the generic Convert.ChangeType fallback.
            switch (schemaTypeCode)
            {
                case TypeCode.Boolean:
                    switch (runtimeTypeCode)
                    {
                        case TypeCode.Boolean:
                            return value => writer.AddValue((bool)value);
                        case TypeCode.Int16:
                        case TypeCode.Int32:
                        case TypeCode.Decimal:
                            // Numeric sources count any nonzero value as true; e.g. 2 gives true
                            // and 0 gives false.
                            return value => writer.AddValue((OracleDecimal)value != 0);
                        case TypeCode.String:
                            // Text sources are false only for exactly "0"; any other text,
                            // including "false", gives true.
                            return value => writer.AddValue(!((OracleString)value).Equals("0"));
                    }
                    break;
                case TypeCode.Int16:
                case TypeCode.Int32:
                    switch (runtimeTypeCode)
                    {
                        case TypeCode.Int16:
                        case TypeCode.Int32:
                        case TypeCode.Int64:
                        case TypeCode.Single:
                        case TypeCode.Double:
                            // These casts treat the provider value as an OracleDecimal whatever
                            // the runtime type code says.
                            return value => writer.AddValue((int)(OracleDecimal)value);
                        case TypeCode.Decimal:
                            // SetPrecision first rounds the OracleDecimal to 28 significant
                            // digits, so the conversion never sees more digits than that.
                            return value => writer.AddValue((int)OracleDecimal.SetPrecision((OracleDecimal)value, 28));
                    }
                    break;
                case TypeCode.Int64:
                    switch (runtimeTypeCode)
                    {
                        case TypeCode.Int32:
                        case TypeCode.Int64:
                            return value => writer.AddValue((long)(OracleDecimal)value);
                        case TypeCode.Decimal:
                            return value => writer.AddValue((long)OracleDecimal.SetPrecision((OracleDecimal)value, 28));
                    }
                    break;
                case TypeCode.Double:
                    switch (runtimeTypeCode)
                    {
                        case TypeCode.Single:
                        case TypeCode.Double:
                            return value => writer.AddValue((double)(double)(OracleDecimal)value);
                        case TypeCode.Decimal:
                            return value => writer.AddValue((double)(double)OracleDecimal.SetPrecision((OracleDecimal)value, 28));
                    }
                    break;
                case TypeCode.Single:
                    switch (runtimeTypeCode)
                    {
                        case TypeCode.Single:
                        case TypeCode.Double:
                            return value => writer.AddValue((float)(float)(OracleDecimal)value);
                        case TypeCode.Decimal:
                            return value => writer.AddValue((float)(float)OracleDecimal.SetPrecision((OracleDecimal)value, 28));
                    }
                    break;
                case TypeCode.Decimal:
                    switch (runtimeTypeCode)
                    {
                        case TypeCode.Single:
                        case TypeCode.Double:
                            return value => writer.AddValue((decimal)(OracleDecimal)value);
                        case TypeCode.Decimal:
                            return value => writer.AddValue((decimal)OracleDecimal.SetPrecision((OracleDecimal)value, 28));
                    }
                    break;
                case TypeCode.String:
                    // Guid-typed fields are written as their string form.
                    if (runtimeColumnType == guidType)
                    {
                        return value => writer.AddValue(((Guid)value).ToString());
                    }
                    if (runtimeTypeCode == TypeCode.String)
                    {
                        // CLOB values are read in full through Value; other text comes as
                        // OracleString.
                        return value => writer.AddValue(value is OracleClob ? ((OracleClob)value).Value : (string)(OracleString)value);
                    }
                    break;
                case TypeCode.DateTime:
                    if (runtimeColumnType == tsType)
                    {
                        // An interval target for a DateTime column is written as a DateTime with
                        // the same tick count; e.g. 1 day 2 hours becomes day 2 of year 1 at
                        // 02:00.
                        return value => writer.AddValue(new DateTime(((TimeSpan)(OracleIntervalDS)value).Ticks));
                    }
                    if (runtimeTypeCode == TypeCode.DateTime)
                    {
                        return value =>
                        {
                            // Accepts either timestamp or date provider values and converts both
                            // to DateTime.
                            if (value is OracleTimeStamp)
                            {
                                writer.AddValue((DateTime)(OracleTimeStamp)value);
                                return;
                            }
                            if (value is OracleDate)
                            {
                                writer.AddValue((DateTime)(OracleDate)value);
                            }
                        };
                    }
                    break;
                default:
                    // TimeSpan has type code Object, so interval columns land in the default case
                    // and are written as TimeSpan when both sides are TimeSpan.
                    if (schemaColumnType == tsType && runtimeColumnType == tsType)
                    {
                        return value => writer.AddValue((TimeSpan)(OracleIntervalDS)value);
                    }
                    break;
            }
            // Byte array targets also have type code Object; text is written as UTF-16 bytes, and
            // RAW, BLOB and BFILE values as their raw bytes.
            if (schemaColumnType == binType)
            {
                return value =>
                {
                    if (value is OracleString)
                    {
                        OracleString oraValue = (OracleString)value;
                        writer.AddValue(oraValue.GetUnicodeBytes());
                        return;
                    }
                    if (value is OracleBinary)
                    {
                        OracleBinary oraValue = (OracleBinary)value;
                        writer.AddValue(oraValue.Value);
                        return;
                    }
                    if (value is OracleBlob)
                    {
                        OracleBlob oraValue = (OracleBlob)value;
                        writer.AddValue(oraValue.Value);
                        return;
                    }
                    if (value is OracleClob)
                    {
                        OracleClob oraValue = (OracleClob)value;
                        // CLOB text is encoded with Encoding.Unicode, the same UTF-16 form that
                        // OracleString.GetUnicodeBytes produces.
                        writer.AddValue(Encoding.Unicode.GetBytes(oraValue.Value));
                        return;
                    }
                    if (value is OracleBFile)
                    {
                        OracleBFile oraValue = (OracleBFile)value;
                        writer.AddValue(oraValue.Value);
                        return;
                    }
                };
            }
            // For any other pair the value goes through Convert.ChangeType with the invariant
            // culture, which requires the value to implement IConvertible.
            return value =>
            {
                object genericValue = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
                writer.AddValue(genericValue);
            };
        }

        #endregion

        #region GetTableSchemasCore part

        /// <summary>
        /// Builds a table or procedure schema for each selected identifier and returns the ones
        /// that ended up with columns, keyed by unique name, for BuildPrimaryKeys.
        /// </summary>
        private static DataAdapterMethodError CreateSchemaTablesAndProcedures(OracleConnection connection,
                                                     IEnumerable<TableIdentifier> tableSelection, MutableDataSchema schema,
                                                     out Dictionary<string, MutableDataTableSchema> tables)
        {
            tables = new Dictionary<string, MutableDataTableSchema>();

            foreach (var tableIdentifier in tableSelection)
            {
                DataAdapterMethodError error;
                MutableDataTableSchema dataTableSchema;
                // Identifiers marked SupportsCustomDefinition came from the procedure listing and
                // get a pseudo table with parameters instead of columns.
                if (!tableIdentifier.SupportsCustomDefinition)
                {
                    error = CreateASchemaTable(connection, tableIdentifier, schema, out dataTableSchema);

                    if (error != null)
                    {
                        return error;
                    }
                }
                else
                {
                    error = CreateAProcedure(connection, tableIdentifier, schema, out dataTableSchema);
                    if (error != null)
                    {
                        return error;
                    }
                }

                // Only tables with at least one column go into the returned dictionary;
                // CreateAProcedure adds named parameters but no columns, so procedures reach the
                // warning branch, and their columns are added later by
                // GetCompleteTableSchemaCoreImpl.
                if (dataTableSchema.Columns.Any())
                {
                    tables.Add(tableIdentifier.Name, dataTableSchema);
                }
                else
                {
                    Logger.Warn(string.Format(CultureInfo.InvariantCulture, "All columns for table {0} ({1}) have unsupported types. The table is removed from the schema and cannot be used.", tableIdentifier.Name, tableIdentifier.DisplayName));
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a table schema for the supplied table.
        /// </summary>
        private static DataAdapterMethodError CreateASchemaTable(OracleConnection connection, TableIdentifier tableIdentifier, MutableDataSchema schema, out MutableDataTableSchema table)
        {
            // The table is added to the schema at once, before its columns are read; the Group and
            // TableDisplayName attributes are what GetCompleteTableSchemaCoreImpl reads back
            // later.
            table = schema.AddTable(tableIdentifier.Name, tableIdentifier.DisplayName);
            table.Attributes.Add("Group", tableIdentifier.DisplayGroup);
            table.Attributes.Add("TableDisplayName", tableIdentifier.DisplayName);

            // The "Columns" collection is restricted by owner and then table name.
            string[] tableRestrictions = new[] { tableIdentifier.DisplayGroup, tableIdentifier.DisplayName };

            DataTable columnsTable;
            DataAdapterMethodError error = MetadataLoader.GetMetadata(connection, "Columns", tableRestrictions, out columnsTable, Logger);
            if (error != null)
            {
                return error;
            }
            // Columns with unsupported types are skipped with a warning instead of failing the
            // table.
            MapColumnsFromOracleToDxp(columnsTable, table);
            return null;
        }

        /// <summary>
        /// Creates a pseudo table schema for the supplied procedure.
        /// </summary>
        private static DataAdapterMethodError CreateAProcedure(OracleConnection connection, TableIdentifier tableIdentifier, MutableDataSchema schema, out MutableDataTableSchema table)
        {
            // Procedure pseudo tables carry the same Group and TableDisplayName attributes as
            // ordinary tables, plus the flags below.
            table = schema.AddTable(tableIdentifier.Name, tableIdentifier.DisplayName);
            table.Attributes.Add("Group", tableIdentifier.DisplayGroup);
            table.Attributes.Add("TableDisplayName", tableIdentifier.DisplayName);
            // Relations are switched off and the import mode is limited to Import for procedure
            // results.
            table.Attributes.Add("SupportsRelations", bool.FalseString);

            table.Attributes.Add("SupportsCustomDefinition", bool.TrueString);
            // The flag that IsStoredProcedure and GetAdapterSchemaInfoCoreImpl look for.
            table.Attributes.Add(IsStoredProcedureAttributeName, bool.TrueString);
            table.AllowedImportModes = AllowedImportModes.Import;

            // The "ARGUMENTS" collection takes owner, a null second restriction, then the
            // procedure name.
            string[] procedureRestrictions = new[] { tableIdentifier.DisplayGroup, null, tableIdentifier.DisplayName };

            DataTable paramsTable;
            DataAdapterMethodError error = MetadataLoader.GetMetadata(connection, "ARGUMENTS", procedureRestrictions, out paramsTable, Logger);
            if (error != null)
            {
                return error;
            }

            error = AddParametersForStoredProcedure(paramsTable, table);
            if (error != null)
            {
                return error;
            }

            return null;
        }
        #endregion

        #region GetTablesCore part

        /// <summary>
        /// Returns a sql query to be issued to the database that lists all tables and views available.
        /// </summary>
        private static string GetListTablesSql()
        {
            // The listing SQL is an embedded resource; a missing resource throws from
            // LoadResource.
            return LoadResource("ListTables.sql");
        }

        /// <summary>
        /// Loads text content from a oracle adapter embedded resource file.
        /// </summary>
        private static string LoadResource(string fileName)
        {
            // Resource names are the adapter's namespace followed by the file name.
            string resourcePath = string.Format(CultureInfo.InvariantCulture, "Elteno.Dxp.Data.Adapters.Oracle.{0}", fileName);
            Stream stream = null;

            try
            {
                stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath);

                if (stream == null)
                {
                    // A missing resource is an InvalidOperationException, logged and rethrown
                    // below, not an error value.
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unable to find embedded resources '{0}'.", resourcePath));
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown unchanged, so GetTablesCoreImpl's OracleException handler
                // does not catch it.
                Logger.Error(string.Format(CultureInfo.InvariantCulture, "Unable to load resource '{0}'.", resourcePath), ex);
                throw;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Create a table name that, in a mixed table/procedure context will always be unique.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.Replace(System.String,System.String)", Justification = "Disabled for the Elteno codebase for consistency.")]
        private static string CreateInvariantUniqueName(string schemaName, string tableName)
        {
            // Both parts null gives an empty name, which GetTablesCoreImpl skips; one null part is
            // treated as empty.
            if (schemaName == null && tableName == null)
            {
                Logger.Debug("CreateInvariantUniqueName: Failed to create an invariant unique table name.");
                return String.Empty;
            }
            // Each '#' in a part is doubled before the parts are joined with a single '#', so
            // different splits cannot collide; e.g. owner "A#B" with table "T" gives "A##B#T",
            // while owner "A" with table "B#T" gives "A#B##T".
            return (schemaName ?? String.Empty).Replace("#", "##") + "#" + (tableName ?? String.Empty).Replace("#", "##");
        }

        /// <summary>
        /// Create a table identifier whose name, in a mixed table/procedure context, will always be unique.
        /// </summary>
        private static TableIdentifier CreateTableIdentifier(string schemaName, string tableName, IReadOnlyDictionary<string, string> procedureAttributes)
        {
            // With attributes the identifier is created as a procedure-style entry; without, as a
            // plain table.
            if (procedureAttributes != null)
            {
                return new TableIdentifier(CreateInvariantUniqueName(schemaName, tableName), tableName, schemaName, procedureAttributes);
            }
            return new TableIdentifier(CreateInvariantUniqueName(schemaName, tableName), tableName, schemaName);
        }

        private static TableIdentifier CreateTableIdentifier(string schemaName, string tableName)
        {
            return CreateTableIdentifier(schemaName, tableName, null);
        }

        private static IndexIdentifier CreateIndexIdentifier(string schemaName, string indexName)
        {
            // Index identifiers use the same owner#name scheme, so the key built from INDEX_OWNER
            // and INDEX_NAME here matches the one BuildPrimaryKeys builds from constraint rows.
            return new IndexIdentifier(CreateInvariantUniqueName(schemaName, indexName), indexName, schemaName);
        }

        /// <summary>
        /// Returns, per table, a map of index to the index columns ordered by position.
        /// </summary>
        private static DataAdapterMethodError GetIndexColumnMap(OracleConnection connection, IEnumerable<TableIdentifier> selectedTables, out Dictionary<TableIdentifier, Dictionary<IndexIdentifier, string[]>> indexColumnMap)
        {
            // Maps each selected table to its indexes and each index to its column names, for
            // BuildPrimaryKeys and for matching the primary side of relations.
            indexColumnMap = new Dictionary<TableIdentifier, Dictionary<IndexIdentifier, string[]>>();

            foreach (TableIdentifier tableIdentifier in selectedTables)
            {
                DataTable indexColumnsTable;
                // The "IndexColumns" restrictions leave catalog and index owner empty and filter
                // by table owner and table name.
                DataAdapterMethodError internalError = MetadataLoader.GetMetadata(connection,
                                                                       "IndexColumns",
                                                                       new[]
                                                                       {
                                                                           null /*catalog*/, null /*owner*/,
                                                                           tableIdentifier.DisplayGroup,
                                                                           tableIdentifier.DisplayName
                                                                       },
                                                                       out indexColumnsTable,
                                                                       Logger);

                if (internalError != null)
                {
                    return internalError;
                }

                // Rows are grouped per index owner and name, and each group's columns are sorted
                // by COLUMN_POSITION; e.g. rows at positions 2 "B" and 1 "A" give ["A", "B"].
                var result = indexColumnsTable.Rows.Cast<DataRow>().GroupBy(row => new { IndexOwner = (string)row["INDEX_OWNER"], IndexName = (string)row["INDEX_NAME"] }).ToDictionary(group => CreateIndexIdentifier(group.Key.IndexOwner, group.Key.IndexName), group => group.OrderBy(row => (decimal)row["COLUMN_POSITION"]).Select(row => (string)row["COLUMN_NAME"]).ToArray());

                indexColumnMap[tableIdentifier] = result;
            }

            return null;
        }

        /// <summary>
        /// Uses IndexColumnMap information to add primary keys to the tables within the supplied schema.
        /// </summary>
        private static DataAdapterMethodError BuildPrimaryKeys(OracleConnection connection, IEnumerable<TableIdentifier> selectedTables, Dictionary<string, MutableDataTableSchema> tables, Dictionary<TableIdentifier, Dictionary<IndexIdentifier, string[]>> indexColumnMap)
        {
            // Tables missing from the dictionary, such as ones whose columns were all unsupported,
            // are skipped without a metadata query.
            foreach (TableIdentifier tableIdentifier in selectedTables)
            {
                MutableDataTableSchema table;
                if (tables.TryGetValue(tableIdentifier.Name, out table))
                {
                    DataTable primaryKeysTable;
                    DataAdapterMethodError internalError = MetadataLoader.GetMetadata(connection,
                                                                           "PrimaryKeys",
                                                                           new[]
                                                                           {
                                                                               tableIdentifier.DisplayGroup,
                                                                               tableIdentifier.DisplayName
                                                                           },
                                                                           out primaryKeysTable,
                                                                           Logger);

                    if (internalError != null)
                    {
                        return internalError;
                    }

                    foreach (DataRow row in primaryKeysTable.Rows)
                    {
                        // Only constraints whose STATUS is "ENABLED" become primary keys.
                        if ("ENABLED".Equals(row["STATUS"]))
                        {
                            string constraintName = (string)row["CONSTRAINT_NAME"];
                            // The index owner falls back to the constraint's OWNER, and then to
                            // null when both are DBNull.
                            string indexOwner = (row["INDEX_OWNER"] is DBNull)
                                                    ? (row["OWNER"] is DBNull ? null : (string)row["OWNER"])
                                                    : (string)row["INDEX_OWNER"];
                            string indexName = (string)row["INDEX_NAME"];
                            IndexIdentifier indexIdentifier = CreateIndexIdentifier(indexOwner, indexName);

                            Dictionary<IndexIdentifier, string[]> indexes;
                            string[] columnNames;
                            // A constraint whose backing index is not in the map built by
                            // GetIndexColumnMap is skipped.
                            if (indexColumnMap.TryGetValue(tableIdentifier, out indexes) && indexes.TryGetValue(indexIdentifier, out columnNames))
                            {
                                // Columns are taken in the table's own column order, not the index
                                // order, and any that were dropped as unsupported are left out;
                                // the key is only added when at least one column remains.
                                MutableDataColumnSchema[] columns = table.Columns.Where(c => columnNames.Contains(c.Name)).ToArray();

                                if (columns.Any())
                                {
                                    table.AddConstraint(constraintName, DataTableConstraintType.PrimaryKey, columns);
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }
        #endregion

        #region GetTableSchemasCore

        /// <summary>
        /// Creates a parameter from the information found in the procedure.
        /// </summary>
        private static DataAdapterMethodError CreateOracleParameter(string parameterName, string paramType,
                                                                    string inOrOut, out OracleParameter oraParameter)
        {
            // Builds a typed parameter with a placeholder value so a procedure can be described or
            // called; an unsupported type returns an error and leaves the parameter null.
            oraParameter = null;

            switch (paramType)
            {
                case "NUMBER":
                    // NUMBER arguments are bound as Double with 0.0 whatever their precision.
                    oraParameter = new OracleParameter(parameterName, OracleDbType.Double) { Value = 0.0 };
                    break;

                //Real
                case "BINARY_FLOAT":
                case "FLOAT":
                    oraParameter = new OracleParameter(parameterName, OracleDbType.Single) { Value = 0.0F };
                    break;

                case "BINARY_DOUBLE":
                case "REAL":
                    oraParameter = new OracleParameter(parameterName, OracleDbType.Single) { Value = 0.0F };
                    break;

                //Precise
                case "DATE":
                    oraParameter = new OracleParameter(parameterName, OracleDbType.Date) { Value = new DateTime(1970, 1, 1) };
                    break;

                case "TIMESTAMP":
                    oraParameter = new OracleParameter(parameterName, OracleDbType.Date) { Value = new DateTime(1970, 1, 1) };
                    break;

                //String
                case "UROWID":
                case "NCHAR":
                case "ROWID":
                case "CHAR":
                case "NVARCHAR2":
                case "VARCHAR":
                case "VARCHAR2":
                    // All character and row id types bind as Char with an empty string.
                    oraParameter = new OracleParameter(parameterName, OracleDbType.Char) { Value = string.Empty };
                    break;

                case "REF CURSOR":
                    // REF CURSOR gets no value; as an OUT argument it is where the procedure
                    // returns its rows.
                    oraParameter = new OracleParameter(parameterName, OracleDbType.RefCursor);
                    break;

                // Any other type, including LOB, LONG and binary types that GetDataValueType does
                // accept, makes the caller fail the whole procedure.
                default:
                    oraParameter = null;
                    return
                        DataAdapterMethodError.CreateUnknownExternalError(
                            string.Format(CultureInfo.CurrentCulture,
                                          Elteno.Dxp.Data.Adapters.
                                              Oracle.Properties.Resources.UnsupportedParameterType, paramType));
            }

            // A direction text other than the three listed leaves the direction the parameter was
            // created with.
            switch (inOrOut)
            {
                case "IN":
                    oraParameter.Direction = ParameterDirection.Input;
                    break;

                case "OUT":
                    oraParameter.Direction = ParameterDirection.Output;
                    break;

                case "IN/OUT":
                    oraParameter.Direction = ParameterDirection.InputOutput;
                    break;
            }
            return null;
        }

        /// <summary>
        /// Returns an array containing column ordinals corresponding to the supplied column names.
        /// </summary>
        private static DataAdapterMethodError GetColumnOrdinals(OracleDataReader reader,
                                                                IList<string> columnNames, out int[] columnOrdinals)
        {
            // A null list means every reader column in reader order, which is the case for text
            // queries.
            if (columnNames == null)
            {
                columnOrdinals = Enumerable.Range(0, reader.FieldCount).ToArray();
                return null;
            }

            columnOrdinals = new int[columnNames.Count];

            List<string> missingColumnNames = new List<string>();

            for (int i = 0; i < columnNames.Count; i++)
            {
                try
                {
                    // GetOrdinal throws IndexOutOfRangeException for a name not in the result;
                    // each such name is collected instead of stopping the loop.
                    columnOrdinals[i] = reader.GetOrdinal(columnNames[i]);
                }
                catch (IndexOutOfRangeException)
                {
                    missingColumnNames.Add(columnNames[i]);
                }
            }

            if (missingColumnNames.Count == 0)
            {
                return null;
            }

            // On any missing name the out array is null and the error lists them all; e.g.
            // requesting ["A", "X"] when X is absent reports "X".
            columnOrdinals = null;
            return
                DataAdapterMethodError.CreateUnknownExternalError(
                    string.Format(CultureInfo.CurrentCulture,
                                  Elteno.Dxp.Data.Adapters.
                                      Oracle.Properties.Resources.StoredProcedureMissingColumns,
                                  string.Join(", ", missingColumnNames)));
        }
        #endregion

        #region Connection helper methods

        #region ExecuteQueryCore

        /// <summary>
        /// Main method for handling execution
        /// </summary>
        private DataAdapterMethodError ExecuteQueryCommon(SqlQuery query, CommandType commandType, string queryString, List<OracleParameter> parameters, Dictionary<string, SqlConstantValue> parameterValues, IList<string> storedProcedureColumns, QueryResultWriter resultWriter, IDictionary<string, string> logContext, OracleConnection connection, CancellationToken cancellationToken)
        {
            // Builds the diagnostic parameter list: for procedures each OracleParameter shows the
            // query's value when present, otherwise its placeholder value, otherwise "(Empty)", as
            // for a REF CURSOR.
            List<QueryParameterInfo> queryParameterInfos = new List<QueryParameterInfo>();
            if (parameters != null)
            {
                foreach (OracleParameter sqlParameter in parameters)
                {
                    string name = sqlParameter.ParameterName;
                    string value = parameterValues.TryGetValue(name, out SqlConstantValue sqlConstant) ? sqlConstant.Image : sqlParameter.Value?.ToString() ?? "(Empty)";
                    queryParameterInfos.Add(new QueryParameterInfo(name, value));
                }
            }
            else
            {
                // For text queries, parameters is null and the formatter's values are listed
                // directly.
                foreach (var kvp in parameterValues)
                {
                    queryParameterInfos.Add(new QueryParameterInfo(kvp.Key, kvp.Value.Image));
                }
            }

            // Reports the login user, or the current Windows identity when external authentication
            // is used, together with the configured server description.
            ReadOnlyAttributes dataSourceInfoAttributes = new ReadOnlyAttributes(new Dictionary<string, string>()
            {
                ["DatabaseUser"] = this.credentials != null ?
                    this.credentials.Username : 
                    DotNetRuntime.GetCurrentWindowsIdentityName(),
                ["Server"] = this.adapter.Settings.DataSourceInfoServerValue,
            });

            // QueryParameters is set to null rather than an empty list when there are no
            // parameters.
            var queryExecutionInfo = new MutableQueryExecutionInfo
            {
                QueryString = queryString,
                QueryParameters = queryParameterInfos.Count != 0 ? queryParameterInfos : null,
                DataSourceType = OracleAdapterFactory.TypeIdSingleton,
                DataSourceInfo = dataSourceInfoAttributes,
                LogContext = new ReadOnlyAttributes(logContext),
            }.AsImmutable();

            // The tracker service receives the execution info and runs QueryExecution as a
            // callback with its diagnostics object; its result is what this method returns.
            return ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(queryExecutionInfo, executionDiagnostics => QueryExecution(query, commandType, queryString, parameters, parameterValues, storedProcedureColumns, resultWriter, executionDiagnostics, connection, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Handles query execution.
        /// </summary>
        private DataAdapterMethodError QueryExecution(SqlQuery query, CommandType commandType, string queryString, List<OracleParameter> parameters, Dictionary<string, SqlConstantValue> parameterValues, IList<string> storedProcedureColumns, QueryResultWriter resultWriter, NativeQueryExecutionDiagnostics executionDiagnostics, OracleConnection connection, CancellationToken cancellationToken)
        {
            // Executes the command and streams every row into the SBDF writer; parameters non-null
            // means the procedure path, null means the text path.
            Stopwatch sw = Stopwatch.StartNew();
            try
            {
                List<Type> schemaColumnTypes = new List<Type>();
                // Fills schemaColumnTypes with one target type per output column, in the same
                // order as the writers built below.
                StdfTableMetadata tableMetadata = TypeInformation.GetSbdfTableMetadata(query, schemaColumnTypes);

                using (OracleCommand command = connection.CreateCommand())
                using (cancellationToken.Register(command.Cancel))
                {
                    command.CommandTimeout = this.adapter.Settings.CommandTimeout;
                    command.FetchSize = this.adapter.Settings.FetchSize;

                    command.CommandType = commandType;
                    command.CommandText = queryString;
                    // -1 makes the provider fetch LONG and LONG RAW values in full instead of a
                    // truncated prefix.
                    command.InitialLONGFetchSize = -1;

                    if (parameters != null)
                    {
                        foreach (OracleParameter sqlParameter in parameters)
                        {
                            // Cloning leaves the cached lists in OracleAdapterSchemaInfo
                            // untouched; the query's value replaces the placeholder when the query
                            // supplies one.
                            OracleParameter parameter = (OracleParameter)sqlParameter.Clone();
                            parameter.Value = parameterValues.TryGetValue(sqlParameter.ParameterName, out SqlConstantValue sqlConstant) ? sqlConstant.BoxedValue : sqlParameter.Value;
                            command.Parameters.Add(parameter);
                        }
                        command.Prepare();
                    }
                    else
                    {
                        // Text queries get their typed parameters from the formatter's values; an
                        // unmapped type stops execution with an error.
                        DataAdapterMethodError assignmentError = AssignParameterValues(command, queryString, parameterValues);

                        if (assignmentError != null)
                        {
                            return assignmentError;
                        }
                    }

                    using (OracleDataReader reader = command.ExecuteReader())
                    {
                        int itemCount = 0;
                        bool isTraceEnabled = Logger.IsTraceEnabled();
                        int columnCount = reader.FieldCount;
                        executionDiagnostics.NumberOfColumns = columnCount;
                        object[] objectValues = new object[columnCount];
                        // The writer is acquired with the metadata computed from the query, before
                        // any row is read.
                        SbdfTableWriter writer = resultWriter.AcquireSbdfTableWriter(tableMetadata);

                        int[] columnOrdinals;
                        // For procedures the selected columns are located by name, so the
                        // procedure's result can contain extra columns or list them in another
                        // order.
                        DataAdapterMethodError colOrdinalsMapError = GetColumnOrdinals(reader, storedProcedureColumns, out columnOrdinals);

                        if (colOrdinalsMapError != null)
                        {
                            return colOrdinalsMapError;
                        }

                        var valueWriters = CreateValueWriters(reader, writer, columnOrdinals, schemaColumnTypes);
                        while (reader.Read())
                        {
                            itemCount++;
                            // GetOracleValues fills the array with provider types such as
                            // OracleDecimal and OracleString, which is what the value writers
                            // cast.
                            reader.GetOracleValues(objectValues);
                            for (int i = 0; i < valueWriters.Count; i++)
                            {
                                var value = objectValues[columnOrdinals[i]];
                                // Every provider value implements INullable; a null is written as
                                // StdfValueType.Int.InvalidValue for any column type, without
                                // calling the column's value writer.
                                if (((System.Data.SqlTypes.INullable)value).IsNull)
                                {
                                    writer.AddValue(StdfValueType.Int.InvalidValue);
                                }
                                else
                                {
                                    valueWriters[i].Invoke(value);
                                }
                            }
                            // Cancellation is checked after each row, so a long read stops within
                            // one row of the request.
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                        executionDiagnostics.RecordsReturned = itemCount;

                        if (isTraceEnabled)
                        {
                            // Collect all column information for diagnostics logging
                            var columnStringList = tableMetadata.Columns.Select(c => FormatInvariant("{0} ({1})", c.Name, c.DataType)).ToList();
                            Logger.TraceFormat("Values added to SBDF table writer: {0}", string.Join(",", columnStringList));
                        }

                        cancellationToken.ThrowIfCancellationRequested();

                        // The writer is disposed only after all rows were added and the final
                        // cancellation check passed.
                        writer.Dispose();
                        sw.Stop();

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat(CultureInfo.InvariantCulture, "Oracle query completed in {0} ms. Retrieved {1} columns and {2} items.", sw.ElapsedMilliseconds, columnCount, itemCount);
                        }
                    }
                }

                return null;
            }
            catch (OracleException e)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query '{0}', generated from SQLQuery '{1}'", query, queryString), e);
                }
                // ORA-00904 becomes an unsupported-query error, ORA-00054 and ORA-12170 timeouts,
                // and all other numbers unknown query errors, each carrying the generated SQL
                // text.
                switch (e.Number)
                {
                    //ORA-00054: resource busy and acquire with NOWAIT specified 
                    case 54:
                    //ORA-00904: ""<column name>" : invalid identifier" 
                    case 904:
                    //ORA-12170: TNS:Connect timeout occurred 
                    case 12170:  
                        return e.Number == 904 ? DataAdapterMethodError.CreateUnsupportedExternalQueryError(e.Message, queryString) : DataAdapterMethodError.CreateQueryTimeoutError(e.Message, queryString);
                    default:
                        return DataAdapterMethodError.CreateUnknownExternalQueryError(e.Message, queryString);
                }
            } 
            catch (Exception) 
            {
                cancellationToken.ThrowIfCancellationRequested(); 
                throw; 
            }
        }

        #endregion

        #region GetTableSchemasCore & GetTableRelationsCore

        /// <summary>
        /// Builds table and procedure schemas, including primary keys, for the selected tables.
        /// </summary>
        private DataAdapterMethodError GetTableSchemasCoreImpl(IEnumerable<TableIdentifier> selectedTables, MutableDataSchema schema)
        {
            // Steps run in order on one connection: build tables and procedures, read index
            // columns, then add primary keys; the first error stops the rest.
            using (OracleConnection connection = new OracleConnection(this.ConnectionString))
            {
                DataAdapterMethodError error = TryOpenConnection(connection);
                if (error != null)
                {
                    return error;
                }

                Dictionary<string, MutableDataTableSchema> tables;
                // Materialised once because the selection is enumerated by three separate steps.
                TableIdentifier[] tableSelection = selectedTables as TableIdentifier[] ?? selectedTables.ToArray();

                error = CreateSchemaTablesAndProcedures(connection, tableSelection, schema, out tables);
                if (error != null)
                {
                    return error;
                }

                Dictionary<TableIdentifier, Dictionary<IndexIdentifier, string[]>> indexColumnMap;
                error = GetIndexColumnMap(connection, tableSelection, out indexColumnMap);
                if (error != null)
                {
                    return error;
                }

                error = BuildPrimaryKeys(connection, tableSelection, tables, indexColumnMap);
                if (error != null)
                {
                    return error;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the foreign key relations of the selected tables, following referenced tables when recursive.
        /// </summary>
        private DataAdapterMethodError GetTableRelationsCoreImpl(IEnumerable<TableIdentifier> selectedTables, bool recursive, MutableDataSchema schema)
        {
            // Loads the selected tables, follows their foreign keys to the tables they reference,
            // and adds relations whose column lists can be paired.
            try
            {
                using (OracleConnection connection = new OracleConnection(this.ConnectionString))
                {
                    DataAdapterMethodError error = TryOpenConnection(connection);
                    if (error != null)
                    {
                        return error;
                    }

                    List<TableIdentifier> tableSelection = selectedTables.ToList();
                    Queue<TableIdentifier> pendingTables = new Queue<TableIdentifier>(tableSelection);
                    List<TableIdentifier> addedTables = new List<TableIdentifier>();
                    Dictionary<string, MutableDataTableSchema> tables = new Dictionary<string, MutableDataTableSchema>();
                    List<Tuple<TableIdentifier, TableIdentifier, IndexIdentifier, IndexIdentifier>> foreignKeys = new List<Tuple<TableIdentifier, TableIdentifier, IndexIdentifier, IndexIdentifier>>();
                    // In non-recursive mode each dequeued entry uses up one level, so only as many
                    // entries as were selected are processed, which the FIFO queue makes the
                    // selected tables; e.g. select A with A referencing B and B referencing C:
                    // non-recursive loads A and B but reads foreign keys only for A, recursive
                    // follows A, B and C.
                    int remainingLevels = tableSelection.Count;

                    while (pendingTables.Count > 0 && remainingLevels > 0)
                    {
                        TableIdentifier tableIdentifier = pendingTables.Dequeue();
                        // Tables already loaded are skipped, which also stops the walk from
                        // looping on cyclic references.
                        if (!tables.ContainsKey(tableIdentifier.Name))
                        {
                            MutableDataTableSchema table;
                            error = CreateASchemaTable(connection, tableIdentifier, schema, out table);
                            if (error != null)
                            {
                                return error;
                            }

                            tables.Add(tableIdentifier.Name, table);
                            addedTables.Add(tableIdentifier);

                            DataTable foreignKeysTable;
                            error = MetadataLoader.GetMetadata(connection, "ForeignKeys", new[] { tableIdentifier.DisplayGroup, tableIdentifier.DisplayName }, out foreignKeysTable, Logger);
                            if (error != null)
                            {
                                return error;
                            }

                            // Each foreign key row is recorded as (foreign table, primary table,
                            // foreign constraint, primary constraint), all built with the
                            // owner#name scheme.
                            foreignKeys.AddRange(foreignKeysTable.Rows.Cast<DataRow>().Select(row => Tuple.Create(
                                CreateTableIdentifier((string)row["FOREIGN_KEY_OWNER"], (string)row["FOREIGN_KEY_TABLE_NAME"]),
                                CreateTableIdentifier((string)row["PRIMARY_KEY_OWNER"], (string)row["PRIMARY_KEY_TABLE_NAME"]),
                                CreateIndexIdentifier((string)row["FOREIGN_KEY_OWNER"], (string)row["FOREIGN_KEY_CONSTRAINT_NAME"]),
                                CreateIndexIdentifier((string)row["PRIMARY_KEY_OWNER"], (string)row["PRIMARY_KEY_CONSTRAINT_NAME"]))));

                            // Referenced tables not yet loaded are queued; one table may be queued
                            // more than once, and the ContainsKey check absorbs the repeats.
                            foreach (TableIdentifier referencedTable in foreignKeysTable.Rows.Cast<DataRow>()
                                .Where(row => !tables.ContainsKey(CreateInvariantUniqueName((string)row["PRIMARY_KEY_OWNER"], (string)row["PRIMARY_KEY_TABLE_NAME"])))
                                .Select(row => CreateTableIdentifier((string)row["PRIMARY_KEY_OWNER"], (string)row["PRIMARY_KEY_TABLE_NAME"])))
                            {
                                pendingTables.Enqueue(referencedTable);
                            }
                        }

                        if (!recursive)
                        {
                            remainingLevels--;
                        }
                    }

                    // Add the referenced tables that were not followed
                    while (pendingTables.Count > 0)
                    {
                        // Tables still queued are loaded without reading their own foreign keys,
                        // so relations can point at them.
                        TableIdentifier tableIdentifier = pendingTables.Dequeue();
                        if (!tables.ContainsKey(tableIdentifier.Name))
                        {
                            MutableDataTableSchema table;
                            error = CreateASchemaTable(connection, tableIdentifier, schema, out table);
                            if (error != null)
                            {
                                return error;
                            }

                            tables.Add(tableIdentifier.Name, table);
                            addedTables.Add(tableIdentifier);
                        }
                    }

                    Dictionary<TableIdentifier, Dictionary<IndexIdentifier, string[]>> indexColumnMap;
                    // Index columns are read only for tables loaded here, and are used both for
                    // primary keys and for the primary side of each relation.
                    error = GetIndexColumnMap(connection, addedTables, out indexColumnMap);
                    if (error != null)
                    {
                        return error;
                    }

                    error = BuildPrimaryKeys(connection, addedTables, tables, indexColumnMap);
                    if (error != null)
                    {
                        return error;
                    }

                    foreach (var foreignKey in foreignKeys)
                    {
                        TableIdentifier foreignTableIdentifier = foreignKey.Item1;
                        TableIdentifier primaryTableIdentifier = foreignKey.Item2;
                        IndexIdentifier foreignConstraint = foreignKey.Item3;
                        IndexIdentifier primaryConstraint = foreignKey.Item4;

                        MutableDataTableSchema foreignTable, primaryTable;
                        // A relation is only built when both of its tables were loaded.
                        if (tables.TryGetValue(foreignTableIdentifier.Name, out foreignTable) && tables.TryGetValue(primaryTableIdentifier.Name, out primaryTable))
                        {
                            DataTable foreignKeyColumnsTable;
                            error = MetadataLoader.GetMetadata(connection, "ForeignKeyColumns", new[] { foreignTableIdentifier.DisplayGroup, foreignTableIdentifier.DisplayName }, out foreignKeyColumnsTable, Logger);
                            if (error != null)
                            {
                                return error;
                            }

                            // Foreign key columns of the foreign table are ordered by POSITION.
                            string[] foreignColumnNames = foreignKeyColumnsTable.Rows.Cast<DataRow>().OrderBy(row => row["POSITION"]).Select(row => (string)row["COLUMN_NAME"]).ToArray();

                            Dictionary<IndexIdentifier, string[]> indexes;
                            string[] primaryColumnNames;
                            // Requires the primary constraint's index to be known and both column
                            // lists to have the same length; columns are then paired by position,
                            // e.g. foreign [X_ID, Y_ID] with primary [ID1, ID2] gives X_ID–ID1 and
                            // Y_ID–ID2.
                            if (indexColumnMap.TryGetValue(primaryTableIdentifier, out indexes) && indexes.TryGetValue(primaryConstraint, out primaryColumnNames) && foreignColumnNames.Length == primaryColumnNames.Length)
                            {
                                MutableDataRelationSchema relation = schema.AddRelation(foreignConstraint.IndexName, primaryTable, foreignTable);
                                int index = 0;
                                foreach (string foreignColumnName in foreignColumnNames)
                                {
                                    string primaryColumnName = primaryColumnNames[index];
                                    // SingleOrDefault gives null when the column was dropped from
                                    // the schema as unsupported.
                                    MutableDataColumnSchema primaryColumn = primaryTable.Columns.SingleOrDefault(c => c.Name == primaryColumnName);
                                    MutableDataColumnSchema foreignColumn = foreignTable.Columns.SingleOrDefault(c => c.Name == foreignColumnName);
                                    relation.AddColumnPair(primaryColumn, foreignColumn);
                                    index++;
                                }
                            }
                        }
                    }
                }

                return null;
            }
            catch (OracleException ex)
            {
                // Oracle errors become an unknown external error; other exceptions propagate.
                Logger.Info("Failed to retrieve foreign keys.", ex);
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }
        #endregion

        #region GetAdapterSchemaInfoCore

        /// <summary>
        /// Loads each procedure's argument list as OracleParameter objects and stores them under a
        /// "group.name" key, which ExecuteStoredProcedureQuery later uses to call the procedure.
        /// </summary>
        private DataAdapterMethodError GetAdapterSchemaInfoCoreImpl(DataSchema dataSchema, OracleAdapterSchemaInfo adapterSchemaInfo)
        {
            // Only used to test whether any stored procedure exists; with none, the method returns
            // without opening a connection.
            var tables = new HashSet<string>(dataSchema.Tables.Where(t => t.Attributes.ContainsKey(IsStoredProcedureAttributeName)).Select(t => t.Name));

            if (tables.Count == 0)
            {
                return null;
            }

            try
            {
                using (OracleConnection connection = new OracleConnection(this.ConnectionString))
                {
                    DataAdapterMethodError openConnectionError = TryOpenConnection(connection);

                    if (openConnectionError != null)
                    {
                        return openConnectionError;
                    }

                    // The loop visits every table of dataSchema, each with its own ARGUMENTS
                    // query.
                    foreach (var dataTableSchema in dataSchema.Tables)
                    {
                        DataTable paramsTable;
                        string[] procedureRestrictions = new[] { dataTableSchema.Group, null, dataTableSchema.DisplayName };

                        DataAdapterMethodError error = MetadataLoader.GetMetadata(connection, "ARGUMENTS", procedureRestrictions, out paramsTable, Logger);
                        if (error != null)
                        {
                            return error;
                        }

                        // Arguments are ordered by POSITION so the parameter list follows the
                        // procedure's signature.
                        var parameters = paramsTable.Rows.Cast<DataRow>().OrderBy(row => row["POSITION"]).Select(row => new { ParameterName = (string)row["ARGUMENT_NAME"], Type = (string)row["DATA_TYPE"], Direction = (string)row["IN_OUT"] });

                        List<OracleParameter> oracleParameters = new List<OracleParameter>();

                        foreach (var p in parameters)
                        {
                            OracleParameter oracleParameter;

                            // A single argument of an unsupported type fails the whole call.
                            error = CreateOracleParameter(p.ParameterName, p.Type, p.Direction, out oracleParameter);
                            if (error != null)
                            {
                                return error;
                            }

                            oracleParameters.Add(oracleParameter);
                        }

                        // The key joins group and display name with a dot, e.g. group "HR" and
                        // name "GET_EMP" give "HR.GET_EMP", the same form
                        // ExecuteStoredProcedureQuery builds for its lookup.
                        adapterSchemaInfo.SetParameters(dataTableSchema.Group + "." + dataTableSchema.DisplayName,
                                                        oracleParameters);
                    }
                    return null;
                }
            }
            catch (OracleException ex)
            {
                Logger.Info("Failed to retrieve adapter schema info.", ex);
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }
        #endregion

        #region GetCompleteTableSchemaCore

        /// <summary>
        /// Reloads schema metadata for the supplied query object.
        /// </summary>
        private DataAdapterMethodError GetCompleteTableSchemaCoreImpl(
            MutableDataTableSchema tableSchema, CancellationToken cancellationToken
            )
        {
            // Reads the owner and procedure name stored on the table by CreateAProcedure.
            string displayGroup = tableSchema.Attributes["Group"];
            string displayTable = tableSchema.Attributes["TableDisplayName"];
            // The dotted owner.procedure name is used as the command text and in error messages.
            string procedure = FormatInvariant("{0}.{1}", displayGroup, displayTable);

            string[] tableRestrictions = new[] { displayGroup, null, displayTable };

            try
            {
                using (OracleConnection connection = new OracleConnection(this.ConnectionString))
                {
                    DataAdapterMethodError dataAdapterMethodError = TryOpenConnection(connection);
                    if (dataAdapterMethodError != null)
                    {
                        return dataAdapterMethodError;
                    }

                    DataTable tablesTable;
                    dataAdapterMethodError = MetadataLoader.GetMetadata(connection, "ARGUMENTS", tableRestrictions, out tablesTable, Logger);
                    if (dataAdapterMethodError != null)
                    {
                        return dataAdapterMethodError;
                    }

                    var parameters =
                        tablesTable.Rows.Cast<DataRow>().OrderBy(row => row["POSITION"]).Select(row => new
                        {
                            ParameterName = (string)row["ARGUMENT_NAME"],
                            Type = (string)row["DATA_TYPE"],
                            InOrOut = (string)row["IN_OUT"],
                        });

                    using (OracleCommand cmd = connection.CreateCommand())
                    using (cancellationToken.Register(cmd.Cancel))
                    {
                        cmd.CommandTimeout = this.adapter.Settings.CommandTimeout;
                        cmd.FetchSize = this.adapter.Settings.FetchSize;

                        // The procedure is prepared with placeholder parameters, and the
                        // SchemaOnly read below asks the provider for result column information
                        // only.
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = procedure;
                        foreach (var parameter in parameters)
                        {
                            OracleParameter oraParameter = null;

                            dataAdapterMethodError = CreateOracleParameter(parameter.ParameterName, parameter.Type, parameter.InOrOut, out oraParameter);
                            if (dataAdapterMethodError != null)
                            {
                                return dataAdapterMethodError;
                            }

                            cmd.Parameters.Add(oraParameter);
                        }
                        cmd.Prepare();

                        // CommandBehavior.SchemaOnly asks for column information without fetching
                        // rows.
                        using (OracleDataReader reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            DataTable schemaTable = reader.GetSchemaTable();

                            // A null schema table means the call produced no result set, which is
                            // reported as an error naming the procedure.
                            if (schemaTable == null)
                            {
                                return DataAdapterMethodError.CreateUnknownExternalQueryError(Elteno.Dxp.Data.Adapters.Oracle.Properties.Resources.StoredProcedureReturnedNoResultSet, procedure);
                            }

                            // The result columns are added straight into the mutable copy that
                            // GetCompleteTableSchemaCore returns.
                            dataAdapterMethodError = MapColumnsFromCustomQueryToDxp(tableSchema, schemaTable);

                            if (dataAdapterMethodError != null)
                            {
                                return dataAdapterMethodError;
                            }
                            foreach (var c in tableSchema.Columns)
                            {
                                // Every column of the procedure result is marked as not supporting
                                // on-demand filters.
                                c.Attributes["SupportsDataOnDemandFilter"] = bool.FalseString;
                            }

                            return null;
                        }
                    }
                }
            }
            catch (OracleException ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Cancellation is checked first; then ORA-00054 and ORA-12170 become timeout
                // errors tagged "Procedure[...]", and other numbers are logged and returned as
                // unknown query errors.
                switch (ex.Number)
                {
                    //ORA-00054: resource busy and acquire with NOWAIT specified 
                    case 54:
                    //ORA-12170: TNS:Connect timeout occurred 
                    case 12170:
                        return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, "Procedure[" + procedure + "]");
                    default:
                        if (Logger.IsErrorEnabled)
                        {
                            Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute stored procedure: {0}", procedure), ex);
                        }
                        return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, procedure);
                }
            }
            catch (Exception)
            {
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
        }
        #endregion

        #region ExecuteQueryCore

        /// <summary>
        /// Handles the execution of queries that are not stored procedures.
        /// </summary>
        private DataAdapterMethodError ExecuteTextQuery(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext, OracleConnection connection, CancellationToken cancellationToken)
        {
            // Transformation failure returns a dedicated error before any SQL text is generated.
            SqlQuery sqlQuery = Transform(query);

            if (sqlQuery == null)
            {
                return DataAdapterMethodError.CreateQueryTransformationError();
            }

            // The validator checks the transformed query, not the original one.
            DataAdapterMethodError validityError = OracleSqlQueryValidator.Validate(sqlQuery);

            if (validityError != null)
            {
                return validityError;
            }

            // If the server version cannot be parsed the formatter receives a null version array
            // instead of failing the query.
            if (TryParseServerVersion(connection.ServerVersion, out int[] queryGenerationVersionArray) != null)
            {
                queryGenerationVersionArray = null;
            }

            // The formatter returns SQL text with named placeholders and fills parameters with
            // their typed values, which QueryExecution binds through AssignParameterValues.
            string adaptedQuery = OracleSqlQueryFormatter.FormatQueryNamedParameters(sqlQuery, schema.DataSchema, out Dictionary<string, SqlConstantValue> parameters, queryGenerationVersionArray);

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Running Oracle query: {0}", adaptedQuery);
                if (parameters.Count > 0)
                {
                    string parametersString = string.Join(", ", parameters.Keys.Zip(parameters.Values, (key, value) => key + "=" + value.BoxedValue));
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Parameters: {0}", parametersString);
                }
            }

            // Null for the OracleParameter list selects the text-query binding path, and null for
            // the column list means all result columns in reader order.
            return ExecuteQueryCommon(query, CommandType.Text, adaptedQuery, null, parameters, null, resultWriter, logContext, connection, cancellationToken);
        }

        /// <summary>
        /// Handles the execution of stored procedures.
        /// </summary>
        private DataAdapterMethodError ExecuteStoredProcedureQuery(
            SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext, OracleConnection connection, CancellationToken cancellationToken)
        {
            // IsStoredProcedure has already required a plain table name in FROM before this path
            // is chosen, so the cast matches what was checked.
            SqlTableNameReference tableRef = (SqlTableNameReference)query.FromClause.TableReference;
            DataTableSchema table = schema.DataSchema.Tables[tableRef.TableName.Name];

            // Built as "Group.TableDisplayName", the same key GetAdapterSchemaInfoCoreImpl stored
            // the parameters under.
            string procedure = FormatInvariant("{0}.{1}", table.Group, table.TableDisplayName);

            // Each select item is cast to a plain column name; these names pick result columns by
            // name in GetColumnOrdinals.
            List<string> columnNames = query.SelectClause.Columns.Select(c => ((SqlColumnName)c.Expression).ColumnName).ToList();

            Dictionary<string, SqlConstantValue> parameters = new Dictionary<string, SqlConstantValue>();
            
            foreach (var kvp in query.Parameters)
            {
                // SingleOrDefault binds exactly one value per parameter, stores null when there is
                // none, and throws InvalidOperationException when there is more than one.
                parameters[kvp.Key] = kvp.Value.AsSqlConstantValues().SingleOrDefault();
            }

            // The schema's adapter info must be the OracleAdapterSchemaInfo filled by
            // GetAdapterSchemaInfoCore; its parameter list for this procedure is cloned per
            // execution in QueryExecution.
            OracleAdapterSchemaInfo oracleAdapterSchemaInfo = (OracleAdapterSchemaInfo)schema.AdapterSchemaInfo;

            return ExecuteQueryCommon(query, CommandType.StoredProcedure, procedure, oracleAdapterSchemaInfo.GetParameters(procedure), parameters, columnNames, resultWriter, logContext, connection, cancellationToken);
        }
        #endregion
        #endregion
    }
}
