namespace Elteno.Dxp.Data.Properties {
    internal partial class Resources {
        
        internal static string ExpressionTransformationReader_ValidatingTransformationProgressDescription {
            get {
                return ResourceManager.GetString("ExpressionTransformationReader_ValidatingTransformationProgressDescription", resourceCulture);
            }
        }
        
        internal static string ExpressionTransformationReader_ValidatingTransformationProgressTitle {
            get {
                return ResourceManager.GetString("ExpressionTransformationReader_ValidatingTransformationProgressTitle", resourceCulture);
            }
        }
        
        internal static string ExpressionTransformationTypecheckError {
            get {
                return ResourceManager.GetString("ExpressionTransformationTypecheckError", resourceCulture);
            }
        }
        
        internal static string FailedToExecuteFunctionCall {
            get {
                return ResourceManager.GetString("FailedToExecuteFunctionCall", resourceCulture);
            }
        }
        
        internal static string FailedToOpenDataTableDialog_TableCouldNotBeOpened {
            get {
                return ResourceManager.GetString("FailedToOpenDataTableDialog_TableCouldNotBeOpened", resourceCulture);
            }
        }
        
        internal static string FalseMethod_Description {
            get {
                return ResourceManager.GetString("FalseMethod_Description", resourceCulture);
            }
        }
        
