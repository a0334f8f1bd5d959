/*
 * Defines which Redshift ODBC connection setting names this adapter will accept, and filters
 * user-supplied setting collections against that list. All three collections are validated once,
 * in the constructor, and never change afterwards: the list of prompted names, the stored
 * name/value pairs and the additional name/value pairs. A name that is not on the allowed list is
 * dropped and logged at debug level, not rejected. The name sets compare case-insensitively, and
 * the filtered dictionaries use the same comparer, so later lookups by name ignore case too.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Redshift
{
    internal sealed class CustomConnectionSettings
    {
        /// <summary>
        /// Returns ConnectionSettingNamesSet, which holds the same names as the copy the filter
        /// checks, so callers see exactly the names that survive validation.
        /// </summary>
        public static IEnumerable<string> AllowedConnectionSettingNames => ConnectionSettingNamesSet;
        /// <summary>
        /// Every name in this set also appears in the allowed list, so a secret setting is never
        /// filtered out.
        /// </summary>
        public static IEnumerable<string> SecretConnectionSettingNames => SecretConnectionSettingNamesSet;
        public static IEnumerable<string> DefinedConnectionSettingNames => DefinedConnectionSettingNamesValue;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(CustomConnectionSettings));

        /// <summary>
        /// OrdinalIgnoreCase means "uid", "UID" and "Uid" all pass the filter as the single entry
        /// "UID".
        /// </summary>
        private static readonly ISet<string> ConnectionSettingNamesSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // These are the 'Advanced' settings as they are described in the Redshift Driver Install and Configure Guide (Last updated 2022-09-21)
            // https://docs.aws.amazon.com/redshift/latest/mgmt/configuring-odbc-connection-v2.html
            "AccessKeyID",
            "AllowSelfSignedServerCert",
            "App_ID",
            "App_Name",
            "AutoCreate",
            "ByteaAsLongVarBinary",
            "CheckCertRevocation",
            "Client_ID",
            "Client_Secret",
            "ClusterID",
            "DbGroups",
            "dbgroups_filter",
            "EnableTableTypes",
            "EnforceSingleStatement",
            "Fetch",
            "ForceLowercase",
            "Https_Proxy_Host",
            "Https_Proxy_Password",
            "Https_Proxy_Port",
            "Https_Proxy_Username",
            "IAM",
            "IdP_Host",
            "IdP_Port",
            "IdP_Response_Timeout",
            "IdP_Tenant",
            "IdP_Use_Https_Proxy",
            "InstanceProfile",
            "KeepAlive",
            "KeepAliveCount",
            "KeepAliveInterval",
            "KeepAliveTime",
            "Listen_Port",
            "Locale",
            "Login_Url",
            "MaxBytea",
            "MaxLongVarChar",
            "MaxVarchar",
            "Min_TLS",
            "partner_spid",
            "plugin_name",
            "Preferred_Role",
            "Profile",
            "ProxyHost",
            "ProxyPort",
            "ProxyPwd",
            "ProxyUid",
            "Region",
            "SecretAccessKey",
            "SessionToken",
            "SingleRowMode",
            "SSL_Insecure",
            "TextAsLongVarchar",
            "UseDeclareFetch",
            "UseMultipleStatements",
            "UseSystemTrustStore",
            "DbUser",
            "Password",
            "Port",
            "PWD",
            "Server",
            "SSLMode",
            "UID",
            "User",
            "UseUnicode"
        };

        /// <summary>
        /// Static fields initialize in textual order, so this copy must stay below
        /// ConnectionSettingNamesSet; moved above it, it would receive null, and the type
        /// initializer would throw.
        /// </summary>
        private static readonly ISet<string> AllowedConnectionSettingNamesSet = new HashSet<string>(ConnectionSettingNamesSet, StringComparer.OrdinalIgnoreCase);

        private static readonly ISet<string> SecretConnectionSettingNamesSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            // List of confidential settings from https://docs.aws.amazon.com/redshift/latest/mgmt/configuring-odbc-connection.html (Last updated on March 12, 2018)
            "Client_Secret",
            "Https_Proxy_Password",
            "ProxyPwd",
            "SecretAccessKey",
            "Password",
            "PWD"
        };

        /// <summary>
        /// "LOCALE" matches the allowed "Locale" only because comparison ignores case; the filter
        /// in this class never consults this set.
        /// </summary>
        private static readonly ISet<string> DefinedConnectionSettingNamesValue = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "ServerNode", "ENCRYPT", "LOCALE", "CONNECTTIMEOUT" };

        /// <summary>
        /// Starts with all three collections empty, so iterating them later yields nothing rather
        /// than failing on null.
        /// </summary>
        public CustomConnectionSettings()
            : this(new List<string>(), new Dictionary<string, string>(), new Dictionary<string, string>())
        {
        }

        /// <summary>
        /// A null argument throws here, in ToDictionary or in foreach, instead of producing an
        /// empty collection.
        /// </summary>
        public CustomConnectionSettings(IEnumerable<string> promptedConnectionSettingNames, IReadOnlyDictionary<string, string> storedConnectionSettings, IReadOnlyDictionary<string, string> additionalConnectionSettings)
        {
            // Prompted names go through the same dictionary filter, with empty strings as
            // placeholder values.
            PromptedConnectionSettingNames = ValidateAndFilterConnectionSettingNames(promptedConnectionSettingNames);
            StoredConnectionSettings = ValidateAndFilterConnectionSettings(storedConnectionSettings);
            AdditionalConnectionSettings = ValidateAndFilterConnectionSettings(additionalConnectionSettings);
        }

        public IEnumerable<string> PromptedConnectionSettingNames { get; }
        public IReadOnlyDictionary<string, string> StoredConnectionSettings { get; }
        public IReadOnlyDictionary<string, string> AdditionalConnectionSettings { get; }

        private static IEnumerable<string> ValidateAndFilterConnectionSettingNames(IEnumerable<string> connectionSettingNames)
        {
            // ToDictionary throws ArgumentException on an exact duplicate such as two "UID"
            // entries, and the case-insensitive Add in the filter throws for "UID" and "uid"; only
            // the surviving keys are returned.
            return ValidateAndFilterConnectionSettings(connectionSettingNames.ToDictionary(p => p, p => string.Empty)).Keys;
        }

        private static IReadOnlyDictionary<string, string> ValidateAndFilterConnectionSettings(IReadOnlyDictionary<string, string> connectionSettings)
        {
            // Kept keys retain their original spelling but are looked up case-insensitively; two
            // input keys that differ only in case make Add throw ArgumentException.
            var validatedConnectionSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var nameValuePair in connectionSettings)
            {
                // For example, {"UID":"bob","Foo":"1"} yields {"UID":"bob"}, and "Foo" is logged
                // as removed.
                if (!AllowedConnectionSettingNamesSet.Contains(nameValuePair.Key))
                {
                    Logger.DebugFormat("Removed invalid connection setting '{0}'", nameValuePair.Key);
                    continue;
                }

                validatedConnectionSettings.Add(nameValuePair.Key, nameValuePair.Value);
            }

            return validatedConnectionSettings;
        }

    }
}
