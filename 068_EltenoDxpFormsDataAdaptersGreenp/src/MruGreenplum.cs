/*
 * Keeps a stored list of up to eight recently used servers, each pairing a data source with a
 * database. AddUsed puts the given server first, drops any older entry for it and trims the list.
 * The lookups return the first case-insensitive match, which is the newest entry for that server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Forms.Data.Adapters.Greenplum {

	[PersistenceVersion(1, 0)]
	internal sealed class MruGreenplum : CustomPreference {

  		private const int MaxItemCount = 8;

		private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

  		public MruGreenplum() {
			mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>("MostRecentGreenplums", "1.0", PreferencePersistenceScope.Server, 
				PreferenceUsage.SingleUser, new List<RecentServer>()));
  		}


		public override string Category { 
			get { 
				return "Adapters"; 
			}
		}


		public IList<string> MostRecentServers {
			get { 
				return (from x in mostRecentlyUsed.Value select x.DataSource).ToList();
			}
		}

		
		public override string SubCategory {
			get { 
				return "MostRecentGreenplums"; 
			}
		}

		public void AddUsed(string dataSource, string database) {
			IEnumerable<RecentServer> most = mostRecentlyUsed.Value;
			var latest = new RecentServer { DataSource = dataSource, Database = database };
			// Matching ignores case, so "Srv" replaces an older "srv" entry and the new casing is
			// kept.
			var rest = most.Where(x => !x.DataSource.Equals(dataSource, StringComparison.OrdinalIgnoreCase));
			most = new[] { latest }.Concat(rest);
			// With eight stored entries and a new server, the list briefly holds nine and Take
			// drops the oldest.
			mostRecentlyUsed.Value = most.Take(MaxItemCount).ToList();
		}

		public string GetMostRecentDatabaseOnServer(string server) {
			var found = mostRecentlyUsed.Value.FirstOrDefault(x => x.DataSource.Equals(server, StringComparison.OrdinalIgnoreCase));
			// Null means the server has no entry.
			if(found == null) return null;
			return found.Database;
		}
		
		public RecentServer GetMostRecent(string server) {
			var found = mostRecentlyUsed.Value.FirstOrDefault(x => x.DataSource.Equals(server, StringComparison.OrdinalIgnoreCase));
			return found;
		}
		
		[PersistenceVersion(1, 0)]
		[Serializable]
		internal class RecentServer { 
			public string Database { 
				get; 
				set; 
			}
		
			public string DataSource { 
				get;
				set; 
			}
		}
	}
}
