using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Internal.WinForms
{
	/// <summary>
	/// Shows an error to the user in a message box, for code that runs before the forms of the
	/// application are loaded (the loader and its start-up checks).
	/// </summary>
	internal static class ErrorDialog
	{
		/// <summary>
		/// Shows the message, followed by the exception's message when one is given, with the
		/// given icon, and waits until the user closes it.
		/// </summary>
		public static void ShowDialog(string caption, string message, Exception ex, MessageBoxIcon icon, IWin32Window owner = null)
		{
			string text = ex == null ? message : message + Environment.NewLine + Environment.NewLine + ex.Message;
			if (owner == null)
				MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
			else
				MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, icon);
		}

		/// <summary>
		/// Shows the message and exception as an error, owned by the given window.
		/// </summary>
		public static void ShowErrorDialog(string caption, string message, Exception ex, IWin32Window parent)
		{
			ShowDialog(caption, message, ex, MessageBoxIcon.Error, parent);
		}
	}
}
