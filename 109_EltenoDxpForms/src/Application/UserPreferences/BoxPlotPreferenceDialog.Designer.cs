namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    partial class BoxPlotPreferenceDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BoxPlotPreferenceDialog));
            this.ShowGridlines = new System.Windows.Forms.CheckBox();
            this.showConfidenceIntervalCheckBox = new System.Windows.Forms.CheckBox();
            this.markerSizeTrackBar = new System.Windows.Forms.TrackBar();
            this.markerSizelabel = new System.Windows.Forms.Label();
            this.showDistributionCheckBox = new System.Windows.Forms.CheckBox();
            this.widthLabel = new System.Windows.Forms.Label();
            this.widthTrackBarBox = new System.Windows.Forms.TrackBar();
            this.legendVisibleCheckBox = new System.Windows.Forms.CheckBox();
            this.referencePointsButton = new System.Windows.Forms.Button();
            this.statisticsTableButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.AlphaLevelComboBox = new System.Windows.Forms.ComboBox();
            this.ShowComparisonCirclescheckBox = new System.Windows.Forms.CheckBox();
            this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
            this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
            this.defaultTitleLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.markerSizeTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.widthTrackBarBox)).BeginInit();
            this.SuspendLayout();
            // 
            // ShowGridlines
            // 
            resources.ApplyResources(this.ShowGridlines, "ShowGridlines");
            this.ShowGridlines.Name = "ShowGridlines";
            this.ShowGridlines.UseVisualStyleBackColor = true;
            // 
            // showConfidenceIntervalCheckBox
            // 
            resources.ApplyResources(this.showConfidenceIntervalCheckBox, "showConfidenceIntervalCheckBox");
            this.showConfidenceIntervalCheckBox.Name = "showConfidenceIntervalCheckBox";
            this.showConfidenceIntervalCheckBox.UseVisualStyleBackColor = true;
            // 
            // markerSizeTrackBar
            // 
            resources.ApplyResources(this.markerSizeTrackBar, "markerSizeTrackBar");
            this.markerSizeTrackBar.LargeChange = 10;
            this.markerSizeTrackBar.Maximum = 100;
            this.markerSizeTrackBar.Name = "markerSizeTrackBar";
            this.markerSizeTrackBar.TickFrequency = 10;
            this.markerSizeTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.markerSizeTrackBar.Value = 50;
            // 
            // markerSizelabel
            // 
            resources.ApplyResources(this.markerSizelabel, "markerSizelabel");
            this.markerSizelabel.Name = "markerSizelabel";
            // 
            // showDistributionCheckBox
            // 
            resources.ApplyResources(this.showDistributionCheckBox, "showDistributionCheckBox");
            this.showDistributionCheckBox.Name = "showDistributionCheckBox";
            this.showDistributionCheckBox.UseVisualStyleBackColor = true;
            // 
            // widthLabel
            // 
            resources.ApplyResources(this.widthLabel, "widthLabel");
            this.widthLabel.Name = "widthLabel";
            // 
            // widthTrackBarBox
            // 
            resources.ApplyResources(this.widthTrackBarBox, "widthTrackBarBox");
            this.widthTrackBarBox.LargeChange = 10;
            this.widthTrackBarBox.Maximum = 100;
            this.widthTrackBarBox.Name = "widthTrackBarBox";
            this.widthTrackBarBox.TickFrequency = 10;
            this.widthTrackBarBox.TickStyle = System.Windows.Forms.TickStyle.None;
            this.widthTrackBarBox.Value = 50;
            // 
            // legendVisibleCheckBox
            // 
            resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
            this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
            this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
            // 
            // referencePointsButton
            // 
            resources.ApplyResources(this.referencePointsButton, "referencePointsButton");
            this.referencePointsButton.Name = "referencePointsButton";
            this.referencePointsButton.UseVisualStyleBackColor = true;
            this.referencePointsButton.Click += new System.EventHandler(this.referencePointsButton_Click);
            // 
            // statisticsTableButton
            // 
            resources.ApplyResources(this.statisticsTableButton, "statisticsTableButton");
            this.statisticsTableButton.Name = "statisticsTableButton";
            this.statisticsTableButton.UseVisualStyleBackColor = true;
            this.statisticsTableButton.Click += new System.EventHandler(this.statisticsTableButton_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // AlphaLevelComboBox
            // 
            this.AlphaLevelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.AlphaLevelComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.AlphaLevelComboBox, "AlphaLevelComboBox");
            this.AlphaLevelComboBox.Name = "AlphaLevelComboBox";
            this.AlphaLevelComboBox.SelectedIndexChanged += new System.EventHandler(this.AlphaLevelComboBox_SelectedIndexChanged);
            // 
            // ShowComparisonCirclescheckBox
            // 
            resources.ApplyResources(this.ShowComparisonCirclescheckBox, "ShowComparisonCirclescheckBox");
            this.ShowComparisonCirclescheckBox.Name = "ShowComparisonCirclescheckBox";
            this.ShowComparisonCirclescheckBox.UseVisualStyleBackColor = true;
            this.ShowComparisonCirclescheckBox.CheckedChanged += new System.EventHandler(this.ShowComparisonCirclescheckBox_CheckedChanged);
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
            // BoxPlotPreferenceDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.defaultTitleTextBox);
            this.Controls.Add(this.defaultTitleLabel);
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.AlphaLevelComboBox);
            this.Controls.Add(this.ShowComparisonCirclescheckBox);
            this.Controls.Add(this.markerSizeTrackBar);
            this.Controls.Add(this.widthTrackBarBox);
            this.Controls.Add(this.statisticsTableButton);
            this.Controls.Add(this.referencePointsButton);
            this.Controls.Add(this.legendVisibleCheckBox);
            this.Controls.Add(this.showConfidenceIntervalCheckBox);
            this.Controls.Add(this.markerSizelabel);
            this.Controls.Add(this.showDistributionCheckBox);
            this.Controls.Add(this.ShowGridlines);
            this.Controls.Add(this.widthLabel);
            this.Name = "BoxPlotPreferenceDialog";
            this.Validated += new System.EventHandler(this.BoxPlotPreferenceDialog_Validated);
            ((System.ComponentModel.ISupportInitialize)(this.markerSizeTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.widthTrackBarBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox ShowGridlines;
        private System.Windows.Forms.CheckBox showConfidenceIntervalCheckBox;
        private System.Windows.Forms.TrackBar markerSizeTrackBar;
        private System.Windows.Forms.Label markerSizelabel;
        private System.Windows.Forms.CheckBox showDistributionCheckBox;
        private System.Windows.Forms.Label widthLabel;
        private System.Windows.Forms.TrackBar widthTrackBarBox;
        private System.Windows.Forms.CheckBox legendVisibleCheckBox;
        private System.Windows.Forms.Button referencePointsButton;
        private System.Windows.Forms.Button statisticsTableButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox AlphaLevelComboBox;
        private System.Windows.Forms.CheckBox ShowComparisonCirclescheckBox;
        private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;
        private System.Windows.Forms.TextBox defaultTitleTextBox;
        private System.Windows.Forms.Label defaultTitleLabel;
    }
}
