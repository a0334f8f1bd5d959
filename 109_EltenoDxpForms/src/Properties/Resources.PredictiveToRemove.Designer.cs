namespace Elteno.Dxp.Forms.Properties {
    
    
    internal partial class Resources {
        
        internal static string PredictiveModelingDialog_ClearFormula_Dialog_Message {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_ClearFormula_Dialog_Message", resourceCulture);
            }
        }
        
        internal static string PredictiveModelingDialog_ClearFormula_Dialog_Title {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_ClearFormula_Dialog_Title", resourceCulture);
            }
        }
        
        internal static string PredictiveModelingDialog_DataTable_ComboBox_ValidationError_Empty {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_DataTable_ComboBox_ValidationError_Empty", resourceCulture);
            }
        }
        
        internal static string PredictiveModelingDialog_Formula_TextBox_ValidationError_BadSyntax {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_Formula_TextBox_ValidationError_BadSyntax", resourceCulture);
            }
        }
        
        internal static string PredictiveModelingDialog_Formula_TextBox_ValidationError_Empty {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_Formula_TextBox_ValidationError_Empty", resourceCulture);
            }
        }
        
        internal static string PredictiveModelingDialog_Formula_TextBox_ValidationError_ResponseInPredictors {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_Formula_TextBox_ValidationError_ResponseInPredictors", resourceCulture);
            }
        }
        
        internal static string PredictiveModelingDialog_ModelName_TextBox_ValidationError_Empty {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_ModelName_TextBox_ValidationError_Empty", resourceCulture);
            }
        }
        
        internal static string PredictiveModelingDialog_ModelName_TextBox_ValidationError_InvalidChars {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_ModelName_TextBox_ValidationError_InvalidChars", resourceCulture);
            }
        }
        
        internal static string PredictiveModelingDialog_ModelName_TextBox_ValidationError_SameAsExisting {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_ModelName_TextBox_ValidationError_SameAsExisting", resourceCulture);
            }
        }
        
        internal static string PredictiveModelingDialog_ModelName_TextBox_ValidationError_StartsWithNumber {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_ModelName_TextBox_ValidationError_StartsWithNumber", resourceCulture);
            }
        }
        
        internal static string PredictiveModelingDialog_PopulateResponseLevelList_TooManyResponseLevels_Message {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_PopulateResponseLevelList_TooManyResponseLevels_Message", resourceCulture);
            }
        }
        
        internal static string PredictiveModelingDialog_SameNameAsExistingModel_Dialog_Title {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_SameNameAsExistingModel_Dialog_Title", resourceCulture);
            }
        }
        
        internal static string PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Duplicate {
            get {
                return ResourceManager.GetString("PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Duplicate", resourceCulture);
            }
        }
        
        internal static string PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Edit {
            get {
                return ResourceManager.GetString("PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Edit", resourceCulture);
            }
        }
        
        internal static string PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Evaluate {
            get {
                return ResourceManager.GetString("PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Evaluate", resourceCulture);
            }
        }
        
        internal static string PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Export {
            get {
                return ResourceManager.GetString("PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Export", resourceCulture);
            }
        }
        
        internal static string PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Help {
            get {
                return ResourceManager.GetString("PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Help", resourceCulture);
            }
        }
        
        internal static string PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Predict {
            get {
                return ResourceManager.GetString("PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Predict", resourceCulture);
            }
        }
        
        internal static string PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Refit {
            get {
                return ResourceManager.GetString("PredictiveModelSummaryAreaView_TitleBarExtension_Tooltip_Refit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap predictives_analytic_models_panel {
            get {
                object obj = ResourceManager.GetObject("predictives_analytic_models_panel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap predictives_dialog_help_button {
            get {
                object obj = ResourceManager.GetObject("predictives_dialog_help_button", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap predictives_edit_model {
            get {
                object obj = ResourceManager.GetObject("predictives_edit_model", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap predictives_edit_model_disabled {
            get {
                object obj = ResourceManager.GetObject("predictives_edit_model_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap predictives_help_button {
            get {
                object obj = ResourceManager.GetObject("predictives_help_button", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap predictives_modelsummary_duplicate {
            get {
                object obj = ResourceManager.GetObject("predictives_modelsummary_duplicate", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap predictives_modelsummary_evaluate {
            get {
                object obj = ResourceManager.GetObject("predictives_modelsummary_evaluate", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap predictives_modelsummary_evaluate_disabled {
            get {
                object obj = ResourceManager.GetObject("predictives_modelsummary_evaluate_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap predictives_modelsummary_predict {
            get {
                object obj = ResourceManager.GetObject("predictives_modelsummary_predict", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap predictives_modelsummary_predict_disabled {
            get {
                object obj = ResourceManager.GetObject("predictives_modelsummary_predict_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap predictives_trash_can {
            get {
                object obj = ResourceManager.GetObject("predictives_trash_can", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PredictivesAnalyticModelsPanel_DeleteModel_DialogMessage {
            get {
                return ResourceManager.GetString("PredictivesAnalyticModelsPanel_DeleteModel_DialogMessage", resourceCulture);
            }
        }
        
        internal static string PredictivesAnalyticModelsPanel_DeleteModel_DialogTitle {
            get {
                return ResourceManager.GetString("PredictivesAnalyticModelsPanel_DeleteModel_DialogTitle", resourceCulture);
            }
        }
        
        internal static string Previews_BrowseDialogTitle {
            get {
                return ResourceManager.GetString("Previews_BrowseDialogTitle", resourceCulture);
            }
        }
        
        internal static string Previews_BrowseFileFilter {
            get {
                return ResourceManager.GetString("Previews_BrowseFileFilter", resourceCulture);
            }
        }
        
        internal static string PrimaryGroupSelectionHeader {
            get {
                return ResourceManager.GetString("PrimaryGroupSelectionHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PrimaryKey {
            get {
                object obj = ResourceManager.GetObject("PrimaryKey", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PrimaryKeyBroken {
            get {
                object obj = ResourceManager.GetObject("PrimaryKeyBroken", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PrimaryKeysFindingRecommendedColumnsProgressDescription {
            get {
                return ResourceManager.GetString("PrimaryKeysFindingRecommendedColumnsProgressDescription", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyStatusAdapter {
            get {
                return ResourceManager.GetString("PrimaryKeyStatusAdapter", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyStatusCustom {
            get {
                return ResourceManager.GetString("PrimaryKeyStatusCustom", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyStatusHidden {
            get {
                return ResourceManager.GetString("PrimaryKeyStatusHidden", resourceCulture);
            }
        }
        
        internal static string PrimaryKeyStatusMissing {
            get {
                return ResourceManager.GetString("PrimaryKeyStatusMissing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Print {
            get {
                object obj = ResourceManager.GetObject("Print", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PrinterFriendlyHtmlExportToolSaveAsDialogFilter {
            get {
                return ResourceManager.GetString("PrinterFriendlyHtmlExportToolSaveAsDialogFilter", resourceCulture);
            }
        }
        
        internal static string PrintFailed {
            get {
                return ResourceManager.GetString("PrintFailed", resourceCulture);
            }
        }
        
        internal static string PrintMenuText {
            get {
                return ResourceManager.GetString("PrintMenuText", resourceCulture);
            }
        }
        
        internal static string PrintMenuToolTip {
            get {
                return ResourceManager.GetString("PrintMenuToolTip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PrivateBookmark {
            get {
                object obj = ResourceManager.GetObject("PrivateBookmark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ProcedureElement {
            get {
                object obj = ResourceManager.GetObject("ProcedureElement", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ProcedureElementDisplayName {
            get {
                return ResourceManager.GetString("ProcedureElementDisplayName", resourceCulture);
            }
        }
        
        internal static string ProcedureExecuted {
            get {
                return ResourceManager.GetString("ProcedureExecuted", resourceCulture);
            }
        }
        
        internal static string ProcedureFail {
            get {
                return ResourceManager.GetString("ProcedureFail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ProgressCancel {
            get {
                object obj = ResourceManager.GetObject("ProgressCancel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ProgressDescription_CopyData {
            get {
                return ResourceManager.GetString("ProgressDescription_CopyData", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_CreatingNewTag {
            get {
                return ResourceManager.GetString("ProgressDescription_CreatingNewTag", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_CreatingTagCollection {
            get {
                return ResourceManager.GetString("ProgressDescription_CreatingTagCollection", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_ExportData {
            get {
                return ResourceManager.GetString("ProgressDescription_ExportData", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_ExportDataWithName {
            get {
                return ResourceManager.GetString("ProgressDescription_ExportDataWithName", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_FreezingColumn {
            get {
                return ResourceManager.GetString("ProgressDescription_FreezingColumn", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_InsertingTransformations {
            get {
                return ResourceManager.GetString("ProgressDescription_InsertingTransformations", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_LoadingBackgroundImage {
            get {
                return ResourceManager.GetString("ProgressDescription_LoadingBackgroundImage", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_Opening {
            get {
                return ResourceManager.GetString("ProgressDescription_Opening", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_OpeningClipboard {
            get {
                return ResourceManager.GetString("ProgressDescription_OpeningClipboard", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_OpeningDatabase {
            get {
                return ResourceManager.GetString("ProgressDescription_OpeningDatabase", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_OpeningDataConnection {
            get {
                return ResourceManager.GetString("ProgressDescription_OpeningDataConnection", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_OpeningDocumentFromLibrary {
            get {
                return ResourceManager.GetString("ProgressDescription_OpeningDocumentFromLibrary", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_OpeningInformationLink {
            get {
                return ResourceManager.GetString("ProgressDescription_OpeningInformationLink", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_OpeningNamedDocumentFromLibrary {
            get {
                return ResourceManager.GetString("ProgressDescription_OpeningNamedDocumentFromLibrary", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_RedirectDependenElement {
            get {
                return ResourceManager.GetString("ProgressDescription_RedirectDependenElement", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_SavingDocumentToLibrary {
            get {
                return ResourceManager.GetString("ProgressDescription_SavingDocumentToLibrary", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_SavingNamedDocumentToLibrary {
            get {
                return ResourceManager.GetString("ProgressDescription_SavingNamedDocumentToLibrary", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_TestingRedirectDependenElement {
            get {
                return ResourceManager.GetString("ProgressDescription_TestingRedirectDependenElement", resourceCulture);
            }
        }
        
        internal static string ProgressDescriptionReplacingData {
            get {
                return ResourceManager.GetString("ProgressDescriptionReplacingData", resourceCulture);
            }
        }
        
        internal static string ProgressDialog_HideDetails {
            get {
                return ResourceManager.GetString("ProgressDialog_HideDetails", resourceCulture);
            }
        }
        
        internal static string ProgressDialog_ShowDetails {
            get {
                return ResourceManager.GetString("ProgressDialog_ShowDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ProgressErrorTaskCollapse {
            get {
                object obj = ResourceManager.GetObject("ProgressErrorTaskCollapse", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ProgressErrorTaskExpand {
            get {
                object obj = ResourceManager.GetObject("ProgressErrorTaskExpand", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ProgressTitle_CopyData {
            get {
                return ResourceManager.GetString("ProgressTitle_CopyData", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_ExportData {
            get {
                return ResourceManager.GetString("ProgressTitle_ExportData", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_FreezeColumn {
            get {
                return ResourceManager.GetString("ProgressTitle_FreezeColumn", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_InsertTransformations {
            get {
                return ResourceManager.GetString("ProgressTitle_InsertTransformations", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_LoadBackground {
            get {
                return ResourceManager.GetString("ProgressTitle_LoadBackground", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_NewTag {
            get {
                return ResourceManager.GetString("ProgressTitle_NewTag", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_NewTagCollection {
            get {
                return ResourceManager.GetString("ProgressTitle_NewTagCollection", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_Open {
            get {
                return ResourceManager.GetString("ProgressTitle_Open", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_OpenClipboard {
            get {
                return ResourceManager.GetString("ProgressTitle_OpenClipboard", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_OpenDatabase {
            get {
                return ResourceManager.GetString("ProgressTitle_OpenDatabase", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_OpenDataConnection {
            get {
                return ResourceManager.GetString("ProgressTitle_OpenDataConnection", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_OpenInformationLink {
            get {
                return ResourceManager.GetString("ProgressTitle_OpenInformationLink", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_OpenLibrary {
            get {
                return ResourceManager.GetString("ProgressTitle_OpenLibrary", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_RedirectDependenElement {
            get {
                return ResourceManager.GetString("ProgressTitle_RedirectDependenElement", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_SaveToLibrary {
            get {
                return ResourceManager.GetString("ProgressTitle_SaveToLibrary", resourceCulture);
            }
        }
        
        internal static string ProgressTitleReplaceData {
            get {
                return ResourceManager.GetString("ProgressTitleReplaceData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PromptDefined {
            get {
                object obj = ResourceManager.GetObject("PromptDefined", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PromptDefinedRemoved {
            get {
                object obj = ResourceManager.GetObject("PromptDefinedRemoved", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PromptDialogErrorProviderEmptyValue {
            get {
                return ResourceManager.GetString("PromptDialogErrorProviderEmptyValue", resourceCulture);
            }
        }
        
        internal static string PromptType_MultipleUnlimited {
            get {
                return ResourceManager.GetString("PromptType_MultipleUnlimited", resourceCulture);
            }
        }
        
        internal static string PromptType_Unavailable {
            get {
                return ResourceManager.GetString("PromptType_Unavailable", resourceCulture);
            }
        }
        
        internal static string PromptWizard_InvalidRange {
            get {
                return ResourceManager.GetString("PromptWizard_InvalidRange", resourceCulture);
            }
        }
        
        internal static string PromptWizard_InvalidValue {
            get {
                return ResourceManager.GetString("PromptWizard_InvalidValue", resourceCulture);
            }
        }
        
        internal static string PromptWizard_MultiSelectLabel {
            get {
                return ResourceManager.GetString("PromptWizard_MultiSelectLabel", resourceCulture);
            }
        }
        
        internal static string PromptWizard_MultiSelectLabel_MaxSelection {
            get {
                return ResourceManager.GetString("PromptWizard_MultiSelectLabel_MaxSelection", resourceCulture);
            }
        }
        
        internal static string PromptWizard_SingleSelectLabel {
            get {
                return ResourceManager.GetString("PromptWizard_SingleSelectLabel", resourceCulture);
            }
        }
        
        internal static string PromptWizard_Title {
            get {
                return ResourceManager.GetString("PromptWizard_Title", resourceCulture);
            }
        }
        
        internal static string PromptWizard_ValuesLabel {
            get {
                return ResourceManager.GetString("PromptWizard_ValuesLabel", resourceCulture);
            }
        }
        
        internal static string PromptWizard_ValuesLabel_MaxSelection {
            get {
                return ResourceManager.GetString("PromptWizard_ValuesLabel_MaxSelection", resourceCulture);
            }
        }
        
        internal static string PromptWizardPage_Title {
            get {
                return ResourceManager.GetString("PromptWizardPage_Title", resourceCulture);
            }
        }
        
        internal static string PropertiesContextMenuItem {
            get {
                return ResourceManager.GetString("PropertiesContextMenuItem", resourceCulture);
            }
        }
        
        internal static string PropertiesDialogTitle {
            get {
                return ResourceManager.GetString("PropertiesDialogTitle", resourceCulture);
            }
        }
        
        internal static string PropertiesTitleFormatter {
            get {
                return ResourceManager.GetString("PropertiesTitleFormatter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PropertyControlIcon16x16 {
            get {
                object obj = ResourceManager.GetObject("PropertyControlIcon16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PropertySelectorInsertAsFunctionMenuItem {
            get {
                return ResourceManager.GetString("PropertySelectorInsertAsFunctionMenuItem", resourceCulture);
            }
        }
        
        internal static string PropertySelectorInsertAsTextMenuItem {
            get {
                return ResourceManager.GetString("PropertySelectorInsertAsTextMenuItem", resourceCulture);
            }
        }
        
        internal static string PropertyTypeColumn {
            get {
                return ResourceManager.GetString("PropertyTypeColumn", resourceCulture);
            }
        }
        
        internal static string PropertyTypeDataTable {
            get {
                return ResourceManager.GetString("PropertyTypeDataTable", resourceCulture);
            }
        }
        
        internal static string PropertyTypeDocument {
            get {
                return ResourceManager.GetString("PropertyTypeDocument", resourceCulture);
            }
        }
        
        internal static string PropertyValue_ColumnSelection {
            get {
                return ResourceManager.GetString("PropertyValue_ColumnSelection", resourceCulture);
            }
        }
        
        internal static string PropertyValue_Expressions {
            get {
                return ResourceManager.GetString("PropertyValue_Expressions", resourceCulture);
            }
        }
        
        internal static string PropertyValue_FixedValues {
            get {
                return ResourceManager.GetString("PropertyValue_FixedValues", resourceCulture);
            }
        }
        
        internal static string PropertyValue_NumericalRange {
            get {
                return ResourceManager.GetString("PropertyValue_NumericalRange", resourceCulture);
            }
        }
        
        internal static string PropertyValue_UniqueValues {
            get {
                return ResourceManager.GetString("PropertyValue_UniqueValues", resourceCulture);
            }
        }
        
        internal static string ProtocolHandler_DefaultHandlerMessage {
            get {
                return ResourceManager.GetString("ProtocolHandler_DefaultHandlerMessage", resourceCulture);
            }
        }
        
        internal static string ProtocolHandler_NoDefaultHandlerMessage {
            get {
                return ResourceManager.GetString("ProtocolHandler_NoDefaultHandlerMessage", resourceCulture);
            }
        }
        
        internal static string ProtocolHandler_NotDefaultHandlerMessage {
            get {
                return ResourceManager.GetString("ProtocolHandler_NotDefaultHandlerMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap PublicBookmark {
            get {
                object obj = ResourceManager.GetObject("PublicBookmark", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string PublishLibraryRemovedParentFolder {
            get {
                return ResourceManager.GetString("PublishLibraryRemovedParentFolder", resourceCulture);
            }
        }
        
        internal static string PythonTools_CannotRemoveSystemPackages {
            get {
                return ResourceManager.GetString("PythonTools_CannotRemoveSystemPackages", resourceCulture);
            }
        }
        
        internal static string PythonTools_CheckingConnectivity {
            get {
                return ResourceManager.GetString("PythonTools_CheckingConnectivity", resourceCulture);
            }
        }
        
        internal static string PythonTools_ErrorInstallingPackage {
            get {
                return ResourceManager.GetString("PythonTools_ErrorInstallingPackage", resourceCulture);
            }
        }
        
        internal static string PythonTools_ErrorListingInstalledPackages {
            get {
                return ResourceManager.GetString("PythonTools_ErrorListingInstalledPackages", resourceCulture);
            }
        }
        
        internal static string PythonTools_ErrorRemovingPackage {
            get {
                return ResourceManager.GetString("PythonTools_ErrorRemovingPackage", resourceCulture);
            }
        }
        
        internal static string PythonTools_ErrorSearchingPackages {
            get {
                return ResourceManager.GetString("PythonTools_ErrorSearchingPackages", resourceCulture);
            }
        }
        
        internal static string PythonTools_InstallingPackage {
            get {
                return ResourceManager.GetString("PythonTools_InstallingPackage", resourceCulture);
            }
        }
        
        internal static string PythonTools_RemovePackagesConfirm {
            get {
                return ResourceManager.GetString("PythonTools_RemovePackagesConfirm", resourceCulture);
            }
        }
        
        internal static string PythonTools_RemovePackageTitle {
            get {
                return ResourceManager.GetString("PythonTools_RemovePackageTitle", resourceCulture);
            }
        }
        
        internal static string PythonTools_RemovingPackage {
            get {
                return ResourceManager.GetString("PythonTools_RemovingPackage", resourceCulture);
            }
        }
        
        internal static string PythonTools_RepositoryNotAccessible {
            get {
                return ResourceManager.GetString("PythonTools_RepositoryNotAccessible", resourceCulture);
            }
        }
        
        internal static string PythonTools_RepositoryNotAccessibleTitle {
            get {
                return ResourceManager.GetString("PythonTools_RepositoryNotAccessibleTitle", resourceCulture);
            }
        }
        
        internal static string PythonTools_SearchingPackages {
            get {
                return ResourceManager.GetString("PythonTools_SearchingPackages", resourceCulture);
            }
        }
        
        internal static string PythonTools_UpdatingInstalledPackages {
            get {
                return ResourceManager.GetString("PythonTools_UpdatingInstalledPackages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Query {
            get {
                object obj = ResourceManager.GetObject("Query", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap RadioButtonFilter {
            get {
                object obj = ResourceManager.GetObject("RadioButtonFilter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap RangeFilter {
            get {
                object obj = ResourceManager.GetObject("RangeFilter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ReallyDeleteGroupText {
            get {
                return ResourceManager.GetString("ReallyDeleteGroupText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Recommendations {
            get {
                object obj = ResourceManager.GetObject("Recommendations", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Redo {
            get {
                object obj = ResourceManager.GetObject("Redo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ReferenceLineExpressionCannotBeEvaluated {
            get {
                return ResourceManager.GetString("ReferenceLineExpressionCannotBeEvaluated", resourceCulture);
            }
        }
        
        internal static string ReferenceLineExpressionResultTypeWrong {
            get {
                return ResourceManager.GetString("ReferenceLineExpressionResultTypeWrong", resourceCulture);
            }
        }
        
        internal static string ReferencePointsPropertyDialogTitle {
            get {
                return ResourceManager.GetString("ReferencePointsPropertyDialogTitle", resourceCulture);
            }
        }
        
        internal static string RefreshDataFunctionNoExecutorDescription {
            get {
                return ResourceManager.GetString("RefreshDataFunctionNoExecutorDescription", resourceCulture);
            }
        }
        
        internal static string RefreshDataFunctionNoExecutorTitle {
            get {
                return ResourceManager.GetString("RefreshDataFunctionNoExecutorTitle", resourceCulture);
            }
        }
        
        internal static string RefreshDataTableProgressDescription {
            get {
                return ResourceManager.GetString("RefreshDataTableProgressDescription", resourceCulture);
            }
        }
        
        internal static string RefreshDataTableProgressTitle {
            get {
                return ResourceManager.GetString("RefreshDataTableProgressTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap RefreshDataTables {
            get {
                object obj = ResourceManager.GetObject("RefreshDataTables", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string RefreshDataWarningMessage {
            get {
                return ResourceManager.GetString("RefreshDataWarningMessage", resourceCulture);
            }
        }
        
        internal static string RefreshingElement {
            get {
                return ResourceManager.GetString("RefreshingElement", resourceCulture);
            }
        }
        
        internal static string RelatedRowsPropagation_Ignore {
            get {
                return ResourceManager.GetString("RelatedRowsPropagation_Ignore", resourceCulture);
            }
        }
        
        internal static string RelatedRowsPropagation_IncludeNonMatching {
            get {
                return ResourceManager.GetString("RelatedRowsPropagation_IncludeNonMatching", resourceCulture);
            }
        }
        
        internal static string RelatedRowsPropagation_OnlyMatching {
            get {
                return ResourceManager.GetString("RelatedRowsPropagation_OnlyMatching", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Relation {
            get {
                object obj = ResourceManager.GetObject("Relation", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string RelationDialog_KeyOfNotUsedPreviouslyError {
            get {
                return ResourceManager.GetString("RelationDialog_KeyOfNotUsedPreviouslyError", resourceCulture);
            }
        }
        
        internal static string RelationDialog_KeyOfUsedPreviouslyError {
            get {
                return ResourceManager.GetString("RelationDialog_KeyOfUsedPreviouslyError", resourceCulture);
            }
        }
        
        internal static string RelationDialogTitleAdd {
            get {
                return ResourceManager.GetString("RelationDialogTitleAdd", resourceCulture);
            }
        }
        
        internal static string RelationDialogTitleEdit {
            get {
                return ResourceManager.GetString("RelationDialogTitleEdit", resourceCulture);
            }
        }
        
        internal static string RelationPartDeleteQuestionFormat {
            get {
                return ResourceManager.GetString("RelationPartDeleteQuestionFormat", resourceCulture);
            }
        }
        
        internal static string RelationPartDeleteQuestionTitle {
            get {
                return ResourceManager.GetString("RelationPartDeleteQuestionTitle", resourceCulture);
            }
        }
        
        internal static string Relations_RelationIsNoLongerValid {
            get {
                return ResourceManager.GetString("Relations_RelationIsNoLongerValid", resourceCulture);
            }
        }
        
        internal static string RelationsDialogAllDataTables {
            get {
                return ResourceManager.GetString("RelationsDialogAllDataTables", resourceCulture);
            }
        }
        
        internal static string RelationsGettingTheAvailableTablesProgressDescription {
            get {
                return ResourceManager.GetString("RelationsGettingTheAvailableTablesProgressDescription", resourceCulture);
            }
        }
        
        internal static string RelationsWillBeRemovedDueToTransformations {
            get {
                return ResourceManager.GetString("RelationsWillBeRemovedDueToTransformations", resourceCulture);
            }
        }
        
        internal static string RelationWillBecomeCyclical {
            get {
                return ResourceManager.GetString("RelationWillBecomeCyclical", resourceCulture);
            }
        }
        
        internal static string RemoveAllTags {
            get {
                return ResourceManager.GetString("RemoveAllTags", resourceCulture);
            }
        }
    }
}
