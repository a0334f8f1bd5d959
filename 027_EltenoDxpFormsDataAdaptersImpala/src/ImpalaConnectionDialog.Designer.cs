namespace Elteno.Dxp.Forms.Data.Adapters.Impala
{
	partial class ImpalaConnectionDialog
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

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImpalaConnectionDialog));
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.generalTabPage = new System.Windows.Forms.TabPage();
			this.useSASLCheckBox = new System.Windows.Forms.CheckBox();
			this.useSSLCheckBox = new System.Windows.Forms.CheckBox();
			this.realmTextBox = new System.Windows.Forms.TextBox();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.serviceNameTextBox = new System.Windows.Forms.TextBox();
			this.serviceNameLabel = new System.Windows.Forms.Label();
			this.hostFQDNTextBox = new System.Windows.Forms.TextBox();
			this.hostFQDNLabel = new System.Windows.Forms.Label();
			this.realmLabel = new System.Windows.Forms.Label();
			this.mechanismComboBox = new System.Windows.Forms.ComboBox();
			this.authenticationLabel = new System.Windows.Forms.Label();
			this.databaseLabel = new System.Windows.Forms.Label();
			this.databasesComboBox = new System.Windows.Forms.ComboBox();
			this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
			this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
			this.connectButton = new System.Windows.Forms.Button();
			this.serverNameComboBox = new System.Windows.Forms.ComboBox();
			this.serverNameLabel = new System.Windows.Forms.Label();
			this.advancedTabPage = new System.Windows.Forms.TabPage();
			this.commandTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.connectionTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.commandTimeoutLabel = new System.Windows.Forms.Label();
			this.connectionTimeoutLabel = new System.Windows.Forms.Label();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.transportModeLabel = new System.Windows.Forms.Label();
			this.transportComboBox = new System.Windows.Forms.ComboBox();
			this.httpPathLabel = new System.Windows.Forms.Label();
			this.httpPathTextBox = new System.Windows.Forms.TextBox();
			this.tabControl.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			this.advancedTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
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
			// tabControl
			// 
			resources.ApplyResources(this.tabControl, "tabControl");
			this.tabControl.Controls.Add(this.generalTabPage);
			this.tabControl.Controls.Add(this.advancedTabPage);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.helpProvider.SetShowHelp(this.tabControl, ((bool)(resources.GetObject("tabControl.ShowHelp"))));
			// 
			// generalTabPage
			// 
			this.generalTabPage.Controls.Add(this.useSASLCheckBox);
			this.generalTabPage.Controls.Add(this.useSSLCheckBox);
			this.generalTabPage.Controls.Add(this.realmTextBox);
			this.generalTabPage.Controls.Add(this.passwordTextBox);
			this.generalTabPage.Controls.Add(this.passwordLabel);
			this.generalTabPage.Controls.Add(this.usernameTextBox);
			this.generalTabPage.Controls.Add(this.usernameLabel);
			this.generalTabPage.Controls.Add(this.serviceNameTextBox);
			this.generalTabPage.Controls.Add(this.serviceNameLabel);
			this.generalTabPage.Controls.Add(this.hostFQDNTextBox);
			this.generalTabPage.Controls.Add(this.hostFQDNLabel);
			this.generalTabPage.Controls.Add(this.realmLabel);
			this.generalTabPage.Controls.Add(this.mechanismComboBox);
			this.generalTabPage.Controls.Add(this.authenticationLabel);
			this.generalTabPage.Controls.Add(this.databaseLabel);
			this.generalTabPage.Controls.Add(this.databasesComboBox);
			this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.generalTabPage.Controls.Add(this.connectButton);
			this.generalTabPage.Controls.Add(this.serverNameComboBox);
			this.generalTabPage.Controls.Add(this.serverNameLabel);
			resources.ApplyResources(this.generalTabPage, "generalTabPage");
			this.generalTabPage.Name = "generalTabPage";
			this.generalTabPage.UseVisualStyleBackColor = true;
			// 
			// useSASLCheckBox
			// 
			resources.ApplyResources(this.useSASLCheckBox, "useSASLCheckBox");
			this.useSASLCheckBox.Name = "useSASLCheckBox";
			this.helpProvider.SetShowHelp(this.useSASLCheckBox, ((bool)(resources.GetObject("useSASLCheckBox.ShowHelp"))));
			this.useSASLCheckBox.UseVisualStyleBackColor = true;
			// 
			// useSSLCheckBox
			// 
			resources.ApplyResources(this.useSSLCheckBox, "useSSLCheckBox");
			this.useSSLCheckBox.Name = "useSSLCheckBox";
			this.helpProvider.SetShowHelp(this.useSSLCheckBox, ((bool)(resources.GetObject("useSSLCheckBox.ShowHelp"))));
			this.useSSLCheckBox.UseVisualStyleBackColor = true;
			// 
			// realmTextBox
			// 
			resources.ApplyResources(this.realmTextBox, "realmTextBox");
			this.realmTextBox.Name = "realmTextBox";
			this.helpProvider.SetShowHelp(this.realmTextBox, ((bool)(resources.GetObject("realmTextBox.ShowHelp"))));
			this.realmTextBox.TextChanged += new System.EventHandler(this.TextBoxTextChanged);
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.helpProvider.SetShowHelp(this.passwordTextBox, ((bool)(resources.GetObject("passwordTextBox.ShowHelp"))));
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.TextBoxTextChanged);
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			this.helpProvider.SetShowHelp(this.passwordLabel, ((bool)(resources.GetObject("passwordLabel.ShowHelp"))));
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.helpProvider.SetShowHelp(this.usernameTextBox, ((bool)(resources.GetObject("usernameTextBox.ShowHelp"))));
			this.usernameTextBox.TextChanged += new System.EventHandler(this.TextBoxTextChanged);
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			this.helpProvider.SetShowHelp(this.usernameLabel, ((bool)(resources.GetObject("usernameLabel.ShowHelp"))));
			// 
			// serviceNameTextBox
			// 
			resources.ApplyResources(this.serviceNameTextBox, "serviceNameTextBox");
			this.serviceNameTextBox.Name = "serviceNameTextBox";
			this.helpProvider.SetShowHelp(this.serviceNameTextBox, ((bool)(resources.GetObject("serviceNameTextBox.ShowHelp"))));
			this.serviceNameTextBox.TextChanged += new System.EventHandler(this.TextBoxTextChanged);
			// 
			// serviceNameLabel
			// 
			resources.ApplyResources(this.serviceNameLabel, "serviceNameLabel");
			this.serviceNameLabel.Name = "serviceNameLabel";
			this.helpProvider.SetShowHelp(this.serviceNameLabel, ((bool)(resources.GetObject("serviceNameLabel.ShowHelp"))));
			// 
			// hostFQDNTextBox
			// 
			resources.ApplyResources(this.hostFQDNTextBox, "hostFQDNTextBox");
			this.hostFQDNTextBox.Name = "hostFQDNTextBox";
			this.helpProvider.SetShowHelp(this.hostFQDNTextBox, ((bool)(resources.GetObject("hostFQDNTextBox.ShowHelp"))));
			this.hostFQDNTextBox.TextChanged += new System.EventHandler(this.TextBoxTextChanged);
			// 
			// hostFQDNLabel
			// 
			resources.ApplyResources(this.hostFQDNLabel, "hostFQDNLabel");
			this.hostFQDNLabel.Name = "hostFQDNLabel";
			this.helpProvider.SetShowHelp(this.hostFQDNLabel, ((bool)(resources.GetObject("hostFQDNLabel.ShowHelp"))));
			// 
			// realmLabel
			// 
			resources.ApplyResources(this.realmLabel, "realmLabel");
			this.realmLabel.Name = "realmLabel";
			this.helpProvider.SetShowHelp(this.realmLabel, ((bool)(resources.GetObject("realmLabel.ShowHelp"))));
			// 
			// mechanismComboBox
			// 
			resources.ApplyResources(this.mechanismComboBox, "mechanismComboBox");
			this.mechanismComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.mechanismComboBox.FormattingEnabled = true;
			this.mechanismComboBox.Name = "mechanismComboBox";
			this.helpProvider.SetShowHelp(this.mechanismComboBox, ((bool)(resources.GetObject("mechanismComboBox.ShowHelp"))));
			this.mechanismComboBox.SelectedIndexChanged += new System.EventHandler(this.OnMechanismComboBoxChanged);
			// 
			// authenticationLabel
			// 
			resources.ApplyResources(this.authenticationLabel, "authenticationLabel");
			this.authenticationLabel.Name = "authenticationLabel";
			this.helpProvider.SetShowHelp(this.authenticationLabel, ((bool)(resources.GetObject("authenticationLabel.ShowHelp"))));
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
			this.databasesComboBox.SelectedIndexChanged += new System.EventHandler(this.OnDatabaseChanged);
			// 
			// asynchronousTaskStatusIndicator
			// 
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
			this.asynchronousTaskStatusIndicator.BusyMessage = "Connecting...";
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
			this.helpProvider.SetShowHelp(this.asynchronousTaskStatusIndicator, ((bool)(resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp"))));
			// 
			// connectButton
			// 
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.helpProvider.SetShowHelp(this.connectButton, ((bool)(resources.GetObject("connectButton.ShowHelp"))));
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.OnConnectClicked);
			// 
			// serverNameComboBox
			// 
			resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
			this.serverNameComboBox.DropDownWidth = 314;
			this.serverNameComboBox.FormattingEnabled = true;
			this.serverNameComboBox.Name = "serverNameComboBox";
			this.helpProvider.SetShowHelp(this.serverNameComboBox, ((bool)(resources.GetObject("serverNameComboBox.ShowHelp"))));
			this.serverNameComboBox.TextChanged += new System.EventHandler(this.OnServerNameComboBoxChanged);
			// 
			// serverNameLabel
			// 
			resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
			this.helpProvider.SetHelpKeyword(this.serverNameLabel, resources.GetString("serverNameLabel.HelpKeyword"));
			this.serverNameLabel.Name = "serverNameLabel";
			this.helpProvider.SetShowHelp(this.serverNameLabel, ((bool)(resources.GetObject("serverNameLabel.ShowHelp"))));
			// 
			// advancedTabPage
			// 
			this.advancedTabPage.Controls.Add(this.httpPathTextBox);
			this.advancedTabPage.Controls.Add(this.httpPathLabel);
			this.advancedTabPage.Controls.Add(this.transportComboBox);
			this.advancedTabPage.Controls.Add(this.transportModeLabel);
			this.advancedTabPage.Controls.Add(this.commandTimeoutTextBox);
			this.advancedTabPage.Controls.Add(this.connectionTimeoutTextBox);
			this.advancedTabPage.Controls.Add(this.commandTimeoutLabel);
			this.advancedTabPage.Controls.Add(this.connectionTimeoutLabel);
			resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
			this.advancedTabPage.Name = "advancedTabPage";
			this.advancedTabPage.UseVisualStyleBackColor = true;
			// 
			// commandTimeoutTextBox
			// 
			resources.ApplyResources(this.commandTimeoutTextBox, "commandTimeoutTextBox");
			this.commandTimeoutTextBox.Name = "commandTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.commandTimeoutTextBox, ((bool)(resources.GetObject("commandTimeoutTextBox.ShowHelp"))));
			this.commandTimeoutTextBox.TextChanged += new System.EventHandler(this.TextBoxTextChanged);
			// 
			// connectionTimeoutTextBox
			// 
			resources.ApplyResources(this.connectionTimeoutTextBox, "connectionTimeoutTextBox");
			this.connectionTimeoutTextBox.Name = "connectionTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.connectionTimeoutTextBox, ((bool)(resources.GetObject("connectionTimeoutTextBox.ShowHelp"))));
			this.connectionTimeoutTextBox.TextChanged += new System.EventHandler(this.TextBoxTextChanged);
			// 
			// commandTimeoutLabel
			// 
			resources.ApplyResources(this.commandTimeoutLabel, "commandTimeoutLabel");
			this.commandTimeoutLabel.Name = "commandTimeoutLabel";
			// 
			// connectionTimeoutLabel
			// 
			resources.ApplyResources(this.connectionTimeoutLabel, "connectionTimeoutLabel");
			this.connectionTimeoutLabel.Name = "connectionTimeoutLabel";
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// transportModeLabel
			// 
			resources.ApplyResources(this.transportModeLabel, "transportModeLabel");
			this.transportModeLabel.Name = "transportModeLabel";
			// 
			// transportComboBox
			// 
			this.transportComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.transportComboBox.FormattingEnabled = true;
			this.transportComboBox.Items.AddRange(new object[] {
            resources.GetString("transportComboBox.Items"),
            resources.GetString("transportComboBox.Items1")});
			resources.ApplyResources(this.transportComboBox, "transportComboBox");
			this.transportComboBox.Name = "transportComboBox";
			this.transportComboBox.SelectedIndexChanged += new System.EventHandler(this.OnTransportComboBoxSelectedIndexChanged);
			// 
			// httpPathLabel
			// 
			resources.ApplyResources(this.httpPathLabel, "httpPathLabel");
			this.httpPathLabel.Name = "httpPathLabel";
			// 
			// httpPathTextBox
			// 
			resources.ApplyResources(this.httpPathTextBox, "httpPathTextBox");
			this.httpPathTextBox.Name = "httpPathTextBox";
			// 
			// ImpalaConnectionDialog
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
			this.Name = "ImpalaConnectionDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.ImpalaConnectionDialogLoad);
			this.tabControl.ResumeLayout(false);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.advancedTabPage.ResumeLayout(false);
			this.advancedTabPage.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button helpButton;
		private DxpHelpProvider helpProvider;
		private Dxp.Forms.Data.Access.AsynchronousTaskManager asyncTaskManager;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage generalTabPage;
		private System.Windows.Forms.CheckBox useSASLCheckBox;
		private System.Windows.Forms.CheckBox useSSLCheckBox;
		private System.Windows.Forms.TextBox realmTextBox;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox usernameTextBox;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.TextBox serviceNameTextBox;
		private System.Windows.Forms.Label serviceNameLabel;
		private System.Windows.Forms.TextBox hostFQDNTextBox;
		private System.Windows.Forms.Label hostFQDNLabel;
		private System.Windows.Forms.Label realmLabel;
		private System.Windows.Forms.ComboBox mechanismComboBox;
		private System.Windows.Forms.Label authenticationLabel;
		private System.Windows.Forms.Label databaseLabel;
		private System.Windows.Forms.ComboBox databasesComboBox;
		private Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private System.Windows.Forms.Button connectButton;
		private System.Windows.Forms.ComboBox serverNameComboBox;
		private System.Windows.Forms.Label serverNameLabel;
		private System.Windows.Forms.TabPage advancedTabPage;
		private System.Windows.Forms.Label connectionTimeoutLabel;
		private System.Windows.Forms.Label commandTimeoutLabel;
		private System.Windows.Forms.TextBox commandTimeoutTextBox;
		private System.Windows.Forms.TextBox connectionTimeoutTextBox;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.Label transportModeLabel;
		private System.Windows.Forms.ComboBox transportComboBox;
		private System.Windows.Forms.Label httpPathLabel;
		private System.Windows.Forms.TextBox httpPathTextBox;
	}
}
