namespace Elteno.Dxp.Application.Properties {
    internal partial class Resources {
        
        internal static string InformationFlowDiff_Property_DatabaseDatasource_ConnectionString {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_DatabaseDatasource_ConnectionString", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_DatabaseDatasource_Name {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_DatabaseDatasource_Name", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_DatabaseDatasource_PreviousSqlStatement {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_DatabaseDatasource_PreviousSqlStatement", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_DatabaseDatasource_SqlStatement {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_DatabaseDatasource_SqlStatement", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_DataFunctionName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_DataFunctionName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_DataFunctionOutputName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_DataFunctionOutputName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_DataFunctionOutputScriptParameterName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_DataFunctionOutputScriptParameterName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_DataFunctionScript {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_DataFunctionScript", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_DataFunctionType {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_DataFunctionType", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_ExpressionFunctionName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_ExpressionFunctionName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_ExpressionFunctionScript {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_ExpressionFunctionScript", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_Filepath {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_Filepath", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_FileStreamReadDate {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_FileStreamReadDate", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_InformationLinkId {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_InformationLinkId", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_InformationLinkName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_InformationLinkName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_PastedDate {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_PastedDate", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_PreviousDataFunctionScript {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_PreviousDataFunctionScript", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_PreviousExpressionFunctionScript {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_PreviousExpressionFunctionScript", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_SbdfLibraryId {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_SbdfLibraryId", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_SbdfLibraryPath {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_SbdfLibraryPath", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_UploadedFileDate {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_UploadedFileDate", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_Property_UploadedFileName {
            get {
                return ResourceManager.GetString("InformationFlowDiff_Property_UploadedFileName", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_ColumnInQuery {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_ColumnInQuery", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_ConnectorCustomQuery {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_ConnectorCustomQuery", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_ConnectorDatabase {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_ConnectorDatabase", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_ConnectorServer {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_ConnectorServer", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_ConnectorTable {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_ConnectorTable", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_CustomCalculation {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_CustomCalculation", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_CustomDataFunction {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_CustomDataFunction", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_CustomDataSource {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_CustomDataSource", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_DatabaseDataSourceConnection {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_DatabaseDataSourceConnection", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_DatabaseDataSourceTable {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_DatabaseDataSourceTable", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_DataFunction {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_DataFunction", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_DataFunctionOutput {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_DataFunctionOutput", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_EmbeddedInformationLink {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_EmbeddedInformationLink", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_ExpressionFunction {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_ExpressionFunction", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_File {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_File", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_InformationLink {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_InformationLink", resourceCulture);
            }
        }
        
        internal static string InformationFlowDiff_TooltipHeader_SbdfInLibrary {
            get {
                return ResourceManager.GetString("InformationFlowDiff_TooltipHeader_SbdfInLibrary", resourceCulture);
            }
        }
        
        internal static string InformationFlowVerificationIssues {
            get {
                return ResourceManager.GetString("InformationFlowVerificationIssues", resourceCulture);
            }
        }
        
        internal static string InsertToolbarName {
            get {
                return ResourceManager.GetString("InsertToolbarName", resourceCulture);
            }
        }
        
        internal static string Insight_ToMostCommonCasing_DescriptionApplied {
            get {
                return ResourceManager.GetString("Insight_ToMostCommonCasing_DescriptionApplied", resourceCulture);
            }
        }
        
        internal static string Insight_ToMostCommonCasing_DisplayNameDescription {
            get {
                return ResourceManager.GetString("Insight_ToMostCommonCasing_DisplayNameDescription", resourceCulture);
            }
        }
        
        internal static string Insight_ToMostCommonCasing_DisplayNameTitle {
            get {
                return ResourceManager.GetString("Insight_ToMostCommonCasing_DisplayNameTitle", resourceCulture);
            }
        }
        
        internal static string Insight_Trim_DescriptionApplied {
            get {
                return ResourceManager.GetString("Insight_Trim_DescriptionApplied", resourceCulture);
            }
        }
        
        internal static string Insight_Trim_DisplayNameDescription {
            get {
                return ResourceManager.GetString("Insight_Trim_DisplayNameDescription", resourceCulture);
            }
        }
        
        internal static string Insight_Trim_DisplayNameTitle {
            get {
                return ResourceManager.GetString("Insight_Trim_DisplayNameTitle", resourceCulture);
            }
        }
        
        internal static string Insight_TrimAndReplaceSpace_DescriptionApplied {
            get {
                return ResourceManager.GetString("Insight_TrimAndReplaceSpace_DescriptionApplied", resourceCulture);
            }
        }
        
        internal static string Insight_TrimAndReplaceSpace_DisplayNameDescription {
            get {
                return ResourceManager.GetString("Insight_TrimAndReplaceSpace_DisplayNameDescription", resourceCulture);
            }
        }
        
        internal static string Insight_TrimAndReplaceSpace_DisplayNameTitle {
            get {
                return ResourceManager.GetString("Insight_TrimAndReplaceSpace_DisplayNameTitle", resourceCulture);
            }
        }
        
        internal static string InsightsFromMarking_ColumnName {
            get {
                return ResourceManager.GetString("InsightsFromMarking_ColumnName", resourceCulture);
            }
        }
        
        internal static string InsightsFromMarking_ExplanationForCategoricalColumn {
            get {
                return ResourceManager.GetString("InsightsFromMarking_ExplanationForCategoricalColumn", resourceCulture);
            }
        }
        
        internal static string InsightsFromMarking_ExplanationForNumericColumn {
            get {
                return ResourceManager.GetString("InsightsFromMarking_ExplanationForNumericColumn", resourceCulture);
            }
        }
        
        internal static string InsightsFromMarking_Marked {
            get {
                return ResourceManager.GetString("InsightsFromMarking_Marked", resourceCulture);
            }
        }
        
        internal static string InsightsFromMarking_Recommendations {
            get {
                return ResourceManager.GetString("InsightsFromMarking_Recommendations", resourceCulture);
            }
        }
        
        internal static string InsightsFromMarking_Unmarked {
            get {
                return ResourceManager.GetString("InsightsFromMarking_Unmarked", resourceCulture);
            }
        }
        
        internal static string InvalidColorByExpression {
            get {
                return ResourceManager.GetString("InvalidColorByExpression", resourceCulture);
            }
        }
        
        internal static string InvalidControlConfiguration {
            get {
                return ResourceManager.GetString("InvalidControlConfiguration", resourceCulture);
            }
        }
        
        internal static string InvalidHierarchyUpdateRequired {
            get {
                return ResourceManager.GetString("InvalidHierarchyUpdateRequired", resourceCulture);
            }
        }
        
        internal static string InvalidPruningLevel {
            get {
                return ResourceManager.GetString("InvalidPruningLevel", resourceCulture);
            }
        }
        
        internal static string InvalidResultVariableInDetail {
            get {
                return ResourceManager.GetString("InvalidResultVariableInDetail", resourceCulture);
            }
        }
        
        internal static string iPadLandscape {
            get {
                return ResourceManager.GetString("iPadLandscape", resourceCulture);
            }
        }
        
        internal static string iPadPortrait {
            get {
                return ResourceManager.GetString("iPadPortrait", resourceCulture);
            }
        }
        
        internal static string ItemFilterContextMenuName {
            get {
                return ResourceManager.GetString("ItemFilterContextMenuName", resourceCulture);
            }
        }
        
        internal static string ItemFilterDisplayName {
            get {
                return ResourceManager.GetString("ItemFilterDisplayName", resourceCulture);
            }
        }
        
        internal static string ItemFilterToString {
            get {
                return ResourceManager.GetString("ItemFilterToString", resourceCulture);
            }
        }
        
        internal static string JavascriptNotSupportedMessage {
            get {
                return ResourceManager.GetString("JavascriptNotSupportedMessage", resourceCulture);
            }
        }
        
        internal static string KMeans_MenuItemText {
            get {
                return ResourceManager.GetString("KMeans_MenuItemText", resourceCulture);
            }
        }
        
        internal static string KMeans_Progress {
            get {
                return ResourceManager.GetString("KMeans_Progress", resourceCulture);
            }
        }
        
        internal static string KMeansTool_DisplayName {
            get {
                return ResourceManager.GetString("KMeansTool_DisplayName", resourceCulture);
            }
        }
        
        internal static string KpiChart_NeedToOpenInNewerVersionMessage {
            get {
                return ResourceManager.GetString("KpiChart_NeedToOpenInNewerVersionMessage", resourceCulture);
            }
        }
        
        internal static string KpiChartDefaultTitle {
            get {
                return ResourceManager.GetString("KpiChartDefaultTitle", resourceCulture);
            }
        }
        
        internal static string KpiChartInvalidConfiguration {
            get {
                return ResourceManager.GetString("KpiChartInvalidConfiguration", resourceCulture);
            }
        }
        
        internal static string KpiChartTooManyTilesIssue {
            get {
                return ResourceManager.GetString("KpiChartTooManyTilesIssue", resourceCulture);
            }
        }
        
        internal static string KpiVisualizationAutoTitleYaxisPerTileAxis {
            get {
                return ResourceManager.GetString("KpiVisualizationAutoTitleYaxisPerTileAxis", resourceCulture);
            }
        }
        
        internal static string KpiVisualizationAutoTitleYaxisPerXaxis {
            get {
                return ResourceManager.GetString("KpiVisualizationAutoTitleYaxisPerXaxis", resourceCulture);
            }
        }
        
        internal static string KpiVisualizationAutoTitleYaxisPerXaxisAndTileAxis {
            get {
                return ResourceManager.GetString("KpiVisualizationAutoTitleYaxisPerXaxisAndTileAxis", resourceCulture);
            }
        }
        
        internal static string KpiVisualizationDefaultTitle {
            get {
                return ResourceManager.GetString("KpiVisualizationDefaultTitle", resourceCulture);
            }
        }
        
        internal static string KruskalWallis {
            get {
                return ResourceManager.GetString("KruskalWallis", resourceCulture);
            }
        }
        
        internal static string LatestMarkedRowsToFilterNo {
            get {
                return ResourceManager.GetString("LatestMarkedRowsToFilterNo", resourceCulture);
            }
        }
        
        internal static string LatestMarkedRowsToFilterYes {
            get {
                return ResourceManager.GetString("LatestMarkedRowsToFilterYes", resourceCulture);
            }
        }
        
        internal static string LaunchAlertUiTool_MenuText_Alerts_for_streaming_data {
            get {
                return ResourceManager.GetString("LaunchAlertUiTool_MenuText_Alerts_for_streaming_data", resourceCulture);
            }
        }
        
        internal static string LegendAllOtherValuesText {
            get {
                return ResourceManager.GetString("LegendAllOtherValuesText", resourceCulture);
            }
        }
        
        internal static string LegendAllValuesText {
            get {
                return ResourceManager.GetString("LegendAllValuesText", resourceCulture);
            }
        }
        
        internal static string LegendBoxPlotReferencePointsTitle {
            get {
                return ResourceManager.GetString("LegendBoxPlotReferencePointsTitle", resourceCulture);
            }
        }
        
        internal static string LegendColumnDendrogramTitle {
            get {
                return ResourceManager.GetString("LegendColumnDendrogramTitle", resourceCulture);
            }
        }
        
        internal static string LegendDataTable {
            get {
                return ResourceManager.GetString("LegendDataTable", resourceCulture);
            }
        }
        
        internal static string LegendDataTableTitle {
            get {
                return ResourceManager.GetString("LegendDataTableTitle", resourceCulture);
            }
        }
        
        internal static string LegendDescriptionTitle {
            get {
                return ResourceManager.GetString("LegendDescriptionTitle", resourceCulture);
            }
        }
        
        internal static string LegendEmptyColorText {
            get {
                return ResourceManager.GetString("LegendEmptyColorText", resourceCulture);
            }
        }
        
        internal static string LegendErrorBarsItemTitle {
            get {
                return ResourceManager.GetString("LegendErrorBarsItemTitle", resourceCulture);
            }
        }
        
        internal static string LegendFilteringsHeader {
            get {
                return ResourceManager.GetString("LegendFilteringsHeader", resourceCulture);
            }
        }
        
        internal static string LegendFilteringsTitle {
            get {
                return ResourceManager.GetString("LegendFilteringsTitle", resourceCulture);
            }
        }
        
        internal static string LegendLayerTitleItemTitle {
            get {
                return ResourceManager.GetString("LegendLayerTitleItemTitle", resourceCulture);
            }
        }
        
        internal static string LegendLineConnectionConnectByTitle {
            get {
                return ResourceManager.GetString("LegendLineConnectionConnectByTitle", resourceCulture);
            }
        }
        
        internal static string LegendLineConnectionOrderByTitle {
            get {
                return ResourceManager.GetString("LegendLineConnectionOrderByTitle", resourceCulture);
            }
        }
        
        internal static string LegendLineConnectionTitle {
            get {
                return ResourceManager.GetString("LegendLineConnectionTitle", resourceCulture);
            }
        }
        
        internal static string LegendMarkingCombinationMethodOR {
            get {
                return ResourceManager.GetString("LegendMarkingCombinationMethodOR", resourceCulture);
            }
        }
        
        internal static string LegendMarkingHeader {
            get {
                return ResourceManager.GetString("LegendMarkingHeader", resourceCulture);
            }
        }
        
        internal static string LegendMarkingTitle {
            get {
                return ResourceManager.GetString("LegendMarkingTitle", resourceCulture);
            }
        }
        
        internal static string LegendReferenceLinesTitle {
            get {
                return ResourceManager.GetString("LegendReferenceLinesTitle", resourceCulture);
            }
        }
        
        internal static string LegendRowDendrogramTitle {
            get {
                return ResourceManager.GetString("LegendRowDendrogramTitle", resourceCulture);
            }
        }
        
        internal static string LegendSummaryTableCategoryAxisTitle {
            get {
                return ResourceManager.GetString("LegendSummaryTableCategoryAxisTitle", resourceCulture);
            }
        }
        
        internal static string LegendTitleItemTitle {
            get {
                return ResourceManager.GetString("LegendTitleItemTitle", resourceCulture);
            }
        }
        
        internal static string LegendTrellisItemTitle {
            get {
                return ResourceManager.GetString("LegendTrellisItemTitle", resourceCulture);
            }
        }
        
        internal static string LevelDelimiterDisplayString {
            get {
                return ResourceManager.GetString("LevelDelimiterDisplayString", resourceCulture);
            }
        }
        
        internal static string LevelDelimiterEndoflineDisplayString {
            get {
                return ResourceManager.GetString("LevelDelimiterEndoflineDisplayString", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureDescriptionAuthorScripts {
            get {
                return ResourceManager.GetString("LicenseFeatureDescriptionAuthorScripts", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureDescriptionExternalActionUseTrust {
            get {
                return ResourceManager.GetString("LicenseFeatureDescriptionExternalActionUseTrust", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureDescriptionModsDevelopment {
            get {
                return ResourceManager.GetString("LicenseFeatureDescriptionModsDevelopment", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureDescriptionModsLocalFile {
            get {
                return ResourceManager.GetString("LicenseFeatureDescriptionModsLocalFile", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureDescriptionModsOpenFromLibrary {
            get {
                return ResourceManager.GetString("LicenseFeatureDescriptionModsOpenFromLibrary", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureDescriptionModsSaveToLibrary {
            get {
                return ResourceManager.GetString("LicenseFeatureDescriptionModsSaveToLibrary", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureDescriptionModsUseTrust {
            get {
                return ResourceManager.GetString("LicenseFeatureDescriptionModsUseTrust", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureNameAuthorScripts {
            get {
                return ResourceManager.GetString("LicenseFeatureNameAuthorScripts", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureNameExtensions {
            get {
                return ResourceManager.GetString("LicenseFeatureNameExtensions", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureNameExternalActionUseTrust {
            get {
                return ResourceManager.GetString("LicenseFeatureNameExternalActionUseTrust", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureNameModsDevelopment {
            get {
                return ResourceManager.GetString("LicenseFeatureNameModsDevelopment", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureNameModsLocalFile {
            get {
                return ResourceManager.GetString("LicenseFeatureNameModsLocalFile", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureNameModsOpenFromLibrary {
            get {
                return ResourceManager.GetString("LicenseFeatureNameModsOpenFromLibrary", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureNameModsSaveToLibrary {
            get {
                return ResourceManager.GetString("LicenseFeatureNameModsSaveToLibrary", resourceCulture);
            }
        }
        
        internal static string LicenseFeatureNameModsUseTrust {
            get {
                return ResourceManager.GetString("LicenseFeatureNameModsUseTrust", resourceCulture);
            }
        }
        
        internal static string LicenseNameExtensions {
            get {
                return ResourceManager.GetString("LicenseNameExtensions", resourceCulture);
            }
        }
        
        internal static string LinearRegression {
            get {
                return ResourceManager.GetString("LinearRegression", resourceCulture);
            }
        }
        
        internal static string LineChartAutoTitleHistogram {
            get {
                return ResourceManager.GetString("LineChartAutoTitleHistogram", resourceCulture);
            }
        }
        
        internal static string LineChartAutoTitleXandY {
            get {
                return ResourceManager.GetString("LineChartAutoTitleXandY", resourceCulture);
            }
        }
        
        internal static string LineChartConfigurationError_ColumnNamesNotUsed {
            get {
                return ResourceManager.GetString("LineChartConfigurationError_ColumnNamesNotUsed", resourceCulture);
            }
        }
        
        internal static string LineChartDefaultTitle {
            get {
                return ResourceManager.GetString("LineChartDefaultTitle", resourceCulture);
            }
        }
        
        internal static string LineChartIndividualScaleByLine {
            get {
                return ResourceManager.GetString("LineChartIndividualScaleByLine", resourceCulture);
            }
        }
        
        internal static string LineChartRecommendationWithTime_CreateVisualCore_Title {
            get {
                return ResourceManager.GetString("LineChartRecommendationWithTime_CreateVisualCore_Title", resourceCulture);
            }
        }
        
        internal static string LineChartRecommendationWithTime_CreateVisualCore_View__0__over__1_ {
            get {
                return ResourceManager.GetString("LineChartRecommendationWithTime_CreateVisualCore_View__0__over__1_", resourceCulture);
            }
        }
        
        internal static string LineChartRecommendationWithTime_CreateVisualCore_View__0__over__1__per__2_ {
            get {
                return ResourceManager.GetString("LineChartRecommendationWithTime_CreateVisualCore_View__0__over__1__per__2_", resourceCulture);
            }
        }
        
        internal static string LineLabelsSeparatorString {
            get {
                return ResourceManager.GetString("LineLabelsSeparatorString", resourceCulture);
            }
        }
        
        internal static string LineNameDetailItemName {
            get {
                return ResourceManager.GetString("LineNameDetailItemName", resourceCulture);
            }
        }
        
        internal static string LineSimilarity_MenuItemText {
            get {
                return ResourceManager.GetString("LineSimilarity_MenuItemText", resourceCulture);
            }
        }
        
        internal static string LineSimilarity_Progress {
            get {
                return ResourceManager.GetString("LineSimilarity_Progress", resourceCulture);
            }
        }
        
        internal static string LineSimilarityAnnotationMasterValues {
            get {
                return ResourceManager.GetString("LineSimilarityAnnotationMasterValues", resourceCulture);
            }
        }
        
        internal static string LineSimilarityTool_DisplayName {
            get {
                return ResourceManager.GetString("LineSimilarityTool_DisplayName", resourceCulture);
            }
        }
        
        internal static string LinkRendererDisplayName {
            get {
                return ResourceManager.GetString("LinkRendererDisplayName", resourceCulture);
            }
        }
        
        internal static string ListBoxFilter_AllValuesFormat {
            get {
                return ResourceManager.GetString("ListBoxFilter_AllValuesFormat", resourceCulture);
            }
        }
        
        internal static string ListBoxFilter_FilteredValue {
            get {
                return ResourceManager.GetString("ListBoxFilter_FilteredValue", resourceCulture);
            }
        }
        
        internal static string ListBoxFilter_FilteredValues {
            get {
                return ResourceManager.GetString("ListBoxFilter_FilteredValues", resourceCulture);
            }
        }
        
        internal static string ListBoxFilter_Inconsistency_Information {
            get {
                return ResourceManager.GetString("ListBoxFilter_Inconsistency_Information", resourceCulture);
            }
        }
        
        internal static string ListBoxFilter_Inconsistency_Title {
            get {
                return ResourceManager.GetString("ListBoxFilter_Inconsistency_Title", resourceCulture);
            }
        }
        
        internal static string ListBoxFilterClickToSearch {
            get {
                return ResourceManager.GetString("ListBoxFilterClickToSearch", resourceCulture);
            }
        }
        
        internal static string ListBoxFilterContextMenuName {
            get {
                return ResourceManager.GetString("ListBoxFilterContextMenuName", resourceCulture);
            }
        }
        
        internal static string ListBoxFilterDisplayName {
            get {
                return ResourceManager.GetString("ListBoxFilterDisplayName", resourceCulture);
            }
        }
        
        internal static string ListBoxFilterEmptyValuesIncluded {
            get {
                return ResourceManager.GetString("ListBoxFilterEmptyValuesIncluded", resourceCulture);
            }
        }
        
        internal static string ListBoxFilterTypeToSearch {
            get {
                return ResourceManager.GetString("ListBoxFilterTypeToSearch", resourceCulture);
            }
        }
        
        internal static string ListBoxToString {
            get {
                return ResourceManager.GetString("ListBoxToString", resourceCulture);
            }
        }
        
        internal static string ListItemProperitiesDialogTitle {
            get {
                return ResourceManager.GetString("ListItemProperitiesDialogTitle", resourceCulture);
            }
        }
        
        internal static string ListProperitiesDialogTitle {
            get {
                return ResourceManager.GetString("ListProperitiesDialogTitle", resourceCulture);
            }
        }
        
        internal static string ListSeparator {
            get {
                return ResourceManager.GetString("ListSeparator", resourceCulture);
            }
        }
        
        internal static string ListSeparatorLastItems {
            get {
                return ResourceManager.GetString("ListSeparatorLastItems", resourceCulture);
            }
        }
        
        internal static string ListsMenuText {
            get {
                return ResourceManager.GetString("ListsMenuText", resourceCulture);
            }
        }
        
        internal static string ListsPanelIdentifierDescription {
            get {
                return ResourceManager.GetString("ListsPanelIdentifierDescription", resourceCulture);
            }
        }
        
        internal static string ListsPanelIdentifierDisplayName {
            get {
                return ResourceManager.GetString("ListsPanelIdentifierDisplayName", resourceCulture);
            }
        }
        
        internal static string LogarithmicFitErrorMessage {
            get {
                return ResourceManager.GetString("LogarithmicFitErrorMessage", resourceCulture);
            }
        }
        
        internal static string LogarithmicFittingModelContextMenuTitle {
            get {
                return ResourceManager.GetString("LogarithmicFittingModelContextMenuTitle", resourceCulture);
            }
        }
        
        internal static string LogarithmicFittingModelTitle {
            get {
                return ResourceManager.GetString("LogarithmicFittingModelTitle", resourceCulture);
            }
        }
        
        internal static string LogisticRegressionFitErrorMessage {
            get {
                return ResourceManager.GetString("LogisticRegressionFitErrorMessage", resourceCulture);
            }
        }
        
        internal static string LogisticRegressionFittingModelContextMenuTitle {
            get {
                return ResourceManager.GetString("LogisticRegressionFittingModelContextMenuTitle", resourceCulture);
            }
        }
        
        internal static string LogisticRegressionFittingModelTitle {
            get {
                return ResourceManager.GetString("LogisticRegressionFittingModelTitle", resourceCulture);
            }
        }
        
        internal static string LogisticRegressionInflectionPointName {
            get {
                return ResourceManager.GetString("LogisticRegressionInflectionPointName", resourceCulture);
            }
        }
        
        internal static string LogisticRegressionVariableR2Description {
            get {
                return ResourceManager.GetString("LogisticRegressionVariableR2Description", resourceCulture);
            }
        }
        
        internal static string LogisticRegressionVariableY50Description {
            get {
                return ResourceManager.GetString("LogisticRegressionVariableY50Description", resourceCulture);
            }
        }
        
        internal static string ManageTrust_ExternalActions_NoLicenseToTrust {
            get {
                return ResourceManager.GetString("ManageTrust_ExternalActions_NoLicenseToTrust", resourceCulture);
            }
        }
        
        internal static string ManageTrust_Mods_NoLicenseToTrust {
            get {
                return ResourceManager.GetString("ManageTrust_Mods_NoLicenseToTrust", resourceCulture);
            }
        }
        
        internal static string ManageTrustHeaderExternalActionConfigurator {
            get {
                return ResourceManager.GetString("ManageTrustHeaderExternalActionConfigurator", resourceCulture);
            }
        }
        
        internal static string ManageTrustHeaderModDeveloper {
            get {
                return ResourceManager.GetString("ManageTrustHeaderModDeveloper", resourceCulture);
            }
        }
        
        internal static string ManageTrustListContainsBlockedExternalActions {
            get {
                return ResourceManager.GetString("ManageTrustListContainsBlockedExternalActions", resourceCulture);
            }
        }
        
        internal static string MapChart_FeatureLayer_FixMissingProjectionDefinition_Failed_Details {
            get {
                return ResourceManager.GetString("MapChart_FeatureLayer_FixMissingProjectionDefinition_Failed_Details", resourceCulture);
            }
        }
        
        internal static string MapChart_ImageLayer_FixMissingProjectionDefinition_Failed_Details {
            get {
                return ResourceManager.GetString("MapChart_ImageLayer_FixMissingProjectionDefinition_Failed_Details", resourceCulture);
            }
        }
        
        internal static string MapChartConfigurationError_ColumnNamesNotUsed {
            get {
                return ResourceManager.GetString("MapChartConfigurationError_ColumnNamesNotUsed", resourceCulture);
            }
        }
        
        internal static string MapChartConfigurationError_SubsetsCannotBeUsed {
            get {
                return ResourceManager.GetString("MapChartConfigurationError_SubsetsCannotBeUsed", resourceCulture);
            }
        }
    }
}
