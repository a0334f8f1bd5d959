/*
 * Hosts a pie chart on the trellised canvas and adds only the choice of properties control:
 * professional mode gets the generic simple button, otherwise PieChartPropertiesButton, both tied
 * to the plot web view id.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class PieChartWebControl : TrellisedPlotWebControl<PieChart, PieChartWebView>
	{
		public PieChartWebControl(PieChart plot) : base(plot)
		{
		}

		protected override VisualPropertiesWebControl<PieChart> CreatePropertiesControl()
		{
			return IsProfessional ? new VisualContentSimplePropertiesButton<PieChart>(VisualContent, GetPlotWebViewId()) : new PieChartPropertiesButton(VisualContent, GetPlotWebViewId());
		}
	}
}
