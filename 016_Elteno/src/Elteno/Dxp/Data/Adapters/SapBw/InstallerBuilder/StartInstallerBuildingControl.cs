/*
 * A wizard step that only shows three resource-driven labels. On entry it enables all three window
 * buttons and supplies Resources.Build as the second button's text; leaving in either direction
 * always succeeds and never touches the model.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
    internal class StartInstallerBuildingControl : InstallerBuilderStep
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        
        internal StartInstallerBuildingControl(InstallerBuilderModel model) : base(model)
        {
            InitializeComponent();
        }

        internal override string Button2Text
        {
            get { return Resources.Build; }
        }

        internal override void EnterStep()
        {
            RaiseChangeEnabledButtons(new EnableWindowButtons(true, true, true));
        }
        /// <summary>
        /// There is nothing to validate or store, so both back and forward moves are allowed.
        /// </summary>
        internal override bool LeaveStep(bool isBacking)
        {
            return true;
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartInstallerBuildingControl));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // StartInstallerBuildingControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "StartInstallerBuildingControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
