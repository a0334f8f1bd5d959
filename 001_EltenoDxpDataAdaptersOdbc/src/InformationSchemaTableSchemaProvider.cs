/*
 * Fetches column definitions for requested tables by querying the INFORMATION_SCHEMA.COLUMNS view
 * over ODBC and turning each returned row into a column of a table schema. GetTableSchemas builds
 * the query with SqlQueryFactory and passes it through the transformer. It then formats the query
 * against a small schema that describes COLUMNS and runs it on a fresh connection, feeding rows to
 * a ResultConsumer. The consumer groups rows by table, schema and catalog, and BuildSchema
 * flattens those groups into immutable table schemas.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal class InformationSchemaTableSchemaProvider : ITableSchemaProvider
	{
		/// <summary>
		/// Name of the queried view, also used as the table name in the schema handed to the
		/// formatter.
		/// </summary>
		private const string COLUMNS_TABLE_NAME = "COLUMNS";
		private const string TABLE_CATALOG = "TABLE_CATALOG";
		private const string TABLE_SCHEMA = "TABLE_SCHEMA";
		private const string TABLE_NAME = "TABLE_NAME";
		private const string COLUMN_NAME = "COLUMN_NAME";
		private const string DATA_TYPE = "DATA_TYPE";
		private const string ORDINAL_POSITION = "ORDINAL_POSITION";
		private const string DOMAIN_CATALOG = "DOMAIN_CATALOG";
		private const string DOMAIN_SCHEMA = "DOMAIN_SCHEMA";
		private const string DOMAIN_NAME = "DOMAIN_NAME";
		private const string COLUMN_DEFAULT = "COLUMN_DEFAULT";
		private const string IS_NULLABLE = "IS_NULLABLE";
		private const string IS_NULLABLE_TRUE = "YES";
		private const string IS_NULLABLE_FALSE = "NO";

		private readonly IQueryFormatter formatter;
		private readonly IQueryTransformer transformer;
		private readonly IConnectionProvider connectionProvider;
		private readonly SqlTypeScope typeScope;

		public InformationSchemaTableSchemaProvider(
			IQueryFormatter formatter,
			IQueryTransformer transformer,
			IConnectionProvider connectionProvider,
			SqlTypeScope typeScope)
		{
			this.formatter = formatter;
			this.transformer = transformer;
			this.connectionProvider = connectionProvider;
			this.typeScope = typeScope;
		}

		public DataAdapterMethodError GetTableSchemas(IEnumerable<TableIdentifier> tables, out IReadOnlyList<DataTableSchema> tableSchemas, CancellationToken cancellationToken)
		{
			// The five selected columns are aliased to their own names. Their order fixes the
			// 1-based indexes that ResultConsumer reads, so reordering them here means changing
			// those constants too.
			var selectClause = SqlQueryFactory.CreateSelectClause(new List<SqlColumnReference>
			{
				SqlQueryFactory.CreateAliasColumnReference(
					SqlQueryFactory.CreateQualifiedColumnName("TC", TABLE_CATALOG, DataValueType.String), TABLE_CATALOG),
				SqlQueryFactory.CreateAliasColumnReference(
					SqlQueryFactory.CreateQualifiedColumnName("TC", TABLE_SCHEMA, DataValueType.String), TABLE_SCHEMA),
				SqlQueryFactory.CreateAliasColumnReference(
					SqlQueryFactory.CreateQualifiedColumnName("TC", TABLE_NAME, DataValueType.String), TABLE_NAME),
				SqlQueryFactory.CreateAliasColumnReference(
					SqlQueryFactory.CreateQualifiedColumnName("TC", COLUMN_NAME, DataValueType.String), COLUMN_NAME),
				SqlQueryFactory.CreateAliasColumnReference(
					SqlQueryFactory.CreateQualifiedColumnName("TC", DATA_TYPE, DataValueType.String), DATA_TYPE)
			});

			var fromClause =
				SqlQueryFactory.CreateFromClause(SqlQueryFactory.CreateTableNameReference(
					SqlQueryFactory.CreateTableName(COLUMNS_TABLE_NAME), "TC"));
			// Materialises the input once, because it is enumerated twice: once for the filter and
			// once for the catalog list.
			var tablesToGet = tables as TableIdentifier[] ?? tables.ToArray();
			var where = CreateWhereClause(tablesToGet, "TC");
			var query = SqlQueryFactory.CreateQuery(selectClause, fromClause, where, null, null, null);
			query = transformer.Transform(query);

			var schemaBuilder = new MutableDataSchema();
			// For each distinct catalog among the requested tables, declares
			// INFORMATION_SCHEMA.COLUMNS with the five selected string columns, so the formatter
			// has a schema describing the queried table. Two requested tables in the same catalog
			// yield a single entry.
			foreach (var catalog in tablesToGet.Select(t => t.Attributes["ODBC.TableCatalog"]).Distinct())
			{
				var table = new MutableDataTableSchema(COLUMNS_TABLE_NAME, COLUMNS_TABLE_NAME);
				table.Attributes.Add("ODBC.TableName", COLUMNS_TABLE_NAME);
				table.Attributes.Add("ODBC.SchemaName", "INFORMATION_SCHEMA");
				table.Attributes.Add("ODBC.TableCatalog", catalog);
				table.Columns.Add(new MutableDataColumnSchema(TABLE_CATALOG, DataValueType.String));
				table.Columns.Add(new MutableDataColumnSchema(TABLE_SCHEMA, DataValueType.String));
				table.Columns.Add(new MutableDataColumnSchema(TABLE_NAME, DataValueType.String));
				table.Columns.Add(new MutableDataColumnSchema(COLUMN_NAME, DataValueType.String));
				table.Columns.Add(new MutableDataColumnSchema(DATA_TYPE, DataValueType.String));
				schemaBuilder.Tables.Add(table);
			}
			var schema = new AdapterDataSchema(schemaBuilder.AsImmutable());
			var formatted = formatter.FormatQuery(query, schema);
			// A connection is opened on every call, and the using block disposes it even if
			// execution throws.
			connectionProvider.OpenConnection(out Connection100 con);
			using (con)
			{
				var resultConsumer = new ResultConsumer(typeScope);
				con.ExecuteDirect(
					formatted,
					resultConsumer);
				// tableSchemas is assigned only after ExecuteDirect returns; the method then
				// returns null.
				tableSchemas = resultConsumer.BuildSchema();
			}

			return null;
		}

		/// <summary>
		/// ORs one equality per table. For Orders and Customers the filter is TC.TABLE_NAME =
		/// 'Orders' OR TC.TABLE_NAME = 'Customers'. Aggregate without a seed throws
		/// InvalidOperationException on an empty sequence, so at least one table is required.
		/// </summary>
		private static SqlWhereClause CreateWhereClause(IEnumerable<TableIdentifier> tableIdentifiers, string tableAlias)
		{
			return SqlQueryFactory.CreateWhereClause(
				tableIdentifiers.Select(tid => TableIdFiler(tid, tableAlias))
					.Aggregate((SqlExpression l, SqlExpression r) => SqlQueryFactory.CreateOrExpression(l, r, DataValueType.Bool)));
		}

		/// <summary>
		/// Matches on the table name only; the identifier's catalog and schema are not part of the
		/// filter. Same-named tables in other schemas or catalogs therefore come back too and
		/// become separate entries.
		/// </summary>
		private static SqlExpression TableIdFiler(TableIdentifier tid, string tableAlias)
		{
			return SqlQueryFactory.CreateEqualsExpression(
				SqlQueryFactory.CreateQualifiedColumnName(tableAlias, TABLE_NAME, DataValueType.String),
				SqlQueryFactory.CreateValue(tid.Name, DataValueType.String, null), DataValueType.Bool);
		}

		private class ResultConsumer : BufferBindingResultConsumer
		{
			/// <summary>
			/// 1-based result column positions, matching the order of the select list.
			/// </summary>
			private const int TABLE_CATALOG_INDEX = 1;
			private const int TABLE_SCHEMA_INDEX = 2;
			private const int TABLE_NAME_INDEX = 3;
			private const int COLUMN_NAME_INDEX = 4;
			private const int COLUMN_DATATYPE_INDEX = 5;

			/// <summary>
			/// Nested from outer to inner by table name, then schema, then catalog. Each leaf is a
			/// table schema that accumulates its columns.
			/// </summary>
			private readonly Dictionary<string, Dictionary<string, Dictionary<string, MutableDataTableSchema>>> schemaBuilder =
				new Dictionary<string, Dictionary<string, Dictionary<string, MutableDataTableSchema>>>();

			private readonly SqlTypeScope typescope;

			public ResultConsumer(SqlTypeScope typescope)
			{
				this.typescope = typescope;
			}

			public IReadOnlyList<DataTableSchema> BuildSchema()
			{
				// Flattens every leaf into an immutable schema. The order follows Dictionary
				// enumeration, which is not guaranteed, and no rows give an empty list.
				return new ReadOnlyCollection<DataTableSchema>(
					schemaBuilder.SelectMany(d => d.Value.SelectMany(d2 => d2.Value.Select(dts => dts.Value.AsImmutable())))
						.ToList());
			}

			protected override void ConsumeBuffers()
			{
				var tableCatalog = ReadString(TABLE_CATALOG_INDEX);
				var schema = ReadString(TABLE_SCHEMA_INDEX);
				var table = ReadString(TABLE_NAME_INDEX);
				var column = ReadString(COLUMN_NAME_INDEX);
				var columnDatatype = ReadString(COLUMN_DATATYPE_INDEX);
				// The driver's type name text is resolved through the type scope and then
				// converted to a DataValueType. Columns are appended in the order rows arrive.
				var datatype = typescope.FromTypeName(columnDatatype);
				var dataType = SqlTypeScope.TypeFromColumnSpec(datatype.DataType);
				var column1 = new MutableDataColumnSchema(column, dataType);
				GetSchema(tableCatalog, schema, table).AddColumn(column, dataType);
			}

			/// <summary>
			/// This overload creates the inner dictionaries. The factory overload below exists
			/// because MutableDataTableSchema needs constructor arguments. Existing entries are
			/// reused, so a key is never added twice.
			/// </summary>
			private static TV GetOrInit<TK, TV>(IDictionary<TK, TV> dic, TK key) where TV : new()
			{
				TV resultDic;
				if (!dic.TryGetValue(key, out resultDic))
				{
					resultDic = new TV();
					dic.Add(key, resultDic);
				}

				return resultDic;
			}

			private static TV GetOrInit<TK, TV>(IDictionary<TK, TV> dic, TK key, Func<TV> constr)
			{
				TV resultDic;
				if (!dic.TryGetValue(key, out resultDic))
				{
					resultDic = constr();
					dic.Add(key, resultDic);
				}

				return resultDic;
			}

			/// <summary>
			/// Rows (A, dbo, Orders, Id) and (A, dbo, Orders, Name) share one schema with two
			/// columns, while (A, sales, Orders, Id) gets a second one. Both names of each new
			/// schema are the bare table name.
			/// </summary>
			private MutableDataTableSchema GetSchema(string catalog, string schema, string table)
			{
				return GetOrInit(
					GetOrInit(GetOrInit(schemaBuilder, table), schema),
					catalog,
					()=>new MutableDataTableSchema(table, table));
			}
		}
	}
}
