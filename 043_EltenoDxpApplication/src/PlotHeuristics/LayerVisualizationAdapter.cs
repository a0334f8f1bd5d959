/*
 * Base for map layer adapters: forwards geocoding setup and the geographic extent to the wrapped
 * layer visualization, which it also hands to the trellis adapter base.
 */
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal abstract class LayerVisualizationAdapter : TrellisVisualizationAdapter, ILayerVisualizationAdapter<Visualization>
    {
        private readonly LayerVisualization layerVisualization;

        protected LayerVisualizationAdapter(LayerVisualization layerVisualization) : base(layerVisualization)
        {
            this.layerVisualization = layerVisualization;
        }

        public GeographicExtent Extent
        {
            // Enforces the geocoding configuration invariant before reading, so the extent matches
            // the current geocoding settings.
            get
            {
                layerVisualization.EnsureInvariantHolds(LayerVisualization.PropertyNames.GeocodingConfiguration);
                return layerVisualization.Extent;
            }
        }

        /// <summary>
        /// Returns the layer's own result; the three flags pass through unchanged.
        /// </summary>
        public bool AutoConfigureGeocoding(bool forceAutoload, bool allowChangeAxisExpression, bool applyColumnClassification)
        {
            return layerVisualization.AutoConfigureGeocoding(forceAutoload, allowChangeAxisExpression, applyColumnClassification);
        }
    }
}
