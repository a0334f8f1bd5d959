/*
 * Binds a bullet graph miniature's value axis, comparative value expression, two colors and
 * scaling options to the controls of one property page. The constructor connects each control to
 * its part of the model, registers UpdateControls for three triggers, and lays out the scale area
 * differently when the model is in a text area. OnUpdateControls copies model state into the
 * controls. The change handlers write it back, and the scaling handlers return early while
 * IsUpdating is set, so a refresh is not echoed into the model.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
	[DoNotUseOutsideAssembly]
	internal class BulletGraphAxesPropertyPage : PropertyPage
	{
		private readonly BulletGraphMiniatureVisualization model;

		#region Component Code

		private System.ComponentModel.IContainer components = null;

		private AxisTrayControl comparativeValueAxisTrayControl;
		private System.Windows.Forms.Label targetAxisLabel;
		private AxisTrayControl valueAxisTrayControl;
		private System.Windows.Forms.Label measureAxisLabel;
		private System.Windows.Forms.Label measureColorLabel;
		private ColorComboBox valueColorComboBox;
		private System.Windows.Forms.Label targetColorLabel;
		private ColorComboBox comparativeValueColorComboBox;
		private System.Windows.Forms.Panel scalingPanel;
		private System.Windows.Forms.Label scalingLabel;
		private System.Windows.Forms.RadioButton multipleScalesRadioButton;
		private System.Windows.Forms.RadioButton oneScaleRadioButton;
		private System.Windows.Forms.Panel scalePanel;
		private System.Windows.Forms.GroupBox scaleGroupBox;
		private System.Windows.Forms.CheckBox reverseScaleCheckBox;
		private System.Windows.Forms.GroupBox rangeGroupBox;
		private AxisRangeControl rangeControl;
		private System.Windows.Forms.GroupBox scaleLabelsGroupBox;
		private AxisScaleLabelsControl axisScaleLabelsControl;

		#endregion

		public BulletGraphAxesPropertyPage(BulletGraphMiniatureVisualization model, string topicId)
			: base(topicId)
		{
			InitializeComponent();
			rangeControl.Init(model.ValueAxis);
			axisScaleLabelsControl.Init(model.ValueAxis.Scale);
			// Only the value axis scale feeds the scale labels control, and its orientation
			// buttons are limited through LabelOrientation.Horizontal.
			axisScaleLabelsControl.DisableLabelOrientationButtons(LabelOrientation.Horizontal);
			this.model = model;
			////Valueaxis
			valueAxisTrayControl.AutoSize = false;
			valueAxisTrayControl.Init(this.model.ValueAxis);
			comparativeValueAxisTrayControl.AutoSize = false;
			// The comparative value tray is bound through an expression adapter over a plot
			// column, not over an axis as the value tray is.
			var comparativeValueExpressionAdapter = new PlotColumnExpressionAdapter(
				this.model.ComparativeValueExpressionColumn, true, false);
			comparativeValueAxisTrayControl.Init(comparativeValueExpressionAdapter);

			var settingsTrigger = this.model.GetSettingsTrigger();
			var scalingTrigger = Trigger.CreatePropertyTrigger(model.ValueAxis, new PropertyName[] { ScaleAxisBase.PropertyNames.IndividualScaling });
			var rowAxisTrigger = Trigger.CreatePropertyTrigger(model.RowAxis, new PropertyName[] { Axis.PropertyNames.Expression });

			// One handler serves all three triggers. The row axis trigger is needed because
			// whether multiple scales can be chosen depends on the row axis expression.
			EventManager.AddEventHandler(new ExternalEventHandler(UpdateControls), settingsTrigger, scalingTrigger, rowAxisTrigger);
			////valuecolor
			valueColorComboBox.ShowResetButton = true;
			valueColorComboBox.Palette = ColorPalette.PaletteColors;
			//comparativeValuecolor
			comparativeValueColorComboBox.ShowResetButton = true;
			comparativeValueColorComboBox.Palette = ColorPalette.PaletteColors;

			// ColorChanged is wired here, after the palettes are set, rather than in
			// InitializeComponent.
			valueColorComboBox.ColorChanged += ValueColorComboBoxColorChanged;
			comparativeValueColorComboBox.ColorChanged += ComparativeValueColorComboBoxColorChanged;

			//Scales
			if (model.IsInTextArea)
			{
				// In a text area the scaling choice is hidden and the scale panel moves up into
				// its place, leaving no gap.
				scalePanel.Location = scalingPanel.Location;
				scalingPanel.Visible = false;
			}
			else
			{
				// Outside a text area the scale labels box is hidden, and the range box is
				// stretched to that box's right edge and anchored right so it fills the freed
				// space.
				this.rangeGroupBox.Bounds = Rectangle.FromLTRB(
					this.rangeGroupBox.Left, this.rangeGroupBox.Top, this.scaleLabelsGroupBox.Right, this.rangeGroupBox.Bottom);
				this.rangeGroupBox.Anchor = this.rangeGroupBox.Anchor | AnchorStyles.Right;
				this.scaleLabelsGroupBox.Visible = false;
			}
			// Runs after all wiring so the page opens showing the model's current state.
			UpdateControls();
		}

		/// <summary>
		/// Initializes a new instance of the BulletGraphAxesPropertyPage class.
		/// </summary>
		private BulletGraphAxesPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Synchronizes the user interface with the settings.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();
			valueColorComboBox.ColorInfo = model.ValueColorInfo;
			comparativeValueColorComboBox.ColorInfo = model.ComparativeValueColorInfo;
			// Both radio buttons are set explicitly from the single IndividualScaling flag.
			oneScaleRadioButton.Checked = !model.ValueAxis.IndividualScaling;
			multipleScalesRadioButton.Checked = model.ValueAxis.IndividualScaling;
			// Multiple scales can be selected only when the row axis has a non-empty expression.
			multipleScalesRadioButton.Enabled = !model.RowAxis.PlotExpression.IsEmpty;
			// The range can be edited only when one shared scale is used.
			this.rangeGroupBox.Enabled = !this.model.ValueAxis.IndividualScaling;
			this.reverseScaleCheckBox.Checked = this.model.ValueAxis.Reversed;
		}

		private void ComparativeValueColorComboBoxColorChanged(object sender, EventArgs e)
		{
			model.ComparativeValueColorInfo = comparativeValueColorComboBox.ColorInfo;
		}

		private void ValueColorComboBoxColorChanged(object sender, EventArgs e)
		{
			model.ValueColorInfo = valueColorComboBox.ColorInfo;
		}

		/// <summary>
		/// Both radio buttons share this handler. It reads multipleScalesRadioButton instead of
		/// sender, so the event from either button stores the same value.
		/// </summary>
		private void ScalingRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}
			model.ValueAxis.IndividualScaling = multipleScalesRadioButton.Checked;
		}

		private void ReverseScaleCheckBoxCheckedChanged(object sender, EventArgs e)
		{
			if (this.IsUpdating)
			{
				return;
			}
			this.model.ValueAxis.Reversed = this.reverseScaleCheckBox.Checked;
		}

		#region Component Designer generated code

		/// <summary>
		/// Please use Dispose(bool disposing) to free your own resources
		/// For unexpected behavior debug the Dispose(bool disposing)
		/// functions in the custom PropertyPages
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The color combo boxes get no ColorChanged handler here; the constructor attaches it.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BulletGraphAxesPropertyPage));
			this.comparativeValueAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.targetAxisLabel = new System.Windows.Forms.Label();
			this.valueAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
			this.measureAxisLabel = new System.Windows.Forms.Label();
			this.measureColorLabel = new System.Windows.Forms.Label();
			this.valueColorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.targetColorLabel = new System.Windows.Forms.Label();
			this.comparativeValueColorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.scalingPanel = new System.Windows.Forms.Panel();
			this.scalingLabel = new System.Windows.Forms.Label();
			this.multipleScalesRadioButton = new System.Windows.Forms.RadioButton();
			this.oneScaleRadioButton = new System.Windows.Forms.RadioButton();
			this.scalePanel = new System.Windows.Forms.Panel();
			this.scaleLabelsGroupBox = new System.Windows.Forms.GroupBox();
			this.axisScaleLabelsControl = new Elteno.Dxp.Forms.Visuals.Plots.AxisScaleLabelsControl();
			this.scaleGroupBox = new System.Windows.Forms.GroupBox();
			this.reverseScaleCheckBox = new System.Windows.Forms.CheckBox();
			this.rangeGroupBox = new System.Windows.Forms.GroupBox();
			this.rangeControl = new Elteno.Dxp.Forms.Visuals.Plots.AxisRangeControl();
			this.scalingPanel.SuspendLayout();
			this.scalePanel.SuspendLayout();
			this.scaleLabelsGroupBox.SuspendLayout();
			this.scaleGroupBox.SuspendLayout();
			this.rangeGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// comparativeValueAxisTrayControl
			// 
			this.comparativeValueAxisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.comparativeValueAxisTrayControl, "comparativeValueAxisTrayControl");
			this.comparativeValueAxisTrayControl.BackColor = System.Drawing.Color.White;
			this.comparativeValueAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.comparativeValueAxisTrayControl.Centered = false;
			this.comparativeValueAxisTrayControl.ExcludeExpressionAlias = false;
			this.comparativeValueAxisTrayControl.Name = "comparativeValueAxisTrayControl";
			this.comparativeValueAxisTrayControl.ShowBorder = true;
			this.comparativeValueAxisTrayControl.ShowCumulativeSum = false;
			this.comparativeValueAxisTrayControl.Vertical = false;
			// 
			// targetAxisLabel
			// 
			resources.ApplyResources(this.targetAxisLabel, "targetAxisLabel");
			this.targetAxisLabel.Name = "targetAxisLabel";
			// 
			// valueAxisTrayControl
			// 
			this.valueAxisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.valueAxisTrayControl, "valueAxisTrayControl");
			this.valueAxisTrayControl.BackColor = System.Drawing.Color.White;
			this.valueAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.valueAxisTrayControl.Centered = false;
			this.valueAxisTrayControl.ExcludeExpressionAlias = false;
			this.valueAxisTrayControl.Name = "valueAxisTrayControl";
			this.valueAxisTrayControl.ShowBorder = true;
			this.valueAxisTrayControl.ShowCumulativeSum = false;
			this.valueAxisTrayControl.Vertical = false;
			// 
			// measureAxisLabel
			// 
			resources.ApplyResources(this.measureAxisLabel, "measureAxisLabel");
			this.measureAxisLabel.Name = "measureAxisLabel";
			// 
			// measureColorLabel
			// 
			resources.ApplyResources(this.measureColorLabel, "measureColorLabel");
			this.measureColorLabel.Name = "measureColorLabel";
			// 
			// valueColorComboBox
			// 
			resources.ApplyResources(this.valueColorComboBox, "valueColorComboBox");
			this.valueColorComboBox.Color = System.Drawing.Color.Empty;
			this.valueColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.valueColorComboBox.DropDownHeight = 1;
			this.valueColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.valueColorComboBox.DropDownWidth = 1;
			this.valueColorComboBox.FormattingEnabled = true;
			this.valueColorComboBox.Name = "valueColorComboBox";
			// 
			// targetColorLabel
			// 
			resources.ApplyResources(this.targetColorLabel, "targetColorLabel");
			this.targetColorLabel.Name = "targetColorLabel";
			// 
			// comparativeValueColorComboBox
			// 
			resources.ApplyResources(this.comparativeValueColorComboBox, "comparativeValueColorComboBox");
			this.comparativeValueColorComboBox.Color = System.Drawing.Color.Empty;
			this.comparativeValueColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comparativeValueColorComboBox.DropDownHeight = 1;
			this.comparativeValueColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comparativeValueColorComboBox.DropDownWidth = 1;
			this.comparativeValueColorComboBox.FormattingEnabled = true;
			this.comparativeValueColorComboBox.Name = "comparativeValueColorComboBox";
			// 
			// scalingPanel
			// 
			this.scalingPanel.Controls.Add(this.scalingLabel);
			this.scalingPanel.Controls.Add(this.multipleScalesRadioButton);
			this.scalingPanel.Controls.Add(this.oneScaleRadioButton);
			resources.ApplyResources(this.scalingPanel, "scalingPanel");
			this.scalingPanel.Name = "scalingPanel";
			// 
			// scalingLabel
			// 
			resources.ApplyResources(this.scalingLabel, "scalingLabel");
			this.scalingLabel.Name = "scalingLabel";
			// 
			// multipleScalesRadioButton
			// 
			resources.ApplyResources(this.multipleScalesRadioButton, "multipleScalesRadioButton");
			this.multipleScalesRadioButton.Name = "multipleScalesRadioButton";
			this.multipleScalesRadioButton.TabStop = true;
			this.multipleScalesRadioButton.UseVisualStyleBackColor = true;
			this.multipleScalesRadioButton.CheckedChanged += new System.EventHandler(this.ScalingRadioButtonCheckedChanged);
			// 
			// oneScaleRadioButton
			// 
			resources.ApplyResources(this.oneScaleRadioButton, "oneScaleRadioButton");
			this.oneScaleRadioButton.Name = "oneScaleRadioButton";
			this.oneScaleRadioButton.TabStop = true;
			this.oneScaleRadioButton.UseVisualStyleBackColor = true;
			this.oneScaleRadioButton.CheckedChanged += new System.EventHandler(this.ScalingRadioButtonCheckedChanged);
			// 
			// scalePanel
			// 
			resources.ApplyResources(this.scalePanel, "scalePanel");
			this.scalePanel.Controls.Add(this.scaleLabelsGroupBox);
			this.scalePanel.Controls.Add(this.scaleGroupBox);
			this.scalePanel.Controls.Add(this.rangeGroupBox);
			this.scalePanel.Name = "scalePanel";
			// 
			// scaleLabelsGroupBox
			// 
			resources.ApplyResources(this.scaleLabelsGroupBox, "scaleLabelsGroupBox");
			this.scaleLabelsGroupBox.Controls.Add(this.axisScaleLabelsControl);
			this.scaleLabelsGroupBox.MinimumSize = new System.Drawing.Size(80, 0);
			this.scaleLabelsGroupBox.Name = "scaleLabelsGroupBox";
			this.scaleLabelsGroupBox.TabStop = false;
			// 
			// axisScaleLabelsControl
			// 
			resources.ApplyResources(this.axisScaleLabelsControl, "axisScaleLabelsControl");
			this.axisScaleLabelsControl.Name = "axisScaleLabelsControl";
			// 
			// scaleGroupBox
			// 
			resources.ApplyResources(this.scaleGroupBox, "scaleGroupBox");
			this.scaleGroupBox.Controls.Add(this.reverseScaleCheckBox);
			this.scaleGroupBox.MinimumSize = new System.Drawing.Size(80, 0);
			this.scaleGroupBox.Name = "scaleGroupBox";
			this.scaleGroupBox.TabStop = false;
			// 
			// reverseScaleCheckBox
			// 
			resources.ApplyResources(this.reverseScaleCheckBox, "reverseScaleCheckBox");
			this.reverseScaleCheckBox.Name = "reverseScaleCheckBox";
			this.reverseScaleCheckBox.UseVisualStyleBackColor = true;
			this.reverseScaleCheckBox.CheckedChanged += new System.EventHandler(this.ReverseScaleCheckBoxCheckedChanged);
			// 
			// rangeGroupBox
			// 
			this.rangeGroupBox.Controls.Add(this.rangeControl);
			resources.ApplyResources(this.rangeGroupBox, "rangeGroupBox");
			this.rangeGroupBox.Name = "rangeGroupBox";
			this.rangeGroupBox.TabStop = false;
			// 
			// rangeControl
			// 
			resources.ApplyResources(this.rangeControl, "rangeControl");
			this.rangeControl.Name = "rangeControl";
			// 
			// BulletGraphAxesPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.scalePanel);
			this.Controls.Add(this.scalingPanel);
			this.Controls.Add(this.targetColorLabel);
			this.Controls.Add(this.comparativeValueColorComboBox);
			this.Controls.Add(this.measureColorLabel);
			this.Controls.Add(this.valueColorComboBox);
			this.Controls.Add(this.comparativeValueAxisTrayControl);
			this.Controls.Add(this.targetAxisLabel);
			this.Controls.Add(this.valueAxisTrayControl);
			this.Controls.Add(this.measureAxisLabel);
			this.Name = "BulletGraphAxesPropertyPage";
			this.scalingPanel.ResumeLayout(false);
			this.scalingPanel.PerformLayout();
			this.scalePanel.ResumeLayout(false);
			this.scaleLabelsGroupBox.ResumeLayout(false);
			this.scaleGroupBox.ResumeLayout(false);
			this.scaleGroupBox.PerformLayout();
			this.rangeGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
