/*
 * A modal editor for multi-line description text, with a property picker beside the text box; the
 * selected properties are inserted as expressions at the caret. OK is enabled only while the text
 * holds something other than whitespace. The constructor that takes text registers the form as an
 * application-wide message filter, so Enter in the text box adds a line break instead of
 * triggering the AcceptButton. Dispose removes that filter. Callers read DescriptionText after
 * ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Forms.Data.DataProperties;
using Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport;
using static Elteno.Dxp.Forms.Data.PropertySelector;
using DataProperty = Elteno.Dxp.Data.DataProperties.IDataProperty;

namespace Elteno.Dxp.Forms.Data
{
    internal class DescriptionWithPropertiesDialog : Form,IMessageFilter
    {
        /// <summary>
        /// The Win32 WM_KEYDOWN message id, compared with Message.Msg in the filter.
        /// </summary>
        private const int KeyDownMessage = 0x0100;

        private System.ComponentModel.IContainer components;

        /*****************************/
        /* Properties				 */
        /*****************************/
        public string DescriptionText
        { get { return this.descriptionTextBox.Text; } }

        public DescriptionWithPropertiesDialog()
        {
            this.InitializeComponent();
            // At this point the text is whatever the designer resources loaded. The text
            // constructor reassigns the text, which raises TextChanged and recomputes this.
            this.okButton.Enabled = !String.IsNullOrWhiteSpace(this.descriptionTextBox.Text);
            this.propertySelectorControl.Options.ShowColumnProperties = false;
            this.propertySelectorControl.Options.ShowTableProperties = false;
        }
        /// <summary>
        /// It chains to this(), so the column and table options are already hidden before the rest
        /// runs. text must not be null, because its Length is read.
        /// </summary>
        public DescriptionWithPropertiesDialog(string text, string title, DocumentNode context) : this()
        {
            this.descriptionTextBox.Text = text;
            this.descriptionTextBox.SelectionStart = text.Length; // position cursor after the last character

            this.Text = title;

            this.propertySelectorControl.Options.AllowPropertyEditing = true; // enable shortcut menu in PropertySelector
            this.propertySelectorControl.Options.ShowOnlyUserEditable = false; // hide shortcut menu option + hide properties that can't be edited anyway
            // The same exclusion predicate that TextWithPropertiesDialog uses, so both dialogs
            // filter the property list the same way.
            this.propertySelectorControl.Options.ExcludePredicate = TextWithPropertiesDialog.IsUninterestingProperty;
            // All options are set before Init receives the document context.
            this.propertySelectorControl.Init(context, DataPropertyClass.Column);
            this.propertySelectorControl.Focus();
            // Focus also goes to the inner selector so keyboard input lands in the property list
            // itself.
            this.propertySelectorControl.propertySelector.Focus();

            // Double-clicking a property runs the same insert path as the Insert button.
            this.propertySelectorControl.PropertySelectDoubleClick += InsertPropertyButton_Click;
            this.insertPropertyButton.Enabled = this.propertySelectorControl.SelectedProperty != null;

            // Every call here must be matched by RemoveMessageFilter in Dispose. Otherwise
            // Application keeps referencing the form and keeps calling the filter after it closes.
            System.Windows.Forms.Application.AddMessageFilter(this);
        }

        // this is necessary to ensure the return key produces new lines in the text input 
        // rather than click the Ok buton
        bool IMessageFilter.PreFilterMessage(ref Message m)
        {
            // While registered, the filter sees every message on the thread's loop. So it acts
            // only on a live handle and only while the text box has focus.
            if (this.IsHandleCreated && !this.IsDisposed && m.Msg == KeyDownMessage && descriptionTextBox.Focused)
            {
                // The low 16 bits of WParam hold the virtual-key code of the pressed key.
                int keyInt = (int)m.WParam & 0xFFFF;
                if (keyInt == (int)Keys.Enter)
                { // ignore CTRL and SHIFT
                    // Inserts at the caret, replacing any selection. Returning true swallows
                    // the key so OK is not clicked.
                    descriptionTextBox.Paste("\r\n");
                    return true;
                }
            }
            // Returning false lets every other message go through normal dispatch.
            return false;
        }


        /// <summary>
        /// Each selected property becomes one expression, and they are joined with ", ". For
        /// example, two selections produce "exprA, exprB". With no selection nothing is inserted.
        /// </summary>
        private void InsertPropertyButton_Click(object sender, EventArgs e)
        {
            List<string> propertiesText = new List<string>();
            foreach (PropertyDisplayItem item in this.propertySelectorControl.propertySelector.SelectedProperties)
            {
                // The property, its class, two empty strings and a format string are passed, and
                // the resulting expression text is used as is.
                string property = Preprocessor.CreateExpression(item.DataProperty, item.DataPropertyClass, string.Empty, string.Empty,
                                                 "$map(\"{0}\", \",\")");
                propertiesText.Add(property);
            }

            if (propertiesText.Count > 0)
            {
                this.InsertText(string.Join(", ", propertiesText.ToArray()));
            }
        }

        private void InsertText(String text)
        {
            // Paste replaces any selection and leaves the caret just after the pasted text.
            this.descriptionTextBox.Paste(text); // this will insert text at the current caret position
            // The caret position is saved before focusing and restored after DeselectAll. This
            // keeps the caret after the inserted text whatever selection change focusing causes.
            int newPos = this.descriptionTextBox.SelectionStart;

            this.descriptionTextBox.Focus();
            this.descriptionTextBox.DeselectAll();
            this.descriptionTextBox.SelectionStart = newPos;
        }


        private void PropertySelectorControl_SelectionChanged(object sender, EventArgs e)
        {
            // Re-evaluated on every selection change of the picker.
            this.insertPropertyButton.Enabled = this.propertySelectorControl.SelectedProperty != null;
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            // Opens help with the namespace, navigator and keyword that the help provider holds
            // for this form.
            Help.ShowHelp(this, this.dxpHelpProvider1.HelpNamespace, this.dxpHelpProvider1.GetHelpNavigator(this), this.dxpHelpProvider1.GetHelpKeyword(this));
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // The designer also sets DialogResult on the button. Setting it here plus Close ends
            // the modal loop either way.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void TitleTextBox_TextChanged(object sender, EventArgs e)
        {
            // Wired to descriptionTextBox.TextChanged. For example, "   " disables OK and "a"
            // enables it.
            this.okButton.Enabled = !String.IsNullOrWhiteSpace(this.descriptionTextBox.Text);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The filter is removed only on explicit disposal, matching the registration in
                // the constructor.
                System.Windows.Forms.Application.RemoveMessageFilter(this);
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DescriptionWithPropertiesDialog));
            this.availablePropertiesLabel = new System.Windows.Forms.Label();
            this.propertySelectorControl = new Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport.PropertySelectorControl();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.helpButton = new System.Windows.Forms.Button();
            this.descriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.titleLabel = new System.Windows.Forms.Label();
            this.insertPropertyButton = new System.Windows.Forms.Button();
            this.dxpHelpProvider1 = new Elteno.Dxp.Forms.DxpHelpProvider();
            this.SuspendLayout();
            // 
            // availablePropertiesLabel
            // 
            resources.ApplyResources(this.availablePropertiesLabel, "availablePropertiesLabel");
            this.availablePropertiesLabel.Name = "availablePropertiesLabel";
            this.dxpHelpProvider1.SetShowHelp(this.availablePropertiesLabel, ((bool)(resources.GetObject("availablePropertiesLabel.ShowHelp"))));
            // 
            // propertySelectorControl
            // 
            resources.ApplyResources(this.propertySelectorControl, "propertySelectorControl");
            this.dxpHelpProvider1.SetHelpKeyword(this.propertySelectorControl, resources.GetString("propertySelectorControl.HelpKeyword"));
            this.dxpHelpProvider1.SetHelpNavigator(this.propertySelectorControl, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("propertySelectorControl.HelpNavigator"))));
            this.propertySelectorControl.Name = "propertySelectorControl";
            this.dxpHelpProvider1.SetShowHelp(this.propertySelectorControl, ((bool)(resources.GetObject("propertySelectorControl.ShowHelp"))));
            this.propertySelectorControl.SelectionChanged += new System.EventHandler<System.EventArgs>(this.PropertySelectorControl_SelectionChanged);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.dxpHelpProvider1.SetShowHelp(this.cancelButton, ((bool)(resources.GetObject("cancelButton.ShowHelp"))));
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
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
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.dxpHelpProvider1.SetHelpKeyword(this.helpButton, resources.GetString("helpButton.HelpKeyword"));
            this.dxpHelpProvider1.SetHelpNavigator(this.helpButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("helpButton.HelpNavigator"))));
            this.helpButton.Name = "helpButton";
            this.dxpHelpProvider1.SetShowHelp(this.helpButton, ((bool)(resources.GetObject("helpButton.ShowHelp"))));
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButton_Click);
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.dxpHelpProvider1.SetShowHelp(this.descriptionTextBox, ((bool)(resources.GetObject("descriptionTextBox.ShowHelp"))));
            this.descriptionTextBox.TextChanged += new System.EventHandler(this.TitleTextBox_TextChanged);
            // 
            // titleLabel
            // 
            resources.ApplyResources(this.titleLabel, "titleLabel");
            this.titleLabel.Name = "titleLabel";
            this.dxpHelpProvider1.SetShowHelp(this.titleLabel, ((bool)(resources.GetObject("titleLabel.ShowHelp"))));
            // 
            // insertPropertyButton
            // 
            resources.ApplyResources(this.insertPropertyButton, "insertPropertyButton");
            this.insertPropertyButton.Name = "insertPropertyButton";
            this.dxpHelpProvider1.SetShowHelp(this.insertPropertyButton, ((bool)(resources.GetObject("insertPropertyButton.ShowHelp"))));
            this.insertPropertyButton.UseVisualStyleBackColor = true;
            this.insertPropertyButton.Click += new System.EventHandler(this.InsertPropertyButton_Click);
            // 
            // dxpHelpProvider1
            // 
            resources.ApplyResources(this.dxpHelpProvider1, "dxpHelpProvider1");
            // 
            // DescriptionWithPropertiesDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.insertPropertyButton);
            this.Controls.Add(this.titleLabel);
            this.Controls.Add(this.descriptionTextBox);
            this.Controls.Add(this.helpButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.propertySelectorControl);
            this.Controls.Add(this.availablePropertiesLabel);
            this.dxpHelpProvider1.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.dxpHelpProvider1.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DescriptionWithPropertiesDialog";
            this.dxpHelpProvider1.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label availablePropertiesLabel;
        private Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport.PropertySelectorControl propertySelectorControl;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button helpButton;
        /// <summary>
        /// Declared as TextBox, but InitializeComponent assigns a MultilineTextbox instance to it.
        /// </summary>
        private System.Windows.Forms.TextBox descriptionTextBox;
        private System.Windows.Forms.Label titleLabel;
        private System.Windows.Forms.Button insertPropertyButton;
        private Elteno.Dxp.Forms.DxpHelpProvider dxpHelpProvider1;

        #endregion
    }
}
