/*
 * Zoom callback for one panel and a rectangle; unlike the other callbacks, it returns a ZoomState.
 */
using System.Drawing;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal delegate ZoomState ZoomAreaCallback(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, RectangleF area);
}
