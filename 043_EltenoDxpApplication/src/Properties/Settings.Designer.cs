namespace Elteno.Dxp.Application.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.2.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string SSIUI {
            get {
                return ((string)(this["SSIUI"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("60")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int Bookmarks_MinimumSynchronizationIntervalSeconds {
            get {
                return ((int)(this["Bookmarks_MinimumSynchronizationIntervalSeconds"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Desktop_Preference_AdditionalFileExtensions {
            get {
                return ((string)(this["Desktop_Preference_AdditionalFileExtensions"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool Desktop_Preference_AllowAdditionalFileExtensions {
            get {
                return ((bool)(this["Desktop_Preference_AllowAdditionalFileExtensions"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Desktop_Preference_AdditionalUriSchemes {
            get {
                return ((string)(this["Desktop_Preference_AdditionalUriSchemes"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool Desktop_Preference_AllowAdditionalUriSchemes {
            get {
                return ((bool)(this["Desktop_Preference_AllowAdditionalUriSchemes"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Desktop_Preference_WhitelistForSecuritySensitiveUris {
            get {
                return ((string)(this["Desktop_Preference_WhitelistForSecuritySensitiveUris"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool Desktop_Preference_UseWhitelistForSecuritySensitiveUris {
            get {
                return ((bool)(this["Desktop_Preference_UseWhitelistForSecuritySensitiveUris"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Desktop_Preference_AdditionalSystemTypesAllowedToBePersisted {
            get {
                return ((string)(this["Desktop_Preference_AdditionalSystemTypesAllowedToBePersisted"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool Desktop_Preference_UseAdditionalSystemTypesAllowedToBePersisted {
            get {
                return ((bool)(this["Desktop_Preference_UseAdditionalSystemTypesAllowedToBePersisted"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("8000")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public uint Desktop_Preference_MaxNumberOfWindowHandles {
            get {
                return ((uint)(this["Desktop_Preference_MaxNumberOfWindowHandles"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool Desktop_Preference_PerformHtmlSanitation {
            get {
                return ((bool)(this["Desktop_Preference_PerformHtmlSanitation"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool Desktop_Preference_CacheCalculatedColumnsDefaultBehavior {
            get {
                return ((bool)(this["Desktop_Preference_CacheCalculatedColumnsDefaultBehavior"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool Filters_UsePositiveQueries {
            get {
                return ((bool)(this["Filters_UsePositiveQueries"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool Filters_UsePositiveQueriesForCubes {
            get {
                return ((bool)(this["Filters_UsePositiveQueriesForCubes"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ScheduledUpdates_ValidateOnDemandForEachUser {
            get {
                return ((bool)(this["ScheduledUpdates_ValidateOnDemandForEachUser"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string Desktop_Preference_AdditionalJavaScript {
            get {
                return ((string)(this["Desktop_Preference_AdditionalJavaScript"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int WebServerPortFrom {
            get {
                return ((int)(this["WebServerPortFrom"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int WebServerPortTo {
            get {
                return ((int)(this["WebServerPortTo"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int WebServerPortAllocationCount {
            get {
                return ((int)(this["WebServerPortAllocationCount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int WebViewDecouplingLongPollingDurationMilliseconds {
            get {
                return ((int)(this["WebViewDecouplingLongPollingDurationMilliseconds"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int WebViewDecouplingResultPollingDurationMilliseconds {
            get {
                return ((int)(this["WebViewDecouplingResultPollingDurationMilliseconds"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int ExportRendererCount {
            get {
                return ((int)(this["ExportRendererCount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int ExportRenderingTimeout {
            get {
                return ((int)(this["ExportRenderingTimeout"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int DisposeInBackgroundThreadCount {
            get {
                return ((int)(this["DisposeInBackgroundThreadCount"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool LogIronPythonScriptsOnFileOpen {
            get {
                return ((bool)(this["LogIronPythonScriptsOnFileOpen"]));
            }
        }
    }
}
