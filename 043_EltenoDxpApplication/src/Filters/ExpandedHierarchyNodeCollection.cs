/*
 * Records which nodes of a hierarchy filter are expanded as a nested dictionary: each entry, keyed
 * by a node value at one level, holds an Expanded flag and a collection of the same type for the
 * level below. Expand, Collapse and IsExpanded follow a value path one level per recursion,
 * creating the missing part of a path and pruning entries that are neither expanded nor hold
 * expanded descendants. CreateView and AddViewNodesFromSearch walk a hierarchy cursor depth-first
 * and use this tree to choose which subtrees to descend into. They append view nodes in pre-order
 * to a chunked list, while a shared path list holds the values from the top level down to the
 * current node. Every cursor MoveDown is paired with a MoveUp so the caller's sibling loop resumes
 * at its own level, and RemoveNodesNotInHierarchy drops entries whose values no longer occur at
 * their level.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Persistence;
using ImmutableCollections = Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// Keys are node values at one level and values carry that node's expanded flag plus the next
	/// level's collection, so a path of N values reaches N levels deep.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal sealed class ExpandedHierarchyNodeCollection : DocumentNodeDictionary<DistinctDataValue, ExpandedHierarchyNode>
	{
        internal ExpandedHierarchyNodeCollection()
        {
        }

        #region Deserialization Constructor

        /// <summary>
        /// Used by serialization to rebuild the collection; the base constructor restores the
        /// stored entries.
        /// </summary>
        private ExpandedHierarchyNodeCollection(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion

        /// <summary>
        /// Returns the Expanded flag of the entry for value at this level and hands back a new
        /// dictionary filled from that entry's children for the next level down. A missing entry
        /// gives false and an empty map, which makes every descendant of that node count as
        /// collapsed too. The tree itself is only read here.
        /// </summary>
        private static bool IsExpanded(Dictionary<DistinctDataValue, ExpandedHierarchyNode> subTreesWithExpandedNode, DistinctDataValue value, out Dictionary<DistinctDataValue, ExpandedHierarchyNode> expandedChildren)
        {
            ExpandedHierarchyNode expandedNode;
            if (!subTreesWithExpandedNode.TryGetValue(value, out expandedNode))
            {
                expandedChildren = new Dictionary<DistinctDataValue, ExpandedHierarchyNode>();
                return false;
            }

            expandedChildren = new Dictionary<DistinctDataValue, ExpandedHierarchyNode>(expandedNode.ExpandedChildren);
            return expandedNode.Expanded;
        }

        /// <summary>
        /// Builds the view for a search result. An optional "All" node comes first, then the
        /// recursive walk starts from the top-level search maps, with the overall score as the
        /// parent score and a threshold of 0. It works on a copy of this collection, starts with an
        /// empty path and treats the top level as having no expanded parent.
        /// </summary>
        internal void AddViewNodesFromSearch(IHierarchyCursor hierarchyCursor, IHierarchyNodeCursor<string> formattedValueCursor, IHierarchyNodeCursorBase keyCursor, bool includeNullValuesInFilter, bool includeAllNode, HierarchyFilterNodeSearchResult searchResult, ChunkedList<HierarchyFilterViewNode> nodeCollection)
	    {
            if (includeAllNode)
            {
                HierarchyNodeId rootNodeId = hierarchyCursor.RootNodeId;

                // The "All" node has index -1, an empty value path and the Leaf type.
                var rootNode = new HierarchyFilterViewNode(Resources.CheckBoxHierarchyFilterAllNodes, -1, rootNodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(Array.Empty<DistinctDataValue>()), HierarchyFilterViewNodeType.Leaf, false, false, false, null);
                nodeCollection.Add(rootNode);
            }

            // With threshold 0, a top-level node becomes a view node only if its score is above 0.
            AddViewNodesFromSearch(hierarchyCursor, formattedValueCursor, keyCursor, includeNullValuesInFilter, searchResult.ChildrenWithDifferentSearchResult, searchResult.ChildrenWithDifferentSearchScores, searchResult.SearchScore, 0, nodeCollection, new Dictionary<DistinctDataValue, ExpandedHierarchyNode>(this), new List<DistinctDataValue>(), false);
	    }

        /// <summary>
        /// Walks the siblings at the cursor's current level and finds each one's score. It looks
        /// first in searchResult, which holds nodes whose subtree result differs, then in
        /// searchScores, and otherwise takes the parent's score. It returns true when it or any
        /// recursive call appended a node; null-value nodes append nothing themselves.
        /// </summary>
        internal static bool AddViewNodesFromSearch(IHierarchyCursor hierarchyCursor, IHierarchyNodeCursor<string> formattedValueCursor, IHierarchyNodeCursorBase keyCursor, bool includeNullValuesInFilter, ImmutableCollections.ImmutableDictionary<DistinctDataValue, HierarchyFilterNodeSearchResult> searchResult, ImmutableCollections.ImmutableDictionary<DistinctDataValue, HierarchyFilterSearchScore> searchScores, int parentSearchScore, int searchScoreThreshhold, ChunkedList<HierarchyFilterViewNode> nodeCollection, Dictionary<DistinctDataValue, ExpandedHierarchyNode> subTreesWithExpandedNode, List<DistinctDataValue> path, bool parentIsExpanded)
        {
            bool viewNodeAdded = false;
            // Queried once, before the loop moves onto the first sibling, and used for every
            // sibling at this level.
            var isLeaf = hierarchyCursor.IsLeaf();
            while (hierarchyCursor.MoveNext())
            {
                // A key that is not valid is treated as null, so DistinctDataValue wraps null for
                // it.
                var underlyingValue = keyCursor.IsCurrentValueValid ? keyCursor.CurrentValueAsObject : null;
                var value = new DistinctDataValue(underlyingValue);
                var formattedValue = formattedValueCursor.CurrentValue;
                var nodeId = hierarchyCursor.Current;
                var nodeIndex = hierarchyCursor.CurrentNodeIndex;
                // Nodes for which ShouldNodeBeExcluded is true never get a view node of their own,
                // but they can still be descended into so that their children are listed.
                var isNullValue = CheckBoxHierarchyFilter.ShouldNodeBeExcluded(includeNullValuesInFilter, underlyingValue);

                int searchScore;
                int childSearchScore;
                ImmutableCollections.ImmutableDictionary<DistinctDataValue, HierarchyFilterNodeSearchResult> childrenWithDifferentSearchResult;
                ImmutableCollections.ImmutableDictionary<DistinctDataValue, HierarchyFilterSearchScore> childrenWithDifferentSearchScores;
                bool childrenAreAllIncludedInSearchResult;
                bool canOptimizeChildrenResult;

                HierarchyFilterNodeSearchResult childSearchResult;
                HierarchyFilterSearchScore childSearchScore2;

                // The node has its own result entry. Its children all count as included only when
                // no child has a different result, and the subtree can be skipped only when, in
                // addition, no child has a different score.
                if (searchResult != null && searchResult.TryGetValue(value, out childSearchResult))
                {
                    childrenWithDifferentSearchResult = childSearchResult.ChildrenWithDifferentSearchResult;
                    searchScore = childSearchResult.SearchScore;
                    childSearchScore = childSearchResult.MinimumChildSearchScore;
                    childrenWithDifferentSearchScores = childSearchResult.ChildrenWithDifferentSearchScores;
                    childrenAreAllIncludedInSearchResult = childrenWithDifferentSearchResult == null || childrenWithDifferentSearchResult.Count == 0;
                    canOptimizeChildrenResult = childrenAreAllIncludedInSearchResult && (childrenWithDifferentSearchScores == null || childrenWithDifferentSearchScores.Count == 0);
                }
                else if (searchScores != null && searchScores.TryGetValue(value, out childSearchScore2))
                {
                    searchScore = childSearchScore2.Value;
                    childSearchScore = childSearchScore2.MinimumChildSearchScore;
                    childrenWithDifferentSearchResult = null;
                    childrenWithDifferentSearchScores = childSearchScore2.ChildrenWithDifferentSearchScores;
                    childrenAreAllIncludedInSearchResult = true;
                    canOptimizeChildrenResult = childrenWithDifferentSearchScores == null || childrenWithDifferentSearchScores.Count == 0;
                }
                else
                {
                    // With no entry, the node and its whole subtree take the parent's score and
                    // nothing below it differs.
                    searchScore = parentSearchScore;
                    childSearchScore = searchScore;
                    childrenWithDifferentSearchResult = null;
                    childrenWithDifferentSearchScores = null;
                    childrenAreAllIncludedInSearchResult = true;
                    canOptimizeChildrenResult = true;
                }

                // A node is a view node when its whole subtree is included and its score is above
                // the threshold. For example, a score of 3 passes a threshold of 2 but fails a
                // threshold of 3.
                var isViewNode = (childrenAreAllIncludedInSearchResult && searchScore > searchScoreThreshhold);

                // A node is emitted when it is a view node, when its parent is expanded (then
                // every sibling is shown), or when something below it differs and must be
                // inspected. Otherwise the node and its subtree are left out.
                if (isViewNode || parentIsExpanded || !canOptimizeChildrenResult)
                {
                    // Pushed here and popped just before the end of this block, so path always
                    // holds the values from the top level down to the current node.
                    path.Add(value);
                    // Snapshot of the current path, since path keeps changing while the walk
                    // continues.
                    ImmutableCollections.ImmutableList<DistinctDataValue> currentPath = new ImmutableCollections.ImmutableList<DistinctDataValue>(path);
                    if (isLeaf)
                    {
                        // no children, just add leaf
                        if (!isNullValue)
                        {
                            HierarchyFilterViewNode node = new HierarchyFilterViewNode(formattedValue, nodeIndex, nodeId, currentPath, HierarchyFilterViewNodeType.Leaf, false, isViewNode, false, null);
                            nodeCollection.Add(node);
                            viewNodeAdded = true;
                        }
                    }
                    else
                    {
                        Dictionary<DistinctDataValue, ExpandedHierarchyNode> childrenWithExpandedNode;
                        bool isExpanded = IsExpanded(subTreesWithExpandedNode, value, out childrenWithExpandedNode);
                        // The node is descended into when it is expanded, when its children's
                        // results or scores differ, or when it is a null-value node whose children
                        // are shown in its place.
                        if (isExpanded || !canOptimizeChildrenResult || isNullValue)
                        {
                            // we don't know all the subHierarchy, or our parent did not include all of it
                            if (!isNullValue)
                            {
                                var node = new HierarchyFilterViewNode(formattedValue, nodeIndex, nodeId, currentPath, HierarchyFilterViewNodeType.InnerNode, isExpanded, isViewNode, false, null);
                                nodeCollection.Add(node);
                                viewNodeAdded = true;
                            }

                            // The children's threshold is the lower of this node's score and its
                            // minimum child score. For example, a score of 5 with a minimum child
                            // score of 2 gives a threshold of 2. A child with no entry then
                            // inherits 5 and becomes a view node, while a child scoring 2 does
                            // not.
                            int minimumSearchScore = Math.Min(searchScore, childSearchScore);
                            hierarchyCursor.MoveDown();
                            // isExpanded is passed as parentIsExpanded, so every child of an
                            // expanded node is emitted whatever its score.
                            bool isAnyChildViewNode = AddViewNodesFromSearch(hierarchyCursor, formattedValueCursor, keyCursor, includeNullValuesInFilter, childrenWithDifferentSearchResult, childrenWithDifferentSearchScores, searchScore, minimumSearchScore, nodeCollection, childrenWithExpandedNode, path, isExpanded);
                            viewNodeAdded |= isAnyChildViewNode;
                            hierarchyCursor.MoveUp();

                            // When the recursion appended nothing, the inner node added just above
                            // is still the last item. RemoveLast swaps it for a leaf that is not
                            // expanded.
                            if (!isNullValue && !isAnyChildViewNode)
                            {
                                // no child is a node view node. We cannot have inner nodes without leaves in the view
								nodeCollection.RemoveLast();
                                var node = new HierarchyFilterViewNode(formattedValue, nodeIndex, nodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(path), HierarchyFilterViewNodeType.Leaf, false, isViewNode, false, null);
                                nodeCollection.Add(node);
                            }
                        }
                        else
                        {
                            // we are not expanded and all of our children have the same search result as us
                            var currentNodeType = includeNullValuesInFilter || HasCurrentNodeValidDesendants(hierarchyCursor, keyCursor) ? HierarchyFilterViewNodeType.InnerNode : HierarchyFilterViewNodeType.Leaf;
                            // InnerNode when null values are included or some descendant holds a
                            // value that is not a null cube value. A subtree made only of null
                            // cube values is shown as a Leaf.
                            HierarchyFilterViewNode node = new HierarchyFilterViewNode(formattedValue, nodeIndex, nodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(path), currentNodeType, false, isViewNode, false, null);
                            nodeCollection.Add(node);
                            viewNodeAdded = true;
                        }
                    }
                    // Pops the value pushed above, so siblings see the same parent path.
                    path.RemoveAt(path.Count - 1);
                }
            }
            return viewNodeAdded;
        }

        /// <summary>
        /// Follows the path through existing entries; a missing entry at any level makes this a
        /// no-op. At the target, the entry is removed if it has no expanded children; otherwise
        /// only its flag is cleared, so expanded descendants stay recorded. On the way back, an
        /// intermediate entry left with no children and not expanded is removed too. For example,
        /// collapsing [A,B], where A is not expanded and holds only B, removes both B and A.
        /// </summary>
        internal void Collapse(IList<DistinctDataValue> nodePath, int index)
        {
            DistinctDataValue nodeValue = nodePath[index];

            ExpandedHierarchyNode expandedNode;
            if (!this.TryGetValue(nodeValue, out expandedNode))
            {
                return;
            }

            if (index == nodePath.Count - 1)
            {
                if (expandedNode.ExpandedChildren.Count == 0)
                {
                    this.Remove(nodeValue);
                }
                else
                {
                    expandedNode.Expanded = false;
                }
                return;
            }

            expandedNode.ExpandedChildren.Collapse(nodePath, index + 1);
            if (expandedNode.ExpandedChildren.Count == 0 && !expandedNode.Expanded)
            {
                this.Remove(nodeValue);
            }
        }

        /// <summary>
        /// Builds the view without a search. It returns the flat node list together with the ids of
        /// nodes whose children were not available.
        /// </summary>
        internal static HierarchyFilterView CreateView(IHierarchyCursor hierarchyCursor, IHierarchyNodeCursor<string> formattedValueCursor, IHierarchyNodeCursorBase keyCursor, bool includeNullValuesInFilter, bool includeAllNode, Dictionary<DistinctDataValue, ExpandedHierarchyNode> expandedNodes)
        {
            ChunkedList<HierarchyFilterViewNode> filterNodes = new ChunkedList<HierarchyFilterViewNode>();
            List<HierarchyNodeId> subtreesWithMissingDescendants = new List<HierarchyNodeId>();
            List<DistinctDataValue> currentPath = new List<DistinctDataValue>();

            if (includeAllNode)
            {
                var rootNodeId = hierarchyCursor.RootNodeId;
                // currentPath is still empty here, so the "All" node gets an empty path.
                var rootNode = new HierarchyFilterViewNode(Resources.CheckBoxHierarchyFilterAllNodes, -1, rootNodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(currentPath), HierarchyFilterViewNodeType.Leaf, false, false, false, null);

                filterNodes.Add(rootNode);
            }
            ViewHandleError error;
            bool queryTruncated;
            // When the top level is not available, a single empty-text Leaf is added under the
            // parent node id. Without an error it is flagged as missing and its id is recorded;
            // with an error it carries that error and the truncation flag instead.
            if (hierarchyCursor.IsSubHierarchyMissing(out error, out queryTruncated))
            {
                var rootNodeId = hierarchyCursor.ParentNodeId;
                
                if (error == null)
                {
                    subtreesWithMissingDescendants.Add(rootNodeId);

                    var node = new HierarchyFilterViewNode(String.Empty, -1, rootNodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(currentPath), HierarchyFilterViewNodeType.Leaf, false, false, true, null);
                    filterNodes.Add(node);
                }
				else
                {
                    var node = new HierarchyFilterViewNode(String.Empty, -1, rootNodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(currentPath), HierarchyFilterViewNodeType.Leaf, false, false, queryTruncated, error);
                    filterNodes.Add(node);
                }
            }
            else
            {
                // expandedNodes is passed directly; the walk only reads it through IsExpanded.
                AddViewNodes(hierarchyCursor, formattedValueCursor, keyCursor, includeNullValuesInFilter, filterNodes, subtreesWithMissingDescendants, expandedNodes, currentPath);
            }
            return new HierarchyFilterView(filterNodes, subtreesWithMissingDescendants);
        }

        /// <summary>
        /// Plain depth-first walk over the siblings at the current level. It descends into expanded
        /// nodes and null-value nodes and records the ids of subtrees whose children are not
        /// available. It returns true when it or any recursive call appended a node.
        /// </summary>
        private static bool AddViewNodes(IHierarchyCursor hierarchyCursor, IHierarchyNodeCursor<string> formattedValueCursor, IHierarchyNodeCursorBase keyCursor, bool includeNullValuesInFilter, ChunkedList<HierarchyFilterViewNode> nodeCollection, List<HierarchyNodeId> partialSubHierarchies, Dictionary<DistinctDataValue, ExpandedHierarchyNode> subTreesWithExpandedNode, List<DistinctDataValue> path)
        {
            bool viewNodeAdded = false;
            while (hierarchyCursor.MoveNext())
            {
                var underlyingValue = keyCursor.IsCurrentValueValid ? keyCursor.CurrentValueAsObject : null;
                var value = new DistinctDataValue(underlyingValue);
                var formattedValue = formattedValueCursor.CurrentValue;
                var nodeId = hierarchyCursor.Current;
                var nodeIndex = hierarchyCursor.CurrentNodeIndex;
                // Pushed for every sibling and popped at the end of the loop body.
                path.Add(value);
                var isNullValue = CheckBoxHierarchyFilter.ShouldNodeBeExcluded(includeNullValuesInFilter, underlyingValue);

                // Unlike the search walk, IsLeaf is checked for each node here.
                if (hierarchyCursor.IsLeaf() )
                {
                    // no children, just add leaf
                    if (!isNullValue)
                    {
                        HierarchyFilterViewNode node = new HierarchyFilterViewNode(formattedValue, nodeIndex, nodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(path), HierarchyFilterViewNodeType.Leaf, false, false, false, null);
                        nodeCollection.Add(node);
                        viewNodeAdded = true;
                    }
                }
                else
                {
					Dictionary<DistinctDataValue, ExpandedHierarchyNode> childrenWithExpandedNode;
                    // Null-value nodes are descended into even when collapsed, because their
                    // children are listed in their place.
                    if (IsExpanded(subTreesWithExpandedNode, value, out childrenWithExpandedNode) || isNullValue)
                    {
                        // Paired with the MoveUp after this block, which runs in both the missing
                        // and the loaded branch.
                        hierarchyCursor.MoveDown();
                        ViewHandleError error;
                        bool queryTruncated;
                        // Children were not loaded. Without an error, an expanded inner node
                        // flagged as missing is added and its id is recorded in
                        // partialSubHierarchies. With an error, an expanded inner node is followed
                        // by an empty-text leaf that carries the error and the truncation flag.
                        if (hierarchyCursor.IsSubHierarchyMissing(out error, out queryTruncated))
                        {
							if (error == null)
							{
								var node = new HierarchyFilterViewNode(formattedValue, nodeIndex, nodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(path), HierarchyFilterViewNodeType.InnerNode, true, false, true, null);
								nodeCollection.Add(node);
								viewNodeAdded = true;
								partialSubHierarchies.Add(nodeId);
							}
							else
                            {
                                var innerNode = new HierarchyFilterViewNode(formattedValue, nodeIndex, nodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(path), HierarchyFilterViewNodeType.InnerNode, true, false, false, null);
                                nodeCollection.Add(innerNode);

								var leafNode = new HierarchyFilterViewNode(String.Empty, nodeIndex, nodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(path), HierarchyFilterViewNodeType.Leaf, false, false, queryTruncated, error);
								nodeCollection.Add(leafNode);

								viewNodeAdded = true;
							}
						}
                        else
                        {
                            if (!isNullValue)
                            {
                                var node = new HierarchyFilterViewNode(formattedValue, nodeIndex, nodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(path), HierarchyFilterViewNodeType.InnerNode, true, false, false, null);
                                nodeCollection.Add(node);
                                viewNodeAdded = true;
                            }

                            // Recurses with the children map that IsExpanded copied for this node.
                            bool isAnyChildViewNode = AddViewNodes(hierarchyCursor, formattedValueCursor, keyCursor, includeNullValuesInFilter, nodeCollection, partialSubHierarchies, childrenWithExpandedNode, path);
                            viewNodeAdded |= isAnyChildViewNode;
                            
                            // When nothing was appended below, the inner node added just above is
                            // still last, so it is replaced by a leaf that is not expanded.
                            if (!isNullValue && !isAnyChildViewNode)
                            {
                                // no child is a node view node
                                // we cannot have inner nodes without leaves in the view
                                nodeCollection.RemoveLast();
                                var node = new HierarchyFilterViewNode(formattedValue, nodeIndex, nodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(path), HierarchyFilterViewNodeType.Leaf, false, false, false, null);
                                nodeCollection.Add(node);
                            }
                        }
                        hierarchyCursor.MoveUp();
                    }
                    else
                    {
                        // not visited, so we do not know if we should make this node and inner node or leaf
                        var currentNodeType = includeNullValuesInFilter || HasCurrentNodeValidDesendants(hierarchyCursor, keyCursor) ? HierarchyFilterViewNodeType.InnerNode : HierarchyFilterViewNodeType.Leaf;
                        // A collapsed node is not visited. It becomes an InnerNode if null values
                        // are included or a valid descendant exists, and a Leaf otherwise.
                        HierarchyFilterViewNode node = new HierarchyFilterViewNode(formattedValue, nodeIndex, nodeId, new ImmutableCollections.ImmutableList<DistinctDataValue>(path), currentNodeType, false, false, false, null);
                        nodeCollection.Add(node);
                        viewNodeAdded = true;
                    }
                }
                path.RemoveAt(path.Count - 1);
            }
            return viewNodeAdded;
        }

        /// <summary>
        /// Follows existing entries along the path and sets the flag on the last one. At the first
        /// missing level, ExpandPath creates the rest of the chain. For example, with only A
        /// stored, expanding [A,B,C] finds A, then creates B (not expanded) holding C (expanded).
        /// Entries that already exist along the way keep their flags.
        /// </summary>
        internal void Expand(IList<DistinctDataValue> nodePath, int index)
        {
            DistinctDataValue nodeValue = nodePath[index];

            ExpandedHierarchyNode expandedNode;
            if (this.TryGetValue(nodeValue, out expandedNode))
            {
                if (index == nodePath.Count - 1)
                {
                    expandedNode.Expanded = true;
                    return;
                }
                expandedNode.ExpandedChildren.Expand(nodePath, index + 1);
            }
            else
            {
               ExpandPath(nodePath, index);
               return;
            }
        }

        /// <summary>
        /// True only when every value of the path has an entry and the entry for the last value is
        /// flagged. The flags of intermediate entries are not checked.
        /// </summary>
        internal bool IsExpanded(IList<DistinctDataValue> nodePath, int index)
        {
            DistinctDataValue nodeValue = nodePath[index];
            ExpandedHierarchyNode expandedNode;
            if (!this.TryGetValue(nodeValue, out expandedNode))
            {
                return false;
            }

            if (index == nodePath.Count - 1)
            {
                return expandedNode.Expanded;
            }

            return expandedNode.ExpandedChildren.IsExpanded(nodePath, index + 1);
        }

        /// <summary>
        /// Moves into the children, checks them and moves back up, so the caller's cursor stays on
        /// the same node.
        /// </summary>
        internal static bool HasCurrentNodeValidDesendants(IHierarchyCursor hierarchyCursor, IHierarchyNodeCursorBase keyCursor)
        {
            hierarchyCursor.MoveDown();
            bool hasValidValues = HasValidDescendants(hierarchyCursor, keyCursor);
            hierarchyCursor.MoveUp();
            return hasValidValues;
        }

        /// <summary>
        /// Depth-first search that stops at the first value that is not a null cube value. A null
        /// cube value does not count, but its subtree is still searched. A level that is not
        /// available counts as having valid descendants, because its contents are unknown.
        /// </summary>
        internal static bool HasValidDescendants(IHierarchyCursor hierarchyCursor, IHierarchyNodeCursorBase keyCursor)
        {
            if (hierarchyCursor.IsSubHierarchyMissing())
            {
                return true;
            }
            while (hierarchyCursor.MoveNext())
            {
                var underlyingValue = keyCursor.IsCurrentValueValid ? keyCursor.CurrentValueAsObject : null;

                if (!CheckBoxHierarchyFilter.IsValueNullValueFromCube(underlyingValue))
                {
                    return true;
                }
                
                if (!hierarchyCursor.IsLeaf() && HasCurrentNodeValidDesendants(hierarchyCursor, keyCursor))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a key cursor and a hierarchy cursor over the column and prunes recursively; the
        /// hierarchy cursor is disposed by the using block. Invalid metadata first clears every
        /// entry.
        /// </summary>
        public void RemoveNodesNotInHierarchy(IHierarchyColumnImpl hierarchyColumnImpl)
        {
            if (!hierarchyColumnImpl.MetaData.IsValid)
            {
                this.Clear();
            }

            IHierarchyCursorBuilder cursorBuilder = hierarchyColumnImpl.CreateHierarchyCursorBuilder();

            IHierarchyNodeCursorBase keyCursor = cursorBuilder.CreateKeys();
            using(IHierarchyCursor hierarchyCursor = cursorBuilder.Build())
            {
                this.RemoveNodesNotInHierarchy(hierarchyCursor, keyCursor);
            }
        }

        /// <summary>
        /// If this level is not available, every entry is kept, because presence cannot be decided.
        /// Otherwise each value seen is struck from a copy of the keys, entries found at this level
        /// are pruned recursively one level down, and whatever remains after the whole sibling list
        /// has been seen is removed.
        /// </summary>
        internal void RemoveNodesNotInHierarchy(IHierarchyCursor hierarchyCursor, IHierarchyNodeCursorBase keyCursor)
        {
            if (hierarchyCursor.IsSubHierarchyMissing())
            {
                return;
            }

            HashSet<DistinctDataValue> removeCandidates = new HashSet<DistinctDataValue>(this.Keys);

            // Queried once before the loop; when it is true, no entry at this level is recursed
            // into.
            var isLeaf = hierarchyCursor.IsLeaf();
            while (hierarchyCursor.MoveNext())
            {
                var underlyingValue = keyCursor.IsCurrentValueValid ? keyCursor.CurrentValueAsObject : null;
                var value = new DistinctDataValue(underlyingValue);

                removeCandidates.Remove(value);
                
                if(!isLeaf)
                {
                    ExpandedHierarchyNode expandedNode;
                    if (this.TryGetValue(value, out expandedNode))
                    {
                        hierarchyCursor.MoveDown();
                        expandedNode.ExpandedChildren.RemoveNodesNotInHierarchy(hierarchyCursor, keyCursor);
                        hierarchyCursor.MoveUp();
                    }
                }
            }
            
            foreach (var oldValue in removeCandidates)
            {
                this.Remove(oldValue);
            }
        }

        /// <summary>
        /// Returns a duplicate produced by the document model's DuplicateSubtree.
        /// </summary>
        public ExpandedHierarchyNodeCollection Clone()
		{
            return this.DuplicateSubtree<ExpandedHierarchyNodeCollection>();
		}

        /// <summary>
        /// Creates a fresh chain from index onward: intermediate entries are not expanded and only
        /// the last value's entry is. It runs only after a lookup miss at this level, and deeper
        /// levels are new and empty, so each Add goes into a level that lacks that key.
        /// </summary>
        private void ExpandPath(IList<DistinctDataValue> nodePath, int index)
        {
            DistinctDataValue nodeValue = nodePath[index];

			ExpandedHierarchyNode node;
            if (index < nodePath.Count - 1)
            {
                node = new ExpandedHierarchyNode(false);
                this.Add(nodeValue, node);
                node.ExpandedChildren.ExpandPath(nodePath, index + 1);
                return;
            }
			
			node = new ExpandedHierarchyNode(true);
			this.Add(nodeValue, node);
		}

		/// <summary>
		/// Exposes the base dictionary's property names under this type and adds none of its own.
		/// </summary>
		public abstract class PropertyNames : DocumentNodeDictionary<DistinctDataValue, ExpandedHierarchyNode>.PropertyNames
		{
			/// <exclude/>
			protected PropertyNames()
			{ }
		}
	}
}
