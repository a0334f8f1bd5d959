namespace Elteno.Dxp.Application.Properties {
    using System;
    
    
#pragma warning disable 1591

    internal partial class Resources {
        
        internal static string Progress_ConvertingBookmarks {
            get {
                return ResourceManager.GetString("Progress_ConvertingBookmarks", resourceCulture);
            }
        }
        
        internal static string Progress_TablePlotAutoConfigure {
            get {
                return ResourceManager.GetString("Progress_TablePlotAutoConfigure", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_GeneratingPlotDetails {
            get {
                return ResourceManager.GetString("ProgressDescription_GeneratingPlotDetails", resourceCulture);
            }
        }
        
        internal static string Progressdescription_GeocodingColumnClassification {
            get {
                return ResourceManager.GetString("Progressdescription_GeocodingColumnClassification", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_GeocodingRuleEvaluation {
            get {
                return ResourceManager.GetString("ProgressDescription_GeocodingRuleEvaluation", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_LoadingBackgroundImage {
            get {
                return ResourceManager.GetString("ProgressDescription_LoadingBackgroundImage", resourceCulture);
            }
        }
        
        internal static string ProgressDescription_WritingPlotDetails {
            get {
                return ResourceManager.GetString("ProgressDescription_WritingPlotDetails", resourceCulture);
            }
        }
        
        internal static string ProgressDescriptionOpeningFile {
            get {
                return ResourceManager.GetString("ProgressDescriptionOpeningFile", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_ConvertingBookmarks {
            get {
                return ResourceManager.GetString("ProgressTitle_ConvertingBookmarks", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_GeocodingColumnClassification {
            get {
                return ResourceManager.GetString("ProgressTitle_GeocodingColumnClassification", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_GeocodingColumnClassificationFallback {
            get {
                return ResourceManager.GetString("ProgressTitle_GeocodingColumnClassificationFallback", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_GeocodingColumnClassificationService {
            get {
                return ResourceManager.GetString("ProgressTitle_GeocodingColumnClassificationService", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_GeocodingRuleEvalutation {
            get {
                return ResourceManager.GetString("ProgressTitle_GeocodingRuleEvalutation", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_LoadBackground {
            get {
                return ResourceManager.GetString("ProgressTitle_LoadBackground", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_SerializePreview {
            get {
                return ResourceManager.GetString("ProgressTitle_SerializePreview", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_TablePlotAutoConfigure {
            get {
                return ResourceManager.GetString("ProgressTitle_TablePlotAutoConfigure", resourceCulture);
            }
        }
        
        internal static string ProgressTitleOpenFile {
            get {
                return ResourceManager.GetString("ProgressTitleOpenFile", resourceCulture);
            }
        }
        
        internal static string PromptUserValueSource_FormattedPreview {
            get {
                return ResourceManager.GetString("PromptUserValueSource_FormattedPreview", resourceCulture);
            }
        }
        
        internal static string PromptUserValueSource_MissingUserValue {
            get {
                return ResourceManager.GetString("PromptUserValueSource_MissingUserValue", resourceCulture);
            }
        }
        
        internal static string PromptUserValueSource_UserValueIsNull {
            get {
                return ResourceManager.GetString("PromptUserValueSource_UserValueIsNull", resourceCulture);
            }
        }
        
        internal static string PromptUserValueSource_UserValueNotBoolean {
            get {
                return ResourceManager.GetString("PromptUserValueSource_UserValueNotBoolean", resourceCulture);
            }
        }
        
        internal static string PromptUserValueSource_UserValueNotDouble {
            get {
                return ResourceManager.GetString("PromptUserValueSource_UserValueNotDouble", resourceCulture);
            }
        }
        
        internal static string PromptUserValueSource_UserValueNotInteger {
            get {
                return ResourceManager.GetString("PromptUserValueSource_UserValueNotInteger", resourceCulture);
            }
        }
        
        internal static string PromptUserValueSource_UserValueNotParsable {
            get {
                return ResourceManager.GetString("PromptUserValueSource_UserValueNotParsable", resourceCulture);
            }
        }
        
        internal static string QuickPickItemAverage {
            get {
                return ResourceManager.GetString("QuickPickItemAverage", resourceCulture);
            }
        }
        
        internal static string QuickPickItemCustomExpression {
            get {
                return ResourceManager.GetString("QuickPickItemCustomExpression", resourceCulture);
            }
        }
        
        internal static string QuickPickItemMax {
            get {
                return ResourceManager.GetString("QuickPickItemMax", resourceCulture);
            }
        }
        
        internal static string QuickPickItemMedian {
            get {
                return ResourceManager.GetString("QuickPickItemMedian", resourceCulture);
            }
        }
        
        internal static string QuickPickItemMin {
            get {
                return ResourceManager.GetString("QuickPickItemMin", resourceCulture);
            }
        }
        
        internal static string QuickPickItemPercent {
            get {
                return ResourceManager.GetString("QuickPickItemPercent", resourceCulture);
            }
        }
        
        internal static string QuickPickItemPercentile {
            get {
                return ResourceManager.GetString("QuickPickItemPercentile", resourceCulture);
            }
        }
        
        internal static string QuickPickItemValue {
            get {
                return ResourceManager.GetString("QuickPickItemValue", resourceCulture);
            }
        }
        
        internal static string RadioButtonFilterContextMenuName {
            get {
                return ResourceManager.GetString("RadioButtonFilterContextMenuName", resourceCulture);
            }
        }
        
        internal static string RadioButtonFilterDisplayName {
            get {
                return ResourceManager.GetString("RadioButtonFilterDisplayName", resourceCulture);
            }
        }
        
        internal static string RadioButtonToString {
            get {
                return ResourceManager.GetString("RadioButtonToString", resourceCulture);
            }
        }
        
        internal static string RangeFilter_StreamingStringsNotSupported {
            get {
                return ResourceManager.GetString("RangeFilter_StreamingStringsNotSupported", resourceCulture);
            }
        }
        
        internal static string RangeFilterConfiguratorApplyInvalidRange {
            get {
                return ResourceManager.GetString("RangeFilterConfiguratorApplyInvalidRange", resourceCulture);
            }
        }
        
        internal static string RangeFilterContextMenuName {
            get {
                return ResourceManager.GetString("RangeFilterContextMenuName", resourceCulture);
            }
        }
        
        internal static string RangeFilterDisplayName {
            get {
                return ResourceManager.GetString("RangeFilterDisplayName", resourceCulture);
            }
        }
        
        internal static string RangeFilterIncludeEmpty {
            get {
                return ResourceManager.GetString("RangeFilterIncludeEmpty", resourceCulture);
            }
        }
        
        internal static string RangeFilterToStringLessThanOrEqualTo {
            get {
                return ResourceManager.GetString("RangeFilterToStringLessThanOrEqualTo", resourceCulture);
            }
        }
        
        internal static string RangeToString {
            get {
                return ResourceManager.GetString("RangeToString", resourceCulture);
            }
        }
        
        internal static string Recommendation_GetExpressionDescription__and_ {
            get {
                return ResourceManager.GetString("Recommendation_GetExpressionDescription__and_", resourceCulture);
            }
        }
        
        internal static string Recommendation_GetExpressionDescription_binned {
            get {
                return ResourceManager.GetString("Recommendation_GetExpressionDescription_binned", resourceCulture);
            }
        }
        
        internal static string Recommendation_MultipleColumnsInDescription {
            get {
                return ResourceManager.GetString("Recommendation_MultipleColumnsInDescription", resourceCulture);
            }
        }
        
        internal static string Recommendation_MultipleMeasuresInDescription {
            get {
                return ResourceManager.GetString("Recommendation_MultipleMeasuresInDescription", resourceCulture);
            }
        }
        
        internal static string Recommendation_Title_CorrelationTo {
            get {
                return ResourceManager.GetString("Recommendation_Title_CorrelationTo", resourceCulture);
            }
        }
        
        internal static string Reconnect_Error_AnErrorOccured {
            get {
                return ResourceManager.GetString("Reconnect_Error_AnErrorOccured", resourceCulture);
            }
        }
        
        internal static string Reconnect_Error_IncorrectCredentials {
            get {
                return ResourceManager.GetString("Reconnect_Error_IncorrectCredentials", resourceCulture);
            }
        }
        
        internal static string Reconnect_IntegratedLoginPasswordMessage {
            get {
                return ResourceManager.GetString("Reconnect_IntegratedLoginPasswordMessage", resourceCulture);
            }
        }
        
        internal static string Reconnect_Notification_Summary {
            get {
                return ResourceManager.GetString("Reconnect_Notification_Summary", resourceCulture);
            }
        }
        
        internal static string Reconnect_Notification_Title {
            get {
                return ResourceManager.GetString("Reconnect_Notification_Title", resourceCulture);
            }
        }
        
        internal static string ReferenceCurveFittingModelContextMenuTitle {
            get {
                return ResourceManager.GetString("ReferenceCurveFittingModelContextMenuTitle", resourceCulture);
            }
        }
        
        internal static string ReferenceCurveFittingModelTitle {
            get {
                return ResourceManager.GetString("ReferenceCurveFittingModelTitle", resourceCulture);
            }
        }
        
        internal static string ReferenceCurveFromTableFittingModelContextMenuTitle {
            get {
                return ResourceManager.GetString("ReferenceCurveFromTableFittingModelContextMenuTitle", resourceCulture);
            }
        }
        
        internal static string ReferenceCurveFromTableFittingModelTitle {
            get {
                return ResourceManager.GetString("ReferenceCurveFromTableFittingModelTitle", resourceCulture);
            }
        }
        
        internal static string ReferenceItemDetailCurveName {
            get {
                return ResourceManager.GetString("ReferenceItemDetailCurveName", resourceCulture);
            }
        }
        
        internal static string ReferenceItemDetailExpression {
            get {
                return ResourceManager.GetString("ReferenceItemDetailExpression", resourceCulture);
            }
        }
        
        internal static string ReferenceItemDetailExpressionWithValues {
            get {
                return ResourceManager.GetString("ReferenceItemDetailExpressionWithValues", resourceCulture);
            }
        }
        
        internal static string ReferenceItemDetailPointName {
            get {
                return ResourceManager.GetString("ReferenceItemDetailPointName", resourceCulture);
            }
        }
        
        internal static string ReferenceLineEvaluationErrorTitle {
            get {
                return ResourceManager.GetString("ReferenceLineEvaluationErrorTitle", resourceCulture);
            }
        }
        
        internal static string ReferenceLineEvaluationValueOutOfBounds {
            get {
                return ResourceManager.GetString("ReferenceLineEvaluationValueOutOfBounds", resourceCulture);
            }
        }
        
        internal static string ReferenceLineFromTableTitle {
            get {
                return ResourceManager.GetString("ReferenceLineFromTableTitle", resourceCulture);
            }
        }
        
        internal static string ReferenceLineHorizontalLine {
            get {
                return ResourceManager.GetString("ReferenceLineHorizontalLine", resourceCulture);
            }
        }
        
        internal static string ReferenceLineInvalidExpression {
            get {
                return ResourceManager.GetString("ReferenceLineInvalidExpression", resourceCulture);
            }
        }
        
        internal static string ReferenceLineOnPercentScaleError {
            get {
                return ResourceManager.GetString("ReferenceLineOnPercentScaleError", resourceCulture);
            }
        }
        
        internal static string ReferenceLineTitle {
            get {
                return ResourceManager.GetString("ReferenceLineTitle", resourceCulture);
            }
        }
        
        internal static string ReferenceLineVariableDescription {
            get {
                return ResourceManager.GetString("ReferenceLineVariableDescription", resourceCulture);
            }
        }
        
        internal static string ReferenceLineVerticalLine {
            get {
                return ResourceManager.GetString("ReferenceLineVerticalLine", resourceCulture);
            }
        }
        
        internal static string ReferenceLineXAxisTitle {
            get {
                return ResourceManager.GetString("ReferenceLineXAxisTitle", resourceCulture);
            }
        }
        
        internal static string ReferenceLineYAxisTitle {
            get {
                return ResourceManager.GetString("ReferenceLineYAxisTitle", resourceCulture);
            }
        }
        
        internal static string ReloadDataTableAfterScriptTrustNotificationWarningSummary {
            get {
                return ResourceManager.GetString("ReloadDataTableAfterScriptTrustNotificationWarningSummary", resourceCulture);
            }
        }
        
        internal static string ReloadDataTableAfterScriptTrustTitle {
            get {
                return ResourceManager.GetString("ReloadDataTableAfterScriptTrustTitle", resourceCulture);
            }
        }
        
        internal static string RemainingExternalQueries {
            get {
                return ResourceManager.GetString("RemainingExternalQueries", resourceCulture);
            }
        }
        
        internal static string RendererMissing {
            get {
                return ResourceManager.GetString("RendererMissing", resourceCulture);
            }
        }
        
        internal static string RenderError_Unknown {
            get {
                return ResourceManager.GetString("RenderError_Unknown", resourceCulture);
            }
        }
        
        internal static string RenderingValueInLabel {
            get {
                return ResourceManager.GetString("RenderingValueInLabel", resourceCulture);
            }
        }
        
        internal static string Resources_ConfigurationError_NoColumns {
            get {
                return ResourceManager.GetString("Resources.ConfigurationError_NoColumns", resourceCulture);
            }
        }
        
        internal static string Resources_InformationFlowDiff_Property_EmbeddedInformationLinkName {
            get {
                return ResourceManager.GetString("Resources.InformationFlowDiff_Property_EmbeddedInformationLinkName", resourceCulture);
            }
        }
        
        internal static string Resources_InformationFlowDiff_Property_PreviousCustomQuery {
            get {
                return ResourceManager.GetString("Resources.InformationFlowDiff_Property_PreviousCustomQuery", resourceCulture);
            }
        }
        
        internal static string Resources_InformationFlowDiff_TooltipHeader_Column {
            get {
                return ResourceManager.GetString("Resources.InformationFlowDiff_TooltipHeader_Column", resourceCulture);
            }
        }
        
        internal static string ResultPropertiesPropertyHeader {
            get {
                return ResourceManager.GetString("ResultPropertiesPropertyHeader", resourceCulture);
            }
        }
        
        internal static string ResultPropertiesValueHeader {
            get {
                return ResourceManager.GetString("ResultPropertiesValueHeader", resourceCulture);
            }
        }
        
        internal static string ReviewExternalActionCheckboxText {
            get {
                return ResourceManager.GetString("ReviewExternalActionCheckboxText", resourceCulture);
            }
        }
        
        internal static string ReviewExternalActionTitle {
            get {
                return ResourceManager.GetString("ReviewExternalActionTitle", resourceCulture);
            }
        }
        
        internal static string ReviewTrustNoPermissionTrustExternalActionTooltip {
            get {
                return ResourceManager.GetString("ReviewTrustNoPermissionTrustExternalActionTooltip", resourceCulture);
            }
        }
        
        internal static string RoleTagColumnDescription {
            get {
                return ResourceManager.GetString("RoleTagColumnDescription", resourceCulture);
            }
        }
        
        internal static string RowLimitLegendText {
            get {
                return ResourceManager.GetString("RowLimitLegendText", resourceCulture);
            }
        }
        
        internal static string RowLimitLegendTitle {
            get {
                return ResourceManager.GetString("RowLimitLegendTitle", resourceCulture);
            }
        }
        
        internal static string RuleBuilderDialogMax {
            get {
                return ResourceManager.GetString("RuleBuilderDialogMax", resourceCulture);
            }
        }
        
        internal static string RuleBuilderDialogMin {
            get {
                return ResourceManager.GetString("RuleBuilderDialogMin", resourceCulture);
            }
        }
        
        internal static string RuleExpression_NotAggregated {
            get {
                return ResourceManager.GetString("RuleExpression_NotAggregated", resourceCulture);
            }
        }
        
        internal static string RuleExpression_NotBooleanResult {
            get {
                return ResourceManager.GetString("RuleExpression_NotBooleanResult", resourceCulture);
            }
        }
        
        internal static string RuleOperatorBetween {
            get {
                return ResourceManager.GetString("RuleOperatorBetween", resourceCulture);
            }
        }
        
        internal static string RuleOperatorBooleanExpression {
            get {
                return ResourceManager.GetString("RuleOperatorBooleanExpression", resourceCulture);
            }
        }
        
        internal static string RuleOperatorBottom {
            get {
                return ResourceManager.GetString("RuleOperatorBottom", resourceCulture);
            }
        }
        
        internal static string RuleOperatorContains {
            get {
                return ResourceManager.GetString("RuleOperatorContains", resourceCulture);
            }
        }
        
        internal static string RuleOperatorEndsWith {
            get {
                return ResourceManager.GetString("RuleOperatorEndsWith", resourceCulture);
            }
        }
        
        internal static string RuleOperatorEqual {
            get {
                return ResourceManager.GetString("RuleOperatorEqual", resourceCulture);
            }
        }
        
        internal static string RuleOperatorGreater {
            get {
                return ResourceManager.GetString("RuleOperatorGreater", resourceCulture);
            }
        }
        
        internal static string RuleOperatorGreaterOrEqual {
            get {
                return ResourceManager.GetString("RuleOperatorGreaterOrEqual", resourceCulture);
            }
        }
        
        internal static string RuleOperatorLess {
            get {
                return ResourceManager.GetString("RuleOperatorLess", resourceCulture);
            }
        }
        
        internal static string RuleOperatorLessOrEqual {
            get {
                return ResourceManager.GetString("RuleOperatorLessOrEqual", resourceCulture);
            }
        }
        
        internal static string RuleOperatorNotEqual {
            get {
                return ResourceManager.GetString("RuleOperatorNotEqual", resourceCulture);
            }
        }
        
        internal static string RuleOperatorStartsWith {
            get {
                return ResourceManager.GetString("RuleOperatorStartsWith", resourceCulture);
            }
        }
        
        internal static string RuleOperatorTop {
            get {
                return ResourceManager.GetString("RuleOperatorTop", resourceCulture);
            }
        }
        
        internal static string ScatterPlot_SplittingPieMarkers_IssueMessage {
            get {
                return ResourceManager.GetString("ScatterPlot_SplittingPieMarkers_IssueMessage", resourceCulture);
            }
        }
        
        internal static string ScatterPlot_SplittingPieMarkers_IssueTitle {
            get {
                return ResourceManager.GetString("ScatterPlot_SplittingPieMarkers_IssueTitle", resourceCulture);
            }
        }
        
        internal static string ScatterPlot3dDefaultDynamicTitle {
            get {
                return ResourceManager.GetString("ScatterPlot3dDefaultDynamicTitle", resourceCulture);
            }
        }
        
        internal static string ScatterPlot3dDefaultTitle {
            get {
                return ResourceManager.GetString("ScatterPlot3dDefaultTitle", resourceCulture);
            }
        }
        
        internal static string ScatterPlotAutoTitleDensityPlot {
            get {
                return ResourceManager.GetString("ScatterPlotAutoTitleDensityPlot", resourceCulture);
            }
        }
        
        internal static string ScatterPlotConfigurationError_ColumnNamesNotUsed {
            get {
                return ResourceManager.GetString("ScatterPlotConfigurationError_ColumnNamesNotUsed", resourceCulture);
            }
        }
        
        internal static string ScatterPlotDefaultDynamicTitle {
            get {
                return ResourceManager.GetString("ScatterPlotDefaultDynamicTitle", resourceCulture);
            }
        }
        
        internal static string ScatterPlotDefaultTitle {
            get {
                return ResourceManager.GetString("ScatterPlotDefaultTitle", resourceCulture);
            }
        }
        
        internal static string ScatterPlotEmptyValuesInDrawingOrderIssueMessage {
            get {
                return ResourceManager.GetString("ScatterPlotEmptyValuesInDrawingOrderIssueMessage", resourceCulture);
            }
        }
        
        internal static string ScatterPlotEmptyValuesInDrawingOrderIssueTitle {
            get {
                return ResourceManager.GetString("ScatterPlotEmptyValuesInDrawingOrderIssueTitle", resourceCulture);
            }
        }
        
        internal static string ScatterPlotOverlappingTiledMarkersIssueMessage {
            get {
                return ResourceManager.GetString("ScatterPlotOverlappingTiledMarkersIssueMessage", resourceCulture);
            }
        }
        
        internal static string ScatterPlotOverlappingTiledMarkersIssueTitle {
            get {
                return ResourceManager.GetString("ScatterPlotOverlappingTiledMarkersIssueTitle", resourceCulture);
            }
        }
        
        internal static string ScatterPlotSmallTiledMarkersIssueMessage {
            get {
                return ResourceManager.GetString("ScatterPlotSmallTiledMarkersIssueMessage", resourceCulture);
            }
        }
        
        internal static string ScatterPlotSmallTiledMarkersIssueTitle {
            get {
                return ResourceManager.GetString("ScatterPlotSmallTiledMarkersIssueTitle", resourceCulture);
            }
        }
        
        internal static string ScriptExecutionExceptionMessage {
            get {
                return ResourceManager.GetString("ScriptExecutionExceptionMessage", resourceCulture);
            }
        }
        
        internal static string ScriptParameterTypeDataTable {
            get {
                return ResourceManager.GetString("ScriptParameterTypeDataTable", resourceCulture);
            }
        }
        
        internal static string ScriptParameterTypePage {
            get {
                return ResourceManager.GetString("ScriptParameterTypePage", resourceCulture);
            }
        }
        
        internal static string ScriptParameterTypeVisualization {
            get {
                return ResourceManager.GetString("ScriptParameterTypeVisualization", resourceCulture);
            }
        }
        
        internal static string ScriptSupportIsNotinstalled {
            get {
                return ResourceManager.GetString("ScriptSupportIsNotinstalled", resourceCulture);
            }
        }
        
        internal static string ScriptSupportNotSupportedOnPlatform {
            get {
                return ResourceManager.GetString("ScriptSupportNotSupportedOnPlatform", resourceCulture);
            }
        }
        
        internal static string ScriptTrustError_NotificationDetails {
            get {
                return ResourceManager.GetString("ScriptTrustError_NotificationDetails", resourceCulture);
            }
        }
        
        internal static string ScriptTrustError_NotificationSummary {
            get {
                return ResourceManager.GetString("ScriptTrustError_NotificationSummary", resourceCulture);
            }
        }
        
        internal static string ScriptTrustError_NotificationTitle {
            get {
                return ResourceManager.GetString("ScriptTrustError_NotificationTitle", resourceCulture);
            }
        }
        
        internal static string ScriptTrustFailedDetails {
            get {
                return ResourceManager.GetString("ScriptTrustFailedDetails", resourceCulture);
            }
        }
        
        internal static string ScriptTrustFailedSummary {
            get {
                return ResourceManager.GetString("ScriptTrustFailedSummary", resourceCulture);
            }
        }
        
        internal static string ScriptTrustFailedTitle {
            get {
                return ResourceManager.GetString("ScriptTrustFailedTitle", resourceCulture);
            }
        }
        
        internal static string SearchMarkingAllMatchingValues {
            get {
                return ResourceManager.GetString("SearchMarkingAllMatchingValues", resourceCulture);
            }
        }
        
        internal static string SelectColumnsDialog_AggregationMethodNone {
            get {
                return ResourceManager.GetString("SelectColumnsDialog_AggregationMethodNone", resourceCulture);
            }
        }
        
        internal static string SetActiveVisualVisualizationType {
            get {
                return ResourceManager.GetString("SetActiveVisualVisualizationType", resourceCulture);
            }
        }
        
        internal static string SimilarityTool_DisplayName {
            get {
                return ResourceManager.GetString("SimilarityTool_DisplayName", resourceCulture);
            }
        }
        
        internal static string SparklinesDefaultTitle {
            get {
                return ResourceManager.GetString("SparklinesDefaultTitle", resourceCulture);
            }
        }
        
        internal static string Spearman {
            get {
                return ResourceManager.GetString("Spearman", resourceCulture);
            }
        }
        
        internal static string SpearmanRankDetailsPlotTitle {
            get {
                return ResourceManager.GetString("SpearmanRankDetailsPlotTitle", resourceCulture);
            }
        }
        
        internal static string SpuriousSaveErrorMessage {
            get {
                return ResourceManager.GetString("SpuriousSaveErrorMessage", resourceCulture);
            }
        }
        
        internal static string StandardToolbarName {
            get {
                return ResourceManager.GetString("StandardToolbarName", resourceCulture);
            }
        }
        
        internal static string StraightLineFitModelContextMenuTitle {
            get {
                return ResourceManager.GetString("StraightLineFitModelContextMenuTitle", resourceCulture);
            }
        }
        
        internal static string StraightLineFitModelTitle {
            get {
                return ResourceManager.GetString("StraightLineFitModelTitle", resourceCulture);
            }
        }
        
        internal static string StreamingError_GraphicalTableColumnLimitedByStreamingMarking {
            get {
                return ResourceManager.GetString("StreamingError_GraphicalTableColumnLimitedByStreamingMarking", resourceCulture);
            }
        }
        
        internal static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        internal static string SummaryTableColumnsHeader {
            get {
                return ResourceManager.GetString("SummaryTableColumnsHeader", resourceCulture);
            }
        }
        
        internal static string SummaryTableDefaultDynamicTitle {
            get {
                return ResourceManager.GetString("SummaryTableDefaultDynamicTitle", resourceCulture);
            }
        }
        
        internal static string SummaryTableDefaultTitle {
            get {
                return ResourceManager.GetString("SummaryTableDefaultTitle", resourceCulture);
            }
        }
        
        internal static string Table {
            get {
                return ResourceManager.GetString("Table", resourceCulture);
            }
        }
        
        internal static string TableDefaultDynamicTitle {
            get {
                return ResourceManager.GetString("TableDefaultDynamicTitle", resourceCulture);
            }
        }
        
        internal static string TablePlot_DistinctWithOtherColorColumnError {
            get {
                return ResourceManager.GetString("TablePlot_DistinctWithOtherColorColumnError", resourceCulture);
            }
        }
        
        internal static string TablePlot_SortByOthersWithDistinctError {
            get {
                return ResourceManager.GetString("TablePlot_SortByOthersWithDistinctError", resourceCulture);
            }
        }
        
        internal static string TablePlot_VirtualColumnsWithDistinctError {
            get {
                return ResourceManager.GetString("TablePlot_VirtualColumnsWithDistinctError", resourceCulture);
            }
        }
        
        internal static string TablePlotBaseAutoTitleSingleColumn {
            get {
                return ResourceManager.GetString("TablePlotBaseAutoTitleSingleColumn", resourceCulture);
            }
        }
        
        internal static string TablePlotBaseAutoTitleSubsetOfColumns {
            get {
                return ResourceManager.GetString("TablePlotBaseAutoTitleSubsetOfColumns", resourceCulture);
            }
        }
        
        internal static string TablePlotBaseReplaceValueDataTableIsExternalMessage {
            get {
                return ResourceManager.GetString("TablePlotBaseReplaceValueDataTableIsExternalMessage", resourceCulture);
            }
        }
        
        internal static string TablePlotBaseReplaceValueReadMore {
            get {
                return ResourceManager.GetString("TablePlotBaseReplaceValueReadMore", resourceCulture);
            }
        }
        
        internal static string TablePlotBaseReplaceValueValuesCannotBeReplacedMessage {
            get {
                return ResourceManager.GetString("TablePlotBaseReplaceValueValuesCannotBeReplacedMessage", resourceCulture);
            }
        }
        
        internal static string TablePlotBaseWebView_ReplaceValue_NullPreviewText {
            get {
                return ResourceManager.GetString("TablePlotBaseWebView_ReplaceValue_NullPreviewText", resourceCulture);
            }
        }
        
        internal static string TablePlotRecommendation_CreateVisualCore_Description_View_column__0__in_a_table_ {
            get {
                return ResourceManager.GetString("TablePlotRecommendation_CreateVisualCore_Description_View_column__0__in_a_table_", resourceCulture);
            }
        }
        
        internal static string TablePlotRecommendation_CreateVisualCore_Description_View_the__0__selected_columns_in_a_table_ {
            get {
                return ResourceManager.GetString("TablePlotRecommendation_CreateVisualCore_Description_View_the__0__selected_columns_in_a_table_", resourceCulture);
            }
        }
        
        internal static string TablePlotRecommendation_CreateVisualCore_Title {
            get {
                return ResourceManager.GetString("TablePlotRecommendation_CreateVisualCore_Title", resourceCulture);
            }
        }
        
        internal static string TabularWebView_ReplaceValue_ProgressDescription {
            get {
                return ResourceManager.GetString("TabularWebView_ReplaceValue_ProgressDescription", resourceCulture);
            }
        }
        
        internal static string TabularWebView_ReplaceValue_ProgressTitle {
            get {
                return ResourceManager.GetString("TabularWebView_ReplaceValue_ProgressTitle", resourceCulture);
            }
        }
        
        internal static string TagPanelTitle {
            get {
                return ResourceManager.GetString("TagPanelTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] TemplatePresentation {
            get {
                return ((byte[])(ResourceManager.GetObject("TemplatePresentation", resourceCulture)));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] TemplateSpreadsheet {
            get {
                return ((byte[])(ResourceManager.GetObject("TemplateSpreadsheet", resourceCulture)));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] TemplateWidescreenPresentation {
            get {
                return ((byte[])(ResourceManager.GetObject("TemplateWidescreenPresentation", resourceCulture)));
            }
        }
        
        internal static string TextBoxDefaultTitle {
            get {
                return ResourceManager.GetString("TextBoxDefaultTitle", resourceCulture);
            }
        }
        
        internal static string TextFilterContextMenuName {
            get {
                return ResourceManager.GetString("TextFilterContextMenuName", resourceCulture);
            }
        }
        
        internal static string TextFilterDisplayName {
            get {
                return ResourceManager.GetString("TextFilterDisplayName", resourceCulture);
            }
        }
        
        internal static string TextFilterEmptyText {
            get {
                return ResourceManager.GetString("TextFilterEmptyText", resourceCulture);
            }
        }
        
        internal static string TextFilterToString {
            get {
                return ResourceManager.GetString("TextFilterToString", resourceCulture);
            }
        }
        
        internal static string TheScriptHasBeenRemoved {
            get {
                return ResourceManager.GetString("TheScriptHasBeenRemoved", resourceCulture);
            }
        }
        
        internal static string TheScriptIsNotTrusted {
            get {
                return ResourceManager.GetString("TheScriptIsNotTrusted", resourceCulture);
            }
        }
        
        internal static string TheScriptRequiresMoreArgumentsThanSupplied {
            get {
                return ResourceManager.GetString("TheScriptRequiresMoreArgumentsThanSupplied", resourceCulture);
            }
        }
        
        internal static string TreemapAutoTitleColor {
            get {
                return ResourceManager.GetString("TreemapAutoTitleColor", resourceCulture);
            }
        }
        
        internal static string TreemapAutoTitleOnlyHierarchy {
            get {
                return ResourceManager.GetString("TreemapAutoTitleOnlyHierarchy", resourceCulture);
            }
        }
        
        internal static string TreemapAutoTitleSize {
            get {
                return ResourceManager.GetString("TreemapAutoTitleSize", resourceCulture);
            }
        }
        
        internal static string TreemapDefaultTitle {
            get {
                return ResourceManager.GetString("TreemapDefaultTitle", resourceCulture);
            }
        }
        
        internal static string TreemapLegendHierarchyTitle {
            get {
                return ResourceManager.GetString("TreemapLegendHierarchyTitle", resourceCulture);
            }
        }
        
        internal static string TreemapLegendSizeByTitle {
            get {
                return ResourceManager.GetString("TreemapLegendSizeByTitle", resourceCulture);
            }
        }
        
        internal static string TreemapNegativeValuesMessage {
            get {
                return ResourceManager.GetString("TreemapNegativeValuesMessage", resourceCulture);
            }
        }
        
        internal static string TreemapNegativeValuesTitle {
            get {
                return ResourceManager.GetString("TreemapNegativeValuesTitle", resourceCulture);
            }
        }
        
        internal static string TreemapNoValues {
            get {
                return ResourceManager.GetString("TreemapNoValues", resourceCulture);
            }
        }
    }
}
