using System.Collections.Generic;
using DraraNor.LiveView.API;
using DraraNor.SB.Client;


namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm {
	// This serves as a nice wrapper around a client, which saves a bunch of noisy delegates from appearing everywhere in the code.
	internal interface IDraraNorLdmConnection : System.IDisposable {
		/// <summary>
		/// Wraps the client so callers avoid passing many delegates around.
		/// </summary>
		void TestConnection();
		/// <summary>
		/// Temporary connection errors are reported through the callback instead of ending the
		/// query.
		/// </summary>
		IDraraNorLdmQuery ExecuteQuery(QueryConfig queryConfig, EventBasedQueryResult result, System.Action<DataAdapterMethodError> onTemporaryConnectError);

		IEnumerable<ITable> ListTables(bool includeSysTables);
	}
}
