/*
 * Sets up the map chart's web view for the web player when it is constructed. Once services are
 * available, it disables the trellis scrollbar on mobile touch devices, where MapChartWebControl
 * shows a page selector instead.
 */
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	[DoNotUseOutsideAssembly]
	internal class MapChartWebViewControl : WebViewControlWithDropTargetArea<MapChart, MapChartWebView>
	{
		public MapChartWebViewControl(MapChart mapChart) : base(mapChart)
		{
			View.WebPlayer = true;
		}

		protected override void ServicesAvailable()
		{
			base.ServicesAvailable();
			View.SetTrellisScrollbarDisabled(this.GetService<IWebAnalysis>().IsMobileTouch);
		}
	}
}
