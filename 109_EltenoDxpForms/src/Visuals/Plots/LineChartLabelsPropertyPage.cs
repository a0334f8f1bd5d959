/*
 * Keeps a line chart's label settings and the controls of this page in step, in both directions. A
 * property trigger on four chart properties calls UpdateControls whenever any of them changes.
 * OnUpdateControls then copies the chart's values into the check boxes, the radio buttons and the
 * numeric box. Each control handler returns early while IsUpdating is set, so values written
 * during a refresh are not pushed back to the chart. Otherwise the handler writes the user's
 * choice to the chart, which raises the trigger again and refreshes the page.
 */
namespace Elteno.Dxp.Forms.Visuals.Plots {
	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// A property page for configuring labels for a <see cref="Elteno.Dxp.Application.Visuals.LineChart"/>.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class LineChartLabelsPropertyPage : PropertyPage {
		/// <summary>
		/// The chart read by OnUpdateControls and written by the handlers; set to null when the
		/// page is disposed.
		/// </summary>
		private Elteno.Dxp.Application.Visuals.LineChart plot;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox showLabelsForGroupBox;
		private System.Windows.Forms.RadioButton radioButtonAll;
		private System.Windows.Forms.RadioButton radioButtonNone;
		private System.Windows.Forms.RadioButton radioButtonMarked;
		private System.Windows.Forms.NumericUpDown numericUpDownMaxLabels;
		private System.Windows.Forms.Label maxNumberOfLabel;
		private System.Windows.Forms.GroupBox showInLabelsGroupBox;
		private System.Windows.Forms.CheckBox markerLabelsCheckBox;
		private System.Windows.Forms.CheckBox lineLabelsCheckBox;
	
		/// <summary>
		/// Private default constructor to prevent its usage.
		/// </summary>
		private LineChartLabelsPropertyPage() {
			InitializeComponent();
		}
	
		/// <summary>
		/// Initializes a new instance of the <see cref="LineChartLabelsPropertyPage"/> class.
		/// </summary>
		/// <param name="plot">The plot whose properties are to be configured in this
		/// property page.</param>
		/// <param name="topicId">The topic id of the property page.</param>
		/// <exception cref="ArgumentNullException">plot is null</exception>
		public LineChartLabelsPropertyPage(Elteno.Dxp.Application.Visuals.LineChart plot, string topicId) : base(topicId) {
			Robustness.ValidateArgumentNotNull("plot", plot);

			this.plot = plot;

			// Controls must exist before the trigger is registered and before UpdateControls
			// writes into them.
			InitializeComponent();
			// Changes to any of these four properties, including those made by this page's own
			// handlers, re-run UpdateControls.
			EventManager.AddEventHandler(new ExternalEventHandler(UpdateControls), 
				Trigger.CreatePropertyTrigger(plot, LineChart.PropertyNames.ShowLineLabels, 
					LineChart.PropertyNames.ShowMarkerLabels, 
					LineChart.PropertyNames.LabelVisibility,
					LineChart.PropertyNames.MaxNumberOfLabels
				)
			);

			// Fills the controls once with the chart's current values, since the trigger fires
			// only on later changes.
			UpdateControls();
		}

