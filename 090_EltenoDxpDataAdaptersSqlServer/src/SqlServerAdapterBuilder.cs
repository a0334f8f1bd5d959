/*
 * Provides mutable settings for building SqlServerAdapter instances. LoadCore copies an existing
 * adapter's values in for editing, and BuildTypedCore creates a new adapter from the current
 * values. Encrypt, TrustServer and UseDefaultDatabase start at the same defaults the adapter uses
 * when reading XML, and the authentication method starts at UsernameAndPassword.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;
using System;

namespace Elteno.Dxp.Data.Adapters.SqlServer
{
    internal sealed class SqlServerAdapterBuilder : DataAdapterBuilder<SqlServerAdapter>
    {
        public DataAdapterAuthenticationMethod AuthenticationMethod { get; set; } = SqlServerAuthenticationMethods.UsernameAndPassword;
        public Boolean Encrypt { get; set; }
        public Boolean TrustServer { get; set; } = true;
        public Boolean UseDefaultDatabase { get; set; } = true;
        public string DataSource { get; set; }
        public string Database { get; set; }
        public Int32? ConnectionTimeout { get; set; }
        public Int32? CommandTimeout { get; set; }

        protected override SqlServerAdapter BuildTypedCore()
        {
            return new SqlServerAdapter(Database, DataSource, AuthenticationMethod, Encrypt, TrustServer, UseDefaultDatabase, ConnectionTimeout, CommandTimeout);
        }

        /// <summary>
        /// Copies every setting, including null timeouts. Building straight after loading therefore
        /// reproduces an adapter with the same values.
        /// </summary>
        protected override void LoadCore(SqlServerAdapter adapter)
        {
            DataSource = adapter.DataSource;
            Database = adapter.Database;

            AuthenticationMethod = adapter.AuthenticationMethod;
            Encrypt = adapter.Encrypt;
            TrustServer = adapter.TrustServer;
            UseDefaultDatabase = adapter.UseDefaultDatabase;
            ConnectionTimeout = adapter.ConnectionTimeout;
            CommandTimeout = adapter.CommandTimeout;
        }
    }
}
