using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Adapters.PivotalHd
{
    partial class PivotalHdConnectionDialog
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
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PivotalHdConnectionDialog));
			this.serverNameLabel = new System.Windows.Forms.Label();
			this.serverNameComboBox = new System.Windows.Forms.ComboBox();
			this.connectButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.databasesComboBox = new System.Windows.Forms.ComboBox();
			this.databaseLabel = new System.Windows.Forms.Label();
			this.helpButton = new System.Windows.Forms.Button();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.helpProvider = new DxpHelpProvider();
			this.fetchTSWTZasTimestampCheckBox = new System.Windows.Forms.CheckBox();
			this.fetchTWFSasTimeCheckBox = new System.Windows.Forms.CheckBox();
			this.connectionResetCheckBox = new System.Windows.Forms.CheckBox();
			this.loadBalancingCheckBox = new System.Windows.Forms.CheckBox();
			this.IANAAppCodePageTextBox = new System.Windows.Forms.TextBox();
			this.loadBalanceTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.connectionRetryCountTextBox = new System.Windows.Forms.TextBox();
			this.alternateServersTextBox = new System.Windows.Forms.TextBox();
			this.loginTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.queryTimeoutTextBox = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.queryTimeoutLabel = new System.Windows.Forms.Label();
			this.loginTimeoutLabel = new System.Windows.Forms.Label();
			this.IANAAppCodePageLabel = new System.Windows.Forms.Label();
			this.alternateServersLabel = new System.Windows.Forms.Label();
			this.loadBalanceTimeoutLabel = new System.Windows.Forms.Label();
			this.connectionRetryCountLabel = new System.Windows.Forms.Label();
			this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
			this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
			this.tabControl = new System.Windows.Forms.TabControl();
			this.generalTabPage = new System.Windows.Forms.TabPage();
			this.advancedTabPage = new System.Windows.Forms.TabPage();
			this.validateErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.panel1.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.generalTabPage.SuspendLayout();
			this.advancedTabPage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.validateErrorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// serverNameLabel
			// 
			resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
			this.serverNameLabel.Name = "serverNameLabel";
			// 
			// serverNameComboBox
			// 
			this.serverNameComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
			this.serverNameComboBox.Name = "serverNameComboBox";
			this.serverNameComboBox.TextChanged += new System.EventHandler(this.OnServerNameComboBoxChanged);
			// 
			// connectButton
			// 
			resources.ApplyResources(this.connectButton, "connectButton");
			this.connectButton.Name = "connectButton";
			this.connectButton.UseVisualStyleBackColor = true;
			this.connectButton.Click += new System.EventHandler(this.OnConnectClicked);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			this.cancelButton.Click += new System.EventHandler(this.OnCancel);
			// 
			// passwordTextBox
			// 
			resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.UseSystemPasswordChar = true;
			this.passwordTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
			// 
			// usernameLabel
			// 
			resources.ApplyResources(this.usernameLabel, "usernameLabel");
			this.usernameLabel.Name = "usernameLabel";
			// 
			// passwordLabel
			// 
			resources.ApplyResources(this.passwordLabel, "passwordLabel");
			this.passwordLabel.Name = "passwordLabel";
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OnOk);
			// 
			// databasesComboBox
			// 
			this.databasesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.databasesComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.databasesComboBox, "databasesComboBox");
			this.databasesComboBox.Name = "databasesComboBox";
			this.databasesComboBox.SelectedIndexChanged += new System.EventHandler(this.OnDatabaseChanged);
			// 
			// databaseLabel
			// 
			resources.ApplyResources(this.databaseLabel, "databaseLabel");
			this.databaseLabel.Name = "databaseLabel";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.OnHelp);
			// 
			// usernameTextBox
			// 
			resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
			this.usernameTextBox.Name = "usernameTextBox";
			this.usernameTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// fetchTSWTZasTimestampCheckBox
			// 
			resources.ApplyResources(this.fetchTSWTZasTimestampCheckBox, "fetchTSWTZasTimestampCheckBox");
			this.fetchTSWTZasTimestampCheckBox.Name = "fetchTSWTZasTimestampCheckBox";
			this.helpProvider.SetShowHelp(this.fetchTSWTZasTimestampCheckBox, ((bool)(resources.GetObject("fetchTSWTZasTimestampCheckBox.ShowHelp"))));
			this.fetchTSWTZasTimestampCheckBox.CheckedChanged += new System.EventHandler(this.OnValueChange);
			// 
			// fetchTWFSasTimeCheckBox
			// 
			resources.ApplyResources(this.fetchTWFSasTimeCheckBox, "fetchTWFSasTimeCheckBox");
			this.fetchTWFSasTimeCheckBox.Name = "fetchTWFSasTimeCheckBox";
			this.helpProvider.SetShowHelp(this.fetchTWFSasTimeCheckBox, ((bool)(resources.GetObject("fetchTWFSasTimeCheckBox.ShowHelp"))));
			this.fetchTWFSasTimeCheckBox.CheckedChanged += new System.EventHandler(this.OnValueChange);
			// 
			// connectionResetCheckBox
			// 
			resources.ApplyResources(this.connectionResetCheckBox, "connectionResetCheckBox");
			this.connectionResetCheckBox.Name = "connectionResetCheckBox";
			this.helpProvider.SetShowHelp(this.connectionResetCheckBox, ((bool)(resources.GetObject("connectionResetCheckBox.ShowHelp"))));
			this.connectionResetCheckBox.CheckedChanged += new System.EventHandler(this.OnValueChange);
			// 
			// loadBalancingCheckBox
			// 
			resources.ApplyResources(this.loadBalancingCheckBox, "loadBalancingCheckBox");
			this.loadBalancingCheckBox.Name = "loadBalancingCheckBox";
			this.helpProvider.SetShowHelp(this.loadBalancingCheckBox, ((bool)(resources.GetObject("loadBalancingCheckBox.ShowHelp"))));
			this.loadBalancingCheckBox.CheckedChanged += new System.EventHandler(this.OnValueChange);
			// 
			// IANAAppCodePageTextBox
			// 
			resources.ApplyResources(this.IANAAppCodePageTextBox, "IANAAppCodePageTextBox");
			this.IANAAppCodePageTextBox.Name = "IANAAppCodePageTextBox";
			this.helpProvider.SetShowHelp(this.IANAAppCodePageTextBox, ((bool)(resources.GetObject("IANAAppCodePageTextBox.ShowHelp"))));
			this.IANAAppCodePageTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
			// 
			// loadBalanceTimeoutTextBox
			// 
			resources.ApplyResources(this.loadBalanceTimeoutTextBox, "loadBalanceTimeoutTextBox");
			this.loadBalanceTimeoutTextBox.Name = "loadBalanceTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.loadBalanceTimeoutTextBox, ((bool)(resources.GetObject("loadBalanceTimeoutTextBox.ShowHelp"))));
			this.loadBalanceTimeoutTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
			// 
			// connectionRetryCountTextBox
			// 
			resources.ApplyResources(this.connectionRetryCountTextBox, "connectionRetryCountTextBox");
			this.connectionRetryCountTextBox.Name = "connectionRetryCountTextBox";
			this.helpProvider.SetShowHelp(this.connectionRetryCountTextBox, ((bool)(resources.GetObject("connectionRetryCountTextBox.ShowHelp"))));
			this.connectionRetryCountTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
			// 
			// alternateServersTextBox
			// 
			resources.ApplyResources(this.alternateServersTextBox, "alternateServersTextBox");
			this.alternateServersTextBox.Name = "alternateServersTextBox";
			this.helpProvider.SetShowHelp(this.alternateServersTextBox, ((bool)(resources.GetObject("alternateServersTextBox.ShowHelp"))));
			this.alternateServersTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
			// 
			// loginTimeoutTextBox
			// 
			resources.ApplyResources(this.loginTimeoutTextBox, "loginTimeoutTextBox");
			this.loginTimeoutTextBox.Name = "loginTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.loginTimeoutTextBox, ((bool)(resources.GetObject("loginTimeoutTextBox.ShowHelp"))));
			this.loginTimeoutTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
			// 
			// queryTimeoutTextBox
			// 
			resources.ApplyResources(this.queryTimeoutTextBox, "queryTimeoutTextBox");
			this.queryTimeoutTextBox.Name = "queryTimeoutTextBox";
			this.helpProvider.SetShowHelp(this.queryTimeoutTextBox, ((bool)(resources.GetObject("queryTimeoutTextBox.ShowHelp"))));
			this.queryTimeoutTextBox.TextChanged += new System.EventHandler(this.OnValueChange);
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.fetchTSWTZasTimestampCheckBox);
			this.panel1.Controls.Add(this.queryTimeoutTextBox);
			this.panel1.Controls.Add(this.fetchTWFSasTimeCheckBox);
			this.panel1.Controls.Add(this.queryTimeoutLabel);
			this.panel1.Controls.Add(this.connectionResetCheckBox);
			this.panel1.Controls.Add(this.loginTimeoutTextBox);
			this.panel1.Controls.Add(this.loadBalancingCheckBox);
			this.panel1.Controls.Add(this.loginTimeoutLabel);
			this.panel1.Controls.Add(this.IANAAppCodePageLabel);
			this.panel1.Controls.Add(this.alternateServersTextBox);
			this.panel1.Controls.Add(this.IANAAppCodePageTextBox);
			this.panel1.Controls.Add(this.alternateServersLabel);
			this.panel1.Controls.Add(this.loadBalanceTimeoutLabel);
			this.panel1.Controls.Add(this.connectionRetryCountTextBox);
			this.panel1.Controls.Add(this.loadBalanceTimeoutTextBox);
			this.panel1.Controls.Add(this.connectionRetryCountLabel);
			this.panel1.Name = "panel1";
			this.helpProvider.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
			// 
			// queryTimeoutLabel
			// 
			resources.ApplyResources(this.queryTimeoutLabel, "queryTimeoutLabel");
			this.queryTimeoutLabel.Name = "queryTimeoutLabel";
			// 
			// loginTimeoutLabel
			// 
			resources.ApplyResources(this.loginTimeoutLabel, "loginTimeoutLabel");
			this.loginTimeoutLabel.Name = "loginTimeoutLabel";
			// 
			// IANAAppCodePageLabel
			// 
			resources.ApplyResources(this.IANAAppCodePageLabel, "IANAAppCodePageLabel");
			this.IANAAppCodePageLabel.Name = "IANAAppCodePageLabel";
			// 
			// alternateServersLabel
			// 
			resources.ApplyResources(this.alternateServersLabel, "alternateServersLabel");
			this.alternateServersLabel.Name = "alternateServersLabel";
			// 
			// loadBalanceTimeoutLabel
			// 
			resources.ApplyResources(this.loadBalanceTimeoutLabel, "loadBalanceTimeoutLabel");
			this.loadBalanceTimeoutLabel.Name = "loadBalanceTimeoutLabel";
			// 
			// connectionRetryCountLabel
			// 
			resources.ApplyResources(this.connectionRetryCountLabel, "connectionRetryCountLabel");
			this.connectionRetryCountLabel.Name = "connectionRetryCountLabel";
			// 
			// asynchronousTaskStatusIndicator
			// 
			this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
			this.asynchronousTaskStatusIndicator.ErrorDetails = null;
			resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
			this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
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
			this.generalTabPage.Controls.Add(this.serverNameLabel);
			this.generalTabPage.Controls.Add(this.serverNameComboBox);
			this.generalTabPage.Controls.Add(this.usernameLabel);
			this.generalTabPage.Controls.Add(this.usernameTextBox);
			this.generalTabPage.Controls.Add(this.passwordLabel);
			this.generalTabPage.Controls.Add(this.passwordTextBox);
			this.generalTabPage.Controls.Add(this.connectButton);
			this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
			this.generalTabPage.Controls.Add(this.databaseLabel);
			this.generalTabPage.Controls.Add(this.databasesComboBox);
			resources.ApplyResources(this.generalTabPage, "generalTabPage");
			this.generalTabPage.Name = "generalTabPage";
			this.generalTabPage.UseVisualStyleBackColor = true;
			// 
			// advancedTabPage
			// 
			this.advancedTabPage.Controls.Add(this.panel1);
			resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
			this.advancedTabPage.Name = "advancedTabPage";
			this.advancedTabPage.UseVisualStyleBackColor = true;
			// 
			// validateErrorProvider
			// 
			this.validateErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.validateErrorProvider.ContainerControl = this;
			// 
			// $this
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.tabControl);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PivotalHdConnectionDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Load += new System.EventHandler(this.PivotalHdConnectionDialogLoad);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.tabControl.ResumeLayout(false);
			this.generalTabPage.ResumeLayout(false);
			this.generalTabPage.PerformLayout();
			this.advancedTabPage.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.validateErrorProvider)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private System.Windows.Forms.Label serverNameLabel;
		private System.Windows.Forms.ComboBox serverNameComboBox;
		private System.Windows.Forms.Button connectButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.ComboBox databasesComboBox;
		private System.Windows.Forms.Label databaseLabel;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.TextBox usernameTextBox;
		private DxpHelpProvider helpProvider;
		private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager asyncTaskManager;
		private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage generalTabPage;
		private System.Windows.Forms.TabPage advancedTabPage;
		private CheckBox fetchTSWTZasTimestampCheckBox;
		private CheckBox fetchTWFSasTimeCheckBox;
		private CheckBox connectionResetCheckBox;
		private CheckBox loadBalancingCheckBox;
		private Label IANAAppCodePageLabel;
		private TextBox IANAAppCodePageTextBox;
		private Label loadBalanceTimeoutLabel;
		private TextBox loadBalanceTimeoutTextBox;
		private Label connectionRetryCountLabel;
		private TextBox connectionRetryCountTextBox;
		private Label alternateServersLabel;
		private TextBox alternateServersTextBox;
		private Label loginTimeoutLabel;
		private TextBox loginTimeoutTextBox;
		private Label queryTimeoutLabel;
		private TextBox queryTimeoutTextBox;
		private ErrorProvider validateErrorProvider;
		private Panel panel1;
	}
}
