using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	/// <summary>
	/// Data holder for query information.
	/// </summary>
	internal sealed class MdxQuery
	{
		#region Constructors
		/// <summary>
		/// Constructs a new <see cref="MdxQuery"/> instance.
		/// </summary>
		/// <param name="queryHandle">Query handle.</param>
		/// <param name="connectionId">Connection id.</param>
		/// <param name="client"><see cref="EssbaseClient"/> containing this instance.</param>
		internal MdxQuery(long queryHandle, string connectionId, EssbaseClient client)
		{
			// The values are set once here; the private setters keep them fixed for the life of
			// the query after construction.
			QueryHandle = queryHandle;
			ConnectionId = connectionId;
			Client = client;
		}

		#endregion

		#region Properties
		/// <summary>
		/// Gets the query handle.
		/// </summary>
		internal long QueryHandle { get; private set; }

		/// <summary>
		/// Gets the connection id.
		/// </summary>
		internal string ConnectionId { get; private set; }

		/// <summary>
		/// Gets the <see cref="EssbaseClient"/> containing this instance.
		/// </summary>
		internal EssbaseClient Client { get; private set; }
		#endregion
	}
}
