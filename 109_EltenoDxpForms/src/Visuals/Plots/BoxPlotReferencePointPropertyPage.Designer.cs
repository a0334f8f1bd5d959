namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal partial class BoxPlotReferencePointPropertyPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BoxPlotReferencePointPropertyPage));
            this.referencePoints = new BoxPlotReferencePointControl();
            this.SuspendLayout();
            // 
            // referencePoints
            // 
            resources.ApplyResources(this.referencePoints, "referencePoints");
            this.referencePoints.Name = "referencePoints";
            // 
            // BoxPlotReferencePointPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.referencePoints);
            this.Name = "BoxPlotReferencePointPropertyPage";
            this.ResumeLayout(false);
        }

        #endregion

        private BoxPlotReferencePointControl referencePoints;
    }
}
