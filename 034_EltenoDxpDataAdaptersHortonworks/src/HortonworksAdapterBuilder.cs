/*
 * Holds a settable copy of a HortonworksAdapter's settings: LoadCore copies them in from an
 * existing adapter, and BuildTypedCore creates a new adapter from them through its full
 * constructor. The Kerberos fields are copied in only from Kerberos adapters and passed on only
 * when AuthenticationMode is Kerberos; otherwise they go on as null.
 */
using Elteno.Dxp.Data.Adapters.Internals;

namespace Elteno.Dxp.Data.Adapters.Hortonworks
{
    internal sealed class HortonworksAdapterBuilder : DataAdapterBuilder<HortonworksAdapter>
    {
        public string Database { get; set; }
        public string DataSource { get; set; }

        public HortonworksAuthenticationType AuthenticationMode { get; set; }

        public bool UseSsl { get; set; }

        public bool UseSasl { get; set; }

        public string Realm { get; set; }

        public string HostFqdn { get; set; }

        public string ServiceName { get; set; }

        public string HttpPath { get; set; }

        public bool UnicodeSqlCharacterTypes { get; set; }

        public bool AllowSelfSignedServerCertificate { get; set; }

        public bool AllowCommonNameHostNameMismatch { get; set; }

        public string DelegationUId { get; set; }

        public int ConnectionTimeout { get; set; }

        public int CommandTimeout { get; set; }

        /// <summary>
        /// If the mode is switched away from Kerberos after loading, Realm, HostFqdn and
        /// ServiceName still held here become null in the new adapter. A UserNamePasswordSsl mode
        /// is passed through unchanged.
        /// </summary>
        protected override HortonworksAdapter BuildTypedCore()
        {
            return new HortonworksAdapter(
                        Database,
                        DataSource,
                        AuthenticationMode,
                        UseSsl,
                        UseSasl,
                        UnicodeSqlCharacterTypes,
                        AllowSelfSignedServerCertificate,
                        AllowCommonNameHostNameMismatch,
                        DelegationUId,
                        ConnectionTimeout,
                        CommandTimeout,
                        AuthenticationMode == HortonworksAuthenticationType.Kerberos ? Realm : null,
                        AuthenticationMode == HortonworksAuthenticationType.Kerberos ? HostFqdn : null,
                        AuthenticationMode == HortonworksAuthenticationType.Kerberos ? ServiceName : null,
                        HttpPath);
        }

        protected override void LoadCore(HortonworksAdapter adapter)
        {
            Database = adapter.Database;
            DataSource = adapter.DataSource;
            AuthenticationMode = adapter.AuthenticationMode;
            UseSsl = adapter.UseSsl;
            UseSasl = adapter.UseSasl;
            // In other modes the three Kerberos properties keep their earlier values, which
            // BuildTypedCore replaces with null.
            if (AuthenticationMode == HortonworksAuthenticationType.Kerberos)
            {
                Realm = adapter.Realm;
                HostFqdn = adapter.HostFqdn;
                ServiceName = adapter.ServiceName;
            }
            HttpPath = adapter.HttpPath;
            UnicodeSqlCharacterTypes = adapter.UnicodeSqlcharactertypes;
            AllowSelfSignedServerCertificate = adapter.AllowSelfsignedServerCertificate;
            AllowCommonNameHostNameMismatch = adapter.AllowCommonNameHostNameMismatch;
            DelegationUId = adapter.DelegationUid;
            ConnectionTimeout = adapter.ConnectionTimeout;
            CommandTimeout = adapter.CommandTimeout;
        }
    }
}
