/*
 * Delegate run for one panel during layout, given its Plot2dPanelLayoutInfo.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	internal delegate void LayoutPanelCallback(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanelLayoutInfo layoutInfo);
}
