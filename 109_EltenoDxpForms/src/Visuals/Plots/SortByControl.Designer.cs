namespace Elteno.Dxp.Forms.Visuals.Plots
{
	partial class SortByControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ComboBox sortByComboBox;
		private System.Windows.Forms.RadioButton ascendingRadioButton;
		private System.Windows.Forms.RadioButton descendingRadioButton;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SortByControl));
			this.sortByComboBox = new System.Windows.Forms.ComboBox();
			this.ascendingRadioButton = new System.Windows.Forms.RadioButton();
			this.descendingRadioButton = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();
			// 
			// sortByComboBox
			// 
			this.sortByComboBox.AccessibleDescription = null;
			this.sortByComboBox.AccessibleName = null;
			resources.ApplyResources(this.sortByComboBox, "sortByComboBox");
			this.sortByComboBox.BackgroundImage = null;
			this.sortByComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.sortByComboBox.Font = null;
			this.sortByComboBox.FormattingEnabled = true;
			this.sortByComboBox.Name = "sortByComboBox";
			// 
			// ascendingRadioButton
			// 
			this.ascendingRadioButton.AccessibleDescription = null;
			this.ascendingRadioButton.AccessibleName = null;
			resources.ApplyResources(this.ascendingRadioButton, "ascendingRadioButton");
			this.ascendingRadioButton.BackgroundImage = null;
			this.ascendingRadioButton.Font = null;
			this.ascendingRadioButton.Name = "ascendingRadioButton";
			this.ascendingRadioButton.TabStop = true;
			this.ascendingRadioButton.UseVisualStyleBackColor = true;
			// 
			// descendingRadioButton
			// 
			this.descendingRadioButton.AccessibleDescription = null;
			this.descendingRadioButton.AccessibleName = null;
			resources.ApplyResources(this.descendingRadioButton, "descendingRadioButton");
			this.descendingRadioButton.BackgroundImage = null;
			this.descendingRadioButton.Font = null;
			this.descendingRadioButton.Name = "descendingRadioButton";
			this.descendingRadioButton.TabStop = true;
			this.descendingRadioButton.UseVisualStyleBackColor = true;
			// 
			// SortByControl
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = null;
			this.Controls.Add(this.descendingRadioButton);
			this.Controls.Add(this.ascendingRadioButton);
			this.Controls.Add(this.sortByComboBox);
			this.Font = null;
			this.Name = "SortByControl";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
