using System;

using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
    /// <summary>
    /// Used to specify properties for a tile map layer source.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal partial class TmsLayerPreferenceDialog : Form
    {
        /// <summary>
        /// Null only when the parameterless constructor was used; OkButtonClick then writes
        /// nothing.
        /// </summary>
        private readonly TmsLayerPreference layer;
        private readonly IEnumerable<string> takenTitles;

        /// <summary>
        /// Creates a dialog box for specifying a TMS layer properties.
        /// </summary>
        public TmsLayerPreferenceDialog(TmsLayerPreference layer, IEnumerable<string> takenTitles)
            : this()
        {
            Robustness.ValidateArgumentNotNull("layer", layer);

            this.layer = layer;
            this.takenTitles = takenTitles;

            titleTextBox.Text = this.layer.Title;
            urlTextBox.Text = this.layer.UrlTemplate;
            copyrightTextBox.Text = this.layer.CopyrightText;
            copyrightLinkTextBox.Text = this.layer.CopyrightLink;

            UpdateButtons();
        }

        public TmsLayerPreferenceDialog()
        {
            InitializeComponent();
        }

        private void UpdateButtons()
        {
            // Blank means empty after trimming, so a title of three spaces still disables OK.
            okButton.Enabled = titleTextBox.Text.Trim().Length > 0 && urlTextBox.Text.Trim().Length > 0;
        }

        /// <summary>
        /// The OK button's DialogResult closes the form after this handler runs, so the layer
        /// already holds the new values when ShowDialog returns.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            if (layer == null)
            {
                return;
            }
            else
            {
                layer.Title = GenerateUniqueTitle(titleTextBox.Text);
                layer.UrlTemplate = urlTextBox.Text;
                layer.CopyrightText = copyrightTextBox.Text;
                layer.CopyrightLink = copyrightLinkTextBox.Text;
            }
        }

        private string GenerateUniqueTitle(string suggestedTitle) => NameString.CreateUniqueName(suggestedTitle, takenTitles);

        private void HelpButtonClick(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void TitleTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void UrlTextBoxTextChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }
    }
}
