using System.Drawing;
using System.Windows.Forms;

namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// Asks for the user name and password of a site or proxy that a page requires.
    /// </summary>
    internal sealed class AuthDialog : Form
    {
        private readonly TextBox userNameBox;
        private readonly TextBox passwordBox;

        /// <param name="description">The host, realm and scheme that ask for the credentials.</param>
        public AuthDialog(string description)
        {
            Text = "Authentication required";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(400, 200);

            var descriptionLabel = new Label { Text = description, Location = new Point(10, 10), Size = new Size(380, 70) };
            var userNameLabel = new Label { Text = "User name:", Location = new Point(10, 88), AutoSize = true };
            userNameBox = new TextBox { Location = new Point(110, 85), Width = 280 };
            var passwordLabel = new Label { Text = "Password:", Location = new Point(10, 118), AutoSize = true };
            passwordBox = new TextBox { Location = new Point(110, 115), Width = 280, UseSystemPasswordChar = true };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(220, 160), Width = 80 };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(310, 160), Width = 80 };

            Controls.AddRange(new Control[] { descriptionLabel, userNameLabel, userNameBox, passwordLabel, passwordBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public string Username => userNameBox.Text;

        public string Password => passwordBox.Text;
    }
}
