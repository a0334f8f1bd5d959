/*
 * Manages the views side of a dialog that builds virtual join views. The features are adding
 * tables as views, repairing a view against a chosen table, previewing, duplicating custom
 * queries, and rebuilding the view tree. AddViewsAsync first adds disabled placeholder nodes whose
 * builders are registered in model.ModellingBuilder right away. It then asks for user-defined
 * schemas, fetches the remaining schemas and prompt definitions on a background task, and merges
 * them into the model on the captured synchronization context. UpdatePlaceholders turns each
 * placeholder into an enabled node once its schema is in model.DataSchema, or removes it.
 * Placeholders and identifiers are matched by position, so both lists must stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>
	/// Form for creating virtual joins views from multiple tables and views.
	/// </summary>
	internal partial class TabularVirtualJoinViewsDialog2 : Form
	{
		/// <summary>
		/// Lists the data source's tables under a progress dialog and lets the user pick one. It
		/// repairs the selected view's builder against that table, then optionally adds related
		/// tables and rebuilds the tree. Cancelling either progress step returns before the tree is
		/// touched.
		/// </summary>
		private void RepairToolStripMenuItemClick(object sender, EventArgs e)
		{
			// Assigned inside the progress lambda, so a null value afterwards means no listing was
			// produced, and the handler quietly returns.
			DataAdapterMethodResult<IReadOnlyList<TableIdentifier>> tables = null;

			try
			{
				DataAdapterUtilities.ExecuteProgressOperation(model.ExecutionContext, Properties.Resources.ListTablesProgressTitle, Properties.Resources.ListTablesProgressDescription, () =>
				{
					tables = model.DataSource.DataSourceLink.GetTables(model.ExecutionContext, model.TransientCredentials);
				});
			}
			catch (ProgressCanceledException)
			{
				return;
			}

			if (tables == null)
			{
				return;
			}

			DataAdapterError error = null;
			bool includeRelatedTables;

			// Only tables whose SupportsCustomDefinition is false are offered for repair.
			using (var dialog = new RepairTableDialog(tables.Content.Where(t => t.SupportsCustomDefinition == false)))
			{
				if (dialog.ShowDialog(this) != DialogResult.OK)
				{
					return;
				}

				// Both values are copied out before the dialog is disposed, because
				// includeRelatedTables is still needed after the using block.
				includeRelatedTables = dialog.IncludeRelatedTables;
				var selectedTableIdentifier = dialog.SelectedTableIdentifier;

				try
				{
					// Expects a selected node whose tag is a VirtualTableTag; it is read before
					// the progress operation starts, not inside the lambda.
					var selectedTag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
					DataAdapterUtilities.ExecuteProgressOperation(model.ExecutionContext, Properties.Resources.RepairTableProgressTitle, Properties.Resources.RepairTableProgressDescription, () =>
					{
						error = RepairTable(selectedTag.VirtualJoinViewBuilder, selectedTableIdentifier);
					});
				}
				catch (ProgressCanceledException)
				{
					return;
				}
			}

			// A repair error is shown and ends the handler, so related tables are not added and
			// the tree keeps its old nodes.
			if (error != null)
			{
				using (var errorDialog = new DataAdapterErrorDialog(error))
				{
					errorDialog.ShowDialog(this);
				}
				return;
			}

			if (includeRelatedTables)
			{
				AddRelatedTables(recursive: true);
			}

			BuildVirtualTreeView();
			UpdateButtonStates();
		}

		/// <summary>
		/// Previews only when the selected node carries a loaded base schema; a node still waiting
		/// for its schema has none, and clicking it does nothing.
		/// </summary>
		private void PreviewClick(object sender, EventArgs e)
		{
			var selected = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
			if (selected.BaseTableSchema != null)
			{
				var extendedSchema = model.BuildExtendedSchema();
				var mutableSchema = selected.VirtualJoinViewBuilder.Build().CreateSchema(extendedSchema, doPromptDefCleanUp: true, emptyResultOnCorrupt: false);

				using (var dialog = new PreviewDialog(model.GetPreviewCalculator(mutableSchema, addTableToDataSchema: false), model.ExecutionContext.ServiceProvider))
				{
					dialog.ShowDialog(this);
				}
			}
		}

		/// <summary>
		/// Only custom-query base tables can be duplicated. The clone is added to CustomQueries
		/// before AddView creates its builder and tree node.
		/// </summary>
		private void DuplicateTableClick(object sender, EventArgs e)
		{
			var selected = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
			var baseTable = selected.BaseTableSchema;
			if (baseTable != null && baseTable.IsCustomQuery)
			{
				var clone = CloneCustomQuery(baseTable);
				model.ModellingBuilder.CustomQueries.Add(clone);
				AddView(clone);
			}
		}

		/// <summary>
		/// The copy gets a fresh Name from GenerateNewCustomQueryName and a display name based on
		/// the original's that is made unique against the display names already taken.
		/// </summary>
		private DataTableSchema CloneCustomQuery(DataTableSchema customQuery)
		{
			var mutableSchema = customQuery.AsMutable();
			mutableSchema.Name = GenerateNewCustomQueryName();

			var takenDisplayNames = GetTakenCustomQueryDisplayNames();
			mutableSchema.DisplayName = NameString.CreateUniqueName(customQuery.DisplayName, takenDisplayNames);
			return mutableSchema.AsImmutable();
		}

		#region View handling

		/// <summary>
		/// Both lists passed to UpdatePlaceholders shrink as entries are finalized or removed. For
		/// example, take three tables: one already in the model's schema, one custom-definable that
		/// the user defines, and one regular table. The first pass (predicate always false)
		/// finalizes the first and removes nothing. The second pass finalizes the defined one and
		/// drops custom tables still lacking a schema, such as after a cancelled dialog. Only the
		/// regular table is left, so Count is 1 and a background fetch starts for it alone.
		/// </summary>
		private void AddViewsAsync(IEnumerable<TableIdentifier> tableIdentifiers)
		{
			var identifiers = tableIdentifiers.ToList();
			var placeholders = AddPlaceholders(identifiers);
			UpdatePlaceholders(placeholders, identifiers, _ => false);

			var userDefinedSchemaIdentifiers = identifiers.Where(t => t.SupportsCustomDefinition).ToList();
			if (userDefinedSchemaIdentifiers.Count > 0)
			{
				PromptForUserDefinedSchemas(userDefinedSchemaIdentifiers);

				UpdatePlaceholders(placeholders, identifiers, ti => ti.SupportsCustomDefinition);
			}

			if (identifiers.Count > 0)
			{
				// The final continuation has no cancellation token and no state condition, so
				// DecrementViewsBusyCount runs whether the fetch succeeded, faulted or was
				// cancelled.
				IncrementViewsBusyCount();
				UpdateButtonStates();

				var token = cancellationTokenSource.Token;
				// GetVirtualTablesFinished runs on the synchronization context current at this
				// call and is skipped when the fetch task ends up cancelled (NotOnCanceled).
				Task.Factory.StartNew(() => GetVirtualTables(identifiers), token)
					.ContinueWith(t => GetVirtualTablesFinished(t, identifiers, placeholders), token, TaskContinuationOptions.NotOnCanceled, TaskScheduler.FromCurrentSynchronizationContext())
					.ContinueWith(_ => DecrementViewsBusyCount(), CancellationToken.None);
			}
			else
			{
				UpdateButtonStates();
			}
		}

		/// <summary>
		/// Runs on a worker thread, so any exception thrown here faults the task, which
		/// GetVirtualTablesFinished routes to OnTaskFailed. Prompt definitions are limited to
		/// named-parameter prompts whose name appears among the declared parameters of the table
		/// they belong to.
		/// </summary>
		private GetVirtualTablesResult GetVirtualTables(IEnumerable<TableIdentifier> tableIdentifiers)
		{
			var tablesResult = model.DataSource.DataSourceLink.GetTableSchemas(model.ExecutionContext, model.TransientCredentials, cancellationTokenSource.Token, tableIdentifiers);
			tablesResult.AssertSuccessful();

			var schema = new MutableDataSchema();
			var tableNameToNamedParams = new Dictionary<string, HashSet<string>>();
			foreach (var table in tablesResult.Content)
			{
				// Dictionary.Add throws on a repeated table name, which would fault the task.
				tableNameToNamedParams.Add(table.Name, new HashSet<string>(table.NamedParameters.Select(p => p.Name)));
				schema.Tables.Add(table.AsMutable());
			}

			// Only fetch prompts for named parameters
			Predicate<PromptDefinition> tableContainsParam = p => p.IsNamedParameterType && tableNameToNamedParams[p.TableName].Contains(p.Name);

			// The predicate looks up p.TableName by indexer, so each prompt it sees is expected to
			// belong to one of the fetched tables.
			var promptDefinitions = model.GetPromptDefinitionsFromSchema(schema.AsImmutable(), tableContainsParam);

			return new GetVirtualTablesResult(tablesResult, promptDefinitions);
		}

		/// <summary>
		/// Both branches end with a predicate that is always true, so every placeholder still
		/// without a schema is removed. On success the merge happens first, letting the fetched
		/// tables be finalized instead of dropped. On a fault, only placeholders whose schema was
		/// already present survive.
		/// </summary>
		private void GetVirtualTablesFinished(Task<GetVirtualTablesResult> task, IList<TableIdentifier> tableIdentifiers, IList<CustomizedTreeNode> placeholders)
		{
			if (task.Status == TaskStatus.Faulted)
			{
				UpdatePlaceholders(placeholders, tableIdentifiers, ti => true);

				OnTaskFailed(task);
			}
			else if (task.Status == TaskStatus.RanToCompletion)
			{
				model.MergeIntoSchema(task.Result.SchemaResult.Content);
				model.UpdatePromptDefinitions(task.Result.PromptDefinitions);

				UpdatePlaceholders(placeholders, tableIdentifiers, ti => true);
			}
		}

		/// <summary>
		/// Merges only on OK; on cancel the schema stays absent, so the caller's second
		/// UpdatePlaceholders pass removes those placeholders.
		/// </summary>
		private void PromptForUserDefinedSchemas(IEnumerable<TableIdentifier> tableIdentifiers)
		{
			using (var dialog = new DefineSchemaDialog(model, tableIdentifiers))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					model.MergeIntoSchema(dialog.Result);
					UpdatePromptDefinitionsWithProgress(dialog.Result);
				}
			}
		}

		/// <summary>
		/// Unlike GetVirtualTables, this predicate does not check IsNamedParameterType. Cancelling
		/// returns without updating prompt definitions. A DataAdapterException, raised directly or
		/// wrapped in a TargetInvocationException, is shown in an error dialog. Any other wrapped
		/// exception is rethrown.
		/// </summary>
		private void UpdatePromptDefinitionsWithProgress(IEnumerable<DataTableSchema> tableSchemas)
		{
			// Clone required since GetPromptDefinitionsFromSchema changes values in the schema.
			// We need to save the exact schema that has been defined and returned from the DefineSchemaDialog
			var schema = new MutableDataSchema();
			var tableNameToNamedParams = new Dictionary<string, HashSet<string>>();
			foreach (var tableSchema in tableSchemas)
			{
				schema.Tables.Add(tableSchema.AsMutable());
				tableNameToNamedParams.Add(tableSchema.Name, new HashSet<string>(tableSchema.NamedParameters.Select(p => p.Name)));
			}

			Predicate<PromptDefinition> tableContainsParam = p => tableNameToNamedParams[p.TableName].Contains(p.Name);

			IReadOnlyDictionary<string, PromptDefinitionCollection> promptDefinitions = null;
			try
			{
				DataAdapterUtilities.ExecuteProgressOperation(model.ExecutionContext, Properties.Resources.GetPromptDefinitionProgressTitle, Properties.Resources.GetPromptDefinitionProgressDescription, () =>
				{
					promptDefinitions = model.GetPromptDefinitionsFromSchema(schema.AsImmutable(), tableContainsParam);
				});
				// Sits inside the try, so a DataAdapterException from UpdatePromptDefinitions is
				// also shown in a dialog.
				model.UpdatePromptDefinitions(promptDefinitions);
			}
			catch (ProgressCanceledException)
			{
				return;
			}
			catch (System.Reflection.TargetInvocationException ex)
			{
				var dataAdapterException = ExceptionHelper.Unwrap(ex) as DataAdapterException;
				if (dataAdapterException == null)
				{
					throw;
				}

				using (var errorDialog = new DataAdapterErrorDialog(dataAdapterException.Error))
				{
					errorDialog.ShowDialog(this);
				}
			}
			catch (DataAdapterException ex)
			{
				using (var errorDialog = new DataAdapterErrorDialog(ex.Error))
				{
					errorDialog.ShowDialog(this);
				}
			}
		}

		/// <summary>
		/// Uniqueness is checked only against existing builder names. Because AddPlaceholders
		/// registers each builder before naming the next, two tables with the same display name in
		/// one batch still get distinct view names.
		/// </summary>
		private string GetUniqueViewName(string suggestedName)
		{
			var deduplicatedNames = model.ModellingBuilder.VirtualJoinViewBuilders.Select(vjv => vjv.Name);
			return NameString.CreateUniqueName(suggestedName, deduplicatedNames);
		}

		/// <summary>
		/// Returns placeholders in the same order as the identifiers, which UpdatePlaceholders
		/// depends on when pairing them by index.
		/// </summary>
		private IList<CustomizedTreeNode> AddPlaceholders(IEnumerable<TableIdentifier> tableIdentifiers)
		{
			var placeholders = new List<CustomizedTreeNode>();
			foreach (var tableIdentifier in tableIdentifiers)
			{
				var viewName = GetUniqueViewName(tableIdentifier.DisplayName);

				var viewBuilder = new VirtualJoinViewBuilder(tableIdentifier.Name, viewName, null);
				model.ModellingBuilder.VirtualJoinViewBuilders.Add(viewBuilder);
				var node = new CustomizedTreeNode
				{
					Tag = new VirtualTableTag(viewBuilder),
					Text = viewBuilder.Name,
					ToolTipText = Properties.Resources.EditVirtualJoinViewsDialog_LoadingViewSchema,
					ImageIndex = tableIdentifier.SupportsCustomDefinition ? 5 : 1,
					IsEnabled = false
				};
				placeholders.Add(node);
			}

			AddVirtualTreeNodes(placeholders);
			return placeholders;
		}

		private void UpdatePlaceholders(IList<CustomizedTreeNode> placeholders, IList<TableIdentifier> tableIdentifiers, Predicate<TableIdentifier> removePlaceholderWithoutSchema)
		{
			virtualTablesTreeView.BeginUpdate();

			var removedSelected = false;
			// ToList snapshots the pairs, so removing entries from both lists inside the loop does
			// not disturb the enumeration.
			foreach (var pair in placeholders.Zip(tableIdentifiers, (ph, ti) => new {ph, ti}).ToList())
			{
				var ourSchema = model.DataSchema.Tables.FirstOrDefault(t => t.Name == pair.ti.Name);
				if (ourSchema == null)
				{
					// A placeholder without a schema is discarded only when the predicate says so;
					// its builder is removed from the model along with the node.
					if (removePlaceholderWithoutSchema(pair.ti))
					{
						placeholders.Remove(pair.ph);
						tableIdentifiers.Remove(pair.ti);

						var tag = (VirtualTableTag) pair.ph.Tag;
						model.ModellingBuilder.VirtualJoinViewBuilders.Remove(tag.VirtualJoinViewBuilder);
						virtualTablesTreeView.Nodes.Remove(pair.ph);
					}
				}
				else
				{
					placeholders.Remove(pair.ph);
					tableIdentifiers.Remove(pair.ti);

					// Recorded so the columns list is refreshed after EndUpdate, since the
					// selected node's tag is about to be replaced.
					if (pair.ph.IsSelected)
					{
						removedSelected = true;
					}

					var immutableSchema = ourSchema.AsImmutable();
					var tag = (VirtualTableTag) pair.ph.Tag;
					// Before the tag is swapped, the builder receives the schema's import modes
					// and required prompts, and every ExcludeByDefault column is hidden at the
					// root path (an empty array).
					tag.VirtualJoinViewBuilder.AllowedImportModes = immutableSchema.AllowedImportModes;

					var requiredPromptDefinitions = GetRequiredPromptDefinitions(ourSchema);
					foreach (var prompt in requiredPromptDefinitions)
					{
						tag.VirtualJoinViewBuilder.SetPromptDefinition(prompt.RelationPath, prompt.AsMutable());
					}

					var columnsToHide = immutableSchema.Columns.Where(c => c.ExcludeByDefault);
					foreach (var column in columnsToHide)
					{
						tag.VirtualJoinViewBuilder.SetColumnVisible(Array.Empty<string>(), column.Name, false);
					}

					// The new tag holds the schema and a single empty relation path, which
					// PreviewClick and the selection restore in BuildVirtualTreeView rely on.
					pair.ph.Tag = new VirtualTableTag(immutableSchema, tag.VirtualJoinViewBuilder, new[] {new MutableVirtualJoinViewRelationPath()});
					UpdateVirtualTableTooltip(pair.ph);
					pair.ph.ContextMenuStrip = viewsContextMenu;
					pair.ph.ImageIndex = immutableSchema.SupportsCustomDefinition ? 5 : 1;
					pair.ph.IsEnabled = true;
				}
			}

			virtualTablesTreeView.EndUpdate();

			if (removedSelected)
			{
				UpdateColumnsList(false);
			}
		}

		/// <summary>
		/// Keeps the model's available prompts for this table that are named-parameter type and
		/// match a required named parameter. A table with no entry in AvailablePromptDefinitions
		/// yields an empty list.
		/// </summary>
		private List<PromptDefinition> GetRequiredPromptDefinitions(MutableDataTableSchema tableSchema)
		{
			var namedParameters = new HashSet<string>(tableSchema.NamedParameters.Where(p => p.IsRequired).Select(p => p.Name));

			if (!model.AvailablePromptDefinitions.TryGetValue(tableSchema.Name, out var prompts))
			{
				prompts = new PromptDefinitionCollection();
			}

			return prompts.Where(p => namedParameters.Contains(p.Value.Name) && p.Value.IsNamedParameterType)
				.Select(prompt => prompt.Value)
				.ToList();
		}

		/// <summary>
		/// Synchronous counterpart of the placeholder path for a schema already in hand.
		/// ExcludeByDefault columns are hidden at the root path before the builder is registered.
		/// </summary>
		private VirtualJoinViewBuilder AddVirtualJoinViewBuilder(DataTableSchema table)
		{
			var viewName = GetUniqueViewName(table.TableDisplayName);

			var viewBuilder = new VirtualJoinViewBuilder(table.Name, viewName);
			foreach (var column in table.Columns)
			{
				if (column.ExcludeByDefault)
				{
					viewBuilder.SetColumnVisible(Array.Empty<string>(), column.Name, false);
				}
			}

			model.ModellingBuilder.VirtualJoinViewBuilders.Add(viewBuilder);

			return viewBuilder;
		}

		private void AddView(DataTableSchema table)
		{
			var viewBuilder = AddVirtualJoinViewBuilder(table);
			var node = BuildVirtualTreeNode(viewBuilder, VirtualJoinViewRelationPath.Empty, enabled: true);
			AddVirtualTreeNodes(new[] {node});
		}

		/// <summary>
		/// An empty input returns early, so the selection stays unchanged. Otherwise the last added
		/// node is selected and scrolled into view, and the columns list is refreshed without
		/// retaining its selection.
		/// </summary>
		private void AddVirtualTreeNodes(IEnumerable<TreeNode> nodes)
		{
			var nodesArray = nodes.ToArray();
			if (nodesArray.Length == 0)
			{
				return;
			}

			virtualTablesTreeView.BeginUpdate();
			virtualTablesTreeView.Nodes.AddRange(nodesArray);
			virtualTablesTreeView.SelectedNode = nodesArray.Last();
			virtualTablesTreeView.EndUpdate();

			virtualTablesTreeView.SelectedNode.EnsureVisible();
			virtualTablesTreeView.ScrollToLeftEdge();
			UpdateColumnsList(retainSelection: false);
		}

		/// <summary>
		/// Replaces the builder's root node at the same index to keep the order, and does nothing
		/// when no node is found (-1). The path is searched in the new node's children only when it
		/// is non-empty; otherwise null is passed.
		/// </summary>
		private void RebuildNodeForVjvBuilder(VirtualJoinViewBuilder vjvBuilder, IReadOnlyCollection<string> selectedNodePath)
		{
			var nodeIndex = NodeIndexOfVjvBuilder(vjvBuilder);
			if (nodeIndex != -1)
			{
				var newNode = BuildVirtualTreeNode(vjvBuilder, VirtualJoinViewRelationPath.Empty, enabled: true);

				virtualTablesTreeView.BeginUpdate();
				virtualTablesTreeView.Nodes.RemoveAt(nodeIndex);
				virtualTablesTreeView.Nodes.Insert(nodeIndex, newNode);
				virtualTablesTreeView.EndUpdate();

				SelectVirtualTableNodeWithPath(vjvBuilder.Name, selectedNodePath, selectedNodePath.Any() ? newNode.Nodes : null);
				newNode.ExpandAll();

				newNode.EnsureVisible();
				virtualTablesTreeView.ScrollToLeftEdge();
				UpdateColumnsList(retainSelection: false);
			}
		}

		/// <summary>
		/// Rebuilds every root node from VirtualJoinViewBuilders; nodes for builders that
		/// IsReadOnly reports are disabled. Expansion is restored by position, so it assumes the
		/// builders keep their order.
		/// </summary>
		private void BuildVirtualTreeView()
		{
			var extendedSchema = model.BuildExtendedSchema();

			// Keep a list of expanded root nodes and restore them after the tree view is built
			var expandState = new HashSet<int>();
			for (var i = 0; i < virtualTablesTreeView.Nodes.Count; i++)
			{
				if (virtualTablesTreeView.Nodes[i].IsExpanded)
				{
					expandState.Add(i);
				}
			}

			// Keep currently selected node so we can reselect it after the tree view has been rebuilt
			var oldSelectedNode = virtualTablesTreeView.SelectedNode;

			// Build the new tree view
			virtualTablesTreeView.BeginUpdate();
			virtualTablesTreeView.Nodes.Clear();
			foreach (
				var node in
				model.ModellingBuilder.VirtualJoinViewBuilders.Select(
					virtualJoinViewBuilder =>
					BuildVirtualTreeNode(virtualJoinViewBuilder, VirtualJoinViewRelationPath.Empty, !IsReadOnly(virtualJoinViewBuilder.Id), extendedSchema)))
			{
				virtualTablesTreeView.Nodes.Add(node);
			}

			// Restore expanded states
			foreach (var index in expandState)
			{
				virtualTablesTreeView.Nodes[index].Expand();
			}

			// Restore current selection
			if (oldSelectedNode != null)
			{
				// Selection is restored by builder name and relation path only when the old tag
				// has exactly one relation path.
				var oldSelectedTag = (VirtualTableTag) oldSelectedNode.Tag;
				if (oldSelectedTag.RelationPaths.Count == 1)
				{
					var path = oldSelectedTag.RelationPaths[0].RelationNames.ToArray();
					SelectVirtualTableNodeWithPath(oldSelectedTag.VirtualJoinViewBuilder.Name, path);
				}
			}

			virtualTablesTreeView.EndUpdate();
		}
		#endregion
	}
}
