using System.Windows.Forms;
using Elteno.Dxp.Forms.Application.Administration;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library
{
	using AccessControlEntry = Elteno.Dxp.Framework.Library.AccessControlEntry;

	/// <summary>
	/// Lists who may do what in the folder being viewed: one row an access control entry, with the
	/// principal's name and its permissions. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PermissionsInfoControl : UserControl
	{
		private readonly ListView permissionsListView;
		private InternalLibraryManager libraryManager;

		public PermissionsInfoControl()
		{
			permissionsListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
			permissionsListView.Columns.Add("Name", 180);
			permissionsListView.Columns.Add("Permissions", 180);
			Controls.Add(permissionsListView);
		}

		/// <summary>
		/// Sets the library the entries are read from; the names come with the entries, so the user
		/// directory handler is not read.
		/// </summary>
		internal void Init(UserDirectoryHandler adminHandler, InternalLibraryManager libraryManager)
		{
			this.libraryManager = libraryManager;
		}

		/// <summary>
		/// Lists the access control entries of <paramref name="folder"/>; null clears the list.
		/// </summary>
		internal void SetCurrentViewedFolder(LibraryEntry folder)
		{
			permissionsListView.Items.Clear();
			if (folder == null || libraryManager == null)
			{
				return;
			}

			foreach (AccessControlEntry entry in libraryManager.GetAccessControlEntries(folder))
			{
				string name = entry.Principal != null ? entry.Principal.name : string.Empty;
				permissionsListView.Items.Add(new ListViewItem(new[] { name, entry.Permissions.ToString() }));
			}
		}
	}
}
