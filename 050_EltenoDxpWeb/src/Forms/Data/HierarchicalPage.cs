/*
 * Serves one hierarchical prompt of a connection prompt dialog to a browser tree that shows its
 * nodes through a scrolling window. InitializeWithDataForPrompt builds the data tree, its lazy
 * child loader and the tree view model, then checks the nodes that match prompt values already
 * set. GetVisibleItems, SelectValues and ToggleExpand then answer client calls against that model,
 * and the last two return a script that makes the client refresh the tree. Prompt values set
 * earlier whose nodes are not yet loaded stay in previouslySetPromptValues. They move into the
 * tree's check state as their nodes appear, and SelectValues keeps them in the values it writes
 * back. dataNodeLock serializes access to the model, the loader and that list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Data.Access.Modeling.Prompting;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Data
{
    [DoNotUseOutsideAssembly]
    internal sealed class HierarchicalPage : ConnectionPromptPage
    {
        private HierarchyTreeViewModel hierarchyModel;
        private ConnectionPromptHierarchyLoader hierarchyLoader;
        private readonly object dataNodeLock = new();
        /// <summary>
        /// Used as a set of node ids that the client reported as loading during an expand. It is
        /// read without the lock, so other requests can see the flag while the expand runs.
        /// </summary>
        private readonly ConcurrentDictionary<PartialHierarchyNodeId, object> inProgressNodes = new();
        /// <summary>
        /// Saved prompt values not yet matched to a loaded node. Matching removes entries, so the
        /// list only shrinks, except when InitializeWithDataForPrompt refills it.
        /// </summary>
        private List<PromptValue> previouslySetPromptValues = new();

        public HierarchicalPage(ConnectionPromptModel promptModel, int promptIndex, CancellationToken cancellationToken)
            : base(promptModel, promptIndex, cancellationToken)
        {
        }

        public override int TotalItemCount
        {
            get
            {
                lock (dataNodeLock)
                {
                    // Returns 0 before InitializeWithDataForPrompt has built the model.
                    return hierarchyModel is not null ? hierarchyModel.ViewNodes.Count : 0;
                }
            }
        }

        public override JsonBundle GetVisibleItems(JsonBundle argsBundle, bool initial = false)
        {
            // low and high are an inclusive range of view-node indexes, so high - low + 1 items
            // are taken.
            var low = argsBundle.GetInt("low", 0);
            var high = argsBundle.GetInt("high", 0);

            var bundle = new JsonBundle();

            lock (dataNodeLock)
            {
                /*
                 * Here we handle the initial request to fetch the visible nodes of the tree.
                 * If after expanding and scrolling to a certain position the page is refreshed,
                 * then from the client we would receive these indexes, which would point to nodes
                 * at or near the end of the tree. That is why we compensate here to set the index so
                 * the tree would render from the top. The user can afterwards scroll down as usual.
                 */
                if (initial && high >= hierarchyModel.ViewNodes.Count)
                {
                    // Shifts the window back so it ends on the last node, but never below index 0.
                    // With 30 nodes, low 25 and high 34, the offset is min(25, 5) = 5, giving
                    // 20..29. With 10 nodes, low 15 and high 24, the offset is 15, giving 0..9.
                    var offset = Math.Min(low, high - hierarchyModel.ViewNodes.Count + 1);
                    low -= offset;
                    high -= offset;
                }

                var items = new List<JsonBundle>();
                foreach (var node in hierarchyModel.ViewNodes.Skip(low).Take(high - low + 1))
                {
                    var dataNode = (DataHierarchyNode)node.Tag;
                    // Saved values that match this node are taken out of the pending list and
                    // checked in the model. This is how selections made before a reload reappear
                    // once their nodes scroll into view.
                    var selectedPromptValues = RemoveMatchingPromptValues(dataNode);
                    SetChecked(selectedPromptValues);
                    var isPreviouslySelected = selectedPromptValues.Count > 0;
                    // A node with no match of its own is marked as partly selected when a pending
                    // value's path contains its value, meaning the selection lies in its
                    // still-unloaded subtree.
                    var isParentToPreviouslySelected = !isPreviouslySelected && previouslySetPromptValues.Any(n => n.Path.Contains(dataNode.DataValue.Value.ToString()));
                    var itemBundle = CreateJsonBundle(node, isParentToPreviouslySelected, isPreviouslySelected);
                    items.Add(itemBundle);
                }

                bundle["TotalVisibleValues"] = hierarchyModel.ViewNodes.Count;
                bundle["TopIndex"] = low;
                bundle["Items"] = items.ToArray();
            }

            return bundle;
        }

        public override string SelectValues(JsonBundle argsBundle)
        {
            var nodeId = GetNodeId(argsBundle);
            var isChecked = argsBundle.GetBool("checked", false);
            bool hasSelectedNodes;

            lock (dataNodeLock)
            {
                var node = GetNode(nodeId);
                // Drops pending values whose path passes through this node, so a pending selection
                // is not written back alongside the explicit choice.
                previouslySetPromptValues.RemoveAll(p => p.Path.Contains(node.DataValue.Value)); //Required to clear if a previously set value is selected again.
                hierarchyModel.SetChecked(node, isChecked);

                //This adds selection to a node that was previously selected, but not yet loaded by the client.
                foreach (var evaluationNode in HierarchyNodeTraverser.Enumerate(hierarchyLoader.CurrentData))
                {
                    if (evaluationNode.Content.DataValue.Value is not null)
                    {
                        if (evaluationNode.Content.DataValue.Value.Equals(node.DataValue.Value))
                        {
                            hierarchyModel.SetChecked(evaluationNode.Content, isChecked);
                        }
                    }
                }


                // The loader's checked values plus the still-pending ones form the full prompt
                // selection. Without the pending ones, selections in unloaded branches would be
                // lost.
                var selectedValuesPreserved = hierarchyLoader.GetSelectedValues().Concat(previouslySetPromptValues).ToList();
                PromptModel.SetPromptValues(PromptIndex, selectedValuesPreserved);
                // Enables the OK button when this node was checked or any value remains selected.
                hasSelectedNodes = isChecked || selectedValuesPreserved.Count > 0;
            }

            var resultScript = GetRefreshHierarchyScript(PromptIndex, argsBundle.GetInt("clientGeneration", 0), hasSelectedNodes);
            return resultScript;
        }

        public override string ToggleExpand(JsonBundle bundle)
        {
            var nodeId = GetNodeId(bundle);
            var isInProgress = bundle.GetBool("isInProgress", false);
            if (isInProgress)
            {
                // Registered before taking the lock, so GetVisibleItems calls served while this
                // expand loads children report IsInProgress for the node.
                inProgressNodes.TryAdd(nodeId, null);
            }

            lock (dataNodeLock)
            {
                var node = GetNode(nodeId);
                // The view index is found by matching the view node's Tag against the data node,
                // because Expand and Collapse work by view position.
                var viewNodeIndex = ((IEnumerable<VirtualTreeViewNode>)hierarchyModel.ViewNodes).FindIndex(v => v.Tag.Equals(node));
                if (!node.IsExpanded)
                {
                    hierarchyModel.Expand(viewNodeIndex);
                }
                else
                {
                    hierarchyModel.Collapse(viewNodeIndex);
                }
            }

            if (isInProgress)
            {
                inProgressNodes.TryRemove(nodeId, out _);
            }

            return GetRefreshHierarchyScript(PromptIndex, bundle.GetInt("clientGeneration", 0));
        }

        protected override void InitializeWithDataForPrompt(ValuesNode adapterResult)
        {
            lock (dataNodeLock)
            {
                previouslySetPromptValues = new List<PromptValue>(PromptModel.GetPromptValues(PromptIndex));
                var listOfSelectedNodes = new List<DataHierarchyNode>();
                // Copies the adapter result into DataHierarchyNode form. Nodes start with no view
                // index (-1) and no metadata.
                var rootNode = adapterResult.ConvertBranch(
                    n =>
                    {
                        var node = new DataHierarchyNode { DataValue = new(PromptDefinition.ValueType, n.Value) };
                        node.Text = n.Text;
                        node.InvariantText = n.InvariantText;
                        node.HasMoreChildren = n.HasMoreChildren;
                        node.MetadataNode = null;
                        node.ViewIndex = -1;
                        return node;
                    });
                rootNode.Traverse(
                    dataNode =>
                    {
                        // Removes saved values that match the initially loaded nodes. Only values
                        // whose nodes are not loaded yet stay pending.
                        if (RemoveMatchingPromptValues(dataNode).Any())
                        {
                            listOfSelectedNodes.Add(dataNode);
                        }
                    });
                // The root stays expanded so its children are the first visible rows.
                rootNode.IsAlwaysExpanded = true;
                // The loader calls GetDataForPrompt to fetch children when a node with more
                // children is expanded.
                hierarchyLoader = new(GetDataForPrompt, rootNode);

                hierarchyModel = new(hierarchyLoader, CancellationToken.None, true);
                foreach (var node in listOfSelectedNodes)
                {
                    hierarchyModel.SetChecked(node, true);
                }
            }
        }

        private static string GetRefreshHierarchyScript(int promptPage, int clientGeneration, bool? enableOkButton = null)
        {
            // The third argument is the serialized enableOkButton. It is null when the caller does
            // not pass it, as ToggleExpand does.
            return Localization.FormatInvariant("Elteno.Data.Access.Prompt.refreshHierarchy({0}, {1}, {2});", promptPage, clientGeneration, JsonSerializer.Serialize(enableOkButton));
        }

        private static PartialHierarchyNodeId GetNodeId(JsonBundle argsBundle)
        {
            HierarchyNodeId.TryConvertFromJson(argsBundle.GetBundle("NodeId"), out var node);
            return (PartialHierarchyNodeId)node;
        }

        private void SetChecked(IEnumerable<PromptValue> previouslySelected)
        {
            foreach (var value in previouslySelected)
            {
                // The value's path has been completed by RemoveMatchingPromptValues, so it leads
                // from the root to an already loaded node.
                var node = GetNodeFromPath(value.Path, hierarchyLoader.CurrentData);
                hierarchyModel.SetChecked(node, true);
            }
        }

        private static DataHierarchyNode GetNodeFromPath(IEnumerable<string> path, DataHierarchyNode root)
        {
            // Follows the path one segment per level, matching children by their value's string
            // form. If no child matches, First throws InvalidOperationException.
            return path.Aggregate(root, (node, pathPart) => node.Children.First(n => n.DataValue.Value.ToString() == pathPart));
        }

        private List<PromptValue> RemoveMatchingPromptValues(DataHierarchyNode dataNode)
        {
            var value = dataNode.Content.DataValue.Value;
            List<PromptValue> resultList = new();
            // j advances only when nothing is removed, because RemoveAt shifts the next entry into
            // slot j.
            for (int j = 0; j < previouslySetPromptValues.Count;)
            {
                if (Equals(previouslySetPromptValues[j].Value, value))
                {
                    // A value with an empty path carries no position, so it matches every node
                    // with an equal value, and its path is filled from the node.
                    var isSelectionSpecial = previouslySetPromptValues[j].Path.Count == 0;
                    // The path runs from the root down to the value. Reversing it and skipping the
                    // value itself leaves the ancestors from parent upward. For example,
                    // ["2020","Q1","Jan"] gives "Q1","2020", which must equal the node's ancestor
                    // values.
                    var oldAncestors = previouslySetPromptValues[j].Path.AsEnumerable().Reverse().Skip(1);
                    var ancestors = HierarchyNodeTraverser.EnumerateAncestors(dataNode)
                        .TakeWhile(n => n.Text is not null) //Traverse svå värden upp tills rotnoden. Vi stanna uppstegningen när texten är null (rotnoden)
                        .Select(n => n.Content.DataValue.Value)
                        .Cast<string>().ToList();

                    if (isSelectionSpecial || ancestors.SequenceEqual(oldAncestors))
                    {
                        var result = previouslySetPromptValues[j];
                        if (isSelectionSpecial)
                        {
                            var mutablePromptValue = result.AsMutable();
                            // The ancestors are collected parent-first, so reversing them builds
                            // the path root-first before the value is appended.
                            foreach (var oldAncestor in ancestors.AsEnumerable().Reverse())
                            {
                                mutablePromptValue.Path.Add(oldAncestor);
                            }
                            mutablePromptValue.Path.Add((string)result.Value);
                            result = mutablePromptValue.AsImmutable();
                        }
                        resultList.Add(result);
                        previouslySetPromptValues.RemoveAt(j);
                    }
                    else
                    {
                        j++;
                    }
                }
                else
                {
                    j++;
                }
            }
            return resultList;
        }

        private DataHierarchyNode GetNode(PartialHierarchyNodeId nodeId)
        {
            // Each index in the id selects a child, starting from the loader's root, so the id
            // depends on the current child order.
            return nodeId.IndexPath.Aggregate(hierarchyLoader.CurrentData, (c, index) => c.Children[index]);
        }

        private ValuesNode GetDataForPrompt(ValuesNode nodeToExpand)
        {
            var dataResult = PromptModel.GetDataForPrompt(PromptIndex, CancellationToken, nodeToExpand);
            // The result is checked with AssertSuccessful before its content is handed to the
            // loader.
            dataResult.AssertSuccessful();
            return dataResult.Content;
        }

        private JsonBundle CreateJsonBundle(VirtualTreeViewNode node, bool isParentToPreviouslySelected, bool isPreviouslySelected)
        {
            var id = new PartialHierarchyNodeId(((DataHierarchyNode)node.Tag).GetPathArray());
            return new JsonBundle
            {
                ["NodeId"] = id.CreateJsonBundle(),
                ["Text"] = node.Text,
                ["IsLeaf"] = !node.HasChildren,
                ["IsInProgress"] = inProgressNodes.ContainsKey(id),
                ["IsExpanded"] = node.IsExpanded,
                ["Level"] = node.Level,
                ["FilteredByOthers"] = true,
                ["IsTriState"] = (node.CheckState == VirtualTreeViewNodeCheckState.Mixed) || isParentToPreviouslySelected,
                ["IsChecked"] = (node.CheckState == VirtualTreeViewNodeCheckState.Checked) || isPreviouslySelected
            };
        }
    }
}
