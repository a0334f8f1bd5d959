/*
 * Builds a fixed tree of named element nodes when the type is initialized, and answers which nodes
 * a name selector reaches. Each public field is made in declaration order by CreateRootNode or one
 * of the Create overloads. Every concrete Node they produce is recorded in the shared set in
 * State; an IndexedNode only groups one Node per parent and is not recorded itself. EnumerateNodes
 * walks that set and keeps nodes whose own name equals the selector's last entry and whose
 * ancestor chain holds the other entries in order. IsNodeOrDescendant supplies the parent-chain
 * test used to drop the dialog subtree, and IsStyleRoot checks the small StyleRootNodes set.
 */
namespace Elteno.Dxp.Framework.Styles
{
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Represents the containment model being used for styled elements.
    /// Each root node represents a stylable root and assumes that it can contain
    /// any node of its descendants.
    /// </summary>
    [ImmutableObject(true)]
    static class ContainmentModel
    {
        /// <summary>
        /// Enumerate all nodes in the containment model.
        /// </summary>
        /// <returns>The hierarchical node names.</returns>
        internal static IEnumerable<INode> EnumerateAllNodes()
        {
            // Returns the shared set, which holds every Node made by the field initializers,
            // including each per-parent instance of an indexed node, so one name can appear many
            // times, for example text-box once for each parent it was created under.
            return State.AllNodes;
        }

        /// <summary>
        /// Enumerate all stylable nodes in the containment model. Dialogs and their
        /// descendants are excluded from this enumeration.
        /// </summary>
        /// <returns>The hierarchical node names.</returns>
        internal static IEnumerable<INode> EnumerateStyleableNodes()
        {
            // Only the root named dialog and nodes under it are removed; modal-dialog and
            // styled-dialog are separate parent-less roots, so they and their subtrees stay. The
            // filter is lazy and builds a fresh predicate per node. Example: the axis-tray
            // instance under dialog, and the bin-slider, thumb and svg-element nodes created
            // beneath it, are dropped, while the axis-tray instances under axis-tray-area or
            // legend-item remain.
            return State.AllNodes.Where(n => !Dialog.IsNodeOrDescendant().Invoke(n));
        }

        /// <summary>
        /// Enumerate all the node paths for a given selector.
        /// </summary>
        /// <param name="selector">The selector in reverse order from leaf to root.</param>
        /// <returns>The node paths represented by the selector.</returns>
        internal static IEnumerable<INode> EnumerateAllNodes(IList<string> selector)
        {
            // EnumerateNodes is an iterator, so no name is compared and no selector error surfaces
            // until the caller enumerates the result.
            return EnumerateNodes(selector, false);
        }

        /// <summary>
        /// Enumerate all the stylable node paths for a given selector. Dialogs and their
        /// descendants are excluded from this enumeration.
        /// </summary>
        /// <param name="selector">The selector in reverse order from leaf to root.</param>
        /// <returns>The node paths represented by the selector.</returns>
        internal static IEnumerable<INode> EnumerateStyleableNodes(IList<string> selector)
        {
            // Same matching as the overload above, but over the nodes left after the dialog
            // subtree is removed. For example, treeview-block still matches its instance under
            // modal-dialog while the one under dialog is skipped.
            return EnumerateNodes(selector, true);
        }

        /// <summary>
        /// The returned predicate walks from the tested node up through Parent until it meets
        /// rootNode or runs past a root. Because == on these interface types compares references,
        /// another node with the same name does not count. The root counts as its own descendant,
        /// and a null tested node gives false.
        /// </summary>
        internal static Func<INode, bool> IsNodeOrDescendant(this INode rootNode)
        {
            return (n =>
            {
                while (n != null)
                {
                    if (rootNode == n) return true;
                    n = n.Parent;
                }
                return false;
            });
        }

