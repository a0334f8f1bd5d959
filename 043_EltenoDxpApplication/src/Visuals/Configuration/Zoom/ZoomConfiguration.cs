/*
 * Reads and writes the zoom card of a map chart, which holds three chart flags and two lists of
 * layers. Get builds the lists from data layers followed by image layers. Layers excluded from
 * auto zoom go in the available list; included layers go in the current list, but only while auto
 * zoom is on. Set finds each listed layer by matching its merge key against the layer's
 * DocumentNodeId string, copies any non-null visibility and auto-zoom values, then applies the
 * chart flags. The trigger covers the chart flags and the layer properties Get reads across the
 * layer subtree.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Resources = Elteno.Dxp.Application.Properties.Resources;

namespace Elteno.Dxp.Application.Visuals.Configuration.Zoom
{
    using MapChart = Elteno.Dxp.Application.Visuals.Maps.MapChart;
    using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;
    using ImageLayer = Elteno.Dxp.Application.Visuals.Maps.ImageLayer;

    internal class ZoomConfiguration : ConfigurableProperty<MapChart, ZoomCardSettings>
    {
        public ZoomConfiguration(MapChart mapChart) : base(mapChart)
        {
        }

        public override PropertyInvariantName InvariantName
        {
            get { return PropertyInvariantName.Zoom; }
        }

        public static ZoomConfiguration Create(MapChart mapChart)
        {
            return new ZoomConfiguration(mapChart);
        }

        public override Trigger GetOnChangeTrigger()
        {
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(Node,
                    MapChart.PropertyNames.AutoZoom,
                    MapChart.PropertyNames.ShowNavigationControls,
                    MapChart.PropertyNames.ShowInteractionOverlay),
                Trigger.CreateSubTreeTrigger(Node, typeof(MapChartLayer),
                    MapChartLayer.PropertyNames.IncludeInAutoZoom,
                    MapChartLayer.PropertyNames.Enabled,
                    MapChartLayer.PropertyNames.Title));
        }

        public override IEnumerable<string> GetSearchStrings(MapChart modelSnapshot)
        {
            yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
            yield return Resources.VisualizationPropertiesPanel_Zoom_Header;
            yield return Resources.VisualizationPropertiesPanel_Zoom_Include_Layers_Label;
            yield return Resources.VisualizationPropertiesPanel_Zoom_Add_Layer_Label;
            yield return Resources.VisualizationPropertiesPanel_Zoom_Show_Zoom_Control_Label;
            yield return Resources.VisualizationPropertiesPanel_Zoom_Require_Ctrl_To_Zoom_Label;
            yield return Resources.VisualizationPropertiesPanel_Zoom_Auto_Zoom_Label;
        }

        public override (ZoomCardSettings, bool) Set(ZoomCardSettings settings)
        {
            // Linear search over Node.Layers that returns the first layer whose DocumentNodeId
            // string equals the key, or null when none does.
            MapChartLayer GetMapChartLayer(string mergeKey)
            {
                return Node.Layers.FirstOrDefault(x => x.DocumentNodeId.ToString() == mergeKey);
            }

            // An entry whose layer is not found is skipped, and a null value leaves the matching
            // property as it is.
            void SetMapChartLayer(ZoomMapLayer mapLayer)
            {
                var mapChartLayer = GetMapChartLayer(mapLayer.MergeKey);
                if (mapChartLayer != null)
                {
                    if (mapLayer.IsVisible.HasValue)
                    {
                        mapChartLayer.Enabled = mapLayer.IsVisible.Value;
                    }
                }
                if (mapChartLayer != null)
                {
                    if (mapLayer.AutoZoomOnLayer.HasValue)
                    {
                        mapChartLayer.IncludeInAutoZoom = mapLayer.AutoZoomOnLayer.Value;
                    }
                }
            }

            foreach (var mapLayer in settings.AvailableMapLayers)
            {
                SetMapChartLayer(mapLayer);
            }

            // Current layers are applied after available ones, so a layer listed in both ends up
            // with the values from this list wherever it carries them.
            foreach (var mapLayer in settings.CurrentMapLayers)
            {
                SetMapChartLayer(mapLayer);
            }

            // ShowZoom drives ShowNavigationControls and RequireCtrlToZoom drives
            // ShowInteractionOverlay; each null flag is left unchanged.
            if (settings.ShowZoom.HasValue)
            {
                Node.ShowNavigationControls = settings.ShowZoom.Value;
            }

            if (settings.RequireCtrlToZoom.HasValue)
            {
                Node.ShowInteractionOverlay = settings.RequireCtrlToZoom.Value;
            }

            if (settings.AutoZoomActive.HasValue)
            {
                Node.AutoZoom = settings.AutoZoomActive.Value;
            }

            return (settings, false);
        }

        public override ZoomCardSettings Get(MapChart visualizationSnapshot)
        {
            var showZoom = visualizationSnapshot.ShowNavigationControls;
            var requireCtrlToZoom = visualizationSnapshot.ShowInteractionOverlay;
            var autoZoomActive = visualizationSnapshot.AutoZoom;

            // With auto zoom off, a layer whose IncludeInAutoZoom is true appears in neither list,
            // because the current list is then empty and the available list holds only excluded
            // layers.
            var availableMapLayers = GetMapLayers(visualizationSnapshot);
            var currentMapLayers = GetMapLayers(visualizationSnapshot, true);

            return new ZoomCardSettings(availableMapLayers, currentMapLayers, showZoom, requireCtrlToZoom, autoZoomActive);

            ZoomMapLayer[] GetMapLayers(MapChart mapChart, bool isCurrentMapLayers = false)
            {
                var dataLayers = mapChart.DataLayers;
                // Data layers come from DataLayers, while image layers are filtered by type out of
                // Layers; the result keeps data layers first.
                var imageLayers = mapChart.Layers.OfType<ImageLayer>();

                var zoomMapLayersFromDataLayers = GetZoomMapLayers(dataLayers, isCurrentMapLayers);
                var zoomMapLayersFromImageLayers = GetZoomMapLayers(imageLayers, isCurrentMapLayers);

                return zoomMapLayersFromDataLayers.Concat(zoomMapLayersFromImageLayers).ToArray();
            }

            IEnumerable<ZoomMapLayer> GetZoomMapLayers(IEnumerable<MapChartLayer> layers, bool isCurrentMapLayers)
            {
                // Uses the autoZoomActive value read from the snapshot at the start of Get.
                return layers.Where(x => isCurrentMapLayers
                        ? x.IncludeInAutoZoom && autoZoomActive
                        : !x.IncludeInAutoZoom)
                    .Select(CreateZoomMapLayer);
            }
        }

        /// <summary>
        /// The merge key is DocumentNodeId.ToString(), the same string GetMapChartLayer compares in
        /// Set, so layers returned by Get can be found again.
        /// </summary>
        internal static ZoomMapLayer CreateZoomMapLayer(MapChartLayer mapLayer)
        {
            return new ZoomMapLayer(mapLayer.Title, mapLayer.DocumentNodeId.ToString(),
                mapLayer.GetIconIdentifier(), mapLayer.Enabled, mapLayer.IncludeInAutoZoom);
        }
    }
}
