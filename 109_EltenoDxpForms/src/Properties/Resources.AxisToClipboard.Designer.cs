namespace Elteno.Dxp.Forms.Properties {
    internal partial class Resources {

        internal static string AxisHierarcyLevelNameComboBoxLeafLevel {
            get {
                return ResourceManager.GetString("AxisHierarcyLevelNameComboBoxLeafLevel", resourceCulture);
            }
        }

        internal static string AxisHierarcyLevelNameComboBoxManyLevelsUp {
            get {
                return ResourceManager.GetString("AxisHierarcyLevelNameComboBoxManyLevelsUp", resourceCulture);
            }
        }

        internal static string AxisHierarcyLevelNameComboBoxOneLevelUp {
            get {
                return ResourceManager.GetString("AxisHierarcyLevelNameComboBoxOneLevelUp", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap AxisParameterizationIconHorizontal {
            get {
                object obj = ResourceManager.GetObject("AxisParameterizationIconHorizontal", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap AxisParameterizationIconVertical {
            get {
                object obj = ResourceManager.GetObject("AxisParameterizationIconVertical", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string AxisRangeNegative {
            get {
                return ResourceManager.GetString("AxisRangeNegative", resourceCulture);
            }
        }

        internal static string AxisRangeNegativeValueForLog {
            get {
                return ResourceManager.GetString("AxisRangeNegativeValueForLog", resourceCulture);
            }
        }

        internal static string AxisRangeParseError {
            get {
                return ResourceManager.GetString("AxisRangeParseError", resourceCulture);
            }
        }

        internal static string AxisRangeValue {
            get {
                return ResourceManager.GetString("AxisRangeValue", resourceCulture);
            }
        }

        internal static string AxisRangeValueAutomatic {
            get {
                return ResourceManager.GetString("AxisRangeValueAutomatic", resourceCulture);
            }
        }

        internal static string AxisRangeValueLimit {
            get {
                return ResourceManager.GetString("AxisRangeValueLimit", resourceCulture);
            }
        }

        internal static string AxisRangeValueMax {
            get {
                return ResourceManager.GetString("AxisRangeValueMax", resourceCulture);
            }
        }

        internal static string AxisRangeValueMin {
            get {
                return ResourceManager.GetString("AxisRangeValueMin", resourceCulture);
            }
        }

        internal static string AxisSelectorButtonAutobinTooltip {
            get {
                return ResourceManager.GetString("AxisSelectorButtonAutobinTooltip", resourceCulture);
            }
        }

        internal static string AxisSelectorButtonMultipleColumns {
            get {
                return ResourceManager.GetString("AxisSelectorButtonMultipleColumns", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuAggregation {
            get {
                return ResourceManager.GetString("AxisSelectorMenuAggregation", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuAutobin {
            get {
                return ResourceManager.GetString("AxisSelectorMenuAutobin", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuAxisBinding {
            get {
                return ResourceManager.GetString("AxisSelectorMenuAxisBinding", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuCustomExpression {
            get {
                return ResourceManager.GetString("AxisSelectorMenuCustomExpression", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuMergeIntoHierarchy {
            get {
                return ResourceManager.GetString("AxisSelectorMenuMergeIntoHierarchy", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuMore {
            get {
                return ResourceManager.GetString("AxisSelectorMenuMore", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuMoveDown {
            get {
                return ResourceManager.GetString("AxisSelectorMenuMoveDown", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuMoveLeft {
            get {
                return ResourceManager.GetString("AxisSelectorMenuMoveLeft", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuMoveRight {
            get {
                return ResourceManager.GetString("AxisSelectorMenuMoveRight", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuMoveUp {
            get {
                return ResourceManager.GetString("AxisSelectorMenuMoveUp", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuNoColumns {
            get {
                return ResourceManager.GetString("AxisSelectorMenuNoColumns", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuNone {
            get {
                return ResourceManager.GetString("AxisSelectorMenuNone", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuNumberOfBins {
            get {
                return ResourceManager.GetString("AxisSelectorMenuNumberOfBins", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuProperties {
            get {
                return ResourceManager.GetString("AxisSelectorMenuProperties", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuRemove {
            get {
                return ResourceManager.GetString("AxisSelectorMenuRemove", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuRemoveAll {
            get {
                return ResourceManager.GetString("AxisSelectorMenuRemoveAll", resourceCulture);
            }
        }

        internal static string AxisSelectorMenuSelectColumns {
            get {
                return ResourceManager.GetString("AxisSelectorMenuSelectColumns", resourceCulture);
            }
        }

        internal static string AxisSettingsDialog_ShowAllValues {
            get {
                return ResourceManager.GetString("AxisSettingsDialog_ShowAllValues", resourceCulture);
            }
        }

        internal static string AxisSettingsDialog_ShowFilteredRange {
            get {
                return ResourceManager.GetString("AxisSettingsDialog_ShowFilteredRange", resourceCulture);
            }
        }

        internal static string AxisSettingsDialog_ShowFilteredValues {
            get {
                return ResourceManager.GetString("AxisSettingsDialog_ShowFilteredValues", resourceCulture);
            }
        }

        internal static string AxisTitleFontSettingsName {
            get {
                return ResourceManager.GetString("AxisTitleFontSettingsName", resourceCulture);
            }
        }

        internal static string AxisTitleScatterPlot3DFontSettingsName {
            get {
                return ResourceManager.GetString("AxisTitleScatterPlot3DFontSettingsName", resourceCulture);
            }
        }

        internal static string AxisTrayControl_SetFromProperty {
            get {
                return ResourceManager.GetString("AxisTrayControl_SetFromProperty", resourceCulture);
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

        internal static string AxisTrayTitle {
            get {
                return ResourceManager.GetString("AxisTrayTitle", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap BackgroundColor16x16 {
            get {
                object obj = ResourceManager.GetObject("BackgroundColor16x16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap BackgroundImage16x16 {
            get {
                object obj = ResourceManager.GetObject("BackgroundImage16x16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BackToLibraryFolder {
            get {
                return ResourceManager.GetString("BackToLibraryFolder", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap BarChart {
            get {
                object obj = ResourceManager.GetObject("BarChart", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BarChartXAxisPropertyDialogTitle {
            get {
                return ResourceManager.GetString("BarChartXAxisPropertyDialogTitle", resourceCulture);
            }
        }

        internal static string BarChartYAxisPropertyDialogTitle {
            get {
                return ResourceManager.GetString("BarChartYAxisPropertyDialogTitle", resourceCulture);
            }
        }

        internal static string BarLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("BarLabelsFontSettingsName", resourceCulture);
            }
        }

        internal static string BinningBinnedColumnNameFormattingString {
            get {
                return ResourceManager.GetString("BinningBinnedColumnNameFormattingString", resourceCulture);
            }
        }

        internal static string BinningBinnedColumnNamePrefix {
            get {
                return ResourceManager.GetString("BinningBinnedColumnNamePrefix", resourceCulture);
            }
        }

        internal static string BinningCommitFailureCaption {
            get {
                return ResourceManager.GetString("BinningCommitFailureCaption", resourceCulture);
            }
        }

        internal static string BinningCommitFailureMessage {
            get {
                return ResourceManager.GetString("BinningCommitFailureMessage", resourceCulture);
            }
        }

        internal static string BinningLimitsInvalid {
            get {
                return ResourceManager.GetString("BinningLimitsInvalid", resourceCulture);
            }
        }

        internal static string BinningLimitsToFew {
            get {
                return ResourceManager.GetString("BinningLimitsToFew", resourceCulture);
            }
        }

        internal static string BinningNoValidColumnsAvailable {
            get {
                return ResourceManager.GetString("BinningNoValidColumnsAvailable", resourceCulture);
            }
        }

        internal static string BinningNoValidColumnsAvailableInAnyTable {
            get {
                return ResourceManager.GetString("BinningNoValidColumnsAvailableInAnyTable", resourceCulture);
            }
        }

        internal static string BinningNoValidColumnsAvailableTitle {
            get {
                return ResourceManager.GetString("BinningNoValidColumnsAvailableTitle", resourceCulture);
            }
        }

        internal static string BinningSelectColumnToBin {
            get {
                return ResourceManager.GetString("BinningSelectColumnToBin", resourceCulture);
            }
        }

        internal static string BinningSelectedColumnInvalidErrorProvider {
            get {
                return ResourceManager.GetString("BinningSelectedColumnInvalidErrorProvider", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap Blank {
            get {
                object obj = ResourceManager.GetObject("Blank", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Bold {
            get {
                object obj = ResourceManager.GetObject("Bold", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Bookmark {
            get {
                object obj = ResourceManager.GetObject("Bookmark", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BookmarkActionLinkNode {
            get {
                return ResourceManager.GetString("BookmarkActionLinkNode", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkActivePage {
            get {
                object obj = ResourceManager.GetObject("BookmarkActivePage", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkAdd {
            get {
                object obj = ResourceManager.GetObject("BookmarkAdd", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkApply {
            get {
                object obj = ResourceManager.GetObject("BookmarkApply", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BookmarkApplyMarkFilteredRows {
            get {
                return ResourceManager.GetString("BookmarkApplyMarkFilteredRows", resourceCulture);
            }
        }

        internal static string BookmarkApplyMenuItemText {
            get {
                return ResourceManager.GetString("BookmarkApplyMenuItemText", resourceCulture);
            }
        }

        internal static string BookmarkApplySetAllFilters {
            get {
                return ResourceManager.GetString("BookmarkApplySetAllFilters", resourceCulture);
            }
        }

        internal static string BookmarkApplySetOnlyAdjustedFilters {
            get {
                return ResourceManager.GetString("BookmarkApplySetOnlyAdjustedFilters", resourceCulture);
            }
        }

        internal static string BookmarkCouldNotApplyComponent {
            get {
                return ResourceManager.GetString("BookmarkCouldNotApplyComponent", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkDelete {
            get {
                object obj = ResourceManager.GetObject("BookmarkDelete", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BookmarkDeleteCaption {
            get {
                return ResourceManager.GetString("BookmarkDeleteCaption", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkDeletedActiveVisualization {
            get {
                object obj = ResourceManager.GetObject("BookmarkDeletedActiveVisualization", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BookmarkDeleteMenuItemText {
            get {
                return ResourceManager.GetString("BookmarkDeleteMenuItemText", resourceCulture);
            }
        }

        internal static string BookmarkDeleteWarningText {
            get {
                return ResourceManager.GetString("BookmarkDeleteWarningText", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_Apply {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_Apply", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_ApplySpecial {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_ApplySpecial", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_CopyBookmarkURL {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_CopyBookmarkURL", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_Delete {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_Delete", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_DirectMelbeNoURL {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_DirectMelbeNoURL", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_DirectMelbeNoURL_Tooltip {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_DirectMelbeNoURL_Tooltip", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_PrivateBookmark {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_PrivateBookmark", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_PublicBookmark {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_PublicBookmark", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_RedirectPageForUnknownClients {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_RedirectPageForUnknownClients", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_RedirectPageForUnknownClients_Tooltip {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_RedirectPageForUnknownClients_Tooltip", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_Rename {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_Rename", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_SaveAsPrivateBookmark {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_SaveAsPrivateBookmark", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_Share {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_Share", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_UpdateBookmark {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_UpdateBookmark", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_WebPlayerURL {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_WebPlayerURL", resourceCulture);
            }
        }

        internal static string BookmarkDropDownMenu_WebPlayerURL_Tooltip {
            get {
                return ResourceManager.GetString("BookmarkDropDownMenu_WebPlayerURL_Tooltip", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkEdit {
            get {
                object obj = ResourceManager.GetObject("BookmarkEdit", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkFilter {
            get {
                object obj = ResourceManager.GetObject("BookmarkFilter", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BookmarkFilterSettingsMarkRowsMenu {
            get {
                return ResourceManager.GetString("BookmarkFilterSettingsMarkRowsMenu", resourceCulture);
            }
        }

        internal static string BookmarkFilterSettingsSetAdjustedMenu {
            get {
                return ResourceManager.GetString("BookmarkFilterSettingsSetAdjustedMenu", resourceCulture);
            }
        }

        internal static string BookmarkFilterSettingsSetAllFiltersMenu {
            get {
                return ResourceManager.GetString("BookmarkFilterSettingsSetAllFiltersMenu", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkFolderClosed {
            get {
                object obj = ResourceManager.GetObject("BookmarkFolderClosed", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BookmarkListControlDebugCopyBookmarkXML {
            get {
                return ResourceManager.GetString("BookmarkListControlDebugCopyBookmarkXML", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkMarkedRows {
            get {
                object obj = ResourceManager.GetObject("BookmarkMarkedRows", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkNewFolder {
            get {
                object obj = ResourceManager.GetObject("BookmarkNewFolder", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkNoContent {
            get {
                object obj = ResourceManager.GetObject("BookmarkNoContent", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap BookmarkPanel {
            get {
                object obj = ResourceManager.GetObject("BookmarkPanel", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BookmarkPartialDeleteQuestionText {
            get {
                return ResourceManager.GetString("BookmarkPartialDeleteQuestionText", resourceCulture);
            }
        }

        internal static string BookmarkPartialDeleteWarningText {
            get {
                return ResourceManager.GetString("BookmarkPartialDeleteWarningText", resourceCulture);
            }
        }

        internal static string BookmarkPartialModifyWarningText {
            get {
                return ResourceManager.GetString("BookmarkPartialModifyWarningText", resourceCulture);
            }
        }

        internal static string BookmarkPartialSetPrivateQuestionText {
            get {
                return ResourceManager.GetString("BookmarkPartialSetPrivateQuestionText", resourceCulture);
            }
        }

        internal static string BookmarkPartialSetPublicQuestionText {
            get {
                return ResourceManager.GetString("BookmarkPartialSetPublicQuestionText", resourceCulture);
            }
        }

        internal static string BookmarkPartialUpdateQuestionText {
            get {
                return ResourceManager.GetString("BookmarkPartialUpdateQuestionText", resourceCulture);
            }
        }

        internal static string BookmarkSetPrivateCaption {
            get {
                return ResourceManager.GetString("BookmarkSetPrivateCaption", resourceCulture);
            }
        }

        internal static string BookmarkSetPublicCaption {
            get {
                return ResourceManager.GetString("BookmarkSetPublicCaption", resourceCulture);
            }
        }

        internal static string BookmarksReplaceAnalysisQuestion {
            get {
                return ResourceManager.GetString("BookmarksReplaceAnalysisQuestion", resourceCulture);
            }
        }

        internal static string BookmarkUpdateCaption {
            get {
                return ResourceManager.GetString("BookmarkUpdateCaption", resourceCulture);
            }
        }

        internal static string BookmarkUpdateMenuItemText {
            get {
                return ResourceManager.GetString("BookmarkUpdateMenuItemText", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap border {
            get {
                object obj = ResourceManager.GetObject("border", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BottomScaleLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("BottomScaleLabelsFontSettingsName", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap BoxPlot {
            get {
                object obj = ResourceManager.GetObject("BoxPlot", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BoxPlotAlphaLevelOther {
            get {
                return ResourceManager.GetString("BoxPlotAlphaLevelOther", resourceCulture);
            }
        }

        internal static string BoxPlotContextMenuMarkUnmarkAll {
            get {
                return ResourceManager.GetString("BoxPlotContextMenuMarkUnmarkAll", resourceCulture);
            }
        }

        internal static string BoxPlotContextMenuResetSorting {
            get {
                return ResourceManager.GetString("BoxPlotContextMenuResetSorting", resourceCulture);
            }
        }

        internal static string BoxPlotContextMenuTable {
            get {
                return ResourceManager.GetString("BoxPlotContextMenuTable", resourceCulture);
            }
        }

        internal static string BoxPlotTableFontSettingsName {
            get {
                return ResourceManager.GetString("BoxPlotTableFontSettingsName", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap BrokenOverlay {
            get {
                object obj = ResourceManager.GetObject("BrokenOverlay", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap BrokenOverlay_16x16 {
            get {
                object obj = ResourceManager.GetObject("BrokenOverlay_16x16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string BrowsePermissionsHeader {
            get {
                return ResourceManager.GetString("BrowsePermissionsHeader", resourceCulture);
            }
        }

        internal static string BulletGraphAxesPropertyPageTitle {
            get {
                return ResourceManager.GetString("BulletGraphAxesPropertyPageTitle", resourceCulture);
            }
        }

        internal static string BulletGraphColorRangeEmptyNameInstruction {
            get {
                return ResourceManager.GetString("BulletGraphColorRangeEmptyNameInstruction", resourceCulture);
            }
        }

        internal static string BulletGraphColorRangesPropertyPageTitle {
            get {
                return ResourceManager.GetString("BulletGraphColorRangesPropertyPageTitle", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap BulletGraphIcon16x16 {
            get {
                object obj = ResourceManager.GetObject("BulletGraphIcon16x16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap BulletList {
            get {
                object obj = ResourceManager.GetObject("BulletList", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ButtonTitleOK {
            get {
                return ResourceManager.GetString("ButtonTitleOK", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateDay_Everyday {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateDay_Everyday", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateDay_Friday {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateDay_Friday", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateDay_Monday {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateDay_Monday", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateDay_Saturday {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateDay_Saturday", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateDay_Sunday {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateDay_Sunday", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateDay_Thursday {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateDay_Thursday", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateDay_Tuesday {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateDay_Tuesday", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateDay_Wednesday {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateDay_Wednesday", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_FiveMinutes {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_FiveMinutes", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_FourHours {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_FourHours", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_OneHour {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_OneHour", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_OneMinute {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_OneMinute", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_SixHours {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_SixHours", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_TenMinutes {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_TenMinutes", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_TenSeconds {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_TenSeconds", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_ThirtyMinutes {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_ThirtyMinutes", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_ThirtySeconds {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_ThirtySeconds", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_ThreeHours {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_ThreeHours", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_TwelveHours {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_TwelveHours", resourceCulture);
            }
        }

        internal static string CacheSettingsUpdateInterval_TwoHours {
            get {
                return ResourceManager.GetString("CacheSettingsUpdateInterval_TwoHours", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap CachingCached {
            get {
                object obj = ResourceManager.GetObject("CachingCached", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap CachingEmbedded {
            get {
                object obj = ResourceManager.GetObject("CachingEmbedded", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap CachingLinked {
            get {
                object obj = ResourceManager.GetObject("CachingLinked", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string CalculatedColumn_NoAggregationMethods {
            get {
                return ResourceManager.GetString("CalculatedColumn_NoAggregationMethods", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap CalculatedValueColumn16x16 {
            get {
                object obj = ResourceManager.GetObject("CalculatedValueColumn16x16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string CalculatedValueValuesPropertyDialogTitle {
            get {
                return ResourceManager.GetString("CalculatedValueValuesPropertyDialogTitle", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap Calendar {
            get {
                object obj = ResourceManager.GetObject("Calendar", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static global::System.Drawing.Bitmap Calendar_icon {
            get {
                object obj = ResourceManager.GetObject("Calendar_icon", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string CellValues {
            get {
                return ResourceManager.GetString("CellValues", resourceCulture);
            }
        }

        internal static string CertificateNotValideForServer {
            get {
                return ResourceManager.GetString("CertificateNotValideForServer", resourceCulture);
            }
        }

        internal static string ChangeDataTypeDialog_NewDataTypeHeader {
            get {
                return ResourceManager.GetString("ChangeDataTypeDialog_NewDataTypeHeader", resourceCulture);
            }
        }

        internal static string ChangeDataTypeDialogNoChange {
            get {
                return ResourceManager.GetString("ChangeDataTypeDialogNoChange", resourceCulture);
            }
        }

        internal static string ChangeNamesTransformation_SelectedColumnsHeader {
            get {
                return ResourceManager.GetString("ChangeNamesTransformation_SelectedColumnsHeader", resourceCulture);
            }
        }

        internal static string ChangePassword_ConfirmPasswordLabel {
            get {
                return ResourceManager.GetString("ChangePassword_ConfirmPasswordLabel", resourceCulture);
            }
        }

        internal static string ChangePassword_CurrentPasswordLabel {
            get {
                return ResourceManager.GetString("ChangePassword_CurrentPasswordLabel", resourceCulture);
            }
        }

        internal static string ChangePassword_CurrentPasswordIncorrect {
            get {
                return ResourceManager.GetString("ChangePassword_CurrentPasswordIncorrect", resourceCulture);
            }
        }

        internal static string ChangePassword_EmptyPassword {
            get {
                return ResourceManager.GetString("ChangePassword_EmptyPassword", resourceCulture);
            }
        }

        internal static string ChangePassword_FailedToChangePassword {
            get {
                return ResourceManager.GetString("ChangePassword_FailedToChangePassword", resourceCulture);
            }
        }

        internal static string ChangePassword_MenuItemText {
            get {
                return ResourceManager.GetString("ChangePassword_MenuItemText", resourceCulture);
            }
        }

        internal static string ChangePassword_MenuTooltip {
            get {
                return ResourceManager.GetString("ChangePassword_MenuTooltip", resourceCulture);
            }
        }

        internal static string ChangePassword_NewPasswordLabel {
            get {
                return ResourceManager.GetString("ChangePassword_NewPasswordLabel", resourceCulture);
            }
        }

        internal static string ChangePassword_NotMatchingPassword {
            get {
                return ResourceManager.GetString("ChangePassword_NotMatchingPassword", resourceCulture);
            }
        }

        internal static string ChangePassword_PasswordChanged {
            get {
                return ResourceManager.GetString("ChangePassword_PasswordChanged", resourceCulture);
            }
        }

        internal static string ChangePassword_PasswordNotDifferent {
            get {
                return ResourceManager.GetString("ChangePassword_PasswordNotDifferent", resourceCulture);
            }
        }

        internal static global::System.Drawing.Bitmap CheckBoxFilter {
            get {
                object obj = ResourceManager.GetObject("CheckBoxFilter", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        internal static string CheckBoxFilterEllipsis {
            get {
                return ResourceManager.GetString("CheckBoxFilterEllipsis", resourceCulture);
            }
        }

        internal static string Clipboard_NoData {
            get {
                return ResourceManager.GetString("Clipboard_NoData", resourceCulture);
            }
        }

        internal static string Clipboard_Paste_Title {
            get {
                return ResourceManager.GetString("Clipboard_Paste_Title", resourceCulture);
            }
        }
    }
}
