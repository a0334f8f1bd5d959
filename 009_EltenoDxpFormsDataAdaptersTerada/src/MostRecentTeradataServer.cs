/*
 * Keeps a list of the last Teradata connection settings, newest first, stored as a server-scoped
 * user-group preference. AddUsed snapshots a connection, puts it at the front, drops any older
 * entry for the same data source ignoring case, and keeps at most eight. GetMostRecentOnServer
 * finds a stored entry by data source and rebuilds connection information from it.
 * MostRecentServers lists the stored data source names in the same order.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.Teradata {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.Teradata;
	using Elteno.Dxp.Application.Extension;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.Preferences;


	[PersistenceVersion(3, 0)]
	internal sealed class MostRecentTeradataServer : CustomPreference {

		/// <summary>
		/// AddUsed trims the list to this many entries after it puts the new one first, so the
		/// oldest entries are dropped.
		/// </summary>
		private const int MaxItemCount = 8;

		private const string SubCategoryName = "RecentTeradataServer";

		/// <summary>
		/// AddUsed keeps each data source in this list at most once, ignoring case.
		/// </summary>
		private readonly PreferenceProperty<IList<RecentTeradataServer>> mostRecentlyUsed;

		public MostRecentTeradataServer() {
			// The list is registered under the sub-category name and defaults to an empty list.
			this.mostRecentlyUsed = base.AddPreference(new PreferenceProperty<IList<RecentTeradataServer>>(SubCategoryName, "1.2", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, new List<RecentTeradataServer>()));
		}

		public override string Category {
			get { return "Adapters"; }
		}

		public override string SubCategory {
			get { return SubCategoryName; }
		}

		public IList<string> MostRecentServers {
			// The names keep the stored order, so index 0 is the most recently used server. A new
			// list is built on each read.
			get { return this.mostRecentlyUsed.Value.Select(m => m.DataSource).ToList(); }
		}

		/// <summary>
		/// The new entry replaces the stored list rather than changing it in place.
		/// </summary>
		public void AddUsed(TeradataConnectionInformation connectionInfomation) {
			IEnumerable<RecentTeradataServer> mostRecentTeradataServers = this.mostRecentlyUsed.Value;
			var mostRecentTeradataServer1 = new RecentTeradataServer {
				DataSource = connectionInfomation.DataSource,
				AuthenticationType = connectionInfomation.AuthenticationMethod.Name,
				DatabaseName = connectionInfomation.DatabaseName,
				UseDataEncryption = connectionInfomation.UseDataEncryption,
				UseXViews = connectionInfomation.UseXViews,
				SessionCharacterSet = connectionInfomation.SessionCharacterSet,
				SessionMode = connectionInfomation.SessionMode,
				ConnectionTimeout = connectionInfomation.ConnectionTimeout,
				CommandTimeout = connectionInfomation.CommandTimeout,
				ProxyUser = connectionInfomation.ProxyUser,
				ProxyRole = connectionInfomation.ProxyRole,
				UseCurrentUserAsProxyUser = connectionInfomation.UseCurrentUserAsProxyUser
			};
			// For example, adding "B" to the list [A, b, C] removes "b" and gives [B, A, C].
			var seqeunce2 = mostRecentTeradataServers.Where(x => !x.DataSource.Equals(connectionInfomation.DataSource, StringComparison.OrdinalIgnoreCase));
			mostRecentTeradataServers = new[] { mostRecentTeradataServer1 }.Concat(seqeunce2);
			// Take runs after the new entry is put first. With eight distinct servers stored,
			// adding a ninth server drops the oldest one.
			this.mostRecentlyUsed.Value = mostRecentTeradataServers.Take(MaxItemCount).ToList();
		}

		public TeradataConnectionInformation GetMostRecentOnServer(string server) {
			// Returns null when no stored data source matches the server name, ignoring case.
			var result = this.mostRecentlyUsed.Value.FirstOrDefault(m => m.DataSource.Equals(server, StringComparison.OrdinalIgnoreCase));
			if(result == null) {
				return null;
			}

			return new TeradataConnectionInformationBuilder {
				DataSource = result.DataSource,
				AuthenticationMethod = new TeradataAuthenticationMethods().Require(result.AuthenticationType),
				DatabaseName = result.DatabaseName,
				UseDataEncryption = result.UseDataEncryption,
				UseXViews = result.UseXViews,
				SessionCharacterSet = result.SessionCharacterSet,
				SessionMode = result.SessionMode,
				ConnectionTimeout = result.ConnectionTimeout,
				CommandTimeout = result.CommandTimeout,
				ProxyUser = result.ProxyUser,
				ProxyRole = result.ProxyRole,
				UseCurrentUserAsProxyUser = result.UseCurrentUserAsProxyUser
			}.Build();
		}

		/// <summary>
		/// Holds one stored snapshot of connection settings. The authentication method is kept as
		/// its name string so that the entry can be serialized.
		/// </summary>
		[Serializable]
		[PersistenceVersion(3, 0)]
		internal class RecentTeradataServer {
			public string DataSource { get; set; }
			public string AuthenticationType { get; set; }
			public string DatabaseName { get; set; }
			public bool UseDataEncryption { get; set; }
			public bool UseXViews { get; set; }
			public string SessionCharacterSet { get; set; }
			public string SessionMode { get; set; }
			public int ConnectionTimeout { get; set; }
			public int CommandTimeout { get; set; }
			public string ProxyUser { get; set; }
			public string ProxyRole { get; set; }
			public bool UseCurrentUserAsProxyUser { get; set; }
		}
	}
}
