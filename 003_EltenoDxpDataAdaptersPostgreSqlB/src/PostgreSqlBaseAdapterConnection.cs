/*
 * Implements the ODBC side of an abstract PostgreSQL-style adapter connection: listing tables,
 * reading table, procedure and relation schemas from catalog queries loaded as resources,
 * validating custom SQL, and running translated queries whose rows are streamed into an SBDF table
 * writer. Database work uses short-lived OdbcConnection objects built from the ConnectionString
 * property for each operation, so no connection state is kept between calls. Query execution runs
 * in a fixed order: metadata is taken from the incoming query, the query is rewritten by a chain
 * of transformations, formatted with prepared-statement parameters by the subclass, bound to an
 * OdbcCommand, and read row by row through per-column value writers. Failures become
 * DataAdapterMethodError values, mostly by mapping OdbcException error codes or SQL states, while
 * cancellation is surfaced by rethrowing through the token.
 */
namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Odbc;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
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
    using Elteno.Dxp.Data.Formats.Sbdf;
    using Elteno.Dxp.Data.Formats.Stdf;

    /// <summary>
    /// Represents a connection to a PostgreSQL based database.
    /// </summary>
    internal abstract class PostgreSqlBaseAdapterConnection : DatabaseAdapterConnection
    {
        /// <summary>
        /// Core implementation of the GetTablesMethods.GetTables method.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="tables">An output variable that is assigned the tables found.</param>
        /// <returns>The error, or null if successful.</returns>
        protected sealed override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            // Tables are collected into a local list that the core implementation fills; the out
            // parameter receives it only when CancellationHelper.Execute reports no error and is
            // null otherwise, so callers never see a partly filled list.
            var tablesBuilder = new List<TableIdentifier>();

            DataAdapterMethodError result = CancellationHelper.Execute(cancellationToken, () => this.GetTablesCoreImpl(tablesBuilder));
            if (result != null)
            {
                tables = null;
                return result;
            }

            tables = tablesBuilder;
            return null;
        }

        /// <summary>
        /// Core implementation of the GetSchemaMethods.GetTableSchemas method.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="tables">The tables for which to retrieve schemas.</param>
        /// <param name="tableSchemas">An output variable that is assigned the schemas retrieved.</param>
        /// <returns>The error, or null if successful.</returns>
        protected sealed override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            // Schemas are built into a fresh MutableDataSchema by the overload that takes the
            // selected tables, then frozen; on error the output is null and the partial schema is
            // dropped.
            var schema = new MutableDataSchema();

            DataAdapterMethodError result = CancellationHelper.Execute(cancellationToken, () => this.GetTableSchemasCore(tables, schema));
            if (result != null)
            {
                tableSchemas = null;
                return result;
            }

            tableSchemas = schema.AsImmutable().Tables.ToList();
            return null;
        }

        /// <summary>
        /// Core implementation of the GetSchemaMethods.GetTableRelations method.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="tables">The tables for which to retrieve relations between them.</param>
        /// <param name="recursive">Indicates if related tables from the selected table's relations should be recursively included.</param>
        /// <param name="relations">An output variable that is assigned the relations retrieved.</param>
        /// <returns>The error, or null if successful.</returns>
        protected sealed override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive, out IReadOnlyList<DataRelationSchema> relations)
        {
            // Relations go through a full mutable schema because the relation builder first loads
            // schemas for every table it reaches and then links their columns; only the relations
            // are handed back here.
            var schema = new MutableDataSchema();

            DataAdapterMethodError result = CancellationHelper.Execute(cancellationToken, () => this.GetTableRelationsCore(tables, recursive, schema));
            if (result != null)
            {
                relations = null;
                return result;
            }

            relations = schema.AsImmutable().Relations.ToList();
            return null;
        }

        /// <summary>
        /// Core implementation of the complete the GetSchemaMethods.GetTableSchemas method.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="partialSchema">A partial schema of the table.</param>
        /// <param name="schema">An output variable that is assigned the completed schema.</param>
        /// <returns>The error, or null if successful.</returns>
        protected sealed override DataAdapterMethodError GetCompleteTableSchemaCore(CancellationToken cancellationToken, DataTableSchema partialSchema, out DataTableSchema schema)
        {
            // The partial schema is turned into a mutable form that the core overload completes
            // with the procedure's result columns; the token is passed on as well so the inner
            // ODBC command can be cancelled, not only the wrapping execution.
            var mutableSchema = partialSchema.AsMutable();
            DataAdapterMethodError result = CancellationHelper.Execute(cancellationToken, () => this.GetCompleteTableSchemaCore(mutableSchema, cancellationToken));
            if (result != null)
            {
                schema = null;
                return result;
            }

            schema = mutableSchema.AsImmutable();
            return null;
        }

        /// <summary>
        /// Core implementation of the QueryMethods.ExecuteQuery method.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="schema">The table schema info.</param>
        /// <param name="resultWriter">The result writer.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="logContext">The log context.</param>
        /// <returns>The error, or null if successful.</returns>
        protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Running elteno query: {0}", query);
            }

            var columnRuntimeTypes = new List<Type>();
            // SBDF metadata and the expected runtime type of each column are derived from the
            // untransformed query, so the column order of the query as received defines the writer
            // layout; columnRuntimeTypes is later indexed by reader ordinal in CreateValueWriters.
            StdfTableMetadata tableMetadata = TypeInformation.GetSbdfTableMetadata(query, columnRuntimeTypes);

            // The rewritten query is only used to produce the SQL text; Transform applies its
            // rewrites in a fixed order.
            SqlQuery transformedQuery = this.Transform(query);

            // The subclass formatter returns SQL with placeholders plus a name-to-value map; each
            // value's Image is recorded for the execution tracker, while the values themselves are
            // bound later in AssignQueryParameterValues.
            string queryString = this.FormatQuery(transformedQuery, schema, out var parameters);
            var queryParameterInfo = new List<QueryParameterInfo>();
            foreach (KeyValuePair<string, SqlConstantValue> parameter in parameters)
            {
                queryParameterInfo.Add(new QueryParameterInfo(parameter.Key, parameter.Value.Image));
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Running {0} query: {1}", this.Adapter.AdapterName, queryString);
                if (parameters.Count > 0)
                {
                    // Keys and values are zipped from the same dictionary, so each pair lines up;
                    // a null boxed value prints as nothing, giving for example p1= next to p2=42.
                    string asStringLog = string.Join(", ", parameters.Keys.Zip(parameters.Values, (key, value) => key + "=" + value.BoxedValue?.ToString()));
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Parameters: {0}", asStringLog);
                }
            }

            // Without explicit credentials the current Windows identity name is reported as the
            // database user; these attributes describe the target server and database to the query
            // tracker.
            var dataSourceInfo = new ReadOnlyAttributes(new Dictionary<string, string>
            {
                ["DatabaseUser"] = this.Credentials != null ? this.Credentials.Username : DotNetRuntime.GetCurrentWindowsIdentityName(),
                ["Database"] = this.Adapter.Database,
                ["Server"] = this.Adapter.DataSource
            });

            // QueryParameters is left null rather than an empty list when the formatted query has
            // no parameters.
            var queryExecutionInfo = new MutableQueryExecutionInfo()
            {
                QueryString = queryString,
                QueryParameters = queryParameterInfo.Count != 0 ? queryParameterInfo : null,
                DataSourceType = this.TypeIdentifier,
                DataSourceInfo = dataSourceInfo,
                LogContext = new ReadOnlyAttributes(logContext)
            }.AsImmutable();

            // The tracker service receives the execution info and a callback that runs
            // QueryExecution with the diagnostics object it supplies; the callback returns an
            // error or null, and whatever the tracker returns is passed straight back.
            return this.ExecutionContext.GetService<INativeQueryTrackerService>().ExecuteQuery(
                queryExecutionInfo,
                (executionDia) => this.QueryExecution(queryString, parameters, columnRuntimeTypes, tableMetadata,
                                                      resultWriter, executionDia, cancellationToken),
                cancellationToken);
        }

        /// <summary>
        /// Core implementation of the CustomQueryMethods.ValidateCustomQuery method.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="name">The query name.</param>
        /// <param name="query">The query.</param>
        /// <param name="parameters">The query parameters.</param>
        /// <param name="schema">An output variable that is assigned the schema of the validated query.</param>
        /// <returns>The error, or null if successful.</returns>
        protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters, out DataTableSchema schema)
        {
            // The output is cleared first so every early error return leaves it null; it is only
            // assigned once all columns have mapped.
            schema = null;

            // To get a schema without expensive execution of the query, we try to transform
            // the query and filter o on zero records before extracting the schema
            var validationSql = "SELECT * FROM (" + query + ") AS \"" + (name ?? string.Empty).ReplaceOrdinal("\"", "\"\"") + "\" " + this.ZeroRowFilterString;
            // The custom query is wrapped as a derived table aliased by the quoted name, with the
            // zero-row filter appended, so only column metadata comes back. For name ab"c the
            // alias becomes "ab""c" and, by default, the text ends in WHERE 1=0. Parameter tokens
            // are then replaced by literal text because this command binds no parameters.
            DataAdapterMethodError error = this.MapAndValidateParameters(validationSql, parameters, out var queryWithoutParameters);
            if (error != null)
            {
                return error;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Running {0} custom query validation: {1}", this.Adapter.AdapterName, validationSql);
                Logger.DebugFormat("Running {0} query: {1}", this.Adapter.AdapterName, queryWithoutParameters);
            }

            try
            {
                using (var conn = new OdbcConnection(this.ConnectionString))
                {
                    // Open failures are already mapped to connection errors by TryOpenConnection
                    // and are returned before any command is created.
                    error = TryOpenConnection(conn, this.Adapter.ConnectionTimeout);
                    if (error != null)
                    {
                        return error;
                    }

                    var sw = Stopwatch.StartNew();
                    using (OdbcCommand command = conn.CreateCommand())
                    using (cancellationToken.Register(command.Cancel))
                    {

                        // The token registration calls command.Cancel, so cancelling during
                        // execution aborts the driver call; the catch blocks below then turn the
                        // resulting exception into an OperationCanceledException.
                        command.CommandType = CommandType.Text;
                        command.CommandText = queryWithoutParameters;
                        command.CommandTimeout = this.Adapter.CommandTimeout;
                        // The command is prepared and executed without parameters, since
                        // MapAndValidateParameters already inlined their values into the text.
                        command.Prepare();

                        using (OdbcDataReader reader = command.ExecuteReader())
                        {
                            // The new table schema uses the supplied name as both name and display
                            // name; a mapping failure returns before the schema is published to
                            // the out parameter.
                            var mutableSchema = new MutableDataTableSchema(name, name);

                            error = MapColumnsFromDataReaderToDxp(reader, mutableSchema);
                            if (error != null)
                            {
                                return error;
                            }

                            schema = mutableSchema.AsImmutable();

                            sw.Stop();
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat(CultureInfo.InvariantCulture, "{0} custom query validation completed in {1} ms. Retrieved {2} columns.", this.Adapter.AdapterName, sw.ElapsedMilliseconds, reader.FieldCount);
                            }
                        }
                    }
                }
            }
            catch (OdbcException ex)
            {
                // A cancelled request is reported as cancellation rather than as the ODBC error
                // raised by the aborted command.
                cancellationToken.ThrowIfCancellationRequested();

                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute {0} custom query", this.Adapter.AdapterName), ex);
                }

                // The two error codes below select a timeout or unsupported-query error; any other
                // code falls through to an unknown external query error carrying the driver
                // message and the caller's query text.
                switch (ex.ErrorCode)
                {
                    case unchecked((int)0x80004005):
                        // "Connection Timeout Expired"
                        return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, query);
                    case unchecked((int)0x80131937):
                        // "[IM004] Driver does not support this function"
                        return DataAdapterMethodError.CreateUnsupportedExternalQueryError(ex.Message, query);
                }

                return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, query);
            }
            catch (Exception)
            {
                // Other exceptions are rethrown unchanged unless cancellation was requested, in
                // which case the cancellation exception replaces them.
                cancellationToken.ThrowIfCancellationRequested();

                throw;
            }

            return null;
        }

        /// <summary>
        /// Get called in the method.
        /// </summary>
        protected virtual DataAdapterMethodError QueryExecution(string queryString, Dictionary<string, SqlConstantValue> parameters,
                                                                List<Type> columnRuntimeTypes, StdfTableMetadata tableMetadata,
                                                                QueryResultWriter resultWriter, NativeQueryExecutionDiagnostics executionDiagnostics,
                                                                CancellationToken cancellationToken)
        {
            // Runs the final SQL on a new connection and streams every row into the SBDF writer
            // acquired from resultWriter. The connection is opened before the try block, so open
            // failures come back from TryOpenConnection rather than through the catch clauses
            // below.
            using (var conn = new OdbcConnection(this.ConnectionString))
            {
                DataAdapterMethodError result = TryOpenConnection(conn, this.Adapter.ConnectionTimeout);
                if (result != null)
                {
                    return result;
                }

                try
                {
                    using (OdbcCommand command = conn.CreateCommand())
                    using (cancellationToken.Register(command.Cancel))
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandText = queryString;
                        command.CommandTimeout = this.Adapter.CommandTimeout;
                        // Every parameter is bound and the command prepared here; if any parameter
                        // type has no ODBC mapping, an error listing them is returned and the
                        // query is never executed.
                        result = this.AssignQueryParameterValues(command, parameters);
                        if (result != null)
                        {
                            return result;
                        }

                        var sw = Stopwatch.StartNew();
                        using (OdbcDataReader reader = command.ExecuteReader())
                        {
                            int numberOfColumns = reader.FieldCount;
                            // One buffer sized to the reader's column count is reused for every
                            // row; GetValues overwrites its slots on each call.
                            object[] values = new object[numberOfColumns];

                            int recordsReturned = 0;

                            // The writer is built from the metadata derived before transformation,
                            // so the reader is expected to return columns in that same order and
                            // count.
                            SbdfTableWriter writer = resultWriter.AcquireSbdfTableWriter(tableMetadata);
                            // Per-column converters are chosen once from the reader's field types
                            // and the expected types, so the type switch in CreateValueWriter is
                            // not repeated for each cell.
                            List<Action<object>> valueWriters = this.CreateValueWriters(reader, writer, columnRuntimeTypes);
                            while (reader.Read())
                            {
                                recordsReturned++;
                                reader.GetValues(values);
                                for (int i = 0; i < numberOfColumns; i++)
                                {
                                    object value = values[i];
                                    // Database nulls skip the column converter and are written as
                                    // StdfValueType.Int.InvalidValue through the writer's
                                    // AddValue; every other cell goes through the converter for
                                    // its ordinal, so each row adds exactly numberOfColumns values
                                    // in column order.
                                    if (value is DBNull)
                                    {
                                        writer.AddValue(StdfValueType.Int.InvalidValue);
                                    }
                                    else
                                    {
                                        valueWriters[i](value);
                                    }
                                }

                                // Checking after each row stops long reads promptly; the thrown
                                // OperationCanceledException is rethrown by the general catch
                                // because the token is then cancelled.
                                cancellationToken.ThrowIfCancellationRequested();
                            }

                            cancellationToken.ThrowIfCancellationRequested();
                            // The writer is disposed here, after all rows have been added and a
                            // final cancellation check has passed.
                            writer.Dispose();

                            sw.Stop();
                            // Column and row counts are reported through the diagnostics object
                            // before success is returned; a query with no rows reports zero
                            // records.
                            executionDiagnostics.NumberOfColumns = numberOfColumns;
                            executionDiagnostics.RecordsReturned = recordsReturned;
                            if (Logger.IsDebugEnabled)
                            {
                                Logger.DebugFormat(CultureInfo.InvariantCulture, "{0} query completed in {1} ms. Retrieved {2} columns and {3} rows.", this.Adapter.AdapterName, sw.ElapsedMilliseconds, numberOfColumns, recordsReturned);
                            }

                            return null;
                        }
                    }
                }
                catch (OdbcException ex)
                {
                    // Errors are logged with the driver exception and mapped the same way as in
                    // ValidateCustomQueryCore, except that the formatted SQL string is attached
                    // instead of the caller's query.
                    cancellationToken.ThrowIfCancellationRequested();

                    if (Logger.IsErrorEnabled)
                    {
                        Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute {0} query", this.Adapter.AdapterName), ex);
                    }

                    switch (ex.ErrorCode)
                    {
                        case unchecked((int)0x80004005):
                            // "Connection Timeout Expired"
                            return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, queryString);
                        case unchecked((int)0x80131937):
                            // "[IM004] Driver does not support this function"
                            return DataAdapterMethodError.CreateUnsupportedExternalQueryError(ex.Message, queryString);
                    }

                    return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, queryString);
                }
                catch (Exception)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the tables core implementation.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <returns>A enumeration of retrieved tables.</returns>
        protected virtual IEnumerable<TableIdentifier> GetTablesCore(OdbcConnection connection)
        {
            // The GetTables.sql resource runs on the caller's open connection as soon as this
            // method is called, while the projection into identifiers is deferred until the result
            // is enumerated; passing TABLE_TYPE lets rows typed PROCEDURE become custom-definition
            // tables.
            string sqlTables = PostgreSqlBaseAdapter.LoadResource("GetTables.sql");
            return from DataRow dataRow in GetDataTable(connection, sqlTables, "tables").Rows
                   select CreateTableIdentifier((string)dataRow["TABLE_SCHEMA"],
                                                (string)dataRow["TABLE_NAME"],
                                                (string)dataRow["TABLE_TYPE"]);
        }

        /// <summary>
        /// Gets the table schemas core implementation.
        /// </summary>
        /// <param name="selectedTables">The selected tables.</param>
        /// <param name="schema">The schema.</param>
        /// <returns> The error, or null if successful.</returns>
        protected virtual DataAdapterMethodError GetTableSchemasCore(IEnumerable<TableIdentifier> selectedTables, MutableDataSchema schema)
        {
            // Builds one table schema per selected identifier. Column and primary-key data for
            // ordinary tables are fetched in one batch covering all selected tables, while
            // procedure-like identifiers get parameter lists instead of columns. An OdbcException
            // from any step ends the whole call with an unknown external error.
            try
            {
                // Retrieving table and column information is done in batches, in order to minimize number of requests
                // to database. That means a lot faster schema retrieval, as soon as a number of tables are involved.
                // Retrieving batches is also possible because result consumer, i.e. this method, is smart about
                // preserving the order of the sequence retrieving the tables. And of course it does not break our backs
                // doing the batching either.
                selectedTables = selectedTables as IReadOnlyList<TableIdentifier> ?? selectedTables.ToList();

                // Both lookups stay null until the first ordinary table is met, so a selection
                // made only of custom-definition identifiers runs no column or constraint query.
                // The selection was materialized just above because it is enumerated here and
                // again by the batch queries.
                ILookup<string, PostgreSqlBaseColumn> columns = null;
                ILookup<string, PostgreSqlBaseConstraint> foreignKeys = null;
                foreach (TableIdentifier tableIdentifier in selectedTables)
                {
                    // Attributes of the identifier are copied first, and the three keys below are
                    // assigned after the copy from the identifier's properties.
                    MutableDataTableSchema tableSchema = schema.AddTable(tableIdentifier.Name, tableIdentifier.DisplayName);
                    foreach (KeyValuePair<string, string> keyValue in tableIdentifier.Attributes)
                    {
                        tableSchema.Attributes.Add(keyValue);
                    }
                    // Group and TableDisplayName recorded here are read back by
                    // GetCompleteTableSchemaCore to address a procedure by schema and name.
                    tableSchema.Attributes["CaseInsensitiveCollation"] = bool.FalseString;
                    tableSchema.Attributes["Group"] = tableIdentifier.DisplayGroup;
                    tableSchema.Attributes["TableDisplayName"] = tableIdentifier.DisplayName;

                    if (!tableIdentifier.SupportsCustomDefinition)
                    {
                        if (columns == null)
                        {
                            // Retrieve columns in batch and then build lookup.
                            // Retrieve primary keys in batch and then build lookup.
                            columns = this.GetTableColumnsList(selectedTables).ToLookup(m => m.Owner.Name);
                            foreignKeys = this.GetTableConstraintsList(selectedTables, "p").ToLookup(m => m.ForeignKeyTable.Name);
                        }

                        // A table with no returned rows gets an empty sequence from the lookup
                        // rather than an exception; unsupported column types are dropped with a
                        // warning during mapping.
                        PostgreSqlBaseColumn[] tableColumns = columns[tableIdentifier.Name].ToArray();
                        this.MapColumnsFromPostgreSqlToDxp(tableColumns, tableSchema);

                        // A table left without any mapped column gets a warning and no primary-key
                        // constraint.
                        if (!tableSchema.Columns.Any())
                        {
                            Logger.Warn(Strings.FormatInvariant("All columns for table {0}.{1} have unsupported types. The table is removed from the schema and cannot be used.", tableIdentifier.DisplayGroup, tableIdentifier.DisplayName));
                        }
                        else if (foreignKeys.Contains(tableSchema.Name))
                        {
                            // Create primary key constraint.
                            PostgreSqlBaseConstraint foreignKey = foreignKeys[tableSchema.Name].First();
                            // Only the first primary-key constraint keyed by this table is used.
                            // Each of its columns is resolved by ForeignKeyColumn name among the
                            // mapped columns; if any is missing, for example because its type was
                            // unsupported, no constraint is added rather than a partial key.
                            MutableDataColumnSchema[] constraintColumns = foreignKey.Columns.Select(column => tableSchema.Columns.SingleOrDefault(x => x.Name == column.ForeignKeyColumn)).ToArray();
                            if (constraintColumns.All(m => m != null))
                            {
                                tableSchema.AddConstraint(foreignKey.ConstraintName.Name, DataTableConstraintType.PrimaryKey, constraintColumns);
                            }
                        }
                    }
                    else
                    {
                        // We should always add parameters to custom definition columns.
                        tableSchema.Attributes["SupportsRelations"] = bool.FalseString;
                        // Custom-definition identifiers allow plain import only and no relations;
                        // their output columns are filled later by GetCompleteTableSchemaCore,
                        // which needs the named parameters added here.
                        tableSchema.Attributes["SupportsCustomDefinition"] = bool.TrueString;
                        tableSchema.AllowedImportModes = AllowedImportModes.Import;

                        // The first unsupported parameter type aborts the whole schema request,
                        // including tables not yet processed.
                        DataAdapterMethodError error = this.AddParametersForStoredProcedure(tableSchema, tableIdentifier);
                        if (error != null)
                        {
                            return error;
                        }
                    }
                }
            }
            catch (OdbcException ex)
            {
                // Only OdbcException is converted here; any other exception propagates to the
                // caller.
                Logger.Error("Failed to retrieve database schema.", ex);
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Completes the GetTableSchemasCore implementation.
        /// </summary>
        /// <param name="tableSchema">The mutable schema.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The error, or null if successful.</returns>
        protected virtual DataAdapterMethodError GetCompleteTableSchemaCore(MutableDataTableSchema tableSchema, CancellationToken cancellationToken)
        {
            // Completes a procedure-style table by asking the driver for the result shape of a
            // call with one placeholder per named parameter, each bound to a type-specific default
            // value. Group and TableDisplayName must already be set, as GetTableSchemasCore does.
            string group = tableSchema.Attributes["Group"];
            string name = tableSchema.Attributes["TableDisplayName"];

            // For group public, name f"n and two named parameters the text becomes select * from
            // "public"."f""n"(?,?); with no parameters it ends in ().
            string namedParameterValues = string.Join(",", tableSchema.NamedParameters.Select(m => "?").ToArray());
            string sql = string.Format(CultureInfo.InvariantCulture, @"select * from ""{0}"".""{1}""({2})",
                                                                      Strings.ReplaceOrdinal(group, "\"", "\"\""),
                                                                      Strings.ReplaceOrdinal(name, "\"", "\"\""),
                                                                      namedParameterValues);

            try
            {
                using (var conn = new OdbcConnection(this.ConnectionString))
                {
                    DataAdapterMethodError dataAdapterMethodError = TryOpenConnection(conn, this.Adapter.ConnectionTimeout);
                    if (dataAdapterMethodError != null)
                    {
                        return dataAdapterMethodError;
                    }

                    // Parameters are created before the command, so an unsupported type returns an
                    // error without anything being executed.
                    List<OdbcParameter> parameters = new List<OdbcParameter>();
                    foreach (MutableDataTableNamedParameter namedParameter in tableSchema.NamedParameters)
                    {
                        dataAdapterMethodError = this.CreateOdbcParameter(namedParameter.Name, namedParameter.ExternalType.TypeName, out var odbcParameter);
                        if (dataAdapterMethodError != null)
                        {
                            return dataAdapterMethodError;
                        }

                        parameters.Add(odbcParameter);
                    }

                    using (OdbcCommand command = conn.CreateCommand())
                    using (cancellationToken.Register(command.Cancel))
                    {
                        command.CommandText = sql;
                        command.Parameters.AddRange(parameters.ToArray());

                        // SchemaOnly asks the provider for column metadata only; the columns are
                        // mapped into the same table schema that already holds the named
                        // parameters.
                        using (OdbcDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            dataAdapterMethodError = this.MapColumnsFromDataReaderToDxp(reader, tableSchema);
                            if (dataAdapterMethodError != null)
                            {
                                return dataAdapterMethodError;
                            }

                            foreach (MutableDataColumnSchema column in tableSchema.Columns)
                            {
                                // Every returned column is flagged as not supporting on-demand
                                // filtering.
                                column.Attributes["SupportsDataOnDemandFilter"] = bool.FalseString;
                            }
                        }
                    }

                    return null;
                }
            }
            catch (OdbcException ex)
            {
                // Same cancellation-first handling and error-code mapping as the other query
                // paths, with the generated call text attached to the error.
                cancellationToken.ThrowIfCancellationRequested();

                if (Logger.IsErrorEnabled)
                {
                    Logger.Error(string.Format(CultureInfo.InvariantCulture, "Cannot execute {0} custom query", this.Adapter.AdapterName), ex);
                }

                switch (ex.ErrorCode)
                {
                    case unchecked((int)0x80004005):
                        // "Connection Timeout Expired"
                        return DataAdapterMethodError.CreateQueryTimeoutError(ex.Message, sql);
                    case unchecked((int)0x80131937):
                        // "[IM004] Driver does not support this function"
                        return DataAdapterMethodError.CreateUnsupportedExternalQueryError(ex.Message, sql);
                }

                return DataAdapterMethodError.CreateUnknownExternalQueryError(ex.Message, sql);
            }
            catch (Exception)
            {
                cancellationToken.ThrowIfCancellationRequested();

                throw;
            }
        }

        /// <summary>
        /// Gets the table relations core implementation.
        /// </summary>
        /// <param name="selectedTables">The selected tables.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <param name="schema">The schema.</param>
        /// <returns> The error, or null if successful.</returns>
        protected virtual DataAdapterMethodError GetTableRelationsCore(IEnumerable<TableIdentifier> selectedTables, bool recursive, MutableDataSchema schema)
        {
            // Starts from the selected tables and repeatedly loads foreign-key constraints (type
            // f) for the current set, adding each referenced table not yet present. Without
            // recursive only one round runs; with it the loop stops when a round adds nothing. For
            // orders referencing customers and customers referencing regions, recursive rounds add
            // customers, then regions, then nothing.
            var currentTables = new List<TableIdentifier>(selectedTables);
            IList<PostgreSqlBaseConstraint> constraints;

            try
            {
                bool addedTable;
                do
                {
                    constraints = this.GetTableConstraintsList(currentTables, "f");

                    addedTable = false;
                    // Referenced tables are compared by Name, so a table already in the set is
                    // never added twice.
                    foreach (var relatedTable in constraints.Where(m => m.PrimaryKeyTable != null).Select(m => m.PrimaryKeyTable).Distinct().ToList())
                    {
                        if (!currentTables.Any(m => m.Name == relatedTable.Name))
                        {
                            currentTables.Add(relatedTable);
                            addedTable = true;
                        }
                    }
                } while (addedTable && recursive);
            }
            catch (OdbcException ex)
            {
                Logger.Error("Failed to retrieve database constraints.", ex);
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }

            // Schemas are loaded for the original and all added tables; the constraints kept from
            // the last round are then turned into relations.
            DataAdapterMethodError error = this.GetTableSchemasCore(currentTables, schema);
            if (error != null)
            {
                return error;
            }

            foreach (PostgreSqlBaseConstraint constraint in constraints)
            {
                // Both ends are looked up by ordinal name match among the loaded schemas; a
                // constraint whose table has no loaded schema, or whose relation name was already
                // added, is skipped.
                MutableDataTableSchema fromTable = schema.Tables.FirstOrDefault(m => m.Name.Equals(constraint.ForeignKeyTable.Name, StringComparison.Ordinal));
                MutableDataTableSchema toTable = schema.Tables.FirstOrDefault(m => m.Name.Equals(constraint.PrimaryKeyTable.Name, StringComparison.Ordinal));
                if (fromTable != null && toTable != null && !schema.Relations.Any(m => m.Name == constraint.ConstraintName.Name))
                {
                    MutableDataRelationSchema relation = schema.AddRelation(constraint.ConstraintName.Name, toTable, fromTable);

                    // Column pairs where either column was not mapped are left out, so a relation
                    // can have fewer pairs than its constraint.
                    foreach (PostgreSqlBaseColumnPair columnNamePair in constraint.Columns)
                    {
                        MutableDataColumnSchema toColumn = toTable.Columns.FirstOrDefault(m => m.Name == columnNamePair.PrimaryKeyColumn);
                        MutableDataColumnSchema fromColumn = fromTable.Columns.FirstOrDefault(m => m.Name == columnNamePair.ForeignKeyColumn);
                        if (toColumn != null && fromColumn != null)
                        {
                            relation.AddColumnPair(toColumn, fromColumn);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the value writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="runtimeColumnType">Type of the runtime column.</param>
        /// <param name="schemaColumnType">Type of the schema column.</param>
        /// <returns>A action that can be called with data to store in column.</returns>
        protected virtual Action<object> CreateValueWriter(SbdfTableWriter writer, Type runtimeColumnType, Type schemaColumnType)
        {
            // Returns a converter from the value type the ODBC reader produces (runtime) to the
            // type the SBDF column expects (schema), chosen by their TypeCodes. Combinations not
            // listed fall back to Convert.ChangeType with invariant culture, which throws for
            // values it cannot convert.
            TypeCode schemaColumnTypeCode = Type.GetTypeCode(schemaColumnType);
            TypeCode runtimeColumnTypeCode = Type.GetTypeCode(runtimeColumnType);

            Type timeSpanType = typeof(TimeSpan);
            Type guidType = typeof(Guid);

            switch (schemaColumnTypeCode)
            {
                // Numeric sources become true for any non-zero value; a string source is false
                // only for exactly "0", so "1" and "t" both give true. Int64 and other sources use
                // the fallback.
                case TypeCode.Boolean:
                    switch (runtimeColumnTypeCode)
                    {
                        case TypeCode.Boolean:
                            return value => writer.AddValue((bool)value);
                        case TypeCode.Int16:
                        case TypeCode.Int32:
                            return value => writer.AddValue(Convert.ToInt32(value, CultureInfo.InvariantCulture) != 0);
                        case TypeCode.String:
                            return value => writer.AddValue(!((string)value).Equals("0", StringComparison.Ordinal));
                    }

                    break;

                // Int16 and Int32 schema columns both receive int values; wider sources are
                // narrowed by explicit casts, so 3.9 as double becomes 3.
                case TypeCode.Int16:
                case TypeCode.Int32:
                    switch (runtimeColumnTypeCode)
                    {
                        case TypeCode.Int16:
                            return value => writer.AddValue((int)(short)value);
                        case TypeCode.Int32:
                            return value => writer.AddValue((int)value);
                        case TypeCode.Int64:
                            return value => writer.AddValue((int)(long)value);
                        case TypeCode.Double:
                            return value => writer.AddValue((int)(double)value);
                        case TypeCode.Single:
                            return value => writer.AddValue((int)(float)value);
                        case TypeCode.Decimal:
                            return value => writer.AddValue((int)(decimal)value);
                    }

                    break;

                // Int64 columns widen smaller integers and cast floating and decimal sources
                // toward zero, so 2.7m becomes 2.
                case TypeCode.Int64:
                    switch (runtimeColumnTypeCode)
                    {
                        case TypeCode.Int16:
                            return value => writer.AddValue((long)(short)value);
                        case TypeCode.Int32:
                            return value => writer.AddValue((long)(int)value);
                        case TypeCode.Int64:
                            return value => writer.AddValue((long)value);
                        case TypeCode.Double:
                            return value => writer.AddValue((long)(double)value);
                        case TypeCode.Single:
                            return value => writer.AddValue((long)(float)value);
                        case TypeCode.Decimal:
                            return value => writer.AddValue((long)(decimal)value);
                    }

                    break;

                // Double columns accept every numeric source; a decimal goes through a double
                // cast, which can drop digits beyond double precision.
                case TypeCode.Double:
                    switch (runtimeColumnTypeCode)
                    {
                        case TypeCode.Int16:
                            return value => writer.AddValue((double)(short)value);
                        case TypeCode.Int32:
                            return value => writer.AddValue((double)(int)value);
                        case TypeCode.Int64:
                            return value => writer.AddValue((double)(long)value);
                        case TypeCode.Double:
                            return value => writer.AddValue((double)value);
                        case TypeCode.Single:
                            return value => writer.AddValue((double)(float)value);
                        case TypeCode.Decimal:
                            return value => writer.AddValue((double)(double)(decimal)value);
                    }

                    break;

                // Single columns narrow double and decimal sources to float.
                case TypeCode.Single:
                    switch (runtimeColumnTypeCode)
                    {
                        case TypeCode.Int16:
                            return value => writer.AddValue((float)(short)value);
                        case TypeCode.Int32:
                            return value => writer.AddValue((float)(int)value);
                        case TypeCode.Int64:
                            return value => writer.AddValue((float)(long)value);
                        case TypeCode.Double:
                            return value => writer.AddValue((float)(double)value);
                        case TypeCode.Single:
                            return value => writer.AddValue((float)value);
                        case TypeCode.Decimal:
                            return value => writer.AddValue((float)(float)(decimal)value);
                    }

                    break;

                // Decimal columns convert floating sources with the explicit decimal conversion,
                // which throws OverflowException for NaN or values outside decimal range.
                case TypeCode.Decimal:
                    switch (runtimeColumnTypeCode)
                    {
                        case TypeCode.Int16:
                            return value => writer.AddValue((decimal)(short)value);
                        case TypeCode.Int32:
                            return value => writer.AddValue((decimal)(int)value);
                        case TypeCode.Int64:
                            return value => writer.AddValue((decimal)(long)value);
                        case TypeCode.Double:
                            return value => writer.AddValue((decimal)(double)value);
                        case TypeCode.Single:
                            return value => writer.AddValue((decimal)(float)value);
                        case TypeCode.Decimal:
                            return value => writer.AddValue((decimal)value);
                    }

                    break;

                // String columns accept a Guid as its default text form and strings as they are;
                // other runtime types use the fallback.
                case TypeCode.String:
                    if (runtimeColumnType == guidType)
                    {
                        return value => writer.AddValue(((Guid)value).ToString());
                    }
                    else if (runtimeColumnTypeCode == TypeCode.String)
                    {
                        return value => writer.AddValue((string)value);
                    }

                    break;

                // A TimeSpan read for a DateTime column becomes a DateTime with the same tick
                // count from the start of DateTime's range, so 01:30:00 becomes 0001-01-01
                // 01:30:00.
                case TypeCode.DateTime:
                    if (runtimeColumnType == timeSpanType)
                    {
                        return value => writer.AddValue(new DateTime(((TimeSpan)value).Ticks));
                    }
                    else if (runtimeColumnTypeCode == TypeCode.DateTime)
                    {
                        return value => writer.AddValue((DateTime)value);
                    }

                    break;

                // TimeSpan has TypeCode Object, so it lands here and is passed through only when
                // both sides are TimeSpan.
                default:
                    if (schemaColumnType == timeSpanType && runtimeColumnType == timeSpanType)
                    {
                        return value => writer.AddValue((TimeSpan)value);
                    }

                    break;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Using generic ChangeType for {0}:{1} combination", schemaColumnTypeCode, runtimeColumnTypeCode);
            }

            // The debug line names the pair the switch did not handle; the fallback converts each
            // value to the schema type and passes the resulting object to writer.AddValue.
            return value =>
            {
                object convertedValue = Convert.ChangeType(value, schemaColumnType, CultureInfo.InvariantCulture);
                writer.AddValue(convertedValue);
            };
        }

        /// <summary>
        /// Maps the type of the column to table schema.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="columnType">Type of the column.</param>
        /// <param name="numericPrecision">The numeric precision.</param>
        /// <param name="numericScale">The numeric scale.</param>
        /// <param name="dateTimePrecision">The datetime precision.</param>
        /// <param name="attributes">The attributes.</param>
        /// <returns><c>True</c> if success.</returns>
        protected bool MapColumnToTableSchema(MutableDataTableSchema table, string columnName, string columnType, int numericPrecision, int numericScale, int? dateTimePrecision, ReadOnlyAttributes attributes)
        {
            // If this is a dubious combination - reject this column.
            DataValueType valueType = this.Adapter.TypeMappings.GetDataValueType(columnType);
            // Returns false when the type mappings know no value type for the external type name,
            // leaving the table untouched; callers treat that as an unsupported column.
            if (valueType == null)
            {
                return false;
            }

            // Decimal types are narrowed using precision and scale when either is positive:
            // precision 5 scale 0 gives Int, 12 scale 0 gives Long, 10 scale 2 gives Double, and
            // 20 scale 2 stays Decimal. When both are 0, as for a numeric without declared size,
            // the column stays Decimal.
            if (valueType == DataValueType.Decimal)
            {
                // This can be a number with both decimals and whole number values or an integer but we can't see which type until all data returned.
                // Numeric best guess is to use the representation decided on based on precision (this is the total number of digits)
                if (numericPrecision > 0 || numericScale > 0)
                {
                    if (numericPrecision <= 9 && numericScale == 0)
                    {
                        // convert to Integer
                        valueType = DataValueType.Int;
                    }
                    else if (numericPrecision <= 18 && numericScale == 0)
                    {
                        // Convert to Long Integer
                        valueType = DataValueType.Long;
                    }
                    else if (numericPrecision <= 15)
                    {
                        // Convert to Double
                        valueType = DataValueType.Double;
                    }

                    // All other's remains Decimal
                }
            }

            // Set precision for date columns
            if (valueType == DataValueType.Time || valueType == DataValueType.DateTime)
            {
                // Only Time and DateTime columns carry the datetime precision; all others pass
                // null so no ExternalPrecision attribute is written. The method still returns true
                // when AddColumnToTable skips a duplicate name.
                AddColumnToTable(table, columnName, columnType, valueType, dateTimePrecision, attributes);
            }
            else
            {
                AddColumnToTable(table, columnName, columnType, valueType, null, attributes);
            }

            return true;
        }

        /// <summary>
        /// Assigns query parameter values.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="parameters">The odbc parameters.</param>
        /// <returns>Odbc parameter values that was unable to be assigned.</returns>
        protected IDictionary<string, SqlConstantValue> TryAssignQueryParameterValues(OdbcCommand command, Dictionary<string, SqlConstantValue> parameters)
        {
            // Binds one positional OdbcParameter per dictionary entry in enumeration order and
            // returns the entries whose external type has no ODBC mapping. Unmapped entries are
            // still added to the command with the default OdbcType, so later parameters keep their
            // positions; the caller decides whether unmapped entries are fatal.
            var validParameters = new List<string>();
            var invalidParameters = new List<string>();
            var unassignedParameters = new Dictionary<string, SqlConstantValue>();
            foreach (KeyValuePair<string, SqlConstantValue> parameter in parameters)
            {
                // An explicit external type on the value wins; otherwise one is derived from the
                // expected value type. expectedType is used only in the debug log.
                string expectedType = parameter.Value.ExpectedType != null ? parameter.Value.ExpectedType.ToString() : "Unknown";
                string externalType = parameter.Value.ExpectedExternalTypeInfo != null
                                          ? parameter.Value.ExpectedExternalTypeInfo.TypeName
                                          : this.Adapter.TypeMappings.GetExternalTypeNameForParameter(parameter.Value.ExpectedType);

                object value = parameter.Value.BoxedValue;
                OdbcType odbcType = this.Adapter.TypeMappings.GetParameterOdbcType(externalType);

                var odbcParameter = new OdbcParameter();
                odbcParameter.OdbcType = odbcType;
                odbcParameter.Direction = ParameterDirection.Input;
                odbcParameter.Value = value;
                if (parameter.Value.ExpectedType == DataValueType.String)
                {
                    // String parameters are sized by the UTF-8 byte length of the value's Image,
                    // so "é" gives size 2 rather than 1.
                    odbcParameter.Size = System.Text.Encoding.UTF8.GetBytes(parameter.Value.Image).Length;
                }

                // The default OdbcType value is treated as no mapping found.
                if (odbcType != default(OdbcType))
                {
                    if (odbcType == OdbcType.Decimal)
                    {
                        // SbdfValueType.Unknown.Decimal Precision/Scale
                        odbcParameter.Precision = (byte)18;
                        // Decimal parameters are given a fixed precision of 18 and scale 0.
                        odbcParameter.Scale = 0;
                    }
                    else if (odbcType == OdbcType.Time)
                    {
                        // [08S01] [RedHat][ODBC] (10380) Invalid value format for TIME type
                        // Cast Time string value of type DateTime to type TimeSpan
                        odbcParameter.Value = ((DateTime)value).TimeOfDay;
                    }

                    if (Logger.IsDebugEnabled)
                    {
                        validParameters.Add(string.Format(CultureInfo.InvariantCulture, "'{0}' of type '{1}'", parameter.Key, odbcType));
                    }
                }
                else
                {
                    if (Logger.IsDebugEnabled)
                    {
                        invalidParameters.Add(string.Format(CultureInfo.InvariantCulture, "'{0}' of type '{1}'", parameter.Key, expectedType));
                    }

                    // Unmapped parameters are collected with their values so the caller can list
                    // them in an error.
                    unassignedParameters.Add(parameter.Key, parameter.Value);
                }

                command.Parameters.Add(odbcParameter);
            }

            if (Logger.IsDebugEnabled)
            {
                if (validParameters.Count > 0)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Added prepared statement parameters: {0}", string.Join(", ", validParameters));
                }

                if (invalidParameters.Count > 0)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Unable to add prepared statement parameters: {0}", string.Join(", ", invalidParameters));
                }
            }

            return unassignedParameters;
        }

        /// <summary>
        /// Gets a list of all retrieved tables.
        /// </summary>
        /// <param name="tableSelection">One or more table that are part of request, to batch the retrieval of data.</param>
        /// <returns>A enumeration of retrieved columns.</returns>
        protected virtual IList<PostgreSqlBaseColumn> GetTableColumnsList(IEnumerable<TableIdentifier> tableSelection)
        {
            // Column data for all selected tables comes from one query built from the
            // GetTableColumns.sql template and the quoted table list.
            string sql = PostgreSqlBaseAdapter.LoadResource("GetTableColumns.sql");
            return this.GetTableColumnsList(BuildQueryString(sql, tableSelection));
        }

        /// <summary>
        /// Creates the table identifier from a data row.
        /// </summary>
        /// <param name="dataRow">The data row.</param>
        /// <returns>A table identifier instance.</returns>
        protected virtual TableIdentifier CreateTableIdentifier(DataRow dataRow)
        {
            // Rows from the column query name their owning table by TABLE_SCHEMA and TABLE_NAME;
            // no table type is read, so owners never carry the procedure attributes.
            return CreateTableIdentifier((string)dataRow["TABLE_SCHEMA"], (string)dataRow["TABLE_NAME"]);
        }

        /// <summary>
        /// Gets a list of all retrieved columns.
        /// </summary>
        /// <param name="sql">The sql.</param>
        /// <returns>A enumeration of retrieved tables.</returns>
        protected virtual IList<PostgreSqlBaseColumn> GetTableColumnsList(string sql)
        {
            DataTable dataTable;
            using (var conn = new OdbcConnection(this.ConnectionString))
            {
                // The connection is opened directly rather than through TryOpenConnection, so open
                // failures surface as OdbcException for GetTableSchemasCore to convert.
                conn.Open();
                dataTable = GetDataTable(conn, sql, "columns");
            }

            // Each row is expanded by ParseDataRow, which subclasses may override to yield zero or
            // several columns per row; the result is materialized before returning.
            return (from dataRow in dataTable.Rows.Cast<DataRow>()
                    from parsedRow in this.ParseDataRow(dataRow)
                    select parsedRow).ToList();
        }

        /// <summary>
        /// Parses a data row into columns.
        /// </summary>
        /// <param name="dataRow">The data row.</param>
        /// <returns>The columns described by the row.</returns>
        protected virtual IEnumerable<PostgreSqlBaseColumn> ParseDataRow(DataRow dataRow)
        {
            // Reads one column description per row; null numeric precision or scale become 0,
            // which MapColumnToTableSchema treats as no size information, while a null datetime
            // precision stays null.
            TableIdentifier owner = this.CreateTableIdentifier(dataRow);
            string columnName = (string)dataRow["COLUMN_NAME"];
            string typeName = (string)dataRow["TYPE_NAME"];
            int numericPrecision = dataRow.IsNull("NUMERIC_PRECISION") ? 0 : (int)dataRow["NUMERIC_PRECISION"];
            int numericScale = dataRow.IsNull("NUMERIC_SCALE") ? 0 : (int)dataRow["NUMERIC_SCALE"];
            int? dateTimePrecision = dataRow.IsNull("DATETIME_PRECISION") ? null : (int?)dataRow["DATETIME_PRECISION"];

            // ORDINAL_POSITION is cast without a null check, so the column query must always fill
            // it; the last constructor argument is passed as null.
            yield return new PostgreSqlBaseColumn(owner, columnName, typeName, numericPrecision, numericScale, dateTimePrecision, (int)dataRow["ORDINAL_POSITION"], null);
        }

        /// <summary>
        /// Gets the constraints.
        /// </summary>
        /// <param name="tableSelection">The table selection.</param>
        /// <param name="constraintType">Type of the constraint.</param>
        /// <returns>A list of table constraints.</returns>
        protected virtual IList<PostgreSqlBaseConstraint> GetTableConstraintsList(IEnumerable<TableIdentifier> tableSelection, string constraintType)
        {
            // Loads constraints of every type for the selected tables and keeps only those whose
            // constraint_type matches the argument case-insensitively; callers ask for p for
            // primary keys and f for foreign keys.
            string sql = PostgreSqlBaseAdapter.LoadResource("GetTableConstraints.sql");
            sql = BuildQueryString(sql, tableSelection);

            // Execute query
            DataTable dataTable;
            using (var conn = new OdbcConnection(this.ConnectionString))
            {
                // Opened without TryOpenConnection, so failures reach the callers as
                // OdbcException.
                conn.Open();
                dataTable = GetDataTable(conn, sql, "constraints");
            }

            // Put all columns and relations into a group with the same constraint schema and name.
            IEnumerable<PostgreSqlBaseConstraint> constraints = from row in dataTable.Rows.Cast<DataRow>()
                                                                let constraintSchema = (string)row["constraint_schema"]
                                                                let constraintName = (string)row["constraint_name"]
                                                                let constraintType1 = (string)row["constraint_type"]
                                                                let tableSchema = (string)row["table_schema"]
                                                                let tableName = (string)row["table_name"]
                                                                let columnName = (string)row["column_name"]
                                                                let ordinalPosition = (int)row["ordinal_position"]
                                                                let relateSchema = row.IsNull("related_schema") ? null : (string)row["related_schema"]
                                                                let relateTable = row.IsNull("related_table") ? null : (string)row["related_table"]
                                                                let relateColumn = row.IsNull("related_column") ? null : (string)row["related_column"]
                                                                group new
                                                                        {
                                                                            ConstraintSchema = constraintSchema,
                                                                            ConstraintName = constraintName,
                                                                            ConstraintType = constraintType1,
                                                                            TableSchema = tableSchema,
                                                                            TableName = tableName,
                                                                            ColumnName = columnName,
                                                                            OrdinalPosition = ordinalPosition,
                                                                            RelateSchema = relateSchema,
                                                                            RelateTable = relateTable,
                                                                            RelateColumn = relateColumn
                                                                        } by new
                                                                        {
                                                                            // Rows are grouped by constraint and by owning and
                                                                            // related table, leaving column name, ordinal
                                                                            // position and related column per row; one
                                                                            // constraint is built per group with its column
                                                                            // pairs ordered by ordinal_position. A group without
                                                                            // related table gets a null related identifier.
                                                                            ConstraintSchema = constraintSchema,
                                                                            ConstraintName = constraintName,
                                                                            ConstraintType = constraintType1,
                                                                            TableSchema = tableSchema,
                                                                            TableName = tableName,
                                                                            RelateSchema = relateSchema,
                                                                            RelateTable = relateTable
                                                                        }
                                                                    into g

                                                                // Create two combined identifiers, adhering to the Elteno naming standards.
                                                                let constraintNameIdentifier = CreateTableIdentifier(g.Key.ConstraintSchema, g.Key.ConstraintName)
                                                                let tableNameIdentifier = CreateTableIdentifier(g.Key.TableSchema, g.Key.TableName)
                                                                let relateTableIdentifier = g.Key.RelateTable == null ? null : CreateTableIdentifier(g.Key.RelateSchema, g.Key.RelateTable)
                                                                let columns = from column in g.OrderBy(m2 => m2.OrdinalPosition)
                                                                              select
                                                                                  new PostgreSqlBaseColumnPair(column.ColumnName, column.RelateColumn)
                                                                              select new PostgreSqlBaseConstraint(constraintNameIdentifier, g.Key.ConstraintType, tableNameIdentifier, relateTableIdentifier, columns);

            // Return all constraints that are of wanted type.
            return constraints.Where(c => c.ConstraintType.Equals(constraintType, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Gets the default QueryFormatter.
        /// </summary>
        /// <returns>The default format.</returns>
        protected virtual PostgreSqlBaseQueryFormatter GetDefaultQueryFormatter()
        {
            // This formatter, built with null arguments and single-quote escaping, is used by
            // MapAndValidateParameters to render parameter values as SQL literals.
            return new PostgreSqlBaseQueryFormatter(null, null, SqlQueryFormatter.StringLiteralEscapeCharacterType.SingleQuote);
        }

        /// <summary>
        /// Formats the query.
        /// </summary>
        /// <param name="query">The sql query.</param>
        /// <param name="formatter">The query formatter.</param>
        /// <param name="parameters">The result parameters.</param>
        /// <returns>A result string and sets the parameter string.</returns>
        protected static string FormatQuery(SqlQuery query, PostgreSqlBaseQueryFormatter formatter, out Dictionary<string, SqlConstantValue> parameters)
        {
            // Formats the query, then copies the formatter's prepared-statement values into a
            // dictionary keyed by parameter name; a name listed twice keeps its last value.
            string queryString = formatter.FormatQuery(query);
            parameters = new Dictionary<string, SqlConstantValue>();
            foreach (Tuple<string, SqlConstantValue> param in formatter.PreparedStatementValues)
            {
                parameters[param.Item1] = param.Item2;
            }

            return queryString;
        }

        /// <summary>
        /// Formats the query and creates an ordered dictionary from parameter to type info.
        /// </summary>
        /// <param name="query">The sql query.</param>
        /// <param name="schema">The sql schema.</param>
        /// <param name="parameters">The result parameters.</param>
        /// <returns>A result string and sets the parameter string.</returns>
        protected abstract string FormatQuery(SqlQuery query, AdapterDataSchema schema, out Dictionary<string, SqlConstantValue> parameters);

        /// <summary>
        /// Transforms the query.
        /// </summary>
        /// <param name="query">The sql query.</param>
        /// <returns>The transformed query.</returns>
        protected abstract SqlQuery TransformQuery(SqlQuery query);

        /// <summary>
        /// Creates the table identifier.
        /// </summary>
        /// <param name="schemaName">Name of the table schema.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>A table identifier instance.</returns>
        protected static TableIdentifier CreateTableIdentifier(string schemaName, string tableName)
        {
            // Passes no table type, so the identifier never gets the procedure attributes.
            return CreateTableIdentifier(schemaName, tableName, null);
        }

        /// <summary>
        /// Creates the table identifier.
        /// </summary>
        /// <param name="schemaName">Name of the table schema.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="tableType">The table type.</param>
        /// <returns>A table identifier instance.</returns>
        protected static TableIdentifier CreateTableIdentifier(string schemaName, string tableName, string tableType)
        {
            // The identifier name joins schema and table with #, doubling any # inside either part
            // so the split stays unambiguous: schema a#b with table c gives a##b#c, while schema a
            // with table b#c gives a#b##c. Null parts become empty text.
            string identifierName = (schemaName ?? string.Empty).ReplaceOrdinal("#", "##") + "#" + (tableName ?? string.Empty).ReplaceOrdinal("#", "##");

            // Stored procedures contain definitions of all their columns, including output columns and parameters.
            if (string.Equals(tableType, "PROCEDURE", StringComparison.OrdinalIgnoreCase))
            {
                // Rows typed PROCEDURE, compared case-insensitively, get attributes marking them
                // as custom-definition tables without custom relations.
                var attributes = new Dictionary<string, string>
                {
                    { "SupportsCustomDefinition", bool.TrueString },
                    { "SupportsCustomRelations", bool.FalseString }
                };
                return new TableIdentifier(identifierName, tableName, schemaName, attributes);
            }

            return new TableIdentifier(identifierName, tableName, schemaName);
        }

        /// <summary>
        /// Builds the query string.
        /// </summary>
        /// <param name="queryStringTemplate">Generic query string that contains string literals for table identifiers.</param>
        /// <param name="tableSelection">One or more tables that are part of the request.</param>
        /// <returns>A query string.</returns>
        protected static string BuildQueryString(string queryStringTemplate, IEnumerable<TableIdentifier> tableSelection)
        {
            // Names are written as DisplayGroup.DisplayName, single quotes doubled, and joined
            // with ',' into the template's {0}. For public.orders and public.o'x this gives
            // public.orders','public.o''x, so the opening and closing quotes must come from the
            // template. Braces in the template are read as format items and must be doubled when
            // literal.
            return string.Format(
                CultureInfo.InvariantCulture,
                queryStringTemplate,
                string.Join("','", tableSelection.Select(m => (m.DisplayGroup + "." + m.DisplayName).ReplaceOrdinal("'", "''"))));
        }

        /// <summary>
        /// Replaces the named parameters of a custom-definition table with those returned by the
        /// GetProcedureParameters.sql query for this one procedure. The connection is closed before
        /// rows are processed; the first parameter whose type cannot be mapped aborts with an
        /// error, leaving the parameters added before it.
        /// </summary>
        private DataAdapterMethodError AddParametersForStoredProcedure(MutableDataTableSchema tableSchema, TableIdentifier procedure)
        {
            tableSchema.NamedParameters.Clear();
            DataTable dataTable;
            using (OdbcConnection connection = new OdbcConnection(this.ConnectionString))
            {
                DataAdapterMethodError openError = TryOpenConnection(connection, this.Adapter.ConnectionTimeout);
                if (openError != null)
                {
                    return openError;
                }

                string queryString = PostgreSqlBaseAdapter.LoadResource("GetProcedureParameters.sql");
                queryString = BuildQueryString(queryString, new List<TableIdentifier> { procedure });
                dataTable = GetDataTable(connection, queryString, "parameters");
            }

            var parameters = from DataRow dataRow in dataTable.Rows.Cast<DataRow>()
                             select new
                             {
                                 ParameterName = (string)dataRow["PARAMETER_NAME"],
                                 ParameterType = (string)dataRow["DATA_TYPE"]
                             };
            foreach (var parameter in parameters)
            {
                DataAdapterMethodError createParameterError = this.CreateNamedParameter(parameter.ParameterName, parameter.ParameterType, out var namedParameter);
                if (createParameterError != null)
                {
                    return createParameterError;
                }

                tableSchema.NamedParameters.Add(namedParameter);
            }

            return null;
        }

        /// <summary>
        /// A parameter is supported only when the type mappings give both a value type and a
        /// default value for the external type name; that name is kept as the parameter's external
        /// type.
        /// </summary>
        private DataAdapterMethodError CreateNamedParameter(string parameterName, string dataType, out MutableDataTableNamedParameter namedParameter)
        {
            DataValueType valueType = this.Adapter.TypeMappings.GetDataValueType(dataType);
            object defaultValue = this.Adapter.TypeMappings.GetParameterDefaultValue(dataType);
            if (valueType != null && defaultValue != null)
            {
                namedParameter = new MutableDataTableNamedParameter(parameterName, valueType, new ExternalTypeInfo(dataType));
                return null;
            }

            namedParameter = null;
            return DataAdapterMethodError.CreateUnknownExternalError(string.Format(CultureInfo.CurrentCulture, this.Adapter.ResourceParameterTypeUnsupported, dataType));
        }

        /// <summary>
        /// Builds a named OdbcParameter holding the type's default value, used when asking for a
        /// procedure's result schema. A type without an ODBC mapping or default yields the same
        /// unsupported-type error as CreateNamedParameter.
        /// </summary>
        private DataAdapterMethodError CreateOdbcParameter(string parameterName, string dataType, out OdbcParameter odbcParameter)
        {
            OdbcType odbcType = this.Adapter.TypeMappings.GetParameterOdbcType(dataType);
            object defaultValue = this.Adapter.TypeMappings.GetParameterDefaultValue(dataType);
            if (odbcType != default(OdbcType) && defaultValue != null)
            {
                // The default value for TIME is cast directly to DateTime, so the mappings must
                // supply one; only its time of day is bound.
                if (odbcType == OdbcType.Time)
                {
                    // [08S01] [RedHat][ODBC] (10380) Invalid value format for TIME type
                    // Cast Time string value of type DateTime to type TimeSpan
                    defaultValue = ((DateTime)defaultValue).TimeOfDay;
                }

                odbcParameter = new OdbcParameter(parameterName, odbcType) { Value = defaultValue };
                return null;
            }

            odbcParameter = null;
            return DataAdapterMethodError.CreateUnknownExternalError(string.Format(CultureInfo.CurrentCulture, this.Adapter.ResourceParameterTypeUnsupported, dataType));
        }

        /// <summary>
        /// Runs the rewrites in a fixed order: the generic adapter transformations, identifier
        /// shortening with 63 as the limit, unnesting, constant folding and propagation,
        /// simplification, external type propagation, and last the subclass's TransformQuery. Each
        /// stage consumes the previous stage's output, and each intermediate query is logged at
        /// debug level.
        /// </summary>
        private SqlQuery Transform(SqlQuery query)
        {
            // Rewrite source SQL (the LIMIT itself is written by PostgreSqlBaseQueryFormatter)
            AdapterSpecificTransformations.Types appliedTransformationType = AdapterSpecificTransformations.TryTransform(query, AdapterSpecificTransformations.Types.None, out SqlQuery transformedQuery);
            if (appliedTransformationType != 0)
            {
                Logger.Error(Strings.FormatInvariant("Unable to apply the {0} transformation to the supplied query.", appliedTransformationType.ToString()));
                return null;
            }

            // LimitIdentifierNameLengths need run after LimitTransformation, so it won't give any affect on table alias identifiers.
            transformedQuery = LimitIdentifierNameLengths.Transform(transformedQuery, 63, out _);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after limit identifier name length transformation: {0}", transformedQuery);
            }

            transformedQuery = UnnestSqlQueryTransformation.Unnest(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after unnest transformation: {0}", transformedQuery);
            }

            transformedQuery = ConstantFoldingAndPropagation.Execute(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after constant folding and propagation transformation: {0}", transformedQuery);
            }

            transformedQuery = SqlQuerySimplifier.Simplify(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after simplification transformation: {0}", transformedQuery);
            }

            transformedQuery = ExternalTypePropagation.Execute(transformedQuery);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Query after external type propagation transformation: {0}", transformedQuery);
            }

            // Do adapter specific transformation
            transformedQuery = this.TransformQuery(transformedQuery);
            // The subclass sees the query only after all shared rewrites, so it works on the
            // simplified form with external types propagated.
            return transformedQuery;
        }

        /// <summary>
        /// Opens a connection for the table listing; an OdbcException while reading becomes an
        /// unknown external error, and any tables already appended are discarded by the wrapper,
        /// which returns null on error.
        /// </summary>
        private DataAdapterMethodError GetTablesCoreImpl(List<TableIdentifier> tablesBuilder)
        {
            using (var conn = new OdbcConnection(this.ConnectionString))
            {
                DataAdapterMethodError result = TryOpenConnection(conn, this.Adapter.ConnectionTimeout);
                if (result != null)
                {
                    return result;
                }

                try
                {
                    tablesBuilder.AddRange(this.GetTablesCore(conn));
                    return null;
                }
                catch (OdbcException ex)
                {
                    Logger.Error("Failed to retrieve table list.", ex);

                    return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Replaces each ?name token in the query with literal SQL rendered by the default
        /// formatter, collecting names that have no supplied value. Matching ignores case and
        /// allows dotted names such as ?region.code, looked up as region.code; a parameter with
        /// several values has its rendered values joined by comma and space. Any missing name
        /// produces one error listing all of them.
        /// </summary>
        private DataAdapterMethodError MapAndValidateParameters(string query, SqlParameterCollection parameters, out string queryWithoutParameter)
        {
            var errors = new List<string>();
            MatchEvaluator parameterMatcher = match =>
            {
                var parameterName = match.Value.Substring(1);
                if (!parameters.TryGetValue(parameterName, out var parameterValue))
                {
                    errors.Add(parameterName);
                    // A missing parameter is replaced by empty text so matching continues and
                    // every missing name gets reported.
                    return string.Empty;
                }

                StringBuilder sb = new StringBuilder();
                foreach (var constantValue in parameterValue.AsSqlConstantValues())
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }

                    var formatter = this.GetDefaultQueryFormatter();
                    sb.Append(formatter.FormatValue(constantValue));
                }

                return sb.ToString();
            };

            queryWithoutParameter = Regex.Replace(query, @"\?[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*", parameterMatcher, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            if (errors.Count != 0)
            {
                if (Logger.IsDebugEnabled)
                {
                    foreach (var error in errors)
                    {
                        Logger.DebugFormat("SQL parameter missmatch '{0}.", error);
                    }
                }

                var sb = new StringBuilder();
                sb.AppendLine(this.Adapter.ResourceParameterMismatch);
                foreach (var error in errors)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, this.Adapter.ResourceParameterMismatchDetail, error).AppendLine();
                }

                return DataAdapterMethodError.CreateUnknownExternalQueryError(query, sb.ToString());
            }

            return null;
        }

        /// <summary>
        /// Columns whose type cannot be mapped are skipped with a warning; the rest are added in
        /// the order of the input array.
        /// </summary>
        private void MapColumnsFromPostgreSqlToDxp(PostgreSqlBaseColumn[] columns, MutableDataTableSchema table)
        {
            foreach (PostgreSqlBaseColumn tableColumn in columns)
            {
                if (!this.MapColumnToTableSchema(table, tableColumn.ColumnName, tableColumn.ColumnType, tableColumn.NumericPrecision, tableColumn.NumericScale, tableColumn.DateTimePrecision, tableColumn.Attributes))
                {
                    Logger.Warn(Strings.FormatInvariant("Column [{0}].[{1}] does not support {2} type {3}. Not importing column.", table.Name, tableColumn.ColumnName, this.Adapter.AdapterName, tableColumn.ColumnType));
                }
            }
        }

        /// <summary>
        /// Maps a reader's result columns into the table schema in two passes: type names are read
        /// by ordinal, normalised and keyed by column name, then the provider's schema table
        /// supplies precision and scale for each column. Every column without a usable type name or
        /// mapping is collected and one error listing all of them is returned; columns that did map
        /// stay added.
        /// </summary>
        private DataAdapterMethodError MapColumnsFromDataReaderToDxp(OdbcDataReader reader, MutableDataTableSchema table)
        {
            var unsupportedDataTypes = new List<Tuple<string, string>>();
            var externalDataTypeMap = new Dictionary<string, string>();

            for (int i = 0; i < reader.FieldCount; i++)
            {
                string columnName = reader.GetName(i);
                // A null type name becomes unknown, which is later reported as unsupported. A
                // qualified name keeps only the part after its last dot, so pg_catalog.int4
                // becomes int4.
                string columnType = reader.GetDataTypeName(i) ?? "unknown";
                if (columnType.ContainsOrdinal('.'))
                {
                    columnType = columnType.Substring(columnType.LastIndexOf(".", StringComparison.OrdinalIgnoreCase) + 1);
                }

                switch (columnType)
                {
                    // The ODBC Catalog functions, such as SQLColumns return "int4" rather than the expected "serial" for serial types.
                    // Therefore, we need to remap the type names to the corresponding non-serial ones here.
                    case "serial":
                    case "serial4":
                        columnType = "integer";
                        break;
                    case "bigserial":
                    case "serial8":
                        columnType = "bigint";
                        break;
                    case "smallserial":
                    case "serial2":
                        columnType = "smallint";
                        break;
                    default:
                        break;
                }

                // With duplicate column names only the first ordinal's type is kept.
                if (!externalDataTypeMap.ContainsKey(columnName))
                {
                    externalDataTypeMap.Add(columnName, columnType);
                }
            }

            // Schema table rows supply ColumnName, NumericPrecision and NumericScale; precision
            // and scale are unboxed as short, so the provider must report them as Int16, and
            // DBNull becomes 0.
            DataTable schema = reader.GetSchemaTable();
            foreach (DataRow dataRow in schema.Rows)
            {
                string columnName = (string)dataRow["ColumnName"];

                // for unknown types, start with the columnType from the prepared statement
                string columnType = externalDataTypeMap.ContainsKey(columnName) ? externalDataTypeMap[columnName] : string.Empty;

                var numericPrecision = dataRow["NumericPrecision"] is DBNull ? (short)0 : (short)dataRow["NumericPrecision"];
                var numericScale = dataRow["NumericScale"] is DBNull ? (short)0 : (short)dataRow["NumericScale"];
                var attributes = new ReadOnlyAttributes(new Dictionary<string, string>());

                // Empty or unknown types, and types the mappings reject, are recorded as
                // unsupported instead of stopping at the first one.
                if (!string.IsNullOrEmpty(columnType) && !columnType.Equals("unknown", StringComparison.OrdinalIgnoreCase))
                {
                    if (this.MapColumnToTableSchema(table, columnName, columnType, numericPrecision, numericScale, null, attributes))
                    {
                        continue;
                    }
                }

                unsupportedDataTypes.Add(new Tuple<string, string>(columnName, columnType));
            }

            if (unsupportedDataTypes.Count != 0)
            {
                var sb = new StringBuilder();
                sb.AppendLine(this.Adapter.ResourceDataTypeUnsupported);
                foreach (var info in unsupportedDataTypes)
                {
                    string columnName = info.Item1;
                    string columnType = info.Item2;

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.WarnFormat("Unsupported {0} data type '{1}' for column '{2}.", this.Adapter.AdapterName, columnType, columnName);
                    }

                    sb.AppendFormatInvariant(this.Adapter.ResourceDataTypeUnsupportedDetail, columnName, columnType).AppendLine();
                }

                return DataAdapterMethodError.CreateUnknownExternalError(sb.ToString());
            }

            return null;
        }

        /// <summary>
        /// Builds one converter per reader column, pairing the reader's field type at each ordinal
        /// with the expected type at the same index of the list derived from the query metadata;
        /// that list must have at least as many entries as the reader has columns.
        /// </summary>
        private List<Action<object>> CreateValueWriters(OdbcDataReader reader, SbdfTableWriter writer, List<Type> schemaColumnTypes)
        {
            int numberOfColumns = reader.FieldCount;
            List<Action<object>> valueWriters = new List<Action<object>>(numberOfColumns);
            for (int i = 0; i < numberOfColumns; i++)
            {
                Type runtimeType = reader.GetFieldType(i);
                Type schemaType = schemaColumnTypes[i];
                valueWriters.Add(this.CreateValueWriter(writer, runtimeType, schemaType));
            }

            return valueWriters;
        }

        /// <summary>
        /// Binds all parameters; if any could not be mapped, an error naming each with its value is
        /// returned instead of preparing the command. On success the command is prepared before the
        /// caller executes it.
        /// </summary>
        private DataAdapterMethodError AssignQueryParameterValues(OdbcCommand command, Dictionary<string, SqlConstantValue> parameters)
        {
            // Add parameters to the query
            IDictionary<string, SqlConstantValue> failedParameters = this.TryAssignQueryParameterValues(command, parameters);
            if (failedParameters.Count > 0)
            {
                var errors = new StringBuilder();
                errors.AppendLine(this.Adapter.ResourceParameterAssignmentError);
                foreach (KeyValuePair<string, SqlConstantValue> parameter in failedParameters)
                {
                    errors.AppendFormat(CultureInfo.InvariantCulture, this.Adapter.ResourceParameterAssignmentErrorDetail, parameter.Key, parameter.Value.BoxedValue).AppendLine();
                }

                return DataAdapterMethodError.CreateUnknownExternalQueryError(command.CommandText, errors.ToString());
            }

            command.Prepare();
            return null;
        }

        /// <summary>
        /// Shared by all instances and by the static helpers.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PostgreSqlBaseAdapterConnection));

        /// <summary>
        /// Captures the database name from driver messages such as FATAL:  database "sales" does
        /// not exist, allowing any run of spaces after the colon and ignoring case.
        /// </summary>
        private static readonly Regex DatabaseDoesNotExistRegex = new Regex("FATAL:[ ]+database \"(.*?)\" does not exist", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Initializes a new instance of the <see cref="PostgreSqlBaseAdapterConnection"/> class.
        /// </summary>
        /// <param name="adapter">The adapter that owns this connection.</param>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="credentials">The credentials to use.</param>
        protected PostgreSqlBaseAdapterConnection(PostgreSqlBaseAdapter adapter, IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
            : base(executionContext)
        {
            // Adapter and credentials supply the connection string, timeouts, type mappings and
            // resource texts used by every operation; credentials may be null, in which case the
            // Windows identity name is reported as the user.
            this.Adapter = adapter;
            this.Credentials = credentials;
        }

        /// <summary>
        /// Gets the  adapter that owns this connection.
        /// </summary>
        protected PostgreSqlBaseAdapter Adapter { get; }

        /// <summary>
        /// Gets the type identifier of this adapter.
        /// </summary>
        protected abstract DataAdapterTypeIdentifier TypeIdentifier { get; }

        /// <summary>
        /// Gets the credentials to use.
        /// </summary>
        protected AdapterCredentialsValue Credentials { get; private set; }

        /// <summary>
        /// Gets the connection string to use.
        /// </summary>
        protected string ConnectionString
        {
            get
            {
                // Rebuilt from the adapter on every read, using the current credentials and the
                // certificate file manager and preferences services of the execution context; each
                // operation reads it once per connection it opens.
                return this.Adapter.GetConnectionString(this.Credentials, this.ExecutionContext.GetService<ICertificateFileManager>(), this.ExecutionContext.GetService<IAdapterPreferences>());
            }
        }

        /// <summary>
        /// Gets the query used for filtering data with zero rows.
        /// </summary>
        protected virtual string ZeroRowFilterString => "WHERE 1=0";

        /// <summary>
        /// Connect and retrieve a list of all databases off of the database. It should not be any
        /// system databases or templates.
        /// </summary>
        /// <param name="connectionString">The connectionString.</param>
        /// <returns>A list of retrieved databases.</returns>
        public static IEnumerable<string> ConnectAndGetDatabaseNames(string connectionString)
        {
            // Lists non-template databases other than postgres, in name order, using the given
            // connection string and a 120 second open timeout. For drivers whose name starts with
            // PostgreSql each database is probed with ChangeDatabase on the same connection and
            // dropped, with a debug log, if the switch fails; for other drivers every name is
            // returned. Failures are thrown as DataAdapterMethodException rather than returned.
            try
            {
                var databases = new List<string>();
                const string sql = @"select datname
                            from pg_database
                            where datistemplate = false and datname <> 'postgres'
                            order by datname;";
                // The builder is used only to read the Driver value of the connection string.
                var connectionStringBuilder = new OdbcConnectionStringBuilder(connectionString);

                using (var conn = new OdbcConnection(connectionString))
                using (var adapter = new OdbcDataAdapter(sql, conn))
                {
                    DataAdapterMethodError result = TryOpenConnection(conn, 120);
                    if (result != null)
                    {
                        // An open failure is thrown wrapping the mapped error, since this method
                        // returns names rather than an error.
                        throw new DataAdapterMethodException(result);
                    }

                    var table = new DataTable { Locale = CultureInfo.InvariantCulture };
                    adapter.Fill(table);
                    foreach (DataRow dataRow in table.Rows)
                    {
                        // A null name becomes empty text before the probe.
                        var db = !dataRow.IsNull(0) ? dataRow[0].ToString() : string.Empty;
                        try
                        {
                            if (connectionStringBuilder.Driver.StartsWith("PostgreSql", StringComparison.OrdinalIgnoreCase))
                            {
                                conn.ChangeDatabase(db);
                            }

                            databases.Add(db);
                        }
                        catch (OdbcException ex)
                        {
                            // If it is impossible to change to a database - there will be no reason to show it to the user. Ignore the database, log it at debug level and continue.
                            Logger.Debug(Strings.FormatInvariant("ConnectAndGetDatabaseNames: ChangeDatabase(\"{0}\") failed. Skipping.", db), ex);
                        }
                    }

                    return databases;
                }
            }
            catch (OdbcException ex)
            {
                Logger.Error("Failed to open connection.", ex);
                // ODBC errors from the query itself become connection errors through
                // CreateConnectionError.
                throw new DataAdapterMethodException(CreateConnectionError(ex));
            }
        }

        /// <summary>
        /// Tries the open connection.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="connectionTimeout">The connectionTimeout.</param>
        /// <returns><c>Null</c> if connecition was successful, otherwise, the error <c>DataAdapterMethodError</c>.</returns>
        public static DataAdapterMethodError TryOpenConnection(OdbcConnection connection, int connectionTimeout)
        {
            // The timeout is assigned before Open so it applies to this attempt; an OdbcException
            // is logged and mapped to a connection error, while other exceptions propagate.
            try
            {
                connection.ConnectionTimeout = connectionTimeout;
                connection.Open();

                return null;
            }
            catch (OdbcException ex)
            {
                Logger.Error("Failed to open connection.", ex);
                return CreateConnectionError(ex);
            }
        }

        /// <summary>
        /// Tries the open connection.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns><c>Null</c> if connecition was successful, otherwise, the error <c>DataAdapterMethodError</c>.</returns>
        public static DataAdapterMethodError TryOpenConnection(string connectionString)
        {
            // Tests a connection string by opening and disposing a connection with a 120 second
            // timeout; errors from Open are already mapped by the inner call.
            try
            {
                using (var conn = new OdbcConnection(connectionString))
                {
                    return TryOpenConnection(conn, 120);
                }
            }
            catch (OdbcException ex)
            {
                Logger.Error("Failed to open connection.", ex);
                return CreateConnectionError(ex);
            }
        }

        /// <summary>
        /// Executes an sql query and returns the result.
        /// </summary>
        /// <param name="connection">The connection to use.</param>
        /// <param name="queryString">The query string.</param>
        /// <param name="logName">The log name.</param>
        /// <returns>Result table.</returns>
        public static DataTable GetDataTable(OdbcConnection connection, string queryString, string logName)
        {
            // Runs a query on an already open connection and fills a new DataTable with invariant
            // locale; the log name only labels the debug and trace output. Exceptions from Fill
            // propagate to the caller.
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat(CultureInfo.InvariantCulture, "Retrieving {0} table by sql: {1}", logName, queryString);
            }

            Stopwatch sw = Stopwatch.StartNew();
            using (var adapter = new OdbcDataAdapter(queryString, connection))
            {
                var table = new DataTable { Locale = CultureInfo.InvariantCulture };
                adapter.Fill(table);
                sw.Stop();

                if (Logger.IsDebugEnabled)
                {
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "Retrieving {0} table. {1} columns and {2} rows retrieved in {3} ms.", logName, table.Columns.Count, table.Rows.Count, sw.ElapsedMilliseconds);
                }

                Logger.Trace(table);

                return table;
            }
        }

        /// <summary>
        /// Creates the DataAdapterMethodError from the exception.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <returns>The error, or null if successful.</returns>
        protected static DataAdapterMethodError CreateConnectionError(OdbcException ex)
        {
            // Maps an ODBC failure to a connection error category by examining its errors in
            // order; the first one whose SQL state is recognised decides. Exact states are checked
            // first, then the two-character class, so 28P01 is a login error by exact match while
            // 3D000 reaches the class check. If no error matches, an unknown connection error is
            // returned.
            foreach (OdbcError errorItem in ex.Errors)
            {
                // Reference https://www.postgresql.org/docs/9.3/static/errcodes-appendix.html
                switch (errorItem.SQLState)
                {
                    // These exact states and 08001 all count as host errors; 3F000 is therefore a
                    // host error even though other 3F states reach the class check below.
                    case "3F000":
                    case "57000":
                    case "57014":
                    case "57P04":
                    case "57P01":
                    // SQL State : Class 08 — Connection Exceptions
                    case "08001":
                    case "57P02":
                    case "57P03":   // Changed in 9.4, Earlier 9.4 used 53300
                        return DataAdapterMethodError.CreateConnectionHostError(ex.Message);

                    case "0L000":
                    case "0P000":
                    case "0LP01":
                        // Class 0L — Invalid Grantor
                        // Class 0P — Invalid Role Specification
                        // Class 0LP — Invalid Grant Operation
                        return DataAdapterMethodError.CreateConnectionRefusedError(ex.Message);

                    case "28000":
                    case "28P01":
                        // Class 28 — Invalid Authorization Specification
                        return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);
                }

                switch (errorItem.SQLState.Substring(0, 2))
                {
                    case "28":
                    case "3D":
                    case "3F":
                    case "57":
                        // Class 28 — Invalid Authorization Specification
                        // Class 3D — Invalid Catalog Name
                        // Class 3F — Invalid Schema Name
                        // Class 57 — Operator Intervention
                        string message = ex.Message;
                        // For the authorization, catalog, schema and operator-intervention
                        // classes, a message naming a missing database becomes a localized known
                        // error with that name; otherwise it is a login error. For example 3D000
                        // with FATAL: database "x" does not exist yields the
                        // database-does-not-exist message for x.
                        Match match = DatabaseDoesNotExistRegex.Match(message);
                        if (match.Success)
                        {
                            return DataAdapterMethodError.CreateKnownRuntimeError(Localization.FormatInvariant(Properties.Resources.DatabaseDoesNotExistError, match.Groups[1].Value));
                        }

                        // If  "Database 'x' does not exist or You do not have permission." Database Message will be first match over OdbcErrors>
                        return DataAdapterMethodError.CreateConnectionLoginError(ex.Message);

                    // Connection-exception states not matched exactly above are host errors too.
                    case "08":
                        return DataAdapterMethodError.CreateConnectionHostError(ex.Message);
                }
            }

            return DataAdapterMethodError.CreateConnectionUnknownError(ex.Message);
        }

        /// <summary>
        /// Adds a column to a Elteno table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="externalDataType">The external data type.</param>
        /// <param name="valueType">The value type.</param>
        /// <param name="dateTimePrecision">The datetime precision.</param>
        /// <param name="attributes">The attributes.</param>
        protected static void AddColumnToTable(MutableDataTableSchema table, string columnName, string externalDataType, DataValueType valueType, int? dateTimePrecision, ReadOnlyAttributes attributes)
        {
            // A name already present is skipped with a warning instead of raising an error, so the
            // first column of a given name wins.
            if (table.Columns.Contains(columnName))
            {
                // According to the data adapter API documentation all errors should be propagated to client code.
                // However, this is just a warning and should be handled as such.
                // So, instead of returning an error, we generate a warning in the log and skip the column.
                Logger.Warn(Strings.FormatInvariant("A column with the name {0} already exists in table {1}. Discarding this column.", columnName, table.Name));
                return;
            }

            MutableDataColumnSchema column = table.AddColumn(columnName, valueType);
            // Every column records its source type name under ExternalDataType before the supplied
            // attributes are added.
            column.Attributes.Add("ExternalDataType", externalDataType);
            foreach (KeyValuePair<string, string> keyValue in attributes)
            {
                column.Attributes.Add(keyValue);
            }

            // A null precision compares as false, so ExternalPrecision is written only for
            // non-negative values; precision 6 is stored as the text 6.
            if (dateTimePrecision >= 0)
            {
                column.Attributes.Add("ExternalPrecision", dateTimePrecision.Value.ToString(CultureInfo.InvariantCulture));
            }

            // The GEOMETRY check ignores the case of the external type, so geometry also gets geo
            // metadata.
            if ("GEOMETRY" == externalDataType.ToUpperInvariant())
            {
                column.AddGeoMetadataToColumn();
            }
        }
    }
}
