using Elteno.Dxp.DALDATROTools.Properties;

namespace Elteno.Dxp.DALDATROTools {
    partial class DALDATROToolsPromptDialog {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DALDATROToolsPromptDialog));
            this.okButton = new System.Windows.Forms.Button();
            this.daldatroPathTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.copyPathButton = new System.Windows.Forms.Button();
            this.consoleLaunchButton = new System.Windows.Forms.Button();
            this.rstudioLaunchButton = new System.Windows.Forms.Button();
            this.openDALDATROLangRefButton = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.removePackageButton = new System.Windows.Forms.Button();
            this.loadAvailablePackagesButton = new System.Windows.Forms.Button();
            this.repositoryComboBox = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.availablePackagesSearchBox = new System.Windows.Forms.TextBox();
            this.statusLabel = new System.Windows.Forms.Label();
            this.installPackageButton = new System.Windows.Forms.Button();
            this.availablePackagesListBox = new System.Windows.Forms.ListBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.installedPackagesListBox = new System.Windows.Forms.ListBox();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.helpButton = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButton_Click);
            // 
            // daldatroPathTextBox
            // 
            resources.ApplyResources(this.daldatroPathTextBox, "daldatroPathTextBox");
            this.daldatroPathTextBox.Name = "daldatroPathTextBox";
            this.daldatroPathTextBox.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // copyPathButton
            // 
            resources.ApplyResources(this.copyPathButton, "copyPathButton");
            this.copyPathButton.Name = "copyPathButton";
            this.copyPathButton.UseVisualStyleBackColor = true;
            this.copyPathButton.Click += new System.EventHandler(this.copyPathButton_Click);
            // 
            // consoleLaunchButton
            // 
            resources.ApplyResources(this.consoleLaunchButton, "consoleLaunchButton");
            this.consoleLaunchButton.Name = "consoleLaunchButton";
            this.consoleLaunchButton.UseVisualStyleBackColor = true;
            this.consoleLaunchButton.Click += new System.EventHandler(this.consoleLaunchButton_Click);
            // 
            // rstudioLaunchButton
            // 
            resources.ApplyResources(this.rstudioLaunchButton, "rstudioLaunchButton");
            this.rstudioLaunchButton.Name = "rstudioLaunchButton";
            this.rstudioLaunchButton.UseVisualStyleBackColor = true;
            this.rstudioLaunchButton.Click += new System.EventHandler(this.rstudioLaunchButton_Click);
            // 
            // openDALDATROLangRefButton
            // 
            resources.ApplyResources(this.openDALDATROLangRefButton, "openDALDATROLangRefButton");
            this.openDALDATROLangRefButton.Name = "openDALDATROLangRefButton";
            this.openDALDATROLangRefButton.UseVisualStyleBackColor = true;
            this.openDALDATROLangRefButton.Click += new System.EventHandler(this.openDALDATROLangRefButton_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.daldatroPathTextBox);
            this.tabPage1.Controls.Add(this.openDALDATROLangRefButton);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.rstudioLaunchButton);
            this.tabPage1.Controls.Add(this.copyPathButton);
            this.tabPage1.Controls.Add(this.consoleLaunchButton);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.removePackageButton);
            this.tabPage2.Controls.Add(this.loadAvailablePackagesButton);
            this.tabPage2.Controls.Add(this.repositoryComboBox);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.availablePackagesSearchBox);
            this.tabPage2.Controls.Add(this.statusLabel);
            this.tabPage2.Controls.Add(this.installPackageButton);
            this.tabPage2.Controls.Add(this.availablePackagesListBox);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Controls.Add(this.installedPackagesListBox);
            resources.ApplyResources(this.tabPage2, "tabPage2");
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.UseVisualStyleBackColor = true;
            this.tabPage2.Enter += new System.EventHandler(this.tabPage2_Enter);
            // 
            // removePackageButton
            // 
            resources.ApplyResources(this.removePackageButton, "removePackageButton");
            this.removePackageButton.Name = "removePackageButton";
            this.removePackageButton.UseVisualStyleBackColor = true;
            this.removePackageButton.Click += new System.EventHandler(this.removePackageButton_Click);
            // 
            // loadAvailablePackagesButton
            // 
            resources.ApplyResources(this.loadAvailablePackagesButton, "loadAvailablePackagesButton");
            this.loadAvailablePackagesButton.Name = "loadAvailablePackagesButton";
            this.loadAvailablePackagesButton.UseVisualStyleBackColor = true;
            this.loadAvailablePackagesButton.Click += new System.EventHandler(this.loadAvailablePackagesButton_Click);
            // 
            // repositoryComboBox
            // 
            this.repositoryComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.repositoryComboBox, "repositoryComboBox");
            this.repositoryComboBox.Name = "repositoryComboBox";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.label4.Click += new System.EventHandler(this.label4_Click);
            // 
            // availablePackagesSearchBox
            // 
            resources.ApplyResources(this.availablePackagesSearchBox, "availablePackagesSearchBox");
            this.availablePackagesSearchBox.Name = "availablePackagesSearchBox";
            this.availablePackagesSearchBox.TextChanged += new System.EventHandler(this.availablePackagesSearchBox_TextChanged);
            // 
            // statusLabel
            // 
            resources.ApplyResources(this.statusLabel, "statusLabel");
            this.statusLabel.Name = "statusLabel";
            // 
            // installPackageButton
            // 
            resources.ApplyResources(this.installPackageButton, "installPackageButton");
            this.installPackageButton.Name = "installPackageButton";
            this.installPackageButton.UseVisualStyleBackColor = true;
            this.installPackageButton.Click += new System.EventHandler(this.installPackageButton_Click);
            // 
            // availablePackagesListBox
            // 
            this.availablePackagesListBox.DisplayMember = "Value";
            this.availablePackagesListBox.FormattingEnabled = true;
            resources.ApplyResources(this.availablePackagesListBox, "availablePackagesListBox");
            this.availablePackagesListBox.Name = "availablePackagesListBox";
            this.availablePackagesListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.availablePackagesListBox.ValueMember = "Key";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.label3.Click += new System.EventHandler(this.label3_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.label2.Click += new System.EventHandler(this.label2_Click);
            // 
            // installedPackagesListBox
            // 
            this.installedPackagesListBox.DisplayMember = "Value";
            this.installedPackagesListBox.FormattingEnabled = true;
            resources.ApplyResources(this.installedPackagesListBox, "installedPackagesListBox");
            this.installedPackagesListBox.Name = "installedPackagesListBox";
            this.installedPackagesListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.installedPackagesListBox.ValueMember = "Key";
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // DALDATROToolsPromptDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.okButton;
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DALDATROToolsPromptDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DALDATROToolsPromptDialog_FormClosing);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.DALDATROToolsPromptDialog_HelpRequested);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.TextBox daldatroPathTextBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button copyPathButton;
        private System.Windows.Forms.Button consoleLaunchButton;
        private System.Windows.Forms.Button rstudioLaunchButton;
        private System.Windows.Forms.Button openDALDATROLangRefButton;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListBox installedPackagesListBox;
        private System.Windows.Forms.ListBox availablePackagesListBox;
        private System.Windows.Forms.Button installPackageButton;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.TextBox availablePackagesSearchBox;
        private System.Windows.Forms.ComboBox repositoryComboBox;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button loadAvailablePackagesButton;
        private System.Windows.Forms.ToolTip toolTips;
        private System.Windows.Forms.Button removePackageButton;
        private System.Windows.Forms.Button helpButton;
    }
}
