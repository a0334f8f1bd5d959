/*
 * Represents one SQL Server connection configuration that cannot change after construction:
 * server, database, authentication method, encryption, certificate trust and optional timeouts.
 * The values come either from the public constructor or from a persisted XML element, and
 * WriteToXmlCore writes them back in the same element names. Connection strings are built with
 * SqlConnectionStringBuilder along one of two paths. Callers that supply credentials get the
 * username/password path, and callers with null credentials get the integrated path. ConnectCore
 * passes the adapter to SqlServerAdapterConnection, and the Test* overrides build a string and
 * open a throwaway SqlConnection to check it. When no connection timeout is configured, one is
 * taken from adapter preferences or from DefaultConnectionTimeout.
 */
using Microsoft.Data.SqlClient;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.SqlServer.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Xml;
using log4net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Elteno.Dxp.Data.Adapters.SqlServer
{
    [System.ComponentModel.ImmutableObject(true)]
    internal sealed class SqlServerAdapter : DatabaseAdapter
    {
        /// <summary>
        /// The XML constructor's fallback strings match DefaultEncrypt (false) and
        /// DefaultTrustServer (true), so a missing element and these defaults give the same result.
        /// </summary>
        public const Boolean DefaultEncrypt = false;
        public const Boolean DefaultTrustServer = true;
        public const Int32 DefaultConnectionTimeout = 120;
        public const Int32 DefaultCommandTimeout = 1800;

        /// <summary>
        /// These element names are both read by the XML constructor and written by WriteToXmlCore,
        /// so renaming one stops previously saved adapters from loading that value.
        /// IntegratedSecurity is only written here and never read back by this class.
        /// </summary>
        private const String DataSourceXmlLocalName = "DataSource";
        private const String AuthenticationMethodXmlLocalName = "AuthenticationType";
        private const String UseDefaultDatabaseXmlLocalName = "UseDefaultDatabase";
        private const String IntegratedSecurityXmlLocalName = "IntegratedSecurity";
        private const String EncryptXmlLocalName = "Encrypt";
        private const String TrustServerXmlLocalName = "TrustServer";
        private const String ConnectionTimeoutXmlLocalName = "ConnectionTimeout";
        private const String CommandTimeoutXmlLocalName = "CommandTimeout";

        /// <summary>
        /// Set once in a constructor. It decides which settings
        /// GetDataBaseCredentialsConnectionString and GetIntegratedSecurityConnectionString add to
        /// the builder.
        /// </summary>
        private readonly DataAdapterAuthenticationMethod authenticationMethod;

        protected override DataAdapterCapabilities CapabilitiesCore { get; } = new SqlServerCapabilities();

        /// <summary>
        /// Stores the values unvalidated. A null timeout means "not configured": connection strings
        /// then use the preference or default timeout, and neither the display info nor the XML
        /// includes that timeout.
        /// </summary>
        public SqlServerAdapter(String database, String dataSource, DataAdapterAuthenticationMethod authenticationMethod,
                                Boolean encrypt, Boolean trustServer, Boolean useDefaultDatabase, Int32? connectionTimeout, Int32? commandTimeout)
            : base(database)
        {
            this.DataSource = dataSource;
            this.authenticationMethod = authenticationMethod;
            this.Encrypt = encrypt;
            this.TrustServer = trustServer;
            this.UseDefaultDatabase = useDefaultDatabase;
            this.ConnectionTimeout = connectionTimeout;
            this.CommandTimeout = commandTimeout;
        }

        /// <summary>
        /// useDatabaseCredentials only matters when the element has no AuthenticationType child; a
        /// persisted method name always takes precedence.
        /// </summary>
        internal SqlServerAdapter(XmlElement adapterElement, Boolean useDatabaseCredentials)
            : base(adapterElement)
        {
            this.DataSource = adapterElement.ReadElementString(DataSourceXmlLocalName, String.Empty);

            // The default is null rather than String.Empty, so a missing or empty element both
            // fall through to the useDatabaseCredentials choice.
            var persistedAuthenticationMethod = adapterElement.ReadElementString(AuthenticationMethodXmlLocalName, null);
            if (!String.IsNullOrEmpty(persistedAuthenticationMethod))
            {
                this.authenticationMethod = new SqlServerAuthenticationMethods().Require(persistedAuthenticationMethod);
            }
            else
            {
                // The fallback maps true to UsernameAndPassword and false to
                // WindowsAuthentication.
                this.authenticationMethod = useDatabaseCredentials ? SqlServerAuthenticationMethods.UsernameAndPassword : SqlServerAuthenticationMethods.WindowsAuthentication;
            }

            // A missing element gives true. Boolean.Parse throws FormatException for any text
            // other than "true" or "false" (case-insensitive), so a malformed value fails
            // construction.
            this.UseDefaultDatabase = Boolean.Parse(adapterElement.ReadElementString(UseDefaultDatabaseXmlLocalName, Boolean.TrueString));

            var encryptParameter = adapterElement.ReadElementString(EncryptXmlLocalName, Boolean.FalseString);
            var trustServerParameter = adapterElement.ReadElementString(TrustServerXmlLocalName, Boolean.TrueString);
            // Convert.ToBoolean also throws FormatException on text that is not a boolean. Encrypt
            // defaults to false and TrustServer to true when their elements are absent.
            this.TrustServer = Convert.ToBoolean(trustServerParameter, CultureInfo.InvariantCulture);
            this.Encrypt = Convert.ToBoolean(encryptParameter, CultureInfo.InvariantCulture);

            // TryParse leaves the property null for a missing or non-numeric value, so "30" gives
            // 30 while "" or "abc" gives null and the later preference/default fallback.
            if (Int32.TryParse(adapterElement.ReadElementString(ConnectionTimeoutXmlLocalName, String.Empty), out Int32 connectionTimeout))
            {
                this.ConnectionTimeout = connectionTimeout;
            }

            if (Int32.TryParse(adapterElement.ReadElementString(CommandTimeoutXmlLocalName, String.Empty), out Int32 commandTimeoutParameter))
            {
                this.CommandTimeout = commandTimeoutParameter;
            }
        }

        /// <summary>
        /// Referencing typeof(SqlConnection) forces the SqlClient assembly to load. Any load
        /// failure is caught, logged at debug level and reported as false instead of propagating.
        /// </summary>
        public static Boolean IsAvailable
        {
            get
            {
                try
                {
                    Logger.Debug("Checking availability of SQL Server driver.");
                    CheckDriverAvailability();
                    return true;
                }
                catch (Exception error)
                {
                    Logger.Debug("Error loading SQL Server driver.", error);
                    return false;
                }
            }
        }

        /// <summary>
        /// Get-only properties assigned only in the constructors, which is what the ImmutableObject
        /// attribute on the class relies on.
        /// </summary>
        internal String DataSource { get; }
        internal Boolean Encrypt { get; }
        internal Boolean TrustServer { get; }
        internal Boolean UseDefaultDatabase { get; }
        internal Int32? ConnectionTimeout { get; }
        internal Int32? CommandTimeout { get; }

        protected override DataAdapterTypeIdentifier TypeIdentifierCore
        {
            get { return SqlServerAdapterFactory.TypeIdSingleton; }
        }
        /// <summary>
        /// Exposes the database under the key "Database" (taken from nameof) and the data source
        /// under "Server".
        /// </summary>
        protected override DataSourceInfo ConnectionInfoCore
        {
            get
            {
                return new DataSourceInfo(new Dictionary<String, String>
                {
                    [nameof(Database)] = this.Database,
                    ["Server"] = this.DataSource
                });
            }
        }
        /// <summary>
        /// Display values use CurrentCulture, while WriteToXmlCore uses InvariantCulture.
        /// TrustServer is listed only when Encrypt is true, and the timeouts are listed only when
        /// explicitly set, not when a preference or default value would apply.
        /// </summary>
        protected override AdapterDisplayInfo AdapterDisplayInfoCore
        {
            get
            {
                var displayInfos = new List<LocalizedKeyValuePair>
                {
                    new LocalizedKeyValuePair(Resources.DataSource, this.DataSource),
                    new LocalizedKeyValuePair(Resources.Database, this.Database),
                    new LocalizedKeyValuePair(Resources.Encrypt, this.Encrypt.ToString(CultureInfo.CurrentCulture)),
                };
                var authenticationMethodDisplayString = this.AuthenticationMethod.DisplayName;
                displayInfos.Add(new LocalizedKeyValuePair(Resources.AuthenticationMethod, authenticationMethodDisplayString));

                if (this.Encrypt)
                {
                    displayInfos.Add(new LocalizedKeyValuePair(Resources.TrustServer, this.TrustServer.ToString(CultureInfo.CurrentCulture)));
                }

                if (this.ConnectionTimeout != null)
                {
                    displayInfos.Add(new LocalizedKeyValuePair(Resources.ConnectionTimeout, this.ConnectionTimeout.Value.ToString(CultureInfo.CurrentCulture)));
                }
                if (this.CommandTimeout != null)
                {
                    displayInfos.Add(new LocalizedKeyValuePair(Resources.CommandTimeout, this.CommandTimeout.Value.ToString(CultureInfo.CurrentCulture)));
                }

                return new AdapterDisplayInfo(displayInfos);
            }
        }
        protected override DataAdapterAuthenticationMethod AuthenticationMethodCore
        {
            get { return this.authenticationMethod; }
        }


        /// <summary>
        /// Credentials are created only for UsernameAndPassword and ActiveDirectoryPassword. Any
        /// other method passes null credentials and so goes down the integrated-security path. A
        /// temporary adapter is built just to reuse the instance string-building logic.
        /// </summary>
        public static DataAdapterMethodError BuildConnectionString(IDataAdapterExecutionContext executionContext, DataAdapterAuthenticationMethod authenticationMethod,
                                                                   String database, String dataSource, String userId, String password,
                                                                   Boolean encrypt, Boolean trustServer, Boolean useDefaultDatabase,
                                                                   Int32? connectionTimeout, Int32? commandTimeout,
                                                                   out String connectionString)
        {
            AdapterCredentialsValue credentials =
                authenticationMethod == SqlServerAuthenticationMethods.UsernameAndPassword ||
                authenticationMethod == SqlServerAuthenticationMethods.ActiveDirectoryPasswordAuthentication
                ? new AdapterCredentialsValue(userId, password)
                : null;

            var adapter = new SqlServerAdapter(database, dataSource, authenticationMethod, encrypt, trustServer, useDefaultDatabase, connectionTimeout, commandTimeout);
            return adapter.GetConnectionString(executionContext, credentials, out connectionString);
        }

        /// <summary>
        /// Null credentials select the integrated path; any non-null credentials select the
        /// username/password path, whatever authenticationMethod is.
        /// </summary>
        internal DataAdapterMethodError GetConnectionString(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, out String connectionString)
        {
            if (credentials == null)
            {
                return GetIntegratedSecurityConnectionString(executionContext, out connectionString);
            }
            return GetDataBaseCredentialsConnectionString(executionContext, credentials, out connectionString);
        }

        /// <summary>
        /// The connection receives this adapter and reads its settings from it.
        /// </summary>
        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            return new SqlServerAdapterConnection(this, executionContext, credentials);
        }

        /// <summary>
        /// The string-building method returns null in the shown code, so its result is not checked
        /// before testing.
        /// </summary>
        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials, IDataAdapterExecutionContext executionContext)
        {
            this.GetDataBaseCredentialsConnectionString(executionContext, credentials, out String connectionString);
            return TestCredentials(connectionString);
        }

        /// <summary>
        /// The ?? makes TestCredentials run only when building the string returned no error.
        /// </summary>
        protected override DataAdapterMethodError TestIntegratedSecurityCredentialsCore(IDataAdapterExecutionContext executionContext)
        {
            return this.GetIntegratedSecurityConnectionString(executionContext, out String connectionString)
                   ?? TestCredentials(connectionString);
        }
        /// <summary>
        /// The base element content is written first and the adapter-specific elements after it.
        /// Null timeouts are omitted, so reloading gives null again rather than a number.
        /// </summary>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            base.WriteToXmlCore(writer);

            writer.WriteElementString(DataSourceXmlLocalName, this.DataSource);
            writer.WriteElementString(AuthenticationMethodXmlLocalName, this.AuthenticationMethod.ToString());
            writer.WriteElementString(UseDefaultDatabaseXmlLocalName, this.UseDefaultDatabase ? Boolean.TrueString : Boolean.FalseString);
            writer.WriteElementString(EncryptXmlLocalName, this.Encrypt ? Boolean.TrueString : Boolean.FalseString);
            writer.WriteElementString(TrustServerXmlLocalName, this.TrustServer ? Boolean.TrueString : Boolean.FalseString);
            if (this.ConnectionTimeout != null)
            {
                writer.WriteElementString(ConnectionTimeoutXmlLocalName, this.ConnectionTimeout.Value.ToString(CultureInfo.InvariantCulture));
            }
            if (this.CommandTimeout != null)
            {
                writer.WriteElementString(CommandTimeoutXmlLocalName, this.CommandTimeout.Value.ToString(CultureInfo.InvariantCulture));
            }

            // Keep for compatibility with clients that do not support the ChangingCredentialsRequiredAdapter
            writer.WriteElementString(IntegratedSecurityXmlLocalName, this.AuthenticationMethod == SqlServerAuthenticationMethods.UsernameAndPassword ? Boolean.FalseString : Boolean.TrueString);
        }

        /// <summary>
        /// The using block disposes the connection after the open attempt; the outcome comes from
        /// SqlServerAdapterConnection.TryOpenConnection.
        /// </summary>
        private static DataAdapterMethodError TestCredentials(String connectionString)
        {
            using (var sqlConnection = new SqlConnection(connectionString))
            {
                return SqlServerAdapterConnection.TryOpenConnection(sqlConnection);
            }
        }

        /// <summary>
        /// Touching the type and its Assembly properties throws if the driver assembly cannot be
        /// loaded, which IsAvailable turns into false.
        /// </summary>
        private static void CheckDriverAvailability()
        {
            Type sqlConnectionType = typeof(SqlConnection);
            Logger.DebugFormat("Using assembly '{0}' located at '{1}'.", sqlConnectionType.Assembly.FullName, sqlConnectionType.Assembly.Location);
        }

        /// <summary>
        /// IntegratedSecurity is set to false explicitly, and the user and password come from
        /// credentials. The bool-to-SqlConnectionEncryptOption conversion maps true to Mandatory
        /// and false to Optional.
        /// </summary>
        private DataAdapterMethodError GetDataBaseCredentialsConnectionString(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials, out String connectionString)
        {
            var connectionTimeout = this.ConnectionTimeout ?? GetConnectionTimeout(executionContext);
            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = this.DataSource,
                IntegratedSecurity = false,
                UserID = credentials.Username,
                Password = credentials.Password,
                Encrypt = (SqlConnectionEncryptOption)this.Encrypt,
                TrustServerCertificate = this.TrustServer,
                ConnectTimeout = connectionTimeout
            };
            // With an empty database name, InitialCatalog is left unset and the login's default
            // database is used by the server.
            if (!String.IsNullOrEmpty(this.Database))
            {
                sqlConnectionStringBuilder.InitialCatalog = this.Database;
            }
            // For ActiveDirectoryPassword the same user/password pair is sent through Azure AD
            // instead of SQL Server authentication.
            if (this.authenticationMethod == SqlServerAuthenticationMethods.ActiveDirectoryPasswordAuthentication)
            {
                sqlConnectionStringBuilder.Authentication = SqlAuthenticationMethod.ActiveDirectoryPassword;
            }
            AppendApplicationName(sqlConnectionStringBuilder, executionContext);
            connectionString = sqlConnectionStringBuilder.ConnectionString;
            return null;
        }

        /// <summary>
        /// Builds the string with no user or password. Only WindowsAuthentication and
        /// ActiveDirectoryIntegrated add an authentication setting; any other method gets neither
        /// IntegratedSecurity nor Authentication.
        /// </summary>
        private DataAdapterMethodError GetIntegratedSecurityConnectionString(IDataAdapterExecutionContext executionContext, out String connectionString)
        {
            var connectionTimeout = this.ConnectionTimeout ?? GetConnectionTimeout(executionContext);

            var sqlConnectionStringBuilder = new SqlConnectionStringBuilder
            {
                DataSource = DataSource,
                Encrypt = (SqlConnectionEncryptOption)this.Encrypt,
                TrustServerCertificate = TrustServer,
                ConnectTimeout = connectionTimeout,
            };
            if (!String.IsNullOrEmpty(this.Database))
            {
                sqlConnectionStringBuilder.InitialCatalog = this.Database;
            }
            if (this.authenticationMethod == SqlServerAuthenticationMethods.WindowsAuthentication)
            {
                sqlConnectionStringBuilder.IntegratedSecurity = true;
            }
            else if (this.authenticationMethod == SqlServerAuthenticationMethods.ActiveDirectoryIntegratedAuthentication)
            {
                sqlConnectionStringBuilder.Authentication = SqlAuthenticationMethod.ActiveDirectoryIntegrated;
            }
            AppendApplicationName(sqlConnectionStringBuilder, executionContext);
            connectionString = sqlConnectionStringBuilder.ConnectionString;
            return null;
        }

        /// <summary>
        /// Sets the connection's "Application Name" to the product caption and version joined by a
        /// space, for example "Caption 1.0". The service result is used without a null check.
        /// </summary>
        private static void AppendApplicationName(System.Data.Common.DbConnectionStringBuilder builder, IDataAdapterExecutionContext executionContext)
        {
            var clientInformationService = executionContext.GetService<IClientInformationService>();
            builder.Add("Application Name", clientInformationService.ProductCaption + " " + clientInformationService.ProductVersion);
        }

        /// <summary>
        /// Starts from 120 seconds. If an IAdapterPreferences service exists, the
        /// SqlServerPreferences value replaces it, so preferences of 60 give 60 and no service
        /// gives 120. Callers use this only when ConnectionTimeout is null.
        /// </summary>
        private static Int32 GetConnectionTimeout(IDataAdapterExecutionContext executionContext)
        {
            Int32 connectionTimeout = DefaultConnectionTimeout;
            var preferencesService = executionContext.GetService<IAdapterPreferences>();
            if (preferencesService != null)
            {
                var preferences = (SqlServerPreferences)preferencesService.GetPreference(typeof(SqlServerPreferences));
                connectionTimeout = preferences.ConnectionTimeout;
            }

            return connectionTimeout;
        }

        /// <summary>
        /// Static, so the static IsAvailable and CheckDriverAvailability can log without an
        /// instance.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SqlServerAdapter));
    }
}
