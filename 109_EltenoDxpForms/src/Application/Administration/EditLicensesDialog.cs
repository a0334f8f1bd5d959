using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.License.Administration;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// Edits the licenses and licensed functions of a group in an editable license grid. The
	/// licenses are loaded in the constructor; when that fails the dialog already holds Retry and is
	/// not shown. OK saves the grid when it was edited. Written from its callers, without a
	/// designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class EditLicensesDialog : TemplateDialog
	{
		private readonly LicenseAdministrationManager licenseManager;
		private readonly Group group;
		private readonly LicenseGridView licenseGridView;

		/// <param name="handler">Tells whether the group still exists on the server.</param>
		/// <param name="licenseManager">Reads and saves the licenses of the group.</param>
		/// <param name="group">The group whose licenses are edited.</param>
		public EditLicensesDialog(AdministrationHandler handler, LicenseAdministrationManager licenseManager, Group group)
		{
			Robustness.ValidateArgumentNotNull("handler", handler);
			Robustness.ValidateArgumentNotNull("licenseManager", licenseManager);
			Robustness.ValidateArgumentNotNull("group", group);
			this.licenseManager = licenseManager;
			this.group = group;

			Text = Localization.Format(Resources.AdminEditLicensesTitle, group.UserAndDisplayName);
			ClientSize = new Size(560, 420);
			licenseGridView = new LicenseGridView
			{
				Location = new Point(12, 12),
				Size = new Size(ClientSize.Width - 24, ClientSize.Height - 64),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
			};
			Controls.Add(licenseGridView);
			okButton.Click += OkButtonClick;

			try
			{
				// A group deleted on the server is reported like any other lookup failure.
				if (!handler.IsPrincipalPresent(group))
				{
					throw UserDirectoryServiceException.CreateUserNotFound();
				}

				licenseGridView.SetContent(licenseManager.GetLicenseAdministrationForGroup(group.Id));
				licenseGridView.SetEditable();
			}
			catch (UserDirectoryServiceException ex)
			{
				ShowFailure(ex, Resources.AdminFailedActionGetLicenses);
				DialogResult = DialogResult.Retry;
			}
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			if (!licenseGridView.IsEdited)
			{
				DialogResult = DialogResult.OK;
				return;
			}

			try
			{
				Cursor = Cursors.WaitCursor;
				licenseManager.Save(licenseGridView.GetContent());
				DialogResult = DialogResult.OK;
			}
			catch (UserDirectoryServiceException ex)
			{
				ShowFailure(ex, Resources.AdminFailedActionSetLicenses);
				DialogResult = DialogResult.Retry;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void ShowFailure(UserDirectoryServiceException ex, string action)
		{
			string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, action, group.UserAndDisplayName);
			MessageBoxUtilities.ShowLocalizedError(this, message, Array.Empty<object>());
			AdministrationHandler.Log.Error(message, ex);
		}
	}
}
