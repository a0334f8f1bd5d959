/*
 * Edits the ordered list of prompt definitions attached to a virtual join view and to its relation
 * paths. The constructor gathers the existing definitions, sorts them by their stored Index and
 * wraps each in a row marked available when it still matches a view column or named parameter.
 * Unless the caller passes the possible definitions, OnFormLoad fetches them from the data adapter
 * on a background task; until they arrive, Busy is true and UpdateFormState keeps the buttons
 * disabled. New, Edit, Up and Down keep rows in an order CanPrecede accepts, and OkClick writes
 * the rows back into the view with Index set to each row's position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Forms.Data.Access
{
	[DoNotUseOutsideAssembly]
	internal partial class DefinePromptingDialog : Form
	{
		
		#region FIELDS

		#region Special purpose fields
		/// <summary>
		/// Cancelled by the Cancel button and passed to the background fetch and the adapter calls
		/// it makes; disposed in Dispose.
		/// </summary>
		private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		private readonly VirtualJoinViewsModel model;
		private readonly VirtualJoinViewBuilder originalView; // nullable
		/// <summary>
		/// Extended schema of the whole model, built once; GetAdapterPromptDefinitions takes the
		/// base table and relation tables from it.
		/// </summary>
		private readonly DataSchema schema;
		/// <summary>
		/// Schema of the edited view; the origin column, origin dimension and relation path
		/// attributes on its columns are what prompt definitions are matched against.
		/// </summary>
		private readonly DataTableSchema viewSchema;

		/// <summary>
		/// Grid rows in display order; a BindingList so inserts, replacements and swaps show up in
		/// the bound grid, and a row's position becomes its Index in OkClick.
		/// </summary>
		private readonly IList<PromptDefinitionRow> promptDefinitions;
		private readonly Color unavailableRowColor;
		private readonly Font unavailableRowFont;
		/// <summary>
		/// Passed unchanged to every AddEditPromptDialog opened from this form.
		/// </summary>
		private readonly int maxSelectionLimit;
		/// <summary>
		/// Either supplied by the caller or filled after the background fetch; while it is null,
		/// Busy is true.
		/// </summary>
		private IReadOnlyList<PromptDefinition> allPossiblePromptDefinitions;
		#endregion

		#endregion


		/// <summary>
		/// Leaves the possible definitions null, so OnFormLoad fetches them from the adapter.
		/// </summary>
		public DefinePromptingDialog(VirtualJoinViewsModel model, SqlQueryCapabilities capabilities, VirtualJoinViewBuilder selectedView)
			: this(model, capabilities, selectedView, null)
		{
		}

		public DefinePromptingDialog(VirtualJoinViewsModel model, SqlQueryCapabilities capabilities, VirtualJoinViewBuilder selectedView, IReadOnlyList<PromptDefinition> allPossiblePromptDefinitions)
			: this()
		{
			this.model = model;
			originalView = selectedView;
			schema = model.BuildExtendedSchema();
			// Uses selectedView directly, so this constructor needs a non-null view.
			viewSchema = originalView.Build().CreateSchema(schema, false, false);

			this.allPossiblePromptDefinitions = allPossiblePromptDefinitions;

			maxSelectionLimit = capabilities.MaximumMarkingInQuerySize;

			var list = new List<MutablePromptDefinition>();
			list.AddRange(originalView.PromptDefinitions);
			foreach (var relationPath in originalView.RelationPaths)
			{
				foreach (var pd in relationPath.PromptDefinitions)
				{
					// Stamps each definition with its path's relation names, in place, so matching
					// and OkClick's SetPromptDefinition can tell which path it belongs to.
					pd.RelationPath = relationPath.RelationNames;
					list.Add(pd);
				}
			}
			// Sorting by the Index stored by OkClick restores the saved order; availability is
			// computed once here and never refreshed.
			var rows = list
				.OrderBy(p => p.Index)
				.Select(pd => new PromptDefinitionRow(pd, IsAvailable(pd.AsImmutable())))
				.ToList();
			promptDefinitions = new BindingList<PromptDefinitionRow>(rows);
		}


		private DefinePromptingDialog()
		{
			InitializeComponent();

			// Turned off so the grid shows only the three designer columns, bound by
			// DataPropertyName to DisplayName, Description and Selection.
			promptsDataGridView.AutoGenerateColumns = false;
			busyIndicator.InternalInitialize(promptsDataGridView, null, null);
			busyIndicator.DelayMilliseconds = 1000;
			unavailableRowColor = Color.Red;
			// Italic copy of the grid font used for unavailable rows; owned by this form and
			// disposed in Dispose.
			unavailableRowFont = new Font(promptsDataGridView.Font.FontFamily, promptsDataGridView.Font.Size, FontStyle.Italic);
		}

		private bool Busy
		{
			get { return allPossiblePromptDefinitions == null; }
		}

		#region Overriden methods

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				cancellationTokenSource.Dispose();
				unavailableRowFont.Dispose();

				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion


		#region STATIC METHODS

		/// <summary>
		/// Equal priorities may appear in either order; with priorities 1 and 2, the 1 may precede
		/// the 2 but not the reverse.
		/// </summary>
		private static bool CanPrecede(MutablePromptDefinition precedingPrompt, MutablePromptDefinition followingPrompt)
		{
			return precedingPrompt.OrderPriority <= followingPrompt.OrderPriority;
		}
		#endregion

		#region EVENT HANDLERS

		#region Form level event handlers

		private async void OnFormLoad(object sender, EventArgs e)
		{
			promptsDataGridView.DataSource = promptDefinitions;

			instructionLabel.Text = Localization.Format(Properties.Resources.DefinePromptingDialog_Instruction, originalView.Name);

			UpdateFormState();

			// With supplied definitions there is no fetch; the first column is repainted because
			// PromptDefinitionRow raises no change events when display names change.
			if (allPossiblePromptDefinitions != null)
			{
				UpdatePromptDefinitionDisplayNames();
				promptsDataGridView.InvalidateColumn(0);
				return;
			}

			try
			{
				// GetPromptDefinitions runs on the thread pool, and the await resumes on the UI
				// thread, where the control updates below run.
				var result = await Task.Run(() => GetPromptDefinitions(), this.cancellationTokenSource.Token);
				if (result.Successful)
				{
					// Setting this ends Busy, so the UpdateFormState call that follows enables the
					// buttons.
					allPossiblePromptDefinitions = result.Content;

					UpdateFormState();
					UpdatePromptDefinitionDisplayNames();
					promptsDataGridView.InvalidateColumn(0);
				}
				else
				{
					//if we didnt successfully get prompt definitions then just turn off the busy indicator
					//and enable the form. Once the prompt definitions become available and are not needed
					//then everything will be fine. This could have been a case where the database doesnt 
					//yet have the tables to be able to inspect what prompt definitions are available.
					busyIndicator.Busy = false;

					// After showing the error, setting DialogResult to Cancel closes the form.
					using (var promptErrorDialog = new DataAdapterErrorDialog(result.Error, false))
					{
						promptErrorDialog.ShowDialog(this);
						DialogResult = DialogResult.Cancel;
					}
				}
			}
			catch (ProgressCanceledException)
			{
				//The form has been disposed and we should silently ignore this exception
			}
		}

		/// <summary>
		/// Builds the list offered by New and Edit: named-parameter definitions first, deduplicated
		/// by name, then where-parameter definitions that match a column of the view, each given
		/// that column's relation path and display name.
		/// </summary>
		private DataAdapterMethodResult<IReadOnlyList<PromptDefinition>> GetPromptDefinitions()
		{
			var adapterResult = GetAdapterPromptDefinitions();
			if (!adapterResult.Successful)
			{
				return adapterResult;
			}

			// Deferred query, enumerated again for the where-parameter dictionary below.
			var unprocessedPromptDefinitions = adapterResult.Content.OrderBy(p => p.OrderPriority);

			var promptDefinitions = new List<PromptDefinition>();
			// Because the input is sorted by OrderPriority, the lowest-priority definition of each
			// name wins; for "Region" at priorities 1 and 3, only the priority 1 one is kept.
			var processedParameters = new HashSet<string>();
			foreach (var definition in unprocessedPromptDefinitions.Where(p => p.IsNamedParameterType))
			{
				if (processedParameters.Add(definition.Name))
				{
					promptDefinitions.Add(definition);
				}
			}

			// ToDictionary throws ArgumentException if two where-parameter definitions share the
			// same table name and name.
			var processablePromptDefinitions = unprocessedPromptDefinitions.Where(p => p.IsWhereParameterType).ToDictionary(p => Tuple.Create(p.TableName, p.Name));
			foreach (var column in viewSchema.Columns)
			{
				string originColumn;
				// Columns without origin attributes come from the base table under their own name.
				if (!column.Attributes.TryGetValue("VirtualJoinView.OriginColumn", out originColumn))
				{
					originColumn = column.Name;
				}
				string originDimension;
				if (!column.Attributes.TryGetValue("VirtualJoinView.OriginDimension", out originDimension))
				{
					originDimension = originalView.BaseTableName;
				}

				// A column with OriginDimension "Customers" and OriginColumn "City" looks up the
				// key (Customers, City).
				var key = Tuple.Create(originDimension, originColumn);
				PromptDefinition definition;
				if (processablePromptDefinitions.TryGetValue(key, out definition))
				{
					var mutableDefinition = definition.AsMutable();
					string relationPath;
					if (column.Attributes.TryGetValue("VirtualJoinView.RelationPath", out relationPath))
					{
						// The attribute holds relation names joined by tabs, the same format
						// GetColumnSchemaForPromptDefinition compares against.
						mutableDefinition.RelationPath = relationPath.Split(new[] { '\t' });
					}
					// Takes the view column's display name, so a renamed column is offered under
					// its new name.
					mutableDefinition.DisplayName = column.GetDisplayName();
					promptDefinitions.Add(mutableDefinition.AsImmutable());
				}
			}

			return new DataAdapterMethodResult<IReadOnlyList<PromptDefinition>>(promptDefinitions);
		}

		/// <summary>
		/// Asks the adapter for prompt definitions over a reduced schema: the base table plus the
		/// left table of the last relation in each relation path, with no relations.
		/// </summary>
		private DataAdapterMethodResult<IReadOnlyList<PromptDefinition>> GetAdapterPromptDefinitions()
		{
			// Keyed by table name, so a table reached by several paths is included once.
			var tables = new Dictionary<string, DataTableSchema> { { originalView.BaseTableName, schema.Tables[originalView.BaseTableName] } };
			foreach (var path in originalView.RelationPaths)
			{
				DataRelationSchema relation;
				if (schema.Relations.TryGet(path.RelationNames.Last(), out relation))
				{
					var table = relation.LeftTable;
					tables[table.Name] = table;
				}
			}
			var extendedSchema = new DataSchema(tables.Values, Enumerable.Empty<DataRelationSchema>());
			var placeholderInfo = model.ModellingBuilder.AdapterDataSchema.AdapterSchemaInfo;
			// Only adapters that load schema iteratively get fresh schema info for the reduced
			// schema; others reuse the modelling builder's info.
			if (model.DataSource.DataSourceLink.DataAdapter.Capabilities.SupportsIterativeSchemaLoading)
			{
				var schemaInfoResult = model.DataSource.DataSourceLink.GetAdapterSchemaInfo(model.ExecutionContext, model.TransientCredentials, cancellationTokenSource.Token, extendedSchema);
				if (!schemaInfoResult.Successful)
				{
					return new DataAdapterMethodResult<IReadOnlyList<PromptDefinition>>(schemaInfoResult.Error);
				}
				placeholderInfo = schemaInfoResult.Content;
			}
			return model.DataSource.DataSourceLink.GetPromptDefinitions(model.ExecutionContext, model.TransientCredentials, new AdapterDataSchema(extendedSchema, placeholderInfo), cancellationTokenSource.Token);
		}

		/// <summary>
		/// Available means a where-parameter matching a view column, or a name found in the view's
		/// named parameters.
		/// </summary>
		private bool IsAvailable(PromptDefinition promptDefinition)
		{
			return GetColumnSchemaForPromptDefinition(promptDefinition) != null || viewSchema.NamedParameters.ContainsKey(promptDefinition.Name);
		}

		private DataColumnSchema GetColumnSchemaForPromptDefinition(PromptDefinition promptDefinition)
		{
			if (!promptDefinition.IsWhereParameterType)
			{
				return null;
			}
			// Base table columns have no relation path attribute and get an empty string, which
			// equals joining an empty relation path.
			var separator = '\t'.ToString(System.Globalization.CultureInfo.InvariantCulture);
			var promptDefinitionRelationPath = string.Join(separator, promptDefinition.RelationPath);
			return viewSchema.Columns.FirstOrDefault(col =>
				{
					string relationPath;
					if (!col.Attributes.TryGetValue("VirtualJoinView.RelationPath", out relationPath))
					{
						relationPath = string.Empty;
					}

					string originColumn;
					if (!col.Attributes.TryGetValue("VirtualJoinView.OriginColumn", out originColumn))
					{
						originColumn = col.Name;
					}
					// A definition named "City" with path ["R1","R2"] matches the column whose
					// origin column is "City" and whose relation path is "R1\tR2".
					return originColumn == promptDefinition.Name && relationPath == promptDefinitionRelationPath;
				});
		}

		/// <summary>
		/// okButton has DialogResult OK, so this runs as the form closes; every list is cleared
		/// first, so removed rows disappear from the view and each remaining row is re-added
		/// exactly once.
		/// </summary>
		private void OkClick(object sender, EventArgs e)
		{
			originalView.PromptDefinitions.Clear();
			foreach (var path in originalView.RelationPaths)
			{
				path.PromptDefinitions.Clear();
			}

			for (int index = 0; index < promptDefinitions.Count; index++)
			{
				var row = promptDefinitions[index];
				// Storing the position lets the constructor's OrderBy rebuild the same order next
				// time.
				row.MutablePromptDefinition.Index = index;
				var relationPath = row.MutablePromptDefinition.RelationPath;
				originalView.SetPromptDefinition(relationPath, row.MutablePromptDefinition);
			}
		}

		private void CancelButtonClick(object sender, EventArgs e)
		{
			// Stops a fetch still in progress before the form closes.
			cancellationTokenSource.Cancel();
			DialogResult = DialogResult.Cancel;
		}

		private void NewButtonClick(object sender, EventArgs e)
		{
			// Offers only definitions not already used by a row and still available in the view.
			using (var dialog = new AddEditPromptDialog(GetAvailablePromptDefinitions(), maxSelectionLimit))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// Preferring Count means append at the end; with priorities [1,2,5] and a new
					// priority 3, the row at index 2 cannot precede it, index 1 can, so it is
					// inserted at 2, giving [1,2,3,5].
					int index = GetPossibleIndexFor(dialog.PromptDefinition, promptDefinitions.Count);
					promptDefinitions.Insert(index, new PromptDefinitionRow(dialog.PromptDefinition, true));
					promptsDataGridView.ClearSelection();
					promptsDataGridView.Rows[index].Selected = true;
				}
			}
		}

		/// <summary>
		/// Get a possible placement for promptDefinition, preferring to place it at preferredIndex.
		/// The index for first promptDefinition in which promptDefinition can be placed is returned.
		/// This allows finding a betteer index closer to preferredIndex  (<paramref name="preferredIndex"/>) 
		/// </summary>
		private int GetPossibleIndexFor(MutablePromptDefinition promptDefinition, int preferredIndex)
		{
			// Checks the neighbours around preferredIndex; when editing, the edited row itself
			// still sits at preferredIndex and is not compared.
			bool canPrecedePreferred = preferredIndex == 0 || CanPrecede(promptDefinitions[preferredIndex - 1].MutablePromptDefinition, promptDefinition);
			bool canFollowPreferred = preferredIndex >= promptDefinitions.Count - 1 || CanPrecede(promptDefinition, promptDefinitions[preferredIndex + 1].MutablePromptDefinition);

			if (!canPrecedePreferred)
			{
				//Search for an index further up that is possible for promptDefinition
				for (int i = preferredIndex - 2; i >= 0; i--)
				{
					if (CanPrecede(promptDefinitions[i].MutablePromptDefinition, promptDefinition))
					{
						return i + 1;
					}
				}

				return 0;
			}

			if (!canFollowPreferred)
			{
				//Search for an index further down that is possible for promptDefinition.
				for (int i = preferredIndex + 2; i < promptDefinitions.Count; i++)
				{
					if (CanPrecede(promptDefinition, promptDefinitions[i].MutablePromptDefinition))
					{
						// Returns i - 1 because the edited row is removed before insertion,
						// shifting later rows up; editing row 0 of [1,2,5] to priority 6 yields 2,
						// giving [2,5,6].
						return i - 1;
					}
				}

				return promptDefinitions.Count - 1;
			}

			return preferredIndex;
		}

		private void EditButtonClick(object sender, EventArgs e)
		{
			var selectedRows = promptsDataGridView.SelectedRows.Cast<DataGridViewRow>().ToList();
			// Acts only on a single selection; a double-click with several rows selected does
			// nothing.
			if (selectedRows.Count == 1)
			{
				var index = selectedRows[0].Index;

				var selectedPromptDefinition = promptDefinitions[index].MutablePromptDefinition;

				// The row's own definition is passed so the edit dialog can still offer it
				// although it is in use.
				using (var addEditPromptDialog = new AddEditPromptDialog(GetAvailablePromptDefinitions(selectedPromptDefinition), maxSelectionLimit, selectedPromptDefinition))
				{
					if (addEditPromptDialog.ShowDialog(this) == DialogResult.OK)
					{
						int promptIndex = GetPossibleIndexFor(addEditPromptDialog.PromptDefinition, index);
						var promptRow = new PromptDefinitionRow(addEditPromptDialog.PromptDefinition, true);
						// Replacing in place keeps the current selection; the moved case reselects
						// the row at its new index.
						if (promptIndex == index)
						{
							//Do not change the index of the prompt definition.
							promptDefinitions[index] = promptRow;
						}
						else
						{
							promptDefinitions.RemoveAt(index);
							promptDefinitions.Insert(promptIndex, promptRow);
							promptsDataGridView.ClearSelection();
							promptsDataGridView.Rows[promptIndex].Selected = true;
							UpdateFormState();
						}
					}
				}
			}
		}

		private void DeleteButtonClick(object sender, EventArgs e)
		{
			// The grid is bound to the BindingList, so removing a grid row also removes its entry
			// from promptDefinitions.
			foreach (DataGridViewRow row in promptsDataGridView.SelectedRows)
			{
				promptsDataGridView.Rows.Remove(row);
			}

			UpdateFormState();
		}

		/// <summary>
		/// Mouse double-click on a row in the promptsDataGridView.
		/// </summary>
		private void ColumnsToPromptForCellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			// Editing needs the possible definitions, so double-clicks are ignored until they are
			// loaded.
			if (!Busy)
			{
				EditButtonClick(sender, e);
			}
		}

		private void PromptsDataGridViewCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			// All cells of an unavailable row are painted red and italic.
			if (!promptDefinitions[e.RowIndex].IsAvailable)
			{
				e.CellStyle.ForeColor = unavailableRowColor;
				e.CellStyle.Font = unavailableRowFont;
			}
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Selection change in the promptsDataGridView, possibly changing the selected prompts.
		/// </summary>
		private void SelectionChanged(object sender, EventArgs e)
		{
			UpdateFormState();
		}

		private void UpDownButtonClick(object sender, EventArgs e)
		{
			// Up moves rows to lower indices.
			int delta = sender == upButton ? -1 : 1;
			// Up processes the smallest index first and Down the largest first, so each swap moves
			// a selected row into a slot already vacated; selected rows 2 and 3 moving up swap 2
			// with 1, then 3 with 2, ending at 1 and 2.
			var indices = (from row in promptsDataGridView.SelectedRows.Cast<DataGridViewRow>()
						   let index = row.Index
						   orderby -delta * index
						   select index).ToList();
			promptsDataGridView.SuspendLayout();
			promptsDataGridView.ClearSelection();
			foreach (int index in indices)
			{
				var movedItem = promptDefinitions[index + delta];
				promptDefinitions[index + delta] = promptDefinitions[index];
				promptDefinitions[index] = movedItem;
				// Reselecting raises SelectionChanged, which re-runs UpdateFormState for the new
				// positions.
				promptsDataGridView.Rows[index + delta].Selected = true;
			}
			promptsDataGridView.ResumeLayout();
		}
		#endregion

		/// <summary>
		/// Refreshes display names from the possible definitions matched by InternalKey and
		/// relation path; an unmatched where-parameter takes its renamed column name from the view
		/// or its relation path, or else its own name, and an unmatched named parameter keeps its
		/// name.
		/// </summary>
		private void UpdatePromptDefinitionDisplayNames()
		{
			foreach (var promptDef in promptDefinitions.Select(x => x.MutablePromptDefinition))
			{
				var otherPromptDef = allPossiblePromptDefinitions.FirstOrDefault(x => x.InternalKey == promptDef.InternalKey
					&& x.RelationPath.SequenceEqual(promptDef.RelationPath));

				if (otherPromptDef != null)
				{
					promptDef.DisplayName = otherPromptDef.DisplayName;
				}
				else if (promptDef.IsWhereParameterType)
				{
					var colRenames = promptDef.RelationPath.Count == 0 ? originalView.ColumnRenames :
							                                             originalView.GetRelationPath(promptDef.RelationPath)?.ColumnRenames ?? new List<ColumnRename>();

					var originalNameFound = colRenames.FirstOrDefault(x => x.OriginalColumnName == promptDef.Name);

					promptDef.DisplayName = originalNameFound != null ? originalNameFound.RenamedColumnName : promptDef.Name;
				}
			}
		}

		private void UpdateFormState()
		{
			var busy = Busy;
			var selectedRowIndices = (from row in promptsDataGridView.SelectedRows.Cast<DataGridViewRow>()
									  let index = row.Index
									  orderby index
									  select index).ToList();
			// The null check matters because GetAvailablePromptDefinitions enumerates
			// allPossiblePromptDefinitions.
			bool promptsAvailable = allPossiblePromptDefinitions != null && GetAvailablePromptDefinitions().Any();
			busyIndicator.Busy = busy;
			newButton.Enabled = !busy & promptsAvailable;
			// Unavailable rows cannot be edited through the button.
			editButton.Enabled = !busy && selectedRowIndices.Count == 1 && promptDefinitions[selectedRowIndices[0]].IsAvailable;
			removeButton.Enabled = !busy && selectedRowIndices.Count >= 1;
			upButton.Enabled = !busy && CanMoveUp(selectedRowIndices);
			downButton.Enabled = !busy && CanMoveDown(selectedRowIndices);
			okButton.Enabled = !busy;
		}

		private bool CanMoveUp(List<int> selectedRowIndices)
		{
			// The indices arrive sorted ascending, so First() is the topmost selected row, and row
			// 0 cannot move up.
			if (selectedRowIndices.Count < 1 || selectedRowIndices.First() <= 0)
			{
				return false;
			}

			// Each selected row must be allowed to precede the row above it; with priorities
			// [1,1,2], row 1 can move up but row 2 cannot.
			return selectedRowIndices.All(index => CanPrecede(promptDefinitions[index].MutablePromptDefinition, promptDefinitions[index - 1].MutablePromptDefinition));
		}

		private bool CanMoveDown(List<int> selectedRowIndices)
		{
			// Last() is the bottom selected row, and the last row cannot move down.
			if (selectedRowIndices.Count < 1 || selectedRowIndices.Last() >= promptsDataGridView.RowCount - 1)
			{
				return false;
			}

			return selectedRowIndices.All(index => CanPrecede(promptDefinitions[index + 1].MutablePromptDefinition, promptDefinitions[index].MutablePromptDefinition));
		}

		/// <summary>
		/// Returns possible definitions not yet used and still available in the view; the one being
		/// edited, matched by InternalKey and relation path, is always included.
		/// </summary>
		private List<PromptDefinition> GetAvailablePromptDefinitions(MutablePromptDefinition promptBeingEdited = null)
		{
			var results = new List<PromptDefinition>();
			foreach (var promptDefinition in allPossiblePromptDefinitions)
			{
				if (promptBeingEdited != null && promptDefinition.InternalKey == promptBeingEdited.InternalKey && promptDefinition.RelationPath.SequenceEqual(promptBeingEdited.RelationPath))
				{
					results.Add(promptDefinition);
				}
				else if (!IsPromptDefinitionUsed(promptDefinition) && IsAvailable(promptDefinition))
				{
					results.Add(promptDefinition);
				}
			}
			return results;
		}

		private bool IsPromptDefinitionUsed(PromptDefinition promptDefinition)
		{
			// A definition counts as used when a row has the same InternalKey and the same
			// relation path, so one column reached by two paths can be prompted twice.
			return promptDefinitions.Any(p => p.InternalKey == promptDefinition.InternalKey && p.RelationPath.SequenceEqual(promptDefinition.RelationPath));
		}

		#endregion


		#region Nested types

		/// <summary>
		/// Grid row wrapping a mutable prompt definition; availability is fixed at creation, and
		/// rows added or edited through the dialog are always marked available.
		/// </summary>
		private sealed class PromptDefinitionRow
		{
			private readonly MutablePromptDefinition mutablePromptDefinition;
			private readonly bool isAvailable;


			public PromptDefinitionRow(MutablePromptDefinition mutablePromptDefinition, bool isAvailable)
			{
				this.mutablePromptDefinition = mutablePromptDefinition;
				this.isAvailable = isAvailable;
			}


			public MutablePromptDefinition MutablePromptDefinition
			{
				get { return mutablePromptDefinition; }
			}

			public string InternalKey
			{
				get { return mutablePromptDefinition.InternalKey; }
			}

			public IReadOnlyList<string> RelationPath
			{
				get { return mutablePromptDefinition.RelationPath; }
			}

			[UsedImplicitly]
			public string DisplayName
			{
				get { return mutablePromptDefinition.DisplayName; }
			}

			[UsedImplicitly]
			public string Description
			{
				get { return mutablePromptDefinition.Description; }
			}

			[UsedImplicitly]
			public string Selection
			{
				get
				{
					// Unavailable rows show a fixed text instead of their prompt type.
					if (!isAvailable)
					{
						return Properties.Resources.PromptType_Unavailable;
					}

					return GetSelectionInfo(mutablePromptDefinition);
				}
			}

			public bool IsAvailable
			{
				get { return isAvailable; }
			}
			
			private static string GetSelectionInfo(MutablePromptDefinition promptDefinition)
			{
				switch (promptDefinition.SelectedPromptType)
				{
					case PromptType.FreeText:
					case PromptType.Single:
					case PromptType.Range:
					case PromptType.Hierarchical:
						return PromptDefinition.GetDisplayName(promptDefinition.SelectedPromptType);
					case PromptType.Multiple:
						// Shows the type with its selection range, for example "(1 - 5)", with the
						// unlimited text in place of a null maximum; any other prompt type throws.
						return Localization.Format("{0} ({1} - {2})",
							PromptDefinition.GetDisplayName(PromptType.Multiple),
							promptDefinition.MinSelectionCount,
							promptDefinition.MaxSelectionCount == null ? (object)Properties.Resources.PromptType_MultipleUnlimited : promptDefinition.MaxSelectionCount.GetValueOrDefault());
					default:
						throw new EnumNotImplementedException<PromptType>(promptDefinition.SelectedPromptType);
				}
			}
		}

		#endregion
	}
}
