/*
 * Zoom-around-point callback for one panel that reports its per-axis zooms into the given
 * IPlot2dZoomAroundPointResult.
 */
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal delegate void ZoomAroundPointCallback(IPlot2dZoomAroundPointResult zoomResult, RenderContext ctx, Plot2dViewContext viewContext, Plot2dPanel panel, PointF point, double zoomFactor);
}
