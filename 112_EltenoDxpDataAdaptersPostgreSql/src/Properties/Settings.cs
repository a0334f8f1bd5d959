/*
 * Reads the adapter's ODBC driver-name list from the application configuration through one shared
 * instance. When the configuration gives no value, the XML default in the attribute becomes a
 * two-item StringCollection.
 */
namespace Elteno.Dxp.Data.Adapters.PostgreSql.Properties {
    /// <summary>
    /// The application settings of the PostgreSQL adapter: the names the psqlODBC driver is
    /// registered under, tried in this order.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that reads from several threads are serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3" +
            ".org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <" +
            "string>PostgreSQL Unicode(x64)</string>\r\n  <string>PostgreSQL Unicode</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection OdbcDriverNames {
            get {
                // The indexer returns object, so the value is cast back to StringCollection.
                return ((global::System.Collections.Specialized.StringCollection)(this["OdbcDriverNames"]));
            }
        }
    }
}
