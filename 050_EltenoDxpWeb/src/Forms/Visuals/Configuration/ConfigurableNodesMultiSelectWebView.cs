/*
 * Tracks which configurable nodes are selected inside each configurable chosen in the outer
 * ConfigurableMultiSelectWebView, with one MultiSelectSet of node ids per configurable Id. When
 * the outer selection changes, the sets are brought into line with it: sets of configurables that
 * drop out are kept aside and reused, minus stale ids, when those configurables come back. A
 * composite trigger built from the selected configurables' node triggers prunes selections when
 * nodes change. Menu and add actions run against nodes of the selected configurables and get
 * callbacks that change either selection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Web.Typed;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal sealed class ConfigurableNodesMultiSelectWebView : TypedWebView<Document, ConfigurableNodesMultiSelectWebView.InitArgs>
    {
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
        internal class InitArgs
        { }

        private readonly ConfigurableMultiSelectWebView configurableMultiSelectWebView;

        /// <summary>
        /// Live selection per selected configurable Id; OnConfigurablesChanged keeps its keys equal
        /// to the outer view's selected configurables, which SelectedConfigurableNodes and
        /// OnConfigurableNodesChanged rely on when they index it.
        /// </summary>
        private readonly Dictionary<Guid, MultiSelectSet> sets;

        /// <summary>
        /// Sets of configurables that left the selection, kept under their Id so
        /// OnConfigurablesChanged can restore them; an entry is overwritten each time its
        /// configurable leaves again.
        /// </summary>
        private readonly Dictionary<Guid, MultiSelectSet> selectionMemory;

        /// <summary>
        /// Rebuilt by every SetConfigurableNodesTrigger call, which disposes the previous one so
        /// only the current trigger stays subscribed.
        /// </summary>
        private ExternalEventManager nodesEventManager = null;

        /// <summary>
        /// While true, set callbacks do not raise OnMultiSelectSetChange, so a batch of changes
        /// raises it once.
        /// </summary>
        private bool updatingInternally = false;

        public ConfigurableNodesMultiSelectWebView(Document document, ConfigurableMultiSelectWebView configurableMultiSelectWebView) : base(document, false)
        {
            this.configurableMultiSelectWebView = configurableMultiSelectWebView;
            sets = new Dictionary<Guid, MultiSelectSet>();
            selectionMemory = new Dictionary<Guid, MultiSelectSet>();
            this.configurableMultiSelectWebView.OnMultiSelectSetChange += OnConfigurablesChanged;
            OnConfigurablesChanged();
            SetConfigurableNodesTrigger();
        }

        public event Action OnMultiSelectSetChange;

        /// <summary>
        /// Union of node ids across all sets, regardless of which configurable they belong to.
        /// </summary>
        public Set<Guid> SelectedNodesIds => new Set<Guid>(sets.Values.SelectMany(s => s));

        public IConfigurableNode[] ConfigurableNodes() => configurableMultiSelectWebView.SelectedConfigurables().SelectMany(vis => vis.GetConfigurableNodes()).ToArray();

        public IConfigurableNode[] SelectedConfigurableNodes() =>
            configurableMultiSelectWebView.SelectedConfigurables().SelectMany(
            configurable => {
                var nodes = configurable.GetConfigurableNodes();
                // Ids with no matching node are dropped by WhereNotNull rather than failing.
                return sets[configurable.Id].Select(id => nodes.FirstOrDefault(node => node.Metadata.Id.Equals(id))).WhereNotNull();
            }).ToArray();

        // Extract node triggers into a composite trigger used to refresh this html control when nodes update
        public void SetConfigurableNodesTrigger()
        {
            //Get all triggers from the configurable nodes 
            var trigger = Trigger.CreateCompositeTrigger(configurableMultiSelectWebView.SelectedConfigurables().Select(n => n.GetNodeTrigger()).ToArray());
            nodesEventManager?.Dispose();
            nodesEventManager = new ExternalEventManager();
            nodesEventManager.AddEventHandler(() =>
            {
                // The snapshot exchange runs before the pruning pass, so that pass reads the
                // configurables' nodes after the update.
                ExchangeSnapshot();
                // update the control for the configurable correctly when its node's change
                OnConfigurableNodesChanged();
            },
            trigger);
        }

        public override string InitializationFunction => null;
        public override InitArgs InitializationArg => null;

        [Modify]
        public void HandleMultiSelect(SelectedNodeIdentifier[] selectedNodes)
        {
            // If the selected nodes are child nodes we replace the whole selection with them
            selectedNodes.GroupBy(node => node.ParentId ?? Guid.Empty, node => node.Id).ForEach(grouping => ReplaceSelection(grouping.Key, grouping.ToArray()));

            // A top-level node counts as its own configurable, so in the example above the kept
            // configurables are P and Q.
            var selectedConfigurables = selectedNodes.Select(node => node.ParentId ?? node.Id).ToHashSet();
            // ToArray copies the keys first because the outer HandleMultiSelect can raise
            // OnMultiSelectSetChange, which runs OnConfigurablesChanged and edits sets while this
            // loop is running. Each configurable left out of the new selection whose visual is on
            // the active page is passed to the outer view's HandleMultiSelect.
            sets.Keys.Where(id => !selectedConfigurables.Contains(id)).ToArray().ForEach(configurableNodeId =>
            {
                var configurableVis = Model.ActivePageReference?.Visuals.FirstOrDefault(vis => vis.As<IConfigurable>()?.Id == configurableNodeId);
                if (configurableVis != null)
                    configurableMultiSelectWebView.HandleMultiSelect(new MultiSelection(configurableVis.Id, true, false, null));
            });
        }

        public void ReplaceSelection(Guid parentId, Guid[] selectedNodes)
        {
            if (parentId.Equals(Guid.Empty) || !sets.TryGetValue(parentId, out var set)) return;

            // If the active visual is still selected we keep it as active, otherwise we make the last selected node active.
            var newActive = selectedNodes.Contains(set.ActiveVisual) ? set.ActiveVisual : selectedNodes.Last();
            set.Set(newActive, selectedNodes, true);
        }

        [Modify]
        public void InvokeMenuItem(Guid nodeId, MenuIdentifier menuIdentifier, string argument)
        {
            // The node is searched among all nodes of the selected configurables, not only the
            // selected nodes.
            var configurableNode = ConfigurableNodes().FirstOrDefault(node => node.Metadata.Id == nodeId);
            var actionToInvoke = configurableNode?.GetContextMenuItems().FirstOrDefault(menu => menu.Type == menuIdentifier);

            if (actionToInvoke == null)
                return;

            // The action gets the argument plus two callbacks: one selects a visual in the outer
            // view, the other makes one node the whole selection under its parent.
            actionToInvoke.Invoke(new(argument,
                (visual) => configurableMultiSelectWebView.HandleMultiSelect(new MultiSelection(visual.Id, false, false, null)),
                (idToSelect, parentId) => ReplaceSelection(parentId, new[] { idToSelect })));
        }

        [Modify]
        public void InvokeAddItem(Guid nodeId, string id)
        {
            var configurableNode = ConfigurableNodes().FirstOrDefault(node => node.Metadata.Id == nodeId);
            // Add items form a tree, so the search runs over a flattened list; a node whose
            // GetAddMenuItems returns null ends here as no action.
            var actionToInvoke = configurableNode?.GetAddMenuItems()?.SelectMany(Flatten).FirstOrDefault(menu => menu.Id == id);

            if (actionToInvoke == null)
                return;

            actionToInvoke.Invoke(new(string.Empty,
                (visual) => configurableMultiSelectWebView.HandleMultiSelect(new MultiSelection(visual.Id, false, false, null)),
                (idToSelect, parentId) => ReplaceSelection(parentId, new[] { idToSelect })));

            // Pre-order flattening: A with children B (which holds C) and D gives [A, B, C, D].
            static ConfigurableNodeAddAction[] Flatten(ConfigurableNodeAddAction item) => item.ChildrenOrEmpty.SelectMany(Flatten).Prepend(item).ToArray();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposed before the base so the trigger handler stops firing first.
            nodesEventManager?.Dispose();
            nodesEventManager = null;
            base.Dispose(disposing);
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        /// <summary>
        /// Passed to every new MultiSelectSet as its change callback and also called directly after
        /// batch updates.
        /// </summary>
        private void OnMultiSelectSetChanged()
        {
            if (updatingInternally)
                return;
            OnMultiSelectSetChange?.Invoke();
        }

        private void OnConfigurablesChanged()
        {
            var configurables = configurableMultiSelectWebView.SelectedConfigurables();
            // The trigger is rebuilt first so it covers exactly the configurables selected now.
            SetConfigurableNodesTrigger();

            // Handle keys that have been removed
            var keysToRemove = sets.Keys.Where(key => configurables.All(v => v.Id != key)).ToArray();

            // Handle keys that have been added
            var keysToAdd = configurables.Where(v => !sets.ContainsKey(v.Id)).ToArray();

            keysToRemove.ForEach(key =>
            {
                selectionMemory[key] = sets[key];
                sets.Remove(key);
            });

            keysToAdd.ForEach(configurable =>
            {
                // If we remember the set for this configurable, remove ids for nodes that doesn't exist anymore, otherwise create a new set.
                if (selectionMemory.TryGetValue(configurable.Id, out var set))
                {
                    var available = configurable.GetConfigurableNodes().Select(n => n.Metadata.Id).ToHashSet();
                    var remove = set.Where(id => !available.Contains(id)).ToArray();
                    // Each id no longer present among the configurable's nodes is passed to
                    // Toggle; the same set object also stays in selectionMemory.
                    remove.ForEach(set.Toggle);

                    sets.Add(configurable.Id, set);

                    // If pruning left one entry and the active node was among the removed ids, the
                    // first node with properties becomes active, or Guid.Empty if none has
                    // properties.
                    if (set.Count == 1 && remove.Contains(set.ActiveVisual))
                        set.SetActiveVisual(FirstNodeWithProperties(configurable)?.Metadata.Id ?? Guid.Empty, false);
                }
                else
                {
                    var firstId = FirstNodeWithProperties(configurable)?.Metadata.Id ?? Guid.Empty;
                    // A new set starts from the first node with properties; firstId is Guid.Empty
                    // when no node has any.
                    sets.Add(configurable.Id, new MultiSelectSet(OnMultiSelectSetChanged, firstId));
                }
            });

            // One event covers all additions and removals; nothing is raised when the
            // configurables are unchanged.
            if (keysToAdd.Length > 0 || keysToRemove.Length > 0)
                OnMultiSelectSetChanged();
        }

        private void OnConfigurableNodesChanged()
        {
            // Set callbacks are held back for the whole loop, and a single OnMultiSelectSetChanged
            // follows it.
            updatingInternally = true;
            configurableMultiSelectWebView.SelectedConfigurables().ForEach(configurable =>
            {
                var availableNodeIds = configurable.GetConfigurableNodes().Select(n => n.Metadata.Id).ToArray();
                var set = sets[configurable.Id];
                var currentSelection = set.ToArray();

                var intersection = currentSelection.Where(id => availableNodeIds.Contains(id)).ToArray();

                // This covers a configurable that still has nodes but none of its selected ones
                // remain. It gets a fresh active node and skips pruning; the return only ends this
                // configurable's lambda. If no node has properties, pruning runs instead. If there
                // are no nodes at all, every selected id is pruned.
                if (availableNodeIds.Length > 0 && intersection.Length == 0)
                {
                    // If we now lost our selection we make the first available node active
                    var firstNode = FirstNodeWithProperties(configurable);
                    if (firstNode != null)
                    {
                        set.SetActiveVisual(firstNode.Metadata.Id, false);
                        return;
                    }
                }
                // Remove the selected nodes that are no longer available
                currentSelection.Where(id => !availableNodeIds.Contains(id)).ForEach(set.Toggle);
            });
            updatingInternally = false;
            OnMultiSelectSetChanged();
        }

        /// <summary>
        /// Returns null when no node exposes any configurable property.
        /// </summary>
        private static IConfigurableNode FirstNodeWithProperties(IConfigurable configurable) =>
            configurable.GetConfigurableNodes().FirstOrDefault(n => n.GetConfigurableProperties().Any());
    }
}
