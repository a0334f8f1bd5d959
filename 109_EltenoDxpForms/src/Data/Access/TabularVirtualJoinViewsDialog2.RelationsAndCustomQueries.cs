/*
 * Handles the relation, custom-query, user-defined-schema, label-editing and data-adapter actions
 * of the virtual join view dialog. Each handler opens a nested modal dialog and, on OK, changes
 * the shared model's ModellingBuilder (relation builders, custom queries, join view builders). It
 * then rebuilds the tree view or the affected node and the button states. Replacing the data
 * adapter runs on a background task: a UI-context continuation applies its result, and a final
 * continuation always restores the busy counters. Related-table results arrive through
 * GetRelatedTablesFinished, which merges new relations into the schema before extending a join
 * view.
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
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.Access
{
	internal partial class TabularVirtualJoinViewsDialog2 : Form
	{
		/// <summary>
		/// On success, merges the fetched relations into the model schema and picks how many
		/// relation levels to add. It adds those paths, hides new columns that are excluded by
		/// default and rebuilds the node. On failure, it shows the adapter error instead.
		/// </summary>
		private void GetRelatedTablesFinished(Task<DataAdapterMethodResult<IReadOnlyList<DataRelationSchema>>> task, VirtualJoinViewBuilder vjvBuilder, MutableVirtualJoinViewRelationPath relationPath, bool recursive)
		{
			if (task.Result.Successful)
			{
				model.MergeIntoSchema(task.Result.Content);

				// Built after the merge so that the lookups below can see the newly fetched
				// relations and tables.
				var extendedSchema = model.BuildExtendedSchema();
				// A non-recursive request always adds exactly one level of relations.
				int relationsToAdd = 1;

				if (recursive)
				{
					// With an empty path the base table is the starting point; otherwise the
					// LeftTable of the path's last relation is used.
					var rightMostTableSchema = relationPath.RelationNames.Any() ? extendedSchema.Relations[relationPath.RelationNames.Last()].LeftTable : extendedSchema.Tables[vjvBuilder.BaseTableName];

					bool keepAdding = true;
					while (keepAdding)
					{
						// The depth grows one level at a time while CountColumns reports through
						// keepAdding that deeper levels exist. It stops early once the extra
						// columns would exceed MaxRelatedColumnsToAdd. For example, with 10
						// existing columns and a limit of 50, a depth giving 70 columns (70 - 10 =
						// 60 > 50) keeps the previous depth and informs the user.
						var numPotentialRelatedColumns = VirtualJoinViewsModel.CountColumns(rightMostTableSchema, extendedSchema, relationsToAdd + 1, out keepAdding);
						var numActualRelatedColumns = rightMostTableSchema.Columns.Count;

						if (numPotentialRelatedColumns - numActualRelatedColumns > MaxRelatedColumnsToAdd)
						{
							MessageBoxUtilities.ShowLocalizedInformation(this, Resources.VirtualJoinViewNotAddingAllTables, new object[] { relationsToAdd });
							break;
						}

						relationsToAdd++;
					}
				}

				// Column names are captured before the paths are added, so that only the columns
				// added by the new paths are handled below.
				var preRelationsColumnNames = new HashSet<string>(vjvBuilder.Build().CreateSchema(extendedSchema, true, true).Columns.Select(c => c.Name));
				model.AddRelationPaths(vjvBuilder, relationPath, relationsToAdd, new HashSet<string>(), extendedSchema);

				var newColumns = vjvBuilder.Build().CreateSchema(extendedSchema, true, true).Columns.Where(c => !preRelationsColumnNames.Contains(c.Name));

				// some columns are set to be invisible by default, this will replicate that
				foreach (var column in newColumns)
				{
					if (column.ExcludeByDefault)
					{
						var originColumn = column.Attributes["VirtualJoinView.OriginColumn"];
						// The relation path is stored in the attribute as tab-separated relation
						// names.
						var path = column.Attributes["VirtualJoinView.RelationPath"].Split('\t');
						vjvBuilder.SetColumnVisible(path, originColumn, false);
					}
				}

				RebuildNodeForVjvBuilder(vjvBuilder, relationPath.RelationNames);
			}
			else
			{
				// Would like to show the error dialog nested within the progress dialog, if possible
				using (var errorDialog = new DataAdapterErrorDialog(task.Result.Error, false))
				{
					errorDialog.ShowDialog(this);
				}
			}
		}

		/// <summary>
		/// Creates a relation whose foreign key table is the selected table. It is added to the
		/// model and the join view only if the relation dialog returns OK.
		/// </summary>
		private void NewRelationMenuItemClick(object sender, EventArgs e)
		{
			var selectedTag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;
			var relationBuilder = new DataAccessRelationBuilder
			{
				ForeignKeyTableName = selectedTag.BaseTableSchema.Name
			};

			IReadOnlyList<DataRelationJoinType> supportedJoinTypes = Capabilities.SupportedJoinTypes;

			// The builder's default join type is kept only when the source supports it.
			if (!supportedJoinTypes.Contains(relationBuilder.JoinType))
			{
				// This falls back to the first join type the source supports. Inner is used only
				// when the source reports none.
				relationBuilder.JoinType = supportedJoinTypes.Any() ? supportedJoinTypes.First() : DataRelationJoinType.Inner;
			}

			using (var dialog = new TabularVirtualJoinViewsRelationDialog2(model, capabilities, relationBuilder, tableIdentifiers))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					model.ModellingBuilder.RelationBuilders.Add(relationBuilder);
					var relationPath = new MutableVirtualJoinViewRelationPath();
					// Single() requires the selected tag to have exactly one relation path. The
					// new path is that path extended by the new relation's name.
					relationPath.RelationNames.AddRange(selectedTag.RelationPaths.Single().RelationNames.Concat(new[] { relationBuilder.Name }));
					selectedTag.VirtualJoinViewBuilder.AddRelationPath(relationPath);
					RebuildNodeForVjvBuilder(selectedTag.VirtualJoinViewBuilder, relationPath.RelationNames);
				}
			}
		}

		/// <summary>
		/// Edits a copy of the relation builder, so cancelling leaves the model unchanged.
		/// </summary>
		private void EditRelationMenuItemClick(object sender, EventArgs e)
		{
			var selectedTag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;

			var pathToPrimaryKeyTable = selectedTag.RelationPaths.Single();
			var relationName = pathToPrimaryKeyTable.RelationNames.Last();

			// Single() throws if no relation builder, or more than one, has the path's last
			// relation name.
			var originalAccessRelationBuilder = model.ModellingBuilder.RelationBuilders.Single(rb => rb.Name == relationName);
			var clonedAccessRelationBuilder = new DataAccessRelationBuilder(originalAccessRelationBuilder);

			using (var dialog = new TabularVirtualJoinViewsRelationDialog2(model, capabilities, clonedAccessRelationBuilder, tableIdentifiers))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// The original is swapped for the edited copy, which is appended at the end of
					// the list.
					model.ModellingBuilder.RelationBuilders.Remove(originalAccessRelationBuilder);
					model.ModellingBuilder.RelationBuilders.Add(clonedAccessRelationBuilder);

					if (clonedAccessRelationBuilder.PrimaryKeyTableName != originalAccessRelationBuilder.PrimaryKeyTableName)
					{
						// When the primary key table changes, the old path and every path
						// descending from it are removed. One path ending in the edited relation's
						// name is re-added. For example, paths [A, B] and [A, B, C] become just
						// [A, B'].
						var subPathsToRemove = selectedTag.VirtualJoinViewBuilder.RelationPaths.Where(rp => rp.AsImmutable().IsEqualToOrDescendantFrom(pathToPrimaryKeyTable)).ToList();
						foreach (MutableVirtualJoinViewRelationPath subPathToRemove in subPathsToRemove)
						{
							selectedTag.VirtualJoinViewBuilder.RemoveRelationPath(subPathToRemove);
						}

						var newPath = pathToPrimaryKeyTable.RelationNames.ToList();
						newPath[newPath.Count - 1] = clonedAccessRelationBuilder.Name;

						var mutableVirtualJoinViewRelationPath = new MutableVirtualJoinViewRelationPath();
						mutableVirtualJoinViewRelationPath.RelationNames.AddRange(newPath);
						selectedTag.VirtualJoinViewBuilder.AddRelationPath(mutableVirtualJoinViewRelationPath);
					}

					// The whole tree is rebuilt because removed sub-paths can affect nodes other
					// than the selected one.
					BuildVirtualTreeView();
					UpdateColumnsList(false);
					UpdateButtonStates();
				}
			}
		}

		private void NewCustomQueryToolStripMenuItemClick(object sender, EventArgs e)
		{
			// A placeholder schema flagged as a custom query with empty query text, named with the
			// first free generated name.
			var placeholderSchema = new MutableDataTableSchema(GenerateNewCustomQueryName(), string.Empty);
			placeholderSchema.Attributes["IsCustomQuery"] = bool.TrueString;
			placeholderSchema.Attributes["CustomQuery"] = string.Empty;

			using (var customQueryDialog = CreateCustomQueryDialog(placeholderSchema.AsImmutable()))
			{
				if (customQueryDialog.ShowDialog(this) == DialogResult.OK)
				{
					var newSchema = customQueryDialog.ResultingQuery;
					model.ModellingBuilder.CustomQueries.Add(newSchema);
					AddView(newSchema);
				}
			}
		}

		private CustomQueryDialog CreateCustomQueryDialog(DataTableSchema schema)
		{
			var takenDisplayNames = GetTakenCustomQueryDisplayNames();
			// The schema's own display name is removed so that keeping its current name is not
			// reported as taken.
			takenDisplayNames.Remove(schema.DisplayName);

			return new CustomQueryDialog(schema, takenDisplayNames, model, Capabilities);
		}

		private ISet<string> GetTakenCustomQueryDisplayNames()
		{
			// Display names are compared case-insensitively across both join view names and custom
			// query display names.
			var takenNameSet = new HashSet<string>(
				model.ModellingBuilder.VirtualJoinViewBuilders.Select(vjv => vjv.Name),
				StringComparer.OrdinalIgnoreCase);

			takenNameSet.AddRange(
				model.ModellingBuilder.CustomQueries.Select(cq => cq.DisplayName));

			return takenNameSet;
		}

		private string GenerateNewCustomQueryName()
		{
			// Internal names are compared by ordinal, unlike display names. The first unused
			// suffix is chosen: with EltenoCustomQuery1 and EltenoCustomQuery3 taken, the result
			// is EltenoCustomQuery2.
			var names = new HashSet<string>(
				model.ModellingBuilder.CustomQueries.Select(c => c.Name),
				StringComparer.Ordinal);

			// The range is lazy, so only suffixes up to the first free one are generated.
			return Enumerable.Range(1, int.MaxValue)
				.Select(i => "EltenoCustomQuery" + i)
				.First(n => !names.Contains(n));
		}

		private void EditCustomQueryToolStripMenuItemClick(object sender, EventArgs e)
		{
			TreeNode selectedNode = virtualTablesTreeView.SelectedNode;
			if (selectedNode == null) return;

			var selectedTag = (VirtualTableTag)selectedNode.Tag;
			// Only nodes whose base table is a custom query can be edited here.
			if (selectedTag.BaseTableSchema == null || !selectedTag.BaseTableSchema.IsCustomQuery) return;

			using (var customQueryDialog = CreateCustomQueryDialog(selectedTag.BaseTableSchema))
			{
				if (customQueryDialog.ShowDialog(this) == DialogResult.OK)
				{
					var newSchema = customQueryDialog.ResultingQuery;
					bool isNewJoinModelNeeded = false;

					// If any node using this query cannot be edited, there are two outcomes. For a
					// non-Custom destination, the query is cloned into a new join view builder and
					// the selected relation is repointed at the clone. For a Custom destination,
					// the dialog switches to unlocked edit mode.
					if (IsBaseTableSchemaReadOnly(selectedTag.BaseTableSchema))
					{
						if (model.Destination != DataDestination.Custom)
						{
							newSchema = CloneCustomQuery(newSchema);
							AddVirtualJoinViewBuilder(newSchema);
							var relationName = selectedTag.RelationPaths.Single().RelationNames.Last();
							model.ModellingBuilder.RelationBuilders.First(b => b.Name == relationName).PrimaryKeyTableName = newSchema.Name;
							isNewJoinModelNeeded = true;
						}
						else
						{
							isUnlockedEditMode = true;
						}
					}

					// Replaces the query with the same Name, or appends it if none matches.
					UpdateCustomQueryInModellingBuilder(newSchema);

					// A root node's join view is renamed directly. A joined node is renamed
					// through a matching join view node, unless the relation was repointed to a
					// clone above.
					if (selectedTag.IsRootNode)
					{
						selectedTag.VirtualJoinViewBuilder.Name = newSchema.DisplayName;
					}
					else if (!isNewJoinModelNeeded)
					{
						// if the selected table is a join, it will preferably use the first join with that name
						var node = FindVirtualTableNodeWithPath(selectedTag.BaseTableSchema.DisplayName, Array.Empty<string>(), null);
						if (node != null)
						{
							((VirtualTableTag)node.Tag).VirtualJoinViewBuilder.Name = newSchema.DisplayName;
						}
					}

					BuildVirtualTreeView();
				}
			}
		}

		/// <summary>
		/// A schema counts as read-only when any node using it (matched by Name) fails
		/// TableCanBeEdited. With no matching nodes, All() is true, so the schema is not read-only.
		/// </summary>
		private bool IsBaseTableSchemaReadOnly(DataTableSchema schema)
		{
			return !FindVirtualTableNodes(tag =>
				tag.BaseTableSchema != null && tag.BaseTableSchema.Name == schema.Name, true, null)
				.All(TableCanBeEdited);
		}

		private void EditUserDefinedSchemaToolStripMenuItemClick(object sender, EventArgs e)
		{
			TreeNode selectedNode = virtualTablesTreeView.SelectedNode;

			var selectedTag = (VirtualTableTag)selectedNode.Tag;
			var schemaName = selectedTag.BaseTableSchema.Name;

			// All nodes sharing this schema are collected first, because the edit is applied to
			// each of them.
			var affectedNodes = FindVirtualTableNodes(t => t.BaseTableSchema != null && t.BaseTableSchema.Name == schemaName, false, null).ToList();

			// warn if there are more joins that will also be updated due to a change in the schema
			if (affectedNodes.Count > 1)
			{
				// Lists the other affected nodes, one per line, in the confirmation prompt.
				var names = string.Join(Environment.NewLine, affectedNodes.Where(n => n != selectedNode).Select(n => n.Text));
				var results = MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Resources.EditUserDefinedSchemaSideEffectPrompt, names);
				if (results != DialogResult.Yes) return;
			}

			using (var resultDialog = new DefineSchemaDialog(model, selectedTag.BaseTableSchema))
			{
				if (resultDialog.ShowDialog(this) == DialogResult.OK)
				{
					// Single() expects the schema dialog to yield exactly one schema.
					var schema = resultDialog.Result.Single();
					model.MergeIntoSchema(new[] { schema });
					UpdatePromptDefinitionsWithProgress(new[] { schema });

					foreach (TreeNode node in affectedNodes)
					{
						var tag = (VirtualTableTag)node.Tag;
						// Each affected join view receives the prompt definitions that the new
						// schema requires.
						foreach (var requiredPromptDefinition in GetRequiredPromptDefinitions(schema.AsMutable()))
						{
							tag.VirtualJoinViewBuilder.SetPromptDefinition(requiredPromptDefinition.RelationPath, requiredPromptDefinition.AsMutable());
						}

						// Each tag is replaced so that it refers to the edited schema rather than
						// the old one.
						node.Tag = new VirtualTableTag(schema, tag.VirtualJoinViewBuilder, tag.RelationPaths.Select(r => r.AsMutable()));
					}

					AfterVirtualTableNodeUpdated(selectedNode);
				}
			}
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Rebuilding the tree and buttons lets the previously locked nodes become editable.
		/// </summary>
		private void UnlockEditClicked(object sender, EventArgs e)
		{
			isUnlockedEditMode = true;
			BuildVirtualTreeView();
			UpdateButtonStates();
		}

		private void EditDataSourceClicked(object sender, EventArgs e)
		{
			EditDataAdapter(model.CreateAdapterViewModel());
		}

		private void EditDataAdapter(DataAdapterViewModel dataAdapter)
		{
			var viewRegistry = model.ExecutionContext.GetService<ViewRegistry>();
			using (var dataSourceConfigDialog = DataAdapterUtilities.CreateAdapterDialog(this, viewRegistry, dataAdapter))
			{
				// The adapter dialog factory may return null, in which case nothing happens.
				if (dataSourceConfigDialog != null && dataSourceConfigDialog.ShowDialog(this) == DialogResult.OK)
				{
					ReplaceDataAdapterAsync(dataAdapter);
				}
			}
		}

		private void ReplaceDataAdapterAsync(DataAdapterViewModel dataAdapter)
		{
			// Both busy counters are raised here and lowered by the last continuation. That
			// continuation has no options and uses CancellationToken.None, so it runs whether the
			// work completes, faults or is cancelled. ReplaceDataSourceFinished runs only after a
			// successful run, on the UI context captured here.
			IncrementSourceTablesBusyCount();
			IncrementViewsBusyCount();
			var cancellationToken = cancellationTokenSource.Token;

			Task.Factory
				.StartNew(() => ReplaceDataAdapter(dataAdapter), cancellationToken)
				.ContinueWith(ReplaceDataSourceFinished, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext())
				.ContinueWith(_ =>
				{
					DecrementSourceTablesBusyCount();
					DecrementViewsBusyCount();
				}, CancellationToken.None);
		}

		/// <summary>
		/// Runs on a background task and reassigns the capabilities field. Only
		/// DataAdapterException becomes an error result; any other exception or a cancellation ends
		/// the task without the finish step running.
		/// </summary>
		private ReplaceDataAdapterResult ReplaceDataAdapter(DataAdapterViewModel dataAdapter)
		{
			try
			{
				var cancellationToken = cancellationTokenSource.Token;
				var tableIdentifiers = model.ReplaceDataAdapter(dataAdapter, capabilities, cancellationToken);
				capabilities = model.DataSource.DataSourceLink.LoadConsolidatedCapabilities(model.ExecutionContext, model.TransientCredentials).AssertSuccessful();
				var sourceTreeNodes = SourceTablesTreeViewModel.CreateRootNodes(tableIdentifiers);
				// Cancellation is checked after the slow calls, so a cancelled replacement skips
				// updating the source tables.
				cancellationToken.ThrowIfCancellationRequested();
				return new ReplaceDataAdapterResult(tableIdentifiers, sourceTreeNodes);
			}
			catch (DataAdapterException error)
			{
				return new ReplaceDataAdapterResult(dataAdapter, error.Error);
			}
		}

		private void ReplaceDataSourceFinished(Task<ReplaceDataAdapterResult> task)
		{
			// A null AdapterError means success: the source tree, the virtual tree and the buttons
			// are refreshed.
			if (task.Result.AdapterError == null)
			{
				UpdateSourceTables(task.Result.SourceTables, task.Result.ViewNodes);
				BuildVirtualTreeView();
				UpdateButtonStates();
			}
			else
			{
				// After showing the error, the adapter editor reopens with the same view model so
				// the user can correct the settings and retry. BeginInvoke defers this until the
				// current continuation returns.
				BeginInvoke(new Action(() =>
				{
					// Would like to show the error dialog nested within the progress dialog, if possible
					using (var errorDialog = new DataAdapterErrorDialog(task.Result.AdapterError, false))
					{
						errorDialog.ShowDialog(this);
						EditDataAdapter(task.Result.DataAdapter);
					}
				}));
			}
		}

		private void VirtualTablesTreeViewAfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			var oldLabel = e.Node.Text.Trim();
			var newLabel = (e.Label ?? string.Empty).Trim();
			// An empty label (including a null one from a cancelled edit) or an unchanged trimmed
			// label cancels the edit without changes.
			if (newLabel.Length == 0 || newLabel == oldLabel)
			{
				e.CancelEdit = true;
				return;
			}

			var tag = (VirtualTableTag)virtualTablesTreeView.SelectedNode.Tag;

			// at least until we can generically support renaming join elements
			if (tag.BaseTableSchema == null)
			{
				e.CancelEdit = true;
				return;
			}

			// The builder being renamed is excluded, so the new name is checked only against the
			// other join views.
			var vjvsToConsiderWhenNamingUniquely = model.ModellingBuilder.VirtualJoinViewBuilders
				.Where(vb => vb != tag.VirtualJoinViewBuilder)
				.Select(vb => vb.Name)
				.ToList();

			var newUniqueLabel = NameString.CreateUniqueName(newLabel, vjvsToConsiderWhenNamingUniquely);

			tag.VirtualJoinViewBuilder.Name = newUniqueLabel;

			// For a custom query, the schema's display name, the model entry, the related node
			// texts and the node's tag are all updated to the new name.
			if (tag.BaseTableSchema != null && tag.BaseTableSchema.IsCustomQuery)
			{
				// update the model as well if it's a custom query
				var mutableSchema = tag.BaseTableSchema.AsMutable();
				mutableSchema.DisplayName = newUniqueLabel;
				var newSchema = mutableSchema.AsImmutable();
				UpdateCustomQueryInModellingBuilder(newSchema);
				UpdateRelatedNodeTexts(newSchema, null, null);
				tag = new VirtualTableTag(newSchema, tag.VirtualJoinViewBuilder, tag.RelationPaths.Select(r => r.AsMutable()));
				e.Node.Tag = tag;
			}

			// When the stored name differs from the typed text (whether trimmed or made unique),
			// the text is set directly and the edit is cancelled. Otherwise the tree view would
			// apply the typed label.
			if (e.Label != newUniqueLabel)
			{
				e.Node.Text = newUniqueLabel;
				e.CancelEdit = true;
			}

			AfterVirtualTableNodeUpdated(e.Node);
		}

		/// <summary>
		/// Matches custom queries by Name: an existing entry keeps its position and is replaced,
		/// while an unknown one is appended.
		/// </summary>
		private void UpdateCustomQueryInModellingBuilder(DataTableSchema customQuery)
		{
			var idx = model.ModellingBuilder.CustomQueries.FindIndex(t => t.Name == customQuery.Name);
			if (idx == -1)
			{
				model.ModellingBuilder.CustomQueries.Add(customQuery);
			}
			else
			{
				model.ModellingBuilder.CustomQueries[idx] = customQuery;
			}
		}
	}
}
