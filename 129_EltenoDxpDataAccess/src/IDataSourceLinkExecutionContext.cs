using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {
	/// <summary>
	/// The service used by a connector to be able to execute a connection as part of data source link execution.
	/// </summary>
	[DataAccessApi]
	public interface IDataSourceLinkExecutionContext : IDataAdapterExecutionContext {
		/// <summary>
		/// Opens a connection and calls the <paramref name="method"/> delegate. Do not share the connection instance as the IDataSourceLinkExecutionContext context may reuse it.
		/// </summary>
		/// <remarks>
		/// If the datasource is expected to forward user credentials, make sure to call this method and not Adapter.ExecuteWithConnection.
		/// </remarks>
		/// <typeparam name="TConnection">A specific type of connection, see notes.</typeparam>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> that specifies if the connection should be aborted.</param>
		/// <param name="method">Method to invoke with connection.</param>
		void ExecuteWithConnection<TConnection>(CancellationToken? cancellationToken, ConnectionHandler<TConnection> method) where TConnection : DataAdapterConnection;

		/// <summary>
		/// Opens a connection and calls the <paramref name="method"/> delegate. Do not share the connection instance as the IDataSourceLinkExecutionContext context may reuse it.
		/// </summary>
		/// <remarks>
		/// If the datasource is expected to forward user credentials, make sure to call this method and not Adapter.ExecuteWithConnection.
		/// </remarks>
		/// <typeparam name="TConnection">A specific type of connection, see notes.</typeparam>
		/// <param name="cancellationToken">The <see cref="CancellationToken"/> that specifies if the connection should be aborted.</param>
		/// <param name="method">Method to invoke with connection.</param>
		void ExecuteWithConnection<TConnection>(CancellationToken? cancellationToken, CancelableConnectionHandler<TConnection> method) where TConnection : DataAdapterConnection;

		/// <summary>
		/// Fully materializes a query result, regardless of the actual size and record count.
		/// The caller will be forced to load the entire result into memory and may run out of memory or time if the result is too large.
		/// </summary>
		/// <remarks>
		/// If a query is too expensive to run a connector, consider calling this method and give a window of possibility for the export context to partition the query,
		/// i.e. run the query by retrieving smaller parts, for instance by using the ROW_NUMBER() window function along with iterations over multiple connections.
		/// </remarks>
		/// <param name="query">The query to execute w/o regard to result size.</param>
		/// <param name="queryExecutor">Delegate that will be executed</param>
		/// <returns>Results of the query execution.</returns>
		DataAdapterDirectQueryResult MaterializeQueryResult(SqlQuery query, QueryMaterializationExecutor queryExecutor);

		/// <summary>
		/// Try partitioning an executed query.
		/// </summary>
		/// <remarks>
		/// If you are unable to retrieve the entire query result in a single response you can use this method and give a window of possibility for the framework to
		/// run the query by retrieving smaller parts, for instance by using iterations over multiple connections and the OFFSET/FETCH or ROW_NUMBER() window function along
		/// (<paramref name="partitionExecutor"/>).
		/// </remarks>
		/// <param name="originalQuery">The original query.</param>
		/// <param name="partitionExecutor">Delegate used when partitioning and executing the query, see <see cref="QueryPartExecutor"/>.</param>
		/// <param name="cancellationToken">A <see cref="CancellationToken"/> that represents the operation; can be used to cancel the method.</param>
		/// <param name="completeResult">A result of the entire query that may be empty, use the return value of this method to see if the result is valid.</param>
		/// <returns>A bool result indicating if the function suceeded. As long as this value is <see langword="true"/> the <paramref name="completeResult"/>
		/// is considered valid, even if it is empty.</returns>
		[System.Obsolete("Use the overload that requires an AdapterDataSchema instead.")]
		bool TryPartitionQuery(SqlQuery originalQuery, QueryPartExecutor partitionExecutor, CancellationToken cancellationToken, out DataAdapterDirectQueryResult completeResult);

		/// <summary>
		/// Try partitioning an executed query and may presuppose that partitions can be executed in parallel. Do not use this unless you are sure that each query chunk
		/// can be handled by a separate connection. Some connectors are not thread safe.
		/// </summary>
		/// <remarks>
		/// See RunPartitionedQuery for more notes. You are recommended to use a default (empty) credentials object on your connections with this method.
		/// </remarks>
		/// <param name="originalQuery">The original query.</param>
		/// <param name="partitionExecutor">Delegate used when partitioning and executing the query, see <see cref="QueryPartExecutor"/>.</param>
		/// <param name="cancellationToken">A <see cref="CancellationToken"/> that represents the operation; can be used to cancel the method.</param>
		/// <param name="completeResult">A result of the entire query that may be empty, use the return value of this method to see if the result is valid.</param>
		/// <returns>A bool result indicating if the function suceeded. As long as this value is <see langword="true"/> the <paramref name="completeResult"/>
		/// is considered valid, even if it is empty.</returns>
		[System.Obsolete("Use the overload that requires an AdapterDataSchema instead.")]
		bool TryPartitionQueryParallel(SqlQuery originalQuery, QueryPartExecutor partitionExecutor, CancellationToken cancellationToken, out DataAdapterDirectQueryResult completeResult);

		/// <summary>
		/// Try partitioning an executed query.
		/// </summary>
		/// <remarks>
		/// If you are unable to retrieve the entire query result in a single response you can use this method and give a window of possibility for the framework to
		/// run the query by retrieving smaller parts, for instance by using iterations over multiple connections (<paramref name="partitionExecutor"/>).
		/// </remarks>
		/// <param name="originalQuery">The original query.</param>
		/// <param name="schema">The schema of the query to partition. Especially useful if the query definition does not completely describe the query.</param>
		/// <param name="partitionExecutor">Delegate used when partitioning and executing the query, see <see cref="QueryPartExecutor"/>.</param>
		/// <param name="cancellationToken">A <see cref="CancellationToken"/> that represents the operation; can be used to cancel the method.</param>
		/// <param name="completeResult">A result of the entire query that may be empty, use the return value of this method to see if the result is valid.</param>
		/// <returns>A bool result indicating if the function suceeded. As long as this value is <see langword="true"/> the <paramref name="completeResult"/>
		/// is considered valid, even if it is empty.</returns>
		bool TryPartitionQuery(SqlQuery originalQuery, AdapterDataSchema schema, QueryPartExecutor partitionExecutor, CancellationToken cancellationToken, out DataAdapterDirectQueryResult completeResult);

		/// <summary>
		/// Try partitioning an executed query and may presuppose that partitions can be executed in parallel. Do not use this unless you are sure that each query chunk
		/// can be handled by a separate connection. Some connectors are not thread safe.
		/// </summary>
		/// <remarks>
		/// See RunPartitionedQuery for more notes. You are recommended to use a default (empty) credentials object on your connections with this method.
		/// </remarks>
		/// <param name="originalQuery">The original query.</param>
		/// <param name="schema">The schema of the query to partition. Especially useful if the query definition does not completely describe the query.</param>
		/// <param name="partitionExecutor">Delegate used when partitioning and executing the query, see <see cref="QueryPartExecutor"/>.</param>
		/// <param name="cancellationToken">A <see cref="CancellationToken"/> that represents the operation; can be used to cancel the method.</param>
		/// <param name="completeResult">A result of the entire query that may be empty, use the return value of this method to see if the result is valid.</param>
		/// <returns>A bool result indicating if the function suceeded. As long as this value is <see langword="true"/> the <paramref name="completeResult"/>
		/// is considered valid, even if it is empty.</returns>
		bool TryPartitionQueryParallel(SqlQuery originalQuery, AdapterDataSchema schema, QueryPartExecutor partitionExecutor, CancellationToken cancellationToken, out DataAdapterDirectQueryResult completeResult);
	}
}
