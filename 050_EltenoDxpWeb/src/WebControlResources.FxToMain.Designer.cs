namespace Elteno.Dxp.Web
{
	internal partial class WebControlResources {
		
		internal static string FxFlyout_Details_NoOutputs {
			get {
				return ResourceManager.GetString("FxFlyout_Details_NoOutputs", resourceCulture);
			}
		}
		
		internal static string FxFlyout_Details_OptionalParameter {
			get {
				return ResourceManager.GetString("FxFlyout_Details_OptionalParameter", resourceCulture);
			}
		}
		
		internal static string FxFlyout_FindLibrary {
			get {
				return ResourceManager.GetString("FxFlyout_FindLibrary", resourceCulture);
			}
		}
		
		internal static string FxFlyout_ResetPreference {
			get {
				return ResourceManager.GetString("FxFlyout_ResetPreference", resourceCulture);
			}
		}
		
		internal static string FxFlyout_SearchText {
			get {
				return ResourceManager.GetString("FxFlyout_SearchText", resourceCulture);
			}
		}
		
		internal static string FxFlyout_StandInTooltip {
			get {
				return ResourceManager.GetString("FxFlyout_StandInTooltip", resourceCulture);
			}
		}
		
		internal static string GenericPromptingProgressDescription {
			get {
				return ResourceManager.GetString("GenericPromptingProgressDescription", resourceCulture);
			}
		}
		
		internal static string GenericPromptingProgressTitle {
			get {
				return ResourceManager.GetString("GenericPromptingProgressTitle", resourceCulture);
			}
		}
		
		internal static string GroupFromMarked_CategoryLabel {
			get {
				return ResourceManager.GetString("GroupFromMarked_CategoryLabel", resourceCulture);
			}
		}

		internal static string GroupFromMarked_ChooseColumnsLabel {
			get {
				return ResourceManager.GetString("GroupFromMarked_ChooseColumnsLabel", resourceCulture);
			}
		}
		
		internal static string GroupFromMarked_GroupingProgressDescription {
			get {
				return ResourceManager.GetString("GroupFromMarked_GroupingProgressDescription", resourceCulture);
			}
		}
		
		internal static string GroupFromMarked_NameInUseErrorMessage {
			get {
				return ResourceManager.GetString("GroupFromMarked_NameInUseErrorMessage", resourceCulture);
			}
		}
		
		internal static string GroupFromMarked_RetrievingProgressDescription {
			get {
				return ResourceManager.GetString("GroupFromMarked_RetrievingProgressDescription", resourceCulture);
			}
		}
		
		internal static string GroupFromMarked_SelectedValuesLabel {
			get {
				return ResourceManager.GetString("GroupFromMarked_SelectedValuesLabel", resourceCulture);
			}
		}
		
		internal static string GroupFromMarked_Title {
			get {
				return ResourceManager.GetString("GroupFromMarked_Title", resourceCulture);
			}
		}
		
		internal static string GroupFromMarked_UsedAxisLabel {
			get {
				return ResourceManager.GetString("GroupFromMarked_UsedAxisLabel", resourceCulture);
			}
		}
		
		internal static string GroupMarked_andMoreFormatString {
			get {
				return ResourceManager.GetString("GroupMarked_andMoreFormatString", resourceCulture);
			}
		}
		
		internal static string GroupMarkedNullValueText {
			get {
				return ResourceManager.GetString("GroupMarkedNullValueText", resourceCulture);
			}
		}
		
		internal static string GroupMarkedWebControl_Creating_group_from_marking_was_unsuccessful__please_try_again {
			get {
				return ResourceManager.GetString("GroupMarkedWebControl_Creating_group_from_marking_was_unsuccessful__please_try_again" +
						"", resourceCulture);
			}
		}
		
		internal static string GroupMarkedWebControl_Group_from_marking_was_unsuccessful {
			get {
				return ResourceManager.GetString("GroupMarkedWebControl_Group_from_marking_was_unsuccessful", resourceCulture);
			}
		}
		
		internal static string HeatMapClusteringCircularDependencyMessage {
			get {
				return ResourceManager.GetString("HeatMapClusteringCircularDependencyMessage", resourceCulture);
			}
		}
		
		internal static string HeatMapClusteringDescription {
			get {
				return ResourceManager.GetString("HeatMapClusteringDescription", resourceCulture);
			}
		}
		
		internal static string HeatMapClusteringTitle {
			get {
				return ResourceManager.GetString("HeatMapClusteringTitle", resourceCulture);
			}
		}
		
		internal static string HeatMapColumnUpdateWebErrorTitle {
			get {
				return ResourceManager.GetString("HeatMapColumnUpdateWebErrorTitle", resourceCulture);
			}
		}
		
		internal static string HeatMapRowUpdateWebErrorTitle {
			get {
				return ResourceManager.GetString("HeatMapRowUpdateWebErrorTitle", resourceCulture);
			}
		}
		
		internal static string HeatMapUpdateColumnClustering {
			get {
				return ResourceManager.GetString("HeatMapUpdateColumnClustering", resourceCulture);
			}
		}
		
		internal static string HeatMapUpdateRowClustering {
			get {
				return ResourceManager.GetString("HeatMapUpdateRowClustering", resourceCulture);
			}
		}
		
		internal static string Help {
			get {
				return ResourceManager.GetString("Help", resourceCulture);
			}
		}
		
		internal static string HelpMenuItemTitle {
			get {
				return ResourceManager.GetString("HelpMenuItemTitle", resourceCulture);
			}
		}
		
		internal static string HierarchyFilter_LargeSearchResultWarning {
			get {
				return ResourceManager.GetString("HierarchyFilter_LargeSearchResultWarning", resourceCulture);
			}
		}
		
		internal static string HierarchyFilter_LargeSearchResultWarning_Title {
			get {
				return ResourceManager.GetString("HierarchyFilter_LargeSearchResultWarning_Title", resourceCulture);
			}
		}
		
		internal static string HierarchyFilterDeselectAll {
			get {
				return ResourceManager.GetString("HierarchyFilterDeselectAll", resourceCulture);
			}
		}
		
		internal static string HierarchyFilterDeselectNegatedSearchResult {
			get {
				return ResourceManager.GetString("HierarchyFilterDeselectNegatedSearchResult", resourceCulture);
			}
		}
		
		internal static string HierarchyFilterDeselectOthers {
			get {
				return ResourceManager.GetString("HierarchyFilterDeselectOthers", resourceCulture);
			}
		}
		
		internal static string HierarchyFilterDeselectSearchResult {
			get {
				return ResourceManager.GetString("HierarchyFilterDeselectSearchResult", resourceCulture);
			}
		}
		
		internal static string HierarchyFilterSearchResult {
			get {
				return ResourceManager.GetString("HierarchyFilterSearchResult", resourceCulture);
			}
		}
		
		internal static string HierarchyFilterSelectAll {
			get {
				return ResourceManager.GetString("HierarchyFilterSelectAll", resourceCulture);
			}
		}
		
		internal static string HierarchyFilterSelectNegatedSearchResult {
			get {
				return ResourceManager.GetString("HierarchyFilterSelectNegatedSearchResult", resourceCulture);
			}
		}
		
		internal static string HierarchyFilterSelectSearchResult {
			get {
				return ResourceManager.GetString("HierarchyFilterSelectSearchResult", resourceCulture);
			}
		}
		
		internal static string HorizontalLegend_AlignCenter {
			get {
				return ResourceManager.GetString("HorizontalLegend_AlignCenter", resourceCulture);
			}
		}
		
		internal static string HorizontalLegend_AlignLeft {
			get {
				return ResourceManager.GetString("HorizontalLegend_AlignLeft", resourceCulture);
			}
		}
		
		internal static string HorizontalLegend_AlignRight {
			get {
				return ResourceManager.GetString("HorizontalLegend_AlignRight", resourceCulture);
			}
		}
		
		internal static string HorizontalLegend_PositionBottom {
			get {
				return ResourceManager.GetString("HorizontalLegend_PositionBottom", resourceCulture);
			}
		}
		
		internal static string HorizontalLegend_PositionTop {
			get {
				return ResourceManager.GetString("HorizontalLegend_PositionTop", resourceCulture);
			}
		}
		
		internal static string HtmlExportToolMenuText {
			get {
				return ResourceManager.GetString("HtmlExportToolMenuText", resourceCulture);
			}
		}
		
		internal static string InformationFlowVerification_PreprocessorFailed {
			get {
				return ResourceManager.GetString("InformationFlowVerification_PreprocessorFailed", resourceCulture);
			}
		}
		
		internal static string InformationServicesDataSourceLogin_Title {
			get {
				return ResourceManager.GetString("InformationServicesDataSourceLogin_Title", resourceCulture);
			}
		}
		
		internal static string InputMouse {
			get {
				return ResourceManager.GetString("InputMouse", resourceCulture);
			}
		}
		
		internal static string InputTouch {
			get {
				return ResourceManager.GetString("InputTouch", resourceCulture);
			}
		}
		
		internal static string InsertCalculatedColumnProgressDescription {
			get {
				return ResourceManager.GetString("InsertCalculatedColumnProgressDescription", resourceCulture);
			}
		}
		
		internal static string InsertCalculatedColumnProgressTitle {
			get {
				return ResourceManager.GetString("InsertCalculatedColumnProgressTitle", resourceCulture);
			}
		}
		
		internal static string Insights_Analyzing {
			get {
				return ResourceManager.GetString("Insights_Analyzing", resourceCulture);
			}
		}
		
		internal static string Insights_Found {
			get {
				return ResourceManager.GetString("Insights_Found", resourceCulture);
			}
		}
		
		internal static string Insights_MarkedInsightsFound {
			get {
				return ResourceManager.GetString("Insights_MarkedInsightsFound", resourceCulture);
			}
		}
		
		internal static string Insights_MarkedInsightsNotFound {
			get {
				return ResourceManager.GetString("Insights_MarkedInsightsNotFound", resourceCulture);
			}
		}
		
		internal static string Insights_Reload {
			get {
				return ResourceManager.GetString("Insights_Reload", resourceCulture);
			}
		}
		
		internal static string Insights_SmallMarking {
			get {
				return ResourceManager.GetString("Insights_SmallMarking", resourceCulture);
			}
		}
		
		internal static string IntSpinnerDecrementTooltip {
			get {
				return ResourceManager.GetString("IntSpinnerDecrementTooltip", resourceCulture);
			}
		}
		
		internal static string IntSpinnerIncrementTooltip {
			get {
				return ResourceManager.GetString("IntSpinnerIncrementTooltip", resourceCulture);
			}
		}
		
		internal static string InvalidPropertyValue {
			get {
				return ResourceManager.GetString("InvalidPropertyValue", resourceCulture);
			}
		}
		
		internal static string InvokeExternalAction_Success_Description {
			get {
				return ResourceManager.GetString("InvokeExternalAction_Success_Description", resourceCulture);
			}
		}
		
		internal static string InvokeExternalActionWebView_Fail_Message {
			get {
				return ResourceManager.GetString("InvokeExternalActionWebView_Fail_Message", resourceCulture);
			}
		}
		
		internal static string InvokeExternalActionWebView_Success_Message {
			get {
				return ResourceManager.GetString("InvokeExternalActionWebView_Success_Message", resourceCulture);
			}
		}
		
		internal static string KpiChartDropDownMenuItem_AddKpi {
			get {
				return ResourceManager.GetString("KpiChartDropDownMenuItem_AddKpi", resourceCulture);
			}
		}
		
		internal static string KpiChartDropDownMenuItem_Alphabetical {
			get {
				return ResourceManager.GetString("KpiChartDropDownMenuItem_Alphabetical", resourceCulture);
			}
		}
		
		internal static string KpiChartDropDownMenuItem_BestFirst {
			get {
				return ResourceManager.GetString("KpiChartDropDownMenuItem_BestFirst", resourceCulture);
			}
		}
		
		internal static string KpiChartDropDownMenuItem_BestWorstExplanationTooltip {
			get {
				return ResourceManager.GetString("KpiChartDropDownMenuItem_BestWorstExplanationTooltip", resourceCulture);
			}
		}
		
		internal static string KpiChartDropDownMenuItem_DuplicateKpi {
			get {
				return ResourceManager.GetString("KpiChartDropDownMenuItem_DuplicateKpi", resourceCulture);
			}
		}
		
		internal static string KpiChartDropDownMenuItem_NoSorting {
			get {
				return ResourceManager.GetString("KpiChartDropDownMenuItem_NoSorting", resourceCulture);
			}
		}
		
		internal static string KpiChartDropDownMenuItem_RemoveKpi {
			get {
				return ResourceManager.GetString("KpiChartDropDownMenuItem_RemoveKpi", resourceCulture);
			}
		}
		
		internal static string KpiChartDropDownMenuItem_ReversedAlphabetical {
			get {
				return ResourceManager.GetString("KpiChartDropDownMenuItem_ReversedAlphabetical", resourceCulture);
			}
		}
		
		internal static string KpiChartDropDownMenuItem_SortOrder {
			get {
				return ResourceManager.GetString("KpiChartDropDownMenuItem_SortOrder", resourceCulture);
			}
		}
		
		internal static string KpiChartDropDownMenuItem_WorstFirst {
			get {
				return ResourceManager.GetString("KpiChartDropDownMenuItem_WorstFirst", resourceCulture);
			}
		}
		
		internal static string LandingPageDownloadButton {
			get {
				return ResourceManager.GetString("LandingPageDownloadButton", resourceCulture);
			}
		}
		
		internal static string LandingPageHeader {
			get {
				return ResourceManager.GetString("LandingPageHeader", resourceCulture);
			}
		}
		
		internal static string LandingPagePlusPart1 {
			get {
				return ResourceManager.GetString("LandingPagePlusPart1", resourceCulture);
			}
		}
		
		internal static string LandingPagePlusPart2 {
			get {
				return ResourceManager.GetString("LandingPagePlusPart2", resourceCulture);
			}
		}
		
		internal static string LandingPageText {
			get {
				return ResourceManager.GetString("LandingPageText", resourceCulture);
			}
		}
		
		internal static string LandingPageTutorialsInfoText {
			get {
				return ResourceManager.GetString("LandingPageTutorialsInfoText", resourceCulture);
			}
		}
		
		internal static string LandingPageTutorialsLink {
			get {
				return ResourceManager.GetString("LandingPageTutorialsLink", resourceCulture);
			}
		}
		
		internal static string LandingPageTutorialsLinkText {
			get {
				return ResourceManager.GetString("LandingPageTutorialsLinkText", resourceCulture);
			}
		}
		
		internal static string LandingPageTutorialsTitleText {
			get {
				return ResourceManager.GetString("LandingPageTutorialsTitleText", resourceCulture);
			}
		}
		
		internal static string LandingPageUsersGuideInfoText {
			get {
				return ResourceManager.GetString("LandingPageUsersGuideInfoText", resourceCulture);
			}
		}
		
		internal static string LandingPageUsersGuideLinkText {
			get {
				return ResourceManager.GetString("LandingPageUsersGuideLinkText", resourceCulture);
			}
		}
		
		internal static string LandingPageUsersGuideTitleText {
			get {
				return ResourceManager.GetString("LandingPageUsersGuideTitleText", resourceCulture);
			}
		}
		
		internal static string LeftbarActions {
			get {
				return ResourceManager.GetString("LeftbarActions", resourceCulture);
			}
		}
		
		internal static string LeftbarDataCanvas {
			get {
				return ResourceManager.GetString("LeftbarDataCanvas", resourceCulture);
			}
		}
		
		internal static string LeftbarDataInAnalysis {
			get {
				return ResourceManager.GetString("LeftbarDataInAnalysis", resourceCulture);
			}
		}
		
		internal static string LeftbarFilesAndData {
			get {
				return ResourceManager.GetString("LeftbarFilesAndData", resourceCulture);
			}
		}
		
		internal static string LeftbarFx {
			get {
				return ResourceManager.GetString("LeftbarFx", resourceCulture);
			}
		}
		
		internal static string LeftbarVisualizationTypes {
			get {
				return ResourceManager.GetString("LeftbarVisualizationTypes", resourceCulture);
			}
		}
		
		internal static string Legend_MoreItems {
			get {
				return ResourceManager.GetString("Legend_MoreItems", resourceCulture);
			}
		}
		
		internal static string Legend_ShowValuesHorizontally {
			get {
				return ResourceManager.GetString("Legend_ShowValuesHorizontally", resourceCulture);
			}
		}
		
		internal static string Legend_ShowValuesVertically {
			get {
				return ResourceManager.GetString("Legend_ShowValuesVertically", resourceCulture);
			}
		}
		
		internal static string LegendButtonTooltipText {
			get {
				return ResourceManager.GetString("LegendButtonTooltipText", resourceCulture);
			}
		}
		
		internal static string LibraryBrowserUploadMaxFile {
			get {
				return ResourceManager.GetString("LibraryBrowserUploadMaxFile", resourceCulture);
			}
		}
		
		internal static string LibraryFolderEmptyText {
			get {
				return ResourceManager.GetString("LibraryFolderEmptyText", resourceCulture);
			}
		}
		
		internal static string LibraryInsufficientPermissions {
			get {
				return ResourceManager.GetString("LibraryInsufficientPermissions", resourceCulture);
			}
		}
		
		internal static string LibraryItemTypeDisplayName_AnalysisDxp {
			get {
				return ResourceManager.GetString("LibraryItemTypeDisplayName_AnalysisDxp", resourceCulture);
			}
		}
		
		internal static string LibraryItemTypeDisplayName_ConnectionDataSource {
			get {
				return ResourceManager.GetString("LibraryItemTypeDisplayName_ConnectionDataSource", resourceCulture);
			}
		}
		
		internal static string LibraryItemTypeDisplayName_DataConnection {
			get {
				return ResourceManager.GetString("LibraryItemTypeDisplayName_DataConnection", resourceCulture);
			}
		}
		
		internal static string LibraryItemTypeDisplayName_DataFunction {
			get {
				return ResourceManager.GetString("LibraryItemTypeDisplayName_DataFunction", resourceCulture);
			}
		}
		
		internal static string LibraryItemTypeDisplayName_InformationLink {
			get {
				return ResourceManager.GetString("LibraryItemTypeDisplayName_InformationLink", resourceCulture);
			}
		}
		
		internal static string LibraryItemTypeDisplayName_Sbdf {
			get {
				return ResourceManager.GetString("LibraryItemTypeDisplayName_Sbdf", resourceCulture);
			}
		}
		
		internal static string LibraryItemTypeFolder {
			get {
				return ResourceManager.GetString("LibraryItemTypeFolder", resourceCulture);
			}
		}
		
		internal static string LibraryItemTypeItem {
			get {
				return ResourceManager.GetString("LibraryItemTypeItem", resourceCulture);
			}
		}
		
		internal static string LibraryItemViewDetailsInsufficientPermissions {
			get {
				return ResourceManager.GetString("LibraryItemViewDetailsInsufficientPermissions", resourceCulture);
			}
		}
		
		internal static string LibraryNoDataInFolderText {
			get {
				return ResourceManager.GetString("LibraryNoDataInFolderText", resourceCulture);
			}
		}
		
		internal static string LibraryNoDeletePermission {
			get {
				return ResourceManager.GetString("LibraryNoDeletePermission", resourceCulture);
			}
		}
		
		internal static string LibraryNoRenameDuringNewFolder {
			get {
				return ResourceManager.GetString("LibraryNoRenameDuringNewFolder", resourceCulture);
			}
		}
		
		internal static string LibraryNoRenameDuringSearchState {
			get {
				return ResourceManager.GetString("LibraryNoRenameDuringSearchState", resourceCulture);
			}
		}
		
		internal static string LibraryNoRenamePermission {
			get {
				return ResourceManager.GetString("LibraryNoRenamePermission", resourceCulture);
			}
		}
		
		internal static string LibrarySortingModified {
			get {
				return ResourceManager.GetString("LibrarySortingModified", resourceCulture);
			}
		}
		
		internal static string LibrarySortingName {
			get {
				return ResourceManager.GetString("LibrarySortingName", resourceCulture);
			}
		}
		
		internal static string LibrarySortingType {
			get {
				return ResourceManager.GetString("LibrarySortingType", resourceCulture);
			}
		}
		
		internal static string LinkToBookmark {
			get {
				return ResourceManager.GetString("LinkToBookmark", resourceCulture);
			}
		}
		
		internal static string LinkToComment {
			get {
				return ResourceManager.GetString("LinkToComment", resourceCulture);
			}
		}
		
		internal static string ListPanel_CreateTagCollection {
			get {
				return ResourceManager.GetString("ListPanel_CreateTagCollection", resourceCulture);
			}
		}
		
		internal static string ListPanel_LockedInstance {
			get {
				return ResourceManager.GetString("ListPanel_LockedInstance", resourceCulture);
			}
		}
		
		internal static string ListPanel_Menu {
			get {
				return ResourceManager.GetString("ListPanel_Menu", resourceCulture);
			}
		}
		
		internal static string ListPanel_NewListFromLogic {
			get {
				return ResourceManager.GetString("ListPanel_NewListFromLogic", resourceCulture);
			}
		}
		
		internal static string ListPanel_NewListFromMarked {
			get {
				return ResourceManager.GetString("ListPanel_NewListFromMarked", resourceCulture);
			}
		}
		
		internal static string ListPanel_ToggleSearch {
			get {
				return ResourceManager.GetString("ListPanel_ToggleSearch", resourceCulture);
			}
		}
		
		internal static string ListPanelDisplayName {
			get {
				return ResourceManager.GetString("ListPanelDisplayName", resourceCulture);
			}
		}
		
		internal static string LoadDataTitle {
			get {
				return ResourceManager.GetString("LoadDataTitle", resourceCulture);
			}
		}
		
		internal static string LogoutConfirmationDialogTitle {
			get {
				return ResourceManager.GetString("LogoutConfirmationDialogTitle", resourceCulture);
			}
		}
		
		internal static string LogoutConfirmationText {
			get {
				return ResourceManager.GetString("LogoutConfirmationText", resourceCulture);
			}
		}
		
		internal static string LogoutConfirmationTitle {
			get {
				return ResourceManager.GetString("LogoutConfirmationTitle", resourceCulture);
			}
		}
		
		internal static string LogOutMenuItemTitle {
			get {
				return ResourceManager.GetString("LogOutMenuItemTitle", resourceCulture);
			}
		}
		
		internal static string MainFormAccount {
			get {
				return ResourceManager.GetString("MainFormAccount", resourceCulture);
			}
		}
		
		internal static string MainFormAdditionalHelpTopics {
			get {
				return ResourceManager.GetString("MainFormAdditionalHelpTopics", resourceCulture);
			}
		}
		
		internal static string MainFormAddVisualization {
			get {
				return ResourceManager.GetString("MainFormAddVisualization", resourceCulture);
			}
		}
		
		internal static string MainFormAdministrationManager {
			get {
				return ResourceManager.GetString("MainFormAdministrationManager", resourceCulture);
			}
		}
		
		internal static string MainFormAnalysisProperties {
			get {
				return ResourceManager.GetString("MainFormAnalysisProperties", resourceCulture);
			}
		}
		
		internal static string MainFormApplyFilterOrganization {
			get {
				return ResourceManager.GetString("MainFormApplyFilterOrganization", resourceCulture);
			}
		}
		
		internal static string MainFormArrangeEvenly {
			get {
				return ResourceManager.GetString("MainFormArrangeEvenly", resourceCulture);
			}
		}
		
		internal static string MainFormArrangeMaximizeActive {
			get {
				return ResourceManager.GetString("MainFormArrangeMaximizeActive", resourceCulture);
			}
		}
		
		internal static string MainFormArrangeSideBySide {
			get {
				return ResourceManager.GetString("MainFormArrangeSideBySide", resourceCulture);
			}
		}
		
		internal static string MainFormArrangeStacked {
			get {
				return ResourceManager.GetString("MainFormArrangeStacked", resourceCulture);
			}
		}
		
		internal static string MainFormArrangeVisualizations {
			get {
				return ResourceManager.GetString("MainFormArrangeVisualizations", resourceCulture);
			}
		}
		
		internal static string MainFormBrowserReload {
			get {
				return ResourceManager.GetString("MainFormBrowserReload", resourceCulture);
			}
		}
		
		internal static string MainFormChangePassword {
			get {
				return ResourceManager.GetString("MainFormChangePassword", resourceCulture);
			}
		}
		
		internal static string MainFormClose {
			get {
				return ResourceManager.GetString("MainFormClose", resourceCulture);
			}
		}
		
		internal static string MainFormColumnProperties {
			get {
				return ResourceManager.GetString("MainFormColumnProperties", resourceCulture);
			}
		}
		
		internal static string MainFormCommentsModeToggle {
			get {
				return ResourceManager.GetString("MainFormCommentsModeToggle", resourceCulture);
			}
		}
		
		internal static string MainFormContextMenuPageNavigation {
			get {
				return ResourceManager.GetString("MainFormContextMenuPageNavigation", resourceCulture);
			}
		}
		
		internal static string MainFormCopy {
			get {
				return ResourceManager.GetString("MainFormCopy", resourceCulture);
			}
		}
		
		internal static string MainFormCopyBrowserUrl {
			get {
				return ResourceManager.GetString("MainFormCopyBrowserUrl", resourceCulture);
			}
		}
		
		internal static string MainFormCopySpecial {
			get {
				return ResourceManager.GetString("MainFormCopySpecial", resourceCulture);
			}
		}
		
		internal static string MainFormCopySpecialActivePage {
			get {
				return ResourceManager.GetString("MainFormCopySpecialActivePage", resourceCulture);
			}
		}
		
		internal static string MainFormCopySpecialActiveVisualization {
			get {
				return ResourceManager.GetString("MainFormCopySpecialActiveVisualization", resourceCulture);
			}
		}
		
		internal static string MainFormCopySpecialActiveVisualizationImage {
			get {
				return ResourceManager.GetString("MainFormCopySpecialActiveVisualizationImage", resourceCulture);
			}
		}
		
		internal static string MainFormCopySpecialAllRows {
			get {
				return ResourceManager.GetString("MainFormCopySpecialAllRows", resourceCulture);
			}
		}
		
		internal static string MainFormCopySpecialDataForAllItems {
			get {
				return ResourceManager.GetString("MainFormCopySpecialDataForAllItems", resourceCulture);
			}
		}
		
		internal static string MainFormCopySpecialDataForMarkedItems {
			get {
				return ResourceManager.GetString("MainFormCopySpecialDataForMarkedItems", resourceCulture);
			}
		}
		
		internal static string MainFormCopySpecialFilteredRows {
			get {
				return ResourceManager.GetString("MainFormCopySpecialFilteredRows", resourceCulture);
			}
		}
		
		internal static string MainFormCopySpecialMarkedRows {
			get {
				return ResourceManager.GetString("MainFormCopySpecialMarkedRows", resourceCulture);
			}
		}
		
		internal static string MainFormCreateVisualizationMod {
			get {
				return ResourceManager.GetString("MainFormCreateVisualizationMod", resourceCulture);
			}
		}
		
		internal static string MainFormDataCanvas {
			get {
				return ResourceManager.GetString("MainFormDataCanvas", resourceCulture);
			}
		}

		internal static string MainFormDataConnectionProperties {
			get {
				return ResourceManager.GetString("MainFormDataConnectionProperties", resourceCulture);
			}
		}
		
		internal static string MainFormDataFunctionProperties {
			get {
				return ResourceManager.GetString("MainFormDataFunctionProperties", resourceCulture);
			}
		}
		
		internal static string MainFormDataMenu {
			get {
				return ResourceManager.GetString("MainFormDataMenu", resourceCulture);
			}
		}
		
		internal static string MainFormDataTableProperties {
			get {
				return ResourceManager.GetString("MainFormDataTableProperties", resourceCulture);
			}
		}
		
		internal static string MainFormDelete {
			get {
				return ResourceManager.GetString("MainFormDelete", resourceCulture);
			}
		}
		
		internal static string MainFormDeleteActivePage {
			get {
				return ResourceManager.GetString("MainFormDeleteActivePage", resourceCulture);
			}
		}
		
		internal static string MainFormDeveloperTools {
			get {
				return ResourceManager.GetString("MainFormDeveloperTools", resourceCulture);
			}
		}
		
		internal static string MainFormDevelopmentMenu {
			get {
				return ResourceManager.GetString("MainFormDevelopmentMenu", resourceCulture);
			}
		}
		
		internal static string MainFormDisableModsDeveloperMode {
			get {
				return ResourceManager.GetString("MainFormDisableModsDeveloperMode", resourceCulture);
			}
		}
		
		internal static string MainFormDuplicatePage {
			get {
				return ResourceManager.GetString("MainFormDuplicatePage", resourceCulture);
			}
		}
		
		internal static string MainFormDuplicateVisualization {
			get {
				return ResourceManager.GetString("MainFormDuplicateVisualization", resourceCulture);
			}
		}
		
		internal static string MainFormEditFixedSplitterPositions {
			get {
				return ResourceManager.GetString("MainFormEditFixedSplitterPositions", resourceCulture);
			}
		}
		
		internal static string MainFormEditMenu {
			get {
				return ResourceManager.GetString("MainFormEditMenu", resourceCulture);
			}
		}
		
		internal static string MainFormEnableModsDeveloperMode {
			get {
				return ResourceManager.GetString("MainFormEnableModsDeveloperMode", resourceCulture);
			}
		}
		
		internal static string MainFormExit {
			get {
				return ResourceManager.GetString("MainFormExit", resourceCulture);
			}
		}
		
		internal static string MainFormExport {
			get {
				return ResourceManager.GetString("MainFormExport", resourceCulture);
			}
		}
		
		internal static string MainFormExportData {
			get {
				return ResourceManager.GetString("MainFormExportData", resourceCulture);
			}
		}
		
		internal static string MainFormExportDataToLibrary {
			get {
				return ResourceManager.GetString("MainFormExportDataToLibrary", resourceCulture);
			}
		}
		
		internal static string MainFormExportVisualizationToImage {
			get {
				return ResourceManager.GetString("MainFormExportVisualizationToImage", resourceCulture);
			}
		}


        internal static string MainFormFileMenu
        {
            get
            {
                return ResourceManager.GetString("MainFormFileMenu", resourceCulture);
            }
        }

        internal static string MainFormFilterings
        {
            get
            {
                return ResourceManager.GetString("MainFormFilterings", resourceCulture);
            }
        }
        
        internal static string MainFormFilterTo
        {
            get
            {
                return ResourceManager.GetString("MainFormFilterTo", resourceCulture);
            }
        }
        
        internal static string MainFormFind
        {
            get
            {
                return ResourceManager.GetString("MainFormFind", resourceCulture);
            }
        }
        
        internal static string MainFormHelpDownloads
        {
            get
            {
                return ResourceManager.GetString("MainFormHelpDownloads", resourceCulture);
            }
        }
        
        internal static string MainFormHelpMenu
        {
            get
            {
                return ResourceManager.GetString("MainFormHelpMenu", resourceCulture);
            }
        }
        
        internal static string MainFormHelpTopics
        {
            get
            {
                return ResourceManager.GetString("MainFormHelpTopics", resourceCulture);
            }
        }
        
        internal static string MainFormImportStyleFromFile
        {
            get
            {
                return ResourceManager.GetString("MainFormImportStyleFromFile", resourceCulture);
            }
        }
        
        internal static string MainFormImportStyleFromLibrary
        {
            get
            {
                return ResourceManager.GetString("MainFormImportStyleFromLibrary", resourceCulture);
            }
        }
        
        internal static string MainFormInformationDesigner
        {
            get
            {
                return ResourceManager.GetString("MainFormInformationDesigner", resourceCulture);
            }
        }
        
        internal static string MainFormInsertMenu
        {
            get
            {
                return ResourceManager.GetString("MainFormInsertMenu", resourceCulture);
            }
        }

        internal static string MainFormInsertNewVisualizationBarChart
        {
            get
            {
                return ResourceManager.GetString("MainFormInsertNewVisualizationBarChart", resourceCulture);
            }
        }

        internal static string MainFormInsertNewVisualizationBoxPlot
        {
            get
            {
                return ResourceManager.GetString("MainFormInsertNewVisualizationBoxPlot", resourceCulture);
            }
        }

        internal static string MainFormInsertNewVisualizationCombinationChart
        {
            get
            {
                return ResourceManager.GetString("MainFormInsertNewVisualizationCombinationChart", resourceCulture);
            }
        }

        internal static string MainFormInsertNewVisualizationCrossTable
        {
            get
            {
                return ResourceManager.GetString("MainFormInsertNewVisualizationCrossTable", resourceCulture);
            }
        }

        internal static string MainFormInsertNewVisualizationGraphicalTable
        {
            get
            {
                return ResourceManager.GetString("MainFormInsertNewVisualizationGraphicalTable", resourceCulture);
            }
        }

        internal static string MainFormInsertNewVisualizationHeatMap
        {
            get
            {
                return ResourceManager.GetString("MainFormInsertNewVisualizationHeatMap", resourceCulture);
            }
        }

        internal static string MainFormInsertNewVisualizationKpiChart
        {
            get
            {
                return ResourceManager.GetString("MainFormInsertNewVisualizationKpiChart", resourceCulture);
            }
        }
	}
}
