// Resource entries read by the code that no piece of Resources held; their values are in Resources.resx.
namespace Elteno.Dxp.Forms.Properties {
    internal partial class Resources {

        internal static System.Drawing.Bitmap Plus {
            get {
                object obj = ResourceManager.GetObject("Plus", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string PaginationControl_TotalPagesLabel {
            get {
                return ResourceManager.GetString("PaginationControl_TotalPagesLabel", resourceCulture);
            }
        }

        internal static string CrashDumpNoDocumentLoaded {
            get {
                return ResourceManager.GetString("CrashDumpNoDocumentLoaded", resourceCulture);
            }
        }

        internal static string CrashDumpDialogFileFilter {
            get {
                return ResourceManager.GetString("CrashDumpDialogFileFilter", resourceCulture);
            }
        }

        internal static string CrashDumpFailedToCreateCrashDump {
            get {
                return ResourceManager.GetString("CrashDumpFailedToCreateCrashDump", resourceCulture);
            }
        }

        internal static string CrashDumpSucceededToCreateCrashDump {
            get {
                return ResourceManager.GetString("CrashDumpSucceededToCreateCrashDump", resourceCulture);
            }
        }

        internal static string ColonWithoutSpaceStringForDisplay {
            get {
                return ResourceManager.GetString("ColonWithoutSpaceStringForDisplay", resourceCulture);
            }
        }

        internal static string ColonWithSpaceStringForDisplay {
            get {
                return ResourceManager.GetString("ColonWithSpaceStringForDisplay", resourceCulture);
            }
        }

        internal static string OpenFailureDataSourceFromInformationLink {
            get {
                return ResourceManager.GetString("OpenFailureDataSourceFromInformationLink", resourceCulture);
            }
        }

        internal static string OverWriteConcurrentSave {
            get {
                return ResourceManager.GetString("OverWriteConcurrentSave", resourceCulture);
            }
        }

        internal static string PathColumnHeader {
            get {
                return ResourceManager.GetString("PathColumnHeader", resourceCulture);
            }
        }

        internal static string CouldNotOpenLink {
            get {
                return ResourceManager.GetString("CouldNotOpenLink", resourceCulture);
            }
        }

        internal static string PermissionsDialogLabelText {
            get {
                return ResourceManager.GetString("PermissionsDialogLabelText", resourceCulture);
            }
        }

        internal static string CoordinateSystemPreferenceDialogSearchPlaceholder {
            get {
                return ResourceManager.GetString("CoordinateSystemPreferenceDialogSearchPlaceholder", resourceCulture);
            }
        }

        internal static string CoordinateSystemPreferenceDialogTreeNodeTagMapChartAndLayerDefault {
            get {
                return ResourceManager.GetString("CoordinateSystemPreferenceDialogTreeNodeTagMapChartAndLayerDefault", resourceCulture);
            }
        }

        internal static string CoordinateSystemPreferenceDialogTreeNodeTagMapChartDefault {
            get {
                return ResourceManager.GetString("CoordinateSystemPreferenceDialogTreeNodeTagMapChartDefault", resourceCulture);
            }
        }

        internal static string CoordinateSystemPreferenceDialogTreeNodeTagLayerDefault {
            get {
                return ResourceManager.GetString("CoordinateSystemPreferenceDialogTreeNodeTagLayerDefault", resourceCulture);
            }
        }

        internal static string OtherLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("OtherLabelsFontSettingsName", resourceCulture);
            }
        }

        internal static string CrossTableTextsFontSettingsName {
            get {
                return ResourceManager.GetString("CrossTableTextsFontSettingsName", resourceCulture);
            }
        }

        internal static string CrossTableHeadersFontSettingsName {
            get {
                return ResourceManager.GetString("CrossTableHeadersFontSettingsName", resourceCulture);
            }
        }

        internal static string CrossTableTotalsFontSettingsName {
            get {
                return ResourceManager.GetString("CrossTableTotalsFontSettingsName", resourceCulture);
            }
        }

        internal static string CompatibilityPreferencesName {
            get {
                return ResourceManager.GetString("CompatibilityPreferencesName", resourceCulture);
            }
        }

        internal static string PlotContextMenuExport {
            get {
                return ResourceManager.GetString("PlotContextMenuExport", resourceCulture);
            }
        }

        internal static string PlotContextMenuShare {
            get {
                return ResourceManager.GetString("PlotContextMenuShare", resourceCulture);
            }
        }

        internal static string PlotContextMenuCopy {
            get {
                return ResourceManager.GetString("PlotContextMenuCopy", resourceCulture);
            }
        }

        internal static string CopyVisualization {
            get {
                return ResourceManager.GetString("CopyVisualization", resourceCulture);
            }
        }

        internal static string CopyVisualizationImage {
            get {
                return ResourceManager.GetString("CopyVisualizationImage", resourceCulture);
            }
        }

        internal static string PlotContextMenuProperties {
            get {
                return ResourceManager.GetString("PlotContextMenuProperties", resourceCulture);
            }
        }

        internal static string PlotContextMenuSwitchVisualization {
            get {
                return ResourceManager.GetString("PlotContextMenuSwitchVisualization", resourceCulture);
            }
        }

        internal static string PlotContextMenuAddComment {
            get {
                return ResourceManager.GetString("PlotContextMenuAddComment", resourceCulture);
            }
        }

        internal static string ContextMenu_AnalyzeMarkedData {
            get {
                return ResourceManager.GetString("ContextMenu_AnalyzeMarkedData", resourceCulture);
            }
        }

        internal static string PlotContextMenuDetailsVisualization {
            get {
                return ResourceManager.GetString("PlotContextMenuDetailsVisualization", resourceCulture);
            }
        }

        internal static string PlotContextMenuClose {
            get {
                return ResourceManager.GetString("PlotContextMenuClose", resourceCulture);
            }
        }

        internal static string PlotContextMenuVisualizationFeatures {
            get {
                return ResourceManager.GetString("PlotContextMenuVisualizationFeatures", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Copy {
            get {
                object obj = ResourceManager.GetObject("Copy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Paste {
            get {
                object obj = ResourceManager.GetObject("Paste", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string OpenFailureDataSource {
            get {
                return ResourceManager.GetString("OpenFailureDataSource", resourceCulture);
            }
        }

        internal static string OpenFailureDataConnection {
            get {
                return ResourceManager.GetString("OpenFailureDataConnection", resourceCulture);
            }
        }

        internal static string CouldNotCreateAdapterDialogErrorTitle {
            get {
                return ResourceManager.GetString("CouldNotCreateAdapterDialogErrorTitle", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_AllowedImportModesAll {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_AllowedImportModesAll", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_AllowedImportModesImport {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_AllowedImportModesImport", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_AllowedImportModesInDatabase {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_AllowedImportModesInDatabase", resourceCulture);
            }
        }

        internal static string ParsingMetadataFailed {
            get {
                return ResourceManager.GetString("ParsingMetadataFailed", resourceCulture);
            }
        }

        internal static string OkClickFailed {
            get {
                return ResourceManager.GetString("OkClickFailed", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_Defined {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_Defined", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_Default {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_Default", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_Filtered {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_Filtered", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_NoSelection {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_NoSelection", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_NoSettings {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_NoSettings", resourceCulture);
            }
        }

        internal static string CubeLimitDataMissingParameterValues {
            get {
                return ResourceManager.GetString("CubeLimitDataMissingParameterValues", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_AllowedImportModes {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_AllowedImportModes", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_ImportModeNotAllowed {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_ImportModeNotAllowed", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_Expand {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_Expand", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_Collapse {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_Collapse", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_ExpandAll {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_ExpandAll", resourceCulture);
            }
        }

        internal static string CubeVirtualJoinViewsDialog_CollapseAll {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_CollapseAll", resourceCulture);
            }
        }

        internal static string CubeEstimateSizeMissingParameterValues {
            get {
                return ResourceManager.GetString("CubeEstimateSizeMissingParameterValues", resourceCulture);
            }
        }

        internal static string ConfirmDeleteRelation {
            get {
                return ResourceManager.GetString("ConfirmDeleteRelation", resourceCulture);
            }
        }

        internal static string ColumnNameIsRequired {
            get {
                return ResourceManager.GetString("ColumnNameIsRequired", resourceCulture);
            }
        }

        internal static string ColumnNameInvalid {
            get {
                return ResourceManager.GetString("ColumnNameInvalid", resourceCulture);
            }
        }

        internal static string ContentType_Invalid {
            get {
                return ResourceManager.GetString("ContentType_Invalid", resourceCulture);
            }
        }

        internal static string ParameterValueControl_Title {
            get {
                return ResourceManager.GetString("ParameterValueControl_Title", resourceCulture);
            }
        }

        internal static string ParameterValueControl_DialogTitle {
            get {
                return ResourceManager.GetString("ParameterValueControl_DialogTitle", resourceCulture);
            }
        }

        internal static string CreateHierarchyProgressTitle {
            get {
                return ResourceManager.GetString("CreateHierarchyProgressTitle", resourceCulture);
            }
        }

        internal static string CreateHierarchyProgressDescription {
            get {
                return ResourceManager.GetString("CreateHierarchyProgressDescription", resourceCulture);
            }
        }

        internal static string ColumnNameCannotBeEmpty {
            get {
                return ResourceManager.GetString("ColumnNameCannotBeEmpty", resourceCulture);
            }
        }

        internal static string ColumnNameAlreadyExists {
            get {
                return ResourceManager.GetString("ColumnNameAlreadyExists", resourceCulture);
            }
        }

        internal static string PostAggregationExpressionsAreNotSupported {
            get {
                return ResourceManager.GetString("PostAggregationExpressionsAreNotSupported", resourceCulture);
            }
        }

        internal static string ColumnNameCannotBeEmptyForExistingColumn {
            get {
                return ResourceManager.GetString("ColumnNameCannotBeEmptyForExistingColumn", resourceCulture);
            }
        }

        internal static string ColumnNameTooLong {
            get {
                return ResourceManager.GetString("ColumnNameTooLong", resourceCulture);
            }
        }

        internal static string ColumnExpressionCannotBeEmpty {
            get {
                return ResourceManager.GetString("ColumnExpressionCannotBeEmpty", resourceCulture);
            }
        }

        internal static string ColumnExpressionIncorrectName {
            get {
                return ResourceManager.GetString("ColumnExpressionIncorrectName", resourceCulture);
            }
        }

        internal static string ColumnSampleExternalData {
            get {
                return ResourceManager.GetString("ColumnSampleExternalData", resourceCulture);
            }
        }

        internal static string ColumnsOutputAdaptNodeItem {
            get {
                return ResourceManager.GetString("ColumnsOutputAdaptNodeItem", resourceCulture);
            }
        }

        internal static string OfflineStatusLabel {
            get {
                return ResourceManager.GetString("OfflineStatusLabel", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Open {
            get {
                object obj = ResourceManager.GetObject("Open", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ParameterTypeValue_Column {
            get {
                return ResourceManager.GetString("ParameterTypeValue_Column", resourceCulture);
            }
        }

        internal static string ParameterTypeValue_Table {
            get {
                return ResourceManager.GetString("ParameterTypeValue_Table", resourceCulture);
            }
        }

        internal static string ParameterTypeValue_Value {
            get {
                return ResourceManager.GetString("ParameterTypeValue_Value", resourceCulture);
            }
        }

        internal static string CouldNotLoginToServer {
            get {
                return ResourceManager.GetString("CouldNotLoginToServer", resourceCulture);
            }
        }

        internal static string CommentRowCaption {
            get {
                return ResourceManager.GetString("CommentRowCaption", resourceCulture);
            }
        }

        internal static string CouldNotLoadWorksheet {
            get {
                return ResourceManager.GetString("CouldNotLoadWorksheet", resourceCulture);
            }
        }

        internal static string CouldNotParseValue {
            get {
                return ResourceManager.GetString("CouldNotParseValue", resourceCulture);
            }
        }

        internal static string Clipboard_UnableToPerformPaste {
            get {
                return ResourceManager.GetString("Clipboard_UnableToPerformPaste", resourceCulture);
            }
        }

        internal static string Clipboard_STDFfromNonUnicodeSource {
            get {
                return ResourceManager.GetString("Clipboard_STDFfromNonUnicodeSource", resourceCulture);
            }
        }

        internal static string ColumnElementDisplayName {
            get {
                return ResourceManager.GetString("ColumnElementDisplayName", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap ColumnBoolean {
            get {
                object obj = ResourceManager.GetObject("ColumnBoolean", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColumnString {
            get {
                object obj = ResourceManager.GetObject("ColumnString", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColumnInteger {
            get {
                object obj = ResourceManager.GetObject("ColumnInteger", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColumnReal {
            get {
                object obj = ResourceManager.GetObject("ColumnReal", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColumnDate {
            get {
                object obj = ResourceManager.GetObject("ColumnDate", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColumnTime {
            get {
                object obj = ResourceManager.GetObject("ColumnTime", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColumnDateTime {
            get {
                object obj = ResourceManager.GetObject("ColumnDateTime", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColumnClob {
            get {
                object obj = ResourceManager.GetObject("ColumnClob", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColumnBlob {
            get {
                object obj = ResourceManager.GetObject("ColumnBlob", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColumnUnknown {
            get {
                object obj = ResourceManager.GetObject("ColumnUnknown", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string CreateTableAliasTitle {
            get {
                return ResourceManager.GetString("CreateTableAliasTitle", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap PivotOther {
            get {
                object obj = ResourceManager.GetObject("PivotOther", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PivotValues {
            get {
                object obj = ResourceManager.GetObject("PivotValues", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PivotCategory {
            get {
                object obj = ResourceManager.GetObject("PivotCategory", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PivotIdentity {
            get {
                object obj = ResourceManager.GetObject("PivotIdentity", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string CalculatedColumnName {
            get {
                return ResourceManager.GetString("CalculatedColumnName", resourceCulture);
            }
        }

        internal static string ColumnNameLabel {
            get {
                return ResourceManager.GetString("ColumnNameLabel", resourceCulture);
            }
        }

        internal static string ColumnExpressionSampleValueInvalid {
            get {
                return ResourceManager.GetString("ColumnExpressionSampleValueInvalid", resourceCulture);
            }
        }

        internal static string OnDemandInputRangeFromColumn {
            get {
                return ResourceManager.GetString("OnDemandInputRangeFromColumn", resourceCulture);
            }
        }

        internal static string OnDemandInputValuesFromColumn {
            get {
                return ResourceManager.GetString("OnDemandInputValuesFromColumn", resourceCulture);
            }
        }

        internal static string OnDemandNoColumnSelectedError {
            get {
                return ResourceManager.GetString("OnDemandNoColumnSelectedError", resourceCulture);
            }
        }

        internal static string OnDemandSettingsColumnType {
            get {
                return ResourceManager.GetString("OnDemandSettingsColumnType", resourceCulture);
            }
        }

        internal static string OnDemandSettingsColumnDataType {
            get {
                return ResourceManager.GetString("OnDemandSettingsColumnDataType", resourceCulture);
            }
        }

        internal static string OnDemandSettingsColumnRequired {
            get {
                return ResourceManager.GetString("OnDemandSettingsColumnRequired", resourceCulture);
            }
        }

        internal static string OnDemandSettingsColumnInput {
            get {
                return ResourceManager.GetString("OnDemandSettingsColumnInput", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap OnDemandRequiredParameterYes {
            get {
                object obj = ResourceManager.GetObject("OnDemandRequiredParameterYes", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string OnDemandRangeFilterLowerBoundFormat {
            get {
                return ResourceManager.GetString("OnDemandRangeFilterLowerBoundFormat", resourceCulture);
            }
        }

        internal static string OnDemandRangeFilterFormat {
            get {
                return ResourceManager.GetString("OnDemandRangeFilterFormat", resourceCulture);
            }
        }

        internal static string OnDemandRangeFilterUpperBoundFormat {
            get {
                return ResourceManager.GetString("OnDemandRangeFilterUpperBoundFormat", resourceCulture);
            }
        }

        internal static string OnDemandNamedParameterName {
            get {
                return ResourceManager.GetString("OnDemandNamedParameterName", resourceCulture);
            }
        }

        internal static string OnDemandColumnFilterName {
            get {
                return ResourceManager.GetString("OnDemandColumnFilterName", resourceCulture);
            }
        }

        internal static string OnDemandProcedureParameterName {
            get {
                return ResourceManager.GetString("OnDemandProcedureParameterName", resourceCulture);
            }
        }

        internal static string OnDemandSettingsControl_UndefinedNotSupported {
            get {
                return ResourceManager.GetString("OnDemandSettingsControl_UndefinedNotSupported", resourceCulture);
            }
        }

        internal static string OnDemandValueNoConstraints {
            get {
                return ResourceManager.GetString("OnDemandValueNoConstraints", resourceCulture);
            }
        }

        internal static string OnDemandLoadingColumnValuesProgressTitle {
            get {
                return ResourceManager.GetString("OnDemandLoadingColumnValuesProgressTitle", resourceCulture);
            }
        }

        internal static string OnDemandLoadingColumnValuesProgressText {
            get {
                return ResourceManager.GetString("OnDemandLoadingColumnValuesProgressText", resourceCulture);
            }
        }

        internal static string OnDemandDefineInput {
            get {
                return ResourceManager.GetString("OnDemandDefineInput", resourceCulture);
            }
        }

        internal static string OnDemandFailedToLoadColumnValues {
            get {
                return ResourceManager.GetString("OnDemandFailedToLoadColumnValues", resourceCulture);
            }
        }

        internal static string Clipboard_UnauthorizedFailure {
            get {
                return ResourceManager.GetString("Clipboard_UnauthorizedFailure", resourceCulture);
            }
        }

        internal static string OtherData_CouldNotPasteTitle {
            get {
                return ResourceManager.GetString("OtherData_CouldNotPasteTitle", resourceCulture);
            }
        }

        internal static string OtherData_NothingToPasteDescription {
            get {
                return ResourceManager.GetString("OtherData_NothingToPasteDescription", resourceCulture);
            }
        }

        internal static string PastePageOrVisualProgressTitle {
            get {
                return ResourceManager.GetString("PastePageOrVisualProgressTitle", resourceCulture);
            }
        }

        internal static string PastePageOrVisualProgressDescription {
            get {
                return ResourceManager.GetString("PastePageOrVisualProgressDescription", resourceCulture);
            }
        }

        internal static string PredictiveEvaluateAnalyticDialog_Title {
            get {
                return ResourceManager.GetString("PredictiveEvaluateAnalyticDialog_Title", resourceCulture);
            }
        }

        internal static string PredictiveEvaluateAnalyticDialog_PredictorColumn_SelectColumn {
            get {
                return ResourceManager.GetString("PredictiveEvaluateAnalyticDialog_PredictorColumn_SelectColumn", resourceCulture);
            }
        }

        internal static string PredictiveEvaluateAnalyticDialog_DataTable_ComboBox_ValidationError_Empty {
            get {
                return ResourceManager.GetString("PredictiveEvaluateAnalyticDialog_DataTable_ComboBox_ValidationError_Empty", resourceCulture);
            }
        }

        internal static string PredictiveEvaluateAnalyticDialog_ResponseColumn_ComboBox_ValidationError_Empty {
            get {
                return ResourceManager.GetString("PredictiveEvaluateAnalyticDialog_ResponseColumn_ComboBox_ValidationError_Empty", resourceCulture);
            }
        }

        internal static string PredictiveEvaluateAnalyticDialog_PredictorColumnList_ValidationError_Invalid {
            get {
                return ResourceManager.GetString("PredictiveEvaluateAnalyticDialog_PredictorColumnList_ValidationError_Invalid", resourceCulture);
            }
        }

        internal static string PredictiveEvaluateAnalyticDialog_ResponseColumn_SelectColumn {
            get {
                return ResourceManager.GetString("PredictiveEvaluateAnalyticDialog_ResponseColumn_SelectColumn", resourceCulture);
            }
        }

        internal static string PredictiveModelingDialog_AddPredictorToFormula_Dialog_TransformOnStringColumn_Message {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_AddPredictorToFormula_Dialog_TransformOnStringColumn_Message", resourceCulture);
            }
        }

        internal static string PredictiveModelingDialog_AddPredictorToFormula_Dialog_TransformOnStringColumn_Title {
            get {
                return ResourceManager.GetString("PredictiveModelingDialog_AddPredictorToFormula_Dialog_TransformOnStringColumn_Title", resourceCulture);
            }
        }

        internal static string ColumnRelationDialogTitleAdd {
            get {
                return ResourceManager.GetString("ColumnRelationDialogTitleAdd", resourceCulture);
            }
        }

        internal static string ColumnRelationDialogDifferentDataTypes {
            get {
                return ResourceManager.GetString("ColumnRelationDialogDifferentDataTypes", resourceCulture);
            }
        }

        internal static string ColumnRelationDialog_PreviewLeftColumnName {
            get {
                return ResourceManager.GetString("ColumnRelationDialog_PreviewLeftColumnName", resourceCulture);
            }
        }

        internal static string ColumnRelationDialog_PreviewRightColumnName {
            get {
                return ResourceManager.GetString("ColumnRelationDialog_PreviewRightColumnName", resourceCulture);
            }
        }

        internal static string ColumnRelationDialog_PreviewFirst100ResultsTitle {
            get {
                return ResourceManager.GetString("ColumnRelationDialog_PreviewFirst100ResultsTitle", resourceCulture);
            }
        }

        internal static string ComparisonMethod_Linear {
            get {
                return ResourceManager.GetString("ComparisonMethod_Linear", resourceCulture);
            }
        }

        internal static string ComparisonMethod_LinearWithInterceptAndSlope {
            get {
                return ResourceManager.GetString("ComparisonMethod_LinearWithInterceptAndSlope", resourceCulture);
            }
        }

        internal static string ComparisonMethod_Spearman {
            get {
                return ResourceManager.GetString("ComparisonMethod_Spearman", resourceCulture);
            }
        }

        internal static string ComparisonMethod_Avova {
            get {
                return ResourceManager.GetString("ComparisonMethod_Avova", resourceCulture);
            }
        }

        internal static string ComparisonMethod_KruskalWallis {
            get {
                return ResourceManager.GetString("ComparisonMethod_KruskalWallis", resourceCulture);
            }
        }

        internal static string ComparisonMethod_ChiSquare {
            get {
                return ResourceManager.GetString("ComparisonMethod_ChiSquare", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap PivotDataCategory {
            get {
                object obj = ResourceManager.GetObject("PivotDataCategory", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PivotDataIdentity {
            get {
                object obj = ResourceManager.GetObject("PivotDataIdentity", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PivotDataValues {
            get {
                object obj = ResourceManager.GetObject("PivotDataValues", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PivotDataTransfer {
            get {
                object obj = ResourceManager.GetObject("PivotDataTransfer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string PivotResultNamingExpression {
            get {
                return ResourceManager.GetString("PivotResultNamingExpression", resourceCulture);
            }
        }

        internal static string NotLoggedInDataSourceTabError {
            get {
                return ResourceManager.GetString("NotLoggedInDataSourceTabError", resourceCulture);
            }
        }

        internal static string ColumnPropertyEditDialog_EditTitle {
            get {
                return ResourceManager.GetString("ColumnPropertyEditDialog_EditTitle", resourceCulture);
            }
        }

        internal static string ColumnPropertyEditDialog_AddTitle {
            get {
                return ResourceManager.GetString("ColumnPropertyEditDialog_AddTitle", resourceCulture);
            }
        }

        internal static string ColumnPropertyEditDialog_ErrorMessage2 {
            get {
                return ResourceManager.GetString("ColumnPropertyEditDialog_ErrorMessage2", resourceCulture);
            }
        }

        internal static string ColumnPropertyEditDialog_ErrorMessage3 {
            get {
                return ResourceManager.GetString("ColumnPropertyEditDialog_ErrorMessage3", resourceCulture);
            }
        }

        internal static string OnDemandRangeInput {
            get {
                return ResourceManager.GetString("OnDemandRangeInput", resourceCulture);
            }
        }

        internal static string OnDemandNoRangeError {
            get {
                return ResourceManager.GetString("OnDemandNoRangeError", resourceCulture);
            }
        }

        internal static string OnDemandMinLargerThanMaxError {
            get {
                return ResourceManager.GetString("OnDemandMinLargerThanMaxError", resourceCulture);
            }
        }

        internal static string OnDemandLimitationMarkedAndFilteredValues {
            get {
                return ResourceManager.GetString("OnDemandLimitationMarkedAndFilteredValues", resourceCulture);
            }
        }

        internal static string OnDemandLimitationMarkedValues {
            get {
                return ResourceManager.GetString("OnDemandLimitationMarkedValues", resourceCulture);
            }
        }

        internal static string OnDemandLimitationFilteredValues {
            get {
                return ResourceManager.GetString("OnDemandLimitationFilteredValues", resourceCulture);
            }
        }

        internal static string OnDemandLimitationAllValues {
            get {
                return ResourceManager.GetString("OnDemandLimitationAllValues", resourceCulture);
            }
        }

        internal static string PredictiveInsertPredictedColumnDialog_Title {
            get {
                return ResourceManager.GetString("PredictiveInsertPredictedColumnDialog_Title", resourceCulture);
            }
        }

        internal static string PredictiveInsertPredictedColumnDialog_PredictorColumn_SelectColumn {
            get {
                return ResourceManager.GetString("PredictiveInsertPredictedColumnDialog_PredictorColumn_SelectColumn", resourceCulture);
            }
        }

        internal static string PredictiveInsertPredictedColumnDialog_Model_ComboBox_ValidationError_Empty {
            get {
                return ResourceManager.GetString("PredictiveInsertPredictedColumnDialog_Model_ComboBox_ValidationError_Empty", resourceCulture);
            }
        }

        internal static string PredictiveInsertPredictedColumnDialog_DataTable_ComboBox_ValidationError_Empty {
            get {
                return ResourceManager.GetString("PredictiveInsertPredictedColumnDialog_DataTable_ComboBox_ValidationError_Empty", resourceCulture);
            }
        }

        internal static string PredictiveInsertPredictedColumnDialog_PredictorColumnList_ValidationError_Invalid {
            get {
                return ResourceManager.GetString("PredictiveInsertPredictedColumnDialog_PredictorColumnList_ValidationError_Invalid", resourceCulture);
            }
        }

        internal static string ColorValueCreationError {
            get {
                return ResourceManager.GetString("ColorValueCreationError", resourceCulture);
            }
        }

        internal static string ColorSchemePicker_ColorSchemeFromInternalVisualizationTitleTemplate {
            get {
                return ResourceManager.GetString("ColorSchemePicker_ColorSchemeFromInternalVisualizationTitleTemplate", resourceCulture);
            }
        }

        internal static string ColorSchemeOpenFromLibraryDialogTitle {
            get {
                return ResourceManager.GetString("ColorSchemeOpenFromLibraryDialogTitle", resourceCulture);
            }
        }

        internal static string ColorSchemeOpenTitle {
            get {
                return ResourceManager.GetString("ColorSchemeOpenTitle", resourceCulture);
            }
        }

        internal static string ColorSchemePickerErrorMsg1 {
            get {
                return ResourceManager.GetString("ColorSchemePickerErrorMsg1", resourceCulture);
            }
        }

        internal static string ColorSchemePickerErrorMsg2 {
            get {
                return ResourceManager.GetString("ColorSchemePickerErrorMsg2", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap ColorTemplates {
            get {
                object obj = ResourceManager.GetObject("ColorTemplates", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string OpenFailureDataSourceUnknown {
            get {
                return ResourceManager.GetString("OpenFailureDataSourceUnknown", resourceCulture);
            }
        }

        internal static string PageNotAvailable {
            get {
                return ResourceManager.GetString("PageNotAvailable", resourceCulture);
            }
        }

        internal static string PanelVisibility {
            get {
                return ResourceManager.GetString("PanelVisibility", resourceCulture);
            }
        }

        internal static string ColorCategoricalMode {
            get {
                return ResourceManager.GetString("ColorCategoricalMode", resourceCulture);
            }
        }

        internal static string ColorUniqueMode {
            get {
                return ResourceManager.GetString("ColorUniqueMode", resourceCulture);
            }
        }

        internal static string ColorGradientMode {
            get {
                return ResourceManager.GetString("ColorGradientMode", resourceCulture);
            }
        }

        internal static string ColorSolidMode {
            get {
                return ResourceManager.GetString("ColorSolidMode", resourceCulture);
            }
        }

        internal static string ColorFixedMode {
            get {
                return ResourceManager.GetString("ColorFixedMode", resourceCulture);
            }
        }

        internal static string ColorSchemeControl_SetColorOn_Background {
            get {
                return ResourceManager.GetString("ColorSchemeControl_SetColorOn_Background", resourceCulture);
            }
        }

        internal static string ColorSchemeControl_SetColorOn_Text {
            get {
                return ResourceManager.GetString("ColorSchemeControl_SetColorOn_Text", resourceCulture);
            }
        }

        internal static string ColorSchemeControlInvalidScheme {
            get {
                return ResourceManager.GetString("ColorSchemeControlInvalidScheme", resourceCulture);
            }
        }

        internal static string ColorSchemeSaveTitle {
            get {
                return ResourceManager.GetString("ColorSchemeSaveTitle", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap ColorColumn {
            get {
                object obj = ResourceManager.GetObject("ColorColumn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColorGroup {
            get {
                object obj = ResourceManager.GetObject("ColorGroup", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColorDefaultGroup {
            get {
                object obj = ResourceManager.GetObject("ColorDefaultGroup", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ColoringDetailsHeaderText {
            get {
                return ResourceManager.GetString("ColoringDetailsHeaderText", resourceCulture);
            }
        }

        internal static string ColorAddGroupingButtonMoreText {
            get {
                return ResourceManager.GetString("ColorAddGroupingButtonMoreText", resourceCulture);
            }
        }

        internal static string ColorAddGroupingButtonDummyText {
            get {
                return ResourceManager.GetString("ColorAddGroupingButtonDummyText", resourceCulture);
            }
        }

        internal static string ColorDefaultTitle {
            get {
                return ResourceManager.GetString("ColorDefaultTitle", resourceCulture);
            }
        }

        internal static string ColorMasterDetailsDialogErrorInvalidName {
            get {
                return ResourceManager.GetString("ColorMasterDetailsDialogErrorInvalidName", resourceCulture);
            }
        }

        internal static string ColorGroupingDialogError {
            get {
                return ResourceManager.GetString("ColorGroupingDialogError", resourceCulture);
            }
        }

        internal static string ColorSchemeAlreadyExist {
            get {
                return ResourceManager.GetString("ColorSchemeAlreadyExist", resourceCulture);
            }
        }

        internal static string ColoringErrorInvalidRuleType {
            get {
                return ResourceManager.GetString("ColoringErrorInvalidRuleType", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap Percent_icon {
            get {
                object obj = ResourceManager.GetObject("Percent_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap Percentile_icon {
            get {
                object obj = ResourceManager.GetObject("Percentile_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColorValuePickerText {
            get {
                object obj = ResourceManager.GetObject("ColorValuePickerText", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ColorComboBoxPickFromScreen {
            get {
                return ResourceManager.GetString("ColorComboBoxPickFromScreen", resourceCulture);
            }
        }

        internal static string ColorComboBoxMoreColors {
            get {
                return ResourceManager.GetString("ColorComboBoxMoreColors", resourceCulture);
            }
        }

        internal static string ColorPickerReset {
            get {
                return ResourceManager.GetString("ColorPickerReset", resourceCulture);
            }
        }

        internal static string ColumnNotAllowed {
            get {
                return ResourceManager.GetString("ColumnNotAllowed", resourceCulture);
            }
        }

        internal static string ColumnPropertiesNotSupported {
            get {
                return ResourceManager.GetString("ColumnPropertiesNotSupported", resourceCulture);
            }
        }

        internal static string PdfExportLeftTooltip {
            get {
                return ResourceManager.GetString("PdfExportLeftTooltip", resourceCulture);
            }
        }

        internal static string PdfExportCenterTooltip {
            get {
                return ResourceManager.GetString("PdfExportCenterTooltip", resourceCulture);
            }
        }

        internal static string PdfExportRightTooltip {
            get {
                return ResourceManager.GetString("PdfExportRightTooltip", resourceCulture);
            }
        }

        internal static string PdfExport_ExceedMaxDistinctFilterValues_InfoText {
            get {
                return ResourceManager.GetString("PdfExport_ExceedMaxDistinctFilterValues_InfoText", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialogTitle {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialogTitle", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_Rename {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_Rename", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_Delete {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_Delete", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_MoveToGroup {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_MoveToGroup", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_Sort {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_Sort", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_ShowAllInGroup {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_ShowAllInGroup", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_HideAllInGroup {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_HideAllInGroup", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_ShowAllInTable {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_ShowAllInTable", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_HideAllInTable {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_HideAllInTable", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_NoGroup {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_NoGroup", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_NewGroup {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_NewGroup", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_ShowAll {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_ShowAll", resourceCulture);
            }
        }

        internal static string OrganizeFiltersDialog_HideAll {
            get {
                return ResourceManager.GetString("OrganizeFiltersDialog_HideAll", resourceCulture);
            }
        }

        internal static string ColumnValuesLineSetSortingColumnToXValues {
            get {
                return ResourceManager.GetString("ColumnValuesLineSetSortingColumnToXValues", resourceCulture);
            }
        }

        internal static string ColumnValuesLineSetSortingColumnToNone {
            get {
                return ResourceManager.GetString("ColumnValuesLineSetSortingColumnToNone", resourceCulture);
            }
        }

        internal static string NumericalRangeSettingsControlParseError {
            get {
                return ResourceManager.GetString("NumericalRangeSettingsControlParseError", resourceCulture);
            }
        }

        internal static string NumericalRangeSettingsControlRangeNegative {
            get {
                return ResourceManager.GetString("NumericalRangeSettingsControlRangeNegative", resourceCulture);
            }
        }

        internal static string NumericalRangeSettingsControlIntervalError {
            get {
                return ResourceManager.GetString("NumericalRangeSettingsControlIntervalError", resourceCulture);
            }
        }

        internal static string NumericalRangeSettingsControlManyValuesError {
            get {
                return ResourceManager.GetString("NumericalRangeSettingsControlManyValuesError", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap CombinationChart {
            get {
                object obj = ResourceManager.GetObject("CombinationChart", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CrossTable {
            get {
                object obj = ResourceManager.GetObject("CrossTable", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ParallelCoordinatePlot {
            get {
                object obj = ResourceManager.GetObject("ParallelCoordinatePlot", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PieChart {
            get {
                object obj = ResourceManager.GetObject("PieChart", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CollaborationPanel {
            get {
                object obj = ResourceManager.GetObject("CollaborationPanel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PortfolioPanel {
            get {
                object obj = ResourceManager.GetObject("PortfolioPanel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CombinationChartBar {
            get {
                object obj = ResourceManager.GetObject("CombinationChartBar", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CombinationChartLine {
            get {
                object obj = ResourceManager.GetObject("CombinationChartLine", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CrossTableCells {
            get {
                object obj = ResourceManager.GetObject("CrossTableCells", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CrossTableVertical {
            get {
                object obj = ResourceManager.GetObject("CrossTableVertical", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap CrossTableHorizontal {
            get {
                object obj = ResourceManager.GetObject("CrossTableHorizontal", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string CrossTableTotalsPropertyPageSumOfCellValues {
            get {
                return ResourceManager.GetString("CrossTableTotalsPropertyPageSumOfCellValues", resourceCulture);
            }
        }

        internal static string CrossTableTotalsPropertyPageUnderlyingRowValues {
            get {
                return ResourceManager.GetString("CrossTableTotalsPropertyPageUnderlyingRowValues", resourceCulture);
            }
        }

        internal static string CrossTableTotalsPropertyPageGrandTotalForColumns {
            get {
                return ResourceManager.GetString("CrossTableTotalsPropertyPageGrandTotalForColumns", resourceCulture);
            }
        }

        internal static string CrossTableTotalsPropertyPageGrandTotalForRows {
            get {
                return ResourceManager.GetString("CrossTableTotalsPropertyPageGrandTotalForRows", resourceCulture);
            }
        }

        internal static string CrossTableTotalsPropertyPageSubtotalFor {
            get {
                return ResourceManager.GetString("CrossTableTotalsPropertyPageSubtotalFor", resourceCulture);
            }
        }

        internal static string PlacementForeground {
            get {
                return ResourceManager.GetString("PlacementForeground", resourceCulture);
            }
        }

        internal static string PlacementBackground {
            get {
                return ResourceManager.GetString("PlacementBackground", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap OR {
            get {
                object obj = ResourceManager.GetObject("OR", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string PositionTop {
            get {
                return ResourceManager.GetString("PositionTop", resourceCulture);
            }
        }

        internal static string PositionBottom {
            get {
                return ResourceManager.GetString("PositionBottom", resourceCulture);
            }
        }

        internal static string PositionLeft {
            get {
                return ResourceManager.GetString("PositionLeft", resourceCulture);
            }
        }

        internal static string PositionRight {
            get {
                return ResourceManager.GetString("PositionRight", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap ColorRemoveRule {
            get {
                object obj = ResourceManager.GetObject("ColorRemoveRule", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap ColorEditRule {
            get {
                object obj = ResourceManager.GetObject("ColorEditRule", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ColorsPropertyDialogTitle {
            get {
                return ResourceManager.GetString("ColorsPropertyDialogTitle", resourceCulture);
            }
        }

        internal static string PleaseEnterANumber {
            get {
                return ResourceManager.GetString("PleaseEnterANumber", resourceCulture);
            }
        }

        internal static string PositionPropertyPageTitle {
            get {
                return ResourceManager.GetString("PositionPropertyPageTitle", resourceCulture);
            }
        }

        internal static string NumericalRangeSettingsControlRangeMinToMax {
            get {
                return ResourceManager.GetString("NumericalRangeSettingsControlRangeMinToMax", resourceCulture);
            }
        }

        internal static string PieChartSizeText {
            get {
                return ResourceManager.GetString("PieChartSizeText", resourceCulture);
            }
        }

        internal static string PieChartSizeByText {
            get {
                return ResourceManager.GetString("PieChartSizeByText", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuCategoryAxisSelector {
            get {
                return ResourceManager.GetString("PlotOptionsMenuCategoryAxisSelector", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuValueAxisSelector {
            get {
                return ResourceManager.GetString("PlotOptionsMenuValueAxisSelector", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuScaleLabels {
            get {
                return ResourceManager.GetString("PlotOptionsMenuScaleLabels", resourceCulture);
            }
        }

        internal static string PlotOptionsBarCategoryZoomSlider {
            get {
                return ResourceManager.GetString("PlotOptionsBarCategoryZoomSlider", resourceCulture);
            }
        }

        internal static string PlotOptionsBarValuesZoomSlider {
            get {
                return ResourceManager.GetString("PlotOptionsBarValuesZoomSlider", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuXaxisSelector {
            get {
                return ResourceManager.GetString("PlotOptionsMenuXaxisSelector", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuYaxisSelector {
            get {
                return ResourceManager.GetString("PlotOptionsMenuYaxisSelector", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuXZoomSlider {
            get {
                return ResourceManager.GetString("PlotOptionsMenuXZoomSlider", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuYZoomSlider {
            get {
                return ResourceManager.GetString("PlotOptionsMenuYZoomSlider", resourceCulture);
            }
        }

        internal static string CommentsCopyUrl {
            get {
                return ResourceManager.GetString("CommentsCopyUrl", resourceCulture);
            }
        }

        internal static string CommentsWebViewController_ShowContextMenu_OpenInInstalledClientTooltip {
            get {
                return ResourceManager.GetString("CommentsWebViewController_ShowContextMenu_OpenInInstalledClientTooltip", resourceCulture);
            }
        }

        internal static string CommentsWebViewController_ShowContextMenu_OpenInWebClientTooltip {
            get {
                return ResourceManager.GetString("CommentsWebViewController_ShowContextMenu_OpenInWebClientTooltip", resourceCulture);
            }
        }

        internal static string CommentsWebViewController_ShowContextMenu_LetUserChooseClientTooltip {
            get {
                return ResourceManager.GetString("CommentsWebViewController_ShowContextMenu_LetUserChooseClientTooltip", resourceCulture);
            }
        }

        internal static string CommentsDelete {
            get {
                return ResourceManager.GetString("CommentsDelete", resourceCulture);
            }
        }

        internal static string CrossTableDataPropertyPageTitle {
            get {
                return ResourceManager.GetString("CrossTableDataPropertyPageTitle", resourceCulture);
            }
        }

        internal static string ColumnAxisTitlePrintFontSettingsName {
            get {
                return ResourceManager.GetString("ColumnAxisTitlePrintFontSettingsName", resourceCulture);
            }
        }

        internal static string CrossTableTotalsPropertyPageTitle {
            get {
                return ResourceManager.GetString("CrossTableTotalsPropertyPageTitle", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuColumnSelectors {
            get {
                return ResourceManager.GetString("PlotOptionsMenuColumnSelectors", resourceCulture);
            }
        }

        internal static string CrossTableContextMenuColumnGrandTotal {
            get {
                return ResourceManager.GetString("CrossTableContextMenuColumnGrandTotal", resourceCulture);
            }
        }

        internal static string CrossTableContextMenuRowGrandTotal {
            get {
                return ResourceManager.GetString("CrossTableContextMenuRowGrandTotal", resourceCulture);
            }
        }

        internal static string CrossTableContextMenuResize {
            get {
                return ResourceManager.GetString("CrossTableContextMenuResize", resourceCulture);
            }
        }

        internal static string CrossTableContextMenuDefaultColorItem {
            get {
                return ResourceManager.GetString("CrossTableContextMenuDefaultColorItem", resourceCulture);
            }
        }

        internal static string CrossTableContextMenuColumnSubtotals {
            get {
                return ResourceManager.GetString("CrossTableContextMenuColumnSubtotals", resourceCulture);
            }
        }

        internal static string CrossTableContextMenuShowAllSubtotals {
            get {
                return ResourceManager.GetString("CrossTableContextMenuShowAllSubtotals", resourceCulture);
            }
        }

        internal static string CrossTableContextMenuHideAllSubtotals {
            get {
                return ResourceManager.GetString("CrossTableContextMenuHideAllSubtotals", resourceCulture);
            }
        }

        internal static string ColumnNames {
            get {
                return ResourceManager.GetString("ColumnNames", resourceCulture);
            }
        }

        internal static string ColumnsPropertyDialogTitle {
            get {
                return ResourceManager.GetString("ColumnsPropertyDialogTitle", resourceCulture);
            }
        }

        internal static string OtherData_CouldNotPasteDataTitle {
            get {
                return ResourceManager.GetString("OtherData_CouldNotPasteDataTitle", resourceCulture);
            }
        }

        internal static string PageTabContextMenuCopyPage {
            get {
                return ResourceManager.GetString("PageTabContextMenuCopyPage", resourceCulture);
            }
        }

        internal static string PageTabContextMenuDuplicatePage {
            get {
                return ResourceManager.GetString("PageTabContextMenuDuplicatePage", resourceCulture);
            }
        }

        internal static string PageTabContextMenuHidePage {
            get {
                return ResourceManager.GetString("PageTabContextMenuHidePage", resourceCulture);
            }
        }

        internal static string PageTabContextMenuOpenInNewWindow {
            get {
                return ResourceManager.GetString("PageTabContextMenuOpenInNewWindow", resourceCulture);
            }
        }

        internal static string PageTabContextMenuDeletePage {
            get {
                return ResourceManager.GetString("PageTabContextMenuDeletePage", resourceCulture);
            }
        }

        internal static string PageNavigationContextMenuPageLayoutOptions {
            get {
                return ResourceManager.GetString("PageNavigationContextMenuPageLayoutOptions", resourceCulture);
            }
        }

        internal static string ColumnAxisPropertyDialogTitle {
            get {
                return ResourceManager.GetString("ColumnAxisPropertyDialogTitle", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuMeasureAxisSelector {
            get {
                return ResourceManager.GetString("PlotOptionsMenuMeasureAxisSelector", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuHorizontalZoomSlider {
            get {
                return ResourceManager.GetString("PlotOptionsMenuHorizontalZoomSlider", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuVerticalZoomSlider {
            get {
                return ResourceManager.GetString("PlotOptionsMenuVerticalZoomSlider", resourceCulture);
            }
        }

        internal static string PlotContextMenuResetLabels {
            get {
                return ResourceManager.GetString("PlotContextMenuResetLabels", resourceCulture);
            }
        }

        internal static string PlotContextMenuResetNavigation {
            get {
                return ResourceManager.GetString("PlotContextMenuResetNavigation", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuSearchHandler {
            get {
                return ResourceManager.GetString("PlotOptionsMenuSearchHandler", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuLayerHandler {
            get {
                return ResourceManager.GetString("PlotOptionsMenuLayerHandler", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuNavigationControl {
            get {
                return ResourceManager.GetString("PlotOptionsMenuNavigationControl", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuInteractionMode {
            get {
                return ResourceManager.GetString("PlotOptionsMenuInteractionMode", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuScale {
            get {
                return ResourceManager.GetString("PlotOptionsMenuScale", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuLegend {
            get {
                return ResourceManager.GetString("PlotOptionsMenuLegend", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuNavigationButtons {
            get {
                return ResourceManager.GetString("PlotOptionsMenuNavigationButtons", resourceCulture);
            }
        }

        internal static string ParallelCoordinatePlotScaleLabelsTitle {
            get {
                return ResourceManager.GetString("ParallelCoordinatePlotScaleLabelsTitle", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuColumnZoomSlider {
            get {
                return ResourceManager.GetString("PlotOptionsMenuColumnZoomSlider", resourceCulture);
            }
        }

        internal static string PieChartSizePropertyDialogTitle {
            get {
                return ResourceManager.GetString("PieChartSizePropertyDialogTitle", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap PanDown2D_hover {
            get {
                object obj = ResourceManager.GetObject("PanDown2D_hover", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap PanUp2D_hover {
            get {
                object obj = ResourceManager.GetObject("PanUp2D_hover", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string PlotContextMenuCopyCell {
            get {
                return ResourceManager.GetString("PlotContextMenuCopyCell", resourceCulture);
            }
        }

        internal static string PlotContextMenuUpdateLinesAndCurves {
            get {
                return ResourceManager.GetString("PlotContextMenuUpdateLinesAndCurves", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuTitleBar {
            get {
                return ResourceManager.GetString("PlotOptionsMenuTitleBar", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuZaxisSelector {
            get {
                return ResourceManager.GetString("PlotOptionsMenuZaxisSelector", resourceCulture);
            }
        }

        internal static string PlotOptionsMenuZoomSliders {
            get {
                return ResourceManager.GetString("PlotOptionsMenuZoomSliders", resourceCulture);
            }
        }

        internal static string PlotContextMenuResetZoom {
            get {
                return ResourceManager.GetString("PlotContextMenuResetZoom", resourceCulture);
            }
        }

        internal static string ClipboardConfirmation {
            get {
                return ResourceManager.GetString("ClipboardConfirmation", resourceCulture);
            }
        }

        internal static string ClipboardVisualizationIdConfirmation {
            get {
                return ResourceManager.GetString("ClipboardVisualizationIdConfirmation", resourceCulture);
            }
        }

        internal static string NotLoggedInDataSourcePropertiesError {
            get {
                return ResourceManager.GetString("NotLoggedInDataSourcePropertiesError", resourceCulture);
            }
        }

        internal static string ColumnWidthOutOfBounds {
            get {
                return ResourceManager.GetString("ColumnWidthOutOfBounds", resourceCulture);
            }
        }

        internal static string ColumnRelationDialogTitleEdit {
            get {
                return ResourceManager.GetString("ColumnRelationDialogTitleEdit", resourceCulture);
            }
        }

        internal static string PreferenceDialogTitle {
            get {
                return ResourceManager.GetString("PreferenceDialogTitle", resourceCulture);
            }
        }
    }
}
