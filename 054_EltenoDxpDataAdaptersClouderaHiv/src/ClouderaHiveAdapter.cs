/*
 * Holds the settings for reaching a Hive server through an ODBC driver: host and optional port,
 * database, authentication method, Thrift transport, HTTP path and Kerberos realm, host FQDN and
 * service name. The settings come either from the public constructor (used by the builder) or from
 * a saved XML element, and WriteToXmlCore writes them back in the form that XML constructor reads.
 * The static BuildConnectionString turns the settings plus optional credentials into an ODBC
 * connection string. The instance overload and both credential tests route through it, so key
 * names and defaults live in one place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Globalization;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.ClouderaHive.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.ClouderaHive
{
    [ImmutableObject(true)]
    internal sealed class ClouderaHiveAdapter : DatabaseAdapter
    {
        /// <summary>
        /// XML element names shared by the XML constructor and WriteToXmlCore; changing one breaks
        /// reading of previously saved adapters.
        /// </summary>
        private const string DataSourceXmlLocalName = "DataSource";
        private const string AuthenticationModeXmlLocalName = "AuthenticationMode";
        private const string TransportModeXmlLocalName = "TransportMode";
        private const string HttpPathXmlLocalName = "HttpPath";
        private const string RealmXmlLocalName = "Realm";
        private const string HostFqdnXmlLocalName = "HostFqdn";
        private const string ServiceNameXmlLocalName = "ServiceName";
        private const string DefaultServiceName = "hive";
        /// <summary>
        /// Port used when the data source has no ":port" part.
        /// </summary>
        private const string DefaultPort = "10000";

        private readonly DataAdapterAuthenticationMethod authenticationMethod;

        public ClouderaHiveAdapter(string database, string dataSource, DataAdapterAuthenticationMethod authenticationMethod) 
            : base(database)
        {
            this.DataSource = dataSource;
            this.Capabilities = new ClouderaHiveCapabilities();
            this.authenticationMethod = authenticationMethod;
        }

        internal ClouderaHiveAdapter(XmlElement adapterElement) : base(adapterElement)
        {
            // Elements missing from older or partial XML fall back to these defaults rather than
            // failing, e.g. an absent ServiceName becomes "hive".
            this.DataSource = adapterElement.ReadElementString(DataSourceXmlLocalName, string.Empty);

            this.Capabilities = new ClouderaHiveCapabilities();
            string authenticationModeName = adapterElement.ReadElementString(AuthenticationModeXmlLocalName, "0");

            // The stored value is the method's Name, as written by WriteToXmlCore, resolved back
            // to a method object here.
            this.authenticationMethod = new ClouderaHiveAuthenticationMethods().Require(authenticationModeName);

            // WriteToXmlCore stores the enum as its integer, and Enum.TryParse accepts numeric
            // strings, so a saved "2" parses back to the member with value 2. Text that does not
            // parse at all falls back to Sasl.
            this.TransportMode = (Enum.TryParse<ThriftTransportType>(adapterElement.ReadElementString(TransportModeXmlLocalName, "1"), out var  xmlString)) ? xmlString : ThriftTransportType.Sasl;

            this.HttpPath = adapterElement.ReadElementString(HttpPathXmlLocalName, string.Empty);
            this.Realm = adapterElement.ReadElementString(RealmXmlLocalName, string.Empty);
            this.HostFqdn = adapterElement.ReadElementString(HostFqdnXmlLocalName, string.Empty);
            this.ServiceName = adapterElement.ReadElementString(ServiceNameXmlLocalName, DefaultServiceName);
        }

        internal ThriftTransportType TransportMode { get; set; }

        internal string HttpPath { get; set; }

        internal string Realm { get; set; }

        internal string HostFqdn { get; set; }

        internal string ServiceName { get; set; }

        internal string DataSource { get; private set; }

        protected override DataAdapterTypeIdentifier TypeIdentifierCore
        {
            get
            {
                return ClouderaHiveAdapterFactory.TypeIdSingleton;
            }
        }

        /// <summary>
        /// Keys "Database" and "Server" identify the connection; Server carries the raw data source
        /// including any ":port".
        /// </summary>
        protected override DataSourceInfo ConnectionInfoCore
        {
            get
            {
                return new DataSourceInfo(
                    new Dictionary<string, string>()
                    {
                        { "Database", this.Database },
                        { "Server", this.DataSource },
                    });
            }
        }

        protected override AdapterDisplayInfo AdapterDisplayInfoCore
        {
            get
            {
                // Empty or null optional settings are shown with the localized "not applicable"
                // text instead of a blank value.
                return new AdapterDisplayInfo(
                    new List<LocalizedKeyValuePair>()
                    {
                        new LocalizedKeyValuePair(Resources.DataSource, this.DataSource),
                        new LocalizedKeyValuePair(Resources.AuthenticationMethod, base.AuthenticationMethod.DisplayName),
                        new LocalizedKeyValuePair(Resources.TransportMode, GetTransportMode(TransportMode)),
                        !string.IsNullOrEmpty(Realm) ? new LocalizedKeyValuePair(Resources.Realm, Realm) : new LocalizedKeyValuePair(Resources.Realm, Resources.NotApplicable),
                        !string.IsNullOrEmpty(HostFqdn) ? new LocalizedKeyValuePair(Resources.HostFqdn, HostFqdn) : new LocalizedKeyValuePair(Resources.HostFqdn, Resources.NotApplicable),
                        !string.IsNullOrEmpty(ServiceName) ? new LocalizedKeyValuePair(Resources.ServiceName, ServiceName) : new LocalizedKeyValuePair(Resources.ServiceName, Resources.NotApplicable),
                        !string.IsNullOrEmpty(HttpPath) ? new LocalizedKeyValuePair(Resources.HttpPath, HttpPath) : new LocalizedKeyValuePair(Resources.HttpPath, Resources.NotApplicable),
                        new LocalizedKeyValuePair(Resources.Database, this.Database)
                    });
            }
        }

        protected override DataAdapterAuthenticationMethod AuthenticationMethodCore
        {
            get
            {
                return authenticationMethod;
            }
        }

        /// <summary>
        /// The realm, host FQDN and service name Kerberos keys are added for every authentication
        /// method, not just Kerberos.
        /// </summary>
        public static string BuildConnectionString(DataAdapterAuthenticationMethod authenticationMethod, AdapterCredentialsValue credentials, string dataSource, string database, string realm, string hostFqdn, string serviceName, ThriftTransportType transportType, string httpPath)
        {
            // Splits on the first colon only: "node1:21050" gives host "node1" and port "21050";
            // "node1" gives port "10000"; "a:b:c" gives host "a" and port "b:c".
            string[] split = dataSource.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string host = split[0];
            string port = split.Length > 1 && !string.IsNullOrWhiteSpace(split[1]) ? split[1] : DefaultPort;

            var builder = new OdbcConnectionStringBuilder();
            builder.Driver = ClouderaHiveAdapterFactory.InstalledDriver;

            if (authenticationMethod == ClouderaHiveAuthenticationMethods.KerberosAuthentication)
            {
                // With Kerberos the identity comes from the integrated login, so the caller must
                // pass no credentials.
                Robustness.Validate(credentials == null, "Credentials should not be supplied when using Kerberos.");
            }

            builder.Add("HiveServerType", "2");
            builder.Add("Host", host);
            builder.Add("Port", port);
            builder.Add("KrbHostFQDN", hostFqdn);
            builder.Add("KrbRealm", realm);
            // An empty or null service name falls back to "hive", the same default the XML reader
            // uses.
            builder.Add("KrbServiceName", string.IsNullOrEmpty(serviceName) ? DefaultServiceName : serviceName);

            if (credentials != null)
            {
                if (!string.IsNullOrWhiteSpace(credentials.Username))
                {
                    // The user name is sent only when it has visible characters, and is trimmed.
                    builder.Add("UID", credentials.Username.Trim());
                }

                // With UserNameAuthentication only UID is sent. Any supplied password is dropped.
                if (credentials.Password != null && authenticationMethod != ClouderaHiveAuthenticationMethods.UserNameAuthentication)
                {
                    builder.Add("PWD", credentials.Password);
                }
            }

            if (!string.IsNullOrEmpty(database))
            {
                builder.Add("Schema", database);
            }

            // The SSL variant is not a separate mechanism for the driver: it sends SSL=1 plus the
            // AuthMech of the plain user name and password method.
            if (authenticationMethod == ClouderaHiveAuthenticationMethods.UserNamePasswordWithSslAuthentication)
            {
                builder.Add("SSL", 1);
                builder.Add("AuthMech", ClouderaHiveAuthenticationMethods.UserNamePasswordAuthentication.Name);
            }
            else
            {
                builder.Add("AuthMech", authenticationMethod.Name);
            }

            // Sasl is the one transport that adds no ThriftTransport key. Other transports send
            // their integer enum value.
            if (transportType != ThriftTransportType.Sasl)
            {
                builder.Add("ThriftTransport", ((int)transportType).ToString(CultureInfo.CurrentCulture));
            }

            if (transportType == ThriftTransportType.Http)
            {
                // The key is the same text as the XML element name, "HttpPath". The path is sent
                // only for the Http transport.
                builder.Add(HttpPathXmlLocalName, httpPath.Trim());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Localized label for display. Values outside the three known transports show as an empty
        /// string.
        /// </summary>
        public static string GetTransportMode(ThriftTransportType type)
        {
            switch (type)
            {
                case ThriftTransportType.Binary:
                    return Resources.TransportModeBinary;
                case ThriftTransportType.Sasl:
                    return Resources.TransportModeSasl;
                case ThriftTransportType.Http:
                    return Resources.TransportModeHttp;
                default:
                    return string.Empty;
            }
        }

        public string BuildConnectionString(AdapterCredentialsValue credentials)
        {
            return BuildConnectionString(base.AuthenticationMethod, credentials, this.DataSource, base.Database, this.Realm, this.HostFqdn, this.ServiceName, this.TransportMode, this.HttpPath);
        }

        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
        {
            // Credential tests pass null for realm, host FQDN and service name, so the service
            // name falls back to "hive".
            string connectionString = BuildConnectionString(base.AuthenticationMethod, credentials, this.DataSource, base.Database, null, null, null, this.TransportMode, this.HttpPath);
            return TestCredentials(connectionString);
        }

        protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore()
        {
            // Integrated security passes no credentials and keeps the stored Kerberos settings,
            // matching the Kerberos check in BuildConnectionString.
            string connectionString = BuildConnectionString(base.AuthenticationMethod, null, this.DataSource, base.Database, this.Realm, this.HostFqdn, this.ServiceName, this.TransportMode, this.HttpPath);
            return TestCredentials(connectionString);
        }

        private static DataAdapterMethodError TestCredentials(string connectionString)
        {
            // The connection only lives for the test attempt and is disposed when it returns.
            using (var connection = new OdbcConnection(connectionString))
            {
                return ClouderaHiveAdapterConnection.TryOpenConnection(connection);
            }
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            return new ClouderaHiveAdapterConnection(this, executionContext, credentials);
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            base.WriteToXmlCore(writer);
            writer.WriteElementString(DataSourceXmlLocalName, this.DataSource);
            writer.WriteElementString(AuthenticationModeXmlLocalName, this.authenticationMethod.Name);
            // Written as the enum's integer so the XML constructor can parse it back.
            writer.WriteElementString(TransportModeXmlLocalName, ((int)TransportMode).ToString(CultureInfo.CurrentCulture));

            // HttpPath is saved only for Http and the Kerberos fields only for Kerberos. On reload
            // the others take the reader's defaults: empty text, and "hive" for the service name.
            if (TransportMode == ThriftTransportType.Http)
            {
                writer.WriteElementString(HttpPathXmlLocalName, HttpPath);
            }

            if (authenticationMethod == ClouderaHiveAuthenticationMethods.KerberosAuthentication)
            {
                writer.WriteElementString(RealmXmlLocalName, Realm);
                writer.WriteElementString(HostFqdnXmlLocalName, HostFqdn);
                writer.WriteElementString(ServiceNameXmlLocalName, ServiceName);
            }
        }

        /// <summary>
        /// Tells the base class to use the adapter's own prompt model from
        /// CreateCredentialsPromptModelCore.
        /// </summary>
        protected override bool HasCustomCredentialsPromptModelCore()
        {
            return true;
        }

        protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
        {
            return new ClouderaHiveCredentialsPromptModel(executionContext, this, options);
        }
    }
}
