using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2;

namespace Elteno.Dxp.Forms.Data.Adapters.Salesforce.Salesforce2
{
    /// <summary>
    /// Asks for the user name and password of a Salesforce connection when an analysis that uses
    /// it is opened.
    /// </summary>
    internal sealed class SalesforceCredentialsDialog : Form
    {
        private readonly SalesforceCredentialsPromptModel model;
        private readonly TextBox usernameBox = new TextBox();
        private readonly TextBox passwordBox = new TextBox { UseSystemPasswordChar = true };
        private readonly Button connectButton = new Button { Text = "Connect", DialogResult = DialogResult.OK };
        private readonly Button skipButton = new Button { DialogResult = DialogResult.OK };
        private readonly Button cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        /// <summary>
        /// Initializes a new instance of the <see cref="SalesforceCredentialsDialog"/> class.
        /// </summary>
        /// <param name="model">The model that keeps the credentials.</param>
        public SalesforceCredentialsDialog(SalesforceCredentialsPromptModel model)
        {
            this.model = model;
            this.Text = model.Name;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new Size(360, 130);

            var usernameLabel = new Label { Text = "Username:", Location = new Point(12, 15), AutoSize = true };
            var passwordLabel = new Label { Text = "Password:", Location = new Point(12, 45), AutoSize = true };
            this.usernameBox.SetBounds(100, 12, 248, 20);
            this.passwordBox.SetBounds(100, 42, 248, 20);
            this.connectButton.SetBounds(112, 95, 75, 23);
            this.skipButton.SetBounds(192, 95, 75, 23);
            this.cancelButton.SetBounds(273, 95, 75, 23);
            this.skipButton.Text = model.SkipButtonText;
            this.skipButton.Enabled = model.AllowSkip;
            this.connectButton.Click += this.OnConnectClicked;

            this.Controls.AddRange(new Control[] { usernameLabel, this.usernameBox, passwordLabel, this.passwordBox, this.connectButton, this.skipButton, this.cancelButton });
            this.AcceptButton = this.connectButton;
            this.CancelButton = this.cancelButton;
        }

        private void OnConnectClicked(object sender, EventArgs e)
        {
            // The credentials are tested against the instance (or the sandbox) the adapter uses,
            // and kept only when the test passes.
            var credentials = new AdapterCredentialsValue(this.usernameBox.Text.Trim(), this.passwordBox.Text);
            DataAdapterMethodError error = SalesforceAdapter.TestCredentials(credentials, this.model.UseSandboxUrl);
            if (error != null)
            {
                MessageBox.Show(this, error.GetShortDisplayMessage(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);

                // Keeps the dialog open after a failed attempt.
                this.DialogResult = DialogResult.None;
                return;
            }

            this.model.SetValidCredentials(credentials.Username, credentials.Password);
        }
    }
}
