/*
 * Describes one import of columns from an external table under a filter, read into a view with its
 * own name. Two imports of the same table with structurally equal filters can be merged into one.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Loader
{
	internal sealed class ImportQuery
	{
		public ImportQuery(string viewName, string externalTableName, string sourceAliasName, SqlExpression filter,
			IEnumerable<SqlColumnName> sourceColumns)
		{
			ViewName = viewName;
			ExternalTableName = externalTableName;
			SourceAliasName = sourceAliasName;
			Filter = filter;
			// The columns are copied into a new list, so later changes to the caller's collection
			// do not reach this query.
			SourceColumns = sourceColumns.ToList();
		}

		public string ViewName { get; }

		public string ExternalTableName { get; }

		public string SourceAliasName { get; }
		public SqlExpression Filter { get; }
		public IReadOnlyList<SqlColumnName> SourceColumns { get; }

		public bool CanCreateCombination(ImportQuery other)
		{
			if (ExternalTableName != other.ExternalTableName)
			{
				return false;
			}

			if(!Filter.StructurallyEquals(other.Filter))
			{
				return false;
			}

			return true;
		}

		public ImportQuery CreateCombination(ImportQuery other)
		{
			// The result keeps this query's view name, alias, table and filter and adds the other
			// query's columns, skipping names already present. Columns A, B combined with B, C
			// give A, B, C.
			var queryBuilder = new ImportQueryBuilder(this);

			foreach (SqlColumnName name in other.SourceColumns)
			{
				queryBuilder.AddColumn(name);
			}

			return queryBuilder.Build();
		}
	}
}
