namespace Elteno.Dxp.Forms.Visuals.Plots
{
	partial class WaterfallTotalBarPropertyPage
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaterfallTotalBarPropertyPage));
			this.panel2 = new System.Windows.Forms.Panel();
			this.nameLabel = new System.Windows.Forms.Label();
			this.colorLabel = new System.Windows.Forms.Label();
			this.showTotalbarCheckBox = new System.Windows.Forms.CheckBox();
			this.colorComboBox = new ColorComboBox();
			this.totalBarLabelTextBox = new System.Windows.Forms.TextBox();
			this.subtotalHierarchyComboBox = new System.Windows.Forms.ComboBox();
			this.subtotalRadioButton = new System.Windows.Forms.RadioButton();
			this.totalBarRadioButton = new System.Windows.Forms.RadioButton();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.nameLabel);
			this.panel2.Controls.Add(this.colorLabel);
			this.panel2.Controls.Add(this.showTotalbarCheckBox);
			this.panel2.Controls.Add(this.colorComboBox);
			this.panel2.Controls.Add(this.totalBarLabelTextBox);
			this.panel2.Controls.Add(this.subtotalHierarchyComboBox);
			this.panel2.Controls.Add(this.subtotalRadioButton);
			this.panel2.Controls.Add(this.totalBarRadioButton);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			// 
			// nameLabel
			// 
			resources.ApplyResources(this.nameLabel, "nameLabel");
			this.nameLabel.Name = "nameLabel";
			// 
			// colorLabel
			// 
			resources.ApplyResources(this.colorLabel, "colorLabel");
			this.colorLabel.Name = "colorLabel";
			// 
			// showTotalbarCheckBox
			// 
			resources.ApplyResources(this.showTotalbarCheckBox, "showTotalbarCheckBox");
			this.showTotalbarCheckBox.Name = "showTotalbarCheckBox";
			this.showTotalbarCheckBox.UseVisualStyleBackColor = true;
			this.showTotalbarCheckBox.CheckedChanged += new System.EventHandler(this.ShowTotalbarCheckBoxCheckedChanged);
			// 
			// colorComboBox
			// 
			this.colorComboBox.Color = System.Drawing.Color.Empty;
			this.colorComboBox.ColorInfo = null;
			this.colorComboBox.DropDownHeight = 1;
			this.colorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.colorComboBox.DropDownWidth = 1;
			this.colorComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.colorComboBox, "colorComboBox");
			this.colorComboBox.Items.AddRange(new object[] {
			resources.GetString("colorComboBox.Items"),
			resources.GetString("colorComboBox.Items1"),
			resources.GetString("colorComboBox.Items2"),
			resources.GetString("colorComboBox.Items3"),
			resources.GetString("colorComboBox.Items4"),
			resources.GetString("colorComboBox.Items5"),
			resources.GetString("colorComboBox.Items6"),
			resources.GetString("colorComboBox.Items7"),
			resources.GetString("colorComboBox.Items8"),
			resources.GetString("colorComboBox.Items9"),
			resources.GetString("colorComboBox.Items10")});
			this.colorComboBox.Name = "colorComboBox";
			this.colorComboBox.ShowResetButton = false;
			this.colorComboBox.ColorChanged += new System.EventHandler(this.ColorComboBoxColorChanged);
			// 
			// totalBarLabelTextBox
			// 
			resources.ApplyResources(this.totalBarLabelTextBox, "totalBarLabelTextBox");
			this.totalBarLabelTextBox.Name = "totalBarLabelTextBox";
			this.totalBarLabelTextBox.TextChanged += new System.EventHandler(this.TotalBarLabelTextBoxTextChanged);
			this.totalBarLabelTextBox.Enter += new System.EventHandler(this.TotalBarLabelTextBoxEnter);
			// 
			// subtotalHierarchyComboBox
			// 
			this.subtotalHierarchyComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.subtotalHierarchyComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.subtotalHierarchyComboBox, "subtotalHierarchyComboBox");
			this.subtotalHierarchyComboBox.Name = "subtotalHierarchyComboBox";
			this.subtotalHierarchyComboBox.SelectedIndexChanged += new System.EventHandler(this.SubtotalHierarchyComboBoxSelectedIndexChanged);
			// 
			// subtotalRadioButton
			// 
			resources.ApplyResources(this.subtotalRadioButton, "subtotalRadioButton");
			this.subtotalRadioButton.Name = "subtotalRadioButton";
			this.subtotalRadioButton.TabStop = true;
			this.subtotalRadioButton.UseVisualStyleBackColor = true;
			this.subtotalRadioButton.CheckedChanged += new System.EventHandler(this.TotalRadioButtonCheckedChanged);
			// 
			// totalBarRadioButton
			// 
			resources.ApplyResources(this.totalBarRadioButton, "totalBarRadioButton");
			this.totalBarRadioButton.Name = "totalBarRadioButton";
			this.totalBarRadioButton.TabStop = true;
			this.totalBarRadioButton.UseVisualStyleBackColor = true;
			this.totalBarRadioButton.CheckedChanged += new System.EventHandler(this.TotalRadioButtonCheckedChanged);
			// 
			// WaterfallTotalBarPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panel2);
			this.Name = "WaterfallTotalBarPropertyPage";
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.RadioButton subtotalRadioButton;
		private System.Windows.Forms.RadioButton totalBarRadioButton;
		private System.Windows.Forms.ComboBox subtotalHierarchyComboBox;
		private System.Windows.Forms.TextBox totalBarLabelTextBox;
		private ColorComboBox colorComboBox;
		private System.Windows.Forms.CheckBox showTotalbarCheckBox;
		private System.Windows.Forms.Label colorLabel;
		private System.Windows.Forms.Label nameLabel;
	}
}
