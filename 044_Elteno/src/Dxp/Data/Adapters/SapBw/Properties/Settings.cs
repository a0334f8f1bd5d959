/*
 * Exposes the SAP BW adapter's tuning values as typed, read-only properties over
 * ApplicationSettingsBase. Each getter looks its value up by string key through the base indexer
 * and casts the result to the property's type. A value in the application configuration file takes
 * precedence; otherwise the string in DefaultSettingValueAttribute is converted to that type, so
 * "False" becomes a bool and "0.5" a double. Callers read everything through the single Default
 * instance. Because every setting is application-scoped, none has a setter, and nothing here can
 * change or save a value at runtime.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.Properties {
    
    /// <summary>
    /// The application settings of the SAP BW adapter and its client processes (their defaults stand in the attributes; an application configuration file can override them).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that concurrent readers share one thread-safe object;
        /// it is created once, when the type is first used.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        /// <summary>
        /// The only way to reach these settings, since the class has no public constructor.
        /// </summary>
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int AlgoLevel0 {
            get {
                // The key string must match the property name exactly, and the cast is an unbox,
                // so the stored value must already be an int.
                return ((int)(this["AlgoLevel0"]));
            }
        }

        /// <summary>
        /// A plain int with no unit in its type; the same holds for DropClientsSleepTime,
        /// PipeConnectTimeout and RetryWait.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int ConnectTimeout {
            get {
                return ((int)(this["ConnectTimeout"]));
            }
        }

        /// <summary>
        /// Defaults to false, as do EnableInProcessClient, RethrowNativeExceptions and
        /// SapNote1574725Enabled.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ConstrainedKerberos {
            get {
                return ((bool)(this["ConstrainedKerberos"]));
            }
        }

        /// <summary>
        /// Defaults to 10; DropClientsSleepTime alongside it defaults to 30000.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int DropClientLoopCount {
            get {
                return ((int)(this["DropClientLoopCount"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int DropClientsSleepTime {
            get {
                return ((int)(this["DropClientsSleepTime"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool EnableInProcessClient {
            get {
                return ((bool)(this["EnableInProcessClient"]));
            }
        }

        /// <summary>
        /// A free-form string with default "OFF"; this class neither checks nor normalizes its
        /// case.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("OFF")]
        public string Impersonation {
            get {
                return ((string)(this["Impersonation"]));
            }
        }

        /// <summary>
        /// Typed as double rather than int, so the configuration may give a fractional value; the
        /// default is 6.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("6")]
        public double MaxClientIdleTime {
            get {
                return ((double)(this["MaxClientIdleTime"]));
            }
        }

        /// <summary>
        /// MaxProcesses and MaxProxies both default to 4.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int MaxProcesses {
            get {
                return ((int)(this["MaxProcesses"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int MaxProxies {
            get {
                return ((int)(this["MaxProxies"]));
            }
        }

        /// <summary>
        /// The only long setting; its default of 1000 is converted from the attribute string.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public long MdxExpressionTreeDepthLimit {
            get {
                return ((long)(this["MdxExpressionTreeDepthLimit"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int MetadataExtensions {
            get {
                return ((int)(this["MetadataExtensions"]));
            }
        }

        /// <summary>
        /// Defaults to 2 retries; RetryWait, further down, defaults to 1000.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int OperationRetries {
            get {
                return ((int)(this["OperationRetries"]));
            }
        }

        /// <summary>
        /// A double, unlike the int timeouts above, with a default of 30.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public double OperationTimeout {
            get {
                return ((double)(this["OperationTimeout"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int PipeConnectTimeout {
            get {
                return ((int)(this["PipeConnectTimeout"]));
            }
        }

        /// <summary>
        /// A double with default 0.5, so the configuration may give any fractional value; this
        /// class checks no range.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double PositiveFilteringQueryThreshold {
            get {
                return ((double)(this["PositiveFilteringQueryThreshold"]));
            }
        }

        /// <summary>
        /// A string with default "DEFAULT"; like Impersonation and SapBwApi, any meaning of the
        /// text is decided by whoever reads it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DEFAULT")]
        public string QueryExecutionMode {
            get {
                return ((string)(this["QueryExecutionMode"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RethrowNativeExceptions {
            get {
                return ((bool)(this["RethrowNativeExceptions"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int RetryWait {
            get {
                return ((int)(this["RetryWait"]));
            }
        }

        /// <summary>
        /// Defaults to the string "BAPI".
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("BAPI")]
        public string SapBwApi {
            get {
                return ((string)(this["SapBwApi"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public int SapBwConnectionIdleTime {
            get {
                return ((int)(this["SapBwConnectionIdleTime"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SapNote1574725Enabled {
            get {
                return ((bool)(this["SapNote1574725Enabled"]));
            }
        }

        /// <summary>
        /// Defaults to 0, as do AlgoLevel0 and MetadataExtensions.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int TerminateProcessDelay {
            get {
                return ((int)(this["TerminateProcessDelay"]));
            }
        }
    }
}
