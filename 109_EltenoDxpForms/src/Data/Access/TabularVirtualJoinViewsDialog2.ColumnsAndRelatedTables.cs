/*
 * Builds the column list, data type menus, parameter list and related-table actions of the virtual
 * join view dialog for the view node selected in the tree. UpdateColumnsList rebuilds a schema
 * from the selected node's builder and shows the hierarchies, columns and parameters that belong
 * to that node's relation path or to paths below it. It then calls UpdateParametersList, which
 * sizes the column list around the parameter panel. Data type menu items call ChangeDataType,
 * which stores casts in the builder and rebuilds the list while keeping the selection. Related
 * tables are fetched on a worker task, and viewsBusyCount stays raised during the fetch;
 * ViewsContextMenuOpening checks that count and blocks the menu while it is above zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access
{
	/// <summary>The modal dialog that is used for composing a virtual join view from multiple tables.</summary>
	internal partial class TabularVirtualJoinViewsDialog2 : Form
	{
		/// <summary>
		/// Yields the data type menu lazily: a default entry when the selected columns have mixed
		/// source types, then one entry per cast that the source types support.
		/// </summary>
		private IEnumerable<ToolStripItem> GetChangeDataTypeMenuItems(ISet<DataValueType> originalDataTypes, IList<VirtualColumnTag> columnTags)
		{
			var addSeparator = false;
			if (originalDataTypes.Count > 1)
			{
				// The default entry is checked only when every selected column still has its own
				// source type. Clicking it passes null, which clears the casts.
				var isDefaultSelected = columnTags.All(t => t.CurrentDataType == t.SourceColumn.ValueType);

				var defaultDataTypeMenuItem = new ToolStripMenuItem(Resources.VjvDefaultDataType)
				{
					Checked = isDefaultSelected
				};
				defaultDataTypeMenuItem.Click += (o, e) => { ChangeDataType(columnTags, null); };
				yield return defaultDataTypeMenuItem;
				addSeparator = true;
			}

			var currentDataTypeSet = new HashSet<DataValueType>();
			foreach (var ct in columnTags)
			{
				// If any selected column's type cannot be changed, enumeration stops here, so the
				// menu holds at most the default entry.
				if (!CanChangeDataType(ct.SourceColumn.ValueType))
					yield break;
				currentDataTypeSet.Add(ct.CurrentDataType);
			}

			// A type is checked only when all selected columns share one current type. For
			// example, current types Int and String give a set of two, so nothing is checked.
			var current = currentDataTypeSet.Count == 1
				? currentDataTypeSet.Single()
				: null;
			var original = originalDataTypes.Count == 1
				? originalDataTypes.Single()
				: null;
			var typecasts = Typecasts.GetSupportedCasts(originalDataTypes);

			// Walking DataValueType.AllTypes keeps a fixed menu order; only casts returned for the
			// original types pass the filter.
			foreach (var type in DataValueType.AllTypes.Where(typecasts.Contains))
			{
				// The separator goes only before the first typed entry, and only when the default
				// entry was emitted, so it never trails the menu.
				if (addSeparator)
				{
					yield return new ToolStripSeparator();
					addSeparator = false;
				}

				// When there is a single source type, that type's own entry carries the "default"
				// label.
				var label = type == original
					? Internal.Utilities.Localization.Format(Resources.VjvDefaultDataTypeWithName, type.TypeName)
					: type.TypeName;
				var item = new ToolStripMenuItem(label) {Checked = type == current};

				var newType = type;
				item.Click += (o, e) =>
				{
					ChangeDataType(columnTags, newType);
				};
				yield return item;
			}
		}

		/// <summary>
		/// Writes a cast for each column into the builder of the currently selected tree node, so
		/// it must run while the node that owns these columns is selected.
		/// </summary>
		private void ChangeDataType(IEnumerable<VirtualColumnTag> columnTags, DataValueType selectedDataType)
		{
			var virtualTableTag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
			foreach (var columnTag in columnTags)
			{
				var originalDataType = columnTag.SourceColumn.ValueType;
				// Choosing a column's own source type stores null, so no cast is recorded for that
				// column.
				var newDataType = selectedDataType == originalDataType
					? null
					: selectedDataType;
				virtualTableTag.VirtualJoinViewBuilder.SetColumnDataType(columnTag.RelationPath, columnTag.ExternalName, originalDataType, newDataType);
			}

			// Rebuilds the list with retainSelection so the same rows stay selected after the
			// change.
			UpdateColumnsList(true);
		}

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

		private void UpdateColumnsList(bool retainSelection = false)
		{
			// Selection and the topmost visible row are captured before Clear discards them. They
			// are restored later by index.
			var selectedIndexes = columnsListView.SelectedIndices.Cast<int>().ToList();
			var topItem = columnsListView.GetItemAt(0, 0);
			var topItemIndex = topItem == null ? -1 : topItem.Index;

			columnsListView.BeginUpdate();
			// The flag stays raised from clearing the list until after the selection is restored.
			isPopulatingColumnList = true;

			columnsListView.Items.Clear();
			MutableDataTableSchema schema = null;
			IList<MutableDataTableNamedParameter> parametersAtNode = Array.Empty<MutableDataTableNamedParameter>();

			var depth = 0;
			if (virtualTablesTreeView.SelectedNode != null)
			{
				var virtualTableTag = ((VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag);
				// Only the node's first relation path is used. Without one, or without a selected
				// node, the list stays empty and schema stays null.
				var relationPath = virtualTableTag.RelationPaths.FirstOrDefault();
				if (relationPath != null)
				{
					var allRelationPaths = virtualTableTag.VirtualJoinViewBuilder.RelationPaths.Select(p => p.AsImmutableWithoutHides()).ToArray();
					var extendedSchema = model.BuildExtendedSchema();
					schema = VirtualJoinView.CreateSchema(
						virtualTableTag.VirtualJoinViewBuilder.BaseTableName,
						virtualTableTag.VirtualJoinViewBuilder.AllowedImportModes,
						extendedSchema,
						allRelationPaths,
						new ImmutableList<ColumnRename>(virtualTableTag.VirtualJoinViewBuilder.ColumnRenames),
						null,
						new ImmutableList<ColumnDataTypeChange>(virtualTableTag.VirtualJoinViewBuilder.ColumnDataTypeChanges),
						virtualTableTag.VirtualJoinViewBuilder.PrimaryKeyColumns,
						new ImmutableList<ColumnRename>(virtualTableTag.VirtualJoinViewBuilder.HierarchyRenames),
						new List<string>(),
						new List<string>(),
						virtualTableTag.VirtualJoinViewBuilder.PromptDefinitions.Select(p => p.AsImmutable()).ToList(),
						new Dictionary<string, ReadOnlyAttributes>(),
						new Dictionary<string, ReadOnlyAttributes>(),
						true,
						false
					);

					// Show columns and hierarchies from the current level and its descendants.
					IEnumerable<MutableDataColumnSchema> columns = schema.Columns;
					IEnumerable<MutableDataHierarchySchema> hierarchySchemas = schema.Hierarchies;
					var currentRelationNames = relationPath.RelationNames.ToArray();
					// Prefix match on relation names. A node at path [A] accepts [A] and [A, B]
					// but not [B]. The base node has an empty path and accepts everything.
					Func<IEnumerable<string>, bool> isFromCurrentOrDescending = path =>
						path.Take(currentRelationNames.Length).SequenceEqual(currentRelationNames);
					columns = columns.Where(c => !c.HideInUi && isFromCurrentOrDescending(c.RelationPath)).ToArray();
					hierarchySchemas = hierarchySchemas.Where(h => isFromCurrentOrDescending(h.RelationPath)).ToArray();
					parametersAtNode = schema.NamedParameters
						.Where(p => isFromCurrentOrDescending(p.RelationPath))
						.ToArray();

					// The tree's icons are attached only when hierarchies exist.
					columnsListView.SmallImageList = hierarchySchemas.Any() ? virtualTablesTreeView.ImageList : null;

					var hierarchyItems = hierarchySchemas.Select(h => CreateHierarchyListItem(virtualTableTag, h));
					var columnItems = columns.Select(c => CreateColumnListItem(virtualTableTag, c, extendedSchema));
					// Hierarchy rows come first, followed by column rows.
					var items = hierarchyItems.Concat(columnItems).ToArray();
					columnsListView.Items.AddRange(items);

					// depth becomes the largest number of marker icons on any row: one for a
					// primary key status, one for a prompt definition, so it ranges from 0 to 2.
					if (items.Any())
					{
						foreach (var item in items)
						{
							var tag = (VirtualColumnTag)item.Tag;

							var columnDepth = 0;
							if (tag.PrimaryKeyStatus != PrimaryKeyStatus.None)
							{
								columnDepth += 1;
							}

							if (tag.PromptDefinition != null)
							{
								columnDepth += 1;
							}

							depth = Math.Max(columnDepth, depth);
						}
					}
				}
			}

			// Each icon takes 16 pixels, plus 3 pixels of padding when any icon exists. Depth 2
			// gives 35 and depth 0 gives 0. The name column takes the remaining width.
			columnIconColumnHeader.Width = 16 * depth + (depth == 0 ? 0 : 3);
			columnNameColumnHeader.Width = columnsListView.ClientSize.Width - columnIconColumnHeader.Width - columnTypeColumnHeader.Width;

			if (retainSelection)
			{
				foreach (var selectedIndex in selectedIndexes)
				{
					columnsListView.Items[selectedIndex].Selected = true;
					columnsListView.Items[selectedIndex].Focused = true;
				}
			}

			columnsListView.EndUpdate();
			// TopItem is set after EndUpdate, and only when the saved index is still inside the
			// rebuilt list.
			if (retainSelection && topItemIndex >= 0 && topItemIndex < columnsListView.Items.Count)
			{
				columnsListView.TopItem = columnsListView.Items[topItemIndex];
			}

			isPopulatingColumnList = false;
			// When no parameters were collected, schema may be null; UpdateParametersList reads
			// schema only when parameters exist.
			UpdateParametersList(schema, parametersAtNode);
		}

		private void UpdateParametersList(MutableDataTableSchema schema, IList<MutableDataTableNamedParameter> parametersAtNode)
		{
			if (!parametersAtNode.Any())
			{
				parametersPanel.Visible = false;
			}
			else
			{
				parametersPanel.Visible = true;
				// Names of prompts that are of named-parameter type; matching parameters get a tag
				// flag set to true.
				var namedParameterNames = new HashSet<string>(schema.PromptDefinitions.Where(p => p.IsNamedParameterType).Select(p => p.Name));
				parametersListView.BeginUpdate();

				parametersListView.Items.Clear();
				foreach (var parameter in parametersAtNode)
				{
					var tag = new ParameterTag(namedParameterNames.Contains(parameter.Name));
					var newItem = new ListViewItem(new []{parameter.Name, string.Empty}) {Tag = tag};

					parametersListView.Items.Add(newItem);
				}

				parametersListView.EndUpdate();

				var hasQueryParameters = schema.PromptDefinitions.Any(pd => pd.IsNamedParameterType);
				// The icon column is shown only when some prompt is of named-parameter type.
				parameterIconColumnHeader.Width = hasQueryParameters ? 16 : 0;
				parameterNameColumnHeader.Width = parametersListView.ClientSize.Width - parameterIconColumnHeader.Width;
			}

			// With the panel shown, the column list ends at the panel's top; otherwise it extends
			// down to where the panel's bottom is.
			var columnsBeginsAt = parametersPanel.Visible ? parametersPanel.Top : parametersPanel.Bottom;
			columnsListView.Height = columnsBeginsAt - columnsListView.Top;
		}

		private void SourceTablesNodeDoubleClick(object sender, EventArgs e)
		{
			var selectedTables = this.sourceTablesTreeViewModel.SelectedTables;
			AddViewsAsync(selectedTables);
		}

		/// <summary>
		/// Points the builder at a replacement table. It returns the adapter error on failure and
		/// null on success.
		/// </summary>
		private DataAdapterError RepairTable(VirtualJoinViewBuilder virtualJoinViewBuilder, TableIdentifier replacementTable)
		{
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.RepairTableProgressGetTableSchema);

			var result = model.DataSource.DataSourceLink.GetTableSchemas(
				model.ExecutionContext,
				model.TransientCredentials,
				CancellationToken.None,
				new ReadOnlyCollection<TableIdentifier>(new[] {replacementTable}));

			// The cancel check comes after the schema fetch, which itself runs with no
			// cancellation token.
			ProgressService.CurrentProgress.CheckCancel();

			if (!result.Successful)
			{
				return result.Error;
			}

			if (replacementTable.SupportsCustomDefinition)
			{
				PromptForUserDefinedSchemas(new[] {replacementTable});
			}

			// Single expects exactly one schema for the one requested table. Prompt definitions
			// are then moved to the new base table name.
			virtualJoinViewBuilder.BaseTableName = result.Content.Single().Name;
			foreach (var prompt in virtualJoinViewBuilder.PromptDefinitions)
			{
				prompt.TableName = virtualJoinViewBuilder.BaseTableName;
			}

			// Merging makes the new table visible to later BuildExtendedSchema calls.
			model.MergeIntoSchema(result.Content);

			return null;
		}

		private void ViewsContextMenuOpening(object sender, CancelEventArgs e)
		{
			// While background view work runs, the menu does not open at all.
			if (viewsBusyCount > 0)
			{
				e.Cancel = true;
				return;
			}

			var selectedNode = virtualTablesTreeView.SelectedNode;
			// Every item is hidden first, so only the items chosen below end up visible.
			foreach (ToolStripItem menuItem in viewsContextMenu.Items)
			{
				menuItem.Visible = false;
			}

			if (TryGetViewTagAndSchema(selectedNode, out var tag, out var schema))
			{
				if (!UpdateViewsContextMenuItems(schema, selectedNode, tag))
				{
					viewsContextMenu.Items.OfType<ToolStripItem>().First().Visible = true;
					e.Cancel = true;
				}
			}
			else
			{
				// Nodes without a view schema can offer only Remove and Repair. When neither
				// applies, the menu is suppressed.
				var canBeRemoved = NodeCanBeRemoved(selectedNode);
				var isRepairable = TableCanBeRepaired(selectedNode);
				if (!isRepairable && !canBeRemoved)
				{
					e.Cancel = true;
				}
				else
				{
					RemoveToolStripMenuItem.Visible = canBeRemoved;
					RepairToolStripMenuItem.Visible = isRepairable;
					e.Cancel = false;
				}
			}
		}

		/// <summary>
		/// Preview needs TOP clause support and no column whose attributes mark it as a cube
		/// measure; that comparison ignores case.
		/// </summary>
		private bool CanPreview(DataTableSchema schema)
		{
			if (!Capabilities.SqlQueryCapabilities.SupportsTopClause)
			{
				return false;
			}

			foreach (var column in schema.Columns)
			{
				if (column.Attributes.TryGetValue("EltenoCubeEntityType", out var entityType) && entityType.Equals("Measure", StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}

			return true;
		}

		private void CustomQueryToolStripDropDownOpening(object sender, EventArgs e)
		{
			var selectedNode = virtualTablesTreeView.SelectedNode;
			if (!TryGetViewTagAndSchema(selectedNode, out _, out var schema))
			{
				EditCustomQueryToolStripMenuItem.Enabled = false;
				return;
			}

			// Editing is enabled only for custom-query views on nodes that can be edited.
			EditCustomQueryToolStripMenuItem.Enabled = schema.IsCustomQuery && TableCanBeEdited(selectedNode);
		}

		private void SearchTextBoxEnter(object sender, EventArgs e)
		{
			// The placeholder state is marked by the GrayText fore color rather than by comparing
			// the text.
			if (sourceTablesSearchTextBox.ForeColor == SystemColors.GrayText)
			{
				sourceTablesSearchTextBox.Text = string.Empty;
			}

			sourceTablesSearchTextBox.ForeColor = SystemColors.ControlText;
		}

		private void SearchTextBoxLeave(object sender, EventArgs e)
		{
			// Empty or whitespace-only text brings back the grey placeholder.
			if (string.IsNullOrWhiteSpace(sourceTablesSearchTextBox.Text))
			{
				sourceTablesSearchTextBox.ForeColor = SystemColors.GrayText;
				sourceTablesSearchTextBox.Text = Elteno.Dxp.Forms.Properties.Resources.SearchBoxPlaceholder;
			}
		}

		private void SearchTextBoxTextChanged(object sender, EventArgs e)
		{
			// While the placeholder shows, the search runs with an empty string so the placeholder
			// text is never searched. For example, entering the box sets Text to empty while the
			// color is still grey, which triggers an empty search.
			if (sourceTablesSearchTextBox.ForeColor == SystemColors.GrayText)
			{
				SearchAsync(string.Empty);
			}
			else
			{
				SearchAsync(sourceTablesSearchTextBox.Text.Trim());
			}
		}

		private void AddRelatedTablesClick(object sender, EventArgs e)
		{
			AddRelatedTables(false);
		}

		private void AddAllRelatedTablesClicked(object sender, EventArgs e)
		{
			AddRelatedTables(true);
		}

		/// <summary>
		/// Finds the table at the selected node and fetches relations for it; recursive is passed
		/// through to the adapter.
		/// </summary>
		private void AddRelatedTables(bool recursive)
		{
			var virtualTableTag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
			// Single requires the node to have exactly one relation path.
			var relationPath = virtualTableTag.RelationPaths.Single().AsMutable();

			string tableName;
			if (!relationPath.RelationNames.Any())
			{
				// At base table node
				tableName = virtualTableTag.VirtualJoinViewBuilder.BaseTableName;
			}
			else
			{
				// At relation node
				var relationName = relationPath.RelationNames.Last();
				// At a relation node, the table is the left table of the last relation in the
				// path.
				var relation = model.BuildExtendedSchema().Relations
					.Single(r => r.Name == relationName);
				tableName = relation.LeftTable.Name;
			}

			// If the table is not among the known identifiers, nothing is fetched.
			var tableIdentifier = tableIdentifiers.SingleOrDefault(ti => ti.Name == tableName);
			if (tableIdentifier != null)
			{
				AddRelatedTableAsync(virtualTableTag.VirtualJoinViewBuilder, relationPath, new[] {tableIdentifier}, recursive);
			}
		}

		private void AddRelatedTableAsync(VirtualJoinViewBuilder vjvBuilder, MutableVirtualJoinViewRelationPath relationPath, IEnumerable<TableIdentifier> tableIdentifiers, bool recursive)
		{
			// The busy count is raised before the task starts. The final continuation has no
			// options, so it lowers the count even after a failure or cancellation.
			IncrementViewsBusyCount();
			UpdateButtonStates();

			var ct = cancellationTokenSource.Token;
			Task.Factory
				.StartNew(() => GetRelatedTables(tableIdentifiers, recursive), ct)
				.ContinueWith(task => GetRelatedTablesFinished(task, vjvBuilder, relationPath, recursive),
					ct,
					TaskContinuationOptions.OnlyOnRanToCompletion,
					TaskScheduler.FromCurrentSynchronizationContext())
				.ContinueWith(_ => DecrementViewsBusyCount(), CancellationToken.None);
		}

		/// <summary>
		/// Runs on the worker task with the dialog's cancellation token.
		/// </summary>
		private DataAdapterMethodResult<IReadOnlyList<DataRelationSchema>> GetRelatedTables(IEnumerable<TableIdentifier> tableIdentifiers, bool recursive)
		{
			var adapter = this.model.DataSource.DataSourceLink;
			return adapter.GetTableRelations(model.ExecutionContext, model.TransientCredentials, cancellationTokenSource.Token, tableIdentifiers, recursive);
		}

		/// <summary>
		/// Searches the top-level nodes by builder reference and returns -1 when none matches.
		/// </summary>
		private int NodeIndexOfVjvBuilder(VirtualJoinViewBuilder vjvBuilder)
		{
			for (var i = 0; i < virtualTablesTreeView.Nodes.Count; i++)
			{
				if (((VirtualTableTag) virtualTablesTreeView.Nodes[i].Tag).VirtualJoinViewBuilder == vjvBuilder)
					return i;
			}
			return -1;
		}
	}
}
