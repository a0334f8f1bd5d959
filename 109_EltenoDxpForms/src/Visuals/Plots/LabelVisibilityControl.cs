/*
 * Edits the label settings of scatter-style plots through a ScatterPlotLabelsAdapter: a
 * None/All/Marked radio group, a maximum label count, and centered-layout and show-empty-labels
 * checkboxes. Init must be called first. It stores the adapter and hides or enables controls
 * according to the plot kind. OnUpdateControls then copies adapter values into the controls while
 * isUpdating is set, so the change handlers it triggers return early. Each handler writes a user
 * edit straight into the adapter.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Visuals.Plots {
	[DoNotUseOutsideAssembly]
	internal class LabelVisibilityControl : Control {
		private ScatterPlotLabelsAdapter adapter;
		private bool isUpdating;
		private System.ComponentModel.IContainer components;
		private TableLayoutPanel tableLayoutPanel1;
		private Label maxNumbersOfLabelsLabel;
		private Panel showLabelsForPanel;
		private RadioButton radioButtonNone;
		private RadioButton radioButtonAll;
		private RadioButton radioButtonMarked;
		private Panel panel2;
		private CheckBox showEmptyLabelsCheckBox;
		private NumericUpDown numericUpDownMaxLabels;
		private CheckBox layoutCenteredCheckbox;
		private Label showLabelsForLabel;

		/// <summary>
		/// The designer caps the label count at 200; the feature toggle raises that cap to 3000.
		/// </summary>
		public LabelVisibilityControl() {
			InitializeComponent();
			if(FeatureToggles.ScatterLayerNoLimitOnNumberOfLabels)
				numericUpDownMaxLabels.Maximum = 3000;
		}

		private bool IsUpdating {
			get { return isUpdating; }
			set { isUpdating = value; }
		}

		/// <summary>
		/// The first matching branch wins, in this order: empty, 3D, scatter layer, feature layer.
		/// The 3D branch resets the maximum to 200 even when the toggle raised it. When no branch
		/// matches, the controls keep their designer state.
		/// </summary>
		internal void Init(ScatterPlotLabelsAdapter adapter) {
			this.adapter = adapter;
			if(adapter.IsEmpty()) {
				layoutCenteredCheckbox.Enabled = false;
				showEmptyLabelsCheckBox.Enabled = false;
				maxNumbersOfLabelsLabel.Enabled = false;
				numericUpDownMaxLabels.Enabled = false;
			} else if(adapter.Is3DScatterPlot()) {
				layoutCenteredCheckbox.Visible = false;
				showEmptyLabelsCheckBox.Visible = false;
				maxNumbersOfLabelsLabel.Enabled = true;
				numericUpDownMaxLabels.Enabled = true;
				numericUpDownMaxLabels.Maximum = 200;
			} else if(adapter.IsScatterLayer()) {
				layoutCenteredCheckbox.Visible = true;
				showEmptyLabelsCheckBox.Visible = true;
				layoutCenteredCheckbox.Enabled = true;
				showEmptyLabelsCheckBox.Enabled = true;
				maxNumbersOfLabelsLabel.Enabled = true;
				numericUpDownMaxLabels.Enabled = true;
			} else if(adapter.IsFeatureLayer() || adapter.IsFeatureLayerVisualization()) {
				layoutCenteredCheckbox.Visible = true;
				showEmptyLabelsCheckBox.Visible = true;
				layoutCenteredCheckbox.Enabled = false;
				showEmptyLabelsCheckBox.Enabled = false;
				maxNumbersOfLabelsLabel.Enabled = false;
				numericUpDownMaxLabels.Enabled = false;
			}
		}

		/// <summary>
		/// Reads the adapter stored by Init, so Init must have run first.
		/// </summary>
		internal void OnUpdateControls() {
			IsUpdating = true;

			// An empty adapter only disables the radios and their panel; their checked state is
			// left as it was.
			if(adapter.IsEmpty()) {
				radioButtonAll.Enabled = false;
				radioButtonMarked.Enabled = false;
				radioButtonNone.Enabled = false;
				showLabelsForPanel.Enabled = false;
			} else {
				// Each assignment can raise CheckedChanged, and the IsUpdating flag set above
				// makes those handlers skip writing to the adapter.
				radioButtonAll.Checked = adapter.LabelVisibility == LabelVisibility.All;
				radioButtonMarked.Checked = adapter.LabelVisibility == LabelVisibility.Marked;
				radioButtonNone.Checked = adapter.LabelVisibility == LabelVisibility.None;
				bool otherLabelsVisible = adapter.AreOtherVisibleLabels();
				bool labelWellDefined = adapter.LabelColumn.IsValid;
				// The radio group stays usable if either condition holds; for example, an invalid
				// label column with other labels visible still leaves it enabled.
				showLabelsForPanel.Enabled = labelWellDefined || otherLabelsVisible;
			}

			if (adapter.IsScatterLayer()) {
				// With tiled markers on, the values are still loaded but all four scatter options
				// are disabled.
				bool overlappingScatterplotGrid = adapter.IsTiledMarkersOn;
				maxNumbersOfLabelsLabel.Enabled = !overlappingScatterplotGrid;
				// NumericUpDown rejects values outside its Minimum to Maximum range (Maximum is
				// 200, or 3000 with the toggle), so the adapter's count must fall inside it.
				numericUpDownMaxLabels.Value = adapter.MaxNumberOfLabels;
				numericUpDownMaxLabels.Enabled = !overlappingScatterplotGrid;
				// Any layout other than Center shows as unchecked.
				layoutCenteredCheckbox.Checked = adapter.MarkerLabelLayout == MarkerLabelLayout.Center;
				layoutCenteredCheckbox.Enabled = !overlappingScatterplotGrid;
				showEmptyLabelsCheckBox.Checked = adapter.ShowEmptyLabels;
				showEmptyLabelsCheckBox.Enabled = !overlappingScatterplotGrid;
            }
            IsUpdating = false;
        }

		private void SetLabelVisibility(LabelVisibility labelVisibility) {
			if(adapter.LabelVisibility != labelVisibility) {
				adapter.LabelVisibility = labelVisibility;
			}
		}

		private void RadioButtonAll_CheckedChanged(object sender, EventArgs e) {
			if(IsUpdating) return;
			SetLabelVisibility(LabelVisibility.All);
		}

		private void RadioButtonMarked_CheckedChanged(object sender, EventArgs e) {
			if(IsUpdating) return;
			SetLabelVisibility(LabelVisibility.Marked);
		}

		private void RadioButtonNone_CheckedChanged(object sender, EventArgs e) {
			if(IsUpdating) return;
			SetLabelVisibility(LabelVisibility.None);
		}

		private void NumericUpDownMaxLabels_ValueChanged(object sender, EventArgs e) {
			if(IsUpdating) return;

			// The decimal value is cast to int before it is compared and stored.
			if (adapter.MaxNumberOfLabels != (int)numericUpDownMaxLabels.Value)
				adapter.MaxNumberOfLabels = (int)numericUpDownMaxLabels.Value;
		}

		private void LabelCenteredCheckbox_CheckedChanged(object sender, EventArgs e) {
			if(IsUpdating)
				return;

			// Unchecking always maps to Auto, whatever layout the adapter held before it was set
			// to Center.
			adapter.MarkerLabelLayout = layoutCenteredCheckbox.Checked ? MarkerLabelLayout.Center : MarkerLabelLayout.Auto;
		}

		private void ShowEmptyLabelsCheckBox_CheckedChanged(object sender, EventArgs e) {
			if(IsUpdating)
				return;

			adapter.ShowEmptyLabels = showEmptyLabelsCheckBox.Checked;
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LabelVisibilityControl));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.maxNumbersOfLabelsLabel = new System.Windows.Forms.Label();
			this.showLabelsForPanel = new System.Windows.Forms.Panel();
			this.radioButtonNone = new System.Windows.Forms.RadioButton();
			this.radioButtonAll = new System.Windows.Forms.RadioButton();
			this.radioButtonMarked = new System.Windows.Forms.RadioButton();
			this.panel2 = new System.Windows.Forms.Panel();
			this.showEmptyLabelsCheckBox = new System.Windows.Forms.CheckBox();
			this.numericUpDownMaxLabels = new System.Windows.Forms.NumericUpDown();
			this.layoutCenteredCheckbox = new System.Windows.Forms.CheckBox();
			this.showLabelsForLabel = new System.Windows.Forms.Label();
			this.tableLayoutPanel1.SuspendLayout();
			this.showLabelsForPanel.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxLabels)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.maxNumbersOfLabelsLabel, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.showLabelsForPanel, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.panel2, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.showLabelsForLabel, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// maxNumbersOfLabelsLabel
			// 
			resources.ApplyResources(this.maxNumbersOfLabelsLabel, "maxNumbersOfLabelsLabel");
			this.maxNumbersOfLabelsLabel.ImageKey = Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			this.maxNumbersOfLabelsLabel.Name = "maxNumbersOfLabelsLabel";
			// 
			// showLabelsForPanel
			// 
			resources.ApplyResources(this.showLabelsForPanel, "showLabelsForPanel");
			this.showLabelsForPanel.Controls.Add(this.radioButtonNone);
			this.showLabelsForPanel.Controls.Add(this.radioButtonAll);
			this.showLabelsForPanel.Controls.Add(this.radioButtonMarked);
			this.showLabelsForPanel.Name = "showLabelsForPanel";
			// 
			// radioButtonNone
			// 
			resources.ApplyResources(this.radioButtonNone, "radioButtonNone");
			this.radioButtonNone.ImageKey = Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			this.radioButtonNone.Name = "radioButtonNone";
			this.radioButtonNone.UseVisualStyleBackColor = true;
			this.radioButtonNone.CheckedChanged += new System.EventHandler(this.RadioButtonNone_CheckedChanged);
			// 
			// radioButtonAll
			// 
			resources.ApplyResources(this.radioButtonAll, "radioButtonAll");
			this.radioButtonAll.ImageKey = Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			this.radioButtonAll.Name = "radioButtonAll";
			this.radioButtonAll.UseVisualStyleBackColor = true;
			this.radioButtonAll.CheckedChanged += new System.EventHandler(this.RadioButtonAll_CheckedChanged);
			// 
			// radioButtonMarked
			// 
			resources.ApplyResources(this.radioButtonMarked, "radioButtonMarked");
			this.radioButtonMarked.ImageKey = Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			this.radioButtonMarked.Name = "radioButtonMarked";
			this.radioButtonMarked.UseVisualStyleBackColor = true;
			this.radioButtonMarked.CheckedChanged += new System.EventHandler(this.RadioButtonMarked_CheckedChanged);
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Controls.Add(this.showEmptyLabelsCheckBox);
			this.panel2.Controls.Add(this.numericUpDownMaxLabels);
			this.panel2.Controls.Add(this.layoutCenteredCheckbox);
			this.panel2.Name = "panel2";
			// 
			// showEmptyLabelsCheckBox
			// 
			resources.ApplyResources(this.showEmptyLabelsCheckBox, "showEmptyLabelsCheckBox");
			this.showEmptyLabelsCheckBox.ImageKey = Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			this.showEmptyLabelsCheckBox.Name = "showEmptyLabelsCheckBox";
			this.showEmptyLabelsCheckBox.UseVisualStyleBackColor = true;
			this.showEmptyLabelsCheckBox.CheckedChanged += new System.EventHandler(this.ShowEmptyLabelsCheckBox_CheckedChanged);
			// 
			// numericUpDownMaxLabels
			// 
			resources.ApplyResources(this.numericUpDownMaxLabels, "numericUpDownMaxLabels");
			this.numericUpDownMaxLabels.Maximum = new decimal(new int[] {
            200,
            0,
            0,
            0});
			this.numericUpDownMaxLabels.Name = "numericUpDownMaxLabels";
			this.numericUpDownMaxLabels.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.numericUpDownMaxLabels.ValueChanged += new System.EventHandler(this.NumericUpDownMaxLabels_ValueChanged);
			// 
			// layoutCenteredCheckbox
			// 
			resources.ApplyResources(this.layoutCenteredCheckbox, "layoutCenteredCheckbox");
			this.layoutCenteredCheckbox.ImageKey = Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			this.layoutCenteredCheckbox.Name = "layoutCenteredCheckbox";
			this.layoutCenteredCheckbox.UseVisualStyleBackColor = true;
			this.layoutCenteredCheckbox.CheckedChanged += new System.EventHandler(this.LabelCenteredCheckbox_CheckedChanged);
			// 
			// showLabelsForLabel
			// 
			resources.ApplyResources(this.showLabelsForLabel, "showLabelsForLabel");
			this.showLabelsForLabel.ImageKey = Elteno.Dxp.Forms.Properties.Resources.EmptyCellText;
			this.showLabelsForLabel.Name = "showLabelsForLabel";
			// 
			// LabelVisibilityControl
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.tableLayoutPanel1);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.showLabelsForPanel.ResumeLayout(false);
			this.showLabelsForPanel.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxLabels)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

	}
}
