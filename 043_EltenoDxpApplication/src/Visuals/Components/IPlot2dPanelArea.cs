/*
 * Contract for a plot area that draws panel by panel. Render and RenderHighlight each take one
 * Plot2dPanel and that panel's own draw area, not the page's panel list.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[DoNotUseOutsideAssembly]
	interface IPlot2dPanelArea : IPlot2dArea
	{
		float GetPreferredOutsideExtensionSpan(RenderContext ctx, Alignment alignment);

		void BeginRender(int pageIndex, Plot2dViewContext viewContext);

		void Render(RenderContext ctx, Plot2dPanel panel, Plot2dPanelDrawArea drawArea, DataView2 plotView, Plot2dViewContext viewContext);

		void RenderPanelBackground(RenderContext ctx, Plot2dPanel panel);

		void RenderHighlight(RenderContext ctx, Plot2dPanel panel, Plot2dPanelDrawArea panelDrawArea, DeviceMapper deviceMapper);
	}
}
