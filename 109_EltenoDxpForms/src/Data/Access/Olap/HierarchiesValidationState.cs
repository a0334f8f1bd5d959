/*
 * Records which hierarchy nodes are invalid, with their error messages, and colors the matching
 * TreeView nodes. MakeInvalid stores a node with its message and marks each unmarked ancestor with
 * a null message, so the whole path to the root is flagged. MakeValid removes a node only when no
 * descendant is still invalid, then prunes ancestors that have no message of their own and no
 * marked child. ValidationMessages lists only entries that carry a message, and Highlight brings
 * the tree colors in line with the dictionary, using a callback to restore nodes that are valid.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
    internal sealed class HierarchiesValidationState
    {
        /// <summary>
        /// Inserted after each line break of a message, so the continuation lines of a multi-line
        /// message are indented under its first line.
        /// </summary>
        const string HangingIndent = "      ";
        private readonly Color invalidForeColor;

        /// <summary>
        /// An entry with a null ErrorMessage is an ancestor marked only because some descendant is
        /// invalid.
        /// </summary>
        private readonly Dictionary<MutableHierarchyNode, InvalidNodeData> invalidNodes =
            new Dictionary<MutableHierarchyNode, InvalidNodeData>();

        internal HierarchiesValidationState(Color invalidColor)
        {
            invalidForeColor = invalidColor;
        }

        internal bool IsInvalid
        {
            get { return invalidNodes.Count != 0; }
        }

        /// <summary>
        /// Ancestor-only entries are skipped; messages appear in the dictionary's enumeration
        /// order, one per line.
        /// </summary>
        internal string ValidationMessages
        {
            get
            {
                if (!IsInvalid)
                {
                    return string.Empty;
                }
                var validationMessages = new List<string>();
                foreach (var invalidNode in invalidNodes.Values)
                {
                    if (!string.IsNullOrEmpty(invalidNode.ErrorMessage))
                    {
                        var validationMessage = Elteno.Dxp.Internal.Utilities.Localization.Format(
                            Resources.CubeVirtualJoinViewsValidationMessagePattern,
                            invalidNode.Caption, invalidNode.ErrorMessage);
                        validationMessages.Add(validationMessage.ReplaceOrdinal(Environment.NewLine,
                            Environment.NewLine + HangingIndent));
                    }
                }
                return string.Join(Environment.NewLine, validationMessages);
            }
        }

        /// <summary>
        /// Recolors the subtree of root, then the ancestors above root. Each Tag must be a
        /// MutableHierarchyNode or the cast throws. The color is set only when it differs, and a
        /// valid node goes to the callback only if it still has the invalid color.
        /// </summary>
        internal void Highlight(TreeNode root, Action<TreeNode> restoreHighlightForValidState)
        {
            if (root == null)
            {
                return;
            }

            HierarchyTreeViewTraverser.Traverse(root, treeNode =>
            {
                var hierarchyNode = (MutableHierarchyNode) treeNode.Tag;
                if (invalidNodes.ContainsKey(hierarchyNode))
                {
                    if (treeNode.ForeColor != invalidForeColor)
                    {
                        treeNode.ForeColor = invalidForeColor;
                    }
                }
                else if (treeNode.ForeColor == invalidForeColor)
                {
                    restoreHighlightForValidState(treeNode);
                }
            });

            // If root is invalid its ancestors are marked too, so they are colored upward until
            // one already has the color; otherwise ancestors are restored until one is still
            // marked or is no longer colored invalid.
            var rootHierarchyNode = (MutableHierarchyNode) root.Tag;
            if (invalidNodes.ContainsKey(rootHierarchyNode))
            {
                for (var ancestorTreeNode = root.Parent;
                    ancestorTreeNode != null && ancestorTreeNode.ForeColor != invalidForeColor;
                    ancestorTreeNode = ancestorTreeNode.Parent)
                {
                    ancestorTreeNode.ForeColor = invalidForeColor;
                }
            }
            else
            {
                for (var ancestorTreeNode = root.Parent;
                    ancestorTreeNode != null;
                    ancestorTreeNode = ancestorTreeNode.Parent)
                {
                    var ancestorHierarchyNode = (MutableHierarchyNode) ancestorTreeNode.Tag;
                    if (invalidNodes.ContainsKey(ancestorHierarchyNode) ||
                        ancestorTreeNode.ForeColor != invalidForeColor)
                    {
                        break;
                    }

                    restoreHighlightForValidState(ancestorTreeNode);
                }
            }
        }

        /// <summary>
        /// Does nothing for an unmarked node. If any descendant is still marked, the entry stays
        /// but loses its message: with A→B→C and C invalid, MakeValid(B) keeps B as an
        /// ancestor-only marker.
        /// </summary>
        internal void MakeValid(MutableHierarchyNode node)
        {
            InvalidNodeData invalidNodeData;
            if (!invalidNodes.TryGetValue(node, out invalidNodeData))
            {
                return;
            }

            var descendants = new Stack<MutableHierarchyNode>(node.Children);
            while (descendants.Count > 0)
            {
                var descendant = descendants.Pop();
                if (invalidNodes.ContainsKey(descendant))
                {
                    invalidNodeData.ErrorMessage = null;
                    return;
                }

                foreach (var child in descendant.Children)
                {
                    descendants.Push(child);
                }
            }

            // Walks upward, stopping at the first parent that is unmarked or still has a marked
            // child; a parent with a message of its own is kept, and the next step then stops
            // because it is still marked.
            invalidNodes.Remove(node);
            for (var parent = node.Parent; parent != null; parent = parent.Parent)
            {
                if (!invalidNodes.TryGetValue(parent, out invalidNodeData))
                {
                    return;
                }

                foreach (var sibling in parent.Children)
                {
                    if (invalidNodes.ContainsKey(sibling))
                    {
                        return;
                    }
                }

                if (string.IsNullOrEmpty(invalidNodeData.ErrorMessage))
                {
                    invalidNodes.Remove(parent);
                }
            }
        }

        /// <summary>
        /// A known node only gets a new message and caption. A new node also marks its ancestors up
        /// to the first one already marked, since every node above that one is marked already.
        /// </summary>
        internal void MakeInvalid(MutableHierarchyNode invalidNode, string errorMessage)
        {
            InvalidNodeData invalidNodeData;
            if (invalidNodes.TryGetValue(invalidNode, out invalidNodeData))
            {
                invalidNodeData.ErrorMessage = errorMessage;
                invalidNodeData.Caption = invalidNode.Text;
            }
            else
            {
                invalidNodeData = new InvalidNodeData
                {
                    Caption = invalidNode.Text,
                    ErrorMessage = errorMessage
                };
                invalidNodes[invalidNode] = invalidNodeData;

                for (var parent = invalidNode.Parent; parent != null; parent = parent.Parent)
                {
                    if (invalidNodes.ContainsKey(parent))
                    {
                        break;
                    }

                    invalidNodeData = new InvalidNodeData
                    {
                        Caption = parent.Text,
                        ErrorMessage = null
                    };
                    invalidNodes[parent] = invalidNodeData;
                }
            }
        }

        /// <summary>
        /// Caption is copied from the node's Text when it is marked and is shown in
        /// ValidationMessages.
        /// </summary>
        private class InvalidNodeData
        {
            internal string Caption { get; set; }

            internal string ErrorMessage { get; set; }
        }
    }
}
