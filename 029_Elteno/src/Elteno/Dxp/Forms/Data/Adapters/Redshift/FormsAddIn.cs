/*
 * Hooks Redshift connection support into the forms layer and remembers recently used Redshift
 * servers. The add-in pairs two view models with their dialogs for Form hosts and registers
 * MruRedshift as a preference. MruRedshift keeps at most eight RecentServer entries, newest first,
 * with one entry per server name compared case-insensitively. Each entry records the server, a
 * comma-separated database string and an SSL mode index, and lookups return the first entry
 * matching the server.
 */
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Redshift;
using Elteno.Dxp.Framework.Preferences;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Forms.Data.Adapters.Redshift
{
    internal class FormsAddIn : AddIn
    {
        protected override void RegisterViews(ViewRegistrar registrar)
        {
            base.RegisterViews(registrar);
            registrar.Register(typeof(Form), typeof(PostgreSqlBaseAdapterViewModel<RedshiftAdapterBuilder>), typeof(RedshiftConnectionDialog));
            registrar.Register(typeof(Form), typeof(RedshiftCredentialsPromptModel), typeof(RedshiftCredentialsDialog));
        }

        protected override void RegisterPreferences(PreferenceRegistrar registrar)
        {
            base.RegisterPreferences(registrar);
            registrar.Register<MruRedshift>();
        }
    }

    [PersistenceVersion(1, 0)]
    internal sealed class MruRedshift : CustomPreference
    {
        /// <summary>
        /// Cap on stored entries; AddUsed trims the list to this length after inserting.
        /// </summary>
        private const int MaxItemCount = 8;

        private  readonly PreferenceProperty<IList<RecentServer>> mostRecentlyUsed;
        public override string Category => "Adapters";

        public IList<string> MostRecentServers => mostRecentlyUsed.Value.Select(x => x.Server).ToList();

        public override string SubCategory => "MostRecentRedshift";

        public MruRedshift()
        {
            // Saved with server persistence scope and user-group usage, and starts as an empty
            // list.
            mostRecentlyUsed = AddPreference(new PreferenceProperty<IList<RecentServer>>(nameof(MruRedshift), "1.0", PreferencePersistenceScope.Server, PreferenceUsage.UserGroup, new List<RecentServer>()));
        }

        public void AddUsed(string server, string database, SslMode sslMode)
        {
            var newestEntry = new RecentServer
            {
                Server = server,
                DatabaseString = database,
                SslModeIndex = (int)sslMode
            };
            // Drops any earlier entry for the same server, ignoring case, so the new entry
            // replaces it instead of adding a duplicate.
            var tmp = mostRecentlyUsed.Value.Where(x => !x.Server.Equals(server,System.StringComparison.OrdinalIgnoreCase));
            var mru = new[] { newestEntry }.Concat(tmp);
            mostRecentlyUsed.Value = mru.Take(MaxItemCount).ToList();
        }

        public void GetMostRecentDatabaseOnServer(string server, out List<string> databases)
        {
            // Stays null when the server has no entry, so callers must check before using it.
            databases = null;
            var item = mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, System.StringComparison.OrdinalIgnoreCase));
            if (item != null)
                databases = item.Databases;
        }

        public int GetMostRecentSslMode(string server)
        {
            var item = mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, System.StringComparison.OrdinalIgnoreCase));
            // Servers with no entry get 0.
            if (item == null)
                return 0;
            return item.SslModeIndex;
        }

        public RecentServer GetMostRecent(string server)
        {
            return mostRecentlyUsed.Value.FirstOrDefault(x => x.Server.Equals(server, System.StringComparison.OrdinalIgnoreCase));
        }

        [System.Serializable, PersistenceVersion(1, 0)]
        internal class RecentServer
        {
            public string Server { get; set; }

            public List<string> Databases
            {
                get
                {
                    // "sales,dev" gives ["sales","dev"]. A new list is built on every get, so
                    // changes to it are not saved.
                    var dbs = new List<string>(DatabaseString.Split(','));
                    return dbs;
                }
            }

            public string DatabaseString { get; set; }

            public int SslModeIndex { get; set; }
        }
    }
}
