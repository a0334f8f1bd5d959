/*
 * Tree node with an enabled flag; changing it repaints only the node's bounds when attached to a
 * tree.
 */
using Elteno.Dxp.Internal;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Access
{
	[DoNotUseOutsideAssembly]
	internal class CustomizedTreeNode : TreeNode
	{
		private bool enabled;

		public bool IsEnabled
		{
			get { return enabled; }
			set
			{
				enabled = value;
				if (TreeView != null)
					TreeView.Invalidate(this.Bounds);
			}
		}
	}
}
