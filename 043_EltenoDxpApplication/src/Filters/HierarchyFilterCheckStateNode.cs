/*
 * Records which members of a multi-level hierarchy are checked in a filter as a tree of nodes.
 * Each node stores only whether its state is flipped relative to its parent, so a node's effective
 * state is the XOR of the flags along its path. Check, Uncheck, ApplyToNegatedPath,
 * ApplySearchResult and SetCheckStateFromUncheckedNodes walk a value path or a search-result tree
 * and edit flags; the last three also remove children that add nothing. ComputeFilteredRows turns
 * the tree into a Selection. It uses either an XOR-chained IN/NOT IN query, a query built by the
 * child collection for external tables, or a positive query built against a hierarchy cursor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Text;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// The serialization constructor and GetObjectData below must keep reading and writing the same
    /// property names.
    /// </summary>
    [Serializable, PersistenceVersion(14, 0),DoNotUseOutsideAssembly]
    internal sealed class HierarchyFilterCheckStateNode : DocumentNode
    {
        /// <summary>
        /// Public name of the flag property, used when creating and serializing it.
        /// </summary>
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames(){}

            internal static readonly PropertyName IsCheckStateDifferentFromParent = CreatePropertyName("IsCheckStateDifferentFromParent");
        }

        /// <summary>
        /// Name of the Children property, kept private so only this class refers to it.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames(){}

            public static readonly PropertyName Children = CreatePropertyName("Children");
        }

        /// <summary>
        /// true means this node's check state is the opposite of its parent's; false means it
        /// follows the parent's state.
        /// </summary>
        private readonly UndoableProperty<bool> isCheckStateDifferentFromParent;
        /// <summary>
        /// Child nodes keyed by the member value one level down. It is created as a read-only
        /// property, so the collection object itself is never replaced, only edited.
        /// </summary>
        private readonly HierarchyFilterCheckStateNodeCollection children;

        /// <summary>
        /// Both settings are read once when the type is initialized, so later changes to them are
        /// not seen; ComputeFilteredRows combines them.
        /// </summary>
        private static readonly bool UsePositiveQueries = Elteno.Dxp.Application.Properties.Settings.Default.Filters_UsePositiveQueries;
        private static readonly bool UsePositiveQueriesForCubes = Elteno.Dxp.Application.Properties.Settings.Default.Filters_UsePositiveQueriesForCubes;

        /// <summary>
        /// A new node starts with no children. Passing true makes it the opposite of its parent, as
        /// BuildCheckStatePath does for the last node of a path.
        /// </summary>
        public HierarchyFilterCheckStateNode(bool isCheckStateDifferentFromParent)
        {
            CreateProperty(PropertyNames.IsCheckStateDifferentFromParent, out this.isCheckStateDifferentFromParent, isCheckStateDifferentFromParent);
            CreateReadOnlyProperty(PrivatePropertyNames.Children, new HierarchyFilterCheckStateNodeCollection(), out this.children);
        }


        /// <summary>
        /// Restores the Children collection and the flag under the same property names that
        /// GetObjectData writes.
        /// </summary>
        private HierarchyFilterCheckStateNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Children, out this.children);
            
            DeserializeProperty(info, context, PropertyNames.IsCheckStateDifferentFromParent, out this.isCheckStateDifferentFromParent);
        }

        internal bool IsCheckStateDifferentFromParent
        {
            get
            {
                return this.isCheckStateDifferentFromParent.Value;
            }
            set
            {
                this.isCheckStateDifferentFromParent.Value = value;
            }
        }

        /// <summary>
        /// Returned directly, so callers edit this node's overrides in place.
        /// </summary>
        public HierarchyFilterCheckStateNodeCollection Children
        {
            get
            {
                return this.children;
            }
        }

        /// <summary>
        /// True exactly when IsNodeRedundant is false: a flipped flag or any child means this
        /// subtree changes something relative to its parent.
        /// </summary>
        public bool ModifiedSymbols
        {
            get 
            {
                if (this.IsCheckStateDifferentFromParent)
                {
                    return true;
                }
                return this.Children.Count > 0;
            }
        }

        /// <summary>
        /// Writes base state, then the children and the flag, matching what the serialization
        /// constructor reads back.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            
            this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Children, this.children);
            
            this.SerializeProperty(info, context, this.isCheckStateDifferentFromParent);
        }

        /// <summary>
        /// The result is relative to this node's parent: the child collection's answer for the rest
        /// of the path is XORed with this node's flag. A null from the collection passes through
        /// unchanged. For example, flag true with an answer of false returns true, while true with
        /// true returns false.
        /// </summary>
        public bool? IsNodeChecked(IList<DistinctDataValue> nodePath, int index)
        {
            bool isSelf = IsCheckStateDifferentFromParent;
            bool? isChildChecked = Children.IsNodeChecked(nodePath, index);
            if (!isChildChecked.HasValue)
            {
                return null;
            }

            return isSelf ^ isChildChecked.Value;
        }

        /// <summary>
        /// Sets this subtree to the flipped state relative to its parent and drops every child
        /// override, so no descendant differs from this node.
        /// </summary>
        public void UncheckSubTree()
        {
            IsCheckStateDifferentFromParent = true;
            Children.Clear();
        }

        public void CheckSubTree()
        {
            IsCheckStateDifferentFromParent = false;
            Children.Clear();
        }

        /// <summary>
        /// index is the position in nodePath of the key below this node; reaching the end means
        /// this node itself is the target. Child flags are stored relative to this node, so under a
        /// flipped node an uncheck becomes a check in the child collection's terms. Check does the
        /// reverse.
        /// </summary>
        public void Uncheck(IList<DistinctDataValue> nodePath, int index)
        {
            if (index == nodePath.Count)
            {
                this.UncheckSubTree();
                return;
            }
            if (IsCheckStateDifferentFromParent)
            {
                // If state is default, do nothing. Children should and will inherit
                // using the internal mechanics of the tree.
                // if state is inverse, all checked children has to be changed. However,
                // we don't know which subtree to look in so we look in all.
                Children.Check(nodePath, index);
            }
            else
            {
                // This node follows its parent, so the request passes down unchanged.
                Children.Uncheck(nodePath, index);
            }
        }

        /// <summary>
        /// Mirrors Uncheck: the end of the path makes this subtree follow its parent; otherwise the
        /// request is flipped or passed on according to this node's flag.
        /// </summary>
        public void Check(IList<DistinctDataValue> nodePath, int index)
        {
            if (index == nodePath.Count)
            {
                CheckSubTree();
                return;
            }
            if (this.IsCheckStateDifferentFromParent)
            {
                // If state is inverse, do nothing. Children should and will inherit
                // using the internal mechanics of the tree.
                // if state is default, all unchecked children has to be changed. However,
                // we don't know which subtree to look in so we look in all.
                this.Children.Uncheck(nodePath, index);
            }
            else
            {
                this.Children.Check(nodePath, index);
            }
        }

        /// <summary>
        /// Within this subtree, every node ends up with the state given by uncheck, except the
        /// subtree at the end of nodePath, which keeps its previous effective state. Children off
        /// the path are removed so they follow their parent. uncheck is relative to this node's
        /// parent, and recursive calls pass false so each child follows this node. An index equal
        /// to the path length changes nothing.
        /// </summary>
        public void ApplyToNegatedPath(IList<DistinctDataValue> nodePath, bool uncheck, int index)
        {
            if (index == nodePath.Count)
            {
                return;
            }

            // The key for this level; only the child with this key survives the loops below.
            DistinctDataValue distinctValueToCheck = nodePath[index];

            // This node already has the requested flag, so only the children need trimming, and
            // the path child is asked to follow this node from here down.
            if (this.IsCheckStateDifferentFromParent == uncheck)
            {
                // check the node and all its children recursively. Note that the nodePath
                // is sorted so we can spare various lookups in recursive calls.
                foreach (KeyValuePair<DistinctDataValue, HierarchyFilterCheckStateNode> keyValuePair in new Dictionary<DistinctDataValue, HierarchyFilterCheckStateNode>(this.Children))
                {
                    var distinctValue = keyValuePair.Key;
                    if (!distinctValueToCheck.Equals(distinctValue))
                    {
                        this.Children.Remove(distinctValue);
                        continue; 
                    }

                    var subNode = keyValuePair.Value;
                    // The path child may end up following this node with no children; it is then
                    // dropped as redundant.
                    subNode.ApplyToNegatedPath(nodePath, false, index + 1);
                    if (subNode.IsNodeRedundant())
                    {
                        this.Children.Remove(distinctValue); // prune any sub-trees below this node that will be redundant
                    }
                }
            }
            else
            {
                // Changing this node's flag changes the effective state of everything below it,
                // which the loop compensates for on the path child.
                this.IsCheckStateDifferentFromParent = uncheck;

                // A copy is enumerated because Children is modified inside the loop.
                Dictionary<DistinctDataValue, HierarchyFilterCheckStateNode> clone = new Dictionary<DistinctDataValue, HierarchyFilterCheckStateNode>(this.Children);
                var found = false;
                foreach (KeyValuePair<DistinctDataValue, HierarchyFilterCheckStateNode> keyValuePair in clone)
                {
                    var distinctValue = keyValuePair.Key;
                    if (!distinctValueToCheck.Equals(distinctValue))
                    {
                        this.Children.Remove(distinctValue);
                        continue;
                    }

                    found = true;
                    var subNode = keyValuePair.Value;
                    // Toggling keeps the path child's effective state unchanged now that this
                    // node's flag has changed.
                    subNode.IsCheckStateDifferentFromParent = !subNode.IsCheckStateDifferentFromParent;
                    if (subNode.IsNodeRedundant())
                    {
                        this.Children.Remove(distinctValue); // prune any sub-trees below this node that will be redundant
                        continue;
                    }

                    subNode.ApplyToNegatedPath(nodePath, false, index + 1);
                    if (subNode.IsNodeRedundant())
                    {
                        this.Children.Remove(distinctValue); // prune any sub-trees below this node that will be redundant
                    }
                }

                // With no child for the path key, that member used to follow this node's old
                // state. BuildCheckStatePath adds a chain whose intermediate nodes follow this
                // node and whose last node is flipped, so the end of the path keeps its old state.
                // Example: path [a,b], this node following with no children, uncheck true: this
                // node becomes flipped, a follows it, b is flipped back.
                if (!found)
                {
                    this.Children.Add(distinctValueToCheck, BuildCheckStatePath(nodePath, index + 1));
                }
            }
        }

        /// <summary>
        /// Builds the query used for non-external tables. It holds one clause per level that has
        /// flipped descendants, each testing the level's key tuple against the tuples collected for
        /// that level. selectionComplexity grows by one per clause.
        /// </summary>
        private void BuildQuery(string[] levelExpressions, DataType[] levelDataTypes, StringBuilder whereQuery, ref int selectionComplexity)
        {
            var numLevels = levelExpressions.Length;
            var levelQueries = new StringBuilder[numLevels];
            for (var levelIndex = 0; levelIndex < numLevels; levelIndex++)
            {
                levelQueries[levelIndex] = new StringBuilder();
            }

            // Fills one tuple set per level; each flipped descendant appends its key path to the
            // set for its depth.
            Children.GenerateTuples(levelDataTypes, levelQueries, new List<DistinctDataValue>());

            // build the source part, e.g. (X,Y{1..N})
            var sourceParts = new string[numLevels];
            // sourceParts[i] holds the first i+1 level expressions in braces, so with levels X and
            // Y it holds {X} and then {X,Y}.
            var currentQuery = new StringBuilder();
            currentQuery.Append("{");
            var node = string.Empty;
            for (var index = 0; index < numLevels; index++)
            {
                currentQuery.Append(node);
                node = ",";
                currentQuery.Append(levelExpressions[index]);
                sourceParts[index] = currentQuery.ToString() + "}";
            }

            // build the complete selected part for each level, e.g. (X,Y{1..N}) in ({'a','b'},{1,7,3}) 
            var separator = string.Empty;
            // Only the first clause depends on this node. If it follows its parent, rows under
            // flipped descendants are excluded with NOT IN; if it is flipped, they are included
            // with IN. Later clauses use IN and are joined by XOR, so each deeper flip toggles its
            // rows again.
            var inOperation = IsCheckStateDifferentFromParent ? " IN (" : " NOT IN (";
            for (var index = 0; index < numLevels; index++)
            {
                var tupleSet = levelQueries[index];
                // Levels with no tuples are skipped; if all are empty, whereQuery stays empty and
                // the caller falls back to a full or empty selection. Example: root following, a
                // flipped, a/b flipped gives {X} NOT IN (a) XOR {X,Y} IN (a,b), keeping rows (a,b)
                // and (d,any) but dropping (a,c).
                if (tupleSet.Length > 0)
                {
                    selectionComplexity++;
                    whereQuery.Append(separator);
                    separator = " XOR ";
                    whereQuery.Append(sourceParts[index]);
                    whereQuery.Append(inOperation);
                    inOperation = " IN (";
                    whereQuery.Append(tupleSet);
                    whereQuery.Append(")");
                }
            }
        }

        /// <summary>
        /// True only for a flipped node with no overrides below, the one case where every row in
        /// the subtree is known to share the flipped state.
        /// </summary>
        public bool HasNoCheckedChildren()
        {
            // Only set this node to unchecked if we know for sure that no children will be checked
            return this.IsCheckStateDifferentFromParent && this.Children.Count == 0;
        }

        /// <summary>
        /// A node that follows its parent and has no children changes nothing, so callers remove
        /// such nodes to keep the tree minimal.
        /// </summary>
        public bool IsNodeRedundant()
        {
            return !this.IsCheckStateDifferentFromParent && this.Children.Count == 0;
        }

        public void RemoveNodesNotInHierarchy(IHierarchyColumnImpl hierarchyColumnImpl)
        {
            // Children are cleared for invalid metadata, and the cursor walk below is skipped.
            if (!hierarchyColumnImpl.MetaData.IsValid)
            {
                this.Children.Clear();
                return;
            }
            // The key cursor is created from the builder before Build is called. The built cursor
            // is disposed by the using block once the child collection has walked it.
            IHierarchyCursorBuilder hierarchyCursorBuilder = hierarchyColumnImpl.CreateHierarchyCursorBuilder();
            IHierarchyNodeCursorBase keyCursor = hierarchyCursorBuilder.CreateKeys();
            using (IHierarchyCursor hierarchyCursor = hierarchyCursorBuilder.Build())
            {
                RemoveNodesNotInHierarchy(hierarchyCursor, keyCursor);
            }
        }

        /// <summary>
        /// Overload for callers that already hold both cursors; it leaves disposing them to the
        /// caller.
        /// </summary>
        public void RemoveNodesNotInHierarchy(IHierarchyCursor hierarchyCursor, IHierarchyNodeCursorBase keyCursor)
        {
            this.Children.RemoveNodesNotInHierarchy(hierarchyCursor, keyCursor);
        }

        /// <summary>
        /// Builds a fresh chain for nodePath from index on, in which every node follows its parent
        /// except the last, which is flipped. For path [a,b] and index 0 it returns a following
        /// node with child a, itself following, whose child b is flipped. With index equal to the
        /// count it returns a single flipped node.
        /// </summary>
        public static HierarchyFilterCheckStateNode BuildCheckStatePath(IList<DistinctDataValue> nodePath, int index)
        {
            if (index == nodePath.Count)
            {
                HierarchyFilterCheckStateNode node = new HierarchyFilterCheckStateNode(true);
                return node;
            }
            else
            {
                HierarchyFilterCheckStateNode node = new HierarchyFilterCheckStateNode(false);
                DistinctDataValue distinctDataValue = nodePath[index];
                node.Children.Add(distinctDataValue, BuildCheckStatePath(nodePath, index + 1));
                return node;
            }
        }

        /// <summary>
        /// Converts a search-result tree into check-state nodes. A node matches when its search
        /// value XOR negateSearchResult is true, and its flag is set where its match differs from
        /// its parent's. Only the children listed as having a different result get nodes. Example:
        /// parentMatches false and a matching result gives a flipped node; a non-matching child
        /// below it is flipped again.
        /// </summary>
        public static HierarchyFilterCheckStateNode BuildCheckStatePath(HierarchyFilterNodeSearchResult searchResult, bool negateSearchResult, bool parentMatches)
        {
            bool matches = searchResult.Value ^ negateSearchResult;
            HierarchyFilterCheckStateNode node = new HierarchyFilterCheckStateNode(parentMatches ^ matches);
            var childNodes = searchResult.ChildrenWithDifferentSearchResult;
            if (childNodes != null)
            {
                foreach (KeyValuePair<DistinctDataValue, HierarchyFilterNodeSearchResult> keyValuePair in childNodes)
                {
                    DistinctDataValue distinctDataValue = keyValuePair.Key;
                    HierarchyFilterNodeSearchResult childSearchResult = keyValuePair.Value;
                    node.Children.Add(distinctDataValue, BuildCheckStatePath(childSearchResult, negateSearchResult, matches));
                }
            }
            return node;
        }

        /// <summary>
        /// Builds a where query for the filtering for these sub nodes. If this node is checked, this method just invert
        /// the sub nodes that should be unchecked and in the end the result is the negation of the unmatched nodes in this subtree.
        /// </summary>
        public void BuildNegatedWhereQueryForExternalData(string[] levelExpressions, DataType[] levelDataTypes, StringBuilder whereQuery, int level, ref int selectionComplexity)
        {
            // When this node is checked we need to match the values with non-checked children.
            Children.BuildWhereQueryForExternalData(levelExpressions, levelDataTypes, whereQuery, level, !IsCheckStateDifferentFromParent, ref selectionComplexity);
        }

        /// <summary>
        /// Collects/generates the tuples that should be in selection queries, one tuple set per level.
        /// </summary>
        public void GenerateTuples(DataType[] levelDataTypes, StringBuilder[] tupleSets, List<DistinctDataValue> nodePath)
        {
            // Only flipped nodes emit a tuple, comma-separated within a level. The level comes
            // from the path length, so nodePath must already end with this node's key; a top-level
            // child with path [a] writes {a} into tupleSets[0].
            if (IsCheckStateDifferentFromParent)
            {
                int level = nodePath.Count;
                StringBuilder sb = tupleSets[level - 1];
                if (sb.Length > 0)
                {
                    sb.Append(",");

                }
                sb.Append("{");
                var separator = string.Empty;
                for (int i = 0; i < level; i++)
                {
                    sb.Append(separator);
                    separator = ",";
                    HierarchyFilterCheckStateNodeCollection.BuildTupleValue(nodePath[i].Value, levelDataTypes[i], sb);
                }
                sb.Append("}");
            }

            // Descendants are visited whether or not this node emitted a tuple, since each flip is
            // recorded separately and the XOR chain in BuildQuery combines them.
            this.Children.GenerateTuples(levelDataTypes, tupleSets, nodePath);
        }

        /// <summary>
        /// Reset all selections by unsetting all "different from parent" flags down the tree.
        /// </summary>
        public void Reset()
        {
            // Same effect as CheckSubTree: the node follows its parent and every override below is
            // gone.
            this.IsCheckStateDifferentFromParent = false;
            this.Children.Clear();
        }

        public Selection ComputeFilteredRows(DataTable dataTable, IHierarchyColumnImpl hierarchyColumnImpl)
        {
            // Positive queries are forced either for every table, or, with the cube setting on,
            // only for tables whose capabilities report implicit aggregation.
            bool forcePositive = HierarchyFilterCheckStateNode.UsePositiveQueries || (HierarchyFilterCheckStateNode.UsePositiveQueriesForCubes && dataTable.Capabilites.PerformsImplicitAggregation);
            return ComputeFilteredRowsImpl(dataTable, hierarchyColumnImpl, false, forcePositive);
        }

        /// <summary>
        /// Merges a search-result tree into this subtree, and children that become redundant are
        /// removed after each step. A non-matching node keeps its flag and only the children the
        /// search marks as different are visited. A matching node is driven to the flag given by
        /// uncheck, which is relative to this node's parent.
        /// </summary>
        public void ApplySearchResult(HierarchyFilterNodeSearchResult searchResult, bool uncheck, bool negateSearchResult)
        {
            bool matches = searchResult.Value ^ negateSearchResult;
            if (!matches)
            {
                // This node should be checked, update so that all subtrees with different search result match
                if (searchResult.ChildrenWithDifferentSearchResult == null || searchResult.ChildrenWithDifferentSearchResult.Count == 0)
                {
                    return;
                }

                foreach (KeyValuePair<DistinctDataValue, HierarchyFilterNodeSearchResult> keyValuePair in searchResult.ChildrenWithDifferentSearchResult)
                {
                    DistinctDataValue distinctDataValue = keyValuePair.Key;
                    HierarchyFilterNodeSearchResult childSearchResult = keyValuePair.Value;
                    HierarchyFilterCheckStateNode child;
                    if (Children.TryGetValue(distinctDataValue, out child))
                    {
                        // uncheck XOR this node's flag restates the target relative to this node,
                        // so the child gets the flag it needs under a flipped or following parent.
                        child.ApplySearchResult(childSearchResult, uncheck ^ IsCheckStateDifferentFromParent, negateSearchResult);
                        if (child.IsNodeRedundant())
                        {
                            Children.Remove(distinctDataValue);
                        }
                    }
                    else
                    {
                        // A missing child follows this node, so a new path is added only when,
                        // relative to this node, the target is to flip; parentMatches is false
                        // because this node does not match.
                        if (uncheck ^ IsCheckStateDifferentFromParent)
                        {
                            Children.Add(distinctDataValue, BuildCheckStatePath(childSearchResult, negateSearchResult, false));
                        }
                    }
                }
            }
            else
            {
                // Already at the target flag: only children the search marks as different keep
                // their overrides, and those are asked to follow this node.
                if (IsCheckStateDifferentFromParent == uncheck)
                {
                    // This node should be unchecked but is not, prune all children that are different from this subtree or have a different search result
                    var childrenWithDifferentSearchResult = searchResult.ChildrenWithDifferentSearchResult;
                    foreach (KeyValuePair<DistinctDataValue, HierarchyFilterCheckStateNode> keyValuePair in new Dictionary<DistinctDataValue, HierarchyFilterCheckStateNode>(Children))
                    {
                        DistinctDataValue distinctDataValue = keyValuePair.Key;
                        // A child with no differing search result must share this node's state, so
                        // its override is removed.
                        if (childrenWithDifferentSearchResult == null || !childrenWithDifferentSearchResult.TryGetValue(distinctDataValue, out HierarchyFilterNodeSearchResult childSearchResult))
                        {
                            Children.Remove(distinctDataValue);
                        }
                        else
                        {
                            HierarchyFilterCheckStateNode child = keyValuePair.Value;
                            child.ApplySearchResult(childSearchResult, false, negateSearchResult);
                            if (child.IsNodeRedundant())
                            {
                                Children.Remove(distinctDataValue);
                            }
                        }
                    }
                }
                else
                {
                    // This node should be unchecked but is checked, replace this subtree with the found search subtree
                    IsCheckStateDifferentFromParent = uncheck;
                    // Changing this node's flag means each kept child is toggled to keep its
                    // effective state before the search result is applied to it.
                    var childSearchResults = searchResult.ChildrenWithDifferentSearchResult;
                    // Copies are enumerated so Children can change inside the loop, and
                    // searchResults shrinks to the keys that have no existing child.
                    Dictionary<DistinctDataValue, HierarchyFilterCheckStateNode> children = new Dictionary<DistinctDataValue, HierarchyFilterCheckStateNode>(Children);
                    Dictionary<DistinctDataValue, HierarchyFilterNodeSearchResult> searchResults = childSearchResults == null
                        ? new Dictionary<DistinctDataValue, HierarchyFilterNodeSearchResult>()
                        : new Dictionary<DistinctDataValue, HierarchyFilterNodeSearchResult>(childSearchResults);
                    foreach (KeyValuePair<DistinctDataValue, HierarchyFilterCheckStateNode> keyValuePair in children)
                    {
                        DistinctDataValue distinctDataValue = keyValuePair.Key;
                        if (childSearchResults == null || !childSearchResults.TryGetValue(distinctDataValue, out HierarchyFilterNodeSearchResult childSearchResult))
                        {
                            Children.Remove(distinctDataValue);
                        }
                        else
                        {
                            HierarchyFilterCheckStateNode child = keyValuePair.Value;
                            child.IsCheckStateDifferentFromParent = !child.IsCheckStateDifferentFromParent;
                            if (child.IsNodeRedundant())
                            {
                                Children.Remove(distinctDataValue);
                            }
                            else
                            {
                                child.ApplySearchResult(childSearchResult, false, negateSearchResult);
                                if (child.IsNodeRedundant())
                                {
                                    Children.Remove(distinctDataValue);
                                }
                            }

                            // Handled here, so it is not built again in the loop below.
                            searchResults.Remove(distinctDataValue);
                        }
                    }

                    // Remaining results get new nodes built with parentMatches true, since this
                    // node matches. A built node that follows its parent and has no children is
                    // removed straight away.
                    foreach (KeyValuePair<DistinctDataValue, HierarchyFilterNodeSearchResult> keyValuePair in searchResults)
                    {
                        DistinctDataValue distinctDataValue = keyValuePair.Key;
                        HierarchyFilterNodeSearchResult childSearchResult = keyValuePair.Value;
                        HierarchyFilterCheckStateNode child = BuildCheckStatePath(childSearchResult, negateSearchResult, true);
                        Children.Add(distinctDataValue, child);
                        if (child.IsNodeRedundant())
                        {
                            Children.Remove(distinctDataValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds children from a tree of unchecked entries. An entry with no unchecked children
        /// becomes a flipped leaf, while one with unchecked children becomes a following node that
        /// is filled recursively. Existing children are not cleared first.
        /// </summary>
        public void SetCheckStateFromUncheckedNodes(UncheckedHierarchyNodeCollection uncheckedNodes)
        {
            foreach (KeyValuePair<DistinctDataValue, UncheckedHierarchyNode> keyValuePair in uncheckedNodes)
            {
                UncheckedHierarchyNodeCollection uncheckedSubNodes = keyValuePair.Value.UncheckedChildren;
                if (uncheckedSubNodes.Count == 0)
                {
                    Children.Add(keyValuePair.Key, new HierarchyFilterCheckStateNode(true));
                }
                else
                {
                    HierarchyFilterCheckStateNode child = new HierarchyFilterCheckStateNode(false);
                    Children.Add(keyValuePair.Key, child);
                    child.SetCheckStateFromUncheckedNodes(uncheckedSubNodes);
                }
            }
        }

        private Selection ComputeFilteredRowsImpl(DataTable dataTable, IHierarchyColumnImpl hierarchyColumnImpl, bool forceExternal, bool forcePositive)
        {
            // With no overrides the answer is the flag alone: following gives every row, flipped
            // gives none.
            if (this.Children.Count == 0)
            {
                if (!this.IsCheckStateDifferentFromParent)
                {
                    return Selection.CreateFull();
                }
                else
                {
                    return Selection.CreateEmpty();
                }
            }

            IDataHierarchyMetaData metaData = hierarchyColumnImpl.MetaData;
            // Each level expression is rewritten to a key expression where the table allows it,
            // otherwise kept, and then qualified with the table name. levelDataTypes holds the
            // level's data type, used to format tuple values.
            HierarchyExpressionParsed parsedExpressions = HierarchyExpressionParsed.Create(metaData.Expression);
            int numLevels = parsedExpressions.LevelExpressions.Count;
            string[] levelExpressions = new string[numLevels];
            DataType[] levelDataTypes = new DataType[numLevels];
            ColumnExpressionParsed rewrite;
            for (int index = 0; index < numLevels; index++)
            {
                if (!parsedExpressions.LevelExpressions[index].TryRewriteKeyExpression(dataTable, out rewrite))
                {
                    rewrite = parsedExpressions.LevelExpressions[index];
                }

                rewrite = rewrite.QualifyNames(dataTable.Name);
                levelExpressions[index] = rewrite.Expression;
                levelDataTypes[index] = metaData.GetLevelDataType(index);
            }

            StringBuilder whereQuery = new StringBuilder();
            int selectionComplexity = 0;
            // Positive queries, when forced, get no complexity cap; external tables use the child
            // collection's query; every other table uses the XOR-chained query from BuildQuery.
            if (forcePositive)
            {
                TryBuildPositiveWhereQuery(hierarchyColumnImpl, levelExpressions, levelDataTypes, whereQuery, int.MaxValue, ref selectionComplexity);
            }
            else if (forceExternal || dataTable.IsExternal)
            {
                this.Children.BuildWhereQueryForExternalData(levelExpressions, levelDataTypes, whereQuery, 0, this.IsCheckStateDifferentFromParent, ref selectionComplexity);

                // For external tables a positive query is also tried, capped at the first query's
                // complexity times the table's threshold, and used if it succeeds. The cast
                // truncates: complexity 10 with threshold 0.5 allows 5, while complexity 1 with
                // 0.5 gives 0 and skips the attempt.
                var maximumComplexity = (int)(selectionComplexity * dataTable.Capabilites.PositiveFilteringThreshold);
                if (!forceExternal && maximumComplexity > 0)
                {
                    StringBuilder whereQuery2 = new StringBuilder();
                    int complexity2 = 0;
                    if (TryBuildPositiveWhereQuery(hierarchyColumnImpl, levelExpressions, levelDataTypes, whereQuery2, maximumComplexity, ref complexity2))
                    {
                        whereQuery = whereQuery2;
                        selectionComplexity = complexity2;
                    }
                }
            }
            else
            {
                this.BuildQuery(levelExpressions, levelDataTypes, whereQuery, ref selectionComplexity);
            }

            // An empty query means no clause was produced, so the result falls back to this node's
            // flag as above.
            if (whereQuery.Length == 0)
            {
                if (!IsCheckStateDifferentFromParent)
                {
                    return Selection.CreateFull();
                }
                else
                {
                    return Selection.CreateEmpty();
                }
            }

            return Selection.CreateFromQuery(whereQuery.ToString(), dataTable, selectionComplexity);
        }

        /// <summary>
        /// Builds a cursor over the hierarchy and lets the child collection write the query,
        /// starting from this node's flag and an empty value path. Any partial hierarchy forests it
        /// collects are handed to the column afterwards, whether or not building succeeded.
        /// </summary>
        private bool TryBuildPositiveWhereQuery(IHierarchyColumnImpl hierarchyColumnImpl, string[] levelExpressions, DataType[] levelDataTypes, StringBuilder whereQuery, int maxComplexity, ref int selectionComplexity)
        {
            IHierarchyCursorBuilder hierarchyCursorBuilder = hierarchyColumnImpl.CreateHierarchyCursorBuilder();
            IHierarchyNodeCursorBase keyCursor = hierarchyCursorBuilder.CreateKeys();
            var partialHierarchyForests = new List<Pair<PartialHierarchyNodeId, PartialHierarchyForest>>();
            bool success;
            // The cursor is disposed before the forests are added to the column.
            using (IHierarchyCursor hierarchyCursor = hierarchyCursorBuilder.Build())
            {
                success = Children.TryBuildPositiveWhereQuery(partialHierarchyForests, hierarchyColumnImpl, hierarchyCursor, keyCursor, new List<object>(), levelExpressions, levelDataTypes, whereQuery, 0, IsCheckStateDifferentFromParent, maxComplexity, ref selectionComplexity);
            }

            if (partialHierarchyForests.Count > 0)
            {
                hierarchyColumnImpl.AddPartialHierarchyForests(partialHierarchyForests);
            }

            return success;
        }

    }
}
