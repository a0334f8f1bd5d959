using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
    using Elteno.Dxp.Internal;

    /// <summary>
    /// Control for providing specifics when initiating an essbase data source.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EssbaseCubeControl : UserControl
    {
        /// <summary>
        /// Invoked when allowMdxAggregation checkbox value has changed
        /// </summary>
        /// <param name="allowMdxAggregation">True if the provider should try and assume safe aggregation of data in mdx</param>
        public delegate void IsMdxAggregationAllowedEventHandler(bool allowMdxAggregation);

        /// <summary>
        /// Event raised when allowMdxAggregation checkbox has changed
        /// </summary>
        public event IsMdxAggregationAllowedEventHandler MdxAggregationAllowedChanged;

        private System.ComponentModel.IContainer components;
        private Label label1;
        private CheckBox allowMdxAggregationCheckBox;

        /// <summary>
        /// Construct <see cref="EssbaseCubeControl"/>
        /// </summary>
        /// <param name="isMdxAggregationAllowed">If true, execution performance can be improved due to skipping excessive detail rows</param>
        /// <param name="isMdxAggregationAllowedEnabled">If false, the checkbox for allowing mdx aggregation is disabled (due to a metadata attribute)</param>
        public EssbaseCubeControl(bool isMdxAggregationAllowed, bool isMdxAggregationAllowedEnabled)
            : this()
        {
            // Detaching the handler means applying the initial state never raises
            // MdxAggregationAllowedChanged; the finally block always reattaches it so later user
            // clicks are reported.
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

        private EssbaseCubeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting this after construction goes through the checkbox, so it raises
        /// MdxAggregationAllowedChanged when the value actually changes.
        /// </summary>
        public bool AllowMdxAggregation
        {
            get
            {
                return this.allowMdxAggregationCheckBox.Checked;
            }
            set
            {
                this.allowMdxAggregationCheckBox.Checked = value;
            }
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
        /// Forwards the new checked state of the cube-wide checkbox to subscribers.
        /// </summary>
        void AllowMdxAggregationCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            var isChecked = allowMdxAggregationCheckBox.Checked;
            MdxAggregationAllowedChanged?.Invoke(isChecked);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(EssbaseCubeControl));
            this.label1 = new Label();
            this.allowMdxAggregationCheckBox = new CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // allowMdxAggregationCheckBox
            // 
            resources.ApplyResources(this.allowMdxAggregationCheckBox, "allowMdxAggregationCheckBox");
            this.allowMdxAggregationCheckBox.Name = "allowMdxAggregationCheckBox";
            this.allowMdxAggregationCheckBox.UseVisualStyleBackColor = true;
            this.allowMdxAggregationCheckBox.CheckedChanged += this.AllowMdxAggregationCheckBoxCheckedChanged;
            // 
            // EssbaseCubeControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.allowMdxAggregationCheckBox);
            this.Controls.Add(this.label1);
            this.Name = "EssbaseCubeControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
