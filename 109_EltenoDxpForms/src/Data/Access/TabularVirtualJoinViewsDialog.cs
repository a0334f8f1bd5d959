/*
 * Drives a Windows Forms dialog for editing the virtual join views held by a
 * VirtualJoinViewsModel. It shows three panes: a source tree of tables and the relations leading
 * out of them, a tree of join views with their joinable related tables, and a checkable, renamable
 * list of the selected node's columns. Edits write straight into model.ModellingBuilder (relation
 * builders, custom queries, join view builders, table selection, adapter schema), then
 * UpdateExtendedSchema rebuilds the cached extendedSchema and the refresh methods rebuild the
 * trees from it, so the order is schema, source tree, virtual tree, button states, columns. Node
 * Tags hold the private tag classes at the end, which link each UI node back to a table, a
 * relation name or a view builder. Slow adapter calls run under a progress operation and stop on
 * cancel, and OK keeps the dialog open by resetting DialogResult whenever a validation step
 * refuses.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Forms.Data.Access
{
    /// <summary>
    /// Dialog that edits a VirtualJoinViews on a tabular data source model.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class TabularVirtualJoinViewsDialog : SnapshotableForm
    {
        /// <summary>
        /// Indexes into the image list built in the parameterless constructor; they must match the
        /// order in which the six images are added there.
        /// </summary>
        private const int TableIconIndex = 0;
        private const int CustomQueryIconIndex = 1;
        private const int TableRelatedIconIndex = 2;
        private const int CustomQueryRelatedIconIndex = 3;
        private const int CustomQueryGroupIconIndex = 4;
        private const int GroupIconIndex = 5;

        /// <summary>
        /// The model being edited; handlers mutate model.ModellingBuilder in place and reach
        /// adapter capabilities, credentials and the execution context through it.
        /// </summary>
        private readonly VirtualJoinViewsModel model;
        /// <summary>
        /// Adapter capabilities combined with empty connection capabilities; handed to the custom
        /// query and prompting dialogs, while the button updates read the adapter's Capabilities
        /// directly.
        /// </summary>
        private readonly ConsolidatedAdapterCapabilities capabilities;
        /// <summary>
        /// The virtual tree's own font as set by the designer; it is not created here, so Dispose
        /// does not dispose it.
        /// </summary>
        private readonly Font regularFont;
        /// <summary>
        /// Root view nodes get bold through the tree's Font, while related-table child nodes
        /// override it with regularFont through NodeFont.
        /// </summary>
        private readonly Font boldFont;
        /// <summary>
        /// Marks related-table nodes whose relation is missing from the extended schema or no
        /// longer leads from the expected parent table.
        /// </summary>
        private readonly Font italicFont;
        /// <summary>
        /// Red text for view nodes whose base table is missing and for stale relation nodes.
        /// </summary>
        private readonly Color missingColor;
        /// <summary>
        /// Read once in the constructor; the license is not checked again while the dialog is open.
        /// </summary>
        private readonly bool hasLicenseForCustomQueries;
        /// <summary>
        /// The real search filter, where empty means no filtering. It is kept apart from the text
        /// box because the box shows a gray placeholder when the filter is empty.
        /// </summary>
        private string sourceTableFilter = string.Empty;
        /// <summary>
        /// Cached result of model.BuildExtendedSchema(). It must be refreshed through
        /// UpdateExtendedSchema after any change to relations, custom queries or the adapter
        /// schema, because the trees, tooltips, repair checks and column lists all read this copy.
        /// </summary>
        private DataSchema extendedSchema;
        /// <summary>
        /// Reentrancy guard. Setting Checked inside the AfterCheck handler raises AfterCheck again,
        /// and this flag makes those nested calls return at once.
        /// </summary>
        private bool isUpdatingCheckboxes;

        /// <summary>
        /// Chains to the designer constructor first so that the controls exist before their Enabled
        /// states are set below.
        /// </summary>
        public TabularVirtualJoinViewsDialog(VirtualJoinViewsModel model)
            : this()
        {
            this.model = model;

            // Connection capabilities are not available here, so empty ones are combined with the
            // adapter's.
            capabilities = new ConsolidatedAdapterCapabilities(this.model.DataSource.DataSourceLink.DataAdapter.Capabilities, DataAdapterConnectionCapabilities.Empty);
            promptToolStrip.Renderer = new DialogToolStripRenderer();

            var supportsCustomRelations = capabilities.SupportsCustomRelations;
            var supportsCustomQueries = capabilities.SupportsCustomQueries;
            // Creating a custom query needs both adapter support and the license, while the edit
            // items only check the license here; UpdateSourceTableButtons narrows them later for
            // each selection.
            hasLicenseForCustomQueries = HasCustomQueryLicense();

            CustomQueryToolStripDropDownButton.Enabled = supportsCustomQueries && hasLicenseForCustomQueries;
            NewCustomQueryToolStripMenuItem.Enabled = supportsCustomQueries && hasLicenseForCustomQueries;
            EditCustomQueryContextToolStripMenuItem.Enabled = hasLicenseForCustomQueries;
            EditCustomQueryToolStripMenuItem.Enabled = hasLicenseForCustomQueries;
            RelationsToolStripDropDownButton.Enabled = supportsCustomRelations;
        }

        /// <summary>
        /// Builds the controls, the bold and italic fonts and the source tree's image list; the
        /// public constructor runs this first.
        /// </summary>
        private TabularVirtualJoinViewsDialog()
        {
            InitializeComponent();

            regularFont = virtualTablesTreeView.Font;
            boldFont = new Font(regularFont, FontStyle.Bold);
            italicFont = new Font(regularFont, FontStyle.Italic);
            missingColor = Color.Red;

            // The root nodes of the virtual tables tree view should always be displayed using a bold font and an explicit expand/collapse-behavior
            virtualTablesTreeView.Font = boldFont;
            // Nested related-table nodes never show a glyph; together with TreeViewBeforeCollapse
            // and TreeViewAfterExpand they stay expanded under their root.
            virtualTablesTreeView.ShouldNodeBeExpandable = n => n.Parent == null;

            // Owned by components so it is disposed with the form. The add order fixes the icon
            // constants: table 0, custom query 1, related table 2, related custom query 3, custom
            // query group 4, group 5.
            var imageList = new ImageList(components);
            imageList.Images.Add(Properties.Resources.VirtualJoinViewTable);
            imageList.Images.Add(Properties.Resources.VirtualJoinViewCustomQuery);
            imageList.Images.Add(Properties.Resources.VirtualJoinViewTableRelated);
            imageList.Images.Add(Properties.Resources.VirtualJoinViewCustomQueryRelated);
            imageList.Images.Add(Properties.Resources.VirtualJoinViewFolder);
            imageList.Images.Add(Properties.Resources.VirtualJoinViewGroup);

            sourceTablesTreeView.ImageList = imageList;
            sourceTablesTreeView.ShowIcons = true;
            // Group nodes and top-level tables (at the root or directly inside a group) can
            // expand; tables reached through a relation cannot.
            sourceTablesTreeView.ShouldNodeBeExpandable = node => node.Parent == null || node.Parent.Tag is SourceGroupTag;
        }

        /// <summary>
        /// Disposes only the two fonts created in the constructor, because regularFont belongs to
        /// the tree view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
                boldFont.Dispose();
                italicFont.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one checkable row for a view column. The tag records the builder, the column's
        /// relation path and the column's name at its origin, which are the keys the builder uses
        /// for visibility and renames.
        /// </summary>
        private static ListViewItem CreateColumnListItem(VirtualTableTag tableTag, MutableDataColumnSchema column)
        {
            string externalName;
            // A column renamed in the view keeps its source column name in this attribute; without
            // the attribute, the view name is the source name.
            if (!column.Attributes.TryGetValue("VirtualJoinView.OriginColumn", out externalName))
            {
                externalName = column.Name;
            }

            var checkedFlag = tableTag.VirtualJoinViewBuilder.IsColumnVisible(column);
            var columnData = new VirtualColumnTag(tableTag.VirtualJoinViewBuilder, column.RelationPath, externalName);

            string tooltip;
            // Columns reached through relations get the dimension tooltip with their path joined
            // by '/', so relations R1 then R2 show as R1/R2. Base-table columns get the fact
            // tooltip.
            if (column.RelationPath.Any())
            {
                tooltip = Localization.Format(Properties.Resources.VjvEditorDimensionTableColumnTooltip, column.DisplayName, externalName, column.ValueType, string.Join("/", column.RelationPath));
            }
            else
            {
                tooltip = Localization.Format(Properties.Resources.VjvEditorFactTableColumnTooltip, column.DisplayName, externalName, column.ValueType);
            }
            return new ListViewItem
            {
                Text = column.DisplayName,
                Checked = checkedFlag,
                Tag = columnData,
                ToolTipText = tooltip
            };
        }

        /// <summary>
        /// True for a source table node at the root or directly inside a group, meaning a table not
        /// reached through a relation. A null node yields false.
        /// </summary>
        private static bool IsTopLevelTable(TreeNode node)
        {
            return node != null && node.Tag is SourceTableTag && (node.Parent == null || node.Parent.Tag is SourceGroupTag);
        }

        /// <summary>
        /// All custom queries share one localized group name; other tables use their schema Group,
        /// which may be empty.
        /// </summary>
        private static string GetGroupName(DataTableSchema table)
        {
            return table.IsCustomQuery ? Properties.Resources.EditVirtualJoinViewsDialog_CustomQueryGroup : table.Group;
        }

        /// <summary>
        /// Sort key for groups: custom queries 0, ungrouped tables 1, grouped tables 2. Custom
        /// queries therefore list first and named groups last.
        /// </summary>
        private static int GetGroupPosition(DataTableSchema table)
        {
            if (table.IsCustomQuery)
                return 0;
            if (string.IsNullOrEmpty(table.Group))
                return 1;
            return 2;
        }

        /// <summary>
        /// Records the expanded flag by node Name for root nodes and for the direct children of
        /// group nodes. Node names are built from table and relation names, so they match again
        /// after the tree is rebuilt. SortedDictionary.Add throws if two recorded nodes share a
        /// Name.
        /// </summary>
        private static IDictionary<string, bool> GetNodeStates(TreeNodeCollection nodes)
        {
            var nodeStates = new SortedDictionary<string, bool>();
            foreach (TreeNode node in nodes)
            {
                nodeStates.Add(node.Name, node.IsExpanded);

                if (node.Tag is SourceGroupTag)
                {
                    foreach (var child in node.Nodes)
                    {
                        nodeStates.Add(((TreeNode)child).Name, ((TreeNode)child).IsExpanded);
                    }
                }
            }
            return nodeStates;
        }

        /// <summary>
        /// Loads the adapter schema first; if that fails, the dialog closes as canceled before any
        /// list is built.
        /// </summary>
        private void AddVirtualJoinViewsDialogLoad(object sender, EventArgs e)
        {
            if (!DataAdapterUtilities.LoadSourceSchema(this, model))
            {
                DialogResult = DialogResult.Cancel;
                return;
            }
            // The schema is rebuilt before either tree, because both refresh methods read
            // extendedSchema.
            UpdateExtendedSchema();
            RefreshSourceTablesList();
            RefreshVirtualTablesList();

            // Called without tables only to find out whether the adapter offers its own table
            // selection; a null view model hides the fetch button.
            var result = model.DataSource.DataSourceLink.CreateCustomTableSelectionViewModel(model.ExecutionContext, model.TransientCredentials, null, null);
            if (result is null)
            {
                FetchTablesButton.Visible = false;
            }

            // Wraps the existing custom queries in a schema so their prompt definitions are
            // loaded; passing true closes the dialog if that load is canceled or fails.
            var newTables = new MutableDataSchema();
            foreach (var customQuery in model.ModellingBuilder.CustomQueries)
            {
                newTables.Tables.Add(customQuery.AsMutable());
            }
            UpdatePromptDefinitions(newTables.AsImmutable(), true);

            // Selecting a node raises AfterSelect, which already updates buttons and columns, so
            // the explicit update runs only when nothing is preselected.
            if (model.SelectedView.HasValue)
            {
                SelectVirtualTableById(model.SelectedView.Value);
            }
            else
            {
                UpdateButtonStates();
            }

            // Shows the gray placeholder in the empty search box.
            SearchTextBoxLeave(null, null);
        }

        private void SourceTablesTreeViewSelectedNodeChanged(object sender, TreeViewEventArgs e)
        {
            UpdateButtonStates();
        }

        /// <summary>
        /// Starts a new relation with the selected source table preset as its primary key table. On
        /// OK the builder joins the model, every view is rebuilt, and the new relation's node is
        /// selected through a one-step path made of its name.
        /// </summary>
        private void NewRelationButtonClick(object sender, EventArgs e)
        {
            var builder = new DataAccessRelationBuilder();
            if (sourceTablesTreeView.SelectedNode != null && sourceTablesTreeView.SelectedNode.Tag is SourceTableTag)
            {
                builder.PrimaryKeyTableName = ((SourceTableTag)sourceTablesTreeView.SelectedNode.Tag).Table.Name;
            }
            // Names already used by relations in the extended schema, passed to the relation
            // dialog.
            var existingRelationsNames = extendedSchema.Relations.Select(r => r.Name);

            var joinTypes = new HashSet<DataRelationJoinType>(model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportedJoinTypes);
            // If the builder's default join type is unsupported, one of the supported types is
            // chosen instead; with no supported types it falls back to LeftOuter.
            if (!joinTypes.Contains(builder.JoinType))
            {
                builder.JoinType = joinTypes.Any() ? joinTypes.First() : DataRelationJoinType.LeftOuter;
            }

            using (var dialog = new TabularVirtualJoinViewsRelationDialog(model.BuildExtendedSchema(), builder, true, existingRelationsNames, joinTypes))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    model.ModellingBuilder.RelationBuilders.Add(builder);
                    UpdateExtendedSchema();
                    RefreshSourceTablesList();
                    RefreshVirtualTablesList();
                    UpdateButtonStates();
                    UpdateColumnsList();
                    SelectSourceTableByRelationPath(builder.Name);
                }
            }
        }

        /// <summary>
        /// Edits a copy of the selected relation's builder, so Cancel leaves the model untouched.
        /// On OK the old builder is swapped out for the copy and the views are rebuilt.
        /// </summary>
        private void EditRelationButtonClick(object sender, EventArgs e)
        {
            var selectedTag = (SourceTableTag)sourceTablesTreeView.SelectedNode.Tag;
            var modellingBuilder = model.ModellingBuilder;

            var relationBuilder = modellingBuilder.RelationBuilders.Single(b => b.Name == selectedTag.RelationName);
            var newRelationBuilder = new DataAccessRelationBuilder(relationBuilder);
            // The relation's own name is left out so the dialog accepts keeping it.
            var existingRelationsNames = extendedSchema.Relations.Where(r => r.Name != selectedTag.RelationName).Select(r => r.Name);

            var joinTypes = new HashSet<DataRelationJoinType>(model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportedJoinTypes);
            using (var dialog = new TabularVirtualJoinViewsRelationDialog(model.BuildExtendedSchema(), newRelationBuilder, false, existingRelationsNames, joinTypes))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The path is read before the trees are rebuilt and the selected node is
                    // replaced.
                    var relationPath = GetSelectedSourceTableRelationPath();
                    modellingBuilder.RelationBuilders.Remove(relationBuilder);
                    modellingBuilder.RelationBuilders.Add(newRelationBuilder);
                    UpdateExtendedSchema();
                    RefreshSourceTablesList();
                    RefreshVirtualTablesList();
                    UpdateButtonStates();
                    UpdateColumnsList();
                    // With the same foreign key table, the relation's node should sit where it
                    // was, so the old path is reselected. Otherwise the node is looked up by the
                    // new relation name as a child of a top-level table.
                    if (newRelationBuilder.ForeignKeyTableName == relationBuilder.ForeignKeyTableName)
                    {
                        SelectSourceTableByRelationPath(relationPath);
                    }
                    else
                    {
                        SelectSourceTableByRelationPath(newRelationBuilder.Name);
                    }
                }
            }
        }

        /// <summary>
        /// After confirmation, deletes the selected relation through the model, rebuilds
        /// everything, and then selects the nearest surviving node.
        /// </summary>
        private void DeleteRelationButtonClick(object sender, EventArgs e)
        {
            if (MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Properties.Resources.ConfirmDeleteRelation) != DialogResult.Yes)
                return;

            // The parent's table name is read before the delete, because the rebuild discards
            // these nodes.
            var parentTableName = ((SourceTableTag)sourceTablesTreeView.SelectedNode.Parent.Tag).Table.Name;
            string[] relationPath = GetSelectedSourceTableRelationPath();

            var selectedTag = (SourceTableTag)sourceTablesTreeView.SelectedNode.Tag;
            model.DeleteRelationByName(selectedTag.RelationName);
            UpdateExtendedSchema();

            RefreshSourceTablesList();
            RefreshVirtualTablesList();
            UpdateButtonStates();
            UpdateColumnsList();

            // Deleting the node at path [R1, R2] reselects [R1]; deleting [R1] selects and expands
            // the top-level table that held it.
            if (relationPath.Length > 1)
            { 
                SelectSourceTableByRelationPath(relationPath.Take(relationPath.Length - 1).ToArray());
            }
            else
            {
                sourceTablesTreeView.SelectedNode = EnumerateTopLevelSourceTableNodes().Single(n => ((SourceTableTag)n.Tag).Table.Name == parentTableName);
                sourceTablesTreeView.SelectedNode.Expand();
            }
        }

        /// <summary>
        /// A table node adds one view, and a group node adds one view for each table in the group.
        /// </summary>
        private void AddTablesButtonClick(object sender, EventArgs e)
        {
            var tableTag = sourceTablesTreeView.SelectedNode.Tag as SourceTableTag;
            var groupTag = sourceTablesTreeView.SelectedNode.Tag as SourceGroupTag;
            if (tableTag is not null)
            {
                AddTableToVirtualTables(tableTag.Table);
            }
            else if (groupTag is not null)
            {
                AddTablesToVirtualTables(groupTag.Tables);
            }
        }

        /// <summary>
        /// Builds the selected view from its builder against the extended schema and shows a
        /// preview of its data.
        /// </summary>
        private void PreviewClick(object sender, EventArgs e)
        {
            var tableTag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
            var joinViewBuilder = tableTag.VirtualJoinViewBuilder;

            var table = joinViewBuilder.Build().CreateSchema(extendedSchema, true, false);
            using (var dialog = new PreviewDialog(model.GetPreviewCalculator(table, false), model.ExecutionContext.ServiceProvider))
            {
                dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// Removes the builder from the model and its node from the tree directly, without
        /// rebuilding the tree. The remove controls only act on removable root nodes.
        /// </summary>
        private void RemoveTableClick(object sender, EventArgs e)
        {
            var tableTag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;

            model.ModellingBuilder.VirtualJoinViewBuilders.Remove(tableTag.VirtualJoinViewBuilder);
            virtualTablesTreeView.Nodes.Remove(virtualTablesTreeView.SelectedNode);
            UpdateButtonStates();
            UpdateColumnsList();
        }

        /// <summary>
        /// F2 starts renaming the single selected column, but only when the view is editable.
        /// </summary>
        private void ColumnsListViewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F2 && columnsListView.SelectedItems.Count == 1)
            {
                if (IsCurrentTableEditable())
                    columnsListView.SelectedItems[0].BeginEdit();
            }
        }

        /// <summary>
        /// Every node in the virtual tree is built as a CustomizedTreeNode. A null selection casts
        /// to null, and TableCanBeEdited treats it as not editable.
        /// </summary>
        private bool IsCurrentTableEditable()
        {
            var node = (CustomizedTreeNode)virtualTablesTreeView.SelectedNode;
            return TableCanBeEdited(node);
        }

        private void VirtualTablesTreeViewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F2 && IsCurrentTableEditable())
            {
                virtualTablesTreeView.SelectedNode.BeginEdit();
            }
        }

        /// <summary>
        /// Only root nodes (view names) can be renamed, and only when removable; related-table
        /// labels are fixed.
        /// </summary>
        private void VirtualTablesTreeViewBeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Node.Level > 0 || !TableCanBeRemoved(e.Node))
            {
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// A null label means the edit was aborted, and an unchanged label needs no work. Empty or
        /// duplicate names are rejected, and CancelEdit reverts the label.
        /// </summary>
        private void VirtualTablesTreeViewAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            var oldText = e.Node.Text;
            var newText = e.Label;

            if (newText == null || newText == oldText)
            {
                return;
            }

            var names = model.ModellingBuilder.VirtualJoinViewBuilders.Select(vb => vb.Name);
            if (string.IsNullOrWhiteSpace(newText))
            {
                MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.VirtualJoinViewNameIsRequired);
                e.CancelEdit = true;
                return;
            }
            // The comparison is case-sensitive, so names that differ only in case, such as Sales
            // and sales, are both accepted.
            if (names.Contains(newText))
            {
                MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.VirtualJoinViewNameMustBeUnique);
                e.CancelEdit = true;
                return;
            }

            // The tooltip is rebuilt because it contains the view's name.
            var tableTag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
            tableTag.VirtualJoinViewBuilder.Name = e.Label;
            UpdateVirtualTableTooltip(virtualTablesTreeView.SelectedNode);
            UpdateButtonStates();
            UpdateColumnsList();
        }

        private void VirtualTablesTreeViewSelectedNodeChanged(object sender, TreeViewEventArgs e)
        {
            UpdateButtonStates();
            UpdateColumnsList();
        }

        private void HelpButtonClick(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// This function handles the tri state behavior of the virtual tables tree view: when a checkbox is checked all parent, child and individual checkboxes are checked
        /// and when a checkbox is unchecked all children and individual checkboxes are unchecked.
        /// </summary>
        private void VirtualTablesTreeViewAfterCheck(object sender, TreeViewEventArgs e)
        {
            // Ignores the AfterCheck events raised by this handler's own Checked assignments.
            if (isUpdatingCheckboxes)
                return;

            virtualTablesTreeView.BeginUpdate();
            isUpdatingCheckboxes = true;

            if (e.Node.Checked)
            {
                // Walks upward but stops before level 0 and at the first parent that is already
                // checked; each newly checked ancestor adds its paths to the builder. Checking C
                // in root>A>B>C checks B and A but never touches the root.
                for (var node = e.Node.Parent; node != null && node.Level > 0 && !node.Checked; node = node.Parent)
                {
                    var parentVirtualTableTag = (VirtualTableTag)node.Tag;
                    foreach (var path in parentVirtualTableTag.RelationPaths)
                    {
                        parentVirtualTableTag.VirtualJoinViewBuilder.AddRelationPath(path.AsMutable());
                    }
                    node.Checked = true;
                }
            }

            // Iterative depth-first walk over the node and its subtree. Checked nodes add their
            // paths to the builder; unchecked nodes remove every builder path equal to one of the
            // tag's immutable paths.
            var nodeStack = new Stack<TreeNode>();
            nodeStack.Push(e.Node);
            while (nodeStack.Any())
            {
                var node = nodeStack.Pop();
                var virtualTableTag = (VirtualTableTag)node.Tag;
                if (e.Node.Checked)
                {
                    node.Checked = true;
              
                    foreach (var path in virtualTableTag.RelationPaths)
                    {
                        virtualTableTag.VirtualJoinViewBuilder.AddRelationPath(path.AsMutable());
                    }
                }
                else
                {
                    node.Checked = false;
                    virtualTableTag.VirtualJoinViewBuilder.RemoveAllRelationPaths(p => virtualTableTag.RelationPaths.Contains(p.AsImmutable()));
                }

                foreach (TreeNode childNode in node.Nodes)
                {
                    nodeStack.Push(childNode);
                }
            }

            isUpdatingCheckboxes = false;
            virtualTablesTreeView.EndUpdate();

            // The columns are reread because the builder's relation paths changed.
            UpdateColumnsList();
        }

        /// <summary>
        /// A right-button double-click is ignored. A group toggles open or closed, and any table,
        /// top-level or related, is added as a new view.
        /// </summary>
        private void SourceTablesTreeViewNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                return;

            if (e.Node.Tag is SourceGroupTag)
            {
                e.Node.Toggle();
                return;
            }

            var tableData = e.Node.Tag as SourceTableTag;
            if (tableData is not null)
            {
                AddTableToVirtualTables(tableData.Table);
            }
        }

        /// <summary>
        /// On focus, the placeholder is replaced by the real filter text in the normal color.
        /// </summary>
        private void SearchTextBoxEnter(object sender, EventArgs e)
        {
            sourceTablesSearchTextBox.Text = sourceTableFilter;
            sourceTablesSearchTextBox.ForeColor = SystemColors.ControlText;
        }

        /// <summary>
        /// The placeholder appears only when the filter is empty; leaving the box with text keeps
        /// that text.
        /// </summary>
        private void SearchTextBoxLeave(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(sourceTableFilter))
            {
                sourceTablesSearchTextBox.ForeColor = SystemColors.GrayText;
                sourceTablesSearchTextBox.Text = Properties.Resources.SearchBoxPlaceholder;
            }
        }

        /// <summary>
        /// Gray text marks the placeholder, so text changes made while it is shown do not count as
        /// a search. The tree is rebuilt without the old expand states, which leaves only group
        /// nodes expanded.
        /// </summary>
        private void SearchTextBoxTextChanged(object sender, EventArgs e)
        {
            if (sourceTablesSearchTextBox.ForeColor != SystemColors.GrayText)
            {
                sourceTableFilter = sourceTablesSearchTextBox.Text;
                RefreshSourceTablesList(null, false);
                UpdateButtonStates();
            }
        }

        /// <summary>
        /// Lists the adapter's tables, lets the user pick a selection in the adapter's own dialog,
        /// then fetches that selection's schema and stores it in the modelling builder. A null
        /// table list or schema means cancel or an error already shown, and the handler stops
        /// there.
        /// </summary>
        private void OnFetchTablesButtonClick(object sender, EventArgs e)
        {
            var tables = ListTablesWithProgress();
            if (tables is null)
                return;

            var viewModel = model.DataSource.DataSourceLink.CreateCustomTableSelectionViewModel(model.ExecutionContext, model.TransientCredentials, tables, model.ModellingBuilder.TableSelection);
            var viewRegistry = model.ExecutionContext.GetService<ViewRegistry>();
            // CreateAdapterDialog may return null, in which case no dialog is shown.
            using (var form = DataAdapterUtilities.CreateAdapterDialog(this, viewRegistry, viewModel))
            {
                if (form != null && form.ShowDialog(this) == DialogResult.OK)
                {
                    model.ModellingBuilder.TableSelection = viewModel.SelectedTables;
                    var schema = DataAdapterUtilities.GetSchemaWithProgress(this, model.ExecutionContext, model.DataSource, model.TransientCredentials, viewModel.SelectedTables);
                    if (schema is null)
                        return;
                    model.ModellingBuilder.AdapterDataSchema = schema.AsMutable();
                    UpdateExtendedSchema();
                    RefreshSourceTablesList(null, false);
                    RefreshVirtualTablesList();
                    UpdateButtonStates();
                }
            }
        }

        /// <summary>
        /// Column renames are blocked for read-only views.
        /// </summary>
        private void ColumnsListViewBeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (!IsCurrentTableEditable())
            {
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// Rejects empty names and names already in the list, then renames through the builder
        /// using the column's relation path and origin name, and rebuilds the list.
        /// </summary>
        private void ColumnsListViewAfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            var newText = e.Label;
            var oldText = columnsListView.Items[e.Item].Text;
            if (newText == null || newText == oldText)
            {
                return;
            }

            // The duplicate check covers only the listed columns, meaning the selected node and
            // its descendants, and is case-sensitive.
            var columnNames = columnsListView.Items.Cast<ListViewItem>().Select(item => item.Text);
            if (string.IsNullOrWhiteSpace(newText))
            {
                MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.ColumnNameIsRequired);
                e.CancelEdit = true;
                return;
            }
            if (columnNames.Contains(newText))
            {
                MessageBoxUtilities.ShowLocalizedError(this, Properties.Resources.VirtualJoinViewColumnRenameDuplicateName, newText);
                e.CancelEdit = true;
                return;
            }

            // Index of the item at the top edge, kept so the scroll position can be restored after
            // the list is rebuilt.
            var scrollTop = columnsListView.GetItemAt(0, 0).Index;
            var tableData = (VirtualColumnTag)columnsListView.Items[e.Item].Tag;

            tableData.VirtualJoinViewBuilder.RenameColumn(tableData.RelationPath, tableData.ExternalName, e.Label);

            // The rebuild replaces every item, and the item at the same index is then selected and
            // focused.
            UpdateColumnsList();

            columnsListView.Items[e.Item].Selected = true;
            columnsListView.Items[e.Item].Focused = true;
            // Scrolling to the last item and then back to the saved one leaves the saved item at
            // the top, because EnsureVisible scrolls back only as far as needed.
            columnsListView.EnsureVisible(columnsListView.Items.Count - 1);
            columnsListView.EnsureVisible(scrollTop);
        }

        /// <summary>
        /// For an editable view, the checkbox sets column visibility in the builder. For a
        /// read-only view, the check reverts to the builder's value, and the nested ItemChecked
        /// raised by that assignment finds the same value.
        /// </summary>
        private void ColumnsListViewItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (IsCurrentTableEditable())
            {
                var tableData = (VirtualColumnTag)e.Item.Tag;
                tableData.VirtualJoinViewBuilder.SetColumnVisible(tableData.RelationPath, tableData.ExternalName, e.Item.Checked);
            }
            else
            {
                var tableData = (VirtualColumnTag)e.Item.Tag;
                e.Item.Checked = tableData.VirtualJoinViewBuilder.IsColumnVisible(tableData.RelationPath, tableData.ExternalName);
            }
        }

        /// <summary>
        /// The context menu opens on right click only when a root view node is selected.
        /// </summary>
        private void VirtualTablesTreeViewNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            var selectedNode = virtualTablesTreeView.SelectedNode;
            if (e.Button == MouseButtons.Right && selectedNode != null && selectedNode.Level == 0)
            {
                VirtualTablesContextMenu.Show(virtualTablesTreeView, e.Location);
            }
        }

        /// <summary>
        /// The Apps key opens the same menu, placed 8 pixels right of and below the node's top-left
        /// corner.
        /// </summary>
        private void VirtualTablesTreeViewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Apps && virtualTablesTreeView.SelectedNode != null && virtualTablesTreeView.SelectedNode.Level == 0)
            {
                var location = virtualTablesTreeView.SelectedNode.Bounds.Location;
                location.Offset(8, 8);
                VirtualTablesContextMenu.Show(virtualTablesTreeView, location);
            }
        }

        /// <summary>
        /// Cancels the menu when the view can be neither removed nor repaired. The Mode and Preview
        /// items were already set by UpdateVirtualTableButtons.
        /// </summary>
        private void VirtualTablesContextMenuOpening(object sender, CancelEventArgs e)
        {
            var selectedNode = virtualTablesTreeView.SelectedNode;

            var canBeRemoved = TableCanBeRemoved(selectedNode);
            var canBeRepaired = TableCanBeRepaired(selectedNode);
            if (!canBeRemoved && !canBeRepaired)
            {
                e.Cancel = true;
                return;
            }

            RemoveToolStripMenuItem.Visible = canBeRemoved;

            RepairToolStripMenuItem.Visible = canBeRepaired;
        }

        /// <summary>
        /// Shown only when the list has items, no item is selected and the view is editable. The
        /// loop stops once both a checked and an unchecked item are found, and each menu item
        /// appears only if it would change something.
        /// </summary>
        private void ColumnsContextMenuOpening(object sender, CancelEventArgs e)
        {
            var node = virtualTablesTreeView.SelectedNode;

            if (columnsListView.Items.Count == 0 || columnsListView.SelectedItems.Count != 0 || !TableCanBeEdited(node))
            {
                e.Cancel = true;
                return;
            }

            var selectedItems = false;
            var unselectedItems = false;
            foreach (ListViewItem item in columnsListView.Items)
            {
                if (item.Checked)
                    selectedItems = true;
                else
                    unselectedItems = true;
                if (selectedItems && unselectedItems)
                    break;
            }

            DeselectAllColumnsToolStripMenuItem.Visible = selectedItems;
            SelectAllColumnsToolStripMenuItem.Visible = unselectedItems;
        }

        /// <summary>
        /// Each assignment raises ItemChecked, which writes the visibility to the builder one
        /// column at a time.
        /// </summary>
        private void SelectAllColumnsToolStripMenuItemClick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in columnsListView.Items)
            {
                item.Checked = true;
            }
        }

        private void DeselectAllColumnsToolStripMenuItemClick(object sender, EventArgs e)
        {
            foreach (ListViewItem item in columnsListView.Items)
            {
                item.Checked = false;
            }
        }

        /// <summary>
        /// With no selection, expands every root node; otherwise expands the selected node's
        /// children and then the node itself.
        /// </summary>
        private void ExpandAllSourceTablesToolStripMenuItemClick(object sender, EventArgs e)
        {
            var nodes = sourceTablesTreeView.SelectedNode == null ? sourceTablesTreeView.Nodes : sourceTablesTreeView.SelectedNode.Nodes;
            sourceTablesTreeView.BeginUpdate();
            foreach (TreeNode node in nodes)
            {
                node.Expand();
            }

            if (sourceTablesTreeView.SelectedNode == null)
            {
                sourceTablesTreeView.ScrollToTop();
            }
            else
            {
                sourceTablesTreeView.SelectedNode.Expand();
            }
            sourceTablesTreeView.EndUpdate();
        }

        /// <summary>
        /// Collapses the root nodes or the selected node's children; TreeViewBeforeCollapse cancels
        /// the collapse for nodes below a table.
        /// </summary>
        private void CollapseAllSourceTablesToolStripMenuItemClick(object sender, EventArgs e)
        {
            var nodes = sourceTablesTreeView.SelectedNode == null ? sourceTablesTreeView.Nodes : sourceTablesTreeView.SelectedNode.Nodes;
            sourceTablesTreeView.BeginUpdate();
            foreach (TreeNode node in nodes)
            {
                node.Collapse();
            }
            sourceTablesTreeView.EndUpdate();
        }

        /// <summary>
        /// Lets the user pick a replacement table for a view whose base table is missing, then runs
        /// RepairTable under a progress operation. A returned error is shown; on success both trees
        /// are rebuilt.
        /// </summary>
        private void RepairToolStripMenuItemClick(object sender, EventArgs e)
        {
            var tables = ListTablesWithProgress();
            if (tables is null)
                return;

            DataAdapterError? error = null;
            using (var dialog = new RepairTableDialog(tables))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    var selectedTag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
                    // The selected tag is read before the progress call. The lambda stores
                    // RepairTable's result in error, which is examined after the picker dialog is
                    // disposed.
                    DataAdapterUtilities.ExecuteProgressOperation(model.ExecutionContext, Properties.Resources.RepairTableProgressTitle, Properties.Resources.RepairTableProgressDescription, () => { error = RepairTable(selectedTag.VirtualJoinViewBuilder, dialog.SelectedTable, dialog.IncludeRelatedTables); });
                }
                catch (ProgressCanceledException)
                {
                    return;
                }
            }

            if (error != null)
            {
                using (var errorDialog = new DataAdapterErrorDialog(error, false))
                {
                    errorDialog.ShowDialog(this);
                }
            }
            else
            {
                // RepairTable already rebuilt extendedSchema, so only the views are refreshed
                // here.
                RefreshSourceTablesList(null, false);
                RefreshVirtualTablesList();
                UpdateButtonStates();
            }
        }

        private void AllToolStripMenuItemClick(object sender, EventArgs e)
        {
            SetAllowedImportModes(AllowedImportModes.All);
        }

        private void InDatabaseToolStripMenuItemClick(object sender, EventArgs e)
        {
            SetAllowedImportModes(AllowedImportModes.InDatabase);
        }

        private void ImportToolStripMenuItemClick(object sender, EventArgs e)
        {
            SetAllowedImportModes(AllowedImportModes.Import);
        }

        /// <summary>
        /// Sets the selected view's import mode and refreshes the check marks. Nothing happens when
        /// there is no selection or the node has no tag.
        /// </summary>
        private void SetAllowedImportModes(AllowedImportModes modes)
        {
            if (virtualTablesTreeView.SelectedNode == null)
                return;

            var tableData = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
            if (tableData is null)
                return;

            tableData.VirtualJoinViewBuilder.AllowedImportModes = modes;

            UpdateVirtualTableButtons();
        }

        /// <summary>
        /// Asks the license manager service in the execution context whether the custom query
        /// feature is enabled.
        /// </summary>
        private bool HasCustomQueryLicense()
        {
            return model.ExecutionContext.GetService<Elteno.Dxp.Framework.License.LicenseManager>().IsEnabled(LicensedFeatures.CustomQuery);
        }

        private void UpdateExtendedSchema()
        {
            extendedSchema = model.BuildExtendedSchema();
        }

        /// <summary>
        /// Rebuilds the whole source tree from extendedSchema under the current filter. With
        /// keepState, expanded flags are read from the old nodes by Name and reapplied; groups
        /// without a recorded state start expanded and tables start collapsed. A matching
        /// nodeToSelect is selected and scrolled into view instead of having its state restored.
        /// </summary>
        private void RefreshSourceTablesList(DataTableSchema nodeToSelect = null, bool keepState = true)
        {
            var nodeStates = keepState ? GetNodeStates(sourceTablesTreeView.Nodes) : new Dictionary<string, bool>();

            sourceTablesTreeView.BeginUpdate();
            sourceTablesTreeView.Nodes.Clear();

            var tables = GetFilteredSourceTables();

            foreach (var group in tables)
            {
                var currentNodeCollection = sourceTablesTreeView.Nodes;
                TreeNode currentGroupNode = null;
                // Ungrouped tables go straight to the root. Otherwise a group node is made whose
                // Name joins position and group name, for example group.2.Sales, so its state
                // carries over between rebuilds.
                if (!string.IsNullOrEmpty(group.Key.Name))
                {
                    var groupNode = new TreeNode(group.Key.Name)
                    {
                        Name = $"group.{group.Key.Position}.{group.Key.Name}",
                        Tag = new SourceGroupTag(group),
                        ImageIndex = group.First().IsCustomQuery ? CustomQueryGroupIconIndex : GroupIconIndex
                    };
                    currentGroupNode = groupNode;
                    sourceTablesTreeView.Nodes.Add(currentGroupNode);
                    currentNodeCollection = currentGroupNode.Nodes;
                }

                foreach (var t in group)
                {
                    // Each table starts with a fresh stack of relation names, which bounds the
                    // recursion below.
                    var node = BuildSourceTreeNode(group.Key, t, t.TableDisplayName, new Stack<string>());
                    currentNodeCollection.Add(node);
                    if (nodeToSelect != null && t.Name == nodeToSelect.Name)
                    {
                        sourceTablesTreeView.SelectedNode = node;
                        node.EnsureVisible();
                    }
                    else if (nodeStates.TryGetValue(node.Name, out var val) && val)
                    {
                        node.Expand();
                    }
                }
                // A group is expanded unless its state was recorded as collapsed.
                if (currentGroupNode is not null && (!nodeStates.TryGetValue(currentGroupNode.Name, out var isExpanded) || isExpanded))
                {
                    currentGroupNode.Expand();
                }
            }
            sourceTablesTreeView.ScrollToLeftEdge();
            sourceTablesTreeView.EndUpdate();
        }

        /// <summary>
        /// The filter runs as a search expression whose Name property maps to each table's display
        /// name; other property names find no value. Tables are then sorted by group position and
        /// display name, grouped by GroupInfo, and the groups ordered by position and then name,
        /// both case-insensitive in the current culture.
        /// </summary>
        private IEnumerable<IGrouping<GroupInfo, DataTableSchema>> GetFilteredSourceTables()
        {
            var sourceTables = extendedSchema.Tables as IEnumerable<DataTableSchema>;
            if (!string.IsNullOrEmpty(sourceTableFilter))
            {
                var searchExpression = new SearchExpression<DataTableSchema>(sourceTableFilter, (DataTableSchema item, string propertyName, out object value) =>
                {
                    if (propertyName == nameof(DataTableSchema.Name))
                    {
                        value = item.DisplayName;
                        return true;
                    }
                    value = null;
                    return false;
                });
                sourceTables = sourceTables.Where(searchExpression.Match);
            }
            // GroupBy keeps the order of first appearance inside each group, so the tables in a
            // group stay sorted by display name.
            return sourceTables.OrderBy(GetGroupPosition).ThenBy(t => t.DisplayName, StringComparer.CurrentCultureIgnoreCase).GroupBy(t => new GroupInfo(t), t => t).OrderBy(t => t.Key.Position).ThenBy(t => t.Key.Name, StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Recursively builds a table node plus one child for each relation whose right table is
        /// this table, and each child shows that relation's left table. addedRelationNames holds
        /// the relation names on the current path: a relation already on the path is skipped, which
        /// stops cycles, and the top of the stack names the relation that led here.
        /// </summary>
        private TreeNode BuildSourceTreeNode(GroupInfo currentGroup, DataTableSchema table, string displayName, Stack<string> addedRelationNames)
        {
            // Relations are matched to this table by reference, not by name.
            var outwardRelations = extendedSchema.Relations.Where(r => ReferenceEquals(r.RightTable, table)).ToArray();
            var childrenNodes = new List<TreeNode>();

            foreach (var relation in outwardRelations.Where(r => !addedRelationNames.Contains(r.Name)))
            {
                var displayNameWithAlias = VirtualJoinViewsModel.GetUnambiguousTableName(relation, useLocalDisplayName: true, extendedSchema);

                addedRelationNames.Push(relation.Name);
                var node = BuildSourceTreeNode(currentGroup, relation.LeftTable, displayNameWithAlias, addedRelationNames);
                childrenNodes.Add(node);
                addedRelationNames.Pop();
            }

            // A table at the top has no relation name, while a related table records the relation
            // that reached it.
            var tableTag = addedRelationNames.Count > 0 ? new SourceTableTag(table, addedRelationNames.Peek()) : new SourceTableTag(table);

            // The related icon appears only when the reaching relation is one of the modelling
            // builder's relation builders, which are also the relations the edit and delete
            // commands act on.
            var hasTableBeenAdded = (tableTag.RelationName is not null && model.ModellingBuilder.RelationBuilders.Any(b => b.Name == tableTag.RelationName));
            int iconIndex;
            if (table.IsCustomQuery)
            {
                iconIndex = hasTableBeenAdded ? CustomQueryRelatedIconIndex : CustomQueryIconIndex;
            }
            else
            {
               iconIndex = hasTableBeenAdded ? TableRelatedIconIndex : TableIconIndex;
            }

            var localGroup = new GroupInfo(table);
            var nodeText = displayName;

            // A related table from a different named group gets its group as a prefix, such as
            // Sales.Orders inside group Finance. Tables in the same group, or with no group, keep
            // their plain name.
            if (!string.IsNullOrEmpty(localGroup.Name) && !string.IsNullOrEmpty(currentGroup.Name) && !localGroup.Equals(currentGroup))
            {
                nodeText = Localization.FormatInvariant("{0}.{1}", localGroup.Name, nodeText);
            }

            // The node Name joins table and relation, e.g. table.Orders (R1), and that is the key
            // GetNodeStates uses to carry expand state over a rebuild.
            var relationName = tableTag.RelationName == null ? string.Empty : Localization.FormatInvariant(" ({0})", tableTag.RelationName);

            // Children are sorted by text, case-insensitively in the current culture.
            return new TreeNode(nodeText, iconIndex, iconIndex, childrenNodes.OrderBy(node => node.Text, StringComparer.CurrentCultureIgnoreCase).ToArray())
            {
                Name = Localization.FormatInvariant("table.{0}{1}", table.Name, relationName),
                Tag = tableTag
            };
        }

        /// <summary>
        /// Collects relation names from the selected node upward until a top-level table is
        /// reached, inserting each at the front so the result reads from root to leaf. A top-level
        /// selection yields an empty array.
        /// </summary>
        private string[] GetSelectedSourceTableRelationPath()
        {
            var nodeStack = new List<string>();
            var node = sourceTablesTreeView.SelectedNode;
            while (!IsTopLevelTable(node))
            {
                var tableTag = (SourceTableTag)node.Tag;
                nodeStack.Insert(0, tableTag.RelationName);
                node = node.Parent;
            }

            return nodeStack.ToArray();
        }

        /// <summary>
        /// Yields root table nodes and the table nodes inside each group, that is, every table not
        /// reached through a relation.
        /// </summary>
        private IEnumerable<TreeNode> EnumerateTopLevelSourceTableNodes()
        {
            foreach (TreeNode node in sourceTablesTreeView.Nodes)
            {
                if (node.Tag is SourceTableTag)
                {
                    yield return node;
                }
                else
                {
                    foreach (TreeNode childNode in node.Nodes)
                    {
                        if (childNode.Tag is SourceTableTag)
                        {
                            yield return childNode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Follows the relation names one level at a time from the top-level tables, keeping the
        /// children tagged with each name in turn. Single then requires exactly one node at the end
        /// and throws on none or several.
        /// </summary>
        private void SelectSourceTableByRelationPath(params string[] relationNames)
        {
            var currentNodes = EnumerateTopLevelSourceTableNodes();
            while (relationNames.Any())
            {
                TreeNode[] allChildNodes = currentNodes.SelectMany(n => n.Nodes.Cast<TreeNode>()).ToArray();
                var firstRelationName = relationNames[0];
                currentNodes = allChildNodes.Where(n => ((SourceTableTag)n.Tag).RelationName == firstRelationName).ToArray();
                relationNames = relationNames.Skip(1).ToArray();
            }

            var selectedChildNode = currentNodes.Single();
            sourceTablesTreeView.SelectedNode = selectedChildNode;
        }

        /// <summary>
        /// Checks root nodes only; if no view has the id, the selection stays unchanged.
        /// </summary>
        private void SelectVirtualTableById(Guid virtualJoinViewId)
        {
            foreach (TreeNode node in virtualTablesTreeView.Nodes)
            {
                var tableData = (VirtualTableTag)node.Tag;
                if (tableData.VirtualJoinViewBuilder.Id == virtualJoinViewId)
                {
                    virtualTablesTreeView.SelectedNode = node;
                    return;
                }
            }
        }

        /// <summary>
        /// Refreshes the enabled and visible state of the toolbar and menu items after selection or
        /// model changes.
        /// </summary>
        private void UpdateButtonStates()
        {
            UpdateSourceTableButtons();
            UpdateVirtualTableButtons();
            UpdateCollapseAndExpandMenuItems();
        }

        /// <summary>
        /// Relation edit and delete need a node reached through one of the modelling builder's
        /// relations. Custom query edit and delete need the license, adapter support and a custom
        /// query table. Context menu items are hidden wherever the toolbar items are merely
        /// disabled.
        /// </summary>
        private void UpdateSourceTableButtons()
        {
            // A new relation can be started whenever the source tree has any node, even with
            // nothing selected.
            NewRelationToolStripMenuItem.Enabled = sourceTablesTreeView.Nodes.Count > 0;

            var selectedNode = sourceTablesTreeView.SelectedNode;
            if (selectedNode != null && selectedNode.Tag is SourceTableTag)
            {
                var sourceTableTag = (SourceTableTag)selectedNode.Tag;
                var isRelation = sourceTableTag.RelationName is not null && model.ModellingBuilder.RelationBuilders.Any(b => b.Name == sourceTableTag.RelationName);
                var t = sourceTableTag.Table;
                var supportsCustomQueries = model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsCustomQueries;
                var supportsCustomRelations = model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsCustomRelations;

                var enableCustomQueryMenuItems = hasLicenseForCustomQueries && (t is not null && t.IsCustomQuery) && supportsCustomQueries;

                EditRelationToolStripMenuItem.Enabled = isRelation;
                EditRelationContextToolStripMenuItem.Visible = isRelation;
                DeleteRelationToolStripMenuItem.Enabled = isRelation;
                DeleteRelationContextToolStripMenuItem.Visible = isRelation;

                EditCustomQueryToolStripMenuItem.Enabled = enableCustomQueryMenuItems;
                EditCustomQueryContextToolStripMenuItem.Visible = enableCustomQueryMenuItems;
                DeleteCustomQueryToolStripMenuItem.Enabled = enableCustomQueryMenuItems;
                DeleteCustomQueryContextToolStripMenuItem.Visible = enableCustomQueryMenuItems;

                NewRelationContextToolStripMenuItem.Visible = supportsCustomRelations;
                addTablesButton.Enabled = true;
            }
            else
            {
                EditRelationToolStripMenuItem.Enabled = false;
                EditRelationContextToolStripMenuItem.Visible = false;
                DeleteRelationToolStripMenuItem.Enabled = false;
                DeleteRelationContextToolStripMenuItem.Visible = false;

                EditCustomQueryToolStripMenuItem.Enabled = false;
                EditCustomQueryContextToolStripMenuItem.Visible = false;
                DeleteCustomQueryToolStripMenuItem.Enabled = false;
                DeleteCustomQueryContextToolStripMenuItem.Visible = false;

                NewRelationContextToolStripMenuItem.Visible = false;
                // A selected group can still be added as a batch of views.
                addTablesButton.Enabled = selectedNode is not null && selectedNode.Tag is SourceGroupTag;
            }
        }

        /// <summary>
        /// Repair and Preview exclude each other: a view with a missing base table offers repair
        /// but no preview. The Mode submenu appears only when the adapter supports both in-database
        /// and import modes, with the current mode checked.
        /// </summary>
        private void UpdateVirtualTableButtons()
        {
            ModeToolStripMenuItem.Visible = false;

            var virtualTableNode = virtualTablesTreeView.SelectedNode as CustomizedTreeNode;
            if (virtualTableNode != null)
            {
                var canBeRepaired = TableCanBeRepaired(virtualTableNode);
                PreviewToolStripMenuItem.Visible = !canBeRepaired;
                PreviewToolStripSeparator.Visible = !canBeRepaired;

                var supportsInDb = model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsInDb;
                var supportsImport = model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsImport;
                var supportsPrompting = model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsPrompting;
                
                definePromptingButton.Enabled = supportsPrompting && TableCanBeEdited(virtualTableNode);
                if (supportsInDb && supportsImport && !canBeRepaired)
                {
                    ModeToolStripMenuItem.Visible = true;
                    var tag = (VirtualTableTag)virtualTableNode.Tag;
                    AllToolStripMenuItem.Checked = tag.VirtualJoinViewBuilder.AllowedImportModes == AllowedImportModes.All;
                    InDatabaseToolStripMenuItem.Checked = tag.VirtualJoinViewBuilder.AllowedImportModes == AllowedImportModes.InDatabase;
                    ImportToolStripMenuItem.Checked = tag.VirtualJoinViewBuilder.AllowedImportModes == AllowedImportModes.Import;
                }

                removeTablesButton.Enabled = TableCanBeRemoved(virtualTableNode);
            }
            else
            {
                removeTablesButton.Enabled = false;
                definePromptingButton.Enabled = false;
                PreviewToolStripMenuItem.Visible = false;
                PreviewToolStripSeparator.Visible = false;
            }

            // The model decides on each update whether OK is allowed, so the OK button follows
            // validity as the user edits.
            if (model.MayCloseDialog(out var errorMessage))
            {
                okButton.Enabled = true;
                errorMessageLabel.Visible = false;
                errorMessageLabel.Text = string.Empty;
            }
            else
            {
                okButton.Enabled = false;
                // A refusal without a message disables OK but shows no label.
                errorMessageLabel.Visible = (errorMessage != null);
                errorMessageLabel.Text = errorMessage;
            }
        }

        /// <summary>
        /// Decides which of Expand all and Collapse all would do something for the roots or for a
        /// selected group's children; for any other selection both are hidden. Expand is offered
        /// when a collapsed node has children, and collapse when any node is expanded.
        /// </summary>
        private void UpdateCollapseAndExpandMenuItems()
        {
            IEnumerable<TreeNode> nodes;
            if (sourceTablesTreeView.SelectedNode is null)
            {
                nodes = sourceTablesTreeView.Nodes.Cast<TreeNode>();
            }
            else if (sourceTablesTreeView.SelectedNode.Tag is SourceGroupTag)
            {
                nodes = sourceTablesTreeView.SelectedNode.Nodes.Cast<TreeNode>();
            }
            else
            {
                ExpandAllSourceTablesToolStripMenuItem.Visible = false;
                CollapseAllSourceTablesToolStripMenuItem.Visible = false;
                return;
            }

            var expand = false;
            var collapse = false;
            foreach (var childNode in nodes)
            {
                expand |= (!childNode.IsExpanded && childNode.Nodes.Count > 0);
                collapse |= childNode.IsExpanded;
                if (expand && collapse)
                    break;
            }

            ExpandAllSourceTablesToolStripMenuItem.Visible = expand;
            CollapseAllSourceTablesToolStripMenuItem.Visible = collapse;
        }

        /// <summary>
        /// Only root nodes, the views themselves, can be removed, and only when they are not
        /// read-only.
        /// </summary>
        private bool TableCanBeRemoved(TreeNode virtualTableNode)
        {
            return TableCanBeEdited(virtualTableNode) && virtualTableNode.Level == 0;
        }

        /// <summary>
        /// Editability follows the model's read-only flag for the view builder's id, so a
        /// related-table node is exactly as editable as its view.
        /// </summary>
        private bool TableCanBeEdited(TreeNode virtualTableNode)
        {
            if (virtualTableNode is null || virtualTableNode.Tag is null)
                return false;

            var virtualTableTag = (VirtualTableTag)virtualTableNode.Tag;
            return !model.IsReadOnly(virtualTableTag.VirtualJoinViewBuilder.Id);
        }

        /// <summary>
        /// A view needs repair when no table in the extended schema has its base table name.
        /// </summary>
        private bool TableCanBeRepaired(TreeNode virtualTableNode)
        {
            if (virtualTableNode is null)
                return false;

            var virtualTableTag = (VirtualTableTag)virtualTableNode.Tag;
            if (virtualTableTag is null)
                return false;

            return !extendedSchema.Tables.Any(t => t.Name == virtualTableTag.VirtualJoinViewBuilder.BaseTableName);
        }

        /// <summary>
        /// Rebuilds the virtual tree from the model's builders, starting each from an empty
        /// relation path. Editable views are fully expanded, while read-only views are built
        /// disabled and left collapsed.
        /// </summary>
        private void RefreshVirtualTablesList()
        {
            virtualTablesTreeView.BeginUpdate();
            virtualTablesTreeView.Nodes.Clear();

            foreach (var tableBuilder in model.ModellingBuilder.VirtualJoinViewBuilders)
            {
                var enabled = !model.IsReadOnly(tableBuilder.Id);
                // An empty relation path stands for the view's base table; the trailing nulls
                // leave the path's other parts unset.
                var relationPath = new VirtualJoinViewRelationPath(Array.Empty<string>(), null, null, null, null, null, null);
                var node = BuildVirtualTreeNode(tableBuilder, relationPath, enabled);
                if (enabled)
                {
                    node.ExpandAll();
                }

                virtualTablesTreeView.Nodes.Add(node);
            }
            virtualTablesTreeView.EndUpdate();
        }

        /// <summary>
        /// Builds the node for one relation path of a view and, recursively, its children. The
        /// empty path is the view itself. A path whose last relation exists and leads from the
        /// expected parent is a joinable table, checked when the builder already has the path. Any
        /// other path is stale: it is shown red and italic, always checked, and its tag holds every
        /// builder path at or below it, so unchecking removes them all.
        /// </summary>
        private CustomizedTreeNode BuildVirtualTreeNode(VirtualJoinViewBuilder builder, VirtualJoinViewRelationPath relationPath, bool enabled)
        {
            DataTableSchema tableInSchema;
            DataRelationSchema relation;

            // At depth 1 the parent is the base table; deeper, it is the left table of the
            // second-to-last relation. For [R1, R2, R3], Skip(1).First() gives R2, and R2's left
            // table must be R3's right table.
            string expectedParentTableName = null;
            var depth = relationPath.RelationNames.Count();
            if (depth == 1)
            {
                expectedParentTableName = builder.BaseTableName;
            }
            else if (depth > 1)
            {
                expectedParentTableName = extendedSchema.Relations[relationPath.RelationNames.Skip(depth-2).First()].LeftTable.Name;
            }

            var node = new CustomizedTreeNode
            {
                IsEnabled = enabled
            };

            if (depth == 0)
            {
                // A missing base table leaves tableInSchema null, so the view turns red and gets
                // no children.
                tableInSchema = extendedSchema.Tables.SingleOrDefault(t => t.Name == builder.BaseTableName);

                node.Text = builder.Name;
                node.Tag = new VirtualTableTag(builder, new List<MutableVirtualJoinViewRelationPath>() { relationPath.AsMutable() });
                if (tableInSchema == null)
                {
                    node.ForeColor = missingColor;
                }
            }
            else if (extendedSchema.Relations.TryGet(relationPath.RelationNames.Last(), out relation) && relation.RightTable.Name == expectedParentTableName)
            {
                tableInSchema = relation.LeftTable;
                node.Text = VirtualJoinViewsModel.GetUnambiguousTableName(relation, useLocalDisplayName: false, extendedSchema);
                node.Tag = new VirtualTableTag(builder, new List<MutableVirtualJoinViewRelationPath>() { relationPath.AsMutable() });

                node.NodeFont = regularFont;
                // Paths are compared through their string forms with ordinal comparison.
                node.Checked = builder.RelationPaths.Any(rp => rp.ToString().EqualsOrdinal(relationPath.ToString()));
            }
            else
            {
                tableInSchema = null;
                node.Text = relationPath.RelationNames.Last();

                // Selects this path and every deeper builder path below it.
                var subPaths = builder.RelationPaths.Where(p => p.AsImmutable().IsEqualToOrDescendantFrom(relationPath)).ToList();
                node.Tag = new VirtualTableTag(builder, subPaths);
                node.Checked = true;

                node.NodeFont = italicFont;
                node.ForeColor = missingColor;
            }

            if (tableInSchema is not null)
            {
                // Children are the relations leading out of this table that are not yet on the
                // path, plus any relation the builder already uses directly below this path, so
                // stale relations still appear and can be unchecked. Union also drops duplicate
                // names.
                var existingTables = builder.RelationPaths.Where(rp => rp.AsImmutable().IsChildOf(relationPath)).Select(rp => rp.AsImmutable().RelationNames.Last());
                var allowedTables = extendedSchema.Relations.Where(rel => ReferenceEquals(rel.RightTable, tableInSchema)).Select(rel => rel.Name).Where(r => !relationPath.RelationNames.Contains(r)).Union(existingTables);
                var childNodes = new List<TreeNode>();
                foreach (var relationName in allowedTables)
                {
                    var virtualRelationPath = new VirtualJoinViewRelationPath(relationPath.RelationNames.Concat(new[] { relationName }), null, null, null, null, null, null);
                    childNodes.Add(BuildVirtualTreeNode(builder, virtualRelationPath, enabled));
                }
                node.Nodes.AddRange(childNodes.OrderBy(n => n.Text, StringComparer.CurrentCultureIgnoreCase).ToArray());
            }
            // Only view roots with a known base table actually receive a tooltip here.
            UpdateVirtualTableTooltip(node);
            return node;
        }

        /// <summary>
        /// Only a node whose first path is empty, meaning a view root, gets a tooltip. It names the
        /// view and its source: the custom query's display name, or Group.Table for a grouped
        /// table. Nothing changes when the base table is missing.
        /// </summary>
        private void UpdateVirtualTableTooltip(TreeNode node)
        {
            var tag = (VirtualTableTag)node.Tag;

            if (tag.RelationPaths.Any() && !tag.RelationPaths[0].RelationNames.Any())
            {
                var schema = extendedSchema.Tables.FirstOrDefault(t => t.Name == tag.VirtualJoinViewBuilder.BaseTableName);
                if (schema == null)
                    return;

                string resource;
                string source;
                if (schema.IsCustomQuery)
                {
                    resource = Properties.Resources.EditVirtualJoinViewsDialog_VirtualTableCustomQueryTooltip;
                    source = schema.DisplayName;
                }
                else
                {
                    resource = Properties.Resources.EditVirtualJoinViewsDialog_VirtualTableTooltip;
                    var groupLabel = string.IsNullOrEmpty(schema.Group) ? string.Empty : Localization.FormatInvariant("{0}.", schema.Group);
                    source = Localization.FormatInvariant("{0}{1}", groupLabel, schema.TableDisplayName);
                }

                node.ToolTipText = Localization.Format(resource, tag.VirtualJoinViewBuilder.Name, source);
            }
        }

        /// <summary>
        /// Rebuilds the column list for the selected node. The whole view schema is created from
        /// the builder's current paths, renames, type changes and primary keys, and then only
        /// columns whose relation path starts with the node's path are shown.
        /// </summary>
        private void UpdateColumnsList()
        {
            columnsListView.BeginUpdate();
            columnsListView.Items.Clear();

            if (virtualTablesTreeView.SelectedNode != null)
            {
                var tableData = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
                var relationPath = tableData.RelationPaths.FirstOrDefault();

                if (relationPath != null)
                {
                    // Copies the builder's paths, keeping relation names, column renames and
                    // hierarchy renames and passing null for the other parts.
                    var immutableRelationPath = tableData.VirtualJoinViewBuilder.RelationPaths.
                        Select(p => new VirtualJoinViewRelationPath(p.RelationNames, p.ColumnRenames, null, null, p.HierarchyRenames, null, null)).ToArray();
                    var schema = VirtualJoinView.CreateSchema(tableData.VirtualJoinViewBuilder.BaseTableName,
                        tableData.VirtualJoinViewBuilder.AllowedImportModes,
                        extendedSchema,
                        immutableRelationPath,
                        new ImmutableList<ColumnRename>(tableData.VirtualJoinViewBuilder.ColumnRenames),
                        null,
                        new ImmutableList<ColumnDataTypeChange>(tableData.VirtualJoinViewBuilder.ColumnDataTypeChanges),
                        tableData.VirtualJoinViewBuilder.PrimaryKeyColumns,
                        new ImmutableList<ColumnRename>(tableData.VirtualJoinViewBuilder.HierarchyRenames),
                        new List<string>(),
                        new List<string>(),
                        new List<PromptDefinition>(),
                        new Dictionary<string, ReadOnlyAttributes>(),
                        new Dictionary<string, ReadOnlyAttributes>(),
                        doPromptDefCleanUp: true,
                        emptyOnCorrupt: false);
                    var currentAndDescendants = relationPath.RelationNames.ToArray();
                    // For node path [R1], columns with paths [] and [R2] are dropped, while [R1]
                    // and [R1, R2] are kept; the root's empty path keeps every column.
                    var list = schema.Columns.Where(c => c.RelationPath.Take(currentAndDescendants.Length).SequenceEqual(currentAndDescendants)).ToArray();
                    var columnItems = list.Select(columnSchema => CreateColumnListItem(tableData, columnSchema)).ToArray();
                    columnsListView.Items.AddRange(columnItems);
                }
            }

            // Fits the column width to its content after the rebuild.
            columnsListView.AutoResizeColumn(0, ColumnHeaderAutoResizeStyle.ColumnContent);
            columnsListView.EndUpdate();
        }

        private void AddTableToVirtualTables(DataTableSchema table)
        {
            AddTablesToVirtualTables(new[] { table });
        }

        /// <summary>
        /// Creates one view builder per table, with a unique name based on the table's display name
        /// and the model's relation paths for that table. For a custom query, prompt definitions
        /// already known for its required named parameters are copied into the builder. All new
        /// nodes are added at once, and the last one is selected and expanded.
        /// </summary>
        private void AddTablesToVirtualTables(IEnumerable<DataTableSchema> tables)
        {
            var newNodes = new List<TreeNode>();
            foreach (var table in tables)
            {
                // Each builder is added to the model before the next name is made, so names stay
                // unique among the new views too.
                var displayName = NameString.CreateUniqueName(table.DisplayName, model.ModellingBuilder.VirtualJoinViewBuilders.Select(vjv => vjv.Name));
                var relationPaths = model.GetRelationPaths(table, extendedSchema, null);
                var virtualJoinViewBuilder = new VirtualJoinViewBuilder(table.Name, displayName, relationPaths);
                if (table.IsCustomQuery && model.AvailablePromptDefinitions.TryGetValue(table.Name, out var pd))
                {
                    foreach (var param in table.NamedParameters.Where(p => p.IsRequired))
                    {
                        if (pd.TryGetValue(PromptDefinition.CreateInternalKey(table.Name, param.Name, "Elteno.NamedParameter"), out var prompt))
                        {
                            virtualJoinViewBuilder.PromptDefinitions.Add(prompt.AsMutable());
                        }
                    }
                }
                model.ModellingBuilder.VirtualJoinViewBuilders.Add(virtualJoinViewBuilder);
                var virtualRelationPath = new VirtualJoinViewRelationPath(Array.Empty<string>(), null, null, null, null, null, null);
                var newNode = BuildVirtualTreeNode(virtualJoinViewBuilder, virtualRelationPath, true);
                newNodes.Add(newNode);
            }

            virtualTablesTreeView.BeginUpdate();
            virtualTablesTreeView.Nodes.AddRange(newNodes.ToArray());
            // Callers pass either one table or the tables of a group node, and GroupBy never
            // yields an empty group, so there is always a last node.
            virtualTablesTreeView.SelectedNode = newNodes.Last();
            virtualTablesTreeView.EndUpdate();
            virtualTablesTreeView.SelectedNode.ExpandAll();
            virtualTablesTreeView.SelectedNode.EnsureVisible();
            virtualTablesTreeView.ScrollToLeftEdge();
            UpdateButtonStates();
        }

        /// <summary>
        /// Lists the adapter's tables under a progress dialog. Returns null when the user cancels
        /// or the adapter reports an error, which is shown first; callers treat null as a signal to
        /// stop.
        /// </summary>
        private ReadOnlyCollection<TableIdentity> ListTablesWithProgress()
        {
            DataAdapterMethodResult<ReadOnlyCollection<TableIdentity>> listTablesResult = null;
            try
            {
                DataAdapterUtilities.ExecuteProgressOperation(model.ExecutionContext, Properties.Resources.ListTablesProgressTitle, Properties.Resources.ListTablesProgressDescription, () =>
                {
                    listTablesResult = model.DataSource.DataSourceLink.ListTables(model.ExecutionContext, model.TransientCredentials);
                });
            }
            catch (ProgressCanceledException)
            {
                return null;
            }

            if (listTablesResult.Error is not null)
            {
                using (var errorDialog = new DataAdapterErrorDialog(listTablesResult.Error, false))
                {
                    errorDialog.ShowDialog(this);
                    return null;
                }
            }
            return listTablesResult.Content;
        }

        /// <summary>
        /// Runs inside the progress operation. It fetches the replacement table's schema,
        /// optionally gathers tables related to it, merges them with the current selection, and
        /// fetches the combined schema. The builder's base table, the selection and the adapter
        /// schema are replaced only after all three calls succeed; otherwise the adapter error is
        /// returned and the model is left as it was.
        /// </summary>
        private DataAdapterError RepairTable(VirtualJoinViewBuilder virtualJoinViewBuilder, TableIdentity replacementTable, bool includeRelatedTables)
        {
            ProgressService.CurrentProgress.ExecuteSubtask(Properties.Resources.RepairTableProgressGetTableSchema);
            var schemaResult = model.DataSource.DataSourceLink.GetSchema(model.ExecutionContext, model.TransientCredentials, new ReadOnlyCollection<TableIdentity>(new[] { replacementTable }));
            ProgressService.CurrentProgress.CheckCancel();
            if (!schemaResult.Successful)
            {
                return schemaResult.Error;
            }

            // The replacement table is always part of the new selection.
            var tablesToAdd = new HashSet<TableIdentity> { replacementTable };
            if (includeRelatedTables)
            {
                ProgressService.CurrentProgress.ExecuteSubtask(Properties.Resources.RepairTableProgressGetTableRelations);
                var relationsResult = model.DataSource.DataSourceLink.GetTableRelations(model.ExecutionContext, model.TransientCredentials);
                ProgressService.CurrentProgress.CheckCancel();
                if (!relationsResult.Successful)
                {
                    return relationsResult.Error;
                }

                IEnumerable<TableIdentity> newTables;
                // Builds the closure over relations: each pass adds a primary key table referenced
                // from a table already in the set, and Any stops at the first table newly added.
                // With relations A to B and B to C, B is added, then C, and a final pass finds
                // nothing new.
                do
                {
                    newTables = from r in relationsResult.Content where tablesToAdd.Contains(r.ForeignKeyTable) select r.PrimaryKeyTable;
                }
                while (newTables.Any(tablesToAdd.Add));
            }
            // A null table selection counts as empty.
            tablesToAdd.UnionWith((IEnumerable<TableIdentity>)model.ModellingBuilder.TableSelection ?? Array.Empty<TableIdentity>());
            var tables = new ReadOnlyCollection<TableIdentity>(tablesToAdd.ToArray());

            ProgressService.CurrentProgress.ExecuteSubtask(Properties.Resources.RepairTableProgressGetSchema);
            var tableSchemaResult = model.DataSource.DataSourceLink.GetSchema(model.ExecutionContext, model.TransientCredentials, tables);
            ProgressService.CurrentProgress.CheckCancel();
            if (!tableSchemaResult.Successful)
            {
                return tableSchemaResult.Error;
            }

            // The base table comes from the replacement's own schema, which must contain exactly
            // one table.
            virtualJoinViewBuilder.BaseTableName = schemaResult.Content.DataSchema.Tables.Single().Name;
            model.ModellingBuilder.TableSelection = tables;
            model.ModellingBuilder.AdapterDataSchema = tableSchemaResult.Content.AsMutable();
            UpdateExtendedSchema();
            return null;
        }

        /// <summary>
        /// Opens the custom query editor on a blank table marked as a custom query with empty query
        /// text. On OK the query joins the model, the source tree is rebuilt with it selected, and
        /// its prompt definitions are loaded without closing the dialog on failure.
        /// </summary>
        private void NewCustomQueryToolStripMenuItemClick(object sender, EventArgs e)
        {
            var newTable = new MutableDataTableSchema(GenerateNewCustomQueryName(), string.Empty);
            newTable.Attributes["IsCustomQuery"] = bool.TrueString;
            newTable.Attributes["CustomQuery"] = string.Empty;
            using (var dialog = CreateCustomQueryDialog(newTable.AsImmutable()))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                var customQuery = dialog.ResultingQuery;
                // Added before the schema rebuild so that the query appears as a source table.
                model.ModellingBuilder.CustomQueries.Add(customQuery);
                UpdateExtendedSchema();
                RefreshSourceTablesList(customQuery);

                var newTables = new MutableDataSchema();
                newTables.Tables.Add(customQuery.AsMutable());

                UpdatePromptDefinitions(newTables.AsImmutable(), false);
            }
        }

        private string GenerateNewCustomQueryName()
        {
            var existingTableNames = new HashSet<string>(
                 model.ModellingBuilder.AdapterDataSchema.DataSchema.Tables.Select(t => t.Name)
                 .Concat(model.ModellingBuilder.CustomQueries.Select(c => c.Name))
                 .Concat(model.ModellingBuilder.RelationBuilders.SelectMany(r => new[] { r.PrimaryKeyTableName, r.ForeignKeyTableName })),
                 StringComparer.OrdinalIgnoreCase);
            // Counting starts at 1 and the first free candidate wins; if candidates 1 and 2 are
            // taken, 3 is returned.
            var counter = 1;
            string proposedName;
            do
            {
                // Names are tried as EltenoCustomQuery1, EltenoCustomQuery2 and so on. The check
                // ignores case and covers adapter tables, custom queries and the tables named in
                // relations.
                proposedName = "EltenoCustomQuery" + counter++;
            }
            while (existingTableNames.Contains(proposedName));

            return proposedName;
        }

        /// <summary>
        /// In both trees, a node whose parent is not a group cannot collapse; only roots and tables
        /// directly inside a group can.
        /// </summary>
        private void TreeViewBeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            if (e.Node.Parent != null && !(e.Node.Parent.Tag is SourceGroupTag))
            {
                e.Cancel = true;
            }
        }

        private void TreeViewAfterCollapse(object sender, TreeViewEventArgs e)
        {
            UpdateButtonStates();
        }

        /// <summary>
        /// Expanding a table or view expands its whole subtree, because its related nodes cannot be
        /// toggled on their own.
        /// </summary>
        private void TreeViewAfterExpand(object sender, TreeViewEventArgs e)
        {
            if (!(e.Node.Tag is SourceGroupTag))
            {
                e.Node.ExpandAll();
            }
            UpdateCollapseAndExpandMenuItems();
        }

        /// <summary>
        /// okButton carries DialogResult OK, so the form closes after this handler unless a step
        /// sets DialogResult back to None. It loads prompt definitions for every table of a freshly
        /// built schema, lets the model clean up the views' prompt definitions with ShowError as
        /// the warning callback, and then asks for sync options.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            var schema = model.BuildExtendedSchema();

            var userSchema = GetPromptDefinitionsWithProgress(schema, false, _ => true);
            if (userSchema is null)
            {
                DialogResult = DialogResult.None; // NB: Prevents closing the dialog.
                return;
            }
            // Flattens the per-table prompt collections into one list.
            var newPromptDefinitions = new List<PromptDefinition>();
            foreach (var tableName in userSchema)
            {
                newPromptDefinitions.AddRange(tableName.Value.Select(pair => pair.Value));
            }

            Action<VirtualJoinViewBuilder, string, object[]> warn = ShowError;

            var changesAccepted = model.CleanUpPromptDefinitions(newPromptDefinitions, warn);

            if (!changesAccepted)
            {
                DialogResult = DialogResult.None; // NB: Prevents closing the dialog.
                return;
            }
            if (!DataAdapterUtilities.PromptForSyncOptions(model))
            {
                DialogResult = DialogResult.None; // NB: Prevents closing the dialog.
            }
        }

        /// <summary>
        /// Warning callback for CleanUpPromptDefinitions. If the user answers Yes, it opens the
        /// prompting dialog for the affected view and refreshes the column list when that view is
        /// the one selected.
        /// </summary>
        private void ShowError(VirtualJoinViewBuilder joinViewBuilder, string localizedErrorMessage, params object[] formatArguments)
        {
            if (MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, localizedErrorMessage, formatArguments) == DialogResult.Yes)
            {
                using (var dialog = new DefinePromptingDialog(model, capabilities.SqlQueryCapabilities, joinViewBuilder))
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        var selectedNode = virtualTablesTreeView.SelectedNode;
                        if (selectedNode != null && ((VirtualTableTag)selectedNode.Tag).VirtualJoinViewBuilder.Id == joinViewBuilder.Id)
                        {
                            UpdateColumnsList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Edits the selected custom query. On OK it replaces the query at the same index so the
        /// query order is kept, renames a matching view if the display name changed, rebuilds
        /// everything with the query selected, and reloads its prompt definitions.
        /// </summary>
        private void EditCustomQueryToolStripMenuItemClick(object sender, EventArgs e)
        {
            var selectedTag = (SourceTableTag)sourceTablesTreeView.SelectedNode.Tag;
            if (!((selectedTag.Table != null) && selectedTag.Table.IsCustomQuery))
            {
                return;
            }

            using (var dialog = CreateCustomQueryDialog(selectedTag.Table))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                var customQueries = model.ModellingBuilder.CustomQueries;
                var index = customQueries.FindIndex(q => q.Name == selectedTag.Table.Name);
                if (selectedTag.Table.DisplayName != dialog.ResultingQuery.DisplayName)
                {
                    // Runs before the replacement, while the list still holds the previous query.
                    OnCustomQueryRenamed(dialog.ResultingQuery, customQueries[index]);
                }

                customQueries.RemoveAt(index);
                customQueries.Insert(index, dialog.ResultingQuery);
                UpdateExtendedSchema();
                RefreshSourceTablesList(dialog.ResultingQuery);
                RefreshVirtualTablesList();
                UpdateButtonStates();
                UpdateColumnsList();

                var newTables = new MutableDataSchema();
                newTables.Tables.Add(dialog.ResultingQuery.AsMutable());

                UpdatePromptDefinitions(newTables.AsImmutable(), false);
            }
        }

        /// <summary>
        /// Loads prompt definitions for the given tables and hands them to the model. closeDialog
        /// decides whether a failure cancels the whole dialog, which is used at load time.
        /// </summary>
        private void UpdatePromptDefinitions(DataSchema schema, bool closeDialog)
        {
            //This map contains the names of all the named parameters as defined by the schema
            var tableNameToNamedParamsMap = new Dictionary<string, HashSet<string>>();
            foreach (var table in schema.Tables)
            {
                tableNameToNamedParamsMap.Add(table.Name, new HashSet<string>(table.NamedParameters.Select(p => p.Name)));
            }

            // Keeps only named parameter prompts whose parameter the table still declares; a table
            // declaring From and To keeps prompts for those two and drops any other named
            // parameter prompt.
            var userSchema = GetPromptDefinitionsWithProgress(schema, closeDialog, p => p.IsNamedParameterType && tableNameToNamedParamsMap[p.TableName].Contains(p.Name));
            if (userSchema is not null)
            {
                model.UpdatePromptDefinitions(userSchema);
            }
        }

        /// <summary>
        /// Runs the model's prompt lookup under a progress dialog and returns null on cancel or on
        /// an adapter error. A DataAdapterException may arrive wrapped in TargetInvocationException
        /// and is unwrapped; any other wrapped exception is rethrown. After a failure, the error is
        /// shown and, if requested, DialogResult becomes Cancel, which closes the modal dialog.
        /// </summary>
        private IReadOnlyDictionary<string, PromptDefinitionCollection> GetPromptDefinitionsWithProgress(DataSchema schema, bool closeDialogOnFailure, Predicate<PromptDefinition> predicate)
        {
            IReadOnlyDictionary<string, PromptDefinitionCollection> chosenPromptDefinitions = null;

            try
            {
                DataAdapterUtilities.ExecuteProgressOperation(model.ExecutionContext, Properties.Resources.GetPromptDefinitionProgressTitle, Properties.Resources.GetPromptDefinitionProgressDescription, () => chosenPromptDefinitions = model.GetPromptDefinitionsFromSchema(schema, predicate));
            }
            catch (ProgressCanceledException)
            {
                if (closeDialogOnFailure)
                {
                    DialogResult = DialogResult.Cancel;
                }
            }
            catch (System.Reflection.TargetInvocationException tie)
            {
                var dae = tie.Unwrap() as DataAdapterException;
                if (dae != null)
                {
                    using (var errorDialog = new DataAdapterErrorDialog(dae.Error, false))
                    {
                        errorDialog.ShowDialog(this);
                        if (closeDialogOnFailure)
                        {
                            DialogResult = DialogResult.Cancel;
                        }
                    }
                }
                else
                {
                    throw;
                }
            }
            catch (DataAdapterException dae)
            {
                using (var errorDialog = new DataAdapterErrorDialog(dae.Error, false))
                {
                    errorDialog.ShowDialog(this);
                    if (closeDialogOnFailure)
                    {
                        DialogResult = DialogResult.Cancel;
                    }
                }
            }

            return chosenPromptDefinitions;
        }

        /// <summary>
        /// After confirmation, removes the query from the model by name and rebuilds every list.
        /// Views built on it then show as missing and can be repaired.
        /// </summary>
        private void DeleteCustomQueryToolStripMenuItemClick(object sender, EventArgs e)
        {
            var selectedTag = (SourceTableTag)sourceTablesTreeView.SelectedNode.Tag;
            if (!((selectedTag.Table != null) && selectedTag.Table.IsCustomQuery))
            {
                return;
            }

            if (MessageBoxUtilities.ShowLocalizedQuestionOkCancel(this, Properties.Resources.EditVirtualJoinViewsDialog_DeleteCustomQueryWarning) == DialogResult.OK)
            {
                var customQueriesList = model.ModellingBuilder.CustomQueries;
                var index = customQueriesList.FindIndex(t => t.Name == selectedTag.Table.Name);
                customQueriesList.RemoveAt(index);
                UpdateExtendedSchema();
                RefreshSourceTablesList();
                RefreshVirtualTablesList();
                UpdateButtonStates();
                UpdateColumnsList();
            }
        }

        /// <summary>
        /// Prompting needs an editable view with at least one listed column.
        /// </summary>
        private void DefinePromptingClick(object sender, EventArgs e)
        {
            var selectedNode = virtualTablesTreeView.SelectedNode;
            if (columnsListView.Items.Count == 0 || !TableCanBeEdited(selectedNode))
            {
                return;
            }

            var virtualTableTag = (VirtualTableTag)selectedNode.Tag;
            using (var dialog = new DefinePromptingDialog(model, capabilities.SqlQueryCapabilities, virtualTableTag.VirtualJoinViewBuilder))
            {
                dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// Names in use are the display names of the other tables, compared case-insensitively; the
        /// query's own name is excluded so it can keep it.
        /// </summary>
        private CustomQueryDialog CreateCustomQueryDialog(DataTableSchema schema)
        {
            var usedNames = new HashSet<string>(extendedSchema.Tables.Select(t => t.DisplayName).Where(n => n != schema.DisplayName), StringComparer.OrdinalIgnoreCase);
            return new CustomQueryDialog(schema, usedNames, model, capabilities);
        }

        /// <summary>
        /// Carries a query rename over to the first view built on it, but only if that view is
        /// editable and still has the query's old display name. The new name is made unique against
        /// the views on other base tables.
        /// </summary>
        private void OnCustomQueryRenamed(DataTableSchema query, DataTableSchema previousQuery)
        {
            var vjv = model.ModellingBuilder.VirtualJoinViewBuilders.Find(t => t.BaseTableName == previousQuery.Name);
            if (vjv != null && !model.IsReadOnly(vjv.Id) && vjv.Name == previousQuery.DisplayName)
            {
                vjv.Name = NameString.CreateUniqueName(query.DisplayName, model.ModellingBuilder.VirtualJoinViewBuilders.Where(v => v.BaseTableName != previousQuery.Name).Select(v => v.Name));
            }
        }

        /// <summary>
        /// Designer-generated setup that creates the controls, applies localized resources and
        /// wires the event handlers above. The constructor runs afterwards and overrides the tree
        /// views' ShouldNodeBeExpandable values and the source tree's ShowIcons.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TabularVirtualJoinViewsDialog));
            this.sourceTablesSearchTextBox = new System.Windows.Forms.TextBox();
            this.sourceTablesListLabel = new System.Windows.Forms.Label();
            this.virtualTablesListLabel = new System.Windows.Forms.Label();
            this.columnsListLabel = new System.Windows.Forms.Label();
            this.addTablesButton = new System.Windows.Forms.Button();
            this.removeTablesButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.sourceTableImageList = new System.Windows.Forms.ImageList(this.components);
            this.virtualTableImageList = new System.Windows.Forms.ImageList(this.components);
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.sourceTablesPanel = new System.Windows.Forms.Panel();
            this.TablesToolStrip = new System.Windows.Forms.ToolStrip();
            this.RelationsToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.NewRelationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditRelationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DeleteRelationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CustomQueryToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.NewCustomQueryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditCustomQueryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DeleteCustomQueryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FetchTablesButton = new System.Windows.Forms.ToolStripButton();
            this.sourceTablesTreeView = new CustomizedTreeView();
            this.TablesContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.NewRelationContextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditRelationContextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DeleteRelationContextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditCustomQueryContextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DeleteCustomQueryContextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ExpandAllSourceTablesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CollapseAllSourceTablesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addRemoveTablesPanel = new System.Windows.Forms.Panel();
            this.virtualTablesPanel = new System.Windows.Forms.Panel();
            this.promptToolStrip = new System.Windows.Forms.ToolStrip();
            this.definePromptingButton = new System.Windows.Forms.ToolStripButton();
            this.virtualTablesTreeView = new CustomizedTreeView();
            this.columnsPanel = new System.Windows.Forms.Panel();
            this.columnsListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.ColumnsContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.SelectAllColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DeselectAllColumnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.errorMessageLabel = new System.Windows.Forms.Label();
            this.VirtualTablesContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ModeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.InDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ImportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RemoveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RepairToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PreviewToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.PreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutPanel1.SuspendLayout();
            this.sourceTablesPanel.SuspendLayout();
            this.TablesToolStrip.SuspendLayout();
            this.TablesContextMenu.SuspendLayout();
            this.addRemoveTablesPanel.SuspendLayout();
            this.virtualTablesPanel.SuspendLayout();
            this.promptToolStrip.SuspendLayout();
            this.columnsPanel.SuspendLayout();
            this.ColumnsContextMenu.SuspendLayout();
            this.VirtualTablesContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // sourceTablesSearchTextBox
            // 
            resources.ApplyResources(this.sourceTablesSearchTextBox, "sourceTablesSearchTextBox");
            this.sourceTablesSearchTextBox.Name = "sourceTablesSearchTextBox";
            this.helpProvider.SetShowHelp(this.sourceTablesSearchTextBox, ((bool)(resources.GetObject("sourceTablesSearchTextBox.ShowHelp"))));
            this.sourceTablesSearchTextBox.TextChanged += new System.EventHandler(this.SearchTextBoxTextChanged);
            this.sourceTablesSearchTextBox.Enter += new System.EventHandler(this.SearchTextBoxEnter);
            this.sourceTablesSearchTextBox.Leave += new System.EventHandler(this.SearchTextBoxLeave);
            // 
            // sourceTablesListLabel
            // 
            resources.ApplyResources(this.sourceTablesListLabel, "sourceTablesListLabel");
            this.sourceTablesListLabel.Name = "sourceTablesListLabel";
            this.helpProvider.SetShowHelp(this.sourceTablesListLabel, ((bool)(resources.GetObject("sourceTablesListLabel.ShowHelp"))));
            // 
            // virtualTablesListLabel
            // 
            resources.ApplyResources(this.virtualTablesListLabel, "virtualTablesListLabel");
            this.virtualTablesListLabel.Name = "virtualTablesListLabel";
            // 
            // columnsListLabel
            // 
            resources.ApplyResources(this.columnsListLabel, "columnsListLabel");
            this.columnsListLabel.Name = "columnsListLabel";
            // 
            // addTablesButton
            // 
            resources.ApplyResources(this.addTablesButton, "addTablesButton");
            this.addTablesButton.Name = "addTablesButton";
            this.addTablesButton.UseVisualStyleBackColor = true;
            this.addTablesButton.Click += new System.EventHandler(this.AddTablesButtonClick);
            // 
            // removeTablesButton
            // 
            resources.ApplyResources(this.removeTablesButton, "removeTablesButton");
            this.removeTablesButton.Name = "removeTablesButton";
            this.removeTablesButton.UseVisualStyleBackColor = true;
            this.removeTablesButton.Click += new System.EventHandler(this.RemoveTableClick);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // sourceTableImageList
            // 
            this.sourceTableImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("sourceTableImageList.ImageStream")));
            this.sourceTableImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.sourceTableImageList.Images.SetKeyName(0, "ImportTable.png");
            this.sourceTableImageList.Images.SetKeyName(1, "ImportTableLinked.png");
            // 
            // virtualTableImageList
            // 
            this.virtualTableImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("virtualTableImageList.ImageStream")));
            this.virtualTableImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.virtualTableImageList.Images.SetKeyName(0, "ImportTable.png");
            this.virtualTableImageList.Images.SetKeyName(1, "ImportTableLinked.png");
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.sourceTablesPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.addRemoveTablesPanel, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.virtualTablesPanel, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.columnsPanel, 3, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // sourceTablesPanel
            // 
            this.sourceTablesPanel.Controls.Add(this.TablesToolStrip);
            this.sourceTablesPanel.Controls.Add(this.sourceTablesTreeView);
            this.sourceTablesPanel.Controls.Add(this.sourceTablesListLabel);
            this.sourceTablesPanel.Controls.Add(this.sourceTablesSearchTextBox);
            resources.ApplyResources(this.sourceTablesPanel, "sourceTablesPanel");
            this.sourceTablesPanel.Name = "sourceTablesPanel";
            // 
            // TablesToolStrip
            // 
            resources.ApplyResources(this.TablesToolStrip, "TablesToolStrip");
            this.TablesToolStrip.BackColor = System.Drawing.SystemColors.MenuBar;
            this.TablesToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.TablesToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.RelationsToolStripDropDownButton,
            this.CustomQueryToolStripDropDownButton,
            this.FetchTablesButton});
            this.TablesToolStrip.Name = "TablesToolStrip";
            this.helpProvider.SetShowHelp(this.TablesToolStrip, ((bool)(resources.GetObject("TablesToolStrip.ShowHelp"))));
            // 
            // RelationsToolStripDropDownButton
            // 
            this.RelationsToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.RelationsToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewRelationToolStripMenuItem,
            this.EditRelationToolStripMenuItem,
            this.DeleteRelationToolStripMenuItem});
            this.RelationsToolStripDropDownButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.Relation;
            resources.ApplyResources(this.RelationsToolStripDropDownButton, "RelationsToolStripDropDownButton");
            this.RelationsToolStripDropDownButton.Name = "RelationsToolStripDropDownButton";
            // 
            // NewRelationToolStripMenuItem
            // 
            this.NewRelationToolStripMenuItem.Name = "NewRelationToolStripMenuItem";
            resources.ApplyResources(this.NewRelationToolStripMenuItem, "NewRelationToolStripMenuItem");
            this.NewRelationToolStripMenuItem.Click += new System.EventHandler(this.NewRelationButtonClick);
            // 
            // EditRelationToolStripMenuItem
            // 
            this.EditRelationToolStripMenuItem.Name = "EditRelationToolStripMenuItem";
            resources.ApplyResources(this.EditRelationToolStripMenuItem, "EditRelationToolStripMenuItem");
            this.EditRelationToolStripMenuItem.Click += new System.EventHandler(this.EditRelationButtonClick);
            // 
            // DeleteRelationToolStripMenuItem
            // 
            this.DeleteRelationToolStripMenuItem.Name = "DeleteRelationToolStripMenuItem";
            resources.ApplyResources(this.DeleteRelationToolStripMenuItem, "DeleteRelationToolStripMenuItem");
            this.DeleteRelationToolStripMenuItem.Click += new System.EventHandler(this.DeleteRelationButtonClick);
            // 
            // CustomQueryToolStripDropDownButton
            // 
            this.CustomQueryToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.CustomQueryToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewCustomQueryToolStripMenuItem,
            this.EditCustomQueryToolStripMenuItem,
            this.DeleteCustomQueryToolStripMenuItem});
            this.CustomQueryToolStripDropDownButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.Query;
            resources.ApplyResources(this.CustomQueryToolStripDropDownButton, "CustomQueryToolStripDropDownButton");
            this.CustomQueryToolStripDropDownButton.Name = "CustomQueryToolStripDropDownButton";
            // 
            // NewCustomQueryToolStripMenuItem
            // 
            this.NewCustomQueryToolStripMenuItem.Name = "NewCustomQueryToolStripMenuItem";
            resources.ApplyResources(this.NewCustomQueryToolStripMenuItem, "NewCustomQueryToolStripMenuItem");
            this.NewCustomQueryToolStripMenuItem.Click += new System.EventHandler(this.NewCustomQueryToolStripMenuItemClick);
            // 
            // EditCustomQueryToolStripMenuItem
            // 
            this.EditCustomQueryToolStripMenuItem.Name = "EditCustomQueryToolStripMenuItem";
            resources.ApplyResources(this.EditCustomQueryToolStripMenuItem, "EditCustomQueryToolStripMenuItem");
            this.EditCustomQueryToolStripMenuItem.Click += new System.EventHandler(this.EditCustomQueryToolStripMenuItemClick);
            // 
            // DeleteCustomQueryToolStripMenuItem
            // 
            this.DeleteCustomQueryToolStripMenuItem.Name = "DeleteCustomQueryToolStripMenuItem";
            resources.ApplyResources(this.DeleteCustomQueryToolStripMenuItem, "DeleteCustomQueryToolStripMenuItem");
            this.DeleteCustomQueryToolStripMenuItem.Click += new System.EventHandler(this.DeleteCustomQueryToolStripMenuItemClick);
            // 
            // FetchTablesButton
            // 
            this.FetchTablesButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.FetchTablesButton, "FetchTablesButton");
            this.FetchTablesButton.Name = "FetchTablesButton";
            this.FetchTablesButton.Click += new System.EventHandler(this.OnFetchTablesButtonClick);
            // 
            // sourceTablesTreeView
            // 
            resources.ApplyResources(this.sourceTablesTreeView, "sourceTablesTreeView");
            this.sourceTablesTreeView.ContextMenuStrip = this.TablesContextMenu;
            this.sourceTablesTreeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.sourceTablesTreeView.HideSelection = false;
            this.sourceTablesTreeView.Name = "sourceTablesTreeView";
            this.sourceTablesTreeView.ShouldNodeBeExpandable = null;
            this.helpProvider.SetShowHelp(this.sourceTablesTreeView, ((bool)(resources.GetObject("sourceTablesTreeView.ShowHelp"))));
            this.sourceTablesTreeView.ShowIcons = false;
            this.sourceTablesTreeView.ShowNodeToolTips = true;
            this.sourceTablesTreeView.Deselected += new System.Windows.Forms.TreeViewEventHandler(this.SourceTablesTreeViewSelectedNodeChanged);
            this.sourceTablesTreeView.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.TreeViewBeforeCollapse);
            this.sourceTablesTreeView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewAfterCollapse);
            this.sourceTablesTreeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewAfterExpand);
            this.sourceTablesTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.SourceTablesTreeViewSelectedNodeChanged);
            this.sourceTablesTreeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.SourceTablesTreeViewNodeMouseDoubleClick);
            // 
            // TablesContextMenu
            // 
            this.TablesContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewRelationContextToolStripMenuItem,
            this.EditRelationContextToolStripMenuItem,
            this.DeleteRelationContextToolStripMenuItem,
            this.EditCustomQueryContextToolStripMenuItem,
            this.DeleteCustomQueryContextToolStripMenuItem,
            this.ExpandAllSourceTablesToolStripMenuItem,
            this.CollapseAllSourceTablesToolStripMenuItem});
            this.TablesContextMenu.Name = "TablesContextMenuStrip";
            this.helpProvider.SetShowHelp(this.TablesContextMenu, ((bool)(resources.GetObject("TablesContextMenu.ShowHelp"))));
            resources.ApplyResources(this.TablesContextMenu, "TablesContextMenu");
            // 
            // NewRelationContextToolStripMenuItem
            // 
            this.NewRelationContextToolStripMenuItem.Name = "NewRelationContextToolStripMenuItem";
            resources.ApplyResources(this.NewRelationContextToolStripMenuItem, "NewRelationContextToolStripMenuItem");
            this.NewRelationContextToolStripMenuItem.Click += new System.EventHandler(this.NewRelationButtonClick);
            // 
            // EditRelationContextToolStripMenuItem
            // 
            this.EditRelationContextToolStripMenuItem.Name = "EditRelationContextToolStripMenuItem";
            resources.ApplyResources(this.EditRelationContextToolStripMenuItem, "EditRelationContextToolStripMenuItem");
            this.EditRelationContextToolStripMenuItem.Click += new System.EventHandler(this.EditRelationButtonClick);
            // 
            // DeleteRelationContextToolStripMenuItem
            // 
            this.DeleteRelationContextToolStripMenuItem.Name = "DeleteRelationContextToolStripMenuItem";
            resources.ApplyResources(this.DeleteRelationContextToolStripMenuItem, "DeleteRelationContextToolStripMenuItem");
            this.DeleteRelationContextToolStripMenuItem.Click += new System.EventHandler(this.DeleteRelationButtonClick);
            // 
            // EditCustomQueryContextToolStripMenuItem
            // 
            this.EditCustomQueryContextToolStripMenuItem.Name = "EditCustomQueryContextToolStripMenuItem";
            resources.ApplyResources(this.EditCustomQueryContextToolStripMenuItem, "EditCustomQueryContextToolStripMenuItem");
            this.EditCustomQueryContextToolStripMenuItem.Click += new System.EventHandler(this.EditCustomQueryToolStripMenuItemClick);
            // 
            // DeleteCustomQueryContextToolStripMenuItem
            // 
            this.DeleteCustomQueryContextToolStripMenuItem.Name = "DeleteCustomQueryContextToolStripMenuItem";
            resources.ApplyResources(this.DeleteCustomQueryContextToolStripMenuItem, "DeleteCustomQueryContextToolStripMenuItem");
            this.DeleteCustomQueryContextToolStripMenuItem.Click += new System.EventHandler(this.DeleteCustomQueryToolStripMenuItemClick);
            // 
            // ExpandAllSourceTablesToolStripMenuItem
            // 
            this.ExpandAllSourceTablesToolStripMenuItem.Name = "ExpandAllSourceTablesToolStripMenuItem";
            resources.ApplyResources(this.ExpandAllSourceTablesToolStripMenuItem, "ExpandAllSourceTablesToolStripMenuItem");
            this.ExpandAllSourceTablesToolStripMenuItem.Click += new System.EventHandler(this.ExpandAllSourceTablesToolStripMenuItemClick);
            // 
            // CollapseAllSourceTablesToolStripMenuItem
            // 
            this.CollapseAllSourceTablesToolStripMenuItem.Name = "CollapseAllSourceTablesToolStripMenuItem";
            resources.ApplyResources(this.CollapseAllSourceTablesToolStripMenuItem, "CollapseAllSourceTablesToolStripMenuItem");
            this.CollapseAllSourceTablesToolStripMenuItem.Click += new System.EventHandler(this.CollapseAllSourceTablesToolStripMenuItemClick);
            // 
            // addRemoveTablesPanel
            // 
            this.addRemoveTablesPanel.Controls.Add(this.addTablesButton);
            this.addRemoveTablesPanel.Controls.Add(this.removeTablesButton);
            resources.ApplyResources(this.addRemoveTablesPanel, "addRemoveTablesPanel");
            this.addRemoveTablesPanel.Name = "addRemoveTablesPanel";
            // 
            // virtualTablesPanel
            // 
            this.virtualTablesPanel.Controls.Add(this.promptToolStrip);
            this.virtualTablesPanel.Controls.Add(this.virtualTablesTreeView);
            this.virtualTablesPanel.Controls.Add(this.virtualTablesListLabel);
            resources.ApplyResources(this.virtualTablesPanel, "virtualTablesPanel");
            this.virtualTablesPanel.Name = "virtualTablesPanel";
            // 
            // promptToolStrip
            // 
            resources.ApplyResources(this.promptToolStrip, "promptToolStrip");
            this.promptToolStrip.BackColor = System.Drawing.SystemColors.MenuBar;
            this.promptToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.promptToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.definePromptingButton});
            this.promptToolStrip.Name = "promptToolStrip";
            // 
            // definePromptingButton
            // 
            this.definePromptingButton.BackColor = System.Drawing.SystemColors.MenuBar;
            this.definePromptingButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.definePromptingButton, "definePromptingButton");
            this.definePromptingButton.Name = "definePromptingButton";
            this.definePromptingButton.Click += new System.EventHandler(this.DefinePromptingClick);
            // 
            // virtualTablesTreeView
            // 
            resources.ApplyResources(this.virtualTablesTreeView, "virtualTablesTreeView");
            this.virtualTablesTreeView.CheckBoxes = true;
            this.virtualTablesTreeView.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            this.virtualTablesTreeView.HideSelection = false;
            this.virtualTablesTreeView.LabelEdit = true;
            this.virtualTablesTreeView.Name = "virtualTablesTreeView";
            this.virtualTablesTreeView.ShouldNodeBeExpandable = null;
            this.virtualTablesTreeView.ShowIcons = false;
            this.virtualTablesTreeView.ShowNodeToolTips = true;
            this.virtualTablesTreeView.Deselected += new System.Windows.Forms.TreeViewEventHandler(this.VirtualTablesTreeViewSelectedNodeChanged);
            this.virtualTablesTreeView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.VirtualTablesTreeViewBeforeLabelEdit);
            this.virtualTablesTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.VirtualTablesTreeViewAfterLabelEdit);
            this.virtualTablesTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.VirtualTablesTreeViewAfterCheck);
            this.virtualTablesTreeView.BeforeCollapse += new System.Windows.Forms.TreeViewCancelEventHandler(this.TreeViewBeforeCollapse);
            this.virtualTablesTreeView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewAfterCollapse);
            this.virtualTablesTreeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.TreeViewAfterExpand);
            this.virtualTablesTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.VirtualTablesTreeViewSelectedNodeChanged);
            this.virtualTablesTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.VirtualTablesTreeViewNodeMouseClick);
            this.virtualTablesTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.VirtualTablesTreeViewKeyDown);
            this.virtualTablesTreeView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.VirtualTablesTreeViewKeyUp);
            // 
            // columnsPanel
            // 
            this.columnsPanel.Controls.Add(this.columnsListView);
            this.columnsPanel.Controls.Add(this.columnsListLabel);
            resources.ApplyResources(this.columnsPanel, "columnsPanel");
            this.columnsPanel.Name = "columnsPanel";
            // 
            // columnsListView
            // 
            resources.ApplyResources(this.columnsListView, "columnsListView");
            this.columnsListView.CheckBoxes = true;
            this.columnsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.columnsListView.ContextMenuStrip = this.ColumnsContextMenu;
            this.columnsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.columnsListView.LabelEdit = true;
            this.columnsListView.Name = "columnsListView";
            this.columnsListView.ShowItemToolTips = true;
            this.columnsListView.UseCompatibleStateImageBehavior = false;
            this.columnsListView.View = System.Windows.Forms.View.Details;
            this.columnsListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.ColumnsListViewAfterLabelEdit);
            this.columnsListView.BeforeLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.ColumnsListViewBeforeLabelEdit);
            this.columnsListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.ColumnsListViewItemChecked);
            this.columnsListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ColumnsListViewKeyDown);
            // 
            // ColumnsContextMenu
            // 
            this.ColumnsContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.SelectAllColumnsToolStripMenuItem,
            this.DeselectAllColumnsToolStripMenuItem});
            this.ColumnsContextMenu.Name = "TablesContextMenuStrip";
            this.helpProvider.SetShowHelp(this.ColumnsContextMenu, ((bool)(resources.GetObject("ColumnsContextMenu.ShowHelp"))));
            resources.ApplyResources(this.ColumnsContextMenu, "ColumnsContextMenu");
            this.ColumnsContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.ColumnsContextMenuOpening);
            // 
            // SelectAllColumnsToolStripMenuItem
            // 
            this.SelectAllColumnsToolStripMenuItem.Name = "SelectAllColumnsToolStripMenuItem";
            resources.ApplyResources(this.SelectAllColumnsToolStripMenuItem, "SelectAllColumnsToolStripMenuItem");
            this.SelectAllColumnsToolStripMenuItem.Click += new System.EventHandler(this.SelectAllColumnsToolStripMenuItemClick);
            // 
            // DeselectAllColumnsToolStripMenuItem
            // 
            this.DeselectAllColumnsToolStripMenuItem.Name = "DeselectAllColumnsToolStripMenuItem";
            resources.ApplyResources(this.DeselectAllColumnsToolStripMenuItem, "DeselectAllColumnsToolStripMenuItem");
            this.DeselectAllColumnsToolStripMenuItem.Click += new System.EventHandler(this.DeselectAllColumnsToolStripMenuItemClick);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // errorMessageLabel
            // 
            resources.ApplyResources(this.errorMessageLabel, "errorMessageLabel");
            this.errorMessageLabel.Name = "errorMessageLabel";
            this.helpProvider.SetShowHelp(this.errorMessageLabel, ((bool)(resources.GetObject("errorMessageLabel.ShowHelp"))));
            // 
            // VirtualTablesContextMenu
            // 
            this.VirtualTablesContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ModeToolStripMenuItem,
            this.RemoveToolStripMenuItem,
            this.RepairToolStripMenuItem,
            this.PreviewToolStripSeparator,
            this.PreviewToolStripMenuItem});
            this.VirtualTablesContextMenu.Name = "virtualTablesContextMenu";
            resources.ApplyResources(this.VirtualTablesContextMenu, "VirtualTablesContextMenu");
            this.VirtualTablesContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.VirtualTablesContextMenuOpening);
            // 
            // ModeToolStripMenuItem
            // 
            this.ModeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AllToolStripMenuItem,
            this.InDatabaseToolStripMenuItem,
            this.ImportToolStripMenuItem});
            this.ModeToolStripMenuItem.Name = "ModeToolStripMenuItem";
            resources.ApplyResources(this.ModeToolStripMenuItem, "ModeToolStripMenuItem");
            // 
            // AllToolStripMenuItem
            // 
            this.AllToolStripMenuItem.Name = "AllToolStripMenuItem";
            resources.ApplyResources(this.AllToolStripMenuItem, "AllToolStripMenuItem");
            this.AllToolStripMenuItem.Click += new System.EventHandler(this.AllToolStripMenuItemClick);
            // 
            // InDatabaseToolStripMenuItem
            // 
            this.InDatabaseToolStripMenuItem.Name = "InDatabaseToolStripMenuItem";
            resources.ApplyResources(this.InDatabaseToolStripMenuItem, "InDatabaseToolStripMenuItem");
            this.InDatabaseToolStripMenuItem.Click += new System.EventHandler(this.InDatabaseToolStripMenuItemClick);
            // 
            // ImportToolStripMenuItem
            // 
            this.ImportToolStripMenuItem.Name = "ImportToolStripMenuItem";
            resources.ApplyResources(this.ImportToolStripMenuItem, "ImportToolStripMenuItem");
            this.ImportToolStripMenuItem.Click += new System.EventHandler(this.ImportToolStripMenuItemClick);
            // 
            // RemoveToolStripMenuItem
            // 
            this.RemoveToolStripMenuItem.Name = "RemoveToolStripMenuItem";
            resources.ApplyResources(this.RemoveToolStripMenuItem, "RemoveToolStripMenuItem");
            this.RemoveToolStripMenuItem.Click += new System.EventHandler(this.RemoveTableClick);
            // 
            // RepairToolStripMenuItem
            // 
            this.RepairToolStripMenuItem.Name = "RepairToolStripMenuItem";
            resources.ApplyResources(this.RepairToolStripMenuItem, "RepairToolStripMenuItem");
            this.RepairToolStripMenuItem.Click += new System.EventHandler(this.RepairToolStripMenuItemClick);
            // 
            // PreviewToolStripSeparator
            // 
            this.PreviewToolStripSeparator.Name = "PreviewToolStripSeparator";
            resources.ApplyResources(this.PreviewToolStripSeparator, "PreviewToolStripSeparator");
            // 
            // PreviewToolStripMenuItem
            // 
            this.PreviewToolStripMenuItem.Name = "PreviewToolStripMenuItem";
            resources.ApplyResources(this.PreviewToolStripMenuItem, "PreviewToolStripMenuItem");
            this.PreviewToolStripMenuItem.Click += new System.EventHandler(this.PreviewClick);
            // 
            // TabularVirtualJoinViewsDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.errorMessageLabel);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TabularVirtualJoinViewsDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.AddVirtualJoinViewsDialogLoad);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.sourceTablesPanel.ResumeLayout(false);
            this.sourceTablesPanel.PerformLayout();
            this.TablesToolStrip.ResumeLayout(false);
            this.TablesToolStrip.PerformLayout();
            this.TablesContextMenu.ResumeLayout(false);
            this.addRemoveTablesPanel.ResumeLayout(false);
            this.virtualTablesPanel.ResumeLayout(false);
            this.virtualTablesPanel.PerformLayout();
            this.promptToolStrip.ResumeLayout(false);
            this.promptToolStrip.PerformLayout();
            this.columnsPanel.ResumeLayout(false);
            this.columnsPanel.PerformLayout();
            this.ColumnsContextMenu.ResumeLayout(false);
            this.VirtualTablesContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Container that owns the image list and the context menus; Dispose disposes it.
        /// </summary>
        private IContainer components;
        private TextBox sourceTablesSearchTextBox;
        private Label sourceTablesListLabel;
        private Label virtualTablesListLabel;
        private Label columnsListLabel;
        private Button addTablesButton;
        private Button removeTablesButton;
        private Button okButton;
        private Button helpButton;
        private Button cancelButton;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel sourceTablesPanel;
        private Panel addRemoveTablesPanel;
        private Panel virtualTablesPanel;
        private Panel columnsPanel;
        private DxpHelpProvider helpProvider;
        private ImageList sourceTableImageList;
        private ImageList virtualTableImageList;
        private CustomizedTreeView sourceTablesTreeView;
        private CustomizedTreeView virtualTablesTreeView;
        private ListView columnsListView;
        private ColumnHeader columnHeader1;
        private ContextMenuStrip VirtualTablesContextMenu;
        private ToolStripMenuItem RemoveToolStripMenuItem;
        private ToolStripMenuItem RepairToolStripMenuItem;
        private ToolStrip TablesToolStrip;
        private ToolStripDropDownButton RelationsToolStripDropDownButton;
        private ToolStripDropDownButton CustomQueryToolStripDropDownButton;
        private ToolStripButton FetchTablesButton;
        private ToolStripMenuItem NewRelationToolStripMenuItem;
        private ToolStripMenuItem EditRelationToolStripMenuItem;
        private ToolStripMenuItem DeleteRelationToolStripMenuItem;
        private ToolStripMenuItem NewCustomQueryToolStripMenuItem;
        private ToolStripMenuItem EditCustomQueryToolStripMenuItem;
        private ToolStripMenuItem DeleteCustomQueryToolStripMenuItem;
        private ContextMenuStrip TablesContextMenu;
        private ToolStripMenuItem EditRelationContextToolStripMenuItem;
        private ToolStripMenuItem DeleteRelationContextToolStripMenuItem;
        private ToolStripMenuItem EditCustomQueryContextToolStripMenuItem;
        private ToolStripMenuItem DeleteCustomQueryContextToolStripMenuItem;
        private ToolStripMenuItem NewRelationContextToolStripMenuItem;
        private ContextMenuStrip ColumnsContextMenu;
        private ToolStripMenuItem SelectAllColumnsToolStripMenuItem;
        private ToolStripMenuItem DeselectAllColumnsToolStripMenuItem;
        private ToolStripMenuItem ExpandAllSourceTablesToolStripMenuItem;
        private ToolStripMenuItem CollapseAllSourceTablesToolStripMenuItem;
        private ToolStripMenuItem ModeToolStripMenuItem;
        private ToolStripMenuItem AllToolStripMenuItem;
        private ToolStripMenuItem InDatabaseToolStripMenuItem;
        private ToolStripMenuItem ImportToolStripMenuItem;
        private Label errorMessageLabel;
        private ToolStripMenuItem PreviewToolStripMenuItem;
        private ToolStripSeparator PreviewToolStripSeparator;
        private ToolStrip promptToolStrip;
        private ToolStripButton definePromptingButton;

        /// <summary>
        /// Grouping key for source tables. Two keys are equal when position and name match, so all
        /// custom queries land in one group. The hash mixes the position with the ordinal hash of
        /// the name when present, matching the ordinal string comparison in Equals.
        /// </summary>
        private sealed class GroupInfo
        {
            public GroupInfo(DataTableSchema table)
            {
                Name = GetGroupName(table);
                Position = GetGroupPosition(table);
            }

            public string Name { get; private set; }
            public int Position { get; private set; }

            public override bool Equals(object obj)
            {
                var other = obj as GroupInfo;
                if (other == null)
                    return false;
                return Position == other.Position && Name == other.Name;
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hash = 23;
                    hash = hash * 37 + Position.GetHashCode();
                    if (Name != null)
                    {
                        hash = hash * 37 + StringComparer.Ordinal.GetHashCode(Name);
                    }
                    return hash;
                }
            }
        }

        /// <summary>
        /// Tag of a group node; holds a copy of the group's tables so that all of them can be added
        /// at once.
        /// </summary>
        private sealed class SourceGroupTag
        {
            public SourceGroupTag(IEnumerable<DataTableSchema> tables)
            {
                Tables = new ImmutableList<DataTableSchema>(tables);
            }

            public IList<DataTableSchema> Tables { get; private set; }
        }

        /// <summary>
        /// Tag of a source table node: the table and, for nodes reached through a relation, that
        /// relation's name, which is null at the top level.
        /// </summary>
        private sealed class SourceTableTag
        {
            private readonly DataTableSchema table;
            private readonly string relationName;

            public SourceTableTag(DataTableSchema table)
            {
                this.table = table;
                this.relationName = null;
            }

            public SourceTableTag(DataTableSchema table, string relationName)
            {
                this.table = table;
                this.relationName = relationName;
            }

            public DataTableSchema Table => table;
            public string RelationName => relationName;
        }

        /// <summary>
        /// Tag of a virtual tree node: the view builder and the relation paths the node stands for,
        /// stored as immutable copies. A normal node has one path; a stale node holds every builder
        /// path at or below its own.
        /// </summary>
        private sealed class VirtualTableTag
        {
            private readonly VirtualJoinViewBuilder virtualJoinViewBuilder;
            private readonly List<VirtualJoinViewRelationPath> relationPaths;

            public VirtualTableTag(VirtualJoinViewBuilder builder, IEnumerable<MutableVirtualJoinViewRelationPath> mutableRelationPaths)
            {
                virtualJoinViewBuilder = builder;

                relationPaths = new List<VirtualJoinViewRelationPath>();
                foreach (var path in mutableRelationPaths)
                {
                    relationPaths.Add(path.AsImmutable());
                }
            }

            public VirtualJoinViewBuilder VirtualJoinViewBuilder => virtualJoinViewBuilder;
            public List<VirtualJoinViewRelationPath> RelationPaths => relationPaths;
        }

        /// <summary>
        /// Tag of a column row; names the column to the builder by relation path and origin name,
        /// which stay the same when the column's display name is changed.
        /// </summary>
        private sealed class VirtualColumnTag
        {
            private readonly VirtualJoinViewBuilder virtualJoinViewBuilder;
            private readonly IReadOnlyList<string> relationPath;
            private readonly string externalName;

            public VirtualColumnTag(VirtualJoinViewBuilder virtualJoinViewBuilder, IReadOnlyList<string> relationPath, string externalName)
            {
                this.virtualJoinViewBuilder = virtualJoinViewBuilder;
                this.relationPath = relationPath;
                this.externalName = externalName;
            }

            public VirtualJoinViewBuilder VirtualJoinViewBuilder => virtualJoinViewBuilder;
            public IReadOnlyList<string> RelationPath => relationPath;
            public string ExternalName => externalName;
        }
    }
}
