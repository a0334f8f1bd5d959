using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access.Query.Visitors
{
	/// <summary>
	/// Finds table references in a SQL query.
	/// </summary>
	internal class TableReferenceFinder : SqlQueryWalker
	{
		/// <summary>
		/// Names are compared without regard to case, so "Sales" and "SALES" are stored once.
		/// </summary>
		private readonly HashSet<string> tableNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Returns the table names found in the query structure.
		/// </summary>
		public HashSet<string> TableNames
		{
			get
			{
				return tableNames;
			}
		}

		/// <inheritdoc />
		public override void Visit(SqlTableName tableName)
		{
			tableNames.Add(tableName.Name);
		}
	}
}
