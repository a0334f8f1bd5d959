using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Framework.DropDownMenu;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// The WebViewControl for KpiChartWebView
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class KpiChartWebViewControl : WebViewControlWithDropTargetArea<KpiChart, KpiChartWebView>
	{
		/// <summary>
		/// Creates a KpiChartWebViewControl for a KpiChart
		/// </summary>
		/// <param name="model"></param>
		public KpiChartWebViewControl(KpiChart model)
			: base(model)
		{}
	}
}
