/*
 * Exposes user-interface text as read-only static string properties on the internal partial class
 * WebControlResources, covering summary views, tab controls, table plot context menus, tags,
 * toolbars and the top bar. Every getter here passes its key, a string literal spelled exactly
 * like the property name, together with the shared resourceCulture member to
 * ResourceManager.GetString and returns that call's result unchanged. Nothing is cached: each read
 * does a fresh lookup, so a change to resourceCulture between two reads shows up in the second
 * one. The properties hold no state of their own, depend on nothing but those two class members,
 * and can be read in any order.
 */
namespace Elteno.Dxp.Web
{
	internal partial class WebControlResources {
		
		/// <summary>
		/// The literal passed to GetString is the key used for the lookup, and here it matches the
		/// property name character for character. Renaming only the property leaves the lookup
		/// working, but editing only the literal points the getter at a different entry.
		/// </summary>
		internal static string SummaryView_RecommendationAddRowsToExistingTooltip {
			get {
				// resourceCulture is read when this call runs, not when the class is loaded, so
				// the text returned reflects whatever culture that member holds at the moment of
				// the read.
				return ResourceManager.GetString("SummaryView_RecommendationAddRowsToExistingTooltip", resourceCulture);
			}
		}
		
		/// <summary>
		/// No result is stored. Reading this property twice performs two lookups, so a caller that
		/// needs the same text many times in a loop can keep the returned string in a local.
		/// </summary>
		internal static string SummaryView_RenameTableTooltip {
			get {
				return ResourceManager.GetString("SummaryView_RenameTableTooltip", resourceCulture);
			}
		}
		
		/// <summary>
		/// The caption comes back exactly as the lookup returns it. This getter does no trimming,
		/// escaping or formatting of its own.
		/// </summary>
		internal static string SummaryView_RestartDataLoadingButtonText {
			get {
				return ResourceManager.GetString("SummaryView_RestartDataLoadingButtonText", resourceCulture);
			}
		}
		
		/// <summary>
		/// The getter does not inspect what GetString returns, so an empty string stored for this
		/// key reaches the caller as an empty string.
		/// </summary>
		internal static string SummaryView_TransformationsAdded {
			get {
				return ResourceManager.GetString("SummaryView_TransformationsAdded", resourceCulture);
			}
		}
		
		/// <summary>
		/// Keeping key and property name identical, as here, means a maintainer can find the
		/// resource entry by searching for the property name alone.
		/// </summary>
		internal static string SummaryView_TypeToCreateANewProperty {
			get {
				return ResourceManager.GetString("SummaryView_TypeToCreateANewProperty", resourceCulture);
			}
		}
		
		/// <summary>
		/// This key has no area prefix, unlike most of its neighbours. It is looked up the same
		/// way; a prefix is only part of the key text and changes nothing in how a getter behaves.
		/// </summary>
		internal static string SwitchToWebAuthorMode {
			get {
				return ResourceManager.GetString("SwitchToWebAuthorMode", resourceCulture);
			}
		}
		
		/// <summary>
		/// The entry is returned as stored. If the text is meant to be combined with another value,
		/// that combining is not done in this getter.
		/// </summary>
		internal static string SwitchVisualizationTo {
			get {
				return ResourceManager.GetString("SwitchVisualizationTo", resourceCulture);
			}
		}
		
		/// <summary>
		/// Each tab control string has its own key, so changing the wording of this label in the
		/// resources affects only this property.
		/// </summary>
		internal static string TabControlDeleteLabel {
			get {
				return ResourceManager.GetString("TabControlDeleteLabel", resourceCulture);
			}
		}
		
		/// <summary>
		/// TabControlModeLinks, TabControlModeNone, TabControlModeOff and TabControlModeTabs read
		/// four separate keys. Nothing in this class links them, checks that all four exist or
		/// fixes an order among them.
		/// </summary>
		internal static string TabControlModeLinks {
			get {
				return ResourceManager.GetString("TabControlModeLinks", resourceCulture);
			}
		}
		
		internal static string TabControlModeNone {
			get {
				return ResourceManager.GetString("TabControlModeNone", resourceCulture);
			}
		}
		
		/// <summary>
		/// TabControlModeOff and TabControlModeNone are distinct keys even though both are mode
		/// labels. A translation entered under one is not picked up by the other.
		/// </summary>
		internal static string TabControlModeOff {
			get {
				return ResourceManager.GetString("TabControlModeOff", resourceCulture);
			}
		}
		
		internal static string TabControlModeTabs {
			get {
				return ResourceManager.GetString("TabControlModeTabs", resourceCulture);
			}
		}
		
		/// <summary>
		/// This key and TabControlOpenPageLayoutOptionsDialog below share the TabControlOpenPage
		/// stem but are unrelated entries. The shared stem has no effect on the lookup.
		/// </summary>
		internal static string TabControlOpenPageInNewWindow {
			get {
				return ResourceManager.GetString("TabControlOpenPageInNewWindow", resourceCulture);
			}
		}
		
		internal static string TabControlOpenPageLayoutOptionsDialog {
			get {
				return ResourceManager.GetString("TabControlOpenPageLayoutOptionsDialog", resourceCulture);
			}
		}
		
