using System.Windows.Forms;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Forms.Data.Adapters.Salesforce.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.Salesforce
{
	internal partial class SalesforceConnectionDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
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
			components = new System.ComponentModel.Container();
			System.Windows.Forms.Label serverNameLabel;
			System.Windows.Forms.Label passwordLabel;
			System.Windows.Forms.Label sandboxUrlLabel;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Elteno.Dxp.Forms.Data.Adapters.Salesforce.SalesforceConnectionDialog));
			this.cancelButton = new System.Windows.Forms.Button();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.connectButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
			this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
			this.sandboxUrlTextBox = new System.Windows.Forms.TextBox();
			serverNameLabel = new System.Windows.Forms.Label();
			passwordLabel = new System.Windows.Forms.Label();
			sandboxUrlLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// serverNameLabel
			// 
			resources.ApplyResources(serverNameLabel, "serverNameLabel");
			serverNameLabel.Name = "serverNameLabel";
			this.helpProvider.SetShowHelp(serverNameLabel, ((bool)(resources.GetObject("serverNameLabel.ShowHelp"))));
			// 
			// passwordLabel
			// 
			resources.ApplyResources(passwordLabel, "passwordLabel");
			passwordLabel.Name = "passwordLabel";
			this.helpProvider.SetShowHelp(passwordLabel, ((bool)(resources.GetObject("passwordLabel.ShowHelp"))));
			// 
			// sandboxUrlLabel
			// 
			resources.ApplyResources(sandboxUrlLabel, "sandboxUrlLabel");
			sandboxUrlLabel.Name = "sandboxUrlLabel";
			this.helpProvider.SetShowHelp(sandboxUrlLabel, ((bool)(resources.GetObject("sandboxUrlLabel.ShowHelp"))));
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.OnCancel);
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.helpProvider.SetShowHelp(this.passwordTextBox, ((bool)(resources.GetObject("passwordTextBox.ShowHelp"))));
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.PasswordTextBoxTextChanged);
			// 
			// connectButton
			// 
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.connectButton.Name = "connectButton";
			this.helpProvider.SetShowHelp(this.connectButton, ((bool)(resources.GetObject("connectButton.ShowHelp"))));
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.OnConnect);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.OnHelp);
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.usernameTextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.usernameTextBox.Name = "usernameTextBox";
			this.helpProvider.SetShowHelp(this.usernameTextBox, ((bool)(resources.GetObject("usernameTextBox.ShowHelp"))));
			this.usernameTextBox.TextChanged += new System.EventHandler(this.UsernameTextBoxTextChanged);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			this.helpProvider.SetShowHelp(this.asynchronousTaskStatusIndicator, ((bool)(resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp"))));
			// 
			// sandboxUrlTextBox
			// 
			resources.ApplyResources(this.sandboxUrlTextBox, "sandboxUrlTextBox");
			this.sandboxUrlTextBox.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
			this.sandboxUrlTextBox.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
			this.sandboxUrlTextBox.Name = "sandboxUrlTextBox";
			this.helpProvider.SetShowHelp(this.sandboxUrlTextBox, ((bool)(resources.GetObject("sandboxUrlTextBox.ShowHelp"))));
			this.sandboxUrlTextBox.TextChanged += new System.EventHandler(this.SandboxUrlTextChanged);
			// 
			// SalesforceConnectionDialog
			// 
			this.AcceptButton = this.connectButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.sandboxUrlTextBox);
			this.Controls.Add(sandboxUrlLabel);
			this.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.Controls.Add(this.usernameTextBox);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.connectButton);
			this.Controls.Add(passwordLabel);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(serverNameLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SalesforceConnectionDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Button connectButton;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.TextBox usernameTextBox;
		private DxpHelpProvider helpProvider;
		private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager asyncTaskManager;
		private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private System.Windows.Forms.TextBox sandboxUrlTextBox;
	}
}