        /// <summary>
        /// Ancestors named by the selector need not be direct parents, and unnamed ancestors in
        /// between are allowed, so this behaves like a descendant match. Example with ["visual",
        /// "text-box"]: the text-box under visual-title matches, because walking up from it reaches
        /// visual-title and then visual. The text-box under page-tab fails, because its chain
        /// page-tab, tab-group, tab-control, page-navigation-bar, document ends in null with no
        /// visual.
        /// </summary>
        private static IEnumerable<INode> EnumerateNodes(IList<string> selector, bool onlyStylableNodes)
        {
            // The candidate set decides whether nodes under dialog can be returned at all; the set
            // holds distinct instances, so no node is yielded twice.
            foreach (var node in onlyStylableNodes ? EnumerateStyleableNodes() : EnumerateAllNodes())
            {
                // Checking the leaf name first skips the upward walk for every node whose own name
                // differs. An empty selector makes Last throw InvalidOperationException as soon as
                // the first node is examined.
                if (selector.Last().EqualsOrdinal(node.Name))
                {
                    // Try to match the entire selector to the whole path
                    bool match = true;
                    var path = node;
                    // Enumerable.Reverse is used here, so the caller's list is left unchanged. The
                    // leaf entry comes first and matches the node itself immediately, leaving path
                    // on the node.
                    foreach (var el in selector.Reverse())
                    {
                        // The walk only moves upward: after an entry matches, path stays on that
                        // ancestor and the next entry is searched from there. This makes entries
                        // keep the same order as the chain. For the text-box under visual-title,
                        // ["page", "visual", "text-box"] matches. ["visual", "page", "text-box"]
                        // fails, because once page is found, searching upward for visual reaches
                        // document and then null.
                        while (path != null && !path.Name.EqualsOrdinal(el))
                        {
                            path = path.Parent;
                        }
                        // Null means the walk passed the root without finding the entry; the node
                        // is rejected and the remaining entries are not checked.
                        if (path == null)
                        {
                            match = false;
                            break;
                        }
                    }

                    // The node yielded is the leaf that matched the last entry, not any of the
                    // ancestors found on the way.
                    if (match)
                    {
                        yield return node;
                    }
                }
            }
        }

        /// <summary>
        /// Static field initializers run in textual order, so each parent passed to Create must be
        /// declared above its child; a parent declared further down would still be null when the
        /// child's initializer runs.
        /// </summary>
        public static readonly INode Document = CreateRootNode("document");
        /// <summary>
        /// Dialog has no parent but is not in StyleRootNodes; its subtree is exactly what
        /// EnumerateStyleableNodes removes.
        /// </summary>
        public static readonly INode Dialog = CreateRootNode("dialog");
        /// <summary>
        /// modal-dialog is its own root rather than a child of dialog, so its descendants survive
        /// the stylable enumeration.
        /// </summary>
        public static readonly INode ModalDialog = CreateRootNode("modal-dialog");
        public static readonly INode ModalDialogHeader = Create("modal-dialog-header", ModalDialog);
        public static readonly INode ModalDialogHeaderTitle = Create("modal-dialog-header-title", ModalDialogHeader);
        public static readonly INode ModalDialogHeaderClose = Create("modal-dialog-header-close", ModalDialogHeader);
        public static readonly INode ModalDialogHeaderHelp = Create("modal-dialog-header-help", ModalDialogHeader);
        public static readonly INode ModalDialogBody = Create("modal-dialog-body", ModalDialog);
        public static readonly INode ModalDialogInnerBody = Create("modal-dialog-inner-body", ModalDialogBody);
        public static readonly INode ModalDialogFooter = Create("modal-dialog-footer", ModalDialog);
        public static readonly INode ModalDialogFooterText = Create("modal-dialog-footer-text", ModalDialogFooter);
        public static readonly INode ModalDialogErrorContent = Create("modal-dialog-error-content", ModalDialog);
        public static readonly INode FormatterItem = Create("formatter-item", ModalDialogInnerBody);
        public static readonly INode PreviewVisual = Create("preview-visual", ModalDialog);
        public static readonly INode RadioAccordionGroup = Create("radio-accordion-group", ModalDialogBody);
        public static readonly INode RadioAccordionText = Create("radio-accordion-text", ModalDialogBody);

        public static readonly INode ExportPreviewSideBar = Create("export-preview-side-bar", ModalDialogBody);
        public static readonly INode ExportPreviewToolbar = Create("export-preview-toolbar", ModalDialogBody);
        public static readonly INode ExportPreviewToolbarDivider = Create("export-preview-toolbar-divider", ExportPreviewToolbar);
        public static readonly INode ExportPreviewMain = Create("export-preview-main", ModalDialogBody);
        public static readonly INode ExportPreviewHeader = Create("export-preview-header", ExportPreviewSideBar);
        public static readonly INode ExportPreviewGroup = Create("export-preview-group", ExportPreviewSideBar);
        public static readonly INode ExportPreviewGroupHeader = Create("export-preview-group-header", ExportPreviewSideBar);
        public static readonly INode ExportPreviewSubGrpup = Create("export-preview-sub-group", ExportPreviewSideBar);

        /// <summary>
        /// styled-dialog is likewise a separate root, and it is one of the entries in
        /// StyleRootNodes.
        /// </summary>
        public static readonly INode StyledDialog = CreateRootNode("styled-dialog");

        public static readonly INode AddDataDialog = Create("add-data-dialog", StyledDialog);
        public static readonly INode AddDataDialogHeader = Create("add-data-dialog-header", AddDataDialog);
        public static readonly INode AddDataItem = Create("add-data-item", AddDataDialog);
        public static readonly INode AddDataItemButton = Create("add-data-item-button", AddDataItem);
        public static readonly INode AddDataItemTitle = Create("add-data-item-title", AddDataItem);
        public static readonly INode AddDataItemDescription = Create("add-data-item-description", AddDataItem);

