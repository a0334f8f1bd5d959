namespace Elteno.Dxp.Forms.Data.Adapters.Oracle
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.Preferences;

	/// <summary>
	/// The Oracle servers (or connect descriptors) the user connected to most recently, newest
	/// first, with how each was reached, so the connection dialog can offer them again.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class MostRecentOracleServers : CustomPreference
	{
		private const int MaxItemCount = 8;

		private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

		public MostRecentOracleServers()
		{
			this.mostRecentlyUsed = AddPreference(
				new PreferenceProperty<IList<RecentServer>>("MostRecentOracleServers", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentServer>()));
		}

		public override string Category => "Adapters";

		public override string SubCategory => "MostRecentOracleServers";

		/// <summary>Gets the recent entries, newest first.</summary>
		public IList<RecentServer> MostRecentServers => mostRecentlyUsed.Value.ToList();

		/// <summary>Records a connection through a connect descriptor.</summary>
		public void AddUsed(string connectDescriptor, bool integratedMode)
		{
			Add(new RecentServer { UseConnectDescriptor = true, ConnectDescriptor = connectDescriptor, IntegratedMode = integratedMode },
				x => x.UseConnectDescriptor && string.Equals(x.ConnectDescriptor, connectDescriptor, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Records a connection to a server and port, through a SID or a service name.</summary>
		public void AddUsed(string server, bool integratedMode, string service, int port, bool useSid)
		{
			Add(new RecentServer { Server = server, IntegratedMode = integratedMode, Service = service, Port = port, UseSid = useSid },
				x => !x.UseConnectDescriptor && IsServer(x, server, port));
		}

		/// <summary>Gives the recent entry for the server and port (the name ignoring case), or null.</summary>
		public RecentServer GetRecentServer(string server, int port) =>
			mostRecentlyUsed.Value.FirstOrDefault(x => !x.UseConnectDescriptor && IsServer(x, server, port));

		private static bool IsServer(RecentServer recentServer, string server, int port) =>
			string.Equals(recentServer.Server, server, StringComparison.OrdinalIgnoreCase) && recentServer.Port == port;

		/// <summary>Puts the entry first, drops the older entry it replaces and keeps the eight newest.</summary>
		private void Add(RecentServer newItem, Func<RecentServer, bool> replaces)
		{
			mostRecentlyUsed.Value = new[] { newItem }.Concat(mostRecentlyUsed.Value.Where(x => !replaces(x))).Take(MaxItemCount).ToList();
		}

		/// <summary>One recent connection.</summary>
		[Serializable]
		[PersistenceVersion(1, 0)]
		internal class RecentServer
		{
			public bool UseConnectDescriptor { get; set; }
			public string ConnectDescriptor { get; set; }
			public string Server { get; set; }
			public int Port { get; set; }
			public string Service { get; set; }
			public bool UseSid { get; set; }
			public bool IntegratedMode { get; set; }
		}
	}
}
