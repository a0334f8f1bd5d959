using Elteno.Dxp.Forms.Data.Access;
using Elteno.Dxp.Forms.Data.Adapters.SparkSql.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.SparkSql {
    partial class SparkSqlConnectionDialog {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if ( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SparkSqlConnectionDialog));
            this.serverNameLabel = new System.Windows.Forms.Label();
            this.serverNameComboBox = new System.Windows.Forms.ComboBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.databasesComboBox = new System.Windows.Forms.ComboBox();
            this.databaseLabel = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new DxpHelpProvider();
            this.mechanismComboBox = new System.Windows.Forms.ComboBox();
            this.authenticationLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.realmTextBox = new System.Windows.Forms.TextBox();
            this.serviceNameTextBox = new System.Windows.Forms.TextBox();
            this.serviceNameLabel = new System.Windows.Forms.Label();
            this.hostFQDNTextBox = new System.Windows.Forms.TextBox();
            this.hostFQDNLabel = new System.Windows.Forms.Label();
            this.realmLabel = new System.Windows.Forms.Label();
            this.asynchronousTaskStatusIndicator = new AsynchronousTaskStatusIndicator(this.components);
            this.asyncTaskManager = new AsynchronousTaskManager(this.components);
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.usernamelabel = new System.Windows.Forms.Label();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.selfSignedcheckBox = new System.Windows.Forms.CheckBox();
            this.SslCheckBox = new System.Windows.Forms.CheckBox();
            this.allowNameMismatchCheckBox = new System.Windows.Forms.CheckBox();
            this.advancedTabPage = new System.Windows.Forms.TabPage();
            this.commandTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.commandTimeoutLabel = new System.Windows.Forms.Label();
            this.connectionTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.connectionTimeoutLabel = new System.Windows.Forms.Label();
            this.transportLabel = new System.Windows.Forms.Label();
            this.transportComboBox = new System.Windows.Forms.ComboBox();
            this.httpPathLabel = new System.Windows.Forms.Label();
            this.httpPathtextBox = new System.Windows.Forms.TextBox();
            this.catalogLabel = new System.Windows.Forms.Label();
            this.catalogTextBox = new System.Windows.Forms.TextBox();
            this.validateErrorProvider = new System.Windows.Forms.ErrorProvider(this.components);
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
            this.helpProvider.SetShowHelp(this.serverNameLabel, ((bool)(resources.GetObject("serverNameLabel.ShowHelp"))));
            // 
            // serverNameComboBox
            // 
            resources.ApplyResources(this.serverNameComboBox, "serverNameComboBox");
            this.serverNameComboBox.FormattingEnabled = true;
            this.serverNameComboBox.Name = "serverNameComboBox";
            this.helpProvider.SetShowHelp(this.serverNameComboBox, ((bool)(resources.GetObject("serverNameComboBox.ShowHelp"))));
            this.serverNameComboBox.TextChanged += new System.EventHandler(this.OnServerNameComboBoxChanged);
            // 
            // connectButton
            // 
            resources.ApplyResources(this.connectButton, "connectButton");
            this.connectButton.Name = "connectButton";
            this.helpProvider.SetShowHelp(this.connectButton, ((bool)(resources.GetObject("connectButton.ShowHelp"))));
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.OnConnectClicked);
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
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.helpProvider.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OnOk);
            // 
            // databasesComboBox
            // 
            resources.ApplyResources(this.databasesComboBox, "databasesComboBox");
            this.databasesComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.databasesComboBox.DropDownWidth = 332;
            this.databasesComboBox.FormattingEnabled = true;
            this.databasesComboBox.Name = "databasesComboBox";
            this.helpProvider.SetShowHelp(this.databasesComboBox, ((bool)(resources.GetObject("databasesComboBox.ShowHelp"))));
            this.databasesComboBox.SelectedIndexChanged += new System.EventHandler(this.OnDatabaseChanged);
            // 
            // databaseLabel
            // 
            resources.ApplyResources(this.databaseLabel, "databaseLabel");
            this.databaseLabel.Name = "databaseLabel";
            this.helpProvider.SetShowHelp(this.databaseLabel, ((bool)(resources.GetObject("databaseLabel.ShowHelp"))));
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpProvider.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.OnHelp);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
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
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.helpProvider.SetShowHelp(this.passwordTextBox, ((bool)(resources.GetObject("passwordTextBox.ShowHelp"))));
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.passwordTextBox.TextChanged += new System.EventHandler(this.OnTextBoxChanged);
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            this.helpProvider.SetShowHelp(this.passwordLabel, ((bool)(resources.GetObject("passwordLabel.ShowHelp"))));
            // 
            // realmTextBox
            // 
            resources.ApplyResources(this.realmTextBox, "realmTextBox");
            this.realmTextBox.Name = "realmTextBox";
            this.helpProvider.SetShowHelp(this.realmTextBox, ((bool)(resources.GetObject("realmTextBox.ShowHelp"))));
            this.realmTextBox.TextChanged += new System.EventHandler(this.OnTextBoxChanged);
            // 
            // serviceNameTextBox
            // 
            resources.ApplyResources(this.serviceNameTextBox, "serviceNameTextBox");
            this.serviceNameTextBox.Name = "serviceNameTextBox";
            this.helpProvider.SetShowHelp(this.serviceNameTextBox, ((bool)(resources.GetObject("serviceNameTextBox.ShowHelp"))));
            this.serviceNameTextBox.TextChanged += new System.EventHandler(this.OnTextBoxChanged);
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
            this.hostFQDNTextBox.TextChanged += new System.EventHandler(this.OnTextBoxChanged);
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
            // asynchronousTaskStatusIndicator
            // 
            resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
            this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
            this.asynchronousTaskStatusIndicator.ErrorDetails = null;
            this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
            this.helpProvider.SetShowHelp(this.asynchronousTaskStatusIndicator, ((bool)(resources.GetObject("asynchronousTaskStatusIndicator.ShowHelp"))));
            // 
            // usernameTextBox
            // 
            resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
            this.usernameTextBox.Name = "usernameTextBox";
            this.helpProvider.SetShowHelp(this.usernameTextBox, ((bool)(resources.GetObject("usernameTextBox.ShowHelp"))));
            this.usernameTextBox.TextChanged += new System.EventHandler(this.OnTextBoxChanged);
            // 
            // usernamelabel
            // 
            resources.ApplyResources(this.usernamelabel, "usernamelabel");
            this.usernamelabel.Name = "usernamelabel";
            this.helpProvider.SetShowHelp(this.usernamelabel, ((bool)(resources.GetObject("usernamelabel.ShowHelp"))));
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
            this.generalTabPage.Controls.Add(this.selfSignedcheckBox);
            this.generalTabPage.Controls.Add(this.SslCheckBox);
            this.generalTabPage.Controls.Add(this.allowNameMismatchCheckBox);
            this.generalTabPage.Controls.Add(this.serverNameLabel);
            this.generalTabPage.Controls.Add(this.authenticationLabel);
            this.generalTabPage.Controls.Add(this.realmTextBox);
            this.generalTabPage.Controls.Add(this.serverNameComboBox);
            this.generalTabPage.Controls.Add(this.serviceNameTextBox);
            this.generalTabPage.Controls.Add(this.connectButton);
            this.generalTabPage.Controls.Add(this.serviceNameLabel);
            this.generalTabPage.Controls.Add(this.databasesComboBox);
            this.generalTabPage.Controls.Add(this.hostFQDNTextBox);
            this.generalTabPage.Controls.Add(this.databaseLabel);
            this.generalTabPage.Controls.Add(this.hostFQDNLabel);
            this.generalTabPage.Controls.Add(this.asynchronousTaskStatusIndicator);
            this.generalTabPage.Controls.Add(this.realmLabel);
            this.generalTabPage.Controls.Add(this.mechanismComboBox);
            this.generalTabPage.Controls.Add(this.passwordTextBox);
            this.generalTabPage.Controls.Add(this.usernamelabel);
            this.generalTabPage.Controls.Add(this.passwordLabel);
            this.generalTabPage.Controls.Add(this.usernameTextBox);
            resources.ApplyResources(this.generalTabPage, "generalTabPage");
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.UseVisualStyleBackColor = true;
            // 
            // selfSignedcheckBox
            // 
            resources.ApplyResources(this.selfSignedcheckBox, "selfSignedcheckBox");
            this.selfSignedcheckBox.Name = "selfSignedcheckBox";
            this.helpProvider.SetShowHelp(this.selfSignedcheckBox, ((bool)(resources.GetObject("selfSignedcheckBox.ShowHelp"))));
            this.selfSignedcheckBox.UseVisualStyleBackColor = true;
            this.selfSignedcheckBox.CheckedChanged += new System.EventHandler(this.SelfSignedcheckBox_CheckedChanged);
            // 
            // SslCheckBox
            // 
            resources.ApplyResources(this.SslCheckBox, "SslCheckBox");
            this.SslCheckBox.Name = "SslCheckBox";
            this.helpProvider.SetShowHelp(this.SslCheckBox, ((bool)(resources.GetObject("SslCheckBox.ShowHelp"))));
            this.SslCheckBox.UseVisualStyleBackColor = true;
            this.SslCheckBox.CheckedChanged += new System.EventHandler(this.SslCheckBox_CheckedChanged);
            // 
            // allowNameMismatchCheckBox
            // 
            resources.ApplyResources(this.allowNameMismatchCheckBox, "allowNameMismatchCheckBox");
            this.allowNameMismatchCheckBox.Name = "allowNameMismatchCheckBox";
            this.helpProvider.SetShowHelp(this.allowNameMismatchCheckBox, ((bool)(resources.GetObject("allowNameMismatchCheckBox.ShowHelp"))));
            this.allowNameMismatchCheckBox.UseVisualStyleBackColor = true;
            this.allowNameMismatchCheckBox.CheckedChanged += new System.EventHandler(this.AllowNameMismatchCheckBox_CheckedChanged);
            // 
            // advancedTabPage
            // 
            this.advancedTabPage.Controls.Add(this.commandTimeoutTextBox);
            this.advancedTabPage.Controls.Add(this.commandTimeoutLabel);
            this.advancedTabPage.Controls.Add(this.connectionTimeoutTextBox);
            this.advancedTabPage.Controls.Add(this.connectionTimeoutLabel);
            this.advancedTabPage.Controls.Add(this.transportLabel);
            this.advancedTabPage.Controls.Add(this.transportComboBox);
            this.advancedTabPage.Controls.Add(this.httpPathLabel);
            this.advancedTabPage.Controls.Add(this.httpPathtextBox);
            this.advancedTabPage.Controls.Add(this.catalogLabel);
            this.advancedTabPage.Controls.Add(this.catalogTextBox);
            resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
            this.advancedTabPage.Name = "advancedTabPage";
            this.advancedTabPage.UseVisualStyleBackColor = true;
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
            // connectionTimeoutTextBox
            // 
            resources.ApplyResources(this.connectionTimeoutTextBox, "connectionTimeoutTextBox");
            this.connectionTimeoutTextBox.Name = "connectionTimeoutTextBox";
            this.helpProvider.SetShowHelp(this.connectionTimeoutTextBox, ((bool)(resources.GetObject("connectionTimeoutTextBox.ShowHelp"))));
            // 
            // connectionTimeoutLabel
            // 
            resources.ApplyResources(this.connectionTimeoutLabel, "connectionTimeoutLabel");
            this.connectionTimeoutLabel.Name = "connectionTimeoutLabel";
            this.helpProvider.SetShowHelp(this.connectionTimeoutLabel, ((bool)(resources.GetObject("connectionTimeoutLabel.ShowHelp"))));
            // 
            // catalogTextBox
            // 
            resources.ApplyResources(this.catalogTextBox, "catalogTextBox");
            this.catalogTextBox.Name = "catalogTextBox";
            this.helpProvider.SetShowHelp(this.catalogTextBox, ((bool)(resources.GetObject("catalogTextBox.ShowHelp"))));
            // 
            // catalogLabel
            // 
            resources.ApplyResources(this.catalogLabel, "catalogLabel");
            this.catalogLabel.Name = "catalogLabel";
            this.helpProvider.SetShowHelp(this.catalogLabel, ((bool)(resources.GetObject("catalogLabel.ShowHelp"))));
            // 
            // transportLabel
            // 
            resources.ApplyResources(this.transportLabel, "transportLabel");
            this.transportLabel.Name = "transportLabel";
            this.helpProvider.SetShowHelp(this.transportLabel, ((bool)(resources.GetObject("transportLabel.ShowHelp"))));
            // 
            // transportComboBox
            // 
            this.transportComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.transportComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.transportComboBox, "transportComboBox");
            this.transportComboBox.Name = "transportComboBox";
            this.helpProvider.SetShowHelp(this.transportComboBox, ((bool)(resources.GetObject("transportComboBox.ShowHelp"))));
            this.transportComboBox.SelectedIndexChanged += new System.EventHandler(this.OnTransportComboBoxSelectedIndexChanged);
            // 
            // httpPathLabel
            // 
            resources.ApplyResources(this.httpPathLabel, "httpPathLabel");
            this.httpPathLabel.Name = "httpPathLabel";
            this.helpProvider.SetShowHelp(this.httpPathLabel, ((bool)(resources.GetObject("httpPathLabel.ShowHelp"))));
            // 
            // httpPathtextBox
            // 
            resources.ApplyResources(this.httpPathtextBox, "httpPathtextBox");
            this.httpPathtextBox.Name = "httpPathtextBox";
            this.helpProvider.SetShowHelp(this.httpPathtextBox, ((bool)(resources.GetObject("httpPathtextBox.ShowHelp"))));
            // 
            // validateErrorProvider
            // 
            this.validateErrorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.validateErrorProvider.ContainerControl = this;
            // 
            // SparkSqlConnectionDialog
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
            this.Name = "SparkSqlConnectionDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.SparkSqlConnectionDialogLoad);
            this.tabControl.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            this.generalTabPage.PerformLayout();
            this.advancedTabPage.ResumeLayout(false);
            this.advancedTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.validateErrorProvider)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Label serverNameLabel;
        private System.Windows.Forms.ComboBox serverNameComboBox;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.ComboBox databasesComboBox;
        private System.Windows.Forms.Label databaseLabel;
        private System.Windows.Forms.Button helpButton;
        private DxpHelpProvider helpProvider;
        private AsynchronousTaskManager asyncTaskManager;
        private AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
        private System.Windows.Forms.TextBox usernameTextBox;
        private System.Windows.Forms.Label usernamelabel;
        private System.Windows.Forms.ComboBox mechanismComboBox;
        private System.Windows.Forms.Label authenticationLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox realmTextBox;
        private System.Windows.Forms.TextBox serviceNameTextBox;
        private System.Windows.Forms.Label serviceNameLabel;
        private System.Windows.Forms.TextBox hostFQDNTextBox;
        private System.Windows.Forms.Label hostFQDNLabel;
        private System.Windows.Forms.Label realmLabel;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage generalTabPage;
        private System.Windows.Forms.TabPage advancedTabPage;
        private System.Windows.Forms.Label httpPathLabel;
        private System.Windows.Forms.TextBox httpPathtextBox;
        private System.Windows.Forms.Label transportLabel;
        private System.Windows.Forms.ComboBox transportComboBox;
        private System.Windows.Forms.CheckBox selfSignedcheckBox;
        private System.Windows.Forms.CheckBox SslCheckBox;
        private System.Windows.Forms.CheckBox allowNameMismatchCheckBox;
        private System.Windows.Forms.TextBox commandTimeoutTextBox;
        private System.Windows.Forms.Label commandTimeoutLabel;
        private System.Windows.Forms.TextBox connectionTimeoutTextBox;
        private System.Windows.Forms.Label connectionTimeoutLabel;
        private System.Windows.Forms.ErrorProvider validateErrorProvider;
        private System.Windows.Forms.TextBox catalogTextBox;
        private System.Windows.Forms.Label catalogLabel;
    }
}
