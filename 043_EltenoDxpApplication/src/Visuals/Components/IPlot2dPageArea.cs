/*
 * Contract for a plot area that draws at page level, across all panels. Its render methods take
 * the whole panel list or every panel's draw area, whereas IPlot2dPanelArea draws one panel at a
 * time.
 */
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
	[DoNotUseOutsideAssembly]
	interface IPlot2dPageArea : IPlot2dArea
	{
		void BeginRender(int pageIndex, Plot2dViewContext viewContext);

		void RenderPanelAttachment(RenderContext ctx, IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper deviceMapper, DataView2 plotView, Plot2dViewContext viewContext);

		void RenderPanelBackground(RenderContext ctx, Plot2dPanel panel);

		/// <summary>
		/// Receives every panel's draw area together with two corner rectangles, not a single
		/// panel.
		/// </summary>
		void RenderFullAttachment(RenderContext ctx, DrawArea[] panelDrawAreas, RectangleF firstCorner, RectangleF secondCorner);

		void RenderHighlight(RenderContext ctx, IList<Plot2dPanel> panelList, DrawArea drawArea, DeviceMapper deviceMapper, Plot2dViewContext viewContext);
	}
}
