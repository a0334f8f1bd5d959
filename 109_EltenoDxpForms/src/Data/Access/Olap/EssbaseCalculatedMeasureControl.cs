using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Control for providing specifics when initiating an essbase data source.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EssbaseCalculatedMeasureControl : UserControl
    {
        /// <summary>
        /// Invoked when allowMdxAggregation checkbox value has changed
        /// </summary>
        /// <param name="measureUniqueName">The unique name of the measure for which checked state has changed</param>
        /// <param name="allowMdxAggregation">True if the provider should try and assume safe aggregation of data in mdx</param>
        public delegate void IsMdxAggregationAllowedEventHandler(string measureUniqueName, bool allowMdxAggregation);

        /// <summary>
        /// Event raised when allowMdxAggregation checkbox has changed
        /// </summary>
        public event IsMdxAggregationAllowedEventHandler MdxAggregationAllowedChanged;

        private readonly string measureUniqueName;

        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox formulaTextBox;
        private CheckBox allowMdxAggregationCheckBox;

        /// <summary>
        /// Constructs <see cref="EssbaseCalculatedMeasureControl" />
        /// </summary>
        /// <param name="measureUniqueName">The unique name of the measure</param>
        /// <param name="formulaString">Formula representing how to calculate the measure</param>
        /// <param name="isMdxAggregationAllowed">If true, execution performance can be improved due to skipping excessive detail rows</param>
        /// <param name="isMdxAggregationAllowedEnabled">If false, the checkbox for allowing mdx aggregation is disabled</param>
        public EssbaseCalculatedMeasureControl(string measureUniqueName, string formulaString, bool isMdxAggregationAllowed, bool isMdxAggregationAllowedEnabled)
            : this()
        {
            // Identifies this measure in every MdxAggregationAllowedChanged notification, so it
            // must be set before the event handler is reattached below.
            this.measureUniqueName = measureUniqueName;

            // A null formula is shown as an empty text box.
            formulaTextBox.Text = formulaString ?? string.Empty;
            // The handler is detached while the initial state is applied, so setting Checked here
            // never raises MdxAggregationAllowedChanged; only user changes after construction
            // reach subscribers. The finally block reattaches it even if a setter throws.
            try
            {
                this.allowMdxAggregationCheckBox.CheckedChanged -= this.AllowMdxAggregationCheckBoxCheckedChanged;
                this.allowMdxAggregationCheckBox.Enabled = isMdxAggregationAllowedEnabled;
                this.allowMdxAggregationCheckBox.Checked = isMdxAggregationAllowed;
            }
            finally
            {
                this.allowMdxAggregationCheckBox.CheckedChanged += this.AllowMdxAggregationCheckBoxCheckedChanged;
            }
        }

        /// <summary>
        /// Used by the designer path; the public constructor chains here so the child controls
        /// exist before they are configured.
        /// </summary>
        private EssbaseCalculatedMeasureControl()
        {
            InitializeComponent();
        }

#pragma warning disable 1591
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
#pragma warning restore 1591

        /// <summary>
        /// Reports the current checked state together with the measure name, so one handler can
        /// serve many measure controls.
        /// </summary>
        void AllowMdxAggregationCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            var isChecked = allowMdxAggregationCheckBox.Checked;
            MdxAggregationAllowedChanged?.Invoke(measureUniqueName, isChecked);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(EssbaseCalculatedMeasureControl));
            this.label1 = new Label();
            this.formulaTextBox = new TextBox();
            this.allowMdxAggregationCheckBox = new CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // formulaTextBox
            // 
            resources.ApplyResources(this.formulaTextBox, "formulaTextBox");
            this.formulaTextBox.Name = "formulaTextBox";
            this.formulaTextBox.ReadOnly = true;
            // 
            // allowMdxAggregationCheckBox
            // 
            resources.ApplyResources(this.allowMdxAggregationCheckBox, "allowMdxAggregationCheckBox");
            this.allowMdxAggregationCheckBox.Name = "allowMdxAggregationCheckBox";
            this.allowMdxAggregationCheckBox.UseVisualStyleBackColor = true;
            this.allowMdxAggregationCheckBox.CheckedChanged += this.AllowMdxAggregationCheckBoxCheckedChanged;
            // 
            // EssbaseCalculatedMeasureControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.allowMdxAggregationCheckBox);
            this.Controls.Add(this.formulaTextBox);
            this.Controls.Add(this.label1);
            this.Name = "EssbaseCalculatedMeasureControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
