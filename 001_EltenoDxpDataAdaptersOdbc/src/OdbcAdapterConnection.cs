/*
 * Open ODBC connection that forwards each data-adapter operation to a provider injected through
 * the constructor. Five providers are required, and the others may be null, in which case the base
 * DataAdapterConnection implementation is used. Every override traces its entry and converts an
 * OdbcException into an unknown external error with the out value set to null. Other exception
 * types pass through to the caller. Disposing the connection also disposes the native handle it
 * was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Odbc;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Query;
using System.Threading;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Implements an open connection to a ODBC database.
    /// </summary>
    internal sealed class OdbcAdapterConnection : DataAdapterConnection
    {
        /// <summary>
        /// A single logger is shared by all instances; each override writes an "Enter" trace line
        /// and logs caught ODBC exceptions at error level.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(OdbcAdapterConnection));

        /// <summary>
        /// May be null, in which case the base class works out the capabilities (see
        /// LoadCapabilitiesCore).
        /// </summary>
        private readonly DataAdapterConnectionCapabilities capabilities;
        private readonly ITableProvider tableProvider;
        private readonly IProcedureProvider procedureProvider;
        private readonly IQueryExecutor queryExecutor;
        private readonly ITableRelationsProvider tableRelationsProvider;
        private readonly ITableSchemaProvider tableSchemaProvider;
        private readonly IPromptDataProvider promptDataProvider;
        private readonly IPromptValueParser promptValueParser;
        private readonly IPromptDefinitionsProvider promptDefinitionsProvider;
        private readonly ICompleteTableSchemaProvider completeTableSchemaProvider;
        /// <summary>
        /// Optional; when null, custom query validation falls back to the base implementation.
        /// </summary>
        private readonly ICustomQueryValidator queryValidator;
        private readonly IDataBaseInfoProvider dbInfoProvider;
        /// <summary>
        /// Disposed together with this connection when it is disposed explicitly; it can be null.
        /// </summary>
        private readonly IDisposable nativeHandle;

        /// <summary>
        /// Only executionContext and the table, table schema, query executor and database info
        /// providers are checked for null. Every other provider may be null and selects the base
        /// behaviour in its override.
        /// </summary>
        internal OdbcAdapterConnection(IDataAdapterExecutionContext executionContext, ITableProvider tableProvider, ITableSchemaProvider tableSchemaProvider, IQueryExecutor queryExecutor, IDataBaseInfoProvider dbInfoProvider, DataAdapterConnectionCapabilities capabilities, IProcedureProvider procedureProvider, ITableRelationsProvider tableRelationsProvider, IPromptDataProvider promptDataProvider, IPromptValueParser promptValueParser, IPromptDefinitionsProvider promptDefinitionsProvider, ICompleteTableSchemaProvider completeTableSchemaProvider, ICustomQueryValidator queryValidator, IDisposable nativeHandle) : base(executionContext)
        {
            Robustness.ValidateArgumentNotNull(nameof(executionContext), executionContext);
            Robustness.ValidateArgumentNotNull(nameof(tableProvider), tableProvider);
            Robustness.ValidateArgumentNotNull(nameof(tableSchemaProvider), tableSchemaProvider);
            Robustness.ValidateArgumentNotNull(nameof(queryExecutor), queryExecutor);
            Robustness.ValidateArgumentNotNull(nameof(dbInfoProvider), dbInfoProvider);

            this.capabilities = capabilities;
            this.tableProvider = tableProvider;
            this.procedureProvider = procedureProvider;
            this.queryExecutor = queryExecutor;
            // The database info provider is required but is not used by any of the overrides here.
            this.dbInfoProvider = dbInfoProvider;
            this.tableSchemaProvider = tableSchemaProvider;
            this.tableRelationsProvider = tableRelationsProvider;
            this.promptDataProvider = promptDataProvider;
            this.promptValueParser = promptValueParser;
            this.promptDefinitionsProvider = promptDefinitionsProvider;
            this.completeTableSchemaProvider = completeTableSchemaProvider;
            this.queryValidator = queryValidator;
            this.nativeHandle = nativeHandle;
        }

        /// <summary>
        /// Gets the specific capabilities of the ODBC connection.
        /// </summary>
        protected override DataAdapterMethodError LoadCapabilitiesCore(CancellationToken cancellationToken, out DataAdapterConnectionCapabilities capabilities)
        {
            // A capabilities object passed in at construction wins; it is returned as is, with no
            // error.
            if (this.capabilities is null)
                return base.LoadCapabilitiesCore(cancellationToken, out capabilities);
            else
            {
                capabilities = this.capabilities;
                return null;
            }
        }

        /// <summary>
        /// Get all the tables from the database + schema.
        /// </summary>
        protected override DataAdapterMethodError GetTablesCore(CancellationToken cancellationToken, out IReadOnlyList<TableIdentifier> tables)
        {
            Logger.TraceFormat("Enter {0}", nameof(GetTablesCore));
            try
            {
                // The table provider's error, if any, is returned unchanged; only an OdbcException
                // is translated here.
                var result = this.tableProvider.GetTables(cancellationToken, out tables);
                return result;
            }
            catch (OdbcException ex)
            {
                // tables may already be partly assigned by the provider before the exception, so
                // it is reset to null.
                Logger.Error("Unhandled exception in GetTablesCore", ex);
                tables = null;
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Execute a read query.
        /// </summary>
        protected override DataAdapterMethodError ExecuteQueryCore(SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken, IDictionary<string, string> logContext)
        {
            Logger.TraceFormat("Enter {0}", nameof(ExecuteQueryCore));
            try
            {
                // The stored procedure check runs first, and only when a procedure provider
                // exists; a query it claims never reaches the query executor.
                if (this.procedureProvider != null && this.procedureProvider.IsStoredProcedure(query, schema))
                {
                    return this.procedureProvider.ExecuteStoredProcedureQuery(query, schema, resultWriter, cancellationToken);
                }

                // The argument order differs from this override's own signature: logContext comes
                // before cancellationToken.
                return this.queryExecutor.ExecuteQueryCore(query, schema, resultWriter, logContext, cancellationToken);
            }
            catch (OdbcException ex)
            {
                Logger.Error("Unhandled exception in ExecuteQueryCore", ex);
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Retrieves the schema of the given tables.
        /// </summary>
        protected override DataAdapterMethodError GetTableSchemasCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas)
        {
            Logger.TraceFormat("Enter {0}", nameof(GetTableSchemasCore));
            try
            {
                // Materialises the sequence once, reusing it when it is already an array, because
                // the table schema provider and the procedure provider both enumerate it.
                var tablesArray = tables as TableIdentifier[] ?? tables.ToArray();

                var result = this.tableSchemaProvider.GetTableSchemas(tablesArray, out tableSchemas, cancellationToken);

                // Only the table schema provider's error is returned; the procedure call's own
                // result is not inspected.
                if (this.procedureProvider != null)
                {
                    this.procedureProvider.GetProcedureSchemas(tablesArray, out var procedures, cancellationToken);
                    // Procedure schemas are appended after the table schemas, so 3 table schemas
                    // and 2 procedure schemas give a new list of 5 in that order. If either list
                    // is null, the table schemas are left as they are.
                    if (tableSchemas != null && procedures != null)
                        tableSchemas = tableSchemas.Concat(procedures).ToList();
                }

                return result;
            }
            catch (OdbcException ex)
            {
                Logger.Error("Unhandled exception in GetTableSchemasCore", ex);
                // Nulls the out value so a caller never sees a partly assigned list after the
                // exception.
                tableSchemas = null;
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Retrieves the schema of a possibly broken schema.
        /// </summary>
        protected override DataAdapterMethodError GetCompleteTableSchemaCore(CancellationToken cancellationToken, DataTableSchema partialSchema, out DataTableSchema schema)
        {
            Logger.TraceFormat("Enter {0}", nameof(GetCompleteTableSchemaCore));
            try
            {
                // Fills in the schema through the optional provider; without one, the base class
                // handles the partial schema.
                return this.completeTableSchemaProvider != null
                    ? this.completeTableSchemaProvider.GetCompleteTableSchema(partialSchema, out schema, cancellationToken)
                    : base.GetCompleteTableSchemaCore(cancellationToken, partialSchema, out schema);
            }
            catch (OdbcException ex)
            {
                Logger.Error("Unhandled exception in GetCompleteTableSchemaCore", ex);
                schema = null;
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Retrieves the table relations for the given tables.
        /// </summary>
        protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, IEnumerable<TableIdentifier> tables, bool recursive, out IReadOnlyList<DataRelationSchema> relations)
        {
            Logger.TraceFormat("Enter {0}", nameof(GetTableRelationsCore));
            try
            {
                // The recursive flag is passed straight through to the provider or the base
                // implementation.
                return this.tableRelationsProvider != null
                    ? this.tableRelationsProvider.GetTableRelations(tables, recursive, out relations, cancellationToken)
                    : base.GetTableRelationsCore(cancellationToken, tables, recursive, out relations);
            }
            catch (OdbcException ex)
            {
                Logger.Error("Unhandled exception in GetTableRelationsCore", ex);
                relations = null;
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Retrieves the data for creating a prompt (filter).
        /// </summary>
        protected override DataAdapterMethodError GetDataForPromptCore(CancellationToken cancellationToken, AdapterDataSchema schema, PromptDefinition promptDefinition, SqlParameterCollection parameters, ValuesNode nodeToExpand, out ValuesNode valuesNode)
        {
            Logger.TraceFormat("Enter {0}", nameof(GetDataForPromptCore));
            try
            {
                // The expansion node and the parameters go to the provider unchanged; the base
                // class answers when no prompt data provider was supplied.
                return this.promptDataProvider != null
                    ? this.promptDataProvider.GetDataForPrompt(schema, promptDefinition, parameters, nodeToExpand, out valuesNode, cancellationToken)
                    : base.GetDataForPromptCore(cancellationToken, schema, promptDefinition, parameters, nodeToExpand, out valuesNode);
            }
            catch (OdbcException ex)
            {
                Logger.Error("Unhandled exception in GetDataForPromptCore", ex);
                valuesNode = null;
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Gets prompt defintions for the odbc data source.
        /// </summary>
        protected override DataAdapterMethodError GetPromptDefinitionsCore(CancellationToken cancellationToken, AdapterDataSchema schema, out IReadOnlyList<PromptDefinition> promptDefinitions)
        {
            Logger.TraceFormat("Enter {0}", nameof(GetPromptDefinitionsCore));
            try
            {
                // Prompt definitions come from the optional provider, or from the base class when
                // it is null.
                return this.promptDefinitionsProvider != null
                    ? this.promptDefinitionsProvider.GetPromptDefinitions(schema, out promptDefinitions, cancellationToken)
                    : base.GetPromptDefinitionsCore(cancellationToken, schema, out promptDefinitions);
            }
            catch (OdbcException ex)
            {
                Logger.Error("Unhandled exception in GetPromptDefinitionsCore", ex);
                promptDefinitions = null;
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Parses Prompt Values.
        /// </summary>
        protected override DataAdapterMethodError ParsePromptValuesCore(CancellationToken cancellationToken, PromptDefinition promptDefinition, AdapterDataSchema adapterDataSchema, IReadOnlyList<string> valuesToParse, out IReadOnlyList<ParsedPromptValue> parsedValues)
        {
            Logger.TraceFormat("Enter {0}", nameof(ParsePromptValuesCore));
            try
            {
                // The raw strings are parsed against the prompt definition and schema by the
                // optional parser, or by the base class.
                return this.promptValueParser != null
                    ? this.promptValueParser.ParsePromptValues(promptDefinition, adapterDataSchema, valuesToParse, out parsedValues, cancellationToken)
                    : base.ParsePromptValuesCore(cancellationToken, promptDefinition, adapterDataSchema, valuesToParse, out parsedValues);
            }
            catch (OdbcException ex)
            {
                Logger.Error("Unhandled exception in ParsePromptValuesCore", ex);
                parsedValues = null;
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Retrieves the adapter schema info for the odbc data source.
        /// </summary>
        protected override DataAdapterMethodError GetAdapterSchemaInfoCore(CancellationToken cancellationToken, DataSchema dataSchema, out AdapterSchemaInfo adapterSchemaInfo)
        {
            Logger.TraceFormat("Enter {0}", nameof(GetAdapterSchemaInfoCore));
            try
            {
                // No provider exists for this operation; the override only adds tracing and ODBC
                // exception translation around the base call.
                return base.GetAdapterSchemaInfoCore(cancellationToken, dataSchema, out adapterSchemaInfo);
            }
            catch (OdbcException ex)
            {
                Logger.Error("Unhandled exception in GetAdapterSchemaInfoCore", ex);
                adapterSchemaInfo = null;
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Retrieves the table relations for all tables.
        /// </summary>
        protected override DataAdapterMethodError GetTableRelationsCore(CancellationToken cancellationToken, out List<TableRelation> tableRelations)
        {
            // This overload logs the same method name as the per-table overload above, so trace
            // lines alone do not tell the two apart.
            Logger.TraceFormat("Enter {0}", nameof(GetTableRelationsCore));
            try
            {
                // Relations for all tables always come from the base class; the
                // tableRelationsProvider is used only by the overload that takes a table list.
                return base.GetTableRelationsCore(cancellationToken, out tableRelations);
            }
            catch (OdbcException ex)
            {
                Logger.Error("Unhandled exception in GetTableRelationsCore", ex);
                tableRelations = null;
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// Validates a custom query through the injected validator when one exists. The validator
        /// opens its own connection, so this overload's handle is not used for the check.
        /// </summary>
        protected override DataAdapterMethodError ValidateCustomQueryCore(CancellationToken cancellationToken, string name, string query, SqlParameterCollection parameters, out DataTableSchema schema)
        {
            Logger.TraceFormat("Enter {0}", nameof(ValidateCustomQueryCore));
            try
            {
                // A validator returns its own errors rather than throwing an OdbcException for
                // most failures, so this catch handles only what escapes before or after it.
                return this.queryValidator != null
                    ? this.queryValidator.ValidateCustomQuery(name, query, parameters, out schema, cancellationToken)
                    : base.ValidateCustomQueryCore(cancellationToken, name, query, parameters, out schema);
            }
            catch (OdbcException ex)
            {
                Logger.Error("Unhandled exception in ValidateCustomQueryCore", ex);
                schema = null;
                return DataAdapterMethodError.CreateUnknownExternalError(ex.Message);
            }
        }

        /// <summary>
        /// The native handle is released only on explicit disposal, not on the finalizer path, and
        /// it is released before the base class runs its own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                nativeHandle?.Dispose();
            base.Dispose(disposing);
        }
    }
}
