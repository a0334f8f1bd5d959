/*
 * Connects the data adapter to its database over ODBC and serves metadata listing, schema loading,
 * prompts, custom query validation and query execution. Most operations open their own short-lived
 * OdbcConnection from a connection string rebuilt from adapter settings and credentials, do their
 * work, and dispose it. Metadata work is delegated to relational, information-view and
 * custom-query metadata loaders; each loader is acquired before use and released with Idle in a
 * finally block. Queries run either as a generated CALL statement for stored procedures or as
 * transformed and formatted SQL text, and rows stream through per-column converter delegates into
 * a table writer. Driver exceptions are turned into typed method errors by native error code, and
 * most failure paths check the cancellation token first so a requested cancellation takes
 * precedence over the error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

using log4net;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Hana.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;
using static Elteno.Dxp.Data.Adapters.Hana.HanaVariableMetadata;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    /// <summary>
    /// Connects to SAP HANA.
    /// </summary>
    internal sealed class HanaAdapterConnection : DataAdapterConnection
    {
        /// <summary>
        /// Shared by all instances; many branches test IsDebugEnabled or IsErrorEnabled before
        /// building a message, so the formatting cost is only paid when that level is on.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof (HanaAdapterConnection));
        /// <summary>
        /// Cached Type objects, compared by reference in CreateValueWriter: TimeSpan, Guid and
        /// byte[] all report TypeCode.Object, so the type code alone cannot tell these runtime
        /// column types apart.
        /// </summary>
        private static readonly Type TimespanType = typeof (TimeSpan);
        private static readonly Type GuidType = typeof (Guid);
        private static readonly Type BytesType = typeof (byte[]);

        /// <summary>
        /// Groups lower-case database type names under the value type they belong to. Each name
        /// appears under exactly one value type, so going from a name back to its value type is
        /// unambiguous, while one value type can own several names, e.g. both "float" and "real"
        /// sit under Float.
        /// </summary>
        internal static readonly IDictionary<DataValueType, string[]> TypeMappings = new Dictionary<DataValueType, string[]>
        {
            {DataValueType.String, new[] {"alphanum", "shorttext", "varchar", "nvarchar"}},
            {DataValueType.Int, new[] {"integer", "smallint", "tinyint"}},
            {DataValueType.Double, new[] {"double"}},
            {DataValueType.DateTime, new[] {"seconddate", "timestamp"}},
            {DataValueType.Long, new[] {"bigint"}},
            {DataValueType.Float, new[] {"float", "real"}},
            {DataValueType.Date, new[] {"date"}},
            {DataValueType.Time, new[] {"time"}},
            {DataValueType.Decimal, new[] {"decimal", "smalldecimal"}}
        };

        /// <summary>
        /// Source of connection settings, capabilities and command timeout for every operation on
        /// this connection.
        /// </summary>
        private readonly HanaAdapter adapter;
        /// <summary>
        /// May be null; ExecuteQueryCore then reports the current Windows identity as the database
        /// user instead of a username.
        /// </summary>
        private readonly AdapterCredentialsValue credentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaAdapterConnection" /> class.
        /// </summary>
        /// <param name="adapter">The adapter.</param>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="credentials"></param>
        public HanaAdapterConnection(HanaAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials) : base(executionContext)
        {
            // The metadata query hints are resolved once, at construction, and reused for every
            // metadata loader this connection acquires, so later changes to settings or
            // preferences are not seen by an existing instance.
            this.adapter = adapter;
            this.credentials = credentials;

            //Setup Metadata query hints
            MetadataQueryHints = CreateMetadataQueryHints(executionContext);
        }

        /// <summary>
        /// Optimizer hints to be used when querying system tables.
        /// </summary>
        public string MetadataQueryHints { get; }

        /// <summary> Gets the adapter that created this connection. </summary>
        /// <value>The adapter that created this connection.</value>
        public HanaAdapter Adapter => this.adapter;

        /// <summary>
        /// Rebuilt on every read from the current settings, the credentials and the client
        /// information service, so each operation that opens a connection gets a freshly built
        /// string.
        /// </summary>
        private string ConnectionString => this.adapter.ConnectionSettings.BuildConnectionString(this.credentials, this.ExecutionContext.GetService<IClientInformationService>());

        /// <summary>
        /// Opens the connection. Uses the connection timeout in the given connection.
        /// Returns the error if the connection could not be opened.
        /// </summary>
        /// <param name="connection">An odbc connection.</param>
        /// <param name="connectionTimeout">Timeout for creating a connection in seconds. If 0, no timeout is imposed.</param>
        /// <returns>An error or null if connection was opened</returns>
        internal static DataAdapterMethodError TryOpenConnection(OdbcConnection connection, int? connectionTimeout)
        {
            // Only OdbcException is caught and mapped; any other exception from setting the
            // timeout or opening propagates. On success the connection is left open and the caller
            // stays responsible for disposing it.
            try
            {
                // The timeout is applied only when a value is given, and before Open because it
                // governs the open attempt itself; null leaves the connection's existing timeout
                // untouched.
                if (connectionTimeout.HasValue) connection.ConnectionTimeout = connectionTimeout.Value;
                connection.Open();
                return null;
            }
            catch (OdbcException ex)
            {
                return ToDataAdapterMethodError(ex);
            }
        }

        /// <summary>
        /// Opens and immediately disposes a connection built from the string, so it acts as a
        /// probe: it returns the mapped error, or null when the open succeeded.
        /// </summary>
        internal static DataAdapterMethodError TryOpenConnection(string connectionString, int? connectionTimeout)
        {
            using (var connection = new OdbcConnection(connectionString))
            {
                return TryOpenConnection(connection, connectionTimeout);
            }
        }

        /// <summary>
        /// Runs the full execution path and writes the binary result to the given stream, with no
        /// cancellation and an empty log context. The BinaryWriter is not disposed here, so the
        /// caller keeps ownership of the stream.
        /// </summary>
        internal DataAdapterMethodError ExecuteQueryTest(SqlQuery query, AdapterDataSchema schema, Stream stream)
            => this.ExecuteQueryCore(query, schema, QueryResultWriter.Create(new BinaryWriter(stream)), CancellationToken.None, new Dictionary<string, string>());

        /// <summary>
        /// Reads the distinct values of one column for a prompt value list. The out node is always
        /// assigned: on a connection or ODBC failure it is empty and the error is returned; on
        /// success it holds one child per non-null value in reader order; any other exception is
        /// rethrown.
        /// </summary>
        internal DataAdapterMethodError LoadValueColumn(string valueColumnName, string tableName, string sqlDataTypeName, CancellationToken cancellationToken, out ValuesNode output)
        {
            var resultContainer = new MutableValuesNode();
            // Embedded double quotes in the column name are doubled so the alias and column remain
            // valid quoted identifiers; tableName is inserted verbatim, so the caller must pass it
            // already quoted.
            var columnAlias = "ALIAS_" + valueColumnName.ReplaceOrdinal("\"", "\"\"");
            // Example: column REGION and table "S"."T" give SELECT DISTINCT
            // "ALIAS_REGION"."REGION" AS "REGION" FROM "S"."T" AS "ALIAS_REGION", so the column is
            // qualified by the alias given to the table.
            var query = string.Format(CultureInfo.InvariantCulture, "SELECT DISTINCT \"{0}\".\"{1}\" AS \"{1}\" FROM {2} AS \"{0}\"",
                                                                    columnAlias,
                                                                    valueColumnName.ReplaceOrdinal("\"", "\"\""),
                                                                    tableName);
            // Ties together the debug log lines of this execution and identifies the command to
            // TryCancel.
            var queryId = Guid.NewGuid();
            try
            {
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    // Uses the adapter's connection timeout; on failure the method returns at once
                    // with an empty node so the out parameter is still set.
                    var connectionError = TryOpenConnection(connection, this.adapter.ConnectionSettings.ConnectionTimeout);
                    if (connectionError != null)
                    {
                        output = resultContainer.AsImmutable();
                        return connectionError;
                    }
                    // Stacked using statements dispose in reverse order, so the cancellation
                    // registration is removed before the command is disposed and a late
                    // cancellation cannot call TryCancel on a disposed command.
                    using (var command = connection.CreateCommand())
                    using (cancellationToken.Register(() => command.TryCancel(queryId, Logger)))
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = query;
                        command.CommandTimeout = this.Adapter.CommandTimeout;
                        // Command timeout comes from the adapter, and the command is prepared
                        // before execution, matching RunQuery.
                        command.Prepare();

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("Start executing prepared query '{0}' ({1}).", queryId, !string.IsNullOrEmpty(command.CommandText) ? command.CommandText : "Empty");
                        }

                        var stopWatch = Stopwatch.StartNew();

                        using (var reader = command.ExecuteReader())
                        {
                            // A cancellation that arrived while ExecuteReader was running is
                            // raised here, before any row is read.
                            cancellationToken.ThrowIfCancellationRequested();

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("ExecuteReader method for query '{0}' completed in {1} ms.", queryId, stopWatch.ElapsedMilliseconds);
                            }

                            int rows = 0;
                            int cellValues = 0;
                            // The buffer is sized to the reader's field count because GetValues
                            // fills as many slots as the array holds, but only the first column,
                            // values[0], is turned into list entries.
                            int columns = reader.FieldCount;
                            var values = new object[columns];
                            long elapsedMilliSeconds1 = stopWatch.ElapsedMilliseconds;
                            while (reader.Read())
                            {
                                rows++;
                                // GetValues returns how many values it copied; the running total
                                // only feeds the final debug message.
                                cellValues += reader.GetValues(values);
                                var value = values[0];
                                // NULL values are skipped entirely, so they produce no list entry
                                // and no cancellation check.
                                if (!(value is DBNull))
                                {
                                    // Try to deal with some of the more complex things around time, convert them to strings
                                    string sValue;
                                    try
                                    {
                                        // The type name is upper-cased with the invariant culture,
                                        // so "date" and "DATE" pick the same branch. Each branch
                                        // unboxes to one specific CLR type; if the boxed value has
                                        // another type the cast throws, and the catch below falls
                                        // back to value.ToString(), so one odd value never aborts
                                        // the whole list.
                                        switch (sqlDataTypeName.ToUpperInvariant())
                                        {
                                            case "DATE":
                                                sValue = ((DateTime) value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                                                break;
                                            case "TIME":
                                                sValue = ((DateTime) value).ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                                                break;
                                            case "SECONDDATE":
                                                sValue = ((DateTime) value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                                break;
                                            case "TIMESTAMP":
                                                // TIMESTAMP keeps seven fractional digits, the full
                                                // tick precision of DateTime, whereas SECONDDATE
                                                // drops the fraction and DATE and TIME keep only
                                                // their own part.
                                                sValue = ((DateTime) value).ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture);
                                                break;
                                            // decimal.ToString keeps the value's scale, so
                                            // 1234.50m becomes "1234.50"; all numeric branches use
                                            // the invariant culture, so the separator is always
                                            // "." whatever the user's culture.
                                            case "DECIMAL":
                                            case "SMALLDECIMAL":
                                            case "DEC":
                                                var decimalVal = (decimal) value;
                                                sValue = decimalVal.ToString(CultureInfo.InvariantCulture);
                                                break;
                                            case "DOUBLE":
                                                var doubleVal = (double) value;
                                                sValue = doubleVal.ToString("G", CultureInfo.InvariantCulture);
                                                break;
                                            case "REAL":
                                                var realVal = (float) value;
                                                sValue = realVal.ToString("G", CultureInfo.InvariantCulture);
                                                break;
                                            case "FLOAT":
                                                var floatVal = (double) value;
                                                sValue = floatVal.ToString("G", CultureInfo.InvariantCulture);
                                                break;
                                            case "INTEGER":
                                                var intVal = (int) value;
                                                sValue = intVal.ToString(CultureInfo.InvariantCulture);
                                                break;
                                            case "BIGINT":
                                                var longValue = (long) value;
                                                sValue = longValue.ToString(CultureInfo.InvariantCulture);
                                                break;
                                            case "SMALLINT":
                                            case "TINYINT":
                                                var shortValue = (int) value;
                                                sValue = shortValue.ToString(CultureInfo.InvariantCulture);
                                                break;
                                            // Any type name not listed above, such as the string
                                            // types, uses the value's own ToString.
                                            default:
                                                sValue = value.ToString();
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // The conversion failure is only logged at warning level,
                                        // and the plain ToString result is used instead.
                                        Logger.Warn("Conversion error for " + value, ex);
                                        sValue = value.ToString();
                                    }
                                    // Text and Value are the same string, so what the user sees is
                                    // exactly what is sent back when the entry is selected.
                                    var newChild = new MutableValuesNode
                                    {
                                        Text = sValue,
                                        Value = sValue
                                    };
                                    resultContainer.Children.Add(newChild);
                                    // Checking after each added value lets a long value list stop
                                    // part-way through the read.
                                    cancellationToken.ThrowIfCancellationRequested();
                                }
                            }
                            // Catches a cancellation that came in after the last row, so a
                            // cancelled load never returns a result.
                            cancellationToken.ThrowIfCancellationRequested();
                            stopWatch.Stop();

                            if (Logger.IsDebugEnabled)
                            {
                                // Reading time is the total elapsed time minus the time already
                                // spent when reading began.
                                Logger.DebugFormat("Reading data for query '{0}' completed in {1} milliseconds.", queryId, stopWatch.ElapsedMilliseconds - elapsedMilliSeconds1);
                                Logger.DebugFormat(
                                    CultureInfo.InvariantCulture,
                                    "Finished executing query '{0}' in {1} ms. Retrieved {2} columns, {3} rows and {4} records in total.",
                                    queryId,
                                    stopWatch.ElapsedMilliseconds,
                                    columns,
                                    rows,
                                    cellValues);
                            }
                        }
                    }
                }
            }
            catch (OdbcException ex)
            {
                // A requested cancellation takes precedence: a command aborted through TryCancel
                // surfaces as OperationCanceledException instead of being returned as an adapter
                // error.
                cancellationToken.ThrowIfCancellationRequested();
                if (Logger.IsErrorEnabled) Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query '{0}'", query), ex);
                output = new MutableValuesNode().AsImmutable();
                return ToDataAdapterMethodError(ex);
            }
            catch (Exception)
            {
                // Other exceptions are rethrown unchanged, except that a pending cancellation is
                // raised in their place.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
            // Reached only when the read finished without error or cancellation.
            output = resultContainer.AsImmutable();
            return null;
        }

        #region DataAdapterConnection Members

        /// <summary>
        /// Returns a list of non-recursive tables.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="tables">The list of table identifiers.</param>
        /// <returns>An error string if an error occurred, otherwise null.</returns>
        protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            // Stays null unless the whole listing succeeds.
            tables = null;

            // Results are merged by table name; when a name comes back from both listings, the
            // information-view entry, written later, replaces the relational one.
            var temp = new Dictionary<string, TableIdentifier>();
            var result = CancellationHelper.Execute(cancellationToken, () =>
            {
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    // On a failed open the lambda returns the error, so the tables output remains
                    // null.
                    if (!this.TryOpenConnection(connection, out var error))
                    {
                        return error;
                    }

                    RelationalMetadataLoader relationalLoader = null;
                    InformationViewsMetadataLoader informationViewsLoader = null;
                    var settings = (HanaOdbcConnectionSettings) this.Adapter.ConnectionSettings;
                    try
                    {
                        var clientInformation = this.ExecutionContext.GetService<IClientInformationService>();
                        // Relational objects are listed unless the connection is set to
                        // information views only, and views are listed unless it is set to
                        // relational data only, so any other setting, such as Legacy0, lists both
                        // kinds over the same open connection.
                        if (!settings.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.InformationViews))
                        {
                            relationalLoader = RelationalMetadataLoader.Acquire(this.Adapter, this.MetadataQueryHints, clientInformation, this.credentials);
                            // Whether system objects are included is taken from the connection
                            // settings.
                            relationalLoader.ListRelationalTables(connection, settings.IsIncludeSystem, cancellationToken, out var relResult);
                            foreach (var item in relResult)
                            {
                                temp[item.Name] = item;
                            }
                        }

                        // Checked between the two listings so a cancellation skips the second one.
                        cancellationToken.ThrowIfCancellationRequested();

                        if (!settings.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.RelationalData))
                        {
                            informationViewsLoader = InformationViewsMetadataLoader.Acquire(this.Adapter, this.MetadataQueryHints, clientInformation, this.credentials);
                            informationViewsLoader.ListInformationViews(connection, cancellationToken, out var infresult);
                            foreach (var item in infresult)
                            {
                                temp[item.Name] = item;
                            }
                        }
                    }
                    catch (OdbcException ex)
                    {
                        // Cancellation is checked first, so an ODBC error caused by cancelling
                        // surfaces as cancellation rather than as a returned error.
                        cancellationToken.ThrowIfCancellationRequested();
                        return ToDataAdapterMethodError(ex);
                    }
                    finally
                    {
                        //Return any AdapterSchema that has been opened in this iteration
                        relationalLoader?.Idle();
                        informationViewsLoader?.Idle();
                    }
                }

                return null;
            });

            // Only a successful run exposes the merged values; they are not sorted by name.
            if (result == null)
            {
                tables = temp.Values.ToList();
                Logger.Trace(tables);
            }

            return result;
        }

        /// <summary>
        /// Builds column schemas for the selected tables into one shared mutable schema, routing
        /// each table by its "HanaTableType" attribute to the relational or the information-view
        /// loader, and exposes the tables only when no error occurred.
        /// </summary>
        protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables,
                                                                                    out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            tableSchemas = null;
            var dataSchema = new MutableDataSchema();

            var result = CancellationHelper.Execute(cancellationToken, () =>
            {
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    if (!this.TryOpenConnection(connection, out var error))
                    {
                        return error;
                    }

                    InformationViewsMetadataLoader informationViewsLoader = null;
                    RelationalMetadataLoader relationalLoader = null;
                    var settings = (HanaOdbcConnectionSettings) this.Adapter.ConnectionSettings;
                    var clientInformation = this.ExecutionContext.GetService<IClientInformationService>();
                    try
                    {
                        var relators = 0;
                        var informationViewsLoaders = 0;
                        // Materialized once because the tables are both iterated here and passed
                        // whole to LoadPrimaryKeyMetadata, which would otherwise enumerate the
                        // caller's sequence a second time.
                        var enumeratedTables = tables.ToList();

                        foreach (var table in enumeratedTables)
                        {
                            // The attribute is compared upper-cased; a table whose type matches
                            // none of the cases below is skipped without error and gets no schema.
                            switch (table.Attributes["HanaTableType"].ToUpperInvariant())
                            {
                                case "ROW":
                                case "COLUMN":
                                case "JOIN":
                                case "*FUNCTION*":
                                case "*PROCEDURE*":
                                case "*STD_OR_DIM_CALC*":
                                    // The loader is acquired, and primary key metadata loaded for
                                    // all selected tables in one call, only on the first
                                    // relational table, so a selection with no relational tables
                                    // triggers no key query.
                                    if (relationalLoader == null)
                                    {
                                        relationalLoader = RelationalMetadataLoader.Acquire(this.Adapter, this.MetadataQueryHints, clientInformation, this.credentials);
                                        relationalLoader.LoadPrimaryKeyMetadata(connection, enumeratedTables, false, cancellationToken);
                                    }

                                    // Each relational table's columns are added to the same
                                    // dataSchema, honouring the display-name setting.
                                    relationalLoader.LoadMetadata(connection, table, settings.UseDisplayName, dataSchema, cancellationToken);
                                    relators++;
                                    break;
                                // Information views share one loader, also acquired lazily on the
                                // first such table, and additionally honour the BIMC-properties
                                // setting.
                                case "OLAP":
                                case "CALC":
                                    if (informationViewsLoader == null)
                                    {
                                        informationViewsLoader = InformationViewsMetadataLoader.Acquire(this.Adapter, this.MetadataQueryHints, clientInformation, this.credentials);
                                    }

                                    informationViewsLoader.LoadMetadata(connection, table, settings.UseDisplayName, settings.AllowBimcPropertiesUsage, dataSchema, cancellationToken);
                                    informationViewsLoaders++;
                                    break;
                            }
                        }

                        // For a Legacy0 connection the counts decide whether the adapter is
                        // narrowed. Example: two CALC tables and no ROW tables give relators 0 and
                        // informationViewsLoaders 2, so the adapter is upgraded to information
                        // views only; a mix of both kinds, or neither, leaves it unchanged.
                        if (settings.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.Legacy0))
                        {
                            if (relators == 0 && informationViewsLoaders != 0)
                            {
                                // Only one of the two upgrades can apply per call, because the
                                // conditions exclude each other.
                                this.Adapter.UpgradeToInformationViewsOnly();
                            }
                            else if (relators != 0 && informationViewsLoaders == 0)
                            {
                                this.Adapter.UpgradeToRelationalDataOnly();
                            }
                        }
                    }
                    catch (OdbcException ex)
                    {
                        return ToDataAdapterMethodError(ex);
                    }
                    finally
                    {
                        //Return any AdapterSchema that has been opened in this iteration
                        relationalLoader?.Idle();

                        informationViewsLoader?.Idle();
                    }
                }

                return null;
            });

            // The schema is frozen and its tables exposed only after success; on error
            // tableSchemas remains null.
            if (result == null)
            {
                var localSchema = dataSchema.AsImmutable();
                tableSchemas = localSchema.Tables.ToList();
                Logger.Trace(tableSchemas);
            }

            return result;
        }

        /// <summary>
        /// Loads primary and foreign key relations for the given tables, following them further
        /// when recursive is set, into a mutable schema, and exposes only the relations part of it.
        /// </summary>
        protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive,
                                                                                    out IReadOnlyList<DataRelationSchema> relationSchemas)
        {
            relationSchemas = null;
            var dataSchema = new MutableDataSchema();

            var result = CancellationHelper.Execute(cancellationToken, () =>
            {
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    var connectionError = TryOpenConnection(connection, this.adapter.ConnectionSettings.ConnectionTimeout);
                    if (connectionError != null)
                    {
                        return connectionError;
                    }

                    // Relations always come from the relational loader, whatever the connection
                    // data type setting.
                    var relationalLoader = RelationalMetadataLoader.Acquire(this.Adapter, this.MetadataQueryHints, this.ExecutionContext.GetService<IClientInformationService>(), this.credentials);
                    try
                    {
                        // Display names are applied to the relations just as for the table
                        // schemas.
                        relationalLoader.LoadPrimaryForeignKeyMetadata(connection, tables, recursive, dataSchema, this.Adapter.ConnectionSettings.UseDisplayName, cancellationToken);
                    }
                    catch (OdbcException ex)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        return ToDataAdapterMethodError(ex);
                    }
                    finally
                    {
                        //Return any AdapterSchema that has been opened in this iteration
                        relationalLoader?.Idle();
                    }
                }

                return null;
            });

            if (result == null)
            {
                // Relations are extracted from the frozen schema only after success; on error
                // relationSchemas remains null.
                var localSchema = dataSchema.AsImmutable();
                relationSchemas = localSchema.Relations.ToList();
                Logger.Trace(relationSchemas);
            }

            return result;
        }

        /// <summary>
        /// Returns information about the Hana metadata.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="dataSchema">the schema to add to</param>
        /// <param name="adapterSchemaInfo">the adapter schema info to add to</param>
        /// <returns>An error if a connection to SAP HANA could not be established, otherwise null.</returns>
        protected override DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken, DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
        {
            // Unlike the other metadata methods this one opens no connection itself: it hands the
            // connection string and timeout to each loader's Populate. Both loaders fill the same
            // schema info and dataSchema, information views first and relational data second.
            InformationViewsMetadataLoader informationViewsLoader = null;
            RelationalMetadataLoader relationalLoader = null;
            try
            {
                var clientInformation = this.ExecutionContext.GetService<IClientInformationService>();
                var settings = (HanaOdbcConnectionSettings) this.Adapter.ConnectionSettings;
                var hanaAdapterSchemaInfo = new HanaAdapterSchemaInfo();
                // The out parameter already refers to the object being filled; on an ODBC error it
                // is reset to null, while any other exception propagates after both loaders are
                // idled.
                adapterSchemaInfo = hanaAdapterSchemaInfo;
                // Legacy0 satisfies both this condition and the relational one below, so it
                // populates from both loaders.
                if (settings.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.Legacy0) || settings.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.InformationViews))
                {
                    informationViewsLoader = InformationViewsMetadataLoader.Acquire(this.Adapter, this.MetadataQueryHints, clientInformation, this.credentials);
                    informationViewsLoader.Populate(hanaAdapterSchemaInfo, dataSchema, this.ConnectionString, settings.ConnectionTimeout, settings.UseDisplayName, settings.AllowBimcPropertiesUsage, cancellationToken);
                }

                if (settings.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.Legacy0) || settings.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.RelationalData))
                {
                    relationalLoader = RelationalMetadataLoader.Acquire(this.Adapter, this.MetadataQueryHints, clientInformation, this.credentials);
                    relationalLoader.Populate(hanaAdapterSchemaInfo, dataSchema, this.ConnectionString, settings.ConnectionTimeout, settings.UseDisplayName, cancellationToken);
                }
            }
            catch (OdbcException ex)
            {
                cancellationToken.ThrowIfCancellationRequested();
                adapterSchemaInfo = null;
                return ToDataAdapterMethodError(ex);
            }
            finally
            {
                informationViewsLoader?.Idle();

                relationalLoader?.Idle();
            }

            // Reached only when both population steps succeeded.
            Logger.Trace(adapterSchemaInfo);

            return null;
        }

        /// <summary>
        /// Creates the default prompt definitions.
        /// </summary>
        /// <returns></returns>
        protected override DataAdapterMethodError GetPromptDefinitionsCore(CancellationToken cancellationToken, AdapterDataSchema schema,
                                                                                    out IReadOnlyList<PromptDefinition> promptDefinitions)
        {
            // Without schema info of this type there are no own prompts and the base class is not
            // consulted; an empty list is returned with no error.
            var metadata = schema.AdapterSchemaInfo as HanaAdapterSchemaInfo;
            if (metadata == null)
            {
                promptDefinitions = new List<PromptDefinition>();
                return null;
            }

            // Definitions are collected table by table in schema order; within a table variables
            // come first, then function parameters, each in their metadata list order, and the
            // base class definitions are appended after all of them.
            var list = new List<PromptDefinition>();

            //Generate prompt definitions in the correct order!
            foreach (var table in schema.DataSchema.Tables)
            {
                // Lookup may return null for a table without metadata; the null-coalescing in both
                // loops then iterates an empty list.
                var abstractHanaMetadata = metadata.LookupMetadata(table.Name);

                // The loop walks a copy, so the metadata's own variable list is never enumerated
                // directly.
                foreach (var variableMetadata in new List<HanaVariableMetadata>(abstractHanaMetadata?.Variables ?? new List<HanaVariableMetadata>()))
                {
                    // Capacity one because at most one default is added; a blank or
                    // whitespace-only default leaves the prompt with no preselected value.
                    var defaultValues = new List<PromptValue>(1);
                    if (!string.IsNullOrWhiteSpace(variableMetadata.DefaultValue))
                    {
                        defaultValues.Add(new MutablePromptValue {Value = variableMetadata.DefaultValue}.AsImmutable());
                    }

                    // DisplayName mirrors Name; GetDataForPromptCore later resolves the variable
                    // or parameter by DisplayName, so the two must stay in step.
                    var promptDefinition = new MutablePromptDefinition
                    {
                        ValueType = variableMetadata.ValueType,
                        Name = variableMetadata.Name,
                        DisplayName = variableMetadata.Name,
                        TableName = table.Name,
                        ParameterType = variableMetadata.IsInputParameter ? "Parameter" : "Variable",
                        Description = variableMetadata.Description,
                        OrderPriority = variableMetadata.Position,
                        SelectedValues = defaultValues
                    };

                    // Example: a single-value variable with static values that accepts multiple
                    // entries gets Single, List and Multiple and loads data automatically; without
                    // static values or a value column it gets only Single. Interval and Range both
                    // become Range, and any other selection type throws InvalidOperationException.
                    switch (variableMetadata.TypeOfSelection)
                    {
                        case SelectionType.SingleValue:
                            promptDefinition.PromptTypes.Add(PromptType.Single);
                            // Values can be loaded either from static values or from a value
                            // column; GetDataForPromptCore serves both.
                            if (variableMetadata.StaticValues.Count != 0 || !string.IsNullOrEmpty(variableMetadata.ValueColumn))
                            {
                                promptDefinition.CanLoadData = true;
                                promptDefinition.LoadDataAutomatically = true;

                                promptDefinition.PromptTypes.Add(PromptType.List);
                                // Multiple is offered only for variables, never for input
                                // parameters, even when entries are accepted.
                                if (variableMetadata.IsVariable && variableMetadata.AcceptsMultipleEntries)
                                {
                                    promptDefinition.PromptTypes.Add(PromptType.Multiple);
                                }
                            }
                            break;
                        // Interval selection has no separate prompt type and is presented as
                        // Range.
                        case SelectionType.Interval:
                            promptDefinition.PromptTypes.Add(PromptType.Range);
                            break;
                        case SelectionType.Range:
                            promptDefinition.PromptTypes.Add(PromptType.Range);
                            break;
                        default:
                            throw new InvalidOperationException("Unhandled switch: " + variableMetadata.TypeOfSelection);
                    }

                    list.Add(promptDefinition.AsImmutable());
                }

                // Function parameters always become Single prompts that load no data, which
                // matches GetDataForPromptCore returning an empty node for parameters.
                foreach (var functionParameterMetadata in new List<HanaFunctionParameterMetadata>(abstractHanaMetadata?.Parameters ?? new List<HanaFunctionParameterMetadata>()))
                {
                    var promptDefinition = new MutablePromptDefinition
                    {
                        ValueType = functionParameterMetadata.ValueType,
                        Name = functionParameterMetadata.Name,
                        DisplayName = functionParameterMetadata.Name,
                        TableName = table.Name,
                        ParameterType = "Parameter",
                        OrderPriority = functionParameterMetadata.Position,
                        CanLoadData = false,
                        LoadDataAutomatically = false
                    };
                    promptDefinition.PromptTypes.Add(PromptType.Single);

                    list.Add(promptDefinition.AsImmutable());
                }
            }

            // Base class definitions are fetched after the own ones; if the base reports an error,
            // the own list is discarded and promptDefinitions is null.
            var result = base.GetPromptDefinitionsCore(cancellationToken, schema, out var localDefs);
            if (result != null)
            {
                promptDefinitions = null;
                return result;
            }

            // Base definitions go last so the own ones keep their table order at the front.
            list.AddRange(localDefs);
            promptDefinitions = list;
            return null;
        }

        /// <summary>
        /// Fills a prompt's value list through a fixed chain: missing table metadata is an error, a
        /// function parameter gets an empty list, an unknown variable is an error, then static
        /// values, then an empty list when there is no value column, and finally a distinct-value
        /// query on the value column.
        /// </summary>
        protected override DataAdapterMethodError GetDataForPromptCore(CancellationToken cancellationToken, AdapterDataSchema adapterSchema, PromptDefinition promptDefinition, SqlParameterCollection parameters,
                                                                        ValuesNode nodeToExpand, out ValuesNode valuesNode)
        {
            // A direct cast, so schema info of another type throws InvalidCastException instead of
            // being handled.
            var metadata = (HanaAdapterSchemaInfo) adapterSchema.AdapterSchemaInfo;

            // First see if this is a SAP HANA procedure, function, or variable.
            // Need to figure out what table the prompt definition is related to.
            var hanaMetadata = metadata.LookupMetadata(promptDefinition.TableName);

            // Check if we found the metadata.
            if (hanaMetadata == null)
            {
                valuesNode = new MutableValuesNode().AsImmutable();
                var message = "Could not find SAP HANA adapter schema info metadata for " + promptDefinition.TableName +
                              "; Prompt definition name: " + promptDefinition.Name;
                Logger.Error(message);
                return DataAdapterMethodError.CreateUnknownExternalError(message);
            }

            // Parameters have no value list. Because this check comes before the variable lookup,
            // a name that is both a parameter and a variable is treated as a parameter.
            if (hanaMetadata.TryGetParameter(promptDefinition.DisplayName, out _))
            {
                valuesNode = new MutableValuesNode().AsImmutable();
                return null;
            }

            // The variable is looked up by DisplayName, the same key the parameter check used.
            if (!hanaMetadata.TryGetVariable(promptDefinition.DisplayName, out var variableMetadata))
            {
                valuesNode = new MutableValuesNode().AsImmutable();
                var message = "Could not find SAP HANA variable/input parameter with the name " + promptDefinition.DisplayName +
                              "; Prompt definition name: " + promptDefinition.Name;
                Logger.Error(message);
                return DataAdapterMethodError.CreateUnknownExternalError(message);
            }

            // Static values take precedence over a value column, so no query runs when any are
            // defined.
            if (variableMetadata.StaticValues.Count > 0)
            {
                var returnContainer = new MutableValuesNode();
                foreach (var value in variableMetadata.StaticValues)
                {
                    // Example: Image "01" with Description "North" shows "North" and sends "01";
                    // with a blank description the image is both shown and sent.
                    var listItem = new MutableValuesNode
                    {
                        Text = string.IsNullOrWhiteSpace(value.Description) ? value.Image : value.Description,
                        Value = value.Image,
                    };
                    returnContainer.Children.Add(listItem);
                }

                valuesNode = returnContainer.AsImmutable();
                return null;
            }

            // A variable with neither static values nor a value column yields an empty list and no
            // error.
            if (string.IsNullOrEmpty(variableMetadata.ValueColumn))
            {
                valuesNode = new MutableValuesNode().AsImmutable();
                return null;
            }

            // An explicit value table is passed to LoadValueColumn as it stands; only a blank one
            // is derived from the schema info's table mapping for this metadata.
            var valueTable = variableMetadata.ValueTable;
            if (string.IsNullOrWhiteSpace(valueTable))
            {
                // See if we can get the "value column" from a mapping.
                if (metadata.TableMapping == null || !metadata.TableMapping.TryGetValue(hanaMetadata.EltenoName, out var pair))
                {
                    valuesNode = new MutableValuesNode().AsImmutable();
                    var message = "Could not find a mapping for " + valueTable;
                    Logger.Error(message);
                    return DataAdapterMethodError.CreateUnknownExternalError(message);
                }
                // Builds a quoted, optionally schema-qualified name: the pair ("S", "T") gives
                // "S"."T" and an empty first item gives just "T"; embedded quotes are doubled, so
                // a"b becomes "a""b".
                var sb = new StringBuilder(256);
                if (!string.IsNullOrWhiteSpace(pair.Item1))
                {
                    sb.Append('"').Append(pair.Item1.ReplaceOrdinal("\"", "\"\"")).Append("\".");
                }

                // The table part is always appended, even when no qualifier was written.
                sb.Append('"').Append(pair.Item2.ReplaceOrdinal("\"", "\"\"")).Append('"');
                valueTable = sb.ToString();
            }

            // Only the SQL type name is kept; it picks the formatting branch in LoadValueColumn,
            // and the other two outputs are discarded.
            CommonMethods.CreateDataValueTypeFromSqlType(variableMetadata.SqlType, out var sqlDataTypeName, out _, out _, Logger);
            return this.LoadValueColumn(variableMetadata.ValueColumn, valueTable, sqlDataTypeName, cancellationToken, out valuesNode);
        }

        /// <exception cref="NotImplementedException">The method or operation is not implemented.</exception>
        protected override DataAdapterMethodError ListTablesCore(CancellationToken cancellationToken, out ReadOnlyCollection<TableIdentity> tables)
        {
            // Always throws; this entry point of the older interface is not supported by this
            // connection.
            throw ExceptionHelper.NotImplemented($"{nameof(this.ListTablesCore)}(CancellationToken, out ReadOnlyCollection<TableIdentity>) should not be called. Belongs to an old API");
        }

        /// <exception cref="NotImplementedException">The method or operation is not implemented.</exception>
        protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, out List<TableRelation> tableRelations)
        {
            throw ExceptionHelper.NotImplemented($"{nameof(this.GetTableRelationsCore)}(CancellationToken, out List<TableRelation>) should not be called. Belongs to an old API");
        }

        /// <summary>
        /// Validates that the custom query contains all the information needed to be able to execute the query.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="query">The query.</param>
        /// <param name="parameters">Parameters to be substituted into the query</param>
        /// <param name="dataTableSchema">The data table schema.</param>
        /// <returns></returns>
        protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string tableName, string query, SqlParameterCollection parameters, out DataTableSchema dataTableSchema)
        {
            // Stays null on every error path; set only after the loader succeeded.
            dataTableSchema = null;
            // The custom query is wrapped so that it returns no rows but still describes its
            // columns. Example: query SELECT A FROM T with table name Q becomes SELECT * FROM
            // (SELECT A FROM T) AS "Q" WHERE 1 = 0, with parameters substituted by the formatter.
            if (!HanaQueryFormatter.TryFormatCustomQuery(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM ({0}) AS \"{1}\" WHERE 1 = 0", query, tableName), parameters, out var formattedQueryString, out var unmatchedParameters))
            {
                var errorMessage = new StringBuilder();
                errorMessage.AppendLine(Resources.CustomQueryParameterAssignmentError);
                // Each unmatched parameter is listed on its own line, indented by two spaces,
                // under the resource message; this error carries the original, unwrapped query.
                errorMessage.Append(string.Join(Environment.NewLine,
                                                unmatchedParameters.Select(x => string.Format(CultureInfo.InvariantCulture, "  {0}", x)).ToList()));
                return DataAdapterMethodError.CreateUnknownExternalQueryError(errorMessage.ToString(), query);
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Running SAP HANA Custom Query validation: {0}", formattedQueryString);
                if (parameters.Any())
                {
                    Logger.Debug("Parameters:");
                    foreach (var parameter in parameters)
                    {
                        // Only the first value of each parameter appears in the debug log.
                        var readOnlyCollection = parameter.Value.Values;
                        var paramValue = readOnlyCollection.FirstOrDefault();
                        Logger.DebugFormat("\tName = '{0}; Value = '{1}'", parameter.Key, paramValue ?? "Null value");
                    }
                }
            }

            var mutableSchema = new MutableDataSchema();

            // Runs directly on this thread with the settings' connection timeout.
            using (var connection = new OdbcConnection(this.ConnectionString))
            {
                var connectionError = TryOpenConnection(connection, this.adapter.ConnectionSettings.ConnectionTimeout);
                if (connectionError != null)
                {
                    return connectionError;
                }

                // The custom query loader does not take the metadata query hints, unlike the
                // relational and information-view loaders.
                var customQueryLoader = CustomQueryMetadataLoader.Acquire(this.Adapter, this.ExecutionContext.GetService<IClientInformationService>(), this.credentials);

                try
                {
                    customQueryLoader.LoadMetadata(connection, tableName, formattedQueryString, this.Adapter.CommandTimeout, mutableSchema, cancellationToken);
                }
                catch (OdbcException ex)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // This error carries the formatted wrapper query, whereas the parameter error
                    // above carries the original text.
                    return ToDataAdapterMethodError(ex, formattedQueryString);
                }
                catch (Exception)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    throw;
                }
                finally
                {
                    customQueryLoader?.Idle();
                }
            }

            // Freezing happens after the connection is disposed, so only a fully loaded schema is
            // returned.
            var immutableSchema = mutableSchema.AsImmutable();
            // The first table of the filled schema is taken as the schema for tableName.
            dataTableSchema = immutableSchema.Tables[0];
            Logger.Trace(immutableSchema);

            return null;
        }

        /// <summary>
        /// Executes the query with the given SQL query.
        /// </summary>
        /// <param name="query">The query to be executed.</param>
        /// <param name="schema">The schema of the table containing the data to be read.</param>
        /// <param name="resultWriter">Writer to write result to.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="logContext">Context to be used when logging usage events. Contains external and internal annotation file IDs and report user ID.</param>
        protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter,
                                                                                    CancellationToken cancellationToken, IDictionary<string, string> logContext)
        {
            // A list of column data types.
            var columnRuntimeTypes = new List<Type>();
            // The SBDF metadata is derived from the query.
            var tableMetadata = query.GetSbdfTableMetadata(columnRuntimeTypes);
            // columnRuntimeTypes is filled by GetSbdfTableMetadata in output column order;
            // RunQuery later pairs it by index with the reader's fields, so the result set's
            // column order has to match the query's.
            var queryId = Guid.NewGuid();
            // May be null; then formatting runs without a table mapping and the stored-procedure
            // path throws ArgumentException.
            var adapterSchema = schema.AdapterSchemaInfo as HanaAdapterSchemaInfo;

            CommandType commandType;
            string queryString;
            // The stored-procedure path builds its CALL text only from the procedure name and the
            // query's parameters.
            if (TryStoredProcedure(query, schema, out var procedureName))
            {
                TransformStoredProcedureQuery(query, procedureName, schema, adapterSchema, out queryString);
                commandType = CommandType.StoredProcedure;
            }
            else
            {
                // Returns the rewritten query together with an alias map, which the formatter
                // needs to resolve the aliases it introduced.
                var transformedQuery = HanaQueryTransformer.Transform(query, this.adapter.Capabilities, schema, out var aliasMap);

                // This should not happen, but we never know.
                if (transformedQuery == null)
                {
                    return DataAdapterMethodError.CreateQueryTransformationError();
                }

                // Format the query.
                queryString = HanaQueryFormatter.FormatQuery(transformedQuery, aliasMap, schema.DataSchema, adapterSchema?.TableMapping);

                // Both branches leave queryString and commandType set before the tracker runs.
                commandType = CommandType.Text;
            }

            // Describes the data source to the query tracker; with no credentials the current
            // Windows identity name is reported as the database user.
            var dataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>
            {
                ["DatabaseUser"] = this.credentials != null ? this.credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName(),
                ["Server"] = this.adapter.ConnectionSettings.DataSource,
                ["CommandTimeout"] = this.Adapter.CommandTimeout.ToString(CultureInfo.InvariantCulture)
            });

            // The tracker receives exactly the text that RunQuery will execute.
            var queryInfo = new MutableQueryExecutionInfo
            {
                QueryString = queryString,
                DataSourceType = HanaAdapterFactory.TypeIdSingleton,
                DataSourceInfo = dataSourceInfo,
                LogContext = new ReadOnlyAttributes(logContext)
            }.AsImmutable();

            // Last cancellation check before the query is handed to the tracker.
            cancellationToken.ThrowIfCancellationRequested();

            // The tracker invokes RunQuery with its diagnostics object, which RunQuery fills with
            // column and row counts, and returns whatever RunQuery returns.
            return
                this.ExecutionContext.GetService<INativeQueryTrackerService>()
                    .ExecuteQuery(queryInfo,
                                    executionDia => this.RunQuery(queryId, commandType, queryString, columnRuntimeTypes, tableMetadata, resultWriter, executionDia, cancellationToken),
                                    cancellationToken);
        }

        /// <exception cref="NotImplementedException">The method or operation is not implemented.</exception>
        protected override DataAdapterMethodError GetSchemaCore(CancellationToken cancellationToken, ReadOnlyCollection<TableIdentity> tableSelection, out AdapterDataSchema adapterSchema)
        {
            throw ExceptionHelper.NotImplemented($"{nameof(this.GetSchemaCore)}(CancellationToken, ReadOnlyCollection<TableIdentity>, out AdapterDataSchema) should not be called. Belongs to an old API");
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Only a plain named table reference qualifies; any other FROM clause returns false with a
        /// null name. The "IsStoredProcedure" attribute goes through bool.Parse, which accepts
        /// "true" or "false" in any case and throws FormatException for other text.
        /// </summary>
        private static bool TryStoredProcedure(SqlQuery query, AdapterDataSchema schema, out SqlTableName procedureName)
        {
            if (!(query.FromClause.TableReference is SqlTableNameReference targetTableReference))
            {
                procedureName = null;
                return false;
            }

            procedureName = targetTableReference.TableName;
            // A missing attribute means an ordinary table, not an error.
            return schema.DataSchema.Tables[procedureName.Name].Attributes.TryGetValue("IsStoredProcedure", out var value) &&
                   bool.Parse(value);
        }

        /// <summary>
        /// Builds a CALL statement whose arguments are the query's parameter values, placed in the
        /// order of the procedure's declared parameter positions.
        /// </summary>
        private static void TransformStoredProcedureQuery(SqlQuery query, SqlTableName procedureName, AdapterDataSchema schema, HanaAdapterSchemaInfo adapterSchema, out string queryString)
        {
            // Format the procedure name.
            var tableName = HanaQueryFormatter.FormatTableName(procedureName, schema.DataSchema, adapterSchema?.TableMapping);
            // Keyed by parameter position, so the arguments come out in ascending position
            // whatever order the metadata lists them in.
            var argumentList = new SortedDictionary<int, string>();

            //Establish the correct ordering. Not doing so will result in errors that are difficult to track down.
            var metadata = adapterSchema?.LookupMetadata(procedureName.Name) as HanaRelationalDataMetadata;
            // Without relational metadata for the procedure the argument order cannot be
            // established, so this throws instead of guessing.
            if (metadata == null)
            {
                throw new ArgumentException("The metadata for the stored procedure " + procedureName.Name + " is either missing or not HANA relational metadata");
            }

            var queryParamCollection = query.Parameters;
            foreach (var parameter in metadata.Parameters ?? new List<HanaFunctionParameterMetadata>())
            {
                // A parameter with no value in the query gets no entry, so its slot is left out of
                // the argument list rather than filled.
                if (queryParamCollection != null && queryParamCollection.TryGetValue(parameter.Name, out var argument))
                {
                    var values = new List<string>();
                    foreach (var value in argument.AsSqlConstantValues())
                    {
                        var constant = HanaQueryFormatter.FormatConstant(value);
                        // A constant that formats to empty text is sent as the literal null.
                        if (string.IsNullOrEmpty(constant))
                        {
                            constant = "null";
                        }
                        values.Add(constant);
                    }
                    // One value is passed bare, several are grouped in parentheses: values X and Y
                    // give (X,Y).
                    if (values.Count == 1)
                    {
                        argumentList[parameter.Position] = values[0];
                    }
                    else
                    {
                        argumentList[parameter.Position] = "(" + string.Join(",", values) + ")";
                    }
                }
            }
            // The out parameter becomes a "?" placeholder; it is written last, so it replaces any
            // input value stored at the same position.
            argumentList[metadata.ProcedureOutParameter.Position] = "?";

            const string callSpecifier = "CALL ";
            var sb = new StringBuilder(1024);
            sb.Append(callSpecifier).Append(tableName).Append('(');
            // Example: inputs at positions 1 and 2 formatted as A and B, with the out parameter at
            // 3, give CALL name(A,B,?).
            sb.Append(string.Join(",", argumentList.Values));
            sb.Append(')');
            queryString = sb.ToString();

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Query is a stored procedure call: {0}", queryString);
                // A failure while building the debug text is only logged as a warning, so logging
                // can never break the query.
                try
                {
                    var sb1 = new StringBuilder(4096);
                    sb1.Append("Extracted arguments information {").Append(Environment.NewLine);
                    foreach (var item in argumentList)
                    {
                        sb1.Append("  ").Append(item.Key).Append('=').Append(item.Value).Append(Environment.NewLine);
                    }
                    sb1.Append('}');
                    Logger.Debug(sb1.ToString());
                }
                catch (Exception ex)
                {
                    Logger.Warn("Exception in logging code", ex);
                }
            }

        }

        /// <summary>
        /// Logs the exception when error logging is on, then classifies it by the native code of
        /// the first driver error only. Passing the query turns several categories into
        /// query-specific errors that carry the query text.
        /// </summary>
        private static DataAdapterMethodError ToDataAdapterMethodError(OdbcException ex, string query = null)
        {
            if (Logger.IsErrorEnabled)
            {
                if (query != null)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute query '{0}'", query), ex);
                }
                else
                {
                    Logger.Error("OdbcException...", ex);
                }
            }

            // With no driver error records there is no code to classify, so the exception message
            // becomes an unknown connection error.
            if (ex.Errors.Count <= 0)
            {
                return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
            }

            // Later driver errors are ignored; only the first decides the category.
            var nativeError = ex.Errors[0].NativeError;
            var strMessage = ex.Errors[0].Message;

            switch (nativeError)
            {
                // These codes are reported as login failures.
                case 10:
                case 332:
                case 408:
                case 438:
                case 471:
                case 583:
                case 1025:
                case 1029:
                case 2567:
                case 4273:
                case 4280:
                    return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);

                // These codes are reported as runtime errors, or as unsupported-query errors when
                // a query text was given.
                case 7:
                case 256:
                case 257:
                case 259:
                case 260:
                case 261:
                case 262:
                case 263:
                case 264:
                case 265:
                case 275:
                case 276:
                case 277:
                case 278:
                case 279:
                case 280:
                case 281:
                case 282:
                case 283:
                case 284:
                case 285:
                case 286:
                case 302:
                case 303:
                case 304:
                case 307:
                case 314:
                case 315:
                case 325:
                case 328:
                case 362:
                case 398:
                case 407:
                case 464:
                case 468:
                case 578:
                case 582:
                case 592:
                case 1301:
                    // Same codes, two outcomes: the query text decides which error is returned.
                    if (query != null)
                    {
                        return DataAdapterMethodError.CreateUnsupportedExternalQueryError(ex.Message, query);
                    }
                    return DataAdapterMethodError.CreateKnownRuntimeError(ex.Message);

                // These codes are reported as refused connections.
                case 258:
                case 580:
                    return DataAdapterMethodError.CreateConnectionRefusedError(ex.Message);

                case 1037:
                    return DataAdapterMethodError.CreateConnectionHostError(ex.Message);

                // Reported as a query timeout; the query text is empty when none was given.
                case 4641:
                    return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, query ?? string.Empty);

                default:
                    // For this code the message text picks the category; if neither marker is
                    // found, control falls through to the generic handling below.
                    if (nativeError == -10709)
                    {
                        // ODBC internal error: The value specified for the connection attribute "AnySNI=off" is not supported.
                        if (strMessage.ContainsOrdinal("RTE:[89006]"))
                        {
                            return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
                        }

                        // ODBC internal error: The connection is being closed because of FIPS configuration issue.
                        if (strMessage.ContainsOrdinal("RTE:[300012]"))
                        {
                            var parameters = new[] { new LocalizedKeyValuePair(Resources.HanaExternalErrorLabel, ex.Message) };
                            var message = Resources.HanaSSLError;
                            return DataAdapterMethodError.CreateKnownRuntimeError(message, parameters);
                        }
                    }

                    // Any code not listed becomes an unknown error, query-specific when a query
                    // text was given.
                    if (query != null)
                    {
                        return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
                    }

                    return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Chooses one converter per reader field before any row is read, so the per-cell work is a
        /// single delegate call. schemaColumnTypes is indexed by field position, so it needs at
        /// least as many entries as the reader has fields, otherwise an ArgumentOutOfRangeException
        /// is thrown.
        /// </summary>
        private static List<Action<object>> CreateValueWriters(OdbcDataReader reader, SbdfTableWriter writer, List<Type> schemaColumnTypes)
        {
            var fieldCount = reader.FieldCount;
            var valueWriters = new List<Action<object>>(fieldCount);

            for (var i = 0; i < fieldCount; i++)
            {
                var runtimeColumnType = reader.GetFieldType(i);
                // The pairing is purely by index.
                var schemaColumnType = schemaColumnTypes[i];

                valueWriters.Add(CreateValueWriter(writer, runtimeColumnType, schemaColumnType));
            }

            return valueWriters;
        }

        /// <summary>
        /// Picks a converter from the pair of schema type code and runtime type code; pairs not
        /// handled explicitly fall back to Convert.ChangeType. Type-code lookups cannot see
        /// TimeSpan, Guid or byte[], which are compared as Type objects instead.
        /// </summary>
        private static Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeColumnType, Type schemaColumnType)
        {
            var schemaTypeCode = Type.GetTypeCode(schemaColumnType);
            var runtimeTypeCode = Type.GetTypeCode(runtimeColumnType);

            switch (schemaTypeCode)
            {
                // Runtime encodings that mean true or false are mapped onto bool.
                case TypeCode.Boolean:
                    switch (runtimeTypeCode)
                    {
                        // HANA only uses 1 byte for booleans which is decoded as a Byte type.
                        case TypeCode.Boolean:
                            return value => writer.AddValue((bool) value);
                        case TypeCode.String:
                            // Only the exact string "0" yields false; every other string,
                            // including an empty one, yields true.
                            return value => writer.AddValue(!((string) value).Equals("0", StringComparison.Ordinal));
                        case TypeCode.Int32:
                            return value => writer.AddValue(!((int) value).Equals(0));
                        case TypeCode.Byte:
                            return value => writer.AddValue(Convert.ToBoolean(value, CultureInfo.InvariantCulture));
                    }

                    break;
                // Int16 and Int32 schema columns are both written as int, narrowing wider runtime
                // values.
                case TypeCode.Int16:
                case TypeCode.Int32:
                    switch (runtimeTypeCode)
                    {
                        // Int16 is used by HANA to get more efficient encoding but we remain as Int in Elteno.
                        case TypeCode.Int16:
                            // The boxed short must be unboxed as short before widening to int;
                            // unboxing straight to int would throw InvalidCastException.
                            return value => writer.AddValue((int) (short) value);
                        case TypeCode.Int32:
                            return value => writer.AddValue((int) value);
                        case TypeCode.Int64:
                            return value => writer.AddValue((int) (long) value);
                        case TypeCode.Double:
                            return value => writer.AddValue((int) (double) value);
                        case TypeCode.Decimal:
                            // Decimal to int truncates toward zero, so 12.7m becomes 12, and
                            // throws OverflowException when out of range.
                            return value => writer.AddValue((int) (decimal) value);
                        case TypeCode.String:
                            return value => writer.AddValue(int.Parse((string) value, CultureInfo.InvariantCulture));
                        case TypeCode.Byte:
                            return value => writer.AddValue(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                    }

                    break;
                // Long columns take long, decimal or string input; a decimal such as 5.9m is
                // truncated to 5.
                case TypeCode.Int64:
                    switch (runtimeTypeCode)
                    {
                        case TypeCode.Int64:
                            return value => writer.AddValue((long) value);
                        case TypeCode.Decimal:
                            return value => writer.AddValue((long) (decimal) value);
                        case TypeCode.String:
                            return value => writer.AddValue(long.Parse((string) value, CultureInfo.InvariantCulture));
                    }

                    break;
                // Double columns accept double or decimal; converting decimal to double can lose
                // digits beyond double precision.
                case TypeCode.Double:
                    switch (runtimeTypeCode)
                    {
                        case TypeCode.Double:
                            return value => writer.AddValue((double) value);
                        case TypeCode.Decimal:
                            // Same conversion as in the Int64 branch, but to double.
                            return value => writer.AddValue((double) (decimal) value);
                    }

                    break;
                // Float is written only from float input; any other runtime type falls through to
                // ChangeType.
                case TypeCode.Single:
                    if (runtimeTypeCode == TypeCode.Single)
                    {
                        return value => writer.AddValue((float) value);
                    }

                    break;
                // Decimal is written only from decimal input; other runtime types fall through to
                // ChangeType.
                case TypeCode.Decimal:
                    if (runtimeTypeCode == TypeCode.Decimal)
                    {
                        // HANA doesn't have a specific writer in this case.
                        return value => writer.AddValue((decimal) value);
                    }

                    break;
                // A TimeSpan runtime value feeding a DateTime column is turned into a DateTime
                // with the same ticks, so 13:30 becomes DateTime.MinValue plus 13 hours 30
                // minutes.
                case TypeCode.DateTime:
                    if (runtimeColumnType == TimespanType)
                    {
                        // Hana often uses DateTime to represent times.
                        return value => writer.AddValue(new DateTime(((TimeSpan) value).Ticks));
                    }

                    // String input is parsed with the invariant culture, so its format must be one
                    // that culture accepts.
                    switch (runtimeTypeCode)
                    {
                        case TypeCode.DateTime:
                            return value => writer.AddValue((DateTime) value);
                        case TypeCode.String:
                            return value => writer.AddValue(DateTime.Parse((string) value, CultureInfo.InvariantCulture));
                    }

                    break;
                case TypeCode.String:
                    // Guids are written in their default string form with hyphens; byte arrays are
                    // decoded with Encoding.Default, so their text depends on the runtime's
                    // default encoding.
                    if (runtimeColumnType == GuidType)
                    {
                        return value => writer.AddValue(((Guid) value).ToString());
                    }

                    if (runtimeColumnType == BytesType)
                    {
                        // Reference checks come before the type code test because Guid and byte[]
                        // do not have TypeCode.String.
                        return value => writer.AddValue(Encoding.Default.GetString((byte[]) value));
                    }

                    if (runtimeTypeCode == TypeCode.String)
                    {
                        return value => writer.AddValue(value as string);
                    }

                    break;

                // A TimeSpan schema column has TypeCode.Object and therefore arrives here.
                default:
                    if (schemaColumnType == TimespanType)
                    {
                        // For TimeSpan values the Odbc library will use native TimeSpan values in new driver version. But we keep these fallbacks in case of string conversion.
                        if (runtimeColumnType == TimespanType)
                        {
                            return value => writer.AddValue((TimeSpan) value);
                        }

                        if (runtimeTypeCode == TypeCode.String)
                        {
                            return value => writer.AddValue(TimeSpan.Parse((string) value, CultureInfo.InvariantCulture));
                        }
                    }

                    break;
            }

            // Fallback for any pair not handled above, e.g. a Double schema column with a Single
            // runtime type. ChangeType runs per value with the invariant culture, so an impossible
            // conversion only throws when the first such value is written.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Using generic ChangeType for {0}:{1} combination", schemaTypeCode, runtimeTypeCode);
            }

            // The converted value is written through the writer's object overload.
            return value =>
            {
                var targetValue = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
                writer.AddValue(targetValue);
            };
        }

        /// <summary>
        /// Initializes the metadata query hints:
        /// - If they exist in the core app settings, try to use those
        /// - Else use what's in the adapter preferences
        /// </summary>
        private static string CreateMetadataQueryHints(IDataAdapterExecutionContext executionContext)
        {
            // Each hint is trimmed and the hints are joined with ", ": " A " and "B " become "A,
            // B"; a single all-whitespace entry yields an empty string.
            string TrimAndJoinHints(IEnumerable<string> hints)
                => string.Join(", ", hints.Select(hint => hint.Trim()));

            Logger.Debug("Checking if metadata query hints are defined.");
            // Application settings win; when they hold no entries, or only blank ones, the joined
            // text is empty and preferences are tried next.
            var hintsFromConfig = TrimAndJoinHints(Settings.Default.MetadataQueryHints.Cast<string>());
            if (!string.IsNullOrEmpty(hintsFromConfig))
            {
                Logger.DebugFormat("Creating metadata query hints from application settings (hints: '{0}').", hintsFromConfig);
                return hintsFromConfig;
            }

            // Without a preferences service, or with only blank preference hints, null is returned
            // and no hints are used.
            var preference = executionContext.GetService<IAdapterPreferences>();
            if (preference != null)
            {
                // The preference is cast straight to the adapter's preference type.
                var hintsFromPreferences = TrimAndJoinHints(((HanaPreferences) preference.GetPreference(typeof (HanaPreferences))).MetadataQueryHints);
                if (!string.IsNullOrEmpty(hintsFromPreferences))
                {
                    Logger.DebugFormat("Creating metadata query hints from preferences (hints: '{0}').", hintsFromPreferences);
                    return hintsFromPreferences;
                }
            }

            Logger.Debug("No metadata query hints are defined.");
            return null;
        }

        /// <summary>
        /// Adapts the static open helper to a bool plus out-error pattern, using the adapter's
        /// connection timeout.
        /// </summary>
        private bool TryOpenConnection(OdbcConnection connection, out DataAdapterMethodError error)
        {
            error = TryOpenConnection(connection, this.adapter.ConnectionSettings.ConnectionTimeout);
            return error == null;
        }

        /// <summary>
        /// Executes the query on a fresh connection, streams every row into a table writer acquired
        /// from resultWriter, and records column and row counts in the tracker's diagnostics.
        /// </summary>
        private DataAdapterMethodError RunQuery(Guid queryId, CommandType commandType, string queryString, List<Type> columnRuntimeTypes, StdfTableMetadata tableMetadata,
                                                QueryResultWriter resultWriter, NativeQueryExecutionDiagnostics executionDiagnostics, CancellationToken cancellationToken)
        {
            try
            {
                // Rebuilds the connection string for this execution.
                using (var connection = new OdbcConnection(this.ConnectionString))
                {
                    var connectionError = TryOpenConnection(connection, this.adapter.ConnectionSettings.ConnectionTimeout);
                    if (connectionError != null)
                    {
                        return connectionError;
                    }

                    // As in LoadValueColumn, the cancellation registration is disposed before the
                    // command.
                    using (var command = connection.CreateCommand())
                    using (cancellationToken.Register(() => command.TryCancel(queryId, Logger)))
                    {
                        command.CommandType = commandType;
                        command.CommandText = queryString;
                        command.CommandTimeout = this.Adapter.CommandTimeout;
                        command.Prepare();

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.DebugFormat("Start executing prepared query '{0}' ({1}).", queryId, !string.IsNullOrEmpty(command.CommandText) ? command.CommandText : "Empty");
                        }

                        var stopWatch = Stopwatch.StartNew();

                        // The command type chooses between the generated CALL statement and SQL
                        // text.
                        using (var reader = command.ExecuteReader())
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("ExecuteReader method for query '{0}' completed in {1} ms.", queryId, stopWatch.ElapsedMilliseconds);
                            }

                            int rows = 0;
                            int cellValues = 0;
                            int columns = reader.FieldCount;
                            var values = new object[columns];
                            // The table writer is acquired only after ExecuteReader succeeded, so
                            // a failed execution never starts a result table.
                            var tableWriter = resultWriter.AcquireSbdfTableWriter(tableMetadata);
                            // Converters are built from the reader's actual field types paired
                            // with the schema types.
                            var valueWriters = CreateValueWriters(reader, tableWriter, columnRuntimeTypes);
                            long elapsedMilliSeconds1 = stopWatch.ElapsedMilliseconds;

                            while (reader.Read())
                            {
                                // Checked at the top of each row so cancellation stops the stream
                                // between rows.
                                cancellationToken.ThrowIfCancellationRequested();

                                rows++;
                                cellValues += reader.GetValues(values);

                                for (var i = 0; i < columns; i++)
                                {
                                    var value = values[i];
                                    // A NULL is written as the invalid-value marker instead of
                                    // being skipped, so every row still supplies one value per
                                    // column, in column order.
                                    if (value is DBNull)
                                    {
                                        tableWriter.AddValue(StdfValueType.Int.InvalidValue);
                                    }
                                    else
                                    {
                                        valueWriters[i](value);
                                    }
                                }
                            }

                            cancellationToken.ThrowIfCancellationRequested();

                            // The table writer is disposed only on the success path, after the
                            // final cancellation check.
                            tableWriter.Dispose();
                            stopWatch.Stop();

                            // RecordsReturned counts rows, not individual cell values.
                            executionDiagnostics.NumberOfColumns = columns;
                            executionDiagnostics.RecordsReturned = rows;

                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat("Reading data for query '{0}' completed in {1} milliseconds.", queryId, stopWatch.ElapsedMilliseconds - elapsedMilliSeconds1);
                                Logger.DebugFormat(
                                    CultureInfo.InvariantCulture,
                                    "Finished executing query '{0}' in {1} ms. Retrieved {2} columns, {3} rows and {4} records in total.",
                                    queryId,
                                    stopWatch.ElapsedMilliseconds,
                                    columns,
                                    rows,
                                    cellValues);
                            }

                            return null;
                        }
                    }
                }
            }
            catch (OdbcException ex)
            {
                // A requested cancellation takes precedence; otherwise the driver error is mapped
                // together with the executed query text.
                cancellationToken.ThrowIfCancellationRequested();
                return ToDataAdapterMethodError(ex, queryString);
            }
            catch (Exception)
            {
                // Any other exception is rethrown unless a cancellation is pending, in which case
                // the cancellation is raised instead.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
        }
        #endregion
    }
}
