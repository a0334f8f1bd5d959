namespace Elteno.Dxp.Forms.Properties {
    
    
    internal partial class Resources {
        
        internal static string CubeVirtualJoinViewsDialog_Prompt {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_Prompt", resourceCulture);
            }
        }
        
        internal static string CubeVirtualJoinViewsDialog_SearchHierarchy_TypeToSearch {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialog_SearchHierarchy_TypeToSearch", resourceCulture);
            }
        }
        
        internal static string CubeVirtualJoinViewsDialogUndefinedRequiredParameter {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsDialogUndefinedRequiredParameter", resourceCulture);
            }
        }
        
        internal static string CubeVirtualJoinViewsValidationMessagePattern {
            get {
                return ResourceManager.GetString("CubeVirtualJoinViewsValidationMessagePattern", resourceCulture);
            }
        }
        
        internal static string CurrentlyUsedFiltering {
            get {
                return ResourceManager.GetString("CurrentlyUsedFiltering", resourceCulture);
            }
        }
        
        internal static string CurveFittingChangingUpdateMode {
            get {
                return ResourceManager.GetString("CurveFittingChangingUpdateMode", resourceCulture);
            }
        }
        
        internal static string CurveFittingUpdatingCurveFits {
            get {
                return ResourceManager.GetString("CurveFittingUpdatingCurveFits", resourceCulture);
            }
        }
        
        internal static string CurvePropertyAverageX {
            get {
                return ResourceManager.GetString("CurvePropertyAverageX", resourceCulture);
            }
        }
        
        internal static string CurvePropertyAverageY {
            get {
                return ResourceManager.GetString("CurvePropertyAverageY", resourceCulture);
            }
        }
        
        internal static string CurvesLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("CurvesLabelsFontSettingsName", resourceCulture);
            }
        }
        
        internal static string CurvesPropertyDialogTitle {
            get {
                return ResourceManager.GetString("CurvesPropertyDialogTitle", resourceCulture);
            }
        }
        
        internal static string CurvesPropertyFittingModeLine {
            get {
                return ResourceManager.GetString("CurvesPropertyFittingModeLine", resourceCulture);
            }
        }
        
        internal static string CurvesPropertyFittingModeShape {
            get {
                return ResourceManager.GetString("CurvesPropertyFittingModeShape", resourceCulture);
            }
        }
        
        internal static string CurvesPropertyPageDataTableDetailItemsExpressionErrorMessage {
            get {
                return ResourceManager.GetString("CurvesPropertyPageDataTableDetailItemsExpressionErrorMessage", resourceCulture);
            }
        }
        
        internal static string CurvesPropertyStraightLineTableX {
            get {
                return ResourceManager.GetString("CurvesPropertyStraightLineTableX", resourceCulture);
            }
        }
        
        internal static string CurvesPropertyStraightLineTableY {
            get {
                return ResourceManager.GetString("CurvesPropertyStraightLineTableY", resourceCulture);
            }
        }
        
        internal static string CurvesPropertyStraightLineX {
            get {
                return ResourceManager.GetString("CurvesPropertyStraightLineX", resourceCulture);
            }
        }
        
        internal static string CurvesPropertyStraightLineY {
            get {
                return ResourceManager.GetString("CurvesPropertyStraightLineY", resourceCulture);
            }
        }
        
        internal static string CustomDataFunctionIconTitle {
            get {
                return ResourceManager.GetString("CustomDataFunctionIconTitle", resourceCulture);
            }
        }
        
        internal static string CustomExpression {
            get {
                return ResourceManager.GetString("CustomExpression", resourceCulture);
            }
        }
        
        internal static string CustomExpression_CommentsNotViaAxisPopout {
            get {
                return ResourceManager.GetString("CustomExpression_CommentsNotViaAxisPopout", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap CustomExpression_icon {
            get {
                object obj = ResourceManager.GetObject("CustomExpression_icon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string CustomExpression_Invalid {
            get {
                return ResourceManager.GetString("CustomExpression_Invalid", resourceCulture);
            }
        }
        
        internal static string CustomExpression_MultipleNotSupported {
            get {
                return ResourceManager.GetString("CustomExpression_MultipleNotSupported", resourceCulture);
            }
        }
        
        internal static string CustomExpression_OnlyRowMethods {
            get {
                return ResourceManager.GetString("CustomExpression_OnlyRowMethods", resourceCulture);
            }
        }
        
        internal static string CustomQueryDialog_CustomQueriesNeedToBeTrustedInLibraryForWeb {
            get {
                return ResourceManager.GetString("CustomQueryDialog_CustomQueriesNeedToBeTrustedInLibraryForWeb", resourceCulture);
            }
        }
        
        internal static string CustomQueryDialog_CustomQueriesNotInWebOnCloud {
            get {
                return ResourceManager.GetString("CustomQueryDialog_CustomQueriesNotInWebOnCloud", resourceCulture);
            }
        }
        
        internal static string CustomQueryDialog_DeleteParameterQuestion {
            get {
                return ResourceManager.GetString("CustomQueryDialog_DeleteParameterQuestion", resourceCulture);
            }
        }
        
        internal static string CustomQueryDialog_DeleteResultColumnsMessage {
            get {
                return ResourceManager.GetString("CustomQueryDialog_DeleteResultColumnsMessage", resourceCulture);
            }
        }
        
        internal static string CustomQueryDialog_DeleteResultColumnsTitle {
            get {
                return ResourceManager.GetString("CustomQueryDialog_DeleteResultColumnsTitle", resourceCulture);
            }
        }
        
        internal static string CustomQueryDialog_ResultColumnsChangedQuestion {
            get {
                return ResourceManager.GetString("CustomQueryDialog_ResultColumnsChangedQuestion", resourceCulture);
            }
        }
        
        internal static string CustomSettingsControl_InvalidFormatString {
            get {
                return ResourceManager.GetString("CustomSettingsControl_InvalidFormatString", resourceCulture);
            }
        }
        
        internal static string CustomSortOrderDialog_Title {
            get {
                return ResourceManager.GetString("CustomSortOrderDialog_Title", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap Cut {
            get {
                object obj = ResourceManager.GetObject("Cut", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string DataAccessSourceEmbeddedMode {
            get {
                return ResourceManager.GetString("DataAccessSourceEmbeddedMode", resourceCulture);
            }
        }
        
        internal static string DataAccessSourceLinkedMode {
            get {
                return ResourceManager.GetString("DataAccessSourceLinkedMode", resourceCulture);
            }
        }
        
        internal static string DataAccessSourceLogin {
            get {
                return ResourceManager.GetString("DataAccessSourceLogin", resourceCulture);
            }
        }
        
        internal static string DataAdapterLoginErrorCaption {
            get {
                return ResourceManager.GetString("DataAdapterLoginErrorCaption", resourceCulture);
            }
        }
        
        internal static string DataAdapterLoginErrorMessage {
            get {
                return ResourceManager.GetString("DataAdapterLoginErrorMessage", resourceCulture);
            }
        }
        
        internal static string DataAdapterPropertiesDialog_CacheSettings_DisableCaching {
            get {
                return ResourceManager.GetString("DataAdapterPropertiesDialog_CacheSettings_DisableCaching", resourceCulture);
            }
        }
        
        internal static string DataAdapterPropertiesDialog_CacheSettings_RegularUpdates {
            get {
                return ResourceManager.GetString("DataAdapterPropertiesDialog_CacheSettings_RegularUpdates", resourceCulture);
            }
        }
        
        internal static string DataAdapterPropertiesDialog_CacheSettingsTabPageTitle {
            get {
                return ResourceManager.GetString("DataAdapterPropertiesDialog_CacheSettingsTabPageTitle", resourceCulture);
            }
        }
        
        internal static string DataAdapterPropertiesDialog_DataTableEmbeddedText {
            get {
                return ResourceManager.GetString("DataAdapterPropertiesDialog_DataTableEmbeddedText", resourceCulture);
            }
        }
        
        internal static string DataAdapterPropertiesDialog_SynchronizingDescription {
            get {
                return ResourceManager.GetString("DataAdapterPropertiesDialog_SynchronizingDescription", resourceCulture);
            }
        }
        
        internal static string DataAdapterPropertiesDialog_SynchronizingTitle {
            get {
                return ResourceManager.GetString("DataAdapterPropertiesDialog_SynchronizingTitle", resourceCulture);
            }
        }
        
        internal static string Database_EmptyConnectionString {
            get {
                return ResourceManager.GetString("Database_EmptyConnectionString", resourceCulture);
            }
        }
        
        internal static string Database_OdbcFileFilter {
            get {
                return ResourceManager.GetString("Database_OdbcFileFilter", resourceCulture);
            }
        }
        
        internal static string DatabaseImport_NoConnectionDefined {
            get {
                return ResourceManager.GetString("DatabaseImport_NoConnectionDefined", resourceCulture);
            }
        }
        
        internal static string DataBeforeHeaders {
            get {
                return ResourceManager.GetString("DataBeforeHeaders", resourceCulture);
            }
        }
        
        internal static string DataColumnProperty_DataType {
            get {
                return ResourceManager.GetString("DataColumnProperty_DataType", resourceCulture);
            }
        }
        
        internal static string DataColumnProperty_Name {
            get {
                return ResourceManager.GetString("DataColumnProperty_Name", resourceCulture);
            }
        }
        
        internal static string DataConnectionAccessError {
            get {
                return ResourceManager.GetString("DataConnectionAccessError", resourceCulture);
            }
        }
        
        internal static string DataConnectionEmbeddedMode {
            get {
                return ResourceManager.GetString("DataConnectionEmbeddedMode", resourceCulture);
            }
        }
        
        internal static string DataConnectionLinkedMode {
            get {
                return ResourceManager.GetString("DataConnectionLinkedMode", resourceCulture);
            }
        }
        
        internal static string DataConnectionNameMustBeUnique {
            get {
                return ResourceManager.GetString("DataConnectionNameMustBeUnique", resourceCulture);
            }
        }
        
        internal static string DataConnectionNameSuggestion {
            get {
                return ResourceManager.GetString("DataConnectionNameSuggestion", resourceCulture);
            }
        }
        
        internal static string DataConnectionOfflineOutOfDate {
            get {
                return ResourceManager.GetString("DataConnectionOfflineOutOfDate", resourceCulture);
            }
        }
        
        internal static string DataConnectionSettingsPromptRefreshSchema {
            get {
                return ResourceManager.GetString("DataConnectionSettingsPromptRefreshSchema", resourceCulture);
            }
        }
        
        internal static string DataConnectionStateLocal {
            get {
                return ResourceManager.GetString("DataConnectionStateLocal", resourceCulture);
            }
        }
        
        internal static string DataConnectionStateSharedInLibrary {
            get {
                return ResourceManager.GetString("DataConnectionStateSharedInLibrary", resourceCulture);
            }
        }
        
        internal static string DataContextMenuItem {
            get {
                return ResourceManager.GetString("DataContextMenuItem", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap DataFunction {
            get {
                object obj = ResourceManager.GetObject("DataFunction", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string DataFunctionActiveFilteringItem {
            get {
                return ResourceManager.GetString("DataFunctionActiveFilteringItem", resourceCulture);
            }
        }
        
        internal static string DataFunctionCopyDisplayNameAppendText {
            get {
                return ResourceManager.GetString("DataFunctionCopyDisplayNameAppendText", resourceCulture);
            }
        }
        
        internal static string DataFunctionCopyDisplayNamePrependText {
            get {
                return ResourceManager.GetString("DataFunctionCopyDisplayNamePrependText", resourceCulture);
            }
        }
        
        internal static string DataFunctionCopyDisplayNameSpec {
            get {
                return ResourceManager.GetString("DataFunctionCopyDisplayNameSpec", resourceCulture);
            }
        }
        
        internal static string DataFunctionCredentials_IncorrectPassword {
            get {
                return ResourceManager.GetString("DataFunctionCredentials_IncorrectPassword", resourceCulture);
            }
        }
        
        internal static string DataFunctionDefinitionWarningEmbedConfirmSaveToLibrary {
            get {
                return ResourceManager.GetString("DataFunctionDefinitionWarningEmbedConfirmSaveToLibrary", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionErrorControl_EditColumnPropertiesButtonText {
            get {
                return ResourceManager.GetString("DataFunctionExecutionErrorControl_EditColumnPropertiesButtonText", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionErrorControl_EditVisualizationPropertiesButtonText {
            get {
                return ResourceManager.GetString("DataFunctionExecutionErrorControl_EditVisualizationPropertiesButtonText", resourceCulture);
            }
        }
        
        internal static string DataFunctionExecutionErrorControl_InlinedDaldatroScriptOccursIn {
            get {
                return ResourceManager.GetString("DataFunctionExecutionErrorControl_InlinedDaldatroScriptOccursIn", resourceCulture);
            }
        }
        
        internal static string DataFunctionFilterByNoFilterSelected {
            get {
                return ResourceManager.GetString("DataFunctionFilterByNoFilterSelected", resourceCulture);
            }
        }
        
        internal static string DataFunctionInputParameterCurrencyDataTypeWarning {
            get {
                return ResourceManager.GetString("DataFunctionInputParameterCurrencyDataTypeWarning", resourceCulture);
            }
        }
        
        internal static string DataFunctionInputParameterCurrencyDataTypeWarningCaption {
            get {
                return ResourceManager.GetString("DataFunctionInputParameterCurrencyDataTypeWarningCaption", resourceCulture);
            }
        }
        
        internal static string DataFunctionLacksOutput {
            get {
                return ResourceManager.GetString("DataFunctionLacksOutput", resourceCulture);
            }
        }
        
        internal static string DataFunctionLibraryPathEmbeddedText {
            get {
                return ResourceManager.GetString("DataFunctionLibraryPathEmbeddedText", resourceCulture);
            }
        }
        
        internal static string DataFunctionLibraryPathNotFoundText {
            get {
                return ResourceManager.GetString("DataFunctionLibraryPathNotFoundText", resourceCulture);
            }
        }
        
        internal static string DataFunctionNoRegisteredViewCaption {
            get {
                return ResourceManager.GetString("DataFunctionNoRegisteredViewCaption", resourceCulture);
            }
        }
        
        internal static string DataFunctionNoRegisteredViewDescription {
            get {
                return ResourceManager.GetString("DataFunctionNoRegisteredViewDescription", resourceCulture);
            }
        }
        
        internal static string DataFunctionOpenFileTypeFilterDisplayName {
            get {
                return ResourceManager.GetString("DataFunctionOpenFileTypeFilterDisplayName", resourceCulture);
            }
        }
        
        internal static string DataFunctionReplaceDataTableConfirmation {
            get {
                return ResourceManager.GetString("DataFunctionReplaceDataTableConfirmation", resourceCulture);
            }
        }
        
        internal static string DataFunctionRunLocationDefaultText {
            get {
                return ResourceManager.GetString("DataFunctionRunLocationDefaultText", resourceCulture);
            }
        }
        
        internal static string DataFunctionRunLocationForceLocalText {
            get {
                return ResourceManager.GetString("DataFunctionRunLocationForceLocalText", resourceCulture);
            }
        }
        
        internal static string DataFunctionRunLocationForceServerText {
            get {
                return ResourceManager.GetString("DataFunctionRunLocationForceServerText", resourceCulture);
            }
        }
        
        internal static string DataFunctions_NoTypesRegistered {
            get {
                return ResourceManager.GetString("DataFunctions_NoTypesRegistered", resourceCulture);
            }
        }
        
        internal static string DataFunctions_ParametersNotReferedToInScriptQuestionYesNo {
            get {
                return ResourceManager.GetString("DataFunctions_ParametersNotReferedToInScriptQuestionYesNo", resourceCulture);
            }
        }
        
        internal static string DataFunctionSaveFileTypeFilterDisplayName {
            get {
                return ResourceManager.GetString("DataFunctionSaveFileTypeFilterDisplayName", resourceCulture);
            }
        }
        
        internal static string DataFunctionScriptWrapper_MessageForReviewOfCustomDataFunction {
            get {
                return ResourceManager.GetString("DataFunctionScriptWrapper_MessageForReviewOfCustomDataFunction", resourceCulture);
            }
        }
        
        internal static string DataFunctionsLibraryDialogTitle {
            get {
                return ResourceManager.GetString("DataFunctionsLibraryDialogTitle", resourceCulture);
            }
        }
        
        internal static string DataFunctionsPreferencesName {
            get {
                return ResourceManager.GetString("DataFunctionsPreferencesName", resourceCulture);
            }
        }
        
        internal static string DataImport_SaveCredentialsNotificationToolTip {
            get {
                return ResourceManager.GetString("DataImport_SaveCredentialsNotificationToolTip", resourceCulture);
            }
        }
        
        internal static string DataImportCaption {
            get {
                return ResourceManager.GetString("DataImportCaption", resourceCulture);
            }
        }
        
        internal static string DataIsLimited {
            get {
                return ResourceManager.GetString("DataIsLimited", resourceCulture);
            }
        }
        
        internal static string DataIsNotLimited {
            get {
                return ResourceManager.GetString("DataIsNotLimited", resourceCulture);
            }
        }
        
        internal static string DataLimitingControl_WhenClauseCustomRangeToolTip {
            get {
                return ResourceManager.GetString("DataLimitingControl_WhenClauseCustomRangeToolTip", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap DataPanel {
            get {
                object obj = ResourceManager.GetObject("DataPanel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string DataPanel_ContextMenu_Category {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Category", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Clear {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Clear", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Copy {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Copy", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_CreateFilter {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_CreateFilter", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Cut {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Cut", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Delete {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Delete", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Geocoding {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Geocoding", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Include_In_Recommendations {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Include_In_Recommendations", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Include_In_Recommendations_Default {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Include_In_Recommendations_Default", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Include_In_Recommendations_Default_Multi {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Include_In_Recommendations_Default_Multi", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Include_In_Recommendations_No {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Include_In_Recommendations_No", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Include_In_Recommendations_Yes {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Include_In_Recommendations_Yes", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Paste {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Paste", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_Rename {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_Rename", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_SetDefaultTable {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_SetDefaultTable", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_SortOrder {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_SortOrder", resourceCulture);
            }
        }
        
        internal static string DataPanel_ContextMenu_TableProperties {
            get {
                return ResourceManager.GetString("DataPanel_ContextMenu_TableProperties", resourceCulture);
            }
        }
        
        internal static string DataPanelWebViewController_AddCategoryMenuItemsReset {
            get {
                return ResourceManager.GetString("DataPanelWebViewController_AddCategoryMenuItemsReset", resourceCulture);
            }
        }
        
        internal static string DataProperties_DeleteCaption {
            get {
                return ResourceManager.GetString("DataProperties_DeleteCaption", resourceCulture);
            }
        }
        
        internal static string DataProperties_UnableToParse {
            get {
                return ResourceManager.GetString("DataProperties_UnableToParse", resourceCulture);
            }
        }
        
        internal static string DataPropertiesControl_PropertiesChanged_Error {
            get {
                return ResourceManager.GetString("DataPropertiesControl_PropertiesChanged_Error", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_BinningCreated {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_BinningCreated", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_ChangeTableWarning {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_ChangeTableWarning", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_ColumnInfoLabel {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_ColumnInfoLabel", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_CustomSortOrderTooManyValues {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_CustomSortOrderTooManyValues", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_DeleteColumnsWarning {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_DeleteColumnsWarning", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_FreezeColumnInLinkedTableWarning {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_FreezeColumnInLinkedTableWarning", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_HierarchyDisplayName {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_HierarchyDisplayName", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_HierarchyInfoLabel {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_HierarchyInfoLabel", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_MarkedCreated {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_MarkedCreated", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_NcfeCreated {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_NcfeCreated", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_ResultColumn {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_ResultColumn", resourceCulture);
            }
        }
        
        internal static string DataPropertiesDialog_TagPanelCreated {
            get {
                return ResourceManager.GetString("DataPropertiesDialog_TagPanelCreated", resourceCulture);
            }
        }
        
        internal static string DataPropertyDialogTitle {
            get {
                return ResourceManager.GetString("DataPropertyDialogTitle", resourceCulture);
            }
        }
        
        internal static string DataRelationshipsEmptyCalculationNameNotAllowed {
            get {
                return ResourceManager.GetString("DataRelationshipsEmptyCalculationNameNotAllowed", resourceCulture);
            }
        }
        
        internal static string DataRelationshipsLenghtRestricted {
            get {
                return ResourceManager.GetString("DataRelationshipsLenghtRestricted", resourceCulture);
            }
        }
        
        internal static string DataRelationshipsName {
            get {
                return ResourceManager.GetString("DataRelationshipsName", resourceCulture);
            }
        }
        
        internal static string DataRowCaption {
            get {
                return ResourceManager.GetString("DataRowCaption", resourceCulture);
            }
        }
        
        internal static string DataSelectionNamingNameIsEmpty {
            get {
                return ResourceManager.GetString("DataSelectionNamingNameIsEmpty", resourceCulture);
            }
        }
        
        internal static string DataSelectionNamingNameNotUnique {
            get {
                return ResourceManager.GetString("DataSelectionNamingNameNotUnique", resourceCulture);
            }
        }
        
        internal static string DataSourceAccessError {
            get {
                return ResourceManager.GetString("DataSourceAccessError", resourceCulture);
            }
        }
        
        internal static string DataSourceCatalogDisplayName {
            get {
                return ResourceManager.GetString("DataSourceCatalogDisplayName", resourceCulture);
            }
        }
        
        internal static string DataSourceColumnDisplayName {
            get {
                return ResourceManager.GetString("DataSourceColumnDisplayName", resourceCulture);
            }
        }
        
        internal static string DataSourceConnectionPoolWarning {
            get {
                return ResourceManager.GetString("DataSourceConnectionPoolWarning", resourceCulture);
            }
        }
        
        internal static string DataSourceConnectorTypeMismatch {
            get {
                return ResourceManager.GetString("DataSourceConnectorTypeMismatch", resourceCulture);
            }
        }
        
        internal static string DataSourceConnectorTypeMismatchDialogTitle {
            get {
                return ResourceManager.GetString("DataSourceConnectorTypeMismatchDialogTitle", resourceCulture);
            }
        }
        
        internal static string DataSourceCredentials_Error {
            get {
                return ResourceManager.GetString("DataSourceCredentials_Error", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap DataSourceEdit {
            get {
                object obj = ResourceManager.GetObject("DataSourceEdit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string DataSourceElementDisplayName {
            get {
                return ResourceManager.GetString("DataSourceElementDisplayName", resourceCulture);
            }
        }
        
        internal static string DataSourceInDataConnectionConnectorTypeMismatch {
            get {
                return ResourceManager.GetString("DataSourceInDataConnectionConnectorTypeMismatch", resourceCulture);
            }
        }
        
        internal static string DataSourceInDataConnectionConnectorTypeMismatchDialogTitle {
            get {
                return ResourceManager.GetString("DataSourceInDataConnectionConnectorTypeMismatchDialogTitle", resourceCulture);
            }
        }
        
        internal static string DataSourceInDataConnectionMissingInLibrary {
            get {
                return ResourceManager.GetString("DataSourceInDataConnectionMissingInLibrary", resourceCulture);
            }
        }
        
        internal static string DataSourceInDataConnectionMissingInLibraryDialogTitle {
            get {
                return ResourceManager.GetString("DataSourceInDataConnectionMissingInLibraryDialogTitle", resourceCulture);
            }
        }
        
        internal static string DataSourceOfflineOutOfDate {
            get {
                return ResourceManager.GetString("DataSourceOfflineOutOfDate", resourceCulture);
            }
        }
        
        internal static string DataSourceProcedureColumnDisplayName {
            get {
                return ResourceManager.GetString("DataSourceProcedureColumnDisplayName", resourceCulture);
            }
        }
        
        internal static string DataSourceProcedureDisplayName {
            get {
                return ResourceManager.GetString("DataSourceProcedureDisplayName", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap DataSourceRename {
            get {
                object obj = ResourceManager.GetObject("DataSourceRename", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string DataSourceSchemaDisplayName {
            get {
                return ResourceManager.GetString("DataSourceSchemaDisplayName", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap DataSourcesSmall {
            get {
                object obj = ResourceManager.GetObject("DataSourcesSmall", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string DataSourceTableAliasDisplayName {
            get {
                return ResourceManager.GetString("DataSourceTableAliasDisplayName", resourceCulture);
            }
        }
        
        internal static string DataSourceTableDisplayName {
            get {
                return ResourceManager.GetString("DataSourceTableDisplayName", resourceCulture);
            }
        }
        
        internal static string DataSourceTypeMismatch {
            get {
                return ResourceManager.GetString("DataSourceTypeMismatch", resourceCulture);
            }
        }
        
        internal static string DataTablePropertiesDialog_MultiSelectDescription {
            get {
                return ResourceManager.GetString("DataTablePropertiesDialog_MultiSelectDescription", resourceCulture);
            }
        }
        
        internal static string DataTablePropertiesNoKeyColumnsDefined {
            get {
                return ResourceManager.GetString("DataTablePropertiesNoKeyColumnsDefined", resourceCulture);
            }
        }
        
        internal static string DataTablePropertiesNotSupported {
            get {
                return ResourceManager.GetString("DataTablePropertiesNotSupported", resourceCulture);
            }
        }
        
        internal static string DataTablePropertiesTypeAggregated {
            get {
                return ResourceManager.GetString("DataTablePropertiesTypeAggregated", resourceCulture);
            }
        }
        
        internal static string DataTablePropertiesTypeCalculated {
            get {
                return ResourceManager.GetString("DataTablePropertiesTypeCalculated", resourceCulture);
            }
        }
        
        internal static string DataTablePropertiesTypeExternal {
            get {
                return ResourceManager.GetString("DataTablePropertiesTypeExternal", resourceCulture);
            }
        }
        
        internal static string DataTablePropertiesTypeExternalFormat {
            get {
                return ResourceManager.GetString("DataTablePropertiesTypeExternalFormat", resourceCulture);
            }
        }
        
        internal static string DataTablePropertiesTypeImported {
            get {
                return ResourceManager.GetString("DataTablePropertiesTypeImported", resourceCulture);
            }
        }
        
        internal static string DataTablePropertiesTypeStreaming {
            get {
                return ResourceManager.GetString("DataTablePropertiesTypeStreaming", resourceCulture);
            }
        }
        
        internal static string DataTablePropertiesTypeStreamingFormat {
            get {
                return ResourceManager.GetString("DataTablePropertiesTypeStreamingFormat", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap DataTableTrayIcon {
            get {
                object obj = ResourceManager.GetObject("DataTableTrayIcon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string DataTypeColumn {
            get {
                return ResourceManager.GetString("DataTypeColumn", resourceCulture);
            }
        }
        
        internal static string DefaultDataFunctionIconTitle {
            get {
                return ResourceManager.GetString("DefaultDataFunctionIconTitle", resourceCulture);
            }
        }
        
        internal static string DefaultExternalTypeName {
            get {
                return ResourceManager.GetString("DefaultExternalTypeName", resourceCulture);
            }
        }
        
        internal static string DefaultItemInList {
            get {
                return ResourceManager.GetString("DefaultItemInList", resourceCulture);
            }
        }
        
        internal static string DefaultJoinDataSource {
            get {
                return ResourceManager.GetString("DefaultJoinDataSource", resourceCulture);
            }
        }
        
        internal static string DefaultJoinTwoColumnsOnly {
            get {
                return ResourceManager.GetString("DefaultJoinTwoColumnsOnly", resourceCulture);
            }
        }
    }
}
