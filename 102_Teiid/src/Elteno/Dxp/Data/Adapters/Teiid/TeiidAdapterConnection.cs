/*
 * A Teiid connection that reuses the PostgreSQL base connection but substitutes Teiid query
 * transformation and formatting, and reads catalog metadata with SQL loaded from embedded
 * resources. Tables are read on a connection the caller passes in, while columns and constraints
 * each open and dispose their own OdbcConnection built from ConnectionString. Result rows are
 * mapped to base types by column name, so the aliases in the resource queries must match the names
 * read here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.Teiid
{
	// System.Data's table and row, which Elteno.Dxp.Data's DataTable and DataRow would hide here.
	using DataTable = System.Data.DataTable;
	using DataRow = System.Data.DataRow;

	internal sealed class TeiidAdapterConnection : PostgreSqlBaseAdapterConnection
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TeiidAdapterConnection"/> class.
		/// </summary>
		/// <param name="adapter">The adapter managing this connection.</param>
		/// <param name="executionContext">The context in which the connection is executed.</param>
		/// <param name="credentials">The credentials used by the connection.</param>
		public TeiidAdapterConnection(TeiidAdapter adapter, IDataAdapterExecutionContext executionContext,
			AdapterCredentialsValue credentials)
			: base(adapter, executionContext, credentials)
		{
		}

		protected override DataAdapterTypeIdentifier TypeIdentifier { get { return TeiidAdapterFactory.TypeIdSingleton; } }

		protected override PostgreSqlBaseQueryFormatter GetDefaultQueryFormatter()
		{
			// This default formatter has no schema and no parameters; FormatQuery builds a fresh
			// one for each query, carrying the schema's data schema and the query's parameters.
			return new TeiidQueryFormatter(null, null);
		}

		protected override SqlQuery TransformQuery(SqlQuery query)
		{
			return TeiidTransformation.Transform(query);
		}

		protected override string FormatQuery(SqlQuery query, AdapterDataSchema schema, out System.Collections.Generic.Dictionary<string, SqlConstantValue> parameters)
		{
			var queryFormatter = new TeiidQueryFormatter(schema.DataSchema, query.Parameters);
			return FormatQuery(query, queryFormatter, out parameters);
		}

		protected override IEnumerable<TableIdentifier> GetTablesCore(OdbcConnection connection)
		{
			string sqlQuery = TeiidAdapter.LoadResource("GetTables.sql");
			var dataTable = GetDataTable(connection, sqlQuery, "tables");

			// The LINQ query runs lazily, but the DataTable is already filled, so enumerating it
			// later does not need the connection; a NULL in any of these columns makes the string
			// cast throw.
			return from dataRow in dataTable.Rows.Cast<DataRow>()
				   select CreateTableIdentifier((string)dataRow["SCHEMANAME"], (string)dataRow["NAME"], (string)dataRow["TYPE"]);
		}

		protected override IList<PostgreSqlBaseColumn> GetTableColumnsList(IEnumerable<TableIdentifier> tableSelection)
		{
			string queryString = TeiidAdapter.LoadResource("GetTableColumns.sql");
			queryString = BuildQueryString(queryString, tableSelection);

			DataTable dataTable;
			using (var connection = new OdbcConnection(ConnectionString))
			{
				connection.Open();
				dataTable = GetDataTable(connection, queryString, "columns");
			}

			// NULL precision or scale becomes 0, and ToList materializes the rows before the
			// method returns.
			return (from dataRow in dataTable.Rows.Cast<DataRow>()
					select new PostgreSqlBaseColumn(
						CreateTableIdentifier((string)dataRow["SCHEMANAME"], (string)dataRow["TABLENAME"]),
						(string)dataRow["NAME"],
						(string)dataRow["DATATYPE"],
						dataRow.IsNull("PRECISION") ? 0 : (int)dataRow["PRECISION"],
						dataRow.IsNull("SCALE") ? 0 : (int)dataRow["SCALE"],
						null,
						(int)dataRow["POSITION"],
						null
					)).ToList();
		}

		protected override IList<PostgreSqlBaseConstraint> GetTableConstraintsList(IEnumerable<TableIdentifier> tableSelection, string constraintType)
		{
			string queryString = TeiidAdapter.LoadResource("GetTableConstraints.sql");
			queryString = BuildQueryString(queryString, tableSelection);

			DataTable dataTable;
			using (var connection = new OdbcConnection(ConnectionString))
			{
				connection.Open();
				dataTable = GetDataTable(connection, queryString, "constraints");
			}

			// The query yields one row per constraint column; rows of one multi-column key are
			// grouped so each constraint holds all of its column pairs.
			return (from dataRow in dataTable.Rows.Cast<DataRow>()
					select new
					{
						// Only the related fields may be NULL; the owner column is left out of the
						// grouping key, so rows that differ only in their columns fall into one
						// group.
						ConstraintSchema = (string)dataRow["CONSTRAINT_SCHEMA"],
						ConstraintName = (string)dataRow["CONSTRAINT_NAME"],
						ConstraintType = (string)dataRow["CONSTRAINT_TYPE"],
						OwnerSchema = (string)dataRow["OWNER_SCHEMA"],
						OwnerTable = (string)dataRow["OWNER_TABLE"],
						OwnerColumn = (string)dataRow["OWNER_COLUMN"],
						RelatedSchema = dataRow.IsNull("RELATED_SCHEMA") ? null : (string)dataRow["RELATED_SCHEMA"],
						RelatedTable = dataRow.IsNull("RELATED_TABLE") ? null : (string)dataRow["RELATED_TABLE"],
						RelatedColumn = dataRow.IsNull("RELATED_COLUMN") ? null : (string)dataRow["RELATED_COLUMN"]
					}
			).GroupBy(m => new { m.ConstraintSchema, m.ConstraintName, m.ConstraintType, m.OwnerSchema, m.OwnerTable, m.RelatedSchema, m.RelatedTable }
			).Select(
			   g => new PostgreSqlBaseConstraint(
					CreateTableIdentifier(g.Key.ConstraintSchema, g.Key.ConstraintName),
					g.Key.ConstraintType == null ? null : g.Key.ConstraintType.Substring(0, 1),
					CreateTableIdentifier(g.Key.OwnerSchema, g.Key.OwnerTable),
					g.Key.RelatedTable == null ? null : CreateTableIdentifier(g.Key.RelatedSchema, g.Key.RelatedTable),
					g.Select(m => new PostgreSqlBaseColumnPair(m.OwnerColumn, m.RelatedColumn)).ToList())
			).Where(c => c.ConstraintType.Equals(constraintType, StringComparison.OrdinalIgnoreCase)).ToList();
		}
	}
}