        internal static string FalseMethod_DisplayName {
            get {
                return ResourceManager.GetString("FalseMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string FDistMethod_Description {
            get {
                return ResourceManager.GetString("FDistMethod_Description", resourceCulture);
            }
        }
        
        internal static string FDistMethod_DisplayName {
            get {
                return ResourceManager.GetString("FDistMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string FileDataSource_ClipboardName {
            get {
                return ResourceManager.GetString("FileDataSource_ClipboardName", resourceCulture);
            }
        }
        
        internal static string FileOpenFailed {
            get {
                return ResourceManager.GetString("FileOpenFailed", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_Access {
            get {
                return ResourceManager.GetString("FileTypeDescription_Access", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_CSV {
            get {
                return ResourceManager.GetString("FileTypeDescription_CSV", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_CsvFile {
            get {
                return ResourceManager.GetString("FileTypeDescription_CsvFile", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_CsvFileUtf8 {
            get {
                return ResourceManager.GetString("FileTypeDescription_CsvFileUtf8", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_CsvSemicolonFile {
            get {
                return ResourceManager.GetString("FileTypeDescription_CsvSemicolonFile", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_CsvSemicolonFileUtf8 {
            get {
                return ResourceManager.GetString("FileTypeDescription_CsvSemicolonFileUtf8", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_Excel {
            get {
                return ResourceManager.GetString("FileTypeDescription_Excel", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_LogFiles {
            get {
                return ResourceManager.GetString("FileTypeDescription_LogFiles", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_ModFiles {
            get {
                return ResourceManager.GetString("FileTypeDescription_ModFiles", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_SASDataFiles {
            get {
                return ResourceManager.GetString("FileTypeDescription_SASDataFiles", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_ScriptDefinitionFile {
            get {
                return ResourceManager.GetString("FileTypeDescription_ScriptDefinitionFile", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_SfsFile {
            get {
                return ResourceManager.GetString("FileTypeDescription_SfsFile", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_EltenoBinaryDataFormat {
            get {
                return ResourceManager.GetString("FileTypeDescription_EltenoBinaryDataFormat", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_EltenoTextDataFormat {
            get {
                return ResourceManager.GetString("FileTypeDescription_EltenoTextDataFormat", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_Text {
            get {
                return ResourceManager.GetString("FileTypeDescription_Text", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_TextFileTabSeparated {
            get {
                return ResourceManager.GetString("FileTypeDescription_TextFileTabSeparated", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_TextFileUtf8TabSeparated {
            get {
                return ResourceManager.GetString("FileTypeDescription_TextFileUtf8TabSeparated", resourceCulture);
            }
        }
        
        internal static string FileTypeDescription_UniversalDataLink {
            get {
                return ResourceManager.GetString("FileTypeDescription_UniversalDataLink", resourceCulture);
            }
        }
        
        internal static string FilteredRowsName {
            get {
                return ResourceManager.GetString("FilteredRowsName", resourceCulture);
            }
        }
        
        internal static string FilteringCannotBeApplied {
            get {
                return ResourceManager.GetString("FilteringCannotBeApplied", resourceCulture);
            }
        }
        
        internal static string FilterRuleConfigErrorPlotIssue {
            get {
                return ResourceManager.GetString("FilterRuleConfigErrorPlotIssue", resourceCulture);
            }
        }
        
        internal static string FilterRuleConfigErrorPlotIssueTitle {
            get {
                return ResourceManager.GetString("FilterRuleConfigErrorPlotIssueTitle", resourceCulture);
            }
        }
        
        internal static string FindMethod_Description {
            get {
                return ResourceManager.GetString("FindMethod_Description", resourceCulture);
            }
        }
        
        internal static string FindMethod_DisplayName {
            get {
                return ResourceManager.GetString("FindMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string FInvMethod_Description {
            get {
                return ResourceManager.GetString("FInvMethod_Description", resourceCulture);
            }
        }
        
        internal static string FInvMethod_DisplayName {
            get {
                return ResourceManager.GetString("FInvMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string FirstAggregation_Description {
            get {
                return ResourceManager.GetString("FirstAggregation_Description", resourceCulture);
            }
        }
        
        internal static string FirstAggregation_DisplayName {
            get {
                return ResourceManager.GetString("FirstAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string FirstNodeMethod_Description {
            get {
                return ResourceManager.GetString("FirstNodeMethod_Description", resourceCulture);
            }
        }
        
        internal static string FirstNodeMethod_DisplayName {
            get {
                return ResourceManager.GetString("FirstNodeMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string FirstValidAfter_Description {
            get {
                return ResourceManager.GetString("FirstValidAfter_Description", resourceCulture);
            }
        }
        
        internal static string FirstValidAfter_DisplayName {
            get {
                return ResourceManager.GetString("FirstValidAfter_DisplayName", resourceCulture);
            }
        }
        
        internal static string FirstValidBefore_Description {
            get {
                return ResourceManager.GetString("FirstValidBefore_Description", resourceCulture);
            }
        }
        
        internal static string FirstValidBefore_DisplayName {
            get {
                return ResourceManager.GetString("FirstValidBefore_DisplayName", resourceCulture);
            }
        }
        
        internal static string FiscalBinByDateTime_Description {
            get {
                return ResourceManager.GetString("FiscalBinByDateTime_Description", resourceCulture);
            }
        }
        
        internal static string FiscalBinByDateTime_DisplayName {
            get {
                return ResourceManager.GetString("FiscalBinByDateTime_DisplayName", resourceCulture);
            }
        }
        
        internal static string FiscalMonthMethod_Description {
            get {
                return ResourceManager.GetString("FiscalMonthMethod_Description", resourceCulture);
            }
        }
        
        internal static string FiscalMonthMethod_DisplayName {
            get {
                return ResourceManager.GetString("FiscalMonthMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string FiscalQuarterMethod_Description {
            get {
                return ResourceManager.GetString("FiscalQuarterMethod_Description", resourceCulture);
            }
        }
        
        internal static string FiscalQuarterMethod_DisplayName {
            get {
                return ResourceManager.GetString("FiscalQuarterMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string FiscalYearMethod_Description {
            get {
                return ResourceManager.GetString("FiscalYearMethod_Description", resourceCulture);
            }
        }
        
        internal static string FiscalYearMethod_DisplayName {
            get {
                return ResourceManager.GetString("FiscalYearMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string FloatMethod_Description {
            get {
                return ResourceManager.GetString("FloatMethod_Description", resourceCulture);
            }
        }
        
        internal static string FloatMethod_DisplayName {
            get {
                return ResourceManager.GetString("FloatMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string FloorMethod_Description {
            get {
                return ResourceManager.GetString("FloorMethod_Description", resourceCulture);
            }
        }
        
        internal static string FloorMethod_DisplayName {
            get {
                return ResourceManager.GetString("FloorMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string Formatter_EmptyString {
            get {
                return ResourceManager.GetString("Formatter_EmptyString", resourceCulture);
            }
        }
        
        internal static string FormatterSettings_CurrencyCategory {
            get {
                return ResourceManager.GetString("FormatterSettings_CurrencyCategory", resourceCulture);
            }
        }
        
        internal static string FormatterSettings_CustomCategory {
            get {
                return ResourceManager.GetString("FormatterSettings_CustomCategory", resourceCulture);
            }
        }
        
        internal static string FormatterSettings_GeneralCategory {
            get {
                return ResourceManager.GetString("FormatterSettings_GeneralCategory", resourceCulture);
            }
        }
        
        internal static string FormatterSettings_NumberCategory {
            get {
                return ResourceManager.GetString("FormatterSettings_NumberCategory", resourceCulture);
            }
        }
        
        internal static string FormatterSettings_PercentageCategory {
            get {
                return ResourceManager.GetString("FormatterSettings_PercentageCategory", resourceCulture);
            }
        }
        
        internal static string FormatterSettings_SampleStringError {
            get {
                return ResourceManager.GetString("FormatterSettings_SampleStringError", resourceCulture);
            }
        }
        
        internal static string FormatterSettings_ScientificCategory {
            get {
                return ResourceManager.GetString("FormatterSettings_ScientificCategory", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_Boolean {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_Boolean", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_Custom {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_Custom", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_Date {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_Date", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_DatePart {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_DatePart", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_DateTime {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_DateTime", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_Time {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_Time", resourceCulture);
            }
        }
        
        internal static string FormattingWebAdapter_TimeSpan {
            get {
                return ResourceManager.GetString("FormattingWebAdapter_TimeSpan", resourceCulture);
            }
        }
        
        internal static string FormattingWebControl_NonStandardFormat {
            get {
                return ResourceManager.GetString("FormattingWebControl_NonStandardFormat", resourceCulture);
            }
        }
        
        internal static string FromBooleanConversion_FormatSample {
            get {
                return ResourceManager.GetString("FromBooleanConversion_FormatSample", resourceCulture);
            }
        }
        
        internal static string FromBooleanConversion_ValidateSettings_InvalidFalseValue {
            get {
                return ResourceManager.GetString("FromBooleanConversion_ValidateSettings_InvalidFalseValue", resourceCulture);
            }
        }
        
        internal static string FromBooleanConversion_ValidateSettings_InvalidTrueValue {
            get {
                return ResourceManager.GetString("FromBooleanConversion_ValidateSettings_InvalidTrueValue", resourceCulture);
            }
        }
        
        internal static string FromEpochMillisecondsMethod_Description {
            get {
                return ResourceManager.GetString("FromEpochMillisecondsMethod_Description", resourceCulture);
            }
        }
        
        internal static string FromEpochMillisecondsMethod_DisplayName {
            get {
                return ResourceManager.GetString("FromEpochMillisecondsMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string FromEpochSecondsMethod_Description {
            get {
                return ResourceManager.GetString("FromEpochSecondsMethod_Description", resourceCulture);
            }
        }
        
        internal static string FromEpochSecondsMethod_DisplayName {
            get {
                return ResourceManager.GetString("FromEpochSecondsMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string FrozenColumnNamePattern {
            get {
                return ResourceManager.GetString("FrozenColumnNamePattern", resourceCulture);
            }
        }
        
        internal static string FunctionNameNotStandard {
            get {
                return ResourceManager.GetString("FunctionNameNotStandard", resourceCulture);
            }
        }
        
        internal static string GaussianVariableADescription {
            get {
                return ResourceManager.GetString("GaussianVariableADescription", resourceCulture);
            }
        }
        
        internal static string GaussianVariableEDescription {
            get {
                return ResourceManager.GetString("GaussianVariableEDescription", resourceCulture);
            }
        }
        
        internal static string GaussianVariableGDescription {
            get {
                return ResourceManager.GetString("GaussianVariableGDescription", resourceCulture);
            }
        }
        
        internal static string GeometricMean_Description {
            get {
                return ResourceManager.GetString("GeometricMean_Description", resourceCulture);
            }
        }
        
        internal static string GeometricMean_DisplayName {
            get {
                return ResourceManager.GetString("GeometricMean_DisplayName", resourceCulture);
            }
        }
        
        internal static string GreaterThanMethod_Description {
            get {
                return ResourceManager.GetString("GreaterThanMethod_Description", resourceCulture);
            }
        }
        
        internal static string GreaterThanMethod_DisplayName {
            get {
                return ResourceManager.GetString("GreaterThanMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string GreaterThanOrEqualMethod_Description {
            get {
                return ResourceManager.GetString("GreaterThanOrEqualMethod_Description", resourceCulture);
            }
        }
        
        internal static string GreaterThanOrEqualMethod_DisplayName {
            get {
                return ResourceManager.GetString("GreaterThanOrEqualMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string GroupingWithoutColumns {
            get {
                return ResourceManager.GetString("GroupingWithoutColumns", resourceCulture);
            }
        }
        
        internal static string HeatMapClusteringIssueDuplicateImportedLeafKeys {
            get {
                return ResourceManager.GetString("HeatMapClusteringIssueDuplicateImportedLeafKeys", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_Progress_1_2_ComputingDistanceMatrix {
            get {
                return ResourceManager.GetString("HierarchicalClustering_Progress_1_2_ComputingDistanceMatrix", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_Progress_1_2_FindingNearestNeighbors {
            get {
                return ResourceManager.GetString("HierarchicalClustering_Progress_1_2_FindingNearestNeighbors", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_Progress_1_4_FindingNearestNeighbors {
            get {
                return ResourceManager.GetString("HierarchicalClustering_Progress_1_4_FindingNearestNeighbors", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_Progress_2_2_BuildingTree {
            get {
                return ResourceManager.GetString("HierarchicalClustering_Progress_2_2_BuildingTree", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_Progress_2_4_BuildingTree {
            get {
                return ResourceManager.GetString("HierarchicalClustering_Progress_2_4_BuildingTree", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_Progress_3_4_ComputingDistanceMatrix {
            get {
                return ResourceManager.GetString("HierarchicalClustering_Progress_3_4_ComputingDistanceMatrix", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_Progress_4_4_BuildingTree {
            get {
                return ResourceManager.GetString("HierarchicalClustering_Progress_4_4_BuildingTree", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_Progress_CopyingMatrixData {
            get {
                return ResourceManager.GetString("HierarchicalClustering_Progress_CopyingMatrixData", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_ProgressCountFormat_ClusterNode {
            get {
                return ResourceManager.GetString("HierarchicalClustering_ProgressCountFormat_ClusterNode", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_ProgressCountFormat_DistanceMatrixRow {
            get {
                return ResourceManager.GetString("HierarchicalClustering_ProgressCountFormat_DistanceMatrixRow", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_ProgressCountFormat_RowCount {
            get {
                return ResourceManager.GetString("HierarchicalClustering_ProgressCountFormat_RowCount", resourceCulture);
            }
        }
        
        internal static string HierarchicalClustering_ProgressCountFormat_RowOfNeighbors {
            get {
                return ResourceManager.GetString("HierarchicalClustering_ProgressCountFormat_RowOfNeighbors", resourceCulture);
            }
        }
        
        internal static string Hierarchy_AllNode {
            get {
                return ResourceManager.GetString("Hierarchy_AllNode", resourceCulture);
            }
        }
        
        internal static string Hierarchy_InvalidDataType {
            get {
                return ResourceManager.GetString("Hierarchy_InvalidDataType", resourceCulture);
            }
        }
        
        internal static string HierarchyDefiningTableColumnHasInvalidDataType {
            get {
                return ResourceManager.GetString("HierarchyDefiningTableColumnHasInvalidDataType", resourceCulture);
            }
        }
        
        internal static string HierarchyDefiningTableColumnHasInvalidLeafOrdering {
            get {
                return ResourceManager.GetString("HierarchyDefiningTableColumnHasInvalidLeafOrdering", resourceCulture);
            }
        }
        
        internal static string HierarchyDefiningTableIsCyclic {
            get {
                return ResourceManager.GetString("HierarchyDefiningTableIsCyclic", resourceCulture);
            }
        }
        
        internal static string HierarchyDefiningTableMissingNodes {
            get {
                return ResourceManager.GetString("HierarchyDefiningTableMissingNodes", resourceCulture);
            }
        }
        
        internal static string HierarchyDefiningTableRequiresColumnNamed {
            get {
                return ResourceManager.GetString("HierarchyDefiningTableRequiresColumnNamed", resourceCulture);
            }
        }
        
        internal static string HierarchyDefiningTableRequiresDecreasingHeightsWithIncreasingLevels {
            get {
                return ResourceManager.GetString("HierarchyDefiningTableRequiresDecreasingHeightsWithIncreasingLevels", resourceCulture);
            }
        }
        
        internal static string HierarchyDefiningTableRequiresUniqueLeafOrders {
            get {
                return ResourceManager.GetString("HierarchyDefiningTableRequiresUniqueLeafOrders", resourceCulture);
            }
        }
        
        internal static string HierarchyDefiningTableRequiresUniqueNodeIndices {
            get {
                return ResourceManager.GetString("HierarchyDefiningTableRequiresUniqueNodeIndices", resourceCulture);
            }
        }
        
        internal static string HierarchyDefiningTableRequiresValidHeights {
            get {
                return ResourceManager.GetString("HierarchyDefiningTableRequiresValidHeights", resourceCulture);
            }
        }
        
        internal static string HierarchyDefiningTableRequiresValidLevelIndices {
            get {
                return ResourceManager.GetString("HierarchyDefiningTableRequiresValidLevelIndices", resourceCulture);
            }
        }
        
        internal static string HierarchyDefiningTableRequiresValidNodeIndices {
            get {
                return ResourceManager.GetString("HierarchyDefiningTableRequiresValidNodeIndices", resourceCulture);
            }
        }
        
        internal static string HourMethod_Description {
            get {
                return ResourceManager.GetString("HourMethod_Description", resourceCulture);
            }
        }
        
        internal static string HourMethod_DisplayName {
            get {
                return ResourceManager.GetString("HourMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string HoursMethod_Description {
            get {
                return ResourceManager.GetString("HoursMethod_Description", resourceCulture);
            }
        }
        
        internal static string HoursMethod_DisplayName {
            get {
                return ResourceManager.GetString("HoursMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string IfMethod_Description {
            get {
                return ResourceManager.GetString("IfMethod_Description", resourceCulture);
            }
        }
        
        internal static string IfMethod_DisplayName {
            get {
                return ResourceManager.GetString("IfMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string ImmersiveDataFunction_ArgumentReturnedAnInvalidDataType {
            get {
                return ResourceManager.GetString("ImmersiveDataFunction_ArgumentReturnedAnInvalidDataType", resourceCulture);
            }
        }
        
        internal static string ImmersiveDataFunction_DataTablePropertyWithoutTableReference {
            get {
                return ResourceManager.GetString("ImmersiveDataFunction_DataTablePropertyWithoutTableReference", resourceCulture);
            }
        }
        
        internal static string ImmersiveDataFunction_EmptyExpressionPossiblyDueToColumnSearch {
            get {
                return ResourceManager.GetString("ImmersiveDataFunction_EmptyExpressionPossiblyDueToColumnSearch", resourceCulture);
            }
        }
        
        internal static string ImmersiveDataFunction_ExpectedOneExpression {
            get {
                return ResourceManager.GetString("ImmersiveDataFunction_ExpectedOneExpression", resourceCulture);
            }
        }
        
        internal static string ImmersiveDataFunction_ExpectedSingleValueButGotMultiple {
            get {
                return ResourceManager.GetString("ImmersiveDataFunction_ExpectedSingleValueButGotMultiple", resourceCulture);
            }
        }
        
        internal static string ImmersiveDataFunction_FilterCannotBeApplied {
            get {
                return ResourceManager.GetString("ImmersiveDataFunction_FilterCannotBeApplied", resourceCulture);
            }
        }
        
        internal static string ImmersiveDataFunction_GroupingWithoutColumns {
            get {
                return ResourceManager.GetString("ImmersiveDataFunction_GroupingWithoutColumns", resourceCulture);
            }
        }
        
        internal static string ImmersiveDataFunction_MarkingOrFilteringNotFound {
            get {
                return ResourceManager.GetString("ImmersiveDataFunction_MarkingOrFilteringNotFound", resourceCulture);
            }
        }
        
        internal static string ImmersiveDataFunction_NonAggregatedExpressionWithGrouping {
            get {
                return ResourceManager.GetString("ImmersiveDataFunction_NonAggregatedExpressionWithGrouping", resourceCulture);
            }
        }
        
        internal static string ImmersiveDataFunction_OverExpressionsNotAllowed {
            get {
                return ResourceManager.GetString("ImmersiveDataFunction_OverExpressionsNotAllowed", resourceCulture);
            }
        }
        
        internal static string ImmersiveDataFunction_ReferencesToMultipleTables {
            get {
                return ResourceManager.GetString("ImmersiveDataFunction_ReferencesToMultipleTables", resourceCulture);
            }
        }
        
        internal static string Import_DataTypeNotSupported {
            get {
                return ResourceManager.GetString("Import_DataTypeNotSupported", resourceCulture);
            }
        }
        
        internal static string Import_OleDb_DatabaseTypeAccess {
            get {
                return ResourceManager.GetString("Import_OleDb_DatabaseTypeAccess", resourceCulture);
            }
        }
        
        internal static string Import_OleDb_DatabaseTypeExcel {
            get {
                return ResourceManager.GetString("Import_OleDb_DatabaseTypeExcel", resourceCulture);
            }
        }
        
        internal static string Import_OleDbProviderNotFound {
            get {
                return ResourceManager.GetString("Import_OleDbProviderNotFound", resourceCulture);
            }
        }
        
        internal static string Import_ProcessTerminated {
            get {
                return ResourceManager.GetString("Import_ProcessTerminated", resourceCulture);
            }
        }
        
        internal static string Import_SAS_FileNameTooLong {
            get {
                return ResourceManager.GetString("Import_SAS_FileNameTooLong", resourceCulture);
            }
        }
        
        internal static string Import_SAS_OleDbDriverNotInstalled {
            get {
                return ResourceManager.GetString("Import_SAS_OleDbDriverNotInstalled", resourceCulture);
            }
        }
        
        internal static string Import_Text_ProgressInitialParsing {
            get {
                return ResourceManager.GetString("Import_Text_ProgressInitialParsing", resourceCulture);
            }
        }
        
        internal static string ImportedConnectorHistory_MenuPath {
            get {
                return ResourceManager.GetString("ImportedConnectorHistory_MenuPath", resourceCulture);
            }
        }
        
        internal static string Inconsistent_Markings_Message {
            get {
                return ResourceManager.GetString("Inconsistent_Markings_Message", resourceCulture);
            }
        }
        
        internal static string Inconsistent_Markings_Title {
            get {
                return ResourceManager.GetString("Inconsistent_Markings_Title", resourceCulture);
            }
        }
        
        internal static string InconsistentRelations_WarningMessage {
            get {
                return ResourceManager.GetString("InconsistentRelations_WarningMessage", resourceCulture);
            }
        }
        
        internal static string InconsistentRelations_WarningTitle {
            get {
                return ResourceManager.GetString("InconsistentRelations_WarningTitle", resourceCulture);
            }
        }
        
        internal static string InformationLinkDataSourceBusyParallelProgress {
            get {
                return ResourceManager.GetString("InformationLinkDataSourceBusyParallelProgress", resourceCulture);
            }
        }
        
        internal static string InformationLinkDistinctTransformationDisplayName {
            get {
                return ResourceManager.GetString("InformationLinkDistinctTransformationDisplayName", resourceCulture);
            }
        }
        
        internal static string InformationLinkExecutionTimedOut {
            get {
                return ResourceManager.GetString("InformationLinkExecutionTimedOut", resourceCulture);
            }
        }
        
        internal static string InformationLinkExecutor_Description {
            get {
                return ResourceManager.GetString("InformationLinkExecutor_Description", resourceCulture);
            }
        }
        
        internal static string InformationLinkExecutor_DisplayName {
            get {
                return ResourceManager.GetString("InformationLinkExecutor_DisplayName", resourceCulture);
            }
        }
        
        internal static string InformationlinkIsBroken {
            get {
                return ResourceManager.GetString("InformationlinkIsBroken", resourceCulture);
            }
        }
        
        internal static string InformationLinkPivotTransformationDisplayName {
            get {
                return ResourceManager.GetString("InformationLinkPivotTransformationDisplayName", resourceCulture);
            }
        }
        
        internal static string InformationLinksCannotBeOpenedInOfflineMode {
            get {
                return ResourceManager.GetString("InformationLinksCannotBeOpenedInOfflineMode", resourceCulture);
            }
        }
        
        internal static string InformationServicesAuthenticationMethod {
            get {
                return ResourceManager.GetString("InformationServicesAuthenticationMethod", resourceCulture);
            }
        }
        
        internal static string InformationServicesAuthMethCustomDisplayName {
            get {
                return ResourceManager.GetString("InformationServicesAuthMethCustomDisplayName", resourceCulture);
            }
        }
        
        internal static string InformationServicesAuthMethKerberosDisplayName {
            get {
                return ResourceManager.GetString("InformationServicesAuthMethKerberosDisplayName", resourceCulture);
            }
        }
        
        internal static string InformationServicesAuthMethOAuth2DisplayName {
            get {
                return ResourceManager.GetString("InformationServicesAuthMethOAuth2DisplayName", resourceCulture);
            }
        }
        
        internal static string InformationServicesAuthMethUnknownDisplayName {
            get {
                return ResourceManager.GetString("InformationServicesAuthMethUnknownDisplayName", resourceCulture);
            }
        }
        
        internal static string InformationServicesAuthMethUsernamePasswordDisplayName {
            get {
                return ResourceManager.GetString("InformationServicesAuthMethUsernamePasswordDisplayName", resourceCulture);
            }
        }
        
        internal static string InformationServicesBusyParallelProgress {
            get {
                return ResourceManager.GetString("InformationServicesBusyParallelProgress", resourceCulture);
            }
        }
        
        internal static string InformationServicesConnectionType {
            get {
                return ResourceManager.GetString("InformationServicesConnectionType", resourceCulture);
            }
        }
        
        internal static string InformationServicesIssuerLabel {
            get {
                return ResourceManager.GetString("InformationServicesIssuerLabel", resourceCulture);
            }
        }
        
        internal static string IntegerMethod_Description {
            get {
                return ResourceManager.GetString("IntegerMethod_Description", resourceCulture);
            }
        }
        
        internal static string IntegerMethod_DisplayName {
            get {
                return ResourceManager.GetString("IntegerMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string IntersectMethod_Description {
            get {
                return ResourceManager.GetString("IntersectMethod_Description", resourceCulture);
            }
        }
        
        internal static string IntersectMethod_DisplayName {
            get {
                return ResourceManager.GetString("IntersectMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string InvalidColumnName_StartsWithHierarchy {
            get {
                return ResourceManager.GetString("InvalidColumnName_StartsWithHierarchy", resourceCulture);
            }
        }
        
        internal static string InvalidColumnName_StartWithAxis {
            get {
                return ResourceManager.GetString("InvalidColumnName_StartWithAxis", resourceCulture);
            }
        }
        
        internal static string InvalidName_AlreadyInUse {
            get {
                return ResourceManager.GetString("InvalidName_AlreadyInUse", resourceCulture);
            }
        }
        
        internal static string InvalidName_LeadingOrTrailingWhiteSpace {
            get {
                return ResourceManager.GetString("InvalidName_LeadingOrTrailingWhiteSpace", resourceCulture);
            }
        }
        
        internal static string InvalidName_NameIsEmpty {
            get {
                return ResourceManager.GetString("InvalidName_NameIsEmpty", resourceCulture);
            }
        }
        
        internal static string InvalidName_TooLong {
            get {
                return ResourceManager.GetString("InvalidName_TooLong", resourceCulture);
            }
        }
        
        internal static string IQRAggregation_Description {
            get {
                return ResourceManager.GetString("IQRAggregation_Description", resourceCulture);
            }
        }
        
        internal static string IQRAggregation_DisplayName {
            get {
                return ResourceManager.GetString("IQRAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string IsCreatingDefaultModelFor {
            get {
                return ResourceManager.GetString("IsCreatingDefaultModelFor", resourceCulture);
            }
        }
        
        internal static string IsDataSourceTypeNotPresentOnServerDisplayName {
            get {
                return ResourceManager.GetString("IsDataSourceTypeNotPresentOnServerDisplayName", resourceCulture);
            }
        }
        
        internal static string IsDataSourceTypeNotPresentOnServerExplanation {
            get {
                return ResourceManager.GetString("IsDataSourceTypeNotPresentOnServerExplanation", resourceCulture);
            }
        }
    }
}
