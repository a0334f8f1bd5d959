namespace Elteno.Dxp.Web {
    internal partial class WebControlResources {

        internal static string ModsDev_ProgressConnecting {
            get {
                return ResourceManager.GetString("ModsDev_ProgressConnecting", resourceCulture);
            }
        }

        internal static string ModsDev_ReloadBtn {
            get {
                return ResourceManager.GetString("ModsDev_ReloadBtn", resourceCulture);
            }
        }

        internal static string ModsDev_ReloadManifestBtn {
            get {
                return ResourceManager.GetString("ModsDev_ReloadManifestBtn", resourceCulture);
            }
        }

        internal static string ModsDev_SaveDisabledTooltip {
            get {
                return ResourceManager.GetString("ModsDev_SaveDisabledTooltip", resourceCulture);
            }
        }

        internal static string ModsDev_SaveLibraryBtn {
            get {
                return ResourceManager.GetString("ModsDev_SaveLibraryBtn", resourceCulture);
            }
        }

        internal static string ModsDev_SaveLocalBtn {
            get {
                return ResourceManager.GetString("ModsDev_SaveLocalBtn", resourceCulture);
            }
        }

        internal static string ModsDev_StatusConnected {
            get {
                return ResourceManager.GetString("ModsDev_StatusConnected", resourceCulture);
            }
        }

        internal static string ModsDev_StatusEmbedded {
            get {
                return ResourceManager.GetString("ModsDev_StatusEmbedded", resourceCulture);
            }
        }

        internal static string ModsDocumentationGitUrl {
            get {
                return ResourceManager.GetString("ModsDocumentationGitUrl", resourceCulture);
            }
        }

        internal static string ModsDocumentationUrl {
            get {
                return ResourceManager.GetString("ModsDocumentationUrl", resourceCulture);
            }
        }

        internal static string ModsLoader_ErrReadFile {
            get {
                return ResourceManager.GetString("ModsLoader_ErrReadFile", resourceCulture);
            }
        }

        internal static string ModsLoader_ErrReadFileTitle {
            get {
                return ResourceManager.GetString("ModsLoader_ErrReadFileTitle", resourceCulture);
            }
        }

        internal static string ModsLoader_ErrReadManifest {
            get {
                return ResourceManager.GetString("ModsLoader_ErrReadManifest", resourceCulture);
            }
        }

        internal static string ModsLoader_ErrReadManifestTitle {
            get {
                return ResourceManager.GetString("ModsLoader_ErrReadManifestTitle", resourceCulture);
            }
        }

        internal static string ModsLoader_ErrUpload {
            get {
                return ResourceManager.GetString("ModsLoader_ErrUpload", resourceCulture);
            }
        }

        internal static string ModsLoader_ErrUploadTitle {
            get {
                return ResourceManager.GetString("ModsLoader_ErrUploadTitle", resourceCulture);
            }
        }

        internal static string ModsUntrusted_ButtonText {
            get {
                return ResourceManager.GetString("ModsUntrusted_ButtonText", resourceCulture);
            }
        }

        internal static string ModsUntrusted_Heading {
            get {
                return ResourceManager.GetString("ModsUntrusted_Heading", resourceCulture);
            }
        }

        internal static string ModWebControl_CreateExportView___No_mod_loaded {
            get {
                return ResourceManager.GetString("ModWebControl_CreateExportView___No_mod_loaded", resourceCulture);
            }
        }

        internal static string ModWebControl_CreateExportView___The_mod_is_not_trusted {
            get {
                return ResourceManager.GetString("ModWebControl_CreateExportView___The_mod_is_not_trusted", resourceCulture);
            }
        }

        internal static string MultipleViews_LockedWindowText {
            get {
                return ResourceManager.GetString("MultipleViews_LockedWindowText", resourceCulture);
            }
        }

        internal static string MultipleViews_LockedWindowTitle {
            get {
                return ResourceManager.GetString("MultipleViews_LockedWindowTitle", resourceCulture);
            }
        }

        internal static string NavigationBar3D_Reset {
            get {
                return ResourceManager.GetString("NavigationBar3D_Reset", resourceCulture);
            }
        }

        internal static string NavigationBar3D_Rotate {
            get {
                return ResourceManager.GetString("NavigationBar3D_Rotate", resourceCulture);
            }
        }

        internal static string NavigationBar3D_ZoomIn {
            get {
                return ResourceManager.GetString("NavigationBar3D_ZoomIn", resourceCulture);
            }
        }

        internal static string NavigationBar3D_ZoomOut {
            get {
                return ResourceManager.GetString("NavigationBar3D_ZoomOut", resourceCulture);
            }
        }

        internal static string NavigationPanDown {
            get {
                return ResourceManager.GetString("NavigationPanDown", resourceCulture);
            }
        }

        internal static string NavigationPanLeft {
            get {
                return ResourceManager.GetString("NavigationPanLeft", resourceCulture);
            }
        }

        internal static string NavigationPanRight {
            get {
                return ResourceManager.GetString("NavigationPanRight", resourceCulture);
            }
        }

        internal static string NavigationPanUp {
            get {
                return ResourceManager.GetString("NavigationPanUp", resourceCulture);
            }
        }

        internal static string NavigationReset {
            get {
                return ResourceManager.GetString("NavigationReset", resourceCulture);
            }
        }

        internal static string NavigationZoomIn {
            get {
                return ResourceManager.GetString("NavigationZoomIn", resourceCulture);
            }
        }

        internal static string NavigationZoomOut {
            get {
                return ResourceManager.GetString("NavigationZoomOut", resourceCulture);
            }
        }

        internal static string NavOnTop {
            get {
                return ResourceManager.GetString("NavOnTop", resourceCulture);
            }
        }

        internal static string NewDataPropertyButtonTitle {
            get {
                return ResourceManager.GetString("NewDataPropertyButtonTitle", resourceCulture);
            }
        }

        internal static string NextButtonText {
            get {
                return ResourceManager.GetString("NextButtonText", resourceCulture);
            }
        }

        internal static string NoButtonText {
            get {
                return ResourceManager.GetString("NoButtonText", resourceCulture);
            }
        }

        internal static string NodeIssuesTooltip {
            get {
                return ResourceManager.GetString("NodeIssuesTooltip", resourceCulture);
            }
        }

        internal static string NoFavoritesAdded {
            get {
                return ResourceManager.GetString("NoFavoritesAdded", resourceCulture);
            }
        }

        internal static string Notification_Details {
            get {
                return ResourceManager.GetString("Notification_Details", resourceCulture);
            }
        }

        internal static string NotificationButtonManageTrust {
            get {
                return ResourceManager.GetString("NotificationButtonManageTrust", resourceCulture);
            }
        }

        internal static string NotificationPopout_GetFavoritesError_Summary {
            get {
                return ResourceManager.GetString("NotificationPopout_GetFavoritesError_Summary", resourceCulture);
            }
        }

        internal static string NotificationPopout_GetFavoritesError_Title {
            get {
                return ResourceManager.GetString("NotificationPopout_GetFavoritesError_Title", resourceCulture);
            }
        }

        internal static string NotificationPopout_UpdateFavoriteError_Summary {
            get {
                return ResourceManager.GetString("NotificationPopout_UpdateFavoriteError_Summary", resourceCulture);
            }
        }

        internal static string NotificationPopout_UpdateFavoriteError_Title {
            get {
                return ResourceManager.GetString("NotificationPopout_UpdateFavoriteError_Title", resourceCulture);
            }
        }

        internal static string Notifications_AutoPop {
            get {
                return ResourceManager.GetString("Notifications_AutoPop", resourceCulture);
            }
        }

        internal static string Notifications_ClearAll {
            get {
                return ResourceManager.GetString("Notifications_ClearAll", resourceCulture);
            }
        }

        internal static string Notifications_Copy {
            get {
                return ResourceManager.GetString("Notifications_Copy", resourceCulture);
            }
        }

        internal static string Notifications_Empty {
            get {
                return ResourceManager.GetString("Notifications_Empty", resourceCulture);
            }
        }

        internal static string Notifications_Title {
            get {
                return ResourceManager.GetString("Notifications_Title", resourceCulture);
            }
        }

        internal static string NullValueReplacement_Average {
            get {
                return ResourceManager.GetString("NullValueReplacement_Average", resourceCulture);
            }
        }

        internal static string NullValueReplacement_Median {
            get {
                return ResourceManager.GetString("NullValueReplacement_Median", resourceCulture);
            }
        }

        internal static string NullValueReplacement_NearestAfter_Text {
            get {
                return ResourceManager.GetString("NullValueReplacement_NearestAfter_Text", resourceCulture);
            }
        }

        internal static string NullValueReplacement_NearestBefore_Text {
            get {
                return ResourceManager.GetString("NullValueReplacement_NearestBefore_Text", resourceCulture);
            }
        }

        internal static string NullValueReplacement_None_Text {
            get {
                return ResourceManager.GetString("NullValueReplacement_None_Text", resourceCulture);
            }
        }

        internal static string NullValueReplacement_SpecificValue_Text {
            get {
                return ResourceManager.GetString("NullValueReplacement_SpecificValue_Text", resourceCulture);
            }
        }

        internal static string NumberOfBins {
            get {
                return ResourceManager.GetString("NumberOfBins", resourceCulture);
            }
        }

        internal static string NumericalRangeSettingsControlRangeMinToMax {
            get {
                return ResourceManager.GetString("NumericalRangeSettingsControlRangeMinToMax", resourceCulture);
            }
        }

        internal static string NumericalRangeSettingsControlRangeNegative {
            get {
                return ResourceManager.GetString("NumericalRangeSettingsControlRangeNegative", resourceCulture);
            }
        }

        internal static string OkButtonText {
            get {
                return ResourceManager.GetString("OkButtonText", resourceCulture);
            }
        }

        internal static string OnDemandMinLargerThanMaxError {
            get {
                return ResourceManager.GetString("OnDemandMinLargerThanMaxError", resourceCulture);
            }
        }

        internal static string OpenAboutMenuItemTitleFormatString {
            get {
                return ResourceManager.GetString("OpenAboutMenuItemTitleFormatString", resourceCulture);
            }
        }

        internal static string OpenAnalysisMenuItemTitle {
            get {
                return ResourceManager.GetString("OpenAnalysisMenuItemTitle", resourceCulture);
            }
        }

        internal static string OpenNew {
            get {
                return ResourceManager.GetString("OpenNew", resourceCulture);
            }
        }

        internal static string OpenNew_UnsupportedType {
            get {
                return ResourceManager.GetString("OpenNew_UnsupportedType", resourceCulture);
            }
        }

        internal static string OtherData_ExistingTableSectionTitle {
            get {
                return ResourceManager.GetString("OtherData_ExistingTableSectionTitle", resourceCulture);
            }
        }

        internal static string OtherData_InformationDesigner {
            get {
                return ResourceManager.GetString("OtherData_InformationDesigner", resourceCulture);
            }
        }

        internal static string OtherData_ManageDataConnections {
            get {
                return ResourceManager.GetString("OtherData_ManageDataConnections", resourceCulture);
            }
        }

        internal static string OtherData_PasteFromClipboard {
            get {
                return ResourceManager.GetString("OtherData_PasteFromClipboard", resourceCulture);
            }
        }

        internal static string PageNavigationMenu_GoToPage {
            get {
                return ResourceManager.GetString("PageNavigationMenu_GoToPage", resourceCulture);
            }
        }

        internal static string PageNavigationMenu_HistoryArrows {
            get {
                return ResourceManager.GetString("PageNavigationMenu_HistoryArrows", resourceCulture);
            }
        }

        internal static string PageNavigationMenu_OtherTools {
            get {
                return ResourceManager.GetString("PageNavigationMenu_OtherTools", resourceCulture);
            }
        }

        internal static string PageNavigationMenu_PageNavigation {
            get {
                return ResourceManager.GetString("PageNavigationMenu_PageNavigation", resourceCulture);
            }
        }

        internal static string PageNavigationMenu_ShareTools {
            get {
                return ResourceManager.GetString("PageNavigationMenu_ShareTools", resourceCulture);
            }
        }

        internal static string PageNavigationMenu_StepByStep {
            get {
                return ResourceManager.GetString("PageNavigationMenu_StepByStep", resourceCulture);
            }
        }

        internal static string PageNavigationMenu_Tabs {
            get {
                return ResourceManager.GetString("PageNavigationMenu_Tabs", resourceCulture);
            }
        }

        internal static string PaperSizeDisplayNameA0 {
            get {
                return ResourceManager.GetString("PaperSizeDisplayNameA0", resourceCulture);
            }
        }

        internal static string PaperSizeDisplayNameA1 {
            get {
                return ResourceManager.GetString("PaperSizeDisplayNameA1", resourceCulture);
            }
        }

        internal static string PaperSizeDisplayNameA2 {
            get {
                return ResourceManager.GetString("PaperSizeDisplayNameA2", resourceCulture);
            }
        }

        internal static string PaperSizeDisplayNameA3 {
            get {
                return ResourceManager.GetString("PaperSizeDisplayNameA3", resourceCulture);
            }
        }

        internal static string PaperSizeDisplayNameA4 {
            get {
                return ResourceManager.GetString("PaperSizeDisplayNameA4", resourceCulture);
            }
        }

        internal static string PaperSizeDisplayNameA5 {
            get {
                return ResourceManager.GetString("PaperSizeDisplayNameA5", resourceCulture);
            }
        }

        internal static string PaperSizeDisplayNameLegal {
            get {
                return ResourceManager.GetString("PaperSizeDisplayNameLegal", resourceCulture);
            }
        }

        internal static string PaperSizeDisplayNameLetter {
            get {
                return ResourceManager.GetString("PaperSizeDisplayNameLetter", resourceCulture);
            }
        }

        internal static string PdfExportPageToolMenuText {
            get {
                return ResourceManager.GetString("PdfExportPageToolMenuText", resourceCulture);
            }
        }

        internal static string PdfExportPlotToolMenuText {
            get {
                return ResourceManager.GetString("PdfExportPlotToolMenuText", resourceCulture);
            }
        }

        internal static string PdfExportToolMenuText {
            get {
                return ResourceManager.GetString("PdfExportToolMenuText", resourceCulture);
            }
        }

        internal static string PdfExportToolMenuTooltipText {
            get {
                return ResourceManager.GetString("PdfExportToolMenuTooltipText", resourceCulture);
            }
        }

        internal static string PinnableItemDetails_LibraryPath {
            get {
                return ResourceManager.GetString("PinnableItemDetails_LibraryPath", resourceCulture);
            }
        }

        internal static string PinnableItemDetails_NotSavedInLibrary {
            get {
                return ResourceManager.GetString("PinnableItemDetails_NotSavedInLibrary", resourceCulture);
            }
        }

        internal static string PinnableItemDetails_Offline {
            get {
                return ResourceManager.GetString("PinnableItemDetails_Offline", resourceCulture);
            }
        }

        internal static string PinnableItemDetails_Pin {
            get {
                return ResourceManager.GetString("PinnableItemDetails_Pin", resourceCulture);
            }
        }

        internal static string PinnableItemDetails_SavedInLibrary {
            get {
                return ResourceManager.GetString("PinnableItemDetails_SavedInLibrary", resourceCulture);
            }
        }

        internal static string PinnableItemDetails_SignedBy {
            get {
                return ResourceManager.GetString("PinnableItemDetails_SignedBy", resourceCulture);
            }
        }

        internal static string PinnableItemDetails_Unpin {
            get {
                return ResourceManager.GetString("PinnableItemDetails_Unpin", resourceCulture);
            }
        }

        internal static string PinnableItemDetails_ViewDetails {
            get {
                return ResourceManager.GetString("PinnableItemDetails_ViewDetails", resourceCulture);
            }
        }

        internal static string PinnableItemDetails_ViewInLibrary {
            get {
                return ResourceManager.GetString("PinnableItemDetails_ViewInLibrary", resourceCulture);
            }
        }

        internal static string PinnedFunctionsClipboardConfirmation {
            get {
                return ResourceManager.GetString("PinnedFunctionsClipboardConfirmation", resourceCulture);
            }
        }

        internal static string PlotInteraction_Columns {
            get {
                return ResourceManager.GetString("PlotInteraction_Columns", resourceCulture);
            }
        }

        internal static string PlotInteraction_CustomTimeRange {
            get {
                return ResourceManager.GetString("PlotInteraction_CustomTimeRange", resourceCulture);
            }
        }

        internal static string PlotInteraction_Formatting {
            get {
                return ResourceManager.GetString("PlotInteraction_Formatting", resourceCulture);
            }
        }

        internal static string PlotInteraction_FormattingSettings {
            get {
                return ResourceManager.GetString("PlotInteraction_FormattingSettings", resourceCulture);
            }
        }

        internal static string PlotInteraction_LimitToLabel {
            get {
                return ResourceManager.GetString("PlotInteraction_LimitToLabel", resourceCulture);
            }
        }

        internal static string PlotInteraction_MarkerSize {
            get {
                return ResourceManager.GetString("PlotInteraction_MarkerSize", resourceCulture);
            }
        }

        internal static string PlotInteraction_OrientationHeader {
            get {
                return ResourceManager.GetString("PlotInteraction_OrientationHeader", resourceCulture);
            }
        }

        internal static string PlotInteraction_OrientationHorizontal {
            get {
                return ResourceManager.GetString("PlotInteraction_OrientationHorizontal", resourceCulture);
            }
        }

        internal static string PlotInteraction_OrientationVertical {
            get {
                return ResourceManager.GetString("PlotInteraction_OrientationVertical", resourceCulture);
            }
        }

        internal static string PlotInteraction_Reversed {
            get {
                return ResourceManager.GetString("PlotInteraction_Reversed", resourceCulture);
            }
        }

        internal static string PlotInteraction_SelectTimeRange {
            get {
                return ResourceManager.GetString("PlotInteraction_SelectTimeRange", resourceCulture);
            }
        }

        internal static string PlotInteraction_SelectTimeRangeToolTipNoUnit {
            get {
                return ResourceManager.GetString("PlotInteraction_SelectTimeRangeToolTipNoUnit", resourceCulture);
            }
        }

        internal static string PlotInteraction_SelectTimeRangeToolTipPlural {
            get {
                return ResourceManager.GetString("PlotInteraction_SelectTimeRangeToolTipPlural", resourceCulture);
            }
        }

        internal static string PlotInteraction_SelectTimeRangeToolTipSingular {
            get {
                return ResourceManager.GetString("PlotInteraction_SelectTimeRangeToolTipSingular", resourceCulture);
            }
        }

        internal static string PlotInteraction_ShowBarLabels {
            get {
                return ResourceManager.GetString("PlotInteraction_ShowBarLabels", resourceCulture);
            }
        }

        internal static string PlotInteraction_ShowBarsAndBlocksLables {
            get {
                return ResourceManager.GetString("PlotInteraction_ShowBarsAndBlocksLables", resourceCulture);
            }
        }

        internal static string PlotInteraction_ShowColumnSelector {
            get {
                return ResourceManager.GetString("PlotInteraction_ShowColumnSelector", resourceCulture);
            }
        }

        internal static string PlotInteraction_ShowGridlines {
            get {
                return ResourceManager.GetString("PlotInteraction_ShowGridlines", resourceCulture);
            }
        }

        internal static string PlotInteraction_ShowMarkerLabels {
            get {
                return ResourceManager.GetString("PlotInteraction_ShowMarkerLabels", resourceCulture);
            }
        }

        internal static string PlotInteraction_ShowMarkers {
            get {
                return ResourceManager.GetString("PlotInteraction_ShowMarkers", resourceCulture);
            }
        }

        internal static string PlotInteraction_ShowReferenceLine {
            get {
                return ResourceManager.GetString("PlotInteraction_ShowReferenceLine", resourceCulture);
            }
        }

        internal static string PlotInteraction_ShowTopX {
            get {
                return ResourceManager.GetString("PlotInteraction_ShowTopX", resourceCulture);
            }
        }

        internal static string PlotInteraction_SideBySideBars {
            get {
                return ResourceManager.GetString("PlotInteraction_SideBySideBars", resourceCulture);
            }
        }

        internal static string PlotInteraction_SortedBars {
            get {
                return ResourceManager.GetString("PlotInteraction_SortedBars", resourceCulture);
            }
        }

        internal static string PlotInteraction_Stacked_bars {
            get {
                return ResourceManager.GetString("PlotInteraction_Stacked_bars", resourceCulture);
            }
        }

        internal static string PlotInteraction_StackedBarsFull {
            get {
                return ResourceManager.GetString("PlotInteraction_StackedBarsFull", resourceCulture);
            }
        }

        internal static string PlotInteraction_TimeRangeToolTipCustom {
            get {
                return ResourceManager.GetString("PlotInteraction_TimeRangeToolTipCustom", resourceCulture);
            }
        }

        internal static string PlotInteraction_TimeRangeToolTipNoLimitation {
            get {
                return ResourceManager.GetString("PlotInteraction_TimeRangeToolTipNoLimitation", resourceCulture);
            }
        }

        internal static string PlotInteraction_TimeRangeToolTipNoUnit {
            get {
                return ResourceManager.GetString("PlotInteraction_TimeRangeToolTipNoUnit", resourceCulture);
            }
        }

        internal static string PlotInteraction_TimeRangeToolTipPlural {
            get {
                return ResourceManager.GetString("PlotInteraction_TimeRangeToolTipPlural", resourceCulture);
            }
        }

        internal static string PlotInteraction_TimeRangeToolTipSingular {
            get {
                return ResourceManager.GetString("PlotInteraction_TimeRangeToolTipSingular", resourceCulture);
            }
        }

        internal static string PlotInteraction_XJitter {
            get {
                return ResourceManager.GetString("PlotInteraction_XJitter", resourceCulture);
            }
        }

        internal static string PlotInteraction_YJitter {
            get {
                return ResourceManager.GetString("PlotInteraction_YJitter", resourceCulture);
            }
        }

        internal static string PoppedFilter_CreateFilter {
            get {
                return ResourceManager.GetString("PoppedFilter_CreateFilter", resourceCulture);
            }
        }

        internal static string PreparedExportRepeaterHeader {
            get {
                return ResourceManager.GetString("PreparedExportRepeaterHeader", resourceCulture);
            }
        }

        internal static string PreparedExportReport_PageDataLimiting {
            get {
                return ResourceManager.GetString("PreparedExportReport_PageDataLimiting", resourceCulture);
            }
        }

        internal static string PreparedExportReport_VisualDataLimitingCurrentFilteringScheme {
            get {
                return ResourceManager.GetString("PreparedExportReport_VisualDataLimitingCurrentFilteringScheme", resourceCulture);
            }
        }

        internal static string PreparedExportReport_VisualDataLimitingDescription {
            get {
                return ResourceManager.GetString("PreparedExportReport_VisualDataLimitingDescription", resourceCulture);
            }
        }

        internal static string PreparedExportReport_VisualNoDataLimiting {
            get {
                return ResourceManager.GetString("PreparedExportReport_VisualNoDataLimiting", resourceCulture);
            }
        }

        internal static string PreparedReportAnalysisContentsControlHeader {
            get {
                return ResourceManager.GetString("PreparedReportAnalysisContentsControlHeader", resourceCulture);
            }
        }

        internal static string PreparedReportBookmarkRepeaterDialogApplyComponentsLabel {
            get {
                return ResourceManager.GetString("PreparedReportBookmarkRepeaterDialogApplyComponentsLabel", resourceCulture);
            }
        }

        internal static string PreparedReportBookmarkRepeaterDialogAvailableBookmarksLabel {
            get {
                return ResourceManager.GetString("PreparedReportBookmarkRepeaterDialogAvailableBookmarksLabel", resourceCulture);
            }
        }

        internal static string PreparedReportBookmarkRepeaterDialogCurrentBookmarksLabel {
            get {
                return ResourceManager.GetString("PreparedReportBookmarkRepeaterDialogCurrentBookmarksLabel", resourceCulture);
            }
        }

        internal static string PreparedReportBookmarkRepeaterDialogFilteringComponentLabel {
            get {
                return ResourceManager.GetString("PreparedReportBookmarkRepeaterDialogFilteringComponentLabel", resourceCulture);
            }
        }

        internal static string PreparedReportBookmarkRepeaterDialogMarkingComponentLabel {
            get {
                return ResourceManager.GetString("PreparedReportBookmarkRepeaterDialogMarkingComponentLabel", resourceCulture);
            }
        }

        internal static string PreparedReportBookmarkRepeaterDialogPropertiesComponentLabel {
            get {
                return ResourceManager.GetString("PreparedReportBookmarkRepeaterDialogPropertiesComponentLabel", resourceCulture);
            }
        }

        internal static string PreparedReportBookmarkRepeaterDialogSelectFilteringSchemeLabel {
            get {
                return ResourceManager.GetString("PreparedReportBookmarkRepeaterDialogSelectFilteringSchemeLabel", resourceCulture);
            }
        }

        internal static string PreparedReportBookmarkRepeaterDialogTitle {
            get {
                return ResourceManager.GetString("PreparedReportBookmarkRepeaterDialogTitle", resourceCulture);
            }
        }

        internal static string PreparedReportCreatingPreviewTaskDescription {
            get {
                return ResourceManager.GetString("PreparedReportCreatingPreviewTaskDescription", resourceCulture);
            }
        }

        internal static string PreparedReportCreatingPreviewTaskTitle {
            get {
                return ResourceManager.GetString("PreparedReportCreatingPreviewTaskTitle", resourceCulture);
            }
        }

        internal static string PreparedReportDeleteDialogDescription {
            get {
                return ResourceManager.GetString("PreparedReportDeleteDialogDescription", resourceCulture);
            }
        }

        internal static string PreparedReportDeleteDialogTitle {
            get {
                return ResourceManager.GetString("PreparedReportDeleteDialogTitle", resourceCulture);
            }
        }

        internal static string PreparedReportDescriptionLabelText {
            get {
                return ResourceManager.GetString("PreparedReportDescriptionLabelText", resourceCulture);
            }
        }

        internal static string PreparedReportEditButtonText {
            get {
                return ResourceManager.GetString("PreparedReportEditButtonText", resourceCulture);
            }
        }

        internal static string PreparedReportFilterRepeaterDialogIncludeEmpty {
            get {
                return ResourceManager.GetString("PreparedReportFilterRepeaterDialogIncludeEmpty", resourceCulture);
            }
        }

        internal static string PreparedReportFilterRepeaterDialogNoAvailableColumns {
            get {
                return ResourceManager.GetString("PreparedReportFilterRepeaterDialogNoAvailableColumns", resourceCulture);
            }
        }

        internal static string PreparedReportFilterRepeaterDialogSelectColumn {
            get {
                return ResourceManager.GetString("PreparedReportFilterRepeaterDialogSelectColumn", resourceCulture);
            }
        }

        internal static string PreparedReportFilterRepeaterDialogSelectDataTable {
            get {
                return ResourceManager.GetString("PreparedReportFilterRepeaterDialogSelectDataTable", resourceCulture);
            }
        }

        internal static string PreparedReportFilterRepeaterDialogSelectFilteringScheme {
            get {
                return ResourceManager.GetString("PreparedReportFilterRepeaterDialogSelectFilteringScheme", resourceCulture);
            }
        }

        internal static string PreparedReportFilterRepeaterDialogSelectValuesForRepeater {
            get {
                return ResourceManager.GetString("PreparedReportFilterRepeaterDialogSelectValuesForRepeater", resourceCulture);
            }
        }

        internal static string PreparedReportFilterRepeaterDialogTitle {
            get {
                return ResourceManager.GetString("PreparedReportFilterRepeaterDialogTitle", resourceCulture);
            }
        }

        internal static string PreparedReportFilterRepeaterDialogUnfoldAtHierarchyLevel {
            get {
                return ResourceManager.GetString("PreparedReportFilterRepeaterDialogUnfoldAtHierarchyLevel", resourceCulture);
            }
        }

        internal static string PreparedReportIncludeInExportSection {
            get {
                return ResourceManager.GetString("PreparedReportIncludeInExportSection", resourceCulture);
            }
        }

        internal static string PreparedReportKeepFilteringFromAnalysis {
            get {
                return ResourceManager.GetString("PreparedReportKeepFilteringFromAnalysis", resourceCulture);
            }
        }

        internal static string PreparedReportKeepMarkingFromAnalysis {
            get {
                return ResourceManager.GetString("PreparedReportKeepMarkingFromAnalysis", resourceCulture);
            }
        }

        internal static string PreparedReportNewButtonText {
            get {
                return ResourceManager.GetString("PreparedReportNewButtonText", resourceCulture);
            }
        }

        internal static string PreparedReportNoPreparedReports {
            get {
                return ResourceManager.GetString("PreparedReportNoPreparedReports", resourceCulture);
            }
        }

        internal static string PreparedReportPdfContentsControlHeader {
            get {
                return ResourceManager.GetString("PreparedReportPdfContentsControlHeader", resourceCulture);
            }
        }

        internal static string PreparedReportPopoutNameLabelText {
            get {
                return ResourceManager.GetString("PreparedReportPopoutNameLabelText", resourceCulture);
            }
        }

        internal static string PreparedReportSaveDialogDescription {
            get {
                return ResourceManager.GetString("PreparedReportSaveDialogDescription", resourceCulture);
            }
        }

        internal static string PreparedReportSaveDialogTitle {
            get {
                return ResourceManager.GetString("PreparedReportSaveDialogTitle", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarAddToSelectedContents {
            get {
                return ResourceManager.GetString("PreparedReportSidebarAddToSelectedContents", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarCloseButtonTooltip {
            get {
                return ResourceManager.GetString("PreparedReportSidebarCloseButtonTooltip", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarContentSettingsAccordionDescription {
            get {
                return ResourceManager.GetString("PreparedReportSidebarContentSettingsAccordionDescription", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarContentSettingsAccordionHeader {
            get {
                return ResourceManager.GetString("PreparedReportSidebarContentSettingsAccordionHeader", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarcontentsSeparatorTooltip {
            get {
                return ResourceManager.GetString("PreparedReportSidebarcontentsSeparatorTooltip", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarCreateBookmarkSectionTooltip {
            get {
                return ResourceManager.GetString("PreparedReportSidebarCreateBookmarkSectionTooltip", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarCreateFilterSectionTooltip {
            get {
                return ResourceManager.GetString("PreparedReportSidebarCreateFilterSectionTooltip", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarcreateNewPreparedReportBlankText {
            get {
                return ResourceManager.GetString("PreparedReportSidebarcreateNewPreparedReportBlankText", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarcreateNewPreparedReportTooltip {
            get {
                return ResourceManager.GetString("PreparedReportSidebarcreateNewPreparedReportTooltip", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarCreatePreviewButtonText {
            get {
                return ResourceManager.GetString("PreparedReportSidebarCreatePreviewButtonText", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarDeletePreparedReportTooltip {
            get {
                return ResourceManager.GetString("PreparedReportSidebarDeletePreparedReportTooltip", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarDeleteSectionTooltip {
            get {
                return ResourceManager.GetString("PreparedReportSidebarDeleteSectionTooltip", resourceCulture);
            }
        }

        internal static string PreparedReportSidebarEditPreparedReportNameTooltip {
            get {
                return ResourceManager.GetString("PreparedReportSidebarEditPreparedReportNameTooltip", resourceCulture);
            }
        }
    }
}
