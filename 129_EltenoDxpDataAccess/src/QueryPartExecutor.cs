using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Delegate used to execute partitioned queries.
	/// </summary>
	/// <remarks>
	/// It's important that the execution impelementation listens to and is able to connect to the cancellation token.
	/// </remarks>
	/// <param name="query">The query to execute.</param>
	/// <param name="cancellationToken">A <see cref="CancellationToken"/> that represents the operation; can be used to cancel the method.</param>
	/// <returns>Query result or an error.</returns>
	[DataAccessApi]
	public delegate DataAdapterDirectQueryResult QueryPartExecutor(SqlQuery query, CancellationToken cancellationToken);
}