        public static readonly INode InfoPopup = Create("info-popup", Document);
        /// <summary>
        /// toolbar is created as a root and listed in StyleRootNodes, but no field here names it as
        /// a parent, so it has no children.
        /// </summary>
        public static readonly INode Toolbar = CreateRootNode("toolbar");
        public static readonly INode Page = Create("page", Document);
        public static readonly INode PageNavigationBar = Create("page-navigation-bar", Document);
        /// <summary>
        /// With two parents the params overload is chosen, giving an IIndexedNode that holds one
        /// web-player-toolbar Node under page-navigation-bar and another under styled-dialog.
        /// </summary>
        public static readonly IIndexedNode WebPlayerToolBar = Create("web-player-toolbar", PageNavigationBar, StyledDialog);
        public static readonly INode TabControl = Create("tab-control", PageNavigationBar);
        public static readonly INode TabGroup = Create("tab-group", TabControl);
        public static readonly INode PageTab = Create("page-tab", TabGroup);
        public static readonly INode StatusBar = Create("status-bar", Document);

        public static readonly INode ExportSheet = Create("export-sheet", Page);
        public static readonly INode ExportSheetHeader = Create("export-sheet-header", ExportSheet);
        public static readonly INode ExportSheetTitle = Create("export-sheet-title", ExportSheet);
        public static readonly INode ExportSheetContent = Create("export-sheet-content", ExportSheet);
        public static readonly INode ExportSheetNotes = Create("export-sheet-notes", ExportSheet);
        public static readonly INode ExportSheetFooter = Create("export-sheet-footer", ExportSheet);

        public static readonly INode VisualizationArea = Create("visualization-area", ExportSheetContent);
        public static readonly INode EmptyPage = Create("empty-page", VisualizationArea);
        public static readonly INode EmptyPageCard = Create("empty-page-card", EmptyPage);
        public static readonly INode Visual = Create("visual", VisualizationArea);
        public static readonly INode VisualTitle = Create("visual-title", Visual);
        public static readonly INode VisualContent = Create("visual-content", Visual);
        public static readonly INode FloatingActionButton = Create("floating-action-button", VisualContent);

        public static readonly INode MarkingTool = Create("marking-tool", Visual);
        public static readonly INode LightBox = Create("lightbox", StyledDialog);

        public static readonly INode InteractionAccessArea = Create("interaction-access-area", VisualContent);
        public static readonly INode Control = Create("control", VisualContent);

        public static readonly INode TabularContent = Create("tabular-content", VisualContent);

        public static readonly INode VisualizationDescription = Create("visualization-description", VisualContent);

        public static readonly INode TrellisPanel = Create("trellis-panel", VisualContent);
        public static readonly INode TrellisPanelContent = Create("trellis-panel-content", TrellisPanel);
        public static readonly INode TrellisPanelHeader = Create("trellis-panel-header", TrellisPanel);

        public static readonly INode Legend = Create("legend", VisualContent);
        public static readonly INode LegendItem = Create("legend-item", Legend);
        public static readonly INode SubItemSection = Create("sub-item-section", LegendItem);
        public static readonly INode SubItemGroup = Create("sub-item-group", SubItemSection);
        public static readonly INode SubItem = Create("sub-item", SubItemGroup);

        /// <summary>
        /// The field is named Selector, but the node is named axis-tray with legend-item as parent,
        /// as is one instance of AxisTray below. Nodes are kept by reference, so both stay in the
        /// shared set and a selector ending in axis-tray returns both; the same holds for
        /// axis-tray-item beneath them.
        /// </summary>
        public static readonly INode Selector = Create("axis-tray", LegendItem);
        public static readonly INode SelectorTrayItem = Create("axis-tray-item", Selector);

        public static readonly INode AxisTrayArea = Create("axis-tray-area", VisualContent);
        /// <summary>
        /// AxisTray gets four instances, one per listed parent, and indexed fields created from it
        /// inherit that count; AxisTrayItem gets four axis-tray-item nodes and BinSlider four
        /// bin-slider nodes.
        /// </summary>
        public static readonly IIndexedNode AxisTray = Create("axis-tray", AxisTrayArea, LegendItem, Dialog, SubItemGroup);
        public static readonly IIndexedNode AxisTrayItem = Create("axis-tray-item", AxisTray);

        public static readonly INode PanelArea = Create("panel-area", Page);
        public static readonly INode Panel = Create("panel", PanelArea);
        public static readonly INode Message = Create("message", Panel);
        public static readonly INode PanelHeader = Create("panel-header", Panel);

        public static readonly INode DataOverview = Create("data-overview", Page);
        public static readonly INode DataOverviewHeader = Create("data-overview-header", DataOverview);
        public static readonly INode DataOverviewContent = Create("data-overview-content", DataOverview);

