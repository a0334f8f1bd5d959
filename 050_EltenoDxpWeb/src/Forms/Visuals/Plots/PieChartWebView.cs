/*
 * Canvas web view for a pie chart that adds no behavior beyond CanvasWebView.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	internal sealed class PieChartWebView : CanvasWebView<PieChart>
	{
		public PieChartWebView(PieChart plot) : base(plot)
		{
		}
	}
}
