/*
 * Label render callback for one panel; the flag says whether the labels were moved.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	internal delegate void RenderPanelLabelsCallback(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, bool movedLabels);
}
