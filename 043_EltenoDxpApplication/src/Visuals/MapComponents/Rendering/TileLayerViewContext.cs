/*
 * Holds the view state for a tile layer: the base map-chart view context plus the geographic
 * extent currently in view. Both flags passed to the base are false.
 */
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
	/// <summary>
	/// Class holding viewcontext information about tile layers
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TileLayerViewContext : MapChartLayerViewContext
	{
		private readonly GeographicExtent viewExtent;

		public TileLayerViewContext(SizeF deviceSize, CrsTransformation crsTransformations,
			Matrix2D mapCrsToGdiTransformation, GeographicExtent viewExtent) : base(deviceSize, crsTransformations, mapCrsToGdiTransformation, false, false)
		{
			this.viewExtent = viewExtent;
		}

		public GeographicExtent ViewExtent => this.viewExtent;

		/// <summary>
		/// Returns a new context and leaves this one unchanged; only the CRS transformation is
		/// carried over.
		/// </summary>
		public TileLayerViewContext CombineWith(SizeF deviceSize, Matrix2D mapCrsToGdiTransformation, GeographicExtent newViewExtent)
		{
			return new TileLayerViewContext(deviceSize, CrsTransformation, mapCrsToGdiTransformation, newViewExtent);
		}
	}
}
