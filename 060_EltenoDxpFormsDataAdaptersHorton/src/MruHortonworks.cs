using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.Hortonworks;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Forms.Data.Adapters.Hortonworks
{
    /// <summary>
    /// The most recently used Hortonworks servers, newest first, each with the connection settings
    /// last used on it (no password).
    /// </summary>
    [PersistenceVersion(1, 0)]
    internal sealed class MruHortonworks : CustomPreference
    {
        private const int MaxItemCount = 8;

        private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

        public MruHortonworks()
        {
            mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>("MostRecentHortonworks", "1.0", PreferencePersistenceScope.Server,
                PreferenceUsage.SingleUser, new List<RecentServer>()));
        }

        public override string Category => "Adapters";

        public override string SubCategory => "MostRecentHortonworks";

        /// <summary>
        /// Returns a fresh list of the servers, newest first.
        /// </summary>
        public IList<string> MostRecentServers => (from x in mostRecentlyUsed.Value select x.DataSource).ToList();

        /// <summary>
        /// Puts the server first with these settings, replacing its earlier entry (compared
        /// case-insensitively), and keeps at most eight servers.
        /// </summary>
        public void AddUsed(string dataSource, string authenticationMode, string realm, string hostFqdn, string serviceName, bool useSsl, bool useSasl,
            bool unicodeSqlCharType, bool allowSelfSignedCert, bool allowHostnameMismatch, string httpPath, string delegationUId, string database)
        {
            var latest = new RecentServer
            {
                DataSource = dataSource,
                AuthenticationMode = authenticationMode,
                Realm = realm,
                HostFqdn = hostFqdn,
                ServiceName = serviceName,
                UseSsl = useSsl,
                UseSasl = useSasl,
                UnicodeSqlCharType = unicodeSqlCharType,
                AllowSelfSignedCert = allowSelfSignedCert,
                AllowHostnameMismatch = allowHostnameMismatch,
                HttpPath = httpPath,
                DelegationUId = delegationUId,
                Database = database
            };
            var rest = mostRecentlyUsed.Value.Where(x => !x.DataSource.Equals(dataSource, StringComparison.OrdinalIgnoreCase));
            mostRecentlyUsed.Value = new[] { latest }.Concat(rest).Take(MaxItemCount).ToList();
        }

        /// <summary>
        /// Returns the entry of the server, or null when the server has none.
        /// </summary>
        public RecentServer GetMostRecent(string server)
        {
            return mostRecentlyUsed.Value.FirstOrDefault(x => x.DataSource.Equals(server, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns the named setting ("Database", "Realm", "HostFqdn", "ServiceName", "HttpPath" or
        /// "DelegationUId") last used on the server, or null when the server has no entry.
        /// </summary>
        public string GetMostRecentSettingOnServer(string server, string settingName)
        {
            var found = GetMostRecent(server);
            return found == null ? null : typeof(RecentServer).GetProperty(settingName)?.GetValue(found) as string;
        }

        /// <summary>
        /// Returns the authentication mode last used on the server, or no authentication when the
        /// server has no entry or the stored mode is unknown.
        /// </summary>
        public HortonworksAuthenticationType GetAuthenticationModeOnServer(string server)
        {
            var found = GetMostRecent(server);
            return found != null && Enum.TryParse(found.AuthenticationMode, out HortonworksAuthenticationType mode) ? mode : HortonworksAuthenticationType.NoAuthentication;
        }

        [PersistenceVersion(1, 0)]
        [Serializable]
        internal class RecentServer
        {
            public string DataSource { get; set; }

            public string AuthenticationMode { get; set; }

            public string Realm { get; set; }

            public string HostFqdn { get; set; }

            public string ServiceName { get; set; }

            public bool UseSsl { get; set; }

            public bool UseSasl { get; set; }

            public bool UnicodeSqlCharType { get; set; }

            public bool AllowSelfSignedCert { get; set; }

            public bool AllowHostnameMismatch { get; set; }

            public string HttpPath { get; set; }

            public string DelegationUId { get; set; }

            public string Database { get; set; }
        }
    }
}
