/*
 * Edits the columns of the virtual join view selected in the tree: renaming, showing and hiding
 * columns and hierarchies, primary keys, import modes, prompting and tooltips, plus the OK step
 * that fetches adapter schema info and prompt definitions before the form may close. Handlers
 * write straight into the VirtualJoinViewBuilder held by the tree node or list item tag, then call
 * UpdateColumnsList or UpdateButtonStates to redraw. While isPopulatingColumnList is set,
 * ColumnsListViewItemChecked ignores check changes, and while activeDataTypeRowIndex is not -1 no
 * column tooltip is shown. Busy counters may change from any thread; indicator updates are
 * marshalled to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access
{
    internal partial class TabularVirtualJoinViewsDialog2 : Form
    {
        /// <summary>
        /// Walks the tree depth-first and retitles every node whose only relation path ends in a
        /// relation whose left table is the renamed query. The extended schema is built once at the
        /// top call and passed down, so recursion does not rebuild it.
        /// </summary>
        private void UpdateRelatedNodeTexts(
            DataTableSchema renamedCustomQuery,
            TreeNodeCollection nodes = null,
            DataSchema extendedSchema = null)
        {
            nodes = nodes ?? virtualTablesTreeView.Nodes;
            extendedSchema = extendedSchema ?? model.BuildExtendedSchema();

            foreach (TreeNode node in nodes)
            {
                VirtualTableTag tag = (VirtualTableTag)node.Tag;
                DataRelationSchema relation;
                // Only nodes with exactly one non-empty relation path qualify. Nodes with several
                // paths, or with an empty path, keep their text. Example: a path ending in
                // relation R whose left table is the renamed query gets its text recomputed from
                // R.
                if (tag.RelationPaths.Count == 1 && tag.RelationPaths[0].RelationNames.Any() &&
                    extendedSchema.Relations.TryGet(tag.RelationPaths[0].RelationNames.Last(), out relation) &&
                    relation.LeftTable.Name == renamedCustomQuery.Name)
                {
                    node.Text = VirtualJoinViewsModel.GetUnambiguousTableName(relation, false, extendedSchema);
                }

                // Recursion runs whether or not this node matched, so children of unaffected
                // parents are still checked.
                UpdateRelatedNodeTexts(renamedCustomQuery, node.Nodes, extendedSchema);
            }
        }

        /// <summary>
        /// Tooltips always refresh. Button states and the columns list show only the selected node,
        /// so they are refreshed only when this node is selected.
        /// </summary>
        private void AfterVirtualTableNodeUpdated(TreeNode node)
        {
            UpdateVirtualTableTooltip(node);
            UpdateEditModeToolTip();
            if (node.IsSelected)
            {
                UpdateButtonStates();
                UpdateColumnsList(false);
            }
        }

        private void AllToolStripMenuItemClick(object sender, EventArgs e)
        {
            // Combining both flags allows import and in-database use together.
            SetAllowedImportModes(AllowedImportModes.Import | AllowedImportModes.InDatabase);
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
        /// Does nothing without a selected node or tag. The modes go straight into the builder, and
        /// only the buttons are refreshed.
        /// </summary>
        private void SetAllowedImportModes(AllowedImportModes modes)
        {
            if (virtualTablesTreeView.SelectedNode == null)
            {
                return;
            }

            VirtualTableTag tag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
            if (tag == null)
            {
                return;
            }

            tag.VirtualJoinViewBuilder.AllowedImportModes = modes;
            UpdateButtonStates();
        }

        /// <summary>
        /// When the current table's primary key cannot be edited, both items are disabled.
        /// Otherwise Set depends on the selected non-hierarchy columns, and Remove depends on
        /// whether the key has any columns.
        /// </summary>
        private void PrimaryKeyMenuOpening(object sender, EventArgs e)
        {
            if (!IsCurrentTablePrimaryKeyEditable())
            {
                setPrimaryKeyToolStripMenuItem.Enabled = false;
                removePrimaryKeyToolStripMenuItem.Enabled = false;
                return;
            }

            VirtualTableTag tag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
            setPrimaryKeyToolStripMenuItem.Enabled = CanSetPrimaryKey(GetSelectedVirtualColumnTags());
            removePrimaryKeyToolStripMenuItem.Enabled = tag.VirtualJoinViewBuilder.PrimaryKeyColumns.Any();
        }

        /// <summary>
        /// Replaces the whole key with the selected non-hierarchy columns rather than appending to
        /// it. Each becomes a ColumnPath of external name and relation path. tags[0] needs at least
        /// one such column; the item's enabled state comes from CanSetPrimaryKey on this same list.
        /// </summary>
        private void SetPrimaryKeyMenuItemClick(object sender, EventArgs e)
        {
            IList<VirtualColumnTag> tags = GetSelectedVirtualColumnTags();

            VirtualJoinViewBuilder builder = tags[0].VirtualJoinViewBuilder;
            builder.PrimaryKeyColumns.Clear();
            builder.PrimaryKeyColumns.AddRange(
                tags.Select(
                    tag => new ColumnPath(tag.ExternalName, tag.RelationPath)));

            // Rebuilds the list so the primary key icons reflect the new key.
            UpdateColumnsList(true);
        }

        /// <summary>
        /// Hierarchy rows are dropped, so selecting only hierarchies yields an empty list.
        /// </summary>
        private IList<VirtualColumnTag> GetSelectedVirtualColumnTags()
        {
            return columnsListView.SelectedItems.Cast<ListViewItem>()
                .Select(i => (VirtualColumnTag)i.Tag)
                .Where(t => !t.IsHierarchy)
                .ToList();
        }

        private void RemovePrimaryKeyMenuItemClick(object sender, EventArgs e)
        {
            VirtualTableTag tag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
            tag.VirtualJoinViewBuilder.PrimaryKeyColumns.Clear();

            UpdateColumnsList(true);
        }

        /// <summary>
        /// F2 starts an in-place rename under the same conditions as the Rename menu item: exactly
        /// one row selected and an editable table.
        /// </summary>
        private void ColumnsListViewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F2)
            {
                if (columnsListView.SelectedItems.Count == 1 && IsCurrentTableEditable())
                {
                    columnsListView.SelectedItems[0].BeginEdit();
                }
            }
        }

        private void RenameToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (columnsListView.SelectedItems.Count == 1 && IsCurrentTableEditable())
            {
                columnsListView.SelectedItems[0].BeginEdit();
            }
        }

        /// <summary>
        /// Cancelling here stops the label editor from opening on a read-only table.
        /// </summary>
        private void ColumnsListViewBeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (!IsCurrentTableEditable())
            {
                e.CancelEdit = true;
            }
        }

        /// <summary>
        /// A null label, which WinForms passes when editing is cancelled, is treated as empty.
        /// Blank or unchanged names cancel silently. The duplicate check compares with every row's
        /// text using ordinal string equality, so "Total" and "total" do not clash. Example: "
        /// Total " trims to "Total"; if another row shows "Total", an error appears and the edit is
        /// cancelled.
        /// </summary>
        private void ColumnsListViewAfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            string newName = (e.Label ?? string.Empty).Trim();
            if (newName.Length == 0 || newName == columnsListView.Items[e.Item].Text)
            {
                e.CancelEdit = true;
                return;
            }

            if (columnsListView.Items.Cast<ListViewItem>().Select(item => item.Text).Contains(newName))
            {
                MessageBoxUtilities.ShowLocalizedError(
                    this,
                    Resources.VirtualJoinViewColumnRenameDuplicateName,
                    newName);
                e.CancelEdit = true;
                return;
            }

            VirtualColumnTag tag = (VirtualColumnTag)columnsListView.Items[e.Item].Tag;
            // Hierarchies and columns are renamed by separate builder methods, each keyed by
            // relation path and current external name.
            if (tag.IsHierarchy)
            {
                tag.VirtualJoinViewBuilder.RenameHierarchy(tag.RelationPath, tag.ExternalName, newName);
            }
            else
            {
                tag.VirtualJoinViewBuilder.RenameColumn(tag.RelationPath, tag.ExternalName, newName);
            }

            // Rebuilding the list shows the name as the builder now holds it.
            UpdateColumnsList(true);
        }

        /// <summary>
        /// ItemChecked fires after the state has changed, so e.Item.Checked is the new state. If
        /// ToggleVisibility refuses, the check is reverted. That revert raises ItemChecked again,
        /// which writes the original visibility back to the builder. Primary key icons are
        /// recomputed only for key columns, because their status can switch between shown and
        /// hidden.
        /// </summary>
        private void ColumnsListViewItemChecked(object sender, ItemCheckedEventArgs e)
        {
            if (isPopulatingColumnList)
            {
                return;
            }

            VirtualColumnTag tag = (VirtualColumnTag)e.Item.Tag;

            if (IsCurrentTableEditable())
            {
                if (!ToggleVisibility(e.Item))
                {
                    e.Item.Checked = !e.Item.Checked;
                }

                if (tag.PrimaryKeyStatus != PrimaryKeyStatus.None)
                {
                    UpdatePrimaryKeyIcons();
                }
            }
            else
            {
                // On a read-only table the click is undone. The flag makes the re-raised
                // ItemChecked return at once instead of looping.
                isPopulatingColumnList = true;
                e.Item.Checked = !e.Item.Checked;
                isPopulatingColumnList = false;
            }
        }

        /// <summary>
        /// Hierarchy changes always succeed. Column changes return false when the user declines
        /// hiding dependent hierarchies.
        /// </summary>
        private bool ToggleVisibility(ListViewItem item)
        {
            var tag = (VirtualColumnTag)item.Tag;

            if (tag.IsHierarchy)
            {
                SetHierarchyVisible(tag, item.Checked);
                return true;
            }

            return SetColumnVisible(tag, item.Text, item.Checked);
        }

        /// <summary>
        /// A hierarchy looks its definition up on the left table of the last relation in its path,
        /// or on the base table when the path is empty. Showing it first checks every non-hierarchy
        /// column on the same path that it contains. Each of those assignments raises ItemChecked
        /// and shows that column in the builder. Hiding a hierarchy leaves its columns as they are.
        /// </summary>
        private void SetHierarchyVisible(VirtualColumnTag tag, bool visible)
        {
            if (visible)
            {
                DataSchema extendedSchema = model.BuildExtendedSchema();
                DataHierarchySchema hierarchy = (tag.RelationPath.Any()
                    ? extendedSchema.Relations[tag.RelationPath.Last()].LeftTable
                    : extendedSchema.Tables[tag.VirtualJoinViewBuilder.BaseTableName]).Hierarchies[tag.ExternalName];
                foreach (ListViewItem item in columnsListView.Items)
                {
                    VirtualColumnTag colTag = (VirtualColumnTag)item.Tag;
                    if (!colTag.IsHierarchy && colTag.IsFromRelationPath(tag.RelationPath)
                        && hierarchy.ContainsColumn(colTag.ExternalName))
                    {
                        item.Checked = true;
                    }
                }
            }

            tag.VirtualJoinViewBuilder.SetHierarchyVisible(tag.RelationPath, tag.ExternalName, visible);
        }

        /// <summary>
        /// Hiding a column first collects the checked hierarchies on the same relation path that
        /// use it. If any exist, the user must confirm, because they are hidden too. Showing a
        /// column, or hiding one no hierarchy uses, goes straight to the builder.
        /// </summary>
        private bool SetColumnVisible(VirtualColumnTag tag, string displayName, bool visible)
        {
            if (!visible)
            {
                DataSchema extendedSchema = model.BuildExtendedSchema();
                DataTableSchema table = tag.RelationPath.Any()
                    ? extendedSchema.Relations[tag.RelationPath.Last()].LeftTable
                    : extendedSchema.Tables[tag.VirtualJoinViewBuilder.BaseTableName];
                List<ListViewItem> dependentHierarchies = new List<ListViewItem>();

                foreach (ListViewItem item in columnsListView.Items)
                {
                    VirtualColumnTag itemTag = (VirtualColumnTag)item.Tag;
                    if (itemTag.IsHierarchy && item.Checked && itemTag.IsFromRelationPath(tag.RelationPath)
                        && table.Hierarchies[itemTag.ExternalName].Columns.Any(c => c.Name == tag.ExternalName))
                    {
                        dependentHierarchies.Add(item);
                    }
                }

                if (dependentHierarchies.Any())
                {
                    // One hierarchy name per line, for example "Geography" and "Calendar" on two
                    // lines, fills the confirmation message.
                    string namesString =
                        string.Join(Environment.NewLine, dependentHierarchies.Select(h => h.Text));
                    if (MessageBoxUtilities.ShowLocalizedQuestionYesNo(
                        this,
                        Resources.TabularVirtualJoinViewsDialog2_HidingColumnHidesHierarchies,
                        displayName,
                        namesString) == DialogResult.No)
                    {
                        // False makes ColumnsListViewItemChecked re-check the item, so the column
                        // stays visible.
                        return false;
                    }
                    else
                    {
                        foreach (ListViewItem item in dependentHierarchies)
                        {
                            // Each uncheck raises ItemChecked, which hides that hierarchy in the
                            // builder before the column itself is hidden.
                            item.Checked = false;
                        }

                        tag.VirtualJoinViewBuilder.SetColumnVisible(
                            tag.RelationPath,
                            tag.ExternalName,
                            false);
                        return true;
                    }
                }
            }

            tag.VirtualJoinViewBuilder.SetColumnVisible(tag.RelationPath, tag.ExternalName, visible);
            return true;
        }

        /// <summary>
        /// Picks the tooltip by the sub-item under the mouse: the item tooltip for the name, prompt
        /// or key status for the icon column, or a data type note.
        /// </summary>
        private void OnProvideColumnToolTip(object sender, ProvideToolTipEventArgs e)
        {
            if (activeDataTypeRowIndex != -1)
            {
                // Do not display tooltip if there is an edit cell active.
                return;
            }

            ListViewHitTestInfo info = columnsListView.HitTest(e.MousePosition);
            if (info.Item != null)
            {
                VirtualColumnTag tag = (VirtualColumnTag)info.Item.Tag;

                int columnIndex = info.Item.SubItems.IndexOf(info.SubItem);

                if (columnIndex == 0) // Name
                {
                    e.Tooltip = info.Item.ToolTipText;
                }
                else if (columnIndex == this.columnIconsColumnIndex) // Prompt icon and primary key icon
                {
                    if (tag.PromptDefinition != null)
                    {
                        // The key icon is taken to fill the rightmost bitmap-width pixels of the
                        // list. Example: client width 400 and bitmap width 16 give the prompt
                        // tooltip for X below 384, while X of 384 or more falls through to the key
                        // status tooltip.
                        bool noPrimaryKeyIconShown = tag.PrimaryKeyStatus == PrimaryKeyStatus.None
                            || e.MousePosition.X < columnsListView.ClientSize.Width - this.primaryKeyBitmapEnabled.Width;
                        if (noPrimaryKeyIconShown)
                        {
                            e.Tooltip = info.Item.Checked
                                ? Resources.TabularVirtualJoinViewsDialog2_ColumnPromptDefinedToolTip
                                : Resources.TabularVirtualJoinViewsDialog2_ColumnRemovedPromptDefinedToolTip;
                            return;
                        }
                    }

                    // PrimaryKeyStatus.None matches no case, so no tooltip is set.
                    switch (tag.PrimaryKeyStatus)
                    {
                        case PrimaryKeyStatus.AdapterPrimaryKey:
                            e.Tooltip = Resources.PrimaryKeyStatusAdapter;
                            break;
                        case PrimaryKeyStatus.CustomPrimaryKey:
                            e.Tooltip = Resources.PrimaryKeyStatusCustom;
                            break;
                        case PrimaryKeyStatus.ColumnHidden:
                            e.Tooltip = Resources.PrimaryKeyStatusHidden;
                            break;
                        case PrimaryKeyStatus.ColumnMissing:
                            e.Tooltip = Resources.PrimaryKeyStatusMissing;
                            break;
                    }
                }
                else if (columnIndex == this.columnTypesColumnIndex)
                {
                    // The note appears when this view allows changing data types but this source
                    // column's value type cannot be changed. Otherwise the item's own tooltip is
                    // shown.
                    if (SupportsChangeDataType(tag.VirtualJoinViewBuilder.Id)
                        && !CanChangeDataType(tag.SourceColumn.ValueType))
                    {
                        e.Tooltip = Resources.VjvColumnChangeDataTypeNotSupported;
                    }
                    else
                    {
                        e.Tooltip = info.Item.ToolTipText;
                    }
                }
            }
        }

        /// <summary>
        /// The name column shows the item tooltip. Any other column shows the prompt note only for
        /// parameters that have a prompt.
        /// </summary>
        private void OnProvideParameterToolTip(object sender, ProvideToolTipEventArgs e)
        {
            ListViewHitTestInfo info = parametersListView.HitTest(e.MousePosition);
            if (info.Item != null)
            {
                int columnIndex = info.Item.SubItems.IndexOf(info.SubItem);
                if (columnIndex == 0) // Name
                {
                    e.Tooltip = info.Item.ToolTipText;
                }
                else if (((ParameterTag)info.Item.Tag).HasPrompt)
                {
                    e.Tooltip = Resources.TabularVirtualJoinViewsDialog2_ParameterPromptDefinedToolTip;                    
                }
            }
        }

        /// <summary>
        /// Does nothing for an empty column list or a table that cannot be edited. The columns are
        /// reloaded only when the prompting dialog closes with OK.
        /// </summary>
        private void DefinePromptingClick(object sender, EventArgs e)
        {
            TreeNode node = virtualTablesTreeView.SelectedNode;

            if (columnsListView.Items.Count == 0 || !TableCanBeEdited(node))
            {
                return;
            }

            VirtualTableTag tag = (VirtualTableTag) node.Tag;

            using (var dialog = new DefinePromptingDialog(
                model, Capabilities.SqlQueryCapabilities, tag.VirtualJoinViewBuilder))
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    UpdateColumnsList(false);
                }
            }
        }

        /// <summary>
        /// Recomputes each row's key status against one extended schema. Each tag is replaced by a
        /// new VirtualColumnTag that copies every field but the status. Invalidate repaints the
        /// icons without rebuilding the list.
        /// </summary>
        private void UpdatePrimaryKeyIcons()
        {
            DataSchema extendedSchema = model.BuildExtendedSchema();

            foreach (ListViewItem item in columnsListView.Items)
            {
                VirtualColumnTag tag = (VirtualColumnTag)item.Tag;
                PrimaryKeyStatus status = GetPrimaryKeyStatus(
                    tag.VirtualJoinViewBuilder,
                    tag.RelationPath,
                    tag.ExternalName,
                    extendedSchema);
                item.Tag = new VirtualColumnTag(
                    tag.VirtualJoinViewBuilder,
                    tag.SourceColumn,
                    tag.RelationPath,
                    tag.ExternalName,
                    tag.IsHierarchy,
                    status,
                    tag.CurrentDataType,
                    tag.PromptDefinition);
            }

            columnsListView.Invalidate();
        }

        /// <summary>
        /// Trims the schema and builds the extended schema, then fetches adapter schema info and,
        /// from it, prompt definitions inside a progress operation, checking for cancellation
        /// between steps. Cancellation, an adapter error, a failed cleanup or declined sync options
        /// each reset DialogResult to None, which keeps the modal form open.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            model.TrimDataSchema();
            DataSchema extendedSchema = model.BuildExtendedSchema();
            DataAdapterMethodResult<AdapterSchemaInfo> adapterSchemaInfoResult = null;
            DataAdapterMethodResult<IReadOnlyList<PromptDefinition>> promptDefResult = null;

            try
            {
                DataAdapterUtilities.ExecuteProgressOperation(
                    model.ExecutionContext,
                    Resources.GetSchemaProgressTitle,
                    Resources.GetSchemaProgressDescription,
                    () =>
                    {
                        ProgressService.CurrentProgress.CheckCancel();

                        adapterSchemaInfoResult = model.DataSource.DataSourceLink.GetAdapterSchemaInfo(
                            model.ExecutionContext,
                            model.TransientCredentials,
                            null,
                            extendedSchema);
                        // An unsuccessful schema fetch returns early, so prompt definitions are
                        // never requested and promptDefResult stays null. The check below reads
                        // promptDefResult only when the schema result has no Error.
                        if (!adapterSchemaInfoResult.Successful)
                        {
                            return;
                        }

                        var adapterDataSchema = new AdapterDataSchema(
                            extendedSchema,
                            adapterSchemaInfoResult.Content);

                        ProgressService.CurrentProgress.CheckCancel();

                        promptDefResult = model.DataSource.DataSourceLink.GetPromptDefinitions(
                            model.ExecutionContext,
                            model.TransientCredentials,
                            adapterDataSchema,
                            cancellationTokenSource.Token);
                    });
            }
            catch (ProgressCanceledException)
            {
                DialogResult = DialogResult.None;
                return;
            }

            if (adapterSchemaInfoResult.Error != null || promptDefResult.Error != null)
            {
                using (var dialog = new DataAdapterErrorDialog(
                    adapterSchemaInfoResult.Error ?? promptDefResult.Error, false))
                {
                    dialog.ShowDialog(this);
                    DialogResult = DialogResult.None;
                }

                return;
            }

            // The fetched schema info is stored on the modelling builder before prompt definitions
            // are cleaned up.
            model.ModellingBuilder.AdapterDataSchema.AdapterSchemaInfo = adapterSchemaInfoResult.Content;

            // CleanUpPromptDefinitions reports per-view problems through ShowError, which lets the
            // user open the prompting dialog for that view.
            var showError = new Action<VirtualJoinViewBuilder, string, object[]>(ShowError);
            if (!model.CleanUpPromptDefinitions(promptDefResult.Content, showError))
            {
                DialogResult = DialogResult.None;
                return;
            }

            // Sync options come last; declining them keeps the form open with every earlier change
            // in place.
            if (!DataAdapterUtilities.PromptForSyncOptions(model))
            {
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Asks a yes/no question. On Yes, opens the prompting dialog for the named view. The
        /// columns list is reloaded only when that view, matched by Id, is the one selected in the
        /// tree.
        /// </summary>
        private void ShowError(VirtualJoinViewBuilder viewBuilder, string message, params object[] messageArgs)
        {
            if (MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, message, messageArgs) == DialogResult.Yes)
            {
                using (var dialog = new DefinePromptingDialog(
                    model, Capabilities.SqlQueryCapabilities, viewBuilder))
                {
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        TreeNode node = virtualTablesTreeView.SelectedNode;
                        if (node != null && ((VirtualTableTag)node.Tag).VirtualJoinViewBuilder.Id == viewBuilder.Id)
                        {
                            UpdateColumnsList(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Interlocked keeps the counter correct when several threads change it.
        /// UpdateBusyIndicators then marshals the redraw to the UI thread.
        /// </summary>
        private void IncrementSourceTablesBusyCount()
        {
            Interlocked.Increment(ref sourceTablesBusyCount);

            UpdateBusyIndicators();
        }

        private void DecrementSourceTablesBusyCount()
        {
            Interlocked.Decrement(ref sourceTablesBusyCount);

            UpdateBusyIndicators();
        }

        private void IncrementViewsBusyCount()
        {
            Interlocked.Increment(ref viewsBusyCount);

            UpdateBusyIndicators();
        }

        private void DecrementViewsBusyCount()
        {
            Interlocked.Decrement(ref viewsBusyCount);

            UpdateBusyIndicators();
        }

        /// <summary>
        /// BeginInvoke queues the update on the UI thread without blocking the caller, and a
        /// disposed form is skipped. An indicator stays busy while its count is above zero.
        /// Example: two increments and one decrement leave it busy.
        /// </summary>
        private void UpdateBusyIndicators()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(UpdateBusyIndicators));
            }
            else if (!IsDisposed)
            {
                sourceTablesBusyIndicator.Busy = sourceTablesBusyCount > 0;
                viewsBusyIndicator.Busy = viewsBusyCount > 0;

                UpdateButtonStates();
            }
        }
    }
}
