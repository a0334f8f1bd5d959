/*
 * Shows a modal dialog with a message, a user-name box and a masked password box. Prompt builds
 * the dialog, waits for the user and turns the two fields into a NetworkCredential. Any result
 * other than OK gives null. The dialog is disposed before Prompt returns, so callers get only the
 * credential and never the form.
 */
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Forms.SharedComponents
{
	/// <summary>
	/// Asks for the user name and password of a proxy server that requires authentication.
	/// </summary>
	internal sealed class ProxyAuthenticationPromptDialog : Form
	{
		private readonly TextBox userNameBox;
		private readonly TextBox passwordBox;

		private ProxyAuthenticationPromptDialog(HttpSettings.ProxyPromptInformation promptInfo, string caption, Icon icon)
		{
			Text = caption;
			// When the icon is null the form keeps its default icon.
			if (icon != null)
			{
				Icon = icon;
			}
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(400, 170);

			var message = new Label
			{
				Location = new Point(10, 10),
				Size = new Size(380, 40),
				Text = "The proxy server " + promptInfo?.ProxyUri + " requires a user name and password."
					+ (string.IsNullOrEmpty(promptInfo?.Realm) ? string.Empty : " Realm: " + promptInfo.Realm)
			};
			var userNameLabel = new Label { Text = "User name:", Location = new Point(10, 58), AutoSize = true };
			userNameBox = new TextBox { Location = new Point(110, 55), Width = 280 };
			var passwordLabel = new Label { Text = "Password:", Location = new Point(10, 88), AutoSize = true };
			passwordBox = new TextBox { Location = new Point(110, 85), Width = 280, UseSystemPasswordChar = true };
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(220, 130), Width = 80 };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(310, 130), Width = 80 };

			Controls.AddRange(new Control[] { message, userNameLabel, userNameBox, passwordLabel, passwordBox, okButton, cancelButton });
			// Enter presses OK and Esc presses Cancel, each through the DialogResult set on its
			// button.
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// Returns the entered credentials, or null when the user cancels.
		/// </summary>
		public static ICredentials Prompt(HttpSettings.ProxyPromptInformation promptInfo, IWin32Window owner, string caption, Icon icon)
		{
			using (var dialog = new ProxyAuthenticationPromptDialog(promptInfo, caption, icon))
			{
				// Closing the window from its title bar also gives a result other than OK, so it
				// counts as a cancel.
				if (dialog.ShowDialog(owner) != DialogResult.OK)
				{
					return null;
				}

				// The text is read before the using block disposes the form. Empty fields still
				// produce a credential, with empty strings.
				return new NetworkCredential(dialog.userNameBox.Text, dialog.passwordBox.Text);
			}
		}
	}
}
