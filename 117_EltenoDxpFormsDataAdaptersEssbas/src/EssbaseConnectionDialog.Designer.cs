namespace Elteno.Dxp.Forms.Data.Adapters.Essbase
{
    internal partial class EssbaseConnectionDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EssbaseConnectionDialog));
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.applicationLabel = new System.Windows.Forms.Label();
            this.applicationComboBox = new System.Windows.Forms.ComboBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.serverComboBox = new System.Windows.Forms.ComboBox();
            this.serverNameLabel = new System.Windows.Forms.Label();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new DxpHelpProvider();
            this.asynchConnectionTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
            this.asynchConnectionTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
            this.userNameLabel = new System.Windows.Forms.Label();
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.databaseLabel = new System.Windows.Forms.Label();
            this.databaseComboBox = new System.Windows.Forms.ComboBox();
            this.aliasTableLabel = new System.Windows.Forms.Label();
            this.aliasTableComboBox = new System.Windows.Forms.ComboBox();
            this.asynchLoadingTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
            this.asynchLoadAliasTablesTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
            this.showMemberNameAndAliasCheckBox = new System.Windows.Forms.CheckBox();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.advancedTabPage = new System.Windows.Forms.TabPage();
            this.mdxAggregationLabel = new System.Windows.Forms.Label();
            this.formulaBasedAccountsCheckBox = new System.Windows.Forms.CheckBox();
            this.operationTimeoutTextBox = new System.Windows.Forms.TextBox();
            this.operationTimeoutLabel = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.tabControl.SuspendLayout();
            this.generalTabPage.SuspendLayout();
            this.advancedTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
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
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.OnCancel);
            // 
            // applicationLabel
            // 
            resources.ApplyResources(this.applicationLabel, "applicationLabel");
            this.applicationLabel.Name = "applicationLabel";
            this.helpProvider.SetShowHelp(this.applicationLabel, ((bool)(resources.GetObject("applicationLabel.ShowHelp"))));
            // 
            // applicationComboBox
            // 
            resources.ApplyResources(this.applicationComboBox, "applicationComboBox");
            this.applicationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.applicationComboBox.FormattingEnabled = true;
            this.applicationComboBox.Name = "applicationComboBox";
            this.helpProvider.SetShowHelp(this.applicationComboBox, ((bool)(resources.GetObject("applicationComboBox.ShowHelp"))));
            this.applicationComboBox.SelectedIndexChanged += new System.EventHandler(this.OnApplicationChanged);
            // 
            // connectButton
            // 
            resources.ApplyResources(this.connectButton, "connectButton");
            this.connectButton.Name = "connectButton";
            this.helpProvider.SetShowHelp(this.connectButton, ((bool)(resources.GetObject("connectButton.ShowHelp"))));
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.OnConnectClicked);
            // 
            // serverComboBox
            // 
            resources.ApplyResources(this.serverComboBox, "serverComboBox");
            this.serverComboBox.FormattingEnabled = true;
            this.serverComboBox.Name = "serverComboBox";
            this.helpProvider.SetShowHelp(this.serverComboBox, ((bool)(resources.GetObject("serverComboBox.ShowHelp"))));
            this.serverComboBox.TextChanged += new System.EventHandler(this.ServerNameComboBoxTextChanged);
            // 
            // serverNameLabel
            // 
            resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
            this.serverNameLabel.Name = "serverNameLabel";
            this.helpProvider.SetShowHelp(this.serverNameLabel, ((bool)(resources.GetObject("serverNameLabel.ShowHelp"))));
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
            // asynchConnectionTaskStatusIndicator
            // 
            resources.ApplyResources(this.asynchConnectionTaskStatusIndicator, "asynchConnectionTaskStatusIndicator");
            this.asynchConnectionTaskStatusIndicator.AsynchronousTaskManager = this.asynchConnectionTaskManager;
            this.asynchConnectionTaskStatusIndicator.ErrorDetails = null;
            this.asynchConnectionTaskStatusIndicator.Name = "asynchConnectionTaskStatusIndicator";
            this.helpProvider.SetShowHelp(this.asynchConnectionTaskStatusIndicator, ((bool)(resources.GetObject("asynchConnectionTaskStatusIndicator.ShowHelp"))));
            // 
            // userNameLabel
            // 
            resources.ApplyResources(this.userNameLabel, "userNameLabel");
            this.userNameLabel.Name = "userNameLabel";
            // 
            // usernameTextBox
            // 
            resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.TextChanged += new System.EventHandler(this.UsernameTextBoxTextChanged);
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            // 
            // databaseLabel
            // 
            resources.ApplyResources(this.databaseLabel, "databaseLabel");
            this.databaseLabel.Name = "databaseLabel";
            // 
            // databaseComboBox
            // 
            resources.ApplyResources(this.databaseComboBox, "databaseComboBox");
            this.databaseComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.databaseComboBox.FormattingEnabled = true;
            this.databaseComboBox.Name = "databaseComboBox";
            this.databaseComboBox.SelectedIndexChanged += new System.EventHandler(this.OnDatabaseChanged);
            // 
            // aliasTableLabel
            // 
            resources.ApplyResources(this.aliasTableLabel, "aliasTableLabel");
            this.aliasTableLabel.Name = "aliasTableLabel";
            // 
            // aliasTableComboBox
            // 
            resources.ApplyResources(this.aliasTableComboBox, "aliasTableComboBox");
            this.aliasTableComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.aliasTableComboBox.FormattingEnabled = true;
            this.aliasTableComboBox.Name = "aliasTableComboBox";
            this.aliasTableComboBox.SelectedIndexChanged += new System.EventHandler(this.OnAliasTableChanged);
            // 
            // asynchLoadingTaskStatusIndicator
            // 
            resources.ApplyResources(this.asynchLoadingTaskStatusIndicator, "asynchLoadingTaskStatusIndicator");
            this.asynchLoadingTaskStatusIndicator.AsynchronousTaskManager = this.asynchLoadAliasTablesTaskManager;
            this.asynchLoadingTaskStatusIndicator.ErrorDetails = null;
            this.asynchLoadingTaskStatusIndicator.Name = "asynchLoadingTaskStatusIndicator";
            // 
            // showMemberNameAndAliasCheckBox
            // 
            resources.ApplyResources(this.showMemberNameAndAliasCheckBox, "showMemberNameAndAliasCheckBox");
            this.showMemberNameAndAliasCheckBox.Name = "showMemberNameAndAliasCheckBox";
            this.showMemberNameAndAliasCheckBox.UseVisualStyleBackColor = true;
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
            this.generalTabPage.Controls.Add(this.showMemberNameAndAliasCheckBox);
            this.generalTabPage.Controls.Add(this.asynchLoadingTaskStatusIndicator);
            this.generalTabPage.Controls.Add(this.aliasTableComboBox);
            this.generalTabPage.Controls.Add(this.aliasTableLabel);
            this.generalTabPage.Controls.Add(this.databaseComboBox);
            this.generalTabPage.Controls.Add(this.databaseLabel);
            this.generalTabPage.Controls.Add(this.passwordTextBox);
            this.generalTabPage.Controls.Add(this.passwordLabel);
            this.generalTabPage.Controls.Add(this.usernameTextBox);
            this.generalTabPage.Controls.Add(this.userNameLabel);
            this.generalTabPage.Controls.Add(this.asynchConnectionTaskStatusIndicator);
            this.generalTabPage.Controls.Add(this.applicationLabel);
            this.generalTabPage.Controls.Add(this.applicationComboBox);
            this.generalTabPage.Controls.Add(this.connectButton);
            this.generalTabPage.Controls.Add(this.serverComboBox);
            this.generalTabPage.Controls.Add(this.serverNameLabel);
            resources.ApplyResources(this.generalTabPage, "generalTabPage");
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.UseVisualStyleBackColor = true;
            // 
            // advancedTabPage
            // 
            this.advancedTabPage.Controls.Add(this.mdxAggregationLabel);
            this.advancedTabPage.Controls.Add(this.formulaBasedAccountsCheckBox);
            this.advancedTabPage.Controls.Add(this.operationTimeoutTextBox);
            this.advancedTabPage.Controls.Add(this.operationTimeoutLabel);
            resources.ApplyResources(this.advancedTabPage, "advancedTabPage");
            this.advancedTabPage.Name = "advancedTabPage";
            this.advancedTabPage.UseVisualStyleBackColor = true;
            // 
            // mdxAggregationLabel
            // 
            resources.ApplyResources(this.mdxAggregationLabel, "mdxAggregationLabel");
            this.mdxAggregationLabel.Name = "mdxAggregationLabel";
            // 
            // formulaBasedAccountsCheckBox
            // 
            resources.ApplyResources(this.formulaBasedAccountsCheckBox, "formulaBasedAccountsCheckBox");
            this.formulaBasedAccountsCheckBox.Name = "formulaBasedAccountsCheckBox";
            this.formulaBasedAccountsCheckBox.UseVisualStyleBackColor = true;
            // 
            // operationTimeoutTextBox
            // 
            resources.ApplyResources(this.operationTimeoutTextBox, "operationTimeoutTextBox");
            this.operationTimeoutTextBox.Name = "operationTimeoutTextBox";
            this.operationTimeoutTextBox.TextChanged += new System.EventHandler(this.OperationTimeoutTextBoxTextChanged);
            // 
            // operationTimeoutLabel
            // 
            resources.ApplyResources(this.operationTimeoutLabel, "operationTimeoutLabel");
            this.operationTimeoutLabel.Name = "operationTimeoutLabel";
            // 
            // errorProvider
            // 
            this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
            this.errorProvider.ContainerControl = this;
            // 
            // EssbaseConnectionDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EssbaseConnectionDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EssbaseConnectionDialogFormClosing);
            this.Load += new System.EventHandler(this.EssbaseConnectionDialogLoad);
            this.Shown += new System.EventHandler(this.EssbaseConnectionDialogShown);
            this.tabControl.ResumeLayout(false);
            this.generalTabPage.ResumeLayout(false);
            this.generalTabPage.PerformLayout();
            this.advancedTabPage.ResumeLayout(false);
            this.advancedTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label applicationLabel;
        private System.Windows.Forms.ComboBox applicationComboBox;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.ComboBox serverComboBox;
        private System.Windows.Forms.Label serverNameLabel;
        private System.Windows.Forms.Button helpButton;
        private DxpHelpProvider helpProvider;
        private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator asynchConnectionTaskStatusIndicator;
        private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager asynchConnectionTaskManager;
        private System.Windows.Forms.Label userNameLabel;
        private System.Windows.Forms.TextBox usernameTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label databaseLabel;
        private System.Windows.Forms.ComboBox databaseComboBox;
        private System.Windows.Forms.Label aliasTableLabel;
        private System.Windows.Forms.ComboBox aliasTableComboBox;
        private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator asynchLoadingTaskStatusIndicator;
        private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager asynchLoadAliasTablesTaskManager;
        private System.Windows.Forms.CheckBox showMemberNameAndAliasCheckBox;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage generalTabPage;
        private System.Windows.Forms.TabPage advancedTabPage;
        private System.Windows.Forms.TextBox operationTimeoutTextBox;
        private System.Windows.Forms.Label operationTimeoutLabel;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.CheckBox formulaBasedAccountsCheckBox;
        private System.Windows.Forms.Label mdxAggregationLabel;
    }
}
