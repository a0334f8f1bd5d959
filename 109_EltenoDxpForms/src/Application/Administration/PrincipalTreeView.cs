using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// A tree of groups and their members. Each node's Tag is its principal.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PrincipalTreeView : TreeView
	{
		/// <summary>
		/// Creates an empty tree.
		/// </summary>
		public PrincipalTreeView()
		{
			HideSelection = false;
		}

		/// <summary>
		/// Gets or sets the user directory the principals come from.
		/// </summary>
		public IUserDirectoryHandler AdministrationHandler { get; set; }

		/// <summary>
		/// Gets or sets whether a right click selects the node under the mouse, for a context menu.
		/// </summary>
		public bool UseContextMenu { get; set; }

		/// <summary>
		/// Gets or sets whether users are left out of the tree.
		/// </summary>
		public bool HideUsers { get; set; }

		/// <summary>
		/// Gets or sets whether principals marked Hidden (filtered out) are left out of the tree.
		/// </summary>
		public bool HideFiltered { get; set; }

		/// <summary>
		/// Gets or sets whether every node of the selected principal is shown in bold, since a
		/// principal can stand under several groups.
		/// </summary>
		public bool MarkSamePrincipals { get; set; }

		/// <summary>
		/// Replaces the nodes with the members of the root, recursively.
		/// </summary>
		public void Load(Group root)
		{
			LoadDimmed(root, null);
		}

		/// <summary>
		/// Replaces the nodes with the members of the root; principals that are not in
		/// notDimmed (compared by id, at any depth) are shown grayed.
		/// </summary>
		public void LoadDimmed(Group root, Group notDimmed)
		{
			BeginUpdate();
			try
			{
				Nodes.Clear();
				AddNodes(Nodes, root, notDimmed);
				ExpandAll();
			}
			finally
			{
				EndUpdate();
			}
		}

		/// <summary>
		/// The principal of the selected node when it is a T, else null.
		/// </summary>
		public T GetSelectedPrincipal<T>() where T : class, IPrincipal
		{
			return SelectedNode?.Tag as T;
		}

		/// <summary>
		/// Selects the first node (depth first, from nodes or the whole tree when null) of the
		/// principal with the same id; returns whether one was found.
		/// </summary>
		public bool SelectPrincipal(IPrincipal principal, TreeNodeCollection nodes)
		{
			if (principal == null)
			{
				return false;
			}
			foreach (TreeNode node in nodes ?? Nodes)
			{
				if (node.Tag is IPrincipal candidate && candidate.EqualsById(principal))
				{
					SelectedNode = node;
					return true;
				}
				if (SelectPrincipal(principal, node.Nodes))
				{
					return true;
				}
			}
			return false;
		}

		/// <inheritdoc />
		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			if (MarkSamePrincipals)
			{
				MarkNodes(Nodes, SelectedNode?.Tag as IPrincipal);
			}
			base.OnAfterSelect(e);
		}

		/// <inheritdoc />
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (UseContextMenu && e.Button == MouseButtons.Right)
			{
				TreeNode node = GetNodeAt(e.X, e.Y);
				if (node != null)
				{
					SelectedNode = node;
				}
			}
			base.OnMouseDown(e);
		}

		private void AddNodes(TreeNodeCollection nodes, IPrincipal parent, Group notDimmed)
		{
			foreach (IPrincipal principal in parent)
			{
				if ((HideUsers && principal.IsUser) || (HideFiltered && principal.Hidden))
				{
					continue;
				}
				TreeNode node = new TreeNode(principal.UserAndDisplayName) { Tag = principal };
				if (notDimmed != null && !notDimmed.ContainsBelowById(principal))
				{
					node.ForeColor = SystemColors.GrayText;
				}
				nodes.Add(node);
				AddNodes(node.Nodes, principal, notDimmed);
			}
		}

		private void MarkNodes(TreeNodeCollection nodes, IPrincipal selected)
		{
			foreach (TreeNode node in nodes)
			{
				bool same = selected != null && node.Tag is IPrincipal principal && principal.EqualsById(selected);
				node.NodeFont = same ? new Font(Font, FontStyle.Bold) : null;
				MarkNodes(node.Nodes, selected);
			}
		}
	}
}
