/*
 * Stores a per-user, machine-local list of recently used MySQL servers with the connection
 * settings chosen for each, newest first and capped at eight entries. The constructor registers
 * the list as a preference property, and every method reads or replaces it through that property's
 * Value. AddUsed reorders and trims the list, while the lookups find an entry by server name and
 * return it or one of its settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.MySql;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.MySql
{
	[PersistenceVersion(3, 0)]
	sealed class MruMySqls : CustomPreference
	{
		/// <summary>
		/// Upper bound on stored servers; AddUsed drops the oldest entries beyond it.
		/// </summary>
		const int MaxItemCount = 8;
		readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

		public MruMySqls()
		{
			// Persisted under the key MostRecentMySqls with version 3.0, local scope and
			// single-user use; the empty default list means lookups start with no matches.
			this.mostRecentlyUsed = AddPreference<IList<RecentServer>>(new PreferenceProperty<IList<RecentServer>>("MostRecentMySqls", "3.0", PreferencePersistenceScope.Local, PreferenceUsage.SingleUser, new List<RecentServer>()));
		}

		public override string Category
		{
			get
			{
				return "Adapters";
			}
		}

		public IList<RecentServer> MostRecentServers => this.mostRecentlyUsed.Value;

		public override string SubCategory
		{
			get
			{
				return "MostRecentMySqls";
			}
		}

		/// <summary>
		/// Removes any entry whose Server matches the server argument ignoring case, puts
		/// recentServer first, keeps the first eight and assigns a new list to Value. With eight
		/// entries and db1 fifth, adding DB1 still leaves eight; with no match, the ninth entry is
		/// dropped.
		/// </summary>
		public void AddUsed(string server, RecentServer recentServer)
		{
			IEnumerable<RecentServer> existing = this.mostRecentlyUsed.Value;
			var list = existing.Where(x => !x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			existing = new[] { recentServer }.Concat(list);

			this.mostRecentlyUsed.Value = existing.Take(MaxItemCount).ToList();
		}

		/// <summary>
		/// Case-insensitive lookup that returns null when no entry matches.
		/// </summary>
		public string GetMostRecentDatabaseOnServer(string server)
		{
			var mruServer = this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			return mruServer?.Database;
		}

		/// <summary>
		/// Returns null when the server has no entry; otherwise it returns the stored method name
		/// resolved by RecentServer.
		/// </summary>
		public DataAdapterAuthenticationMethod GetAuthenticationMethod(string server)
		{
			var mruServer = this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
			return mruServer?.GetAuthenticationMode();
		}

		/// <summary>
		/// Matches server names with the default ordinal, case-sensitive comparison, unlike the
		/// lookups above, and returns null when nothing matches.
		/// </summary>
		public RecentServer GetMostRecentServer(string server)
		{
			var mruServer = this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server));
			return mruServer;
		}

		[Serializable]
		[PersistenceVersion(5, 0)]
		internal class RecentServer
		{
			public string Database { get; set; }

			public string AuthenticationMethod { get; set; }

			public string Server { get; set; }

			public bool AllowZeroDateTime { get; set; }

			public bool ConvertZeroDateTime { get; set; }
			
			public bool UsePerformanceMonitor { get; set; }
			
			public bool CacheServerProperties { get; set; }

			public string CharacterSet { get; set; }

			public int ConnectionLifetime { get; set; }

			public int ConnectionTimeout { get; set; }

			public int DefaultCommandTimeout { get; set; }

			public string System { get; set; }

			public bool UseSsl { get; set; }

			public string SslMode { get; set; }
			
			/// <summary>
			/// Converts the stored AuthenticationMethod string into a method object through
			/// MySqlAuthenticationMethods.Require.
			/// </summary>
			public DataAdapterAuthenticationMethod GetAuthenticationMode()
			{
				return new MySqlAuthenticationMethods().Require(AuthenticationMethod); 
			}
		}
	}
}
