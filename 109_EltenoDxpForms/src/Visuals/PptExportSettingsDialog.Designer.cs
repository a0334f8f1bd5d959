namespace Elteno.Dxp.Forms.Visuals
{
	partial class PptExportSettingsDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PptExportSettingsDialog));
			this.label3 = new System.Windows.Forms.Label();
			this.newPresentationRadioButton = new System.Windows.Forms.RadioButton();
			this.existingPresentationRadioButton = new System.Windows.Forms.RadioButton();
			this.presentationsComboBox = new System.Windows.Forms.ComboBox();
			this.useVectorGraphicsCheckBox = new System.Windows.Forms.CheckBox();
			this.optionsGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// optionsGroupBox
			// 
			this.optionsGroupBox.Controls.Add(this.useVectorGraphicsCheckBox);
			this.optionsGroupBox.Controls.Add(this.presentationsComboBox);
			this.optionsGroupBox.Controls.Add(this.existingPresentationRadioButton);
			this.optionsGroupBox.Controls.Add(this.newPresentationRadioButton);
			this.optionsGroupBox.Controls.Add(this.label3);
			resources.ApplyResources(this.optionsGroupBox, "optionsGroupBox");
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// newPresentationRadioButton
			// 
			resources.ApplyResources(this.newPresentationRadioButton, "newPresentationRadioButton");
			this.newPresentationRadioButton.Checked = true;
			this.newPresentationRadioButton.Name = "newPresentationRadioButton";
			this.newPresentationRadioButton.TabStop = true;
			this.newPresentationRadioButton.UseVisualStyleBackColor = true;
			// 
			// existingPresentationRadioButton
			// 
			resources.ApplyResources(this.existingPresentationRadioButton, "existingPresentationRadioButton");
			this.existingPresentationRadioButton.Name = "existingPresentationRadioButton";
			this.existingPresentationRadioButton.UseVisualStyleBackColor = true;
			this.existingPresentationRadioButton.CheckedChanged += new System.EventHandler(this.ExistingPresentationRadioButton_CheckedChanged);
			// 
			// presentationsComboBox
			// 
			resources.ApplyResources(this.presentationsComboBox, "presentationsComboBox");
			this.presentationsComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.presentationsComboBox.FormattingEnabled = true;
			this.presentationsComboBox.Name = "presentationsComboBox";
			// 
			// useVectorGraphicsCheckBox
			// 
			resources.ApplyResources(this.useVectorGraphicsCheckBox, "useVectorGraphicsCheckBox");
			this.useVectorGraphicsCheckBox.Name = "useVectorGraphicsCheckBox";
			this.useVectorGraphicsCheckBox.UseVisualStyleBackColor = true;
			// 
			// PptExportSettingsDialog
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Name = "PptExportSettingsDialog";
			this.optionsGroupBox.ResumeLayout(false);
			this.optionsGroupBox.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.ComboBox presentationsComboBox;
		private System.Windows.Forms.RadioButton existingPresentationRadioButton;
		private System.Windows.Forms.RadioButton newPresentationRadioButton;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.CheckBox useVectorGraphicsCheckBox;
	}
}
