namespace Elteno.Dxp.Forms.Visuals.Plots
{
	partial class ScatterPlotMarkerShapePropertyPage
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScatterPlotMarkerShapePropertyPage));
			this.modeByColumnRadioButton = new System.Windows.Forms.RadioButton();
			this.axisTrayControl1 = new AxisTrayControl();
			this.defaultShapeLabel = new System.Windows.Forms.Label();
			this.shapeByLabel = new System.Windows.Forms.Label();
			this.fixedShapeComboBox = new ShapeComboBox();
			this.shapeSchemeListView1 = new ShapeSchemeListView();
			this.modeFixedRadioButton = new System.Windows.Forms.RadioButton();
			this.modePieRadioButton = new System.Windows.Forms.RadioButton();
			this.fixedGroupBox = new System.Windows.Forms.GroupBox();
			this.byColumnGroupBox = new System.Windows.Forms.GroupBox();
			this.settingsButton = new System.Windows.Forms.Button();
			this.shapeSchemeLabel = new System.Windows.Forms.Label();
			this.pieGroupBox = new System.Windows.Forms.GroupBox();
			this.valuesAxisTrayControl = new AxisTrayControl();
			this.digitsNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.thresholdNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.positionOutsideRadioButton = new System.Windows.Forms.RadioButton();
			this.positionInsideRadioButton = new System.Windows.Forms.RadioButton();
			this.decimalDigitsLabel = new System.Windows.Forms.Label();
			this.thresholdLabel = new System.Windows.Forms.Label();
			this.valuesLabel = new System.Windows.Forms.Label();
			this.labelPositionLabel = new System.Windows.Forms.Label();
			this.visibleLabelPartsLabel = new System.Windows.Forms.Label();
			this.sectorPercentageCheckBox = new System.Windows.Forms.CheckBox();
			this.sectorCategoryCheckBox = new System.Windows.Forms.CheckBox();
			this.sectorValueCheckBox = new System.Windows.Forms.CheckBox();
			this.sortSectorsCheckBox = new System.Windows.Forms.CheckBox();
			this.modeTilesRadioButton = new System.Windows.Forms.RadioButton();
			this.fixedGroupBox.SuspendLayout();
			this.byColumnGroupBox.SuspendLayout();
			this.pieGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.digitsNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.thresholdNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// modeByColumnRadioButton
			// 
			resources.ApplyResources(this.modeByColumnRadioButton, "modeByColumnRadioButton");
			this.modeByColumnRadioButton.Name = "modeByColumnRadioButton";
			this.modeByColumnRadioButton.TabStop = true;
			this.modeByColumnRadioButton.UseVisualStyleBackColor = true;
			this.modeByColumnRadioButton.CheckedChanged += new System.EventHandler(this.shapeModeRadioButton_CheckedChanged);
			// 
			// axisTrayControl1
			// 
			this.axisTrayControl1.AllowDrop = true;
			resources.ApplyResources(this.axisTrayControl1, "axisTrayControl1");
			this.axisTrayControl1.BackColor = System.Drawing.Color.White;
			this.axisTrayControl1.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.axisTrayControl1.Centered = false;
			this.axisTrayControl1.DisplayExpression = false;
			this.axisTrayControl1.ExcludeExpressionAlias = false;
			this.axisTrayControl1.Name = "axisTrayControl1";
			this.axisTrayControl1.PreventDrag = false;
			this.axisTrayControl1.ShowBorder = true;
			this.axisTrayControl1.ShowCumulativeSum = false;
			this.axisTrayControl1.Vertical = false;
			// 
			// defaultShapeLabel
			// 
			resources.ApplyResources(this.defaultShapeLabel, "defaultShapeLabel");
			this.defaultShapeLabel.Name = "defaultShapeLabel";
			// 
			// shapeByLabel
			// 
			resources.ApplyResources(this.shapeByLabel, "shapeByLabel");
			this.shapeByLabel.Name = "shapeByLabel";
			// 
			// fixedShapeComboBox
			// 
			this.fixedShapeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.fixedShapeComboBox.DropDownHeight = 1;
			this.fixedShapeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.fixedShapeComboBox.DropDownWidth = 1;
			this.fixedShapeComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.fixedShapeComboBox, "fixedShapeComboBox");
			this.fixedShapeComboBox.Name = "fixedShapeComboBox";
			// 
			// shapeSchemeListView1
			// 
			resources.ApplyResources(this.shapeSchemeListView1, "shapeSchemeListView1");
			this.shapeSchemeListView1.BackColor = System.Drawing.SystemColors.Window;
			this.shapeSchemeListView1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.shapeSchemeListView1.Name = "shapeSchemeListView1";
			// 
			// modeFixedRadioButton
			// 
			resources.ApplyResources(this.modeFixedRadioButton, "modeFixedRadioButton");
			this.modeFixedRadioButton.Name = "modeFixedRadioButton";
			this.modeFixedRadioButton.TabStop = true;
			this.modeFixedRadioButton.UseVisualStyleBackColor = true;
			this.modeFixedRadioButton.CheckedChanged += new System.EventHandler(this.shapeModeRadioButton_CheckedChanged);
			// 
			// modePieRadioButton
			// 
			resources.ApplyResources(this.modePieRadioButton, "modePieRadioButton");
			this.modePieRadioButton.Name = "modePieRadioButton";
			this.modePieRadioButton.TabStop = true;
			this.modePieRadioButton.UseVisualStyleBackColor = true;
			this.modePieRadioButton.CheckedChanged += new System.EventHandler(this.shapeModeRadioButton_CheckedChanged);
			// 
			// fixedGroupBox
			// 
			this.fixedGroupBox.Controls.Add(this.fixedShapeComboBox);
			this.fixedGroupBox.Controls.Add(this.defaultShapeLabel);
			resources.ApplyResources(this.fixedGroupBox, "fixedGroupBox");
			this.fixedGroupBox.Name = "fixedGroupBox";
			this.fixedGroupBox.TabStop = false;
			// 
			// byColumnGroupBox
			// 
			this.byColumnGroupBox.Controls.Add(this.settingsButton);
			this.byColumnGroupBox.Controls.Add(this.shapeSchemeLabel);
			this.byColumnGroupBox.Controls.Add(this.shapeByLabel);
			this.byColumnGroupBox.Controls.Add(this.shapeSchemeListView1);
			this.byColumnGroupBox.Controls.Add(this.axisTrayControl1);
			resources.ApplyResources(this.byColumnGroupBox, "byColumnGroupBox");
			this.byColumnGroupBox.Name = "byColumnGroupBox";
			this.byColumnGroupBox.TabStop = false;
			// 
			// settingsButton
			// 
			resources.ApplyResources(this.settingsButton, "settingsButton");
			this.settingsButton.Name = "settingsButton";
			this.settingsButton.UseVisualStyleBackColor = true;
			this.settingsButton.Click += new System.EventHandler(this.settingsButton_Click);
			// 
			// shapeSchemeLabel
			// 
			resources.ApplyResources(this.shapeSchemeLabel, "shapeSchemeLabel");
			this.shapeSchemeLabel.Name = "shapeSchemeLabel";
			// 
			// pieGroupBox
			// 
			this.pieGroupBox.Controls.Add(this.valuesAxisTrayControl);
			this.pieGroupBox.Controls.Add(this.digitsNumericUpDown);
			this.pieGroupBox.Controls.Add(this.thresholdNumericUpDown);
			this.pieGroupBox.Controls.Add(this.positionOutsideRadioButton);
			this.pieGroupBox.Controls.Add(this.positionInsideRadioButton);
			this.pieGroupBox.Controls.Add(this.decimalDigitsLabel);
			this.pieGroupBox.Controls.Add(this.thresholdLabel);
			this.pieGroupBox.Controls.Add(this.valuesLabel);
			this.pieGroupBox.Controls.Add(this.labelPositionLabel);
			this.pieGroupBox.Controls.Add(this.visibleLabelPartsLabel);
			this.pieGroupBox.Controls.Add(this.sectorPercentageCheckBox);
			this.pieGroupBox.Controls.Add(this.sectorCategoryCheckBox);
			this.pieGroupBox.Controls.Add(this.sectorValueCheckBox);
			this.pieGroupBox.Controls.Add(this.sortSectorsCheckBox);
			resources.ApplyResources(this.pieGroupBox, "pieGroupBox");
			this.pieGroupBox.Name = "pieGroupBox";
			this.pieGroupBox.TabStop = false;
			// 
			// valuesAxisTrayControl
			// 
			this.valuesAxisTrayControl.AllowDrop = true;
			resources.ApplyResources(this.valuesAxisTrayControl, "valuesAxisTrayControl");
			this.valuesAxisTrayControl.BackColor = System.Drawing.Color.White;
			this.valuesAxisTrayControl.BorderColor = System.Drawing.SystemColors.ActiveBorder;
			this.valuesAxisTrayControl.Centered = false;
			this.valuesAxisTrayControl.DisplayExpression = false;
			this.valuesAxisTrayControl.ExcludeExpressionAlias = false;
			this.valuesAxisTrayControl.Name = "valuesAxisTrayControl";
			this.valuesAxisTrayControl.PreventDrag = false;
			this.valuesAxisTrayControl.ShowBorder = true;
			this.valuesAxisTrayControl.ShowCumulativeSum = false;
			this.valuesAxisTrayControl.Vertical = false;
			// 
			// digitsNumericUpDown
			// 
			resources.ApplyResources(this.digitsNumericUpDown, "digitsNumericUpDown");
			this.digitsNumericUpDown.Maximum = new decimal(new int[] {
            6,
            0,
            0,
            0});
			this.digitsNumericUpDown.Name = "digitsNumericUpDown";
			this.digitsNumericUpDown.ValueChanged += new System.EventHandler(this.digitsNumericUpDown_ValueChanged);
			// 
			// thresholdNumericUpDown
			// 
			resources.ApplyResources(this.thresholdNumericUpDown, "thresholdNumericUpDown");
			this.thresholdNumericUpDown.Name = "thresholdNumericUpDown";
			this.thresholdNumericUpDown.ValueChanged += new System.EventHandler(this.thresholdNumericUpDown_ValueChanged);
			// 
			// positionOutsideRadioButton
			// 
			resources.ApplyResources(this.positionOutsideRadioButton, "positionOutsideRadioButton");
			this.positionOutsideRadioButton.Name = "positionOutsideRadioButton";
			this.positionOutsideRadioButton.TabStop = true;
			this.positionOutsideRadioButton.UseVisualStyleBackColor = true;
			this.positionOutsideRadioButton.CheckedChanged += new System.EventHandler(this.positionOutsideRadioButton_CheckedChanged);
			// 
			// positionInsideRadioButton
			// 
			resources.ApplyResources(this.positionInsideRadioButton, "positionInsideRadioButton");
			this.positionInsideRadioButton.Name = "positionInsideRadioButton";
			this.positionInsideRadioButton.TabStop = true;
			this.positionInsideRadioButton.UseVisualStyleBackColor = true;
			this.positionInsideRadioButton.CheckedChanged += new System.EventHandler(this.positionInsideRadioButton_CheckedChanged);
			// 
			// decimalDigitsLabel
			// 
			resources.ApplyResources(this.decimalDigitsLabel, "decimalDigitsLabel");
			this.decimalDigitsLabel.Name = "decimalDigitsLabel";
			// 
			// thresholdLabel
			// 
			resources.ApplyResources(this.thresholdLabel, "thresholdLabel");
			this.thresholdLabel.Name = "thresholdLabel";
			// 
			// valuesLabel
			// 
			resources.ApplyResources(this.valuesLabel, "valuesLabel");
			this.valuesLabel.Name = "valuesLabel";
			// 
			// labelPositionLabel
			// 
			resources.ApplyResources(this.labelPositionLabel, "labelPositionLabel");
			this.labelPositionLabel.Name = "labelPositionLabel";
			// 
			// visibleLabelPartsLabel
			// 
			resources.ApplyResources(this.visibleLabelPartsLabel, "visibleLabelPartsLabel");
			this.visibleLabelPartsLabel.Name = "visibleLabelPartsLabel";
			// 
			// sectorPercentageCheckBox
			// 
			resources.ApplyResources(this.sectorPercentageCheckBox, "sectorPercentageCheckBox");
			this.sectorPercentageCheckBox.Name = "sectorPercentageCheckBox";
			this.sectorPercentageCheckBox.UseVisualStyleBackColor = true;
			this.sectorPercentageCheckBox.CheckedChanged += new System.EventHandler(this.sectorPercentageCheckBox_CheckedChanged);
			// 
			// sectorCategoryCheckBox
			// 
			resources.ApplyResources(this.sectorCategoryCheckBox, "sectorCategoryCheckBox");
			this.sectorCategoryCheckBox.Name = "sectorCategoryCheckBox";
			this.sectorCategoryCheckBox.UseVisualStyleBackColor = true;
			this.sectorCategoryCheckBox.CheckedChanged += new System.EventHandler(this.sectorCategoryCheckBox_CheckedChanged);
			// 
			// sectorValueCheckBox
			// 
			resources.ApplyResources(this.sectorValueCheckBox, "sectorValueCheckBox");
			this.sectorValueCheckBox.Name = "sectorValueCheckBox";
			this.sectorValueCheckBox.UseVisualStyleBackColor = true;
			this.sectorValueCheckBox.CheckedChanged += new System.EventHandler(this.sectorValueCheckBox_CheckedChanged);
			// 
			// sortSectorsCheckBox
			// 
			resources.ApplyResources(this.sortSectorsCheckBox, "sortSectorsCheckBox");
			this.sortSectorsCheckBox.Name = "sortSectorsCheckBox";
			this.sortSectorsCheckBox.UseVisualStyleBackColor = true;
			this.sortSectorsCheckBox.CheckedChanged += new System.EventHandler(this.sortSectorsCheckBox_CheckedChanged);
			// 
			// modeTilesRadioButton
			// 
			resources.ApplyResources(this.modeTilesRadioButton, "modeTilesRadioButton");
			this.modeTilesRadioButton.Name = "modeTilesRadioButton";
			this.modeTilesRadioButton.TabStop = true;
			this.modeTilesRadioButton.UseVisualStyleBackColor = true;
			this.modeTilesRadioButton.CheckedChanged += new System.EventHandler(this.shapeModeRadioButton_CheckedChanged);
			// 
			// ScatterPlotMarkerShapePropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.modeTilesRadioButton);
			this.Controls.Add(this.modePieRadioButton);
			this.Controls.Add(this.pieGroupBox);
			this.Controls.Add(this.modeByColumnRadioButton);
			this.Controls.Add(this.modeFixedRadioButton);
			this.Controls.Add(this.byColumnGroupBox);
			this.Controls.Add(this.fixedGroupBox);
			this.Name = "ScatterPlotMarkerShapePropertyPage";
			this.fixedGroupBox.ResumeLayout(false);
			this.fixedGroupBox.PerformLayout();
			this.byColumnGroupBox.ResumeLayout(false);
			this.byColumnGroupBox.PerformLayout();
			this.pieGroupBox.ResumeLayout(false);
			this.pieGroupBox.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.digitsNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.thresholdNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private AxisTrayControl axisTrayControl1;
		private System.Windows.Forms.RadioButton modeByColumnRadioButton;
		private System.Windows.Forms.Label defaultShapeLabel;
		private System.Windows.Forms.Label shapeByLabel;
		private ShapeComboBox fixedShapeComboBox;
		private ShapeSchemeListView shapeSchemeListView1;
		private System.Windows.Forms.RadioButton modeFixedRadioButton;
		private System.Windows.Forms.RadioButton modePieRadioButton;
		private System.Windows.Forms.GroupBox fixedGroupBox;
		private System.Windows.Forms.GroupBox byColumnGroupBox;
		private System.Windows.Forms.GroupBox pieGroupBox;
		private System.Windows.Forms.Label shapeSchemeLabel;
		private System.Windows.Forms.CheckBox sortSectorsCheckBox;
		private System.Windows.Forms.CheckBox sectorPercentageCheckBox;
		private System.Windows.Forms.CheckBox sectorCategoryCheckBox;
		private System.Windows.Forms.CheckBox sectorValueCheckBox;
		private System.Windows.Forms.Label visibleLabelPartsLabel;
		private System.Windows.Forms.RadioButton positionOutsideRadioButton;
		private System.Windows.Forms.RadioButton positionInsideRadioButton;
		private System.Windows.Forms.Label labelPositionLabel;
		private System.Windows.Forms.Label valuesLabel;
		private System.Windows.Forms.Label decimalDigitsLabel;
		private System.Windows.Forms.Label thresholdLabel;
		private System.Windows.Forms.NumericUpDown digitsNumericUpDown;
		private System.Windows.Forms.NumericUpDown thresholdNumericUpDown;
		private AxisTrayControl valuesAxisTrayControl;
		private System.Windows.Forms.Button settingsButton;
		private System.Windows.Forms.RadioButton modeTilesRadioButton;

	}
}
