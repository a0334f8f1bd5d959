namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    partial class CombinationChartPreferenceDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CombinationChartPreferenceDialog));
            this.legendVisibleCheckBox = new System.Windows.Forms.CheckBox();
            this.breakLinesOnEmptyCheckBox = new System.Windows.Forms.CheckBox();
            this.lineMarkerSizeTrackBar = new System.Windows.Forms.TrackBar();
            this.lineMarkerSizeLabel = new System.Windows.Forms.Label();
            this.showLineMarkersCheckBox = new System.Windows.Forms.CheckBox();
            this.lineWidthControl = new System.Windows.Forms.NumericUpDown();
            this.lineWidthLabel = new System.Windows.Forms.Label();
            this.barWidthTrackBar = new System.Windows.Forms.TrackBar();
            this.barWidthLabel = new System.Windows.Forms.Label();
            this.defaultSeriesTypeLabel = new System.Windows.Forms.Label();
            this.seriesTypeBarRadioButton = new System.Windows.Forms.RadioButton();
            this.seriesTypeLineRadioButton = new System.Windows.Forms.RadioButton();
            this.labelOrientationLabel = new System.Windows.Forms.Label();
            this.verticalLabelOrientation = new System.Windows.Forms.RadioButton();
            this.horizontalLabelOrientation = new System.Windows.Forms.RadioButton();
            this.labelOrientationPanel = new System.Windows.Forms.Panel();
            this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
            this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
            this.defaultTitleLabel = new System.Windows.Forms.Label();
            this.linesSectionTitleLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            this.barsSectionTitleLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
            ((System.ComponentModel.ISupportInitialize)(this.lineMarkerSizeTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lineWidthControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barWidthTrackBar)).BeginInit();
            this.labelOrientationPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // legendVisibleCheckBox
            // 
            resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
            this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
            this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
            // 
            // breakLinesOnEmptyCheckBox
            // 
            resources.ApplyResources(this.breakLinesOnEmptyCheckBox, "breakLinesOnEmptyCheckBox");
            this.breakLinesOnEmptyCheckBox.Name = "breakLinesOnEmptyCheckBox";
            this.breakLinesOnEmptyCheckBox.UseVisualStyleBackColor = true;
            // 
            // lineMarkerSizeTrackBar
            // 
            resources.ApplyResources(this.lineMarkerSizeTrackBar, "lineMarkerSizeTrackBar");
            this.lineMarkerSizeTrackBar.Name = "lineMarkerSizeTrackBar";
            this.lineMarkerSizeTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            // 
            // lineMarkerSizeLabel
            // 
            resources.ApplyResources(this.lineMarkerSizeLabel, "lineMarkerSizeLabel");
            this.lineMarkerSizeLabel.Name = "lineMarkerSizeLabel";
            // 
            // showLineMarkersCheckBox
            // 
            resources.ApplyResources(this.showLineMarkersCheckBox, "showLineMarkersCheckBox");
            this.showLineMarkersCheckBox.Name = "showLineMarkersCheckBox";
            this.showLineMarkersCheckBox.UseVisualStyleBackColor = true;
            // 
            // lineWidthControl
            // 
            resources.ApplyResources(this.lineWidthControl, "lineWidthControl");
            this.lineWidthControl.Name = "lineWidthControl";
            // 
            // lineWidthLabel
            // 
            resources.ApplyResources(this.lineWidthLabel, "lineWidthLabel");
            this.lineWidthLabel.Name = "lineWidthLabel";
            // 
            // barWidthTrackBar
            // 
            resources.ApplyResources(this.barWidthTrackBar, "barWidthTrackBar");
            this.barWidthTrackBar.Name = "barWidthTrackBar";
            this.barWidthTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            // 
            // barWidthLabel
            // 
            resources.ApplyResources(this.barWidthLabel, "barWidthLabel");
            this.barWidthLabel.Name = "barWidthLabel";
            // 
            // defaultSeriesTypeLabel
            // 
            resources.ApplyResources(this.defaultSeriesTypeLabel, "defaultSeriesTypeLabel");
            this.defaultSeriesTypeLabel.Name = "defaultSeriesTypeLabel";
            // 
            // seriesTypeBarRadioButton
            // 
            resources.ApplyResources(this.seriesTypeBarRadioButton, "seriesTypeBarRadioButton");
            this.seriesTypeBarRadioButton.Name = "seriesTypeBarRadioButton";
            this.seriesTypeBarRadioButton.TabStop = true;
            this.seriesTypeBarRadioButton.UseVisualStyleBackColor = true;
            // 
            // seriesTypeLineRadioButton
            // 
            resources.ApplyResources(this.seriesTypeLineRadioButton, "seriesTypeLineRadioButton");
            this.seriesTypeLineRadioButton.Name = "seriesTypeLineRadioButton";
            this.seriesTypeLineRadioButton.TabStop = true;
            this.seriesTypeLineRadioButton.UseVisualStyleBackColor = true;
            // 
            // labelOrientationLabel
            // 
            resources.ApplyResources(this.labelOrientationLabel, "labelOrientationLabel");
            this.labelOrientationLabel.Name = "labelOrientationLabel";
            // 
            // verticalLabelOrientation
            // 
            resources.ApplyResources(this.verticalLabelOrientation, "verticalLabelOrientation");
            this.verticalLabelOrientation.Name = "verticalLabelOrientation";
            this.verticalLabelOrientation.TabStop = true;
            this.verticalLabelOrientation.UseVisualStyleBackColor = true;
            // 
            // horizontalLabelOrientation
            // 
            resources.ApplyResources(this.horizontalLabelOrientation, "horizontalLabelOrientation");
            this.horizontalLabelOrientation.Name = "horizontalLabelOrientation";
            this.horizontalLabelOrientation.TabStop = true;
            this.horizontalLabelOrientation.UseVisualStyleBackColor = true;
            // 
            // labelOrientationPanel
            // 
            this.labelOrientationPanel.Controls.Add(this.labelOrientationLabel);
            this.labelOrientationPanel.Controls.Add(this.horizontalLabelOrientation);
            this.labelOrientationPanel.Controls.Add(this.verticalLabelOrientation);
            resources.ApplyResources(this.labelOrientationPanel, "labelOrientationPanel");
            this.labelOrientationPanel.Name = "labelOrientationPanel";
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
            // linesSectionTitleLabel
            // 
            resources.ApplyResources(this.linesSectionTitleLabel, "linesSectionTitleLabel");
            this.linesSectionTitleLabel.Name = "linesSectionTitleLabel";
            // 
            // barsSectionTitleLabel
            // 
            resources.ApplyResources(this.barsSectionTitleLabel, "barsSectionTitleLabel");
            this.barsSectionTitleLabel.Name = "barsSectionTitleLabel";
            // 
            // CombinationChartPreferenceDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.defaultTitleTextBox);
            this.Controls.Add(this.defaultTitleLabel);
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Controls.Add(this.labelOrientationPanel);
            this.Controls.Add(this.seriesTypeLineRadioButton);
            this.Controls.Add(this.seriesTypeBarRadioButton);
            this.Controls.Add(this.defaultSeriesTypeLabel);
            this.Controls.Add(this.breakLinesOnEmptyCheckBox);
            this.Controls.Add(this.lineMarkerSizeTrackBar);
            this.Controls.Add(this.lineMarkerSizeLabel);
            this.Controls.Add(this.showLineMarkersCheckBox);
            this.Controls.Add(this.lineWidthControl);
            this.Controls.Add(this.lineWidthLabel);
            this.Controls.Add(this.barWidthTrackBar);
            this.Controls.Add(this.barWidthLabel);
            this.Controls.Add(this.linesSectionTitleLabel);
            this.Controls.Add(this.barsSectionTitleLabel);
            this.Controls.Add(this.legendVisibleCheckBox);
            this.Name = "CombinationChartPreferenceDialog";
            this.Validated += new System.EventHandler(this.CombinationChartPreferenceDialog_Validated);
            ((System.ComponentModel.ISupportInitialize)(this.lineMarkerSizeTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lineWidthControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barWidthTrackBar)).EndInit();
            this.labelOrientationPanel.ResumeLayout(false);
            this.labelOrientationPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox legendVisibleCheckBox;
        private System.Windows.Forms.CheckBox breakLinesOnEmptyCheckBox;
        private System.Windows.Forms.TrackBar lineMarkerSizeTrackBar;
        private System.Windows.Forms.Label lineMarkerSizeLabel;
        private System.Windows.Forms.CheckBox showLineMarkersCheckBox;
        private System.Windows.Forms.NumericUpDown lineWidthControl;
        private System.Windows.Forms.Label lineWidthLabel;
        private System.Windows.Forms.TrackBar barWidthTrackBar;
        private System.Windows.Forms.Label barWidthLabel;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider linesSectionTitleLabel;
        private Elteno.Dxp.Forms.Visuals.LabelWithDivider barsSectionTitleLabel;
        private System.Windows.Forms.Label defaultSeriesTypeLabel;
        private System.Windows.Forms.RadioButton seriesTypeBarRadioButton;
        private System.Windows.Forms.RadioButton seriesTypeLineRadioButton;
        private System.Windows.Forms.Label labelOrientationLabel;
        private System.Windows.Forms.RadioButton verticalLabelOrientation;
        private System.Windows.Forms.RadioButton horizontalLabelOrientation;
        private System.Windows.Forms.Panel labelOrientationPanel;
        private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;
        private System.Windows.Forms.TextBox defaultTitleTextBox;
        private System.Windows.Forms.Label defaultTitleLabel;
    }
}
