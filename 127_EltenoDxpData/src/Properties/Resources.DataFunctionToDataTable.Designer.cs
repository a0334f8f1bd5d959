namespace Elteno.Dxp.Data.Properties {
    internal partial class Resources {

        internal static string DataFunctionPreviewNotApplicable {
            get {
                return ResourceManager.GetString("DataFunctionPreviewNotApplicable", resourceCulture);
            }
        }

        internal static string DataFunctionPropertyHasBeenRemoved {
            get {
                return ResourceManager.GetString("DataFunctionPropertyHasBeenRemoved", resourceCulture);
            }
        }
        internal static string DataFunctionPropertyHasBeenRemovedSummary {
            get {
                return ResourceManager.GetString("DataFunctionPropertyHasBeenRemovedSummary", resourceCulture);
            }
        }
        internal static string DataFunctionPythonErrorNoEltenoModule {
            get {
                return ResourceManager.GetString("DataFunctionPythonErrorNoEltenoModule", resourceCulture);
            }
        }

        internal static string DataFunctionPythonErrorWhenExecutingPythonInterpreter {
            get {
                return ResourceManager.GetString("DataFunctionPythonErrorWhenExecutingPythonInterpreter", resourceCulture);
            }
        }
        
        internal static string DataFunctionPythonExecutableNotFound {
            get {
                return ResourceManager.GetString("DataFunctionPythonExecutableNotFound", resourceCulture);
            }
        }
        
        internal static string DataFunctionPythonInvocationWritingDataProgressMessage {
            get {
                return ResourceManager.GetString("DataFunctionPythonInvocationWritingDataProgressMessage", resourceCulture);
            }
        }
        
        internal static string DataFunctionPythonNoLocallyInstalledPythonExecutableFound {
            get {
                return ResourceManager.GetString("DataFunctionPythonNoLocallyInstalledPythonExecutableFound", resourceCulture);
            }
        }
        
        internal static string DataFunctions_AdaptingOutputColumnsToResultTableRowCount {
            get {
                return ResourceManager.GetString("DataFunctions_AdaptingOutputColumnsToResultTableRowCount", resourceCulture);
            }
        }
        
        internal static string DataFunctions_AllColumnsInAnAddColumnsOperationNeedToHaveTheSameRowCount {
            get {
                return ResourceManager.GetString("DataFunctions_AllColumnsInAnAddColumnsOperationNeedToHaveTheSameRowCount", resourceCulture);
            }
        }
        
        internal static string DataFunctions_CalculatingContext {
            get {
                return ResourceManager.GetString("DataFunctions_CalculatingContext", resourceCulture);
            }
        }
        internal static string DataFunctions_CreatingOutputData {
            get {
                return ResourceManager.GetString("DataFunctions_CreatingOutputData", resourceCulture);
            }
        }
        internal static string DataFunctions_ExecutingFunction {
            get {
                return ResourceManager.GetString("DataFunctions_ExecutingFunction", resourceCulture);
            }
        }
        internal static string DataFunctions_InvalidCharactersInPackagesString {
            get {
                return ResourceManager.GetString("DataFunctions_InvalidCharactersInPackagesString", resourceCulture);
            }
        }
        internal static string DataFunctions_MissingNonOptionalInputArgument {
            get {
                return ResourceManager.GetString("DataFunctions_MissingNonOptionalInputArgument", resourceCulture);
            }
        }
        internal static string DataFunctions_MultipleColumnsForScalar {
            get {
                return ResourceManager.GetString("DataFunctions_MultipleColumnsForScalar", resourceCulture);
            }
        }
        internal static string DataFunctions_MultipleColumnsForVector {
            get {
                return ResourceManager.GetString("DataFunctions_MultipleColumnsForVector", resourceCulture);
            }
        }
        internal static string DataFunctions_MultipleRowsForScalar {
            get {
                return ResourceManager.GetString("DataFunctions_MultipleRowsForScalar", resourceCulture);
            }
        }
        internal static string DataFunctions_NoValueForScalar {
            get {
                return ResourceManager.GetString("DataFunctions_NoValueForScalar", resourceCulture);
            }
        }
        internal static string DataFunctions_NoValueForVector {
            get {
                return ResourceManager.GetString("DataFunctions_NoValueForVector", resourceCulture);
            }
        }
        internal static string DataFunctions_RetrievingArguments {
            get {
                return ResourceManager.GetString("DataFunctions_RetrievingArguments", resourceCulture);
            }
        }
        internal static string DataFunctionsColumnsOutputAddColumnsToTable {
            get {
                return ResourceManager.GetString("DataFunctionsColumnsOutputAddColumnsToTable", resourceCulture);
            }
        }
        internal static string DataFunctionsCyclicBehaviorAutomaticUpdate_Error {
            get {
                return ResourceManager.GetString("DataFunctionsCyclicBehaviorAutomaticUpdate_Error", resourceCulture);
            }
        }
        internal static string DataFunctionsCyclicBehaviorManual_Question {
            get {
                return ResourceManager.GetString("DataFunctionsCyclicBehaviorManual_Question", resourceCulture);
            }
        }
        internal static string DataFunctionsJoinOutputJoinColumnsToTable {
            get {
                return ResourceManager.GetString("DataFunctionsJoinOutputJoinColumnsToTable", resourceCulture);
            }
        }
        internal static string DataFunctionsRowsOutputAddRowsToTable {
            get {
                return ResourceManager.GetString("DataFunctionsRowsOutputAddRowsToTable", resourceCulture);
            }
        }
        internal static string DataFunctionTablesCouldNotBeUpdatedBecausePartsWereEmbedded {
            get {
                return ResourceManager.GetString("DataFunctionTablesCouldNotBeUpdatedBecausePartsWereEmbedded", resourceCulture);
            }
        }
        internal static string DataFunctionTransformationHistorySelectInput {
            get {
                return ResourceManager.GetString("DataFunctionTransformationHistorySelectInput", resourceCulture);
            }
        }
        internal static string DataFunctionTransformationTitle {
            get {
                return ResourceManager.GetString("DataFunctionTransformationTitle", resourceCulture);
            }
        }
        internal static string DataFunctionUnusableInContext {
            get {
                return ResourceManager.GetString("DataFunctionUnusableInContext", resourceCulture);
            }
        }
        internal static string DataFunctionUnusableReasonAtLeastOneOutput {
            get {
                return ResourceManager.GetString("DataFunctionUnusableReasonAtLeastOneOutput", resourceCulture);
            }
        }
        internal static string DataFunctionUnusableReasonMandatoryColumns {
            get {
                return ResourceManager.GetString("DataFunctionUnusableReasonMandatoryColumns", resourceCulture);
            }
        }
        internal static string DataFunctionUnusableReasonMandatoryTable {
            get {
                return ResourceManager.GetString("DataFunctionUnusableReasonMandatoryTable", resourceCulture);
            }
        }
        internal static string DataFunctionUnusableReasonNeedExactlyOneOutput {
            get {
                return ResourceManager.GetString("DataFunctionUnusableReasonNeedExactlyOneOutput", resourceCulture);
            }
        }
        internal static string DataFunctionUnusableReasonPropertyNotFound {
            get {
                return ResourceManager.GetString("DataFunctionUnusableReasonPropertyNotFound", resourceCulture);
            }
        }
        internal static string DataFunctionUnusableReasonPropertyWrong {
            get {
                return ResourceManager.GetString("DataFunctionUnusableReasonPropertyWrong", resourceCulture);
            }
        }
        internal static string DataHistory_DataLoadedAt {
            get {
                return ResourceManager.GetString("DataHistory_DataLoadedAt", resourceCulture);
            }
        }
        internal static string DataHistory_PromptsBinary {
            get {
                return ResourceManager.GetString("DataHistory_PromptsBinary", resourceCulture);
            }
        }
        internal static string DataHistory_PromptsExpressionOrEmpty {
            get {
                return ResourceManager.GetString("DataHistory_PromptsExpressionOrEmpty", resourceCulture);
            }
        }
        internal static string DataHistory_PromptsGroup {
            get {
                return ResourceManager.GetString("DataHistory_PromptsGroup", resourceCulture);
            }
        }
        internal static string DataHistory_PromptsHierarchical {
            get {
                return ResourceManager.GetString("DataHistory_PromptsHierarchical", resourceCulture);
            }
        }
        internal static string DataHistory_PromptsUnknownColumn {
            get {
                return ResourceManager.GetString("DataHistory_PromptsUnknownColumn", resourceCulture);
            }
        }
        internal static string DataLoadReport_AddedColumns {
            get {
                return ResourceManager.GetString("DataLoadReport_AddedColumns", resourceCulture);
            }
        }
        internal static string DataLoadReport_ColumnMismatch {
            get {
                return ResourceManager.GetString("DataLoadReport_ColumnMismatch", resourceCulture);
            }
        }
        internal static string DataLoadReport_InvalidColumns {
            get {
                return ResourceManager.GetString("DataLoadReport_InvalidColumns", resourceCulture);
            }
        }
        internal static string DataLoadReport_InvalidHierarchies {
            get {
                return ResourceManager.GetString("DataLoadReport_InvalidHierarchies", resourceCulture);
            }
        }
        internal static string DataLoadReport_NameChanges {
            get {
                return ResourceManager.GetString("DataLoadReport_NameChanges", resourceCulture);
            }
        }
        internal static string DataLoadReport_NoMatchingColumns {
            get {
                return ResourceManager.GetString("DataLoadReport_NoMatchingColumns", resourceCulture);
            }
        }
        internal static string DataLoadReport_PrimaryKeyMismatch {
            get {
                return ResourceManager.GetString("DataLoadReport_PrimaryKeyMismatch", resourceCulture);
            }
        }
        internal static string DataLoadReport_RemovedColumns {
            get {
                return ResourceManager.GetString("DataLoadReport_RemovedColumns", resourceCulture);
            }
        }
        internal static string DataLoadReport_SectionHeader {
            get {
                return ResourceManager.GetString("DataLoadReport_SectionHeader", resourceCulture);
            }
        }
        internal static string DataLoadReport_TypeChanges {
            get {
                return ResourceManager.GetString("DataLoadReport_TypeChanges", resourceCulture);
            }
        }
        internal static string DataLoadTimestamp_Unknown {
            get {
                return ResourceManager.GetString("DataLoadTimestamp_Unknown", resourceCulture);
            }
        }
        internal static string DataManager_ViewWithRequiredParametersNotAddedSummary {
            get {
                return ResourceManager.GetString("DataManager_ViewWithRequiredParametersNotAddedSummary", resourceCulture);
            }
        }
        internal static string DataManager_ViewWithRequiredParametersNotAddedTitle {
            get {
                return ResourceManager.GetString("DataManager_ViewWithRequiredParametersNotAddedTitle", resourceCulture);
            }
        }
        internal static string DataMarkingSelectionMarkingIssues {
            get {
                return ResourceManager.GetString("DataMarkingSelectionMarkingIssues", resourceCulture);
            }
        }
        internal static string DataMarkingSelectionMarkingIssuesDescription {
            get {
                return ResourceManager.GetString("DataMarkingSelectionMarkingIssuesDescription", resourceCulture);
            }
        }
        internal static string DataMarkingSelectionMarkingIssuesSummary {
            get {
                return ResourceManager.GetString("DataMarkingSelectionMarkingIssuesSummary", resourceCulture);
            }
        }
        internal static string DataOnDemand_DataTablePropertyWithoutTableReference {
            get {
                return ResourceManager.GetString("DataOnDemand_DataTablePropertyWithoutTableReference", resourceCulture);
            }
        }
        internal static string DataOnDemand_FilteringCannotBeApplied {
            get {
                return ResourceManager.GetString("DataOnDemand_FilteringCannotBeApplied", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterCouldNotBeParsedCorrectly {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterCouldNotBeParsedCorrectly", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterCouldNotBeTypeChecked {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterCouldNotBeTypeChecked", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterCouldNotFindMarkingOrFiltering {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterCouldNotFindMarkingOrFiltering", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterCouldNotFindProperty {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterCouldNotFindProperty", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterEmptyExpressionPossiblyDueToColumnSearch {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterEmptyExpressionPossiblyDueToColumnSearch", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterExpectedOneExpression {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterExpectedOneExpression", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterExpectedSingleValueButGotMultiple {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterExpectedSingleValueButGotMultiple", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterHasReferencesToMultipleTables {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterHasReferencesToMultipleTables", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterInvalidExpression {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterInvalidExpression", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterNoSuchColumn {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterNoSuchColumn", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterNoSuchProperty {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterNoSuchProperty", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterNoSuchTable {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterNoSuchTable", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterReturnedAnInvalidDataType {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterReturnedAnInvalidDataType", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterRowCountLimitExceeded {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterRowCountLimitExceeded", resourceCulture);
            }
        }
        internal static string DataOnDemand_ParameterTooManyTables {
            get {
                return ResourceManager.GetString("DataOnDemand_ParameterTooManyTables", resourceCulture);
            }
        }
        internal static string DataOnDemand_RangeMinMultipleValues {
            get {
                return ResourceManager.GetString("DataOnDemand_RangeMinMultipleValues", resourceCulture);
            }
        }
        internal static string DataOnDemand_Unknown {
            get {
                return ResourceManager.GetString("DataOnDemand_Unknown", resourceCulture);
            }
        }
        internal static string DataOnDemandCouldNotFindColumn {
            get {
                return ResourceManager.GetString("DataOnDemandCouldNotFindColumn", resourceCulture);
            }
        }
        internal static string DataOnDemandCouldNotFindNamedParameter {
            get {
                return ResourceManager.GetString("DataOnDemandCouldNotFindNamedParameter", resourceCulture);
            }
        }
        internal static string DataOnDemandCouldNotFindProcedure {
            get {
                return ResourceManager.GetString("DataOnDemandCouldNotFindProcedure", resourceCulture);
            }
        }
        internal static string DataOnDemandCyclicDependency {
            get {
                return ResourceManager.GetString("DataOnDemandCyclicDependency", resourceCulture);
            }
        }
        internal static string DataOnDemandFailedToEdit {
            get {
                return ResourceManager.GetString("DataOnDemandFailedToEdit", resourceCulture);
            }
        }
        internal static string DataOnDemandFailedToLoadData {
            get {
                return ResourceManager.GetString("DataOnDemandFailedToLoadData", resourceCulture);
            }
        }
        internal static string DataOnDemandFailedToLoadDataForTable {
            get {
                return ResourceManager.GetString("DataOnDemandFailedToLoadDataForTable", resourceCulture);
            }
        }
        internal static string DataOnDemandFetchingData {
            get {
                return ResourceManager.GetString("DataOnDemandFetchingData", resourceCulture);
            }
        }
        internal static string DataOnDemandFetchingDataForTable {
            get {
                return ResourceManager.GetString("DataOnDemandFetchingDataForTable", resourceCulture);
            }
        }
        internal static string DataOnDemandNamedParameterMultipleValues {
            get {
                return ResourceManager.GetString("DataOnDemandNamedParameterMultipleValues", resourceCulture);
            }
        }
        internal static string DataOnDemandNoParametersMessage {
            get {
                return ResourceManager.GetString("DataOnDemandNoParametersMessage", resourceCulture);
            }
        }
        internal static string DataOnDemandNoParametersWithPromptsMessage {
            get {
                return ResourceManager.GetString("DataOnDemandNoParametersWithPromptsMessage", resourceCulture);
            }
        }
        internal static string DataOnDemandNotDefined {
            get {
                return ResourceManager.GetString("DataOnDemandNotDefined", resourceCulture);
            }
        }
        internal static string DataOnDemandNotLoadedTitle {
            get {
                return ResourceManager.GetString("DataOnDemandNotLoadedTitle", resourceCulture);
            }
        }
        internal static string DataOnDemandRequiredParameterNotDefined {
            get {
                return ResourceManager.GetString("DataOnDemandRequiredParameterNotDefined", resourceCulture);
            }
        }
        internal static string DataOnDemandSwitchingToManualUpdate {
            get {
                return ResourceManager.GetString("DataOnDemandSwitchingToManualUpdate", resourceCulture);
            }
        }
        internal static string DataOnDemandSwitchingToManualUpdateForTable {
            get {
                return ResourceManager.GetString("DataOnDemandSwitchingToManualUpdateForTable", resourceCulture);
            }
        }
        internal static string DataOnDemandWhereQueryParametersBuilder_TooLargeWhereClause {
            get {
                return ResourceManager.GetString("DataOnDemandWhereQueryParametersBuilder_TooLargeWhereClause", resourceCulture);
            }
        }
        internal static string DataOverview_ScheduledUpdatesReloadForEachUser_Description {
            get {
                return ResourceManager.GetString("DataOverview_ScheduledUpdatesReloadForEachUser_Description", resourceCulture);
            }
        }
        internal static string DataOverview_ScheduledUpdatesReloadForEachUser_DescriptionWithHref {
            get {
                return ResourceManager.GetString("DataOverview_ScheduledUpdatesReloadForEachUser_DescriptionWithHref", resourceCulture);
            }
        }
        internal static string DataProperties_BinaryValueDisplay {
            get {
                return ResourceManager.GetString("DataProperties_BinaryValueDisplay", resourceCulture);
            }
        }
        internal static string DataPropertyRegistry_CannotSetCalculatedProperty {
            get {
                return ResourceManager.GetString("DataPropertyRegistry_CannotSetCalculatedProperty", resourceCulture);
            }
        }
        internal static string DataPropertyRegistry_NonExistingProperty {
            get {
                return ResourceManager.GetString("DataPropertyRegistry_NonExistingProperty", resourceCulture);
            }
        }
        internal static string DataPropertyRegistry_NotAllowedToAddColumnPropertyWithReservedName {
            get {
                return ResourceManager.GetString("DataPropertyRegistry_NotAllowedToAddColumnPropertyWithReservedName", resourceCulture);
            }
        }
        internal static string DataPropertyRegistry_NotAllowedToAddDocumentPropertyWithReservedName {
            get {
                return ResourceManager.GetString("DataPropertyRegistry_NotAllowedToAddDocumentPropertyWithReservedName", resourceCulture);
            }
        }
        internal static string DataPropertyRegistry_NotAllowedToAddTablePropertyWithReservedName {
            get {
                return ResourceManager.GetString("DataPropertyRegistry_NotAllowedToAddTablePropertyWithReservedName", resourceCulture);
            }
        }
        internal static string DataPropertyRegistry_ValueTypeMismatch {
            get {
                return ResourceManager.GetString("DataPropertyRegistry_ValueTypeMismatch", resourceCulture);
            }
        }
        internal static string DataRecommendationsAddRowsNewColumnName {
            get {
                return ResourceManager.GetString("DataRecommendationsAddRowsNewColumnName", resourceCulture);
            }
        }
        internal static string DataSource_NewConnectionSuggestedNameFormat {
            get {
                return ResourceManager.GetString("DataSource_NewConnectionSuggestedNameFormat", resourceCulture);
            }
        }
        internal static string DataSource_UnknownSourceDisplayName {
            get {
                return ResourceManager.GetString("DataSource_UnknownSourceDisplayName", resourceCulture);
            }
        }
        internal static string DataSourceCouldNotBeReloaded {
            get {
                return ResourceManager.GetString("DataSourceCouldNotBeReloaded", resourceCulture);
            }
        }
        internal static string DataSourceInput_DefaultName {
            get {
                return ResourceManager.GetString("DataSourceInput_DefaultName", resourceCulture);
            }
        }
        internal static string DataSourceLibraryAccessDetails {
            get {
                return ResourceManager.GetString("DataSourceLibraryAccessDetails", resourceCulture);
            }
        }
        internal static string DataSourceLibraryAccessSummary {
            get {
                return ResourceManager.GetString("DataSourceLibraryAccessSummary", resourceCulture);
            }
        }
        internal static string DataSourceLibraryAccessTitle {
            get {
                return ResourceManager.GetString("DataSourceLibraryAccessTitle", resourceCulture);
            }
        }
        internal static string DataSourceMismatchDetails {
            get {
                return ResourceManager.GetString("DataSourceMismatchDetails", resourceCulture);
            }
        }
        internal static string DataSourceMismatchSummary {
            get {
                return ResourceManager.GetString("DataSourceMismatchSummary", resourceCulture);
            }
        }
        internal static string DataSourceMismatchTitle {
            get {
                return ResourceManager.GetString("DataSourceMismatchTitle", resourceCulture);
            }
        }
        internal static string DataSourceStateEmbedded {
            get {
                return ResourceManager.GetString("DataSourceStateEmbedded", resourceCulture);
            }
        }
        internal static string DataSourceStateLabel {
            get {
                return ResourceManager.GetString("DataSourceStateLabel", resourceCulture);
            }
        }
        internal static string DataSourceStateShared {
            get {
                return ResourceManager.GetString("DataSourceStateShared", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_DetailsAuthor {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_DetailsAuthor", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_DetailsConnectionUrl {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_DetailsConnectionUrl", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_DetailsCreateTime {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_DetailsCreateTime", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_DetailsError {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_DetailsError", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_DetailsLastModifiedBy {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_DetailsLastModifiedBy", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_DetailsLastModifiedTime {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_DetailsLastModifiedTime", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_DetailsLvUrl {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_DetailsLvUrl", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_DetailsStatus {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_DetailsStatus", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_DisplayName {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_DisplayName", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_EmptyDetailsMessage {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_EmptyDetailsMessage", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_EmptyLibraryDescription {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_EmptyLibraryDescription", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_HelpLinkText {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_HelpLinkText", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_ItemTypeDisplayName {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_ItemTypeDisplayName", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_OpenItemDescriptionFormat {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_OpenItemDescriptionFormat", resourceCulture);
            }
        }
        internal static string DataStreamsLibrary_UnavailableStreamError {
            get {
                return ResourceManager.GetString("DataStreamsLibrary_UnavailableStreamError", resourceCulture);
            }
        }
        internal static string DataStreamsService_CommunicationErrorDescription {
            get {
                return ResourceManager.GetString("DataStreamsService_CommunicationErrorDescription", resourceCulture);
            }
        }
        internal static string DataStreamsService_CommunicationErrorTitle {
            get {
                return ResourceManager.GetString("DataStreamsService_CommunicationErrorTitle", resourceCulture);
            }
        }
        internal static string DataTable_ColumnsRemovedMessage {
            get {
                return ResourceManager.GetString("DataTable_ColumnsRemovedMessage", resourceCulture);
            }
        }
        internal static string DataTableCircularReferenceCausesEmbedWarning {
            get {
                return ResourceManager.GetString("DataTableCircularReferenceCausesEmbedWarning", resourceCulture);
            }
        }
        internal static string DataTableCircularReferenceCausesManualRefreshWarning {
            get {
                return ResourceManager.GetString("DataTableCircularReferenceCausesManualRefreshWarning", resourceCulture);
            }
        }
        internal static string DataTableCouldNotBeReloaded {
            get {
                return ResourceManager.GetString("DataTableCouldNotBeReloaded", resourceCulture);
            }
        }
        internal static string DataTableHistory_ActiveFilteringScheme {
            get {
                return ResourceManager.GetString("DataTableHistory_ActiveFilteringScheme", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_AddColumns", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddColumns_NoColumnsAddedInformation {
            get {
                return ResourceManager.GetString("DataTableHistory_AddColumns_NoColumnsAddedInformation", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddedColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_AddedColumns", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddingRowsToTable {
            get {
                return ResourceManager.GetString("DataTableHistory_AddingRowsToTable", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddNewColumnsWhenReExecuting {
            get {
                return ResourceManager.GetString("DataTableHistory_AddNewColumnsWhenReExecuting", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddNewRowsWhenReExecuting {
            get {
                return ResourceManager.GetString("DataTableHistory_AddNewRowsWhenReExecuting", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddRelation {
            get {
                return ResourceManager.GetString("DataTableHistory_AddRelation", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddRows_AdditionalColumnsAdded {
            get {
                return ResourceManager.GetString("DataTableHistory_AddRows_AdditionalColumnsAdded", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddRows_ColumnShowingRowOrigin {
            get {
                return ResourceManager.GetString("DataTableHistory_AddRows_ColumnShowingRowOrigin", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddRows_ExistingRowsIdentifyingValue {
            get {
                return ResourceManager.GetString("DataTableHistory_AddRows_ExistingRowsIdentifyingValue", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddRows_NewRowsIdentifyingValue {
            get {
                return ResourceManager.GetString("DataTableHistory_AddRows_NewRowsIdentifyingValue", resourceCulture);
            }
        }
        internal static string DataTableHistory_AddTransformationDescription {
            get {
                return ResourceManager.GetString("DataTableHistory_AddTransformationDescription", resourceCulture);
            }
        }
        internal static string DataTableHistory_All {
            get {
                return ResourceManager.GetString("DataTableHistory_All", resourceCulture);
            }
        }
        internal static string DataTableHistory_AllowedDataTypes {
            get {
                return ResourceManager.GetString("DataTableHistory_AllowedDataTypes", resourceCulture);
            }
        }
        internal static string DataTableHistory_AllowExponent {
            get {
                return ResourceManager.GetString("DataTableHistory_AllowExponent", resourceCulture);
            }
        }
        internal static string DataTableHistory_AllValuesConvertedTo {
            get {
                return ResourceManager.GetString("DataTableHistory_AllValuesConvertedTo", resourceCulture);
            }
        }
        internal static string DataTableHistory_AnynomousInformationLink {
            get {
                return ResourceManager.GetString("DataTableHistory_AnynomousInformationLink", resourceCulture);
            }
        }
        internal static string DataTableHistory_Automatic {
            get {
                return ResourceManager.GetString("DataTableHistory_Automatic", resourceCulture);
            }
        }
        internal static string DataTableHistory_AutomaticButEmbedded {
            get {
                return ResourceManager.GetString("DataTableHistory_AutomaticButEmbedded", resourceCulture);
            }
        }
        internal static string DataTableHistory_AverageValue {
            get {
                return ResourceManager.GetString("DataTableHistory_AverageValue", resourceCulture);
            }
        }
        internal static string DataTableHistory_Caching {
            get {
                return ResourceManager.GetString("DataTableHistory_Caching", resourceCulture);
            }
        }
        internal static string DataTableHistory_CalcName {
            get {
                return ResourceManager.GetString("DataTableHistory_CalcName", resourceCulture);
            }
        }
        internal static string DataTableHistory_CalculatedColumns {
            get {
                return ResourceManager.GetString("DataTableHistory_CalculatedColumns", resourceCulture);
            }
        }
        internal static string DataTableHistory_ChangeDataTypeTo {
            get {
                return ResourceManager.GetString("DataTableHistory_ChangeDataTypeTo", resourceCulture);
            }
        }
        internal static string DataTableHistory_ChangeName_ColumnsToRename {
            get {
                return ResourceManager.GetString("DataTableHistory_ChangeName_ColumnsToRename", resourceCulture);
            }
        }
        internal static string DataTableHistory_Column {
            get {
                return ResourceManager.GetString("DataTableHistory_Column", resourceCulture);
            }
        }
        internal static string DataTableHistory_ColumnExpression {
            get {
                return ResourceManager.GetString("DataTableHistory_ColumnExpression", resourceCulture);
            }
        }
        internal static string DataTableHistory_ColumnName {
            get {
                return ResourceManager.GetString("DataTableHistory_ColumnName", resourceCulture);
            }
        }
        internal static string DataTableHistory_ColumnNameExpression {
            get {
                return ResourceManager.GetString("DataTableHistory_ColumnNameExpression", resourceCulture);
            }
        }
    }
}
