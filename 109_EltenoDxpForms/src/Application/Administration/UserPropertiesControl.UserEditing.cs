/*
 * Shows one user's name, display name, group memberships and licenses, and opens dialogs that
 * change them. Setting User fills the name boxes, recomputes which edit buttons are enabled and
 * loads data for the visible tab only; switching tabs loads the other one. Each edit handler
 * reacts to its dialog's result: OK reruns the handler's user search, and Retry clears the user
 * and then reruns it. Directory errors while loading are shown, logged and end in clearing the
 * user without a new search.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.License.Administration;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// Convenient view for viewing/editing properties of a single user.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssemblyAttribute]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal partial class UserPropertiesControl : UserControl
	{
		/// <summary>
		/// Required; every enable rule and data load goes through it.
		/// </summary>
		private readonly AdministrationHandler handler;
		/// <summary>
		/// Null means no user is selected; then the edit buttons, group tree and license grid are
		/// disabled.
		/// </summary>
		private User user;
		/// <summary>
		/// Used only to fill the licenses tab, and not checked for null here.
		/// </summary>
		private readonly LicenseAdministrationManager licenseManager;

		private UserPropertiesControl()
		{
			InitializeComponent();

			// Set after InitializeComponent, which is what creates groupTree.
			groupTree.HideUsers = true;
			groupTree.HideFiltered = true;
		}

		/// <summary>
		/// Creates an instance of the control.
		/// </summary>
		/// <param name="handler">The administration handler.</param>
		/// <param name="licenseManager">The license manager.</param>
		/// <exception cref="ArgumentNullException"> is thrown if handler is null</exception>
		public UserPropertiesControl(AdministrationHandler handler, LicenseAdministrationManager licenseManager)
			: this()
		{
			// Throws before any field is set, so a constructed control always has a handler.
			Robustness.ValidateArgumentNotNull("handler", handler);

			this.handler = handler;
			this.licenseManager = licenseManager;
		}

		/// <summary>
		/// Gets/sets the user to show properties for.
		/// </summary>
		public User User
		{
			get
			{
				return user;
			}
			set
			{
				// The setter dereferences value, so it needs a non-null user; clearing goes
				// through ResetEndUserSelection, which writes the field directly.
				user = value;
				userNameTextBox.Text = user.UserFriendlyCompositeName;
				displayNameTextBox.Text = user.DisplayName;
				SetButtonStates();
				UpdateViews();
			}
		}

		/// <summary>
		/// Gets the active help topic.
		/// </summary>
		public HelpTopic HelpTopic
		{
			get
			{
				// Any tab other than the licenses tab maps to the general users topic.
				return (tabControl.SelectedTab == licensesTabPage) ? HelpTopic.Userslicenses : HelpTopic.Userstab;
			}
		}

		private void GroupEditButtonClick(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;

			var dialog = new EditOwnersDialog(handler, User);
			// If the newly constructed dialog already reports Retry, it is not shown, and the
			// Retry branch below clears the selection.
			var dialogResult = dialog.DialogResult;
			if (dialogResult != DialogResult.Retry)
			{
				dialogResult = dialog.ShowDialog(sender as Control);
				dialog.Dispose();
			}

			Cursor = Cursors.Default;

			// OK means the change was made, so the search is rerun to refresh the list.
			if (dialogResult == DialogResult.OK)
			{
				RepeatUsersSearch();
			}
			else if (dialogResult == DialogResult.Retry)
			{
				ResetEndUserSelection();
			}
		}

		private void UserNameEditButtonClick(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;

			var dialogResult = new ChangeNameDialog(handler, User, false).ShowDialog(sender as Control);

			Cursor = Cursors.Default;

			if (dialogResult == DialogResult.OK)
			{
				RepeatUsersSearch();
			}
			else if (dialogResult == DialogResult.Retry)
			{
				ResetEndUserSelection();
			}
		}

		private void DisplayNameEditButtonClick(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;

			var dialogResult = new ChangeNameDialog(handler, User, true).ShowDialog(sender as Control);

			Cursor = Cursors.Default;

			if (dialogResult == DialogResult.OK)
			{
				RepeatUsersSearch();
			}
			else if (dialogResult == DialogResult.Retry)
			{
				ResetEndUserSelection();
			}
		}

		private void PasswordEditButtonClick(object sender, EventArgs e)
		{
			var dialogResult = new ChangePasswordDialog(handler, user).ShowDialog(sender as Control);
			if (dialogResult == DialogResult.Retry)
			{
				ResetEndUserSelection();
			}
		}

		private void TabControlSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateViews();
		}

		private void SetButtonStates()
		{
			bool active = user != null;
			// With no user, && stops before User.Fixed is read, so a null user does not throw
			// here.
			userNameEditButton.Enabled = active && handler.UserWritingAllowed && !User.Fixed && !handler.IsCurrentUser(User);
			// Reads the Enabled value set on the line above, so it must stay after it: the display
			// name is editable only when the user name is.
			displayNameEditButton.Enabled = userNameEditButton.Enabled && handler.HasChangeDisplayName;
			passwordEditButton.Enabled = active && handler.UserWritingAllowed && !User.Fixed;
			groupTree.Enabled = active;
			groupEditButton.Enabled = active && handler.GroupWritingAllowed;
			licenseGridView.Enabled = active;
		}

		private void UpdateViews()
		{
			if (User == null)
			{
				return;
			}

			try
			{
				Cursor = Cursors.WaitCursor;

				// Only the visible tab is loaded; TabControlSelectedIndexChanged calls this method
				// again when the tab changes.
				if (tabControl.SelectedTab == propertiesTabPage)
				{
					Root root;
					try
					{
						root = handler.GetGroupTree(user);
					}
					catch (UserDirectoryServiceException ex)
					{
						string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Properties.Resources.AdminFailedActionGetGroups, user.UserAndDisplayName);
						MessageBoxUtilities.ShowLocalizedError(this, message);
						AdministrationHandler.Log.Error(message, ex);
						// Clears the user without rerunning the search; the return skips the owner
						// load.
						ResetEndUserSelection(false);
						return;
					}

					try
					{
						// The tree is filtered for this user before it is shown, with the user's
						// owners passed to LoadDimmed.
						root.FilterTree(user);
						groupTree.LoadDimmed(root, handler.GetOwnerList(user));
					}
					catch (UserDirectoryServiceException ex)
					{
						string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Properties.Resources.AdminFailedActionGetOwners, user.UserAndDisplayName);
						MessageBoxUtilities.ShowLocalizedError(this, message);
						AdministrationHandler.Log.Error(message, ex);
						ResetEndUserSelection(false);
						return;
					}
				}

				if (tabControl.SelectedTab == licensesTabPage)
				{
					try
					{
						// A user no longer present in the directory is routed into the same catch
						// as a service error.
						if (!handler.IsPrincipalPresent(user))
						{
							throw UserDirectoryServiceException.CreateUserNotFound();
						}

						licenseGridView.SetContent(licenseManager.GetLicenseAdministrationForUser(User.CompositeName));
					}
					catch (UserDirectoryServiceException ex)
					{
						string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Properties.Resources.AdminFailedActionGetLicenses, user.UserAndDisplayName);
						MessageBoxUtilities.ShowLocalizedError(this, message);
						AdministrationHandler.Log.Error(message, ex);
						ResetEndUserSelection(false);
					}
				}
			}
			finally
			{
				// Restores the cursor on every path, including the early returns in the catch
				// blocks.
				Cursor = Cursors.Default;
			}
		}

		private void RepeatUsersSearch()
		{
			try
			{
				// Errors are shown and logged but not rethrown, so callers carry on after a failed
				// search.
				handler.RepeatUsersSearch();
			}
			catch (UserDirectoryServiceException ex)
			{
				string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Properties.Resources.AdminFailedActionGetUsers);
				MessageBoxUtilities.ShowLocalizedError(this, message);
				AdministrationHandler.Log.Error(message, ex);
			}
		}

		private void ResetEndUserSelection()
		{
			ResetEndUserSelection(true);
		}

		private void ResetEndUserSelection(bool reinitiate)
		{
			// Assigns the field rather than User, because the setter would dereference null.
			user = null;
			SetButtonStates();
			if (reinitiate)
			{
				RepeatUsersSearch();
			}
		}
	}
}
