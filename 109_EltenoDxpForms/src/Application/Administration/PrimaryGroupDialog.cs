using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// Picks the primary group of a principal among the groups it is a member of. Written from its
	/// callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PrimaryGroupDialog : TemplateDialog
	{
		private readonly ComboBox groupComboBox;

		private PrimaryGroupDialog(IPrincipal principal, Root owners, Group primaryGroup)
		{
			Text = principal.UserAndDisplayName;
			groupComboBox = new ComboBox
			{
				Location = new Point(12, 16),
				Width = ClientSize.Width - 24,
				Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right,
				DropDownStyle = ComboBoxStyle.DropDownList,
				Sorted = true
			};
			groupComboBox.Items.AddRange(owners.OfType<Group>().Cast<object>().ToArray());
			if (primaryGroup != null)
			{
				groupComboBox.SelectedItem = owners.OfType<Group>().FirstOrDefault(group => group.EqualsById(primaryGroup));
			}
			Controls.Add(groupComboBox);
		}

		/// <summary>
		/// The group picked when the dialog closed with OK; null when none was picked.
		/// </summary>
		private Group SelectedGroup => groupComboBox.SelectedItem as Group;

		/// <summary>
		/// Shows the groups that <paramref name="principal"/> is a member of, with its current
		/// primary group selected, and sets the group picked with OK as its primary group.
		/// </summary>
		/// <param name="handler">Reads and writes the primary group on the server.</param>
		/// <param name="principal">The user or group whose primary group is set.</param>
		public static void SetPrimaryGroup(AdministrationHandler handler, IPrincipal principal)
		{
			if (principal == null)
			{
				return;
			}

			try
			{
				Root owners = handler.GetOwnerList(principal);
				Group primaryGroup = handler.GetPrimaryGroup(principal);
				using (var dialog = new PrimaryGroupDialog(principal, owners, primaryGroup))
				{
					if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK && dialog.SelectedGroup != null)
					{
						handler.SetPrimaryGroup(principal, dialog.SelectedGroup);
					}
				}
			}
			catch (UserDirectoryServiceException ex)
			{
				string message = UserDirectoryServiceExceptionHelper.GetMessage(ex, Resources.AdminFailedActionGetGroups, principal.UserAndDisplayName);
				MessageBoxUtilities.ShowLocalizedError(MainForm.Current, message, Array.Empty<object>());
				AdministrationHandler.Log.Error(message, ex);
			}
		}
	}
}
