using System.ComponentModel;

namespace Elteno.Dxp.Forms.Framework.ApplicationModel
{
	partial class CredentialsDialog
	{
		private IContainer components;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.TextBox dataSourceNameTextBox;
		private System.Windows.Forms.MaskedTextBox inputPassword;
		private System.Windows.Forms.TextBox inputUserName;
		private System.Windows.Forms.Label labelPassword;
		private System.Windows.Forms.Label labelUserName;
		protected System.Windows.Forms.Button buttonCancel;
		protected System.Windows.Forms.Button buttonOk;
		protected System.Windows.Forms.Label labelDataSource;
		protected System.Windows.Forms.Label labelCaption;
		private DxpHelpProvider helpProvider;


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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CredentialsDialog));
			this.helpButton = new System.Windows.Forms.Button();
			this.labelDataSource = new System.Windows.Forms.Label();
			this.dataSourceNameTextBox = new System.Windows.Forms.TextBox();
			this.labelCaption = new System.Windows.Forms.Label();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonOk = new System.Windows.Forms.Button();
			this.inputPassword = new System.Windows.Forms.MaskedTextBox();
			this.inputUserName = new System.Windows.Forms.TextBox();
			this.labelPassword = new System.Windows.Forms.Label();
			this.labelUserName = new System.Windows.Forms.Label();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.SuspendLayout();
			//
			// helpButton
			//
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, (bool)(resources.GetObject("helpButton.ShowHelp")));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
			//
			// labelDataSource
			//
			resources.ApplyResources(this.labelDataSource, "labelDataSource");
			this.labelDataSource.Name = "labelDataSource";
			this.helpProvider.SetShowHelp(this.labelDataSource, (bool)(resources.GetObject("labelDataSource.ShowHelp")));
			//
			// dataSourceNameTextBox
			//
			resources.ApplyResources(this.dataSourceNameTextBox, "dataSourceNameTextBox");
			this.dataSourceNameTextBox.Name = "dataSourceNameTextBox";
			this.dataSourceNameTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.dataSourceNameTextBox, (bool)(resources.GetObject("dataSourceNameTextBox.ShowHelp")));
			//
			// labelCaption
			//
			resources.ApplyResources(this.labelCaption, "labelCaption");
			this.labelCaption.Name = "labelCaption";
			this.helpProvider.SetShowHelp(this.labelCaption, (bool)(resources.GetObject("labelCaption.ShowHelp")));
			//
			// buttonCancel
			//
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.helpProvider.SetShowHelp(this.buttonCancel, (bool)(resources.GetObject("buttonCancel.ShowHelp")));
			this.buttonCancel.UseVisualStyleBackColor = true;
			//
			// buttonOk
			//
			resources.ApplyResources(this.buttonOk, "buttonOk");
			this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOk.Name = "buttonOk";
			this.helpProvider.SetShowHelp(this.buttonOk, (bool)(resources.GetObject("buttonOk.ShowHelp")));
			this.buttonOk.UseVisualStyleBackColor = true;
			//
			// inputPassword
			//
			resources.ApplyResources(this.inputPassword, "inputPassword");
			this.inputPassword.Name = "inputPassword";
			this.inputPassword.PasswordChar = '*';
			this.helpProvider.SetShowHelp(this.inputPassword, (bool)(resources.GetObject("inputPassword.ShowHelp")));
			this.inputPassword.Enter += new System.EventHandler(this.InputPassword_Enter);
			//
			// inputUserName
			//
			resources.ApplyResources(this.inputUserName, "inputUserName");
			this.inputUserName.Name = "inputUserName";
			this.helpProvider.SetShowHelp(this.inputUserName, (bool)(resources.GetObject("inputUserName.ShowHelp")));
			//
			// labelPassword
			//
			resources.ApplyResources(this.labelPassword, "labelPassword");
			this.labelPassword.Name = "labelPassword";
			this.helpProvider.SetShowHelp(this.labelPassword, (bool)(resources.GetObject("labelPassword.ShowHelp")));
			//
			// labelUserName
			//
			resources.ApplyResources(this.labelUserName, "labelUserName");
			this.labelUserName.Name = "labelUserName";
			this.helpProvider.SetShowHelp(this.labelUserName, (bool)(resources.GetObject("labelUserName.ShowHelp")));
			//
			// helpProvider
			//
			resources.ApplyResources(this.helpProvider, "helpProvider");
			//
			// CredentialsDialog
			//
			this.AcceptButton = this.buttonOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.labelDataSource);
			this.Controls.Add(this.dataSourceNameTextBox);
			this.Controls.Add(this.labelCaption);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.inputPassword);
			this.Controls.Add(this.inputUserName);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.labelUserName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CredentialsDialog";
			this.helpProvider.SetShowHelp(this, (bool)(resources.GetObject("$this.ShowHelp")));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Shown += new System.EventHandler(this.CredentialsDialog_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
