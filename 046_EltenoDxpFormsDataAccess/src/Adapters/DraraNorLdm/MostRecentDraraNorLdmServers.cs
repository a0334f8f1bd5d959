using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters.DraraNorLdm;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Access.Adapters.DraraNorLdm
{
	/// <summary>
	/// The DraraNor LDM servers the user connected to last, most recent first, with the settings
	/// used for each, so the connection dialog can offer them again.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class MostRecentDraraNorLdmServers : CustomPreference
	{
		/// <summary>
		/// The list keeps at most eight servers; older ones drop off the end.
		/// </summary>
		private const int MaxItemCount = 8;

		private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

		public MostRecentDraraNorLdmServers()
		{
			this.mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>("MostRecentDraraNorLdmServers", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentServer>()));
		}

		public override string Category => "Adapters";

		public override string SubCategory => "MostRecentDraraNorLdmServers";

		/// <summary>
		/// Server names in most-recent-first order.
		/// </summary>
		public IList<string> MostRecentServers => this.mostRecentlyUsed.Value.Select(x => x.Server).ToList();

		/// <summary>
		/// Returns the stored entry of the server, matched ignoring case, or null.
		/// </summary>
		public RecentServer GetMostRecentServer(string server) =>
			this.mostRecentlyUsed.Value.FirstOrDefault(x => string.Equals(x.Server, server, StringComparison.OrdinalIgnoreCase));

		/// <summary>
		/// Puts the builder's server first with its settings, drops an older entry of the same
		/// server (ignoring case) and keeps the eight newest.
		/// </summary>
		public void AddUsed(DraraNorLdmAdapterBuilder builder)
		{
			var newItem = new RecentServer
			{
				Server = builder.Server,
				AuthenticationType = builder.AuthenticationMethod.Name,
				UseTls = builder.TlsMode == DraraNorLdmTlsMode.Enable,
				UseCompression = builder.UseCompression
			};
			IEnumerable<RecentServer> items = new[] { newItem }.Concat(this.mostRecentlyUsed.Value.Where(x => !string.Equals(x.Server, builder.Server, StringComparison.OrdinalIgnoreCase)));
			this.mostRecentlyUsed.Value = items.Take(MaxItemCount).ToList();
		}

		[Serializable]
		[PersistenceVersion(1, 0)]
		internal class RecentServer
		{
			private string server;
			private string authenticationType;
			private bool useTls;
			private bool useCompression;

			public string Server { get => server; set => server = value; }
			public string AuthenticationType { get => authenticationType; set => authenticationType = value; }
			public bool UseTls { get => useTls; set => useTls = value; }
			public bool UseCompression { get => useCompression; set => useCompression = value; }
		}
	}
}
