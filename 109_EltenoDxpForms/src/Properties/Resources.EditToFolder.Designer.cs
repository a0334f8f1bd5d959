namespace Elteno.Dxp.Forms.Properties {
    internal partial class Resources {

        internal static string EditVirtualJoinViewsDialog_VirtualTableRelationTooltip {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsDialog_VirtualTableRelationTooltip", resourceCulture);
            }
        }
        
        internal static string EditVirtualJoinViewsDialog_VirtualTableTooltip {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsDialog_VirtualTableTooltip", resourceCulture);
            }
        }
        
        internal static string EditVirtualJoinViewsDialog2_VirtualTableCustomQueryTooltip {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsDialog2_VirtualTableCustomQueryTooltip", resourceCulture);
            }
        }
        
        internal static string EditVirtualJoinViewsRelation_CrossJoin {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsRelation_CrossJoin", resourceCulture);
            }
        }
        
        internal static string EditVirtualJoinViewsRelation_FullOuterJoin {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsRelation_FullOuterJoin", resourceCulture);
            }
        }
        
        internal static string EditVirtualJoinViewsRelation_InnerJoin {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsRelation_InnerJoin", resourceCulture);
            }
        }
        
        internal static string EditVirtualJoinViewsRelation_LeftOuterJoin {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsRelation_LeftOuterJoin", resourceCulture);
            }
        }
        
        internal static string EditVirtualJoinViewsRelation_RightOuterJoin {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsRelation_RightOuterJoin", resourceCulture);
            }
        }
        
        internal static string ElementsUpdatedCount {
            get {
                return ResourceManager.GetString("ElementsUpdatedCount", resourceCulture);
            }
        }
        
        internal static string Ellipsis {
            get {
                return ResourceManager.GetString("Ellipsis", resourceCulture);
            }
        }
        
        internal static string EmptyCellText {
            get {
                return ResourceManager.GetString("EmptyCellText", resourceCulture);
            }
        }
        
        internal static string EmptyColumnName {
            get {
                return ResourceManager.GetString("EmptyColumnName", resourceCulture);
            }
        }
        
        internal static string EmptyCustomSeparator {
            get {
                return ResourceManager.GetString("EmptyCustomSeparator", resourceCulture);
            }
        }
        
        internal static string EmptyDefaultColumnName {
            get {
                return ResourceManager.GetString("EmptyDefaultColumnName", resourceCulture);
            }
        }
        
        internal static string EmptyNameNotAllowed {
            get {
                return ResourceManager.GetString("EmptyNameNotAllowed", resourceCulture);
            }
        }
        
        internal static string ErrorBarsColorSameAsBar {
            get {
                return ResourceManager.GetString("ErrorBarsColorSameAsBar", resourceCulture);
            }
        }
        
        internal static string ErrorBarsColorSameAsLine {
            get {
                return ResourceManager.GetString("ErrorBarsColorSameAsLine", resourceCulture);
            }
        }
        
        internal static string ErrorBarsPropertyDialogTitle {
            get {
                return ResourceManager.GetString("ErrorBarsPropertyDialogTitle", resourceCulture);
            }
        }
        
        internal static string ErrorWhileExecuting {
            get {
                return ResourceManager.GetString("ErrorWhileExecuting", resourceCulture);
            }
        }
        
        internal static string ExaminingColumn {
            get {
                return ResourceManager.GetString("ExaminingColumn", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_ExecutionErrorDialogTitle {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_ExecutionErrorDialogTitle", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_HandlerColumnProperty {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_HandlerColumnProperty", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_HandlerColumns {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_HandlerColumns", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_HandlerDataTableProperty {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_HandlerDataTableProperty", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_HandlerDocumentProperty {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_HandlerDocumentProperty", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_InputHandlerColumn {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_InputHandlerColumn", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_InputHandlerColumnSearch {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_InputHandlerColumnSearch", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_InputHandlerExpression {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_InputHandlerExpression", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_InputHandlerValue {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_InputHandlerValue", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_NoneInputHandler {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_NoneInputHandler", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_NoneOutputHandler {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_NoneOutputHandler", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_OutputHandlerDataTable {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_OutputHandlerDataTable", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionParametersDialog_OutputHandlerRows {
            get {
                return ResourceManager.GetString("ExecuteFunctionParametersDialog_OutputHandlerRows", resourceCulture);
            }
        }
        
        internal static string ExecuteFunctionsDialog_AllKeyword {
            get {
                return ResourceManager.GetString("ExecuteFunctionsDialog_AllKeyword", resourceCulture);
            }
        }
        
        internal static string Export_ColumnLimit {
            get {
                return ResourceManager.GetString("Export_ColumnLimit", resourceCulture);
            }
        }
        
        internal static string Export_ColumnRowLimit {
            get {
                return ResourceManager.GetString("Export_ColumnRowLimit", resourceCulture);
            }
        }
        
        internal static string Export_NoOutputFileFormatsFound {
            get {
                return ResourceManager.GetString("Export_NoOutputFileFormatsFound", resourceCulture);
            }
        }
        
        internal static string Export_RowLimit {
            get {
                return ResourceManager.GetString("Export_RowLimit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ExportAnalyticModel {
            get {
                object obj = ResourceManager.GetObject("ExportAnalyticModel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ExportAnalyticModel_disabled {
            get {
                object obj = ResourceManager.GetObject("ExportAnalyticModel_disabled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ExportCurveFitResult {
            get {
                return ResourceManager.GetString("ExportCurveFitResult", resourceCulture);
            }
        }
        
        internal static string ExportData_AllRows {
            get {
                return ResourceManager.GetString("ExportData_AllRows", resourceCulture);
            }
        }
        
        internal static string ExportData_FilteredRows {
            get {
                return ResourceManager.GetString("ExportData_FilteredRows", resourceCulture);
            }
        }
        
        internal static string ExportData_Marking {
            get {
                return ResourceManager.GetString("ExportData_Marking", resourceCulture);
            }
        }
        
        internal static string ExportDescriptionLabel {
            get {
                return ResourceManager.GetString("ExportDescriptionLabel", resourceCulture);
            }
        }
        
        internal static string ExportLibraryFileAlreadyExists {
            get {
                return ResourceManager.GetString("ExportLibraryFileAlreadyExists", resourceCulture);
            }
        }
        
        internal static string ExportLibraryPathReadFailed {
            get {
                return ResourceManager.GetString("ExportLibraryPathReadFailed", resourceCulture);
            }
        }
        
        internal static string ExportLogsTitle {
            get {
                return ResourceManager.GetString("ExportLogsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ExportScript {
            get {
                object obj = ResourceManager.GetObject("ExportScript", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ExportToHTML {
            get {
                return ResourceManager.GetString("ExportToHTML", resourceCulture);
            }
        }
        
        internal static string ExportToMicrosoftPowerPoint {
            get {
                return ResourceManager.GetString("ExportToMicrosoftPowerPoint", resourceCulture);
            }
        }
        
        internal static string ExportToPDF {
            get {
                return ResourceManager.GetString("ExportToPDF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ExportToPdfIcon {
            get {
                object obj = ResourceManager.GetObject("ExportToPdfIcon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ExportToPDFLarge {
            get {
                object obj = ResourceManager.GetObject("ExportToPDFLarge", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ExportToPowerPoint {
            get {
                object obj = ResourceManager.GetObject("ExportToPowerPoint", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ExpressionColumnHeaderText {
            get {
                return ResourceManager.GetString("ExpressionColumnHeaderText", resourceCulture);
            }
        }
        
        internal static string ExpressionControl_Preview_TempColumnName {
            get {
                return ResourceManager.GetString("ExpressionControl_Preview_TempColumnName", resourceCulture);
            }
        }
        
        internal static string ExpressionDialogGeneralErrorMessage {
            get {
                return ResourceManager.GetString("ExpressionDialogGeneralErrorMessage", resourceCulture);
            }
        }
        
        internal static string ExpressionFunctionDialog_InvalidFunctionName {
            get {
                return ResourceManager.GetString("ExpressionFunctionDialog_InvalidFunctionName", resourceCulture);
            }
        }
        
        internal static string ExpressionFunctionDialog_InvalidFunctionNameHasWhiteSpace {
            get {
                return ResourceManager.GetString("ExpressionFunctionDialog_InvalidFunctionNameHasWhiteSpace", resourceCulture);
            }
        }
        
        internal static string ExpressionFunctionDialog_The_name_is_already_in_use {
            get {
                return ResourceManager.GetString("ExpressionFunctionDialog_The_name_is_already_in_use", resourceCulture);
            }
        }
        
        internal static string ExpressionMustReferenceColumn {
            get {
                return ResourceManager.GetString("ExpressionMustReferenceColumn", resourceCulture);
            }
        }
        
        internal static string ExpressionPreviewDialog_Title {
            get {
                return ResourceManager.GetString("ExpressionPreviewDialog_Title", resourceCulture);
            }
        }
        
        internal static string ExpressionTextBoxDisplayName {
            get {
                return ResourceManager.GetString("ExpressionTextBoxDisplayName", resourceCulture);
            }
        }
        
        internal static string ExpressionTextBoxFontSettingsName {
            get {
                return ResourceManager.GetString("ExpressionTextBoxFontSettingsName", resourceCulture);
            }
        }
        
        internal static string ExpressionTrayControl_Unknown_columns {
            get {
                return ResourceManager.GetString("ExpressionTrayControl_Unknown_columns", resourceCulture);
            }
        }
        
        internal static string ExpressionTrayControlMoreMethods {
            get {
                return ResourceManager.GetString("ExpressionTrayControlMoreMethods", resourceCulture);
            }
        }
        
        internal static string FailedToAddColumn {
            get {
                return ResourceManager.GetString("FailedToAddColumn", resourceCulture);
            }
        }
        
        internal static string FailedToCollapseAll {
            get {
                return ResourceManager.GetString("FailedToCollapseAll", resourceCulture);
            }
        }
        
        internal static string FailedToCreateContextMenu {
            get {
                return ResourceManager.GetString("FailedToCreateContextMenu", resourceCulture);
            }
        }
        
        internal static string FailedToEditSettings {
            get {
                return ResourceManager.GetString("FailedToEditSettings", resourceCulture);
            }
        }
        
        internal static string FailedToEstimateImportSize {
            get {
                return ResourceManager.GetString("FailedToEstimateImportSize", resourceCulture);
            }
        }
        
        internal static string FailedToExpandAll {
            get {
                return ResourceManager.GetString("FailedToExpandAll", resourceCulture);
            }
        }
        
        internal static string FailedToExpandOrCollapse {
            get {
                return ResourceManager.GetString("FailedToExpandOrCollapse", resourceCulture);
            }
        }
        
        internal static string FailedToFilterAndSearch {
            get {
                return ResourceManager.GetString("FailedToFilterAndSearch", resourceCulture);
            }
        }
        
        internal static string FailedToFilterSourceTables {
            get {
                return ResourceManager.GetString("FailedToFilterSourceTables", resourceCulture);
            }
        }
        
        internal static string FailedToImportScriptDataFunction {
            get {
                return ResourceManager.GetString("FailedToImportScriptDataFunction", resourceCulture);
            }
        }
        
        internal static string FailedToRemoveFromSelection {
            get {
                return ResourceManager.GetString("FailedToRemoveFromSelection", resourceCulture);
            }
        }
        
        internal static string FailedToSearch {
            get {
                return ResourceManager.GetString("FailedToSearch", resourceCulture);
            }
        }
        
        internal static string FailedToSynchronize_Error {
            get {
                return ResourceManager.GetString("FailedToSynchronize_Error", resourceCulture);
            }
        }
        
        internal static string FeatureLayerGeocodingPropertyPage_OnUpdateControls_Current {
            get {
                return ResourceManager.GetString("FeatureLayerGeocodingPropertyPage_OnUpdateControls_Current", resourceCulture);
            }
        }
        
        internal static string FeatureLayerGeocodingPropertyPage_OnUpdateControls_NotLoaded {
            get {
                return ResourceManager.GetString("FeatureLayerGeocodingPropertyPage_OnUpdateControls_NotLoaded", resourceCulture);
            }
        }
        
        internal static string FeatureLayerPreferenceDialogLibraryBrowserTitle {
            get {
                return ResourceManager.GetString("FeatureLayerPreferenceDialogLibraryBrowserTitle", resourceCulture);
            }
        }
        
        internal static string FeatureLayerPreferenceDialogNoLibraryItemChosen {
            get {
                return ResourceManager.GetString("FeatureLayerPreferenceDialogNoLibraryItemChosen", resourceCulture);
            }
        }
        
        internal static string FileOpenFailed {
            get {
                return ResourceManager.GetString("FileOpenFailed", resourceCulture);
            }
        }
        
        internal static string FileOpenTextTitle {
            get {
                return ResourceManager.GetString("FileOpenTextTitle", resourceCulture);
            }
        }
        
        internal static string FileReadOnlyText {
            get {
                return ResourceManager.GetString("FileReadOnlyText", resourceCulture);
            }
        }
        
        internal static string FileSaveAsTitle {
            get {
                return ResourceManager.GetString("FileSaveAsTitle", resourceCulture);
            }
        }
        
        internal static string FileSaveCopyTitle {
            get {
                return ResourceManager.GetString("FileSaveCopyTitle", resourceCulture);
            }
        }
        
        internal static string FileSize_Bytes {
            get {
                return ResourceManager.GetString("FileSize_Bytes", resourceCulture);
            }
        }
        
        internal static string FileSize_Gigabytes {
            get {
                return ResourceManager.GetString("FileSize_Gigabytes", resourceCulture);
            }
        }
        
        internal static string FileSize_Kilobytes {
            get {
                return ResourceManager.GetString("FileSize_Kilobytes", resourceCulture);
            }
        }
        
        internal static string FileSize_Megabytes {
            get {
                return ResourceManager.GetString("FileSize_Megabytes", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_ColorSchemeFile {
            get {
                return ResourceManager.GetString("FileTypeDescription_ColorSchemeFile", resourceCulture);
            }
        }
        
        internal static string FileUntitledText {
            get {
                return ResourceManager.GetString("FileUntitledText", resourceCulture);
            }
        }
        
        internal static string FilterControl_ContextMenu_DeleteFilter {
            get {
                return ResourceManager.GetString("FilterControl_ContextMenu_DeleteFilter", resourceCulture);
            }
        }
        
        internal static string FilterControl_ContextMenu_DeleteFilters {
            get {
                return ResourceManager.GetString("FilterControl_ContextMenu_DeleteFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FilterControl_FilterHierarchyCollapse {
            get {
                object obj = ResourceManager.GetObject("FilterControl_FilterHierarchyCollapse", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FilterControl_FilterHierarchyExpand {
            get {
                object obj = ResourceManager.GetObject("FilterControl_FilterHierarchyExpand", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string FilterControlContextMenuApplyFilterOrganization {
            get {
                return ResourceManager.GetString("FilterControlContextMenuApplyFilterOrganization", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuAscending {
            get {
                return ResourceManager.GetString("FilterControlContextMenuAscending", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuCopy {
            get {
                return ResourceManager.GetString("FilterControlContextMenuCopy", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuCopyFilters {
            get {
                return ResourceManager.GetString("FilterControlContextMenuCopyFilters", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuDescending {
            get {
                return ResourceManager.GetString("FilterControlContextMenuDescending", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuDeselectAllValues {
            get {
                return ResourceManager.GetString("FilterControlContextMenuDeselectAllValues", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuEditCalculatedColumn {
            get {
                return ResourceManager.GetString("FilterControlContextMenuEditCalculatedColumn", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuEditHierarchy {
            get {
                return ResourceManager.GetString("FilterControlContextMenuEditHierarchy", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuFilteringSchemeProperties {
            get {
                return ResourceManager.GetString("FilterControlContextMenuFilteringSchemeProperties", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuFilterType {
            get {
                return ResourceManager.GetString("FilterControlContextMenuFilterType", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuFormatValues {
            get {
                return ResourceManager.GetString("FilterControlContextMenuFormatValues", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuHideFilter {
            get {
                return ResourceManager.GetString("FilterControlContextMenuHideFilter", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuHideFilters {
            get {
                return ResourceManager.GetString("FilterControlContextMenuHideFilters", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuHierarhyFilterDeselectAllValues {
            get {
                return ResourceManager.GetString("FilterControlContextMenuHierarhyFilterDeselectAllValues", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuHierarhyFilterDeselectOtherValues {
            get {
                return ResourceManager.GetString("FilterControlContextMenuHierarhyFilterDeselectOtherValues", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuHierarhyFilterSearchResult {
            get {
                return ResourceManager.GetString("FilterControlContextMenuHierarhyFilterSearchResult", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuHierarhyFilterSearchResultDeselect {
            get {
                return ResourceManager.GetString("FilterControlContextMenuHierarhyFilterSearchResultDeselect", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuHierarhyFilterSearchResultDeselectOthers {
            get {
                return ResourceManager.GetString("FilterControlContextMenuHierarhyFilterSearchResultDeselectOthers", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuHierarhyFilterSearchResultSelect {
            get {
                return ResourceManager.GetString("FilterControlContextMenuHierarhyFilterSearchResultSelect", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuHierarhyFilterSearchResultSelectOthers {
            get {
                return ResourceManager.GetString("FilterControlContextMenuHierarhyFilterSearchResultSelectOthers", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuHierarhyFilterSelectAllValues {
            get {
                return ResourceManager.GetString("FilterControlContextMenuHierarhyFilterSelectAllValues", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuInsertHierarchy {
            get {
                return ResourceManager.GetString("FilterControlContextMenuInsertHierarchy", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuListBoxFilterHideCheckBoxes {
            get {
                return ResourceManager.GetString("FilterControlContextMenuListBoxFilterHideCheckBoxes", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuListBoxFilterShowCheckBoxes {
            get {
                return ResourceManager.GetString("FilterControlContextMenuListBoxFilterShowCheckBoxes", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuMoveToGroup {
            get {
                return ResourceManager.GetString("FilterControlContextMenuMoveToGroup", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuNewGroup {
            get {
                return ResourceManager.GetString("FilterControlContextMenuNewGroup", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuNoGroup {
            get {
                return ResourceManager.GetString("FilterControlContextMenuNoGroup", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuOrganizeFilters {
            get {
                return ResourceManager.GetString("FilterControlContextMenuOrganizeFilters", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuRename {
            get {
                return ResourceManager.GetString("FilterControlContextMenuRename", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuResetAllFilters {
            get {
                return ResourceManager.GetString("FilterControlContextMenuResetAllFilters", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuResetFilter {
            get {
                return ResourceManager.GetString("FilterControlContextMenuResetFilter", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuResetFilters {
            get {
                return ResourceManager.GetString("FilterControlContextMenuResetFilters", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuShowAll {
            get {
                return ResourceManager.GetString("FilterControlContextMenuShowAll", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuShowNone {
            get {
                return ResourceManager.GetString("FilterControlContextMenuShowNone", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuSortFilters {
            get {
                return ResourceManager.GetString("FilterControlContextMenuSortFilters", resourceCulture);
            }
        }
        
        internal static string FilterControlContextMenuSortFiltersAndGroups {
            get {
                return ResourceManager.GetString("FilterControlContextMenuSortFiltersAndGroups", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FilterElement {
            get {
                object obj = ResourceManager.GetObject("FilterElement", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string FilterElementDisplayName {
            get {
                return ResourceManager.GetString("FilterElementDisplayName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FilterFilterImage {
            get {
                object obj = ResourceManager.GetObject("FilterFilterImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FilterFolderImage {
            get {
                object obj = ResourceManager.GetObject("FilterFolderImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string FilteringDialogTitleAdd {
            get {
                return ResourceManager.GetString("FilteringDialogTitleAdd", resourceCulture);
            }
        }
        
        internal static string FilteringDialogTitleEditFormat {
            get {
                return ResourceManager.GetString("FilteringDialogTitleEditFormat", resourceCulture);
            }
        }
        
        internal static string FilteringTitleBasic {
            get {
                return ResourceManager.GetString("FilteringTitleBasic", resourceCulture);
            }
        }
        
        internal static string FilterPanelControllerManageFilteringSchemes {
            get {
                return ResourceManager.GetString("FilterPanelControllerManageFilteringSchemes", resourceCulture);
            }
        }
        
        internal static string FilterPanelControllerNewFilteringScheme {
            get {
                return ResourceManager.GetString("FilterPanelControllerNewFilteringScheme", resourceCulture);
            }
        }
        
        internal static string FilterPanelGroupHeaderContextMenu_HideGroup {
            get {
                return ResourceManager.GetString("FilterPanelGroupHeaderContextMenu_HideGroup", resourceCulture);
            }
        }
        
        internal static string FilterPanelGroupHeaderContextMenu_InsertHierarchy {
            get {
                return ResourceManager.GetString("FilterPanelGroupHeaderContextMenu_InsertHierarchy", resourceCulture);
            }
        }
        
        internal static string FilterPanelGroupHeaderContextMenu_RenameGroup {
            get {
                return ResourceManager.GetString("FilterPanelGroupHeaderContextMenu_RenameGroup", resourceCulture);
            }
        }
        
        internal static string FilterPanelGroupHeaderContextMenu_ResetAllFilters {
            get {
                return ResourceManager.GetString("FilterPanelGroupHeaderContextMenu_ResetAllFilters", resourceCulture);
            }
        }
        
        internal static string FilterPanelGroupHeaderContextMenu_ResetFiltersInGroup {
            get {
                return ResourceManager.GetString("FilterPanelGroupHeaderContextMenu_ResetFiltersInGroup", resourceCulture);
            }
        }
        
        internal static string FilterPanelGroupHeaderContextMenu_SortFiltersInGroup {
            get {
                return ResourceManager.GetString("FilterPanelGroupHeaderContextMenu_SortFiltersInGroup", resourceCulture);
            }
        }
        
        internal static string FilterPanelHeaderContextMenuChangingFilteringScheme {
            get {
                return ResourceManager.GetString("FilterPanelHeaderContextMenuChangingFilteringScheme", resourceCulture);
            }
        }
        
        internal static string FilterPanelHeaderContextMenuShowFilteringSchemeMenu {
            get {
                return ResourceManager.GetString("FilterPanelHeaderContextMenuShowFilteringSchemeMenu", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FilterPanelImage {
            get {
                object obj = ResourceManager.GetObject("FilterPanelImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string FilterPanelRelationsMenu_ManageRelations {
            get {
                return ResourceManager.GetString("FilterPanelRelationsMenu_ManageRelations", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FilterPanelTableCollapse {
            get {
                object obj = ResourceManager.GetObject("FilterPanelTableCollapse", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FilterPanelTableExpand {
            get {
                object obj = ResourceManager.GetObject("FilterPanelTableExpand", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string FilterPanelTableGroupMenu_ApplyFilterOrganization {
            get {
                return ResourceManager.GetString("FilterPanelTableGroupMenu_ApplyFilterOrganization", resourceCulture);
            }
        }
        
        internal static string FilterPanelTableGroupMenu_Ascending {
            get {
                return ResourceManager.GetString("FilterPanelTableGroupMenu_Ascending", resourceCulture);
            }
        }
        
        internal static string FilterPanelTableGroupMenu_Descending {
            get {
                return ResourceManager.GetString("FilterPanelTableGroupMenu_Descending", resourceCulture);
            }
        }
        
        internal static string FilterPanelTableGroupMenu_FilteringSchemeProperties {
            get {
                return ResourceManager.GetString("FilterPanelTableGroupMenu_FilteringSchemeProperties", resourceCulture);
            }
        }
        
        internal static string FilterPanelTableGroupMenu_HideDataTable {
            get {
                return ResourceManager.GetString("FilterPanelTableGroupMenu_HideDataTable", resourceCulture);
            }
        }
        
        internal static string FilterPanelTableGroupMenu_OrganizeFilters {
            get {
                return ResourceManager.GetString("FilterPanelTableGroupMenu_OrganizeFilters", resourceCulture);
            }
        }
        
        internal static string FilterPanelTableGroupMenu_ResetAllFilters {
            get {
                return ResourceManager.GetString("FilterPanelTableGroupMenu_ResetAllFilters", resourceCulture);
            }
        }
        
        internal static string FilterPanelTableGroupMenu_ResetFiltersForDataTable {
            get {
                return ResourceManager.GetString("FilterPanelTableGroupMenu_ResetFiltersForDataTable", resourceCulture);
            }
        }
        
        internal static string FilterPanelTableGroupMenu_SortFiltersAndGroups {
            get {
                return ResourceManager.GetString("FilterPanelTableGroupMenu_SortFiltersAndGroups", resourceCulture);
            }
        }
        
        internal static string FilterScaleLog10 {
            get {
                return ResourceManager.GetString("FilterScaleLog10", resourceCulture);
            }
        }
        
        internal static string FilterScaleUnchanged {
            get {
                return ResourceManager.GetString("FilterScaleUnchanged", resourceCulture);
            }
        }
        
        internal static string FilterSettingsBookmarkPromptTitle {
            get {
                return ResourceManager.GetString("FilterSettingsBookmarkPromptTitle", resourceCulture);
            }
        }
        
        internal static string FindReferencesNoResult {
            get {
                return ResourceManager.GetString("FindReferencesNoResult", resourceCulture);
            }
        }
        
        internal static string FindResultsDisplayName {
            get {
                return ResourceManager.GetString("FindResultsDisplayName", resourceCulture);
            }
        }
        
        internal static string FixedColorAllOtherValues {
            get {
                return ResourceManager.GetString("FixedColorAllOtherValues", resourceCulture);
            }
        }
        
        internal static string FixedColorAllValues {
            get {
                return ResourceManager.GetString("FixedColorAllValues", resourceCulture);
            }
        }
        
        internal static string FixedColorEmptyValues {
            get {
                return ResourceManager.GetString("FixedColorEmptyValues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FolderDatasource {
            get {
                object obj = ResourceManager.GetObject("FolderDatasource", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap FolderDB {
            get {
                object obj = ResourceManager.GetObject("FolderDB", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
