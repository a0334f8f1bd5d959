/*
 * Edits the URL of a page's collaboration panel. Configure finds the panel on the active page and
 * shows the dialog. It writes the parsed Url back only when OK is chosen. The constructor fills
 * the text box from the panel and either lists the whitelist patterns from preferences or hides
 * that area.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Collaboration;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    [DoNotUseOutsideAssembly]
    internal partial class EditWebPagePanelDialog : Form
    {
        private readonly CollaborationPanel panel;

        /// <summary>
        /// The chained private constructor builds the controls first, so they exist before they are
        /// filled; the panel's Context must supply IImmutablePreferences.
        /// </summary>
        public EditWebPagePanelDialog(CollaborationPanel panel) : this()
        {
            this.panel = panel;
            var url = panel.Url;
            if (url != null)
            {
                configurationTextBox.Text = url.ToString();
            }

            var preferences = panel.Context.GetService<IImmutablePreferences>();
            if (preferences.UseWhitelistForSecuritySensitiveUris)
            {
                // One whitelist entry can hold several patterns; each pattern becomes its own
                // line.
                allowedBaseUrlTextbox.Lines = preferences.WhitelistForSecuritySensitiveUris.SelectMany(pattern => pattern.Patterns).ToArray();
            }
            else
            {
                // Stretches the URL box over the hidden list. With the URL box bottom at 100 and
                // the list bottom at 220, the height grows by 120.
                configurationTextBox.Height += allowedBaseUrlTextbox.Bottom - configurationTextBox.Bottom;
                allowedBaseUrlsLabel.Hide();
                allowedBaseUrlTextbox.Hide();
            }
        }

        private EditWebPagePanelDialog()
        {
            this.InitializeComponent();
        }

        public Uri Url
        {
            get
            {
                // Empty text yields null, which Configure writes to the panel and so clears its
                // URL. Other text must parse as an absolute URI, or the Uri constructor throws
                // UriFormatException.
                if (string.IsNullOrEmpty(configurationTextBox.Text))
                {
                    return null;
                }

                return new Uri(configurationTextBox.Text, UriKind.Absolute);
            }
        }

        /// <summary>
        /// Returns false only when there is no page or it holds no CollaborationPanel. A cancelled
        /// dialog still returns true and leaves panel.Url as it was.
        /// </summary>
        public static bool Configure(Page activePage)
        {
            if (activePage == null)
            {
                return false;
            }

            CollaborationPanel panel;
            if (!activePage.Panels.TryGetPanel(out panel))
            {
                return false;
            }

            using (EditWebPagePanelDialog dialog = new EditWebPagePanelDialog(panel))
            {
                if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    panel.Url = dialog.Url;
                }
            }

            return true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.UpdateButtons();
        }

        private void ConfigurationTextBoxTextChanged(object sender, EventArgs e)
        {
            this.UpdateButtons();
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.Help.ShowHelp(this, this.helpProvider.HelpNamespace, HelpNavigator.TopicId,
                this.helpProvider.GetHelpKeyword(this));
        }

        private void UpdateButtons()
        {
            // Runs on load and on each text change, so OK stays enabled only while the panel
            // accepts the current text.
            this.okButton.Enabled = panel.IsUriValidAndAllowed(this.configurationTextBox.Text);
        }
    }
}
