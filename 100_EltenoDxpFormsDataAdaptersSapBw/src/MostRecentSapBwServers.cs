/*
 * Keeps a preference, scoped to the server and used by a single user, that lists up to eight
 * recently used SAP BW connections, most recent first. AddUsed builds an entry from the adapter
 * builder, drops any stored entry for the same server and puts the new one first, then trims the
 * list. The lookup methods return the database or cube name of the first entry whose server name
 * matches without regard to case, or null when none matches.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Data.Adapters.SapBw;
	using Elteno.Dxp.Framework.Preferences;
	using Elteno.Dxp.Framework.Persistence;

	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(1, 1)]
	internal sealed class MostRecentSapBwServers : CustomPreference
	{
		/// <summary>
		/// Example: with eight entries stored for other servers, the new entry goes first and Take
		/// drops the last, oldest one.
		/// </summary>
		private const int MaxItemCount = 8;

		private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

		public MostRecentSapBwServers()
		{
			this.mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>("MostRecentSapBwServers", "1.0", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentServer>()));
		}

		public IEnumerable<RecentServer> MostRecentServers => this.mostRecentlyUsed.Value;

		public override string Category
		{
			get { return "Adapters"; }
		}

		public override string SubCategory
		{
			get { return "MostRecentSapBwServers"; }
		}

		public string GetMostRecentDatabaseOnServer(string server)
		{
			// The list is kept most recent first, so FirstOrDefault yields the latest use of that
			// server.
			var match = mostRecentlyUsed.Value.FirstOrDefault(x => x.ServerName.Equals(server, StringComparison.OrdinalIgnoreCase));
			if (match != null)
			{
				return match.DatabaseName;
			}

			return null;
		}

		public string GetMostRecentCubeOnServer(string server)
		{
			var match = mostRecentlyUsed.Value.FirstOrDefault(x => x.ServerName.Equals(server, StringComparison.OrdinalIgnoreCase));
			if (match != null)
			{
                return match.CubeName;
			}

			return null;
		}

		public void AddUsed(SapBwAdapterBuilder builder, string username)
		{
			IEnumerable<RecentServer> src = mostRecentlyUsed.Value;
			var newEntry = new RecentServer(builder, username);
			// Example: stored [B, A] plus a new A gives [A(new), B]. The old A is filtered out
			// rather than duplicated.
			var rest = src.Where(x => !x.IsSameServer(newEntry));
			src = new[] { newEntry }.Concat(rest);
			// ToList materializes the lazy query, which still reads the old list, before the
			// result is stored.
			this.mostRecentlyUsed.Value = src.Take(MaxItemCount).ToList();
		}

		[Serializable]
		[PersistenceVersion(2, 0)]
		internal class RecentServer
		{
			public RecentServer(SapBwAdapterBuilder builder, string username)
			{
				// Falls back to the host address when no server name is given. ServerName is the
				// value that IsSameServer and the lookups compare.
				this.ServerName = string.IsNullOrEmpty(builder.ServerName) ? builder.HostAddress : builder.ServerName;
				this.Client = builder.Client;
				this.Group = builder.Group;
				this.SystemNumber = builder.SystemNumber;
				this.SystemId = builder.SystemId;
				this.Language = builder.Language;
				this.SncPartnerName = builder.SncPartnerName;
				this.Username = username;
				this.DatabaseName= builder.CatalogName;
				this.CubeName = builder.CubeName;
			}

			public string ServerName { get; private set; }
			public string Client { get; private set; }
			public string Group { get; private set; }
			public string SystemNumber { get; private set; }
			public string SystemId { get; private set; }
			public string Language { get; private set; }
			public string SncPartnerName { get; private set; }
			/// <summary>
			/// A null username marks integrated security; a null SystemId marks an
			/// application-server connection.
			/// </summary>
			public bool IsIntegratedSecurity => Username == null;
			public bool IsApplicationServerConnection => SystemId == null;
			public string Username { get; private set; }

			public string DatabaseName { get; private set; }
			public string CubeName { get; private set; }

			public override string ToString()
			{
				return ServerName;
			}

			public bool IsSameServer(RecentServer newEntry)
			{
				// Entries of different connection kinds never match, even when their server names
				// are equal.
				if (this.IsApplicationServerConnection != newEntry.IsApplicationServerConnection)
				{
					return false;
				}

				return this.ServerName.Equals(newEntry.ServerName, StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
