namespace Elteno.Dxp.Forms.Data.Import.Database
{
  using System;
  using System.ComponentModel;
  using System.Data;
  using System.Data.Common;
  using System.Data.SqlClient;
  using System.Drawing;
  using System.Resources;
  using System.Windows.Forms;

    partial class SqlClientImportDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SqlClientImportDialog));
            this.serverNameLabel = new System.Windows.Forms.Label();
            this.serverComboBox = new System.Windows.Forms.ComboBox();
            this.refreshButton = new System.Windows.Forms.Button();
            this.logOnGroupBox = new System.Windows.Forms.GroupBox();
            this.saveCredentialsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.saveCredentialsNotificationIcon = new System.Windows.Forms.PictureBox();
            this.allowSavingCredentialsCheckBox = new System.Windows.Forms.CheckBox();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.sqlServerAuthenticationRadioButton = new System.Windows.Forms.RadioButton();
            this.windowsAuthenticationRadioButton = new System.Windows.Forms.RadioButton();
            this.connectGroupBox = new System.Windows.Forms.GroupBox();
            this.logicalNameTextBox = new System.Windows.Forms.TextBox();
            this.browseButton = new System.Windows.Forms.Button();
            this.databaseFileTextBox = new System.Windows.Forms.TextBox();
            this.attachRadioButton = new System.Windows.Forms.RadioButton();
            this.databaseComboBox = new System.Windows.Forms.ComboBox();
            this.databaseRadioButton = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.toolTipWithProvider = new Elteno.Dxp.Forms.Components.ToolTipWithProvider(this.components);
            this.logOnGroupBox.SuspendLayout();
            this.saveCredentialsTableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.saveCredentialsNotificationIcon)).BeginInit();
            this.connectGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // serverNameLabel
            // 
            resources.ApplyResources(this.serverNameLabel, "serverNameLabel");
            this.serverNameLabel.Name = "serverNameLabel";
            // 
            // serverComboBox
            // 
            this.serverComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.serverComboBox, "serverComboBox");
            this.serverComboBox.Name = "serverComboBox";
            this.serverComboBox.SelectedIndexChanged += new System.EventHandler(this.serverComboBox_SelectedIndexChanged);
            this.serverComboBox.TextChanged += new System.EventHandler(this.serverComboBox_TextChanged);
            // 
            // refreshButton
            // 
            resources.ApplyResources(this.refreshButton, "refreshButton");
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // logOnGroupBox
            // 
            this.logOnGroupBox.Controls.Add(this.saveCredentialsTableLayoutPanel);
            this.logOnGroupBox.Controls.Add(this.passwordTextBox);
            this.logOnGroupBox.Controls.Add(this.usernameTextBox);
            this.logOnGroupBox.Controls.Add(this.label3);
            this.logOnGroupBox.Controls.Add(this.label1);
            this.logOnGroupBox.Controls.Add(this.sqlServerAuthenticationRadioButton);
            this.logOnGroupBox.Controls.Add(this.windowsAuthenticationRadioButton);
            resources.ApplyResources(this.logOnGroupBox, "logOnGroupBox");
            this.logOnGroupBox.Name = "logOnGroupBox";
            this.logOnGroupBox.TabStop = false;
            // 
            // saveCredentialsTableLayoutPanel
            // 
            resources.ApplyResources(this.saveCredentialsTableLayoutPanel, "saveCredentialsTableLayoutPanel");
            this.saveCredentialsTableLayoutPanel.Controls.Add(this.saveCredentialsNotificationIcon, 0, 0);
            this.saveCredentialsTableLayoutPanel.Controls.Add(this.allowSavingCredentialsCheckBox, 1, 0);
            this.saveCredentialsTableLayoutPanel.Name = "saveCredentialsTableLayoutPanel";
            // 
            // saveCredentialsNotificationIcon
            // 
            resources.ApplyResources(this.saveCredentialsNotificationIcon, "saveCredentialsNotificationIcon");
            this.saveCredentialsNotificationIcon.Cursor = System.Windows.Forms.Cursors.Default;
            this.saveCredentialsNotificationIcon.Name = "saveCredentialsNotificationIcon";
            this.saveCredentialsNotificationIcon.TabStop = false;
            // 
            // allowSavingCredentialsCheckBox
            // 
            resources.ApplyResources(this.allowSavingCredentialsCheckBox, "allowSavingCredentialsCheckBox");
            this.allowSavingCredentialsCheckBox.Name = "allowSavingCredentialsCheckBox";
            this.allowSavingCredentialsCheckBox.UseVisualStyleBackColor = true;
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // usernameTextBox
            // 
            resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
            this.usernameTextBox.Name = "usernameTextBox";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // sqlServerAuthenticationRadioButton
            // 
            resources.ApplyResources(this.sqlServerAuthenticationRadioButton, "sqlServerAuthenticationRadioButton");
            this.sqlServerAuthenticationRadioButton.Name = "sqlServerAuthenticationRadioButton";
            this.sqlServerAuthenticationRadioButton.UseVisualStyleBackColor = true;
            this.sqlServerAuthenticationRadioButton.CheckedChanged += new System.EventHandler(this.sqlServerAuthenticationRadioButton_CheckedChanged);
            // 
            // windowsAuthenticationRadioButton
            // 
            resources.ApplyResources(this.windowsAuthenticationRadioButton, "windowsAuthenticationRadioButton");
            this.windowsAuthenticationRadioButton.Checked = true;
            this.windowsAuthenticationRadioButton.Name = "windowsAuthenticationRadioButton";
            this.windowsAuthenticationRadioButton.TabStop = true;
            this.windowsAuthenticationRadioButton.UseVisualStyleBackColor = true;
            this.windowsAuthenticationRadioButton.CheckedChanged += new System.EventHandler(this.windowsAuthenticationRadioButton_CheckedChanged);
            // 
            // connectGroupBox
            // 
            this.connectGroupBox.Controls.Add(this.logicalNameTextBox);
            this.connectGroupBox.Controls.Add(this.browseButton);
            this.connectGroupBox.Controls.Add(this.databaseFileTextBox);
            this.connectGroupBox.Controls.Add(this.attachRadioButton);
            this.connectGroupBox.Controls.Add(this.databaseComboBox);
            this.connectGroupBox.Controls.Add(this.databaseRadioButton);
            this.connectGroupBox.Controls.Add(this.label4);
            resources.ApplyResources(this.connectGroupBox, "connectGroupBox");
            this.connectGroupBox.Name = "connectGroupBox";
            this.connectGroupBox.TabStop = false;
            // 
            // logicalNameTextBox
            // 
            resources.ApplyResources(this.logicalNameTextBox, "logicalNameTextBox");
            this.logicalNameTextBox.Name = "logicalNameTextBox";
            // 
            // browseButton
            // 
            resources.ApplyResources(this.browseButton, "browseButton");
            this.browseButton.Name = "browseButton";
            this.browseButton.UseVisualStyleBackColor = true;
            // 
            // databaseFileTextBox
            // 
            resources.ApplyResources(this.databaseFileTextBox, "databaseFileTextBox");
            this.databaseFileTextBox.Name = "databaseFileTextBox";
            // 
            // attachRadioButton
            // 
            resources.ApplyResources(this.attachRadioButton, "attachRadioButton");
            this.attachRadioButton.Name = "attachRadioButton";
            this.attachRadioButton.UseVisualStyleBackColor = true;
            // 
            // databaseComboBox
            // 
            this.databaseComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.databaseComboBox, "databaseComboBox");
            this.databaseComboBox.Name = "databaseComboBox";
            this.databaseComboBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.databaseComboBox_MouseClick);
            // 
            // databaseRadioButton
            // 
            resources.ApplyResources(this.databaseRadioButton, "databaseRadioButton");
            this.databaseRadioButton.Checked = true;
            this.databaseRadioButton.Name = "databaseRadioButton";
            this.databaseRadioButton.TabStop = true;
            this.databaseRadioButton.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // toolTipWithProvider.Control
            // 
            this.toolTipWithProvider.Control = null;
            // 
            // SqlClientImportDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.connectGroupBox);
            this.Controls.Add(this.logOnGroupBox);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.serverComboBox);
            this.Controls.Add(this.serverNameLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SqlClientImportDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.logOnGroupBox.ResumeLayout(false);
            this.logOnGroupBox.PerformLayout();
            this.saveCredentialsTableLayoutPanel.ResumeLayout(false);
            this.saveCredentialsTableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.saveCredentialsNotificationIcon)).EndInit();
            this.connectGroupBox.ResumeLayout(false);
            this.connectGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Label serverNameLabel;
        private ComboBox serverComboBox;
        private Button refreshButton;
        private GroupBox logOnGroupBox;
        private TextBox passwordTextBox;
        private TextBox usernameTextBox;
        private Label label3;
        private Label label1;
        private RadioButton sqlServerAuthenticationRadioButton;
        private RadioButton windowsAuthenticationRadioButton;
        private GroupBox connectGroupBox;
        private RadioButton databaseRadioButton;
        private Button cancelButton;
        private Button okButton;
        private Label label4;
        private TextBox logicalNameTextBox;
        private Button browseButton;
        private TextBox databaseFileTextBox;
        private RadioButton attachRadioButton;
        private ComboBox databaseComboBox;
        private Button helpButton;
        private Elteno.Dxp.Forms.DxpHelpProvider helpProvider;
        private CheckBox allowSavingCredentialsCheckBox;
        private PictureBox saveCredentialsNotificationIcon;
        private TableLayoutPanel saveCredentialsTableLayoutPanel;
        private Components.ToolTipWithProvider toolTipWithProvider;
    }
}
