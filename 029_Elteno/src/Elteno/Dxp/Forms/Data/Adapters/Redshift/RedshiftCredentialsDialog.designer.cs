using Elteno.Dxp.Forms.Data.Adapters.Redshift.Controls;

namespace Elteno.Dxp.Forms.Data.Adapters.Redshift
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Elteno.Dxp.Data.Adapters.Redshift.Properties;

	/// <summary>
	/// A dialog for collecting username and password credentials.
	/// </summary>
	partial class RedshiftCredentialsDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private Button connectButton;
		private Button skipButton;
		private Label headingLabel;
		private Label usernameLabel;
		private TextBox usernameBox;
		private TextBox adapterSettingsTextBox;
		private Label dataSourceLabel;
		private Label dataConnectionLabel;
		private TextBox connectionTextBox;
		private Button cancelButton;
		private Button helpButton;
		private DxpHelpProvider helpProvider;
		private TextBox passwordBox;
		private Label passwordLabel;
		private ConnectionSettingsControl connectionSettingsControl;
		private Label connectionSettingsLabel;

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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(RedshiftCredentialsDialog));
			this.connectButton = new Button();
			this.skipButton = new Button();
			this.headingLabel = new Label();
			this.usernameLabel = new Label();
			this.usernameBox = new TextBox();
			this.adapterSettingsTextBox = new TextBox();
			this.dataSourceLabel = new Label();
			this.dataConnectionLabel = new Label();
			this.connectionTextBox = new TextBox();
			this.cancelButton = new Button();
			this.helpButton = new Button();
			this.helpProvider = new DxpHelpProvider();
			this.passwordBox = new TextBox();
			this.passwordLabel = new Label();
			this.connectionSettingsLabel = new Label();
			this.connectionSettingsControl = new ConnectionSettingsControl();
			this.SuspendLayout();
			// 
			// connectButton
			// 
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.DialogResult = DialogResult.OK;
			this.connectButton.Name = "connectButton";
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += this.OnConnectClicked;
			// 
			// skipButton
			// 
			resources.ApplyResources(this.skipButton, "skipButton");
			this.skipButton.DialogResult = DialogResult.OK;
			this.skipButton.Name = "skipButton";
			this.skipButton.UseVisualStyleBackColor = true;
			// 
			// headingLabel
			// 
			resources.ApplyResources(this.headingLabel, "headingLabel");
			this.headingLabel.Name = "headingLabel";
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			// 
			// usernameBox
			// 
			resources.ApplyResources(this.usernameBox, "usernameBox");
			this.usernameBox.Name = "usernameBox";
			this.usernameBox.TextChanged += this.UsernameBoxTextChanged;
			// 
			// adapterSettingsTextBox
			// 
			resources.ApplyResources(this.adapterSettingsTextBox, "adapterSettingsTextBox");
			this.adapterSettingsTextBox.Name = "adapterSettingsTextBox";
			this.adapterSettingsTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.adapterSettingsTextBox, ((bool)(resources.GetObject("adapterSettingsTextBox.ShowHelp"))));
			this.adapterSettingsTextBox.TabStop = false;
			// 
			// dataSourceLabel
			// 
			resources.ApplyResources(this.dataSourceLabel, "dataSourceLabel");
			this.dataSourceLabel.Name = "dataSourceLabel";
			// 
			// dataConnectionLabel
			// 
			resources.ApplyResources(this.dataConnectionLabel, "dataConnectionLabel");
			this.dataConnectionLabel.Name = "dataConnectionLabel";
			// 
			// connectionTextBox
			// 
			resources.ApplyResources(this.connectionTextBox, "connectionTextBox");
			this.connectionTextBox.Name = "connectionTextBox";
			this.connectionTextBox.ReadOnly = true;
			this.connectionTextBox.TabStop = false;
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += this.OnHelpClick;
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// passwordBox
			// 
			this.passwordBox.AllowDrop = true;
			resources.ApplyResources(this.passwordBox, "passwordBox");
			this.passwordBox.Name = "passwordBox";
			this.helpProvider.SetShowHelp(this.passwordBox, ((bool)(resources.GetObject("passwordBox.ShowHelp"))));
			this.passwordBox.UseSystemPasswordChar = true;
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			this.helpProvider.SetShowHelp(this.passwordLabel, ((bool)(resources.GetObject("passwordLabel.ShowHelp"))));
			// 
			// connectionSettingsLabel
			// 
			resources.ApplyResources(this.connectionSettingsLabel, "connectionSettingsLabel");
			this.connectionSettingsLabel.Name = "connectionSettingsLabel";
			this.helpProvider.SetShowHelp(this.connectionSettingsLabel, ((bool)(resources.GetObject("connectionSettingsLabel.ShowHelp"))));
			// 
			// connectionSettingsControl
			// 
			this.connectionSettingsControl.AllowedSettings = ((System.Collections.Generic.IEnumerable<string>)(resources.GetObject("connectionSettingsControl.AllowedSettings")));
			this.connectionSettingsControl.AllowUserToAddRows = true; // will be set to false during run time.
			this.connectionSettingsControl.AllowUserToDeleteRows = true; // will be set to false during run time.
			this.connectionSettingsControl.BackColor = Color.FromKnownColor(KnownColor.Control);
			this.connectionSettingsControl.ConnectionSettings = ((System.Collections.Generic.IReadOnlyDictionary<string, string>)(resources.GetObject("connectionSettingsControl.ConnectionSettings")));
			this.connectionSettingsControl.ForbiddenSettings = ((System.Collections.Generic.IEnumerable<string>)(resources.GetObject("connectionSettingsControl.ForbiddenSettings")));
			this.connectionSettingsControl.HideSettingValues = true;
			resources.ApplyResources(this.connectionSettingsControl, "connectionSettingsControl");
			this.connectionSettingsControl.Name = "connectionSettingsControl";
			this.connectionSettingsControl.RequiredSettings = ((System.Collections.Generic.IEnumerable<string>)(resources.GetObject("connectionSettingsControl.RequiredSettings")));
			this.connectionSettingsControl.ShowCheckBoxes = false;
			// 
			// RedshiftCredentialsDialog
			// 
			this.AcceptButton = this.connectButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.connectionSettingsLabel);
			this.Controls.Add(this.connectionSettingsControl);
			this.Controls.Add(this.passwordBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.adapterSettingsTextBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.connectionTextBox);
			this.Controls.Add(this.dataConnectionLabel);
			this.Controls.Add(this.dataSourceLabel);
			this.Controls.Add(this.usernameBox);
			this.Controls.Add(this.usernameLabel);
			this.Controls.Add(this.headingLabel);
			this.Controls.Add(this.skipButton);
			this.Controls.Add(this.connectButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RedshiftCredentialsDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
