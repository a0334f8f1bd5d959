/*
 * Callback for picking the next item in a panel, given Plot2dPickNextInfo.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	internal delegate void PickNextPanelCallback(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dPickNextInfo pickInfo);
}
