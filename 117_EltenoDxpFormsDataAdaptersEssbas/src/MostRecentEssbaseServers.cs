namespace Elteno.Dxp.Forms.Data.Adapters.Essbase
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.Preferences;

	/// <summary>
	/// The Essbase connections used most recently, newest first, one entry a server and user:
	/// the connection dialog offers their servers and suggests the application, database and
	/// alias table last chosen on a server.
	/// </summary>
	[PersistenceVersion(1, 0)]
	internal sealed class MostRecentEssbaseServers : CustomPreference
	{
		/// <summary>
		/// The list keeps at most eight entries; older ones drop off the end.
		/// </summary>
		private const int MaxItemCount = 8;

		private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

		public MostRecentEssbaseServers()
		{
			this.mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>("MostRecentEssbaseServers", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentServer>()));
		}

		/// <summary>
		/// The server names, newest first, each once.
		/// </summary>
		public IEnumerable<string> MostRecentServers => this.mostRecentlyUsed.Value.Select(x => x.ServerName).Distinct(StringComparer.OrdinalIgnoreCase);

		public override string Category
		{
			get { return "Adapters"; }
		}

		public override string SubCategory
		{
			get { return "MostRecentEssbaseServers"; }
		}

		/// <summary>
		/// Returns the newest entry for the server (ignoring case) and user name, and, when they are
		/// given, for the application and database too; null when there is none.
		/// </summary>
		public RecentServer GetMostRecentlyUsed(string server, string username, string applicationName = null, string databaseName = null)
		{
			return this.mostRecentlyUsed.Value.FirstOrDefault(x => x.ServerName.Equals(server, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(x.Username ?? string.Empty, username ?? string.Empty, StringComparison.Ordinal)
				&& (applicationName == null || x.ApplicationName.Equals(applicationName, StringComparison.Ordinal))
				&& (databaseName == null || x.DatabaseName.Equals(databaseName, StringComparison.Ordinal)));
		}

		/// <summary>
		/// Puts the entry first: an entry for the same server and user is dropped, and the list is
		/// cut to <see cref="MaxItemCount"/>.
		/// </summary>
		public void AddUsed(string server, string username, bool integratedSecurity, string applicationName, string databaseName, string aliasTableName, bool useBothMemberNameAndAliasInDisplayName)
		{
			var newEntry = new RecentServer(server, integratedSecurity ? null : username, applicationName, databaseName, aliasTableName, useBothMemberNameAndAliasInDisplayName);
			var rest = this.mostRecentlyUsed.Value.Where(x => !x.IsSameServerAndUser(newEntry));
			this.mostRecentlyUsed.Value = new[] { newEntry }.Concat(rest).Take(MaxItemCount).ToList();
		}

		[Serializable]
		[PersistenceVersion(1, 0)]
		internal class RecentServer
		{
			public RecentServer(string serverName, string username, string applicationName, string databaseName, string aliasTableName, bool useBothMemberNameAndAliasInDisplayName)
			{
				this.ServerName = serverName ?? string.Empty;
				this.Username = username;
				this.ApplicationName = applicationName ?? string.Empty;
				this.DatabaseName = databaseName ?? string.Empty;
				this.AliasTableName = aliasTableName ?? string.Empty;
				this.UseBothMemberNameAndAliasInDisplayName = useBothMemberNameAndAliasInDisplayName;
			}

			public string ServerName { get; private set; }

			/// <summary>
			/// A null user name stands for integrated security.
			/// </summary>
			public string Username { get; private set; }

			public bool IsIntegratedSecurity => Username == null;

			public string ApplicationName { get; private set; }

			public string DatabaseName { get; private set; }

			public string AliasTableName { get; private set; }

			public bool UseBothMemberNameAndAliasInDisplayName { get; private set; }

			public override string ToString()
			{
				return ServerName;
			}

			public bool IsSameServerAndUser(RecentServer other)
			{
				return this.ServerName.Equals(other.ServerName, StringComparison.OrdinalIgnoreCase) && string.Equals(this.Username, other.Username, StringComparison.Ordinal);
			}
		}
	}
}
