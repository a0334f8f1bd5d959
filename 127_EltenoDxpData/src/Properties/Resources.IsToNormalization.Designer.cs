namespace Elteno.Dxp.Data.Properties {
    internal partial class Resources {
        
        internal static string IsExDataSourceForProcedureNotFound {
            get {
                return ResourceManager.GetString("IsExDataSourceForProcedureNotFound", resourceCulture);
            }
        }
        
        internal static string IsExUnauthorizedError {
            get {
                return ResourceManager.GetString("IsExUnauthorizedError", resourceCulture);
            }
        }
        
        internal static string IsMethod_Description {
            get {
                return ResourceManager.GetString("IsMethod_Description", resourceCulture);
            }
        }
        
        internal static string IsMethod_DisplayName {
            get {
                return ResourceManager.GetString("IsMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string IsNotNullMethod_Description {
            get {
                return ResourceManager.GetString("IsNotNullMethod_Description", resourceCulture);
            }
        }
        
        internal static string IsNullMethod_Description {
            get {
                return ResourceManager.GetString("IsNullMethod_Description", resourceCulture);
            }
        }
        
        internal static string IsoWeekMethod_Description {
            get {
                return ResourceManager.GetString("IsoWeekMethod_Description", resourceCulture);
            }
        }
        
        internal static string IsoWeekMethod_DisplayName {
            get {
                return ResourceManager.GetString("IsoWeekMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string IsoYearMethod_Description {
            get {
                return ResourceManager.GetString("IsoYearMethod_Description", resourceCulture);
            }
        }
        
        internal static string IsoYearMethod_DisplayName {
            get {
                return ResourceManager.GetString("IsoYearMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string IsProcedureParamsWithUnsupportedDataTypeAreInvalid {
            get {
                return ResourceManager.GetString("IsProcedureParamsWithUnsupportedDataTypeAreInvalid", resourceCulture);
            }
        }
        
        internal static string IsProceduresWithOutParamsAreInvalid {
            get {
                return ResourceManager.GetString("IsProceduresWithOutParamsAreInvalid", resourceCulture);
            }
        }
        
        internal static string ISTableExecutorServerTooOld {
            get {
                return ResourceManager.GetString("ISTableExecutorServerTooOld", resourceCulture);
            }
        }
        
        internal static string KMeansAnnotationClusterInitialization {
            get {
                return ResourceManager.GetString("KMeansAnnotationClusterInitialization", resourceCulture);
            }
        }
        
        internal static string KMeansAnnotationFormatString {
            get {
                return ResourceManager.GetString("KMeansAnnotationFormatString", resourceCulture);
            }
        }
        
        internal static string KMeansAnnotationHeading {
            get {
                return ResourceManager.GetString("KMeansAnnotationHeading", resourceCulture);
            }
        }
        
        internal static string KMeansAnnotationMaxClusters {
            get {
                return ResourceManager.GetString("KMeansAnnotationMaxClusters", resourceCulture);
            }
        }
        
        internal static string KMeansAnnotationObtainedClusters {
            get {
                return ResourceManager.GetString("KMeansAnnotationObtainedClusters", resourceCulture);
            }
        }
        
        internal static string L95Aggregation_Description {
            get {
                return ResourceManager.GetString("L95Aggregation_Description", resourceCulture);
            }
        }
        
        internal static string L95Aggregation_DisplayName {
            get {
                return ResourceManager.GetString("L95Aggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string LagMethodDescription {
            get {
                return ResourceManager.GetString("LagMethodDescription", resourceCulture);
            }
        }
        
        internal static string LagMethodDisplayName {
            get {
                return ResourceManager.GetString("LagMethodDisplayName", resourceCulture);
            }
        }
        
        internal static string LastAggregation_Description {
            get {
                return ResourceManager.GetString("LastAggregation_Description", resourceCulture);
            }
        }
        
        internal static string LastAggregation_DisplayName {
            get {
                return ResourceManager.GetString("LastAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string LastNodeMethod_Description {
            get {
                return ResourceManager.GetString("LastNodeMethod_Description", resourceCulture);
            }
        }
        
        internal static string LastNodeMethod_DisplayName {
            get {
                return ResourceManager.GetString("LastNodeMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string LastPeriods_Description {
            get {
                return ResourceManager.GetString("LastPeriods_Description", resourceCulture);
            }
        }
        
        internal static string LastPeriods_DisplayName {
            get {
                return ResourceManager.GetString("LastPeriods_DisplayName", resourceCulture);
            }
        }
        
        internal static string LastValidBefore_Description {
            get {
                return ResourceManager.GetString("LastValidBefore_Description", resourceCulture);
            }
        }
        
        internal static string LastValidBefore_DisplayName {
            get {
                return ResourceManager.GetString("LastValidBefore_DisplayName", resourceCulture);
            }
        }
        
        internal static string LastValueForMax_Description {
            get {
                return ResourceManager.GetString("LastValueForMax_Description", resourceCulture);
            }
        }
        
        internal static string LastValueForMax_DisplayName {
            get {
                return ResourceManager.GetString("LastValueForMax_DisplayName", resourceCulture);
            }
        }
        
        internal static string LastValueForMin_Description {
            get {
                return ResourceManager.GetString("LastValueForMin_Description", resourceCulture);
            }
        }
        
        internal static string LastValueForMin_DisplayName {
            get {
                return ResourceManager.GetString("LastValueForMin_DisplayName", resourceCulture);
            }
        }
        
        internal static string LAVAggregation_Description {
            get {
                return ResourceManager.GetString("LAVAggregation_Description", resourceCulture);
            }
        }
        
        internal static string LAVAggregation_DisplayName {
            get {
                return ResourceManager.GetString("LAVAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string LeadMethodDescription {
            get {
                return ResourceManager.GetString("LeadMethodDescription", resourceCulture);
            }
        }
        
        internal static string LeadMethodDisplayName {
            get {
                return ResourceManager.GetString("LeadMethodDisplayName", resourceCulture);
            }
        }
        
        internal static string LeftMethod_Description {
            get {
                return ResourceManager.GetString("LeftMethod_Description", resourceCulture);
            }
        }
        
        internal static string LeftMethod_DisplayName {
            get {
                return ResourceManager.GetString("LeftMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string LenMethod_Description {
            get {
                return ResourceManager.GetString("LenMethod_Description", resourceCulture);
            }
        }
        
        internal static string LenMethod_DisplayName {
            get {
                return ResourceManager.GetString("LenMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string LessThanMethod_Description {
            get {
                return ResourceManager.GetString("LessThanMethod_Description", resourceCulture);
            }
        }
        
        internal static string LessThanMethod_DisplayName {
            get {
                return ResourceManager.GetString("LessThanMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string LessThanOrEqualMethod_Description {
            get {
                return ResourceManager.GetString("LessThanOrEqualMethod_Description", resourceCulture);
            }
        }
        
        internal static string LessThanOrEqualMethod_DisplayName {
            get {
                return ResourceManager.GetString("LessThanOrEqualMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string LevelDelimiterDisplayString {
            get {
                return ResourceManager.GetString("LevelDelimiterDisplayString", resourceCulture);
            }
        }
        
        internal static string LibraryOpenSelectDataFile {
            get {
                return ResourceManager.GetString("LibraryOpenSelectDataFile", resourceCulture);
            }
        }
        
        internal static string LibraryOpenSelectInformationLink {
            get {
                return ResourceManager.GetString("LibraryOpenSelectInformationLink", resourceCulture);
            }
        }
        
        internal static string LibraryPath {
            get {
                return ResourceManager.GetString("LibraryPath", resourceCulture);
            }
        }
        
        internal static string LIFAggregation_Description {
            get {
                return ResourceManager.GetString("LIFAggregation_Description", resourceCulture);
            }
        }
        
        internal static string LIFAggregation_DisplayName {
            get {
                return ResourceManager.GetString("LIFAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string LimitedHierarchies {
            get {
                return ResourceManager.GetString("LimitedHierarchies", resourceCulture);
            }
        }
        
        internal static string LinkedDataReportSummary {
            get {
                return ResourceManager.GetString("LinkedDataReportSummary", resourceCulture);
            }
        }
        
        internal static string LinkedDataReportTitle {
            get {
                return ResourceManager.GetString("LinkedDataReportTitle", resourceCulture);
            }
        }
        
        internal static string ListValuesPropertyType {
            get {
                return ResourceManager.GetString("ListValuesPropertyType", resourceCulture);
            }
        }
        
        internal static string LnMethod_Description {
            get {
                return ResourceManager.GetString("LnMethod_Description", resourceCulture);
            }
        }
        
        internal static string LnMethod_DisplayName {
            get {
                return ResourceManager.GetString("LnMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string LoadDataTitle {
            get {
                return ResourceManager.GetString("LoadDataTitle", resourceCulture);
            }
        }
        
        internal static string LoadFileErrorTitle {
            get {
                return ResourceManager.GetString("LoadFileErrorTitle", resourceCulture);
            }
        }
        
        internal static string LoadingData {
            get {
                return ResourceManager.GetString("LoadingData", resourceCulture);
            }
        }
        
        internal static string LoadingData_ErrorLoadingDataUsingCachedData {
            get {
                return ResourceManager.GetString("LoadingData_ErrorLoadingDataUsingCachedData", resourceCulture);
            }
        }
        
        internal static string LoadingView_AddColumns_SubProgressTitle {
            get {
                return ResourceManager.GetString("LoadingView_AddColumns_SubProgressTitle", resourceCulture);
            }
        }
        
        internal static string LoadingView_AddRows_SubProgressTitle {
            get {
                return ResourceManager.GetString("LoadingView_AddRows_SubProgressTitle", resourceCulture);
            }
        }
        
        internal static string LoadingView_LoadData_Description {
            get {
                return ResourceManager.GetString("LoadingView_LoadData_Description", resourceCulture);
            }
        }
        
        internal static string LoadingView_TryReadData_SubProgressTitle {
            get {
                return ResourceManager.GetString("LoadingView_TryReadData_SubProgressTitle", resourceCulture);
            }
        }
        
        internal static string LoadOnDemandWarning_MissingRequiredParameters {
            get {
                return ResourceManager.GetString("LoadOnDemandWarning_MissingRequiredParameters", resourceCulture);
            }
        }
        
        internal static string LoadOnDemandWarning_NoParametersApplied {
            get {
                return ResourceManager.GetString("LoadOnDemandWarning_NoParametersApplied", resourceCulture);
            }
        }
        
        internal static string LoadOnDemandWarning_NoParametersAppliedWithPromptsFromConnection {
            get {
                return ResourceManager.GetString("LoadOnDemandWarning_NoParametersAppliedWithPromptsFromConnection", resourceCulture);
            }
        }
        
        internal static string LoadReportForTable {
            get {
                return ResourceManager.GetString("LoadReportForTable", resourceCulture);
            }
        }
        
        internal static string LocalizedFiscalFormat {
            get {
                return ResourceManager.GetString("LocalizedFiscalFormat", resourceCulture);
            }
        }
        
        internal static string LocalizedIsoFormat {
            get {
                return ResourceManager.GetString("LocalizedIsoFormat", resourceCulture);
            }
        }
        
        internal static string LOFAggregation_Description {
            get {
                return ResourceManager.GetString("LOFAggregation_Description", resourceCulture);
            }
        }
        
        internal static string LOFAggregation_DisplayName {
            get {
                return ResourceManager.GetString("LOFAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string Log10Method_Description {
            get {
                return ResourceManager.GetString("Log10Method_Description", resourceCulture);
            }
        }
        
        internal static string Log10Method_DisplayName {
            get {
                return ResourceManager.GetString("Log10Method_DisplayName", resourceCulture);
            }
        }
        
        internal static string LogisticRegressionVariableHillDescription {
            get {
                return ResourceManager.GetString("LogisticRegressionVariableHillDescription", resourceCulture);
            }
        }
        
        internal static string LogisticRegressionVariableLoggedX50Description {
            get {
                return ResourceManager.GetString("LogisticRegressionVariableLoggedX50Description", resourceCulture);
            }
        }
        
        internal static string LogisticRegressionVariableMaxDescription {
            get {
                return ResourceManager.GetString("LogisticRegressionVariableMaxDescription", resourceCulture);
            }
        }
        
        internal static string LogisticRegressionVariableMinDescription {
            get {
                return ResourceManager.GetString("LogisticRegressionVariableMinDescription", resourceCulture);
            }
        }
        
        internal static string LogisticRegressionVariableX50Description {
            get {
                return ResourceManager.GetString("LogisticRegressionVariableX50Description", resourceCulture);
            }
        }
        
        internal static string LogMethod_Description {
            get {
                return ResourceManager.GetString("LogMethod_Description", resourceCulture);
            }
        }
        
        internal static string LogMethod_DisplayName {
            get {
                return ResourceManager.GetString("LogMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string LongIntegerMethod_Description {
            get {
                return ResourceManager.GetString("LongIntegerMethod_Description", resourceCulture);
            }
        }
        
        internal static string LongIntegerMethod_DisplayName {
            get {
                return ResourceManager.GetString("LongIntegerMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string LowerMethod_Description {
            get {
                return ResourceManager.GetString("LowerMethod_Description", resourceCulture);
            }
        }
        
        internal static string LowerMethod_DisplayName {
            get {
                return ResourceManager.GetString("LowerMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string MapMethod_Description {
            get {
                return ResourceManager.GetString("MapMethod_Description", resourceCulture);
            }
        }
        
        internal static string MarkingName {
            get {
                return ResourceManager.GetString("MarkingName", resourceCulture);
            }
        }
        
        internal static string MarkingPlotIssueTooManyItems {
            get {
                return ResourceManager.GetString("MarkingPlotIssueTooManyItems", resourceCulture);
            }
        }
        
        internal static string MatlabEngineName {
            get {
                return ResourceManager.GetString("MatlabEngineName", resourceCulture);
            }
        }
        
        internal static string MatlabScriptExecutor_Description {
            get {
                return ResourceManager.GetString("MatlabScriptExecutor_Description", resourceCulture);
            }
        }
        
        internal static string MatlabScriptExecutor_DisplayName {
            get {
                return ResourceManager.GetString("MatlabScriptExecutor_DisplayName", resourceCulture);
            }
        }
        
        internal static string MaxAggregation_Description {
            get {
                return ResourceManager.GetString("MaxAggregation_Description", resourceCulture);
            }
        }
        
        internal static string MaxAggregation_DisplayName {
            get {
                return ResourceManager.GetString("MaxAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string MaxValue_Description {
            get {
                return ResourceManager.GetString("MaxValue_Description", resourceCulture);
            }
        }
        
        internal static string MaxValue_DisplayName {
            get {
                return ResourceManager.GetString("MaxValue_DisplayName", resourceCulture);
            }
        }
        
        internal static string MeanDeviationAggregation_Description {
            get {
                return ResourceManager.GetString("MeanDeviationAggregation_Description", resourceCulture);
            }
        }
        
        internal static string MeanDeviationAggregation_DisplayName {
            get {
                return ResourceManager.GetString("MeanDeviationAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string MedianAbsoluteDeviationAggregation_Description {
            get {
                return ResourceManager.GetString("MedianAbsoluteDeviationAggregation_Description", resourceCulture);
            }
        }
        
        internal static string MedianAbsoluteDeviationAggregation_DisplayName {
            get {
                return ResourceManager.GetString("MedianAbsoluteDeviationAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string MedianAggregation_Description {
            get {
                return ResourceManager.GetString("MedianAggregation_Description", resourceCulture);
            }
        }
        
        internal static string MedianAggregation_DisplayName {
            get {
                return ResourceManager.GetString("MedianAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string MidMethod_Description {
            get {
                return ResourceManager.GetString("MidMethod_Description", resourceCulture);
            }
        }
        
        internal static string MidMethod_DisplayName {
            get {
                return ResourceManager.GetString("MidMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string MillisecondMethod_Description {
            get {
                return ResourceManager.GetString("MillisecondMethod_Description", resourceCulture);
            }
        }
        
        internal static string MillisecondMethod_DisplayName {
            get {
                return ResourceManager.GetString("MillisecondMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string MillisecondsMethod_Description {
            get {
                return ResourceManager.GetString("MillisecondsMethod_Description", resourceCulture);
            }
        }
        
        internal static string MillisecondsMethod_DisplayName {
            get {
                return ResourceManager.GetString("MillisecondsMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string MinAggregation_Description {
            get {
                return ResourceManager.GetString("MinAggregation_Description", resourceCulture);
            }
        }
        
        internal static string MinAggregation_DisplayName {
            get {
                return ResourceManager.GetString("MinAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string MinusOperator_Description {
            get {
                return ResourceManager.GetString("MinusOperator_Description", resourceCulture);
            }
        }
        
        internal static string MinusOperator_DisplayName {
            get {
                return ResourceManager.GetString("MinusOperator_DisplayName", resourceCulture);
            }
        }
        
        internal static string MinuteMethod_Description {
            get {
                return ResourceManager.GetString("MinuteMethod_Description", resourceCulture);
            }
        }
        
        internal static string MinuteMethod_DisplayName {
            get {
                return ResourceManager.GetString("MinuteMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string MinutesMethod_Description {
            get {
                return ResourceManager.GetString("MinutesMethod_Description", resourceCulture);
            }
        }
        
        internal static string MinutesMethod_DisplayName {
            get {
                return ResourceManager.GetString("MinutesMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string MinValue_Description {
            get {
                return ResourceManager.GetString("MinValue_Description", resourceCulture);
            }
        }
        
        internal static string MinValue_DisplayName {
            get {
                return ResourceManager.GetString("MinValue_DisplayName", resourceCulture);
            }
        }
        
        internal static string MissingAdapterDeployment {
            get {
                return ResourceManager.GetString("MissingAdapterDeployment", resourceCulture);
            }
        }
        
        internal static string MissingInformationLinkBrowseText {
            get {
                return ResourceManager.GetString("MissingInformationLinkBrowseText", resourceCulture);
            }
        }
        
        internal static string MissingInformationLinkDialog_Message {
            get {
                return ResourceManager.GetString("MissingInformationLinkDialog_Message", resourceCulture);
            }
        }
        
        internal static string MissingInformationLinkTitle {
            get {
                return ResourceManager.GetString("MissingInformationLinkTitle", resourceCulture);
            }
        }
        
        internal static string MissingLibraryDataFileBrowseText {
            get {
                return ResourceManager.GetString("MissingLibraryDataFileBrowseText", resourceCulture);
            }
        }
        
        internal static string MissingLibraryDataFileTitle {
            get {
                return ResourceManager.GetString("MissingLibraryDataFileTitle", resourceCulture);
            }
        }
        
        internal static string ModMethod_Description {
            get {
                return ResourceManager.GetString("ModMethod_Description", resourceCulture);
            }
        }
        
        internal static string ModMethod_DisplayName {
            get {
                return ResourceManager.GetString("ModMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string ModOperator_Description {
            get {
                return ResourceManager.GetString("ModOperator_Description", resourceCulture);
            }
        }
        
        internal static string ModOperator_DisplayName {
            get {
                return ResourceManager.GetString("ModOperator_DisplayName", resourceCulture);
            }
        }
        
        internal static string MonthMethod_Description {
            get {
                return ResourceManager.GetString("MonthMethod_Description", resourceCulture);
            }
        }
        
        internal static string MonthMethod_DisplayName {
            get {
                return ResourceManager.GetString("MonthMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string MostCommon_Description {
            get {
                return ResourceManager.GetString("MostCommon_Description", resourceCulture);
            }
        }
        
        internal static string MostCommon_DisplayName {
            get {
                return ResourceManager.GetString("MostCommon_DisplayName", resourceCulture);
            }
        }
        
        internal static string MovingAverageDisplayName {
            get {
                return ResourceManager.GetString("MovingAverageDisplayName", resourceCulture);
            }
        }
        
        internal static string MultipleDataSourcesCouldNotBeReloaded {
            get {
                return ResourceManager.GetString("MultipleDataSourcesCouldNotBeReloaded", resourceCulture);
            }
        }
        
        internal static string MultiSelectFilterPrompt_DisplayName {
            get {
                return ResourceManager.GetString("MultiSelectFilterPrompt_DisplayName", resourceCulture);
            }
        }
        
        internal static string NameCollisionWarning {
            get {
                return ResourceManager.GetString("NameCollisionWarning", resourceCulture);
            }
        }
        
        internal static string NameDecodeMethod_Description {
            get {
                return ResourceManager.GetString("NameDecodeMethod_Description", resourceCulture);
            }
        }
        
        internal static string NameDecodeMethod_DisplayName {
            get {
                return ResourceManager.GetString("NameDecodeMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string NameEncodeMethod_Description {
            get {
                return ResourceManager.GetString("NameEncodeMethod_Description", resourceCulture);
            }
        }
        
        internal static string NameEncodeMethod_DisplayName {
            get {
                return ResourceManager.GetString("NameEncodeMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string NameTrimmedAndNormalizedWarning {
            get {
                return ResourceManager.GetString("NameTrimmedAndNormalizedWarning", resourceCulture);
            }
        }
        
        internal static string NavigateMethod_Description {
            get {
                return ResourceManager.GetString("NavigateMethod_Description", resourceCulture);
            }
        }
        
        internal static string NavigateMethod_DisplayName {
            get {
                return ResourceManager.GetString("NavigateMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string NestMethod_Description {
            get {
                return ResourceManager.GetString("NestMethod_Description", resourceCulture);
            }
        }
        
        internal static string NestMethod_DisplayName {
            get {
                return ResourceManager.GetString("NestMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string NextMethod_Description {
            get {
                return ResourceManager.GetString("NextMethod_Description", resourceCulture);
            }
        }
        
        internal static string NextMethod_DisplayName {
            get {
                return ResourceManager.GetString("NextMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string NextPeriod_Description {
            get {
                return ResourceManager.GetString("NextPeriod_Description", resourceCulture);
            }
        }
        
        internal static string NextPeriod_DisplayName {
            get {
                return ResourceManager.GetString("NextPeriod_DisplayName", resourceCulture);
            }
        }
        
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        internal static string NoDataFunctionOutputPreview_MissingColumnProperty {
            get {
                return ResourceManager.GetString("NoDataFunctionOutputPreview_MissingColumnProperty", resourceCulture);
            }
        }
        
        internal static string NoDataFunctionOutputPreview_MissingDataTable {
            get {
                return ResourceManager.GetString("NoDataFunctionOutputPreview_MissingDataTable", resourceCulture);
            }
        }
        
        internal static string NoDataFunctionOutputPreview_MissingDocumentProperty {
            get {
                return ResourceManager.GetString("NoDataFunctionOutputPreview_MissingDocumentProperty", resourceCulture);
            }
        }
        
        internal static string NoDataFunctionOutputPreview_MissingProducer {
            get {
                return ResourceManager.GetString("NoDataFunctionOutputPreview_MissingProducer", resourceCulture);
            }
        }
        
        internal static string NoDataFunctionOutputPreview_MissingTableProperty {
            get {
                return ResourceManager.GetString("NoDataFunctionOutputPreview_MissingTableProperty", resourceCulture);
            }
        }
        
        internal static string NoDataFunctionOutputPreview_ProducerHasNoData {
            get {
                return ResourceManager.GetString("NoDataFunctionOutputPreview_ProducerHasNoData", resourceCulture);
            }
        }
        
        internal static string NoLoadLinkedDataLicense {
            get {
                return ResourceManager.GetString("NoLoadLinkedDataLicense", resourceCulture);
            }
        }
        
        internal static string NonAggregatedExpressionWithGrouping {
            get {
                return ResourceManager.GetString("NonAggregatedExpressionWithGrouping", resourceCulture);
            }
        }
        
        internal static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        internal static string NonRecoverableSbdfOverFlowException {
            get {
                return ResourceManager.GetString("NonRecoverableSbdfOverFlowException", resourceCulture);
            }
        }
        
        internal static string NoParallelLoadDueToCustomCalculations {
            get {
                return ResourceManager.GetString("NoParallelLoadDueToCustomCalculations", resourceCulture);
            }
        }
        
        internal static string NoParallelLoadDueToCustomCalculationsDetails {
            get {
                return ResourceManager.GetString("NoParallelLoadDueToCustomCalculationsDetails", resourceCulture);
            }
        }
        
        internal static string NoParallelLoadDueToCustomCalculationsDetailsItem {
            get {
                return ResourceManager.GetString("NoParallelLoadDueToCustomCalculationsDetailsItem", resourceCulture);
            }
        }
        
        internal static string NoParallelLoadDueToCustomCalculationsSummary {
            get {
                return ResourceManager.GetString("NoParallelLoadDueToCustomCalculationsSummary", resourceCulture);
            }
        }
        
        internal static string NoParallelLoadDueToSharingRoutines {
            get {
                return ResourceManager.GetString("NoParallelLoadDueToSharingRoutines", resourceCulture);
            }
        }
        
        internal static string NoParallelLoadDueToSharingRoutinesDetails {
            get {
                return ResourceManager.GetString("NoParallelLoadDueToSharingRoutinesDetails", resourceCulture);
            }
        }
        
        internal static string NoParallelLoadDueToSharingRoutinesSummary {
            get {
                return ResourceManager.GetString("NoParallelLoadDueToSharingRoutinesSummary", resourceCulture);
            }
        }
        
        internal static string NoPreviewDueToEmbeddedData {
            get {
                return ResourceManager.GetString("NoPreviewDueToEmbeddedData", resourceCulture);
            }
        }
        
        internal static string NoPreviewDueToExternalData {
            get {
                return ResourceManager.GetString("NoPreviewDueToExternalData", resourceCulture);
            }
        }
        
        internal static string NoPreviewDueToFrozenParent {
            get {
                return ResourceManager.GetString("NoPreviewDueToFrozenParent", resourceCulture);
            }
        }
        
        internal static string NoPreviewPossiblyDueToEmptyAtTop {
            get {
                return ResourceManager.GetString("NoPreviewPossiblyDueToEmptyAtTop", resourceCulture);
            }
        }
        
        internal static string NoPreviewPossiblyDueToSwitchingToLinked {
            get {
                return ResourceManager.GetString("NoPreviewPossiblyDueToSwitchingToLinked", resourceCulture);
            }
        }
        
        internal static string Normalization_LogRatio_Description {
            get {
                return ResourceManager.GetString("Normalization_LogRatio_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_LogRatio_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_LogRatio_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_LogRatioInStandardDeviationUnits_Description {
            get {
                return ResourceManager.GetString("Normalization_LogRatioInStandardDeviationUnits_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_LogRatioInStandardDeviationUnits_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_LogRatioInStandardDeviationUnits_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_Mean_Description {
            get {
                return ResourceManager.GetString("Normalization_Mean_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_Mean_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_Mean_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_MeanBaseLineScale_Description {
            get {
                return ResourceManager.GetString("Normalization_MeanBaseLineScale_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_MeanBaseLineScale_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_MeanBaseLineScale_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_Percentile_Description {
            get {
                return ResourceManager.GetString("Normalization_Percentile_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_Percentile_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_Percentile_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_PercentileBaseLineScale_Description {
            get {
                return ResourceManager.GetString("Normalization_PercentileBaseLineScale_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_PercentileBaseLineScale_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_PercentileBaseLineScale_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_ScaleBetween0And1_Description {
            get {
                return ResourceManager.GetString("Normalization_ScaleBetween0And1_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_ScaleBetween0And1_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_ScaleBetween0And1_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_SignedRatio_Description {
            get {
                return ResourceManager.GetString("Normalization_SignedRatio_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_SignedRatio_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_SignedRatio_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_StandardDeviation_Description {
            get {
                return ResourceManager.GetString("Normalization_StandardDeviation_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_StandardDeviation_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_StandardDeviation_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_SubtractMean_Description {
            get {
                return ResourceManager.GetString("Normalization_SubtractMean_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_SubtractMean_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_SubtractMean_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_SubtractMedian_Description {
            get {
                return ResourceManager.GetString("Normalization_SubtractMedian_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_SubtractMedian_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_SubtractMedian_DisplayName", resourceCulture);
            }
        }
        
        internal static string Normalization_TrimmedMean_Description {
            get {
                return ResourceManager.GetString("Normalization_TrimmedMean_Description", resourceCulture);
            }
        }
        
        internal static string Normalization_TrimmedMean_DisplayName {
            get {
                return ResourceManager.GetString("Normalization_TrimmedMean_DisplayName", resourceCulture);
            }
        }
    }
}
