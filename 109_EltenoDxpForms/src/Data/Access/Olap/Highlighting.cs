/*
 * Provides interchangeable highlighting strategies that recolor the ForeColor of tree view nodes.
 * Each subclass makes its per-node decision in UpdateNodeHighlight. HighlightTree applies that
 * decision to a whole subtree through HierarchyTreeViewTraverser.Traverse, and HighlightNode
 * handles a single node on request. The base class holds the two colors and writes ForeColor only
 * when it differs.
 */
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
    [DoNotUseOutsideAssembly]
    internal abstract class HighlightState
    {
        private readonly Color highlightColor = Color.FromArgb(0, 62, 141, 221);
        private readonly Color noHighlightColor;

        protected HighlightState(Color noHighlightColor)
        {
            this.noHighlightColor = noHighlightColor;
        }

        public abstract void HighlightTree(TreeNode root);
        public abstract void HighlightNode(TreeNode nodeToSet);
        public abstract void UpdateNodeHighlight(TreeNode node);

        /// <summary>
        /// Null nodes are ignored, and ForeColor is assigned only when it differs from the
        /// highlight color.
        /// </summary>
        protected void SetHighlight(TreeNode node)
        {
            if (node == null)
                return;

            if (!node.ForeColor.Equals(highlightColor))
                node.ForeColor = highlightColor;
        }

        /// <summary>
        /// Null nodes are ignored, and ForeColor is reset only when it differs from the color given
        /// to the constructor.
        /// </summary>
        protected void RemoveHighlight(TreeNode node)
        {
            if (node == null)
                return;

            if (!node.ForeColor.Equals(noHighlightColor))
                node.ForeColor = noHighlightColor;
        }
    }

    [DoNotUseOutsideAssembly]
    internal class HighlightAllLimitable : HighlightState
    {
        public HighlightAllLimitable(Color noHighlightColor)
            : base(noHighlightColor)
        {
        }

        public override void HighlightTree(TreeNode root)
        {
            HierarchyTreeViewTraverser.Traverse(root, UpdateNodeHighlight);
        }

        /// <summary>
        /// Single-node requests are ignored in this state, because highlighting comes only from the
        /// filterable flag.
        /// </summary>
        public override void HighlightNode(TreeNode nodeToSet)
        {
        }

        /// <summary>
        /// Highlights nodes whose MutableHierarchyNode is filterable and clears the rest. Tag must
        /// be a MutableHierarchyNode.
        /// </summary>
        public override void UpdateNodeHighlight(TreeNode node)
        {
            var mhn = (MutableHierarchyNode)node.Tag;

            if (mhn.IsFilterable)
                SetHighlight(node);
            else
                RemoveHighlight(node);
        }
    }

    [DoNotUseOutsideAssembly]
    internal class HighlightAllLimited : HighlightState
    {
        private readonly LimitModel limitModel;

        public HighlightAllLimited(Color noHighlightColor, LimitModel limitModel)
            : base(noHighlightColor)
        {
            this.limitModel = limitModel;
        }

        public override void HighlightTree(TreeNode root)
        {
            HierarchyTreeViewTraverser.Traverse(root, UpdateNodeHighlight);
        }

        /// <summary>
        /// Highlights the given node without consulting limitModel. It stays highlighted until the
        /// next UpdateNodeHighlight or HighlightTree pass re-evaluates it.
        /// </summary>
        public override void HighlightNode(TreeNode nodeToSet)
        {
            SetHighlight(nodeToSet);
        }

        /// <summary>
        /// A node is highlighted exactly when its Value is a key of limitModel.Nodes.
        /// </summary>
        public override void UpdateNodeHighlight(TreeNode node)
        {
            var key = ((MutableHierarchyNode)node.Tag).Value;

            if (limitModel.Nodes.ContainsKey(key))
                SetHighlight(node);
            else
                RemoveHighlight(node);
        }
    }

    [DoNotUseOutsideAssembly]
    internal class HighlightOff : HighlightState
    {
        public HighlightOff(Color noHighlightColor)
            : base(noHighlightColor)
        {
        }

        public override void HighlightTree(TreeNode root)
        {
            HierarchyTreeViewTraverser.Traverse(root, UpdateNodeHighlight);
        }

        public override void HighlightNode(TreeNode nodeToSet)
        {
        }

        /// <summary>
        /// Clears the highlight on every node without reading Tag.
        /// </summary>
        public override void UpdateNodeHighlight(TreeNode node)
        {
            RemoveHighlight(node);
        }
    }
}
