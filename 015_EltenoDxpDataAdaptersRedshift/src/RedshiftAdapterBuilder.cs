/*
 * Builds Redshift data adapters from editable settings. LoadCore first lets the PostgreSQL base
 * builder load its own settings, then copies the Redshift-specific ones from an existing adapter.
 * BuildCore passes the inherited Database, DataSource, SslMode and SslRootCert, together with the
 * Redshift properties, into a new RedshiftAdapter. The constructor gives ConnectionSettings an
 * instance up front, so a builder that is never loaded from an adapter still builds with non-null
 * connection settings.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Redshift.Authentication;

namespace Elteno.Dxp.Data.Adapters.Redshift {
    internal sealed class RedshiftAdapterBuilder : PostgreSqlBaseAdapterBuilder {

        public bool UseUnicode {
            get;
            set;
        }

        public int ConnectionTimeout {
            get;
            set;
        }

        public int CommandTimeout {
            get;
            set;
        }

        public CustomConnectionSettings ConnectionSettings {
            get;
            set;
        }

        public string SettingsProfile {
            get;
            set;
        }

        public RedshiftAuthenticationMethod RedshiftAuthenticationMethod {
            get;
            set;
        }

        public RedshiftAdapterBuilder() {
            this.ConnectionSettings = new CustomConnectionSettings();
        }

        protected override void LoadCore(DataAdapter adapter) {
            base.LoadCore(adapter);
            // A direct cast, so loading any adapter other than a RedshiftAdapter throws
            // InvalidCastException before any Redshift property is changed.
            var redshiftAdapter = (RedshiftAdapter) adapter;
            this.UseUnicode = redshiftAdapter.UseUnicode;
            this.ConnectionTimeout = redshiftAdapter.ConnectionTimeout;
            this.CommandTimeout = redshiftAdapter.CommandTimeout;
            this.ConnectionSettings = redshiftAdapter.ConnectionSettings;
            this.SettingsProfile = redshiftAdapter.SettingsProfile;
            this.RedshiftAuthenticationMethod = redshiftAdapter.RedshiftAuthenticationMethod;
        }

        protected override DataAdapter BuildCore() {
            // The builder's RedshiftAuthenticationMethod property is passed as the authMethod
            // argument.
            return new RedshiftAdapter(
                database: this.Database,
                dataSource: this.DataSource,
                sslMode: this.SslMode,
                sslRootCert: this.SslRootCert,
                useUnicode: this.UseUnicode,
                connectionTimeout: this.ConnectionTimeout,
                commandTimeout: this.CommandTimeout,
                authMethod: this.RedshiftAuthenticationMethod,
                connectionSettings: this.ConnectionSettings,
                settingsProfile: this.SettingsProfile);
        }

    }

}
