using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.MapComponents;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Components
{
    using MapChartLayer = Elteno.Dxp.Application.Visuals.Maps.MapChartLayer;

	/// <summary>
	/// Per-view rendering state, keyed mostly by the owning document node's DocumentNodeId, so two
	/// nodes never share an entry and re-setting a node replaces its previous value.
	/// </summary>
	internal sealed class VisualViewContextItems
	{
		public VisualViewContextItems()
		{
			VisualViewContextPickItems = new VisualViewContextPickItems();
		}

        /// <summary>
        /// Outer key is the map layer; inner key is the panel's TrellisFeatureIndex, so each
        /// trellis panel of one layer holds its own view context.
        /// </summary>
        private readonly LayerItemCollection<Dictionary<int, MapChartLayerViewContext>, MapChartViewContext> mapChartLayerViewContexts = new LayerItemCollection<Dictionary<int, MapChartLayerViewContext>, MapChartViewContext>();
		/// <summary>
		/// Replaceable through MarkerSizeRangesForLayers, so the set and get methods below act on
		/// whatever dictionary was assigned last.
		/// </summary>
		private Dictionary<Guid, Range> markerSizeRangesForLayers = new Dictionary<Guid, Range>();

		public MapChartRenderContext MapRenderContext { get; set; }
		public MapLayout MapLayout { get; set; }
		/// <summary>
		/// Stored as the collection's Default item, separate from the per-layer entries added
		/// through AddMapChartLayerViewContext.
		/// </summary>
		public MapChartViewContext MapChartViewContext { get { return mapChartLayerViewContexts.Default; } set { mapChartLayerViewContexts.Default = value; } }

		public Range? MarkerSizeRangeInPixels { get; set; }

		public Matrix2D BackgroundToScreenMatrix { get; set; }

		public RectangleF? NewImagePartBounds { get; set; }

		public IList<RenderedLabel> RenderedPieLabels { get; set; }
		public RangeF? MarkerSizeRange3D { get; set; }
		/// <summary>
		/// Created in the constructor, so it is non-null unless a caller assigns null.
		/// </summary>
		public VisualViewContextPickItems VisualViewContextPickItems { get; set; }

		public Dictionary<Guid, Range> MarkerSizeRangesForLayers { get { return markerSizeRangesForLayers; } set { markerSizeRangesForLayers = value; } }

        private readonly Dictionary<Guid, ContinuousTickList> continuousTickLists = new Dictionary<Guid, ContinuousTickList>();
        /// <summary>
        /// Returns the tick-list for a particular document node.
        /// </summary>
        /// <param name="owner">The node owning the tick-list.</param>
        /// <returns>Returns null if no tick-list has been set.</returns>
		public ContinuousTickList GetTickList(DocumentNode owner)
		{
		    // A missing key yields null rather than throwing; owner itself must not be null.
		    if (!continuousTickLists.TryGetValue(owner.DocumentNodeId, out var result))
		        return null;
		    return result;
		}

        /// <summary>
        /// Sets the tick-list for a document node
        /// </summary>
        /// <param name="owner">The owning document node.</param>
        /// <param name="tickList">The new tick-list.</param>
        public void SetTickList(DocumentNode owner, ContinuousTickList tickList)
        {
            // Indexer assignment overwrites any earlier tick-list for the same node, and null can
            // be stored, which GetTickList then returns like a missing entry.
            continuousTickLists[owner.DocumentNodeId] = tickList;
        }

        private readonly Dictionary<Guid, ContinuousTickList.RenderableScale> renderableScales = new Dictionary<Guid, ContinuousTickList.RenderableScale>();
        /// <summary>
        /// Returns the renderable scale for a particular document node.
        /// </summary>
        /// <param name="owner">The node owning the renderable scale.</param>
        /// <returns>Returns null if no renderable scale has been set.</returns>
        public ContinuousTickList.RenderableScale GetRenderableScale(DocumentNode owner)
        {
            if (!renderableScales.TryGetValue(owner.DocumentNodeId, out var result))
                return null;
            return result;
        }

        /// <summary>
        /// Sets the renderable scale for a particular document node
        /// </summary>
        /// <param name="owner">The document node owning the renderable scale.</param>
        /// <param name="renderableScale">The renderable scale.</param>
        public void SetRenderableScale(DocumentNode owner, ContinuousTickList.RenderableScale renderableScale)
        {
            // Overwrites any previous scale for this node.
            renderableScales[owner.DocumentNodeId] = renderableScale;
        }

        private readonly Dictionary<Guid, List<RenderedLabel>> renderedLabels = new Dictionary<Guid, List<RenderedLabel>>();
        /// <summary>
        /// Gets the rendered labels for an owner.
        /// </summary>
        /// <param name="owner">The owner.</param>
        public List<RenderedLabel> GetRenderedLabels(DocumentNode owner)
        {
            if (!renderedLabels.TryGetValue(owner.DocumentNodeId, out var result))
                return null;
            return result;
        }

        /// <summary>
        /// Sets the rendered labels for an owner.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="renderedLabels">The rendered labels.</param>
        public void SetRenderedLabels(DocumentNode owner, List<RenderedLabel> renderedLabels)
        {
            // The list is stored by reference, so later changes by the caller show through
            // GetRenderedLabels.
            this.renderedLabels[owner.DocumentNodeId] = renderedLabels;
        }

		private readonly Dictionary<Guid, Elteno.Dxp.Application.Visuals.HeatMapComponents.DendrogramLayoutState> dendrogramLayoutStates =
			new Dictionary<Guid, Elteno.Dxp.Application.Visuals.HeatMapComponents.DendrogramLayoutState>();
		/// <summary>
		/// Gets a dendrogram layout for a specific DendrogramArea.
		/// </summary>
		/// <param name="area">The DendrogramArea to return layout state data for.</param>
		/// <returns>Returns null if no DendrogramLayoutState has been set or is available for the DendrogramArea.</returns>
		public Elteno.Dxp.Application.Visuals.HeatMapComponents.DendrogramLayoutState GetDendrogramLayoutState( Elteno.Dxp.Application.Visuals.HeatMapComponents.DendrogramArea area)
		{
			if (!dendrogramLayoutStates.TryGetValue(area.DocumentNodeId, out var result ))
				return null;
			return result;
		}

		/// <summary>
		/// Sets the DendrogramLayoutState for a DendrogramArea.
		/// </summary>
		/// <param name="area">The DendrogramArea.</param>
		/// <param name="state">The DendrogramLayoutState to associate with the DendrogramArea.</param>
		public void SetDendrogramLayoutState( Elteno.Dxp.Application.Visuals.HeatMapComponents.DendrogramArea area, Elteno.Dxp.Application.Visuals.HeatMapComponents.DendrogramLayoutState state )
		{
			// Overwrites any earlier state for the same area.
			dendrogramLayoutStates[area.DocumentNodeId] = state;
		}

        public void AddMapChartLayerViewContext(MapChartLayer layer, Plot2dPanel panel, MapChartLayerViewContext layerViewContext)
        {
            Dictionary<int, MapChartLayerViewContext> dictionary;
            // The per-panel dictionary is created lazily on the first context for a layer.
            if (!mapChartLayerViewContexts.TryGetItem(layer, out dictionary))
            {
                dictionary = new Dictionary<int, MapChartLayerViewContext>();
                mapChartLayerViewContexts.Add(layer, dictionary);
            }
            // A second context for the same layer and trellis index replaces the first.
            dictionary[panel.TrellisFeatureIndex] = layerViewContext; 
        }

        /// <summary>
        /// Returns null both when the layer has no entry and when this panel's trellis index has
        /// none.
        /// </summary>
        public MapChartLayerViewContext GetMapChartLayerViewContext(MapChartDataLayer dataLayer, Plot2dPanel panel)
        {
            Dictionary<int, MapChartLayerViewContext> dictionary;
            if (!mapChartLayerViewContexts.TryGetItem(dataLayer, out dictionary))
            {
                return null;
            }
            MapChartLayerViewContext viewContext;
            if (!dictionary.TryGetValue(panel.TrellisFeatureIndex, out viewContext))
            {
                return null;
            }
            return viewContext;
        }

        public Range? GetMarkerSizeRangeForLayer(MarkerLayerVisualization layerVisualization)
        {
            Range range;
            // Range is returned wrapped, so null means no range was set for this layer.
            if (markerSizeRangesForLayers.TryGetValue(layerVisualization.DocumentNodeId, out range))
            {
                return range;
            }
            return null;
        }

        public void SetMarkerSizeRangeForLayer(MarkerLayerVisualization layerVisualization, Range sizeRange)
        {
            // Overwrites any earlier range for this layer.
            markerSizeRangesForLayers[layerVisualization.DocumentNodeId] = sizeRange;
        }
    }
}
