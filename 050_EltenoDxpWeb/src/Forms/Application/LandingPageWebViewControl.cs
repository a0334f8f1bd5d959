/*
 * Wraps an existing landing page web view in a web control; the caller supplies the view, and the
 * control adds no behavior of its own.
 */
using Elteno.Dxp.Web.Forms.Visuals;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals.Plots;

namespace Elteno.Dxp.Web.Forms.Application {
	[DoNotUseOutsideAssembly]
	internal sealed class LandingPageWebViewControl : WebViewControl<LandingPageWebView> {

		public LandingPageWebViewControl(LandingPageWebView view) : base(view) { }
	}
}
