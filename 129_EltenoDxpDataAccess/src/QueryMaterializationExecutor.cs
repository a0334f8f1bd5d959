using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Delegate used to materialize queries.
	/// </summary>
	/// <param name="resultWriter">QueryResultWriter to write to.</param>
	/// <returns>An error if the query could not be executed, typically an exception wrapped in a DataAdapterMethodError.</returns>
	[DataAccessApi]
	public delegate DataAdapterMethodError QueryMaterializationExecutor(QueryResultWriter resultWriter);
}
