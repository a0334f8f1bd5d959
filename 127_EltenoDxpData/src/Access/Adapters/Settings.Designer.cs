namespace Elteno.Dxp.Data.Access.Adapters {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<authentication-mode xmlns=\"urn:schemas.tibco.com/elteno/authentication-modes" +
            "-configuration/2017\">\r\n  <anonymous enabled=\"false\" />\r\n  <basic enabled=\"false\" />" +
            "\r\n  <kerberos enabled=\"true\" />\r\n  </authentication-mode>")]
        public AuthenticationModeConfiguration WebAuthenticationMode {
            get {
                return ((AuthenticationModeConfiguration)(this["WebAuthenticationMode"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.Collections.Specialized.StringCollection EnabledAdapters {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["EnabledAdapters"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<registrations xmlns=\"urn:schemas.tib" +
            "co.com/elteno/data-access-dynamic-client-registrations/2019/03\">\r\n  <registrati" +
            "on issuer=\"https://accounts.google.com\">\r\n    <client-information>{&quot;endpoints" +
            "&quot;: {}, &quot;client_id&quot;: &quot;&quot;, &quot;expires_at&quot;: 1}</client-information>" +
            "\r\n  </registration>\r\n  <registration issuer=\"https://login.microsoftonline.com/com" +
            "mon/v2.0\">\r\n    <client-information>{&quot;endpoints&quot;: {}, &quot;client_id&quot;: &quot;YOUR_" +
            "CLIENT_ID_1&quot;, &quot;expires_at&quot;: 1}</client-information>" +
            "\r\n  </registration>\r\n  <registration issuer=\"https://login.microsoftonline.com/com" +
            "mon/v2.0\">\r\n    <client-information>{&quot;endpoints&quot;: {}, &quot;client_id&quot;: &quot;YOUR_" +
            "CLIENT_ID_2&quot;, &quot;expires_at&quot;: 1}</client-information>" +
            "\r\n  </registration>\r\n  <registration issuer=\"https://login.microsoftonline.com/YO" +
            "UR_TENANT_ID/v2.0\">\r\n    <client-information>{&quot;endpoints&q" +
            "uot;: {}, &quot;client_id&quot;: &quot;YOUR_CLIENT_ID_3&quot;, &quot;expires_a" +
            "t&quot;: 1}</client-information>\r\n  </registration>\r\n  <registration issuer=\"https:" +
            "//identity.example/oauth2/default\">\r\n    <client-information>{&quot;endp" +
            "oints&quot;: {}, &quot;client_id&quot;: &quot;YOUR_CLIENT_ID_4&quot;, &quot;expires_at&quot;: 1}</" +
            "client-information>\r\n  </registration>\r\n  <registration issuer=\"https://dev-" +
            "tenant.example/oauth2/YOUR_AUTH_SERVER_ID\">\r\n    <client-information>{&quot;endpoints&quo" +
            "t;: {}, &quot;client_id&quot;: &quot;YOUR_CLIENT_ID_5&quot;, &quot;expires_at&quot;: 1}</client-" +
            "information>\r\n  </registration>\r\n</registrations>")]
        public OAuth2ClientRegistrationsConfiguration OAuth2ClientRegistrations {
            get {
                return ((OAuth2ClientRegistrationsConfiguration)(this["OAuth2ClientRegistrations"]));
            }
        }
    }
}
