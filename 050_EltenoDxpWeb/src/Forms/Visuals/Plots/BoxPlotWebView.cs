/*
 * Canvas web view for a box plot that adds nothing to its base class.
 */
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots 
{
    internal sealed class BoxPlotWebView : CanvasWebView<BoxPlot>
    {
        public BoxPlotWebView(BoxPlot plot)
            : base(plot)
        {
        }
    }
}
