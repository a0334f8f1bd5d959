/*
 * Wraps a map marker layer visualization so that recommendation code can set its axes and
 * positioning method through the adapter interfaces. Each axis property returns a new wrapper over
 * the layer's own axis, so plot expressions set through it change the layer directly.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
	[DoNotUseOutsideAssembly]
	internal class MarkerLayerVisualizationAdapter : LayerVisualizationAdapter, IMarkerLayerVisualizationAdapter<Visualization>, ILayerVisualizationAdapter<Visualization>, ITrellisVisualizationAdapter<Visualization>, IVisualizationAdapter<Visualization>
	{
		private readonly MarkerLayerVisualization markerLayerVisualization;

		public MarkerLayerVisualizationAdapter(MarkerLayerVisualization markerLayerVisualization)
			: base(markerLayerVisualization)
		{
			this.markerLayerVisualization = markerLayerVisualization;
		}

		public IAxisAdapter ColorAxis
		{
			get
			{
				return new AxisAdapter(this.markerLayerVisualization.ColorAxis);
			}
		}

		public IAxisAdapter GeocodingAxis
		{
			get
			{
				return new AxisAdapter(this.markerLayerVisualization.GeocodingAxis);
			}
		}

		/// <summary>
		/// Reads and writes pass straight through to the wrapped marker layer.
		/// </summary>
		public PositioningMethod PositioningMethod
		{
			get
			{
				return this.markerLayerVisualization.PositioningMethod;
			}
			set
			{
				this.markerLayerVisualization.PositioningMethod = value;
			}
		}

		public IAxisAdapter ShapeAxis
		{
			get
			{
				return new AxisAdapter(this.markerLayerVisualization.ShapeAxis);
			}
		}

		public IAxisAdapter SizeAxis
		{
			get
			{
				return new AxisAdapter(this.markerLayerVisualization.SizeAxis);
			}
		}

		/// <summary>
		/// X and Y are wrapped as scale axes, while color, geocoding, shape and size use plain axis
		/// adapters.
		/// </summary>
		public IScaleAxisAdapter XAxis
		{
			get
			{
				return new ScaleAxisAdapter(this.markerLayerVisualization.XAxis);
			}
		}

		public IScaleAxisAdapter YAxis
		{
			get
			{
				return new ScaleAxisAdapter(this.markerLayerVisualization.YAxis);
			}
		}
	}
}
