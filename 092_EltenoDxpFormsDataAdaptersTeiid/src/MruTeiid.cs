/*
 * Keeps a persisted list of recently used Teiid server entries, newest first and capped in size,
 * and answers per-server lookups from it. AddUsed replaces the whole list value on the preference
 * property instead of changing it in place. The lookup methods match server names ignoring case
 * and use the first match, returning null or a default when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.Teiid
{
	[PersistenceVersion(1, 0)]
	internal sealed class MruTeiid : CustomPreference
	{
		/// <summary>
		/// Cap applied in AddUsed; with 8 entries and a new server, the oldest entry is dropped.
		/// </summary>
		private const int MaxItemCount = 8;

		private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

		public MruTeiid()
		{
			mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>(nameof(MruTeiid), "1.0", default(PreferencePersistenceScope), default(PreferenceUsage), new List<RecentServer>()));
		}

		[PersistenceVersion(1, 0)]
		[Serializable]
		internal class RecentServer
		{
			public bool IntegratedMode { get; set; }

			public string Server { get; set; }

			/// <summary>
			/// Built anew on each read by splitting on commas, so "a,b" yields ["a","b"]; changes
			/// to the returned list are not stored.
			/// </summary>
			public List<string> Databases => DatabaseString.Split(',').ToList();

			public string DatabaseString { get; set; }

			public string SslMode { get; set; }
		}

		public override string Category => "Adapters";

		public IList<string> MostRecentServers => mostRecentlyUsed.Value.Select(x => x.Server).ToList();

		public IList<RecentServer> MostRecentServerEntry => mostRecentlyUsed.Value;

		public override string SubCategory => "MostRecentTeiid";

		public void AddUsed(string server, RecentServer newRecentServer)
		{
			var mruBefore = mostRecentlyUsed.Value;
			// Matching uses the server argument, not newRecentServer.Server, and ignores case, so
			// "Host" removes an older "host" entry.
			var sameServerRemoved = mruBefore.Where(x => !x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			var updatedMru = new[] { newRecentServer }.Concat(sameServerRemoved);
			mostRecentlyUsed.Value = updatedMru.Take(MaxItemCount).ToList();
		}

		public List<string> GetMostRecentDatabaseOnServer(string server)
		{
			return mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase))?.Databases;
		}

		public bool? UseIntegratedModeOnServer(string server)
		{
			return mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase))?.IntegratedMode;
		}

		public SslMode GetMostRecentSslMode(string server)
		{
			// Falls back to the default SslMode when no entry matches or its stored text does not
			// parse as an SslMode value.
			return mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase)) != null && System.Enum.TryParse(mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase)).SslMode, out SslMode result) ? result : default(SslMode);
		}

		public RecentServer GetMostRecent(string server)
		{
			return mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
		}
	}
}
