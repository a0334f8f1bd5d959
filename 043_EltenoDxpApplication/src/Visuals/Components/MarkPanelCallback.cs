/*
 * Marking callback for one panel, given the Plot2dMarkInfo to apply.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	internal delegate void MarkPanelCallback(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, Plot2dMarkInfo markInfo);
}