		/// <summary>
		/// Disposes the specified object.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (this.components != null) {
					this.components.Dispose();
				}
				this.plot = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates all controls.
		/// </summary>
		protected override void OnUpdateControls() {
			base.OnUpdateControls();

			lineLabelsCheckBox.Checked = plot.ShowLineLabels;
			markerLabelsCheckBox.Checked = plot.ShowMarkerLabels;

			// At most one of the three comparisons is true; if LabelVisibility holds any other
			// value, all three buttons end unchecked.
			radioButtonAll.Checked = plot.LabelVisibility == LabelVisibility.All;
			radioButtonMarked.Checked = plot.LabelVisibility == LabelVisibility.Marked;
			radioButtonNone.Checked = plot.LabelVisibility == LabelVisibility.None;

			// The value must lie within the control's Minimum..Maximum range (the designer sets
			// Maximum to 200), or this assignment throws.
			numericUpDownMaxLabels.Value = plot.MaxNumberOfLabels;

			// The visibility choice is greyed out when neither line labels nor marker labels are
			// shown, because then it has nothing to apply to.
			if ((!(plot.ShowLineLabels)) && ( !(plot.ShowMarkerLabels))) {
				this.showLabelsForGroupBox.Enabled = false;
			} else {
				this.showLabelsForGroupBox.Enabled = true;
			}
		}

		#region Event handlers

		private void lineLabelsCheckBox_CheckedChanged(object sender, System.EventArgs e) {
			// Skips the write-back while the page is copying chart values into its controls.
			if (IsUpdating) {
				return;
			}

			// Assigning only on a real difference avoids a property change, and the refresh it
			// triggers, when the value already matches.
			if (plot.ShowLineLabels != lineLabelsCheckBox.Checked) {
				plot.ShowLineLabels = lineLabelsCheckBox.Checked;
			}
		}

		private void markerLabelsCheckBox_CheckedChanged(object sender, System.EventArgs e) {
			if (IsUpdating) {
				return;
			}

			if (plot.ShowMarkerLabels != markerLabelsCheckBox.Checked) {
				plot.ShowMarkerLabels = markerLabelsCheckBox.Checked;
			}
		}

		private void radioButtonAll_CheckedChanged(object sender, System.EventArgs e) {
			if (IsUpdating) {
				return;
			}

			if (plot.LabelVisibility != LabelVisibility.All) {
				plot.LabelVisibility = LabelVisibility.All;
			}
		}

		private void radioButtonMarked_CheckedChanged(object sender, System.EventArgs e) {
			if (IsUpdating) {
				return;
			}

			if (plot.LabelVisibility != LabelVisibility.Marked) {
				plot.LabelVisibility = LabelVisibility.Marked;
			}
		}

		private void radioButtonNone_CheckedChanged(object sender, System.EventArgs e) {
			if (IsUpdating) {
				return;
			}

			if (plot.LabelVisibility != LabelVisibility.None) {
				plot.LabelVisibility = LabelVisibility.None;
			}
		}

		/// <summary>
		/// The (int) cast drops any fractional part of the decimal Value before it is compared and
		/// stored.
		/// </summary>
		private void numericUpDownMaxLabels_ValueChanged(object sender, System.EventArgs e) {
			if (IsUpdating) {
				return;
			}

			if (plot.MaxNumberOfLabels != (int)numericUpDownMaxLabels.Value) {
				plot.MaxNumberOfLabels = (int)numericUpDownMaxLabels.Value;
			}
		}

		#endregion Event handlers

		#region Component Designer generated code

		/// <summary>
		/// Creates the controls, applies the layout and texts from the resources and wires the
		/// handlers; the numeric box starts at 100 with Maximum 200.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LineChartLabelsPropertyPage));
			this.showLabelsForGroupBox = new System.Windows.Forms.GroupBox();
			this.radioButtonAll = new System.Windows.Forms.RadioButton();
			this.radioButtonNone = new System.Windows.Forms.RadioButton();
			this.radioButtonMarked = new System.Windows.Forms.RadioButton();
			this.numericUpDownMaxLabels = new System.Windows.Forms.NumericUpDown();
			this.maxNumberOfLabel = new System.Windows.Forms.Label();
			this.showInLabelsGroupBox = new System.Windows.Forms.GroupBox();
			this.markerLabelsCheckBox = new System.Windows.Forms.CheckBox();
			this.lineLabelsCheckBox = new System.Windows.Forms.CheckBox();
			this.showLabelsForGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxLabels)).BeginInit();
			this.showInLabelsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// showLabelsForGroupBox
			// 
			this.showLabelsForGroupBox.Controls.Add(this.radioButtonAll);
			this.showLabelsForGroupBox.Controls.Add(this.radioButtonNone);
			this.showLabelsForGroupBox.Controls.Add(this.radioButtonMarked);
			resources.ApplyResources(this.showLabelsForGroupBox, "showLabelsForGroupBox");
			this.showLabelsForGroupBox.Name = "showLabelsForGroupBox";
			this.showLabelsForGroupBox.TabStop = false;
			// 
			// radioButtonAll
			// 
			resources.ApplyResources(this.radioButtonAll, "radioButtonAll");
			this.radioButtonAll.Name = "radioButtonAll";
			this.radioButtonAll.UseVisualStyleBackColor = true;
			this.radioButtonAll.CheckedChanged += new System.EventHandler(this.radioButtonAll_CheckedChanged);
			// 
			// radioButtonNone
			// 
			resources.ApplyResources(this.radioButtonNone, "radioButtonNone");
			this.radioButtonNone.Name = "radioButtonNone";
			this.radioButtonNone.UseVisualStyleBackColor = true;
			this.radioButtonNone.CheckedChanged += new System.EventHandler(this.radioButtonNone_CheckedChanged);
			// 
			// radioButtonMarked
			// 
			resources.ApplyResources(this.radioButtonMarked, "radioButtonMarked");
			this.radioButtonMarked.Name = "radioButtonMarked";
			this.radioButtonMarked.UseVisualStyleBackColor = true;
			this.radioButtonMarked.CheckedChanged += new System.EventHandler(this.radioButtonMarked_CheckedChanged);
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
			this.numericUpDownMaxLabels.ValueChanged += new System.EventHandler(this.numericUpDownMaxLabels_ValueChanged);
			// 
			// maxNumberOfLabel
			// 
			resources.ApplyResources(this.maxNumberOfLabel, "maxNumberOfLabel");
			this.maxNumberOfLabel.Name = "maxNumberOfLabel";
			// 
			// showInLabelsGroupBox
			// 
			this.showInLabelsGroupBox.Controls.Add(this.markerLabelsCheckBox);
			this.showInLabelsGroupBox.Controls.Add(this.lineLabelsCheckBox);
			resources.ApplyResources(this.showInLabelsGroupBox, "showInLabelsGroupBox");
			this.showInLabelsGroupBox.Name = "showInLabelsGroupBox";
			this.showInLabelsGroupBox.TabStop = false;
			// 
			// markerLabelsCheckBox
			// 
			resources.ApplyResources(this.markerLabelsCheckBox, "markerLabelsCheckBox");
			this.markerLabelsCheckBox.Name = "markerLabelsCheckBox";
			this.markerLabelsCheckBox.UseVisualStyleBackColor = true;
			this.markerLabelsCheckBox.CheckedChanged += new System.EventHandler(this.markerLabelsCheckBox_CheckedChanged);
			// 
			// lineLabelsCheckBox
			// 
			resources.ApplyResources(this.lineLabelsCheckBox, "lineLabelsCheckBox");
			this.lineLabelsCheckBox.Name = "lineLabelsCheckBox";
			this.lineLabelsCheckBox.UseVisualStyleBackColor = true;
			this.lineLabelsCheckBox.CheckedChanged += new System.EventHandler(this.lineLabelsCheckBox_CheckedChanged);
			// 
			// LineChartLabelsPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.showInLabelsGroupBox);
			this.Controls.Add(this.showLabelsForGroupBox);
			this.Controls.Add(this.numericUpDownMaxLabels);
			this.Controls.Add(this.maxNumberOfLabel);
			this.Name = "LineChartLabelsPropertyPage";
			this.showLabelsForGroupBox.ResumeLayout(false);
			this.showLabelsForGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxLabels)).EndInit();
			this.showInLabelsGroupBox.ResumeLayout(false);
			this.showInLabelsGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