		/// <summary>
		/// TabControlPageHidden, TabControlPageHide and TabControlPageShow are three independent
		/// keys, so a wording change to one leaves the other two untouched.
		/// </summary>
		internal static string TabControlPageHidden {
			get {
				return ResourceManager.GetString("TabControlPageHidden", resourceCulture);
			}
		}
		
		internal static string TabControlPageHide {
			get {
				return ResourceManager.GetString("TabControlPageHide", resourceCulture);
			}
		}
		
		/// <summary>
		/// The back and forward button names are separate keys; swapping the literals between the
		/// two getters would swap the texts users see.
		/// </summary>
		internal static string TabControlPageHistoryBackButtonName {
			get {
				return ResourceManager.GetString("TabControlPageHistoryBackButtonName", resourceCulture);
			}
		}
		
		internal static string TabControlPageHistoryForwardButtonName {
			get {
				return ResourceManager.GetString("TabControlPageHistoryForwardButtonName", resourceCulture);
			}
		}
		
		/// <summary>
		/// The page navigation text is fetched on every read like the rest; nothing here remembers
		/// earlier reads or keeps track of which page is shown.
		/// </summary>
		internal static string TabControlPageNavigation {
			get {
				return ResourceManager.GetString("TabControlPageNavigation", resourceCulture);
			}
		}
		
		internal static string TabControlPageShow {
			get {
				return ResourceManager.GetString("TabControlPageShow", resourceCulture);
			}
		}
		
		internal static string TabControlRenamePage {
			get {
				return ResourceManager.GetString("TabControlRenamePage", resourceCulture);
			}
		}
		
		/// <summary>
		/// The literal must keep the exact spelling TabControlSelectPageDropdown. A typo in it
		/// produces no compile error and only shows up when the lookup runs.
		/// </summary>
		internal static string TabControlSelectPageDropdown {
			get {
				return ResourceManager.GetString("TabControlSelectPageDropdown", resourceCulture);
			}
		}
		
		/// <summary>
		/// Table_ and TablePlotContextMenu_ are different key prefixes. Each getter passes
		/// whichever literal it holds, so a key moved between groups must keep its full prefixed
		/// text.
		/// </summary>
		internal static string Table_CopyCellValue {
			get {
				return ResourceManager.GetString("Table_CopyCellValue", resourceCulture);
			}
		}
		
		/// <summary>
		/// TablePlotContextMenu_Add_SortAsc and TablePlotContextMenu_SortAsc further down are
		/// separate keys. Changing the entry for one leaves the other's text as it was.
		/// </summary>
		internal static string TablePlotContextMenu_Add_SortAsc {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_Add_SortAsc", resourceCulture);
			}
		}
		
