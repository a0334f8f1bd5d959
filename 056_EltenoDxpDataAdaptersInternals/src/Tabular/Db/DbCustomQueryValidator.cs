/*
 * Checks a user-supplied query and derives its table schema by executing it and reading the schema
 * table from the reader. Each schema-table row becomes an ExternalColumn, using caller-configured
 * column names for the name, provider type, precision and scale. These columns are mapped through
 * TypeMappings into a schema named after the query. Any column whose type has no mapping makes
 * validation fail, because unsupported columns are not ignored here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Properties;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Internals.Properties;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;
using System.Threading;
using Elteno.Dxp.Data.Formatters;


namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db {
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;
	internal sealed class DbCustomQueryValidator : ICustomQueryValidator<DbConnection> {
		private readonly log4net.ILog logger;
		private readonly DbCommandFactory commandFactory;
		private readonly TypeMappings typeMappings;

		private readonly string columnNameColumn;
		private readonly string providerTypeColumn;
		private readonly string precisionColumn;
		private readonly string scaleColumn;

		public DbCustomQueryValidator(
			log4net.ILog logger,
			DbCommandFactory commandFactory,
			TypeMappings typeMappings,
			string columnNameColumn,
			string providerTypeColumn,
			string precisionColumn,
			string scaleColumn) {
			this.logger = logger;
			this.commandFactory = commandFactory;
			this.typeMappings = typeMappings;
			this.columnNameColumn = columnNameColumn;
			this.providerTypeColumn = providerTypeColumn;
			this.precisionColumn = precisionColumn;
			this.scaleColumn = scaleColumn;
		}

		public DataTableSchema ValidateCustomQuery(DbConnection connection, string name, PreparedQuery customQuery, CancellationToken cancellationToken) {
			using (DbCommand command = commandFactory.CreateCommand(connection, customQuery)) {
				// Registering Cancel lets a cancelled token stop a running execution. The
				// registration is removed only after the reader has been disposed.
				using (cancellationToken.Register(command.Cancel))
				using (DbDataReader reader = command.ExecuteReader()) {
					DataTable schemaTable = reader.GetSchemaTable();
					// A null schema table is reported as an unknown external error rather than
					// being passed on to mapping.
					if (schemaTable == null) {
						throw ExceptionHelper.Exception(DataAdapterMethodError.CreateUnknownExternalError("No schema table."));
					}

					// The query name is used as both names of the schema.
					var tableSchema = new MutableDataTableSchema(name, name);
					typeMappings.MapSchemaColumns(logger, tableSchema, ExtractSchemaColumns(schemaTable), ignoreUnsupportedColumns: false);

					return tableSchema.AsImmutable();
				}
			}
		}

		private IEnumerable<ExternalColumn> ExtractSchemaColumns(DataTable schemaTable) {
			foreach (DataRow row in schemaTable.Rows) {
				string name = (string)row[columnNameColumn];
				// The provider type is unboxed directly as int, so a schema table that stores this
				// column with another type throws InvalidCastException.
				var providerType = (int)row[providerTypeColumn];
				// -1 is the fallback value given for both precision and scale. Values that are
				// present are converted with the invariant culture.
				int precision = row.GetTransformedColumnValue(precisionColumn, -1, value => Convert.ToInt32(value, CultureInfo.InvariantCulture));
				int scale = row.GetTransformedColumnValue(scaleColumn, -1, value => Convert.ToInt32(value, CultureInfo.InvariantCulture));

				var typeInfo = new TypeInfo(null, precision, scale, providerType, SchemaContext.CustomQuery);
				yield return new ExternalColumn(name, typeInfo);
			}
		}
	}
}
