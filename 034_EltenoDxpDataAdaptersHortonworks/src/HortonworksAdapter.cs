/*
 * Describes a connection to a Hive server through an installed ODBC driver and keeps its settings
 * in properties that only constructors set. Those settings come either from constructor arguments
 * or from a saved XML element, and WriteToXmlCore writes them back under the same element names.
 * GetConnectionString feeds the properties into the static BuildConnectionString, which assembles
 * the ODBC keys; TestCredentials opens a probe connection with that string, and ConnectCore hands
 * the adapter to HortonworksAdapterConnection. Realm, HostFqdn and ServiceName are read, written,
 * displayed and sent only in Kerberos mode. The private name constants serve both as XML element
 * names and as ODBC keys for the advanced options.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Hortonworks.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Hortonworks
{
    /// <summary>
    /// Properties have private setters and are assigned only in the constructors, so a change means
    /// loading a HortonworksAdapterBuilder from this instance and building a new adapter.
    /// </summary>
    [System.ComponentModel.ImmutableObject(true)]
    internal sealed class HortonworksAdapter : DatabaseAdapter
    {
        /// <summary>
        /// By default SSL is off. For secure sockets layer connections set to 1 and to disable set to 0.
        /// </summary>
        public const bool DefaultUseSsl = false;

        /// <summary>
        /// By default SASL is off.
        /// </summary>
        public const bool DefaultUseSasl = false;

        /// <summary>
        /// By default a regular Unicode(1) SQL character type is used. To enable the support for the driver to return SQL_WCHAR as the concise SQL type for character columns,set to 1. Otherwise, set to 0.
        /// </summary>
        public const bool DefaultUnicodeSqlCharacterTypes = false;
        /// <summary>
        /// By default a server certificate must be authorized to receive data.
        /// To not check the validity of self-signed server certificates, set to 1 if your data connection requires it, otherwise keep this to disabled (0).
        /// </summary>
        public const bool DefaultAllowSelfSignedServerCertificate = false;
        /// <summary>
        /// By default a server certificate must be authorized to receive data. To enable If the name of the certificate authority (CA) that issued the SSL certificate that is specified by the server does not match the Host Name connection attribute, set to 1. To disable to always receive data, regardless of the CA name, set to 0.
        /// </summary>
        public const bool DefaultAllowCommonNameHostNameMismatch = false;
        /// <summary>
        /// Default HTTPPath
        /// </summary>
        public const string DefaultHttpPath = "";
        /// <summary>
        /// Default Delegation User ID
        /// </summary>
        public const string DefaultDelegationUId = "";
        /// <summary>
        /// Default connection timeout (in seconds)
        /// </summary>
        public const int DefaultConnectionTimeout = 120;
        /// <summary>
        /// Default command timeout (in seconds)
        /// </summary>
        public const int DefaultCommandTimeout = 1800;

        /// <summary>
        /// Default service name.
        /// </summary>
        public const string DefaultServiceName = "hive";

        /// <summary>
        /// Default port of the Hive thrift server to connect to.
        /// </summary>
        private const int DefaultPort = 10000;

        public static string UnavailableMessage => Resources.HortonworksDriverFailedToLoad;

        /// <summary>
        /// Host with an optional ":port" suffix; BuildConnectionString splits it, while
        /// ConnectionInfoCore shows it whole.
        /// </summary>
        internal string DataSource { get; private set; }

        /// <summary>
        /// Its integer value is sent as the ODBC AuthMech key and is stored that way in XML.
        /// </summary>
        internal HortonworksAuthenticationType AuthenticationMode { get; private set; }

        internal bool UseSsl { get; private set; }

        internal bool UseSasl { get; private set; }

        internal string HttpPath { get; private set; }

        internal string Realm { get; private set; }

        internal string HostFqdn { get; private set; }

        internal string ServiceName { get; private set; }

        internal bool UnicodeSqlcharactertypes { get; private set; }

        internal bool AllowSelfsignedServerCertificate { get; private set; }

        internal bool AllowCommonNameHostNameMismatch { get; private set; }

        internal string DelegationUid { get; private set; }

        internal int ConnectionTimeout { get; private set; }

        internal int CommandTimeout { get; private set; }

        protected override DataAdapterTypeIdentifier TypeIdentifierCore
            => HortonworksAdapterFactory.TypeIdSingleton;

        /// <summary>
        /// Initializes a new instance of the <see cref="HortonworksAdapter"/> class.
        /// </summary>
        public HortonworksAdapter(string database, string dataSource)
            : base(database)
        {
            DataSource = dataSource;
            // Set here so that the full constructor, which chains to this one, also gets the
            // capabilities object.
            Capabilities = new HortonworksCapabilities();
        }

        /// <summary>
        /// Stores every argument as given, with no rewriting of UserNamePasswordSsl and no forced
        /// SSL, unlike the XML constructor; the builder passes null for the three Kerberos fields
        /// in other modes.
        /// </summary>
        public HortonworksAdapter(
            string database,
            string dataSource,
            HortonworksAuthenticationType authenticationType,
            bool useSsl,
            bool useSasl,
            bool unicodeSqlCharacterTypes,
            bool allowSelfSignedServerCertificate,
            bool allowCommonNameHostNameMismatch,
            string delegationUId,
            int connectionTimeout,
            int commandTimeout,
            string realm,
            string hostFqdn,
            string serviceName,
            string httpPath)
            : this(database, dataSource)
        {
            AuthenticationMode = authenticationType;
            UseSsl = useSsl;
            UseSasl = useSasl;
            UnicodeSqlcharactertypes = unicodeSqlCharacterTypes;
            AllowSelfsignedServerCertificate = allowSelfSignedServerCertificate;
            AllowCommonNameHostNameMismatch = allowCommonNameHostNameMismatch;
            DelegationUid = delegationUId;
            ConnectionTimeout = connectionTimeout;
            CommandTimeout = commandTimeout;
            Realm = realm;
            HostFqdn = hostFqdn;
            ServiceName = serviceName;
            HttpPath = httpPath;
        }

        /// <summary>
        /// Missing child elements fall back to the Default constants, while a present but malformed
        /// boolean or integer makes bool.Parse or int.Parse throw a FormatException.
        /// </summary>
        internal HortonworksAdapter(XmlElement adapterElement)
            : base(adapterElement)
        {
            DataSource = adapterElement.ReadElementString(DataSourceXmlLocalName, string.Empty);
            Capabilities = new HortonworksCapabilities();
            // Enum.TryParse accepts the numeric form written by WriteToXmlCore or an enum name; a
            // missing element yields "0", and on a failed parse AuthenticationMode keeps the
            // enum's default value.
            if (Enum.TryParse(adapterElement.ReadElementString(AuthenticationModeXmlLocalName, "0"), out HortonworksAuthenticationType authenticationType))
            {
                AuthenticationMode = authenticationType;
            }
            UseSsl = bool.Parse(adapterElement.ReadElementString(UseSslXmlLocalName, DefaultUseSsl.ToString(CultureInfo.InvariantCulture)));
            UseSasl = bool.Parse(adapterElement.ReadElementString(UseSaslXmlLocalName, DefaultUseSasl.ToString(CultureInfo.InvariantCulture)));
            HttpPath = adapterElement.ReadElementString(HttpPathXmlLocalName, DefaultHttpPath);
            // Runs after UseSsl has been read, so the modes that force SSL override a stored
            // "False"; for modes other than Kerberos, Realm, HostFqdn and ServiceName stay null.
            switch (AuthenticationMode)
            {
                case HortonworksAuthenticationType.Kerberos:
                    Realm = adapterElement.ReadElementString(RealmXmlLocalName, string.Empty);
                    HostFqdn = adapterElement.ReadElementString(HostFqdnXmlLocalName, string.Empty);
                    // A missing element gives "hive", which is the same fallback
                    // BuildConnectionString applies to an empty service name.
                    ServiceName = adapterElement.ReadElementString(ServiceNameXmlLocalName, DefaultServiceName);
                    break;
                // The mode is rewritten to UserNamePassword, so a later WriteToXmlCore saves
                // UserNamePassword with UseSsl True, and reloading that gives the same settings.
                case HortonworksAuthenticationType.UserNamePasswordSsl:
                    // when UserNamePasswordSsl, SSL has to be true.
                    AuthenticationMode = HortonworksAuthenticationType.UserNamePassword;
                    UseSsl = true;
                    break;
                case HortonworksAuthenticationType.AzureHdInsight:
                    // HDInsight must have TLS enabled connections
                    UseSsl = true;
                    break;
                default:
                    break;
            }

            // bool.Parse accepts "True" or "False" in any letter case, which matches what
            // WriteToXmlCore writes.
            UnicodeSqlcharactertypes = bool.Parse(adapterElement.ReadElementString(UseUnicodeSqlCharacterTypesXmlLocalName, DefaultUnicodeSqlCharacterTypes.ToString(CultureInfo.InvariantCulture)));
            AllowSelfsignedServerCertificate = bool.Parse(adapterElement.ReadElementString(AllowSelfSignedServerCertXmlLocalName, DefaultAllowSelfSignedServerCertificate.ToString(CultureInfo.InvariantCulture)));
            AllowCommonNameHostNameMismatch = bool.Parse(adapterElement.ReadElementString(CaIssuedCertNamesMismatchXmlLocalName, DefaultAllowCommonNameHostNameMismatch.ToString(CultureInfo.InvariantCulture)));
            DelegationUid = adapterElement.ReadElementString(DelegationUidXmlLocalName, DefaultDelegationUId);
            // Both timeouts are parsed with the invariant culture; missing elements give 120 and
            // 1800 seconds.
            ConnectionTimeout = int.Parse(adapterElement.ReadElementString(ConnectionTimeoutXmlLocalName, DefaultConnectionTimeout.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            CommandTimeout = int.Parse(adapterElement.ReadElementString(CommandTimeoutXmlLocalName, DefaultCommandTimeout.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Server carries the raw DataSource, so "host:10001" appears with its port included.
        /// </summary>
        protected override DataSourceInfo ConnectionInfoCore => new DataSourceInfo(new Dictionary<string, string>
        {
            { "Database", Database },
            { "Server", DataSource },
        });

        protected override AdapterDisplayInfo AdapterDisplayInfoCore
        {
            get
            {
                // Rows come in a fixed order: data source, authentication method, the Kerberos
                // rows when they apply, then database, SSL, SASL and an optional HTTP path.
                var keyValuePairs = new List<LocalizedKeyValuePair>
                {
                    new LocalizedKeyValuePair(Resources.DataSource, DataSource),
                    new LocalizedKeyValuePair(Resources.AuthenticationMethod, AuthenticationMode.ToLocalizedString())
                };

                if (AuthenticationMode == HortonworksAuthenticationType.Kerberos)
                {
                    keyValuePairs.Add(new LocalizedKeyValuePair(Resources.Realm, Realm));
                    keyValuePairs.Add(new LocalizedKeyValuePair(Resources.HostFqdn, HostFqdn));
                    keyValuePairs.Add(new LocalizedKeyValuePair(Resources.ServiceName, ServiceName));
                }

                keyValuePairs.Add(new LocalizedKeyValuePair(Resources.Database, Database));
                keyValuePairs.Add(new LocalizedKeyValuePair(Resources.UseSSL, UseSsl.ToString(CultureInfo.InvariantCulture)));
                keyValuePairs.Add(new LocalizedKeyValuePair(Resources.UseSASL, UseSasl.ToString(CultureInfo.InvariantCulture)));

                // The HTTP path row is shown only when the path is non-empty, while the SSL and
                // SASL rows are always present.
                if (!string.IsNullOrEmpty(HttpPath))
                {
                    keyValuePairs.Add(new LocalizedKeyValuePair(Resources.HttpPath, HttpPath));
                }

                return new AdapterDisplayInfo(keyValuePairs);
            }
        }

        protected override bool UsesCredentialsCore => AuthenticationMode != HortonworksAuthenticationType.NoAuthentication;

        public static string BuildConnectionString(
            AdapterCredentialsValue credentials,
            string dataSource,
            string database,
            HortonworksAuthenticationType authenticationType,
            bool useSsl,
            bool useSasl,
            string realm,
            string hostFqdn,
            string serviceName,
            string httpPath,
            bool unicodeSqlCharacterTypes,
            bool allowSelfSignedServerCertificate,
            bool allowCommonNameHostNameMismatch,
            string delegationUId)
        {
            // Same text as HttpPathXmlLocalName, so the key sent to the driver and the stored
            // element name match.
            const string HttpPathAttribute = "HTTPPath";

            // Splits at the first colon only, so "host:10001" gives ["host", "10001"]; a
            // dataSource with no non-empty segment leaves the array empty, and reading hostPort[0]
            // then throws.
            var hostPort = dataSource.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries); 
            var builder = new OdbcConnectionStringBuilder
            {
                Driver = HortonworksAdapterFactory.InstalledDriver,
            };
            // AuthMech is the enum's numeric value, and HiveServerType is always "2" whatever the
            // arguments are.
            builder.Add("AuthMech", ((int)authenticationType).ToString(CultureInfo.InvariantCulture));
            builder.Add("HiveServerType", "2");

            // With null credentials neither UID nor PWD is added, which is the case Kerberos and
            // integrated-security tests rely on.
            if (credentials != null)
            {
                if (credentials.Username != null)
                {
                    builder.Add("UID", credentials.Username);
                }

                // In UserName mode only UID is sent, and a supplied password is dropped.
                if (credentials.Password != null
                    && authenticationType != HortonworksAuthenticationType.UserName)
                {
                    builder.Add("PWD", credentials.Password);
                }
            }

            builder.Add("Host", hostPort[0]);
            // A missing or non-numeric port falls back to 10000, so "host" and "host:abc" both
            // give Port 10000, while "host:10001" gives 10001.
            if (hostPort.Length == 2 && int.TryParse(hostPort[1], out int port))
            {
                builder.Add("Port", port);
            }
            else
            {
                builder.Add("Port", DefaultPort);
            }
            // An empty or null database maps to the "default" schema.
            builder.Add("Schema", !string.IsNullOrEmpty(database) ? database : "default");
            switch (authenticationType)
            {
                // Kerberos keys are added only in this mode; a null or empty serviceName becomes
                // "hive", but hostFqdn and realm are sent as given.
                case HortonworksAuthenticationType.Kerberos:
                    builder.Add("KrbHostFQDN", hostFqdn);
                    builder.Add("KrbRealm", realm);
                    builder.Add("KrbServiceName", string.IsNullOrEmpty(serviceName) ? DefaultServiceName : serviceName);
                    break;
                default:
                    break;
            }
            // NoAuthentication forces transport "0" whatever useSasl says; every other mode sends
            // "1" (SASL) when requested and "2" otherwise.
            switch (authenticationType)
            {
                case HortonworksAuthenticationType.NoAuthentication:
                    builder.Add("ThriftTransport", "0");
                    break;
                default:
                    builder.Add("ThriftTransport", useSasl ? "1" : "2");
                    break;
            }

            // The SSL key is left out entirely when useSsl is false instead of being sent as 0.
            if (useSsl)
            {
                builder.Add("SSL", 1);
            }

            if (!string.IsNullOrEmpty(httpPath))
            {
                builder.Add(HttpPathAttribute, httpPath);
            }

            // The advanced options are always appended last, after the transport, SSL and HTTP
            // path keys.
            AddAdvancedParametersToBuilder(
                builder,
                unicodeSqlCharacterTypes,
                allowSelfSignedServerCertificate,
                allowCommonNameHostNameMismatch,
                delegationUId);
            return builder.ConnectionString;
        }

        private static void AddAdvancedParametersToBuilder(
            OdbcConnectionStringBuilder builder,
            bool unicodeSqlCharacterTypes,
            bool allowSelfsignedServerCertificate,
            bool allowCommonNameHostNameMismatch,
            string delegationUid)
        {
            // The three flags are always sent as 1 or 0 under the XML element names, so renaming
            // one of those constants also changes the ODBC key; DelegationUID is sent only when
            // non-empty.
            builder.Add(UseUnicodeSqlCharacterTypesXmlLocalName, unicodeSqlCharacterTypes ? 1 : 0);
            builder.Add(AllowSelfSignedServerCertXmlLocalName, allowSelfsignedServerCertificate ? 1 : 0);
            builder.Add(CaIssuedCertNamesMismatchXmlLocalName, allowCommonNameHostNameMismatch ? 1 : 0);

            if (!string.IsNullOrEmpty(delegationUid))
            {
                builder.Add(DelegationUidXmlLocalName, delegationUid);
            }
        }

        /// <summary>
        /// Picks the BuildConnectionString arguments from the stored settings and the caller's
        /// credentials.
        /// </summary>
        public string GetConnectionString(AdapterCredentialsValue credentials)
        {
            if (AuthenticationMode == HortonworksAuthenticationType.Kerberos)
            {
                // Kerberos connects with the process identity; callers must pass null credentials.
                Robustness.Validate(credentials == null, "Credentials should not be supplied when using Kerberos.");
                // Kerberos builds with null credentials and the stored Realm, HostFqdn and
                // ServiceName.
                return BuildConnectionString(
                    null,
                    DataSource,
                    Database,
                    HortonworksAuthenticationType.Kerberos,
                    UseSsl,
                    UseSasl,
                    Realm,
                    HostFqdn,
                    ServiceName,
                    HttpPath,
                    UnicodeSqlcharactertypes,
                    AllowSelfsignedServerCertificate,
                    AllowCommonNameHostNameMismatch,
                    DelegationUid);
            }

            // Every other mode passes null for the three Kerberos arguments, which
            // BuildConnectionString ignores outside its Kerberos case anyway.
            return BuildConnectionString(
                credentials,
                DataSource,
                Database,
                AuthenticationMode,
                UseSsl,
                UseSasl,
                null,
                null,
                null,
                HttpPath,
                UnicodeSqlcharactertypes,
                AllowSelfsignedServerCertificate,
                AllowCommonNameHostNameMismatch,
                DelegationUid);
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            // The connection object receives this adapter together with the execution context and
            // credentials.
            return new HortonworksAdapterConnection(this, executionContext, credentials);
        }

        /// <summary>
        /// Returns true so that the base class asks CreateCredentialsPromptModelCore for the prompt
        /// model.
        /// </summary>
        protected override bool HasCustomCredentialsPromptModelCore() => true;

        protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
        {
            return new HortonworksCredentialsPromptModel(executionContext, this, options);
        }

        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
        {
            // Credentials are judged by opening a real ODBC connection with the string built from
            // them.
            return TestCredentials(GetConnectionString(credentials));
        }

        /// <summary>
        /// With null credentials Kerberos passes the validation in GetConnectionString, and other
        /// modes build a string with no UID or PWD.
        /// </summary>
        protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore() => TestCredentials(GetConnectionString(null));

        /// <summary>
        /// Writes each setting after the base class's elements, using the names the XML constructor
        /// reads, so a saved adapter can be rebuilt from its element.
        /// </summary>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            base.WriteToXmlCore(writer);
            writer.WriteElementString(DataSourceXmlLocalName, DataSource);
            // Stores the integer form, which Enum.TryParse in the XML constructor reads back.
            writer.WriteElementString(AuthenticationModeXmlLocalName, ((int)AuthenticationMode).ToString(CultureInfo.CurrentCulture));
            // The Kerberos fields are written only in Kerberos mode, just as the XML constructor
            // reads them only in that mode.
            if (AuthenticationMode == HortonworksAuthenticationType.Kerberos)
            {
                writer.WriteElementString(RealmXmlLocalName, Realm);
                writer.WriteElementString(HostFqdnXmlLocalName, HostFqdn);
                writer.WriteElementString(ServiceNameXmlLocalName, ServiceName);
            }
            // The HTTP path element is written in every mode, even when the value is null or
            // empty.
            writer.WriteElementString(HttpPathXmlLocalName, HttpPath?.ToString(CultureInfo.InvariantCulture));
            // Booleans are written as "True" or "False" with the invariant culture, the text that
            // bool.Parse reads back.
            writer.WriteElementString(UseSslXmlLocalName, UseSsl.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(UseSaslXmlLocalName, UseSasl.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(UseUnicodeSqlCharacterTypesXmlLocalName, UnicodeSqlcharactertypes.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(AllowSelfSignedServerCertXmlLocalName, AllowSelfsignedServerCertificate.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(CaIssuedCertNamesMismatchXmlLocalName, AllowCommonNameHostNameMismatch.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(DelegationUidXmlLocalName, DelegationUid);
            writer.WriteElementString(ConnectionTimeoutXmlLocalName, ConnectionTimeout.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(CommandTimeoutXmlLocalName, CommandTimeout.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Each name is used as an XML element name, and the last four option names are also used
        /// as ODBC connection-string keys.
        /// </summary>
        private const string DataSourceXmlLocalName = "DataSource";
        private const string AuthenticationModeXmlLocalName = "AuthenticationMode";
        private const string UseSslXmlLocalName = "UseSsl";
        private const string UseSaslXmlLocalName = "UseSasl";
        private const string HttpPathXmlLocalName = "HTTPPath";
        private const string RealmXmlLocalName = "Realm";
        private const string HostFqdnXmlLocalName = "HostFqdn";
        private const string ServiceNameXmlLocalName = "ServiceName";
        private const string UseUnicodeSqlCharacterTypesXmlLocalName = "UseUnicodeSqlCharacterTypes";
        private const string AllowSelfSignedServerCertXmlLocalName = "AllowSelfSignedServerCert";
        private const string CaIssuedCertNamesMismatchXmlLocalName = "CAIssuedCertNamesMismatch";
        private const string DelegationUidXmlLocalName = "DelegationUID";
        private const string ConnectionTimeoutXmlLocalName = "ConnectionTimeout";
        private const string CommandTimeoutXmlLocalName = "CommandTimeout";

        /// <summary>
        /// TryOpenConnection returns its result before the using block disposes the connection, so
        /// the probe connection never outlives the test.
        /// </summary>
        private static DataAdapterMethodError TestCredentials(string connectionString)
        {
            using (var connection = new OdbcConnection(connectionString))
            {
                return HortonworksAdapterConnection.TryOpenConnection(connection);
            }
        }
    }
}