        public static readonly INode PanelContent = Create("panel-content", Panel);
        public static readonly INode BookmarkCapture = Create("bookmark-capture", PanelContent);
        public static readonly INode BookmarkList = Create("bookmark-list", PanelContent);
        public static readonly INode BookmarkItem = Create("bookmark-item", BookmarkList);
        public static readonly INode BookmarkLabel = Create("bookmark-label", BookmarkItem);

        public static readonly INode FilterTableGroup = Create("filter-table-group", PanelContent);
        public static readonly INode FilterTableGroupTitle = Create("filter-table-group-title", FilterTableGroup);
        public static readonly INode FilterTableGroupContent = Create("filter-table-group-content", FilterTableGroup);

        public static readonly INode FilterGroup = Create("filter-group", FilterTableGroupContent);
        public static readonly INode FilterGroupTitle = Create("filter-group-title", FilterGroup);
        public static readonly INode FilterGroupContent = Create("filter-group-content", FilterGroup);
        public static readonly INode FilterPopout = Create("filter-popout", Document);
        public static readonly IIndexedNode Filter = Create("filter", FilterGroupContent, FilterTableGroupContent, FilterPopout, StyledDialog);
        /// <summary>
        /// IIndexedNode is not an INode, so a single indexed parent still goes through the params
        /// overload; filter has four instances, so filter-title gets four.
        /// </summary>
        public static readonly IIndexedNode FilterTitle = Create("filter-title", Filter);
        public static readonly IIndexedNode FilterContent = Create("filter-content", Filter, VisualContent); // Subsetting filters live in visualization contents.
        /// <summary>
        /// FilterContent has five instances, four under the filter instances plus one under
        /// visual-content, so filter-item also gets five.
        /// </summary>
        public static readonly IIndexedNode FilterItem = Create("filter-item", FilterContent);

        public static readonly INode VisibleComment = Create("visible-comment", Page);
        public static readonly INode VisibleCommentArrow = Create("visible-comment-arrow", Page);
        public static readonly INode VisibleCommentHeader = Create("visible-comment-header", VisibleComment);

        public static readonly INode CommentsPanel = Create("comments-panel", StyledDialog);
        public static readonly INode CommentsPanelTitle = Create("comments-panel-title", CommentsPanel);
        public static readonly INode CommentsPanelFilter = Create("comments-panel-filter", CommentsPanel);

        public static readonly INode CommentsToolbar = Create("comments-toolbar", StyledDialog);
        public static readonly INode CommentsToolbarHeader = Create("comments-toolbar-header", CommentsToolbar);

        public static readonly IIndexedNode CommentThread = Create("comment-thread", VisibleComment, CommentsPanel);
        public static readonly IIndexedNode CommentItem = Create("comment-item", CommentThread);
        /// <summary>
        /// CommentReplySection gets three instances: one directly under visible-comment and one
        /// under each of the two comment-thread instances.
        /// </summary>
        public static readonly IIndexedNode CommentReplySection = Create("comment-reply-section", VisibleComment, CommentThread);

        public static readonly INode ContextualPopout = Create("contextual-popout", StyledDialog);
        public static readonly INode ContextualPopoutArrow = Create("contextual-popout-arrow", StyledDialog);

        public static readonly INode ContextualPopoutSection = Create("contextual-popout-section", ContextualPopout);
        public static readonly INode ContextualPopoutRow = Create("contextual-popout-row", ContextualPopoutSection);

        public static readonly INode ContextualPopoutButton = Create("contextual-popout-button", ContextualPopoutRow);
        public static readonly INode ContextualPopoutHeading = Create("contextual-popout-heading", ContextualPopoutRow);
        public static readonly INode ContextualPopoutLabel = Create("contextual-popout-label", ContextualPopoutRow);
        public static readonly INode ContextualPopoutField = Create("contextual-popout-field", ContextualPopoutRow);
        public static readonly INode ContextualPopoutOptions = Create("contextual-popout-options", ContextualPopoutRow);

        /// <summary>
        /// Indexed parents expand to all their instances. Here panel-header, visual-title and
        /// tab-control give one each, and comment-item gives two, one under each comment-thread
        /// instance, so button-group ends with five nodes.
        /// </summary>
        public static readonly IIndexedNode ButtonGroup = Create("button-group", PanelHeader, VisualTitle, TabControl, CommentItem);

        public static readonly IIndexedNode DataPanelHeader = Create("data-panel-header", PanelContent, StyledDialog);
        public static readonly IIndexedNode DataPanelList = Create("data-panel-list", PanelContent, StyledDialog);
        public static readonly INode DataPanelListHeader = Create("data-panel-list-header", PanelContent);
        public static readonly IIndexedNode DataPanelListContent = Create("data-panel-list-content", DataPanelList);
        public static readonly IIndexedNode DataPanelListItem = Create("data-panel-list-item", DataPanelListContent);
        public static readonly IIndexedNode DataPanelHierarchyListItemFoundText = Create("data-panel-hierarchy-found-text", DataPanelListContent);
        public static readonly IIndexedNode SearchField = Create("search-field", DataPanelList, PanelContent, CommentsPanel);

