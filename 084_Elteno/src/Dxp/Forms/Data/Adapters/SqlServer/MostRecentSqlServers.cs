/*
 * Keeps a per-user list, stored at server scope, of up to eight recently used SQL Server
 * connections, each with its database, authentication method name and encryption flags. AddUsed
 * puts the newest entry first and drops any older entry for the same server. Each lookup matches
 * server names ignoring case and takes the first match, which is the most recent one, or gives
 * null when the server is not listed.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.SqlServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Adapters.SqlServer;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Framework.Preferences;

    [PersistenceVersion(1, 2)]
    internal sealed class MostRecentSqlServers : CustomPreference
    {
        /// <summary>
        /// The ninth distinct server pushes the oldest entry out.
        /// </summary>
        private const int MaxItemCount = 8;

        private readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;

        public MostRecentSqlServers() {
            // The last argument, an empty list, is the starting value before anything is recorded.
            this.mostRecentlyUsed = AddPreference(
                new PreferenceProperty<IList<RecentServer>>("MostRecentSqlServers", "1.2", PreferencePersistenceScope.Server, PreferenceUsage.SingleUser, new List<RecentServer>()));
        }

        public override string Category => "Adapters";

        /// <summary>
        /// Server names come back in most-recent-first order, as a fresh list.
        /// </summary>
        public IList<string> MostRecentServers => mostRecentlyUsed.Value.Select(x => x.Server).ToList();

        public override string SubCategory => "MostRecentSqlServers";

        public void AddUsed(string server, DataAdapterAuthenticationMethod authenticationMethod, string database, bool encrypt, bool trustServer) {
            IEnumerable<RecentServer> oldItems = mostRecentlyUsed.Value;
            var newItem = new RecentServer { Server = server, AuthenticationType = authenticationMethod.Name, Database = database, Encrypt = encrypt, TrustServer = trustServer };
            // For the list [B, A], calling AddUsed("a") gives [a, B]: the old A is dropped without
            // regard to case, and the new entry's spelling is kept.
            oldItems = new[] { newItem }.Concat(oldItems.Where(x => !x.Server.Equals(server, StringComparison.OrdinalIgnoreCase)));
            // Trimming happens after prepending, so a full list loses its last, oldest entry.
            mostRecentlyUsed.Value = oldItems.Take(MaxItemCount).ToList();
        }

        public string GetMostRecentDatabaseOnServer(string server) =>
            mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase))?.Database;

        public RecentServer GetMostRecentServer(string server) =>
            mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// A null result means the server is not in the list, which keeps it apart from a stored
        /// false.
        /// </summary>
        public bool? UseEncryptionOnServer(string server) =>
            mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase))?.Encrypt;

        public bool? TrustCertificateOnServer(string server) =>
            mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, StringComparison.OrdinalIgnoreCase))?.TrustServer;

        [Serializable]
        [PersistenceVersion(1, 2)]
        internal class RecentServer
        {
            private string database;
            private string authenticationType;
            private string server;
            private bool encrypt;
            private bool trustServer;

            public string Database { get => database; set => database = value; }
            public string AuthenticationType { get => authenticationType; set => authenticationType = value; }
            public string Server { get => server; set => server = value; }
            public bool Encrypt { get => encrypt; set => encrypt = value; }
            public bool TrustServer { get => trustServer; set => trustServer = value; }

            /// <summary>
            /// Only the method's name is stored, so it is resolved again from the SQL Server method
            /// set when needed.
            /// </summary>
            public DataAdapterAuthenticationMethod GetAuthenticationMode() =>
                new SqlServerAuthenticationMethods().Require(authenticationType);
        }
    }
}
