/*
 * Holds Impala adapter settings in mutable properties and converts between them and an
 * ImpalaAdapter. BuildTypedCore creates an adapter from the current values, and LoadCore copies an
 * existing adapter's values back into the properties; both copy the Kerberos fields only in
 * Kerberos mode.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Impala
{
    /// <summary>
    /// Used to construct adapters of type <see cref="ImpalaAdapter" />.
    /// </summary>
    /// <code source="..\Examples\ImpalaExamples.cs" region="DocCodeExampleBuildImpalaAdapter" language="cs" />
    /// <code source="..\Examples\ImpalaExamples.vb" region="DocCodeExampleBuildImpalaAdapter" language="vbnet" />
    internal sealed class ImpalaAdapterBuilder : DataAdapterBuilder<ImpalaAdapter>
    {                
        public string Database { get; set; }

        public string DataSource { get; set; }

        /// <summary>
        /// These defaults equal the adapter's constants, so an unset timeout gets the same value as
        /// an XML element with no timeout.
        /// </summary>
        public int ConnectionTimeout { get; set; } = ImpalaAdapter.DefaultConnectionTimeout;

        public int CommandTimeout { get; set; } = ImpalaAdapter.DefaultCommandTimeout;
        
        public ImpalaAuthenticationType AuthenticationMode { get; set; }

        public bool UseSasl { get; set; }

        public bool UseSsl { get; set; }

        public string Realm { get; set; }

        public string HostFqdn { get; set; }

        public string ServiceName { get; set; }

        public string HttpPath { get; set; }

        public ImpalaTransportType TransportMode {get; set;}

        /// <summary>
        /// Basic settings go through the constructor and the rest through initializers; HttpPath is
        /// kept only for HTTP transport and the Kerberos fields only for Kerberos, so other values
        /// set on the builder are dropped from the built adapter.
        /// </summary>
        protected override ImpalaAdapter BuildTypedCore()
        {
            var adapter = new ImpalaAdapter(this.Database, this.DataSource, this.ConnectionTimeout, this.CommandTimeout)
            {
                AuthenticationMethod = AuthenticationMode,
                UseSasl = this.UseSasl,
                UseSsl = this.UseSsl
            };

            if (this.TransportMode == ImpalaTransportType.Http)
            {
                adapter.TransportMode = ImpalaTransportType.Http;
                adapter.HttpPath = this.HttpPath;
            }
            
            if (this.AuthenticationMode == ImpalaAuthenticationType.KerberosAuthentication)
            {
                adapter.Realm = this.Realm;
                adapter.HostFqdn = this.HostFqdn;
                adapter.ServiceName = this.ServiceName;
            }

            return adapter;
        }      
    
        /// <summary>
        /// Unlike BuildTypedCore, this loads transport mode and HTTP path in every mode; Kerberos
        /// fields load only in Kerberos mode and otherwise keep whatever the builder held before.
        /// </summary>
        protected override void LoadCore(ImpalaAdapter adapter)
        {
            this.Database = adapter.Database;
            this.DataSource = adapter.DataSource;
            this.AuthenticationMode = adapter.AuthenticationMethod;
            this.UseSasl = adapter.UseSasl;
            this.UseSsl = adapter.UseSsl;

            if (this.AuthenticationMode == ImpalaAuthenticationType.KerberosAuthentication)
            {
                this.Realm = adapter.Realm;
                this.HostFqdn = adapter.HostFqdn;
                this.ServiceName = adapter.ServiceName;
            }

            this.ConnectionTimeout = adapter.ConnectionTimeout;
            this.CommandTimeout = adapter.CommandTimeout;
            this.TransportMode = adapter.TransportMode;
            this.HttpPath = adapter.HttpPath;
        }
    }
}
