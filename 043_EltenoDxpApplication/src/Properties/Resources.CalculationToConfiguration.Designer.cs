namespace Elteno.Dxp.Application.Properties {
    internal partial class Resources {
        
        internal static string CalculationRecursiveMarking {
            get {
                return ResourceManager.GetString("CalculationRecursiveMarking", resourceCulture);
            }
        }
        
        internal static string CalculationRecursiveMarkingNotificationSummary {
            get {
                return ResourceManager.GetString("CalculationRecursiveMarkingNotificationSummary", resourceCulture);
            }
        }
        
        internal static string CalculationRecursiveMarkingNotificationTitle {
            get {
                return ResourceManager.GetString("CalculationRecursiveMarkingNotificationTitle", resourceCulture);
            }
        }
        
        internal static string CancelingExternalQueries {
            get {
                return ResourceManager.GetString("CancelingExternalQueries", resourceCulture);
            }
        }
        
        internal static string CefWebBrowserNotificationWarningPopupBlockedSummary {
            get {
                return ResourceManager.GetString("CefWebBrowserNotificationWarningPopupBlockedSummary", resourceCulture);
            }
        }
        
        internal static string CefWebBrowserNotificationWarningPopupBlockedTitle {
            get {
                return ResourceManager.GetString("CefWebBrowserNotificationWarningPopupBlockedTitle", resourceCulture);
            }
        }
        
        internal static string CellToolTipSumOfCellValues {
            get {
                return ResourceManager.GetString("CellToolTipSumOfCellValues", resourceCulture);
            }
        }
        
        internal static string CertificateExportToolFilter {
            get {
                return ResourceManager.GetString("CertificateExportToolFilter", resourceCulture);
            }
        }
        
        internal static string CheckBoxFilterContextMenuName {
            get {
                return ResourceManager.GetString("CheckBoxFilterContextMenuName", resourceCulture);
            }
        }
        
        internal static string CheckBoxFilterDisplayName {
            get {
                return ResourceManager.GetString("CheckBoxFilterDisplayName", resourceCulture);
            }
        }
        
        internal static string CheckBoxFilterEllipsis {
            get {
                return ResourceManager.GetString("CheckBoxFilterEllipsis", resourceCulture);
            }
        }
        
        internal static string CheckBoxHierarchyFilterAllNodes {
            get {
                return ResourceManager.GetString("CheckBoxHierarchyFilterAllNodes", resourceCulture);
            }
        }
        
        internal static string CheckBoxHierarchyFilterBuildFilteringDescriptionEntriesFetchingValues {
            get {
                return ResourceManager.GetString("CheckBoxHierarchyFilterBuildFilteringDescriptionEntriesFetchingValues", resourceCulture);
            }
        }
        
        internal static string CheckBoxHierarchyFilterGetFilteringDescriptionCouldNotFetchValues {
            get {
                return ResourceManager.GetString("CheckBoxHierarchyFilterGetFilteringDescriptionCouldNotFetchValues", resourceCulture);
            }
        }
        
        internal static string CheckBoxHierarchyFilterGetFilteringDescriptionRetrying {
            get {
                return ResourceManager.GetString("CheckBoxHierarchyFilterGetFilteringDescriptionRetrying", resourceCulture);
            }
        }
        
        internal static string CheckBoxToString {
            get {
                return ResourceManager.GetString("CheckBoxToString", resourceCulture);
            }
        }
        
        internal static string ChiSquare {
            get {
                return ResourceManager.GetString("ChiSquare", resourceCulture);
            }
        }
        
        internal static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        internal static string CloudActionAuthenticationErrorMessage {
            get {
                return ResourceManager.GetString("CloudActionAuthenticationErrorMessage", resourceCulture);
            }
        }
        
        internal static string CloudActionAuthenticationErrorTitle {
            get {
                return ResourceManager.GetString("CloudActionAuthenticationErrorTitle", resourceCulture);
            }
        }
        
        internal static string CloudActionAuthenticationProgressDescription {
            get {
                return ResourceManager.GetString("CloudActionAuthenticationProgressDescription", resourceCulture);
            }
        }
        
        internal static string CloudActionAuthenticationProgressTitle {
            get {
                return ResourceManager.GetString("CloudActionAuthenticationProgressTitle", resourceCulture);
            }
        }
        
        internal static string ClusterFromTableToolTitle {
            get {
                return ResourceManager.GetString("ClusterFromTableToolTitle", resourceCulture);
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
        
        internal static string ColorEvaluateByAll {
            get {
                return ResourceManager.GetString("ColorEvaluateByAll", resourceCulture);
            }
        }
        
        internal static string ColorEvaluateByAllCrossTable {
            get {
                return ResourceManager.GetString("ColorEvaluateByAllCrossTable", resourceCulture);
            }
        }
        
        internal static string ColorEvaluateByColumn {
            get {
                return ResourceManager.GetString("ColorEvaluateByColumn", resourceCulture);
            }
        }
        
        internal static string ColorEvaluateByColumnCrossTable {
            get {
                return ResourceManager.GetString("ColorEvaluateByColumnCrossTable", resourceCulture);
            }
        }
        
        internal static string ColorEvaluateByNone {
            get {
                return ResourceManager.GetString("ColorEvaluateByNone", resourceCulture);
            }
        }
        
        internal static string ColorEvaluateByTrellis {
            get {
                return ResourceManager.GetString("ColorEvaluateByTrellis", resourceCulture);
            }
        }
        
        internal static string ColorRuleCollectionsDefaultBoolean {
            get {
                return ResourceManager.GetString("ColorRuleCollectionsDefaultBoolean", resourceCulture);
            }
        }
        
        internal static string ColorRuleCollectionsDefaultDate {
            get {
                return ResourceManager.GetString("ColorRuleCollectionsDefaultDate", resourceCulture);
            }
        }
        
        internal static string ColorRuleCollectionsDefaultDateTime {
            get {
                return ResourceManager.GetString("ColorRuleCollectionsDefaultDateTime", resourceCulture);
            }
        }
        
        internal static string ColorRuleCollectionsDefaultNumeric {
            get {
                return ResourceManager.GetString("ColorRuleCollectionsDefaultNumeric", resourceCulture);
            }
        }
        
        internal static string ColorRuleCollectionsDefaultString {
            get {
                return ResourceManager.GetString("ColorRuleCollectionsDefaultString", resourceCulture);
            }
        }
        
        internal static string ColorRuleCollectionsDefaultTime {
            get {
                return ResourceManager.GetString("ColorRuleCollectionsDefaultTime", resourceCulture);
            }
        }
        
        internal static string ColorRuleCollectionsDefaultTimeSpan {
            get {
                return ResourceManager.GetString("ColorRuleCollectionsDefaultTimeSpan", resourceCulture);
            }
        }
        
        internal static string ColorRuleCollectionsNewScheme {
            get {
                return ResourceManager.GetString("ColorRuleCollectionsNewScheme", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorBetween {
            get {
                return ResourceManager.GetString("ColorRuleOperatorBetween", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorBottom {
            get {
                return ResourceManager.GetString("ColorRuleOperatorBottom", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorContains {
            get {
                return ResourceManager.GetString("ColorRuleOperatorContains", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorEndsWith {
            get {
                return ResourceManager.GetString("ColorRuleOperatorEndsWith", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorEqual {
            get {
                return ResourceManager.GetString("ColorRuleOperatorEqual", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorGreater {
            get {
                return ResourceManager.GetString("ColorRuleOperatorGreater", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorGreaterOrEqual {
            get {
                return ResourceManager.GetString("ColorRuleOperatorGreaterOrEqual", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorLess {
            get {
                return ResourceManager.GetString("ColorRuleOperatorLess", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorLessOrEqual {
            get {
                return ResourceManager.GetString("ColorRuleOperatorLessOrEqual", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorNotEqual {
            get {
                return ResourceManager.GetString("ColorRuleOperatorNotEqual", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorStartsWith {
            get {
                return ResourceManager.GetString("ColorRuleOperatorStartsWith", resourceCulture);
            }
        }
        
        internal static string ColorRuleOperatorTop {
            get {
                return ResourceManager.GetString("ColorRuleOperatorTop", resourceCulture);
            }
        }
        
        internal static string ColorScheme2PointGradient {
            get {
                return ResourceManager.GetString("ColorScheme2PointGradient", resourceCulture);
            }
        }
        
        internal static string ColorScheme3PointGradient {
            get {
                return ResourceManager.GetString("ColorScheme3PointGradient", resourceCulture);
            }
        }
        
        internal static string ColorSchemeAboveAverage {
            get {
                return ResourceManager.GetString("ColorSchemeAboveAverage", resourceCulture);
            }
        }
        
        internal static string ColorSchemeAboveX {
            get {
                return ResourceManager.GetString("ColorSchemeAboveX", resourceCulture);
            }
        }
        
        internal static string ColorSchemeBelowAverage {
            get {
                return ResourceManager.GetString("ColorSchemeBelowAverage", resourceCulture);
            }
        }
        
        internal static string ColorSchemeBelowX {
            get {
                return ResourceManager.GetString("ColorSchemeBelowX", resourceCulture);
            }
        }
        
        internal static string ColorSchemeBottomN {
            get {
                return ResourceManager.GetString("ColorSchemeBottomN", resourceCulture);
            }
        }
        
        internal static string ColorSchemeBottomTen {
            get {
                return ResourceManager.GetString("ColorSchemeBottomTen", resourceCulture);
            }
        }
        
        internal static string ColorSchemeCategoricalAccessibleDark {
            get {
                return ResourceManager.GetString("ColorSchemeCategoricalAccessibleDark", resourceCulture);
            }
        }
        
        internal static string ColorSchemeCategoricalAccessibleLight {
            get {
                return ResourceManager.GetString("ColorSchemeCategoricalAccessibleLight", resourceCulture);
            }
        }
        
        internal static string ColorSchemeCategoricalBlue {
            get {
                return ResourceManager.GetString("ColorSchemeCategoricalBlue", resourceCulture);
            }
        }
        
        internal static string ColorSchemeCategoricalGray {
            get {
                return ResourceManager.GetString("ColorSchemeCategoricalGray", resourceCulture);
            }
        }
        
        internal static string ColorSchemeCategoricalGreen {
            get {
                return ResourceManager.GetString("ColorSchemeCategoricalGreen", resourceCulture);
            }
        }
        
        internal static string ColorSchemeExcludeOutliers {
            get {
                return ResourceManager.GetString("ColorSchemeExcludeOutliers", resourceCulture);
            }
        }
        
        internal static string ColorSchemeLIF {
            get {
                return ResourceManager.GetString("ColorSchemeLIF", resourceCulture);
            }
        }
        
        internal static string ColorSchemeMinAvgMax {
            get {
                return ResourceManager.GetString("ColorSchemeMinAvgMax", resourceCulture);
            }
        }
        
        internal static string ColorSchemeOutliersGreaterThan {
            get {
                return ResourceManager.GetString("ColorSchemeOutliersGreaterThan", resourceCulture);
            }
        }
        
        internal static string ColorSchemeOutliersLessThan {
            get {
                return ResourceManager.GetString("ColorSchemeOutliersLessThan", resourceCulture);
            }
        }
        
        internal static string ColorSchemePositiveAndNegative {
            get {
                return ResourceManager.GetString("ColorSchemePositiveAndNegative", resourceCulture);
            }
        }
        
        internal static string ColorSchemePositiveAndNegative_Negative {
            get {
                return ResourceManager.GetString("ColorSchemePositiveAndNegative_Negative", resourceCulture);
            }
        }
        
        internal static string ColorSchemePositiveAndNegative_Positive {
            get {
                return ResourceManager.GetString("ColorSchemePositiveAndNegative_Positive", resourceCulture);
            }
        }
        
        internal static string ColorSchemePositiveAndNegative_Zero {
            get {
                return ResourceManager.GetString("ColorSchemePositiveAndNegative_Zero", resourceCulture);
            }
        }
        
        internal static string ColorSchemeQ1 {
            get {
                return ResourceManager.GetString("ColorSchemeQ1", resourceCulture);
            }
        }
        
        internal static string ColorSchemeQ3 {
            get {
                return ResourceManager.GetString("ColorSchemeQ3", resourceCulture);
            }
        }
        
        internal static string ColorSchemeEltenoCategorical {
            get {
                return ResourceManager.GetString("ColorSchemeEltenoCategorical", resourceCulture);
            }
        }
        
        internal static string ColorSchemeEltenoCategoricalClassic {
            get {
                return ResourceManager.GetString("ColorSchemeEltenoCategoricalClassic", resourceCulture);
            }
        }
        
        internal static string ColorSchemeEltenoContinuous {
            get {
                return ResourceManager.GetString("ColorSchemeEltenoContinuous", resourceCulture);
            }
        }
        
        internal static string ColorSchemeEltenoContinuousClassic {
            get {
                return ResourceManager.GetString("ColorSchemeEltenoContinuousClassic", resourceCulture);
            }
        }
        
        internal static string ColorSchemeEltenoHeatMap {
            get {
                return ResourceManager.GetString("ColorSchemeEltenoHeatMap", resourceCulture);
            }
        }
        
        internal static string ColorSchemeThreeColors {
            get {
                return ResourceManager.GetString("ColorSchemeThreeColors", resourceCulture);
            }
        }
        
        internal static string ColorSchemeTopN {
            get {
                return ResourceManager.GetString("ColorSchemeTopN", resourceCulture);
            }
        }
        
        internal static string ColorSchemeTopTen {
            get {
                return ResourceManager.GetString("ColorSchemeTopTen", resourceCulture);
            }
        }
        
        internal static string ColorSchemeTwoColors {
            get {
                return ResourceManager.GetString("ColorSchemeTwoColors", resourceCulture);
            }
        }
        
        internal static string ColorSchemeUIF {
            get {
                return ResourceManager.GetString("ColorSchemeUIF", resourceCulture);
            }
        }
        
        internal static string ColumnFilterTruncated {
            get {
                return ResourceManager.GetString("ColumnFilterTruncated", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineCategoricalXAxisInformationText {
            get {
                return ResourceManager.GetString("ColumnValuesLineCategoricalXAxisInformationText", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineCategoricalYAxisInformationText {
            get {
                return ResourceManager.GetString("ColumnValuesLineCategoricalYAxisInformationText", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineContextMenuTitle {
            get {
                return ResourceManager.GetString("ColumnValuesLineContextMenuTitle", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineDataTableDetailItemName {
            get {
                return ResourceManager.GetString("ColumnValuesLineDataTableDetailItemName", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineDefaultName {
            get {
                return ResourceManager.GetString("ColumnValuesLineDefaultName", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineSortColumnDetailItemName {
            get {
                return ResourceManager.GetString("ColumnValuesLineSortColumnDetailItemName", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineSortColumnNullText {
            get {
                return ResourceManager.GetString("ColumnValuesLineSortColumnNullText", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineTitle {
            get {
                return ResourceManager.GetString("ColumnValuesLineTitle", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineXValuesColumnDateTimeMissMatchInformationText {
            get {
                return ResourceManager.GetString("ColumnValuesLineXValuesColumnDateTimeMissMatchInformationText", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineXValuesColumnDetailItemName {
            get {
                return ResourceManager.GetString("ColumnValuesLineXValuesColumnDetailItemName", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineXValuesColumnNullInformationText {
            get {
                return ResourceManager.GetString("ColumnValuesLineXValuesColumnNullInformationText", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineYValuesColumnDateTimeMissMatchInformationText {
            get {
                return ResourceManager.GetString("ColumnValuesLineYValuesColumnDateTimeMissMatchInformationText", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineYValuesColumnDetailItemName {
            get {
                return ResourceManager.GetString("ColumnValuesLineYValuesColumnDetailItemName", resourceCulture);
            }
        }
        
        internal static string ColumnValuesLineYValuesColumnNullInformationText {
            get {
                return ResourceManager.GetString("ColumnValuesLineYValuesColumnNullInformationText", resourceCulture);
            }
        }
        
        internal static string CombinationChartAutoTitleDistribution {
            get {
                return ResourceManager.GetString("CombinationChartAutoTitleDistribution", resourceCulture);
            }
        }
        
        internal static string CombinationChartAutoTitleHistogram {
            get {
                return ResourceManager.GetString("CombinationChartAutoTitleHistogram", resourceCulture);
            }
        }
        
        internal static string CombinationChartAutoTitleXandY {
            get {
                return ResourceManager.GetString("CombinationChartAutoTitleXandY", resourceCulture);
            }
        }
        
        internal static string CombinationChartConfigurationError_ColumnNamesNotUsed {
            get {
                return ResourceManager.GetString("CombinationChartConfigurationError_ColumnNamesNotUsed", resourceCulture);
            }
        }
        
        internal static string CombinationChartConfigurationError_DualScalesAndStackedBars {
            get {
                return ResourceManager.GetString("CombinationChartConfigurationError_DualScalesAndStackedBars", resourceCulture);
            }
        }
        
        internal static string CombinationChartDefaultTitle {
            get {
                return ResourceManager.GetString("CombinationChartDefaultTitle", resourceCulture);
            }
        }
        
        internal static string CombinationChartRecommendation_CreateVisualCore_Title {
            get {
                return ResourceManager.GetString("CombinationChartRecommendation_CreateVisualCore_Title", resourceCulture);
            }
        }
        
        internal static string CommandPropertyDescription {
            get {
                return ResourceManager.GetString("CommandPropertyDescription", resourceCulture);
            }
        }
        
        internal static string CompatibilityInformationFutureVersionWarning {
            get {
                return ResourceManager.GetString("CompatibilityInformationFutureVersionWarning", resourceCulture);
            }
        }
        
        internal static string CompatibilityInformationOverwriteNewerVersion {
            get {
                return ResourceManager.GetString("CompatibilityInformationOverwriteNewerVersion", resourceCulture);
            }
        }
        
        internal static string CompatibilityInformationTitle {
            get {
                return ResourceManager.GetString("CompatibilityInformationTitle", resourceCulture);
            }
        }
        
        internal static string CompensateForMissingValuesPlotIssueTitle {
            get {
                return ResourceManager.GetString("CompensateForMissingValuesPlotIssueTitle", resourceCulture);
            }
        }
        
        internal static string ConditionValueAverage {
            get {
                return ResourceManager.GetString("ConditionValueAverage", resourceCulture);
            }
        }
        
        internal static string ConditionValueMax {
            get {
                return ResourceManager.GetString("ConditionValueMax", resourceCulture);
            }
        }
        
        internal static string ConditionValueMedian {
            get {
                return ResourceManager.GetString("ConditionValueMedian", resourceCulture);
            }
        }
        
        internal static string ConditionValueMin {
            get {
                return ResourceManager.GetString("ConditionValueMin", resourceCulture);
            }
        }
        
        internal static string ConfigurableGraphicalTableColumn_GetContextMenuItemsCore___Delete_column {
            get {
                return ResourceManager.GetString("ConfigurableGraphicalTableColumn_GetContextMenuItemsCore___Delete_column", resourceCulture);
            }
        }
        
        internal static string ConfigurableGraphicalTableColumn_GetContextMenuItemsCore___Duplicate_column {
            get {
                return ResourceManager.GetString("ConfigurableGraphicalTableColumn_GetContextMenuItemsCore___Duplicate_column", resourceCulture);
            }
        }
        
        internal static string ConfigurableGraphicalTableColumn_GetContextMenuItemsCore___Rename_column {
            get {
                return ResourceManager.GetString("ConfigurableGraphicalTableColumn_GetContextMenuItemsCore___Rename_column", resourceCulture);
            }
        }
        
        internal static string ConfigurableHtmlTextArea_GetContextMenuItems___Rename_text_area {
            get {
                return ResourceManager.GetString("ConfigurableHtmlTextArea_GetContextMenuItems___Rename_text_area", resourceCulture);
            }
        }
        
        internal static string ConfigurableKpiVisualization_GetContextMenuItemsCore___Delete_KPI {
            get {
                return ResourceManager.GetString("ConfigurableKpiVisualization_GetContextMenuItemsCore___Delete_KPI", resourceCulture);
            }
        }
        
        internal static string ConfigurableKpiVisualization_GetContextMenuItemsCore___Duplicate_KPI {
            get {
                return ResourceManager.GetString("ConfigurableKpiVisualization_GetContextMenuItemsCore___Duplicate_KPI", resourceCulture);
            }
        }
        
        internal static string ConfigurableKpiVisualization_GetContextMenuItemsCore___Rename_KPI {
            get {
                return ResourceManager.GetString("ConfigurableKpiVisualization_GetContextMenuItemsCore___Rename_KPI", resourceCulture);
            }
        }
        
        internal static string ConfigurableMapChartLayer_GetContextMenuItemsCore___Delete_layer {
            get {
                return ResourceManager.GetString("ConfigurableMapChartLayer_GetContextMenuItemsCore___Delete_layer", resourceCulture);
            }
        }
        
        internal static string ConfigurableMapChartLayer_GetContextMenuItemsCore___Duplicate_layer {
            get {
                return ResourceManager.GetString("ConfigurableMapChartLayer_GetContextMenuItemsCore___Duplicate_layer", resourceCulture);
            }
        }
        
        internal static string ConfigurableMapChartLayer_GetContextMenuItemsCore___Rename_layer {
            get {
                return ResourceManager.GetString("ConfigurableMapChartLayer_GetContextMenuItemsCore___Rename_layer", resourceCulture);
            }
        }
        
        internal static string ConfigurableVisualization_GetContextMenuItems___Delete_visualization {
            get {
                return ResourceManager.GetString("ConfigurableVisualization_GetContextMenuItems___Delete_visualization", resourceCulture);
            }
        }
        
        internal static string ConfigurableVisualization_GetContextMenuItems___Duplicate_visualization {
            get {
                return ResourceManager.GetString("ConfigurableVisualization_GetContextMenuItems___Duplicate_visualization", resourceCulture);
            }
        }
        
        internal static string ConfigurableVisualization_GetContextMenuItems___Maximize_visualization {
            get {
                return ResourceManager.GetString("ConfigurableVisualization_GetContextMenuItems___Maximize_visualization", resourceCulture);
            }
        }
        
        internal static string ConfigurableVisualization_GetContextMenuItems___Rename_visualization {
            get {
                return ResourceManager.GetString("ConfigurableVisualization_GetContextMenuItems___Rename_visualization", resourceCulture);
            }
        }
        
        internal static string ConfigurationBlockIssues {
            get {
                return ResourceManager.GetString("ConfigurationBlockIssues", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_AggregateInWhereClause {
            get {
                return ResourceManager.GetString("ConfigurationError_AggregateInWhereClause", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_AggregationOnCategoricalAxis {
            get {
                return ResourceManager.GetString("ConfigurationError_AggregationOnCategoricalAxis", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_AtLeastOneSubsetMustBeSpecified {
            get {
                return ResourceManager.GetString("ConfigurationError_AtLeastOneSubsetMustBeSpecified", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_AxisNotFound {
            get {
                return ResourceManager.GetString("ConfigurationError_AxisNotFound", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_BinningNotSupportedOnAxis {
            get {
                return ResourceManager.GetString("ConfigurationError_BinningNotSupportedOnAxis", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_CannotUseBaseRowIdWithFilteredData {
            get {
                return ResourceManager.GetString("ConfigurationError_CannotUseBaseRowIdWithFilteredData", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_CannotUseRowNumberWithMultipleDataTables {
            get {
                return ResourceManager.GetString("ConfigurationError_CannotUseRowNumberWithMultipleDataTables", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_CategoricalAxesEvaulationForStreamingData {
            get {
                return ResourceManager.GetString("ConfigurationError_CategoricalAxesEvaulationForStreamingData", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_CircularReferenceBetweenAxesDetected {
            get {
                return ResourceManager.GetString("ConfigurationError_CircularReferenceBetweenAxesDetected", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_ColumnCannotBeParsed {
            get {
                return ResourceManager.GetString("ConfigurationError_ColumnCannotBeParsed", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_ColumnNamesInvalid {
            get {
                return ResourceManager.GetString("ConfigurationError_ColumnNamesInvalid", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_ColumnNamesNotApplicable {
            get {
                return ResourceManager.GetString("ConfigurationError_ColumnNamesNotApplicable", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_ColumnNotFound {
            get {
                return ResourceManager.GetString("ConfigurationError_ColumnNotFound", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_ContinuousAxisCanOnlyReferenceColumnFromOneTable {
            get {
                return ResourceManager.GetString("ConfigurationError_ContinuousAxisCanOnlyReferenceColumnFromOneTable", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_ContinuousBinningError {
            get {
                return ResourceManager.GetString("ConfigurationError_ContinuousBinningError", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_DendrogramCombinedWithShowFilteredRange {
            get {
                return ResourceManager.GetString("ConfigurationError_DendrogramCombinedWithShowFilteredRange", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_DendrogramCombinedWithTrellis {
            get {
                return ResourceManager.GetString("ConfigurationError_DendrogramCombinedWithTrellis", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_DendrogramsNoSupportedWhenLimitedByStreamingMarking {
            get {
                return ResourceManager.GetString("ConfigurationError_DendrogramsNoSupportedWhenLimitedByStreamingMarking", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_DendrogramsNoSupportedWithStreamingMainTable {
            get {
                return ResourceManager.GetString("ConfigurationError_DendrogramsNoSupportedWithStreamingMainTable", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_DendrogramsNoSupportedWithStreamingSecondaryTable {
            get {
                return ResourceManager.GetString("ConfigurationError_DendrogramsNoSupportedWithStreamingSecondaryTable", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_EmptyDataTable {
            get {
                return ResourceManager.GetString("ConfigurationError_EmptyDataTable", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_EvaluateAfterFilteringAndOverInContinuous {
            get {
                return ResourceManager.GetString("ConfigurationError_EvaluateAfterFilteringAndOverInContinuous", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_EvaluateAfterFilteringAndOverWithHierarchiesInCategorical {
            get {
                return ResourceManager.GetString("ConfigurationError_EvaluateAfterFilteringAndOverWithHierarchiesInCategorical", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_ExternalTable {
            get {
                return ResourceManager.GetString("ConfigurationError_ExternalTable", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_ExternalTableOnlyAggregated {
            get {
                return ResourceManager.GetString("ConfigurationError_ExternalTableOnlyAggregated", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_ExternalTableVirtualColumns {
            get {
                return ResourceManager.GetString("ConfigurationError_ExternalTableVirtualColumns", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_HieararchyNotFound {
            get {
                return ResourceManager.GetString("ConfigurationError_HieararchyNotFound", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_IndividualScalingDuplicateColumn {
            get {
                return ResourceManager.GetString("ConfigurationError_IndividualScalingDuplicateColumn", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_IndividualScalingModeColorCombinedWithPies {
            get {
                return ResourceManager.GetString("ConfigurationError_IndividualScalingModeColorCombinedWithPies", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_IndividualScalingModeColorCombinedWithTileMarkers {
            get {
                return ResourceManager.GetString("ConfigurationError_IndividualScalingModeColorCombinedWithTileMarkers", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_IndividualScalingModeDualCombinedWithPies {
            get {
                return ResourceManager.GetString("ConfigurationError_IndividualScalingModeDualCombinedWithPies", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_IndividualScalingModeDualCombinedWithTileMarkers {
            get {
                return ResourceManager.GetString("ConfigurationError_IndividualScalingModeDualCombinedWithTileMarkers", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_IndividualScalingNonNumericData {
            get {
                return ResourceManager.GetString("ConfigurationError_IndividualScalingNonNumericData", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_IndividualScalingOnCategoricalAxis {
            get {
                return ResourceManager.GetString("ConfigurationError_IndividualScalingOnCategoricalAxis", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_InvalidExpression {
            get {
                return ResourceManager.GetString("ConfigurationError_InvalidExpression", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_ManuallySelectColumns {
            get {
                return ResourceManager.GetString("ConfigurationError_ManuallySelectColumns", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_MissingValues_CouldNotCompensateForMissingValues {
            get {
                return ResourceManager.GetString("ConfigurationError_MissingValues_CouldNotCompensateForMissingValues", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_MissingValues_CountNotSupported {
            get {
                return ResourceManager.GetString("ConfigurationError_MissingValues_CountNotSupported", resourceCulture);
            }
        }
    }
}
