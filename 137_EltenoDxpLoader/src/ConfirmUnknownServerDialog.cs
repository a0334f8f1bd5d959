using System;
using System.Windows.Forms;

using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Loader.Properties;

namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// Asks the user whether to connect to a server that a command line or link names and that is
	/// neither saved nor trusted. Closes with <see cref="DialogResult.Yes"/> or
	/// <see cref="DialogResult.No"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ConfirmUnknownServerDialog : Form
	{
		public ConfirmUnknownServerDialog(Uri server)
		{
			Text = Resources.LoginText;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new System.Drawing.Size(400, 110);

			Label question = new Label
			{
				Text = Localization.Format(Resources.LoginHeaderDoYouWantToConnectToServer, server),
				Left = 12, Top = 12, Width = 376, Height = 50
			};
			StandardButton yesButton = new StandardButton { Text = "&Yes", DialogResult = DialogResult.Yes, Left = 220, Top = 72, Width = 80 };
			StandardButton noButton = new StandardButton { Text = "&No", DialogResult = DialogResult.No, Left = 308, Top = 72, Width = 80 };
			foreach (StandardButton button in new[] { yesButton, noButton })
			{
				// A standard button's state colours come from its form; these are the ones the
				// login forms' designers give their buttons.
				button.EnabledLineColor = button.HoverLineColor = System.Drawing.Color.FromArgb(193, 193, 193);
				button.DisabledLineColor = button.DisabledTextColor = System.Drawing.Color.FromArgb(201, 201, 206);
				button.PressedLineColor = System.Drawing.Color.FromArgb(51, 51, 255);
				button.EnabledFillColor = button.DisabledFillColor = button.HoverFillColor = button.PressedFillColor = System.Drawing.Color.Transparent;
				button.EnabledTextColor = button.PressedTextColor = System.Drawing.Color.Black;
				button.HoverTextColor = System.Drawing.Color.FromArgb(114, 137, 249);
			}
			Controls.Add(question);
			Controls.Add(yesButton);
			Controls.Add(noButton);
			AcceptButton = yesButton;
			CancelButton = noButton;
		}

		/// <summary>
		/// Shows the dialog modally. Under Mono it shows on the thread of its owner (the loader's
		/// splash, which runs its own message loop), as the login dialog does: Mono's ShowDialog
		/// disables and re-enables every open form from the calling thread, so the splash's labels
		/// were invalidated from the loader's thread while the splash's thread painted them; such a
		/// paint can fail, and Mono answers a failed message with closing every form, the splash too.
		/// </summary>
		public new DialogResult ShowDialog(IWin32Window owner)
		{
			Control control = owner as Control;
			if (control != null && control.InvokeRequired && Type.GetType("Mono.Runtime") != null)
				return (DialogResult)control.Invoke((Func<DialogResult>)(() => base.ShowDialog(owner)));
			return base.ShowDialog(owner);
		}
	}
}
