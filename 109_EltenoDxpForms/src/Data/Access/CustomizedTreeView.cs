using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Access
{
    /// <summary>
    /// A tree view that can hide its icons, limit which nodes may be expanded, reports the node
    /// that loses the selection and can scroll back to its left edge.
    /// </summary>
    internal sealed class CustomizedTreeView : TreeView
    {
        private ImageList icons;

        private bool showIcons = true;

        /// <summary>
        /// Raised before another node is selected, with the node that loses the selection.
        /// </summary>
        public event TreeViewEventHandler Deselected;

        /// <summary>
        /// Gets or sets the test that decides whether a node may be expanded; null allows every node.
        /// </summary>
        public Func<TreeNode, bool> ShouldNodeBeExpandable { get; set; }

        /// <summary>
        /// Gets or sets the images of the nodes; they are shown only while <see cref="ShowIcons"/> is true.
        /// </summary>
        public new ImageList ImageList
        {
            get { return icons; }
            set
            {
                icons = value;
                base.ImageList = showIcons ? value : null;
            }
        }

        /// <summary>
        /// Gets or sets whether the nodes show their images.
        /// </summary>
        public bool ShowIcons
        {
            get { return showIcons; }
            set
            {
                showIcons = value;
                base.ImageList = value ? icons : null;
            }
        }

        /// <summary>
        /// Scrolls the tree horizontally back to its left edge.
        /// </summary>
        public void ScrollToLeftEdge()
        {
            if (!IsHandleCreated)
            {
                return;
            }

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SendMessage(Handle, WM_HSCROLL, (IntPtr)SB_LEFT, IntPtr.Zero);
            }
            else if (TopNode != null)
            {
                TopNode.EnsureVisible();
            }
        }

        /// <summary>
        /// Scrolls the tree back to its first node.
        /// </summary>
        public void ScrollToTop()
        {
            if (Nodes.Count > 0)
            {
                TopNode = Nodes[0];
            }
        }

        /// <summary>
        /// Cancels the expansion of a node that <see cref="ShouldNodeBeExpandable"/> refuses.
        /// </summary>
        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            if (ShouldNodeBeExpandable != null && !ShouldNodeBeExpandable(e.Node))
            {
                e.Cancel = true;
            }

            base.OnBeforeExpand(e);
        }

        /// <summary>
        /// Reports the node that is about to lose the selection.
        /// </summary>
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);
            if (!e.Cancel && SelectedNode != null && SelectedNode != e.Node)
            {
                Deselected?.Invoke(this, new TreeViewEventArgs(SelectedNode, e.Action));
            }
        }

        private const int WM_HSCROLL = 0x0114;

        private const int SB_LEFT = 6;

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
