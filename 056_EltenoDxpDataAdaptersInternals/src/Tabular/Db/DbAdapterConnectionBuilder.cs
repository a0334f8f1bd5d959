/*
 * Assembles a TabularAdapterConnection for a DbConnection-based provider through chained calls.
 * Each call stores one strategy object (table listing, table schema, foreign keys, custom query
 * validation, schema info or query preparation) and returns the same builder. Subclasses supply
 * the logger, type mappings, type id and formatter factory, and may override the identifier,
 * schema and parameter factories; the setters read these members at the moment they are called.
 * Build passes everything to TabularConnectionImpls, which rejects a missing connection handler,
 * tables loader, table schema loader or query preparer. ConnectionHandler, TablesCollection,
 * TableSchemaQueries and QueryTransformer must therefore be called first.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Properties;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using System;
using System.Data.Common;
using System.Globalization;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db {
	internal abstract class DbAdapterConnectionBuilder<TNativeConnection, TNativeException> where TNativeConnection :  DbConnection where TNativeException : Exception {
		private readonly IDataAdapterExecutionContext executionContext;
		private readonly ReadOnlyAttributes connectionInfo;
		private TabularConnectionHandler<TNativeConnection, TNativeException> connectionHandler;
		private ITablesLoader<TNativeConnection> tablesLoader;
		private ITableSchemaLoader<TNativeConnection> tableSchemaLoader;
		private IForeignKeysLoader<TNativeConnection> foreignKeysLoader;
		private ICustomQueryValidator<TNativeConnection> customQueryValidator;
		private ISchemaInfoLoader<TNativeConnection> schemaInfoLoader;
		private IQueryPreparer queryPreparer;

		protected DbAdapterConnectionBuilder(IDataAdapterExecutionContext executionContext, ReadOnlyAttributes connectionInfo) {
			this.executionContext = executionContext;
			this.connectionInfo = connectionInfo;
		}

		protected abstract log4net.ILog Logger { get; }

		/// <summary>
		/// Returns a new instance on every read, so each loader created by a setter receives its
		/// own factory.
		/// </summary>
		protected virtual DbIdentifierFactory IdentifierFactory => new DbIdentifierFactory();

		protected virtual DbTableSchemaFactory TableSchemaFactory => new DbTableSchemaFactory();

		protected virtual DbParameterFactory ParameterFactory => new DbParameterFactory();

		/// <summary>
		/// Built fresh on each read around the current ParameterFactory, so Build and
		/// CustomQuerySchema each get a separate instance.
		/// </summary>
		private DbCommandFactory CommandFactory => new DbCommandFactory(ParameterFactory);

		protected abstract TypeMappings TypeMappings { get; }

		protected abstract DataAdapterTypeIdentifier TypeId { get; }

		protected abstract IFormatterFactory FormatterFactory { get; }

		/// <summary>
		/// Starts with empty hooks rather than null, so the first QueryOptions call combines onto
		/// it.
		/// </summary>
		private TabularDbDataReaderOptions readerOptions = new TabularDbDataReaderOptions(beforeExecute: null, afterExecute: null);

		public DbAdapterConnectionBuilder<TNativeConnection, TNativeException> ConnectionHandler(TabularConnectionHandler<TNativeConnection, TNativeException> connectionHandler) {
			this.connectionHandler = connectionHandler;
			return this;
		}

		public DbAdapterConnectionBuilder<TNativeConnection, TNativeException> TablesCollection(
			string collectionName,
			string catalogColumn,
			string schemaColumn,
			string tableNameColumn,
			Predicate<(string catalog, string schema, string table)> tableFilter = null) {
			// Logger and IdentifierFactory are read during this call. Calling it again replaces
			// the previous tables loader.
			tablesLoader = new CollectionBasedTablesLoader(Logger, IdentifierFactory, collectionName, catalogColumn, schemaColumn, tableNameColumn, tableFilter);
			return this;
		}

		public DbAdapterConnectionBuilder<TNativeConnection, TNativeException> ForeignKeysCollection(
			string collectionName,
			string constraintNameColumn,
			string ordinalPositionColumn,
			string fkCatalogColumn,
			string fkSchemaColumn,
			string fkTableColumn,
			string fkColumnColumn,
			string pkCatalogColumn,
			string pkSchemaColumn,
			string pkTableColumn,
			string pkColumnColumn) {
			var columnNames = new ForeignKeyMetadataColumnNames(
				constraintNameColumn,
				ordinalPositionColumn,
				fkCatalogColumn,
				fkSchemaColumn,
				fkTableColumn,
				fkColumnColumn,
				pkCatalogColumn,
				pkSchemaColumn,
				pkTableColumn,
				pkColumnColumn);

			foreignKeysLoader = new CollectionBasedForeignKeysLoader(Logger, IdentifierFactory, collectionName, columnNames);
			return this;
		}

		/// <summary>
		/// This and ForeignKeysCollection set the same field, so whichever is called last decides
		/// the foreign-key loader.
		/// </summary>
		public DbAdapterConnectionBuilder<TNativeConnection, TNativeException> ForeignKeysQuery(
			MetadataQuery query,
			ForeignKeyMetadataColumnNames metadataColumnNames = null) {
			// The query is loaded using the concrete builder's runtime type and formatted right
			// away, so the loader receives finished SQL text.
			string formattedQuery = query.Load(GetType()).Format(FormatterFactory);
			// Without explicit column names, the loader expects the result columns named in
			// ForeignKeyMetadataColumnNames.Default.
			foreignKeysLoader = new QueryBasedForeignKeysLoader(Logger, IdentifierFactory, formattedQuery, metadataColumnNames ?? ForeignKeyMetadataColumnNames.Default);
			return this;
		}

		public DbAdapterConnectionBuilder<TNativeConnection, TNativeException> TableSchemaQueries(
			MetadataQuery columnsQuery,
			MetadataQuery primaryKeyQuery) {
			Type type = GetType();
			tableSchemaLoader = new QueryBasedSchemaLoader(
				Logger,
				TypeMappings,
				FormatterFactory,
				columnsQuery.Load(type),
				primaryKeyQuery?.Load(type),
				TableSchemaFactory);
			return this;
		}

		public DbAdapterConnectionBuilder<TNativeConnection, TNativeException> CustomQuerySchema(
			string columnNameColumn,
			string providerTypeColumn,
			string precisionColumn,
			string scaleColumn) {
			customQueryValidator = new DbCustomQueryValidator(Logger, CommandFactory, TypeMappings, columnNameColumn, providerTypeColumn, precisionColumn, scaleColumn);
			return this;
		}

		public DbAdapterConnectionBuilder<TNativeConnection, TNativeException> SchemaInfo(ISchemaInfoLoader<TNativeConnection> loader) {
			schemaInfoLoader = loader;
			return this;
		}

		public DbAdapterConnectionBuilder<TNativeConnection, TNativeException> QueryTransformer(TabularQueryTransformer transformer) {
			queryPreparer = new DefaultQueryPreparer(Logger, transformer, TypeMappings, FormatterFactory);
			return this;
		}

		/// <summary>
		/// Hooks combine as nested scopes: earlier BeforeExecute delegates run first and earlier
		/// AfterExecute delegates run last. For example, calling with A and then B runs A.before,
		/// B.before, the query, B.after, A.after.
		/// </summary>
		public DbAdapterConnectionBuilder<TNativeConnection, TNativeException> QueryOptions(TabularDbDataReaderOptions options) {
			TabularDbDataReaderOptions updatedOptions = options;
			if (readerOptions != null) {
				updatedOptions = new TabularDbDataReaderOptions(
					beforeExecute: readerOptions.BeforeExecute + options.BeforeExecute,
					afterExecute: options.AfterExecute + readerOptions.AfterExecute);
			}

			readerOptions = updatedOptions;
			return this;
		}

		public DbAdapterConnectionBuilder<TNativeConnection, TNativeException> ForceInvariantCultureQueryExecution() {
			// Both delegates below share this variable. BeforeExecute saves the thread's culture
			// here and switches to InvariantCulture, and AfterExecute restores the saved culture
			// after the query.
			CultureInfo originalCulture = null;

			var readerOptions = new TabularDbDataReaderOptions(
				beforeExecute: delegate {
					originalCulture = CultureInfo.CurrentCulture;
					CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
				},
				afterExecute: delegate {
					CultureInfo.CurrentCulture = originalCulture;
				});

			return QueryOptions(readerOptions);
		}

		/// <summary>
		/// Each strategy set so far is passed on unchanged; foreign keys, custom query validation
		/// and schema info may still be null. The executor receives the combined reader options and
		/// a new command factory.
		/// </summary>
		public TabularAdapterConnection<TNativeConnection, TNativeException> Build() {
			var connImpls = new TabularConnectionImpls<TNativeConnection, TNativeException>(
				connectionHandler,
				tablesLoader,
				tableSchemaLoader,
				foreignKeysLoader,
				customQueryValidator,
				schemaInfoLoader,
				queryPreparer,
				new DbQueryExecutor(readerOptions, CommandFactory));

			return new TabularAdapterConnection<TNativeConnection, TNativeException>(
				Logger,
				executionContext, 
				TypeId, 
				TypeMappings, 
				connectionInfo, 
				connImpls);
		}
	}
}
