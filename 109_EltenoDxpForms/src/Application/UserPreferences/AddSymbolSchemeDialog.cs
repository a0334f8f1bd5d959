/*
 * Dialog that asks for a scheme name. It is used either to add a scheme or, through the string
 * constructor, to rename one, with the current name prefilled and the rename title shown. OK is
 * enabled only while the trimmed text is non-empty, and callers read the trimmed result through
 * ListName.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    /// <exclude/>
    [DoNotUseOutsideAssembly()]
    internal class AddSymbolSchemeDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the raw, untrimmed text from the latest change; ListName reads the text box
        /// instead.
        /// </summary>
        private string name;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;

        public AddSymbolSchemeDialog()
        {
            this.InitializeComponent();
            // Sets OK's starting state from whatever text the resources applied, since no
            // TextChanged has been handled yet at this point.
            this.okButton.Enabled = !String.IsNullOrEmpty(this.nameTextBox.Text.Trim());
        }

        /// <summary>
        /// Rename mode: the title is replaced, and assigning the name goes through the text box so
        /// the trimmed value is what ListName later returns.
        /// </summary>
        public AddSymbolSchemeDialog(string name)
            : this()
        {
            this.Text = Resources.RenameSchemeDialogTitle;
            this.nameTextBox.Text = name;
        }

        public string ListName
        {
            // Read from the text box, so the value is available even before any text change.
            get { return this.nameTextBox.Text.Trim(); }
        }

        private void nameTextBox_TextChanged(object sender, EventArgs e)
        {
            this.name = this.nameTextBox.Text;
            // A whitespace-only name such as "  " trims to empty and keeps OK disabled.
            this.okButton.Enabled = !String.IsNullOrEmpty(this.nameTextBox.Text.Trim());
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddSymbolSchemeDialog));
			this.labelName = new System.Windows.Forms.Label();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelName
			// 
			resources.ApplyResources(this.labelName, "labelName");
			this.labelName.Name = "labelName";
			// 
			// nameTextBox
			// 
			resources.ApplyResources(this.nameTextBox, "nameTextBox");
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.TextChanged += new System.EventHandler(this.nameTextBox_TextChanged);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			// 
			// AddSymbolSchemeDialog
			// 
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.cancelButton;
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.labelName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AddSymbolSchemeDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
        }
        #endregion
    }
}
