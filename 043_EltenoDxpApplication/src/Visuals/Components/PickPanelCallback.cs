/*
 * Pick callback for one panel that fills a Plot2dPickInfo; returns nothing.
 */
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal delegate void PickPanelCallback(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickInfo pickInfo);
}
