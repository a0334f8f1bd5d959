namespace Elteno.Dxp.Forms.Properties {
    internal partial class Resources {

        internal static string SubsetCustomExpressionDialogTitle {
            get {
                return ResourceManager.GetString("SubsetCustomExpressionDialogTitle", resourceCulture);
            }
        }

        internal static string SuggestJoinsFailedMessage {
            get {
                return ResourceManager.GetString("SuggestJoinsFailedMessage", resourceCulture);
            }
        }

        internal static string SuggestJoinsMessage {
            get {
                return ResourceManager.GetString("SuggestJoinsMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap SummaryTable {
            get {
                object obj = ResourceManager.GetObject("SummaryTable", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string SummaryTableHeadersFontSettingsName {
            get {
                return ResourceManager.GetString("SummaryTableHeadersFontSettingsName", resourceCulture);
            }
        }

        internal static string SummaryTableTextsFontSettingsName {
            get {
                return ResourceManager.GetString("SummaryTableTextsFontSettingsName", resourceCulture);
            }
        }

        internal static string SVGOpenFileDialogFilter {
            get {
                return ResourceManager.GetString("SVGOpenFileDialogFilter", resourceCulture);
            }
        }

        internal static string SymbolEmptySetListErrorMessage {
            get {
                return ResourceManager.GetString("SymbolEmptySetListErrorMessage", resourceCulture);
            }
        }

        internal static string SymbolEqualFactorAndSymbolErrorMessage {
            get {
                return ResourceManager.GetString("SymbolEqualFactorAndSymbolErrorMessage", resourceCulture);
            }
        }

        internal static string SymbolEqualFactorErrorMessage {
            get {
                return ResourceManager.GetString("SymbolEqualFactorErrorMessage", resourceCulture);
            }
        }

        internal static string SymbolEqualSymbolErrorMessage {
            get {
                return ResourceManager.GetString("SymbolEqualSymbolErrorMessage", resourceCulture);
            }
        }

        internal static string SyncFunctionDefinitionQuestion {
            get {
                return ResourceManager.GetString("SyncFunctionDefinitionQuestion", resourceCulture);
            }
        }

        internal static string Synchronizing_Description {
            get {
                return ResourceManager.GetString("Synchronizing_Description", resourceCulture);
            }
        }

        internal static string Synchronizing_Title {
            get {
                return ResourceManager.GetString("Synchronizing_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Table {
            get {
                object obj = ResourceManager.GetObject("Table", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TableContextMenuColumnWidth {
            get {
                return ResourceManager.GetString("TableContextMenuColumnWidth", resourceCulture);
            }
        }

        internal static string TableContextMenuMoveFirst {
            get {
                return ResourceManager.GetString("TableContextMenuMoveFirst", resourceCulture);
            }
        }

        internal static string TableContextMenuMoveLast {
            get {
                return ResourceManager.GetString("TableContextMenuMoveLast", resourceCulture);
            }
        }

        internal static string TableContextMenuRemove {
            get {
                return ResourceManager.GetString("TableContextMenuRemove", resourceCulture);
            }
        }

        internal static string TableContextMenuResetSorting {
            get {
                return ResourceManager.GetString("TableContextMenuResetSorting", resourceCulture);
            }
        }

        internal static string TableContextMenuShowTextAsLink {
            get {
                return ResourceManager.GetString("TableContextMenuShowTextAsLink", resourceCulture);
            }
        }

        internal static string TableHeader_FilteringIn {
            get {
                return ResourceManager.GetString("TableHeader_FilteringIn", resourceCulture);
            }
        }

        internal static string TableHeadersFontSettingsName {
            get {
                return ResourceManager.GetString("TableHeadersFontSettingsName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TableImage {
            get {
                object obj = ResourceManager.GetObject("TableImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TableLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("TableLabelsFontSettingsName", resourceCulture);
            }
        }

        internal static string TablePlotContextMenuResizeColumnsToFit {
            get {
                return ResourceManager.GetString("TablePlotContextMenuResizeColumnsToFit", resourceCulture);
            }
        }

        internal static string TablePlotCopyCellImage {
            get {
                return ResourceManager.GetString("TablePlotCopyCellImage", resourceCulture);
            }
        }

        internal static string TablePlotCopyCellLink {
            get {
                return ResourceManager.GetString("TablePlotCopyCellLink", resourceCulture);
            }
        }

        internal static string TablePlotCopyCellValue {
            get {
                return ResourceManager.GetString("TablePlotCopyCellValue", resourceCulture);
            }
        }

        internal static string TablePlotNullRendererDisplayName {
            get {
                return ResourceManager.GetString("TablePlotNullRendererDisplayName", resourceCulture);
            }
        }

        internal static string TablePlotRowHeightContextMenu {
            get {
                return ResourceManager.GetString("TablePlotRowHeightContextMenu", resourceCulture);
            }
        }

        internal static string TablePlotRowHeightContextMenu_1 {
            get {
                return ResourceManager.GetString("TablePlotRowHeightContextMenu_1", resourceCulture);
            }
        }

        internal static string TablePlotRowHeightContextMenu_10 {
            get {
                return ResourceManager.GetString("TablePlotRowHeightContextMenu_10", resourceCulture);
            }
        }

        internal static string TablePlotRowHeightContextMenu_2 {
            get {
                return ResourceManager.GetString("TablePlotRowHeightContextMenu_2", resourceCulture);
            }
        }

        internal static string TablePlotRowHeightContextMenu_3 {
            get {
                return ResourceManager.GetString("TablePlotRowHeightContextMenu_3", resourceCulture);
            }
        }

        internal static string TablePlotRowHeightContextMenu_4 {
            get {
                return ResourceManager.GetString("TablePlotRowHeightContextMenu_4", resourceCulture);
            }
        }

        internal static string TablePlotRowHeightContextMenu_6 {
            get {
                return ResourceManager.GetString("TablePlotRowHeightContextMenu_6", resourceCulture);
            }
        }

        internal static string TablePlotRowHeightContextMenu_8 {
            get {
                return ResourceManager.GetString("TablePlotRowHeightContextMenu_8", resourceCulture);
            }
        }

        internal static string TablePlotRowHeightContextMenuCustom {
            get {
                return ResourceManager.GetString("TablePlotRowHeightContextMenuCustom", resourceCulture);
            }
        }

        internal static string TablePlotVirtualColumnsPageTitle {
            get {
                return ResourceManager.GetString("TablePlotVirtualColumnsPageTitle", resourceCulture);
            }
        }

        internal static string TabularVirtualJoinViewsDialog2_ColumnPromptDefinedToolTip {
            get {
                return ResourceManager.GetString("TabularVirtualJoinViewsDialog2_ColumnPromptDefinedToolTip", resourceCulture);
            }
        }

        internal static string TabularVirtualJoinViewsDialog2_ColumnRemovedPromptDefinedToolTip {
            get {
                return ResourceManager.GetString("TabularVirtualJoinViewsDialog2_ColumnRemovedPromptDefinedToolTip", resourceCulture);
            }
        }

        internal static string TabularVirtualJoinViewsDialog2_HidingColumnHidesHierarchies {
            get {
                return ResourceManager.GetString("TabularVirtualJoinViewsDialog2_HidingColumnHidesHierarchies", resourceCulture);
            }
        }

        internal static string TabularVirtualJoinViewsDialog2_HierarchyListItemToolTip {
            get {
                return ResourceManager.GetString("TabularVirtualJoinViewsDialog2_HierarchyListItemToolTip", resourceCulture);
            }
        }

        internal static string TabularVirtualJoinViewsDialog2_ParameterPromptDefinedToolTip {
            get {
                return ResourceManager.GetString("TabularVirtualJoinViewsDialog2_ParameterPromptDefinedToolTip", resourceCulture);
            }
        }

        internal static string TabularVirtualJoinViewsDialog2_UnlockEditAllToolTip {
            get {
                return ResourceManager.GetString("TabularVirtualJoinViewsDialog2_UnlockEditAllToolTip", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TagPanelImage {
            get {
                object obj = ResourceManager.GetObject("TagPanelImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string Tags_DeleteTagCollectionMessage {
            get {
                return ResourceManager.GetString("Tags_DeleteTagCollectionMessage", resourceCulture);
            }
        }

        internal static string Tags_DeleteTagCollectionMessageBoxTitle {
            get {
                return ResourceManager.GetString("Tags_DeleteTagCollectionMessageBoxTitle", resourceCulture);
            }
        }

        internal static string Tags_DeleteTagMessage {
            get {
                return ResourceManager.GetString("Tags_DeleteTagMessage", resourceCulture);
            }
        }

        internal static string Tags_DeleteTagMessageBoxTitle {
            get {
                return ResourceManager.GetString("Tags_DeleteTagMessageBoxTitle", resourceCulture);
            }
        }

        internal static string Tags_EditTagColletionDialogTitle {
            get {
                return ResourceManager.GetString("Tags_EditTagColletionDialogTitle", resourceCulture);
            }
        }

        internal static string Tags_EditTagDialogTitle {
            get {
                return ResourceManager.GetString("Tags_EditTagDialogTitle", resourceCulture);
            }
        }

        internal static string Tags_InvalidTagCollectionName {
            get {
                return ResourceManager.GetString("Tags_InvalidTagCollectionName", resourceCulture);
            }
        }

        internal static string Tags_InvalidTagName {
            get {
                return ResourceManager.GetString("Tags_InvalidTagName", resourceCulture);
            }
        }

        internal static string Tags_RemoveAllTagsMessage {
            get {
                return ResourceManager.GetString("Tags_RemoveAllTagsMessage", resourceCulture);
            }
        }

        internal static string Tags_RemoveAllTagsMessageBoxTitle {
            get {
                return ResourceManager.GetString("Tags_RemoveAllTagsMessageBoxTitle", resourceCulture);
            }
        }

        internal static string Tags_SameTagCollectionName {
            get {
                return ResourceManager.GetString("Tags_SameTagCollectionName", resourceCulture);
            }
        }

        internal static string Tags_SameTagName {
            get {
                return ResourceManager.GetString("Tags_SameTagName", resourceCulture);
            }
        }

        internal static string Tags_Untagged {
            get {
                return ResourceManager.GetString("Tags_Untagged", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TagsAddCollection {
            get {
                object obj = ResourceManager.GetObject("TagsAddCollection", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TagsAddTag {
            get {
                object obj = ResourceManager.GetObject("TagsAddTag", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TagsAttach {
            get {
                object obj = ResourceManager.GetObject("TagsAttach", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TagsDataTable {
            get {
                object obj = ResourceManager.GetObject("TagsDataTable", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TagsDelete {
            get {
                object obj = ResourceManager.GetObject("TagsDelete", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TagsEdit {
            get {
                object obj = ResourceManager.GetObject("TagsEdit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TagsTag {
            get {
                object obj = ResourceManager.GetObject("TagsTag", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TagsTagCollection {
            get {
                object obj = ResourceManager.GetObject("TagsTagCollection", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TagsUntagged {
            get {
                object obj = ResourceManager.GetObject("TagsUntagged", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TestRedirectElementChangedText {
            get {
                return ResourceManager.GetString("TestRedirectElementChangedText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextArea {
            get {
                object obj = ResourceManager.GetObject("TextArea", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TextAreaFontSettingsName {
            get {
                return ResourceManager.GetString("TextAreaFontSettingsName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap TextFilter {
            get {
                object obj = ResourceManager.GetObject("TextFilter", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TheFollowingScriptsHaveBeenIgnored {
            get {
                return ResourceManager.GetString("TheFollowingScriptsHaveBeenIgnored", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Theme {
            get {
                object obj = ResourceManager.GetObject("Theme", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ThemeDarkImage {
            get {
                object obj = ResourceManager.GetObject("ThemeDarkImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ThemeLightImage {
            get {
                object obj = ResourceManager.GetObject("ThemeLightImage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TheParameterNameMustBeAValidJavaScriptIdentifier {
            get {
                return ResourceManager.GetString("TheParameterNameMustBeAValidJavaScriptIdentifier", resourceCulture);
            }
        }

        internal static string TheParameterNameMustBeAValidPythonIdentifier {
            get {
                return ResourceManager.GetString("TheParameterNameMustBeAValidPythonIdentifier", resourceCulture);
            }
        }

        internal static string TheParameterNameMustNotBePythonKeyword {
            get {
                return ResourceManager.GetString("TheParameterNameMustNotBePythonKeyword", resourceCulture);
            }
        }

        internal static string TheParametersAreNotReferredToInTheScriptDoYouWantToRunAnyway {
            get {
                return ResourceManager.GetString("TheParametersAreNotReferredToInTheScriptDoYouWantToRunAnyway", resourceCulture);
            }
        }

        internal static string TheSelectedFileDoesNotContainAnyScripts {
            get {
                return ResourceManager.GetString("TheSelectedFileDoesNotContainAnyScripts", resourceCulture);
            }
        }

        internal static string TheSelectedFileDoesNotContainAnyThemes {
            get {
                return ResourceManager.GetString("TheSelectedFileDoesNotContainAnyThemes", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ThinLogoForPublishDialog {
            get {
                object obj = ResourceManager.GetObject("ThinLogoForPublishDialog", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string ThrottlingUnitMinutes {
            get {
                return ResourceManager.GetString("ThrottlingUnitMinutes", resourceCulture);
            }
        }

        internal static string ThrottlingUnitSeconds {
            get {
                return ResourceManager.GetString("ThrottlingUnitSeconds", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Tiled {
            get {
                object obj = ResourceManager.GetObject("Tiled", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TimeUnitComboBoxItem_Custom {
            get {
                return ResourceManager.GetString("TimeUnitComboBoxItem_Custom", resourceCulture);
            }
        }

        internal static string ToFewCheckBoxes {
            get {
                return ResourceManager.GetString("ToFewCheckBoxes", resourceCulture);
            }
        }

        internal static string ToggleControlPanelVisibility {
            get {
                return ResourceManager.GetString("ToggleControlPanelVisibility", resourceCulture);
            }
        }

        internal static string ToHTML {
            get {
                return ResourceManager.GetString("ToHTML", resourceCulture);
            }
        }

        internal static string ToMicrosoftPowerPoint {
            get {
                return ResourceManager.GetString("ToMicrosoftPowerPoint", resourceCulture);
            }
        }

        internal static string ToMicrosoftPowerPointCompatibility {
            get {
                return ResourceManager.GetString("ToMicrosoftPowerPointCompatibility", resourceCulture);
            }
        }

        internal static string Tool_ExecutionFailure {
            get {
                return ResourceManager.GetString("Tool_ExecutionFailure", resourceCulture);
            }
        }

        internal static string TooLongColumnName {
            get {
                return ResourceManager.GetString("TooLongColumnName", resourceCulture);
            }
        }

        internal static string ToolTipIllegalCharacterInName {
            get {
                return ResourceManager.GetString("ToolTipIllegalCharacterInName", resourceCulture);
            }
        }

        internal static string ToolTipLocationMustBeSpecified {
            get {
                return ResourceManager.GetString("ToolTipLocationMustBeSpecified", resourceCulture);
            }
        }

        internal static string ToolTipMissingUrl {
            get {
                return ResourceManager.GetString("ToolTipMissingUrl", resourceCulture);
            }
        }

        internal static string ToolTipNameMustBeSpecified {
            get {
                return ResourceManager.GetString("ToolTipNameMustBeSpecified", resourceCulture);
            }
        }

        internal static string ToolTipsPropertyDialogTitle {
            get {
                return ResourceManager.GetString("ToolTipsPropertyDialogTitle", resourceCulture);
            }
        }

        internal static string TooManyNameRows {
            get {
                return ResourceManager.GetString("TooManyNameRows", resourceCulture);
            }
        }

        internal static string TooManyTypeRows {
            get {
                return ResourceManager.GetString("TooManyTypeRows", resourceCulture);
            }
        }

        internal static string ToPDFCompatibility {
            get {
                return ResourceManager.GetString("ToPDFCompatibility", resourceCulture);
            }
        }

        internal static string TopLevelProgressDescription_ExportData {
            get {
                return ResourceManager.GetString("TopLevelProgressDescription_ExportData", resourceCulture);
            }
        }

        internal static string TransformationChainCreator_Hide {
            get {
                return ResourceManager.GetString("TransformationChainCreator_Hide", resourceCulture);
            }
        }

        internal static string TransformationChainCreator_NoConfigured {
            get {
                return ResourceManager.GetString("TransformationChainCreator_NoConfigured", resourceCulture);
            }
        }

        internal static string TransformationChainCreator_OneConfigured {
            get {
                return ResourceManager.GetString("TransformationChainCreator_OneConfigured", resourceCulture);
            }
        }

        internal static string TransformationChainCreator_SeveralConfigured {
            get {
                return ResourceManager.GetString("TransformationChainCreator_SeveralConfigured", resourceCulture);
            }
        }

        internal static string TransformationChainCreator_Show {
            get {
                return ResourceManager.GetString("TransformationChainCreator_Show", resourceCulture);
            }
        }

        internal static string TransformationsWillBeRemovedDueToDataTableChange {
            get {
                return ResourceManager.GetString("TransformationsWillBeRemovedDueToDataTableChange", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Treemap {
            get {
                object obj = ResourceManager.GetObject("Treemap", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string TreemapHierarchyHeadersFontSettingsName {
            get {
                return ResourceManager.GetString("TreemapHierarchyHeadersFontSettingsName", resourceCulture);
            }
        }

        internal static string TreemapHierarchyPropertyDialogTitle {
            get {
                return ResourceManager.GetString("TreemapHierarchyPropertyDialogTitle", resourceCulture);
            }
        }

        internal static string TreemapLabelsFontSettingsName {
            get {
                return ResourceManager.GetString("TreemapLabelsFontSettingsName", resourceCulture);
            }
        }

        internal static string TreemapLabelsPropertyDialogTitle {
            get {
                return ResourceManager.GetString("TreemapLabelsPropertyDialogTitle", resourceCulture);
            }
        }

        internal static string TreemapShowHierarchyHeadersMenuItemText {
            get {
                return ResourceManager.GetString("TreemapShowHierarchyHeadersMenuItemText", resourceCulture);
            }
        }

        internal static string TreemapShowLabelsMenuItemText {
            get {
                return ResourceManager.GetString("TreemapShowLabelsMenuItemText", resourceCulture);
            }
        }

        internal static string TreemapSizePropertyDialogTitle {
            get {
                return ResourceManager.GetString("TreemapSizePropertyDialogTitle", resourceCulture);
            }
        }

        internal static string TreemapZoomMenuItemFormat {
            get {
                return ResourceManager.GetString("TreemapZoomMenuItemFormat", resourceCulture);
            }
        }

        internal static string TreemapZoomMenuTitle {
            get {
                return ResourceManager.GetString("TreemapZoomMenuTitle", resourceCulture);
            }
        }

        internal static string TrellisHeadersFontSettingsName {
            get {
                return ResourceManager.GetString("TrellisHeadersFontSettingsName", resourceCulture);
            }
        }

        internal static string TrellisPropertyDialogTitle {
            get {
                return ResourceManager.GetString("TrellisPropertyDialogTitle", resourceCulture);
            }
        }

        internal static string TrustDialog_RevokingScriptTrustProgressMessage {
            get {
                return ResourceManager.GetString("TrustDialog_RevokingScriptTrustProgressMessage", resourceCulture);
            }
        }

        internal static string TrustDialog_TrustingScriptProgressMessage {
            get {
                return ResourceManager.GetString("TrustDialog_TrustingScriptProgressMessage", resourceCulture);
            }
        }

        internal static string TypeRow {
            get {
                return ResourceManager.GetString("TypeRow", resourceCulture);
            }
        }

        internal static string TypeRowCaption {
            get {
                return ResourceManager.GetString("TypeRowCaption", resourceCulture);
            }
        }

        internal static string TypeToSearch {
            get {
                return ResourceManager.GetString("TypeToSearch", resourceCulture);
            }
        }

        internal static string TypeToSearchFiltersText {
            get {
                return ResourceManager.GetString("TypeToSearchFiltersText", resourceCulture);
            }
        }

        internal static string UnableToReadPreferencesTitle {
            get {
                return ResourceManager.GetString("UnableToReadPreferencesTitle", resourceCulture);
            }
        }

        internal static string UnableToSetPreferencesTitle {
            get {
                return ResourceManager.GetString("UnableToSetPreferencesTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Underline {
            get {
                object obj = ResourceManager.GetObject("Underline", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Undo {
            get {
                object obj = ResourceManager.GetObject("Undo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string UnhandledException {
            get {
                return ResourceManager.GetString("UnhandledException", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap UnIndent {
            get {
                object obj = ResourceManager.GetObject("UnIndent", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap Unknown {
            get {
                object obj = ResourceManager.GetObject("Unknown", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string UnknownDataSourceName {
            get {
                return ResourceManager.GetString("UnknownDataSourceName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap UnknownVisual {
            get {
                object obj = ResourceManager.GetObject("UnknownVisual", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string Unpivot_ColumnNotFound {
            get {
                return ResourceManager.GetString("Unpivot_ColumnNotFound", resourceCulture);
            }
        }

        internal static string UntrustedScriptsNotificationWarningSummary {
            get {
                return ResourceManager.GetString("UntrustedScriptsNotificationWarningSummary", resourceCulture);
            }
        }

        internal static string UpdateBookmark {
            get {
                return ResourceManager.GetString("UpdateBookmark", resourceCulture);
            }
        }

        internal static string UpdateBookmarkTitle {
            get {
                return ResourceManager.GetString("UpdateBookmarkTitle", resourceCulture);
            }
        }

        internal static string UpdateCredentialsInTheAnalysis {
            get {
                return ResourceManager.GetString("UpdateCredentialsInTheAnalysis", resourceCulture);
            }
        }

        internal static string UpdateGeocodingPropertiesInvalidGeocodingVersionFormat {
            get {
                return ResourceManager.GetString("UpdateGeocodingPropertiesInvalidGeocodingVersionFormat", resourceCulture);
            }
        }

        internal static string UpdatingListPleaseWait {
            get {
                return ResourceManager.GetString("UpdatingListPleaseWait", resourceCulture);
            }
        }

        internal static string UrlNotFound {
            get {
                return ResourceManager.GetString("UrlNotFound", resourceCulture);
            }
        }

        internal static string UseLogScale {
            get {
                return ResourceManager.GetString("UseLogScale", resourceCulture);
            }
        }

        internal static string UserAction_PageNavigation_History {
            get {
                return ResourceManager.GetString("UserAction_PageNavigation_History", resourceCulture);
            }
        }

        internal static string UserAction_PageNavigation_Off {
            get {
                return ResourceManager.GetString("UserAction_PageNavigation_Off", resourceCulture);
            }
        }

        internal static string UserAction_PageNavigation_StepByStep {
            get {
                return ResourceManager.GetString("UserAction_PageNavigation_StepByStep", resourceCulture);
            }
        }

        internal static string UserAction_PageNavigation_Tabs {
            get {
                return ResourceManager.GetString("UserAction_PageNavigation_Tabs", resourceCulture);
            }
        }

        internal static string UserActionRenamePageText {
            get {
                return ResourceManager.GetString("UserActionRenamePageText", resourceCulture);
            }
        }

        internal static string UseTheCurrentFilteringFromThePage {
            get {
                return ResourceManager.GetString("UseTheCurrentFilteringFromThePage", resourceCulture);
            }
        }

        internal static string ValidateIMDisplayName {
            get {
                return ResourceManager.GetString("ValidateIMDisplayName", resourceCulture);
            }
        }

        internal static string ValidateIMElementDone {
            get {
                return ResourceManager.GetString("ValidateIMElementDone", resourceCulture);
            }
        }

        internal static string ValidateIMFolderDone {
            get {
                return ResourceManager.GetString("ValidateIMFolderDone", resourceCulture);
            }
        }

        internal static string ValidatingPrimaryKeyProgressDescription {
            get {
                return ResourceManager.GetString("ValidatingPrimaryKeyProgressDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VerticalBars {
            get {
                object obj = ResourceManager.GetObject("VerticalBars", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string VerticalBarsContextMenuItem {
            get {
                return ResourceManager.GetString("VerticalBarsContextMenuItem", resourceCulture);
            }
        }

        internal static string VerticalContextMenuItem {
            get {
                return ResourceManager.GetString("VerticalContextMenuItem", resourceCulture);
            }
        }

        internal static string VerticalFarYAxisRadioButtonText {
            get {
                return ResourceManager.GetString("VerticalFarYAxisRadioButtonText", resourceCulture);
            }
        }

        internal static string VerticalLineMenuItem {
            get {
                return ResourceManager.GetString("VerticalLineMenuItem", resourceCulture);
            }
        }

        internal static string VerticalNearYAxisRadioButtonText {
            get {
                return ResourceManager.GetString("VerticalNearYAxisRadioButtonText", resourceCulture);
            }
        }

        internal static string ViewGroupMembersDialogTitle {
            get {
                return ResourceManager.GetString("ViewGroupMembersDialogTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap ViewIcon {
            get {
                object obj = ResourceManager.GetObject("ViewIcon", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string VirtualColumnsProgressDescriptionAdd {
            get {
                return ResourceManager.GetString("VirtualColumnsProgressDescriptionAdd", resourceCulture);
            }
        }

        internal static string VirtualColumnsProgressTitleAdd {
            get {
                return ResourceManager.GetString("VirtualColumnsProgressTitleAdd", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VirtualJoinViewColumn {
            get {
                object obj = ResourceManager.GetObject("VirtualJoinViewColumn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string VirtualJoinViewColumnRenameDuplicateName {
            get {
                return ResourceManager.GetString("VirtualJoinViewColumnRenameDuplicateName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VirtualJoinViewCustomQuery {
            get {
                object obj = ResourceManager.GetObject("VirtualJoinViewCustomQuery", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VirtualJoinViewCustomQueryRelated {
            get {
                object obj = ResourceManager.GetObject("VirtualJoinViewCustomQueryRelated", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VirtualJoinViewFolder {
            get {
                object obj = ResourceManager.GetObject("VirtualJoinViewFolder", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VirtualJoinViewGroup {
            get {
                object obj = ResourceManager.GetObject("VirtualJoinViewGroup", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VirtualJoinViewHierarchy {
            get {
                object obj = ResourceManager.GetObject("VirtualJoinViewHierarchy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static string VirtualJoinViewNameIsRequired {
            get {
                return ResourceManager.GetString("VirtualJoinViewNameIsRequired", resourceCulture);
            }
        }

        internal static string VirtualJoinViewNameMustBeUnique {
            get {
                return ResourceManager.GetString("VirtualJoinViewNameMustBeUnique", resourceCulture);
            }
        }

        internal static string VirtualJoinViewNotAddingAllTables {
            get {
                return ResourceManager.GetString("VirtualJoinViewNotAddingAllTables", resourceCulture);
            }
        }

        internal static string VirtualJoinViewRelationAddButton {
            get {
                return ResourceManager.GetString("VirtualJoinViewRelationAddButton", resourceCulture);
            }
        }

        internal static string VirtualJoinViewRelationEditCaption {
            get {
                return ResourceManager.GetString("VirtualJoinViewRelationEditCaption", resourceCulture);
            }
        }

        internal static string VirtualJoinViewRelationNewCaption {
            get {
                return ResourceManager.GetString("VirtualJoinViewRelationNewCaption", resourceCulture);
            }
        }

        internal static string VirtualJoinViewRelationSaveButton {
            get {
                return ResourceManager.GetString("VirtualJoinViewRelationSaveButton", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        internal static System.Drawing.Bitmap VirtualJoinViewStoredProcedure {
            get {
                object obj = ResourceManager.GetObject("VirtualJoinViewStoredProcedure", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
