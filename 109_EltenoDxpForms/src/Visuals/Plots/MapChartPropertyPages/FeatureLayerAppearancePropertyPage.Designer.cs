namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
    partial class FeatureLayerAppearancePropertyPage
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label polygonBorderColorLabel;
        private System.Windows.Forms.Label polygonBorderWeightLabel;
        private ColorComboBox polygonBorderColorComboBox;
        private System.Windows.Forms.NumericUpDown polygonBorderWeightUpDown;
        private System.Windows.Forms.Label transparencyLabel;
        private System.Windows.Forms.TrackBar transparencyTrackBar;
        private System.Windows.Forms.CheckBox useSeparateColorForMarkedCheckBox;
        private System.Windows.Forms.CheckBox includeInAutoZoomCheckBox;
        private System.Windows.Forms.Label lineWeightLabel;
        private System.Windows.Forms.NumericUpDown lineWeightUpDown;
        private System.Windows.Forms.Label pointWeightLabel;
        private System.Windows.Forms.NumericUpDown pointWeightUpDown;
        private System.Windows.Forms.CheckBox includeInResetViewExtentCheckBox;
        private System.Windows.Forms.Label simplifyGeometriesLabel;
        private System.Windows.Forms.ComboBox simplificationThresholdDropDown;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FeatureLayerAppearancePropertyPage));
            this.polygonBorderColorLabel = new System.Windows.Forms.Label();
            this.polygonBorderWeightLabel = new System.Windows.Forms.Label();
            this.polygonBorderColorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
            this.polygonBorderWeightUpDown = new System.Windows.Forms.NumericUpDown();
            this.transparencyLabel = new System.Windows.Forms.Label();
            this.transparencyTrackBar = new System.Windows.Forms.TrackBar();
            this.useSeparateColorForMarkedCheckBox = new System.Windows.Forms.CheckBox();
            this.includeInAutoZoomCheckBox = new System.Windows.Forms.CheckBox();
            this.lineWeightLabel = new System.Windows.Forms.Label();
            this.lineWeightUpDown = new System.Windows.Forms.NumericUpDown();
            this.pointWeightLabel = new System.Windows.Forms.Label();
            this.pointWeightUpDown = new System.Windows.Forms.NumericUpDown();
            this.includeInResetViewExtentCheckBox = new System.Windows.Forms.CheckBox();
            this.simplifyGeometriesLabel = new System.Windows.Forms.Label();
            this.simplificationThresholdDropDown = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.polygonBorderWeightUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lineWeightUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pointWeightUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // polygonBorderColorLabel
            // 
            resources.ApplyResources(this.polygonBorderColorLabel, "polygonBorderColorLabel");
            this.polygonBorderColorLabel.Name = "polygonBorderColorLabel";
            // 
            // polygonBorderWeightLabel
            // 
            resources.ApplyResources(this.polygonBorderWeightLabel, "polygonBorderWeightLabel");
            this.polygonBorderWeightLabel.Name = "polygonBorderWeightLabel";
            // 
            // polygonBorderColorComboBox
            // 
            this.polygonBorderColorComboBox.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.polygonBorderColorComboBox.ColorInfo = ((Elteno.Dxp.Framework.Styles.ColorInfo?)(resources.GetObject("polygonBorderColorComboBox.ColorInfo")));
            this.polygonBorderColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.polygonBorderColorComboBox.DropDownHeight = 1;
            this.polygonBorderColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.polygonBorderColorComboBox.DropDownWidth = 1;
            this.polygonBorderColorComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.polygonBorderColorComboBox, "polygonBorderColorComboBox");
            this.polygonBorderColorComboBox.Items.AddRange(new object[] {
            resources.GetString("polygonBorderColorComboBox.Items")});
            this.polygonBorderColorComboBox.Name = "polygonBorderColorComboBox";
            this.polygonBorderColorComboBox.ShowResetButton = false;
            this.polygonBorderColorComboBox.ColorChanged += new System.EventHandler(this.OnPolygonBorderColorComboBoxColorChanged);
            // 
            // polygonBorderWeightUpDown
            // 
            resources.ApplyResources(this.polygonBorderWeightUpDown, "polygonBorderWeightUpDown");
            this.polygonBorderWeightUpDown.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this.polygonBorderWeightUpDown.Name = "polygonBorderWeightUpDown";
            this.polygonBorderWeightUpDown.ValueChanged += new System.EventHandler(this.OnPolygonBorderWeightUpDownValueChanged);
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
            // lineWeightLabel
            // 
            resources.ApplyResources(this.lineWeightLabel, "lineWeightLabel");
            this.lineWeightLabel.Name = "lineWeightLabel";
            // 
            // lineWeightUpDown
            // 
            resources.ApplyResources(this.lineWeightUpDown, "lineWeightUpDown");
            this.lineWeightUpDown.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this.lineWeightUpDown.Name = "lineWeightUpDown";
            this.lineWeightUpDown.ValueChanged += new System.EventHandler(this.OnLineWeightUpDownValueChanged);
            // 
            // pointWeightLabel
            // 
            resources.ApplyResources(this.pointWeightLabel, "pointWeightLabel");
            this.pointWeightLabel.Name = "pointWeightLabel";
            // 
            // pointWeightUpDown
            // 
            resources.ApplyResources(this.pointWeightUpDown, "pointWeightUpDown");
            this.pointWeightUpDown.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
            this.pointWeightUpDown.Name = "pointWeightUpDown";
            this.pointWeightUpDown.ValueChanged += new System.EventHandler(this.OnPointWeightUpDownValueChanged);
            // 
            // includeInResetViewExtentCheckBox
            // 
            resources.ApplyResources(this.includeInResetViewExtentCheckBox, "includeInResetViewExtentCheckBox");
            this.includeInResetViewExtentCheckBox.Name = "includeInResetViewExtentCheckBox";
            this.includeInResetViewExtentCheckBox.UseVisualStyleBackColor = true;
            this.includeInResetViewExtentCheckBox.CheckedChanged += new System.EventHandler(this.IncludeInResetViewExtentCheckBoxCheckedChanged);
            // 
            // simplifyGeometriesLabel
            // 
            resources.ApplyResources(this.simplifyGeometriesLabel, "simplifyGeometriesLabel");
            this.simplifyGeometriesLabel.Name = "simplifyGeometriesLabel";
            // 
            // simplificationThresholdDropDown
            // 
            this.simplificationThresholdDropDown.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.simplificationThresholdDropDown.FormattingEnabled = true;
            resources.ApplyResources(this.simplificationThresholdDropDown, "simplificationThresholdDropDown");
            this.simplificationThresholdDropDown.Name = "simplificationThresholdDropDown";
            this.simplificationThresholdDropDown.SelectedIndexChanged += new System.EventHandler(this.SimplificationThresholdDropDownSelectedIndexChanged);
            // 
            // FeatureLayerAppearancePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.simplificationThresholdDropDown);
            this.Controls.Add(this.simplifyGeometriesLabel);
            this.Controls.Add(this.includeInResetViewExtentCheckBox);
            this.Controls.Add(this.pointWeightLabel);
            this.Controls.Add(this.pointWeightUpDown);
            this.Controls.Add(this.lineWeightLabel);
            this.Controls.Add(this.lineWeightUpDown);
            this.Controls.Add(this.includeInAutoZoomCheckBox);
            this.Controls.Add(this.useSeparateColorForMarkedCheckBox);
            this.Controls.Add(this.transparencyLabel);
            this.Controls.Add(this.transparencyTrackBar);
            this.Controls.Add(this.polygonBorderColorLabel);
            this.Controls.Add(this.polygonBorderWeightLabel);
            this.Controls.Add(this.polygonBorderWeightUpDown);
            this.Controls.Add(this.polygonBorderColorComboBox);
            this.Name = "FeatureLayerAppearancePropertyPage";
            ((System.ComponentModel.ISupportInitialize)(this.polygonBorderWeightUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.transparencyTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lineWeightUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pointWeightUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
