using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Data.Access.Modeling.Prompting;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Web.Forms.Data
{
    /// <summary>
    /// Handles requests for the server side of the connection prompt using a list based prompt.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class NonHierarchicalPage : ConnectionPromptPage
    {
        /// <summary>
        /// Logs under the base page type, so output from this class shares that logger's name and
        /// level settings.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConnectionPromptPage));
        private readonly object valuesLock = new object();
        /// <summary>
        /// Bumped each time a search changes the visible list, so a selection sent against an older
        /// list can be recognised and dropped.
        /// </summary>
        private int generation;
        /// <summary>
        /// Counts GetVisibleItems calls between cloning the tree and storing the result; while
        /// above zero, SelectValues makes no change.
        /// </summary>
        private int searchingThreads;
        private MutableValuesNode valuesNode;
        private string searchExpression = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="NonHierarchicalPage"/> class.
        /// </summary>
        public NonHierarchicalPage(ConnectionPromptModel promptModel, int promptIndex, CancellationToken cancellationToken)
          : base(promptModel, promptIndex, cancellationToken)
        {
        }

        /// <inheritdoc/>
        public override int TotalItemCount
        {
            get
            {
                lock (this.valuesLock)
                {
                    // Counts direct children of the root, whether marked or not, and is 0 before
                    // the prompt data has been loaded.
                    return this.valuesNode == null ? 0 : this.valuesNode.Children.Count;
                }
            }
        }

        /// <inheritdoc/>
        public override JsonBundle GetVisibleItems(JsonBundle argsBundle, bool initial = false)
        {
            int low = argsBundle.GetInt("low", 0);
            int high = argsBundle.GetInt("high", int.MaxValue);
            string searchExpr = argsBundle.GetString("searchExpression", string.Empty);
            bool hasChanged = false;

            // Searches a clone outside the lock and increments searchingThreads; SetSearchResult
            // must follow on every path to decrement it again.
            MutableValuesNode values = this.CloneValuesNodeForSearch();

            // Only a changed expression reruns the search; paging with the same expression reuses
            // the stored tree as it is.
            if (this.searchExpression != searchExpr)
            {
                values = Search(values, searchExpr);
                // A new search restarts the window at the top with the same size, so low 40 and
                // high 59 become low 0 and high 19.
                high -= low;
                low = 0;
                hasChanged = true;
            }

            // Stores the result even when it was not searched, which replaces the tree with the
            // fresh clone.
            int newGeneration = this.SetSearchResult(values, searchExpr, hasChanged);

            List<JsonBundle> items = new List<JsonBundle>();
            IDataFormatter formatter = null;
            if (ConnectionPromptModel.ValueNeedsFormattingForJson(this.PromptDefinition.ValueType))
            {
                formatter = this.PromptModel.GetFormatter(this.PromptIndex);
            }

            int actualCount = 0;
            // Starts at low because the skipped rows are counted only in actualCount. Rows past
            // high add to the total without being sent, so the client gets the full visible count.
            int totalCount = low;
            foreach (var node in GetVisibleNodes(values))
            {
                // High is inclusive: low 0 and high 19 send up to 20 items.
                if (actualCount > high)
                {
                    totalCount += 1;
                }
                else if (actualCount < low)
                {
                    actualCount += 1;
                }
                else
                {
                    var text = node.Text;
                    // Time values without display text are formatted here from the DateTime, or
                    // shown as the empty-value text when null.
                    if (this.PromptDefinition.ValueType.IsTime && string.IsNullOrEmpty(text))
                    {
                        text = node.Content.Value == null ? ConnectionPromptModel.DisplayTextEmpty : ConnectionPromptModel.Format((DateTime)node.Content.Value, this.PromptDefinition.ValueType);
                    }
                    JsonBundle bundle = new JsonBundle { ["Text"] = text,
                                                        ["InvariantText"] = node.Content.InvariantText,
                                                        ["Value"] = formatter != null && node.Content.Value != null ? formatter.Format(node.Content.Value) : node.Content.Value,
                                                        ["Selected"] = node.Content.IsSelected };
                    items.Add(bundle);
                    actualCount += 1;
                    totalCount += 1;
                }
            }
            return new JsonBundle
            {
                ["TopIndex"] = low,
                ["Items"] = items,
                ["totalVisibleValues"] = totalCount,
                ["generation"] = newGeneration
            };
        }

        /// <inheritdoc/>
        public override string SelectValues(JsonBundle argsBundle)
        {
            string message = null;
            int requestedGeneration = argsBundle.GetInt("generation", 0);

            lock (this.valuesLock)
            {
                // Rejects a selection made against an outdated list or while a search is running.
                // The null result tells the caller nothing was applied.
                if (requestedGeneration != this.generation || this.searchingThreads > 0)
                {
                    return null;
                }

                // Indices in the request refer to positions in the visible, marked list of the
                // current generation.
                this.UpdateSelection(this.valuesNode, argsBundle);
                var selectedValues = GetSelectedValues(this.valuesNode);
                this.PromptModel.SetPromptValues(this.PromptIndex, selectedValues);

                bool outsideLowerBound = selectedValues.Count < this.PromptDefinition.MinSelectionCount;
                bool outsideUpperBound = selectedValues.Count > this.MaxSelectionCount;

                if (outsideLowerBound || outsideUpperBound)
                {
                    if (Log.IsDebugEnabled)
                    {
                        if (outsideLowerBound) Log.DebugFormat("outsideLowerBound selectedValues.Count: {0}", selectedValues.Count);
                        if (outsideUpperBound) Log.DebugFormat("outsideUpperBound selectedValues.Count: {0}", selectedValues.Count);
                    }

                    // The prompt values have already been stored at this point; an out-of-bounds
                    // count only produces a message and does not undo them.
                    message = Localization.Format(WebControlResources.ConnectionPromptPage_SelectValuesOutsideBounds, selectedValues.Count);
                }

                // Builds a client script call. The second argument is true only when no bounds
                // message was produced.
                return Localization.FormatInvariant("Elteno.Data.Access.Prompt.validate(-1, {0}, {1}, {2}, null);",
                    this.PromptIndex,
                    JsonSerializer.Serialize(message == null),
                    JsonSerializer.Serialize(new[] { message }));
            }
        }

        /// <inheritdoc/>
        public override string ToggleExpand(JsonBundle bundle)
        {
            return null;
        }

        /// <inheritdoc/>
        protected override void InitializeWithDataForPrompt(ValuesNode result)
        {
            var selectedValues = this.PromptModel.GetPromptValues(PromptIndex);
            var selectedValuesSet = new HashSet<object>(selectedValues.Select(v => v.Value));
            var newSelectedValues = new HashSet<PromptValue>();

            // Document prompts build no value tree, so valuesNode stays null and the list is
            // empty.
            if (this.PromptDefinition.SelectedPromptType != PromptType.Document)
            {
                lock (this.valuesLock)
                {
                    this.valuesNode = HierarchyNodeTraverser.ConvertBranch<ValuesNode, MutableValuesNode>(result.Content, n => {
                        var copy = n.ShallowCopy;
                        // Every node starts marked, so all values are visible until a search runs.
                        copy.Content.IsMarked = true;
                        if (selectedValuesSet.Contains(n.Value))
                        {
                            copy.Content.IsSelected = true;
                            newSelectedValues.Add(new PromptValue(n.Value, Array.Empty<string>(), n.Text, n.InvariantText));
                        }
                        return copy;
                    });
                    this.valuesNode.IsAlwaysExpanded = true;
                }
            }

            // Range prompts keep every previous value and its position, but clear the Value of
            // those not found in the new data. Other prompts keep only the matched values.
            if (this.IsRange)
            {
                var values = selectedValues.Select(v => {
                    if (newSelectedValues.Contains(v))
                    {
                        return v;
                    }
                    var mutable = v.AsMutable();
                    mutable.Value = null;
                    return mutable.AsImmutable();
                });
                this.PromptModel.SetPromptValues(this.PromptIndex, values);
            }
            else
            {
                this.PromptModel.SetPromptValues(this.PromptIndex, newSelectedValues);
            }
        }

        /// <summary>
        /// Adds or removes a selection from the visible nodes between <paramref name="topIndex"/> and <paramref name="bottomIndex"/>.
        /// </summary>
        /// <param name="valuesNode">the root node.</param>
        /// <param name="topIndex">the index of the node that indicates where to start applying the selection.</param>
        /// <param name="bottomIndex">the index of the node that indicates where to stop applying the selection.</param>
        /// <param name="selected">indicating if the node should be selected or not.</param>
        private static void AddOrRemoveSelection(MutableValuesNode valuesNode, int topIndex, int bottomIndex, bool selected)
        {
            // Indices are positions in the visible list; topIndex must be at least 0 and
            // bottomIndex below its count, or the indexer throws.
            var visbileNodes = GetVisibleNodes(valuesNode).ToList();
            for (int i = topIndex; i <= bottomIndex; i++)
            {
                visbileNodes[i].Content.IsSelected = selected;
            }
        }

        /// <summary>
        /// Returns a collection containing all selected values in the given node.
        /// </summary>
        /// <param name="valuesNode">the current values node.</param>
        /// <returns>collection with <see cref="PromptValue"/>s.</returns>
        private static IReadOnlyList<PromptValue> GetSelectedValues(MutableValuesNode valuesNode)
        {
            var list = new List<PromptValue>();
            HierarchyNodeTraverser.Traverse(valuesNode, n => {
                if (n.IsSelected)
                {
                    var pv = new MutablePromptValue { Value = n.Value, DisplayName = n.Text, InvariantDisplayName = n.InvariantText };
                    list.Add(pv.AsImmutable());
                }
            });
            return list;
        }

        /// <summary>
        /// Returns all the visible nodes.
        /// </summary>
        /// <param name="valuesNode">the current values tree.</param>
        /// <returns>simple list with nodes.</returns>
        private static IEnumerable<IHierarchyTreeNode<MutableValuesNode>> GetVisibleNodes(MutableValuesNode valuesNode)
        {
            // Leaves out the root (the node without a parent) and unmarked nodes, so indices match
            // the rows shown to the client.
            return HierarchyNodeTraverser.Enumerate(valuesNode).Where(node => node.Parent != null && node.Content.IsMarked);
        }

        /// <summary>
        /// Selects the visible nodes between <paramref name="topIndex"/> and <paramref name="bottomIndex"/>, other nodes are unselected.
        /// </summary>
        /// <param name="values">the current values tree.</param>
        /// <param name="topIndex">the index of the node that indicates where to start applying the selection.</param>
        /// <param name="bottomIndex">the index of the node that indicates where to stop applying the selection.</param>
        private static void ReplaceSelection(MutableValuesNode values, int topIndex, int bottomIndex)
        {
            // Clears every node first, including hidden ones, so a replace leaves only the given
            // visible range selected.
            HierarchyNodeTraverser.Traverse(values, node => {
                node.IsSelected = false;
            });
            var index = 0;
            foreach (MutableValuesNode node in GetVisibleNodes(values).Cast<MutableValuesNode>())
            {
                // Nodes before topIndex stay unselected; the loop ends after index bottomIndex, so
                // with 2 and 4, rows 2 to 4 are selected.
                node.IsSelected = index >= topIndex;
                index++;
                if (index > bottomIndex)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Gets a new search result for the given search value string.
        /// </summary>
        /// <param name="valuesNode">the current values tree.</param>
        /// <param name="searchString">the search value.</param>
        private static MutableValuesNode Search(MutableValuesNode valuesNode, string searchString)
        {
            MutableValuesNode searchResult;
            HierarchyNodeTraverser.FindAll(searchString, valuesNode, n => n.CreateShallowCopy(), out searchResult);

            return searchResult;
        }

        /// <summary>
        /// Clones a branch that is to be searched through. Also updates the state to keep track of active worker threads.
        /// </summary>
        /// <returns>cloned Values Node.</returns>
        private MutableValuesNode CloneValuesNodeForSearch()
        {
            MutableValuesNode valuesNode;
            lock (this.valuesLock)
            {
                // The clone keeps searches and paging away from the shared tree, which readers may
                // access under the lock.
                HierarchyNodeTraverser.CloneBranch(this.valuesNode, out valuesNode, n => n.CreateShallowCopy());
                this.searchingThreads += 1;
                return valuesNode;
            }
        }

        /// <summary>
        /// Updates the state within a synchronization context after having done a search.
        /// </summary>
        /// <param name="newValuesNode">the new value node.</param>
        /// <param name="newSearchExpression">the new search expression.</param>
        /// <param name="hasChanged">indicator saying if state change should be registered.</param>
        private int SetSearchResult(MutableValuesNode newValuesNode, string newSearchExpression, bool hasChanged)
        {
            lock (this.valuesLock)
            {
                this.valuesNode = newValuesNode;
                this.searchExpression = newSearchExpression;
                this.searchingThreads -= 1;
                if (hasChanged)
                {
                    // Only a changed search invalidates the client's indices; plain paging keeps
                    // the generation.
                    this.generation += 1;
                }

                return this.generation;
            }
        }

        /// <summary>
        /// Updates the selection given a collection of selections.
        /// </summary>
        /// <param name="values">the current values tree.</param>
        /// <param name="argsBundle">the collection with selections.</param>
        private void UpdateSelection(MutableValuesNode values, JsonBundle argsBundle)
        {
            if (this.PromptDefinition.SelectedPromptType == PromptType.Single)
            {
                // This prompt type sends a single index under pendingSelects instead of a list of
                // operations.
                var index = argsBundle.GetInt("pendingSelects", 0);
                ReplaceSelection(values, index, index);
            }
            else
            {
                foreach (var pendingSelect in argsBundle.GetBundles("pendingSelects"))
                {
                    // Operations are applied in order; unknown or missing operations are ignored.
                    var operation = pendingSelect.GetString("operation", null);
                    int low = pendingSelect.GetInt("low", 0);
                    int high = pendingSelect.GetInt("high", 0);
                    if (operation == "replace")
                    {
                        ReplaceSelection(values, low, high);
                    }
                    else if (operation == "add")
                    {
                        AddOrRemoveSelection(values, low, high, true);
                    }
                    else if (operation == "remove")
                    {
                        AddOrRemoveSelection(values, low, high, false);
                    }
                }
            }
        }
    }
}
