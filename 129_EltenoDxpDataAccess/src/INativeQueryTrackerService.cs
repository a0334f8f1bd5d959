using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {
	/// <summary>
	/// Used to track connections and queries in DataAdapter implementations.
	/// </summary>
	/// <remarks>
	/// As a workaround for .net 3.5 using param instead of REST based payload.
	/// </remarks>
	[DataAccessApi]
	public interface INativeQueryTrackerService {
		/// <summary>
		/// Executes delegate and marks as executing/executed using the external supplied identity.
		/// Use the delegate to be able to control the connection and the state of the connection.
		/// </summary>
		/// <param name="queryExecutionInfo">Additional information about the query, not used by the framework but may be useful to external clients.</param>
		/// <param name="queryExecutor">Delegate to execute when the query should start.</param>
		/// <param name="cancellationToken">Cancellation token for the connection.</param>
		/// <returns>An error if the connection could not be established, see the delegate signature for details.</returns>
		DataAdapterMethodError ExecuteQuery(QueryExecutionInfo queryExecutionInfo, QueryExecutor queryExecutor, CancellationToken cancellationToken);
	}

	/// <summary>
	/// Delegate used to execute queries with support from off-site trackers.
	/// </summary>
	/// <param name="executionDiagnostics">Allows the executor to update connection related diagnostics.</param>
	/// <returns>An error if the query could not be executed, typically an exception wrapped in a DataAdapterMethodError.</returns>
	[DataAccessApi]
	public delegate DataAdapterMethodError QueryExecutor(NativeQueryExecutionDiagnostics executionDiagnostics);
}
