/*
 * Describes a connection to an Impala server through the installed ODBC driver. Its settings come
 * either from constructor arguments or from an XML adapter element, and WriteToXmlCore writes them
 * back under the same element names so that a saved adapter reloads the same way.
 * BuildConnectionString combines the settings with optional credentials to produce the ODBC
 * connection string that both connecting and credential testing use. Kerberos adapters take the
 * integrated-security path and must receive no credentials, while the other modes pass the
 * caller's user name and password. The display info lists the same settings as localized pairs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Globalization;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Impala.Properties;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Impala
{
    /// <summary>
    /// Represent an Impala data adapter.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class ImpalaAdapter : DatabaseAdapter
    {
        /// <summary>
        /// Seconds allowed for opening a connection; it is also the fallback when the XML element
        /// is absent, and the builder's default.
        /// </summary>
        public const int DefaultConnectionTimeout = 120; // seconds

        /// <summary>
        /// Seconds allowed for a command; it plays the same fallback and default role as the
        /// connection timeout.
        /// </summary>
        public const int DefaultCommandTimeout = 1800; // seconds

        /// <summary>
        /// Element local names shared by the XML constructor and WriteToXmlCore; renaming one stops
        /// previously saved adapters from reading that value back.
        /// </summary>
        private const string SettingsConnectionTimeoutXmlLocalName = "ConnectionTimeout";
        private const string SettingsCommandTimeoutXmlLocalName = "CommandTimeout";
        private const string DataSourceXmlLocalName = "DataSource";
        private const string AuthenticationModeXmlLocalName = "AuthenticationMode";
        private const string RealmXmlLocalName = "Realm";
        private const string HostFqdnXmlLocalName = "HostFqdn";
        private const string ServiceNameXmlLocalName = "ServiceName";
        private const string UseSslXmlLocalName = "UseSsl";
        private const string UseSaslXmlLocalName = "UseSasl";
        private const string TransportModeXmlLocalName = "TransportMode";
        private const string HttpPathXmlLocalName = "HttpPath";

        /// <summary>
        /// Used as the Kerberos service name when none is stored or supplied.
        /// </summary>
        private const string DefaultServiceName = "impala";
        /// <summary>
        /// Port used when the data source has no colon-separated port part.
        /// </summary>
        private const string DefaultPort = "21050";

        /// <summary>
        /// Host, optionally followed by a colon and a port; the two are split apart only when a
        /// connection string is built.
        /// </summary>
        private readonly string dataSource;

        /// <summary>
        /// Only the four basic settings are set here; authentication, SSL, SASL, Kerberos and
        /// transport settings start at their type defaults and must be assigned through the
        /// internal setters afterwards, as the builder does.
        /// </summary>
        public ImpalaAdapter(string database, string dataSource, int connectionTimeout, int commandTimeout)
            : base(database)
        {
            this.dataSource = dataSource;
            this.ConnectionTimeout = connectionTimeout;
            this.CommandTimeout = commandTimeout;
            this.Capabilities = new ImpalaCapabilities();
        }

        /// <summary>
        /// Every read supplies a fallback, so a missing element yields a default rather than an
        /// error; malformed text is different, since Convert.ToBoolean and int.Parse throw on
        /// values they cannot parse.
        /// </summary>
        internal ImpalaAdapter(System.Xml.XmlElement adapterElement) : base(adapterElement)
        {
            this.dataSource = adapterElement.ReadElementString(DataSourceXmlLocalName, string.Empty);
            this.Capabilities = new ImpalaCapabilities();

            this.UseSsl = Convert.ToBoolean(adapterElement.ReadElementString(UseSslXmlLocalName, bool.FalseString), CultureInfo.InvariantCulture);
            this.UseSasl = Convert.ToBoolean(adapterElement.ReadElementString(UseSaslXmlLocalName, bool.FalseString), CultureInfo.InvariantCulture);

            // If parsing fails, AuthenticationMethod keeps its default value.
            if (ImpalaAuthenticationType.TryParse(adapterElement.ReadElementString(AuthenticationModeXmlLocalName, "0"), out ImpalaAuthenticationType impalaAuthenticationType))
            {
                this.AuthenticationMethod = impalaAuthenticationType;
            }

            // Kerberos-only elements are read just in Kerberos mode, matching WriteToXmlCore,
            // which writes them only then; in other modes Realm, HostFqdn and ServiceName stay
            // null.
            if (this.AuthenticationMethod == ImpalaAuthenticationType.KerberosAuthentication)
            {
                this.Realm = adapterElement.ReadElementString(RealmXmlLocalName, string.Empty);
                this.HostFqdn = adapterElement.ReadElementString(HostFqdnXmlLocalName, string.Empty);
                this.ServiceName = adapterElement.ReadElementString(ServiceNameXmlLocalName, DefaultServiceName);
            }

            this.ConnectionTimeout = int.Parse(adapterElement.ReadElementString(SettingsConnectionTimeoutXmlLocalName, DefaultConnectionTimeout.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            this.CommandTimeout = int.Parse(adapterElement.ReadElementString(SettingsCommandTimeoutXmlLocalName, DefaultCommandTimeout.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);

            // HttpPath is read in every mode, but WriteToXmlCore writes it only for HTTP
            // transport, so for other transports it reloads as an empty string.
            this.HttpPath = adapterElement.ReadElementString(HttpPathXmlLocalName, string.Empty);

            // The transport element is written only for HTTP, so when it is absent the "0" text is
            // parsed instead; on a failed parse TransportMode keeps its default.
            if (ImpalaTransportType.TryParse(adapterElement.ReadElementString(TransportModeXmlLocalName, "0"), out ImpalaTransportType impalaTransportMode))
            {
                this.TransportMode = impalaTransportMode;
            }
        }

        /// <summary>
        /// Gets or sets the authentication mode.
        /// </summary>
        internal ImpalaAuthenticationType AuthenticationMethod { get; set; }

        internal bool UseSasl { get; set; }

        internal bool UseSsl { get; set; }

        internal string Realm { get; set; }

        internal string HostFqdn { get; set; }

        internal string ServiceName { get; set; }

        internal string HttpPath { get; set; }

        internal ImpalaTransportType TransportMode { get; set; }

        internal string DataSource
        {
            get { return this.dataSource; }
        }

        internal int ConnectionTimeout { get; }

        internal int CommandTimeout { get; }

        protected override DataAdapterTypeIdentifier TypeIdentifierCore
        {
            get { return ImpalaAdapterFactory.TypeIdSingleton; }
        }

        protected override DataSourceInfo ConnectionInfoCore
        {
            get
            {
                // Exposes only database and server; the server value is the raw data source text,
                // with any port still attached.
                return new DataSourceInfo(new Dictionary<string, string>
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
                // Any value other than Http is shown with the binary label.
                string LocalizedTransportMode(ImpalaTransportType transportType)
                {
                    return (transportType == ImpalaTransportType.Http) ? Resources.TransportModeHttp : Resources.TransportModeBinary;
                }

                string LocalizedBool(bool e)
                {
                    return e.ToString(CultureInfo.CurrentCulture);
                }

                var displayInfo = new List<LocalizedKeyValuePair>();

                displayInfo.Add(
                    new LocalizedKeyValuePair(
                        Resources.DataSource,
                        this.DataSource));

                displayInfo.Add(
                    new LocalizedKeyValuePair(
                        Resources.AuthenticationMethod,
                        ImpalaAdapter.GetAuthenticationMode(this.AuthenticationMethod)));


                // Non-Kerberos adapters still get Realm, HostFqdn and ServiceName rows, marked not
                // applicable, so the set of rows stays the same apart from the optional HTTP path.
                if (AuthenticationMethod == ImpalaAuthenticationType.KerberosAuthentication)
                {
                    displayInfo.Add(
                        new LocalizedKeyValuePair(
                            Resources.Realm,
                            this.Realm));

                    displayInfo.Add(
                        new LocalizedKeyValuePair(
                            Resources.HostFqdn,
                            this.HostFqdn));

                    displayInfo.Add(
                        new LocalizedKeyValuePair(
                            Resources.ServiceName,
                            this.ServiceName));
                }
                else
                {
                    displayInfo.Add(
                        new LocalizedKeyValuePair(
                            Resources.Realm,
                            Resources.NotApplicable));

                    displayInfo.Add(
                        new LocalizedKeyValuePair(
                            Resources.HostFqdn,
                            Resources.NotApplicable));

                    displayInfo.Add(
                        new LocalizedKeyValuePair(
                            Resources.ServiceName,
                            Resources.NotApplicable));

                }

                displayInfo.Add(
                    new LocalizedKeyValuePair(
                        Resources.TransportMode,
                        LocalizedTransportMode(this.TransportMode)));
                
                // The HTTP path row appears whenever a path is set, regardless of the transport
                // mode.
                if (!string.IsNullOrEmpty(this.HttpPath))
                {
                    displayInfo.Add(
                        new LocalizedKeyValuePair(
                            Resources.HttpPath,
                            this.HttpPath));
                }

                displayInfo.Add(
                    new LocalizedKeyValuePair(
                        Resources.UseSASL,
                        LocalizedBool(this.UseSasl)));

                displayInfo.Add(
                    new LocalizedKeyValuePair(
                        Resources.UseSSL,
                        LocalizedBool(this.UseSsl)));

                displayInfo.Add(
                    new LocalizedKeyValuePair(
                        Resources.Database,
                        this.Database));

                return new AdapterDisplayInfo(displayInfo);
            }
        }

        protected override bool UsesCredentialsCore
        {
            // Every mode except no authentication counts as using credentials, Kerberos included,
            // even though Kerberos connection strings carry no user name.
            get { return this.AuthenticationMethod != ImpalaAuthenticationType.NoAuthentication; }
        }

        /// <summary>
        /// Builds the ODBC key-value string from explicit arguments, so no adapter instance is
        /// needed; keys are added one by one and builder.ToString joins them. For example,
        /// dataSource "node1:21051" with an empty database gives Host=node1, Port=21051 and
        /// Database=default.
        /// </summary>
        public static string BuildConnectionString(AdapterCredentialsValue credentials, string dataSource, string database, ImpalaAuthenticationType authenticationMethod, bool useSaslFlag, bool useSslFlag, string realm, string hostFqdn, string serviceName, ImpalaTransportType transportType, string httpPath)
        {
            OdbcConnectionStringBuilder builder = new OdbcConnectionStringBuilder
            {
                Driver = ImpalaAdapterFactory.InstalledDriver,
            };

            // Authentication type
            builder.Add("AuthMech", ((int)authenticationMethod).ToString(CultureInfo.CurrentCulture));

            // SASL used? 
            builder.Add("UseSASL", useSaslFlag ? 1 : 0);

            // The SSL key is written in both branches as 1 or 0, so the string always states the
            // choice explicitly.
            if (useSslFlag)
            {
                // Encrypted connection? Included to prevent common errors arising from selfsigned certificates or path issues
                builder.Add("SSL", 1);
                builder.Add("AllowSelfSignedServerCert", 1);
                builder.Add("CAIssuedCertNamesMismatch", 1);
            }
            else
            {
                builder.Add("SSL", 0);
            }

            // With null credentials neither UID nor PWD is added; the two are checked
            // independently, so a user name without a password adds UID alone.
            if (credentials?.Username != null)
            {
                // User
                builder.Add("UID", credentials.Username);
            }

            if (credentials?.Password != null)
            {
                // Password
                builder.Add("PWD", credentials.Password);
            }

            // Adding realm name
            if (authenticationMethod == ImpalaAuthenticationType.KerberosAuthentication)
            {                
                // These keys are added only in Kerberos mode; the non-Kerberos callers pass null
                // realm, FQDN and service name, and those nulls never reach the builder.
                builder.Add("KrbFQDN", hostFqdn);
                builder.Add("KrbRealm", realm);

                // Adding service name
                builder.Add("KrbServiceName", string.IsNullOrEmpty(serviceName) ? ImpalaAdapter.DefaultServiceName : serviceName);
            }

            // Database
            builder.Add("Database", string.IsNullOrEmpty(database) ? "default" : database);

            // Host and port
            string[] dataSourceSplit = dataSource.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
            // Split stops at two parts, so everything after the first colon becomes the port, and
            // with no colon the default port is used. An empty data source gives no parts, so
            // indexing the first one throws.
            builder.Add("Host", dataSourceSplit[0]);
            builder.Add("Port", dataSourceSplit.Length > 1 ? dataSourceSplit[1] : ImpalaAdapter.DefaultPort);

            // HTTP keys are added only for HTTP transport; otherwise no transport key is written
            // at all.
            if (transportType == ImpalaTransportType.Http)
            {
                builder.Add("transportMode", "http");
                builder.Add("httpPath", httpPath);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Maps the authentication type to its localized label for display; an unrecognized value
        /// gives an empty string.
        /// </summary>
        public static string GetAuthenticationMode(ImpalaAuthenticationType type)
        {
            switch (type)
            {
                case ImpalaAuthenticationType.NoAuthentication:
                    return Resources.NoAuthentication;

                case ImpalaAuthenticationType.KerberosAuthentication:
                    return Resources.KerberosAuthentication;

                case ImpalaAuthenticationType.UserNameAuthentication:
                    return Resources.UserNameAuthentication;

                case ImpalaAuthenticationType.UserNamePasswordAuthentication:
                    return Resources.UserNamePasswordAuthentication;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Kerberos takes the integrated-security path with the stored realm, FQDN and service
        /// name, and requires credentials to be null, a condition handed to Robustness.Validate;
        /// other modes pass the given credentials with null Kerberos fields.
        /// </summary>
        public string BuildConnectionString(AdapterCredentialsValue credentials)
        {
            if (this.AuthenticationMethod == ImpalaAuthenticationType.KerberosAuthentication)
            {
                Robustness.Validate(null == credentials, "Credentials should not be supplied when using Kerberos.");
                return this.GetIntegratedSecurityConnectionString();
            }

            return ImpalaAdapter.BuildConnectionString(credentials, this.dataSource, this.Database, this.AuthenticationMethod, this.UseSasl, this.UseSsl, null, null, null, this.TransportMode, this.HttpPath);
        }

        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
        {
            // Uses the same arguments as the non-Kerberos branch of the instance
            // BuildConnectionString, but without its Kerberos credentials check.
            string connectionString = BuildConnectionString(credentials, this.dataSource, this.Database, this.AuthenticationMethod, this.UseSasl, this.UseSsl, null, null, null, this.TransportMode, this.HttpPath);
            return this.TestCredentials(connectionString);
        }

        protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore()
        {
            // Always builds a Kerberos string, whatever the stored authentication method is.
            string connectionString = this.GetIntegratedSecurityConnectionString();
            return this.TestCredentials(connectionString);
        }

        protected override void WriteToXmlCore(System.Xml.XmlWriter writer)
        {
            // Writes every element the XML constructor reads; the Kerberos and transport elements
            // are written only under the conditions below.
            base.WriteToXmlCore(writer);
            writer.WriteElementString(DataSourceXmlLocalName, this.dataSource);
            // Stored as the enum's integer value in invariant culture, which the XML constructor
            // parses back with TryParse.
            writer.WriteElementString(AuthenticationModeXmlLocalName, ((int)AuthenticationMethod).ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(UseSslXmlLocalName, UseSsl ? bool.TrueString : bool.FalseString);
            writer.WriteElementString(UseSaslXmlLocalName, UseSasl ? bool.TrueString : bool.FalseString);

            if (this.AuthenticationMethod == ImpalaAuthenticationType.KerberosAuthentication)
            {
                writer.WriteElementString(RealmXmlLocalName, this.Realm);
                writer.WriteElementString(HostFqdnXmlLocalName, this.HostFqdn);
                writer.WriteElementString(ServiceNameXmlLocalName, this.ServiceName);
            }

            writer.WriteElementString(SettingsConnectionTimeoutXmlLocalName, this.ConnectionTimeout.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsCommandTimeoutXmlLocalName, this.CommandTimeout.ToString(CultureInfo.InvariantCulture));

            // Transport mode and HTTP path are saved only for HTTP; any other adapter reloads with
            // the "0" transport fallback and an empty HTTP path.
            if (this.TransportMode == ImpalaTransportType.Http)
            {
                writer.WriteElementString(TransportModeXmlLocalName, ((int)this.TransportMode).ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString(HttpPathXmlLocalName, this.HttpPath);
            }
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            return new ImpalaAdapterConnection(this, executionContext, credentials);
        }

        /// <summary>
        /// Returning true pairs with CreateCredentialsPromptModelCore, which supplies the
        /// Impala-specific prompt model.
        /// </summary>
        protected override bool HasCustomCredentialsPromptModelCore()
        {
            return true;
        }

        protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
        {
            return new ImpalaCredentialsPromptModel(executionContext, this, options);
        }

        /// <summary>
        /// The connection is disposed once the attempt returns, whether it opened or not; the
        /// outcome comes from TryOpenConnection as a DataAdapterMethodError, bounded by
        /// ConnectionTimeout.
        /// </summary>
        private DataAdapterMethodError TestCredentials(string connectionString)
        {
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                return ImpalaAdapterConnection.TryOpenConnection(connection, this.ConnectionTimeout);
            }
        }

        /// <summary>
        /// Serves both Kerberos connections and integrated-security tests; it always passes
        /// Kerberos as the method along with the stored Kerberos fields, which are null unless the
        /// adapter was loaded or built in Kerberos mode.
        /// </summary>
        private string GetIntegratedSecurityConnectionString()
        {
            return ImpalaAdapter.BuildConnectionString(null, this.dataSource, this.Database, ImpalaAuthenticationType.KerberosAuthentication, this.UseSasl, this.UseSsl, this.Realm, this.HostFqdn, this.ServiceName, this.TransportMode, this.HttpPath /* No username. Kerberos uses the ticket information */);
        }
    }
}
