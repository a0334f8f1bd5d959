using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.UserDirectory;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// Picks the users and groups that are members of a group. The members are loaded in the
	/// constructor; when that fails the dialog already holds Retry and is not shown. OK sends the
	/// member list to the server. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class EditMembersDialog : TemplateDialog
	{
		private readonly AdministrationHandler handler;
		private readonly Group group;
		private readonly ListBox availableListBox;
		private readonly ListBox includedListBox;

		/// <param name="handler">Reads and writes the members on the server.</param>
		/// <param name="group">The group whose members are edited.</param>
		public EditMembersDialog(AdministrationHandler handler, Group group)
		{
			Robustness.ValidateArgumentNotNull("handler", handler);
			Robustness.ValidateArgumentNotNull("group", group);
			this.handler = handler;
			this.group = group;

			Text = Localization.Format(Resources.AdminEditMembersTitle, group.UserAndDisplayName);
			ClientSize = new Size(520, 360);
			availableListBox = CreateListBox(new Point(12, 12), AnchorStyles.Left);
			includedListBox = CreateListBox(new Point(292, 12), AnchorStyles.Right);
			var addButton = new Button { Text = ">", Location = new Point(236, 120), Size = new Size(48, 24) };
			var removeButton = new Button { Text = "<", Location = new Point(236, 152), Size = new Size(48, 24) };
			addButton.Click += (sender, args) => Move(availableListBox, includedListBox);
			removeButton.Click += (sender, args) => Move(includedListBox, availableListBox);
			Controls.AddRange(new Control[] { availableListBox, includedListBox, addButton, removeButton });
			okButton.Click += OkButtonClick;

			try
			{
				Root members = handler.GetMemberList(group);
				Root principals = handler.GetPrincipalList(PrincipalType.All);
				includedListBox.Items.AddRange(members.Cast<object>().ToArray());
				// The group itself and its current members are not offered again.
				availableListBox.Items.AddRange(principals
					.Where(principal => !principal.EqualsById(group) && !members.ContainsById(principal))
					.Cast<object>()
					.ToArray());
			}
			catch (UserDirectoryServiceException ex)
			{
				ShowFailure(ex, Resources.AdminFailedActionGetMembers);
				DialogResult = DialogResult.Retry;
			}
		}

		private ListBox CreateListBox(Point location, AnchorStyles side)
		{
			return new ListBox
			{
				Location = location,
				Size = new Size(216, ClientSize.Height - 64),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | side,
				SelectionMode = SelectionMode.MultiExtended,
				Sorted = true
			};
		}

		private static void Move(ListBox from, ListBox to)
		{
			foreach (object item in from.SelectedItems.Cast<object>().ToArray())
			{
				from.Items.Remove(item);
				to.Items.Add(item);
			}
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			var members = new Root();
			foreach (IPrincipal principal in includedListBox.Items)
			{
				members.Add(principal);
			}

			try
			{
				Cursor = Cursors.WaitCursor;
				handler.SetMemberList(group, members);
				DialogResult = DialogResult.OK;
			}
			catch (UserDirectoryServiceException ex)
			{
				ShowFailure(ex, Resources.AdminFailedActionSetMembers);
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
