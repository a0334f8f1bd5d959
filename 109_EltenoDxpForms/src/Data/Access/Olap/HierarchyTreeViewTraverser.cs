/*
 * Converts hierarchy models into WinForms TreeNode trees, then searches them, walks them and
 * restores their expansion state. ToTreeNode builds the view iteratively and reads each view
 * node's Tag back as an IHierarchyTreeNode to reach its children, so every creator must store the
 * hierarchy node in Tag. FindTheNode, GetExpansionMap, Expand and SetCollapse rely on that Tag as
 * well. To keep expansion across a rebuild, call GetExpansionMap on the old trees, combine the
 * source and connection maps with MergeExpansionMaps, then call Expand on the new tree. Search
 * filters a hierarchy by text matches and returns a fully expanded result tree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access.Olap
{
    [DoNotUseOutsideAssembly]
    internal class HierarchyTreeViewTraverser
    {
        public static TreeNode ToTreeNode<T>(T root,
            Func<T, TreeNode> creator)
            where T : class, IHierarchyTreeNode<T>
        {
            // A null root yields null. Otherwise every child is included and no per-node action
            // runs, so the result mirrors the full hierarchy.
            return root == null
                ? null
                : ToTreeNode(root, _ => true, _ => { }, creator);
        }

        /// <summary>
        /// Visits node and all its descendants in pre-order with an explicit stack, so tree depth
        /// does not grow the call stack. Children are pushed in order, so siblings are visited last
        /// to first. node must be non-null, because its Nodes collection is read.
        /// </summary>
        public static void Traverse(TreeNode node, Action<TreeNode> action)
        {
            var stack = new Stack<TreeNode>();

            stack.Push(node);

            while (stack.Count > 0)
            {
                var current = stack.Pop();

                action(current);

                foreach (TreeNode child in current.Nodes)
                    stack.Push(child);
            }
        }

        /// <summary>
        /// Returns the nearest ancestor that matches predicate. The walk starts at the parent, so
        /// node itself is never tested. Returns null when node is null or no ancestor matches.
        /// </summary>
        public static TreeNode FindFirstParent(TreeNode node, Predicate<TreeNode> predicate)
        {
            if (node == null)
                return null;

            for (var parentToCheck = node.Parent; parentToCheck != null; parentToCheck = parentToCheck.Parent)
            {
                if (predicate(parentToCheck))
                    return parentToCheck;
            }

            return null;
        }

        /// <summary>
        /// Tests node itself first, then its descendants through a stack. Children are pushed in
        /// order, so a node's last child is examined before its earlier siblings, and the match
        /// returned is the first in that order.
        /// </summary>
        public static TreeNode FindDepthFirst(TreeNode node,
            Predicate<TreeNode> predicate)
        {
            if (node == null)
                return null;

            var stack = new Stack<TreeNode>();

            stack.Push(node);

            while (stack.Count > 0)
            {
                var current = stack.Pop();

                if (predicate(current))
                    return current;

                foreach (TreeNode child in current.Nodes)
                    stack.Push(child);
            }

            return null;
        }

        /// <summary>
        /// Level-order search: every node at one depth is tested before any deeper node, so the
        /// shallowest match wins, leftmost within its level.
        /// </summary>
        public static TreeNode FindBreadthFirst(TreeNode node,
            Predicate<TreeNode> predicate)
        {
            var queue = new Queue<TreeNode>();

            queue.Enqueue(node);

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();

                if (predicate(current))
                    return current;

                foreach (TreeNode child in current.Nodes)
                    queue.Enqueue(child);
            }

            return null;
        }

        /// <summary>
        /// Walks up the ancestors of nodeToSearchFor, excluding the node itself, and searches the
        /// whole view tree for a node with equal Content at each step. The nearest ancestor found
        /// wins: its view node is returned and its Content goes to intersectingViewNode. If no
        /// ancestor is present, both outputs are null. Each step is a full depth-first search, so
        /// cost grows with depth times tree size.
        /// </summary>
        public static TreeNode FindIntersectingNode<T>(TreeNode treeToSearchIn,
            IHierarchyTreeNode<T> nodeToSearchFor,
            out T intersectingViewNode)
        where T : class, IHierarchyTreeNode<T>
        {
            for (var parent = (IHierarchyTreeNode<T>)nodeToSearchFor.Parent; parent != null; parent = (IHierarchyTreeNode<T>)parent.Parent)
            {
                var intersection = FindDepthFirst(treeToSearchIn, FindTheNode(parent));

                if (intersection != null)
                {
                    intersectingViewNode = parent.Content;
                    return intersection;
                }
            }

            intersectingViewNode = default;
            return null;
        }


        /// <summary>
        /// Matches view nodes by Equals on Content rather than by reference. Every Tag in the
        /// searched tree must be an IHierarchyTreeNode&lt;T&gt;, or the cast throws.
        /// </summary>
        public static Predicate<TreeNode> FindTheNode<T>(IHierarchyTreeNode<T> nodeToFind)
        where T : class, IHierarchyTreeNode<T>
        {
            Predicate<TreeNode> predicate = treeNode =>
                ((IHierarchyTreeNode<T>)treeNode.Tag).Content.Equals(nodeToFind.Content);

            return predicate;
        }

        /// <summary>
        /// Each popped view node's Tag is cast back to IHierarchyTreeNode&lt;T&gt; to enumerate its
        /// hierarchy children, so creator must set Tag that way. A child rejected by include is
        /// never created or pushed, which prunes its whole subtree. actionTree runs on every
        /// created child but not on the root.
        /// </summary>
        public static TreeNode ToTreeNode<T>(IHierarchyTreeNode<T> root,
            Predicate<IHierarchyTreeNode<T>> include,
            Action<TreeNode> actionTree,
            Func<T, TreeNode> creator)
            where T : class,
                IHierarchyTreeNode<T>
        {
            var stack = new Stack<TreeNode>();
            var viewRoot = creator(root.Content);

            stack.Push(viewRoot);

            while (stack.Count > 0)
            {
                var current = stack.Pop();

                foreach (T child in ((IHierarchyTreeNode<T>)current.Tag).ChildrenEnumerable)
                {
                    if (include(child))
                    {
                        var viewChild = creator(child.Content);

                        actionTree(viewChild);

                        stack.Push(viewChild);

                        // Children are appended in hierarchy order, so sibling order is kept even
                        // though the stack processes subtrees last first.
                        current.Nodes.Add(viewChild);
                    }
                }
            }

            return viewRoot;
        }

        /// <summary>
        /// Records IsExpanded for every node in treeNode's subtree and for each of its ancestors,
        /// keyed by the Content.Value string of the Tag. Dictionary.Add throws on a repeated key,
        /// so Values must be unique across the subtree and the ancestor chain.
        /// </summary>
        public static Dictionary<string, KeyValuePair<T, bool>> GetExpansionMap<T>(TreeNode treeNode)
            where T : class, IHierarchyTreeNode<T>
        {
            var expansionMap = new Dictionary<string, KeyValuePair<T, bool>>();

            Traverse(treeNode, tn =>
            {
                var source = (T)tn.Tag;
                var content = new KeyValuePair<T, bool>(source, tn.IsExpanded);

                // MutableHierarchyNode tags are read through their own interface. Any other tag is
                // cast to IHierarchyTreeNode<HierarchyNode>, and a tag of neither kind throws.
                switch (source)
                {
                    case MutableHierarchyNode _:
                        expansionMap.Add(((IHierarchyTreeNode<MutableHierarchyNode>)source).Content.Value, content);
                        break;
                    default:
                        expansionMap.Add(((IHierarchyTreeNode<HierarchyNode>)source).Content.Value, content);
                        break;
                }
            });

            // Ancestors are recorded too, so MergeExpansionMaps can look up the parents of subtree
            // nodes in this map.
            for (var parent = treeNode.Parent; parent != null; parent = parent.Parent)
            {
                var source = (T)parent.Tag;
                var content = new KeyValuePair<T, bool>(source, parent.IsExpanded);

                switch (source)
                {
                    case MutableHierarchyNode _:
                        expansionMap.Add(((IHierarchyTreeNode<MutableHierarchyNode>)source).Content.Value, content);
                        break;
                    default:
                        expansionMap.Add(((IHierarchyTreeNode<HierarchyNode>)source).Content.Value, content);
                        break;
                }
            }

            return expansionMap;
        }

        /// <summary>
        /// Merge the fromConnection over the fromSource.
        /// </summary>
        public static Dictionary<string, bool> MergeExpansionMaps(Dictionary<string, KeyValuePair<HierarchyNode, bool>> fromSource,
            Dictionary<string, KeyValuePair<MutableHierarchyNode, bool>> fromConnection)
        {
            // With no connection map, the source flags are returned as they are.
            if (fromConnection == null || fromConnection.Count == 0)
                return fromSource.ToDictionary(p => p.Key, p => p.Value.Value);

            // Connection flags are the starting point, so a key present in both maps keeps its
            // connection value.
            var newMap = fromConnection.ToDictionary(p => p.Key, p => p.Value.Value);

            foreach (var kvp in fromSource)
            {
                // Skips keys taken from the connection and keys already written as an ancestor of
                // an earlier source entry, so each key is added once.
                if (newMap.ContainsKey(kvp.Key))
                    continue;

                // For a source-only node, every hierarchy ancestor is written too. An ancestor
                // held in fromConnection becomes true whatever its stored flag. Otherwise it takes
                // its own source flag, which must then exist in fromSource, or the indexer throws.
                // Example: source A(false) over B(true), connection A(false). B is missing, so A
                // is set to true because the connection holds it, and then B is added as true.
                var parent = kvp.Value.Key.Parent;

                while (parent != null)
                {
                    if (newMap.ContainsKey(parent.Content.Value))
                    {
                        /*
                         * If the nodes are present in the root, and are not present
                         * in the connection expansion map, the node should remain
                         * expanded.
                         */
                        newMap[parent.Content.Value] = fromConnection.ContainsKey(parent.Content.Value) || fromSource[parent.Content.Value].Value;
                    }
                    else
                    {
                        newMap.Add(parent.Content.Value, fromConnection.ContainsKey(parent.Content.Value) || fromSource[parent.Content.Value].Value);
                    }

                    parent = parent.Parent;
                }

                newMap.Add(kvp.Key, kvp.Value.Value);
            }

            return newMap;
        }

        /// <summary>
        /// Traverses the tree and expands nodes that are present in the map, and that should be
        /// expanded.
        /// </summary>
        public static void Expand(TreeNode treeNode, Dictionary<string, bool> expansionMap)
        {
            // Applies the map to the subtree first, then to treeNode's view ancestors, which
            // matches the key set GetExpansionMap produces. Every Tag involved must be a
            // MutableHierarchyNode.
            Traverse(treeNode, tn =>
            {
                SetCollapse(expansionMap, tn);
            });

            for (var parent = treeNode.Parent; parent != null; parent = parent.Parent)
            {
                if (expansionMap.ContainsKey(((MutableHierarchyNode)parent.Tag).Value))
                    SetCollapse(expansionMap, parent);
            }
        }

        /// <summary>
        /// A node whose key is absent keeps its current state. A true flag expands the node and a
        /// false flag collapses it.
        /// </summary>
        public static void SetCollapse(Dictionary<string, bool> expansionMap, TreeNode treeNode)
        {
            var node = (MutableHierarchyNode)treeNode.Tag;
            var key = node.Value;

            if (!expansionMap.ContainsKey(key))
                return;

            if (expansionMap[key])
                treeNode.Expand();
            else
                treeNode.Collapse();
        }

        /// <summary>
        /// The text search yields the matching texts and a mutable root. A child is kept only when
        /// its Text is among the matches, and dropping it drops its descendants too. Marked nodes
        /// get foundTextFont. immutableResult selects whether the view is built over
        /// HierarchyNode.CreateRoot(root) or over the mutable root, and the Tag cast in each action
        /// follows that choice.
        /// </summary>
        public static TreeNode Search(string searchPattern, HierarchyNode searchIn, Font foundTextFont, bool immutableResult)
        {
            MutableHierarchyNode root;
            var foundNodes = HierarchyNodeTraverser.FindAll(searchPattern, searchIn, out root);

            TreeNode resultRoot;
            if (immutableResult)
            {
                resultRoot = ToTreeNode(
                    HierarchyNode.CreateRoot(root),
                    n => foundNodes.Contains(n.Content.Text),
                    tn => tn.NodeFont = ((HierarchyNode)tn.Tag).IsMarked ? foundTextFont : tn.NodeFont,
                    CreateTreeNode);
            }
            else
            {
                resultRoot = ToTreeNode(
                    root,
                    n => foundNodes.Contains(n.Content.Text),
                    tn => tn.NodeFont = ((MutableHierarchyNode)tn.Tag).IsMarked ? foundTextFont : tn.NodeFont,
                    CreateTreeNode);
            }

            // Expands every node, not only those CreateTreeNode marked as always expanded.
            resultRoot.ExpandAll();

            return resultRoot;
        }

        /// <summary>
        /// Climbs while the parent has exactly one child and is not selected, then returns the
        /// highest node reached. Example: in R{X{C{D}}, Y}, starting at D climbs to C, then to X,
        /// and stops because R has two children, so X is returned. A node with no qualifying parent
        /// is returned itself.
        /// </summary>
        public static TreeNode FindSingleChildParent(TreeNode treeNode)
        {
            var current = treeNode;

            while (current.Parent != null)
            {
                if (current.Parent.Nodes.Count == 1 && !current.Parent.IsSelected)
                    current = current.Parent;
                else
                    break;
            }

            return current;
        }

        /// <summary>
        /// Stores the hierarchy node in Tag, as ToTreeNode and the expansion helpers require. The
        /// IconId text serves as both image keys, so the icon stays the same when the node is
        /// selected. Nodes flagged IsAlwaysExpanded start expanded.
        /// </summary>
        public static TreeNode CreateTreeNode(MutableHierarchyNode hierarchyNode)
        {
            var treeNode = new TreeNode(hierarchyNode.Text)
            {
                Tag = hierarchyNode,
                ImageKey = hierarchyNode.IconId.ToString(),
                SelectedImageKey = hierarchyNode.IconId.ToString()
            };

            if (hierarchyNode.IsAlwaysExpanded)
                treeNode.Expand();

            return treeNode;
        }

        /// <summary>
        /// Same mapping as the MutableHierarchyNode overload, for immutable nodes.
        /// </summary>
        public static TreeNode CreateTreeNode(HierarchyNode hierarchyNode)
        {
            var treeNode = new TreeNode(hierarchyNode.Text)
            {
                Tag = hierarchyNode,
                ImageKey = hierarchyNode.IconId.ToString(),
                SelectedImageKey = hierarchyNode.IconId.ToString()
            };

            if (hierarchyNode.IsAlwaysExpanded)
                treeNode.Expand();

            return treeNode;
        }
    }
}
