namespace Elteno.Dxp.Application.Properties {
    internal partial class Resources {
        
        internal static string ConfigurationError_MissingValues_CountNotSupportedTimeColumn {
            get {
                return ResourceManager.GetString("ConfigurationError_MissingValues_CountNotSupportedTimeColumn", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_MissingValues_MultipleTimeHierarchies {
            get {
                return ResourceManager.GetString("ConfigurationError_MissingValues_MultipleTimeHierarchies", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_MissingValues_TooManyNodes {
            get {
                return ResourceManager.GetString("ConfigurationError_MissingValues_TooManyNodes", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_MultipleContinuousAxesWithMultipleExpressions {
            get {
                return ResourceManager.GetString("ConfigurationError_MultipleContinuousAxesWithMultipleExpressions", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_MultipleExpressionsUnsupportedDataTypes {
            get {
                return ResourceManager.GetString("ConfigurationError_MultipleExpressionsUnsupportedDataTypes", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_MultipleNonAggretatingExpressions {
            get {
                return ResourceManager.GetString("ConfigurationError_MultipleNonAggretatingExpressions", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_NamedSetUsedInGrandTotals {
            get {
                return ResourceManager.GetString("ConfigurationError_NamedSetUsedInGrandTotals", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_NoAggregationMethod {
            get {
                return ResourceManager.GetString("ConfigurationError_NoAggregationMethod", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_NoDataTable {
            get {
                return ResourceManager.GetString("ConfigurationError_NoDataTable", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_NonAggregatingAxisCanOnlyUseColumnFromPrimaryTable {
            get {
                return ResourceManager.GetString("ConfigurationError_NonAggregatingAxisCanOnlyUseColumnFromPrimaryTable", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_NonMasterTableColumnOnSplittingContinuousAxis {
            get {
                return ResourceManager.GetString("ConfigurationError_NonMasterTableColumnOnSplittingContinuousAxis", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_OverExpressionsCanOnlyReferenceMasterTable {
            get {
                return ResourceManager.GetString("ConfigurationError_OverExpressionsCanOnlyReferenceMasterTable", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_PlotCanOnlyUseColumnsFromMainTable {
            get {
                return ResourceManager.GetString("ConfigurationError_PlotCanOnlyUseColumnsFromMainTable", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_PostAggregateExpressionNotAllowed {
            get {
                return ResourceManager.GetString("ConfigurationError_PostAggregateExpressionNotAllowed", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_SelectionNamesNotUsed {
            get {
                return ResourceManager.GetString("ConfigurationError_SelectionNamesNotUsed", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_SelectionsCannotBeUsedOnContinousAxis {
            get {
                return ResourceManager.GetString("ConfigurationError_SelectionsCannotBeUsedOnContinousAxis", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_SelectionsCannotBeUsedWithGrandOrSubTotals_ColumnAxis {
            get {
                return ResourceManager.GetString("ConfigurationError_SelectionsCannotBeUsedWithGrandOrSubTotals_ColumnAxis", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_SelectionsCannotBeUsedWithGrandOrSubTotals_RowsAxis {
            get {
                return ResourceManager.GetString("ConfigurationError_SelectionsCannotBeUsedWithGrandOrSubTotals_RowsAxis", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_SelectionsNotPossibleOnInnerAxis {
            get {
                return ResourceManager.GetString("ConfigurationError_SelectionsNotPossibleOnInnerAxis", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_Streaming_PieChartNotSupported {
            get {
                return ResourceManager.GetString("ConfigurationError_Streaming_PieChartNotSupported", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_Streaming_PiesNotSupported {
            get {
                return ResourceManager.GetString("ConfigurationError_Streaming_PiesNotSupported", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_Streaming_SubsetsNotSupported {
            get {
                return ResourceManager.GetString("ConfigurationError_Streaming_SubsetsNotSupported", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_Streaming_TotalsOnUnderlyingRowValues {
            get {
                return ResourceManager.GetString("ConfigurationError_Streaming_TotalsOnUnderlyingRowValues", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_StreamingMainTableNotSupported {
            get {
                return ResourceManager.GetString("ConfigurationError_StreamingMainTableNotSupported", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_StreamingSecondaryTableNotSupported {
            get {
                return ResourceManager.GetString("ConfigurationError_StreamingSecondaryTableNotSupported", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_TheColumnIsNotValid {
            get {
                return ResourceManager.GetString("ConfigurationError_TheColumnIsNotValid", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_TheHierarchyIsNotValid {
            get {
                return ResourceManager.GetString("ConfigurationError_TheHierarchyIsNotValid", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_Tiles_CombinedWithDateTimeValues {
            get {
                return ResourceManager.GetString("ConfigurationError_Tiles_CombinedWithDateTimeValues", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_Tiles_CombinedWithLogScale {
            get {
                return ResourceManager.GetString("ConfigurationError_Tiles_CombinedWithLogScale", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_YAxisCanOnlyUseColumnsFromPrimaryTable {
            get {
                return ResourceManager.GetString("ConfigurationError_YAxisCanOnlyUseColumnsFromPrimaryTable", resourceCulture);
            }
        }
        
        internal static string ConfigurationErrorFitFromTable_ColumnNotFound {
            get {
                return ResourceManager.GetString("ConfigurationErrorFitFromTable_ColumnNotFound", resourceCulture);
            }
        }
        
        internal static string ConfigurationErrorFitFromTable_NoColumn {
            get {
                return ResourceManager.GetString("ConfigurationErrorFitFromTable_NoColumn", resourceCulture);
            }
        }
        
        internal static string ConfigurationErrorFitFromTable_NoDataTable {
            get {
                return ResourceManager.GetString("ConfigurationErrorFitFromTable_NoDataTable", resourceCulture);
            }
        }
        
        internal static string ConfigurationErrorFittingModel_CannotMapRowsForExternalData {
            get {
                return ResourceManager.GetString("ConfigurationErrorFittingModel_CannotMapRowsForExternalData", resourceCulture);
            }
        }
        
        internal static string ConfigurationErrorInvalidPlotExpression {
            get {
                return ResourceManager.GetString("ConfigurationErrorInvalidPlotExpression", resourceCulture);
            }
        }
        
        internal static string ConfigurationErrorInvalidTotalsCalculation {
            get {
                return ResourceManager.GetString("ConfigurationErrorInvalidTotalsCalculation", resourceCulture);
            }
        }
        
        internal static string ConfigurationToolbarName {
            get {
                return ResourceManager.GetString("ConfigurationToolbarName", resourceCulture);
            }
        }
        
        internal static string ConfigurationWarning_CompensateForMissingValues_PropertyPageLinkMessage {
            get {
                return ResourceManager.GetString("ConfigurationWarning_CompensateForMissingValues_PropertyPageLinkMessage", resourceCulture);
            }
        }
        
        internal static string ConfigurationWarning_MultipleTables_PropertyPageLinkMessage {
            get {
                return ResourceManager.GetString("ConfigurationWarning_MultipleTables_PropertyPageLinkMessage", resourceCulture);
            }
        }
        
        internal static string ConfigurationWarning_MultipleTables_Smearing_Message {
            get {
                return ResourceManager.GetString("ConfigurationWarning_MultipleTables_Smearing_Message", resourceCulture);
            }
        }
        
        internal static string ConfigurationWarning_MultipleTables_Smearing_Title {
            get {
                return ResourceManager.GetString("ConfigurationWarning_MultipleTables_Smearing_Title", resourceCulture);
            }
        }
        
        internal static string Configurator_FailedToConfigureFilter {
            get {
                return ResourceManager.GetString("Configurator_FailedToConfigureFilter", resourceCulture);
            }
        }
        
        internal static string Configurator_FailedToSetActivePage {
            get {
                return ResourceManager.GetString("Configurator_FailedToSetActivePage", resourceCulture);
            }
        }
        
        internal static string Configurator_FailedToSetActivePage_NoPageWithId {
            get {
                return ResourceManager.GetString("Configurator_FailedToSetActivePage_NoPageWithId", resourceCulture);
            }
        }
        
        internal static string Configurator_FailedToSetActivePage_NoPageWithTitle {
            get {
                return ResourceManager.GetString("Configurator_FailedToSetActivePage_NoPageWithTitle", resourceCulture);
            }
        }
        
        internal static string Configurator_FailedToSetMarking {
            get {
                return ResourceManager.GetString("Configurator_FailedToSetMarking", resourceCulture);
            }
        }
        
        internal static string Configurator_FilterTypeNotSupported {
            get {
                return ResourceManager.GetString("Configurator_FilterTypeNotSupported", resourceCulture);
            }
        }
        
        internal static string Configurator_HierarchyPathTooLong {
            get {
                return ResourceManager.GetString("Configurator_HierarchyPathTooLong", resourceCulture);
            }
        }
        
        internal static string Configurator_MissingColumnInTable {
            get {
                return ResourceManager.GetString("Configurator_MissingColumnInTable", resourceCulture);
            }
        }
        
        internal static string Configurator_NoDataTableSpecifiedOrActive {
            get {
                return ResourceManager.GetString("Configurator_NoDataTableSpecifiedOrActive", resourceCulture);
            }
        }
        
        internal static string Configurator_NoDataTableWithId {
            get {
                return ResourceManager.GetString("Configurator_NoDataTableWithId", resourceCulture);
            }
        }
        
        internal static string Configurator_NoDataTableWithName {
            get {
                return ResourceManager.GetString("Configurator_NoDataTableWithName", resourceCulture);
            }
        }
        
        internal static string Configurator_NoFilterForColumn {
            get {
                return ResourceManager.GetString("Configurator_NoFilterForColumn", resourceCulture);
            }
        }
        
        internal static string Configurator_NoFilteringScheme {
            get {
                return ResourceManager.GetString("Configurator_NoFilteringScheme", resourceCulture);
            }
        }
        
        internal static string Configurator_NoFilteringSchemeSpecifiedOrActive {
            get {
                return ResourceManager.GetString("Configurator_NoFilteringSchemeSpecifiedOrActive", resourceCulture);
            }
        }
        
        internal static string Configurator_NoMarkingWithName {
            get {
                return ResourceManager.GetString("Configurator_NoMarkingWithName", resourceCulture);
            }
        }
        
        internal static string Configurator_NonExistingHighValue {
            get {
                return ResourceManager.GetString("Configurator_NonExistingHighValue", resourceCulture);
            }
        }
        
        internal static string Configurator_NonExistingLowValue {
            get {
                return ResourceManager.GetString("Configurator_NonExistingLowValue", resourceCulture);
            }
        }
        
        internal static string Configurator_NonExistingValue {
            get {
                return ResourceManager.GetString("Configurator_NonExistingValue", resourceCulture);
            }
        }
        
        internal static string Configurator_NonExistingValues {
            get {
                return ResourceManager.GetString("Configurator_NonExistingValues", resourceCulture);
            }
        }
        
        internal static string Configurator_NoStreamingDataYet {
            get {
                return ResourceManager.GetString("Configurator_NoStreamingDataYet", resourceCulture);
            }
        }
        
        internal static string Configurator_NotSupportedOperation {
            get {
                return ResourceManager.GetString("Configurator_NotSupportedOperation", resourceCulture);
            }
        }
        
        internal static string Configurator_NotSupportedOperationByTextFilters {
            get {
                return ResourceManager.GetString("Configurator_NotSupportedOperationByTextFilters", resourceCulture);
            }
        }
        
        internal static string CorruptPortfolioMessage {
            get {
                return ResourceManager.GetString("CorruptPortfolioMessage", resourceCulture);
            }
        }
        
        internal static string CorruptPortfolioTitle {
            get {
                return ResourceManager.GetString("CorruptPortfolioTitle", resourceCulture);
            }
        }
        
        internal static string CouldNotExportToPowerPoint {
            get {
                return ResourceManager.GetString("CouldNotExportToPowerPoint", resourceCulture);
            }
        }
        
        internal static string CouldNotOpenPDFReader {
            get {
                return ResourceManager.GetString("CouldNotOpenPDFReader", resourceCulture);
            }
        }
        
        internal static string CouldNotSaveFile {
            get {
                return ResourceManager.GetString("CouldNotSaveFile", resourceCulture);
            }
        }
        
        internal static string CoverPageDefaultHtml {
            get {
                return ResourceManager.GetString("CoverPageDefaultHtml", resourceCulture);
            }
        }
        
        internal static string CreateFiltersProgressDescription {
            get {
                return ResourceManager.GetString("CreateFiltersProgressDescription", resourceCulture);
            }
        }
        
        internal static string CreateFiltersProgressTitle {
            get {
                return ResourceManager.GetString("CreateFiltersProgressTitle", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_DataTypeChanged {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_DataTypeChanged", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_DescriptionToolTip {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_DescriptionToolTip", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_EmptyValuesReplaced {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_EmptyValuesReplaced", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_ExternalDataTablesNotSupported {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_ExternalDataTablesNotSupported", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_HierarchyFiltersNotSupported {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_HierarchyFiltersNotSupported", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_ListBoxFilterTooComplex {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_ListBoxFilterTooComplex", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_MultipleDataTablesSelected {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_MultipleDataTablesSelected", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_NoFilterModified {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_NoFilterModified", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_NoFilterSelected {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_NoFilterSelected", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_NotSourceColumn {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_NotSourceColumn", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_ProgressDescription {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_ProgressDescription", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_ProgressTitle {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_ProgressTitle", resourceCulture);
            }
        }
        
        internal static string CreateFilterTransformation_TextFilterNotAllowed {
            get {
                return ResourceManager.GetString("CreateFilterTransformation_TextFilterNotAllowed", resourceCulture);
            }
        }
        
        internal static string CreateHierarchyProgressDescription {
            get {
                return ResourceManager.GetString("CreateHierarchyProgressDescription", resourceCulture);
            }
        }
        
        internal static string CreateHierarchyProgressTitle {
            get {
                return ResourceManager.GetString("CreateHierarchyProgressTitle", resourceCulture);
            }
        }
        
        internal static string CrossTableCellAllHiddenColumnsTooltip {
            get {
                return ResourceManager.GetString("CrossTableCellAllHiddenColumnsTooltip", resourceCulture);
            }
        }
        
        internal static string CrossTableCellAllHiddenRowsTooltip {
            get {
                return ResourceManager.GetString("CrossTableCellAllHiddenRowsTooltip", resourceCulture);
            }
        }
        
        internal static string CrossTableConfigurationError_ColumnNamesNotUsed {
            get {
                return ResourceManager.GetString("CrossTableConfigurationError_ColumnNamesNotUsed", resourceCulture);
            }
        }
        
        internal static string CrossTableDefaultDynamicTitle {
            get {
                return ResourceManager.GetString("CrossTableDefaultDynamicTitle", resourceCulture);
            }
        }
        
        internal static string CrossTableDefaultTitle {
            get {
                return ResourceManager.GetString("CrossTableDefaultTitle", resourceCulture);
            }
        }
        
        internal static string CrossTableGrandTotalForColumnsDoesNotAllowCategoryIndexRows {
            get {
                return ResourceManager.GetString("CrossTableGrandTotalForColumnsDoesNotAllowCategoryIndexRows", resourceCulture);
            }
        }
        
        internal static string CrossTableGrandTotalForColumnsDoesNotAllowRowsLevelColumns {
            get {
                return ResourceManager.GetString("CrossTableGrandTotalForColumnsDoesNotAllowRowsLevelColumns", resourceCulture);
            }
        }
        
        internal static string CrossTableGrandTotalForRowsDoesNotAllowCategoryIndexColumns {
            get {
                return ResourceManager.GetString("CrossTableGrandTotalForRowsDoesNotAllowCategoryIndexColumns", resourceCulture);
            }
        }
        
        internal static string CrossTableGrandTotalForRowsDoesNotAllowColumnsLevelColumns {
            get {
                return ResourceManager.GetString("CrossTableGrandTotalForRowsDoesNotAllowColumnsLevelColumns", resourceCulture);
            }
        }
        
        internal static string CrossTableHiddenColumnsTooltip {
            get {
                return ResourceManager.GetString("CrossTableHiddenColumnsTooltip", resourceCulture);
            }
        }
        
        internal static string CrossTableHiddenRowsTooltip {
            get {
                return ResourceManager.GetString("CrossTableHiddenRowsTooltip", resourceCulture);
            }
        }
        
        internal static string CrossTablePlotArgumentOutOfRangeExceptionScrollbarPosition {
            get {
                return ResourceManager.GetString("CrossTablePlotArgumentOutOfRangeExceptionScrollbarPosition", resourceCulture);
            }
        }
        
        internal static string CrossTablePlotAutoTitleColumns {
            get {
                return ResourceManager.GetString("CrossTablePlotAutoTitleColumns", resourceCulture);
            }
        }
        
        internal static string CrossTablePlotAutoTitleOnlyMeasure {
            get {
                return ResourceManager.GetString("CrossTablePlotAutoTitleOnlyMeasure", resourceCulture);
            }
        }
        
        internal static string CrossTablePlotAutoTitleRows {
            get {
                return ResourceManager.GetString("CrossTablePlotAutoTitleRows", resourceCulture);
            }
        }
        
        internal static string CrossTablePlotAutoTitleRowsColumns {
            get {
                return ResourceManager.GetString("CrossTablePlotAutoTitleRowsColumns", resourceCulture);
            }
        }
        
        internal static string CrossTableRecommendation_CreateVisualCore_Description_Show__0__per__1__ {
            get {
                return ResourceManager.GetString("CrossTableRecommendation_CreateVisualCore_Description_Show__0__per__1__", resourceCulture);
            }
        }
        
        internal static string CrossTableRecommendation_CreateVisualCore_Description_Show__0__per__1__and__2__ {
            get {
                return ResourceManager.GetString("CrossTableRecommendation_CreateVisualCore_Description_Show__0__per__1__and__2__", resourceCulture);
            }
        }
        
        internal static string CrossTableRecommendation_CreateVisualCore_Description_Show_distribution_of__0__ {
            get {
                return ResourceManager.GetString("CrossTableRecommendation_CreateVisualCore_Description_Show_distribution_of__0__", resourceCulture);
            }
        }
        
        internal static string CrossTableRecommendation_CreateVisualCore_Description_Show_distribution_of__0__per__1__ {
            get {
                return ResourceManager.GetString("CrossTableRecommendation_CreateVisualCore_Description_Show_distribution_of__0__per__1__", resourceCulture);
            }
        }
        
        internal static string CrossTableRecommendation_CreateVisualCore_Title {
            get {
                return ResourceManager.GetString("CrossTableRecommendation_CreateVisualCore_Title", resourceCulture);
            }
        }
        
        internal static string CrossTableSubtotalDoesNotExist {
            get {
                return ResourceManager.GetString("CrossTableSubtotalDoesNotExist", resourceCulture);
            }
        }
        
        internal static string CrossTableSubtotalExplicitLabel {
            get {
                return ResourceManager.GetString("CrossTableSubtotalExplicitLabel", resourceCulture);
            }
        }
        
        internal static string CrossTableSubtotalLabel {
            get {
                return ResourceManager.GetString("CrossTableSubtotalLabel", resourceCulture);
            }
        }
        
        internal static string CrossTableValuesRowHeader {
            get {
                return ResourceManager.GetString("CrossTableValuesRowHeader", resourceCulture);
            }
        }
        
        internal static string CubeMeasureOnCategoricalGroupingAxisError {
            get {
                return ResourceManager.GetString("CubeMeasureOnCategoricalGroupingAxisError", resourceCulture);
            }
        }
        
        internal static string CubeMeasureOnContinuousGroupingAxisError {
            get {
                return ResourceManager.GetString("CubeMeasureOnContinuousGroupingAxisError", resourceCulture);
            }
        }
        
        internal static string CurveExponentialName {
            get {
                return ResourceManager.GetString("CurveExponentialName", resourceCulture);
            }
        }
        
        internal static string CurveFitResultNotesColumnName {
            get {
                return ResourceManager.GetString("CurveFitResultNotesColumnName", resourceCulture);
            }
        }
        
        internal static string CurveFittingEvaluationErrorMessage {
            get {
                return ResourceManager.GetString("CurveFittingEvaluationErrorMessage", resourceCulture);
            }
        }
        
        internal static string CurveFittingEvaluationErrorTitle {
            get {
                return ResourceManager.GetString("CurveFittingEvaluationErrorTitle", resourceCulture);
            }
        }
        
        internal static string CurveFittingUpdatingCurveFit {
            get {
                return ResourceManager.GetString("CurveFittingUpdatingCurveFit", resourceCulture);
            }
        }
        
        internal static string CurveFittingUpdatingCurveFitCounter {
            get {
                return ResourceManager.GetString("CurveFittingUpdatingCurveFitCounter", resourceCulture);
            }
        }
        
        internal static string CurveLogarithmicCategoricalXAxisInformationText {
            get {
                return ResourceManager.GetString("CurveLogarithmicCategoricalXAxisInformationText", resourceCulture);
            }
        }
        
        internal static string CurveLogarithmicName {
            get {
                return ResourceManager.GetString("CurveLogarithmicName", resourceCulture);
            }
        }
        
        internal static string CurveLogisticRegesssionName {
            get {
                return ResourceManager.GetString("CurveLogisticRegesssionName", resourceCulture);
            }
        }
        
        internal static string CurvePolynomialName {
            get {
                return ResourceManager.GetString("CurvePolynomialName", resourceCulture);
            }
        }
        
        internal static string CurvePowerName {
            get {
                return ResourceManager.GetString("CurvePowerName", resourceCulture);
            }
        }
        
        internal static string CurveStraightLineName {
            get {
                return ResourceManager.GetString("CurveStraightLineName", resourceCulture);
            }
        }
        
        internal static string CurveStraightLineVariableRSquaredDescription {
            get {
                return ResourceManager.GetString("CurveStraightLineVariableRSquaredDescription", resourceCulture);
            }
        }
        
        internal static string CurveStraightLineVariableSlopeDescription {
            get {
                return ResourceManager.GetString("CurveStraightLineVariableSlopeDescription", resourceCulture);
            }
        }
        
        internal static string CurveStraightLineVariableYInterceptDescription {
            get {
                return ResourceManager.GetString("CurveStraightLineVariableYInterceptDescription", resourceCulture);
            }
        }
        
        internal static string CustomCurveDefaultName {
            get {
                return ResourceManager.GetString("CustomCurveDefaultName", resourceCulture);
            }
        }
        
        internal static string CustomExpression_CategoricalNotSupported {
            get {
                return ResourceManager.GetString("CustomExpression_CategoricalNotSupported", resourceCulture);
            }
        }
        
        internal static string CustomExpression_ContinuouslNotSupported {
            get {
                return ResourceManager.GetString("CustomExpression_ContinuouslNotSupported", resourceCulture);
            }
        }
        
        internal static string CustomExpression_PostAggregationNotSupported {
            get {
                return ResourceManager.GetString("CustomExpression_PostAggregationNotSupported", resourceCulture);
            }
        }
        
        internal static string Data_view {
            get {
                return ResourceManager.GetString("Data_view", resourceCulture);
            }
        }
        
        internal static string Data_view_missing_parameters {
            get {
                return ResourceManager.GetString("Data_view_missing_parameters", resourceCulture);
            }
        }
        
        internal static string DataLimitationEntryAllFilteringIgnored {
            get {
                return ResourceManager.GetString("DataLimitationEntryAllFilteringIgnored", resourceCulture);
            }
        }
        
        internal static string DataLimitationEntryCurrentPageFiltering {
            get {
                return ResourceManager.GetString("DataLimitationEntryCurrentPageFiltering", resourceCulture);
            }
        }
        
        internal static string DataLimitationEntryExpression {
            get {
                return ResourceManager.GetString("DataLimitationEntryExpression", resourceCulture);
            }
        }
        
        internal static string DataLimitationEntryPageFilteringIgnored {
            get {
                return ResourceManager.GetString("DataLimitationEntryPageFilteringIgnored", resourceCulture);
            }
        }
        
        internal static string DataOverview_SingleColumnHeader {
            get {
                return ResourceManager.GetString("DataOverview_SingleColumnHeader", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Geocoding_Coordinates {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Geocoding_Coordinates", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Geocoding_Hierarchy {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Geocoding_Hierarchy", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Geocoding_Latitude {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Geocoding_Latitude", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Geocoding_Longitude {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Geocoding_Longitude", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Geocoding_None {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Geocoding_None", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Geocoding_OfflineMessage {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Geocoding_OfflineMessage", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_GeocodingGeometry {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_GeocodingGeometry", resourceCulture);
            }
        }
        
        internal static string DataPanel_OtherMeasureGroupName {
            get {
                return ResourceManager.GetString("DataPanel_OtherMeasureGroupName", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategory_Binary {
            get {
                return ResourceManager.GetString("DataPanelColumnCategory_Binary", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategory_Categories {
            get {
                return ResourceManager.GetString("DataPanelColumnCategory_Categories", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategory_Currency {
            get {
                return ResourceManager.GetString("DataPanelColumnCategory_Currency", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategory_Identifiers {
            get {
                return ResourceManager.GetString("DataPanelColumnCategory_Identifiers", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategory_Images {
            get {
                return ResourceManager.GetString("DataPanelColumnCategory_Images", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategory_Location {
            get {
                return ResourceManager.GetString("DataPanelColumnCategory_Location", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategory_Numbers {
            get {
                return ResourceManager.GetString("DataPanelColumnCategory_Numbers", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategory_Text {
            get {
                return ResourceManager.GetString("DataPanelColumnCategory_Text", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategory_Time {
            get {
                return ResourceManager.GetString("DataPanelColumnCategory_Time", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategoryAll {
            get {
                return ResourceManager.GetString("DataPanelColumnCategoryAll", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategoryDescription_Binary {
            get {
                return ResourceManager.GetString("DataPanelColumnCategoryDescription_Binary", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategoryDescription_Categories {
            get {
                return ResourceManager.GetString("DataPanelColumnCategoryDescription_Categories", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategoryDescription_Currency {
            get {
                return ResourceManager.GetString("DataPanelColumnCategoryDescription_Currency", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategoryDescription_Identifiers {
            get {
                return ResourceManager.GetString("DataPanelColumnCategoryDescription_Identifiers", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategoryDescription_Images {
            get {
                return ResourceManager.GetString("DataPanelColumnCategoryDescription_Images", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategoryDescription_Location {
            get {
                return ResourceManager.GetString("DataPanelColumnCategoryDescription_Location", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategoryDescription_Numbers {
            get {
                return ResourceManager.GetString("DataPanelColumnCategoryDescription_Numbers", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategoryDescription_Text {
            get {
                return ResourceManager.GetString("DataPanelColumnCategoryDescription_Text", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnCategoryDescription_Time {
            get {
                return ResourceManager.GetString("DataPanelColumnCategoryDescription_Time", resourceCulture);
            }
        }
        
        internal static string DataPanelColumnListBoxTitle {
            get {
                return ResourceManager.GetString("DataPanelColumnListBoxTitle", resourceCulture);
            }
        }
    }
}
