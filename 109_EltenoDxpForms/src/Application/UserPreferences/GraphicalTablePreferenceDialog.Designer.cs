namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	partial class GraphicalTablePreferenceDialog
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GraphicalTablePreferenceDialog));
			this.legendVisibleCheckBox = new System.Windows.Forms.CheckBox();
			this.columnComboBox = new System.Windows.Forms.ComboBox();
			this.columnLabel = new System.Windows.Forms.Label();
			this.headerRowCheckBox = new System.Windows.Forms.CheckBox();
			this.rowHeaderNameCheckBox = new System.Windows.Forms.CheckBox();
			this.nFirstRowsCheckBox = new System.Windows.Forms.CheckBox();
			this.cellBordersCheckBox = new System.Windows.Forms.CheckBox();
			this.contentRowHeightLabel = new System.Windows.Forms.Label();
			this.contentRowHeightControl = new System.Windows.Forms.NumericUpDown();
			this.nFirstRowsControl = new System.Windows.Forms.NumericUpDown();
			this.sparklineColorLabel = new System.Windows.Forms.Label();
			this.bulletGraphComparativeValueLabel = new System.Windows.Forms.Label();
			this.bulletGraphValueColorLabel = new System.Windows.Forms.Label();
			this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
			this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
			this.defaultTitleLabel = new System.Windows.Forms.Label();
			this.sparklineColorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.bulletGraphComparativeValueComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.bulletGraphValueComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.dynamicItemsLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.showLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			((System.ComponentModel.ISupportInitialize)(this.contentRowHeightControl)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nFirstRowsControl)).BeginInit();
			this.SuspendLayout();
			// 
			// legendVisibleCheckBox
			// 
			resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
			this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
			this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
			// 
			// columnComboBox
			// 
			this.columnComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.columnComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.columnComboBox, "columnComboBox");
			this.columnComboBox.Name = "columnComboBox";
			// 
			// columnLabel
			// 
			resources.ApplyResources(this.columnLabel, "columnLabel");
			this.columnLabel.Name = "columnLabel";
			// 
			// headerRowCheckBox
			// 
			resources.ApplyResources(this.headerRowCheckBox, "headerRowCheckBox");
			this.headerRowCheckBox.Name = "headerRowCheckBox";
			this.headerRowCheckBox.UseVisualStyleBackColor = true;
			// 
			// rowHeaderNameCheckBox
			// 
			resources.ApplyResources(this.rowHeaderNameCheckBox, "rowHeaderNameCheckBox");
			this.rowHeaderNameCheckBox.Name = "rowHeaderNameCheckBox";
			this.rowHeaderNameCheckBox.UseVisualStyleBackColor = true;
			// 
			// nFirstRowsCheckBox
			// 
			resources.ApplyResources(this.nFirstRowsCheckBox, "nFirstRowsCheckBox");
			this.nFirstRowsCheckBox.Name = "nFirstRowsCheckBox";
			this.nFirstRowsCheckBox.UseVisualStyleBackColor = true;
			// 
			// cellBordersCheckBox
			// 
			resources.ApplyResources(this.cellBordersCheckBox, "cellBordersCheckBox");
			this.cellBordersCheckBox.Name = "cellBordersCheckBox";
			this.cellBordersCheckBox.UseVisualStyleBackColor = true;
			// 
			// contentRowHeightLabel
			// 
			resources.ApplyResources(this.contentRowHeightLabel, "contentRowHeightLabel");
			this.contentRowHeightLabel.Name = "contentRowHeightLabel";
			// 
			// contentRowHeightControl
			// 
			resources.ApplyResources(this.contentRowHeightControl, "contentRowHeightControl");
			this.contentRowHeightControl.Name = "contentRowHeightControl";
			this.contentRowHeightControl.Value = new decimal(new int[] {
            6,
            0,
            0,
            0});
			// 
			// nFirstRowsControl
			// 
			resources.ApplyResources(this.nFirstRowsControl, "nFirstRowsControl");
			this.nFirstRowsControl.Name = "nFirstRowsControl";
			this.nFirstRowsControl.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
			// 
			// sparklineColorLabel
			// 
			resources.ApplyResources(this.sparklineColorLabel, "sparklineColorLabel");
			this.sparklineColorLabel.Name = "sparklineColorLabel";
			// 
			// bulletGraphComparativeValueLabel
			// 
			resources.ApplyResources(this.bulletGraphComparativeValueLabel, "bulletGraphComparativeValueLabel");
			this.bulletGraphComparativeValueLabel.Name = "bulletGraphComparativeValueLabel";
			// 
			// bulletGraphValueColorLabel
			// 
			resources.ApplyResources(this.bulletGraphValueColorLabel, "bulletGraphValueColorLabel");
			this.bulletGraphValueColorLabel.Name = "bulletGraphValueColorLabel";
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
			// sparklineColorComboBox
			// 
			this.sparklineColorComboBox.Color = System.Drawing.Color.Empty;
			this.sparklineColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.sparklineColorComboBox.DropDownHeight = 1;
			this.sparklineColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.sparklineColorComboBox.DropDownWidth = 1;
			this.sparklineColorComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.sparklineColorComboBox, "sparklineColorComboBox");
			this.sparklineColorComboBox.Name = "sparklineColorComboBox";
			// 
			// bulletGraphComparativeValueComboBox
			// 
			this.bulletGraphComparativeValueComboBox.Color = System.Drawing.Color.Empty;
			this.bulletGraphComparativeValueComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.bulletGraphComparativeValueComboBox.DropDownHeight = 1;
			this.bulletGraphComparativeValueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.bulletGraphComparativeValueComboBox.DropDownWidth = 1;
			this.bulletGraphComparativeValueComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.bulletGraphComparativeValueComboBox, "bulletGraphComparativeValueComboBox");
			this.bulletGraphComparativeValueComboBox.Name = "bulletGraphComparativeValueComboBox";
			// 
			// bulletGraphValueComboBox
			// 
			this.bulletGraphValueComboBox.Color = System.Drawing.Color.Empty;
			this.bulletGraphValueComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.bulletGraphValueComboBox.DropDownHeight = 1;
			this.bulletGraphValueComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.bulletGraphValueComboBox.DropDownWidth = 1;
			this.bulletGraphValueComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.bulletGraphValueComboBox, "bulletGraphValueComboBox");
			this.bulletGraphValueComboBox.Name = "bulletGraphValueComboBox";
			// 
			// dynamicItemsLabel
			// 
			resources.ApplyResources(this.dynamicItemsLabel, "dynamicItemsLabel");
			this.dynamicItemsLabel.Name = "dynamicItemsLabel";
			// 
			// showLabel
			// 
			resources.ApplyResources(this.showLabel, "showLabel");
			this.showLabel.Name = "showLabel";
			// 
			// GraphicalTablePreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.defaultTitleTextBox);
			this.Controls.Add(this.defaultTitleLabel);
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.sparklineColorLabel);
			this.Controls.Add(this.bulletGraphComparativeValueLabel);
			this.Controls.Add(this.sparklineColorComboBox);
			this.Controls.Add(this.bulletGraphValueColorLabel);
			this.Controls.Add(this.bulletGraphComparativeValueComboBox);
			this.Controls.Add(this.bulletGraphValueComboBox);
			this.Controls.Add(this.dynamicItemsLabel);
			this.Controls.Add(this.nFirstRowsControl);
			this.Controls.Add(this.contentRowHeightControl);
			this.Controls.Add(this.contentRowHeightLabel);
			this.Controls.Add(this.cellBordersCheckBox);
			this.Controls.Add(this.nFirstRowsCheckBox);
			this.Controls.Add(this.rowHeaderNameCheckBox);
			this.Controls.Add(this.headerRowCheckBox);
			this.Controls.Add(this.showLabel);
			this.Controls.Add(this.columnLabel);
			this.Controls.Add(this.columnComboBox);
			this.Controls.Add(this.legendVisibleCheckBox);
			this.Name = "GraphicalTablePreferenceDialog";
			this.Validated += new System.EventHandler(this.GraphicalTablePreferenceDialog_Validated);
			((System.ComponentModel.ISupportInitialize)(this.contentRowHeightControl)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nFirstRowsControl)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.CheckBox legendVisibleCheckBox;
		private System.Windows.Forms.ComboBox columnComboBox;
		private System.Windows.Forms.Label columnLabel;
		private Visuals.LabelWithDivider showLabel;
		private System.Windows.Forms.CheckBox headerRowCheckBox;
		private System.Windows.Forms.CheckBox rowHeaderNameCheckBox;
		private System.Windows.Forms.CheckBox nFirstRowsCheckBox;
		private System.Windows.Forms.CheckBox cellBordersCheckBox;
		private System.Windows.Forms.Label contentRowHeightLabel;
		private System.Windows.Forms.NumericUpDown contentRowHeightControl;
		private System.Windows.Forms.NumericUpDown nFirstRowsControl;
		private Visuals.LabelWithDivider dynamicItemsLabel;
		private System.Windows.Forms.Label sparklineColorLabel;
		private System.Windows.Forms.Label bulletGraphComparativeValueLabel;
		private Visuals.ColorComboBox sparklineColorComboBox;
		private System.Windows.Forms.Label bulletGraphValueColorLabel;
		private Visuals.ColorComboBox bulletGraphComparativeValueComboBox;
		private Visuals.ColorComboBox bulletGraphValueComboBox;
		private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;
		private System.Windows.Forms.TextBox defaultTitleTextBox;
		private System.Windows.Forms.Label defaultTitleLabel;
	}
}
