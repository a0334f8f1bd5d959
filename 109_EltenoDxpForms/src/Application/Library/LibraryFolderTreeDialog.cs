using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library
{
    /// <summary>
    /// Lets the user pick a library folder from a tree that is read from the library as it is
    /// expanded. Written from its callers: a plain Windows Forms dialog.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class LibraryFolderTreeDialog : Form
    {
        private readonly InternalLibraryManager libraryManager;
        private readonly bool includeRoot;
        private readonly TreeView folderTreeView;
        private readonly Button okButton;
        private readonly Button cancelButton;

        /// <summary>
        /// Raised when a folder is added below one of the listed folders while the dialog is open;
        /// this dialog lists folders only and adds none.
        /// </summary>
#pragma warning disable 67
        public event EventHandler<FolderAddedEventArgs> FolderAdded;
#pragma warning restore 67

        /// <param name="libraryManager">Reads the folders.</param>
        /// <param name="includeRoot">Whether the library root itself can be picked.</param>
        /// <param name="purpose">What the folder is picked for; sets the title.</param>
        public LibraryFolderTreeDialog(InternalLibraryManager libraryManager, bool includeRoot, DialogPurposeType purpose)
        {
            this.libraryManager = libraryManager;
            this.includeRoot = includeRoot;

            Text = purpose == DialogPurposeType.MoveItem ? "Move To" : purpose == DialogPurposeType.CopyItem ? "Copy To" : "Select Folder";
            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new System.Drawing.Size(360, 420);

            folderTreeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            folderTreeView.BeforeExpand += FolderTreeViewBeforeExpand;
            folderTreeView.AfterSelect += (sender, e) => UpdateOkButton();

            okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
            cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Bottom };
            var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(okButton);

            Controls.Add(folderTreeView);
            Controls.Add(buttonPanel);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            LibraryEntry root = libraryManager.GetRoot();
            TreeNode rootNode = CreateNode(root);
            folderTreeView.Nodes.Add(rootNode);
            rootNode.Expand();
            UpdateOkButton();
        }

        /// <summary>
        /// The picked folder, or null when none is selected.
        /// </summary>
        public LibraryEntry SelectedFolder
        {
            get { return folderTreeView.SelectedNode?.Tag as LibraryEntry; }
        }

        private static TreeNode CreateNode(LibraryEntry folder)
        {
            var node = new TreeNode(folder.Title) { Tag = folder };
            // A placeholder child lets the node show as expandable until it is listed.
            node.Nodes.Add(new TreeNode());
            return node;
        }

        private void FolderTreeViewBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            var folder = e.Node.Tag as LibraryEntry;
            // Only the placeholder (no Tag) is there until the folder has been listed.
            if (folder == null || e.Node.Nodes.Count == 0 || e.Node.Nodes[0].Tag != null)
            {
                return;
            }

            e.Node.Nodes.Clear();
            var folderTypes = new List<InternalLibraryItemType> { InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Folder) };
            foreach (LibraryEntry child in libraryManager.ListSubItems(folder, folderTypes, LibraryEntry.Fields.Permissions))
            {
                e.Node.Nodes.Add(CreateNode(child));
            }
        }

        private void UpdateOkButton()
        {
            TreeNode selected = folderTreeView.SelectedNode;
            okButton.Enabled = selected != null && (includeRoot || selected.Parent != null);
        }
    }
}
