/*
 * Lets the user choose the data table and column whose values feed a ColumnValuesProvider, shows
 * those values in a virtual-mode grid, and edits the provider's search pattern, include-none flag
 * and selection constraints. Setting ColumnValuesControl runs Init, which copies the provider's
 * state into the combo boxes while isUpdating is set, so the change handlers do not write it back.
 * The Load handler fills the table list, runs Init, and then wires the UI handlers. It also adds
 * an external trigger that reruns Init when the parent PropertyControl's data property changes,
 * and an asynchronous computer that recounts values and redraws the grid. Search text reaches the
 * provider after a 250 ms timer settles or when the text box loses focus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
	/// <summary>
	/// Control for creating value providers populated with values from a data column.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ColumnValuesProviderControl : SettingsControl
	{
		#region Fields
		/// <summary>
		/// The provider being edited; the handlers read and write its DataColumn, SearchPattern,
		/// IncludeNoneAlternative and SelectionConstraints, so it must be assigned before Load
		/// runs.
		/// </summary>
		private Elteno.Dxp.Application.HtmlTextAreaControls.ColumnValuesProvider columnValuesControl;
		/// <summary>
		/// Subscribes to the ancestor PropertyControl's DataPropertyReference;
		/// AddExternalEventHandlers disposes and replaces it on each call.
		/// </summary>
		private Elteno.Dxp.Framework.DocumentModel.ExternalEventManager externalEventManager;

		/// <summary>
		/// False while the box shows the grey prompt text; DoPropertySearch checks it so the prompt
		/// is never sent to the provider as a search pattern.
		/// </summary>
		private bool textSearchBoxContainsUserData = false;
		/// <summary>
		/// Set while Init copies provider state into the controls; the checkbox and combo handlers
		/// return early while it is true.
		/// </summary>
		private bool isUpdating = false;
		/// <summary>
		/// Created once by SetUpWorkPackage; when its triggers fire it recomputes the provider's
		/// ValueCount and passes the count to UpdateValuesGridView.
		/// </summary>
		private AsynchronousGreedyComputer<Elteno.Dxp.Application.HtmlTextAreaControls.ColumnValuesProvider, int> asynchronousGreedyComputer;
		#endregion

		#region Winforms components
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Label dataTableLabel;
		private System.Windows.Forms.Label helpInfoLabel;
		private System.Windows.Forms.CheckBox includeNoneCheckBox;
		private System.Windows.Forms.ComboBox dataTableComboBox;
		private System.Windows.Forms.DataGridView valuesGridView;
		private System.Windows.Forms.Label columnSelectorLabel;
		private Elteno.Dxp.Forms.Data.ColumnSelectorComboBox columnSelectorComboBox;
		private System.Windows.Forms.TextBox searchTextBox;
		/// <summary>
		/// Debounce timer: each keystroke restarts it, and a tick runs one search.
		/// </summary>
		private System.Windows.Forms.Timer searchTimer;
		private System.Windows.Forms.DataGridViewTextBoxColumn ValueColumn;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Panel dataTableSelectorPanel;
		private System.Windows.Forms.Panel columnSelectorPanel;
		private Button constraintsButton;
		#endregion

		#region Constructors
		/// <summary>
		/// Control for creating value providers populated with values from a data column.
		/// </summary>
		public ColumnValuesProviderControl()
		{
			InitializeComponent();
			// Setup is deferred to Load because it needs columnValuesControl, which is assigned
			// after construction.
			this.Load += new EventHandler(this.ColumnValuesSettings_Load);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the column values control that this control manages settings for.
		/// </summary>
		public Elteno.Dxp.Application.HtmlTextAreaControls.ColumnValuesProvider ColumnValuesControl
		{
			get { return this.columnValuesControl; }
			set
			{
				this.columnValuesControl = value;
				// Before Load the table combo is still empty, so Init only refreshes the search
				// text and then returns.
				this.Init();
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Releases the unmanaged resources used by the control and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing"><code>true</code> to release both managed and unmanaged resources; <code>false</code> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.externalEventManager != null)
			{
				this.externalEventManager.Dispose();
				this.externalEventManager = null;
			}
			if (disposing && this.asynchronousGreedyComputer != null)
			{
				this.asynchronousGreedyComputer.Dispose();
				this.asynchronousGreedyComputer = null;
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region private methods
		private void SetConstraintsButtonStatus()
		{
			// The constraints button is shown only for list-valued data properties and is hidden
			// when there is no data property.
			bool visible = this.columnValuesControl.DataProperty != null && this.columnValuesControl.DataProperty.Metadata.IsListValued;
			this.constraintsButton.Visible = visible;
		}

		/// <summary>
		/// When the search text box shows overlay text, the font is shown as grey.
		/// When it shows the value, the font is black. This method takes care of setting
		/// the overlay text, and indicating the contained text as "search typed".
		/// Should be registered as the focus and blur events for the text box.
		/// </summary>
		/// <param name="hasFocus">When true, overlay text will be hidden</param>
		private void SetSearchText(bool hasFocus)
		{
			// The prompt appears only when the pattern is empty and the box lacks focus; entering
			// an empty box therefore clears it to black, empty text ready for typing.
			if (string.IsNullOrEmpty(columnValuesControl.SearchPattern) && !hasFocus)
			{
				textSearchBoxContainsUserData = false;
				searchTextBox.Text = Elteno.Dxp.Forms.Properties.Resources.TypeToSearch;
				searchTextBox.ForeColor = GlobalColors.Frame.ToColor();
			}
			else
			{
				textSearchBoxContainsUserData = true;
				searchTextBox.Text = columnValuesControl.SearchPattern;
				searchTextBox.ForeColor = Color.Black;
			}
		}

		/// <summary>
		/// Pushes the box text to the provider only when it is user text that differs from the
		/// current pattern, so repeated ticks do not search again; the finally block restores this
		/// control's cursor even if the assignment throws.
		/// </summary>
		private void DoPropertySearch()
		{
			if (textSearchBoxContainsUserData)
			{
				var textSearchString = searchTextBox.Text;
				try
				{
					if (columnValuesControl.SearchPattern != textSearchString)
					{
						Cursor.Current = Cursors.WaitCursor;
						columnValuesControl.SearchPattern = textSearchString;

					}
				}
				finally
				{
					Cursor.Current = Cursor;
				}
			}
		}
		#endregion

		#region event handlers
		private void SearchTextBox_Enter(object sender, EventArgs e)
		{
			SetSearchText(true);
		}

		private void SearchTextBox_Leave(object sender, EventArgs e)
		{
			// The search must be flushed first: if SetSearchText(false) ran while the pattern was
			// still empty, it would replace the typed text with the prompt and the typed text
			// would be lost.
			DoPropertySearch();
			SetSearchText(false);
		}

		private void SearchTextBox_TextChanged(object sender, EventArgs e)
		{
			// Restarting on every change means the search runs one interval after the last
			// keystroke; changes made by SetSearchText also restart the timer, but the tick does
			// nothing while the prompt is showing.
			searchTimer.Stop();
			searchTimer.Start();
			searchTimer.Enabled = true;
		}

		private void SearchTimer_Tick(object sender, EventArgs e)
		{
			// Stopping here makes each burst of typing produce a single search.
			searchTimer.Stop();
			searchTimer.Enabled = false;
			DoPropertySearch();
		}

		private void AddExternalEventHandlers()
		{
			// The previous manager is disposed so that repeated calls do not leave duplicate
			// subscriptions.
			if (this.externalEventManager != null)
			{
				this.externalEventManager.Dispose();
			}

			this.externalEventManager = new ExternalEventManager();
			Trigger propertyTrigger = Trigger.CreatePropertyTrigger(columnValuesControl.Context.GetAncestor<Elteno.Dxp.Application.HtmlTextAreaControls.PropertyControl>(), Elteno.Dxp.Application.HtmlTextAreaControls.PropertyControl.PropertyNames.DataPropertyReference);
			externalEventManager.AddEventHandler(DataPropertyChanged, propertyTrigger);

			// Adds the value-count computer only after the data property subscription is in place.
			SetUpWorkPackage();
		}

		private void DataPropertyChanged()
		{
			Init();
		}

		private void PopulateDataTableCombo()
		{

			var dataManager = columnValuesControl.Context.GetService<DataManager>();
			// Without a DataManager service the combo is left untouched, which also makes Init
			// return early.
			if (dataManager != null)
			{
				this.dataTableComboBox.Items.Clear();
				var availableDataTables =
					dataManager.Tables.Where(table => table.IsContinuousStreaming == false);
				foreach (var dt in availableDataTables)
				{
					this.dataTableComboBox.Items.Add(dt);
					this.dataTableComboBox.DisplayMember = "Name";
				}

				// Defaults to the first table; a single table leaves nothing to choose, so the
				// combo is disabled.
				if (this.dataTableComboBox.Items.Count > 0 && this.dataTableComboBox.SelectedItem == null)
					this.dataTableComboBox.SelectedIndex = 0;
				if (this.dataTableComboBox.Items.Count == 1)
					this.dataTableComboBox.Enabled = false;
			}
		}

		private void RedrawGridView(int rowCount)
		{
			// In virtual mode the grid stores no values; dropping RowCount to 0 and restoring it
			// makes every row be requested again through CellValueNeeded, even when the count is
			// unchanged.
			this.valuesGridView.RowCount = 0;
			this.valuesGridView.RowCount = rowCount;
			this.valuesGridView.Invalidate();
		}

		private void SetColumnHeuristics()
		{
			// Picks the first column, in the scanned index range, whose DataType is the same
			// object as the data property's type and that is not a row-identifier column.
			if (columnSelectorComboBox.DataTable == null || this.columnValuesControl.DataProperty == null)
				return;

			var dataType = columnValuesControl.DataProperty.Metadata.DataType;
			var dataTable = columnSelectorComboBox.DataTable;
			for (int i = 0; i < dataTable.ColumnCount - 1; i++)
			{
				var column = dataTable[i];
				if (ReferenceEquals(column.Properties.DataType, dataType) && column.Properties.ColumnType != DataColumnType.RowIdentifiers)
				{
					columnValuesControl.DataColumn = column as DataColumn;
					break;
				}
			}
		}

		private void SetUpWorkPackage()
		{
			// The null guard keeps a single computer for the control's lifetime.
			if (asynchronousGreedyComputer == null)
			{
				Trigger propertyTrigger = Trigger.CreatePropertyTrigger(this.columnValuesControl.Context.GetAncestor<Elteno.Dxp.Application.HtmlTextAreaControls.PropertyControl>(), Elteno.Dxp.Application.HtmlTextAreaControls.PropertyControl.PropertyNames.ValueProvider);
				Trigger propertyTrigger2 = Trigger.CreatePropertyTrigger(columnValuesControl, Elteno.Dxp.Application.HtmlTextAreaControls.ColumnValuesProvider.PropertyNames.ColumnValues);
				// Fires on a change to either the provider's ColumnValues or the parent's
				// ValueProvider; CalculateWorkPackage produces the count and UpdateValuesGridView
				// consumes it.
				asynchronousGreedyComputer = new AsynchronousGreedyComputer<ColumnValuesProvider, int>(new SystemWindowsFormsImplementation(), this, columnValuesControl, Trigger.CreateCompositeTrigger(propertyTrigger2, propertyTrigger),
					CalculateWorkPackage, this.UpdateValuesGridView, true);
			}
		}

		private void UpdateValuesGridView(int result)
		{
			// Results the computer does not mark as valid are ignored, so a stale count cannot
			// resize the grid.
			if (this.asynchronousGreedyComputer.HasValidResult)
			{
				RedrawGridView(result);
			}
		}

		/// <summary>
		/// The work reads only the provider passed in, not this control.
		/// </summary>
		private static int CalculateWorkPackage(ColumnValuesProvider columnValuesProvider)
		{
			return columnValuesProvider.ValueCount;
		}

		private void Init()
		{
			isUpdating = true;

			SetSearchText(searchTextBox.ContainsFocus);
			if (this.dataTableComboBox.Items.Count == 0)
				return;
			// The table of the provider's current column is selected before the column selector
			// receives its DataTable, so the selector lists that table's columns.
			if (columnValuesControl.DataColumn != null)
			{
				var table = ((DocumentNode)columnValuesControl.DataColumn).Context.GetAncestor<DataTable>();
				this.dataTableComboBox.SelectedItem = table;
			}
			this.columnSelectorComboBox.DataTable = (DataTable)this.dataTableComboBox.SelectedItem;
			// Offers only columns whose DataType is the same object as the data property's type,
			// excludes row identifiers, and offers nothing while the data property is null.
			this.columnSelectorComboBox.ColumnIncludePredicate =
				column =>
			(columnValuesControl.DataProperty != null && column.Properties.ColumnType != DataColumnType.RowIdentifiers && ReferenceEquals(column.Properties.DataType, columnValuesControl.DataProperty.Metadata.DataType));
			DataColumn dataColumn = columnValuesControl.DataColumn;
			// The column is selected only if the filter would list it, so an incompatible saved
			// column does not appear as selected.
			if (dataColumn != null && columnSelectorComboBox.ColumnIncludePredicate(dataColumn))
				columnSelectorComboBox.SelectedColumn = dataColumn;

			SetConstraintsButtonStatus();
			isUpdating = false;
		}
		#endregion

		#region Events
		private void ColumnValuesSettings_Load(object sender, EventArgs e)
		{
			this.includeNoneCheckBox.Checked = this.columnValuesControl.IncludeNoneAlternative;
			PopulateDataTableCombo();
			bool clearDataColumn = false;
			// A saved column from a streaming table has no entry in the table combo, so it is
			// cleared here.
			if (this.columnValuesControl.DataColumn != null && this.columnValuesControl.DataColumn.Context.GetAncestor<DataTable>().IsContinuousStreaming)
			{
				clearDataColumn = true;
				this.columnValuesControl.DataColumn = null;
			}
			Init();
			if (clearDataColumn)
				this.ColumnSelectorComboBox_SelectedColumnChanged(null, null);

			AddExternalEventHandlers();
			
			// Handlers are attached only after the initial Init, so the first sync cannot trigger
			// writes back to the provider.
			this.includeNoneCheckBox.CheckedChanged += new System.EventHandler(this.IncludeNoneCheckBox_CheckedChanged);
			this.columnSelectorComboBox.SelectedColumnChanged += new EventHandler(this.ColumnSelectorComboBox_SelectedColumnChanged);
			this.dataTableComboBox.SelectedIndexChanged += new System.EventHandler(this.DataTableComboBox_SelectedIndexChanged);
			
			this.valuesGridView.CellValueNeeded +=
				new System.Windows.Forms.DataGridViewCellValueEventHandler(this.ValuesGridView_CellValueNeeded);
			
			searchTextBox.Enter += new EventHandler(this.SearchTextBox_Enter);
			searchTextBox.Leave += new EventHandler(this.SearchTextBox_Leave);
			searchTextBox.TextChanged += new EventHandler(this.SearchTextBox_TextChanged);
			this.searchTimer.Tick += new EventHandler(this.SearchTimer_Tick);

			// Fills the grid with the current count before the asynchronous computer reports one.
			this.RedrawGridView(columnValuesControl.ValueCount);
		}

		private void IncludeNoneCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.isUpdating)
				return;

			this.columnValuesControl.IncludeNoneAlternative = this.includeNoneCheckBox.Checked;
		}

		private void DataTableComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
				return;

			this.columnSelectorComboBox.DataTable = (DataTable)this.dataTableComboBox.SelectedItem;
		}

		private void ColumnSelectorComboBox_SelectedColumnChanged(object sender, EventArgs e)
		{
			if (this.isUpdating)
				return;

			this.columnValuesControl.DataColumn = (DataColumn)columnSelectorComboBox.SelectedColumn;
		}

		private void ValuesGridView_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
		{
			// The count can shrink before the grid is redrawn; rows beyond it are left empty
			// instead of being fetched.
			if (this.columnValuesControl.ValueCount > e.RowIndex)
			{
				e.Value = this.columnValuesControl.GetFormattedValue(e.RowIndex);
			}
		}

		private void ConstraintsButton_Click(object sender, EventArgs e)
		{
			// The dialog starts from the provider's existing constraints, or from a new default
			// object when there are none.
			SelectionConstraintsDialog dialog = new SelectionConstraintsDialog();
			SelectionConstraints constraints = new SelectionConstraints();
			if (columnValuesControl.SelectionConstraints != null)
				constraints = columnValuesControl.SelectionConstraints;
			dialog.MinimumSelections = constraints.Minimum;
			dialog.MaximumSelections = constraints.Maximum;

			if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
			{
				// On OK the limits are written inside one transaction; an existing constraints
				// object is changed in place, and a new one is attached only when the provider had
				// none.
				columnValuesControl.Transactions.ExecuteTransaction(delegate
						   {
							   constraints.Minimum = dialog.MinimumSelections;
							   constraints.Maximum = dialog.MaximumSelections;
							   if (columnValuesControl.SelectionConstraints == null)
								   columnValuesControl.SelectionConstraints = constraints;
						   });
			}
		}
		#endregion

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport.ColumnValuesProviderControl));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			this.dataTableLabel = new System.Windows.Forms.Label();
			this.helpInfoLabel = new System.Windows.Forms.Label();
			this.includeNoneCheckBox = new System.Windows.Forms.CheckBox();
			this.dataTableComboBox = new System.Windows.Forms.ComboBox();
			this.valuesGridView = new System.Windows.Forms.DataGridView();
			this.ValueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.columnSelectorLabel = new System.Windows.Forms.Label();
			this.columnSelectorComboBox = new Elteno.Dxp.Forms.Data.ColumnSelectorComboBox();
			this.searchTextBox = new System.Windows.Forms.TextBox();
			this.searchTimer = new System.Windows.Forms.Timer(this.components);
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.dataTableSelectorPanel = new System.Windows.Forms.Panel();
			this.columnSelectorPanel = new System.Windows.Forms.Panel();
			this.constraintsButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.valuesGridView)).BeginInit();
			this.tableLayoutPanel.SuspendLayout();
			this.dataTableSelectorPanel.SuspendLayout();
			this.columnSelectorPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// dataTableLabel
			// 
			resources.ApplyResources(this.dataTableLabel, "dataTableLabel");
			this.dataTableLabel.Name = "dataTableLabel";
			// 
			// helpInfoLabel
			// 
			resources.ApplyResources(this.helpInfoLabel, "helpInfoLabel");
			this.helpInfoLabel.Name = "helpInfoLabel";
			// 
			// includeNoneCheckBox
			// 
			resources.ApplyResources(this.includeNoneCheckBox, "includeNoneCheckBox");
			this.includeNoneCheckBox.Name = "includeNoneCheckBox";
			this.includeNoneCheckBox.UseVisualStyleBackColor = true;
			// 
			// dataTableComboBox
			// 
			resources.ApplyResources(this.dataTableComboBox, "dataTableComboBox");
			this.dataTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.dataTableComboBox.FormattingEnabled = true;
			this.dataTableComboBox.Name = "dataTableComboBox";
			// 
			// valuesGridView
			// 
			this.valuesGridView.AllowUserToAddRows = false;
			this.valuesGridView.AllowUserToDeleteRows = false;
			this.valuesGridView.AllowUserToResizeRows = false;
			resources.ApplyResources(this.valuesGridView, "valuesGridView");
			this.valuesGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.valuesGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.valuesGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.valuesGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.valuesGridView.ColumnHeadersVisible = false;
			this.valuesGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ValueColumn});
			dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Window;
			dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.ControlText;
			dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.valuesGridView.DefaultCellStyle = dataGridViewCellStyle2;
			this.valuesGridView.MultiSelect = false;
			this.valuesGridView.Name = "valuesGridView";
			this.valuesGridView.ReadOnly = true;
			this.valuesGridView.RowHeadersVisible = false;
			this.valuesGridView.RowTemplate.Height = 16;
			this.valuesGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.valuesGridView.ShowEditingIcon = false;
			this.valuesGridView.ShowRowErrors = false;
			this.valuesGridView.StandardTab = true;
			this.valuesGridView.VirtualMode = true;
			// 
			// ValueColumn
			// 
			this.ValueColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.ValueColumn.FillWeight = 50F;
			resources.ApplyResources(this.ValueColumn, "ValueColumn");
			this.ValueColumn.Name = "ValueColumn";
			this.ValueColumn.ReadOnly = true;
			this.ValueColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// columnSelectorLabel
			// 
			resources.ApplyResources(this.columnSelectorLabel, "columnSelectorLabel");
			this.columnSelectorLabel.Name = "columnSelectorLabel";
			// 
			// columnSelectorComboBox
			// 
			resources.ApplyResources(this.columnSelectorComboBox, "columnSelectorComboBox");
			this.columnSelectorComboBox.DataTable = null;
			this.columnSelectorComboBox.Name = "columnSelectorComboBox";
			// 
			// searchTextBox
			// 
			resources.ApplyResources(this.searchTextBox, "searchTextBox");
			this.searchTextBox.Name = "searchTextBox";
			// 
			// searchTimer
			// 
			this.searchTimer.Interval = 250;
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.dataTableSelectorPanel, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.columnSelectorPanel, 1, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// dataTableSelectorPanel
			// 
			this.dataTableSelectorPanel.Controls.Add(this.dataTableLabel);
			this.dataTableSelectorPanel.Controls.Add(this.dataTableComboBox);
			resources.ApplyResources(this.dataTableSelectorPanel, "dataTableSelectorPanel");
			this.dataTableSelectorPanel.Name = "dataTableSelectorPanel";
			// 
			// columnSelectorPanel
			// 
			this.columnSelectorPanel.Controls.Add(this.columnSelectorLabel);
			this.columnSelectorPanel.Controls.Add(this.columnSelectorComboBox);
			resources.ApplyResources(this.columnSelectorPanel, "columnSelectorPanel");
			this.columnSelectorPanel.Name = "columnSelectorPanel";
			// 
			// constraintsButton
			// 
			resources.ApplyResources(this.constraintsButton, "constraintsButton");
			this.constraintsButton.Name = "constraintsButton";
			this.constraintsButton.UseVisualStyleBackColor = true;
			this.constraintsButton.Click += new System.EventHandler(this.ConstraintsButton_Click);
			// 
			// ColumnValuesProviderControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.constraintsButton);
			this.Controls.Add(this.valuesGridView);
			this.Controls.Add(this.tableLayoutPanel);
			this.Controls.Add(this.searchTextBox);
			this.Controls.Add(this.helpInfoLabel);
			this.Controls.Add(this.includeNoneCheckBox);
			this.Name = "ColumnValuesProviderControl";
			((System.ComponentModel.ISupportInitialize)(this.valuesGridView)).EndInit();
			this.tableLayoutPanel.ResumeLayout(false);
			this.dataTableSelectorPanel.ResumeLayout(false);
			this.dataTableSelectorPanel.PerformLayout();
			this.columnSelectorPanel.ResumeLayout(false);
			this.columnSelectorPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		
		}
		private delegate void InvokeDelegate();
		#endregion
	}
}