        public static readonly IIndexedNode DataPanelListHeaderItem = Create("data-panel-list-header-item", DataPanelListContent);
        public static readonly IIndexedNode ExpandCollapseButton = Create("expand-collapse-button", FilterContent, DataPanelListHeaderItem, DataPanelListItem, CommentItem);

        public static readonly INode ViewsInConnection = Create("views-in-connection", ModalDialog);
        public static readonly INode ViewsInConnectionPanel = Create("views-in-connection-panel", ViewsInConnection);
        public static readonly INode ViewsInConnectionList = Create("views-in-connection-list", ViewsInConnectionPanel);
        public static readonly INode ViewsInConnectionListItem = Create("views-in-connection-list-item", ViewsInConnectionList);
        public static readonly INode ViewsInConnectionHint = Create("views-in-connection-hint", ViewsInConnectionPanel);

        public static readonly INode DataRecommendations = Create("data-recommendations", ModalDialog);
        public static readonly INode DataRecommendationsRecommendationBox = Create("data-recommendations-recommendation-box", DataRecommendations);
        public static readonly INode DataRecommendationsRecommendationIcon = Create("data-recommendations-recommendation-icon", DataRecommendationsRecommendationBox);
        public static readonly INode DataRecommendationsPreviewText = Create("data-recommendations-preview-text", DataRecommendationsRecommendationBox);

        public static readonly INode FilteringSchemeSelect = Create("filtering-scheme-select", PanelContent);
        public static readonly INode FilterOverviewHeader = Create("filter-overview-header", PanelContent);
        public static readonly INode FilterOverviewList = Create("filter-overview-list", PanelContent);
        public static readonly INode FilterOverviewListItem = Create("filter-overview-list-item", FilterOverviewList);

