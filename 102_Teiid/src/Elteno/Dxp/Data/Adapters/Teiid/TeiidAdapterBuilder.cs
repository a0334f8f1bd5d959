/*
 * A mutable builder that holds settings for a TeiidAdapter: BuildCore creates an adapter from its
 * properties, and LoadCore copies an existing adapter's values back, including both timeouts.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.Teiid
{
	internal sealed class TeiidAdapterBuilder : PostgreSqlBaseAdapterBuilder
	{
		public int ConnectionTimeout { get; set; }

		public int CommandTimeout { get; set; }

		protected override DataAdapter BuildCore()
		{
			return new TeiidAdapter(Database, DataSource, SslMode, SslRootCert, ConnectionTimeout, CommandTimeout);
		}

		protected override void LoadCore(DataAdapter adapter)
		{
			base.LoadCore(adapter);
			// The cast throws InvalidCastException if this is given any adapter other than a
			// TeiidAdapter.
			var teiidAdapter = (TeiidAdapter)adapter;
			ConnectionTimeout = teiidAdapter.ConnectionTimeout;
			CommandTimeout = teiidAdapter.CommandTimeout;
		}
	}
}
