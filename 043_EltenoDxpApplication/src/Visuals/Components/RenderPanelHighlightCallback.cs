/*
 * Highlight callback for one panel that takes highlighted rows as two IndexSets: one for panel
 * rows, one for inner-view rows.
 */
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.Components
{
	internal delegate void RenderPanelHighlightCallback(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlightedPanelRows, IndexSet highlightedInnerViewRows);
}
