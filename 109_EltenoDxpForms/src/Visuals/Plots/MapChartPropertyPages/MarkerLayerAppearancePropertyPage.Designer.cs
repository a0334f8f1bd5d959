namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
    partial class MarkerLayerAppearancePropertyPage
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TrackBar xJitteringTrackBar;
        private System.Windows.Forms.TrackBar yJitteringTrackBar;
        private System.Windows.Forms.CheckBox lockXYJitteringCheckBox;
        private System.Windows.Forms.TrackBar transparencyTrackBar;
        private System.Windows.Forms.CheckBox useSeparateColorForMarkedCheckBox;
        private System.Windows.Forms.CheckBox includeInAutoZoomCheckBox;
        private System.Windows.Forms.CheckBox includeInResetViewExtentCheckBox;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MarkerLayerAppearancePropertyPage));
            this.xJitteringTrackBar = new System.Windows.Forms.TrackBar();
            this.yJitteringTrackBar = new System.Windows.Forms.TrackBar();
            this.lockXYJitteringCheckBox = new System.Windows.Forms.CheckBox();
            this.transparencyTrackBar = new System.Windows.Forms.TrackBar();
            this.useSeparateColorForMarkedCheckBox = new System.Windows.Forms.CheckBox();
            this.includeInAutoZoomCheckBox = new System.Windows.Forms.CheckBox();
            this.includeInResetViewExtentCheckBox = new System.Windows.Forms.CheckBox();
            System.Windows.Forms.Label noneLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label maxLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label label1 = new System.Windows.Forms.Label();
            System.Windows.Forms.Label xJitteringLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label yJitteringLabel = new System.Windows.Forms.Label();
            System.Windows.Forms.Label transparencyLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.xJitteringTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.yJitteringTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // noneLabel
            // 
            resources.ApplyResources(noneLabel, "noneLabel");
            noneLabel.Name = "noneLabel";
            // 
            // maxLabel
            // 
            resources.ApplyResources(maxLabel, "maxLabel");
            maxLabel.Name = "maxLabel";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // xJitteringLabel
            // 
            resources.ApplyResources(xJitteringLabel, "xJitteringLabel");
            xJitteringLabel.Name = "xJitteringLabel";
            // 
            // yJitteringLabel
            // 
            resources.ApplyResources(yJitteringLabel, "yJitteringLabel");
            yJitteringLabel.Name = "yJitteringLabel";
            // 
            // transparencyLabel
            // 
            resources.ApplyResources(transparencyLabel, "transparencyLabel");
            transparencyLabel.Name = "transparencyLabel";
            // 
            // xJitteringTrackBar
            // 
            resources.ApplyResources(this.xJitteringTrackBar, "xJitteringTrackBar");
            this.xJitteringTrackBar.Maximum = 1000;
            this.xJitteringTrackBar.Name = "xJitteringTrackBar";
            this.xJitteringTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.xJitteringTrackBar.Scroll += new System.EventHandler(this.OnXJitteringTrackBarScroll);
            this.xJitteringTrackBar.Enter += new System.EventHandler(this.OnTrackBarEnter);
            // 
            // yJitteringTrackBar
            // 
            resources.ApplyResources(this.yJitteringTrackBar, "yJitteringTrackBar");
            this.yJitteringTrackBar.Maximum = 1000;
            this.yJitteringTrackBar.Name = "yJitteringTrackBar";
            this.yJitteringTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.yJitteringTrackBar.Scroll += new System.EventHandler(this.OnYJitteringTrackBarScroll);
            this.yJitteringTrackBar.Enter += new System.EventHandler(this.OnTrackBarEnter);
            // 
            // lockXYJitteringCheckBox
            // 
            resources.ApplyResources(this.lockXYJitteringCheckBox, "lockXYJitteringCheckBox");
            this.lockXYJitteringCheckBox.Checked = true;
            this.lockXYJitteringCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.lockXYJitteringCheckBox.Name = "lockXYJitteringCheckBox";
            this.lockXYJitteringCheckBox.UseVisualStyleBackColor = true;
            this.lockXYJitteringCheckBox.CheckedChanged += new System.EventHandler(this.OnLockXyJitteringCheckBoxCheckedChanged);
            // 
            // transparencyTrackBar
            // 
            resources.ApplyResources(this.transparencyTrackBar, "transparencyTrackBar");
            this.transparencyTrackBar.LargeChange = 10;
            this.transparencyTrackBar.Maximum = 100;
            this.transparencyTrackBar.Name = "transparencyTrackBar";
            this.transparencyTrackBar.TickFrequency = 10;
            this.transparencyTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            // 
            // useSeparateColorForMarkedCheckBox
            // 
            resources.ApplyResources(this.useSeparateColorForMarkedCheckBox, "useSeparateColorForMarkedCheckBox");
            this.useSeparateColorForMarkedCheckBox.Name = "useSeparateColorForMarkedCheckBox";
            this.useSeparateColorForMarkedCheckBox.UseVisualStyleBackColor = true;
            this.useSeparateColorForMarkedCheckBox.CheckedChanged += new System.EventHandler(this.OnUseSeparateColorForMarkedCheckedChanged);
            // 
            // includeInAutoZoomCheckBox
            // 
            resources.ApplyResources(this.includeInAutoZoomCheckBox, "includeInAutoZoomCheckBox");
            this.includeInAutoZoomCheckBox.Name = "includeInAutoZoomCheckBox";
            this.includeInAutoZoomCheckBox.UseVisualStyleBackColor = true;
            this.includeInAutoZoomCheckBox.CheckedChanged += new System.EventHandler(this.OnIncludeInAutoZoomCheckBoxCheckedChanged);
            // 
            // includeInResetViewExtentCheckBox
            // 
            resources.ApplyResources(this.includeInResetViewExtentCheckBox, "includeInResetViewExtentCheckBox");
            this.includeInResetViewExtentCheckBox.Name = "includeInResetViewExtentCheckBox";
            this.includeInResetViewExtentCheckBox.UseVisualStyleBackColor = true;
            this.includeInResetViewExtentCheckBox.CheckedChanged += new System.EventHandler(this.IncludeInResetViewExtentCheckBoxCheckedChanged);
            // 
            // this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.includeInResetViewExtentCheckBox);
            this.Controls.Add(this.includeInAutoZoomCheckBox);
            this.Controls.Add(label1);
            this.Controls.Add(this.yJitteringTrackBar);
            this.Controls.Add(this.useSeparateColorForMarkedCheckBox);
            this.Controls.Add(this.xJitteringTrackBar);
            this.Controls.Add(transparencyLabel);
            this.Controls.Add(this.lockXYJitteringCheckBox);
            this.Controls.Add(maxLabel);
            this.Controls.Add(this.transparencyTrackBar);
            this.Controls.Add(xJitteringLabel);
            this.Controls.Add(yJitteringLabel);
            this.Controls.Add(noneLabel);
            this.Name = "MarkerLayerAppearancePropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.xJitteringTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.yJitteringTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
