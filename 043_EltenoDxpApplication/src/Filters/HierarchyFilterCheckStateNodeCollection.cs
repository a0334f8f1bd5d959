/*
 * Keeps the sparse check-state overrides for one level of a hierarchy filter, keyed by node value;
 * each entry's Children holds the overrides for the next level down, and the tree is turned into
 * filter text. Check and Uncheck walk a node path one index per level, adding or pruning entries.
 * IsNodeChecked reads a state back, and RemoveNodesNotInHierarchy drops entries whose values a
 * hierarchy cursor no longer yields. TryBuildPositiveWhereQuery walks the loaded hierarchy with a
 * cursor and falls back to TryBuildPositiveQueryWhileFetching for levels that are not loaded,
 * which records the fetched nodes in fetchedHierarchyForests. Both query builders share a
 * selectionComplexity counter, add one to it per emitted term, and give up once it passes
 * maxComplexity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Filters
{
    [Serializable]
    [PersistenceVersion(14, 0)]
    internal sealed class HierarchyFilterCheckStateNodeCollection : DocumentNodeDictionary<DistinctDataValue, HierarchyFilterCheckStateNode>
    {
        /// <summary>
        /// An empty collection has no overrides, so IsNodeChecked reports true for any path below
        /// it.
        /// </summary>
        internal HierarchyFilterCheckStateNodeCollection() { }
        /// <summary>
        /// Deserialization constructor: the base dictionary restores its entries from info, and
        /// this type declares no state of its own.
        /// </summary>
        private HierarchyFilterCheckStateNodeCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public abstract new class PropertyNames : DocumentNodeDictionary<DistinctDataValue, HierarchyFilterCheckStateNode>.PropertyNames { }

        /// <summary>
        /// Builds the same OR of terms as TryBuildPositiveWhereQuery, for a level whose nodes are
        /// not loaded yet. It asks hierarchyColumnImpl for the children of nodePath, emits terms
        /// for them, and hands the fetched nodes back as a forest. After a failure it keeps looping
        /// only to finish that forest, and it reports the failure through the return value.
        /// </summary>
        private bool TryBuildPositiveQueryWhileFetching(out PartialHierarchyForest fetchedHierarchyForest, IHierarchyColumnImpl hierarchyColumnImpl, List<object> nodePath, string[] levelExpressions, DataType[] levelDataTypes, StringBuilder whereQuery, int level, bool modelValuesAreChecked, int maxComplexity, ref int selectionComplexity)
        {
            // Every level is already fixed by the enclosing AND terms, so the remaining condition
            // is TRUE and there is nothing to fetch.
            if (level == levelDataTypes.Length)
            {
                fetchedHierarchyForest = PartialHierarchyForest.CreateEmpty();
                whereQuery.Append("TRUE");
                return true;
            }

            // nodePath holds the ancestor values pushed by the callers, so the query targets the
            // children of that path.
            var handle = hierarchyColumnImpl.QueryForNodes(nodePath);
            var error = handle.Error;
            // A failed fetch yields an error forest and writes no query text for this level.
            if (error != null)
            {
                fetchedHierarchyForest = PartialHierarchyForest.CreateError(error);
                return false;
            }

            var infoNodes = SourcePartialHierarchyImpl.ExtractNodes(handle);
            var filteredInfoNodes = new Dictionary<DistinctDataValue, HierarchyFilterCheckStateNode>();
            var fetchedNodeStates = new List<PartialHierarchyNode>();

            var sep = "";
            // nullCase is true when modelValuesAreChecked is false; in that case values that have
            // no entry at this level are emitted.
            var nullCase = !modelValuesAreChecked;

            var levelType = levelDataTypes[level].RepresentationType;
            // Only entries whose key is null or whose runtime type equals this level's
            // representation type take part; the others are ignored at this level.
            foreach (var kvp in this)
            {
                var key = kvp.Key;
                if (IsKeyNullOrOfType(key, levelType))
                {
                    filteredInfoNodes.Add(key, kvp.Value);
                }
            }

            // nullCaseCovered works as a stop flag: once a term would pass maxComplexity or a
            // child fails, no more query text is written, but every fetched node still gets a
            // PartialHierarchyNode. anyCaseCovered records whether any term was emitted, and
            // childFailed whether any recursive call failed.
            var nullCaseCovered = false;
            var anyCaseCovered = false;
            var childFailed = false;
            foreach (var node in infoNodes)
            {
                // Nodes on the last level get an empty child forest; the others get a missing one
                // until a recursive fetch below replaces it.
                var state = new PartialHierarchyNode(node, level == (levelDataTypes.Length - 1) ? PartialHierarchyForest.CreateEmpty() : PartialHierarchyForest.CreateMissing());
                fetchedNodeStates.Add(state);

                if (!nullCaseCovered)
                {
                    var key = node.KeyOf;
                    var dkey = new DistinctDataValue(key);
                    // Pushed so that a recursive call queries this node's children; popped at the
                    // end of the iteration.
                    nodePath.Add(dkey.Value);

                    HierarchyFilterCheckStateNode tmpChildResult;
                    // A value is emitted exactly when modelValuesAreChecked XOR its entry's
                    // IsCheckStateDifferentFromParent is false, with a missing entry counting as
                    // false. For example, with modelValuesAreChecked true only leaf entries that
                    // have the flag set are emitted; with it false, every value without an entry
                    // and every leaf entry without the flag is emitted.
                    if (!filteredInfoNodes.TryGetValue(dkey, out tmpChildResult))
                    {
                        if (nullCase)
                        {
                            nullCaseCovered = !BuildEquality(levelExpressions[level], key, levelDataTypes[level], whereQuery, maxComplexity, ref selectionComplexity, ref sep);
                            anyCaseCovered = true;
                        }
                    }
                    else if (tmpChildResult.Children.Count == 0)
                    {
                        if (tmpChildResult.IsCheckStateDifferentFromParent ^ nullCase)
                        {
                            nullCaseCovered = !BuildEquality(levelExpressions[level], key, levelDataTypes[level], whereQuery, maxComplexity, ref selectionComplexity, ref sep);
                            anyCaseCovered = true;
                        }
                    }
                    else
                    {
                        // An entry with children becomes a single term of the form (equality AND
                        // (children)); it costs one unit before the recursion adds its own.
                        if (++selectionComplexity > maxComplexity)
                        {
                            nullCaseCovered = true;
                            continue;
                        }

                        whereQuery.Append(sep);
                        sep = " OR ";
                        whereQuery.Append("(");
                        BuildEquality(levelExpressions[level], key, levelDataTypes[level], whereQuery);
                        anyCaseCovered = true;

                        whereQuery.Append(" AND (");
                        PartialHierarchyForest fetchedChildHierarchyForest;
                        // As in TryBuildPositiveWhereQuery, the child's default state is this node's
                        // state: flipped when the node's override differs from the parent.
                        nullCaseCovered = !tmpChildResult.Children.TryBuildPositiveQueryWhileFetching(out fetchedChildHierarchyForest, hierarchyColumnImpl, nodePath, levelExpressions, levelDataTypes, whereQuery, level + 1, modelValuesAreChecked ^ tmpChildResult.IsCheckStateDifferentFromParent, maxComplexity, ref selectionComplexity);
                        // A failing child stops any further terms at this level and makes the
                        // whole call return false.
                        childFailed |= nullCaseCovered;
                        // Replaces the placeholder with a node that carries the fetched child
                        // forest, so the loaded subtree is returned together with this level.
                        state = new PartialHierarchyNode(node, fetchedChildHierarchyForest);
                        fetchedNodeStates[fetchedNodeStates.Count - 1] = state;
                        whereQuery.Append("))");
                    }
                    nodePath.RemoveAt(nodePath.Count - 1);
                }
            }

            // FALSE is written so that the enclosing parentheses never stay empty when no value
            // produced a term.
            if (!anyCaseCovered)
            {
                whereQuery.Append("FALSE");
            }

            fetchedHierarchyForest = PartialHierarchyForest.Create(fetchedNodeStates.ToArray());
            // The forest is returned even on failure; the result is false if a child failed or the
            // counter passed maxComplexity.
            return !childFailed && selectionComplexity <= maxComplexity;
        }

        /// <summary>
        /// A null key is accepted for any level. Otherwise the type must match exactly: a key
        /// holding an int is kept only where RepresentationType is typeof(int), because GetType is
        /// compared with ==.
        /// </summary>
        private static bool IsKeyNullOrOfType(DistinctDataValue key, Type levelType)
        {
            var value = key.Value;
            return (value == null) || (value.GetType() == levelType);
        }

        /// <summary>
        /// Appends to whereQuery an OR of terms for this level of the loaded hierarchy, walking the
        /// siblings with hierarchyCursor and reading each value from keyCursor. It returns false as
        /// soon as a term would pass maxComplexity, a sub-hierarchy reports an error, or a
        /// recursive call fails; the text appended so far stays in whereQuery. Sub-hierarchies that
        /// are not loaded are fetched and added to fetchedHierarchyForests under their parent node
        /// id.
        /// </summary>
        internal bool TryBuildPositiveWhereQuery(List<Pair<PartialHierarchyNodeId, PartialHierarchyForest>> fetchedHierarchyForests, IHierarchyColumnImpl hierarchyColumnImpl, IHierarchyCursor hierarchyCursor, IHierarchyNodeCursorBase keyCursor, List<object> nodePath, string[] levelExpressions, DataType[] levelDataTypes, StringBuilder whereQuery, int level, bool modelValuesAreChecked, int maxComplexity, ref int selectionComplexity)
        {
            var filteredInfoNodes = new Dictionary<DistinctDataValue, HierarchyFilterCheckStateNode>();
            var sep = "";
            var nullCase = !modelValuesAreChecked;

            if (level == levelDataTypes.Length)
            {
                whereQuery.Append("TRUE");
                return true;
            }

            var levelType = levelDataTypes[level].RepresentationType;
            foreach (var kvp in this)
            {
                var key = kvp.Key;
                if (IsKeyNullOrOfType(key, levelType))
                {
                    filteredInfoNodes.Add(key, kvp.Value);
                }
            }

            ViewHandleError error;
            bool hasLeafPCF;
            // For a level that is not loaded, the fetching variant writes the query and the
            // fetched forest is recorded for the caller. An error ends the build with false.
            if (hierarchyCursor.IsSubHierarchyMissing(out error, out hasLeafPCF))
            {
                if (error != null)
                {
                    return false;
                }
                else
                {
                    PartialHierarchyForest fetchedHierarchyForest;
                    var isSearchable = TryBuildPositiveQueryWhileFetching(out fetchedHierarchyForest, hierarchyColumnImpl, nodePath, levelExpressions, levelDataTypes, whereQuery, level, modelValuesAreChecked, maxComplexity, ref selectionComplexity);
                    var nodeId = (PartialHierarchyNodeId)hierarchyCursor.ParentNodeId;
                    fetchedHierarchyForests.Add(new Pair<PartialHierarchyNodeId, PartialHierarchyForest>(nodeId, fetchedHierarchyForest));
                    return isSearchable;
                }
            }

            // isLeaf is read once for the whole sibling level; on a leaf level the children of an
            // entry are not visited.
            var isLeaf = hierarchyCursor.IsLeaf();
            var nodeRepresented = false;
            while (hierarchyCursor.MoveNext())
            {
                // An invalid current value is treated as the null key, so it matches a null entry
                // and produces an IS NULL term.
                var key = keyCursor.IsCurrentValueValid ? keyCursor.CurrentValueAsObject : null;
                var dkey = new DistinctDataValue(key);
                nodePath.Add(dkey.Value);

                HierarchyFilterCheckStateNode tmpChildResult;
                // Follows the same emission rule as TryBuildPositiveQueryWhileFetching: a value is
                // emitted when modelValuesAreChecked XOR its entry's difference flag is false.
                if (!filteredInfoNodes.TryGetValue(dkey, out tmpChildResult))
                {
                    if (nullCase)
                    {
                        if (!BuildEquality(levelExpressions[level], key, levelDataTypes[level], whereQuery, maxComplexity, ref selectionComplexity, ref sep))
                        {
                            return false;
                        }
                        nodeRepresented = true;
                    }
                }
                else if (tmpChildResult.Children.Count == 0)
                {
                    if (tmpChildResult.IsCheckStateDifferentFromParent ^ nullCase)
                    {
                        if (!BuildEquality(levelExpressions[level], key, levelDataTypes[level], whereQuery, maxComplexity, ref selectionComplexity, ref sep))
                        {
                            return false;
                        }
                        nodeRepresented = true;
                    }
                }
                else
                {
                    // One unit for the compound term; each nested term adds its own unit in the
                    // recursion.
                    if (++selectionComplexity > maxComplexity)
                    {
                        return false;
                    }

                    whereQuery.Append(sep);
                    sep = " OR ";
                    whereQuery.Append("(");
                    BuildEquality(levelExpressions[level], dkey.Value, levelDataTypes[level], whereQuery);
                    nodeRepresented = true;

                    whereQuery.Append(" AND (");
                    if (!isLeaf)
                    {
                        // MoveDown and MoveUp bracket the recursion, so the cursor is back on this
                        // sibling before the next MoveNext.
                        hierarchyCursor.MoveDown();
                        if (!tmpChildResult.Children.TryBuildPositiveWhereQuery(fetchedHierarchyForests, hierarchyColumnImpl, hierarchyCursor, keyCursor, nodePath, levelExpressions, levelDataTypes, whereQuery, level + 1, modelValuesAreChecked ^ tmpChildResult.IsCheckStateDifferentFromParent, maxComplexity, ref selectionComplexity))
                        {
                            return false;
                        }

                        hierarchyCursor.MoveUp();
                    }

                    whereQuery.Append("))");
                }
                // Pops this sibling's value so that nodePath again ends at the parent.
                nodePath.RemoveAt(nodePath.Count - 1);
            }

            // FALSE keeps the OR group from being empty when no sibling produced a term.
            if (!nodeRepresented)
            {
                whereQuery.Append("FALSE");
            }

            return true;
        }

        /// <summary>
        /// Builds a condition for external data from this level's entries, recursing through each
        /// entry's BuildNegatedWhereQueryForExternalData. The text is joined with ' AND ' when
        /// whereQuery already holds something. No maxComplexity limit applies here;
        /// selectionComplexity only grows by one per entry.
        /// </summary>
        internal void BuildWhereQueryForExternalData(string[] levelExpressions, DataType[] levelDataTypes, StringBuilder whereQuery, int level, bool negate, ref int selectionComplexity)
        {
            var filteredInfoNodes = new List<KeyValuePair<DistinctDataValue, HierarchyFilterCheckStateNode>>();

            // When level equals levelExpressions.Length there is no level left to filter on, so
            // the list stays empty.
            if (level != levelExpressions.Length)
            {
                var levelType = levelDataTypes[level].RepresentationType;
                foreach (var kvp in this)
                {
                    var key = kvp.Key;
                    if (IsKeyNullOrOfType(key, levelType))
                    {
                        filteredInfoNodes.Add(kvp);
                    }
                }
            }

            var count = filteredInfoNodes.Count;
            // With no entries, a negated query appends FALSE, while a plain one appends nothing
            // and leaves whereQuery as it was.
            if (count == 0)
            {
                if (negate)
                {
                    if (whereQuery.Length > 0)
                    {
                        whereQuery.Append(" AND ");
                    }
                    whereQuery.Append("FALSE");
                }
            }
            else
            {
                if (whereQuery.Length > 0)
                {
                    whereQuery.Append(" AND ");
                }

                // A single entry with negate false gives NOT (equality followed by its nested
                // text); with negate true the NOT is left out.
                if (count == 1)
                {
                    var kvp = filteredInfoNodes[0];
                    selectionComplexity++;
                    if (!negate)
                    {
                        whereQuery.Append("NOT ");
                    }
                    whereQuery.Append("(");
                    BuildEquality(levelExpressions[level], kvp.Key.Value, levelDataTypes[level], whereQuery);
                    kvp.Value.BuildNegatedWhereQueryForExternalData(levelExpressions, levelDataTypes, whereQuery, level + 1, ref selectionComplexity);

                    whereQuery.Append(")");
                }
                else
                {
                    // Several entries are joined by commas inside one call. For example, entries a
                    // and b with negate false give _InternalBigAnd(NOT (a...), NOT (b...)); with
                    // negate true they give _InternalBigOr((a...), (b...)).
                    whereQuery.Append(negate ? "_InternalBigOr" : "_InternalBigAnd");
                    whereQuery.Append("(");
                    var sep = string.Empty;

                    foreach (var kvp in filteredInfoNodes)
                    {
                        selectionComplexity++;
                        whereQuery.Append(sep);
                        sep = ", ";
                        if (!negate)
                        {
                            whereQuery.Append("NOT ");
                        }
                        whereQuery.Append("(");
                        BuildEquality(levelExpressions[level], kvp.Key.Value, levelDataTypes[level], whereQuery);
                        kvp.Value.BuildNegatedWhereQueryForExternalData(levelExpressions, levelDataTypes, whereQuery, level + 1, ref selectionComplexity);

                        whereQuery.Append(")");
                    }

                    whereQuery.Append(")");
                }
            }
        }

        /// <summary>
        /// Writes one constant as query text: NULL for null, otherwise the text the data type
        /// produces through FormatConstantVisitor.
        /// </summary>
        internal static void BuildTupleValue(object constant, DataType dataType, StringBuilder query)
        {
            if (constant == null)
            {
                query.Append("NULL");
            }
            else
            {
                query.Append(dataType.Accept(new FormatConstantVisitor(constant)));
            }
        }

        /// <summary>
        /// Writes a comparison of expression with a constant. For null this is 'expression IS NULL
        /// ' with a trailing space; otherwise it is SN(expression = formatted constant, False).
        /// </summary>
        internal static void BuildEquality(string expression, object constant, DataType dataType, StringBuilder query)
        {
            if (constant == null)
            {
                query.Append(expression);
                query.Append(" IS NULL ");
            }
            else
            {
                query.Append("SN(");
                query.Append(expression);
                query.Append(" = ");
                query.Append(dataType.Accept(new FormatConstantVisitor(constant)));
                query.Append(", False)");
            }
        }

        /// <summary>
        /// Complexity-checked variant: it counts the term first and writes nothing once the count
        /// passes maxComplexity. sep is empty before the first term and ' OR ' after it, so terms
        /// join as a OR b. For example, with maxComplexity 2 and selectionComplexity 2 the counter
        /// becomes 3 and false is returned; the counter stays at 3.
        /// </summary>
        private static bool BuildEquality(string expression, object key, DataType dataType, StringBuilder whereQuery, int maxComplexity, ref int selectionComplexity, ref string sep)
        {
            if (++selectionComplexity > maxComplexity)
            {
                return false;
            }

            whereQuery.Append(sep);
            sep = " OR ";
            BuildEquality(expression, key, dataType, whereQuery);
            return true;
        }

        /// <summary>
        /// Walks the entries depth first, using nodePath.Count as the level index, and hands each
        /// matching entry the extended path. The path is restored after each call, and the walk
        /// stops once nodePath holds one value per level.
        /// </summary>
        internal void GenerateTuples(DataType[] levelDataTypes, StringBuilder[] tupleSets, List<DistinctDataValue> nodePath)
        {
            if (nodePath.Count >= levelDataTypes.Length)
            {
                return;
            }
            var levelType = levelDataTypes[nodePath.Count].RepresentationType;
            foreach (var kvp in this)
            {
                var key = kvp.Key;
                if (IsKeyNullOrOfType(key, levelType))
                {
                    nodePath.Add(key);
                    kvp.Value.GenerateTuples(levelDataTypes, tupleSets, nodePath);
                    nodePath.RemoveAt(nodePath.Count - 1);
                }
            }
        }

        /// <param name="nodePath">The path to the node. Never null.</param>
        /// <param name="index">The current index this node has in the nodePath. Not -1.</param>
        internal void Check(IList<DistinctDataValue> nodePath, int index)
        {
            CorePerformanceCounters.Filter.IncrementCheckBoxHierarchyFilterChangeCount();

            // When this step of the path has no entry, there is no override below it to remove.
            var nodeToCheck = nodePath[index];
            if (!this.TryGetValue(nodeToCheck, out HierarchyFilterCheckStateNode checkStateNode))
            {
                return;
            }

            // At the target node the whole entry is dropped, together with the overrides of all
            // its children.
            if (index == nodePath.Count - 1)
            {
                this.Remove(nodeToCheck);
                return;
            }

            checkStateNode.Check(nodePath, index + 1);

            // After the nested change the entry may be redundant, as IsNodeRedundant decides; such
            // an entry is removed to keep the tree sparse.
            if (checkStateNode.IsNodeRedundant())
            {
                this.Remove(nodeToCheck);
            }
        }

        /// <summary>
        /// Walks nodePath through the entries. A missing entry gives true; reaching the end of the
        /// path gives true only when no deeper overrides exist, and null otherwise. Below an
        /// existing entry, the answer comes from that entry's own IsNodeChecked.
        /// </summary>
        internal bool? IsNodeChecked(IList<DistinctDataValue> nodePath, int index)
        {
            if (index == nodePath.Count)
            {
                if (this.Count == 0)
                {
                    return true;
                }
                else
                {
                    return null;
                }
            }

            var nodeToCheck = nodePath[index];
            if (!this.TryGetValue(nodeToCheck, out HierarchyFilterCheckStateNode checkStateNode))
            {
                return true;
            }

            return checkStateNode.IsNodeChecked(nodePath, index + 1);
        }

        internal void RemoveNodesNotInHierarchy(IHierarchyCursor hierarchyCursor, IHierarchyNodeCursorBase keyCursor)
        {
            // When the sub-hierarchy is not loaded there is nothing to compare with, so every
            // entry is kept.
            if (hierarchyCursor.IsSubHierarchyMissing())
            {
                return;
            }

            // Each key starts as a candidate for removal and is struck off when the cursor yields
            // it. For example, entries {A, B} with cursor values A and C leave B, which is removed
            // after the loop.
            var oldNodes = new HashSet<DistinctDataValue>(this.Keys);
            var isLeaf = hierarchyCursor.IsLeaf();
            while (hierarchyCursor.MoveNext())
            {
                var key = new DistinctDataValue(keyCursor.IsCurrentValueValid ? keyCursor.CurrentValueAsObject : null);
                oldNodes.Remove(key);

                HierarchyFilterCheckStateNode tmpChildResult;
                // The recursion only enters entries that exist at this level, and only when the
                // level has children.
                if (!isLeaf && this.TryGetValue(key, out tmpChildResult))
                {
                    hierarchyCursor.MoveDown();
                    tmpChildResult.RemoveNodesNotInHierarchy(hierarchyCursor, keyCursor);
                    hierarchyCursor.MoveUp();
                }
            }

            foreach (var key in oldNodes)
            {
                this.Remove(key);
            }
        }

        /// <param name="nodePath">The path to the node. Never null.</param>
        /// <param name="index">The current index this node has in the nodePath. Not -1.</param>
        internal void Uncheck(IList<DistinctDataValue> nodePath, int index)
        {
            CorePerformanceCounters.Filter.IncrementCheckBoxHierarchyFilterChangeCount();

            var nodeToOverride = nodePath[index];
            // Without an entry, the rest of the path from index + 1 is built in one step as a new
            // chain of entries; otherwise the existing entry handles the next step.
            if (!this.TryGetValue(nodeToOverride, out HierarchyFilterCheckStateNode checkStateNode))
            {
                this.Add(nodeToOverride, HierarchyFilterCheckStateNode.BuildCheckStatePath(nodePath, index + 1));
                return;
            }

            checkStateNode.Uncheck(nodePath, index + 1);
        }
    }
}
