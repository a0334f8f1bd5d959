/*
 * Declares a drawable plot layer. Layout takes the available size, while Render, RenderHighlight
 * for a given index set, and RenderLabels draw into one panel; IsActive reports whether the layer
 * is active.
 */
using System.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data;

namespace Elteno.Dxp.Application.Visuals.Components
{
    [DoNotUseOutsideAssembly]
    interface ILayer
	{
		void Layout(Plot2dViewContext viewContext, RenderContext ctx, SizeF size);
		void Render(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel);
		void RenderHighlight(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel, IndexSet highlight);
		void RenderLabels(Plot2dViewContext viewContext, RenderContext ctx, Plot2dPanel panel);
		bool IsActive { get; }
	}
}
