using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Dynamic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Access.Adapters {
    /// <summary>
    /// Represents a connection to the database managed by a data adapter.
    /// </summary>
    [DataAccessApi]
    public abstract class DataAdapterConnection : IDisposable
    {
        /// <summary>
        /// Logger is keyed by the runtime subclass type, so timing lines appear under each concrete
        /// adapter's logger name rather than under this base class.
        /// </summary>
        private readonly ILog log;

        /// <summary>
        /// Initializes a new instance of the DataAdapterConnection class.
        /// </summary>
        [Obsolete("This constructor is obsolete. Use DataAdapterConnection(IDataAdapterExecutionContext executionContext) instead.")]
        protected DataAdapterConnection() {
            // Every constructed connection increments the counter and Dispose(bool) decrements it,
            // so a connection that is never disposed leaves the count permanently raised.
            CorePerformanceCounters.Data.IncrementDataAdapterConnectionCount();
            this.log = LogManager.GetLogger(this.GetType());
        }

        /// <summary>
        /// Initializes a new instance of the DataAdapterConnection class.
        /// </summary>
        protected DataAdapterConnection(IDataAdapterExecutionContext executionContext) {
            CorePerformanceCounters.Data.IncrementDataAdapterConnectionCount();
            this.log = LogManager.GetLogger(this.GetType());
            // Stays null when the obsolete parameterless constructor is used, so subclasses built
            // that way must not rely on ExecutionContext.
            this.ExecutionContext = executionContext;
        }

        /// <summary>
        /// Gets the execution context for the data adapter type that created this object instance.
        /// </summary>
        protected IDataAdapterExecutionContext ExecutionContext { get; }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by the DataAdapterConnection.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
            // Suppressing finalization is harmless here since no finalizer is declared; it keeps
            // the standard pattern intact for subclasses that add one.
            GC.SuppressFinalize(this);
        }	

        #endregion

        /// <summary>
        /// Loads the capabilities of the connection.
        /// </summary>
        internal DataAdapterMethodError LoadCapabilities(CancellationToken cancellationToken, out DataAdapterConnectionCapabilities capabilities)
        {
            // Every public wrapper below follows the same shape: start a stopwatch, call the
            // matching Core method, log the elapsed time with the returned error (null on success)
            // or the exception type, then rethrow so the caller still sees the failure.
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                // Returns null on success; a non-null DataAdapterMethodError is the failure
                // channel, and out values are only meaningful when the result is null.
                var result = LoadCapabilitiesCore(cancellationToken, out capabilities);
                LogTiming("LoadCapabilities", sw, result);
                
                return result;
            }
            catch (Exception ex)
            {
                LogTiming("LoadCapabilities", sw, ex);
                // Bare throw keeps the original stack trace after logging the timing.
                throw;
            }
        }

        internal DataAdapterMethodError GetTables(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = GetTablesCore(cancellationToken, out tables);
                LogTiming("GetTables", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("GetTables", sw, ex);
                throw;
            }
        }

        internal DataAdapterMethodError GetTableSchemas(IEnumerable<TableIdentifier> tables, CancellationToken cancellationToken,
            out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                // Argument order differs from the public signature; the Core method takes the
                // token first.
                var result = GetTableSchemasCore(cancellationToken, tables, out tableSchemas);
                LogTiming("GetTableSchemas", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("GetTableSchemas", sw, ex);
                throw;
            }
        }

        internal DataAdapterMethodError GetTableRelations(IEnumerable<TableIdentifier> tables, bool recursive,
            CancellationToken cancellationToken, out IReadOnlyList<DataRelationSchema> relationSchemas)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = GetTableRelationsCore(cancellationToken, tables, recursive, out relationSchemas);
                LogTiming("GetTableRelations", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("GetTableRelations", sw, ex);
                throw;
            }
        }
        internal DataAdapterMethodError GetAdapterSchemaInfo(DataSchema dataSchema, CancellationToken cancellationToken, out AdapterSchemaInfo adapterSchemaInfo)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = GetAdapterSchemaInfoCore(cancellationToken, dataSchema, out adapterSchemaInfo);
                LogTiming("GetAdapterSchemaInfo", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("GetAdapterSchemaInfo", sw, ex);
                throw;
            }
        }

        internal DataAdapterMethodError GetPromptDefinitions(AdapterDataSchema schema, CancellationToken cancellationToken, out IReadOnlyList<PromptDefinition> promptDefinitions)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = GetPromptDefinitionsCore(cancellationToken, schema, out promptDefinitions);
                LogTiming("GetPromptDefinitions", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("GetPromptDefinitions", sw, ex);
                throw;
            }
        }

        internal DataAdapterMethodError GetDataForPrompt(AdapterDataSchema schema, PromptDefinition promptDefinition, SqlParameterCollection parameters,
                    ValuesNode nodeToExpand, CancellationToken cancellationToken, out ValuesNode valuesNode)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = GetDataForPromptCore(cancellationToken, schema, promptDefinition, parameters, nodeToExpand, out valuesNode);
                LogTiming("GetDataForPrompt", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("GetDataForPrompt", sw, ex);
                throw;
            }
        }

        internal DataAdapterMethodError ParsePromptValues(PromptDefinition promptDefinition, AdapterDataSchema adapterDataSchema, IReadOnlyList<string> valuesToParse, CancellationToken cancellationToken,
                    out IReadOnlyList<ParsedPromptValue> parsedValues)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = ParsePromptValuesCore(cancellationToken, promptDefinition, adapterDataSchema, valuesToParse, out parsedValues);
                LogTiming("ParsePromptValues", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("ParsePromptValues", sw, ex);
                throw;
            }
        }

        internal DataAdapterMethodError ListTables(CancellationToken cancellationToken, out ReadOnlyCollection<TableIdentity> tables)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = ListTablesCore(cancellationToken, out tables);
                LogTiming("ListTables", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("ListTables", sw, ex);
                throw;
            }
        }
        internal DataAdapterMethodError ValidateCustomQuery(string name, string query, SqlParameterCollection parameters, CancellationToken cancellationToken, out DataTableSchema schema)
        {
            // Checked before the stopwatch starts, so a disabled setting produces no timing log
            // and never reaches the adapter.
            if (!Properties.Settings.Default.AllowCustomQueries)
            {
                log.Error("Trying to validate a custom query when custom queries has been disabled.");
                // Out parameter must be assigned before the early return.
                schema = null;
                return new DataAdapterInternalError("Custom Queries has been disabled.");
            }

            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = ValidateCustomQueryCore(cancellationToken, name, query, parameters, out schema);
                LogTiming("ValidateCustomQuery", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("ValidateCustomQuery", sw, ex);
                throw;
            }
        }

        internal DataAdapterMethodError GetCompleteTableSchema(DataTableSchema partialSchema, CancellationToken cancellationToken, out DataTableSchema schema)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = GetCompleteTableSchemaCore(cancellationToken, partialSchema, out schema);
                LogTiming("GetCompleteTableSchema", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("GetCompleteTableSchema", sw, ex);
                throw;
            }
        }

        internal DataAdapterMethodError GetTableRelations(CancellationToken cancellationToken, out List<TableRelation> tableRelations)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = GetTableRelationsCore(cancellationToken, out tableRelations);
                LogTiming("GetTableRelations", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("GetTableRelations", sw, ex);
                throw;
            }
        }

        internal DataAdapterMethodError GetSchema(ReadOnlyCollection<TableIdentity> tableSelection, CancellationToken cancellationToken, out AdapterDataSchema adapterSchema)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = GetSchemaCore(cancellationToken, tableSelection, out adapterSchema);
                LogTiming("GetSchema", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("GetSchema", sw, ex);
                throw;
            }
        }

        internal DataAdapterMethodError GetUpdatedSchema(AdapterDataModeling adapterDataModeling, CancellationToken cancellationToken,
            out AdapterDataSchema adapterSchema)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var result = GetUpdatedSchemaCore(cancellationToken, adapterDataModeling, out adapterSchema);
                LogTiming("GetUpdatedSchema", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("GetUpdatedSchema", sw, ex);
                throw;
            }
        }
        internal DataAdapterMethodError ExecuteQuery(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, IDictionary<string, string> logContext,
            CancellationToken cancellationToken)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                // Cancellation is checked before calling into the adapter, so an already cancelled
                // token throws OperationCanceledException without reaching the Core method; the
                // catch still logs the timing.
                cancellationToken.ThrowIfCancellationRequested();
                var result = ExecuteQueryCore(query, schema, resultWriter, cancellationToken, logContext);
                LogTiming("ExecuteQuery", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("ExecuteQuery", sw, ex);
                throw;
            }
        }

        /// <summary>
        /// Returns a result object rather than a DataAdapterMethodError, so LogTiming logs the
        /// result's type name even on success.
        /// </summary>
        internal DataAdapterDirectQueryResult ExecuteDirectQuery(IDataSourceLinkExecutionContext dataSourceLink, SqlQuery query, AdapterDataSchema schema, IDictionary<string, string> logContext,
            CancellationToken cancellationToken)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                var result = ExecuteDirectQueryCore(dataSourceLink, query, schema, cancellationToken, logContext);
                LogTiming("ExecuteDirectQuery", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("ExecuteDirectQuery", sw, ex);
                throw;
            }
        }

        internal DataAdapterMethodError ExecuteStreamingQuery(SqlQuery query, AdapterDataSchema schema, StreamingQueryCallback resultCallback, IDictionary<string, string> logContext,
            CancellationToken cancellationToken)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                var result = ExecuteStreamingQueryCore(query, schema, resultCallback, logContext, cancellationToken);
                LogTiming("ExecuteStreamingQuery", sw, result);

                return result;
            }
            catch (Exception ex)
            {
                LogTiming("ExecuteStreamingQuery", sw, ex);
                throw;
            }
        }

        /// <summary>
        /// Disposes of the resources (other than memory) used by the DataAdapterConnection.
        /// </summary>
        /// <param name="disposing">If true, performs an explicit clean up of managed objects. Should be false if called from a finalizer.</param>
        protected virtual void Dispose(bool disposing) {
            // Runs whether disposing is true or false; overrides must call base so the connection
            // count is decremented exactly once.
            CorePerformanceCounters.Data.DecrementDataAdapterConnectionCount();
        }

        protected virtual DataAdapterMethodError LoadCapabilitiesCore(CancellationToken cancellationToken, out DataAdapterConnectionCapabilities capabilities)
        {
            // Default is the shared empty capabilities instance, not null, so callers can use the
            // result without a null check.
            capabilities = DataAdapterConnectionCapabilities.Empty;
            return null;
        }

        /// <summary>
        /// Connects to the database and gets the names of the tables.
        /// </summary>
        /// <returns>The names of the tables in the database.</returns>
        protected virtual DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            // Default implementations of these metadata methods return null data with no error;
            // callers must tolerate a null list on success.
            tables = null;
            return null;
        }

        /// <summary>
        /// Gets the schemas of the selected tables.
        /// </summary>
        /// <param name="tables">The identifiers for the selected tables.</param>
        /// <returns>The schemas of the selected tables.</returns>
        protected virtual DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            tableSchemas = null;
            return null;
        }

        /// <summary>
        /// Gets the relations among the specified selected tables.
        /// If recursive is true, the selected tables may not be exactly those requested,
        /// since if the requested tables are not connected, the tables connecting the requested tables must also be included.
        /// </summary>
        /// <param name="tables">The identifiers for the selected tables.</param>
        /// <param name="recursive">If true, the method will recursively find additional relations among the schemas for the selected tables with those of the remaining tables.</param>
        /// <returns>The relations for the selected tables.</returns>
        protected virtual DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive,
            out IReadOnlyList<DataRelationSchema> relations)
        {
            relations = null;
            return null;
        }

        /// <summary>
        /// Gets schema info that is specific to this adapter type and can later be added to the DataSchema.
        /// This is basically a way of storing something in the DataSchema that is not SQL-specific and does not belong in the DataSchema.
        /// The adapter manager will only include this object if it is not null.
        /// </summary>
        /// <exception cref="DataAdapterConnectionLoginError"></exception>
        /// <exception cref="DataAdapterExternalError"></exception>
        protected virtual DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken, DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
        {
            adapterSchemaInfo = null;
            return null;
        }

        /// <summary>
        /// Returns a list of PromptDefinitions prompting on all tables and columns that this adapter supports prompting on.
        /// </summary>
        protected virtual DataAdapterMethodError GetPromptDefinitionsCore(CancellationToken cancellationToken, AdapterDataSchema schema, out IReadOnlyList<PromptDefinition> promptDefinitions)
        {
            // Builds one free-text prompt per named parameter of a custom-query table, then one
            // prompt per promptable column of every table.
            var promptDefinitionList = new List<PromptDefinition>();

            foreach (var table in schema.DataSchema.Tables)
            {
                // Named parameters only exist for custom-query or custom-definition tables; other
                // tables contribute column prompts only.
                if (table.IsCustomQuery || table.SupportsCustomDefinition)
                {
                    foreach (var namedParam in table.NamedParameters)
                    {
                        var mutablePromptDefinition = new MutablePromptDefinition
                        {
                            DisplayName = namedParam.Name,
                            Name = namedParam.Name,
                            ValueType = namedParam.ValueType,
                            TableName = table.Name,
                            SelectedPromptType = PromptType.FreeText,
                            ParameterType = "Elteno.NamedParameter",
                            OrderPriority = 0
                        };
                        // Free text is the only prompt type offered for named parameters.
                        mutablePromptDefinition.PromptTypes.Add(PromptType.FreeText);
                        promptDefinitionList.Add(mutablePromptDefinition.AsImmutable());
                    }
                }
                foreach (var column in table.Columns)
                {
                    if (!column.SupportsPrompting)
                        continue;

                    var mutablePromptDefinition = new MutablePromptDefinition
                    {
                        DisplayName = column.GetDisplayName(),
                        Name = column.Name,
                        ParameterType = "Elteno.WhereParameter",
                        ValueType = column.ValueType,
                        TableName = table.Name,
                        CanLoadData = true
                    };
                    mutablePromptDefinition.PromptTypes.Add(PromptType.FreeText);
                    // Free text is always available; it stays selected unless distinct values can
                    // be queried.
                    mutablePromptDefinition.SelectedPromptType = PromptType.FreeText;

                    if (column.SupportsDistinctValuesQueries)
                    {
                        mutablePromptDefinition.PromptTypes.Add(PromptType.Single);
                        mutablePromptDefinition.PromptTypes.Add(PromptType.Multiple);
                        // When distinct values are available, multiple selection becomes the
                        // default, overriding free text.
                        mutablePromptDefinition.SelectedPromptType = PromptType.Multiple;
                    }

                    // Bool columns never get a range prompt, even when range queries are
                    // supported.
                    if (column.ValueType != DataValueType.Bool && column.SupportsRangeQueriesAndOrderBy)
                    {
                        mutablePromptDefinition.PromptTypes.Add(PromptType.Range);
                    }

                    promptDefinitionList.Add(mutablePromptDefinition.AsImmutable());
                }
            }
            promptDefinitions = promptDefinitionList;
            return null;
        }

        /// <summary>
        /// Returns a ValuesNode for the column corresponding to the prompt definition that basically indicates the level of node specified by nodeToExpand.
        /// If nodeToExpand is null, returns the same as calling it with a root node. In other words, the adapter is responsible for implementing that.
        /// Note that for levels that are not at the bottom level, the result of the node must NOT contain any items!
        /// Such items must be added by the caller, executing the query saved in the node.
        /// </summary>
        /// <param name="schema">The schema upon which the prompting is based.</param>
        /// <param name="promptDefinition">Specifies what data is to be prompted on (i.e. the column and table the data comes from)</param>
        /// <param name="parameters">Sql parameters to further limit the amount of data in queries if supported.</param>
        /// <param name="nodeToExpand">The node which will be expanded, whose name and tag will be set in the node this function creates.
        ///     If null, assumed to be a root node.
        /// </param>
        /// <param name="valuesNode">A new instance of a valuesnode with the name/tag set to the name/tag of nodeToExpand, appropriately filled with values.</param>
        protected virtual DataAdapterMethodError GetDataForPromptCore(CancellationToken cancellationToken, AdapterDataSchema schema, PromptDefinition promptDefinition, SqlParameterCollection parameters,
                    ValuesNode nodeToExpand, out ValuesNode valuesNode)
        {
            // Adapters that allow prompting with data loading must override this; the base throws
            // rather than returning an error.
            throw ExceptionHelper.NotImplemented("GetDataForPromptCore is not implemented by the data adapter.");
        }

        /// <summary>
        /// Should parse the string values into ValueNodes as appropriate for the column type defined by ValueType in the prompt definition.
        /// E.g. Int types should have DataValue's containing IntValue, etc, etc.
        /// </summary>
        /// <param name="adapterDataSchema">The schema that this prompting is based upon</param>
        /// <param name="promptDefinition">Definition of data being prompted on (table and column, and value type)</param>
        /// <param name="valuesToParse">The string values that should be parsed into ValueNodes</param>
        /// <param name="parsedValues">The values that were parsed</param>
        protected virtual DataAdapterMethodError ParsePromptValuesCore(CancellationToken cancellationToken, PromptDefinition promptDefinition, AdapterDataSchema adapterDataSchema, IReadOnlyList<string> valuesToParse,
                        out IReadOnlyList<ParsedPromptValue> parsedValues)
        {
            throw ExceptionHelper.NotImplemented("ParsePromptValuesCore is not implemented by the data adapter.");
        }

        /// <summary>
        /// Connects to the database and lists the names of the tables.
        /// </summary>
        /// <returns>A collection of table names.</returns>
        /// <remarks>ListTables only returns the names of the tables in the database and will not retrieve any metadata such as comment and catalog.</remarks>
        protected virtual DataAdapterMethodError ListTablesCore(CancellationToken cancellationToken, out ReadOnlyCollection<TableIdentity> tables)
        {
            tables = null;
            return null;
        }

        /// <summary>
        /// Verifies that the provided custom query is valid.
        /// Returns the schema that the query generates.
        /// </summary>
        protected virtual DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters,
                                                        out DataTableSchema schema)
        {
            schema = null;
            return null;
        }

        /// <summary>
        /// This method attempts to complete the picture of a table partially described by the partialSchema (possibly read from file or another external source).
        /// If we return a schema that is different from the one we previously had, we're responsible for invalidating queries that might
        /// have been based on the old schema ourselves (not something the caller can do, since we don't know all the query ids).
        /// </summary>
        protected virtual DataAdapterMethodError GetCompleteTableSchemaCore(CancellationToken cancellationToken, DataTableSchema partialSchema, out DataTableSchema schema)
        {
            schema = null;
            return null;
        }

        /// <summary>
        /// This method attempts to complete the picture of all table relations by looking for relations in the database that might not be described by the partialSchema
        /// (possibly read from file or another external source) passed to it. This function is totally optional to implement if the source already has the complete
        /// picture, or if the design ensures that the relations are always complete.
        /// </summary>
        protected virtual DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, out List<TableRelation> tableRelations)
        {
            tableRelations = null;
            return null;
        }

        /// <summary>
        /// Gets the schema of the requested list of tables.
        /// </summary>
        /// <returns>AdapterDataSchema which has the schema of the database</returns>
        /// <exception cref="DataAdapterExternalError"></exception>
        protected virtual DataAdapterMethodError GetSchemaCore(CancellationToken cancellationToken, ReadOnlyCollection<TableIdentity> tableSelection, out AdapterDataSchema adapterSchema)
        {
            adapterSchema = null;
            return null;
        }

        /// <summary>
        /// Gets an updated version of the schema that the adapterDataModeling contains.
        /// If the schema cannot be updated completely, contains the errors for the parts that were not possible to update (removed tables etc).
        /// </summary>
        protected virtual DataAdapterMethodError GetUpdatedSchemaCore(CancellationToken cancellationToken, AdapterDataModeling adapterDataModeling, out AdapterDataSchema adapterSchema)
        {
            adapterSchema = null;

            IReadOnlyList<TableIdentifier> tableNames;
            {
                // Goes through the public wrapper, so this step is timed and logged while the
                // later Core calls here are not.
                var error = GetTables(cancellationToken, out tableNames);
                if (error != null)
                    return error;
            }

            // Only tables already in the modeled schema are refreshed; new tables in the database
            // are not added, and removed tables are silently dropped because they no longer appear
            // in tableNames. Matching is by name only.
            var tableNamesInSchema = new HashSet<string>(adapterDataModeling.AdapterDataSchema.DataSchema.Tables.Select(t => t.Name));
            // Example: database tables A, B, C and schema tables B, D give existingTablesToUpdate
            // = [B].
            var existingTablesToUpdate = tableNames.Where(t => tableNamesInSchema.Contains(t.Name)).ToList();

            IReadOnlyList<DataTableSchema> tableSchemas;
            {
                var error = GetTableSchemasCore(cancellationToken, existingTablesToUpdate, out tableSchemas);
                if (error != null)
                    return error;
            }

            IReadOnlyList<DataRelationSchema> relationSchemas;
            {
                // Relations are looked up against the updated tables only, and not recursively.
                var error = GetTableRelationsCore(cancellationToken, existingTablesToUpdate, false, out relationSchemas);
                if (error != null)
                    return error;
            }

            var dataSchema = new DataSchema(tableSchemas, relationSchemas);
            AdapterSchemaInfo adapterSchemaInfo;
            {
                var error = GetAdapterSchemaInfoCore(cancellationToken, dataSchema, out adapterSchemaInfo);
                if (error != null)
                    return error;
            }
            // Each step returns its first error at once; adapterSchema stays null in that case.
            adapterSchema = new AdapterDataSchema(dataSchema, adapterSchemaInfo);
            return null;
        }

        /// <summary>
        /// Executes a <see cref="SqlQuery"/> and outputs the resulting column sets into a <see cref="IQueryResultWriter"/> instance.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="schema">The schema.</param>
        /// <param name="resultWriter">The result writer.</param>
        /// <param name="cancellationToken">Allows for cancelation of the query execution.</param>
        /// <param name="logContext">A context with additional information for logging, such as which users and library items the query is associated with.</param>
        /// <exception cref="DataAdapterConnectionLoginError">Thrown when could not login.</exception>
        /// <exception cref="DataAdapterExternalError">Thrown when some other external error occured.</exception>
        /// <exception cref="DataAdapterInternalError">Thrown when an internal error occured.</exception>
        /// <exception cref="OperationCanceledException">Thrown when the execution is stopped by the provided cancelation token.</exception>
        protected virtual DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
        {
            throw ExceptionHelper.NotImplemented("{0} is not implemented by the data adapter.", "ExecuteQueryCore");
        }

        protected virtual DataAdapterDirectQueryResult ExecuteDirectQueryCore(IDataSourceLinkExecutionContext dataSourceLink, SqlQuery query, AdapterDataSchema schema, CancellationToken cancellationToken,
            IDictionary<string, string> logContext)
        {
            throw ExceptionHelper.NotImplemented("{0} is not implemented by the data adapter.", "ExecuteDirectQueryCore");
        }

        protected virtual DataAdapterMethodError ExecuteStreamingQueryCore(SqlQuery query, AdapterDataSchema schema, StreamingQueryCallback resultCallback, IDictionary<string, string> logContext, CancellationToken cancellationToken)
        {
            // Unlike the other execute methods, this throws NotSupportedException instead of a
            // not-implemented helper.
            throw new NotSupportedException();
        }

        private void LogTiming(string methodName, Stopwatch timer, object errorOrException)
        {
            // Stops the shared timer, so each stopwatch is only logged once.
            timer.Stop();
            var elapsedMs = timer.ElapsedMilliseconds;
            
            if (errorOrException == null)
            {
                this.log.DebugFormat("{0} executed in {1} ms.", methodName, elapsedMs);
            }
            else
            {
                // Only the type name of the error or exception is logged, not its message.
                this.log.DebugFormat("{0} executed in {1} ms. {2}", methodName, elapsedMs, errorOrException.GetType().Name);
            }
        }
    }

    [DataAccessApi]
    public abstract class DataAdapterConnectionCapabilities : DataAdapterCapabilitiesBase
    {
        /// <summary>
        /// Single shared instance with an empty method registry, used as the default capabilities.
        /// </summary>
        internal static readonly DataAdapterConnectionCapabilities Empty = new EmptyConnectionCapabilities();
        
        private class EmptyConnectionCapabilities : DataAdapterConnectionCapabilities
        {
            public EmptyConnectionCapabilities()
                : base(new DataAdapterMethodRegistry())
            {
                
            }
        }

        protected DataAdapterConnectionCapabilities(DataAdapterMethodRegistry methodRegistry) : base(methodRegistry)
        {
        }
    }
}
