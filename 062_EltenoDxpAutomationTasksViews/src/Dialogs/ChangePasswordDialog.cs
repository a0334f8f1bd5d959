using System;
using System.Windows.Forms;

namespace Elteno.Dxp.Automation.Tasks.Views.Dialogs
{
	/// <summary>
	/// Asks for a new password twice; OK is enabled only while both entries are given and equal.
	/// </summary>
	internal class ChangePasswordDialog : Form
	{
		private readonly TextBox passwordTextBox;
		private readonly TextBox confirmTextBox;
		private readonly Button okButton;

		public ChangePasswordDialog()
		{
			Text = "Change Password";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(320, 130);

			var passwordLabel = new Label { Text = "New password:", Left = 12, Top = 15, Width = 110 };
			passwordTextBox = new TextBox { Left = 125, Top = 12, Width = 180, UseSystemPasswordChar = true, Name = "passwordTextBox" };
			var confirmLabel = new Label { Text = "Confirm password:", Left = 12, Top = 47, Width = 110 };
			confirmTextBox = new TextBox { Left = 125, Top = 44, Width = 180, UseSystemPasswordChar = true, Name = "confirmTextBox" };
			okButton = new Button { Text = "OK", Left = 149, Top = 90, Width = 75, DialogResult = DialogResult.OK, Enabled = false, Name = "okButton" };
			var cancelButton = new Button { Text = "Cancel", Left = 230, Top = 90, Width = 75, DialogResult = DialogResult.Cancel };

			passwordTextBox.TextChanged += PasswordTextChanged;
			confirmTextBox.TextChanged += PasswordTextChanged;
			Controls.AddRange(new Control[] { passwordLabel, passwordTextBox, confirmLabel, confirmTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// The new password.
		/// </summary>
		public string Password => passwordTextBox.Text;

		private void PasswordTextChanged(object sender, EventArgs e)
		{
			okButton.Enabled = passwordTextBox.Text.Length > 0 && string.Equals(passwordTextBox.Text, confirmTextBox.Text, StringComparison.Ordinal);
		}
	}
}
