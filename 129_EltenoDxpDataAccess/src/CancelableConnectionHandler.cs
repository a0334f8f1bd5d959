using System.Threading;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Represents a method that will use a DataAdapterConnection.
	/// </summary>
	[DataAccessApi]
	public delegate void CancelableConnectionHandler<in TConnection>(TConnection connection, CancellationToken cancellationToken);
}