        public static readonly IIndexedNode CommentDeleteThreadOverlay = Create("comments-delete-thread-overlay", VisibleComment, CommentsPanel);
        public static readonly IIndexedNode Dropdown = Create("dropdown", PanelContent, DataPanelHeader, Control, DataOverviewContent, CommentsPanel, ModalDialog, ExportPreviewSideBar);
        public static readonly INode DropdownNoHover = Create("dropdown-nohover", ModalDialog);
        public static readonly IIndexedNode IntSpinner = Create("intspinner", PanelContent, DataPanelHeader, Control, DataOverviewContent, CommentsPanel, ModalDialog, ExportPreviewSideBar);
        public static readonly INode ErrorInput = Create("error-input", ModalDialog);
        public static readonly IIndexedNode Combobox = Create("combobox", PanelContent, DataPanelHeader, Control, DataOverviewContent, ModalDialog, ExportPreviewSideBar, ExportPreviewToolbar);
        public static readonly IIndexedNode ComboboxButton = Create("combobox-button", Combobox);
        public static readonly IIndexedNode DetachedComboboxSvgContainer = Create("detached-combobox-svg-container", Combobox);
        public static readonly IIndexedNode DetachedDropdownButtonSvgContainer = Create("detached-dropdown-button-svg-container", Dropdown, DropdownNoHover);
        public static readonly IIndexedNode DropdownButton = Create("dropdown-button", Dropdown);
        public static readonly IIndexedNode DropdownList = Create("dropdown-list", Document, StyledDialog, DataPanelHeader, ModalDialog);
        public static readonly IIndexedNode DropdownListItem = Create("dropdown-list-item", DropdownList);
        public static readonly IIndexedNode Input = Create("input", PanelContent, FilterContent, SearchField, BookmarkCapture, ModalDialogBody, StyledDialog, ExportPreviewToolbar);
        public static readonly IIndexedNode Textarea = Create("textarea", CommentReplySection);
        public static readonly IIndexedNode Title = Create("title", LegendItem, BookmarkLabel, DataPanelListHeader, CommentItem, InfoPopup);
        public static readonly IIndexedNode TextBox = Create("text-box", AxisTrayItem, SelectorTrayItem, SubItem, PageTab, LegendItem, PanelHeader, Message, BookmarkLabel, FilterContent, FilterItem, FilterOverviewListItem, FilterOverviewHeader, DataPanelListItem, DataPanelListHeaderItem, Dropdown, Combobox, DataPanelListHeader, DataPanelHeader, VisualTitle, StatusBar, FilteringSchemeSelect, DataOverviewContent, CommentThread, CommentItem, CommentsPanelFilter, CommentsPanelTitle, ExpandCollapseButton, CommentReplySection, InfoPopup, ExportSheetHeader, ExportSheetFooter, ExportSheetContent);
        public static readonly IIndexedNode TableCell = Create("table-cell", TabularContent, VisualContent, Panel, DataOverview, ModalDialog);
        public static readonly IIndexedNode TableGradient = Create("table-gradient", TabularContent, Panel, DataOverview, ModalDialog);
        public static readonly IIndexedNode ListBox = Create("list-box", FilterContent, Control, ModalDialog);
        public static readonly IIndexedNode ListBoxItem = Create("list-box-item", ListBox);
        public static readonly IIndexedNode ListBoxItemLabel = Create("list-box-item-label", ListBoxItem);
        public static readonly IIndexedNode RadioButton = Create("radio-button", FilterItem, ModalDialog, StyledDialog);
        public static readonly IIndexedNode ScrollBar = Create("scroll-bar", Document, StyledDialog, ModalDialog, DataPanelList);
        public static readonly IIndexedNode ScrollBarHandle = Create("scroll-bar-handle", ScrollBar);
        public static readonly IIndexedNode ScrollBarButton = Create("scroll-bar-button", ScrollBar);
        public static readonly IIndexedNode ScaleArea = Create("scale-area", VisualContent, TrellisPanel);
        public static readonly INode AxisTitle = Create("axis-title", VisualContent);
        public static readonly IIndexedNode ScaleLine = Create("scale-line", ScaleArea);
        public static readonly IIndexedNode ScaleTick = Create("scale-tick", ScaleArea);
        public static readonly IIndexedNode GridLine = Create("grid-line", ScaleArea);
        public static readonly INode WaterfallLine = Create("waterfall-line", TrellisPanel);
        public static readonly INode ZoomSliderArea = Create("zoom-slider-area", VisualContent);
        public static readonly INode ZoomSlider = Create("zoom-slider", ZoomSliderArea);
        public static readonly INode NavigationWidget = Create("navigation-widget", VisualContent);
        public static readonly INode LayerHandlerWidget = Create("layer-handler-widget", VisualContent);
        public static readonly INode SearchAroundWidget = Create("search-around-widget", VisualContent);
        public static readonly IIndexedNode TreeViewBlock = Create("treeview-block", ModalDialog, Dialog);
        public static readonly IIndexedNode TreeViewHeader = Create("treeview-header", ModalDialog, Dialog);
        public static readonly IIndexedNode TreeViewOddBlock = Create("treeview-odd-block", ModalDialog, Dialog);
        public static readonly IIndexedNode TreeViewEvenBlock = Create("treeview-even-block", ModalDialog, Dialog);
        public static readonly IIndexedNode TreeViewHeaderDragElement = Create("treeview-header-drag-element-helper", ModalDialog, Dialog);
        public static readonly IIndexedNode CrsPanel = Create("crs-panel", ModalDialog, Dialog);
        public static readonly IIndexedNode CrsPanelHighlight = Create("crs-panel-highlight", ModalDialog, Dialog);
        public static readonly IIndexedNode CrsFooter = Create("crs-footer", ModalDialog, Dialog);
        public static readonly IIndexedNode CrsInput = Create("crs-input", ModalDialog, Dialog);
        public static readonly IIndexedNode RangeSlider = Create("range-slider", FilterContent);
        public static readonly IIndexedNode CheckBox = Create("check-box", FilterItem, ListBoxItem, RangeSlider, LayerHandlerWidget, CommentReplySection, ModalDialog, ContextualPopout);
        public static readonly IIndexedNode ButtonLabel = Create("button-label", FilterItem, ListBoxItem, RangeSlider, LayerHandlerWidget, CommentReplySection, ModalDialog, ContextualPopout);
        public static readonly IIndexedNode ItemSlider = Create("item-slider", FilterContent, Control);
        public static readonly IIndexedNode BinSlider = Create("bin-slider", AxisTray);
        public static readonly IIndexedNode BinSliderTick = Create("bin-slider-tick", BinSlider);
        public static readonly IIndexedNode Range = Create("range", ZoomSlider, RangeSlider, ItemSlider);
        public static readonly IIndexedNode Thumb = Create("thumb", ZoomSlider, RangeSlider, ItemSlider, BinSlider);
        public static readonly INode NavigationBar3D = Create("navigation-bar-3d", VisualContent);
        /// <summary>
        /// Nested indexing multiplies instances. Input has fourteen: five come through
        /// FilterContent and four through SearchField, whose own parents include the two
        /// data-panel-list instances. Input alone therefore contributes fourteen button nodes.
        /// </summary>
        public static readonly IIndexedNode Button = Create("button", AxisTrayItem, SelectorTrayItem, PageTab, PageNavigationBar, ButtonGroup, Message, ItemSlider, Filter, BookmarkCapture, BookmarkItem, FilterPopout, DataPanelHeader, DataPanelListHeader, DataPanelListItem, FilterOverviewHeader, FilterOverviewListItem, Input, FilteringSchemeSelect, DataOverviewContent, DataOverviewHeader, VisibleCommentHeader, CommentReplySection, CommentsToolbar, CommentsToolbarHeader, CommentItem, CommentDeleteThreadOverlay, CommentsPanelTitle, CommentsPanelFilter, WebPlayerToolBar, ModalDialog, StyledDialog, NavigationBar3D, InfoPopup, StatusBar, IntSpinner, Legend);
        public static readonly INode RoundButton = Create("round-button", ExportPreviewToolbar);
        public static readonly IIndexedNode Icon = Create("icon", AxisTrayItem, SelectorTrayItem, SubItem, BookmarkItem, Dropdown, Combobox, DataPanelListHeaderItem, FilterOverviewHeader, FilterOverviewListItem, FilterGroupTitle, FilterTableGroupTitle, StatusBar, RangeSlider, PageTab, DataPanelListItem, CommentItem, CommentReplySection, FormatterItem, ViewsInConnectionPanel, ExportPreviewSideBar, ExportPreviewGroupHeader, ViewsInConnectionListItem);
        public static readonly INode DropArea = Create("drop-area", StyledDialog);
        public static readonly IIndexedNode Separator = Create("separator", DropArea, InfoPopup);
        public static readonly INode DropTarget = Create("drop-target", DropArea);
        public static readonly IIndexedNode ProgressAnimation = Create("progress-animation", VisualContent, Filter, ListBox, CommentsPanel, DataOverview, ModalDialog);
        public static readonly INode ProgressDialog = Create("progress-dialog", StyledDialog);
        public static readonly IIndexedNode BusyIndicator = Create("busy-indicator", ProgressDialog, ProgressAnimation);
        public static readonly INode ProgressDialogText = Create("progress-dialog-text", ProgressDialog);
        public static readonly INode Annotation = Create("annotation", Page);
        public static readonly INode CommentAnchor = Create("comment-anchor", Page);
        public static readonly IIndexedNode SvgElement = Create("svg-element", Thumb, Button, CommentAnchor, VisibleCommentArrow, CommentsPanel, ViewsInConnectionPanel, ViewsInConnectionList, ContextualPopoutArrow, StyledDialog, Document);
        public static readonly INode DataTableIndicator = Create("data-table-indicator", VisualTitle);
        public static readonly INode FixedVisualSizeOverlay = Create("fixed-visual-size-overlay", Visual);
        public static readonly INode FixedSplitterEditModeOverlay = Create("fixed-splitter-edit-mode-overlay", Visual);
        public static readonly INode FixedSplitterPositionPadlockButton = Create("fixed-splitter-position-padlock-button", Visual);
        public static readonly IIndexedNode MaximizedVisualButton = Create("maximized-visual-button", ButtonGroup);

