namespace Elteno.Dxp.Data.Adapters.TeradataAster.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elteno.Dxp.Data.Adapters.TeradataAster.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AdapterName {
            get {
                return ResourceManager.GetString("AdapterName", resourceCulture);
            }
        }
        
        internal static string AsterFunctionDescription {
            get {
                return ResourceManager.GetString("AsterFunctionDescription", resourceCulture);
            }
        }
        
        internal static string AsterOperatorDescription {
            get {
                return ResourceManager.GetString("AsterOperatorDescription", resourceCulture);
            }
        }
        
        internal static string AsterSNFunctionDescription {
            get {
                return ResourceManager.GetString("AsterSNFunctionDescription", resourceCulture);
            }
        }
        
        internal static string AsterTimeFunctionDescription {
            get {
                return ResourceManager.GetString("AsterTimeFunctionDescription", resourceCulture);
            }
        }
        
        internal static string CustomQueryNoDefaultValueError {
            get {
                return ResourceManager.GetString("CustomQueryNoDefaultValueError", resourceCulture);
            }
        }
        
        internal static string CustomQueryParameterAssignmentDetailedError {
            get {
                return ResourceManager.GetString("CustomQueryParameterAssignmentDetailedError", resourceCulture);
            }
        }
        
        internal static string CustomQueryParameterAssignmentError {
            get {
                return ResourceManager.GetString("CustomQueryParameterAssignmentError", resourceCulture);
            }
        }
        
        internal static string CustomQueryParameterMismatch {
            get {
                return ResourceManager.GetString("CustomQueryParameterMismatch", resourceCulture);
            }
        }
        
        internal static string CustomQueryParameterMismatchDetailedError {
            get {
                return ResourceManager.GetString("CustomQueryParameterMismatchDetailedError", resourceCulture);
            }
        }
        
        internal static string CustomQueryTypeMappingDetailedError {
            get {
                return ResourceManager.GetString("CustomQueryTypeMappingDetailedError", resourceCulture);
            }
        }
        
        internal static string CustomQueryTypeMappingError {
            get {
                return ResourceManager.GetString("CustomQueryTypeMappingError", resourceCulture);
            }
        }
        
        internal static string Database {
            get {
                return ResourceManager.GetString("Database", resourceCulture);
            }
        }
        
        internal static string DataSource {
            get {
                return ResourceManager.GetString("DataSource", resourceCulture);
            }
        }
        
        internal static string FailedToLoadTeradataAsterClient {
            get {
                return ResourceManager.GetString("FailedToLoadTeradataAsterClient", resourceCulture);
            }
        }
        
        internal static string UnknownServerVersion {
            get {
                return ResourceManager.GetString("UnknownServerVersion", resourceCulture);
            }
        }
        
        internal static string UnsupportedServerVersion {
            get {
                return ResourceManager.GetString("UnsupportedServerVersion", resourceCulture);
            }
        }
    }
}
