namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	partial class HeatMapPreferenceDialog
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HeatMapPreferenceDialog));
			this.legendVisibleCheckBox = new System.Windows.Forms.CheckBox();
			this.pruneLineColorLabel = new System.Windows.Forms.Label();
			this.pruneColorALabel = new System.Windows.Forms.Label();
			this.pruneColorBLabel = new System.Windows.Forms.Label();
			this.dendrogramSettingsPanel = new System.Windows.Forms.Panel();
			this.dendrogramHeaderLabel = new Elteno.Dxp.Forms.Visuals.LabelWithDivider();
			this.pruneLineColorComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.pruneColorBComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.pruneColorAComboBox = new Elteno.Dxp.Forms.Visuals.ColorComboBox();
			this.coloringPerColumnCheckBox = new System.Windows.Forms.CheckBox();
			this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
			this.defaultTitleTextBox = new System.Windows.Forms.TextBox();
			this.defaultTitleLabel = new System.Windows.Forms.Label();
			this.dendrogramSettingsPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// legendVisibleCheckBox
			// 
			resources.ApplyResources(this.legendVisibleCheckBox, "legendVisibleCheckBox");
			this.legendVisibleCheckBox.Name = "legendVisibleCheckBox";
			this.legendVisibleCheckBox.UseVisualStyleBackColor = true;
			// 
			// pruneLineColorLabel
			// 
			resources.ApplyResources(this.pruneLineColorLabel, "pruneLineColorLabel");
			this.pruneLineColorLabel.Name = "pruneLineColorLabel";
			// 
			// pruneColorALabel
			// 
			resources.ApplyResources(this.pruneColorALabel, "pruneColorALabel");
			this.pruneColorALabel.Name = "pruneColorALabel";
			// 
			// pruneColorBLabel
			// 
			resources.ApplyResources(this.pruneColorBLabel, "pruneColorBLabel");
			this.pruneColorBLabel.Name = "pruneColorBLabel";
			// 
			// dendrogramSettingsPanel
			// 
			resources.ApplyResources(this.dendrogramSettingsPanel, "dendrogramSettingsPanel");
			this.dendrogramSettingsPanel.Controls.Add(this.dendrogramHeaderLabel);
			this.dendrogramSettingsPanel.Controls.Add(this.pruneLineColorLabel);
			this.dendrogramSettingsPanel.Controls.Add(this.pruneColorBLabel);
			this.dendrogramSettingsPanel.Controls.Add(this.pruneLineColorComboBox);
			this.dendrogramSettingsPanel.Controls.Add(this.pruneColorALabel);
			this.dendrogramSettingsPanel.Controls.Add(this.pruneColorBComboBox);
			this.dendrogramSettingsPanel.Controls.Add(this.pruneColorAComboBox);
			this.dendrogramSettingsPanel.Name = "dendrogramSettingsPanel";
			// 
			// dendrogramHeaderLabel
			// 
			resources.ApplyResources(this.dendrogramHeaderLabel, "dendrogramHeaderLabel");
			this.dendrogramHeaderLabel.Name = "dendrogramHeaderLabel";
			// 
			// pruneLineColorComboBox
			// 
			this.pruneLineColorComboBox.Color = System.Drawing.Color.Empty;
			this.pruneLineColorComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.pruneLineColorComboBox.DropDownHeight = 1;
			this.pruneLineColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.pruneLineColorComboBox.DropDownWidth = 1;
			this.pruneLineColorComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.pruneLineColorComboBox, "pruneLineColorComboBox");
			this.pruneLineColorComboBox.Name = "pruneLineColorComboBox";
			// 
			// pruneColorBComboBox
			// 
			this.pruneColorBComboBox.Color = System.Drawing.Color.Empty;
			this.pruneColorBComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.pruneColorBComboBox.DropDownHeight = 1;
			this.pruneColorBComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.pruneColorBComboBox.DropDownWidth = 1;
			this.pruneColorBComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.pruneColorBComboBox, "pruneColorBComboBox");
			this.pruneColorBComboBox.Name = "pruneColorBComboBox";
			// 
			// pruneColorAComboBox
			// 
			this.pruneColorAComboBox.Color = System.Drawing.Color.Empty;
			this.pruneColorAComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.pruneColorAComboBox.DropDownHeight = 1;
			this.pruneColorAComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.pruneColorAComboBox.DropDownWidth = 1;
			this.pruneColorAComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.pruneColorAComboBox, "pruneColorAComboBox");
			this.pruneColorAComboBox.Name = "pruneColorAComboBox";
			// 
			// coloringPerColumnCheckBox
			// 
			resources.ApplyResources(this.coloringPerColumnCheckBox, "coloringPerColumnCheckBox");
			this.coloringPerColumnCheckBox.Name = "coloringPerColumnCheckBox";
			this.coloringPerColumnCheckBox.UseVisualStyleBackColor = true;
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
			// HeatMapPreferenceDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.defaultTitleTextBox);
			this.Controls.Add(this.defaultTitleLabel);
			this.Controls.Add(this.useSeparateColorForMarkedItems);
			this.Controls.Add(this.coloringPerColumnCheckBox);
			this.Controls.Add(this.dendrogramSettingsPanel);
			this.Controls.Add(this.legendVisibleCheckBox);
			this.Name = "HeatMapPreferenceDialog";
			this.Validated += new System.EventHandler(this.HeatMapPreferenceDialog_Validated);
			this.dendrogramSettingsPanel.ResumeLayout(false);
			this.dendrogramSettingsPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.CheckBox legendVisibleCheckBox;
		private Visuals.ColorComboBox pruneLineColorComboBox;
		private Visuals.ColorComboBox pruneColorAComboBox;
		private Visuals.ColorComboBox pruneColorBComboBox;
		private System.Windows.Forms.Label pruneLineColorLabel;
		private System.Windows.Forms.Label pruneColorALabel;
		private System.Windows.Forms.Label pruneColorBLabel;
		private Visuals.LabelWithDivider dendrogramHeaderLabel;
		private System.Windows.Forms.Panel dendrogramSettingsPanel;
		private System.Windows.Forms.CheckBox coloringPerColumnCheckBox;
		private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;
		private System.Windows.Forms.TextBox defaultTitleTextBox;
		private System.Windows.Forms.Label defaultTitleLabel;
	}
}
