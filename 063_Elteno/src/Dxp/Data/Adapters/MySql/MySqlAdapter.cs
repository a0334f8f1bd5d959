/*
 * Describes a connection to a MySQL-family server reached through an installed ODBC driver, and
 * turns its settings into ODBC connection strings. An adapter is built either from explicit values
 * or from a saved XML element, and WriteToXmlCore writes the same element names back. Its state is
 * set once in a constructor. GetConnectionString merges the credentials or authentication method,
 * a driver name looked up through MySqlAdapterFactory by System, the server and port, SSL options
 * and fixed tuning flags. ConnectCore hands the adapter to MySqlAdapterConnection, and the
 * credential tests open a short-lived OdbcConnection with the built string.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Xml;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;

using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.MySql.Properties;

using log4net;

namespace Elteno.Dxp.Data.Adapters.MySql
{
    /// <summary>
    ///  Represents a MySql data adapter.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class MySqlAdapter : DatabaseAdapter
    {
        /// <summary>
        /// Used only when resolving the CA certificate file fails in GetConnectionString, to log
        /// the exception before it is rethrown as a DataAdapterMethodException.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof (MySqlAdapter));

        /// <summary>
        ///  The default value for the ConvertZeroDateTime property.
        /// </summary>
        public const bool DefaultConvertZeroDateTime = false;

        /// <summary>
        ///  The default value for the connection lifetime.
        /// </summary>
        public const int DefaultConnectionLifetime = 0;

        /// <summary>
        ///  The default value for the CharacterSet property.
        /// </summary>
        public const string DefaultCharacterSet = "";

        /// <summary>
        ///  The default value for the ConnectionTimeout property.
        /// </summary>
        public const int DefaultConnectionTimeout = 120;

        /// <summary>
        ///  The default value for the DefaultCommandTimeout property.
        /// </summary>
        public const int DefaultDefaultCommandTimeout = 1800;

        /// <summary>
        /// Element names shared by the XML constructor and WriteToXmlCore, so a written adapter can
        /// be read back; renaming one breaks reading of existing files.
        /// </summary>
        private const string VersionXmlLocalName = "Version";
        private const string DataSourceXmlLocalName = "DataSource";
        private const string SettingsAllowZeroDateTimeXmlLocalName = "AllowZeroDateTime";
        private const string SettingsConvertZeroDateTimeXmlLocalName = "ConvertZeroDateTime";
        private const string SettingsCharacterSetXmlLocalName = "CharacterSet";
        private const string SettingsConnectionTimeoutXmlLocalName = "ConnectionTimeout";
        private const string SettingsDefaultCommandTimeoutXmlLocalName = "DefaultCommandTimeout";
        private const string SystemXmlLocalName = "System";
        private const string AuthenticationMethodXmlLocalName = "AuthenticationMethod";
        private const string SslModeXmlLocalName = "SslMode";

        /// <summary>
        /// Capabilities are derived from the system value here, so an adapter built through this
        /// constructor and one read from XML with the same system get equal capabilities.
        /// </summary>
        public MySqlAdapter(string database, string dataSource, bool convertZeroDateTime, string characterSet,
            int connectionTimeout, int defaultCommandTimeout, MySqlSystem system, SslModeEnum sslMode, EmbeddedCertificateFile caCert, DataAdapterAuthenticationMethod authenticationMethod)
            : base(database)
        {
            DataSource = dataSource;
            Capabilities = new MySqlCapabilities(system);
            ConvertZeroDateTime = convertZeroDateTime;
            CharacterSet = characterSet;
            ConnectionTimeout = connectionTimeout;
            DefaultCommandTimeout = defaultCommandTimeout;
            System = system;
            AuthenticationMethod = authenticationMethod;
            SslMode = sslMode;
            CaCert = caCert;
        }

        /// <summary>
        /// Missing elements fall back to the public Default constants, but a present and malformed
        /// value makes bool.Parse or int.Parse throw FormatException, so a bad file fails on load
        /// rather than at connect time.
        /// </summary>
        internal MySqlAdapter(XmlElement adapterElement, bool useDatabaseCredentials)
            : base(adapterElement)
        {
            DataSource = adapterElement.ReadElementString(DataSourceXmlLocalName, String.Empty);
            ConvertZeroDateTime = bool.Parse(adapterElement.ReadElementString(SettingsConvertZeroDateTimeXmlLocalName,
                DefaultConvertZeroDateTime.ToString(CultureInfo.InvariantCulture)));
            CharacterSet = adapterElement.ReadElementString(SettingsCharacterSetXmlLocalName, DefaultCharacterSet);
            // Parsed with the invariant culture to match the invariant formatting in
            // WriteToXmlCore; a missing element gives DefaultConnectionTimeout, 0.
            ConnectionTimeout = int.Parse(
                adapterElement.ReadElementString(SettingsConnectionTimeoutXmlLocalName,
                    DefaultConnectionTimeout.ToString(CultureInfo.InvariantCulture)),
                CultureInfo.InvariantCulture);
            DefaultCommandTimeout = int.Parse(
                adapterElement.ReadElementString(SettingsDefaultCommandTimeoutXmlLocalName,
                    DefaultDefaultCommandTimeout.ToString(CultureInfo.InvariantCulture)),
                CultureInfo.InvariantCulture);
            // A missing System element means plain MySql.
            System = adapterElement.ReadElementEnum(SystemXmlLocalName, MySqlSystem.MySql);
            // Must follow the System assignment, because Capabilities depends on the value just
            // read.
            Capabilities = new MySqlCapabilities(System);
            var authenticationMethodName =
                adapterElement.ReadElementString(AuthenticationMethodXmlLocalName, null);
            // An explicit method name is resolved by Require on a fresh
            // MySqlAuthenticationMethods. Without one, the caller's useDatabaseCredentials flag
            // chooses between UsernamePassword and IntegratedSecurity.
            if (!string.IsNullOrEmpty(authenticationMethodName))
            {
                AuthenticationMethod = new MySqlAuthenticationMethods().Require(authenticationMethodName);
            }
            else
            {
                AuthenticationMethod = useDatabaseCredentials
                    ? MySqlAuthenticationMethods.UsernamePassword
                    : MySqlAuthenticationMethods.IntegratedSecurity;
            }

            // Read before the SSL mode because the fallback mode depends on whether a certificate
            // was stored.
            CaCert = EmbeddedCertificateFile.TryCreateFromXml(adapterElement);
            // ReadElementString returns null when the element is absent, and Enum.TryParse then
            // fails, so files without SslMode reach the fallback branch.
            if (Enum.TryParse(adapterElement.ReadElementString(SslModeXmlLocalName, null), out SslModeEnum sslMode))
            {
                SslMode = sslMode;
            }
            else
            {
                // Fallback: VerifyCa when a CA certificate exists, otherwise Preferred. For
                // example, an element with an embedded certificate but no SslMode loads as
                // VerifyCa.
                SslMode = (CaCert != null) ? SslModeEnum.VerifyCa : SslModeEnum.Preferred;
            }
        }

        /// <summary>
        ///  Indicates if the adapter uses the MariaDB driver
        /// </summary>
        /// <remarks><p>True if the adapter uses MariaDB driver</p></remarks>
        public bool UsesMariaDBDriver
        {
            get
            {
                string driverName;
                // True only when the driver lookup reports no error and the driver name starts
                // with "MariaDB", ignoring case. Short-circuiting keeps driverName from being read
                // when the lookup failed.
                return TryGetInstalledDriverName(out driverName) == null &&
                       driverName.StartsWith("MariaDB", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        ///  Indicates if the adapter uses the Unicode driver
        /// </summary>
        /// <remarks><p>True if the adapter uses Unicode driver</p></remarks>
        public bool UsesUnicodeDriver
        {
            get
            {
                string driverName;
                // Same lookup as UsesMariaDBDriver, matching "Unicode" anywhere in the driver
                // name, ignoring case; a missing driver yields false.
                return TryGetInstalledDriverName(out driverName) == null &&
                       Strings.Contains(driverName, "Unicode", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        ///  The Data Source specified in the adapter's ConnectionString and the XML.
        /// </summary>
        public string DataSource { get; private set; }

        /// <summary>
        ///  The value of the ConvertZeroDateTime property specified in the adapter's ConnectionString and the XML.
        /// </summary>
        public bool ConvertZeroDateTime { get; private set; }

        /// <summary>
        ///  The value of the CharacterSet property specified in the adapter's ConnectionString and the XML.
        /// </summary>
        public string CharacterSet { get; private set; }

        /// <summary>
        ///  The value of the ConnectionTimeout property specified in the adapter's ConnectionString and the XML.
        /// </summary>
        public int ConnectionTimeout { get; private set; }

        /// <summary>
        ///  The value of the DefaultCommandTimeout property specified in the adapter's ConnectionString and the XML.
        /// </summary>
        public int DefaultCommandTimeout { get; private set; }

        /// <summary>
        ///  The value of the System property specified in the adapter's ConnectionString and the XML.
        /// </summary>
        public MySqlSystem System { get; }

        public DataAdapterAuthenticationMethod AuthenticationMethod { get; }

        public SslModeEnum SslMode { get; }

        public EmbeddedCertificateFile CaCert { get; }

        /// <summary>
        /// Credentials are reported as needed unless the method is NoAuthentication or no suitable
        /// ODBC driver is installed. The second case makes a missing driver look like an adapter
        /// that asks for no login.
        /// </summary>
        protected override bool UsesCredentialsCore
        {
            get
            {
                if (AuthenticationMethod == MySqlAuthenticationMethods.NoAuthentication)
                    return false;

                var result = TryGetInstalledDriverName(out var driverName);
                if (result != null)
                    return false;

                return true;
            }
        }

        protected override DataAdapterTypeIdentifier TypeIdentifierCore => MySqlAdapterFactory.TypeIdSingleton;

        /// <summary>
        /// Exposes the server under the key "Server" rather than "DataSource".
        /// </summary>
        protected override DataSourceInfo ConnectionInfoCore =>
            new DataSourceInfo(new Dictionary<string, string>
            {
                [nameof(Database)] = Database,
                ["Server"] = DataSource
            });

        /// <summary>
        /// Pairs are listed in a fixed order: data source, then SSL mode when it is not Disabled,
        /// then the authentication method when one is set, then the database.
        /// </summary>
        protected override AdapterDisplayInfo AdapterDisplayInfoCore
        {
            get
            {
                List<LocalizedKeyValuePair> keyValuePairs = new List<LocalizedKeyValuePair>()
                {
                    new LocalizedKeyValuePair(Resources.DataSource, DataSource)
                };
                if (SslMode != SslModeEnum.Disabled)
                {
                    keyValuePairs.Add(new LocalizedKeyValuePair(Resources.SslMode, GetSslModeName(SslMode)));
                }

                if (AuthenticationMethod != null)
                {
                    string authenticationMethodName = AuthenticationMethod.DisplayName;
                    keyValuePairs.Add(new LocalizedKeyValuePair(Resources.AuthenticationMethod, authenticationMethodName));
                }

                keyValuePairs.Add(new LocalizedKeyValuePair(Resources.Database, Database));
                return new AdapterDisplayInfo(keyValuePairs);
            }
        }

        protected override DataAdapterAuthenticationMethod AuthenticationMethodCore => AuthenticationMethod;

        /// <summary>
        /// Returns the driver lookup error and a null string when no driver is found. Otherwise it
        /// returns null with the string set. Unlike GetConnectionString, it adds no database,
        /// caching, cursor or schema options.
        /// </summary>
        public static DataAdapterMethodError TryBuildConnectionString(
            DataAdapterAuthenticationMethod authenticationMethod,
            string dataSource, string userId, string password, string characterSet, MySqlSystem system, SslModeEnum sslMode, string certificateFile, out string connectionString)
        {
            var methodError = MySqlAdapterFactory.TryGetInstalledDriverName(system, out var driverName);
            if (methodError != null)
            {
                connectionString = null;
                return methodError;
            }

            var builder = new OdbcConnectionStringBuilder();
            builder.Driver = driverName;
            // Stored as a boolean flag: true only for IntegratedSecurity, false for every other
            // method, including NoAuthentication.
            builder["IntegratedSecurity"] = authenticationMethod == MySqlAuthenticationMethods.IntegratedSecurity;
            SetServerNameAndPort(builder, dataSource);
            if (authenticationMethod == MySqlAuthenticationMethods.UsernamePassword)
            {
                builder["UID"] = userId;
                builder["PWD"] = password;
            }
            else if (authenticationMethod == MySqlAuthenticationMethods.IntegratedSecurity)
            {
                // Integrated security still sends a UID: the current Windows identity name. No
                // password is set.
                builder["UID"] = DotNetRuntime.GetCurrentWindowsIdentityName();
            }

            // SSL parameters come before the advanced ones. Both helpers write distinct keys, so
            // the order does not change the result.
            AddSslParametersToBuilder(builder, sslMode, certificateFile);
            AddAdvancedParametersToBuilder(builder, system, characterSet);
            connectionString = builder.ConnectionString;
            return null;
        }

        /// <summary>
        /// Maps a mode to its localized display text. Values outside the six known cases yield an
        /// empty string instead of throwing.
        /// </summary>
        public static string GetSslModeName(SslModeEnum sslMode)
        {
            switch (sslMode)
            {
                case SslModeEnum.Disabled:
                    return Resources.Disabled;
                case SslModeEnum.Preferred:
                    return Resources.Preferred;
                case SslModeEnum.Required:
                    return Resources.Required;
                case SslModeEnum.VerifyCa:
                    return Resources.VerifyCa;
                case SslModeEnum.VerifyIdentity:
                    return Resources.VerifyIdentity;
                case SslModeEnum.MariaDbOneWayTls:
                    return Resources.OneWayTls;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Each call performs a fresh lookup keyed by System, so the result follows the drivers
        /// installed on the machine at call time.
        /// </summary>
        public DataAdapterMethodError TryGetInstalledDriverName(out string driverName)
        {
            return MySqlAdapterFactory.TryGetInstalledDriverName(System, out driverName);
        }

        /// <summary>
        /// Leaves SERVER and PORT unset when the data source is blank or the builder is null.
        /// </summary>
        internal static void SetServerNameAndPort(OdbcConnectionStringBuilder builder, string dataSource)
        {
            if (string.IsNullOrWhiteSpace(dataSource) || builder == null)
                return;

            // Splits at the first colon only. "db01:3307" gives SERVER "db01" and PORT 3307.
            // "db01:abc" fails uint.TryParse, so the whole string "db01:abc" becomes SERVER and
            // PORT is not set.
            var parts = dataSource.Split(new[] {':'}, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2 && uint.TryParse(parts[1], out var port))
            {
                builder["SERVER"] = parts[0];
                builder["PORT"] = port;
            }
            else
            {
                builder["SERVER"] = dataSource;
            }
        }

        /// <summary>
        /// Chooses one of three credential shapes, then adds the driver, server, SSL, advanced and
        /// fixed options. It throws DataAdapterMethodException instead of returning an error, both
        /// when no driver is installed and when the certificate file cannot be produced.
        /// </summary>
        internal string GetConnectionString(AdapterCredentialsValue? credentials, ICertificateFileManager certificateFileManager)
        {
            OdbcConnectionStringBuilder builder;

            // Use the credentials provided to TestDatabaseCredentialsCore() if supplied
            if (credentials != null)
            {
                builder = new OdbcConnectionStringBuilder()
                {
                    ["IntegratedSecurity"] = false,
                    ["DATABASE"] = Database,
                    ["UID"] = credentials?.Username,
                    ["PWD"] = credentials?.Password
                };
            }
            // Use Windows username if AuthenticationMethodCore has not been initialized (e.g. opening old file),
            // or if the AuthenticationMethodCore is set to IntegratedSecurity
            else if (AuthenticationMethod == null || AuthenticationMethod == MySqlAuthenticationMethods.IntegratedSecurity)
            {
                builder = new OdbcConnectionStringBuilder()
                {
                    ["IntegratedSecurity"] = true,
                    ["DATABASE"] = Database,
                    ["UID"] = DotNetRuntime.GetCurrentWindowsIdentityName()
                };
            }
            else // Don't use any credentials if the AuthenticationMethodCore is set to NoAuthentication
            {
                builder = new OdbcConnectionStringBuilder()
                {
                    ["DATABASE"] = Database
                };
            }

            // The driver is resolved after the credential branch because every branch needs it.
            DataAdapterMethodError result = TryGetInstalledDriverName(out string driverName);
            if (result != null)
                throw new DataAdapterMethodException(result);

            builder.Driver = driverName;
            SetServerNameAndPort(builder, DataSource);

            string certificateFile;
            if (CaCert != null)
            {
                try
                {
                    // The embedded certificate is turned into a file path by the manager, and that
                    // path is passed to the driver as SSLCA.
                    certificateFile = certificateFileManager.GetOrCreateCertificateFile(CaCert);
                }
                catch (InvalidOperationException err)
                {
                    // Prefers the inner exception's message, since the wrapping
                    // InvalidOperationException may only describe the outer step.
                    var innerMessage = err.InnerException?.Message ?? err.Message;
                    var message = Localization.Format(Resources.CreateOrGetCerificateFileErrorMessage, innerMessage);
                    if(Logger.IsErrorEnabled)
                        Logger.Error("The Certificate file handling failed.", err);
                    throw new DataAdapterMethodException(DataAdapterMethodError.CreateConnectionUnknownError(message));
                }
            }
            else
            {
                certificateFile = null;
            }

            AddSslParametersToBuilder(builder, SslMode, certificateFile);
            AddAdvancedParametersToBuilder(builder, System, CharacterSet);

            // These fixed options are set on every string built here, including the ones used for
            // credential tests.
            builder["NO_CACHE"] = "1";
            builder["PREFETCH"] = 100000; // In rows
            builder["FORWARD_CURSOR"] = "1";

            // For better performance.
            builder["NO_SCHEMA"] = 0;
            // SCHEMANOERROR is added only when the installed driver's name starts with "MariaDB",
            // which triggers a second driver lookup within this call.
            if (UsesMariaDBDriver)
            {
                builder["SCHEMANOERROR"] = 1;
            }

            return builder.ConnectionString;
        }

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue? credentials)
        {
            // The connection receives this adapter and the optional credentials, and builds its
            // own connection string from them.
            return new MySqlAdapterConnection(this, executionContext, credentials);
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            base.WriteToXmlCore(writer);
            // Writes a fixed version marker and then each setting with invariant formatting, so
            // the XML constructor can parse it on any culture.
            writer.WriteElementString(VersionXmlLocalName, "2.0");
            writer.WriteElementString(DataSourceXmlLocalName, DataSource);
            writer.WriteElementString(SettingsConvertZeroDateTimeXmlLocalName, ConvertZeroDateTime.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsCharacterSetXmlLocalName, CharacterSet);
            writer.WriteElementString(SettingsConnectionTimeoutXmlLocalName,
                ConnectionTimeout.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsDefaultCommandTimeoutXmlLocalName,
                DefaultCommandTimeout.ToString(CultureInfo.InvariantCulture));
            // Written as the enum name, which ReadElementEnum reads back when loading.
            writer.WriteElementString(SystemXmlLocalName, System.ToString());
            if (AuthenticationMethod != null)
            {
                // Omitted when no method is set. A file loaded without it falls back to the
                // useDatabaseCredentials choice in the XML constructor.
                writer.WriteElementString(AuthenticationMethodXmlLocalName, AuthenticationMethod.ToString());
            }

            // Always written as "True", whatever the adapter's state.
            writer.WriteElementString(SettingsAllowZeroDateTimeXmlLocalName, true.ToString());
            writer.WriteElementString(SslModeXmlLocalName, SslMode.ToString());
            // Written last and only when a certificate exists, so loading gives a null CaCert and
            // the Preferred fallback when SslMode is also missing.
            CaCert?.WriteToXml(writer);
        }

        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials, IDataAdapterExecutionContext executionContext)
        {
            // Passing the supplied credentials selects the explicit UID/PWD branch of
            // GetConnectionString.
            return TestCredentials(GetConnectionString(credentials, executionContext.RequireService<ICertificateFileManager>()));
        }

        protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore(IDataAdapterExecutionContext executionContext)
        {
            // Passing null credentials selects the branch chosen by AuthenticationMethod.
            return TestCredentials(GetConnectionString(null, executionContext.RequireService<ICertificateFileManager>()));
        }

        private static void AddAdvancedParametersToBuilder(OdbcConnectionStringBuilder builder,
            MySqlSystem system,
            string characterSet)
        {
            // CHARSET is always set, even when the character set is empty.
            builder["CHARSET"] = characterSet;
            if (system == MySqlSystem.MemSql)
            {
                // Adds NO_SSPS only for MySqlSystem.MemSql. Other systems get no extra key.
                builder["NO_SSPS"] = 1;
            }
        }

        private static void AddSslParametersToBuilder(OdbcConnectionStringBuilder builder, 
                                                      SslModeEnum sslMode,
                                                      string certificateFile)
        {
            // Note: For ODBC driver <= 64-bit 5.3.8 the attribute set in the connection string need to be spelled all lower case
            //       Uppercase keys were fixed in the driver 64-bit 5.3.9
            //       See: https://jira.mariadb.org/browse/MDEV-23746
            if(sslMode == SslModeEnum.MariaDbOneWayTls)
            {
                // The one-way TLS mode sets SSLVERIFY instead of SSLMODE. The two key sets never
                // appear together.
                builder["SSLVERIFY"] = 1;
                if (!String.IsNullOrWhiteSpace(certificateFile))
                {
                    builder["SSLCA"] = certificateFile;
                }
            }
            else
            {
                // Every mode other than MariaDbOneWayTls must map to an SSLMODE string. An
                // unlisted value throws ArgumentException while the connection string is built.
                string sslModeString = sslMode switch
                {
                    SslModeEnum.Disabled => "DISABLED",
                    SslModeEnum.Preferred => "PREFERRED",
                    SslModeEnum.Required => "REQUIRED",
                    SslModeEnum.VerifyCa => "VERIFY_CA",
                    SslModeEnum.VerifyIdentity => "VERIFY_IDENTITY",
                    _ => throw new ArgumentException("Illegal switch: " + sslMode.ToString()),
                };
                builder["SSLMODE"] = sslModeString;
                // SSLCA is added only for a non-blank path, so Preferred or Required without a
                // certificate sends just the mode.
                if (!String.IsNullOrWhiteSpace(certificateFile))
                {
                    builder["SSLCA"] = certificateFile;
                }
            }
        }

        private DataAdapterMethodError TestCredentials(string connectionString)
        {
            // The connection exists only for the test and is disposed when the using block ends.
            // Its open is bounded by ConnectionTimeout, and any failure comes back as the returned
            // error.
            using (var connection = new OdbcConnection(connectionString))
            {
                return MySqlAdapterConnection.TryOpenConnection(connection, ConnectionTimeout);
            }
        }
    }
}
