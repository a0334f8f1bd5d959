using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Data.Access {

	/// <summary>
	/// Represents a method that will use a DataAdapterConnection.
	/// </summary>
	/// <typeparam name="TConnection">TConnection</typeparam>
	/// <param name="connection">connection</param>
	[DataAccessApi]
	public delegate void ConnectionHandler<in TConnection>(TConnection connection);
}
