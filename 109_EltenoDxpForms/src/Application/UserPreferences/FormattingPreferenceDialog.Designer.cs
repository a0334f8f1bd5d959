using Elteno.Dxp.Forms.Data.Formatter;
using Elteno.Dxp.Forms.Visuals;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    internal partial class FormattingPreferenceDialog
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panelMiddle;
        private FormattingControl formattingControl1;
        private System.Windows.Forms.Label labelDataType;
        private System.Windows.Forms.ComboBox dataTypeComboBox;
        private System.Windows.Forms.Button buttonEditSymbols;
        private LabelWithDivider labelDefaultFormatting;
        private LabelWithDivider labelEditSymbols;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormattingPreferenceDialog));
            this.panelMiddle = new System.Windows.Forms.Panel();
            this.formattingControl1 = new FormattingControl();
            this.labelDataType = new System.Windows.Forms.Label();
            this.dataTypeComboBox = new System.Windows.Forms.ComboBox();
            this.buttonEditSymbols = new System.Windows.Forms.Button();
            this.labelEditSymbols = new LabelWithDivider();
            this.labelDefaultFormatting = new LabelWithDivider();
            this.panelMiddle.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelMiddle
            // 
            resources.ApplyResources(this.panelMiddle, "panelMiddle");
            this.panelMiddle.Controls.Add(this.formattingControl1);
            this.panelMiddle.Name = "panelMiddle";
            // 
            // formattingControl1
            // 
            resources.ApplyResources(this.formattingControl1, "formattingControl1");
            this.formattingControl1.MinimumSize = new System.Drawing.Size(300, 210);
            this.formattingControl1.Name = "formattingControl1";
            this.formattingControl1.ShowApplyFormattingFromColumn = false;
            // 
            // labelDataType
            // 
            resources.ApplyResources(this.labelDataType, "labelDataType");
            this.labelDataType.Name = "labelDataType";
            // 
            // dataTypeComboBox
            // 
            this.dataTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataTypeComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.dataTypeComboBox, "dataTypeComboBox");
            this.dataTypeComboBox.Name = "dataTypeComboBox";
            this.dataTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.dataTypeComboBox_SelectedIndexChanged);
            this.dataTypeComboBox.Click += new System.EventHandler(this.dataTypeComboBox_Click);
            // 
            // buttonEditSymbols
            // 
            resources.ApplyResources(this.buttonEditSymbols, "buttonEditSymbols");
            this.buttonEditSymbols.Name = "buttonEditSymbols";
            this.buttonEditSymbols.UseVisualStyleBackColor = true;
            this.buttonEditSymbols.Click += new System.EventHandler(this.buttonEditSymbols_Click);
            // 
            // labelEditSymbols
            // 
            resources.ApplyResources(this.labelEditSymbols, "labelEditSymbols");
            this.labelEditSymbols.Name = "labelEditSymbols";
            // 
            // labelDefaultFormatting
            // 
            resources.ApplyResources(this.labelDefaultFormatting, "labelDefaultFormatting");
            this.labelDefaultFormatting.Name = "labelDefaultFormatting";
            // 
            // FormattingPreferenceDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelEditSymbols);
            this.Controls.Add(this.labelDefaultFormatting);
            this.Controls.Add(this.buttonEditSymbols);
            this.Controls.Add(this.dataTypeComboBox);
            this.Controls.Add(this.labelDataType);
            this.Controls.Add(this.panelMiddle);
            this.Name = "FormattingPreferenceDialog";
            this.Validated += new System.EventHandler(this.FormattingPreferenceDialog_Validated);
            this.panelMiddle.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
