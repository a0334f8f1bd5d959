namespace Elteno.Dxp.Data.Properties {
    internal partial class Resources {
        
        internal static string Normalization_TrimmedMeanBaseLineScale_Description {
            get {
                return ResourceManager.GetString("Normalization_TrimmedMeanBaseLineScale_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_TrimmedMeanBaseLineScale_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_TrimmedMeanBaseLineScale_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_ZScoreCalculation_Description {
            get {
                return ResourceManager.GetString("Normalization_ZScoreCalculation_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_ZScoreCalculation_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_ZScoreCalculation_DisplayName", resourceCulture);
            }
        }
        
        internal static string NormDistMethod_Description {
            get {
                return ResourceManager.GetString("NormDistMethod_Description", resourceCulture);
            }
        }
        
        internal static string NormDistMethod_DisplayName {
            get {
                return ResourceManager.GetString("NormDistMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string NormInvMethod_Description {
            get {
                return ResourceManager.GetString("NormInvMethod_Description", resourceCulture);
            }
        }
        
        internal static string NormInvMethod_DisplayName {
            get {
                return ResourceManager.GetString("NormInvMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string NotEqual2Method_Description {
            get {
                return ResourceManager.GetString("NotEqual2Method_Description", resourceCulture);
            }
        }
        
        internal static string NotEqualMethod_Description {
            get {
                return ResourceManager.GetString("NotEqualMethod_Description", resourceCulture);
            }
        }
        
        internal static string NotEqualMethod_DisplayName {
            get {
                return ResourceManager.GetString("NotEqualMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string NotMethod_Description {
            get {
                return ResourceManager.GetString("NotMethod_Description", resourceCulture);
            }
        }
        
        internal static string NotMethod_DisplayName {
            get {
                return ResourceManager.GetString("NotMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string NthLargestAggregation_Description {
            get {
                return ResourceManager.GetString("NthLargestAggregation_Description", resourceCulture);
            }
        }
        
        internal static string NthLargestAggregation_DisplayName {
            get {
                return ResourceManager.GetString("NthLargestAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string NthSmallestAggregation_Description {
            get {
                return ResourceManager.GetString("NthSmallestAggregation_Description", resourceCulture);
            }
        }
        
        internal static string NthSmallestAggregation_DisplayName {
            get {
                return ResourceManager.GetString("NthSmallestAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string NullEqualMethod_Description {
            get {
                return ResourceManager.GetString("NullEqualMethod_Description", resourceCulture);
            }
        }
        
        internal static string NullEqualMethod_DisplayName {
            get {
                return ResourceManager.GetString("NullEqualMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string NullMethod_Description {
            get {
                return ResourceManager.GetString("NullMethod_Description", resourceCulture);
            }
        }
        
        internal static string NullMethod_DisplayName {
            get {
                return ResourceManager.GetString("NullMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string NumericRoundConversion_RoundingModeAwayFromZero {
            get {
                return ResourceManager.GetString("NumericRoundConversion_RoundingModeAwayFromZero", resourceCulture);
            }
        }
        
        internal static string NumericRoundConversion_RoundingModeCeiling {
            get {
                return ResourceManager.GetString("NumericRoundConversion_RoundingModeCeiling", resourceCulture);
            }
        }
        
        internal static string NumericRoundConversion_RoundingModeFloor {
            get {
                return ResourceManager.GetString("NumericRoundConversion_RoundingModeFloor", resourceCulture);
            }
        }
        
        internal static string NumericRoundConversion_SelectRoundingMode {
            get {
                return ResourceManager.GetString("NumericRoundConversion_SelectRoundingMode", resourceCulture);
            }
        }
        
        internal static string NumericToTimeConversion_EpochMilliseconds {
            get {
                return ResourceManager.GetString("NumericToTimeConversion_EpochMilliseconds", resourceCulture);
            }
        }
        
        internal static string NumericToTimeConversion_EpochSeconds {
            get {
                return ResourceManager.GetString("NumericToTimeConversion_EpochSeconds", resourceCulture);
            }
        }
        
        internal static string NumericToTimeConversion_FormatString {
            get {
                return ResourceManager.GetString("NumericToTimeConversion_FormatString", resourceCulture);
            }
        }
        
        internal static string NumericToTimeConversion_Ticks {
            get {
                return ResourceManager.GetString("NumericToTimeConversion_Ticks", resourceCulture);
            }
        }
        
        internal static string NumericToTimeSpanConversion_SelectLevelToUse {
            get {
                return ResourceManager.GetString("NumericToTimeSpanConversion_SelectLevelToUse", resourceCulture);
            }
        }
        
        internal static string OAuth2MissingIssuer {
            get {
                return ResourceManager.GetString("OAuth2MissingIssuer", resourceCulture);
            }
        }
        
        internal static string OAuth2MissingIssuerZalvinia {
            get {
                return ResourceManager.GetString("OAuth2MissingIssuerZalvinia", resourceCulture);
            }
        }
        
        internal static string OleDb_UnableToOpen {
            get {
                return ResourceManager.GetString("OleDb_UnableToOpen", resourceCulture);
            }
        }
        
        internal static string OleDb_UnableToRead {
            get {
                return ResourceManager.GetString("OleDb_UnableToRead", resourceCulture);
            }
        }
        
        internal static string OnDemandConfigurationRequiredMessage {
            get {
                return ResourceManager.GetString("OnDemandConfigurationRequiredMessage", resourceCulture);
            }
        }
        
        internal static string OnlySingleExpressionAllowed {
            get {
                return ResourceManager.GetString("OnlySingleExpressionAllowed", resourceCulture);
            }
        }
        
        internal static string OpenFailureDataSourceUnknown {
            get {
                return ResourceManager.GetString("OpenFailureDataSourceUnknown", resourceCulture);
            }
        }
        
        internal static string OpenModFile_CouldNotOpenOneOrMoreFiles {
            get {
                return ResourceManager.GetString("OpenModFile_CouldNotOpenOneOrMoreFiles", resourceCulture);
            }
        }
        
        internal static string OpenModFile_ModFileRequiresDocument {
            get {
                return ResourceManager.GetString("OpenModFile_ModFileRequiresDocument", resourceCulture);
            }
        }
        
        internal static string Operation_Canceled {
            get {
                return ResourceManager.GetString("Operation_Canceled", resourceCulture);
            }
        }
        
        internal static string Operations_Import_Name {
            get {
                return ResourceManager.GetString("Operations_Import_Name", resourceCulture);
            }
        }
        
        internal static string OrMethod_Description {
            get {
                return ResourceManager.GetString("OrMethod_Description", resourceCulture);
            }
        }
        
        internal static string OrMethod_DisplayName {
            get {
                return ResourceManager.GetString("OrMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string OVCAggregation_Description {
            get {
                return ResourceManager.GetString("OVCAggregation_Description", resourceCulture);
            }
        }
        
        internal static string OVCAggregation_DisplayName {
            get {
                return ResourceManager.GetString("OVCAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string OverExpressionsNotAllowedInActions {
            get {
                return ResourceManager.GetString("OverExpressionsNotAllowedInActions", resourceCulture);
            }
        }
        
        internal static string OverMethod_Description {
            get {
                return ResourceManager.GetString("OverMethod_Description", resourceCulture);
            }
        }
        
        internal static string OverMethod_DisplayName {
            get {
                return ResourceManager.GetString("OverMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string OVPAggregation_Description {
            get {
                return ResourceManager.GetString("OVPAggregation_Description", resourceCulture);
            }
        }
        
        internal static string OVPAggregation_DisplayName {
            get {
                return ResourceManager.GetString("OVPAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string P10Aggregation_Description {
            get {
                return ResourceManager.GetString("P10Aggregation_Description", resourceCulture);
            }
        }
        
        internal static string P10Aggregation_DisplayName {
            get {
                return ResourceManager.GetString("P10Aggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string P90Aggregation_Description {
            get {
                return ResourceManager.GetString("P90Aggregation_Description", resourceCulture);
            }
        }
        
        internal static string P90Aggregation_DisplayName {
            get {
                return ResourceManager.GetString("P90Aggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string ParallelLoad_DataTablesSubProgressTitle {
            get {
                return ResourceManager.GetString("ParallelLoad_DataTablesSubProgressTitle", resourceCulture);
            }
        }
        
        internal static string ParallelLoad_EmbeddedDataSubProgressTitle {
            get {
                return ResourceManager.GetString("ParallelLoad_EmbeddedDataSubProgressTitle", resourceCulture);
            }
        }
        
        internal static string ParallelPeriod_Description {
            get {
                return ResourceManager.GetString("ParallelPeriod_Description", resourceCulture);
            }
        }
        
        internal static string ParallelPeriod_DisplayName {
            get {
                return ResourceManager.GetString("ParallelPeriod_DisplayName", resourceCulture);
            }
        }
        
        internal static string ParentMethod_Description {
            get {
                return ResourceManager.GetString("ParentMethod_Description", resourceCulture);
            }
        }
        
        internal static string ParentMethod_DisplayName {
            get {
                return ResourceManager.GetString("ParentMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string ParseDate_Description {
            get {
                return ResourceManager.GetString("ParseDate_Description", resourceCulture);
            }
        }
        
        internal static string ParseDate_DisplayName {
            get {
                return ResourceManager.GetString("ParseDate_DisplayName", resourceCulture);
            }
        }
        
        internal static string ParseDateTime_Description {
            get {
                return ResourceManager.GetString("ParseDateTime_Description", resourceCulture);
            }
        }
        
        internal static string ParseDateTime_DisplayName {
            get {
                return ResourceManager.GetString("ParseDateTime_DisplayName", resourceCulture);
            }
        }
        
        internal static string ParseRealMethod_Description {
            get {
                return ResourceManager.GetString("ParseRealMethod_Description", resourceCulture);
            }
        }
        
        internal static string ParseRealMethod_DisplayName {
            get {
                return ResourceManager.GetString("ParseRealMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string ParseTime_Description {
            get {
                return ResourceManager.GetString("ParseTime_Description", resourceCulture);
            }
        }
        
        internal static string ParseTime_DisplayName {
            get {
                return ResourceManager.GetString("ParseTime_DisplayName", resourceCulture);
            }
        }
        
        internal static string ParseTimeSpanMethod_Description {
            get {
                return ResourceManager.GetString("ParseTimeSpanMethod_Description", resourceCulture);
            }
        }
        
        internal static string ParseTimeSpanMethod_DisplayName {
            get {
                return ResourceManager.GetString("ParseTimeSpanMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string PercentAggregation_Description {
            get {
                return ResourceManager.GetString("PercentAggregation_Description", resourceCulture);
            }
        }
        
        internal static string PercentAggregation_DisplayName {
            get {
                return ResourceManager.GetString("PercentAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string PercentileAggregation_Description {
            get {
                return ResourceManager.GetString("PercentileAggregation_Description", resourceCulture);
            }
        }
        
        internal static string PercentileAggregation_DisplayName {
            get {
                return ResourceManager.GetString("PercentileAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string PercentOfTotalAdditionalSearchWords {
            get {
                return ResourceManager.GetString("PercentOfTotalAdditionalSearchWords", resourceCulture);
            }
        }
        
        internal static string PercentOfTotalDisplayName {
            get {
                return ResourceManager.GetString("PercentOfTotalDisplayName", resourceCulture);
            }
        }
        
        internal static string PIMethod_Description {
            get {
                return ResourceManager.GetString("PIMethod_Description", resourceCulture);
            }
        }
        
        internal static string PIMethod_DisplayName {
            get {
                return ResourceManager.GetString("PIMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string Pivot_ColumnNotFound {
            get {
                return ResourceManager.GetString("Pivot_ColumnNotFound", resourceCulture);
            }
        }
        
        internal static string PivotResultNamingExpression {
            get {
                return ResourceManager.GetString("PivotResultNamingExpression", resourceCulture);
            }
        }
        
        internal static string PivotTransferTypecheckError {
            get {
                return ResourceManager.GetString("PivotTransferTypecheckError", resourceCulture);
            }
        }
        
        internal static string PivotValueTypecheckError {
            get {
                return ResourceManager.GetString("PivotValueTypecheckError", resourceCulture);
            }
        }
        
        internal static string PlotExpressionDefaultDisplayNameSeparator {
            get {
                return ResourceManager.GetString("PlotExpressionDefaultDisplayNameSeparator", resourceCulture);
            }
        }
        
        internal static string PlusOperator_Description {
            get {
                return ResourceManager.GetString("PlusOperator_Description", resourceCulture);
            }
        }
        
        internal static string PlusOperator_DisplayName {
            get {
                return ResourceManager.GetString("PlusOperator_DisplayName", resourceCulture);
            }
        }
        
        internal static string PostAggregatingExpressionsNotAllowed {
            get {
                return ResourceManager.GetString("PostAggregatingExpressionsNotAllowed", resourceCulture);
            }
        }
        
        internal static string PowerMethod_Description {
            get {
                return ResourceManager.GetString("PowerMethod_Description", resourceCulture);
            }
        }
        
        internal static string PowerMethod_DisplayName {
            get {
                return ResourceManager.GetString("PowerMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string PowerOperator_Description {
            get {
                return ResourceManager.GetString("PowerOperator_Description", resourceCulture);
            }
        }
        
        internal static string PrepareAddDataProgressDescription {
            get {
                return ResourceManager.GetString("PrepareAddDataProgressDescription", resourceCulture);
            }
        }
        
        internal static string PreprocessorSyntaxIsNotSupported {
            get {
                return ResourceManager.GetString("PreprocessorSyntaxIsNotSupported", resourceCulture);
            }
        }
        
        internal static string PreviousMethod_Description {
            get {
                return ResourceManager.GetString("PreviousMethod_Description", resourceCulture);
            }
        }
        
        internal static string PreviousMethod_DisplayName {
            get {
                return ResourceManager.GetString("PreviousMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string PreviousPeriod_Description {
            get {
                return ResourceManager.GetString("PreviousPeriod_Description", resourceCulture);
            }
        }
        
        internal static string PreviousPeriod_DisplayName {
            get {
                return ResourceManager.GetString("PreviousPeriod_DisplayName", resourceCulture);
            }
        }
        
        internal static string ProductMethod_Description {
            get {
                return ResourceManager.GetString("ProductMethod_Description", resourceCulture);
            }
        }
        
        internal static string ProductMethod_DisplayName {
            get {
                return ResourceManager.GetString("ProductMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string Progress_BlockAwareBlockSort {
            get {
                return ResourceManager.GetString("Progress_BlockAwareBlockSort", resourceCulture);
            }
        }
        
        internal static string Progress_BlockAwareMergeSort {
            get {
                return ResourceManager.GetString("Progress_BlockAwareMergeSort", resourceCulture);
            }
        }
        
        internal static string Progress_CompressingData {
            get {
                return ResourceManager.GetString("Progress_CompressingData", resourceCulture);
            }
        }
        
        internal static string Progress_ConnectionLoginTimeout {
            get {
                return ResourceManager.GetString("Progress_ConnectionLoginTimeout", resourceCulture);
            }
        }
        
        internal static string Progress_CreatingTable {
            get {
                return ResourceManager.GetString("Progress_CreatingTable", resourceCulture);
            }
        }
        
        internal static string Progress_DataBufferBuilderFromItems {
            get {
                return ResourceManager.GetString("Progress_DataBufferBuilderFromItems", resourceCulture);
            }
        }
        
        internal static string Progress_DataRelationships {
            get {
                return ResourceManager.GetString("Progress_DataRelationships", resourceCulture);
            }
        }
        
        internal static string Progress_LoadEmbeddedColumn {
            get {
                return ResourceManager.GetString("Progress_LoadEmbeddedColumn", resourceCulture);
            }
        }
        
        internal static string Progress_LoadEmbeddedTable {
            get {
                return ResourceManager.GetString("Progress_LoadEmbeddedTable", resourceCulture);
            }
        }
        
        internal static string Progress_LoadEmbeddedTableWithGUID {
            get {
                return ResourceManager.GetString("Progress_LoadEmbeddedTableWithGUID", resourceCulture);
            }
        }
        
        internal static string Progress_LoadEmbeddedTableWithoutSerialNumber {
            get {
                return ResourceManager.GetString("Progress_LoadEmbeddedTableWithoutSerialNumber", resourceCulture);
            }
        }
        
        internal static string Progress_LoadEmbeddedTableWithSerialNumber {
            get {
                return ResourceManager.GetString("Progress_LoadEmbeddedTableWithSerialNumber", resourceCulture);
            }
        }
        
        internal static string Progress_LoadingEmbeddedDataDetail {
            get {
                return ResourceManager.GetString("Progress_LoadingEmbeddedDataDetail", resourceCulture);
            }
        }
        
        internal static string Progress_OptimizingMemoryAfterSorting {
            get {
                return ResourceManager.GetString("Progress_OptimizingMemoryAfterSorting", resourceCulture);
            }
        }
        
        internal static string Progress_OptimizingMemoryUsage {
            get {
                return ResourceManager.GetString("Progress_OptimizingMemoryUsage", resourceCulture);
            }
        }
        
        internal static string Progress_PreparingForSorting {
            get {
                return ResourceManager.GetString("Progress_PreparingForSorting", resourceCulture);
            }
        }
        
        internal static string Progress_ReadingData {
            get {
                return ResourceManager.GetString("Progress_ReadingData", resourceCulture);
            }
        }
        
        internal static string Progress_SaveEmbeddedTable {
            get {
                return ResourceManager.GetString("Progress_SaveEmbeddedTable", resourceCulture);
            }
        }
        
        internal static string Progress_SaveEmbeddedTableDetail {
            get {
                return ResourceManager.GetString("Progress_SaveEmbeddedTableDetail", resourceCulture);
            }
        }
        
        internal static string Progress_ServerBusy {
            get {
                return ResourceManager.GetString("Progress_ServerBusy", resourceCulture);
            }
        }
        
        internal static string Progress_SpreadSheetDataWriter {
            get {
                return ResourceManager.GetString("Progress_SpreadSheetDataWriter", resourceCulture);
            }
        }
        
        internal static string Progress_TextDataReader_TestingCulture {
            get {
                return ResourceManager.GetString("Progress_TextDataReader_TestingCulture", resourceCulture);
            }
        }
        
        internal static string Progress_TrimDataBlockStorage {
            get {
                return ResourceManager.GetString("Progress_TrimDataBlockStorage", resourceCulture);
            }
        }
        
        internal static string ProgressForAddColumnsProducer {
            get {
                return ResourceManager.GetString("ProgressForAddColumnsProducer", resourceCulture);
            }
        }
        
        internal static string ProgressForAddRowsColumnProducer {
            get {
                return ResourceManager.GetString("ProgressForAddRowsColumnProducer", resourceCulture);
            }
        }
        
        internal static string ProgressForLoadingViewTransformation {
            get {
                return ResourceManager.GetString("ProgressForLoadingViewTransformation", resourceCulture);
            }
        }
        
        internal static string ProgressForTheTransformation {
            get {
                return ResourceManager.GetString("ProgressForTheTransformation", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_BlockAwareBlockSort {
            get {
                return ResourceManager.GetString("ProgressTitle_BlockAwareBlockSort", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_BlockAwareMergeSort {
            get {
                return ResourceManager.GetString("ProgressTitle_BlockAwareMergeSort", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_CalculatingColumn {
            get {
                return ResourceManager.GetString("ProgressTitle_CalculatingColumn", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_CompressingData {
            get {
                return ResourceManager.GetString("ProgressTitle_CompressingData", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_CreatingTable {
            get {
                return ResourceManager.GetString("ProgressTitle_CreatingTable", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_DataBufferBuilderFromItems {
            get {
                return ResourceManager.GetString("ProgressTitle_DataBufferBuilderFromItems", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_DataRelationships {
            get {
                return ResourceManager.GetString("ProgressTitle_DataRelationships", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_Excel_OpeningWorkbook {
            get {
                return ResourceManager.GetString("ProgressTitle_Excel_OpeningWorkbook", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_ExcelDataWriter_PreparingDataForExport {
            get {
                return ResourceManager.GetString("ProgressTitle_ExcelDataWriter_PreparingDataForExport", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_LoadingEmbeddedData {
            get {
                return ResourceManager.GetString("ProgressTitle_LoadingEmbeddedData", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_OptimizingMemoryAfterSorting {
            get {
                return ResourceManager.GetString("ProgressTitle_OptimizingMemoryAfterSorting", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_OptimizingMemoryUsage {
            get {
                return ResourceManager.GetString("ProgressTitle_OptimizingMemoryUsage", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_PreparingForSorting {
            get {
                return ResourceManager.GetString("ProgressTitle_PreparingForSorting", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_ReadingData {
            get {
                return ResourceManager.GetString("ProgressTitle_ReadingData", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_ReadingSbdfData {
            get {
                return ResourceManager.GetString("ProgressTitle_ReadingSbdfData", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_ReadingSbdfDataProgress {
            get {
                return ResourceManager.GetString("ProgressTitle_ReadingSbdfDataProgress", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_ReadingSbdfDataProgressIndeterminate {
            get {
                return ResourceManager.GetString("ProgressTitle_ReadingSbdfDataProgressIndeterminate", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_ReadingStdfData {
            get {
                return ResourceManager.GetString("ProgressTitle_ReadingStdfData", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_SpreadSheetDataWriter {
            get {
                return ResourceManager.GetString("ProgressTitle_SpreadSheetDataWriter", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_TextDataReader_FindingAppropriateCulture {
            get {
                return ResourceManager.GetString("ProgressTitle_TextDataReader_FindingAppropriateCulture", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_TextDataReader_PerformingHeuristics {
            get {
                return ResourceManager.GetString("ProgressTitle_TextDataReader_PerformingHeuristics", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_TextDataReader_ReadingDataForHeuristics {
            get {
                return ResourceManager.GetString("ProgressTitle_TextDataReader_ReadingDataForHeuristics", resourceCulture);
            }
        }
        
        internal static string ProgressTitle_TrimDataBlockStorage {
            get {
                return ResourceManager.GetString("ProgressTitle_TrimDataBlockStorage", resourceCulture);
            }
        }
        
        internal static string PropertyOutput_ColumnProperty {
            get {
                return ResourceManager.GetString("PropertyOutput_ColumnProperty", resourceCulture);
            }
        }
        
        internal static string PropertyOutput_DocumentProperty {
            get {
                return ResourceManager.GetString("PropertyOutput_DocumentProperty", resourceCulture);
            }
        }
        
        internal static string PropertyOutput_TableProperty {
            get {
                return ResourceManager.GetString("PropertyOutput_TableProperty", resourceCulture);
            }
        }
        
        internal static string PruneHierarchyIsNotUsableInThisContext {
            get {
                return ResourceManager.GetString("PruneHierarchyIsNotUsableInThisContext", resourceCulture);
            }
        }
        
        internal static string PythonEngineError {
            get {
                return ResourceManager.GetString("PythonEngineError", resourceCulture);
            }
        }
        
        internal static string PythonEngineName {
            get {
                return ResourceManager.GetString("PythonEngineName", resourceCulture);
            }
        }
        
        internal static string PythonScriptExecutor_Description {
            get {
                return ResourceManager.GetString("PythonScriptExecutor_Description", resourceCulture);
            }
        }
        
        internal static string PythonScriptExecutor_DisplayName {
            get {
                return ResourceManager.GetString("PythonScriptExecutor_DisplayName", resourceCulture);
            }
        }
        
        internal static string PythonTools_MenuText {
            get {
                return ResourceManager.GetString("PythonTools_MenuText", resourceCulture);
            }
        }
        
        internal static string Q1Aggregation_Description {
            get {
                return ResourceManager.GetString("Q1Aggregation_Description", resourceCulture);
            }
        }
        
        internal static string Q1Method_DisplayName {
            get {
                return ResourceManager.GetString("Q1Method_DisplayName", resourceCulture);
            }
        }
        
        internal static string Q3Aggregation_Description {
            get {
                return ResourceManager.GetString("Q3Aggregation_Description", resourceCulture);
            }
        }
        
        internal static string Q3Method_DisplayName {
            get {
                return ResourceManager.GetString("Q3Method_DisplayName", resourceCulture);
            }
        }
        
        internal static string QuarterMethod_Description {
            get {
                return ResourceManager.GetString("QuarterMethod_Description", resourceCulture);
            }
        }
        
        internal static string QuarterMethod_DisplayName {
            get {
                return ResourceManager.GetString("QuarterMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string RandBetweenMethod_Description {
            get {
                return ResourceManager.GetString("RandBetweenMethod_Description", resourceCulture);
            }
        }
        
        internal static string RandBetweenMethod_DisplayName {
            get {
                return ResourceManager.GetString("RandBetweenMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string RandMethod_Description {
            get {
                return ResourceManager.GetString("RandMethod_Description", resourceCulture);
            }
        }
        
        internal static string RandMethod_DisplayName {
            get {
                return ResourceManager.GetString("RandMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string RangeAggregation_Description {
            get {
                return ResourceManager.GetString("RangeAggregation_Description", resourceCulture);
            }
        }
        
        internal static string RangeAggregation_DisplayName {
            get {
                return ResourceManager.GetString("RangeAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string RangeFilterPrompt_DisplayName {
            get {
                return ResourceManager.GetString("RangeFilterPrompt_DisplayName", resourceCulture);
            }
        }
        
        internal static string RankMethod_Description {
            get {
                return ResourceManager.GetString("RankMethod_Description", resourceCulture);
            }
        }
        
        internal static string RankRealMethod_Description {
            get {
                return ResourceManager.GetString("RankRealMethod_Description", resourceCulture);
            }
        }
        
        internal static string RealMethod_Description {
            get {
                return ResourceManager.GetString("RealMethod_Description", resourceCulture);
            }
        }
        
        internal static string RealMethod_DisplayName {
            get {
                return ResourceManager.GetString("RealMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string RefreshDataTableProgressDescription {
            get {
                return ResourceManager.GetString("RefreshDataTableProgressDescription", resourceCulture);
            }
        }
        
        internal static string RefreshingSchemaForEmbeddedTableWarningSummary {
            get {
                return ResourceManager.GetString("RefreshingSchemaForEmbeddedTableWarningSummary", resourceCulture);
            }
        }
        
        internal static string RefreshingSchemaForEmbeddedTableWarningTitle {
            get {
                return ResourceManager.GetString("RefreshingSchemaForEmbeddedTableWarningTitle", resourceCulture);
            }
        }
        
        internal static string RelationExpressionInvalidDataType {
            get {
                return ResourceManager.GetString("RelationExpressionInvalidDataType", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_Day {
            get {
                return ResourceManager.GetString("RelativeTimeType_Day", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_Days {
            get {
                return ResourceManager.GetString("RelativeTimeType_Days", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_DaysAgo {
            get {
                return ResourceManager.GetString("RelativeTimeType_DaysAgo", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_Hour {
            get {
                return ResourceManager.GetString("RelativeTimeType_Hour", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_Hours {
            get {
                return ResourceManager.GetString("RelativeTimeType_Hours", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_HoursAgo {
            get {
                return ResourceManager.GetString("RelativeTimeType_HoursAgo", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_Minute {
            get {
                return ResourceManager.GetString("RelativeTimeType_Minute", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_Minutes {
            get {
                return ResourceManager.GetString("RelativeTimeType_Minutes", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_MinutesAgo {
            get {
                return ResourceManager.GetString("RelativeTimeType_MinutesAgo", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_Now {
            get {
                return ResourceManager.GetString("RelativeTimeType_Now", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_Second {
            get {
                return ResourceManager.GetString("RelativeTimeType_Second", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_Seconds {
            get {
                return ResourceManager.GetString("RelativeTimeType_Seconds", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_SecondsAgo {
            get {
                return ResourceManager.GetString("RelativeTimeType_SecondsAgo", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_StartOfThisMonth {
            get {
                return ResourceManager.GetString("RelativeTimeType_StartOfThisMonth", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_StartOfToday {
            get {
                return ResourceManager.GetString("RelativeTimeType_StartOfToday", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_StartOfYesterday {
            get {
                return ResourceManager.GetString("RelativeTimeType_StartOfYesterday", resourceCulture);
            }
        }
        
        internal static string RelativeTimeType_ThisMonth {
            get {
                return ResourceManager.GetString("RelativeTimeType_ThisMonth", resourceCulture);
            }
        }
    }
}
