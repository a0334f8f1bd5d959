namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
	internal partial class MsiLocationControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.Button installerBrowseButton;
		private System.Windows.Forms.TextBox msiFileNameTextBox;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.SaveFileDialog installerSaveFileDialog;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MsiLocationControl));
			this.installerSaveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.topPanel = new System.Windows.Forms.Panel();
			this.installerBrowseButton = new System.Windows.Forms.Button();
			this.msiFileNameTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.topPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// installerSaveFileDialog
			// 
			this.installerSaveFileDialog.DefaultExt = "msi";
			this.installerSaveFileDialog.FileName = "nwrfcsdk.msi";
			resources.ApplyResources(this.installerSaveFileDialog, "installerSaveFileDialog");
			// 
			// topPanel
			// 
			this.topPanel.Controls.Add(this.installerBrowseButton);
			this.topPanel.Controls.Add(this.msiFileNameTextBox);
			this.topPanel.Controls.Add(this.label1);
			resources.ApplyResources(this.topPanel, "topPanel");
			this.topPanel.Name = "topPanel";
			// 
			// installerBrowseButton
			// 
			resources.ApplyResources(this.installerBrowseButton, "installerBrowseButton");
			this.installerBrowseButton.Name = "installerBrowseButton";
			this.installerBrowseButton.UseVisualStyleBackColor = true;
			this.installerBrowseButton.Click += new System.EventHandler(this.HandleInstallerBrowseButtonClick);
			// 
			// msiFileNameTextBox
			// 
			resources.ApplyResources(this.msiFileNameTextBox, "msiFileNameTextBox");
			this.msiFileNameTextBox.Name = "msiFileNameTextBox";
			this.msiFileNameTextBox.TextChanged += new System.EventHandler(this.HandleMsiFileNameTextBoxTextChanged);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// MsiLocationControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.topPanel);
			this.Name = "MsiLocationControl";
			this.topPanel.ResumeLayout(false);
			this.topPanel.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion
	}
}
