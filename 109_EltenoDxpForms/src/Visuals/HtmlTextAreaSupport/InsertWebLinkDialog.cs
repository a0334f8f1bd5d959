/*
 * Shows a modal form that collects a link's display text and address, and enables its OK button
 * only while both pass validation. The public constructor chains to the private one, so the
 * designer-built controls exist before it sets the title and prefills the address. Every later
 * text change re-runs UpdateButtons. Callers read DisplayText and Address after the dialog closes;
 * the designer maps OK to Enter and Cancel to Escape.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
    class InsertWebLinkDialog : Form
    {
        private readonly bool isEditing;

        private IContainer components;
        private Button cancelButton;
        private Button okButton;
        private Label label1;
        private TextBox displayTextBox;
        private TextBox addressTextBox;
        private Label label2;

        /// <summary>
        /// Represents an insert/edit Web link dialog.
        /// </summary>
        /// <param name="isEditing"><c>true</c> if the dialog should be configured for editing an existing Web link, <c>false</c> otherwise.</param>
        public InsertWebLinkDialog(bool isEditing)
            : this()
        {
            this.isEditing = isEditing;

            // Only edit mode replaces the title; insert mode keeps the title applied from the
            // form's resources.
            if (IsEditing)
            {
                this.Text = Resources.InsertWebLinkDialogEditTitle;
            }

            this.addressTextBox.Text = System.Uri.UriSchemeHttp + System.Uri.SchemeDelimiter;

            // Computes the initial OK state directly, rather than relying on the text assignment
            // above having raised TextChanged.
            this.UpdateButtons();
        }

        private InsertWebLinkDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets a value indicating whether the dialog is in edit mode.
        /// </summary>
        public bool IsEditing
        {
            get
            {
                return this.isEditing;
            }
        }

        /// <summary>
        /// While the display text box is disabled, UpdateButtons ignores the display text entirely.
        /// </summary>
        public bool DisplayTextEditingEnabled
        {
            get
            {
                return this.displayTextBox.Enabled;
            }
            set
            {
                this.displayTextBox.Enabled = value;
            }
        }

        public string DisplayText
        {
            get
            {
                return this.displayTextBox.Text;
            }
            set
            {
                this.displayTextBox.Text = value;
            }
        }

        public string Address
        {
            get
            {
                return this.addressTextBox.Text;
            }
            set
            {
                this.addressTextBox.Text = value;
            }
        }

        private void DisplayTextBox_TextChanged(object sender, EventArgs e)
        {
            this.UpdateButtons();
        }

        private void AddressTextBox_TextChanged(object sender, EventArgs e)
        {
            this.UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Whitespace-only display text counts as empty: "  " trims to length 0 and keeps OK
            // disabled.
            bool displayTextIsValid = !this.DisplayTextEditingEnabled || this.DisplayText.Trim().Length > 0;

            // An address passes if it is a well-formed absolute URI or, failing that, a valid
            // MelbeNoLink.
            bool addressIsValid = System.Uri.IsWellFormedUriString(this.addressTextBox.Text, UriKind.Absolute);
            if (!addressIsValid)
            {
                addressIsValid = new MelbeNoLink(this.addressTextBox.Text).IsValid;
            }

            this.okButton.Enabled = displayTextIsValid && addressIsValid;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires both text boxes to the handlers that re-validate; OK and Cancel close the dialog
        /// through their DialogResult values.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(InsertWebLinkDialog));
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.label1 = new Label();
            this.displayTextBox = new TextBox();
            this.addressTextBox = new TextBox();
            this.label2 = new Label();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // displayTextBox
            // 
            resources.ApplyResources(this.displayTextBox, "displayTextBox");
            this.displayTextBox.Name = "displayTextBox";
            this.displayTextBox.TextChanged += new EventHandler(this.DisplayTextBox_TextChanged);
            // 
            // addressTextBox
            // 
            resources.ApplyResources(this.addressTextBox, "addressTextBox");
            this.addressTextBox.Name = "addressTextBox";
            this.addressTextBox.TextChanged += new EventHandler(this.AddressTextBox_TextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // InsertWebLinkDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.addressTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.displayTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InsertWebLinkDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
