/*
 * Maps table names to table schemas while a data schema is being read, so relations can resolve
 * their tables and columns by name.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
	[DoNotUseOutsideAssembly]
	internal sealed class DataSchemaDeserializationContext
	{
		private readonly Dictionary<string, DataTableSchema> tables;

		public DataSchemaDeserializationContext()
		{
			this.tables = new Dictionary<string, DataTableSchema>();
		}

		public void Add(DataTableSchema table)
		{
			this.tables.Add(table.Name, table);
		}

		public bool TryGetColumn(string tableName, string columnName, out DataColumnSchema column)
		{
			column = null;

			DataTableSchema table;
			if (tables.TryGetValue(tableName, out table))
			{
				// Returns false when the table is unknown or has no column with exactly that name;
				// with duplicate column names the first match wins.
				column = table.Columns.FirstOrDefault(c => c.Name == columnName);
			}

			return column != null;
		}

		public bool TryGetTable(string name, out DataTableSchema table)
		{
			return tables.TryGetValue(name, out table);
		}
	}
}
