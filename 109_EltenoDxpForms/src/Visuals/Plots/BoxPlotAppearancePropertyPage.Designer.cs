using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Visuals.Plots {
    
    
	partial class BoxPlotAppearancePropertyPage 
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BoxPlotAppearancePropertyPage));
            this.jitteringLabel = new System.Windows.Forms.Label();
            this.xJitteringTrackBar = new System.Windows.Forms.TrackBar();
            this.showDistributionCheckBox = new System.Windows.Forms.CheckBox();
            this.widthLabel = new System.Windows.Forms.Label();
            this.widthTrackBarBox = new System.Windows.Forms.TrackBar();
            this.label2 = new System.Windows.Forms.Label();
            this.markerSizeTrackBar = new System.Windows.Forms.TrackBar();
            this.showConfidenceIntervalCheckBox = new System.Windows.Forms.CheckBox();
            this.showGridlinesCheckBox = new System.Windows.Forms.CheckBox();
            this.relativeScaleCheckBox = new System.Windows.Forms.CheckBox();
            this.ShowComparisonCirclescheckBox = new System.Windows.Forms.CheckBox();
            this.AlphaLevelComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.transparencyLabel = new System.Windows.Forms.Label();
            this.transparencyTrackBar = new System.Windows.Forms.TrackBar();
            this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.xJitteringTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.widthTrackBarBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.markerSizeTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // jitteringLabel
            // 
            resources.ApplyResources(this.jitteringLabel, "jitteringLabel");
            this.jitteringLabel.Name = "jitteringLabel";
            // 
            // xJitteringTrackBar
            // 
            resources.ApplyResources(this.xJitteringTrackBar, "xJitteringTrackBar");
            this.xJitteringTrackBar.Maximum = 1000;
            this.xJitteringTrackBar.Name = "xJitteringTrackBar";
            this.xJitteringTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.xJitteringTrackBar.Scroll += new System.EventHandler(this.xJitteringTrackBar_Scroll);
            this.xJitteringTrackBar.Enter += new System.EventHandler(this.trackBar_Enter);
            // 
            // showDistributionCheckBox
            // 
            resources.ApplyResources(this.showDistributionCheckBox, "showDistributionCheckBox");
            this.showDistributionCheckBox.Name = "showDistributionCheckBox";
            this.showDistributionCheckBox.UseVisualStyleBackColor = true;
            this.showDistributionCheckBox.CheckedChanged += new System.EventHandler(this.showDistributionCheckBox_CheckedChanged);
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
            this.widthTrackBarBox.Scroll += new System.EventHandler(this.widthTrackBarBox_Scroll);
            this.widthTrackBarBox.Enter += new System.EventHandler(this.trackBar_Enter);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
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
            this.markerSizeTrackBar.Scroll += new System.EventHandler(this.markerSizeTrackBar_Scroll);
            this.markerSizeTrackBar.Enter += new System.EventHandler(this.trackBar_Enter);
            // 
            // showConfidenceIntervalCheckBox
            // 
            resources.ApplyResources(this.showConfidenceIntervalCheckBox, "showConfidenceIntervalCheckBox");
            this.showConfidenceIntervalCheckBox.Name = "showConfidenceIntervalCheckBox";
            this.showConfidenceIntervalCheckBox.UseVisualStyleBackColor = true;
            this.showConfidenceIntervalCheckBox.CheckedChanged += new System.EventHandler(this.showConfidenceIntervalCheckBox_CheckedChanged);
            // 
            // showGridlinesCheckBox
            // 
            resources.ApplyResources(this.showGridlinesCheckBox, "showGridlinesCheckBox");
            this.showGridlinesCheckBox.Name = "showGridlinesCheckBox";
            this.showGridlinesCheckBox.UseVisualStyleBackColor = true;
            this.showGridlinesCheckBox.CheckedChanged += new System.EventHandler(this.showGridlinesCheckBox_CheckedChanged);
            // 
            // relativeScaleCheckBox
            // 
            resources.ApplyResources(this.relativeScaleCheckBox, "relativeScaleCheckBox");
            this.relativeScaleCheckBox.Name = "relativeScaleCheckBox";
            this.relativeScaleCheckBox.UseVisualStyleBackColor = true;
            this.relativeScaleCheckBox.CheckedChanged += new System.EventHandler(this.relativeScaleCheckBox_CheckedChanged);
            // 
            // ShowComparisonCirclescheckBox
            // 
            resources.ApplyResources(this.ShowComparisonCirclescheckBox, "ShowComparisonCirclescheckBox");
            this.ShowComparisonCirclescheckBox.Name = "ShowComparisonCirclescheckBox";
            this.ShowComparisonCirclescheckBox.UseVisualStyleBackColor = true;
            this.ShowComparisonCirclescheckBox.CheckedChanged += new System.EventHandler(this.ShowComparisonCirclescheckBox_CheckedChanged);
            // 
            // AlphaLevelComboBox
            // 
            this.AlphaLevelComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.AlphaLevelComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.AlphaLevelComboBox, "AlphaLevelComboBox");
            this.AlphaLevelComboBox.Name = "AlphaLevelComboBox";
            this.AlphaLevelComboBox.SelectedIndexChanged += new System.EventHandler(this.AlphaLevelComboBox_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // transparencyLabel
            // 
            resources.ApplyResources(this.transparencyLabel, "transparencyLabel");
            this.transparencyLabel.Name = "transparencyLabel";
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
            // useSeparateColorForMarkedItems
            // 
            resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
            this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
            this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
            this.useSeparateColorForMarkedItems.CheckedChanged += new System.EventHandler(this.UseSeparateColorForMarkedItemsCheckedChanged);
            // 
            // BoxPlotAppearancePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Controls.Add(this.transparencyLabel);
            this.Controls.Add(this.transparencyTrackBar);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.AlphaLevelComboBox);
            this.Controls.Add(this.ShowComparisonCirclescheckBox);
            this.Controls.Add(this.relativeScaleCheckBox);
            this.Controls.Add(this.showGridlinesCheckBox);
            this.Controls.Add(this.showConfidenceIntervalCheckBox);
            this.Controls.Add(this.markerSizeTrackBar);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.showDistributionCheckBox);
            this.Controls.Add(this.widthTrackBarBox);
            this.Controls.Add(this.xJitteringTrackBar);
            this.Controls.Add(this.jitteringLabel);
            this.Controls.Add(this.widthLabel);
            this.Name = "BoxPlotAppearancePropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.xJitteringTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.widthTrackBarBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.markerSizeTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

		private Label jitteringLabel;
		private TrackBar xJitteringTrackBar;
		private CheckBox showDistributionCheckBox;
		private Label widthLabel;
		private TrackBar widthTrackBarBox;
		private Label label2;
		private TrackBar markerSizeTrackBar;
		private CheckBox showConfidenceIntervalCheckBox;
		private CheckBox showGridlinesCheckBox;
		private CheckBox relativeScaleCheckBox;
		private CheckBox ShowComparisonCirclescheckBox;
		private ComboBox AlphaLevelComboBox;
		private Label label1;
		private Label transparencyLabel;
		private TrackBar transparencyTrackBar;
        private CheckBox useSeparateColorForMarkedItems;
	}
}
