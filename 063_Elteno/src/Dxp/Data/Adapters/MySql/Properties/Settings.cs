namespace Elteno.Dxp.Data.Adapters.MySql.Properties {
    /// <summary>
    /// The application settings of the MySQL adapter: the beginnings of the names the MySQL ODBC
    /// drivers are registered under (the Unicode or ANSI driver is chosen among them).
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3" +
            ".org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n  <" +
            "string>MySQL ODBC</string>\r\n</ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection OdbcDriverNames {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["OdbcDriverNames"]));
            }
        }
    }
}
