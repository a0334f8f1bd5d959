using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Visuals;

namespace Elteno.Dxp.Forms.Framework
{
    internal partial class SelectKeyColumnsDialog
    {
        private IContainer components;
        private Button cancelButton;
        private Button okButton;
        private Button helpButton;
        private Label label1;
        private ComboBox columnLimitationCombobox;
        private SelectColumnsControl selectColumnsControl;
        private DxpHelpProvider helpProvider;
        private CheckBox excludeColumnsWithColumnConversionsCheckbox;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectKeyColumnsDialog));
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.helpButton = new Button();
            this.columnLimitationCombobox = new ComboBox();
            this.label1 = new Label();
            this.helpProvider = new DxpHelpProvider();
            this.selectColumnsControl = new SelectColumnsControl();
            this.excludeColumnsWithColumnConversionsCheckbox = new CheckBox();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.DialogResult = DialogResult.OK;
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.Click += this.okButton_Click;
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.Click += this.helpButton_Click;
            // 
            // columnLimitationCombobox
            // 
            resources.ApplyResources(this.columnLimitationCombobox, "columnLimitationCombobox");
            this.columnLimitationCombobox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.columnLimitationCombobox.Name = "columnLimitationCombobox";
            this.columnLimitationCombobox.SelectedIndexChanged += this.columnLimitationCombobox_SelectedIndexChanged;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // selectColumnsControl
            // 
            resources.ApplyResources(this.selectColumnsControl, "selectColumnsControl");
            this.selectColumnsControl.MinimumSize = new Size(350, 280);
            this.selectColumnsControl.Name = "selectColumnsControl";
            this.selectColumnsControl.ShowDateParts = false;
            this.helpProvider.SetShowHelp(this.selectColumnsControl, (bool)resources.GetObject("selectColumnsControl.ShowHelp"));
            this.selectColumnsControl.ShowHierarchies = false;
            this.selectColumnsControl.ShowMoveUpDown = false;
            this.selectColumnsControl.UseFilter = true;
            this.selectColumnsControl.ExpressionsChanged += this.selectColumnsControl_ExpressionsChanged;
            // 
            // excludeColumnsWithColumnConversionsCheckbox
            // 
            resources.ApplyResources(this.excludeColumnsWithColumnConversionsCheckbox, "excludeColumnsWithColumnConversionsCheckbox");
            this.excludeColumnsWithColumnConversionsCheckbox.Name = "excludeColumnsWithColumnConversionsCheckbox";
            this.excludeColumnsWithColumnConversionsCheckbox.UseVisualStyleBackColor = true;
            this.excludeColumnsWithColumnConversionsCheckbox.CheckedChanged += this.excludeColumnsWithColumnConversionsCheckboxCheckedChanged;
            // 
            // SelectKeyColumnsDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.excludeColumnsWithColumnConversionsCheckbox);
            this.Controls.Add(this.columnLimitationCombobox);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.selectColumnsControl);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SelectKeyColumnsDialog";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
