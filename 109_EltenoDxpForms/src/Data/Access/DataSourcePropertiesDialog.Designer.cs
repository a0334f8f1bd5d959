namespace Elteno.Dxp.Forms.Data.Access
{
	partial class DataSourcePropertiesDialog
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Elteno.Dxp.Forms.Data.Access.DataSourcePropertiesDialog));
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.cancelButton = new System.Windows.Forms.Button();
			this.modeLabel = new System.Windows.Forms.Label();
			this.modeTextBox = new Elteno.Dxp.Forms.Data.Access.TextBoxNoCaret();
			this.modeToolStrip = new System.Windows.Forms.ToolStrip();
			this.saveToLibraryToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.makeLocalToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.replaceToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.dataSourceSettingsControl = new Elteno.Dxp.Forms.Data.Access.DataSourceSettingsControl();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.modeToolStrip.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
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
			resources.ApplyResources(this.modeToolStrip, "modeToolStrip");
			this.modeToolStrip.BackColor = System.Drawing.SystemColors.MenuBar;
			this.modeToolStrip.GripMargin = new System.Windows.Forms.Padding(6, 2, 2, 2);
			this.modeToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.modeToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveToLibraryToolStripButton,
            this.makeLocalToolStripButton,
            this.replaceToolStripButton});
			this.modeToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			this.modeToolStrip.Name = "modeToolStrip";
			this.helpProvider.SetShowHelp(this.modeToolStrip, ((bool)(resources.GetObject("modeToolStrip.ShowHelp"))));
			// 
			// saveToLibraryToolStripButton
			// 
			this.saveToLibraryToolStripButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.SaveAs;
			this.saveToLibraryToolStripButton.Name = "saveToLibraryToolStripButton";
			resources.ApplyResources(this.saveToLibraryToolStripButton, "saveToLibraryToolStripButton");
			this.saveToLibraryToolStripButton.Click += new System.EventHandler(this.SaveToLibraryButtonClick);
			// 
			// makeLocalToolStripButton
			// 
			this.makeLocalToolStripButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.Make_local;
			resources.ApplyResources(this.makeLocalToolStripButton, "makeLocalToolStripButton");
			this.makeLocalToolStripButton.Name = "makeLocalToolStripButton";
			this.makeLocalToolStripButton.Click += new System.EventHandler(this.MakeLocalButtonClick);
			// 
			// replaceToolStripButton
			// 
			this.replaceToolStripButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.Replace;
			resources.ApplyResources(this.replaceToolStripButton, "replaceToolStripButton");
			this.replaceToolStripButton.Name = "replaceToolStripButton";
			this.replaceToolStripButton.Click += new System.EventHandler(this.ReplaceButtonClick);
			// 
			// dataSourceSettingsControl
			// 
			resources.ApplyResources(this.dataSourceSettingsControl, "dataSourceSettingsControl");
			this.dataSourceSettingsControl.Name = "dataSourceSettingsControl";
			this.dataSourceSettingsControl.ReadOnly = false;
			this.helpProvider.SetShowHelp(this.dataSourceSettingsControl, ((bool)(resources.GetObject("dataSourceSettingsControl.ShowHelp"))));
			// 
			// modeLabel
			// 
			resources.ApplyResources(this.modeLabel, "modeLabel");
			this.modeLabel.Name = "modeLabel";
			// 
			// modeTextBox
			// 
			resources.ApplyResources(this.modeTextBox, "modeTextBox");
			this.modeTextBox.Cursor = System.Windows.Forms.Cursors.Arrow;
			this.modeTextBox.Name = "modeTextBox";
			this.modeTextBox.ReadOnly = true;
			this.modeTextBox.TabStop = false;
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// DataSourcePropertiesDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.modeToolStrip);
			this.Controls.Add(this.dataSourceSettingsControl);
			this.Controls.Add(this.modeTextBox);
			this.Controls.Add(this.modeLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DataSourcePropertiesDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.modeToolStrip.ResumeLayout(false);
			this.modeToolStrip.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button helpButton;
		private Elteno.Dxp.Forms.DxpHelpProvider helpProvider;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label modeLabel;
		private Elteno.Dxp.Forms.Data.Access.TextBoxNoCaret modeTextBox;
		private System.Windows.Forms.ToolStrip modeToolStrip;
		private System.Windows.Forms.ToolStripButton saveToLibraryToolStripButton;
		private System.Windows.Forms.ToolStripButton makeLocalToolStripButton;
		private System.Windows.Forms.ToolStripButton replaceToolStripButton;
		private Elteno.Dxp.Forms.Data.Access.DataSourceSettingsControl dataSourceSettingsControl;
		private System.Windows.Forms.ErrorProvider errorProvider;
	}
}
