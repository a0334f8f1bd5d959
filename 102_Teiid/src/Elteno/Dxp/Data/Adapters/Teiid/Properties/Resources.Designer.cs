namespace Elteno.Dxp.Data.Adapters.Teiid.Properties {
    using System;
    
    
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elteno.Dxp.Data.Adapters.Teiid.Properties.Resources", typeof(Resources).Assembly);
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
        
        /// <summary>
        ///   Looks up a localized string similar to Failed to assign parameter value.
        /// </summary>
        internal static string CustomQueryParameterAssignmentError {
            get {
                return ResourceManager.GetString("CustomQueryParameterAssignmentError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to While assigning &apos;{0}&apos; value &apos;{1}&apos; to query parameter &apos;{2}&apos; an exception occurred: {3}.
        /// </summary>
        internal static string CustomQueryParameterAssignmentErrorDetail {
            get {
                return ResourceManager.GetString("CustomQueryParameterAssignmentErrorDetail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter mismatch.
        /// </summary>
        internal static string CustomQueryParameterMismatch {
            get {
                return ResourceManager.GetString("CustomQueryParameterMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The query uses the name &apos;{0}&apos;, but the parameter name is &apos;{1}&apos;.
        /// </summary>
        internal static string CustomQueryParameterMismatchDetail {
            get {
                return ResourceManager.GetString("CustomQueryParameterMismatchDetail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type mapping error.
        /// </summary>
        internal static string CustomQueryTypeMappingError {
            get {
                return ResourceManager.GetString("CustomQueryTypeMappingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The method {0}.GetTypeMapping cannot find a type mapping (SqlDbType) for external type {1}. Using default type mapping..
        /// </summary>
        internal static string CustomQueryTypeMappingErrorDetail {
            get {
                return ResourceManager.GetString("CustomQueryTypeMappingErrorDetail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database.
        /// </summary>
        internal static string Database {
            get {
                return ResourceManager.GetString("Database", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server.
        /// </summary>
        internal static string DataSource {
            get {
                return ResourceManager.GetString("DataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The PostgreSQL drivers failed to load..
        /// </summary>
        internal static string PostgreSqlDriverFailedToLoad {
            get {
                return ResourceManager.GetString("PostgreSqlDriverFailedToLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use SSL.
        /// </summary>
        internal static string SslMode {
            get {
                return ResourceManager.GetString("SslMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The type &lt;{0}&gt; of the in/out parameter &lt;{1}&gt; is not supported..
        /// </summary>
        internal static string StoredProcedureParameterTypeUnsupported {
            get {
                return ResourceManager.GetString("StoredProcedureParameterTypeUnsupported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Denodo/Teiid.
        /// </summary>
        internal static string TeiidAdapterName {
            get {
                return ResourceManager.GetString("TeiidAdapterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Denodo/Teiid functions.
        /// </summary>
        internal static string TeiidFunctionDescription {
            get {
                return ResourceManager.GetString("TeiidFunctionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Denodo/Teiid operators.
        /// </summary>
        internal static string TeiidOperatorDescription {
            get {
                return ResourceManager.GetString("TeiidOperatorDescription", resourceCulture);
            }
        }
    }
}
