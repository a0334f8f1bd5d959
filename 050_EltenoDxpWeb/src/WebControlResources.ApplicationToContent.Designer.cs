namespace Elteno.Dxp.Web {
    using System.CodeDom.Compiler;
    using System.Resources;
    using System.Runtime.CompilerServices;
    
    
    internal partial class WebControlResources {

        internal static string Application_RecommendedSectionCollapse {
            get {
                return ResourceManager.GetString("Application_RecommendedSectionCollapse", resourceCulture);
            }
        }
        
        internal static string Application_RecommendedSectionNrShown {
            get {
                return ResourceManager.GetString("Application_RecommendedSectionNrShown", resourceCulture);
            }
        }

        internal static string Application_RecommendedSectionOpen {
            get {
                return ResourceManager.GetString("Application_RecommendedSectionOpen", resourceCulture);
            }
        }
        
        internal static string Application_RecommendedSectionRemoveAnalysisItem {
            get {
                return ResourceManager.GetString("Application_RecommendedSectionRemoveAnalysisItem", resourceCulture);
            }
        }
        
        internal static string Application_RecommendedSectionRemoveDataItem {
            get {
                return ResourceManager.GetString("Application_RecommendedSectionRemoveDataItem", resourceCulture);
            }
        }
        
        internal static string Application_SampleFiles {
            get {
                return ResourceManager.GetString("Application_SampleFiles", resourceCulture);
            }
        }
        
        internal static string Application_SearchDataAccess {
            get {
                return ResourceManager.GetString("Application_SearchDataAccess", resourceCulture);
            }
        }
        
        internal static string Application_SearchLoadMore {
            get {
                return ResourceManager.GetString("Application_SearchLoadMore", resourceCulture);
            }
        }

        internal static string Application_SearchRecommended {
            get {
                return ResourceManager.GetString("Application_SearchRecommended", resourceCulture);
            }
        }
        
        internal static string Application_SearchResultDataAccess {
            get {
                return ResourceManager.GetString("Application_SearchResultDataAccess", resourceCulture);
            }
        }
        
        internal static string Application_SearchResultDownloadDriver {
            get {
                return ResourceManager.GetString("Application_SearchResultDownloadDriver", resourceCulture);
            }
        }
        
        internal static string Application_SearchResultDriverInfo {
            get {
                return ResourceManager.GetString("Application_SearchResultDriverInfo", resourceCulture);
            }
        }

        internal static string Application_SearchTypeAnalyses {
            get {
                return ResourceManager.GetString("Application_SearchTypeAnalyses", resourceCulture);
            }
        }
        
        internal static string Application_SearchTypeData {
            get {
                return ResourceManager.GetString("Application_SearchTypeData", resourceCulture);
            }
        }
        
        internal static string Application_SearchTypeDataFunction {
            get {
                return ResourceManager.GetString("Application_SearchTypeDataFunction", resourceCulture);
            }
        }
        
        internal static string ApplicationWebView_LogClientIssue_Error {
            get {
                return ResourceManager.GetString("ApplicationWebView_LogClientIssue_Error", resourceCulture);
            }
        }
        
        internal static string ApplicationWebView_LogClientIssue_Information {
            get {
                return ResourceManager.GetString("ApplicationWebView_LogClientIssue_Information", resourceCulture);
            }
        }
        
        internal static string ApplicationWebView_LogClientIssue_NoDocument {
            get {
                return ResourceManager.GetString("ApplicationWebView_LogClientIssue_NoDocument", resourceCulture);
            }
        }
        
        internal static string ApplicationWebView_LogClientIssue_Warning {
            get {
                return ResourceManager.GetString("ApplicationWebView_LogClientIssue_Warning", resourceCulture);
            }
        }
        
        internal static string ApplyButtonText {
            get {
                return ResourceManager.GetString("ApplyButtonText", resourceCulture);
            }
        }
        
        internal static string ArrangeVisualizationsEvenly {
            get {
                return ResourceManager.GetString("ArrangeVisualizationsEvenly", resourceCulture);
            }
        }
        
        internal static string ArrangeVisualizationsLockSplitters {
            get {
                return ResourceManager.GetString("ArrangeVisualizationsLockSplitters", resourceCulture);
            }
        }
        
        internal static string ArrangeVisualizationsMaximizeActive {
            get {
                return ResourceManager.GetString("ArrangeVisualizationsMaximizeActive", resourceCulture);
            }
        }
        
        internal static string ArrangeVisualizationsSideBySide {
            get {
                return ResourceManager.GetString("ArrangeVisualizationsSideBySide", resourceCulture);
            }
        }
        
        internal static string ArrangeVisualizationsStacked {
            get {
                return ResourceManager.GetString("ArrangeVisualizationsStacked", resourceCulture);
            }
        }
        
        internal static string AskWhetherToSaveMessage {
            get {
                return ResourceManager.GetString("AskWhetherToSaveMessage", resourceCulture);
            }
        }
        
        internal static string AsyncProgressProgressTasks {
            get {
                return ResourceManager.GetString("AsyncProgressProgressTasks", resourceCulture);
            }
        }

        internal static string AuthoringModeButtonText {
            get {
                return ResourceManager.GetString("AuthoringModeButtonText", resourceCulture);
            }
        }
        
        internal static string AxisExpressionPopoutAutoBin {
            get {
                return ResourceManager.GetString("AxisExpressionPopoutAutoBin", resourceCulture);
            }
        }
        
        internal static string AxisExpressionPopoutNestedListTitle {
            get {
                return ResourceManager.GetString("AxisExpressionPopoutNestedListTitle", resourceCulture);
            }
        }
        
        internal static string AxisExpressionPopoutRemove {
            get {
                return ResourceManager.GetString("AxisExpressionPopoutRemove", resourceCulture);
            }
        }
        
        internal static string AxisExpressionPopoutSettings {
            get {
                return ResourceManager.GetString("AxisExpressionPopoutSettings", resourceCulture);
            }
        }
        
        internal static string AxisTrayAddToolTip {
            get {
                return ResourceManager.GetString("AxisTrayAddToolTip", resourceCulture);
            }
        }
        
        internal static string AxisTrayApplyExpression {
            get {
                return ResourceManager.GetString("AxisTrayApplyExpression", resourceCulture);
            }
        }
        
        internal static string AxisTrayCollapsedColumns {
            get {
                return ResourceManager.GetString("AxisTrayCollapsedColumns", resourceCulture);
            }
        }
        
        internal static string AxisTrayColumnFromMarked {
            get {
                return ResourceManager.GetString("AxisTrayColumnFromMarked", resourceCulture);
            }
        }
        
        internal static string AxisTrayControlEditAxisBinding {
            get {
                return ResourceManager.GetString("AxisTrayControlEditAxisBinding", resourceCulture);
            }
        }
        
        internal static string AxisTrayControlRemoveAxisBinding {
            get {
                return ResourceManager.GetString("AxisTrayControlRemoveAxisBinding", resourceCulture);
            }
        }
        
        internal static string AxisTrayCustomExpression {
            get {
                return ResourceManager.GetString("AxisTrayCustomExpression", resourceCulture);
            }
        }
        
        internal static string AxisTrayEditColumnFromMarked {
            get {
                return ResourceManager.GetString("AxisTrayEditColumnFromMarked", resourceCulture);
            }
        }
        
        internal static string AxisTrayMergeIntoHierarchy {
            get {
                return ResourceManager.GetString("AxisTrayMergeIntoHierarchy", resourceCulture);
            }
        }
        
        internal static string AxisTrayNoneItem {
            get {
                return ResourceManager.GetString("AxisTrayNoneItem", resourceCulture);
            }
        }
        
        internal static string AxisTrayRemoveAll {
            get {
                return ResourceManager.GetString("AxisTrayRemoveAll", resourceCulture);
            }
        }
        
        internal static string AxisTrayRemoveColumnFromMarked {
            get {
                return ResourceManager.GetString("AxisTrayRemoveColumnFromMarked", resourceCulture);
            }
        }
        
        internal static string AxisTraySelectColumns {
            get {
                return ResourceManager.GetString("AxisTraySelectColumns", resourceCulture);
            }
        }
        
        internal static string BackButtonText {
            get {
                return ResourceManager.GetString("BackButtonText", resourceCulture);
            }
        }

        internal static string BookmarkErrorDialogMessage {
            get {
                return ResourceManager.GetString("BookmarkErrorDialogMessage", resourceCulture);
            }
        }

        internal static string BookmarkErrorDialogTitle {
            get {
                return ResourceManager.GetString("BookmarkErrorDialogTitle", resourceCulture);
            }
        }

        internal static string BookmarksAddBookmark {
            get {
                return ResourceManager.GetString("BookmarksAddBookmark", resourceCulture);
            }
        }

        internal static string BookmarksApply {
            get {
                return ResourceManager.GetString("BookmarksApply", resourceCulture);
            }
        }

        internal static string BookmarksApplySpecial {
            get {
                return ResourceManager.GetString("BookmarksApplySpecial", resourceCulture);
            }
        }

        internal static string BookmarksCancel {
            get {
                return ResourceManager.GetString("BookmarksCancel", resourceCulture);
            }
        }

        internal static string BookmarksChanges {
            get {
                return ResourceManager.GetString("BookmarksChanges", resourceCulture);
            }
        }

        internal static string BookmarksClose {
            get {
                return ResourceManager.GetString("BookmarksClose", resourceCulture);
            }
        }

        internal static string BookmarksConfirmDeletion {
            get {
                return ResourceManager.GetString("BookmarksConfirmDeletion", resourceCulture);
            }
        }

        internal static string BookmarksCopyUrl {
            get {
                return ResourceManager.GetString("BookmarksCopyUrl", resourceCulture);
            }
        }

        internal static string BookmarksDelete {
            get {
                return ResourceManager.GetString("BookmarksDelete", resourceCulture);
            }
        }

        internal static string BookmarksDock {
            get {
                return ResourceManager.GetString("BookmarksDock", resourceCulture);
            }
        }

        internal static string BookmarksInputDefault {
            get {
                return ResourceManager.GetString("BookmarksInputDefault", resourceCulture);
            }
        }

        internal static string BookmarksPrivate {
            get {
                return ResourceManager.GetString("BookmarksPrivate", resourceCulture);
            }
        }

        internal static string BookmarksPublic {
            get {
                return ResourceManager.GetString("BookmarksPublic", resourceCulture);
            }
        }

        internal static string BookmarksRename {
            get {
                return ResourceManager.GetString("BookmarksRename", resourceCulture);
            }
        }

        internal static string BookmarksSave {
            get {
                return ResourceManager.GetString("BookmarksSave", resourceCulture);
            }
        }

        internal static string BookmarksSavePrivate {
            get {
                return ResourceManager.GetString("BookmarksSavePrivate", resourceCulture);
            }
        }

        internal static string BookmarksUpdate {
            get {
                return ResourceManager.GetString("BookmarksUpdate", resourceCulture);
            }
        }

        internal static string CalculatedColumn_DataTableLabel {
            get {
                return ResourceManager.GetString("CalculatedColumn_DataTableLabel", resourceCulture);
            }
        }
        
        internal static string CancelButtonText {
            get {
                return ResourceManager.GetString("CancelButtonText", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_AllowExponents {
            get {
                return ResourceManager.GetString("ChangeDataType_AllowExponents", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_DataTypeHeader {
            get {
                return ResourceManager.GetString("ChangeDataType_DataTypeHeader", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_DialogHeader {
            get {
                return ResourceManager.GetString("ChangeDataType_DialogHeader", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_EditDataTypeHeader {
            get {
                return ResourceManager.GetString("ChangeDataType_EditDataTypeHeader", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_FormatStringLabel {
            get {
                return ResourceManager.GetString("ChangeDataType_FormatStringLabel", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_FormattingComboLabel {
            get {
                return ResourceManager.GetString("ChangeDataType_FormattingComboLabel", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_IgnoreCase {
            get {
                return ResourceManager.GetString("ChangeDataType_IgnoreCase", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_KeepDecimalPoint {
            get {
                return ResourceManager.GetString("ChangeDataType_KeepDecimalPoint", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_KeepThousandsSeparator {
            get {
                return ResourceManager.GetString("ChangeDataType_KeepThousandsSeparator", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_NegativeNumbersMinusSign {
            get {
                return ResourceManager.GetString("ChangeDataType_NegativeNumbersMinusSign", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_NegativeNumbersParenthesis {
            get {
                return ResourceManager.GetString("ChangeDataType_NegativeNumbersParenthesis", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_NegativeNumbersTitle {
            get {
                return ResourceManager.GetString("ChangeDataType_NegativeNumbersTitle", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_NoSettingsMessage {
            get {
                return ResourceManager.GetString("ChangeDataType_NoSettingsMessage", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_PreviewHeader {
            get {
                return ResourceManager.GetString("ChangeDataType_PreviewHeader", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_ProgressDescription {
            get {
                return ResourceManager.GetString("ChangeDataType_ProgressDescription", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_ProgressTitle {
            get {
                return ResourceManager.GetString("ChangeDataType_ProgressTitle", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_SelectLocaleToUse {
            get {
                return ResourceManager.GetString("ChangeDataType_SelectLocaleToUse", resourceCulture);
            }
        }

        internal static string ChangeDataType_SeparateUsingSemicolon {
            get {
                return ResourceManager.GetString("ChangeDataType_SeparateUsingSemicolon", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_StringsRepresentingFalse {
            get {
                return ResourceManager.GetString("ChangeDataType_StringsRepresentingFalse", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_StringsRepresentingTrue {
            get {
                return ResourceManager.GetString("ChangeDataType_StringsRepresentingTrue", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_UseMinusSign {
            get {
                return ResourceManager.GetString("ChangeDataType_UseMinusSign", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_ValueForFalse {
            get {
                return ResourceManager.GetString("ChangeDataType_ValueForFalse", resourceCulture);
            }
        }
        
        internal static string ChangeDataType_ValueForTrue {
            get {
                return ResourceManager.GetString("ChangeDataType_ValueForTrue", resourceCulture);
            }
        }

        internal static string ChatSupportMenuItemTitle {
            get {
                return ResourceManager.GetString("ChatSupportMenuItemTitle", resourceCulture);
            }
        }
        
        internal static string CheckboxFilterDeselectAll {
            get {
                return ResourceManager.GetString("CheckboxFilterDeselectAll", resourceCulture);
            }
        }

        internal static string ClientConnecting {
            get {
                return ResourceManager.GetString("ClientConnecting", resourceCulture);
            }
        }
        
        internal static string ClientImageLeft {
            get {
                return ResourceManager.GetString("ClientImageLeft", resourceCulture);
            }
        }

        internal static string ClientImagesLeft {
            get {
                return ResourceManager.GetString("ClientImagesLeft", resourceCulture);
            }
        }
        
        internal static string ClientLoading {
            get {
                return ResourceManager.GetString("ClientLoading", resourceCulture);
            }
        }
        
        internal static string ClientUpdating {
            get {
                return ResourceManager.GetString("ClientUpdating", resourceCulture);
            }
        }

        internal static string ClipboardConfirmation {
            get {
                return ResourceManager.GetString("ClipboardConfirmation", resourceCulture);
            }
        }
        
        internal static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }
        
        internal static string CloseAnalysisMenuItemTitle {
            get {
                return ResourceManager.GetString("CloseAnalysisMenuItemTitle", resourceCulture);
            }
        }
        
        internal static string CloseButtonText {
            get {
                return ResourceManager.GetString("CloseButtonText", resourceCulture);
            }
        }
        
        internal static string CloseConfirmationDialogTitle {
            get {
                return ResourceManager.GetString("CloseConfirmationDialogTitle", resourceCulture);
            }
        }
        
        internal static string CloseVisualizationTooltip {
            get {
                return ResourceManager.GetString("CloseVisualizationTooltip", resourceCulture);
            }
        }
        
        internal static string CloseVisualMenuItemTitle {
            get {
                return ResourceManager.GetString("CloseVisualMenuItemTitle", resourceCulture);
            }
        }
        
        internal static string CloseWhenFinished {
            get {
                return ResourceManager.GetString("CloseWhenFinished", resourceCulture);
            }
        }
        
        internal static string CloseWindowConfirmationText {
            get {
                return ResourceManager.GetString("CloseWindowConfirmationText", resourceCulture);
            }
        }
        
        internal static string CloseWindowConfirmationTitle {
            get {
                return ResourceManager.GetString("CloseWindowConfirmationTitle", resourceCulture);
            }
        }
        
        internal static string ClosingBrowserWindowWarning {
            get {
                return ResourceManager.GetString("ClosingBrowserWindowWarning", resourceCulture);
            }
        }
        
        internal static string CollaborationPanelNotSetup {
            get {
                return ResourceManager.GetString("CollaborationPanelNotSetup", resourceCulture);
            }
        }
        
        internal static string CollaborationPanelSetupInstructions {
            get {
                return ResourceManager.GetString("CollaborationPanelSetupInstructions", resourceCulture);
            }
        }
        
        internal static string ColorByCellValues {
            get {
                return ResourceManager.GetString("ColorByCellValues", resourceCulture);
            }
        }

        internal static string ColorPicker_CurrentColor {
            get {
                return ResourceManager.GetString("ColorPicker_CurrentColor", resourceCulture);
            }
        }
        
        internal static string ColorPicker_NoColor {
            get {
                return ResourceManager.GetString("ColorPicker_NoColor", resourceCulture);
            }
        }

        internal static string ColorPicker_NoColorTooltip {
            get {
                return ResourceManager.GetString("ColorPicker_NoColorTooltip", resourceCulture);
            }
        }
        
        internal static string ColumnDataTypeChanged {
            get {
                return ResourceManager.GetString("ColumnDataTypeChanged", resourceCulture);
            }
        }
        
        internal static string ColumnFromMarked_AdvancedInputTooltip {
            get {
                return ResourceManager.GetString("ColumnFromMarked_AdvancedInputTooltip", resourceCulture);
            }
        }
        
        internal static string ColumnFromMarked_AdvancedRadioButtonLabel {
            get {
                return ResourceManager.GetString("ColumnFromMarked_AdvancedRadioButtonLabel", resourceCulture);
            }
        }
        
        internal static string ColumnFromMarked_AxisBindingError {
            get {
                return ResourceManager.GetString("ColumnFromMarked_AxisBindingError", resourceCulture);
            }
        }
        
        internal static string ColumnFromMarked_AxisBindingNoMarkedRows {
            get {
                return ResourceManager.GetString("ColumnFromMarked_AxisBindingNoMarkedRows", resourceCulture);
            }
        }
        
        internal static string ColumnFromMarked_ColumnDropdownLabel {
            get {
                return ResourceManager.GetString("ColumnFromMarked_ColumnDropdownLabel", resourceCulture);
            }
        }
        
        internal static string ColumnFromMarked_DefaultRadioButtonLabel {
            get {
                return ResourceManager.GetString("ColumnFromMarked_DefaultRadioButtonLabel", resourceCulture);
            }
        }

        internal static string ColumnFromMarked_DialogLabel {
            get {
                return ResourceManager.GetString("ColumnFromMarked_DialogLabel", resourceCulture);
            }
        }

        internal static string ColumnFromMarked_DialogTitle {
            get {
                return ResourceManager.GetString("ColumnFromMarked_DialogTitle", resourceCulture);
            }
        }
        
        internal static string ColumnFromMarked_ExpressionLabel {
            get {
                return ResourceManager.GetString("ColumnFromMarked_ExpressionLabel", resourceCulture);
            }
        }
        
        internal static string ColumnFromMarked_MarkingDropdownLabel {
            get {
                return ResourceManager.GetString("ColumnFromMarked_MarkingDropdownLabel", resourceCulture);
            }
        }
        
        internal static string ColumnFromMarked_SampleLabel {
            get {
                return ResourceManager.GetString("ColumnFromMarked_SampleLabel", resourceCulture);
            }
        }
        
        internal static string ColumnFromMarked_TableDropdownLabel {
            get {
                return ResourceManager.GetString("ColumnFromMarked_TableDropdownLabel", resourceCulture);
            }
        }

        internal static string CombinationChart_SortBy_None {
            get {
                return ResourceManager.GetString("CombinationChart_SortBy_None", resourceCulture);
            }
        }

        internal static string CommentErrorDialogMessage {
            get {
                return ResourceManager.GetString("CommentErrorDialogMessage", resourceCulture);
            }
        }

        internal static string Comments_AddCommentButtonTooltip {
            get {
                return ResourceManager.GetString("Comments_AddCommentButtonTooltip", resourceCulture);
            }
        }

        internal static string Comments_AdditionalThreadsMessage {
            get {
                return ResourceManager.GetString("Comments_AdditionalThreadsMessage", resourceCulture);
            }
        }

        internal static string Comments_BrowseConversationsButtonTooltip {
            get {
                return ResourceManager.GetString("Comments_BrowseConversationsButtonTooltip", resourceCulture);
            }
        }

        internal static string Comments_BrowseConversationsTitle {
            get {
                return ResourceManager.GetString("Comments_BrowseConversationsTitle", resourceCulture);
            }
        }
        
        internal static string Comments_CancelAddButtonText {
            get {
                return ResourceManager.GetString("Comments_CancelAddButtonText", resourceCulture);
            }
        }
        
        internal static string Comments_CaptureStateButtonText {
            get {
                return ResourceManager.GetString("Comments_CaptureStateButtonText", resourceCulture);
            }
        }
        
        internal static string Comments_ClickOnCommentTooltip {
            get {
                return ResourceManager.GetString("Comments_ClickOnCommentTooltip", resourceCulture);
            }
        }

        internal static string Comments_CommentContainsStateTooltip {
            get {
                return ResourceManager.GetString("Comments_CommentContainsStateTooltip", resourceCulture);
            }
        }
        
        internal static string Comments_Comments {
            get {
                return ResourceManager.GetString("Comments_Comments", resourceCulture);
            }
        }
        
        internal static string Comments_ConfirmDeletion {
            get {
                return ResourceManager.GetString("Comments_ConfirmDeletion", resourceCulture);
            }
        }
        
        internal static string Comments_ContextMenuButtonTooltip {
            get {
                return ResourceManager.GetString("Comments_ContextMenuButtonTooltip", resourceCulture);
            }
        }

        internal static string Comments_ContinueReplyingInlineTooltip {
            get {
                return ResourceManager.GetString("Comments_ContinueReplyingInlineTooltip", resourceCulture);
            }
        }
        
        internal static string Comments_CopyUrl {
            get {
                return ResourceManager.GetString("Comments_CopyUrl", resourceCulture);
            }
        }

        internal static string Comments_CopyUrlTitle {
            get {
                return ResourceManager.GetString("Comments_CopyUrlTitle", resourceCulture);
            }
        }

        internal static string Comments_CopyUrlTooltip {
            get {
                return ResourceManager.GetString("Comments_CopyUrlTooltip", resourceCulture);
            }
        }

        internal static string Comments_Delete {
            get {
                return ResourceManager.GetString("Comments_Delete", resourceCulture);
            }
        }
        
        internal static string Comments_FeatureName {
            get {
                return ResourceManager.GetString("Comments_FeatureName", resourceCulture);
            }
        }
        
        internal static string Comments_HideFullConversationTooltip {
            get {
                return ResourceManager.GetString("Comments_HideFullConversationTooltip", resourceCulture);
            }
        }
        
        internal static string Comments_Minimize {
            get {
                return ResourceManager.GetString("Comments_Minimize", resourceCulture);
            }
        }
        
        internal static string Comments_MissingVisualizationTooltip {
            get {
                return ResourceManager.GetString("Comments_MissingVisualizationTooltip", resourceCulture);
            }
        }
        
        internal static string Comments_NewButtonText {
            get {
                return ResourceManager.GetString("Comments_NewButtonText", resourceCulture);
            }
        }
        
        internal static string Comments_NoVisualFilterDropDownItemText {
            get {
                return ResourceManager.GetString("Comments_NoVisualFilterDropDownItemText", resourceCulture);
            }
        }
        
        internal static string Comments_OpenConversationTooltip {
            get {
                return ResourceManager.GetString("Comments_OpenConversationTooltip", resourceCulture);
            }
        }

        internal static string Comments_ReadMore {
            get {
                return ResourceManager.GetString("Comments_ReadMore", resourceCulture);
            }
        }

        internal static string Comments_ReplyButtonText {
            get {
                return ResourceManager.GetString("Comments_ReplyButtonText", resourceCulture);
            }
        }

        internal static string Comments_ReplyFieldPlaceholder {
            get {
                return ResourceManager.GetString("Comments_ReplyFieldPlaceholder", resourceCulture);
            }
        }
        
        internal static string Comments_ResetVisualizationFilterTooltip {
            get {
                return ResourceManager.GetString("Comments_ResetVisualizationFilterTooltip", resourceCulture);
            }
        }
        
        internal static string Comments_SearchPlaceholderText {
            get {
                return ResourceManager.GetString("Comments_SearchPlaceholderText", resourceCulture);
            }
        }
        
        internal static string Comments_ShowFullConversationTooltip {
            get {
                return ResourceManager.GetString("Comments_ShowFullConversationTooltip", resourceCulture);
            }
        }
        
        internal static string Comments_ViewMoreRepliesText {
            get {
                return ResourceManager.GetString("Comments_ViewMoreRepliesText", resourceCulture);
            }
        }
        
        internal static string Comments_VisualTitlePanelButtonTooltip {
            get {
                return ResourceManager.GetString("Comments_VisualTitlePanelButtonTooltip", resourceCulture);
            }
        }

        internal static string Comments_WriteFieldPlaceholder {
            get {
                return ResourceManager.GetString("Comments_WriteFieldPlaceholder", resourceCulture);
            }
        }

        internal static string CommentsErrorDialogTitle {
            get {
                return ResourceManager.GetString("CommentsErrorDialogTitle", resourceCulture);
            }
        }
        
        internal static string ConnectionPromptPage_SelectValuesOutsideBounds {
            get {
                return ResourceManager.GetString("ConnectionPromptPage_SelectValuesOutsideBounds", resourceCulture);
            }
        }
        
        internal static string Connectivity_AjaxHttp {
            get {
                return ResourceManager.GetString("Connectivity_AjaxHttp", resourceCulture);
            }
        }

        internal static string Connectivity_Offline {
            get {
                return ResourceManager.GetString("Connectivity_Offline", resourceCulture);
            }
        }
        
        internal static string Connectivity_Online {
            get {
                return ResourceManager.GetString("Connectivity_Online", resourceCulture);
            }
        }
        
        internal static string Connectivity_Professional_No_Server {
            get {
                return ResourceManager.GetString("Connectivity_Professional_No_Server", resourceCulture);
            }
        }
        
        internal static string Connectivity_Professional_Tooltip {
            get {
                return ResourceManager.GetString("Connectivity_Professional_Tooltip", resourceCulture);
            }
        }

        internal static string Connectivity_WebSockets {
            get {
                return ResourceManager.GetString("Connectivity_WebSockets", resourceCulture);
            }
        }
        
        internal static string Connectivity_WorkerHost_Tooltip {
            get {
                return ResourceManager.GetString("Connectivity_WorkerHost_Tooltip", resourceCulture);
            }
        }
        
        internal static string ConsentGiveFailedDescription {
            get {
                return ResourceManager.GetString("ConsentGiveFailedDescription", resourceCulture);
            }
        }
        
        internal static string ConsentGiveFailedTitle {
            get {
                return ResourceManager.GetString("ConsentGiveFailedTitle", resourceCulture);
            }
        }
        
        internal static string ConsentRevokeFailedDescription {
            get {
                return ResourceManager.GetString("ConsentRevokeFailedDescription", resourceCulture);
            }
        }
        
        internal static string ConsentRevokeFailedTitle {
            get {
                return ResourceManager.GetString("ConsentRevokeFailedTitle", resourceCulture);
            }
        }
        
        internal static string ConsentTransferFailedDescription {
            get {
                return ResourceManager.GetString("ConsentTransferFailedDescription", resourceCulture);
            }
        }
        
        internal static string ConsentTransferFailedTitle {
            get {
                return ResourceManager.GetString("ConsentTransferFailedTitle", resourceCulture);
            }
        }
        
        internal static string ContentBrowser_Search {
            get {
                return ResourceManager.GetString("ContentBrowser_Search", resourceCulture);
            }
        }
        
        internal static string ContentBrowser_SetDefaultContextMenuItem {
            get {
                return ResourceManager.GetString("ContentBrowser_SetDefaultContextMenuItem", resourceCulture);
            }
        }
        
        internal static string ContentBrowser_SetDefaultContextMenuItemTooltip {
            get {
                return ResourceManager.GetString("ContentBrowser_SetDefaultContextMenuItemTooltip", resourceCulture);
            }
        }
        
        internal static string ContentBrowser_SidebarBrowseLocal {
            get {
                return ResourceManager.GetString("ContentBrowser_SidebarBrowseLocal", resourceCulture);
            }
        }
        
        internal static string ContentBrowser_SidebarConnectTo {
            get {
                return ResourceManager.GetString("ContentBrowser_SidebarConnectTo", resourceCulture);
            }
        }
        
        internal static string ContentBrowser_SidebarLibraryTooltipOffline {
            get {
                return ResourceManager.GetString("ContentBrowser_SidebarLibraryTooltipOffline", resourceCulture);
            }
        }
        
        internal static string ContentBrowser_SidebarOther {
            get {
                return ResourceManager.GetString("ContentBrowser_SidebarOther", resourceCulture);
            }
        }

        internal static string ContentBrowser_SidebarRecommended {
            get {
                return ResourceManager.GetString("ContentBrowser_SidebarRecommended", resourceCulture);
            }
        }

        internal static string ContentBrowser_SidebarRoot {
            get {
                return ResourceManager.GetString("ContentBrowser_SidebarRoot", resourceCulture);
            }
        }
        
        internal static string ContentBrowser_ViewInLibrary_ErrorMessage {
            get {
                return ResourceManager.GetString("ContentBrowser_ViewInLibrary_ErrorMessage", resourceCulture);
            }
        }
        
        internal static string ContentBrowser_ViewInLibrary_ErrorTitle {
            get {
                return ResourceManager.GetString("ContentBrowser_ViewInLibrary_ErrorTitle", resourceCulture);
            }
        }

        internal static string ContentBrowserDetailsClose {
            get {
                return ResourceManager.GetString("ContentBrowserDetailsClose", resourceCulture);
            }
        }
        
        internal static string ContentBrowserDetailsColumns {
            get {
                return ResourceManager.GetString("ContentBrowserDetailsColumns", resourceCulture);
            }
        }
        
        internal static string ContentBrowserDetailsCreatedBy {
            get {
                return ResourceManager.GetString("ContentBrowserDetailsCreatedBy", resourceCulture);
            }
        }
        
        internal static string ContentBrowserDetailsDateAccessed {
            get {
                return ResourceManager.GetString("ContentBrowserDetailsDateAccessed", resourceCulture);
            }
        }

        internal static string ContentBrowserDetailsDateCreated {
            get {
                return ResourceManager.GetString("ContentBrowserDetailsDateCreated", resourceCulture);
            }
        }
        
        internal static string ContentBrowserDetailsDescription {
            get {
                return ResourceManager.GetString("ContentBrowserDetailsDescription", resourceCulture);
            }
        }
        
        internal static string ContentBrowserDetailsEmpty {
            get {
                return ResourceManager.GetString("ContentBrowserDetailsEmpty", resourceCulture);
            }
        }
    }
}
