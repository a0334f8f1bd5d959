/*
 * Builds a map layer view context for markers by passing the device size, CRS transformation and
 * geocoding flags to the base along with a new Matrix2D.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Rendering;

using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	internal class MarkerLayerViewContext : MapChartLayerViewContext
	{
		public MarkerLayerViewContext(SizeF deviceSize, CrsTransformation crsTransformation, bool useGeocoding, bool geocodingIsValid) : base(deviceSize, crsTransformation, new Matrix2D(), useGeocoding, geocodingIsValid)
		{
		}
	}
}
