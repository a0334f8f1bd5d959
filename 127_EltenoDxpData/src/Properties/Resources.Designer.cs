namespace Elteno.Dxp.Data.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal partial class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Elteno.Dxp.Data.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AbsMethod_Description {
            get {
                return ResourceManager.GetString("AbsMethod_Description", resourceCulture);
            }
        }
        
        internal static string AbsMethod_DisplayName {
            get {
                return ResourceManager.GetString("AbsMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string AccessDenied {
            get {
                return ResourceManager.GetString("AccessDenied", resourceCulture);
            }
        }
        
        internal static string ACosMethod_Description {
            get {
                return ResourceManager.GetString("ACosMethod_Description", resourceCulture);
            }
        }
        
        internal static string ACosMethod_DisplayName {
            get {
                return ResourceManager.GetString("ACosMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string AdapterDisabledMessage {
            get {
                return ResourceManager.GetString("AdapterDisabledMessage", resourceCulture);
            }
        }
        
        internal static string AdapterIsNotAvailable {
            get {
                return ResourceManager.GetString("AdapterIsNotAvailable", resourceCulture);
            }
        }
        
        internal static string AdapterIsNotDeployed {
            get {
                return ResourceManager.GetString("AdapterIsNotDeployed", resourceCulture);
            }
        }
        
        internal static string AddColumns_JoinedAddedColumnDoesNotExist {
            get {
                return ResourceManager.GetString("AddColumns_JoinedAddedColumnDoesNotExist", resourceCulture);
            }
        }
        
        internal static string AddColumns_JoinedOriginalColumnDoesNotExist {
            get {
                return ResourceManager.GetString("AddColumns_JoinedOriginalColumnDoesNotExist", resourceCulture);
            }
        }
        
        internal static string AddColumns_NoJoinSpecified {
            get {
                return ResourceManager.GetString("AddColumns_NoJoinSpecified", resourceCulture);
            }
        }
        
        internal static string AddColumnsPrompt_AddTitle {
            get {
                return ResourceManager.GetString("AddColumnsPrompt_AddTitle", resourceCulture);
            }
        }
        
        internal static string AddColumnsPrompt_EditTitle {
            get {
                return ResourceManager.GetString("AddColumnsPrompt_EditTitle", resourceCulture);
            }
        }
        
        internal static string AddData_CouldNotLoadDataFunctionDefinition {
            get {
                return ResourceManager.GetString("AddData_CouldNotLoadDataFunctionDefinition", resourceCulture);
            }
        }
        
        internal static string AddData_ErrorDialogTitle {
            get {
                return ResourceManager.GetString("AddData_ErrorDialogTitle", resourceCulture);
            }
        }
        
        internal static string AddData_MissingLicenseFunction {
            get {
                return ResourceManager.GetString("AddData_MissingLicenseFunction", resourceCulture);
            }
        }
        
        internal static string AddData_MissingLicenseFunctions {
            get {
                return ResourceManager.GetString("AddData_MissingLicenseFunctions", resourceCulture);
            }
        }
        
        internal static string AddDataAsColumns {
            get {
                return ResourceManager.GetString("AddDataAsColumns", resourceCulture);
            }
        }
        
        internal static string AddDataAsRows {
            get {
                return ResourceManager.GetString("AddDataAsRows", resourceCulture);
            }
        }
        
        internal static string AddDataDefaultFailMessage {
            get {
                return ResourceManager.GetString("AddDataDefaultFailMessage", resourceCulture);
            }
        }
        
        internal static string AddDataInfo_AddColumnsToTable {
            get {
                return ResourceManager.GetString("AddDataInfo_AddColumnsToTable", resourceCulture);
            }
        }
        
        internal static string AddDataInfo_AddImportedTables {
            get {
                return ResourceManager.GetString("AddDataInfo_AddImportedTables", resourceCulture);
            }
        }
        
        internal static string AddDataInfo_AddRowsToTable {
            get {
                return ResourceManager.GetString("AddDataInfo_AddRowsToTable", resourceCulture);
            }
        }
        
        internal static string AddDataInfo_EditDataFunctionOutput {
            get {
                return ResourceManager.GetString("AddDataInfo_EditDataFunctionOutput", resourceCulture);
            }
        }
        
        internal static string AddDataInfo_ReplaceSourceInTable {
            get {
                return ResourceManager.GetString("AddDataInfo_ReplaceSourceInTable", resourceCulture);
            }
        }
        
        internal static string AddDataInfo_ReplaceTable {
            get {
                return ResourceManager.GetString("AddDataInfo_ReplaceTable", resourceCulture);
            }
        }
        
        internal static string AddDataProgressDescription {
            get {
                return ResourceManager.GetString("AddDataProgressDescription", resourceCulture);
            }
        }
        
        internal static string AddDataProgressTitle {
            get {
                return ResourceManager.GetString("AddDataProgressTitle", resourceCulture);
            }
        }
        
        internal static string AddDataSummary_ConfigureDocument_ProgressTitle {
            get {
                return ResourceManager.GetString("AddDataSummary_ConfigureDocument_ProgressTitle", resourceCulture);
            }
        }
        
        internal static string AddDataSummary_Edit_LoadSampleDataDescription {
            get {
                return ResourceManager.GetString("AddDataSummary_Edit_LoadSampleDataDescription", resourceCulture);
            }
        }
        
        internal static string AddDataSummary_Edit_LoadSampleDataTitle {
            get {
                return ResourceManager.GetString("AddDataSummary_Edit_LoadSampleDataTitle", resourceCulture);
            }
        }
        
        internal static string AddDataWithNameProgressDescription {
            get {
                return ResourceManager.GetString("AddDataWithNameProgressDescription", resourceCulture);
            }
        }
        
        internal static string AddingDataTable {
            get {
                return ResourceManager.GetString("AddingDataTable", resourceCulture);
            }
        }
        
        internal static string AddRows_MatchedAddedColumnDoesNotExist {
            get {
                return ResourceManager.GetString("AddRows_MatchedAddedColumnDoesNotExist", resourceCulture);
            }
        }
        
        internal static string AddRows_MatchedOriginalColumnDoesNotExist {
            get {
                return ResourceManager.GetString("AddRows_MatchedOriginalColumnDoesNotExist", resourceCulture);
            }
        }
        
        internal static string AddRows_SpecifiedExistingOriginColumnDoesNotExist {
            get {
                return ResourceManager.GetString("AddRows_SpecifiedExistingOriginColumnDoesNotExist", resourceCulture);
            }
        }
        
        internal static string AddRows_SpecifiedExistingOriginColumnIsOfWrongDataType {
            get {
                return ResourceManager.GetString("AddRows_SpecifiedExistingOriginColumnIsOfWrongDataType", resourceCulture);
            }
        }
        
        internal static string AddRowsDefaultNewValue {
            get {
                return ResourceManager.GetString("AddRowsDefaultNewValue", resourceCulture);
            }
        }
        
        internal static string AddRowsDefaultOriginalValue {
            get {
                return ResourceManager.GetString("AddRowsDefaultOriginalValue", resourceCulture);
            }
        }
        
        internal static string AddRowsPrompt_AddTitle {
            get {
                return ResourceManager.GetString("AddRowsPrompt_AddTitle", resourceCulture);
            }
        }
        
        internal static string AddRowsPrompt_EditTitle {
            get {
                return ResourceManager.GetString("AddRowsPrompt_EditTitle", resourceCulture);
            }
        }
        
        internal static string AllMethod_Description {
            get {
                return ResourceManager.GetString("AllMethod_Description", resourceCulture);
            }
        }
        
        internal static string AllMethod_DisplayName {
            get {
                return ResourceManager.GetString("AllMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string AllNext_Description {
            get {
                return ResourceManager.GetString("AllNext_Description", resourceCulture);
            }
        }
        
        internal static string AllNext_DisplayName {
            get {
                return ResourceManager.GetString("AllNext_DisplayName", resourceCulture);
            }
        }
        
        internal static string AllowedImportModes_All {
            get {
                return ResourceManager.GetString("AllowedImportModes_All", resourceCulture);
            }
        }
        
        internal static string AllowedImportModes_Import {
            get {
                return ResourceManager.GetString("AllowedImportModes_Import", resourceCulture);
            }
        }
        
        internal static string AllowedImportModes_InDatabase {
            get {
                return ResourceManager.GetString("AllowedImportModes_InDatabase", resourceCulture);
            }
        }
        
        internal static string AllPrevious_Description {
            get {
                return ResourceManager.GetString("AllPrevious_Description", resourceCulture);
            }
        }
        
        internal static string AllPrevious_DisplayName {
            get {
                return ResourceManager.GetString("AllPrevious_DisplayName", resourceCulture);
            }
        }
        
        internal static string AndMethod_Description {
            get {
                return ResourceManager.GetString("AndMethod_Description", resourceCulture);
            }
        }
        
        internal static string AndMethod_DisplayName {
            get {
                return ResourceManager.GetString("AndMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string AnnotationCalculationLineGroupSeparator {
            get {
                return ResourceManager.GetString("AnnotationCalculationLineGroupSeparator", resourceCulture);
            }
        }
        
        internal static string AnnotationCalculationResult {
            get {
                return ResourceManager.GetString("AnnotationCalculationResult", resourceCulture);
            }
        }
        
        internal static string AnnotationIterations {
            get {
                return ResourceManager.GetString("AnnotationIterations", resourceCulture);
            }
        }
        
        internal static string AnnotationSimilarityMeasure {
            get {
                return ResourceManager.GetString("AnnotationSimilarityMeasure", resourceCulture);
            }
        }
        
        internal static string AnnotationSimilarityMeasureLeastSimilarValue {
            get {
                return ResourceManager.GetString("AnnotationSimilarityMeasureLeastSimilarValue", resourceCulture);
            }
        }
        
        internal static string AnnotationSimilarityMeasureMostSimilarValue {
            get {
                return ResourceManager.GetString("AnnotationSimilarityMeasureMostSimilarValue", resourceCulture);
            }
        }
        
        internal static string AnonymousInformationLink {
            get {
                return ResourceManager.GetString("AnonymousInformationLink", resourceCulture);
            }
        }
        
        internal static string ArgumentCouldNotBeParsedCorrectly {
            get {
                return ResourceManager.GetString("ArgumentCouldNotBeParsedCorrectly", resourceCulture);
            }
        }
        
        internal static string ArgumentCouldNotBeTypeChecked {
            get {
                return ResourceManager.GetString("ArgumentCouldNotBeTypeChecked", resourceCulture);
            }
        }
        
        internal static string ArgumentEmptyExpressionPossiblyDueToColumnSearch {
            get {
                return ResourceManager.GetString("ArgumentEmptyExpressionPossiblyDueToColumnSearch", resourceCulture);
            }
        }
        
        internal static string ArgumentExpectedOnlyOneExpression {
            get {
                return ResourceManager.GetString("ArgumentExpectedOnlyOneExpression", resourceCulture);
            }
        }
        
        internal static string ArgumentHasReferencesToMultipleTables {
            get {
                return ResourceManager.GetString("ArgumentHasReferencesToMultipleTables", resourceCulture);
            }
        }
        
        internal static string ArgumentIsInvalid {
            get {
                return ResourceManager.GetString("ArgumentIsInvalid", resourceCulture);
            }
        }
        
        internal static string ArgumentIsInvalidMixingIsoAndNonIsoLevels {
            get {
                return ResourceManager.GetString("ArgumentIsInvalidMixingIsoAndNonIsoLevels", resourceCulture);
            }
        }
        
        internal static string ArgumentReturnedAnInvalidDataType {
            get {
                return ResourceManager.GetString("ArgumentReturnedAnInvalidDataType", resourceCulture);
            }
        }
        
        internal static string ASinMethod_Description {
            get {
                return ResourceManager.GetString("ASinMethod_Description", resourceCulture);
            }
        }
        
        internal static string ASinMethod_DisplayName {
            get {
                return ResourceManager.GetString("ASinMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string AsMethod_Description {
            get {
                return ResourceManager.GetString("AsMethod_Description", resourceCulture);
            }
        }
        
        internal static string AsMethod_DisplayName {
            get {
                return ResourceManager.GetString("AsMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string ATan2Method_Description {
            get {
                return ResourceManager.GetString("ATan2Method_Description", resourceCulture);
            }
        }
        
        internal static string ATan2Method_DisplayName {
            get {
                return ResourceManager.GetString("ATan2Method_DisplayName", resourceCulture);
            }
        }
        
        internal static string ATanMethod_Description {
            get {
                return ResourceManager.GetString("ATanMethod_Description", resourceCulture);
            }
        }
        
        internal static string ATanMethod_DisplayName {
            get {
                return ResourceManager.GetString("ATanMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string AvailableDataFunctions {
            get {
                return ResourceManager.GetString("AvailableDataFunctions", resourceCulture);
            }
        }
        
        internal static string AverageAggregation_Description {
            get {
                return ResourceManager.GetString("AverageAggregation_Description", resourceCulture);
            }
        }
        
        internal static string AverageAggregation_DisplayName {
            get {
                return ResourceManager.GetString("AverageAggregation_DisplayName", resourceCulture);
            }
        }
        
        internal static string AxisExpressionAxisValuesDisplayName {
            get {
                return ResourceManager.GetString("AxisExpressionAxisValuesDisplayName", resourceCulture);
            }
        }
        
        internal static string AxisExpressionBinnedColumnDisplayName {
            get {
                return ResourceManager.GetString("AxisExpressionBinnedColumnDisplayName", resourceCulture);
            }
        }
        
        internal static string AxisExpressionColumnNamesDisplayName {
            get {
                return ResourceManager.GetString("AxisExpressionColumnNamesDisplayName", resourceCulture);
            }
        }
        
        internal static string AxisExpressionHierarchyDisplayName {
            get {
                return ResourceManager.GetString("AxisExpressionHierarchyDisplayName", resourceCulture);
            }
        }
        
        internal static string AxisExpressionNiceBinnedColumnDisplayName {
            get {
                return ResourceManager.GetString("AxisExpressionNiceBinnedColumnDisplayName", resourceCulture);
            }
        }
        
        internal static string AxisExpressionRowCountDisplayName {
            get {
                return ResourceManager.GetString("AxisExpressionRowCountDisplayName", resourceCulture);
            }
        }
        
        internal static string AxisExpressionRowNumberDisplayName {
            get {
                return ResourceManager.GetString("AxisExpressionRowNumberDisplayName", resourceCulture);
            }
        }
        
        internal static string AxisExpressionSelectionsDisplayName {
            get {
                return ResourceManager.GetString("AxisExpressionSelectionsDisplayName", resourceCulture);
            }
        }
        
        internal static string Base64DecodeMethod_Description {
            get {
                return ResourceManager.GetString("Base64DecodeMethod_Description", resourceCulture);
            }
        }
        
        internal static string Base64DecodeMethod_DisplayName {
            get {
                return ResourceManager.GetString("Base64DecodeMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string Base64EncodeMethod_Description {
            get {
                return ResourceManager.GetString("Base64EncodeMethod_Description", resourceCulture);
            }
        }
        
        internal static string Base64EncodeMethod_DisplayName {
            get {
                return ResourceManager.GetString("Base64EncodeMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string BaseRowId_Description {
            get {
                return ResourceManager.GetString("BaseRowId_Description", resourceCulture);
            }
        }
        
        internal static string BinaryFormatterText {
            get {
                return ResourceManager.GetString("BinaryFormatterText", resourceCulture);
            }
        }
        
        internal static string BinByDateTime_Description {
            get {
                return ResourceManager.GetString("BinByDateTime_Description", resourceCulture);
            }
        }
        
        internal static string BinByDateTime_DisplayName {
            get {
                return ResourceManager.GetString("BinByDateTime_DisplayName", resourceCulture);
            }
        }
        
        internal static string BinByEvenDistanceMethod_Description {
            get {
                return ResourceManager.GetString("BinByEvenDistanceMethod_Description", resourceCulture);
            }
        }
        
        internal static string BinByEvenDistanceMethod_DisplayName {
            get {
                return ResourceManager.GetString("BinByEvenDistanceMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string BinByEvenDistribution_Description {
            get {
                return ResourceManager.GetString("BinByEvenDistribution_Description", resourceCulture);
            }
        }
        
        internal static string BinByEvenDistribution_DisplayName {
            get {
                return ResourceManager.GetString("BinByEvenDistribution_DisplayName", resourceCulture);
            }
        }
        
        internal static string BinByEvenIntervalsMethod_Description {
            get {
                return ResourceManager.GetString("BinByEvenIntervalsMethod_Description", resourceCulture);
            }
        }
        
        internal static string BinByEvenIntervalsMethod_DisplayName {
            get {
                return ResourceManager.GetString("BinByEvenIntervalsMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string BinByNiceDistanceMethod_Description {
            get {
                return ResourceManager.GetString("BinByNiceDistanceMethod_Description", resourceCulture);
            }
        }
        
        internal static string BinByNiceDistanceMethod_DisplayName {
            get {
                return ResourceManager.GetString("BinByNiceDistanceMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string BinBySpecificLimits_Description {
            get {
                return ResourceManager.GetString("BinBySpecificLimits_Description", resourceCulture);
            }
        }
        
        internal static string BinBySpecificLimits_DisplayName {
            get {
                return ResourceManager.GetString("BinBySpecificLimits_DisplayName", resourceCulture);
            }
        }
        
        internal static string BinByStdDevMethod_Description {
            get {
                return ResourceManager.GetString("BinByStdDevMethod_Description", resourceCulture);
            }
        }
        
        internal static string BinByStdDevMethod_DisplayName {
            get {
                return ResourceManager.GetString("BinByStdDevMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string BinBySubstringMethod_Description {
            get {
                return ResourceManager.GetString("BinBySubstringMethod_Description", resourceCulture);
            }
        }
        
        internal static string BinBySubstringMethod_DisplayName {
            get {
                return ResourceManager.GetString("BinBySubstringMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string BinByTimeSpanDaysDisplayName {
            get {
                return ResourceManager.GetString("BinByTimeSpanDaysDisplayName", resourceCulture);
            }
        }
        
        internal static string BinByTimeSpanDescription {
            get {
                return ResourceManager.GetString("BinByTimeSpanDescription", resourceCulture);
            }
        }
        
        internal static string BinByTimeSpanDisplayName {
            get {
                return ResourceManager.GetString("BinByTimeSpanDisplayName", resourceCulture);
            }
        }
        
        internal static string BinByTimeSpanHoursDisplayName {
            get {
                return ResourceManager.GetString("BinByTimeSpanHoursDisplayName", resourceCulture);
            }
        }
        
        internal static string BinByTimeSpanMillisecondsDisplayName {
            get {
                return ResourceManager.GetString("BinByTimeSpanMillisecondsDisplayName", resourceCulture);
            }
        }
        
        internal static string BinByTimeSpanMinutesDisplayName {
            get {
                return ResourceManager.GetString("BinByTimeSpanMinutesDisplayName", resourceCulture);
            }
        }
        
        internal static string BinByTimeSpanSecondsDisplayName {
            get {
                return ResourceManager.GetString("BinByTimeSpanSecondsDisplayName", resourceCulture);
            }
        }
        
        internal static string Boolean_False_Display_Name {
            get {
                return ResourceManager.GetString("Boolean_False_Display_Name", resourceCulture);
            }
        }
        
        internal static string Boolean_True_Display_Name {
            get {
                return ResourceManager.GetString("Boolean_True_Display_Name", resourceCulture);
            }
        }
        
        internal static string BooleanMethod_Description {
            get {
                return ResourceManager.GetString("BooleanMethod_Description", resourceCulture);
            }
        }
        
        internal static string BooleanMethod_DisplayName {
            get {
                return ResourceManager.GetString("BooleanMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string CalculatingColumnSubProgressTitle {
            get {
                return ResourceManager.GetString("CalculatingColumnSubProgressTitle", resourceCulture);
            }
        }
        
        internal static string CalculatingHierarchySubProgressTitle {
            get {
                return ResourceManager.GetString("CalculatingHierarchySubProgressTitle", resourceCulture);
            }
        }
        
        internal static string CalculatingTagsColumnSubProgressTitle {
            get {
                return ResourceManager.GetString("CalculatingTagsColumnSubProgressTitle", resourceCulture);
            }
        }
        
        internal static string CalculationFailedToCalculate {
            get {
                return ResourceManager.GetString("CalculationFailedToCalculate", resourceCulture);
            }
        }
        
        internal static string CalculationTableCouldNotBeUpdatedBecausePartsWereEmbedded {
            get {
                return ResourceManager.GetString("CalculationTableCouldNotBeUpdatedBecausePartsWereEmbedded", resourceCulture);
            }
        }
        
        internal static string CaseMethod_Description {
            get {
                return ResourceManager.GetString("CaseMethod_Description", resourceCulture);
            }
        }
        
        internal static string CaseMethod_DisplayName {
            get {
                return ResourceManager.GetString("CaseMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string CategoricalPlotExpressionCanOnlyUseColumnFromPrimaryTable {
            get {
                return ResourceManager.GetString("CategoricalPlotExpressionCanOnlyUseColumnFromPrimaryTable", resourceCulture);
            }
        }
        
        internal static string CategoricalPlotExpressionNotAllowed {
            get {
                return ResourceManager.GetString("CategoricalPlotExpressionNotAllowed", resourceCulture);
            }
        }
        
        internal static string CeilingMethod_Description {
            get {
                return ResourceManager.GetString("CeilingMethod_Description", resourceCulture);
            }
        }
        
        internal static string CeilingMethod_DisplayName {
            get {
                return ResourceManager.GetString("CeilingMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string CertificateFileExceptionUserMessage {
            get {
                return ResourceManager.GetString("CertificateFileExceptionUserMessage", resourceCulture);
            }
        }
        
        internal static string ChangeDataTypeConversion_ValidateSettings_InternalError {
            get {
                return ResourceManager.GetString("ChangeDataTypeConversion_ValidateSettings_InternalError", resourceCulture);
            }
        }
        
        internal static string ChangeRelativeToFixedPointDisplayName {
            get {
                return ResourceManager.GetString("ChangeRelativeToFixedPointDisplayName", resourceCulture);
            }
        }
        
        internal static string ChangeRelativeToStartDisplayName {
            get {
                return ResourceManager.GetString("ChangeRelativeToStartDisplayName", resourceCulture);
            }
        }
        
        internal static string ChiDistMethod_Description {
            get {
                return ResourceManager.GetString("ChiDistMethod_Description", resourceCulture);
            }
        }
        
        internal static string ChiDistMethod_DisplayName {
            get {
                return ResourceManager.GetString("ChiDistMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string ChiInvMethod_Description {
            get {
                return ResourceManager.GetString("ChiInvMethod_Description", resourceCulture);
            }
        }
        
        internal static string ChiInvMethod_DisplayName {
            get {
                return ResourceManager.GetString("ChiInvMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string CircularDefinitionInPreprocessor {
            get {
                return ResourceManager.GetString("CircularDefinitionInPreprocessor", resourceCulture);
            }
        }
        
        internal static string Clipboard {
            get {
                return ResourceManager.GetString("Clipboard", resourceCulture);
            }
        }
        
        internal static string ClusterAnnotationHeading {
            get {
                return ResourceManager.GetString("ClusterAnnotationHeading", resourceCulture);
            }
        }
        
        internal static string ClusterAnnotationNearestNeighbor {
            get {
                return ResourceManager.GetString("ClusterAnnotationNearestNeighbor", resourceCulture);
            }
        }
        
        internal static string ClusterAnnotationNearestNeighborSimilarity {
            get {
                return ResourceManager.GetString("ClusterAnnotationNearestNeighborSimilarity", resourceCulture);
            }
        }
        
        internal static string ClusterAnnotationRadius {
            get {
                return ResourceManager.GetString("ClusterAnnotationRadius", resourceCulture);
            }
        }
        
        internal static string ClusterAnnotationScore {
            get {
                return ResourceManager.GetString("ClusterAnnotationScore", resourceCulture);
            }
        }
        
        internal static string ClusterInitializationDataCentroidOriented {
            get {
                return ResourceManager.GetString("ClusterInitializationDataCentroidOriented", resourceCulture);
            }
        }
        
        internal static string ColonWithSpaceStringForDisplay {
            get {
                return ResourceManager.GetString("ColonWithSpaceStringForDisplay", resourceCulture);
            }
        }
        
        internal static string ColumnContainedError {
            get {
                return ResourceManager.GetString("ColumnContainedError", resourceCulture);
            }
        }
        
        internal static string ColumnFactory_RegisterColumnProperty_InvalidType {
            get {
                return ResourceManager.GetString("ColumnFactory_RegisterColumnProperty_InvalidType", resourceCulture);
            }
        }
        
        internal static string ColumnFactory_RegisterColumnProperty_ReservedName {
            get {
                return ResourceManager.GetString("ColumnFactory_RegisterColumnProperty_ReservedName", resourceCulture);
            }
        }
        
        internal static string ColumnFactory_SetColumnProperty_InvalidType {
            get {
                return ResourceManager.GetString("ColumnFactory_SetColumnProperty_InvalidType", resourceCulture);
            }
        }
        
        internal static string ColumnNamesIsNotUsableInThisContext {
            get {
                return ResourceManager.GetString("ColumnNamesIsNotUsableInThisContext", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_CategoryDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_CategoryDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_ColumnTypeDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_ColumnTypeDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_ComparerDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_ComparerDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_ContentType {
            get {
                return ResourceManager.GetString("ColumnProperties_ContentType", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_DataTypeDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_DataTypeDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_DefaultCategoricalColorSchemeDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_DefaultCategoricalColorSchemeDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_DefaultCategoryDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_DefaultCategoryDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_DefaultContinuousColorSchemeDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_DefaultContinuousColorSchemeDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_DerivedExpressionDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_DerivedExpressionDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_DescriptionDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_DescriptionDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_ExpressionDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_ExpressionDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_ExternalIdDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_ExternalIdDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_ExternalNameDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_ExternalNameDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_FormatterDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_FormatterDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_GeocodingHierarchyName {
            get {
                return ResourceManager.GetString("ColumnProperties_GeocodingHierarchyName", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_GeocodingRepresentationDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_GeocodingRepresentationDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_GeocodingTypeDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_GeocodingTypeDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_IsValidDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_IsValidDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_KeywordsDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_KeywordsDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_LinkTemplateDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_LinkTemplateDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_NameDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_NameDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_OriginDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_OriginDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_PreferredAggregationMethodDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_PreferredAggregationMethodDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperties_PreferredDefaultAggregationMethodDescription {
            get {
                return ResourceManager.GetString("ColumnProperties_PreferredDefaultAggregationMethodDescription", resourceCulture);
            }
        }
        
        internal static string ColumnProperty_Description {
            get {
                return ResourceManager.GetString("ColumnProperty_Description", resourceCulture);
            }
        }
        
        internal static string ColumnPropertyClassDisplayName {
            get {
                return ResourceManager.GetString("ColumnPropertyClassDisplayName", resourceCulture);
            }
        }
        
        internal static string ColumnSelectionChangeDataTypeNotAppliedDueToMissingColumn {
            get {
                return ResourceManager.GetString("ColumnSelectionChangeDataTypeNotAppliedDueToMissingColumn", resourceCulture);
            }
        }
        
        internal static string ColumnSelectionChangeDataTypeNotAppliedDueToTypeChange {
            get {
                return ResourceManager.GetString("ColumnSelectionChangeDataTypeNotAppliedDueToTypeChange", resourceCulture);
            }
        }
        
        internal static string ColumnSelectionColumnNotFound {
            get {
                return ResourceManager.GetString("ColumnSelectionColumnNotFound", resourceCulture);
            }
        }
        
        internal static string ColumnSelectionDataTypeChanged {
            get {
                return ResourceManager.GetString("ColumnSelectionDataTypeChanged", resourceCulture);
            }
        }
    }
}
