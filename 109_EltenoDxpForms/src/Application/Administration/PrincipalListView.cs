using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// A one-column list of users and groups. Each item's Tag is its principal.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PrincipalListView : ListView
	{
		private readonly ColumnHeader nameColumn = new ColumnHeader();

		/// <summary>
		/// Creates an empty list in details view.
		/// </summary>
		public PrincipalListView()
		{
			View = View.Details;
			FullRowSelect = true;
			HideSelection = false;
			Columns.Add(nameColumn);
		}

		/// <summary>
		/// Gets or sets the text of the column header.
		/// </summary>
		public string HeaderText
		{
			get { return nameColumn.Text; }
			set { nameColumn.Text = value; }
		}

		/// <summary>
		/// Gets or sets the user directory the principals come from.
		/// </summary>
		public IUserDirectoryHandler AdministrationHandler { get; set; }

		/// <summary>
		/// Gets or sets whether a right click selects the item under the mouse, for a context menu.
		/// </summary>
		public bool UseContextMenu { get; set; }

		/// <summary>
		/// Gets the principals of all items.
		/// </summary>
		public Root PrincipalItems
		{
			get
			{
				Root principals = new Root();
				foreach (ListViewItem item in Items)
				{
					principals.Add((IPrincipal)item.Tag);
				}
				return principals;
			}
		}

		/// <summary>
		/// Gets the principals of the selected items.
		/// </summary>
		public Root SelectedPrincipals
		{
			get
			{
				Root principals = new Root();
				foreach (ListViewItem item in SelectedItems)
				{
					principals.Add((IPrincipal)item.Tag);
				}
				return principals;
			}
		}

		/// <summary>
		/// Replaces the items with the direct members of the group.
		/// </summary>
		public void Load(Group group)
		{
			BeginUpdate();
			try
			{
				Items.Clear();
				foreach (IPrincipal principal in group)
				{
					Items.Add(new ListViewItem(principal.UserAndDisplayName) { Tag = principal });
				}
				nameColumn.Width = -2;
			}
			finally
			{
				EndUpdate();
			}
		}

		/// <summary>
		/// Shows the Everyone group of the directory as the only item.
		/// </summary>
		public void LoadEveryoneGroup()
		{
			Root root = new Root();
			if (AdministrationHandler != null)
			{
				root.Add(new Group("Everyone", AdministrationHandler.EveryoneGroupId));
			}
			Load(root);
		}

		/// <inheritdoc />
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (UseContextMenu && e.Button == MouseButtons.Right)
			{
				ListViewItem item = GetItemAt(e.X, e.Y);
				if (item != null && !item.Selected)
				{
					SelectedItems.Clear();
					item.Selected = true;
				}
			}
			base.OnMouseDown(e);
		}
	}
}
