using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Defines a web view for the details on demand panel
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DetailsOnDemandWebViewControl : WebViewControl<DetailsOnDemandTablePlot, DetailsOnDemandWebView>
	{
		/// <summary>
		/// All behavior comes from the generic WebViewControl base.
		/// </summary>
		public DetailsOnDemandWebViewControl(DetailsOnDemandTablePlot model) : base(model) { }
	}
}
