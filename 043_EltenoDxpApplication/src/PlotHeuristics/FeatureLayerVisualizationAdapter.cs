/*
 * Adapts a feature layer visualization for the recommendation code, adding its color and geocoding
 * axes to the layer members of the base class. Each property read wraps the axis in a new
 * AxisAdapter, so no wrapper is kept between reads.
 */
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    [DoNotUseOutsideAssembly]
    internal class FeatureLayerVisualizationAdapter : LayerVisualizationAdapter, IFeatureLayerVisualizationAdapter<Visualization>
    {
        private readonly FeatureLayerVisualization featureLayerVisualization;

        public FeatureLayerVisualizationAdapter(FeatureLayerVisualization featureLayerVisualization) : base(featureLayerVisualization)
        {
            this.featureLayerVisualization = featureLayerVisualization;
        }

        public IAxisAdapter ColorAxis
        {
            get { return new AxisAdapter(featureLayerVisualization.ColorAxis); }
        }

        public IAxisAdapter GeocodingAxis
        {
            get { return new AxisAdapter(featureLayerVisualization.GeocodingAxis); }
        }
    }
}
