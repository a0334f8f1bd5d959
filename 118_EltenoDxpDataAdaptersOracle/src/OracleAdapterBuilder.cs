/*
 * Mutable builder for OracleAdapter that flattens both settings kinds into one set of properties.
 * LoadSettings copies an existing settings object into the properties. BuildTypedCore goes the
 * other way, using UseConnectDescriptor to choose which settings class to construct and ignoring
 * the properties that belong to the other kind. The constructor loads default settings, so a fresh
 * builder starts with an empty server, port 1521, service "orcl" and SID mode.
 */
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Oracle
{
	internal sealed class OracleAdapterBuilder : DataAdapterBuilder<OracleAdapter>
	{
		public OracleAdapterBuilder()
		{
			LoadSettings(new DefaultConnectionSettings());
		}

		
		public bool UseConnectDescriptor { get; set; }
		public string ConnectDescriptor { get; set; }
		public string Server { get; set; }
		public string Service { get; set; }
		public int Port { get; set; }
		public bool UseSid { get; set; }
		public bool UseDatabase { get; set; }
		public int ConnectionLifetime { get; set; }
		public bool HAEvents { get; set; }
		public bool LoadBalancing { get; set; }
		public bool StatementCachePurge { get; set; }
		public int StatementCacheSize { get; set; }
		public string ProxyUserId { get; set; }
		public string ProxyPassword { get; set; }
		public int ConnectionTimeout { get; set; }
		public int CommandTimeout { get; set; }
		public long FetchSize { get; set; }

		
		protected override OracleAdapter BuildTypedCore()
		{
			OracleConnectionSettings connectionSettings;

			if (UseConnectDescriptor)
			{
				connectionSettings = new ConnectDescriptorConnectionSettings(
					ConnectDescriptor,
					// Common settings
					UseDatabase,
					ConnectionLifetime, HAEvents, LoadBalancing, StatementCachePurge, StatementCacheSize, ProxyUserId, ProxyPassword, ConnectionTimeout, CommandTimeout, FetchSize);
			}
			else
			{
				connectionSettings = new DefaultConnectionSettings(
					Server, Port, Service, UseSid,
					// Common settings
					UseDatabase,
					ConnectionLifetime, HAEvents, LoadBalancing, StatementCachePurge, StatementCacheSize, ProxyUserId, ProxyPassword, ConnectionTimeout, CommandTimeout, FetchSize);
			}

			return new OracleAdapter(connectionSettings);
		}

		
		protected override void LoadCore(OracleAdapter oracleAdapter)
		{
			LoadSettings(oracleAdapter.Settings);
		}

	
		/// <summary>
		/// Properties of the kind not being loaded are not cleared. Loading descriptor settings
		/// leaves the previous Server, Port, Service and UseSid in place, and they are used again
		/// if UseConnectDescriptor is later set to false before building.
		/// </summary>
		private void LoadSettings(OracleConnectionSettings settings)
		{
			switch (settings)
			{
				case DefaultConnectionSettings defaultSettings:
					UseConnectDescriptor = false;
					Server = defaultSettings.Server;
					Service = defaultSettings.Service;
					Port = defaultSettings.Port;
					UseSid = defaultSettings.UseSid;
					break;
				
				case ConnectDescriptorConnectionSettings connectDescriptorSettings:
					UseConnectDescriptor = true;
					ConnectDescriptor = connectDescriptorSettings.ConnectDescriptor;
					break;
			
				// Any other OracleConnectionSettings subclass throws here, before the common
				// settings are copied, leaving the kind-specific properties unchanged.
				default:
					throw new System.NotImplementedException("Unrecognized connection setting type: " + settings.GetType().Name);
			}
			
			// Common settings
			UseDatabase = settings.UseDatabase;
			// Common settings are copied for both kinds, after the switch has set the
			// kind-specific ones.
			ConnectionLifetime = settings.ConnectionLifetime;
			HAEvents = settings.HAEvents;
			LoadBalancing = settings.LoadBalancing;
			StatementCachePurge = settings.StatementCachePurge;
			StatementCacheSize = settings.StatementCacheSize;
			ProxyUserId = settings.ProxyUserId;
			ProxyPassword = settings.ProxyPassword;
			ConnectionTimeout = settings.ConnectionTimeout;
			CommandTimeout = settings.CommandTimeout;
			FetchSize = settings.FetchSize;
		}
	}
}
