using Elteno.Dxp.Forms.Data.Adapters.SqlServer.Properties;
using Elteno.Dxp.Forms.Data.Access;
using System.ComponentModel;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Adapters.SqlServer
{
	partial class SqlServerConnectionDialog
	{
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlServerConnectionDialog));
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.helpProvider = new DxpHelpProvider();
			this.defaultDatabaseLabel = new System.Windows.Forms.Label();
			this.masterDatabaseRadioButton = new System.Windows.Forms.RadioButton();
			this.customDatabaseRadioButton = new System.Windows.Forms.RadioButton();
			this.primaryDatabaseTextBox = new System.Windows.Forms.TextBox();
			this.trustServerCheckBox = new System.Windows.Forms.CheckBox();
			this.encryptCheckBox = new System.Windows.Forms.CheckBox();
			this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
			this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.connectButton = new System.Windows.Forms.Button();
			this.authenticationComboBox = new System.Windows.Forms.ComboBox();
			this.serverNameComboBox = new System.Windows.Forms.ComboBox();
			this.authenticationLabel = new System.Windows.Forms.Label();
			this.serverNameLabel = new System.Windows.Forms.Label();
			this.connectionTimeoutLabel = new System.Windows.Forms.Label();
			this.connectionTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.commandTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.commandTimeoutLabel = new System.Windows.Forms.Label();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.generalTabPage = new System.Windows.Forms.TabPage();
			this.databaseLabel = new System.Windows.Forms.Label();
			this.databasesComboBox = new System.Windows.Forms.ComboBox();
			this.advancedTabPage = new System.Windows.Forms.TabPage();
			this.validateErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.tabControl.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			this.advancedTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.validateErrorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.OnCancel);
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OnOk);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.OnHelp);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// defaultDatabaseLabel
			// 
			resources.ApplyResources(this.defaultDatabaseLabel, "defaultDatabaseLabel");
			this.defaultDatabaseLabel.Name = "defaultDatabaseLabel";
			this.helpProvider.SetShowHelp(this.defaultDatabaseLabel, ((bool)(resources.GetObject("defaultDatabaseLabel.ShowHelp"))));
			// 
			// masterDatabaseRadioButton
			// 
			resources.ApplyResources(this.masterDatabaseRadioButton, "masterDatabaseRadioButton");
			this.masterDatabaseRadioButton.Checked = true;
			this.masterDatabaseRadioButton.Name = "masterDatabaseRadioButton";
			this.helpProvider.SetShowHelp(this.masterDatabaseRadioButton, ((bool)(resources.GetObject("masterDatabaseRadioButton.ShowHelp"))));
			this.masterDatabaseRadioButton.TabStop = true;
			this.masterDatabaseRadioButton.UseVisualStyleBackColor = true;
			this.masterDatabaseRadioButton.CheckedChanged += new System.EventHandler(this.MasterDatabaseRadioButtonChanged);
			// 
			// customDatabaseRadioButton
			// 
			resources.ApplyResources(this.customDatabaseRadioButton, "customDatabaseRadioButton");
			this.customDatabaseRadioButton.Name = "customDatabaseRadioButton";
			this.helpProvider.SetShowHelp(this.customDatabaseRadioButton, ((bool)(resources.GetObject("customDatabaseRadioButton.ShowHelp"))));
			this.customDatabaseRadioButton.UseVisualStyleBackColor = true;
			this.customDatabaseRadioButton.CheckedChanged += new System.EventHandler(this.CustomDatabaseRadioButtonChanged);
			// 
			// primaryDatabaseTextBox
			// 
			resources.ApplyResources(this.primaryDatabaseTextBox, "primaryDatabaseTextBox");
			this.primaryDatabaseTextBox.Name = "primaryDatabaseTextBox";
			this.helpProvider.SetShowHelp(this.primaryDatabaseTextBox, ((bool)(resources.GetObject("primaryDatabaseTextBox.ShowHelp"))));
			this.primaryDatabaseTextBox.TextChanged += new System.EventHandler(this.PrimaryDatabaseTextBoxTextChanged);
			// 
			// trustServerCheckBox
			// 
			resources.ApplyResources(this.trustServerCheckBox, "trustServerCheckBox");
			this.trustServerCheckBox.Name = "trustServerCheckBox";
			this.helpProvider.SetShowHelp(this.trustServerCheckBox, ((bool)(resources.GetObject("trustServerCheckBox.ShowHelp"))));
			this.trustServerCheckBox.UseVisualStyleBackColor = true;
			this.trustServerCheckBox.CheckedChanged += new System.EventHandler(this.TrustServerCheckBoxChanged);
			// 
			// encryptCheckBox
			// 
			resources.ApplyResources(this.encryptCheckBox, "encryptCheckBox");
			this.encryptCheckBox.Checked = true;
			this.encryptCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			this.encryptCheckBox.Name = "encryptCheckBox";
			this.helpProvider.SetShowHelp(this.encryptCheckBox, ((bool)(resources.GetObject("encryptCheckBox.ShowHelp"))));
			this.encryptCheckBox.UseVisualStyleBackColor = true;
			this.encryptCheckBox.CheckedChanged += new System.EventHandler(this.EncryptCheckedChanged);
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			this.helpProvider.SetShowHelp(this.asynchronousTaskStatusIndicator, ((bool)(resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp"))));
			this.asyncTaskManager.StandaloneMode = false;
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.helpProvider.SetShowHelp(this.usernameTextBox, ((bool)(resources.GetObject("usernameTextBox.ShowHelp"))));
			this.usernameTextBox.TextChanged += new System.EventHandler(this.UsernameTextBoxTextChanged);
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			this.helpProvider.SetShowHelp(this.passwordLabel, ((bool)(resources.GetObject("passwordLabel.ShowHelp"))));
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			this.helpProvider.SetShowHelp(this.usernameLabel, ((bool)(resources.GetObject("usernameLabel.ShowHelp"))));
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.helpProvider.SetShowHelp(this.passwordTextBox, ((bool)(resources.GetObject("passwordTextBox.ShowHelp"))));
			this.passwordTextBox.UseSystemPasswordChar = true;
			// 
			// connectButton
			// 
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.helpProvider.SetShowHelp(this.connectButton, ((bool)(resources.GetObject("connectButton.ShowHelp"))));
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.OnConnectClicked);
			// 
			// authenticationComboBox
			// 
			resources.ApplyResources(this.authenticationComboBox, "authenticationComboBox");
			this.authenticationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.authenticationComboBox.FormattingEnabled = true;
			this.authenticationComboBox.Name = "authenticationComboBox";
			this.helpProvider.SetShowHelp(this.authenticationComboBox, ((bool)(resources.GetObject("authenticationComboBox.ShowHelp"))));
			this.authenticationComboBox.SelectedIndexChanged += new System.EventHandler(this.OnAuthenticationChanged);
			// 
			// serverNameComboBox
			// 
			resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
			this.serverNameComboBox.FormattingEnabled = true;
			this.serverNameComboBox.Name = "serverNameComboBox";
			this.helpProvider.SetShowHelp(this.serverNameComboBox, ((bool)(resources.GetObject("serverNameComboBox.ShowHelp"))));
			this.serverNameComboBox.TextChanged += new System.EventHandler(this.OnServerNameComboBoxChanged);
			// 
			// authenticationLabel
			// 
			resources.ApplyResources(this.authenticationLabel, "authenticationLabel");
			this.authenticationLabel.Name = "authenticationLabel";
			this.helpProvider.SetShowHelp(this.authenticationLabel, ((bool)(resources.GetObject("authenticationLabel.ShowHelp"))));
			// 
			// serverNameLabel
			// 
			resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
			this.serverNameLabel.Name = "serverNameLabel";
			this.helpProvider.SetShowHelp(this.serverNameLabel, ((bool)(resources.GetObject("serverNameLabel.ShowHelp"))));
			// 
			// connectionTimeoutLabel
			// 
			resources.ApplyResources(this.connectionTimeoutLabel, "connectionTimeoutLabel");
			this.connectionTimeoutLabel.Name = "connectionTimeoutLabel";
			this.helpProvider.SetShowHelp(this.connectionTimeoutLabel, ((bool)(resources.GetObject("connectionTimeoutLabel.ShowHelp"))));
			// 
			// connectionTimeoutTextBox
			// 
			resources.ApplyResources(this.connectionTimeoutTextBox, "connectionTimeoutTextBox");
			this.connectionTimeoutTextBox.Name = "connectionTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.connectionTimeoutTextBox, ((bool)(resources.GetObject("connectionTimeoutTextBox.ShowHelp"))));
			// 
			// commandTimeoutTextBox
			// 
			resources.ApplyResources(this.commandTimeoutTextBox, "commandTimeoutTextBox");
			this.commandTimeoutTextBox.Name = "commandTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.commandTimeoutTextBox, ((bool)(resources.GetObject("commandTimeoutTextBox.ShowHelp"))));
			// 
			// commandTimeoutLabel
			// 
			resources.ApplyResources(this.commandTimeoutLabel, "commandTimeoutLabel");
			this.commandTimeoutLabel.Name = "commandTimeoutLabel";
			this.helpProvider.SetShowHelp(this.commandTimeoutLabel, ((bool)(resources.GetObject("commandTimeoutLabel.ShowHelp"))));
			// 
			// tabControl
			// 
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.Controls.Add(this.generalTabPage);
			this.tabControl.Controls.Add(this.advancedTabPage);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			// 
			// generalTabPage
			// 
			this.generalTabPage.Controls.Add(this.databaseLabel);
			this.generalTabPage.Controls.Add(this.databasesComboBox);
			this.generalTabPage.Controls.Add(this.defaultDatabaseLabel);
			this.generalTabPage.Controls.Add(this.masterDatabaseRadioButton);
			this.generalTabPage.Controls.Add(this.customDatabaseRadioButton);
			this.generalTabPage.Controls.Add(this.primaryDatabaseTextBox);
			this.generalTabPage.Controls.Add(this.trustServerCheckBox);
			this.generalTabPage.Controls.Add(this.encryptCheckBox);
			this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.generalTabPage.Controls.Add(this.usernameTextBox);
			this.generalTabPage.Controls.Add(this.passwordLabel);
			this.generalTabPage.Controls.Add(this.usernameLabel);
			this.generalTabPage.Controls.Add(this.passwordTextBox);
			this.generalTabPage.Controls.Add(this.connectButton);
			this.generalTabPage.Controls.Add(this.authenticationComboBox);
			this.generalTabPage.Controls.Add(this.serverNameComboBox);
			this.generalTabPage.Controls.Add(this.authenticationLabel);
			this.generalTabPage.Controls.Add(this.serverNameLabel);
			resources.ApplyResources(this.generalTabPage, "generalTabPage");
			this.generalTabPage.Name = "generalTabPage";
			this.generalTabPage.UseVisualStyleBackColor = true;
			// 
			// databaseLabel
			// 
			resources.ApplyResources(this.databaseLabel, "databaseLabel");
			this.databaseLabel.Name = "databaseLabel";
			this.helpProvider.SetShowHelp(this.databaseLabel, ((bool)(resources.GetObject("databaseLabel.ShowHelp"))));
			// 
			// databasesComboBox
			// 
			resources.ApplyResources(this.databasesComboBox, "databasesComboBox");
			this.databasesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.databasesComboBox.FormattingEnabled = true;
			this.databasesComboBox.Name = "databasesComboBox";
			this.helpProvider.SetShowHelp(this.databasesComboBox, ((bool)(resources.GetObject("databasesComboBox.ShowHelp"))));
			// 
			// advancedTabPage
			// 
			this.advancedTabPage.Controls.Add(this.commandTimeoutTextBox);
			this.advancedTabPage.Controls.Add(this.commandTimeoutLabel);
			this.advancedTabPage.Controls.Add(this.connectionTimeoutTextBox);
			this.advancedTabPage.Controls.Add(this.connectionTimeoutLabel);
			resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
			this.advancedTabPage.Name = "advancedTabPage";
			this.advancedTabPage.UseVisualStyleBackColor = true;
			// 
			// validateErrorProvider
			// 
			this.validateErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.validateErrorProvider.ContainerControl = this;
			// 
			// SqlServerConnectionDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SqlServerConnectionDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.SqlServerConnectionDialogLoad);
			this.tabControl.ResumeLayout(false);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.advancedTabPage.ResumeLayout(false);
			this.advancedTabPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.validateErrorProvider)).EndInit();
			this.ResumeLayout(false);

		}
	}
}
