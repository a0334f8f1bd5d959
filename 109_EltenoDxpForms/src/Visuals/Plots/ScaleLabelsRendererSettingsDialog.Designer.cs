namespace Elteno.Dxp.Forms.Visuals.Plots
{
	partial class ScaleLabelsRendererSettingsDialog
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScaleLabelsRendererSettingsDialog));
			this.columnLabel = new System.Windows.Forms.Label();
			this.columnComboBox = new System.Windows.Forms.ComboBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.valueRendererSettingsControl = new Elteno.Dxp.Forms.Visuals.Plots.ValueRendererSettingsControl();
			this.helpProvider = new Elteno.Dxp.Forms.DxpHelpProvider();
			this.SuspendLayout();
			// 
			// columnLabel
			// 
			resources.ApplyResources(this.columnLabel, "columnLabel");
			this.columnLabel.Name = "columnLabel";
			// 
			// columnComboBox
			// 
			this.columnComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.columnComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.columnComboBox, "columnComboBox");
			this.columnComboBox.Name = "columnComboBox";
			this.columnComboBox.SelectedIndexChanged += new System.EventHandler(this.ColumnComboBoxSelectedIndexChanged);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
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
			this.helpProvider.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this. HelpButtonClick);
			// 
			// valueRendererSettingsControl
			// 
			resources.ApplyResources(this.valueRendererSettingsControl, "valueRendererSettingsControl");
			this.valueRendererSettingsControl.Name = "valueRendererSettingsControl";
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// ScaleLabelsRendererSettingsDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.columnComboBox);
			this.Controls.Add(this.valueRendererSettingsControl);
			this.Controls.Add(this.columnLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ScaleLabelsRendererSettingsDialog";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowInTaskbar = false;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ScaleLabelsRendererSettingsDialogFormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Label columnLabel;
		private ValueRendererSettingsControl valueRendererSettingsControl;
		private System.Windows.Forms.ComboBox columnComboBox;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button helpButton;
		private DxpHelpProvider helpProvider;
	}
}
