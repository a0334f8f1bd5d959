namespace Elteno.Dxp.SetupLauncher.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elteno.Dxp.SetupLauncher.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static System.Drawing.Icon Application {
            get {
                object obj = ResourceManager.GetObject("Application", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string CloseButtonText {
            get {
                return ResourceManager.GetString("CloseButtonText", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchCulture {
            get {
                return ResourceManager.GetString("CommandLineSwitchCulture", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchHelpDescription {
            get {
                return ResourceManager.GetString("CommandLineSwitchHelpDescription", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchHideProgress {
            get {
                return ResourceManager.GetString("CommandLineSwitchHideProgress", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchLog {
            get {
                return ResourceManager.GetString("CommandLineSwitchLog", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchModuleFolders {
            get {
                return ResourceManager.GetString("CommandLineSwitchModuleFolders", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchModulesInUse {
            get {
                return ResourceManager.GetString("CommandLineSwitchModulesInUse", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchPid {
            get {
                return ResourceManager.GetString("CommandLineSwitchPid", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchRemoveSourceFolder {
            get {
                return ResourceManager.GetString("CommandLineSwitchRemoveSourceFolder", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchRestart {
            get {
                return ResourceManager.GetString("CommandLineSwitchRestart", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchServer {
            get {
                return ResourceManager.GetString("CommandLineSwitchServer", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchSource {
            get {
                return ResourceManager.GetString("CommandLineSwitchSource", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchTarget {
            get {
                return ResourceManager.GetString("CommandLineSwitchTarget", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchUiLevel {
            get {
                return ResourceManager.GetString("CommandLineSwitchUiLevel", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchUsageDescription {
            get {
                return ResourceManager.GetString("CommandLineSwitchUsageDescription", resourceCulture);
            }
        }
        
        internal static string CommandLineSwitchskipLockDetection {
            get {
                return ResourceManager.GetString("CommandLineSwitchskipLockDetection", resourceCulture);
            }
        }
        
        internal static string DefaultErrorMessage {
            get {
                return ResourceManager.GetString("DefaultErrorMessage", resourceCulture);
            }
        }
        
        internal static string DeprecatedSwitchHelp {
            get {
                return ResourceManager.GetString("DeprecatedSwitchHelp", resourceCulture);
            }
        }
        
        internal static string DeprecatedSwitchesUsage {
            get {
                return ResourceManager.GetString("DeprecatedSwitchesUsage", resourceCulture);
            }
        }
        
        internal static string DotNet48ErrorText {
            get {
                return ResourceManager.GetString("DotNet48ErrorText", resourceCulture);
            }
        }
        
        internal static string DotNet48MessageCaption {
            get {
                return ResourceManager.GetString("DotNet48MessageCaption", resourceCulture);
            }
        }
        
        internal static string ErrorCaption {
            get {
                return ResourceManager.GetString("ErrorCaption", resourceCulture);
            }
        }
        
        internal static string ErrorMessage_InvalidTarget {
            get {
                return ResourceManager.GetString("ErrorMessage_InvalidTarget", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap Error_16x16 {
            get {
                object obj = ResourceManager.GetObject("Error_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Error_32x32 {
            get {
                object obj = ResourceManager.GetObject("Error_32x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Gradient {
            get {
                object obj = ResourceManager.GetObject("Gradient", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap LoginScreen_336x432 {
            get {
                object obj = ResourceManager.GetObject("LoginScreen_336x432", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Logo {
            get {
                object obj = ResourceManager.GetObject("Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SourcceFolderMissingMessage {
            get {
                return ResourceManager.GetString("SourcceFolderMissingMessage", resourceCulture);
            }
        }
        
        internal static string SourceFolderMissingCaption {
            get {
                return ResourceManager.GetString("SourceFolderMissingCaption", resourceCulture);
            }
        }
        
        internal static string UpdateAbortedMessage {
            get {
                return ResourceManager.GetString("UpdateAbortedMessage", resourceCulture);
            }
        }
        
        internal static string UpdateProgressMessageInitializing {
            get {
                return ResourceManager.GetString("UpdateProgressMessageInitializing", resourceCulture);
            }
        }
        
        internal static string UpdateProgressMessageInstalling {
            get {
                return ResourceManager.GetString("UpdateProgressMessageInstalling", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap Warning_16x16 {
            get {
                object obj = ResourceManager.GetObject("Warning_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Warning_32x32 {
            get {
                object obj = ResourceManager.GetObject("Warning_32x32", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string _32BitProcessErrorCaption {
            get {
                return ResourceManager.GetString("_32BitProcessErrorCaption", resourceCulture);
            }
        }
        
        internal static string _32BitProcessErrorMessageLine2 {
            get {
                return ResourceManager.GetString("_32BitProcessErrorMessageLine2", resourceCulture);
            }
        }
        
        internal static string _32BitProcessErrorMessageLine3 {
            get {
                return ResourceManager.GetString("_32BitProcessErrorMessageLine3", resourceCulture);
            }
        }
    }
}
