
namespace Elteno.Dxp.Forms.Visuals.Plots
{
	partial class WaterfallChartAppearancePropertyPage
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
		    System.ComponentModel.ComponentResourceManager resources =
		        new System.ComponentModel.ComponentResourceManager(typeof(WaterfallChartAppearancePropertyPage));
		    this.widthLabel = new System.Windows.Forms.Label();
		    this.widthTrackBar = new System.Windows.Forms.TrackBar();
		    this.panel1 = new System.Windows.Forms.Panel();
		    this.horizontalBarsRadioButton = new System.Windows.Forms.RadioButton();
		    this.verticalBarsRadioButton = new System.Windows.Forms.RadioButton();
		    this.orientationLabel = new System.Windows.Forms.Label();
		    this.timeSeriesOptionsControl = new Elteno.Dxp.Forms.Visuals.Plots.TimeSeriesOptionsControl();
		    this.transparencyLabel = new System.Windows.Forms.Label();
		    this.transparencyTrackBar = new System.Windows.Forms.TrackBar();
		    this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
		    this.sortBlocksCheckBox = new System.Windows.Forms.CheckBox();
		    this.reverseBlockOrderCheckBox = new System.Windows.Forms.CheckBox();
		    this.sortingLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
		    this.connectingLinesColorLabel = new System.Windows.Forms.Label();
		    this.showConnectingLinesCheckBox = new System.Windows.Forms.CheckBox();
		    this.connectingLinesColorComboBox = new ColorComboBox();
		    this.trellisSettingSectionExpandImageLabel = new System.Windows.Forms.Label();
		    this.waterfalloverTrellisColumnsCheckBox = new System.Windows.Forms.CheckBox();
		    this.waterfallOverTrellisPanelsCheckBox = new System.Windows.Forms.CheckBox();
		    this.waterfallOverTrellisRowsCheckBox = new System.Windows.Forms.CheckBox();
		    this.waterfallOverTrellisPagesCheckBox = new System.Windows.Forms.CheckBox();
		    this.waterfallOverTrellisCheckBox = new System.Windows.Forms.CheckBox();
		    this.waterfallOverCategoryAndColorRadioButton = new System.Windows.Forms.RadioButton();
		    this.waterfallOverCategoryRadioButton = new System.Windows.Forms.RadioButton();
		    this.waterfallOverColorRadioButton = new System.Windows.Forms.RadioButton();
		    this.waterfallTerminationLabel = new System.Windows.Forms.Label();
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
		    this.widthTrackBar.Scroll += new System.EventHandler(this.WidthTrackBar_Scroll);
		    this.widthTrackBar.Enter += new System.EventHandler(this.WidthTrackBar_Enter);
		    // 
		    // panel1
		    // 
		    resources.ApplyResources(this.panel1, "panel1");
		    this.panel1.Controls.Add(this.horizontalBarsRadioButton);
		    this.panel1.Controls.Add(this.verticalBarsRadioButton);
		    this.panel1.Controls.Add(this.orientationLabel);
		    this.panel1.Name = "panel1";
		    // 
		    // horizontalBarsRadioButton
		    // 
		    resources.ApplyResources(this.horizontalBarsRadioButton, "horizontalBarsRadioButton");
		    this.horizontalBarsRadioButton.Name = "horizontalBarsRadioButton";
		    this.horizontalBarsRadioButton.TabStop = true;
		    this.horizontalBarsRadioButton.UseVisualStyleBackColor = true;
		    this.horizontalBarsRadioButton.CheckedChanged +=
		        new System.EventHandler(this.BarsOrientation_CheckedChanged);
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
		    this.useSeparateColorForMarkedItems.CheckedChanged +=
		        new System.EventHandler(this.UseSeparateColorForMarkedItemsCheckedChanged);
		    // 
		    // sortBlocksCheckBox
		    // 
		    resources.ApplyResources(this.sortBlocksCheckBox, "sortBlocksCheckBox");
		    this.sortBlocksCheckBox.Name = "sortBlocksCheckBox";
		    this.sortBlocksCheckBox.UseVisualStyleBackColor = true;
		    this.sortBlocksCheckBox.CheckedChanged += new System.EventHandler(this.SortBlocksCheckBoxCheckedChanged);
		    // 
		    // reverseBlockOrderCheckBox
		    // 
		    resources.ApplyResources(this.reverseBlockOrderCheckBox, "reverseBlockOrderCheckBox");
		    this.reverseBlockOrderCheckBox.Name = "reverseBlockOrderCheckBox";
		    this.reverseBlockOrderCheckBox.UseVisualStyleBackColor = true;
		    this.reverseBlockOrderCheckBox.CheckedChanged +=
		        new System.EventHandler(this.ReverseBlockOrderCheckBoxCheckedChanged);
		    // 
		    // sortingLabel
		    // 
		    resources.ApplyResources(this.sortingLabel, "sortingLabel");
		    this.sortingLabel.Name = "sortingLabel";
		    // 
		    // connectingLinesColorLabel
		    // 
		    resources.ApplyResources(this.connectingLinesColorLabel, "connectingLinesColorLabel");
		    this.connectingLinesColorLabel.Name = "connectingLinesColorLabel";
		    // 
		    // showConnectingLinesCheckBox
		    // 
		    resources.ApplyResources(this.showConnectingLinesCheckBox, "showConnectingLinesCheckBox");
		    this.showConnectingLinesCheckBox.Name = "showConnectingLinesCheckBox";
		    this.showConnectingLinesCheckBox.UseVisualStyleBackColor = true;
		    this.showConnectingLinesCheckBox.CheckedChanged +=
		        new System.EventHandler(this.ShowConnectingLinesCheckBoxCheckedChanged);
		    // 
		    // connectingLinesColorComboBox
		    // 
		    this.connectingLinesColorComboBox.Color = System.Drawing.Color.Empty;
		    this.connectingLinesColorComboBox.ColorInfo = null;
		    this.connectingLinesColorComboBox.DropDownHeight = 1;
		    this.connectingLinesColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		    this.connectingLinesColorComboBox.DropDownWidth = 1;
		    this.connectingLinesColorComboBox.FormattingEnabled = true;
		    resources.ApplyResources(this.connectingLinesColorComboBox, "connectingLinesColorComboBox");
		    this.connectingLinesColorComboBox.Items.AddRange(new object[] { resources.GetString("connectingLinesColorComboBox.Items") });
		    this.connectingLinesColorComboBox.Name = "connectingLinesColorComboBox";
		    this.connectingLinesColorComboBox.ShowResetButton = false;
		    this.connectingLinesColorComboBox.ColorChanged +=
		        new System.EventHandler(this.ConnectingLinesColorComboBoxColorChanged);
		    // 
		    // trellisSettingSectionExpandImageLabel
		    // 
		    this.trellisSettingSectionExpandImageLabel.Image = global::Elteno.Dxp.Forms.Properties.Resources.FilterPanelTableCollapse;
		    resources.ApplyResources(this.trellisSettingSectionExpandImageLabel, "trellisSettingSectionExpandImageLabel");
		    this.trellisSettingSectionExpandImageLabel.Name = "trellisSettingSectionExpandImageLabel";
		    this.trellisSettingSectionExpandImageLabel.Click +=
		        new System.EventHandler(this.TrellisSettingSectionExpandImageLabel_Click);
		    // 
		    // waterfalloverTrellisColumnsCheckBox
		    // 
		    resources.ApplyResources(this.waterfalloverTrellisColumnsCheckBox, "waterfalloverTrellisColumnsCheckBox");
		    this.waterfalloverTrellisColumnsCheckBox.Name = "waterfalloverTrellisColumnsCheckBox";
		    this.waterfalloverTrellisColumnsCheckBox.UseVisualStyleBackColor = true;
		    this.waterfalloverTrellisColumnsCheckBox.CheckedChanged +=
		        new System.EventHandler(this.TrellisOverCheckBoxCheckedChanged);
		    // 
		    // waterfallOverTrellisPanelsCheckBox
		    // 
		    resources.ApplyResources(this.waterfallOverTrellisPanelsCheckBox, "waterfallOverTrellisPanelsCheckBox");
		    this.waterfallOverTrellisPanelsCheckBox.Name = "waterfallOverTrellisPanelsCheckBox";
		    this.waterfallOverTrellisPanelsCheckBox.UseVisualStyleBackColor = true;
		    this.waterfallOverTrellisPanelsCheckBox.CheckedChanged +=
		        new System.EventHandler(this.TrellisOverCheckBoxCheckedChanged);
		    // 
		    // waterfallOverTrellisRowsCheckBox
		    // 
		    resources.ApplyResources(this.waterfallOverTrellisRowsCheckBox, "waterfallOverTrellisRowsCheckBox");
		    this.waterfallOverTrellisRowsCheckBox.Name = "waterfallOverTrellisRowsCheckBox";
		    this.waterfallOverTrellisRowsCheckBox.UseVisualStyleBackColor = true;
		    this.waterfallOverTrellisRowsCheckBox.CheckedChanged +=
		        new System.EventHandler(this.TrellisOverCheckBoxCheckedChanged);
		    // 
		    // waterfallOverTrellisPagesCheckBox
		    // 
		    resources.ApplyResources(this.waterfallOverTrellisPagesCheckBox, "waterfallOverTrellisPagesCheckBox");
		    this.waterfallOverTrellisPagesCheckBox.Name = "waterfallOverTrellisPagesCheckBox";
		    this.waterfallOverTrellisPagesCheckBox.UseVisualStyleBackColor = true;
		    this.waterfallOverTrellisPagesCheckBox.CheckedChanged +=
		        new System.EventHandler(this.TrellisOverCheckBoxCheckedChanged);
		    // 
		    // waterfallOverTrellisCheckBox
		    // 
		    resources.ApplyResources(this.waterfallOverTrellisCheckBox, "waterfallOverTrellisCheckBox");
		    this.waterfallOverTrellisCheckBox.Name = "waterfallOverTrellisCheckBox";
		    this.waterfallOverTrellisCheckBox.UseVisualStyleBackColor = true;
		    this.waterfallOverTrellisCheckBox.CheckedChanged +=
		        new System.EventHandler(this.TrellisCheckBox_CheckedChanged);
		    // 
		    // waterfallOverCategoryAndColorRadioButton
		    // 
		    this.waterfallOverCategoryAndColorRadioButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.WaterfallOverAllCat;
		    resources.ApplyResources(this.waterfallOverCategoryAndColorRadioButton, "waterfallOverCategoryAndColorRadioButton");
		    this.waterfallOverCategoryAndColorRadioButton.Name = "waterfallOverCategoryAndColorRadioButton";
		    this.waterfallOverCategoryAndColorRadioButton.TabStop = true;
		    this.waterfallOverCategoryAndColorRadioButton.UseVisualStyleBackColor = true;
		    this.waterfallOverCategoryAndColorRadioButton.CheckedChanged +=
		        new System.EventHandler(this.AxesToIgnoreRadioButtonCheckedChanged);
		    // 
		    // waterfallOverCategoryRadioButton
		    // 
		    this.waterfallOverCategoryRadioButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.WaterfallPerCatColor;
		    resources.ApplyResources(this.waterfallOverCategoryRadioButton, "waterfallOverCategoryRadioButton");
		    this.waterfallOverCategoryRadioButton.Name = "waterfallOverCategoryRadioButton";
		    this.waterfallOverCategoryRadioButton.TabStop = true;
		    this.waterfallOverCategoryRadioButton.UseVisualStyleBackColor = true;
		    this.waterfallOverCategoryRadioButton.CheckedChanged +=
		        new System.EventHandler(this.AxesToIgnoreRadioButtonCheckedChanged);
		    // 
		    // waterfallOverColorRadioButton
		    // 
		    this.waterfallOverColorRadioButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.WaterfallPerValue;
		    resources.ApplyResources(this.waterfallOverColorRadioButton, "waterfallOverColorRadioButton");
		    this.waterfallOverColorRadioButton.Name = "waterfallOverColorRadioButton";
		    this.waterfallOverColorRadioButton.TabStop = true;
		    this.waterfallOverColorRadioButton.UseVisualStyleBackColor = true;
		    this.waterfallOverColorRadioButton.CheckedChanged +=
		        new System.EventHandler(this.AxesToIgnoreRadioButtonCheckedChanged);
		    // 
		    // waterfallTerminationLabel
		    // 
		    resources.ApplyResources(this.waterfallTerminationLabel, "waterfallTerminationLabel");
		    this.waterfallTerminationLabel.Name = "waterfallTerminationLabel";
		    // 
		    // WaterfallChartAppearancePropertyPage
		    // 
		    resources.ApplyResources(this, "$this");
		    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		    this.Controls.Add(this.waterfalloverTrellisColumnsCheckBox);
		    this.Controls.Add(this.trellisSettingSectionExpandImageLabel);
		    this.Controls.Add(this.waterfallOverTrellisPanelsCheckBox);
		    this.Controls.Add(this.waterfallTerminationLabel);
		    this.Controls.Add(this.waterfallOverTrellisRowsCheckBox);
		    this.Controls.Add(this.connectingLinesColorComboBox);
		    this.Controls.Add(this.waterfallOverTrellisPagesCheckBox);
		    this.Controls.Add(this.connectingLinesColorLabel);
		    this.Controls.Add(this.showConnectingLinesCheckBox);
		    this.Controls.Add(this.waterfallOverTrellisCheckBox);
		    this.Controls.Add(this.reverseBlockOrderCheckBox);
		    this.Controls.Add(this.waterfallOverColorRadioButton);
		    this.Controls.Add(this.waterfallOverCategoryRadioButton);
		    this.Controls.Add(this.waterfallOverCategoryAndColorRadioButton);
		    this.Controls.Add(this.sortBlocksCheckBox);
		    this.Controls.Add(this.useSeparateColorForMarkedItems);
		    this.Controls.Add(this.transparencyLabel);
		    this.Controls.Add(this.transparencyTrackBar);
		    this.Controls.Add(this.timeSeriesOptionsControl);
		    this.Controls.Add(this.panel1);
		    this.Controls.Add(this.widthLabel);
		    this.Controls.Add(this.widthTrackBar);
		    this.Controls.Add(this.sortingLabel);
		    this.Name = "WaterfallChartAppearancePropertyPage";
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
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton horizontalBarsRadioButton;
        private System.Windows.Forms.RadioButton verticalBarsRadioButton;
        private System.Windows.Forms.Label orientationLabel;
        private TimeSeriesOptionsControl timeSeriesOptionsControl;
        private System.Windows.Forms.Label transparencyLabel;
        private System.Windows.Forms.TrackBar transparencyTrackBar;
        private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;
        private System.Windows.Forms.CheckBox sortBlocksCheckBox;
        private System.Windows.Forms.CheckBox reverseBlockOrderCheckBox;
        private LabelWithDivider sortingLabel;
        private ColorComboBox connectingLinesColorComboBox;
        private System.Windows.Forms.CheckBox waterfalloverTrellisColumnsCheckBox;
        private System.Windows.Forms.CheckBox waterfallOverTrellisPanelsCheckBox;
        private System.Windows.Forms.CheckBox waterfallOverTrellisRowsCheckBox;
        private System.Windows.Forms.CheckBox waterfallOverTrellisPagesCheckBox;
        private System.Windows.Forms.CheckBox waterfallOverTrellisCheckBox;
        private System.Windows.Forms.RadioButton waterfallOverCategoryAndColorRadioButton;
        private System.Windows.Forms.RadioButton waterfallOverCategoryRadioButton;
        private System.Windows.Forms.RadioButton waterfallOverColorRadioButton;
        private System.Windows.Forms.Label trellisSettingSectionExpandImageLabel;
        private System.Windows.Forms.Label connectingLinesColorLabel;
        private System.Windows.Forms.CheckBox showConnectingLinesCheckBox;
        private System.Windows.Forms.Label waterfallTerminationLabel;
	}
}