		/// <summary>
		/// The descending counterpart follows the same pairing. TablePlotContextMenu_Add_SortDesc
		/// and TablePlotContextMenu_SortDesc each resolve on their own.
		/// </summary>
		internal static string TablePlotContextMenu_Add_SortDesc {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_Add_SortDesc", resourceCulture);
			}
		}
		
		/// <summary>
		/// Tooltip texts use keys of their own, so a tooltip and any caption with similar wording
		/// are never shared through a single entry.
		/// </summary>
		internal static string TablePlotContextMenu_BackgroundColorTooltip {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_BackgroundColorTooltip", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_ColumnAlignCenter {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_ColumnAlignCenter", resourceCulture);
			}
		}
		
		/// <summary>
		/// The ColumnAlign keys (Center, DataType, Left, Right) are fetched one per property, and
		/// no getter falls back to another key if its own entry is empty.
		/// </summary>
		internal static string TablePlotContextMenu_ColumnAlignDataType {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_ColumnAlignDataType", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_ColumnAlignLeft {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_ColumnAlignLeft", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_ColumnAlignRight {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_ColumnAlignRight", resourceCulture);
			}
		}
		
		/// <summary>
		/// ColumnAlignValues and ColumnAlignValuesTitle are looked up through separate keys, so the
		/// caption and the title text can be worded and translated independently.
		/// </summary>
		internal static string TablePlotContextMenu_ColumnAlignValues {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_ColumnAlignValues", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_ColumnAlignValuesTitle {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_ColumnAlignValuesTitle", resourceCulture);
			}
		}
		
		/// <summary>
		/// The same caption-and-title pairing applies to ColumnWidth and ColumnWidthTitle: two
		/// keys, two lookups, two independent entries.
		/// </summary>
		internal static string TablePlotContextMenu_ColumnWidth {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_ColumnWidth", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_ColumnWidthTitle {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_ColumnWidthTitle", resourceCulture);
			}
		}
		
		/// <summary>
		/// GrandTotalHeaderSection and GrandTotalValueSection differ only in the middle word of
		/// their keys. Each one resolves only to its own entry.
		/// </summary>
		internal static string TablePlotContextMenu_GrandTotalHeaderSection {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_GrandTotalHeaderSection", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_GrandTotalValueSection {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_GrandTotalValueSection", resourceCulture);
			}
		}
		
		/// <summary>
		/// The six HeaderAlign keys (Bottom, Center, Left, Middle, Right, Top) sit side by side
		/// here. Center and Middle are distinct keys, so each needs its own entry.
		/// </summary>
		internal static string TablePlotContextMenu_HeaderAlignBottom {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_HeaderAlignBottom", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_HeaderAlignCenter {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_HeaderAlignCenter", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_HeaderAlignLeft {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_HeaderAlignLeft", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_HeaderAlignMiddle {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_HeaderAlignMiddle", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_HeaderAlignRight {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_HeaderAlignRight", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_HeaderAlignTop {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_HeaderAlignTop", resourceCulture);
			}
		}
		
		/// <summary>
		/// The two HeaderOrientation keys are independent lookups; nothing here keeps the
		/// horizontal and vertical labels consistent with each other.
		/// </summary>
		internal static string TablePlotContextMenu_HeaderOrientationHorizontal {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_HeaderOrientationHorizontal", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_HeaderOrientationVertical {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_HeaderOrientationVertical", resourceCulture);
			}
		}
		
		/// <summary>
		/// HeaderSection and HeaderSectionTitle again split caption and title across two keys and
		/// two lookups.
		/// </summary>
		internal static string TablePlotContextMenu_HeaderSection {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_HeaderSection", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_HeaderSectionTitle {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_HeaderSectionTitle", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_HideColumn {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_HideColumn", resourceCulture);
			}
		}
		
		/// <summary>
		/// MarkValues and MarkValuesTitle follow the caption-and-title pattern, each with its own
		/// key.
		/// </summary>
		internal static string TablePlotContextMenu_MarkValues {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_MarkValues", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_MarkValuesTitle {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_MarkValuesTitle", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_MoveColumnFirst {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_MoveColumnFirst", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_MoveColumnLast {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_MoveColumnLast", resourceCulture);
			}
		}
		
		/// <summary>
		/// SizeToFit and SizeToFitTitle are read separately, so editing one entry has no effect on
		/// the other.
		/// </summary>
		internal static string TablePlotContextMenu_SizeToFit {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_SizeToFit", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_SizeToFitTitle {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_SizeToFitTitle", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_SortAsc {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_SortAsc", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_SortDesc {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_SortDesc", resourceCulture);
			}
		}
		
		/// <summary>
		/// Sorting and SortingTitle are likewise two keys. Renaming one of these properties for
		/// symmetry must leave its literal key alone.
		/// </summary>
		internal static string TablePlotContextMenu_Sorting {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_Sorting", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_SortingTitle {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_SortingTitle", resourceCulture);
			}
		}
		
		/// <summary>
		/// SortNone and SortNoneText are distinct keys. The getter for one never reads the other.
		/// </summary>
		internal static string TablePlotContextMenu_SortNone {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_SortNone", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_SortNoneText {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_SortNoneText", resourceCulture);
			}
		}
		
		/// <summary>
		/// Each of the three "style individually" captions (column values, header, row values)
		/// comes with a tooltip key read through its own property.
		/// </summary>
		internal static string TablePlotContextMenu_StyleColumnValuesIndividually {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_StyleColumnValuesIndividually", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_StyleColumnValuesIndividuallyTooltip {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_StyleColumnValuesIndividuallyTooltip", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_StyleHeaderIndividually {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_StyleHeaderIndividually", resourceCulture);
			}
		}
		
		/// <summary>
		/// The header option has two tooltip keys, one ending in DisabledTooltip and one in
		/// Tooltip. This class only supplies both texts; it does not choose between them.
		/// </summary>
		internal static string TablePlotContextMenu_StyleHeaderIndividuallyDisabledTooltip {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_StyleHeaderIndividuallyDisabledTooltip", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_StyleHeaderIndividuallyTooltip {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_StyleHeaderIndividuallyTooltip", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_StyleRowValuesIndividually {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_StyleRowValuesIndividually", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_StyleRowValuesIndividuallyTooltip {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_StyleRowValuesIndividuallyTooltip", resourceCulture);
			}
		}
		
		/// <summary>
		/// SubtotalHeaderSection and SubtotalValueSection mirror the grand total pair above and are
		/// looked up in the same way.
		/// </summary>
		internal static string TablePlotContextMenu_SubtotalHeaderSection {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_SubtotalHeaderSection", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_SubtotalValueSection {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_SubtotalValueSection", resourceCulture);
			}
		}
		
		/// <summary>
		/// The bold, color and italic tooltips are three separate keys, so each text-style tooltip
		/// can be reworded on its own.
		/// </summary>
		internal static string TablePlotContextMenu_TextBoldTooltip {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_TextBoldTooltip", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_TextColorTooltip {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_TextColorTooltip", resourceCulture);
			}
		}
		
		internal static string TablePlotContextMenu_TextItalicTooltip {
			get {
				return ResourceManager.GetString("TablePlotContextMenu_TextItalicTooltip", resourceCulture);
			}
		}
		
		/// <summary>
		/// The Tag_ prefix here and the Tags_ prefix of Tags_DeleteTagMessageBoxTitle further down
		/// are spelled differently. Each literal has to match its own entry exactly.
		/// </summary>
		internal static string Tag_DeleteTagMessage {
			get {
				return ResourceManager.GetString("Tag_DeleteTagMessage", resourceCulture);
			}
		}
		
		internal static string TagCollection_AddCollection {
			get {
				return ResourceManager.GetString("TagCollection_AddCollection", resourceCulture);
			}
		}
		
		/// <summary>
		/// TagCollection_CancelButtonText, TagCollection_OkButtonText and
		/// TagCollection_HelpButtonText are keys separate from any other cancel, OK or help text,
		/// so changing them affects only this group.
		/// </summary>
		internal static string TagCollection_CancelButtonText {
			get {
				return ResourceManager.GetString("TagCollection_CancelButtonText", resourceCulture);
			}
		}
		
		/// <summary>
		/// TagCollection_Creation_Title and TagCollection_Editing_Title are two keys. No getter
		/// derives one from the other.
		/// </summary>
		internal static string TagCollection_Creation_Title {
			get {
				return ResourceManager.GetString("TagCollection_Creation_Title", resourceCulture);
			}
		}
		
		internal static string TagCollection_DeleteButton {
			get {
				return ResourceManager.GetString("TagCollection_DeleteButton", resourceCulture);
			}
		}
		
		internal static string TagCollection_Description {
			get {
				return ResourceManager.GetString("TagCollection_Description", resourceCulture);
			}
		}
		
		internal static string TagCollection_EditButton {
			get {
				return ResourceManager.GetString("TagCollection_EditButton", resourceCulture);
			}
		}
		
		internal static string TagCollection_EditCollection {
			get {
				return ResourceManager.GetString("TagCollection_EditCollection", resourceCulture);
			}
		}
		
		internal static string TagCollection_Editing_Title {
			get {
				return ResourceManager.GetString("TagCollection_Editing_Title", resourceCulture);
			}
		}
		
		internal static string TagCollection_EditTag {
			get {
				return ResourceManager.GetString("TagCollection_EditTag", resourceCulture);
			}
		}
		
		internal static string TagCollection_HelpButtonText {
			get {
				return ResourceManager.GetString("TagCollection_HelpButtonText", resourceCulture);
			}
		}
		
		internal static string TagCollection_InputDescriptionLabel {
			get {
				return ResourceManager.GetString("TagCollection_InputDescriptionLabel", resourceCulture);
			}
		}
		
		/// <summary>
		/// Error texts are returned as stored. This getter checks nothing about names itself and
		/// only supplies the message text.
		/// </summary>
		internal static string TagCollection_InputNameExistsErrorMessage {
			get {
				return ResourceManager.GetString("TagCollection_InputNameExistsErrorMessage", resourceCulture);
			}
		}
		
		internal static string TagCollection_InputNameLabel {
			get {
				return ResourceManager.GetString("TagCollection_InputNameLabel", resourceCulture);
			}
		}
		
		/// <summary>
		/// The too-long message for input names uses a key separate from
		/// TagCollection_TagNameTooLong_Error and TagCollection_TagCollectionNameTooLong_Error
		/// further down. These are three independent entries.
		/// </summary>
		internal static string TagCollection_InputNameTooLongErrorMessage {
			get {
				return ResourceManager.GetString("TagCollection_InputNameTooLongErrorMessage", resourceCulture);
			}
		}
		
		/// <summary>
		/// The move-down and move-up button texts are independent lookups; swapping the two
		/// literals would swap the labels users see.
		/// </summary>
		internal static string TagCollection_MoveDownButton {
			get {
				return ResourceManager.GetString("TagCollection_MoveDownButton", resourceCulture);
			}
		}
		
		internal static string TagCollection_MoveUpButton {
			get {
				return ResourceManager.GetString("TagCollection_MoveUpButton", resourceCulture);
			}
		}
		
		internal static string TagCollection_Name {
			get {
				return ResourceManager.GetString("TagCollection_Name", resourceCulture);
			}
		}
		
		internal static string TagCollection_NewButton {
			get {
				return ResourceManager.GetString("TagCollection_NewButton", resourceCulture);
			}
		}
		
		internal static string TagCollection_NewTag {
			get {
				return ResourceManager.GetString("TagCollection_NewTag", resourceCulture);
			}
		}
		
		internal static string TagCollection_OkButtonText {
			get {
				return ResourceManager.GetString("TagCollection_OkButtonText", resourceCulture);
			}
		}
		
		internal static string TagCollection_PopOverTextDeleteTag {
			get {
				return ResourceManager.GetString("TagCollection_PopOverTextDeleteTag", resourceCulture);
			}
		}
		
		/// <summary>
		/// Each error here comes in two keys: a body key such as
		/// TagCollection_SameTagCollectionName_Error and a title key with Title inserted after the
		/// TagCollection_ prefix. Both must exist for a title and a body to have text.
		/// </summary>
		internal static string TagCollection_SameTagCollectionName_Error {
			get {
				return ResourceManager.GetString("TagCollection_SameTagCollectionName_Error", resourceCulture);
			}
		}
		
		internal static string TagCollection_SameTagName_Error {
			get {
				return ResourceManager.GetString("TagCollection_SameTagName_Error", resourceCulture);
			}
		}
		
		internal static string TagCollection_TagCollectionNameTooLong_Error {
			get {
				return ResourceManager.GetString("TagCollection_TagCollectionNameTooLong_Error", resourceCulture);
			}
		}
		
		internal static string TagCollection_TagListLabel {
			get {
				return ResourceManager.GetString("TagCollection_TagListLabel", resourceCulture);
			}
		}
		
		internal static string TagCollection_TagNameTooLong_Error {
			get {
				return ResourceManager.GetString("TagCollection_TagNameTooLong_Error", resourceCulture);
			}
		}
		
		/// <summary>
		/// The title keys mirror the body keys above one for one; renaming a body key without its
		/// title partner breaks the pairing only in the resources, not at compile time.
		/// </summary>
		internal static string TagCollection_TitleSameTagCollectionName_Error {
			get {
				return ResourceManager.GetString("TagCollection_TitleSameTagCollectionName_Error", resourceCulture);
			}
		}
		
		internal static string TagCollection_TitleSameTagName_Error {
			get {
				return ResourceManager.GetString("TagCollection_TitleSameTagName_Error", resourceCulture);
			}
		}
		
		internal static string TagCollection_TitleTagCollectionNameTooLong_Error {
			get {
				return ResourceManager.GetString("TagCollection_TitleTagCollectionNameTooLong_Error", resourceCulture);
			}
		}
		
		internal static string TagCollection_TitleTagNameTooLong_Error {
			get {
				return ResourceManager.GetString("TagCollection_TitleTagNameTooLong_Error", resourceCulture);
			}
		}
		
		/// <summary>
		/// TagPanel_AttachTag, TagPanel_AttachTagDialogDesc, TagPanel_AttachTagRadioButton and
		/// TagPanel_AttachTagToMarkedRows are four separate keys sharing a stem. Each getter reads
		/// only its own.
		/// </summary>
		internal static string TagPanel_AttachTag {
			get {
				return ResourceManager.GetString("TagPanel_AttachTag", resourceCulture);
			}
		}
		
		internal static string TagPanel_AttachTagDialogDesc {
			get {
				return ResourceManager.GetString("TagPanel_AttachTagDialogDesc", resourceCulture);
			}
		}
		
		internal static string TagPanel_AttachTagRadioButton {
			get {
				return ResourceManager.GetString("TagPanel_AttachTagRadioButton", resourceCulture);
			}
		}
		
		internal static string TagPanel_AttachTagToMarkedRows {
			get {
				return ResourceManager.GetString("TagPanel_AttachTagToMarkedRows", resourceCulture);
			}
		}
		
		/// <summary>
		/// The keys with CM_ after TagPanel_ form their own set. TagPanel_CM_DeleteTag and
		/// TagPanel_DeleteTag, for example, resolve to different entries.
		/// </summary>
		internal static string TagPanel_CM_AttachTagsToMarkedRows {
			get {
				return ResourceManager.GetString("TagPanel_CM_AttachTagsToMarkedRows", resourceCulture);
			}
		}
		
		internal static string TagPanel_CM_DeleteTag {
			get {
				return ResourceManager.GetString("TagPanel_CM_DeleteTag", resourceCulture);
			}
		}
		
		internal static string TagPanel_CM_DeleteTagCollection {
			get {
				return ResourceManager.GetString("TagPanel_CM_DeleteTagCollection", resourceCulture);
			}
		}
		
		internal static string TagPanel_CM_EditTag {
			get {
				return ResourceManager.GetString("TagPanel_CM_EditTag", resourceCulture);
			}
		}
		
		internal static string TagPanel_CM_EditTagCollection {
			get {
				return ResourceManager.GetString("TagPanel_CM_EditTagCollection", resourceCulture);
			}
		}
		
		/// <summary>
		/// TagPanel_CM_MarkRowsWithoutTags and TagPanel_CM_MarkTaggedRowsInActiveVisualization are
		/// separate lookups with no shared state between them.
		/// </summary>
		internal static string TagPanel_CM_MarkRowsWithoutTags {
			get {
				return ResourceManager.GetString("TagPanel_CM_MarkRowsWithoutTags", resourceCulture);
			}
		}
		
		internal static string TagPanel_CM_MarkTaggedRowsInActiveVisualization {
			get {
				return ResourceManager.GetString("TagPanel_CM_MarkTaggedRowsInActiveVisualization", resourceCulture);
			}
		}
		
		internal static string TagPanel_CM_NewTag {
			get {
				return ResourceManager.GetString("TagPanel_CM_NewTag", resourceCulture);
			}
		}
		
		internal static string TagPanel_CM_NewTagCollection {
			get {
				return ResourceManager.GetString("TagPanel_CM_NewTagCollection", resourceCulture);
			}
		}
		
		internal static string TagPanel_CM_RemoveAllTags {
			get {
				return ResourceManager.GetString("TagPanel_CM_RemoveAllTags", resourceCulture);
			}
		}
		
		/// <summary>
		/// TagPanel_CM_RemoveTagFromAllRows and TagPanel_CM_RemoveTagFromMarkedRows differ only in
		/// their last words. Keeping the literals distinct is what keeps the two texts apart.
		/// </summary>
		internal static string TagPanel_CM_RemoveTagFromAllRows {
			get {
				return ResourceManager.GetString("TagPanel_CM_RemoveTagFromAllRows", resourceCulture);
			}
		}
		
		internal static string TagPanel_CM_RemoveTagFromMarkedRows {
			get {
				return ResourceManager.GetString("TagPanel_CM_RemoveTagFromMarkedRows", resourceCulture);
			}
		}
		
		internal static string TagPanel_Delete {
			get {
				return ResourceManager.GetString("TagPanel_Delete", resourceCulture);
			}
		}
		
		/// <summary>
		/// TagPanel_Delete, TagPanel_DeleteCollection and TagPanel_DeleteTag are three keys; the
		/// getter for one never falls back to another.
		/// </summary>
		internal static string TagPanel_DeleteCollection {
			get {
				return ResourceManager.GetString("TagPanel_DeleteCollection", resourceCulture);
			}
		}
		
		internal static string TagPanel_DeleteTag {
			get {
				return ResourceManager.GetString("TagPanel_DeleteTag", resourceCulture);
			}
		}
		
		internal static string TagPanel_DisabledExternalTableTooltip {
			get {
				return ResourceManager.GetString("TagPanel_DisabledExternalTableTooltip", resourceCulture);
			}
		}
		
		internal static string TagPanel_Edit {
			get {
				return ResourceManager.GetString("TagPanel_Edit", resourceCulture);
			}
		}
		
		internal static string TagPanel_NewTag {
			get {
				return ResourceManager.GetString("TagPanel_NewTag", resourceCulture);
			}
		}
		
		internal static string TagPanel_NewTagCollection {
			get {
				return ResourceManager.GetString("TagPanel_NewTagCollection", resourceCulture);
			}
		}
		
		/// <summary>
		/// Popover texts such as this one use the same plain lookup; any confirmation flow around
		/// them is not part of this class.
		/// </summary>
		internal static string TagPanel_RemoveAllTagsPopover {
			get {
				return ResourceManager.GetString("TagPanel_RemoveAllTagsPopover", resourceCulture);
			}
		}
		
		internal static string TagPanel_RemoveTagRadioButton {
			get {
				return ResourceManager.GetString("TagPanel_RemoveTagRadioButton", resourceCulture);
			}
		}
		
		/// <summary>
		/// TagPanel_Untagged is fetched by key like the rest. The getter does not compute or count
		/// anything about tagged rows.
		/// </summary>
		internal static string TagPanel_Untagged {
			get {
				return ResourceManager.GetString("TagPanel_Untagged", resourceCulture);
			}
		}
		
		/// <summary>
		/// TagPanelDisplayName has no underscore after TagPanel. This key must be written that way
		/// to match its entry.
		/// </summary>
		internal static string TagPanelDisplayName {
			get {
				return ResourceManager.GetString("TagPanelDisplayName", resourceCulture);
			}
		}
		
		internal static string Tags_DeleteTagMessageBoxTitle {
			get {
				return ResourceManager.GetString("Tags_DeleteTagMessageBoxTitle", resourceCulture);
			}
		}
		
		internal static string ToggleLegendView {
			get {
				return ResourceManager.GetString("ToggleLegendView", resourceCulture);
			}
		}
		
		/// <summary>
		/// The Tool_ prefix (singular, no "bar") is its own key group, separate from the Toolbar_
		/// keys that follow.
		/// </summary>
		internal static string Tool_ExecutionFailure {
			get {
				return ResourceManager.GetString("Tool_ExecutionFailure", resourceCulture);
			}
		}
		
		/// <summary>
		/// The three Toolbar_Arrange keys (Evenly, SideBySide, Stacked) are independent lookups
		/// with no ordering or grouping enforced here.
		/// </summary>
		internal static string Toolbar_ArrangeEvenly {
			get {
				return ResourceManager.GetString("Toolbar_ArrangeEvenly", resourceCulture);
			}
		}
		
		internal static string Toolbar_ArrangeSideBySide {
			get {
				return ResourceManager.GetString("Toolbar_ArrangeSideBySide", resourceCulture);
			}
		}
		
		internal static string Toolbar_ArrangeStacked {
			get {
				return ResourceManager.GetString("Toolbar_ArrangeStacked", resourceCulture);
			}
		}
		
		internal static string Toolbar_Bookmarks {
			get {
				return ResourceManager.GetString("Toolbar_Bookmarks", resourceCulture);
			}
		}
		
		internal static string Toolbar_CreateVisualizationMod {
			get {
				return ResourceManager.GetString("Toolbar_CreateVisualizationMod", resourceCulture);
			}
		}
		
		internal static string Toolbar_CustomPanels {
			get {
				return ResourceManager.GetString("Toolbar_CustomPanels", resourceCulture);
			}
		}
		
		internal static string Toolbar_CustomTools {
			get {
				return ResourceManager.GetString("Toolbar_CustomTools", resourceCulture);
			}
		}
		
		internal static string Toolbar_CustomVisualizations {
			get {
				return ResourceManager.GetString("Toolbar_CustomVisualizations", resourceCulture);
			}
		}
		
		internal static string Toolbar_Data {
			get {
				return ResourceManager.GetString("Toolbar_Data", resourceCulture);
			}
		}
		
		/// <summary>
		/// Toolbar_Dividers, Toolbar_DividerSpace and Toolbar_DividerVerticalLine are separate
		/// entries. Note the singular Divider in the last two keys.
		/// </summary>
		internal static string Toolbar_Dividers {
			get {
				return ResourceManager.GetString("Toolbar_Dividers", resourceCulture);
			}
		}
		
		internal static string Toolbar_DividerSpace {
			get {
				return ResourceManager.GetString("Toolbar_DividerSpace", resourceCulture);
			}
		}
		
		internal static string Toolbar_DividerVerticalLine {
			get {
				return ResourceManager.GetString("Toolbar_DividerVerticalLine", resourceCulture);
			}
		}
		
		/// <summary>
		/// The getter passes the literal Toolbar_DoD unchanged; its meaning is defined by the
		/// resource entry, not by this code.
		/// </summary>
		internal static string Toolbar_DoD {
			get {
				return ResourceManager.GetString("Toolbar_DoD", resourceCulture);
			}
		}
		
		internal static string Toolbar_DragDropWithIcon {
			get {
				return ResourceManager.GetString("Toolbar_DragDropWithIcon", resourceCulture);
			}
		}
		
		internal static string Toolbar_Edit {
			get {
				return ResourceManager.GetString("Toolbar_Edit", resourceCulture);
			}
		}
		
		internal static string Toolbar_EditCanvasStyling {
			get {
				return ResourceManager.GetString("Toolbar_EditCanvasStyling", resourceCulture);
			}
		}
		
		/// <summary>
		/// Toolbar_EmptySearchText and Toolbar_EmptySearchTitle split one message into body and
		/// title across two keys.
		/// </summary>
		internal static string Toolbar_EmptySearchText {
			get {
				return ResourceManager.GetString("Toolbar_EmptySearchText", resourceCulture);
			}
		}
		
		internal static string Toolbar_EmptySearchTitle {
			get {
				return ResourceManager.GetString("Toolbar_EmptySearchTitle", resourceCulture);
			}
		}
		
		internal static string Toolbar_ExportIds {
			get {
				return ResourceManager.GetString("Toolbar_ExportIds", resourceCulture);
			}
		}
		
		/// <summary>
		/// The two export keys, Toolbar_ExportToPdf and Toolbar_ExportToPpt, differ only in their
		/// last letters. The literals must stay exact for each to find its entry.
		/// </summary>
		internal static string Toolbar_ExportToPdf {
			get {
				return ResourceManager.GetString("Toolbar_ExportToPdf", resourceCulture);
			}
		}
		
		internal static string Toolbar_ExportToPpt {
			get {
				return ResourceManager.GetString("Toolbar_ExportToPpt", resourceCulture);
			}
		}
		
		internal static string Toolbar_File {
			get {
				return ResourceManager.GetString("Toolbar_File", resourceCulture);
			}
		}
		
		internal static string Toolbar_Filters {
			get {
				return ResourceManager.GetString("Toolbar_Filters", resourceCulture);
			}
		}
		
		internal static string Toolbar_IdLabel {
			get {
				return ResourceManager.GetString("Toolbar_IdLabel", resourceCulture);
			}
		}
		
		internal static string Toolbar_InsertCalculatedColumn {
			get {
				return ResourceManager.GetString("Toolbar_InsertCalculatedColumn", resourceCulture);
			}
		}
		
		internal static string Toolbar_LibraryAdministration {
			get {
				return ResourceManager.GetString("Toolbar_LibraryAdministration", resourceCulture);
			}
		}
		
		internal static string Toolbar_MaximizeVisualizationArea {
			get {
				return ResourceManager.GetString("Toolbar_MaximizeVisualizationArea", resourceCulture);
			}
		}
		
		/// <summary>
		/// This key is spelled ToolBar_ with a capital B, as is the property. Copying a key from a
		/// Toolbar_ neighbour must keep the case as written here.
		/// </summary>
		internal static string ToolBar_NewPage {
			get {
				return ResourceManager.GetString("ToolBar_NewPage", resourceCulture);
			}
		}
		
		internal static string Toolbar_OverflowMenuTooltip {
			get {
				return ResourceManager.GetString("Toolbar_OverflowMenuTooltip", resourceCulture);
			}
		}
		
		internal static string Toolbar_ReloadData {
			get {
				return ResourceManager.GetString("Toolbar_ReloadData", resourceCulture);
			}
		}
		
		internal static string Toolbar_Reset {
			get {
				return ResourceManager.GetString("Toolbar_Reset", resourceCulture);
			}
		}
		
		/// <summary>
		/// Toolbar_Reset, Toolbar_ResetAllFilters and Toolbar_ResetVisibleFilters are three keys.
		/// This getter only supplies text and resets nothing.
		/// </summary>
		internal static string Toolbar_ResetAllFilters {
			get {
				return ResourceManager.GetString("Toolbar_ResetAllFilters", resourceCulture);
			}
		}
		
		internal static string Toolbar_ResetVisibleFilters {
			get {
				return ResourceManager.GetString("Toolbar_ResetVisibleFilters", resourceCulture);
			}
		}
		
		/// <summary>
		/// The revert confirmation message and title are separate ToolBar_ keys, both with the
		/// capital B, read independently.
		/// </summary>
		internal static string ToolBar_RevertConfirmDialog_Message {
			get {
				return ResourceManager.GetString("ToolBar_RevertConfirmDialog_Message", resourceCulture);
			}
		}
		
		internal static string ToolBar_RevertConfirmDialog_Title {
			get {
				return ResourceManager.GetString("ToolBar_RevertConfirmDialog_Title", resourceCulture);
			}
		}
		
		internal static string Toolbar_SaveAsFile {
			get {
				return ResourceManager.GetString("Toolbar_SaveAsFile", resourceCulture);
			}
		}
		
		internal static string Toolbar_SaveAsLibraryItem {
			get {
				return ResourceManager.GetString("Toolbar_SaveAsLibraryItem", resourceCulture);
			}
		}
		
		internal static string Toolbar_Search {
			get {
				return ResourceManager.GetString("Toolbar_Search", resourceCulture);
			}
		}
		
		/// <summary>
		/// The key is passed exactly as the literal Toolbar_DaldatroTools; lookups use that
		/// spelling.
		/// </summary>
		internal static string Toolbar_DaldatroTools {
			get {
				return ResourceManager.GetString("Toolbar_DaldatroTools", resourceCulture);
			}
		}
		
		/// <summary>
		/// The three ToolBar_Theme keys (Custom, Dark, Light) use the capital B form. Each label is
		/// looked up on its own.
		/// </summary>
		internal static string ToolBar_ThemeCustom {
			get {
				return ResourceManager.GetString("ToolBar_ThemeCustom", resourceCulture);
			}
		}
		
		internal static string ToolBar_ThemeDark {
			get {
				return ResourceManager.GetString("ToolBar_ThemeDark", resourceCulture);
			}
		}
		
		internal static string ToolBar_ThemeLight {
			get {
				return ResourceManager.GetString("ToolBar_ThemeLight", resourceCulture);
			}
		}
		
		internal static string Toolbar_ToggleModsDeveloperMode {
			get {
				return ResourceManager.GetString("Toolbar_ToggleModsDeveloperMode", resourceCulture);
			}
		}
		
		internal static string Toolbar_Tools {
			get {
				return ResourceManager.GetString("Toolbar_Tools", resourceCulture);
			}
		}
		
		internal static string Toolbar_View {
			get {
				return ResourceManager.GetString("Toolbar_View", resourceCulture);
			}
		}
		
		/// <summary>
		/// Toolbar_VisualizationProperties and Toolbar_VisualizationPropertiesPanel are distinct
		/// keys even though one name is a prefix of the other. The lookup matches whole keys, not
		/// prefixes.
		/// </summary>
		internal static string Toolbar_VisualizationProperties {
			get {
				return ResourceManager.GetString("Toolbar_VisualizationProperties", resourceCulture);
			}
		}
		
		internal static string Toolbar_VisualizationPropertiesPanel {
			get {
				return ResourceManager.GetString("Toolbar_VisualizationPropertiesPanel", resourceCulture);
			}
		}
		
		internal static string Toolbar_Visualizations {
			get {
				return ResourceManager.GetString("Toolbar_Visualizations", resourceCulture);
			}
		}
		
		internal static string Toolbar_WebPage {
			get {
				return ResourceManager.GetString("Toolbar_WebPage", resourceCulture);
			}
		}
		
		/// <summary>
		/// This key has no underscore after Toolbar, unlike most toolbar keys above, so it must be
		/// written without one to match its entry.
		/// </summary>
		internal static string ToolbarAnalysisExpiredTooltip {
			get {
				return ResourceManager.GetString("ToolbarAnalysisExpiredTooltip", resourceCulture);
			}
		}
		
		internal static string ToolbarClipboardConfirmation {
			get {
				return ResourceManager.GetString("ToolbarClipboardConfirmation", resourceCulture);
			}
		}
		
		/// <summary>
		/// The TopBar_ keys form a separate group from the Toolbar_ keys. Each is looked up by its
		/// full literal with the same culture as every other getter.
		/// </summary>
		internal static string TopBar_Editing {
			get {
				return ResourceManager.GetString("TopBar_Editing", resourceCulture);
			}
		}
		
		internal static string TopBar_Find {
			get {
				return ResourceManager.GetString("TopBar_Find", resourceCulture);
			}
		}
		
		internal static string TopBar_HideMenu {
			get {
				return ResourceManager.GetString("TopBar_HideMenu", resourceCulture);
			}
		}
		
		internal static string TopBar_LogIn {
			get {
				return ResourceManager.GetString("TopBar_LogIn", resourceCulture);
			}
		}
		
		/// <summary>
		/// Like every getter in this part, the last one adds no fallback: whatever GetString
		/// returns for this key under resourceCulture is what the caller receives.
		/// </summary>
		internal static string TopBar_Redo {
			get {
				return ResourceManager.GetString("TopBar_Redo", resourceCulture);
			}
		}
	}
}
