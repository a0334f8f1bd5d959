/*
 * Shared base for PostgreSQL-family ODBC adapters: it holds the connection target, SSL settings
 * and sign-in method, reads and writes them as XML, and turns them into an ODBC connection string.
 * Both constructors set these values and then call the derived class's resource, capability and
 * type-mapping hooks in a fixed order. BuildConnectionString is the single path from settings to
 * connection string. GetConnectionString wraps it, and the credential tests open a short-lived
 * connection with its result. Driver-name prefixes decide which connection keys and which password
 * escaping are used. Embedded text resources are loaded by namespace-qualified name.
 */
namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
    using log4net;

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.Odbc;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Xml;

    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Adapters.Internals;
    using Elteno.Dxp.Data.Adapters.Internals.Common;
    using Elteno.Dxp.Data.Adapters.PostgreSqlBase.Properties;
    using Elteno.Dxp.Xml;

    [ImmutableObject(true)]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "GBSEC-32125")]
    internal abstract class PostgreSqlBaseAdapter : DatabaseAdapter
    {
        /// <summary>
        /// In seconds. TestCredentials passes this when probing a connection, separately from the
        /// ConnectionTimeout value that derived classes expose.
        /// </summary>
        public const int DefaultConnectionTimeout = 120;
        public const int DefaultCommandTimeout = 1800;

        /// <summary>
        /// Written as the Database key of the connection string whenever the adapter's database is
        /// null or empty.
        /// </summary>
        protected const string DefaultDatabase = "postgres";
        /// <summary>
        /// Port text that is parsed when the data source has no colon after its first character, so
        /// "dbhost" connects on 5432.
        /// </summary>
        protected const string DefaultPort = "5432";

        /// <summary>
        /// These local names are shared by the XML constructor and WriteToXmlCore, so renaming one
        /// stops saved adapters from reading back. SslModeXmlLocalName also serves as the
        /// connection-string key.
        /// </summary>
        protected const string DataSourceXmlLocalName = "DataSource";
        protected const string SslModeXmlLocalName = "SslMode";
        protected const string AuthenticationMethodXmlLocalName = "AuthenticationMethod";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(PostgreSqlBaseAdapter));

        /// <summary>
        /// Gets Application Connection Timeout (Sec)
        /// </summary>
        public abstract int ConnectionTimeout { get; }

        /// <summary>
        /// Gets the Query Execution Timeout (Sec)
        /// </summary>
        public abstract int CommandTimeout { get; }

        /// <summary>
        /// Derived classes fill the Resource* strings, capabilities and type mappings here. Both
        /// constructors call these hooks before the derived constructor body has run, so the hooks
        /// must not rely on state that body sets.
        /// </summary>
        protected abstract void InitializeResources();

        protected abstract void InitializeCapabilities();

        protected abstract void InitializeTypeMappings();

        /// <summary>
        /// Defaults to database authentication with SSL disabled. The XML constructor instead falls
        /// back to Windows authentication when no method is stored.
        /// </summary>
        protected PostgreSqlBaseAdapter() : this(string.Empty, string.Empty, SslMode.Disable, null, PostgreSqlAuthenticationMethods.DatabaseAuthentication)
        {
        }

        protected PostgreSqlBaseAdapter(string database, string dataSource, SslMode sslMode, EmbeddedCertificateFile sslRootCert, DataAdapterAuthenticationMethod authenticationMethod) : base(database)
        {
            this.DataSource = dataSource;
            this.SslMode = sslMode;
            this.SslRootCert = sslRootCert;
            AuthenticationMethod = authenticationMethod;

            // Order matters: TypeMappings is created only after resources and capabilities are set
            // up. InitializeTypeMappings runs last so it can fill that fresh instance.
            this.InitializeResources();
            this.InitializeCapabilities();
            this.TypeMappings = new PostgreSqlBaseTypeMapping();
            this.InitializeTypeMappings();
        }

        protected PostgreSqlBaseAdapter(XmlElement adapterElement) : base(adapterElement)
        {
            // A missing DataSource element yields an empty string, not null.
            this.DataSource = adapterElement.ReadElementString(DataSourceXmlLocalName, string.Empty);
            this.SslRootCert = EmbeddedCertificateFile.TryCreateFromXml(adapterElement);

            // Enum.TryParse accepts both member names and the integer form that WriteToXmlCore
            // writes. If the element is missing or does not parse, SslMode keeps the enum's
            // default value.
            string sslModeString = adapterElement.ReadElementString(SslModeXmlLocalName, null);
            if (sslModeString != null && System.Enum.TryParse(sslModeString, out SslMode sslModeValue))
            {
                this.SslMode = sslModeValue;
            }

            // Stored values may be the numeric codes "0" and "1", which are mapped here to the
            // Windows and database method names. Any other text passes through unchanged.
            string authenticationMethod = adapterElement.ReadElementString(AuthenticationMethodXmlLocalName, null);
            switch (authenticationMethod)
            {
                case "0":
                    authenticationMethod = PostgreSqlAuthenticationMethods.WindowsAuthentication.ToString();
                    break;
                case "1":
                    authenticationMethod = PostgreSqlAuthenticationMethods.DatabaseAuthentication.ToString();
                    break;
            }

            // A non-empty name is passed to Require on a fresh PostgreSqlAuthenticationMethods
            // set. A missing or empty element means Windows authentication.
            if (!string.IsNullOrEmpty(authenticationMethod))
            {
                AuthenticationMethod = new PostgreSqlAuthenticationMethods().Require(authenticationMethod);
            }
            else
            {
                AuthenticationMethod = PostgreSqlAuthenticationMethods.WindowsAuthentication;
            }

            // Same hook order as the other constructor. SslRootCert and AuthenticationMethod are
            // already set when the hooks run.
            this.InitializeResources();
            this.InitializeCapabilities();
            this.TypeMappings = new PostgreSqlBaseTypeMapping();
            this.InitializeTypeMappings();
        }

        /// <summary>
        /// Set by derived classes. BuildConnectionString writes it as the Driver key and chooses
        /// its key scheme from its prefix, so it must be non-null before a connection string is
        /// built, or StartsWith throws.
        /// </summary>
        public string DriverName { get; protected set; }

        public string AdapterName { get; protected set; }

        public string DataSource { get; protected set; }

        public SslMode SslMode { get; protected set; }

        /// <summary>
        /// Assignable only in constructors. Null means no root certificate path is added to the
        /// connection string.
        /// </summary>
        public EmbeddedCertificateFile SslRootCert { get; }

        public DataAdapterAuthenticationMethod AuthenticationMethod { get; private set; }

        /// <summary>
        /// Localized labels filled by InitializeResources. The display info below uses the data
        /// source, database, SSL mode and authentication method labels.
        /// </summary>
        public string ResourceDataSource { get; protected set; }


        public string ResourceDatabase { get; protected set; }

        public string ResourceSslMode { get; protected set; }

        public string ResourceAuthenticationMethod { get; protected set; }

        public string ResourceWindowsAuthentication { get; protected set; }

        public string ResourceDatabaseAuthentication { get; protected set; }

        public string ResourceFunctionDescription { get; protected set; }

        public string ResourceOperatorDescription { get; protected set; }

        public string ResourceSNFunctionDescription { get; protected set; }

        public string ResourceTimeFunctionDescription { get; protected set; }

        public string ResourceParameterAssignmentError { get; protected set; }

        public string ResourceParameterAssignmentErrorDetail { get; protected set; }

        public string ResourceParameterMismatch { get; protected set; }

        public string ResourceParameterMismatchDetail { get; protected set; }

        public string ResourceDataTypeUnsupported { get; protected set; }

        public string ResourceDataTypeUnsupportedDetail { get; protected set; }

        public string ResourceParameterTypeUnsupported { get; protected set; }

        public IReadOnlyCollection<string> ReservedWords { get; protected set; }

        public PostgreSqlBaseTypeMapping TypeMappings { get; private set; }

        protected override DataAdapterAuthenticationMethod AuthenticationMethodCore => AuthenticationMethod;

        /// <summary>
        /// Server carries the whole data source text, including any ":port" suffix, because no
        /// host/port splitting happens here.
        /// </summary>
        protected override DataSourceInfo ConnectionInfoCore
        {
            get
            {
                var properties = new Dictionary<string, string>()
                {
                    ["Database"] = Database,
                    ["Server"] = DataSource,
                };
                return new DataSourceInfo(properties);
            }
        }

        /// <summary>
        /// Pairs each localized label with its current value. The SSL mode is shown by its
        /// connection-string name, such as "verify-full".
        /// </summary>
        protected override AdapterDisplayInfo AdapterDisplayInfoCore
            => new AdapterDisplayInfo(new List<LocalizedKeyValuePair>() {
                new LocalizedKeyValuePair(ResourceDataSource, DataSource),
                new LocalizedKeyValuePair(ResourceAuthenticationMethod, AuthenticationMethod.DisplayName),
                new LocalizedKeyValuePair(ResourceSslMode, GetSslModeName(SslMode)),
                new LocalizedKeyValuePair(ResourceDatabase, Database),
            });

        /// <summary>
        /// Reads an entire embedded resource as text. A missing resource, or any read failure, is
        /// logged with the resource name and then rethrown with its original stack.
        /// </summary>
        public static string LoadResource(Assembly assembly, string fileFullName)
        {
            try
            {
                using (var stream = assembly.GetManifestResourceStream(fileFullName))
                {
                    if (stream == null)
                    {
                        throw new InvalidOperationException("The embedded resource is null.");
                    }

                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(Strings.FormatInvariant("Unable to load resources <{0}>.", fileFullName), ex);
                throw;
            }
        }

        /// <summary>
        /// Convenience overload that takes every connection setting from the adapter itself.
        /// </summary>
        public static OdbcConnectionStringBuilder BuildConnectionString(PostgreSqlBaseAdapter adapter, AdapterCredentialsValue credentials, ICertificateFileManager certificateFileManager)
        {
            return BuildConnectionString(adapter.DriverName, credentials, adapter.DataSource, adapter.Database, adapter.SslMode, adapter.SslRootCert, adapter.AuthenticationMethod, certificateFileManager);
        }

        public static OdbcConnectionStringBuilder BuildConnectionString(string driverName, AdapterCredentialsValue credentials, string dataSource, string database, SslMode sslMode, EmbeddedCertificateFile sslRootCert, DataAdapterAuthenticationMethod authenticationMethod, ICertificateFileManager certificateFileManager)
        {
            // Splits at the last colon, so "dbhost:5433" gives host "dbhost" and port 5433. With
            // no colon, or a colon only at index 0, the whole text becomes the host and the port
            // is 5432.
            int separatorIndex = dataSource.LastIndexOf(':');
            string host = separatorIndex > 0 ? dataSource.Substring(0, separatorIndex) : dataSource;
            // A non-numeric port, as in "dbhost:abc", leaves the port at 0 instead of failing
            // here.
            if (!int.TryParse(separatorIndex > 0 ? dataSource.Substring(separatorIndex + 1) : DefaultPort, out int port))
            {
                port = 0;
            }

            var odbcConnectionStringBuilder = new OdbcConnectionStringBuilder();
            // Driver names with this prefix use a different key set (HostName, PortNumber,
            // LogonID, Password) and receive the password unescaped.
            if (driverName.StartsWith("DataDirect", StringComparison.OrdinalIgnoreCase))
            {
                odbcConnectionStringBuilder.Add("Driver", driverName);
                odbcConnectionStringBuilder.Add("HostName", host);
                odbcConnectionStringBuilder.Add("PortNumber", port);
                if (credentials != null)
                {
                    odbcConnectionStringBuilder.Add("LogonID", credentials.Username);
                    odbcConnectionStringBuilder.Add("Password", credentials.Password);
                }
            }
            else
            {
                // Every other driver gets the Server, Port, Uid and Pwd keys, plus BoolsAsChar=0.
                odbcConnectionStringBuilder.Add("Driver", driverName);
                odbcConnectionStringBuilder.Add("Server", host);
                odbcConnectionStringBuilder.Add("Port", port);
                odbcConnectionStringBuilder.Add("BoolsAsChar", 0);
                if (credentials != null)
                {
                    odbcConnectionStringBuilder.Add("Uid", credentials.Username);
                    // Drivers matching this prefix receive the raw password. All others get it
                    // escaped by EscapeConnectionStringPassword.
                    if (driverName.StartsWith("Amazon Redshift", StringComparison.OrdinalIgnoreCase))
                    {
                        odbcConnectionStringBuilder.Add("Pwd", credentials.Password);
                    }
                    else
                    {
                        odbcConnectionStringBuilder.Add("Pwd", EscapeConnectionStringPassword(credentials.Password));
                    }
                }
            }

            // Integrated security is "true" only when no credentials are passed and the method is
            // Windows. Null credentials with database authentication give "false" and no login
            // keys at all.
            odbcConnectionStringBuilder.Add("IntegratedSecurity", credentials == null && authenticationMethod == PostgreSqlAuthenticationMethods.WindowsAuthentication ? "true" : "false");

            // Unrecognized modes map to an empty name, which is still written to the connection
            // string.
            var sslModeName = GetSslModeName(sslMode);
            odbcConnectionStringBuilder.Add(SslModeXmlLocalName, sslModeName);
            // The root certificate file is produced only when SSL is not disabled and a
            // certificate is configured. Backslashes become forward slashes before the path is
            // embedded in the Pqopt value.
            if (sslMode != SslMode.Disable && sslRootCert != null)
            {
                try
                {
                    var sslRootCertFilePath = certificateFileManager.GetOrCreateCertificateFile(sslRootCert);
                    odbcConnectionStringBuilder.Add("Pqopt", "{sslrootcert=" + sslRootCertFilePath.Replace('\\', '/') + "}");
                }
                catch (InvalidOperationException ex)
                {
                    // The inner exception's message is preferred as the more specific cause. The
                    // failure is rethrown as a connection error that carries the localized text.
                    var errorMessage = ex.InnerException?.Message ?? ex.Message;
                    var formattedError = Localization.Format(Resources.CreateOrGetCerificateFileErrorMessage, errorMessage);
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.Error("The Certificate file handling failed.", ex);
                    }
                    throw new DataAdapterMethodException(DataAdapterMethodError.CreateConnectionUnknownError(formattedError));
                }
            }

            odbcConnectionStringBuilder.Add("Database", string.IsNullOrEmpty(database) ? DefaultDatabase : database);

            return odbcConnectionStringBuilder;
        }

        /// <summary>
        /// Maps each mode to the sslmode text that PostgreSQL drivers expect. RequireOrThrow has no
        /// form of its own and shares "require", and any other value gives an empty string.
        /// </summary>
        public static string GetSslModeName(SslMode sslMode)
        {
            switch (sslMode)
            {
                case SslMode.Disable:
                    return "disable";

                case SslMode.Allow:
                    return "allow";

                case SslMode.Prefer:
                    return "prefer";

                case SslMode.Require:
                case SslMode.RequireOrThrow:
                    return "require";

                case SslMode.VerifyCA:
                    return "verify-ca";

                case SslMode.VerifyFull:
                    return "verify-full";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Virtual so derived adapters can change the result. Both credential tests below build
        /// their connection string through this method.
        /// </summary>
        public virtual string GetConnectionString(AdapterCredentialsValue credentials, ICertificateFileManager certificateFileManager, IAdapterPreferences preferenceService)
        {
            var connectionStringBuilder = BuildConnectionString(this, credentials, certificateFileManager);
            return connectionStringBuilder.ConnectionString;
        }

        /// <summary>
        /// Resource names are namespace-qualified, so "Foo.txt" is looked up as
        /// "Elteno.Dxp.Data.Adapters.PostgreSqlBase.Foo.txt" in the assembly that contains this
        /// class.
        /// </summary>
        internal static string LoadResource(string fileName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var fileFullName = $"Elteno.Dxp.Data.Adapters.PostgreSqlBase.{fileName}";

            return LoadResource(assembly, fileFullName);
        }

        /// <summary>
        /// Opens and then disposes a short-lived ODBC connection with the fixed 120-second timeout,
        /// and returns whatever error value TryOpenConnection reports.
        /// </summary>
        protected static DataAdapterMethodError TestCredentials(string connectionString)
        {
            using (var connection = new OdbcConnection(connectionString))
            {
                return PostgreSqlBaseAdapterConnection.TryOpenConnection(connection, DefaultConnectionTimeout);
            }
        }

        /// <summary>
        /// SslMode is written as its integer value, which the XML constructor's Enum.TryParse reads
        /// back. The certificate element is left out when none is set.
        /// </summary>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            base.WriteToXmlCore(writer);
            var formatProvider = CultureInfo.InvariantCulture;

            writer.WriteElementString(DataSourceXmlLocalName, DataSource);
            writer.WriteElementString(AuthenticationMethodXmlLocalName, AuthenticationMethod.ToString());
            writer.WriteElementString(SslModeXmlLocalName, ((int)SslMode).ToString(formatProvider));
            this.SslRootCert?.WriteToXml(writer);
        }

        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials, IDataAdapterExecutionContext executionContext)
        {
            return TestCredentials(GetConnectionString(credentials, executionContext.GetService<ICertificateFileManager>(), executionContext.GetService<IAdapterPreferences>()));
        }

        /// <summary>
        /// Passing null credentials leaves out the login keys, and it turns IntegratedSecurity on
        /// only under Windows authentication.
        /// </summary>
        protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore(IDataAdapterExecutionContext executionContext)
        {
            return TestCredentials(GetConnectionString(null, executionContext.GetService<ICertificateFileManager>(), executionContext.GetService<IAdapterPreferences>()));
        }

        /// <summary>
        /// Percent-encodes characters that would break the connection string, then turns spaces
        /// into '+'. '%' is replaced first so the escapes added later are not encoded again. '+' is
        /// escaped before spaces become '+', so "a b+c" becomes "a+b%2bc". Null or empty passwords
        /// are returned unchanged.
        /// </summary>
        private static string EscapeConnectionStringPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return password;
            }

            return password
                .ReplaceOrdinal("%", "%25")
                .ReplaceOrdinal("{", "%7b")
                .ReplaceOrdinal("}", "%7d")
                .ReplaceOrdinal("+", "%2b")
                .ReplaceOrdinal(";", "%3b")
                .ReplaceOrdinal(" ", "+");
        }
    }
}
