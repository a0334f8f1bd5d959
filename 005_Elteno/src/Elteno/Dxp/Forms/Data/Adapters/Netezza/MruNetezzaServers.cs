/*
 * Keeps a per-user preference listing up to eight recently used Netezza servers, each with the
 * database and port last used on it. AddUsed moves a server to the front of the list, and
 * GetMostRecentDatabaseOnServer finds a server's entry again. MostRecentServersWithPorts turns the
 * list into "server:port" strings for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.Netezza
{
	[PersistenceVersion(1, 0)]
	internal sealed class MruNetezzaServers : CustomPreference
	{
		private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;
		private const int MaxItemCount = 8;

		public MruNetezzaServers()
		{
			// The list starts empty and is stored under the key "MostRecentNetezza" with version
			// "1.0". It is saved with server scope and single-user usage.
			mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>("MostRecentNetezza", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentServer>()));
		}

		public override string Category
		{
			get { return "Adapters"; }
		}

		public IList<string> MostRecentServersWithPorts
		{
			get
			{
				// Builds display strings such as "host:1234" in list order, most recent first.
				return mostRecentlyUsed.Value.Select(x => x.Server + ":" + x.Port).ToList();
			}
		}

		[PersistenceVersion(1, 0)]
		[Serializable]
		internal class RecentServer
		{

			public string Database { get; set; }

			public string Server { get; set; }

			public string Port { get; set; }

		}

		public override string SubCategory
		{
			get { return "MostRecentNetezza"; }
		}

		public void AddUsed(string server, string database, string port)
		{
			// Puts the new entry first, then the old entries whose server differs, ignoring case.
			// With the list [A, B, C], adding "b" gives [b, A, C]. The earlier B entry is dropped
			// even if its port or database differed.
			var newList = new[] { new RecentServer { Server = server, Database = database, Port = port } }.Concat(mostRecentlyUsed.Value.Where(x => !x.Server.Equals(server, StringComparison.OrdinalIgnoreCase)));
			// Cuts the list to MaxItemCount, so the ninth and later entries are discarded.
			mostRecentlyUsed.Value = newList.Take(MaxItemCount).ToList();
		}

		public RecentServer GetMostRecentDatabaseOnServer(string server)
		{
			// Matches on server name only, ignoring case and port. It returns the most recent
			// entry for that server, or null when there is none.
			var resultRecentServer = mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			if (resultRecentServer == null)
			{
				return null;
			}
			return resultRecentServer;
		}
	}
}
