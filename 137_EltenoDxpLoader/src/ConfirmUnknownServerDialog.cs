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
	}
}
