/*
 * Edits a trellis visualization. A pair of radio buttons picks rows-and-columns or panels mode,
 * and four axis trays are bound to the row, column, page and panel axes. Per-axis buttons open the
 * advanced axis settings dialog, and a manual layout checkbox with two count boxes sets the panel
 * grid. Handlers write into the trellis unless IsUpdating is set; triggers call UpdateControls,
 * whose OnUpdateControls copies the trellis back into the controls and then recomputes which
 * controls are enabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	/// <summary>
	/// Defines the property page for the Trellis plot.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class TrellisPropertyPage : PropertyPage {
		/// <summary>
		/// Set in the public constructor and cleared on dispose; every handler and
		/// UpdateEnabledState dereference it.
		/// </summary>
		private Elteno.Dxp.Application.Visuals.Trellis trellis;
		private System.ComponentModel.IContainer components;
		private Label labelRows;
		private AxisTrayControl axisTrayControlRows;
		private AxisTrayControl axisTrayControlColumns;
		private Label labelColumns;
		private RadioButton radioButtonRowsColumns;
		private NumericUpDown numericUpDownMaxRows;
		private Label labelMaxRows;
		private Label labelMaxColumns;
		private NumericUpDown numericUpDownMaxColumns;
		private RadioButton radioButtonPanels;
		private AxisTrayControl axisTrayControlPanels;
		private Label labelPages;
		private AxisTrayControl axisTrayControlPages;
		private Label splitByLabel;
		private Button rowsSettingsButton;
		private Button columnsSettingsButton;
		private Button pagesSettingsButton;
		private Button panelSettingsButton;
		private CheckBox checkboxManualLayout;

		/// <summary>
		/// Designer-only path: trellis stays null, and no trays, triggers or refresh are set up.
		/// </summary>
		private TrellisPropertyPage() {
			InitializeComponent();
		}
		public TrellisPropertyPage(Elteno.Dxp.Application.Visuals.Trellis trellis, string topicId)
			: base(topicId) {
			// Fails early on null, because every handler and the axis trays dereference trellis.
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("trellis", trellis);

			// Stored before InitializeComponent wires the handlers, so the handlers find it set.
			this.trellis = trellis;

			InitializeComponent();

			// Set after InitializeComponent so the resource layout does not resize the trays.
			axisTrayControlRows.AutoSize = false;
			axisTrayControlColumns.AutoSize = false;
			axisTrayControlPages.AutoSize = false;
			axisTrayControlPanels.AutoSize = false;

			this.axisTrayControlRows.Init(trellis.RowAxis);
			this.axisTrayControlColumns.Init(trellis.ColumnAxis);
			this.axisTrayControlPages.Init(trellis.PageAxis);
			this.axisTrayControlPanels.Init(trellis.PanelAxis);

			// Refreshes on mode, manual layout and grid count changes, and also when the
			// visualization's data table reference changes, so the controls are re-read against
			// the new data.
			EventManager.AddEventHandler(UpdateControls, Trigger.CreatePropertyTrigger(trellis, Elteno.Dxp.Application.Visuals.Trellis.PropertyNames.TrellisMode, Elteno.Dxp.Application.Visuals.Trellis.PropertyNames.ManualLayout, Elteno.Dxp.Application.Visuals.Trellis.PropertyNames.ManualRowCount, Elteno.Dxp.Application.Visuals.Trellis.PropertyNames.ManualColumnCount),
				Trigger.CreatePropertyTrigger(trellis.Context.GetService<VisualizationData>(), Elteno.Dxp.Application.Visuals.VisualizationData.PropertyNames.DataTableReference));

			// Fills the controls from the trellis once, because the triggers fire only on later
			// changes.
			UpdateControls();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
					components = null;
				}

				// Releases the trellis reference together with the components.
				this.trellis = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Rows, columns and pages controls are enabled only in rows-and-columns mode; panel
		/// controls only in panels mode. The grid counts additionally need manual layout checked,
		/// so they stay disabled in rows-and-columns mode even if ManualLayout is true.
		/// </summary>
		private void UpdateEnabledState() {
			// For example, in panels mode the rows, columns and pages labels and buttons turn
			// grey, while the trays stay as they are because this method never touches them.
			this.labelRows.Enabled = this.radioButtonRowsColumns.Checked;
			this.labelColumns.Enabled = this.radioButtonRowsColumns.Checked;
			this.labelPages.Enabled = this.radioButtonRowsColumns.Checked;
			// A settings button is enabled only when the dialog reports its axis as editable.
			this.rowsSettingsButton.Enabled = this.radioButtonRowsColumns.Checked && AxisAdvancedSettingsDialog.CanEdit(this.trellis.RowAxis);
			this.columnsSettingsButton.Enabled = this.radioButtonRowsColumns.Checked && AxisAdvancedSettingsDialog.CanEdit(this.trellis.ColumnAxis);
			this.pagesSettingsButton.Enabled = this.radioButtonRowsColumns.Checked && AxisAdvancedSettingsDialog.CanEdit(this.trellis.PageAxis);

			this.splitByLabel.Enabled = this.radioButtonPanels.Checked;
			this.panelSettingsButton.Enabled = this.radioButtonPanels.Checked && AxisAdvancedSettingsDialog.CanEdit(this.trellis.PanelAxis);
			this.checkboxManualLayout.Enabled = this.radioButtonPanels.Checked;
			// For example, panels mode with manual layout off leaves the checkbox enabled but both
			// count boxes and their labels disabled.
			this.numericUpDownMaxRows.Enabled = this.checkboxManualLayout.Enabled && this.checkboxManualLayout.Checked;
			this.numericUpDownMaxColumns.Enabled = this.checkboxManualLayout.Enabled && this.checkboxManualLayout.Checked;
			// Each label follows its numeric control so both grey out together.
			this.labelMaxRows.Enabled = this.numericUpDownMaxRows.Enabled;
			this.labelMaxColumns.Enabled = this.numericUpDownMaxColumns.Enabled;
		}

		protected override void OnUpdateControls() {
			base.OnUpdateControls();

			// Both radio buttons are set explicitly so a mode that is neither value leaves both
			// unchecked.
			this.radioButtonRowsColumns.Checked = (this.trellis.TrellisMode == TrellisMode.RowsColumns);
			this.radioButtonPanels.Checked = (this.trellis.TrellisMode == TrellisMode.Panels);
			// Set before the counts. The checkbox handler that fires here only recomputes enabled
			// states, because IsUpdating is set.
			this.checkboxManualLayout.Checked = this.trellis.ManualLayout;
			// The numeric controls accept 1 to 1000; a stored count of, say, 0 or 1500 throws here
			// and the control keeps its previous value.
			try {
				this.numericUpDownMaxRows.Value = this.trellis.ManualRowCount;
			} catch (ArgumentOutOfRangeException) {
				// A count outside the range of the numericUpDown is not shown.
			}
			try {
				// The column count is handled separately, so an out-of-range row count does not
				// stop the column count from being shown.
				this.numericUpDownMaxColumns.Value = this.trellis.ManualColumnCount;
			} catch (ArgumentOutOfRangeException) {
				// see other catch clause.
			}
			// Runs last because it reads the Checked states set above.
			UpdateEnabledState();
		}

		/// <summary>
		/// CheckedChanged fires on both checking and unchecking, so the enabled states are
		/// recomputed for either change.
		/// </summary>
		private void radioButtonRowsColumns_CheckedChanged(object sender, EventArgs e) {
			// Runs before the IsUpdating check so enabled states also follow programmatic changes
			// made during OnUpdateControls.
			UpdateEnabledState();
			if (IsUpdating) { return; }

			// Writing only on a real change avoids a redundant property change, which would fire
			// the trigger and refresh the page again.
			if (trellis.TrellisMode != TrellisMode.RowsColumns) {
				trellis.TrellisMode = TrellisMode.RowsColumns;
			}
		}

		private void radioButtonPanels_CheckedChanged(object sender, EventArgs e) {
			UpdateEnabledState();
			if (IsUpdating) { return; }

			if (trellis.TrellisMode != TrellisMode.Panels) {
				trellis.TrellisMode = TrellisMode.Panels;
			}
		}

		private void numericUpDownMaxRows_ValueChanged(object sender, EventArgs e) {
			if (IsUpdating) { return; }
			// The cast cannot overflow: the control limits the value to 1 to 1000.
			trellis.ManualRowCount = (int)numericUpDownMaxRows.Value;
		}

		private void numericUpDownMaxColumns_ValueChanged(object sender, EventArgs e) {
			if (IsUpdating) { return; }
			// Fires for typed values and arrow clicks; writing the count fires the
			// ManualColumnCount trigger and refreshes the page.
			trellis.ManualColumnCount = (int)numericUpDownMaxColumns.Value;
		}

		private void rowsSettingsButton_Click(object sender, EventArgs e) {
			// Opened modally with this page as owner; its dialog result is not read here.
			AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.trellis.RowAxis);
			dialog.ShowDialog(this);
		}

		private void columnsSettingsButton_Click(object sender, EventArgs e) {
			AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.trellis.ColumnAxis);
			dialog.ShowDialog(this);
		}

		private void pagesSettingsButton_Click(object sender, EventArgs e) {
			AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.trellis.PageAxis);
			dialog.ShowDialog(this);
		}

		private void panelSettingsButton_Click(object sender, EventArgs e) {
			// Panel axis dialog; its button is enabled only in panels mode.
			AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.trellis.PanelAxis);
			dialog.ShowDialog(this);
		}

		private void checkboxManualLayout_CheckedChanged(object sender, EventArgs e) {
			// Runs before the IsUpdating check so the count controls are enabled or disabled even
			// when the checkbox is set from the model.
			UpdateEnabledState();
			if (IsUpdating) {
				return;
			}
			// Writing ManualLayout fires its trigger, and the resulting refresh re-reads both
			// counts from the trellis.
			trellis.ManualLayout = this.checkboxManualLayout.Checked;
		}

		/// <summary>
		/// Texts, positions and sizes come from resources. Both count boxes are limited to 1 to
		/// 1000 and start at 1. The handlers above are wired here, so events raised later in the
		/// public constructor reach them.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrellisPropertyPage));
			this.labelRows = new Label();
			this.axisTrayControlRows = new AxisTrayControl();
			this.axisTrayControlColumns = new AxisTrayControl();
			this.labelColumns = new Label();
			this.radioButtonRowsColumns = new RadioButton();
			this.numericUpDownMaxRows = new NumericUpDown();
			this.labelMaxRows = new Label();
			this.labelMaxColumns = new Label();
			this.numericUpDownMaxColumns = new NumericUpDown();
			this.radioButtonPanels = new RadioButton();
			this.axisTrayControlPanels = new AxisTrayControl();
			this.labelPages = new Label();
			this.axisTrayControlPages = new AxisTrayControl();
			this.splitByLabel = new Label();
			this.rowsSettingsButton = new Button();
			this.columnsSettingsButton = new Button();
			this.pagesSettingsButton = new Button();
			this.panelSettingsButton = new Button();
			this.checkboxManualLayout = new CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxRows)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxColumns)).BeginInit();
			this.SuspendLayout();
			// 
			// labelRows
			// 
			resources.ApplyResources(this.labelRows, "labelRows");
			this.labelRows.Name = "labelRows";
			// 
			// axisTrayControlRows
			// 
			this.axisTrayControlRows.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControlRows, "axisTrayControlRows");
			this.axisTrayControlRows.BackColor = Color.White;
			this.axisTrayControlRows.BorderColor = SystemColors.ActiveBorder;
			this.axisTrayControlRows.Centered = false;
			this.axisTrayControlRows.Name = "axisTrayControlRows";
			this.axisTrayControlRows.ShowBorder = true;
			this.axisTrayControlRows.Vertical = false;
			// 
			// axisTrayControlColumns
			// 
			this.axisTrayControlColumns.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControlColumns, "axisTrayControlColumns");
			this.axisTrayControlColumns.BackColor = Color.White;
			this.axisTrayControlColumns.BorderColor = SystemColors.ActiveBorder;
			this.axisTrayControlColumns.Centered = false;
			this.axisTrayControlColumns.Name = "axisTrayControlColumns";
			this.axisTrayControlColumns.ShowBorder = true;
			this.axisTrayControlColumns.Vertical = false;
			// 
			// labelColumns
			// 
			resources.ApplyResources(this.labelColumns, "labelColumns");
			this.labelColumns.Name = "labelColumns";
			// 
			// radioButtonRowsColumns
			// 
			resources.ApplyResources(this.radioButtonRowsColumns, "radioButtonRowsColumns");
			this.radioButtonRowsColumns.Name = "radioButtonRowsColumns";
			this.radioButtonRowsColumns.UseVisualStyleBackColor = true;
			this.radioButtonRowsColumns.CheckedChanged += new EventHandler(this.radioButtonRowsColumns_CheckedChanged);
			// 
			// numericUpDownMaxRows
			// 
			resources.ApplyResources(this.numericUpDownMaxRows, "numericUpDownMaxRows");
			this.numericUpDownMaxRows.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.numericUpDownMaxRows.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.numericUpDownMaxRows.Name = "numericUpDownMaxRows";
			this.numericUpDownMaxRows.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.numericUpDownMaxRows.ValueChanged += new EventHandler(this.numericUpDownMaxRows_ValueChanged);
			// 
			// labelMaxRows
			// 
			resources.ApplyResources(this.labelMaxRows, "labelMaxRows");
			this.labelMaxRows.Name = "labelMaxRows";
			// 
			// labelMaxColumns
			// 
			resources.ApplyResources(this.labelMaxColumns, "labelMaxColumns");
			this.labelMaxColumns.Name = "labelMaxColumns";
			// 
			// numericUpDownMaxColumns
			// 
			resources.ApplyResources(this.numericUpDownMaxColumns, "numericUpDownMaxColumns");
			this.numericUpDownMaxColumns.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
			this.numericUpDownMaxColumns.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.numericUpDownMaxColumns.Name = "numericUpDownMaxColumns";
			this.numericUpDownMaxColumns.Value = new decimal(new int[] { 1, 0, 0, 0 });
			this.numericUpDownMaxColumns.ValueChanged += new EventHandler(this.numericUpDownMaxColumns_ValueChanged);
			// 
			// radioButtonPanels
			// 
			resources.ApplyResources(this.radioButtonPanels, "radioButtonPanels");
			this.radioButtonPanels.Name = "radioButtonPanels";
			this.radioButtonPanels.UseVisualStyleBackColor = true;
			this.radioButtonPanels.CheckedChanged += new EventHandler(this.radioButtonPanels_CheckedChanged);
			// 
			// axisTrayControlPanels
			// 
			this.axisTrayControlPanels.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControlPanels, "axisTrayControlPanels");
			this.axisTrayControlPanels.BackColor = Color.White;
			this.axisTrayControlPanels.BorderColor = SystemColors.ActiveBorder;
			this.axisTrayControlPanels.Centered = false;
			this.axisTrayControlPanels.Name = "axisTrayControlPanels";
			this.axisTrayControlPanels.ShowBorder = true;
			this.axisTrayControlPanels.Vertical = false;
			// 
			// labelPages
			// 
			resources.ApplyResources(this.labelPages, "labelPages");
			this.labelPages.Name = "labelPages";
			// 
			// axisTrayControlPages
			// 
			this.axisTrayControlPages.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControlPages, "axisTrayControlPages");
			this.axisTrayControlPages.BackColor = Color.White;
			this.axisTrayControlPages.BorderColor = SystemColors.ActiveBorder;
			this.axisTrayControlPages.Centered = false;
			this.axisTrayControlPages.Name = "axisTrayControlPages";
			this.axisTrayControlPages.ShowBorder = true;
			this.axisTrayControlPages.Vertical = false;
			// 
			// splitByLabel
			// 
			resources.ApplyResources(this.splitByLabel, "splitByLabel");
			this.splitByLabel.Name = "splitByLabel";
			// 
			// rowsSettingsButton
			// 
			resources.ApplyResources(this.rowsSettingsButton, "rowsSettingsButton");
			this.rowsSettingsButton.Name = "rowsSettingsButton";
			this.rowsSettingsButton.UseVisualStyleBackColor = true;
			this.rowsSettingsButton.Click += new EventHandler(this.rowsSettingsButton_Click);
			// 
			// columnsSettingsButton
			// 
			resources.ApplyResources(this.columnsSettingsButton, "columnsSettingsButton");
			this.columnsSettingsButton.Name = "columnsSettingsButton";
			this.columnsSettingsButton.UseVisualStyleBackColor = true;
			this.columnsSettingsButton.Click += new EventHandler(this.columnsSettingsButton_Click);
			// 
			// pagesSettingsButton
			// 
			resources.ApplyResources(this.pagesSettingsButton, "pagesSettingsButton");
			this.pagesSettingsButton.Name = "pagesSettingsButton";
			this.pagesSettingsButton.UseVisualStyleBackColor = true;
			this.pagesSettingsButton.Click += new EventHandler(this.pagesSettingsButton_Click);
			// 
			// panelSettingsButton
			// 
			resources.ApplyResources(this.panelSettingsButton, "panelSettingsButton");
			this.panelSettingsButton.Name = "panelSettingsButton";
			this.panelSettingsButton.UseVisualStyleBackColor = true;
			this.panelSettingsButton.Click += new EventHandler(this.panelSettingsButton_Click);
			// 
			// checkboxManualLayout
			// 
			resources.ApplyResources(this.checkboxManualLayout, "checkboxManualLayout");
			this.checkboxManualLayout.Name = "checkboxManualLayout";
			this.checkboxManualLayout.UseVisualStyleBackColor = true;
			this.checkboxManualLayout.CheckedChanged += new EventHandler(this.checkboxManualLayout_CheckedChanged);
			// 
			// TrellisPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.checkboxManualLayout);
			this.Controls.Add(this.panelSettingsButton);
			this.Controls.Add(this.pagesSettingsButton);
			this.Controls.Add(this.columnsSettingsButton);
			this.Controls.Add(this.rowsSettingsButton);
			this.Controls.Add(this.splitByLabel);
			this.Controls.Add(this.numericUpDownMaxColumns);
			this.Controls.Add(this.numericUpDownMaxRows);
			this.Controls.Add(this.radioButtonPanels);
			this.Controls.Add(this.radioButtonRowsColumns);
			this.Controls.Add(this.axisTrayControlPanels);
			this.Controls.Add(this.axisTrayControlPages);
			this.Controls.Add(this.axisTrayControlColumns);
			this.Controls.Add(this.labelMaxColumns);
			this.Controls.Add(this.labelPages);
			this.Controls.Add(this.labelMaxRows);
			this.Controls.Add(this.labelColumns);
			this.Controls.Add(this.labelRows);
			this.Controls.Add(this.axisTrayControlRows);
			this.Name = "TrellisPropertyPage";
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxRows)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxColumns)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
