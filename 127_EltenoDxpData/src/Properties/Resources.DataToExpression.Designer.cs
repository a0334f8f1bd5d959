namespace Elteno.Dxp.Data.Properties {
    internal partial class Resources {
        
        internal static string DataTableStructuralOverview_AddColumns {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_AddColumns", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_AddRows {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_AddRows", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_CalculationData {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_CalculationData", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_Data {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_Data", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_DataFunctionData {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_DataFunctionData", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_DataLoadingDescription_Calculation {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_DataLoadingDescription_Calculation", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_DataLoadingDescription_DataFunction {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_DataLoadingDescription_DataFunction", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_DataLoadingDescription_External {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_DataLoadingDescription_External", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_DataLoadingDescription_ExternalOnDemand {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_DataLoadingDescription_ExternalOnDemand", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_DataLoadingDescription_ImportOnDemand {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_DataLoadingDescription_ImportOnDemand", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_DataLoadingDescription_Streaming {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_DataLoadingDescription_Streaming", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_DataTableData {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_DataTableData", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_ExternalData {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_ExternalData", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_ExternalOnDemandData {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_ExternalOnDemandData", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_Frozen {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_Frozen", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_FrozenNodeTitle {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_FrozenNodeTitle", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_OnDemandData {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_OnDemandData", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_RemoveColumns {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_RemoveColumns", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_RemovedRowsNotRemoved {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_RemovedRowsNotRemoved", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_RemoveRows {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_RemoveRows", resourceCulture);
            }
        }
        
        internal static string DataTableStructuralOverview_Result {
            get {
                return ResourceManager.GetString("DataTableStructuralOverview_Result", resourceCulture);
            }
        }
        
        internal static string DataTypeParseErrorMessage {
            get {
                return ResourceManager.GetString("DataTypeParseErrorMessage", resourceCulture);
            }
        }
        
        internal static string DataView2Cxx_InternalPlotError {
            get {
                return ResourceManager.GetString("DataView2Cxx_InternalPlotError", resourceCulture);
            }
        }
        
        internal static string DataView2Cxx_TooManyCrossNodes {
            get {
                return ResourceManager.GetString("DataView2Cxx_TooManyCrossNodes", resourceCulture);
            }
        }
        
        internal static string DataViewErrorNoResultYet {
            get {
                return ResourceManager.GetString("DataViewErrorNoResultYet", resourceCulture);
            }
        }
        
        internal static string DateAddMethod_Description {
            get {
                return ResourceManager.GetString("DateAddMethod_Description", resourceCulture);
            }
        }
        
        internal static string DateAddMethod_DisplayName {
            get {
                return ResourceManager.GetString("DateAddMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DateDiffMethod_Description {
            get {
                return ResourceManager.GetString("DateDiffMethod_Description", resourceCulture);
            }
        }
        
        internal static string DateDiffMethod_DisplayName {
            get {
                return ResourceManager.GetString("DateDiffMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DateMethod_Description {
            get {
                return ResourceManager.GetString("DateMethod_Description", resourceCulture);
            }
        }
        
        internal static string DateMethod_DisplayName {
            get {
                return ResourceManager.GetString("DateMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DatePartFormatter_QuarterSymbol {
            get {
                return ResourceManager.GetString("DatePartFormatter_QuarterSymbol", resourceCulture);
            }
        }
        
        internal static string DatePartFormatter_QuarterSymbolAbbreviated {
            get {
                return ResourceManager.GetString("DatePartFormatter_QuarterSymbolAbbreviated", resourceCulture);
            }
        }
        
        internal static string DatePartFormatter_WeekSymbol {
            get {
                return ResourceManager.GetString("DatePartFormatter_WeekSymbol", resourceCulture);
            }
        }
        
        internal static string DatePartFormatter_WeekSymbolAbbreviated {
            get {
                return ResourceManager.GetString("DatePartFormatter_WeekSymbolAbbreviated", resourceCulture);
            }
        }
        
        internal static string DatePartMethod_Description {
            get {
                return ResourceManager.GetString("DatePartMethod_Description", resourceCulture);
            }
        }
        
        internal static string DatePartMethod_DisplayName {
            get {
                return ResourceManager.GetString("DatePartMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DateTimeMethod_Description {
            get {
                return ResourceManager.GetString("DateTimeMethod_Description", resourceCulture);
            }
        }
        
        internal static string DateTimeMethod_DisplayName {
            get {
                return ResourceManager.GetString("DateTimeMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DateTimeNowMethod_Description {
            get {
                return ResourceManager.GetString("DateTimeNowMethod_Description", resourceCulture);
            }
        }
        
        internal static string DateTimeNowMethod_DisplayName {
            get {
                return ResourceManager.GetString("DateTimeNowMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DayMethod_Description {
            get {
                return ResourceManager.GetString("DayMethod_Description", resourceCulture);
            }
        }
        
        internal static string DayMethod_DisplayName {
            get {
                return ResourceManager.GetString("DayMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DayOfMonthMethod_Description {
            get {
                return ResourceManager.GetString("DayOfMonthMethod_Description", resourceCulture);
            }
        }
        
        internal static string DayOfMonthMethod_DisplayName {
            get {
                return ResourceManager.GetString("DayOfMonthMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DayOfWeekMethod_Description {
            get {
                return ResourceManager.GetString("DayOfWeekMethod_Description", resourceCulture);
            }
        }
        
        internal static string DayOfWeekMethod_DisplayName {
            get {
                return ResourceManager.GetString("DayOfWeekMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DayOfYearMethod_Description {
            get {
                return ResourceManager.GetString("DayOfYearMethod_Description", resourceCulture);
            }
        }
        
        internal static string DayOfYearMethod_DisplayName {
            get {
                return ResourceManager.GetString("DayOfYearMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DaysMethod_Description {
            get {
                return ResourceManager.GetString("DaysMethod_Description", resourceCulture);
            }
        }
        
        internal static string DaysMethod_DisplayName {
            get {
                return ResourceManager.GetString("DaysMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DefaultColumnName {
            get {
                return ResourceManager.GetString("DefaultColumnName", resourceCulture);
            }
        }
        
        internal static string DefaultColumnNameBase {
            get {
                return ResourceManager.GetString("DefaultColumnNameBase", resourceCulture);
            }
        }
        
        internal static string DefaultDataTableName {
            get {
                return ResourceManager.GetString("DefaultDataTableName", resourceCulture);
            }
        }
        
        internal static string DeleteProperties_ProgressDescription {
            get {
                return ResourceManager.GetString("DeleteProperties_ProgressDescription", resourceCulture);
            }
        }
        
        internal static string DeleteProperties_ProgressTitle {
            get {
                return ResourceManager.GetString("DeleteProperties_ProgressTitle", resourceCulture);
            }
        }
        
        internal static string DeleteTables_ProgressDescription {
            get {
                return ResourceManager.GetString("DeleteTables_ProgressDescription", resourceCulture);
            }
        }
        
        internal static string DeleteTables_ProgressTitle {
            get {
                return ResourceManager.GetString("DeleteTables_ProgressTitle", resourceCulture);
            }
        }
        
        internal static string DenseRankMethod_Description {
            get {
                return ResourceManager.GetString("DenseRankMethod_Description", resourceCulture);
            }
        }
        
        internal static string DependentComponentCycleFoundDisplayMessage {
            get {
                return ResourceManager.GetString("DependentComponentCycleFoundDisplayMessage", resourceCulture);
            }
        }
        
        internal static string DependentComponentDisplayNameCalculation {
            get {
                return ResourceManager.GetString("DependentComponentDisplayNameCalculation", resourceCulture);
            }
        }
        
        internal static string DependentComponentDisplayNameDataColumn {
            get {
                return ResourceManager.GetString("DependentComponentDisplayNameDataColumn", resourceCulture);
            }
        }
        
        internal static string DependentComponentDisplayNameDataFunction {
            get {
                return ResourceManager.GetString("DependentComponentDisplayNameDataFunction", resourceCulture);
            }
        }
        
        internal static string DependentComponentDisplayNameOnDemand {
            get {
                return ResourceManager.GetString("DependentComponentDisplayNameOnDemand", resourceCulture);
            }
        }
        
        internal static string DependentComponentDisplayNameProperty {
            get {
                return ResourceManager.GetString("DependentComponentDisplayNameProperty", resourceCulture);
            }
        }
        
        internal static string DifferenceDisplayName {
            get {
                return ResourceManager.GetString("DifferenceDisplayName", resourceCulture);
            }
        }
        
        internal static string DifferencePercentAdditionalSearchWords {
            get {
                return ResourceManager.GetString("DifferencePercentAdditionalSearchWords", resourceCulture);
            }
        }
        
        internal static string DifferencePercentDisplayName {
            get {
                return ResourceManager.GetString("DifferencePercentDisplayName", resourceCulture);
            }
        }
        
        internal static string DifferencePercentYearOverYearAdditionalSearchWords {
            get {
                return ResourceManager.GetString("DifferencePercentYearOverYearAdditionalSearchWords", resourceCulture);
            }
        }
        
        internal static string DifferencePercentYearOverYearDisplayName {
            get {
                return ResourceManager.GetString("DifferencePercentYearOverYearDisplayName", resourceCulture);
            }
        }
        
        internal static string DifferenceYearOverYearDisplayName {
            get {
                return ResourceManager.GetString("DifferenceYearOverYearDisplayName", resourceCulture);
            }
        }
        
        internal static string DisplayName {
            get {
                return ResourceManager.GetString("DisplayName", resourceCulture);
            }
        }
        
        internal static string DisplayValueExpression_Alias {
            get {
                return ResourceManager.GetString("DisplayValueExpression_Alias", resourceCulture);
            }
        }
        
        internal static string DisplayValueExpression_Cube {
            get {
                return ResourceManager.GetString("DisplayValueExpression_Cube", resourceCulture);
            }
        }
        
        internal static string DisplayValueExpression_MultipleTables {
            get {
                return ResourceManager.GetString("DisplayValueExpression_MultipleTables", resourceCulture);
            }
        }
        
        internal static string DisplayValueExpression_NoColumns {
            get {
                return ResourceManager.GetString("DisplayValueExpression_NoColumns", resourceCulture);
            }
        }
        
        internal static string DisplayValueExpression_NotValid {
            get {
                return ResourceManager.GetString("DisplayValueExpression_NotValid", resourceCulture);
            }
        }
        
        internal static string DisplayValueExpression_RowMethods {
            get {
                return ResourceManager.GetString("DisplayValueExpression_RowMethods", resourceCulture);
            }
        }
        
        internal static string DisplayValueExpression_Streaming {
            get {
                return ResourceManager.GetString("DisplayValueExpression_Streaming", resourceCulture);
            }
        }
        
        internal static string DisplayValueExpression_String {
            get {
                return ResourceManager.GetString("DisplayValueExpression_String", resourceCulture);
            }
        }
        
        internal static string DistinctMethod_Description {
            get {
                return ResourceManager.GetString("DistinctMethod_Description", resourceCulture);
            }
        }
        
        internal static string DistinctMethod_DisplayName {
            get {
                return ResourceManager.GetString("DistinctMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string DivideOperator_Description {
            get {
                return ResourceManager.GetString("DivideOperator_Description", resourceCulture);
            }
        }
        
        internal static string DivideOperator_DisplayName {
            get {
                return ResourceManager.GetString("DivideOperator_DisplayName", resourceCulture);
            }
        }
        
        internal static string DocumentProperties_AllowWebPlayerResumeDescription {
            get {
                return ResourceManager.GetString("DocumentProperties_AllowWebPlayerResumeDescription", resourceCulture);
            }
        }
        
        internal static string DocumentProperties_Comments {
            get {
                return ResourceManager.GetString("DocumentProperties_Comments", resourceCulture);
            }
        }
        
        internal static string DocumentProperties_DescriptionDescription {
            get {
                return ResourceManager.GetString("DocumentProperties_DescriptionDescription", resourceCulture);
            }
        }
        
        internal static string DocumentProperties_FiscalYearOffsetDescription {
            get {
                return ResourceManager.GetString("DocumentProperties_FiscalYearOffsetDescription", resourceCulture);
            }
        }
        
        internal static string DocumentProperties_KeywordsDescription {
            get {
                return ResourceManager.GetString("DocumentProperties_KeywordsDescription", resourceCulture);
            }
        }
        
        internal static string DocumentProperties_MaxTimeSeriesDescription {
            get {
                return ResourceManager.GetString("DocumentProperties_MaxTimeSeriesDescription", resourceCulture);
            }
        }
        
        internal static string DocumentProperties_PreviewModeDescription {
            get {
                return ResourceManager.GetString("DocumentProperties_PreviewModeDescription", resourceCulture);
            }
        }
        
        internal static string DocumentProperties_PreviewThumbDescription {
            get {
                return ResourceManager.GetString("DocumentProperties_PreviewThumbDescription", resourceCulture);
            }
        }
        
        internal static string DocumentProperties_PrivateBookmarkCreation {
            get {
                return ResourceManager.GetString("DocumentProperties_PrivateBookmarkCreation", resourceCulture);
            }
        }
        
        internal static string DocumentProperties_PublicBookmarkCreation {
            get {
                return ResourceManager.GetString("DocumentProperties_PublicBookmarkCreation", resourceCulture);
            }
        }
        
        internal static string DocumentProperties_VersionEnabled {
            get {
                return ResourceManager.GetString("DocumentProperties_VersionEnabled", resourceCulture);
            }
        }
        
        internal static string DocumentProperty_Description {
            get {
                return ResourceManager.GetString("DocumentProperty_Description", resourceCulture);
            }
        }
        
        internal static string DocumentPropertyClassDisplayName {
            get {
                return ResourceManager.GetString("DocumentPropertyClassDisplayName", resourceCulture);
            }
        }
        
        internal static string EditingCalculation_Progress_Description {
            get {
                return ResourceManager.GetString("EditingCalculation_Progress_Description", resourceCulture);
            }
        }
        
        internal static string EditingCalculation_Progress_Title {
            get {
                return ResourceManager.GetString("EditingCalculation_Progress_Title", resourceCulture);
            }
        }
        
        internal static string EditOnDemandSettingsDescription {
            get {
                return ResourceManager.GetString("EditOnDemandSettingsDescription", resourceCulture);
            }
        }
        
        internal static string EditOnDemandSettingsTitle {
            get {
                return ResourceManager.GetString("EditOnDemandSettingsTitle", resourceCulture);
            }
        }
        
        internal static string EditProducerProgressDescription {
            get {
                return ResourceManager.GetString("EditProducerProgressDescription", resourceCulture);
            }
        }
        
        internal static string EditProducerProgressTitle {
            get {
                return ResourceManager.GetString("EditProducerProgressTitle", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDescription {
            get {
                return ResourceManager.GetString("EditTransformationsDescription", resourceCulture);
            }
        }
        
        internal static string EditTransformationsTitle {
            get {
                return ResourceManager.GetString("EditTransformationsTitle", resourceCulture);
            }
        }
        
        internal static string ElseMethod_DisplayName {
            get {
                return ResourceManager.GetString("ElseMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string EndMethod_DisplayName {
            get {
                return ResourceManager.GetString("EndMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string EndOfExpression {
            get {
                return ResourceManager.GetString("EndOfExpression", resourceCulture);
            }
        }
        
        internal static string EqualMethod_Description {
            get {
                return ResourceManager.GetString("EqualMethod_Description", resourceCulture);
            }
        }
        
        internal static string EqualMethod_DisplayName {
            get {
                return ResourceManager.GetString("EqualMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string ErrorWhenConnectingToCustomTransformation {
            get {
                return ResourceManager.GetString("ErrorWhenConnectingToCustomTransformation", resourceCulture);
            }
        }
        
        internal static string EscMethod_Description {
            get {
                return ResourceManager.GetString("EscMethod_Description", resourceCulture);
            }
        }
        
        internal static string Excel_NonExistingWorksheet {
            get {
                return ResourceManager.GetString("Excel_NonExistingWorksheet", resourceCulture);
            }
        }
        
        internal static string Excel_UnsupportedEncryptedWorkbook {
            get {
                return ResourceManager.GetString("Excel_UnsupportedEncryptedWorkbook", resourceCulture);
            }
        }
        
        internal static string Excel_UnsupportedExcelWorkbookVersion {
            get {
                return ResourceManager.GetString("Excel_UnsupportedExcelWorkbookVersion", resourceCulture);
            }
        }
        
        internal static string Excel_WorksheetName {
            get {
                return ResourceManager.GetString("Excel_WorksheetName", resourceCulture);
            }
        }
        
        internal static string ExecuteDataFunction {
            get {
                return ResourceManager.GetString("ExecuteDataFunction", resourceCulture);
            }
        }
        
        internal static string ExecutingCombinedExpressionTransformations {
            get {
                return ResourceManager.GetString("ExecutingCombinedExpressionTransformations", resourceCulture);
            }
        }
        
        internal static string ExecutingSingleExpressionTransformation {
            get {
                return ResourceManager.GetString("ExecutingSingleExpressionTransformation", resourceCulture);
            }
        }
        
        internal static string ExpectedSingleValueButGotMultiple {
            get {
                return ResourceManager.GetString("ExpectedSingleValueButGotMultiple", resourceCulture);
            }
        }
        
        internal static string ExpMethod_Description {
            get {
                return ResourceManager.GetString("ExpMethod_Description", resourceCulture);
            }
        }
        
        internal static string ExpMethod_DisplayName {
            get {
                return ResourceManager.GetString("ExpMethod_DisplayName", resourceCulture);
            }
        }
        
        internal static string Expression_AdditionalLicensesNeeded {
            get {
                return ResourceManager.GetString("Expression_AdditionalLicensesNeeded", resourceCulture);
            }
        }
        
        internal static string Expression_AnalysisPropertyDoesNotExist {
            get {
                return ResourceManager.GetString("Expression_AnalysisPropertyDoesNotExist", resourceCulture);
            }
        }
        
        internal static string Expression_CircularReferenceFound {
            get {
                return ResourceManager.GetString("Expression_CircularReferenceFound", resourceCulture);
            }
        }
        
        internal static string Expression_ColumnNotInGroupBy {
            get {
                return ResourceManager.GetString("Expression_ColumnNotInGroupBy", resourceCulture);
            }
        }
        
        internal static string Expression_ColumnPropertyDoesNotExist {
            get {
                return ResourceManager.GetString("Expression_ColumnPropertyDoesNotExist", resourceCulture);
            }
        }
        
        internal static string Expression_ConstantTooLarge {
            get {
                return ResourceManager.GetString("Expression_ConstantTooLarge", resourceCulture);
            }
        }
        
        internal static string Expression_CouldNotFindAxis {
            get {
                return ResourceManager.GetString("Expression_CouldNotFindAxis", resourceCulture);
            }
        }
        
        internal static string Expression_CouldNotFindColumn {
            get {
                return ResourceManager.GetString("Expression_CouldNotFindColumn", resourceCulture);
            }
        }
        
        internal static string Expression_CouldNotFindFunction {
            get {
                return ResourceManager.GetString("Expression_CouldNotFindFunction", resourceCulture);
            }
        }
        
        internal static string Expression_CouldNotFindFunction_WithLineAndColumn {
            get {
                return ResourceManager.GetString("Expression_CouldNotFindFunction_WithLineAndColumn", resourceCulture);
            }
        }
        
        internal static string Expression_CouldNotFindHierarchy {
            get {
                return ResourceManager.GetString("Expression_CouldNotFindHierarchy", resourceCulture);
            }
        }
        
        internal static string Expression_CouldNotFindTable {
            get {
                return ResourceManager.GetString("Expression_CouldNotFindTable", resourceCulture);
            }
        }
        
        internal static string Expression_EmptyExpression {
            get {
                return ResourceManager.GetString("Expression_EmptyExpression", resourceCulture);
            }
        }
        
        internal static string Expression_EmptyHierarchyName {
            get {
                return ResourceManager.GetString("Expression_EmptyHierarchyName", resourceCulture);
            }
        }
        
        internal static string Expression_ExpressionIsNotComplete {
            get {
                return ResourceManager.GetString("Expression_ExpressionIsNotComplete", resourceCulture);
            }
        }
        
        internal static string Expression_ExpressionIsNotValid {
            get {
                return ResourceManager.GetString("Expression_ExpressionIsNotValid", resourceCulture);
            }
        }
        
        internal static string Expression_GroupByOverNotAllowed {
            get {
                return ResourceManager.GetString("Expression_GroupByOverNotAllowed", resourceCulture);
            }
        }
        
        internal static string Expression_InComparisonLhsNotCompatibleWithRhs {
            get {
                return ResourceManager.GetString("Expression_InComparisonLhsNotCompatibleWithRhs", resourceCulture);
            }
        }
        
        internal static string Expression_InComparisonRhsNeedSameType {
            get {
                return ResourceManager.GetString("Expression_InComparisonRhsNeedSameType", resourceCulture);
            }
        }
        
        internal static string Expression_InvalidAfter {
            get {
                return ResourceManager.GetString("Expression_InvalidAfter", resourceCulture);
            }
        }
        
        internal static string Expression_InvalidCharacter {
            get {
                return ResourceManager.GetString("Expression_InvalidCharacter", resourceCulture);
            }
        }
        
        internal static string Expression_InvalidColumnName {
            get {
                return ResourceManager.GetString("Expression_InvalidColumnName", resourceCulture);
            }
        }
        
        internal static string Expression_InvalidEscapeSequence {
            get {
                return ResourceManager.GetString("Expression_InvalidEscapeSequence", resourceCulture);
            }
        }
        
        internal static string Expression_InvalidFunctionCallType {
            get {
                return ResourceManager.GetString("Expression_InvalidFunctionCallType", resourceCulture);
            }
        }
        
        internal static string Expression_InvalidFunctionCallType_WithLineAndColumn {
            get {
                return ResourceManager.GetString("Expression_InvalidFunctionCallType_WithLineAndColumn", resourceCulture);
            }
        }
        
        internal static string Expression_InvalidHierarchyName {
            get {
                return ResourceManager.GetString("Expression_InvalidHierarchyName", resourceCulture);
            }
        }
        
        internal static string Expression_InvalidTableName {
            get {
                return ResourceManager.GetString("Expression_InvalidTableName", resourceCulture);
            }
        }
        
        internal static string Expression_InvalidType {
            get {
                return ResourceManager.GetString("Expression_InvalidType", resourceCulture);
            }
        }
        
        internal static string Expression_MethodDoesNotSupportDistinct {
            get {
                return ResourceManager.GetString("Expression_MethodDoesNotSupportDistinct", resourceCulture);
            }
        }
        
        internal static string Expression_MultipleReferencesInOrderBy {
            get {
                return ResourceManager.GetString("Expression_MultipleReferencesInOrderBy", resourceCulture);
            }
        }
        
        internal static string Expression_MultipleTablesAllArgumentsMustBeAggregating {
            get {
                return ResourceManager.GetString("Expression_MultipleTablesAllArgumentsMustBeAggregating", resourceCulture);
            }
        }
        
        internal static string Expression_NestedAggregationMethods {
            get {
                return ResourceManager.GetString("Expression_NestedAggregationMethods", resourceCulture);
            }
        }
        
        internal static string Expression_NoColumnProperties {
            get {
                return ResourceManager.GetString("Expression_NoColumnProperties", resourceCulture);
            }
        }
        
        internal static string Expression_NoDocumentProperties {
            get {
                return ResourceManager.GetString("Expression_NoDocumentProperties", resourceCulture);
            }
        }
        
        internal static string Expression_NonExpectedToken {
            get {
                return ResourceManager.GetString("Expression_NonExpectedToken", resourceCulture);
            }
        }
        
        internal static string Expression_NonSimpleColumnPropertyType {
            get {
                return ResourceManager.GetString("Expression_NonSimpleColumnPropertyType", resourceCulture);
            }
        }
        
        internal static string Expression_NonSimpleTablePropertyType {
            get {
                return ResourceManager.GetString("Expression_NonSimpleTablePropertyType", resourceCulture);
            }
        }
        
        internal static string Expression_NoTableProperties {
            get {
                return ResourceManager.GetString("Expression_NoTableProperties", resourceCulture);
            }
        }
        
        internal static string Expression_OrderByReferencesNotFound {
            get {
                return ResourceManager.GetString("Expression_OrderByReferencesNotFound", resourceCulture);
            }
        }
        
        internal static string Expression_OverExpressionsNotSupported {
            get {
                return ResourceManager.GetString("Expression_OverExpressionsNotSupported", resourceCulture);
            }
        }
        
        internal static string Expression_OverExpressionWithNoAggregationMethod {
            get {
                return ResourceManager.GetString("Expression_OverExpressionWithNoAggregationMethod", resourceCulture);
            }
        }
        
        internal static string Expression_QualifiedColumnNamesNotAllowed {
            get {
                return ResourceManager.GetString("Expression_QualifiedColumnNamesNotAllowed", resourceCulture);
            }
        }
        
        internal static string Expression_RecursiveExpressionByColumn {
            get {
                return ResourceManager.GetString("Expression_RecursiveExpressionByColumn", resourceCulture);
            }
        }
        
        internal static string Expression_RelationOnlyAllowedBinaryOperatorIsAnd {
            get {
                return ResourceManager.GetString("Expression_RelationOnlyAllowedBinaryOperatorIsAnd", resourceCulture);
            }
        }
        
        internal static string Expression_RelationOnlyAllowedComparisonIsEqual {
            get {
                return ResourceManager.GetString("Expression_RelationOnlyAllowedComparisonIsEqual", resourceCulture);
            }
        }
        
        internal static string Expression_RelationPartShouldOnlyReferOneTable {
            get {
                return ResourceManager.GetString("Expression_RelationPartShouldOnlyReferOneTable", resourceCulture);
            }
        }
        
        internal static string Expression_RelationShouldContainTwoTables {
            get {
                return ResourceManager.GetString("Expression_RelationShouldContainTwoTables", resourceCulture);
            }
        }
        
        internal static string Expression_SameTables {
            get {
                return ResourceManager.GetString("Expression_SameTables", resourceCulture);
            }
        }
        
        internal static string Expression_SelectExpressionUnreachableOutsideSubQuery {
            get {
                return ResourceManager.GetString("Expression_SelectExpressionUnreachableOutsideSubQuery", resourceCulture);
            }
        }
        
        internal static string Expression_SubQueryLackingAlias {
            get {
                return ResourceManager.GetString("Expression_SubQueryLackingAlias", resourceCulture);
            }
        }
        
        internal static string Expression_TableNotFound {
            get {
                return ResourceManager.GetString("Expression_TableNotFound", resourceCulture);
            }
        }
        
        internal static string Expression_TableNotInScope {
            get {
                return ResourceManager.GetString("Expression_TableNotInScope", resourceCulture);
            }
        }
        
        internal static string Expression_TablePropertyDoesNotExist {
            get {
                return ResourceManager.GetString("Expression_TablePropertyDoesNotExist", resourceCulture);
            }
        }
        
        internal static string Expression_TooComplex {
            get {
                return ResourceManager.GetString("Expression_TooComplex", resourceCulture);
            }
        }
        
        internal static string Expression_UndefinedPreprocessorEntity {
            get {
                return ResourceManager.GetString("Expression_UndefinedPreprocessorEntity", resourceCulture);
            }
        }
        
        internal static string Expression_UnexpectedExpressionPart {
            get {
                return ResourceManager.GetString("Expression_UnexpectedExpressionPart", resourceCulture);
            }
        }
        
        internal static string ExpressionAliasNotAllowed {
            get {
                return ResourceManager.GetString("ExpressionAliasNotAllowed", resourceCulture);
            }
        }
        
        internal static string ExpressionMustBeAggregated {
            get {
                return ResourceManager.GetString("ExpressionMustBeAggregated", resourceCulture);
            }
        }
        
        internal static string ExpressionTransformation_InvalidFormatter {
            get {
                return ResourceManager.GetString("ExpressionTransformation_InvalidFormatter", resourceCulture);
            }
        }
        
        internal static string ExpressionTransformationNameEmptyResult {
            get {
                return ResourceManager.GetString("ExpressionTransformationNameEmptyResult", resourceCulture);
            }
        }
        
        internal static string ExpressionTransformationNameInvalidResult {
            get {
                return ResourceManager.GetString("ExpressionTransformationNameInvalidResult", resourceCulture);
            }
        }
        
        internal static string ExpressionTransformationPreprocessorUsed {
            get {
                return ResourceManager.GetString("ExpressionTransformationPreprocessorUsed", resourceCulture);
            }
        }
        
        internal static string ExpressionTransformationProgressCreatingReplacementColumns {
            get {
                return ResourceManager.GetString("ExpressionTransformationProgressCreatingReplacementColumns", resourceCulture);
            }
        }
        
        internal static string ExpressionTransformationProgressInitiating {
            get {
                return ResourceManager.GetString("ExpressionTransformationProgressInitiating", resourceCulture);
            }
        }
        
        internal static string ExpressionTransformationReader_FilterTypecheckError {
            get {
                return ResourceManager.GetString("ExpressionTransformationReader_FilterTypecheckError", resourceCulture);
            }
        }
    }
}
