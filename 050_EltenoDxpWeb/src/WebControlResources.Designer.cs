namespace Elteno.Dxp.Web {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal partial class WebControlResources {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal WebControlResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elteno.Dxp.Web.WebControlResources", typeof(WebControlResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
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
        
        internal static string ActionsFlyout_AttachToTriggerToolTip {
            get {
                return ResourceManager.GetString("ActionsFlyout_AttachToTriggerToolTip", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_ContextMenuDeleteAction {
            get {
                return ResourceManager.GetString("ActionsFlyout_ContextMenuDeleteAction", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_ContextMenuDeleteActionToolTip {
            get {
                return ResourceManager.GetString("ActionsFlyout_ContextMenuDeleteActionToolTip", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_ContextMenuEditAction {
            get {
                return ResourceManager.GetString("ActionsFlyout_ContextMenuEditAction", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_ContextMenuEditActionToolTip {
            get {
                return ResourceManager.GetString("ActionsFlyout_ContextMenuEditActionToolTip", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_ContextMenuInvokeAction {
            get {
                return ResourceManager.GetString("ActionsFlyout_ContextMenuInvokeAction", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_ContextMenuInvokeActionToolTip {
            get {
                return ResourceManager.GetString("ActionsFlyout_ContextMenuInvokeActionToolTip", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_ContextMenuInvokeActionWithPreview {
            get {
                return ResourceManager.GetString("ActionsFlyout_ContextMenuInvokeActionWithPreview", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_ContextMenuInvokeActionWithPreviewToolTip {
            get {
                return ResourceManager.GetString("ActionsFlyout_ContextMenuInvokeActionWithPreviewToolTip", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_ContextMenuToolTip {
            get {
                return ResourceManager.GetString("ActionsFlyout_ContextMenuToolTip", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_InvokeActionToolTip {
            get {
                return ResourceManager.GetString("ActionsFlyout_InvokeActionToolTip", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_NewActionButton {
            get {
                return ResourceManager.GetString("ActionsFlyout_NewActionButton", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_NewActionButtonToolTip {
            get {
                return ResourceManager.GetString("ActionsFlyout_NewActionButtonToolTip", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_SearchText {
            get {
                return ResourceManager.GetString("ActionsFlyout_SearchText", resourceCulture);
            }
        }
        
        internal static string ActionsFlyout_SelectAction {
            get {
                return ResourceManager.GetString("ActionsFlyout_SelectAction", resourceCulture);
            }
        }
        
        internal static string ActionTriggerAccessPointDisplay_ContextMenuItem {
            get {
                return ResourceManager.GetString("ActionTriggerAccessPointDisplay_ContextMenuItem", resourceCulture);
            }
        }
        
        internal static string ActionTriggerAccessPointDisplay_FloatingButton {
            get {
                return ResourceManager.GetString("ActionTriggerAccessPointDisplay_FloatingButton", resourceCulture);
            }
        }
        
        internal static string ActionTriggerAccessPointDisplay_TitleBarButton {
            get {
                return ResourceManager.GetString("ActionTriggerAccessPointDisplay_TitleBarButton", resourceCulture);
            }
        }
        
        internal static string AddColumnsAddMatchButtonText {
            get {
                return ResourceManager.GetString("AddColumnsAddMatchButtonText", resourceCulture);
            }
        }
        
        internal static string AddColumnsAddMatchPopoutAddButtonText {
            get {
                return ResourceManager.GetString("AddColumnsAddMatchPopoutAddButtonText", resourceCulture);
            }
        }
        
        internal static string AddColumnsCorrectMatch {
            get {
                return ResourceManager.GetString("AddColumnsCorrectMatch", resourceCulture);
            }
        }
        
        internal static string AddColumnsCreateMatchNoColumnsAvailable {
            get {
                return ResourceManager.GetString("AddColumnsCreateMatchNoColumnsAvailable", resourceCulture);
            }
        }
        
        internal static string AddColumnsFullOuterJoinDescription {
            get {
                return ResourceManager.GetString("AddColumnsFullOuterJoinDescription", resourceCulture);
            }
        }
        
        internal static string AddColumnsIncludeDescription {
            get {
                return ResourceManager.GetString("AddColumnsIncludeDescription", resourceCulture);
            }
        }
        
        internal static string AddColumnsIncludeDescription_NoAvailable {
            get {
                return ResourceManager.GetString("AddColumnsIncludeDescription_NoAvailable", resourceCulture);
            }
        }
        
        internal static string AddColumnsIncludeHeader {
            get {
                return ResourceManager.GetString("AddColumnsIncludeHeader", resourceCulture);
            }
        }
        
        internal static string AddColumnsInnerJoinDescription {
            get {
                return ResourceManager.GetString("AddColumnsInnerJoinDescription", resourceCulture);
            }
        }
        
        internal static string AddColumnsJoinExampleHeader {
            get {
                return ResourceManager.GetString("AddColumnsJoinExampleHeader", resourceCulture);
            }
        }
        
        internal static string AddColumnsJoinExampleUsage {
            get {
                return ResourceManager.GetString("AddColumnsJoinExampleUsage", resourceCulture);
            }
        }
        
        internal static string AddColumnsJoinSettingsHeader {
            get {
                return ResourceManager.GetString("AddColumnsJoinSettingsHeader", resourceCulture);
            }
        }
        
        internal static string AddColumnsJoinSettingsHeaderDescription {
            get {
                return ResourceManager.GetString("AddColumnsJoinSettingsHeaderDescription", resourceCulture);
            }
        }
        
        internal static string AddColumnsLeftOuterJoinDescription {
            get {
                return ResourceManager.GetString("AddColumnsLeftOuterJoinDescription", resourceCulture);
            }
        }
        
        internal static string AddColumnsLeftSingleMatchJoinDescription {
            get {
                return ResourceManager.GetString("AddColumnsLeftSingleMatchJoinDescription", resourceCulture);
            }
        }
        
        internal static string AddColumnsLegendMatchedData {
            get {
                return ResourceManager.GetString("AddColumnsLegendMatchedData", resourceCulture);
            }
        }
        
        internal static string AddColumnsMatchDescription {
            get {
                return ResourceManager.GetString("AddColumnsMatchDescription", resourceCulture);
            }
        }
        
        internal static string AddColumnsMatchOnEmptyValues {
            get {
                return ResourceManager.GetString("AddColumnsMatchOnEmptyValues", resourceCulture);
            }
        }
        
        internal static string AddColumnsNoColumnsAdded {
            get {
                return ResourceManager.GetString("AddColumnsNoColumnsAdded", resourceCulture);
            }
        }
        
        internal static string AddColumnsNoMatchOnEmptyValues {
            get {
                return ResourceManager.GetString("AddColumnsNoMatchOnEmptyValues", resourceCulture);
            }
        }
        
        internal static string AddColumnsNoPreview {
            get {
                return ResourceManager.GetString("AddColumnsNoPreview", resourceCulture);
            }
        }
        
        internal static string AddColumnsRightOuterJoinDescription {
            get {
                return ResourceManager.GetString("AddColumnsRightOuterJoinDescription", resourceCulture);
            }
        }
        
        internal static string AddColumnsRightSingleMatchJoinDescription {
            get {
                return ResourceManager.GetString("AddColumnsRightSingleMatchJoinDescription", resourceCulture);
            }
        }
        
        internal static string AddData_FromDatabase {
            get {
                return ResourceManager.GetString("AddData_FromDatabase", resourceCulture);
            }
        }
        
        internal static string AddDataFromFile_BrowseButton {
            get {
                return ResourceManager.GetString("AddDataFromFile_BrowseButton", resourceCulture);
            }
        }
        
        internal static string AddDataFromFile_DataTableDefaultName {
            get {
                return ResourceManager.GetString("AddDataFromFile_DataTableDefaultName", resourceCulture);
            }
        }
        
        internal static string AddDataFromFile_DialogTitle {
            get {
                return ResourceManager.GetString("AddDataFromFile_DialogTitle", resourceCulture);
            }
        }
        
        internal static string AddDataFromFile_ProgressDescription {
            get {
                return ResourceManager.GetString("AddDataFromFile_ProgressDescription", resourceCulture);
            }
        }
        
        internal static string AddDataFromFile_ProgressTitle {
            get {
                return ResourceManager.GetString("AddDataFromFile_ProgressTitle", resourceCulture);
            }
        }
        
        internal static string AddDataFromFile_UploadFailed {
            get {
                return ResourceManager.GetString("AddDataFromFile_UploadFailed", resourceCulture);
            }
        }
        
        internal static string AddDataFromFile_UploadLabel {
            get {
                return ResourceManager.GetString("AddDataFromFile_UploadLabel", resourceCulture);
            }
        }
        
        internal static string AddDataFromLibrary_AddTableHeader {
            get {
                return ResourceManager.GetString("AddDataFromLibrary_AddTableHeader", resourceCulture);
            }
        }
        
        internal static string AddDataFromLibrary_AddTablesHeader {
            get {
                return ResourceManager.GetString("AddDataFromLibrary_AddTablesHeader", resourceCulture);
            }
        }
        
        internal static string AddDataFromLibrary_BrowseLibraryButton {
            get {
                return ResourceManager.GetString("AddDataFromLibrary_BrowseLibraryButton", resourceCulture);
            }
        }
        
        internal static string AddDataFromLibrary_BrowseLibraryLabel {
            get {
                return ResourceManager.GetString("AddDataFromLibrary_BrowseLibraryLabel", resourceCulture);
            }
        }
        
        internal static string AddDataFromLibrary_DataConnectionNotSupported {
            get {
                return ResourceManager.GetString("AddDataFromLibrary_DataConnectionNotSupported", resourceCulture);
            }
        }
        
        internal static string AddDataFromLibrary_DialogTitle {
            get {
                return ResourceManager.GetString("AddDataFromLibrary_DialogTitle", resourceCulture);
            }
        }
        
        internal static string AddDataFromLibrary_ViewNotSupported {
            get {
                return ResourceManager.GetString("AddDataFromLibrary_ViewNotSupported", resourceCulture);
            }
        }
        
        internal static string AddDataPropertyTitle {
            get {
                return ResourceManager.GetString("AddDataPropertyTitle", resourceCulture);
            }
        }
        
        internal static string AddEditDataPropertyDialog_DataTypeLabel {
            get {
                return ResourceManager.GetString("AddEditDataPropertyDialog_DataTypeLabel", resourceCulture);
            }
        }
        
        internal static string AddEditDataPropertyDialog_DescriptionLabel {
            get {
                return ResourceManager.GetString("AddEditDataPropertyDialog_DescriptionLabel", resourceCulture);
            }
        }
        
        internal static string AddEditDataPropertyDialog_EditContextualValueInfoIconTooltip {
            get {
                return ResourceManager.GetString("AddEditDataPropertyDialog_EditContextualValueInfoIconTooltip", resourceCulture);
            }
        }
        
        internal static string AddEditDataPropertyDialog_EditContextualValueLabel {
            get {
                return ResourceManager.GetString("AddEditDataPropertyDialog_EditContextualValueLabel", resourceCulture);
            }
        }
        
        internal static string AddEditDataPropertyDialog_EmptyNameErrorMessage {
            get {
                return ResourceManager.GetString("AddEditDataPropertyDialog_EmptyNameErrorMessage", resourceCulture);
            }
        }
        
        internal static string AddEditDataPropertyDialog_PropertyNameLabel {
            get {
                return ResourceManager.GetString("AddEditDataPropertyDialog_PropertyNameLabel", resourceCulture);
            }
        }
        
        internal static string AddEditDataPropertyDialog_UseDefaultValueLabel {
            get {
                return ResourceManager.GetString("AddEditDataPropertyDialog_UseDefaultValueLabel", resourceCulture);
            }
        }
        
        internal static string AddFavorite {
            get {
                return ResourceManager.GetString("AddFavorite", resourceCulture);
            }
        }
        
        internal static string AddFilterTransformation_FilterContextMenuText {
            get {
                return ResourceManager.GetString("AddFilterTransformation_FilterContextMenuText", resourceCulture);
            }
        }
        
        internal static string AddGeocodingHierarchy_Message {
            get {
                return ResourceManager.GetString("AddGeocodingHierarchy_Message", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_AddButtonText {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_AddButtonText", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_AddHierarchyTitle {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_AddHierarchyTitle", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_AvailableColumnsLabel {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_AvailableColumnsLabel", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_CancelButtonText {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_CancelButtonText", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_DataTableSelectLabel {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_DataTableSelectLabel", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_DefaultHierarchyName {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_DefaultHierarchyName", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_EditHierarchyTitle {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_EditHierarchyTitle", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_HelpButtonText {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_HelpButtonText", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_HierarchyColumnsLabel {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_HierarchyColumnsLabel", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_HierarchyEmptyNameErrorMessage {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_HierarchyEmptyNameErrorMessage", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_HierarchyExistNameErrorMessage {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_HierarchyExistNameErrorMessage", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_HierarchyNameLabel {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_HierarchyNameLabel", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_HierarchyTooLongNameErrorMessage {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_HierarchyTooLongNameErrorMessage", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_MoveDownButtonText {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_MoveDownButtonText", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_MoveUpButtonText {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_MoveUpButtonText", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_NotificationError_Title {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_NotificationError_Title", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_OkButtonText {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_OkButtonText", resourceCulture);
            }
        }
        
        internal static string AddHierarchyWebView_RemoveButtonText {
            get {
                return ResourceManager.GetString("AddHierarchyWebView_RemoveButtonText", resourceCulture);
            }
        }
        
        internal static string AddNewCommentDropDownMenuItemText {
            get {
                return ResourceManager.GetString("AddNewCommentDropDownMenuItemText", resourceCulture);
            }
        }
        
        internal static string AddRowsAddMatchTooltip {
            get {
                return ResourceManager.GetString("AddRowsAddMatchTooltip", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsAddedData {
            get {
                return ResourceManager.GetString("AddRowsColumnsAddedData", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsAutoMatchHeader {
            get {
                return ResourceManager.GetString("AddRowsColumnsAutoMatchHeader", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsDeselectAllAdditional {
            get {
                return ResourceManager.GetString("AddRowsColumnsDeselectAllAdditional", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsEditMatchNoColumnsAvailable {
            get {
                return ResourceManager.GetString("AddRowsColumnsEditMatchNoColumnsAvailable", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsExcludeTooltip {
            get {
                return ResourceManager.GetString("AddRowsColumnsExcludeTooltip", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsIncludeExplanation {
            get {
                return ResourceManager.GetString("AddRowsColumnsIncludeExplanation", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsIncludeTooltip {
            get {
                return ResourceManager.GetString("AddRowsColumnsIncludeTooltip", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsLegendNewData {
            get {
                return ResourceManager.GetString("AddRowsColumnsLegendNewData", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsLegendOriginalData {
            get {
                return ResourceManager.GetString("AddRowsColumnsLegendOriginalData", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsMatchErrorTooltip {
            get {
                return ResourceManager.GetString("AddRowsColumnsMatchErrorTooltip", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsMatchHeader {
            get {
                return ResourceManager.GetString("AddRowsColumnsMatchHeader", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsOriginalData {
            get {
                return ResourceManager.GetString("AddRowsColumnsOriginalData", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsPreviewInputError {
            get {
                return ResourceManager.GetString("AddRowsColumnsPreviewInputError", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsPreviewNumberInputTooLargeError {
            get {
                return ResourceManager.GetString("AddRowsColumnsPreviewNumberInputTooLargeError", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsPreviewNumberOfInputRows {
            get {
                return ResourceManager.GetString("AddRowsColumnsPreviewNumberOfInputRows", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsPreviewOfResult {
            get {
                return ResourceManager.GetString("AddRowsColumnsPreviewOfResult", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsRemoveMatch {
            get {
                return ResourceManager.GetString("AddRowsColumnsRemoveMatch", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsRemoveMatchTooltip {
            get {
                return ResourceManager.GetString("AddRowsColumnsRemoveMatchTooltip", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsSelectAllAdditional {
            get {
                return ResourceManager.GetString("AddRowsColumnsSelectAllAdditional", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsUseAutoMatchInfo {
            get {
                return ResourceManager.GetString("AddRowsColumnsUseAutoMatchInfo", resourceCulture);
            }
        }
        
        internal static string AddRowsColumnsUseAutoMatchLabel {
            get {
                return ResourceManager.GetString("AddRowsColumnsUseAutoMatchLabel", resourceCulture);
            }
        }
        
        internal static string AddRowsCorrectMatch {
            get {
                return ResourceManager.GetString("AddRowsCorrectMatch", resourceCulture);
            }
        }
        
        internal static string AddRowsIncludeDescription {
            get {
                return ResourceManager.GetString("AddRowsIncludeDescription", resourceCulture);
            }
        }
        
        internal static string AddRowsIncludeDescription_NoAvailable {
            get {
                return ResourceManager.GetString("AddRowsIncludeDescription_NoAvailable", resourceCulture);
            }
        }
        
        internal static string AddRowsIncludeHeader {
            get {
                return ResourceManager.GetString("AddRowsIncludeHeader", resourceCulture);
            }
        }
        
        internal static string AddRowsMatchDescription {
            get {
                return ResourceManager.GetString("AddRowsMatchDescription", resourceCulture);
            }
        }
        
        internal static string AddRowsMatchInvalidMatch_AddedMissing {
            get {
                return ResourceManager.GetString("AddRowsMatchInvalidMatch_AddedMissing", resourceCulture);
            }
        }
        
        internal static string AddRowsMatchInvalidMatch_OriginalAndAddedMissing {
            get {
                return ResourceManager.GetString("AddRowsMatchInvalidMatch_OriginalAndAddedMissing", resourceCulture);
            }
        }
        
        internal static string AddRowsMatchInvalidMatch_OriginalMissing {
            get {
                return ResourceManager.GetString("AddRowsMatchInvalidMatch_OriginalMissing", resourceCulture);
            }
        }
        
        internal static string AddRowsNoColumnsAvailable {
            get {
                return ResourceManager.GetString("AddRowsNoColumnsAvailable", resourceCulture);
            }
        }
        
        internal static string AddRowsNoMatchFound {
            get {
                return ResourceManager.GetString("AddRowsNoMatchFound", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginCreateNew {
            get {
                return ResourceManager.GetString("AddRowsOriginCreateNew", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginCreateNew_ColumnName {
            get {
                return ResourceManager.GetString("AddRowsOriginCreateNew_ColumnName", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginDescription_ExistingColumn {
            get {
                return ResourceManager.GetString("AddRowsOriginDescription_ExistingColumn", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginDescription_ExistingColumn_Missing {
            get {
                return ResourceManager.GetString("AddRowsOriginDescription_ExistingColumn_Missing", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginDescription_ExistingColumn_WrongDataType {
            get {
                return ResourceManager.GetString("AddRowsOriginDescription_ExistingColumn_WrongDataType", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginDescription_NewColumn {
            get {
                return ResourceManager.GetString("AddRowsOriginDescription_NewColumn", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginDescription_NoneSpecified {
            get {
                return ResourceManager.GetString("AddRowsOriginDescription_NoneSpecified", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginNone {
            get {
                return ResourceManager.GetString("AddRowsOriginNone", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginOfRows {
            get {
                return ResourceManager.GetString("AddRowsOriginOfRows", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginUseExisting {
            get {
                return ResourceManager.GetString("AddRowsOriginUseExisting", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginUseExisting_Column {
            get {
                return ResourceManager.GetString("AddRowsOriginUseExisting_Column", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginValueNewRows {
            get {
                return ResourceManager.GetString("AddRowsOriginValueNewRows", resourceCulture);
            }
        }
        
        internal static string AddRowsOriginValueOriginalRows {
            get {
                return ResourceManager.GetString("AddRowsOriginValueOriginalRows", resourceCulture);
            }
        }
        
        internal static string AllRowsRadioButtonWithRows {
            get {
                return ResourceManager.GetString("AllRowsRadioButtonWithRows", resourceCulture);
            }
        }
        
        internal static string AllSelectedOptionText {
            get {
                return ResourceManager.GetString("AllSelectedOptionText", resourceCulture);
            }
        }
        
        internal static string AnalysisDropDownMenuButtonTooltip {
            get {
                return ResourceManager.GetString("AnalysisDropDownMenuButtonTooltip", resourceCulture);
            }
        }
        
        internal static string AnalysisInfoDescription {
            get {
                return ResourceManager.GetString("AnalysisInfoDescription", resourceCulture);
            }
        }
        
        internal static string AnalysisInfoGuid {
            get {
                return ResourceManager.GetString("AnalysisInfoGuid", resourceCulture);
            }
        }
        
        internal static string AnalysisInfoLastModified {
            get {
                return ResourceManager.GetString("AnalysisInfoLastModified", resourceCulture);
            }
        }
        
        internal static string AnalysisInfoLibraryUrlThickClient {
            get {
                return ResourceManager.GetString("AnalysisInfoLibraryUrlThickClient", resourceCulture);
            }
        }
        
        internal static string AnalysisInfoLibraryUrlWebClient {
            get {
                return ResourceManager.GetString("AnalysisInfoLibraryUrlWebClient", resourceCulture);
            }
        }
        
        internal static string AnalysisInfoModifiedBy {
            get {
                return ResourceManager.GetString("AnalysisInfoModifiedBy", resourceCulture);
            }
        }
        
        internal static string AnalysisInfoPath {
            get {
                return ResourceManager.GetString("AnalysisInfoPath", resourceCulture);
            }
        }
        
        internal static string AnalysisInformationDialogTitle {
            get {
                return ResourceManager.GetString("AnalysisInformationDialogTitle", resourceCulture);
            }
        }
        
        internal static string AnalysisMenuExportTable {
            get {
                return ResourceManager.GetString("AnalysisMenuExportTable", resourceCulture);
            }
        }
        
        internal static string AnalysisMenuExportTableNoFormatting {
            get {
                return ResourceManager.GetString("AnalysisMenuExportTableNoFormatting", resourceCulture);
            }
        }
        
        internal static string Annotations_Minimize {
            get {
                return ResourceManager.GetString("Annotations_Minimize", resourceCulture);
            }
        }
        
        internal static string AnnotationsAddAnnotation {
            get {
                return ResourceManager.GetString("AnnotationsAddAnnotation", resourceCulture);
            }
        }
        
        internal static string AnnotationsEditBar_BackgroundColor {
            get {
                return ResourceManager.GetString("AnnotationsEditBar_BackgroundColor", resourceCulture);
            }
        }
        
        internal static string AnnotationsEditBar_DecreaseFontSize {
            get {
                return ResourceManager.GetString("AnnotationsEditBar_DecreaseFontSize", resourceCulture);
            }
        }
        
        internal static string AnnotationsEditBar_Duplicate {
            get {
                return ResourceManager.GetString("AnnotationsEditBar_Duplicate", resourceCulture);
            }
        }
        
        internal static string AnnotationsEditBar_IncreaseFontSize {
            get {
                return ResourceManager.GetString("AnnotationsEditBar_IncreaseFontSize", resourceCulture);
            }
        }
        
        internal static string AnnotationsEditBar_Remove {
            get {
                return ResourceManager.GetString("AnnotationsEditBar_Remove", resourceCulture);
            }
        }
        
        internal static string AnnotationsEditBar_TextColor {
            get {
                return ResourceManager.GetString("AnnotationsEditBar_TextColor", resourceCulture);
            }
        }
        
        internal static string Application_BrowseApplication {
            get {
                return ResourceManager.GetString("Application_BrowseApplication", resourceCulture);
            }
        }
        
        internal static string Application_CurrentAnalysis {
            get {
                return ResourceManager.GetString("Application_CurrentAnalysis", resourceCulture);
            }
        }
        
        internal static string Application_FullScreenOverlay {
            get {
                return ResourceManager.GetString("Application_FullScreenOverlay", resourceCulture);
            }
        }
        
        internal static string Application_LibrarySearchResults {
            get {
                return ResourceManager.GetString("Application_LibrarySearchResults", resourceCulture);
            }
        }
        
        internal static string Application_LocalFile {
            get {
                return ResourceManager.GetString("Application_LocalFile", resourceCulture);
            }
        }
        
        internal static string Application_MaximizeCanvasOverlay {
            get {
                return ResourceManager.GetString("Application_MaximizeCanvasOverlay", resourceCulture);
            }
        }
        
        internal static string Application_MaximizeCanvasOverlayTouch {
            get {
                return ResourceManager.GetString("Application_MaximizeCanvasOverlayTouch", resourceCulture);
            }
        }
        
        internal static string Application_NarrowSearch {
            get {
                return ResourceManager.GetString("Application_NarrowSearch", resourceCulture);
            }
        }
        
        internal static string Application_NewDataConnection {
            get {
                return ResourceManager.GetString("Application_NewDataConnection", resourceCulture);
            }
        }
        
        internal static string Application_NoResultsFound {
            get {
                return ResourceManager.GetString("Application_NoResultsFound", resourceCulture);
            }
        }
        
        internal static string Application_RecentAnalyses {
            get {
                return ResourceManager.GetString("Application_RecentAnalyses", resourceCulture);
            }
        }
        
        internal static string Application_RecentData {
            get {
                return ResourceManager.GetString("Application_RecentData", resourceCulture);
            }
        }
        
        internal static string Application_Recommended {
            get {
                return ResourceManager.GetString("Application_Recommended", resourceCulture);
            }
        }
        
        internal static string Application_RecommendedAnalysesSectionGrid {
            get {
                return ResourceManager.GetString("Application_RecommendedAnalysesSectionGrid", resourceCulture);
            }
        }
        
        internal static string Application_RecommendedAnalysesSectionList {
            get {
                return ResourceManager.GetString("Application_RecommendedAnalysesSectionList", resourceCulture);
            }
        }
        
        internal static string Application_RecommendedDataSectionGrid {
            get {
                return ResourceManager.GetString("Application_RecommendedDataSectionGrid", resourceCulture);
            }
        }
        
        internal static string Application_RecommendedDataSectionList {
            get {
                return ResourceManager.GetString("Application_RecommendedDataSectionList", resourceCulture);
            }
        }
        
        internal static string Application_RecommendedExistingConnectionSectionGrid {
            get {
                return ResourceManager.GetString("Application_RecommendedExistingConnectionSectionGrid", resourceCulture);
            }
        }
        
        internal static string Application_RecommendedExistingConnectionSectionList {
            get {
                return ResourceManager.GetString("Application_RecommendedExistingConnectionSectionList", resourceCulture);
            }
        }
        
        internal static string Application_RecommendedSampleSectionGrid {
            get {
                return ResourceManager.GetString("Application_RecommendedSampleSectionGrid", resourceCulture);
            }
        }
        
        internal static string Application_RecommendedSampleSectionList {
            get {
                return ResourceManager.GetString("Application_RecommendedSampleSectionList", resourceCulture);
            }
        }
    }
}
