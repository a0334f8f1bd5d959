/*
 * Minimal render callback for one panel: view context, render context and panel only.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	internal delegate void RenderPanelCallback(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel);
}
