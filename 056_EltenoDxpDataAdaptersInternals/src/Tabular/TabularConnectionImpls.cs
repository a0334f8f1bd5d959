/*
 * Holds the strategy objects one tabular connection uses, so they can be passed to the connection
 * together. The constructor rejects a null connection handler, tables loader, table schema loader,
 * query preparer or query executor. The foreign keys loader, custom query validator and schema
 * info loader are optional and may be stored as null, so users of those properties should expect
 * null.
 */
using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Properties;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular {
	internal sealed class TabularConnectionImpls<TNativeConnection, TNativeException> where TNativeConnection : IDisposable where TNativeException : Exception {
		public TabularConnectionImpls(
			TabularConnectionHandler<TNativeConnection, TNativeException> connectionHandler,
			ITablesLoader<TNativeConnection> tablesLoader,
			ITableSchemaLoader<TNativeConnection> tableSchemaLoader,
			IForeignKeysLoader<TNativeConnection> foreignKeysLoader,
			ICustomQueryValidator<TNativeConnection> customQueryValidator,
			ISchemaInfoLoader<TNativeConnection> schemaInfoLoader,
			IQueryPreparer queryPreparer,
			IQueryExecutor<TNativeConnection> queryExecutor)
		{
			Robustness.ValidateArgumentNotNull("connectionHandler", connectionHandler);
			Robustness.ValidateArgumentNotNull("tablesLoader", tablesLoader);
			Robustness.ValidateArgumentNotNull("tableSchemaLoader", tableSchemaLoader);
			Robustness.ValidateArgumentNotNull("queryPreparer", queryPreparer);
			Robustness.ValidateArgumentNotNull("queryExecutor", queryExecutor);

			// Every property is get-only, so the set of strategies is fixed once this constructor
			// returns.
			ConnectionHandler = connectionHandler;
			TablesLoader = tablesLoader;
			TableSchemaLoader = tableSchemaLoader;
			ForeignKeysLoader = foreignKeysLoader;
			CustomQueryValidator = customQueryValidator;
			SchemaInfoLoader = schemaInfoLoader;
			QueryPreparer = queryPreparer;
			QueryExecutor = queryExecutor;
		}

		public TabularConnectionHandler<TNativeConnection, TNativeException> ConnectionHandler { get; }

		public ITablesLoader<TNativeConnection> TablesLoader { get; }

		public ITableSchemaLoader<TNativeConnection> TableSchemaLoader { get; }

		public IForeignKeysLoader<TNativeConnection> ForeignKeysLoader { get; }

		public ICustomQueryValidator<TNativeConnection> CustomQueryValidator { get; }

		public ISchemaInfoLoader<TNativeConnection> SchemaInfoLoader { get; }

		public IQueryPreparer QueryPreparer { get; }

		public IQueryExecutor<TNativeConnection> QueryExecutor { get; }
	}
}
