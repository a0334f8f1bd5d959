using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    partial class BoxPlotXScalePropertyPage
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private AxisTrayControl axisTrayControl;
        private System.Windows.Forms.CheckBox reverseCheckBox;
        private System.Windows.Forms.Label columnsLabel;
        private System.Windows.Forms.Button settingsButton;
        private System.Windows.Forms.CheckBox showZoomSlider;
        private System.Windows.Forms.ErrorProvider errorProvider;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BoxPlotXScalePropertyPage));
            this.axisTrayControl = new AxisTrayControl();
            this.reverseCheckBox = new System.Windows.Forms.CheckBox();
            this.columnsLabel = new System.Windows.Forms.Label();
            this.settingsButton = new System.Windows.Forms.Button();
            this.showZoomSlider = new System.Windows.Forms.CheckBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // axisTrayControl
            // 
            this.axisTrayControl.AllowDrop = true;
            resources.ApplyResources(this.axisTrayControl, "axisTrayControl");
            this.axisTrayControl.BackColor = System.Drawing.Color.White;
            this.axisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.axisTrayControl.Centered = false;
            this.axisTrayControl.Name = "axisTrayControl";
            this.axisTrayControl.ShowBorder = true;
            this.axisTrayControl.Vertical = false;
            // 
            // reverseCheckBox
            // 
            resources.ApplyResources(this.reverseCheckBox, "reverseCheckBox");
            this.reverseCheckBox.Name = "reverseCheckBox";
            this.reverseCheckBox.UseVisualStyleBackColor = true;
            this.reverseCheckBox.CheckedChanged += new System.EventHandler(this.reverseCheckBox_CheckedChanged);
            // 
            // columnsLabel
            // 
            resources.ApplyResources(this.columnsLabel, "columnsLabel");
            this.columnsLabel.Name = "columnsLabel";
            // 
            // settingsButton
            // 
            resources.ApplyResources(this.settingsButton, "settingsButton");
            this.settingsButton.Name = "settingsButton";
            this.settingsButton.UseVisualStyleBackColor = true;
            this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
            // 
            // showZoomSlider
            // 
            resources.ApplyResources(this.showZoomSlider, "showZoomSlider");
            this.showZoomSlider.Name = "showZoomSlider";
            this.showZoomSlider.UseVisualStyleBackColor = true;
            this.showZoomSlider.CheckedChanged += new System.EventHandler(this.showZoomSlider_CheckedChanged);
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // BoxPlotXScalePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.reverseCheckBox);
            this.Controls.Add(this.showZoomSlider);
            this.Controls.Add(this.settingsButton);
            this.Controls.Add(this.columnsLabel);
            this.Controls.Add(this.axisTrayControl);
            this.Name = "BoxPlotXScalePropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion Component Designer generated code
    }
}
