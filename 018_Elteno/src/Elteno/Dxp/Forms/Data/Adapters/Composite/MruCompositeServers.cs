/*
 * Keeps a persisted list of recently used composite server connections, newest first, with at most
 * eight entries. AddUsed puts an entry at the front and removes any older entry for the same
 * server name, ignoring case. Each getter finds the first entry whose server matches, also
 * ignoring case, and returns one saved setting or a fallback. All members share one preference
 * value, which AddUsed replaces with a new list instead of changing it in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Composite;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;

namespace Elteno.Dxp.Forms.Data.Adapters.Composite
{
    /// <summary>
    /// Custom Preferences for most recent servers. Persisted between sessions.
    /// </summary>
    [PersistenceVersion(1, 3)]
    internal sealed class MruCompositeServers : CustomPreference
    {
        /// <summary>
        /// AddUsed applies this cap after it puts the new entry first, so adding a ninth distinct
        /// server drops the least recently used one.
        /// </summary>
        private const int MaxItemCount = 8;
        /// <summary>
        /// Holds the entries newest first, and every lookup scans from the front, so the most
        /// recent match wins.
        /// </summary>
        private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

        public MruCompositeServers()
        {
            // The list starts empty, so lookups before any AddUsed call take their not-found
            // branches. Server scope keeps the entries with the user between sessions.
            mostRecentlyUsed = this.AddPreference<IList<RecentServer>>(new PreferenceProperty<IList<RecentServer>>("MostRecentCompositeServers", "1.1"
                , PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentServer>()));
        }

        public override string Category => "Adapters";

        /// <summary>
        /// Returns the server names in recency order as a new list on each read.
        /// </summary>
        public IList<string> MostRecentServers => this.mostRecentlyUsed.Value.Select(x => x.Server).ToList();

        public override string SubCategory => "MostRecentCompositeServers";

        /// <summary>
        /// Records a connection as the most recent. Example: with A, B, C saved, adding b gives b,
        /// A, C, because the filter removes the old B entry when it ignores case.
        /// </summary>
        public void AddUsed(RecentServer recentServer)
        {
            IEnumerable<RecentServer> newlyUsedServers = this.mostRecentlyUsed.Value;
            IEnumerable<RecentServer> unchangedServers = newlyUsedServers.Where(x => !x.Server.Equals(recentServer.Server, StringComparison.OrdinalIgnoreCase));
            // Putting the new entry ahead of the filtered rest keeps one entry per server name,
            // ignoring case.
            newlyUsedServers = new RecentServer[] { recentServer }.Concat(unchangedServers);
            // ToList runs the deferred query, which reads the current value, before the new list
            // replaces that value.
            this.mostRecentlyUsed.Value = newlyUsedServers.Take(MaxItemCount).ToList();
        }

        /// <summary>
        /// Return most recent database on server.
        /// </summary>
        public string GetMostRecentDatabaseOnServer(string server)
        {
            // Returns null when the server has no entry.
            return this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase))?.Database;
        }

        /// <summary>
        /// Return most recent authentication mode on server.
        /// If not found, default is UsernameAndPassword.
        /// </summary>
        public DataAdapterAuthenticationMethod GetAuthenticationModeOnServer(string server)
        {
            RecentServer recentServer = this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
            if (recentServer == null)
            {
                return CompositeAuthenticationMethods.UsernameAndPassword;
            }

            // Passes the saved mode text to Require on a composite method set to get the method
            // object.
            return ((DataAdapterAuthenticationMethods)new CompositeAuthenticationMethods()).Require(recentServer.AuthenticationMode);
        }

        /// <summary>
        /// Return most recent encrypt on server.
        /// </summary>
        public string GetMostRecentEncrypt(string server)
        {
            RecentServer recentServer = this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
            // A missing entry reads as the text "false".
            return recentServer == null ? "false" : recentServer.Encrypt;
        }

        /// <summary>
        /// Return most recent windows domain on server.
        /// </summary>
        public string MostRecentDomain(string server)
        {
            // Like the database lookup, this returns null for an unknown server.
            return this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase))?.Domain;
        }

        /// <summary>
        /// Return most recent spn on server.
        /// </summary>
        public string GetMostRecentSpn(string server)
        {
            RecentServer recentServer = this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
            // Returns empty text rather than null for an unknown server.
            return recentServer == null ? string.Empty : recentServer.Spn;
        }

        public Uri GetMostRecentIssuer(string server)
        {
            // Returns null both when there is no entry and when the saved issuer is not an
            // absolute URI.
            if (this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase)) is RecentServer recentServer
                && Uri.TryCreate(recentServer.Issuer, UriKind.Absolute, out Uri issuer))
            {
                return issuer;
            }

            return null;
        }

        public string GetMostRecentScopes(string server)
        {
            RecentServer recentServer = this.mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));
            // Returns empty text for an unknown server, otherwise the saved scope text.
            return recentServer == null ? string.Empty : recentServer.Scope;
        }

        /// <summary>
        /// One saved connection with every setting stored as a string. Server is the key that every
        /// lookup matches, ignoring case.
        /// </summary>
        [Serializable]
        [PersistenceVersion(1, 2)]
        internal class RecentServer
        {
            public string Database { get; set; }

            public string System { get; set; }

            public string Domain { get; set; }

            public string AuthenticationMode { get; set; }

            public string Server { get; set; }

            public string Encrypt { get; set; }

            public string Spn { get; set; }

            public string Issuer { get; set; }

            public string Scope { get; set; }
        }
    }
}
