using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// The marker size ranges a visualization used when it was last rendered, taken from its view
	/// context, so that a legend can draw its size items with the sizes of the plot.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MarkerSizeState
	{
		/// <summary>
		/// A state with no plot bounds and no marker size range.
		/// </summary>
		public static readonly MarkerSizeState Empty = new MarkerSizeState(RectangleF.Empty, null, null, new Dictionary<Guid, Range>(), -1);

		private readonly RectangleF plotBounds;
		private readonly Range? markerSizeRangeInPixels;
		private readonly RangeF? markerSizeRange3D;
		private readonly Dictionary<Guid, Range> markerSizeRangesForLayers;
		private readonly int scaleStepIndex;

		/// <summary>
		/// Creates a state from the ranges of a view context. The layer ranges are copied.
		/// </summary>
		public MarkerSizeState(RectangleF plotBounds, Range? markerSizeRangeInPixels, RangeF? markerSizeRange3D, Dictionary<Guid, Range> markerSizeRangesForLayers, int scaleStepIndex)
		{
			this.plotBounds = plotBounds;
			this.markerSizeRangeInPixels = markerSizeRangeInPixels;
			this.markerSizeRange3D = markerSizeRange3D;
			this.markerSizeRangesForLayers = markerSizeRangesForLayers == null ? new Dictionary<Guid, Range>() : new Dictionary<Guid, Range>(markerSizeRangesForLayers);
			this.scaleStepIndex = scaleStepIndex;
		}

		/// <summary>
		/// Gets the bounds of the plot.
		/// </summary>
		public RectangleF PlotBounds
		{
			get { return plotBounds; }
		}

		/// <summary>
		/// Gets the marker size range in pixels, if the plot set one.
		/// </summary>
		public Range? MarkerSizeRangeInPixels
		{
			get { return markerSizeRangeInPixels; }
		}

		/// <summary>
		/// Gets the marker size range of a 3D scene, if the plot set one.
		/// </summary>
		public RangeF? MarkerSizeRange3D
		{
			get { return markerSizeRange3D; }
		}

		/// <summary>
		/// Gets the zoom step of a map chart, or -1.
		/// </summary>
		public int ScaleStepIndex
		{
			get { return scaleStepIndex; }
		}

		/// <summary>
		/// Whether any marker size range is set: in pixels, in 3D or for a map layer.
		/// </summary>
		public bool AnyMarkerSizeRangeSet
		{
			get { return markerSizeRangeInPixels.HasValue || markerSizeRange3D.HasValue || markerSizeRangesForLayers.Count > 0; }
		}

		/// <summary>
		/// Gets the marker size range of a map marker layer, or null when the layer set none.
		/// </summary>
		public Range? GetMarkerSizeRangeForLayer(MarkerLayerVisualization layerVisualization)
		{
			Range range;
			if (markerSizeRangesForLayers.TryGetValue(layerVisualization.DocumentNodeId, out range))
			{
				return range;
			}

			return null;
		}

		/// <summary>
		/// A hash of everything the size items of a legend depend on: the plot bounds, the zoom
		/// step and the marker size ranges.
		/// </summary>
		public int GetMarkerSizeDependencyHash()
		{
			unchecked
			{
				int hash = plotBounds.GetHashCode();
				hash = (hash * 397) ^ scaleStepIndex;
				hash = (hash * 397) ^ markerSizeRangeInPixels.GetHashCode();
				hash = (hash * 397) ^ markerSizeRange3D.GetHashCode();
				foreach (KeyValuePair<Guid, Range> pair in markerSizeRangesForLayers.OrderBy(p => p.Key))
				{
					hash = (hash * 397) ^ pair.Key.GetHashCode();
					hash = (hash * 397) ^ pair.Value.GetHashCode();
				}

				return hash;
			}
		}
	}
}
