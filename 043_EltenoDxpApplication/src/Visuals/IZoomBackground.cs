/*
 * Describes a zoomable background: settable X and Y zoom ranges beside its full X and Y ranges,
 * plus an attempt to map a screen point to a geographic point.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals
{
	[DoNotUseOutsideAssembly]
	internal interface IZoomBackground
	{
		Range XZoom { get; set; }
		Range YZoom { get; set; }
		Range XRange { get; }
		Range YRange { get; }
		bool TryMapPoint(Plot2dViewContext viewContext, PointF screenPoint, out MapComponents.Geometries.Point geoPoint);

	}
}
