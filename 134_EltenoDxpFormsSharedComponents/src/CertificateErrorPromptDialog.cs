using System;
using System.Drawing;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.SharedComponents
{
	/// <summary>
	/// Asks the user whether a server certificate with errors may be used anyway.
	/// </summary>
	internal sealed class CertificateErrorPromptDialog : Form
	{
		private CertificateErrorPromptDialog(X509Certificate certificate, SslPolicyErrors errors, string caption, Icon icon)
		{
			Text = caption;
			if (icon != null)
			{
				Icon = icon;
			}
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(460, 220);

			var message = new Label
			{
				Dock = DockStyle.Fill,
				Padding = new Padding(10),
				Text = GetMessage(certificate, errors)
			};

			var yesButton = new Button { Text = "&Yes", DialogResult = DialogResult.Yes, Width = 90 };
			var noButton = new Button { Text = "&No", DialogResult = DialogResult.No, Width = 90 };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
			buttons.Controls.Add(noButton);
			buttons.Controls.Add(yesButton);

			Controls.Add(message);
			Controls.Add(buttons);
			// Refusing is the safe answer, so Enter and Escape both leave the certificate untrusted.
			AcceptButton = noButton;
			CancelButton = noButton;
		}

		/// <summary>
		/// Shows the certificate and its errors; true when the user accepts the certificate.
		/// </summary>
		public static bool AskUserIfErrorIsOk(X509Certificate certificate, SslPolicyErrors errors, IWin32Window owner, string caption, Icon icon)
		{
			using (var dialog = new CertificateErrorPromptDialog(certificate, errors, caption, icon))
			{
				return dialog.ShowDialog(owner) == DialogResult.Yes;
			}
		}

		/// <summary>
		/// Names the certificate's subject, issuer and validity, and each error flag raised.
		/// </summary>
		internal static string GetMessage(X509Certificate certificate, SslPolicyErrors errors)
		{
			var text = "There is a problem with the security certificate of the server." + Environment.NewLine + Environment.NewLine;
			if (certificate != null)
			{
				text += "Issued to: " + certificate.Subject + Environment.NewLine;
				text += "Issued by: " + certificate.Issuer + Environment.NewLine;
				text += "Valid: " + certificate.GetEffectiveDateString() + " - " + certificate.GetExpirationDateString() + Environment.NewLine;
			}
			text += Environment.NewLine;
			if ((errors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
			{
				text += "- The server did not send a certificate." + Environment.NewLine;
			}
			if ((errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
			{
				text += "- The certificate name does not match the server name." + Environment.NewLine;
			}
			if ((errors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
			{
				text += "- The certificate is not issued by a trusted authority." + Environment.NewLine;
			}
			text += Environment.NewLine + "Do you want to continue?";
			return text;
		}
	}
}
