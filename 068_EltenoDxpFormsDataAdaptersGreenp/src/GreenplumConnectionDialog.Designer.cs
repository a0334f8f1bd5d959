using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.Greenplum.Properties;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Adapters.Greenplum
{
    partial class GreenplumConnectionDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label serverNameLabel;
        private ComboBox serverNameComboBox;
        private Button connectButton;
        private Button cancelButton;
        private TextBox passwordTextBox;
        private Label usernameLabel;
        private Label passwordLabel;
        private Button okButton;
        private ComboBox databasesComboBox;
        private Label databaseLabel;
        private Button helpButton;
        private TextBox usernameTextBox;
        private DxpHelpProvider helpProvider;
        private AsynchronousTaskManager asyncTaskManager;
        private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
        private TabControl tabControl;
        private TabPage generalTabPage;
        private TabPage advancedTabPage;
        private ErrorProvider validateErrorProvider;
        private Panel panel1;
        private System.Windows.Forms.CheckBox fetchTSWTZasTimestampCheckBox;
        private System.Windows.Forms.CheckBox fetchTWFSasTimeCheckBox;
        private System.Windows.Forms.CheckBox connectionResetCheckBox;
        private Label connectionRetryCountLabel;
        private TextBox connectionRetryCountTextBox;
        private Label connectionRetryDelayLabel;
        private TextBox connectionRetryDelayTextBox;
        private Label alternateServersLabel;
        private TextBox alternateServersTextBox;
        private System.Windows.Forms.CheckBox loadBalancingCheckBox;
        private Label loadBalanceTimeoutLabel;
        private TextBox loadBalanceTimeoutTextBox;
        private Label iANAAppCodePageLabel;
        private TextBox iANAAppCodePageTextBox;
        private Label loginTimeoutLabel;
        private TextBox loginTimeoutTextBox;
        private Label queryTimeoutLabel;
        private TextBox queryTimeoutTextBox;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Elteno.Dxp.Forms.Data.Adapters.Greenplum.GreenplumConnectionDialog));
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
            this.connectionRetryCountLabel = new System.Windows.Forms.Label();
            this.connectionRetryCountTextBox = new System.Windows.Forms.TextBox();
            this.connectionRetryDelayLabel = new System.Windows.Forms.Label();
            this.connectionRetryDelayTextBox = new System.Windows.Forms.TextBox();
            this.alternateServersLabel = new System.Windows.Forms.Label();
            this.alternateServersTextBox = new System.Windows.Forms.TextBox();
            this.loadBalancingCheckBox = new System.Windows.Forms.CheckBox();
            this.loadBalanceTimeoutLabel = new System.Windows.Forms.Label();
            this.loadBalanceTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.iANAAppCodePageLabel = new System.Windows.Forms.Label();
            this.iANAAppCodePageTextBox = new System.Windows.Forms.TextBox();
            this.loginTimeoutLabel = new System.Windows.Forms.Label();
            this.loginTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.queryTimeoutLabel = new System.Windows.Forms.Label();
            this.queryTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
            this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
            this.tabControl = new System.Windows.Forms.TabControl();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.advancedTabPage = new System.Windows.Forms.TabPage();
            this.panel1 = new System.Windows.Forms.Panel();
            this.validateErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.tabControl.SuspendLayout();
            this.generalTabPage.SuspendLayout();
            this.advancedTabPage.SuspendLayout();
            this.panel1.SuspendLayout();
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
            // 
            // fetchTWFSasTimeCheckBox
            // 
            resources.ApplyResources(this.fetchTWFSasTimeCheckBox, "fetchTWFSasTimeCheckBox");
            this.fetchTWFSasTimeCheckBox.Name = "fetchTWFSasTimeCheckBox";
            this.helpProvider.SetShowHelp(this.fetchTWFSasTimeCheckBox, ((bool)(resources.GetObject("fetchTWFSasTimeCheckBox.ShowHelp"))));
            // 
            // connectionResetCheckBox
            // 
            resources.ApplyResources(this.connectionResetCheckBox, "connectionResetCheckBox");
            this.connectionResetCheckBox.Name = "connectionResetCheckBox";
            this.helpProvider.SetShowHelp(this.connectionResetCheckBox, ((bool)(resources.GetObject("connectionResetCheckBox.ShowHelp"))));
            // 
            // connectionRetryCountLabel
            // 
            resources.ApplyResources(this.connectionRetryCountLabel, "connectionRetryCountLabel");
            this.connectionRetryCountLabel.Name = "connectionRetryCountLabel";
            this.helpProvider.SetShowHelp(this.connectionRetryCountLabel, ((bool)(resources.GetObject("connectionRetryCountLabel.ShowHelp"))));
            // 
            // connectionRetryCountTextBox
            // 
            resources.ApplyResources(this.connectionRetryCountTextBox, "connectionRetryCountTextBox");
            this.connectionRetryCountTextBox.Name = "connectionRetryCountTextBox";
            this.helpProvider.SetShowHelp(this.connectionRetryCountTextBox, ((bool)(resources.GetObject("connectionRetryCountTextBox.ShowHelp"))));
            // 
            // connectionRetryDelayLabel
            // 
            resources.ApplyResources(this.connectionRetryDelayLabel, "connectionRetryDelayLabel");
            this.connectionRetryDelayLabel.Name = "connectionRetryDelayLabel";
            this.helpProvider.SetShowHelp(this.connectionRetryDelayLabel, ((bool)(resources.GetObject("connectionRetryDelayLabel.ShowHelp"))));
            // 
            // connectionRetryDelayTextBox
            // 
            resources.ApplyResources(this.connectionRetryDelayTextBox, "connectionRetryDelayTextBox");
            this.connectionRetryDelayTextBox.Name = "connectionRetryDelayTextBox";
            this.helpProvider.SetShowHelp(this.connectionRetryDelayTextBox, ((bool)(resources.GetObject("connectionRetryDelayTextBox.ShowHelp"))));
            // 
            // alternateServersLabel
            // 
            resources.ApplyResources(this.alternateServersLabel, "alternateServersLabel");
            this.alternateServersLabel.Name = "alternateServersLabel";
            this.helpProvider.SetShowHelp(this.alternateServersLabel, ((bool)(resources.GetObject("alternateServersLabel.ShowHelp"))));
            // 
            // alternateServersTextBox
            // 
            resources.ApplyResources(this.alternateServersTextBox, "alternateServersTextBox");
            this.alternateServersTextBox.Name = "alternateServersTextBox";
            this.helpProvider.SetShowHelp(this.alternateServersTextBox, ((bool)(resources.GetObject("alternateServersTextBox.ShowHelp"))));
            // 
            // loadBalancingCheckBox
            // 
            resources.ApplyResources(this.loadBalancingCheckBox, "loadBalancingCheckBox");
            this.loadBalancingCheckBox.Name = "loadBalancingCheckBox";
            this.helpProvider.SetShowHelp(this.loadBalancingCheckBox, ((bool)(resources.GetObject("loadBalancingCheckBox.ShowHelp"))));
            this.loadBalancingCheckBox.CheckedChanged += new System.EventHandler(this.OnLoadBalancingCheckBoxCheckedChanged);
            // 
            // loadBalanceTimeoutLabel
            // 
            resources.ApplyResources(this.loadBalanceTimeoutLabel, "loadBalanceTimeoutLabel");
            this.loadBalanceTimeoutLabel.Name = "loadBalanceTimeoutLabel";
            this.helpProvider.SetShowHelp(this.loadBalanceTimeoutLabel, ((bool)(resources.GetObject("loadBalanceTimeoutLabel.ShowHelp"))));
            // 
            // loadBalanceTimeoutTextBox
            // 
            resources.ApplyResources(this.loadBalanceTimeoutTextBox, "loadBalanceTimeoutTextBox");
            this.loadBalanceTimeoutTextBox.Name = "loadBalanceTimeoutTextBox";
            this.helpProvider.SetShowHelp(this.loadBalanceTimeoutTextBox, ((bool)(resources.GetObject("loadBalanceTimeoutTextBox.ShowHelp"))));
            // 
            // iANAAppCodePageLabel
            // 
            resources.ApplyResources(this.iANAAppCodePageLabel, "iANAAppCodePageLabel");
            this.iANAAppCodePageLabel.Name = "iANAAppCodePageLabel";
            this.helpProvider.SetShowHelp(this.iANAAppCodePageLabel, ((bool)(resources.GetObject("iANAAppCodePageLabel.ShowHelp"))));
            // 
            // iANAAppCodePageTextBox
            // 
            resources.ApplyResources(this.iANAAppCodePageTextBox, "iANAAppCodePageTextBox");
            this.iANAAppCodePageTextBox.Name = "iANAAppCodePageTextBox";
            this.helpProvider.SetShowHelp(this.iANAAppCodePageTextBox, ((bool)(resources.GetObject("iANAAppCodePageTextBox.ShowHelp"))));
            // 
            // loginTimeoutLabel
            // 
            resources.ApplyResources(this.loginTimeoutLabel, "loginTimeoutLabel");
            this.loginTimeoutLabel.Name = "loginTimeoutLabel";
            this.helpProvider.SetShowHelp(this.loginTimeoutLabel, ((bool)(resources.GetObject("loginTimeoutLabel.ShowHelp"))));
            // 
            // loginTimeoutTextBox
            // 
            resources.ApplyResources(this.loginTimeoutTextBox, "loginTimeoutTextBox");
            this.loginTimeoutTextBox.Name = "loginTimeoutTextBox";
            this.helpProvider.SetShowHelp(this.loginTimeoutTextBox, ((bool)(resources.GetObject("loginTimeoutTextBox.ShowHelp"))));
            // 
            // queryTimeoutLabel
            // 
            resources.ApplyResources(this.queryTimeoutLabel, "queryTimeoutLabel");
            this.queryTimeoutLabel.Name = "queryTimeoutLabel";
            this.helpProvider.SetShowHelp(this.queryTimeoutLabel, ((bool)(resources.GetObject("queryTimeoutLabel.ShowHelp"))));
            // 
            // queryTimeoutTextBox
            // 
            resources.ApplyResources(this.queryTimeoutTextBox, "queryTimeoutTextBox");
            this.queryTimeoutTextBox.Name = "queryTimeoutTextBox";
            this.helpProvider.SetShowHelp(this.queryTimeoutTextBox, ((bool)(resources.GetObject("queryTimeoutTextBox.ShowHelp"))));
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
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.fetchTSWTZasTimestampCheckBox);
            this.panel1.Controls.Add(this.fetchTWFSasTimeCheckBox);
            this.panel1.Controls.Add(this.connectionResetCheckBox);
            this.panel1.Controls.Add(this.connectionRetryCountLabel);
            this.panel1.Controls.Add(this.connectionRetryCountTextBox);
            this.panel1.Controls.Add(this.connectionRetryDelayLabel);
            this.panel1.Controls.Add(this.connectionRetryDelayTextBox);
            this.panel1.Controls.Add(this.alternateServersLabel);
            this.panel1.Controls.Add(this.alternateServersTextBox);
            this.panel1.Controls.Add(this.loadBalancingCheckBox);
            this.panel1.Controls.Add(this.loadBalanceTimeoutLabel);
            this.panel1.Controls.Add(this.loadBalanceTimeoutTextBox);
            this.panel1.Controls.Add(this.iANAAppCodePageLabel);
            this.panel1.Controls.Add(this.iANAAppCodePageTextBox);
            this.panel1.Controls.Add(this.loginTimeoutLabel);
            this.panel1.Controls.Add(this.loginTimeoutTextBox);
            this.panel1.Controls.Add(this.queryTimeoutLabel);
            this.panel1.Controls.Add(this.queryTimeoutTextBox);
            this.panel1.Name = "panel1";
            // 
            // validateErrorProvider
            // 
            this.validateErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.validateErrorProvider.ContainerControl = this;
            // 
            // GreenplumConnectionDialog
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
            this.Name = "GreenplumConnectionDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.GreenplumConnectionDialogLoad);
            this.tabControl.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            this.generalTabPage.PerformLayout();
            this.advancedTabPage.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.validateErrorProvider)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
