using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Access
{
    /// <summary>
    /// A tree view that draws its nodes, can hide its icons, limit which nodes may be expanded,
    /// reports the node that loses the selection and can scroll back to its left edge.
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
        /// Draws a node in full, as the owner-draw mode of the designer asks: the expander of a node
        /// that may be expanded, its image while the icons are shown, and its text in the node's font
        /// and colour, grey while the node is disabled, on the highlight while it is selected.
        /// </summary>
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            base.OnDrawNode(e);
            TreeNode node = e.Node;
            if (e.Bounds.IsEmpty || node.IsEditing)
            {
                return;
            }

            Font font = node.NodeFont ?? Font;
            var text = new Rectangle(node.Bounds.X, e.Bounds.Y, TextRenderer.MeasureText(node.Text, font).Width + 2, e.Bounds.Height);
            int imageLeft = text.X - (base.ImageList == null ? 0 : base.ImageList.ImageSize.Width + 3);
            e.Graphics.FillRectangle(SystemBrushes.Window, 0, e.Bounds.Y, ClientSize.Width, e.Bounds.Height);
            if (node.Nodes.Count > 0 && (ShouldNodeBeExpandable == null || ShouldNodeBeExpandable(node)))
            {
                var box = new Rectangle(imageLeft - Indent + 5, e.Bounds.Y + (e.Bounds.Height - 9) / 2, 8, 8);
                e.Graphics.DrawRectangle(SystemPens.GrayText, box);
                e.Graphics.DrawLine(SystemPens.ControlText, box.X + 2, box.Y + 4, box.Right - 2, box.Y + 4);
                if (!node.IsExpanded)
                {
                    e.Graphics.DrawLine(SystemPens.ControlText, box.X + 4, box.Y + 2, box.X + 4, box.Bottom - 2);
                }
            }

            if (base.ImageList != null && node.ImageIndex >= 0)
            {
                base.ImageList.Draw(e.Graphics, imageLeft, e.Bounds.Y + (e.Bounds.Height - base.ImageList.ImageSize.Height) / 2, node.ImageIndex);
            }

            bool selected = (e.State & TreeNodeStates.Selected) != 0;
            Color color = selected ? SystemColors.HighlightText : !((node as CustomizedTreeNode)?.IsEnabled ?? true) ? SystemColors.GrayText : node.ForeColor.IsEmpty ? ForeColor : node.ForeColor;
            if (selected)
            {
                e.Graphics.FillRectangle(SystemBrushes.Highlight, text);
            }

            TextRenderer.DrawText(e.Graphics, node.Text, font, text, color, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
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
