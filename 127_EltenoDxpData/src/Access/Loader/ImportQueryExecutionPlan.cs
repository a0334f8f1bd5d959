/*
 * Holds the outcome of planning an import: the original query, the query to run in memory, the
 * main table alias, the import queries and the execution mode. All are fixed at construction, and
 * the import queries are copied into a new list.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Loader
{
	internal sealed class ImportQueryExecutionPlan
	{
		public ImportQueryExecutionPlan(SqlQuery originalQuery, SqlQuery inMemoryQuery, string mainTableAliasName,
			IEnumerable<ImportQuery> importQueries, ImportQueryExecutionMode executionMode)
		{
			OriginalQuery = originalQuery;
			InMemoryQuery = inMemoryQuery;
			MainTableAliasName = mainTableAliasName;
			ImportQueries = importQueries.ToList();
			ExecutionMode = executionMode;
		}

		public SqlQuery OriginalQuery { get; }
		public SqlQuery InMemoryQuery { get; }
		public string MainTableAliasName { get; }
		public IReadOnlyList<ImportQuery> ImportQueries { get; }
		public ImportQueryExecutionMode ExecutionMode { get; }
	}
}
