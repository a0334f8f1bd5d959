namespace Elteno.Dxp.Data.Adapters.Odbc.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0" +
        "")]
    internal sealed partial class Features : global::System.Configuration.ApplicationSettingsBase {
        
        private static Features defaultInstance = ((Features)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Features())));
        
        public static Features Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseQueryForColumnSchema {
            get {
                return ((bool)(this["UseQueryForColumnSchema"]));
            }
            set {
                this["UseQueryForColumnSchema"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableOptimizedQueryExecution {
            get {
                return ((bool)(this["EnableOptimizedQueryExecution"]));
            }
            set {
                this["EnableOptimizedQueryExecution"] = value;
            }
        }
    }
}
