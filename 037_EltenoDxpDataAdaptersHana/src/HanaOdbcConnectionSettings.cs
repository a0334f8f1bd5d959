namespace Elteno.Dxp.Data.Adapters.Hana
{
    using log4net;
    using System;
    using System.Collections.Generic;
    using System.Data.Odbc;
    using System.Globalization;
    using System.Reflection;
    using Elteno.Dxp.Data.Access;
    using Elteno.Dxp.Data.Access.Adapters;
    using Elteno.Dxp.Data.Adapters.Internals;
    using Elteno.Dxp.Data.Adapters.Internals.Common;

    /// <summary>
    /// A class representing all settings required to connect to Hana via ODBC.
    /// </summary>
    /// <remarks>
    /// <para>Use this class when connecting to data with a <see cref="HanaDataSource"/>.</para>
    /// </remarks>
    /// <seealso cref="HanaDataSource"/>
    internal sealed class HanaOdbcConnectionSettings : HanaConnectionSettings
    {
        /// <summary>
        /// Name of the server node connection property.
        /// </summary>
        private const string ServerNodeProperty = "ServerNode";

        private const string UidProperty = "UID";

        private const string PwdProperty = "PWD";

        private const string EncryptProperty = "ENCRYPT";

        private const string LocaleProperty = "LOCALE";

        private const string ConnectTimeoutProperty = "CONNECTTIMEOUT";

        /// <summary>
        /// Default port number for a Hana ODBC connection
        /// </summary>
        private const string DefaultPort = "30015";

        /// <summary>
        /// Log to use for writing to the debug log.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaOdbcConnectionSettings" /> class.
        /// </summary>
        internal HanaOdbcConnectionSettings()
        {
            // With this constructor AdditionalConnectionProperties stays null, which
            // BuildConnectionString allows for.
            this.TypeOfConnectionData = HanaTypeOfConnectionData.RelationalData;
            this.IsIncludeSystem = false;
            this.AdditionalConnectionProperties = null;
            this.AllowBimcPropertiesUsage = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaOdbcConnectionSettings" /> class.
        /// </summary>
        internal HanaOdbcConnectionSettings(
            string dataSource,
            HanaAuthenticationType authenticationMode,
            HanaTypeOfConnectionData typeOfConnectionData,
            bool encryptedConnection,
            bool useDisplayName,
            string languageCode,
            bool includeSystemTables,
            int? connectionTimeout,
            int? commandTimeout,
            IDictionary<string, string> additionalConnectionProperties,
            bool allowBimcPropertiesUsage)
            : base(
                  dataSource,
                  authenticationMode,
                  encryptedConnection,
                  useDisplayName,
                  languageCode,
                  connectionTimeout,
                  commandTimeout)
        {
            this.TypeOfConnectionData = typeOfConnectionData;
            this.IsIncludeSystem = includeSystemTables;
            // A null argument becomes an empty dictionary, so instances built this way never
            // expose null.
            this.AdditionalConnectionProperties = additionalConnectionProperties ?? new Dictionary<string, string>();
            this.AllowBimcPropertiesUsage = allowBimcPropertiesUsage;
        }

        /// <summary>
        /// Gets a value that determines whether system tables should be fetched during metadata refresh.
        /// </summary>
        public bool IsIncludeSystem { get; }

        /// <summary>
        /// Extra key/value pairs appended to the connection string, such as a DSN that replaces the
        /// server nodes.
        /// </summary>
        public IDictionary<string, string> AdditionalConnectionProperties { get; }

        internal HanaTypeOfConnectionData TypeOfConnectionData { get; set; }

        internal bool AllowBimcPropertiesUsage { get; }

        /// <summary>
        /// Builds a connection string from the available components:
        /// Server, Driver, UID, PWD
        /// </summary>
        /// <returns>The build connection string</returns>
        internal override string BuildConnectionString(AdapterCredentialsValue credentials, IClientInformationService productInformation)
        {
            // The parameterless constructor leaves this null, so an empty set stands in for it
            // here.
            IDictionary<string, string> additionalConnectionProperties = this.AdditionalConnectionProperties ?? new Dictionary<string, string>();

            OdbcConnectionStringBuilder oledbConnectionStringBuilder = new()
            {
                Driver = HanaAdapterFactory.InstalledDriver
            };

            // When the additional properties name a DSN, no ServerNode is written, so the nodes
            // come from the DSN.
            if (!additionalConnectionProperties.ContainsKey("DSN"))
            {
                // A semicolon-separated value is treated as a list of nodes; empty entries such as
                // a trailing ';' are dropped, while a value without ';' is kept whole, even if
                // empty.
                string[] nodes = this.DataSource.ContainsOrdinal(';')
                    ? this.DataSource.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    : new string[] { this.DataSource };

                string nodesString = string.Empty;

                foreach (string node in nodes)
                {
                    // A node counts as already having a port only when it ends in ':' plus one to
                    // five digits, so "host:30015" is kept as is and "host" becomes "host:30015".
                    // The range of the digits is not checked.
                    System.Text.RegularExpressions.Regex isValidNodePattern = new("^.+:\\d{1,5}$");
                    if (!isValidNodePattern.IsMatch(node))
                    {
                        // use https://help.sap.com/docs/SAP_HANA_PLATFORM/4fe29514fd584807ac9f2a04f6754767/d5840f1c4c96477fa32a906398f2697d.html to look up the sql port
                        nodesString += string.Format(CultureInfo.InvariantCulture, "{0}:{1};", node, DefaultPort); // if unspecified, SQL Port 3 (instance 00) is used per default
                    }
                    else
                    {
                        nodesString += node + ";";
                    }
                }

                // Every node was appended with a trailing ';', so the last one is removed to leave
                // a list such as "a:30015;b:30041".
                nodesString = nodesString.TrimEnd(';');

                oledbConnectionStringBuilder.Add(ServerNodeProperty, nodesString);
            }

            // ODBC connection needs Uid and Pwd set in connection string but only for certain auth methods
            switch (this.AuthenticationMode.TypeName)
            {
                case nameof(HanaAuthenticationType.UserNamePasswordAuthentication):
                    string username = credentials?.Username;
                    // UID and PWD are written only when both are non-empty; if either is missing,
                    // neither is added.
                    if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(credentials.Password))
                    {
                        oledbConnectionStringBuilder.Add(UidProperty, credentials.Username);
                        oledbConnectionStringBuilder.Add(PwdProperty, credentials.Password);
                    }
                    break;
                case nameof(HanaAuthenticationType.KerberosAuthentication):
                    // Kerberos takes its identity from the login, so any supplied credentials are
                    // rejected.
                    Robustness.Validate(credentials is null, "Credentials should not be supplied when using Kerberos.");
                    break;
                default:
                    break;
            }

            if (this.IsEncrypted)
            {
                oledbConnectionStringBuilder.Add(EncryptProperty, "YES");
            }

            if (!string.IsNullOrEmpty(this.LanguageCode))
            {
                oledbConnectionStringBuilder.Add(LocaleProperty, this.LanguageCode);
            }

            if (this.ConnectionTimeout.HasValue)
            {
                // The setting is held in seconds and the driver expects milliseconds, so 30
                // becomes 30000. A very large value can overflow the int.
                oledbConnectionStringBuilder.Add(ConnectTimeoutProperty, this.ConnectionTimeout.Value * 1000);   // value is in seconds, ConnectTimeout is in milliseconds
            }

            if (productInformation is not null)
            {
                oledbConnectionStringBuilder.Add("SESSIONVARIABLE:APPLICATION", productInformation.ProductCaption);
                oledbConnectionStringBuilder.Add("SESSIONVARIABLE:APPLICATIONVERSION", productInformation.ProductVersion);
            }

            // The Windows account name is always sent as a session variable, whether or not
            // product information is given.
            string windowsuser = DotNetRuntime.GetCurrentWindowsIdentityName(false);
            oledbConnectionStringBuilder.Add("SESSIONVARIABLE:APPLICATIONUSER", windowsuser);

            // These are added last, after every built-in property, so a key that repeats one of
            // those overrides it.
            foreach (KeyValuePair<string, string> p in additionalConnectionProperties)
            {
                oledbConnectionStringBuilder.Add(p.Key, p.Value);
            }

            if (Logger.IsTraceEnabled())
            {
                // The trace copy is parsed from the final string so that the password can be
                // masked without touching the value returned.
                OdbcConnectionStringBuilder odbcConnectionStringBuilder = new(oledbConnectionStringBuilder.ToString());
                if (odbcConnectionStringBuilder.TryGetValue(PwdProperty, out object password))
                {
                    odbcConnectionStringBuilder.Remove(PwdProperty);
                    odbcConnectionStringBuilder.Add(PwdProperty, "******");
                }

                Logger.TraceFormat("Using connection string '{0}'", odbcConnectionStringBuilder.ConnectionString);
            }

            return oledbConnectionStringBuilder.ToString();
        }
    }
}
