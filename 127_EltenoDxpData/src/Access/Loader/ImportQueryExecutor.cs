/*
 * Delegate that runs one SQL query for an import and returns the adapter result wrapping the
 * query's content. The token lets a caller cancel the query.
 */
using System.Threading;

using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.QueryExecution;

namespace Elteno.Dxp.Data.Access.Loader
{
	internal delegate DataAdapterMethodResult<DataAdapterQueryResultContent> ImportQueryExecutor(SqlQuery query, CancellationToken token);
}
