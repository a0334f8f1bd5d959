/*
 * Read-only typed access to three application-scoped settings. Each getter reads its named entry
 * and unboxes it, and the attribute defaults apply when the configuration gives no value.
 */
namespace Elteno.Dxp.Data.Adapters.Ssas.Properties {
    
    /// <summary>
    /// The application settings of the SSAS adapter (their defaults stand in the attributes; an application configuration file can override them).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// One shared, synchronized instance; the settings are loaded on first read and served from
        /// it afterwards.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double PositiveFilteringQueryThreshold {
            get {
                // The entry is stored boxed as double, so the cast must name double exactly; the
                // same holds for bool and long below.
                return ((double)(this["PositiveFilteringQueryThreshold"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AllowMultipleSlicerMembers {
            get {
                return ((bool)(this["AllowMultipleSlicerMembers"]));
            }
        }

        /// <summary>
        /// Typed long rather than int, so a configured value beyond int range still parses.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public long MdxExpressionTreeDepthLimit {
            get {
                return ((long)(this["MdxExpressionTreeDepthLimit"]));
            }
        }
    }
}
