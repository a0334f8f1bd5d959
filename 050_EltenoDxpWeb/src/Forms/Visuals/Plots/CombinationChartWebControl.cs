/*
 * Web control for a combination chart, wired to its X and Y axes through the trellised scale plot
 * base. It builds the lines-and-curves menu from the chart's fitting models and picks the
 * properties control: the simple button in professional mode, else the full combination chart
 * panel.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class CombinationChartWebControl : TrellisedScalePlotWebControl<CombinationChart, CombinationChartWebView>
	{
		public CombinationChartWebControl(CombinationChart plot)
			: base(plot, plot.XAxis, plot.YAxis)
		{
		}

		protected override IEnumerable<DropDownMenuItem> GetLinesAndCurvesMenuItems()
		{
			return GetLinesAndCurvesMenuItems(VisualContent.FittingModels);
		}

		protected override VisualPropertiesWebControl<CombinationChart> CreatePropertiesControl()
		{
			// Both controls get the same chart and plot web view id; only IsProfessional decides
			// which panel opens.
			return IsProfessional ? (VisualPropertiesWebControl<CombinationChart>)new VisualContentSimplePropertiesButton<CombinationChart>(VisualContent, GetPlotWebViewId()) : new CombinationChartPropertiesButton(VisualContent, GetPlotWebViewId());
		}
	}
}
