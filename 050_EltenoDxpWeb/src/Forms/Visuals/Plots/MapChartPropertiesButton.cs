/*
 * Drives the properties panel of a map chart, which lists a general item followed by one item per
 * layer, with the topmost layer shown first. Client callbacks go to ApplyActionCore. For
 * selecting, toggling visibility, adding, duplicating, removing and moving items, it edits
 * Content.Layers and the one piece of shared state, selectedItemIndex, then calls HandleUpdates.
 * CreateSettingsCore serializes the list, the selection and the menus for the client, and
 * InitializePropertiesCore builds the editor for the selected item. Indexes appear in three forms:
 * the client's zero-based position, the item index (0 is the general item) and the list index into
 * Content.Layers. GetItemIndex, ReverseItemIndex and OffsetIndex convert between them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
  [DoNotUseOutsideAssembly]
  internal sealed class MapChartPropertiesButton : VisualPropertiesWebControl<MapChart>
  {
    /// <summary>
    /// Gap between an item index and a list index: item 0 is the general entry, so the layer at
    /// list index i is item i + 1.
    /// </summary>
    private const int OffsetIndex = 1;
    /// <summary>
    /// Selected item in internal, non-reversed order: 0 for general properties, otherwise list
    /// index plus OffsetIndex. Values sent to or received from the client go through
    /// ReverseItemIndex.
    /// </summary>
    private int selectedItemIndex;

    public MapChartPropertiesButton(MapChart plot, Guid plotWebViewId)
      : base(plot, plotWebViewId, false)
    {
    }

    /// <summary>
    /// Picks the editor for the current selection. With no layers, the selection resets to general.
    /// A selection past the end is clamped to the last layer: for example, item 5 with three layers
    /// becomes item 3, list index 2.
    /// </summary>
    protected override VisualPropertiesBase InitializePropertiesCore(bool openingPopout, bool contextSensitive)
    {
      if (selectedItemIndex == 0 || Content.Layers.Count == 0)
      {
        selectedItemIndex = 0;
        return new MapChartProperties.MapChartGeneralProperties(Content);
      }

      if (selectedItemIndex - OffsetIndex >= Content.Layers.Count)
      {
        selectedItemIndex = Content.Layers.Count;
      }
      MapChartLayer selectedLayer = Content.Layers[selectedItemIndex - OffsetIndex];
      MapChartDataLayer datalayer = selectedLayer as MapChartDataLayer;
      MapChartLayerTypeIdentifier layerType = MapChartLayerTypeIdentifiers.GetLayerType(selectedLayer);

      // Data layers are matched by their visualization first. A data layer whose visualization is
      // neither marker nor feature falls through to the type-identifier checks and, failing those,
      // gets EmptyProperties.
      if (datalayer != null)
      {
        if (datalayer.Visualization is MarkerLayerVisualization)
        {
          return new MapChartProperties.MarkerLayerProperties(datalayer);
        }
        else if (datalayer.Visualization is FeatureLayerVisualization)
        {
          return new MapChartProperties.FeatureLayerProperties(datalayer);
        }
      }
      if (layerType.Equals(MapChartLayerTypeIdentifiers.TmsLayer))
      {
        return new MapChartProperties.TmsLayerProperties(selectedLayer as TmsLayer);
      }
      if (layerType.Equals(MapChartLayerTypeIdentifiers.StandardTileLayer))
      {
        return new MapChartProperties.StandardTileLayerProperties(selectedLayer as StandardTileLayer);
      }
      if (layerType.Equals(MapChartLayerTypeIdentifiers.WebMapServiceLayer))
      {
        return new MapChartProperties.WebMapServiceLayerProperties(selectedLayer as WmsLayer);
      }
      if (layerType.Equals(MapChartLayerTypeIdentifiers.ImageLayer))
      {
        return new MapChartProperties.ImageLayerProperties(selectedLayer as ImageLayer);
      }
      return new MapChartProperties.EmptyProperties(Content);
    }

    /// <summary>
    /// Handles the panel's named callbacks. Each recognized identifier returns true even when its
    /// input is ignored, and any other identifier is passed to the base class.
    /// </summary>
    protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
    {
      if ("PropertiesItemChanged".Equals(callbackIdentifier, StringComparison.Ordinal))
      {
        // newIndex is in client order, with 0 for the general item. Comparing it against the
        // reversed selection lets a reselect of the current item return without rebuilding
        // anything.
        int newIndex = Convert.ToInt32(arguments, CultureInfo.InvariantCulture);
        if (selectedItemIndex == ReverseItemIndex(newIndex))
        {
          return true;
        }

        // A client index beyond the last layer, such as 4 with three layers, is ignored and leaves
        // the selection unchanged.
        if (newIndex > 0 && Content.Layers.Count <= newIndex - OffsetIndex)
        {
          return true;
        }

        selectedItemIndex = ReverseItemIndex(newIndex);
        // The current editor belongs to the previously selected item, so it is cleared before the
        // update.
        ClearProperties();
        HandleUpdates();
        return true;
      }

      if ("ToggleItemVisibility".Equals(callbackIdentifier, StringComparison.Ordinal))
      {
        // The argument is a zero-based client position. With three layers, position 0 becomes item
        // 1, reverses to item 3, and ends as list index 2, the last entry of Content.Layers.
        int visibilityIndex = ReverseItemIndex(
          GetItemIndex(Convert.ToInt32(arguments, CultureInfo.InvariantCulture))) - OffsetIndex;
        if (visibilityIndex < 0 || visibilityIndex >= Content.Layers.Count)
        {
          return true;
        }

        Content.Layers[visibilityIndex].Enabled = !Content.Layers[visibilityIndex].Enabled;
        HandleUpdates();
        return true;
      }

      if ("AddItem".Equals(callbackIdentifier, StringComparison.Ordinal))
      {
        // The bundle carries TypeId. A DataTable key, or failing that a GeocodingTableId key,
        // chooses the data source, and at most one of them is passed to AddMapChartLayer.
        JsonBundle bundle = JsonBundle.Deserialize(arguments);
        MapChartLayer layer;
        if (bundle.ContainsKey("DataTable"))
        {
          layer = ConfigurableMapChart.AddMapChartLayer(
              Content,
              Convert.ToString(bundle["TypeId"], CultureInfo.InvariantCulture),
              Convert.ToString(bundle["DataTable"], CultureInfo.InvariantCulture),
              null,
              null);
        }
        else if (bundle.ContainsKey("GeocodingTableId"))
        {
          layer = ConfigurableMapChart.AddMapChartLayer(
              Content,
              Convert.ToString(bundle["TypeId"], CultureInfo.InvariantCulture),
              null,
              Convert.ToString(bundle["GeocodingTableId"], CultureInfo.InvariantCulture),
              null);
        }
        else
        {
          layer = ConfigurableMapChart.AddMapChartLayer(Content, Convert.ToString(bundle["TypeId"], CultureInfo.InvariantCulture), null, null, null);
        }

        // A null result leaves both the layers and the selection untouched.
        if (layer == null)
        {
          return true;
        }
        // The selection moves to the new layer so its editor is the one shown.
        selectedItemIndex = Content.Layers.IndexOf(layer) + OffsetIndex;
        ClearProperties();
        HandleUpdates();
        return true;
      }

      if ("DuplicateItem".Equals(callbackIdentifier, StringComparison.Ordinal))
      {
        JsonBundle parsedBundle = JsonBundle.Deserialize(arguments);
        // The layerId from the duplicate menu is a DocumentNodeId. It is compared in string form
        // against every layer of every map chart on every page, so layers of other visuals can be
        // duplicated as well.
        MapChartLayer layer = Content.Context.GetAncestor<Document>().Pages
          .Select(page => page.Visuals.Where(visual => visual.InternalContent is MapChart).Select(visual => visual.InternalContent as MapChart).SelectMany(mapchart => mapchart.Layers))
          .SelectMany(layers => layers)
          .FirstOrDefault(l => l.DocumentNodeId.ToString() == Convert.ToString(parsedBundle["layerId"]));
        // Duplication only runs when a layer was found. The selection is then taken from that
        // layer's position in this chart's own list.
        layer?.AddDuplicateToActiveVisual();
        selectedItemIndex = Content.Layers.IndexOf(layer) + OffsetIndex;
        ClearProperties();
        HandleUpdates();
        return true;
      }

      if ("RemoveItem".Equals(callbackIdentifier, StringComparison.Ordinal))
      {
        // Converted from client position to item index and then to list index, the same way as in
        // the visibility toggle.
        int layerIndex = ReverseItemIndex(GetItemIndex(Convert.ToInt32(arguments, CultureInfo.InvariantCulture)));
        int removeIndex = layerIndex - OffsetIndex;

        if (removeIndex < 0 || removeIndex >= Content.Layers.Count)
        {
          return true;
        }

        // Removing the selected layer selects the next lower item; item 1, for example, falls back
        // to 0, the general item. Removing a layer with a lower item index than the selection
        // shifts the selected layer down one slot, so the selection is decremented to stay on it.
        if (layerIndex == selectedItemIndex)
        {
          ClearProperties();
          selectedItemIndex--;
        }
        else if (selectedItemIndex > layerIndex)
        {
          selectedItemIndex--;
        }

        Content.Layers.Remove(Content.Layers[removeIndex]);
        HandleUpdates();
        return true;
      }

      if ("MoveItem".Equals(callbackIdentifier, StringComparison.Ordinal))
      {
        JsonBundle data = JsonBundle.Deserialize(arguments);

        // Both positions arrive as zero-based client positions and are converted to list indexes
        // before the move. The selection is then adjusted so it keeps pointing at the same layer.
        int fromIndex = ReverseItemIndex(GetItemIndex(Convert.ToInt16(data["fromIndex"], CultureInfo.InvariantCulture))) - OffsetIndex;
        int toIndex = ReverseItemIndex(GetItemIndex(Convert.ToInt16(data["toIndex"], CultureInfo.InvariantCulture))) - OffsetIndex;
        Content.Layers.Move(fromIndex, toIndex);

        // Fix active layer, move that item
        if (fromIndex == selectedItemIndex - OffsetIndex)
        {
          selectedItemIndex = toIndex + OffsetIndex;
        }
        // Moved layer below the active layer to top, it means we need to decrement active layer by one
        else if (fromIndex < selectedItemIndex - OffsetIndex && toIndex >= selectedItemIndex - OffsetIndex)
        {
          // Example: layers A, B, C, D with C selected (item 3). Moving A from 0 to 3 gives B, C,
          // D, A, so C is now at list index 1, item 2.
          selectedItemIndex--;
        }
        // Moved layer above the active layer and to a lower or equal level, need to increment active layer by one
        else if (fromIndex > toIndex && fromIndex > selectedItemIndex - OffsetIndex && toIndex <= selectedItemIndex - OffsetIndex)
        {
          // Example: the same layers with C selected. Moving D from 3 to 1 gives A, D, B, C, so C
          // shifts to list index 3, item 4.
          selectedItemIndex++;
        }
        HandleUpdates();
        return true;
      }

      return base.ApplyActionCore(callbackIdentifier, arguments);
    }
    /// <summary>
    /// Serializes the panel state for the client. The selection is sent in client order, together
    /// with the selected layer's hash and type name, or -1 and null when the general item is
    /// selected.
    /// </summary>
    protected override void CreateSettingsCore(JsonBundle bundle, bool createContextSensitiveSettings, bool openingPopout)
    {
      bundle["selectedItemIndex"] = ReverseItemIndex(selectedItemIndex);
      bundle["selectedItemHash"] = selectedItemIndex > 0 ? Content.Layers.ElementAt(selectedItemIndex - OffsetIndex).GetHashCode() : -1;
      bundle["selectedLayerType"] = selectedItemIndex == 0 ? null : MapChartLayerTypeIdentifiers.GetLayerType(Content.Layers[selectedItemIndex - OffsetIndex]).Name;
      bundle["hashCode"] = Content.GetHashCode();
      // Reversed copy so the zoom settings below are keyed in client order, matching the reversed
      // items list.
      MapChartLayer[] orderedLayers = Content.Layers.Reverse().ToArray();

      IEnumerable<JsonBundle> items = Content.Layers
        .Select(l => new JsonBundle
        {
          ["enabled"] = l.Enabled,
          ["hash"] = l.GetHashCode(),
          ["title"] = l.Title,
          ["typeName"] = MapChartLayerTypeIdentifiers.GetLayerType(l).Name,
          ["iconTooltip"] = MapChartLayerTypeIdentifiers.GetLayerType(l).GetTooltipFromLayer()
        })
        .Reverse()
        .ToArray();

      bundle["items"] = items;
      bundle["layersCount"] = orderedLayers.Length;

      for (int index = 0; index < orderedLayers.Length; index++)
      {
        // Missing range ends default to zoom levels 0 and 18. The keys start with
        // Layer0ZoomVisibility for the topmost layer.
        bundle["Layer" + index + "ZoomVisibility"] = new JsonBundle
        {
          ["lowZoomLevel"] = orderedLayers[index].VisibleZoomLevelRange.Start ?? 0,
          ["highZoomLevel"] = orderedLayers[index].VisibleZoomLevelRange.End ?? 18,
          ["title"] = orderedLayers[index].Title,
        };
      }

      if (Content.Visual != null)
      {
        bundle["generalTitle"] = Content.Visual.Title;
      }
      bundle["generalIconItem"] = "Mapchart";
      bundle["visibilityEnabled"] = true;
      bundle["addNewItemButtonText"] = WebControlResources.PropertiesPopoutAddNewLayer;
      bundle["addNewItemButtonClass"] = "addMapLayerButton";
      bundle["addNewItemMenuItems"] = CreateAddItemMenuItemsBundle();
      bundle["removeTooltip"] = WebControlResources.MapChartRemoveLayer;
      bundle["duplicateItemButtonText"] = WebControlResources.PropertiesPopoutDuplicateLayer;
      bundle["duplicateItemButtonClass"] = "duplicateLayerButton";
      bundle["duplicateItemMenuItems"] = CreateDuplicateItemMenuItemsBundle();
    }

    /// <summary>
    /// Builds the add-layer menu from six layer types in a fixed order. The marker and feature
    /// types, matched by type name, get a submenu of data sources from GenerateDataTablesList.
    /// </summary>
    private List<JsonBundle> CreateAddItemMenuItemsBundle()
    {
      List<JsonBundle> bundleItems = new List<JsonBundle>();

      List<MapChartLayerTypeIdentifier> layers = new List<MapChartLayerTypeIdentifier>();
      layers.Add(MapChartLayerTypeIdentifiers.StandardTileLayer);
      layers.Add(MapChartLayerTypeIdentifiers.TmsLayer);
      layers.Add(MapChartLayerTypeIdentifiers.ImageLayer);
      layers.Add(MapChartLayerTypeIdentifiers.MarkerLayer);
      layers.Add(MapChartLayerTypeIdentifiers.FeatureLayer);
      layers.Add(MapChartLayerTypeIdentifiers.WebMapServiceLayer);

      foreach (MapChartLayerTypeIdentifier layerType in layers)
      {
        JsonBundle layerTypeBundleItem = new JsonBundle
        {
          ["text"] = layerType.GetTooltipFromLayer(),
          ["enabled"] = true,
          ["imageUrl"] = layerType.GetImageUrlFromLayer(),
          ["typeId"] = layerType.Name,
        };
        if (layerType.Name == "Elteno.WebMarkerLayer" || layerType.Name == "Elteno.WebFeatureLayer")
        {
          layerTypeBundleItem["children"] = GenerateDataTablesList(layerType.Name);
        }
        bundleItems.Add(layerTypeBundleItem);
      }

      return bundleItems;
    }

    /// <summary>
    /// Builds the duplicate menu with two entries. The first duplicates the selected layer and is
    /// enabled only when a layer, rather than the general item, is selected. The second is a pages,
    /// visuals and layers tree of other map charts in the document, whose layerId values are what
    /// DuplicateItem matches.
    /// </summary>
    private List<JsonBundle> CreateDuplicateItemMenuItemsBundle()
    {
      Document currentDocument = Content.Context.GetAncestor<Document>();
      List<JsonBundle> bundleItems = new List<JsonBundle>();
      MapChartLayer layer = null;

      // Bundle items for duplicating the selected layer
      if (selectedItemIndex > 0)
      {
        layer = Content.Layers[selectedItemIndex - OffsetIndex];
      }
      bundleItems.Add(new JsonBundle { ["text"] = WebControlResources.PropertiesPopoutDuplicateSelectedLayer, ["enabled"] = layer != null, ["layerId"] = layer?.DocumentNodeId });

      JsonBundle existingLayers = new JsonBundle { ["text"] = WebControlResources.PropertiesPopoutDuplicateExistingLayer, ["enabled"] = false };
      List<JsonBundle> pages = new List<JsonBundle>();

      foreach (Page page in currentDocument.Pages)
      {
        // Check if any visual contains a mapchart node as internalContent
        if (page.Visuals.Any(visual => visual.InternalContent is MapChart mc && mc.DocumentNodeId != Content.DocumentNodeId && mc.Layers.Count > 0))
        {
          // The existing-layers entry stays disabled unless some page holds another map chart with
          // at least one layer.
          existingLayers["enabled"] = true;
          JsonBundle pageBundle = new JsonBundle { ["text"] = page.Title, ["enabled"] = true };
          List<JsonBundle> visuals = new List<JsonBundle>();

          foreach (Visual visual in page.Visuals)
          {
            // Within a qualifying page, every other map chart visual is listed, including charts
            // without layers, which get an empty children list.
            if (visual.InternalContent is MapChart mapChart && mapChart.DocumentNodeId != Content.DocumentNodeId)
            {
              JsonBundle visualBundle = new JsonBundle { ["text"] = visual.Title, ["enabled"] = true };
              List<JsonBundle> layers = new List<JsonBundle>();

              // Layers are reversed to match the topmost-first order of the main list.
              foreach (MapChartLayer mapLayer in mapChart.Layers.Reverse())
              {
                JsonBundle layerBundle = new JsonBundle { ["text"] = mapLayer.Title, ["layerId"] = mapLayer.DocumentNodeId, ["enabled"] = true, ["imageUrl"] = MapChartLayerTypeIdentifiers.GetLayerType(mapLayer).GetImageUrlFromLayer() };
                layers.Add(layerBundle);
              }
              visualBundle["children"] = layers;
              visuals.Add(visualBundle);
            }
          }
          pageBundle["children"] = visuals;
          pages.Add(pageBundle);
        }
      }
      existingLayers["children"] = pages;
      bundleItems.Add(existingLayers);

      return bundleItems;
    }

    /// <summary>
    /// Lists the data sources a marker or feature layer can be built from: data tables flagged
    /// IncludeInAxisControls, then library geocoding hierarchies with their tables as children.
    /// Each entry carries the layer type id, so a chosen item names both the type and the source.
    /// </summary>
    private List<JsonBundle> GenerateDataTablesList(string layerTypeId)
    {
      List<JsonBundle> bundleItems = new List<JsonBundle>();

      DataManager dataManager = Content.GetService<DataManager>();
      List<JsonBundle> coordDataTable = dataManager.Tables.Where(t => t.IncludeInAxisControls)
        .Select(t => new JsonBundle
        {
          ["text"] = t.Name,
          ["enabled"] = true,
          ["typeId"] = layerTypeId,
        })
        .ToList();
      bundleItems.AddRange(coordDataTable);

      // GeocodingHierarchies
      IEnumerable<Tuple<GeocodingHierarchy, LibraryEntry>> availableGCHLibraryEntries = Geocoder.GetLibraryGeocodingHierarchies(dataManager.Context.GetService<GeocodingLibraryEntryCacheService>());
      // Materialized once because it is searched again for every hierarchy table below.
      IList<Tuple<GeocodingHierarchy, LibraryEntry>> availableGCHLibraryEntriesList = availableGCHLibraryEntries as IList<Tuple<GeocodingHierarchy, LibraryEntry>> ?? availableGCHLibraryEntries.ToList();
      GeocodingHierarchiesCollection availableGeocodingHierachies = GeocodingHierarchiesCollection.FromHierarchies(availableGCHLibraryEntriesList.Select(tuple => tuple.Item1), false);

      // Separator
      if (coordDataTable.Count > 0 && availableGeocodingHierachies.Any())
      {
        JsonBundle separator = new JsonBundle
        {
          ["separator"] = "true",
        };
        bundleItems.Add(separator);
      }

      foreach (GeocodingHierarchy hierarchy in availableGeocodingHierachies)
      {
        JsonBundle geocodingHierarchyEntry = new JsonBundle
        {
          ["text"] = hierarchy.Name,
          ["enabled"] = true,
          ["typeId"] = layerTypeId
        };
        // Tables are ordered by TypeCount and titled from the library entry with the same Id.
        // Tables without a matching entry become null and are dropped when children are assigned.
        List<JsonBundle> tables = hierarchy.Tables
          .OrderBy(t => t.TypeCount)
          .Select(t =>
          {
            Tuple<GeocodingHierarchy, LibraryEntry> match = availableGCHLibraryEntriesList.FirstOrDefault(tuple => tuple.Item2.Id == t.Id);
            if (match == null)
            {
              return null;
            }
            return new JsonBundle
            {
              ["text"] = match.Item2.Title,
              ["enabled"] = true,
              ["typeId"] = layerTypeId,
              ["guid"] = t.Id
            };
          }).ToList();

        if (tables.Count > 0)
        {
          // children is set only when the hierarchy has tables, and the null filter runs lazily
          // when the sequence is enumerated.
          geocodingHierarchyEntry["children"] = tables.Where(listItem => listItem != null);
        }
        bundleItems.Add(geocodingHierarchyEntry);
      }

      return bundleItems;
    }

    /// <summary>
    /// Maps between client item order and internal item order and leaves 0 as it is. Index i
    /// becomes Count - i + 1, so with four layers 1 becomes 4 and 4 becomes 1. Applying it twice
    /// returns the original index, so the same method converts in both directions.
    /// </summary>
    private int ReverseItemIndex(int index)
    {
      // ignore the GeneralProperties index.
      if (index >= OffsetIndex)
      {
        return Content.Layers.Count - index + OffsetIndex;
      }

      return index;
    }

    /// <summary>
    /// Turns a zero-based client position into a client item index by stepping past the general
    /// item at 0.
    /// </summary>
    private static int GetItemIndex(int layerIndex)
    {
      return layerIndex + OffsetIndex;
    }
  }
}
