using Elteno.Dxp.Forms.Visuals;


namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	partial class VisualizationPreferenceDialog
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
			if (disposing && (components != null))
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualizationPreferenceDialog));
			this.fixedColorLabel = new System.Windows.Forms.Label();
			this.categoricalColorSchemeLabel = new System.Windows.Forms.Label();
			this.continuousColorSchemeLabel = new System.Windows.Forms.Label();
			this.panel2 = new System.Windows.Forms.Panel();
			this.toolTipVisualizationProperties = new System.Windows.Forms.RadioButton();
			this.tooltipDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.toolTipValueNames = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.zoomForAxesDivider = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.manualZoom = new System.Windows.Forms.RadioButton();
			this.automaticZoom = new System.Windows.Forms.RadioButton();
			this.showTitleCheckBox = new System.Windows.Forms.CheckBox();
			this.categoricalDefaultColorSchemeLabel = new System.Windows.Forms.TextBox();
			this.continuousDefaultColorSchemeLabel = new System.Windows.Forms.TextBox();
			this.showGridlinesCheckBox = new System.Windows.Forms.CheckBox();
			this.showDescriptionCheckBox = new System.Windows.Forms.CheckBox();
			this.limitingMarkingsEmptyMessageTextBox = new System.Windows.Forms.TextBox();
			this.limitingMarkingsEmptyBehaviorComboBox = new System.Windows.Forms.ComboBox();
			this.limitingMarkingsEmptyBehaviorLabel = new System.Windows.Forms.Label();
			this.limitingMarkingsEmptyMessageLabel = new System.Windows.Forms.Label();
			this.preferredAggregationMethodForNumericColumnsLabel = new System.Windows.Forms.Label();
			this.preferredAggregationMethodForNumericColumnsComboBox = new System.Windows.Forms.ComboBox();
			this.maxValuesPerLegendItemUpDown = new System.Windows.Forms.NumericUpDown();
			this.maxValuesPerLegendItemUseDefault = new System.Windows.Forms.RadioButton();
			this.maxValuesPerLegendItemRadioButton = new System.Windows.Forms.RadioButton();
			this.panel3 = new System.Windows.Forms.Panel();
			this.maxValuesPerLegendItemLabel = new System.Windows.Forms.Label();
			this.labelWithDivider4 = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.labelWithDivider3 = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.labelWithDivider2 = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.continuousColorSchemePicker = new Elteno.Dxp.Forms.Visuals.Coloring.ColorSchemePicker();
			this.categoricalColorSchemePicker = new Elteno.Dxp.Forms.Visuals.Coloring.ColorSchemePicker();
			this.labelWithDivider1 = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.fixedColorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.maxValuesPerLegendItemUpDown)).BeginInit();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// fixedColorLabel
			// 
			resources.ApplyResources(this.fixedColorLabel, "fixedColorLabel");
			this.fixedColorLabel.Name = "fixedColorLabel";
			// 
			// categoricalColorSchemeLabel
			// 
			resources.ApplyResources(this.categoricalColorSchemeLabel, "categoricalColorSchemeLabel");
			this.categoricalColorSchemeLabel.Name = "categoricalColorSchemeLabel";
			// 
			// continuousColorSchemeLabel
			// 
			resources.ApplyResources(this.continuousColorSchemeLabel, "continuousColorSchemeLabel");
			this.continuousColorSchemeLabel.Name = "continuousColorSchemeLabel";
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Controls.Add(this.toolTipVisualizationProperties);
			this.panel2.Controls.Add(this.tooltipDivider);
			this.panel2.Controls.Add(this.toolTipValueNames);
			this.panel2.Name = "panel2";
			// 
			// toolTipVisualizationProperties
			// 
			resources.ApplyResources(this.toolTipVisualizationProperties, "toolTipVisualizationProperties");
			this.toolTipVisualizationProperties.Name = "toolTipVisualizationProperties";
			this.toolTipVisualizationProperties.TabStop = true;
			this.toolTipVisualizationProperties.UseVisualStyleBackColor = true;
			// 
			// tooltipDivider
			// 
			resources.ApplyResources(this.tooltipDivider, "tooltipDivider");
			this.tooltipDivider.Name = "tooltipDivider";
			// 
			// toolTipValueNames
			// 
			resources.ApplyResources(this.toolTipValueNames, "toolTipValueNames");
			this.toolTipValueNames.Name = "toolTipValueNames";
			this.toolTipValueNames.TabStop = true;
			this.toolTipValueNames.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.zoomForAxesDivider);
			this.panel1.Controls.Add(this.manualZoom);
			this.panel1.Controls.Add(this.automaticZoom);
			this.panel1.Name = "panel1";
			// 
			// zoomForAxesDivider
			// 
			resources.ApplyResources(this.zoomForAxesDivider, "zoomForAxesDivider");
			this.zoomForAxesDivider.Name = "zoomForAxesDivider";
			// 
			// manualZoom
			// 
			resources.ApplyResources(this.manualZoom, "manualZoom");
			this.manualZoom.Name = "manualZoom";
			this.manualZoom.TabStop = true;
			this.manualZoom.UseVisualStyleBackColor = true;
			// 
			// automaticZoom
			// 
			resources.ApplyResources(this.automaticZoom, "automaticZoom");
			this.automaticZoom.Name = "automaticZoom";
			this.automaticZoom.TabStop = true;
			this.automaticZoom.UseVisualStyleBackColor = true;
			// 
			// showTitleCheckBox
			// 
			resources.ApplyResources(this.showTitleCheckBox, "showTitleCheckBox");
			this.showTitleCheckBox.Name = "showTitleCheckBox";
			this.showTitleCheckBox.UseVisualStyleBackColor = true;
			// 
			// categoricalDefaultColorSchemeLabel
			// 
			this.categoricalDefaultColorSchemeLabel.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.categoricalDefaultColorSchemeLabel, "categoricalDefaultColorSchemeLabel");
			this.categoricalDefaultColorSchemeLabel.Name = "categoricalDefaultColorSchemeLabel";
			this.categoricalDefaultColorSchemeLabel.ReadOnly = true;
			// 
			// continuousDefaultColorSchemeLabel
			// 
			this.continuousDefaultColorSchemeLabel.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.continuousDefaultColorSchemeLabel, "continuousDefaultColorSchemeLabel");
			this.continuousDefaultColorSchemeLabel.Name = "continuousDefaultColorSchemeLabel";
			this.continuousDefaultColorSchemeLabel.ReadOnly = true;
			// 
			// showGridlinesCheckBox
			// 
			resources.ApplyResources(this.showGridlinesCheckBox, "showGridlinesCheckBox");
			this.showGridlinesCheckBox.Name = "showGridlinesCheckBox";
			this.showGridlinesCheckBox.UseVisualStyleBackColor = true;
			// 
			// showDescriptionCheckBox
			// 
			resources.ApplyResources(this.showDescriptionCheckBox, "showDescriptionCheckBox");
			this.showDescriptionCheckBox.Name = "showDescriptionCheckBox";
			this.showDescriptionCheckBox.UseVisualStyleBackColor = true;
			// 
			// limitingMarkingsEmptyMessageTextBox
			// 
			resources.ApplyResources(this.limitingMarkingsEmptyMessageTextBox, "limitingMarkingsEmptyMessageTextBox");
			this.limitingMarkingsEmptyMessageTextBox.Name = "limitingMarkingsEmptyMessageTextBox";
			this.limitingMarkingsEmptyMessageTextBox.TextChanged += new System.EventHandler(this.LimitingMarkingsEmptyMessageTextChanged);
			// 
			// limitingMarkingsEmptyBehaviorComboBox
			// 
			resources.ApplyResources(this.limitingMarkingsEmptyBehaviorComboBox, "limitingMarkingsEmptyBehaviorComboBox");
			this.limitingMarkingsEmptyBehaviorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.limitingMarkingsEmptyBehaviorComboBox.FormattingEnabled = true;
			this.limitingMarkingsEmptyBehaviorComboBox.Name = "limitingMarkingsEmptyBehaviorComboBox";
			this.limitingMarkingsEmptyBehaviorComboBox.SelectedIndexChanged += new System.EventHandler(this.LimitingMarkingsEmptyBehaviorSelectedIndexChanged);
			// 
			// limitingMarkingsEmptyBehaviorLabel
			// 
			resources.ApplyResources(this.limitingMarkingsEmptyBehaviorLabel, "limitingMarkingsEmptyBehaviorLabel");
			this.limitingMarkingsEmptyBehaviorLabel.Name = "limitingMarkingsEmptyBehaviorLabel";
			// 
			// limitingMarkingsEmptyMessageLabel
			// 
			resources.ApplyResources(this.limitingMarkingsEmptyMessageLabel, "limitingMarkingsEmptyMessageLabel");
			this.limitingMarkingsEmptyMessageLabel.Name = "limitingMarkingsEmptyMessageLabel";
			// 
			// preferredAggregationMethodForNumericColumnsLabel
			// 
			resources.ApplyResources(this.preferredAggregationMethodForNumericColumnsLabel, "preferredAggregationMethodForNumericColumnsLabel");
			this.preferredAggregationMethodForNumericColumnsLabel.Name = "preferredAggregationMethodForNumericColumnsLabel";
			// 
			// preferredAggregationMethodForNumericColumnsComboBox
			// 
			resources.ApplyResources(this.preferredAggregationMethodForNumericColumnsComboBox, "preferredAggregationMethodForNumericColumnsComboBox");
			this.preferredAggregationMethodForNumericColumnsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.preferredAggregationMethodForNumericColumnsComboBox.FormattingEnabled = true;
			this.preferredAggregationMethodForNumericColumnsComboBox.Name = "preferredAggregationMethodForNumericColumnsComboBox";
			this.preferredAggregationMethodForNumericColumnsComboBox.SelectedIndexChanged += new System.EventHandler(this.PreferredAggregationMethodForNumericColumnsSelectedIndexChanged);
			// 
			// maxValuesPerLegendItemUpDown
			// 
			resources.ApplyResources(this.maxValuesPerLegendItemUpDown, "maxValuesPerLegendItemUpDown");
			this.maxValuesPerLegendItemUpDown.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
			this.maxValuesPerLegendItemUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.maxValuesPerLegendItemUpDown.Name = "maxValuesPerLegendItemUpDown";
			this.maxValuesPerLegendItemUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// maxValuesPerLegendItemUseDefault
			// 
			resources.ApplyResources(this.maxValuesPerLegendItemUseDefault, "maxValuesPerLegendItemUseDefault");
			this.maxValuesPerLegendItemUseDefault.Name = "maxValuesPerLegendItemUseDefault";
			this.maxValuesPerLegendItemUseDefault.UseVisualStyleBackColor = true;
			this.maxValuesPerLegendItemUseDefault.CheckedChanged += new System.EventHandler(this.UseDefaultLegendItemsCheckedChanged);
			// 
			// maxValuesPerLegendItemRadioButton
			// 
			resources.ApplyResources(this.maxValuesPerLegendItemRadioButton, "maxValuesPerLegendItemRadioButton");
			this.maxValuesPerLegendItemRadioButton.Name = "maxValuesPerLegendItemRadioButton";
			this.maxValuesPerLegendItemRadioButton.UseVisualStyleBackColor = true;
			// 
			// panel3
			// 
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.Controls.Add(this.maxValuesPerLegendItemLabel);
			this.panel3.Controls.Add(this.labelWithDivider4);
			this.panel3.Controls.Add(this.maxValuesPerLegendItemUseDefault);
			this.panel3.Controls.Add(this.maxValuesPerLegendItemRadioButton);
			this.panel3.Controls.Add(this.maxValuesPerLegendItemUpDown);
			this.panel3.Name = "panel3";
			// 
			// maxValuesPerLegendItemLabel
			// 
			resources.ApplyResources(this.maxValuesPerLegendItemLabel, "maxValuesPerLegendItemLabel");
			this.maxValuesPerLegendItemLabel.Name = "maxValuesPerLegendItemLabel";
			// 
			// labelWithDivider4
			// 
			resources.ApplyResources(this.labelWithDivider4, "labelWithDivider4");
			this.labelWithDivider4.Name = "labelWithDivider4";
			// 
			// labelWithDivider3
			// 
			resources.ApplyResources(this.labelWithDivider3, "labelWithDivider3");
			this.labelWithDivider3.Name = "labelWithDivider3";
			// 
			// labelWithDivider2
			// 
			resources.ApplyResources(this.labelWithDivider2, "labelWithDivider2");
			this.labelWithDivider2.Name = "labelWithDivider2";
			// 
			// continuousColorSchemePicker
			// 
			resources.ApplyResources(this.continuousColorSchemePicker, "continuousColorSchemePicker");
			this.continuousColorSchemePicker.Name = "continuousColorSchemePicker";
			// 
			// categoricalColorSchemePicker
			// 
			resources.ApplyResources(this.categoricalColorSchemePicker, "categoricalColorSchemePicker");
			this.categoricalColorSchemePicker.Name = "categoricalColorSchemePicker";
			// 
			// labelWithDivider1
			// 
			resources.ApplyResources(this.labelWithDivider1, "labelWithDivider1");
			this.labelWithDivider1.Name = "labelWithDivider1";
			// 
			// fixedColorComboBox
			// 
			this.fixedColorComboBox.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.fixedColorComboBox.ColorInfo = ((System.Nullable<Elteno.Dxp.Framework.Styles.ColorInfo>)(resources.GetObject("fixedColorComboBox.ColorInfo")));
			this.fixedColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.fixedColorComboBox.DropDownHeight = 1;
			this.fixedColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fixedColorComboBox.DropDownWidth = 1;
			this.fixedColorComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.fixedColorComboBox, "fixedColorComboBox");
			this.fixedColorComboBox.Items.AddRange(new object[] {
            resources.GetString("fixedColorComboBox.Items"),
            resources.GetString("fixedColorComboBox.Items1"),
            resources.GetString("fixedColorComboBox.Items2"),
            resources.GetString("fixedColorComboBox.Items3"),
            resources.GetString("fixedColorComboBox.Items4"),
            resources.GetString("fixedColorComboBox.Items5"),
            resources.GetString("fixedColorComboBox.Items6"),
            resources.GetString("fixedColorComboBox.Items7"),
            resources.GetString("fixedColorComboBox.Items8"),
            resources.GetString("fixedColorComboBox.Items9"),
            resources.GetString("fixedColorComboBox.Items10"),
            resources.GetString("fixedColorComboBox.Items11"),
            resources.GetString("fixedColorComboBox.Items12"),
            resources.GetString("fixedColorComboBox.Items13"),
            resources.GetString("fixedColorComboBox.Items14")});
			this.fixedColorComboBox.Name = "fixedColorComboBox";
			this.fixedColorComboBox.ShowResetButton = false;
			// 
			// VisualizationPreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panel3);
			this.Controls.Add(this.preferredAggregationMethodForNumericColumnsComboBox);
			this.Controls.Add(this.preferredAggregationMethodForNumericColumnsLabel);
			this.Controls.Add(this.labelWithDivider3);
			this.Controls.Add(this.limitingMarkingsEmptyMessageLabel);
			this.Controls.Add(this.limitingMarkingsEmptyMessageTextBox);
			this.Controls.Add(this.limitingMarkingsEmptyBehaviorComboBox);
			this.Controls.Add(this.limitingMarkingsEmptyBehaviorLabel);
			this.Controls.Add(this.labelWithDivider2);
			this.Controls.Add(this.showDescriptionCheckBox);
			this.Controls.Add(this.showGridlinesCheckBox);
			this.Controls.Add(this.continuousDefaultColorSchemeLabel);
			this.Controls.Add(this.categoricalDefaultColorSchemeLabel);
			this.Controls.Add(this.continuousColorSchemePicker);
			this.Controls.Add(this.categoricalColorSchemePicker);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.labelWithDivider1);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.fixedColorComboBox);
			this.Controls.Add(this.fixedColorLabel);
			this.Controls.Add(this.categoricalColorSchemeLabel);
			this.Controls.Add(this.continuousColorSchemeLabel);
			this.Controls.Add(this.showTitleCheckBox);
			this.Name = "VisualizationPreferenceDialog";
			this.Validated += new System.EventHandler(this.VisualizationPreferenceDialog_Validated);
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.maxValuesPerLegendItemUpDown)).EndInit();
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label fixedColorLabel;
		private System.Windows.Forms.Label categoricalColorSchemeLabel;
		private System.Windows.Forms.Label continuousColorSchemeLabel;
		private ColorComboBox fixedColorComboBox;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.RadioButton toolTipVisualizationProperties;
		private LabelWithDivider tooltipDivider;
		private System.Windows.Forms.RadioButton toolTipValueNames;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton manualZoom;
		private LabelWithDivider zoomForAxesDivider;
		private System.Windows.Forms.RadioButton automaticZoom;
		private LabelWithDivider labelWithDivider1;
		private System.Windows.Forms.CheckBox showTitleCheckBox;
		private Elteno.Dxp.Forms.Visuals.Coloring.ColorSchemePicker categoricalColorSchemePicker;
		private Elteno.Dxp.Forms.Visuals.Coloring.ColorSchemePicker continuousColorSchemePicker;
		private System.Windows.Forms.TextBox categoricalDefaultColorSchemeLabel;
		private System.Windows.Forms.TextBox continuousDefaultColorSchemeLabel;
		private System.Windows.Forms.CheckBox showGridlinesCheckBox;
		private System.Windows.Forms.CheckBox showDescriptionCheckBox;
		private LabelWithDivider labelWithDivider2;
		private System.Windows.Forms.TextBox limitingMarkingsEmptyMessageTextBox;
		private System.Windows.Forms.ComboBox limitingMarkingsEmptyBehaviorComboBox;
		private System.Windows.Forms.Label limitingMarkingsEmptyBehaviorLabel;
		private System.Windows.Forms.Label limitingMarkingsEmptyMessageLabel;
		private LabelWithDivider labelWithDivider3;
		private System.Windows.Forms.Label preferredAggregationMethodForNumericColumnsLabel;
		private System.Windows.Forms.ComboBox preferredAggregationMethodForNumericColumnsComboBox;
		private LabelWithDivider labelWithDivider4;
		private System.Windows.Forms.NumericUpDown maxValuesPerLegendItemUpDown;
		private System.Windows.Forms.RadioButton maxValuesPerLegendItemUseDefault;
		private System.Windows.Forms.RadioButton maxValuesPerLegendItemRadioButton;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label maxValuesPerLegendItemLabel;
	}
}
