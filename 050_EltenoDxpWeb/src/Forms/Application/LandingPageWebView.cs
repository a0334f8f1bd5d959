/*
 * Provides the landing page script view, which does not belong to any document. At initialization
 * it derives three flags from the cobranding service and the application predicates. It then
 * appends a JavaScript call that initializes the landing page with this view's Id and those flags
 * as JSON. Afterwards the script can fetch the custom landing page HTML through the read-only
 * GetHtml call, which is answered on a background thread. Modify calls are not supported.
 */
using System;
using System.Linq.Expressions;
using System.Text;
using log4net;
using Newtonsoft.Json;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Application {
	[DoNotUseOutsideAssembly]
	internal sealed class LandingPageWebView : NonDocumentWebView {

		public LandingPageWebView(IServiceProvider serviceProvider) : base(serviceProvider) {
		}

		protected override void InitializeCore(StringBuilder scriptBuilder) {
			var cobrandingService = this.RequireService<CobrandingService>();
			var appPredicates = this.RequireService<AnalysisApplication>().Predicates();

			bool customHomePage = cobrandingService.IsEnabled;
			bool showDownloadButton = appPredicates.CloudMenuItemsExist("downloads") || FeatureToggles.ShowDownloadButton;
			// Custom content is detected by a null check alone, and the HTML itself is not
			// embedded in the script; the page asks for it later through GetHtml.
			bool useCustomLandingPage = cobrandingService.CustomLandingPageContent != null;

			var jsonBundle = new JsonBundle().Add("hideTextAndLinks", customHomePage)
				.Add("showDownloadButton", showDownloadButton)
				.Add("useCustomLandingPage", useCustomLandingPage);
			// The Id is quoted as a string literal, while the bundle is inserted as an object
			// literal, giving a call like initialize('<Id>',
			// {"hideTextAndLinks":false,"showDownloadButton":true,"useCustomLandingPage":true}).
			scriptBuilder.AppendFormat("Elteno.Application.LandingPage.initialize('{0}', {1});", Id, jsonBundle.ToJson());
		}

		protected override void InvokeModifyCore(string method, string args) {
			throw new NotSupportedException();
		}

		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args) {

			// The ordinal comparison means the method name must match exactly, including case.
			if ("GetHtml".Equals(method, StringComparison.Ordinal)) {
				var cobrandingService = this.GetService<CobrandingService>();
				return new HttpContentReadResult(new HttpContent("text/html", cobrandingService.CustomLandingPageContent));
			}

			// Any other method name fails with an InvalidOperation exception that reports both the
			// method and its arguments.
			throw ExceptionHelper.InvalidOperation("Unknown method '{0}' args: {1}", method, args);
		}
	}
}
