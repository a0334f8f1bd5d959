/*
 * Exposes the web controls' interface text as static string properties. Each property fetches one
 * localized string by a fixed key from the class's shared ResourceManager, using the shared
 * resourceCulture. Nothing is cached here, so every read performs a fresh lookup, and changing
 * resourceCulture between two reads changes what the second read returns. The string literal in
 * each getter decides which resource entry comes back; the property name does not. Entries are
 * kept in alphabetical order of their keys, compared without regard to case, so a new key belongs
 * wherever that comparison places it.
 */
namespace Elteno.Dxp.Web {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal partial class WebControlResources {

        /// <summary>
        /// Reads the value stored under this key for resourceCulture. ResourceManager.GetString
        /// searches that culture, then its parent cultures, then the neutral resources. If no level
        /// holds the key it returns null, so a key missing from every resource file reaches the
        /// caller as null rather than as an exception. When resourceCulture is null, the lookup
        /// uses the current thread's UI culture instead.
        /// </summary>
        internal static string DataTableSettingsPopout_MiscCheckboxShowPrompt {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_MiscCheckboxShowPrompt", resourceCulture);
            }
        }

        /// <summary>
        /// Has its own key, separate from the prompt text above, so the tooltip can be translated
        /// or reworded without touching the checkbox caption. The two getters share only the
        /// ResourceManager and resourceCulture.
        /// </summary>
        internal static string DataTableSettingsPopout_MiscCheckboxShowPromptTooltip {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_MiscCheckboxShowPromptTooltip", resourceCulture);
            }
        }

        /// <summary>
        /// The key literal must match the resource entry's name exactly. Lookups are case-sensitive
        /// unless ResourceManager.IgnoreCase is set, so the same key written entirely in lower case
        /// would come back null.
        /// </summary>
        internal static string DataTableSettingsPopout_MiscLabel {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_MiscLabel", resourceCulture);
            }
        }

        /// <summary>
        /// Label and tooltip keys in this group come in pairs, such as MiscLabel and
        /// MiscLabelTooltip. Appending Tooltip to a key makes it sort after that key, so a new pair
        /// can sit together without breaking the alphabetical order.
        /// </summary>
        internal static string DataTableSettingsPopout_MiscLabelTooltip {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_MiscLabelTooltip", resourceCulture);
            }
        }

        /// <summary>
        /// Sorts before DataTableSettingsPopout_StoreDataLabel because Info precedes Label when
        /// keys are compared letter by letter without regard to case.
        /// </summary>
        internal static string DataTableSettingsPopout_StoreDataInfoExternalTable {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_StoreDataInfoExternalTable", resourceCulture);
            }
        }

        /// <summary>
        /// Together with the tooltip below and the four radio-button keys after it, makes up a
        /// block of StoreData keys. Each one is a separate lookup, so a control that shows the
        /// whole block reads six properties and performs six lookups.
        /// </summary>
        internal static string DataTableSettingsPopout_StoreDataLabel {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_StoreDataLabel", resourceCulture);
            }
        }

        internal static string DataTableSettingsPopout_StoreDataLabelTooltip {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_StoreDataLabelTooltip", resourceCulture);
            }
        }

        /// <summary>
        /// The Embedded and Linked radio buttons each have a caption key and a tooltip key, four
        /// keys in all. Renaming one resource entry breaks only the getter that names it; the other
        /// three keep returning their text.
        /// </summary>
        internal static string DataTableSettingsPopout_StoreDataRadioButtonEmbedded {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_StoreDataRadioButtonEmbedded", resourceCulture);
            }
        }

        internal static string DataTableSettingsPopout_StoreDataRadioButtonEmbeddedTooltip {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_StoreDataRadioButtonEmbeddedTooltip", resourceCulture);
            }
        }

        /// <summary>
        /// Linked sorts after Embedded and its tooltip because L follows E. Its own Tooltip key
        /// then comes directly below it, which keeps the caption-then-tooltip rhythm used
        /// throughout this group.
        /// </summary>
        internal static string DataTableSettingsPopout_StoreDataRadioButtonLinked {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_StoreDataRadioButtonLinked", resourceCulture);
            }
        }

        internal static string DataTableSettingsPopout_StoreDataRadioButtonLinkedTooltip {
            get {
                return ResourceManager.GetString("DataTableSettingsPopout_StoreDataRadioButtonLinkedTooltip", resourceCulture);
            }
        }

        /// <summary>
        /// The three placeholder keys in this group differ only in their middle segment:
        /// ColumnProperties, DataTables and TableProperties. Each getter hard-codes its own
        /// literal. A getter copied to add a fourth needs both its property name and its string
        /// changed, or the new property quietly returns the copied text.
        /// </summary>
        internal static string DataTablesOverview_ColumnPropertiesTypeToSearchPlaceholder {
            get {
                return ResourceManager.GetString("DataTablesOverview_ColumnPropertiesTypeToSearchPlaceholder", resourceCulture);
            }
        }

        /// <summary>
        /// Sits between ColumnProperties and TableProperties because the keys are ordered by that
        /// middle segment. The shared DataTablesOverview_ start has no effect on where they sort
        /// among themselves.
        /// </summary>
        internal static string DataTablesOverview_DataTablesTypeToSearchPlaceholder {
            get {
                return ResourceManager.GetString("DataTablesOverview_DataTablesTypeToSearchPlaceholder", resourceCulture);
            }
        }

        internal static string DataTablesOverview_TablePropertiesTypeToSearchPlaceholder {
            get {
                return ResourceManager.GetString("DataTablesOverview_TablePropertiesTypeToSearchPlaceholder", resourceCulture);
            }
        }

        /// <summary>
        /// DataTableTray_ sorts after DataTablesOverview_ because, compared without regard to case,
        /// the t of Tray follows the s of DataTables. An ordinal, case-sensitive comparison would
        /// reverse the two.
        /// </summary>
        internal static string DataTableTray_NoItemsText {
            get {
                return ResourceManager.GetString("DataTableTray_NoItemsText", resourceCulture);
            }
        }

        /// <summary>
        /// Distinct from DataTableTray_NoItemsText even though the two keys start alike. The lookup
        /// matches whole keys only, so one is never returned in place of the other.
        /// </summary>
        internal static string DataTableTray_None {
            get {
                return ResourceManager.GetString("DataTableTray_None", resourceCulture);
            }
        }

        /// <summary>
        /// Keys without an underscore-separated prefix, such as Details and Dismiss, sit in the
        /// same alphabetical sequence as prefixed ones. The underscore is just another character of
        /// the key and means nothing to the lookup.
        /// </summary>
        internal static string Details {
            get {
                return ResourceManager.GetString("Details", resourceCulture);
            }
        }

        /// <summary>
        /// Shares its first seven letters with Details, yet is an unrelated entry. GetString never
        /// falls back from a longer key to a shorter one.
        /// </summary>
        internal static string DetailsOnDemandText {
            get {
                return ResourceManager.GetString("DetailsOnDemandText", resourceCulture);
            }
        }

        internal static string DisabledAddToFavorites {
            get {
                return ResourceManager.GetString("DisabledAddToFavorites", resourceCulture);
            }
        }

        /// <summary>
        /// Placed after DisabledAddToFavorites because, after the shared d-i-s, the m of Dismiss
        /// follows the a of Disabled.
        /// </summary>
        internal static string Dismiss {
            get {
                return ResourceManager.GetString("Dismiss", resourceCulture);
            }
        }

        /// <summary>
        /// Five DisplayValuesSettings_ keys follow: a header, two sort choices, and a header and
        /// description for the sort mode. Each is a separate entry, so the group's texts can be
        /// localized independently.
        /// </summary>
        internal static string DisplayValuesSettings_Header {
            get {
                return ResourceManager.GetString("DisplayValuesSettings_Header", resourceCulture);
            }
        }

        internal static string DisplayValuesSettings_SortDataValues {
            get {
                return ResourceManager.GetString("DisplayValuesSettings_SortDataValues", resourceCulture);
            }
        }

        internal static string DisplayValuesSettings_SortDisplayValues {
            get {
                return ResourceManager.GetString("DisplayValuesSettings_SortDisplayValues", resourceCulture);
            }
        }

        internal static string DisplayValuesSettings_SortModeDescription {
            get {
                return ResourceManager.GetString("DisplayValuesSettings_SortModeDescription", resourceCulture);
            }
        }

        internal static string DisplayValuesSettings_SortModeHeader {
            get {
                return ResourceManager.GetString("DisplayValuesSettings_SortModeHeader", resourceCulture);
            }
        }

        /// <summary>
        /// Shares its first three letters with DocumentWebView_ but sorts before it because k
        /// precedes u.
        /// </summary>
        internal static string DockItemsToLegend {
            get {
                return ResourceManager.GetString("DockItemsToLegend", resourceCulture);
            }
        }

        /// <summary>
        /// Even with several underscores and mixed-case words, this is one flat name passed
        /// unchanged to GetString. The underscores do not form a path or namespace in the lookup.
        /// </summary>
        internal static string DocumentWebView_AddExternalAction_Add_external_action_summary {
            get {
                return ResourceManager.GetString("DocumentWebView_AddExternalAction_Add_external_action_summary", resourceCulture);
            }
        }

        /// <summary>
        /// Differs from the summary key above only in its last word. A typo in either ending makes
        /// that getter return null while the other still works.
        /// </summary>
        internal static string DocumentWebView_AddExternalAction_Add_external_action_title {
            get {
                return ResourceManager.GetString("DocumentWebView_AddExternalAction_Add_external_action_title", resourceCulture);
            }
        }

        /// <summary>
        /// First of the eleven DragDropFiles_ keys, which run from CouldNotOpenOneOrMoreFiles to
        /// NoModsLocalFileLicense. All of them are looked up the same way, and nothing here groups
        /// them or checks that they exist.
        /// </summary>
        internal static string DragDropFiles_CouldNotOpenOneOrMoreFiles {
            get {
                return ResourceManager.GetString("DragDropFiles_CouldNotOpenOneOrMoreFiles", resourceCulture);
            }
        }

        internal static string DragDropFiles_DndMultipleModFilesMessage {
            get {
                return ResourceManager.GetString("DragDropFiles_DndMultipleModFilesMessage", resourceCulture);
            }
        }

        internal static string DragDropFiles_DropFileToAddData {
            get {
                return ResourceManager.GetString("DragDropFiles_DropFileToAddData", resourceCulture);
            }
        }

        /// <summary>
        /// Sorts after DropFileToAddData because, compared without regard to case, the x in Dxp
        /// follows the r in Drop at the second letter.
        /// </summary>
        internal static string DragDropFiles_DxpFileIsAlreadyOpen {
            get {
                return ResourceManager.GetString("DragDropFiles_DxpFileIsAlreadyOpen", resourceCulture);
            }
        }

        internal static string DragDropFiles_ErrorDialogTitle {
            get {
                return ResourceManager.GetString("DragDropFiles_ErrorDialogTitle", resourceCulture);
            }
        }

        internal static string DragDropFiles_ExtensionNotSupported {
            get {
                return ResourceManager.GetString("DragDropFiles_ExtensionNotSupported", resourceCulture);
            }
        }

        internal static string DragDropFiles_FileIsEmpty {
            get {
                return ResourceManager.GetString("DragDropFiles_FileIsEmpty", resourceCulture);
            }
        }

        /// <summary>
        /// Comes after FileIsEmpty because, after the shared FileIs, the letters of TooBig follow
        /// those of Empty.
        /// </summary>
        internal static string DragDropFiles_FileIsTooBig {
            get {
                return ResourceManager.GetString("DragDropFiles_FileIsTooBig", resourceCulture);
            }
        }

        internal static string DragDropFiles_ModFileRequiresDocument {
            get {
                return ResourceManager.GetString("DragDropFiles_ModFileRequiresDocument", resourceCulture);
            }
        }

        internal static string DragDropFiles_MultipleFilesNotSupported {
            get {
                return ResourceManager.GetString("DragDropFiles_MultipleFilesNotSupported", resourceCulture);
            }
        }

        internal static string DragDropFiles_NoModsLocalFileLicense {
            get {
                return ResourceManager.GetString("DragDropFiles_NoModsLocalFileLicense", resourceCulture);
            }
        }

        /// <summary>
        /// Four Drilldown_ keys start here. Drilldown follows DragDropFiles because, after the
        /// shared d-r, the i follows the a.
        /// </summary>
        internal static string Drilldown_Back {
            get {
                return ResourceManager.GetString("Drilldown_Back", resourceCulture);
            }
        }

        internal static string Drilldown_MoreDataActionInsights {
            get {
                return ResourceManager.GetString("Drilldown_MoreDataActionInsights", resourceCulture);
            }
        }

        internal static string Drilldown_MoreDataActionInsightsTooltip {
            get {
                return ResourceManager.GetString("Drilldown_MoreDataActionInsightsTooltip", resourceCulture);
            }
        }

        internal static string Drilldown_MoreLikeThis {
            get {
                return ResourceManager.GetString("Drilldown_MoreLikeThis", resourceCulture);
            }
        }

        /// <summary>
        /// The three DropDownMenu keys above UpdateCurve have no underscore after their prefix.
        /// ExportTable and ExportTableNoFormatting sort in that order because a key that is a
        /// prefix of another comes first.
        /// </summary>
        internal static string DropDownMenuExportTable {
            get {
                return ResourceManager.GetString("DropDownMenuExportTable", resourceCulture);
            }
        }

        internal static string DropDownMenuExportTableNoFormatting {
            get {
                return ResourceManager.GetString("DropDownMenuExportTableNoFormatting", resourceCulture);
            }
        }

        internal static string DropDownMenuTooltip {
            get {
                return ResourceManager.GetString("DropDownMenuTooltip", resourceCulture);
            }
        }

        internal static string DropDownMenuUpdateCurve {
            get {
                return ResourceManager.GetString("DropDownMenuUpdateCurve", resourceCulture);
            }
        }

        /// <summary>
        /// Start of the DropTarget block, the largest in the class. Keys here are ordered by the
        /// word after DropTarget, so BulletGraph and CalculatedValue come before Description.
        /// </summary>
        internal static string DropTargetBulletGraphComparativeValueAxisDescription {
            get {
                return ResourceManager.GetString("DropTargetBulletGraphComparativeValueAxisDescription", resourceCulture);
            }
        }

        internal static string DropTargetBulletGraphValueAxisDescription {
            get {
                return ResourceManager.GetString("DropTargetBulletGraphValueAxisDescription", resourceCulture);
            }
        }

        internal static string DropTargetCalculatedValueAxisDescription {
            get {
                return ResourceManager.GetString("DropTargetCalculatedValueAxisDescription", resourceCulture);
            }
        }

        /// <summary>
        /// The DropTargetDescription_ keys with an underscore come before
        /// DropTargetDescriptionAddCategories, because in the culture-aware order used here an
        /// underscore sorts ahead of letters.
        /// </summary>
        internal static string DropTargetDescription_ColumnsText {
            get {
                return ResourceManager.GetString("DropTargetDescription_ColumnsText", resourceCulture);
            }
        }

        internal static string DropTargetDescription_ExpressionsText {
            get {
                return ResourceManager.GetString("DropTargetDescription_ExpressionsText", resourceCulture);
            }
        }

        /// <summary>
        /// Comes after ExpressionsText, not before it, because the comparison reaches the s of
        /// Expressions against the T of Text. Compared without regard to case, t follows s.
        /// </summary>
        internal static string DropTargetDescription_ExpressionText {
            get {
                return ResourceManager.GetString("DropTargetDescription_ExpressionText", resourceCulture);
            }
        }

        internal static string DropTargetDescription_MapChartFeatureLayerAddNew {
            get {
                return ResourceManager.GetString("DropTargetDescription_MapChartFeatureLayerAddNew", resourceCulture);
            }
        }

        internal static string DropTargetDescription_MapChartMarkerLayerAddNew {
            get {
                return ResourceManager.GetString("DropTargetDescription_MapChartMarkerLayerAddNew", resourceCulture);
            }
        }

        /// <summary>
        /// Start of the DropTargetDescription keys without an underscore, which run from
        /// AddCategories down to ZAxis.
        /// </summary>
        internal static string DropTargetDescriptionAddCategories {
            get {
                return ResourceManager.GetString("DropTargetDescriptionAddCategories", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionAddColumns {
            get {
                return ResourceManager.GetString("DropTargetDescriptionAddColumns", resourceCulture);
            }
        }

        /// <summary>
        /// Begins with the whole of the AddColumns key, so it sorts directly after it. The lookup
        /// still treats it as an unrelated entry.
        /// </summary>
        internal static string DropTargetDescriptionAddColumnsToMeasureAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionAddColumnsToMeasureAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionCategoryAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionCategoryAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionColorAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionColorAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionColumnAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionColumnAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionHierarchyAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionHierarchyAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionHorizontalTrellisAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionHorizontalTrellisAxis", resourceCulture);
            }
        }

        /// <summary>
        /// The six DropTargetDescriptionKpi keys are AddNew, ColorAxis, ComparativeAxis, TileAxis,
        /// TimeAxis and ValueAxis. They sort among themselves by the word after Kpi.
        /// </summary>
        internal static string DropTargetDescriptionKpiAddNew {
            get {
                return ResourceManager.GetString("DropTargetDescriptionKpiAddNew", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionKpiColorAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionKpiColorAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionKpiComparativeAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionKpiComparativeAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionKpiTileAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionKpiTileAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionKpiTimeAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionKpiTimeAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionKpiValueAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionKpiValueAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionLineByAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionLineByAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionMeasureAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionMeasureAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionPanelTrellisAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionPanelTrellisAxis", resourceCulture);
            }
        }

        /// <summary>
        /// Pcp sorts after PanelTrellisAxis because c follows a at the second letter of the
        /// segment.
        /// </summary>
        internal static string DropTargetDescriptionPcpMeasureColumn {
            get {
                return ResourceManager.GetString("DropTargetDescriptionPcpMeasureColumn", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionRemoveColumnFromAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionRemoveColumnFromAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionRowAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionRowAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionSectorSizeAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionSectorSizeAxis", resourceCulture);
            }
        }

        /// <summary>
        /// Pairs with DropTargetDescriptionAddCategories: the Set and Add forms are separate keys
        /// with separate texts. One getter returning null has no effect on the other.
        /// </summary>
        internal static string DropTargetDescriptionSetCategories {
            get {
                return ResourceManager.GetString("DropTargetDescriptionSetCategories", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionSetColumns {
            get {
                return ResourceManager.GetString("DropTargetDescriptionSetColumns", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionShapeAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionShapeAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionSizeAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionSizeAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionTagMarkedDataWithTagName {
            get {
                return ResourceManager.GetString("DropTargetDescriptionTagMarkedDataWithTagName", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionValueAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionValueAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionVerticalTrellisAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionVerticalTrellisAxis", resourceCulture);
            }
        }

        /// <summary>
        /// The X, Y and Z axis keys close the DropTargetDescription block, because those letters
        /// follow every other segment start used in it.
        /// </summary>
        internal static string DropTargetDescriptionXAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionXAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionYAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionYAxis", resourceCulture);
            }
        }

        internal static string DropTargetDescriptionZAxis {
            get {
                return ResourceManager.GetString("DropTargetDescriptionZAxis", resourceCulture);
            }
        }

        /// <summary>
        /// Here the word Description ends the key instead of following DropTarget. That puts this
        /// entry after the whole DropTargetDescription block rather than inside it, so a search by
        /// that prefix alone misses it.
        /// </summary>
        internal static string DropTargetIconAxisDescription {
            get {
                return ResourceManager.GetString("DropTargetIconAxisDescription", resourceCulture);
            }
        }

        /// <summary>
        /// The four DropTargetNew keys name the element after New and end in Description, the same
        /// pattern as IconAxisDescription above.
        /// </summary>
        internal static string DropTargetNewBulletGraphDescription {
            get {
                return ResourceManager.GetString("DropTargetNewBulletGraphDescription", resourceCulture);
            }
        }

        internal static string DropTargetNewCalculatedValueDescription {
            get {
                return ResourceManager.GetString("DropTargetNewCalculatedValueDescription", resourceCulture);
            }
        }

        internal static string DropTargetNewIconDescription {
            get {
                return ResourceManager.GetString("DropTargetNewIconDescription", resourceCulture);
            }
        }

        internal static string DropTargetNewSparklineDescription {
            get {
                return ResourceManager.GetString("DropTargetNewSparklineDescription", resourceCulture);
            }
        }

        internal static string DropTargetRowAxisDescription {
            get {
                return ResourceManager.GetString("DropTargetRowAxisDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Sparkline X and Y axis keys follow DropTargetRowAxisDescription because S follows R.
        /// </summary>
        internal static string DropTargetSparklineXAxisDescription {
            get {
                return ResourceManager.GetString("DropTargetSparklineXAxisDescription", resourceCulture);
            }
        }

        internal static string DropTargetSparklineYAxisDescription {
            get {
                return ResourceManager.GetString("DropTargetSparklineYAxisDescription", resourceCulture);
            }
        }

        internal static string DuplicateVisualizationDropDownMenuItem_Title {
            get {
                return ResourceManager.GetString("DuplicateVisualizationDropDownMenuItem_Title", resourceCulture);
            }
        }

        /// <summary>
        /// First of eight DynamicPageLayoutDialog keys. The plain Height and Width keys sort
        /// directly before their LessThan variants, since a key that is a prefix of another comes
        /// first.
        /// </summary>
        internal static string DynamicPageLayoutDialogDeviceText {
            get {
                return ResourceManager.GetString("DynamicPageLayoutDialogDeviceText", resourceCulture);
            }
        }

        internal static string DynamicPageLayoutDialogDeviceWidth {
            get {
                return ResourceManager.GetString("DynamicPageLayoutDialogDeviceWidth", resourceCulture);
            }
        }

        internal static string DynamicPageLayoutDialogHeight {
            get {
                return ResourceManager.GetString("DynamicPageLayoutDialogHeight", resourceCulture);
            }
        }

        internal static string DynamicPageLayoutDialogHeightLessThan {
            get {
                return ResourceManager.GetString("DynamicPageLayoutDialogHeightLessThan", resourceCulture);
            }
        }

        /// <summary>
        /// Sorts between HeightLessThan and Title because S falls between H and T.
        /// </summary>
        internal static string DynamicPageLayoutDialogScrolledVisualizationAreaAt {
            get {
                return ResourceManager.GetString("DynamicPageLayoutDialogScrolledVisualizationAreaAt", resourceCulture);
            }
        }

        internal static string DynamicPageLayoutDialogTitle {
            get {
                return ResourceManager.GetString("DynamicPageLayoutDialogTitle", resourceCulture);
            }
        }

        internal static string DynamicPageLayoutDialogWidth {
            get {
                return ResourceManager.GetString("DynamicPageLayoutDialogWidth", resourceCulture);
            }
        }

        internal static string DynamicPageLayoutDialogWidthLessThan {
            get {
                return ResourceManager.GetString("DynamicPageLayoutDialogWidthLessThan", resourceCulture);
            }
        }

        /// <summary>
        /// Start of the Edit keys. Unprefixed names such as EditCalculation and EditDataTitle are
        /// interleaved with grouped ones such as EditDataTablesDialog_, purely by alphabetical
        /// position.
        /// </summary>
        internal static string EditCalculation {
            get {
                return ResourceManager.GetString("EditCalculation", resourceCulture);
            }
        }

        internal static string EditDataPropertyTitle {
            get {
                return ResourceManager.GetString("EditDataPropertyTitle", resourceCulture);
            }
        }

        internal static string EditDataTablesDialog_DataTableListBoxLabel {
            get {
                return ResourceManager.GetString("EditDataTablesDialog_DataTableListBoxLabel", resourceCulture);
            }
        }

        internal static string EditDataTablesDialog_DialogTitle {
            get {
                return ResourceManager.GetString("EditDataTablesDialog_DialogTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Sorts after EditDataTablesDialog_ because, after the shared EditDataT, the i of Title
        /// follows the a of Tables.
        /// </summary>
        internal static string EditDataTitle {
            get {
                return ResourceManager.GetString("EditDataTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Matches the pattern of the DocumentWebView_ keys but is a different entry. The two
        /// summaries and titles are localized separately even where their texts may coincide.
        /// </summary>
        internal static string EditExternalActionWebView_SetEndpoint_Update_external_action_summary {
            get {
                return ResourceManager.GetString("EditExternalActionWebView_SetEndpoint_Update_external_action_summary", resourceCulture);
            }
        }

        internal static string EditExternalActionWebView_SetEndpoint_Update_external_action_title {
            get {
                return ResourceManager.GetString("EditExternalActionWebView_SetEndpoint_Update_external_action_title", resourceCulture);
            }
        }

        internal static string EditHtmlButtonTooltip {
            get {
                return ResourceManager.GetString("EditHtmlButtonTooltip", resourceCulture);
            }
        }

        /// <summary>
        /// Five EditMarkingsDialog_ keys are followed by EditMarkingsDropDownMenuItem_Title. Dialog
        /// sorts before DropDown because i precedes r.
        /// </summary>
        internal static string EditMarkingsDialog_DeleteTooltip {
            get {
                return ResourceManager.GetString("EditMarkingsDialog_DeleteTooltip", resourceCulture);
            }
        }

        internal static string EditMarkingsDialog_DialogTitle {
            get {
                return ResourceManager.GetString("EditMarkingsDialog_DialogTitle", resourceCulture);
            }
        }

        internal static string EditMarkingsDialog_EditTooltip {
            get {
                return ResourceManager.GetString("EditMarkingsDialog_EditTooltip", resourceCulture);
            }
        }

        internal static string EditMarkingsDialog_ListBoxLabel {
            get {
                return ResourceManager.GetString("EditMarkingsDialog_ListBoxLabel", resourceCulture);
            }
        }

        internal static string EditMarkingsDialog_NewItemTooltip {
            get {
                return ResourceManager.GetString("EditMarkingsDialog_NewItemTooltip", resourceCulture);
            }
        }

        internal static string EditMarkingsDropDownMenuItem_Title {
            get {
                return ResourceManager.GetString("EditMarkingsDropDownMenuItem_Title", resourceCulture);
            }
        }

        internal static string EditPageTitleDialog_EditTitle {
            get {
                return ResourceManager.GetString("EditPageTitleDialog_EditTitle", resourceCulture);
            }
        }

        internal static string EditPageTitleDialog_Title {
            get {
                return ResourceManager.GetString("EditPageTitleDialog_Title", resourceCulture);
            }
        }

        /// <summary>
        /// The EditProducer keys come before the EditProperty keys because d precedes p at the
        /// fourth letter after Edit.
        /// </summary>
        internal static string EditProducerErrorDialogMessage {
            get {
                return ResourceManager.GetString("EditProducerErrorDialogMessage", resourceCulture);
            }
        }

        internal static string EditProducerErrorDialogTitle {
            get {
                return ResourceManager.GetString("EditProducerErrorDialogTitle", resourceCulture);
            }
        }

        internal static string EditPropertyProgressDescription {
            get {
                return ResourceManager.GetString("EditPropertyProgressDescription", resourceCulture);
            }
        }

        internal static string EditPropertyProgressTitle {
            get {
                return ResourceManager.GetString("EditPropertyProgressTitle", resourceCulture);
            }
        }

        internal static string EditPropertyValue {
            get {
                return ResourceManager.GetString("EditPropertyValue", resourceCulture);
            }
        }

        /// <summary>
        /// First of the eleven EditReplaceValue_ keys. Each getter is independent, so the group's
        /// strings can be added, renamed or removed one at a time.
        /// </summary>
        internal static string EditReplaceValue_AddButtonTooltip {
            get {
                return ResourceManager.GetString("EditReplaceValue_AddButtonTooltip", resourceCulture);
            }
        }

        internal static string EditReplaceValue_IdentifyRowBy {
            get {
                return ResourceManager.GetString("EditReplaceValue_IdentifyRowBy", resourceCulture);
            }
        }

        internal static string EditReplaceValue_InColumn {
            get {
                return ResourceManager.GetString("EditReplaceValue_InColumn", resourceCulture);
            }
        }

        internal static string EditReplaceValue_KeyColumn {
            get {
                return ResourceManager.GetString("EditReplaceValue_KeyColumn", resourceCulture);
            }
        }

        internal static string EditReplaceValue_NoColumnSelected {
            get {
                return ResourceManager.GetString("EditReplaceValue_NoColumnSelected", resourceCulture);
            }
        }

        /// <summary>
        /// This key spells ToolTip with a capital T in Tip, unlike the Tooltip keys elsewhere in
        /// the class. With case-sensitive lookup, the resource entry must use this exact casing or
        /// the getter returns null.
        /// </summary>
        internal static string EditReplaceValue_NoKeyColumnsToolTip {
            get {
                return ResourceManager.GetString("EditReplaceValue_NoKeyColumnsToolTip", resourceCulture);
            }
        }

        internal static string EditReplaceValue_PreviousValue {
            get {
                return ResourceManager.GetString("EditReplaceValue_PreviousValue", resourceCulture);
            }
        }

        internal static string EditReplaceValue_ReplaceValueWith {
            get {
                return ResourceManager.GetString("EditReplaceValue_ReplaceValueWith", resourceCulture);
            }
        }

        /// <summary>
        /// A key that is a prefix of another sorts first, so Value comes directly before
        /// ValueAfterFormatting.
        /// </summary>
        internal static string EditReplaceValue_Value {
            get {
                return ResourceManager.GetString("EditReplaceValue_Value", resourceCulture);
            }
        }

        internal static string EditReplaceValue_ValueAfterFormatting {
            get {
                return ResourceManager.GetString("EditReplaceValue_ValueAfterFormatting", resourceCulture);
            }
        }

        internal static string EditReplaceValue_WarnMultipleReplaceText {
            get {
                return ResourceManager.GetString("EditReplaceValue_WarnMultipleReplaceText", resourceCulture);
            }
        }

        internal static string EditTextAreaButtonTooltip {
            get {
                return ResourceManager.GetString("EditTextAreaButtonTooltip", resourceCulture);
            }
        }

        /// <summary>
        /// Eight EmptyPage_ keys follow. Each card has a Desc key and a Title key, and Desc sorts
        /// before Title.
        /// </summary>
        internal static string EmptyPage_Header {
            get {
                return ResourceManager.GetString("EmptyPage_Header", resourceCulture);
            }
        }

        internal static string EmptyPage_Intro {
            get {
                return ResourceManager.GetString("EmptyPage_Intro", resourceCulture);
            }
        }

        internal static string EmptyPage_RecommendationsCardDesc {
            get {
                return ResourceManager.GetString("EmptyPage_RecommendationsCardDesc", resourceCulture);
            }
        }

        internal static string EmptyPage_RecommendationsCardTitle {
            get {
                return ResourceManager.GetString("EmptyPage_RecommendationsCardTitle", resourceCulture);
            }
        }

        internal static string EmptyPage_SearchCardDesc {
            get {
                return ResourceManager.GetString("EmptyPage_SearchCardDesc", resourceCulture);
            }
        }

        internal static string EmptyPage_SearchCardTitle {
            get {
                return ResourceManager.GetString("EmptyPage_SearchCardTitle", resourceCulture);
            }
        }

        internal static string EmptyPage_VisualizationsCardDesc {
            get {
                return ResourceManager.GetString("EmptyPage_VisualizationsCardDesc", resourceCulture);
            }
        }

        internal static string EmptyPage_VisualizationsCardTitle {
            get {
                return ResourceManager.GetString("EmptyPage_VisualizationsCardTitle", resourceCulture);
            }
        }

        /// <summary>
        /// First of the nine ErrorDialog_ keys. HideDetails and ShowDetails are separate entries,
        /// so the two button captions can differ in every culture.
        /// </summary>
        internal static string ErrorDialog_CloseAnalysis {
            get {
                return ResourceManager.GetString("ErrorDialog_CloseAnalysis", resourceCulture);
            }
        }

        internal static string ErrorDialog_ConnectionLost {
            get {
                return ResourceManager.GetString("ErrorDialog_ConnectionLost", resourceCulture);
            }
        }

        internal static string ErrorDialog_DocumentStateMessage {
            get {
                return ResourceManager.GetString("ErrorDialog_DocumentStateMessage", resourceCulture);
            }
        }

        internal static string ErrorDialog_HideDetails {
            get {
                return ResourceManager.GetString("ErrorDialog_HideDetails", resourceCulture);
            }
        }

        internal static string ErrorDialog_OpenLibrary {
            get {
                return ResourceManager.GetString("ErrorDialog_OpenLibrary", resourceCulture);
            }
        }

        internal static string ErrorDialog_RefCode {
            get {
                return ResourceManager.GetString("ErrorDialog_RefCode", resourceCulture);
            }
        }

        /// <summary>
        /// Reopen sorts before Report because, after the shared Re, o precedes p.
        /// </summary>
        internal static string ErrorDialog_Reopen {
            get {
                return ResourceManager.GetString("ErrorDialog_Reopen", resourceCulture);
            }
        }

        internal static string ErrorDialog_Report {
            get {
                return ResourceManager.GetString("ErrorDialog_Report", resourceCulture);
            }
        }

        internal static string ErrorDialog_ShowDetails {
            get {
                return ResourceManager.GetString("ErrorDialog_ShowDetails", resourceCulture);
            }
        }

        /// <summary>
        /// The ExcelExportTableTool keys come before ExcelExportToolErrorDialogTitle because, after
        /// ExcelExportT, a precedes o.
        /// </summary>
        internal static string ExcelExportTableToolFilter {
            get {
                return ResourceManager.GetString("ExcelExportTableToolFilter", resourceCulture);
            }
        }

        internal static string ExcelExportTableToolMenuText {
            get {
                return ResourceManager.GetString("ExcelExportTableToolMenuText", resourceCulture);
            }
        }

        internal static string ExcelExportTableToolMenuTooltip {
            get {
                return ResourceManager.GetString("ExcelExportTableToolMenuTooltip", resourceCulture);
            }
        }

        internal static string ExcelExportToolErrorDialogTitle {
            get {
                return ResourceManager.GetString("ExcelExportToolErrorDialogTitle", resourceCulture);
            }
        }

        internal static string ExcelExportToolProgressDescription {
            get {
                return ResourceManager.GetString("ExcelExportToolProgressDescription", resourceCulture);
            }
        }

        internal static string ExistingConnection_TypeDescription {
            get {
                return ResourceManager.GetString("ExistingConnection_TypeDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Sorts after ExistingConnection_ because t follows s at the fourth letter.
        /// </summary>
        internal static string ExitMaximizeCanvasTooltip {
            get {
                return ResourceManager.GetString("ExitMaximizeCanvasTooltip", resourceCulture);
            }
        }

        /// <summary>
        /// The four ExportData_ keys sort ahead of ExportDataLabel and ExportDataToLibraryTitle,
        /// because the underscore precedes letters in this order.
        /// </summary>
        internal static string ExportData_AllRows {
            get {
                return ResourceManager.GetString("ExportData_AllRows", resourceCulture);
            }
        }

        internal static string ExportData_FileFormat {
            get {
                return ResourceManager.GetString("ExportData_FileFormat", resourceCulture);
            }
        }

        internal static string ExportData_FilteredRows {
            get {
                return ResourceManager.GetString("ExportData_FilteredRows", resourceCulture);
            }
        }

        internal static string ExportData_Marking {
            get {
                return ResourceManager.GetString("ExportData_Marking", resourceCulture);
            }
        }

        internal static string ExportDataLabel {
            get {
                return ResourceManager.GetString("ExportDataLabel", resourceCulture);
            }
        }

        internal static string ExportDataToLibraryTitle {
            get {
                return ResourceManager.GetString("ExportDataToLibraryTitle", resourceCulture);
            }
        }

        internal static string ExportMenuText {
            get {
                return ResourceManager.GetString("ExportMenuText", resourceCulture);
            }
        }

        internal static string ExportPageImageTool {
            get {
                return ResourceManager.GetString("ExportPageImageTool", resourceCulture);
            }
        }

        internal static string ExportPageNumberText {
            get {
                return ResourceManager.GetString("ExportPageNumberText", resourceCulture);
            }
        }

        internal static string ExportPlotImageTool {
            get {
                return ResourceManager.GetString("ExportPlotImageTool", resourceCulture);
            }
        }

        /// <summary>
        /// Start of the ten ExportPreview keys. The three AspectRatioOptions keys, then six Button
        /// keys, then CustomAspectRatioRelativeTextSize follow in alphabetical order.
        /// </summary>
        internal static string ExportPreviewAspectRatioOptionsAsOnYourScreen {
            get {
                return ResourceManager.GetString("ExportPreviewAspectRatioOptionsAsOnYourScreen", resourceCulture);
            }
        }

        internal static string ExportPreviewAspectRatioOptionsCustom {
            get {
                return ResourceManager.GetString("ExportPreviewAspectRatioOptionsCustom", resourceCulture);
            }
        }

        internal static string ExportPreviewAspectRatioOptionsFitToPdfPage {
            get {
                return ResourceManager.GetString("ExportPreviewAspectRatioOptionsFitToPdfPage", resourceCulture);
            }
        }

        internal static string ExportPreviewButtonCancel {
            get {
                return ResourceManager.GetString("ExportPreviewButtonCancel", resourceCulture);
            }
        }

        internal static string ExportPreviewButtonExport {
            get {
                return ResourceManager.GetString("ExportPreviewButtonExport", resourceCulture);
            }
        }

        internal static string ExportPreviewButtonNextPage {
            get {
                return ResourceManager.GetString("ExportPreviewButtonNextPage", resourceCulture);
            }
        }

        internal static string ExportPreviewButtonPreviousPage {
            get {
                return ResourceManager.GetString("ExportPreviewButtonPreviousPage", resourceCulture);
            }
        }

        internal static string ExportPreviewButtonZoomIn {
            get {
                return ResourceManager.GetString("ExportPreviewButtonZoomIn", resourceCulture);
            }
        }

        internal static string ExportPreviewButtonZoomOut {
            get {
                return ResourceManager.GetString("ExportPreviewButtonZoomOut", resourceCulture);
            }
        }

        /// <summary>
        /// Last entry in the class. A new key that sorts after it goes below this getter, and every
        /// getter added follows the same one-line GetString pattern with resourceCulture.
        /// </summary>
        internal static string ExportPreviewCustomAspectRatioRelativeTextSize {
            get {
                return ResourceManager.GetString("ExportPreviewCustomAspectRatioRelativeTextSize", resourceCulture);
            }
        }
    }
}
