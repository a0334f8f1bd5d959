/*
 * Builds table schemas from metadata queries. For each table identifier it creates an empty
 * schema, runs the column query with the identifier's attributes and display name as parameters,
 * and maps the columns through the type mappings. When columns exist and a primary-key query is
 * set, it runs that query and adds the key as a constraint. Both queries must already be loaded,
 * since Format rejects resource references.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Threading;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.TypeMapping;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular.Db
{
	internal sealed class QueryBasedSchemaLoader : ITableSchemaLoader<DbConnection>
	{
		private const string TableNameParameterName = "TableName";

		private readonly ILog logger;
		private readonly IFormatterFactory formatterFactory;
		private readonly MetadataQuery columnQuery;
		private readonly MetadataQuery primaryKeyQuery;
		private readonly DbTableSchemaFactory schemaFactory;
		private readonly TypeMappings typeMappings;
		private readonly DbMetadataQueryExecutor queryHelper;

		public QueryBasedSchemaLoader(ILog logger, TypeMappings typeMappings, IFormatterFactory formatterFactory, MetadataQuery columnQuery, MetadataQuery primaryKeyQuery, DbTableSchemaFactory schemaFactory)
		{
			this.logger = logger;
			this.typeMappings = typeMappings;
			this.formatterFactory = formatterFactory;
			this.columnQuery = columnQuery;
			this.primaryKeyQuery = primaryKeyQuery;
			this.schemaFactory = schemaFactory;

			queryHelper = new DbMetadataQueryExecutor(logger);
		}

		/// <summary>
		/// Lazy: each table's queries run only when its schema is enumerated.
		/// </summary>
		public IEnumerable<DataTableSchema> GetTableSchemas(DbConnection connection, IEnumerable<TableIdentifier> tableIdentifiers, CancellationToken cancellationToken)
		{
			foreach (var rawTableId in tableIdentifiers)
			{
				var tableSchema = schemaFactory.CreateTableSchema(rawTableId);

				var columnQueryParameters = rawTableId.Attributes.ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase);
				// Overwrites any attribute named TableName in any case, so ?TableName always
				// receives the display name.
				columnQueryParameters[TableNameParameterName] = rawTableId.DisplayName;

				var columnQueryText = columnQuery.SetAll(columnQueryParameters).Format(formatterFactory);

				// LoadColumns is lazy; its query runs only when the sequence is enumerated.
				var columns = LoadColumns(connection, columnQueryText, cancellationToken);

				typeMappings.MapSchemaColumns(logger, tableSchema, columns, ignoreUnsupportedColumns: true);

				// Skipped when the schema has no columns, since no key column could match.
				if (tableSchema.Columns.Any() && primaryKeyQuery != null)
				{
					var primaryKeyQueryText = primaryKeyQuery.SetAll(columnQueryParameters).Format(formatterFactory);

					var primaryKey = LoadPrimaryKey(connection, primaryKeyQueryText, cancellationToken);

					if (primaryKey != null)
					{
						// Names are compared with ordinal ==. SingleOrDefault throws if two schema
						// columns share a name, and an unmatched key column yields null.
						var pkColumns = primaryKey.Columns.Select(c => tableSchema.Columns.SingleOrDefault(col => col.Name == c)).ToArray();

						if (pkColumns.All(c => c != null)) //safety: Only add constraint if all columns were found (we can't add a constraint with a column that doesn't exist)
						{
							tableSchema.AddConstraint(primaryKey.Name, DataTableConstraintType.PrimaryKey, pkColumns);
						}
					}
				}

				yield return tableSchema.AsImmutable();
			}
		}

		/// <summary>
		/// Each result row gives one key column. The key name comes from the last row, the columns
		/// keep row order, and no rows yields null.
		/// </summary>
		private ExternalPrimaryKey LoadPrimaryKey(DbConnection connection, string query, CancellationToken cancellationToken)
		{
			string name = null;
			var columns = new List<string>();

			foreach (var rawColumn in queryHelper.ExecuteQuery("primary key", connection, query, cancellationToken))
			{
				name = (string)rawColumn["name"];
				columns.Add((string)rawColumn["columnName"]);
			}

			if (name == null)
			{
				logger.Debug("Did not find any primary key columns.");

				return null;
			}

			return new ExternalPrimaryKey(name, columns);
		}

		private IEnumerable<ExternalColumn> LoadColumns(DbConnection connection, string query, CancellationToken cancellationToken)
		{
			foreach (var rawColumn in queryHelper.ExecuteQuery("columns", connection, query, cancellationToken))
			{
				var name = (string)rawColumn["name"];

				var typeName = ExternalTypeParser.Parse((string)rawColumn["typeName"]).Item1;
				var dbType = GetTypedNullable(rawColumn, "providerType");
				// A missing or DBNull precision or scale becomes -1, while a missing provider type
				// stays null.
				var precision = GetTypedNullable(rawColumn, "precision") ?? -1;
				var scale = GetTypedNullable(rawColumn, "scale") ?? -1;

				var typeInfo = new TypeInfo(typeName, precision, scale, dbType, SchemaContext.Unspecified);

				yield return new ExternalColumn(name, typeInfo);
			}
		}

		/// <summary>
		/// Returns null for an absent key or DBNull. Otherwise it converts with the invariant
		/// culture, so a decimal 10 or the string "10" gives 10.
		/// </summary>
		internal static int? GetTypedNullable(IDictionary<string, object> rowData, string parameterName)
		{
			if (rowData.TryGetValue(parameterName, out var value) && !(value is DBNull))
			{
				return Convert.ToInt32(value, CultureInfo.InvariantCulture);
			}

			return null;
		}
	}
}
