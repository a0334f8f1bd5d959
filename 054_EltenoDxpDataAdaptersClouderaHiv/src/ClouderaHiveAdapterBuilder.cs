/*
 * Holds editable copies of the Hive adapter's settings. LoadCore fills them from an existing
 * adapter and BuildTypedCore creates a new adapter from them. Editing goes through this builder
 * because the adapter's data source can only be set by its constructor.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.ClouderaHive
{
    internal sealed class ClouderaHiveAdapterBuilder : DataAdapterBuilder<ClouderaHiveAdapter>
    {
        public string DataSource { get; set; }
        public string Database { get; set; }
        /// <summary>
        /// New builders default to user-name-only authentication. TransportMode starts at its enum
        /// default.
        /// </summary>
        public DataAdapterAuthenticationMethod AuthenticationMethod { get; set; } = ClouderaHiveAuthenticationMethods.UserNameAuthentication;
        public ThriftTransportType TransportMode { get; set; }
        public string HttpPath { get; set; }
        public string Realm { get; set; }
        public string HostFqdn { get; set; }
        public string ServiceName { get; set; }

        protected override ClouderaHiveAdapter BuildTypedCore()
        {
            // The constructor takes the database, data source and authentication method. The
            // remaining settings are assigned through their setters afterwards.
            return new ClouderaHiveAdapter(Database, DataSource, AuthenticationMethod)
            {
                Realm = Realm,
                HostFqdn = HostFqdn,
                ServiceName = ServiceName,
                TransportMode = TransportMode,
                HttpPath = HttpPath
            };
        }

        protected override void LoadCore(ClouderaHiveAdapter adapter)
        {
            // Copies every setting BuildTypedCore uses, so loading an adapter and building again
            // yields an adapter with the same settings.
            DataSource = adapter.DataSource;
            Database = adapter.Database;
            AuthenticationMethod = adapter.AuthenticationMethod;
            Realm = adapter.Realm;
            HostFqdn = adapter.HostFqdn;
            ServiceName = adapter.ServiceName;
            TransportMode = adapter.TransportMode;
            HttpPath = adapter.HttpPath;
        }
    }
}
