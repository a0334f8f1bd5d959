namespace Elteno.Dxp.Data.Properties {
    internal partial class Resources {
        
        internal static string ColumnSelectionRemoveColumnNotFound {
            get {
                return ResourceManager.GetString("ColumnSelectionRemoveColumnNotFound", resourceCulture);
            }
        }
        
        internal static string ColumnSelectionRemoveDataTypeChanged {
            get {
                return ResourceManager.GetString("ColumnSelectionRemoveDataTypeChanged", resourceCulture);
            }
        }
        
        internal static string ColumnSelectionReplaceColumnNotFound {
            get {
                return ResourceManager.GetString("ColumnSelectionReplaceColumnNotFound", resourceCulture);
            }
        }
        
        internal static string ColumnSelectionReplaceDataTypeChanged {
            get {
                return ResourceManager.GetString("ColumnSelectionReplaceDataTypeChanged", resourceCulture);
            }
        }
        
        internal static string ColumnSelectionReplaceDataTypeChangedToPreviousCast {
            get {
                return ResourceManager.GetString("ColumnSelectionReplaceDataTypeChangedToPreviousCast", resourceCulture);
            }
        }
        
        internal static string ColumnSelectionReplaceDataTypeChangedToPreviousCastButHadFormatter {
            get {
                return ResourceManager.GetString("ColumnSelectionReplaceDataTypeChangedToPreviousCastButHadFormatter", resourceCulture);
            }
        }
        
        internal static string ColumnsRenamedFromJointPrePostfixSummary {
            get {
                return ResourceManager.GetString("ColumnsRenamedFromJointPrePostfixSummary", resourceCulture);
            }
        }
        
        internal static string ColumnsRenamedFromJointPrePostfixTitle {
            get {
                return ResourceManager.GetString("ColumnsRenamedFromJointPrePostfixTitle", resourceCulture);
            }
        }
        
        internal static string CompoundAnnualGrowthRateDisplayName {
            get {
                return ResourceManager.GetString("CompoundAnnualGrowthRateDisplayName", resourceCulture);
            }
        }
        
        internal static string ConcatenateMethod_Description {
            get {
                return ResourceManager.GetString("ConcatenateMethod_Description", resourceCulture);
            }
        }
        
        internal static string ConcatenateMethod_DisplayName {
            get {
                return ResourceManager.GetString("ConcatenateMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string ConcatOperator_Description {
            get {
                return ResourceManager.GetString("ConcatOperator_Description", resourceCulture);
            }
        }
        
        internal static string ConcatOperator_DisplayName {
            get {
                return ResourceManager.GetString("ConcatOperator_DisplayName", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_NavigatePeriod_FirstArgumentIsNotAHierarchy {
            get {
                return ResourceManager.GetString("ConfigurationError_NavigatePeriod_FirstArgumentIsNotAHierarchy", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_NavigatePeriod_InvalidHierarchy {
            get {
                return ResourceManager.GetString("ConfigurationError_NavigatePeriod_InvalidHierarchy", resourceCulture);
            }
        }
        
        internal static string ConfigurationError_NavigatePeriod_InvalidHierarchyLevel {
            get {
                return ResourceManager.GetString("ConfigurationError_NavigatePeriod_InvalidHierarchyLevel", resourceCulture);
            }
        }
        
        internal static string ConfigurationParameterManager_PromptCanceledMessage {
            get {
                return ResourceManager.GetString("ConfigurationParameterManager_PromptCanceledMessage", resourceCulture);
            }
        }
        
        internal static string ConnectionPrompt_ErrorNumberOutsideRange {
            get {
                return ResourceManager.GetString("ConnectionPrompt_ErrorNumberOutsideRange", resourceCulture);
            }
        }
        
        internal static string ConnectionPrompt_ErrorTimeSpanInvalid {
            get {
                return ResourceManager.GetString("ConnectionPrompt_ErrorTimeSpanInvalid", resourceCulture);
            }
        }
        
        internal static string ConnectionPrompt_InvalidRange {
            get {
                return ResourceManager.GetString("ConnectionPrompt_InvalidRange", resourceCulture);
            }
        }
        
        internal static string ConnectorExecutor_Description {
            get {
                return ResourceManager.GetString("ConnectorExecutor_Description", resourceCulture);
            }
        }
        
        internal static string ConnectorImport_ImportNotAllowedSummary {
            get {
                return ResourceManager.GetString("ConnectorImport_ImportNotAllowedSummary", resourceCulture);
            }
        }
        
        internal static string ConnectorImport_ImportNotAllowedTitle {
            get {
                return ResourceManager.GetString("ConnectorImport_ImportNotAllowedTitle", resourceCulture);
            }
        }
        
        internal static string ConnectorImportExecutor_DisplayName {
            get {
                return ResourceManager.GetString("ConnectorImportExecutor_DisplayName", resourceCulture);
            }
        }
        
        internal static string ConnectorImportOnDemandRowsLimitedSummary {
            get {
                return ResourceManager.GetString("ConnectorImportOnDemandRowsLimitedSummary", resourceCulture);
            }
        }
        
        internal static string ConnectorImportOnDemandRowsLimitedTitle {
            get {
                return ResourceManager.GetString("ConnectorImportOnDemandRowsLimitedTitle", resourceCulture);
            }
        }
        
        internal static string ConnectorImportRowsLimitedSummary {
            get {
                return ResourceManager.GetString("ConnectorImportRowsLimitedSummary", resourceCulture);
            }
        }
        
        internal static string ConnectorImportRowsLimitedTitle {
            get {
                return ResourceManager.GetString("ConnectorImportRowsLimitedTitle", resourceCulture);
            }
        }
        
        internal static string ConnectorInDbExecutor_DisplayName {
            get {
                return ResourceManager.GetString("ConnectorInDbExecutor_DisplayName", resourceCulture);
            }
        }
        
        internal static string ContinuousPlotExpressionNotAllowed {
            get {
                return ResourceManager.GetString("ContinuousPlotExpressionNotAllowed", resourceCulture);
            }
        }
        
        internal static string CorruptColumn {
            get {
                return ResourceManager.GetString("CorruptColumn", resourceCulture);
            }
        }
        
        internal static string CosMethod_Description {
            get {
                return ResourceManager.GetString("CosMethod_Description", resourceCulture);
            }
        }
        
        internal static string CosMethod_DisplayName {
            get {
                return ResourceManager.GetString("CosMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string CouldNotCalculateInputs {
            get {
                return ResourceManager.GetString("CouldNotCalculateInputs", resourceCulture);
            }
        }
        
        internal static string CouldNotExecuteDaldatroMethodCall {
            get {
                return ResourceManager.GetString("CouldNotExecuteDaldatroMethodCall", resourceCulture);
            }
        }
        
        internal static string CouldNotFindMarkingOrFiltering {
            get {
                return ResourceManager.GetString("CouldNotFindMarkingOrFiltering", resourceCulture);
            }
        }
        
        internal static string CouldNotFindProperty {
            get {
                return ResourceManager.GetString("CouldNotFindProperty", resourceCulture);
            }
        }
        
        internal static string CountAggregation_Description {
            get {
                return ResourceManager.GetString("CountAggregation_Description", resourceCulture);
            }
        }
        
        internal static string CountAggregation_DisplayName {
            get {
                return ResourceManager.GetString("CountAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string CountBigAggregation_Description {
            get {
                return ResourceManager.GetString("CountBigAggregation_Description", resourceCulture);
            }
        }
        
        internal static string CountBigAggregation_DisplayName {
            get {
                return ResourceManager.GetString("CountBigAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string CovarianceAggregation_Description {
            get {
                return ResourceManager.GetString("CovarianceAggregation_Description", resourceCulture);
            }
        }
        
        internal static string CovarianceAggregation_DisplayName {
            get {
                return ResourceManager.GetString("CovarianceAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string CrossMethod_Description {
            get {
                return ResourceManager.GetString("CrossMethod_Description", resourceCulture);
            }
        }
        
        internal static string CrossMethod_DisplayName {
            get {
                return ResourceManager.GetString("CrossMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string CSearch_Description {
            get {
                return ResourceManager.GetString("CSearch_Description", resourceCulture);
            }
        }
        
        internal static string CumulativeSum {
            get {
                return ResourceManager.GetString("CumulativeSum", resourceCulture);
            }
        }
        
        internal static string CumulativeSumDisplayName {
            get {
                return ResourceManager.GetString("CumulativeSumDisplayName", resourceCulture);
            }
        }
        
        internal static string CurrencyMethod_Description {
            get {
                return ResourceManager.GetString("CurrencyMethod_Description", resourceCulture);
            }
        }
        
        internal static string CurrencyMethod_DisplayName {
            get {
                return ResourceManager.GetString("CurrencyMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string CurveFitErrorConstantParametersDisallowedForModel {
            get {
                return ResourceManager.GetString("CurveFitErrorConstantParametersDisallowedForModel", resourceCulture);
            }
        }
        
        internal static string CurveFitErrorCouldNotCalculate {
            get {
                return ResourceManager.GetString("CurveFitErrorCouldNotCalculate", resourceCulture);
            }
        }
        
        internal static string CurveFitErrorTooFewDatapoints {
            get {
                return ResourceManager.GetString("CurveFitErrorTooFewDatapoints", resourceCulture);
            }
        }
        
        internal static string CurveFitErrorValueNotAllowed {
            get {
                return ResourceManager.GetString("CurveFitErrorValueNotAllowed", resourceCulture);
            }
        }
        
        internal static string CurveFitErrorValuesMustBePostive {
            get {
                return ResourceManager.GetString("CurveFitErrorValuesMustBePostive", resourceCulture);
            }
        }
        
        internal static string CurveFitErrorXValuesSame {
            get {
                return ResourceManager.GetString("CurveFitErrorXValuesSame", resourceCulture);
            }
        }
        
        internal static string CurveFitErrorYValuesSame {
            get {
                return ResourceManager.GetString("CurveFitErrorYValuesSame", resourceCulture);
            }
        }
        
        internal static string CustomFormatHelpText_DateTime {
            get {
                return ResourceManager.GetString("CustomFormatHelpText_DateTime", resourceCulture);
            }
        }
        
        internal static string CustomFormatHelpText_Numeric {
            get {
                return ResourceManager.GetString("CustomFormatHelpText_Numeric", resourceCulture);
            }
        }
        
        internal static string CustomFormatHelpText_TimeSpan {
            get {
                return ResourceManager.GetString("CustomFormatHelpText_TimeSpan", resourceCulture);
            }
        }
        
        internal static string CyclicDependencyWarningCaption {
            get {
                return ResourceManager.GetString("CyclicDependencyWarningCaption", resourceCulture);
            }
        }
        
        internal static string DataAccessServiceError_NodeIsDown {
            get {
                return ResourceManager.GetString("DataAccessServiceError_NodeIsDown", resourceCulture);
            }
        }
        
        internal static string DataAdapter_InDatabaseNotAllowed {
            get {
                return ResourceManager.GetString("DataAdapter_InDatabaseNotAllowed", resourceCulture);
            }
        }
        
        internal static string DataAdapterAliasType {
            get {
                return ResourceManager.GetString("DataAdapterAliasType", resourceCulture);
            }
        }
        
        internal static string DataAdapterConnectionDescriptionLabel {
            get {
                return ResourceManager.GetString("DataAdapterConnectionDescriptionLabel", resourceCulture);
            }
        }
        
        internal static string DataAdapterConnectionNameLabel {
            get {
                return ResourceManager.GetString("DataAdapterConnectionNameLabel", resourceCulture);
            }
        }
        
        internal static string DataAdapterCredentialsNotAvailableError {
            get {
                return ResourceManager.GetString("DataAdapterCredentialsNotAvailableError", resourceCulture);
            }
        }
        
        internal static string DataAdapterError_DetailsLabel {
            get {
                return ResourceManager.GetString("DataAdapterError_DetailsLabel", resourceCulture);
            }
        }
        
        internal static string DataAdapterErrorContext_DataConnectionLabel {
            get {
                return ResourceManager.GetString("DataAdapterErrorContext_DataConnectionLabel", resourceCulture);
            }
        }
        
        internal static string DataAdapterErrorNotification {
            get {
                return ResourceManager.GetString("DataAdapterErrorNotification", resourceCulture);
            }
        }
        
        internal static string DataAdapterExceptionError {
            get {
                return ResourceManager.GetString("DataAdapterExceptionError", resourceCulture);
            }
        }
        
        internal static string DataAdapterExceptionError_ExceptionTextLabel {
            get {
                return ResourceManager.GetString("DataAdapterExceptionError_ExceptionTextLabel", resourceCulture);
            }
        }
        
        internal static string DataAdapterFilterTranslationError_ErrorMessage {
            get {
                return ResourceManager.GetString("DataAdapterFilterTranslationError_ErrorMessage", resourceCulture);
            }
        }
        
        internal static string DataAdapterFilterTranslationError_ErrorTitle {
            get {
                return ResourceManager.GetString("DataAdapterFilterTranslationError_ErrorTitle", resourceCulture);
            }
        }
        
        internal static string DataAdapterHistory_MenuPath {
            get {
                return ResourceManager.GetString("DataAdapterHistory_MenuPath", resourceCulture);
            }
        }
        
        internal static string DataAdapterNotAvailableError_ReasonLabel {
            get {
                return ResourceManager.GetString("DataAdapterNotAvailableError_ReasonLabel", resourceCulture);
            }
        }
        
        internal static string DataAdapterResultDoesNotMatch_ActualColumnCount {
            get {
                return ResourceManager.GetString("DataAdapterResultDoesNotMatch_ActualColumnCount", resourceCulture);
            }
        }
        
        internal static string DataAdapterResultDoesNotMatch_ActualColumnSignatures {
            get {
                return ResourceManager.GetString("DataAdapterResultDoesNotMatch_ActualColumnSignatures", resourceCulture);
            }
        }
        
        internal static string DataAdapterResultDoesNotMatch_ActualType {
            get {
                return ResourceManager.GetString("DataAdapterResultDoesNotMatch_ActualType", resourceCulture);
            }
        }
        
        internal static string DataAdapterResultDoesNotMatch_CountMismatch {
            get {
                return ResourceManager.GetString("DataAdapterResultDoesNotMatch_CountMismatch", resourceCulture);
            }
        }
        
        internal static string DataAdapterResultDoesNotMatch_ExpectedColumnCount {
            get {
                return ResourceManager.GetString("DataAdapterResultDoesNotMatch_ExpectedColumnCount", resourceCulture);
            }
        }
        
        internal static string DataAdapterResultDoesNotMatch_ExpectedColumnSignatures {
            get {
                return ResourceManager.GetString("DataAdapterResultDoesNotMatch_ExpectedColumnSignatures", resourceCulture);
            }
        }
        
        internal static string DataAdapterResultDoesNotMatch_ExpectedType {
            get {
                return ResourceManager.GetString("DataAdapterResultDoesNotMatch_ExpectedType", resourceCulture);
            }
        }
        
        internal static string DataAdapterResultDoesNotMatch_MissingColumn {
            get {
                return ResourceManager.GetString("DataAdapterResultDoesNotMatch_MissingColumn", resourceCulture);
            }
        }
        
        internal static string DataAdapterResultDoesNotMatch_TypeMismatch {
            get {
                return ResourceManager.GetString("DataAdapterResultDoesNotMatch_TypeMismatch", resourceCulture);
            }
        }
        
        internal static string DataAdapterResultDoesNotMatchError {
            get {
                return ResourceManager.GetString("DataAdapterResultDoesNotMatchError", resourceCulture);
            }
        }
        
        internal static string DataAdapterResultDoesNotMatchError_DetailsLabel {
            get {
                return ResourceManager.GetString("DataAdapterResultDoesNotMatchError_DetailsLabel", resourceCulture);
            }
        }
        
        internal static string DataAdapterTokenRefreshError_CouldNotRefreshTokenUsingZalvinia {
            get {
                return ResourceManager.GetString("DataAdapterTokenRefreshError_CouldNotRefreshTokenUsingZalvinia", resourceCulture);
            }
        }
        
        internal static string DataAdapterType {
            get {
                return ResourceManager.GetString("DataAdapterType", resourceCulture);
            }
        }
        
        internal static string Database_OpeningConnection {
            get {
                return ResourceManager.GetString("Database_OpeningConnection", resourceCulture);
            }
        }
        
        internal static string DatabaseDataSourceFailedToConnect {
            get {
                return ResourceManager.GetString("DatabaseDataSourceFailedToConnect", resourceCulture);
            }
        }
        
        internal static string DatabaseDataSourceNoCredentialsGiven {
            get {
                return ResourceManager.GetString("DatabaseDataSourceNoCredentialsGiven", resourceCulture);
            }
        }
        
        internal static string DataBlockStorageLowDiskSpaceSummary {
            get {
                return ResourceManager.GetString("DataBlockStorageLowDiskSpaceSummary", resourceCulture);
            }
        }
        
        internal static string DataBlockStorageLowDiskSpaceTitle {
            get {
                return ResourceManager.GetString("DataBlockStorageLowDiskSpaceTitle", resourceCulture);
            }
        }
        
        internal static string DataColumnProperties_ValidInsightPredictor {
            get {
                return ResourceManager.GetString("DataColumnProperties_ValidInsightPredictor", resourceCulture);
            }
        }
        
        internal static string DataConnection_NotSupportedImportOnDemandRequired {
            get {
                return ResourceManager.GetString("DataConnection_NotSupportedImportOnDemandRequired", resourceCulture);
            }
        }
        
        internal static string DataConnection_NotSupportedImportRequired {
            get {
                return ResourceManager.GetString("DataConnection_NotSupportedImportRequired", resourceCulture);
            }
        }
        
        internal static string DataConnection_NotSupportedOnDemandRequired {
            get {
                return ResourceManager.GetString("DataConnection_NotSupportedOnDemandRequired", resourceCulture);
            }
        }
        
        internal static string DataConnectionHistoryNonExistingView {
            get {
                return ResourceManager.GetString("DataConnectionHistoryNonExistingView", resourceCulture);
            }
        }
        
        internal static string DataConnectionInLibraryLabel {
            get {
                return ResourceManager.GetString("DataConnectionInLibraryLabel", resourceCulture);
            }
        }
        
        internal static string DataConnectionLibraryAccessDetails {
            get {
                return ResourceManager.GetString("DataConnectionLibraryAccessDetails", resourceCulture);
            }
        }
        
        internal static string DataConnectionLibraryAccessSummary {
            get {
                return ResourceManager.GetString("DataConnectionLibraryAccessSummary", resourceCulture);
            }
        }
        
        internal static string DataConnectionLibraryAccessTitle {
            get {
                return ResourceManager.GetString("DataConnectionLibraryAccessTitle", resourceCulture);
            }
        }
        
        internal static string DataConnectionsOfflineOutOfDateSummary {
            get {
                return ResourceManager.GetString("DataConnectionsOfflineOutOfDateSummary", resourceCulture);
            }
        }
        
        internal static string DataConnectionsOfflineOutOfDateTitle {
            get {
                return ResourceManager.GetString("DataConnectionsOfflineOutOfDateTitle", resourceCulture);
            }
        }
        
        internal static string DataFileCouldNotBeFound {
            get {
                return ResourceManager.GetString("DataFileCouldNotBeFound", resourceCulture);
            }
        }
        
        internal static string DataFlowBuilderProgressTitleConfiguringTransformation {
            get {
                return ResourceManager.GetString("DataFlowBuilderProgressTitleConfiguringTransformation", resourceCulture);
            }
        }
        
        internal static string DataFlowBuilderProgressTitleDataColumnProducerConnection {
            get {
                return ResourceManager.GetString("DataFlowBuilderProgressTitleDataColumnProducerConnection", resourceCulture);
            }
        }
        
        internal static string DataFlowBuilderProgressTitleDataSourceConnection {
            get {
                return ResourceManager.GetString("DataFlowBuilderProgressTitleDataSourceConnection", resourceCulture);
            }
        }
        
        internal static string DataFunction_ExecutingDataFunctionProgress {
            get {
                return ResourceManager.GetString("DataFunction_ExecutingDataFunctionProgress", resourceCulture);
            }
        }
        
        internal static string DataFunction_InputParameterDefinedMoreThanOnce {
            get {
                return ResourceManager.GetString("DataFunction_InputParameterDefinedMoreThanOnce", resourceCulture);
            }
        }
        
        internal static string DataFunction_OutputParameterDefinedMoreThanOnce {
            get {
                return ResourceManager.GetString("DataFunction_OutputParameterDefinedMoreThanOnce", resourceCulture);
            }
        }
        
        internal static string DataFunction_ScriptTypeNotSupported {
            get {
                return ResourceManager.GetString("DataFunction_ScriptTypeNotSupported", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryAnomalyDetection {
            get {
                return ResourceManager.GetString("DataFunctionCategoryAnomalyDetection", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryAudio {
            get {
                return ResourceManager.GetString("DataFunctionCategoryAudio", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryClustering {
            get {
                return ResourceManager.GetString("DataFunctionCategoryClustering", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryConnect {
            get {
                return ResourceManager.GetString("DataFunctionCategoryConnect", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryCustom {
            get {
                return ResourceManager.GetString("DataFunctionCategoryCustom", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryDataAccess {
            get {
                return ResourceManager.GetString("DataFunctionCategoryDataAccess", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryDefault {
            get {
                return ResourceManager.GetString("DataFunctionCategoryDefault", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryEvaluate {
            get {
                return ResourceManager.GetString("DataFunctionCategoryEvaluate", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryExplore {
            get {
                return ResourceManager.GetString("DataFunctionCategoryExplore", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryForecasting {
            get {
                return ResourceManager.GetString("DataFunctionCategoryForecasting", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryPredict {
            get {
                return ResourceManager.GetString("DataFunctionCategoryPredict", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryPrepare {
            get {
                return ResourceManager.GetString("DataFunctionCategoryPrepare", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategorySimilarities {
            get {
                return ResourceManager.GetString("DataFunctionCategorySimilarities", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategorySpatial {
            get {
                return ResourceManager.GetString("DataFunctionCategorySpatial", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryText {
            get {
                return ResourceManager.GetString("DataFunctionCategoryText", resourceCulture);
            }
        }
        
        internal static string DataFunctionCategoryVision {
            get {
                return ResourceManager.GetString("DataFunctionCategoryVision", resourceCulture);
            }
        }
        
        internal static string DataFunctionCyclicDependency {
            get {
                return ResourceManager.GetString("DataFunctionCyclicDependency", resourceCulture);
            }
        }
        
        internal static string DataFunctionDebugOutput {
            get {
                return ResourceManager.GetString("DataFunctionDebugOutput", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_DataFunctionFailed {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_DataFunctionFailed", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_EditColumnPropertiesButtonText {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_EditColumnPropertiesButtonText", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_EditVisualizationPropertiesButtonText {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_EditVisualizationPropertiesButtonText", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NeitherLocalNorRemotePythonServiceAvailable {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NeitherLocalNorRemotePythonServiceAvailable", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationDetails_DataFunctionIsNotTrusted {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationDetails_DataFunctionIsNotTrusted", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationDetails_DataFunctionIsNotTrustedAndViolatesRexMode {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationDetails_DataFunctionIsNotTrustedAndViolatesRexMode", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationDetails_DataFunctionIsTrustedButExecutedInRexMode {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationDetails_DataFunctionIsTrustedButExecutedInRexMode", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationDetails_ExpressionFunctionIsNotTrustedAndViolatesRexMode {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationDetails_ExpressionFunctionIsNotTrustedAndViolatesRexMode", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationDetails_ExpressionFunctionIsTrustedButExecutedInRexMode {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationDetails_ExpressionFunctionIsTrustedButExecutedInRexMode", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationDetails_InlinedDaldatroScriptViolatesRexMode {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationDetails_InlinedDaldatroScriptViolatesRexMode", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationSummary_DataFunctionFailed {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationSummary_DataFunctionFailed", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationSummary_DataFunctionFailed_NotTrusted {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationSummary_DataFunctionFailed_NotTrusted", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationSummary_ExpressionFunctionFailed {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationSummary_ExpressionFunctionFailed", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationSummary_ExpressionFunctionFailed_NotTrusted {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationSummary_ExpressionFunctionFailed_NotTrusted", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationSummary_InlinedDaldatroScriptFailed {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationSummary_InlinedDaldatroScriptFailed", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationTitle_CustomExecutionEngineFailed {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationTitle_CustomExecutionEngineFailed", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationTitle_UntrustedDataFunction {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationTitle_UntrustedDataFunction", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_NotificationTitle_UntrustedScript {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_NotificationTitle_UntrustedScript", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_RemotePythonServiceNotAvailable {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_RemotePythonServiceNotAvailable", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_ScriptToRunLocallyButLocalExecutionIsDisallowed {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_ScriptToRunLocallyButLocalExecutionIsDisallowed", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_ScriptToRunLocallyButNoInterpreterFound {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_ScriptToRunLocallyButNoInterpreterFound", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_ScriptToRunLocallyButThatIsOnlyPossibleForDesktop {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_ScriptToRunLocallyButThatIsOnlyPossibleForDesktop", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_UnexpectedColumnCount {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_UnexpectedColumnCount", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionError_UnexpectedRowCount {
            get {
                return ResourceManager.GetString("DataFunctionExecutionError_UnexpectedRowCount", resourceCulture);
            }
        }
        
        internal static string DataFunctionInputColumn {
            get {
                return ResourceManager.GetString("DataFunctionInputColumn", resourceCulture);
            }
        }
        
        internal static string DataFunctionInputColumnProperty {
            get {
                return ResourceManager.GetString("DataFunctionInputColumnProperty", resourceCulture);
            }
        }
        
        internal static string DataFunctionInputDocumentProperty {
            get {
                return ResourceManager.GetString("DataFunctionInputDocumentProperty", resourceCulture);
            }
        }
        
        internal static string DataFunctionInputExpression {
            get {
                return ResourceManager.GetString("DataFunctionInputExpression", resourceCulture);
            }
        }
        
        internal static string DataFunctionInputTableProperty {
            get {
                return ResourceManager.GetString("DataFunctionInputTableProperty", resourceCulture);
            }
        }
        
        internal static string DataFunctionInputValue {
            get {
                return ResourceManager.GetString("DataFunctionInputValue", resourceCulture);
            }
        }
        
        internal static string DataFunctionInvalidPropertyName {
            get {
                return ResourceManager.GetString("DataFunctionInvalidPropertyName", resourceCulture);
            }
        }
        
        internal static string DataFunctionInvalidPropertyValue {
            get {
                return ResourceManager.GetString("DataFunctionInvalidPropertyValue", resourceCulture);
            }
        }
        
        internal static string DataFunctionInvalidPropertyValueSummary {
            get {
                return ResourceManager.GetString("DataFunctionInvalidPropertyValueSummary", resourceCulture);
            }
        }
        
        internal static string DataFunctionMissingPropertyValue {
            get {
                return ResourceManager.GetString("DataFunctionMissingPropertyValue", resourceCulture);
            }
        }
        
        internal static string DataFunctionMissingSelection {
            get {
                return ResourceManager.GetString("DataFunctionMissingSelection", resourceCulture);
            }
        }
        
        internal static string DataFunctionMissingSelections {
            get {
                return ResourceManager.GetString("DataFunctionMissingSelections", resourceCulture);
            }
        }
        
        internal static string DataFunctionNoPropertyReturnedFromTheServer {
            get {
                return ResourceManager.GetString("DataFunctionNoPropertyReturnedFromTheServer", resourceCulture);
            }
        }
        
        internal static string DataFunctionNotSuitableForTransformation {
            get {
                return ResourceManager.GetString("DataFunctionNotSuitableForTransformation", resourceCulture);
            }
        }
    }
}
