/*
 * Part of a dialog that builds virtual join views over a data source's tables. It derives the
 * enabled and visible state of buttons and menu items from busy counters, the selected node in the
 * virtual tables tree, the source's capabilities and the model's close check. Source tables and
 * capabilities are loaded on a background task and applied on the UI thread, and source-table
 * searches run the same way with their own cancellation. Each background chain increments a busy
 * counter first and decrements it in a final continuation that runs however the earlier tasks
 * ended, so controls stay disabled while work is pending.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Dialogs;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Access
{
	internal partial class TabularVirtualJoinViewsDialog2 : Form
	{
		/// <summary>
		/// Returns AdapterPrimaryKey or ColumnHidden only for a column on the base table itself
		/// (empty relation path) that belongs to the base table's own key, depending on whether
		/// every key column is visible. If the base table has no key, a column listed in the
		/// builder's custom key gives ColumnMissing, CustomPrimaryKey or ColumnHidden. Every other
		/// case is None, including a base table with a key plus a custom key in the builder.
		/// </summary>
		private static PrimaryKeyStatus GetPrimaryKeyStatus(VirtualJoinViewBuilder vjvBuilder, IReadOnlyCollection<string> relationPath, string externalName, DataSchema extendedSchema)
		{
			// Single throws if the base table is absent from the extended schema or named twice
			// there.
			var baseTable = extendedSchema.Tables.Single(t => t.Name == vjvBuilder.BaseTableName);
			var baseTablePrimaryKey = baseTable.Constraints.SingleOrDefault(c => c.ConstraintType == DataTableConstraintType.PrimaryKey);
			if (baseTablePrimaryKey != null)
			{
				if (relationPath.Count == 0 && baseTablePrimaryKey.Columns.Any(c => c.Name == externalName)) // It's the primary key from the base table
				{
					if (baseTablePrimaryKey.Columns.All(c => vjvBuilder.IsColumnVisible(Array.Empty<string>(), c.Name)))
					{
						return PrimaryKeyStatus.AdapterPrimaryKey;
					}
					return PrimaryKeyStatus.ColumnHidden;
				}
			}
			else
			{
				// The custom key is validated only when the queried column is one of its columns,
				// matched on both relation path and column name.
				if (vjvBuilder.PrimaryKeyColumns.Any(colPath => colPath.Equals(relationPath, externalName)))
				{
					// Check that primary key still valid
					foreach (var colPath in vjvBuilder.PrimaryKeyColumns)
					{
						var table = baseTable;
						// For a column reached through relations, the last relation in its path
						// decides the table, and that relation's LeftTable is the table checked
						// for the column.
						if (colPath.RelationPath.Count > 0)
						{
							var relationName = colPath.RelationPath.Last();
							var relation = extendedSchema.Relations.Single(r => r.Name == relationName);
							table = relation.LeftTable;
						}
						if (!table.Columns.ContainsKey(colPath.ColumnName))
						{
							// One absent column is enough to report the whole custom key as
							// missing, before visibility is considered.
							return PrimaryKeyStatus.ColumnMissing;
						}
					}

					if (vjvBuilder.PrimaryKeyColumns.All(c => vjvBuilder.IsColumnVisible(c.RelationPath, c.ColumnName)))
					{
						return PrimaryKeyStatus.CustomPrimaryKey;
					}
					return PrimaryKeyStatus.ColumnHidden;
				}
			}
			return PrimaryKeyStatus.None;
		}

		/// <summary>
		/// An empty selection gives false, and so does a single selected column whose source column
		/// does not support filtering.
		/// </summary>
		private static bool CanSetPrimaryKey(ICollection<VirtualColumnTag> selectedColumnTags)
		{
			return selectedColumnTags.Count != 0 && selectedColumnTags.All(selectedColumnTag => selectedColumnTag.SourceColumn.SupportsFilter);
		}

		/// <summary>
		/// Unlocked edit mode overrides everything. Otherwise, when one view is selected, every
		/// other view is read-only, and the model decides for the selected view or when none is
		/// selected.
		/// </summary>
		private bool IsReadOnly(Guid viewId)
		{
			if (isUnlockedEditMode)
			{
				return false;
			}
			if (model.SelectedView != null && viewId != model.SelectedView)
			{
				return true;
			}
			return model.IsReadOnly(viewId);
		}

		private void SelectVirtualTableNodeWithPath(string vjvName, IReadOnlyCollection<string> selectedNodePath, TreeNodeCollection nodes = null)
		{
			TreeNode node = FindVirtualTableNodeWithPath(vjvName, selectedNodePath, nodes);
			if (node != null)
			{
				virtualTablesTreeView.SelectedNode = node;
			}
		}

		private TreeNode FindVirtualTableNodeWithPath(string vjvName, IReadOnlyCollection<string> nodePath, TreeNodeCollection nodes = null)
		{
			// Only tags with exactly one relation path can match, compared by relation names in
			// order. The first match in parent-before-children order wins.
			return FindVirtualTableNodes(tag => tag.RelationPaths.Count == 1 &&
			                                    tag.VirtualJoinViewBuilder.Name == vjvName &&
			                                    tag.RelationPaths[0].RelationNames.SequenceEqual(nodePath),
				true, nodes).FirstOrDefault();
		}

		/// <summary>
		/// Yields matches lazily in pre-order: a node before its descendants. Every node must be a
		/// CustomizedTreeNode carrying a VirtualTableTag, or the casts throw.
		/// </summary>
		private IEnumerable<TreeNode> FindVirtualTableNodes(Predicate<VirtualTableTag> predicate, bool recurse, TreeNodeCollection nodes = null)
		{
			nodes = nodes ?? virtualTablesTreeView.Nodes;
			foreach (CustomizedTreeNode node in nodes)
			{
				VirtualTableTag tag = (VirtualTableTag)node.Tag;
				if (predicate(tag))
				{
					yield return node;
				}
				if (recurse)
				{
					foreach (TreeNode childNode in FindVirtualTableNodes(predicate, true, node.Nodes))
					{
						yield return childNode;
					}
				}
			}
		}

		/// <summary>
		/// Searches only top-level nodes. If no view has the id, the current selection is left
		/// unchanged.
		/// </summary>
		private void SelectVirtualTableById(Guid virtualJoinViewId)
		{
			foreach (TreeNode node in virtualTablesTreeView.Nodes)
			{
				VirtualTableTag tag = (VirtualTableTag)node.Tag;
				if (tag.VirtualJoinViewBuilder.Id == virtualJoinViewId)
				{
					virtualTablesTreeView.SelectedNode = node;
					return;
				}
			}
		}

		private void UpdateEditModeToolTip()
		{
			if (IsEditSingleViewMode)
			{
				// Single throws unless exactly one builder has the selected view's id.
				string name =
					model.ModellingBuilder.VirtualJoinViewBuilders.Single(vjv => vjv.Id == model.SelectedView).Name;
				string unlockEditTooltip =
					Localization.Format(Resources.TabularVirtualJoinViewsDialog2_UnlockEditAllToolTip, new object[] { name });
				editAllViewsToolTip.SetToolTip(unlockEditIcon, unlockEditTooltip);
			}
		}

		/// <summary>
		/// Recomputes every toolbar and menu state from current state. It is called after changes
		/// and when a search starts, so each control's state here must come only from the fields it
		/// reads.
		/// </summary>
		private void UpdateButtonStates()
		{
			var capabilities = Capabilities;

			bool sourceTablesBusy = sourceTablesBusyCount > 0;
			bool viewsBusy = viewsBusyCount > 0;
			bool busy = sourceTablesBusy || viewsBusy;

			bool tableCanBeEdited = TableCanBeEdited(virtualTablesTreeView.SelectedNode);

			sourceTablesTreeView.Enabled = !IsEditSingleViewMode;
			unlockEditButton.Visible = IsEditSingleViewMode;
			unlockEditIcon.Visible = IsEditSingleViewMode;
			editDataSourceButton.Enabled = CanEditDataSource && !busy;
			UpdateEditModeToolTip();

			int selectedTableCount = sourceTablesTreeViewModel.SelectedTableCount;
			// Adding is allowed for 1 up to MaxBatchAddViews selected source tables, and never
			// while source tables are loading or being filtered.
			addTablesButton.Enabled = selectedTableCount > 0 && selectedTableCount <= MaxBatchAddViews && !sourceTablesBusy;
			removeTablesButton.Enabled = !viewsBusy && NodeCanBeRemoved(virtualTablesTreeView.SelectedNode);

			NewRelationToolStripMenuItem.Enabled = !viewsBusy && CanCreateNewRelationAtNode(virtualTablesTreeView.SelectedNode);
			EditRelationToolStripMenuItem.Enabled = !viewsBusy && CanEditRelationAtNode(virtualTablesTreeView.SelectedNode);
			// The schema returned here feeds the related-table and custom-query checks below. Its
			// use at the custom-query button is guarded by tableCanBeEdited through
			// short-circuiting.
			TryGetViewTagAndSchema(virtualTablesTreeView.SelectedNode, out var selectedViewTag, out var schema);
			bool canAddRelatedTables = tableCanBeEdited && CanAddRelatedTables(schema);
			AddRelatedTablesToolStripMenuItem.Enabled = canAddRelatedTables;
			AddAllRelatedTablesToolStripMenuItem.Enabled = canAddRelatedTables;
			sourceTablesSearchTextBox.Enabled = tableIdentifiers != null;

			// Must run after the relation menu items are set above, because the drop-down is
			// enabled only when at least one of its items is enabled.
			RelationsToolStripDropDownButton.Enabled = !sourceTablesBusy && RelationsToolStripDropDownButton.DropDownItems.OfType<ToolStripMenuItem>().Any(item => item.Enabled);

			bool hasCustomQueries = capabilities.SupportsCustomQueries;
			bool allowCustomQueries = hasCustomQueryLicense && hasCustomQueries;

			// In single-view mode only an editable custom-query table keeps the custom-query
			// button, and a new custom query cannot be created.
			if (IsEditSingleViewMode)
			{
				CustomQueryToolStripDropDownButton.Enabled = allowCustomQueries && tableCanBeEdited && schema.IsCustomQuery;
				NewCustomQueryToolStripMenuItem.Enabled = false;
			}
			else
			{
				CustomQueryToolStripDropDownButton.Enabled = allowCustomQueries;
				NewCustomQueryToolStripMenuItem.Enabled = allowCustomQueries;
			}

			definePromptingButton.Visible = capabilities.SupportsPrompting;
			definePromptingButton.Enabled = tableCanBeEdited && IsCurrentTableDefinePromptingEditable();

			primaryKeyToolStripDropDownButton.Enabled = IsCurrentTablePrimaryKeyEditable();

			string errorMessage = null;
			// MayCloseDialog is skipped while views are busy. errorMessage then stays null, so OK
			// is disabled and the label is hidden.
			if (!viewsBusy && model.MayCloseDialog(out errorMessage))
			{
				okButton.Enabled = true;
				errorMessageLabel.Visible = false;
			}
			else
			{
				okButton.Enabled = false;
				errorMessageLabel.Visible = errorMessage != null;
				errorMessageLabel.Text = errorMessage;
			}
		}

		/// <summary>
		/// Shows the context-menu items that apply to the node and returns whether any were shown.
		/// Items are only switched on here, except for the related-table, relation, schema, remove
		/// and edit items inside the editable branch.
		/// </summary>
		private bool UpdateViewsContextMenuItems(DataTableSchema schema, TreeNode node, VirtualTableTag tag)
		{
			var capabilities = Capabilities;
			bool anyVisible = false;

			if (schema.IsCustomQuery && !IsEditSingleViewMode)
			{
				anyVisible = true;
				DuplicateToolStripMenuItem.Visible = true;
			}
			if (tag.IsRootNode && CanPreview(schema))
			{
				anyVisible = true;
				PreviewToolStripMenuItem.Visible = true;
			}
			if (TableCanBeEdited(node))
			{
				anyVisible = true;
				bool canAddRelatedTables = CanAddRelatedTables(schema);
				AddRelatedTablesMenuItem.Visible = canAddRelatedTables;
				AddAllRelatedTablesMenuItem.Visible = canAddRelatedTables;
				bool canCreateNewRelation = CanCreateNewRelationAtNode(node);
				NewRelationMenuItem.Visible = canCreateNewRelation;
				bool canEditRelation = CanEditRelationAtNode(node);
				EditRelationMenuItem.Visible = canEditRelation;
				RelatedTablesSeparator.Visible = canAddRelatedTables || canCreateNewRelation || canEditRelation;
				EditUserDefinedSchemaToolStripMenuItem.Visible = schema.SupportsCustomDefinition && !IsBaseTableSchemaReadOnly(schema);
				RemoveToolStripMenuItem.Visible = NodeCanBeRemoved(node);
				EditTableToolStripMenuItem.Visible = schema.IsCustomQuery;
				EditTableToolStripMenuItem.Enabled = hasCustomQueryLicense;

				// The import-mode choice appears only on root nodes, when the source supports both
				// in-database and import use, and not in single-view mode. The checked item
				// mirrors the builder's mode, and each item is enabled when the schema's flags
				// allow that mode.
				if (tag.IsRootNode && capabilities.SupportsInDb && capabilities.SupportsImport && !IsEditSingleViewMode)
				{
					ModeToolStripMenuItem.Visible = true;
					ModeSeparator.Visible = true;
					AllowedImportModes importMode = tag.VirtualJoinViewBuilder.AllowedImportModes;

					AllToolStripMenuItem.Checked = importMode == AllowedImportModes.All;
					InDatabaseToolStripMenuItem.Checked = importMode == AllowedImportModes.InDatabase;
					ImportToolStripMenuItem.Checked = importMode == AllowedImportModes.Import;

					AllToolStripMenuItem.Enabled = schema.AllowedImportModes.HasFlag(AllowedImportModes.All);
					InDatabaseToolStripMenuItem.Enabled = schema.AllowedImportModes.HasFlag(AllowedImportModes.InDatabase);
					ImportToolStripMenuItem.Enabled = schema.AllowedImportModes.HasFlag(AllowedImportModes.Import);
				}
			}
			return anyVisible;
		}

		/// <summary>
		/// The UI-thread continuation runs only when loading completed; a fault or cancellation
		/// skips it. The last continuation has no token and no options, so the busy count is
		/// decremented in all cases.
		/// </summary>
		private void LoadSourceInfo()
		{
			IncrementSourceTablesBusyCount();

			CancellationToken token = cancellationTokenSource.Token;
			Task.Factory.StartNew(GetSourceInfo, token)
				.ContinueWith(GetSourceInfoFinished, token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext())
				.ContinueWith(_ => DecrementSourceTablesBusyCount(), CancellationToken.None);
		}

		/// <summary>
		/// Repeating the current expression does nothing. A new search cancels the previous one and
		/// takes a fresh token source, so an older search's results are not applied after
		/// cancellation.
		/// </summary>
		private void SearchAsync(string searchExpression)
		{
			if (model == null || currentSearchExpression == searchExpression)
			{
				return;
			}

			currentSearchExpression = searchExpression;
			searchCancellationTokenSource.Cancel();
			searchCancellationTokenSource = new CancellationTokenSource();
			var token = searchCancellationTokenSource.Token;

			IncrementSourceTablesBusyCount();
			UpdateButtonStates();

			// NotOnCanceled still lets faulted searches reach FilterSourceTablesFinished, which
			// reports the error.
			Task.Factory.StartNew(() => FilterSourceTables(searchExpression), token)
				.ContinueWith(FilterSourceTablesFinished, token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.FromCurrentSynchronizationContext())
				.ContinueWith(_ => DecrementSourceTablesBusyCount(), CancellationToken.None);
		}

		/// <summary>
		/// Rebuilds prompt definitions against the extended schema. The predicate is true when a
		/// prompt's named parameter still exists on its table.
		/// </summary>
		private void LoadPromptDefinitions()
		{
			var extendedSchema = model.BuildExtendedSchema();

			if (extendedSchema.Tables.Count == 0)
			{
				return;
			}

			var tableNameToNamedParamsMap = new Dictionary<string, HashSet<string>>();
			foreach (var schemaTable in extendedSchema.Tables)
			{
				// Add throws if two schema tables share a name, and the lookup below throws
				// KeyNotFoundException for a prompt whose table is not in the schema.
				tableNameToNamedParamsMap.Add(schemaTable.Name, new HashSet<string>(schemaTable.NamedParameters.Select(p => p.Name)));
			}

			Predicate<PromptDefinition> discard = p => tableNameToNamedParamsMap[p.TableName].Contains(p.Name);
			var promptDefinitions = model.GetPromptDefinitionsFromSchema(extendedSchema, discard);
			model.UpdatePromptDefinitions(promptDefinitions);
		}

		/// <summary>
		/// Shows a dialog for each adapter exception and marks it handled. Any other exception type
		/// makes Handle rethrow an AggregateException containing it.
		/// </summary>
		private void OnTaskFailed(Task task)
		{
			task.Exception.Handle(e =>
			{
				if (e is DataAdapterException dvException)
				{
					using (var dialog = new DataAdapterErrorDialog(dvException.Error, false))
					{
						dialog.ShowDialog(this);
					}
					return true;
				}
				return false;
			});
		}

		/// <summary>
		/// An invalid expression yields no nodes rather than every table. Blank input keeps every
		/// table.
		/// </summary>
		private IEnumerable<SourceTablesTreeViewNode> FilterSourceTables(string searchFilter)
		{
			CancellationToken token = searchCancellationTokenSource.Token;
			IEnumerable<TableIdentifier> matchedViews = tableIdentifiers;
			if (!string.IsNullOrWhiteSpace(searchFilter))
			{
				var expression = new SearchExpression<TableIdentifier>(searchFilter, (TableIdentifier identifier, string propertyName, out object value) => identifier.TryGetProperty(propertyName, out value));
				if (!expression.IsValid)
				{
					token.ThrowIfCancellationRequested();
					return Array.Empty<SourceTablesTreeViewNode>();
				}
				matchedViews = matchedViews.Where(expression.Match);
			}

			// TakeWhile stops the enumeration as soon as cancellation is requested, and the
			// following throw turns that partial result into a canceled task.
			matchedViews = matchedViews.TakeWhile(_ => !token.IsCancellationRequested);
			var filteredNodes = SourceTablesTreeViewModel.CreateRootNodes(matchedViews);
			token.ThrowIfCancellationRequested();
			return filteredNodes;
		}

		private void FilterSourceTablesFinished(Task<IEnumerable<SourceTablesTreeViewNode>> task)
		{
			if (task.IsFaulted)
			{
				ErrorDialog.ShowDialog(this, Text, Resources.FailedToFilterSourceTables, task.Exception);
				return;
			}
			// Replaces the tree's root nodes with the filtered set; an empty set clears the tree.
			sourceTablesTreeViewModel.SetRootNodes(task.Result);
		}

		/// <summary>
		/// Loads tables, then capabilities. Either failure returns an error result instead of
		/// throwing, and cancellation is checked between the two calls.
		/// </summary>
		private SourceInfoResult GetSourceInfo()
		{
			var token = cancellationTokenSource.Token;
			var tableIdentifierResult = model.DataSource.DataSourceLink.GetTables(model.ExecutionContext, model.TransientCredentials, token);
			if (!tableIdentifierResult.Successful)
			{
				return new SourceInfoResult(tableIdentifierResult.Error);
			}

			var viewNodes = SourceTablesTreeViewModel.CreateRootNodes(tableIdentifierResult.Content);
			token.ThrowIfCancellationRequested();

			var capabilitiesResult = model.DataSource.DataSourceLink.LoadConsolidatedCapabilities(model.ExecutionContext, model.TransientCredentials);
			if (!capabilitiesResult.Successful)
			{
				return new SourceInfoResult(capabilitiesResult.Error);
			}

			return new SourceInfoResult(tableIdentifierResult.Content, viewNodes, capabilitiesResult.Content);
		}

		private void GetSourceInfoFinished(Task<SourceInfoResult> task)
		{
			// close sets DialogResult to Cancel after the message, which closes the modal dialog.
			void OnError(DataAdapterError error, bool close)
			{
				using (var dialog = new DataAdapterErrorDialog(error, false))
				{
					dialog.ShowDialog(this);
					if (close)
					{
						DialogResult = DialogResult.Cancel;
					}
				}
			}

			// A failed load closes the dialog. An adapter error while loading prompt definitions
			// is only shown, and the dialog stays open.
			if (task.Result.Successful)
			{
				capabilities = task.Result.Capabilities;
				UpdateSourceTables(task.Result.TableIdentifiers, task.Result.ViewNodes);
				try
				{
					LoadPromptDefinitions();
				}
				catch (DataAdapterException ex)
				{
					OnError(ex.Error, false);
				}
			}
			else
			{
				OnError(task.Result.Error, true);
			}
		}

		/// <summary>
		/// tableIdentifiers becomes non-null here, which is what enables the search box.
		/// </summary>
		private void UpdateSourceTables(IEnumerable<TableIdentifier> sourceTables, IEnumerable<SourceTablesTreeViewNode> viewNodes)
		{
			tableIdentifiers = new TableIdentifierCollection(sourceTables);
			sourceTablesTreeViewModel.SetRootNodes(viewNodes);
		}

		private void AddTablesButtonClick(object sender, EventArgs e)
		{
			var selectedTables = sourceTablesTreeViewModel.SelectedTables;
			AddViewsAsync(selectedTables);
		}

		/// <summary>
		/// A root node removes its whole builder. A child node removes from its builder every
		/// relation path equal to or descending from one of the node's paths.
		/// </summary>
		private void RemoveTableClick(object sender, EventArgs e)
		{
			TreeNode selectedNode = virtualTablesTreeView.SelectedNode;
			VirtualTableTag selectedTag = (VirtualTableTag)selectedNode.Tag;

			virtualTablesTreeView.Nodes.Remove(selectedNode);
			if (selectedTag.IsRootNode)
			{
				model.ModellingBuilder.VirtualJoinViewBuilders.Remove(selectedTag.VirtualJoinViewBuilder);
			}
			else
			{
				// Paths are collected first because removing them while enumerating the builder's
				// RelationPaths would break the enumeration.
				var relationsToRemove = new HashSet<MutableVirtualJoinViewRelationPath>();
				foreach (var pathInBuilder in selectedTag.VirtualJoinViewBuilder.RelationPaths)
				{
					if (selectedTag.RelationPaths.Any(rp => pathInBuilder.AsImmutable().IsEqualToOrDescendantFrom(rp)))
					{
						relationsToRemove.Add(pathInBuilder);
					}
				}

				foreach (var relationPath in relationsToRemove)
				{
					selectedTag.VirtualJoinViewBuilder.RemoveRelationPath(relationPath);
				}
			}

			// After trimming, only a child removal rebuilds the tree, since a root node was
			// already removed from it directly.
			model.TrimDataSchema();
			if (!selectedTag.IsRootNode)
			{
				BuildVirtualTreeView();
			}

			UpdateColumnsList(false);
			UpdateButtonStates();
		}
	}
}
