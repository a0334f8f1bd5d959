namespace Elteno.Dxp.Forms.Data.Adapters.LiveApps
{
    partial class LiveAppsConnectionDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Elteno.Dxp.Forms.Data.Adapters.LiveApps.LiveAppsConnectionDialog));
            this.helpButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.asyncTaskManager = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager(this.components);
            this.asynchronousTaskStatusIndicator = new Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator(this.components);
            this.regionsBox = new System.Windows.Forms.ComboBox();
            this.accountsLabel = new System.Windows.Forms.Label();
            this.accountsBox = new System.Windows.Forms.ComboBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.regionLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.usernameLabel = new System.Windows.Forms.Label();
            this.usernameComboBox = new System.Windows.Forms.ComboBox();
            this.helpProvider = new DxpHelpProvider();
            this.SuspendLayout();
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.OnHelp);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OnOk);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            //
            // asynchronousTaskStatusIndicator
            //
            resources.ApplyResources(this.asynchronousTaskStatusIndicator, "asynchronousTaskStatusIndicator");
            this.asynchronousTaskStatusIndicator.AsynchronousTaskManager = this.asyncTaskManager;
            this.asynchronousTaskStatusIndicator.BusyMessage = "Connecting...";
            this.asynchronousTaskStatusIndicator.ErrorDetails = null;
            this.asynchronousTaskStatusIndicator.Name = "asynchronousTaskStatusIndicator";
            // 
            // regionsBox
            // 
            resources.ApplyResources(this.regionsBox, "regionsBox");
            this.regionsBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.regionsBox.FormattingEnabled = true;
            this.regionsBox.Name = "regionsBox";
            this.regionsBox.SelectedIndexChanged += new System.EventHandler(this.OnRegionChanged);
            // 
            // accountsLabel
            // 
            resources.ApplyResources(this.accountsLabel, "accountsLabel");
            this.accountsLabel.Name = "accountsLabel";
            // 
            // accountsBox
            // 
            resources.ApplyResources(this.accountsBox, "accountsBox");
            this.accountsBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.accountsBox.FormattingEnabled = true;
            this.accountsBox.Name = "accountsBox";
            this.accountsBox.SelectedIndexChanged += new System.EventHandler(this.OnAccountChanged);
            // 
            // connectButton
            // 
            resources.ApplyResources(this.connectButton, "connectButton");
            this.connectButton.Name = "connectButton";
            this.connectButton.UseVisualStyleBackColor = true;
            this.connectButton.Click += new System.EventHandler(this.OnConnect);
            // 
            // regionLabel
            // 
            resources.ApplyResources(this.regionLabel, "regionLabel");
            this.regionLabel.Name = "regionLabel";
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.passwordTextBox.TextChanged += new System.EventHandler(this.PasswordTextBoxTextChanged);
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // usernameLabel
            // 
            resources.ApplyResources(this.usernameLabel, "usernameLabel");
            this.usernameLabel.Name = "usernameLabel";
            // 
            // usernameComboBox
            // 
            resources.ApplyResources(this.usernameComboBox, "usernameComboBox");
            this.usernameComboBox.FormattingEnabled = true;
            this.usernameComboBox.Name = "usernameComboBox";
            this.usernameComboBox.TextChanged += new System.EventHandler(this.OnUsernameComboBoxChanged);
            resources.ApplyResources(this.helpProvider, "helpProvider");
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.usernameComboBox);
            this.Controls.Add(this.regionsBox);
            this.Controls.Add(this.accountsLabel);
            this.Controls.Add(this.accountsBox);
            this.Controls.Add(this.connectButton);
            this.Controls.Add(this.regionLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.usernameLabel);
            this.Controls.Add(this.asynchronousTaskStatusIndicator);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LiveAppsConnectionDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskManager asyncTaskManager;
        private Elteno.Dxp.Forms.Data.Access.AsynchronousTaskStatusIndicator asynchronousTaskStatusIndicator;
        private System.Windows.Forms.ComboBox regionsBox;
        private System.Windows.Forms.Label accountsLabel;
        private System.Windows.Forms.ComboBox accountsBox;
        private System.Windows.Forms.Button connectButton;
        private System.Windows.Forms.Label regionLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label usernameLabel;
        private System.Windows.Forms.ComboBox usernameComboBox;
        private DxpHelpProvider helpProvider;
    }
}
