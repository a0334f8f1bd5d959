/*
 * A sparkline axes property page with drop trays for the X and Y axes, a button that opens
 * advanced X-axis settings, and two radio buttons choosing one shared Y scale or individual
 * scaling. The constructor binds both trays to the model's axes. It also subscribes UpdateControls
 * to a trigger on the Y axis IndividualScaling property, so model changes re-sync the radio
 * buttons. OnUpdateControls copies model state into the controls. The CheckedChanged handlers copy
 * it back only while IsUpdating is false, so the sync step does not write to the model.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
    /// <summary>
	/// Represents the SparklinesAxesPropertyPage view .NET component.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class SparklinesAxesPropertyPage : PropertyPage
    {
        private IContainer components;
        private Label xAxisLabel;
        private AxisTrayControl xAxisTrayControl;
        private Button xAxisSettingsButton;
        private AxisTrayControl yAxisTrayControl;
        private Label yAxisLabel;
        private RadioButton oneScaleRadioButton;
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        private readonly SparklineMiniatureVisualization model;
        private RadioButton multipleScalesRadioButton;
        private Label yAxisScaleLabel;

        /// <summary>
        /// Initializes a new instance of the SparklinesAxesPropertyPage.
        /// </summary>
        public SparklinesAxesPropertyPage(SparklineMiniatureVisualization model, string topicId)
            : base(topicId)
        {
            // Must run first: it creates the trays and buttons used below.
            this.InitializeComponent();
            this.model = model;

            // With AutoSize off, the trays keep the sizes set by their resources.
            xAxisTrayControl.AutoSize = false;
            yAxisTrayControl.AutoSize = false;

            // Explicit casts; an axis that does not implement IDataAxis throws here.
            xAxisTrayControl.Init((IDataAxis)this.model.XAxis);
            yAxisTrayControl.Init((IDataAxis)this.model.YAxis);
            var trigger = Trigger.CreatePropertyTrigger(model.YAxis, SparklineYAxisBase.PropertyNames.IndividualScaling);
            EventManager.AddEventHandler(UpdateControls, trigger);
            // Runs once so the radio buttons match the model before any trigger fires.
            UpdateControls();
        }

        private SparklinesAxesPropertyPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Override this method to update your property page according to the visualization state.
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            // Both buttons derive from one flag, so exactly one of them is checked after a sync.
            this.oneScaleRadioButton.Checked = !((SparklineYAxisBase)model.YAxis).IndividualScaling;
            this.multipleScalesRadioButton.Checked = ((SparklineYAxisBase)model.YAxis).IndividualScaling;
            // Disabled when the row axis has an empty expression. It can still show as checked if
            // IndividualScaling is already true.
            this.multipleScalesRadioButton.Enabled = !this.model.RowAxis.PlotExpression.IsEmpty;
        }

        /// <summary>
        /// Switching options fires CheckedChanged on both buttons, and both handlers write the same
        /// value. For example, selecting multiple sets IndividualScaling to true, and unchecking
        /// one also sets it to !false, which is true.
        /// </summary>
        private void MultipleScalesRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            if (!IsUpdating)
                ((SparklineYAxisBase)model.YAxis).IndividualScaling = multipleScalesRadioButton.Checked;
        }

        private void OneScaleRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            if (!IsUpdating)
                ((SparklineYAxisBase)model.YAxis).IndividualScaling = !oneScaleRadioButton.Checked;
        }

        private void XAxisSettingsButtonClick(object sender, EventArgs e)
        {
            // ShowDialog does not dispose a form, so the using block releases the dialog after it
            // closes.
            using (AxisAdvancedSettingsDialog dialog = new AxisAdvancedSettingsDialog(this.model.XAxis))
            {
                dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by this component and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">Indicates whether the managed resources should be released.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SparklinesAxesPropertyPage));
            this.xAxisLabel = new System.Windows.Forms.Label();
            this.xAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.xAxisSettingsButton = new System.Windows.Forms.Button();
            this.yAxisTrayControl = new Elteno.Dxp.Forms.Visuals.AxisTrayControl();
            this.yAxisLabel = new System.Windows.Forms.Label();
            this.oneScaleRadioButton = new System.Windows.Forms.RadioButton();
            this.multipleScalesRadioButton = new System.Windows.Forms.RadioButton();
            this.yAxisScaleLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // xAxisLabel
            // 
            resources.ApplyResources(this.xAxisLabel, "xAxisLabel");
            this.xAxisLabel.Name = "xAxisLabel";
            // 
            // xAxisTrayControl
            // 
            this.xAxisTrayControl.AllowDrop = true;
            resources.ApplyResources(this.xAxisTrayControl, "xAxisTrayControl");
            this.xAxisTrayControl.BackColor = System.Drawing.Color.White;
            this.xAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.xAxisTrayControl.Centered = false;
            this.xAxisTrayControl.ExcludeExpressionAlias = false;
            this.xAxisTrayControl.Name = "xAxisTrayControl";
            this.xAxisTrayControl.ShowBorder = true;
            this.xAxisTrayControl.ShowCumulativeSum = false;
            this.xAxisTrayControl.Vertical = false;
            // 
            // xAxisSettingsButton
            // 
            resources.ApplyResources(this.xAxisSettingsButton, "xAxisSettingsButton");
            this.xAxisSettingsButton.Name = "xAxisSettingsButton";
            this.xAxisSettingsButton.UseVisualStyleBackColor = true;
            this.xAxisSettingsButton.Click += new System.EventHandler(this.XAxisSettingsButtonClick);
            // 
            // yAxisTrayControl
            // 
            this.yAxisTrayControl.AllowDrop = true;
            resources.ApplyResources(this.yAxisTrayControl, "yAxisTrayControl");
            this.yAxisTrayControl.BackColor = System.Drawing.Color.White;
            this.yAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.yAxisTrayControl.Centered = false;
            this.yAxisTrayControl.ExcludeExpressionAlias = false;
            this.yAxisTrayControl.Name = "yAxisTrayControl";
            this.yAxisTrayControl.ShowBorder = true;
            this.yAxisTrayControl.ShowCumulativeSum = false;
            this.yAxisTrayControl.Vertical = false;
            // 
            // yAxisLabel
            // 
            resources.ApplyResources(this.yAxisLabel, "yAxisLabel");
            this.yAxisLabel.Name = "yAxisLabel";
            // 
            // oneScaleRadioButton
            // 
            resources.ApplyResources(this.oneScaleRadioButton, "oneScaleRadioButton");
            this.oneScaleRadioButton.Name = "oneScaleRadioButton";
            this.oneScaleRadioButton.TabStop = true;
            this.oneScaleRadioButton.UseVisualStyleBackColor = true;
            this.oneScaleRadioButton.CheckedChanged += new System.EventHandler(this.OneScaleRadioButtonCheckedChanged);
            // 
            // multipleScalesRadioButton
            // 
            resources.ApplyResources(this.multipleScalesRadioButton, "multipleScalesRadioButton");
            this.multipleScalesRadioButton.Name = "multipleScalesRadioButton";
            this.multipleScalesRadioButton.TabStop = true;
            this.multipleScalesRadioButton.UseVisualStyleBackColor = true;
            this.multipleScalesRadioButton.CheckedChanged += new System.EventHandler(this.MultipleScalesRadioButtonCheckedChanged);
            // 
            // yAxisScaleLabel
            // 
            resources.ApplyResources(this.yAxisScaleLabel, "yAxisScaleLabel");
            this.yAxisScaleLabel.Name = "yAxisScaleLabel";
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.yAxisScaleLabel);
            this.Controls.Add(this.multipleScalesRadioButton);
            this.Controls.Add(this.oneScaleRadioButton);
            this.Controls.Add(this.yAxisTrayControl);
            this.Controls.Add(this.yAxisLabel);
            this.Controls.Add(this.xAxisTrayControl);
            this.Controls.Add(this.xAxisSettingsButton);
            this.Controls.Add(this.xAxisLabel);
            this.Name = "SparklinesAxesPropertyPage";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
