/*
 * Draws a visual content's web view onto an SfGraphics surface without showing it. The model is
 * read through a snapshot, and a web view of the type registered as offscreen renderable for the
 * model type is built and registered. Its URL is loaded into an HTML renderer, the page is polled
 * until it reports idle, and the captured image is drawn into the rounded layout rectangle. The
 * web view is unregistered and disposed in every case. A missing view type draws an error text
 * instead, and a failed capture only logs an error.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;

using log4net;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Helper that enables rendering <see cref="WebView{TModel}"/> of a visual content to an image stream.
	/// </summary>
	internal static class WebViewOffscreenRenderer
	{
		/// <summary>
		/// 300000 ms is five minutes. After that WaitForIdle gives up and the page is captured as
		/// it is.
		/// </summary>
		private const int RenderTimeoutMs = 300000;

		private static readonly ILog Logger = LogManager.GetLogger(typeof(WebViewOffscreenRenderer));

		/// <summary>
		/// Creates and renders an <see cref="WebView{TModel}"/> to an image stream for a VisualContent.
		/// </summary>
		/// <param name="model">The visual content for which the WebView is created and rendered.</param>
		/// <param name="graphics">The <see cref="SfGraphics"/> that the result is rendered onto.</param>
		/// <param name="layoutRectangle">The bounds of the WebView image.</param>
		public static void RenderVisualContent<TModel>(TModel model, SfGraphics graphics, RectangleF layoutRectangle) where TModel : VisualContent
		{
			using (Snapshot<TModel> snapshot = Snapshot<TModel>.Create(model))
			{
				// Rendering happens inside the snapshot read, before the snapshot is disposed.
				snapshot.Read(snapshotNode => RenderSnapshot(snapshotNode, graphics, layoutRectangle));
			}
		}

		private static void RenderSnapshot<TModel>(TModel model, SfGraphics graphics, RectangleF layoutRectangle) where TModel : VisualContent
		{
			// Image URLs for the view are resolved through WebServer, keyed by the view id.
			UrlGenerator WebServerImageUrlGenerator(Guid viewId) =>
				new UrlGenerator(key => WebServer.GetImageUrl(viewId, key));

			// Each edge is rounded, e.g. (10.4, 20.6, 99.6, 50.2) becomes (10, 21, 100, 50).
			var rectangle = Rectangle.Round(layoutRectangle);
			var webViewRegistry = model.Context.GetService<WebViewRegistry>();
			var viewRegistry = model.Context.GetService<ViewRegistry>();
			var webServer = model.Context.GetService<WebServer>();
			var type = viewRegistry.LookupViewType(typeof(IOffscreenRenderableWebView), typeof(TModel));
			if (type == null)
			{
				string message = String.Format("There is no registered {0} for {1}", typeof(IOffscreenRenderableWebView), typeof(TModel));
				graphics.DrawString(message, FontGlobals.DefaultFont, SfBrushes.Black, layoutRectangle);
				Logger.Error(message);
				return;
			}

			var webView = WebView<TModel>.CreateView(type, model, WebServerImageUrlGenerator, rectangle.Size);
			webView.LiveContainerBox = Box.CreatePath(ContainmentModel.VisualContent, model);
			webView.LockContainerBox();
			// Registration comes before navigation; the finally below undoes it even if rendering
			// throws.
			webViewRegistry.Register(webView);
			try
			{
				Uri url = webServer.GetUrl(webView);
				using (IHtmlRenderer htmlRenderer = viewRegistry.CreateView<IHtmlRenderer>(url))
				{
					htmlRenderer.NavigateTo(webServer.GetUrl(webView), rectangle.Size, 1);
					WaitForIdle(htmlRenderer);
					using (ChunkedMemoryStream memoryStream = new ChunkedMemoryStream())
					{
						var renderResult = htmlRenderer.WriteImageDataTo(memoryStream);
						// The image is drawn only on Success; any other result falls through to
						// the error log.
						if (renderResult == HtmlRenderResult.Success)
						{
							// Rewinds the stream after writing so the image is decoded from its
							// start.
							memoryStream.Position = 0;
							using (SfImage image = SfImage.FromStream(memoryStream))
							{
								graphics.DrawImage(image, rectangle);
								// Returning here skips the failure log below.
								return;
							}
						}
						string worksheetTitle = model.Title;
						string page = model.Context.GetAncestor<Page>()?.Title;
						Logger.Error($"Offscreen rendering failed for visual content web view. Title: '{worksheetTitle}' Type: '{model.GetType()}' Page: '{page}'");
					}
				}
			}
			finally
			{
				webViewRegistry.Unregister(webView);
				webView.Dispose();
			}
		}

		/// <summary>
		/// Polls the page every 50 ms until it reports idle or the timeout passes, checking
		/// progress cancellation on each pass. A failed or false evaluation just keeps polling.
		/// </summary>
		private static void WaitForIdle(IHtmlRenderer renderer)
		{
			var sw = Stopwatch.StartNew();
			while (true)
			{
				ProgressService.CurrentProgress.CheckCancel();

				if (sw.ElapsedMilliseconds > RenderTimeoutMs)
				{
					Logger.Error("Rendering timed out.");
					return;
				}

				// Only a result that converts to true, such as a boolean true or the string
				// "True", ends the wait.
				if (renderer.TryEval("Elteno.Busy.idle()", out var rawResult) && Convert.ToBoolean(rawResult, CultureInfo.InvariantCulture)) return;

				Thread.Sleep(50);
			}
		}
	}
}
