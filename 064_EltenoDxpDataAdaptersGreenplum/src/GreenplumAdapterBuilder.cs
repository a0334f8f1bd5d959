/*
 * Mutable counterpart of GreenplumAdapter. LoadCore copies an existing adapter's settings into
 * these properties, a caller edits them, and BuildCore creates a new immutable adapter from them,
 * with Database and DataSource taken from the base builder.
 */
using Elteno.Dxp.Data.Access;
using SR = Elteno.Dxp.Data.Adapters.Greenplum.Properties.Resources;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;

namespace Elteno.Dxp.Data.Adapters.Greenplum
{
	internal class GreenplumAdapterBuilder : PostgreSqlBaseAdapterBuilder
	{
		public bool FetchTswtzAsTimestamp { get; set; }

		public bool FetchTwfsAsTime { get; set; }

        public bool ConnectionReset { get; set; }
		
		public int ConnectionRetryCount { get; set; }
		
		public int ConnectionRetryDelay { get; set; }
		
		public string AlternateServers { get; set; }
		
		public bool LoadBalancing { get; set; }
		
		public int LoadBalanceTimeout { get; set; }

        public int IanaAppCodePage { get; set; }
		
		/// <summary>
		/// These map to the adapter's ConnectionTimeout and CommandTimeout; if never set they stay
		/// 0 and are passed on as 0.
		/// </summary>
		public int LoginTimeout { get; set; }
		
		public int QueryTimeout { get; set; }

		protected override DataAdapter BuildCore()
		{
			// The argument order must match the adapter constructor; neighbouring parameters share
			// types, so a swap would still compile.
			return new GreenplumAdapter(Database, DataSource,
				FetchTswtzAsTimestamp, FetchTwfsAsTime,
				ConnectionReset, ConnectionRetryCount,
				ConnectionRetryDelay, AlternateServers,
				LoadBalancing, LoadBalanceTimeout,
                IanaAppCodePage, LoginTimeout, QueryTimeout);
		}

		protected override void LoadCore(DataAdapter adapter)
		{
			base.LoadCore(adapter);
			// The cast throws InvalidCastException for any other adapter type; base.LoadCore runs
			// first so the shared settings are loaded too.
			GreenplumAdapter greenplumAdapter = (GreenplumAdapter)adapter;
			FetchTswtzAsTimestamp = greenplumAdapter.FetchTswtzAsTimestamp;
			FetchTwfsAsTime = greenplumAdapter.FetchTwfsAsTime;
			ConnectionReset = greenplumAdapter.ConnectionReset;
			ConnectionRetryCount = greenplumAdapter.ConnectionRetryCount;
			ConnectionRetryDelay = greenplumAdapter.ConnectionRetryDelay;
			AlternateServers = greenplumAdapter.AlternateServers;
			LoadBalancing = greenplumAdapter.LoadBalancing;
			LoadBalanceTimeout = greenplumAdapter.LoadBalanceTimeout;
			IanaAppCodePage = greenplumAdapter.IanaAppCodePage;
			LoginTimeout = greenplumAdapter.ConnectionTimeout;
			QueryTimeout = greenplumAdapter.CommandTimeout;
		}
	}
}
