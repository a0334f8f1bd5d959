/*
 * Defines a database data adapter that keeps all of its connection settings in one
 * HanaOdbcConnectionSettings object and picks a capabilities object from the kind of connection
 * data. Settings come from two places: the public constructor, which HanaAdapterBuilder feeds, or
 * an XML element whose Version attribute decides which child elements are read. WriteToXmlCore
 * writes version 1.3 back out. The constructors and both upgrade methods call SetCapabilities
 * after setting or changing the settings, so Capabilities follows TypeOfConnectionData. Display
 * info, credential tests and new connections all read the same ConnectionSettings, and the table
 * of language codes to names is loaded lazily from a resource set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Odbc;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Elteno.Dxp.Xml;
using log4net;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Hana.Properties;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    [ImmutableObject(true)]
    internal sealed class HanaAdapter : DataAdapter
    {
        private static readonly ILog Logger = LogManager
            .GetLogger(typeof(HanaAdapter));

        /// <summary>
        /// Built on the first read of Languages, using the UI culture current at that moment; a
        /// later change of culture does not rebuild it.
        /// </summary>
        private static readonly Lazy<ReadOnlyDictionary<string, string>> CodeToLanguageMapping = new Lazy<ReadOnlyDictionary<string, string>>(LoadLanguages);

        /// <summary>
        /// The connection-string keys the adapter defines itself, grouped as the inline comments
        /// show; the private constants below repeat some of these names.
        /// </summary>
        public static readonly string[] DefinedConnectionProperties = {
            // ODBC general options
            "Driver", "ServerNode", 
            // User name and password
            "UID", "PWD",
            // General options
            "ENCRYPT", "LOCALE", "CONNECTTIMEOUT"
        };

        public const string DefaultAggregationFunctionPropertyName = "EltenoDefaultAggregationFunction";

        private const string ServerNodeProperty = "ServerNode";

        private const string UidProperty = "UID";
        private const string PwdProperty = "PWD";

        private const string EncryptProperty = "ENCRYPT";

        private const string LocaleProperty = "LOCALE";
        private const string ConnectTimeoutProperty = "CONNECTTIMEOUT";

        /// <summary>
        /// Child element local names shared by WriteToXmlCore and the XML constructor; a name
        /// changed on only one side means saved adapters silently fall back to the reader's default
        /// for that setting.
        /// </summary>
        private const string DataSourceXmlLocalName = "DataSource";
        private const string AuthenticationModeXmlLocalName = "AuthenticationMode";
        private const string TypeOfConnectionDataXmlLocalName = "TypeOfConnectionData";
        private const string UsingSslXmlLocalName = "UsingSSL";
        private const string UseDisplayNameXmlLocalName = "UseDisplayName";
        private const string IncludeSystemSchemasXmlLocalName = "IncludeSystemSchemas";
        private const string LanguageXmlLocalName = "LanguageCode";
        private const string ConnectionTimeoutXmlLocalName = "ConnectTimeout";
        private const string ConnectionTimeoutDefaultXmlLocalName = "ConnectionTimeoutDefault";

        private const string CommandTimeoutXmlLocalName = "CommandTimeout";

        /// <summary>
        /// The container element and the per-entry element name handed to WriteStringDictionary and
        /// ReadStringDictionary for the extra key/value connection properties.
        /// </summary>
        private const string AdditionalConnectionPropertiesXmlLocalName = "AdditionalConnectionProperties";
        private const string AdditionalConnectionPropertyXmlLocalName = "Property";

        private const string AllowBimcPropertiesUsageLocalName = "AllowBimcPropertiesUsage";

        /// <summary>
        /// Passes every argument unchanged into a new HanaOdbcConnectionSettings; no checks are
        /// made here, so null or empty values reach the settings as given.
        /// </summary>
        public HanaAdapter(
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
        {
            ConnectionSettings = new HanaOdbcConnectionSettings(
                dataSource, authenticationMode, typeOfConnectionData, encryptedConnection, useDisplayName,
                languageCode, includeSystemTables, connectionTimeout, commandTimeout, additionalConnectionProperties, allowBimcPropertiesUsage);
            // Must run after ConnectionSettings is assigned, because it reads the connection data
            // type from it.
            SetCapabilities();
        }

        /// <summary>
        /// Reads settings in layers gated by the Version attribute: every version has data source,
        /// SSL and system-schema flags; above 1.0 adds language, display names, data type and extra
        /// properties; above 1.1 adds the stored connection timeout; above 1.2 adds the
        /// property-usage flag and command timeout. Missing elements take the default passed to
        /// ReadElementString.
        /// </summary>
        internal HanaAdapter(XmlElement adapterElement)
        {
            // A missing Version attribute yields 0.0, which selects the oldest layout below.
            var version = ReadVersionNumber(adapterElement);
            if (Logger.IsDebugEnabled)
            {
                Logger.DebugFormat("Deserializing SAP HANA adapter information, version {0}", version);
            }

            string dataSource = adapterElement.ReadElementString(DataSourceXmlLocalName, string.Empty);
            // Convert.ToBoolean accepts "True" or "False" in any case and throws FormatException
            // for other text.
            bool usingSSL = Convert.ToBoolean(adapterElement.ReadElementString(UsingSslXmlLocalName, bool.FalseString), CultureInfo.InvariantCulture);

            bool includeSystemSchemas = Convert.ToBoolean(
                adapterElement.ReadElementString(IncludeSystemSchemasXmlLocalName, bool.FalseString),
                CultureInfo.InvariantCulture);
            // These stay null or false unless the saved version carries them; a null command
            // timeout later falls back to the application default in CommandTimeout.
            int? connTimeout = null;
            int? commandTimeout = null;
            bool allowBimcPropertiesUsage = false;

            // The property name has changed between version 0.0 and 1.0.
#pragma warning disable CC0091    // Use static method
            HanaAuthenticationType authenticationMode;
#pragma warning restore CC0091    // Use static method

            // Example: Version="1.2" passes the checks for 0.0, 1.0 and 1.1 but not 1.2, so
            // everything is read except the property-usage flag and the command timeout.
            if (version > 0.0)
            {
                // From 1.0 on the authentication mode is stored by TypeName; when the element is
                // missing, user name and password is assumed.
                authenticationMode =
                    HanaAuthenticationType.FromTypeName(
                        adapterElement.ReadElementString(
                            AuthenticationModeXmlLocalName,
                            HanaAuthenticationType.UserNamePasswordAuthentication.TypeName));

                // The UseDisplayName property was not included in version 1.0.
                if (version > 1.0)
                {
                    var languageCode = adapterElement.ReadElementString(LanguageXmlLocalName, string.Empty);

                    bool useDisplayName = Convert.ToBoolean(
                        adapterElement.ReadElementString(UseDisplayNameXmlLocalName, bool.FalseString),
                        CultureInfo.InvariantCulture);

                    // The type is saved since 1.1
                    var typeOfConnectionData = HanaTypeOfConnectionData.FromTypeName(
                        adapterElement.ReadElementString(TypeOfConnectionDataXmlLocalName, HanaTypeOfConnectionData.RelationalData.TypeName));

                    var additionalConnectionPropertiesElement = adapterElement.SelectSingleNode(AdditionalConnectionPropertiesXmlLocalName) as XmlElement;

                    // Stays null when the element is absent, and the null is passed on to the
                    // settings.
                    IDictionary<string, string> connectionProperties =
                        additionalConnectionPropertiesElement != null ?
                        additionalConnectionPropertiesElement.ReadStringDictionary(AdditionalConnectionPropertyXmlLocalName)
                        : null;

                    // The ConnectionTimeoutDefault is saved since 1.2
                    if (version > 1.1)
                    {
                        string connnTimeoutDefault = adapterElement.ReadElementString(ConnectionTimeoutDefaultXmlLocalName, string.Empty);

                        // Example: a flag of "True" with an application default of 30 gives 30
                        // whatever ConnectTimeout holds, so a changed application default applies
                        // to adapters saved with the default. A negative default falls through to
                        // the stored value.
                        if ("true".Equals(connnTimeoutDefault, StringComparison.OrdinalIgnoreCase) && DefaultConnectionTimeout >= 0)
                        {
                            connTimeout = DefaultConnectionTimeout;
                        }
                        else
                        {
                            string temp;
                            int value;
                            temp = adapterElement.ReadElementString(ConnectionTimeoutXmlLocalName, string.Empty);

                            // A missing or non-numeric value leaves the timeout null.
                            if (!string.IsNullOrEmpty(temp) && int.TryParse(temp, out value))
                            {
                                connTimeout = value;
                            }
                        }

                        if (version > 1.2)
                        {
                            allowBimcPropertiesUsage = Convert.ToBoolean(
                            adapterElement.ReadElementString(AllowBimcPropertiesUsageLocalName, bool.FalseString),
                            CultureInfo.InvariantCulture);
                            // A missing or unparsable command timeout yields null rather than
                            // zero.
                            commandTimeout = int.TryParse(
                                                       adapterElement.ReadElementString(CommandTimeoutXmlLocalName, string.Empty), out var parsedInt) ? parsedInt :(int?)null;
                        }

                    }
                    else
                    {
                        // Version 1.1 stored no timeout, so the application default is used when
                        // it is not negative; otherwise the timeout stays null.
                        if (DefaultConnectionTimeout >= 0)
                        {
                            connTimeout = DefaultConnectionTimeout;
                        }
                    }

                    ConnectionSettings = new HanaOdbcConnectionSettings(
                        dataSource, authenticationMode, typeOfConnectionData, usingSSL, useDisplayName,
                        languageCode, includeSystemSchemas, connTimeout, commandTimeout, connectionProperties, allowBimcPropertiesUsage);
                }
                else
                {
                    if (DefaultConnectionTimeout >= 0)
                    {
                        connTimeout = DefaultConnectionTimeout;
                    }

                    // Version 1.0 data gets the legacy data type, no display names, an empty
                    // language, no extra properties and the property-usage flag off.
                    ConnectionSettings = new HanaOdbcConnectionSettings(
                        dataSource, authenticationMode, HanaTypeOfConnectionData.Legacy0, usingSSL, false,
                        string.Empty, includeSystemSchemas, connTimeout, commandTimeout, null, false);
                }
            }
            else
            {
                // Version 0.0 stored the display name of the authentication mode rather than its
                // type name, so the lookup goes by display name.
                authenticationMode =
                    HanaAuthenticationType.FromDisplayName(
                        adapterElement.ReadElementString(
                            AuthenticationModeXmlLocalName,
                            HanaAuthenticationType.UserNamePasswordAuthentication.DisplayName));

                if (DefaultConnectionTimeout >= 0)
                {
                    connTimeout = DefaultConnectionTimeout;
                }

                ConnectionSettings = new HanaOdbcConnectionSettings(
                        dataSource, authenticationMode, HanaTypeOfConnectionData.Legacy0, usingSSL, false,
                        string.Empty, includeSystemSchemas, connTimeout, commandTimeout, null, false);
            }
            SetCapabilities();
        }

        /// <summary>
        /// Maps language codes to localized language names; GetLanguageName resolves codes against
        /// it.
        /// </summary>
        public static ReadOnlyDictionary<string, string> Languages
        {
            get { return CodeToLanguageMapping.Value; }
        }

        /// <summary>
        /// Application setting; the XML constructor treats a negative value as having no default.
        /// </summary>
        public static int DefaultConnectionTimeout
        {
            get { return Settings.Default.DefaultConnectionTimeout; }
        }

        public static bool AllowBimcPropertiesSetting
        {
            get { return Settings.Default.AllowBimcProperties; }
        }

        internal HanaConnectionSettings ConnectionSettings { get; }

        /// <summary>
        /// A per-adapter command timeout wins over the application default; for example, null with
        /// a default of 60 yields 60.
        /// </summary>
        internal int CommandTimeout
        {
            get
            {
                int? commandTimeout = this.ConnectionSettings.CommandTimeout;
                return commandTimeout ?? Settings.Default.DefaultCommandTimeout;
            }
        }

        /// <summary>
        /// Gets the adapter type identifier.
        /// </summary>
        protected override DataAdapterTypeIdentifier TypeIdentifierCore
        {
            get
            {
                return HanaAdapterFactory.TypeIdSingleton;
            }
        }

        /// <summary>
        /// Creates a copy of the connection information of this data adapter.
        /// </summary>
        /// <returns>A connection information instance.</returns>
        protected override DataSourceInfo ConnectionInfoCore
        {
            get
            {
                // Exposes only the data source, under the key "Server".
                var data = new Dictionary<string, string> { { "Server", ConnectionSettings.DataSource } };
                return new DataSourceInfo(data);
            }
        }

        /// <summary>
        /// Gets display information about the content of the adapter.
        /// </summary>
        protected override AdapterDisplayInfo AdapterDisplayInfoCore
        {
            // Builds an ordered list of localized label/value rows: data source, SSL and system
            // schemas first, then authentication method and data type, then rows that appear only
            // when they apply.
            get
            {
                List<LocalizedKeyValuePair> res;
                HanaOdbcConnectionSettings connection = ConnectionSettings as HanaOdbcConnectionSettings;
                if (connection != null)
                {
                    res = new List<LocalizedKeyValuePair>
                    {
                        new LocalizedKeyValuePair(Resources.DataSource, connection.DataSource),
                        new LocalizedKeyValuePair(Resources.UsingSSL, connection.IsEncrypted ? Resources.TrueString : Resources.FalseString),
                        new LocalizedKeyValuePair(Resources.IncludeSystemSchemas, connection.IsIncludeSystem ? Resources.TrueString : Resources.FalseString)
                    };

                    // Authentication type ids other than these two add no row.
                    switch (connection.AuthenticationMode.TypeId)
                    {
                        case HanaAuthenticationType.HanaAuthenticationTypeId.UserNamePasswordAuthentication:
                            res.Add(new LocalizedKeyValuePair(Resources.AuthenticationMethod, Resources.UserNameAndPassword));
                            break;
                        case HanaAuthenticationType.HanaAuthenticationTypeId.KerberosAuthentication:
                            res.Add(new LocalizedKeyValuePair(Resources.AuthenticationMethod, Resources.Kerberos));
                            break;
                    }

                    // Legacy data shows a fixed label; information views also show the
                    // display-name flag and the language name.
                    if (connection.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.Legacy0))
                    {
                        res.Add(new LocalizedKeyValuePair(Resources.TypeOfConnectionData, Resources.Legacy));
                    }
                    else
                    {
                        res.Add(new LocalizedKeyValuePair(Resources.TypeOfConnectionData, connection.TypeOfConnectionData.DisplayName));
                        if (connection.TypeOfConnectionData.Equals(HanaTypeOfConnectionData.InformationViews))
                        {
                            res.Add(new LocalizedKeyValuePair(Resources.UseDisplayName, connection.UseDisplayName ? Resources.TrueString : Resources.FalseString));
                            res.Add(new LocalizedKeyValuePair(Resources.Language, GetLanguageName(connection.LanguageCode)));
                        }
                    }

                    if (connection.ConnectionTimeout.HasValue)
                    {
                        res.Add(new LocalizedKeyValuePair(Resources.ConnectionTimeout, connection.ConnectionTimeout.Value.ToString(CultureInfo.InvariantCulture)));
                    }

                    // Joins the entries as key=value separated by semicolons in enumeration order,
                    // e.g. {A:1, B:2} gives "A=1;B=2"; no trailing separator, thanks to the first
                    // flag.
                    if (connection.AdditionalConnectionProperties != null && connection.AdditionalConnectionProperties.Count > 0)
                    {
                        var sb = new StringBuilder();
                        bool first = true;
                        foreach (var p in connection.AdditionalConnectionProperties)
                        {
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                sb.Append(';');
                            }

                            sb.Append(p.Key).Append('=').Append(p.Value);
                        }

                        res.Add(new LocalizedKeyValuePair(Resources.AdditionalConnectionProperties, sb.ToString()));
                    }
                }
                else
                {
                    res = new List<LocalizedKeyValuePair>
                    {
                        new LocalizedKeyValuePair(Resources.DataSource, ConnectionSettings.DataSource),
                        new LocalizedKeyValuePair(Resources.UsingSSL, ConnectionSettings.IsEncrypted ? Resources.TrueString : Resources.FalseString),
                        new LocalizedKeyValuePair(Resources.UseDisplayName, ConnectionSettings.UseDisplayName ? Resources.TrueString : Resources.FalseString),
                        new LocalizedKeyValuePair(Resources.Language, GetLanguageName(ConnectionSettings.LanguageCode))
                    };

                    switch (ConnectionSettings.AuthenticationMode.TypeId)
                    {
                        case HanaAuthenticationType.HanaAuthenticationTypeId.UserNamePasswordAuthentication:
                            res.Add(new LocalizedKeyValuePair(Resources.AuthenticationMethod, Resources.UserNameAndPassword));
                            break;
                        case HanaAuthenticationType.HanaAuthenticationTypeId.KerberosAuthentication:
                            res.Add(new LocalizedKeyValuePair(Resources.AuthenticationMethod, Resources.Kerberos));
                            break;
                    }

                    if (ConnectionSettings.ConnectionTimeout.HasValue)
                    {
                        res.Add(new LocalizedKeyValuePair(Resources.ConnectionTimeout, ConnectionSettings.ConnectionTimeout.Value.ToString(CultureInfo.InvariantCulture)));
                    }

                    throw new NotImplementedException("We only support ODBC connections!!. Not " + ConnectionSettings.GetType().Name);
                }

                return new AdapterDisplayInfo(res);
            }
        }

        /// <summary>
        /// Upgrades the adapter to query the information views only
        /// </summary>
        internal void UpgradeToInformationViewsOnly()
        {
            ((HanaOdbcConnectionSettings)ConnectionSettings).TypeOfConnectionData = HanaTypeOfConnectionData.InformationViews;
            // Capabilities must be rebuilt after the data type changes; the cast throws
            // InvalidCastException for settings that are not HanaOdbcConnectionSettings.
            SetCapabilities();
        }

        /// <summary>
        /// Upgrades the adapter to query the relational data only
        /// </summary>
        internal void UpgradeToRelationalDataOnly()
        {
            ((HanaOdbcConnectionSettings)ConnectionSettings).TypeOfConnectionData = HanaTypeOfConnectionData.RelationalData;
            // Same rebuild as above, here switching to relational capabilities.
            SetCapabilities();
        }

        /// <summary>
        /// Creates a new connection of the currently configured type based on this adapter. The connection is not opened.
        /// </summary>
        /// <param name="executionContext">Can be used by the connection instance to do configuration, setup.</param>
        /// <returns>A connection instance.</returns>
        /// <exception cref="ObjectDisposedException"><c>ObjectDisposedException</c>.</exception>
        /// <exception cref="ArgumentNullException">thrown if executionContext is null but the connector requires it.</exception>
        protected override DataAdapterConnection ConnectCore(
            IDataAdapterExecutionContext executionContext,
            AdapterCredentialsValue credentials)
        {
            // The connection gets this adapter, the context and the credentials but is not opened
            // here.
            return new HanaAdapterConnection(this, executionContext, credentials);
        }

        /// <summary>
        /// Serializes the adapter to Xml.
        /// </summary>
        /// <param name="writer">Xml writer.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            // Must match the highest version branch in the XML constructor; adding an element
            // means raising both together.
            WriteVersionNumber(writer, 1.3);

            writer.WriteElementString(DataSourceXmlLocalName, ConnectionSettings.DataSource);
            // bool.TrueString and FalseString are "True" and "False", which Convert.ToBoolean
            // reads back.
            writer.WriteElementString(UsingSslXmlLocalName, ConnectionSettings.IsEncrypted ? bool.TrueString : bool.FalseString);
            writer.WriteElementString(AuthenticationModeXmlLocalName, ConnectionSettings.AuthenticationMode.TypeName);
            writer.WriteElementString(UseDisplayNameXmlLocalName, ConnectionSettings.UseDisplayName ? bool.TrueString : bool.FalseString);
            writer.WriteElementString(LanguageXmlLocalName, ConnectionSettings.LanguageCode);

            var odbcConnection = ConnectionSettings as HanaOdbcConnectionSettings;
            if (odbcConnection != null)
            {
                writer.WriteElementString(IncludeSystemSchemasXmlLocalName, odbcConnection.IsIncludeSystem ? bool.TrueString : bool.FalseString);
                // Written only when true; the reader defaults a missing element to false.
                if (odbcConnection.AllowBimcPropertiesUsage)
                {
                    writer.WriteElementString(AllowBimcPropertiesUsageLocalName, bool.TrueString);
                }
                writer.WriteElementString(TypeOfConnectionDataXmlLocalName, odbcConnection.TypeOfConnectionData.TypeName);

                // Example: a timeout of 30 with an application default of 30 writes ConnectTimeout
                // 30 and the flag "true", so on reload the then-current default replaces 30.
                if (ConnectionSettings.ConnectionTimeout.HasValue)
                {
                    writer.WriteElementString(
                        ConnectionTimeoutXmlLocalName,
                        ConnectionSettings.ConnectionTimeout.Value.ToString(CultureInfo.InvariantCulture));

                    writer.WriteElementString(
                        ConnectionTimeoutDefaultXmlLocalName,
                        ConnectionSettings.ConnectionTimeout.Value == DefaultConnectionTimeout ? "true" : "false");
                }
                else
                {
                    writer.WriteElementString(ConnectionTimeoutDefaultXmlLocalName, DefaultConnectionTimeout <= 0 ? "true" : "false");
                }

                // Omitted when null, which the reader turns back into null.
                if (ConnectionSettings.CommandTimeout.HasValue)
                {
                    writer.WriteElementString(CommandTimeoutXmlLocalName, ConnectionSettings.CommandTimeout.Value.ToString(CultureInfo.InvariantCulture));
                }

                // A null property dictionary is written as an empty one, so the container element
                // is always present.
                writer.WriteStringDictionary(AdditionalConnectionPropertiesXmlLocalName, AdditionalConnectionPropertyXmlLocalName, odbcConnection.AdditionalConnectionProperties ?? new Dictionary<string, string>());
            }
        }

        /// <summary>
        /// Builds a connection string from the given credentials, tries to open it with the
        /// configured connection timeout and returns TryOpenConnection's result; the using block
        /// disposes the connection afterward.
        /// </summary>
        protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
        {
            using (var con = new OdbcConnection(ConnectionSettings.BuildConnectionString(credentials, null)))
            {
                return HanaAdapterConnection.TryOpenConnection(con, ConnectionSettings.ConnectionTimeout);
            }
        }

        /// <summary>
        /// Reads the Locales resource set for the current UI culture, creating it and falling back
        /// to parent cultures if needed, and keeps only entries whose key and value are both
        /// non-empty strings.
        /// </summary>
        private static ReadOnlyDictionary<string, string> LoadLanguages()
        {
            Dictionary<string, string> langMap = new Dictionary<string, string>();

            var resourceSet = Locales.ResourceManager.GetResourceSet
                (System.Globalization.CultureInfo.CurrentUICulture, true, true);

            foreach (System.Collections.DictionaryEntry langCodeEntry in resourceSet)
            {
                var languageCode = langCodeEntry.Key as string;
                var languageName = langCodeEntry.Value as string;
                if (!(string.IsNullOrEmpty(languageCode) || string.IsNullOrEmpty(languageName)))
                {
                    langMap.Add(languageCode, languageName);
                }
            }

            return new ReadOnlyDictionary<string, string>(langMap);
        }

        private static void WriteVersionNumber(XmlWriter writer, double version)
        {
            writer.WriteAttributeString("Version", version.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// double.Parse throws FormatException for a malformed attribute; the invariant culture
        /// keeps "1.3" readable on machines that use a decimal comma.
        /// </summary>
        private static double ReadVersionNumber(XmlElement element)
        {
            if (!element.HasAttribute("Version"))
            {
                return 0.0;
            }

            // Invariant Culture: Version number in XML
            return double.Parse(element.GetAttribute("Version"), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns an empty string for a null or empty code and for an unknown code, because
        /// FirstOrDefault then yields a pair whose Value is null. Keys must match exactly, case
        /// included.
        /// </summary>
        private static string GetLanguageName(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
            {
                return string.Empty;
            }

            return Languages.FirstOrDefault(x => languageCode.Equals(x.Key, StringComparison.Ordinal)).Value ?? string.Empty;
        }

        /// <summary>
        /// Information views and relational data get their own capabilities, and any other ODBC
        /// data type, such as Legacy0, gets the legacy set; settings that are not ODBC get
        /// information-views capabilities.
        /// </summary>
        private void SetCapabilities()
        {
            HanaOdbcConnectionSettings pp = ConnectionSettings as HanaOdbcConnectionSettings;
            if (pp != null)
            {
                if (HanaTypeOfConnectionData.InformationViews.Equals(pp.TypeOfConnectionData))
                {
                    Capabilities = new HanaInformationViewsCapabilities();
                    return;
                }

                if (HanaTypeOfConnectionData.RelationalData.Equals(pp.TypeOfConnectionData))
                {
                    Capabilities = new HanaRelationalCapabilities();
                    return;
                }

                Capabilities = new HanaLegacyCapabilitiesV0();
            }
            else
            {
                Capabilities = new HanaInformationViewsCapabilities();
            }
        }
    }
}
