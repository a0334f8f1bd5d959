namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    partial class LineChartPreferenceDialog
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LineChartPreferenceDialog));
            this.lineWidthNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.lineWidthLabel = new System.Windows.Forms.Label();
            this.markerSizeTrackBar = new System.Windows.Forms.TrackBar();
            this.breakOnEmptyCheckBox = new System.Windows.Forms.CheckBox();
            this.showMarkersCheckBox = new System.Windows.Forms.CheckBox();
            this.legendVisibleCheckBox = new System.Windows.Forms.CheckBox();
            this.markerSizeLabel = new System.Windows.Forms.Label();
            this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
            this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
            this.defaultTitleLabel = new System.Windows.Forms.Label();
            this.includeYaxisOriginCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.lineWidthNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.markerSizeTrackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // lineWidthNumericUpDown
            // 
            resources.ApplyResources(this.lineWidthNumericUpDown, "lineWidthNumericUpDown");
            this.lineWidthNumericUpDown.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.lineWidthNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.lineWidthNumericUpDown.Name = "lineWidthNumericUpDown";
            this.lineWidthNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lineWidthLabel
            // 
            resources.ApplyResources(this.lineWidthLabel, "lineWidthLabel");
            this.lineWidthLabel.Name = "lineWidthLabel";
            // 
            // markerSizeTrackBar
            // 
            resources.ApplyResources(this.markerSizeTrackBar, "markerSizeTrackBar");
            this.markerSizeTrackBar.LargeChange = 10;
            this.markerSizeTrackBar.Maximum = 100;
            this.markerSizeTrackBar.Minimum = 1;
            this.markerSizeTrackBar.Name = "markerSizeTrackBar";
            this.markerSizeTrackBar.TickFrequency = 100;
            this.markerSizeTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.markerSizeTrackBar.Value = 50;
            // 
            // breakOnEmptyCheckBox
            // 
            resources.ApplyResources(this.breakOnEmptyCheckBox, "breakOnEmptyCheckBox");
            this.breakOnEmptyCheckBox.Name = "breakOnEmptyCheckBox";
            this.breakOnEmptyCheckBox.UseVisualStyleBackColor = true;
            // 
            // showMarkersCheckBox
            // 
            resources.ApplyResources(this.showMarkersCheckBox, "showMarkersCheckBox");
            this.showMarkersCheckBox.Name = "showMarkersCheckBox";
            this.showMarkersCheckBox.UseVisualStyleBackColor = true;
            // 
            // legendVisibleCheckBox
            // 
            resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
            this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
            this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
            // 
            // markerSizeLabel
            // 
            resources.ApplyResources(this.markerSizeLabel, "markerSizeLabel");
            this.markerSizeLabel.Name = "markerSizeLabel";
            // 
            // useSeparateColorForMarkedItems
            // 
            resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
            this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
            this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
            // 
            // defaultTitleTextBox
            // 
            resources.ApplyResources(this.defaultTitleTextBox, "defaultTitleTextBox");
            this.defaultTitleTextBox.Name = "defaultTitleTextBox";
            // 
            // defaultTitleLabel
            // 
            resources.ApplyResources(this.defaultTitleLabel, "defaultTitleLabel");
            this.defaultTitleLabel.Name = "defaultTitleLabel";
            // 
            // includeYaxisOriginCheckBox
            // 
            resources.ApplyResources(this.includeYaxisOriginCheckBox, "includeYaxisOriginCheckBox");
            this.includeYaxisOriginCheckBox.Name = "includeYaxisOriginCheckBox";
            this.includeYaxisOriginCheckBox.UseVisualStyleBackColor = true;
            // 
            // LineChartPreferenceDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.includeYaxisOriginCheckBox);
            this.Controls.Add(this.defaultTitleTextBox);
            this.Controls.Add(this.defaultTitleLabel);
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Controls.Add(this.markerSizeLabel);
            this.Controls.Add(this.legendVisibleCheckBox);
            this.Controls.Add(this.markerSizeTrackBar);
            this.Controls.Add(this.breakOnEmptyCheckBox);
            this.Controls.Add(this.showMarkersCheckBox);
            this.Controls.Add(this.lineWidthNumericUpDown);
            this.Controls.Add(this.lineWidthLabel);
            this.Name = "LineChartPreferenceDialog";
            this.Validated += new System.EventHandler(this.LineChartPreferenceDialog_Validated);
            ((System.ComponentModel.ISupportInitialize)(this.lineWidthNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.markerSizeTrackBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.NumericUpDown lineWidthNumericUpDown;
        private System.Windows.Forms.Label lineWidthLabel;
        private System.Windows.Forms.TrackBar markerSizeTrackBar;
        private System.Windows.Forms.CheckBox breakOnEmptyCheckBox;
        private System.Windows.Forms.CheckBox showMarkersCheckBox;
        private System.Windows.Forms.CheckBox legendVisibleCheckBox;
        private System.Windows.Forms.Label markerSizeLabel;
        private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;
        private System.Windows.Forms.TextBox defaultTitleTextBox;
        private System.Windows.Forms.Label defaultTitleLabel;
        private System.Windows.Forms.CheckBox includeYaxisOriginCheckBox;


    }
}
