/*
 * Keeps a most-recently-used list of data source and database pairs as a server-scoped,
 * single-user preference, ordered newest first. AddUsed puts the given source at the head, removes
 * any older entry for it and trims the list to MaxItemCount. The lookup methods return the first
 * entry whose source matches, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.PivotalHd
{
    [PersistenceVersion(1, 0)]
    internal sealed class MruPivotalHd : CustomPreference
    {
        private const string MostRecentServersKey = "MostRecentPivotalHDs";

        private const string PreferenceVersion = "1.0";

        private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

        public MruPivotalHd()
        {
            // The list starts empty. The same key also serves as SubCategory, so renaming it
            // changes both.
            mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>(
                MostRecentServersKey, PreferenceVersion, PreferencePersistenceScope.Server,
                PreferenceUsage.SingleUser, new List<RecentServer>()));
        }

        [PersistenceVersion(1, 0)]
        [Serializable]
        internal class RecentServer
        {
            public string Database { get; set; }

            public string DataSource { get; set; }
        }

        #region CustomPreference overrides

        public override string Category
        {
            get { return "Adapters"; }
        }

        public override string SubCategory
        {
            get { return MostRecentServersKey; }
        }

        #endregion

        public IList<string> MostRecentServers
        {
            get
            {
                // ToList builds a new list of sources in stored order, so callers that edit it
                // leave the preference unchanged.
                return mostRecentlyUsed.Value
                    .Select(x => x.DataSource).ToList();
            }
        }
        
        private const int MaxItemCount = 8;

        public string GetMostRecentDatabaseOnServer(string server)
        {
            var mru = mostRecentlyUsed.Value
                .FirstOrDefault(
                    x => x.DataSource.Equals(server, StringComparison.OrdinalIgnoreCase));
            if (mru == null)
            {
                return null;
            }

            return mru.Database;
        }

        public void AddUsed(string dataSource, string database)
        {
            IEnumerable<RecentServer> servers = mostRecentlyUsed.Value;
            var newMruServer =
                new RecentServer
                    {
                        DataSource = dataSource,
                        Database = database
                    };

            // Removing any existing entry for the same source, ignoring case, keeps each source at
            // most once. For example, the list [B, A] followed by AddUsed("a", db) becomes [a, B].
            var result =
                servers.Where(
                    x =>
                    x.DataSource.Equals(dataSource, StringComparison.OrdinalIgnoreCase) == false);

            servers = new[] {newMruServer}.Concat(result);

            // ToList runs the lazy query before the old list is replaced. If eight entries are
            // already stored, adding a new source drops the last one.
            mostRecentlyUsed.Value = servers.Take(MaxItemCount).ToList();
        }

        internal RecentServer GetMostRecent(string server)
        {
            return
                mostRecentlyUsed.Value.FirstOrDefault(
                    x => x.DataSource.Equals(server, StringComparison.OrdinalIgnoreCase));
        }
    }
}
