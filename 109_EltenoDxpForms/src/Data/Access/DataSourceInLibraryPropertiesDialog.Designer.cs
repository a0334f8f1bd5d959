namespace Elteno.Dxp.Forms.Data.Access
{
	partial class DataSourceInLibraryPropertiesDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Elteno.Dxp.Forms.Data.Access.DataSourceInLibraryPropertiesDialog));
			this.addContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.helpButton = new System.Windows.Forms.Button();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.cancelButton = new System.Windows.Forms.Button();
			this.modeToolStrip = new System.Windows.Forms.ToolStrip();
			this.saveAsButton = new System.Windows.Forms.Button();
			this.pathLabel = new System.Windows.Forms.Label();
			this.connectionDataSourceTextBox = new Elteno.Dxp.Forms.Data.Access.TextBoxNoCaret();
			this.saveButton = new System.Windows.Forms.Button();
			this.dataSourceSettingsControl = new Elteno.Dxp.Forms.Data.Access.DataSourceSettingsControl();
			this.SuspendLayout();
			// 
			// addContextMenuStrip
			// 
			this.addContextMenuStrip.Name = "addContextMenuStrip";
			resources.ApplyResources(this.addContextMenuStrip, "addContextMenuStrip");
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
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
			// modeToolStrip
			// 
			this.modeToolStrip.BackColor = System.Drawing.SystemColors.MenuBar;
			this.modeToolStrip.GripMargin = new System.Windows.Forms.Padding(6, 2, 2, 2);
			this.modeToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			resources.ApplyResources(this.modeToolStrip, "modeToolStrip");
			this.modeToolStrip.Name = "modeToolStrip";
			this.helpProvider.SetShowHelp(this.modeToolStrip, ((bool)(resources.GetObject("modeToolStrip.ShowHelp"))));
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
			// connectionDataSourceTextBox
			// 
			resources.ApplyResources(this.connectionDataSourceTextBox, "connectionDataSourceTextBox");
			this.connectionDataSourceTextBox.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.connectionDataSourceTextBox.Name = "connectionDataSourceTextBox";
			this.connectionDataSourceTextBox.ReadOnly = true;
			this.helpProvider.SetShowHelp(this.connectionDataSourceTextBox, ((bool)(resources.GetObject("connectionDataSourceTextBox.ShowHelp"))));
			this.connectionDataSourceTextBox.TabStop = false;
			// 
			// saveButton
			// 
			resources.ApplyResources(this.saveButton, "saveButton");
			this.saveButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.saveButton.Name = "saveButton";
			this.helpProvider.SetShowHelp(this.saveButton, ((bool)(resources.GetObject("saveButton.ShowHelp"))));
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new System.EventHandler(this.SaveButtonClick);
			// 
			// dataSourceSettingsControl
			// 
			resources.ApplyResources(this.dataSourceSettingsControl, "dataSourceSettingsControl");
			this.dataSourceSettingsControl.Name = "dataSourceSettingsControl";
			this.dataSourceSettingsControl.ReadOnly = false;
			// 
			// DataSourceInLibraryPropertiesDialog
			// 
			this.AcceptButton = this.saveButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.dataSourceSettingsControl);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.pathLabel);
			this.Controls.Add(this.connectionDataSourceTextBox);
			this.Controls.Add(this.saveAsButton);
			this.Controls.Add(this.modeToolStrip);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DataSourceInLibraryPropertiesDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private System.Windows.Forms.ContextMenuStrip addContextMenuStrip;
		private System.Windows.Forms.Button helpButton;
		private Elteno.Dxp.Forms.DxpHelpProvider helpProvider;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.ToolStrip modeToolStrip;
		private System.Windows.Forms.Button saveAsButton;
		private System.Windows.Forms.Label pathLabel;
		private Elteno.Dxp.Forms.Data.Access.TextBoxNoCaret connectionDataSourceTextBox;
		private System.Windows.Forms.Button saveButton;
		private Elteno.Dxp.Forms.Data.Access.DataSourceSettingsControl dataSourceSettingsControl;
	}
}
