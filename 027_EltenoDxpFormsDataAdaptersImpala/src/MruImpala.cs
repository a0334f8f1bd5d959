using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Forms.Data.Adapters.Impala
{
	/// <summary>
	/// The most recently used Impala servers, newest first, each with the authentication mode and
	/// database last used on it.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class MruImpala : CustomPreference
	{
		private const int MaxItemCount = 8;

		private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

		public MruImpala()
		{
			mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>("MostRecentImpalas", "1.0", PreferencePersistenceScope.Server,
				PreferenceUsage.SingleUser, new List<RecentServer>()));
		}

		public override string Category => "Adapters";

		public override string SubCategory => "MostRecentImpalas";

		/// <summary>
		/// Returns a fresh list of the servers, newest first.
		/// </summary>
		public IList<string> MostRecentServers => (from x in mostRecentlyUsed.Value select x.DataSource).ToList();

		/// <summary>
		/// Puts the server first, replacing its earlier entry (compared case-insensitively), and keeps
		/// at most eight servers.
		/// </summary>
		public void AddUsed(string dataSource, string authenticationMode, string database)
		{
			var latest = new RecentServer { DataSource = dataSource, AuthenticationMode = authenticationMode, Database = database };
			var rest = mostRecentlyUsed.Value.Where(x => !x.DataSource.Equals(dataSource, StringComparison.OrdinalIgnoreCase));
			mostRecentlyUsed.Value = new[] { latest }.Concat(rest).Take(MaxItemCount).ToList();
		}

		/// <summary>
		/// Returns the database last used on the server, or null when the server has no entry.
		/// </summary>
		public string GetMostRecentDatabaseOnServer(string server)
		{
			var found = mostRecentlyUsed.Value.FirstOrDefault(x => x.DataSource.Equals(server, StringComparison.OrdinalIgnoreCase));
			return found?.Database;
		}

		[PersistenceVersion(1, 0)]
		[Serializable]
		internal class RecentServer
		{
			public string DataSource { get; set; }

			public string AuthenticationMode { get; set; }

			public string Database { get; set; }
		}
	}
}