        /// <summary>
        /// This set is declared after every node field, so the nodes already exist when its
        /// initializer runs; above them it would receive null instead. filter-popout is a child of
        /// document yet listed here, and dialog is parent-less but absent, so being a style root is
        /// decided only by this list.
        /// </summary>
        private static readonly HashSet<INode> StyleRootNodes = new HashSet<INode>
        {
            Document,
            StyledDialog,
            ModalDialog,
            Toolbar,
            FilterPopout,
        };

        /// <summary>
        /// A root has a null parent, which is where every upward walk in IsNodeOrDescendant and
        /// EnumerateNodes stops.
        /// </summary>
        private static INode CreateRootNode(string name)
        {
            var n = new Node(name, null);
            // Recording here is what makes the node visible to the enumerations; a Node built
            // without these helpers would never be matched.
            State.AllNodes.Add(n);

            return n;
        }

        /// <summary>
        /// Chosen for a single INode parent, and also called by IndexedNode for each of its
        /// parents, so indexed instances reach the shared set through this path.
        /// </summary>
        private static INode Create(string name, INode parent)
        {
            // The parent is checked before the node is built, which is where a parent declared
            // below its child would surface.
            Robustness.ValidateArgumentNotNull(nameof(parent), parent);

            var n = new Node(name, parent);
            State.AllNodes.Add(n);

            return n;
        }

        /// <summary>
        /// A plain Node enumerates only itself and an IIndexedNode enumerates all its per-parent
        /// instances, so SelectMany flattens both kinds into one parent list. For example,
        /// Create("comment-item", CommentThread) sees two parents and builds two nodes.
        /// </summary>
        private static IIndexedNode Create(string name, params IEnumerable<INode>[] parents)
        {
            // A null argument makes ToList throw ArgumentNullException when the IndexedNode
            // constructor enumerates the parents.
            return new IndexedNode(name, parents.SelectMany(ns => ns.ToList()));
        }

