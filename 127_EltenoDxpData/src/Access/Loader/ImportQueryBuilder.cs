/*
 * Collects the columns, table and filter of an import query and builds the ImportQuery, either
 * starting fresh or from an existing query.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Loader
{
	internal sealed class ImportQueryBuilder
	{
		private readonly HashSet<string> addedColumns = new HashSet<string>();
		private readonly List<SqlColumnName> columns = new List<SqlColumnName>();

		public ImportQueryBuilder(string sourceAliasName)
		{
			SourceAliasName = sourceAliasName;
			// A new GUID makes each fresh view name distinct: the alias, an underscore, then the
			// GUID.
			ViewName = string.Format("{0}_{1}", sourceAliasName, System.Guid.NewGuid());
		}

		public ImportQueryBuilder(ImportQuery query)
		{
			SourceAliasName = query.SourceAliasName;
			ViewName = query.ViewName;
			ExternalTableName = query.ExternalTableName;
			Filter = query.Filter;

			foreach (SqlColumnName column in query.SourceColumns)
			{
				AddColumn(column);
			}
		}

		public string SourceAliasName { get; }
		public string ViewName { get; }
		public string ExternalTableName { get; set; }
		public SqlExpression Filter { get; set; }

		public void AddColumn(SqlColumnName name)
		{
			// Columns are deduplicated by column name alone, and each one is requalified with this
			// builder's source alias. A column taken from another query's alias therefore ends up
			// under this builder's alias.
			if (addedColumns.Add(name.ColumnName))
			{
				columns.Add(SqlQueryFactory.CreateQualifiedColumnName(SourceAliasName, name.ColumnName, name.ExpectedType));
			}
		}

		public ImportQuery Build()
		{
			// ImportQuery copies the list, so columns added after Build do not change the query
			// already built.
			return new ImportQuery(ViewName, ExternalTableName, SourceAliasName, Filter, columns);
		}
	}
}
