using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// Changes the user name or the display name of a user or group. OK closes the dialog once the
	/// server took the new name; Retry when the principal could not be renamed, so the caller drops
	/// its selection. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ChangeNameDialog : TemplateDialog
	{
		private readonly AdministrationHandler handler;
		private readonly IPrincipal principal;
		private readonly bool displayName;
		private readonly TextBox nameTextBox;

		/// <param name="handler">Sends the new name to the user directory.</param>
		/// <param name="principal">The user or group to rename.</param>
		/// <param name="displayName">True to change the display name, false the user name.</param>
		public ChangeNameDialog(AdministrationHandler handler, IPrincipal principal, bool displayName)
		{
			this.handler = handler;
			this.principal = principal;
			this.displayName = displayName;

			Text = displayName ? Resources.AdminChangeDisplayNameTitle : Resources.AdminChangeNameTitle;
			nameTextBox = new TextBox
			{
				Location = new Point(12, 16),
				Width = ClientSize.Width - 24,
				Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right,
				Text = displayName ? principal.DisplayName : principal.Name
			};
			if (!displayName)
			{
				nameTextBox.MaxLength = handler.MaxPrincipalNameLength;
			}
			Controls.Add(nameTextBox);
			okButton.DialogResult = DialogResult.None;
			okButton.Click += OkButtonClick;
			nameTextBox.SelectAll();
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// Keeps the dialog open unless the rename succeeds or the principal cannot be renamed.
			DialogResult = DialogResult.None;
			errorProvider.Clear();
			nameTextBox.Text = nameTextBox.Text.Trim();
			if (nameTextBox.Text.Length == 0)
			{
				errorProvider.SetError(nameTextBox, Resources.AdminNameNeeded);
				return;
			}
			if (!displayName && nameTextBox.Text.Length > handler.MaxPrincipalNameLength)
			{
				errorProvider.SetError(nameTextBox, Resources.AdminNameTooLong);
				return;
			}

			try
			{
				Cursor = Cursors.WaitCursor;
				if (displayName)
				{
					handler.ChangeDisplayName(principal, nameTextBox.Text);
				}
				else
				{
					handler.ChangeName(principal, nameTextBox.Text);
				}
				DialogResult = DialogResult.OK;
			}
			catch (UserDirectoryServiceException ex)
			{
				string action = principal is Group ? Resources.AdminFailedActionRenameGroup : Resources.AdminFailedActionRenameUser;
				string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, action, principal.UserAndDisplayName);
				MessageBoxUtilities.ShowLocalizedError(this, message, Array.Empty<object>());
				AdministrationHandler.Log.Error(message, ex);
				DialogResult = DialogResult.Retry;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
	}
}
