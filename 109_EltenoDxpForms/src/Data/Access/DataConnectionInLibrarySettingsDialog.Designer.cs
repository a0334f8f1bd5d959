using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Access
{
    sealed partial class DataConnectionInLibrarySettingsDialog
    {
        /// <summary>
        /// The context menu strip for the add menu.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip addContextMenuStrip;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button saveButton;
        private System.Windows.Forms.Button helpButton;
        private DxpHelpProvider helpProvider;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button saveAsButton;
        private System.Windows.Forms.Label pathLabel;
        private TextBoxNoCaret dataConnectionTextBox;
        private DataConnectionSettingsControl dataConnectionSettingsControl;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataConnectionInLibrarySettingsDialog));
            this.addContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.saveButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.helpProvider = new DxpHelpProvider();
            this.cancelButton = new System.Windows.Forms.Button();
            this.saveAsButton = new System.Windows.Forms.Button();
            this.pathLabel = new System.Windows.Forms.Label();
            this.dataConnectionTextBox = new TextBoxNoCaret();
            this.dataConnectionSettingsControl = new DataConnectionSettingsControl();
            this.SuspendLayout();
            // 
            // addContextMenuStrip
            // 
            resources.ApplyResources(this.addContextMenuStrip, "addContextMenuStrip");
            this.addContextMenuStrip.Name = "addContextMenuStrip";
            // 
            // saveButton
            // 
            resources.ApplyResources(this.saveButton, "saveButton");
            this.saveButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.saveButton.Name = "saveButton";
            this.saveButton.UseVisualStyleBackColor = true;
            this.saveButton.Click += new System.EventHandler(this.SaveButtonClick);
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.helpProvider.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // saveAsButton
            // 
            resources.ApplyResources(this.saveAsButton, "saveAsButton");
            this.saveAsButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.saveAsButton.Name = "saveAsButton";
            this.helpProvider.SetShowHelp(this.saveAsButton, ((bool)(resources.GetObject("saveAsButton.ShowHelp"))));
            this.saveAsButton.UseVisualStyleBackColor = true;
            this.saveAsButton.Click += new System.EventHandler(this.SaveAsButtonClick);
            // 
            // pathLabel
            // 
            resources.ApplyResources(this.pathLabel, "pathLabel");
            this.pathLabel.Name = "pathLabel";
            this.helpProvider.SetShowHelp(this.pathLabel, ((bool)(resources.GetObject("pathLabel.ShowHelp"))));
            // 
            // dataConnectionTextBox
            // 
            resources.ApplyResources(this.dataConnectionTextBox, "dataConnectionTextBox");
            this.dataConnectionTextBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.dataConnectionTextBox.Name = "dataConnectionTextBox";
            this.dataConnectionTextBox.ReadOnly = true;
            this.helpProvider.SetShowHelp(this.dataConnectionTextBox, ((bool)(resources.GetObject("dataConnectionTextBox.ShowHelp"))));
            this.dataConnectionTextBox.TabStop = false;
            // 
            // dataConnectionSettingsControl
            // 
            resources.ApplyResources(this.dataConnectionSettingsControl, "dataConnectionSettingsControl");
            this.dataConnectionSettingsControl.Name = "dataConnectionSettingsControl";
            this.dataConnectionSettingsControl.ReadOnly = false;
            // 
            // DataConnectionInLibrarySettingsDialog
            // 
            this.AcceptButton = this.saveButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.dataConnectionSettingsControl);
            this.Controls.Add(this.pathLabel);
            this.Controls.Add(this.dataConnectionTextBox);
            this.Controls.Add(this.saveAsButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.saveButton);
            this.Controls.Add(this.helpButton);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataConnectionInLibrarySettingsDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
