namespace Elteno.Dxp.Forms.Properties {
    internal partial class Resources {
        
        internal static string DefaultRendererDialogTitleAdd {
            get {
                return ResourceManager.GetString("DefaultRendererDialogTitleAdd", resourceCulture);
            }
        }
        
        internal static string DefaultRendererDialogTitleEdit {
            get {
                return ResourceManager.GetString("DefaultRendererDialogTitleEdit", resourceCulture);
            }
        }
        
        internal static string DefaultRendererDuplicateContentType {
            get {
                return ResourceManager.GetString("DefaultRendererDuplicateContentType", resourceCulture);
            }
        }
        
        internal static string DefaultRendererInvalidContentTypeError {
            get {
                return ResourceManager.GetString("DefaultRendererInvalidContentTypeError", resourceCulture);
            }
        }
        
        internal static string DefinePromptingDialog_Instruction {
            get {
                return ResourceManager.GetString("DefinePromptingDialog_Instruction", resourceCulture);
            }
        }
        
        internal static string DefineSchemaDialog_ColumnNameHeader {
            get {
                return ResourceManager.GetString("DefineSchemaDialog_ColumnNameHeader", resourceCulture);
            }
        }
        
        internal static string DefineSchemaDialog_DataTypeHeader {
            get {
                return ResourceManager.GetString("DefineSchemaDialog_DataTypeHeader", resourceCulture);
            }
        }
        
        internal static string DefineSchemaDialog_LinkTextCancel {
            get {
                return ResourceManager.GetString("DefineSchemaDialog_LinkTextCancel", resourceCulture);
            }
        }
        
        internal static string DefineSchemaDialog_LinkTextDetails {
            get {
                return ResourceManager.GetString("DefineSchemaDialog_LinkTextDetails", resourceCulture);
            }
        }
        
        internal static string DefineSchemaDialog_StatusAutomatic {
            get {
                return ResourceManager.GetString("DefineSchemaDialog_StatusAutomatic", resourceCulture);
            }
        }
        
        internal static string DefineSchemaDialog_StatusFailed {
            get {
                return ResourceManager.GetString("DefineSchemaDialog_StatusFailed", resourceCulture);
            }
        }
        
        internal static string DefineSchemaDialog_StatusHeader {
            get {
                return ResourceManager.GetString("DefineSchemaDialog_StatusHeader", resourceCulture);
            }
        }
        
        internal static string DefineSchemaDialog_StatusRunning {
            get {
                return ResourceManager.GetString("DefineSchemaDialog_StatusRunning", resourceCulture);
            }
        }
        
        internal static string DefineSchemaDialog_StatusUndefined {
            get {
                return ResourceManager.GetString("DefineSchemaDialog_StatusUndefined", resourceCulture);
            }
        }
        
        internal static string DefineSchemaDialog_StatusUserDefined {
            get {
                return ResourceManager.GetString("DefineSchemaDialog_StatusUserDefined", resourceCulture);
            }
        }
        
        internal static string DefineSchemaDialog_TableNameHeader {
            get {
                return ResourceManager.GetString("DefineSchemaDialog_TableNameHeader", resourceCulture);
            }
        }
        
        internal static string DeleteAllPages {
            get {
                return ResourceManager.GetString("DeleteAllPages", resourceCulture);
            }
        }
        
        internal static string DeleteAllPagesButThis {
            get {
                return ResourceManager.GetString("DeleteAllPagesButThis", resourceCulture);
            }
        }
        
        internal static string DeleteBookmark {
            get {
                return ResourceManager.GetString("DeleteBookmark", resourceCulture);
            }
        }
        
        internal static string DeleteBookmarkComponent {
            get {
                return ResourceManager.GetString("DeleteBookmarkComponent", resourceCulture);
            }
        }
        
        internal static string DeleteBookmarkComponentTitle {
            get {
                return ResourceManager.GetString("DeleteBookmarkComponentTitle", resourceCulture);
            }
        }
        
        internal static string DeleteBookmarkFolder {
            get {
                return ResourceManager.GetString("DeleteBookmarkFolder", resourceCulture);
            }
        }
        
        internal static string DeleteBookmarkFolderTitle {
            get {
                return ResourceManager.GetString("DeleteBookmarkFolderTitle", resourceCulture);
            }
        }
        
        internal static string DeleteBookmarkTitle {
            get {
                return ResourceManager.GetString("DeleteBookmarkTitle", resourceCulture);
            }
        }
        
