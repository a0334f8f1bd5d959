namespace Elteno.Dxp.Web {
    internal partial class WebControlResources {
        
        internal static string TopBar_ShowMenu {
            get {
                return ResourceManager.GetString("TopBar_ShowMenu", resourceCulture);
            }
        }
        
        internal static string TopBar_Undo {
            get {
                return ResourceManager.GetString("TopBar_Undo", resourceCulture);
            }
        }
        
        internal static string TopBar_Viewing {
            get {
                return ResourceManager.GetString("TopBar_Viewing", resourceCulture);
            }
        }
        
        internal static string TrellisLayer {
            get {
                return ResourceManager.GetString("TrellisLayer", resourceCulture);
            }
        }
        
        internal static string TrustDialog_CheckingScriptTrustProgressMessage {
            get {
                return ResourceManager.GetString("TrustDialog_CheckingScriptTrustProgressMessage", resourceCulture);
            }
        }
        
        internal static string TrustDialog_InformationMessageWhenAllScriptsAreTrusted {
            get {
                return ResourceManager.GetString("TrustDialog_InformationMessageWhenAllScriptsAreTrusted", resourceCulture);
            }
        }
        
        internal static string TrustDialog_ReloadDataAfterTrustingCaption {
            get {
                return ResourceManager.GetString("TrustDialog_ReloadDataAfterTrustingCaption", resourceCulture);
            }
        }
        
        internal static string TrustDialog_ReloadDataAfterTrustingMessage {
            get {
                return ResourceManager.GetString("TrustDialog_ReloadDataAfterTrustingMessage", resourceCulture);
            }
        }
        
        internal static string TrustDialog_ScriptApprovedByScriptAuthor {
            get {
                return ResourceManager.GetString("TrustDialog_ScriptApprovedByScriptAuthor", resourceCulture);
            }
        }
        
        internal static string TrustDialog_ScriptNotTrusted {
            get {
                return ResourceManager.GetString("TrustDialog_ScriptNotTrusted", resourceCulture);
            }
        }
        
        internal static string TrustDialog_ScriptTrusted {
            get {
                return ResourceManager.GetString("TrustDialog_ScriptTrusted", resourceCulture);
            }
        }
        
        internal static string TutorialOverlayAxisTrayText {
            get {
                return ResourceManager.GetString("TutorialOverlayAxisTrayText", resourceCulture);
            }
        }
        
        internal static string TutorialOverlayDataPanelText {
            get {
                return ResourceManager.GetString("TutorialOverlayDataPanelText", resourceCulture);
            }
        }
        
        internal static string TutorialOverlayFilterPanelText {
            get {
                return ResourceManager.GetString("TutorialOverlayFilterPanelText", resourceCulture);
            }
        }
        
        internal static string TutorialOverlayMenuItemTitle {
            get {
                return ResourceManager.GetString("TutorialOverlayMenuItemTitle", resourceCulture);
            }
        }
        
        internal static string TutorialOverlayNewVisualizationText {
            get {
                return ResourceManager.GetString("TutorialOverlayNewVisualizationText", resourceCulture);
            }
        }
        
        internal static string TwitterShareDropDownButton {
            get {
                return ResourceManager.GetString("TwitterShareDropDownButton", resourceCulture);
            }
        }
        
        internal static string UndockButtonText {
            get {
                return ResourceManager.GetString("UndockButtonText", resourceCulture);
            }
        }
        
        internal static string UndoMenuItemTitle {
            get {
                return ResourceManager.GetString("UndoMenuItemTitle", resourceCulture);
            }
        }
        
        internal static string UngroupFromMarked_UngroupProgressDescription {
            get {
                return ResourceManager.GetString("UngroupFromMarked_UngroupProgressDescription", resourceCulture);
            }
        }
        
        internal static string Unpivot_MenuItem {
            get {
                return ResourceManager.GetString("Unpivot_MenuItem", resourceCulture);
            }
        }
        
        internal static string UnpivotProgressDescription {
            get {
                return ResourceManager.GetString("UnpivotProgressDescription", resourceCulture);
            }
        }
        
        internal static string UnpivotProgressTitle {
            get {
                return ResourceManager.GetString("UnpivotProgressTitle", resourceCulture);
            }
        }
        
        internal static string UnsupportedViewReason {
            get {
                return ResourceManager.GetString("UnsupportedViewReason", resourceCulture);
            }
        }
        
        internal static string UnsupportedVisualDefaultMessage {
            get {
                return ResourceManager.GetString("UnsupportedVisualDefaultMessage", resourceCulture);
            }
        }
        
        internal static string UnsupportedVisualScatterPlot3DMessage {
            get {
                return ResourceManager.GetString("UnsupportedVisualScatterPlot3DMessage", resourceCulture);
            }
        }
        
        internal static string UntitledFile {
            get {
                return ResourceManager.GetString("UntitledFile", resourceCulture);
            }
        }
        
        internal static string UntrustedScriptsNotificationDetails {
            get {
                return ResourceManager.GetString("UntrustedScriptsNotificationDetails", resourceCulture);
            }
        }
        
        internal static string UploadFile_HelpLinkText {
            get {
                return ResourceManager.GetString("UploadFile_HelpLinkText", resourceCulture);
            }
        }
        
        internal static string UploadFile_SupportedFileFormats {
            get {
                return ResourceManager.GetString("UploadFile_SupportedFileFormats", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_AddColumnsToOneTable {
            get {
                return ResourceManager.GetString("ViewsInConnection_AddColumnsToOneTable", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_AddColumnsUsedView {
            get {
                return ResourceManager.GetString("ViewsInConnection_AddColumnsUsedView", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_AddNewView {
            get {
                return ResourceManager.GetString("ViewsInConnection_AddNewView", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_AddRowsToOneTable {
            get {
                return ResourceManager.GetString("ViewsInConnection_AddRowsToOneTable", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_AddRowsUsedView {
            get {
                return ResourceManager.GetString("ViewsInConnection_AddRowsUsedView", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_ClearTooltip {
            get {
                return ResourceManager.GetString("ViewsInConnection_ClearTooltip", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_DataPanelLabel {
            get {
                return ResourceManager.GetString("ViewsInConnection_DataPanelLabel", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_DefinePrompt {
            get {
                return ResourceManager.GetString("ViewsInConnection_DefinePrompt", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_DetailsPanelLabel {
            get {
                return ResourceManager.GetString("ViewsInConnection_DetailsPanelLabel", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_EditDataSource {
            get {
                return ResourceManager.GetString("ViewsInConnection_EditDataSource", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_EditViewAffectsTables {
            get {
                return ResourceManager.GetString("ViewsInConnection_EditViewAffectsTables", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_MaxSelection {
            get {
                return ResourceManager.GetString("ViewsInConnection_MaxSelection", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_MinSelection {
            get {
                return ResourceManager.GetString("ViewsInConnection_MinSelection", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_NoColumns {
            get {
                return ResourceManager.GetString("ViewsInConnection_NoColumns", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_NoPrompt {
            get {
                return ResourceManager.GetString("ViewsInConnection_NoPrompt", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_Preview {
            get {
                return ResourceManager.GetString("ViewsInConnection_Preview", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_PromptDescription {
            get {
                return ResourceManager.GetString("ViewsInConnection_PromptDescription", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_PromptOrder {
            get {
                return ResourceManager.GetString("ViewsInConnection_PromptOrder", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_PromptType {
            get {
                return ResourceManager.GetString("ViewsInConnection_PromptType", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_PromptTypeLabel {
            get {
                return ResourceManager.GetString("ViewsInConnection_PromptTypeLabel", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_RemoveTooltip {
            get {
                return ResourceManager.GetString("ViewsInConnection_RemoveTooltip", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_RemoveViewDialogTitle {
            get {
                return ResourceManager.GetString("ViewsInConnection_RemoveViewDialogTitle", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_RemoveViewManyTables {
            get {
                return ResourceManager.GetString("ViewsInConnection_RemoveViewManyTables", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_RemoveViewOneTable {
            get {
                return ResourceManager.GetString("ViewsInConnection_RemoveViewOneTable", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_RenameTooltip {
            get {
                return ResourceManager.GetString("ViewsInConnection_RenameTooltip", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_ReplaceDataSourceOneView {
            get {
                return ResourceManager.GetString("ViewsInConnection_ReplaceDataSourceOneView", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_ReplaceDataSourceUsedView {
            get {
                return ResourceManager.GetString("ViewsInConnection_ReplaceDataSourceUsedView", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_ReplaceOneTable {
            get {
                return ResourceManager.GetString("ViewsInConnection_ReplaceOneTable", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_ReplaceUsedView {
            get {
                return ResourceManager.GetString("ViewsInConnection_ReplaceUsedView", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_SearchColumns {
            get {
                return ResourceManager.GetString("ViewsInConnection_SearchColumns", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_SearchNoMatch {
            get {
                return ResourceManager.GetString("ViewsInConnection_SearchNoMatch", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_SearchTables {
            get {
                return ResourceManager.GetString("ViewsInConnection_SearchTables", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_SelectAllColumns {
            get {
                return ResourceManager.GetString("ViewsInConnection_SelectAllColumns", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_SortTooltip {
            get {
                return ResourceManager.GetString("ViewsInConnection_SortTooltip", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_SummaryFormatString {
            get {
                return ResourceManager.GetString("ViewsInConnection_SummaryFormatString", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_UnlockEditAll {
            get {
                return ResourceManager.GetString("ViewsInConnection_UnlockEditAll", resourceCulture);
            }
        }
        
        internal static string ViewsInConnection_UnlockEditAllInfo {
            get {
                return ResourceManager.GetString("ViewsInConnection_UnlockEditAllInfo", resourceCulture);
            }
        }
        
        internal static string ViewVersionHistory {
            get {
                return ResourceManager.GetString("ViewVersionHistory", resourceCulture);
            }
        }
        
        internal static string VisualizationAllItemsRadioButtonLabel {
            get {
                return ResourceManager.GetString("VisualizationAllItemsRadioButtonLabel", resourceCulture);
            }
        }
        
        internal static string VisualizationAreaSizeDialogFormat {
            get {
                return ResourceManager.GetString("VisualizationAreaSizeDialogFormat", resourceCulture);
            }
        }
        
        internal static string VisualizationAreaSizeDialogTitle {
            get {
                return ResourceManager.GetString("VisualizationAreaSizeDialogTitle", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_AddExistingKeyword {
            get {
                return ResourceManager.GetString("VisualizationFlyout_AddExistingKeyword", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_AddText {
            get {
                return ResourceManager.GetString("VisualizationFlyout_AddText", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_AnalysisRequired {
            get {
                return ResourceManager.GetString("VisualizationFlyout_AnalysisRequired", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Browse {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Browse", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_CopyIdPinRequired {
            get {
                return ResourceManager.GetString("VisualizationFlyout_CopyIdPinRequired", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_CopyLinkContextMenuItem {
            get {
                return ResourceManager.GetString("VisualizationFlyout_CopyLinkContextMenuItem", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_CopyLinkContextMenuItemDisabledTooltip {
            get {
                return ResourceManager.GetString("VisualizationFlyout_CopyLinkContextMenuItemDisabledTooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_CopyLinkMessage {
            get {
                return ResourceManager.GetString("VisualizationFlyout_CopyLinkMessage", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_CopyPreference {
            get {
                return ResourceManager.GetString("VisualizationFlyout_CopyPreference", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_CopyVisualizationId {
            get {
                return ResourceManager.GetString("VisualizationFlyout_CopyVisualizationId", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_DeleteContextMenuItem {
            get {
                return ResourceManager.GetString("VisualizationFlyout_DeleteContextMenuItem", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_DeleteFail {
            get {
                return ResourceManager.GetString("VisualizationFlyout_DeleteFail", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_DeleteFileConfirmationMessage {
            get {
                return ResourceManager.GetString("VisualizationFlyout_DeleteFileConfirmationMessage", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_DeleteFileConfirmationTitle {
            get {
                return ResourceManager.GetString("VisualizationFlyout_DeleteFileConfirmationTitle", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_DeleteFolderConfirmationMessage {
            get {
                return ResourceManager.GetString("VisualizationFlyout_DeleteFolderConfirmationMessage", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_DeleteFolderConfirmationTitle {
            get {
                return ResourceManager.GetString("VisualizationFlyout_DeleteFolderConfirmationTitle", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_DeleteInProgress {
            get {
                return ResourceManager.GetString("VisualizationFlyout_DeleteInProgress", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_DeleteItemWithDependencies {
            get {
                return ResourceManager.GetString("VisualizationFlyout_DeleteItemWithDependencies", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_DeleteItemWithDependenciesConfirmation {
            get {
                return ResourceManager.GetString("VisualizationFlyout_DeleteItemWithDependenciesConfirmation", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_DescriptionUsingUnallowedNrOfChars {
            get {
                return ResourceManager.GetString("VisualizationFlyout_DescriptionUsingUnallowedNrOfChars", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Details_AddToAnalysis {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Details_AddToAnalysis", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Details_APIVersion {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Details_APIVersion", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Details_FolderPermission {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Details_FolderPermission", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Details_FolderPermission_Access {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Details_FolderPermission_Access", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Details_FolderPermission_BrowseAccess {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Details_FolderPermission_BrowseAccess", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Details_FolderPermission_BrowseAccessModify {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Details_FolderPermission_BrowseAccessModify", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Details_FolderPermission_Edit {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Details_FolderPermission_Edit", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Details_FolderPermission_FullControl {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Details_FolderPermission_FullControl", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Details_Hash {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Details_Hash", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Details_Id {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Details_Id", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Details_Version {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Details_Version", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_EditPropertiesContextMenuItem {
            get {
                return ResourceManager.GetString("VisualizationFlyout_EditPropertiesContextMenuItem", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_EmptyNameError {
            get {
                return ResourceManager.GetString("VisualizationFlyout_EmptyNameError", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_FailToAccessLibraryItemDetails {
            get {
                return ResourceManager.GetString("VisualizationFlyout_FailToAccessLibraryItemDetails", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_FailToAccessLibraryItems {
            get {
                return ResourceManager.GetString("VisualizationFlyout_FailToAccessLibraryItems", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_FailToCopyLinkMessage {
            get {
                return ResourceManager.GetString("VisualizationFlyout_FailToCopyLinkMessage", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_FailToCopyLinkTitle {
            get {
                return ResourceManager.GetString("VisualizationFlyout_FailToCopyLinkTitle", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_FailToCreateFolder {
            get {
                return ResourceManager.GetString("VisualizationFlyout_FailToCreateFolder", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_FindLibrary {
            get {
                return ResourceManager.GetString("VisualizationFlyout_FindLibrary", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_InstalledUrl {
            get {
                return ResourceManager.GetString("VisualizationFlyout_InstalledUrl", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_InstalledUrlTooltip {
            get {
                return ResourceManager.GetString("VisualizationFlyout_InstalledUrlTooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_KeywordUsingUnallowedNrOfChars {
            get {
                return ResourceManager.GetString("VisualizationFlyout_KeywordUsingUnallowedNrOfChars", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_NewFolder {
            get {
                return ResourceManager.GetString("VisualizationFlyout_NewFolder", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_NoPermissionsToCreateFolder {
            get {
                return ResourceManager.GetString("VisualizationFlyout_NoPermissionsToCreateFolder", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_OpenDisabledWhileSaving {
            get {
                return ResourceManager.GetString("VisualizationFlyout_OpenDisabledWhileSaving", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_OverwriteContextMenuItem {
            get {
                return ResourceManager.GetString("VisualizationFlyout_OverwriteContextMenuItem", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_OverwriteContextMenuItemDisabledTooltip {
            get {
                return ResourceManager.GetString("VisualizationFlyout_OverwriteContextMenuItemDisabledTooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_OverwriteMessage {
            get {
                return ResourceManager.GetString("VisualizationFlyout_OverwriteMessage", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_OverwriteText {
            get {
                return ResourceManager.GetString("VisualizationFlyout_OverwriteText", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_PinLibraryRequired {
            get {
                return ResourceManager.GetString("VisualizationFlyout_PinLibraryRequired", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_RedirectUrl {
            get {
                return ResourceManager.GetString("VisualizationFlyout_RedirectUrl", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_RedirectUrlTooltip {
            get {
                return ResourceManager.GetString("VisualizationFlyout_RedirectUrlTooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_RenameContextMenuItem {
            get {
                return ResourceManager.GetString("VisualizationFlyout_RenameContextMenuItem", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_RenameErrorMessage {
            get {
                return ResourceManager.GetString("VisualizationFlyout_RenameErrorMessage", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_RenameInProgress {
            get {
                return ResourceManager.GetString("VisualizationFlyout_RenameInProgress", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_RenameUsingEmptyString {
            get {
                return ResourceManager.GetString("VisualizationFlyout_RenameUsingEmptyString", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_RenameUsingExistingItemName {
            get {
                return ResourceManager.GetString("VisualizationFlyout_RenameUsingExistingItemName", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_RenameUsingInvalidCharacters {
            get {
                return ResourceManager.GetString("VisualizationFlyout_RenameUsingInvalidCharacters", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_RenameUsingUnallowedNrOfChars {
            get {
                return ResourceManager.GetString("VisualizationFlyout_RenameUsingUnallowedNrOfChars", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ResetPreference {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ResetPreference", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ReviewSettings {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ReviewSettings", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SaveAs {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SaveAs", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SaveCopyToLibrary {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SaveCopyToLibrary", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SaveDataToLibrary {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SaveDataToLibrary", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SaveText {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SaveText", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SaveToLibrary {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SaveToLibrary", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SaveToLibraryDescriptionAndKeyword {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SaveToLibraryDescriptionAndKeyword", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SaveToLibraryDescriptionPlaceholder {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SaveToLibraryDescriptionPlaceholder", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SaveToLibraryItemName {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SaveToLibraryItemName", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SaveToLibraryItemNamePlaceholder {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SaveToLibraryItemNamePlaceholder", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SaveToLibraryKeywordPlaceholder {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SaveToLibraryKeywordPlaceholder", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_Search {
            get {
                return ResourceManager.GetString("VisualizationFlyout_Search", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SetDefaultContextMenuItem {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SetDefaultContextMenuItem", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SetDefaultContextMenuItemDisabled {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SetDefaultContextMenuItemDisabled", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_SetDefaultContextMenuItemTooltip {
            get {
                return ResourceManager.GetString("VisualizationFlyout_SetDefaultContextMenuItemTooltip", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_0 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_0", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_1 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_1", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_2 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_2", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_3 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_3", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_4 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_4", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_5 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_5", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_6 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_6", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_7 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_7", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_8 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_8", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_9 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_9", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_Shift_1 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_Shift_1", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_Shift_2 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_Shift_2", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_Shift_3 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_Shift_3", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_Shift_4 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_Shift_4", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_Shift_5 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_Shift_5", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_Shift_6 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_Shift_6", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_Shift_7 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_Shift_7", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_Shift_8 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_Shift_8", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_Shift_9 {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_Shift_9", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_ShortcutKeys_Ctrl_T {
            get {
                return ResourceManager.GetString("VisualizationFlyout_ShortcutKeys_Ctrl_T", resourceCulture);
            }
        }
        
        internal static string VisualizationFlyout_WebClientUrl {
            get {
                return ResourceManager.GetString("VisualizationFlyout_WebClientUrl", resourceCulture);
            }
        }
    }
}
