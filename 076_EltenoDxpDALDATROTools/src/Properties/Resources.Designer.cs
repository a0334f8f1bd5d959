namespace Elteno.Dxp.DALDATROTools.Properties {
    
    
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elteno.Dxp.DALDATROTools.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string DALDATROToolsPromptDialog_InstallPackage_ErrorInstallingPackage {
            get {
                return ResourceManager.GetString("DALDATROToolsPromptDialog_InstallPackage_ErrorInstallingPackage", resourceCulture);
            }
        }
        
        internal static string DALDATROToolsPromptDialog_InstallPackage_InstallingPackageStatus {
            get {
                return ResourceManager.GetString("DALDATROToolsPromptDialog_InstallPackage_InstallingPackageStatus", resourceCulture);
            }
        }
        
        internal static string DALDATROToolsPromptDialog_RemovePackage_ErrorRemovingPackage {
            get {
                return ResourceManager.GetString("DALDATROToolsPromptDialog_RemovePackage_ErrorRemovingPackage", resourceCulture);
            }
        }
        
        internal static string DALDATROToolsPromptDialog_RemovePackage_RemovingPackageStatus {
            get {
                return ResourceManager.GetString("DALDATROToolsPromptDialog_RemovePackage_RemovingPackageStatus", resourceCulture);
            }
        }
        
        internal static string DALDATROToolsPromptDialog_UpdateAvailablePackages_LoadingAvailableStatus {
            get {
                return ResourceManager.GetString("DALDATROToolsPromptDialog_UpdateAvailablePackages_LoadingAvailableStatus", resourceCulture);
            }
        }
        
        internal static string DALDATROToolsPromptDialog_UpdateInstalledPackages_UpdatingStatus {
            get {
                return ResourceManager.GetString("DALDATROToolsPromptDialog_UpdateInstalledPackages_UpdatingStatus", resourceCulture);
            }
        }
        
        internal static string DALDATROToolsPromptDialog_UpdateRepositories_RetrieveCRANStatus {
            get {
                return ResourceManager.GetString("DALDATROToolsPromptDialog_UpdateRepositories_RetrieveCRANStatus", resourceCulture);
            }
        }
        
        internal static string DALDATROToolsPromptDialog_removePackageButton_Click_Remove_Package {
            get {
                return ResourceManager.GetString("DALDATROToolsPromptDialog_removePackageButton_Click_Remove_Package", resourceCulture);
            }
        }
        
        internal static string DALDATROToolsPromptDialog_removePackageButton_Click_Remove_Package_Confirm {
            get {
                return ResourceManager.GetString("DALDATROToolsPromptDialog_removePackageButton_Click_Remove_Package_Confirm", resourceCulture);
            }
        }
        
        internal static string DALDATROTools_MenuItemName {
            get {
                return ResourceManager.GetString("DALDATROTools_MenuItemName", resourceCulture);
            }
        }
    }
}
