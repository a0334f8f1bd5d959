/*
 * Keeps a most-recently-used list of server connection settings as a local preference. The two
 * sealed classes differ only in the key they pass to the shared base, which registers one
 * list-valued preference under that key. Adding an entry moves it to the front, drops same-named
 * servers and trims the list; lookups read that same list.
 */
using Elteno.Dxp.Framework.Preferences;
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Extension;

namespace Elteno.Dxp.Forms.Data.Adapters.SparkSql
{
    [PersistenceVersion(1,1)]
    sealed class MruSparkSql : MruSparkSqlBase
    {
        public MruSparkSql():base("MostRecentSparkSql")
        {
            
        }
    }

    [PersistenceVersion(1, 1)]
    sealed class MruSnappyData : MruSparkSqlBase
    {
        public MruSnappyData() : base("MostRecentSnappyData")
        {

        }
    }

    /// <summary>
    /// The name passed in is both the preference key and the SubCategory, so each subclass keeps
    /// its own separate list.
    /// </summary>
    abstract class MruSparkSqlBase : CustomPreference
    {
        [PersistenceVersion(1, 3)]
        [Serializable]
        internal class RecentServer
        {
            public string Server { get; set; }
            public string Database { get; set; }
            public string AuthenticationMode { get; set; }
            public string KrbHostFQDN { get; set; }
            public string KbrRealm { get; set; }
            public string KrbServiceName { get; set; }
            public bool AllowNameMismatch { get; set; }
            public string HttpPath { get; set; }
            public string Catalog { get; set; }
            public int ConnectionTimeout { get; set; }
            public int CommandTimeout { get; set; }
            public string TransportType { get; set; }
            public bool UseSsl { get; set; }
            public bool AllowSelfSignedServerCertificate { get; set; }
        }

        public override string Category => "Adapters";

        private const int MaxItemCount = 8;

        private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;
        private readonly string name;

        protected MruSparkSqlBase(string name)
        {
            this.name = name;
            // The default is an empty list, so the lookups below return null rather than throw
            // before anything is stored.
            mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>(name, "1.1", PreferencePersistenceScope.Local, PreferenceUsage.ReadOnly, new List<RecentServer>()));
        }

        public IEnumerable<string> MostRecentServers => mostRecentlyUsed.Value.Select(x => x.Server).ToList();

        public override string SubCategory => name;

        public void AddMostRecent(RecentServer newEntry)
        {
            IEnumerable<RecentServer> l = mostRecentlyUsed.Value;
            // Servers are matched ignoring case, so re-adding "Host1" replaces a stored "HOST1"
            // instead of duplicating it.
            l = l.Where(x => !x.Server.Equals(newEntry.Server, StringComparison.OrdinalIgnoreCase));
            // Example: with the stored list [A, B, C], adding b gives [b, A, C].
            l = new[] { newEntry }.Concat(l);

            // With eight entries stored and a new server added, Take drops the last (oldest)
            // entry.
            mostRecentlyUsed.Value = l.Take(MaxItemCount).ToList();
        }

        /// <summary>
        /// Returns null when no stored server matches.
        /// </summary>
        public RecentServer GetMostRecent(string server)
        {
            return mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Returns the newest entry, or null when the list is empty.
        /// </summary>
        public RecentServer GetMostRecent()
        {
            return mostRecentlyUsed.Value.FirstOrDefault();
        }
    }
}
