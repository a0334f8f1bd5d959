/*
 * A modal Windows Forms dialog shows a filter panel's table groups, subgroups and filter handles
 * as a checkable tree, and lets the user reorder, rename, group, delete, sort, show and hide them.
 * Each edit goes straight to the panel's model objects, and several are wrapped in panel
 * transactions. The tree is never edited in place. Instead, model triggers registered in the
 * constructor call StateChanged, which rebuilds it from the model and keeps the selection and
 * expanded groups. Group contents load lazily through a placeholder child. A timer-debounced
 * search box narrows the tree to matching filters. Button states are recomputed after every
 * rebuild, selection or check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Search;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Visuals.Filters
{
    internal class OrganizeFiltersDialog : Form
    {
        /// <summary>
        /// Model source for the tree and target of every edit. It is only assigned by the
        /// two-argument constructor, so it stays null when the parameterless one is used alone.
        /// </summary>
        private readonly FilterPanel panel;
        /// <summary>
        /// Pattern most recently applied by searchTimer_Tick. RebuildTreeView compares it with
        /// searchPattern to tell a plain refresh from a changed search.
        /// </summary>
        private string oldPattern = string.Empty;
        /// <summary>
        /// Active search text. Empty means no search. A non-empty value filters the tree and
        /// disables the new-group and move buttons.
        /// </summary>
        private string searchPattern = string.Empty;
        /// <summary>
        /// Prefix for the window caption set in OrganizeFiltersDialog_Load.
        /// </summary>
        private readonly string title;
        /// <summary>
        /// False while the search box shows the grey prompt text, so the timer tick does not treat
        /// that prompt as a pattern.
        /// </summary>
        private bool textSearchBoxContainsUserData;
        /// <summary>
        /// Bold variant of the tree font for search matches. It is disposed in Dispose.
        /// </summary>
        private readonly Font treeViewBoldFont;
        private IContainer components;
        private Button cancelButton;
        private Button okButton;
        private Button helpButton;
        private ErrorProvider errorProvider;
        private TreeViewWithoutDoubleClick groupsAndFiltersTreeView;
        private Label labelOrganize;
        private Button sortButton;
        private Button moveDownButton;
        private Button moveUpButton;
        private Button deleteButton;
        private Button newGroupButton;
        private Button renameButton;
        private ImageList imageList;
        private ContextMenuStrip sortContextMenuStrip;
        private ToolStripMenuItem ascendingToolStripMenuItem;
        private ToolStripMenuItem descendingToolStripMenuItem;
        private DxpHelpProvider helpProvider;
        private Button moveBottomButton;
        private Button moveTopButton;
        private TextBox searchTextBox;
        /// <summary>
        /// Debounce timer for the search box. Its 200 ms interval is set in InitializeComponent.
        /// </summary>
        private Timer searchTimer;
        /// <summary>
        /// Attached to every tree node by CreateTreeNode. Its items are rebuilt for the selected
        /// node each time it opens.
        /// </summary>
        private ContextMenuStrip selectedContextMenuStrip;
        private ToolStripSeparator toolStripSeparator1;
        private Button moveToGroupButton;
        private Button showHideButton;
        private ContextMenuStrip showContextMenuStrip;
        private ToolStripSeparator toolStripSeparator2;
        private ContextMenuStrip moveContextMenuStrip;
        private ToolStripSeparator toolStripSeparator3;

        /// <summary>
        /// user32 scroll-bar calls that read and write the tree's scroll offsets, so
        /// RebuildTreeView can restore them after clearing and refilling the nodes.
        /// </summary>
        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            public static extern int GetScrollPos(IntPtr hWnd, int nBar);

            [DllImport("user32.dll")]
            public static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, [MarshalAs(UnmanagedType.Bool)] bool bRedraw);
        }

        /// <summary>
        /// Win32 scroll-bar selectors passed as nBar: horizontal bar here, vertical bar below.
        /// </summary>
        private const int SB_HORZ = 0x0;

        private const int SB_VERT = 0x1;

        /// <summary>
        /// The default constructor required by the Windows.Forms.Designer
        /// </summary>
        public OrganizeFiltersDialog()
        {
            // InitializeComponent must run first: the bold font is derived from the tree's font,
            // and the filter images go into the tree's ImageList, which is the imageList field.
            InitializeComponent();
            this.treeViewBoldFont = new Font(this.groupsAndFiltersTreeView.Font, FontStyle.Bold);
            // Images are keyed by filter type name so CreateTreeNode can use a filter's
            // TypeId.Name directly as its ImageKey.
            this.AddFilterImages();
        }

        public OrganizeFiltersDialog(FilterPanel panel, string title)
            : this()
        {
            this.panel = panel;
            this.title = title;
            // The pattern is still empty here, so unless the box already has focus it shows the
            // prompt text and is flagged as holding no user data.
            this.SetSearchText(this.searchTextBox.ContainsFocus);
            // Created with the form's component container. The composite trigger calls
            // StateChanged when a group's expansion, visibility or name changes, when a filter
            // handle's visibility or a filter's name changes, or when the table list or any
            // group's item list changes.
            ExternalEventManager eventRouter = new ExternalEventManager(this.components);
            eventRouter.AddEventHandler(new ExternalEventHandler(this.StateChanged),
                Trigger.CreateCompositeTrigger(
                    Trigger.CreateSubTreeTrigger(panel.TableGroups, typeof(FilterGroup),
                                                 FilterGroup.PropertyNames.Expanded, FilterGroupItem.PropertyNames.Visible, FilterGroup.PropertyNames.Name),
                    Trigger.CreateSubTreeTrigger(panel.TableGroups, typeof(FilterHandle), FilterGroupItem.PropertyNames.Visible),
                    Trigger.CreateSubTreeTrigger(panel.FilteringSchemeReference, typeof(Filter), Filter.PropertyNames.Name),
                    Trigger.CreatePropertyTrigger(panel.TableGroups, TableGroupCollection.PropertyNames.Items),
                    Trigger.CreateSubTreeTrigger(panel.TableGroups, typeof(FilterGroupItemCollection), FilterGroupItemCollection.PropertyNames.Items),
                    Trigger.CreateSubTreeTrigger(panel.TableGroups, typeof(FilterGroupItemCollection), FilterGroupItemCollection.PropertyNames.Items)));
        }

        /// <summary>
        /// Captures the selected item and the expanded groups from the current tree before it is
        /// cleared, so the rebuilt tree reopens the same groups and reselects the same item.
        /// </summary>
        private void StateChanged()
        {
            this.RebuildTreeView(this.GetSelectedItem(), this.GetExpandedGroups());
        }

        /// <summary>
        /// Adds one image per filter type to the tree's image list, using the same keys that
        /// CreateTreeNode reads from each filter's TypeId.
        /// </summary>
        private void AddFilterImages()
        {
            this.groupsAndFiltersTreeView.ImageList.Images.Add(FilterTypeIdentifiers.ListBoxFilter.Name, Properties.Resources.ListBoxFilter);
            this.groupsAndFiltersTreeView.ImageList.Images.Add(FilterTypeIdentifiers.CheckBoxHierarchyFilter.Name, Properties.Resources.HierarchyFilter);
            this.groupsAndFiltersTreeView.ImageList.Images.Add(FilterTypeIdentifiers.CheckBoxFilter.Name, Properties.Resources.CheckBoxFilter);
            this.groupsAndFiltersTreeView.ImageList.Images.Add(FilterTypeIdentifiers.ItemFilter.Name, Properties.Resources.ItemFilter);
            this.groupsAndFiltersTreeView.ImageList.Images.Add(FilterTypeIdentifiers.RadioButtonFilter.Name, Properties.Resources.RadioButtonFilter);
            this.groupsAndFiltersTreeView.ImageList.Images.Add(FilterTypeIdentifiers.RangeFilter.Name, Properties.Resources.RangeFilter);
            this.groupsAndFiltersTreeView.ImageList.Images.Add(FilterTypeIdentifiers.TextFilter.Name, Properties.Resources.TextFilter);
        }

        /// <summary>
        /// Builds one node for a model item. Filter handles show their filter's name; every other
        /// item is cast to FilterGroup for its name. Tag keeps the model item, and Checked mirrors
        /// Visible. The image is the filter type for handles, "Table" for table groups and "Folder"
        /// for subgroups. SelectedImageKey copies it so the icon does not change on selection. A
        /// null font leaves the tree's font in place.
        /// </summary>
        private static TreeNode CreateTreeNode(FilterGroupItem childNode, Font font, ContextMenuStrip contextMenuStrip)
        {
            var filterHandle = childNode as FilterHandle;
            var table = childNode as TableGroup;
            var group = childNode as FilterSubGroup;

            var newNode = new TreeNode(filterHandle != null ? filterHandle.FilterReference.Name : ((FilterGroup)childNode).Name);
            newNode.Tag = childNode;
            newNode.ContextMenuStrip = contextMenuStrip;

            newNode.Checked = childNode.Visible;
            if (filterHandle != null)
            {
                newNode.ImageKey = filterHandle.FilterReference.TypeId.Name;
            }
            else if (table != null)
            {
                newNode.ImageKey = "Table";
            }
            else if (group != null)
            {
                newNode.ImageKey = "Folder";
            }
            newNode.SelectedImageKey = newNode.ImageKey;
            if (font != null)
            {
                newNode.NodeFont = font;
            }
            return newNode;
        }

        /// <summary>
        /// Adds children from the supplied node collection to the supplied tree node collection
        /// </summary>
        /// <param name="treeView">tree view these nodes will be added to</param>
        /// <param name="nodeCollection">the supplied node collection</param>
        /// <param name="treeNodeCollection">the supllied tree node collection</param>
        /// <param name="selectedNode">node that is currently selected</param>
        /// <param name="matchingFilters">match filters for the supplied search expression</param>
        private void AddChildren(TreeView treeView,
            IEnumerable<FilterGroupItem> nodeCollection,
            TreeNodeCollection treeNodeCollection,
            FilterGroupItem selectedNode,
            List<FilterGroup> expandedGroups,
            Set<Guid> matchingFilters)
        {
            // A node is created for every item when no search runs. During a search, nodes are
            // created only for matching filters and for groups listed in expandedGroups. Unlisted
            // groups and their whole subtrees are skipped.
            foreach (var childNode in nodeCollection)
            {
                var filterHandle = childNode as FilterHandle;
                var group = childNode as FilterGroup;
                TreeNode newNode = null;
                var expand = false;
                // True only for a filter handle whose document node id is in the search results.
                // Such a node is created even outside expandedGroups and drawn bold.
                bool addChildren = matchingFilters != null && filterHandle != null &&
                    matchingFilters.Contains(filterHandle.FilterReference.DocumentNodeId);

                if (matchingFilters == null || addChildren ||
                    (group != null && expandedGroups.Contains(group)))
                {
                    newNode = CreateTreeNode(childNode, addChildren ? this.treeViewBoldFont : null, this.selectedContextMenuStrip);
                    treeNodeCollection.Add(newNode);
                    if (childNode == selectedNode)
                    {
                        treeView.SelectedNode = newNode;
                    }

                    // Only group nodes get children. Filter handles stay leaves.
                    expand = group != null;
                }
                if (expand)
                {
                    //Add an empty node so we can delay loading the real group content until the group is expanded
                    if (group!.Items.Count > 0)
                    {
                        // A child with a null Tag marks content that is not yet loaded, which
                        // EnsureRealChildren looks for. Empty groups get no placeholder and so
                        // show no expand box.
                        TreeNode placeholderNode = new TreeNode();
                        placeholderNode.Tag = null;
                        newNode!.Nodes.Add(placeholderNode);
                    }

                    // Groups listed as expanded are opened now. The handler is detached because it
                    // would load children with an empty expanded list and no search results.
                    // EnsureRealChildren then loads them with the current lists, so nested
                    // expansion and search filtering carry down level by level.
                    if (expandedGroups.Contains(group))
                    {
                        this.groupsAndFiltersTreeView.BeforeExpand -= this.groupsAndFiltersTreeView_BeforeExpand; // Prevent infinite recursion
                        newNode!.Expand();
                        this.groupsAndFiltersTreeView.BeforeExpand += this.groupsAndFiltersTreeView_BeforeExpand;
                        EnsureRealChildren(treeView, newNode, group, selectedNode, expandedGroups, matchingFilters);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the placeholder with real child nodes built by AddChildren. It acts only when
        /// the sole child has a null Tag, so calling it on an already loaded group changes nothing.
        /// </summary>
        private void EnsureRealChildren(TreeView treeView, TreeNode treeNode, FilterGroup groupNode, FilterGroupItem selectedNode,
            List<FilterGroup> expandedGroups, Set<Guid> matchingFilters)
        {
            Robustness.ValidateArgumentNotNull("groupNode", groupNode);
            if (treeNode.Nodes.Count == 1 && treeNode.Nodes[0].Tag == null) //Only the placeholder node?
            {
                treeNode.Nodes.RemoveAt(0);
                this.AddChildren(treeView, groupNode.Items, treeNode.Nodes, selectedNode, expandedGroups, matchingFilters);
            }
        }

        /// <summary>
        /// Sets every button's Enabled state from the selection and search state. Delete needs a
        /// subgroup and rename needs a subgroup or filter handle. While a search runs, new group
        /// and all move buttons are off. Top and bottom follow up and down, sort needs any group
        /// including a table, and move-to-group needs a filter handle.
        /// </summary>
        private void UpdateControlAvailability()
        {
            var selectedTreeViewNode = this.groupsAndFiltersTreeView.SelectedNode;
            var nodeSelected = selectedTreeViewNode != null;
            var selectedNode = nodeSelected ? selectedTreeViewNode.Tag as FilterGroupItem : null;
            var searchIsActive = !string.IsNullOrEmpty(this.searchPattern);

            this.deleteButton.Enabled = nodeSelected && selectedTreeViewNode!.Tag is FilterSubGroup;
            this.newGroupButton.Enabled = nodeSelected && !searchIsActive;
            this.renameButton.Enabled = nodeSelected && (selectedNode is FilterSubGroup || selectedNode is FilterHandle);

            if (nodeSelected && !searchIsActive)
            {
                if (selectedNode is TableGroup)
                {
                    var table = (TableGroup)selectedNode;
                    // A table moves within panel.TableGroups. Up is off for the first table and
                    // down for the last. For example, the middle of three tables has both enabled.
                    this.moveUpButton.Enabled = this.panel.TableGroups.IndexOf(table) > 0;
                    this.moveDownButton.Enabled = this.panel.TableGroups.IndexOf(table) < this.panel.TableGroups.Count - 1;
                }
                else if (selectedNode!.ParentGroup is TableGroup)
                {
                    // For an item directly under a table, the edges of the table's item list limit
                    // movement. Index 0 of three items allows only down.
                    this.moveUpButton.Enabled = ((selectedNode is FilterSubGroup || selectedNode is FilterHandle) && selectedNode.ParentGroup.Items.IndexOf(selectedNode) > 0);
                    this.moveDownButton.Enabled = ((selectedNode is FilterSubGroup || selectedNode is FilterHandle) &&
                        selectedNode.ParentGroup.Items.IndexOf(selectedNode) < selectedNode.ParentGroup.Items.Count - 1);
                }
                else
                {
                    // Inside a subgroup, both directions are always allowed, because moving past
                    // either edge takes the item out to table level (see MoveSubLevelItemUp and
                    // MoveSubLevelItemDown).
                    this.moveUpButton.Enabled = (selectedNode is FilterSubGroup || selectedNode is FilterHandle);
                    this.moveDownButton.Enabled = (selectedNode is FilterSubGroup || selectedNode is FilterHandle);
                }
                this.moveTopButton.Enabled = this.moveUpButton.Enabled;
                this.moveBottomButton.Enabled = this.moveDownButton.Enabled;
            }
            else
            {
                this.moveUpButton.Enabled = false;
                this.moveDownButton.Enabled = false;
                this.moveTopButton.Enabled = false;
                this.moveBottomButton.Enabled = false;
            }

            this.sortButton.Enabled = nodeSelected && selectedNode is FilterGroup;
            this.showHideButton.Enabled = true;
            this.moveToGroupButton.Enabled = (selectedNode is FilterHandle);
        }

        private void OrganizeFiltersDialog_Load(object sender, EventArgs e)
        {
            // The "Folder", "Filter" and "Table" keys registered here are the ones CreateTreeNode
            // assigns.
            this.Text = title + Properties.Resources.OrganizeFiltersDialogTitle;
            this.imageList.Images.Add("Folder", Properties.Resources.FilterFolderImage);
            this.imageList.Images.Add("Filter", Properties.Resources.FilterFilterImage);
            this.imageList.Images.Add("Table", Properties.Resources.FolderTable);
            // No selection and a null expanded list make RebuildTreeView treat this as the first
            // build, opening every table with its subgroups collapsed.
            RebuildTreeView(null, null);

            AccessKeyHelper.HandleDuplicateAndMissingAccessKeysExceptSpecified(this);
        }

        /// <summary>
        /// Clears and refills the tree from the panel model inside BeginUpdate/EndUpdate, then
        /// restores scrolling and refreshes the buttons. A null expandedGroups starts a fresh list
        /// in which every shown table is recorded as expanded. During a search, the caller's list
        /// is replaced by the groups SearchForFilters found, and only tables with matches are
        /// shown.
        /// </summary>
        private void RebuildTreeView(FilterGroupItem selectedNode, List<FilterGroup> expandedGroups)
        {
            // Read before Nodes.Clear, which resets the tree's scrolling.
            var scrollPos = GetTreeViewScrollPos(this.groupsAndFiltersTreeView);
            
            this.groupsAndFiltersTreeView.BeginUpdate();
            this.groupsAndFiltersTreeView.Nodes.Clear();
            var newTreeViewItems = new List<FilterGroupItem>();
            bool original = false;

            if (expandedGroups == null)
            {
                expandedGroups = new List<FilterGroup>();
                original = true;
            }
            Set<Guid> matchingFilters = null;
            bool searchIsActive = !string.IsNullOrEmpty(this.searchPattern);

            if (searchIsActive)
            {
                // The out parameters overwrite expandedGroups. While a search runs, the user's own
                // expansion state is not used.
                this.SearchForFilters(out expandedGroups, out matchingFilters);
            }
            foreach (var table in this.panel.TableGroups)
            {
                if (!searchIsActive || expandedGroups.Contains(table))
                {
                    newTreeViewItems.Add(table);
                    if (original)
                    {
                        expandedGroups.Add(table);
                    }
                }
            }

            this.AddChildren(this.groupsAndFiltersTreeView, newTreeViewItems, this.groupsAndFiltersTreeView.Nodes, selectedNode, expandedGroups, matchingFilters);
            this.groupsAndFiltersTreeView.EndUpdate();

            // With the pattern unchanged since the last applied search, this is a model refresh
            // and the old offsets are restored. searchTimer_Tick sets searchPattern before
            // rebuilding and oldPattern after, so a new or cleared search lands in the other
            // branches. A cleared search scrolls the selected node into view.
            if (this.oldPattern == this.searchPattern)
            {
                this.SetTreeViewScrollPos(this.groupsAndFiltersTreeView, scrollPos);
            }
            else if (string.IsNullOrEmpty(this.searchPattern) && this.groupsAndFiltersTreeView.SelectedNode != null)
            {
                this.groupsAndFiltersTreeView.SelectedNode.EnsureVisible();
            }
            this.UpdateControlAvailability();
        }

        /// <summary>
        /// Parses the search text into a column search expression and matches it against each
        /// table's subgroup filters, then its direct filters. New matches are detected by comparing
        /// the set's size with a running count. For example, with 2 ids found so far, a subgroup
        /// adding 3 new ids lifts the count to 5, so that subgroup and its table are marked
        /// expanded. Ids already in the set add nothing.
        /// </summary>
        private void SearchForFilters(out List<FilterGroup> expandedGroups, out Set<Guid> matchingFilters)
        {
            int filterCount = 0;
            matchingFilters = new Set<Guid>();
            Set<FilterGroup> expandedGroupsSet = new Set<FilterGroup>();

            SearchExpression searchExpression = ExpressionParser.ParseColumnSearchExpression(ExpressionParser.FixColumnSearchExpression(this.searchPattern));
            foreach (var table in this.panel.TableGroups)
            {
                bool addTable = false;
                foreach (var group in table.SubGroups)
                {
                    var filtersInGroup = SearchableCollection.FindAll(searchExpression, group.FilterHandles.Select(h => h.FilterReference));

                    matchingFilters.AddRange(
                        filtersInGroup.Select(fr => fr.DocumentNodeId));

                    if (filterCount != matchingFilters.Count)
                    {
                        addTable = true;
                        filterCount = matchingFilters.Count;
                        expandedGroupsSet.Add(group);
                    }
                }

                var matchingFilters2 = SearchableCollection.FindAll(searchExpression, table.FilterHandles.Select(h => h.FilterReference));
                matchingFilters.AddRange(matchingFilters2.Select(fr => fr.DocumentNodeId));

                if (filterCount != matchingFilters.Count)
                {
                    addTable = true;
                    filterCount = matchingFilters.Count;
                }

                // A table is listed once any of its subgroups or direct filters matched, so
                // RebuildTreeView shows it.
                if (addTable)
                {
                    expandedGroupsSet.Add(table);
                }
            }

            expandedGroups = expandedGroupsSet.ToList();
        }

        /// <summary>
        /// Returns the horizontal offset as X and the vertical offset as Y.
        /// </summary>
        private Point GetTreeViewScrollPos(TreeView treeView)
        {
            return new Point(NativeMethods.GetScrollPos(treeView.Handle, SB_HORZ),
                                 NativeMethods.GetScrollPos(treeView.Handle, SB_VERT));
        }

        /// <summary>
        /// Writes both offsets back with redraw requested.
        /// </summary>
        private void SetTreeViewScrollPos(TreeView treeView, Point scrollPosition)
        {
            NativeMethods.SetScrollPos(treeView.Handle, SB_HORZ, scrollPosition.X, true);
            NativeMethods.SetScrollPos(treeView.Handle, SB_VERT, scrollPosition.Y, true);
        }

        //
        // Event handlers
        //
        private void groupsAndFiltersTreeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Lazily loads a group's children when the user expands it. Children are built
            // unfiltered and collapsed: an empty expanded list and no search results. Groups
            // already loaded by a rebuild keep their nodes.
            var selectedNode = GetSelectedItem();
            var groupNode = e.Node.Tag as FilterGroup;
            if (groupNode != null)
            {
                this.groupsAndFiltersTreeView.BeginUpdate();
                EnsureRealChildren(this.groupsAndFiltersTreeView, e.Node, groupNode, selectedNode, new List<FilterGroup>(), null);
                this.groupsAndFiltersTreeView.EndUpdate();
            }
        }

        private void groupsAndFiltersTreeView_AfterCheck(object? sender, TreeViewEventArgs e)
        {
            // Checking or unchecking writes the node's state into the item's Visible flag. The
            // Visible triggers from the constructor then rebuild the tree.
            var filterHandle = e.Node.Tag as FilterGroupItem;
            if (filterHandle != null)
            {
                filterHandle.Visible = e.Node.Checked;
                if (e.Node.Checked)
                {
                    // A checked item would stay hidden under a hidden group, so every ancestor is
                    // made visible too.
                    EnsureVisiblePath(filterHandle);
                }
            }
            this.UpdateControlAvailability();
        }

        /// <summary>
        /// Walks ParentGroup links up to the root and sets each ancestor visible. A filter in a
        /// subgroup makes the subgroup visible, then its table.
        /// </summary>
        private static void EnsureVisiblePath(FilterGroupItem item)
        {
            var parentGroup = item.ParentGroup;
            if (parentGroup != null)
            {
                parentGroup.Visible = true;
                EnsureVisiblePath(parentGroup);
            }
        }

        private void groupsAndFiltersTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.UpdateControlAvailability();
        }

        private void helpButton_Click(object? sender, EventArgs e)
        {
            // Opens help using the namespace, navigator and keyword the help provider holds for
            // this form.
            Help.ShowHelp(this, this.helpProvider!.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// Renames the selected subgroup through RenameGroupDialog, applying the name only on OK. A
        /// selected filter handle goes to RenameFilterDialog, which receives the filter reference,
        /// and its result is not read here. It reads SelectedNode directly, and is reached from the
        /// rename button or the node context menu.
        /// </summary>
        private void renameButton_Click(object sender, EventArgs e)
        {
            var selectedSubGroup = this.groupsAndFiltersTreeView.SelectedNode.Tag as FilterSubGroup;
            var selectedFilterHandle = this.groupsAndFiltersTreeView.SelectedNode.Tag as FilterHandle;
            if (selectedSubGroup != null)
            {
                using (RenameGroupDialog renameGroupDlg = new RenameGroupDialog(selectedSubGroup.TableGroup))
                {
                    renameGroupDlg.GroupName = selectedSubGroup.Name;
                    if (renameGroupDlg.ShowDialog(this) == DialogResult.OK)
                    {
                        selectedSubGroup.SetName(renameGroupDlg.GroupName);
                    }
                }
            }
            else if (selectedFilterHandle != null)
            {
                using (RenameFilterDialog renameFilterDlg = new RenameFilterDialog(selectedFilterHandle.FilterReference))
                {
                    renameFilterDlg.ShowDialog(this);

                }
            }
        }

        /// <summary>
        /// Returns the table owning the selected item, or null when nothing is selected or the Tag
        /// is not a FilterGroupItem.
        /// </summary>
        private TableGroup? GetSelectedTableGroup()
        {
            var treeNode = this.groupsAndFiltersTreeView.SelectedNode;
            if (treeNode != null)
            {
                var item = treeNode.Tag as FilterGroupItem;
                if (item != null)
                {
                    return item.TableGroup;
                }
            }
            return null;
        }

        private List<FilterGroup> GetExpandedGroups()
        {
            return this.GetExpandedGroups(this.groupsAndFiltersTreeView.Nodes);
        }

        /// <summary>
        /// Collects expanded group nodes depth-first, parents before children. It descends only
        /// into expanded nodes, so an expanded group under a collapsed parent is not recorded.
        /// </summary>
        private List<FilterGroup> GetExpandedGroups(TreeNodeCollection nodes)
        {
            var expandedGroups = new List<FilterGroup>();
            foreach (TreeNode node in nodes)
            {
                if (node.IsExpanded)
                {
                    var filterGroup = node.Tag as FilterGroup;
                    if (filterGroup != null)
                    {
                        expandedGroups.Add(filterGroup);
                        expandedGroups.AddRange(GetExpandedGroups(node.Nodes));
                    }
                }
            }
            return expandedGroups;
        }

        /// <summary>
        /// Casts rather than tests the Tag, so every selectable node is expected to carry a
        /// FilterGroupItem. Null is returned only when nothing is selected.
        /// </summary>
        private FilterGroupItem? GetSelectedItem()
        {
            var selectedTreeViewNode = this.groupsAndFiltersTreeView.SelectedNode;
            if (selectedTreeViewNode != null)
            {
                return (FilterGroupItem)selectedTreeViewNode.Tag;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Adds a named subgroup to the table of the selected item. The item-list trigger then
        /// rebuilds the tree.
        /// </summary>
        private void newGroupButton_Click(object sender, EventArgs e)
        {
            var table = GetSelectedTableGroup();
            if (table != null)
            {
                using (NewGroupDialog dlg = new NewGroupDialog(table))
                {
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        table.AddNewSubGroup(dlg.GroupName);
                    }
                }
            }
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            if (this.groupsAndFiltersTreeView.SelectedNode != null)
            {
                var subGroup = this.groupsAndFiltersTreeView.SelectedNode.Tag as FilterSubGroup;
                // The confirmation defaults to No.
                if (subGroup != null
                    && MessageBox.Show(Properties.Resources.ReallyDeleteGroupText,
                            Properties.Resources.DeleteGroupText,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2)
                    == DialogResult.Yes)
                {
                    // Dissolves the subgroup in one transaction, keeping its items in order right
                    // after the subgroup's position in its parent. Example: parent [A, G, B] with
                    // G = [x, y] gives insertIndex 2, then [A, G, x, B], then [A, G, x, y, B], and
                    // finally [A, x, y, B]. Items are copied to a list first because the loop
                    // removes from subGroup.Items.
                    this.panel.Transactions.ExecuteTransaction(delegate()
                    {
                        var items = subGroup.Items.ToList();
                        int insertIndex = (subGroup.ParentGroup.Items.IndexOf(subGroup)) + 1;
                        foreach (var item in items)
                        {
                            subGroup.Items.Remove(item);
                            subGroup.ParentGroup.Items.Insert(insertIndex++, item);
                        }

                        subGroup.TableGroup.Remove(subGroup);
                    });
                }
            }
        }

        /// <summary>
        /// The index is read before the transaction. The subgroup is expected to sit directly in
        /// its table's items.
        /// </summary>
        private void MoveSubLevelItemUp(FilterGroupItem selectedItem)
        {
            // Move selected item up within its group, or out of the group to the top level above it.
            FilterGroup filterGroup = selectedItem.ParentGroup!;
            var itemRoot = selectedItem.TableGroup;
            var index = filterGroup.Items.IndexOf(selectedItem);
            this.panel.Transactions.ExecuteTransaction(delegate()
            {
                if (index > 0)
                {
                    filterGroup.Items.Move(index, index - 1);
                }
                else if (index == 0)
                {
                    // At index 0 the item leaves the group and is inserted at the group's own
                    // table position, just above it. Example: table [A, G] with G = [x, y]; moving
                    // x gives rootIndex 1, then table [A, x, G] with G = [y].
                    var rootIndex = itemRoot!.Items.IndexOf(filterGroup);

                    filterGroup.Items.RemoveAt(0);
                    itemRoot.Items.Insert(rootIndex, selectedItem); // Add to top level.
                }
            });
        }
        /// <summary>
        /// Moves an item that sits directly in its table's items one step up. Does nothing at index
        /// 0.
        /// </summary>
        private void MoveTopLevelItemUp(FilterGroupItem selectedItem)
        {
            var itemRoot = selectedItem.TableGroup!;
            var index = itemRoot!.Items.IndexOf(selectedItem);
            if (index > 0)
            {
                var isGroup = selectedItem is FilterGroup;
                this.panel.Transactions.ExecuteTransaction(delegate()
                {
                    // Groups, and filters whose upper neighbour is a filter, simply swap places. A
                    // filter whose upper neighbour is a group goes to the end of that group
                    // instead. Example: [G, f] with G = [x] gives G = [x, f]. Index - 1 still
                    // names that group after the removal, because it lies before the removed slot.
                    if (isGroup || itemRoot.Items[index - 1] is FilterHandle)
                    {
                        itemRoot.Items.Move(index, index - 1);
                    }
                    else
                    {
                        // Move top level filter handle to the end of the group above it.
                        var toBeMoved = itemRoot.Items[index];
                        itemRoot.Items.RemoveAt(index);
                        ((FilterGroup)itemRoot.Items[index - 1]!).Items.Insert(
                            ((FilterGroup)itemRoot.Items[index - 1]!).Items.Count, toBeMoved);
                    }
                });
            }
        }

        /// <summary>
        /// Tables move within panel.TableGroups. Other items take the top-level path when they sit
        /// directly in their table's items, and the subgroup path otherwise. The table branch
        /// relies on the button being enabled only above index 0.
        /// </summary>
        private void moveUpButton_Click(object sender, EventArgs e)
        {
            var selectedItem = this.GetSelectedItem();
            if (selectedItem is TableGroup)
            {
                var table = (TableGroup)selectedItem;
                var index = this.panel.TableGroups.IndexOf(table);
                this.panel.TableGroups.Move(index, index - 1);
            }
            else if (selectedItem!.TableGroup!.Items.Contains(selectedItem))
            {
                MoveTopLevelItemUp(selectedItem);
            } else {
                MoveSubLevelItemUp(selectedItem);
            }
        }

        /// <summary>
        /// Moves the item to position 0 of its current parent only: tables to the first table slot,
        /// items to the first slot of their own group. Items never leave their group here, and
        /// there is no transaction.
        /// </summary>
        private void moveTopButton_Click(object sender, EventArgs e)
        {
            var selectedItem = this.GetSelectedItem();
            if (selectedItem is TableGroup)
            {
                var table = (TableGroup)selectedItem;
                var index = this.panel.TableGroups.IndexOf(table);
                this.panel.TableGroups.Move(index, 0);
            }
            else
            {
                FilterGroup filterGroup = selectedItem!.ParentGroup!;
                var index = filterGroup.Items.IndexOf(selectedItem);
                filterGroup.Items.Move(index, 0);
            }
        }

        /// <summary>
        /// Mirror of MoveTopLevelItemUp. Does nothing for the last item.
        /// </summary>
        private void MoveTopLevelItemDown(FilterGroupItem selectedItem)
        {
            var itemRoot = selectedItem.TableGroup!;
            var index = itemRoot.Items.IndexOf(selectedItem);
            if (index < itemRoot.Items.Count - 1)
            {
                var isGroup = selectedItem is FilterGroup;
                this.panel.Transactions.ExecuteTransaction(delegate()
                {
                    if (isGroup || itemRoot.Items[index + 1] is FilterHandle)
                    {
                        itemRoot.Items.Move(index, index + 1);
                    }
                    else
                    {
                        // Move top level filter handle to the start of the group below it.
                        var toBeMoved = itemRoot.Items[index];
                        // After RemoveAt, the group that was below shifts into the same index, so
                        // the filter is inserted at its start. Example: [f, G] with G = [x] gives
                        // [G] with G = [f, x].
                        itemRoot.Items.RemoveAt(index);
                        ((FilterGroup)itemRoot.Items[index]!).Items.Insert(
                            0, toBeMoved);
                    }
                });
            }
        }

        /// <summary>
        /// Moves the item down within its group. The last item leaves the group and is inserted
        /// into the table just below it.
        /// </summary>
        private void MoveSubLevelItemDown(FilterGroupItem selectedItem)
        {
            // Move selected item down within its group, or out of the group to the top level below it.
            FilterGroup filterGroup = selectedItem.ParentGroup!;
            var itemRoot = selectedItem.TableGroup!;
            var index = filterGroup.Items.IndexOf(selectedItem);
            this.panel.Transactions.ExecuteTransaction(delegate()
            {
                if (index < filterGroup.Items.Count - 1)
                {
                    filterGroup.Items.Move(index, index + 1);
                }
                else
                {
                    // Example: table [G, B] with G = [x, y]; moving y (index 1, the last) gives
                    // rootIndex 0, then table [G, y, B] with G = [x].
                    var rootIndex = itemRoot.Items.IndexOf(filterGroup);
                    filterGroup.Items.RemoveAt(index);
                    itemRoot.Items.Insert(rootIndex + 1, selectedItem); // Add to top level, below parent group.
                }
            });
        }

        /// <summary>
        /// Same dispatch as moveUpButton_Click. The table branch relies on the button being
        /// disabled for the last table.
        /// </summary>
        private void moveDownButton_Click(object sender, EventArgs e)
        {
            var selectedItem = this.GetSelectedItem();
            if (selectedItem is TableGroup)
            {
                var table = (TableGroup)selectedItem;
                var index = this.panel.TableGroups.IndexOf(table);
                this.panel.TableGroups.Move(index, index + 1);
            }
            else if (selectedItem!.TableGroup!.Items.Contains(selectedItem))
            {
                MoveTopLevelItemDown(selectedItem);
            }
            else
            {
                MoveSubLevelItemDown(selectedItem);
            }
        }

        /// <summary>
        /// Moves the item to the last position of its current parent, with no transaction. For
        /// example, index 0 in a group of 4 moves to index 3.
        /// </summary>
        private void moveBottomButton_Click(object sender, EventArgs e)
        {
            var selectedItem = this.GetSelectedItem();
            
            if (selectedItem is TableGroup)
            {
                var table = (TableGroup)selectedItem;
                var index = this.panel.TableGroups.IndexOf(table);
                this.panel.TableGroups.Move(index, this.panel.TableGroups.Count - 1);
            }
            else
            {
                FilterGroup filterGroup = selectedItem!.ParentGroup!;
                var size = filterGroup.Items.Count;
                var index = filterGroup.Items.IndexOf(selectedItem);
                filterGroup.Items.Move(index, size-1);
            }
        }

        /// <summary>
        /// Opens the sort menu just below the button.
        /// </summary>
        private void sortButton_Click(object sender, EventArgs e)
        {
            this.sortContextMenuStrip.Show(this.sortButton, new Point(0, this.sortButton.Height));
        }

        /// <summary>
        /// Works for both tables and subgroups, since both are FilterGroup.
        /// </summary>
        private void ascendingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selectedGroup = this.GetSelectedItem() as FilterGroup;
            if (selectedGroup != null)
            {
                selectedGroup.SortMembersAscending();
            }
        }

        private void descendingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selectedGroup = this.GetSelectedItem() as FilterGroup;
            if (selectedGroup != null)
            {
                selectedGroup.SortMembersDescending();
            }
        }

        /// <summary>
        /// Reached from the "show all" and "hide all" items built in showContextMenuStrip_Opening.
        /// </summary>
        private void resetAllButton_Click(object sender, EventArgs e)
        {
            SetItemsVisibility(true);
        }

        private void clearAllButton_Click(object sender, EventArgs e)
        {
            SetItemsVisibility(false);
        }

        /// <summary>
        /// Set all filter group items recursively visibility
        /// </summary>
        private void SetItemsVisibility(bool visible)
        {
            // All tables change in a single transaction.
            this.panel.Transactions.ExecuteTransaction(delegate()
            {
                foreach(var table in this.panel.TableGroups)
                {
                    SetItemsVisibility(table, visible);
                }
            });
         }

        /// <summary>
        /// Set all filter group items recursively visibility
        /// </summary>
        private void SetItemsVisibility(FilterGroup filterGroup, bool visible)
        {
            // Sets visibility for a subgroup itself, for every item directly in the group, and,
            // for a table, for the table itself before recursing into its subgroups. Subgroups are
            // therefore reached both as table items, which sets their own flag, and by recursion,
            // which sets their items. It opens no transaction itself, so callers wrap it.
            var group = filterGroup as FilterSubGroup;
            if (group != null)
            {
                group.Visible = visible;
            }

            foreach (FilterGroupItem filterGroupItem in filterGroup.Items)
            {
                filterGroupItem.Visible = visible;
            }

            var table = filterGroup as TableGroup;
            if (table != null)
            {
                table.Visible = visible;
                foreach (var subGroup in table.SubGroups)
                {
                    SetItemsVisibility(subGroup, visible);
                }
            }
        }

        private void searchTextBox_TextChanged(object sender, EventArgs e)
        {
            // Every text change restarts the countdown, so the search runs only once typing pauses
            // for the timer interval. Writes of the prompt text also fire this, and the tick
            // ignores them through textSearchBoxContainsUserData.
            this.searchTimer.Stop(); //Reset the timer.
            this.searchTimer.Start();
            this.searchTimer.Enabled = true; //Timer allowd to generate tick event.
        }

        /// <summary>
        /// One-shot tick: it stops the timer, and skips work when the text equals the last applied
        /// pattern.
        /// </summary>
        private void searchTimer_Tick(object sender, EventArgs e)
        {
            this.searchTimer.Stop();
            this.searchTimer.Enabled = false;

            if (this.textSearchBoxContainsUserData)
            {
                var newPattern = this.searchTextBox.Text;
                try
                {
                    if (this.oldPattern == newPattern)
                    {
                        return;
                    }

                    Cursor.Current = Cursors.WaitCursor;
                    // searchPattern must be set before the rebuild so it filters, and oldPattern
                    // after it so RebuildTreeView sees a changed pattern and skips the scroll
                    // restore. The finally resets the cursor on the early return too.
                    this.searchPattern = newPattern;
                    this.StateChanged();
                    this.oldPattern = newPattern;
                }
                finally
                {
                    Cursor.Current = this.Cursor;
                }
            }
        }

        /// <summary>
        /// The grey prompt appears only when there is no pattern and the box is unfocused.
        /// Otherwise the real pattern is shown in black, so entering an empty box clears the prompt
        /// to an empty string.
        /// </summary>
        private void SetSearchText(bool hasFocus)
        {
            if (string.IsNullOrEmpty(this.searchPattern) && !hasFocus)
            {
                this.textSearchBoxContainsUserData = false;
                this.searchTextBox.Text = Properties.Resources.TypeToSearchFiltersText;
                this.searchTextBox.ForeColor = Elteno.Dxp.Framework.Utilities.GlobalColors.Frame.ToColor();
            }
            else
            {
                this.textSearchBoxContainsUserData = true;
                this.searchTextBox.Text = this.searchPattern; // Home and End keys don't work without this assignment.
                this.searchTextBox.ForeColor = Color.Black;
            }
        }

        private void searchTextBox_Enter(object sender, EventArgs e)
        {
            this.SetSearchText(true);
        }

        private void searchTextBox_Leave(object sender, EventArgs e)
        {
            this.SetSearchText(false);
        }

        /// <summary>
        /// Wired to NodeMouseClick. A right click selects the clicked node so the context menu and
        /// buttons act on it.
        /// </summary>
        private void groupsAndFiltersTreeView_MouseUp(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                this.groupsAndFiltersTreeView.SelectedNode = e.Node;
            }
        }

        /// <summary>
        /// Rebuilds the node menu on every opening and cancels it when nothing usable is selected.
        /// Order: rename for handles and subgroups, delete for subgroups, a separator, show/hide
        /// items, a separator, move-to-group for handles, and sort for any group. The rename and
        /// delete entries reuse the button handlers, which read the current selection.
        /// </summary>
        private void selectedContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            this.selectedContextMenuStrip.Items.Clear();
            var selectedTreeNode = this.groupsAndFiltersTreeView.SelectedNode;
            if (selectedTreeNode == null)
            {
                e.Cancel = true;
                return;
            }

            var selectedItem = selectedTreeNode.Tag as FilterGroupItem;
            var selectedFilterHandle = selectedItem as FilterHandle;
            var selectedGroup = selectedItem as FilterGroup;
            var selectedFilterSubGroup = selectedGroup as FilterSubGroup;
            if (selectedItem == null)
            {
                e.Cancel = true;
                return;
            }
            bool addSeparator = false;
            if (selectedFilterHandle != null || selectedFilterSubGroup != null)
            {
                this.selectedContextMenuStrip.Items.Add(new ToolStripMenuItem(Properties.Resources.OrganizeFiltersDialog_Rename, null, this.renameButton_Click));
                addSeparator = true;
            }

            if (selectedFilterSubGroup != null)
            {
                this.selectedContextMenuStrip.Items.Add(new ToolStripMenuItem(Properties.Resources.OrganizeFiltersDialog_Delete, null, this.deleteButton_Click));
            }

            if (addSeparator)
            {
                this.selectedContextMenuStrip.Items.Add(new ToolStripSeparator());
            }

            this.AddShowHideContextMenuItems(selectedItem, this.selectedContextMenuStrip);

            this.selectedContextMenuStrip.Items.Add(new ToolStripSeparator());

            if (selectedFilterHandle != null)
            {
                ToolStripMenuItem moveToGroup = new ToolStripMenuItem(Properties.Resources.OrganizeFiltersDialog_MoveToGroup, null);
                var toolStripMenuItems = this.GetMoveToGroupToolStripMenuItems(selectedItem);
                if (toolStripMenuItems != null)
                {
                    moveToGroup.DropDownItems.AddRange(toolStripMenuItems.ToArray());
                    this.selectedContextMenuStrip.Items.Add(moveToGroup);
                }
            }

            if (selectedGroup != null)
            {
                ToolStripMenuItem sort = new ToolStripMenuItem(Properties.Resources.OrganizeFiltersDialog_Sort, null);
                sort.DropDownItems.Add(new ToolStripMenuItem(this.ascendingToolStripMenuItem.Text, null, this.ascendingToolStripMenuItem_Click));
                sort.DropDownItems.Add(new ToolStripMenuItem(this.descendingToolStripMenuItem.Text, null, this.descendingToolStripMenuItem_Click));
                this.selectedContextMenuStrip.Items.Add(sort);
            }
        }

        /// <summary>
        /// The group entries target the item itself when it is a subgroup, otherwise its parent
        /// when that is a subgroup. They are left out for a table node and disabled for items
        /// directly under a table. The table entries always appear. Targets are captured when the
        /// menu is built, and each action runs in a transaction.
        /// </summary>
        private void AddShowHideContextMenuItems(FilterGroupItem? item, ContextMenuStrip contextMenuStrip)
        {
            if (item == null)
            {
                return;
            }
            var group = item as FilterSubGroup ?? item.ParentGroup as FilterSubGroup;
            var tableGroup = item.TableGroup;

            if (tableGroup != item)
            {
                contextMenuStrip.Items.Add(new ToolStripMenuItem(Properties.Resources.OrganizeFiltersDialog_ShowAllInGroup, null, (a, b) => this.panel.Transactions.ExecuteTransaction(delegate () { this.SetItemsVisibility(group!, true); })) { Enabled = group != null});
                contextMenuStrip.Items.Add(new ToolStripMenuItem(Properties.Resources.OrganizeFiltersDialog_HideAllInGroup, null, (a, b) => this.panel.Transactions.ExecuteTransaction(delegate () { this.SetItemsVisibility(group!, false); })) { Enabled = group != null });
                contextMenuStrip.Items.Add(new ToolStripSeparator());
            }

            contextMenuStrip.Items.Add(new ToolStripMenuItem(Properties.Resources.OrganizeFiltersDialog_ShowAllInTable, null, (a, b) => this.panel.Transactions.ExecuteTransaction(delegate () { this.SetItemsVisibility(tableGroup!, true); })));
            contextMenuStrip.Items.Add(new ToolStripMenuItem(Properties.Resources.OrganizeFiltersDialog_HideAllInTable, null, (a, b) => this.panel.Transactions.ExecuteTransaction(delegate () { this.SetItemsVisibility(tableGroup!, false); })));
        }

        /// <summary>
        /// Builds the move-to-group entries for a filter handle, and returns null for anything
        /// else. The entries are: no group (the table, disabled when the handle already sits at
        /// table level), one entry per table subgroup, and new group. Subgroup names are
        /// ampersand-escaped so menus show them literally. The shared handler f reads the target
        /// group from the clicked item's Tag.
        /// </summary>
        private List<ToolStripItem>? GetMoveToGroupToolStripMenuItems(FilterGroupItem? item)
        {
            var selectedFilterHandle = item as FilterHandle;
            if (item == null || selectedFilterHandle == null)
            {
                return null;
            }

            var toolStripMenuItems = new List<ToolStripItem>();

            EventHandler f = (s, eventArgs) =>
                {
                    var filterDragDropHelper = new FilterDragDropHelper(this.panel);
                    filterDragDropHelper.MoveFilterToGroup(selectedFilterHandle, (FilterGroup)((ToolStripMenuItem)s).Tag);
                };

            ToolStripMenuItem itemNoGroup = new ToolStripMenuItem();
            itemNoGroup.Text = Properties.Resources.OrganizeFiltersDialog_NoGroup;
            itemNoGroup.Tag = item.TableGroup;
            itemNoGroup.Enabled = !(item.ParentGroup is TableGroup);
            itemNoGroup.Click += f;
            toolStripMenuItems.Add(itemNoGroup);
            toolStripMenuItems.Add(new ToolStripSeparator());

            foreach (FilterSubGroup group in selectedFilterHandle.TableGroup.SubGroups)
            {
                ToolStripMenuItem itemGroup = new ToolStripMenuItem();
                itemGroup.Text = TextHelper.EscapeAmpersands(group.Name);
                itemGroup.Tag = group;
                itemGroup.Enabled = true;
                itemGroup.Click += f;
                toolStripMenuItems.Add(itemGroup);
            }

            ToolStripMenuItem itemNewGroup = new ToolStripMenuItem();
            itemNewGroup.Text = Properties.Resources.OrganizeFiltersDialog_NewGroup;
            itemNewGroup.Enabled = true;
            // Creates the subgroup and moves the handle into it within one transaction on the
            // handle's Transactions, only after the dialog returns OK.
            itemNewGroup.Click += delegate(object a, EventArgs b)
            {
                var currentRoot = selectedFilterHandle.TableGroup;
                if (currentRoot != null)
                {
                    using (NewGroupDialog newGroupDlg = new NewGroupDialog(currentRoot))
                    {
                        if (newGroupDlg.ShowDialog(this) == DialogResult.OK)
                        {
                            selectedFilterHandle.Transactions.ExecuteTransaction(delegate()
                            {
                                var group = currentRoot.AddNewSubGroup(newGroupDlg.GroupName);
                                var filterDragDropHelper = new FilterDragDropHelper(this.panel);
                                filterDragDropHelper.MoveFilterToGroup(selectedFilterHandle, group);
                            });
                        }
                    }
                }
            };
            toolStripMenuItems.Add(itemNewGroup);

            return toolStripMenuItems;
        }

        /// <summary>
        /// Opens the show/hide menu just below the button.
        /// </summary>
        private void showHideButton_Click(object sender, EventArgs e)
        {
            this.showContextMenuStrip.Show(this.showHideButton, new Point(0, this.showHideButton.Height));
        }

        /// <summary>
        /// Clearing first drops the separator added by InitializeComponent. With a selection, the
        /// group and table entries come first, and the global show all and hide all entries always
        /// follow.
        /// </summary>
        private void showContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            this.showContextMenuStrip.Items.Clear();
            var selectedTreeNode = this.groupsAndFiltersTreeView.SelectedNode;
            if (selectedTreeNode != null)
            {
                AddShowHideContextMenuItems(selectedTreeNode.Tag as FilterGroupItem, this.showContextMenuStrip);
                this.showContextMenuStrip.Items.Add(new ToolStripSeparator());
            }

            this.showContextMenuStrip.Items.Add(new ToolStripMenuItem(Properties.Resources.OrganizeFiltersDialog_ShowAll, null, this.resetAllButton_Click));
            this.showContextMenuStrip.Items.Add(new ToolStripMenuItem(Properties.Resources.OrganizeFiltersDialog_HideAll, null, this.clearAllButton_Click));
        }

        /// <summary>
        /// Opens the move menu just below the button.
        /// </summary>
        private void moveToGroupButton_Click(object sender, EventArgs e)
        {
            this.moveContextMenuStrip.Show(this.moveToGroupButton, new Point(0, this.moveToGroupButton.Height));
        }

        /// <summary>
        /// Cancels when nothing is selected. For a selection that is not a filter handle, no items
        /// are added.
        /// </summary>
        private void MoveContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            this.moveContextMenuStrip.Items.Clear();
            var selectedTreeNode = this.groupsAndFiltersTreeView.SelectedNode;
            if (selectedTreeNode == null)
            {
                e.Cancel = true;
                return;
            }

            var toolStripMenuItems = GetMoveToGroupToolStripMenuItems(selectedTreeNode.Tag as FilterGroupItem);
            if (toolStripMenuItems != null)
            {
                this.moveContextMenuStrip.Items.AddRange(toolStripMenuItems.ToArray());
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// The bold font is disposed together with the component container, only when disposing and
        /// the container exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
                this.treeViewBoldFont.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and menus, applies layout and text from the form's resources, and
        /// wires the event handlers. The search timer gets its 200 ms interval, and the tree is set
        /// to show checkboxes and use imageList. OK and Cancel only set DialogResult, since edits
        /// already reach the model as they are made.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OrganizeFiltersDialog));
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.moveTopButton = new System.Windows.Forms.Button();
            this.moveBottomButton = new System.Windows.Forms.Button();
            this.showHideButton = new System.Windows.Forms.Button();
            this.moveToGroupButton = new System.Windows.Forms.Button();
            this.showContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.moveContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.selectedContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.labelOrganize = new System.Windows.Forms.Label();
            this.sortContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ascendingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.descendingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newGroupButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.moveUpButton = new System.Windows.Forms.Button();
            this.moveDownButton = new System.Windows.Forms.Button();
            this.sortButton = new System.Windows.Forms.Button();
            this.renameButton = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.searchTextBox = new System.Windows.Forms.TextBox();
            this.searchTimer = new System.Windows.Forms.Timer(this.components);
            this.groupsAndFiltersTreeView = new TreeViewWithoutDoubleClick();
            this.helpProvider = new DxpHelpProvider();
            this.showContextMenuStrip.SuspendLayout();
            this.moveContextMenuStrip.SuspendLayout();
            this.selectedContextMenuStrip.SuspendLayout();
            this.sortContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // moveTopButton
            // 
            resources.ApplyResources(this.moveTopButton, "moveTopButton");
            this.moveTopButton.Name = "moveTopButton";
            this.helpProvider.SetShowHelp(this.moveTopButton, ((bool)(resources.GetObject("moveTopButton.ShowHelp"))));
            this.moveTopButton.UseVisualStyleBackColor = true;
            this.moveTopButton.Click += new System.EventHandler(this.moveTopButton_Click);
            // 
            // moveBottomButton
            // 
            resources.ApplyResources(this.moveBottomButton, "moveBottomButton");
            this.moveBottomButton.Name = "moveBottomButton";
            this.helpProvider.SetShowHelp(this.moveBottomButton, ((bool)(resources.GetObject("moveBottomButton.ShowHelp"))));
            this.moveBottomButton.UseVisualStyleBackColor = true;
            this.moveBottomButton.Click += new System.EventHandler(this.moveBottomButton_Click);
            // 
            // showHideButton
            // 
            resources.ApplyResources(this.showHideButton, "showHideButton");
            this.showHideButton.Image = Properties.Resources.ArrowDown;
            this.showHideButton.Name = "showHideButton";
            this.helpProvider.SetShowHelp(this.showHideButton, ((bool)(resources.GetObject("showHideButton.ShowHelp"))));
            this.showHideButton.UseVisualStyleBackColor = true;
            this.showHideButton.Click += new System.EventHandler(this.showHideButton_Click);
            // 
            // moveToGroupButton
            // 
            resources.ApplyResources(this.moveToGroupButton, "moveToGroupButton");
            this.moveToGroupButton.Image = Properties.Resources.ArrowDown;
            this.moveToGroupButton.Name = "moveToGroupButton";
            this.helpProvider.SetShowHelp(this.moveToGroupButton, ((bool)(resources.GetObject("moveToGroupButton.ShowHelp"))));
            this.moveToGroupButton.UseVisualStyleBackColor = true;
            this.moveToGroupButton.Click += new System.EventHandler(this.moveToGroupButton_Click);
            // 
            // showContextMenuStrip
            // 
            this.showContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator2});
            this.showContextMenuStrip.Name = "selectedContextMenuStrip";
            this.helpProvider.SetShowHelp(this.showContextMenuStrip, ((bool)(resources.GetObject("showContextMenuStrip.ShowHelp"))));
            resources.ApplyResources(this.showContextMenuStrip, "showContextMenuStrip");
            this.showContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.showContextMenuStrip_Opening);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // moveContextMenuStrip
            // 
            this.moveContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator3});
            this.moveContextMenuStrip.Name = "selectedContextMenuStrip";
            this.helpProvider.SetShowHelp(this.moveContextMenuStrip, ((bool)(resources.GetObject("moveContextMenuStrip.ShowHelp"))));
            resources.ApplyResources(this.moveContextMenuStrip, "moveContextMenuStrip");
            this.moveContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.MoveContextMenuStrip_Opening);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.imageList, "imageList");
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // selectedContextMenuStrip
            // 
            this.selectedContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1});
            this.selectedContextMenuStrip.Name = "selectedContextMenuStrip";
            this.helpProvider.SetShowHelp(this.selectedContextMenuStrip, ((bool)(resources.GetObject("selectedContextMenuStrip.ShowHelp"))));
            resources.ApplyResources(this.selectedContextMenuStrip, "selectedContextMenuStrip");
            this.selectedContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.selectedContextMenuStrip_Opening);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // labelOrganize
            // 
            resources.ApplyResources(this.labelOrganize, "labelOrganize");
            this.labelOrganize.Name = "labelOrganize";
            this.helpProvider.SetShowHelp(this.labelOrganize, ((bool)(resources.GetObject("labelOrganize.ShowHelp"))));
            // 
            // sortContextMenuStrip
            // 
            this.sortContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ascendingToolStripMenuItem,
            this.descendingToolStripMenuItem});
            this.sortContextMenuStrip.Name = "sortContextMenuStrip";
            this.helpProvider.SetShowHelp(this.sortContextMenuStrip, ((bool)(resources.GetObject("sortContextMenuStrip.ShowHelp"))));
            resources.ApplyResources(this.sortContextMenuStrip, "sortContextMenuStrip");
            // 
            // ascendingToolStripMenuItem
            // 
            this.ascendingToolStripMenuItem.Name = "ascendingToolStripMenuItem";
            resources.ApplyResources(this.ascendingToolStripMenuItem, "ascendingToolStripMenuItem");
            this.ascendingToolStripMenuItem.Click += new System.EventHandler(this.ascendingToolStripMenuItem_Click);
            // 
            // descendingToolStripMenuItem
            // 
            this.descendingToolStripMenuItem.Name = "descendingToolStripMenuItem";
            resources.ApplyResources(this.descendingToolStripMenuItem, "descendingToolStripMenuItem");
            this.descendingToolStripMenuItem.Click += new System.EventHandler(this.descendingToolStripMenuItem_Click);
            // 
            // newGroupButton
            // 
            resources.ApplyResources(this.newGroupButton, "newGroupButton");
            this.newGroupButton.Name = "newGroupButton";
            this.helpProvider.SetShowHelp(this.newGroupButton, ((bool)(resources.GetObject("newGroupButton.ShowHelp"))));
            this.newGroupButton.UseVisualStyleBackColor = true;
            this.newGroupButton.Click += new System.EventHandler(this.newGroupButton_Click);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Name = "deleteButton";
            this.helpProvider.SetShowHelp(this.deleteButton, ((bool)(resources.GetObject("deleteButton.ShowHelp"))));
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // moveUpButton
            // 
            resources.ApplyResources(this.moveUpButton, "moveUpButton");
            this.moveUpButton.Name = "moveUpButton";
            this.helpProvider.SetShowHelp(this.moveUpButton, ((bool)(resources.GetObject("moveUpButton.ShowHelp"))));
            this.moveUpButton.UseVisualStyleBackColor = true;
            this.moveUpButton.Click += new System.EventHandler(this.moveUpButton_Click);
            // 
            // moveDownButton
            // 
            resources.ApplyResources(this.moveDownButton, "moveDownButton");
            this.moveDownButton.Name = "moveDownButton";
            this.helpProvider.SetShowHelp(this.moveDownButton, ((bool)(resources.GetObject("moveDownButton.ShowHelp"))));
            this.moveDownButton.UseVisualStyleBackColor = true;
            this.moveDownButton.Click += new System.EventHandler(this.moveDownButton_Click);
            // 
            // sortButton
            // 
            resources.ApplyResources(this.sortButton, "sortButton");
            this.sortButton.Image = Properties.Resources.ArrowDown;
            this.sortButton.Name = "sortButton";
            this.helpProvider.SetShowHelp(this.sortButton, ((bool)(resources.GetObject("sortButton.ShowHelp"))));
            this.sortButton.UseVisualStyleBackColor = true;
            this.sortButton.Click += new System.EventHandler(this.sortButton_Click);
            // 
            // renameButton
            // 
            resources.ApplyResources(this.renameButton, "renameButton");
            this.renameButton.Name = "renameButton";
            this.helpProvider.SetShowHelp(this.renameButton, ((bool)(resources.GetObject("renameButton.ShowHelp"))));
            this.renameButton.UseVisualStyleBackColor = true;
            this.renameButton.Click += new System.EventHandler(this.renameButton_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // searchTextBox
            // 
            resources.ApplyResources(this.searchTextBox, "searchTextBox");
            this.searchTextBox.Name = "searchTextBox";
            this.helpProvider.SetShowHelp(this.searchTextBox, ((bool)(resources.GetObject("searchTextBox.ShowHelp"))));
            this.searchTextBox.TextChanged += new System.EventHandler(this.searchTextBox_TextChanged);
            this.searchTextBox.Enter += new System.EventHandler(this.searchTextBox_Enter);
            this.searchTextBox.Leave += new System.EventHandler(this.searchTextBox_Leave);
            // 
            // searchTimer
            // 
            this.searchTimer.Interval = 200;
            this.searchTimer.Tick += new System.EventHandler(this.searchTimer_Tick);
            // 
            // groupsAndFiltersTreeView
            // 
            resources.ApplyResources(this.groupsAndFiltersTreeView, "groupsAndFiltersTreeView");
            this.groupsAndFiltersTreeView.CheckBoxes = true;
            this.groupsAndFiltersTreeView.HideSelection = false;
            this.groupsAndFiltersTreeView.ImageList = this.imageList;
            this.groupsAndFiltersTreeView.Name = "groupsAndFiltersTreeView";
            this.helpProvider.SetShowHelp(this.groupsAndFiltersTreeView, ((bool)(resources.GetObject("groupsAndFiltersTreeView.ShowHelp"))));
            this.groupsAndFiltersTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.groupsAndFiltersTreeView_AfterCheck);
            this.groupsAndFiltersTreeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.groupsAndFiltersTreeView_BeforeExpand);
            this.groupsAndFiltersTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.groupsAndFiltersTreeView_AfterSelect);
            this.groupsAndFiltersTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.groupsAndFiltersTreeView_MouseUp);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // OrganizeFiltersDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.moveToGroupButton);
            this.Controls.Add(this.showHideButton);
            this.Controls.Add(this.searchTextBox);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.moveTopButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.sortButton);
            this.Controls.Add(this.moveBottomButton);
            this.Controls.Add(this.moveDownButton);
            this.Controls.Add(this.labelOrganize);
            this.Controls.Add(this.newGroupButton);
            this.Controls.Add(this.moveUpButton);
            this.Controls.Add(this.renameButton);
            this.Controls.Add(this.groupsAndFiltersTreeView);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OrganizeFiltersDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.OrganizeFiltersDialog_Load);
            this.showContextMenuStrip.ResumeLayout(false);
            this.moveContextMenuStrip.ResumeLayout(false);
            this.selectedContextMenuStrip.ResumeLayout(false);
            this.sortContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

    }
}
