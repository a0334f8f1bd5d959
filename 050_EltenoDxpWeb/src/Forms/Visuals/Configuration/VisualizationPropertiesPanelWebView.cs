/*
 * Keeps the server side of a visualization properties panel: a multi-select of configurable nodes
 * decides which property views exist, and the panel sends their ids to the client. A change in
 * node selection, or a firing of the selected nodes' properties trigger, tears down the property
 * views and rebuilds them. The rebuild happens only while the panel has nonzero width, and
 * shrinking to zero width removes them. A property gets a view only when every selected node
 * supplies one under the same MultiSelectId. A separate metadata trigger refreshes menus and
 * selected-node metadata without rebuilding properties, and a private lock guards the property
 * list across reads, resizes and rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Web.Typed;

namespace Elteno.Dxp.Web.Forms.Visuals.Configuration
{
    internal sealed class VisualizationPropertiesPanelWebView : TypedWebView<Document, VisualizationPropertiesPanelWebView.InitArgs>
    {
        /// <summary>
        /// Shown property views, read and changed under webViewLock. Resize and container-lock
        /// handlers add properties only when this list is empty, so it also marks whether
        /// properties are already built.
        /// </summary>
        private readonly List<ConfigurablePropertyWebView> propertyWebViews;

        private readonly ConfigurableNodesMultiSelectWebView configurableNodesMultiSelectWebView;

        private readonly ConfigurableMultiSelectWebView configurableMultiSelectWebView;

        /// <summary>
        /// Replaced whenever a new trigger is set, so each field holds at most one live
        /// subscription.
        /// </summary>
        private ExternalEventManager propertyCollectionEventManager;

        private ExternalEventManager metadataEventManager;

        private readonly object webViewLock = new object();

        public VisualizationPropertiesPanelWebView(Document document)
            : base(document, true)
        {
            propertyWebViews = new List<ConfigurablePropertyWebView>();

            // The callback lets the multi-select view check this panel's current width at any
            // time.
            configurableMultiSelectWebView = new ConfigurableMultiSelectWebView(document, () => IsVisible);
            AddChild(configurableMultiSelectWebView);

            configurableNodesMultiSelectWebView = new ConfigurableNodesMultiSelectWebView(document, configurableMultiSelectWebView);
            // Any change to the node selection rebuilds the property collection.
            configurableNodesMultiSelectWebView.OnMultiSelectSetChange += UpdatePropertyCollection;
            AddChild(configurableNodesMultiSelectWebView);

            AddChild(new MarkingsWebView(document, configurableNodesMultiSelectWebView, configurableMultiSelectWebView));
            AddChild(new FilteringSchemesPanelWebView(document, configurableNodesMultiSelectWebView));
            AddChild(new HelpActionLogWebView(document));

            // With zero width at construction this only clears and raises Update with an empty id
            // list.
            UpdatePropertyCollection();
        }

        public override VisualizationPropertiesPanelWebView.InitArgs InitializationArg
        {
            get
            {
                // The lock keeps the id list from being read halfway through a rebuild.
                lock (webViewLock)
                {
                    return new InitArgs(Id, CreateUpdateSettings());
                }
            }
        }

        public override string InitializationFunction => "Elteno.Visuals.Configuration.VisualizationPropertiesPanel.initialize";

        /// <summary>
        /// Zero width counts as hidden; property views are built only while this is true.
        /// </summary>
        private bool IsVisible => Size.Width > 0;

        [Read, Synchronized()]
        public VisPropPanelSettings GetSettings(string searchExpression = null)
        {
            lock (webViewLock)
            {
                // A null search expression is passed on as an empty string.
                return GetPanelSettings(searchExpression ?? string.Empty);
            }
        }

        [Read, Synchronized()]
        public VisPropPanelSearch Search(string searchExpression)
        {
            lock (webViewLock)
            {
                // The result carries the MultiSelectId of each matching property view.
                var matches = SearchableCollection.FindAll(searchExpression, propertyWebViews);

                return new VisPropPanelSearch(
                    searchExpression,
                    matches.Select(wv => wv.MultiSelectId).ToArray()
                );
            }
        }

        public void SetPropertyCollectionTrigger(Trigger collectionTrigger)
        {
            // The previous subscription is dropped first, so only the latest trigger drives
            // rebuilds.
            propertyCollectionEventManager?.Dispose();

            propertyCollectionEventManager = new ExternalEventManager();
            propertyCollectionEventManager.AddEventHandler(
                () =>
                {
                    ExchangeSnapshot();
                    UpdatePropertyCollection();
                },
                collectionTrigger);
        }

        /// <summary>
        /// Both managers are nulled after disposal, so a second Dispose call skips them through the
        /// null-conditional calls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            propertyCollectionEventManager?.Dispose();
            propertyCollectionEventManager = null;
            metadataEventManager?.Dispose();
            metadataEventManager = null;
        }

        protected override void OnContainerBoxLocked()
        {
            base.OnContainerBoxLocked();

            lock (webViewLock)
            {
                // This builds the properties once the box is locked if the panel is already
                // visible and none exist yet, which avoids building them twice.
                if (Size.Width > 0 && propertyWebViews.Count == 0)
                {
                    AddProperties();
                }
            }
        }

        protected override void OnResize()
        {
            base.OnResize();

            // This local function sends the new id list to the client and refreshes the
            // multi-select view.
            void UpdateUI()
            {
                TriggerUpdateEvent();
                configurableMultiSelectWebView.Update();
            }

            lock (webViewLock)
            {
                // Becoming visible builds the views. Becoming hidden cancels pending reads and
                // tears them down. A resize that keeps the panel visible with views present
                // changes nothing.
                if (Size.Width > 0 && propertyWebViews.Count == 0)
                {
                    AddProperties();
                    UpdateUI();
                }
                else if (Size.Width == 0 && propertyWebViews.Count > 0)
                {
                    CancelAllReadOperations();
                    RemoveExistingProperties();
                    UpdateUI();
                }
            }
        }

        /// <summary>
        /// Left empty: refreshes come from the node triggers and selection changes instead.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        /// <summary>
        /// Both subscriptions are set up before the empty check, so they exist even with no
        /// selection. Example: selected nodes A and B, where A offers ids 1 and 2 and B offers 2
        /// and 3. Group 1 has one tuple, which is not 2, so it is dropped. Group 2 has two tuples,
        /// so one view is built from both.
        /// </summary>
        void AddProperties()
        {
            var configurableNodes = SelectedConfigurableNodes().ToArray();

            SetPropertyCollectionTrigger(Trigger.CreateCompositeTrigger(configurableNodes.Select(node => node.GetPropertiesTrigger()).ToArray()));

            var configurableMultiSelectNodes = configurableNodesMultiSelectWebView.ConfigurableNodes();
            // The metadata trigger covers every node in the multi-select, not just the selected
            // ones.
            SetMetadataTrigger(Trigger.CreateCompositeTrigger(configurableMultiSelectNodes.Select(node => node.GetMetadataTrigger()).ToArray()));

            if (configurableNodes.Length == 0)
            {
                return;
            }

            var propertyGroups = configurableNodes.SelectMany(node => node.GetConfigurableProperties().Select(ps => (ps.Item1, ps.Item2, node.Metadata)))
                .GroupBy(tuple => tuple.Item1.MultiSelectId);

            foreach (var tuples in propertyGroups.Select(grouping => grouping.ToArray()).
                Where(tuples => tuples.Length == configurableNodes.Length))
            {
                var webView = new ConfigurablePropertyWebView(Model, tuples);
                propertyWebViews.Add(webView);
                AddChild(webView);
            }
        }

        VisPropPanelSettings GetPanelSettings(string searchExpression)
        {
            var configurableMultiSelectNodes = configurableNodesMultiSelectWebView.ConfigurableNodes();
            // While hidden, the selected-metadata list sent to the client is empty.
            var configurableNodes = IsVisible ? SelectedConfigurableNodes().ToList() : new List<IConfigurableNode>();

            return new VisPropPanelSettings(
                Id,
                configurableNodesMultiSelectWebView.Id,
                propertyWebViews.ToArray().Select(webView => webView.GetInitializationSettings()).ToArray(),
                Search(searchExpression),
                configurableMultiSelectNodes.Select(node =>
                    {
                        var metadata = node.Metadata;
                        var menuItems = node.GetContextMenuItems().Cast<ConfigurableNodeMenuItem>().ToArray();
                        var add = node.GetAddMenuItems();
                        var addItems = add?.Cast<ConfigurableNodeAddItem>().ToArray();
                        return new ConfigurableNodeSettings(metadata, menuItems, addItems);
                    }).
                ToArray(), configurableNodes.Select(l => l.Metadata).ToArray());
        }

        /// <summary>
        /// This disposes both subscriptions as well. AddProperties is what creates them again.
        /// </summary>
        private void RemoveExistingProperties()
        {
            propertyWebViews.ForEach(RemoveAndDisposeChild);
            propertyWebViews.Clear();
            metadataEventManager?.Dispose();
            metadataEventManager = null;
            propertyCollectionEventManager?.Dispose();
            propertyCollectionEventManager = null;
        }

        private IConfigurableNode[] SelectedConfigurableNodes()
        {
            return configurableNodesMultiSelectWebView.SelectedConfigurableNodes();
        }

        private void UpdatePropertyCollection()
        {
            // Pending reads are cancelled before the lock is taken and the views are removed.
            CancelAllReadOperations();

            lock (webViewLock)
            {
                RemoveExistingProperties();

                // While hidden the collection stays empty, but the client still gets an Update
                // with no ids.
                if (Size.Width > 0)
                {
                    AddProperties();
                }

                TriggerUpdateEvent();
            }
        }

        /// <summary>
        /// This mirrors SetPropertyCollectionTrigger, but its handler only pushes fresh menus and
        /// metadata and leaves the property views in place.
        /// </summary>
        private void SetMetadataTrigger(Trigger metadataTrigger)
        {
            metadataEventManager?.Dispose();
            metadataEventManager = new ExternalEventManager();
            metadataEventManager.AddEventHandler(
                () =>
                {
                    ExchangeSnapshot();
                    UpdateMetadata();
                },
                metadataTrigger);
        }

        private void UpdateMetadata()
        {
            var menuItems = configurableNodesMultiSelectWebView.ConfigurableNodes().Select(node =>
                {
                    var metadata = node.Metadata;
                    var items = node.GetContextMenuItems().Cast<ConfigurableNodeMenuItem>().ToArray();
                    var add = node.GetAddMenuItems();
                    var addItems = add?.Cast<ConfigurableNodeAddItem>().ToArray();
                    return new ConfigurableNodeSettings(metadata, items, addItems);
                }).
            ToArray();

            var selectedMetadata = SelectedConfigurableNodes().Select(s => s.Metadata).ToArray();

            // The payload pairs each multi-select node's menus with the metadata of the currently
            // selected nodes.
            TriggerEvent(Events.UpdateMetadata, new UpdateMetadataEvent(menuItems, selectedMetadata));
        }

        private void TriggerUpdateEvent()
        {
            TriggerEvent(Events.Update, CreateUpdateSettings());
        }

        /// <summary>
        /// The Update payload lists only the ids of the current property views, in list order.
        /// </summary>
        private VisPropPanelUpdateSettings CreateUpdateSettings()
        {
            var propertyIds = propertyWebViews.Select(w => w.Id).ToArray();
            return new VisPropPanelUpdateSettings(propertyIds);
        }

        /// <summary>
        /// These are the typed events raised to the client: Update after any change to the property
        /// set, and UpdateMetadata after the metadata trigger fires.
        /// </summary>
        [TypedEvents]
        public static class Events
        {
            public static readonly TypedEvent<VisPropPanelUpdateSettings> Update = new TypedEvent<VisPropPanelUpdateSettings>("Update");

            public static readonly TypedEvent<UpdateMetadataEvent> UpdateMetadata = new TypedEvent<UpdateMetadataEvent>("UpdateMetadata");
        }

        /// <summary>
        /// These are the arguments passed to the client initialize function: the panel id and its
        /// initial property id list.
        /// </summary>
        internal class InitArgs
        {
            public InitArgs(Guid id, VisPropPanelUpdateSettings updateSettings)
            {
                Id = id;
                UpdateSettings = updateSettings;
            }

            public Guid Id { get; }

            public VisPropPanelUpdateSettings UpdateSettings { get; }
        }
    }
}
