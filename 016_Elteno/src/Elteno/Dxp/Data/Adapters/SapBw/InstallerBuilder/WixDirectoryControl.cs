/*
 * Lets the user pick a directory by typing it or through a folder browser, and reports every text
 * change through ChangedWixDirectory. The value raised is the typed directory only when
 * WixToolset.IsWixToolsetDirectory accepts it, and null otherwise. Subscribers therefore get null
 * for empty input as well as for unusable input.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
    internal class WixDirectoryControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.Button browseButton;
        private System.Windows.Forms.TextBox wixDirTextBox;
        private System.Windows.Forms.FolderBrowserDialog wixDirFolderBrowserDialog;

        public WixDirectoryControl()
        {
            this.InitializeComponent();
        }

        internal event EventHandler<DirectoryInfo> ChangedWixDirectory;

        /// <summary>
        /// A blank or whitespace text reads as null; setting null writes an empty string. Either
        /// way the resulting TextChanged raises ChangedWixDirectory.
        /// </summary>
        internal DirectoryInfo Directory
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.wixDirTextBox.Text))
                {
                    return new DirectoryInfo(this.wixDirTextBox.Text);
                }
                return null;
            }
            set
            {
                this.wixDirTextBox.Text = value == null ? string.Empty : value.FullName;
            }
        }

        private void HandleBrowseButtonClick(object sender, EventArgs e)
        {
            // The dialog opens at the current text, and choosing OK updates the text, which raises
            // the event.
            this.wixDirFolderBrowserDialog.SelectedPath = this.wixDirTextBox.Text;
            if (this.wixDirFolderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.wixDirTextBox.Text = this.wixDirFolderBrowserDialog.SelectedPath;
            }
        }

        private void HandleWixDirTextBoxTextChanged(object sender, EventArgs e)
        {
            DirectoryInfo directory = this.Directory;
            // Null and non-existent directories also fail this check, so only a directory holding
            // both executables is passed on.
            if (!WixToolset.IsWixToolsetDirectory(directory))
            {
                directory = null;
            }
            this.ChangedWixDirectory?.Invoke(this, directory);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WixDirectoryControl));
            this.panel = new System.Windows.Forms.Panel();
            this.browseButton = new System.Windows.Forms.Button();
            this.wixDirTextBox = new System.Windows.Forms.TextBox();
            this.wixDirFolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Controls.Add(this.browseButton);
            this.panel.Controls.Add(this.wixDirTextBox);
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
            // wixDirTextBox
            // 
            resources.ApplyResources(this.wixDirTextBox, "wixDirTextBox");
            this.wixDirTextBox.Name = "wixDirTextBox";
            this.wixDirTextBox.TextChanged += new System.EventHandler(this.HandleWixDirTextBoxTextChanged);
            // 
            // wixDirFolderBrowserDialog
            // 
            resources.ApplyResources(this.wixDirFolderBrowserDialog, "wixDirFolderBrowserDialog");
            this.wixDirFolderBrowserDialog.RootFolder = System.Environment.SpecialFolder.MyComputer;
            this.wixDirFolderBrowserDialog.ShowNewFolderButton = false;
            // 
            // WixDirectoryControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel);
            this.Name = "WixDirectoryControl";
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
