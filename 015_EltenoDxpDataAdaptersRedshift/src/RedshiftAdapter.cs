/*
 * Describes an Amazon Redshift ODBC connection and turns it into a connection string. The adapter
 * is built either from explicit values or from an XML element that WriteToXmlCore produced; its
 * custom settings always pass through the CustomConnectionSettings filter. A connection string is
 * assembled in stages: the PostgreSQL base string, SingleRowMode and UseUnicode, then stored
 * settings, prompted values taken from the credentials, additional settings, and last the named
 * settings profile, whose indexer writes replace any earlier values under the same keys. The
 * remaining overrides give the base class its resources, type mappings, capabilities, connection
 * object and credential prompt.
 */
using Elteno.Dxp.Data.Access.Adapters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ComponentModel;
using log4net;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.PostgreSqlBase;
using Elteno.Dxp.Data.Adapters.Redshift.Authentication;
using Elteno.Dxp.Data.Adapters.Redshift.Authentication.Profiles;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Redshift
{
    /// <summary>
    /// This class provides information about the adapter including a factory method to create connections.
    /// </summary>
    [ImmutableObject(true)]
    internal sealed class RedshiftAdapter : PostgreSqlBaseAdapter
    {
        // Default values mainly used to be easier to target with XPath in localization tooling.
        public const bool DefaultUseUnicode = true;

        /// <summary>
        /// These element names are shared by the XML constructor and WriteToXmlCore, so renaming
        /// one would break reading adapters that were saved earlier.
        /// </summary>
        private const string SettingsUseUnicodeXmlLocalName = "UseUnicode";
        private const string SettingsConnectionTimeoutXmlLocalName = "ConnectionTimeout";
        private const string SettingsCommandTimeoutXmlLocalName = "CommandTimeout";
        private const string SettingsAuthMethodXmlLocalName = "AuthMethod";
        private const string SettingsAdditionalConnectionSettingsXmlLocalName = "AdditionalConnectionSettings";
        private const string SettingsStoredConnectionSettingsXmlLocalName = "StoredConnectionSettings";
        private const string SettingsPromptedConnectionSettingsXmlLocalName = "CredentialConnectionSettings";
        private const string SettingsProfileXmlLocalName = "SettingsProfile";
        private const string SettingsDictionarySettingXmlLocalName = "Setting";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(RedshiftAdapter));

        public const RedshiftAuthenticationMethod DefaultAuthMethod = RedshiftAuthenticationMethod.Standard;

        /// <summary>
        /// The base class always gets DatabaseAuthentication; the Redshift-specific method is kept
        /// separately in RedshiftAuthenticationMethod.
        /// </summary>
        public RedshiftAdapter(string database, string dataSource, SslMode sslMode, EmbeddedCertificateFile sslRootCert, bool useUnicode, int connectionTimeout, int commandTimeout, RedshiftAuthenticationMethod authMethod, CustomConnectionSettings connectionSettings, string settingsProfile)
            : base(database, dataSource, sslMode, sslRootCert, PostgreSqlAuthenticationMethods.DatabaseAuthentication)
        {
            UseUnicode = useUnicode;
            ConnectionTimeout = connectionTimeout;
            CommandTimeout = commandTimeout;
            RedshiftAuthenticationMethod = authMethod;
            ConnectionSettings = connectionSettings;
            SettingsProfile = settingsProfile;
        }

        /// <summary>
        /// Each missing element falls back to a default: UseUnicode True, ConnectionTimeout 120,
        /// CommandTimeout 1800, AuthMethod Standard. A present but malformed value makes Parse
        /// throw FormatException.
        /// </summary>
        public RedshiftAdapter(XmlElement adapterElement) : base(adapterElement)
        {
            UseUnicode = bool.Parse(adapterElement.ReadElementString(SettingsUseUnicodeXmlLocalName, bool.TrueString));
            ConnectionTimeout = int.Parse(adapterElement.ReadElementString(SettingsConnectionTimeoutXmlLocalName, 120.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            CommandTimeout = int.Parse(adapterElement.ReadElementString(SettingsCommandTimeoutXmlLocalName, 1800.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            // The method is stored as its integer value, so the default is formatted as an int
            // string and parsed back before the cast.
            RedshiftAuthenticationMethod = (RedshiftAuthenticationMethod) int.Parse(adapterElement.ReadElementString(SettingsAuthMethodXmlLocalName, ((int)DefaultAuthMethod).ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            // Both dictionaries are read from "<Container>/Setting" children, matching the
            // container/item names that WriteStringDictionary uses.
            var addConnectionSettings = adapterElement.ReadStringDictionary(SettingsAdditionalConnectionSettingsXmlLocalName + "/" + SettingsDictionarySettingXmlLocalName).ToDictionary();
            var storedConnectionSettings = adapterElement.ReadStringDictionary(SettingsStoredConnectionSettingsXmlLocalName + "/" + SettingsDictionarySettingXmlLocalName).ToDictionary();
            // The converter accepts every item unchanged, so each array entry becomes one prompted
            // setting name.
            var customConnectionSettings = adapterElement.ReadArrayElement(SettingsPromptedConnectionSettingsXmlLocalName, (string s, out object finalValue) =>    {
                finalValue = s;
                return true;
            }).Cast<string>();
            // Settings loaded from XML are filtered again, so a stored name that is no longer
            // allowed is dropped on load.
            ConnectionSettings = new CustomConnectionSettings(customConnectionSettings, storedConnectionSettings, addConnectionSettings);
            // With no SettingsProfile element this is null, and AddProfileSettingsToBuilder then
            // finds no profile.
            SettingsProfile = adapterElement.ReadElementString(SettingsProfileXmlLocalName, null);
        }

        protected override DataAdapterTypeIdentifier TypeIdentifierCore => RedshiftAdapterFactory.TypeIdSingleton;

        /// <summary>
        /// Only the database and server are reported; credentials and custom settings are left out.
        /// </summary>
        protected override DataSourceInfo ConnectionInfoCore => new DataSourceInfo(new Dictionary<string, string>
        {
            {"Database", Database},
            {"Server", DataSource}
        });

        protected override AdapterDisplayInfo AdapterDisplayInfoCore
        {
            get
            {
                var localizedPairs = new List<LocalizedKeyValuePair>()
                {
                    new LocalizedKeyValuePair(ResourceDataSource, this.DataSource),
                    new LocalizedKeyValuePair(ResourceSslMode, GetSslModeName(SslMode)),
                    new LocalizedKeyValuePair(ResourceDatabase, this.Database),
                };

                // A var pattern always matches, so the additional settings, each with its raw name
                // as the label, are always appended after data source, SSL mode and database.
                if (ConnectionSettings.AdditionalConnectionSettings is var settings)
                {
                    localizedPairs.AddRange(settings.Select(setting => new LocalizedKeyValuePair(setting.Key, setting.Value)));
                }

                return new AdapterDisplayInfo(localizedPairs);
            }
        }

        public RedshiftAuthenticationMethod RedshiftAuthenticationMethod { get; }
        public CustomConnectionSettings ConnectionSettings { get; }

        /// <summary>
        /// Drops the setting name that the authentication method treats as the user name, when
        /// there is one. Except compares with default case-sensitive string equality and also
        /// removes repeated names.
        /// </summary>
        public IEnumerable<string> PromptedConnectionSettingNames
            => RedshiftAuthenticationMethod.GetUsernameSettingEquivalentName() is var uName && uName != null
                ? ConnectionSettings.PromptedConnectionSettingNames.Except(new[] { uName })
                : ConnectionSettings.PromptedConnectionSettingNames;

        public bool UseUnicode { get; }
        public override int ConnectionTimeout { get; }
        public override int CommandTimeout { get; }
        public string SettingsProfile { get; }

        /// <summary>
        /// Builds an OdbcConnectionStringBuilder from the Redshift Adapter and AdapterCredentialsValue.
        /// </summary>
        /// <param name="adapter">A Redshift Adapter.</param>
        /// <param name="credentials">The credentials to use when connecting.</param>
        /// <param name="certificateFileManager">The certificate file manager.</param>
        /// <returns>A connection string in the form of an OdbcConnectionStringBuilder.</returns>
        public static OdbcConnectionStringBuilder BuildConnectionString(RedshiftAdapter adapter, AdapterCredentialsValue credentials, ICertificateFileManager certificateFileManager)
        {
            // The adapter's ConnectionTimeout, CommandTimeout and RedshiftAuthenticationMethod are
            // not forwarded; only the values listed here reach the string.
            return BuildConnectionString(adapter.DriverName, credentials, adapter.DataSource, adapter.Database, adapter.SslMode, adapter.SslRootCert, adapter.UseUnicode, adapter.ConnectionSettings, certificateFileManager, adapter.SettingsProfile);
        }

        /// <summary>
        /// Builds an OdbcConnectionStringBuilder from the Redshift Adapter and AdapterCredentialsValue.
        /// </summary>
        /// <param name="driverName">The driver name.</param>
        /// <param name="credentials">The credentials to use when connecting.</param>
        /// <param name="dataSource">The data source.</param>
        /// <param name="database">The database.</param>
        /// <param name="sslMode">The SSL mode.</param>
        /// <param name="sslRootCert">The certificate to use as SSLRootCert</param>
        /// <param name="useUnicode">If true, this will add UseUnicode=1 command to connection string, otherwise it will add UseUnicode=0.</param>
        /// <param name="customConnectionSettings">Additional connection settings.</param>
        /// <param name="certificateFileManager">The certificate file manager.</param>
        /// <param name="settingsProfileName">The setting profile in use, from the Elteno.Dxp.Data.Adapters.Redshift.config file</param>
        /// <returns>A connection string in the form of an OdbcConnectionStringBuilder.</returns>
        public static OdbcConnectionStringBuilder BuildConnectionString(string driverName, AdapterCredentialsValue credentials, string dataSource, string database, SslMode sslMode, EmbeddedCertificateFile sslRootCert, bool useUnicode, CustomConnectionSettings customConnectionSettings, ICertificateFileManager certificateFileManager, string settingsProfileName)
        {
            // credentials.Password carries serialized RedshiftCredentialSettings rather than a
            // plain password; the real password and any prompted setting values are unpacked from
            // it.
            var credentialSettings = RedshiftCredentialSettings.Deserialize(credentials.Password);
            // Rebuilt so that the base builder sees only the actual password, not the serialized
            // payload.
            credentials = new AdapterCredentialsValue(credentials.Username, credentialSettings.Password);

            var builder = BuildConnectionString(driverName, credentials, dataSource, database, sslMode, sslRootCert, PostgreSqlAuthenticationMethods.DatabaseAuthentication, certificateFileManager);
            builder.Add("SingleRowMode", "1"); // Required to make connections with multiple SQL statement commands work
            // Each later stage may write keys set earlier, so this order decides which value wins
            // for a repeated key.
            AddAdvancedParametersToBuilder(builder, useUnicode);
            // Receives the deserialized settings so that prompted names can be resolved to the
            // values the user entered.
            AddCustomConnectionSettingsToBuilder(builder, customConnectionSettings, credentialSettings, settingsProfileName);
            return builder;
        }

        public override string GetConnectionString(AdapterCredentialsValue credentials, ICertificateFileManager certificateFileManager, IAdapterPreferences preferenceService)
        {
            // Passes the stored UseUnicode, so through this path the result matches
            // BuildConnectionString.
            return GetConnectionString(credentials, UseUnicode, certificateFileManager);
        }

        public string GetConnectionString(AdapterCredentialsValue credentials, bool useUnicode, ICertificateFileManager certificateFileManager)
        {
            var builder = BuildConnectionString(this, credentials, certificateFileManager);
            // Applied after the full build, including profile settings, so the useUnicode argument
            // is the final word; for example, a profile that sets UseUnicode=1 is replaced by 0
            // when false is passed here.
            AddAdvancedParametersToBuilder(builder, useUnicode);
            return builder.ConnectionString;
        }

        internal static string LoadResource(string fileName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Builds the manifest resource name from the assembly's namespace, e.g.
            // "ReservedWords.txt" becomes "Elteno.Dxp.Data.Adapters.Redshift.ReservedWords.txt".
            var resourceName = "Elteno.Dxp.Data.Adapters.Redshift." + fileName;
            return PostgreSqlBaseAdapter.LoadResource(assembly, resourceName);
        }

        private static void AddCustomConnectionSettingsToBuilder(OdbcConnectionStringBuilder builder, CustomConnectionSettings customConnectionSettings, RedshiftCredentialSettings credentialSettings, string profileName)
        {
            // Stored settings carry fixed values saved with the adapter.
            foreach (var setting in customConnectionSettings.StoredConnectionSettings)
            {
                builder.Add(setting.Key, setting.Value);
            }

            // Prompted settings store only names; each value must come from the credentials the
            // user supplied at connect time.
            foreach (var setting in customConnectionSettings.PromptedConnectionSettingNames)
            {
                // A missing value is skipped, not an error, so the driver's own default applies
                // for that setting.
                if (!credentialSettings.ContainsKey(setting))
                {
                    Logger.DebugFormat("A value for the setting '{0}' could not be found.", setting);
                    continue;
                }

                builder.Add(setting, credentialSettings[setting]);
            }

            // Add last to prevent users from overriding important settings (like server name, user name, etc)
            foreach (var setting in customConnectionSettings.AdditionalConnectionSettings)
            {
                builder.Add(setting.Key, setting.Value);
            }

            // Add the settings from the user selected settings profile, if found
            AddProfileSettingsToBuilder(builder, profileName);
        }

        /// <summary>
        /// Looks up a profile in the application settings by case-insensitive name and writes each
        /// of its settings into the builder, replacing existing keys.
        /// </summary>
        private static void AddProfileSettingsToBuilder(OdbcConnectionStringBuilder builder, string profileName)
        {
            // Add Setting profiles if present. With a null safe check
            var profile = Properties.Settings.Default.SettingProfiles?.SettingProfiles
                .FirstOrDefault(p => p.Name.Equals(profileName, StringComparison.OrdinalIgnoreCase));

            // Reached when no profiles are configured (the ?. chain yields null), when profileName
            // is null (string.Equals with null returns false), or when no name matches.
            if (profile == null)
            {
                Logger.InfoFormat("Could not find settings profile '{0}'.", profileName);
                return;
            }

            foreach (var setting in profile.Settings)
            {
                // Guarded so the ContainsKey lookup runs only when debug logging is on.
                if (Logger.IsDebugEnabled)
                {
                    if (builder.ContainsKey(setting.Name))
                        Logger.DebugFormat("Overriding setting '{0}' with value from profile.", setting.Name);
                    else
                        Logger.DebugFormat("Adding connection setting '{0}' from profile.", setting.Name);
                }

                // The indexer replaces an existing key, so profile values take priority over every
                // earlier stage of the build.
                builder[setting.Name] = setting.Value;
            }
        }

        /// <summary>
        /// Uses the indexer, so calling this more than once leaves a single UseUnicode entry
        /// holding the last value.
        /// </summary>
        private static void AddAdvancedParametersToBuilder(OdbcConnectionStringBuilder builder, bool useUnicode)
        {
            // Uses the key "UseUnicode" with a value of 1 or 0. This is the same key as the
            // "UseUnicode" custom setting name.
            builder["UseUnicode"] = useUnicode ? "1" : "0";
        }

        #region Initializing the adapter
        protected override void InitializeResources()
        {
            AdapterName = Properties.Resources.RedshiftAdapterName;
            DriverName = RedshiftAdapterFactory.InstalledDriver;
            ResourceDatabase = Properties.Resources.Database;
            ResourceDataSource = Properties.Resources.DataSource;
            ResourceSslMode = Properties.Resources.SslMode;
            ResourceDataTypeUnsupported = Properties.Resources.CustomQueryTypeMappingError;
            ResourceDataTypeUnsupportedDetail = Properties.Resources.CustomQueryTypeMappingErrorDetail;
            ResourceParameterMismatch = Properties.Resources.CustomQueryParameterMismatch;
            ResourceParameterMismatchDetail = Properties.Resources.CustomQueryParameterMismatchDetail;
            ResourceParameterAssignmentError = Properties.Resources.CustomQueryParameterAssignmentError;
            ResourceParameterAssignmentErrorDetail = Properties.Resources.CustomQueryParameterAssignmentErrorDetail;
            ResourceParameterTypeUnsupported = Properties.Resources.StoredProcedureParameterTypeUnsupported;
            ResourceFunctionDescription = Properties.Resources.RedshiftFunctionDescription;
            ResourceOperatorDescription = Properties.Resources.RedshiftOperatorDescription;
            ResourceSNFunctionDescription = Properties.Resources.RedshiftSNFunctionDescription;
            ResourceTimeFunctionDescription = Properties.Resources.RedshiftTimeFunctionDescription;
            // ReservedWords.txt is based on https://docs.aws.amazon.com/redshift/latest/dg/r_pg_keywords.html
            var words = LoadResource("ReservedWords.txt").Split(new[] { '\r', '\n', '\t', ' ' });

            // Splitting on CR, LF, tab and space leaves empty strings between adjacent separators
            // such as "\r\n"; these are removed, and Distinct drops exact-case repeats.
            ReservedWords = words.Where(m => m.Length > 0).Distinct().ToList();
        }

        protected override void InitializeTypeMappings()
        {
            // Each mapping ties a Redshift type name, plus any alternate names, to a
            // DataValueType, an OdbcType and a value of the matching CLR type.
            TypeMappings.AddTypeMapping("bigint", "int8", DataValueType.Long, OdbcType.BigInt, 0);
            TypeMappings.AddTypeMapping("boolean", "bool", DataValueType.Bool, OdbcType.Bit, (bool)false);
            // Several catalog and text-like names, including "super", all read as NVarChar
            // strings.
            TypeMappings.AddTypeMapping("varchar", new[] { "character varying", "nvarchar", "text", "character_data", "sql_identifier", "cardinal_number", "super" }, DataValueType.String, OdbcType.NVarChar, string.Empty);
            TypeMappings.AddTypeMapping("char", new[] { "character", "nchar", "bpchar" }, DataValueType.String, OdbcType.Char, string.Empty);
            TypeMappings.AddTypeMapping("date", DataValueType.Date, OdbcType.Date, new DateTime());
            TypeMappings.AddTypeMapping("double precision", new[] { "float", "float8", "double" }, DataValueType.Double, OdbcType.Double, (double)0);
            TypeMappings.AddTypeMapping("integer", new[] { "int", "int4" }, DataValueType.Int, OdbcType.Int, (Int32)0);
            TypeMappings.AddTypeMapping("decimal", "numeric", DataValueType.Decimal, OdbcType.Decimal, (decimal)0);
            TypeMappings.AddTypeMapping("real", "float4", DataValueType.Float, OdbcType.Real, (float)0);
            // smallint is widened to DataValueType.Int, with an int value rather than a short.
            TypeMappings.AddTypeMapping("smallint", "int2", DataValueType.Int, OdbcType.SmallInt, (int)0);
            TypeMappings.AddTypeMapping("timestamp", "timestamp without time zone", DataValueType.DateTime, OdbcType.DateTime, new DateTime());
            TypeMappings.AddTypeMapping("timestamptz", "timestamp with time zone", DataValueType.DateTime, OdbcType.DateTime, new DateTime());
            // The only mapping given a null value instead of a typed one.
            TypeMappings.AddTypeMapping("geometry", DataValueType.Binary, OdbcType.Binary, null); // Special type returned by stored procedures.
        }

        protected override void InitializeCapabilities()
        {
            // Capabilities receive this adapter instance, so they are tied to this adapter's
            // settings.
            Capabilities = new RedshiftCapabilities(this);
        }
        #endregion

        protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
        {
            // Each call creates a new connection bound to this adapter, its execution context and
            // the given credentials.
            return new RedshiftAdapterConnection(this, executionContext, credentials);
        }

        protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
        {
            // Supplies the Redshift prompt model, which HasCustomCredentialsPromptModelCore
            // declares to exist.
            return new RedshiftCredentialsPromptModel(executionContext, this, options);
        }

        protected override bool HasCustomCredentialsPromptModelCore()
        {
            return true;
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // Base elements are written first, followed by the Redshift elements under the same
            // names that the XML constructor reads.
            base.WriteToXmlCore(writer);

            writer.WriteElementString(SettingsUseUnicodeXmlLocalName, UseUnicode.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsConnectionTimeoutXmlLocalName, ConnectionTimeout.ToString(CultureInfo.InvariantCulture));
            writer.WriteElementString(SettingsCommandTimeoutXmlLocalName, CommandTimeout.ToString(CultureInfo.InvariantCulture));
            // Written as the enum's integer value, matching the int parse on load.
            writer.WriteElementString(SettingsAuthMethodXmlLocalName, ((int) RedshiftAuthenticationMethod).ToString(CultureInfo.InvariantCulture));

            // The container/item names here must match the "<Container>/Setting" paths read in the
            // XML constructor.
            writer.WriteStringDictionary(SettingsAdditionalConnectionSettingsXmlLocalName, SettingsDictionarySettingXmlLocalName, ConnectionSettings.AdditionalConnectionSettings.ToDictionary());
            writer.WriteStringDictionary(SettingsStoredConnectionSettingsXmlLocalName, SettingsDictionarySettingXmlLocalName, ConnectionSettings.StoredConnectionSettings.ToDictionary());
            // Each prompted name is written as-is; the read side's converter turns it back into a
            // string.
            writer.WriteArrayElement(SettingsPromptedConnectionSettingsXmlLocalName, ConnectionSettings.PromptedConnectionSettingNames, delegate(object settingName) { return (string) settingName; });
            
            // Written even when SettingsProfile is null, so the element is present on every save.
            writer.WriteElementString(SettingsProfileXmlLocalName, SettingsProfile);
        }
    }
}