        /// <summary>
        /// The set uses the default comparer and Node does not override Equals, so only the exact
        /// instances listed in StyleRootNodes match.
        /// </summary>
        public static bool IsStyleRoot(INode styleNode)
        {
            return StyleRootNodes.Contains(styleNode);
        }

        public static bool IsStyleRoot(string elementName)
        {
            // Scans the five entries on each call and compares names with EqualsOrdinal; stored
            // names are already lower-cased by Node.
            return StyleRootNodes.Any(node => node.Name.EqualsOrdinal(elementName));
        }

        // These are kept in a subclass to avoid issues with static intialization order.
        static class State
        {
            /// <summary>
            /// The first access to State.AllNodes from an outer initializer runs State's own
            /// initializer, so the set exists before CreateRootNode first adds to it.
            /// </summary>
            public static readonly HashSet<INode> AllNodes = new HashSet<INode>();
        }

        /// <summary>
        /// Represents a node in the containment model.
        /// </summary>
        public interface INode : IEnumerable<INode>
        {
            /// <summary>
            /// Gets the name of the node.
            /// </summary>
            string Name { get; }

            /// <summary>
            /// Get the parent for this node.
            /// </summary>
            INode Parent { get; }
        }

        /// <summary>
        /// Represents a node which may have multiple parents, but with each of its parents it is
        /// represented using a different INode instance.
        /// </summary>
        public interface IIndexedNode : IEnumerable<INode>
        {
            /// <summary>
            /// Gets the name of the node.
            /// </summary>
            string Name { get; }

            /// <summary>
            /// Get a node with the given parent.
            /// </summary>
            INode this[INode parent] { get; }

            /// <summary>
            /// Determines if the indexed node has the given node as parent.
            /// </summary>
            bool CanHaveParent(INode parent);
        }

        /// <summary>
        /// Represents a node which does not have multiple parents.
        /// </summary>
        [ImmutableObject(true)]
        [DebuggerDisplay("IndexedNode {name} < {parent.Name}")]
        private class Node : INode
        {
            private readonly string name;
            private readonly INode parent;

            public Node(string name, INode parent)
            {
                // The stored name is lower-cased with ToLowerInvariant, so Name may differ from
                // the string passed in; a null name throws NullReferenceException here.
                this.name = name.ToLowerInvariant();
                this.parent = parent;
            }

            #region INode Members

            public string Name
            {
                get { return this.name; }
            }

            public INode Parent
            {
                get { return parent; }
            }

            #endregion

            #region IEnumerable Members

            /// <summary>
            /// Yielding only itself lets a Node stand wherever a sequence of parents is expected,
            /// so the params Create overload treats single and indexed parents alike.
            /// </summary>
            public IEnumerator<INode> GetEnumerator()
            {
                yield return this;
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }

        /// <summary>
        /// Represents a node which has multiple parents, with one instance of the indexed node per
        /// parent.
        /// </summary>
#pragma warning disable CS0660, CS0661 // Equals vs GetHashCode
        [ImmutableObject(true)]
        [DebuggerDisplay("IndexedNode {name}")]
        private class IndexedNode : IIndexedNode
        {
            private readonly string name;
            /// <summary>
            /// Maps each parent to the Node created under it, using
            /// ReferenceEqualityComparer&lt;INode&gt;.Default for the keys; entries are added only
            /// in the constructor.
            /// </summary>
            private readonly Dictionary<INode, INode> parentToNode =
                new Dictionary<INode, INode>(ReferenceEqualityComparer<INode>.Default);

            public IndexedNode(string name, IEnumerable<INode> parents)
            {
                this.name = name.ToLowerInvariant();

                foreach (var parent in parents)
                {
                    // Create here resolves to the single-parent overload, so each instance is also
                    // recorded in the shared set. A parent listed twice makes Dictionary.Add throw
                    // ArgumentException; during static initialization that leaves the whole type
                    // unusable behind a TypeInitializationException.
                    this.parentToNode.Add(parent, Create(name, parent));
                }
            }

            #region IIndexedNode Members

            public string Name
            {
                get { return this.name; }
            }

            public INode this[INode parent]
            {
                // Throws KeyNotFoundException for a parent that was not given at creation;
                // CanHaveParent can be checked first.
                get { return this.parentToNode[parent]; }
            }

            public bool CanHaveParent(INode parent)
            {
                // The parent must be one specific instance; for example, Filter[FilterPopout]
                // yields the filter under filter-popout, and FilterTitle.CanHaveParent returns
                // true for that node.
                return this.parentToNode.ContainsKey(parent);
            }

            #endregion

            #region IEnumerable Members

            public IEnumerator<INode> GetEnumerator()
            {
                // Yields the per-parent Node instances, which is how an IIndexedNode passed to
                // Create expands into several parents.
                return this.parentToNode.Values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion
        }
#pragma warning restore CS0660, CS0661
    }
}
