/*
 * Shows a map chart through the trellised plot control using OldMapChartWebView. A navigation
 * control is docked on the right only when navigation controls are enabled and auto zoom is off.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class MapPlotWebControl : TrellisedPlotWebControl<MapChart, OldMapChartWebView>
	{
		private readonly MapChart mapChart;

		public MapPlotWebControl(MapChart mapChart) : base(mapChart)
		{
			this.mapChart = mapChart;
		}

		internal override void AttachChildren()
		{
			base.AttachChildren();
			if (mapChart.ShowNavigationControls && !mapChart.AutoZoom)
			{
				AddPlotControl(new MapChartNavigationWebControl(mapChart), DockStyle.Right);
			}
		}

		protected override VisualPropertiesWebControl<MapChart> CreatePropertiesControl()
		{
			// Returns null for users who are not professional, so they get no properties control.
			return IsProfessional ? new VisualContentSimplePropertiesButton<MapChart>(VisualContent, GetPlotWebViewId()) : null;
		}
	}
}
