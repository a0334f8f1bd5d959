/*
 * Edits one cached join element in the designer and keeps the panel's controls and the element in
 * step. The controls are two target-table combo boxes, a join-type combo box, a freehand
 * expression box, a grid of join columns, a default-join check box and a description box. Control
 * events write user edits into the element, and the element's change events and collection
 * ItemsChanged events refresh the controls. InitializeControlCore builds the controls and wires
 * their handlers, and InitializeFromNodeCore loads values from the node and subscribes to it.
 * DeregisterNodeEventHandlersCore removes those same subscriptions from a given element.
 * Validation reports problems through SetError on the join-type combo box and the freehand box.
 */
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.InformationDesigner {
	/// <summary>
	/// <para>For internal use only.</para>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class JoinPanelControl : NodeDesignerPanelControlBase {
		#region Constructors
		/// <summary>
		/// Builds the controls at once; the public constructor only hands controller and element to
		/// the base, and the controls are built in InitializeControlCore instead.
		/// </summary>
		private JoinPanelControl() {
			InitializeComponent();
		}

		public JoinPanelControl(DesignerForm controller, CachedJoinElement element)
			: base(controller, element) {
		}
		#endregion

		#region NodeDesignerPanelControlBase members
		protected override void InitializeControlCore() {
			InitializeComponent();

			//
			// Store the text of the expanders.
			//
			descriptionExpander.Tag = descriptionExpander.Text;

			//
			// Hook up event handlers.
			//
			freehandTextBox.TextChanged += new EventHandler(freehandTextBox_TextChanged);
			// Hooked before InitializeCondition sets SelectedIndex, so loading the join type also
			// runs joinTypeComboBox_SelectedIndexChanged, which writes the same type back to the
			// join.
			joinTypeComboBox.SelectedIndexChanged += new EventHandler(joinTypeComboBox_SelectedIndexChanged);
			targetTableComboBox1.SelectedIndexChanged += new EventHandler(targetTableComboBox1_SelectedIndexChanged);
			targetTableComboBox2.SelectedIndexChanged += new EventHandler(targetTableComboBox2_SelectedIndexChanged);
		}

		/// <summary>
		/// Clears first so a reload doesn't duplicate entries, then adds one item per enum value in
		/// Enum.GetValues order and selects the item matching the join's current type. If no value
		/// matches, nothing is selected after the Clear.
		/// </summary>
		private void InitializeCondition() {
			joinTypeComboBox.Items.Clear();

			foreach (JoinConditionType type in Enum.GetValues(typeof(JoinConditionType))) {
				joinTypeComboBox.Items.Add(new JoinConditionComboBoxItem(type));
				if (type == Join.JoinType) {
					joinTypeComboBox.SelectedIndex = joinTypeComboBox.Items.Count - 1;
				}
			}

			// Items are JoinConditionComboBoxItem wrappers, so the list shows their localized
			// DisplayName rather than the wrapper's ToString.
			joinTypeComboBox.DisplayMember = "DisplayName";
		}

		/// <summary>
		/// Only opens the description section when there is text to show; an empty or null
		/// description leaves the expander as it was.
		/// </summary>
		private void expandExpanders() {
			if (Join != null && !string.IsNullOrEmpty(Join.Description)) {
				descriptionExpander.Expanded = true;
			}
		}

		/// <summary>
		/// With a freehand join, the expression result only sets the text box error and this method
		/// still returns true. Otherwise, more than two columns is an error: three columns with a
		/// non-freehand type shows the two-columns message and returns false.
		/// </summary>
		private bool ValidateJoinType() {
			if (Join.JoinType == JoinConditionType.FreehandJoin) {
				SetError(joinTypeComboBox, string.Empty);
				ValidateFreehand();
			} else if (Join.JoinColumns.Count > 2) {
				SetError(joinTypeComboBox, Localization.Format(Resources.DefaultJoinTwoColumnsOnly));
				return false;
			} else {
				SetError(joinTypeComboBox, string.Empty);
			}
			return true;
		}

		/// <summary>
		/// Validates when the box holds more than one character or the type is freehand. With a
		/// non-freehand type and the one-character text "a", the check is skipped and any error is
		/// cleared. The column count is passed along with the expression.
		/// </summary>
		private bool ValidateFreehand() {
			if (freehandTextBox.Text.Length > 1 || Join.JoinType == JoinConditionType.FreehandJoin) {
				string message = string.Empty;
				if (!ExpressionUtilities.ValidateExpression(Join.FreehandExpression, Join.JoinColumns.Count, true, out message)) {
					SetError(freehandTextBox, Localization.Format(message));
					return false;
				}
			}
			SetError(freehandTextBox, string.Empty);
			return true;
		}

		/// <summary>
		/// A table named Orders in data source Sales gives "Orders (Sales)"; used by both target
		/// combo boxes' Format handlers.
		/// </summary>
		private string BuildTableDisplayName(CachedDataSourceITable table) {
			StringBuilder sb = new StringBuilder();
			sb.Append(table.Name);
			sb.Append(" ");
			sb.Append("(");
			sb.Append(table.DataSourceName);
			sb.Append(")");
			return sb.ToString();
		}

		/// <summary>
		/// Each candidate list is loaded once now and then subscribed, so later changes to the list
		/// rebuild the combo box. Setting the freehand text before subscribing to
		/// FreehandExpressionChanged means the load doesn't bounce back through that handler.
		/// </summary>
		protected override void InitializeFromNodeCore() {
			InitializeCondition();

			Join.TargetTable1Changed += Join_TargetTable1Changed;
			Join.TargetTable2Changed += Join_TargetTable2Changed;

			PossibleTargetTables1_ItemsChanged();
			Join.PossibleTargetTables1.ItemsChanged += PossibleTargetTables1_ItemsChanged;

			PossibleTargetTables2_ItemsChanged();
			Join.PossibleTargetTables2.ItemsChanged += PossibleTargetTables2_ItemsChanged;

			freehandTextBox.Text = Join.FreehandExpression;
			Join.FreehandExpressionChanged += Join_FreehandExpressionChanged;

			UpdateJoinColumnsGridView();
			UpdateAddButtonEnabling();
			UpdateJoinTypeComboBoxEnabled();
			Join.JoinColumns.ItemsChanged += JoinColumns_ItemsChanged;

			defaultJoinCheckBox.Checked = Join.IsDefault;
			descriptionTextBox.Text = Node.Description;
			Node.DescriptionChanged += Node_DescriptionChanged;
			expandExpanders();
		}

		private void PossibleTargetTables1_ItemsChanged(object sender, EventArgs e) {
			PossibleTargetTables1_ItemsChanged();
		}

		/// <summary>
		/// Rebuilds the items, then reselects the join's current target; that selection fires
		/// SelectedIndexChanged, which writes the same table back. The box is enabled only with two
		/// or more candidates, so a single candidate is shown but can't be changed.
		/// </summary>
		private void PossibleTargetTables1_ItemsChanged() {
			targetTableComboBox1.SuspendLayout();
			targetTableComboBox1.Items.Clear();
			foreach (CachedDataSourceITable table in Join.PossibleTargetTables1) {
				targetTableComboBox1.Items.Add(table);
			}

			targetTableComboBox1.SelectedItem = Join.TargetTable1;
			targetTableComboBox1.Enabled = Join.PossibleTargetTables1.Count > 1;
			targetTableComboBox1.ResumeLayout();
		}

		private void PossibleTargetTables2_ItemsChanged(object sender, EventArgs e) {
			PossibleTargetTables2_ItemsChanged();
		}

		/// <summary>
		/// Same rebuild as the first target list, driven by PossibleTargetTables2 and TargetTable2.
		/// </summary>
		private void PossibleTargetTables2_ItemsChanged() {
			targetTableComboBox2.SuspendLayout();
			targetTableComboBox2.Items.Clear();
			foreach (CachedDataSourceITable table in Join.PossibleTargetTables2) {
				targetTableComboBox2.Items.Add(table);
			}

			targetTableComboBox2.SelectedItem = Join.TargetTable2;
			targetTableComboBox2.Enabled = Join.PossibleTargetTables2.Count > 1;
			targetTableComboBox2.ResumeLayout();
		}

		/// <summary>
		/// Mirrors a model-side change; the resulting SelectedIndexChanged writes the same table
		/// back to the join.
		/// </summary>
		private void Join_TargetTable1Changed(object sender, EventArgs e) {
			targetTableComboBox1.SelectedItem = Join.TargetTable1;
		}

		private void Join_TargetTable2Changed(object sender, EventArgs e) {
			targetTableComboBox2.SelectedItem = Join.TargetTable2;
		}

		/// <summary>
		/// Comparing first stops a loop: descriptionTextBox_TextChanged writes Node.Description,
		/// and reassigning equal text here would restart the cycle.
		/// </summary>
		private void Node_DescriptionChanged(object sender, EventArgs e) {
			if (descriptionTextBox.Text != Node.Description) {
				descriptionTextBox.Text = Node.Description;
			}
		}

		/// <summary>
		/// Must remove every handler InitializeFromNodeCore adds; one left behind would keep this
		/// panel reacting to an element it no longer shows.
		/// </summary>
		protected override void DeregisterNodeEventHandlersCore(CachedModelElement element) {
			CachedJoinElement join = (CachedJoinElement)element;
			join.TargetTable1Changed -= Join_TargetTable1Changed;
			join.TargetTable2Changed -= Join_TargetTable2Changed;
			join.PossibleTargetTables1.ItemsChanged -= PossibleTargetTables1_ItemsChanged;
			join.PossibleTargetTables2.ItemsChanged -= PossibleTargetTables2_ItemsChanged;
			join.JoinColumns.ItemsChanged -= JoinColumns_ItemsChanged;
			join.DescriptionChanged -= Node_DescriptionChanged;
			join.FreehandExpressionChanged -= Join_FreehandExpressionChanged;
		}

		/// <summary>
		/// Both save buttons are listed here, while DirtyDisabledControls lists only saveButton;
		/// each get returns a new array.
		/// </summary>
		protected override IList<Control> ErrorDisabledControls {
			get {
				return new Control[] {
				                     	saveAsButton,
				                     	saveButton
				                     };
			}
		}

		protected override IList<Control> DirtyDisabledControls {
			get {
				return new Control[] {
				                     	saveButton
				                     };
			}
		}

		/// <summary>
		/// The controller's column selection decides whether any addable column exists, so the Add
		/// button is rechecked.
		/// </summary>
		protected override void OnSelectedNodeChangedCore() {
			UpdateAddButtonEnabling();
		}

		/// <summary>
		/// Casts the base node, so it throws InvalidCastException if the node isn't a
		/// CachedJoinElement.
		/// </summary>
		private CachedJoinElement Join {
			get { return (CachedJoinElement)Node; }
		}

		/// <summary>
		/// The grid is rebuilt first, then the join type is revalidated against the new column
		/// count, and the dependent controls are re-enabled or disabled.
		/// </summary>
		private void JoinColumns_ItemsChanged(object sender, EventArgs e) {
			UpdateJoinColumnsGridView();
			ValidateJoinType();
			UpdateAddButtonEnabling();
			UpdateJoinTypeComboBoxEnabled();
			UpdateEnableFreehandTextBox();
		}

		/// <summary>
		/// Writing the text raises freehandTextBox_TextChanged, which stores the same expression
		/// again before it is revalidated.
		/// </summary>
		private void Join_FreehandExpressionChanged(object sender, EventArgs e) {
			freehandTextBox.Text = Join.FreehandExpression;
			ValidateFreehand();
		}
		#endregion

		private void saveButton_Click(object sender, EventArgs e) {
			Save();
		}

		private void saveAsButton_Click(object sender, EventArgs e) {
			SaveAs();
		}

		/// <summary>
		/// Wraps one JoinConditionType so the combo box can show its localized name while the
		/// handlers read the enum back through Value.
		/// </summary>
		class JoinConditionComboBoxItem {
			JoinConditionType type;

			public JoinConditionComboBoxItem(JoinConditionType type) {
				this.type = type;
			}

			public string DisplayName {
				get {
					return ResourceMapperService.GetDisplayName(type);
				}
			}
			public JoinConditionType Value {
				get { return type; }
			}
		}

		/// <summary>
		/// Runs for user picks and for programmatic index changes from InitializeCondition and
		/// UpdateJoinTypeComboBoxEnabled.
		/// </summary>
		private void joinTypeComboBox_SelectedIndexChanged(object sender, EventArgs e) {
			Join.JoinType = ((JoinConditionComboBoxItem)joinTypeComboBox.SelectedItem).Value;
			UpdateEnableFreehandTextBox();
			ValidateJoinType();
		}

		/// <summary>
		/// Enabled for a freehand join or for two or more columns; one column with a non-freehand
		/// type disables the box and label. When enabling with a null expression, the current box
		/// text is stored so the model holds a string.
		/// </summary>
		private void UpdateEnableFreehandTextBox() {
            bool enabled = Join.JoinType == JoinConditionType.FreehandJoin || Join.JoinColumns.Count >= 2;
            freehandTextBox.Enabled = enabled;
            freehandLabel.Enabled = enabled;
            if (enabled && Join.FreehandExpression == null) {
                Join.FreehandExpression = freehandTextBox.Text;
            }
		}
		
		private void targetTableComboBox1_SelectedIndexChanged(object sender, EventArgs e) {
			Join.TargetTable1 = (CachedDataSourceITable)targetTableComboBox1.SelectedItem;
		}

		private void targetTableComboBox2_SelectedIndexChanged(object sender, EventArgs e) {
			Join.TargetTable2 = (CachedDataSourceITable)targetTableComboBox2.SelectedItem;
		}

		private void joinTypeComboBox_EnabledChanged(object sender, EventArgs e) {
			ValidateJoinType();
		}

		/// <summary>
		/// Enabling or disabling the box changes what is valid, so the expression is checked again.
		/// </summary>
		private void freehandTextBox_EnabledChanged(object sender, EventArgs e) {
			ValidateFreehand();
		}

		private void freehandTextBox_TextChanged(object sender, EventArgs e) {
			Join.FreehandExpression = freehandTextBox.Text;
		}

		/// <summary>
		/// Writes to the join only when the check box really differs from it.
		/// </summary>
		private void defaultJoinCheckBox_CheckedChanged(object sender, EventArgs e) {
			if (Join.IsDefault != defaultJoinCheckBox.Checked) {
				Join.IsDefault = defaultJoinCheckBox.Checked;
			}
		}
		
		private void descriptionTextBox_TextChanged(object sender, EventArgs e) {
			Node.Description = descriptionTextBox.Text;
		}

		/// <summary>
		/// Replaces the text shown for each table object with "Name (DataSource)".
		/// </summary>
		private void targetTableComboBox1_Format(object sender, ListControlConvertEventArgs e) {
			e.Value = BuildTableDisplayName((CachedDataSourceITable)e.Value);
		}

		private void targetTableComboBox2_Format(object sender, ListControlConvertEventArgs e) {
			e.Value = BuildTableDisplayName((CachedDataSourceITable)e.Value);
		}

		/// <summary>
		/// Selected rows are collected first and removed in one pass, because removing inside the
		/// loop would shift row indices. Row index maps to JoinColumns index because
		/// UpdateJoinColumnsGridView adds rows in list order. RemoveAll raises ItemsChanged, which
		/// rebuilds the grid.
		/// </summary>
		private void removeButton_Click(object sender, EventArgs e) {
			Set<CachedDataSourceColumn> remove = new Set<CachedDataSourceColumn>();
			foreach (DataGridViewRow row in joinColumnsGridView.SelectedRows) {
				remove.Add(Join.JoinColumns[row.Index]);
			}

			Join.JoinColumns.RemoveAll(delegate(CachedDataSourceColumn c) {
				return remove.Contains(c);
			});
		}

		/// <summary>
		/// Only controller-selected columns not already in the join are added, so a column appears
		/// at most once.
		/// </summary>
		private void addButton_Click(object sender, EventArgs e) {
			Join.JoinColumns.AddRange(Controller.GetSelectedColumns(delegate(CachedDataSourceColumn c) {
				return !Join.JoinColumns.Contains(c);
			}));
		}

		private void UpdateAddButtonEnabling() {
			addButton.Enabled = Controller.IsAtLeastOneColumnSelected(delegate(CachedDataSourceColumn c) {
				return !Join.JoinColumns.Contains(c);
			});
		}

		/// <summary>
		/// With fewer than two columns the combo box is reset to the first enum value and disabled.
		/// With one column, index 0 is selected, and the SelectedIndexChanged handler writes that
		/// type to the join.
		/// </summary>
		private void UpdateJoinTypeComboBoxEnabled() {
			bool enable = Join.JoinColumns.Count > 1;
			if (!enable) {
				joinTypeComboBox.SelectedIndex = 0;
			}
			joinTypeComboBox.Enabled = enable;
		}

		private void joinColumnsGridView_SelectionChanged(object sender, EventArgs e) {
			UpdateSourceColumnsSelectionDependents();
		}

		/// <summary>
		/// Remembers selected rows by column object, since the rebuild discards rows, and reselects
		/// each column that is still present.
		/// </summary>
		private void UpdateJoinColumnsGridView() {
			Set<CachedDataSourceColumn> selected = new Set<CachedDataSourceColumn>();
			foreach (DataGridViewRow row in joinColumnsGridView.SelectedRows) {
				selected.Add((CachedDataSourceColumn)row.Tag);
			}

			joinColumnsGridView.SuspendLayout();

			//
			// Suspend event handling, we'll call UpdateSourceColumnsSelectionDependents() at the end of this method.
			//
			joinColumnsGridView.SelectionChanged -= joinColumnsGridView_SelectionChanged;

			joinColumnsGridView.Rows.Clear();

			int index = 1;
			foreach (CachedDataSourceColumn column in Join.JoinColumns) {
				// The alias is 1-based: the first column gets "%1", the second "%2"; row index - 1
				// matches the list position.
				joinColumnsGridView.Rows.Add(column.Icon, column.Name, "%" + index, column.Path);
				joinColumnsGridView.Rows[index - 1].Selected = selected.Contains(column);
				joinColumnsGridView.Rows[index - 1].Tag = column;
				++index;
			}
			joinColumnsGridView.SelectionChanged += joinColumnsGridView_SelectionChanged;
			joinColumnsGridView.ResumeLayout();

			UpdateSourceColumnsSelectionDependents();
		}

		/// <summary>
		/// Remove is usable only with at least one selected row.
		/// </summary>
		private void UpdateSourceColumnsSelectionDependents() {
			removeButton.Enabled = joinColumnsGridView.SelectedRows.Count > 0;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			// Disposes designer components only for an explicit dispose; the base then releases
			// the control itself.
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(JoinPanelControl));
			this.descriptionExpander = new Elteno.Dxp.Forms.Data.ExpandableHeadingControl();
			this.descriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.joinTypeComboBox = new System.Windows.Forms.ComboBox();
			this.targetTableComboBox1 = new System.Windows.Forms.ComboBox();
			this.targetTableComboBox2 = new System.Windows.Forms.ComboBox();
			this.targetLabel = new System.Windows.Forms.Label();
			this.conditionLabel = new System.Windows.Forms.Label();
			this.saveButton = new System.Windows.Forms.Button();
			this.saveAsButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.joinTypePanel = new System.Windows.Forms.Panel();
			this.freehandLabel = new System.Windows.Forms.Label();
			this.freehandTextBox = new System.Windows.Forms.TextBox();
			this.defaultJoinCheckBox = new System.Windows.Forms.CheckBox();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.removeButton = new System.Windows.Forms.Button();
			this.addButton = new System.Windows.Forms.Button();
			this.joinColumnsGridView = new System.Windows.Forms.DataGridView();
			this.imageColumn = new System.Windows.Forms.DataGridViewImageColumn();
			this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.aliasColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.pathColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.sourceColumnsLabel = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.joinTypePanel.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.joinColumnsGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// descriptionExpander
			// 
			resources.ApplyResources(this.descriptionExpander, "descriptionExpander");
			this.descriptionExpander.ControlToExpand = this.descriptionTextBox;
			this.descriptionExpander.HeadingFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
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
			// joinTypeComboBox
			// 
			this.joinTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.joinTypeComboBox.DropDownWidth = 100;
			this.joinTypeComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.joinTypeComboBox, "joinTypeComboBox");
			this.joinTypeComboBox.Name = "joinTypeComboBox";
			this.joinTypeComboBox.EnabledChanged += new System.EventHandler(this.joinTypeComboBox_EnabledChanged);
			// 
			// targetTableComboBox1
			// 
			resources.ApplyResources(this.targetTableComboBox1, "targetTableComboBox1");
			this.targetTableComboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.targetTableComboBox1.DropDownWidth = 500;
			this.targetTableComboBox1.FormattingEnabled = true;
			this.targetTableComboBox1.Name = "targetTableComboBox1";
			this.targetTableComboBox1.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.targetTableComboBox1_Format);
			// 
			// targetTableComboBox2
			// 
			resources.ApplyResources(this.targetTableComboBox2, "targetTableComboBox2");
			this.targetTableComboBox2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.targetTableComboBox2.DropDownWidth = 500;
			this.targetTableComboBox2.FormattingEnabled = true;
			this.targetTableComboBox2.Name = "targetTableComboBox2";
			this.targetTableComboBox2.Format += new System.Windows.Forms.ListControlConvertEventHandler(this.targetTableComboBox2_Format);
			// 
			// targetLabel
			// 
			resources.ApplyResources(this.targetLabel, "targetLabel");
			this.targetLabel.Name = "targetLabel";
			// 
			// conditionLabel
			// 
			resources.ApplyResources(this.conditionLabel, "conditionLabel");
			this.conditionLabel.Name = "conditionLabel";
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
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.joinTypePanel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.targetTableComboBox1, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.joinTypeComboBox, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.targetTableComboBox2, 0, 3);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// joinTypePanel
			// 
			resources.ApplyResources(this.joinTypePanel, "joinTypePanel");
			this.tableLayoutPanel1.SetColumnSpan(this.joinTypePanel, 2);
			this.joinTypePanel.Controls.Add(this.freehandLabel);
			this.joinTypePanel.Controls.Add(this.freehandTextBox);
			this.joinTypePanel.Name = "joinTypePanel";
			// 
			// freehandLabel
			// 
			resources.ApplyResources(this.freehandLabel, "freehandLabel");
			this.freehandLabel.Name = "freehandLabel";
			// 
			// freehandTextBox
			// 
			resources.ApplyResources(this.freehandTextBox, "freehandTextBox");
			this.freehandTextBox.Name = "freehandTextBox";
			this.freehandTextBox.TextChanged += new System.EventHandler(this.freehandTextBox_TextChanged);
			this.freehandTextBox.EnabledChanged += new System.EventHandler(this.freehandTextBox_EnabledChanged);
			// 
			// defaultJoinCheckBox
			// 
			resources.ApplyResources(this.defaultJoinCheckBox, "defaultJoinCheckBox");
			this.defaultJoinCheckBox.Name = "defaultJoinCheckBox";
			this.defaultJoinCheckBox.UseVisualStyleBackColor = true;
			this.defaultJoinCheckBox.CheckedChanged += new System.EventHandler(this.defaultJoinCheckBox_CheckedChanged);
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
			this.flowLayoutPanel1.Controls.Add(this.saveButton);
			this.flowLayoutPanel1.Controls.Add(this.saveAsButton);
			this.flowLayoutPanel1.MinimumSize = new System.Drawing.Size(91, 41);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.removeButton);
			this.panel1.Controls.Add(this.addButton);
			this.panel1.Controls.Add(this.joinColumnsGridView);
			this.panel1.Controls.Add(this.sourceColumnsLabel);
			this.panel1.Controls.Add(this.descriptionTextBox);
			this.panel1.Controls.Add(this.targetLabel);
			this.panel1.Controls.Add(this.defaultJoinCheckBox);
			this.panel1.Controls.Add(this.descriptionExpander);
			this.panel1.Controls.Add(this.tableLayoutPanel1);
			this.panel1.Controls.Add(this.conditionLabel);
			this.panel1.Name = "panel1";
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// joinColumnsGridView
			// 
			this.joinColumnsGridView.AllowUserToAddRows = false;
			this.joinColumnsGridView.AllowUserToDeleteRows = false;
			this.joinColumnsGridView.AllowUserToResizeRows = false;
			resources.ApplyResources(this.joinColumnsGridView, "joinColumnsGridView");
			this.joinColumnsGridView.BackgroundColor = System.Drawing.SystemColors.Window;
			this.joinColumnsGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.joinColumnsGridView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.joinColumnsGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.joinColumnsGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.imageColumn,
            this.nameColumn,
            this.aliasColumn,
            this.pathColumn});
			this.joinColumnsGridView.Name = "joinColumnsGridView";
			this.joinColumnsGridView.ReadOnly = true;
			this.joinColumnsGridView.RowHeadersVisible = false;
			this.joinColumnsGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.joinColumnsGridView.StandardTab = true;
			this.joinColumnsGridView.SelectionChanged += new System.EventHandler(this.joinColumnsGridView_SelectionChanged);
			// 
			// imageColumn
			// 
			this.imageColumn.HeaderText = global::Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			this.imageColumn.Name = "imageColumn";
			this.imageColumn.ReadOnly = true;
			resources.ApplyResources(this.imageColumn, "imageColumn");
			// 
			// nameColumn
			// 
			resources.ApplyResources(this.nameColumn, "nameColumn");
			this.nameColumn.Name = "nameColumn";
			this.nameColumn.ReadOnly = true;
			// 
			// aliasColumn
			// 
			resources.ApplyResources(this.aliasColumn, "aliasColumn");
			this.aliasColumn.Name = "aliasColumn";
			this.aliasColumn.ReadOnly = true;
			// 
			// pathColumn
			// 
			this.pathColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.pathColumn, "pathColumn");
			this.pathColumn.Name = "pathColumn";
			this.pathColumn.ReadOnly = true;
			// 
			// sourceColumnsLabel
			// 
			resources.ApplyResources(this.sourceColumnsLabel, "sourceColumnsLabel");
			this.sourceColumnsLabel.Name = "sourceColumnsLabel";
			// 
			// JoinPanelControl
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.flowLayoutPanel1);
			this.Name = "JoinPanelControl";
			this.Controls.SetChildIndex(this.flowLayoutPanel1, 0);
			this.Controls.SetChildIndex(this.panel1, 0);
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.joinTypePanel.ResumeLayout(false);
			this.joinTypePanel.PerformLayout();
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.joinColumnsGridView)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

        }
		#endregion

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Created and laid out in InitializeComponent; the handlers reach these controls directly.
		/// </summary>
		private ExpandableHeadingControl descriptionExpander;
		private System.Windows.Forms.TextBox descriptionTextBox;
		private System.Windows.Forms.ComboBox joinTypeComboBox;
		private System.Windows.Forms.ComboBox targetTableComboBox1;
		private System.Windows.Forms.ComboBox targetTableComboBox2;
		private System.Windows.Forms.Label targetLabel;
		private System.Windows.Forms.Label conditionLabel;
		private System.Windows.Forms.Button saveButton;
		private System.Windows.Forms.Button saveAsButton;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Panel joinTypePanel;
		private System.Windows.Forms.TextBox freehandTextBox;
		private System.Windows.Forms.Label freehandLabel;
		private System.Windows.Forms.CheckBox defaultJoinCheckBox;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.DataGridView joinColumnsGridView;
		private System.Windows.Forms.Label sourceColumnsLabel;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.DataGridViewImageColumn imageColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn nameColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn aliasColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn pathColumn;
	}
}
