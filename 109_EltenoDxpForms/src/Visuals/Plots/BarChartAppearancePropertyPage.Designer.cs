using System.Windows.Forms;


namespace Elteno.Dxp.Forms.Visuals.Plots
{
	partial class BarChartAppearancePropertyPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BarChartAppearancePropertyPage));
			this.widthLabel = new System.Windows.Forms.Label();
			this.widthTrackBar = new System.Windows.Forms.TrackBar();
			this.checkBoxShowDeselectedBars = new System.Windows.Forms.CheckBox();
			this.sortBarsCheckBox = new System.Windows.Forms.CheckBox();
			this.stackingLabel = new System.Windows.Forms.Label();
			this.sideBySideRadioButton = new System.Windows.Forms.RadioButton();
			this.stackedRadioButton = new System.Windows.Forms.RadioButton();
			this.stacked100RadioButton = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.horizontalBarsRadioButton = new System.Windows.Forms.RadioButton();
			this.verticalBarsRadioButton = new System.Windows.Forms.RadioButton();
			this.orientationLabel = new System.Windows.Forms.Label();
			this.timeSeriesOptionsControl = new Elteno.Dxp.Forms.Visuals.Plots.TimeSeriesOptionsControl();
			this.transparencyLabel = new System.Windows.Forms.Label();
			this.transparencyTrackBar = new System.Windows.Forms.TrackBar();
			this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
			this.sortSegmentsCheckBox = new System.Windows.Forms.CheckBox();
			this.reverseSegmentOrderCheckBox = new System.Windows.Forms.CheckBox();
			this.sortingLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			((System.ComponentModel.ISupportInitialize)(this.widthTrackBar)).BeginInit();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).BeginInit();
			this.SuspendLayout();
			// 
			// widthLabel
			// 
			resources.ApplyResources(this.widthLabel, "widthLabel");
			this.widthLabel.Name = "widthLabel";
			// 
			// widthTrackBar
			// 
			resources.ApplyResources(this.widthTrackBar, "widthTrackBar");
			this.widthTrackBar.LargeChange = 10;
			this.widthTrackBar.Maximum = 100;
			this.widthTrackBar.Name = "widthTrackBar";
			this.widthTrackBar.TickFrequency = 10;
			this.widthTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
			this.widthTrackBar.Value = 50;
			this.widthTrackBar.Scroll += new System.EventHandler(this.widthTrackBar_Scroll);
			this.widthTrackBar.Enter += new System.EventHandler(this.widthTrackBar_Enter);
			// 
			// checkBoxShowDeselectedBars
			// 
			resources.ApplyResources(this.checkBoxShowDeselectedBars, "checkBoxShowDeselectedBars");
			this.checkBoxShowDeselectedBars.Name = "checkBoxShowDeselectedBars";
			this.checkBoxShowDeselectedBars.UseVisualStyleBackColor = true;
			this.checkBoxShowDeselectedBars.CheckedChanged += new System.EventHandler(this.checkBoxShowDeselectedBars_CheckedChanged);
			// 
			// sortBarsCheckBox
			// 
			resources.ApplyResources(this.sortBarsCheckBox, "sortBarsCheckBox");
			this.sortBarsCheckBox.Name = "sortBarsCheckBox";
			this.sortBarsCheckBox.UseVisualStyleBackColor = true;
			this.sortBarsCheckBox.CheckedChanged += new System.EventHandler(this.sortBarsCheckBox_CheckedChanged);
			// 
			// stackingLabel
			// 
			resources.ApplyResources(this.stackingLabel, "stackingLabel");
			this.stackingLabel.Name = "stackingLabel";
			// 
			// sideBySideRadioButton
			// 
			resources.ApplyResources(this.sideBySideRadioButton, "sideBySideRadioButton");
			this.sideBySideRadioButton.Name = "sideBySideRadioButton";
			this.sideBySideRadioButton.TabStop = true;
			this.sideBySideRadioButton.UseVisualStyleBackColor = true;
			this.sideBySideRadioButton.CheckedChanged += new System.EventHandler(this.sideBySideRadioButton_CheckedChanged);
			// 
			// stackedRadioButton
			// 
			resources.ApplyResources(this.stackedRadioButton, "stackedRadioButton");
			this.stackedRadioButton.Name = "stackedRadioButton";
			this.stackedRadioButton.TabStop = true;
			this.stackedRadioButton.UseVisualStyleBackColor = true;
			this.stackedRadioButton.CheckedChanged += new System.EventHandler(this.stackedRadioButton_CheckedChanged);
			// 
			// stacked100RadioButton
			// 
			resources.ApplyResources(this.stacked100RadioButton, "stacked100RadioButton");
			this.stacked100RadioButton.Name = "stacked100RadioButton";
			this.stacked100RadioButton.TabStop = true;
			this.stacked100RadioButton.UseVisualStyleBackColor = true;
			this.stacked100RadioButton.CheckedChanged += new System.EventHandler(this.stacked100RadioButton_CheckedChanged);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.horizontalBarsRadioButton);
			this.panel1.Controls.Add(this.verticalBarsRadioButton);
			this.panel1.Controls.Add(this.orientationLabel);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// horizontalBarsRadioButton
			// 
			resources.ApplyResources(this.horizontalBarsRadioButton, "horizontalBarsRadioButton");
			this.horizontalBarsRadioButton.Name = "horizontalBarsRadioButton";
			this.horizontalBarsRadioButton.TabStop = true;
			this.horizontalBarsRadioButton.UseVisualStyleBackColor = true;
			this.horizontalBarsRadioButton.CheckedChanged += new System.EventHandler(this.BarsOrientation_CheckedChanged);
			// 
			// verticalBarsRadioButton
			// 
			resources.ApplyResources(this.verticalBarsRadioButton, "verticalBarsRadioButton");
			this.verticalBarsRadioButton.Name = "verticalBarsRadioButton";
			this.verticalBarsRadioButton.TabStop = true;
			this.verticalBarsRadioButton.UseVisualStyleBackColor = true;
			this.verticalBarsRadioButton.CheckedChanged += new System.EventHandler(this.BarsOrientation_CheckedChanged);
			// 
			// orientationLabel
			// 
			resources.ApplyResources(this.orientationLabel, "orientationLabel");
			this.orientationLabel.Name = "orientationLabel";
			// 
			// timeSeriesOptionsControl
			// 
			resources.ApplyResources(this.timeSeriesOptionsControl, "timeSeriesOptionsControl");
			this.timeSeriesOptionsControl.Name = "timeSeriesOptionsControl";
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
			// sortSegmentsCheckBox
			// 
			resources.ApplyResources(this.sortSegmentsCheckBox, "sortSegmentsCheckBox");
			this.sortSegmentsCheckBox.Name = "sortSegmentsCheckBox";
			this.sortSegmentsCheckBox.UseVisualStyleBackColor = true;
			this.sortSegmentsCheckBox.CheckedChanged += new System.EventHandler(this.SortSegmentsCheckBoxCheckedChanged);
			// 
			// reverseSegmentOrderCheckBox
			// 
			resources.ApplyResources(this.reverseSegmentOrderCheckBox, "reverseSegmentOrderCheckBox");
			this.reverseSegmentOrderCheckBox.Name = "reverseSegmentOrderCheckBox";
			this.reverseSegmentOrderCheckBox.UseVisualStyleBackColor = true;
			this.reverseSegmentOrderCheckBox.CheckedChanged += new System.EventHandler(this.ReverseSegmentOrderCheckBoxCheckedChanged);
			// 
			// sortingLabel
			// 
			resources.ApplyResources(this.sortingLabel, "sortingLabel");
			this.sortingLabel.Name = "sortingLabel";
			// 
			// BarChartAppearancePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.reverseSegmentOrderCheckBox);
			this.Controls.Add(this.sortSegmentsCheckBox);
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.transparencyLabel);
			this.Controls.Add(this.transparencyTrackBar);
			this.Controls.Add(this.timeSeriesOptionsControl);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.stacked100RadioButton);
			this.Controls.Add(this.stackedRadioButton);
			this.Controls.Add(this.sideBySideRadioButton);
			this.Controls.Add(this.stackingLabel);
			this.Controls.Add(this.sortBarsCheckBox);
			this.Controls.Add(this.checkBoxShowDeselectedBars);
			this.Controls.Add(this.widthLabel);
			this.Controls.Add(this.widthTrackBar);
			this.Controls.Add(this.sortingLabel);
			this.Name = "BarChartAppearancePropertyPage";
			((System.ComponentModel.ISupportInitialize)(this.widthTrackBar)).EndInit();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private System.Windows.Forms.Label widthLabel;
		private System.Windows.Forms.TrackBar widthTrackBar;
		private System.Windows.Forms.CheckBox checkBoxShowDeselectedBars;
		private System.Windows.Forms.CheckBox sortBarsCheckBox;
		private System.Windows.Forms.Label stackingLabel;
		private System.Windows.Forms.RadioButton sideBySideRadioButton;
		private System.Windows.Forms.RadioButton stackedRadioButton;
		private System.Windows.Forms.RadioButton stacked100RadioButton;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton horizontalBarsRadioButton;
		private System.Windows.Forms.RadioButton verticalBarsRadioButton;
		private System.Windows.Forms.Label orientationLabel;
		private TimeSeriesOptionsControl timeSeriesOptionsControl;
		private System.Windows.Forms.Label transparencyLabel;
		private System.Windows.Forms.TrackBar transparencyTrackBar;
		private CheckBox useSeparateColorForMarkedItems;
		private CheckBox sortSegmentsCheckBox;
		private CheckBox reverseSegmentOrderCheckBox;
		private LabelWithDivider sortingLabel;
	}
}
