/*
 * Provides a modal dialog where the user settles a column schema for one or more data-source
 * tables before accepting them. Each table is wrapped in a PartialTableSchema, which starts with
 * table-level information only. It can then fetch its full column list on a background task
 * ("Automatic") or hold a list of columns the user edits by hand ("UserDefined"). On load, tables
 * with no schema information get it in one batch call. After that, every action and every finished
 * fetch calls UpdateTableRelatedControls, which re-derives all button states from the selected
 * table's status. OK copies each table's CompleteSchema into Result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.ApplicationModel;
using SharedResources = Elteno.Dxp.Forms.SharedComponents.Properties.Resources;

namespace Elteno.Dxp.Forms.Data.Access
{
	[DoNotUseOutsideAssembly]
	internal class DefineSchemaDialog : Form
	{
		/// <summary>
		/// Supplies the data source link, execution context and transient credentials used by the
		/// batch fetch and by each table's complete-schema fetch.
		/// </summary>
		private readonly VirtualJoinViewsModel model;
		/// <summary>
		/// A BindingList bound to tablesGridView, so adding or removing a table changes the grid
		/// rows directly.
		/// </summary>
		private readonly IList<PartialTableSchema> tableSchemas;
		/// <summary>
		/// Owns every PartialTableSchema the constructors create, including tables later removed
		/// from the list, so their cancellation sources are disposed with the form.
		/// </summary>
		private readonly DisposableCollection disposables;
		/// <summary>
		/// Compared in TablesGridViewCellContentClick so that only clicks on the status column's
		/// link act on a table.
		/// </summary>
		private readonly int statusColumnIndex;
		/// <summary>
		/// Cancels only the load-time batch fetch; each table's own fetch uses a separate source
		/// held in PartialTableSchema.
		/// </summary>
		private readonly CancellationTokenSource partialSchemasCancellationTokenSource = new CancellationTokenSource();
		/// <summary>
		/// True while the load-time batch fetch runs; UpdateTableRelatedControls then shows the
		/// busy indicator and disables every table and column action.
		/// </summary>
		private bool isLoadingPartialSchemas;
		/// <summary>
		/// Set by UpdateColumnRelatedControls; while false, the columns grid clears any selection
		/// and ignores double-clicks, so gray read-only column lists cannot be edited.
		/// </summary>
		private bool allowColumnSelection;
		private IContainer components;
		private Label infoLabel;
		private Label tablesLabel;
		private Button executeButton;
		private Button executeAllButton;
		private Button removeTableButton;
		private Label columnsLabel;
		private DataGridView columnsGridView;
		private Button moveColumnDownButton;
		private Button moveColumnUpButton;
		private Button removeColumnButton;
		private Button helpButton;
		private Button okButton;
		private Button cancelButton;
		private DoubleBufferedDataGridView tablesGridView;
		private DxpHelpProvider helpProvider1;
		private BusyIndicator busyIndicator;
		private Button addColumnButton;
		private Button editColumnButton;
		private LinkLabel switchToUserDefinedLinkLabel;

		/// <summary>
		/// Creates one Undefined PartialTableSchema per identifier, with no OriginalSchema, so
		/// OnFormLoad will fetch their table-level schemas. Remove and execute-all are shown only
		/// for two or more tables, because removal always keeps at least one table.
		/// </summary>
		public DefineSchemaDialog(VirtualJoinViewsModel model, IEnumerable<TableIdentifier> tableIdentifiers) : this()
		{
			this.model = model;
			this.disposables = new DisposableCollection();

			this.tableSchemas = new BindingList<PartialTableSchema>();
			foreach (TableIdentifier tableIdentifier in tableIdentifiers)
			{
				var tableSchema = new PartialTableSchema(model, tableIdentifier);
				tableSchema.ExecuteFinished += this.TableExecuteFinished;
				this.disposables.Add(tableSchema);
				this.tableSchemas.Add(tableSchema);
			}

			this.removeTableButton.Visible = this.tableSchemas.Count > 1;
			this.executeAllButton.Visible = this.tableSchemas.Count > 1;
			this.tablesGridView.DataSource = this.tableSchemas;
		}

		/// <summary>
		/// Opens the dialog for an existing schema. The single table starts as Automatic, or as
		/// user-defined if the schema is marked so. Its OriginalSchema is already set, so
		/// OnFormLoad fetches nothing.
		/// </summary>
		public DefineSchemaDialog(VirtualJoinViewsModel model, DataTableSchema schema) : this()
		{
			this.model = model;
			this.disposables = new DisposableCollection();

			this.tableSchemas = new BindingList<PartialTableSchema>();
			var tableSchema = new PartialTableSchema(model, schema);
			tableSchema.ExecuteFinished += this.TableExecuteFinished;
			this.disposables.Add(tableSchema);
			this.tableSchemas.Add(tableSchema);

			this.removeTableButton.Visible = false;
			this.executeAllButton.Visible = false;
			this.tablesGridView.DataSource = this.tableSchemas;
		}

		/// <summary>
		/// Shared setup reached from both public constructors through this(); InitializeComponent
		/// must run first because the rest configures the controls it creates.
		/// </summary>
		private DefineSchemaDialog()
		{
			InitializeComponent();

			this.busyIndicator.InternalInitialize(this.tablesGridView, null, null);
			this.busyIndicator.DelayMilliseconds = 1000;

			// Columns are built by hand so that only the bound properties appear; PropertyName
			// turns each lambda into its property name, so a rename keeps the binding in step.
			this.tablesGridView.AutoGenerateColumns = false;
			this.tablesGridView.Columns.Add(new DataGridViewTextBoxColumn
			                                {
			                                	DataPropertyName = PropertyName<PartialTableSchema>(t => t.Name),
			                                	SortMode = DataGridViewColumnSortMode.NotSortable,
			                                	HeaderText = Resources.DefineSchemaDialog_TableNameHeader
			                                });
			var statusColumn = new PartialTableStatusColumn()
			                   {
			                   	DataPropertyName = PropertyName<PartialTableSchema>(t => t.Status),
			                   	SortMode = DataGridViewColumnSortMode.NotSortable,
			                   	HeaderText = Resources.DefineSchemaDialog_StatusHeader
			                   };
			this.tablesGridView.Columns.Add(statusColumn);
			this.statusColumnIndex = this.tablesGridView.Columns.IndexOf(statusColumn);

			this.columnsGridView.AutoGenerateColumns = false;
			this.columnsGridView.Columns.Add(new DataGridViewTextBoxColumn
			                                 {
			                                 	DataPropertyName = PropertyName<PartialColumnSchema>(c => c.DisplayName),
			                                 	SortMode = DataGridViewColumnSortMode.NotSortable,
			                                 	HeaderText = Resources.DefineSchemaDialog_ColumnNameHeader
			                                 });
			this.columnsGridView.Columns.Add(new DataGridViewTextBoxColumn
			                                 {
			                                 	DataPropertyName = PropertyName<PartialColumnSchema>(c => c.DataTypeName),
			                                 	SortMode = DataGridViewColumnSortMode.NotSortable,
			                                 	HeaderText = Resources.DefineSchemaDialog_DataTypeHeader
			                                 });
		}

		/// <summary>
		/// Null until OK is clicked; then holds one complete schema per table still in the list, in
		/// grid order.
		/// </summary>
		public IEnumerable<DataTableSchema> Result { get; private set; }

		/// <summary>
		/// The tables grid allows only one selected row, so the first selected row is the
		/// selection; null when nothing is selected. The column handlers run only when their
		/// buttons are enabled, and that requires a selected table.
		/// </summary>
		private PartialTableSchema SelectedTable
		{
			get
			{
				return this.tablesGridView.SelectedRows.Count == 0
				       ? null
				       : (PartialTableSchema) this.tablesGridView.SelectedRows[0].DataBoundItem;
			}
		}

		/// <summary>
		/// Disposes the batch-fetch cancellation source, the designer components and every table
		/// schema ever created, then the form itself.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.partialSchemasCancellationTokenSource.Dispose();

				if (this.components != null)
				{
					this.components.Dispose();
				}

				if (this.disposables != null)
				{
					this.disposables.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Stops work still running at close: the load-time batch fetch through the shared token,
		/// and each Running table through its own source. Tables already removed were cancelled in
		/// RemoveTableButtonClick.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			this.partialSchemasCancellationTokenSource.Cancel();

			foreach (PartialTableSchema tableSchema in this.tableSchemas)
			{
				if (tableSchema.Status == PartialTableSchemaStatus.Running)
				{
					tableSchema.Cancel();
				}
			}
		}

		/// <summary>
		/// For a value-type property such as Status, the lambda body is a Convert to object (a
		/// UnaryExpression) around the member access; for a reference type such as Name, the body
		/// is the member access itself. Returns the member name, or null when the body is neither
		/// form.
		/// </summary>
		private static string PropertyName<T>(Expression<Func<T, object>> propertySelector)
		{
			var propertyReference = propertySelector.Body as UnaryExpression;
			MemberExpression property = propertyReference != null
			                            ? propertyReference.Operand as MemberExpression
			                            : propertySelector.Body as MemberExpression;
			return property != null ? property.Member.Name : null;
		}

		/// <summary>
		/// Fetches table-level schemas in one data-source call for every table that lacks them.
		/// Results are matched to tables by position, so result.Content[i] goes to
		/// tablesWithoutAnySchemaInfo[i]; the result must keep the request's order and count. If
		/// the fetch fails or is cancelled, the dialog ends with Cancel.
		/// </summary>
		private async void OnFormLoad(object sender, EventArgs e)
		{
			var tablesWithoutAnySchemaInfo = this.tableSchemas.Where(t => t.OriginalSchema == null).ToList();
			if (tablesWithoutAnySchemaInfo.Any())
			{
				// The flag is set and the controls refreshed before the await, so the user cannot
				// execute, remove or accept tables while the batch runs.
				this.isLoadingPartialSchemas = true;
				this.UpdateTableRelatedControls();

				try
				{
					var result = await this.GetPartialSchemasAsync(tablesWithoutAnySchemaInfo.Select(t => t.TableIdentifier));
					if (result.Successful)
					{
						for (int i = 0; i < tablesWithoutAnySchemaInfo.Count; i++)
						{
							tablesWithoutAnySchemaInfo[i].OriginalSchema = result.Content[i];
						}

						// When we display an error dialog, we want the main dialog to update once again.
						// It is better to do it here instead of in a finally branch to avoid the flash
						// of the progress indicator.
						this.isLoadingPartialSchemas = false;
						this.UpdateTableRelatedControls();
					}
					else
					{
						this.isLoadingPartialSchemas = false;
						this.UpdateTableRelatedControls();

						using (var errorDialog = new DataAdapterErrorDialog(result.Error, false))
						{
							errorDialog.ShowDialog(this);
						}

						// Setting DialogResult on a modal form closes it, so a failed lookup ends
						// the dialog once the error has been shown.
						this.DialogResult = DialogResult.Cancel;
					}
				}
				catch (ProgressCanceledException)
				{
					this.DialogResult = DialogResult.Cancel;
				}
			}
		}

		/// <summary>
		/// Runs the blocking GetTableSchemas call on a thread-pool thread so the UI stays
		/// responsive. The token goes both to the call and to Task.Run, so a cancel before the task
		/// starts skips the call entirely.
		/// </summary>
		private Task<DataAdapterMethodResult<IReadOnlyList<DataTableSchema>>> GetPartialSchemasAsync(
			IEnumerable<TableIdentifier> tableIdentifiers)
		{
			return Task.Run(() => model.DataSource.DataSourceLink.GetTableSchemas(
				                model.ExecutionContext,
				                model.TransientCredentials,
				                this.partialSchemasCancellationTokenSource.Token,
				                tableIdentifiers),
			                this.partialSchemasCancellationTokenSource.Token);
		}

		/// <summary>
		/// Recomputes every table-level control from current state and then the column controls. It
		/// is called after load, on selection changes, when fetches start and finish, and after
		/// column edits and switching. Example: with one Automatic and one Running table,
		/// execute-all is enabled because the Automatic table can execute, and OK is disabled
		/// because Running is not valid.
		/// </summary>
		private void UpdateTableRelatedControls()
		{
			if (this.isLoadingPartialSchemas)
			{
				this.busyIndicator.Busy = true;
				this.executeButton.Enabled = false;
				this.executeAllButton.Enabled = false;
				this.removeTableButton.Enabled = false;
				this.switchToUserDefinedLinkLabel.Visible = false;
				this.okButton.Enabled = false;

				this.UpdateColumnRelatedControls();
			}
			else
			{
				this.busyIndicator.Busy = false;
				PartialTableSchema selectedTable = this.SelectedTable;
				if (selectedTable != null)
				{
					this.executeButton.Enabled = selectedTable.CanExecute;
					this.switchToUserDefinedLinkLabel.Visible = selectedTable.Status == PartialTableSchemaStatus.Automatic;
					// Rebinding on each update matters: for Automatic tables, Columns returns a
					// new list built from the fetched schema, so rebinding is what shows a newly
					// finished fetch. ClearSelection leaves no column row preselected.
					this.columnsGridView.DataSource = selectedTable.Columns;
					this.columnsGridView.ClearSelection();
				}
				else
				{
					this.switchToUserDefinedLinkLabel.Visible = false;
					this.executeButton.Enabled = false;
				}

				this.UpdateColumnRelatedControls();

				this.removeTableButton.Enabled = this.tableSchemas.Count > 1;
				this.executeAllButton.Enabled = this.tableSchemas.Count > 1 && this.tableSchemas.Any(t => t.CanExecute);
				this.okButton.Enabled = this.tableSchemas.All(t => t.IsValid);
			}
		}

		private void UpdateColumnRelatedControls()
		{
			PartialTableSchema table = this.SelectedTable;
			// Column editing is allowed only for Undefined, Failed or UserDefined tables; Running
			// and Automatic lists are drawn gray and cannot be selected.
			if (table == null || table.Status == PartialTableSchemaStatus.Running ||
			    table.Status == PartialTableSchemaStatus.Automatic)
			{
				this.columnsGridView.ForeColor = SystemColors.GrayText;
				this.allowColumnSelection = false;

				this.addColumnButton.Enabled = false;
				this.editColumnButton.Enabled = false;
				this.removeColumnButton.Enabled = false;
				this.moveColumnUpButton.Enabled = false;
				this.moveColumnDownButton.Enabled = false;
			}
			else
			{
				this.columnsGridView.ForeColor = SystemColors.WindowText;
				this.allowColumnSelection = true;

				// Example: with rows 0 and 2 selected out of 4, edit is disabled (two rows),
				// remove is enabled, up is disabled (minimum 0) and down is enabled (maximum 2 <
				// 3).
				var selectedRowIndices = this.columnsGridView.SelectedRows.Cast<DataGridViewRow>().Select(row => row.Index).ToList();

				this.addColumnButton.Enabled = true;
				this.editColumnButton.Enabled = selectedRowIndices.Count == 1;
				this.removeColumnButton.Enabled = selectedRowIndices.Count >= 1;
				this.moveColumnUpButton.Enabled = selectedRowIndices.Any() && selectedRowIndices.Min() > 0;
				this.moveColumnDownButton.Enabled = selectedRowIndices.Any() &&
				                                    selectedRowIndices.Max() < this.columnsGridView.RowCount - 1;
			}
		}

		/// <summary>
		/// ExecuteAsync is started from UI handlers and resumes there after its await, so this
		/// handler runs on the UI thread and may touch controls.
		/// </summary>
		private void TableExecuteFinished(object sender, EventArgs e)
		{
			this.UpdateTableRelatedControls();
		}

		private void TablesGridViewSelectionChanged(object sender, EventArgs e)
		{
			this.UpdateTableRelatedControls();
		}

		/// <summary>
		/// Raised by the status cell's link, through a mouse click or Space; it acts on the
		/// selected table rather than on e.RowIndex.
		/// </summary>
		private void TablesGridViewCellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			PartialTableSchema selectedTable = this.SelectedTable;
			if (e.ColumnIndex == this.statusColumnIndex && selectedTable != null)
			{
				selectedTable.HandleLinkClick(this);
			}
		}

		/// <summary>
		/// The fetch is started before the controls are refreshed, so the table is already Running
		/// and the buttons reflect that. The await only absorbs an OperationCanceledException that
		/// reaches it; ExecuteAsync handles CanceledException itself.
		/// </summary>
		private async void ExecuteButtonClick(object sender, EventArgs e)
		{
			PartialTableSchema selectedTable = this.SelectedTable;
			if (selectedTable != null)
			{
				Task task = selectedTable.ExecuteAsync();
				this.UpdateTableRelatedControls();
				try
				{
					await task;
				}
				catch (OperationCanceledException)
				{
				}
			}
		}

		/// <summary>
		/// Starts fetches for all non-running tables at once; already-running tables are skipped by
		/// the filter. A cancellation surfacing from any task is ignored here.
		/// </summary>
		private async void ExecuteAllButtonClick(object sender, EventArgs e)
		{
			Task[] tasks = this.tableSchemas.Where(t => t.CanExecute).Select(t => t.ExecuteAsync()).ToArray();
			this.UpdateTableRelatedControls();
			try
			{
				await Task.WhenAll(tasks);
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Unsubscribing first keeps a cancelled fetch that finishes later from refreshing controls
		/// for a table no longer listed. The table stays in disposables and is disposed with the
		/// form.
		/// </summary>
		private void RemoveTableButtonClick(object sender, EventArgs e)
		{
			PartialTableSchema table = this.SelectedTable;
			if (this.tableSchemas.Count > 1 && table != null)
			{
				table.ExecuteFinished -= this.TableExecuteFinished;
				if (table.Status == PartialTableSchemaStatus.Running)
				{
					table.Cancel();
				}

				this.tableSchemas.Remove(table);
			}
		}

		/// <summary>
		/// Uses the flag set by UpdateColumnRelatedControls to undo any selection the user makes in
		/// a read-only column list.
		/// </summary>
		private void ColumnsGridViewSelectionChanged(object sender, EventArgs e)
		{
			// Selection is only allowed in user-editable table schemas
			if (!this.allowColumnSelection)
			{
				this.columnsGridView.ClearSelection();
				return;
			}

			this.UpdateColumnRelatedControls();
		}

		/// <summary>
		/// RowIndex -1 is the header row, which has no column to edit.
		/// </summary>
		private void ColumnGridViewDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
		{
			if (e.RowIndex != -1 && this.allowColumnSelection)
			{
				this.EditColumn(e.RowIndex);
			}
		}

		/// <summary>
		/// Edits a blank String column. Existing display names are passed case-insensitively so the
		/// editor dialog can treat "ID" and "id" as the same name. Adding to the editable list
		/// raises ListChanged, which turns an Undefined or Failed table into UserDefined. The
		/// controls are then refreshed and the new last row is selected.
		/// </summary>
		private void AddColumnButtonClick(object sender, EventArgs e)
		{
			var tempSchema = new MutableDataColumnSchema(string.Empty, DataValueType.String);

			HashSet<string> existingNames = new HashSet<string>(this.SelectedTable.Columns.Select(c => c.DisplayName),
			                                                    StringComparer.OrdinalIgnoreCase);

			using (EditResultColumnDialog dialog = new EditResultColumnDialog(tempSchema, existingNames))
			{
				dialog.Text = Resources.NewResultColumnDialog_Title;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.SelectedTable.Columns.Add(new PartialColumnSchema(tempSchema.AsImmutable()));
					this.UpdateTableRelatedControls();
					this.columnsGridView.Rows.Cast<DataGridViewRow>().Last().Selected = true;
				}
			}
		}

		/// <summary>
		/// Single() relies on the edit button being enabled only when exactly one row is selected.
		/// </summary>
		private void EditColumnButtonClick(object sender, EventArgs e)
		{
			// If multi-select is added to the editor, this must be enabled/disabled accordingly
			int rowIndex = this.columnsGridView.SelectedRows.Cast<DataGridViewRow>().Single().Index;
			this.EditColumn(rowIndex);
		}

		/// <summary>
		/// The edited column is left out of the name set, so keeping its own name is not treated as
		/// a clash. Replacing the item keeps the count, so the table's status and validity cannot
		/// change; only the column controls need refreshing.
		/// </summary>
		private void EditColumn(int rowIndex)
		{
			PartialColumnSchema column = this.SelectedTable.Columns[rowIndex];
			var tempSchema = new MutableDataColumnSchema(column.DisplayName, column.DataType);

			HashSet<string> existingNames = new HashSet<string>(this.SelectedTable.Columns.Except(new[] {column}).Select(c => c.DisplayName),
			                                                    StringComparer.OrdinalIgnoreCase);

			using (EditResultColumnDialog dialog = new EditResultColumnDialog(tempSchema, existingNames))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					this.SelectedTable.Columns[rowIndex] = new PartialColumnSchema(tempSchema.AsImmutable());
					this.UpdateColumnRelatedControls();
				}
			}
		}

		/// <summary>
		/// Indices are removed from highest to lowest so that earlier removals don't shift later
		/// ones: with rows {1,3} selected, 3 goes first, then 1. Removing the last column sends a
		/// UserDefined table back to Undefined through ListChanged, and the refresh then disables
		/// OK.
		/// </summary>
		private void RemoveColumnButtonClick(object sender, EventArgs e)
		{
			var columns = this.SelectedTable.Columns;
			var selectedRowIndices = this.columnsGridView.SelectedRows.Cast<DataGridViewRow>().Select(row => row.Index);
			foreach (int rowIndex in selectedRowIndices.OrderByDescending(x => x))
			{
				columns.RemoveAt(rowIndex);
			}

			this.UpdateTableRelatedControls();
		}

		/// <summary>
		/// The move buttons are enabled only when the selected block doesn't touch the edge, so
		/// rowIndex + delta stays in range.
		/// </summary>
		private void MoveColumnButtonClick(object sender, EventArgs e)
		{
			var delta = sender == this.moveColumnDownButton ? 1 : -1;
			var columns = this.SelectedTable.Columns;

			// It is important that we order stuff here as if when we move up, but iterate downwards,
			// or the other way around, the setItem below would overwrite stuff we haven't moved yet
			// and mess up everything. We prevent this by the following two statements.
			var selectedRowIndices = this.columnsGridView.SelectedRows.Cast<DataGridViewRow>().Select(row => row.Index)
				.OrderBy(x => x * -delta).ToList();

			// Example moving down (delta 1): the sort key -x puts the rows in descending order, so
			// with rows {1,2} of 4, row 2 swaps with 3 first, then row 1 swaps with 2, leaving the
			// moved rows at 2 and 3. Moving up sorts ascending instead.
			foreach (int rowIndex in selectedRowIndices)
			{
				PartialColumnSchema tempColumn = columns[rowIndex + delta];
				columns[rowIndex + delta] = columns[rowIndex];
				columns[rowIndex] = tempColumn;
			}

			// The swaps move data, not grid selection, so the moved rows are reselected at their
			// new positions.
			this.columnsGridView.ClearSelection();
			foreach (int rowIndex in selectedRowIndices)
			{
				this.columnsGridView.Rows[rowIndex + delta].Selected = true;
			}
		}

		/// <summary>
		/// The link is shown only for Automatic tables; switching copies the fetched columns into
		/// the editable list.
		/// </summary>
		private void SwitchToUserDefinedClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			this.SelectedTable.SwitchToUserDefined();
			this.UpdateTableRelatedControls();
		}

		/// <summary>
		/// okButton's DialogResult closes the form after this handler runs. The button is enabled
		/// only when every table is valid, so each CompleteSchema has a schema to build from.
		/// </summary>
		private void OkButtonClick(object sender, EventArgs e)
		{
			this.Result = this.tableSchemas.Select(t => t.CompleteSchema).ToList();
		}

		private void HelpButtonClick(object sender, EventArgs e)
		{
			Help.ShowHelp(this, this.helpProvider1.HelpNamespace, this.helpProvider1.GetHelpNavigator(this),
			              this.helpProvider1.GetHelpKeyword(this));
		}

		/// <summary>
		/// Creates the controls, applies localized layout from the form's resources and wires every
		/// event handler used above. BeginInit/EndInit and SuspendLayout/ResumeLayout group the
		/// setup into one pass.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DefineSchemaDialog));
			DataGridViewCellStyle columnsHeaderStyle = new DataGridViewCellStyle();
			DataGridViewCellStyle tablesHeaderStyle = new DataGridViewCellStyle();
			this.infoLabel = new Label();
			this.tablesLabel = new Label();
			this.executeButton = new Button();
			this.executeAllButton = new Button();
			this.removeTableButton = new Button();
			this.columnsLabel = new Label();
			this.columnsGridView = new DataGridView();
			this.moveColumnDownButton = new Button();
			this.moveColumnUpButton = new Button();
			this.removeColumnButton = new Button();
			this.helpButton = new Button();
			this.okButton = new Button();
			this.cancelButton = new Button();
			this.addColumnButton = new Button();
			this.editColumnButton = new Button();
			this.switchToUserDefinedLinkLabel = new LinkLabel();
			this.tablesGridView = new DoubleBufferedDataGridView();
			this.helpProvider1 = new DxpHelpProvider();
			this.busyIndicator = new BusyIndicator(this.components);
			((ISupportInitialize) this.columnsGridView).BeginInit();
			((ISupportInitialize) this.tablesGridView).BeginInit();
			this.SuspendLayout();
			// 
			// infoLabel
			// 
			resources.ApplyResources(this.infoLabel, "infoLabel");
			this.infoLabel.Name = "infoLabel";
			// 
			// tablesLabel
			// 
			resources.ApplyResources(this.tablesLabel, "tablesLabel");
			this.tablesLabel.Name = "tablesLabel";
			// 
			// executeButton
			// 
			resources.ApplyResources(this.executeButton, "executeButton");
			this.executeButton.Name = "executeButton";
			this.executeButton.UseVisualStyleBackColor = true;
			this.executeButton.Click += this.ExecuteButtonClick;
			// 
			// executeAllButton
			// 
			resources.ApplyResources(this.executeAllButton, "executeAllButton");
			this.executeAllButton.Name = "executeAllButton";
			this.executeAllButton.UseVisualStyleBackColor = true;
			this.executeAllButton.Click += this.ExecuteAllButtonClick;
			// 
			// removeTableButton
			// 
			resources.ApplyResources(this.removeTableButton, "removeTableButton");
			this.removeTableButton.Name = "removeTableButton";
			this.removeTableButton.UseVisualStyleBackColor = true;
			this.removeTableButton.Click += this.RemoveTableButtonClick;
			// 
			// columnsLabel
			// 
			resources.ApplyResources(this.columnsLabel, "columnsLabel");
			this.columnsLabel.Name = "columnsLabel";
			// 
			// columnsGridView
			// 
			this.columnsGridView.AllowUserToAddRows = false;
			this.columnsGridView.AllowUserToDeleteRows = false;
			resources.ApplyResources(this.columnsGridView, "columnsGridView");
			this.columnsGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			this.columnsGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			this.columnsGridView.BackgroundColor = SystemColors.ControlLightLight;
			this.columnsGridView.BorderStyle = BorderStyle.Fixed3D;
			this.columnsGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
			this.columnsGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			columnsHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			columnsHeaderStyle.BackColor = Color.Red;
			columnsHeaderStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			columnsHeaderStyle.ForeColor = SystemColors.WindowText;
			columnsHeaderStyle.Padding = new Padding(0, 2, 0, 2);
			columnsHeaderStyle.SelectionBackColor = SystemColors.Highlight;
			columnsHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
			columnsHeaderStyle.WrapMode = DataGridViewTriState.True;
			this.columnsGridView.ColumnHeadersDefaultCellStyle = columnsHeaderStyle;
			this.columnsGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.columnsGridView.Name = "columnsGridView";
			this.columnsGridView.ReadOnly = true;
			this.columnsGridView.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			this.columnsGridView.RowHeadersVisible = false;
			this.columnsGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.columnsGridView.StandardTab = true;
			this.columnsGridView.CellMouseDoubleClick += this.ColumnGridViewDoubleClick;
			this.columnsGridView.SelectionChanged += this.ColumnsGridViewSelectionChanged;
			// 
			// moveColumnDownButton
			// 
			resources.ApplyResources(this.moveColumnDownButton, "moveColumnDownButton");
			this.moveColumnDownButton.Name = "moveColumnDownButton";
			this.moveColumnDownButton.UseVisualStyleBackColor = true;
			this.moveColumnDownButton.Click += this.MoveColumnButtonClick;
			// 
			// moveColumnUpButton
			// 
			resources.ApplyResources(this.moveColumnUpButton, "moveColumnUpButton");
			this.moveColumnUpButton.Name = "moveColumnUpButton";
			this.moveColumnUpButton.UseVisualStyleBackColor = true;
			this.moveColumnUpButton.Click += this.MoveColumnButtonClick;
			// 
			// removeColumnButton
			// 
			resources.ApplyResources(this.removeColumnButton, "removeColumnButton");
			this.removeColumnButton.Name = "removeColumnButton";
			this.removeColumnButton.UseVisualStyleBackColor = true;
			this.removeColumnButton.Click += this.RemoveColumnButtonClick;
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += this.HelpButtonClick;
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += this.OkButtonClick;
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// addColumnButton
			// 
			resources.ApplyResources(this.addColumnButton, "addColumnButton");
			this.addColumnButton.Name = "addColumnButton";
			this.addColumnButton.UseVisualStyleBackColor = true;
			this.addColumnButton.Click += this.AddColumnButtonClick;
			// 
			// editColumnButton
			// 
			resources.ApplyResources(this.editColumnButton, "editColumnButton");
			this.editColumnButton.Name = "editColumnButton";
			this.editColumnButton.UseVisualStyleBackColor = true;
			this.editColumnButton.Click += this.EditColumnButtonClick;
			// 
			// switchToUserDefinedLinkLabel
			// 
			resources.ApplyResources(this.switchToUserDefinedLinkLabel, "switchToUserDefinedLinkLabel");
			this.switchToUserDefinedLinkLabel.LinkBehavior = LinkBehavior.HoverUnderline;
			this.switchToUserDefinedLinkLabel.Name = "switchToUserDefinedLinkLabel";
			this.switchToUserDefinedLinkLabel.TabStop = true;
			this.switchToUserDefinedLinkLabel.LinkClicked += this.SwitchToUserDefinedClicked;
			// 
			// tablesGridView
			// 
			this.tablesGridView.AllowUserToAddRows = false;
			this.tablesGridView.AllowUserToDeleteRows = false;
			resources.ApplyResources(this.tablesGridView, "tablesGridView");
			this.tablesGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			this.tablesGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			this.tablesGridView.BackgroundColor = SystemColors.ControlLightLight;
			this.tablesGridView.BorderStyle = BorderStyle.Fixed3D;
			this.tablesGridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
			this.tablesGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			tablesHeaderStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			tablesHeaderStyle.BackColor = SystemColors.Control;
			tablesHeaderStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
			tablesHeaderStyle.ForeColor = SystemColors.WindowText;
			tablesHeaderStyle.Padding = new Padding(0, 2, 0, 2);
			tablesHeaderStyle.SelectionBackColor = SystemColors.Highlight;
			tablesHeaderStyle.SelectionForeColor = SystemColors.HighlightText;
			tablesHeaderStyle.WrapMode = DataGridViewTriState.True;
			this.tablesGridView.ColumnHeadersDefaultCellStyle = tablesHeaderStyle;
			this.tablesGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.tablesGridView.MultiSelect = false;
			this.tablesGridView.Name = "tablesGridView";
			this.tablesGridView.ReadOnly = true;
			this.tablesGridView.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			this.tablesGridView.RowHeadersVisible = false;
			this.tablesGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.tablesGridView.StandardTab = true;
			this.tablesGridView.CellContentClick += this.TablesGridViewCellContentClick;
			this.tablesGridView.SelectionChanged += this.TablesGridViewSelectionChanged;
			// 
			// helpProvider1
			// 
			resources.ApplyResources(this.helpProvider1, "helpProvider1");
			// 
			// DefineSchemaDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.columnsGridView);
			this.Controls.Add(this.editColumnButton);
			this.Controls.Add(this.moveColumnDownButton);
			this.Controls.Add(this.moveColumnUpButton);
			this.Controls.Add(this.removeColumnButton);
			this.Controls.Add(this.addColumnButton);
			this.Controls.Add(this.switchToUserDefinedLinkLabel);
			this.Controls.Add(this.columnsLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.removeTableButton);
			this.Controls.Add(this.executeAllButton);
			this.Controls.Add(this.executeButton);
			this.Controls.Add(this.tablesLabel);
			this.Controls.Add(this.tablesGridView);
			this.Controls.Add(this.infoLabel);
			this.helpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider1.SetHelpNavigator(this, (HelpNavigator) resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DefineSchemaDialog";
			this.helpProvider1.SetShowHelp(this, (bool) resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.Load += this.OnFormLoad;
			((ISupportInitialize) this.columnsGridView).EndInit();
			((ISupportInitialize) this.tablesGridView).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Tracks one table's schema state. A fetch moves Undefined to Running and then to
		/// Automatic or Failed; a cancel restores the previous status. SwitchToUserDefined turns
		/// Automatic into UserDefined or Undefined, and edits to the user columns move a table
		/// between Undefined/Failed and UserDefined. Raising PropertyChanged for Status lets the
		/// bound grid repaint the status cell.
		/// </summary>
		private sealed class PartialTableSchema : INotifyPropertyChanged, IDisposable
		{
			private readonly VirtualJoinViewsModel model;
			private readonly TableIdentifier tableIdentifier;
			/// <summary>
			/// Editable column list; its ListChanged event drives the status changes between
			/// Undefined, Failed and UserDefined.
			/// </summary>
			private readonly BindingList<PartialColumnSchema> userDefinedColumns;
			/// <summary>
			/// Table-level schema without columns; it is the input to the complete-schema fetch and
			/// the base of the user-defined result.
			/// </summary>
			private DataTableSchema originalPartialSchema;
			/// <summary>
			/// Fetched full schema, returned by CompleteSchema only while the table is Automatic;
			/// SwitchToUserDefined clears it.
			/// </summary>
			private DataTableSchema completeSchema;
			/// <summary>
			/// Cancellation source for the current fetch; ExecuteAsync replaces it for each run.
			/// </summary>
			private CancellationTokenSource cts;
			/// <summary>
			/// Error from the last failed fetch, shown by HandleLinkClick.
			/// </summary>
			private DataAdapterError error;
			private PartialTableSchemaStatus status;

			/// <summary>
			/// Leaves OriginalSchema null; OnFormLoad fills it in before any fetch can run.
			/// </summary>
			public PartialTableSchema(VirtualJoinViewsModel model, TableIdentifier tableIdentifier)
			{
				this.model = model;
				this.tableIdentifier = tableIdentifier;
				this.Name = tableIdentifier.DisplayName;
				this.Status = PartialTableSchemaStatus.Undefined;
				this.userDefinedColumns = new BindingList<PartialColumnSchema>();
				this.userDefinedColumns.ListChanged += this.UserDefinedColumnsListChanged;
			}

			/// <summary>
			/// Clears the columns of the given schema to get its table-level part. ListChanged is
			/// subscribed only after SwitchToUserDefined, so copying the columns doesn't change the
			/// status; SwitchToUserDefined sets it itself.
			/// </summary>
			public PartialTableSchema(VirtualJoinViewsModel model, DataTableSchema tableSchema)
			{
				this.model = model;
				this.completeSchema = tableSchema;
				var partialTableSchema = tableSchema.AsMutable();
				partialTableSchema.Columns.Clear();
				this.originalPartialSchema = partialTableSchema.AsImmutable();
				this.Name = tableSchema.DisplayName;
				this.userDefinedColumns = new BindingList<PartialColumnSchema>();
				this.Status = PartialTableSchemaStatus.Automatic;
				if (tableSchema.IsUserDefined)
				{
					this.SwitchToUserDefined();
				}
				this.userDefinedColumns.ListChanged += this.UserDefinedColumnsListChanged;
			}

			public event PropertyChangedEventHandler PropertyChanged;
			public string Name { get; private set; }

			public DataTableSchema OriginalSchema
			{
				get { return this.originalPartialSchema; }
				set { this.originalPartialSchema = value; }
			}

			/// <summary>
			/// For Automatic tables this returns the fetched schema. Otherwise it rebuilds from
			/// OriginalSchema with the user columns and marks the result IsUserDefined. When the
			/// table doesn't allow data-on-demand import, each column also gets
			/// SupportsDataOnDemandFilter set to false.
			/// </summary>
			public DataTableSchema CompleteSchema
			{
				get
				{
					if (this.Status == PartialTableSchemaStatus.Automatic)
					{
						return this.completeSchema;
					}

					var tableSchema = this.OriginalSchema.AsMutable();
					tableSchema.Attributes["IsUserDefined"] = bool.TrueString;
					tableSchema.Columns.Clear();
					foreach (var column in this.userDefinedColumns)
					{
						var newColumn = tableSchema.AddColumn(column.DisplayName, column.DataType);
						if (!tableSchema.AllowedImportModes.HasFlag(AllowedImportModes.DataOnDemand))
						{
							newColumn.Attributes.Add("SupportsDataOnDemandFilter", bool.FalseString);
						}
					}

					return tableSchema.AsImmutable();
				}
			}

			public event EventHandler ExecuteFinished;

			public TableIdentifier TableIdentifier
			{
				get { return this.tableIdentifier; }
			}

			/// <summary>
			/// PropertyChanged is raised only on a real change.
			/// </summary>
			public PartialTableSchemaStatus Status
			{
				get { return this.status; }
				private set
				{
					if (value != this.status)
					{
						this.status = value;
						this.OnPropertyChanged("Status");
					}
				}
			}

			/// <summary>
			/// OK requires every table to be Automatic or UserDefined.
			/// </summary>
			public bool IsValid
			{
				get
				{
					var status = this.Status;
					return status == PartialTableSchemaStatus.Automatic || status == PartialTableSchemaStatus.UserDefined;
				}
			}

			/// <summary>
			/// Every status except Running may be (re)fetched, including Automatic and UserDefined.
			/// </summary>
			public bool CanExecute
			{
				get { return this.Status != PartialTableSchemaStatus.Running; }
			}

			/// <summary>
			/// For Automatic tables a new list is built on each call, so changes to it are lost.
			/// Other statuses return the live editable list.
			/// </summary>
			public BindingList<PartialColumnSchema> Columns
			{
				get
				{
					var status = this.Status;
					if (status == PartialTableSchemaStatus.Automatic)
					{
						return new BindingList<PartialColumnSchema>(this.CompleteSchema.Columns.Select(c => new PartialColumnSchema(c)).ToList());
					}

					return this.userDefinedColumns;
				}
			}

			/// <summary>
			/// Matches the links the status cell paints: Cancel while Running and Details when
			/// Failed. Other statuses do nothing.
			/// </summary>
			public void HandleLinkClick(Form owner)
			{
				if (Status == PartialTableSchemaStatus.Running)
				{
					Cancel();
				}
				else if (Status == PartialTableSchemaStatus.Failed)
				{
					using (var errorDialog = new DataAdapterErrorDialog(this.error, false))
					{
						errorDialog.ShowDialog(owner);
					}
				}
			}

			/// <summary>
			/// Cancel runs callbacks registered on the token and wraps their exceptions in an
			/// AggregateException; Handle swallows cancellation exceptions and rethrows any others.
			/// </summary>
			public void Cancel()
			{
				try
				{
					this.cts.Cancel();
				}
				catch (AggregateException e)
				{
					e.Handle(inner => inner is OperationCanceledException);
				}
			}

			public void Dispose()
			{
				if (this.cts != null)
				{
					this.cts.Dispose();
					this.cts = null;
				}
			}

			/// <summary>
			/// Returns at once while already Running. A completed fetch, whether successful or
			/// failed, clears the user columns while the status is still Running, so ListChanged
			/// leaves the status alone and hand-made columns are discarded. A CanceledException
			/// restores the previous status and keeps the user columns. ExecuteFinished is raised
			/// on each of these paths.
			/// </summary>
			public async Task ExecuteAsync()
			{
				if (!this.CanExecute)
				{
					return;
				}

				if (this.cts != null)
				{
					this.cts.Dispose();
				}

				this.cts = new CancellationTokenSource();
				PartialTableSchemaStatus previousStatus = this.Status;
				this.Status = PartialTableSchemaStatus.Running;
				try
				{
					DataAdapterMethodResult<IReadOnlyList<DataTableSchema>> result = await this.GetCompleteSchemaAsync();
					this.userDefinedColumns.Clear();
					if (result.Successful)
					{
						this.error = null;
						// One table's schema is requested, so the result must hold exactly one
						// schema.
						var resultSchema = result.Content.Single().AsMutable();
						resultSchema.Attributes["IsUserDefined"] = bool.FalseString;
						this.completeSchema = resultSchema.AsImmutable();
						this.Status = PartialTableSchemaStatus.Automatic;
					}
					else
					{
						this.error = result.Error;
						this.Status = PartialTableSchemaStatus.Failed;
					}
				}
				catch (CanceledException)
				{
					this.Status = previousStatus;
				}

				this.OnExecuteFinished();
			}

			/// <summary>
			/// Reads Columns while the status is still Automatic, so it copies the fetched columns.
			/// Example: an Automatic table with 3 columns becomes UserDefined with 3; with 0
			/// columns it becomes Undefined. While the status is Automatic, ListChanged makes no
			/// change during the copy.
			/// </summary>
			public void SwitchToUserDefined()
			{
				foreach (PartialColumnSchema partialColumnSchema in this.Columns)
				{
					this.userDefinedColumns.Add(partialColumnSchema);
				}

				this.completeSchema = null;
				this.Status = this.userDefinedColumns.Any() ? PartialTableSchemaStatus.UserDefined : PartialTableSchemaStatus.Undefined;
			}

			private Task<DataAdapterMethodResult<IReadOnlyList<DataTableSchema>>> GetCompleteSchemaAsync()
			{
				// The token is captured before Task.Run so the lambda never reads cts, which a
				// later ExecuteAsync may replace and dispose.
				CancellationToken token = this.cts.Token;
				return Task.Run(() => model.DataSource.DataSourceLink.GetCompleteTableSchema(model.ExecutionContext, model.TransientCredentials, originalPartialSchema, token),
					token);
			}

			private void OnPropertyChanged([CallerMemberName] string propertyName = null)
			{
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}

			private void OnExecuteFinished()
			{
				if (this.ExecuteFinished != null)
				{
					this.ExecuteFinished(this, EventArgs.Empty);
				}
			}

			/// <summary>
			/// Adding the first column to an Undefined or Failed table makes it UserDefined;
			/// removing the last column of a UserDefined table makes it Undefined. Running and
			/// Automatic tables are left unchanged.
			/// </summary>
			private void UserDefinedColumnsListChanged(object sender, ListChangedEventArgs e)
			{
				if (this.Status == PartialTableSchemaStatus.Undefined || this.Status == PartialTableSchemaStatus.Failed)
				{
					if (this.userDefinedColumns.Count > 0)
					{
						this.Status = PartialTableSchemaStatus.UserDefined;
					}
				}
				else if (this.Status == PartialTableSchemaStatus.UserDefined && this.userDefinedColumns.Count == 0)
				{
					this.Status = PartialTableSchemaStatus.Undefined;
				}
			}
		}

		/// <summary>
		/// Immutable name and type pair shown in the columns grid; DataTypeName feeds the data type
		/// column.
		/// </summary>
		private sealed class PartialColumnSchema
		{
			public PartialColumnSchema(DataColumnSchema columnSchema)
			{
				this.DisplayName = columnSchema.GetDisplayName();
				this.DataType = columnSchema.ValueType;
			}

			public string DisplayName { get; private set; }
			public DataValueType DataType { get; private set; }
			public string DataTypeName { get { return DataType.TypeName; } }
		}

		/// <summary>
		/// Grid column whose cells draw the table status. While any cell is Running, its timer
		/// invalidates the column every 40 ms (about 25 frames a second) so the busy animation
		/// moves.
		/// </summary>
		private class PartialTableStatusColumn : DataGridViewColumn
		{
			private readonly System.Windows.Forms.Timer animationTimer;

			public PartialTableStatusColumn()
				: base(new PartialTableStatusCell())
			{
				this.animationTimer = new System.Windows.Forms.Timer { Interval = 40 };
				this.animationTimer.Tick += this.AnimationTimerOnTick;
			}

			public void StartAnimationTimer()
			{
				this.animationTimer.Enabled = true;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					this.animationTimer.Dispose();
				}

				base.Dispose(disposing);
			}

			/// <summary>
			/// Painting a Running cell restarts the timer, and the timer stops itself once no row
			/// is Running. The disposal checks keep a late tick off a grid that is being torn down.
			/// </summary>
			private void AnimationTimerOnTick(object sender, EventArgs eventArgs)
			{
				if (this.DataGridView != null && !this.DataGridView.Disposing && !this.DataGridView.IsDisposed)
				{
					bool anyAnimatedCell = this.DataGridView.Rows.Cast<DataGridViewRow>()
						.Select(row => (PartialTableStatusCell) row.Cells[this.Index])
						.Any(c => c.IsAnimated);
					if (anyAnimatedCell)
					{
						this.DataGridView.InvalidateColumn(this.Index);
					}
					else
					{
						this.animationTimer.Enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Draws the status text, an optional link, and an icon or busy animation, and turns clicks
		/// or Space on the link into CellContentClick.
		/// </summary>
		private class PartialTableStatusCell : DataGridViewCell
		{
			/// <summary>
			/// Link hover state and link bounds relative to the cell, kept per row;
			/// MouseEnterUnsharesRow keeps each row's cell a separate instance.
			/// </summary>
			private bool linkIsUnderlined;
			private Rectangle linkRectangle;

			public override Type FormattedValueType
			{
				get { return typeof (string); }
			}

			public bool IsAnimated
			{
				get { return (Value as PartialTableSchemaStatus?) == PartialTableSchemaStatus.Running; }
			}

			/// <summary>
			/// DataGridView clones template cells when it creates rows, so the link state is copied
			/// along.
			/// </summary>
			public override object Clone()
			{
				PartialTableStatusCell result = (PartialTableStatusCell) base.Clone();
				if (result != null)
				{
					result.linkIsUnderlined = this.linkIsUnderlined;
					result.linkRectangle = this.linkRectangle;
				}

				return result;
			}

			/// <summary>
			/// Always an empty string, because all text is drawn in Paint.
			/// </summary>
			protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
			                                            TypeConverter valueTypeConverter,
			                                            TypeConverter formattedValueTypeConverter,
			                                            DataGridViewDataErrorContexts context)
			{
				return string.Empty;
			}

			protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
			                              DataGridViewElementStates cellState, object value, object formattedValue,
			                              string errorText, DataGridViewCellStyle cellStyle,
			                              DataGridViewAdvancedBorderStyle advancedBorderStyle,
			                              DataGridViewPaintParts paintParts)
			{
				string mainText = null;
				string linkText = null;
				Image iconImage = null;
				bool paintAnimation = false;
				var tableStatus = (PartialTableSchemaStatus) value;
				switch (tableStatus)
				{
					case PartialTableSchemaStatus.Undefined:
						mainText = Resources.DefineSchemaDialog_StatusUndefined;
						break;
					case PartialTableSchemaStatus.Running:
						mainText = Resources.DefineSchemaDialog_StatusRunning;
						linkText = Resources.DefineSchemaDialog_LinkTextCancel;
						paintAnimation = true;
						break;
					case PartialTableSchemaStatus.Failed:
						mainText = Resources.DefineSchemaDialog_StatusFailed;
						linkText = Resources.DefineSchemaDialog_LinkTextDetails;
						iconImage = SharedResources.Error_16x16;
						break;
					case PartialTableSchemaStatus.Automatic:
						mainText = Resources.DefineSchemaDialog_StatusAutomatic;
						iconImage = SharedResources.Success_16x16;
						break;
					case PartialTableSchemaStatus.UserDefined:
						mainText = Resources.DefineSchemaDialog_StatusUserDefined;
						iconImage = SharedResources.Success_16x16;
						break;
				}

				// The main text ends with a separator so the link can be drawn right after it on
				// the same line.
				if (linkText != null)
				{
					mainText += " - ";
				}

				bool selected = cellState.HasFlag(DataGridViewElementStates.Selected);
				Color backgroundColor = selected ? cellStyle.SelectionBackColor : cellStyle.BackColor;
				Color textColor = selected ? cellStyle.SelectionForeColor : cellStyle.ForeColor;
				using (var backgroundBrush = new SolidBrush(backgroundColor))
				{
					graphics.FillRectangle(backgroundBrush, cellBounds);
				}

				PaintBorder(graphics, clipBounds, cellBounds, cellStyle, advancedBorderStyle);

				Size mainTextSize = TextRenderer.MeasureText(graphics, mainText, cellStyle.Font, cellBounds.Size,
				                                             TextFormatFlags.NoPadding);
				Point mainTextPoint = cellBounds.Location;
				// Vertical centering uses integer division: a 22-pixel cell with 13-pixel text
				// gets an offset of 4.
				mainTextPoint.Offset(0, (cellBounds.Height - mainTextSize.Height)/2);
				TextRenderer.DrawText(graphics, mainText, cellStyle.Font, mainTextPoint, textColor);

				Rectangle focusRectangle;
				if (linkText != null)
				{
					mainTextPoint.Offset(mainTextSize.Width, 0);
					using (Font linkFont = new Font(cellStyle.Font,
					                                this.linkIsUnderlined ? FontStyle.Underline : FontStyle.Regular))
					{
						Size linkTextSize = TextRenderer.MeasureText(graphics, linkText, linkFont);
						this.linkRectangle = new Rectangle(mainTextPoint, linkTextSize);
						// Stored relative to the cell because the cell's mouse event locations are
						// cell-relative.
						this.linkRectangle.Offset(-cellBounds.X, -cellBounds.Y);

						focusRectangle = new Rectangle(mainTextPoint.X,
						                               cellBounds.Y,
						                               linkTextSize.Width,
						                               cellBounds.Height);

						TextRenderer.DrawText(graphics, linkText, linkFont, mainTextPoint,
						                      selected ? Color.AliceBlue : Color.Blue);
					}
				}
				else
				{
					this.linkRectangle = Rectangle.Empty;
					focusRectangle = cellBounds;
				}

				var dataGridView = this.DataGridView as DoubleBufferedDataGridView;
				// A focus rectangle is drawn only when the grid has focus, shows focus cues and
				// this cell is current. With a link it surrounds only the link.
				if (this.DataGridView.Focused && dataGridView != null && dataGridView.InternalShowFocusCues &&
				    this.DataGridView.CurrentCellAddress.X == this.ColumnIndex &&
				    this.DataGridView.CurrentCellAddress.Y == this.RowIndex)
				{
					ControlPaint.DrawFocusRectangle(graphics, focusRectangle);
				}

				const int iconSize = 16;
				const int indent = 2;
				// The 16-pixel icon is right-aligned with a 2-pixel gap and centered vertically:
				// with a cell of right 200, top 0 and height 22, it lands at x 182, y 3.
				Rectangle iconRectangle = new Rectangle(cellBounds.Right - iconSize - indent, cellBounds.Top + (cellBounds.Height - iconSize)/2, iconSize, iconSize);
				if (iconImage != null)
				{
					graphics.DrawImage(iconImage, iconRectangle);
				}
				else if (paintAnimation)
				{
					// Painting the animation restarts the column's timer, which keeps invalidating
					// the column until no row is Running.
					BusyAnimation.PaintForeground(graphics, iconRectangle, selected ? Color.White : BusyAnimation.DefaultForeColor);

					var column = (PartialTableStatusColumn) this.OwningColumn;
					column.StartAnimationTimer();
				}
			}

			protected override void OnKeyUp(KeyEventArgs e, int rowIndex)
			{
				// Space with no modifier works as a link click, but only when a link is currently
				// painted.
				if (e.KeyCode == Keys.Space && !e.Alt && !e.Control && !e.Shift && this.linkRectangle != Rectangle.Empty)
				{
					this.RaiseCellContentClick(new DataGridViewCellEventArgs(this.ColumnIndex, rowIndex));
					e.Handled = true;
				}
			}

			protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
			{
				// Only clicks inside the painted link raise CellContentClick; linkRectangle is
				// empty when there is no link, so no click matches.
				if (this.linkRectangle.Contains(e.Location))
				{
					this.RaiseCellContentClick(new DataGridViewCellEventArgs(this.ColumnIndex, e.RowIndex));
				}

				base.OnMouseClick(e);
			}

			protected override void OnMouseMove(DataGridViewCellMouseEventArgs e)
			{
				// Underline and hand cursor follow the pointer; the cell is repainted only when
				// the hover state flips.
				var linkIsUnderlined = this.linkRectangle.Contains(e.Location);
				if (linkIsUnderlined != this.linkIsUnderlined)
				{
					this.linkIsUnderlined = linkIsUnderlined;
					this.DataGridView.InvalidateCell(this);
					this.DataGridView.Cursor = this.linkIsUnderlined ? Cursors.Hand : Cursors.Default;
				}

				base.OnMouseMove(e);
			}

			protected override void OnMouseLeave(int rowIndex)
			{
				if (this.linkIsUnderlined)
				{
					this.linkIsUnderlined = false;
					this.DataGridView.InvalidateCell(this);
					this.DataGridView.Cursor = Cursors.Default;
				}

				base.OnMouseLeave(rowIndex);
			}

			/// <summary>
			/// Returning true makes the grid unshare the row on mouse enter, so each row's cell
			/// keeps its own link state.
			/// </summary>
			protected override bool MouseEnterUnsharesRow(int rowIndex)
			{
				return true;
			}
		}

		/// <summary>
		/// Ordinal values have no meaning beyond identity; the status cell and IsValid compare by
		/// name.
		/// </summary>
		private enum PartialTableSchemaStatus
		{
			Undefined,
			Running,
			Failed,
			Automatic,
			UserDefined
		}
	}
}
