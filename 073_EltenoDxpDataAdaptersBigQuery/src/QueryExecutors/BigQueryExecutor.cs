using System.Threading;
using Google.Cloud.BigQuery.V2;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Data.Access.Query.Visitors;

namespace Elteno.Dxp.Data.Adapters.BigQuery.QueryExecutors
{
	/// <summary>
	/// Runs one query of the adapter and writes its rows back to Elteno: through the BigQuery
	/// Storage API where the query allows it, else as a SQL query job.
	/// </summary>
	internal abstract class BigQueryExecutor
	{
		/// <summary>
		/// Chooses the executor for the query: the storage executor when the flattened query only
		/// projects and filters the columns of one table, the SQL executor otherwise.
		/// </summary>
		public static BigQueryExecutor Create(BigQueryClient client, SqlQuery query, AdapterDataSchema schema, QueryResultWriter resultWriter, CancellationToken cancellationToken)
		{
			var unnestedQuery = UnnestSqlQueryTransformation.UnnestAggressive(query);
			if (BigQueryStorageExecutor.TryCreate(client, unnestedQuery, schema, resultWriter, cancellationToken, out var storageExecutor))
			{
				return storageExecutor;
			}

			return new BigQuerySqlExecutor(client, query, schema, resultWriter, cancellationToken);
		}

		/// <summary>
		/// Runs the query; returns null on success, else the error.
		/// </summary>
		public abstract DataAdapterMethodError Execute(NativeQueryExecutionDiagnostics diagnostics);

		/// <summary>
		/// Puts what this executor sends into the execution info and returns it as immutable.
		/// </summary>
		public abstract QueryExecutionInfo UpdateQueryExecutionInfo(MutableQueryExecutionInfo mutableExecutionInfo);
	}
}
