/*
 * Table filters decide from catalog, schema, table name and table type whether a table is kept.
 * Two shared, stateless instances exclude system schemas and system tables, and And combines
 * filters so a table passes only when both agree.
 */
namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal abstract class TableFilter:ITableFilter
	{
		public abstract bool ShouldPassFilter(string catalogName, string schemaName, string tableName, string tableType);

		internal TableFilter And(ITableFilter filter)
		{
			return new AndImpl(this, filter);
		}

		internal static TableFilter ExcludeInformationSchema { get; } = new ExcludeInformationSchemaImpl();

		internal static TableFilter ExcludeSystemTable { get; } = new ExcludeSystemTableImpl();

		private class ExcludeInformationSchemaImpl : TableFilter
		{
			public override bool ShouldPassFilter(string catalogName, string schemaName, string tableName, string tableType)
			{
				// The comparison ignores case, so "sys" and "Information_Schema" are excluded too;
				// a null schema name passes.
				return !(string.Equals(schemaName, "INFORMATION_SCHEMA", System.StringComparison.OrdinalIgnoreCase) || string.Equals(schemaName, "SYS", System.StringComparison.OrdinalIgnoreCase));
			}
		}

		private class ExcludeSystemTableImpl : TableFilter
		{
			public override bool ShouldPassFilter(string catalogName, string schemaName, string tableName, string tableType)
			{
				// Both spellings of the system table type are rejected in any case; a null table
				// type passes.
				return !(string.Equals(tableType, "SYSTEM_TABLE", System.StringComparison.OrdinalIgnoreCase) ||
						 string.Equals(tableType, "SYSTEM TABLE", System.StringComparison.OrdinalIgnoreCase));
			}
		}

		private class AndImpl : TableFilter
		{
			private readonly ITableFilter left;
			private readonly ITableFilter right;

			public AndImpl(ITableFilter left, ITableFilter right)
			{
				this.left = left;
				this.right = right;
			}

			public override bool ShouldPassFilter(string catalogName, string schemaName, string tableName, string tableType)
			{
				// && short-circuits, so the right filter is not consulted once the left one
				// rejects. For example, ExcludeInformationSchema.And(ExcludeSystemTable) with
				// schema "SYS" and type "VIEW" fails at the left filter.
				return left.ShouldPassFilter(catalogName, schemaName, tableName, tableType) && right.ShouldPassFilter(catalogName, schemaName, tableName, tableType);
			}
		}
	}
}
