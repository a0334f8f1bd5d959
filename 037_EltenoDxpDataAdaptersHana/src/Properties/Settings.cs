/*
 * Holds the adapter's read-only application settings, each read by name through the
 * ApplicationSettingsBase indexer and cast to its type. Values come from the application
 * configuration, and the DefaultSettingValue attribute on each property supplies the value when
 * the configuration has none. All callers share one instance through Default.
 */
namespace Elteno.Dxp.Data.Adapters.Hana.Properties {
    /// <summary>
    /// The application settings of the SAP HANA adapter: the names the HANA ODBC driver is
    /// registered under (tried in this order), the default timeouts in seconds, whether the BIMC
    /// metadata views are read, and the hints added to the metadata queries.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance for use from several threads, and it is created once,
        /// when the class is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// Application-scoped settings have no setter and cannot be changed per user; the default
        /// XML lists two names, HDBODBC first and HDBODBC32 second.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3" +
            ".org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <" +
            "string>HDBODBC</string>\r\n  <string>HDBODBC32</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection OdbcDriverNames {
            get {
                // The indexer key must match the property name exactly, or the lookup fails.
                return ((global::System.Collections.Specialized.StringCollection)(this["OdbcDriverNames"]));
            }
        }
        
        /// <summary>
        /// 120 seconds, that is two minutes.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("120")]
        public int DefaultConnectionTimeout {
            get {
                return ((int)(this["DefaultConnectionTimeout"]));
            }
        }
        
        /// <summary>
        /// 1800 seconds, that is 30 minutes, so by default a command may run 15 times as long as a
        /// connection attempt.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1800")]
        public int DefaultCommandTimeout {
            get {
                return ((int)(this["DefaultCommandTimeout"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AllowBimcProperties {
            get {
                return ((bool)(this["AllowBimcProperties"]));
            }
        }
        
        /// <summary>
        /// The default is an empty ArrayOfString, so this yields an empty collection rather than
        /// null when nothing is configured.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3" +
            ".org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection MetadataQueryHints {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["MetadataQueryHints"]));
            }
        }
    }
}