        internal static string DeleteCollection {
            get {
                return ResourceManager.GetString("DeleteCollection", resourceCulture);
            }
        }
        
        internal static string DeleteColumnRelation {
            get {
                return ResourceManager.GetString("DeleteColumnRelation", resourceCulture);
            }
        }
        
        internal static string DeleteColumnRelationTitle {
            get {
                return ResourceManager.GetString("DeleteColumnRelationTitle", resourceCulture);
            }
        }
        
        internal static string DeleteDataAdapterConfirmation {
            get {
                return ResourceManager.GetString("DeleteDataAdapterConfirmation", resourceCulture);
            }
        }
        
        internal static string DeleteDataFunction {
            get {
                return ResourceManager.GetString("DeleteDataFunction", resourceCulture);
            }
        }
        
        internal static string DeleteDataFunctionTitle {
            get {
                return ResourceManager.GetString("DeleteDataFunctionTitle", resourceCulture);
            }
        }
        
        internal static string DeleteExpressionFunctionQuestion {
            get {
                return ResourceManager.GetString("DeleteExpressionFunctionQuestion", resourceCulture);
            }
        }
        
        internal static string DeleteGroupText {
            get {
                return ResourceManager.GetString("DeleteGroupText", resourceCulture);
            }
        }
        
        internal static string DeleteMultipleColumnMatches {
            get {
                return ResourceManager.GetString("DeleteMultipleColumnMatches", resourceCulture);
            }
        }
        
        internal static string DeleteMultipleColumnRelations {
            get {
                return ResourceManager.GetString("DeleteMultipleColumnRelations", resourceCulture);
            }
        }
        
        internal static string DeleteTag {
            get {
                return ResourceManager.GetString("DeleteTag", resourceCulture);
            }
        }
        
        internal static string DeletingColumnProgressDescription {
            get {
                return ResourceManager.GetString("DeletingColumnProgressDescription", resourceCulture);
            }
        }
        
        internal static string DeletingColumnProgressTitle {
            get {
                return ResourceManager.GetString("DeletingColumnProgressTitle", resourceCulture);
            }
        }
        
        internal static string DemoMapFilesDataSource_Text {
            get {
                return ResourceManager.GetString("DemoMapFilesDataSource_Text", resourceCulture);
            }
        }
        
        internal static string DendrogramPropertyDialogTitle {
            get {
                return ResourceManager.GetString("DendrogramPropertyDialogTitle", resourceCulture);
            }
        }
        
        internal static string DescriptionFontSettingsName {
            get {
                return ResourceManager.GetString("DescriptionFontSettingsName", resourceCulture);
            }
        }
        
        internal static string DetailsButtonText {
            get {
                return ResourceManager.GetString("DetailsButtonText", resourceCulture);
            }
        }
        
