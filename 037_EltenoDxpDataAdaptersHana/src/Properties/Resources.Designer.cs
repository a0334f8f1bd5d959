namespace Elteno.Dxp.Data.Adapters.Hana.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elteno.Dxp.Data.Adapters.Hana.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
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
        ///   Looks up a localized string similar to Additional Connection Properties.
        /// </summary>
        internal static string AdditionalConnectionProperties {
            get {
                return ResourceManager.GetString("AdditionalConnectionProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Credentials.
        /// </summary>
        internal static string AuthenticationMethod {
            get {
                return ResourceManager.GetString("AuthenticationMethod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection Timeout (s).
        /// </summary>
        internal static string ConnectionTimeout {
            get {
                return ResourceManager.GetString("ConnectionTimeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;{0}&apos; could not be found among the parameters in your custom query..
        /// </summary>
        internal static string CustomQueryParameterAssignmentError {
            get {
                return ResourceManager.GetString("CustomQueryParameterAssignmentError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Data Source.
        /// </summary>
        internal static string DataSource {
            get {
                return ResourceManager.GetString("DataSource", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to False.
        /// </summary>
        internal static string FalseString {
            get {
                return ResourceManager.GetString("FalseString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Formula.
        /// </summary>
        internal static string Formula {
            get {
                return ResourceManager.GetString("Formula", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HANA.
        /// </summary>
        internal static string HanaAdapterName {
            get {
                return ResourceManager.GetString("HanaAdapterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The HANA driver {0} could not be loaded. It is required to query HANA..
        /// </summary>
        internal static string HanaDriverFailedToLoad {
            get {
                return ResourceManager.GetString("HanaDriverFailedToLoad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to HANA error.
        /// </summary>
        internal static string HanaExternalErrorLabel {
            get {
                return ResourceManager.GetString("HanaExternalErrorLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Elteno function description from HANA.
        /// </summary>
        internal static string HanaFunctionDescription {
            get {
                return ResourceManager.GetString("HanaFunctionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Elteno operator description from HANA.
        /// </summary>
        internal static string HanaOperatorDescription {
            get {
                return ResourceManager.GetString("HanaOperatorDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Elteno scalar number function description from HANA..
        /// </summary>
        internal static string HanaSNFunctionDescription {
            get {
                return ResourceManager.GetString("HanaSNFunctionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &quot;SSL is not enabled&quot; error. Note that even though &quot;Use SSL&quot; is checked the database settings for the server in question may require SSL to be used..
        /// </summary>
        internal static string HanaSSLError {
            get {
                return ResourceManager.GetString("HanaSSLError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Elteno time function description from HANA....
        /// </summary>
        internal static string HanaTimeFunctionDescription {
            get {
                return ResourceManager.GetString("HanaTimeFunctionDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to &apos;{0}&apos; couldn&apos;t be translated to a valie HANA data type when used as a variable. Variables can be any numeric type, datetime or string..
        /// </summary>
        internal static string IllegalSqlTypeForVariable {
            get {
                return ResourceManager.GetString("IllegalSqlTypeForVariable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Include System Schemas.
        /// </summary>
        internal static string IncludeSystemSchemas {
            get {
                return ResourceManager.GetString("IncludeSystemSchemas", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Information Views.
        /// </summary>
        internal static string InformationViews {
            get {
                return ResourceManager.GetString("InformationViews", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kerberos.
        /// </summary>
        internal static string Kerberos {
            get {
                return ResourceManager.GetString("Kerberos", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Language.
        /// </summary>
        internal static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Legacy Structure Information.
        /// </summary>
        internal static string Legacy {
            get {
                return ResourceManager.GetString("Legacy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relational data.
        /// </summary>
        internal static string RelationalData {
            get {
                return ResourceManager.GetString("RelationalData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to True.
        /// </summary>
        internal static string TrueString {
            get {
                return ResourceManager.GetString("TrueString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type of Connection Data.
        /// </summary>
        internal static string TypeOfConnectionData {
            get {
                return ResourceManager.GetString("TypeOfConnectionData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use Display Name.
        /// </summary>
        internal static string UseDisplayName {
            get {
                return ResourceManager.GetString("UseDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to User Name and Password.
        /// </summary>
        internal static string UserNameAndPassword {
            get {
                return ResourceManager.GetString("UserNameAndPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Use SSL.
        /// </summary>
        internal static string UsingSSL {
            get {
                return ResourceManager.GetString("UsingSSL", resourceCulture);
            }
        }
    }
}
