/*
 * Keeps a set of radio buttons, check boxes and numeric spinners in step with a bar chart's label
 * settings, and writes the user's edits back to that chart. The public constructor stores the
 * chart and builds the controls. It then registers a handler on the chart's label properties and
 * StackMode that refreshes the page, and loads the current values. OnUpdateControls copies each
 * chart property into its control and sets which controls are enabled. Each control handler
 * returns early while the base page reports IsUpdating, so values copied in during a refresh are
 * not written back. Otherwise a handler assigns to the chart only when the value differs, and that
 * change returns through the property trigger as another refresh.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Represents the Labels settings for the BarChart represented by this page.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class BarChartLabelsPropertyPage : PropertyPage
	{
		/// <summary>
		/// The chart being edited; dereferenced by every handler and by OnUpdateControls, and
		/// cleared on dispose.
		/// </summary>
		private Elteno.Dxp.Application.Visuals.BarChart plot;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.GroupBox groupBoxLabelOrientation;
		private System.Windows.Forms.RadioButton radioButtonHorizontal;
		private System.Windows.Forms.RadioButton radioButtonVertical;
		private System.Windows.Forms.GroupBox groupBoxShowLabels;
		private System.Windows.Forms.RadioButton radioButtonAll;
		private System.Windows.Forms.RadioButton radioButtonNone;
		private System.Windows.Forms.RadioButton radioButtonMarked;
		private System.Windows.Forms.NumericUpDown numericUpDownMaxLabels;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown numericUpDownPercentageDecimalDigits;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBoxLabelTypes;
		private System.Windows.Forms.RadioButton radioButtonValue;
		private System.Windows.Forms.RadioButton radioButtonPercentage;
		private System.Windows.Forms.CheckBox checkBoxBarSegments;
		private System.Windows.Forms.CheckBox checkBoxCompleteBar;
		private System.Windows.Forms.Panel panelLabelProperties;

		/// <summary>
		/// Only builds the controls and leaves plot null, which OnUpdateControls and the control
		/// handlers dereference.
		/// </summary>
		private BarChartLabelsPropertyPage()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BarChartLabelsPropertyPage"/> class.
		/// </summary>
		/// <param name="plot">The bar chart with labels settings to display.</param>
		/// <param name="topicId">The help topic string.</param>
		public BarChartLabelsPropertyPage(Elteno.Dxp.Application.Visuals.BarChart plot, string topicId)
			: base(topicId)
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("plot", plot);

			this.plot = plot;

			// Must run before the handler is registered and before UpdateControls, since both
			// touch the control fields.
			this.InitializeComponent();

			// StackMode is watched along with the label properties because it decides whether the
			// segment options are enabled.
			EventManager.AddEventHandler(delegate
			{
				this.UpdateControls();
			}, Trigger.CreatePropertyTrigger(
				this.plot,
				Elteno.Dxp.Application.Visuals.BarChart.PropertyNames.LabelVisibility,
				Elteno.Dxp.Application.Visuals.BarChart.PropertyNames.LabelOrientation,
				Elteno.Dxp.Application.Visuals.BarChart.PropertyNames.MaxNumberOfLabels,
				Elteno.Dxp.Application.Visuals.BarChart.PropertyNames.LabelPercentageDecimalDigits,
				Elteno.Dxp.Application.Visuals.BarChart.PropertyNames.LabelCompleteBar,
				Elteno.Dxp.Application.Visuals.BarChart.PropertyNames.LabelSegments,
				Elteno.Dxp.Application.Visuals.BarChart.PropertyNames.SegmentLabelInformationType,
				Elteno.Dxp.Application.Visuals.BarChart.PropertyNames.StackMode)
			);

			// Initial sync replaces the designer defaults, such as 100 maximum labels, 5 decimal
			// digits and Percentage checked.
			this.UpdateControls();
		}

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		/// <param name="disposing"><c>True</c> if managed resources should be disposed; otherwise <c>false</c>.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
					this.components = null;
				}

				// Releases the chart reference so the page no longer refers to it after disposal.
				this.plot = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Called when the controls should be updated.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			// Each button is set from an equality test, so for these three visibility values
			// exactly one button ends up checked.
			this.radioButtonNone.Checked = this.plot.LabelVisibility == LabelVisibility.None;
			this.radioButtonMarked.Checked = this.plot.LabelVisibility == LabelVisibility.Marked;
			this.radioButtonAll.Checked = this.plot.LabelVisibility == LabelVisibility.All;

			this.radioButtonHorizontal.Checked = this.plot.LabelOrientation == LabelOrientation.Horizontal;
			this.radioButtonVertical.Checked = this.plot.LabelOrientation == LabelOrientation.Vertical;

			// NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum,
			// which the designer sets to 0..200 here and 0..6 for the decimal digits.
			this.numericUpDownMaxLabels.Value = this.plot.MaxNumberOfLabels;

			this.numericUpDownPercentageDecimalDigits.Value = this.plot.LabelPercentageDecimalDigits;

			this.checkBoxCompleteBar.Checked = this.plot.LabelCompleteBar;

			this.checkBoxBarSegments.Checked = this.plot.LabelSegments;

			this.radioButtonPercentage.Checked = this.plot.SegmentLabelInformationType == LabelInformationType.Percentage;
			this.radioButtonValue.Checked = this.plot.SegmentLabelInformationType == LabelInformationType.Value;

			// Choosing None disables the other settings but still loads their values, so they
			// reappear unchanged when labels are turned back on.
			this.groupBoxLabelOrientation.Enabled = !this.radioButtonNone.Checked;
			this.groupBoxLabelTypes.Enabled = !this.radioButtonNone.Checked;
			this.panelLabelProperties.Enabled = !this.radioButtonNone.Checked;

			// For example, if StackMode is None and LabelSegments is true, the segments box is
			// checked but disabled, so Percentage and Value are both disabled.
			this.checkBoxBarSegments.Enabled = this.plot.StackMode != Elteno.Dxp.Application.Visuals.StackMode.None;
			this.radioButtonPercentage.Enabled = this.checkBoxBarSegments.Checked && this.checkBoxBarSegments.Enabled;
			this.radioButtonValue.Enabled = this.checkBoxBarSegments.Checked && this.checkBoxBarSegments.Enabled;
		}

		private void radioButtonAll_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			// Assigning only on a real difference keeps the chart from receiving a set of the
			// value it already holds.
			if (this.plot.LabelVisibility != LabelVisibility.All)
			{
				this.plot.LabelVisibility = LabelVisibility.All;
			}
		}

		private void radioButtonMarked_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			if (this.plot.LabelVisibility != LabelVisibility.Marked)
			{
				this.plot.LabelVisibility = LabelVisibility.Marked;
			}
		}

		private void radioButtonNone_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			if (this.plot.LabelVisibility != LabelVisibility.None)
			{
				this.plot.LabelVisibility = LabelVisibility.None;
			}
		}

		private void radioButtonHorizontal_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			if (this.plot.LabelOrientation != LabelOrientation.Horizontal)
			{
				this.plot.LabelOrientation = LabelOrientation.Horizontal;
			}
		}

		private void radioButtonVertical_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			if (this.plot.LabelOrientation != LabelOrientation.Vertical)
			{
				this.plot.LabelOrientation = LabelOrientation.Vertical;
			}
		}

		private void numericUpDownMaxLabels_ValueChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			// The decimal spinner value is cast to int before comparing and assigning, matching
			// the chart's integer property.
			if (this.plot.MaxNumberOfLabels != (int)this.numericUpDownMaxLabels.Value)
			{
				this.plot.MaxNumberOfLabels = (int)this.numericUpDownMaxLabels.Value;
			}
		}

		private void numericUpDownPercentageDecimalDigits_ValueChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			// Same compare-then-assign pattern as the maximum-labels spinner, with the spinner
			// limited to 0..6 digits.
			if (this.plot.LabelPercentageDecimalDigits != (int)this.numericUpDownPercentageDecimalDigits.Value)
			{
				this.plot.LabelPercentageDecimalDigits = (int)this.numericUpDownPercentageDecimalDigits.Value;
			}
		}

		private void checkBoxCompleteBar_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			// The check box state maps directly to the boolean chart property.
			if (this.plot.LabelCompleteBar != this.checkBoxCompleteBar.Checked)
			{
				this.plot.LabelCompleteBar = this.checkBoxCompleteBar.Checked;
			}
		}

		private void checkBoxBarSegments_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			// Changing this also changes whether Percentage and Value are enabled, once the
			// resulting refresh runs OnUpdateControls.
			if (this.plot.LabelSegments != this.checkBoxBarSegments.Checked)
			{
				this.plot.LabelSegments = this.checkBoxBarSegments.Checked;
			}
		}

		private void radioButtonPercentage_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			// Segment label type is only reachable while segment labels are on and the chart is
			// stacked, since otherwise these buttons are disabled.
			if (this.plot.SegmentLabelInformationType != LabelInformationType.Percentage)
			{
				this.plot.SegmentLabelInformationType = LabelInformationType.Percentage;
			}
		}

		private void radioButtonValue_CheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}

			if (this.plot.SegmentLabelInformationType != LabelInformationType.Value)
			{
				this.plot.SegmentLabelInformationType = LabelInformationType.Value;
			}
		}

		#region Component Designer generated code

		/// <summary>
		/// Designer-built layout: sets the spinner limits and initial values before wiring their
		/// ValueChanged handlers, so those initial assignments reach no handler.
		/// </summary>
		private void InitializeComponent()
		{
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BarChartLabelsPropertyPage));
		this.groupBoxLabelOrientation = new System.Windows.Forms.GroupBox();
		this.radioButtonHorizontal = new System.Windows.Forms.RadioButton();
		this.radioButtonVertical = new System.Windows.Forms.RadioButton();
		this.groupBoxShowLabels = new System.Windows.Forms.GroupBox();
		this.radioButtonAll = new System.Windows.Forms.RadioButton();
		this.radioButtonNone = new System.Windows.Forms.RadioButton();
		this.radioButtonMarked = new System.Windows.Forms.RadioButton();
		this.numericUpDownMaxLabels = new System.Windows.Forms.NumericUpDown();
		this.label1 = new System.Windows.Forms.Label();
		this.numericUpDownPercentageDecimalDigits = new System.Windows.Forms.NumericUpDown();
		this.label3 = new System.Windows.Forms.Label();
		this.groupBoxLabelTypes = new System.Windows.Forms.GroupBox();
		this.radioButtonValue = new System.Windows.Forms.RadioButton();
		this.radioButtonPercentage = new System.Windows.Forms.RadioButton();
		this.checkBoxBarSegments = new System.Windows.Forms.CheckBox();
		this.checkBoxCompleteBar = new System.Windows.Forms.CheckBox();
		this.panelLabelProperties = new System.Windows.Forms.Panel();
		this.groupBoxLabelOrientation.SuspendLayout();
		this.groupBoxShowLabels.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxLabels)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownPercentageDecimalDigits)).BeginInit();
		this.groupBoxLabelTypes.SuspendLayout();
		this.panelLabelProperties.SuspendLayout();
		this.SuspendLayout();
		// 
		// groupBoxLabelOrientation
		// 
		this.groupBoxLabelOrientation.Controls.Add(this.radioButtonHorizontal);
		this.groupBoxLabelOrientation.Controls.Add(this.radioButtonVertical);
		resources.ApplyResources(this.groupBoxLabelOrientation, "groupBoxLabelOrientation");
		this.groupBoxLabelOrientation.Name = "groupBoxLabelOrientation";
		this.groupBoxLabelOrientation.TabStop = false;
		// 
		// radioButtonHorizontal
		// 
		resources.ApplyResources(this.radioButtonHorizontal, "radioButtonHorizontal");
		this.radioButtonHorizontal.Name = "radioButtonHorizontal";
		this.radioButtonHorizontal.UseVisualStyleBackColor = true;
		this.radioButtonHorizontal.CheckedChanged += new System.EventHandler(this.radioButtonHorizontal_CheckedChanged);
		// 
		// radioButtonVertical
		// 
		resources.ApplyResources(this.radioButtonVertical, "radioButtonVertical");
		this.radioButtonVertical.Name = "radioButtonVertical";
		this.radioButtonVertical.UseVisualStyleBackColor = true;
		this.radioButtonVertical.CheckedChanged += new System.EventHandler(this.radioButtonVertical_CheckedChanged);
		// 
		// groupBoxShowLabels
		// 
		this.groupBoxShowLabels.Controls.Add(this.radioButtonAll);
		this.groupBoxShowLabels.Controls.Add(this.radioButtonNone);
		this.groupBoxShowLabels.Controls.Add(this.radioButtonMarked);
		resources.ApplyResources(this.groupBoxShowLabels, "groupBoxShowLabels");
		this.groupBoxShowLabels.Name = "groupBoxShowLabels";
		this.groupBoxShowLabels.TabStop = false;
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
		// label1
		// 
		resources.ApplyResources(this.label1, "label1");
		this.label1.Name = "label1";
		// 
		// numericUpDownPercentageDecimalDigits
		// 
		resources.ApplyResources(this.numericUpDownPercentageDecimalDigits, "numericUpDownPercentageDecimalDigits");
		this.numericUpDownPercentageDecimalDigits.Maximum = new decimal(new int[] {
                6,
                0,
                0,
                0});
		this.numericUpDownPercentageDecimalDigits.Name = "numericUpDownPercentageDecimalDigits";
		this.numericUpDownPercentageDecimalDigits.Value = new decimal(new int[] {
                5,
                0,
                0,
                0});
		this.numericUpDownPercentageDecimalDigits.ValueChanged += new System.EventHandler(this.numericUpDownPercentageDecimalDigits_ValueChanged);
		// 
		// label3
		// 
		resources.ApplyResources(this.label3, "label3");
		this.label3.Name = "label3";
		// 
		// groupBoxLabelTypes
		// 
		this.groupBoxLabelTypes.Controls.Add(this.radioButtonValue);
		this.groupBoxLabelTypes.Controls.Add(this.radioButtonPercentage);
		this.groupBoxLabelTypes.Controls.Add(this.checkBoxBarSegments);
		this.groupBoxLabelTypes.Controls.Add(this.checkBoxCompleteBar);
		resources.ApplyResources(this.groupBoxLabelTypes, "groupBoxLabelTypes");
		this.groupBoxLabelTypes.Name = "groupBoxLabelTypes";
		this.groupBoxLabelTypes.TabStop = false;
		// 
		// radioButtonValue
		// 
		resources.ApplyResources(this.radioButtonValue, "radioButtonValue");
		this.radioButtonValue.Name = "radioButtonValue";
		this.radioButtonValue.UseVisualStyleBackColor = true;
		this.radioButtonValue.CheckedChanged += new System.EventHandler(this.radioButtonValue_CheckedChanged);
		// 
		// radioButtonPercentage
		// 
		resources.ApplyResources(this.radioButtonPercentage, "radioButtonPercentage");
		this.radioButtonPercentage.Checked = true;
		this.radioButtonPercentage.Name = "radioButtonPercentage";
		this.radioButtonPercentage.TabStop = true;
		this.radioButtonPercentage.UseVisualStyleBackColor = true;
		this.radioButtonPercentage.CheckedChanged += new System.EventHandler(this.radioButtonPercentage_CheckedChanged);
		// 
		// checkBoxBarSegments
		// 
		resources.ApplyResources(this.checkBoxBarSegments, "checkBoxBarSegments");
		this.checkBoxBarSegments.Name = "checkBoxBarSegments";
		this.checkBoxBarSegments.UseVisualStyleBackColor = true;
		this.checkBoxBarSegments.CheckedChanged += new System.EventHandler(this.checkBoxBarSegments_CheckedChanged);
		// 
		// checkBoxCompleteBar
		// 
		resources.ApplyResources(this.checkBoxCompleteBar, "checkBoxCompleteBar");
		this.checkBoxCompleteBar.Name = "checkBoxCompleteBar";
		this.checkBoxCompleteBar.UseVisualStyleBackColor = true;
		this.checkBoxCompleteBar.CheckedChanged += new System.EventHandler(this.checkBoxCompleteBar_CheckedChanged);
		// 
		// panelLabelProperties
		// 
		this.panelLabelProperties.Controls.Add(this.label1);
		this.panelLabelProperties.Controls.Add(this.numericUpDownMaxLabels);
		this.panelLabelProperties.Controls.Add(this.numericUpDownPercentageDecimalDigits);
		this.panelLabelProperties.Controls.Add(this.label3);
		resources.ApplyResources(this.panelLabelProperties, "panelLabelProperties");
		this.panelLabelProperties.Name = "panelLabelProperties";
		// 
		// $this
		// 
		resources.ApplyResources(this, "$this");
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.Controls.Add(this.panelLabelProperties);
		this.Controls.Add(this.groupBoxLabelTypes);
		this.Controls.Add(this.groupBoxLabelOrientation);
		this.Controls.Add(this.groupBoxShowLabels);
		this.Name = "BarChartLabelsPropertyPage";
		this.groupBoxLabelOrientation.ResumeLayout(false);
		this.groupBoxLabelOrientation.PerformLayout();
		this.groupBoxShowLabels.ResumeLayout(false);
		this.groupBoxShowLabels.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownMaxLabels)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.numericUpDownPercentageDecimalDigits)).EndInit();
		this.groupBoxLabelTypes.ResumeLayout(false);
		this.groupBoxLabelTypes.PerformLayout();
		this.panelLabelProperties.ResumeLayout(false);
		this.panelLabelProperties.PerformLayout();
		this.ResumeLayout(false);

		}

		#endregion
	}
}
