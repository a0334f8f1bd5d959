/*
 * Designer half of the export settings dialog. It creates the scope combo box, the option
 * checkboxes, the footer text box and the buttons, and applies their resource layout and
 * per-control help flags.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	partial class ExportSettingsDialog
	{
		private IContainer components;
		private ComboBox scopeComboBox;
		private Label label2;
		private CheckBox visualizationTitleCheckBox;
		private CheckBox descriptionCheckBox;
		private CheckBox filterSettingsCheckBox;
		private CheckBox pageTitleCheckBox;
		private CheckBox nonVisibleContentCheckBox;
		protected internal GroupBox optionsGroupBox;
		protected internal Button okButton;
		protected internal Button cancelButton;
		protected internal Button helpButton;
		protected internal Label label1;
		private DxpHelpProvider dxpHelpProvider1;
		private CheckBox useEntirePageCheckBox;
		private CheckBox pageFooterCheckbox;
		private TextBox pageFooterTextbox;
        private CheckBox annotationsCheckbox;

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// OK and Cancel carry dialog results that Enter and Escape reach through AcceptButton and
		/// CancelButton. Scope changes and footer toggling go to handlers in the code-behind.
		/// </summary>
		private void InitializeComponent()
		{
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportSettingsDialog));
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.helpButton = new System.Windows.Forms.Button();
			this.optionsGroupBox = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.scopeComboBox = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.visualizationTitleCheckBox = new System.Windows.Forms.CheckBox();
			this.descriptionCheckBox = new System.Windows.Forms.CheckBox();
			this.filterSettingsCheckBox = new System.Windows.Forms.CheckBox();
			this.pageTitleCheckBox = new System.Windows.Forms.CheckBox();
			this.nonVisibleContentCheckBox = new System.Windows.Forms.CheckBox();
			this.useEntirePageCheckBox = new System.Windows.Forms.CheckBox();
			this.pageFooterCheckbox = new System.Windows.Forms.CheckBox();
			this.pageFooterTextbox = new System.Windows.Forms.TextBox();
			this.dxpHelpProvider1 = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.annotationsCheckbox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// okButton
			// 
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
            this.dxpHelpProvider1.SetShowHelp(this.okButton, ((bool)(resources.GetObject("okButton.ShowHelp"))));
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
            this.dxpHelpProvider1.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
            this.dxpHelpProvider1.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
			// 
			// optionsGroupBox
			// 
			resources.ApplyResources(this.optionsGroupBox, "optionsGroupBox");
			this.optionsGroupBox.Name = "optionsGroupBox";
            this.dxpHelpProvider1.SetShowHelp(this.optionsGroupBox, ((bool)(resources.GetObject("optionsGroupBox.ShowHelp"))));
			this.optionsGroupBox.TabStop = false;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
            this.dxpHelpProvider1.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
			// 
			// scopeComboBox
			// 
			this.scopeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.scopeComboBox.FormattingEnabled = true;
			resources.ApplyResources(this.scopeComboBox, "scopeComboBox");
			this.scopeComboBox.Name = "scopeComboBox";
            this.dxpHelpProvider1.SetShowHelp(this.scopeComboBox, ((bool)(resources.GetObject("scopeComboBox.ShowHelp"))));
			this.scopeComboBox.SelectedIndexChanged += new System.EventHandler(this.ScopeComboBox_SelectedIndexChanged);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
            this.dxpHelpProvider1.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
			// 
			// visualizationTitleCheckBox
			// 
			resources.ApplyResources(this.visualizationTitleCheckBox, "visualizationTitleCheckBox");
			this.visualizationTitleCheckBox.Name = "visualizationTitleCheckBox";
            this.dxpHelpProvider1.SetShowHelp(this.visualizationTitleCheckBox, ((bool)(resources.GetObject("visualizationTitleCheckBox.ShowHelp"))));
			this.visualizationTitleCheckBox.UseVisualStyleBackColor = true;
			// 
			// descriptionCheckBox
			// 
			resources.ApplyResources(this.descriptionCheckBox, "descriptionCheckBox");
			this.descriptionCheckBox.Name = "descriptionCheckBox";
            this.dxpHelpProvider1.SetShowHelp(this.descriptionCheckBox, ((bool)(resources.GetObject("descriptionCheckBox.ShowHelp"))));
			this.descriptionCheckBox.UseVisualStyleBackColor = true;
			// 
			// filterSettingsCheckBox
			// 
			resources.ApplyResources(this.filterSettingsCheckBox, "filterSettingsCheckBox");
			this.filterSettingsCheckBox.Name = "filterSettingsCheckBox";
            this.dxpHelpProvider1.SetShowHelp(this.filterSettingsCheckBox, ((bool)(resources.GetObject("filterSettingsCheckBox.ShowHelp"))));
			this.filterSettingsCheckBox.UseVisualStyleBackColor = true;
			// 
			// pageTitleCheckBox
			// 
			resources.ApplyResources(this.pageTitleCheckBox, "pageTitleCheckBox");
			this.pageTitleCheckBox.Name = "pageTitleCheckBox";
            this.dxpHelpProvider1.SetShowHelp(this.pageTitleCheckBox, ((bool)(resources.GetObject("pageTitleCheckBox.ShowHelp"))));
			this.pageTitleCheckBox.UseVisualStyleBackColor = true;
			// 
			// nonVisibleContentCheckBox
			// 
			resources.ApplyResources(this.nonVisibleContentCheckBox, "nonVisibleContentCheckBox");
			this.nonVisibleContentCheckBox.Name = "nonVisibleContentCheckBox";
            this.dxpHelpProvider1.SetShowHelp(this.nonVisibleContentCheckBox, ((bool)(resources.GetObject("nonVisibleContentCheckBox.ShowHelp"))));
			this.nonVisibleContentCheckBox.UseVisualStyleBackColor = true;
			// 
			// useEntirePageCheckBox
			// 
			resources.ApplyResources(this.useEntirePageCheckBox, "useEntirePageCheckBox");
			this.useEntirePageCheckBox.Name = "useEntirePageCheckBox";
            this.dxpHelpProvider1.SetShowHelp(this.useEntirePageCheckBox, ((bool)(resources.GetObject("useEntirePageCheckBox.ShowHelp"))));
			this.useEntirePageCheckBox.UseVisualStyleBackColor = true;
			// 
			// pageFooterCheckbox
			// 
			resources.ApplyResources(this.pageFooterCheckbox, "pageFooterCheckbox");
			this.pageFooterCheckbox.Name = "pageFooterCheckbox";
            this.dxpHelpProvider1.SetShowHelp(this.pageFooterCheckbox, ((bool)(resources.GetObject("pageFooterCheckbox.ShowHelp"))));
			this.pageFooterCheckbox.UseVisualStyleBackColor = true;
			this.pageFooterCheckbox.CheckedChanged += new System.EventHandler(this.PageFooterCheckboxCheckedChanged);
			// 
			// pageFooterTextbox
			// 
			resources.ApplyResources(this.pageFooterTextbox, "pageFooterTextbox");
			this.pageFooterTextbox.Name = "pageFooterTextbox";
            this.dxpHelpProvider1.SetShowHelp(this.pageFooterTextbox, ((bool)(resources.GetObject("pageFooterTextbox.ShowHelp"))));
			// 
			// dxpHelpProvider1
			// 
			resources.ApplyResources(this.dxpHelpProvider1, "dxpHelpProvider1");
			// 
			// annotationsCheckbox
			// 
			resources.ApplyResources(this.annotationsCheckbox, "annotationsCheckbox");
			this.annotationsCheckbox.Name = "annotationsCheckbox";
            this.dxpHelpProvider1.SetShowHelp(this.annotationsCheckbox, ((bool)(resources.GetObject("annotationsCheckbox.ShowHelp"))));
			this.annotationsCheckbox.UseVisualStyleBackColor = true;
			this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
            this.Controls.Add(this.annotationsCheckbox);
			this.Controls.Add(this.pageFooterTextbox);
			this.Controls.Add(this.pageFooterCheckbox);
			this.Controls.Add(this.useEntirePageCheckBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.helpButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.optionsGroupBox);
			this.Controls.Add(this.nonVisibleContentCheckBox);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pageTitleCheckBox);
			this.Controls.Add(this.visualizationTitleCheckBox);
			this.Controls.Add(this.scopeComboBox);
			this.Controls.Add(this.descriptionCheckBox);
			this.Controls.Add(this.filterSettingsCheckBox);
			this.Controls.Add(this.label2);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.dxpHelpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.dxpHelpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
            this.Name = "ExportSettingsDialog";
            this.dxpHelpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}        
    }
}
