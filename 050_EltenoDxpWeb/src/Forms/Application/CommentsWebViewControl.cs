/*
 * Hosts the comments web scripts for a document and forwards requests to start a new comment to
 * its view, silently ignoring them while no view exists. Once services become available, it gives
 * the view the user's time zone difference from IWebAnalysis.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Forms.Application;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Web.Forms.Application {
	/// <summary>
	/// Control to wrap the Comments web scripts.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CommentsWebViewControl : WebViewControl<Dxp.Application.Document, CommentsWebView> {

		public CommentsWebViewControl(Dxp.Application.Document document) : base(document) {
		}

		protected override bool IsScriptNode => true;

		public void AddNewComment() {
			if (View == null)
				return;

			View.InitiateNewComment();
		}

		public void AddNewCommentInVisualPageControlCoordinates(Point pointOnVisualPageWebControl, bool pointInViewPortCoordinates) {
			if (View == null)
				return;

			View.CreateNewComment(pointOnVisualPageWebControl, pointInViewPortCoordinates);
		}

		protected override void ServicesAvailable() {
			base.ServicesAvailable();

			// Unlike the two add methods, this does not check View for null, so it relies on the
			// view and the IWebAnalysis service existing once the base has handled service
			// availability.
			View.InitTimeZoneDiff(this.GetService<IWebAnalysis>().UserTimeZoneDiff);
		}
	}
}
