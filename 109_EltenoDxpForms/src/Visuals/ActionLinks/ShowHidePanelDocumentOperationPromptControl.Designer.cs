namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	partial class ShowHidePanelDocumentOperationPromptControl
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
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShowHidePanelDocumentOperationPromptControl));
			this.titleLabel = new System.Windows.Forms.Label();
			this.showRadioButton = new System.Windows.Forms.RadioButton();
			this.hideRadioButton = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.applyToAllCheckBox = new System.Windows.Forms.CheckBox();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// titleLabel
			// 
			resources.ApplyResources(this.titleLabel, "titleLabel");
			this.titleLabel.Name = "titleLabel";
			// 
			// showRadioButton
			// 
			resources.ApplyResources(this.showRadioButton, "showRadioButton");
			this.showRadioButton.Checked = true;
			this.showRadioButton.Name = "showRadioButton";
			this.showRadioButton.TabStop = true;
			this.showRadioButton.UseVisualStyleBackColor = true;
			this.showRadioButton.CheckedChanged += new System.EventHandler(this.showRadioButton_CheckedChanged);
			// 
			// hideRadioButton
			// 
			resources.ApplyResources(this.hideRadioButton, "hideRadioButton");
			this.hideRadioButton.Name = "hideRadioButton";
			this.hideRadioButton.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.applyToAllCheckBox);
			this.panel1.Controls.Add(this.titleLabel);
			this.panel1.Controls.Add(this.showRadioButton);
			this.panel1.Controls.Add(this.hideRadioButton);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			// 
			// applyToAllCheckBox
			// 
			resources.ApplyResources(this.applyToAllCheckBox, "applyToAllCheckBox");
			this.applyToAllCheckBox.Name = "applyToAllCheckBox";
			this.applyToAllCheckBox.UseVisualStyleBackColor = true;
			// 
			// ShowHidePanelDocumentOperationPromptControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panel1);
			this.Name = "ShowHidePanelDocumentOperationPromptControl";
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.RadioButton showRadioButton;
		private System.Windows.Forms.RadioButton hideRadioButton;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.CheckBox applyToAllCheckBox;
	}
}