        internal static string DetailsOnDemandCopyContextMenuItem {
            get {
                return ResourceManager.GetString("DetailsOnDemandCopyContextMenuItem", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap DetailsOnDemandImage {
            get {
                object obj = ResourceManager.GetObject("DetailsOnDemandImage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string DetailsOnDemandText {
            get {
                return ResourceManager.GetString("DetailsOnDemandText", resourceCulture);
            }
        }
        
        internal static string DeveloperToolsInternetExplorer {
            get {
                return ResourceManager.GetString("DeveloperToolsInternetExplorer", resourceCulture);
            }
        }
        
        internal static string DiagnosticsApplicationInformation {
            get {
                return ResourceManager.GetString("DiagnosticsApplicationInformation", resourceCulture);
            }
        }
        
        internal static string DiagnosticsCannotLaunchSystemInformation {
            get {
                return ResourceManager.GetString("DiagnosticsCannotLaunchSystemInformation", resourceCulture);
            }
        }
        
        internal static string DiagnosticsCanvasSize {
            get {
                return ResourceManager.GetString("DiagnosticsCanvasSize", resourceCulture);
            }
        }
        
        internal static string DiagnosticsCanvasSizePattern {
            get {
                return ResourceManager.GetString("DiagnosticsCanvasSizePattern", resourceCulture);
            }
        }
        
        internal static string DiagnosticsConfirmClipboardCopy {
            get {
                return ResourceManager.GetString("DiagnosticsConfirmClipboardCopy", resourceCulture);
            }
        }
        
        internal static string DiagnosticsDefaultQueryCacheMaxAge {
            get {
                return ResourceManager.GetString("DiagnosticsDefaultQueryCacheMaxAge", resourceCulture);
            }
        }
        
        internal static string DiagnosticsDirectX {
            get {
                return ResourceManager.GetString("DiagnosticsDirectX", resourceCulture);
            }
        }
        
        internal static string DiagnosticsDirectXUnsupported {
            get {
                return ResourceManager.GetString("DiagnosticsDirectXUnsupported", resourceCulture);
            }
        }
        
        internal static string DiagnosticsDirectXVersion9 {
            get {
                return ResourceManager.GetString("DiagnosticsDirectXVersion9", resourceCulture);
            }
        }
        
        internal static string DiagnosticsDocumentLoadTime {
            get {
                return ResourceManager.GetString("DiagnosticsDocumentLoadTime", resourceCulture);
            }
        }
        
        internal static string DiagnosticsEmbeddedDataLoadTime {
            get {
                return ResourceManager.GetString("DiagnosticsEmbeddedDataLoadTime", resourceCulture);
            }
        }
        
        internal static string DiagnosticsGraphicsBackend {
            get {
                return ResourceManager.GetString("DiagnosticsGraphicsBackend", resourceCulture);
            }
        }
        
        internal static string DiagnosticsGraphicsBackendSkia {
            get {
                return ResourceManager.GetString("DiagnosticsGraphicsBackendSkia", resourceCulture);
            }
        }
        
        internal static string DiagnosticsGraphicsBackendSystemDrawing {
            get {
                return ResourceManager.GetString("DiagnosticsGraphicsBackendSystemDrawing", resourceCulture);
            }
        }
        
        internal static string DiagnosticsHardware {
            get {
                return ResourceManager.GetString("DiagnosticsHardware", resourceCulture);
            }
        }
        
        internal static string DiagnosticsHardwareDisabled {
            get {
                return ResourceManager.GetString("DiagnosticsHardwareDisabled", resourceCulture);
            }
        }
        
        internal static string DiagnosticsHardwareEnabled {
            get {
                return ResourceManager.GetString("DiagnosticsHardwareEnabled", resourceCulture);
            }
        }
        
        internal static string DiagnosticsHardwareFailed {
            get {
                return ResourceManager.GetString("DiagnosticsHardwareFailed", resourceCulture);
            }
        }
        
        internal static string DiagnosticsInfoNotFound {
            get {
                return ResourceManager.GetString("DiagnosticsInfoNotFound", resourceCulture);
            }
        }
        
        internal static string DiagnosticsInternalTableCount {
            get {
                return ResourceManager.GetString("DiagnosticsInternalTableCount", resourceCulture);
            }
        }
        
        internal static string DiagnosticsLoggingCannotStartLogFileDefaultApp {
            get {
                return ResourceManager.GetString("DiagnosticsLoggingCannotStartLogFileDefaultApp", resourceCulture);
            }
        }
        
        internal static string DiagnosticsLoggingCannotStartWindowsExplorer {
            get {
                return ResourceManager.GetString("DiagnosticsLoggingCannotStartWindowsExplorer", resourceCulture);
            }
        }
        
        internal static string DiagnosticsLoggingConfigFileCreateError {
            get {
                return ResourceManager.GetString("DiagnosticsLoggingConfigFileCreateError", resourceCulture);
            }
        }
        
        internal static string DiagnosticsLoggingConfigFileDeleteError {
            get {
                return ResourceManager.GetString("DiagnosticsLoggingConfigFileDeleteError", resourceCulture);
            }
        }
        
        internal static string DiagnosticsLoggingLogFileDoesNotExist {
            get {
                return ResourceManager.GetString("DiagnosticsLoggingLogFileDoesNotExist", resourceCulture);
            }
        }
        
        internal static string DiagnosticsLoggingUserWrittenConfigFileExist {
            get {
                return ResourceManager.GetString("DiagnosticsLoggingUserWrittenConfigFileExist", resourceCulture);
            }
        }
        
        internal static string DiagnosticsMatlabServerInformation {
            get {
                return ResourceManager.GetString("DiagnosticsMatlabServerInformation", resourceCulture);
            }
        }
        
        internal static string DiagnosticsNETVersion {
            get {
                return ResourceManager.GetString("DiagnosticsNETVersion", resourceCulture);
            }
        }
        
        internal static string DiagnosticsNodeCount {
            get {
                return ResourceManager.GetString("DiagnosticsNodeCount", resourceCulture);
            }
        }
        
        internal static string DiagnosticsOSName {
            get {
                return ResourceManager.GetString("DiagnosticsOSName", resourceCulture);
            }
        }
        
        internal static string DiagnosticsOSVersion {
            get {
                return ResourceManager.GetString("DiagnosticsOSVersion", resourceCulture);
            }
        }
        
        internal static string DiagnosticsQueryCacheMaxAge {
            get {
                return ResourceManager.GetString("DiagnosticsQueryCacheMaxAge", resourceCulture);
            }
        }
        
        internal static string DiagnosticsQueryCacheSize {
            get {
                return ResourceManager.GetString("DiagnosticsQueryCacheSize", resourceCulture);
            }
        }
        
        internal static string DiagnosticsRServerInformation {
            get {
                return ResourceManager.GetString("DiagnosticsRServerInformation", resourceCulture);
            }
        }
        
        internal static string DiagnosticsSasServerInformation {
            get {
                return ResourceManager.GetString("DiagnosticsSasServerInformation", resourceCulture);
            }
        }
        
        internal static string DiagnosticsServerArea {
            get {
                return ResourceManager.GetString("DiagnosticsServerArea", resourceCulture);
            }
        }
        
        internal static string DiagnosticsServerInformation {
            get {
                return ResourceManager.GetString("DiagnosticsServerInformation", resourceCulture);
            }
        }
        
        internal static string DiagnosticsServerInfoServerProductVersion {
            get {
                return ResourceManager.GetString("DiagnosticsServerInfoServerProductVersion", resourceCulture);
            }
        }
        
        internal static string DiagnosticsServerInfoServerTechnicalVersion {
            get {
                return ResourceManager.GetString("DiagnosticsServerInfoServerTechnicalVersion", resourceCulture);
            }
        }
        
        internal static string DiagnosticsServerStatus {
            get {
                return ResourceManager.GetString("DiagnosticsServerStatus", resourceCulture);
            }
        }
        
        internal static string DiagnosticsServerStatusConnected {
            get {
                return ResourceManager.GetString("DiagnosticsServerStatusConnected", resourceCulture);
            }
        }
        
        internal static string DiagnosticsServerStatusOffline {
            get {
                return ResourceManager.GetString("DiagnosticsServerStatusOffline", resourceCulture);
            }
        }
        
        internal static string DiagnosticsServerUrl {
            get {
                return ResourceManager.GetString("DiagnosticsServerUrl", resourceCulture);
            }
        }
        
        internal static string DiagnosticsSNextServerInformation {
            get {
                return ResourceManager.GetString("DiagnosticsSNextServerInformation", resourceCulture);
            }
        }
        
        internal static string DiagnosticsSplusServerInformation {
            get {
                return ResourceManager.GetString("DiagnosticsSplusServerInformation", resourceCulture);
            }
        }
        
        internal static string DiagnosticsSplusServerNotSet {
            get {
                return ResourceManager.GetString("DiagnosticsSplusServerNotSet", resourceCulture);
            }
        }
        
        internal static string DiagnosticsSplusServerUrl {
            get {
                return ResourceManager.GetString("DiagnosticsSplusServerUrl", resourceCulture);
            }
        }
        
        internal static string DiagnosticsSystemInformation {
            get {
                return ResourceManager.GetString("DiagnosticsSystemInformation", resourceCulture);
            }
        }
        
        internal static string DiagnosticsSystemType {
            get {
                return ResourceManager.GetString("DiagnosticsSystemType", resourceCulture);
            }
        }
        
        internal static string DiagnosticsTableLoadTime {
            get {
                return ResourceManager.GetString("DiagnosticsTableLoadTime", resourceCulture);
            }
        }
        
        internal static string DiagnosticsTableSize {
            get {
                return ResourceManager.GetString("DiagnosticsTableSize", resourceCulture);
            }
        }
        
        internal static string DiagnosticsTotalTableLoadTime {
            get {
                return ResourceManager.GetString("DiagnosticsTotalTableLoadTime", resourceCulture);
            }
        }
        
        internal static string DiagnosticsTotalTableSize {
            get {
                return ResourceManager.GetString("DiagnosticsTotalTableSize", resourceCulture);
            }
        }
        
        internal static string DiagnosticsTotalViewSize {
            get {
                return ResourceManager.GetString("DiagnosticsTotalViewSize", resourceCulture);
            }
        }
        
        internal static string DiagnosticsViewSize {
            get {
                return ResourceManager.GetString("DiagnosticsViewSize", resourceCulture);
            }
        }
        
        internal static string DiagnosticVisualizationsListAreaView_TitleBarExtension_Tooltip_Help {
            get {
                return ResourceManager.GetString("DiagnosticVisualizationsListAreaView_TitleBarExtension_Tooltip_Help", resourceCulture);
            }
        }
        
        internal static string DiscardUnsavedChanges {
            get {
                return ResourceManager.GetString("DiscardUnsavedChanges", resourceCulture);
            }
        }
        
        internal static string DisplayNameApplyBookmarkBroken {
            get {
                return ResourceManager.GetString("DisplayNameApplyBookmarkBroken", resourceCulture);
            }
        }
        
        internal static string DisplayNameApplyBookmarkComponentBroken {
            get {
                return ResourceManager.GetString("DisplayNameApplyBookmarkComponentBroken", resourceCulture);
            }
        }
        
        internal static string DisplayNameLabel {
            get {
                return ResourceManager.GetString("DisplayNameLabel", resourceCulture);
            }
        }
        
        internal static string DocumentPreferenceDialogTitle {
            get {
                return ResourceManager.GetString("DocumentPreferenceDialogTitle", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_ApplyDescription {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_ApplyDescription", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_ApplyTitle {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_ApplyTitle", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_DeleteFilteringConfirmation {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_DeleteFilteringConfirmation", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_DeleteMarkingConfirmation {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_DeleteMarkingConfirmation", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_DeletePropertiesConfirmation {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_DeletePropertiesConfirmation", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_DeleteTableAndEmbedConfirmation {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_DeleteTableAndEmbedConfirmation", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_DeleteTableConfirmation {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_DeleteTableConfirmation", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_LargeAreaSelectedMessage {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_LargeAreaSelectedMessage", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_LargeAreaSelectedTitle {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_LargeAreaSelectedTitle", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_NotSavedAsLibraryItem {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_NotSavedAsLibraryItem", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_VisualizationAreaCustomSize {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_VisualizationAreaCustomSize", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_VisualizationAreaFitToScreen {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_VisualizationAreaFitToScreen", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialog_VisualizationAreaSavedSize {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialog_VisualizationAreaSavedSize", resourceCulture);
            }
        }
        
        internal static string DocumentPropertiesDialogNotTrustedScriptsTabTitle {
            get {
                return ResourceManager.GetString("DocumentPropertiesDialogNotTrustedScriptsTabTitle", resourceCulture);
            }
        }
        
        internal static string DrawingOrderPropertyDialogTitle {
            get {
                return ResourceManager.GetString("DrawingOrderPropertyDialogTitle", resourceCulture);
            }
        }
        
        internal static string DropFileProgressDescription {
            get {
                return ResourceManager.GetString("DropFileProgressDescription", resourceCulture);
            }
        }
        
        internal static string DropFileProgressTitle {
            get {
                return ResourceManager.GetString("DropFileProgressTitle", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap DualScales {
            get {
                object obj = ResourceManager.GetObject("DualScales", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string Duplicate {
            get {
                return ResourceManager.GetString("Duplicate", resourceCulture);
            }
        }
        
        internal static string DuplicateColumnName {
            get {
                return ResourceManager.GetString("DuplicateColumnName", resourceCulture);
            }
        }
        
        internal static string DuplicateModelDialog_DuplicateModelName_Message {
            get {
                return ResourceManager.GetString("DuplicateModelDialog_DuplicateModelName_Message", resourceCulture);
            }
        }
        
        internal static string DuplicateModelDialog_DuplicateModelName_Title {
            get {
                return ResourceManager.GetString("DuplicateModelDialog_DuplicateModelName_Title", resourceCulture);
            }
        }
        
        internal static string DuplicateModelDialog_InvalidModelName_Message {
            get {
                return ResourceManager.GetString("DuplicateModelDialog_InvalidModelName_Message", resourceCulture);
            }
        }
        
        internal static string DuplicateModelDialog_InvalidModelName_Title {
            get {
                return ResourceManager.GetString("DuplicateModelDialog_InvalidModelName_Title", resourceCulture);
            }
        }
        
        internal static string DynamicDescriptionTitle {
            get {
                return ResourceManager.GetString("DynamicDescriptionTitle", resourceCulture);
            }
        }
        
        internal static string DynamicExpressionCaption {
            get {
                return ResourceManager.GetString("DynamicExpressionCaption", resourceCulture);
            }
        }
        
        internal static string DynamicTitleTitle {
            get {
                return ResourceManager.GetString("DynamicTitleTitle", resourceCulture);
            }
        }
        
        internal static string EditCherryBinDialog_duplicateBinError {
            get {
                return ResourceManager.GetString("EditCherryBinDialog_duplicateBinError", resourceCulture);
            }
        }
        
        internal static string EditCherryBinDialog_EditBinLabel {
            get {
                return ResourceManager.GetString("EditCherryBinDialog_EditBinLabel", resourceCulture);
            }
        }
        
        internal static string EditCherryBinDialog_EditTitle {
            get {
                return ResourceManager.GetString("EditCherryBinDialog_EditTitle", resourceCulture);
            }
        }
        
        internal static string EditCherryBinningDialog_FetchingValuesProgressDescription {
            get {
                return ResourceManager.GetString("EditCherryBinningDialog_FetchingValuesProgressDescription", resourceCulture);
            }
        }
        
        internal static string EditCherryBinningDialog_FetchingValuesProgressTitle {
            get {
                return ResourceManager.GetString("EditCherryBinningDialog_FetchingValuesProgressTitle", resourceCulture);
            }
        }
        
        internal static string EditCherryBinningDialog_OtherValuesFormatString {
            get {
                return ResourceManager.GetString("EditCherryBinningDialog_OtherValuesFormatString", resourceCulture);
            }
        }
        
        internal static string EditCollection {
            get {
                return ResourceManager.GetString("EditCollection", resourceCulture);
            }
        }
        
        internal static string EditColorSchemes {
            get {
                return ResourceManager.GetString("EditColorSchemes", resourceCulture);
            }
        }
        
        internal static string EditCurveDialogStatusOK {
            get {
                return ResourceManager.GetString("EditCurveDialogStatusOK", resourceCulture);
            }
        }
        
        internal static string EditCustomExpressionSubset {
            get {
                return ResourceManager.GetString("EditCustomExpressionSubset", resourceCulture);
            }
        }
        
        internal static string EditExpressionDialogTitle {
            get {
                return ResourceManager.GetString("EditExpressionDialogTitle", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap EditFixedSplitterPositions {
            get {
                object obj = ResourceManager.GetObject("EditFixedSplitterPositions", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string EditFixedSplitterPositionsText {
            get {
                return ResourceManager.GetString("EditFixedSplitterPositionsText", resourceCulture);
            }
        }
        
        internal static string EditLicensesDialog_CreateInformationLinkConfirmation {
            get {
                return ResourceManager.GetString("EditLicensesDialog_CreateInformationLinkConfirmation", resourceCulture);
            }
        }
        
        internal static string EditLicensesDialog_CustomQueryConfirmation {
            get {
                return ResourceManager.GetString("EditLicensesDialog_CustomQueryConfirmation", resourceCulture);
            }
        }
        
        internal static string EditLicensesDialog_ScriptConfirmation {
            get {
                return ResourceManager.GetString("EditLicensesDialog_ScriptConfirmation", resourceCulture);
            }
        }
        
        internal static string EditMembersDialogCustomQueryConfirmation {
            get {
                return ResourceManager.GetString("EditMembersDialogCustomQueryConfirmation", resourceCulture);
            }
        }
        
        internal static string EditMembersDialogScriptAuthorConfirmation {
            get {
                return ResourceManager.GetString("EditMembersDialogScriptAuthorConfirmation", resourceCulture);
            }
        }
        
        internal static string EditOnDemandSettingsDialog_CouldNotApply {
            get {
                return ResourceManager.GetString("EditOnDemandSettingsDialog_CouldNotApply", resourceCulture);
            }
        }
        
        internal static string EditOwnersDialogCustomQueryConfirmation {
            get {
                return ResourceManager.GetString("EditOwnersDialogCustomQueryConfirmation", resourceCulture);
            }
        }
        
        internal static string EditOwnersDialogScriptAuthorConfirmation {
            get {
                return ResourceManager.GetString("EditOwnersDialogScriptAuthorConfirmation", resourceCulture);
            }
        }
        
        internal static string EditParameterDialog_ParameterNameAlreadyUsed {
            get {
                return ResourceManager.GetString("EditParameterDialog_ParameterNameAlreadyUsed", resourceCulture);
            }
        }
        
        internal static string EditParameterDialog_ParameterNameIsNotValid {
            get {
                return ResourceManager.GetString("EditParameterDialog_ParameterNameIsNotValid", resourceCulture);
            }
        }
        
        internal static string EditParameterDialog_ParameterNameReserved {
            get {
                return ResourceManager.GetString("EditParameterDialog_ParameterNameReserved", resourceCulture);
            }
        }
        
        internal static string EditParameterDialog_Title {
            get {
                return ResourceManager.GetString("EditParameterDialog_Title", resourceCulture);
            }
        }
        
        internal static string EditPropertiesTitle {
            get {
                return ResourceManager.GetString("EditPropertiesTitle", resourceCulture);
            }
        }
        
        internal static string EditPropertyTitle {
            get {
                return ResourceManager.GetString("EditPropertyTitle", resourceCulture);
            }
        }
        
        internal static string EditResultColumnDialog_ResultColumnNameAlreadyUsed {
            get {
                return ResourceManager.GetString("EditResultColumnDialog_ResultColumnNameAlreadyUsed", resourceCulture);
            }
        }
        
        internal static string EditSymbolDialogTitle {
            get {
                return ResourceManager.GetString("EditSymbolDialogTitle", resourceCulture);
            }
        }
        
        internal static string EditTag {
            get {
                return ResourceManager.GetString("EditTag", resourceCulture);
            }
        }
        
        internal static string EditToolTipDialogTitle {
            get {
                return ResourceManager.GetString("EditToolTipDialogTitle", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDialog_EditProgressDescription {
            get {
                return ResourceManager.GetString("EditTransformationsDialog_EditProgressDescription", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDialog_EditProgressTitle {
            get {
                return ResourceManager.GetString("EditTransformationsDialog_EditProgressTitle", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDialog_InsertProgressDescription {
            get {
                return ResourceManager.GetString("EditTransformationsDialog_InsertProgressDescription", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDialog_InsertProgressTitle {
            get {
                return ResourceManager.GetString("EditTransformationsDialog_InsertProgressTitle", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDialog_MoveDownProgressDescription {
            get {
                return ResourceManager.GetString("EditTransformationsDialog_MoveDownProgressDescription", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDialog_MoveDownProgressTitle {
            get {
                return ResourceManager.GetString("EditTransformationsDialog_MoveDownProgressTitle", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDialog_MoveUpProgressDescription {
            get {
                return ResourceManager.GetString("EditTransformationsDialog_MoveUpProgressDescription", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDialog_MoveUpProgressTitle {
            get {
                return ResourceManager.GetString("EditTransformationsDialog_MoveUpProgressTitle", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDialog_RemoveEntireOperation {
            get {
                return ResourceManager.GetString("EditTransformationsDialog_RemoveEntireOperation", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDialog_RemoveProgressDescription {
            get {
                return ResourceManager.GetString("EditTransformationsDialog_RemoveProgressDescription", resourceCulture);
            }
        }
        
        internal static string EditTransformationsDialog_RemoveProgressTitle {
            get {
                return ResourceManager.GetString("EditTransformationsDialog_RemoveProgressTitle", resourceCulture);
            }
        }
        
        internal static string EditUserDefinedSchemaSideEffectPrompt {
            get {
                return ResourceManager.GetString("EditUserDefinedSchemaSideEffectPrompt", resourceCulture);
            }
        }
        
        internal static string EditVirtualJoinViewsDialog_CustomQueryGroup {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsDialog_CustomQueryGroup", resourceCulture);
            }
        }
        
        internal static string EditVirtualJoinViewsDialog_DeleteCustomQueryWarning {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsDialog_DeleteCustomQueryWarning", resourceCulture);
            }
        }
        
        internal static string EditVirtualJoinViewsDialog_LoadingViewSchema {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsDialog_LoadingViewSchema", resourceCulture);
            }
        }
        
        internal static string EditVirtualJoinViewsDialog_VirtualTableCustomQueryTooltip {
            get {
                return ResourceManager.GetString("EditVirtualJoinViewsDialog_VirtualTableCustomQueryTooltip", resourceCulture);
            }
        }
    }
}
