/*
 * Asks for a new color scheme name, prefilled with the current one, and re-checks the trimmed text
 * on every edit. OK is enabled only when that text is non-empty, differs from the original name
 * and is not already in the template collection; otherwise an error icon appears, except for an
 * unchanged name. ColoringName returns the same trimmed text.
 */
using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
    /// <exclude/>
    [DoNotUseOutsideAssembly]
    internal partial class RenameColorSchemeDialog : Form
    {
        private readonly ColoringTemplateCollection coloringTemplateCollection;
        private readonly string originalName;

        public RenameColorSchemeDialog(ColoringTemplateCollection coloringTemplateCollection, string originalName)
            : this()
        {
            this.coloringTemplateCollection = coloringTemplateCollection;
            // Both fields are assigned before the text box is filled, because setting Text can
            // raise TextChanged, and the handler reads them.
            this.originalName = originalName;
            this.nameTextBox.Text = originalName;
        }

        private RenameColorSchemeDialog()
        {
            this.InitializeComponent();
        }

        public string ColoringName
        {
            get { return this.nameTextBox.Text.Trim(); }
        }

        private void NameTextBox_TextChanged(object sender, EventArgs e)
        {
            // The text is validated in trimmed form without rewriting it, so typing is not disturbed.
            string name = nameTextBox.Text.Trim();
            if (String.IsNullOrEmpty(name))
            {
                // A negative padding pulls the error icon 16 pixels back over the text box's right
                // edge.
                this.errorProvider.SetIconPadding(this.nameTextBox, -16);
                this.errorProvider.SetError(this.nameTextBox, Localization.Format(Resources.PromptDialogErrorProviderEmptyValue));
                this.okButton.Enabled = false;
            }
            else
            {
                // The comparison is ordinal and case-sensitive against the untrimmed original:
                // with original "Warm", typing " Warm " counts as unchanged and disables OK
                // without showing an error.
                if (name == this.originalName)
                {
                    this.errorProvider.Clear();
                    this.okButton.Enabled = false;
                }
                else
                {
                    if (this.coloringTemplateCollection.Contains(name))
                    {
                        this.errorProvider.SetIconPadding(this.nameTextBox, -16);
                        this.errorProvider.SetError(this.nameTextBox, Localization.Format(Resources.ColorSchemeAlreadyExist));
                        this.okButton.Enabled = false;
                    }
                    else
                    {
                        this.errorProvider.Clear();
                        this.okButton.Enabled = true;
                    }
                }
            }
        }
    }
}
