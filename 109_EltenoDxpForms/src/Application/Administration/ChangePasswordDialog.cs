using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// Sets a new password, typed twice: an administrator's for a user of the user directory, or
	/// the signed-in user's own, which asks for the current password too. The password is checked
	/// like in <see cref="NewUserDialog"/>; OK closes the dialog once the server took it. When the
	/// server refuses an administrator's change the dialog closes with Retry, so the caller drops
	/// its selection. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ChangePasswordDialog : TemplateDialog
	{
		private readonly AdministrationHandler handler;
		private readonly User user;
		private readonly TextBox passwordTextBox;
		private readonly TextBox passwordConfirmationTextBox;
		private readonly TextBox currentPasswordTextBox;

		/// <summary>
		/// Changes the password of the signed-in user.
		/// </summary>
		public ChangePasswordDialog()
		{
			Text = Resources.ChangePassword_MenuItemText;
			currentPasswordTextBox = CreatePasswordTextBox(16, Resources.ChangePassword_CurrentPasswordLabel);
			passwordTextBox = CreatePasswordTextBox(44, Resources.ChangePassword_NewPasswordLabel);
			passwordConfirmationTextBox = CreatePasswordTextBox(72, Resources.ChangePassword_ConfirmPasswordLabel);
			Controls.Add(currentPasswordTextBox);
			Controls.Add(passwordTextBox);
			Controls.Add(passwordConfirmationTextBox);
			ClientSize = new Size(ClientSize.Width + 120, ClientSize.Height + 56);
			okButton.Click += OkButtonClick;
		}

		/// <param name="handler">Sends the new password to the user directory.</param>
		/// <param name="user">The user whose password is changed.</param>
		public ChangePasswordDialog(AdministrationHandler handler, User user)
		{
			Robustness.ValidateArgumentNotNull("handler", handler);
			Robustness.ValidateArgumentNotNull("user", user);
			this.handler = handler;
			this.user = user;

			Text = Localization.Format(Resources.AdminChangePasswordTitle, user.UserAndDisplayName);
			passwordTextBox = CreatePasswordTextBox(16, Resources.ChangePassword_NewPasswordLabel);
			passwordConfirmationTextBox = CreatePasswordTextBox(44, Resources.ChangePassword_ConfirmPasswordLabel);
			Controls.Add(passwordTextBox);
			Controls.Add(passwordConfirmationTextBox);
			ClientSize = new Size(ClientSize.Width + 120, ClientSize.Height + 28);
			okButton.Click += OkButtonClick;
		}

		private TextBox CreatePasswordTextBox(int top, string caption)
		{
			Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), Width = 140 });
			return new TextBox
			{
				Location = new Point(158, top),
				Width = ClientSize.Width - 170,
				Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right,
				UseSystemPasswordChar = true
			};
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// Keeps the dialog open while a check fails.
			DialogResult = DialogResult.None;
			errorProvider.Clear();
			string password = passwordTextBox.Text;
			bool valid = true;
			if (password.Length == 0)
			{
				errorProvider.SetError(passwordTextBox, Resources.AdminPasswordNeeded);
				valid = false;
			}
			else if (password.Trim().Length == 0)
			{
				errorProvider.SetError(passwordTextBox, Resources.AdminPasswordOnlyWhitespace);
				valid = false;
			}
			if (password.Length > 50)
			{
				errorProvider.SetError(passwordTextBox, Resources.AdminPasswordTooLong);
				valid = false;
			}
			if (password.Contains(":"))
			{
				errorProvider.SetError(passwordTextBox, Resources.AdminPasswordIllegalChar.Format(":"));
				valid = false;
			}
			if (password != passwordConfirmationTextBox.Text)
			{
				errorProvider.SetError(passwordConfirmationTextBox, Resources.AdminPasswordDontMatch);
				valid = false;
			}
			if (!valid)
			{
				return;
			}

			if (handler == null)
			{
				ChangeOwnPassword(password);
				return;
			}

			try
			{
				Cursor = Cursors.WaitCursor;
				handler.ChangePassword(user, password);
				DialogResult = DialogResult.OK;
			}
			catch (UserDirectoryServiceException ex)
			{
				string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Resources.AdminFailedActionSetPassword, user.UserAndDisplayName);
				MessageBoxUtilities.ShowLocalizedError(this, message, Array.Empty<object>());
				AdministrationHandler.Log.Error(message, ex);
				DialogResult = DialogResult.Retry;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void ChangeOwnPassword(string password)
		{
			try
			{
				Cursor = Cursors.WaitCursor;
				var userDirectory = Servers.GetWebService<UserDirectoryService>(EltenoPrincipal.Current);
				userDirectory.SetPassword(currentPasswordTextBox.Text, password);
				DialogResult = DialogResult.OK;
			}
			catch (UserDirectoryServiceException ex)
			{
				errorProvider.SetError(currentPasswordTextBox, Resources.ChangePassword_FailedToChangePassword);
				AdministrationHandler.Log.Error(Resources.ChangePassword_FailedToChangePassword, ex);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
	}
}
