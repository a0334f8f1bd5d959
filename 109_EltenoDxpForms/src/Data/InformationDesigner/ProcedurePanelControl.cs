/*
 * Shows a CachedProcedureElement in an editor panel and keeps the panel and the element in step
 * both ways. InitializeControlCore builds the child controls and wires the control-side handlers.
 * InitializeFromNodeCore then copies the element's state into the controls and subscribes to the
 * element's change events, and DeregisterNodeEventHandlersCore removes those subscriptions again.
 * User edits in the grids, text boxes, combo and check box are written straight back to the
 * element. The element's events then refresh the grids, either by rebuilding rows or by updating
 * cells in place. Rows carry their model object in Tag, and the element's collections are indexed
 * by grid row index, so grid order must follow collection order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner {
	/// <summary>
	/// A control for editing a CachedProcedureElement.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ProcedurePanelControl : NodeDesignerPanelControlBase {
		/// <summary>
		/// Container for the tooltip and the two context menus; Dispose releases it.
		/// </summary>
		private IContainer components;
		private ComboBox typeCombo;
		private Panel contentPanel;
		private TableLayoutPanel expandPanel;
		private ExpandableHeadingControl descriptionExpander;
		private TextBox descriptionTextBox;
		private FlowLayoutPanel actionsPanel;
		private Button saveButton;
		private Button saveAsButton;
		private Button selectProcButton;
		private TextBox selectedProcTextBox;
		private ToolTip generalToolTip;
		private ExpandableHeadingControl resultColsExpander;
		private DataGridView resultColumnsGrid;
		private ExpandableHeadingControl joinsExpander;
		private Label procedureTypeLabel;
		private Panel joinsPanel;
		private ExpandableHeadingControl paramsExpander;
		private Panel paramsPanel;
		private DataGridView paramsGrid;
		private Button runButton;
		private Panel resultColumnsPanel;
		private CheckBox includeAdditionalColumnsCheckBox;
		/// <summary>
		/// The grid column fields are used for their Index, so handlers can tell which cell was
		/// edited or clicked.
		/// </summary>
		private DataGridViewTextBoxColumn paramNameColumn;
		private DataGridViewTextBoxColumn paramDataTypeColumn;
		private DataGridViewTextBoxColumn paramDefaultValueColumn;
		private DataGridViewCheckBoxColumn paramNullableColumn;
		private DataGridViewComboBoxColumn paramPromptColumn;
		private Button deleteResultButton;
		private Button addResultButton;
		private DataGridView joinColumnsGrid;
		private Label joinColumnsLabel;
		private Button removeJoinColumnButton;
		private JoinExpressionControl joinExpressionControl;
		private Button addJoinColumnButton;
		/// <summary>
		/// Its items are cleared and rebuilt in addJoinColcontextMenuStrip_Opening each time it
		/// opens.
		/// </summary>
		private ContextMenuStrip addJoinColcontextMenuStrip;
		private ToolStripMenuItem fromElementsTreeMenuItem;
		private ToolStripMenuItem newJoinColumnMenuItem;
		/// <summary>
		/// Both menus' Opening handlers add this one separator instance again before listing
		/// columns.
		/// </summary>
		private ToolStripSeparator toolStripSeparator1;
		private DataGridViewTextBoxColumn resultsOriginalNameColumn;
		private DataGridViewTextBoxColumn resultsDisplayNameColumn;
		private DataGridViewComboBoxColumn resultsDataTypeColumn;
		private DataGridViewTextBoxColumn joinNameColumn;
		private DataGridViewTextBoxColumn joinTypeColumn;
		private DataGridViewTextBoxColumn joinPathColumn;
		private ContextMenuStrip addResultColumnContextMenuStrip;
		private ToolStripMenuItem newResultColumnMenuItem;

		/// <summary>
		/// For working with the CachedProcedureElement.
		/// </summary>
		/// <param name="controller"></param>
		/// <param name="element"></param>
		public ProcedurePanelControl(DesignerForm controller, CachedProcedureElement element)
			: base(controller, element) { }

		/// <inheritdoc />
		protected override void OnSelectedNodeChangedCore() {
			// The select button depends on what is selected in the designer tree, so it is
			// recomputed on every selection change.
			UpdateSelectedNodeChangedDependentEnabling();
		}

		/// <inheritdoc />
		protected override void InitializeFromNodeCore() {
			// The parameterless overload runs the event handler once, so the type combo and
			// expander state are correct before the subscription below exists.
			UpdateSelectedNodeChangedDependentEnabling();
			Procedure_ProcedureTypeChanged();
			// connect event handler for procedure changed in the code behind
			Procedure.ProcedureTypeChanged += Procedure_ProcedureTypeChanged;

			// Validate the rule and set the error provider flag.
			if (Procedure.CachedDataSourceProcedure.Value != null) {
				// Sets or clears the error on selectedProcTextBox; with no source procedure the
				// later UpdatePathToolTip still triggers validation through the text box's
				// TextChanged.
				ValidateSourceProcedure();
			}

			// Setting Text raises descriptionTextBox_TextChanged, which writes the same value back
			// to the node.
			descriptionTextBox.Text = Procedure.Description;
			Procedure.DescriptionChanged += Procedure_DescriptionChanged;

			// PathChanged is hooked on the current value only;
			// Procedure_CachedDataSourceProcedureChanged moves that hook whenever the referenced
			// procedure is replaced.
			Procedure.CachedDataSourceProcedure.ItemChanged += Procedure_CachedDataSourceProcedureChanged;
			if (Procedure.CachedDataSourceProcedure.Value != null) {
				Procedure.CachedDataSourceProcedure.Value.PathChanged += Procedure_PathChanged;
			}
			// Fills selectedProcTextBox with the path or the "no procedure" text. The text change
			// then runs ValidateSourceProcedure.
			UpdatePathToolTip();

			// Each grid is filled first and subscribed after, so the first fill is not triggered
			// by an event.
			UpdateResultsGrid();
			Procedure.ResultColumns.ItemsChanged += ResultColumns_ItemsChanged;
			Procedure.ResultColumns.ItemChanged += ResultColumns_ItemChanged;

			UpdateJoinGrid();
			Procedure.JoinColumns.ItemsChanged += JoinColumns_ItemsChanged;
			Procedure.JoinColumns.ItemChanged += JoinColumns_ItemChanged;

			UpdateParamsGrid();
			Procedure.ProcedureParameters.ItemsChanged += ProcedureParameters_ItemsChanged;
			Procedure.ProcedureParameters.ItemChanged += ProcedureParameters_ItemChanged;

			// Pushes the join settings into joinExpressionControl; its own change events, wired in
			// InitializeControlCore, write back to the element.
			joinExpressionControl.FreehandExpression = Procedure.FreehandExpression;
			Procedure.FreehandExpressionChanged += Procedure_FreehandExpressionChanged;

			joinExpressionControl.JoinConditionType = Procedure.JoinType;
			Procedure.JoinTypeChanged += Procedure_JoinTypeChanged;

			UpdateIsDirtyDependentEnablings();
			Procedure.IsDirtyChanged += Procedure_IsDirtyChanged;

			// Syncs the check box and the enabling of the result column editing with the stored
			// flag.
			Procedure_IncludeAllResultColumnsChanged();
			Procedure.IncludeAllResultColumnsChanged += Procedure_IncludeAllResultColumnsChanged;

			// Must run after the grids are filled; it opens only the sections that already hold
			// content.
			expandExpanders();
		}

		private void Procedure_PathChanged(object sender, EventArgs e) {
			UpdatePathToolTip();
		}

		/// <summary>
		/// Refreshes only the editable value cells of the existing rows, without rebuilding them,
		/// so the selection and the row layout stay as they are. Each row's Tag gives its
		/// parameter.
		/// </summary>
		private void ProcedureParameters_ItemChanged(object sender, System.EventArgs e) {
			paramsGrid.SuspendLayout();
			foreach (DataGridViewRow row in paramsGrid.Rows) {
				ProcedureParameterElement parameter = (ProcedureParameterElement) row.Tag;

				row.Cells[paramDefaultValueColumn.Index].Value = parameter.DefaultValue;
				row.Cells[paramDataTypeColumn.Index].Value     = parameter.DataType;
				row.Cells[paramNullableColumn.Index].Value     = parameter.Nullable;
			}

			paramsGrid.ResumeLayout();
		}

		/// <summary>
		/// Refreshes cells in place. The new DataTypeComboboxItem compares equal by value to the
		/// one in the cell's Items, so the combo shows the matching entry.
		/// </summary>
		private void ResultColumns_ItemChanged(object sender, System.EventArgs e) {
			resultColumnsGrid.SuspendLayout();
			foreach (DataGridViewRow row in resultColumnsGrid.Rows) {
				MutableProcedureResultColumn column = (MutableProcedureResultColumn) row.Tag;

				row.Cells[resultsDisplayNameColumn.Index].Value = column.DisplayName;
				row.Cells[resultsDataTypeColumn.Index].Value = new DataTypeComboboxItem(column.DataType);
			}

			resultColumnsGrid.ResumeLayout();
		}

		/// <summary>
		/// The comparison stops a loop with descriptionTextBox_TextChanged and avoids resetting
		/// text the user is typing.
		/// </summary>
		private void Procedure_DescriptionChanged(object sender, System.EventArgs e) {
			if (Procedure.Description != descriptionTextBox.Text) {
				descriptionTextBox.Text = Procedure.Description;
			}
		}

		/// <inheritdoc />
		protected override void DeregisterNodeEventHandlersCore(CachedModelElement element) {
			// Undoes every subscription made in InitializeFromNodeCore on the element passed in,
			// rather than on Procedure.
			CachedProcedureElement procedure = (CachedProcedureElement) element;
			procedure.ProcedureTypeChanged -= Procedure_ProcedureTypeChanged;
			procedure.CachedDataSourceProcedure.ItemChanged -= Procedure_CachedDataSourceProcedureChanged;
			if (procedure.CachedDataSourceProcedure.Value != null) {
				// Only the current source procedure holds the PathChanged hook, because earlier
				// values were unhooked when they were replaced.
				procedure.CachedDataSourceProcedure.Value.PathChanged -= Procedure_PathChanged;
			}

			procedure.ResultColumns.ItemsChanged -= ResultColumns_ItemsChanged;
			procedure.ResultColumns.ItemChanged  -= ResultColumns_ItemChanged;

			procedure.JoinColumns.ItemsChanged -= JoinColumns_ItemsChanged;
			procedure.JoinColumns.ItemChanged  -= JoinColumns_ItemChanged;

			procedure.ProcedureParameters.ItemsChanged -= ProcedureParameters_ItemsChanged;
			procedure.ProcedureParameters.ItemChanged  -= ProcedureParameters_ItemChanged;

			procedure.FreehandExpressionChanged -= Procedure_FreehandExpressionChanged;

			procedure.JoinTypeChanged -= Procedure_JoinTypeChanged;

			procedure.IsDirtyChanged -= Procedure_IsDirtyChanged;
			procedure.IncludeAllResultColumnsChanged -= Procedure_IncludeAllResultColumnsChanged;

			procedure.DescriptionChanged -= Procedure_DescriptionChanged;
		}

		private void ProcedureParameters_ItemsChanged(object sender, System.EventArgs e) {
			UpdateParamsGrid();
		}

		/// <summary>
		/// Rebuilds every row from ProcedureParameters. It keeps the selection by model object: for
		/// parameters A and B with B selected, B is collected by Tag, the rows are cleared and
		/// rebuilt, and B's row is selected again. If nothing ends up selected, row 0 is chosen.
		/// </summary>
		private void UpdateParamsGrid() {
			this.paramsGrid.SuspendLayout();

			Set<ProcedureParameterElement> selectedParams = new Set<ProcedureParameterElement>();
			foreach (DataGridViewRow row in this.paramsGrid.SelectedRows) {
				selectedParams.Add((ProcedureParameterElement) row.Tag);
			}

			this.paramsGrid.Rows.Clear();

			foreach (var p in this.Procedure.ProcedureParameters) {
				DataGridViewTextBoxCell nameCell = new DataGridViewTextBoxCell();
				nameCell.Value = p.Name;

				DataGridViewTextBoxCell typeCell = new DataGridViewTextBoxCell();
				typeCell.Value = p.DataType;

				DataGridViewTextBoxCell defaultValueCell = new DataGridViewTextBoxCell();
				defaultValueCell.Value = p.DefaultValue;

				DataGridViewCheckBoxCell nullableCell = new DataGridViewCheckBoxCell();
				nullableCell.Value = p.Nullable;

				DataGridViewComboBoxCell promptTypeCell = new DataGridViewComboBoxCell();
				// The prompt choices come from the controller's cache. The current value is
				// matched by reference, so a PromptType not in that list leaves the cell empty.
				foreach (var promptType in Controller.Cache.ProcedurePromptTypes) {
					promptTypeCell.Items.Add(promptType);
					if (ReferenceEquals(promptType, p.PromptType)) {
						promptTypeCell.Value = promptType;
					}
				}
				// The combo shows each prompt type's Name property.
				promptTypeCell.DisplayMember = "Name";
				
				// Cells are added in the grid's column order: name, type, default, nullable,
				// prompt.
				var newRow = new DataGridViewRow();
				newRow.Cells.Add(nameCell);
				newRow.Cells.Add(typeCell);
				newRow.Cells.Add(defaultValueCell);
				newRow.Cells.Add(nullableCell);
				newRow.Cells.Add(promptTypeCell);

				newRow.Tag = p;
				newRow.Selected = selectedParams.Contains(p);

				this.paramsGrid.Rows.Add(newRow);
			}

			// Select first row by default.
			if (paramsGrid.SelectedRows.Count == 0 && paramsGrid.Rows.Count > 0)
				paramsGrid.Rows[0].Selected = true;

			this.paramsGrid.ResumeLayout();
		}

		private void JoinColumns_ItemsChanged(object sender, EventArgs e) {
			UpdateJoinGrid();
		}

		private void JoinColumns_ItemChanged(object sender, EventArgs e) {
			UpdateJoinGrid();
		}

		private void ResultColumns_ItemsChanged(object sender, EventArgs e) {
			UpdateResultsGrid();
		}

		/// <summary>
		/// Same rebuild-and-restore-selection pattern as UpdateParamsGrid, with plain values for
		/// name, type and path.
		/// </summary>
		private void UpdateJoinGrid() {
			this.joinColumnsGrid.SuspendLayout();

			Set<MutableProcedureJoinColumn> selectedResults = new Set<MutableProcedureJoinColumn>();
			foreach (DataGridViewRow row in this.joinColumnsGrid.SelectedRows) {
				selectedResults.Add((MutableProcedureJoinColumn) row.Tag);
			}

			this.joinColumnsGrid.Rows.Clear();
			foreach (var column in this.Procedure.JoinColumns) {
				this.joinColumnsGrid.Rows.Add(column.SourceName, column.DataType, column.Path);
				// Rows.Add appends, so the new row is always the last one and gets its column as
				// Tag.
				this.joinColumnsGrid.Rows[this.joinColumnsGrid.Rows.Count -1].Tag = column;
				this.joinColumnsGrid.Rows[this.joinColumnsGrid.Rows.Count - 1].Selected = selectedResults.Contains(column);
			}

			// Select first row by default.
			if (joinColumnsGrid.SelectedRows.Count == 0 && joinColumnsGrid.Rows.Count > 0)
				joinColumnsGrid.Rows[0].Selected = true;

			this.joinColumnsGrid.ResumeLayout();
		}

		/// <summary>
		/// Rebuilds the result rows in collection order; the type cell offers every
		/// ColumnElementDataType and preselects the column's type.
		/// </summary>
		private void UpdateResultsGrid() {
			this.resultColumnsGrid.SuspendLayout();

			Set<MutableProcedureResultColumn> selectedResults = new Set<MutableProcedureResultColumn>();
			foreach (DataGridViewRow row in this.resultColumnsGrid.SelectedRows) {
				selectedResults.Add((MutableProcedureResultColumn) row.Tag);
			}

			this.resultColumnsGrid.Rows.Clear();
			foreach (var column in this.Procedure.ResultColumns) {

				DataGridViewTextBoxCell originalCell = new DataGridViewTextBoxCell();
				originalCell.Value = column.SourceName;

				DataGridViewTextBoxCell displayCell = new DataGridViewTextBoxCell();
				displayCell.Value = column.DisplayName;

				DataGridViewComboBoxCell typeCell = new DataGridViewComboBoxCell();
				// Each row gets its own item objects; selection works through
				// DataTypeComboboxItem's value equality.
				foreach (ColumnElementDataType dt in Enum.GetValues(typeof(ColumnElementDataType))) {
					DataTypeComboboxItem item = new DataTypeComboboxItem(dt);
					typeCell.Items.Add(item);
					if (dt == column.DataType) {
						typeCell.Value = item;
					}
				}
				typeCell.DisplayMember = "DisplayName";

				DataGridViewRow row = new DataGridViewRow();
				row.Cells.AddRange(originalCell, displayCell, typeCell);
				row.Tag                = column;
				this.resultColumnsGrid.Rows.Add(row);
				// Selection is applied after the row is added to the grid.
				row.Selected = selectedResults.Contains(column);
			}

			// Select first row by default.
			if (resultColumnsGrid.SelectedRows.Count == 0 && resultColumnsGrid.Rows.Count > 0)
				resultColumnsGrid.Rows[0].Selected = true;

			this.resultColumnsGrid.ResumeLayout();
		}

		/// <summary>
		/// Builds the child controls without a controller or element.
		/// </summary>
		private ProcedurePanelControl() {
			InitializeComponent();
		}

		/// <inheritdoc />
		protected override void InitializeControlCore() {
			InitializeComponent();

			// Rows are built by hand, so the grids must not create columns of their own from data.
			paramsGrid.AutoGenerateColumns = false;
			joinColumnsGrid.AutoGenerateColumns = false;

			joinColumnsGrid.SelectionChanged += joinColumnsGrid_SelectionChanged;
			typeCombo.SelectedIndexChanged += typeCombo_SelectedIndexChanged;
			// One item per ProcedureType value. Procedure_ProcedureTypeChanged later selects one
			// of them by value equality.
			foreach (ProcedureType type in Enum.GetValues(typeof(ProcedureType))) {
				typeCombo.Items.Add(new ProcedureTypeComboBoxItem(type));
			}
			typeCombo.ValueMember = "Value"; // Name of property to update when selected
			joinExpressionControl.FreehandExpressionChanged += joinExpressionControl_FreehandExpressionChanged;
			joinExpressionControl.JoinConditionTypeChanged += joinExpressionControl_JoinConditionTypeChanged;

			// Sets the remove button's state before any selection event has fired.
			UpdateJoinColumnGridsSelectionDependentEnablings();
			joinColumnsGrid.SelectionChanged += joinColumnsGrid_SelectionChanged;
			includeAdditionalColumnsCheckBox.CheckedChanged += includeAdditionalColumnsCheckBox_CheckedChanged;
		}

		/// <inheritdoc />
		protected override IList<Control> ErrorDisabledControls {
			// Returns a new array on each call; it lists the controls tied to the error state.
			get {
				return new Control[] { saveAsButton, saveButton };
			}
		}

		/// <inheritdoc />
		protected override IList<Control> DirtyDisabledControls {
			// Only the save button is listed as depending on the dirty state, unlike the error
			// list, which also has save-as.
			get {
				return new Control[] { saveButton };
			}
		}

		private void UpdateJoinColumnGridsSelectionDependentEnablings() {
			// Removal needs at least one selected join row.
			removeJoinColumnButton.Enabled = joinColumnsGrid.SelectedRows.Count > 0;
		}

		private void joinColumnsGrid_SelectionChanged(object sender, EventArgs e) {
			UpdateJoinColumnGridsSelectionDependentEnablings();
		}

		private void UpdateSelectedNodeChangedDependentEnabling() {
			// Exactly one node must be selected and it must be a CachedDataSourceProcedure;
			// selectProcButton_Click casts SelectedNodes[0] on that basis.
			selectProcButton.Enabled = Controller.SelectedNodes.Count == 1 && (Controller.SelectedNodes[0] is CachedDataSourceProcedure);
		}

		private bool IsAcceptableJoinColumn(CachedDataSourceColumn column) {
			// A column is acceptable only if its path is not already a key in JoinColumns. Both
			// the "from elements tree" menu entry and the added columns use this test.
			return !Procedure.JoinColumns.ContainsKey(column.Path);
		}

		private CachedProcedureElement Procedure {
			// The base class's Node, cast to the element type this panel edits.
			get { return (CachedProcedureElement)Node; }
		}

		private void Procedure_IncludeAllResultColumnsChanged() {
			Procedure_IncludeAllResultColumnsChanged(this, EventArgs.Empty);
		}

		private void Procedure_IncludeAllResultColumnsChanged(object sender, EventArgs e) {
			// Setting Checked raises the check box's CheckedChanged, which writes the same value
			// back to the element.
			includeAdditionalColumnsCheckBox.Checked = Procedure.IncludeAllResultColumns;
			UpdateResultEnabling();
		}

		private void UpdateResultEnabling() {
			// When all result columns are included, the explicit list and its add and delete
			// buttons are disabled.
			resultColumnsGrid.Enabled = !Procedure.IncludeAllResultColumns;
			addResultButton.Enabled = !Procedure.IncludeAllResultColumns;
			deleteResultButton.Enabled = !Procedure.IncludeAllResultColumns;
		}

		private void includeAdditionalColumnsCheckBox_CheckedChanged(object sender, EventArgs e) {
			Procedure.IncludeAllResultColumns = includeAdditionalColumnsCheckBox.Checked;
		}

		private void Procedure_IsDirtyChanged(object sender, EventArgs e) {
			UpdateIsDirtyDependentEnablings();
		}

		private void UpdateIsDirtyDependentEnablings() {
			// Running needs an element that is saved and not new, so it is disabled while there
			// are unsaved edits.
			runButton.Enabled = !Procedure.IsDirty && !Procedure.IsNew;
		}

		private void joinExpressionControl_JoinConditionTypeChanged(object sender, EventArgs e) {
			// Each of these four handlers copies one value across: control to element or element
			// to control.
			Procedure.JoinType = joinExpressionControl.JoinConditionType;
		}

		private void Procedure_JoinTypeChanged(object sender, EventArgs e) {
			joinExpressionControl.JoinConditionType = Procedure.JoinType;
		}

		private void joinExpressionControl_FreehandExpressionChanged(object sender, EventArgs e) {
			Procedure.FreehandExpression = joinExpressionControl.FreehandExpression;
		}

		private void Procedure_FreehandExpressionChanged(object sender, EventArgs e) {
			joinExpressionControl.FreehandExpression = Procedure.FreehandExpression;
		}

		private void typeCombo_SelectedIndexChanged(object sender, EventArgs e) {
			// typeCombo is a DropDownList, so the selected entry is one of the
			// ProcedureTypeComboBoxItem objects added in InitializeControlCore.
			Procedure.ProcedureType = ((ProcedureTypeComboBoxItem) typeCombo.SelectedItem).Value;
		}

		private void Procedure_ProcedureTypeChanged() {
			Procedure_ProcedureTypeChanged(this, EventArgs.Empty);
		}

		private void Procedure_ProcedureTypeChanged(object sender, EventArgs e) {
			// A fresh item is enough: it is equal by value to the matching entry in Items, so that
			// entry is selected. This may raise SelectedIndexChanged, which writes the same type
			// back.
			typeCombo.SelectedItem = new ProcedureTypeComboBoxItem(Procedure.ProcedureType);
			UpdateExpandersEnabled();
		}

		private void expandExpanders() {
			if (Procedure != null) {
				// Opens each section only if it has content, for example the parameters section
				// when ProcedureParameters.Count > 0.
				if (!string.IsNullOrEmpty(Procedure.Description))
					descriptionExpander.Expanded = true;

				if (Procedure.ProcedureParameters.Count > 0)
					paramsExpander.Expanded = true;

				if (Procedure.ResultColumns.Count > 0)
					resultColsExpander.Expanded = true;

				if (Procedure.JoinColumns.Count > 0)
					joinsExpander.Expanded = true;
			}
		}

		/// <summary>
		/// Moves the PathChanged hook from the replaced procedure to the new one, then refreshes
		/// the path display and the section states.
		/// </summary>
		private void Procedure_CachedDataSourceProcedureChanged(object sender, CachedItemChangedEventArgs e) {
			if (e.OldValue != null) {
				e.OldValue.PathChanged -= Procedure_PathChanged;
			}

			if (Procedure.CachedDataSourceProcedure.Value != null) {
				Procedure.CachedDataSourceProcedure.Value.PathChanged += Procedure_PathChanged;
			}
			UpdatePathToolTip();
			UpdateExpandersEnabled();
		}

		private void UpdatePathToolTip() {
			if (Procedure.CachedDataSourceProcedure.Value != null) {
				// The full path goes into both the tooltip and the read-only text box.
				generalToolTip.SetToolTip(selectedProcTextBox, Procedure.CachedDataSourceProcedure.Value.Path);
				selectedProcTextBox.Text = Procedure.CachedDataSourceProcedure.Value.Path;
			} else {
				generalToolTip.SetToolTip(selectedProcTextBox, string.Empty);
				// With no procedure, the tooltip is cleared and the box shows a resource message
				// instead of a path.
				selectedProcTextBox.Text = Resources.IsNoSelectedProcedure;
			}
		}

		private void UpdateExpandersEnabled() {
			// Joins and result columns are editable only for a Query type that has a source
			// procedure.
			if (Procedure.CachedDataSourceProcedure.Value != null && Procedure.ProcedureType == ProcedureType.Query) {
				joinsExpander.Disabled = false;
				resultColsExpander.Disabled = false;
				joinsExpander.ControlToExpand.Enabled = true;
				resultColsExpander.ControlToExpand.Enabled = true;
				joinsExpander.ToolTip = "";
				resultColsExpander.ToolTip = "";
			}
			else {
				// Otherwise both sections are disabled and collapsed, and their tooltips explain
				// the rule.
				joinsExpander.Disabled = true;
				resultColsExpander.Disabled = true;
				joinsExpander.ControlToExpand.Enabled = false;
				resultColsExpander.ControlToExpand.Enabled = false;
				joinsExpander.Expanded = false;
				resultColsExpander.Expanded = false;
				// The tooltip is built from the Query type's display name, the type label's text
				// and the section heading.
				string procedureTypeJoinableSelect = ResourceMapperService.GetDisplayName(ProcedureType.Query);
				joinsExpander.ToolTip = Localization.Format(Resources.IsToolTipProctypeAndJoinRule, procedureTypeJoinableSelect, procedureTypeLabel.Text, joinsExpander.Text);
				resultColsExpander.ToolTip = Localization.Format(Resources.IsToolTipProctypeAndJoinRule, procedureTypeJoinableSelect, procedureTypeLabel.Text, resultColsExpander.Text);
			}
		}

		private void selectProcButton_Click(object sender, EventArgs e) {
			// The assignment runs inside the controller's NotifyWork scope, which is disposed at
			// the end of the block.
			using (Controller.NotifyWork()) {
				// The cast relies on the enabling rule in
				// UpdateSelectedNodeChangedDependentEnabling.
				Procedure.CachedDataSourceProcedure.Value = (CachedDataSourceProcedure) Controller.SelectedNodes[0];
				selectedProcTextBox.Focus();
				selectProcButton.Focus();
			}
		}

		private void saveButton_Click(object sender, EventArgs e) {
			Save();
		}

		private void saveAsButton_Click(object sender, EventArgs e) {
			SaveAs();
		}

		/// <summary>
		/// Returns true only for a set and valid procedure. Each path sets the error text: the
		/// procedure's message, empty to clear, or a "not selected" message.
		/// </summary>
		private bool ValidateSourceProcedure() {
			if (Procedure.CachedDataSourceProcedure.Value != null) {
				if (!Procedure.CachedDataSourceProcedure.Value.IsValidProcedure) {
					SetError(selectedProcTextBox, Procedure.CachedDataSourceProcedure.Value.ErrorMessage);
					return false;
				}
				SetError(selectedProcTextBox, "");
				return true;
			}

			SetError(selectedProcTextBox, Localization.Format(Resources.IsErrorProviderProcNotSelected));
			return false;
		}

		private void runButton_Click(object sender, EventArgs e) {
			Controller.RunProcedure(Procedure);
		}

		private void selectedProcTextBox_TextChanged(object sender, EventArgs e) {
			// The text box is read-only, so this runs when UpdatePathToolTip changes the shown
			// path.
			ValidateSourceProcedure();
		}

		private void descriptionTextBox_TextChanged(object sender, EventArgs e) {
			// Writes through Node; Procedure_DescriptionChanged skips the echo back because the
			// text already matches.
			Node.Description = descriptionTextBox.Text;
		}

		private void paramsGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e) {
			// The grid reuses its editing control, so the handler is removed before it is added to
			// keep a single subscription.
			if (paramsGrid.CurrentCell.ColumnIndex == paramPromptColumn.Index) {
				ComboBox comboBox = (ComboBox) paramsGrid.EditingControl;
				// Remove an existing event-handler, if present, to avoid 
				// adding multiple handlers when the editing control is reused.
				comboBox.DropDownClosed -= paramPromptType_DropDownClosed;

				// Add the event handler. 
				comboBox.DropDownClosed += paramPromptType_DropDownClosed;
			}
		}

		private void paramPromptType_DropDownClosed(object sender, EventArgs e) {
			// The row index maps to the parameter index because UpdateParamsGrid builds rows in
			// collection order.
			Procedure.ProcedureParameters[paramsGrid.CurrentCell.RowIndex].PromptType = (ProcedurePromptType) ((ComboBox)paramsGrid.EditingControl).SelectedItem;
		}

		/// <summary>
		/// A combo entry for a ProcedureType: ToString gives the resource display name, and
		/// equality and hash use only the type.
		/// </summary>
		private sealed class ProcedureTypeComboBoxItem : IEquatable<ProcedureTypeComboBoxItem> {
			private ProcedureType type;

			public ProcedureTypeComboBoxItem(ProcedureType type) {
				this.type = type;
			}

			public override string ToString() {
				return ResourceMapperService.GetDisplayName(type);
			}

			public ProcedureType Value {
				get { return type; }
			}

			public bool Equals(ProcedureTypeComboBoxItem other) {
				return other != null && type == other.type;
			}

			public override bool Equals(object obj) {
				return Equals(obj as ProcedureTypeComboBoxItem);
			}

			public override int GetHashCode() {
				return type.GetHashCode();
			}
		}

		#region paramsGrid
		private void paramsGrid_CellClick(object sender, DataGridViewCellEventArgs e) {
			// A row index of -1 is the header row and is ignored.
			if (e.RowIndex < 0)
				return;

			// A click in the nullable column flips the model value;
			// ProcedureParameters_ItemChanged then updates the check box.
			if (e.ColumnIndex == paramNullableColumn.Index) {
				var param = Procedure.ProcedureParameters[e.RowIndex];
				param.Nullable = !param.Nullable;
			}
		}
		#endregion paramsGrid
		#region resultColumnsGrid
		private void resultColumnsGrid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e) {
			// Same reuse-safe handler swap as for the prompt column, here for the data type combo.
			if (resultColumnsGrid.CurrentCell.ColumnIndex == resultsDataTypeColumn.Index) {
				ComboBox comboBox = (ComboBox) resultColumnsGrid.EditingControl;
				// Remove an existing event-handler, if present, to avoid 
				// adding multiple handlers when the editing control is reused.
				comboBox.DropDownClosed -= resultsDataType_DropDownClosed;

				// Add the event handler. 
				comboBox.DropDownClosed += resultsDataType_DropDownClosed;
			}
		}

		private void resultsDataType_DropDownClosed(object sender, EventArgs e) {
			// The new type goes to the result column at the same index as the current grid row.
			Procedure.ResultColumns[resultColumnsGrid.CurrentCell.RowIndex].DataType = ((DataTypeComboboxItem)((ComboBox)resultColumnsGrid.EditingControl).SelectedItem).Value;
		}

		/// <summary>
		/// A combo entry for a ColumnElementDataType. Equality by value lets a newly created item
		/// match one already in a cell's Items.
		/// </summary>
		private sealed class DataTypeComboboxItem : IEquatable<DataTypeComboboxItem> {

			private readonly ColumnElementDataType dt;


			public DataTypeComboboxItem(ColumnElementDataType dt) {
				this.dt = dt;
			}

			/// <summary>
			/// This is the DisplayMember used by the result type cells: the enum name.
			/// </summary>
			public String DisplayName => this.dt.ToString();

			public ColumnElementDataType Value { get { return this.dt; } }

			//All these to be able to retain the selection between modifications to the list
			public override bool Equals(Object obj) => this.Equals(obj as DataTypeComboboxItem);

			public override int GetHashCode() => this.dt.GetHashCode();


			public bool Equals(DataTypeComboboxItem other) { return other != null && this.dt == other.dt; }

		}
		#endregion

		private void deleteResultButton_Click(object sender, EventArgs e) {
			// Selected columns are collected first and then removed in one RemoveAll call; the
			// collection's ItemsChanged then rebuilds the grid.
			Set<MutableProcedureResultColumn> removed = new Set<MutableProcedureResultColumn>();
			foreach (DataGridViewRow row in this.resultColumnsGrid.SelectedRows) {
				removed.Add((MutableProcedureResultColumn) row.Tag);
			}

			Procedure.ResultColumns.RemoveAll(c => removed.Contains(c));
		}

		private void addResultButton_Click(object sender, EventArgs e) {
			// Opens the menu just below the button: x is 0 and y is the button's height.
			addResultColumnContextMenuStrip.Show(addResultButton, 0, addResultButton.Size.Height);
			addResultColumnContextMenuStrip.Focus();
		}

		private void resultColumnsGrid_SelectionChanged(object sender, EventArgs e) {
			// This runs only for the result grid; UpdateResultEnabling also sets the same button
			// from the include-all flag.
			deleteResultButton.Enabled = resultColumnsGrid.SelectedRows.Count > 0;
		}

		private void removeJoinColumnButton_Click(object sender, EventArgs e) {
			// Same collect-then-RemoveAll pattern as deleteResultButton_Click, applied to join
			// columns.
			Set<MutableProcedureJoinColumn> removed = new Set<MutableProcedureJoinColumn>();
			foreach (DataGridViewRow row in this.joinColumnsGrid.SelectedRows) {
				removed.Add((MutableProcedureJoinColumn)row.Tag);
			}

			Procedure.JoinColumns.RemoveAll(c => removed.Contains(c));
		}

		private void fromElementsTreeMenuItem_Click(object sender, EventArgs e) {
			// Only selected tree columns whose path is not yet a join column are taken; they are
			// added in one AddRange call.
			List<MutableProcedureJoinColumn> addedColumns = new List<MutableProcedureJoinColumn>();
			foreach (var column in Controller.GetSelectedColumns(IsAcceptableJoinColumn)) {
				addedColumns.Add(MutableProcedureJoinColumn.Create(column));
			}

			Procedure.JoinColumns.AddRange(addedColumns);
		}

		private void newJoinColumnMenuItem_Click(object sender, EventArgs e) {
			// A join column defined from scratch goes through the same dialog as a result column;
			// a cancelled dialog adds nothing.
			MutableProcedureResultColumn t = DefineResultColumn();
			if (t != null) {
				Procedure.JoinColumns.Add(MutableProcedureJoinColumn.Create(t));
			}
		}

		private MutableProcedureResultColumn DefineResultColumn() {
			// The dialog is given the source names already used by result and join columns.
			Set<string> existingNames = new Set<string>();
			foreach (var resultColumn in Procedure.ResultColumns) {
				existingNames.Add(resultColumn.SourceName);
			}
			foreach (var joincolumn in Procedure.JoinColumns) {
				existingNames.Add(joincolumn.SourceName);
			}

			ProcedureResultColumnDialog prcd = new ProcedureResultColumnDialog(existingNames);
			if (prcd.ShowDialog(MainForm.Current) == DialogResult.OK) {
				// Expects a source procedure to be set. The buttons that reach here sit in
				// sections that UpdateExpandersEnabled enables only when one is set.
				return new MutableProcedureResultColumn(prcd.ResultColumn, Procedure.CachedDataSourceProcedure.Value.Build(), Controller.Cache);
			}
			return null;
		}

		private void addJoinColcontextMenuStrip_Opening(object sender, CancelEventArgs e) {
			// The menu is rebuilt each time it opens: the fixed entries, then a separator, then
			// result columns whose path is not yet a join column.
			addJoinColcontextMenuStrip.SuspendLayout();
			addJoinColcontextMenuStrip.Items.Clear();
			addJoinColcontextMenuStrip.Items.Add(fromElementsTreeMenuItem);
			// The tree entry is enabled only if at least one acceptable column is selected in the
			// tree.
			fromElementsTreeMenuItem.Enabled = Controller.IsAtLeastOneColumnSelected(this.IsAcceptableJoinColumn);
			addJoinColcontextMenuStrip.Items.Add(newJoinColumnMenuItem);
			addJoinColcontextMenuStrip.Items.Add(toolStripSeparator1);
			foreach (MutableProcedureResultColumn rc in Procedure.ResultColumns) {
				if (!this.Procedure.JoinColumns.ContainsKey(rc.Path)) {
					var item = new ToolStripMenuItem(rc.SourceName, rc.Icon, addJoinColumnResultColumnClicked);
					item.Tag = rc;
					addJoinColcontextMenuStrip.Items.Add(item);
				}
			}
			// The separator is tidied by the shared utility, for example when no result column
			// entries follow it.
			ContextMenuUtilities.CleanupSeparators(addJoinColcontextMenuStrip);
			addJoinColcontextMenuStrip.ResumeLayout();
		}

		private void addJoinColumnResultColumnClicked(object sender, EventArgs args) {
			// The menu item's Tag holds the result column that becomes the new join column.
			var column = (MutableProcedureResultColumn)((ToolStripMenuItem)sender).Tag;
			Procedure.JoinColumns.Add(MutableProcedureJoinColumn.Create(column));
		}

		private void addJoinColumnButton_Click(object sender, EventArgs e) {
			addJoinColcontextMenuStrip.Show(addJoinColumnButton, 0, addJoinColumnButton.Size.Height);
			addJoinColcontextMenuStrip.Focus();
		}

		private void paramsGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
			// Runs after paramsGrid_CellParsing, so the cell already holds the value returned by
			// VerifyParameterValue.
			if (paramsGrid.CurrentCell.ColumnIndex == paramDefaultValueColumn.Index) {
				var parameter = (ProcedureParameterElement) paramsGrid.Rows[e.RowIndex].Tag;
				parameter.DefaultValue = (string) paramsGrid[e.ColumnIndex, e.RowIndex].Value;
			}
		}

		private void resultColumnsGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
			// Copies an edited display name into the column's model object, found through the
			// row's Tag.
			if (resultColumnsGrid.CurrentCell.ColumnIndex == resultsDisplayNameColumn.Index) {
				var resultCol = (MutableProcedureResultColumn)resultColumnsGrid.Rows[e.RowIndex].Tag;
				resultCol.DisplayName = (string)resultColumnsGrid[e.ColumnIndex, e.RowIndex].Value;
			}
		}

		private void resultColumnsGrid_CellParsing(object sender, DataGridViewCellParsingEventArgs e) {
			// An empty display name is not accepted; the cell falls back to the column's current
			// DisplayName.
			if (e.ColumnIndex == resultsDisplayNameColumn.Index && string.IsNullOrEmpty((string) e.Value)) {
				MutableProcedureResultColumn resultCol = (MutableProcedureResultColumn)resultColumnsGrid.Rows[e.RowIndex].Tag;
				e.Value = resultCol.DisplayName;
				e.ParsingApplied = true;
			}
		}

		private void paramsGrid_CellParsing(object sender, DataGridViewCellParsingEventArgs e) {
			// The typed text and the current default are passed to VerifyParameterValue, and its
			// result becomes the cell value.
			if (e.ColumnIndex == paramDefaultValueColumn.Index) {
				var param = (ProcedureParameterElement)paramsGrid.Rows[e.RowIndex].Tag;
				e.Value = param.VerifyParameterValue((string) e.Value, param.DefaultValue);
				e.ParsingApplied = true;
			}
		}

		private void addResultColumnContextMenuStrip_Opening(object sender, CancelEventArgs e) {
			// Offers, beside "new", the result columns that join columns resolve to but that are
			// not yet in ResultColumns.
			addResultColumnContextMenuStrip.SuspendLayout();
			addResultColumnContextMenuStrip.Items.Clear();
			addResultColumnContextMenuStrip.Items.Add(newResultColumnMenuItem);
			addResultColumnContextMenuStrip.Items.Add(toolStripSeparator1);

			// Build up a set of all the included columns.
			Set<MutableProcedureResultColumn> includedInBase = new Set<MutableProcedureResultColumn>();
			foreach (MutableProcedureResultColumn rc in Procedure.ResultColumns) {
				includedInBase.Add(rc);
			}
			foreach (MutableProcedureJoinColumn jc in Procedure.JoinColumns) {
				MutableProcedureResultColumn resultColumn = null;
				// Join columns with no result column, or whose result column is already included,
				// add no entry.
				if (jc.TryGetResultColumn(out resultColumn) && !includedInBase.Contains(resultColumn)) {
					ToolStripMenuItem item = new ToolStripMenuItem(resultColumn.SourceName, resultColumn.Icon, addResultColumnClicked);
					item.Tag = resultColumn;
					addResultColumnContextMenuStrip.Items.Add(item);
				}
			}

			ContextMenuUtilities.CleanupSeparators(addResultColumnContextMenuStrip);
			addResultColumnContextMenuStrip.ResumeLayout();
		}

		private void addResultColumnClicked(Object sender, EventArgs args) {
			// The Tag holds the existing result column object, which is added as is.
			MutableProcedureResultColumn newResultColumn = (MutableProcedureResultColumn) ((ToolStripMenuItem)sender).Tag;
			Procedure.ResultColumns.Add(newResultColumn);
		}

		private void newResultColumnMenuItem_Click(object sender, EventArgs e) {
			// A null result means the dialog was cancelled, so nothing is added.
			MutableProcedureResultColumn newResultColumn = DefineResultColumn();
			if (newResultColumn != null) {
				Procedure.ResultColumns.Add(newResultColumn);
			}
		}
		#region Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Releases the components container before the base class disposes.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProcedurePanelControl));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle24 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle25 = new System.Windows.Forms.DataGridViewCellStyle();
			this.procedureTypeLabel = new System.Windows.Forms.Label();
			this.typeCombo = new System.Windows.Forms.ComboBox();
			this.contentPanel = new System.Windows.Forms.Panel();
			this.expandPanel = new System.Windows.Forms.TableLayoutPanel();
			this.paramsPanel = new System.Windows.Forms.Panel();
			this.paramsGrid = new System.Windows.Forms.DataGridView();
			this.paramNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.paramDataTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.paramDefaultValueColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.paramNullableColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.paramPromptColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.paramsExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.joinsPanel = new System.Windows.Forms.Panel();
			this.removeJoinColumnButton = new System.Windows.Forms.Button();
			this.joinExpressionControl = new Elteno.Dxp.Forms.Data.InformationDesigner.JoinExpressionControl();
			this.addJoinColumnButton = new System.Windows.Forms.Button();
			this.joinColumnsGrid = new System.Windows.Forms.DataGridView();
			this.joinNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.joinTypeColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.joinPathColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.joinColumnsLabel = new System.Windows.Forms.Label();
			this.joinsExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.descriptionExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.descriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.resultColsExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.resultColumnsPanel = new System.Windows.Forms.Panel();
			this.deleteResultButton = new System.Windows.Forms.Button();
			this.addResultButton = new System.Windows.Forms.Button();
			this.includeAdditionalColumnsCheckBox = new System.Windows.Forms.CheckBox();
			this.resultColumnsGrid = new System.Windows.Forms.DataGridView();
			this.resultsOriginalNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.resultsDisplayNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.resultsDataTypeColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.selectedProcTextBox = new System.Windows.Forms.TextBox();
			this.selectProcButton = new System.Windows.Forms.Button();
			this.actionsPanel = new System.Windows.Forms.FlowLayoutPanel();
			this.runButton = new System.Windows.Forms.Button();
			this.saveButton = new System.Windows.Forms.Button();
			this.saveAsButton = new System.Windows.Forms.Button();
			this.generalToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.addJoinColcontextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.fromElementsTreeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newJoinColumnMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.addResultColumnContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.newResultColumnMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).BeginInit();
			this.contentPanel.SuspendLayout();
			this.expandPanel.SuspendLayout();
			this.paramsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.paramsGrid)).BeginInit();
			this.joinsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.joinColumnsGrid)).BeginInit();
			this.resultColumnsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.resultColumnsGrid)).BeginInit();
			this.actionsPanel.SuspendLayout();
			this.addJoinColcontextMenuStrip.SuspendLayout();
			this.addResultColumnContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// procedureTypeLabel
			// 
			resources.ApplyResources(this.procedureTypeLabel, "procedureTypeLabel");
			this.procedureTypeLabel.Name = "procedureTypeLabel";
			// 
			// typeCombo
			// 
			this.typeCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.typeCombo, "typeCombo");
			this.typeCombo.Name = "typeCombo";
			// 
			// contentPanel
			// 
			resources.ApplyResources(this.contentPanel, "contentPanel");
			this.contentPanel.Controls.Add(this.expandPanel);
			this.contentPanel.Controls.Add(this.selectedProcTextBox);
			this.contentPanel.Controls.Add(this.selectProcButton);
			this.contentPanel.Controls.Add(this.procedureTypeLabel);
			this.contentPanel.Controls.Add(this.typeCombo);
			this.contentPanel.Name = "contentPanel";
			// 
			// expandPanel
			// 
			resources.ApplyResources(this.expandPanel, "expandPanel");
			this.expandPanel.Controls.Add(this.paramsPanel, 0, 3);
			this.expandPanel.Controls.Add(this.paramsExpander, 0, 2);
			this.expandPanel.Controls.Add(this.joinsPanel, 0, 7);
			this.expandPanel.Controls.Add(this.joinsExpander, 0, 6);
			this.expandPanel.Controls.Add(this.descriptionExpander, 0, 0);
			this.expandPanel.Controls.Add(this.descriptionTextBox, 0, 1);
			this.expandPanel.Controls.Add(this.resultColsExpander, 0, 4);
			this.expandPanel.Controls.Add(this.resultColumnsPanel, 0, 5);
			this.expandPanel.Name = "expandPanel";
			this.expandPanel.TabStop = true;
			// 
			// paramsPanel
			// 
			resources.ApplyResources(this.paramsPanel, "paramsPanel");
			this.paramsPanel.Controls.Add(this.paramsGrid);
			this.paramsPanel.Name = "paramsPanel";
			this.paramsPanel.TabStop = true;
			// 
			// paramsGrid
			// 
			this.paramsGrid.AllowUserToAddRows = false;
			this.paramsGrid.AllowUserToDeleteRows = false;
			this.paramsGrid.AllowUserToOrderColumns = true;
			this.paramsGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.paramsGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.paramsGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			dataGridViewCellStyle24.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle24.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.paramsGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle24;
			this.paramsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.paramsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.paramNameColumn,
            this.paramDataTypeColumn,
            this.paramDefaultValueColumn,
            this.paramNullableColumn,
            this.paramPromptColumn});
			resources.ApplyResources(this.paramsGrid, "paramsGrid");
			this.paramsGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
			this.paramsGrid.Name = "paramsGrid";
			this.paramsGrid.RowHeadersVisible = false;
			this.paramsGrid.RowTemplate.Height = 20;
			this.paramsGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.paramsGrid.StandardTab = true;
			this.paramsGrid.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.paramsGrid_CellParsing);
			this.paramsGrid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.paramsGrid_CellEndEdit);
			this.paramsGrid.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.paramsGrid_CellClick);
			this.paramsGrid.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.paramsGrid_EditingControlShowing);
			// 
			// paramNameColumn
			// 
			this.paramNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.paramNameColumn.DataPropertyName = "Name";
			this.paramNameColumn.FillWeight = 50F;
			resources.ApplyResources(this.paramNameColumn, "paramNameColumn");
			this.paramNameColumn.Name = "paramNameColumn";
			this.paramNameColumn.ReadOnly = true;
			this.paramNameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// paramDataTypeColumn
			// 
			this.paramDataTypeColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.paramDataTypeColumn.DataPropertyName = "DataType";
			resources.ApplyResources(this.paramDataTypeColumn, "paramDataTypeColumn");
			this.paramDataTypeColumn.Name = "paramDataTypeColumn";
			this.paramDataTypeColumn.ReadOnly = true;
			this.paramDataTypeColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.paramDataTypeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// paramDefaultValueColumn
			// 
			this.paramDefaultValueColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.paramDefaultValueColumn.DataPropertyName = "DefaultValue";
			this.paramDefaultValueColumn.FillWeight = 50F;
			resources.ApplyResources(this.paramDefaultValueColumn, "paramDefaultValueColumn");
			this.paramDefaultValueColumn.Name = "paramDefaultValueColumn";
			this.paramDefaultValueColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// paramNullableColumn
			// 
			this.paramNullableColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.paramNullableColumn.DataPropertyName = "Nullable";
			resources.ApplyResources(this.paramNullableColumn, "paramNullableColumn");
			this.paramNullableColumn.Name = "paramNullableColumn";
			// 
			// paramPromptColumn
			// 
			this.paramPromptColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
			this.paramPromptColumn.DataPropertyName = "PromptType";
			resources.ApplyResources(this.paramPromptColumn, "paramPromptColumn");
			this.paramPromptColumn.Name = "paramPromptColumn";
			this.paramPromptColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			// 
			// paramsExpander
			// 
			resources.ApplyResources(this.paramsExpander, "paramsExpander");
			this.paramsExpander.ControlToExpand = this.paramsPanel;
			this.paramsExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.paramsExpander.Name = "paramsExpander";
			this.paramsExpander.Tag = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			this.paramsExpander.ToolTip = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			// 
			// joinsPanel
			// 
			resources.ApplyResources(this.joinsPanel, "joinsPanel");
			this.joinsPanel.Controls.Add(this.removeJoinColumnButton);
			this.joinsPanel.Controls.Add(this.joinExpressionControl);
			this.joinsPanel.Controls.Add(this.addJoinColumnButton);
			this.joinsPanel.Controls.Add(this.joinColumnsGrid);
			this.joinsPanel.Controls.Add(this.joinColumnsLabel);
			this.joinsPanel.Name = "joinsPanel";
			this.joinsPanel.TabStop = true;
			// 
			// removeJoinColumnButton
			// 
			resources.ApplyResources(this.removeJoinColumnButton, "removeJoinColumnButton");
			this.removeJoinColumnButton.Name = "removeJoinColumnButton";
			this.removeJoinColumnButton.UseVisualStyleBackColor = true;
			this.removeJoinColumnButton.Click += new System.EventHandler(this.removeJoinColumnButton_Click);
			// 
			// joinExpressionControl
			// 
			resources.ApplyResources(this.joinExpressionControl, "joinExpressionControl");
			this.joinExpressionControl.FreehandExpression = Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			this.joinExpressionControl.JoinConditionType = Elteno.Dxp.Data.InformationModel.JoinConditionType.InnerJoin;
			this.joinExpressionControl.Name = "joinExpressionControl";
			// 
			// addJoinColumnButton
			// 
			this.addJoinColumnButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
			resources.ApplyResources(this.addJoinColumnButton, "addJoinColumnButton");
			this.addJoinColumnButton.Name = "addJoinColumnButton";
			this.addJoinColumnButton.UseVisualStyleBackColor = true;
			this.addJoinColumnButton.Click += new System.EventHandler(this.addJoinColumnButton_Click);
			// 
			// joinColumnsGrid
			// 
			this.joinColumnsGrid.AllowUserToAddRows = false;
			this.joinColumnsGrid.AllowUserToDeleteRows = false;
			resources.ApplyResources(this.joinColumnsGrid, "joinColumnsGrid");
			this.joinColumnsGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.joinColumnsGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.joinColumnsGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.joinColumnsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.joinColumnsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.joinNameColumn,
            this.joinTypeColumn,
            this.joinPathColumn});
			this.joinColumnsGrid.Name = "joinColumnsGrid";
			this.joinColumnsGrid.ReadOnly = true;
			this.joinColumnsGrid.RowHeadersVisible = false;
			this.joinColumnsGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.joinColumnsGrid.StandardTab = true;
			// 
			// joinNameColumn
			// 
			resources.ApplyResources(this.joinNameColumn, "joinNameColumn");
			this.joinNameColumn.Name = "joinNameColumn";
			this.joinNameColumn.ReadOnly = true;
			this.joinNameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// joinTypeColumn
			// 
			resources.ApplyResources(this.joinTypeColumn, "joinTypeColumn");
			this.joinTypeColumn.Name = "joinTypeColumn";
			this.joinTypeColumn.ReadOnly = true;
			this.joinTypeColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// joinPathColumn
			// 
			this.joinPathColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.joinPathColumn, "joinPathColumn");
			this.joinPathColumn.Name = "joinPathColumn";
			this.joinPathColumn.ReadOnly = true;
			this.joinPathColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// joinColumnsLabel
			// 
			resources.ApplyResources(this.joinColumnsLabel, "joinColumnsLabel");
			this.joinColumnsLabel.Name = "joinColumnsLabel";
			// 
			// joinsExpander
			// 
			resources.ApplyResources(this.joinsExpander, "joinsExpander");
			this.joinsExpander.ControlToExpand = this.joinsPanel;
			this.joinsExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.joinsExpander.Name = "joinsExpander";
			this.joinsExpander.Tag = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			this.joinsExpander.ToolTip = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			// 
			// descriptionExpander
			// 
			resources.ApplyResources(this.descriptionExpander, "descriptionExpander");
			this.descriptionExpander.ControlToExpand = this.descriptionTextBox;
			this.descriptionExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.descriptionExpander.Name = "descriptionExpander";
			this.descriptionExpander.Tag = "Description";
			this.descriptionExpander.ToolTip = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			// 
			// descriptionTextBox
			// 
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			this.descriptionTextBox.TextChanged += new System.EventHandler(this.descriptionTextBox_TextChanged);
			// 
			// resultColsExpander
			// 
			resources.ApplyResources(this.resultColsExpander, "resultColsExpander");
			this.resultColsExpander.ControlToExpand = this.resultColumnsPanel;
			this.resultColsExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
			this.resultColsExpander.Name = "resultColsExpander";
			this.resultColsExpander.Tag = "Description";
			this.resultColsExpander.ToolTip = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			// 
			// resultColumnsPanel
			// 
			resources.ApplyResources(this.resultColumnsPanel, "resultColumnsPanel");
			this.resultColumnsPanel.Controls.Add(this.deleteResultButton);
			this.resultColumnsPanel.Controls.Add(this.addResultButton);
			this.resultColumnsPanel.Controls.Add(this.includeAdditionalColumnsCheckBox);
			this.resultColumnsPanel.Controls.Add(this.resultColumnsGrid);
			this.resultColumnsPanel.Name = "resultColumnsPanel";
			// 
			// deleteResultButton
			// 
			resources.ApplyResources(this.deleteResultButton, "deleteResultButton");
			this.deleteResultButton.Name = "deleteResultButton";
			this.deleteResultButton.UseVisualStyleBackColor = true;
			this.deleteResultButton.Click += new System.EventHandler(this.deleteResultButton_Click);
			// 
			// addResultButton
			// 
			this.addResultButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
			resources.ApplyResources(this.addResultButton, "addResultButton");
			this.addResultButton.Name = "addResultButton";
			this.addResultButton.UseVisualStyleBackColor = true;
			this.addResultButton.Click += new System.EventHandler(this.addResultButton_Click);
			// 
			// includeAdditionalColumnsCheckBox
			// 
			resources.ApplyResources(this.includeAdditionalColumnsCheckBox, "includeAdditionalColumnsCheckBox");
			this.includeAdditionalColumnsCheckBox.Name = "includeAdditionalColumnsCheckBox";
			this.includeAdditionalColumnsCheckBox.UseVisualStyleBackColor = true;
			// 
			// resultColumnsGrid
			// 
			this.resultColumnsGrid.AllowUserToAddRows = false;
			this.resultColumnsGrid.AllowUserToDeleteRows = false;
			this.resultColumnsGrid.AllowUserToResizeRows = false;
			resources.ApplyResources(this.resultColumnsGrid, "resultColumnsGrid");
			this.resultColumnsGrid.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
			this.resultColumnsGrid.BackgroundColor = System.Drawing.SystemColors.Window;
			this.resultColumnsGrid.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.resultColumnsGrid.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			dataGridViewCellStyle25.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			dataGridViewCellStyle25.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
			this.resultColumnsGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle25;
			this.resultColumnsGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.resultColumnsGrid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.resultsOriginalNameColumn,
            this.resultsDisplayNameColumn,
            this.resultsDataTypeColumn});
			this.resultColumnsGrid.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
			this.resultColumnsGrid.Name = "resultColumnsGrid";
			this.resultColumnsGrid.RowHeadersVisible = false;
			this.resultColumnsGrid.RowTemplate.Height = 16;
			this.resultColumnsGrid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.resultColumnsGrid.StandardTab = true;
			this.resultColumnsGrid.CellParsing += new System.Windows.Forms.DataGridViewCellParsingEventHandler(this.resultColumnsGrid_CellParsing);
			this.resultColumnsGrid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.resultColumnsGrid_CellEndEdit);
			this.resultColumnsGrid.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.resultColumnsGrid_EditingControlShowing);
			this.resultColumnsGrid.SelectionChanged += new System.EventHandler(this.resultColumnsGrid_SelectionChanged);
			// 
			// resultsOriginalNameColumn
			// 
			this.resultsOriginalNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.resultsOriginalNameColumn.FillWeight = 50F;
			resources.ApplyResources(this.resultsOriginalNameColumn, "resultsOriginalNameColumn");
			this.resultsOriginalNameColumn.Name = "resultsOriginalNameColumn";
			this.resultsOriginalNameColumn.ReadOnly = true;
			this.resultsOriginalNameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// resultsDisplayNameColumn
			// 
			this.resultsDisplayNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.resultsDisplayNameColumn.FillWeight = 82.08122F;
			resources.ApplyResources(this.resultsDisplayNameColumn, "resultsDisplayNameColumn");
			this.resultsDisplayNameColumn.Name = "resultsDisplayNameColumn";
			this.resultsDisplayNameColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
			// 
			// resultsDataTypeColumn
			// 
			resources.ApplyResources(this.resultsDataTypeColumn, "resultsDataTypeColumn");
			this.resultsDataTypeColumn.Name = "resultsDataTypeColumn";
			this.resultsDataTypeColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			// 
			// selectedProcTextBox
			// 
			resources.ApplyResources(this.selectedProcTextBox, "selectedProcTextBox");
			this.selectedProcTextBox.Cursor = System.Windows.Forms.Cursors.Default;
			this.selectedProcTextBox.Name = "selectedProcTextBox";
			this.selectedProcTextBox.ReadOnly = true;
			this.selectedProcTextBox.TextChanged += new System.EventHandler(this.selectedProcTextBox_TextChanged);
			// 
			// selectProcButton
			// 
			resources.ApplyResources(this.selectProcButton, "selectProcButton");
			this.selectProcButton.Name = "selectProcButton";
			this.selectProcButton.UseVisualStyleBackColor = true;
			this.selectProcButton.Click += new System.EventHandler(this.selectProcButton_Click);
			// 
			// actionsPanel
			// 
			resources.ApplyResources(this.actionsPanel, "actionsPanel");
			this.actionsPanel.Controls.Add(this.runButton);
			this.actionsPanel.Controls.Add(this.saveButton);
			this.actionsPanel.Controls.Add(this.saveAsButton);
			this.actionsPanel.MinimumSize = new System.Drawing.Size(91, 41);
			this.actionsPanel.Name = "actionsPanel";
			// 
			// runButton
			// 
			resources.ApplyResources(this.runButton, "runButton");
			this.runButton.Name = "runButton";
			this.runButton.UseVisualStyleBackColor = true;
			this.runButton.Click += new System.EventHandler(this.runButton_Click);
			// 
			// saveButton
			// 
			resources.ApplyResources(this.saveButton, "saveButton");
			this.saveButton.Name = "saveButton";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.saveButton_Click);
			// 
			// saveAsButton
			// 
			resources.ApplyResources(this.saveAsButton, "saveAsButton");
			this.saveAsButton.Name = "saveAsButton";
			this.saveAsButton.UseVisualStyleBackColor = true;
			this.saveAsButton.Click += new System.EventHandler(this.saveAsButton_Click);
			// 
			// generalToolTip
			// 
			this.generalToolTip.AutoPopDelay = 5000;
			this.generalToolTip.InitialDelay = 100;
			this.generalToolTip.ReshowDelay = 100;
			// 
			// addJoinColcontextMenuStrip
			// 
			this.addJoinColcontextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fromElementsTreeMenuItem,
            this.newJoinColumnMenuItem,
            this.toolStripSeparator1});
			this.addJoinColcontextMenuStrip.Name = "addJoinColcontextMenuStrip";
			resources.ApplyResources(this.addJoinColcontextMenuStrip, "addJoinColcontextMenuStrip");
			this.addJoinColcontextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.addJoinColcontextMenuStrip_Opening);
			// 
			// fromElementsTreeMenuItem
			// 
			this.fromElementsTreeMenuItem.Name = "fromElementsTreeMenuItem";
			resources.ApplyResources(this.fromElementsTreeMenuItem, "fromElementsTreeMenuItem");
			this.fromElementsTreeMenuItem.Click += new System.EventHandler(this.fromElementsTreeMenuItem_Click);
			// 
			// newJoinColumnMenuItem
			// 
			this.newJoinColumnMenuItem.Name = "newJoinColumnMenuItem";
			resources.ApplyResources(this.newJoinColumnMenuItem, "newJoinColumnMenuItem");
			this.newJoinColumnMenuItem.Click += new System.EventHandler(this.newJoinColumnMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// addResultColumnContextMenuStrip
			// 
			this.addResultColumnContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newResultColumnMenuItem});
			this.addResultColumnContextMenuStrip.Name = "addResultColumnContextMenuStrip";
			resources.ApplyResources(this.addResultColumnContextMenuStrip, "addResultColumnContextMenuStrip");
			this.addResultColumnContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.addResultColumnContextMenuStrip_Opening);
			// 
			// newResultColumnMenuItem
			// 
			this.newResultColumnMenuItem.Name = "newResultColumnMenuItem";
			resources.ApplyResources(this.newResultColumnMenuItem, "newResultColumnMenuItem");
			this.newResultColumnMenuItem.Click += new System.EventHandler(this.newResultColumnMenuItem_Click);
			// 
			// ProcedurePanelControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
			this.Controls.Add(this.contentPanel);
			this.Controls.Add(this.actionsPanel);
			this.Name = "ProcedurePanelControl";
			this.Controls.SetChildIndex(this.actionsPanel, 0);
			this.Controls.SetChildIndex(this.contentPanel, 0);
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).EndInit();
			this.contentPanel.ResumeLayout(false);
			this.contentPanel.PerformLayout();
			this.expandPanel.ResumeLayout(false);
			this.expandPanel.PerformLayout();
			this.paramsPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.paramsGrid)).EndInit();
			this.joinsPanel.ResumeLayout(false);
			this.joinsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.joinColumnsGrid)).EndInit();
			this.resultColumnsPanel.ResumeLayout(false);
			this.resultColumnsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.resultColumnsGrid)).EndInit();
			this.actionsPanel.ResumeLayout(false);
			this.actionsPanel.PerformLayout();
			this.addJoinColcontextMenuStrip.ResumeLayout(false);
			this.addResultColumnContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
