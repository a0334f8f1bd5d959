/*
 * Shows a cube hierarchy as a checkable tree and saves the ticked members as the limit when OK is
 * clicked. OnLoad must run first: it initialises the limiter, then mirrors its current data into
 * tree nodes whose Tag holds each data node. A level that has not been read yet is loaded through
 * the limiter when its node is first expanded. Ticking a node pushes its state down to every
 * loaded descendant and its data node. All reads share one cancellation token, which is cancelled
 * when the dialog is disposed.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
	/// <summary>
	/// Lets the user tick the members of a cube hierarchy that the import is limited to. The
	/// levels are read from the cube as they are expanded; on OK the ticked members are saved as
	/// the hierarchy's limit.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class CubeLimitDialog : Form
	{
		private readonly CubeHierarchyLimiter limiter;
		private readonly MutableHierarchyNode hierarchy;
		private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
		private readonly TreeView membersTreeView = new TreeView();
		private readonly Button okButton = new Button();
		private readonly Button cancelButton = new Button();
		/// <summary>
		/// True while SetSelected cascades, so that the AfterCheck events raised by setting Checked
		/// on child nodes are ignored instead of starting the cascade again.
		/// </summary>
		private bool updatingChecks;

		/// <summary>
		/// Creates the dialog for the hierarchy <paramref name="beforeLimit"/>; its data is read
		/// through <paramref name="limiter"/> when the dialog loads.
		/// </summary>
		public CubeLimitDialog(CubeHierarchyLimiter limiter, MutableHierarchyNode beforeLimit)
		{
			Robustness.ValidateArgumentNotNull("limiter", limiter);
			Robustness.ValidateArgumentNotNull("beforeLimit", beforeLimit);
			this.limiter = limiter;
			this.hierarchy = beforeLimit;
			InitializeComponent();
		}

		/// <inheritdoc/>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The limiter must be initialised before its CurrentData is read below.
			limiter.InitCurrentLimitData(hierarchy, cancellation.Token);
			membersTreeView.BeginUpdate();
			membersTreeView.Nodes.Clear();
			membersTreeView.Nodes.Add(CreateTreeNode(limiter.CurrentData));
			membersTreeView.EndUpdate();
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Signals any read still holding the token before the source is disposed.
				cancellation.Cancel();
				cancellation.Dispose();
			}
			base.Dispose(disposing);
		}

		private TreeNode CreateTreeNode(DataHierarchyNode dataNode)
		{
			var treeNode = new TreeNode(dataNode.Text) { Tag = dataNode, Checked = dataNode.IsSelected };
			AddChildTreeNodes(treeNode, dataNode);
			return treeNode;
		}

		private void AddChildTreeNodes(TreeNode treeNode, DataHierarchyNode dataNode)
		{
			foreach (DataHierarchyNode child in dataNode.Children)
			{
				treeNode.Nodes.Add(CreateTreeNode(child));
			}
			// A level not read yet gets a placeholder, so the node can be expanded to read it.
			if (dataNode.Children.Count == 0 && dataNode.HasMoreChildren)
			{
				treeNode.Nodes.Add(new TreeNode());
			}
		}

		private void MembersTreeViewBeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			var dataNode = (DataHierarchyNode)e.Node.Tag;
			// Nodes whose children are already read, and leaves, need no load.
			if (dataNode.Children.Count > 0 || !dataNode.HasMoreChildren)
			{
				return;
			}

			Cursor = Cursors.WaitCursor;
			try
			{
				// Runs on the UI thread; the finally block restores the cursor even if the read
				// throws.
				limiter.LoadData(dataNode, cancellation.Token);
			}
			finally
			{
				Cursor = Cursors.Default;
			}

			membersTreeView.BeginUpdate();
			// Removes the placeholder before the real children are added.
			e.Node.Nodes.Clear();
			AddChildTreeNodes(e.Node, dataNode);
			membersTreeView.EndUpdate();
		}

		private void MembersTreeViewAfterCheck(object sender, TreeViewEventArgs e)
		{
			// The placeholder node has no Tag, so its check events are skipped.
			var dataNode = e.Node.Tag as DataHierarchyNode;
			if (dataNode == null || updatingChecks)
			{
				return;
			}

			// Ticking a member ticks or clears everything below it, including members not read yet.
			updatingChecks = true;
			try
			{
				SetSelected(e.Node, e.Node.Checked);
			}
			finally
			{
				updatingChecks = false;
			}
		}

		private static void SetSelected(TreeNode treeNode, bool selected)
		{
			var dataNode = treeNode.Tag as DataHierarchyNode;
			if (dataNode == null)
			{
				return;
			}

			dataNode.IsSelected = selected;
			dataNode.IsMoreChildrenSelected = selected;
			treeNode.Checked = selected;
			foreach (TreeNode child in treeNode.Nodes)
			{
				SetSelected(child, selected);
			}
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			// Only OK saves; closing with Cancel leaves the limit unchanged.
			limiter.SaveLimit();
		}

		private void InitializeComponent()
		{
			SuspendLayout();

			membersTreeView.CheckBoxes = true;
			membersTreeView.Location = new System.Drawing.Point(12, 12);
			membersTreeView.Size = new System.Drawing.Size(360, 300);
			membersTreeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			membersTreeView.BeforeExpand += MembersTreeViewBeforeExpand;
			membersTreeView.AfterCheck += MembersTreeViewAfterCheck;

			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.Location = new System.Drawing.Point(216, 322);
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			okButton.Click += OkButtonClick;

			cancelButton.Text = "Cancel";
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Location = new System.Drawing.Point(297, 322);
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			Text = "Limit Data";
			ClientSize = new System.Drawing.Size(384, 357);
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = okButton;
			CancelButton = cancelButton;
			Controls.AddRange(new Control[] { membersTreeView, okButton, cancelButton });

			ResumeLayout(false);
		}
	}
}
