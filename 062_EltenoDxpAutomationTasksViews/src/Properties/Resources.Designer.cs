namespace Elteno.Dxp.Automation.Tasks.Views.Properties {
    
    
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elteno.Dxp.Automation.Tasks.Views.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string AllPasswordsWillBeLostDialogMessage {
            get {
                return ResourceManager.GetString("AllPasswordsWillBeLostDialogMessage", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap ArrowDown {
            get {
                object obj = ResourceManager.GetObject("ArrowDown", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string BookmarkNotSelected {
            get {
                return ResourceManager.GetString("BookmarkNotSelected", resourceCulture);
            }
        }
        
        internal static string CannotShowBookmarks {
            get {
                return ResourceManager.GetString("CannotShowBookmarks", resourceCulture);
            }
        }
        
        internal static string ColumnNotFound {
            get {
                return ResourceManager.GetString("ColumnNotFound", resourceCulture);
            }
        }
        
        internal static string CommaName {
            get {
                return ResourceManager.GetString("CommaName", resourceCulture);
            }
        }
        
        internal static string DataTableEmptyItem {
            get {
                return ResourceManager.GetString("DataTableEmptyItem", resourceCulture);
            }
        }
        
        internal static string DataTableNoneInAnalysis {
            get {
                return ResourceManager.GetString("DataTableNoneInAnalysis", resourceCulture);
            }
        }
        
        internal static string DeleteAttachmentFileDisabled {
            get {
                return ResourceManager.GetString("DeleteAttachmentFileDisabled", resourceCulture);
            }
        }
        
        internal static string DeleteAttachmentFileWarningToolTip {
            get {
                return ResourceManager.GetString("DeleteAttachmentFileWarningToolTip", resourceCulture);
            }
        }
        
        internal static string DeleteAttachmentFileWarningToolTipSuffix {
            get {
                return ResourceManager.GetString("DeleteAttachmentFileWarningToolTipSuffix", resourceCulture);
            }
        }
        
        internal static string DocumentChanged {
            get {
                return ResourceManager.GetString("DocumentChanged", resourceCulture);
            }
        }
        
        internal static string ExecuteDataFunctionEmptyItem {
            get {
                return ResourceManager.GetString("ExecuteDataFunctionEmptyItem", resourceCulture);
            }
        }
        
        internal static string ExecuteDataFunctionNoneInAnalysis {
            get {
                return ResourceManager.GetString("ExecuteDataFunctionNoneInAnalysis", resourceCulture);
            }
        }
        
        internal static string ExecuteDataFunctionNotSelected {
            get {
                return ResourceManager.GetString("ExecuteDataFunctionNotSelected", resourceCulture);
            }
        }
        
        internal static string ExportDataToLibrarySaveCaption {
            get {
                return ResourceManager.GetString("ExportDataToLibrarySaveCaption", resourceCulture);
            }
        }
        
        internal static string ExportFormatCsvNotAllowed {
            get {
                return ResourceManager.GetString("ExportFormatCsvNotAllowed", resourceCulture);
            }
        }
        
        internal static string ExportFormatEmptyItem {
            get {
                return ResourceManager.GetString("ExportFormatEmptyItem", resourceCulture);
            }
        }
        
        internal static string ExportFormatNoneInApplicationSuffix {
            get {
                return ResourceManager.GetString("ExportFormatNoneInApplicationSuffix", resourceCulture);
            }
        }
        
        internal static string ExportToImageFilterString {
            get {
                return ResourceManager.GetString("ExportToImageFilterString", resourceCulture);
            }
        }
        
        internal static string FilePathSaveDialogCaption {
            get {
                return ResourceManager.GetString("FilePathSaveDialogCaption", resourceCulture);
            }
        }
        
        internal static string InformationLinkNotFound {
            get {
                return ResourceManager.GetString("InformationLinkNotFound", resourceCulture);
            }
        }
        
        internal static string LibraryPathNotCorrect {
            get {
                return ResourceManager.GetString("LibraryPathNotCorrect", resourceCulture);
            }
        }
        
        internal static string LoadFromLibraryQuestionTitle {
            get {
                return ResourceManager.GetString("LoadFromLibraryQuestionTitle", resourceCulture);
            }
        }
        
        internal static string MissingExportFileName {
            get {
                return ResourceManager.GetString("MissingExportFileName", resourceCulture);
            }
        }
        
        internal static string MissingImportFileName {
            get {
                return ResourceManager.GetString("MissingImportFileName", resourceCulture);
            }
        }
        
        internal static string NoInformationLinkSelected {
            get {
                return ResourceManager.GetString("NoInformationLinkSelected", resourceCulture);
            }
        }
        
        internal static string NoReportSelectedError {
            get {
                return ResourceManager.GetString("NoReportSelectedError", resourceCulture);
            }
        }
        
        internal static string NoSbdfFileSelected {
            get {
                return ResourceManager.GetString("NoSbdfFileSelected", resourceCulture);
            }
        }
        
        internal static string NoX509CertificateSelected {
            get {
                return ResourceManager.GetString("NoX509CertificateSelected", resourceCulture);
            }
        }
        
        internal static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        internal static string NotInCurrentAnalysisSuffix {
            get {
                return ResourceManager.GetString("NotInCurrentAnalysisSuffix", resourceCulture);
            }
        }
        
        internal static System.Drawing.Icon NotificationInformation {
            get {
                object obj = ResourceManager.GetObject("NotificationInformation", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static string Offline {
            get {
                return ResourceManager.GetString("Offline", resourceCulture);
            }
        }
        
        internal static string OfflineInfoText {
            get {
                return ResourceManager.GetString("OfflineInfoText", resourceCulture);
            }
        }
        
        internal static string PasswordDecryptionFailure {
            get {
                return ResourceManager.GetString("PasswordDecryptionFailure", resourceCulture);
            }
        }
        
        internal static string PathNotCorrect {
            get {
                return ResourceManager.GetString("PathNotCorrect", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap PendingThumbnail {
            get {
                object obj = ResourceManager.GetObject("PendingThumbnail", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string SbdfFileNotFound {
            get {
                return ResourceManager.GetString("SbdfFileNotFound", resourceCulture);
            }
        }
        
        internal static string SemicolonName {
            get {
                return ResourceManager.GetString("SemicolonName", resourceCulture);
            }
        }
        
        internal static string SendEmailSearchForEmailAddressesFailed {
            get {
                return ResourceManager.GetString("SendEmailSearchForEmailAddressesFailed", resourceCulture);
            }
        }
        
        internal static string SendEmailSearchResultCount {
            get {
                return ResourceManager.GetString("SendEmailSearchResultCount", resourceCulture);
            }
        }
        
        internal static string ToolStripToolTip {
            get {
                return ResourceManager.GetString("ToolStripToolTip", resourceCulture);
            }
        }
        
        internal static string UnknownBookmark {
            get {
                return ResourceManager.GetString("UnknownBookmark", resourceCulture);
            }
        }
        
        internal static string UnknownImage {
            get {
                return ResourceManager.GetString("UnknownImage", resourceCulture);
            }
        }
        
        internal static string UnknownTextArea {
            get {
                return ResourceManager.GetString("UnknownTextArea", resourceCulture);
            }
        }
        
        internal static string VisualizationEmptyItem {
            get {
                return ResourceManager.GetString("VisualizationEmptyItem", resourceCulture);
            }
        }
        
        internal static string VisualizationNoneInAnalysis {
            get {
                return ResourceManager.GetString("VisualizationNoneInAnalysis", resourceCulture);
            }
        }
        
        internal static string X509CertificateUnavailable {
            get {
                return ResourceManager.GetString("X509CertificateUnavailable", resourceCulture);
            }
        }
    }
}
