namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
    partial class OracleEpmHomeDirectoryControl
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OracleEpmHomeDirectoryControl));
            this.panel = new System.Windows.Forms.Panel();
            this.browseButton = new System.Windows.Forms.Button();
            this.directoryTextBox = new System.Windows.Forms.TextBox();
            this.directoryFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Controls.Add(this.browseButton);
            this.panel.Controls.Add(this.directoryTextBox);
            resources.ApplyResources(this.panel, "panel");
            this.panel.Name = "panel";
            // 
            // browseButton
            // 
            resources.ApplyResources(this.browseButton, "browseButton");
            this.browseButton.Name = "browseButton";
            this.browseButton.UseVisualStyleBackColor = true;
            this.browseButton.Click += new System.EventHandler(this.HandleBrowseButtonClick);
            // 
            // directoryTextBox
            // 
            resources.ApplyResources(this.directoryTextBox, "directoryTextBox");
            this.directoryTextBox.Name = "directoryTextBox";
            this.directoryTextBox.TextChanged += new System.EventHandler(this.HandleDirectoryTextBoxTextChanged);
            // 
            // directoryFolderBrowserDialog
            // 
            resources.ApplyResources(this.directoryFolderBrowserDialog, "directoryFolderBrowserDialog");
            this.directoryFolderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            this.directoryFolderBrowserDialog.ShowNewFolderButton = false;
            // 
            // OracleEpmHomeDirectoryControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel);
            this.Name = "OracleEpmHomeDirectoryControl";
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.TextBox directoryTextBox;
        private System.Windows.Forms.FolderBrowserDialog directoryFolderBrowserDialog;
    }
}
