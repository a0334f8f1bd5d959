/*
 * Delegate that lays out the labels of one panel; returns nothing.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	internal delegate void LayoutPanelLabelsCallback(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel);
}
