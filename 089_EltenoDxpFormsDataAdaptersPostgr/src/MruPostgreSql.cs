/*
 * Keeps a persisted, most-recent-first list of at most eight PostgreSQL servers together with
 * their connection settings. AddUsed rebuilds the list each time a server is used. The lookup
 * methods search that list by server name, ignoring case, and return null when no entry matches.
 * Every member reads or writes the one preference property created in the constructor.
 */
using System;
using Elteno.Dxp.Framework.Persistence;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.PostgreSql
{
    [PersistenceVersion(3, 0)]
    internal sealed class MruPostgreSql : CustomPreference
    {
        /// <summary>
        /// This is the cap applied by AddUsed, so entries pushed past it fall off the end.
        /// </summary>
        private const int MaxItemCount = 8;

        private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

        public MruPostgreSql()
        {
            // The list starts empty, so lookups on a fresh preference find nothing instead of
            // failing on null.
            this.mostRecentlyUsed = base.AddPreference(new PreferenceProperty<IList<RecentServer>>("MruPostgreSql", "2.0", default(PreferencePersistenceScope), default(PreferenceUsage), new List<RecentServer>()));
        }

        public override string Category
        {
            get { return "Adapters"; }
        }

        public IList<string> MostRecentServers
        {
            get {  return this.mostRecentlyUsed.Value.Select(x => x.Server).ToList(); }
        }

        public IList<RecentServer> MostRecentServerEntry
        {
            get { return this.mostRecentlyUsed.Value; }
        }

        public override string SubCategory
        {
            get { return "MostRecentPostgres"; }
        }

        public void AddUsed(string server, RecentServer newRecentServer)
        {
            IEnumerable<RecentServer> temp = this.mostRecentlyUsed.Value;
            // Removes any entry whose name matches the server argument, ignoring case, then puts
            // the new entry first. With [A, B, C] and server "b", the result is [new, A, C].
            IEnumerable<RecentServer> temp2 = temp.Where(x => !x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
            temp = new RecentServer[] { newRecentServer }.Concat(temp2);
            // Writes back a new list truncated to the cap instead of editing the stored list in
            // place.
            this.mostRecentlyUsed.Value = temp.Take(MaxItemCount).ToList();
        }

        public void GetMostRecentDatabaseOnServer(string server, out List<string> databases)
        {
            databases = null;
            RecentServer mruServer = this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
            if (mruServer != null)
            {
                databases = mruServer.Databases;
            }
        }

        /// <summary>
        /// Returns null rather than false when the server has no entry, so callers can tell an
        /// unknown server from one saved without integrated mode.
        /// </summary>
        public bool? UseIntegratedModeOnServer(string server)
        {
            bool? integratedMode = null;
            RecentServer mruServer = this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
            if (mruServer != null)
            {
                integratedMode = mruServer.IntegratedMode;
            }
            return integratedMode;
        }

        public RecentServer GetMostRecent(string server)
        {
            RecentServer mruServerResult = this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
            return mruServerResult;
        }
        
        [PersistenceVersion(2, 0)]
        [Serializable]
         internal class RecentServer
        {
            public bool IntegratedMode { get; set; }

             public string Server { get; set; }

            public List<string> Databases
            {
                // Splits the stored comma-separated names, so "a,b" gives [a, b] and an empty
                // string gives a single empty name.
                get { return DatabaseString.Split(',').ToList(); }
            }

            public string DatabaseString { get; set; }

            public bool UseSsl { get; set; }
            public string SslMode { get; set; }
            public bool DisableGeneticOptimizer { get; set; }
            public bool ParseStatements { get; set; }
            public bool ServerSidePrepare { get; set; }
            public int CacheSize { get; set; }
            public string SysTablePrefixes { get; set; }
            public int ConnectionTimeout { get; set; }
            public int CommandTimeout { get; set; }
        }
    }
}
