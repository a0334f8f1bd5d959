/*
 * Property page that lists the layers of one MapChart and lets the user add, duplicate, remove,
 * reorder, enable and configure them, and pick the interactive data layer. The list view shows
 * layers in reverse collection order, so the last layer in MapChart.Layers is the top row, and
 * each row's Tag holds its layer; the interactive-layer combo box uses the same reversed order. A
 * composite trigger fires UpdateControls when the layer collection, the interactive layer
 * reference or any layer's Title or Enabled changes. OnUpdateControls then rebuilds the list, the
 * combo box and the button states, in that order. The add and duplicate menus are rebuilt from the
 * document each time they open, and new layers are selected and handed to the caller's
 * editLayerProperties action. One nested PropertyDialog per layer is cached in
 * NestedPropertyDialogContainer and disposed once its layer is detached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Data;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Web;
using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
using MapChartLayerCollection = Elteno.Dxp.Application.Visuals.Maps.MapChartLayerCollection;
using Elteno.Dxp.Forms.Menu;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    /// <summary>
    /// A property page for the map chart's collection of visualization layers.
    /// </summary>
    internal class MapChartLayersPropertyPage : PropertyPage
    {
        #region Fields
        /// <summary>
        /// The map chart.
        /// </summary>
        private readonly MapChart model;
        /// <summary>
        /// Supplied by the owner of the page; SettingsButtonClicked calls it with a PropertyContext
        /// built for the selected layer, so this page never opens layer settings itself.
        /// </summary>
        private readonly Action<PropertyContext> editLayerProperties;
        /// <summary>
        /// Lets OnLayout stretch the last list column only once after each load; OnLoad resets it
        /// to false.
        /// </summary>
        private bool hasMaximizedLastColumnSinceLoading;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MapChartLayersPropertyPage"/> class.
        /// </summary>
        /// <param name="model">The map chart.</param>
        /// <param name="topicId">The help topic ID.</param>
        /// <param name="editLayerProperties">Action to invoke when clicking the 'Edit layer Properties' button.</param>
        public MapChartLayersPropertyPage(MapChart model, string topicId, Action<PropertyContext> editLayerProperties) : base(topicId)
        {
            // InitializeComponent creates the components container and all controls, so it has to
            // run before the fields and handlers below are set up.
            InitializeComponent();

            // Guarantees a container for the ExternalEventManager below and for the fallback used
            // by NestedPropertyDialogContainer.
            if (this.components == null)
            {
                this.components = new Container();
            }

            this.model = model;
            this.editLayerProperties = editLayerProperties;

            // The combo box holds MapChartDataLayer objects and shows their Title;
            // OnInteractiveLayerComboBoxSelectedIndexChanged reads the selected object back as the
            // model value.
            this.interactiveLayerComboBox.DisplayMember = nameof(MapChartLayer.Title);

            // Handle changed trigger.
            ExternalEventManager externalEventManager = new ExternalEventManager(this.components);
            // UpdateControls runs whenever the composite trigger built by UpdateControlsTrigger
            // fires; the manager is created with this.components, which Dispose disposes.
            externalEventManager.AddEventHandler(this.UpdateControls, this.UpdateControlsTrigger());
        }

        /// <summary>
        /// Sets up only the controls: no model, callback or trigger is assigned, so handlers that
        /// read this.model cannot work on an instance built this way.
        /// </summary>
        private MapChartLayersPropertyPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Nested layer dialogs go into the container this page is sited in, or into the page's own
        /// components when Container is null; OnUpdateControls and GetPropertyDialog both search
        /// this same container.
        /// </summary>
        private IContainer NestedPropertyDialogContainer => this.Container ?? this.components;

        /// <summary>
        /// Constructs a list of tool strip menu items based on the available layer types.
        /// </summary>
        /// <param name="mapChart">The map chart.</param>
        /// <param name="layers">Layer collection the new layer should be added to.</param>
        /// <param name="additionalOnClickHandler">An optional click event handler, called after insert layer event.</param>
        private static ToolStripItem[] CreateAddLayerMenuItems(MapChart mapChart, MapChartLayerCollection layers, Action<MapChartLayer> additionalOnClickHandler)
        {
            // Menu order: the marker and feature data layer items with their table submenus, a
            // submenu with the standard tile and TMS layers, then the image and WMS layers. Data
            // layer items need the chart to load tables and set projection; the others need only
            // the collection.
            return new List<ToolStripItem>
            {
                CreateInsertDataLayerVisualizationItem(mapChart, MapChartLayerTypeIdentifiers.MarkerLayer, additionalOnClickHandler, Resources.MapChartMarkerLayerName),
                CreateInsertDataLayerVisualizationItem(mapChart, MapChartLayerTypeIdentifiers.FeatureLayer, additionalOnClickHandler, Resources.MapChartFeatureLayerName),

                new ToolStripMenuItem
                {
                    Text = Forms.Properties.Resources.MapChartLayersContextMenu,
                    DropDownItems =
                    {
                        CreateInsertLayerVisualizationItem(layers, MapChartLayerTypeIdentifiers.StandardTileLayer, additionalOnClickHandler, Resources.MapChartStandardTileLayerName),
                        CreateInsertLayerVisualizationItem(layers, MapChartLayerTypeIdentifiers.TmsLayer, additionalOnClickHandler, Resources.MapChartTMSLayerName)
                    },
                    Image = Forms.Properties.Resources.MapChart
                },
                CreateInsertLayerVisualizationItem(layers, MapChartLayerTypeIdentifiers.ImageLayer, additionalOnClickHandler, Resources.MapChartImageLayerName),

                CreateInsertLayerVisualizationItem(layers, MapChartLayerTypeIdentifiers.WebMapServiceLayer, additionalOnClickHandler,  Resources.MapChartWMSLayerName)
            }.ToArray();
        }

        /// <summary>
        /// Constructs a menu item for duplicating an existing layer to this visualization.
        /// </summary>
        /// <param name="model">The document node where this property page is used.</param>
        /// <param name="additionalOnClickHandler">An optional click event handler, called after insert event.</param>
        /// <returns>Default configured menu item.</returns>
        private static ToolStripItem CreateDuplicateExistingLayerMenuItems(DocumentNode model, Action<MapChartLayer> additionalOnClickHandler)
        {
            // Walks every page of the enclosing Document, not only the page holding this chart.
            Document document = model.Context.GetAncestor<Document>();
            // Starts disabled and is enabled only once a page qualifies, so the item stays greyed
            // out when no other map chart has layers.
            ToolStripMenuItem rootMenuItem = new ToolStripMenuItem
            {
                Text = Forms.Properties.Resources.MapChartLayersPropertyPage_DuplicateMenuItemText,
                Enabled = false
            };
            foreach (Page page in document.Pages)
            {
                // A page gets a submenu only if it holds another map chart (a DocumentNodeId
                // different from this page's model) with at least one layer.
                if (page.Visuals.Any(visual =>
                    visual.InternalContent is MapChart mapChart
                    && mapChart.DocumentNodeId != model.DocumentNodeId
                    && mapChart.Layers.Count > 0))
                {
                    ToolStripMenuItem pageMenuItem = new ToolStripMenuItem(page.Title);
                    rootMenuItem.Enabled = true;
                    rootMenuItem.DropDownItems.Add(pageMenuItem);

                    foreach (Visual visual in page.Visuals)
                    {
                        // Charts are matched by DocumentNodeId, so the chart being edited is never
                        // offered as a source.
                        if (visual.InternalContent is MapChart mapChart && mapChart.DocumentNodeId != model.DocumentNodeId)
                        {
                            ToolStripMenuItem mapChartMenuItem = new ToolStripMenuItem(visual.Title);
                            pageMenuItem.DropDownItems.Add(mapChartMenuItem);
                            // Layers are listed in reverse collection order, matching the
                            // top-to-bottom order of this page's list view.
                            foreach (MapChartLayer layer in mapChart.Layers.Reverse())
                            {
                                ToolStripMenuItem layerMenuItem = new ToolStripMenuItem(
                                    layer.Title,
                                    MapChartResourceExtensions.GetImageFromLayer(MapChartLayerTypeIdentifiers.GetLayerType(layer)),
                                    (sender, args) =>
                                    {
                                        // The copy is made through AddDuplicateToActiveVisual, and
                                        // the optional handler receives the layer it returns.
                                        MapChartLayer addedLayer = layer.AddDuplicateToActiveVisual();
                                        additionalOnClickHandler?.Invoke(addedLayer);
                                    })
                                {
                                    ToolTipText = layer.Title
                                };
                                mapChartMenuItem.DropDownItems.Add(layerMenuItem);
                            }
                        }
                    }
                }
            }

            return rootMenuItem;
        }

        /// <summary>
        /// Constructs a menu item for inserting a new layer from scratch to this visualization.
        /// </summary>
        /// <param name="layers">Layer collection the new layer should be added to.</param>
        /// <param name="typeId">The type of the new layer.</param>
        /// <param name="tooltip">The UI contextual help tooltip.</param>
        /// <param name="additionalOnClickHandler">An optional click event handler, called after insert layer event.</param>
        /// <param name="debugOnly">To set the text to DEBUG and invariant culture.</param>
        /// <returns>Default configured menu item.</returns>
        private static ToolStripMenuItem CreateInsertLayerVisualizationItem(MapChartLayerCollection layers, MapChartLayerTypeIdentifier typeId, Action<MapChartLayer> additionalOnClickHandler, string tooltip, bool debugOnly = false)
        {
            // The debugOnly flag only appends a " (DEBUG)" suffix to the text; no call in this
            // file sets it.
            return new ToolStripMenuItem(typeId.DisplayName + (debugOnly ? " (DEBUG)" : string.Empty), typeId.GetImageFromLayer(), (s, a) =>
            {
                // Non-data layers start without data, so no data layer auto-configuration runs.
                MapChartLayer newLayer = layers.AddLayerWithHeuristics(typeId, null, performDataLayerAutoConfigWithProgress: false);

                // The handler runs after the layer is in the collection; for this page it is
                // AddLayerPostAction, which selects the layer and opens its settings.
                additionalOnClickHandler?.Invoke(newLayer);
            })
            {
                ToolTipText = tooltip
            };
        }

        /// <summary>
        /// Inserts the layers data into the visualization.
        /// </summary>
        /// <param name="layers">Layer collection the new layer should be added to.</param>
        /// <param name="layerType">Must match the included table reference.</param>
        /// <param name="dataTable">The table that should be used for data layer creation.</param>
        private static MapChartLayer InsertDataLayer(MapChartLayerCollection layers, MapChartLayerTypeIdentifier layerType, DataTable dataTable)
        {
            // Only marker and feature layers are data layers; any other type reaching here fails
            // the consistency assertion.
            ConsistencyChecker.Assert(layerType == MapChartLayerTypeIdentifiers.FeatureLayer || layerType == MapChartLayerTypeIdentifiers.MarkerLayer, "Unhandled data layer type.");
            // Unlike CreateInsertLayerVisualizationItem, the table is passed and data layer
            // auto-configuration runs with progress.
            MapChartLayer newLayer = layers.AddLayerWithHeuristics(layerType, dataTable, performDataLayerAutoConfigWithProgress: true);
            return newLayer;
        }

        /// <summary>
        /// Loads the selected geocoding file from the library.
        /// </summary>
        /// <param name="id">The library id of the built-in geocoding hierarchy file to load.</param>
        /// <param name="document">The document.</param>
        /// <returns>The loaded geocoding table (or null).</returns>
        private static DataTable LoadLibraryGeocodingFile(Guid id, Document document)
        {
            // Written from inside the progress callback and read after it; stays null when the
            // library has no table for the id or loading fails.
            DataTable? dataTable = null;
            // All changes made while loading the library table are grouped in one aggregated
            // transaction, which the finally block either commits or rolls back.
            using (AggregatedTransactionHandle transaction = document.Transactions.BeginAggregatedTransaction())
            {
                document.Context.GetService<ProgressService>().ExecuteWithProgress(WebControlResources.WebMapChart_LoadLibraryGeocodingFile_ProgressTitle, WebControlResources.WebMapChart_LoadLibraryGeocodingFile_ProgressDescription, () =>
                {
                    // Set only after GetGeocodingTableById returns without throwing; any exception
                    // leaves it false so the finally block rolls back.
                    bool commitTransaction = false;
                    try
                    {
                        // We cannot add libraryEntry.DataReference, as that gives a read-only table that breaks the type detection.
                        // Use the geocoding methods for creation to get a read-write table.
                        Tuple<DataTable, LibraryEntry>? libraryTable = Geocoder.GetGeocodingTableById(document.Data, document.Context.GetService<InternalLibraryManager>(), id, true);
                        // A null result, meaning no table for this id, still commits, and the
                        // method then returns null.
                        if (libraryTable != null)
                        {
                            dataTable = libraryTable.Item1;
                        }

                        commitTransaction = true;
                    }
                    catch (Elteno.Dxp.Data.Exceptions.ImportException importException)
                    {
                        // Import and library failures are shown to the user and then rolled back;
                        // the method returns null.
                        ErrorDialog.ShowDialog(Forms.Properties.Resources.AddGeocodingHierarchy_Title, WebControlResources.AddGeocodingHierarchy_Message, importException);
                    }
                    catch (LibraryException libraryException)
                    {
                        ErrorDialog.ShowDialog(Forms.Properties.Resources.AddGeocodingHierarchy_Title, WebControlResources.AddGeocodingHierarchy_Message, libraryException);
                    }
                    catch (CanceledException)
                    {
                    }
                    finally
                    {
                        // Cancellation is swallowed without a dialog and rolled back; any other
                        // exception is rolled back here and then propagates out of the callback.
                        if (commitTransaction)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.Rollback();
                        }
                    }
                });
            }

            // Null means no table (not found, failed or canceled); the click handler in
            // CreateInsertDataLayerVisualizationItem then inserts nothing.
            return dataTable;
        }

        /// <summary>
        /// Constructs a menu item for inserting a new data layer from a loaded table, or a library file that can be loaded.
        /// </summary>
        /// <param name="mapChart">The map chart.</param>
        /// <param name="typeId">The type of the new data layer.</param>
        /// <param name="additionalOnClickHandler">An optional click event handler, called after insert event.</param>
        /// <param name="tooltip">The UI contextual help tooltip.</param>
        /// <returns>Default configured menu item.</returns>
        private static ToolStripMenuItem CreateInsertDataLayerVisualizationItem(MapChart mapChart, MapChartLayerTypeIdentifier typeId, Action<MapChartLayer> additionalOnClickHandler, string tooltip)
        {
            // The root item's shape depends on what is available. With exactly one table eligible
            // for axis controls and no library hierarchies, the root item is itself clickable.
            // Otherwise it gets a submenu of document tables and library hierarchies. With
            // neither, it has no click handler and no submenu.
            ToolStripMenuItem rootItem = new ToolStripMenuItem(typeId.DisplayName)
            {
                Image = typeId.GetImageFromLayer(),
                ToolTipText = tooltip
            };

            // Inserts the layer when it is clicked.
            EventHandler insertDataLayer = (s, a) =>
            {
                // One handler serves every item, and the item's Tag tells which source was chosen:
                // a Pair with a DataTable for a document table, or a Pair with a Guid for a
                // library table.
                ToolStripMenuItem item = (ToolStripMenuItem)s;
                object? clickTag = item.Tag;
                MapChartLayerTypeIdentifier layerType;
                DataTable dataTable;
                if (clickTag is Pair<MapChartLayerTypeIdentifier, DataTable> dataTableClick)
                {
                    layerType = dataTableClick.First;
                    dataTable = dataTableClick.Second;
                }
                else
                {
                    // Any tag that is not a DataTable pair is taken to be a library pair; only
                    // these two tag types are assigned in this method.
                    Pair<MapChartLayerTypeIdentifier, Guid> libraryClick = (Pair<MapChartLayerTypeIdentifier, Guid>)clickTag!;
                    layerType = libraryClick.First;
                    Guid libraryTableReferenceId = libraryClick.Second;
                    Document? document = mapChart.Context.GetService<Document>();
                    // The library table is loaded only on click, so opening the menu does not load
                    // geocoding files.
                    dataTable = LoadLibraryGeocodingFile(libraryTableReferenceId, document);
                    // Null means loading failed, was canceled or found nothing, so no layer is
                    // inserted.
                    if (dataTable is null)
                    {
                        return;
                    }
                }

                MapChartLayer newLayer = InsertDataLayer(mapChart.Layers, layerType, dataTable);

                // If no projection is set on map chart, set layer only as xy.
                if (mapChart.Projection == Projection.None)
                {
                    // Only the None case is copied; for any other chart projection the layer keeps
                    // what AddLayerWithHeuristics gave it.
                    newLayer.Projection = Projection.None;
                }

                // Same post action as the non-data items, guarded against a null layer.
                if (additionalOnClickHandler != null && newLayer != null)
                {
                    additionalOnClickHandler(newLayer);
                }
            };

            // If documents own DataTables contain any with GeocodingHierarchy (included in axes controls).
            DataManager dataManager = mapChart.Context.GetService<DataManager>();
            // Document tables offered as sources are those with IncludeInAxisControls set, in
            // DataManager order.
            List<DataTable> documentGeocodingHierarchies = dataManager.Tables.Where(t => t.IncludeInAxisControls).ToList();

            IEnumerable<Tuple<GeocodingHierarchy, LibraryEntry>> geocodingHierarchies = Geocoder.GetLibraryGeocodingHierarchies(dataManager.Context.GetService<GeocodingLibraryEntryCacheService>());

            // Materialize the list.
            IList<Tuple<GeocodingHierarchy, LibraryEntry>> librayEntries = geocodingHierarchies as IList<Tuple<GeocodingHierarchy, LibraryEntry>> ?? geocodingHierarchies.ToList();
            // Built from the hierarchies only, with includeInvalid false; hasLibEntries reflects
            // this collection, not the raw entry list.
            GeocodingHierarchiesCollection libraryGeocodingHierarchies = GeocodingHierarchiesCollection.FromHierarchies(librayEntries.Select(tuple => tuple.Item1), includeInvalid: false);
            // True when at least one library hierarchy survives the filter; it drives both the
            // submenu layout and the separator.
            bool hasLibEntries = libraryGeocodingHierarchies.Any();

            // Construct the submenu with available data tables.
            if (documentGeocodingHierarchies.Count == 1 && hasLibEntries is false)
            {
                // Single-table shortcut: clicking the root item inserts the layer directly from
                // that table without a submenu.
                rootItem.Tag = new Pair<MapChartLayerTypeIdentifier, DataTable>(typeId, documentGeocodingHierarchies[0]);
                rootItem.Click += insertDataLayer;
            }
            else if (hasLibEntries || documentGeocodingHierarchies.Count > 1)
            {
                // Reached with library hierarchies or with two or more tables; a single table
                // combined with library entries also lands here and appears as a submenu entry.
                foreach (DataTable table in documentGeocodingHierarchies)
                {
                    // Table names pass through EscapeAmpersands before becoming menu text, since
                    // ToolStrip text treats an ampersand as a mnemonic marker.
                    ToolStripMenuItem tableItem = new ToolStripMenuItem(TextHelper.EscapeAmpersands(table.Name))
                    {
                        Tag = new Pair<MapChartLayerTypeIdentifier, DataTable>(typeId, table)
                    };
                    tableItem.Click += insertDataLayer;
                    rootItem.DropDownItems.Add(tableItem);
                }
            }

            // The separator splits document tables from library hierarchies and is added only when
            // both are present. Example: two tables and one hierarchy give table, table,
            // separator, hierarchy.
            if (rootItem.DropDownItems.Count > 0 & hasLibEntries)
            {
                rootItem.DropDownItems.Add(new ToolStripSeparator());
            }

            // Get built-in hierarchies.
            IEnumerable<GeocodingHierarchy> hierarchies = libraryGeocodingHierarchies;
            foreach (GeocodingHierarchy item in hierarchies)
            {
                ToolStripMenuItem hierarchyItem = new ToolStripMenuItem(item.Name)
                {
                    ToolTipText = GeocodingHierarchyMenu.GetHierarchyMenuToolip(item)
                };
                bool hasVisibleTable = false;
                // Tables are ordered by ascending TypeCount, and only those whose Id matches a
                // LibraryEntry found earlier are offered.
                foreach (GeocodingTableDescriptor tableDescriptor in item.Tables.OrderBy(t => t.TypeCount))
                {
                    Guid id = tableDescriptor.Id;
                    // Matches by LibraryEntry.Id against the materialized list; without that list
                    // the library query would run again for every table.
                    Tuple<GeocodingHierarchy, LibraryEntry>? listMatch = librayEntries.FirstOrDefault(tuple => tuple.Item2.Id == id);
                    if (listMatch != null)
                    {
                        hasVisibleTable = true;
                        ToolStripMenuItem tableItem = new ToolStripMenuItem(listMatch.Item2.Title)
                        {
                            Tag = new Pair<MapChartLayerTypeIdentifier, Guid>(typeId, id)
                        };
                        tableItem.Click += insertDataLayer;
                        hierarchyItem.DropDownItems.Add(tableItem);
                    }
                }

                // Hierarchies with no matched table are left out rather than shown as empty
                // submenus.
                if (hasVisibleTable)
                {
                    rootItem.DropDownItems.Add(hierarchyItem);
                }
            }

            return rootItem;
        }

        /// <summary>
        /// Text for the fourth list column: the data table name for a data layer with a table
        /// reference, otherwise an empty string.
        /// </summary>
        private static string GetDataTableText(MapChartLayer layer)
        {
            if (layer is MapChartDataLayer dataLayer && dataLayer.Visualization.Data.DataTableReference != null)
            {
                return dataLayer.Visualization.Data.DataTableReference.Name;
            }

            return string.Empty;
        }

        #region Events

        /// <summary>
        /// Invoked when <see cref="PropertyDialog.Load"/> is raised.
        /// </summary>
        /// <param name="e">Provides event args.</param>
        protected override void OnLoad(EventArgs e)
        {
            // Fills the controls as soon as the page loads, before any trigger has fired.
            base.OnLoad(e);
            this.UpdateControls();
            // Reset after the update so the next OnLayout fits the last column to the list view
            // size at load time.
            this.hasMaximizedLastColumnSinceLoading = false;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);

            // Do this to make sure that the last column extends into the listview
            if (!this.hasMaximizedLastColumnSinceLoading)
            {
                // Runs once per load; later layouts keep whatever widths are set by then.
                this.MaximizeLastColumnHeader();
                this.hasMaximizedLastColumnSinceLoading = true;
            }
        }

        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

            // Dispose of property dialogs with detached maps.
            foreach (object? component in this.NestedPropertyDialogContainer.Components)
            {
                // A dialog whose layer model is no longer attached, for example after the layer
                // was removed, is disposed so it does not stay in the container.
                if (component is PropertyDialog { Model: { IsAttached: false } } propertyDialog)
                {
                    propertyDialog.Dispose();
                }
            }

            // The list is rebuilt first because UpdateButtonControls reads the selection that
            // UpdateLayerList restores.
            this.UpdateLayerList();
            this.UpdateInteractiveLayerComboBox();
            this.UpdateButtonControls();
        }

        /// <summary>
        /// Called when clicking the "Add" button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnAddButtonClicked(object sender, EventArgs e)
        {
            // Drops the menu at the button's bottom-left corner; its content is built in
            // OnAddButtonContextMenuStripOpening.
            this.addButtonContextMenuStrip.Show(this.addButton, 0, this.addButton.Height);
        }

        private void OnDuplicateButtonClicked(object sender, EventArgs e)
        {
            this.duplicateButtonContextMenuStrip.Show(this.duplicateButton, 0, this.duplicateButton.Height);
        }

        /// <summary>
        /// Called when the add button context menu strip is opening to modify the available options to build the menu.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event arguments</param>
        private void OnAddButtonContextMenuStripOpening(object sender, CancelEventArgs e)
        {
            // Rebuilt on every opening so the menu reflects the tables and library hierarchies
            // present at that moment.
            this.addButtonContextMenuStrip.Items.Clear();
            ToolStripItem[] layerItems = CreateAddLayerMenuItems(this.model, this.model.Layers, this.AddLayerPostAction);
            this.addButtonContextMenuStrip.Items.AddRange(layerItems);
            // Cancelling an empty strip keeps an empty popup from showing.
            e.Cancel = (this.addButtonContextMenuStrip.Items.Count == 0);
        }

        /// <summary>
        /// Called when the duplicate button context menu strip is opening to modify the available options to build the menu.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnDuplicateButtonContextMenuStripOpening(object sender, CancelEventArgs e)
        {
            this.duplicateButtonContextMenuStrip.Items.Clear();
            // "Add copy" duplicates the selected layer within this chart via AddDuplicate, then
            // runs the same post action as newly added layers.
            ToolStripMenuItem menuItem = new ToolStripMenuItem(Forms.Properties.Resources.MapChartLayersPropertyPage_AddCopyMenuItemText, null, (s, a) =>
            {
                MapChartLayer? target = this.GetSelectedLayer();
                if (target is null) return;
                MapChartLayer duplicate = target.AddDuplicate();
                this.AddLayerPostAction(duplicate);
            })
            {
                // Disabled without a selection; the click handler also returns when nothing is
                // selected.
                Enabled = this.layersListView.SelectedIndices.Count > 0
            };
            this.duplicateButtonContextMenuStrip.Items.Add(menuItem);
            // The second entry lists layers of other map charts in the document and is disabled
            // when none exist.
            ToolStripItem topicLayers = CreateDuplicateExistingLayerMenuItems(this.model, this.AddLayerPostAction);
            this.duplicateButtonContextMenuStrip.Items.Add(topicLayers);

            e.Cancel = this.duplicateButtonContextMenuStrip.Items.Count == 0;
        }

        /// <summary>
        /// A default post action for configuring the the layer.
        /// </summary>
        /// <param name="layer">The new layer.</param>
        private void AddLayerPostAction(MapChartLayer layer)
        {
            // Select the new layer
            if (this.layersListView.Items.Count > 0)
            {
                // All to be safe
                foreach (object? i in this.layersListView.Items)
                {
                    // Rows are matched to the layer by their Tag. This finds the new layer only if
                    // the collection trigger has already rebuilt the list view for it before the
                    // post action runs. Afterwards SettingsButtonClicked opens settings for
                    // whatever is then selected.
                    if (i is ListViewItem { Tag: { } } item && item.Tag.Equals(layer))
                    {
                        // Adds the row to the selection and scrolls it into view; GetSelectedLayer
                        // works on the first selected item.
                        this.layersListView.SelectedIndices.Add(item.Index);
                        item.EnsureVisible();
                    }
                }

                // Do the same as the settings button.
                this.SettingsButtonClicked();
            }
        }

        /// <summary>
        /// Gets (or creates if required) the property dialog (nested page) for the layer. The property dialogs will have the model
        /// as child of the map chart, to make sure that the undo order is correct.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <returns>A property dialog or null.</returns>
        private PropertyDialog? GetPropertyDialog(MapChartLayer layer)
        {
            PropertyDialog? propertyDialog = null;
            // Reuses a cached dialog whose Model equals the layer, so repeated calls for the same
            // layer return the same dialog.
            foreach (object? component in this.NestedPropertyDialogContainer.Components)
            {
                if (component is PropertyDialog nestedPropertyDialog && nestedPropertyDialog.Model.Equals(layer))
                {
                    propertyDialog = nestedPropertyDialog;
                    break;
                }
            }

            if (propertyDialog == null)
            {
                // The ViewRegistry decides whether the layer has property pages. Without a
                // populator no dialog is created and null is returned, which disables the
                // properties button.
                IPropertyDialogPopulator? populator = layer.Context.GetService<ViewRegistry>().CreateView<IPropertyDialogPopulator>(layer);
                if (populator == null)
                {
                    return null;
                }

                propertyDialog = new PropertyDialog(layer);
                // Added to the container before its pages are populated; being there lets
                // OnUpdateControls dispose it once the layer is detached.
                this.NestedPropertyDialogContainer.Add(propertyDialog);
                populator.AddPagesTo(propertyDialog);
            }

            // The title is refreshed on every call, so a layer renamed since the dialog was
            // created shows its current name.
            propertyDialog.Title = Localization.Format(
                Forms.Properties.Resources.NestedPropertyPageTitleFormat,
                MapChartLayerTypeIdentifiers.GetLayerType(layer).DisplayName,
                layer.Title);

            return propertyDialog;
        }

        /// <summary>
        /// Searches for and returns a <see cref="ListViewItem"/> by a given <see cref="MapChartLayer"/>.
        /// </summary>
        /// <param name="layer">The <see cref="MapChartLayer"/> to search for</param>
        /// <returns>The <see cref="ListViewItem"/> for the selected layer</returns>
        private ListViewItem? SearchForSelectedItemFromLayer(MapChartLayer layer)
        {
            ListViewItem? result = null;
            // Scans all rows without stopping, so with duplicate tags the last match wins; returns
            // null when the layer has no row.
            foreach (object? item in this.layersListView.Items)
            {
                if (item is ListViewItem { Tag: { } } itemParsed && itemParsed.Tag.Equals(layer))
                {
                    result = itemParsed;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the selected layer, null if no selection.
        /// </summary>
        private MapChartLayer? GetSelectedLayer()
        {
            if (this.layersListView.SelectedIndices.Count > 0)
            {
                // Tags are MapChartLayer objects set by UpdateLayerList; only the first selected
                // row is used, matching the list's single selection.
                return (MapChartLayer)this.layersListView.SelectedItems[0].Tag;
            }

            return null;
        }

        /// <summary>
        /// Maximizes the size of the last column header column
        /// </summary>
        private void MaximizeLastColumnHeader()
        {
            // With no columns the assertion is reported and nothing is resized.
            if (!ConsistencyChecker.AssertAndReturnAssertValue(this.layersListView.Columns.Count > 0, "Expected some columns in the layers list."))
            {
                return;
            }

            int unsuppliedWidth = 0;
            int count = this.layersListView.Columns.Count;
            // Sums the widths of every column except the last.
            for (int i = 0; i < count - 1; i++)
            {
                unsuppliedWidth += this.layersListView.Columns[i].Width;
            }

            int availableWidth = this.layersListView.ClientSize.Width - unsuppliedWidth;
            // The last column gets the remaining client width, but never less than 60. Example: a
            // client width of 400 with columns of 24, 150 and 100 gives 126. A client width of 250
            // gives -24, so 60 is used.
            int colWidth = Math.Max(60, availableWidth);
            this.layersListView.Columns[count - 1].Width = colWidth;
        }

        /// <summary>
        /// Called when clicking the "Move backwards" button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnMoveBackwardButtonClicked(object sender, EventArgs e)
        {
            MapChartLayer? layer = this.GetSelectedLayer();
            if (layer != null)
            {
                MapChart map = this.model;
                // The index is in collection order, which is the reverse of the list view rows.
                int index = map.Layers.IndexOf(layer);
                if (index > 0)
                {
                    // Moves the layer one place toward the start of the collection, which is one
                    // row down in the list; the layer at index 0 stays in place.
                    map.Layers.Move(index, index - 1);
                }

                // The row is looked up again after the move so it stays visible at its new
                // position.
                this.SearchForSelectedItemFromLayer(layer)!.EnsureVisible();
            }
        }

        /// <summary>
        /// Called when clicking the "Move forward" button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnMoveForwardButtonClicked(object sender, EventArgs e)
        {
            MapChartLayer? layer = this.GetSelectedLayer();
            if (layer != null)
            {
                MapChart map = this.model;
                int index = map.Layers.IndexOf(layer);
                // The last layer in the collection (the top row) cannot move further; any other
                // layer moves one place toward the end, which is one row up in the list.
                if (index < map.Layers.Count - 1)
                {
                    map.Layers.Move(index, index + 1);
                }
            }

            this.SearchForSelectedItemFromLayer(layer!)!.EnsureVisible();
        }

        /// <summary>
        /// Occurs when the interactive layer combo box value is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnInteractiveLayerComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips writes while the page is updating, so refilling the combo box in
            // UpdateInteractiveLayerComboBox does not write back to the model.
            if (this.IsUpdating)
            {
                return;
            }

            // A null selection clears the interactive layer reference.
            this.model.InteractiveLayerReference = this.interactiveLayerComboBox.SelectedItem as MapChartDataLayer;
        }

        /// <summary>
        /// Called when clicking the "Remove" button.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnRemoveButtonClicked(object sender, EventArgs e)
        {
            MapChart model = this.model;
            MapChartLayer? layer = this.GetSelectedLayer();
            this.SearchForSelectedItemFromLayer(layer!)!.EnsureVisible();
            if (layer != null)
            {
                // Position of the layer in display order, taken before removal. Example: layers A,
                // B, C show as C, B, A, so removing A gives index 2.
                int selectedIndex = model.Layers.Reverse().ToList().IndexOf(layer);
                model.Layers.Remove(layer);

                // Select another layer after removing;
                if (model.Layers.Count > 0)
                {
                    // Clamps to the last remaining position. In the example two layers remain, so
                    // index 1 is selected.
                    selectedIndex = Math.Min(Math.Max(0, selectedIndex), model.Layers.Count - 1);
                    this.layersListView.SelectedIndices.Add(selectedIndex);
                }
            }
        }

        private void OnSettingsButtonClicked(object sender, EventArgs e)
        {
            // The same handler serves the properties button and double-clicks on the list.
            this.SettingsButtonClicked();
        }

        /// <summary>
        /// Opens the settings dialog for the selected layer.
        /// </summary>
        private void SettingsButtonClicked()
        {
            MapChartLayer? layer = this.GetSelectedLayer();
            if (layer == null)
            {
                return;
            }

            PropertyContext propertyContext;
            // Data layers are edited through their visualization's data, other layers directly, so
            // the callback receives different model objects depending on the layer kind.
            if (layer is MapChartDataLayer dataLayerVisualization)
            {
                propertyContext = new PropertyContext(dataLayerVisualization.Visualization.Data);
            }
            else
            {
                propertyContext = new PropertyContext(layer);
            }

            this.editLayerProperties(propertyContext);
        }

        /// <summary>
        /// Updates the button controls.
        /// </summary>
        private void UpdateButtonControls()
        {
            MapChartLayer? layer = this.GetSelectedLayer();
            // -1 means no selection, which disables both move buttons.
            int selectedIndex = layer != null ? this.model.Layers.IndexOf(layer) : -1;
            this.removeButton.Enabled = layer != null;
            // The enable rules mirror the guards of the handlers each button is wired to in
            // InitializeComponent. moveForwardButton runs OnMoveBackwardButtonClicked, which needs
            // index > 0. moveBackwardsButton runs OnMoveForwardButtonClicked, which needs an index
            // below the last.
            this.moveForwardButton.Enabled = selectedIndex > 0;
            this.moveBackwardsButton.Enabled = selectedIndex > -1 && selectedIndex < this.model.Layers.Count - 1;
            bool canShowPropertyPage = false;
            MapChartLayer? selectedLayer = this.GetSelectedLayer();
            if (selectedLayer != null)
            {
                // Calling GetPropertyDialog creates and caches the selected layer's dialog as a
                // side effect when none exists yet.
                if (this.GetPropertyDialog(selectedLayer) != null)
                {
                    canShowPropertyPage = true;
                }
            }

            this.propertiesButton.Enabled = canShowPropertyPage;
        }

        /// <summary>
        /// Creates the trigger that should be used to ensure proper controls update.
        /// </summary>
        /// <returns>The trigger.</returns>
        private Trigger UpdateControlsTrigger()
        {
            MapChart mapChart = this.model;
            // Fires when layers are added to, removed from or reordered in the collection.
            Trigger layersTrigger = Trigger.CreatePropertyTrigger(mapChart.Layers, MapChartLayerCollection.PropertyNames.Items);
            Trigger interactiveLayerTrigger = Trigger.CreatePropertyTrigger(mapChart, MapChart.PropertyNames.InteractiveLayerReference);
            // Watches Title and Enabled on every layer under the collection, the values shown as
            // list text and check boxes; other layer properties do not refresh the page.
            Trigger layerTitleTrigger = Trigger.CreateSubTreeTrigger(mapChart.Layers, typeof(MapChartLayer), MapChartLayer.PropertyNames.Title, MapChartLayer.PropertyNames.Enabled);
            // Any of the three sub-triggers fires the composite one that the constructor binds to
            // UpdateControls.
            Trigger changedTrigger = Trigger.CreateCompositeTrigger(layersTrigger, interactiveLayerTrigger, layerTitleTrigger);
            return changedTrigger;
        }

        /// <summary>
        /// Updates the interactive layer combo box.
        /// </summary>
        private void UpdateInteractiveLayerComboBox()
        {
            // Read before the items are cleared so the selection can be restored on the same layer
            // object.
            MapChartDataLayer? activeInteractiveLayer = this.model.InteractiveLayerReference;

            this.interactiveLayerComboBox.Items.Clear();
            // Only enabled data layers are offered, in reverse order to match the list view. If
            // the current interactive layer is disabled or gone, the combo box ends up with no
            // selection.
            foreach (MapChartDataLayer dataLayer in this.model.DataLayers.Where(dataLayer => dataLayer.Enabled).Reverse())
            {
                this.interactiveLayerComboBox.Items.Add(dataLayer);
                if (dataLayer == activeInteractiveLayer)
                {
                    this.interactiveLayerComboBox.SelectedItem = dataLayer;
                }
            }

            // An empty combo box is disabled.
            this.interactiveLayerComboBox.Enabled = this.interactiveLayerComboBox.Items.Count > 0;
        }

        /// <summary>
        /// Updates the layer list view.
        /// </summary>
        private void UpdateLayerList()
        {
            // Captured before rebuilding so the same layer object stays selected.
            MapChartLayer? selectedLayer = this.GetSelectedLayer();

            List<ListViewItem> newLayerList = new List<ListViewItem>();

            foreach (MapChartLayer layer in this.model.Layers.Reverse())
            {
                string tableText = GetDataTableText(layer);
                // The first column's text is empty because it is the check box column; the check
                // state carries Enabled.
                ListViewItem newLayerItem = new ListViewItem(
                    new[]
                    {
                        string.Empty, layer.Title, MapChartLayerTypeIdentifiers.GetLayerType(layer).DisplayName,
                        tableText
                    })
                {
                    Tag = layer, Checked = layer.Enabled, Selected = (layer == selectedLayer)
                };
                newLayerList.Add(newLayerItem);
            }

            // Rows are passed in display order, and the existing list view items are updated from
            // them.
            ListViewUpdater.UpdateItems(newLayerList, this.layersListView.Items);

            // This is necessary to be to get the update to happend if no layers where available.
            if (this.layersListView.Items.Count > 0 && this.layersListView.SelectedIndices.Count == 0)
            {
                // Falls back to the top row when nothing is selected, so the settings and remove
                // buttons have a target.
                this.layersListView.SelectedIndices.Add(0);
            }
        }

        /// <summary>
        /// Called when the selected visualization layer is changed. Updates the topic.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnVisualizationsListBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the button states depend on the selection; the list and combo box are not
            // rebuilt.
            this.UpdateButtonControls();
        }

        /// <summary>
        /// Called when the list view layer item is checked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnLayersListViewItemChecked(object sender, ItemCheckedEventArgs e)
        {
            // Check states set by UpdateLayerList are not written back while the page is updating.
            if (this.IsUpdating)
            {
                return;
            }

            // Every row is copied to its layer in one transaction, not only the changed item;
            // layers whose state did not change are assigned the same value again.
            this.model.Transactions.ExecuteTransaction(() =>
            {
                foreach (ListViewItem item in this.layersListView.Items)
                {
                    ((MapChartLayer)item.Tag).Enabled = item.Checked;
                }
            });
        }
        #endregion

        // Designer code is below this - and hence should not be tampered with.     
        protected override void Dispose(bool disposing)
        {
            // Disposes the context menu strips and whatever else was added to components,
            // including nested dialogs kept here when the page is not sited.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        // <summary>
        // Layer the designer components.
        // </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MapChartLayersPropertyPage));
            this.layersLabel = new System.Windows.Forms.Label();
            this.moveForwardButton = new System.Windows.Forms.Button();
            this.moveBackwardsButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.propertiesButton = new System.Windows.Forms.Button();
            this.addButtonContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.layersListView = new global::Elteno.Dxp.Forms.Visuals.NoCheckOnDoubleClickListView();
            this.visibleColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.titleColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.typeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.dataTableColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.interactiveLayerComboBox = new System.Windows.Forms.ComboBox();
            this.duplicateButton = new System.Windows.Forms.Button();
            this.duplicateButtonContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            System.Windows.Forms.Label activeLayerLabel;
            System.Windows.Forms.Label activeLayerDescriptionLabel;
            activeLayerLabel = new System.Windows.Forms.Label();
            activeLayerDescriptionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // activeLayerLabel
            // 
            resources.ApplyResources(activeLayerLabel, "activeLayerLabel");
            activeLayerLabel.Name = "activeLayerLabel";
            // 
            // activeLayerDescriptionLabel
            // 
            resources.ApplyResources(activeLayerDescriptionLabel, "activeLayerDescriptionLabel");
            activeLayerDescriptionLabel.Name = "activeLayerDescriptionLabel";
            // 
            // layersLabel
            // 
            resources.ApplyResources(this.layersLabel, "layersLabel");
            this.layersLabel.Name = "layersLabel";
            // 
            // moveForwardButton
            // 
            resources.ApplyResources(this.moveForwardButton, "moveForwardButton");
            this.moveForwardButton.Name = "moveForwardButton";
            this.moveForwardButton.UseVisualStyleBackColor = true;
            this.moveForwardButton.Click += new System.EventHandler(this.OnMoveBackwardButtonClicked);
            // 
            // moveBackwardsButton
            // 
            resources.ApplyResources(this.moveBackwardsButton, "moveBackwardsButton");
            this.moveBackwardsButton.Name = "moveBackwardsButton";
            this.moveBackwardsButton.UseVisualStyleBackColor = true;
            this.moveBackwardsButton.Click += new System.EventHandler(this.OnMoveForwardButtonClicked);
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.OnRemoveButtonClicked);
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.OnAddButtonClicked);
            // 
            // propertiesButton
            // 
            resources.ApplyResources(this.propertiesButton, "propertiesButton");
            this.propertiesButton.Name = "propertiesButton";
            this.propertiesButton.UseVisualStyleBackColor = true;
            this.propertiesButton.Click += new System.EventHandler(this.OnSettingsButtonClicked);
            // 
            // addButtonContextMenuStrip
            // 
            this.addButtonContextMenuStrip.Name = "addButtonContextMenuStrip";
            resources.ApplyResources(this.addButtonContextMenuStrip, "addButtonContextMenuStrip");
            this.addButtonContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnAddButtonContextMenuStripOpening);
            // 
            // layersListView
            // 
            resources.ApplyResources(this.layersListView, "layersListView");
            this.layersListView.CheckBoxes = true;
            this.layersListView.CheckOnDoubleClick = false;
            this.layersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.visibleColumnHeader,
            this.titleColumnHeader,
            this.typeColumnHeader,
            this.dataTableColumnHeader});
            this.layersListView.FullRowSelect = true;
            this.layersListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.layersListView.HideSelection = false;
            this.layersListView.MultiSelect = false;
            this.layersListView.Name = "layersListView";
            this.layersListView.UseCompatibleStateImageBehavior = false;
            this.layersListView.View = System.Windows.Forms.View.Details;
            this.layersListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.OnLayersListViewItemChecked);
            this.layersListView.SelectedIndexChanged += new System.EventHandler(this.OnVisualizationsListBoxSelectedIndexChanged);
            this.layersListView.DoubleClick += new System.EventHandler(this.OnSettingsButtonClicked);
            // 
            // visibleColumnHeader
            // 
            resources.ApplyResources(this.visibleColumnHeader, "visibleColumnHeader");
            // 
            // titleColumnHeader
            // 
            resources.ApplyResources(this.titleColumnHeader, "titleColumnHeader");
            // 
            // typeColumnHeader
            // 
            resources.ApplyResources(this.typeColumnHeader, "typeColumnHeader");
            // 
            // dataTableColumnHeader
            // 
            resources.ApplyResources(this.dataTableColumnHeader, "dataTableColumnHeader");
            // 
            // interactiveLayerComboBox
            // 
            resources.ApplyResources(this.interactiveLayerComboBox, "interactiveLayerComboBox");
            this.interactiveLayerComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.interactiveLayerComboBox.FormattingEnabled = true;
            this.interactiveLayerComboBox.Name = "interactiveLayerComboBox";
            this.interactiveLayerComboBox.SelectedIndexChanged += new System.EventHandler(this.OnInteractiveLayerComboBoxSelectedIndexChanged);
            // 
            // duplicateButton
            // 
            resources.ApplyResources(this.duplicateButton, "duplicateButton");
            this.duplicateButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
            this.duplicateButton.Name = "duplicateButton";
            this.duplicateButton.UseVisualStyleBackColor = true;
            this.duplicateButton.Click += new System.EventHandler(this.OnDuplicateButtonClicked);
            // 
            // duplicateButtonContextMenuStrip
            // 
            this.duplicateButtonContextMenuStrip.Name = "duplicateButtonContextMenuStrip";
            resources.ApplyResources(this.duplicateButtonContextMenuStrip, "duplicateButtonContextMenuStrip");
            this.duplicateButtonContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnDuplicateButtonContextMenuStripOpening);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.duplicateButton);
            this.Controls.Add(activeLayerDescriptionLabel);
            this.Controls.Add(activeLayerLabel);
            this.Controls.Add(this.interactiveLayerComboBox);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.layersListView);
            this.Controls.Add(this.propertiesButton);
            this.Controls.Add(this.layersLabel);
            this.Controls.Add(this.moveBackwardsButton);
            this.Controls.Add(this.moveForwardButton);
            this.Controls.Add(this.removeButton);
            this.Name = "MapChartLayersPropertyPage";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Owns the two context menu strips and, when the page is not sited, the nested layer
        /// dialogs.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Wired to OnMoveBackwardButtonClicked; enabled when the selected layer's collection index
        /// is above 0.
        /// </summary>
        private System.Windows.Forms.Button moveForwardButton;
        /// <summary>
        /// Wired to OnMoveForwardButtonClicked; enabled when the selected layer is not the last in
        /// the collection.
        /// </summary>
        private System.Windows.Forms.Button moveBackwardsButton;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button propertiesButton;
        private System.Windows.Forms.ContextMenuStrip addButtonContextMenuStrip;
        /// <summary>
        /// Rows are layers in reverse collection order, with Tag set to the layer; the columns are
        /// check box, title, type and data table name.
        /// </summary>
        private NoCheckOnDoubleClickListView layersListView;
        private System.Windows.Forms.ColumnHeader titleColumnHeader;
        private System.Windows.Forms.ColumnHeader typeColumnHeader;
        /// <summary>
        /// Items are the enabled MapChartDataLayer objects, shown by Title.
        /// </summary>
        private System.Windows.Forms.ComboBox interactiveLayerComboBox;
        private System.Windows.Forms.ColumnHeader visibleColumnHeader;
        private System.Windows.Forms.Label layersLabel;
        private System.Windows.Forms.ColumnHeader dataTableColumnHeader;
        private System.Windows.Forms.Button duplicateButton;
        private System.Windows.Forms.ContextMenuStrip duplicateButtonContextMenuStrip;
    }
}
