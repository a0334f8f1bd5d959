using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.Adapters.Sharepoint.Properties;

namespace Elteno.Dxp.Forms.Data.Adapters.Sharepoint
{
    /// <summary>
    /// Asks for the address of a SharePoint site to add to the connection, or to put in place of a
    /// listed one.
    /// </summary>
    internal sealed class SharepointConnectionSiteDialog : Form
    {
        private readonly Uri[] listedSites;
        private readonly Uri originalSite;
        private readonly TextBox siteUrlTextBox = new TextBox();
        private readonly Label errorLabel = new Label { AutoSize = true, ForeColor = Color.Firebrick };
        private readonly Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
        private readonly Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        /// <summary>
        /// Initializes a new instance of the <see cref="SharepointConnectionSiteDialog"/> class.
        /// </summary>
        /// <param name="listedSites">The sites that the connection lists already.</param>
        /// <param name="isEdit">True when a listed site is edited, false when a site is added.</param>
        /// <param name="originalSite">The site that is edited, or null.</param>
        public SharepointConnectionSiteDialog(Uri[] listedSites, bool isEdit, Uri originalSite)
        {
            this.listedSites = listedSites ?? new Uri[0];
            this.originalSite = originalSite;
            this.Text = isEdit ? "Edit SharePoint Site" : "Add SharePoint Site";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(420, 110);

            var siteLabel = new Label { Text = "Site URL:", Location = new Point(12, 15), AutoSize = true };
            this.siteUrlTextBox.SetBounds(80, 12, 328, 20);
            this.siteUrlTextBox.Text = originalSite?.OriginalString ?? string.Empty;
            this.errorLabel.Location = new Point(80, 42);
            this.okButton.SetBounds(252, 75, 75, 23);
            this.cancelButton.SetBounds(333, 75, 75, 23);
            this.okButton.Click += this.OnOkClicked;

            this.Controls.AddRange(new Control[] { siteLabel, this.siteUrlTextBox, this.errorLabel, this.okButton, this.cancelButton });
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
        }

        /// <summary>
        /// Gets the address that the user entered, once the dialog is closed with OK.
        /// </summary>
        public Uri SiteUrl { get; private set; }

        private void OnOkClicked(object sender, EventArgs e)
        {
            string text = this.siteUrlTextBox.Text.Trim();
            if (!Uri.TryCreate(text, UriKind.Absolute, out Uri uri) || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
            {
                this.errorLabel.Text = Resources.SiteUrlInvalid;
                this.DialogResult = DialogResult.None;
                return;
            }

            // The site that is edited may keep its address; any other listed address is refused.
            if (this.listedSites.Any(listed => Uri.Compare(listed, uri, UriComponents.HttpRequestUrl, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
                && (this.originalSite == null || Uri.Compare(this.originalSite, uri, UriComponents.HttpRequestUrl, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0))
            {
                this.errorLabel.Text = Resources.SiteUrlAlreadyListed;
                this.DialogResult = DialogResult.None;
                return;
            }

            this.SiteUrl = uri;
        }
    }
}
