using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Forms.Data.Adapters.ClouderaHive
{
    /// <summary>
    /// The most recently used Cloudera Hive servers, newest first, each with the database,
    /// authentication method and Kerberos settings last used on it (no password).
    /// </summary>
    [PersistenceVersion(1, 0)]
    internal sealed class MruClouderaHive : CustomPreference
    {
        private const int MaxItemCount = 8;

        private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

        public MruClouderaHive()
        {
            mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>("MostRecentClouderaHives", "1.0", PreferencePersistenceScope.Server,
                PreferenceUsage.SingleUser, new List<RecentServer>()));
        }

        public override string Category => "Adapters";

        public override string SubCategory => "MostRecentClouderaHives";

        /// <summary>
        /// Returns a fresh list of the servers, newest first.
        /// </summary>
        public IList<string> MostRecentServers => (from x in mostRecentlyUsed.Value select x.Server).ToList();

        /// <summary>
        /// Puts the entry first, replacing the earlier entry of its server (compared
        /// case-insensitively), and keeps at most eight servers.
        /// </summary>
        public void AddMostRecent(RecentServer latest)
        {
            var rest = mostRecentlyUsed.Value.Where(x => !x.Server.Equals(latest.Server, StringComparison.OrdinalIgnoreCase));
            mostRecentlyUsed.Value = new[] { latest }.Concat(rest).Take(MaxItemCount).ToList();
        }

        /// <summary>
        /// Returns the newest entry, or null when there is none.
        /// </summary>
        public RecentServer GetMostRecent()
        {
            return mostRecentlyUsed.Value.FirstOrDefault();
        }

        /// <summary>
        /// Returns the entry of the server, or null when the server has none.
        /// </summary>
        public RecentServer GetMostRecent(string server)
        {
            return mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
        }

        [PersistenceVersion(1, 0)]
        [Serializable]
        internal class RecentServer
        {
            public string Server { get; set; }

            public string Database { get; set; }

            public string AuthenticationMode { get; set; }

            public string KrbHostFQDN { get; set; }

            public string KbrRealm { get; set; }

            public string KrbServiceName { get; set; }
        }
    }
}
